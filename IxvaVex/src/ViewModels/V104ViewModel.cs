/*
 * Holds the settings of the V104 program for one motion controller and moves them between three
 * places: the controller's object dictionary, a parameter table keyed by the product code, and an
 * XML settings file. The constructor reads the product code first, because every table lookup and
 * the SMI22 shunt flag depend on it. It then fills the fields either from defaults and the table
 * (virtual node) or from device reads (real node). LoadProgram converts the current values to
 * native units through the helper methods, writes them with WriteRegister and commits them.
 * SaveApplicationSettings and LoadApplicationSettings use the same element names, and the scaled
 * voltage and temperature properties keep the file in user units while the fields hold
 * thousandths.
 */
namespace IxvaVex.ViewModels
{
    using IxvaVex.Resources;
    using IxvaVex.ViewModels.ViewHelpers;
    using MCLIB_NET;
    using MCManager;
    using MCManager.Models;
    using System;
    using System.Xml;

    /// <summary>
    /// Every property setter raises a change notification so bound controls refresh. LoadProgram
    /// reads these properties at the moment it runs, so an edit reaches the drive only on the next
    /// LoadProgram.
    /// </summary>
    public class V104ViewModel : ProgramViewModel
    {
        #region Constants

        /// <summary>
        /// Pack URIs of the four output-type images. Only OUTPUT_1_IMAGE_SOURCE is assigned in this
        /// class, as the starting value of OutputImageSource.
        /// </summary>
        public const string OUTPUT_1_IMAGE_SOURCE = "/IxvaVex;component/Resources/Images/SpeedV100/V104/Outputs1.png";
        public const string OUTPUT_2_IMAGE_SOURCE = "/IxvaVex;component/Resources/Images/SpeedV100/V104/Outputs2.png";
        public const string OUTPUT_3_IMAGE_SOURCE = "/IxvaVex;component/Resources/Images/SpeedV100/V104/Outputs3.png";
        public const string OUTPUT_4_IMAGE_SOURCE = "/IxvaVex;component/Resources/Images/SpeedV100/V104/Outputs4.png";

        #endregion

        #region Fields

        /// <summary>
        /// Public and not set here. LoadProgram writes the Input 6 limits into it as its last step,
        /// so it must be assigned before LoadProgram runs. Otherwise that step throws into the
        /// catch after all registers have already been written.
        /// </summary>
        public MonitoringViewModel monitoringViewModel;
        OutputsViewModel _outputsViewModel;
        string _outputImageSource;
        /// <summary>
        /// Product code read from the controller in the constructor. Its decimal text is the key
        /// for every ParametersConverter lookup, and it decides _bIsSmi22.
        /// </summary>
        private uint ProductCodeValue;
        private bool _isIN1HighActive;
        private bool _isIN2HighActive;
        private bool _isIN3HighActive;
        private bool _isIN4HighActive;
        /// <summary>
        /// _input6Maximum comes from the parameter table. _input6MaxValue and _input6MinValue are
        /// the user limits; LoadProgram writes them through the torque helper and copies them to
        /// the monitoring view.
        /// </summary>
        double _input6MaxValue;
        double _input6MinValue;
        double _input6Maximum;
        /// <summary>
        /// Once these are set through the properties, at most one of the three flags is true at a
        /// time; see IsInput6_010V.
        /// </summary>
        bool _isInput6_010V;
        bool _isInput6_05V;
        bool _isInput6_PWM;
        uint _u32ContinuousTorque;
        double _dPeakTorque;
        ushort _u16PeakTime;
        double _dVelocityWindow;
        ushort _u16VelocityWindowTime;
        double _dVelocityThreshold;
        ushort _u16VelocityThresholdTime;
        double _dMaxCurrent;
        /// <summary>
        /// _dMinimumSWVoltage, _dMaximumSWVoltage and both temperature fields hold thousandths of
        /// the values their properties expose. _dSWVoltage is not scaled this way, so LoadProgram
        /// multiplies it by 1000 itself.
        /// </summary>
        double _dMinimumSWVoltage;
        double _dMaximumSWVoltage;
        double _dMinimumSWTemperature;
        double _dMaximumSWTemperature;
        double _dSWVoltage;
        uint _u32ProportionalGain;
        uint _u32IntegralGain;
        uint _u32DerivativeGain;
        double _dSpeed1;
        double _dSpeed2;
        double _dSpeed3;
        double _dSpeed4;
        double _dSpeed5;
        double _dSpeed6;
        double _dSpeed7;
        double _dSpeed8;
        double _dRateOfAcceleration;
        double _dRateOfDeceleration;
        double _dMaximumRateOfAcceleration;
        double _dMaximumRateOfDeceleration;
        /// <summary>
        /// Shunt state is kept as two complementary flags for binding. They are read from or
        /// written to the controller only when _bIsSmi22 is set.
        /// </summary>
        private bool _bIsShuntDisabled;
        private bool _bIsShuntEnabled;
        private int _shuntBallastThreshold;
        private int _shuntHysteresis;
        private bool _bIsSmi22;
        #endregion

        #region Properties

        /// <summary>
        /// Holds the output-type selection and the per-type values that LoadProgram sends and the
        /// settings file stores.
        /// </summary>
        public OutputsViewModel OutputsViewModel
        {
            get { return _outputsViewModel; }
            set
            {
                _outputsViewModel = value;
                OnPropertyChanged(() => OutputsViewModel);
            }
        }

        public string OutputImageSource
        {
            get { return _outputImageSource; }
            set
            {
                _outputImageSource = value;
                OnPropertyChanged(() => OutputImageSource);
            }
        }

        /// <summary>
        /// Backed by _projName, which comes from the base class; the constructor sets it to "V104".
        /// </summary>
        public string ProjectName
        {
            get { return _projName; }
            set
            {
                _projName = value;
                OnPropertyChanged(() => ProjectName);
            }
        }

        /// <summary>
        /// The four input active-level flags default to true in the constructor and are only saved
        /// and loaded. LoadProgram does not write them to the drive.
        /// </summary>
        public Boolean IsIN1HighActive
        {
            get { return _isIN1HighActive; }
            set
            {
                _isIN1HighActive = value;
                OnPropertyChanged(() => IsIN1HighActive);
            }
        }

        public Boolean IsIN2HighActive
        {
            get { return _isIN2HighActive; }
            set
            {
                _isIN2HighActive = value;
                OnPropertyChanged(() => IsIN2HighActive);
            }
        }

        public Boolean IsIN3HighActive
        {
            get { return _isIN3HighActive; }
            set
            {
                _isIN3HighActive = value;
                OnPropertyChanged(() => IsIN3HighActive);
            }
        }

        public Boolean IsIN4HighActive
        {
            get { return _isIN4HighActive; }
            set
            {
                _isIN4HighActive = value;
                OnPropertyChanged(() => IsIN4HighActive);
            }
        }

        /// <summary>
        /// Upper bound taken from the parameter table. It is neither written to the drive nor saved
        /// to the file.
        /// </summary>
        public double Input6Maximum
        {
            get { return _input6Maximum; }
            set
            {
                _input6Maximum = value;
                OnPropertyChanged(() => Input6Maximum);
            }
        }

