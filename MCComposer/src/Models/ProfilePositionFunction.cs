/*
 * Models one "profile position" step of a composed macro as a bindable object whose properties the
 * property grid edits and whose getMacroCode turns them into a list of object-write instructions.
 * The target position comes either from a typed constant or from another object named by index and
 * sub-index, and the TargetPositonMethod setter switches which of those fields the grid shows.
 * Visibility is changed by editing the DisplayAttribute metadata looked up by type, then calling
 * the owner's delegate so the grid rebuilds. The delegate must therefore be assigned before
 * TargetPositonMethod is first set, which both constructors do.
 */
using MCComposer;
using MCManager.Models;
using System;
using System.Collections.Generic;
using Telerik.Windows.Controls;
using System.ComponentModel;
using System.Reflection;
using System.ComponentModel.DataAnnotations;

namespace MCComposer.Models
{
    /// <summary>
    /// Grid-editable function whose public properties act as both the editor model and the input to
    /// getMacroCode; Size is only brought up to date by calling getMacroCode.
    /// </summary>
    public class ProfilePositionFunction : ViewModelBase, IComposerFunction
    {
      
        #region PRIVATE MEMBERS

        /// <summary>
        /// Callback invoked after field visibility changes so the owning grid regenerates its
        /// columns; invoked without a null check.
        /// </summary>
        private OnChangedValuesDelegate _changedValuesDelegate;
        private bool _bIsActive;
        private UInt16 _u16Size;
        private string _sComment;
        private UInt16 _u16Instruction;
        private string _sLabel;

        /// <summary>
        /// Backing fields for the function-specific properties; numeric inputs are kept as strings
        /// and only parsed when the macro is generated.
        /// </summary>
        private EPositionFunctionMethod _mode;
        private EPositionFunctionTargetPositon _targetPositionMethod;
        private string _targetPosition;
        private string _registerPositionIndex;
        private string _registerPositionSubIndex;
        private string _profileVelocity;
        private string _profileAcceleration;
        private string _profileDeceleration;
        private EPositionFunctionSetPointMode _setpointMode;
        private EPositionFunctionWaitMode _waitMode;

        /// <summary>
        /// Gate used by SetFieldVisible: while false, attribute changes do not call the delegate,
        /// so a batch of changes triggers one refresh.
        /// </summary>
        bool _bDelegateActive;

        /// <summary>
        /// Controller whose object dictionary supplies default profile values and validates
        /// register references.
        /// </summary>
        private MotionController _myMC;

        /// <summary>
        /// The delegate and controller are stored before any property is set, because the
        /// TargetPositonMethod setter below ends up calling the delegate and the defaults are read
        /// from mc.
        /// </summary>
        public ProfilePositionFunction(OnChangedValuesDelegate valuesDelegate,MotionController mc)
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
            // Profile defaults are the controller's current values of objects 0x6081, 0x6083 and
            // 0x6084 sub-index 0x00, read as unsigned 32-bit and stored as decimal text; mc must
            // contain these objects or this dereference fails.
            ProfileVelocity = DataConverter.getNumericValueU32(_myMC.getObjectByIndex("0x6081", "0x00").Value).ToString();
            ProfileAcceleration = DataConverter.getNumericValueU32(_myMC.getObjectByIndex("0x6083", "0x00").Value).ToString();
            ProfileDeceleration = DataConverter.getNumericValueU32(_myMC.getObjectByIndex("0x6084", "0x00").Value).ToString();
            SetpointMode = EPositionFunctionSetPointMode.Immediate;
            WaitMode = EPositionFunctionWaitMode.TargetReached;
            
            // Called only for its side effect of setting Size; the returned macro is discarded.
            this.getMacroCode();
        }

