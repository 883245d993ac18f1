/*
 * Backs a configuration screen for one drive program. The constructor reads the product code. On a
 * virtual node it fills defaults from fixed numbers and ParametersConverter entries keyed by that
 * code; otherwise it reads the current settings from device objects and converts them from native
 * units. Several properties keep the device's scale internally (thousandths for voltage and
 * temperature limits, tenths for the torque window time) and rescale in their getters and setters.
 * LoadProgram converts the edited values back, writes them through WriteRegister and commits.
 * SaveApplicationSettings and LoadApplicationSettings round-trip the same settings as XML
 * elements. Shunt settings are touched only when the product code sets IsSmi22.
 */
using MCLIB_NET;
using IxvaVex.ViewModels.ViewHelpers;
using System;
using System.Linq;
using System.Xml;

namespace IxvaVex.ViewModels
{
    /// <summary>
    /// The constructor passes the controller to ProgramViewModel and then uses _motionController
    /// for every device access. Every property setter here raises OnPropertyChanged so bound views
    /// refresh.
    /// </summary>
    public class C101ViewModel : ProgramViewModel
    {
        #region Constants

        /// <summary>
        /// The constructor checks output type 2 by default, so it also selects the type 2 image.
        /// </summary>
        public const string OUTPUT_2_IMAGE_SOURCE = "/IxvaVex;component/Resources/Images/TorqueC100/Outputs1.png";
        public const string OUTPUT_10_IMAGE_SOURCE = "/IxvaVex;component/Resources/Images/TorqueC100/Outputs2.png";
        #endregion

        #region attributes

        /// <summary>
        /// Public field assigned from outside. LoadProgram copies the input 5 and 6 ranges into it
        /// only after all device writes. If it is null, the NullReferenceException is caught inside
        /// LoadProgram and reported as a load error after the writes have already run.
        /// </summary>
        public MonitoringViewModel monitoringViewModel;

        private OutputsViewModel _outputsViewModel;

        /// <summary>
        /// Read from object 0x1018 subindex 0x02 in the constructor. Its decimal text keys every
        /// ParametersConverter lookup, and the value 14403 sets _bIsSmi22.
        /// </summary>
        private uint ProductCodeValue;

        private string _outputImageSource;

        private bool _isIN1HighActive;

        private bool _isIN2HighActive;

        private bool _isIN4HighActive;

        /// <summary>
        /// Range bounds in mNm as shown in the view. LoadProgram converts each with
        /// GetNativeTorqueFrom_mNm and also copies them into monitoringViewModel.
        /// </summary>
        private double _input5MaxValue;

        private double _input5MinValue;

        private double _input6MaxValue;

        private double _input6MinValue;

        /// <summary>
        /// Three flags per analog input form a one-of-three choice enforced by the property
        /// setters. Nothing outside those setters assigns these fields.
        /// </summary>
        private bool _isInput5_010V;

        private bool _isInput5_05V;

        private bool _isInput5_PWM;

        private bool _isInput6_010V;

        private bool _isInput6_05V;

        private bool _isInput6_PWM;

        /// <summary>
        /// Backs TorqueWindow in mNm. The constructor converts it from native torque and
        /// LoadProgram converts it back before writing object 0x2508.
        /// </summary>
        private double _dVelocityWindow;

        /// <summary>
        /// Held in device units, ten times what TorqueWindowTime shows. The setter keeps it within
        /// the ushort range 0..65535 even though the field is typed as double.
        /// </summary>
        private double _u16VelocityWindowTime;

        /// <summary>
        /// _dMaxCurrent is in mA, rounded to a whole number by GetmACurrentFrom_native. The two
        /// voltage limits are stored in thousandths and exposed divided by 1000.
        /// </summary>
        private double _dMaxCurrent;
        private double _dMinimumSWVoltage;
        private double _dMaximumSWVoltage;

        /// <summary>
        /// Unlike the voltage limits, this is kept in the shown unit. On a real node the
        /// constructor divides the device value by 1000, and LoadProgram multiplies by 1000 before
        /// writing.
        /// </summary>
        private double _dSWVoltage;

        /// <summary>
        /// Stored in thousandths. They are read as signed 32-bit, so negative limits such as the
        /// -40000 virtual default keep their sign.
        /// </summary>
        private double _dMinimumSWTemperature;
        private double _dMaximumSWTemperature;

        /// <summary>
        /// Raw unsigned values copied without conversion. They are read from object 0x2503 and
        /// written to both 0x2503 and 0x2502.
        /// </summary>
        private uint _u32ProportionalGain;
        private uint _u32IntegralGain;
        private uint _u32ConstantScaling;

        /// <summary>
        /// The enable and disable flags form an opposite pair for two bound options. The
        /// constructor and LoadApplicationSettings always set both together, but only
        /// _bIsShuntEnabled goes to the device and to XML.
        /// </summary>
        private bool _bIsShuntDisabled;
        private bool _bIsShuntEnabled;
        private int _shuntBallastThreshold;
        private int _shuntHysteresis;

        /// <summary>
        /// Derived from the product code in the constructor. It gates every shunt read in the
        /// constructor and every shunt write in LoadProgram.
        /// </summary>
        private bool _bIsSmi22;

        #endregion

        #region Properties
        public OutputsViewModel OutputsViewModel
        {
            get { return _outputsViewModel; }
            set { _outputsViewModel = value; OnPropertyChanged(() => OutputsViewModel); }
        }

        public string OutputImageSource
        {
            get { return _outputImageSource; }
            set { _outputImageSource = value; OnPropertyChanged(() => OutputImageSource); }
        }

        public string ProjectName
        {
            get { return _projName; }
            set { _projName = value;  OnPropertyChanged(() => ProjectName); }
        }
        /// <summary>
        /// Each flag marks an input as high-active. GetPolarityDriverValue clears the matching bit
        /// for every flag that is false.
        /// </summary>
        public bool IsIN1HighActive
        {
            get { return _isIN1HighActive; }
            set { _isIN1HighActive = value; OnPropertyChanged(() => IsIN1HighActive); }
        }

