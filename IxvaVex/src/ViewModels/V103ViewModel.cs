/*
 * Loads, edits and sends the parameter set of a motor-controller program through bindable
 * properties. The constructor reads the product code, then fills the fields in one of two ways:
 * from a parameter table keyed by that code when the node is virtual, or by reading controller
 * objects by index and subindex and converting them to user units. Several values are stored in
 * thousandths and scaled when read or set through their properties. LoadProgram converts the
 * fields back to native units and writes them one register at a time, picks an output mode, and
 * commits. SaveApplicationSettings and LoadApplicationSettings keep the user-facing values as flat
 * XML elements, and LoadApplicationSettings first resets two 0x2C10 entries on the device.
 */
#region

using System;
using System.Windows;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Xml;
using IxvaVex.Resources;
using IxvaVex.ViewModels.ViewHelpers;
using MCLIB_NET;
using MCManager.Models;

#endregion

namespace IxvaVex.ViewModels 
{
    /// <summary>
    /// A ProgramViewModel whose constructor does blocking network reads. Construct it only with a
    /// connected or virtual controller, because the first read of 0x1018:02 runs whichever kind of
    /// node it is.
    /// </summary>
    public class V103ViewModel : ProgramViewModel
    {
        #region Public Prop

        /// <summary>
        /// Image resources, one per output type. The constructor starts on the type-1 image, which
        /// matches IsType1Checked being set there.
        /// </summary>
        public const string OUTPUT_1_IMAGE_SOURCE = "/IxvaVex;component/Resources/Images/SpeedV100/V103/Outputs1.png";
        public const string OUTPUT_2_IMAGE_SOURCE = "/IxvaVex;component/Resources/Images/SpeedV100/V103/Outputs2.png";
        public const string OUTPUT_3_IMAGE_SOURCE = "/IxvaVex;component/Resources/Images/SpeedV100/V103/Outputs3.png";
        public const string OUTPUT_4_IMAGE_SOURCE = "/IxvaVex;component/Resources/Images/SpeedV100/V103/Outputs4.png";
        /// <summary>
        /// Owns the output-type choice and the per-type values that LoadProgram turns into the
        /// 0x2C00:01–05 writes. It is created from the same controller before anything else in the
        /// constructor.
        /// </summary>
        private OutputsViewModel _outputsViewModel; 
        #endregion
        
        #region Private Prop
        /// <summary>
        /// The product code read from 0x1018:02. Its decimal text is the key for every
        /// ParametersConverter lookup, and the value 14403 alone turns on the shunt handling.
        /// </summary>
        private uint ProductCodeValue = 0;
        private string _outputImageSource;
        private bool _isIN1HighActive = false;
        private bool _isIN2HighActive = false;
        private bool _isIN3HighActive = false;
        private bool _isIN4HighActive = false;
        /// <summary>
        /// Speed range for input 6, in rpm. LoadProgram sends both bounds through
        /// GetNativeVelocityFrom_rpm to 0x2C00:19 and 0x2C00:1A.
        /// </summary>
        private double _input6MaxValue = 0;
        private double _input6MinValue = 0;
        /// <summary>
        /// Three flags that pick the input-6 mode. The property setters keep at most one of them
        /// true, and LoadProgram maps them to 0, 1 or 2 in 0x2C00:18.
        /// </summary>
        private bool _isInput6_010V = false;
        private bool _isInput6_05V = false;
        private bool _isInput6_PWM = false;
        private uint _u32ContinuousTorque;
        private uint _u32ContinuousTorqueMaximum;
        /// <summary>
        /// Peak torque in mNm. LoadProgram converts it to native units for 0x2702:01.
        /// </summary>
        private double _dPeakTorque;
        private double _dPeakTorqueMaximum;
        private ushort _u16PeakTime;
        private double _dVelocityWindow;
        private ushort _u16VelocityWindowTime;
        private double _dVelocityThreshold;
        private ushort _u16VelocityThresholdTime;
        /// <summary>
        /// Current limit in mA. It is read through GetmACurrentFrom_native and written back through
        /// GetNativeCurrentFrom_mA.
        /// </summary>
        private double _dMaxCurrent;
        /// <summary>
        /// The voltage and temperature limits hold raw thousandths as the device uses them. For
        /// example, 8000 is shown as 8 by MinimumSWVoltage. _dSWVoltage is the one exception: it is
        /// kept in whole units.
        /// </summary>
        private double _dMinimumSWVoltage;
        private double _dMaximumSWVoltage;
        private double _dMinimumSWTemperature;
        private double _dMaximumSWTemperature;
        private double _dSWVoltage;
        /// <summary>
        /// PID gains kept as the raw unsigned register values. They are copied to 0x2501:01–03
        /// without conversion.
        /// </summary>
        private uint _u32ProportionalGain;
        private uint _u32IntegralGain;
        private uint _u32DerivativeGain;
        private double _dSpeed1;
        private double _dSpeed2;
        private double _dSpeed3;
        private double _dRateOfAcceleration;
        private double _dRateOfDeceleration;
        private double _dMaximumRateOfAcceleration;
        private double _dMaximumRateOfDeceleration;
        /// <summary>
        /// A pair of flags that the constructor and LoadApplicationSettings keep opposite to each
        /// other. Their setters do not enforce this on their own.
        /// </summary>
        private bool _bIsShuntDisabled;
        private bool _bIsShuntEnabled;
        private int _shuntBallastThreshold;
        private int _shuntHysteresis;
        /// <summary>
        /// True only for product code 14403. It decides whether the 0x2103 shunt entries are read
        /// here and written in LoadProgram.
        /// </summary>
        private bool _bIsSmi22;

        /// <summary>
        /// The shared motion-limit settings object. MinimumTorque and MaximumTorque change it in
        /// place and then write the whole MotionLimits category.
        /// </summary>
        private SettingsMotionLimits _motionLimits;
        private SettingsMotor _motor;

