/*
 * Models one "profile velocity" step of a composed macro as a bindable object edited in a property
 * grid, with getMacroCode turning its settings into a list of object-write instructions. The
 * target velocity is either a typed constant or copied from another object named by index and
 * sub-index, and the TargetVelocityMethod setter switches which fields the grid shows. Visibility
 * is changed by editing DisplayAttribute metadata looked up by type and then calling the owner's
 * delegate, so the delegate must be set before TargetVelocityMethod is first assigned.
 */
using MCComposer;
using MCManager.Models;
using System;
using Telerik.Windows.Controls;
using System.ComponentModel;
using System.Reflection;
using System.ComponentModel.DataAnnotations;

namespace MCComposer.Models
{
    /// <summary>
    /// Grid-editable function whose properties feed getMacroCode; Size is only updated when
    /// getMacroCode runs.
    /// </summary>
    public class ProfileVelocityFunction : ViewModelBase, IComposerFunction
    {

        #region PRIVATE MEMBERS

        private OnChangedValuesDelegate _changedValuesDelegate;
        private bool _bIsActive;
        private UInt16 _u16Size;
        private string _sComment;
        private UInt16 _u16Instruction;
        private string _sLabel;
       
       
        private EVelocityFunctionTargetVelocity _targetVelocityMethod;
        private string _sTargetVelocity;
        private string _registerVelocityIndex;
        private string _registerVelocitySubIndex;
        private string _sProfileAcceleration;
        private string _sProfileDeceleration;
        
        private EVelocityFunctionWaitMode _waitMode;
       
        /// <summary>
        /// While false, SetFieldVisible skips the delegate call, so several visibility changes
        /// cause one grid refresh.
        /// </summary>
        bool _bDelegateActive;

        private MotionController _myMC;

        /// <summary>
        /// The delegate and controller are stored first: the TargetVelocityMethod setter calls the
        /// delegate, and the profile defaults are read from mc.
        /// </summary>
        public ProfileVelocityFunction(OnChangedValuesDelegate valuesDelegate, MotionController mc)
        {
            _changedValuesDelegate = valuesDelegate;
            _myMC = mc;
            Active = true;

            Label = "";

            TargetVelocityMethod = EVelocityFunctionTargetVelocity.Constant;
            TargetVelocityConstant = "0";
            RegisterVelocityIndex = "0x606C";
            RegisterVelocitySubIndex = "0x00";
          
            // Defaults are the controller's current values of objects 0x6083 and 0x6084 sub-index
            // 0x00 as unsigned 32-bit decimal text; both objects must exist in mc.
            ProfileAcceleration = DataConverter.getNumericValueU32(_myMC.getObjectByIndex("0x6083", "0x00").Value).ToString();
            ProfileDeceleration = DataConverter.getNumericValueU32(_myMC.getObjectByIndex("0x6084", "0x00").Value).ToString();

            WaitMode = EVelocityFunctionWaitMode.TargetReached;

            // Run only to initialize Size; the macro itself is discarded.
            this.getMacroCode();
        }

        /// <summary>
        /// Copy constructor: origin_func must be a ProfileVelocityFunction, and any failure, such
        /// as a wrong type or null, is replaced by one generic exception.
        /// </summary>
        public ProfileVelocityFunction(IComposerFunction origin_func)
        {
            try
            {
                _myMC = ((ProfileVelocityFunction)origin_func).SelectedController;
                Active = ((ProfileVelocityFunction)origin_func).Active;
                // Assigned before TargetVelocityMethod, whose setter invokes the delegate.
                Delegate = ((ProfileVelocityFunction)origin_func).Delegate;
                Size = ((ProfileVelocityFunction)origin_func).Size;
                Comment = ((ProfileVelocityFunction)origin_func).Comment;
                Label = ((ProfileVelocityFunction)origin_func).Label;
                TargetVelocityMethod = ((ProfileVelocityFunction)origin_func).TargetVelocityMethod;
                TargetVelocityConstant = ((ProfileVelocityFunction)origin_func).TargetVelocityConstant;
                RegisterVelocityIndex = ((ProfileVelocityFunction)origin_func).RegisterVelocityIndex;
                RegisterVelocitySubIndex = ((ProfileVelocityFunction)origin_func).RegisterVelocitySubIndex;
                ProfileAcceleration = ((ProfileVelocityFunction)origin_func).ProfileAcceleration;
                ProfileDeceleration = ((ProfileVelocityFunction)origin_func).ProfileDeceleration;                
                WaitMode = ((ProfileVelocityFunction)origin_func).WaitMode;
            }
            catch (Exception e)
            {
                throw new Exception("Unable to create function by copy");
            }
        }

        #endregion