        public double Input6MaxValue
        {
            get { return _input6MaxValue; }
            set
            {
                _input6MaxValue = value;
                OnPropertyChanged(() => Input6MaxValue);
            }
        }

        public double Input6MinValue
        {
            get { return _input6MinValue; }
            set
            {
                _input6MinValue = value;
                OnPropertyChanged(() => Input6MinValue);
            }
        }

        /// <summary>
        /// Setting true clears the other two Input 6 modes through their setters, so each raises
        /// its own notification. Setting false clears nothing, so all three can end up false. The
        /// recursion stops after one level because the nested calls pass false.
        /// </summary>
        public Boolean IsInput6_010V
        {
            get { return _isInput6_010V; }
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

        /// <summary>
        /// Same exclusive behaviour as IsInput6_010V: true clears the other two modes and false
        /// leaves them as they are.
        /// </summary>
        public Boolean IsInput6_05V
        {
            get { return _isInput6_05V; }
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

        /// <summary>
        /// Same exclusive behaviour as the other two modes. LoadProgram encodes this mode as 2.
        /// </summary>
        public Boolean IsInput6_PWM
        {
            get { return _isInput6_PWM; }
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
        /// Integer torque in mNm. LoadProgram converts it with the torque helper into subindex 0x03
        /// of 0x2702.
        /// </summary>
        public uint ContinuousTorque
        {
            get { return _u32ContinuousTorque; }
            set
            {
                _u32ContinuousTorque = value;
                OnPropertyChanged(() => ContinuousTorque);
            }
        }

        public double PeakTorque
        {
            get { return _dPeakTorque; }
            set
            {
                _dPeakTorque = value;
                OnPropertyChanged(() => PeakTorque);
            }
        }

        public ushort PeakTime
        {
            get { return _u16PeakTime; }
            set
            {
                _u16PeakTime = value;
                OnPropertyChanged(() => PeakTime);
            }
        }

        /// <summary>
        /// In rpm. LoadProgram converts it to native velocity for object 0x606D, and on a real node
        /// the constructor fills it from that same object.
        /// </summary>
        public double VelocityWindow
        {
            get { return _dVelocityWindow; }
            set
            {
                _dVelocityWindow = value;
                OnPropertyChanged(() => VelocityWindow);
            }
        }

        public ushort VelocityWindowTime
        {
            get { return _u16VelocityWindowTime; }
            set
            {
                _u16VelocityWindowTime = value;
                OnPropertyChanged(() => VelocityWindowTime);
            }
        }

        public double VelocityThreshold
        {
            get { return _dVelocityThreshold; }
            set
            {
                _dVelocityThreshold = value;
                OnPropertyChanged(() => VelocityThreshold);
            }
        }

        public ushort VelocityThresholdTime
        {
            get { return _u16VelocityThresholdTime; }
            set
            {
                _u16VelocityThresholdTime = value;
                OnPropertyChanged(() => VelocityThresholdTime);
            }
        }

        /// <summary>
        /// In mA. LoadProgram converts it to rated-current units for object 0x6073.
        /// </summary>
        public double MaxCurrent
        {
            get { return _dMaxCurrent; }
            set
            {
                _dMaxCurrent = value;
                OnPropertyChanged(() => MaxCurrent);
            }
        }

        /// <summary>
        /// Falls back to 25000.0 when there is no controller. Otherwise it passes the controller's
        /// value through unscaled, unlike the voltage and temperature limits below.
        /// </summary>
        public double MaximumHWPeakCurrent
        {
            get
            {
                return _motionController == null ? 25000.0 : _motionController.ConfigHelperSync.SystemProtectionSettings.MaximumHWPeakCurrent;
            }
        }

        /// <summary>
        /// The controller value is in thousandths and is divided by 1000, so 8000 becomes 8.0,
        /// which matches the fallback used without a controller.
        /// </summary>
        public double MinimumHWVoltage
        {
            get
            {
                return _motionController == null ? 8.0 : (_motionController.ConfigHelperSync.SystemProtectionSettings.MinimumHWVoltage / 1000.0);
            }
        }

        /// <summary>
        /// Exposed in user units but stored in thousandths: setting 12.5 stores 12500, and the
        /// getter returns 12.5 again. LoadProgram sends the stored thousandths to the drive.
        /// </summary>
        public double MinimumSWVoltage
        {
            get { return _dMinimumSWVoltage / 1000.0; }
            set
            {
                _dMinimumSWVoltage = (value) * 1000.0;
                OnPropertyChanged(() => MinimumSWVoltage);
            }
        }

        /// <summary>
        /// Uses the same thousandths scaling as MinimumSWVoltage, and the constructor fills it from
        /// the parameter table. LoadProgram sends SWVoltage rather than this value to subindex 0x02
        /// of 0x2101.
        /// </summary>
        public double MaximumSWVoltage
        {
            get { return _dMaximumSWVoltage / 1000.0; }
            set
            {
                _dMaximumSWVoltage = (value) * 1000.0;
                OnPropertyChanged(() => MaximumSWVoltage);
            }
        }

        /// <summary>
        /// On a real node the constructor divides the device value by 1000, and LoadProgram
        /// multiplies by 1000 before writing, so 48.0 goes out as 48000. On a virtual node the
        /// table value is stored exactly as parsed.
        /// </summary>
        public double SWVoltage
        {
            get { return _dSWVoltage; }
            set
            {
                _dSWVoltage = value;
                OnPropertyChanged("SWVoltage");
            }
        }

        /// <summary>
        /// Falls back to -40.0 without a controller; otherwise it returns the controller value
        /// divided by 1000.
        /// </summary>
        public double MinimumHWTemperature
        {
            get
            {
                return _motionController == null ? -40.0 : (_motionController.ConfigHelperSync.SystemProtectionSettings.MinimumHWTemperature / 1000.0);
            }
        }

        /// <summary>
        /// Uses the thousandths scaling of the voltages: -40.0 stores -40000, which is the value
        /// the virtual-node constructor branch writes straight into the field.
        /// </summary>
        public double MinimumSWTemperature
        {
            get { return _dMinimumSWTemperature / 1000.0; }
            set
            {
                _dMinimumSWTemperature = (value) * 1000.0;
                OnPropertyChanged(() => MinimumSWTemperature);
            }
        }

        public double MaximumSWTemperature
        {
            get { return _dMaximumSWTemperature / 1000.0; }
            set
            {
                _dMaximumSWTemperature = (value) * 1000.0;
                OnPropertyChanged(() => MaximumSWTemperature);
            }
        }

        /// <summary>
        /// The three gains go to subindices 0x01 to 0x03 of 0x2501 as plain unsigned integers, with
        /// no unit conversion.
        /// </summary>
        public uint ProportionalGain
        {
            get { return _u32ProportionalGain; }
            set
            {
                _u32ProportionalGain = value;
                OnPropertyChanged(() => ProportionalGain);
            }
        }

        public uint IntegralGain
        {
            get { return _u32IntegralGain; }
            set
            {
                _u32IntegralGain = value;
                OnPropertyChanged(() => IntegralGain);
            }
        }

        public uint DerivativeGain
        {
            get { return _u32DerivativeGain; }
            set
            {
                _u32DerivativeGain = value;
                OnPropertyChanged(() => DerivativeGain);
            }
        }

        /// <summary>
        /// Speed1 to Speed8 default to 0 through 3500 in steps of 500. They are converted from rpm
        /// to native units when LoadProgram writes them.
        /// </summary>
        public double Speed1
        {
            get { return _dSpeed1; }
            set
            {
                _dSpeed1 = value;
                OnPropertyChanged(() => Speed1);
            }
        }

        public double Speed2
        {
            get { return _dSpeed2; }
            set
            {
                _dSpeed2 = value;
                OnPropertyChanged(() => Speed2);
            }
        }

        public double Speed3
        {
            get { return _dSpeed3; }
            set
            {
                _dSpeed3 = value;
                OnPropertyChanged(() => Speed3);
            }
        }

        public double Speed4
        {
            get { return _dSpeed4; }
            set
            {
                _dSpeed4 = value;
                OnPropertyChanged(() => Speed4);
            }
        }

        public double Speed5
        {
            get { return _dSpeed5; }
            set
            {
                _dSpeed5 = value;
                OnPropertyChanged(() => Speed5);
            }
        }

        public double Speed6
        {
            get { return _dSpeed6; }
            set
            {
                _dSpeed6 = value;
                OnPropertyChanged(() => Speed6);
            }
        }

        public double Speed7
        {
            get { return _dSpeed7; }
            set
            {
                _dSpeed7 = value;
                OnPropertyChanged(() => Speed7);
            }
        }

        public double Speed8
        {
            get { return _dSpeed8; }
            set
            {
                _dSpeed8 = value;
                OnPropertyChanged(() => Speed8);
            }
        }

        /// <summary>
        /// LoadProgram converts this from rpm/s to native units. The Maximum counterparts are only
        /// loaded from the parameter table and are neither written to the drive nor saved.
        /// </summary>
        public double RateOfAcceleration
        {
            get { return _dRateOfAcceleration; }
            set
            {
                _dRateOfAcceleration = value;
                OnPropertyChanged(() => RateOfAcceleration);
            }
        }

        public double MaximumRateOfAcceleration
        {
            get { return _dMaximumRateOfAcceleration; }
            set
            {
                _dMaximumRateOfAcceleration = value;
                OnPropertyChanged(() => MaximumRateOfAcceleration);
            }
        }

        public double RateOfDeceleration
        {
            get { return _dRateOfDeceleration; }
            set
            {
                _dRateOfDeceleration = value;
                OnPropertyChanged(() => RateOfDeceleration);
            }
        }

        public double MaximumRateOfDeceleration
        {
            get { return _dMaximumRateOfDeceleration; }
            set
            {
                _dMaximumRateOfDeceleration = value;
                OnPropertyChanged(() => MaximumRateOfDeceleration);
            }
        }


        /// <summary>
        /// Converts the controller's stored limit to user velocity units. Unlike the hardware
        /// limits above there is no fallback, so this property and the other window and threshold
        /// limits need a non-null controller.
        /// </summary>
        public double VelocityWindowMinValue
        {
            get
            {
                return _motionController.UnitsConverter.GetVelocityUserValue(
                    (double)_motionController.ConfigHelperSync.ThresholdsSettings.VelocityWindowMinValue);
            }
        }

        public double VelocityWindowMaxValue
        {
            get
            {
                return _motionController.UnitsConverter.GetVelocityUserValue(
                    (double)_motionController.ConfigHelperSync.ThresholdsSettings.VelocityWindowMaxValue);
            }
        }

        /// <summary>
        /// Returned without conversion because it is a time, not a velocity.
        /// </summary>
        public UInt16 VelocityWindowTimeMinValue
        {
            get
            {
                return _motionController.ConfigHelperSync.ThresholdsSettings.VelocityWindowTimeMinValue;
            }
        }

        public UInt16 VelocityWindowTimeMaxValue
        {
            get
            {
                return _motionController.ConfigHelperSync.ThresholdsSettings.VelocityWindowTimeMaxValue;
            }
        }

        /// <summary>
        /// Converted through GetVelocityUserValue like the window limits, and likewise with no null
        /// fallback.
        /// </summary>
        public double VelocityThresholdMinValue
        {
            get
            {
                return _motionController.UnitsConverter.GetVelocityUserValue(
                    (double)_motionController.ConfigHelperSync.ThresholdsSettings.VelocityThresholdMinValue);
            }
        }

        public double VelocityThresholdMaxValue
        {
            get
            {
                return _motionController.UnitsConverter.GetVelocityUserValue(
                    (double)_motionController.ConfigHelperSync.ThresholdsSettings.VelocityThresholdMaxValue);
            }
        }

        public UInt16 VelocityThresholdTimeMinValue
        {
            get
            {
                return _motionController.ConfigHelperSync.ThresholdsSettings.VelocityThresholdTimeMinValue;
            }
        }

        public UInt16 VelocityThresholdTimeMaxValue
        {
            get
            {
                return _motionController.ConfigHelperSync.ThresholdsSettings.VelocityThresholdTimeMaxValue;
            }
        }

        /// <summary>
        /// IsShuntDisabled and IsShuntEnabled have separate setters that don't update each other.
        /// Callers must set both, as LoadApplicationSettings does.
        /// </summary>
        public bool IsShuntDisabled
        {
            get { return _bIsShuntDisabled; }
            set
            {
                _bIsShuntDisabled = value;
                OnPropertyChanged("IsShuntDisabled");
            }
        }

        public bool IsShuntEnabled
        {
            get { return _bIsShuntEnabled; }
            set
            {
                _bIsShuntEnabled = value;
                OnPropertyChanged("IsShuntEnabled");
            }
        }

        /// <summary>
        /// Written to the controller as plain integer text, with no unit conversion, and only when
        /// IsSmi22 is true.
        /// </summary>
        public int ShuntBallastThreshold
        {
            get { return _shuntBallastThreshold; }
            set
            {
                _shuntBallastThreshold = value;
                OnPropertyChanged("ShuntBallastThreshold");
            }
        }

        public int ShuntHysteresis
        {
            get { return _shuntHysteresis; }
            set
            {
                _shuntHysteresis = value;
                OnPropertyChanged("ShuntHysteresis");
            }
        }

        /// <summary>
        /// Set in the constructor from the product code. LoadProgram checks it before touching the
        /// shunt registers.
        /// </summary>
        public bool IsSmi22
        {
            get { return _bIsSmi22; }
            set
            {
                _bIsSmi22 = value;
                OnPropertyChanged("IsSmi22");
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Order matters here: the product code must be read before the parameter lookups that use
        /// it as their key. Any lookup that doesn't return numeric text, or any device read that
        /// fails, makes the constructor throw.
        /// </summary>
        public V104ViewModel(MotionController motionController) : 
            base(motionController)
        {
            _outputsViewModel = new OutputsViewModel(motionController);
            // The identity object is fetched with readMCObjectFromNetwork before any branch on
            // IsVirtualNode, so this read happens on both node types.
            MCObject productCode = _motionController.getObjectByIndex("0x1018", "0x02");
            productCode = _motionController.readMCObjectFromNetwork(productCode);
            ProductCodeValue = DataConverter.getNumericValueU32(productCode.Value);
            // Every lookup below passes ProductCodeValue.ToString(), so the table is keyed by the
            // decimal text of the code.
            ParametersConverter parametersConverter = ParametersConverter.Instance;

            //Temporary
            if (ProductCodeValue == 14403u)
                _bIsSmi22 = true;
            else
                _bIsSmi22 = false;

            // All four output types start enabled with type 1 selected, which matches the first
            // image assigned just below.
            _outputsViewModel.IsType1Enabled = true;
            _outputsViewModel.IsType2Enabled = true;
            _outputsViewModel.IsType3Enabled = true;
            _outputsViewModel.IsType4Enabled = true;
            _outputsViewModel.IsType1Checked = true;
            _outputImageSource = OUTPUT_1_IMAGE_SOURCE;

            _projName = "V104";

            _isIN1HighActive = true;
            _isIN2HighActive = true;
            _isIN3HighActive = true;
            _isIN4HighActive = true;
            // Double.Parse uses the current culture, so the table text must be formatted for it.
            // The user limits below start at 0.0 for the maximum and 1000.0 for the minimum.
            _input6Maximum = Double.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "V104_Input6Maximum"));
            _input6MaxValue = 0.0;
            _input6MinValue = 1000.0;
            // Assigned through the property, not the field, so the mode notifications fire and the
            // other two modes are cleared.
            IsInput6_010V = true;
            // These defaults are in the units LoadProgram converts from: torques in mNm, while
            // PeakTime is passed through as a plain number.
            _u32ContinuousTorque = 250;
            _dPeakTorque = 500.0;
            _u16PeakTime = 2000;

            // The virtual-node branch sets these defaults again, and the real-node branch
            // overwrites them with device values.
            _dVelocityWindow = 10.0;
            _u16VelocityWindowTime = 10;
            _dVelocityThreshold = 10.0;
            _u16VelocityThresholdTime = 100;

            // The table value is stored straight into the thousandths field, so the
            // MaximumSWVoltage getter reports it divided by 1000.
            _dMaximumSWVoltage = Double.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "MaximumOverVoltageWarningLevel"));

            //Temporary shunt -> Valores por defecto
            _bIsShuntDisabled = true;
            // The shunt defaults to disabled. The branches below can change this only for SMI22
            // devices.
            _bIsShuntEnabled = false;

            // A virtual node has no device to read, so limits and gains come from fixed defaults
            // and the parameter table. A real node reads each value from the controller.
            if (_motionController.OnlineInfo.IsVirtualNode)
            {
                _dVelocityWindow = 10.0;
                _u16VelocityWindowTime = 10;
                _dVelocityThreshold = 10.0;
                _u16VelocityThresholdTime = 100;
                // Max current, the voltage level and the three gains come from the table. The
                // voltage and temperature limits use fixed thousandths, so through the properties
                // 8000 reads as 8.0 and 110000 as 110.0.
                _dMaxCurrent = Double.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "MaximumSystemCurrent"));
                _dMinimumSWVoltage = 8000.0;
                _dSWVoltage = Double.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "OverVoltageWarningLevel"));
                _dMinimumSWTemperature = -40000.0;
                _dMaximumSWTemperature = 110000.0;
                // The gain keys use the V100_ prefix, and each key string must match its table
                // entry exactly for the lookup to succeed.
                _u32ProportionalGain = uint.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "V100_ProportionalGain"));
                _u32IntegralGain = uint.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "V100_IntegralGain"));
                _u32DerivativeGain = uint.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "V100_DerativeGain"));

                //Temporary shunt
                if (_bIsSmi22)
                {
                    _bIsShuntDisabled = true;
                    _bIsShuntEnabled = false;
                    // Fixed shunt values for SMI22 virtual nodes. Other devices keep threshold and
                    // hysteresis at their default of 0.
                    _shuntBallastThreshold = 78000;
                    _shuntHysteresis = 5;
                }
            }
            else
            {
                // Each value is fetched fresh with readMCObjectFromNetwork and then decoded by
                // object width: unsigned 16-bit for velocity and current, unsigned 32-bit for
                // voltages and gains, and signed 32-bit for temperatures.
                MCObject oVelocityWindow = _motionController.getObjectByIndex("0x606D", "0x00");
                oVelocityWindow = _motionController.readMCObjectFromNetwork(oVelocityWindow);
                // Native velocity is converted to rpm, rounded to a whole number, formatted as
                // text and then parsed back. For example, a converted 12.6 rpm is stored as 13.0.
                _dVelocityWindow = Double.Parse(GetrpmVelocityFrom_native(DataConverter.getNumericValueU16(oVelocityWindow.Value)));
                MCObject oVelocityWindowTime = _motionController.getObjectByIndex("0x606E", "0x00");
                oVelocityWindowTime = _motionController.readMCObjectFromNetwork(oVelocityWindowTime);
                _u16VelocityWindowTime = DataConverter.getNumericValueU16(oVelocityWindowTime.Value);
                MCObject oVelocityThreshold = _motionController.getObjectByIndex("0x606F", "0x00");
                oVelocityThreshold = _motionController.readMCObjectFromNetwork(oVelocityThreshold);
                _dVelocityThreshold = Double.Parse(GetrpmVelocityFrom_native(DataConverter.getNumericValueU16(oVelocityThreshold.Value)));
                MCObject oVelocityThresholdTime = _motionController.getObjectByIndex("0x6070", "0x00");
                oVelocityThresholdTime = _motionController.readMCObjectFromNetwork(oVelocityThresholdTime);
                _u16VelocityThresholdTime = DataConverter.getNumericValueU16(oVelocityThresholdTime.Value);
                MCObject oMaxCurrent = _motionController.getObjectByIndex("0x6073", "0x00");
                oMaxCurrent = _motionController.readMCObjectFromNetwork(oMaxCurrent);
                // Native current goes through currentRatedToValue and is rounded to whole mA
                // before it is parsed.
                _dMaxCurrent = Double.Parse(GetmACurrentFrom_native(DataConverter.getNumericValueU16(oMaxCurrent.Value)));
                MCObject oMinimumSWVoltage = _motionController.getObjectByIndex("0x2101", "0x03");
                oMinimumSWVoltage = _motionController.readMCObjectFromNetwork(oMinimumSWVoltage);
                // Stored as read, in thousandths, which is what the MinimumSWVoltage getter
                // expects.
                _dMinimumSWVoltage = DataConverter.getNumericValueU32(oMinimumSWVoltage.Value);

                MCObject oMaximumSWVoltage = _motionController.getObjectByIndex("0x2101", "0x02");
                oMaximumSWVoltage = _motionController.readMCObjectFromNetwork(oMaximumSWVoltage);
                // Assigned through the property in user units, so a device value of 48000 becomes
                // 48.0.
                SWVoltage = DataConverter.getNumericValueU32(oMaximumSWVoltage.Value) / 1000.0;
                MCObject oMinimumSWTemperature = _motionController.getObjectByIndex("0x20C2", "0x03");
                oMinimumSWTemperature = _motionController.readMCObjectFromNetwork(oMinimumSWTemperature);
                // Temperatures are decoded as signed so that limits below zero, such as -40000,
                // keep their sign.
                _dMinimumSWTemperature = DataConverter.getNumericValue32(oMinimumSWTemperature.Value);
                MCObject oMaximumSWTemperature = _motionController.getObjectByIndex("0x20C2", "0x02");
                oMaximumSWTemperature = _motionController.readMCObjectFromNetwork(oMaximumSWTemperature);
                _dMaximumSWTemperature = DataConverter.getNumericValue32(oMaximumSWTemperature.Value);
                MCObject oProportionalGain = _motionController.getObjectByIndex("0x2501", "0x01");
                oProportionalGain = _motionController.readMCObjectFromNetwork(oProportionalGain);
                _u32ProportionalGain = DataConverter.getNumericValueU32(oProportionalGain.Value);
                MCObject oIntegralGain = _motionController.getObjectByIndex("0x2501", "0x02");
                oIntegralGain = _motionController.readMCObjectFromNetwork(oIntegralGain);
                _u32IntegralGain = DataConverter.getNumericValueU32(oIntegralGain.Value);
                MCObject oDerivativeGain = _motionController.getObjectByIndex("0x2501", "0x03");
                oDerivativeGain = _motionController.readMCObjectFromNetwork(oDerivativeGain);
                _u32DerivativeGain = DataConverter.getNumericValueU32(oDerivativeGain.Value);

                //Temporary shunt
                if (_bIsSmi22)
                {
                    MCObject oShuntValue = _motionController.getObjectByIndex("0x2103", "0x01");
                    oShuntValue = _motionController.readMCObjectFromNetwork(oShuntValue);
                    // Only a byte value of exactly 1 counts as enabled. A 0 or any other value
                    // leaves the shunt disabled.
                    if (DataConverter.getNumericValueU8(oShuntValue.Value) == 1)
                    {
                        _bIsShuntDisabled = false;
                        _bIsShuntEnabled = true;
                    }
                    else
                    {
                        _bIsShuntDisabled = true;
                        _bIsShuntEnabled = false;
                    }

                    MCObject oShuntThreshold = _motionController.getObjectByIndex("0x2103", "0x04");
                    oShuntThreshold = _motionController.readMCObjectFromNetwork(oShuntThreshold);
                    // The threshold is decoded as signed 32-bit and the hysteresis as an unsigned
                    // byte. LoadProgram writes both back unconverted.
                    _shuntBallastThreshold = DataConverter.getNumericValue32(oShuntThreshold.Value);

                    MCObject oShuntHysteresis = _motionController.getObjectByIndex("0x2103", "0x03");
                    oShuntHysteresis = _motionController.readMCObjectFromNetwork(oShuntHysteresis);
                    _shuntHysteresis = DataConverter.getNumericValueU8(oShuntHysteresis.Value);
                }

            }

            // Speeds and ramps are not read from the device on either node type; they start from
            // these defaults until a settings file is loaded.
            _dSpeed1 = 0.0;
            _dSpeed2 = 500.0;
            _dSpeed3 = 1000.0;
            _dSpeed4 = 1500.0;
            _dSpeed5 = 2000.0;
            _dSpeed6 = 2500.0;
            _dSpeed7 = 3000.0;
            _dSpeed8 = 3500.0;
            _dRateOfAcceleration = 40000.0;
            _dRateOfDeceleration = 40000.0;
            // The ramp maxima depend only on the product code and are loaded on both node types.
            _dMaximumRateOfAcceleration = Double.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "V104_MaximumRateOfAcceleration"));
            _dMaximumRateOfDeceleration = Double.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "V104_MaximumRateOfDeceleration"));
        }

        #endregion


        #region Methods

        /// <summary>
        /// Changes a torque value in mNm to the native read/write units
        /// </summary>
        /// <param name="torque_mNm"></param>
        /// <returns></returns>
        private string GetNativeTorqueFrom_mNm(double torque_mNm)
        {
            // Converts through the controller's units converter with the unit name "mNm" and
            // returns the result as text for WriteRegister, without rounding.
            return _motionController.UnitsConverter.torqueUserToNative(torque_mNm, "mNm").ToString();
        }



        /// <summary>
        /// Changes a torque value in mNm to the native read/write units
        /// </summary>
        /// <param name="torque_mNm"></param>
        /// <returns></returns>
        private string GetNativeCurrentFrom_mNm(double torque_mNm)
        {
            // Performs the same conversion as GetNativeTorqueFrom_mNm. LoadProgram uses it for the
            // continuous and peak torque limits.
            return _motionController.UnitsConverter.torqueUserToNative(torque_mNm, "mNm").ToString();
        }

        /// <summary>
        /// Changes a time value in us to the Active Counts read/write units
        /// </summary>
        /// <param name="time_us"></param>
        /// <returns></returns>
        private string GetActiveCountsFrom_us(double time_us)
        {
            // Scales microseconds to seconds, multiplies by the timebase from subindex 0x01 of
            // 0x2A1F and rounds. With a timebase of 20000, 500 µs gives 500 × 0.000001 × 20000 =
            // 10.
            MCObject systemTimebase = _motionController.getObjectByIndex("0x2A1F", "0x01");
            UInt32 systemTimebaseVal = DataConverter.getNumericValueU32(systemTimebase.SyncValue);

            // 1e-6 ^-1
            return Math.Round(time_us * Math.Pow(10.0, -6) * systemTimebaseVal, 0).ToString();
        }

        /// <summary>
        /// Changes a time value in Hz to the Active Counts read/write units
        /// </summary>
        /// <param name="time_Hz"></param>
        /// <returns></returns>
        private string GetActiveCountsFrom_Hz(double time_Hz)
        {
            MCObject pwmTimebase = _motionController.getObjectByIndex("0x2A0B", "0x01");
            UInt32 pwmTimebaseVal = DataConverter.getNumericValueU32(pwmTimebase.SyncValue);

            // Counts per period are the PWM timebase divided by the frequency, then rounded: a
            // timebase of 20000 at 1000 Hz gives 20. The division is done in double, so 0 Hz
            // yields Infinity text instead of throwing.
            return Math.Round(pwmTimebaseVal / time_Hz , 0).ToString();
        }

        /// <summary>
        /// Changes a velocity value in rpm to the native read/write units
        /// </summary>
        /// <param name="velocity_rpm"></param>
        /// <returns></returns>
        private string GetNativeVelocityFrom_rpm(double velocity_rpm)
        {
            // The result goes to WriteRegister unrounded, unlike the current conversion.
            return _motionController.UnitsConverter.velocityUserToNative(velocity_rpm, "rpm").ToString();
        }

        /// <summary>
        /// Changes a velocity value in native read/write units velocity to rpm 
        /// </summary>
        /// <param name="velocity_native"></param>
        /// <returns></returns>
        private string GetrpmVelocityFrom_native(double velocity_native)
        {
            // Rounded to whole rpm before formatting, because the constructor parses this string
            // back into the velocity fields.
            return Math.Round(_motionController.UnitsConverter.velocityNativeToUser(velocity_native, "rpm"), 0).ToString();
        }

        /// <summary>
        /// Changes an acceleration value in rpm/s to the native read/write units
        /// </summary>
        /// <param name="acceleration_rpm_s"></param>
        /// <returns></returns>
        private string GetNativeAccelerationFrom_rpm_s(double acceleration_rpm_s)
        {
            // The unit name "rpm/s" selects the acceleration scale. LoadProgram uses this helper
            // for both the acceleration and deceleration ramps.
            return _motionController.UnitsConverter.accelerationUserToNative(acceleration_rpm_s, "rpm/s").ToString();
        }

        /// <summary>
        /// Changes a current value in mA to the native read/write units
        /// </summary>
        /// <param name="current_mA"></param>
        /// <returns></returns>
        private string GetNativeCurrentFrom_mA(double current_mA)
        {
            // Scales mA to rated-current units and rounds to a whole number, so the register
            // receives integer text.
            return Math.Round(_motionController.UnitsConverter.currentValueToRated(current_mA), 0).ToString();
        }


        /// <summary>
        /// Changes a current value in native read/write units to mA
        /// </summary>
        /// <param name="current_native"></param>
        /// <returns></returns>
        private string GetmACurrentFrom_native(double current_native)
        {
            // Inverse of GetNativeCurrentFrom_mA, rounded to whole mA. Only the constructor uses
            // it, when reading the current limit.
            return Math.Round(_motionController.UnitsConverter.currentRatedToValue(current_native), 0).ToString();
        }

        /// <summary>
        /// Writes a value to a register of the Motion Controller.
        /// </summary>
        /// <param name="value">Value to be set in the Motion Controller.</param>
        private void WriteRegister(string index, string subindex, string value)
        {
            // Looks up the local object, sets its text value, sends it with a confirmed write,
            // then passes the same object to setControllerNetworkValue. A failure in either call
            // throws to the caller: LoadProgram catches it, but LoadApplicationSettings does not.
            MCObject mcObject = _motionController.getObjectByIndex(index, subindex);
            mcObject.Value = value;
            _motionController.writeMCObjectToNetworkConfirmed(mcObject);
            _motionController.setControllerNetworkValue(mcObject);
        }
        #endregion

        #region Override Methods

        public override string GetProgramTitle()
        {
            // The title text comes from the resource strings.
            return ResourceTexts.V104;
        }

        /// <summary>
        /// Sends every setting to the drive in a fixed order and then commits. Status-bar polling
        /// of the drive is suspended for the whole sequence and switched back on at the end.
        /// Nothing is written when there is no controller.
        /// </summary>
        public override void LoadProgram()
        {
            Statusbar.Instance.CanPoolDriveInformation = false;
            base.LoadProgram();
            if (_motionController != null)
            {
                try
                {
                    // The state machine is moved to SwitchOn before writing, unless the drive is
                    // in Fault or FaultReactionActive. In those two states the writes proceed from
                    // the current state.
                    EStateMachineStatusManaged currentState = _motionController.getCurrentState();
                    if (currentState != EStateMachineStatusManaged.Fault &&
                        currentState != EStateMachineStatusManaged.FaultReactionActive)
                    {
                        _motionController.setStateMachine(EStateMachineStatusManaged.SwitchOn);
                    }

                    // Torque limits go through the mNm conversion. PeakTime and the window and
                    // threshold times are written as plain numbers.
                    WriteRegister("0x2702", "0x03", GetNativeCurrentFrom_mNm(ContinuousTorque));
                    WriteRegister("0x2702", "0x01", GetNativeCurrentFrom_mNm(PeakTorque));
                    WriteRegister("0x2702", "0x02", PeakTime.ToString());
                    WriteRegister("0x606D", "0x00", GetNativeVelocityFrom_rpm(VelocityWindow));
                    WriteRegister("0x606E", "0x00", VelocityWindowTime.ToString());
                    WriteRegister("0x606F", "0x00", GetNativeVelocityFrom_rpm(VelocityThreshold));
                    WriteRegister("0x6070", "0x00", VelocityThresholdTime.ToString());
                    WriteRegister("0x6073", "0x00", GetNativeCurrentFrom_mA(MaxCurrent));
                    // Voltage and temperature limits are sent as integers in thousandths. The
                    // fields already hold thousandths, while SWVoltage is multiplied here, so 48.0
                    // becomes 48000. Convert.ToInt32 rounds to the nearest integer, with ties
                    // going to even.
                    WriteRegister("0x20C2", "0x02", Convert.ToInt32(_dMaximumSWTemperature).ToString());
                    WriteRegister("0x20C2", "0x03", Convert.ToInt32(_dMinimumSWTemperature).ToString());
                    WriteRegister("0x2101", "0x02", Convert.ToInt32(SWVoltage * 1000.0).ToString());
                    WriteRegister("0x2101", "0x03", Convert.ToInt32(_dMinimumSWVoltage).ToString());
                    WriteRegister("0x2501", "0x01", ProportionalGain.ToString());
                    WriteRegister("0x2501", "0x02", IntegralGain.ToString());
                    WriteRegister("0x2501", "0x03", DerivativeGain.ToString());
                    WriteRegister("0x6083", "0x00", GetNativeAccelerationFrom_rpm_s(RateOfAcceleration));
                    WriteRegister("0x6084", "0x00", GetNativeAccelerationFrom_rpm_s(RateOfDeceleration));
                    // Shunt registers are written only for SMI22 devices, with the enabled flag
                    // sent as 1 or 0.
                    if (IsSmi22)
                    {
                        WriteRegister("0x2103", "0x01", (_bIsShuntEnabled ? 1 : 0).ToString());
                        WriteRegister("0x2103", "0x04", _shuntBallastThreshold.ToString());
                        WriteRegister("0x2103", "0x03", _shuntHysteresis.ToString());
                    }
                    // Reads parameter categories back from the controller after the writes. The
                    // calls run in sequence, and any failure falls into the catch below.
                    CategoryHelper.ReadParametersFromCategory(Category.GenericMCObjects, _motionController);
                    CategoryHelper.ReadParametersFromCategory(Category.MotionLimits, _motionController);
                    CategoryHelper.ReadParametersFromCategory(Category.GenericMCObjects, _motionController);
                    CategoryHelper.ReadParametersFromCategory(Category.GenericMCObjects, _motionController);
                    CategoryHelper.ReadParametersFromCategory(Category.GenericMCObjects, _motionController);
                    CategoryHelper.ReadParametersFromCategory(Category.GenericMCObjects, _motionController);
                    CategoryHelper.ReadParametersFromCategory(Category.Motion, _motionController);

                    // Only the first checked output type is sent. Subindex 0x01 receives its
                    // number, 1 to 4, and subindices 0x02 to 0x05 receive that type's own
                    // parameters. If no type is checked, these five subindices are not written.
                    if (_outputsViewModel.IsType1Checked)
                    {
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
                        // Type 3 sends its frequency, a fixed 1000 rpm velocity, and zeros for the
                        // last two subindices.
                        WriteRegister("0x2C00", "0x01", "3");
                        WriteRegister("0x2C00", "0x02", GetActiveCountsFrom_Hz(_outputsViewModel.T3O1Frequency));
                        WriteRegister("0x2C00", "0x03", GetNativeVelocityFrom_rpm(1000.0));
                        WriteRegister("0x2C00", "0x04", "0");
                        WriteRegister("0x2C00", "0x05", "0");
                    }
                    else if (_outputsViewModel.IsType4Checked)
                    {
                        WriteRegister("0x2C00", "0x01", "4");
                        WriteRegister("0x2C00", "0x02", GetActiveCountsFrom_Hz(_outputsViewModel.T4O1PWMFreq));
                        WriteRegister("0x2C00", "0x03", GetNativeVelocityFrom_rpm(_outputsViewModel.T4O1S1Velocity));
                        WriteRegister("0x2C00", "0x04", GetActiveCountsFrom_Hz(_outputsViewModel.T4O2PWMFreq));
                        WriteRegister("0x2C00", "0x05", GetNativeTorqueFrom_mNm(_outputsViewModel.T4O2S2Torque));
                    }


                    // The speed subindices are 0x15 to 0x17 and then 0x32 to 0x36, and Speed1 to
                    // Speed8 map onto them in that order.
                    WriteRegister("0x2C00", "0x15", GetNativeVelocityFrom_rpm(Speed1));
                    WriteRegister("0x2C00", "0x16", GetNativeVelocityFrom_rpm(Speed2));
                    WriteRegister("0x2C00", "0x17", GetNativeVelocityFrom_rpm(Speed3));
                    WriteRegister("0x2C00", "0x32", GetNativeVelocityFrom_rpm(Speed4));
                    WriteRegister("0x2C00", "0x33", GetNativeVelocityFrom_rpm(Speed5));
                    WriteRegister("0x2C00", "0x34", GetNativeVelocityFrom_rpm(Speed6));
                    WriteRegister("0x2C00", "0x35", GetNativeVelocityFrom_rpm(Speed7));
                    WriteRegister("0x2C00", "0x36", GetNativeVelocityFrom_rpm(Speed8));
                    // The mode is encoded as 0 for IsInput6_010V, 1 for IsInput6_05V and 2 for
                    // IsInput6_PWM. If no flag is set, it falls back to 0.
                    WriteRegister("0x2C00", "0x18", IsInput6_010V ? "0" : IsInput6_05V ? "1" : IsInput6_PWM ? "2" : "0");
                    // The Input 6 limits are converted with the torque helper, the same way as the
                    // output torques.
                    WriteRegister("0x2C00", "0x19", GetNativeTorqueFrom_mNm(Input6MaxValue));
                    WriteRegister("0x2C00", "0x1A", GetNativeTorqueFrom_mNm(Input6MinValue));
                    // Subindex 0x03 of 0x2C10 gets 8 before CommitParameters and subindex 0x01
                    // gets 8 after it. LoadApplicationSettings writes 0 to both and commits before
                    // reading a file.
                    WriteRegister("0x2C10", "0x03", "8");
                    _motionController.CommitParameters();
                    WriteRegister("0x2C10", "0x01", "8");
                    // The GUI limits are copied only after every write has succeeded.
                    monitoringViewModel.IN6GUIMaxValue = Input6MaxValue;
                    monitoringViewModel.IN6GUIMinValue = Input6MinValue;
                }
                catch (Exception ex)
                {
                    // Every exception in the sequence ends up here as a message. Registers written
                    // before the failure keep their new values.
                    MCManagerClass.ShowError("Error loading program." + Environment.NewLine +
                        ErrorManager.GetFormattedErrorMessage(ex.Message));
                }
            }

            // This line runs after success, after a caught error, and when there is no controller.
            Statusbar.Instance.CanPoolDriveInformation = true;
        }

        /// <summary>
        /// Writes one element per setting, using ToString() in the current culture, which
        /// LoadApplicationSettings parses with the same culture. Voltages and temperatures are
        /// saved through their properties in user units, not thousandths. IsSmi22, IsShuntDisabled
        /// and the ramp maxima are not saved.
        /// </summary>
        public override void SaveApplicationSettings(XmlWriter xmlWriter)
        {
            xmlWriter.WriteElementString("ProjectName", ProjectName);
            xmlWriter.WriteElementString("IsIN1HighActive", IsIN1HighActive.ToString());
            xmlWriter.WriteElementString("IsIN2HighActive", IsIN2HighActive.ToString());
            xmlWriter.WriteElementString("IsIN3HighActive", IsIN3HighActive.ToString());
            xmlWriter.WriteElementString("IsIN4HighActive", IsIN4HighActive.ToString());
            xmlWriter.WriteElementString("Input6MaxValue", Input6MaxValue.ToString());
            xmlWriter.WriteElementString("Input6MinValue", Input6MinValue.ToString());
            xmlWriter.WriteElementString("IsInput6_010V", IsInput6_010V.ToString());
            xmlWriter.WriteElementString("IsInput6_05V", IsInput6_05V.ToString());
            xmlWriter.WriteElementString("IsInput6_PWM", IsInput6_PWM.ToString());

            // All four type flags are saved, so loading restores the same selection.
            xmlWriter.WriteElementString("OutputIsType1Checked", _outputsViewModel.IsType1Checked.ToString());
            xmlWriter.WriteElementString("OutputIsType2Checked", _outputsViewModel.IsType2Checked.ToString());
            xmlWriter.WriteElementString("OutputIsType3Checked", _outputsViewModel.IsType3Checked.ToString());
            xmlWriter.WriteElementString("OutputIsType4Checked", _outputsViewModel.IsType4Checked.ToString());

            xmlWriter.WriteElementString("OutputT1O1Pulse", _outputsViewModel.T1O1Pulse.ToString());
            xmlWriter.WriteElementString("OutputT1O2PWMFreq", _outputsViewModel.T1O2PWMFreq.ToString());
            xmlWriter.WriteElementString("OutputT1O2S2Torque", _outputsViewModel.T1O2S2Torque.ToString());
            xmlWriter.WriteElementString("OutputT2O1PWMFreq", _outputsViewModel.T2O1PWMFreq.ToString());
            xmlWriter.WriteElementString("OutputT2O2PWMFreq", _outputsViewModel.T2O2PWMFreq.ToString());
            xmlWriter.WriteElementString("OutputT2O2S2Torque", _outputsViewModel.T2O2S2Torque.ToString());

            xmlWriter.WriteElementString("VelocityWindow", VelocityWindow.ToString());
            xmlWriter.WriteElementString("VelocityWindowTime", VelocityWindowTime.ToString());
            xmlWriter.WriteElementString("VelocityThreshold", VelocityThreshold.ToString());
            xmlWriter.WriteElementString("VelocityThresholdTime", VelocityThresholdTime.ToString());
            xmlWriter.WriteElementString("MaxCurrent", MaxCurrent.ToString());
            xmlWriter.WriteElementString("MinimumSWVoltage", MinimumSWVoltage.ToString());
            xmlWriter.WriteElementString("MaximumSWVoltage", MaximumSWVoltage.ToString());
            xmlWriter.WriteElementString("MinimumSWTemperature", MinimumSWTemperature.ToString());
            xmlWriter.WriteElementString("MaximumSWTemperature", MaximumSWTemperature.ToString());
            xmlWriter.WriteElementString("ProportionalGain", ProportionalGain.ToString());
            xmlWriter.WriteElementString("IntegralGain", IntegralGain.ToString());
            xmlWriter.WriteElementString("DerivativeGain", DerivativeGain.ToString());
            xmlWriter.WriteElementString("Speed1", Speed1.ToString());
            xmlWriter.WriteElementString("Speed2", Speed2.ToString());
            xmlWriter.WriteElementString("Speed3", Speed3.ToString());
            xmlWriter.WriteElementString("Speed4", Speed4.ToString());
            xmlWriter.WriteElementString("Speed5", Speed5.ToString());
            xmlWriter.WriteElementString("Speed6", Speed6.ToString());
            xmlWriter.WriteElementString("Speed7", Speed7.ToString());
            xmlWriter.WriteElementString("Speed8", Speed8.ToString());
            xmlWriter.WriteElementString("RateOfAcceleration", RateOfAcceleration.ToString());
            xmlWriter.WriteElementString("RateOfDeceleration", RateOfDeceleration.ToString());
            // Element order doesn't have to match the load code, because LoadApplicationSettings
            // matches elements by name.
            xmlWriter.WriteElementString("OutputT2O1S1Velocity", _outputsViewModel.T2O1S1Velocity.ToString());
            xmlWriter.WriteElementString("OutputT3O1Frequency", _outputsViewModel.T3O1Frequency.ToString());
            xmlWriter.WriteElementString("OutputT4O1PWMFreq", _outputsViewModel.T4O1PWMFreq.ToString());
            xmlWriter.WriteElementString("OutputT4O1S1Velocity", _outputsViewModel.T4O1S1Velocity.ToString());
            xmlWriter.WriteElementString("OutputT4O2PWMFreq", _outputsViewModel.T4O2PWMFreq.ToString());
            xmlWriter.WriteElementString("OutputT4O2S2Torque", _outputsViewModel.T4O2S2Torque.ToString());
            xmlWriter.WriteElementString("ContinuousTorque", ContinuousTorque.ToString());
            xmlWriter.WriteElementString("PeakTorque", PeakTorque.ToString());
            xmlWriter.WriteElementString("PeakTime", PeakTime.ToString());
            xmlWriter.WriteElementString("SWVoltage", SWVoltage.ToString());

            // Only the enabled flag is stored; loading derives the disabled flag from it.
            xmlWriter.WriteElementString("ShuntEnabled", _bIsShuntEnabled.ToString());
            xmlWriter.WriteElementString("ShuntBallastThreshold", _shuntBallastThreshold.ToString());
            xmlWriter.WriteElementString("ShuntHysteresis", _shuntHysteresis.ToString());
        }

        /// <summary>
        /// Resets subindices 0x03 and 0x01 of 0x2C10 to 0 and commits before parsing, so the
        /// controller is changed even if parsing fails later. Values are assigned through the
        /// properties so bindings refresh, but nothing else reaches the drive until LoadProgram
        /// runs.
        /// </summary>
        public override void LoadApplicationSettings(XmlReader xmlReader)
        {
            WriteRegister("0x2C10", "0x03", "0");
            WriteRegister("0x2C10", "0x01", "0");
            _motionController.CommitParameters();

            // Reads until the reader sits on an end element at the top of the loop. Each known
            // name hands the reader to GetValueForNode, which leaves it one node past that
            // element's end tag. The Read at the top then advances once more before the next name
            // test. Unknown names are passed over without parsing.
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
                else if (xmlReader.Name == "Input6MaxValue")
                {
                    Input6MaxValue = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "Input6MinValue")
                {
                    Input6MinValue = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "IsInput6_010V")
                {
                    // These three modes are applied in file order. A mode loaded as true clears
                    // the other two, so the last true one in the file wins.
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
                else if (xmlReader.Name == "IntegralGain")
                {
                    IntegralGain = uint.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputIsType1Checked")
                {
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
                    _outputsViewModel.T1O1Pulse = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputT1O2PWMFreq")
                {
                    _outputsViewModel.T1O2PWMFreq = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputT1O2S2Torque")
                {
                    _outputsViewModel.T1O2S2Torque = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputT2O1PWMFreq")
                {
                    _outputsViewModel.T2O1PWMFreq = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputT2O2PWMFreq")
                {
                    _outputsViewModel.T2O2PWMFreq = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputT2O2S2Torque")
                {
                    _outputsViewModel.T2O2S2Torque = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "VelocityWindow")
                {
                    VelocityWindow = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "VelocityWindowTime")
                {
                    VelocityWindowTime = UInt16.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "VelocityThreshold")
                {
                    VelocityThreshold = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "VelocityThresholdTime")
                {
                    VelocityThresholdTime = UInt16.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "MaxCurrent")
                {
                    MaxCurrent = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "MinimumSWVoltage")
                {
                    // Assigned through the scaled properties, so the file's user values go back
                    // into thousandths: 12.5 becomes 12500.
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
                else if (xmlReader.Name == "DerivativeGain")
                {
                    DerivativeGain = uint.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "Speed1")
                {
                    Speed1 = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "Speed2")
                {
                    Speed2 = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "Speed3")
                {
                    Speed3 = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "Speed4")
                {
                    Speed4 = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "Speed5")
                {
                    Speed5 = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "Speed6")
                {
                    Speed6 = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "Speed7")
                {
                    Speed7 = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "Speed8")
                {
                    Speed8 = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "RateOfAcceleration")
                {
                    RateOfAcceleration = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "RateOfDeceleration")
                {
                    RateOfDeceleration = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputT2O1S1Velocity")
                {
                    _outputsViewModel.T2O1S1Velocity = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputT3O1Frequency")
                {
                    _outputsViewModel.T3O1Frequency = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputT4O1PWMFreq")
                {
                    _outputsViewModel.T4O1PWMFreq = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputT4O1S1Velocity")
                {
                    _outputsViewModel.T4O1S1Velocity = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputT4O2PWMFreq")
                {
                    _outputsViewModel.T4O2PWMFreq = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputT4O2S2Torque")
                {
                    _outputsViewModel.T4O2S2Torque = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "ContinuousTorque")
                {
                    ContinuousTorque = UInt32.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "PeakTorque")
                {
                    PeakTorque = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "PeakTime")
                {
                    PeakTime = UInt16.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "SWVoltage")
                {
                    SWVoltage = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "ShuntEnabled")
                {
                    // The two shunt flags are set as complements through their properties. The
                    // threshold and hysteresis fields below are set directly, so no change
                    // notification is raised for them.
                    IsShuntEnabled = Boolean.Parse(GetValueForNode(xmlReader));
                    IsShuntDisabled = !IsShuntEnabled;
                }
                else if (xmlReader.Name == "ShuntBallastThreshold")
                {
                    // Loaded whatever IsSmi22 is, but LoadProgram sends these values only to SMI22
                    // devices.
                    _shuntBallastThreshold = int.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "ShuntHysteresis")
                {
                    _shuntHysteresis = int.Parse(GetValueForNode(xmlReader));
                }
            }
        }

        /// <summary>
        /// Reads forward to the current element's end tag, keeping the value of the last text node
        /// it sees, then reads once more to step past the end tag. If there is no text node it
        /// returns string.Empty, which the Parse calls in the caller reject with a FormatException.
        /// </summary>
        private string GetValueForNode(XmlReader xmlReader)
        {
            string value = string.Empty;
            while (xmlReader.NodeType != XmlNodeType.EndElement)
            {
                xmlReader.Read();
                if (xmlReader.NodeType == XmlNodeType.Text)
                {
                    value = xmlReader.Value;
                }
            }
            xmlReader.Read();
            return value;
        }

        #endregion
    }
}
