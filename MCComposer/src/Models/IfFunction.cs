/*
 * Models one "if" step of a motion-controller macro editor. Its properties hold the condition,
 * comparison and then/else actions the user picks, and getMacroCode turns them into a list of
 * MacroInstruction opcodes. Setters for Condition, Threshold, ActionThen, ActionElse and the two
 * jump types call visibility methods. Those methods toggle Display attributes fetched through
 * TypeDescriptor and then invoke the OnChangedValuesDelegate so the editor can refresh. The
 * Condition setter also rebuilds the macro, which recomputes Size. _bDelegateActive gates the
 * delegate so constructors can fill every field first, and register-based tests ask the
 * MotionController whether the object exists.
 */
using System;
using MCManager.Models;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Windows;

namespace MCComposer.Models
{
    /// <summary>
    /// ViewModelBase supplies OnPropertyChanged, which every setter here calls after storing its
    /// value. The Display attributes on the properties drive the editor. Name gives the label,
    /// Order fixes the sequence, and AutoGenerateField, flipped at run time by SetFieldVisible,
    /// decides whether a field is generated at all.
    /// </summary>
    public class IfFunction : Telerik.Windows.Controls.ViewModelBase, IComposerFunction
    {
        /// <summary>
        /// Invoked through the Delegate property at the end of each visibility method, but only
        /// while _bDelegateActive is true. Invoking it while it is null throws a
        /// NullReferenceException, so a non-null delegate is needed whenever the flag is on.
        /// </summary>
        private OnChangedValuesDelegate _changedValuesDelegate;

        private Boolean _bIsActive;
        /// <summary>
        /// Written by getMacroCode as the instruction count minus the leading comment entry. It
        /// therefore reflects the most recent build rather than a setting of its own.
        /// </summary>
        private UInt16 _u16Size;
        private String _sComment;
        private UInt16 _u16Instruction;
        private String _sLabel;
        /// <summary>
        /// Selects both the opcode sequence emitted by getMacroCode and, through
        /// SetFieldsVisibilityByCondition, which input fields the editor shows.
        /// </summary>
        private EIfFunctionCondition _condition;
        private EIfFunctionAnalogInput _condAnalogInput;
        private EIfFunctionDigitalInput _condDigitalInput;
        /// <summary>
        /// Register indices, constants and macro numbers are kept as text and parsed by
        /// DataConverter only when the macro is built, not when they are assigned.
        /// </summary>
        private String _sRegisterIfIndex;
        private String _sRegisterIfSubIndex;
        private EIfFunctionConditionValue _conditionValue;
        private EIfFunctionConditionDigitalInput _conditionDigitalInput;
        private EIfFunctionMotorOptions _conditionMotor;
        private EIFFunctionThreshold _threshold;
        private String _sConstantCond;
        private String _sRegisterCondIndex;
        private String _sRegisterCondSubIndex;
        private EIfFunctionAction _actionThen;
        private String _sMacroNumberThen;
        private EIfFunctionAction _actionElse;
        private String _sMacroNumberElse;
        private EIfFunctionMotorActions _actionMotorThen;
        private EIFFunctionJumpType _thenJumpType;
        private String _sThenLabelName;
        /// <summary>
        /// Shown for an Instruction jump type. getMacroCode takes its absolute target from the
        /// u32ThenJumpValue argument, not from this field.
        /// </summary>
        private UInt32 _u32ThenInstructionNumber;
        private EIFFunctionJumpType _elseJumpType;
        private String _sElseLabelName;
        private UInt32 _u32ElseInstructionNumber;
        /// <summary>
        /// Written by SetFieldsVisibilityByCondition and the first constructor. A condition with no
        /// case in that method leaves the earlier value in place.
        /// </summary>
        private Boolean _bThresholdVisible;
        /// <summary>
        /// Starts false by field default, so in the copy constructor the delegate stays silent from
        /// the very first setter.
        /// </summary>
        private Boolean _bDelegateActive;

        /// <summary>
        /// Consulted through getObjectByIndex for register conditions and register thresholds. A
        /// missing object makes macro generation throw.
        /// </summary>
        private MotionController _myMC;
        /// <summary>
        /// Mask for the low 32 bits. It is applied to Int64 operands so that a value placed into an
        /// opcode cannot set bits above bit 31.
        /// </summary>
        private const Int64 i64Operator = 0xFFFFFFFF;

        /// <summary>
        /// Both visibility and the delegate are held back until every field has a value. Condition
        /// is set last, after _bDelegateActive is turned on, so a single full visibility pass runs
        /// and reaches the delegate.
        /// </summary>
        public IfFunction(OnChangedValuesDelegate valuesDelegate, MotionController mc)
        {
            // _bDelegateActive is still false from its default, so none of the setters below
            // invoke the delegate until the flag is turned on just before Condition.
            _changedValuesDelegate = valuesDelegate;
            _bThresholdVisible = false;
            _myMC = mc;
            Active = true;
            Label = "";
            _bDelegateActive = false;
            RegisterIfIndex = "0x6040";
            RegisterIfSubIndex = "0x00";
            ConstantCondition = "0";
            RegisterConditionIndex = "0x6040";
            RegisterConditionSubIndex = "0x00";
            MacroNumberThen = "0";
            MacroNumberElse = "0";
            AnalogInput = EIfFunctionAnalogInput.AN1;
            DigitalInput = EIfFunctionDigitalInput.GPI1;
            ConditionValue = EIfFunctionConditionValue.Equal;
            ConditionDigitalInput = EIfFunctionConditionDigitalInput.On;
            // Setting ConditionMotor to Off also sets ActionMotorThen to MotorOn, so the explicit
            // MotorOn assignment a few lines down repeats that value.
            ConditionMotor = EIfFunctionMotorOptions.Off;
            // With _bThresholdVisible still false, this assignment hides both threshold inputs.
            // The Condition assignment below runs the same logic again with the flag that
            // condition sets.
            Threshold = EIFFunctionThreshold.Constant;
            // MacroCall makes MacroNumberThen visible and hides the then jump-type fields until
            // another action is chosen.
            ActionThen = EIfFunctionAction.MacroCall;
            ActionElse = EIfFunctionAction.MacroContinue;
            ActionMotorThen = EIfFunctionMotorActions.MotorOn;
            ThenJumpType = EIFFunctionJumpType.Instruction;
            ThenLabelName = "";
            ThenInstructionNumber = 0;
            ElseJumpType = EIFFunctionJumpType.Instruction;
            ElseLabelName = "";
            ElseInstructionNumber = 0;
            _bDelegateActive = true;
            // With the delegate enabled, this runs the visibility pass, which calls the delegate
            // from its threshold, then-action and else-action steps. Building the macro comes
            // after that.
            Condition = EIfFunctionCondition.TargetReached;
            // The Condition setter has already built the macro. This second build discards its
            // result and sets Size again to the same count.
            getMacroCode();
        }

