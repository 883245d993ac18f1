/*
 * Models one position step of a composed motion program as a bindable view model: absolute or
 * relative motion, a constant or register-sourced target, setpoint handling and wait behavior, all
 * turned into an EmclMacro instruction list by getMacroCode. Every setter raises a change
 * notification, and setters of values shown in the summary text also notify Description. Changing
 * the target source rewrites the DisplayAttribute visibility of the constant and register fields,
 * then fires the OnChangedValuesDelegate once, so the delegate must be assigned before that
 * property is set. getMacroCode rebuilds the list from the current fields and resets Size to the
 * count of non-comment instructions.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Chart;
using MCManager.Models;

namespace MCComposer.Models
{
    public class PositionFunction : Telerik.Windows.Controls.ViewModelBase, IComposerFunction
    {
        #region Attributes
        /// <summary>
        /// Callback run by SetFieldVisible once the target fields' visibility has been updated;
        /// invoking it while null throws.
        /// </summary>
        OnChangedValuesDelegate _changedValuesDelegate;
        private bool _bIsActive;
        private ushort _u16Size;
        private string _sComment;
        private ushort _u16Instruction;

        private string _sLabel;
        private EPositionFunctionMethod _mode;
        private EPositionFunctionTargetPositon _targetPositionMethod;
        private string _targetPosition;
        private string _registerPositionIndex;
        private string _registerPositionSubIndex;
        private EPositionFunctionSetPointMode _setpointMode;
        private EPositionFunctionWaitMode _waitMode;
        /// <summary>
        /// Gates the callback in SetFieldVisible; it starts false and is held false for the first
        /// two visibility updates, so the callback runs once per target-source change.
        /// </summary>
        private bool _bDelegateActive;

        /// <summary>
        /// Controller that register sources are checked against during code generation.
        /// </summary>
        private MotionController _myMC;
        #endregion

        #region Constructors
        /// <summary>
        /// Defaults give an absolute move to the constant target "0", with immediate setpoint and
        /// waiting for the target. The register fields are prefilled so switching to Variable
        /// already has values. valuesDelegate is stored first because assigning TargetPositonMethod
        /// invokes it. The closing getMacroCode call only initializes Size; its macro is discarded.
        /// </summary>
        public PositionFunction(OnChangedValuesDelegate valuesDelegate, MotionController mc)
        {
            _changedValuesDelegate = valuesDelegate;
            _myMC = mc;

            Active = true;
            Label = "";
            Mode = EPositionFunctionMethod.Absolute;
            TargetPositonMethod = EPositionFunctionTargetPositon.Constant;
            TargetPositionConstant = "0";
            RegisterPositionIndex = "0x6064";
            RegisterPositionSubIndex = "0x00";
            SetpointMode = EPositionFunctionSetPointMode.Immediate;
            WaitMode = EPositionFunctionWaitMode.TargetReached;
            getMacroCode();
        }

        /// <summary>
        /// Copies every editable setting from another PositionFunction. Delegate is copied before
        /// TargetPositonMethod because that setter invokes it. Size is copied, not recomputed. Any
        /// failure, including origin_func being another IComposerFunction type, comes back as a
        /// plain Exception with a fixed message and no inner exception.
        /// </summary>
        public PositionFunction(IComposerFunction origin_func)
        {
            try
            {
                _myMC = ((PositionFunction)origin_func).SelectedController;
                Active = ((PositionFunction)origin_func).Active;
                Delegate = ((PositionFunction)origin_func).Delegate;

                Size = ((PositionFunction)origin_func).Size;
                Comment = ((PositionFunction)origin_func).Comment;
                Label = ((PositionFunction)origin_func).Label;
                Mode = ((PositionFunction)origin_func).Mode;
                TargetPositonMethod = ((PositionFunction)origin_func).TargetPositonMethod;
                TargetPositionConstant = ((PositionFunction)origin_func).TargetPositionConstant;
                RegisterPositionIndex = ((PositionFunction)origin_func).RegisterPositionIndex;
                RegisterPositionSubIndex = ((PositionFunction)origin_func).RegisterPositionSubIndex;
                SetpointMode = ((PositionFunction)origin_func).SetpointMode;
                WaitMode = ((PositionFunction)origin_func).WaitMode;
            }
            catch (Exception)
            {
                throw new Exception("Unable to create function by copy");
            }
        }
        #endregion
        #region Properties
        [Display(AutoGenerateField = false)]
        public MotionController SelectedController
        {
            get { return _myMC; }
        }

        [Display(AutoGenerateField = false)]
        public bool Active
        {
            set 
            { 
                _bIsActive = value;
                OnPropertyChanged("Active");
            }
            get
            {
                return _bIsActive;
            }
        }

        [Display(AutoGenerateField = false)]
        public OnChangedValuesDelegate Delegate
        {
            set
            {
                _changedValuesDelegate = value;
                OnPropertyChanged("Delegate");
            }
            get
            {
                return _changedValuesDelegate;
            }
        }

        [Display(AutoGenerateField = false)]
        public string Name
        {
            get
            {
                return "Position Function";
            }
        }

        /// <summary>
        /// Built on every read by GetDescription; setters of the fields it uses raise a Description
        /// notification so bindings read it again.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public string Description
        {
            
            get
            {
                return GetDescription();
            }
        }

        [Display(AutoGenerateField = false)]
        public EFunctionType Type
        {
            get
            {
                return EFunctionType.Position;
            }
        }

        [Display(AutoGenerateField = false)]
        public string TypeString
        {
            get
            {
                string helper = Type.ToString();
                // Reads the DescriptionAttribute on the enum member named by Type; if there is
                // none, helper keeps the plain member name.
                DescriptionAttribute[] attributes = (DescriptionAttribute[])Type.GetType().GetField(Type.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attributes.Length > 0)
                    helper = attributes[0].Description;
                return helper;
            }
        }

        [Display(AutoGenerateField = false)]
        public UInt16 Instruction
        {
            get
            {
                return _u16Instruction;
            }
            set
            {
                _u16Instruction = value;
                OnPropertyChanged("Instruction");
            }
        }

        [Display(AutoGenerateField = false)]
        public string Label
        {
            get
            {
                return _sLabel;
            }
            set
            {
                _sLabel = value;
                OnPropertyChanged("Label");
            }
        }

        [Display(AutoGenerateField = false)]
        public UInt16 Size
        {
            get
            {
                return _u16Size;
            }
            set
            {
                _u16Size = value;
                OnPropertyChanged("Size");
            }
        }

        [Display(AutoGenerateField = false)]
        public string Comment
        {
            get
            {
                return _sComment;
            }
            set
            {
                _sComment = value;
                OnPropertyChanged("Comment");
            }
        }

        [Display(Name = "Mode", Order = 1)]
        public EPositionFunctionMethod Mode
        {
            get
            {
                return _mode;
            }
            set
            {
                _mode = value;
                OnPropertyChanged("Mode");
                OnPropertyChanged("Description");
            }
        }

        [Display(Name = "Target Position", Order = 2)]
        public EPositionFunctionTargetPositon TargetPositonMethod
        {
            get
            {
                return _targetPositionMethod;
            }

            set
            {
                _targetPositionMethod = value;
                // Visibility is rewritten before the notifications, so listeners already see the
                // new field set when they react.
                SetFieldsVisibilityByTargetCondition(value);
                OnPropertyChanged("TargetPositonMethod");
                OnPropertyChanged("Description");
            }
        }

        /// <summary>
        /// Parsed by DataConverter.getNumericValue32 in getMacroCode, so it must be text that
        /// converter accepts as a signed 32-bit value.
        /// </summary>
        [Display(Name = "Target Position Value (c)", Order = 3)]
        public String TargetPositionConstant
        {
            get
            {
                return _targetPosition;
            }
            set
            {
                _targetPosition = value;
                OnPropertyChanged("TargetPositionConstant");
                OnPropertyChanged("Description");
            }
        }

        /// <summary>
        /// Parsed as an unsigned number and packed into the low 16 bits of the register-read
        /// instruction; it must also name an object the controller knows.
        /// </summary>
        [Display(Name = "Variable Index", Order = 4)]
        public String RegisterPositionIndex
        {
            get
            {
                return _registerPositionIndex;
            }
            set
            {
                _registerPositionIndex = value;
                OnPropertyChanged("RegisterPositionIndex");
                OnPropertyChanged("Description");
            }
        }

        [Display(Name = "Variable SubIndex", Order = 5)]
        public String RegisterPositionSubIndex
        {
            get
            {
                return _registerPositionSubIndex;
            }
            set
            {
                _registerPositionSubIndex = value;
                OnPropertyChanged("RegisterPositionSubIndex");
                OnPropertyChanged("Description");
            }
        }

        [Display(Name = "Setpoint Mode", Order = 9)]
        public EPositionFunctionSetPointMode SetpointMode
        {
            get
            {
                return _setpointMode;
            }
            set
            {
                _setpointMode = value;
                OnPropertyChanged("SetpointMode");
            }
        }

        [Display(Name = "Wait Mode", Order = 10)]
        public EPositionFunctionWaitMode WaitMode
        {
            get
            {
                return _waitMode;
            }
            set
            {
                _waitMode = value;
                OnPropertyChanged("WaitMode");
            }
        }
        #endregion
        #region Emcl Macro functions
        /// <summary>
        /// Builds a fresh macro on each call. It starts with a comment-only instruction, then one
        /// or two target instructions, then the call, the wait, setpoint and mode parameters, and
        /// finally the BIOS call.
        /// </summary>
        public EmclMacro getMacroCode()
        {
            EmclMacro macro = new EmclMacro();
            Int32 val32;
            Int64 val64;
            // Reset so Size counts only this call's operations: 1 or 2 for the target plus 5 at
            // the end, so 6 for a constant target and 7 for a register target.
            Size = 0;
            //ADD instruction

            //SET INSTRUCTION COMMENT
            macro.Instructions.Add(new MacroInstruction("", "", "", _sComment));

            // Constant source: a single instruction carries the target value inline.
            if (_targetPositionMethod == EPositionFunctionTargetPositon.Constant)
            {
                val32 = DataConverter.getNumericValue32(_targetPosition);
                // The fixed prefix fills the upper 32 bits and the value the lower 32. The mask
                // drops the sign extension val32 gets when widened, so "-5" gives a low half of
                // 0xFFFFFFFB and leaves the prefix intact.
                val64 = (0x607A40L << 32) | (val32 & 0xFFFFFFFFL);
                // The packed value is handed over as a decimal string.
                macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", val64.ToString(), "Set Target Position"));
                Size += 1;
            }
            else
            {
                UInt64 input_src_uBits;
                //Write register to Acc
                UInt64 src_1 = DataConverter.getNumericValueU32(_registerPositionIndex);

                UInt64 src_2 = DataConverter.getNumericValueU32(_registerPositionSubIndex);

                // The register source must exist on the selected controller; an unknown
                // index/subindex pair ends generation with an exception that has no message.
                MCObject obj = _myMC.getObjectByIndex(_registerPositionIndex, _registerPositionSubIndex);
                if (obj == null) throw new Exception();

                // The subindex goes into bits 16-31 and the index into bits 0-15, under the fixed
                // prefix. With the defaults 0x6064 and 0x00 the low half is 0x00006064; a value
                // wider than 16 bits would run into the neighboring field.
                src_2 = DataConverter.getNumericValueU64(_registerPositionSubIndex) << 16;
                src_1 = DataConverter.getNumericValueU64(_registerPositionIndex);
                input_src_uBits = ((ulong)0x162C0140 << 32) | src_2 | src_1;
                macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", input_src_uBits.ToString(), "Write register to Acc"));

                //RVC 160 = 0x00A0 || ACC 44 0X002C
                //RVC == ROTATION COUNTER || ACC = Acumulator
                macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x152C01400000607A", "Write Acc to Target Position"));
                // Two operations here: load the register, then store it into the target.
                Size += 2;
            }

            //add instruction to call the position function
            macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x602C004000000004", "Call to Position Function"));

            // Any wait mode other than TargetReached emits the no-wait parameter.
            if (_waitMode == EPositionFunctionWaitMode.TargetReached)
                macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x622C004000000000", "Position Parameter = Mode Wait Reached"));
            else
                macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x622C004000000001", "Position Parameter = Mode None Wait"));

            // Any setpoint mode other than Immediate emits the queue parameter.
            if (_setpointMode == EPositionFunctionSetPointMode.Immediate)
                macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x632C004000000001", "Position Parameter = Change inmmediately"));
            else
                macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x632C004000000000", "Position Parameter = Queue"));

            // Any mode other than Absolute emits the relative parameter.
            if (_mode == EPositionFunctionMethod.Absolute)
                macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x642C004000000000", "Position Parameter = Mode Absolute"));
            else
                macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x642C004000000001", "Position Parameter = Mode Relative"));

            //Aditional instruction to execute the function
            macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x12C04400000003D", "Call to BIOS"));
            // Five operations follow the target step: the call, three parameters and the BIOS
            // call.
            Size += 5;

            return macro;
        }
        #endregion

        /// <summary>
        /// Reassigning the property reruns its setter. Visibility lives on attributes looked up by
        /// type rather than by instance, so this reapplies this instance's choice after another
        /// instance changed it, and fires the delegate.
        /// </summary>
        public void RefreshFieldsVisibility()
        {
            this.TargetPositonMethod = this.TargetPositonMethod;
        }

        //Create a description for the block
        private string GetDescription()
        {
            // Stays empty when the target method is neither Constant nor Variable.
            string line = "";
            if (TargetPositonMethod == EPositionFunctionTargetPositon.Constant)
                line = "Mode: " + Mode.ToString() + "; Target Position: " + TargetPositionConstant;
            else if (TargetPositonMethod == EPositionFunctionTargetPositon.Variable)
                line = "Mode: " + Mode.ToString() + "; Target Position: " + RegisterPositionIndex + "-"  + RegisterPositionSubIndex;
            return line;
        }

        //Modifia la propiedad ReadOnly de un campo
        private void SetFieldReadOnly(string sPropertyName, bool bReadOnly)
        {
            var descriptor = TypeDescriptor.GetProperties(this.GetType())[sPropertyName].Attributes[typeof(ReadOnlyAttribute)] as ReadOnlyAttribute;
            descriptor.GetType().GetField("isReadOnly", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(descriptor, bReadOnly);
            if (_bDelegateActive)
                Delegate();
        }

        //Modify visibility field
        private void SetFieldVisible(string sPropertyName, bool bVisible)
        {
            // The attribute comes from the type's property descriptors, so the change is not tied
            // to this instance.
            var displayAttribute = TypeDescriptor.GetProperties(this.GetType())[sPropertyName].Attributes[typeof(DisplayAttribute)] as DisplayAttribute;
            displayAttribute.AutoGenerateField = bVisible;
            if (_bDelegateActive)
                Delegate();
        }

        #region Fields configuration functions
        //Establece los campos visibles y no visibles dependiendo de la condición de la función
        private void SetFieldsVisibilityByTargetCondition(EPositionFunctionTargetPositon targetCondition)
        {
            // Both flags start false, so an unrecognized target method hides all three fields.
            bool tc = false;
            bool vv = false;
            switch (targetCondition)
            {
                case EPositionFunctionTargetPositon.Constant:
                    tc = true;
                    vv = false;
                    break;

                case EPositionFunctionTargetPositon.Variable:
                    tc = false;
                    vv = true;
                    break;
            }
            // The callback is suppressed for the first two changes and enabled before the last, so
            // Delegate runs once, after all three fields are set, and the flag stays true
            // afterwards.
            _bDelegateActive = false;
            SetFieldVisible("TargetPositionConstant", tc);
            SetFieldVisible("RegisterPositionIndex", vv);
            _bDelegateActive = true;
            SetFieldVisible("RegisterPositionSubIndex", vv);
        }
        #endregion
    }
}
