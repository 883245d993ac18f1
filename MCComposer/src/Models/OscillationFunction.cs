/*
 * Models a composer step that sets cyclic sync mode, then writes an amplitude and a frequency,
 * emitting three coded instructions. A new instance takes its defaults from the selected
 * controller's objects at index 0x2436, subindexes 0x02 and 0x03. A copy reuses the source's
 * controller and values instead. Amplitude and frequency are kept as text for editing and
 * converted to numbers only when getMacroCode runs. Description is rebuilt from the three values
 * on each read.
 */
using MCManager.Models;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Telerik.Windows.Controls;

namespace MCComposer.Models
{
    public class OscillationFunction : ViewModelBase, IComposerFunction
    {
        private OnChangedValuesDelegate _changedValuesDelegate;

        private bool _bIsActive;
        private ushort _u16Size;
        private string _sComment;
        private ushort _u16Instruction;
        private string _sLabel;
        private EOscillationType _oscillationType;
        private string _sAmplitude;
        private string _sFrequency;
        private bool _bDelegateActive;
        private MotionController _myMC;

        /// <summary>
        /// mc must be non-null and hold both objects read below. Their values are converted to a
        /// 16-bit and an 8-bit number and stored as text. _bDelegateActive is set only after these
        /// initial setters have run.
        /// </summary>
        public OscillationFunction(OnChangedValuesDelegate valuesDelegate, MotionController mc)
        {
            _changedValuesDelegate = valuesDelegate;
            _myMC = mc;
            this.Active = true;
            this.Label = "";
            this.OscillationType = EOscillationType.Sinusoidal;
            this.AmplitudeConstant = DataConverter.getNumericValueU16(_myMC.getObjectByIndex("0x2436", "0x02").Value).ToString();
            this.FrequencyConstant = DataConverter.getNumericValueU8(_myMC.getObjectByIndex("0x2436", "0x03").Value).ToString();
            this.getMacroCode();
            _bDelegateActive = true;
        }

        /// <summary>
        /// The controller is copied first so SelectedController survives; the values are taken from
        /// the source, not re-read from the controller. A null origin or another class is rethrown
        /// as a plain Exception.
        /// </summary>
        public OscillationFunction(IComposerFunction origin_func)
        {
            try
            {
                this._myMC = ((OscillationFunction)origin_func).SelectedController;
                this.Active = ((OscillationFunction)origin_func).Active;
                this.Delegate = ((OscillationFunction)origin_func).Delegate;
                this.Size = ((OscillationFunction)origin_func).Size;
                this.Comment = ((OscillationFunction)origin_func).Comment;
                this.Label = ((OscillationFunction)origin_func).Label;
                this.OscillationType = ((OscillationFunction)origin_func).OscillationType;
                this.AmplitudeConstant = ((OscillationFunction)origin_func).AmplitudeConstant;
                this.FrequencyConstant = ((OscillationFunction)origin_func).FrequencyConstant;
            }
            catch (Exception Ex)
            {
                throw new Exception("Unable to create function by copy");
            }
        }

        [Display(AutoGenerateField = false)]
        public MotionController SelectedController { get { return _myMC; } }
        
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
        public string Name { get { return "Oscillation Function"; } }


        [Display(AutoGenerateField = false)]
        public string Description
        {
            get { return GetDescription(); }
        }

        [Display(AutoGenerateField = false)]
        public EFunctionType Type { get { return EFunctionType.Oscillation; } }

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


        [Display(Name = "Type", Order = 1)]
        public EOscillationType OscillationType
        {
            get
            {
                return _oscillationType;
            }
            set
            {
                _oscillationType = value;
                this.OnPropertyChanged("OscillationType");
                this.OnPropertyChanged("Description");
            }
        }

        /// <summary>
        /// Stored as text and not validated here; it is parsed only in getMacroCode.
        /// </summary>
        [Display(Name = "Amplitude (c)", Order = 2)]
        public string AmplitudeConstant
        {
            get { return _sAmplitude; }
            set { _sAmplitude = value; this.OnPropertyChanged("AmplitudeConstant"); this.OnPropertyChanged("Description"); }
        }

        /// <summary>
        /// Same handling as AmplitudeConstant, but converted to an 8-bit value when code is built.
        /// </summary>
        [Display(Name = "Frequency (Hz)", Order = 3)]
        public string FrequencyConstant
        {
            get { return _sFrequency; }
            set { _sFrequency = value; this.OnPropertyChanged("FrequencyConstant"); this.OnPropertyChanged("Description"); }
        }

        #region methods
        /// <summary>
        /// Size starts at 0 and grows by one per coded instruction, ending at 3; the leading
        /// comment line is not counted.
        /// </summary>
        public EmclMacro getMacroCode()
        {
            EmclMacro f_cMacro = new EmclMacro();
            this.Size = 0;
            f_cMacro.Instructions.Add(new MacroInstruction("", "", "", _sComment));

            f_cMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x60601000000008", "Set mode of operation to cyclic sync"));
            this.Size += 1;

            // The cast keeps the low 16 bits of the converted amplitude (in an unchecked build).
            // The base's low 16 bits are zero, so the value lands there without carrying.
            UInt16 u16Amplitude = (UInt16)(DataConverter.getNumericValue16(_sAmplitude));

            UInt64 u64Code = 0x0224_3610_0000_0000;
            u64Code = u64Code + (UInt64)u16Amplitude;

            //Command: Set amplitude value
            string sCode = u64Code.ToString();
            f_cMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", sCode, "Set Amplitude"));
            this.Size++;

            // The cast to byte keeps only the low 8 bits of the converted frequency.
            byte u8Frequency = (byte)(DataConverter.getNumericValue8(_sFrequency));

            u64Code = 0x0324_3610_0000_0000;
            u64Code = u64Code + (UInt64)u8Frequency;

            sCode = u64Code.ToString();
            f_cMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", sCode, "Set Frequency"));
            this.Size++;

            return f_cMacro;
        }

        public void RefreshFieldsVisibility()
        {
            // Reassigning only raises change events for OscillationType and Description; no field
            // visibility depends on it.
            OscillationType = OscillationType;
        }
        private string GetDescription()
        {
            // For example "Type: Sinusoidal; Amplitude: 100; Frequency: 5"; both text values must
            // be non-null when this runs.
            return "Type: " + OscillationType.ToString() + "; Amplitude: " + AmplitudeConstant.ToString() + "; Frequency: " + FrequencyConstant.ToString();
        }
        /// <summary>
        /// Flips AutoGenerateField on the type-level DisplayAttribute of the named property, then
        /// calls Delegate unless _bDelegateActive is false.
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
