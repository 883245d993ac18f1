/*
 * Holds the V102 program settings for one motion controller and moves them between the device,
 * bindable properties and an XML settings file. The constructor reads the product code first,
 * because that code keys every ParametersConverter lookup and decides the SMI22 shunt handling. It
 * then fills defaults for a virtual node, or reads each threshold, protection, gain and shunt
 * object from the network. Properties expose the shared fields with change notifications, convert
 * the minimum and maximum voltages and temperatures from stored thousandths to user units, and
 * keep each analog input's three mode flags mutually exclusive. LoadProgram converts the fields
 * back to native units and writes them register by register around a CommitParameters call.
 * SaveApplicationSettings and LoadApplicationSettings round-trip the same values through named XML
 * elements.
 */
#region Using Directives

using IxvaVex.ViewModels.ViewHelpers;
using MCLIB_NET;
using MCManager.Models;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using System;
using System.Linq.Expressions;
using System.Xml;

using MCObject = MCManager.Models.MCObject;
using MotionController = MCManager.Models.MotionController;
using ParametersConverter = IxvaVex.ViewModels.ViewHelpers.ParametersConverter;
using ResourceTexts = IxvaVex.Resources.ResourceTexts;

#endregion // Using Directives

namespace IxvaVex.ViewModels
{
    /// <summary>
    /// The fields below are the single copy of the settings: the constructor fills them, the
    /// properties expose them, and LoadProgram and SaveApplicationSettings read them. Most stored
    /// numbers are in user units (rpm, mA, mNm). The minimum and maximum voltages and temperatures
    /// are the exception: they are kept in thousandths and divided by 1000 in their getters.
    /// </summary>
    public class V102ViewModel : ProgramViewModel
    {
        #region Constants

        /// <summary>
        /// Pack URIs to images in the IxvaVex assembly, one image per output type.
        /// </summary>
        public const string OUTPUT_1_IMAGE_SOURCE = "/IxvaVex;component/Resources/Images/SpeedV100/V102/Outputs1.png";

        public const string OUTPUT_2_IMAGE_SOURCE = "/IxvaVex;component/Resources/Images/SpeedV100/V102/Outputs2.png";

        public const string OUTPUT_3_IMAGE_SOURCE = "/IxvaVex;component/Resources/Images/SpeedV100/V102/Outputs3.png";

        public const string OUTPUT_4_IMAGE_SOURCE = "/IxvaVex;component/Resources/Images/SpeedV100/V102/Outputs4.png";

        #endregion // Constants

        #region Members

        /// <summary>
        /// Not assigned anywhere in this class. LoadProgram copies the input 5 limits into it at
        /// the end of its try block, so it must be set before LoadProgram runs. If it is null
        /// there, the resulting exception lands in the catch and is shown as a load error.
        /// </summary>
        public MonitoringViewModel monitoringViewModel;

        /// <summary>
        /// Created in the constructor and owned by this view model. LoadProgram reads its four
        /// IsTypeNChecked flags to pick which set of 0x2C00 output values to write.
        /// </summary>
        private OutputsViewModel _outputsViewModel;

        /// <summary>
        /// Read once from object 0x1018 subindex 0x02. Its decimal text is the key passed to every
        /// ParametersConverter lookup, and it decides _bIsSmi22.
        /// </summary>
        private uint ProductCodeValue;

        private string _outputImageSource;

        /// <summary>
        /// Each flag that is false clears one bit of the polarity word that GetPolarityDriverValue
        /// builds: IN1 clears bit 0 and IN4 clears bit 3.
        /// </summary>
        private bool _isIN1HighActive;
        private bool _isIN2HighActive;
        private bool _isIN3HighActive;
        private bool _isIN4HighActive;
        /// <summary>
        /// Holding torque and both input 5 limits are converted with the "mNm" torque unit in
        /// LoadProgram. The input 6 limits are converted as velocities in rpm.
        /// </summary>
        private double _holdingTorque;
        private double _holdingTorqueMaximum;
        private double _input5MaxValue;
        private double _input5MinValue;
        private double _input6MaxValue;
        private double _input6MinValue;
        /// <summary>
        /// Three mode flags per input. The property setters clear the other two flags whenever one
        /// is set true. LoadProgram maps 0–10 V to "0", 0–5 V to "1" and PWM to "2", and also
        /// writes "0" when all three are false.
        /// </summary>
        private bool _isInput5_010V;
        private bool _isInput5_05V;
        private bool _isInput5_PWM;
        private bool _isInput6_010V;
        private bool _isInput6_05V;
        private bool _isInput6_PWM;

        /// <summary>
        /// Velocity window and threshold are held in whole rpm. The constructor converts them from
        /// native values and LoadProgram converts them back. The two time fields are raw 16-bit
        /// values that pass through unchanged.
        /// </summary>
        private double _dVelocityWindow;
        private ushort _u16VelocityWindowTime;
        private double _dVelocityThreshold;
        private ushort _u16VelocityThresholdTime;
        /// <summary>
        /// Maximum current in mA. It is read from 0x6073 through GetmACurrentFrom_native and
        /// written back through GetNativeCurrentFrom_mA.
        /// </summary>
        private double _dMaxCurrent;
        /// <summary>
        /// Stored in thousandths of a volt. MinimumSWVoltage and MaximumSWVoltage divide by 1000 on
        /// read and multiply by 1000 on write, so 8000 here shows as 8.
        /// </summary>
        private double _dMinimumSWVoltage;
        private double _dMaximumSWVoltage;
        /// <summary>
        /// Stored in thousandths of a degree, signed, so -40000 shows as -40 through
        /// MinimumSWTemperature.
        /// </summary>
        private double _dMinimumSWTemperature;
        private double _dMaximumSWTemperature;
        /// <summary>
        /// Unlike its neighbours this field is kept in volts. LoadProgram multiplies it by 1000
        /// before writing 0x2101 subindex 0x02.
        /// </summary>
        private double _dSWVoltage;
        /// <summary>
        /// Controller gains written unchanged to 0x2501 subindexes 0x01 to 0x03.
        /// </summary>
        private uint _u32ProportionalGain;
        private uint _u32IntegralGain;
        private uint _u32DerivativeGain;
        /// <summary>
        /// The constructor and LoadApplicationSettings always set these two flags as opposites.
        /// LoadProgram only reads _bIsShuntEnabled when it writes the shunt mode.
        /// </summary>
        private bool _bIsShuntDisabled;
        private bool _bIsShuntEnabled;
        /// <summary>
        /// Ballast threshold in mV and hysteresis as read from an 8-bit object. Both are written to
        /// the device only when IsSmi22 is true.
        /// </summary>
        private int _shuntBallastThreshold;
        private int _shuntHysteresis;
        /// <summary>
        /// True only when the product code equals 14403. It gates the shunt reads in the
        /// constructor and the shunt writes in LoadProgram.
        /// </summary>
        private bool _bIsSmi22;
        #endregion // Members

        #region Constructor