        public bool IsIN2HighActive
        {
            get { return _isIN2HighActive; }
            set { _isIN2HighActive = value; OnPropertyChanged(() => IsIN2HighActive); }
        }

        public bool IsIN4HighActive
        {
            get { return _isIN4HighActive; }
            set { _isIN4HighActive = value; OnPropertyChanged(() => IsIN4HighActive); }
        }

        public double Input5MaxValue
        {
            get { return _input5MaxValue; }
            set { _input5MaxValue = value; OnPropertyChanged(() => Input5MaxValue); }
        }

        public double Input5MinValue
        {
            get { return _input5MinValue; }
            set { _input5MinValue = value; OnPropertyChanged(() => Input5MinValue); }
        }

        public double Input6MaxValue
        {
            get { return _input6MaxValue; }
            set { _input6MaxValue = value; OnPropertyChanged(() => Input6MaxValue); }
        }

        public double Input6MinValue
        {
            get { return _input6MinValue; }
            set { _input6MinValue = value; OnPropertyChanged(() => Input6MinValue); }
        }

        /// <summary>
        /// Setting any Input 5 mode to true clears the other two through their own setters, which
        /// notify the view. The recursion ends because those calls pass false. Setting a mode to
        /// false selects nothing else, so all three can be false, and LoadProgram then writes mode
        /// code 0.
        /// </summary>
        public bool IsInput5_010V
        {
            get { return _isInput5_010V; }
            set
            {
                _isInput5_010V = value;
                OnPropertyChanged(() => IsInput5_010V);

                if (_isInput5_010V == true)
                {
                    IsInput5_05V = false;
                    IsInput5_PWM = false;
                }
            }
        }

        public bool IsInput5_05V
        {
            get { return _isInput5_05V; }
            set
            {
                _isInput5_05V = value;
                OnPropertyChanged(() => IsInput5_05V);

                if (_isInput5_05V == true)
                {
                    IsInput5_010V = false;
                    IsInput5_PWM = false;
                }
            }
        }
        public bool IsInput5_PWM
        {
            get { return _isInput5_PWM; }
            set
            {
                _isInput5_PWM = value;
                OnPropertyChanged(() => IsInput5_PWM);
                if (_isInput5_PWM == true)
                {
                    IsInput5_010V = false;
                    IsInput5_05V = false;
                }
            }
        }

        /// <summary>
        /// Same one-of-three rule as the Input 5 modes, applied to input 6.
        /// </summary>
        public bool IsInput6_010V
        {
            get { return _isInput6_010V; }
            set
            {
                _isInput6_010V = value;
                OnPropertyChanged(() => IsInput6_010V);
                if (_isInput6_010V == true)
                {
                    IsInput6_05V = false;
                    IsInput6_PWM = false;
                }
            }
        }

        public bool IsInput6_05V
        {
            get { return _isInput6_05V; }
            set
            {
                _isInput6_05V = value;
                OnPropertyChanged(() => IsInput6_05V);
                if (_isInput6_05V == true)
                {
                    IsInput6_010V = false;
                    IsInput6_PWM = false;
                }
            }
        }

        public bool IsInput6_PWM
        {
            get { return _isInput6_PWM; }
            set
            {
                _isInput6_PWM = value;
                OnPropertyChanged(() => IsInput6_PWM);
                if (_isInput6_PWM == true)
                {
                    IsInput6_010V = false;
                    IsInput6_05V = false;
                }
            }
        }

        public double TorqueWindow
        {
            get { return _dVelocityWindow; }
            set { _dVelocityWindow = value;  OnPropertyChanged(() => TorqueWindow); }
        }

        /// <summary>
        /// The getter divides the stored count by 10 and rounds to one decimal. The setter
        /// multiplies by 10, rounds with Math.Round's default banker's rounding, clamps to 0..65535
        /// and casts to ushort. For example, entering 1.25 gives 12.5, which rounds to 12 and reads
        /// back as 1.2; entering -3 stores 0.
        /// </summary>
        public double TorqueWindowTime
        {
            get { return Math.Round(_u16VelocityWindowTime / 10.0, 1); }
            set { _u16VelocityWindowTime =(ushort)Math.Min(Math.Max(Math.Round(value * 10.0, 0),0),65535); OnPropertyChanged(() => TorqueWindowTime); }
        }

        public double MaxCurrent
        {
            get { return _dMaxCurrent; }
            set { _dMaxCurrent = value;  OnPropertyChanged(() => MaxCurrent); }
        }

        /// <summary>
        /// Read-only limit taken from the controller's system protection settings. Without a
        /// controller a fixed fallback is returned: 25000 here, 8 for the voltage and -40 for the
        /// temperature below.
        /// </summary>
        public double MaximumHWPeakCurrent
        {
            get
            {
                if (_motionController != null)
                    return _motionController.ConfigHelperSync.SystemProtectionSettings.MaximumHWPeakCurrent;
                else
                    return 25000;
            }
        }

        /// <summary>
        /// The device value is divided by 1000.0 so it is on the same scale as MinimumSWVoltage.
        /// </summary>
        public double MinimumHWVoltage
        {
            get {
                if (_motionController != null)
                    return _motionController.ConfigHelperSync.SystemProtectionSettings.MinimumHWVoltage / 1000.0;
                else
                    return 8;
            }
        }

        /// <summary>
        /// Exposed as the stored value divided by 1000; the setter multiplies back. Setting 8
        /// stores 8000, the constructor's virtual-node default.
        /// </summary>
        public double MinimumSWVoltage
        {
            get { return _dMinimumSWVoltage / 1000; }
            set { _dMinimumSWVoltage = value * 1000; OnPropertyChanged(() => MinimumSWVoltage); }
        }
        public double MaximumSWVoltage
        {
            get { return _dMaximumSWVoltage / 1000; }
            set { _dMaximumSWVoltage = value * 1000; OnPropertyChanged(() => MaximumSWVoltage); }
        }

