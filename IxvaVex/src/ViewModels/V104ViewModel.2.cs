/*
 * Holds the editable settings of a speed-control program for one motion controller. It exposes
 * them to a bound view with change notifications and pushes them either to the drive or to an XML
 * settings file. LoadProgram is the path to the drive: it pauses status-bar polling and moves the
 * state machine to switched-on when needed. It then converts each user-unit value to native units
 * through the private helpers and sends it with WriteRegister. Output trigger settings live in a
 * shared OutputsViewModel, and the first checked output type decides which group of output values
 * is written. SaveApplicationSettings and LoadApplicationSettings mirror each other by element
 * name, and loading goes through the property setters so the input-6 mode flags stay exclusive and
 * views are notified.
 */
using System;
using System.Linq.Expressions;

using Microsoft.Practices.Prism.Commands;
using Telerik.Windows.Controls;

using MCLIB_NET;
using MCManager.Models;

namespace IxvaVex.ViewModels
{
    /// <summary>
    /// Derives from ProgramViewModel, which supplies _motionController, _projName and
    /// OnPropertyChanged used throughout; the base LoadProgram runs before any register write made
    /// here.
    /// </summary>
    public class V104ViewModel : ProgramViewModel
    {
        #region Output parameters
        /// <summary>
        /// One image path per output type; the constructor selects type 1's path to match the
        /// output type it checks by default.
        /// </summary>
        public const string OUTPUT_1_IMAGE_SOURCE = "/IxvaVex;component/Resources/Images/SpeedV100/V104/Outputs1.png";
        public const string OUTPUT_2_IMAGE_SOURCE = "/IxvaVex;component/Resources/Images/SpeedV100/V104/Outputs2.png";
        public const string OUTPUT_3_IMAGE_SOURCE = "/IxvaVex;component/Resources/Images/SpeedV100/V104/Outputs3.png";
        public const string OUTPUT_4_IMAGE_SOURCE = "/IxvaVex;component/Resources/Images/SpeedV100/V104/Outputs4.png";

        /// <summary>
        /// Shared with the outputs view. LoadProgram reads its checked type and per-type values,
        /// and the XML save and load persist them, so replacing it through the OutputsViewModel
        /// setter changes what all three use.
        /// </summary>
        private OutputsViewModel _outputsViewModel;
        private string _outputImageSource;
        #endregion

        /// <summary>
        /// Polarity flags for inputs 1 to 4, all true by default and persisted through the XML
        /// settings.
        /// </summary>
        private bool _isIN1HighActive;       
        private bool _isIN2HighActive;
        private bool _isIN3HighActive;
        private bool _isIN4HighActive;

        /// <summary>
        /// Values for the two ends of input 6's range; LoadProgram passes both through
        /// GetNativeTorqueFrom_mNm before writing them.
        /// </summary>
        private double _input6MaxValue;           
        private double _input6MinValue;

        /// <summary>
        /// Mode flags for input 6; the setters keep at most one of them true, and LoadProgram maps
        /// them to a single selector value.
        /// </summary>
        private bool _isInput6_010V;
        private bool _isInput6_05V;
        private bool _isInput6_PWM;

        /// <summary>
        /// Continuous and peak torque go through the mNm torque conversion in LoadProgram, while
        /// the peak time is written as its plain number.
        /// </summary>
        private UInt32 _u32ContinuousTorque;
        private Double _dPeakTorque;
        private UInt16 _u16PeakTime;

        /// <summary>
        /// Window and threshold speeds are converted from rpm to native velocity; their time values
        /// are written unconverted.
        /// </summary>
        private Double _dVelocityWindow;
        private UInt16 _u16VelocityWindowTime;

        private Double _dVelocityThreshold;
        private UInt16 _u16VelocityThresholdTime;

        /// <summary>
        /// Handed to GetNativeCurrentFrom_mA, so it is in the units that helper takes; the default
        /// of 25000 equals the MaximumHWPeakCurrent fallback.
        /// </summary>
        private Double _dMaxCurrent;

