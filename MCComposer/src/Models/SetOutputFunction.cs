/*
 * Models one set-output step of a composed macro as a bindable view model. The user edits Output
 * and the digital or analog fields, and getMacroCode turns the current values into a list of
 * MacroInstruction rows, recomputing Size as it goes. Changing Output runs
 * SetFieldsVisibilityByOutput, which rewrites the AutoGenerateField flag on the DisplayAttribute
 * of the four value properties and then calls the stored OnChangedValuesDelegate once. Because of
 * that call, the delegate has to be set before Output is first assigned. Description is computed
 * from the same fields and is announced again whenever any of them changes.
 */
using MCManager.Models;
using System;
using Telerik.Windows.Controls;

namespace MCComposer.Models
{
    public class SetOutputFunction : ViewModelBase, IComposerFunction
    {
        private OnChangedValuesDelegate _changedValuesDelegate = null;

        //  Inherited
        private bool _bIsActive;
        private ushort _u16Size;
        private string _sComment;
        private ushort _u16Instruction;
        private string _sLabel;

        private ESetOutputType _output;
        private ESetOutputDigitalOutput _digitalOutput;
        private ESetOutputDigitalValue _digitalValue;
        private ESetOutputAnalogOutput _analogOutput;
        private string _analogValue;

        /// <summary>
        /// Gates the delegate call in SetFieldVisible. SetFieldsVisibilityByOutput keeps it false
        /// for the first three fields and sets it true before the last one, so the delegate fires
        /// once per Output change. It stays true afterwards.
        /// </summary>
        private bool _bDelegateActive = false;

        public SetOutputFunction(OnChangedValuesDelegate valuesDelegate)
        {
            // Assigned before Output below, because the Output setter ends by invoking this
            // delegate.
            _changedValuesDelegate = valuesDelegate;

            // Create default SetOutput function
            Active = true;
            Label = "";
            //
            Output = ESetOutputType.DigitalOutput;
            // These fields are written directly, so they raise no PropertyChanged. The unnumbered
            // getMacroCode call that follows is kept only for its side effect of setting Size,
            // which is 4 for this digital default; the returned macro is discarded.
            _digitalValue = ESetOutputDigitalValue.On;
            _digitalOutput = ESetOutputDigitalOutput.GPO1;
            _analogValue = "0";
            _analogOutput = ESetOutputAnalogOutput.A11Bits;

            // Create Macro Code
            getMacroCode();
        }

        /// <summary>
        /// Copies every value except Instruction from another SetOutputFunction. If origin_func is
        /// some other type, the as-cast gives null and the first member access throws. The catch
        /// then replaces that with a plain Exception that carries only its message.
        /// </summary>
        public SetOutputFunction(IComposerFunction origin_func)
        {
            try
            {
                SetOutputFunction otherFunction = (origin_func as SetOutputFunction);

                Active = otherFunction.Active;
                // Delegate must be copied before Output, since the Output setter calls it.
                Delegate = otherFunction.Delegate;
                Size = otherFunction.Size;
                Comment = otherFunction.Comment;
                //
                Label = otherFunction.Label;
                // Setting Output re-applies field visibility for the copied type before the
                // dependent fields are filled in.
                Output = otherFunction.Output;
                DigitalOutput = otherFunction.DigitalOutput;
                DigitalValue = otherFunction.DigitalValue;
                AnalogOutput = otherFunction.AnalogOutput;
                AnalogValue = otherFunction.AnalogValue;
            }
            catch (Exception)
            {
                throw new Exception("Unable to create function by copy");
            }
        }

        [System.ComponentModel.DataAnnotations.Display(AutoGenerateField = false)]
        public bool Active
        {
            get { return _bIsActive; }
            set
            {
                _bIsActive = value;
                OnPropertyChanged("Active");
            }
        }

        [System.ComponentModel.DataAnnotations.Display(AutoGenerateField = false)]
        public OnChangedValuesDelegate Delegate
        {
            get { return _changedValuesDelegate; }
            set
            {
                _changedValuesDelegate = value;
                OnPropertyChanged("Delegate");
            }
        }