        /// <summary>
        /// Any exception escapes from this constructor. That includes a failed network read and a
        /// double.Parse or uint.Parse of a lookup result that is null or not numeric. Each
        /// readMCObjectFromNetwork result replaces the local object before its Value is converted.
        /// </summary>
        public V102ViewModel(MotionController motionController) : base(motionController)
        {
            _outputsViewModel = new OutputsViewModel(motionController);

            // The product code has to be read before anything that calls getParametersById,
            // because each of those calls passes ProductCodeValue.ToString() as the key.
            MCObject mcObjectPC = _motionController.getObjectByIndex("0x1018", "0x02");
            mcObjectPC = _motionController.readMCObjectFromNetwork(mcObjectPC);
            ProductCodeValue = DataConverter.getNumericValueU32(mcObjectPC.Value);
            ParametersConverter m_pcnv = ParametersConverter.Instance;

            if (ProductCodeValue == 14403) _bIsSmi22 = true;
            else                           _bIsSmi22 = false;

            // All four output types are selectable and type 1 starts selected. This matches the
            // image assigned on the next lines.
            _outputsViewModel.IsType1Enabled = true;
            _outputsViewModel.IsType2Enabled = true;
            _outputsViewModel.IsType3Enabled = true;
            _outputsViewModel.IsType4Enabled = true;

            _outputsViewModel.IsType1Checked = true;
            // Assigned to the field rather than the property, so no change notification is raised
            // while the object is still being built.
            _outputImageSource = OUTPUT_1_IMAGE_SOURCE;

            // _projName is not declared in this class. ProjectName reads and writes it.
            _projName = "V102";

            // All inputs start high active, so GetPolarityDriverValue returns 65535 until one of
            // them is cleared.
            _isIN1HighActive = true;
            _isIN2HighActive = true;
            _isIN3HighActive = true;
            _isIN4HighActive = true;

            // The upper bound shown for the holding torque comes from the product-specific
            // parameter table. HoldingTorque's setter does not clamp against it.
            _holdingTorqueMaximum = double.Parse(m_pcnv.getParametersById(ProductCodeValue.ToString(), "V102_HoldingTorqueMaximum"));
            _holdingTorque = 150d;

            _input5MaxValue = 0d;
            _input5MinValue = 1000d;

            _input6MaxValue = 4000d;
            _input6MinValue = 0d;

            // Set through the properties so the exclusivity logic runs, which leaves the 0–5 V and
            // PWM flags of both inputs false.
            IsInput5_010V = true;
            IsInput6_010V = true;

            // These protection defaults apply to virtual nodes. The network branch overwrites the
            // current, the minimum voltage, SWVoltage and both temperatures. It does not reread
            // the maximum voltage, so that value comes from this lookup in both cases.
            _dMaxCurrent = double.Parse(m_pcnv.getParametersById(ProductCodeValue.ToString(), "MaximumSystemCurrent"));
            _dMinimumSWVoltage = 8000d;
            _dMaximumSWVoltage = double.Parse(m_pcnv.getParametersById(ProductCodeValue.ToString(), "MaximumOverVoltageWarningLevel"));
            _dSWVoltage = double.Parse(m_pcnv.getParametersById(ProductCodeValue.ToString(), "OverVoltageWarningLevel"));
            // In thousandths of a degree, so these show as -40 and 110 through the temperature
            // properties.
            _dMinimumSWTemperature = -40000;
            _dMaximumSWTemperature = 110000;

            // Shunt starts disabled. Only the SMI22 network branch can switch it on, and only when
            // the device reports mode 1.
            _bIsShuntDisabled = true;
            _bIsShuntEnabled = false;

            // A virtual node has no device to read, so fixed defaults and table lookups stand in
            // for the network reads of the else branch.
            if (_motionController.OnlineInfo.IsVirtualNode)
            {
                _dVelocityWindow = 10d;
                _u16VelocityWindowTime = 10;
                _dVelocityThreshold = 10d;
                _u16VelocityThresholdTime = 100;

                // Gains come from the parameter table under V100 keys. The key text must match the
                // converter's entries exactly as written here.
                _u32ProportionalGain = uint.Parse(m_pcnv.getParametersById(ProductCodeValue.ToString(), "V100_ProportionalGain"));
                _u32IntegralGain = uint.Parse(m_pcnv.getParametersById(ProductCodeValue.ToString(), "V100_IntegralGain"));
                _u32DerivativeGain = uint.Parse(m_pcnv.getParametersById(ProductCodeValue.ToString(), "V100_DerativeGain"));

                // 78000 is in the same mV unit that the network branch reads from 0x2103 subindex
                // 0x04, which is 78 V.
                if (_bIsSmi22)
                {
                    _bIsShuntDisabled = true;
                    _bIsShuntEnabled = false;

                    _shuntBallastThreshold = 78000;
                    _shuntHysteresis = 5;
                }
            }
            else
            {
                // Each value is read from the object that LoadProgram later writes it back to. The
                // native velocity becomes an rpm string rounded to a whole number, which is then
                // parsed back to double. The text is formatted and parsed with the same current
                // culture.
                MCObject mc603d = _motionController.getObjectByIndex("0x606D", "0x00");
                mc603d = _motionController.readMCObjectFromNetwork(mc603d);
                _dVelocityWindow = double.Parse(GetrpmVelocityFrom_native(DataConverter.getNumericValueU16(mc603d.Value)));

                MCObject mc603e = _motionController.getObjectByIndex("0x606E", "0x00");
                mc603e = _motionController.readMCObjectFromNetwork(mc603e);
                _u16VelocityWindowTime = DataConverter.getNumericValueU16(mc603e.Value);

                MCObject mc603f = _motionController.getObjectByIndex("0x606F", "0x00");
                mc603f = _motionController.readMCObjectFromNetwork(mc603f);
                _dVelocityThreshold = double.Parse(GetrpmVelocityFrom_native(DataConverter.getNumericValueU16(mc603f.Value)));

                // Reads object 0x6070, which LoadProgram writes VelocityThresholdTime to.
                MCObject mc6040 = _motionController.getObjectByIndex("0x6070", "0x00");
                mc6040 = _motionController.readMCObjectFromNetwork(mc6040);
                _u16VelocityThresholdTime = DataConverter.getNumericValueU16(mc6040.Value);

                MCObject mc6041 = _motionController.getObjectByIndex("0x6073", "0x00");
                mc6041 = _motionController.readMCObjectFromNetwork(mc6041);
                // The native current is converted to mA and rounded to a whole number before it is
                // parsed.
                _dMaxCurrent = double.Parse(GetmACurrentFrom_native(DataConverter.getNumericValueU16(mc6041.Value)));

                MCObject mc2101_3 = _motionController.getObjectByIndex("0x2101", "0x03");
                mc2101_3 = _motionController.readMCObjectFromNetwork(mc2101_3);
                // Kept as the raw device value in thousandths of a volt, matching the 8000 default
                // of the virtual branch.
                _dMinimumSWVoltage = DataConverter.getNumericValueU32(mc2101_3.Value);

                MCObject mc2101_2 = _motionController.getObjectByIndex("0x2101", "0x02");
                mc2101_2 = _motionController.readMCObjectFromNetwork(mc2101_2);
                // Divided by 1000.0 to get volts, for example 48500 gives 48.5. This goes through the
                // property, so a change notification is raised. LoadProgram multiplies by 1000
                // again before writing.
                SWVoltage = DataConverter.getNumericValueU32(mc2101_2.Value) / 1000.0;

                // The temperatures are read as signed 32-bit values, so a minimum such as -40000
                // keeps its sign.
                MCObject mc20C2_3 = _motionController.getObjectByIndex("0x20C2", "0x03");
                mc20C2_3 = _motionController.readMCObjectFromNetwork(mc20C2_3);
                _dMinimumSWTemperature = DataConverter.getNumericValue32(mc20C2_3.Value);

                MCObject mc20C2_2 = _motionController.getObjectByIndex("0x20C2", "0x02");
                mc20C2_2 = _motionController.readMCObjectFromNetwork(mc20C2_2);
                _dMaximumSWTemperature = DataConverter.getNumericValue32(mc20C2_2.Value);

                MCObject mc2501_1 = _motionController.getObjectByIndex("0x2501", "0x01");
                mc2501_1 = _motionController.readMCObjectFromNetwork(mc2501_1);
                _u32ProportionalGain = DataConverter.getNumericValueU32(mc2501_1.Value);

                MCObject mc2501_2 = _motionController.getObjectByIndex("0x2501", "0x02");
                mc2501_2 = _motionController.readMCObjectFromNetwork(mc2501_2);
                _u32IntegralGain = DataConverter.getNumericValueU32(mc2501_2.Value);

                MCObject mc2501_3 = _motionController.getObjectByIndex("0x2501", "0x03");
                mc2501_3 = _motionController.readMCObjectFromNetwork(mc2501_3);
                _u32DerivativeGain = DataConverter.getNumericValueU32(mc2501_3.Value);

                // Shunt objects are read only for SMI22 devices. Other devices keep the disabled
                // defaults set above.
                if (_bIsSmi22)
                {
                    MCObject mc2103_shuntMode = _motionController.getObjectByIndex("0x2103", "0x01");
                    mc2103_shuntMode = _motionController.readMCObjectFromNetwork(mc2103_shuntMode);

                    // Mode byte 1 means enabled. Any other value, including 0, leaves the shunt
                    // disabled.
                    if (DataConverter.getNumericValueU8(mc2103_shuntMode.Value) == 1)
                    {
                        _bIsShuntDisabled = false;
                        _bIsShuntEnabled = true;
                    }
                    else
                    {
                        _bIsShuntDisabled = true;
                        _bIsShuntEnabled = false;
                    }

                    // Subindex 0x04 holds the threshold and 0x03 the hysteresis. LoadProgram
                    // writes them after the mode, in the order 0x01, 0x04, 0x03.
                    MCObject mc2103_ballastThreshold = _motionController.getObjectByIndex("0x2103", "0x04");
                    mc2103_ballastThreshold = _motionController.readMCObjectFromNetwork(mc2103_ballastThreshold);
                    _shuntBallastThreshold = DataConverter.getNumericValue32(mc2103_ballastThreshold.Value); // value in [mV]

                    MCObject mc2103_u8Hyst = _motionController.getObjectByIndex("0x2103", "0x03");
                    mc2103_u8Hyst = _motionController.readMCObjectFromNetwork(mc2103_u8Hyst);
                    _shuntHysteresis = DataConverter.getNumericValueU8(mc2103_u8Hyst.Value);
                }
            }
        }