        public double SWVoltage
        {
            get { return _dSWVoltage; }
            set { _dSWVoltage = value;  OnPropertyChanged("SWVoltage"); }
        }

        public double MinimumHWTemperature
        {
            get
            {
                if (_motionController != null)
                    return _motionController.ConfigHelperSync.SystemProtectionSettings.MinimumHWTemperature / 1000.0;
                else
                    return -40;
            }
        }

        /// <summary>
        /// Same thousandths scaling as the voltage limits: setting 110 stores 110000.
        /// </summary>
        public double MinimumSWTemperature
        {
            get { return _dMinimumSWTemperature / 1000; }
            set { _dMinimumSWTemperature = (value * 1000);  OnPropertyChanged(() => MinimumSWTemperature); }
        }

        public double MaximumSWTemperature
        {
            get { return _dMaximumSWTemperature / 1000; }
            set { _dMaximumSWTemperature = value * 1000; OnPropertyChanged(() => MaximumSWTemperature);  }
        }

        public uint ProportionalGain
        {
            get { return _u32ProportionalGain; }
            set { _u32ProportionalGain = value; OnPropertyChanged(() => ProportionalGain); }
        }

        public uint IntegralGain
        {
            get { return _u32IntegralGain; }
            set { _u32IntegralGain = value; OnPropertyChanged(() => IntegralGain); }
        }

        public uint ConstantScaling
        {
            get { return _u32ConstantScaling; }
            set { _u32ConstantScaling = value; OnPropertyChanged(() => ConstantScaling); }
        }

        /// <summary>
        /// Bounds for the torque window editor, converted to user torque units. Unlike the hardware
        /// limits, these getters use _motionController without a null check, so they require a
        /// controller.
        /// </summary>
        public double TorqueWindowMinValue
        {
            get { return _motionController.UnitsConverter.GetTorqueUserValue(_motionController.ConfigHelperSync.ThresholdsSettings.TorqueWindowMinValue); }
        }

        public double TorqueWindowMaxValue
        {
            get { return _motionController.UnitsConverter.GetTorqueUserValue(_motionController.ConfigHelperSync.ThresholdsSettings.TorqueWindowMaxValue); }
        }

        /// <summary>
        /// Window time bounds are passed through from the thresholds settings without unit
        /// conversion.
        /// </summary>
        public double TorqueWindowTimeMinValue
        {
            get { return _motionController.ConfigHelperSync.ThresholdsSettings.TorqueWindowTimeMinValue; }
        }

        public double TorqueWindowTimeMaxValue
        {
            get { return _motionController.ConfigHelperSync.ThresholdsSettings.TorqueWindowTimeMaxValue; }
        }

        /// <summary>
        /// The shunt setters only store and notify; they do not clear each other. Whoever assigns
        /// one flag must set the other to its opposite.
        /// </summary>
        public bool IsShuntDisabled
        {
            get { return _bIsShuntDisabled; }
            set { _bIsShuntDisabled = value; OnPropertyChanged("IsShuntDisabled"); }
        }

        public bool IsShuntEnabled
        {
            get { return _bIsShuntEnabled; }
            set {_bIsShuntEnabled = value; OnPropertyChanged("IsShuntEnabled");}
        }

        /// <summary>
        /// Written as a plain integer to object 0x2103 subindex 0x04; the hysteresis goes to
        /// subindex 0x03. Both are written only when IsSmi22 is true.
        /// </summary>
        public int ShuntBallastThreshold
        {
            get { return _shuntBallastThreshold; }
            set { _shuntBallastThreshold = value; OnPropertyChanged("ShuntBallastThreshold"); }
        }

        public int ShuntHysteresis
        {
            get { return _shuntHysteresis; }
            set { _shuntHysteresis = value; OnPropertyChanged("ShuntHysteresis"); }
        }
        
        public bool IsSmi22
        {
            get { return _bIsSmi22; }
            set {_bIsSmi22 = value; OnPropertyChanged("IsSmi22");}
        }


        #endregion

        #region Constructors