        #endregion
        #region Constructor
        /// <summary>
        /// Reads the product code first, because every parameter-table lookup below is keyed by it.
        /// The fields are then filled either from defaults (virtual node) or from device reads
        /// (real node). The defaults that apply to both cases are set last.
        /// </summary>
        public V103ViewModel(MCManager.Models.MotionController motionController) : base(motionController)
        {
            _outputsViewModel = new OutputsViewModel(motionController);

            // The product code is read over the network even for a virtual node, so the
            // constructor depends on this read succeeding.
            MCManager.Models.MCObject Register = _motionController.getObjectByIndex("0x1018", "0x02");
            Register = _motionController.readMCObjectFromNetwork(Register);
            ProductCodeValue = DataConverter.getNumericValueU32(Register.Value);
            // The singleton table that holds the per-product defaults and maximums. Each lookup
            // returns text that is parsed here, so a missing or non-numeric entry throws during
            // construction.
            ParametersConverter Instance = ParametersConverter.Instance;
            // Only the exact product code 14403 marks the device as having the shunt registers.
            // Any other code leaves them untouched in both reading and writing.
            if (ProductCodeValue == 14403)
            {
                _bIsSmi22 = true;
            }
            else
            {
                _bIsSmi22 = false;
            }

            // All four output types can be chosen, and type 1 starts selected. LoadProgram tests
            // the types in order 1 to 4 and acts on the first checked one.
            _outputsViewModel.IsType1Enabled = true;
            _outputsViewModel.IsType2Enabled = true;
            _outputsViewModel.IsType3Enabled = true;
            _outputsViewModel.IsType4Enabled = true;
            _outputsViewModel.IsType1Checked = true;
            _outputImageSource = OUTPUT_1_IMAGE_SOURCE;
            // Sets the inherited project-name field directly, so no change notification is raised
            // during construction.
            _projName = "V103";
            _isIN1HighActive = true;
            _isIN2HighActive = true;
            _isIN3HighActive = true;
            _isIN4HighActive = true;
            // A 4000 rpm ceiling for input 6 by default. It is converted as a velocity when
            // written to 0x2C00:19.
            _input6MaxValue = 4000;
            _input6MinValue = 0;
            // Goes through the property rather than the field so its setter also clears the 0–5 V
            // and PWM flags.
            IsInput6_010V = true;

            // Upper bounds come from the parameter table for both virtual and real nodes. Only the
            // current values differ between the two branches.
            _u32ContinuousTorqueMaximum = uint.Parse(Instance.getParametersById(ProductCodeValue.ToString(), "V103_ContinuousTorqueMaximum"));
            _dPeakTorqueMaximum = double.Parse(Instance.getParametersById(ProductCodeValue.ToString(), "V101_PeakTorqueMaximum"));
            _dMaximumSWVoltage = double.Parse(Instance.getParametersById(ProductCodeValue.ToString(), "MaximumOverVoltageWarningLevel"));

            // The shunt defaults to disabled before branching. A non-14403 device therefore keeps
            // enabled false and disabled true.
            _bIsShuntDisabled = true;
            _bIsShuntEnabled = false;

            // Read before the branch because the real-node path takes the continuous torque from
            // the motor's rated torque.
            _motor = _motionController.ConfigHelper.MotorSettings; 

            // A virtual node has no registers to read, so table values and fixed constants stand
            // in for every setting that would otherwise be read.
            if (_motionController.OnlineInfo.IsVirtualNode)
            {
                _u32ContinuousTorque = uint.Parse(Instance.getParametersById(ProductCodeValue.ToString(), "V103_ContinuousTorque"));
                _dPeakTorque = double.Parse(Instance.getParametersById(ProductCodeValue.ToString(), "V103_PeakTorque"));
                // Raw register values, used as they are: 2000 for the peak time, 10 for both
                // window and threshold, and 10 or 100 for their times.
                _u16PeakTime = 2000;
                _dVelocityWindow = 10;
                _u16VelocityWindowTime = 10;
                _dVelocityThreshold = 10;
                _u16VelocityThresholdTime = 100;
                _dMaxCurrent = double.Parse(Instance.getParametersById(ProductCodeValue.ToString(), "MaximumSystemCurrent"));
                // 8000 in thousandths, shown as 8 by MinimumSWVoltage.
                _dMinimumSWVoltage = 8000;
                // inital value we dont have UI for this parameter so we set the value
                _dSWVoltage = double.Parse(Instance.getParametersById(ProductCodeValue.ToString(), "OverVoltageWarningLevel"));
                // Temperatures in thousandths: -40000 and 110000 are shown as -40 and 110 by their
                // properties.
                _dMinimumSWTemperature = -40000;
                _dMaximumSWTemperature = 110000;
                _u32ProportionalGain = uint.Parse(Instance.getParametersById(ProductCodeValue.ToString(), "V100_ProportionalGain"));
                _u32IntegralGain = uint.Parse(Instance.getParametersById(ProductCodeValue.ToString(), "V100_IntegralGain"));
                _u32DerivativeGain = uint.Parse(Instance.getParametersById(ProductCodeValue.ToString(), "V100_DerativeGain"));

                if (_bIsSmi22)
                {
                    _bIsShuntDisabled = true;
                    _bIsShuntEnabled = false;
                    // Raw values written back unchanged: 78000 to 0x2103:04 and 5 to 0x2103:03.
                    _shuntBallastThreshold = 78000;
                    _shuntHysteresis = 5;
                }
            }
            else
            {
                // The motor's rated torque becomes the continuous-torque value. LoadProgram treats
                // it as mNm when converting it for 0x2702:03.
                _u32ContinuousTorque = _motor.MotorRatedTorque;

                // 0x2702:1
                Register = _motionController.getObjectByIndex("0x2702", "0x01");
                Register = _motionController.readMCObjectFromNetwork(Register);
                // The native reading is converted to mNm, rounded to whole units and returned as
                // text, then parsed back. This leaves _dPeakTorque holding a whole number.
                _dPeakTorque = double.Parse(GetmNmCurrentFrom_Native(DataConverter.getNumericValueU16(Register.Value)));

                // 0x2702:2
                Register = _motionController.getObjectByIndex("0x2702", "0x02");
                Register = _motionController.readMCObjectFromNetwork(Register);
                // Stored as read. LoadProgram writes the same number back to 0x2702:02.
                _u16PeakTime = DataConverter.getNumericValueU16(Register.Value);

                // 0x606D
                Register = _motionController.getObjectByIndex("0x606D", "0x00");
                Register = _motionController.readMCObjectFromNetwork(Register);
                // Native velocity converted to rpm and rounded to a whole number. The reverse
                // conversion happens when it is written back to 0x606D.
                _dVelocityWindow = double.Parse(GetrpmVelocityFrom_native(DataConverter.getNumericValueU16(Register.Value)));

                // 0x606E
                Register = _motionController.getObjectByIndex("0x606E", "0x00");
                Register = _motionController.readMCObjectFromNetwork(Register);
                // Kept as the raw 16-bit reading, with no unit conversion.
                _u16VelocityWindowTime = DataConverter.getNumericValueU16(Register.Value);

                // 0x606F
                Register = _motionController.getObjectByIndex("0x606F", "0x00");
                Register = _motionController.readMCObjectFromNetwork(Register);
                // Same native-to-rpm path as the velocity window, rounded to a whole rpm.
                _dVelocityThreshold = double.Parse(GetrpmVelocityFrom_native(DataConverter.getNumericValueU16(Register.Value)));

                // 0x6070
                Register = _motionController.getObjectByIndex("0x6070", "0x00");
                Register = _motionController.readMCObjectFromNetwork(Register);
                // Kept as the raw 16-bit reading, with no unit conversion.
                _u16VelocityThresholdTime = DataConverter.getNumericValueU16(Register.Value);

                // 0x6073
                Register = _motionController.getObjectByIndex("0x6073", "0x00");
                Register = _motionController.readMCObjectFromNetwork(Register);
                // The rated-current reading is converted to mA and rounded.
                // GetNativeCurrentFrom_mA reverses this when writing 0x6073.
                _dMaxCurrent = double.Parse(GetmACurrentFrom_native(DataConverter.getNumericValueU16(Register.Value)));

                // 0x2101:03
                Register = _motionController.getObjectByIndex("0x2101", "0x03");
                Register = _motionController.readMCObjectFromNetwork(Register);
                // Kept in raw thousandths. MinimumSWVoltage divides by 1000 for display.
                _dMinimumSWVoltage = DataConverter.getNumericValueU32(Register.Value); 

                // 0x2101:02
                Register = _motionController.getObjectByIndex("0x2101", "0x02");
                Register = _motionController.readMCObjectFromNetwork(Register);
                // Division of the unsigned reading into whole units, so a reading of 24500 becomes 24.5.
                // LoadProgram multiplies by 1000 again, which sends back 24500.
                SWVoltage=DataConverter.getNumericValueU32(Register.Value) / 1000.0;

                // 0x20C2:03
                Register = _motionController.getObjectByIndex("0x20C2", "0x03");
                Register = _motionController.readMCObjectFromNetwork(Register);
                // Read as a signed 32-bit value, so limits below zero stay negative. They are
                // stored in thousandths.
                _dMinimumSWTemperature = DataConverter.getNumericValue32(Register.Value);

                // 0x20C2:02
                Register = _motionController.getObjectByIndex("0x20C2", "0x02");
                Register = _motionController.readMCObjectFromNetwork(Register);
                // Signed like the minimum. For example, 110000 is shown as 110 by
                // MaximumSWTemperature.
                _dMaximumSWTemperature = DataConverter.getNumericValue32(Register.Value);

                // 0x2501:01
                Register = _motionController.getObjectByIndex("0x2501", "0x01");
                Register = _motionController.readMCObjectFromNetwork(Register);
                // The three gains are copied unchanged, read here and written in LoadProgram.
                _u32ProportionalGain = DataConverter.getNumericValueU32(Register.Value);

                // 0x2501:02
                Register = _motionController.getObjectByIndex("0x2501", "0x02");
                Register = _motionController.readMCObjectFromNetwork(Register);
                _u32IntegralGain = DataConverter.getNumericValueU32(Register.Value);

                // 0x2501:03
                Register = _motionController.getObjectByIndex("0x2501", "0x03");
                Register = _motionController.readMCObjectFromNetwork(Register);
                _u32DerivativeGain = DataConverter.getNumericValueU32(Register.Value);

                // The shunt entries are read only for product code 14403. Other devices keep the
                // disabled default and zero threshold and hysteresis.
                if (_bIsSmi22)
                {
                    Register = _motionController.getObjectByIndex("0x2103", "0x01");
                    Register = _motionController.readMCObjectFromNetwork(Register);
                    // Only a reading of exactly 1 counts as enabled. Any other byte value leaves
                    // the pair at disabled.
                    if (DataConverter.getNumericValueU8(Register.Value) == 1) { _bIsShuntDisabled = false; _bIsShuntEnabled = true; } else { _bIsShuntDisabled = true; _bIsShuntEnabled = false; }

                    Register = _motionController.getObjectByIndex("0x2103", "0x04");
                    Register = _motionController.readMCObjectFromNetwork(Register);
                    // Read as signed 32-bit into an int and written back unchanged as text.
                    _shuntBallastThreshold = DataConverter.getNumericValue32(Register.Value);

                    Register = _motionController.getObjectByIndex("0x2103", "0x03");
                    Register = _motionController.readMCObjectFromNetwork(Register);
                    // An 8-bit reading widened into the int hysteresis field.
                    _shuntHysteresis = DataConverter.getNumericValueU8(Register.Value);
                }
            }

            // Both node kinds start with these three speeds in rpm. LoadProgram converts them for
            // 0x2C00:15–17.
            _dSpeed1 = 1000;
            _dSpeed2 = 2000;
            _dSpeed3 = 3000;
            // 400 * 100 gives 40000 rpm/s for both rates. They are converted with
            // GetNativeAccelerationFrom_rpm_s when written to 0x6083 and 0x6084.
            _dRateOfAcceleration = 400 * 100;
            _dRateOfDeceleration = 400 * 100;
            // The acceleration and deceleration ceilings come from the parameter table. They are
            // not read from the device.
            _dMaximumRateOfAcceleration = double.Parse(Instance.getParametersById(ProductCodeValue.ToString(), "V103_MaximumRateOfAcceleration"));
            _dMaximumRateOfDeceleration = double.Parse(Instance.getParametersById(ProductCodeValue.ToString(), "V103_MaximumRateOfDeceleration"));

            // Taken last. MinimumTorque and MaximumTorque read and change this object in place.
            _motionLimits = _motionController.ConfigHelper.MotionLimitsSettings;
        }
        #endregion