        /// <summary>
        /// Copy constructor: origin_func must be a ProfilePositionFunction, and any failure, such
        /// as a wrong type or null, is rethrown as one generic exception that does not carry the
        /// cause.
        /// </summary>
        public ProfilePositionFunction(IComposerFunction origin_func)
        {
            try
            {
                // The controller is copied directly into the field because SelectedController has
                // no setter.
                _myMC = ((ProfilePositionFunction)origin_func).SelectedController; 
                Active = ((ProfilePositionFunction)origin_func).Active;
                // Delegate is copied before TargetPositonMethod, whose setter invokes it through
                // the visibility update.
                Delegate = ((ProfilePositionFunction)origin_func).Delegate;
                Size = ((ProfilePositionFunction)origin_func).Size;
                Comment = ((ProfilePositionFunction)origin_func).Comment;
                Label = ((ProfilePositionFunction)origin_func).Label;
                Mode = ((ProfilePositionFunction)origin_func).Mode;
                TargetPositonMethod = ((ProfilePositionFunction)origin_func).TargetPositonMethod;
                TargetPositionConstant = ((ProfilePositionFunction)origin_func).TargetPositionConstant;
                RegisterPositionIndex = ((ProfilePositionFunction)origin_func).RegisterPositionIndex;
                RegisterPositionSubIndex = ((ProfilePositionFunction)origin_func).RegisterPositionSubIndex;
                ProfileVelocity = ((ProfilePositionFunction)origin_func).ProfileVelocity;
                ProfileAcceleration = ((ProfilePositionFunction)origin_func).ProfileAcceleration;
                ProfileDeceleration = ((ProfilePositionFunction)origin_func).ProfileDeceleration;
                SetpointMode = ((ProfilePositionFunction)origin_func).SetpointMode;
                WaitMode = ((ProfilePositionFunction)origin_func).WaitMode;
            }
            catch (Exception e)
            {
                throw new Exception("Unable to create function by copy");
            }
        }

        #endregion

