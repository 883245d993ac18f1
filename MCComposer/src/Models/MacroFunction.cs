/*
 * Models a composer step that emits one macro-control instruction (call, jump, repeat, return or
 * end program) and shows its settings in a property grid. The Action setter drives the rest. It
 * shows MacroNumber only for Call and Jump and NumRepetitions only for Repeat by rewriting their
 * DisplayAttribute, and fires the shared changed-values delegate once. It then refreshes
 * Description and regenerates the code so Size is current. getMacroCode reads the current action
 * and values and returns a comment line followed by at most one coded line.
 */
using MCManager.Models;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Telerik.Windows.Controls;

namespace MCComposer.Models
{
    public class MacroFunction : ViewModelBase, IComposerFunction
    {
        private OnChangedValuesDelegate _changedValuesDelegate;

        private bool _bIsActive;
        private ushort _u16Size;
        private string _sComment;
        private ushort _u16Instruction;
        private string _sLabel;
        private EMacroFunctionAction _macroAction;
        private Byte _u8MacroNumber;
        private Byte _u8NumRepetitions;
        /// <summary>
        /// Cleared by the Action setter around its first toggle, so only the second toggle calls
        /// Delegate.
        /// </summary>
        private bool _bDelegateActive;


        /// <summary>
        /// Delegate must be stored before Action is set, because the Action setter invokes it while
        /// toggling NumRepetitions. MacroNumber and NumRepetitions are set afterwards; they change
        /// no visibility.
        /// </summary>
        public MacroFunction(OnChangedValuesDelegate valuesDelegate)
        {
            _changedValuesDelegate = valuesDelegate;

            this.Active = true;
            this.Label = "";
            this.Action = EMacroFunctionAction.Call;
            this.MacroNumber = 0;
            this.NumRepetitions = 0;
            this.getMacroCode();
        }

        /// <summary>
        /// Delegate is copied before Action for the same reason as in the other constructor, so
        /// copying also fires the delegate once. A null origin or another class fails the cast and
        /// is rethrown as a plain Exception.
        /// </summary>
        public MacroFunction(IComposerFunction origin_func)
        {
            try
            {
                this.Active = ((MacroFunction)origin_func).Active;
                this.Delegate = ((MacroFunction)origin_func).Delegate;
                this.Size = ((MacroFunction)origin_func).Size;
                this.Comment = ((MacroFunction)origin_func).Comment;
                this.Label = ((MacroFunction)origin_func).Label;
                this.Action = ((MacroFunction)origin_func).Action;
                this.MacroNumber = ((MacroFunction)origin_func).MacroNumber;
                this.NumRepetitions = ((MacroFunction)origin_func).NumRepetitions;
            }
            catch (Exception Ex)
            {
                throw new Exception("Unable to create function by copy");
            }
        }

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
        public string Name { get { return "Macro Function"; } }


        [Display(AutoGenerateField = false)]
        public string Description
        {
            get { return GetDescription(); }
        }

        [Display(AutoGenerateField = false)]
        public EFunctionType Type { get { return EFunctionType.Macro; } }

