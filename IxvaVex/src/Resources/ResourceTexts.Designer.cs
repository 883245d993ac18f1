namespace IxvaVex.Resources {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    // Cette classe a été générée automatiquement par la classe StronglyTypedResourceBuilder
    // à l'aide d'un outil, tel que ResGen ou Visual Studio.
    // Pour ajouter ou supprimer un membre, modifiez votre fichier .ResX, puis réexécutez ResGen
    // avec l'option /str ou régénérez votre projet VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class ResourceTexts {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ResourceTexts() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("IxvaVex.Resources.ResourceTexts", typeof(ResourceTexts).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to APP_PROG.
        /// </summary>
        public static string ApplicationPrograms {
            get {
                return ResourceManager.GetString("ApplicationPrograms", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to View some programs configuration.
        /// </summary>
        public static string ApplicationProgramsMouseEnter {
            get {
                return ResourceManager.GetString("ApplicationProgramsMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to C101.
        /// </summary>
        public static string C101 {
            get {
                return ResourceManager.GetString("C101", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Machine coding function.
        /// </summary>
        public static string C101DescriptionMouseEnter {
            get {
                return ResourceManager.GetString("C101DescriptionMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allow to stop the motor when the machine is stopped.
        /// </summary>
        public static string C101Input1MouseEnter {
            get {
                return ResourceManager.GetString("C101Input1MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allow to stop the motor when the machine is empty.
        /// </summary>
        public static string C101Input2MouseEnter {
            get {
                return ResourceManager.GetString("C101Input2MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allow to choose inputs that stop the motor when the machine is empty.
        /// </summary>
        public static string C101Input4MouseEnter {
            get {
                return ResourceManager.GetString("C101Input4MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allow to stop the motor when you max empty CMax empty operations in CDelay time.
        /// </summary>
        public static string C101Input5MouseEnter {
            get {
                return ResourceManager.GetString("C101Input5MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Stop the motor when the machine is blocked until the input is deactivated.
        ///External input that stops the motor if input is activated for DTi..
        /// </summary>
        public static string C101Input6MouseEnter {
            get {
                return ResourceManager.GetString("C101Input6MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Choose inputs configuration ...
        /// </summary>
        public static string C101InputsTabMouseEnter {
            get {
                return ResourceManager.GetString("C101InputsTabMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set the capacity for the machine to stop the motor when the machine is stopped, empty or needs to be stopped. Start a machine detection sequence use transitions on inputs and get an available input and use it to put the motor on error, stop the motor when the machine is empty, stop the motor when the machine is stopped ...
        ///
        ///Helping, the program could help you to choose the proper machine type.
        /// </summary>
        public static string C101MouseEnter {
            get {
                return ResourceManager.GetString("C101MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Choose outputs configuration ...
        /// </summary>
        public static string C101OutputsTabMouseEnter {
            get {
                return ResourceManager.GetString("C101OutputsTabMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to CLAMP.
        /// </summary>
        public static string Clamp {
            get {
                return ResourceManager.GetString("Clamp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The Clamp chamber function cans control the movement and the force of the nr.
        ///Clamping product into the tube.
        ///In operation mode the nr. Turns by pulse on the edge of input and at the speed based on the
        /// </summary>
        public static string ClampDescriptionMouseEnter {
            get {
                return ResourceManager.GetString("ClampDescriptionMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allow to move the clamp chamber in open position.
        /// </summary>
        public static string ClampInputMouseEnter {
            get {
                return ResourceManager.GetString("ClampInputMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set the clamp chamber function.
        /// </summary>
        public static string ClampMouseEnter {
            get {
                return ResourceManager.GetString("ClampMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allow to move the clamp chamber in close position.
        /// </summary>
        public static string ClampOutputMouseEnter {
            get {
                return ResourceManager.GetString("ClampOutputMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to CONVEYOR BELT.
        /// </summary>
        public static string ConveyorBelt {
            get {
                return ResourceManager.GetString("ConveyorBelt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Conveyor belt with control 0-10V motor function.
        /// </summary>
        public static string ConveyorBelt010MouseEnter {
            get {
                return ResourceManager.GetString("ConveyorBelt010MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Conveyor belt with control 0-10V motor.
        /// </summary>
        public static string ConveyorBelt010V {
            get {
                return ResourceManager.GetString("ConveyorBelt010V", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The control of the conveyor belt speed is single quantity.
        ///In the operation mode, the speed is continuous, taken from the Oni sense.
        ///A line frequency filtering is done.
        /// </summary>
        public static string ConveyorBelt010VDescriptionMouseEnter {
            get {
                return ResourceManager.GetString("ConveyorBelt010VDescriptionMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The motor gets into stopped position below the minimum voltage defined in the speed range.
        /// </summary>
        public static string ConveyorBelt010VInputMouseEnter {
            get {
                return ResourceManager.GetString("ConveyorBelt010VInputMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The motor gets into stopped position below the minimum voltage defined in the speed range.
        /// </summary>
        public static string ConveyorBelt010VOutputMouseEnter {
            get {
                return ResourceManager.GetString("ConveyorBelt010VOutputMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Conveyor belt with control PWM motor.
        /// </summary>
        public static string ConveyorBeltPWM {
            get {
                return ResourceManager.GetString("ConveyorBeltPWM", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Conveyor belt with control PWM motor function.
        /// </summary>
        public static string ConveyorBeltPWMMouseEnter {
            get {
                return ResourceManager.GetString("ConveyorBeltPWMMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The control of the conveyor belt speed is single quantity.
        ///In the operation mode, the speed is continuous, taken from the clamp sense.
        ///the motor starts when the speed is more than 20 % of the clamp max speed define in setup app tab. .
        /// </summary>
        public static string ConveyorBeltPWMDescriptionMouseEnter {
            get {
                return ResourceManager.GetString("ConveyorBeltPWMDescriptionMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The motor gets into stopped position when the voltage on the input is below 1V.
        /// </summary>
        public static string ConveyorBeltPWMInputMouseEnter {
            get {
                return ResourceManager.GetString("ConveyorBeltPWMInputMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Scratch the motor gets stopped when the voltage on the output is below 1V..
        /// </summary>
        public static string ConveyorBeltPWMOutputMouseEnter {
            get {
                return ResourceManager.GetString("ConveyorBeltPWMOutputMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dosing.
        /// </summary>
        public static string Dosing {
            get {
                return ResourceManager.GetString("Dosing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to EXPERT_PROGRAMS.
        /// </summary>
        public static string ExpertPrograms {
            get {
                return ResourceManager.GetString("ExpertPrograms", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Expert programs are personalized upon several possible inputs and outputs available on the selvito card. The run state is the state when you need to run the application with the complete loop .
        /// </summary>
        public static string ExpertProgramsMouseEnter {
            get {
                return ResourceManager.GetString("ExpertProgramsMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to I/O CONFIGURATION.
        /// </summary>
        public static string IOConfiguration {
            get {
                return ResourceManager.GetString("IOConfiguration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to MACHINE.
        /// </summary>
        public static string Machine {
            get {
                return ResourceManager.GetString("Machine", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to MONITORING.
        /// </summary>
        public static string Monitoring {
            get {
                return ResourceManager.GetString("Monitoring", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Read the machine stop mode (End of cycle, product missing, blocked machine, clamp chamber full, fault on input, emergency stop, stop and error on input).
        /// </summary>
        public static string OutputType1Output1MouseEnter {
            get {
                return ResourceManager.GetString("OutputType1Output1MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Read the motor run state or motor  stop state.
        /// </summary>
        public static string OutputType1Output2MouseEnter {
            get {
                return ResourceManager.GetString("OutputType1Output2MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Read if the automaton detects a fault (input 1 and 2 are not synchronized).
        /// </summary>
        public static string OutputType1Output3MouseEnter {
            get {
                return ResourceManager.GetString("OutputType1Output3MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Read if the automaton detects a test.
        /// </summary>
        public static string OutputType1Output4MouseEnter {
            get {
                return ResourceManager.GetString("OutputType1Output4MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Read if the nr. is not synchronized with the Opto Ni.
        /// </summary>
        public static string OutputType2Output1MouseEnter {
            get {
                return ResourceManager.GetString("OutputType2Output1MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Read if the axis was stopped with the minimum current.
        /// </summary>
        public static string OutputType2Output2MouseEnter {
            get {
                return ResourceManager.GetString("OutputType2Output2MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Read current reduction.
        /// </summary>
        public static string OutputType2Output3MouseEnter {
            get {
                return ResourceManager.GetString("OutputType2Output3MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Read if the outputs have to be loaded.
        /// </summary>
        public static string OutputType2Output4MouseEnter {
            get {
                return ResourceManager.GetString("OutputType2Output4MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Read if clamp chamber full.
        /// </summary>
        public static string OutputType3Output1MouseEnter {
            get {
                return ResourceManager.GetString("OutputType3Output1MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Read if fault has been detected.
        /// </summary>
        public static string OutputType3Output2MouseEnter {
            get {
                return ResourceManager.GetString("OutputType3Output2MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Read the motor run or stop function. Indicates also if no speed return has been detected..
        /// </summary>
        public static string OutputType3Output3MouseEnter {
            get {
                return ResourceManager.GetString("OutputType3Output3MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Read if the automaton detects signals out of range and stops.
        /// </summary>
        public static string OutputType3Output4MouseEnter {
            get {
                return ResourceManager.GetString("OutputType3Output4MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Three output types available.
        /// </summary>
        public static string OutputType4Output1MouseEnter {
            get {
                return ResourceManager.GetString("OutputType4Output1MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Read the motor starting signal.
        /// </summary>
        public static string OutputType4Output2MouseEnter {
            get {
                return ResourceManager.GetString("OutputType4Output2MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Outputs are available.
        /// </summary>
        public static string OutputType4Output34MouseEnter {
            get {
                return ResourceManager.GetString("OutputType4Output34MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Read the motor start signal.
        /// </summary>
        public static string OutputType7Output2MouseEnter {
            get {
                return ResourceManager.GetString("OutputType7Output2MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Read the motor start signal.
        /// </summary>
        public static string OutputType8Output2MouseEnter {
            get {
                return ResourceManager.GetString("OutputType8Output2MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Read the motor run or stop  function.
        /// </summary>
        public static string OutputType9Output1MouseEnter {
            get {
                return ResourceManager.GetString("OutputType9Output1MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to P101.
        /// </summary>
        public static string P101 {
            get {
                return ResourceManager.GetString("P101", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Nr. position 2 states function P101.
        /// </summary>
        public static string P101DescriptionMouseEnter {
            get {
                return ResourceManager.GetString("P101DescriptionMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set homing phase settings, overrides speed and torque.
        /// </summary>
        public static string P101HomingTabMouseEnter {
            get {
                return ResourceManager.GetString("P101HomingTabMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to  Choose inputs configuration states ...
        /// </summary>
        public static string P101InputsTabMouseEnter {
            get {
                return ResourceManager.GetString("P101InputsTabMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Nr. position 2 states is useful to manage position ln5 and ln6 statements to achieve the program progression by selvito .
        ///This function have to be used with speed V102 and torque C100 functions.
        /// </summary>
        public static string P101MouseEnter {
            get {
                return ResourceManager.GetString("P101MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Indicates IN 5 and/or  IN 6 actual program state..
        /// </summary>
        public static string P101OutputsTabMouseEnter {
            get {
                return ResourceManager.GetString("P101OutputsTabMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to P111.
        /// </summary>
        public static string P111 {
            get {
                return ResourceManager.GetString("P111", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set the axis position ..
        /// </summary>
        public static string P111DescriptionMouseEnter {
            get {
                return ResourceManager.GetString("P111DescriptionMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set homing phase settings, overrides speed and torque..
        /// </summary>
        public static string P111HomingTabMouseEnter {
            get {
                return ResourceManager.GetString("P111HomingTabMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Choose Inputs 1-2-3 and/or 4-5 states configuration ...
        /// </summary>
        public static string P111InputsTabInputsMouseEnter {
            get {
                return ResourceManager.GetString("P111InputsTabInputsMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Choose inputs configuration states ...
        /// </summary>
        public static string P111InputsTabMouseEnter {
            get {
                return ResourceManager.GetString("P111InputsTabMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set the position number by binary coding IN 1-2-3 (In range) and/or IN 4-5 (In decade).
        /// </summary>
        public static string P111MouseEnter {
            get {
                return ResourceManager.GetString("P111MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to P201.
        /// </summary>
        public static string P201 {
            get {
                return ResourceManager.GetString("P201", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Indicates the program´s current positions.
        /// </summary>
        public static string P201ActualPosition {
            get {
                return ResourceManager.GetString("P201ActualPosition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Position ON/OFF function  ..
        /// </summary>
        public static string P201DescriptionMouseEnter {
            get {
                return ResourceManager.GetString("P201DescriptionMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set homing phase settings, overrides speed and torque..
        /// </summary>
        public static string P201HomingPhase {
            get {
                return ResourceManager.GetString("P201HomingPhase", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set homing phase settings, overrides speed and torque..
        /// </summary>
        public static string P201HomingTabMouseEnter {
            get {
                return ResourceManager.GetString("P201HomingTabMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Choose inputs configuration states ...
        /// </summary>
        public static string P201InputsTabMouseEnter {
            get {
                return ResourceManager.GetString("P201InputsTabMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Position ON/OFF function is  ...
        /// </summary>
        public static string P201MouseEnter {
            get {
                return ResourceManager.GetString("P201MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Input logic ln5 and In6 states indicate if the axis is in position or not, it depends on position settings..
        /// </summary>
        public static string P201PositionIn5In6 {
            get {
                return ResourceManager.GetString("P201PositionIn5In6", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enables you to set a position (by default enabled) .
        /// </summary>
        public static string P201StopError {
            get {
                return ResourceManager.GetString("P201StopError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to P202.
        /// </summary>
        public static string P202 {
            get {
                return ResourceManager.GetString("P202", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Go towards the target position immediately..
        /// </summary>
        public static string P202GoToMemorized {
            get {
                return ResourceManager.GetString("P202GoToMemorized", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set homing phase settings, overrides speed and torque..
        /// </summary>
        public static string P202HomingPhase {
            get {
                return ResourceManager.GetString("P202HomingPhase", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set the position ..
        /// </summary>
        public static string P202MouseEnter {
            get {
                return ResourceManager.GetString("P202MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enables you to set a position (by default enabled) .
        /// </summary>
        public static string P202StopError {
            get {
                return ResourceManager.GetString("P202StopError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Record the data in the memory..
        /// </summary>
        public static string P202Validate {
            get {
                return ResourceManager.GetString("P202Validate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PERISTALTIC APPLICATIONS SETTINGS.
        /// </summary>
        public static string PeristalticApplicationSettings {
            get {
                return ResourceManager.GetString("PeristalticApplicationSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PERISTALTIC INPUTS.
        /// </summary>
        public static string PeristalticInputs {
            get {
                return ResourceManager.GetString("PeristalticInputs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PERISTALTIC OUTPUTS.
        /// </summary>
        public static string PeristalticOutputs {
            get {
                return ResourceManager.GetString("PeristalticOutputs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Peristaltic pump.
        /// </summary>
        public static string PeristalticPump {
            get {
                return ResourceManager.GetString("PeristalticPump", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Peristaltic pump.
        /// </summary>
        public static string PeristalticPumpMouseEnter {
            get {
                return ResourceManager.GetString("PeristalticPumpMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to P100.
        /// </summary>
        public static string PositionP100 {
            get {
                return ResourceManager.GetString("PositionP100", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to P200.
        /// </summary>
        public static string PositionP200 {
            get {
                return ResourceManager.GetString("PositionP200", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to V100.
        /// </summary>
        public static string SpeedV100 {
            get {
                return ResourceManager.GetString("SpeedV100", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to V200.
        /// </summary>
        public static string SpeedV200 {
            get {
                return ResourceManager.GetString("SpeedV200", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to C100.
        /// </summary>
        public static string TorqueC100 {
            get {
                return ResourceManager.GetString("TorqueC100", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to V101.
        /// </summary>
        public static string V101 {
            get {
                return ResourceManager.GetString("V101", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Speed and direction function with 2 position search on one turn.V101, 4 possibilities..
        /// </summary>
        public static string V101DescriptionMouseEnter {
            get {
                return ResourceManager.GetString("V101DescriptionMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allows the use of input functions (rotation direction , fast stop ...)
        /// </summary>
        public static string V101Input1MouseEnter {
            get {
                return ResourceManager.GetString("V101Input1MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allows the use of input functions (rotation direction , fast stop ...)
        /// </summary>
        public static string V101Input2MouseEnter {
            get {
                return ResourceManager.GetString("V101Input2MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allows the use of input functions (rotation direction , fast stop ...)
        /// </summary>
        public static string V101Input3MouseEnter {
            get {
                return ResourceManager.GetString("V101Input3MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allows the use of input functions (rotation direction , fast stop ...)
        /// </summary>
        public static string V101Input4MouseEnter {
            get {
                return ResourceManager.GetString("V101Input4MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allows the use of input functions (rotation direction , fast stop ...)
        /// </summary>
        public static string V101Input5MouseEnter {
            get {
                return ResourceManager.GetString("V101Input5MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allows the use of input functions (rotation direction , fast stop ...)
        /// </summary>
        public static string V101Input6MouseEnter {
            get {
                return ResourceManager.GetString("V101Input6MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Choose inputs configuration states ...
        /// </summary>
        public static string V101InputsTabMouseEnter {
            get {
                return ResourceManager.GetString("V101InputsTabMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Speed and direction with 2 positions search on one turn .
        ///4 work possibilities : 0, CW, CCW  and Reverse (2 positions/one turn)
        ///Speeds commands are : V101 , V102 , V103,  V104.
        ///Input : non-contactor input/torque C100, positions P101/P201, phase
        ///Output: Alarm resulting from the input logic, torques and positions..
        /// </summary>
        public static string V101MouseEnter {
            get {
                return ResourceManager.GetString("V101MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Choose outputs configuration states ...
        /// </summary>
        public static string V101OutputsTabMouseEnter {
            get {
                return ResourceManager.GetString("V101OutputsTabMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set V101 application ...
        /// </summary>
        public static string V101SettingsTabMouseEnter {
            get {
                return ResourceManager.GetString("V101SettingsTabMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to V102.
        /// </summary>
        public static string V102 {
            get {
                return ResourceManager.GetString("V102", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Speed and direction function with 4 position search on one turn.
        ///0° Supply position, 90° holding position, 180° open position, 270° = stop .
        /// </summary>
        public static string V102DescriptionMouseEnter {
            get {
                return ResourceManager.GetString("V102DescriptionMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allows the use of input functions (rotation direction , start/stop ...)
        /// </summary>
        public static string V102Input1MouseEnter {
            get {
                return ResourceManager.GetString("V102Input1MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allows the use of input functions (rotation direction , start/stop ...)
        /// </summary>
        public static string V102Input2MouseEnter {
            get {
                return ResourceManager.GetString("V102Input2MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allows the use of input functions (rotation direction , start/stop ...)
        /// </summary>
        public static string V102Input3MouseEnter {
            get {
                return ResourceManager.GetString("V102Input3MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allows the use of input functions (non-contactor input/torque C100, positions P101/P201, phase) .
        /// </summary>
        public static string V102Input4MouseEnter {
            get {
                return ResourceManager.GetString("V102Input4MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allows the use of input functions (non-contactor input/torque C100, positions P101/P201, phase) .
        /// </summary>
        public static string V102Input5MouseEnter {
            get {
                return ResourceManager.GetString("V102Input5MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allows the use of input functions (non-contactor input/torque C100, positions P101/P201, phase) .
        /// </summary>
        public static string V102Input6MouseEnter {
            get {
                return ResourceManager.GetString("V102Input6MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Choose inputs configuration states ...
        /// </summary>
        public static string V102InputsTabMouseEnter {
            get {
                return ResourceManager.GetString("V102InputsTabMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Speed and direction search of four positions on one turn .
        ///Position O° supplying, 90° holding position , 180 ° open position , 270 ° =stop.
        ///Speeds commands are : V101 , V102 , V103 , V104.
        ///Input : non contacting input / C100 torque input , positions P101 / P201 , phase
        ///Output : defect due to input logic , torques and positions.
        /// </summary>
        public static string V102MouseEnter {
            get {
                return ResourceManager.GetString("V102MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Choose outputs configuration states ...
        /// </summary>
        public static string V102OutputsTabMouseEnter {
            get {
                return ResourceManager.GetString("V102OutputsTabMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set V102 application ...
        /// </summary>
        public static string V102SettingsTabMouseEnter {
            get {
                return ResourceManager.GetString("V102SettingsTabMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to V103.
        /// </summary>
        public static string V103 {
            get {
                return ResourceManager.GetString("V103", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Speed and direction with 2 positions search on one turn .
        ///4 work possibilities : 0, CW, CCW  and Reverse (2 positions/one turn  ) .
        /// </summary>
        public static string V103DescriptionMouseEnter {
            get {
                return ResourceManager.GetString("V103DescriptionMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allows the use of input functions (H3001/L3101 authorization/fault, H8020 CW,  H3105 CCW, H3500 Reverse , H8000  approach speed, H8001 work speed  )
        /// </summary>
        public static string V103Input123MouseEnter {
            get {
                return ResourceManager.GetString("V103Input123MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allows the use of input functions (H3001/L3101 authorization/fault, H8020 CW,  H3105 CCW, H3500 Reverse , H8000  approach speed, H8001 work speed  )
        /// </summary>
        public static string V103Input45MouseEnter {
            get {
                return ResourceManager.GetString("V103Input45MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Facultative, enables the torque and rotation direction management .
        ///Allows the use of input functions (H3001/L3101 authorization/fault, H8020 CW,  H3105 CCW, H3500 Reverse , H8000  approach speed, H8001 work speed  ).
        /// </summary>
        public static string V103Input6MouseEnter {
            get {
                return ResourceManager.GetString("V103Input6MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Choose inputs configuration states ...
        /// </summary>
        public static string V103InputsTabMouseEnter {
            get {
                return ResourceManager.GetString("V103InputsTabMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Speed and direction with 2 positions search on one turn .
        ///4 work possibilities : 0, CW, CCW  and Reverse (2 positions/one turn  ) .
        /// </summary>
        public static string V103MouseEnter {
            get {
                return ResourceManager.GetString("V103MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Choose outputs configuration states ...
        /// </summary>
        public static string V103OutputsTabMouseEnter {
            get {
                return ResourceManager.GetString("V103OutputsTabMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set V103 application ...
        /// </summary>
        public static string V103SettingsTabMouseEnter {
            get {
                return ResourceManager.GetString("V103SettingsTabMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to V104.
        /// </summary>
        public static string V104 {
            get {
                return ResourceManager.GetString("V104", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to CCW.
        /// </summary>
        public static string V104CCWDirection {
            get {
                return ResourceManager.GetString("V104CCWDirection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to CW.
        /// </summary>
        public static string V104CWDirection {
            get {
                return ResourceManager.GetString("V104CWDirection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Speed and direction with 2 positions search on one turn .
        ///4 work possibilities : 0, CW, CCW  and Reverse (2 positions/one turn) depending on PWM input.
        /// </summary>
        public static string V104DescriptionMouseEnter {
            get {
                return ResourceManager.GetString("V104DescriptionMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Stopped .
        /// </summary>
        public static string V104FastStop {
            get {
                return ResourceManager.GetString("V104FastStop", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allows the use of input functions (H3001/L3101 authorization/fault, H8020 CW,  H3105 CCW, H3500 Reverse , H8000  approach speed, H8001 work speed  ).
        /// </summary>
        public static string V104Input123MouseEnter {
            get {
                return ResourceManager.GetString("V104Input123MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allows the use of input functions (this input cans supply the PWM signal).
        /// </summary>
        public static string V104Input45MouseEnter {
            get {
                return ResourceManager.GetString("V104Input45MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Choose inputs configuration states ...
        /// </summary>
        public static string V104InputsTabMouseEnter {
            get {
                return ResourceManager.GetString("V104InputsTabMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Speed and direction search of two positions one turn depending on PWM input .
        /// </summary>
        public static string V104MouseEnter {
            get {
                return ResourceManager.GetString("V104MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Choose outputs configuration states ...
        /// </summary>
        public static string V104OutputsTabMouseEnter {
            get {
                return ResourceManager.GetString("V104OutputsTabMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rate of acceleration .
        /// </summary>
        public static string V104RateOfAcceleration {
            get {
                return ResourceManager.GetString("V104RateOfAcceleration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rate of deceleration .
        /// </summary>
        public static string V104RateOfDeceleration {
            get {
                return ResourceManager.GetString("V104RateOfDeceleration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set V104 application ...
        /// </summary>
        public static string V104SettingsTabMouseEnter {
            get {
                return ResourceManager.GetString("V104SettingsTabMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set error delay when reacting to the phase loss .
        /// </summary>
        public static string V104StopRemoveError {
            get {
                return ResourceManager.GetString("V104StopRemoveError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to V201.
        /// </summary>
        public static string V201 {
            get {
                return ResourceManager.GetString("V201", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Copier, erases any program in the memory.
        /// </summary>
        public static string V201Description {
            get {
                return ResourceManager.GetString("V201Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Copier, erases any program in the memory.
        /// </summary>
        public static string V201MouseEnter {
            get {
                return ResourceManager.GetString("V201MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to VALVE.
        /// </summary>
        public static string Valve {
            get {
                return ResourceManager.GetString("Valve", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Valve with 30 positions motor function.
        /// </summary>
        public static string Valve30MouseEnter {
            get {
                return ResourceManager.GetString("Valve30MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Valve with 30 positions.
        /// </summary>
        public static string Valve30positions {
            get {
                return ResourceManager.GetString("Valve30positions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set valve motor functions (input, positions !!!).
        /// </summary>
        public static string Valve30PositionsAppSettingsMouseEnter {
            get {
                return ResourceManager.GetString("Valve30PositionsAppSettingsMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Valve turn clockwise with the smaller way to the desired position.
        ///Any search of the absolute position.
        /// </summary>
        public static string Valve30PositionsDescriptionMouseEnter {
            get {
                return ResourceManager.GetString("Valve30PositionsDescriptionMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Torque when the motor is stopping.
        /// </summary>
        public static string Valve30PositionsHomingTorqueMouseEnter {
            get {
                return ResourceManager.GetString("Valve30PositionsHomingTorqueMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set V104, number of positions, output functions (fault and error).
        /// </summary>
        public static string Valve30PositionsOutputMouseEnter {
            get {
                return ResourceManager.GetString("Valve30PositionsOutputMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Valve torque on the valve.
        /// </summary>
        public static string Valve30PositionsValveTorqueMouseEnter {
            get {
                return ResourceManager.GetString("Valve30PositionsValveTorqueMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set positions number, inputs functions, input positions.
        /// </summary>
        public static string Valve30PositionsVInputMouseEnter {
            get {
                return ResourceManager.GetString("Valve30PositionsVInputMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Valve with 4 positions motor function.
        /// </summary>
        public static string Valve4MouseEnter {
            get {
                return ResourceManager.GetString("Valve4MouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Valve with 4 positions.
        /// </summary>
        public static string Valve4positions {
            get {
                return ResourceManager.GetString("Valve4positions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set valve motor functions (input, positions !!!).
        /// </summary>
        public static string Valve4PositionsAppSettingsMouseEnter {
            get {
                return ResourceManager.GetString("Valve4PositionsAppSettingsMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Valve turn clockwise with the smaller way to the desired position.
        ///Search in the range 0-360° of the desired absolute position.
        /// </summary>
        public static string Valve4PositionsDescriptionMouseEnter {
            get {
                return ResourceManager.GetString("Valve4PositionsDescriptionMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Torque when the motor is stopping.
        /// </summary>
        public static string Valve4PositionsHomingTorqueMouseEnter {
            get {
                return ResourceManager.GetString("Valve4PositionsHomingTorqueMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set V104, number of positions, output functions (fault and error).
        /// </summary>
        public static string Valve4PositionsOutputMouseEnter {
            get {
                return ResourceManager.GetString("Valve4PositionsOutputMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set positions number, inputs functions, input positions.
        /// </summary>
        public static string Valve4PositionsValvePositionsMouseEnter {
            get {
                return ResourceManager.GetString("Valve4PositionsValvePositionsMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Valve torque on the valve.
        /// </summary>
        public static string Valve4PositionsValveTorqueMouseEnter {
            get {
                return ResourceManager.GetString("Valve4PositionsValveTorqueMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set positions number, inputs functions, input positions.
        /// </summary>
        public static string Valve4PositionsVInputMouseEnter {
            get {
                return ResourceManager.GetString("Valve4PositionsVInputMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Worm gear.
        /// </summary>
        public static string WormGear {
            get {
                return ResourceManager.GetString("WormGear", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Worm gear function.
        /// </summary>
        public static string WormGearMouseEnter {
            get {
                return ResourceManager.GetString("WormGearMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Provides the motor speed, which is proportionnal to the asservissement voltage cheked. This voltage is indepedent from the input supply..
        /// </summary>
        public static string WormGearPositionsDescriptionMouseEnter {
            get {
                return ResourceManager.GetString("WormGearPositionsDescriptionMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Choose the type of inputs  (General characteristics).
        /// </summary>
        public static string WormGearPositionsVInputMouseEnter {
            get {
                return ResourceManager.GetString("WormGearPositionsVInputMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Choose the type of outputs (General characteristics).
        /// </summary>
        public static string WormGearPositionsVOutputMouseEnter {
            get {
                return ResourceManager.GetString("WormGearPositionsVOutputMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Proportional worm gear.
        /// </summary>
        public static string WormGearProportional {
            get {
                return ResourceManager.GetString("WormGearProportional", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Provides the motor speed, which is proportionnal to the asservissement voltage cheked. This voltage is indepedent from the input supply.
        /// </summary>
        public static string WormGearProportionalDescriptionMouseEnter {
            get {
                return ResourceManager.GetString("WormGearProportionalDescriptionMouseEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Motor speed proportional to asservissement voltage.
        /// </summary>
        public static string WormGearProportionalMouseEnter {
            get {
                return ResourceManager.GetString("WormGearProportionalMouseEnter", resourceCulture);
            }
        }
    }
}