        #region PUBLIC PROPERTIES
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
            get
            {
                return _bIsActive;
            }
            set
            {
                _bIsActive = value;
                this.OnPropertyChanged("Active");
            }
        }

        [Display(AutoGenerateField = false)]
        public OnChangedValuesDelegate Delegate
        {
            get
            {
                return _changedValuesDelegate;
            }
            set
            {
                _changedValuesDelegate = value;
                this.OnPropertyChanged("Delegate");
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

        [Display(AutoGenerateField = false)]
        public string Description
        {
            get
            {
                // Recomputed on each read, which is why the setters of the fields it uses raise a
                // change for "Description".
                return GetDescription();
            }
        }

        [Display(AutoGenerateField = false)]
        public EFunctionType Type
        {
            get
            {
                return EFunctionType.ProfilePosition;
            }
        }

        /// <summary>
        /// Shows the DescriptionAttribute text of the EFunctionType value when present, otherwise
        /// the enum name.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public string TypeString
        {
            get
            {
                string sReturn = this.Type.ToString();

                

                // Inside this class Type names the property, so Type.GetType() is the
                // EFunctionType enum type and GetField finds the enum member of that name.
                DescriptionAttribute[] attributes = (DescriptionAttribute[])Type.GetType().GetField(Type.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);

                if (attributes.Length > 0)
                {
                    sReturn = attributes[0].Description;
                }
                return sReturn;
            }
        }

        /// <summary>
        /// Stored for the caller; nothing in this class reads it.
        /// </summary>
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
                this.OnPropertyChanged("Instruction");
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

        /// <summary>
        /// Count of real instructions produced by the last getMacroCode call, excluding the leading
        /// comment entry.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public UInt16 Size
        {
            get
            {
                return this._u16Size;
            }

            set
            {
                _u16Size = value;
                this.OnPropertyChanged("Size");
            }
        }

        [Display(AutoGenerateField = false)]
        public string Comment
        {
            get
            {
                return this._sComment;
            }
            set
            {
                _sComment = value;
                OnPropertyChanged("Comment");
            }
        }
        //************
        //FUNCTION SPECIFIC
        //************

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
                // Description includes the mode, so it is refreshed too.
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
                // Visibility is updated before the change notifications, so the grid has already
                // been told to rebuild by the time listeners see the new value.
                SetFieldsVisibilityByTargetCondition(value);
                OnPropertyChanged("TargetPositonMethod");
                OnPropertyChanged("Description");
            }
        }

        [Display(Name = "Target Position Value (c)", Order = 3)]
        public string TargetPositionConstant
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

        [Display(Name = "Variable Index", Order = 4)]
        public string RegisterPositionIndex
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
        public string RegisterPositionSubIndex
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

        /// <summary>
        /// Parsed as a signed 32-bit value by getMacroCode and placed in the low word of the
        /// velocity instruction.
        /// </summary>
        [Display(Name = "Profile Velocity (c/s)", Order = 6)]
        public string ProfileVelocity          
        {
            get
            {
                return _profileVelocity;
            }
            set
            {
                _profileVelocity= value;
                OnPropertyChanged("Description");
            }
        }

        [Display(Name = "Profile Acceleration (c/s2)", Order = 7)]
        public string ProfileAcceleration
        {
            get
            {
                return _profileAcceleration;
            }
            set
            {
                _profileAcceleration = value;
                OnPropertyChanged("ProfileAcceleration");
            }
        }

        [Display(Name = "Profile Deceleration (c/s2)", Order = 8)]
        public string ProfileDeceleration
        {
            get
            {
                return _profileDeceleration;
            }
            set
            {
                _profileDeceleration = value;
                OnPropertyChanged("ProfileDeceleration");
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

        //********************
        //FUNCTION SPECIFIC END
        //********************

        #endregion

        public EmclMacro getMacroCode()
        {
            EmclMacro myMacro = new EmclMacro();
            long ulAux;
            int iValue;
            this.Size = 0;

            // First entry carries only the comment text with empty index, sub-index and value; it
            // is not counted in Size.
            myMacro.Instructions.Add(new MacroInstruction("", "", "", this._sComment));

            if (_targetPositionMethod==EPositionFunctionTargetPositon.Constant)
            {
                // Constant target: the text is parsed as a signed 32-bit number.
                iValue = DataConverter.getNumericValue32(this._targetPosition);

                // The fixed upper word is combined with the value's low 32 bits; masking stops
                // sign extension from overwriting the upper word, so "-1" yields low word
                // 0xFFFFFFFF with the upper word unchanged.
                ulAux = 0x00607A4000000000 | ((Int64)iValue & (Int64)0xFFFFFFFF);
                myMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", ulAux.ToString(), "Set Target Position"));

                this.Size++;
            }
            else
            {
                UInt64 ulIndex;
                UInt64 ulSubIndex;
                UInt64 ulRegisterAux;

                ulIndex = DataConverter.getNumericValueU32(this._registerPositionIndex);
                // The register reference must exist in the controller's dictionary, otherwise a
                // plain Exception with no message is thrown and no macro is returned.
                ulSubIndex = DataConverter.getNumericValueU32(this._registerPositionSubIndex);

                //SE CONTROLA QUE EL OBJETO EXISTA EN EL DICCIONARIO
                if (_myMC.getObjectByIndex(this._registerPositionIndex, this._registerPositionSubIndex) == null)
                {
                    throw new Exception();
                }

                // Sub-index goes to bits 16 and up and the index to the low bits; with the
                // defaults "0x6064" and "0x00" the low 32 bits are 0x00006064, and sub-index
                // "0x01" would give 0x00016064.
                ulSubIndex = DataConverter.getNumericValueU64(this._registerPositionSubIndex) << 16;
                ulIndex = DataConverter.getNumericValueU64(this._registerPositionIndex);

                ulRegisterAux = 0x162C014000000000 | ulSubIndex | ulIndex;

                myMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", ulRegisterAux.ToString(), "Write register to Acc"));

                // Second write of the variable path, which copies the value loaded by the previous
                // instruction into the target position, hence two instructions and Size += 2.
                myMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x152C01400000607A", "Write Acc to Target Position"));

                this.Size += 2;
            }

            // Velocity, acceleration and deceleration use the same mask-and-combine encoding as
            // the constant target, each with its own fixed upper word.
            iValue = DataConverter.getNumericValue32(this._profileVelocity);

            ulAux = 0x0060814000000000 | ((Int64)iValue & (Int64)0xFFFFFFFF);
            myMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", ulAux.ToString(), "Set Profile Velocity"));

            iValue = DataConverter.getNumericValue32(this._profileAcceleration);

            ulAux = 0x0060834000000000 | ((Int64)iValue & (Int64)0xFFFFFFFF);
            myMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", ulAux.ToString(), "Set Profile Acceleration"));

            iValue = DataConverter.getNumericValue32(this._profileDeceleration);

            ulAux = 0x0060844000000000 | ((Int64)iValue & (Int64)0xFFFFFFFF);
            myMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", ulAux.ToString(), "Set Profile Deceleration"));

            // The three profile writes above.
            this.Size += 3;

            // From here the order is fixed: the function call, then the wait, setpoint and mode
            // parameters, then the final call, five instructions counted by Size += 5.
            myMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x602C004000000004", "Call to Position Function"));

            // Any wait mode other than TargetReached selects the no-wait value.
            if (_waitMode ==  EPositionFunctionWaitMode.TargetReached)
            {
                myMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x622C004000000000", "Position Parameter = Mode Wait Reached"));
            }
            else
            {
                myMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x622C004000000001", "Position Parameter = Mode None Wait"));
            }

            // The two setpoint encodings differ only in the final digit; anything other than
            // Immediate takes the Queue branch.
            if (_setpointMode == EPositionFunctionSetPointMode.Immediate)
            {
                myMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x632C004000000001", "Position Parameter = Change inmmediately"));
            }
            else // == EPositionFunctionSetPointMode.Queue
            {
                myMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x632C004000000000", "Position Parameter = Queue"));
            }

            // Anything other than Absolute is encoded as relative.
            if (_mode == EPositionFunctionMethod.Absolute)
            {
                myMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x642C004000000000", "Position Parameter = Mode Absolute"));
            }
            else //  EPositionFunctionMethod.Relative
            {
                myMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x642C004000000001", "Position Parameter = Mode Relative"));
            }

            myMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x12C04400000003D", "Call to BIOS"));

            // Size ends at 9 for a constant target and 10 for a register target.
            this.Size += 5;

            return myMacro;
        }

        public void RefreshFieldsVisibility()
        {
            // Self-assignment reruns the setter so this instance's target choice is reapplied to
            // the type-level grid metadata and the grid refreshes.
            this.TargetPositonMethod = this.TargetPositonMethod;

        }

        #region PRIVATE METHODS


        /// <summary>
        /// Summary text for the function list; returns an empty string if the target method is
        /// neither Constant nor Variable.
        /// </summary>
        private string GetDescription()
        {
            string sReturn = "";

            if (TargetPositonMethod == EPositionFunctionTargetPositon.Constant)
            {
                sReturn = "Mode: " + this.Mode.ToString() + "; Target Position: " + this.TargetPositionConstant;
            }
            else if (TargetPositonMethod == EPositionFunctionTargetPositon.Variable)
            {
                sReturn = "Mode: " + this.Mode.ToString() + "; Target Position: " +
                    this.RegisterPositionIndex + "-" + this.RegisterPositionSubIndex ;

            }

            return sReturn;

        }

        /// <summary>
        /// ReadOnlyAttribute exposes no setter, so its non-public isReadOnly field is written
        /// through reflection; this throws if the property has no descriptor or the field is not
        /// found.
        /// </summary>
        private void SetFieldReadOnly(string sPropertyName, Boolean bReadOnly)
        {
            // Get the type descriptor.
            ReadOnlyAttribute myAttribute = (ReadOnlyAttribute)TypeDescriptor.GetProperties(this.GetType())[sPropertyName].Attributes[typeof(ReadOnlyAttribute)];

            // Get the FieldInfo for the isReadOnly field.
            FieldInfo fieldToChange = myAttribute.GetType().GetField("isReadOnly", BindingFlags.Instance | BindingFlags.NonPublic);

            // Set the value.
            fieldToChange.SetValue(myAttribute, bReadOnly);

            // Same refresh gate as in SetFieldVisible.
            if (this._bDelegateActive)
                this.Delegate();
        }

        /// <summary>
        /// Toggles whether the grid auto-generates a field by editing the property's
        /// DisplayAttribute obtained from TypeDescriptor by type, so the change applies to the
        /// class metadata rather than to one object.
        /// </summary>
        private void SetFieldVisible(string sPropertyName, Boolean bVisible)
        {
            // GRID
            DisplayAttribute myAttribute = (DisplayAttribute)TypeDescriptor.GetProperties(this.GetType())[sPropertyName].Attributes[typeof(DisplayAttribute)];

            // Takes effect only when the grid regenerates its fields, which the delegate call
            // below requests.
            myAttribute.AutoGenerateField = bVisible;


            // SE FUERZA LA ACTUALIZACIŃN DEL GRID
            if (this._bDelegateActive)
                this.Delegate();
        }

        /// <summary>
        /// Shows the constant field for a Constant target and the index/sub-index fields for a
        /// Variable target; any other value hides all three.
        /// </summary>
        private void SetFieldsVisibilityByTargetCondition(EPositionFunctionTargetPositon targetCondition)
        {
            bool bTargetConstant = false;
            bool bTargetVariable = false;

            switch (targetCondition)
            {
                case EPositionFunctionTargetPositon.Constant:
                    bTargetConstant = true;
                    bTargetVariable = false;
                    break;
                case EPositionFunctionTargetPositon.Variable:
                    bTargetConstant = false;
                    bTargetVariable = true;
                    break;
            }

            // Suppresses the refresh for the first two changes so the grid rebuilds only once.
            this._bDelegateActive = false;

            // FIELDS VISIBILITY UPDATE
            SetFieldVisible("TargetPositionConstant", bTargetConstant);
            SetFieldVisible("RegisterPositionIndex", bTargetVariable);
            // Re-enabled before the last change so that change fires the single refresh, and it
            // stays true afterward.
            this._bDelegateActive = true;
            SetFieldVisible("RegisterPositionSubIndex", bTargetVariable);

        }
        #endregion
    }
}