        [System.ComponentModel.DataAnnotations.Display(AutoGenerateField = false)]
        public String Name
        {
            get { return "Set Output Function"; }
        }

        [System.ComponentModel.DataAnnotations.Display(AutoGenerateField = false)]
        public String Description
        {
            get { return GetDescription(); }
        }

        [System.ComponentModel.DataAnnotations.Display(AutoGenerateField = false)]
        public EFunctionType Type
        {
            get { return EFunctionType.SetOutput; }
        }

        [System.ComponentModel.DataAnnotations.Display(AutoGenerateField = false)]
        public String TypeString
        {
            get
            {
                string retVal = Type.ToString();
                // Reads a DescriptionAttribute placed on the enum member itself. If the member has
                // none, the enum name from ToString is kept.
                System.ComponentModel.DescriptionAttribute[] attributes = (System.ComponentModel.DescriptionAttribute[])Type.GetType().GetField(Type.ToString()).GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
                if (attributes.Length > 0)
                {
                    retVal = attributes[0].Description;
                }
                return retVal;
            }
        }

        [System.ComponentModel.DataAnnotations.Display(AutoGenerateField = false)]
        public ushort Instruction
        {
            get { return _u16Instruction; }
            set
            {
                _u16Instruction = value;
                OnPropertyChanged("Instruction");
            }
        }

        [System.ComponentModel.DataAnnotations.Display(AutoGenerateField = false)]
        public String Label
        {
            get { return _sLabel; }
            set
            {
                _sLabel = value;
                OnPropertyChanged("Label");
            }
        }

        [System.ComponentModel.DataAnnotations.Display(AutoGenerateField = false)]
        public ushort Size
        {
            get { return _u16Size; }
            set
            {
                _u16Size = value;
                OnPropertyChanged("Size");
            }
        }

        [System.ComponentModel.DataAnnotations.Display(AutoGenerateField = false)]
        public string Comment
        {
            get { return _sComment; }
            set
            {
                _sComment = value;
                OnPropertyChanged("Comment");
            }
        }

        [System.ComponentModel.DataAnnotations.Display(Name = "Output", Order = 1)]
        public ESetOutputType Output
        {
            get { return _output; }
            set
            {
                // Every Output change also re-announces Description and recomputes which value
                // fields the editor shows.
                _output = value;
                OnPropertyChanged("Output");
                OnPropertyChanged("Description");
                SetFieldsVisibilityByOutput(_output);
            }
        }

        [System.ComponentModel.DataAnnotations.Display(Name = "Digital Output", Order = 2)]
        public ESetOutputDigitalOutput DigitalOutput
        {
            get { return _digitalOutput; }
            set
            {
                _digitalOutput = value;
                OnPropertyChanged("DigitalOutput");
                OnPropertyChanged("Description");
            }
        }

        [System.ComponentModel.DataAnnotations.Display(Name = "Digital Value", Order = 3)]
        public ESetOutputDigitalValue DigitalValue
        {
            get { return _digitalValue; }
            set
            {
                _digitalValue = value;
                OnPropertyChanged("DigitalValue");
                OnPropertyChanged("Description");
            }
        }

        [System.ComponentModel.DataAnnotations.Display(Name = "Analog Output", Order = 4)]
        public ESetOutputAnalogOutput AnalogOutput
        {
            get { return _analogOutput; }
            set
            {
                _analogOutput = value;
                OnPropertyChanged("AnalogOutput");
                OnPropertyChanged("Description");
            }
        }

        [System.ComponentModel.DataAnnotations.Display(Name = "Analog Value", Order = 5)]
        public string AnalogValue
        {
            get { return _analogValue; }
            set
            {
                // Kept as text and parsed only when getMacroCode runs, through
                // DataConverter.getNumericValueU64.
                _analogValue = value;
                OnPropertyChanged("AnalogValue");
                OnPropertyChanged("Description");
            }
        }

