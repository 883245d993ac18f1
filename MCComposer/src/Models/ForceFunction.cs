/*
 * Describes one force step of a macro, whose target is either a constant or a value read from a
 * controller register given by index and subindex, plus a wait mode. getMacroCode turns these
 * settings into instructions and sets Size to the blocks they take. ComposerMacro uses that Size
 * for its budget and jump offsets. Changing the target method shows or hides the matching editor
 * fields by toggling their Display attributes, then calls the change delegate once so the editor
 * can rebuild.
 */
using MCManager.Models;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Telerik.Windows.Controls;

namespace MCComposer.Models
{
    public class ForceFunction : ViewModelBase, IComposerFunction
    {
        // Vars for base class IComposerFunction
        private OnChangedValuesDelegate _changedValuesDelegate;
        private bool _bIsActive;
        /// <summary>
        /// Blocks this step occupies, recomputed by every getMacroCode call: 4 for a constant
        /// target and 5 for a register target.
        /// </summary>
        private ushort _u16Size;
        private string _sComment;
        private ushort _u16Instruction;
        private string _sLabel;

        // Plain vars for functions Params
        private EForceFunctionTargetForce _targetForceMethod;
        private string _sTargetForce;
        private string _registerForceIndex;
        private string _registerForceSubIndex;
        private EForceFunctionWaitMode _waitMode;
        /// <summary>
        /// Suppresses the delegate while SetFieldsVisibilityByTargetCondition toggles all but the
        /// last field, so one target change fires it once instead of three times.
        /// </summary>
        private bool _bDelegateActive;

        /// <summary>
        /// Used only on the register path, to check that the index and subindex exist on the
        /// controller.
        /// </summary>
        private MCManager.Models.MotionController _myMC;


        // Constructor 1
        public ForceFunction(OnChangedValuesDelegate valuesDelegate, MCManager.Models.MotionController mc)
        {
            // Set first because the TargetForceMethod assignment below calls the delegate.
            _changedValuesDelegate = valuesDelegate;

            _myMC = mc;

            //Init IComposerFunction
            Active = true;
            Label = "";

            //Init own variables
            TargetForceMethod = EForceFunctionTargetForce.Constant;
            // With these defaults, getMacroCode below takes the constant path, so Size becomes 4
            // without consulting the controller.
            TargetForceConstant = "0";
            RegisterForceIndex = "0x606C"; //default index (actual velocity TORQUE)
            RegisterForceSubIndex = "0x00";
            WaitMode = EForceFunctionWaitMode.TargetReached;
            //Generate emcl code
            getMacroCode();

            // Already true here, because SetFieldsVisibilityByTargetCondition leaves it on when it
            // returns.
            _bDelegateActive = true;
        }

        // Constructor 2 by copy
        public ForceFunction(IComposerFunction origin_func)
        {
            // The cast throws for any other class, and that failure surfaces as "Unable to create
            // function by copy". Size is copied rather than recomputed, Instruction is not copied
            // and starts at 0, and the copy shares the original's controller and delegate.
            // Delegate is set before TargetForceMethod so that setter's visibility pass can call
            // it.
            try
            {
                _myMC = ((ForceFunction)origin_func).SelectedController;
                Active = ((ForceFunction)origin_func).Active;
                Delegate = ((ForceFunction)origin_func).Delegate;
                Size = ((ForceFunction)origin_func).Size;
                Comment = ((ForceFunction)origin_func).Comment;
                Label = ((ForceFunction)origin_func).Label;
                TargetForceMethod = ((ForceFunction)origin_func).TargetForceMethod;
                TargetForceConstant = ((ForceFunction)origin_func).TargetForceConstant;
                RegisterForceIndex = ((ForceFunction)origin_func).RegisterForceIndex;
                RegisterForceSubIndex = ((ForceFunction)origin_func).RegisterForceSubIndex;
                WaitMode = ((ForceFunction)origin_func).WaitMode;
            }
            catch (Exception )
            {
                throw new Exception("Unable to create function by copy");
            }
        }

        #region IComposerFunction properties

        [Display(AutoGenerateField = false)]
        public MCManager.Models.MotionController SelectedController
        {
            get { return _myMC; }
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
            get { return "Force Function"; }
        }