        /// <summary>
        /// Reads the product code from the network first, because it decides IsSmi22 and keys the
        /// ParametersConverter lookups. The virtual-node branch uses fixed numbers and table
        /// entries. The other branch re-reads each object from the device and converts it to the
        /// stored scale. There is no try/catch here, so any read or parse exception propagates out
        /// of the constructor.
        /// </summary>
        public C101ViewModel(MCManager.Models.MotionController motionController)
            : base(motionController)
        {
            MCManager.Models.MCObject warningProductCode = _motionController.getObjectByIndex("0x1018", "0x02");
            warningProductCode = this._motionController.readMCObjectFromNetwork(warningProductCode);
            this.ProductCodeValue = MCManager.Models.DataConverter.getNumericValueU32(warningProductCode.Value);

            ParametersConverter paramConverter = ParametersConverter.Instance;

            // 14403 is the only product code that sets _bIsSmi22; every other code skips the shunt
            // reads and writes.
            if (this.ProductCodeValue == 14403)
            {
                this._bIsSmi22 = true;
            }
            else
            {
                this._bIsSmi22 = false;
            }

            // Outputs start with both types enabled and type 2 checked, matching the type 2 image
            // chosen next.
            _outputsViewModel = new OutputsViewModel(motionController);

            _outputsViewModel.IsType2Enabled = true;
            _outputsViewModel.IsType10Enabled = true;
            _outputsViewModel.IsType2Checked = true;
            _outputImageSource = OUTPUT_2_IMAGE_SOURCE;


            _projName = "C101";
            _isIN1HighActive = true;
            _isIN2HighActive = true;
            _isIN4HighActive = true;

            _input5MaxValue = 0;
            _input5MinValue = 20000;
            _input6MaxValue = 1000;
            _input6MinValue = 0;

            // Assigned through the properties so the one-of-three rule clears the other Input 5
            // and Input 6 mode flags.
            IsInput5_010V = true;

            IsInput6_010V = true;

            // The maximum voltage limit comes from the parameter table on both real and virtual
            // nodes; it is not read from the device.
            this._dMaximumSWVoltage = double.Parse(paramConverter.getParametersById(ProductCodeValue.ToString(), "MaximumOverVoltageWarningLevel"));

            // A virtual node has no device to read. Fixed numbers are given in the stored scale:
            // thousandths for temperatures and the minimum voltage, and 10 for the window time,
            // which shows as 1.0.
            if (motionController.OnlineInfo.IsVirtualNode)
            {
                _dVelocityWindow = 50;
                _u16VelocityWindowTime = 10;

                this._dMaxCurrent = double.Parse(paramConverter.getParametersById(ProductCodeValue.ToString(), "MaximumSystemCurrent"));
                this._dMinimumSWTemperature = -40 * 1000;

                this._dMaximumSWTemperature = 110 * 1000;

                this._dMinimumSWVoltage = 8 * 1000;

                this._dSWVoltage = double.Parse(paramConverter.getParametersById(ProductCodeValue.ToString(), "OverVoltageWarningLevel"));
                this._u32ProportionalGain = uint.Parse(paramConverter.getParametersById(ProductCodeValue.ToString(), "C100_ProportionalGain"));
                this._u32IntegralGain = uint.Parse(paramConverter.getParametersById(ProductCodeValue.ToString(), "C100_IntegralGain"));
                this._u32ConstantScaling = uint.Parse(paramConverter.getParametersById(ProductCodeValue.ToString(), "C100_ConstantScaling"));

                // A virtual IsSmi22 node starts with the shunt disabled. On other products the
                // shunt fields keep their default false and zero values.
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
                // Each setting follows the same pattern: look up the cached object, replace it
                // with a fresh network read, then convert its Value. Here the unsigned 16-bit
                // native torque becomes mNm through GetmNmTorqueFrom_Native, and its text result
                // is parsed back to double.
                MCManager.Models.MCObject warningTorqueWindow = _motionController.getObjectByIndex("0x2508", "0x00");
                warningTorqueWindow = this._motionController.readMCObjectFromNetwork(warningTorqueWindow);
                this._dVelocityWindow = double.Parse(this.GetmNmTorqueFrom_Native(MCManager.Models.DataConverter.getNumericValueU16(warningTorqueWindow.Value)));

                MCManager.Models.MCObject warningTorqueWindowTimeLimit = _motionController.getObjectByIndex("0x2509", "0x00");
                warningTorqueWindowTimeLimit = this._motionController.readMCObjectFromNetwork(warningTorqueWindowTimeLimit);
                // Stored raw; TorqueWindowTime divides it by 10 for display.
                this._u16VelocityWindowTime = MCManager.Models.DataConverter.getNumericValueU16(warningTorqueWindowTimeLimit.Value);

                MCManager.Models.MCObject warningMaxCurrent = _motionController.getObjectByIndex("0x6073", "0x00");
                warningMaxCurrent = this._motionController.readMCObjectFromNetwork(warningMaxCurrent);
                // The native rated current is converted to mA and rounded to a whole number before
                // it is parsed back.
                this._dMaxCurrent = double.Parse(this.GetmACurrentFrom_native(MCManager.Models.DataConverter.getNumericValueU16(warningMaxCurrent.Value)));

                MCManager.Models.MCObject warningMinSWVoltage = _motionController.getObjectByIndex("0x2101", "0x03");
                warningMinSWVoltage = this._motionController.readMCObjectFromNetwork(warningMinSWVoltage);
                this._dMinimumSWVoltage = MCManager.Models.DataConverter.getNumericValueU32(warningMinSWVoltage.Value);

                MCManager.Models.MCObject warningSWVoltage = _motionController.getObjectByIndex("0x2101", "0x02");
                warningSWVoltage = this._motionController.readMCObjectFromNetwork(warningSWVoltage);
                // Goes through the SWVoltage property after dividing by 1000.0, so the field holds
                // the shown unit. For example, a device value of 24000 becomes 24.
                this.SWVoltage = MCManager.Models.DataConverter.getNumericValueU32(warningSWVoltage.Value) / 1000.0;

                MCManager.Models.MCObject warningMinSWTemperature = _motionController.getObjectByIndex("0x20C2", "0x03");
                warningMinSWTemperature = this._motionController.readMCObjectFromNetwork(warningMinSWTemperature);
                // Temperatures use the signed 32-bit reader, unlike the voltages, and stay in
                // thousandths.
                this._dMinimumSWTemperature = MCManager.Models.DataConverter.getNumericValue32(warningMinSWTemperature.Value);

                MCManager.Models.MCObject warningMaxSWTemperature = _motionController.getObjectByIndex("0x20C2", "0x02");
                warningMaxSWTemperature = this._motionController.readMCObjectFromNetwork(warningMaxSWTemperature);
                this._dMaximumSWTemperature = MCManager.Models.DataConverter.getNumericValue32(warningMaxSWTemperature.Value);

                // Gains and scaling are read from object 0x2503 only, as raw unsigned 32-bit
                // values.
                MCManager.Models.MCObject warningProportionalGain = _motionController.getObjectByIndex("0x2503", "0x01");
                warningProportionalGain = this._motionController.readMCObjectFromNetwork(warningProportionalGain);
                this._u32ProportionalGain = MCManager.Models.DataConverter.getNumericValueU32(warningProportionalGain.Value);

                MCManager.Models.MCObject warningIntegralGain = _motionController.getObjectByIndex("0x2503", "0x02");
                warningIntegralGain = this._motionController.readMCObjectFromNetwork(warningIntegralGain);
                this._u32IntegralGain = MCManager.Models.DataConverter.getNumericValueU32(warningIntegralGain.Value);

                MCManager.Models.MCObject warningConstantScaling = _motionController.getObjectByIndex("0x2503", "0x03");
                warningConstantScaling = this._motionController.readMCObjectFromNetwork(warningConstantScaling);
                this._u32ConstantScaling = MCManager.Models.DataConverter.getNumericValueU32(warningConstantScaling.Value);

                if (_bIsSmi22)
                {
                    MCManager.Models.MCObject protectionShuntActivation = _motionController.getObjectByIndex("0x2103", "0x01");
                    protectionShuntActivation = this._motionController.readMCObjectFromNetwork(protectionShuntActivation);
                    // An activation value of 1 means enabled; any other value is treated as
                    // disabled.
                    if (MCManager.Models.DataConverter.getNumericValueU8(protectionShuntActivation.Value) == 1)
                    {
                        this._bIsShuntDisabled = false;
                        this._bIsShuntEnabled = true;
                    }
                    else
                    {
                        this._bIsShuntDisabled = true;
                        this._bIsShuntEnabled = false;
                    }

                    MCManager.Models.MCObject protectionShuntBallast = _motionController.getObjectByIndex("0x2103", "0x04");
                    protectionShuntBallast = this._motionController.readMCObjectFromNetwork(protectionShuntBallast);
                    // The threshold is read as signed 32-bit and the hysteresis as unsigned 8-bit.
                    // Neither is scaled.
                    this._shuntBallastThreshold = MCManager.Models.DataConverter.getNumericValue32(protectionShuntBallast.Value);

                    MCManager.Models.MCObject protectionShuntHisteresis = _motionController.getObjectByIndex("0x2103", "0x03");
                    protectionShuntHisteresis = this._motionController.readMCObjectFromNetwork(protectionShuntHisteresis);
                    this._shuntHysteresis = MCManager.Models.DataConverter.getNumericValueU8(protectionShuntHisteresis.Value);
                }
            }
        }
        