        /// <summary>
        /// Throws if origin_func is not an IfFunction. Condition is copied before its dependent
        /// fields, so its setter's macro build reads this instance's remaining fields in their
        /// default state.
        /// </summary>
        public IfFunction(IComposerFunction origin_func)
        {
            // Every value is read through a cast of origin_func. If origin_func is not an
            // IfFunction, the first cast throws InvalidCastException, which the catch below
            // replaces.
            try
            {
                _myMC = ((IfFunction)origin_func).SelectedController;
                Active = ((IfFunction)origin_func).Active;
                // The copy receives the origin's delegate instance, so both functions notify the
                // same handler.
                Delegate = ((IfFunction)origin_func).Delegate;
                Comment = ((IfFunction)origin_func).Comment;
                Label = ((IfFunction)origin_func).Label;
                // Size is copied here but overwritten when the Condition setter below rebuilds the
                // macro from this instance's fields.
                Size = ((IfFunction)origin_func).Size;
                // Keeps the delegate from firing while the copied properties run their visibility
                // setters one at a time.
                _bDelegateActive = false;
                RegisterIfIndex = ((IfFunction)origin_func).RegisterIfIndex;
                RegisterIfSubIndex = ((IfFunction)origin_func).RegisterIfSubIndex;
                ConstantCondition = ((IfFunction)origin_func).ConstantCondition;
                RegisterConditionIndex = ((IfFunction)origin_func).RegisterConditionIndex;
                RegisterConditionSubIndex = ((IfFunction)origin_func).RegisterConditionSubIndex;
                MacroNumberThen = ((IfFunction)origin_func).MacroNumberThen;
                MacroNumberElse = ((IfFunction)origin_func).MacroNumberElse;
                Condition = ((IfFunction)origin_func).Condition;
                AnalogInput = ((IfFunction)origin_func).AnalogInput;
                DigitalInput = ((IfFunction)origin_func).DigitalInput;
                ConditionValue = ((IfFunction)origin_func).ConditionValue;
                ConditionDigitalInput = ((IfFunction)origin_func).ConditionDigitalInput;
                ConditionMotor = ((IfFunction)origin_func).ConditionMotor;
                // Threshold comes after Condition so that its visibility uses the
                // _bThresholdVisible value the Condition pass has just set.
                Threshold = ((IfFunction)origin_func).Threshold;
                // The action and jump-type setters repeat their visibility steps with the copied
                // values. None of them reaches the delegate while the flag is off.
                ActionThen = ((IfFunction)origin_func).ActionThen;
                ActionElse = ((IfFunction)origin_func).ActionElse;
                ActionMotorThen = ((IfFunction)origin_func).ActionMotorThen;
                ThenJumpType = ((IfFunction)origin_func).ThenJumpType;
                ThenLabelName = ((IfFunction)origin_func).ThenLabelName;
                ThenInstructionNumber = ((IfFunction)origin_func).ThenInstructionNumber;
                ElseJumpType = ((IfFunction)origin_func).ElseJumpType;
                ElseLabelName = ((IfFunction)origin_func).ElseLabelName;
                ElseInstructionNumber = ((IfFunction)origin_func).ElseInstructionNumber;
                // No setter runs after the flag is turned back on, so this constructor never
                // invokes the delegate itself.
                _bDelegateActive = true;
            }
            catch (Exception)
            {
                // Any failure, whether from a cast, a setter or a macro build, is replaced by this
                // exception without the original attached as an inner exception.
                throw new Exception("Unable to create function by copy");
            }
        }

        #region PROPIEDADES_COMPOSER_FUNCTION

        [Display(AutoGenerateField = false)]
        public MotionController SelectedController => _myMC;

        [Display(AutoGenerateField = false)]
        public Boolean Active { get { return _bIsActive; } set { _bIsActive = value; this.OnPropertyChanged("Active"); } }

        [Display(AutoGenerateField = false)]
        public OnChangedValuesDelegate Delegate { get { return _changedValuesDelegate; } set { _changedValuesDelegate = value; this.OnPropertyChanged("Delegate"); } }

        [Display(AutoGenerateField = false)]
        public String Name => "If Function";

        /// <summary>
        /// Derived from Condition, which is why the Condition setter raises a change for
        /// Description as well.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public String Description => "Condition: " + Condition.ToString();

        [Display(AutoGenerateField = false)]
        public EFunctionType Type => EFunctionType.If;

		[Display(AutoGenerateField = false)]
		public String TypeString
		{
			get
			{
				// Reflection finds the enum member named by Type and returns its
				// DescriptionAttribute text. When the member has no such attribute, the member
				// name is returned unchanged.
				string val = Type.ToString();
				// Type here is the EFunctionType property, so GetType() returns that enum's type,
				// and GetField then finds the member's public static field.
				var myType = Type.GetType();
				var memInfo = myType.GetField(Type.ToString());
				var attributes = (DescriptionAttribute[])memInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);
				if (attributes.Length > 0)
				{
					val = attributes[0].Description;
				}

				return val;
			}
		}

		[Display(AutoGenerateField = false)]
        public UInt16 Instruction { get { return _u16Instruction; } set { _u16Instruction = value; this.OnPropertyChanged("Instruction"); } }

        [Display(AutoGenerateField = false)]
        public String Label { get { return _sLabel; } set { _sLabel = value; this.OnPropertyChanged("Label"); } }

        [Display(AutoGenerateField = false)]
        public UInt16 Size { get { return _u16Size; } set { _u16Size = value; this.OnPropertyChanged("Size"); } }

        [Display(AutoGenerateField = false)]
        public String Comment { get { return _sComment; } set { _sComment = value; this.OnPropertyChanged("Comment"); } }

        #endregion

        #region PROPIEDADES_IF_FUNCTION

        /// <summary>
        /// The setter notifies, runs the visibility pass and then rebuilds the macro. If the
        /// rebuild throws, for example on a register the controller lacks, _condition keeps the new
        /// value and the exception reaches the caller.
        /// </summary>
        [Display(Name = "If", Order = 1, AutoGenerateField = true)]
        public EIfFunctionCondition Condition
        {
            get { return _condition; }
            set
            {
                _condition = value;
                this.OnPropertyChanged("Condition");
                this.OnPropertyChanged("Description");
                SetFieldsVisibilityByCondition(value);
                this.getMacroCode();
            }
        }


        /// <summary>
        /// Like most setters here, this one only stores and notifies. The macro and Size change
        /// only when the Condition setter runs or getMacroCode is called directly.
        /// </summary>
        [Display(Name = "Analog Input", Order = 2, AutoGenerateField = true)]
        public EIfFunctionAnalogInput AnalogInput { get { return _condAnalogInput; } set { _condAnalogInput = value; this.OnPropertyChanged("AnalogInput"); } }


        [Display(Name = "Digital Input", Order = 3, AutoGenerateField = true)]
        public EIfFunctionDigitalInput DigitalInput { get { return _condDigitalInput; } set { _condDigitalInput = value; this.OnPropertyChanged("DigitalInput"); } }


        [Display(Name = "Register Index", Order = 4, AutoGenerateField = true)]
        public String RegisterIfIndex { get { return _sRegisterIfIndex; } set { _sRegisterIfIndex = value; this.OnPropertyChanged("RegisterIfIndex"); } }


        [Display(Name = "Register SubIndex", Order = 5, AutoGenerateField = true)]
        public String RegisterIfSubIndex { get { return _sRegisterIfSubIndex; } set { _sRegisterIfSubIndex = value; this.OnPropertyChanged("RegisterIfSubIndex"); } }


