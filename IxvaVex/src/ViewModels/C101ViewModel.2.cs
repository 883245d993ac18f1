/*
 * Holds the settings of one drive program as bindable properties and pushes them to a motion
 * controller. Each setter stores its value and raises a change notification; the setters for the
 * input 5 and input 6 signal types also clear the other two types of that input. LoadProgram reads
 * the stored fields, converts some of them to drive units through the controller's unit converter
 * or a clock-frequency object, and writes them one register at a time through WriteRegister. It
 * then reads some parameter categories back, commits, and finally activates the test type.
 * SaveApplicationSettings writes every setting as an XML element, and LoadApplicationSettings
 * matches elements by name, using GetValueForNode to take each element's text and move past it.
 */
using IxvaVex.Resources;
using MCLIB_NET;
using MCManager.Models;
using System;
using System.Linq.Expressions;
using System.Xml;

namespace IxvaVex.ViewModels
{
    /// <summary>
    /// Uses _motionController and _projName from ProgramViewModel. _motionController may be null:
    /// the hardware-limit getters and LoadProgram check for that, and the conversion helpers are
    /// only reached from inside LoadProgram's null check.
    /// </summary>
    public class C101ViewModel : ProgramViewModel
    {
        #region Constants

        /// <summary>
        /// WPF pack path for the output type 2 picture. The constructor uses it as the starting
        /// OutputImageSource, because type 2 is the output type checked at construction.
        /// </summary>
        public const string OUTPUT_2_IMAGE_SOURCE = "/IxvaVex;component/Resources/Images/TorqueC100/Outputs1.png";
        /// <summary>
        /// WPF pack path for the output type 10 picture, the counterpart of OUTPUT_2_IMAGE_SOURCE.
        /// </summary>
        public const string OUTPUT_10_IMAGE_SOURCE = "/IxvaVex;component/Resources/Images/TorqueC100/Outputs2.png";

        #endregion

        #region Attributes
        /// <summary>
        /// LoadProgram reads the output type choice and the per-type frequencies, speeds and
        /// torques from this object, and the XML save and load round-trip those same values.
        /// </summary>
        OutputsViewModel _outputsViewModel;
        string _outputImageSource;
        /// <summary>
        /// GetPolarityDriverValue clears bit 0 of the polarity word when this flag is false.
        /// </summary>
        bool _isIN1HighActive;
        /// <summary>
        /// GetPolarityDriverValue clears bit 1 when this flag is false.
        /// </summary>
        bool _isIN2HighActive;
        /// <summary>
        /// GetPolarityDriverValue clears bit 3 when this flag is false; no flag controls bit 2, so
        /// bit 2 always stays set.
        /// </summary>
        bool _isIN4HighActive;
        /// <summary>
        /// Input range ends are stored as entered and converted as mNm torque in LoadProgram.
        /// Nothing compares a maximum with its minimum.
        /// </summary>
        double _input5MaxValue;
        double _input5MinValue;
        double _input6MaxValue;
        double _input6MinValue;
        /// <summary>
        /// These three flags pick the signal type of input 5. The setters keep at most one of them
        /// true.
        /// </summary>
        bool _isInput5_010V;
        bool _isInput5_05V;
        bool _isInput5_PWM;
        /// <summary>
        /// The same kind of flag set for input 6, with the same at-most-one-true rule.
        /// </summary>
        bool _isInput6_010V;
        bool _isInput6_05V;
        bool _isInput6_PWM;
        /// <summary>
        /// Exposed as TorqueWindow, and LoadProgram converts it as an mNm torque before writing it.
        /// </summary>
        double _dVelocityWindow = 50;
        /// <summary>
        /// Written to the drive as its raw integer, with no unit conversion.
        /// </summary>
        UInt16 _u16VelocityWindowTime = 10;
        /// <summary>
        /// Holds mA for GetNativeCurrentFrom_mA, so 25E3 is 25000 mA.
        /// </summary>
        double _dMaxCurrent = 25E3;
        /// <summary>
        /// The voltage and temperature limits are kept multiplied by 1000. For example, 8E3 appears
        /// as 8 through MinimumSWVoltage, while LoadProgram writes the scaled 8000 itself.
        /// </summary>
        double _dMinimumSWVoltage = 8E3;
        double _dMaximumSWVoltage = 57E3;
        double _dMinimumSWTemperature = -40E3;
        double _dMaximumSWTemperature = 110E3;
        /// <summary>
        /// LoadProgram writes the three gain fields to both the speed filter and the torque filter,
        /// so one set of values serves both.
        /// </summary>
        UInt32 _u32ProportionalGain = 4171;
        UInt32 _u32IntegralGain = 75;
        UInt32 _u32ConstantScaling = 6;
        #endregion