        #endregion // Constructor

        #region Properties

        /// <summary>
        /// Like most properties below, the setter stores the value without range checks and raises
        /// a change notification through the expression overload.
        /// </summary>
        public OutputsViewModel OutputsViewModel
        {
            get
            {
                return _outputsViewModel;
            }
            set
            {
                _outputsViewModel = value;
                OnPropertyChanged(() => OutputsViewModel);
            }
        }

        /// <summary>
        /// Only the type 1 image is assigned inside this class, by the constructor.
        /// </summary>
        public string OutputImageSource
        {
            get
            {
                return _outputImageSource;
            }
            set
            {
                _outputImageSource = value;
                OnPropertyChanged(() => OutputImageSource);
            }
        }

        public string ProjectName
        {
            get
            {
                return _projName;
            }
            set
            {
                _projName = value;
                OnPropertyChanged(() => ProjectName);
            }
        }

        /// <summary>
        /// The four IN high-active flags are also written by LoadApplicationSettings. They only
        /// reach the device through the polarity word in LoadProgram.
        /// </summary>
        public bool IsIN1HighActive
        {
            get
            {
                return _isIN1HighActive;
            }
            set
            {
                _isIN1HighActive = value;
                OnPropertyChanged(() => IsIN1HighActive);
            }
        }

        public bool IsIN2HighActive
        {
            get
            {
                return _isIN2HighActive;
            }
            set
            {
                _isIN2HighActive = value;
                OnPropertyChanged(() => IsIN2HighActive);
            }
        }

        public bool IsIN3HighActive
        {
            get
            {
                return _isIN3HighActive;
            }
            set
            {
                _isIN3HighActive = value;
                OnPropertyChanged(() => IsIN3HighActive);
            }
        }

        public bool IsIN4HighActive
        {
            get
            {
                return _isIN4HighActive;
            }
            set
            {
                _isIN4HighActive = value;
                OnPropertyChanged(() => IsIN4HighActive);
            }
        }

        /// <summary>
        /// Read from the parameter table in the constructor. Nothing in this class enforces
        /// HoldingTorque ≤ HoldingTorqueMaximum.
        /// </summary>
        public double HoldingTorqueMaximum
        {
            get
            {
                return _holdingTorqueMaximum;
            }
            set
            {
                _holdingTorqueMaximum = value;
                OnPropertyChanged(() => HoldingTorqueMaximum);
            }
        }

        /// <summary>
        /// Holding torque in mNm, written to 0x2C00 subindex 0x14 after conversion to native
        /// torque.
        /// </summary>
        public double HoldingTorque
        {
            get
            {
                return _holdingTorque;
            }
            set
            {
                _holdingTorque = value;
                OnPropertyChanged(() => HoldingTorque);
            }
        }

        /// <summary>
        /// The input 5 limits are converted as torque in mNm when written to subindexes 0x16 and
        /// 0x17. LoadProgram also copies them to monitoringViewModel.
        /// </summary>
        public double Input5MaxValue
        {
            get
            {
                return _input5MaxValue;
            }
            set
            {
                _input5MaxValue = value;
                OnPropertyChanged(() => Input5MaxValue);
            }
        }

        public double Input5MinValue
        {
            get
            {
                return _input5MinValue;
            }
            set
            {
                _input5MinValue = value;
                OnPropertyChanged(() => Input5MinValue);
            }
        }

        /// <summary>
        /// The input 6 limits are converted as velocity in rpm when written to subindexes 0x19 and
        /// 0x1A.
        /// </summary>
        public double Input6MaxValue
        {
            get
            {
                return _input6MaxValue;
            }
            set
            {
                _input6MaxValue = value;
                OnPropertyChanged(() => Input6MaxValue);
            }
        }

        public double Input6MinValue
        {
            get
            {
                return _input6MinValue;
            }
            set
            {
                _input6MinValue = value;
                OnPropertyChanged(() => Input6MinValue);
            }
        }

        /// <summary>
        /// Setting true clears the sibling flags through their setters. Those setters receive false
        /// and do not cascade further, so the recursion stops after one level. Setting false clears
        /// only this flag, which can leave all three false; LoadProgram then writes mode "0".
        /// </summary>
        public bool IsInput5_010V
        {
            get
            {
                return _isInput5_010V;
            }
            set
            {
                _isInput5_010V = value;
                OnPropertyChanged(() => IsInput5_010V);
                if (_isInput5_010V)
                {
                    IsInput5_05V = false;
                    IsInput5_PWM = false;
                }
            }
        }

        /// <summary>
        /// Same exclusivity as IsInput5_010V. For example, setting this true after 0–10 V was
        /// selected leaves only 0–5 V set, and LoadProgram writes "1" to subindex 0x15.
        /// </summary>
        public bool IsInput5_05V
        {
            get
            {
                return _isInput5_05V;
            }
            set
            {
                _isInput5_05V = value;
                OnPropertyChanged(() => IsInput5_05V);
                if (_isInput5_05V)
                {
                    IsInput5_010V = false;
                    IsInput5_PWM = false;
                }
            }
        }