        [Display(AutoGenerateField = false)]
        public string TypeString
        {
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

        /// <summary>
        /// RefreshProperties.All tells a property grid to requery every property after this one
        /// changes, so the new visibility is picked up.
        /// </summary>
        [RefreshProperties(RefreshProperties.All)]
        [Display(Name = "Action", Order = 1)]
        public EMacroFunctionAction Action
        {
            get
            {
                return _macroAction;
            }
            set
            {
                _macroAction = value; this.OnPropertyChanged("Action");

                _bDelegateActive = false;
                // Return and EndProgram hide both MacroNumber and NumRepetitions.
                SetFieldVisible("MacroNumber", value == EMacroFunctionAction.Call || value == EMacroFunctionAction.Jump);
                _bDelegateActive = true;

                SetFieldVisible("NumRepetitions", value == EMacroFunctionAction.Repeat);

                this.OnPropertyChanged("Description");
                // Called last, after the fields are set, so Size reflects the new action.
                this.getMacroCode();
            }
        }

        /// <summary>
        /// Hidden by its attribute until the Action setter shows it for Call or Jump. Editing it
        /// refreshes Description but does not regenerate code.
        /// </summary>
        [Display(Name = "Macro Number", Order = 2, AutoGenerateField = false, AutoGenerateFilter = false)]
        public Byte MacroNumber
        {
            get
            {
                return _u8MacroNumber;
            }
            set
            {
                _u8MacroNumber = value;
                this.OnPropertyChanged("MacroNumber");
                this.OnPropertyChanged("Description");
            }
        }

        /// <summary>
        /// Shown only while Action is Repeat; like MacroNumber, an edit refreshes Description but
        /// not the code.
        /// </summary>
        [Display(Name = "Num Repetitions", Order = 3, AutoGenerateField = false, AutoGenerateFilter = false)]
        public Byte NumRepetitions
        {
            get
            {
                return _u8NumRepetitions;
            }
            set
            {
                _u8NumRepetitions = value;
                this.OnPropertyChanged("NumRepetitions");
                this.OnPropertyChanged("Description");
            }
        }

        #region methods
        /// <summary>
        /// Starts with a comment-only line holding _sComment, then adds one coded line picked by
        /// the action. Call, Jump and Repeat add a byte to a base whose low byte is zero; Call with
        /// macro 7 gives 0x012C044000000007. Those three sums go through plain ToString(), so their
        /// strings are decimal with no 0x prefix. Return and EndProgram use fixed hex strings. An
        /// action outside the five yields only the comment line. Size is 1 in every case.
        /// </summary>
        public EmclMacro getMacroCode()
        {
            EmclMacro f_cMacro = new EmclMacro();
            f_cMacro.Instructions.Add(new MacroInstruction("", "", "", _sComment));
            if (_macroAction == EMacroFunctionAction.Call)
            {
                ulong u64Code = 0x012C_0440_0000_0000;
                u64Code = u64Code + _u8MacroNumber;
                string sCode = u64Code.ToString();
                f_cMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", sCode, "Macro Call to " + _u8MacroNumber.ToString()));
            }
            if (_macroAction == EMacroFunctionAction.Jump)
            {
                ulong u64Code = 0x032C_0440_0000_0000;
                u64Code = u64Code + _u8MacroNumber;
                string sCode = u64Code.ToString();
                f_cMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", sCode, "Macro Jump to " + _u8MacroNumber.ToString()));
            }
            if (_macroAction == EMacroFunctionAction.Repeat)
            {
                ulong u64Code = 0x0C2C_0240_0000_0000;
                u64Code = u64Code + _u8NumRepetitions;
                string sCode = u64Code.ToString();
                f_cMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", sCode, "Repeat " + _u8NumRepetitions.ToString() + " times"));
            }
            if (_macroAction == EMacroFunctionAction.Return)
            {
                string sCode = "0x22C044000000000";
                f_cMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", sCode, "Return"));
            }
            if (_macroAction == EMacroFunctionAction.EndProgram)
            {
                string sCode = "0x32C024000000000";
                f_cMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", sCode, "End Program"));
            }
            this.Size = 1;
            return f_cMacro;
        }

        public void RefreshFieldsVisibility()
        {
            // Self-assignment reruns the Action setter: visibility is reapplied, the delegate
            // fires and the code is regenerated.
            Action = Action;
        }

        private string GetDescription()
        {
            String sDescription = "";
            // Call and Jump append the macro number and Repeat the count; Repeat with 4 gives
            // "Action: Repeat; Repetitions: 4". Return, EndProgram and any other value show only
            // the action.
            switch (Action)
            {
                case EMacroFunctionAction.Call:
                    sDescription = "Action: "+Action.ToString() +"; Macro Number: " + MacroNumber.ToString();
                    break;
                case EMacroFunctionAction.EndProgram:
                    sDescription = "Action: " + Action.ToString();
                    break;
                case EMacroFunctionAction.Jump:
                    sDescription = "Action: " + Action.ToString() + "; Macro Number: " + MacroNumber.ToString();
                    break;
                case EMacroFunctionAction.Repeat:
                    sDescription = "Action: " + Action.ToString() + "; Repetitions: " + NumRepetitions.ToString();
                    break;
                case EMacroFunctionAction.Return:
                    sDescription = "Action: " + Action.ToString();
                    break;
                default:
                    sDescription = "Action: " + Action.ToString();
                    break;
            }
            return sDescription;
        }

        /// <summary>
        /// Flips AutoGenerateField on the type-level DisplayAttribute found through TypeDescriptor,
        /// then calls Delegate unless _bDelegateActive is false.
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
        #endregion
    }
}
