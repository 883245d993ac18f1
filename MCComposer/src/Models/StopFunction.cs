/*
 * Models a stop step in a composed macro. It holds an editable stop mode plus bookkeeping fields
 * (active flag, label, comment, size, instruction) and turns them into macro instructions through
 * getMacroCode. Every setter raises a property-change notification through ViewModelBase. The Mode
 * setter also refreshes Description, which is built from Mode. The first constructor fills in
 * defaults and runs getMacroCode once so Size gets its value; the second copies the settings of an
 * existing StopFunction.
 */
using MCManager.Models;
using System;
using Telerik.Windows.Controls;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;

namespace MCComposer.Models
{
    public class StopFunction : ViewModelBase, IComposerFunction
    {

        /// <summary>
        /// Callback supplied by the owner; it is kept here, exposed through Delegate and passed on
        /// when a function is copied.
        /// </summary>
        private OnChangedValuesDelegate _changedValuesDelegate;
        private bool _bIsActive;
        private ushort _u16Size;
        private string _sComment;
        private ushort _u16Instruction;
        private string _sLabel;
        private EStopFunctionMode _mode;


        #region Constructor

        public StopFunction(OnChangedValuesDelegate valuesDelegate)
        {
            _changedValuesDelegate = valuesDelegate;
            // Defaults for a new step are active, an empty label and Quickstop mode; Comment stays
            // null until set.
            this.Active = true;
            this.Label = "";
            this.Mode = EStopFunctionMode.Quickstop;

            // Run once so that Size holds its value; the returned macro is discarded.
            this.getMacroCode();
        }

        public StopFunction(IComposerFunction origin_func)
        {
            // Any failure in this block, such as origin_func being null or not a StopFunction,
            // surfaces as a generic Exception with a fixed message, and the original exception is
            // not kept.
            try
            {
                Active = ((StopFunction)origin_func).Active;
                Delegate = ((StopFunction)origin_func).Delegate;
                Size = ((StopFunction)origin_func).Size;
                Comment = ((StopFunction)origin_func).Comment;
                Label = ((StopFunction)origin_func).Label;
                Mode = ((StopFunction)origin_func).Mode;
            }
            catch (Exception)
            {
                throw new Exception("Unable to create function by copy");
            }
        }

        #endregion Constructor

        #region FunctionProperties

        /// <summary>
        /// AutoGenerateField = false keeps this property out of automatically generated editors;
        /// Mode is the only property in this class left visible there.
        /// </summary>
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
        public string Name { get { return "Stop Function"; } }

        [Display(AutoGenerateField = false)]
        public string Description
        {
            get { return GetDescription(); }
        }

        [Display(AutoGenerateField = false)]
        public EFunctionType Type
        {
            get { return EFunctionType.Stop; }
        }


        [Display(AutoGenerateField = false)]
        public string TypeString
        {
            get
            {
                // Uses the text of the enum member's DescriptionAttribute if it has one, otherwise
                // the member name; for example, EFunctionType.Stop with no such attribute yields
                // "Stop".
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

        [Display(Name = "Mode", Order = 1)]
        public EStopFunctionMode Mode
        {
            get
            {
                return _mode;
            }
            set
            {
                
                _mode = value;
                OnPropertyChanged("Mode");
                // Description is computed from Mode, so listeners are told that it changed too.
                OnPropertyChanged("Description");
            }
        }

        #endregion

        #region Methods

        public EmclMacro getMacroCode()
        {
            // The first entry carries only the comment text, with empty address fields.
            var macro = new EmclMacro();
            macro.Instructions.Add(new MacroInstruction("", "", "", this._sComment));

            macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x602C004000000006", "Call to Stop Function"));

            // The three checks are independent, and exactly one of them adds a parameter line for
            // each of Quickstop, Halt and Slowstop. That gives the order comment, call, mode
            // parameter, BIOS call.
            if (this._mode == EStopFunctionMode.Quickstop)
            {
                macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x622C004000000000", "Stop Parameter = Mode Quick Stop"));
            }

            if (this._mode == EStopFunctionMode.Halt)
            {
                macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x622C004000000001", "Stop Parameter = Mode Halt"));
            }

            if (this._mode == EStopFunctionMode.Slowstop)
            {
                macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x622C004000000002", "Stop Parameter = Mode Slow Stop"));
            }

            macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x12C04400000003D", "Call to BIOS"));
            // Size counts the instructions after the comment line: the call, the mode parameter
            // and the BIOS call make 3 for the handled modes.
            this.Size = 3;

            return macro;
        }

        /// <summary>
        /// Nothing in this class toggles field visibility, so the body is empty.
        /// </summary>
        public void RefreshFieldsVisibility()
        {
       
        }

        #endregion

        private string GetDescription()
        {
            // Example: Mode = Halt gives "Mode: Halt".
            return "Mode: "+Mode.ToString();
        }
    }
}