        #region PUBLIC PROPERTIES
        /// <summary>
        /// Read-only; the copy constructor sets the backing field directly.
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
                return "Velocity Function";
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
                return EFunctionType.ProfileVelocity;
            }
        }

        [Display(AutoGenerateField = false)]
        public string TypeString
        {
            get
            {
                string sReturn = this.Type.ToString();



                // Type here is the property, so Type.GetType() is the EFunctionType enum type; the
                // DescriptionAttribute text on that member wins over the enum name.
                DescriptionAttribute[] attributes = (DescriptionAttribute[])Type.GetType().GetField(Type.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);

                if (attributes.Length > 0)
                {
                    sReturn = attributes[0].Description;
                }
                return sReturn;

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
        /// Number of real instructions from the last getMacroCode call, not counting the leading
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



        [Display(Name = "Target Velocity", Order = 1)]

        public EVelocityFunctionTargetVelocity TargetVelocityMethod
        {
            get
            {
                return _targetVelocityMethod;
            }

            set
            {
                _targetVelocityMethod = value;
                // Grid fields are switched before the change notifications go out.
                SetFieldsVisibilityByTargetCondition(value);
                OnPropertyChanged("TargetVelocityMethod");
                OnPropertyChanged("Description");
            }
        }

        [Display(Name = "Target Velocity Value (c/s)", Order = 2)]
        public string TargetVelocityConstant
        {
            get
            {
                return _sTargetVelocity;
            }
            set
            {
                _sTargetVelocity = value;
                OnPropertyChanged("TargetVelocityConstant");
                OnPropertyChanged("Description");
            }
        }

        [Display(Name = "Variable Index", Order = 3)]
        public string RegisterVelocityIndex
        {
            get
            {
                return _registerVelocityIndex;
            }
            set
            {
                _registerVelocityIndex = value;
                OnPropertyChanged("RegisterVelocityIndex");
            }
        }

        [Display(Name = "Variable SubIndex", Order = 4)]
        public string RegisterVelocitySubIndex
        {
            get
            {
                return _registerVelocitySubIndex;
            }
            set
            {
                _registerVelocitySubIndex = value;
                OnPropertyChanged("RegisterVelocitySubIndex");
            }
        }

        [Display(Name = "Profile Acceleration (c/s2)", Order = 5)]
        public string ProfileAcceleration
        {
            get
            {
                return _sProfileAcceleration;
            }
            set
            {
                _sProfileAcceleration = value;
                OnPropertyChanged("ProfileAcceleration");
            }
        }

        [Display(Name = "Profile Deceleration (c/s2)", Order = 6)]
        public string ProfileDeceleration
        {
            get
            {
                return _sProfileDeceleration;
            }
            set
            {
                _sProfileDeceleration = value;
                OnPropertyChanged("ProfileDeceleration");
            }
        }

        [Display(Name = "Wait Mode", Order = 7)]
        public EVelocityFunctionWaitMode WaitMode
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

            // Comment-only entry with empty index, sub-index and value; not counted in Size.
            myMacro.Instructions.Add(new MacroInstruction("", "", "", this._sComment));

            if (_targetVelocityMethod == EVelocityFunctionTargetVelocity.Constant)
            {
                // The constant is parsed as a signed 32-bit value.
                iValue = DataConverter.getNumericValue32(this._sTargetVelocity);

                // Only the low 32 bits of the value are kept so a negative number cannot overwrite
                // the fixed upper word; "-1" yields low word 0xFFFFFFFF.
                ulAux = 0x0060FF4000000000 | ((Int64)iValue & (Int64)0xFFFFFFFF);
                myMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", ulAux.ToString(), "Set Target Velocity"));

                this.Size++;
            }
            else
            {
                UInt64 ulIndex;
                UInt64 ulSubIndex;
                UInt64 ulRegisterAux;

                ulIndex = DataConverter.getNumericValueU32(this._registerVelocityIndex);
                // A register reference missing from the controller's dictionary aborts generation
                // with a plain Exception that has no message.
                ulSubIndex = DataConverter.getNumericValueU32(this._registerVelocitySubIndex);

                //SE CONTROLA QUE EL OBJETO EXISTA EN EL DICCIONARIO
                if (_myMC.getObjectByIndex(this._registerVelocityIndex, this._registerVelocitySubIndex) == null)
                {
                    throw new Exception();
                }

                // Sub-index is shifted to bit 16 and up, the index stays in the low bits; the
                // defaults "0x606C" and "0x00" give low 32 bits 0x0000606C.
                ulSubIndex = DataConverter.getNumericValueU64(this._registerVelocitySubIndex) << 16;
                ulIndex = DataConverter.getNumericValueU64(this._registerVelocityIndex);

                ulRegisterAux = 0x162C014000000000 | ulSubIndex | ulIndex;
                
                myMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", ulRegisterAux.ToString(), "Write register to Acc"));
                // Pairs with the previous write to copy the loaded register value into the target
                // velocity, hence Size += 2.
                myMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x152C0140000060FF", "Write Acc to Target Velocity"));

                this.Size += 2;
            }

            // Acceleration and deceleration reuse the same mask-and-combine encoding with their
            // own fixed upper words.
            iValue = DataConverter.getNumericValue32(this._sProfileAcceleration);

            ulAux = 0x0060834000000000 | ((Int64)iValue & (Int64)0xFFFFFFFF);
            myMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", ulAux.ToString(), "Set Profile Acceleration"));

            iValue = DataConverter.getNumericValue32(this._sProfileDeceleration);

            ulAux = 0x0060844000000000 | ((Int64)iValue & (Int64)0xFFFFFFFF);
            myMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", ulAux.ToString(), "Set Profile Deceleration"));

            
            // Unlike the position function there is no profile velocity, setpoint or
            // absolute/relative parameter here; the call is followed only by the wait parameter.
            myMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x602C004000000003", "Call to Velocity Function"));

            // Any wait mode other than TargetReached selects the no-wait value.
            if (_waitMode == EVelocityFunctionWaitMode.TargetReached)
            {
                myMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x622C004000000000", "Velocity Parameter = Mode Wait Reached"));
            }
            else
            {
                myMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x622C004000000001", "Velocity Parameter = Mode None Wait"));
            }

           

            myMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x12C04400000003D", "Call to BIOS"));

            // Counts acceleration, deceleration, the function call, the wait parameter and the
            // final call; Size ends at 6 for a constant target and 7 for a register target.
            this.Size += 5;

            return myMacro;
        }

        public void RefreshFieldsVisibility()
        {
            // Self-assignment reruns the setter to reapply this instance's target choice to the
            // type-level grid metadata and refresh the grid.
            this.TargetVelocityMethod = this.TargetVelocityMethod;
        }

        #region PRIVATE METHODS


        /// <summary>
        /// List summary; empty when the target method is neither Constant nor Variable.
        /// </summary>
        private string GetDescription()
        {
            string sReturn = "";

            if (this.TargetVelocityMethod == EVelocityFunctionTargetVelocity.Constant)
            {
                sReturn = "Target Velocity: " + this.TargetVelocityConstant;
            }
            else if (TargetVelocityMethod == EVelocityFunctionTargetVelocity.Variable)
            {
                sReturn = "Target Velocity:" +
                    this.RegisterVelocityIndex + "-" + this.RegisterVelocitySubIndex;

            }

            return sReturn;

        }
      
        /// <summary>
        /// Changes whether the grid auto-generates a property by editing the DisplayAttribute that
        /// TypeDescriptor returns for the type, then asks the owner to rebuild the grid unless
        /// refreshes are suppressed.
        /// </summary>
        private void SetFieldVisible(string sPropertyName, Boolean bVisible)
        {
            // GRID
            DisplayAttribute myAttribute = (DisplayAttribute)TypeDescriptor.GetProperties(this.GetType())[sPropertyName].Attributes[typeof(DisplayAttribute)];

            // Has no visible effect until the grid regenerates its fields.
            myAttribute.AutoGenerateField = bVisible;


            // SE FUERZA LA ACTUALIZACIŃN DEL GRID
            if (this._bDelegateActive)
                this.Delegate();
        }

        /// <summary>
        /// Constant shows the constant field, Variable shows index and sub-index, and any other
        /// value hides all three.
        /// </summary>
        private void SetFieldsVisibilityByTargetCondition(EVelocityFunctionTargetVelocity targetCondition)
        {
            bool bTargetConstant = false;
            bool bTargetVariable = false;

            switch (targetCondition)
            {
                case EVelocityFunctionTargetVelocity.Constant:
                    bTargetConstant = true;
                    bTargetVariable = false;
                    break;
                case EVelocityFunctionTargetVelocity.Variable:
                    bTargetConstant = false;
                    bTargetVariable = true;
                    break;
            }

            // Mutes the refresh for the first two field changes.
            this._bDelegateActive = false;

            // FIELDS VISIBILITY UPDATE
            SetFieldVisible("TargetVelocityConstant", bTargetConstant);
            SetFieldVisible("RegisterVelocityIndex", bTargetVariable);
            // Turned back on so only the last change triggers the grid refresh; it remains true
            // afterward.
            this._bDelegateActive = true;
            SetFieldVisible("RegisterVelocitySubIndex", bTargetVariable);

        }
        #endregion
    }
}
