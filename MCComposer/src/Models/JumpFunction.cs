/*
 * Models one composer step that emits an absolute jump as macro code and shows its editable
 * settings in a property grid. The jump type decides which of InstructionNumber and LabelName is
 * shown. The JumpType setter rewrites each field's DisplayAttribute, then calls the shared
 * changed-values delegate once so the view can rebuild. _bDelegateActive gates that callback and
 * is held false while a batch of changes is applied. getMacroCode builds the instruction list and
 * sets Size to the count of coded instructions it adds.
 */
using MCManager.Models;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Telerik.Windows.Controls;

namespace MCComposer.Models
{
    public class JumpFunction : ViewModelBase, IComposerFunction
    {
        private OnChangedValuesDelegate _changedValuesDelegate;

        private bool _bIsActive;
        private ushort _u16Size;
        private string _sComment;
        private ushort _u16Instruction;
        private string _sLabel;
        private EJumpFunctionType _jumpType;
        private string _sLabelName;
        private UInt32 _u32InstructionNumber;
        /// <summary>
        /// When false, SetFieldVisible still changes the attribute but skips the Delegate callback;
        /// the constructors and SetFieldsVisibilityByJumpType clear it around batches.
        /// </summary>
        private bool _bDelegateActive;
        private MotionController _myMC;

        /// <summary>
        /// _jumpType is written to the field, not through JumpType, so construction runs no
        /// visibility update and no callback. The getMacroCode call sets Size to 1.
        /// </summary>
        public JumpFunction(OnChangedValuesDelegate valuesDelegate, MotionController mc)
        {
            _changedValuesDelegate = valuesDelegate;
            _myMC = mc;
            _bDelegateActive = false;
            this.Active = true;
            this.Label = "";
            _jumpType = EJumpFunctionType.Instruction;
            _sLabelName = "";
            _u32InstructionNumber = 0;

            _bDelegateActive = true;
            this.getMacroCode();
        }

        /// <summary>
        /// Copies every setting from another JumpFunction, including the controller and delegate. A
        /// null origin or one of another class fails the cast, and that failure is rethrown as a
        /// plain Exception with a fixed message. _jumpType is assigned on the field, so the copy
        /// neither toggles visibility nor fires the delegate.
        /// </summary>
        public JumpFunction(IComposerFunction origin_func)
        {
            try
            {
                this._myMC = ((JumpFunction)origin_func).SelectedController;
                this.Active = ((JumpFunction)origin_func).Active;
                this.Delegate = ((JumpFunction)origin_func).Delegate;
                this.Comment = ((JumpFunction)origin_func).Comment;
                this.Label = ((JumpFunction)origin_func).Label;
                this.Size = ((JumpFunction)origin_func).Size;
                _bDelegateActive = false;
                this._jumpType = ((JumpFunction)origin_func).JumpType;
                this.LabelName = ((JumpFunction)origin_func).LabelName;
                this.InstructionNumber = ((JumpFunction)origin_func).InstructionNumber;
                _bDelegateActive = true;
            }
            catch (Exception Ex)
            {
                throw new Exception("Unable to create function by copy");
            }
        }

        [Display(AutoGenerateField = false)]
        public MotionController SelectedController{ get { return _myMC; } }

        [Display(AutoGenerateField = false)]
        public bool Active
        {
            get { return _bIsActive; }
            set
            {
                _bIsActive = value;
                this.OnPropertyChanged("Active");
            }
        }

        [Display(AutoGenerateField = false)]
        public OnChangedValuesDelegate Delegate
        {
            get { return _changedValuesDelegate; }
            set { _changedValuesDelegate = value; this.OnPropertyChanged("Delegate"); }
        }
        
        [Display(AutoGenerateField = false)]
        public string Name { get { return "Jump Function"; } }


        [Display(AutoGenerateField = false)]
        public string Description
        {
            // Instruction with number 12 gives "Type: Instruction; Number: 12", and Label with
            // name Loop gives "Type: Label; Name: Loop". Any other enum value leaves just "Type:
            // ".
            get
            {
                String jumpType = "Type: ";
                if (_jumpType == EJumpFunctionType.Instruction)
                {
                    jumpType += "Instruction; Number: " + _u32InstructionNumber.ToString();
                }
                else if (_jumpType == EJumpFunctionType.Label)
                {
                    jumpType += "Label; Name: " + _sLabelName;
                }
                return jumpType;
            }
        }
        
        [Display(AutoGenerateField = false)]
        public EFunctionType Type { get { return EFunctionType.Jump; } }

        [Display(AutoGenerateField = false)]
        public string TypeString
        {
            // Reflects on the enum field named by Type and returns its DescriptionAttribute text,
            // falling back to the enum name when there is none.
            get
            {
                String name = Type.ToString();
                var fi = Type.GetType().GetField(Type.ToString());
                var attributes = (System.ComponentModel.DescriptionAttribute[])fi.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
                if (attributes.Length > 0)
                {
                    name = attributes[0].Description;
                }
                return name;
            }
        }