        /// <summary>
        /// Selecting PWM maps to "2" in subindex 0x15 and clears both voltage modes.
        /// </summary>
        public bool IsInput5_PWM
        {
            get
            {
                return _isInput5_PWM;
            }
            set
            {
                _isInput5_PWM = value;
                OnPropertyChanged(() => IsInput5_PWM);
                if (_isInput5_PWM)
                {
                    IsInput5_010V = false;
                    IsInput5_05V = false;
                }
            }
        }

        /// <summary>
        /// Input 6 mirrors the input 5 flags. Its selected mode is written to 0x2C00 subindex 0x18.
        /// </summary>
        public bool IsInput6_010V
        {
            get
            {
                return _isInput6_010V;
            }
            set
            {
                _isInput6_010V = value;
                OnPropertyChanged(() => IsInput6_010V);
                if (_isInput6_010V)
                {
                    IsInput6_05V = false;
                    IsInput6_PWM = false;
                }
            }
        }

        public bool IsInput6_05V
        {
            get
            {
                return _isInput6_05V;
            }
            set
            {
                _isInput6_05V = value;
                OnPropertyChanged(() => IsInput6_05V);
                if (_isInput6_05V)
                {
                    IsInput6_010V = false;
                    IsInput6_PWM = false;
                }
            }
        }

        public bool IsInput6_PWM
        {
            get
            {
                return _isInput6_PWM;
            }
            set
            {
                _isInput6_PWM = value;
                OnPropertyChanged(() => IsInput6_PWM);
                if (_isInput6_PWM)
                {
                    IsInput6_010V = false;
                    IsInput6_05V = false;
                }
            }
        }

        /// <summary>
        /// In whole rpm, converted to native units when written to 0x606D.
        /// </summary>
        public double VelocityWindow
        {
            get
            {
                return _dVelocityWindow;
            }
            set
            {
                _dVelocityWindow = value;
                OnPropertyChanged(() => VelocityWindow);
            }
        }

        /// <summary>
        /// Raw 16-bit value written unchanged to 0x606E.
        /// </summary>
        public ushort VelocityWindowTime
        {
            get
            {
                return _u16VelocityWindowTime;
            }
            set
            {
                _u16VelocityWindowTime = value;
                OnPropertyChanged(() => VelocityWindowTime);
            }
        }

        public double VelocityThreshold
        {
            get
            {
                return _dVelocityThreshold;
            }
            set
            {
                _dVelocityThreshold = value;
                OnPropertyChanged(() => VelocityThreshold);
            }
        }

        public ushort VelocityThresholdTime
        {
            get
            {
                return _u16VelocityThresholdTime;
            }
            set
            {
                _u16VelocityThresholdTime = value;
                OnPropertyChanged(() => VelocityThresholdTime);
            }
        }

        /// <summary>
        /// In mA. It is compared with nothing here, and it is converted to the rated native unit
        /// when written to 0x6073.
        /// </summary>
        public double MaxCurrent
        {
            get
            {
                return _dMaxCurrent;
            }
            set
            {
                _dMaxCurrent = value;
                OnPropertyChanged(() => MaxCurrent);
            }
        }

        /// <summary>
        /// Read-only and not notified. The fallback of 25000 applies only when no controller is
        /// set. Otherwise the settings value is returned without the division by 1000 that the
        /// voltage and temperature limits use.
        /// </summary>
        public double MaximumHWPeakCurrent
        {
            get {
                if (_motionController == null)
                {
                    return 25000d;
                }

                return _motionController.ConfigHelperSync.SystemProtectionSettings.MaximumHWPeakCurrent; }
        }

        /// <summary>
        /// The hardware minimum is stored in thousandths and divided here. The fallback of 8
        /// matches the 8000 default of the software minimum.
        /// </summary>
        public double MinimumHWVoltage
        {
            get {
                if (_motionController == null)
                {
                    return 8d;
                }

                return _motionController.ConfigHelperSync.SystemProtectionSettings.MinimumHWVoltage / 1000.0d; 
            }
        }

        /// <summary>
        /// Converts at the boundary. For example, setting 12.5 stores 12500, and LoadProgram writes
        /// Convert.ToInt32(12500) = 12500 to 0x2101 subindex 0x03.
        /// </summary>
        public double MinimumSWVoltage
        {
            get
            {
                return _dMinimumSWVoltage / 1000d;
            }
            set
            {
                _dMinimumSWVoltage = value * 1000;
                OnPropertyChanged(() => MinimumSWVoltage);
            }
        }

        /// <summary>
        /// Same thousandths scaling as MinimumSWVoltage. LoadProgram does not write this value; it
        /// is only saved and restored.
        /// </summary>
        public double MaximumSWVoltage
        {
            get
            {
                return _dMaximumSWVoltage / 1000d;
            }
            set
            {
                _dMaximumSWVoltage = value * 1000;
                OnPropertyChanged(() => MaximumSWVoltage);
            }
        }

        /// <summary>
        /// Already in volts, so there is no scaling here. It raises its notification by string name
        /// instead of the expression overload.
        /// </summary>
        public double SWVoltage
        {
            get
            {
                return _dSWVoltage;
            }
            set
            {
                _dSWVoltage = value;
                OnPropertyChanged("SWVoltage");
            }
        }

        /// <summary>
        /// Returns -40 without a controller. Otherwise the stored thousandths are divided by 1000.
        /// </summary>
        public double MinimumHWTemperature
        {
            get {
                if (_motionController == null)
                {
                    return -40d;
                }

                return (_motionController.ConfigHelperSync.SystemProtectionSettings
                    .MinimumHWTemperature / 1000.0d); }
        }

        /// <summary>
        /// The field is a double, so dividing by the integer 1000 is still floating-point division;
        /// -40000 gives -40. The setter scales back, so -12.5 stores -12500.
        /// </summary>
        public double MinimumSWTemperature
        {
            get
            {
                return _dMinimumSWTemperature / 1000;
            }
            set
            {
                _dMinimumSWTemperature = value * 1000;
                OnPropertyChanged(() => MinimumSWTemperature);
            }
        }

        /// <summary>
        /// Written to 0x20C2 subindex 0x02 as the stored thousandths, rounded by Convert.ToInt32.
        /// </summary>
        public double MaximumSWTemperature
        {
            get
            {
                return _dMaximumSWTemperature / 1000;
            }
            set
            {
                _dMaximumSWTemperature = value * 1000;
                OnPropertyChanged(() => MaximumSWTemperature);
            }
        }

        /// <summary>
        /// Each gain setter only stores and notifies. LoadProgram writes the three gains as their
        /// decimal text.
        /// </summary>
        public uint ProportionalGain
        {
            get
            {
                return _u32ProportionalGain;
            }
            set
            {
                _u32ProportionalGain = value;
                OnPropertyChanged(() => ProportionalGain);
            }
        }

        public uint IntegralGain
        {
            get
            {
                return _u32IntegralGain;
            }
            set
            {
                _u32IntegralGain = value;
                OnPropertyChanged(() => IntegralGain);
            }
        }

        public uint DerivativeGain
        {
            get
            {
                return _u32DerivativeGain;
            }
            set
            {
                _u32DerivativeGain = value;
                OnPropertyChanged(() => DerivativeGain);
            }
        }

        /// <summary>
        /// Unlike the hardware limits above, these range getters have no null check, so they need a
        /// controller. The native limit from the threshold settings is converted to the user
        /// velocity unit.
        /// </summary>
        public double VelocityWindowMinValue
        {
            get
            {
                return _motionController.UnitsConverter.
                    GetVelocityUserValue(_motionController.ConfigHelperSync.ThresholdsSettings.VelocityWindowMinValue);
            }
        }

