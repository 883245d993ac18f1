/*
 * Models a velocity step in a composed macro, and getMacroCode turns its settings into macro
 * instructions. The target velocity comes either from a constant typed by the user or from a
 * controller object given by index and subindex, and a wait mode follows it. Changing
 * TargetVelocityMethod edits the DisplayAttribute metadata of the related properties to switch
 * which input fields are shown, then calls the owner's delegate once. Within this class the
 * MotionController is consulted only to check that a register exists before code is built. The
 * copy constructor clones another VelocityFunction's settings, including its controller.
 */
using MCManager.Models;
using System;
using Telerik.Windows.Controls;
using System.Reflection;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;

namespace MCComposer.Models
{
    public class VelocityFunction : ViewModelBase, IComposerFunction
    {

        private OnChangedValuesDelegate _changedValuesDelegate;
        private bool _bIsActive;
        private ushort _u16Size;
        private string _sComment;
        private ushort _u16Instruction;
        private string _sLabel;
        private EVelocityFunctionTargetVelocity _targetVelocityMethod;
        private string _sTargetVelocity;
        private string _registerVelocityIndex;
        private string _registerVelocitySubIndex;
        private EVelocityFunctionWaitMode _waitMode;
        /// <summary>
        /// When false, SetFieldVisible skips the delegate call;
        /// SetFieldsVisibilityByTargetCondition uses this to turn three visibility changes into a
        /// single notification.
        /// </summary>
        private bool _bDelegateActive;
        /// <summary>
        /// Controller that is queried for register existence; it is exposed read-only as
        /// SelectedController.
        /// </summary>
        private MotionController _myMC;

        #region Constructor

        public VelocityFunction(OnChangedValuesDelegate valuesDelegate, MotionController mc)
        {
            // The delegate must be stored before TargetVelocityMethod is set below, because that
            // setter ends by invoking Delegate(), and invoking an unset delegate throws.
            _changedValuesDelegate = valuesDelegate;
            _myMC = mc;

            this.Active = true;
            this.Label = "";
            this.TargetVelocityMethod = EVelocityFunctionTargetVelocity.Constant;
            this.TargetVelocityConstant = "0";
            // Default variable source, which is used only when TargetVelocityMethod is Variable.
            this.RegisterVelocityIndex = "0x606C";
            this.RegisterVelocitySubIndex = "0x00";
            this.WaitMode = EVelocityFunctionWaitMode.TargetReached;


            // Run once so that Size matches the defaults, which with a constant source is 4; the
            // macro itself is discarded.
            this.getMacroCode();
        }

        public VelocityFunction(IComposerFunction origin_func)
        {
            try
            {
                // The controller is read through SelectedController because that property has no
                // setter; any cast or null failure in this block becomes a generic Exception.
                _myMC = ((VelocityFunction)origin_func).SelectedController;

                Active = ((VelocityFunction)origin_func).Active;
                // Delegate is copied before TargetVelocityMethod because that setter invokes it.
                Delegate = ((VelocityFunction)origin_func).Delegate;
                Size = ((VelocityFunction)origin_func).Size;
                Comment = ((VelocityFunction)origin_func).Comment;
                Label = ((VelocityFunction)origin_func).Label;
                TargetVelocityMethod = ((VelocityFunction)origin_func).TargetVelocityMethod;
                TargetVelocityConstant = ((VelocityFunction)origin_func).TargetVelocityConstant;
                RegisterVelocityIndex = ((VelocityFunction)origin_func).RegisterVelocityIndex;
                RegisterVelocitySubIndex = ((VelocityFunction)origin_func).RegisterVelocitySubIndex;
                WaitMode = ((VelocityFunction)origin_func).WaitMode;
               
            }
            catch (Exception)
            {
                throw new Exception("Unable to create function by copy");
            }
        }

        #endregion Constructor

        #region FunctionProperties

        [Display(AutoGenerateField = false)]
        public MotionController SelectedController
        {
            get { return _myMC; }
        }

        [Display(AutoGenerateField = false)]
        public bool Active
        {
            get { return _bIsActive; }
            set { _bIsActive = value; OnPropertyChanged("Active"); }
        }

        [Display(AutoGenerateField = false)]
        public OnChangedValuesDelegate Delegate
        {
            get { return _changedValuesDelegate; }
            set { _changedValuesDelegate = value; OnPropertyChanged("Delegate"); }
        }