        /// <summary>
        /// Stored in thousandths of the displayed unit: the properties divide by 1000 on read and
        /// multiply on write, while LoadProgram writes these raw fields, so 8000 here shows as 8
        /// and is sent as 8000.
        /// </summary>
        private Double _dMinimumSWVoltage;
        private Double _dMaximumSWVoltage;

        /// <summary>
        /// Same thousandths scaling as the voltages: -40000 displays as -40 and 110000 as 110, and
        /// the raw numbers are what LoadProgram sends.
        /// </summary>
        private Double _dMinimumSWTemperature;
        private Double _dMaximumSWTemperature;
        
        /// <summary>
        /// Gains are sent to the controller as plain integers, with no unit conversion.
        /// </summary>
        private UInt32 _u32ProportionalGain;
        private UInt32 _u32IntegralGain;
        private UInt32 _u32DerivativeGain;

        /// <summary>
        /// Eight preset speeds in rpm, each converted to native velocity in LoadProgram; the
        /// defaults rise in steps of 500 from 0 to 3500.
        /// </summary>
        private Double _dSpeed1;
        private Double _dSpeed2;
        private Double _dSpeed3;
        private Double _dSpeed4;
        private Double _dSpeed5;
        private Double _dSpeed6;
        private Double _dSpeed7;
        private Double _dSpeed8;

        /// <summary>
        /// Ramps in rpm/s, converted with accelerationUserToNative before they are written.
        /// </summary>
        private Double _dRateOfAcceleration;
        private Double _dRateOfDeceleration;

        /// <summary>
        /// Only fills in defaults: nothing reaches the controller until LoadProgram runs, and
        /// LoadApplicationSettings overwrites any value the XML supplies.
        /// </summary>
        public V104ViewModel(MotionController motionController) : base(motionController)
        {
            #region Output parameters
            // The outputs view model gets the same controller; all four output types are enabled
            // and type 1 is checked, matching the image path chosen right after.
            _outputsViewModel = new OutputsViewModel(motionController);

            _outputsViewModel.IsType1Enabled = true;
            _outputsViewModel.IsType2Enabled = true;
            _outputsViewModel.IsType3Enabled = true;
            _outputsViewModel.IsType4Enabled = true;

            _outputsViewModel.IsType1Checked = true;
            _outputImageSource = OUTPUT_1_IMAGE_SOURCE;
            #endregion

            _projName = "V104";

            _isIN1HighActive = true;
            _isIN2HighActive = true;
            _isIN3HighActive = true;
            _isIN4HighActive = true;

            _input6MaxValue = 0;
            _input6MinValue = 1000;

            // Assigned through the property rather than the field, so the setter also clears the
            // other two input-6 modes and raises their notifications.
            IsInput6_010V = true;

            _u32ContinuousTorque = 250;
            _dPeakTorque = 500;
            _u16PeakTime = 2000;

            _dVelocityWindow = 10;
            _u16VelocityWindowTime = 10;

            _dVelocityThreshold = 10;
            _u16VelocityThresholdTime = 100;

            _dMaxCurrent = 25000;

            _dMinimumSWVoltage = 8000;
            _dMaximumSWVoltage = 57000;

            _dMinimumSWTemperature = -40000;
            _dMaximumSWTemperature = 110000;

            _u32ProportionalGain = 682485;
            _u32IntegralGain = 13650;
            _u32DerivativeGain = 0;

            _dSpeed1 = 0;
            _dSpeed2 = 500;
            _dSpeed3 = 1000;
            _dSpeed4 = 1500;
            _dSpeed5 = 2000;
            _dSpeed6 = 2500;
            _dSpeed7 = 3000;
            _dSpeed8 = 3500;

            _dRateOfAcceleration = 40000;
            _dRateOfDeceleration = 40000;
        }