        [Display(AutoGenerateField = false)]
        public string Description
        {
            get { return GetDescription(); }
        }

        [Display(AutoGenerateField = false)]
        public EFunctionType Type
        {
            get { return EFunctionType.Force; }
        }

        [Display(AutoGenerateField = false)]
        public string TypeString
        {
            get
            {
                string sName = Type.ToString();
                // Uses the Description attribute on the enum member when it has one and otherwise
                // falls back to the member name.
                DescriptionAttribute[] attributes = (DescriptionAttribute[])Type.GetType().GetField(Type.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attributes.Length > 0)
                {
                    sName = attributes[0].Description;
                }
                return sName;
            }
        }

        [Display(AutoGenerateField = false)]
        public ushort Instruction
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
        public ushort Size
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
        #endregion

        #region IComposer specific properties

        [Display(Name = "Target Force", Order = 1)]
        public EForceFunctionTargetForce TargetForceMethod
        {
            get { return _targetForceMethod; }
            set
            {
                _targetForceMethod = value;
                // Visibility is updated before the change notifications, so the delegate call
                // inside it runs before listeners see TargetForceMethod change.
                SetFieldsVisibilityByTargetCondition(value);
                OnPropertyChanged("TargetForceMethod");
                OnPropertyChanged("Description");
            }
        }

        [Display(Name = "Target Force Value (‰r)", Order = 2)]
        public string TargetForceConstant 
        {
            get { return _sTargetForce; }
            set
            {
                _sTargetForce = value;
                OnPropertyChanged("TargetForceConstant");
                OnPropertyChanged("Description");
            }
        }


        [Display(Name = "Variable Index", Order = 3)]
        public string RegisterForceIndex
        {
            get {  return _registerForceIndex;  }
            set
            {
                _registerForceIndex = value;
                OnPropertyChanged("RegisterForceIndex");
            }
        }

        [Display(Name = "Variable SubIndex", Order = 4)]
        public string RegisterForceSubIndex
        {
            get { return _registerForceSubIndex; }
            set
            {
                _registerForceSubIndex = value;
                OnPropertyChanged("RegisterForceSubIndex");
            }
        }




        [Display(Name = "Wait Mode", Order = 6)]
        public EForceFunctionWaitMode WaitMode 
        {
            get { return _waitMode; }
            set
            {
                _waitMode = value;
                OnPropertyChanged("WaitMode");
                OnPropertyChanged("Description");
            }
        }

        #endregion

        #region IComposerFunction Methods