        [Display(AutoGenerateField = false)]
        public string Name { get { return "Velocity Function"; } }

        [Display(AutoGenerateField = false)]
        public string Description
        {
            get { return GetDescription(); }
        }

        [Display(AutoGenerateField = false)]
        public EFunctionType Type
        {
            get { return EFunctionType.Velocity; }
        }


        [Display(AutoGenerateField = false)]
        public string TypeString
        {
            get
            {
                var enumType = Type;
                var fieldName = enumType.ToString();
                var field = enumType.GetType().GetField(enumType.ToString());
                var attributes = (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attributes.Length > 0)
                {
                    fieldName = attributes[0].Description;
                }
                return fieldName;

            }
        }

        [Display(AutoGenerateField = false)]
        public ushort Instruction
        {
            get { return _u16Instruction; }
            set { _u16Instruction = value; OnPropertyChanged("Instruction"); }
        }

        [Display(AutoGenerateField = false)]
        public string Label
        {
            get { return _sLabel; }
            set { _sLabel = value; OnPropertyChanged("Label"); }
        }

        [Display(AutoGenerateField = false)]
        public ushort Size
        {
            get { return _u16Size; }
            set { _u16Size = value; OnPropertyChanged("Size"); }
        }

        [Display(AutoGenerateField = false)]
        public string Comment
        {
            get { return _sComment; }
            set { _sComment = value; OnPropertyChanged("Comment"); }
        }

        /// <summary>
        /// Only properties with a Display Name are offered for editing, in the sequence set by
        /// their Order values.
        /// </summary>
        [Display(Name = "Target Velocity", Order = 1)]
        public EVelocityFunctionTargetVelocity TargetVelocityMethod
        {
            get { return _targetVelocityMethod; }
            set
            {
                _targetVelocityMethod = value;

                // Visibility is updated, and the owner's delegate called, before the property
                // notifications go out.
                this.SetFieldsVisibilityByTargetCondition(value);

                OnPropertyChanged("TargetVelocityMethod");
                OnPropertyChanged("Description");
            }
        }

        [Display(Name = "Target Velocity Value (c/s)", Order = 2)]
        public string TargetVelocityConstant
        {
            get { return _sTargetVelocity; }
            set
            {
                _sTargetVelocity = value;

                OnPropertyChanged("TargetVelocityConstant");
                // Description shows the constant, so it is refreshed as well.
                OnPropertyChanged("Description");
            }
        }

        [Display(Name = "Variable Index", Order = 3)]
        public string RegisterVelocityIndex
        {
            get { return _registerVelocityIndex; }
            set { _registerVelocityIndex = value; OnPropertyChanged("RegisterVelocityIndex"); }
        }

        [Display(Name = "Variable SubIndex", Order = 4)]
        public string RegisterVelocitySubIndex
        {
            get { return _registerVelocitySubIndex; }
            set { _registerVelocitySubIndex = value; OnPropertyChanged("RegisterVelocitySubIndex"); }
        }

        [Display(Name = "Wait Mode", Order = 7)]
        public EVelocityFunctionWaitMode WaitMode
        {
            get { return _waitMode; }
            set { _waitMode = value; OnPropertyChanged("WaitMode"); }
        }

        #endregion

        #region Methods