        /// <summary>
        /// Creates the macro code of the function
        /// </summary>
        /// <returns>MCM script</returns>
        public EmclMacro getMacroCode()
        {
            // Size counts only the instruction rows, not the leading comment row. It ends as 1 for
            // analog output and 4 for digital output.
            EmclMacro macro = new EmclMacro();
            int localConvert;
            UInt64 u64Value;
            //  
            Size = 0;
            // The first row carries only the user's comment.
            macro.Instructions.Add(new MacroInstruction("", "", "", _sComment));

            if (_output == ESetOutputType.AnalogOutput)
            {
                // The parsed value is OR-ed into a width-specific constant, so the constant's bits
                // are set on top of whatever the user entered.
                u64Value = DataConverter.getNumericValueU64(_analogValue);

                if (_analogOutput == ESetOutputAnalogOutput.A11Bits)
                {
                    //  Bits to disable
                    u64Value |= (UInt64)0x012A044000000000L;
                    //
                    macro.Instructions.Add(
                        new MacroInstruction(
                            "0x2c05",
                            "0x03",
                            u64Value.ToString(),
                            "Set Analog 11 bits Output")
                        );
                }

                // A separate if rather than else-if. Each width adds one row, and only one can
                // match.
                if (_analogOutput == ESetOutputAnalogOutput.A16Bits)
                {
                    //  Bits to disable
                    u64Value |= (UInt64)0x022A044000000000L;
                    //
                    macro.Instructions.Add(
                        new MacroInstruction(
                            "0x2c05",
                            "0x03",
                            u64Value.ToString(),
                            "Set Analog 16 bits Output")
                        );
                }

                //  Increment size
                ++Size;
            }
            // The digital path emits four rows in a fixed order: mask, load accumulator, combine
            // with the value, and write back. The later rows depend on the accumulator state left
            // by the earlier ones, so the order cannot change.
            if (_output == ESetOutputType.DigitalOutput)
            {
                /// Set a Digital Output
                
                // 1. Find the bit number that corresponds to the selected output
                localConvert = 1 << (16 + (Convert.ToInt32(_digitalOutput) - 1));
                // The bit position comes from the enum's numeric value. For example, a value of 3
                // gives 1 << 18 = 0x40000, which fills the constant's low 32 bits, all zero in the
                // constant. The mask keeps only those 32 bits, so a shift reaching bit 31 cannot
                // spill into the constant's upper half.
                u64Value = (UInt64)0x0260FE4000000000L | ((UInt64)localConvert & 0x00000000FFFFFFFFL);
                //
                macro.Instructions.Add(
                    new MacroInstruction(
                        "0x2c05",
                        "0x03",
                        u64Value.ToString(),
                        "Set Digital Mask")
                    );
                //  Increment size
                ++Size;

                // 2. Create a 'Data Type Code' adding the selected value and the bit of the output
                localConvert = (Convert.ToInt32(_digitalValue) << (16 + (Convert.ToInt32(_digitalOutput) - 1)));
                //  Write
                u64Value = (UInt64)0x162C0140000160FEL;               //  Opcode: Write const to Accumulator
                // This row is a fixed constant; localConvert, computed just above, is used only in
                // step 3.
                macro.Instructions.Add(
                    new MacroInstruction(
                        "0x2c05",
                        "0x03",
                        u64Value.ToString(),
                        "Write Digital Output to accumulator")
                    );
                //  Increment size
                ++Size;

                // 3. ON ? 'OR' : 'AND'
                if (_digitalValue == ESetOutputDigitalValue.On)
                {
                    // For example, a value of 1 on output 3 OR-s 0x40000 into the accumulator,
                    // setting only that output's bit.
                    u64Value = (UInt64)0x062C014000000000L | ((UInt64)localConvert & 0x00000000FFFFFFFFL);  //  'OR' with value
                    macro.Instructions.Add(
                        new MacroInstruction(
                            "0x2c05",
                            "0x03",
                            u64Value.ToString(),
                            "OR constant to accumulator")
                        );
                }
                else
                {
                    // Here the low 32 bits hold the value's numeric code shifted to the output's
                    // bit, in place of a mask.
                    u64Value = (UInt64)0x052C014000000000L | ((UInt64)localConvert & 0x00000000FFFFFFFFL);  //  'AND' with value
                    macro.Instructions.Add(
                        new MacroInstruction(
                            "0x2c05",
                            "0x03",
                            u64Value.ToString(),
                            "AND constant to accumulator")
                        );
                }
                //  Increment size
                ++Size;

                // 4. Create an instruction to set the new value to the selected output
                u64Value = 0x152C0140000160FEL;                                       //  Opcode: Write Accumulator to Output type
                // A fixed row that writes the combined accumulator back, so the other output bits
                // keep the state read in step 2.
                macro.Instructions.Add(
                    new MacroInstruction(
                        "0x2c05",
                        "0x03",
                        u64Value.ToString(),
                        "Write accumulator to Digital Output")
                    );
                //  Increment size
                ++Size;
            }

            // Size is left on the object as well, so reading Size after this call gives the row
            // count.
            return macro;
        }