        [Display(AutoGenerateField = false)]
        public ushort Instruction
        {
            get { return _u16Instruction; }
            set { _u16Instruction = value; this.OnPropertyChanged("Instruction"); }
        }

        [Display(AutoGenerateField = false)]
        public string Label
        {
            get { return _sLabel; }
            set { _sLabel = value; this.OnPropertyChanged("Label"); }
        }

        [Display(AutoGenerateField = false)]
        public ushort Size
        {
            get { return _u16Size; }
            set { _u16Size = value; this.OnPropertyChanged("Size"); }
        }

        [Display(AutoGenerateField = false)]
        public string Comment
        {
            get { return _sComment; }
            set { _sComment = value; this.OnPropertyChanged("Comment"); }
        }


        [Display(Name = "Jump type", Order = 1, AutoGenerateField = true)]
        public EJumpFunctionType JumpType
        {
            get
            {
                return _jumpType;
            }
            // The value is stored and Description raised before visibility is set, so anything the
            // delegate triggers already reads the new type.
            set
            {
                _jumpType = value; this.OnPropertyChanged("JumpType");
                this.OnPropertyChanged("Description");
                SetFieldsVisibilityByJumpType(value);
            }
        }

        [Display(Name = "Instruction #", Order = 2, AutoGenerateField = true)]
        public UInt32 InstructionNumber
        {
            get { return _u32InstructionNumber; }
            // Description is raised too because its text embeds the number; the macro code is not
            // rebuilt here.
            set { _u32InstructionNumber = value; this.OnPropertyChanged("InstructionNumber"); this.OnPropertyChanged("Description"); }
        }

        [Display(Name = "Label Name", Order = 3, AutoGenerateField = true)]
        public string LabelName
        {
            get { return _sLabelName; }
            set { _sLabelName = value; this.OnPropertyChanged("LabelName"); this.OnPropertyChanged("Description"); }
        }

        #region methods
        /// <summary>
        /// Emits a jump to position 0; other targets go through the overload.
        /// </summary>
        public EmclMacro getMacroCode()
        {
            return getMacroCode(0);
        }
        /// <summary>
        /// Returns a comment-only line carrying _sComment, then one coded line holding the fixed
        /// base plus the position. For position 5 the sum is 0x052C044000000005, and ToString("X")
        /// drops the leading zero, giving "0x52C044000000005". The base's low 32 bits are zero, so
        /// any uint position fits without carrying. Size is 1, counting only the coded line.
        /// </summary>
        public EmclMacro getMacroCode(uint u32JumpPosition)
        {
            EmclMacro f_cMacro = new EmclMacro
            {
                Instructions =
                {
                    new MacroInstruction("", "", "", _sComment),
                }
            };
            ulong u64Code = 0x052C_0440_0000_0000;
            u64Code = u64Code + u32JumpPosition;
            string sCode = "0x" + u64Code.ToString("X");
            f_cMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", sCode, "Absolute Jump to " + u32JumpPosition.ToString()));
            this.Size = 1;
            return f_cMacro;
        }

        /// <summary>
        /// Assigning JumpType to itself reruns the setter, reapplying visibility for the current
        /// type and firing the delegate once.
        /// </summary>
        public void RefreshFieldsVisibility()
        {
            JumpType = JumpType;
        }

        /// <summary>
        /// Looks up the DisplayAttribute through TypeDescriptor for the class type rather than this
        /// instance, and flips AutoGenerateField for the next generated layout. sPropertyName must
        /// name a property that carries a DisplayAttribute.
        /// </summary>
        private void SetFieldVisible(String sPropertyName, bool bVisible)
        {
            DisplayAttribute disAttrib = (DisplayAttribute)TypeDescriptor.GetProperties(this.GetType())[sPropertyName].Attributes[typeof(DisplayAttribute)];
            disAttrib.AutoGenerateField = bVisible;

            if (_bDelegateActive)
            {
                this.Delegate();
            }
        }

        /// <summary>
        /// Shows the field that matches the type and hides the other; any value other than
        /// Instruction is handled as Label. Only the second toggle calls the delegate. Both
        /// properties are raised afterwards so bound editors refresh. On exit _bDelegateActive is
        /// true, whatever it was on entry.
        /// </summary>
        private void SetFieldsVisibilityByJumpType(EJumpFunctionType value)
        {
            if (value == EJumpFunctionType.Instruction)
            {
                //otherwise it will invalidate EMC trigger twice and it will take way too long
                _bDelegateActive = false;

                SetFieldVisible("InstructionNumber", true);

                _bDelegateActive = true;

                SetFieldVisible("LabelName", false);
            }
            else // EJumpFunctionType.Label
            {
                //otherwise it will invalidate EMC trigger twice and it will take way too long
                _bDelegateActive = false;

                SetFieldVisible("InstructionNumber", false);

                _bDelegateActive = true;

                SetFieldVisible("LabelName", true);
            }
            OnPropertyChanged("InstructionNumber");
            OnPropertyChanged("LabelName");
        }
        #endregion
    }
}