        public EmclMacro getMacroCode()
        {
            var macro = new EmclMacro();

            // Size is rebuilt from zero on each call and counts every instruction except the
            // leading comment line.
            this.Size = 0;

            macro.Instructions.Add(new MacroInstruction("", "", "", this._sComment));

            if (this._targetVelocityMethod == EVelocityFunctionTargetVelocity.Constant)
            {
                Int32 holdValue = DataConverter.getNumericValue32(_sTargetVelocity);
                // Masking with 0xFFFFFFFF keeps only the low 32 bits, so a negative value cannot
                // sign-extend into the fixed upper part. For example, holdValue = -1 gives
                // 0x0060FF40FFFFFFFF, and 1000 gives 0x0060FF40000003E8.
                Int64 convertedValue = ((Int64)0x0060FF4000000000 | ((Int64)holdValue & 0xFFFFFFFF));

                macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", convertedValue.ToString(), "Set Target Velocity"));
                this.Size += 1;
            }
            else
            {
                ulong hexValue;

                ulong high = DataConverter.getNumericValueU32(this._registerVelocityIndex);
                ulong low = DataConverter.getNumericValueU32(this._registerVelocitySubIndex);

                /* check if the register exists, if not it throws an error */
                if (_myMC.getObjectByIndex(this._registerVelocityIndex, this._registerVelocitySubIndex) == null) throw new Exception();

                // This is reached only if the controller found an object at this index and
                // subindex; otherwise a bare Exception stops generation. The subindex is shifted
                // 16 bits left and OR'd with the index into the fixed upper pattern. For example,
                // an index parsed as 0x606C and a subindex parsed as 0x00 give 0x162C01400000606C.
                low = DataConverter.getNumericValueU64(this._registerVelocitySubIndex) << 16;
                high = DataConverter.getNumericValueU64(this._registerVelocityIndex);

                hexValue = (0x162C014000000000 | low | high);

                macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", hexValue.ToString(), "Write register to Acc"));
                // Per their instruction texts, the register value passes through the accumulator
                // before reaching the target velocity, so this path adds two instructions.
                macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x152C0140000060FF", "Write Acc to Target Velocity"));
                this.Size += 2;
            }

            macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x602C004000000003", "Call to Velocity Function"));

            // Any wait mode other than TargetReached takes the no-wait parameter.
            if (this._waitMode == EVelocityFunctionWaitMode.TargetReached)
            {
                macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x622C004000000000", "Velocity Parameter = Mode Wait Reached"));
            }
            else
            {
                macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x622C004000000001", "Velocity Parameter = Mode None Wait"));
            }

            macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x12C04400000003D", "Call to BIOS"));
            // The call, the wait parameter and the BIOS call add 3, so Size ends at 4 for a
            // constant source and at 5 for a register source.
            this.Size += 3;

            return macro;
        }

        public void RefreshFieldsVisibility()
        {
            // Assigning the property to itself re-runs the setter, which replays the visibility
            // update, the delegate call and the change notifications for the current value.
            TargetVelocityMethod = TargetVelocityMethod;
        }

        #endregion

        private string GetDescription()
        {
            // Enum values other than Constant and Variable fall through and give an empty
            // description. Otherwise the result looks like "Target Velocity: 0" or "Target
            // Velocity:0x606C-0x00".
            string description = "";

            if (this.TargetVelocityMethod == EVelocityFunctionTargetVelocity.Constant)
            {
                description = "Target Velocity: " + this.TargetVelocityConstant;
            }
            else if (this.TargetVelocityMethod == EVelocityFunctionTargetVelocity.Variable)
            {
                description = "Target Velocity:" + this.RegisterVelocityIndex + "-" + this.RegisterVelocitySubIndex;
            }


            return description;
        }

        private void SetFieldVisible(string sPropertyName, bool bVisible)
        {
            // The DisplayAttribute is looked up through the type's metadata rather than this
            // instance, and its AutoGenerateField is changed in place. sPropertyName must match a
            // property of this class; otherwise the indexer returns null and the next line throws.
            PropertyDescriptor descriptor = TypeDescriptor.GetProperties(GetType())[sPropertyName];
            DisplayAttribute attribute = (DisplayAttribute)descriptor.Attributes[typeof(DisplayAttribute)];
            attribute.AutoGenerateField = bVisible;
            // The call is skipped while _bDelegateActive is false, so a batch of changes triggers
            // only one delegate call.
            if (_bDelegateActive)
                Delegate();
        }

        private void SetFieldsVisibilityByTargetCondition(EVelocityFunctionTargetVelocity targetCondition)
        {
            bool bVisibleConstant = false;
            bool bVisibleVariable = false;
            // Values other than Constant and Variable leave both flags false, which hides all
            // three input fields.
            switch (targetCondition)
            {
                case EVelocityFunctionTargetVelocity.Constant:
                    bVisibleConstant = true;
                    bVisibleVariable = false;
                    break;

                case EVelocityFunctionTargetVelocity.Variable:
                    bVisibleConstant = false;
                    bVisibleVariable = true;
                    break;

            }

            // The first two changes are silent. Re-enabling the flag before the last one means
            // that call alone notifies the owner, after all three attributes are set.
            _bDelegateActive = false;

            
            this.SetFieldVisible("TargetVelocityConstant", bVisibleConstant);
            this.SetFieldVisible("RegisterVelocityIndex", bVisibleVariable);

            _bDelegateActive = true;


            this.SetFieldVisible("RegisterVelocitySubIndex", bVisibleVariable);
        }
    }
}