        /// <summary>
        /// Three fields share the Display name "Is". For each condition with a case in
        /// SetFieldsVisibilityByCondition, at most one of ConditionValue, ConditionDigitalInput and
        /// ConditionMotor is visible.
        /// </summary>
        [Display(Name = "Is", Order = 6, AutoGenerateField = true)]
        public EIfFunctionConditionValue ConditionValue
        {
            get { return _conditionValue; }
            set
            {
                _conditionValue = value;
                this.OnPropertyChanged("ConditionValue");
                // Equality relations use the label "To", and ordering relations use "Than".
                if ((value == EIfFunctionConditionValue.Equal) || (value == EIfFunctionConditionValue.Unequal))
                { this.SetFieldName("Threshold", "To"); }
                else
                { this.SetFieldName("Threshold", "Than"); }
            }
        }


        [Display(Name = "Is", Order = 7, AutoGenerateField = true)]
        public EIfFunctionConditionDigitalInput ConditionDigitalInput { get { return _conditionDigitalInput; } set { _conditionDigitalInput = value; this.OnPropertyChanged("ConditionDigitalInput"); } }


        /// <summary>
        /// Setting this overwrites any ActionMotorThen chosen earlier, so assign ActionMotorThen
        /// after ConditionMotor to keep it, as the copy constructor does.
        /// </summary>
        [Display(Name = "Is", Order = 8, AutoGenerateField = true)]
        public EIfFunctionMotorOptions ConditionMotor { get {
                return _conditionMotor; }
            set {
                _conditionMotor = value;
                OnPropertyChanged("ConditionMotor");
                // Picks the then-action that reverses or clears the tested motor state; other
                // values leave ActionMotorThen unchanged.
                switch (value)
                {
                    case EIfFunctionMotorOptions.On:
                        ActionMotorThen = EIfFunctionMotorActions.MotorOff;
                        break;
                    case EIfFunctionMotorOptions.Off:
                        ActionMotorThen = EIfFunctionMotorActions.MotorOn;
                        break;
                    case EIfFunctionMotorOptions.Error:
                        ActionMotorThen = EIfFunctionMotorActions.ResetError;
                        break;
                }
            } }


        /// <summary>
        /// The label starts as "Than" and is switched between "To" and "Than" by the ConditionValue
        /// setter.
        /// </summary>
        [Display(Name = "Than", Order = 9, AutoGenerateField = true)]
        public EIFFunctionThreshold Threshold
        {
            get { return _threshold; }
            set
            {
                _threshold = value;
                this.OnPropertyChanged("Threshold");
                this.SetFieldsVisibilityByThreshold(value);
            }
        }


        [Display(Name = "Constant Value", Order = 10, AutoGenerateField = true)]
        public String ConstantCondition { get { return _sConstantCond; } set { _sConstantCond = value; this.OnPropertyChanged("ConstantCondition"); } }


        [Display(Name = "Register Index", Order = 11, AutoGenerateField = true)]
        public String RegisterConditionIndex { get { return _sRegisterCondIndex; } set { _sRegisterCondIndex = value; this.OnPropertyChanged("RegisterConditionIndex"); } }


        [Display(Name = "Register SubIndex", Order = 12, AutoGenerateField = true)]
        public String RegisterConditionSubIndex { get { return _sRegisterCondSubIndex; } set { _sRegisterCondSubIndex = value; this.OnPropertyChanged("RegisterConditionSubIndex"); } }


        /// <summary>
        /// Visibility and its delegate call run before the change notification, which is the
        /// opposite of the order used by Threshold and the jump-type setters.
        /// </summary>
        [Display(Name = "Then", Order = 13, AutoGenerateField = true)]
        public EIfFunctionAction ActionThen
        {
            get { return _actionThen; }
            set
            {
                _actionThen = value;
                this.SetFieldsVisibilityByActionThen(value);
                this.OnPropertyChanged("ActionThen");
            }
        }


        /// <summary>
        /// Read by getMacroCode only when Condition is MotorStatus, which is also the only
        /// condition that makes this field visible.
        /// </summary>
        [Display(Name = "Then", Order = 14, AutoGenerateField = true)]
        public EIfFunctionMotorActions ActionMotorThen { get { return _actionMotorThen; } set { _actionMotorThen = value; this.OnPropertyChanged("ActionMotorThen"); } }


        [Display(Name = "Macro Number", Order = 15, AutoGenerateField = true)]
        public String MacroNumberThen { get { return _sMacroNumberThen; } set { _sMacroNumberThen = value; this.OnPropertyChanged("MacroNumberThen"); } }


        /// <summary>
        /// Only decides which of ThenInstructionNumber and ThenLabelName is shown. getMacroCode
        /// does not read it.
        /// </summary>
        [Display(Name = "To", Order = 16, AutoGenerateField = true)]
        public EIFFunctionJumpType ThenJumpType
        {
            get { return _thenJumpType; }
            set
            {
                _thenJumpType = value;
                this.OnPropertyChanged("ThenJumpType");
                this.SetFieldsVisibilityByJumpTypeThen(value);
            }
        }


        [Display(Name = "Instruction #", Order = 17, AutoGenerateField = true)]
        public UInt32 ThenInstructionNumber { get { return _u32ThenInstructionNumber; } set { _u32ThenInstructionNumber = value; this.OnPropertyChanged("ThenInstructionNumber"); } }


        [Display(Name = "Label Name", Order = 18, AutoGenerateField = true)]
        public String ThenLabelName { get { return _sThenLabelName; } set { _sThenLabelName = value; this.OnPropertyChanged("ThenLabelName"); } }


        [Display(Name = "Else", Order = 19, AutoGenerateField = true)]
        public EIfFunctionAction ActionElse
        {
            get { return _actionElse; }
            set
            {
                _actionElse = value;
                this.SetFieldsVisibilityByActionElse(value);
                this.OnPropertyChanged("ActionElse");
            }
        }


        [Display(Name = "Macro Number", Order = 20, AutoGenerateField = true)]
        public String MacroNumberElse { get { return _sMacroNumberElse; } set { _sMacroNumberElse = value; this.OnPropertyChanged("MacroNumberElse"); } }


        [Display(Name = "To", Order = 21, AutoGenerateField = true)]
        public EIFFunctionJumpType ElseJumpType
        {
            get { return _elseJumpType; }
            set
            {
                _elseJumpType = value;
                this.OnPropertyChanged("ElseJumpType");
                this.SetFieldsVisibilityByJumpTypeElse(value);
            }
        }


        [Display(Name = "Instruction #", Order = 22, AutoGenerateField = true)]
        public UInt32 ElseInstructionNumber { get { return _u32ElseInstructionNumber; } set { _u32ElseInstructionNumber = value; this.OnPropertyChanged("ElseInstructionNumber"); } }


        [Display(Name = "Label Name", Order = 23, AutoGenerateField = true)]
        public String ElseLabelName { get { return _sElseLabelName; } set { _sElseLabelName = value; this.OnPropertyChanged("ElseLabelName"); } }
        #endregion

        #region METODOS_COMPOSER_FUNCTION
        /// <summary>
        /// Builds with jump targets 0; absolute jumps get their real targets only through the
        /// overload.
        /// </summary>
        public EmclMacro getMacroCode()
        {
            return getMacroCode(0, 0);
        }