        public double VelocityWindowMaxValue
        {
            get
            {
                return _motionController.UnitsConverter.
                    GetVelocityUserValue(_motionController.ConfigHelperSync.ThresholdsSettings.VelocityWindowMaxValue);
            }
        }

        /// <summary>
        /// The time limits are returned as raw ushort values with no unit conversion, matching the
        /// raw time fields.
        /// </summary>
        public ushort VelocityWindowTimeMinValue
        {
            get
            {
                return _motionController.ConfigHelperSync.ThresholdsSettings.VelocityWindowTimeMinValue;
            }
        }

        public ushort VelocityWindowTimeMaxValue
        {
            get
            {
                return _motionController.ConfigHelperSync.ThresholdsSettings.VelocityWindowTimeMaxValue;
            }
        }

        public double VelocityThresholdMinValue
        {
            get
            {
                return _motionController.UnitsConverter.
                    GetVelocityUserValue(_motionController.ConfigHelperSync.ThresholdsSettings.VelocityThresholdMinValue);
            }
        }

        public double VelocityThresholdMaxValue
        {
            get
            {
                return _motionController.UnitsConverter.
                    GetVelocityUserValue(_motionController.ConfigHelperSync.ThresholdsSettings.VelocityThresholdMaxValue);
            }
        }

        public ushort VelocityThresholdTimeMinValue
        {
            get
            {
                return _motionController.ConfigHelperSync.ThresholdsSettings.VelocityThresholdTimeMinValue;
            }
        }

        public ushort VelocityThresholdTimeMaxValue
        {
            get
            {
                return _motionController.ConfigHelperSync.ThresholdsSettings.VelocityThresholdTimeMaxValue;
            }
        }

        /// <summary>
        /// Notified by string name. Setting this does not change IsShuntEnabled.
        /// </summary>
        public bool IsShuntDisabled
        {
            get
            {
                return _bIsShuntDisabled;
            }
            set
            {
                _bIsShuntDisabled = value;
                OnPropertyChanged("IsShuntDisabled");
            }
        }

        public bool IsShuntEnabled
        {
            get
            {
                return _bIsShuntEnabled;
            }
            set
            {
                _bIsShuntEnabled = value;
                OnPropertyChanged("IsShuntEnabled");
            }
        }

        /// <summary>
        /// In mV, as read from 0x2103 subindex 0x04 and written back unchanged.
        /// </summary>
        public int ShuntBallastThreshold
        {
            get
            {
                return _shuntBallastThreshold;
            }
            set
            {
                _shuntBallastThreshold = value;
                OnPropertyChanged("ShuntBallastThreshold");
            }
        }

        public int ShuntHysteresis
        {
            get
            {
                return _shuntHysteresis;
            }
            set
            {
                _shuntHysteresis = value;
                OnPropertyChanged("ShuntHysteresis");
            }
        }

        /// <summary>
        /// LoadProgram checks this property, not the field, before writing the shunt objects, so
        /// setting it changes whether those writes happen.
        /// </summary>
        public bool IsSmi22
        {
            get
            {
                return _bIsSmi22;
            }
            set
            {
                _bIsSmi22 = value;
                OnPropertyChanged("IsSmi22");
            }
        }
        #endregion // Properties

        #region Private Methods

        /// <summary>
        /// Starts from 0xFFFF and clears one low bit for each input that is not high active. Bits 4
        /// to 15 always stay set. For example, with IN2 and IN4 low active: 0xFFFF &amp; ~0x2 &amp;
        /// ~0x8 = 0xFFF5, returned as "65525".
        /// </summary>
        private string GetPolarityDriverValue()
        {
            ushort driverPolarity = 0xFFFF;
            const int BINARY_TO_DECIMAL_BASE = 2;

            if (!_isIN1HighActive)
            {
                // Convert.ToUInt16 with base 2 turns "0001" into 1. The complement is cast back to
                // ushort so the AND keeps all 16 bits.
                driverPolarity &= (ushort)~Convert.ToUInt16("0001", BINARY_TO_DECIMAL_BASE);
            }

            if (!_isIN2HighActive)
            {
                driverPolarity &= (ushort)~Convert.ToUInt16("0010", BINARY_TO_DECIMAL_BASE);
            }

            if (!_isIN3HighActive)
            {
                driverPolarity &= (ushort)~Convert.ToUInt16("0100", BINARY_TO_DECIMAL_BASE);
            }

            if (!_isIN4HighActive)
            {
                driverPolarity &= (ushort)~Convert.ToUInt16("1000", BINARY_TO_DECIMAL_BASE);
            }

            return driverPolarity.ToString();
        }

        /// <summary>
        /// Converts a torque in mNm to the controller's native torque value and returns it as text
        /// for WriteRegister.
        /// </summary>
        private string GetNativeTorqueFrom_mNm(double torque_mNm)
        {
            return _motionController.UnitsConverter.torqueUserToNative(torque_mNm, "mNm").ToString();
        }

        private string GetNativeCurrentFrom_mNm(double torque_mNm)
        {
            return _motionController.UnitsConverter.torqueUserToNative(torque_mNm, "mNm").ToString();
        }

        /// <summary>
        /// Reads the cached SyncValue of 0x2A1F subindex 0x01, without a network read, and
        /// multiplies it by the time converted to seconds. For example, 500 µs with a value of
        /// 20000 gives 0.0005 × 20000 = 10. Math.Round uses round-half-to-even, so 2.5 becomes 2.
        /// </summary>
        private string GetActiveCountsFrom_us(double time_us)
        {
            uint uManagerCycleTime_us = DataConverter.getNumericValueU32(_motionController.getObjectByIndex("0x2A1F", "0x01").SyncValue);
            return Math.Round(time_us * Math.Pow(10, -6) * uManagerCycleTime_us).ToString();
        }

        /// <summary>
        /// Divides the cached value of 0x2A0B subindex 0x01 by the frequency after promoting it to
        /// double. For example, 20000 / 1000 Hz gives "20". A frequency of 0 does not throw,
        /// because floating-point division yields infinity.
        /// </summary>
        private string GetActiveCountsFrom_Hz(double time_Hz)
        {
            UInt32 uManagerCycleTime_Hz = DataConverter.getNumericValueU32(_motionController.getObjectByIndex("0x2A0B", "0x01").SyncValue);
            return Math.Round(uManagerCycleTime_Hz / time_Hz).ToString();
        }

        /// <summary>
        /// Converts rpm to native velocity without rounding. The string keeps whatever fraction the
        /// converter returns.
        /// </summary>
        private string GetNativeVelocityFrom_rpm(double velocity_rpm)
        {
            return _motionController.UnitsConverter.velocityUserToNative(velocity_rpm, "rpm").ToString();
        }

        /// <summary>
        /// Rounds to whole rpm before formatting, so the constructor's velocity fields only ever
        /// hold integers after a network read.
        /// </summary>
        private string GetrpmVelocityFrom_native(double velocity_native)
        {
            return Math.Round(_motionController.UnitsConverter.velocityNativeToUser(velocity_native, "rpm")).ToString();
        }

        /// <summary>
        /// Converts an acceleration given in rpm/s to native units as text.
        /// </summary>
        private string GetNativeAccelerationFrom_rpm_s(double acceleration_rpm_s)
        {
            return _motionController.UnitsConverter.accelerationUserToNative(acceleration_rpm_s, "rpm/s").ToString();
        }