        #region Constructor
        /// <summary>
        /// Sets the starting state: both output types are available with type 2 checked, IN1, IN2
        /// and IN4 are high-active, and the 0–10 V type is chosen for inputs 5 and 6.
        /// </summary>
        public C101ViewModel(MotionController motionController) : base(motionController)
        {
            _outputsViewModel = new OutputsViewModel(motionController);
            // Both output types are enabled so that either can be chosen. Checking type 2 matches
            // the starting output picture set just below.
            _outputsViewModel.IsType2Enabled = true;
            _outputsViewModel.IsType10Enabled = true;
            _outputsViewModel.IsType2Checked = true;
            _outputImageSource = OUTPUT_2_IMAGE_SOURCE;
            // The project name lives in the base class's _projName, which ProjectName exposes.
            _projName = "C101";
            _isIN1HighActive = true;
            _isIN2HighActive = true;
            _isIN4HighActive = true;
            // These are raw mNm values. Input 5 starts with 0 as its maximum and 20000 as its
            // minimum, and input 6 starts with 1000 as its maximum and 0 as its minimum.
            _input5MaxValue = 0;
            _input5MinValue = 20E3;
            _input6MaxValue = 1E3;
            _input6MinValue = 0;
            // Goes through the property rather than the field, so a notification is raised and the
            // other input 5 type flags are cleared by the setter.
            IsInput5_010V = true;
            IsInput6_010V = true;
        }
        #endregion

        #region Properties
        /// <summary>
        /// LoadProgram and the XML methods use whatever object is stored here when they run, so
        /// replacing it changes which output settings get written and saved.
        /// </summary>
        public OutputsViewModel OutputsViewModel
        {
            get{ return _outputsViewModel; }
            set
            {
                _outputsViewModel = value;
                OnPropertyChanged(() => OutputsViewModel);
            }
        }

        /// <summary>
        /// Nothing shown changes this after construction; it carries OUTPUT_2_IMAGE_SOURCE unless a
        /// binding or caller sets it.
        /// </summary>
        public string OutputImageSource
        {
            get { return _outputImageSource; }
            set
            {
                _outputImageSource = value;
                OnPropertyChanged(() => OutputImageSource);
            }
        }