        /// <summary>
        /// Builds the instruction list: a comment line, the condition test, a jump to then, a jump
        /// to else, the then-branch, then the else-branch. It also updates Size. Conditions with no
        /// matching case emit only the jumps and branches.
        /// </summary>
        public EmclMacro getMacroCode(UInt32 u32ThenJumpValue, UInt32 u32ElseJumpValue)
        {
            // A new macro is built on every call and nothing is cached, so each call reflects the
            // current field values.
            EmclMacro macro = new EmclMacro();

            // Entry zero holds only Comment, with empty object fields. The first constructor never
            // assigns Comment, so there it carries null.
            macro.Instructions.Add(new MacroInstruction("", "", "", Comment));

            // Each case first loads a value into the accumulator and then adds the test whose
            // outcome the following Jump to Then acts on.
            switch (_condition)
            {

                case EIfFunctionCondition.TargetReached:
                    {
                        // TargetReached and SetPointAck load the same value and differ only in the
                        // opcode of the check.
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x162C014000006041", "Acc = Status Word"));
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0xA2C02400000000A", "Check if Target Reached"));
                        break;
                    }
                case EIfFunctionCondition.SetPointAck:
                    {
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x162C014000006041", "Acc = Status Word"));
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0xB2C02400000000C", "Check if Set Acknowledge"));
                        break;
                    }
                case EIfFunctionCondition.DigitalInput:
                    {
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x162C014000006041", "Acc = Status Word"));
                        // A ConditionDigitalInput other than On or Off adds nothing after the
                        // status-word load.
                        if (_conditionDigitalInput == EIfFunctionConditionDigitalInput.On)
                        {
                            // Example: if the input enum value is 1, the On check becomes
                            // 0x92C024000000001 and the Off check 0x82C024000000001. ToString()
                            // writes either in decimal digits.
                            UInt32 u32AuxOpValue = (UInt32)Convert.ToInt32(_condDigitalInput);
                            // The enum value goes into the low 32 bits of the opcode; the mask
                            // keeps it from touching the opcode bits above them.
                            Int64 i64AuxOpCode = 0x92C024000000000 | (u32AuxOpValue & i64Operator);
                            macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", i64AuxOpCode.ToString(), "Check if Set Digital input is On"));
                        }
                        else
                        if (_conditionDigitalInput == EIfFunctionConditionDigitalInput.Off)
                        {
                            UInt32 u32AuxOpValue = (UInt32)Convert.ToInt32(_condDigitalInput);
                            Int64 i64AuxOpCode = 0x82C024000000000 | (u32AuxOpValue & i64Operator);
                            macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", i64AuxOpCode.ToString(), "Check if Set Digital input is Off"));
                        }
                        break;
                    }
                case EIfFunctionCondition.ActualPosition:
                    {
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x162C014000006064", "Acc = Actual Position"));
                        // GetInstructionByCondition2 returns null for an unmatched relation or
                        // threshold. The exception thrown here carries no message.
                        var myInstruction = this.GetInstructionByCondition2(this._conditionValue, this._threshold);
                        if (myInstruction == null) { throw new Exception(); }
                        macro.Instructions.Add(myInstruction);
                        break;
                    }
                case EIfFunctionCondition.ActualVelocity:
                    {
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x162C01400000606C", "Acc = Actual Velocity"));
                        var myInstruction = this.GetInstructionByCondition2(this._conditionValue, this._threshold);
                        if (myInstruction == null) { throw new Exception(); }
                        macro.Instructions.Add(myInstruction);
                        break;
                    }
                case EIfFunctionCondition.ActualForce:
                    {
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x162C014000006077", "Acc = Actual Torque"));
                        var myInstruction = this.GetInstructionByCondition2(this._conditionValue, this._threshold);
                        if (myInstruction == null) { throw new Exception(); }
                        macro.Instructions.Add(myInstruction);
                        break;
                    }
                case EIfFunctionCondition.AnalogInput:
                    {
                        // The analog input enum value is shifted 16 bits to fill the sub-index
                        // field of the read opcode.
                        UInt32 u32AuxOpValue = (UInt32)Convert.ToInt32(_condAnalogInput) << 16;
                        // Example: an analog enum value of 1 shifts to 0x10000, which gives
                        // 0x162C014000012A03.
                        Int64 i64AuxOpCode = 0x162C014000002A03 | (u32AuxOpValue & i64Operator);
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", i64AuxOpCode.ToString(), "Acc = Analog Input " + _condAnalogInput.ToString()));
                        var myInstruction = this.GetInstructionByCondition2(this._conditionValue, this._threshold);
                        if (myInstruction == null) { throw new Exception(); }
                        macro.Instructions.Add(myInstruction);
                        break;
                    }
                case EIfFunctionCondition.Register:
                    {
                        // These 32-bit parses are replaced below by 64-bit parses of the same
                        // strings. The existence lookup between them works on the raw strings.
                        UInt64 u64NumericValue = DataConverter.getNumericValueU32(_sRegisterIfIndex);
                        UInt64 u64SubindexValue = DataConverter.getNumericValueU32(_sRegisterIfSubIndex);
                        // Throws when the controller has no object at this index and sub-index, so
                        // an unknown register stops macro generation.
                        if (this._myMC.getObjectByIndex(_sRegisterIfIndex, _sRegisterIfSubIndex) == null) { throw new Exception(); }
                        // The index has to fit in 16 bits. A wider value would overlap the shifted
                        // sub-index in the OR below.
                        u64SubindexValue = DataConverter.getNumericValueU64(_sRegisterIfSubIndex) << 16;
                        u64NumericValue = DataConverter.getNumericValueU64(_sRegisterIfIndex);
                        // The opcode carries the sub-index in bits 16 and up and the index in the
                        // low 16 bits. Example: index 0x6040 and sub-index 0x00 give
                        // 0x162C014000006040.
                        UInt64 u64OpCode = (UInt64)0x162C014000000000 | (UInt64)(u64SubindexValue) | (UInt64)(u64NumericValue);
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", u64OpCode.ToString(), "Acc = Variable If"));
                        var myInstruction = this.GetInstructionByCondition2(this._conditionValue, this._threshold);
                        if (myInstruction == null) { throw new Exception(); }
                        macro.Instructions.Add(myInstruction);

                        break;
                    }
                case EIfFunctionCondition.MotorStatus:
                    // An option other than On, Off or Error adds no test instructions before the
                    // jumps.
                    switch (_conditionMotor)
                    {
                        case EIfFunctionMotorOptions.On:
                            macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x162C014000006041", "Acc = StatusWord"));
                            macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x52C01400000004F", "Acc AND 0x4f"));
                            macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x62C024000000008", "Execute if  Acc == Fault"));
                            // When the fault check holds, this jump skips the three remaining
                            // status checks, so they must stay exactly three instructions long.
                            macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x62C044000000005", "Jump ELSE"));
                            macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x162C014000006041", "Acc = StatusWord"));
                            macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x52C01400000006F", "Acc AND 0x6f"));
                            macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x62C024000000027", "Execute if ACC == 0x27"));
                            break;
                        // Off differs from On only in the last check, which tests for inequality
                        // instead of equality.
                        case EIfFunctionMotorOptions.Off:
                        {
                            macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x162C014000006041", "Acc = StatusWord"));
                            macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x52C01400000004F", "Acc AND 0x4f"));
                            macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x62C024000000008", "Execute if  Acc == Fault"));
                            macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x62C044000000005", "Jump ELSE"));
                            macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x162C014000006041", "Acc = StatusWord"));
                            macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x52C01400000006F", "Acc AND 0x6f"));
                            macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x72C024000000027", "Execute if Acc != 0x27"));
                            break;
                        }
                        // Error emits only the masked fault test, without the skip jump and second
                        // check used by On and Off.
                        case EIfFunctionMotorOptions.Error:
                            macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x162C014000006041", "Acc = StatusWord"));
                            macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x52C01400000004F", "Acc && 0x4f"));
                            macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x62C024000000008", "Execute if Acc == Fault"));
                            break;
                    }
                    break;
            }

            // On a true condition the controller executes this jump, which skips the following
            // else-jump. Anything inserted between this line and ElseJumpInstruction breaks that
            // skip.
            macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x62C044000000002", "Jump to Then"));

            // Created with offset 0 and kept in a variable, so its Value can be replaced once the
            // length of the then-branch is known.
            var ElseJumpInstruction = new MacroInstruction("0x2c05", "0x03", "0x62C044000000000", "Jump to Else");

            macro.Instructions.Add(ElseJumpInstruction);

            // These counters must match exactly the number of instructions each branch adds; they
            // feed the relative offsets patched below. When adding a case, update the count as
            // well.
            UInt16 u32ThenInstructionCounter = 0;
            UInt16 u32ElseInstructionCounter = 0;
            // The same instance is inserted by every then-branch that ends with a jump to the end,
            // so the single patch after the else switch updates whichever copy is in the list.
            var EndJumpInstruction =  new MacroInstruction("0x2c05", "0x03", "0x62C044000000000", "Jump to End");

            // MotorStatus ignores ActionThen and always emits its motor action, which matches the
            // editor hiding ActionThen for this condition.
            if (_condition == EIfFunctionCondition.MotorStatus)
            {
                switch (_actionMotorThen)
                {
                    case EIfFunctionMotorActions.MotorOn:
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x602C004000000001", "Call to Axis Function"));
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x622C004000000001", "Axis Parameter: ON"));
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x12C04400000003D", "Call to BIOS"));
                        macro.Instructions.Add(EndJumpInstruction);
                        // Three action instructions plus EndJumpInstruction.
                        u32ThenInstructionCounter += 4;
                        break;
                    case EIfFunctionMotorActions.MotorOff:
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x602C004000000001", "Call to Axis Function"));
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x622C004000000000", "Axis Parameter: OFF"));
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x12C04400000003D", "Call to BIOS"));
                        macro.Instructions.Add(EndJumpInstruction);
                        u32ThenInstructionCounter += 4;
                        break;
                    case EIfFunctionMotorActions.ResetError:
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x162C014000006040", "ACC = ControlWord"));
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x52C01400000FE0F", "BIT 7 = 0"));
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x152C014000006040", "ControlWord = ACC"));
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0xD2C024000000064", "WAIT 100 ms"));
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x162C014000006040", "ACC = ControlWord"));
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x62C014000000080", "BIT 7 = 1"));
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x152C014000006040", "ControlWord = ACC"));
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x5C2C004000000000", "Reset TimeOut Counter"));
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x5D2C004000001388", "TimeOut = 5000 loops"));
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x162C0140005C2C00",  "Acc = W92"));
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x12C014000000001", "Acc++"));
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x152C0140005C2C00", "W92 = Acc"));
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x142C0240005D2C00", "if (Acc > W93)"));
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x62C044000000006"));
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x162C014000006041", "Copy Status Word to Accumulator"));
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x52C01400000004F", "Mask accumulator"));
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x72C024000000040", "Wait until System reaches Switch on Disabled FIXED"));
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x62C0440FFFFFFF8", "Repeat bucle"));
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x62C044000000003", "GOTO END"));
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x5B2C0040FFFFFFFF"));
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x22C044000000000", "RETURN ERROR"));
                        macro.Instructions.Add(EndJumpInstruction);
                        // The counter must equal the 22 instructions added above, counting the
                        // shared EndJumpInstruction. The inner relative jumps in this block depend
                        // on the exact order of its instructions, so insert nothing inside it.
                        u32ThenInstructionCounter += 22;
                        break;
                }
            }
            else
            {
                switch (_actionThen)
                {
                    case EIfFunctionAction.MacroCall:
                        {
                            // Example: if _sMacroNumberThen parses to 5, the opcode is
                            // 0x12C044000000005, stored as decimal text by ToString().
                            Int32 u32AuxOpValue = DataConverter.getNumericValue32(_sMacroNumberThen);
                            // The macro number is sign-extended to Int64 before the mask, so the
                            // mask keeps a negative value within 32 bits.
                            Int64 i64AuxOpCode = 0x12C044000000000 | (u32AuxOpValue & i64Operator);
                            macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", i64AuxOpCode.ToString(), "Macro Call to " + _sMacroNumberThen.ToString()));
                            macro.Instructions.Add(EndJumpInstruction);
                            u32ThenInstructionCounter += 2;
                            break;
                        }
                    case EIfFunctionAction.MacroContinue:
                        macro.Instructions.Add(EndJumpInstruction);
                        u32ThenInstructionCounter += 1;
                        break;
                    case EIfFunctionAction.MacroJump:
                        {
                            Int32 u32AuxOpValue = DataConverter.getNumericValue32(_sMacroNumberThen);
                            Int64 i64AuxOpCode = 0x32C044000000000 | (u32AuxOpValue & i64Operator);
                            // MacroJump builds its comment from the parsed number, whereas
                            // MacroCall uses the original text.
                            macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", i64AuxOpCode.ToString(), "Macro Call to " + u32AuxOpValue.ToString()));
                            macro.Instructions.Add(EndJumpInstruction);
                            u32ThenInstructionCounter += 2;
                            break;
                        }
                    // Return ends the macro, so no end-jump is added after it.
                    case EIfFunctionAction.MacroReturn:
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x22C044000000000", "Return"));
                        u32ThenInstructionCounter += 1;
                        break;
                    // Jump emits no end-jump, so the counter rises by one only. The target is
                    // added to the opcode rather than ORed, so a target wide enough to carry into
                    // the opcode bits changes the instruction.
                    case EIfFunctionAction.Jump:
                        {
                            // Example: a target of 12 gives 0x52C04400000000C. It is written in
                            // hexadecimal with a 0x prefix, unlike the decimal text used for
                            // MacroCall.
                            UInt64 u64AuxOpCode = 0x52C044000000000;

                            // u32ThenJumpValue is 0 when the method is called without arguments,
                            // so an absolute jump built that way targets 0.
                            u64AuxOpCode += u32ThenJumpValue;
                            String sValue = "0x" + u64AuxOpCode.ToString("X");
                            macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", sValue, "Absolute Jump to " + u32ThenJumpValue.ToString()));
                            u32ThenInstructionCounter += 1;
                            break;
                        }
                }

            }
            Int32 u32AuxOpValue32 = Convert.ToInt32(u32ThenInstructionCounter);
            // The else-skip jumps relative over the whole then-block plus one. Example: MacroCall
            // then-branch adds 2 instructions, so the offset is 2 + 1 = 3; ElseJumpInstruction is
            // built with offset 0 and patched here because the count is only known once the
            // then-branch is emitted.
            Int64 i64AuxOpCode64 = 0x62C044000000000 | ((u32AuxOpValue32 & i64Operator) + 1);
            ElseJumpInstruction.Value = "0x" + i64AuxOpCode64.ToString("X");

            // Else instructions come last in the list, so none of them adds a jump to the end.
            switch (_actionElse)
            {
                case EIfFunctionAction.MacroCall:
                    {
                        Int32 u32AuxOpValue = DataConverter.getNumericValue32(_sMacroNumberElse);
                        Int64 i64AuxOpCode = 0x12C044000000000 | (u32AuxOpValue & i64Operator);
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", i64AuxOpCode.ToString(), "Macro Call to " + _sMacroNumberElse.ToString()));
                        u32ElseInstructionCounter += 1;
                        break;
                    }
                case EIfFunctionAction.MacroContinue:
                    // MacroContinue emits a fixed jump with offset 1, so that it adds exactly one
                    // instruction like the other else cases.
                    macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x62C044000000001", "Jump to End"));
                    u32ElseInstructionCounter += 1;
                    break;
                case EIfFunctionAction.MacroJump:
                    {
                        Int32 u32AuxOpValue = DataConverter.getNumericValue32(_sMacroNumberElse);
                        Int64 i64AuxOpCode = 0x32C044000000000 | (u32AuxOpValue & i64Operator);
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", i64AuxOpCode.ToString(), "Macro Call to " + u32AuxOpValue.ToString()));
                        u32ElseInstructionCounter += 1;
                        break;
                    }
                case EIfFunctionAction.MacroReturn:
                    macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x22C044000000000", "Return"));
                    u32ElseInstructionCounter += 1;
                    break;
                case EIfFunctionAction.Jump:
                    {
                        UInt64 u64AuxOpCode = 0x52C044000000000;
                        // Uses u32ElseJumpValue, which the parameterless overload passes as 0.
                        u64AuxOpCode += u32ElseJumpValue;
                        String sValue = "0x" + u64AuxOpCode.ToString("X");
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", sValue, "Absolute Jump to " + u32ElseJumpValue.ToString()));
                        u32ElseInstructionCounter += 1;
                        break;
                    }
            }
            u32AuxOpValue32 = Convert.ToInt32(u32ElseInstructionCounter);
            // The end-jump offset is the else-branch length plus one; every else branch emits
            // exactly one instruction, so the offset is always 2. The same EndJumpInstruction
            // object is added in the then-branch, so patching it here changes the instruction
            // already in the list.
            i64AuxOpCode64 = 0x62C044000000000 | ((u32AuxOpValue32 & i64Operator) + 1);
            EndJumpInstruction.Value = "0x" + i64AuxOpCode64.ToString("X");
            // The first instruction is the comment line, so it is left out of Size. Example:
            // TargetReached with MacroCall then and MacroContinue else gives 1 + 2 + 2 + 2 + 1 = 8
            // entries and a Size of 7.
            int iCount = macro.Instructions.Count - 1;
            // Assigned through the property, so every build raises a Size change. The cast keeps
            // the low 16 bits, and the longest sequence here is far below that limit.
            this.Size = (UInt16)iCount;

            return macro;
        }