        #endregion

        #region Method

        /// <summary>
        /// Starts with all 16 bits set (65535). It clears bit 0 when IN1 is not high-active, bit 1
        /// for IN2 and bit 3 for IN4; all other bits stay set. With IN1 and IN4 low-active the
        /// result is 65535 - 1 - 8, returned as the text 65526. The complement promotes to int, so
        /// each result is cast back to UInt16.
        /// </summary>
        public string GetPolarityDriverValue()
        {
            UInt16 byRotationDriverValue = ushort.MaxValue;
            if (_isIN1HighActive == false)
            {
                byRotationDriverValue = (UInt16)(byRotationDriverValue & (~System.Convert.ToUInt16("0001", 2)));
            }
            if (_isIN2HighActive == false)
            {
                byRotationDriverValue = (UInt16)(byRotationDriverValue & (~System.Convert.ToUInt16("0010", 2)));
            }
            if (_isIN4HighActive == false)
            {
                byRotationDriverValue = (UInt16)(byRotationDriverValue & (~System.Convert.ToUInt16("1000", 2)));
            }
            return byRotationDriverValue.ToString();
        }

        /// <summary>
        /// Converts mNm to native torque through the controller's UnitsConverter and returns it as
        /// text for WriteRegister.
        /// </summary>
        private string GetNativeTorqueFrom_mNm(double torque_mNm)
        {
            return _motionController.UnitsConverter.torqueUserToNative(torque_mNm, "mNm").ToString();
        }

        /// <summary>
        /// Inverse of GetNativeTorqueFrom_mNm. Its caller parses the text with double.Parse, so
        /// formatting and parsing both use the current culture.
        /// </summary>
        private string GetmNmTorqueFrom_Native(double torque_native)
        {
            return _motionController.UnitsConverter.torqueNativeToUser(torque_native, "mNm").ToString();
        }

        private string GetNativeCurrentFrom_mNm(double torque_mNm)
        {
            return _motionController.UnitsConverter.torqueUserToNative(torque_mNm, "mNm").ToString();
        }

        private string GetActiveCountsFrom_us(double time_us)
        {
            uint bitAXIS_0_C6_AVOLTAGE = MCManager.Models.DataConverter.getNumericValueU32(_motionController.getObjectByIndex("0x2A1F", "0x01").SyncValue);
            return Math.Round((time_us * Math.Pow(10, -6) * bitAXIS_0_C6_AVOLTAGE), 0).ToString();
        }

        /// <summary>
        /// Divides the unsigned 32-bit cached value of object 0x2A0B subindex 0x01 by the frequency
        /// and rounds to whole counts. For example, a cached value of 1000000 at 20 Hz gives 50000.
        /// It uses SyncValue without a network read, and a zero frequency yields an infinite double
        /// rather than an exception.
        /// </summary>
        private string GetActiveCountsFrom_Hz(double time_Hz)
        {
            return Math.Round(MCManager.Models.DataConverter.getNumericValueU32(_motionController.getObjectByIndex("0x2A0B", "0x01").SyncValue) / time_Hz, 0).ToString();
        }

        /// <summary>
        /// Converts the output speed entries from rpm to native velocity text.
        /// </summary>
        private string GetNativeVelocityFrom_rpm(double velocity_rpm)
        {
            return _motionController.UnitsConverter.velocityUserToNative(velocity_rpm, "rpm").ToString();
        }

        private string GetNativeAccelerationFrom_rpm_s(double acceleration_rpm_s)
        {
            return _motionController.UnitsConverter.accelerationUserToNative(acceleration_rpm_s, "rpm/s").ToString();
        }

        /// <summary>
        /// Converts mA to rated native current and rounds to a whole number.
        /// GetmACurrentFrom_native is the inverse used by the constructor.
        /// </summary>
        private string GetNativeCurrentFrom_mA(double current_mA)
        {
            return Math.Round(_motionController.UnitsConverter.currentValueToRated(current_mA), 0).ToString();
        }