        /// <summary>
        /// Reads and writes the inherited _projName, so this value and the base class's field are
        /// always the same.
        /// </summary>
        public string ProjectName
        {
            get { return _projName; }
            set
            {
                _projName = value;
                OnPropertyChanged(() => ProjectName);
            }
        }
        /// <summary>
        /// A true value keeps bit 0 of the polarity word set, and false clears it.
        /// </summary>
        public bool IsIN1HighActive
        {
            get { return _isIN1HighActive; }
            set
            {
                _isIN1HighActive = value;
                OnPropertyChanged(() => IsIN1HighActive);
            }
        }
        public bool IsIN2HighActive
        {
            get { return _isIN2HighActive; }
            set
            {
                _isIN2HighActive = value;
                OnPropertyChanged(() => IsIN2HighActive);
            }
        }
        public bool IsIN4HighActive
        {
            get { return _isIN4HighActive; }
            set
            {
                _isIN4HighActive = value;
                OnPropertyChanged(() => IsIN4HighActive);
            }
        }
        /// <summary>
        /// Taken as mNm and converted with GetNativeTorqueFrom_mNm when the input 5 registers are
        /// written. No range check happens here.
        /// </summary>
        public double Input5MaxValue
        {
            get { return _input5MaxValue; }
            set
            {
                _input5MaxValue = value;
                OnPropertyChanged(() => Input5MaxValue);
            }
        }
        public double Input5MinValue
        {
            get { return _input5MinValue; }
            set
            {
                _input5MinValue = value;
                OnPropertyChanged(() => Input5MinValue);
            }
        }
        /// <summary>
        /// The same conversion applies to input 6 values.
        /// </summary>
        public double Input6MaxValue
        {
            get { return _input6MaxValue; }
            set
            {
                _input6MaxValue = value;
                OnPropertyChanged(() => Input6MaxValue);
            }
        }
        public double Input6MinValue
        {
            get { return _input6MinValue; }
            set
            {
                _input6MinValue = value;
                OnPropertyChanged(() => Input6MinValue);
            }
        }
        /// <summary>
        /// The notification is raised first. Then, only when the new value is true, the two sibling
        /// flags are set false through their own setters; seeing false, those setters do not
        /// cascade any further. Setting false clears nothing, so all three flags can end up false.
        /// LoadProgram maps 0–10 V to "0", 0–5 V to "1", PWM to "2", and writes "0" when no flag is
        /// set.
        /// </summary>
        public bool IsInput5_010V
        {
            get
            {
                return _isInput5_010V;
            }

            set
            {
                _isInput5_010V = value;
                OnPropertyChanged(() => IsInput5_010V);
                if (_isInput5_010V)
                {
                    IsInput5_05V = false;
                    IsInput5_PWM = false;
                }
            }
        }
        /// <summary>
        /// Same pattern as the other type flags: a true value clears IsInput5_010V and
        /// IsInput5_PWM.
        /// </summary>
        public bool IsInput5_05V
        {
            get
            {
                return _isInput5_05V;
            }

            set
            {
                _isInput5_05V = value;
                OnPropertyChanged(() => IsInput5_05V);
                if (_isInput5_05V)
                {
                    IsInput5_010V = false;
                    IsInput5_PWM = false;
                }
            }
        }
        /// <summary>
        /// A true value clears the two voltage types of input 5.
        /// </summary>
        public bool IsInput5_PWM
        {
            get
            {
                return _isInput5_PWM;
            }

            set
            {
                _isInput5_PWM = value;
                OnPropertyChanged(() => IsInput5_PWM);
                if (_isInput5_PWM)
                {
                    IsInput5_010V = false;
                    IsInput5_05V = false;
                }
            }
        }
        /// <summary>
        /// Input 6 copy of the input 5 pattern: a true value clears IsInput6_05V and IsInput6_PWM.
        /// </summary>
        public bool IsInput6_010V
        {
            get
            {
                return _isInput6_010V;
            }

            set
            {
                _isInput6_010V = value;
                OnPropertyChanged(() => IsInput6_010V);
                if (_isInput6_010V)
                {
                    IsInput6_05V = false;
                    IsInput6_PWM = false;
                }
            }
        }
        /// <summary>
        /// A true value clears IsInput6_010V and IsInput6_PWM.
        /// </summary>
        public bool IsInput6_05V
        {
            get
            {
                return _isInput6_05V;
            }

            set
            {
                _isInput6_05V = value;
                OnPropertyChanged(() => IsInput6_05V);
                if (_isInput6_05V)
                {
                    IsInput6_010V = false;
                    IsInput6_PWM = false;
                }
            }
        }
        /// <summary>
        /// A true value clears both voltage types of input 6.
        /// </summary>
        public bool IsInput6_PWM
        {
            get
            {
                return _isInput6_PWM;
            }

            set
            {
                _isInput6_PWM = value;
                OnPropertyChanged(() => IsInput6_PWM);
                if (_isInput6_PWM)
                {
                    IsInput6_010V = false;
                    IsInput6_05V = false;
                }
            }
        }
        /// <summary>
        /// Backed by _dVelocityWindow, which LoadProgram converts as mNm.
        /// </summary>
        public double TorqueWindow
        {
            get{ return _dVelocityWindow; }
            set
            { 
                _dVelocityWindow = value;
                OnPropertyChanged(() => TorqueWindow);
            }
        }
        /// <summary>
        /// UInt16 limits this to 0–65535; a larger value in a settings file makes UInt16.Parse
        /// throw during loading.
        /// </summary>
        public UInt16 TorqueWindowTime
        {
            get{ return _u16VelocityWindowTime; }
            set
            {
                _u16VelocityWindowTime = value;
                OnPropertyChanged(() => TorqueWindowTime);
            }
        }
        /// <summary>
        /// A value in mA, which LoadProgram rounds to the converter's rated scale.
        /// </summary>
        public double MaxCurrent
        {
            get{ return _dMaxCurrent; }
            set
            {
                _dMaxCurrent = value;
                OnPropertyChanged(() => MaxCurrent);
            }
        }
        /// <summary>
        /// Read-only and raises no notification. Without a controller it returns 25E3, the same
        /// figure as the default _dMaxCurrent. Unlike the voltage and temperature getters, it
        /// returns the controller value without dividing by 1000.
        /// </summary>
        public double MaximumHWPeakCurrent
        {
            get
            {
                if (_motionController == null)
                    return 25E3;
                return _motionController.ConfigHelperSync.SystemProtectionSettings.MaximumHWPeakCurrent;
            }
        }
        /// <summary>
        /// Divides the controller value by 1000, so it is on the same scale as MinimumSWVoltage.
        /// The fallback of 8 matches the default 8E3 divided by 1000.
        /// </summary>
        public double MinimumHWVoltage
        {
            get
            {
                if (_motionController == null)
                    return 8;
                return _motionController.ConfigHelperSync.SystemProtectionSettings.MinimumHWVoltage / 1000;
            }
        }
        /// <summary>
        /// Converts between the displayed value and the stored ×1000 field. Setting 12 stores
        /// 12000, and the getter returns 12 again.
        /// </summary>
        public double MinimumSWVoltage
        {
            get
            {
                return _dMinimumSWVoltage / 1000;
            }
            set
            {
                _dMinimumSWVoltage = value * 1000;
                OnPropertyChanged(() => MinimumSWVoltage);
            }
        }
        /// <summary>
        /// Same ×1000 scaling: the default 57E3 is shown as 57.
        /// </summary>
        public double MaximumSWVoltage
        {
            get
            {
                return _dMaximumSWVoltage / 1000;
            }
            set
            {
                _dMaximumSWVoltage = value * 1000;
                OnPropertyChanged(() => MaximumSWVoltage);
            }
        }
        /// <summary>
        /// Scaled like MinimumHWVoltage. The fallback of -40 matches the default software minimum
        /// of -40E3 divided by 1000.
        /// </summary>
        public double MinimumHWTemperature
        {
            get
            {
                if (_motionController == null)
                    return -40;
                return _motionController.ConfigHelperSync.SystemProtectionSettings.MinimumHWTemperature / 1000;
            }
        }
        /// <summary>
        /// Setting -40 stores -40000, and that stored figure is what LoadProgram writes to the
        /// drive.
        /// </summary>
        public double MinimumSWTemperature
        {
            get
            {
                return _dMinimumSWTemperature / 1000;
            }
            set
            {
                _dMinimumSWTemperature = value * 1000;
                OnPropertyChanged(() => MinimumSWTemperature); 
            }
        }
        /// <summary>
        /// The default 110E3 is shown as 110.
        /// </summary>
        public double MaximumSWTemperature
        {
            get
            {
                return _dMaximumSWTemperature / 1000;
            }
            set
            {
                _dMaximumSWTemperature = value * 1000;
                OnPropertyChanged(() => MaximumSWTemperature);
            }
        }
        /// <summary>
        /// Written unchanged to the first subindex of both filter registers.
        /// </summary>
        public UInt32 ProportionalGain
        {
            get
            {
                return _u32ProportionalGain;
            }
            set
            {
                _u32ProportionalGain = value;
                OnPropertyChanged(() => ProportionalGain);
            }
        }
        /// <summary>
        /// Written unchanged to the second subindex of both filter registers.
        /// </summary>
        public UInt32 IntegralGain
        {
            get
            {
                return _u32IntegralGain;
            }
            set
            {
                _u32IntegralGain = value;
                OnPropertyChanged(() => IntegralGain);
            }
        }
        /// <summary>
        /// Written unchanged to the third subindex of both filter registers.
        /// </summary>
        public UInt32 ConstantScaling
        {
            get
            {
                return _u32ConstantScaling;
            }
            set
            {
                _u32ConstantScaling = value;
                OnPropertyChanged(() => ConstantScaling);
            }
        }
        #endregion