        /// <summary>
        /// Returns the compare instruction for the chosen relation and threshold source. Returns
        /// null when no combination matches, and the callers then throw.
        /// </summary>
        private MacroInstruction GetInstructionByCondition2(EIfFunctionConditionValue conditionValue, EIFFunctionThreshold threshold){
            // Starts as null, so any relation or threshold that the switch does not match yields
            // null.
            MacroInstruction toReturn = null;
            // The relations differ only in the leading opcode digits. For constants these are 0x6,
            // 0x7, 0x5 and 0x4, and for registers 0x15, 0x16, 0x14 and 0x13, for Equal, Unequal,
            // Higher and Lower.
            switch (conditionValue) { 
                case EIfFunctionConditionValue.Equal:
                    if (threshold == EIFFunctionThreshold.Constant) 
                    {
                        // Example: a constant that parses to -1 is sign-extended and masked to
                        // 0xFFFFFFFF, which gives 0x62C0240FFFFFFFF.
                        Int32 u32AuxOpValue = DataConverter.getNumericValue32(_sConstantCond);
                        Int64 i64AuxOpCode = 0x62C024000000000 | (u32AuxOpValue & i64Operator);
                        toReturn = new MacroInstruction("0x2c05", "0x03", i64AuxOpCode.ToString(), "Check if equal to Constant");
                    }
                    else
                        if (threshold == EIFFunctionThreshold.Register)
                    {
                        // Both strings are parsed before the controller lookup, and the lookup
                        // must succeed before any opcode is built.
                        UInt64 u64NumericValue = DataConverter.getNumericValueU32(_sRegisterCondIndex);
                        // The register compare uses the same packing: sub-index shifted 16 bits,
                        // index in the low bits.
                        UInt64 u64SubindexValue = ((UInt64)DataConverter.getNumericValueU32(_sRegisterCondSubIndex)) << 16;
                        if (this._myMC.getObjectByIndex(_sRegisterCondIndex, _sRegisterCondSubIndex) == null) { throw new Exception(); }
                        // Example: an index that parses to 0x6064 with sub-index 0x00 gives
                        // 0x152C024000006064.
                        UInt64 u64OpCode = (UInt64)0x152C024000000000 | (UInt64)(u64SubindexValue) | (UInt64)(u64NumericValue);
                        toReturn = new MacroInstruction("0x2c05", "0x03", u64OpCode.ToString(), "Check if equal to Register Value");
                    }
                    break;
                case EIfFunctionConditionValue.Unequal:
                    if (threshold == EIFFunctionThreshold.Constant)
                    {
                        Int32 u32AuxOpValue = DataConverter.getNumericValue32(_sConstantCond);
                        Int64 i64AuxOpCode = 0x72C024000000000 | (u32AuxOpValue & i64Operator);
                        toReturn = new MacroInstruction("0x2c05", "0x03", i64AuxOpCode.ToString(), "Check if unequal to Constant");
                    }
                    else
                        if (threshold == EIFFunctionThreshold.Register)
                    {
                        UInt64 u64NumericValue = DataConverter.getNumericValueU32(_sRegisterCondIndex);
                        UInt64 u64SubindexValue = ((UInt64)DataConverter.getNumericValueU32(_sRegisterCondSubIndex)) << 16;
                        if (this._myMC.getObjectByIndex(_sRegisterCondIndex, _sRegisterCondSubIndex) == null) { throw new Exception(); }
                        UInt64 u64OpCode = (UInt64)0x162C024000000000 | (UInt64)(u64SubindexValue) | (UInt64)(u64NumericValue);
                        toReturn = new MacroInstruction("0x2c05", "0x03", u64OpCode.ToString(), "Check if unequal to Register Value");
                    }
                    break;
                case EIfFunctionConditionValue.Higher:
                    if (threshold == EIFFunctionThreshold.Constant)
                    {
                        Int32 u32AuxOpValue = DataConverter.getNumericValue32(_sConstantCond);
                        Int64 i64AuxOpCode = 0x52C024000000000 | (u32AuxOpValue & i64Operator);
                        toReturn = new MacroInstruction("0x2c05", "0x03", i64AuxOpCode.ToString(), "Check if higher than Constant");
                    }
                    else
                        if (threshold == EIFFunctionThreshold.Register)
                    {
                        UInt64 u64NumericValue = DataConverter.getNumericValueU32(_sRegisterCondIndex);
                        UInt64 u64SubindexValue = ((UInt64)DataConverter.getNumericValueU32(_sRegisterCondSubIndex)) << 16;
                        if (this._myMC.getObjectByIndex(_sRegisterCondIndex, _sRegisterCondSubIndex) == null) { throw new Exception(); }
                        UInt64 u64OpCode = (UInt64)0x142C024000000000 | (UInt64)(u64SubindexValue) | (UInt64)(u64NumericValue);
                        toReturn = new MacroInstruction("0x2c05", "0x03", u64OpCode.ToString(), "Check if higher than Register Value");
                    }
                    break;
                case EIfFunctionConditionValue.Lower:
                    if (threshold == EIFFunctionThreshold.Constant)
                    {
                        Int32 u32AuxOpValue = DataConverter.getNumericValue32(_sConstantCond);
                        Int64 i64AuxOpCode = 0x42C024000000000 | (u32AuxOpValue & i64Operator);
                        toReturn = new MacroInstruction("0x2c05", "0x03", i64AuxOpCode.ToString(), "Check if lower than Constant");
                    }
                    else
                        if(threshold == EIFFunctionThreshold.Register)
                    {
                        UInt64 u64NumericValue = DataConverter.getNumericValueU32(_sRegisterCondIndex);
                        UInt64 u64SubindexValue = ((UInt64)DataConverter.getNumericValueU32(_sRegisterCondSubIndex)) << 16; ;
                        if (this._myMC.getObjectByIndex(_sRegisterCondIndex, _sRegisterCondSubIndex) == null) { throw new Exception(); }
                        UInt64 u64OpCode = (UInt64)0x132C024000000000 | (UInt64)(u64SubindexValue) | (UInt64)(u64NumericValue);
                        toReturn = new MacroInstruction("0x2c05", "0x03", u64OpCode.ToString(), "Check if lower than Register Value");
                    }
                    break;
                    
            }
            return toReturn;
        }
        #endregion

