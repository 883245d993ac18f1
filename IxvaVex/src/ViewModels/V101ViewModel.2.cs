/*
 * Holds the user-editable settings for the V101 program: input polarity, analog input modes and
 * ranges, torque, current and velocity limits, software voltage and temperature bounds, controller
 * gains, and an outputs sub-model. Each setter raises a change notification, and the three mode
 * flags of each analog input are kept mutually exclusive. LoadProgram turns these values into
 * native units, using the controller's UnitsConverter and values read from controller objects, and
 * writes them to controller objects in a fixed order before reading categories back and
 * committing. SaveApplicationSettings and LoadApplicationSettings store the same values as XML
 * elements keyed by name, and loading goes back through the property setters. Voltage and
 * temperature bounds are kept in thousandths internally and shown divided by 1000.
 */
using IxvaVex.Resources;
using MCLIB_NET;
using MCManager.Models;
using System;
using System.Xml;

namespace IxvaVex.ViewModels
{
    public class V101ViewModel : ProgramViewModel
    {
        #region Constants
        
        /// <summary>
        /// Pack URIs of the output diagram images; the constructor starts OutputImageSource on the
        /// first one.
        /// </summary>
        public const string OUTPUT_1_IMAGE_SOURCE = "/IxvaVex;component/Resources/Images/SpeedV100/V101/Outputs1.png";
        public const string OUTPUT_2_IMAGE_SOURCE = "/IxvaVex;component/Resources/Images/SpeedV100/V101/Outputs2.png";
        public const string OUTPUT_3_IMAGE_SOURCE = "/IxvaVex;component/Resources/Images/SpeedV100/V101/Outputs3.png";
        public const string OUTPUT_4_IMAGE_SOURCE = "/IxvaVex;component/Resources/Images/SpeedV100/V101/Outputs4.png";


        #endregion Constants

        #region Attributes

        /// <summary>
        /// Holds the output type selection and per-type parameters; LoadProgram reads it to fill
        /// the 0x2C00 subindexes 01 to 05, and both settings methods persist its fields.
        /// </summary>
        private OutputsViewModel _outputsViewModel;
        private string _outputImageSource;

        /// <summary>
        /// Polarity flags for inputs 1 to 4. GetPolarityDriverValue clears bit 0 to 3 respectively
        /// when a flag is false.
        /// </summary>
        private bool _isIN1HighActive;
        private bool _isIN2HighActive;
        private bool _isIN3HighActive;
        private bool _isIN4HighActive;

        /// <summary>
        /// Converted with GetNativeTorqueFrom_mNm, so it is taken as mNm when LoadProgram writes
        /// 0x2C00:14.
        /// </summary>
        private double _holdingTorque;

        /// <summary>
        /// Analog input 5 range; LoadProgram passes both bounds through
        /// GetNativeAccelerationFrom_rpm_s before writing them.
        /// </summary>
        private double _input5MaxValue;
        private double _input5MinValue;

        /// <summary>
        /// Analog input 6 range; LoadProgram converts both bounds as rpm with
        /// GetNativeVelocityFrom_rpm.
        /// </summary>
        private double _input6MaxValue;
        private double _input6MinValue;

        /// <summary>
        /// Mode flags, three per input. Setting one to true through its property clears the other
        /// two, and LoadProgram maps them to 0, 1 or 2.
        /// </summary>
        private bool _isInput5_010V;
        private bool _isInput5_05V;
        private bool _isInput5_PWM;
        private bool _isInput6_010V;
        private bool _isInput6_05V;
        private bool _isInput6_PWM;

        /// <summary>
        /// Torque limits are converted through the torque converter, while the peak time is written
        /// as a raw count.
        /// </summary>
        private uint _u32ContinuousTorque;
        private double _dPeakTorque;
        private ushort _u16PeakTime;

        /// <summary>
        /// The velocity window and threshold are converted as rpm, and their times are written
        /// unconverted.
        /// </summary>
        private double _dVelocityWindow;
        private ushort _u16VelocityWindowTime;

        private double _dVelocityThreshold;
        private ushort _u16VelocityThresholdTime;

        /// <summary>
        /// Current limit passed through currentValueToRated and rounded before it is written to
        /// 0x6073.
        /// </summary>
        private double _dMaxCurrent;

        /// <summary>
        /// Stored in thousandths (mV per the LoadProgram comments), so 8000 appears as
        /// MinimumSWVoltage 8 and is written to the controller as 8000.
        /// </summary>
        private double _dMinimumSWVoltage;
        private double _dMaximumSWVoltage;

        /// <summary>
        /// Also stored in thousandths, so -40000 appears as MinimumSWTemperature -40 and 110000 as
        /// 110.
        /// </summary>
        private double _dMinimumSWTemperature;
        private double _dMaximumSWTemperature;