        private string GetmACurrentFrom_native(double current_native)
        {
            return Math.Round(_motionController.UnitsConverter.currentRatedToValue(current_native), 0).ToString();
        }

        /// <summary>
        /// Looks up the cached object, sets its Value as text, writes it to the device with
        /// confirmation, then calls setControllerNetworkValue. If the confirmed write throws, the
        /// second call is not reached and LoadProgram's catch skips all remaining writes.
        /// </summary>
        private void WriteRegister(string index, string subindex, string value)
        {
            MCManager.Models.MCObject warningObject = _motionController.getObjectByIndex(index, subindex);
            warningObject.Value = value;
            _motionController.writeMCObjectToNetworkConfirmed(warningObject);
            _motionController.setControllerNetworkValue(warningObject);
        }
        /// <summary>
        /// Get the title of the component.
        /// </summary>
        public override string GetProgramTitle()
        {
            return Resources.ResourceTexts.C101;
        }

        /// <summary>
        /// Turns off status-bar drive polling for the whole load and turns it back on at the end,
        /// including after a caught error. Inside the try it stops the drive, writes the limits,
        /// gains and shunt values, reads parameter categories back, writes outputs and inputs,
        /// commits, and finally passes the input ranges to monitoringViewModel. Without a
        /// controller, only the base load and the polling toggle run.
        /// </summary>
        public override void LoadProgram()
        {
            MCManager.Models.Statusbar.Instance.CanPoolDriveInformation = false;
            base.LoadProgram();

            if (_motionController != null)
            {
                try
                {
                    // Stop for setting parameters
                    EStateMachineStatusManaged currentState = _motionController.getCurrentState();
                    // Fault and FaultReactionActive states are left unchanged; any other state is
                    // switched to QuickStopActive before parameters are changed.
                    if (currentState != EStateMachineStatusManaged.Fault && currentState != EStateMachineStatusManaged.FaultReactionActive)
                    {
                        _motionController.setStateMachine(EStateMachineStatusManaged.QuickStopActive);
                    }

                    // Display values are converted back to device form: the torque window to
                    // native torque, the max current to rated native, and SWVoltage multiplied by
                    // 1000. The temperatures and the minimum voltage are already in thousandths
                    // and are only rounded by Convert.ToInt32.
                    WriteRegister("0x2508", "0x00", GetNativeTorqueFrom_mNm(this._dVelocityWindow));
                    WriteRegister("0x2509", "0x00", _u16VelocityWindowTime.ToString());
                    WriteRegister("0x6073", "0x00", GetNativeCurrentFrom_mA(this._dMaxCurrent));
                    WriteRegister("0x20C2", "0x02", Convert.ToInt32(_dMaximumSWTemperature).ToString());
                    WriteRegister("0x20C2", "0x03", Convert.ToInt32(_dMinimumSWTemperature).ToString());
                    WriteRegister("0x2101", "0x02", Convert.ToInt32(this.SWVoltage * 1000).ToString());
                    WriteRegister("0x2101", "0x03", Convert.ToInt32(this._dMinimumSWVoltage).ToString());
                    WriteRegister("0x2503", "0x01", this._u32ProportionalGain.ToString());
                    WriteRegister("0x2503", "0x02", this._u32IntegralGain.ToString());
                    WriteRegister("0x2503", "0x03", this._u32ConstantScaling.ToString());

                    // The same three gain values are also written to object 0x2502.
                    WriteRegister("0x2502", "0x01", this._u32ProportionalGain.ToString());
                    WriteRegister("0x2502", "0x02", this._u32IntegralGain.ToString());
                    WriteRegister("0x2502", "0x03", this._u32ConstantScaling.ToString());

                    // The shunt objects are written only on IsSmi22 devices, with the enabled flag
                    // sent as 1 or 0.
                    if (IsSmi22)
                    {
                        WriteRegister("0x2103", "0x01", (this._bIsShuntEnabled ? 1 : 0).ToString());
                        WriteRegister("0x2103", "0x04", this._shuntBallastThreshold.ToString());
                        WriteRegister("0x2103", "0x03", this._shuntHysteresis.ToString());
                    }

                    // Reads these parameter categories back from the controller after the writes
                    // above; GenericMCObjects is requested twice.
                    MCManager.Models.CategoryHelper.ReadParametersFromCategory(MCManager.Models.Category.GenericMCObjects, _motionController);
                    MCManager.Models.CategoryHelper.ReadParametersFromCategory(MCManager.Models.Category.GenericMCObjects, _motionController);
                    MCManager.Models.CategoryHelper.ReadParametersFromCategory(MCManager.Models.Category.MotionThresholds, _motionController);
                    MCManager.Models.CategoryHelper.ReadParametersFromCategory(MCManager.Models.Category.CurrentLoop, _motionController);
                    MCManager.Models.CategoryHelper.ReadParametersFromCategory(MCManager.Models.Category.Motion, _motionController);
                    MCManager.Models.CategoryHelper.ReadParametersFromCategory(MCManager.Models.Category.SystemProtections, _motionController);



                    // Type 2 wins if both flags are true, and if neither is checked no output
                    // configuration is written. Subindex 0x01 gets the type number, 0x02 and 0x04
                    // the PWM frequencies as counts, 0x03 a native velocity, and 0x05 a native
                    // torque.
                    if (_outputsViewModel.IsType2Checked == true)
                    {
                        WriteRegister("0x2C00", "0x01", "2");
                        WriteRegister("0x2C00", "0x02", GetActiveCountsFrom_Hz(_outputsViewModel.T2O1PWMFreq));
                        WriteRegister("0x2C00", "0x03", GetNativeVelocityFrom_rpm(_outputsViewModel.T2O1S1Velocity));
                        WriteRegister("0x2C00", "0x04", GetActiveCountsFrom_Hz(_outputsViewModel.T2O2PWMFreq));
                        WriteRegister("0x2C00", "0x05", GetNativeTorqueFrom_mNm(_outputsViewModel.T2O2S2Torque));
                    }
                    else if (_outputsViewModel.IsType10Checked == true)
                    {
                        WriteRegister("0x2C00", "0x01", "10");
                        WriteRegister("0x2C00", "0x02", GetActiveCountsFrom_Hz(_outputsViewModel.T10O1PWMFreq));
                        WriteRegister("0x2C00", "0x03", GetNativeVelocityFrom_rpm(_outputsViewModel.T10O1S1Velocity));
                        WriteRegister("0x2C00", "0x04", GetActiveCountsFrom_Hz(_outputsViewModel.T10O2PWMFreq));
                        WriteRegister("0x2C00", "0x05", GetNativeTorqueFrom_mNm(_outputsViewModel.T10O2S2Torque));
                    }

                    // The polarity mask from GetPolarityDriverValue, sent as decimal text.
                    WriteRegister("0x2A02", "0x01", GetPolarityDriverValue());

                    // Subindex 0x14 always gets 0. The mode codes are 0 for IsInput5_010V, 1 for
                    // IsInput5_05V, 2 for IsInput5_PWM, and 0 when no flag is set. The range
                    // bounds after each mode are converted from mNm to native torque.
                    WriteRegister("0x2C00", "0x14", "0");
                    WriteRegister("0x2C00", "0x15", _isInput5_010V ? "0" : (_isInput5_05V ? "1" : (_isInput5_PWM ? "2" : "0")));
                    WriteRegister("0x2C00", "0x16", GetNativeTorqueFrom_mNm(_input5MaxValue));
                    WriteRegister("0x2C00", "0x17", GetNativeTorqueFrom_mNm(_input5MinValue));

                    // Input 6 uses the same mode codes and conversions at subindexes 0x18 to 0x1A.
                    WriteRegister("0x2C00", "0x18", _isInput6_010V ? "0" : (_isInput6_05V ? "1" : (_isInput6_PWM ? "2" : "0")));
                    WriteRegister("0x2C00", "0x19", GetNativeTorqueFrom_mNm(_input6MaxValue));
                    WriteRegister("0x2C00", "0x1A", GetNativeTorqueFrom_mNm(_input6MinValue));

                    // Subindex 0x03 is set to 4 before CommitParameters and subindex 0x01 after
                    // it. LoadApplicationSettings writes 0 to both in the same order and commits
                    // before reading XML.
                    WriteRegister("0x2C10", "0x03", "4");
                    _motionController.CommitParameters();
                    WriteRegister("0x2C10", "0x01", "4");

                    // Reached only when every write above succeeded. A null monitoringViewModel
                    // throws here into the catch below.
                    monitoringViewModel.IN5GUIMaxValue = _input5MaxValue;
                    monitoringViewModel.IN5GUIMinValue = _input5MinValue;
                    monitoringViewModel.IN6GUIMaxValue = _input6MaxValue;
                    monitoringViewModel.IN6GUIMinValue = _input6MinValue;
                }
                catch (Exception ex)
                {
                    // Every exception from the block is shown as a message instead of propagating,
                    // so execution continues to the polling restore below.
                    MCManager.Models.MCManagerClass.ShowError("Error loading program." + Environment.NewLine + MCManager.Models.ErrorManager.GetFormattedErrorMessage(ex.Message));
                }
            }
            MCManager.Models.Statusbar.Instance.CanPoolDriveInformation = true;
        }