        /// <summary>
        /// Converts mA to the rated native current and rounds it to a whole number, because the
        /// value goes to 16-bit object 0x6073.
        /// </summary>
        private string GetNativeCurrentFrom_mA(double current_mA)
        {
            return Math.Round(_motionController.UnitsConverter.currentValueToRated(current_mA)).ToString();
        }

        /// <summary>
        /// The inverse of GetNativeCurrentFrom_mA, also rounded to a whole number.
        /// </summary>
        private string GetmACurrentFrom_native(double current_native)
        {
            return Math.Round(_motionController.UnitsConverter.currentRatedToValue(current_native)).ToString();
        }

        /// <summary>
        /// Sets the object's string Value, writes it with confirmation, then updates the
        /// controller's stored network value. Exceptions are not caught here: LoadProgram reports
        /// them through its catch, and LoadApplicationSettings lets them propagate.
        /// </summary>
        private void WriteRegister(string index, string subindex, string value)
        {
            MCObject mcObject = _motionController.getObjectByIndex(index, subindex);
            mcObject.Value = value;
            _motionController.writeMCObjectToNetworkConfirmed(mcObject);
            _motionController.setControllerNetworkValue(mcObject);
        }

        #endregion // Private Methods

        #region Public Methods 

        public override string GetProgramTitle()
        {
            return ResourceTexts.V102;
        }

        /// <summary>
        /// Drive-information polling is switched off for the whole write sequence. The catch
        /// handles every exception from the try block, so polling is switched back on after a
        /// failed write too.
        /// </summary>
        public override void LoadProgram()
        {
            Statusbar.Instance.CanPoolDriveInformation = false;
            base.LoadProgram();

            if (_motionController != null)
            {
                try
                {
                    // The state machine is moved to ReadyToSwitchOn unless the drive is already in
                    // OperationEnabled or QuickStopActive. In those two states the parameters are
                    // written without a state change.
                    EStateMachineStatusManaged status = _motionController.getCurrentState();
                    if (status != EStateMachineStatusManaged.OperationEnabled && status != EStateMachineStatusManaged.QuickStopActive)
                    {
                        _motionController.setStateMachine(EStateMachineStatusManaged.ReadyToSwitchOn);
                    }

                    // Writes go to the same objects the constructor read, converted back to native
                    // units.
                    WriteRegister("0x606D", "0x00", GetNativeVelocityFrom_rpm(_dVelocityWindow));
                    WriteRegister("0x606E", "0x00", _u16VelocityWindowTime.ToString());
                    WriteRegister("0x606F", "0x00", GetNativeVelocityFrom_rpm(_dVelocityThreshold));
                    WriteRegister("0x6070", "0x00", _u16VelocityThresholdTime.ToString());
                    WriteRegister("0x6073", "0x00", GetNativeCurrentFrom_mA(_dMaxCurrent));
                    // Temperatures and the minimum voltage are sent as the stored thousandths.
                    // SWVoltage is scaled here instead, so 48.5 becomes 48500. Convert.ToInt32
                    // rounds to the nearest integer, with ties to even.
                    WriteRegister("0x20C2", "0x02", Convert.ToInt32(_dMaximumSWTemperature).ToString());
                    WriteRegister("0x20C2", "0x03", Convert.ToInt32(_dMinimumSWTemperature).ToString());
                    WriteRegister("0x2101", "0x02", Convert.ToInt32(SWVoltage * 1000).ToString());
                    WriteRegister("0x2101", "0x03", Convert.ToInt32(_dMinimumSWVoltage).ToString());
                    WriteRegister("0x2501", "0x01", _u32ProportionalGain.ToString());
                    WriteRegister("0x2501", "0x02", _u32IntegralGain.ToString());
                    WriteRegister("0x2501", "0x03", _u32DerivativeGain.ToString());

                    if (IsSmi22) // SMI22 has regen resistor
                    {
                        // Mode 1 enables the shunt and 0 disables it, matching the constructor's
                        // read. The threshold in mV and the hysteresis follow unchanged.
                        WriteRegister("0x2103", "0x01", (_bIsShuntEnabled ? 1 : 0).ToString());
                        WriteRegister("0x2103", "0x04", _shuntBallastThreshold.ToString());
                        WriteRegister("0x2103", "0x03", _shuntHysteresis.ToString());
                    }

                    // After the writes, these categories are read back from the controller through
                    // CategoryHelper.
                    CategoryHelper.ReadParametersFromCategory(Category.Motor, _motionController);
                    CategoryHelper.ReadParametersFromCategory(Category.GenericMCObjects, _motionController);
                    CategoryHelper.ReadParametersFromCategory(Category.GenericMCObjects, _motionController);
                    CategoryHelper.ReadParametersFromCategory(Category.GenericMCObjects, _motionController);
                    CategoryHelper.ReadParametersFromCategory(Category.GenericMCObjects, _motionController);
                    CategoryHelper.ReadParametersFromCategory(Category.CurrentLoop, _motionController);

                    // The branches are tested in order 1 to 4, so only the first checked type is
                    // written. If no type is checked, subindexes 0x01 to 0x05 of 0x2C00 are left
                    // as they were.
                    if (_outputsViewModel.IsType1Checked)
                    {
                        // Type 1 writes a pulse time in µs converted to counts and a PWM frequency
                        // converted to counts. Subindex 0x03 gets a fixed 0.
                        WriteRegister("0x2C00", "0x01", "1");
                        WriteRegister("0x2C00", "0x02", GetActiveCountsFrom_us(_outputsViewModel.T1O1Pulse));
                        WriteRegister("0x2C00", "0x03", "0");
                        WriteRegister("0x2C00", "0x04", GetActiveCountsFrom_Hz(_outputsViewModel.T1O2PWMFreq));
                        WriteRegister("0x2C00", "0x05", GetNativeTorqueFrom_mNm(_outputsViewModel.T1O2S2Torque));

                    }
                    else if (_outputsViewModel.IsType2Checked)
                    {
                        WriteRegister("0x2C00", "0x01", "2");
                        WriteRegister("0x2C00", "0x02", GetActiveCountsFrom_Hz(_outputsViewModel.T2O1PWMFreq));
                        WriteRegister("0x2C00", "0x03", GetNativeVelocityFrom_rpm(_outputsViewModel.T2O1S1Velocity));
                        WriteRegister("0x2C00", "0x04", GetActiveCountsFrom_Hz(_outputsViewModel.T2O2PWMFreq));
                        WriteRegister("0x2C00", "0x05", GetNativeTorqueFrom_mNm(_outputsViewModel.T2O2S2Torque));
                    }
                    else if (_outputsViewModel.IsType3Checked)
                    {
                        // Type 3 uses only a frequency. Subindex 0x03 gets the native value of a
                        // fixed 1000 rpm, and subindexes 0x04 and 0x05 are zeroed.
                        WriteRegister("0x2C00", "0x01", "3");
                        WriteRegister("0x2C00", "0x02", GetActiveCountsFrom_Hz(_outputsViewModel.T3O1Frequency));
                        WriteRegister("0x2C00", "0x03", GetNativeVelocityFrom_rpm(1000));
                        WriteRegister("0x2C00", "0x04", "0");
                        WriteRegister("0x2C00", "0x05", "0");
                    }
                    else if (_outputsViewModel.IsType4Checked)
                    {
                        // Type 4 has the same layout as type 2, taking its frequencies, velocity
                        // and torque from the T4 fields.
                        WriteRegister("0x2C00", "0x01", "4");
                        WriteRegister("0x2C00", "0x02", GetActiveCountsFrom_Hz(_outputsViewModel.T4O1PWMFreq));
                        WriteRegister("0x2C00", "0x03", GetNativeVelocityFrom_rpm(_outputsViewModel.T4O1S1Velocity));
                        WriteRegister("0x2C00", "0x04", GetActiveCountsFrom_Hz(_outputsViewModel.T4O2PWMFreq));
                        WriteRegister("0x2C00", "0x05", GetNativeTorqueFrom_mNm(_outputsViewModel.T4O2S2Torque));
                    }

                    // The input configuration is written whichever output type is selected: the
                    // polarity word first, then holding torque and both analog inputs in
                    // subindexes 0x14 to 0x1A.
                    WriteRegister("0x2A02", "0x01", GetPolarityDriverValue());
                    WriteRegister("0x2C00", "0x14", GetNativeTorqueFrom_mNm(_holdingTorque));
                    // The nested conditionals apply the mode mapping from the flags, falling back
                    // to "0" when none is set.
                    WriteRegister("0x2C00", "0x15", _isInput5_010V ? "0" : (_isInput5_05V ? "1" : (_isInput5_PWM ? "2" : "0")));
                    WriteRegister("0x2C00", "0x16", GetNativeTorqueFrom_mNm(_input5MaxValue));
                    WriteRegister("0x2C00", "0x17", GetNativeTorqueFrom_mNm(_input5MinValue));
                    WriteRegister("0x2C00", "0x18", _isInput6_010V ? "0" : (_isInput6_05V ? "1" : (_isInput6_PWM ? "2" : "0")));
                    WriteRegister("0x2C00", "0x19", GetNativeVelocityFrom_rpm(_input6MaxValue));
                    WriteRegister("0x2C00", "0x1A", GetNativeVelocityFrom_rpm(_input6MinValue));

                    // 0x2C10 subindex 0x03 is written before CommitParameters and subindex 0x01
                    // after it. LoadApplicationSettings writes "0" to the same two subindexes
                    // before its own commit.
                    WriteRegister("0x2C10", "0x03", "5");
                    _motionController.CommitParameters();
                    WriteRegister("0x2C10", "0x01", "5");

                    // Runs only when every write above succeeded. The monitoring view receives the
                    // input 5 limits in the same units stored here.
                    monitoringViewModel.IN5GUIMaxValue = _input5MaxValue;
                    monitoringViewModel.IN5GUIMinValue = _input5MinValue;
                }
                catch (Exception ex)
                {
                    // The error is shown and the method continues to re-enable polling. Registers
                    // written before the failure keep their new values.
                    MCManagerClass.ShowError("Error loading program." + Environment.NewLine + ErrorManager.GetFormattedErrorMessage(ex.Message));
                }
            }

            Statusbar.Instance.CanPoolDriveInformation = true;
        }