        #region functions
        /// <summary>
        /// Put together the polarity driver value
        /// </summary>
        /// <returns></returns>
        private string GetPolarityDriverValue()
        {
            // Starts with all 16 bits set and clears one bit for each input flagged not
            // high-active, giving bit 0 for IN1, bit 1 for IN2 and bit 3 for IN4. For example,
            // with only IN2 false the result is 0xFFFF & 0xFFFD = 0xFFFD, returned as the decimal
            // text "65533". With all three flags true it returns "65535". LoadProgram writes the
            // result to 0x2A02:01.
            UInt16 polarityDriverValue = 0xFFFF;
            if (!_isIN1HighActive)
            {
                polarityDriverValue &= (UInt16)~Convert.ToUInt16("0001", 2);
            }
            if (!_isIN2HighActive)
            {
                polarityDriverValue &= (UInt16)~Convert.ToUInt16("0010", 2);
            }
            if (!_isIN4HighActive)
            {
                polarityDriverValue &= (UInt16)~Convert.ToUInt16("1000", 2);
            }
            return polarityDriverValue.ToString();
        }

        /// <summary>
        /// Converts through the controller's UnitsConverter with the unit "mNm". double.ToString
        /// uses the current culture, so the decimal separator in the written text depends on it.
        /// </summary>
        private string GetNativeTorqueFrom_mNm(double torque_mNm)
        {
            double torqueNative = _motionController.UnitsConverter.torqueUserToNative(torque_mNm, "mNm");
            return torqueNative.ToString();
        }

        /// <summary>
        /// Performs exactly the same mNm torque conversion as GetNativeTorqueFrom_mNm.
        /// </summary>
        private string GetNativeCurrentFrom_mNm(double torque_mNm)
        {
            double torqueNative = _motionController.UnitsConverter.torqueUserToNative(torque_mNm, "mNm");
            return torqueNative.ToString();
        }

        /// <summary>
        /// Reads a clock frequency from object 0x2A1F:01 and returns round(time_us × 1e-6 ×
        /// frequency). For example, with a frequency of 100000000, 10 µs gives 1000 counts.
        /// Math.Round rounds midpoints to even by default.
        /// </summary>
        private string GetActiveCountsFrom_us(double time_us)
        {
            MCObject fpgaFrequency = _motionController.getObjectByIndex("0x2A1F", "0x01");
            uint fpgaClockFrequency = DataConverter.getNumericValueU32(fpgaFrequency.SyncValue);
            return Math.Round(time_us * Math.Pow(10, -6)* fpgaClockFrequency, 0).ToString();
        }