        #region Public Property
        /// <summary>
        /// Replacing the instance notifies the view. LoadProgram and the settings methods use
        /// whichever instance is current at the time they run.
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
        /// Backed by the inherited _projName field. This is the first value written by
        /// SaveApplicationSettings.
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
        /// The four input polarity flags are only kept in memory and round-tripped through the
        /// settings XML. None of them is part of the register writes in LoadProgram.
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

        public bool IsIN2HighActive
        {
            get { return _isIN2HighActive; }
            set
            {
                _isIN2HighActive = value;
                OnPropertyChanged(() => IsIN2HighActive);
            }
        }

        public bool IsIN3HighActive
        {
            get { return _isIN3HighActive; }
            set
            {
                _isIN3HighActive = value;
                OnPropertyChanged(() => IsIN3HighActive);
            }
        }

        public bool IsIN4HighActive
        {
            get { return _isIN4HighActive; }
            set
            {
                _isIN4HighActive = value;
                OnPropertyChanged(() => IsIN4HighActive);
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
        /// Setting any of the three input-6 modes to true sets the other two to false through their
        /// setters, so each change notifies. Setting one to false leaves the others alone, which
        /// means all three can end up false; LoadProgram then sends 0.
        /// </summary>
        public bool IsInput6_010V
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
        /// Same exclusivity as IsInput6_010V. The nested setters stop recursing because they are
        /// assigned false, and false does not trigger the clearing branch.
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
        /// Upper bound filled from the parameter table in the constructor. LoadProgram does not
        /// write it.
        /// </summary>
        public uint ContinuousTorqueMaximum
        {
            get { return _u32ContinuousTorqueMaximum; }
            set
            {
                _u32ContinuousTorqueMaximum = value;
                OnPropertyChanged(() => ContinuousTorqueMaximum);
            }
        }

        /// <summary>
        /// Assumed to be in mNm. LoadProgram converts it to native units for 0x2702:03.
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

        public double PeakTorqueMaximum
        {
            get { return _dPeakTorqueMaximum; }
            set
            {
                _dPeakTorqueMaximum = value;
                OnPropertyChanged(() => PeakTorqueMaximum);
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

        /// <summary>
        /// Raw 16-bit value sent unchanged to 0x2702:02.
        /// </summary>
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
        /// In rpm, rounded to a whole number when read from the device.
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
        /// In mA. It is converted back to the rated scale and rounded before being written to
        /// 0x6073.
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
        /// Falls back to 25000 when there is no controller. Otherwise it reads the synchronised
        /// protection settings each time it is accessed.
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
        /// Protection settings hold thousandths, so the value is divided by 1000 to give the same
        /// units as MinimumSWVoltage. The fallback is 8.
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
        /// The field holds thousandths. The getter divides by 1000 and the setter multiplies by
        /// 1000, so 8000 is shown as 8 and entering 9 stores 9000.
        /// </summary>
        public double MinimumSWVoltage
        {
            get { return _dMinimumSWVoltage / 1000; }
            set
            {
                _dMinimumSWVoltage = value * 1000;
                OnPropertyChanged(() => MinimumSWVoltage);
            }
        }

        /// <summary>
        /// Same thousandths scaling as the minimum. A table value of, say, 30000 is shown as 30.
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
        /// Unlike the neighbouring limits, this stores whole units. LoadProgram multiplies by 1000
        /// when it writes 0x2101:02.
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
        /// Divided by 1000 from the protection settings. The fallback is -40 when there is no
        /// controller.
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
        /// Stored in thousandths. For example, entering -20 stores -20000, which LoadProgram writes
        /// to 0x20C2:03 as an integer.
        /// </summary>
        public double MinimumSWTemperature
        {
            get { return _dMinimumSWTemperature / 1000; }
            set { _dMinimumSWTemperature = value * 1000;

                OnPropertyChanged(()=>MinimumSWTemperature);
            }
        }

        /// <summary>
        /// Stored in thousandths. For example, 110000 is shown as 110 and written back to 0x20C2:02
        /// unscaled.
        /// </summary>
        public double MaximumSWTemperature
        {
            get { return _dMaximumSWTemperature / 1000; }
            set { _dMaximumSWTemperature = value * 1000;
                OnPropertyChanged(() => MaximumSWTemperature);
            }
        }

        /// <summary>
        /// Raw register gain with no scaling. LoadApplicationSettings parses it as an unsigned
        /// integer.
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
        /// Preset speeds in rpm, each written through the native velocity conversion.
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

        /// <summary>
        /// In rpm/s, converted to native units for 0x6083.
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

        /// <summary>
        /// Filled from the parameter table. It is neither saved nor written to the device in this
        /// class.
        /// </summary>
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
        /// The bounds are kept in drive units in the synchronised thresholds settings and converted
        /// to user velocity units on every read.
        /// </summary>
        public double VelocityWindowMinValue
        {
            get { return _motionController.UnitsConverter.GetVelocityUserValue(_motionController.ConfigHelperSync.ThresholdsSettings.VelocityWindowMinValue); }
        }

        public double VelocityWindowMaxValue
        {
            get { return _motionController.UnitsConverter.GetVelocityUserValue(_motionController.ConfigHelperSync.ThresholdsSettings.VelocityWindowMaxValue); }
        }

        /// <summary>
        /// Time bounds are passed through without any unit conversion.
        /// </summary>
        public ushort VelocityWindowTimeMinValue
        {
            get { return _motionController.ConfigHelperSync.ThresholdsSettings.VelocityWindowTimeMinValue; }
        }

        public ushort VelocityWindowTimeMaxValue
        {
            get { return _motionController.ConfigHelperSync.ThresholdsSettings.VelocityWindowTimeMaxValue; }
        }

        public double VelocityThresholdMinValue
        {
            get { return _motionController.UnitsConverter.GetVelocityUserValue(_motionController.ConfigHelperSync.ThresholdsSettings.VelocityThresholdMinValue); }
        }

        public double VelocityThresholdMaxValue
        {
            get { return _motionController.UnitsConverter.GetVelocityUserValue(_motionController.ConfigHelperSync.ThresholdsSettings.VelocityThresholdMaxValue); }
        }

        public ushort VelocityThresholdTimeMinValue
        {
            get { return _motionController.ConfigHelperSync.ThresholdsSettings.VelocityThresholdTimeMinValue; }
        }

        public ushort VelocityThresholdTimeMaxValue
        {
            get { return _motionController.ConfigHelperSync.ThresholdsSettings.VelocityThresholdTimeMaxValue; }
        }

        /// <summary>
        /// Set together with IsShuntEnabled by LoadApplicationSettings. Assigning only one of the
        /// two leaves the pair able to disagree.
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
        /// Raw threshold sent unchanged to 0x2103:04 when the device is 14403.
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
        /// Changing this after construction changes whether LoadProgram writes the three 0x2103
        /// entries, because LoadProgram checks this property.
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

        /// <summary>
        /// Reads the shared MotionLimits object in user units. The setter converts back to drive
        /// units and writes the whole MotionLimits category straight away, but raises no change
        /// notification.
        /// </summary>
        public double MinimumTorque
        {
            get
            {
                return _motionController.UnitsConverter.GetTorqueUserValue(_motionLimits.MinimumTorque);
            }
            set
            {
                _motionLimits.MinimumTorque = _motionController.UnitsConverter.GetTorqueDriveValue(value);
                CategoryHelper.WriteParametersOfCategory(Category.MotionLimits, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.MotionLimits, _motionController));
            }
        }

        /// <summary>
        /// Bounds come from the synchronised settings and are converted to user torque units on
        /// each read.
        /// </summary>
        public double MinimumTorqueMinValue
        {
            get { return _motionController.UnitsConverter.GetTorqueUserValue(_motionController.ConfigHelperSync.MotionLimitsSettings.MinimumTorqueMinValue); }
        }

        public double MinimumTorqueMaxValue
        {
            get { return _motionController.UnitsConverter.GetTorqueUserValue(_motionController.ConfigHelperSync.MotionLimitsSettings.MinimumTorqueMaxValue); }
        }

        /// <summary>
        /// Whether the current torque unit only takes whole numbers, as decided by the units
        /// converter.
        /// </summary>
        public bool IsIntegerTorque
        {
            get { return _motionController.UnitsConverter.IsIntegerTorque(); }
        }

        public string TorqueUnits
        {
            get { return UnitsConverter.GetTorqueUnits(_motionController); }
        }

        /// <summary>
        /// Same path as MinimumTorque: it converts to drive units, stores the value in the shared
        /// object, and writes the whole category immediately.
        /// </summary>
        public double MaximumTorque
        {
            get
            {
                return _motionController.UnitsConverter.GetTorqueUserValue(_motionLimits.MaximumTorque);
            }
            set
            {
                _motionLimits.MaximumTorque = _motionController.UnitsConverter.GetTorqueDriveValue(value);
                CategoryHelper.WriteParametersOfCategory(Category.MotionLimits, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.MotionLimits, _motionController));
            }
        }

        public double MaximumTorqueMinValue
        {
            get { return _motionController.UnitsConverter.GetTorqueUserValue(_motionController.ConfigHelperSync.MotionLimitsSettings.MaximumTorqueMinValue); }
        }

        public double MaximumTorqueMaxValue
        {
            get { return _motionController.UnitsConverter.GetTorqueUserValue(_motionController.ConfigHelperSync.MotionLimitsSettings.MaximumTorqueMaxValue); }
        }

        #endregion

        #region Public Methods
        
        // Guideline: The authors recommend user-specified units for these displays and all
        // human readable vales (communications protocol is always in fundamental units).
        // Torque is always reported in Newton*meter and scaled so that an integer can express
        // very small and large torque values.
        private string GetNativeTorqueFrom_mNm(double torque_mNm)
        {
            // Returns text because WriteRegister takes string values. This conversion does no
            // rounding, unlike the native-to-user helpers.
            return _motionController.UnitsConverter.torqueUserToNative(torque_mNm, "mNm").ToString();
        }

        // Guideline: The authors recommend user-specified units for these displays and all
        // human readable vales (communications protocol is always in fundamental units).
        private string GetNativeCurrentFrom_mNm(double torque_mNm)
        {
            // Runs the same torque conversion as GetNativeTorqueFrom_mNm. LoadProgram uses it for
            // the 0x2702:01 and 0x2702:03 torque entries.
            return _motionController.UnitsConverter.torqueUserToNative(torque_mNm, "mNm").ToString();
        }
        // Guideline: The authors recommend user-specified units for these displays and all
        // human readable vales (communications protocol is always in fundamental units).
        // Torque is always reported in Newton*meter and scaled so that an integer can express
        // very small and large torque values.
        private string GetmNmCurrentFrom_Native(double current_native)
        {
            // Rounded to whole mNm before turning into text. The constructor parses this text back
            // into a double.
            return Math.Round(_motionController.UnitsConverter.torqueNativeToUser(current_native, "mNm"), 0).ToString();
        }

        // us is microseconds (1/10^6 second).
        // Timebase is in Hz
        private string GetActiveCountsFrom_us(double time_us)
        {
            // Takes the timebase in Hz from the SyncValue of 0x2A1F:01. The count is microseconds
            // times 10^-6 times that rate: for example, 500 µs at 1000000 Hz gives 500 counts.
            uint SpeedHardwareTimebase = DataConverter.getNumericValueU32(_motionController.getObjectByIndex("0x2A1F", "0x01").SyncValue);
            return Math.Round((time_us * Math.Pow(10, -6) * SpeedHardwareTimebase), 0).ToString();
        }

        // Timebase is in Hz
        private string GetActiveCountsFrom_Hz(double time_Hz)
        {
            // Counts per period are the timebase from 0x2A0B:01 divided by the frequency, rounded.
            // For example, 1000000 / 20000 gives 50. A zero frequency does not throw here, because
            // the division is done in double arithmetic.
            return Math.Round(DataConverter.getNumericValueU32(_motionController.getObjectByIndex("0x2A0B", "0x01").SyncValue) / time_Hz, 0).ToString();
        }

        // Guideline: The authors recommend user-specified units for these displays and all
        // human readable vales (communications protocol is always in fundamental units).
        private string GetNativeVelocityFrom_rpm(double velocity_rpm)
        {
            // Converts from rpm with no rounding. It is used for every velocity register
            // LoadProgram writes, including the input-6 range.
            return _motionController.UnitsConverter.velocityUserToNative(velocity_rpm, "rpm").ToString();
        }

        // Guideline: The authors recommend user-specified units for these displays and all
        // human readable vales (communications protocol is always in fundamental units).
        private string GetrpmVelocityFrom_native(double velocity_native)
        {
            // Rounded to a whole rpm, so native readings that differ by less than half an rpm give
            // the same shown value.
            return Math.Round(_motionController.UnitsConverter.velocityNativeToUser(velocity_native, "rpm"), 0).ToString();
        }

        // Guideline: The authors recommend user-specified units for these displays and all
        // human readable vales (communications protocol is always in fundamental units).
        private string GetNativeAccelerationFrom_rpm_s(double acceleration_rpm_s)
        {
            // Converts rpm/s to native acceleration for 0x6083 and 0x6084, unrounded.
            return _motionController.UnitsConverter.accelerationUserToNative(acceleration_rpm_s, "rpm/s").ToString();
        }

        private string GetNativeCurrentFrom_mA(double current_mA)
        {
            // Converts mA to the rated-current scale and rounds to an integer. This is the reverse
            // of GetmACurrentFrom_native.
            return Math.Round(_motionController.UnitsConverter.currentValueToRated(current_mA), 0).ToString();
        }

        private string GetmACurrentFrom_native(double current_native)
        {
            // Converts a rated-current reading to mA and rounds it to a whole number.
            return Math.Round(_motionController.UnitsConverter.currentRatedToValue(current_native), 0).ToString();
        }

        private void WriteRegister(string index, string subindex, string value)
        {
            // Looks up the object, sets its text value, and sends it with a confirmed write. The
            // controller's own copy is updated only after the network write returns, so a failed
            // write throws before that step.
            MCManager.Models.MCObject Register = _motionController.getObjectByIndex(index, subindex);
            Register.Value = value;
            _motionController.writeMCObjectToNetworkConfirmed(Register);
            _motionController.setControllerNetworkValue(Register);
        }

        public override string GetProgramTitle()
        {
            // Title text taken from the localised resources.
            return ResourceTexts.V103;
        }
        /// <summary>
        /// Writes the whole program to the device in a fixed order: limits and protection entries,
        /// PID gains and ramps, the optional shunt entries, category re-reads, then the output-type
        /// entries, speeds and input 6. 0x2C10:03 is set before the commit and 0x2C10:01 after it.
        /// </summary>
        public override void LoadProgram()
        {
            // Status-bar polling is switched off so drive-information reads do not run during the
            // register sequence. It is switched back on at the end.
            Statusbar.Instance.CanPoolDriveInformation = false;

            // The base step runs outside the try block, so an exception from it is not turned into
            // the error dialog below.
            base.LoadProgram();

            if (_motionController != null)
            {
                try
                {
                    EStateMachineStatusManaged state = _motionController.getCurrentState();

                    // The state machine is asked to move to SwitchOn only when the drive is not
                    // faulted or reacting to a fault. In those two states the writes go ahead
                    // without a state change.
                    if (state != EStateMachineStatusManaged.FaultReactionActive && state != EStateMachineStatusManaged.Fault)
                    {
                        _motionController.setStateMachine(EStateMachineStatusManaged.SwitchOn);
                    }

                    // 0x2702:3
                    WriteRegister("0x2702", "0x03", GetNativeCurrentFrom_mNm(_u32ContinuousTorque));

                    // 0x2702:1
                    WriteRegister("0x2702", "0x01", GetNativeCurrentFrom_mNm(_dPeakTorque));

                    // 0x2702:2
                    WriteRegister("0x2702", "0x02",_u16PeakTime.ToString());

                    // 0x606D
                    WriteRegister("0x606D", "0x00", GetNativeVelocityFrom_rpm(_dVelocityWindow));

                    // 0x606E
                    WriteRegister("0x606E", "0x00", _u16VelocityWindowTime.ToString());

                    // 0x606F
                    WriteRegister("0x606F", "0x00", GetNativeVelocityFrom_rpm(_dVelocityThreshold));

                    // 0x6070
                    WriteRegister("0x6070", "0x00", _u16VelocityThresholdTime.ToString());
                    
                    // 0x6073
                    WriteRegister("0x6073", "0x00", GetNativeCurrentFrom_mA(_dMaxCurrent));

                    // 0x20C2:02
                    WriteRegister("0x20C2", "0x02", Convert.ToInt32(_dMaximumSWTemperature).ToString());

                    // 0x20C2:03
                    WriteRegister("0x20C2", "0x03", Convert.ToInt32(_dMinimumSWTemperature).ToString());

                    // 0x2101:02
                    WriteRegister("0x2101", "0x02", Convert.ToInt32(SWVoltage * 1000).ToString());

                    // 0x2101:03
                    WriteRegister("0x2101", "0x03", Convert.ToInt32(_dMinimumSWVoltage).ToString());

                    // 0x2501:01
                    WriteRegister("0x2501", "0x01", _u32ProportionalGain.ToString());

                    // 0x2501:02
                    WriteRegister("0x2501", "0x02", _u32IntegralGain.ToString());

                    // 0x2501:03
                    WriteRegister("0x2501", "0x03", _u32DerivativeGain.ToString());

                    // 0x6083
                    WriteRegister("0x6083", "0x00", GetNativeAccelerationFrom_rpm_s(_dRateOfAcceleration));

                    // 0x6084
                    WriteRegister("0x6084", "0x00", GetNativeAccelerationFrom_rpm_s(_dRateOfDeceleration));

                    // Only a 14403 device gets the three shunt writes. The enabled flag is written
                    // as 1 or 0.
                    if (IsSmi22)
                    {
                        // 0x2103:01 
                        WriteRegister("0x2103", "0x01", (_bIsShuntEnabled ? 1 : 0).ToString());

                        // 0x2103:04
                        WriteRegister("0x2103", "0x04", _shuntBallastThreshold.ToString());

                        // 0x2103:03
                        WriteRegister("0x2103", "0x03", _shuntHysteresis.ToString());
                    }
                              
                    // Refreshes the thresholds, generic objects and system protections categories
                    // from the device after the writes. The properties that read from
                    // ConfigHelperSync depend on these settings.
                    CategoryHelper.ReadParametersFromCategory(Category.MotionThresholds, _motionController);
                    CategoryHelper.ReadParametersFromCategory(Category.GenericMCObjects, _motionController);
                    CategoryHelper.ReadParametersFromCategory(Category.GenericMCObjects, _motionController);
                    CategoryHelper.ReadParametersFromCategory(Category.MotionThresholds, _motionController);
                    CategoryHelper.ReadParametersFromCategory(Category.SystemProtections, _motionController);
                    CategoryHelper.ReadParametersFromCategory(Category.SystemProtections, _motionController);
                    CategoryHelper.ReadParametersFromCategory(Category.SystemProtections, _motionController);

                    // Only the first checked output type, tested in order 1 to 4, is written. If
                    // none is checked, 0x2C00:01–05 are left as they are while the speeds and
                    // input-6 entries still follow.
                    if (_outputsViewModel.IsType1Checked)
                    {
                        // 0x2C00:01
                        WriteRegister("0x2C00", "0x01", "1");

                        // 0x2C00:02
                        WriteRegister("0x2C00", "0x02", GetActiveCountsFrom_us(_outputsViewModel.T1O1Pulse));

                        // 0x2C00:03
                        WriteRegister("0x2C00", "0x03", "0");

                        // 0x2C00:04
                        WriteRegister("0x2C00", "0x04", GetActiveCountsFrom_Hz(_outputsViewModel.T1O2PWMFreq));

                        // 0x2C00:05
                        WriteRegister("0x2C00", "0x05", GetNativeTorqueFrom_mNm(_outputsViewModel.T1O2S2Torque));
                    }
                    else if (_outputsViewModel.IsType2Checked)
                    {
                        // 0x2C00:01
                        WriteRegister("0x2C00", "0x01", "2");

                        // 0x2C00:02
                        WriteRegister("0x2C00", "0x02", GetActiveCountsFrom_Hz(_outputsViewModel.T2O1PWMFreq));

                        // 0x2C00:03
                        WriteRegister("0x2C00", "0x03", GetNativeVelocityFrom_rpm(_outputsViewModel.T2O1S1Velocity)); ;

                        // 0x2C00:04
                        WriteRegister("0x2C00", "0x04", GetActiveCountsFrom_Hz(_outputsViewModel.T2O2PWMFreq));

                        // 0x2C00:05
                        WriteRegister("0x2C00", "0x05", GetNativeTorqueFrom_mNm(_outputsViewModel.T2O2S2Torque));
                    }
                    else if (_outputsViewModel.IsType3Checked)
                    {
                        // 0x2C00:01
                        WriteRegister("0x2C00", "0x01", "3");

                        // 0x2C00:02
                        WriteRegister("0x2C00", "0x02", GetActiveCountsFrom_Hz(_outputsViewModel.T3O1Frequency));

                        // 0x2C00:03
                        WriteRegister("0x2C00", "0x03", GetNativeVelocityFrom_rpm(1000));

                        // 0x2C00:04
                        WriteRegister("0x2C00", "0x04", "0");

                        // 0x2C00:05
                        WriteRegister("0x2C00", "0x05", "0");
                    }
                    else if (_outputsViewModel.IsType4Checked)
                    {
                        // 0x2C00:01
                        WriteRegister("0x2C00", "0x01", "4");

                        // 0x2C00:02
                        WriteRegister("0x2C00", "0x02", GetActiveCountsFrom_Hz(_outputsViewModel.T4O1PWMFreq));

                        // 0x2C00:03
                        WriteRegister("0x2C00", "0x03", GetNativeVelocityFrom_rpm(_outputsViewModel.T4O1S1Velocity));

                        // 0x2C00:04
                        WriteRegister("0x2C00", "0x04", GetActiveCountsFrom_Hz(_outputsViewModel.T4O2PWMFreq));

                        // 0x2C00:05
                        WriteRegister("0x2C00", "0x05", GetNativeTorqueFrom_mNm(_outputsViewModel.T4O2S2Torque));
                    }

                    // 0x2C00:15
                    WriteRegister("0x2C00", "0x15", GetNativeVelocityFrom_rpm(_dSpeed1));

                    // 0x2C00:16
                    WriteRegister("0x2C00", "0x16", GetNativeVelocityFrom_rpm(_dSpeed2));

                    // 0x2C00:17
                    WriteRegister("0x2C00", "0x17", GetNativeVelocityFrom_rpm(_dSpeed3));

                    // 0x2C00:18
                    WriteRegister("0x2C00", "0x18",  _isInput6_010V ? "0": _isInput6_05V ? "1": _isInput6_PWM ? "2" : "0");

                    // 0x2C00:19
                    WriteRegister("0x2C00", "0x19", GetNativeVelocityFrom_rpm(_input6MaxValue));

                    // 0x2C00:1A
                    WriteRegister("0x2C00", "0x1A", GetNativeVelocityFrom_rpm(_input6MinValue));

                    // 0x2C10:03
                    WriteRegister("0x2C10", "0x03", "7");

                    // Commits after 0x2C10:03 and before 0x2C10:01. This is the same
                    // commit-between-writes order that LoadApplicationSettings uses when it resets
                    // both entries to 0.
                    _motionController.CommitParameters();

                    // 0x2C10:01
                    WriteRegister("0x2C10", "0x01", "7");
                }
                catch (Exception ex)
                {
                    // Every exception inside the try block is shown as a single formatted error.
                    // Any writes done before the failure stay on the device.
                    MCManagerClass.ShowError("Error loading program." + Environment.NewLine + ErrorManager.GetFormattedErrorMessage(ex.Message));
                }
            }

            // Runs whether or not the try block caught an exception, so polling resumes after a
            // reported failure.
            Statusbar.Instance.CanPoolDriveInformation = true;
        }

        /// <summary>
        /// Writes one flat element per value, using culture-dependent ToString text. Every name
        /// written here has a matching branch in LoadApplicationSettings.
        /// </summary>
        public override void SaveApplicationSettings(XmlWriter xmlWriter)
        {
            xmlWriter.WriteElementString("ProjectName", ProjectName);
            xmlWriter.WriteElementString("IsIN1HighActive", IsIN1HighActive.ToString());
            xmlWriter.WriteElementString("IsIN2HighActive", IsIN2HighActive.ToString());
            xmlWriter.WriteElementString("IsIN3HighActive", IsIN3HighActive.ToString());
            xmlWriter.WriteElementString("IsIN4HighActive", IsIN4HighActive.ToString());
            // The input-6 bounds are saved in rpm as held in memory, not as native values.
            xmlWriter.WriteElementString("Input6MaxValue", Input6MaxValue.ToString());
            xmlWriter.WriteElementString("Input6MinValue", Input6MinValue.ToString());
            xmlWriter.WriteElementString("IsInput6_010V", IsInput6_010V.ToString());
            xmlWriter.WriteElementString("IsInput6_05V", IsInput6_05V.ToString());
            xmlWriter.WriteElementString("IsInput6_PWM", IsInput6_PWM.ToString());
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
            // Saved through the properties, so the voltage and temperature limits appear in whole
            // units. For example, a field of 8000 is saved as 8 and restored to 8000 by the
            // setter.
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
            xmlWriter.WriteElementString("RateOfAcceleration", RateOfAcceleration.ToString());
            xmlWriter.WriteElementString("RateOfDeceleration", RateOfDeceleration.ToString());
            xmlWriter.WriteElementString("OutputT2O1S1Velocity", _outputsViewModel.T2O1S1Velocity.ToString());
            xmlWriter.WriteElementString("OutputT3O1Frequency", _outputsViewModel.T3O1Frequency.ToString());
            xmlWriter.WriteElementString("OutputT4O1PWMFreq", _outputsViewModel.T4O1PWMFreq.ToString());
            xmlWriter.WriteElementString("OutputT4O1S1Velocity", _outputsViewModel.T4O1S1Velocity.ToString());
            xmlWriter.WriteElementString("OutputT4O2PWMFreq", _outputsViewModel.T4O2PWMFreq.ToString());
            xmlWriter.WriteElementString("OutputT4O2S2Torque", _outputsViewModel.T4O2S2Torque.ToString());
            // Continuous torque is saved as an unsigned integer and restored with uint.Parse.
            xmlWriter.WriteElementString("ContinuousTorque", ContinuousTorque.ToString());
            xmlWriter.WriteElementString("PeakTorque", PeakTorque.ToString());
            xmlWriter.WriteElementString("PeakTime", PeakTime.ToString());
            xmlWriter.WriteElementString("SWVoltage", SWVoltage.ToString());
            // Only the enabled flag is saved. LoadApplicationSettings derives the disabled flag
            // from it.
            xmlWriter.WriteElementString("ShuntEnabled", _bIsShuntEnabled.ToString());
            xmlWriter.WriteElementString("ShuntBallastThreshold", _shuntBallastThreshold.ToString());
            xmlWriter.WriteElementString("ShuntHysteresis", _shuntHysteresis.ToString());
        }

        /// <summary>
        /// Resets 0x2C10:03 and 0x2C10:01 to 0 and commits before reading anything. It then assigns
        /// values through the properties as each element arrives, and writes nothing further to the
        /// device.
        /// </summary>
        public override void LoadApplicationSettings(XmlReader xmlReader)
        {
            // 0x2C10:03
            WriteRegister("0x2C10", "0x03", "0");
            // 0x2C10:01
            WriteRegister("0x2C10", "0x01", "0");
            // The commit comes after both resets, in the reverse order of LoadProgram, which
            // commits between its two writes of 7.
            _motionController.CommitParameters();

            // Reading stops as soon as the reader stands on an end tag. GetValueForNode moves past
            // each handled element's end tag, so only the enclosing end tag or an unmatched
            // element's own end tag ends the loop.
            while (xmlReader.NodeType != XmlNodeType.EndElement)
            {
                xmlReader.Read();
                // Matching is by exact, case-sensitive element name. A value that fails to parse
                // throws out of this method.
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
                    // The three input-6 flags are applied in file order, and each true value
                    // clears the other two. A saved set of True, False, False therefore restores
                    // 0–10 V.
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
                    // Sets the output-type flags directly on the outputs view model. Any rule that
                    // keeps them exclusive is that class's concern.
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
                    // Read in whole volts and multiplied by 1000 by the setter. For example, "8"
                    // becomes 8000.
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
                else if (xmlReader.Name == "RateOfAcceleration")
                {
                    RateOfAcceleration = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "RateOfDeceleration")
                {
                    RateOfDeceleration = Double.Parse(GetValueForNode(xmlReader));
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
                    ContinuousTorque = uint.Parse(GetValueForNode(xmlReader));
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
                    // SWVoltage is stored in whole units, so the saved text is restored as is.
                    SWVoltage = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "ShuntEnabled")
                {
                    // The threshold and hysteresis fields below are set directly, so no change
                    // notification is raised for them.
                    IsShuntEnabled = Boolean.Parse(GetValueForNode(xmlReader));
                    // Keeps the disabled flag the opposite of the enabled flag just parsed, and
                    // notifies both.
                    IsShuntDisabled = !IsShuntEnabled;
                }
                else if (xmlReader.Name == "ShuntBallastThreshold")
                {
                    // Assigned to the field, not the property, so no change notification is raised
                    // for the threshold.
                    _shuntBallastThreshold = Int32.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "ShuntHysteresis")
                {
                    _shuntHysteresis = Int32.Parse(GetValueForNode(xmlReader));
                }
            }
        }

        /// <summary>
        /// Reads forward to the next end tag and returns the last text node seen on the way. If no
        /// text node appears before the end tag, it returns an empty string.
        /// </summary>
        private string GetValueForNode(XmlReader xmlReader)
        {
            string returnMessage = string.Empty;
            // The loop exits on the first end tag. This is the value element's own closing tag
            // when the element holds only text.
            while (xmlReader.NodeType != XmlNodeType.EndElement)
            {
                xmlReader.Read();
                if (xmlReader.NodeType == XmlNodeType.Text)
                {
                    returnMessage = xmlReader.Value;
                }
            }
            // Moves one node past the end tag so the caller's loop does not mistake it for the end
            // of the whole settings block.
            xmlReader.Read();
            return returnMessage;
        }
        #endregion  
    }
}