        /// <summary>
        /// Writes one element per setting in a fixed order. The names must match the branches in
        /// LoadApplicationSettings. Values are formatted with the current culture, so a file is
        /// read back correctly only under a culture with the same number format.
        /// </summary>
        public override void SaveApplicationSettings(XmlWriter xmlWriter)
        {
            xmlWriter.WriteElementString("ProjectName", ProjectName);

            //Inputs
            xmlWriter.WriteElementString("IsIN1HighActive", IsIN1HighActive.ToString());
            xmlWriter.WriteElementString("IsIN2HighActive", IsIN2HighActive.ToString());
            xmlWriter.WriteElementString("IsIN3HighActive", IsIN3HighActive.ToString());
            xmlWriter.WriteElementString("IsIN4HighActive", IsIN4HighActive.ToString());
            // Input values are saved as user-unit numbers from their properties.
            xmlWriter.WriteElementString("HoldingTorque", HoldingTorque.ToString());
            xmlWriter.WriteElementString("Input5MaxValue", Input5MaxValue.ToString());
            xmlWriter.WriteElementString("Input5MinValue", Input5MinValue.ToString());
            xmlWriter.WriteElementString("Input6MaxValue", Input6MaxValue.ToString());
            xmlWriter.WriteElementString("Input6MinValue", Input6MinValue.ToString());
            xmlWriter.WriteElementString("IsInput5_010V", IsInput5_010V.ToString());
            xmlWriter.WriteElementString("IsInput5_05V", IsInput5_05V.ToString());
            xmlWriter.WriteElementString("IsInput5_PWM", IsInput5_PWM.ToString());
            xmlWriter.WriteElementString("IsInput6_010V", IsInput6_010V.ToString());
            xmlWriter.WriteElementString("IsInput6_05V", IsInput6_05V.ToString());
            xmlWriter.WriteElementString("IsInput6_PWM", IsInput6_PWM.ToString());

            //Outputs program
            xmlWriter.WriteElementString("OutputIsType1Checked", _outputsViewModel.IsType1Checked.ToString());
            // All four type flags are saved, so the load restores the selection rather than
            // depending on OutputsViewModel defaults.
            xmlWriter.WriteElementString("OutputIsType2Checked", _outputsViewModel.IsType2Checked.ToString());
            xmlWriter.WriteElementString("OutputIsType3Checked", _outputsViewModel.IsType3Checked.ToString());
            xmlWriter.WriteElementString("OutputIsType4Checked", _outputsViewModel.IsType4Checked.ToString());

            xmlWriter.WriteElementString("OutputT1O1Pulse", _outputsViewModel.T1O1Pulse.ToString());
            xmlWriter.WriteElementString("OutputT1O2PWMFreq", _outputsViewModel.T1O2PWMFreq.ToString());
            xmlWriter.WriteElementString("OutputT1O2S2Torque", _outputsViewModel.T1O2S2Torque.ToString());

            //Outputs program Type 2
            xmlWriter.WriteElementString("OutputT2O1PWMFreq", _outputsViewModel.T2O1PWMFreq.ToString());
            xmlWriter.WriteElementString("OutputT2O2PWMFreq", _outputsViewModel.T2O2PWMFreq.ToString());
            xmlWriter.WriteElementString("OutputT2O2S2Torque", _outputsViewModel.T2O2S2Torque.ToString());

            //Thresholds
            xmlWriter.WriteElementString("VelocityWindow", VelocityWindow.ToString());
            xmlWriter.WriteElementString("VelocityWindowTime", VelocityWindowTime.ToString());
            xmlWriter.WriteElementString("VelocityThreshold", VelocityThreshold.ToString());
            xmlWriter.WriteElementString("VelocityThresholdTime", VelocityThresholdTime.ToString());

            //Protection
            xmlWriter.WriteElementString("MaxCurrent", MaxCurrent.ToString());
            // The minimum and maximum voltages and temperatures are saved in user units through
            // their getters. LoadApplicationSettings passes them back through the setters, which
            // multiply by 1000 again.
            xmlWriter.WriteElementString("MinimumSWVoltage", MinimumSWVoltage.ToString());
            xmlWriter.WriteElementString("MaximumSWVoltage", MaximumSWVoltage.ToString());
            xmlWriter.WriteElementString("MinimumSWTemperature", MinimumSWTemperature.ToString());
            xmlWriter.WriteElementString("MaximumSWTemperature", MaximumSWTemperature.ToString());

            //PIDController
            xmlWriter.WriteElementString("ProportionalGain", ProportionalGain.ToString());
            xmlWriter.WriteElementString("IntegralGain", IntegralGain.ToString());
            xmlWriter.WriteElementString("DerivativeGain", DerivativeGain.ToString());

            // Outputs program Type 2
            xmlWriter.WriteElementString("OutputT2O1S1Velocity", _outputsViewModel.T2O1S1Velocity.ToString());

            // Outputs program Type 3
            xmlWriter.WriteElementString("OutputT3O1Frequency", _outputsViewModel.T3O1Frequency.ToString());

            // Outputs program Type 4
            xmlWriter.WriteElementString("OutputT4O1PWMFreq", _outputsViewModel.T4O1PWMFreq.ToString());
            xmlWriter.WriteElementString("OutputT4O1S1Velocity", _outputsViewModel.T4O1S1Velocity.ToString());
            xmlWriter.WriteElementString("OutputT4O2PWMFreq", _outputsViewModel.T4O2PWMFreq.ToString());
            xmlWriter.WriteElementString("OutputT4O2S2Torque", _outputsViewModel.T4O2S2Torque.ToString());

            // SMI22 shunt operation
            xmlWriter.WriteElementString("SWVoltage", SWVoltage.ToString());
            // The shunt values are saved whether or not the device is an SMI22. The enabled flag
            // is saved alone because the disabled flag is derived from it on load.
            xmlWriter.WriteElementString("ShuntEnabled", _bIsShuntEnabled.ToString());
            xmlWriter.WriteElementString("ShuntBallastThreshold", _shuntBallastThreshold.ToString());
            xmlWriter.WriteElementString("ShuntHysteresis", _shuntHysteresis.ToString());
        }