        /// <summary>
        /// Update fields visibility
        /// </summary>
        public void RefreshFieldsVisibility()
        {
            // Reassigning Output re-runs its setter, which raises the change events, re-applies
            // visibility and calls the delegate once.
            this.Output = this.Output;
        }


        #region Private methods

        /// <summary>
        /// Built on each read of Description, never stored. An Output value outside the two cases
        /// gives an empty string.
        /// </summary>
        private String GetDescription()
        {
            String retVal = "";
            //
            switch (_output)
            {
                case ESetOutputType.DigitalOutput:
                    retVal = "Output: " + _digitalOutput.ToString() + "; Value: " + _digitalValue.ToString();
                    break;
                case ESetOutputType.AnalogOutput:
                    retVal = "Output: " + _analogOutput.ToString() + "; Value: " + _analogValue.ToString();
                    break;
                default:
                    break;
            }
            return retVal;
        }

        /// <summary>
        /// The property is looked up by type, not by instance, so the DisplayAttribute whose flag
        /// is rewritten is the one described for the type.
        /// </summary>
        private void SetFieldVisible(String sPropertyName, bool bVisible)
        {
            var property = System.ComponentModel.TypeDescriptor
                                .GetProperties(this.GetType())[sPropertyName];
            ((System.ComponentModel.DataAnnotations.DisplayAttribute)property.Attributes[typeof(System.ComponentModel.DataAnnotations.DisplayAttribute)]).AutoGenerateField = bVisible;
            //
            if (_bDelegateActive == true)
                this.Delegate();
        }

        /// <summary>
        /// Exactly one pair of value fields is shown for each output type; any other type hides all
        /// four.
        /// </summary>
        private void SetFieldsVisibilityByOutput(ESetOutputType outputType)
        {
            bool _bDigitalOutput = false;
            bool _bDigitalValue = false;
            bool _bAnalogOutput = false;
            bool _bAnalogValue = false;
            //
            switch (outputType)
            {
                case ESetOutputType.DigitalOutput:
                    _bDigitalOutput = true;
                    _bDigitalValue = true;
                    _bAnalogOutput = false;
                    _bAnalogValue = false;
                    break;
                case ESetOutputType.AnalogOutput:
                    _bDigitalOutput = false;
                    _bDigitalValue = false;
                    _bAnalogOutput = true;
                    _bAnalogValue = true;
                    break;
                default:
                    break;
            }
            // Suppresses the delegate for the first three changes, so the editor is notified once,
            // after all four flags are final.
            _bDelegateActive = false;
            SetFieldVisible("DigitalOutput", _bDigitalOutput);
            SetFieldVisible("DigitalValue", _bDigitalValue);
            SetFieldVisible("AnalogOutput", _bAnalogOutput);
            _bDelegateActive = true;
            // Calls Delegate without a null check; a null delegate throws here.
            SetFieldVisible("AnalogValue", _bAnalogValue);
        }

        #endregion
    }
}
