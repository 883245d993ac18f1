/*
 * Models a composer step that emits a fixed instruction sequence setting an axis parameter to ON
 * or OFF. The only variable part is that parameter. Position is its single editable field.
 * Changing Position refreshes Description, but the code is only rebuilt when getMacroCode is
 * called. This class toggles no field visibility and never invokes the changed-values delegate
 * itself.
 */
using MCManager.Models;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using Telerik.Windows.Data;
using Telerik.Windows.Controls;

namespace MCComposer.Models
{
    public class MotorFunction : ViewModelBase, IComposerFunction
    {
        private OnChangedValuesDelegate _changedValuesDelegate;

        private bool _bIsActive;
        private ushort _u16Size;
        private string _sComment;
        private ushort _u16Instruction;
        private string _sLabel;
        private EMotorPosition _position;

        /// <summary>
        /// The Position setter only raises change notifications; getMacroCode then sets Size to 3.
        /// </summary>
        public MotorFunction(OnChangedValuesDelegate valuesDelegate)
        {
            _changedValuesDelegate = valuesDelegate;

            this.Active = true;
            this.Label = "";
            this.Position = EMotorPosition.On;
            this.getMacroCode();
        }

        /// <summary>
        /// Copies every field from another MotorFunction; a null origin or another class fails the
        /// cast and is rethrown as a plain Exception.
        /// </summary>
        public MotorFunction(IComposerFunction origin_func)
        {
            try
            {
                this.Active = ((MotorFunction)origin_func).Active;
                this.Delegate = ((MotorFunction)origin_func).Delegate;
                this.Comment = ((MotorFunction)origin_func).Comment;
                this.Label = ((MotorFunction)origin_func).Label;
                this.Size = ((MotorFunction)origin_func).Size;
                this.Position = ((MotorFunction)origin_func).Position;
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
        public string Name { get { return "Motor Function"; } }


        [Display(AutoGenerateField = false)]
        public string Description
        {
            // For Position On this reads "Motor: On".
            get { return "Motor: " + Position.ToString(); }
        }

        [Display(AutoGenerateField = false)]
        public EFunctionType Type { get { return EFunctionType.Motor; } }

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

        [Display(Name = "Motor", Order = 1)]
        public EMotorPosition Position
        {
            get
            {
                return _position;
            }
            // Does not regenerate code or change Size; callers rebuild with getMacroCode.
            set
            {
                _position = value; this.OnPropertyChanged("Position");
                this.OnPropertyChanged("Description");
            }
        }

        #region methods
        /// <summary>
        /// Emits four instructions: a comment-only line, the axis call, the ON or OFF parameter and
        /// the BIOS call. Size is 3 because only the three coded lines count.
        /// </summary>
        public EmclMacro getMacroCode()
        {
            EmclMacro f_cMacro = new EmclMacro();
            f_cMacro.Instructions.Add(new MacroInstruction("", "", "", _sComment));
            f_cMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x602C004000000001", "Call to Axis Function"));
            // Any Position other than On takes the OFF branch.
            if (_position == EMotorPosition.On)
            {
                f_cMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x622C004000000001", "Axis Parameter: ON"));
            }
            else
            {
                f_cMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x622C004000000000", "Axis Parameter: OFF"));
            }
            f_cMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x12C04400000003D", "Call to BIOS"));
            this.Size = 3;

            return f_cMacro;
        }
        /// <summary>
        /// No field visibility here depends on Position, so there is nothing to reapply.
        /// </summary>
        public void RefreshFieldsVisibility()
        {
        }
        #endregion
    }
}