        /// <summary>
        /// Before any element is parsed, 0x2C10 subindexes 0x03 and 0x01 are set to "0" and
        /// committed, so those writes stay in effect even if parsing fails later. Unknown element
        /// names are skipped. Each recognized element is routed through its property where one
        /// exists.
        /// </summary>
        public override void LoadApplicationSettings(XmlReader xmlReader)
        {
            WriteRegister("0x2C10", "0x03", "0");
            WriteRegister("0x2C10", "0x01", "0");

            _motionController.CommitParameters();
            // The loop stops when the reader sits on an end element at the top of a pass. Each
            // pass advances one node, and GetValueForNode moves the reader past a matched
            // element's end tag.
            while (xmlReader.NodeType != XmlNodeType.EndElement)
            {
                xmlReader.Read();

                if (xmlReader.Name == "ProjectName")
                {
                    ProjectName = GetValueForNode(xmlReader);
                }
                else if (xmlReader.Name == "IsIN1HighActive")
                {
                    IsIN1HighActive = Boolean.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "IsIN2HighActive")
                {
                    IsIN2HighActive = Boolean.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "IsIN3HighActive")
                {
                    IsIN3HighActive = Boolean.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "IsIN4HighActive")
                {
                    IsIN4HighActive = Boolean.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "HoldingTorque")
                {
                    HoldingTorque = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "Input5MaxValue")
                {
                    Input5MaxValue = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "Input5MinValue")
                {
                    Input5MinValue = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "Input6MaxValue")
                {
                    Input6MaxValue = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "Input6MinValue")
                {
                    Input6MinValue = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "IsInput5_010V")
                {
                    // Element order matters for the mode flags: a later true value clears the
                    // flags restored earlier. Saved false values never clear anything.
                    IsInput5_010V = Boolean.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "IsInput5_05V")
                {
                    IsInput5_05V = Boolean.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "IsInput5_PWM")
                {
                    IsInput5_PWM = Boolean.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "IsInput6_010V")
                {
                    IsInput6_010V = Boolean.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "IsInput6_05V")
                {
                    IsInput6_05V = Boolean.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "IsInput6_PWM")
                {
                    IsInput6_PWM = Boolean.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputIsType1Checked")
                {
                    // These flags are set directly on OutputsViewModel. LoadProgram later writes
                    // only the first type found checked.
                    _outputsViewModel.IsType1Checked = Boolean.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputIsType2Checked")
                {
                    _outputsViewModel.IsType2Checked = Boolean.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputIsType3Checked")
                {
                    _outputsViewModel.IsType3Checked = Boolean.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputIsType4Checked")
                {
                    _outputsViewModel.IsType4Checked = Boolean.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputT1O1Pulse")
                {
                    _outputsViewModel.T1O1Pulse = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputT1O2PWMFreq")
                {
                    _outputsViewModel.T1O2PWMFreq = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputT1O2S2Torque")
                {
                    _outputsViewModel.T1O2S2Torque = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputT2O1PWMFreq")
                {
                    _outputsViewModel.T2O1PWMFreq = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputT2O2PWMFreq")
                {
                    _outputsViewModel.T2O2PWMFreq = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputT2O2S2Torque")
                {
                    _outputsViewModel.T2O2S2Torque = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "VelocityWindow")
                {
                    VelocityWindow = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "VelocityWindowTime")
                {
                    VelocityWindowTime = ushort.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "VelocityThreshold")
                {
                    VelocityThreshold = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "VelocityThresholdTime")
                {
                    VelocityThresholdTime = ushort.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "MaxCurrent")
                {
                    MaxCurrent = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "MinimumSWVoltage")
                {
                    // Values in volts from the file become thousandths in the field through the
                    // setter. For example, 8 becomes 8000.
                    MinimumSWVoltage = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "MaximumSWVoltage")
                {
                    MaximumSWVoltage = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "MinimumSWTemperature")
                {
                    MinimumSWTemperature = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "MaximumSWTemperature")
                {
                    MaximumSWTemperature = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "ProportionalGain")
                {
                    ProportionalGain = uint.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "IntegralGain")
                {
                    IntegralGain = uint.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "DerivativeGain")
                {
                    DerivativeGain = uint.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputT2O1S1Velocity")
                {
                    _outputsViewModel.T2O1S1Velocity = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputT3O1Frequency")
                {
                    _outputsViewModel.T3O1Frequency = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputT4O1PWMFreq")
                {
                    _outputsViewModel.T4O1PWMFreq = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputT4O1S1Velocity")
                {
                    _outputsViewModel.T4O1S1Velocity = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputT4O2PWMFreq")
                {
                    _outputsViewModel.T4O2PWMFreq = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputT4O2S2Torque")
                {
                    _outputsViewModel.T4O2S2Torque = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "SWVoltage")
                {
                    SWVoltage = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "ShuntEnabled")
                {
                    // The disabled flag is derived from the restored enabled flag, so the pair is
                    // restored as opposites.
                    IsShuntEnabled = bool.Parse(GetValueForNode(xmlReader));
                    IsShuntDisabled = !_bIsShuntEnabled;
                }
                else if (xmlReader.Name == "ShuntBallastThreshold")
                {
                    // The threshold and hysteresis are assigned to their fields, so no change
                    // notification is raised for them.
                    _shuntBallastThreshold = int.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "ShuntHysteresis")
                {
                    _shuntHysteresis = int.Parse(GetValueForNode(xmlReader));
                }
            }
        }

        /// <summary>
        /// Reads forward until an end element, keeping the text of the last Text node seen, then
        /// reads once more to step past that end tag. An element with no text returns string.Empty,
        /// which the Parse calls in the caller reject with an exception.
        /// </summary>
        private string GetValueForNode(XmlReader xmlReader)
        {
            string _nodeValue = string.Empty;

            // Read nodes until the stop node is reached.
            while (xmlReader.NodeType != XmlNodeType.EndElement)
            {
                // Read on next node.
                xmlReader.Read();
                // If the node is of type text, get the node value.
                if (xmlReader.NodeType == XmlNodeType.Text)
                {
                    // Only nodes of type Text are captured. CDATA and whitespace nodes have other
                    // node types and are ignored.
                    _nodeValue = xmlReader.Value;
                }
            }

            // Read stop node.
            xmlReader.Read();

            //Return node value.
            return _nodeValue;
        }

        #endregion // Public Methods
    }
}