        /// <summary>
        /// Reassigning each property runs its setter again, which recomputes field visibility
        /// without changing any values.
        /// </summary>
        public void RefreshFieldsVisibility()
        {
            // Condition is reassigned last. Its setter repeats the then and else passes, calls the
            // delegate several times and rebuilds the macro, so this method can throw on an
            // unknown register.
            this.ActionThen = this.ActionThen;
            this.ActionElse = this.ActionElse;
            this.Condition = this.Condition;
        }
        /// <summary>
        /// Changes the shared Display attribute found through TypeDescriptor, so the new label
        /// applies wherever this property's metadata is read, not only to this instance.
        /// </summary>
        private void SetFieldName(String sPropertyName, String sNameValue)
        {
            // Properties are looked up by string, so renaming a property means updating every
            // literal passed here and to SetFieldVisible. An unknown name returns null from the
            // indexer and fails on .Attributes.
            var attributes = TypeDescriptor.GetProperties(this.GetType())[sPropertyName].Attributes;
            DisplayAttribute displayAttribute = (DisplayAttribute)attributes[typeof(DisplayAttribute)];
            // Writes only when the value differs, so a label that is already in place is left
            // untouched.
            if(displayAttribute.Name != sNameValue)
                displayAttribute.Name = sNameValue;

        }
        /// <summary>
        /// Toggles AutoGenerateField on the shared Display attribute. The editor only sees the
        /// change when the delegate triggers a refresh.
        /// </summary>
        private void SetFieldVisible(String sPropertyName, Boolean bVisible)
        {
            // Because the attribute comes from type-level metadata, a field hidden for one
            // IfFunction is hidden in any view that reads this type's metadata afterwards.
            var attributes = TypeDescriptor.GetProperties(this.GetType())[sPropertyName].Attributes;
            DisplayAttribute displayAttribute = (DisplayAttribute)attributes[typeof(DisplayAttribute)];
            if (displayAttribute.AutoGenerateField != bVisible)
                displayAttribute.AutoGenerateField = bVisible;
        }

