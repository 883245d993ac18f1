/*
 * Models one wait step of a composed macro and turns its settings into 64-bit instruction words.
 * The WaitType, Condition and Threshold setters form a cascade. WaitType updates visibility and
 * reassigns Condition, which updates visibility and reassigns Threshold, which updates visibility
 * and, while _bDelegateActive is true, calls the change delegate. After that, Condition and
 * WaitType each rebuild the macro. Fields are shown, hidden and relabelled by editing the
 * DisplayAttribute of each property, and getMacroCode checks register addresses against the motion
 * controller before packing them.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Reflection;

using Telerik.Windows.Controls;

using MCManager.Models;

namespace MCComposer.Models
{
    /// <summary>
    /// ViewModelBase supplies OnPropertyChanged, which every setter calls so bound views refresh.
    /// </summary>
    public class WaitFunction : ViewModelBase, IComposerFunction
    {
        //delegate to update the emcl code
        private OnChangedValuesDelegate _changedValuesDelegate;

        //activate or deactivate function
        private bool _bIsActive;
        //data to generate the macro code
        private UInt16 _u16Size;
        private String _sComment;
        private UInt16 _u16Instruction;
        private String _sLabel;
        private EWaitFunctionType _waitType;
        /// <summary>
        /// Time, register and value settings are held as text and parsed through DataConverter each
        /// time getMacroCode runs.
        /// </summary>
        private String _sTime;
        private String _sVariableTimeIndex;
        private String _sVariableTimeSubIndex;
        private EWaitFunctionCondition _waitCondition;
        private String _sRegisterCondIndex;
        private String _sRegisterCondSubIndex;
        private EWaitFunctionAnalogInput _analogInput;
        private EWaitFunctionDigitalInput _digitalInput;
        private EWaitFunctionConditionValue _conditionValue;
        private EWaitFunctionConditionDigitalOutput _conditionDigitalOutput;
        private EWaitFunctionThreshold _threshold;
        private String _sConstantValue;
        private String _sVariableValueIndex;
        private String _sVariableValueSubIndex;

        //Visibility behavior to the view
        private bool _bConditionVisible;
        /// <summary>
        /// _bThresholdVisible gates SetFieldsVisibilityByThreshold, so the value fields stay hidden
        /// whenever the threshold field itself is hidden.
        /// </summary>
        private bool _bThresholdVisible;

        //Flag to know if the delegate should bu activate to refresh the gui or not during the object creation.
        private bool _bDelegateActive;

        //MC definition
        private MotionController _myMC;

        //constructor
        public WaitFunction(OnChangedValuesDelegate valuesDelegate, MotionController mc)
        {
            // The delegate must be stored before WaitType is set below, because that setter's
            // cascade reaches the Threshold setter, which invokes it.
            _changedValuesDelegate = valuesDelegate;

            // getMacroCode uses the controller to check register addresses; the copy constructor
            // reads it from the source through SelectedController.
            _myMC = mc;

            //set the default values for the object
            Active = true;
            Label = "";

            _bDelegateActive = true;

            // Both flags start false, so the Condition and Threshold cascades below hide their
            // dependent fields until WaitType decides.
            _bConditionVisible = false;
            _bThresholdVisible = false;

            // Defaults are set for every wait type and condition, so a later switch finds text
            // already in place for getMacroCode to parse.
            Time = "0";
            RegisterTimeIndex = "0x6040";
            RegisterTimeSubIndex = "0x00";

            ConstantValue = "0";
            RegisterConditionIndex = "0x6040";
            RegisterConditionSubIndex = "0x00";
            RegisterValueIndex = "0x6040";
            RegisterValueSubIndex = "0x00";

            AnalogInput = EWaitFunctionAnalogInput.AN1;
            DigitalInput = EWaitFunctionDigitalInput.GPI1;
            ConditionValue = EWaitFunctionConditionValue.Equal;
            ConditionInput = EWaitFunctionConditionDigitalOutput.On;

            // Threshold and Condition are set with the delegate muted, so their cascades only
            // update visibility. Because _bConditionVisible is still false, the Condition cascade
            // hides every condition and value field.
            _bDelegateActive = false;

            Threshold = EWaitFunctionThreshold.Constant;

            Condition = EWaitFunctionCondition.TargetReached;

            // WaitType is set last with the delegate enabled. Its cascade re-runs Condition and
            // Threshold, shows only the Time field and calls the delegate once through the
            // Threshold setter.
            _bDelegateActive = true;

            WaitType = EWaitFunctionType.Timer;

            // Size is 1 afterwards for the default Timer type.
            getMacroCode();
        }

        public WaitFunction(IComposerFunction origin_func)
        {
            try
            {
                // Every read casts origin_func to WaitFunction. Any failure inside the block,
                // whether a bad cast or an exception thrown by getMacroCode inside a setter, is
                // rethrown as one new Exception that carries only its message.
                _myMC = ((WaitFunction)origin_func).SelectedController;

                // The delegate stays muted for the whole copy, so the Threshold cascade does not
                // call it. The copy is built through the public setters, so each one raises
                // PropertyChanged.
                _bDelegateActive = false;

                Active = ((WaitFunction)origin_func).Active;

                Delegate = ((WaitFunction)origin_func).Delegate;

                //set the default values for the object
                Size = ((WaitFunction)origin_func).Size;
                Comment = ((WaitFunction)origin_func).Comment;
                Label = ((WaitFunction)origin_func).Label;
                Time = ((WaitFunction)origin_func).Time;
                RegisterTimeIndex = ((WaitFunction)origin_func).RegisterTimeIndex;
                RegisterTimeSubIndex = ((WaitFunction)origin_func).RegisterTimeSubIndex;

                ConstantValue = ((WaitFunction)origin_func).ConstantValue;
                RegisterConditionIndex = ((WaitFunction)origin_func).RegisterConditionIndex;
                RegisterConditionSubIndex = ((WaitFunction)origin_func).RegisterConditionSubIndex;
                RegisterValueIndex = ((WaitFunction)origin_func).RegisterValueIndex;
                RegisterValueSubIndex = ((WaitFunction)origin_func).RegisterValueSubIndex;

                AnalogInput = ((WaitFunction)origin_func).AnalogInput;
                DigitalInput = ((WaitFunction)origin_func).DigitalInput;
                ConditionValue = ((WaitFunction)origin_func).ConditionValue;
                ConditionInput = ((WaitFunction)origin_func).ConditionInput;

                Threshold = ((WaitFunction)origin_func).Threshold;

                Condition = ((WaitFunction)origin_func).Condition;
                // WaitType is assigned last so its cascade applies visibility for the copied
                // condition and threshold and builds the macro from fully copied fields.
                WaitType = ((WaitFunction)origin_func).WaitType;
                // The delegate is enabled only after the cascade, so creating a copy does not call
                // it.
                _bDelegateActive = true;
            }
            catch (Exception)
            {
                throw new Exception("Unable to create function by copy");
            }
        }

        /// <summary>
        /// AutoGenerateField = false keeps these bookkeeping properties out of the generated form.
        /// The visible fields further down have this flag toggled at run time by SetFieldVisible.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public MotionController SelectedController
        {
            get
            {
                return _myMC;
            }
        }

        [Display(AutoGenerateField = false)]
        public bool Active
        {
            get { return _bIsActive; }
            set
            { 
                _bIsActive = value;
                OnPropertyChanged("Active");
            }
        }

        [Display(AutoGenerateField = false)]
        public OnChangedValuesDelegate Delegate
        {
            get { return _changedValuesDelegate; }
            set
            {
                _changedValuesDelegate = value;
                OnPropertyChanged("Delegate");
            }
        }

        [Display(AutoGenerateField = false)]
        public string Name
        {
            get
            {
                return "Wait Function";
            }
        }

        [Display(AutoGenerateField = false)]
        public string Description
        {
            get
            {
                // Description is computed on each read, so the setters of the fields it shows
                // raise a Description change to refresh it.
                return GetDescription();
            }
        }

        [Display(AutoGenerateField = false)]
        public EFunctionType Type
        {
            get
            {
                return EFunctionType.Wait;
            }
        }

        [Display(AutoGenerateField = false)]
        public string TypeString
        {
            get
            {
                //Get enum description attribute value, instead of ToString();
                string sResult = Type.ToString();
                // Reads the DescriptionAttribute on the enum field named by Type; if there is
                // none, the plain enum name is returned.
                System.ComponentModel.DescriptionAttribute[] attributes =
            (System.ComponentModel.DescriptionAttribute[])Type.GetType().GetField(Type.ToString()).
            GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
                if (attributes.Length > 0)
                {
                    sResult = attributes[0].Description;
                }
                return sResult;
            }
        }

        [Display(AutoGenerateField = false)]
        public UInt16 Instruction
        {
            get { return _u16Instruction; }
            set
            {
                _u16Instruction = value;
                OnPropertyChanged("Instruction");
            }
        }

        [Display(AutoGenerateField = false)]
        public string Label
        {
            get { return _sLabel; }
            set
            {
                _sLabel = value;
                OnPropertyChanged("Label");
            }
        }

        [Display(AutoGenerateField = false)]
        public UInt16 Size
        {
            get { return _u16Size; }
            set
            {
                _u16Size = value;
                OnPropertyChanged("Size");
            }
        }

        [Display(AutoGenerateField = false)]
        public string Comment
        {
            get { return _sComment; }
            set
            {
                _sComment = value;
                OnPropertyChanged("Comment");
            }
        }

        [Display(Name = "Wait Type", Order = 1, AutoGenerateField = true)]
        public EWaitFunctionType WaitType
        {
            get { return _waitType; }
            set
            {
                _waitType = value;
                OnPropertyChanged("WaitType");
                OnPropertyChanged("Description");

                // Visibility is applied first. Its cascade through Condition and Threshold already
                // rebuilds the macro and may call the delegate before this setter builds the macro
                // again.
                SetFieldsVisibilityByWaitType(value);

                getMacroCode();
            }
        }

        [Display(Name = "Time (ms)", Order = 2, AutoGenerateField = true)]
        public string Time
        {
            get { return _sTime; }
            set
            {
                _sTime = value;
                OnPropertyChanged("Time");
                // Setting Time does not rebuild the macro; the new value reaches the code only
                // when getMacroCode next runs.
                OnPropertyChanged("Description");
            }
        }

        [Display(Name = "Register Index", Order = 3, AutoGenerateField = true)]
        public string RegisterTimeIndex
        {
            get { return _sVariableTimeIndex; }
            set
            {
                _sVariableTimeIndex = value;
                OnPropertyChanged("RegisterTimeIndex");
                OnPropertyChanged("Description");
            }
        }

        [Display(Name = "Register SubIndex", Order = 4, AutoGenerateField = true)]
        public string RegisterTimeSubIndex
        {
            get { return _sVariableTimeSubIndex; }
            set
            {
                _sVariableTimeSubIndex = value;
                OnPropertyChanged("RegisterTimeSubIndex");
                OnPropertyChanged("Description");
            }
        }

        [Display(Name = "While", Order = 5, AutoGenerateField = true)]
        public EWaitFunctionCondition Condition
        {
            get { return _waitCondition; }
            set
            {
                _waitCondition = value;
                OnPropertyChanged("Condition");
                OnPropertyChanged("Description");

                // Dependent fields are updated first. This cascades into Threshold and so may call
                // the delegate before the macro is rebuilt at the end of this setter.
                SetFieldsVisibilityByCondition(value);

                //Set the dynamic property name
                if ((value == EWaitFunctionCondition.IndexPulse) ||
                    (value == EWaitFunctionCondition.SetPointAck) ||
                    (value == EWaitFunctionCondition.TargetReached))
                {
                    // Only TargetReached, SetPointAck and IndexPulse relabel the field Until;
                    // every other condition relabels it While.
                    SetFieldName("Condition", "Until");
                }
                else
                {
                    SetFieldName("Condition", "While");
                }

                getMacroCode();
            }
        }

        /// <summary>
        /// The two input selectors carry empty display names, and setting either one rebuilds
        /// neither Description nor the macro.
        /// </summary>
        [Display(Name = "", Order = 6, AutoGenerateField = true)]
        public EWaitFunctionAnalogInput AnalogInput
        {
            get { return _analogInput; }
            set
            {
                _analogInput = value;
                OnPropertyChanged("AnalogInput");
            }
        }

        [Display(Name = "", Order = 7, AutoGenerateField = true)]
        public EWaitFunctionDigitalInput DigitalInput
        {
            get { return _digitalInput; }
            set
            {
                _digitalInput = value;
                OnPropertyChanged("DigitalInput");
            }
        }

        [Display(Name = "Register Index", Order = 8, AutoGenerateField = true)]
        public string RegisterConditionIndex
        {
            get { return _sRegisterCondIndex; }
            set
            {
                _sRegisterCondIndex = value;
                OnPropertyChanged("RegisterConditionIndex");
                OnPropertyChanged("Description");
            }
        }

        [Display(Name = "Register SubIndex", Order = 9, AutoGenerateField = true)]
        public string RegisterConditionSubIndex
        {
            get { return _sRegisterCondSubIndex; }
            set
            {
                _sRegisterCondSubIndex = value;
                OnPropertyChanged("RegisterConditionSubIndex");
                OnPropertyChanged("Description");
            }
        }

        [Display(Name = "Is", Order = 10, AutoGenerateField = true)]
        public EWaitFunctionConditionValue ConditionValue
        {
            get { return _conditionValue; }
            set
            {
                // Equal and Unequal relabel the Threshold field To, and any other comparison
                // relabels it Than. The macro is not rebuilt here.
                _conditionValue = value;
                OnPropertyChanged("ConditionValue");

                // Set the dynamic property name
                if ((value == EWaitFunctionConditionValue.Equal) ||
                    (value == EWaitFunctionConditionValue.Unequal))
                {
                    SetFieldName("Threshold", "To");
                }
                else
                {
                    SetFieldName("Threshold", "Than");
                }
            }
        }

        [Display(Name = "Is", Order = 11, AutoGenerateField = true)]
        public EWaitFunctionConditionDigitalOutput ConditionInput
        {
            get { return _conditionDigitalOutput; }
            set
            {
                _conditionDigitalOutput = value;
                OnPropertyChanged("ConditionInput");
            }
        }

        [Display(Name = "Than", Order = 12, AutoGenerateField = true)]
        public EWaitFunctionThreshold Threshold
        {
            get { return _threshold; }
            set
            {
                _threshold = value;
                OnPropertyChanged("Threshold");

                // Applies value-field visibility, which ends by calling the delegate when
                // _bDelegateActive is true; this is the tail of every WaitType and Condition
                // cascade.
                SetFieldsVisibilityByThreshold(value);
            }
        }

        /// <summary>
        /// These start hidden; SetFieldsVisibilityByThreshold shows either the constant or the
        /// register pair, and only while the threshold field is visible.
        /// </summary>
        [Display(Name = "Constant Value", Order = 13, AutoGenerateField = false)]
        public string ConstantValue
        {
            get { return _sConstantValue; }
            set
            {
                _sConstantValue = value;
                OnPropertyChanged("ConstantValue");
            }
        }

        [Display(Name = "Register Index", Order = 14, AutoGenerateField = false)]
        public string RegisterValueIndex
        {
            get { return _sVariableValueIndex; }
            set
            {
                _sVariableValueIndex = value;
                OnPropertyChanged("RegisterValueIndex");
            }
        }

        [Display(Name = "Register SubIndex", Order = 15, AutoGenerateField = false)]
        public string RegisterValueSubIndex
        {
            get { return _sVariableValueSubIndex; }
            set
            {
                _sVariableValueSubIndex = value;
                OnPropertyChanged("RegisterValueSubIndex");
            }
        }

        // Public methods

        public EmclMacro getMacroCode()
        {
            // Builds a fresh macro from the current fields: a comment-only line followed by words
            // chosen by wait type and condition. Computed words are passed as decimal text of a
            // fixed 64-bit pattern with an operand ORed into its low bits; fixed words are written
            // as hex text.
            EmclMacro cMacro = new EmclMacro();

            // Size counts the instructions added after the leading comment line. It is reset
            // because every call rebuilds the whole list; a wait type matching none of the
            // branches leaves only the comment line and Size 0.
            Size = 0;

            cMacro.Instructions.Add(new MacroInstruction("", "", "", Comment));

            if (_waitType == EWaitFunctionType.Timer)
            {
                // The parsed time passes through UInt32, so only the low 32 bits change. If it
                // parses to 100 the word is 0x0D2C024000000064, and -1 gives 0x0D2C0240FFFFFFFF.
                int sText32 = DataConverter.getNumericValue32(_sTime);
                UInt64 sMacroLin = 0x0D2C024000000000UL | ((UInt64)((UInt32)(sText32)));
                cMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", sMacroLin.ToString(), "Wait Specific Time"));
                Size += 1;
            }

            if (_waitType == EWaitFunctionType.RegisterTimer)
            {
                // Both parts are parsed first. If the controller has no object at that index and
                // subindex, a plain Exception leaves this call and any setter that triggered it.
                UInt64 sTemp = DataConverter.getNumericValueU32(_sVariableTimeIndex);
                UInt64 sTemp1 = DataConverter.getNumericValueU32(_sVariableTimeSubIndex);

                //Error if the address is not valid.
                if (_myMC.getObjectByIndex(_sVariableTimeIndex, _sVariableTimeSubIndex) == null) throw new Exception();

                // The subindex goes to bits 16 and up and the index to the low bits. If they parse
                // to 0x6040 and 0x01, the low bits become 0x00016040.
                if (sTemp1 != 0) sTemp1 <<= 16;

                UInt64 su64MacroLin = 0x172C024000000000UL | sTemp1 | sTemp;
                cMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", su64MacroLin.ToString(), "Wait Register Time Value"));
                Size += 1;
            }

            if (_waitType == EWaitFunctionType.Conditional)
            {
                // TargetReached and SetPointAck emit the same three-word pattern, differing only
                // in the middle word, so each adds 3 to Size.
                if (_waitCondition == EWaitFunctionCondition.TargetReached)
                {
                    //Add the external loop to generate the breakpoint within the function:
                    cMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x162C014000006041", "Write StatusWord to Acc"));
                    cMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0xB2C02400000000A", "Check if Target Reached"));
                    cMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x62C0440FFFFFFFE", "Loop until Target Reached"));
                    Size += 3;
                }
                else if (_waitCondition == EWaitFunctionCondition.SetPointAck)
                {
                    //Add the external loop to generate the breakpoint within the function:
                    cMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x162C014000006041", "Write StatusWord to Acc"));
                    cMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0xB2C02400000000C", "Check if Set Acknowledge"));
                    cMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x62C0440FFFFFFFE", "Loop until Set Acknowledge"));
                    Size += 3;
                }
                else if (_waitCondition == EWaitFunctionCondition.IndexPulse)
                {
                    // IndexPulse emits a single fixed word.
                    cMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0xE2C024000000000", "Wait Register Time Value"));
                    Size += 1;
                }
                else if (_waitCondition == EWaitFunctionCondition.DigitalInput)
                {
                    // The digital input's enum value fills the low 32 bits. On and Off pick
                    // different fixed high bits, and one loop word follows either way, which is
                    // why Size grows by 2.
                    if (_conditionDigitalOutput == EWaitFunctionConditionDigitalOutput.On)
                    {
                        int cValue = Convert.ToInt32(_digitalInput);
                        UInt64 cMacroLin = 0x092C024000000000UL | (((UInt32)cValue) & 0xFFFFFFFF);
                        cMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", cMacroLin.ToString(), "Check if Set Digital input is On"));

                    }
                    if (_conditionDigitalOutput == EWaitFunctionConditionDigitalOutput.Off)
                    {
                        int cValue = Convert.ToInt32(_digitalInput);
                        UInt64 cMacroLin = 0x082C024000000000UL | (((UInt32)cValue) & 0xFFFFFFFF);
                        cMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", cMacroLin.ToString(), "Check if Set Digital input is Off"));
                    }

                    cMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x62C0440FFFFFFFF", "Loop until Digital Input On"));
                    Size += 2;
                }
                else
                {
                    // i16CondNumber drops by one for each load and once more at the comparison
                    // step, so the loop word carries minus the number of words emitted before it.
                    // For example, one load plus one comparison gives -2, which appears as
                    // 0xFFFFFFFE in the low 32 bits.
                    int i16CondNumber = 0;

                    // Each test checks a different condition value, so at most one load is emitted
                    // ahead of the comparison.
                    if (_waitCondition == EWaitFunctionCondition.ActualPosition)
                    {
                        cMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x162C014000006064", "Acc = Actual Position"));
                        Size += 1;
                        i16CondNumber -= 1;
                    }
                    if (_waitCondition == EWaitFunctionCondition.ActualVelocity)
                    {
                        cMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x162C01400000606C", "Acc = Actual Velocity"));
                        Size += 1;
                        i16CondNumber -= 1;
                    }
                    if (_waitCondition == EWaitFunctionCondition.ActualForce)
                    {
                        cMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x162C014000006077", "Acc = Actual Force"));
                        Size += 1;
                        i16CondNumber -= 1;
                    }
                    if (_waitCondition == EWaitFunctionCondition.AnalogInput)
                    {
                        // The analog input's enum value is shifted into bits 16 and up of the load
                        // word; if it is 1, the low bits become 0x00012A03.
                        int cValue = Convert.ToInt32(_analogInput) << 16;
                        UInt64 cMacroLin = 0x162C014000002A03UL | (((UInt32)cValue) & 0xFFFFFFFF);
                        cMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", cMacroLin.ToString(), "Acc = Analog Input " + EIfFunctionAnalogInput.AN1.ToString()));
                        Size += 1;
                        i16CondNumber -= 1;
                    }
                    if (_waitCondition == EWaitFunctionCondition.Register)
                    {
                        UInt64 sTemp = DataConverter.getNumericValueU32(_sRegisterCondIndex);
                        UInt64 sTemp1 = DataConverter.getNumericValueU32(_sRegisterCondSubIndex);

                        //Error if the address is not valid.
                        if (_myMC.getObjectByIndex(_sRegisterCondIndex, _sRegisterCondSubIndex) == null) throw new Exception();

                        // The subindex and index are parsed again as 64-bit values, replacing the
                        // results read before the address check, and then packed as in the
                        // register timer case.
                        sTemp1 = DataConverter.getNumericValueU64(_sRegisterCondSubIndex) << 16;
                        sTemp = DataConverter.getNumericValueU64(_sRegisterCondIndex);

                        UInt64 sMacroLin = 0x162C014000000000UL | sTemp1 | sTemp;
                        cMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", sMacroLin.ToString(), "Acc = Variable If"));
                        Size += 1;
                        i16CondNumber -= 1;
                    }

                    // ConditionValue picks the comparison word. The top byte of the fixed pattern
                    // differs per comparison and per threshold kind. A constant threshold fills
                    // the low 32 bits, while a register threshold packs subindex and index and is
                    // checked on the controller first.
                    if (_conditionValue == EWaitFunctionConditionValue.Equal)
                    {
                        if (_threshold == EWaitFunctionThreshold.Constant)
                        {
                            int cValue = DataConverter.getNumericValue32(_sConstantValue);
                            UInt64 cMacroLin = 0x062C024000000000UL | (((UInt32)cValue) & 0xFFFFFFFF);
                            cMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", cMacroLin.ToString(), "Check if equal to Constant"));
                        }
                        else
                        {
                            // The register threshold is checked on the controller like the
                            // condition register. The first parse is replaced by the 64-bit parse
                            // below.
                            UInt64 sTemp = DataConverter.getNumericValueU32(_sVariableValueIndex);
                            UInt64 sTemp1 = DataConverter.getNumericValueU32(_sVariableValueSubIndex);

                            //Error if the address is not valid.
                            if (_myMC.getObjectByIndex(_sVariableValueIndex, _sVariableValueSubIndex) == null) throw new Exception();

                            sTemp1 = DataConverter.getNumericValueU64(_sVariableValueSubIndex) << 16;
                            sTemp = DataConverter.getNumericValueU64(_sVariableValueIndex);

                            UInt64 sMacroLin = 0x152C024000000000UL | sTemp1 | sTemp;
                            cMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", sMacroLin.ToString(), "Check if equal to Register Value"));
                        }
                    }

                    if (_conditionValue == EWaitFunctionConditionValue.Unequal)
                    {
                        if (_threshold == EWaitFunctionThreshold.Constant)
                        {
                            int cValue = DataConverter.getNumericValue32(_sConstantValue);
                            UInt64 cMacroLin = 0x072C024000000000UL | (((UInt32)cValue) & 0xFFFFFFFF);
                            cMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", cMacroLin.ToString(), "Check if equal to Constant"));
                        }
                        else
                        {
                            UInt64 sTemp = DataConverter.getNumericValueU32(_sVariableValueIndex);
                            UInt64 sTemp1 = DataConverter.getNumericValueU32(_sVariableValueSubIndex);

                            //Error if the address is not valid.
                            if (_myMC.getObjectByIndex(_sVariableValueIndex, _sVariableValueSubIndex) == null) throw new Exception();

                            sTemp1 = DataConverter.getNumericValueU64(_sVariableValueSubIndex) << 16;
                            sTemp = DataConverter.getNumericValueU64(_sVariableValueIndex);

                            UInt64 sMacroLin = 0x162C024000000000UL | sTemp1 | sTemp;
                            cMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", sMacroLin.ToString(), "Check if equal to Register Value"));
                        }
                    }

                    if (_conditionValue == EWaitFunctionConditionValue.Greater)
                    {
                        if (_threshold == EWaitFunctionThreshold.Constant)
                        {
                            int cValue = DataConverter.getNumericValue32(_sConstantValue);
                            UInt64 cMacroLin = 0x052C024000000000UL | (((UInt32)cValue) & 0xFFFFFFFF);
                            cMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", cMacroLin.ToString(), "Check if equal to Constant"));
                        }
                        else
                        {
                            UInt64 sTemp = DataConverter.getNumericValueU32(_sVariableValueIndex);
                            UInt64 sTemp1 = DataConverter.getNumericValueU32(_sVariableValueSubIndex);

                            //Error if the address is not valid.
                            if (_myMC.getObjectByIndex(_sVariableValueIndex, _sVariableValueSubIndex) == null) throw new Exception();

                            sTemp1 = DataConverter.getNumericValueU64(_sVariableValueSubIndex) << 16;
                            sTemp = DataConverter.getNumericValueU64(_sVariableValueIndex);

                            UInt64 sMacroLin = 0x142C024000000000UL | sTemp1 | sTemp;
                            cMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", sMacroLin.ToString(), "Check if equal to Register Value"));
                        }
                    }

                    if (_conditionValue == EWaitFunctionConditionValue.Lower)
                    {
                        if (_threshold == EWaitFunctionThreshold.Constant)
                        {
                            int cValue = DataConverter.getNumericValue32(_sConstantValue);
                            UInt64 cMacroLin = 0x042C024000000000UL | (((UInt32)cValue) & 0xFFFFFFFF);
                            cMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", cMacroLin.ToString(), "Check if equal to Constant"));
                        }
                        else
                        {
                            UInt64 sTemp = DataConverter.getNumericValueU32(_sVariableValueIndex);
                            UInt64 sTemp1 = DataConverter.getNumericValueU32(_sVariableValueSubIndex);

                            //Error if the address is not valid.
                            if (_myMC.getObjectByIndex(_sVariableValueIndex, _sVariableValueSubIndex) == null) throw new Exception();

                            sTemp1 = DataConverter.getNumericValueU64(_sVariableValueSubIndex) << 16;
                            sTemp = DataConverter.getNumericValueU64(_sVariableValueIndex);

                            UInt64 sMacroLin = 0x132C024000000000UL | sTemp1 | sTemp;
                            cMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", sMacroLin.ToString(), "Check if equal to Register Value"));
                        }
                    }
                    // Size and the counter advance once for the comparison step, whatever
                    // ConditionValue is.
                    Size += 1;
                    i16CondNumber -= 1;

                    // Worked example: ActualPosition compared to a constant leaves i16CondNumber
                    // at -2, so this word is 0x062C0440FFFFFFFE and Size ends at 3.
                    UInt64 cMacroLin2 = 0x062C044000000000UL | (((UInt32)i16CondNumber) & 0xFFFFFFFF);
                    cMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", cMacroLin2.ToString(), "Loop until Condition"));
                    Size += 1;

                }
            }

            return cMacro;
        }

        // Set the fields visibility by the current properties values.
        public void RefreshFieldsVisibility()
        {
            // Reassigning WaitType to itself re-runs the whole setter cascade. That reapplies this
            // object's visibility and labels, rebuilds the macro and may call the delegate.
            WaitType = WaitType;
        }

        // Private methods

        //Get all properties description
        private string GetDescription()
        {
            // Only the settings of the current wait type appear, and an unmatched type yields an
            // empty string. For example, Timer with Time "250" gives "Time (ms): 250".
            string sResult = "";

            switch (_waitType)
            {
                case EWaitFunctionType.Timer:
                    sResult += "Time (ms): " + _sTime;
                    break;

                case EWaitFunctionType.RegisterTimer:
                    sResult += "Register Value: " + _sVariableTimeIndex + " sub " + _sVariableTimeSubIndex;
                    break;

                case EWaitFunctionType.Conditional:
                    sResult += "Conditional: " + _waitCondition.ToString();
                    break;
            }

            return sResult;
        }

        //Set the field name
        private void SetFieldName(string sPropertyName, string sNameValue)
        {
            // The attribute is fetched through the property descriptors of the runtime type rather
            // than this instance and is changed in place; an equal name is left untouched.
            DisplayAttribute display = (DisplayAttribute)TypeDescriptor.GetProperties(GetType())[sPropertyName].Attributes[typeof(DisplayAttribute)];

            if (display.Name != sNameValue )
            {
                display.Name = sNameValue;
            }
        }

        // Change the field visibility.
        private void SetFieldVisible(string sPropertyName, bool bVisible)
        {
            // Uses the same lookup as SetFieldName. AutoGenerateField decides whether the
            // generated form shows an editor for the property.
            DisplayAttribute display = (DisplayAttribute)TypeDescriptor.GetProperties(GetType())[sPropertyName].Attributes[typeof(DisplayAttribute)];

            if (display.AutoGenerateField != bVisible)
            {
                display.AutoGenerateField = bVisible;
            }
        }

        // Change the fields visibility.
        private void SetFieldsVisibilityByWaitType(EWaitFunctionType waitType)
        {
            // Only Conditional sets _bConditionVisible. _bThresholdVisible is cleared for Timer
            // and RegisterTimer, and for Conditional it is left for SetFieldsVisibilityByCondition
            // to decide.
            bool bFieldTimeVisibility = false;
            bool bFieldRegisterFieldVisibility = false;

            //select the fields visibility
            switch (waitType)
            {
                case EWaitFunctionType.Timer:
                    bFieldTimeVisibility = true;
                    bFieldRegisterFieldVisibility = false;

                    _bConditionVisible = false;
                    _bThresholdVisible = false;

                    break;

                case EWaitFunctionType.RegisterTimer:
                    bFieldTimeVisibility = false;
                    bFieldRegisterFieldVisibility = true;

                    _bConditionVisible = false;
                    _bThresholdVisible = false;

                    break;

                case EWaitFunctionType.Conditional:
                    bFieldTimeVisibility = false;
                    bFieldRegisterFieldVisibility = false;

                    _bConditionVisible = true;
                    //Check based in checks selected; threshold feature or Target Reached

                    break;
            }

            //Change the fields visibility
            SetFieldVisible("Time", bFieldTimeVisibility);
            SetFieldVisible("RegisterTimeIndex", bFieldRegisterFieldVisibility);
            SetFieldVisible("RegisterTimeSubIndex", bFieldRegisterFieldVisibility);

            SetFieldVisible("Condition", _bConditionVisible);

            // Reassigning Condition continues the cascade so condition and threshold fields follow
            // the new _bConditionVisible. Without it, fields left over from a previous Conditional
            // selection would stay shown.
            Condition = _waitCondition;
        }

        // Change the fields visibility.
        private void SetFieldsVisibilityByCondition(EWaitFunctionCondition condition)
        {
            bool bFieldAnalogInputVisibility = false;
            bool bFieldDigitalInputVisibility = false;
            bool bFieldRegisterConditionVisibility = false;
            bool bFieldConditionValueVisibility = false;
            bool bFieldConditionInputVisibility = false;

            // When the condition field is hidden, every flag stays false and all dependent fields
            // are hidden, while _bThresholdVisible keeps the value set in the wait-type step.
            if (_bConditionVisible)
            {
                switch (condition)
                {
                    case EWaitFunctionCondition.TargetReached:
                    case EWaitFunctionCondition.SetPointAck:
                    case EWaitFunctionCondition.IndexPulse:
                        bFieldAnalogInputVisibility = false;
                        bFieldDigitalInputVisibility = false;
                        bFieldRegisterConditionVisibility = false;
                        bFieldConditionValueVisibility = false;
                        bFieldConditionInputVisibility = false;
                        _bThresholdVisible = false;
                        break;

                    case EWaitFunctionCondition.DigitalInput:
                        bFieldAnalogInputVisibility = false;
                        bFieldDigitalInputVisibility = true;
                        bFieldRegisterConditionVisibility = false;
                        bFieldConditionValueVisibility = false;
                        bFieldConditionInputVisibility = true;
                        _bThresholdVisible = false;
                        break;

                    case EWaitFunctionCondition.AnalogInput:
                        bFieldAnalogInputVisibility = true;
                        bFieldDigitalInputVisibility = false;
                        bFieldRegisterConditionVisibility = false;
                        bFieldConditionValueVisibility = true;
                        bFieldConditionInputVisibility = false;
                        _bThresholdVisible = true;
                        break;

                    case EWaitFunctionCondition.ActualPosition:
                    case EWaitFunctionCondition.ActualVelocity:
                    case EWaitFunctionCondition.ActualForce:
                        bFieldAnalogInputVisibility = false;
                        bFieldDigitalInputVisibility = false;
                        bFieldRegisterConditionVisibility = false;
                        bFieldConditionValueVisibility = true;
                        bFieldConditionInputVisibility = false;
                        _bThresholdVisible = true;
                        break;

                    case EWaitFunctionCondition.Register:
                        bFieldAnalogInputVisibility = false;
                        bFieldDigitalInputVisibility = false;
                        bFieldRegisterConditionVisibility = true;
                        bFieldConditionValueVisibility = true;
                        bFieldConditionInputVisibility = false;
                        _bThresholdVisible = true;
                        break;
                }
            }

            SetFieldVisible("AnalogInput", bFieldAnalogInputVisibility);
            SetFieldVisible("DigitalInput", bFieldDigitalInputVisibility);
            SetFieldVisible("RegisterConditionIndex", bFieldRegisterConditionVisibility);
            SetFieldVisible("RegisterConditionSubIndex", bFieldRegisterConditionVisibility);
            SetFieldVisible("ConditionValue", bFieldConditionValueVisibility);
            SetFieldVisible("ConditionInput", bFieldConditionInputVisibility);

            SetFieldVisible("Threshold", _bThresholdVisible);

            // Reassigning Threshold applies value-field visibility for the new _bThresholdVisible
            // and ends in the delegate call.
            Threshold = _threshold;
        }

        //Change the thresh fields visibility
        private void SetFieldsVisibilityByThreshold(EWaitFunctionThreshold threshold)
        {
            bool bFieldConstantValueVisibility = false;
            bool bFieldRegisterValueVisibility = false;

            // A hidden threshold leaves both value groups hidden, whichever threshold kind is
            // selected.
            if (_bThresholdVisible)
            {
                switch (threshold)
                {
                    case EWaitFunctionThreshold.RegisterValue:
                        bFieldConstantValueVisibility = false;
                        bFieldRegisterValueVisibility = true;
                        break;

                    case EWaitFunctionThreshold.Constant:
                        bFieldConstantValueVisibility = true;
                        bFieldRegisterValueVisibility = false;
                        break;
                }
            }

            //Change the fields visibility
            SetFieldVisible("ConstantValue", bFieldConstantValueVisibility);
            SetFieldVisible("RegisterValueSubIndex", bFieldRegisterValueVisibility);
            SetFieldVisible("RegisterValueIndex", bFieldRegisterValueVisibility);

            // Update the macro if it's not the first object creation
            if (_bDelegateActive)
            {
                // Every cascade started from WaitType, Condition or Threshold ends here; the
                // constructors clear _bDelegateActive around the steps that must not reach it.
                Delegate();
            }
        }
    }
}
