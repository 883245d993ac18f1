/*
 * Models a force profile step, with torque instructions, as a bindable view model: a constant or
 * register-sourced target, a profile slope and a wait mode, emitted as an EmclMacro instruction
 * list by getMacroCode. Setters raise change notifications. Changing the target source rewrites
 * the DisplayAttribute visibility of the constant and register fields, then fires the
 * OnChangedValuesDelegate once. Construction needs a controller, because the starting slope is
 * read from one of its objects and register sources are checked against it during generation.
 * getMacroCode rebuilds the list and resets Size each time it runs.
 */
using MCManager.Models;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Chart;

namespace MCComposer.Models
{
    public class ProfileForceFuncion : Telerik.Windows.Controls.ViewModelBase, IComposerFunction
    {
        #region Attributes
        /// <summary>
        /// Callback run by SetFieldVisible after the target fields' visibility changes; invoking it
        /// while null throws.
        /// </summary>
        OnChangedValuesDelegate _changedValuesDelegate;
        private bool _bIsActive;
        private UInt16 _u16Size;
        private string _sComment;
        private UInt16 _u16Instruction;

        private string _sLabel;
        private EForceFunctionTargetForce _targetForceMethod;
        private String _sTargetForce;
        private String _registerForceIndex;
        private String _registerForceSubIndex;
        private String _sProfileSlope;
        private EForceFunctionWaitMode _waitMode;
        /// <summary>
        /// Gates that callback so it fires once per target-source change instead of once per field.
        /// </summary>
        private bool _bDelegateActive;

        private MotionController _myMC;
        #endregion

        #region Constructors
        /// <summary>
        /// Defaults are the constant target "0", the register pair 0x606C/0x00 and waiting for the
        /// target.
        /// </summary>
        public ProfileForceFuncion(OnChangedValuesDelegate valuesDelegate, MotionController mc)
        {
            _changedValuesDelegate = valuesDelegate;
            _myMC = mc;

            Active = true;
            Label = "";
            // This setter invokes valuesDelegate through the visibility update, so the delegate
            // must already be stored.
            TargetForceMethod = EForceFunctionTargetForce.Constant;
            TargetForceConstant = "0";
            RegisterForceIndex = "0x606C";
            RegisterForceSubIndex = "0x00";

            // The starting slope is the Value of the controller object at 0x6087/0x00, parsed as
            // unsigned 32-bit and stored as decimal text; a null mc or a missing object throws
            // here.
            ProfileSlope = DataConverter.getNumericValueU32(_myMC.getObjectByIndex("0x6087","0x00").Value).ToString();
            WaitMode = EForceFunctionWaitMode.TargetReached;
            // Run only to set Size; the returned macro is dropped.
            getMacroCode();
            // Already true after the target-method setter ran; this keeps it true for later
            // visibility changes.
            _bDelegateActive = true;
        }