        public EmclMacro getMacroCode()
        {
            EmclMacro function_macro = new EmclMacro();

            Size = 0; //Init size to refresh.

            //Comment field line if exist
            function_macro.Instructions.Add(new MacroInstruction("", "", "", _sComment));

            if (_targetForceMethod == EForceFunctionTargetForce.Constant)
            {
                // The value goes into the low 32 bits of the word, masked so that a negative
                // number keeps its two's-complement bits there without touching the fixed upper
                // half. For example, 100 gives 0x0060712000000064.
                int iTargetForce = DataConverter.getNumericValue32(_sTargetForce);
                //Peticion objetivo fuerza (set torque)
                ulong u64PeticionObjetivoFuerza = (ulong)0x00607120 << 32 & 0XFFFFFFFF00000000 | (ulong)iTargetForce & 0x00000000FFFFFFFF;
                function_macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", u64PeticionObjetivoFuerza.ToString(), "Set Target Torque"));
                Size += 1;
            }
            else
            {
                ulong u64IndexRead = DataConverter.getNumericValueU32(_registerForceIndex);
                ulong u64SubIndexRead = DataConverter.getNumericValueU32(_registerForceSubIndex);
                // The register must exist in the controller's object list, or a bare exception is
                // thrown. Size has already been reset to 0 by then, so when UpdateMemoryUsage
                // swallows this error the step counts as 0 blocks.
                if (_myMC.getObjectByIndex(_registerForceIndex, _registerForceSubIndex) == null)
                {
                    throw new Exception();
                }

                //Write SubIndex al Acc 3:1 (Byte 2)
                u64SubIndexRead = (((ulong)DataConverter.getNumericValueU64(_registerForceSubIndex)) << 16);
                //Write Index al Acc 2:0 (Byte 0)
                u64IndexRead = (ulong)DataConverter.getNumericValueU64(_registerForceIndex);
                //Generate Instruction to load the register to Accumulator
                ulong u64ReadInstruction = (ulong)0x162C0140 << 32 & 0XFFFFFFFF00000000 | u64SubIndexRead | u64IndexRead;

                // The word added here has the fixed value in its upper 32 bits, the subindex from
                // bit 16 and the index from bit 0. For example, index 0x606C with subindex 0x01
                // gives a low half of 0x0001606C. Neither part is masked, so each must fit in 16
                // bits.
                function_macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", u64ReadInstruction.ToString(), "Write register to Acc"));

                //Set TAR with acc value
                function_macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x152C014000006071", "Write Acc to Target Torque"));
                // Two blocks: the register read and the copy into the target.
                Size += 2;
            }

            //Set function index
            function_macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x602C004000000002", "Call to Torque Function"));

            // TargetReached selects the waiting parameter word, and every other mode value takes
            // the non-waiting one.
            if (_waitMode == EForceFunctionWaitMode.TargetReached)
            {
                function_macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x622C004000000000", "Torque Parameter = Mode Wait Reached"));
            }
            else
            {
                function_macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x622C004000000001", "Torque Parameter = Mode None Wait"));
            }

            function_macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x12C04400000003D", "Call to BIOS"));

            // These three instructions are shared by both paths, which gives totals of 4 and 5.
            // The leading comment line is not counted.
            Size += 3; //index + bios + special param

            return function_macro;
        }

        /// <summary>
        /// Assigning the property to itself reruns its setter, which re-applies field visibility,
        /// calls the delegate once and raises the change notifications.
        /// </summary>
        public void RefreshFieldsVisibility()
        {
            //Refresh param visibility
            TargetForceMethod = TargetForceMethod;
        }

#endregion

        #region Functions
        /// <summary>
        /// Gives "Target Force: 100" for a constant or "Target Force: 0x606C-0x00" for a register.
        /// Any other method value gives an empty string.
        /// </summary>
        private string GetDescription()
        {
            string sDescription = "";
            if (_targetForceMethod == EForceFunctionTargetForce.Constant)
            {
                sDescription = "Target Force: " + _sTargetForce.ToString();
            }
            else if(TargetForceMethod == EForceFunctionTargetForce.Variable)
            {
                sDescription = "Target Force: " + _registerForceIndex + "-" + _registerForceSubIndex;
            }

            return sDescription;
        }

        /// <summary>
        /// Toggles AutoGenerateField on the Display attribute of the named property, found through
        /// the class type rather than this object. The name must exactly match a property that has
        /// a Display attribute, or a null reference is hit.
        /// </summary>
        private void SetFieldVisible(string sPropertyName, bool bVisible)
        {
            ((DisplayAttribute)TypeDescriptor.GetProperties(GetType())[sPropertyName].Attributes[typeof(DisplayAttribute)]).AutoGenerateField = bVisible;
            if (_bDelegateActive)
                Delegate();
        }


        private void SetFieldsVisibilityByTargetCondition(EForceFunctionTargetForce targetCondition)
        {
            bool bConstantValue = false;
            bool bVariableValue = false;

            // A method value other than Constant or Variable hides all three fields.
            switch (targetCondition)
            {
                case EForceFunctionTargetForce.Constant:
                    bConstantValue = true;
                    bVariableValue = false;
                    break;
                case EForceFunctionTargetForce.Variable:
                    bConstantValue = false;
                    bVariableValue = true;
                    break;
            }

            // The delegate is held back for the first two fields and turned on before the last, so
            // each call fires it exactly once. WaitMode's field is not touched.
            _bDelegateActive = false;
            SetFieldVisible("TargetForceConstant", bConstantValue);
            SetFieldVisible("RegisterForceIndex", bVariableValue);
            _bDelegateActive = true;
            SetFieldVisible("RegisterForceSubIndex", bVariableValue);
        }


        #endregion
    }
}