        /// <summary>
        /// Computes which fields are shown for each condition. Then it reapplies visibility based
        /// on threshold, then-action and else-action, because those depend on whether their parent
        /// fields are visible.
        /// </summary>
        private void SetFieldsVisibilityByCondition(EIfFunctionCondition ifCondition)
        {

            // All flags start false. A condition without a case therefore hides every field listed
            // below except Threshold, whose flag keeps its earlier value.
            bool bShowAnalogFields = false, bShowDigitalFields = false, bShowRegisterIfFields = false, bShowConditionFields = false, bShowDigitalConditionFields = false, bShowMotorConditionFields = false, bShowThenOptions = false, bShowMotorThenActions = false;

            switch (ifCondition)
            {
                case EIfFunctionCondition.ActualPosition:
                case EIfFunctionCondition.ActualVelocity:
                case EIfFunctionCondition.ActualForce:
                    bShowAnalogFields = false;
                    bShowDigitalFields = false;
                    bShowRegisterIfFields = false;
                    bShowConditionFields = true;
                    bShowDigitalConditionFields = false;
                    // _bThresholdVisible is stored as a field because
                    // SetFieldsVisibilityByThreshold reads it later to hide both threshold inputs
                    // when the threshold itself is hidden.
                    _bThresholdVisible = true;
                    bShowMotorConditionFields = false;
                    bShowThenOptions = true;
                    bShowMotorThenActions = false;
                    break;
                case EIfFunctionCondition.AnalogInput:
                    bShowAnalogFields = true;
                    bShowDigitalFields = false;
                    bShowRegisterIfFields = false;
                    bShowConditionFields = true;
                    bShowDigitalConditionFields = false;
                    _bThresholdVisible = true;
                    bShowMotorConditionFields = false;
                    bShowThenOptions = true;
                    bShowMotorThenActions = false;
                    break;
                case EIfFunctionCondition.DigitalInput:
                    bShowAnalogFields = false;
                    bShowDigitalFields = true;
                    bShowRegisterIfFields = false;
                    bShowConditionFields = false;
                    bShowDigitalConditionFields = true;
                    _bThresholdVisible = false;
                    bShowMotorConditionFields = false;
                    bShowThenOptions = true;
                    bShowMotorThenActions = false;
                    break;
                case EIfFunctionCondition.TargetReached:
                case EIfFunctionCondition.SetPointAck:
                    bShowAnalogFields = false;
                    bShowDigitalFields = false;
                    bShowRegisterIfFields = false;
                    bShowConditionFields = false;
                    bShowDigitalConditionFields = false;
                    _bThresholdVisible = false;
                    bShowMotorConditionFields = false;
                    bShowThenOptions = true;
                    bShowMotorThenActions = false;
                    break;
                case EIfFunctionCondition.Register:
                    bShowAnalogFields = false;
                    bShowDigitalFields = false;
                    bShowRegisterIfFields = true;
                    bShowConditionFields = true;
                    bShowDigitalConditionFields = false;
                    _bThresholdVisible = true;
                    bShowMotorConditionFields = false;
                    bShowThenOptions = true;
                    bShowMotorThenActions = false;
                    break;
                case EIfFunctionCondition.MotorStatus:
                    bShowAnalogFields = false;
                    bShowDigitalFields = false;
                    bShowRegisterIfFields = false;
                    bShowConditionFields = false;
                    bShowDigitalConditionFields = false;
                    _bThresholdVisible = false;
                    bShowMotorConditionFields = true;
                    bShowThenOptions = false;
                    bShowMotorThenActions = true;
                    break;
            }

            this.SetFieldVisible("AnalogInput", bShowAnalogFields);
            this.SetFieldVisible("DigitalInput", bShowDigitalFields);
            this.SetFieldVisible("RegisterIfIndex", bShowRegisterIfFields);
            this.SetFieldVisible("RegisterIfSubIndex", bShowRegisterIfFields);
            this.SetFieldVisible("ConditionValue", bShowConditionFields);
            this.SetFieldVisible("ConditionDigitalInput", bShowDigitalConditionFields);
            this.SetFieldVisible("ConditionMotor", bShowMotorConditionFields);
            this.SetFieldVisible("Threshold", _bThresholdVisible);
            this.SetFieldVisible("ActionThen", bShowThenOptions);
            this.SetFieldVisible("ActionMotorThen", bShowMotorThenActions);

            // Reassigning Threshold reruns its visibility logic with the new _bThresholdVisible,
            // and it also fires the delegate.
            this.Threshold = this._threshold;

            // MotorStatus is the only condition that hides the then options; its action comes from
            // ActionMotorThen instead.
            if (bShowThenOptions)
            {
                this.SetFieldsVisibilityByActionThen(_actionThen);
            }
            else
            {
                this.SetFieldVisible("MacroNumberThen", false);
            }

            // The else options are recomputed for every condition, since no case hides the else
            // action.
            this.SetFieldsVisibilityByActionElse(_actionElse);
        }