        /// <summary>
        /// Writes one element per setting using ToString in the current culture;
        /// LoadApplicationSettings parses them back with matching Parse calls. Voltages,
        /// temperatures and TorqueWindowTime are saved in display units through their getters, so
        /// loading passes them through the scaling setters again. The shunt values are saved
        /// whether or not IsSmi22 is true.
        /// </summary>
        public override void SaveApplicationSettings(XmlWriter xmlWriter)
        {
            xmlWriter.WriteElementString("ProjectName", ProjectName);

            xmlWriter.WriteElementString("IsIN1HighActive", IsIN1HighActive.ToString());
            xmlWriter.WriteElementString("IsIN2HighActive", IsIN2HighActive.ToString());
            xmlWriter.WriteElementString("IsIN4HighActive", IsIN4HighActive.ToString());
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

            xmlWriter.WriteElementString("OutputIsType2Checked", _outputsViewModel.IsType2Checked.ToString());
            xmlWriter.WriteElementString("OutputIsType10Checked", _outputsViewModel.IsType10Checked.ToString());
            xmlWriter.WriteElementString("OutputT2O1PWMFreq", _outputsViewModel.T2O1PWMFreq.ToString());
            xmlWriter.WriteElementString("OutputT2O2PWMFreq", _outputsViewModel.T2O2PWMFreq.ToString());
            xmlWriter.WriteElementString("OutputT2O2S2Torque", _outputsViewModel.T2O2S2Torque.ToString());
            xmlWriter.WriteElementString("OutputT10O1PWMFreq", _outputsViewModel.T10O1PWMFreq.ToString());
            xmlWriter.WriteElementString("OutputT10O2PWMFreq", _outputsViewModel.T10O2PWMFreq.ToString());
            xmlWriter.WriteElementString("OutputT10O2S2Torque", _outputsViewModel.T10O2S2Torque.ToString());


            xmlWriter.WriteElementString("TorqueWindow", TorqueWindow.ToString());
            xmlWriter.WriteElementString("TorqueWindowTime", TorqueWindowTime.ToString());
            xmlWriter.WriteElementString("MaxCurrent", MaxCurrent.ToString());
            xmlWriter.WriteElementString("MinimumSWVoltage", MinimumSWVoltage.ToString());
            xmlWriter.WriteElementString("MaximumSWVoltage", MaximumSWVoltage.ToString());
            xmlWriter.WriteElementString("MinimumSWTemperature", MinimumSWTemperature.ToString());
            xmlWriter.WriteElementString("MaximumSWTemperature", MaximumSWTemperature.ToString());
            xmlWriter.WriteElementString("ProportionalGain", ProportionalGain.ToString());
            xmlWriter.WriteElementString("IntegralGain", IntegralGain.ToString());
            xmlWriter.WriteElementString("OutputT2O1S1Velocity", _outputsViewModel.T2O1S1Velocity.ToString());
            xmlWriter.WriteElementString("OutputT10O1S1Velocity", _outputsViewModel.T10O1S1Velocity.ToString());
            xmlWriter.WriteElementString("ConstantScaling", ConstantScaling.ToString());
            xmlWriter.WriteElementString("SWVoltage", SWVoltage.ToString());
            xmlWriter.WriteElementString("ShuntEnabled", _bIsShuntEnabled.ToString());
            xmlWriter.WriteElementString("ShuntBallastThreshold", _shuntBallastThreshold.ToString());
            xmlWriter.WriteElementString("ShuntHysteresis", _shuntHysteresis.ToString());
        }

