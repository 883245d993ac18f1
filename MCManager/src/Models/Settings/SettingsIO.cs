/*
 * Maps the drive's digital and analog I/O objects into collections of IOTypeValue and back. The
 * class binds no properties, so the base Load only calls OnLoaded, which rebuilds every collection
 * from the objects and then derives each function property from the input or output whose mode
 * text matches. OnStored goes the other way: the code written for each input or output is the
 * position of its name among the function properties, so edits to PositiveSwitch, Brake and so on
 * decide the mapping, not the mode texts. Static helpers pick the working copy (ConfigHelper) or
 * the drive's copy (ConfigHelperSync).
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace MCManager.Models
{
    /// <summary>
    /// The drive's inputs and outputs. Digital inputs "GPI n" and outputs "GPO n" have their
    /// function in 0x2A10:n and 0x2A11:n (the GPIMappingParameter / GPOMappingParameter code, 0
    /// for none) and their polarity in the bits n-1 of 0x2A02:01 and :02 (set: active low); the
    /// outputs' state is in the high 16 bits of 0x60FE:01 (bit 16+n). Analog inputs
    /// "Analog Input n" read 0x2A03:n, have their range in 0x2A04:n (0: 0 to 10 V, 1: -10 to
    /// 10 V) and their converter's bits in 0x2A04:03. The function properties (PositiveSwitch,
    /// Brake, ...) hold the name of the input or output the function is on, or "None".
    /// </summary>
    public class SettingsIO : SettingsBase
    {
        private const String NONE = "None";
        private const String INPUTS = "0x2a10", OUTPUTS = "0x2a11", POLARITY = "0x2a02", ANALOG_INPUTS = "0x2a03", ANALOG_SETUP = "0x2A04";

        /// <summary>
        /// An entry's position is its mapping code: 0 is none, 1 is "Positive Switch", and so on;
        /// OutputModes follows the same rule.
        /// </summary>
        internal static readonly String[] InputModes = { NONE, "Positive Switch", "Negative Switch", "Home Switch", "Motor Enable", "Fault Reset" };
        internal static readonly String[] OutputModes = { NONE, "Brake", "Health", "Internal Generator", "Internal Limit", "Target Reached", "Shunt" };

        /// <summary>
        /// Starting with empty collections keeps the getters from returning null before the first
        /// Load.
        /// </summary>
        public SettingsIO()
        {
            DigitalInputs = new ObservableCollection<IOTypeValue>();
            DigitalOutputs = new ObservableCollection<IOTypeValue>();
            AnalogInputs = new ObservableCollection<IOTypeValue>();
            AnalogOutputs = new ObservableCollection<IOTypeValue>();
        }

        #region Inputs and outputs
        /// <summary>
        /// OnLoaded replaces these collections whole instead of editing them, so views learn of a
        /// reload through PropertyChanged.
        /// </summary>
        public ObservableCollection<IOTypeValue> DigitalInputs { get { return Get<ObservableCollection<IOTypeValue>>(); } set { Set(value); } }
        public ObservableCollection<IOTypeValue> DigitalOutputs { get { return Get<ObservableCollection<IOTypeValue>>(); } set { Set(value); } }
        public ObservableCollection<IOTypeValue> AnalogInputs { get { return Get<ObservableCollection<IOTypeValue>>(); } set { Set(value); } }
        public ObservableCollection<IOTypeValue> AnalogOutputs { get { return Get<ObservableCollection<IOTypeValue>>(); } set { Set(value); } }

        /// <summary>
        /// Outputs toggled on the I/O page are written to the drive at once.
        /// </summary>
        public bool AutoUpdateDOs { get { return Get<bool>(); } set { Set(value); } }

        public ObservableCollection<String> AnalogInputNameValues
        {
            // Built anew on each read: with two entries in the analog input object this gives
            // "Analog Input 1" and "Analog Input 2"; a missing object gives an empty list.
            get { return new ObservableCollection<String>(Enumerable.Range(1, EntryCount(ANALOG_INPUTS)).Select(n => "Analog Input " + n)); }
        }

        public ObservableCollection<String> DigitalOutputNameValues
        {
            // "None" comes first, then "GPO 1" to "GPO n".
            get { return new ObservableCollection<String>(new[] { NONE }.Concat(Enumerable.Range(1, EntryCount(OUTPUTS)).Select(n => GetOutputByValue(n)))); }
        }

        public IOTypeValue GetAnalogInputIOTypeValue(uint u32Input)
        {
            // Null when no analog input has that number.
            return AnalogInputs.FirstOrDefault(input => input.Index == u32Input);
        }

        public String GetAnalogInputRange(String sInput)
        {
            // Integer division of millivolts: a bipolar input gives "-10 V to 10 V", any other "0
            // V to 10 V".
            return GetAnalogInputMinValue(sInput) / 1000 + " V to " + GetAnalogInputMaxValue(sInput) / 1000 + " V";
        }

        public String GetAnalogInputUnits(String sInput)
        {
            return "mV";
        }

        public int GetAnalogInputMaxValue(String sInput)
        {
            // The same 10000 mV for every input.
            return 10000;
        }

        public int GetAnalogInputMinValue(String sInput)
        {
            // The input's number is its position among the analog input names plus one; an unknown
            // name gives 0.
            int iInput = AnalogInputNameValues.IndexOf(sInput) + 1;
            // For "Analog Input 2" this reads sub-index "0x02"; a range code of 1 means -10000 mV,
            // any other code or an unknown name 0.
            return iInput > 0 && ObjectNumber(ANALOG_SETUP, "0x0" + iInput) == 1 ? -10000 : 0;
        }

        public bool CanConfigureDigitalInputsPolarity { get { return Controller.IsWritable(POLARITY, "0x01"); } }
        public bool CanConfigureDigitalOutputsPolarity { get { return Controller.IsWritable(POLARITY, "0x02"); } }
        #endregion

        #region Functions of the inputs and outputs
        /// <summary>
        /// The mapping counts as configurable when the first input's function object is writable.
        /// </summary>
        public bool IsAvailableGPIOMappingParameters { get { return Controller.IsWritable(INPUTS, "0x01"); } }
        public bool HealthModeExists { get { return IsAvailableGPIOMappingParameters; } }
        /// <summary>
        /// Compares the brake settings' text with "Yes".
        /// </summary>
        public bool IsBrakeActive { get { return Owner.BrakeSettings.IsBrakeAvailable == "Yes"; } }
        /// <summary>
        /// Kept only in the model: neither OnLoaded nor OnStored reads or writes it.
        /// </summary>
        public bool IsHealthActive { get { return Get<bool>(); } set { Set(value); } }

        /// <summary>
        /// Each holds an input name such as "GPI 2" or "None"; OnLoaded sets them from the mode
        /// texts, and OnStored turns them back into codes.
        /// </summary>
        public String PositiveSwitch { get { return Get<String>(); } set { Set(value); } }
        public String NegativeSwitch { get { return Get<String>(); } set { Set(value); } }
        public String HomeSwitch { get { return Get<String>(); } set { Set(value); } }
        public String EnableSignal { get { return Get<String>(); } set { Set(value); } }
        public String FaultReset { get { return Get<String>(); } set { Set(value); } }
        public String Brake { get { return Get<String>(); } set { Set(value); } }
        public String Health { get { return Get<String>(); } set { Set(value); } }
        public String InternalGenerator { get { return Get<String>(); } set { Set(value); } }
        public String InternalLimit { get { return Get<String>(); } set { Set(value); } }
        public String TargetReached { get { return Get<String>(); } set { Set(value); } }

        private String[] InputFunctions
        {
            // Position i names the input that gets code i; index 0 is a placeholder that OnStored
            // skips by starting its search at 1. Built anew from the current properties on each
            // read.
            get { return new[] { NONE, PositiveSwitch, NegativeSwitch, HomeSwitch, EnableSignal, FaultReset }; }
        }

        private String[] OutputFunctions
        {
            // The last entry comes from ShuntOutput, so the shunt's output keeps its mapping on
            // Store even though no property here edits it.
            get { return new[] { NONE, Brake, Health, InternalGenerator, InternalLimit, TargetReached, ShuntOutput }; }
        }

        /// <summary>
        /// The shunt's output is set on the shunt page's drive only: it is the output whose mode
        /// is "Shunt".
        /// </summary>
        private String ShuntOutput
        {
            get
            {
                // Looks for the mode text that sits at the shunt's position in OutputModes.
                IOTypeValue output = DigitalOutputs.FirstOrDefault(o => o.SelectedDOutputMode == OutputModes[(int)GPOMappingParameter.MAP_SB]);
                return output == null ? NONE : output.Name;
            }
        }

        public static String GetSwitchValueFromIndex(int iInput)
        {
            // 0 or less gives "None"; 3 gives "GPI 3".
            return iInput <= 0 ? NONE : "GPI " + iInput;
        }

        public static String GetOutputByValue(int iOutput)
        {
            return iOutput <= 0 ? NONE : "GPO " + iOutput;
        }

        /// <summary>
        /// The number of the input the function is on (0: none), as edited.
        /// </summary>
        public static int GetGPIMappingParameterIndex(MotionController motionController, GPIMappingParameter parameter)
        {
            // Reads the working copy, so the answer follows unsaved edits.
            return motionController.ConfigHelper.IOSettings.InputOf(parameter);
        }

        /// <summary>
        /// The number of the input the function is on (0: none), as on the drive.
        /// </summary>
        public static int GetGPIMappingParameterSyncIndex(MotionController motionController, GPIMappingParameter parameter)
        {
            // Reads the Sync copy, so the answer reflects what the drive holds.
            return motionController.ConfigHelperSync.IOSettings.InputOf(parameter);
        }

        public static int GetGPOMappingParameterIndex(MotionController motionController, GPOMappingParameter parameter)
        {
            return motionController.ConfigHelper.IOSettings.OutputOf(parameter);
        }

        public static int GetGPOMappingParameterSyncIndex(MotionController motionController, GPOMappingParameter parameter)
        {
            return motionController.ConfigHelperSync.IOSettings.OutputOf(parameter);
        }

        private int InputOf(GPIMappingParameter parameter)
        {
            // Matches input names against the function property; when that property is "None" or
            // null no input matches and the result is 0.
            IOTypeValue input = DigitalInputs.FirstOrDefault(i => i.Name == InputFunctions[(int)parameter]);
            return input == null ? 0 : (int)input.Index;
        }

        private int OutputOf(GPOMappingParameter parameter)
        {
            IOTypeValue output = DigitalOutputs.FirstOrDefault(o => o.Name == OutputFunctions[(int)parameter]);
            return output == null ? 0 : (int)output.Index;
        }
        #endregion

        #region Outputs' state
        /// <summary>
        /// The outputs' mask of 0x60FE: the bits 16+n of all outputs.
        /// </summary>
        public static String GetMaskFromDigitalIO(ObservableCollection<IOTypeValue> outputs)
        {
            // Output 1 sets bit 17 and output 2 sets bit 18, so outputs 1 and 2 give "0x00060000".
            UInt32 u32Mask = 0;
            foreach (IOTypeValue output in outputs)
            {
                u32Mask |= 1u << (int)(16 + output.Index);
            }
            // "X8" pads to eight hex digits.
            return "0x" + u32Mask.ToString("X8");
        }

        /// <summary>
        /// The outputs as the drive reports them: the state of output n is bit n of
        /// u32TriggerValue; only the outputs whose bit n of u32Pole is set exist; a set bit n-1 of
        /// u16Sense makes an output active low.
        /// </summary>
        public ObservableCollection<IOTypeValue> CreateDigitalOutputsFromValue(uint u32TriggerValue, uint u32Pole, UInt16 u16Sense)
        {
            // Builds copies and leaves DigitalOutputs as it is. Example: output 2 with a trigger
            // value of 0b100 is on, and with a sense value of 0b10 it is active low.
            ObservableCollection<IOTypeValue> outputs = new ObservableCollection<IOTypeValue>();
            foreach (IOTypeValue output in DigitalOutputs.Where(o => (u32Pole & (1u << (int)o.Index)) != 0))
            {
                outputs.Add(new IOTypeValue
                {
                    Name = output.Name,
                    Index = output.Index,
                    SelectedDOutputMode = output.SelectedDOutputMode,
                    State = (u32TriggerValue & (1u << (int)output.Index)) != 0,
                    ActiveHighPolarity = (u16Sense & (1 << ((int)output.Index - 1))) == 0
                });
            }
            return outputs;
        }
        #endregion

        #region Automatic analog output
        /// <summary>
        /// A register can be shown on an analog output when the drive has analog outputs.
        /// </summary>
        public bool CanConfigureAutomaticAnalogOutput { get { return AnalogOutputs.Count > 0; } }
        public bool AutomaticAOutputEnabled { get { return Get<bool>(); } set { Set(value); } }
        public String SourceRegister { get { return Get<String>(); } set { Set(value); } }
        public ObservableCollection<String> SourceRegisterValues { get { return Get<ObservableCollection<String>>(); } set { Set(value); } }
        public String DestinationOutput { get { return Get<String>(); } set { Set(value); } }
        public ObservableCollection<String> DestinationOutputValues { get { return Get<ObservableCollection<String>>(); } set { Set(value); } }
        public uint MaxRepresentedValue { get { return Get<uint>(); } set { Set(value); } }
        #endregion

        #region Objects to model and back
        protected override void OnLoaded()
        {
            // Read before the loops so that every input and output tests its bit in the same
            // number.
            Int64 i64InputsPolarity = ObjectNumber(POLARITY, "0x01");
            Int64 i64OutputsPolarity = ObjectNumber(POLARITY, "0x02");
            // The shift puts output n's bit at position n: 0x00040000 >> 16 is 0x4, so output 2 is
            // on.
            Int64 i64OutputsState = ObjectNumber("0x60fe", "0x01") >> 16;

            ObservableCollection<IOTypeValue> inputs = new ObservableCollection<IOTypeValue>();
            // One entry per sub-index 1..n of the input mapping object; none when the drive lacks
            // that object.
            for (int n = 1; n <= EntryCount(INPUTS); n++)
            {
                inputs.Add(new IOTypeValue
                {
                    Name = GetSwitchValueFromIndex(n),
                    Index = (uint)n,
                    SelectedDInputMode = ModeText(InputModes, ObjectNumber(INPUTS, SubIndex(n))),
                    ActiveHighPolarity = (i64InputsPolarity & (1L << (n - 1))) == 0
                });
            }
            // The new outputs report their toggles where the ones they replace did (the I/O page).
            Action<UInt32, bool> doUpdate = DigitalOutputs.Select(o => o.DOUpdateDelegate).FirstOrDefault(d => d != null);
            // Copying the delegate over keeps outputs toggled on the page writing to the drive
            // after a reload.
            ObservableCollection<IOTypeValue> outputs = new ObservableCollection<IOTypeValue>();
            for (int n = 1; n <= EntryCount(OUTPUTS); n++)
            {
                outputs.Add(new IOTypeValue
                {
                    Name = GetOutputByValue(n),
                    Index = (uint)n,
                    SelectedDOutputMode = ModeText(OutputModes, ObjectNumber(OUTPUTS, SubIndex(n))),
                    ActiveHighPolarity = (i64OutputsPolarity & (1L << (n - 1))) == 0,
                    State = (i64OutputsState & (1L << n)) != 0,
                    DOUpdateDelegate = doUpdate
                });
            }
            // Every analog input takes the same converter bit count from sub-index 0x03.
            ObservableCollection<IOTypeValue> analogInputs = new ObservableCollection<IOTypeValue>();
            for (int n = 1; n <= EntryCount(ANALOG_INPUTS); n++)
            {
                analogInputs.Add(new IOTypeValue
                {
                    Name = "Analog Input " + n,
                    Index = (uint)n,
                    ADCBits = ObjectNumber(ANALOG_SETUP, "0x03"),
                    Value = (uint)ObjectNumber(ANALOG_INPUTS, SubIndex(n))
                });
            }
            // Assigned before the function properties are derived, because InputWith and
            // OutputWith search these collections.
            DigitalInputs = inputs;
            DigitalOutputs = outputs;
            AnalogInputs = analogInputs;

            // When two inputs carry the same mode, the first one in the collection wins; when none
            // does, the result is "None".
            PositiveSwitch = InputWith(GPIMappingParameter.PositiveSwitch);
            NegativeSwitch = InputWith(GPIMappingParameter.NegativeSwitch);
            HomeSwitch = InputWith(GPIMappingParameter.HomeSwitch);
            EnableSignal = InputWith(GPIMappingParameter.EnableMotor);
            FaultReset = InputWith(GPIMappingParameter.FaultReset);
            Brake = OutputWith(GPOMappingParameter.Brake);
            Health = OutputWith(GPOMappingParameter.Health);
            InternalGenerator = OutputWith(GPOMappingParameter.GEN);
            InternalLimit = OutputWith(GPOMappingParameter.InternalLimit);
            TargetReached = OutputWith(GPOMappingParameter.TargetReached);
        }

        /// <summary>
        /// Each input and output takes the function whose property names it, and its polarity.
        /// </summary>
        protected override void OnStored()
        {
            // Taken once, so ShuntOutput is not searched again for every output.
            String[] inputFunctions = InputFunctions;
            String[] outputFunctions = OutputFunctions;
            // Starting from the object's current bits keeps the bits of inputs that are not in the
            // collection.
            Int64 i64InputsPolarity = ObjectNumber(POLARITY, "0x01");
            Int64 i64OutputsPolarity = ObjectNumber(POLARITY, "0x02");
            foreach (IOTypeValue input in DigitalInputs)
            {
                // Example: with PositiveSwitch = "GPI 2", input 2 is found at position 1 and gets
                // code 1. An input named by no function gets -1 from IndexOf and is stored as 0;
                // if two functions name it, the lower position wins.
                StoreNumber(INPUTS, SubIndex((int)input.Index), Math.Max(0, Array.IndexOf(inputFunctions, input.Name, 1)));
                // An active-high input clears its bit, and an active-low one sets it.
                i64InputsPolarity = WithBit(i64InputsPolarity, (int)input.Index - 1, !input.ActiveHighPolarity);
            }
            foreach (IOTypeValue output in DigitalOutputs)
            {
                StoreNumber(OUTPUTS, SubIndex((int)output.Index), Math.Max(0, Array.IndexOf(outputFunctions, output.Name, 1)));
                i64OutputsPolarity = WithBit(i64OutputsPolarity, (int)output.Index - 1, !output.ActiveHighPolarity);
            }
            // Written once after the loops; SetObjectNumber leaves the text alone when the number
            // has not changed.
            StoreNumber(POLARITY, "0x01", i64InputsPolarity);
            StoreNumber(POLARITY, "0x02", i64OutputsPolarity);
        }

        private String InputWith(GPIMappingParameter parameter)
        {
            // The enum's value is used as the position in InputModes, which keeps the enum and the
            // array in step.
            IOTypeValue input = DigitalInputs.FirstOrDefault(i => i.SelectedDInputMode == InputModes[(int)parameter]);
            return input == null ? NONE : input.Name;
        }

        private String OutputWith(GPOMappingParameter parameter)
        {
            IOTypeValue output = DigitalOutputs.FirstOrDefault(o => o.SelectedDOutputMode == OutputModes[(int)parameter]);
            return output == null ? NONE : output.Name;
        }

        private static String ModeText(String[] modes, Int64 i64Code)
        {
            // A code of 0, a negative code or one past the end gives "None"; 2 gives "Negative
            // Switch".
            return i64Code > 0 && i64Code < modes.Length ? modes[i64Code] : NONE;
        }

        private static String SubIndex(int n)
        {
            // Two hex digits: 10 gives "0x0A".
            return "0x" + n.ToString("X2");
        }

        private static Int64 WithBit(Int64 i64Value, int iBit, bool bSet)
        {
            // WithBit(0b0101, 1, true) gives 0b0111, and WithBit(0b0101, 0, false) gives 0b0100.
            return bSet ? (i64Value | (1L << iBit)) : (i64Value & ~(1L << iBit));
        }
        #endregion
    }
}