        private void SetFieldsVisibilityByThreshold(EIFFunctionThreshold value)
        {
            Boolean bShowConstant, bShowRegister;

            bShowConstant = false;
            bShowRegister = false;
           
            // When the threshold is hidden, both the constant and register inputs stay hidden,
            // whatever the threshold value.
            if(_bThresholdVisible)
            {
                // A threshold other than Constant or Register leaves both inputs hidden, even when
                // the threshold is visible.
                switch (value)
                {
                    case EIFFunctionThreshold.Constant:
                        bShowConstant = true;
                        bShowRegister = false;
                        break;
                    case EIFFunctionThreshold.Register:
                        bShowConstant = false;
                        bShowRegister = true;
                        break;
                }
            }

            this.SetFieldVisible("ConstantCondition", bShowConstant);
            this.SetFieldVisible("RegisterConditionIndex", bShowRegister);
            this.SetFieldVisible("RegisterConditionSubIndex", bShowRegister);

            // Stays off while the constructors set initial values, so the delegate is not called
            // on partly built state.
            if (_bDelegateActive)
            {
                this.Delegate();
            }
        }

        private void SetFieldsVisibilityByActionThen(EIfFunctionAction value)
        {
            Boolean bShowMacroNumber, bShowJumpOption;
            bShowMacroNumber = false;
            bShowJumpOption = false;
            
            // MacroReturn and MacroContinue need no extra input, MacroCall and MacroJump need a
            // macro number, and Jump needs a jump type. Any other value hides all of them.
            switch (value)
            {
                case EIfFunctionAction.MacroReturn:
                    bShowMacroNumber = false;
                    bShowJumpOption = false;
                    break;
                case EIfFunctionAction.MacroContinue:
                    bShowMacroNumber = false;
                    bShowJumpOption = false;
                    break;
                case EIfFunctionAction.MacroCall:
                    bShowMacroNumber = true;
                    bShowJumpOption = false;
                    break;
                case EIfFunctionAction.MacroJump:
                    bShowMacroNumber = true;
                    bShowJumpOption = false;
                    break;
                case EIfFunctionAction.Jump:
                    bShowMacroNumber = false;
                    bShowJumpOption = true;
                    break;

            }

            this.SetFieldVisible("MacroNumberThen", bShowMacroNumber);
            this.SetFieldVisible("ThenJumpType", bShowJumpOption);

            if (bShowJumpOption)
            {
                // Reassigning reruns the jump-type visibility so that either the instruction
                // number or the label name is shown.
                this.ThenJumpType = this.ThenJumpType;
            }
            else
            {
                this.SetFieldVisible("ThenInstructionNumber", false);
                this.SetFieldVisible("ThenLabelName", false);
            }

            // When the jump options are shown, the delegate runs twice: once from the ThenJumpType
            // pass and once here.
            if (_bDelegateActive)
            {
                this.Delegate();
            }
        }

        private void SetFieldsVisibilityByActionElse(EIfFunctionAction value)
        {
            Boolean bShowMacroNumber, bShowElseJumpOption;
            bShowMacroNumber = false;
            bShowElseJumpOption = false;

            // Applies the same mapping as the then side to the else fields, with its own jump-type
            // follow-up.
            switch (value)
            {
                case EIfFunctionAction.MacroReturn:
                    bShowMacroNumber = false;
                    bShowElseJumpOption = false;
                    break;
                case EIfFunctionAction.MacroContinue:
                    bShowMacroNumber = false;
                    bShowElseJumpOption = false;
                    break;
                case EIfFunctionAction.MacroCall:
                    bShowMacroNumber = true;
                    bShowElseJumpOption = false;
                    break;
                case EIfFunctionAction.MacroJump:
                    bShowMacroNumber = true;
                    bShowElseJumpOption = false;
                    break;
                case EIfFunctionAction.Jump:
                    bShowMacroNumber = false;
                    bShowElseJumpOption = true;
                    break;
            }

            this.SetFieldVisible("MacroNumberElse", bShowMacroNumber);
            this.SetFieldVisible("ElseJumpType", bShowElseJumpOption);

            if (bShowElseJumpOption)
            {
                this.ElseJumpType = this.ElseJumpType;
            }
            else
            {
                this.SetFieldVisible("ElseInstructionNumber", false);
                this.SetFieldVisible("ElseLabelName", false);
            }

            if (_bDelegateActive)
            {
                this.Delegate();
            }
        }

        private void SetFieldsVisibilityByJumpTypeThen(EIFFunctionJumpType value)
        {
            // Starts false, so a value other than Label or Instruction shows the label-name field.
            Boolean bShowInstruction = false;
            switch (value)
            {
                case EIFFunctionJumpType.Label:
                    bShowInstruction = false;
                    break;
                case EIFFunctionJumpType.Instruction:
                    bShowInstruction = true;
                    break;
            }

            this.SetFieldVisible("ThenInstructionNumber", bShowInstruction);
            // Exactly one of the two target fields is visible after each pass.
            this.SetFieldVisible("ThenLabelName", !bShowInstruction);

            if (_bDelegateActive)
            {
                this.Delegate();
            }
        }

        private void SetFieldsVisibilityByJumpTypeElse(EIFFunctionJumpType value)
        {
            // Same rule as the then side: only Instruction shows ElseInstructionNumber, and every
            // other value shows ElseLabelName.
            Boolean bShowInstruction = false;
            switch (value)
            {
                case EIFFunctionJumpType.Label:
                    bShowInstruction = false;
                    break;
                case EIFFunctionJumpType.Instruction:
                    bShowInstruction = true;
                    break;
            }

            this.SetFieldVisible("ElseInstructionNumber", bShowInstruction);
            this.SetFieldVisible("ElseLabelName", !bShowInstruction);

            if (_bDelegateActive)
            {
                this.Delegate();
            }
        }
    }
}