        /// <summary>
        /// Before reading, writes 0 to object 0x2C10 subindexes 0x03 and 0x01 and commits, so these
        /// device writes happen even if parsing later fails. It then matches element names to
        /// settings and parses each one's text from GetValueForNode, ignoring unknown names. Most
        /// values go through properties, so the input mode rule and the unit scaling apply just as
        /// they do for user edits.
        /// </summary>
        public override void LoadApplicationSettings(XmlReader xmlReader)
        {
            this.WriteRegister("0x2C10", "0x03", "0");
            this.WriteRegister("0x2C10", "0x01", "0");
            _motionController.CommitParameters();
            // The loop stops at the first end element the reader lands on. Matched elements have
            // their own end tag consumed by GetValueForNode, so it does not stop at those.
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
                else if (xmlReader.Name == "IsIN4HighActive")
                {
                    IsIN4HighActive = Boolean.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "Input5MaxValue")
                {
                    Input5MaxValue = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "Input5MinValue")
                {
                    Input5MinValue = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "Input6MaxValue")
                {
                    Input6MaxValue = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "Input6MinValue")
                {
                    Input6MinValue = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "IsInput5_010V")
                {
                    // For the mode flags, a later true clears the earlier ones and a false leaves
                    // the others unchanged. So the last true flag read for an input decides its
                    // mode.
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
                else if (xmlReader.Name == "OutputIsType2Checked")
                {
                    // Both output checks are restored exactly as saved; if both end up true,
                    // LoadProgram writes type 2.
                    _outputsViewModel.IsType2Checked = Boolean.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputIsType10Checked")
                {
                    _outputsViewModel.IsType10Checked = Boolean.Parse(GetValueForNode(xmlReader));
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
                else if (xmlReader.Name == "OutputT10O1PWMFreq")
                {
                    _outputsViewModel.T10O1PWMFreq = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputT10O2PWMFreq")
                {
                    _outputsViewModel.T10O2PWMFreq = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputT10O2S2Torque")
                {
                    _outputsViewModel.T10O2S2Torque = Double.Parse(GetValueForNode(xmlReader));
                }


                else if (xmlReader.Name == "TorqueWindow")
                {
                    TorqueWindow = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "TorqueWindowTime")
                {
                    // Saved display text such as 1.2 goes back through the setter and is stored as
                    // 12.
                    TorqueWindowTime = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "MaxCurrent")
                {
                    MaxCurrent = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "MinimumSWVoltage")
                {
                    // The setters multiply these display values by 1000, restoring the thousandths
                    // scale of the voltage and temperature limits.
                    MinimumSWVoltage = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "MaximumSWVoltage")
                {
                    MaximumSWVoltage = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "MinimumSWTemperature")
                {
                    MinimumSWTemperature = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "MaximumSWTemperature")
                {
                    MaximumSWTemperature = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "ProportionalGain")
                {
                    ProportionalGain = UInt32.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "IntegralGain")
                {
                    IntegralGain = UInt32.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputT2O1S1Velocity")
                {
                    _outputsViewModel.T2O1S1Velocity = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputT10O1S1Velocity")
                {
                    _outputsViewModel.T10O1S1Velocity = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "ConstantScaling")
                {
                    ConstantScaling = UInt32.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "SWVoltage")
                {
                    // SWVoltage is kept in display units, so it is not rescaled on load.
                    SWVoltage = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "ShuntEnabled")
                {
                    // The threshold and hysteresis fields below are set directly, so no change
                    // notification is raised for them. LoadProgram writes the shunt activation
                    // from _bIsShuntEnabled.
                    IsShuntEnabled = bool.Parse(GetValueForNode(xmlReader));
                    IsShuntDisabled = !IsShuntEnabled;
                }
                else if (xmlReader.Name == "ShuntBallastThreshold")
                {
                    // Parsed as int; text outside the Int32 range throws OverflowException.
                    _shuntBallastThreshold = int.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "ShuntHysteresis")
                {
                    _shuntHysteresis = int.Parse(GetValueForNode(xmlReader));
                }
            }
        }

        /// <summary>
        /// Reads forward from the current element to its end tag, keeping the last text node seen.
        /// An element with no text returns String.Empty, which the Boolean and numeric Parse calls
        /// in LoadApplicationSettings reject with a FormatException.
        /// </summary>
        private string GetValueForNode(XmlReader xmlReader)
        {
            string value = String.Empty;

            while (xmlReader.NodeType != XmlNodeType.EndElement)
            {
                xmlReader.Read();
                if (xmlReader.NodeType == XmlNodeType.Text)
                {
                    value = xmlReader.Value;
                }
            }
            // Steps off the element's end tag. Without this read, the caller's loop would see
            // EndElement and stop after the first setting.
            xmlReader.Read();
            return value;
        }

        #endregion
    }
}