        /// <summary>
        /// Written as raw integers to 0x2501 subindexes 01, 02 and 03 with no unit conversion.
        /// </summary>
        private uint _u32ProportionalGain;
        private uint _u32IntegralGain;
        private uint _u32DerivativeGain;

        #endregion Attributes

        #region Constructors

        /// <summary>
        /// Builds the outputs sub-model for the same controller with all four output types enabled
        /// and type 1 selected, then fills every setting with its default value.
        /// </summary>
        public V101ViewModel(MCManager.Models.MotionController motionController)
            : base(motionController)
        {
            // Initialize Objects

            _outputsViewModel = new OutputsViewModel(motionController);
            // All four types are selectable and type 1 starts checked, which matches the first
            // output image assigned below.
            _outputsViewModel.IsType1Enabled = true;
            _outputsViewModel.IsType2Enabled = true;
            _outputsViewModel.IsType3Enabled = true;
            _outputsViewModel.IsType4Enabled = true;
            _outputsViewModel.IsType1Checked = true;

            // Assigned to the field directly, so no change notification is raised here.
            _outputImageSource = OUTPUT_1_IMAGE_SOURCE;

            // Initialize Values
            _projName = "V101";

            // All inputs start high-active, so GetPolarityDriverValue returns 65535 until one is
            // cleared.
            _isIN1HighActive = true;
            _isIN2HighActive = true;
            _isIN3HighActive = true;
            _isIN4HighActive = true;

            _holdingTorque = 150.0;

            _input5MaxValue = 100.0;
            _input5MinValue = 40000.0;
            _input6MaxValue = 4000.0;
            _input6MinValue = 0.0;

            // Goes through the setters rather than the fields, so the sibling flags are cleared
            // and notifications are raised even during construction.
            IsInput5_010V = true;
            IsInput6_010V = true;

            _u32ContinuousTorque = 250;
            _dPeakTorque = 500;
            _u16PeakTime = 2000;

            _dVelocityWindow = 10.0;
            _u16VelocityWindowTime = 10;

            _dVelocityThreshold = 10.0;
            _u16VelocityThresholdTime = 100;

            _dMaxCurrent = 25000.0;

            // Defaults are in thousandths: 8000 and 57000 appear through the properties as 8 and
            // 57.
            _dMinimumSWVoltage = 8000.0;
            _dMaximumSWVoltage = 57000.0;

            _dMinimumSWTemperature = -40000.0;
            _dMaximumSWTemperature = 110000.0;

            // Raw gain defaults, written unchanged to 0x2501 by LoadProgram.
            _u32ProportionalGain = 682485;
            _u32IntegralGain = 13650;
            _u32DerivativeGain = 0;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Replacing the instance changes which object LoadProgram and the settings methods read
        /// from and write to, because they all use the field.
        /// </summary>
        public OutputsViewModel OutputsViewModel
        {
            get { return _outputsViewModel; }
            set
            {
                _outputsViewModel = value;
                this.OnPropertyChanged(() => this.OutputsViewModel);
            }
        }

        /// <summary>
        /// Bound image path for the outputs diagram. The setter only stores the value and notifies;
        /// it does not change the output type selection.
        /// </summary>
        public string OutputImageSource
        {
            get { return _outputImageSource; }
            set
            {
                _outputImageSource = value;
                this.OnPropertyChanged(() => this.OutputImageSource);
            }
        }

        /// <summary>
        /// Exposes the base class field _projName, which the constructor sets to "V101".
        /// </summary>
        public string ProjectName
        {
            get { return _projName; }
            set
            {
                _projName = value;
                this.OnPropertyChanged(() => this.ProjectName);
            }
        }

        /// <summary>
        /// Each IN flag only stores and notifies; its effect appears when LoadProgram writes the
        /// polarity word to 0x2A02:01.
        /// </summary>
        public bool IsIN1HighActive
        {
            get { return _isIN1HighActive; }
            set
            {
                _isIN1HighActive = value;
                this.OnPropertyChanged(() => this.IsIN1HighActive);
            }
        }

        public bool IsIN2HighActive
        {
            get { return _isIN2HighActive; }
            set
            {
                _isIN2HighActive = value;
                this.OnPropertyChanged(() => this.IsIN2HighActive);
            }
        }

        public bool IsIN3HighActive
        {
            get { return _isIN3HighActive; }
            set
            {
                _isIN3HighActive = value;
                this.OnPropertyChanged(() => this.IsIN3HighActive);
            }
        }

        public bool IsIN4HighActive
        {
            get { return _isIN4HighActive; }
            set
            {
                _isIN4HighActive = value;
                this.OnPropertyChanged(() => this.IsIN4HighActive);
            }
        }

        public double HoldingTorque
        {
            get { return _holdingTorque; }
            set
            {
                _holdingTorque = value;
                this.OnPropertyChanged(() => this.HoldingTorque);
            }
        }

        public double Input5MaxValue
        {
            get { return _input5MaxValue; }
            set
            {
                _input5MaxValue = value;
                this.OnPropertyChanged(() => this.Input5MaxValue);
            }
        }

        public double Input5MinValue
        {
            get { return _input5MinValue; }
            set
            {
                _input5MinValue = value;
                this.OnPropertyChanged(() => this.Input5MinValue);
            }
        }

        public double Input6MaxValue
        {
            get { return _input6MaxValue; }
            set
            {
                _input6MaxValue = value;
                this.OnPropertyChanged(() => this.Input6MaxValue);
            }
        }

        public double Input6MinValue
        {
            get { return _input6MinValue; }
            set
            {
                _input6MinValue = value;
                this.OnPropertyChanged(() => this.Input6MinValue);
            }
        }

        /// <summary>
        /// Setting true clears IsInput5_05V and IsInput5_PWM through their setters. Those calls
        /// receive false, so their own clearing branch is skipped and nothing recurses further.
        /// Setting false clears nothing, which can leave all three flags false.
        /// </summary>
        public bool IsInput5_010V
        {
            get { return _isInput5_010V; }
            set
            {
                _isInput5_010V = value;
                this.OnPropertyChanged(() => this.IsInput5_010V);
                if (_isInput5_010V)
                {
                    IsInput5_05V = false;
                    IsInput5_PWM = false;
                }
            }
        }

        /// <summary>
        /// Same exclusivity rule: for example, IsInput5_05V = true leaves 05V true and 010V and PWM
        /// false, each with its own notification.
        /// </summary>
        public bool IsInput5_05V
        {
            get { return _isInput5_05V; }
            set
            {
                _isInput5_05V = value;
                this.OnPropertyChanged(() => this.IsInput5_05V);
                if (_isInput5_05V)
                {
                    IsInput5_010V = false;
                    IsInput5_PWM = false;
                }
            }
        }

        /// <summary>
        /// Choosing PWM clears both voltage modes; LoadProgram then writes "2" for the torque
        /// analog select.
        /// </summary>
        public bool IsInput5_PWM
        {
            get { return _isInput5_PWM; }
            set
            {
                _isInput5_PWM = value;
                this.OnPropertyChanged(() => this.IsInput5_PWM);
                if (_isInput5_PWM)
                {
                    IsInput5_010V = false;
                    IsInput5_05V = false;
                }
            }
        }

        /// <summary>
        /// Input 6 follows the same one-of-three rule as input 5, and its result feeds the velocity
        /// analog select at 0x2C00:18.
        /// </summary>
        public bool IsInput6_010V
        {
            get { return _isInput6_010V; }
            set
            {
                _isInput6_010V = value;
                this.OnPropertyChanged(() => this.IsInput6_010V);
                if (_isInput6_010V)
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
                this.OnPropertyChanged(() => this.IsInput6_05V);
                if (_isInput6_05V)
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
                this.OnPropertyChanged(() => this.IsInput6_PWM);
                if (_isInput6_PWM)
                {
                    IsInput6_010V = false;
                    IsInput6_05V = false;
                }
            }
        }

        /// <summary>
        /// Unsigned, unlike PeakTorque; LoadProgram still converts it through the torque converter
        /// as mNm.
        /// </summary>
        public uint ContinuousTorque
        {
            get { return _u32ContinuousTorque; }
            set
            {
                _u32ContinuousTorque = value;
                this.OnPropertyChanged(() => this.ContinuousTorque);
            }
        }

        public double PeakTorque
        {
            get { return _dPeakTorque; }
            set
            {
                _dPeakTorque = value;
                this.OnPropertyChanged(() => this.PeakTorque);
            }
        }

        /// <summary>
        /// Written as a plain integer string to 0x2702:02, so it stays within 0 to 65535.
        /// </summary>
        public ushort PeakTime
        {
            get { return _u16PeakTime; }
            set
            {
                _u16PeakTime = value;
                this.OnPropertyChanged(() => this.PeakTime);
            }
        }

        /// <summary>
        /// Converted from rpm when written, while VelocityWindowTime is written unconverted.
        /// </summary>
        public double VelocityWindow
        {
            get { return _dVelocityWindow; }
            set
            {
                _dVelocityWindow = value;
                this.OnPropertyChanged(() => this.VelocityWindow);
            }
        }

        public ushort VelocityWindowTime
        {
            get { return _u16VelocityWindowTime; }
            set
            {
                _u16VelocityWindowTime = value;
                this.OnPropertyChanged(() => this.VelocityWindowTime);
            }
        }

        public double VelocityThreshold
        {
            get { return _dVelocityThreshold; }
            set
            {
                _dVelocityThreshold = value;
                this.OnPropertyChanged(() => this.VelocityThreshold);
            }
        }

        public ushort VelocityThresholdTime
        {
            get { return _u16VelocityThresholdTime; }
            set
            {
                _u16VelocityThresholdTime = value;
                this.OnPropertyChanged(() => this.VelocityThresholdTime);
            }
        }

        /// <summary>
        /// Kept in mA; the value shown is the value stored, unlike the scaled voltage and
        /// temperature properties.
        /// </summary>
        public double MaxCurrent
        {
            get { return _dMaxCurrent; }
            set
            {
                _dMaxCurrent = value;
                this.OnPropertyChanged(() => this.MaxCurrent);
            }
        }

        /// <summary>
        /// Read-only and raises no notification. It reads the controller's protection settings on
        /// each access and returns them without the /1000 scaling used for voltage and temperature.
        /// With no controller it falls back to the same 25000 used as the MaxCurrent default.
        /// </summary>
        public double MaximumHWPeakCurrent
        {
            get
            {
                if (_motionController == null)
                {
                    return 25000; // 25A
                }
                else
                {
                    return _motionController.ConfigHelperSync.SystemProtectionSettings.MaximumHWPeakCurrent;
                }
            }
        }

        /// <summary>
        /// The controller value is divided by 1000, so a stored 8000 reads as 8. The fallback of 8
        /// matches the MinimumSWVoltage default.
        /// </summary>
        public double MinimumHWVoltage
        {
            get
            {
                if (_motionController == null)
                {
                    return 8; // 8V
                }
                else
                {
                    return _motionController.ConfigHelperSync.SystemProtectionSettings.MinimumHWVoltage / 1000.0;
                }
            }
        }

        /// <summary>
        /// Scales by 1000 in both directions: setting 9.5 stores 9500, and reading returns 9.5.
        /// LoadProgram writes the stored 9500.
        /// </summary>
        public double MinimumSWVoltage
        {
            get { return _dMinimumSWVoltage / 1000.0; }
            set
            {
                _dMinimumSWVoltage = value * 1000.0;
                this.OnPropertyChanged(() => this.MinimumSWVoltage);
            }
        }

        /// <summary>
        /// Same scaling as MinimumSWVoltage; the default 57000 reads as 57.
        /// </summary>
        public double MaximumSWVoltage
        {
            get { return _dMaximumSWVoltage/ 1000.0; }
            set
            {
                _dMaximumSWVoltage = value * 1000.0;
                this.OnPropertyChanged(() => this.MaximumSWVoltage);
            }
        }

        /// <summary>
        /// The controller value is divided by 1000, and the fallback is -40 when no controller is
        /// attached.
        /// </summary>
        public double MinimumHWTemperature
        {
            get
            {
                if (_motionController == null)
                {
                    return -40; 
                }
                else
                {
                    return _motionController.ConfigHelperSync.SystemProtectionSettings.MinimumHWTemperature / 1000.0;
                }
            }
        }

        /// <summary>
        /// Setting -20 stores -20000, which LoadProgram writes to 0x20C2:03.
        /// </summary>
        public double MinimumSWTemperature
        {
            get { return _dMinimumSWTemperature / 1000.0; }
            set
            {
                _dMinimumSWTemperature = value * 1000.0;
                this.OnPropertyChanged(() => this.MinimumSWTemperature);
            }
        }

        /// <summary>
        /// Setting 85 stores 85000, which LoadProgram writes to 0x20C2:02.
        /// </summary>
        public double MaximumSWTemperature
        {
            get { return _dMaximumSWTemperature / 1000.0; }
            set
            {
                _dMaximumSWTemperature = value * 1000.0;
                this.OnPropertyChanged(() => this.MaximumSWTemperature);
            }
        }

        /// <summary>
        /// Raw gain passed straight through to 0x2501:01; uint.Parse limits loaded values to
        /// non-negative integers.
        /// </summary>
        public uint ProportionalGain
        {
            get { return _u32ProportionalGain; }
            set
            {
                _u32ProportionalGain = value;
                this.OnPropertyChanged(() => this.ProportionalGain);
            }
        }

        public uint IntegralGain
        {
            get { return _u32IntegralGain; }
            set
            {
                _u32IntegralGain = value;
                this.OnPropertyChanged(() => this.IntegralGain);
            }
        }

        public uint DerivativeGain
        {
            get { return _u32DerivativeGain; }
            set
            {
                _u32DerivativeGain = value;
                this.OnPropertyChanged(() => this.DerivativeGain);
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Builds the polarity word from all bits set and clears bit 0 to 3 for each IN flag that
        /// is false. For example, with IN2 and IN4 low-active: 0xFFFF &amp; ~0x2 &amp; ~0x8 =
        /// 0xFFF5, returned as "65525".
        /// </summary>
        private string GetPolarityDriverValue()
        {
            UInt16 inOutPolarityValue = 0xFFFF;

            if (!_isIN1HighActive)
            {
                // Convert.ToUInt16("0001", 2) gives 1. Applying ~ to a UInt16 yields an int, so
                // the result is cast back before the mask is applied.
                inOutPolarityValue &= (UInt16)~Convert.ToUInt16("0001", 2);
            }
            if (!_isIN2HighActive)
            {
                inOutPolarityValue &= (UInt16)~Convert.ToUInt16("0010", 2);
            }
            if (!_isIN3HighActive)
            {
                inOutPolarityValue &= (UInt16)~Convert.ToUInt16("0100", 2);
            }
            if (!_isIN4HighActive)
            {
                inOutPolarityValue &= (UInt16)~Convert.ToUInt16("1000", 2);
            }

            // Returned as a decimal string because WriteRegister assigns text to the object Value.
            return inOutPolarityValue.ToString();
        }

        /// <summary>
        /// Converts through the controller's UnitsConverter with unit "mNm" and returns the native
        /// value as text.
        /// </summary>
        private string GetNativeTorqueFrom_mNm(double torque_mNm)
        {
            return _motionController.UnitsConverter.torqueUserToNative(torque_mNm, "mNm").ToString();
        }

        /// <summary>
        /// Performs the same torque conversion as GetNativeTorqueFrom_mNm, so the 0x2702 limits are
        /// sent as native torque values of the mNm inputs.
        /// </summary>
        private string GetNativeCurrentFrom_mNm(double torque_mNm)
        {
            return _motionController.UnitsConverter.torqueUserToNative(torque_mNm, "mNm").ToString();
        }

        /// <summary>
        /// Reads a 32-bit value from object 0x2A1F:01, multiplies it by the time in seconds, and
        /// rounds to a whole count. For example, 1000 us with a value of 20000 gives 0.001 * 20000
        /// = 20. Math.Round uses banker's rounding, so 2.5 becomes 2.
        /// </summary>
        private string GetActiveCountsFrom_us(double time_us)
        {
            UInt32 u32Dec = DataConverter.getNumericValueU32(_motionController.getObjectByIndex("0x2A1F", "0x01").SyncValue);
            return Math.Round((time_us * Math.Pow(10, -6L)) * u32Dec, 0).ToString();
        }

        /// <summary>
        /// Divides a 32-bit value read from 0x2A0B:01 by the given frequency and rounds the result.
        /// For example, 20000 / 1000 gives 20. The division is done in double, so a zero frequency
        /// yields infinity instead of raising an exception.
        /// </summary>
        private string GetActiveCountsFrom_Hz(double time_Hz)
        {
            UInt32 u32PWMFreq = DataConverter.getNumericValueU32(_motionController.getObjectByIndex("0x2A0B", "0x01").SyncValue);
            return Math.Round(u32PWMFreq / time_Hz, 0).ToString();
        }

        /// <summary>
        /// Converts an rpm value to the controller's native velocity unit and returns it as text
        /// for WriteRegister.
        /// </summary>
        private string GetNativeVelocityFrom_rpm(double velocity_rpm)
        {
            return _motionController.UnitsConverter.velocityUserToNative(velocity_rpm, "rpm").ToString();
        }

        /// <summary>
        /// Converts with unit "rpm/s" through the acceleration converter; LoadProgram uses it for
        /// the input 5 range.
        /// </summary>
        private string GetNativeAccelerationFrom_rpm_s(double acceleration_rpm_s)
        {
            return _motionController.UnitsConverter.accelerationUserToNative(acceleration_rpm_s, "rpm/s").ToString();
        }

        /// <summary>
        /// Converts mA with currentValueToRated and rounds to a whole number before formatting it
        /// as text.
        /// </summary>
        private string GetNativeCurrentFrom_mA(double current_mA)
        {
            return Math.Round(_motionController.UnitsConverter.currentValueToRated(current_mA), 0).ToString();
        }

        /// <summary>
        /// Looks up the object, assigns the text value, sends it with a confirmed network write,
        /// and then updates the controller's network value. Any exception thrown inside it reaches
        /// the catch in LoadProgram, which abandons the remaining writes.
        /// </summary>
        private void WriteRegister(string index, string subindex, string value)
        {
            MCObject obj = _motionController.getObjectByIndex(index, subindex);
            obj.Value = value;
            _motionController.writeMCObjectToNetworkConfirmed(obj);
            _motionController.setControllerNetworkValue(obj);
        }

        /// <summary>
        /// Title comes from the localized resource texts.
        /// </summary>
        public override string GetProgramTitle()
        {
            return ResourceTexts.V101;
        }

        /// <summary>
        /// Stops status bar polling, runs the base load, and, when a controller is present, pushes
        /// every setting to the controller in a fixed order. Polling is turned back on whether or
        /// not the write sequence fails, because the catch only shows an error.
        /// </summary>
        public override void LoadProgram()
        {
            // Polling is paused so status reads do not run during the sequence of register writes.
            Statusbar.Instance.CanPoolDriveInformation = false;

            base.LoadProgram();

            if (_motionController != null)
            {
                try
                {
                    EStateMachineStatusManaged currentState = _motionController.getCurrentState();
                    // Only states other than SWITCH_ON_DISABLED and READY_TO_SWITCH_ON are moved
                    // to SWITCHED_ON before parameters are written; those two states are left as
                    // they are.
                    if ((currentState != EStateMachineStatusManaged.SWITCH_ON_DISABLED) && (currentState != EStateMachineStatusManaged.READY_TO_SWITCH_ON))
                    {
                        _motionController.setStateMachine(EStateMachineStatusManaged.SWITCHED_ON);
                    }
                    
                    // Preconfiguration step
                    // 1.- Set limits
                    WriteRegister("0x2702", "0x03", GetNativeCurrentFrom_mNm(_u32ContinuousTorque));  // Continuous current limit in mNm

                    // The limit writes use the converters above, so they need a controller with
                    // its UnitsConverter and objects available; a failure in any write skips
                    // everything after it.
                    WriteRegister("0x2702", "0x01", GetNativeCurrentFrom_mNm(_dPeakTorque));		 // Peak current limit in mNm

                    WriteRegister("0x2702", "0x02", _u16PeakTime.ToString());						 // Peak current time in ms

                    WriteRegister("0x606D", "0x00", GetNativeVelocityFrom_rpm(_dVelocityWindow));	 // Velocity window in rpm

                    WriteRegister("0x606E", "0x00", _u16VelocityWindowTime.ToString());				 // Velocity window time in ms

                    WriteRegister("0x606F", "0x00", GetNativeVelocityFrom_rpm(_dVelocityThreshold)); // Velocity threshold in rpm

                    WriteRegister("0x6070", "0x00", _u16VelocityThresholdTime.ToString());			 // Velocity threshold time in ms

                    WriteRegister("0x6073", "0x00", GetNativeCurrentFrom_mA(_dMaxCurrent));			 // Max current mA

                    // The thousandth values are written directly as double text, for example
                    // 110000 becomes "110000", not the scaled property values.
                    WriteRegister("0x20C2", "0x02", _dMaximumSWTemperature.ToString());				 // Maximum Software Temperature in mdeg C

                    WriteRegister("0x20C2", "0x03", _dMinimumSWTemperature.ToString());				 // Minimum Software Temperature in mdeg C

                    WriteRegister("0x2101", "0x02", _dMaximumSWVoltage.ToString());					 // Maximum Software Voltage in mV

                    WriteRegister("0x2101", "0x03", _dMinimumSWVoltage.ToString());					 // Minimum Software Voltage in mV

                    // The three gains are written unconverted in P, I, D order to 0x2501
                    // subindexes 01 to 03.
                    WriteRegister("0x2501", "0x01", _u32ProportionalGain.ToString());				 // Proportional gain

                    WriteRegister("0x2501", "0x02", _u32IntegralGain.ToString());					 // Integral gain

                    WriteRegister("0x2501", "0x03", _u32DerivativeGain.ToString());					 // Derivative gain

                    // Read applied data
                    CategoryHelper.ReadParametersFromCategory(Category.MOTION_PROFILES, _motionController);
                    // These category reads run after the limit writes and before the output and
                    // mode writes, refreshing the parameters of each category from the controller.
                    CategoryHelper.ReadParametersFromCategory(Category.ANALOG_INPUT, _motionController);
                    CategoryHelper.ReadParametersFromCategory(Category.STATE_MACHINE, _motionController);
                    CategoryHelper.ReadParametersFromCategory(Category.OPERATION_MODE, _motionController);

                    // Confirm speed outputs
                    if (_outputsViewModel.IsType1Checked)
                    {
                        // Type 1 writes its pulse as counts from microseconds, a fixed 0 to
                        // subindex 03, its PWM frequency as counts, and its torque in native
                        // units.
                        WriteRegister("0x2C00", "0x01", "1");  // Type 1
                        WriteRegister("0x2C00", "0x02", GetActiveCountsFrom_us(_outputsViewModel.T1O1Pulse));
                        WriteRegister("0x2C00", "0x03", "0");
                        WriteRegister("0x2C00", "0x04", GetActiveCountsFrom_Hz(_outputsViewModel.T1O2PWMFreq));
                        WriteRegister("0x2C00", "0x05", GetNativeTorqueFrom_mNm(_outputsViewModel.T1O2S2Torque));
                    }
                    else if (_outputsViewModel.IsType2Checked)
                    {
                        // Type 2 fills all five subindexes from its own PWM frequencies, velocity
                        // and torque.
                        WriteRegister("0x2C00", "0x01", "2");  // Type 2
                        WriteRegister("0x2C00", "0x02", GetActiveCountsFrom_Hz(_outputsViewModel.T2O1PWMFreq));
                        WriteRegister("0x2C00", "0x03", GetNativeVelocityFrom_rpm(_outputsViewModel.T2O1S1Velocity));
                        WriteRegister("0x2C00", "0x04", GetActiveCountsFrom_Hz(_outputsViewModel.T2O2PWMFreq));
                        WriteRegister("0x2C00", "0x05", GetNativeTorqueFrom_mNm(_outputsViewModel.T2O2S2Torque));
                    }
                    else if (_outputsViewModel.IsType3Checked)
                    {
                        // Type 3 uses only its frequency. Subindex 03 always gets the native value
                        // of 1000 rpm, and subindexes 04 and 05 get 0.
                        WriteRegister("0x2C00", "0x01", "3");  // Type 3
                        WriteRegister("0x2C00", "0x02", GetActiveCountsFrom_Hz(_outputsViewModel.T3O1Frequency));
                        WriteRegister("0x2C00", "0x03", GetNativeVelocityFrom_rpm(1000));
                        WriteRegister("0x2C00", "0x04", "0");
                        WriteRegister("0x2C00", "0x05", "0");
                    }
                    else if (_outputsViewModel.IsType4Checked)
                    {
                        // Type 4 follows the same layout as type 2, using its own fields.
                        WriteRegister("0x2C00", "0x01", "4");  // Type 4
                        WriteRegister("0x2C00", "0x02", GetActiveCountsFrom_Hz(_outputsViewModel.T4O1PWMFreq));
                        WriteRegister("0x2C00", "0x03", GetNativeVelocityFrom_rpm(_outputsViewModel.T4O1S1Velocity));
                        WriteRegister("0x2C00", "0x04", GetActiveCountsFrom_Hz(_outputsViewModel.T4O2PWMFreq));
                        WriteRegister("0x2C00", "0x05", GetNativeTorqueFrom_mNm(_outputsViewModel.T4O2S2Torque));
                    }

                    // Written after the output configuration; the value is the decimal polarity
                    // word, for example "65535" when all inputs are high-active.
                    WriteRegister("0x2A02", "0x01", GetPolarityDriverValue()); // Drive Polarity

                    // Torque mode specific settings
                    WriteRegister("0x2C00", "0x14", GetNativeTorqueFrom_mNm(_holdingTorque));  // Holding Torque Limit Value

                    // Maps the input 5 mode to 0 for 0-10V, 1 for 0-5V and 2 for PWM. If no flag
                    // is set, 0 is also written.
                    WriteRegister("0x2C00", "0x15", _isInput5_010V ? "0" : (_isInput5_05V ? "1" : (_isInput5_PWM ? "2" : "0"))); // Torque Analog Select

                    // Both input 5 bounds go through the rpm/s converter.
                    WriteRegister("0x2C00", "0x16", GetNativeAccelerationFrom_rpm_s(_input5MaxValue)); // Torque Analog Input Max Value

                    WriteRegister("0x2C00", "0x17", GetNativeAccelerationFrom_rpm_s(_input5MinValue)); // Torque Analog Input Min Value

                    // Velocity mode specific settings
                    WriteRegister("0x2C00", "0x18", _isInput6_010V ? "0" : (_isInput6_05V ? "1" : (_isInput6_PWM ? "2" : "0"))); // Velocity Analog Select

                    // Input 6 bounds are converted as rpm velocities.
                    WriteRegister("0x2C00", "0x19", GetNativeVelocityFrom_rpm(_input6MaxValue)); // Velocity Analog Input Max Value

                    WriteRegister("0x2C00", "0x1A", GetNativeVelocityFrom_rpm(_input6MinValue)); // Velocity Analog Input Min Value

                    // Subindex 03 is written before CommitParameters and subindex 01 after it. If
                    // the commit throws, the 01 write never happens.
                    WriteRegister("0x2C10", "0x03", "2");

                    _motionController.CommitParameters();

                    WriteRegister("0x2C10", "0x01", "2");
                }
                catch (Exception ex)
                {
                    // Any exception from the state change, the writes, the reads or the commit
                    // ends the sequence here. Registers written before the failure keep their new
                    // values.
                    MCManagerClass.ShowError("Error loading program." + Environment.NewLine + ErrorManager.GetFormattedErrorMessage(ex.Message));
                }
            }

            // Runs after both success and a caught failure, and also when no controller is
            // attached.
            Statusbar.Instance.CanPoolDriveInformation = true;
        }

        /// <summary>
        /// Writes one element per setting, using the names LoadApplicationSettings dispatches on.
        /// Values go through the public properties, so voltage and temperature are saved in scaled
        /// units such as 8 and -40, not in thousandths. Numbers use ToString with the current
        /// culture.
        /// </summary>
        public override void SaveApplicationSettings(XmlWriter xmlWriter)
        {
            xmlWriter.WriteElementString("ProjectName", ProjectName);
            xmlWriter.WriteElementString("IsIN1HighActive", IsIN1HighActive.ToString());
            xmlWriter.WriteElementString("IsIN2HighActive", IsIN2HighActive.ToString());
            xmlWriter.WriteElementString("IsIN3HighActive", IsIN3HighActive.ToString());
            xmlWriter.WriteElementString("IsIN4HighActive", IsIN4HighActive.ToString());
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
            // All four output type flags are saved separately, together with every per-type
            // parameter, whichever type is currently checked.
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
            xmlWriter.WriteElementString("OutputT2O1S1Velocity", _outputsViewModel.T2O1S1Velocity.ToString());
            xmlWriter.WriteElementString("OutputT3O1Frequency", _outputsViewModel.T3O1Frequency.ToString());
            xmlWriter.WriteElementString("OutputT4O1PWMFreq", _outputsViewModel.T4O1PWMFreq.ToString());
            xmlWriter.WriteElementString("OutputT4O1S1Velocity", _outputsViewModel.T4O1S1Velocity.ToString());
            xmlWriter.WriteElementString("OutputT4O2PWMFreq", _outputsViewModel.T4O2PWMFreq.ToString());
            xmlWriter.WriteElementString("OutputT4O2S2Torque", _outputsViewModel.T4O2S2Torque.ToString());
            // Limits and gains are saved in the same units their properties expose.
            xmlWriter.WriteElementString("ContinuousTorque", ContinuousTorque.ToString());
            xmlWriter.WriteElementString("PeakTorque", PeakTorque.ToString());
            xmlWriter.WriteElementString("PeakTime", PeakTime.ToString());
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
        }

        /// <summary>
        /// Each pass advances the reader one node and dispatches on its name. A matched element is
        /// consumed by GetValueForNode and assigned through the property setter, so notifications,
        /// input mode exclusivity and the x1000 voltage and temperature scaling all apply. The loop
        /// ends when the reader sits on an end tag.
        /// </summary>
        public override void LoadApplicationSettings(XmlReader xmlReader)
        {
            while (xmlReader.NodeType != XmlNodeType.EndElement)
            {
                xmlReader.Read();

                if (xmlReader.Name == "ProjectName")
                {
                    // The project name is taken as text without parsing, so an empty element gives
                    // an empty name.
                    ProjectName = GetValueForNode(xmlReader);
                }
                else if (xmlReader.Name == "IsIN1HighActive")
                {
                    // Boolean.Parse accepts "True" and "False" as written by bool.ToString, in any
                    // case; other text throws a FormatException.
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
                    HoldingTorque = Double.Parse(GetValueForNode(xmlReader));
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
                    // The three mode flags are applied in file order. Each true value clears its
                    // siblings, so if a file held two true flags, the one read last would win.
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
                    // These flags are assigned directly on the sub-model; this class adds no
                    // exclusivity between output types.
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
                    // Per-type output parameters are parsed as doubles in the current culture,
                    // which is the same format SaveApplicationSettings used.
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
                    // uint.Parse rejects negative or fractional text, so ContinuousTorque must be
                    // saved as a whole number.
                    ContinuousTorque = uint.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "PeakTorque")
                {
                    PeakTorque = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "PeakTime")
                {
                    // ushort.Parse accepts only 0 to 65535, the range of PeakTime; a larger value
                    // throws an OverflowException.
                    PeakTime = ushort.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "VelocityWindow")
                {
                    VelocityWindow = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "VelocityWindowTime")
                {
                    VelocityWindowTime = ushort.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "VelocityThreshold")
                {
                    VelocityThreshold = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "VelocityThresholdTime")
                {
                    VelocityThresholdTime = ushort.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "MaxCurrent")
                {
                    MaxCurrent = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "MinimumSWVoltage")
                {
                    // Loaded in scaled units and multiplied back by the setter, so a saved "8" is
                    // stored as 8000 again.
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
                    // Gains are parsed as unsigned integers, matching the raw values written to
                    // 0x2501.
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
            }
        }

        /// <summary>
        /// Reads forward until an end tag and keeps the last text node it meets as the value. It
        /// then reads once more so the caller continues after that end tag. An element with no text
        /// returns an empty string, which Boolean.Parse and Double.Parse reject with a
        /// FormatException.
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

            // Steps past the element's end tag. Without this, the caller's loop would see the
            // EndElement and stop after the first setting.
            xmlReader.Read();

            return value;
        }

        #endregion Methods
    }
}