        /// <summary>
        /// Reads a clock frequency from object 0x2A0B:01 and returns frequency ÷ time_Hz, rounded.
        /// For example, with a frequency of 100000000, 20000 Hz gives 5000 counts. Because the
        /// division is floating point, 0 Hz produces infinity rather than an exception.
        /// </summary>
        private string GetActiveCountsFrom_Hz(double time_Hz)
        {
            MCObject fpgaFrequency = _motionController.getObjectByIndex("0x2A0B", "0x01");
            uint fpgaClockFrequency = DataConverter.getNumericValueU32(fpgaFrequency.SyncValue);
            return Math.Round(fpgaClockFrequency/time_Hz, 0).ToString();
        }

        /// <summary>
        /// Converts through the controller's UnitsConverter with the unit "rpm".
        /// </summary>
        private string GetNativeVelocityFrom_rpm(double velocity_rpm)
        {
            double velocityNative = _motionController.UnitsConverter.velocityUserToNative(velocity_rpm, "rpm");
            return velocityNative.ToString();
        }

        /// <summary>
        /// Converts through the controller's UnitsConverter with the unit "rpm/s".
        /// </summary>
        private string GetNativeAccelerationFrom_rpm_s(double acceleration_rpm_s)
        {
            double accelerationNative = _motionController.UnitsConverter.accelerationUserToNative(acceleration_rpm_s, "rpm/s");
            return accelerationNative.ToString();
        }

        /// <summary>
        /// Maps mA onto the converter's rated scale and rounds to a whole number before turning it
        /// into text.
        /// </summary>
        private string GetNativeCurrentFrom_mA(double current_mA)
        {
            return Math.Round(_motionController.UnitsConverter.currentValueToRated(current_mA),0).ToString();
        }

        /// <summary>
        /// Every drive write in LoadProgram comes through here: look up the object, set its text
        /// value, then call writeMCObjectToNetworkConfirmed and setControllerNetworkValue in that
        /// order. An exception from any step stops LoadProgram at that register.
        /// </summary>
        private void WriteRegister(string index, string subindex, string value)
        {
            MCObject mcObject = _motionController.getObjectByIndex(index, subindex);
            mcObject.Value = value;
            _motionController.writeMCObjectToNetworkConfirmed(mcObject);
            _motionController.setControllerNetworkValue(mcObject);
        }

        /// <summary>
        /// The title text comes from the resource strings.
        /// </summary>
        public override string GetProgramTitle()
        {
            return ResourceTexts.C101;
        }