        /// <summary>
        /// Copies all editable settings from another ProfileForceFuncion, sharing its controller
        /// and callback. Size is copied, not recomputed. Any failure, including a source of another
        /// type, is rethrown as a plain Exception with a fixed message.
        /// </summary>
        public ProfileForceFuncion(IComposerFunction origin_func)
        {
            try
            {
                _myMC = ((ProfileForceFuncion)origin_func).SelectedController;
                Active = ((ProfileForceFuncion)origin_func).Active;
                // Assigned before TargetForceMethod, whose setter invokes it.
                Delegate = ((ProfileForceFuncion)origin_func).Delegate;

                Size = ((ProfileForceFuncion)origin_func).Size;
                Comment = ((ProfileForceFuncion)origin_func).Comment;
                Label = ((ProfileForceFuncion)origin_func).Label;
                TargetForceMethod = ((ProfileForceFuncion)origin_func).TargetForceMethod;
                TargetForceConstant = ((ProfileForceFuncion)origin_func).TargetForceConstant;
                RegisterForceIndex = ((ProfileForceFuncion)origin_func).RegisterForceIndex;
                RegisterForceSubIndex = ((ProfileForceFuncion)origin_func).RegisterForceSubIndex;
                ProfileSlope = ((ProfileForceFuncion)origin_func).ProfileSlope;
                WaitMode = ((ProfileForceFuncion)origin_func).WaitMode;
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
                return "Force Function";
            }
        }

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
                return EFunctionType.ProfileForce;
            }
        }

        [Display(AutoGenerateField = false)]
        public string TypeString
        {
            get
            {
                string helper = Type.ToString();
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

        [Display(Name = "Target Force", Order = 1)]
        public EForceFunctionTargetForce TargetForceMethod
        {
            get
            {
                return _targetForceMethod;
            }

            set
            {
                _targetForceMethod = value;
                // Hides or shows the constant and register fields before notifying, so listeners
                // see the new layout.
                SetFieldsVisibilityByTargetCondition(value);
                OnPropertyChanged("TargetForceMethod");
                OnPropertyChanged("Description");
            }
        }

        /// <summary>
        /// Parsed as a signed 32-bit value when code is generated.
        /// </summary>
        [Display(Name = "Target Force Value (‰r)", Order = 2)]
        public String TargetForceConstant
        {
            get
            {
                return _sTargetForce;
            }
            set
            {
                _sTargetForce = value;
                OnPropertyChanged("TargetForceConstant");
                OnPropertyChanged("Description");
            }
        }

        [Display(Name = "Variable Index", Order = 3)]
        public String RegisterForceIndex
        {
            get
            {
                return _registerForceIndex;
            }
            set
            {
                _registerForceIndex = value;
                OnPropertyChanged("RegisterForceIndex");
            }
        }

        [Display(Name = "Variable SubIndex", Order = 4)]
        public String RegisterForceSubIndex
        {
            get
            {
                return _registerForceSubIndex;
            }
            set
            {
                _registerForceSubIndex = value;
                OnPropertyChanged("RegisterForceSubIndex");
            }
        }

        /// <summary>
        /// Holds decimal text read from the controller and is parsed again as signed 32-bit in
        /// getMacroCode.
        /// </summary>
        [Display(Name = "Profile Slope (‰r/s)", Order = 5)]
        public String ProfileSlope
        {
            get
            {
                return _sProfileSlope;
            }
            set
            {
                _sProfileSlope = value;
                OnPropertyChanged("ProfileSlope");
                OnPropertyChanged("Description");
            }
        }

        [Display(Name = "Wait Mode", Order = 6)]
        public EForceFunctionWaitMode WaitMode
        {
            get
            {
                return _waitMode;
            }
            set
            {
                _waitMode = value;
                OnPropertyChanged("WaitMode");
                OnPropertyChanged("Description");
            }
        }
        #endregion
        #region Emcl Macro functions
        /// <summary>
        /// Emits a comment-only instruction, the target step, the slope, the torque call, the wait
        /// parameter and the BIOS call, in that order.
        /// </summary>
        public EmclMacro getMacroCode()
        {
            EmclMacro macro = new EmclMacro();
            Int32 val32;
            Int64 val64;
            // Recomputed from zero: 1 or 2 target operations plus 4 later ones gives 5 for a
            // constant target and 6 for a register target.
            Size = 0;
            //ADD instruction

            //SET INSTRUCTION COMMENT
            macro.Instructions.Add(new MacroInstruction("", "", "", _sComment));

            if (_targetForceMethod == EForceFunctionTargetForce.Constant)
            {
                val32 = DataConverter.getNumericValue32(_sTargetForce);
                // The prefix fills the upper 32 bits. The mask keeps a negative target from
                // spreading sign bits into it, so "-1" yields a low half of 0xFFFFFFFF.
                val64 = (0x607120L << 32) | (val32 & 0xFFFFFFFFL);
                macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", val64.ToString(), "Set Target Torque"));
                Size += 1;
            }
            else
            {
                UInt64 input_src_uBits;
                //Write register to Acc
                UInt64 src_1 = DataConverter.getNumericValueU32(_registerForceIndex);

                UInt64 src_2 = DataConverter.getNumericValueU32(_registerForceSubIndex);

                // An index/subindex pair unknown to the controller stops generation with a
                // message-less exception.
                MCObject obj = _myMC.getObjectByIndex(_registerForceIndex, _registerForceSubIndex);
                if (obj == null) throw new Exception();

                // The subindex goes into bits 16-31 and the index into bits 0-15; the defaults
                // 0x606C and 0x00 give a low half of 0x0000606C.
                src_2 = DataConverter.getNumericValueU64(_registerForceSubIndex) << 16;
                src_1 = DataConverter.getNumericValueU64(_registerForceIndex);
                input_src_uBits = ((ulong)0x162C0140 << 32) | src_2 | src_1;
                macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", input_src_uBits.ToString(), "Write register to Acc"));

                //RVC 160
                //OR
                //ACC 44
                macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x152C014000006071", "Write Acc to Target Torque"));
                Size += 2;
            }

            //add instruction to modify slope
            val32 = DataConverter.getNumericValue32(_sProfileSlope);
            // The slope is packed the same way as a constant target, so "100" gives a low half of
            // 0x00000064.
            val64 = (0x608740L << 32) | (val32 & 0xFFFFFFFFL);
            macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", val64.ToString(), "Set Torque Slope"));

            //add instruction to modify the torque
            macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x602C004000000002", "Call to Torque Function"));

            // Any wait mode other than TargetReached emits the no-wait parameter.
            if (_waitMode == EForceFunctionWaitMode.TargetReached)
                macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x622C004000000000", "Torque Parameter = Mode Wait Reached"));
            else
                macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x622C004000000001", "Torque Parameter = Mode None Wait"));

            macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x12C04400000003D", "Call to BIOS"));
            // Counts the slope, call, wait parameter and BIOS call.
            Size += 4;

            return macro;
        }
        #endregion

        /// <summary>
        /// Self-assignment reruns the setter, reapplying this instance's field visibility to the
        /// type-level attributes and firing the delegate.
        /// </summary>
        public void RefreshFieldsVisibility()
        {
            this.TargetForceMethod = this.TargetForceMethod;
        }

        //Create a description for the block
        private string GetDescription()
        {
            // Empty when the target method is neither Constant nor Variable.
            string line = "";
            if (TargetForceMethod == EForceFunctionTargetForce.Constant)
                line = "Target Force: " + TargetForceConstant.ToString();
            else if (TargetForceMethod == EForceFunctionTargetForce.Variable)
                line = "Target Force: " + RegisterForceIndex + "-" + RegisterForceSubIndex;
            return line;
        }

        //Modify visibility field
        private void SetFieldVisible(string sPropertyName, bool bVisible)
        {
            // The attribute is found through the type's property descriptors, so the new
            // visibility applies per type rather than per instance.
            var displayAttribute = TypeDescriptor.GetProperties(this.GetType())[sPropertyName].Attributes[typeof(DisplayAttribute)] as DisplayAttribute;
            displayAttribute.AutoGenerateField = bVisible;
            if (_bDelegateActive)
                Delegate();
        }

        #region Fields configuration functions
        //Establece los campos visibles y no visibles dependiendo de la condición de la función
        private void SetFieldsVisibilityByTargetCondition(EForceFunctionTargetForce targetCondition)
        {
            // An unrecognized target method leaves both flags false and hides all three fields.
            bool tc = false;
            bool vv = false;
            switch (targetCondition)
            {
                case EForceFunctionTargetForce.Constant:
                    tc = true;
                    vv = false;
                    break;

                case EForceFunctionTargetForce.Variable:
                    tc = false;
                    vv = true;
                    break;
            }
            // Suppressing the callback for the first two updates means Delegate runs once, after
            // the subindex field, the last of the three, is set.
            _bDelegateActive = false;
            SetFieldVisible("TargetForceConstant", tc);
            SetFieldVisible("RegisterForceIndex", vv);
            _bDelegateActive = true;
            SetFieldVisible("RegisterForceSubIndex", vv);
        }
        #endregion
    }
}
