/*
 * Holds the settings of the V102 motion program and sends them to a motion controller. Each
 * setting lives in a private field behind a notifying property; the voltage and temperature limits
 * are stored as the user value times 1000 and shown unscaled through their properties. LoadProgram
 * turns off status-bar polling and converts the settings to native units, using the controller's
 * unit converter or scaling objects. It writes them one register at a time through WriteRegister,
 * rereads four parameter categories partway through, commits, and then turns polling back on.
 * SaveApplicationSettings and LoadApplicationSettings copy the same settings, including those held
 * by the nested outputs view-model, to and from flat XML elements.
 */
using IxvaVex.Help;
using IxvaVex.Resources;
using MCManager.Help;
using MCManager.Models;
using System;
using System.Xml;

namespace IxvaVex.ViewModels
{
    /// <summary>
    /// _motionController, _projName and OnPropertyChanged come from ProgramViewModel. Every setter
    /// here raises its notification on each assignment, even when the new value equals the old one.
    /// </summary>
    public class V102ViewModel : ProgramViewModel
    {
        #region Constants

        /// <summary>
        /// Component paths of four output diagram images. The constructor starts OutputImageSource
        /// on the first one.
        /// </summary>
        public const string OUTPUT_1_IMAGE_SOURCE = "/IxvaVex;component/Resources/Images/SpeedV100/V102/Outputs1.png";
        public const string OUTPUT_2_IMAGE_SOURCE = "/IxvaVex;component/Resources/Images/SpeedV100/V102/Outputs2.png";
        public const string OUTPUT_3_IMAGE_SOURCE = "/IxvaVex;component/Resources/Images/SpeedV100/V102/Outputs3.png";
        public const string OUTPUT_4_IMAGE_SOURCE = "/IxvaVex;component/Resources/Images/SpeedV100/V102/Outputs4.png";

        #endregion

        #region Private members

        #region Fields

        /// <summary>
        /// Holds the output-type choice and the values for each type. LoadProgram reads its
        /// IsTypeNChecked flags to choose which 0x2C00 writes to make, and the settings methods
        /// save and restore its fields under names prefixed with Output.
        /// </summary>
        private OutputsViewModel _outputsViewModel;
        private string _outputImageSource;
        /// <summary>
        /// Polarity flags for IN1 to IN4. GetPolarityDriverValue packs them into bits 0 to 3 of one
        /// register value; true keeps the bit set.
        /// </summary>
        private bool _isIN1HighActive;
        private bool _isIN2HighActive;
        private bool _isIN3HighActive;
        private bool _isIN4HighActive;
        private double _holdingTorque;
        /// <summary>
        /// LoadProgram converts the input 5 range as a torque in mNm and the input 6 range below as
        /// a velocity in rpm.
        /// </summary>
        private double _input5MaxValue;
        private double _input5MinValue;
        private double _input6MaxValue;
        private double _input6MinValue;
        /// <summary>
        /// Mode flags, three per input. The setters keep at most one true per input, and
        /// LoadProgram maps 0-10 V, 0-5 V and PWM to the codes 0, 1 and 2.
        /// </summary>
        private bool _isInput5_010V;
        private bool _isInput5_05V;
        private bool _isInput5_PWM;
        private bool _isInput6_010V;
        private bool _isInput6_05V;
        private bool _isInput6_PWM;
        /// <summary>
        /// The window and threshold values pass through the rpm converter before they are written;
        /// the two UInt16 times are written as plain integer text.
        /// </summary>
        private double _dVelocityWindow;
        private UInt16 _u16VelocityWindowTime;
        private double _dVelocityThreshold;
        private UInt16 _u16VelocityThresholdTime;
        private double _dMaxCurrent;
        /// <summary>
        /// Voltage and temperature limits are held as the user value times 1000; for example 57 is
        /// stored as 57000. LoadProgram writes them to the controller in this stored form.
        /// </summary>
        private double _dMinimumSWVoltage;
        private double _dMaximumSWVoltage;
        private double _dMinimumSWTemperature;
        private double _dMaximumSWTemperature;
        /// <summary>
        /// PID gains, written unchanged to sub-indices 1 to 3 of 0x2501.
        /// </summary>
        private UInt32 _u32ProportionalGain;
        private UInt32 _u32IntegralGain;
        private UInt32 _u32DerivativeGain;
        #endregion

        #endregion

        #region Public members

        #region Constructor