        /// <summary>
        /// The sequence is: pause status polling, run the base load, brake a running drive, write
        /// the settings, read categories back, set the test type, commit, activate the test type,
        /// and resume polling. base.LoadProgram runs outside the try, so an exception from it skips
        /// the restore of polling.
        /// </summary>
        public override void LoadProgram()
        {
            // Polling stays off for the whole write sequence and is set back to true at the end.
            Statusbar.Instance.CanPoolDriveInformation = false;
            base.LoadProgram();
            // Without a controller, only the base load and the polling toggle happen.
            if (_motionController != null)
            {
                // The first failing step jumps to the catch. Later registers then keep their old
                // values, and the commit and activation are skipped.
                try
                {
                    //When loading program we want to set the motor in Sync State
                    EStateMachineStatusManaged state = _motionController.getCurrentState();
                    // Only a drive that is operation-enabled or moving gets the
                    // brake-motion command. A drive in any other state is left as it is.
                    if (state == EStateMachineStatusManaged.SM_STATUS_OPERATION_ENABLED || state == EStateMachineStatusManaged.SM_STATUS_MOVING)
                        _motionController.setStateMachine(EStateMachineStatusManaged.SM_CMD_BRAKE_MOTION);

                    /******** SPEED WINDOW SPEED WINDOW TIME ********/
                    WriteRegister("0x2508", "0x00", GetNativeTorqueFrom_mNm(_dVelocityWindow));
                    // The window time is written as its raw integer, while the window value
                    // written just above goes through the torque conversion.
                    WriteRegister("0x2509", "0x00", _u16VelocityWindowTime.ToString());

                    /************** CURRENT LIMIT ***************/
                    WriteRegister("0x6073", "0x00", GetNativeCurrentFrom_mA(_dMaxCurrent));

                    /********** TEMPERATURE SW PROTECTION ***********/
                    //Maximum SW temperature
                    WriteRegister("0x20C2", "0x02", _dMaximumSWTemperature.ToString());
                    //Minimum SW temperature
                    WriteRegister("0x20C2", "0x03", _dMinimumSWTemperature.ToString());

                    /*************** VOLTAGE SW PROTECTION ****************/
                    //Maximum SW voltage
                    WriteRegister("0x2101", "0x02", _dMaximumSWVoltage.ToString());
                    //Minimum SW voltage 
                    WriteRegister("0x2101", "0x03", _dMinimumSWVoltage.ToString());

                    /******** PI SPEED FILTER ********/
                    WriteRegister("0x2503", "0x01", _u32ProportionalGain.ToString());
                    // The speed filter takes the three shared gain fields.
                    WriteRegister("0x2503", "0x02", _u32IntegralGain.ToString());
                    WriteRegister("0x2503", "0x03", _u32ConstantScaling.ToString());
                    /******** PI TORQUE FILTER ********/
                    WriteRegister("0x2502", "0x01", _u32ProportionalGain.ToString());
                    // The torque filter gets the same three values again, so the two filters
                    // always receive identical gains.
                    WriteRegister("0x2502", "0x02", _u32IntegralGain.ToString());
                    WriteRegister("0x2502", "0x03", _u32ConstantScaling.ToString());

                    //Read to update dictionary from drive and to show values
                    CategoryHelper.ReadParametersFromCategory(Category.E_TEMPERATURE_SW_PROTECTION, _motionController);
                    // These reads come after the writes, so what gets read reflects the values
                    // just sent.
                    CategoryHelper.ReadParametersFromCategory(Category.E_VOLTAGE_SW_PROTECTION, _motionController);
                    CategoryHelper.ReadParametersFromCategory(Category.E_SPEED_CONTROLLER_HELPERS, _motionController);
                    CategoryHelper.ReadParametersFromCategory(Category.E_TORQUE_CONTROLLER_HELPERS, _motionController);

                    // Type 2 takes precedence if both flags are checked. If neither is checked, no
                    // output register is written. The type number goes into 0x2C00:01, followed by
                    // that type's two PWM frequencies as counts, speed as native velocity, and
                    // torque as native torque.
                    if (_outputsViewModel.IsType2Checked)
                    {
                        /******** OUTPUTS ********/
                        //Type
                        WriteRegister("0x2C00", "0x01", "2");
                        //Output 1 PWM frequency
                        WriteRegister("0x2C00", "0x02", GetActiveCountsFrom_Hz(_outputsViewModel.T2O1PWMFreq));
                        //Output 1 speed 1
                        WriteRegister("0x2C00", "0x03", GetNativeVelocityFrom_rpm(_outputsViewModel.T2O1S1Velocity));
                        //Output 2 PWM frequency
                        WriteRegister("0x2C00", "0x04", GetActiveCountsFrom_Hz(_outputsViewModel.T2O2PWMFreq));
                        //Output 2 torque 2
                        WriteRegister("0x2C00", "0x05", GetNativeTorqueFrom_mNm(_outputsViewModel.T2O2S2Torque));
                    }
                    else if (_outputsViewModel.IsType10Checked)
                    {
                        /******** OUTPUTS ********/
                        //Type
                        WriteRegister("0x2C00", "0x01", "10");
                        //Output 1 PWM frequency
                        WriteRegister("0x2C00", "0x02", GetActiveCountsFrom_Hz(_outputsViewModel.T10O1PWMFreq));
                        //Output 1 speed 1
                        WriteRegister("0x2C00", "0x03", GetNativeVelocityFrom_rpm(_outputsViewModel.T10O1S1Velocity));
                        //Output 2 PWM frequency
                        WriteRegister("0x2C00", "0x04", GetActiveCountsFrom_Hz(_outputsViewModel.T10O2PWMFreq));
                        //Output 2 torque 2
                        WriteRegister("0x2C00", "0x05", GetNativeTorqueFrom_mNm(_outputsViewModel.T10O2S2Torque));
                    }

                    /******** I/O POLARITY ********/
                    WriteRegister("0x2A02", "0x01", GetPolarityDriverValue());

                    /******* INPUT 5 ********/
                    //Functionality
                    WriteRegister("0x2C00", "0x14", "0");
                    //Type
                    WriteRegister("0x2C00", "0x15", _isInput5_010V ? "0" :
                                            (_isInput5_05V ? "1" :
                                            (_isInput5_PWM ? "2" : "0")));
                    //Value at maximum
                    WriteRegister("0x2C00", "0x16", GetNativeTorqueFrom_mNm(_input5MaxValue));
                    //Value at minimum
                    WriteRegister("0x2C00", "0x17", GetNativeTorqueFrom_mNm(_input5MinValue));
                    /******* INPUT 6 ********/
                    //Type
                    WriteRegister("0x2C00", "0x18", _isInput6_010V ? "0" :
                                        (_isInput6_05V ? "1" :
                                        (_isInput6_PWM ? "2" : "0")));
                    //Value at maximum
                    WriteRegister("0x2C00", "0x19", GetNativeTorqueFrom_mNm(_input6MaxValue));
                    //Value at minimum
                    WriteRegister("0x2C00", "0x1A", GetNativeTorqueFrom_mNm(_input6MinValue));

                    /********TEST TYPE********/
                    WriteRegister("0x2C10", "0x03", "4");

                    // Runs after every configuration write, including the test type 4 set on
                    // 0x2C10:03, and before 0x2C10:01 is written to activate that test type.
                    _motionController.CommitParameters();

                    /********ACTIVATE TEST TYPE********/
                    WriteRegister("0x2C10", "0x01", "4");
                }
                catch (Exception e)
                {
                    // The error is shown and not rethrown, so execution goes on to restore
                    // polling.
                    MCManagerClass.ShowError("Error loading program." + Environment.NewLine + ErrorManager.GetFormattedErrorMessage(e.Message));
                }
            }
            // Reached after success, after a caught exception, and when there is no controller.
            Statusbar.Instance.CanPoolDriveInformation = true;
        }