        #region Output parameters
        /// <summary>
        /// Replaceable instance; the setter notifies the view, and every later read in this class
        /// goes through the new field value.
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
                // The lambda names the property to the base notification, so a rename of the
                // property keeps the notification in step at compile time.
                OnPropertyChanged(() => OutputsViewModel);
            }
        }

        /// <summary>
        /// Bound image path; starts at OUTPUT_1_IMAGE_SOURCE and can be set from outside with
        /// notification.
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
        #endregion

        /// <summary>
        /// Backed by the inherited _projName; it is the first element written by
        /// SaveApplicationSettings and is loaded as a plain string without parsing.
        /// </summary>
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
        /// Setting true clears the other two modes through their setters; those nested calls set
        /// false, so their own clearing branch is skipped and nothing recurses. Setting false
        /// leaves the others alone, so all three can be false.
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

        /// <summary>
        /// Same exclusion rule as IsInput6_010V: a true value clears the 0-10 V and PWM flags.
        /// </summary>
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

        /// <summary>
        /// Same exclusion rule: a true value clears IsInput6_010V and IsInput6_05V.
        /// </summary>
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
        /// Kept as uint; LoadProgram casts it to double for the torque conversion and the loader
        /// parses it with UInt32.Parse.
        /// </summary>
        public uint ContinuousTorque
        {
            get
            {
                return _u32ContinuousTorque;
            }
            set
            {
                _u32ContinuousTorque = value;
                OnPropertyChanged(() => ContinuousTorque);
            }
        }

        public double PeakTorque
        {
            get
            {
                return _dPeakTorque;
            }
            set
            {
                _dPeakTorque = value;
                OnPropertyChanged(() => PeakTorque);
            }
        }

        public ushort PeakTime
        {
            get
            {
                return _u16PeakTime;
            }
            set
            {
                _u16PeakTime = value;
                OnPropertyChanged(() => PeakTime);
            }
        }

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
        /// Read-only and read from the controller's protection settings on every get, with no
        /// change notification; without a controller it returns 25000, the same as the _dMaxCurrent
        /// default.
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
        /// Divides the controller value by 1000 to match the scale MinimumSWVoltage shows; without
        /// a controller it returns 8, the displayed default of the software minimum.
        /// </summary>
        public double MinimumHWVoltage
        {
            get
            {
                if (_motionController != null)
                    return _motionController.ConfigHelperSync.SystemProtectionSettings.MinimumHWVoltage / 1000;
                else
                    return 8;
            }
        }

        /// <summary>
        /// Example: entering 12 stores 12000, which LoadProgram writes unchanged and this getter
        /// shows as 12 again.
        /// </summary>
        public double MinimumSWVoltage
        {
            get
            {
                return _dMinimumSWVoltage / 1000;
            }
            set
            {
                _dMinimumSWVoltage = value * 1000;
                OnPropertyChanged(() => MinimumSWVoltage);
            }
        }

        public double MaximumSWVoltage
        {
            get
            {
                return _dMaximumSWVoltage / 1000;
            }
            set
            {
                _dMaximumSWVoltage = value * 1000;
                OnPropertyChanged(() => MaximumSWVoltage);
            }
        }

        /// <summary>
        /// Same thousandths scaling as MinimumSWTemperature; without a controller it returns -40,
        /// the displayed default of the software minimum.
        /// </summary>
        public double MinimumHWTemperature
        {
            get
            {
                if (_motionController != null)
                    return _motionController.ConfigHelperSync.SystemProtectionSettings.MinimumHWTemperature / 1000;
                else
                    return -40;
            }
        }

        /// <summary>
        /// Example: entering -20 stores -20000, the raw value LoadProgram writes.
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
        /// Written to the controller as its plain integer string; the default is 682485.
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

        public double Speed1
        {
            get
            {
                return _dSpeed1;
            }
            set
            {
                _dSpeed1 = value;
                OnPropertyChanged(() => Speed1);
            }
        }

        public double Speed2
        {
            get
            {
                return _dSpeed2;
            }
            set
            {
                _dSpeed2 = value;
                OnPropertyChanged(() => Speed2);
            }
        }

        public double Speed3
        {
            get
            {
                return _dSpeed3;
            }
            set
            {
                _dSpeed3 = value;
                OnPropertyChanged(() => Speed3);
            }
        }

        public double Speed4
        {
            get
            {
                return _dSpeed4;
            }
            set
            {
                _dSpeed4 = value;
                OnPropertyChanged(() => Speed4);
            }
        }

        public double Speed5
        {
            get
            {
                return _dSpeed5;
            }
            set
            {
                _dSpeed5 = value;
                OnPropertyChanged(() => Speed5);
            }
        }

        public double Speed6
        {
            get
            {
                return _dSpeed6;
            }
            set
            {
                _dSpeed6 = value;
                OnPropertyChanged(() => Speed6);
            }
        }

        public double Speed7
        {
            get
            {
                return _dSpeed7;
            }
            set
            {
                _dSpeed7 = value;
                OnPropertyChanged(() => Speed7);
            }
        }

        public double Speed8
        {
            get
            {
                return _dSpeed8;
            }
            set
            {
                _dSpeed8 = value;
                OnPropertyChanged(() => Speed8);
            }
        }

        /// <summary>
        /// In rpm/s; LoadProgram converts it with GetNativeAccelerationFrom_rpm_s, as it does
        /// RateOfDeceleration.
        /// </summary>
        public double RateOfAcceleration
        {
            get
            {
                return _dRateOfAcceleration;
            }
            set
            {
                _dRateOfAcceleration = value;
                OnPropertyChanged(() => RateOfAcceleration);
            }
        }

        public double RateOfDeceleration
        {
            get
            {
                return _dRateOfDeceleration;
            }
            set
            {
                _dRateOfDeceleration = value;
                OnPropertyChanged(() => RateOfDeceleration);
            }
        }

        /// <summary>
        /// Converts a torque in mNm to the controller's native units through UnitsConverter and
        /// returns it as the string WriteRegister needs.
        /// </summary>
        private string GetNativeTorqueFrom_mNm(double torque_mNm)
        {
            return _motionController.UnitsConverter.torqueUserToNative(torque_mNm, "mNm").ToString();
        }

        /// <summary>
        /// Computes exactly what GetNativeTorqueFrom_mNm computes: the argument goes through
        /// torqueUserToNative with "mNm"; LoadProgram uses it for the continuous and peak torque.
        /// </summary>
        private string GetNativeCurrentFrom_mNm(double torque_mNm)
        {
            return _motionController.UnitsConverter.torqueUserToNative(torque_mNm, "mNm").ToString();
        }

        /// <summary>
        /// Turns microseconds into clock counts: reads the clock frequency from the controller,
        /// scales microseconds to seconds, multiplies and rounds to a whole number. Math.Round with
        /// zero digits rounds halves to even. Example: a frequency of 1,000,000 and 250 us give 250
        /// * 0.000001 * 1,000,000 = 250 counts.
        /// </summary>
        private string GetActiveCountsFrom_us(double time_us)
        {
            uint u32ClockFrequency = DataConverter.getNumericValueU32(_motionController.getObjectByIndex("0x2A1F", "0x01").SyncValue);
            return Math.Round(time_us * Math.Pow(10, -6) * u32ClockFrequency, 0).ToString();
        }

        /// <summary>
        /// Divides the controller's value by the given frequency and rounds to whole counts.
        /// Example: a register value of 1,000,000 and 400 Hz give 2500. A result of 2.5 would round
        /// to 2 under the default half-to-even rounding.
        /// </summary>
        private string GetActiveCountsFrom_Hz(double time_Hz)
        {
            return Math.Round(DataConverter.getNumericValueU32(_motionController.getObjectByIndex("0x2A0B", "0x01").SyncValue) / time_Hz, 0).ToString();
        }

        /// <summary>
        /// Converts rpm to native velocity; used for the velocity limits, the output velocities and
        /// all eight preset speeds.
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
        /// Unlike the other helpers, it rounds the converted current to a whole number before
        /// turning it into a string.
        /// </summary>
        private string GetNativeCurrentFrom_mA(double current_mA)
        {
            return Math.Round(_motionController.UnitsConverter.currentValueToRated(current_mA), 0).ToString();
        }

        /// <summary>
        /// Used by every write in LoadProgram. It looks up the object by index and subindex, stores
        /// the string value, sends it through writeMCObjectToNetworkConfirmed, then passes the same
        /// object to setControllerNetworkValue. An exception at any step reaches LoadProgram's
        /// catch and skips the writes after it.
        /// </summary>
        private void WriteRegister(string index, string subindex, string value)
        {
            MCObject mcObject = _motionController.getObjectByIndex(index, subindex);
            mcObject.Value = value;
            _motionController.writeMCObjectToNetworkConfirmed(mcObject);
            _motionController.setControllerNetworkValue(mcObject);
        }

        #region ProgramViewModel overrides
        /// <summary>
        /// Title text comes from the resource file, not from ProjectName, so renaming the project
        /// does not change it.
        /// </summary>
        public override string GetProgramTitle()
        {
            return Resources.ResourceTexts.V104;
        }

        /// <summary>
        /// Sends every setting to the drive in a fixed order: state change, limits and gains,
        /// category reads, output trigger values, preset speeds, input 6, then the inputs step
        /// around CommitParameters. It runs the base LoadProgram first and does nothing beyond that
        /// when there is no controller.
        /// </summary>
        public override void LoadProgram()
        {
            // Polling stays off from here to the last line, which sits after the try/catch, so a
            // caught failure or a missing controller still turns it back on.
            Statusbar.Instance.CanPoolDriveInformation = false;

            base.LoadProgram();

            if (_motionController != null)
            {
                try
                {
                    #region Change state to SWITCHED_ON, if it requires
                    // Operational and function-disabled states are left as they are; any other
                    // state is moved to switched-on before the first write.
                    EStateMachineStatusManaged eState = _motionController.getCurrentState();
                    if (eState != EStateMachineStatusManaged.E_STATEMACHINE_STATUS_OPERATIONAL &&
                        eState != EStateMachineStatusManaged.E_STATEMACHINE_STATUS_FUNCTION_DISABLED)
                    {
                        _motionController.setStateMachine(EStateMachineStatusManaged.E_STATEMACHINE_STATUS_SWITCHED_ON);
                    }
                    #endregion

                    #region Settings parameters
                    // Both torques use the mNm torque conversion, ContinuousTorque after a cast
                    // from uint; PeakTime goes out as its plain number.
                    WriteRegister("0x2702", "0x03", GetNativeCurrentFrom_mNm((double)ContinuousTorque));
                    WriteRegister("0x2702", "0x01", GetNativeCurrentFrom_mNm(PeakTorque));
                    WriteRegister("0x2702", "0x02", PeakTime.ToString());

                    // Speeds are converted from rpm, while the window and threshold times are sent
                    // unconverted.
                    WriteRegister("0x606D", "0x00", GetNativeVelocityFrom_rpm(VelocityWindow));
                    WriteRegister("0x606E", "0x00", VelocityWindowTime.ToString());

                    WriteRegister("0x606F", "0x00", GetNativeVelocityFrom_rpm(VelocityThreshold));
                    WriteRegister("0x6070", "0x00", VelocityThresholdTime.ToString());

                    // Current is converted and rounded by GetNativeCurrentFrom_mA before writing.
                    WriteRegister("0x6073", "0x00", GetNativeCurrentFrom_mA(MaxCurrent));

                    // These four send the raw thousandths fields, not the scaled properties, so a
                    // displayed 110 goes out as 110000.
                    WriteRegister("0x20C2", "0x02", _dMaximumSWTemperature.ToString());
                    WriteRegister("0x20C2", "0x03", _dMinimumSWTemperature.ToString());

                    WriteRegister("0x2101", "0x02", _dMaximumSWVoltage.ToString());
                    WriteRegister("0x2101", "0x03", _dMinimumSWVoltage.ToString());

                    // Gains are sent as their plain integer strings.
                    WriteRegister("0x2501", "0x01", ProportionalGain.ToString());
                    WriteRegister("0x2501", "0x02", IntegralGain.ToString());
                    WriteRegister("0x2501", "0x03", DerivativeGain.ToString());

                    // Ramps are converted from rpm/s to native units.
                    WriteRegister("0x6083", "0x00", GetNativeAccelerationFrom_rpm_s(RateOfAcceleration));
                    WriteRegister("0x6084", "0x00", GetNativeAccelerationFrom_rpm_s(RateOfDeceleration));

                    // Each call passes a category and the controller to
                    // CategoryHelper.ReadParametersFromCategory; all five run after the settings
                    // above are written and before any output or speed write.
                    CategoryHelper.ReadParametersFromCategory(Category.E_Category_211, _motionController);
                    
                    CategoryHelper.ReadParametersFromCategory(Category.E_Category_26, _motionController);

                    CategoryHelper.ReadParametersFromCategory(Category.E_Category_10, _motionController);

                    CategoryHelper.ReadParametersFromCategory(Category.E_Category_16, _motionController);

                    CategoryHelper.ReadParametersFromCategory(Category.E_Category_17, _motionController);
                    #endregion

                    #region Trigger output parameters
                    // The if/else chain takes the first checked type in order 1 to 4. If several
                    // are checked only the lowest is written, and if none is checked no trigger
                    // output values are sent. Each branch writes its type number to subindex 0x01
                    // and fills 0x02 to 0x05.
                    if (_outputsViewModel.IsType1Checked)
                    {
                        WriteRegister("0x2C00", "0x01", "1");
                        // Only type 1 sends a pulse width in microseconds, turned into counts
                        // through GetActiveCountsFrom_us; its 0x03 slot is a fixed 0.
                        WriteRegister("0x2C00", "0x02", GetActiveCountsFrom_us(_outputsViewModel.T1O1Pulse));
                        WriteRegister("0x2C00", "0x03", "0");
                        WriteRegister("0x2C00", "0x04", GetActiveCountsFrom_Hz(_outputsViewModel.T1O2PWMFreq));
                        WriteRegister("0x2C00", "0x05", GetNativeTorqueFrom_mNm(_outputsViewModel.T1O2S2Torque));
                    }
                    else if (_outputsViewModel.IsType2Checked)
                    {
                        WriteRegister("0x2C00", "0x01", "2");
                        // Type 2 sends two frequencies as counts, one velocity and one torque,
                        // each from its own field in the outputs view.
                        WriteRegister("0x2C00", "0x02", GetActiveCountsFrom_Hz(_outputsViewModel.T2O1PWMFreq));
                        WriteRegister("0x2C00", "0x03", GetNativeVelocityFrom_rpm(_outputsViewModel.T2O1S1Velocity));

                        WriteRegister("0x2C00", "0x04", GetActiveCountsFrom_Hz(_outputsViewModel.T2O2PWMFreq));
                        WriteRegister("0x2C00", "0x05", GetNativeTorqueFrom_mNm(_outputsViewModel.T2O2S2Torque));
                    }
                    else if (_outputsViewModel.IsType3Checked)
                    {
                        WriteRegister("0x2C00", "0x01", "3");
                        // Type 3 uses only its frequency from the outputs view; the velocity is a
                        // fixed 1000 rpm and the last two slots are 0.
                        WriteRegister("0x2C00", "0x02", GetActiveCountsFrom_Hz(_outputsViewModel.T3O1Frequency));
                        WriteRegister("0x2C00", "0x03", GetNativeVelocityFrom_rpm(1000));
                        WriteRegister("0x2C00", "0x04", "0");
                        WriteRegister("0x2C00", "0x05", "0");
                    }
                    else if (_outputsViewModel.IsType4Checked)
                    {
                        WriteRegister("0x2C00", "0x01", "4");
                        // Type 4 has the same layout as type 2, filled from the T4 fields.
                        WriteRegister("0x2C00", "0x02", GetActiveCountsFrom_Hz(_outputsViewModel.T4O1PWMFreq));
                        WriteRegister("0x2C00", "0x03", GetNativeVelocityFrom_rpm(_outputsViewModel.T4O1S1Velocity));

                        WriteRegister("0x2C00", "0x04", GetActiveCountsFrom_Hz(_outputsViewModel.T4O2PWMFreq));
                        WriteRegister("0x2C00", "0x05", GetNativeTorqueFrom_mNm(_outputsViewModel.T4O2S2Torque));
                    }     
                    #endregion

                    #region Multi-speed values
                    // Speeds 1 to 3 go to subindexes 0x15 to 0x17 and speeds 4 to 8 to 0x32 to
                    // 0x36; keep that split when adding or moving entries.
                    WriteRegister("0x2C00", "0x15", GetNativeVelocityFrom_rpm(Speed1));
                    WriteRegister("0x2C00", "0x16", GetNativeVelocityFrom_rpm(Speed2));
                    WriteRegister("0x2C00", "0x17", GetNativeVelocityFrom_rpm(Speed3));
                    WriteRegister("0x2C00", "0x32", GetNativeVelocityFrom_rpm(Speed4));
                    WriteRegister("0x2C00", "0x33", GetNativeVelocityFrom_rpm(Speed5));
                    WriteRegister("0x2C00", "0x34", GetNativeVelocityFrom_rpm(Speed6));
                    WriteRegister("0x2C00", "0x35", GetNativeVelocityFrom_rpm(Speed7));
                    WriteRegister("0x2C00", "0x36", GetNativeVelocityFrom_rpm(Speed8));
                    #endregion

                    #region Analog input 6
                    // IsInput6_010V maps to 0, IsInput6_05V to 1 and IsInput6_PWM to 2, and the
                    // trailing 0 covers all flags false. Because the setters keep at most one flag
                    // true, the order of the chain matters only in that all-false case.
                    WriteRegister("0x2C00", "0x18", (IsInput6_010V ? "0" : IsInput6_05V ? "1" : IsInput6_PWM ? "2" : "0"));
                    // Both range ends go through the torque conversion; nothing here reorders
                    // them, so they are sent exactly as entered.
                    WriteRegister("0x2C00", "0x19", GetNativeTorqueFrom_mNm(_input6MaxValue));
                    WriteRegister("0x2C00", "0x1A", GetNativeTorqueFrom_mNm(_input6MinValue));
                    #endregion
                    
                    #region Inputs
                    // The same value goes to two subindexes with CommitParameters between them, so
                    // this write and all before it come before the commit and the next one follows
                    // it.
                    WriteRegister("0x2C10", "0x03", "8");
                    _motionController.CommitParameters();
                    WriteRegister("0x2C10", "0x01", "8");
                    #endregion
                }
                catch (Exception ex)
                {
                    // Shows a fixed prefix plus the exception text formatted by ErrorManager;
                    // nothing here undoes writes that completed before the failure.
                    MCManagerClass.ShowError("Error loading program." + Environment.NewLine + ErrorManager.GetFormattedErrorMessage(ex.Message));
                }
            }

            Statusbar.Instance.CanPoolDriveInformation = true;
        }

        /// <summary>
        /// Writes one flat element per setting. Numbers use ToString() with the current culture and
        /// the loader parses with the current culture, so reading a file relies on the same number
        /// format as when it was written.
        /// </summary>
        public override void SaveApplicationSettings(System.Xml.XmlWriter xmlWriter)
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

            // All four checked flags are saved, not just the selected one, along with every output
            // type's values.
            xmlWriter.WriteElementString("OutputIsType1Checked", _outputsViewModel.IsType1Checked.ToString());
            xmlWriter.WriteElementString("OutputIsType2Checked", _outputsViewModel.IsType2Checked.ToString());
            xmlWriter.WriteElementString("OutputIsType3Checked", _outputsViewModel.IsType3Checked.ToString());
            xmlWriter.WriteElementString("OutputIsType4Checked", _outputsViewModel.IsType4Checked.ToString());
            xmlWriter.WriteElementString("OutputT1O1Pulse", _outputsViewModel.T1O1Pulse.ToString());
            xmlWriter.WriteElementString("OutputT1O2PWMFreq", _outputsViewModel.T1O2PWMFreq.ToString());
            xmlWriter.WriteElementString("OutputT1O2S2Torque", _outputsViewModel.T1O2S2Torque.ToString());
            xmlWriter.WriteElementString("OutputT2O1PWMFreq", _outputsViewModel.T2O1PWMFreq.ToString());
            xmlWriter.WriteElementString("OutputT2O2PWMFreq", _outputsViewModel.T2O2PWMFreq.ToString());
            xmlWriter.WriteElementString("OutputT2O1S1Velocity", _outputsViewModel.T2O1S1Velocity.ToString());
            xmlWriter.WriteElementString("OutputT2O2S2Torque", _outputsViewModel.T2O2S2Torque.ToString());
            xmlWriter.WriteElementString("OutputT3O1Frequency", _outputsViewModel.T3O1Frequency.ToString());
            xmlWriter.WriteElementString("OutputT4O1PWMFreq", _outputsViewModel.T4O1PWMFreq.ToString());
            xmlWriter.WriteElementString("OutputT4O1S1Velocity", _outputsViewModel.T4O1S1Velocity.ToString());
            xmlWriter.WriteElementString("OutputT4O2PWMFreq", _outputsViewModel.T4O2PWMFreq.ToString());
            xmlWriter.WriteElementString("OutputT4O2S2Torque", _outputsViewModel.T4O2S2Torque.ToString());

            xmlWriter.WriteElementString("ContinuousTorque", ContinuousTorque.ToString());
            xmlWriter.WriteElementString("PeakTorque", PeakTorque.ToString());
            xmlWriter.WriteElementString("PeakTime", PeakTime.ToString());
            xmlWriter.WriteElementString("VelocityWindow", VelocityWindow.ToString());
            xmlWriter.WriteElementString("VelocityWindowTime", VelocityWindowTime.ToString());
            xmlWriter.WriteElementString("VelocityThreshold", VelocityThreshold.ToString());
            xmlWriter.WriteElementString("VelocityThresholdTime", VelocityThresholdTime.ToString());
            xmlWriter.WriteElementString("MaxCurrent", MaxCurrent.ToString());
            // Scaled properties are saved in displayed units, for example 8 rather than 8000;
            // their setters multiply by 1000 again on load.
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
        }

        /// <summary>
        /// Matches elements by name, so every value goes through its property setter: views are
        /// notified and thousandths scaling is reapplied. An unrecognised name falls through with
        /// no effect. A value that fails to parse throws out of this method. For the input-6 flags
        /// order matters, because a true flag clears the other two.
        /// </summary>
        public override void LoadApplicationSettings(System.Xml.XmlReader xmlReader)
        {
            // Each pass moves the reader one node forward and the loop stops once it sits on an
            // end element; GetValueForNode leaves the reader just past a value element's end.
            while (xmlReader.NodeType != System.Xml.XmlNodeType.EndElement)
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
                    // Saved in the order 010V, 05V, PWM. Example: False, True, False ends with
                    // only IsInput6_05V set, because its setter clears the other two.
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
                    IntegralGain = UInt32.Parse(GetValueForNode(xmlReader));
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
                else if (xmlReader.Name == "OutputT2O1S1Velocity")
                {
                    _outputsViewModel.T2O1S1Velocity = Double.Parse(GetValueForNode(xmlReader));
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
                else if (xmlReader.Name == "VelocityWindow")
                {
                    VelocityWindow = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "VelocityWindowTime")
                {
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
                    // The setter multiplies by 1000, undoing the division applied when the value
                    // was saved: a saved 8 becomes 8000 again.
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
                    ProportionalGain = uint.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "DerivativeGain")
                {
                    DerivativeGain = uint.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "Speed1")
                {
                    Speed1 = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "Speed2")
                {
                    Speed2 = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "Speed3")
                {
                    Speed3 = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "Speed4")
                {
                    Speed4 = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "Speed5")
                {
                    Speed5 = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "Speed6")
                {
                    Speed6 = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "Speed7")
                {
                    Speed7 = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "Speed8")
                {
                    Speed8 = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "RateOfAcceleration")
                {
                    RateOfAcceleration = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "RateOfDeceleration")
                {
                    RateOfDeceleration = Double.Parse(GetValueForNode(xmlReader));
                }
            }
        }

        /// <summary>
        /// Reads forward from the current element to its end element, keeping the value of the last
        /// text node seen. With no text node in between it returns string.Empty, which the Parse
        /// calls in LoadApplicationSettings reject with a FormatException.
        /// </summary>
        private string GetValueForNode(System.Xml.XmlReader xmlReader)
        {
            string value = string.Empty;

            while (xmlReader.NodeType != System.Xml.XmlNodeType.EndElement)
            {
                xmlReader.Read();

                if (xmlReader.NodeType == System.Xml.XmlNodeType.Text)
                {
                    value = xmlReader.Value;
                }
            }

            // Steps off the element's end tag; left there, the loop in LoadApplicationSettings
            // would see an end element and stop after the first setting.
            xmlReader.Read();
            return value;
        }
        #endregion
    }
}