        /// <summary>
        /// Defaults are assigned straight to the fields, so they raise no change notifications. The
        /// two input-mode flags go through their setters so that the sibling flags are cleared as
        /// well.
        /// </summary>
        public V102ViewModel(MCManager.Models.MotionController motionController) : base(motionController)
        {
            _outputsViewModel = new OutputsViewModel(motionController);
            // All four output types are enabled. Type 1 starts selected, together with the first
            // diagram image.
            _outputsViewModel.IsType1Enabled = true;
            _outputsViewModel.IsType2Enabled = true;
            _outputsViewModel.IsType3Enabled = true;
            _outputsViewModel.IsType4Enabled = true;
            _outputsViewModel.IsType1Checked = true;
            _outputImageSource = OUTPUT_1_IMAGE_SOURCE;
            // _projName is inherited. The ProjectName property exposes it and it is saved with the
            // other settings.
            _projName = "V102";
            _isIN1HighActive = true;
            _isIN2HighActive = true;
            _isIN3HighActive = true;
            _isIN4HighActive = true;
            _holdingTorque = 150;
            _input5MaxValue = 0;
            _input5MinValue = 1000;
            _input6MaxValue = 4000;
            _input6MinValue = 0;
            // Going through the setters makes 0-10 V the only selected mode for inputs 5 and 6
            // from the start.
            IsInput5_010V = true;
            IsInput6_010V = true;
            _dVelocityWindow = 10;
            _u16VelocityWindowTime = 10;
            _dVelocityThreshold = 10;
            _u16VelocityThresholdTime = 100;
            // 25000 equals the value MaximumHWPeakCurrent reports when there is no controller.
            _dMaxCurrent = 25000;
            // These four defaults use the stored scale, so the properties start at 8 and 57 for
            // voltage and at -40 and 110 for temperature.
            _dMinimumSWVoltage = 8000;
            _dMaximumSWVoltage = 57000;
            _dMinimumSWTemperature = -40000;
            _dMaximumSWTemperature = 110000;
            _u32ProportionalGain = 682485;
            _u32IntegralGain = 13650;
            _u32DerivativeGain = 0;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The View-Model for the outputs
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

        /// <summary>
        /// The image source for the TeSys Island diagram depending on the selected output type
        /// </summary>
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
        /// Wraps the inherited name field with change notification. LoadApplicationSettings
        /// restores it from the ProjectName element.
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
        /// Is the IN1 polarity high active or low active
        /// </summary>
        public bool IsIN1HighActive
        {
            get { return _isIN1HighActive; }
            set
            {
                _isIN1HighActive = value;
                OnPropertyChanged(() => IsIN1HighActive);
            }
        }

        /// <summary>
        /// Is the IN2 polarity high active or low active
        /// </summary>
        public bool IsIN2HighActive
        {
            get { return _isIN2HighActive; }
            set
            {
                _isIN2HighActive = value;
                OnPropertyChanged(() => IsIN2HighActive);
            }
        }

        /// <summary>
        /// Is the IN3 polarity high active or low active
        /// </summary>
        public bool IsIN3HighActive
        {
            get { return _isIN3HighActive; }
            set
            {
                _isIN3HighActive = value;
                OnPropertyChanged(() => IsIN3HighActive);
            }
        }

        /// <summary>
        /// Is the IN4 polarity high active or low active
        /// </summary>
        public bool IsIN4HighActive
        {
            get { return _isIN4HighActive; }
            set
            {
                _isIN4HighActive = value;
                OnPropertyChanged(() => IsIN4HighActive);
            }
        }

        /// <summary>
        /// Holding torque when not moving
        /// </summary>
        public double HoldingTorque
        {
            get { return _holdingTorque; }
            set
            {
                _holdingTorque = value;
                OnPropertyChanged(() => HoldingTorque);
            }
        }

        /// <summary>
        /// Input 5 max value for variable torque
        /// </summary>
        public double Input5MaxValue
        {
            get { return _input5MaxValue; }
            set
            {
                _input5MaxValue = value;
                OnPropertyChanged(() => Input5MaxValue);
            }
        }

        /// <summary>
        /// Input 5 min value for variable torque
        /// </summary>
        public double Input5MinValue
        {
            get { return _input5MinValue; }
            set
            {
                _input5MinValue = value;
                OnPropertyChanged(() => Input5MinValue);
            }
        }

        /// <summary>
        /// Input 6 max value for variable speed
        /// </summary>
        public double Input6MaxValue
        {
            get { return _input6MaxValue; }
            set
            {
                _input6MaxValue = value;
                OnPropertyChanged(() => Input6MaxValue);
            }
        }

        /// <summary>
        /// Input 6 min value for variable speed
        /// </summary>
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
        /// Is the Input 5 0-10 V selected
        /// </summary>
        public bool IsInput5_010V
        {
            get { return _isInput5_010V; }
            set
            {
                _isInput5_010V = value;
                OnPropertyChanged(() => IsInput5_010V);
                // Setting true clears the other two flags through their own setters, so each of
                // them also raises a notification. The nested calls stop after one level because
                // the cascade only runs on true. Setting false selects nothing else, so all three
                // flags can end up false; LoadProgram then writes code 0.
                if (_isInput5_010V)
                {
                    IsInput5_05V = false;
                    IsInput5_PWM = false;
                }
            }
        }

        /// <summary>
        /// Is the Input 5 0-5 V selected
        /// </summary>
        public bool IsInput5_05V
        {
            get { return _isInput5_05V; }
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
        /// Is the Input 5 PWM selected
        /// </summary>
        public bool IsInput5_PWM
        {
            get { return _isInput5_PWM; }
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
        /// Is the Input 6 0-10 V selected
        /// </summary>
        public bool IsInput6_010V
        {
            get { return _isInput6_010V; }
            set
            {
                _isInput6_010V = value;
                OnPropertyChanged(() => IsInput6_010V);
                // Input 6 follows the same exclusive rule as input 5: a true flag clears the other
                // two and a false flag leaves them alone.
                if (_isInput6_010V)
                {
                    IsInput6_05V = false;
                    IsInput6_PWM = false;
                }
            }
        }

        /// <summary>
        /// Is the Input 6 0-5 V selected
        /// </summary>
        public bool IsInput6_05V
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
        /// Is the Input 6 PWM selected
        /// </summary>
        public bool IsInput6_PWM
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
        /// Velocity window value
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

        /// <summary>
        /// Velocity window time value
        /// </summary>
        public UInt16 VelocityWindowTime
        {
            // UInt16 limits this time to 0..65535. LoadApplicationSettings parses it with
            // UInt16.Parse, which throws for text outside that range.
            get { return _u16VelocityWindowTime; }
            set
            {
                _u16VelocityWindowTime = value;
                OnPropertyChanged(() => VelocityWindowTime);
            }
        }

        /// <summary>
        /// Velocity threshold value
        /// </summary>
        public double VelocityThreshold
        {
            get { return _dVelocityThreshold; }
            set
            {
                _dVelocityThreshold = value;
                OnPropertyChanged(() => VelocityThreshold);
            }
        }

        /// <summary>
        /// Velocity threshold time value
        /// </summary>
        public UInt16 VelocityThresholdTime
        {
            get { return _u16VelocityThresholdTime; }
            set
            {
                _u16VelocityThresholdTime = value;
                OnPropertyChanged(() => VelocityThresholdTime);
            }
        }

        /// <summary>
        /// Max current value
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
        /// The maximum enabled hardware peak current [mA]
        /// </summary>
        public double MaximumHWPeakCurrent
        {
            // Read-only and never notified. With no controller it reports 25000; otherwise it
            // returns the protection setting without scaling.
            get { return _motionController == null ? 25000 : _motionController.ConfigHelperSync.SystemProtectionSettings.MaximumHWPeakCurrent; }
        }

        /// <summary>
        /// The minimum enabled hardware DC bus voltage [V]
        /// </summary>
        public double MinimumHWVoltage
        {
            // Dividing by 1000d keeps the division in floating point, so a stored 8500 becomes
            // 8.5. With no controller it reports 8.
            get { return _motionController == null ? 8 : _motionController.ConfigHelperSync.SystemProtectionSettings.MinimumHWVoltage / 1000d; }
        }

        /// <summary>
        /// Software voltage protection - minimum
        /// </summary>
        public double MinimumSWVoltage
        {
            // The getter divides by 1000 and the setter multiplies by 1000. Setting 57 stores
            // 57000 and reading returns 57 again, so the UI and the XML use the unscaled number.
            get { return _dMinimumSWVoltage / 1000; }
            set
            {
                _dMinimumSWVoltage = value * 1000;
                OnPropertyChanged(() => MinimumSWVoltage);
            }
        }

        /// <summary>
        /// Software voltage protection - maximum
        /// </summary>
        public double MaximumSWVoltage
        {
            get { return _dMaximumSWVoltage / 1000; }
            set
            {
                _dMaximumSWVoltage = value * 1000;
                OnPropertyChanged(() => MaximumSWVoltage);
            }
        }

        /// <summary>
        /// Read-only like the other hardware limits. It reports -40 without a controller; otherwise
        /// it returns the protection setting divided by 1000d.
        /// </summary>
        public double MinimumHWTemperature
        {
            get { return _motionController == null ? -40 : _motionController.ConfigHelperSync.SystemProtectionSettings.MinimumHWTemperature / 1000d; }
        }

        /// <summary>
        /// Software temperature protection - minimum [°C]
        /// </summary>
        public double MinimumSWTemperature
        {
            // Same times-1000 storage as the voltage limits; setting -40 stores -40000, which
            // LoadProgram writes as is.
            get { return _dMinimumSWTemperature / 1000; }
            set
            {
                _dMinimumSWTemperature = value * 1000;
                OnPropertyChanged(() => MinimumSWTemperature);
            }
        }

        /// <summary>
        /// Software temperature protection - maximum [°C]
        /// </summary>
        public double MaximumSWTemperature
        {
            get { return _dMaximumSWTemperature / 1000; }
            set
            {
                _dMaximumSWTemperature = value * 1000;
                OnPropertyChanged(() => MaximumSWTemperature);
            }
        }

        /// <summary>
        /// Proportional gain value
        /// </summary>
        public UInt32 ProportionalGain
        {
            get { return _u32ProportionalGain; }
            set
            {
                _u32ProportionalGain = value;
                OnPropertyChanged(() => ProportionalGain);
            }
        }

        /// <summary>
        /// Integral gain value
        /// </summary>
        public UInt32 IntegralGain
        {
            get { return _u32IntegralGain; }
            set
            {
                _u32IntegralGain = value;
                OnPropertyChanged(() => IntegralGain);
            }
        }

        /// <summary>
        /// Derivative gain value
        /// </summary>
        public UInt32 DerivativeGain
        {
            get { return _u32DerivativeGain; }
            set
            {
                _u32DerivativeGain = value;
                OnPropertyChanged(() => DerivativeGain);
            }
        }

        #endregion

        #region Methods

        #endregion

        #endregion

        #region Private methods

        /// <summary>
        /// Starts with all 16 bits set (65535) and clears bit 0, 1, 2 or 3 for each low-active
        /// input; the upper 12 bits stay set. For example, with IN1 and IN3 low active: 65535 &amp;
        /// ~1 &amp; ~4 = 65530, returned as decimal text.
        /// </summary>
        private string GetPolarityDriverValue()
        {
            // 0 = Low active ; 1 = High active
            UInt16 result = ushort.MaxValue;
            // ~ works on an int after promotion; the (UInt16) cast drops the upper bits again,
            // leaving only the mask's effect on the low 16.
            if (!_isIN1HighActive) result = (UInt16)(result & ~Convert.ToUInt16("0001", 2));
            if (!_isIN2HighActive) result = (UInt16)(result & ~Convert.ToUInt16("0010", 2));
            if (!_isIN3HighActive) result = (UInt16)(result & ~Convert.ToUInt16("0100", 2));
            if (!_isIN4HighActive) result = (UInt16)(result & ~Convert.ToUInt16("1000", 2));
            return result.ToString();
        }

        /// <summary>
        /// Converts a torque given in mNm to the controller's native units through its unit
        /// converter and returns it as text for WriteRegister.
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
        /// Multiplies a microsecond time by the scaling read from object 0x2A1F sub 1 and rounds to
        /// a whole number. For example, a read value of 20000 and 500 µs give 500e-6 × 20000 = 10.
        /// Math.Round with 0 digits rounds halves to even, so 2.5 becomes 2.
        /// </summary>
        private string GetActiveCountsFrom_us(double time_us)
        {
            UInt32 scalingPosition = (UInt32) DataConverter.getNumericValueU32(_motionController.getObjectByIndex("0x2A1F", "0x01").SyncValue);
            return Math.Round(time_us * Math.Pow(10, -6) * scalingPosition, 0).ToString();
        }

        /// <summary>
        /// Divides the scaling read from object 0x2A0B sub 1 by the frequency, giving counts per
        /// period. For example, a read value of 1000000 at 20000 Hz gives 50. The result is rounded
        /// to a whole number in the same half-to-even way.
        /// </summary>
        private string GetActiveCountsFrom_Hz(double time_Hz)
        {
            UInt32 scalingTime = (UInt32) DataConverter.getNumericValueU32(_motionController.getObjectByIndex("0x2A0B", "0x01").SyncValue);
            return Math.Round(scalingTime / time_Hz, 0).ToString();
        }

        /// <summary>
        /// Converts an rpm value to native velocity units through the controller's converter. It is
        /// used for the velocity window, the velocity threshold, the output velocities and the
        /// input 6 range.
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
        /// currentValueToRated converts the mA value; the result is rounded to a whole number
        /// before it becomes text, so 0x6073 receives an integer.
        /// </summary>
        private string GetNativeCurrentFrom_mA(double current_mA)
        {
            return Math.Round(_motionController.UnitsConverter.currentValueToRated(current_mA)).ToString();
        }

        /// <summary>
        /// Looks up the object by its hex index and sub-index strings and sets its Value text. It
        /// then sends the object with writeMCObjectToNetworkConfirmed and afterwards calls
        /// setControllerNetworkValue. Any exception reaches the caller, and in LoadProgram that
        /// ends the sequence at the failing write.
        /// </summary>
        private void WriteRegister(string index, string subindex, string value)
        {
            MCObject mcObject = _motionController.getObjectByIndex(index, subindex);
            mcObject.Value = value;
            _motionController.writeMCObjectToNetworkConfirmed(mcObject);
            _motionController.setControllerNetworkValue(mcObject);
        }
        #endregion

        #region Overrides of ProgramViewModel

        /// <summary>
        /// Write get program tile override
        /// </summary>
        /// <returns></returns>
        public override string GetProgramTitle()
        {
            return ResourceTexts.V102;
        }

        /// <summary>
        /// Write load program override
        /// </summary>
        public override void LoadProgram()
        {
            // Polling is turned off before any write and turned back on at the end, also after a
            // caught error, so the status bar does not query the drive during the sequence.
            Statusbar.Instance.CanPoolDriveInformation = false;

            // The base load runs even when there is no controller; in that case only this call and
            // the polling toggle happen.
            base.LoadProgram();

            if (_motionController != null)
            {
                try
                {
                    // Requests the Ready state unless the drive reports one of the two states
                    // listed; in those two states the state machine is left alone.
                    MCLIB_NET.EStateMachineStatusManaged currentState = _motionController.getCurrentState();
                    if (currentState != MCLIB_NET.EStateMachineStatusManaged.etsmsNOT_READY_TO_SWITCH_ON
                        && currentState != MCLIB_NET.EStateMachineStatusManaged.etsmsSWITCH_ON_DISABLED)
                        _motionController.setStateMachine(MCLIB_NET.EStateMachineStatusManaged.etsmsReady);

                    // The velocity window and threshold are converted from rpm; the times are
                    // written as integer text. The current limit is converted through
                    // GetNativeCurrentFrom_mA.
                    WriteRegister("0x606D", "0x00", GetNativeVelocityFrom_rpm(_dVelocityWindow));
                    WriteRegister("0x606E", "0x00", _u16VelocityWindowTime.ToString());
                    WriteRegister("0x606F", "0x00", GetNativeVelocityFrom_rpm(_dVelocityThreshold));
                    WriteRegister("0x6070", "0x00", _u16VelocityThresholdTime.ToString());
                    WriteRegister("0x6073", "0x00", GetNativeCurrentFrom_mA(_dMaxCurrent));
                    // Temperature and voltage go out as the stored fields, not the property
                    // values, so a 110 °C maximum is written as 110000.
                    WriteRegister("0x20C2", "0x02", _dMaximumSWTemperature.ToString());
                    WriteRegister("0x20C2", "0x03", _dMinimumSWTemperature.ToString());
                    WriteRegister("0x2101", "0x02", _dMaximumSWVoltage.ToString());
                    WriteRegister("0x2101", "0x03", _dMinimumSWVoltage.ToString());
                    // The gains are written as their plain UInt32 text, with no unit conversion.
                    WriteRegister("0x2501", "0x01", _u32ProportionalGain.ToString());
                    WriteRegister("0x2501", "0x02", _u32IntegralGain.ToString());
                    WriteRegister("0x2501", "0x03", _u32DerivativeGain.ToString());

                    // Rereads four parameter categories after the control-loop and protection
                    // writes; the output and input settings that follow are written after this
                    // read.
                    MCManager.Models.CategoryHelper.ReadParametersFromCategory(
                        MCManager.Models.Category.ControlLoop, _motionController);
                    MCManager.Models.CategoryHelper.ReadParametersFromCategory(
                        MCManager.Models.Category.SystemProtection, _motionController);
                    MCManager.Models.CategoryHelper.ReadParametersFromCategory(
                        MCManager.Models.Category.Outputs, _motionController);
                    MCManager.Models.CategoryHelper.ReadParametersFromCategory(
                        MCManager.Models.Category.General, _motionController);

                    // Only the first checked type, testing 1 to 4 in order, is written. If none is
                    // checked, sub-indices 1 to 5 of 0x2C00 are not written at all.
                    if (_outputsViewModel.IsType1Checked)
                    {
                        WriteRegister("0x2C00", "0x01", "1"); // Pulse & Direction + Torque
                        // Sub 2 gets the output 1 pulse converted from microseconds to counts, sub
                        // 4 the PWM period in counts from Hz, and sub 5 a torque.
                        WriteRegister("0x2C00", "0x02", GetActiveCountsFrom_us(_outputsViewModel.T1O1Pulse));
                        WriteRegister("0x2C00", "0x03", "0"); // Fixed speed
                        WriteRegister("0x2C00", "0x04", GetActiveCountsFrom_Hz(_outputsViewModel.T1O2PWMFreq));
                        WriteRegister("0x2C00", "0x05", GetNativeTorqueFrom_mNm(_outputsViewModel.T1O2S2Torque));
                    }
                    else if (_outputsViewModel.IsType2Checked)
                    {
                        WriteRegister("0x2C00", "0x01", "2"); // PWM Speed + PWM Torque
                        // Type 2 fills the same five sub-indices: PWM period, velocity, second PWM
                        // period and torque, each converted from the nested view-model's values.
                        WriteRegister("0x2C00", "0x02", GetActiveCountsFrom_Hz(_outputsViewModel.T2O1PWMFreq));
                        WriteRegister("0x2C00", "0x03", GetNativeVelocityFrom_rpm(_outputsViewModel.T2O1S1Velocity));
                        WriteRegister("0x2C00", "0x04", GetActiveCountsFrom_Hz(_outputsViewModel.T2O2PWMFreq));
                        WriteRegister("0x2C00", "0x05", GetNativeTorqueFrom_mNm(_outputsViewModel.T2O2S2Torque));
                    }
                    else if (_outputsViewModel.IsType3Checked)
                    {
                        // Type 3 uses only its frequency from the view-model. Sub 3 is a fixed
                        // 1000 rpm converted to native units, and subs 4 and 5 are zero.
                        WriteRegister("0x2C00", "0x01", "3"); // PWM Speed
                        WriteRegister("0x2C00", "0x02", GetActiveCountsFrom_Hz(_outputsViewModel.T3O1Frequency));
                        WriteRegister("0x2C00", "0x03", GetNativeVelocityFrom_rpm(1000));
                        WriteRegister("0x2C00", "0x04", "0");
                        WriteRegister("0x2C00", "0x05", "0");
                    }
                    else if (_outputsViewModel.IsType4Checked)
                    {
                        WriteRegister("0x2C00", "0x01", "4"); // PWM Speed & PWM Torque
                        WriteRegister("0x2C00", "0x02", GetActiveCountsFrom_Hz(_outputsViewModel.T4O1PWMFreq));
                        WriteRegister("0x2C00", "0x03", GetNativeVelocityFrom_rpm(_outputsViewModel.T4O1S1Velocity));
                        WriteRegister("0x2C00", "0x04", GetActiveCountsFrom_Hz(_outputsViewModel.T4O2PWMFreq));
                        WriteRegister("0x2C00", "0x05", GetNativeTorqueFrom_mNm(_outputsViewModel.T4O2S2Torque));
                    }

                    // Packs the four polarity flags into one word; see GetPolarityDriverValue for
                    // how the bits are cleared.
                    WriteRegister("0x2A02", "0x01", GetPolarityDriverValue()); // I/O polarity
                    WriteRegister("0x2C00", "0x14", GetNativeTorqueFrom_mNm(_holdingTorque)); // Torque helds
                    // The chained conditional also returns 0 when no input 5 flag is set.
                    WriteRegister("0x2C00", "0x15", IsInput5_010V ? "0" : IsInput5_05V ? "1" : IsInput5_PWM ? "2" : "0"); // Input 5 : x-10V, x-5V, PWM
                    // Input 5 limits are converted as torques in mNm, while the input 6 limits
                    // below go through the rpm velocity converter.
                    WriteRegister("0x2C00", "0x16", GetNativeTorqueFrom_mNm(_input5MaxValue)); // Input 5 max value
                    WriteRegister("0x2C00", "0x17", GetNativeTorqueFrom_mNm(_input5MinValue)); // Input 5 min value
                    WriteRegister("0x2C00", "0x18", IsInput6_010V ? "0" : IsInput6_05V ? "1" : IsInput6_PWM ? "2" : "0"); // Input 6 : x-10V, x-5V, PWM
                    WriteRegister("0x2C00", "0x19", GetNativeVelocityFrom_rpm(_input6MaxValue)); // Input 6 max value
                    WriteRegister("0x2C00", "0x1A", GetNativeVelocityFrom_rpm(_input6MinValue)); // Input 6 min value

                    // The value 5 goes to sub 3 before CommitParameters and to sub 1 after it, so
                    // the sub 1 write is the last step of the sequence.
                    WriteRegister("0x2C10", "0x03", "5");

                    _motionController.CommitParameters();

                    WriteRegister("0x2C10", "0x01", "5");
                }
                catch (Exception e)
                {
                    // Any exception from the lookups, conversions, writes or category reads ends
                    // here. Writes already made are not undone, the remaining ones are skipped,
                    // and the message is shown instead of rethrown.
                    MCManagerClass.ShowError(
                        "Error loading program." + Environment.NewLine +
                        ErrorManager.GetFormattedErrorMessage(e.Message));
                }
            }

            // Runs after both a normal finish and a caught error, and also when there was no
            // controller.
            Statusbar.Instance.CanPoolDriveInformation = true;
        }
        #endregion
        /// <summary>
		/// Writes the settings to a stream
		/// </summary>
		/// <param name="xmlWriter">The stream to write the settings into</param>
        public override void SaveApplicationSettings(XmlWriter xmlWriter)
        {
            // Each setting becomes one child element named after its property, in property units.
            // ToString uses the current culture for doubles, and LoadApplicationSettings parses
            // with the current culture too. Booleans are written as True or False, which
            // Boolean.Parse accepts.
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
            // The output selection and values are read from the nested view-model and saved under
            // names prefixed with Output.
            xmlWriter.WriteElementString("OutputIsType1Checked", _outputsViewModel.IsType1Checked.ToString());
            xmlWriter.WriteElementString("OutputIsType2Checked", _outputsViewModel.IsType2Checked.ToString());
            xmlWriter.WriteElementString("OutputIsType3Checked", _outputsViewModel.IsType3Checked.ToString());
            xmlWriter.WriteElementString("OutputIsType4Checked", _outputsViewModel.IsType4Checked.ToString());
            xmlWriter.WriteElementString("OutputT1O1Pulse", _outputsViewModel.T1O1Pulse.ToString());
            xmlWriter.WriteElementString("OutputT1O2PWMFreq", _outputsViewModel.T1O2PWMFreq.ToString());
            xmlWriter.WriteElementString("OutputT1O2S2Torque", _outputsViewModel.T1O2S2Torque.ToString());
            xmlWriter.WriteElementString("OutputT2O1PWMFreq", _outputsViewModel.T2O1PWMFreq.ToString());
            xmlWriter.WriteElementString("OutputT2O1S1Velocity", _outputsViewModel.T2O1S1Velocity.ToString());
            xmlWriter.WriteElementString("OutputT2O2PWMFreq", _outputsViewModel.T2O2PWMFreq.ToString());
            xmlWriter.WriteElementString("OutputT2O2S2Torque", _outputsViewModel.T2O2S2Torque.ToString());
            xmlWriter.WriteElementString("OutputT3O1Frequency", _outputsViewModel.T3O1Frequency.ToString());
            xmlWriter.WriteElementString("OutputT4O1PWMFreq", _outputsViewModel.T4O1PWMFreq.ToString());
            xmlWriter.WriteElementString("OutputT4O1S1Velocity", _outputsViewModel.T4O1S1Velocity.ToString());
            xmlWriter.WriteElementString("OutputT4O2PWMFreq", _outputsViewModel.T4O2PWMFreq.ToString());
            xmlWriter.WriteElementString("OutputT4O2S2Torque", _outputsViewModel.T4O2S2Torque.ToString());
            xmlWriter.WriteElementString("VelocityWindow", VelocityWindow.ToString());
            xmlWriter.WriteElementString("VelocityWindowTime", VelocityWindowTime.ToString());
            xmlWriter.WriteElementString("VelocityThreshold", VelocityThreshold.ToString());
            xmlWriter.WriteElementString("VelocityThresholdTime", VelocityThresholdTime.ToString());
            xmlWriter.WriteElementString("MaxCurrent", MaxCurrent.ToString());
            // These entries hold the unscaled property values, for example 57 rather than 57000.
            // Loading them through the setters multiplies by 1000 again, so the stored fields
            // return to their saved values.
            xmlWriter.WriteElementString("MinimumSWVoltage", MinimumSWVoltage.ToString());
            xmlWriter.WriteElementString("MaximumSWVoltage", MaximumSWVoltage.ToString());
            xmlWriter.WriteElementString("MinimumSWTemperature", MinimumSWTemperature.ToString());
            xmlWriter.WriteElementString("MaximumSWTemperature", MaximumSWTemperature.ToString());
            xmlWriter.WriteElementString("ProportionalGain", ProportionalGain.ToString());
            xmlWriter.WriteElementString("IntegralGain", IntegralGain.ToString());
            xmlWriter.WriteElementString("DerivativeGain", DerivativeGain.ToString());
        }

        /// <summary>
        /// Reads the saved data to resume the last session
        /// </summary>
        /// <param name="xmlReader">The data to read the settings from</param>
        public override void LoadApplicationSettings(XmlReader xmlReader)
        {
            // Loops until the reader sits on an end element at the top of an iteration. Each
            // recognised name is parsed and applied through its property, so notifications and the
            // input-mode exclusion apply. Unrecognised names are ignored, and a parse failure
            // throws out of this method.
            while (xmlReader.NodeType != XmlNodeType.EndElement)
            {
                xmlReader.Read();
                if (xmlReader.Name == "ProjectName")
                {
                    // GetValueForNode reads the element's text and moves the reader past its end
                    // tag before the loop continues.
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
                    // The three input 5 flags come in the order they were saved. A true flag
                    // clears its siblings and the false ones change nothing, so for any file this
                    // class wrote, the saved selection comes back.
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
                    // The output-type flags go straight to the nested view-model. What setting one
                    // of them does to the other three is up to that view-model.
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
                else if (xmlReader.Name == "OutputT2O1S1Velocity")
                {
                    _outputsViewModel.T2O1S1Velocity = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputT2O2PWMFreq")
                {
                    _outputsViewModel.T2O2PWMFreq = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputT2O2S2Torque")
                {
                    _outputsViewModel.T2O2S2Torque = Double.Parse(GetValueForNode(xmlReader));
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
                else if (xmlReader.Name == "VelocityWindow")
                {
                    VelocityWindow = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "VelocityWindowTime")
                {
                    // UInt16.Parse, and UInt32.Parse for the gains further down, throw for text
                    // that is negative or beyond the type's range.
                    VelocityWindowTime = UInt16.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "VelocityThreshold")
                {
                    VelocityThreshold = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "VelocityThresholdTime")
                {
                    VelocityThresholdTime = UInt16.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "MaxCurrent")
                {
                    MaxCurrent = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "MinimumSWVoltage")
                {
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
                else if (xmlReader.Name == "DerivativeGain")
                {
                    DerivativeGain = UInt32.Parse(GetValueForNode(xmlReader));
                }
            }
        }

        /// <summary>
        /// Reads forward until an end element, keeping the value of the last text node it passes.
        /// It then reads once more to step past that end element, and returns string.Empty if no
        /// text node was seen.
        /// </summary>
        private string GetValueForNode(System.Xml.XmlReader xmlReader)
        {
            string result = string.Empty;

            while (xmlReader.NodeType != XmlNodeType.EndElement)
            {
                xmlReader.Read();
                if (xmlReader.NodeType == XmlNodeType.Text)
                    result = xmlReader.Value;
            }
            xmlReader.Read();

            return result;
        }
    }
}