        /// <summary>
        /// Save
        /// </summary>
        /// <param name="xmlWriter"></param>
        public override void SaveApplicationSettings(XmlWriter xmlWriter)
        {
            #region XML generation
            // Each element name matches a name LoadApplicationSettings checks, and loading matches
            // by name, not by position. Numbers are written with ToString and read back with
            // Parse, both using the current culture.
            xmlWriter.WriteElementString("ProjectName", ProjectName);
            xmlWriter.WriteElementString("IsIN1HighActive", IsIN1HighActive.ToString());
            xmlWriter.WriteElementString("IsIN2HighActive", IsIN2HighActive.ToString());
            xmlWriter.WriteElementString("IsIN4HighActive", IsIN4HighActive.ToString());
            xmlWriter.WriteElementString("Input5MaxValue", Input5MaxValue.ToString());
            xmlWriter.WriteElementString("Input5MinValue", Input5MinValue.ToString());
            xmlWriter.WriteElementString("Input6MaxValue", Input6MaxValue.ToString());
            xmlWriter.WriteElementString("Input6MinValue", Input6MinValue.ToString());
            // All three flags of each input are saved. Loading them back in this order rebuilds
            // the same choice through the exclusive setters.
            xmlWriter.WriteElementString("IsInput5_010V", IsInput5_010V.ToString());
            xmlWriter.WriteElementString("IsInput5_05V", IsInput5_05V.ToString());
            xmlWriter.WriteElementString("IsInput5_PWM", IsInput5_PWM.ToString());
            xmlWriter.WriteElementString("IsInput6_010V", IsInput6_010V.ToString());
            xmlWriter.WriteElementString("IsInput6_05V", IsInput6_05V.ToString());
            xmlWriter.WriteElementString("IsInput6_PWM", IsInput6_PWM.ToString());
            // Both output type flags are saved as they stand on the outputs view model.
            xmlWriter.WriteElementString("OutputIsType2Checked", _outputsViewModel.IsType2Checked.ToString());
            xmlWriter.WriteElementString("OutputIsType10Checked", _outputsViewModel.IsType10Checked.ToString());
            xmlWriter.WriteElementString("OutputT2O1PWMFreq", _outputsViewModel.T2O1PWMFreq.ToString());
            xmlWriter.WriteElementString("OutputT2O2PWMFreq", _outputsViewModel.T2O2PWMFreq.ToString());
            xmlWriter.WriteElementString("OutputT2O2S2Torque", _outputsViewModel.T2O2S2Torque.ToString());
            xmlWriter.WriteElementString("OutputT10O1PWMFreq", _outputsViewModel.T10O1PWMFreq.ToString());
            xmlWriter.WriteElementString("OutputT10O2PWMFreq", _outputsViewModel.T10O2PWMFreq.ToString());
            xmlWriter.WriteElementString("OutputT10O2S2Torque", _outputsViewModel.T10O2S2Torque.ToString());
            // These elements carry the window under its torque names.
            xmlWriter.WriteElementString("TorqueWindow", TorqueWindow.ToString());
            xmlWriter.WriteElementString("TorqueWindowTime", TorqueWindowTime.ToString());
            xmlWriter.WriteElementString("MaxCurrent", MaxCurrent.ToString());
            // Voltages and temperatures are saved in their displayed form, such as 8 rather than
            // 8000, and the setters multiply them back by 1000 on load.
            xmlWriter.WriteElementString("MinimumSWVoltage", MinimumSWVoltage.ToString());
            xmlWriter.WriteElementString("MaximumSWVoltage", MaximumSWVoltage.ToString());
            xmlWriter.WriteElementString("MinimumSWTemperature", MinimumSWTemperature.ToString());
            xmlWriter.WriteElementString("MaximumSWTemperature", MaximumSWTemperature.ToString());
            xmlWriter.WriteElementString("ProportionalGain", ProportionalGain.ToString());
            xmlWriter.WriteElementString("IntegralGain", IntegralGain.ToString());
            xmlWriter.WriteElementString("ConstantScaling", ConstantScaling.ToString());
            // The two speed values come last, but their position does not matter to the loader.
            xmlWriter.WriteElementString("OutputT2O1S1Velocity", _outputsViewModel.T2O1S1Velocity.ToString());
            xmlWriter.WriteElementString("OutputT10O1S1Velocity", _outputsViewModel.T10O1S1Velocity.ToString());
            #endregion
        }

        /// <summary>
        /// Load
        /// </summary>
        /// <param name="xmlReader"></param>
        public override void LoadApplicationSettings(XmlReader xmlReader)
        {
            // Stops once the reader stands on an end element. GetValueForNode moves past each
            // known child's end, so the end that stops this loop is normally the enclosing
            // element's end.
            while (xmlReader.NodeType != XmlNodeType.EndElement)
            {
                // Reading happens before the name check, so the node the reader is on when the
                // method starts is never matched itself.
                xmlReader.Read();
                if (xmlReader.Name == "ProjectName")
                {
                    // After this call the reader is already past the element's end tag.
                    ProjectName = GetValueForNode(xmlReader);
                }
                else if (xmlReader.Name == "IsIN1HighActive")
                {
                    // bool.Parse accepts "True" or "False" in any letter case and throws
                    // otherwise. Parse exceptions are not caught here.
                    IsIN1HighActive = bool.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "IsIN2HighActive")
                {
                    IsIN2HighActive = bool.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "IsIN4HighActive")
                {
                    IsIN4HighActive = bool.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "Input5MaxValue")
                {
                    Input5MaxValue = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "Input5MinValue")
                {
                    Input5MinValue = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "Input6MaxValue")
                {
                    Input6MaxValue = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "Input6MinValue")
                {
                    Input6MinValue = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "IsInput5_010V")
                {
                    // A saved True clears the sibling flags, and a saved False changes only this
                    // flag. For example, False, True, False for input 5 leaves only 0–5 V set.
                    IsInput5_010V = bool.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "IsInput5_05V")
                {
                    IsInput5_05V = bool.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "IsInput5_PWM")
                {
                    IsInput5_PWM = bool.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "IsInput6_010V")
                {
                    IsInput6_010V = bool.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "IsInput6_05V")
                {
                    IsInput6_05V = bool.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "IsInput6_PWM")
                {
                    IsInput6_PWM = bool.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputIsType2Checked")
                {
                    // The two output type flags are assigned directly on the outputs view model,
                    // in saved order.
                    _outputsViewModel.IsType2Checked = bool.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputIsType10Checked")
                {
                    _outputsViewModel.IsType10Checked = bool.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputT2O1PWMFreq")
                {
                    _outputsViewModel.T2O1PWMFreq = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputT2O2PWMFreq")
                {
                    _outputsViewModel.T2O2PWMFreq = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputT2O2S2Torque")
                {
                    _outputsViewModel.T2O2S2Torque = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputT10O1PWMFreq")
                {
                    _outputsViewModel.T10O1PWMFreq = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputT10O2PWMFreq")
                {
                    _outputsViewModel.T10O2PWMFreq = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputT10O2S2Torque")
                {
                    _outputsViewModel.T10O2S2Torque = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "TorqueWindow")
                {
                    TorqueWindow = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "TorqueWindowTime")
                {
                    // Throws for text outside 0–65535.
                    TorqueWindowTime = UInt16.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "MaxCurrent")
                {
                    MaxCurrent = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "MinimumSWVoltage")
                {
                    // The value is parsed in its displayed form, and the setter multiplies it by
                    // 1000.
                    MinimumSWVoltage = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "MaximumSWVoltage")
                {
                    MaximumSWVoltage = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "MinimumSWTemperature")
                {
                    MinimumSWTemperature = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "MaximumSWTemperature")
                {
                    MaximumSWTemperature = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "ProportionalGain")
                {
                    // UInt32.Parse rejects negative or fractional text.
                    ProportionalGain = UInt32.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "IntegralGain")
                {
                    IntegralGain = UInt32.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "ConstantScaling")
                {
                    ConstantScaling = UInt32.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputT2O1S1Velocity")
                {
                    _outputsViewModel.T2O1S1Velocity = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputT10O1S1Velocity")
                {
                    _outputsViewModel.T10O1S1Velocity = double.Parse(GetValueForNode(xmlReader));
                }
            }
        }


        /// <summary>
        /// Get the value for a given xml node
        /// </summary>
        /// <param name="xmlReader"></param>
        /// <returns></returns>
        private string GetValueForNode(XmlReader xmlReader)
        {
            // Stays empty when the element has no text node. If several text nodes appear, the
            // last one wins.
            string value = string.Empty;

            // Advances until the element's end tag and keeps the text met along the way.
            while (xmlReader.NodeType != XmlNodeType.EndElement)
            {
                xmlReader.Read();
                //Only if Node Type is Text
                if (xmlReader.NodeType == XmlNodeType.Text)
                {
                    value = xmlReader.Value;
                }
            }
            // Steps past this element's end tag. Without it, the caller's loop would see an end
            // element and stop after the first setting.
            xmlReader.Read();//IMPORTANT otherwise Start Elem to be always included in the condition
            return value;
        }
        #endregion
    }
}
