/*
 * Backs the settings screen of a drive program whose project name starts as V101. The constructor
 * reads the product code from the drive, then fills every setting either from ParametersConverter
 * defaults and fixed numbers (virtual node) or from the drive's objects over the network,
 * converted to display units such as rpm, mNm and mA. The bound properties raise change
 * notifications, keep the three command-source choices of inputs 5 and 6 mutually exclusive, and
 * scale voltage and temperature limits by 1000 between stored and shown values. LoadProgram pushes
 * the settings to the drive through WriteRegister in a fixed order, then loads the program,
 * commits and selects it. SaveApplicationSettings and LoadApplicationSettings carry the same
 * values through XML elements whose names must match between the two.
 */
using MCLIB_NET;
using MCManager.Models;
using IxvaVex.Resources;
using System;
using System.ComponentModel;
using System.Windows;
using IxvaVex.ViewModels.ViewHelpers;
using System.Xml;

namespace IxvaVex.ViewModels
{
    /// <summary>
    /// Derives from ProgramViewModel, which supplies _motionController, _projName,
    /// OnPropertyChanged and the base LoadProgram used below. The overrides at the end are the
    /// entry points the program framework calls.
    /// </summary>
    public class V101ViewModel : ProgramViewModel
    {
        /// <summary>
        /// Resource paths of the four output-type pictures; the constructor starts
        /// OutputImageSource on the first one, which matches output type 1 being checked at start.
        /// </summary>
        public const string OUTPUT_1_IMAGE_SOURCE = "/IxvaVex;component/Resources/Images/SpeedV100/V101/Outputs1.png";
        public const string OUTPUT_2_IMAGE_SOURCE = "/IxvaVex;component/Resources/Images/SpeedV100/V101/Outputs2.png";
        public const string OUTPUT_3_IMAGE_SOURCE = "/IxvaVex;component/Resources/Images/SpeedV100/V101/Outputs3.png";
        public const string OUTPUT_4_IMAGE_SOURCE = "/IxvaVex;component/Resources/Images/SpeedV100/V101/Outputs4.png";

        /// <summary>
        /// Holds the output type choice and its per-type values. LoadProgram reads the checked type
        /// from it to decide what to write to 0x2C00:01 to :05, and the XML methods save and
        /// restore its fields directly.
        /// </summary>
        private OutputsViewModel _outputsViewModel;
        /// <summary>
        /// Read once from object 0x1018:02 in the constructor. Its decimal string is the key for
        /// every ParametersConverter lookup, and the value 0x3843 sets _bIsSmi22.
        /// </summary>
        uint ProductCodeValue;
        private string _outputImageSource;
        /// <summary>
        /// Input polarity flags. GetPolarityDriverValue clears bits 0 to 3 of the polarity word for
        /// each one that is false.
        /// </summary>
        private bool _isIN1HighActive;
        private bool _isIN2HighActive;
        private bool _isIN3HighActive;
        private bool _isIN4HighActive;
        private double _holdingTorque;
        private double _holdingTorqueMaximum;
        /// <summary>
        /// Ranges for inputs 5 and 6, written by LoadProgram to 0x2C00:16 to :1A. Input 5 goes
        /// through the rpm/s acceleration conversion and input 6 through the rpm velocity
        /// conversion.
        /// </summary>
        private double _input5MaxValue;
        private double _input5MinValue;
        private double _input6MaxValue;
        private double _input6MinValue;
        /// <summary>
        /// At most one flag of each triple is meant to be true. The property setters clear the
        /// siblings of a flag set true, and LoadProgram maps the true flag to a command-source
        /// code.
        /// </summary>
        private bool _isInput5_010V;
        private bool _isInput5_05V;
        private bool _isInput5_PWM;
        private bool _isInput6_010V;
        private bool _isInput6_05V;
        private bool _isInput6_PWM;
        private uint _u32ContinuousTorque;
        private uint _u32ContinuousTorqueMaximum;
        private double _dPeakTorque;
        private double _dPeakTorqueMaximum;
        private ushort _u16PeakTime;
        /// <summary>
        /// Velocity window and threshold are kept in whole rpm. Their times are raw 16-bit numbers
        /// that go to the drive unchanged.
        /// </summary>
        private double _dVelocityWindow;
        private ushort _u16VelocityWindowTime;
        private double _dVelocityThreshold;
        private ushort _u16VelocityThresholdTime;
        /// <summary>
        /// Kept in mA. It comes from the drive through GetmACurrentFrom_native and goes back
        /// through GetNativeCurrentFrom_mA, both of which round.
        /// </summary>
        private double _dMaxCurrent;
        /// <summary>
        /// Voltage and temperature limits are stored in thousandths of the unit the properties
        /// show. MinimumSWVoltage returns _dMinimumSWVoltage / 1000, so the virtual default 8000
        /// appears as 8, and -40000 appears as -40 for temperature.
        /// </summary>
        private double _dMinimumSWVoltage;
        private double _dMaximumSWVoltage;
        private double _dMinimumSWTemperature;
        private double _dMaximumSWTemperature;
        /// <summary>
        /// Not scaled by its property. On a real drive the constructor divides the raw value by
        /// 1000, and LoadProgram multiplies by 1000 again before writing it.
        /// </summary>
        private double _dSWVoltage;
        private uint _u32ProportionalGain;
        private uint _u32IntegralGain;
        private uint _u32DerivativeGain;
        /// <summary>
        /// The shunt flags form a complementary pair for binding. The constructor and
        /// LoadApplicationSettings set them opposite each other; the individual setters do not
        /// enforce this.
        /// </summary>
        private bool _bIsShuntDisabled;
        private bool _bIsShuntEnabled;
        /// <summary>
        /// Shunt values are only read from or written to the drive when _bIsSmi22 is true.
        /// Otherwise they stay 0 unless loaded from XML.
        /// </summary>
        private int _shuntBallastThreshold;
        private int _shuntHysteresis;
        private bool _bIsSmi22;

        /// <summary>
        /// Settings objects taken from ConfigHelper. MinimumTorque and MaximumTorque write straight
        /// into _motionLimits, and _motor supplies the rated torque on a real drive.
        /// </summary>
        private SettingsMotionLimits _motionLimits;
        private SettingsMotor _motor;

        /// <summary>
        /// Each network read here returns its result before the next line uses it, so construction
        /// waits on one read per object on a real drive. Shared defaults are set first. The virtual
        /// or real branch then fills the rest, and _motionLimits is taken last.
        /// </summary>
        public V101ViewModel(MotionController motionController) : base(motionController)
        {
            _outputsViewModel = new OutputsViewModel(motionController);
            // The product code is read from the network for a virtual node as well, before the
            // branch below. The ParametersConverter lookups need it in both cases.
            MCObject productCodeObjectMC = _motionController.getObjectByIndex("0x1018", "0x02");
            productCodeObjectMC = _motionController.readMCObjectFromNetwork(productCodeObjectMC);

            ProductCodeValue = DataConverter.getNumericValueU32(productCodeObjectMC.Value);

            ParametersConverter parametersConverter = ParametersConverter.Instance;

            // Only this exact product code turns on the 0x2103 shunt handling, both here and
            // through IsSmi22 in LoadProgram.
            if (ProductCodeValue == 0x3843u)
            {
                _bIsSmi22 = true;
            }
            else
            {
                _bIsSmi22 = false;
            }

            // All four output types are offered and type 1 starts checked, matching the first
            // output image.
            _outputsViewModel.IsType1Enabled = true;
            _outputsViewModel.IsType2Enabled = true;
            _outputsViewModel.IsType3Enabled = true;
            _outputsViewModel.IsType4Enabled = true;
            _outputsViewModel.IsType1Checked = true;
            _outputImageSource = OUTPUT_1_IMAGE_SOURCE;
            _projName = "V101";
            // All four inputs start high-active, so GetPolarityDriverValue returns 65535 until one
            // of them changes.
            _isIN1HighActive = true;
            _isIN2HighActive = true;
            _isIN3HighActive = true;
            _isIN4HighActive = true;
            // Limits and defaults come from ParametersConverter by product code string and
            // parameter name. double.Parse and uint.Parse throw if a returned string is not a
            // number in the current culture.
            _holdingTorqueMaximum = double.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "V101_HoldingTorqueMaximum"));
            // Holding torque starts at 150 in mNm, the unit LoadProgram converts it from.
            _holdingTorque = 150;
            _input5MaxValue = 100;
            _input5MinValue = 40000;
            _input6MaxValue = 4000;
            _input6MinValue = 0;
            // Set through the property so the setter also clears the 0-5 V and PWM choices and
            // raises notifications for all three.
            IsInput5_010V = true;
            IsInput6_010V = true;
            // Upper limits for the continuous and peak torque editors and the over-voltage maximum
            // are per product, for virtual and real drives alike.
            _u32ContinuousTorqueMaximum = uint.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "V101_ContinuousTorqueMaximum"));
            _dPeakTorqueMaximum = double.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "V101_PeakTorqueMaximum"));
            _dMaximumSWVoltage = double.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "MaximumOverVoltageWarningLevel"));
            _bIsShuntDisabled = true;
            _bIsShuntEnabled = false;

            // Taken before the branch because the real-drive path uses the motor's rated torque as
            // the continuous torque.
            _motor = _motionController.ConfigHelper.MotorSettings;

            // A virtual node has no device to read, so this branch uses ParametersConverter
            // entries and fixed numbers. The else branch reads each object over the network and
            // converts it to display units.
            if (_motionController.OnlineInfo.IsVirtualNode)
            {
                _u32ContinuousTorque = uint.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "V101_ContinuousTorque"));
                _dPeakTorque = double.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "V101_PeakTorque"));
                // The fixed virtual defaults follow the same storage as the real branch:
                // velocities in rpm, raw times, and voltage and temperature limits in thousandths.
                _u16PeakTime = 2000;
                _dVelocityWindow = 10;
                _u16VelocityWindowTime = 10;
                _dVelocityThreshold = 10;
                _u16VelocityThresholdTime = 100;
                // Max current, the voltage warning level and the three gains also come from
                // ParametersConverter, keyed by the same product code string as the limits above.
                _dMaxCurrent = double.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "MaximumSystemCurrent"));
                _dMinimumSWVoltage = 8000;
                _dSWVoltage = double.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "OverVoltageWarningLevel"));
                _dMinimumSWTemperature = -40000;
                _dMaximumSWTemperature = 110000;
                _u32ProportionalGain = uint.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "V100_ProportionalGain"));
                _u32IntegralGain = uint.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "V100_IntegralGain"));
                _u32DerivativeGain = uint.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "V100_DerativeGain"));

                // For product code 0x3843, a virtual node starts with the shunt disabled and with
                // fixed threshold and hysteresis values.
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
                // On a real drive the continuous torque comes from the motor settings, not from a
                // register read.
                _u32ContinuousTorque = _motor.MotorRatedTorque;

                // Each read follows one pattern. Look up the object by index and sub-index,
                // replace the variable with the result of readMCObjectFromNetwork, then decode
                // Value with the width and signedness the field needs.
                MCObject peakTorqueObjectMC = _motionController.getObjectByIndex("0x2702", "0x01");
                peakTorqueObjectMC = _motionController.readMCObjectFromNetwork(peakTorqueObjectMC);
                // The native value is converted to mNm and rounded to a whole number as a string,
                // then parsed back to double, so the stored value never has a fraction.
                _dPeakTorque = double.Parse(GetmNmCurrentFrom_Native(DataConverter.getNumericValueU16(peakTorqueObjectMC.Value)));

                // Peak time is kept as the raw unsigned 16-bit value and is written back unchanged
                // by LoadProgram.
                MCObject peakTimeObjectMC = _motionController.getObjectByIndex("0x2702", "0x02");
                peakTimeObjectMC = _motionController.readMCObjectFromNetwork(peakTimeObjectMC);
                _u16PeakTime = DataConverter.getNumericValueU16(peakTimeObjectMC.Value);

                MCObject velocityWindowObjectMC = _motionController.getObjectByIndex("0x606D", "0x00");
                velocityWindowObjectMC = _motionController.readMCObjectFromNetwork(velocityWindowObjectMC);
                // Velocities go through GetrpmVelocityFrom_native. A native value that converts to
                // 12.5 rpm is stored as 12, because Math.Round rounds halves to even.
                _dVelocityWindow = double.Parse(GetrpmVelocityFrom_native(DataConverter.getNumericValueU16(velocityWindowObjectMC.Value)));

                MCObject velocityWindowTimeObjectMC = _motionController.getObjectByIndex("0x606E", "0x00");
                velocityWindowTimeObjectMC = _motionController.readMCObjectFromNetwork(velocityWindowTimeObjectMC);
                _u16VelocityWindowTime = DataConverter.getNumericValueU16(velocityWindowTimeObjectMC.Value);

                MCObject velocityThresholdObjectMC = _motionController.getObjectByIndex("0x606F", "0x00");
                velocityThresholdObjectMC = _motionController.readMCObjectFromNetwork(velocityThresholdObjectMC);
                _dVelocityThreshold = double.Parse(GetrpmVelocityFrom_native(DataConverter.getNumericValueU16(velocityThresholdObjectMC.Value)));

                MCObject velocityThresholdTimeObjectMC = _motionController.getObjectByIndex("0x6070", "0x00");
                velocityThresholdTimeObjectMC = _motionController.readMCObjectFromNetwork(velocityThresholdTimeObjectMC);
                _u16VelocityThresholdTime = DataConverter.getNumericValueU16(velocityThresholdTimeObjectMC.Value);

                MCObject maxCurrentObjectMC = _motionController.getObjectByIndex("0x6073", "0x00");
                maxCurrentObjectMC = _motionController.readMCObjectFromNetwork(maxCurrentObjectMC);
                // Converted from the drive value with currentRatedToValue and rounded to whole mA.
                _dMaxCurrent = double.Parse(GetmACurrentFrom_native(DataConverter.getNumericValueU16(maxCurrentObjectMC.Value)));

                MCObject minimumSWVoltageObjectMC = _motionController.getObjectByIndex("0x2101", "0x03");
                minimumSWVoltageObjectMC = _motionController.readMCObjectFromNetwork(minimumSWVoltageObjectMC);
                // Stored raw, in thousandths, because the MinimumSWVoltage property divides by
                // 1000.
                _dMinimumSWVoltage = DataConverter.getNumericValueU32(minimumSWVoltageObjectMC.Value);

                MCObject SWVoltageObjectMC = _motionController.getObjectByIndex("0x2101", "0x02");
                SWVoltageObjectMC = _motionController.readMCObjectFromNetwork(SWVoltageObjectMC);
                // Assigned through the property, which raises a notification. The raw value is
                // divided by 1000 here, so 48000 becomes 48, and LoadProgram turns it back into
                // 48000.
                SWVoltage = DataConverter.getNumericValueU32(SWVoltageObjectMC.Value) / 1000d;

                MCObject minimumSWTemperatureObjectMC = _motionController.getObjectByIndex("0x20C2", "0x03");
                minimumSWTemperatureObjectMC = _motionController.readMCObjectFromNetwork(minimumSWTemperatureObjectMC);
                // Temperatures are decoded as signed 32-bit values, unlike the unsigned voltage
                // reads, so limits below zero keep their sign.
                _dMinimumSWTemperature = DataConverter.getNumericValue32(minimumSWTemperatureObjectMC.Value);

                MCObject maximumSWTemperatureObjectMC = _motionController.getObjectByIndex("0x20C2", "0x02");
                maximumSWTemperatureObjectMC = _motionController.readMCObjectFromNetwork(maximumSWTemperatureObjectMC);
                _dMaximumSWTemperature = DataConverter.getNumericValue32(maximumSWTemperatureObjectMC.Value);

                // Gains are kept as raw unsigned 32-bit values with no unit conversion, and
                // LoadProgram writes them back the same way.
                MCObject proportionalGainObjectMC = _motionController.getObjectByIndex("0x2501", "0x01");
                proportionalGainObjectMC = _motionController.readMCObjectFromNetwork(proportionalGainObjectMC);
                _u32ProportionalGain = DataConverter.getNumericValueU32(proportionalGainObjectMC.Value);

                MCObject integralGainObjectMC = _motionController.getObjectByIndex("0x2501", "0x02");
                integralGainObjectMC = _motionController.readMCObjectFromNetwork(integralGainObjectMC);
                _u32IntegralGain = DataConverter.getNumericValueU32(integralGainObjectMC.Value);

                MCObject derivativeGainObjectMC = _motionController.getObjectByIndex("0x2501", "0x03");
                derivativeGainObjectMC = _motionController.readMCObjectFromNetwork(derivativeGainObjectMC);
                _u32DerivativeGain = DataConverter.getNumericValueU32(derivativeGainObjectMC.Value);

                // Shunt registers are only read for product code 0x3843. For other products the
                // shunt flags keep the disabled defaults set before the branch.
                if (_bIsSmi22)
                {
                    MCObject shuntEnableObjectMC = _motionController.getObjectByIndex("0x2103", "0x01");
                    shuntEnableObjectMC = _motionController.readMCObjectFromNetwork(shuntEnableObjectMC);

                    // Only a stored value of exactly 1 counts as enabled. Any other byte leaves
                    // the shunt disabled.
                    if (DataConverter.getNumericValueU8(shuntEnableObjectMC.Value) == 1)
                    {
                        _bIsShuntDisabled = false;
                        _bIsShuntEnabled = true;
                    }
                    else
                    {
                        _bIsShuntDisabled = true;
                        _bIsShuntEnabled = false;
                    }

                    // The threshold is decoded as a signed 32-bit value and the hysteresis as an
                    // unsigned byte widened into an int field.
                    MCObject shuntBallastThresholdObjectMC = _motionController.getObjectByIndex("0x2103", "0x04");
                    shuntBallastThresholdObjectMC = _motionController.readMCObjectFromNetwork(shuntBallastThresholdObjectMC);
                    _shuntBallastThreshold = DataConverter.getNumericValue32(shuntBallastThresholdObjectMC.Value);

                    MCObject shuntHysteresisObjectMC = _motionController.getObjectByIndex("0x2103", "0x03");
                    shuntHysteresisObjectMC = _motionController.readMCObjectFromNetwork(shuntHysteresisObjectMC);
                    _shuntHysteresis = DataConverter.getNumericValueU8(shuntHysteresisObjectMC.Value);
                }
            }

            // The torque limit setters change this object before writing the Motion category.
            _motionLimits = _motionController.ConfigHelper.MotionLimitsSettings;
        }

        /// <summary>
        /// Replacing the instance also changes what LoadProgram and the XML methods use, since they
        /// read the _outputsViewModel field directly.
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
        /// Starts on OUTPUT_1_IMAGE_SOURCE. The setter raises a notification so a bound image
        /// follows a change.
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
        /// Reads and writes _projName from the base class. The constructor sets it to V101, and it
        /// is the first element saved to XML.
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

        /// <summary>
        /// The IN1-IN4 flags only change view state. They reach the drive when LoadProgram writes
        /// the polarity word built by GetPolarityDriverValue.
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
        /// Upper bound for the holding torque editor, read per product code in the constructor.
        /// HoldingTorque itself is not clamped to it in this class.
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
        /// Treated as mNm. LoadProgram converts it with GetNativeTorqueFrom_mNm and writes it to
        /// 0x2C00:14.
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
        /// Converted with the rpm/s acceleration conversion when LoadProgram writes it to
        /// 0x2C00:16.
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
        /// Converted as an rpm velocity when LoadProgram writes it to 0x2C00:19.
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
        /// The three input 5 source flags act as a radio group. Setting one true clears the other
        /// two through their setters, and each of those raises its own notification. The clearing
        /// stops there, because the siblings are set false and skip their own clearing block.
        /// Setting a flag false touches nothing else, so all three can end up false, and
        /// LoadProgram then writes source code 0.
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

                // The notification is raised before the siblings are cleared, so a listener can
                // briefly see two flags true.
                if (_isInput5_010V)
                {
                    IsInput5_05V = false;
                    IsInput5_PWM = false;
                }
            }
        }

        /// <summary>
        /// Same radio behaviour as IsInput5_010V; the order in which the two siblings are cleared
        /// does not affect the result.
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
        /// Input 6 repeats the input 5 radio group on its own three fields.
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
        /// Upper bound for the continuous torque editor, read per product code in the constructor.
        /// </summary>
        public uint ContinuousTorqueMaximum
        {
            get
            {
                return _u32ContinuousTorqueMaximum;
            }

            set
            {
                _u32ContinuousTorqueMaximum = value;
                OnPropertyChanged(() => ContinuousTorqueMaximum);
            }
        }

        /// <summary>
        /// An integer in mNm. On a real drive it starts as the motor's rated torque, and
        /// LoadProgram converts it for 0x2702:03.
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
            get
            {
                return _dPeakTorqueMaximum;
            }

            set
            {
                _dPeakTorqueMaximum = value;
                OnPropertyChanged(() => PeakTorqueMaximum);
            }
        }

        /// <summary>
        /// Whole mNm on a real drive. LoadProgram converts it back to native with the mNm torque
        /// conversion for 0x2702:01.
        /// </summary>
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

        /// <summary>
        /// Raw value written to the drive unchanged as a decimal string.
        /// </summary>
        public ushort VelocityWindowTime
        {
            get
            {
                return this._u16VelocityWindowTime;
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
        /// Falls back to 25000 when there is no controller. Otherwise it returns the protection
        /// setting unscaled, unlike the voltage and temperature limits below.
        /// </summary>
        public double MaximumHWPeakCurrent
        {
            get
            {
                if (_motionController == null) return 25000;

                return _motionController.ConfigHelperSync.SystemProtectionSettings.MaximumHWPeakCurrent;
            }
        }

        /// <summary>
        /// Hardware minimum converted from thousandths: a setting of 8000 gives 8, the same as the
        /// fallback when there is no controller.
        /// </summary>
        public double MinimumHWVoltage
        {
            get
            {
                if (_motionController == null) return 8;

                return _motionController.ConfigHelperSync.SystemProtectionSettings.MinimumHWVoltage / 1000d;
            }
        }

        /// <summary>
        /// Getter and setter scale by 1000. Binding 9.5 stores 9500, and LoadProgram writes 9500 to
        /// 0x2101:03 after Convert.ToInt32.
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

        /// <summary>
        /// Starts at the product's MaximumOverVoltageWarningLevel, stored raw and shown divided by
        /// 1000 like the minimum.
        /// </summary>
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
        /// Notified by string name. On a real drive the value is in whole units and is multiplied
        /// by 1000 before writing to 0x2101:02, so 48.25 becomes 48250.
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
        /// Falls back to -40 without a controller. Otherwise it divides the hardware setting by
        /// 1000.
        /// </summary>
        public double MinimumHWTemperature
        {
            get
            {
                if (_motionController == null) return -40;

                return _motionController.ConfigHelperSync.SystemProtectionSettings.MinimumHWTemperature / 1000d;
            }
        }

        /// <summary>
        /// Scaled by 1000 like the voltage limits. The virtual default -40000 reads as -40, and
        /// setting -20 stores -20000 for 0x20C2:03.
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
        /// Same scaling as the minimum. Setting 105 stores 105000, which LoadProgram writes to
        /// 0x20C2:02.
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
        /// Gains go to 0x2501 unchanged as decimal strings.
        /// </summary>
        public UInt32 ProportionalGain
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

        public UInt32 IntegralGain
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

        public UInt32 DerivativeGain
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
        /// Bounds for the velocity window editor are read from ConfigHelperSync on each get and
        /// converted to the user's velocity unit by UnitsConverter. These getters need
        /// _motionController to be set.
        /// </summary>
        public double VelocityWindowMinValue
        {
            get
            {
                return _motionController.UnitsConverter.GetVelocityUserValue(_motionController.ConfigHelperSync.ThresholdsSettings.VelocityWindowMinValue);
            }
        }

        public double VelocityWindowMaxValue
        {
            get
            {
                return _motionController.UnitsConverter.GetVelocityUserValue(_motionController.ConfigHelperSync.ThresholdsSettings.VelocityWindowMaxValue);
            }
        }

        /// <summary>
        /// Time bounds are returned as stored, with no unit conversion.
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
                return _motionController.UnitsConverter.GetVelocityUserValue(_motionController.ConfigHelperSync.ThresholdsSettings.VelocityThresholdMinValue);
            }
        }

        public double VelocityThresholdMaxValue
        {
            get
            {
                return _motionController.UnitsConverter.GetVelocityUserValue(_motionController.ConfigHelperSync.ThresholdsSettings.VelocityThresholdMaxValue);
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
        /// Notified by string name. Only IsShuntEnabled feeds the enable register in LoadProgram,
        /// so this flag serves the binding.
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
        /// Written as a plain integer to 0x2103:04. On a virtual node with product code 0x3843 it
        /// starts at 78000.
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
        /// Settable. LoadProgram tests this property rather than the product code, so its value
        /// decides whether the three shunt registers are written.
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

        /// <summary>
        /// No cached value: the getter converts _motionLimits.MinimumTorque to the current user
        /// torque unit on each read. The setter converts back to drive units, stores the result in
        /// the shared settings object and writes the whole Motion category right away, so this
        /// change reaches the drive without LoadProgram. It raises no change notification itself.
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
                CategoryHelper.WriteParametersOfCategory(Category.Motion, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.Motion, _motionController));
            }
        }

        /// <summary>
        /// Bounds come from ConfigHelperSync, not from _motionLimits, and are converted to the user
        /// torque unit in the same way.
        /// </summary>
        public double MinimumTorqueMinValue
        {
            get
            {
                return _motionController.UnitsConverter.GetTorqueUserValue(_motionController.ConfigHelperSync.MotionLimitsSettings.MinimumTorqueMinValue);
            }
        }

        public double MinimumTorqueMaxValue
        {
            get
            {
                return _motionController.UnitsConverter.GetTorqueUserValue(_motionController.ConfigHelperSync.MotionLimitsSettings.MinimumTorqueMaxValue);
            }
        }

        /// <summary>
        /// Reports whether the current torque unit uses whole numbers, as UnitsConverter decides.
        /// </summary>
        public bool IsIntegerTorque
        {
            get
            {
                return _motionController.UnitsConverter.IsIntegerTorque();
            }
        }

        /// <summary>
        /// Unit label for the torque fields, taken from the controller's unit settings.
        /// </summary>
        public string TorqueUnits
        {
            get
            {
                return UnitsConverter.GetTorqueUnits(_motionController);
            }
        }

        /// <summary>
        /// Same pattern as MinimumTorque, applied to the maximum limit, including the immediate
        /// write of the Motion category.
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
                CategoryHelper.WriteParametersOfCategory(Category.Motion, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.Motion, _motionController));
            }
        }

        public double MaximumTorqueMinValue
        {
            get
            {
                return _motionController.UnitsConverter.GetTorqueUserValue(_motionController.ConfigHelperSync.MotionLimitsSettings.MaximumTorqueMinValue);
            }
        }

        public double MaximumTorqueMaxValue
        {
            get
            {
                return _motionController.UnitsConverter.GetTorqueUserValue(_motionController.ConfigHelperSync.MotionLimitsSettings.MaximumTorqueMaxValue);
            }
        }

        /// <summary>
        /// Builds the polarity word from all ones and clears bit 0 for IN1 through bit 3 for IN4
        /// when that input is not high-active; the upper twelve bits stay set. With IN2 and IN4
        /// low-active, 0xFFFF &amp; ~0x2 &amp; ~0x8 = 0xFFF5, returned as the decimal string 65525.
        /// With all inputs high-active the result is 65535.
        /// </summary>
        private string GetPolarityDriverValue()
        {
            ushort finalValue = 0xFFFF;

            // The ~ result is an int, and the cast keeps its low 16 bits in the default unchecked
            // context, so the mask is 0xFFFE here.
            if (!_isIN1HighActive) finalValue &= (ushort)~Convert.ToUInt16("0001", 2);
            if (!_isIN2HighActive) finalValue &= (ushort)~Convert.ToUInt16("0010", 2);
            if (!_isIN3HighActive) finalValue &= (ushort)~Convert.ToUInt16("0100", 2);
            if (!_isIN4HighActive) finalValue &= (ushort)~Convert.ToUInt16("1000", 2);

            return finalValue.ToString();
        }

        /// <summary>
        /// The helpers return strings because WriteRegister takes the value as text. The torque,
        /// velocity and acceleration conversions to native pass the converter's result through
        /// unrounded.
        /// </summary>
        private string GetNativeTorqueFrom_mNm(double torque_mNm)
        {
            return _motionController.UnitsConverter.torqueUserToNative(torque_mNm, "mNm").ToString();
        }

        /// <summary>
        /// Same mNm torque conversion as GetNativeTorqueFrom_mNm. LoadProgram uses it for the
        /// continuous and peak values at 0x2702.
        /// </summary>
        private string GetNativeCurrentFrom_mNm(double torque_mNm)
        {
            return _motionController.UnitsConverter.torqueUserToNative(torque_mNm, "mNm").ToString();
        }

        /// <summary>
        /// Rounds the mNm result to a whole number with Math.Round's default half-to-even rule, so
        /// 12.5 gives 12 and 13.5 gives 14.
        /// </summary>
        private string GetmNmCurrentFrom_Native(double current_native)
        {
            return Math.Round(_motionController.UnitsConverter.torqueNativeToUser(current_native, "mNm"), 0).ToString();
        }

        /// <summary>
        /// Turns microseconds into counts of the timebase held in 0x2A1F:01, using its locally held
        /// SyncValue rather than a network read. The formula is round(us x 10^-6 x timebase), so
        /// with a timebase of 1,000,000 a 250 us pulse gives 250.
        /// </summary>
        private string GetActiveCountsFrom_us(double time_us)
        {
            UInt32 timebase = DataConverter.getNumericValueU32(_motionController.getObjectByIndex("0x2A1F", "0x01").SyncValue);

            return Math.Round(time_us * Math.Pow(10, -6) * timebase, 0).ToString();
        }

        /// <summary>
        /// Divides the value of 0x2A0B:01 by the frequency and rounds: with 20000 stored there,
        /// 1000 Hz gives 20. A frequency of zero makes the double division infinite, and the string
        /// is not a finite number.
        /// </summary>
        private string GetActiveCountsFrom_Hz(double time_Hz)
        {
            return Math.Round(DataConverter.getNumericValueU32(_motionController.getObjectByIndex("0x2A0B", "0x01").SyncValue) / time_Hz, 0).ToString();
        }

        private string GetNativeVelocityFrom_rpm(double velocity_rpm)
        {
            return _motionController.UnitsConverter.velocityUserToNative(velocity_rpm, "rpm").ToString();
        }

        /// <summary>
        /// Rounds to whole rpm with half-to-even rounding, as the constructor's velocity reads rely
        /// on.
        /// </summary>
        private string GetrpmVelocityFrom_native(double velocity_native)
        {
            return Math.Round(_motionController.UnitsConverter.velocityNativeToUser(velocity_native, "rpm"), 0).ToString();
        }

        private string GetNativeAccelerationFrom_rpm_s(double acceleration_rpm_s)
        {
            return _motionController.UnitsConverter.accelerationUserToNative(acceleration_rpm_s, "rpm/s").ToString();
        }

        /// <summary>
        /// Converts mA with currentValueToRated and rounds to a whole number before it is written.
        /// </summary>
        private string GetNativeCurrentFrom_mA(double current_mA)
        {
            return Math.Round(_motionController.UnitsConverter.currentValueToRated(current_mA),0).ToString();
        }

        private string GetmACurrentFrom_native(double current_native)
        {
            return Math.Round(_motionController.UnitsConverter.currentRatedToValue(current_native),0).ToString();
        }

        /// <summary>
        /// Every drive write in this class goes through here. The object found by index and
        /// sub-index gets the new text value and is written with the confirmed network write; then
        /// the controller's network value is set from the same object. Exceptions are not caught
        /// here: LoadProgram catches them for its whole sequence, but LoadApplicationSettings does
        /// not.
        /// </summary>
        private void WriteRegister(string index, string subindex, string value)
        {
            MCObject tmpSpeedObjectMC = _motionController.getObjectByIndex(index, subindex);
            tmpSpeedObjectMC.Value = value;
            _motionController.writeMCObjectToNetworkConfirmed(tmpSpeedObjectMC);
            _motionController.setControllerNetworkValue(tmpSpeedObjectMC);
        }

        #region ProgramViewModel Members

        /// <summary>
        /// Title comes from the resource text, not from ProjectName.
        /// </summary>
        public override string GetProgramTitle()
        {
            return Resources.ResourceTexts.V101;
        }

        /// <summary>
        /// Pushes every setting to the drive in one sequence, then loads and selects the program. A
        /// failing write stops the rest of the sequence and shows a single error. Drive-information
        /// polling is re-enabled afterward in both cases.
        /// </summary>
        public override void LoadProgram()
        {
            // Polling of drive information stays off for the whole sequence, including
            // base.LoadProgram.
            Statusbar.Instance.CanPoolDriveInformation = false;
            base.LoadProgram();

            if (_motionController != null)
            {
                try
                {
                    // Writes happen with the state machine at SwitchOnDisabled. A drive already
                    // there or in NotReadyToSwitchOn is left as it is.
                    EStateMachineStatusManaged stateManaged = _motionController.getCurrentState();
                    if (stateManaged != EStateMachineStatusManaged.SwitchOnDisabled &&
                       stateManaged != EStateMachineStatusManaged.NotReadyToSwitchOn)
                    {
                        _motionController.setStateMachine(EStateMachineStatusManaged.SwitchOnDisabled);
                    }

                    // Values are taken from the fields and properties at this moment, so edits
                    // made through binding or LoadApplicationSettings are what gets written.
                    WriteRegister("0x2702", "0x03", GetNativeCurrentFrom_mNm(_u32ContinuousTorque)); //Motor continuous rated current
                    WriteRegister("0x2702", "0x01", GetNativeCurrentFrom_mNm(PeakTorque)); //Motor peak current
                    WriteRegister("0x2702", "0x02", PeakTime.ToString()); //Motor peak current duration time ms
                    // Velocity window and threshold are converted from rpm to native velocity;
                    // their times are sent as raw numbers.
                    WriteRegister("0x606D", "0x00", GetNativeVelocityFrom_rpm(VelocityWindow)); //Windows cutoff
                    WriteRegister("0x606E", "0x00", VelocityWindowTime.ToString()); //Windows cutoff time
                    WriteRegister("0x606F", "0x00", GetNativeVelocityFrom_rpm(VelocityThreshold)); //Below threshold
                    WriteRegister("0x6070", "0x00", VelocityThresholdTime.ToString()); //Below threshold time
                    // Max current goes through the mA conversion, which rounds to a whole drive
                    // value.
                    WriteRegister("0x6073", "0x00", GetNativeCurrentFrom_mA(MaxCurrent)); //Max system current
                    // The temperature and minimum voltage fields already hold thousandths, so only
                    // Convert.ToInt32 is applied. It rounds halves to even, so 105000.5 becomes
                    // 105000.
                    WriteRegister("0x20C2", "0x02", Convert.ToInt32(_dMaximumSWTemperature).ToString()); //Mosfet over temperature warning limit
                    WriteRegister("0x20C2", "0x03", Convert.ToInt32(_dMinimumSWTemperature).ToString()); //Mosfet under temperature warning limit
                    WriteRegister("0x2101", "0x02", Convert.ToInt32(SWVoltage * 1000).ToString()); //Voltage over warning
                    WriteRegister("0x2101", "0x03", Convert.ToInt32(_dMinimumSWVoltage).ToString()); //Voltage under warning
                    WriteRegister("0x2501", "0x01", ProportionalGain.ToString()); //Proportional gain
                    WriteRegister("0x2501", "0x02", IntegralGain.ToString()); //Integral gain
                    WriteRegister("0x2501", "0x03", DerivativeGain.ToString()); //Derivative gain

                    // Shunt registers are written in the order enable, threshold, hysteresis, and
                    // only when IsSmi22 is true.
                    if (IsSmi22)
                    {
                        WriteRegister("0x2103", "0x01", (_bIsShuntEnabled ? 1 : 0).ToString()); //Shunt Enable
                        WriteRegister("0x2103", "0x04", _shuntBallastThreshold.ToString()); //Shunt ballast threshold
                        WriteRegister("0x2103", "0x03", _shuntHysteresis.ToString()); //Shunt ballast hysteresis
                    }

                    // After the parameter writes, these categories are read back from the drive
                    // through CategoryHelper.
                    CategoryHelper.ReadParametersFromCategory(Category.GenericMCObjects, _motionController);
                    CategoryHelper.ReadParametersFromCategory(Category.DigitalEncoder, _motionController);
                    CategoryHelper.ReadParametersFromCategory(Category.Actuator, _motionController);
                    CategoryHelper.ReadParametersFromCategory(Category.GenericMCObjects, _motionController);
                    CategoryHelper.ReadParametersFromCategory(Category.GenericMCObjects, _motionController);
                    CategoryHelper.ReadParametersFromCategory(Category.GenericMCObjects, _motionController);

                    // Only the first checked output type is written, tested in the order 1 to 4.
                    // If none is checked, 0x2C00:01 to :05 are left unchanged. Each type uses the
                    // same five sub-indexes with its own meanings, as the trailing labels show.
                    if (_outputsViewModel.IsType1Checked)
                    {
                        WriteRegister("0x2C00", "0x01", "1"); //Primary Output Type
                        WriteRegister("0x2C00", "0x02", GetActiveCountsFrom_us(_outputsViewModel.T1O1Pulse)); //Persistent 1
                        WriteRegister("0x2C00", "0x03", "0"); //Persistent 2
                        WriteRegister("0x2C00", "0x04", GetActiveCountsFrom_Hz(_outputsViewModel.T1O2PWMFreq)); //Secondary 1
                        WriteRegister("0x2C00", "0x05", GetNativeTorqueFrom_mNm(_outputsViewModel.T1O2S2Torque)); //Secondary 2
                    }
                    else if (_outputsViewModel.IsType2Checked)
                    {
                        WriteRegister("0x2C00", "0x01", "2"); //Primary Output Type
                        WriteRegister("0x2C00", "0x02", GetActiveCountsFrom_Hz(_outputsViewModel.T2O1PWMFreq)); //Persistent 1
                        WriteRegister("0x2C00", "0x03", GetNativeVelocityFrom_rpm(_outputsViewModel.T2O1S1Velocity)); //Persistent 2
                        WriteRegister("0x2C00", "0x04", GetActiveCountsFrom_Hz(_outputsViewModel.T2O2PWMFreq)); //Secondary 1
                        WriteRegister("0x2C00", "0x05", GetNativeTorqueFrom_mNm(_outputsViewModel.T2O2S2Torque)); //Secondary 2
                    }
                    else if (_outputsViewModel.IsType3Checked)
                    {
                        WriteRegister("0x2C00", "0x01", "3"); //Primary Output Type
                        WriteRegister("0x2C00", "0x02", GetActiveCountsFrom_Hz(_outputsViewModel.T3O1Frequency)); //Frequency
                        // Type 3 always writes 1000 rpm converted to native velocity, with the
                        // ON-OFF and persistent values fixed at 0.
                        WriteRegister("0x2C00", "0x03", GetNativeVelocityFrom_rpm(1000)); //Motor Speed
                        WriteRegister("0x2C00", "0x04", "0"); //ON-OFF
                        WriteRegister("0x2C00", "0x05", "0"); //Persistent

                    }
                    else if (_outputsViewModel.IsType4Checked)
                    {
                        WriteRegister("0x2C00", "0x01", "4"); //Primary Output Type
                        WriteRegister("0x2C00", "0x02", GetActiveCountsFrom_Hz(_outputsViewModel.T4O1PWMFreq)); //Secondary 1
                        WriteRegister("0x2C00", "0x03", GetNativeVelocityFrom_rpm(_outputsViewModel.T4O1S1Velocity)); //Secondary 2
                        WriteRegister("0x2C00", "0x04", GetActiveCountsFrom_Hz(_outputsViewModel.T4O2PWMFreq)); //Persistent 1
                        WriteRegister("0x2C00", "0x05", GetNativeTorqueFrom_mNm(_outputsViewModel.T4O2S2Torque)); //Persistent 2
                    }

                    // The polarity word from IN1-IN4 goes to 0x2A02:01 before the holding torque
                    // and input settings.
                    WriteRegister("0x2A02", "0x01", GetPolarityDriverValue());
                    WriteRegister("0x2C00", "0x14", GetNativeTorqueFrom_mNm(_holdingTorque)); //Holding torque
                    // Command source code: 0-10 V gives 0, 0-5 V gives 1 and PWM gives 2; no flag
                    // set also gives 0. The radio setters leave at most one flag true.
                    WriteRegister("0x2C00", "0x15", _isInput5_010V ? "0" : _isInput5_05V ? "1" : _isInput5_PWM ? "2" : "0"); //Command Source
                    WriteRegister("0x2C00", "0x16", GetNativeAccelerationFrom_rpm_s(_input5MaxValue)); //Input5 Max
                    WriteRegister("0x2C00", "0x17", GetNativeAccelerationFrom_rpm_s(_input5MinValue)); //Input5 Min
                    WriteRegister("0x2C00", "0x18", _isInput6_010V ? "0" : _isInput6_05V ? "1" : _isInput6_PWM ? "2" : "0"); //Command Source
                    WriteRegister("0x2C00", "0x19", GetNativeVelocityFrom_rpm(_input6MaxValue)); //Input6 Max
                    WriteRegister("0x2C00", "0x1A", GetNativeVelocityFrom_rpm(_input6MinValue)); //Input6 Min

                    // The program is loaded and the parameters committed before the program select
                    // write, which is the last drive write of the sequence.
                    WriteRegister("0x2C10", "0x03", "2"); //Load Program;

                    // The same commit step that LoadApplicationSettings uses after unloading and
                    // deselecting.
                    _motionController.CommitParameters();

                    WriteRegister("0x2C10", "0x01", "2"); //Speed V100 Program
                }
                catch (Exception exc)
                {
                    // The exception message is formatted by ErrorManager and shown once; nothing
                    // is rethrown, so the line below still runs.
                    MCManagerClass.ShowError("Error loading program." + Environment.NewLine + ErrorManager.GetFormattedErrorMessage(exc.Message));
                }
            }

            // Runs after both the completed sequence and a caught error.
            Statusbar.Instance.CanPoolDriveInformation = true;
        }

        /// <summary>
        /// Writes one element per setting in a fixed order, and each name must match a branch in
        /// LoadApplicationSettings for its value to come back. Values use ToString in the current
        /// culture and are read back with the matching Parse. Output-type values come from
        /// _outputsViewModel, and the shunt values come straight from the fields.
        /// </summary>
        public override void SaveApplicationSettings(XmlWriter xmlWriter)        
        {
            xmlWriter.WriteElementString("ProjectName",                                 ProjectName);                           //NODE01
            xmlWriter.WriteElementString("IsIN1HighActive",                             IsIN1HighActive.ToString());            //NODE02
            xmlWriter.WriteElementString("IsIN2HighActive",                             IsIN2HighActive.ToString());            //NODE03
            xmlWriter.WriteElementString("IsIN3HighActive",                             IsIN3HighActive.ToString());            //NODE04
            xmlWriter.WriteElementString("IsIN4HighActive",                             IsIN4HighActive.ToString());            //NODE05
            xmlWriter.WriteElementString("HoldingTorque",                               HoldingTorque.ToString());              //NODE06
            xmlWriter.WriteElementString("Input5MaxValue",                              Input5MaxValue.ToString());             //NODE07
            xmlWriter.WriteElementString("Input5MinValue",                              Input5MinValue.ToString());             //NODE08
            xmlWriter.WriteElementString("Input6MaxValue",                              Input6MaxValue.ToString());             //NODE09
            xmlWriter.WriteElementString("Input6MinValue",                              Input6MinValue.ToString());             //NODE10
            xmlWriter.WriteElementString("IsInput5_010V",                               IsInput5_010V.ToString());              //NODE11
            xmlWriter.WriteElementString("IsInput5_05V",                                IsInput5_05V.ToString());               //NODE12
            xmlWriter.WriteElementString("IsInput5_PWM",                                IsInput5_PWM.ToString());               //NODE13
            xmlWriter.WriteElementString("IsInput6_010V",                               IsInput6_010V.ToString());              //NODE14
            xmlWriter.WriteElementString("IsInput6_05V",                                IsInput6_05V.ToString());               //NODE15
            xmlWriter.WriteElementString("IsInput6_PWM",                                IsInput6_PWM.ToString());               //NODE16
            xmlWriter.WriteElementString("OutputIsType1Checked",                        _outputsViewModel.IsType1Checked.ToString());       //NODE17
            xmlWriter.WriteElementString("OutputIsType2Checked",                        _outputsViewModel.IsType2Checked.ToString());       //NODE18
            xmlWriter.WriteElementString("OutputIsType3Checked",                        _outputsViewModel.IsType3Checked.ToString());       //NODE19
            xmlWriter.WriteElementString("OutputIsType4Checked",                        _outputsViewModel.IsType4Checked.ToString());       //NODE20
            xmlWriter.WriteElementString("OutputT1O1Pulse",                             _outputsViewModel.T1O1Pulse.ToString());            //NODE21
            xmlWriter.WriteElementString("OutputT1O2PWMFreq",                           _outputsViewModel.T1O2PWMFreq.ToString());          //NODE22
            xmlWriter.WriteElementString("OutputT1O2S2Torque",                          _outputsViewModel.T1O2S2Torque.ToString());         //NODE23
            xmlWriter.WriteElementString("OutputT2O1PWMFreq",                           _outputsViewModel.T2O1PWMFreq.ToString());          //NODE24
            xmlWriter.WriteElementString("OutputT2O2PWMFreq",                           _outputsViewModel.T2O2PWMFreq.ToString());          //NODE25
            xmlWriter.WriteElementString("OutputT2O2S2Torque",                          _outputsViewModel.T2O2S2Torque.ToString());         //NODE26
            xmlWriter.WriteElementString("ContinuousTorque",                            ContinuousTorque.ToString());           //NODE27
            xmlWriter.WriteElementString("PeakTorque",                                  PeakTorque.ToString());                 //NODE28
            xmlWriter.WriteElementString("PeakTime",                                    PeakTime.ToString());                   //NODE29
            xmlWriter.WriteElementString("VelocityWindow",                              VelocityWindow.ToString());             //NODE30
            xmlWriter.WriteElementString("VelocityWindowTime",                          VelocityWindowTime.ToString());         //NODE31
            xmlWriter.WriteElementString("VelocityThreshold",                           VelocityThreshold.ToString());          //NODE32
            xmlWriter.WriteElementString("VelocityThresholdTime",                       VelocityThresholdTime.ToString());      //NODE33
            xmlWriter.WriteElementString("MaxCurrent",                                  MaxCurrent.ToString());                 //NODE34
            xmlWriter.WriteElementString("MinimumSWVoltage",                            MinimumSWVoltage.ToString());           //NODE35
            xmlWriter.WriteElementString("MaximumSWVoltage",                            MaximumSWVoltage.ToString());           //NODE36
            xmlWriter.WriteElementString("MinimumSWTemperature",                        MinimumSWTemperature.ToString());       //NODE37
            xmlWriter.WriteElementString("MaximumSWTemperature",                        MaximumSWTemperature.ToString());       //NODE38
            xmlWriter.WriteElementString("ProportionalGain",                            ProportionalGain.ToString());           //NODE39
            xmlWriter.WriteElementString("IntegralGain",                                IntegralGain.ToString());               //NODE40
            xmlWriter.WriteElementString("DerivativeGain",                              DerivativeGain.ToString());             //NODE41
            xmlWriter.WriteElementString("OutputT2O1S1Velocity",                        _outputsViewModel.T2O1S1Velocity.ToString());       //NODE42
            xmlWriter.WriteElementString("OutputT3O1Frequency",                         _outputsViewModel.T3O1Frequency.ToString());        //NODE43
            xmlWriter.WriteElementString("OutputT4O1PWMFreq",                           _outputsViewModel.T4O1PWMFreq.ToString());          //NODE44
            xmlWriter.WriteElementString("OutputT4O1S1Velocity",                        _outputsViewModel.T4O1S1Velocity.ToString());       //NODE45
            xmlWriter.WriteElementString("OutputT4O2PWMFreq",                           _outputsViewModel.T4O2PWMFreq.ToString());          //NODE46
            xmlWriter.WriteElementString("OutputT4O2S2Torque",                          _outputsViewModel.T4O2S2Torque.ToString());         //NODE47
            xmlWriter.WriteElementString("SWVoltage",                                   SWVoltage.ToString());                  //NODE48
            // Only the enabled flag is saved. Loading rebuilds IsShuntDisabled as its opposite.
            xmlWriter.WriteElementString("ShuntEnabled",                                _bIsShuntEnabled.ToString());           //NODE49
            xmlWriter.WriteElementString("ShuntBallastThreshold",                       _shuntBallastThreshold.ToString());     //NODE50
            xmlWriter.WriteElementString("ShuntHysteresis",                             _shuntHysteresis.ToString());           //NODE51
        }

        /// <summary>
        /// Unloads and deselects the program on the drive and commits, then reads child elements
        /// until the loop reaches an end element, normally the container's closing tag. Each
        /// recognised name is parsed into its property, so notifications and the input radio rules
        /// apply. The restored values reach the drive only when LoadProgram runs.
        /// </summary>
        public override void LoadApplicationSettings(XmlReader xmlReader)
        {
            // These writes and the commit happen before any XML is read, so they take effect even
            // if parsing later throws.
            WriteRegister("0x2C10", "0x03", "0");   //Unload Application
            WriteRegister("0x2C10", "0x01", "0");   //Deselect

            _motionController.CommitParameters();

            while (xmlReader.NodeType != XmlNodeType.EndElement)
            {
                // Read runs before the name test, so the first pass moves off the container's
                // start tag onto its first child. Whitespace nodes have an empty name and match no
                // branch.
                xmlReader.Read();
                // The input flags can be restored in any order: a saved file has at most one true
                // flag per triple, and setting a flag false never clears its siblings. An element
                // with no text gives String.Empty, which every Parse call here rejects with a
                // FormatException that ends the load. The shunt threshold and hysteresis are
                // assigned to their fields directly, so no notification is raised for them.
                if (xmlReader.Name == "ProjectName")                                 { ProjectName                                  = GetValueForNode(xmlReader); }
                else if (xmlReader.Name == "IsIN1HighActive")                        { IsIN1HighActive                              = bool.Parse(GetValueForNode(xmlReader)); }
                else if (xmlReader.Name == "IsIN2HighActive")                        { IsIN2HighActive                              = bool.Parse(GetValueForNode(xmlReader)); }
                else if (xmlReader.Name == "IsIN3HighActive")                        { IsIN3HighActive                              = bool.Parse(GetValueForNode(xmlReader)); }
                else if (xmlReader.Name == "IsIN4HighActive")                        { IsIN4HighActive                              = bool.Parse(GetValueForNode(xmlReader)); }
                else if (xmlReader.Name == "HoldingTorque")                          { HoldingTorque                                = double.Parse(GetValueForNode(xmlReader)); }
                else if (xmlReader.Name == "Input5MaxValue")                         { Input5MaxValue                               = double.Parse(GetValueForNode(xmlReader)); }
                else if (xmlReader.Name == "Input5MinValue")                         { Input5MinValue                               = double.Parse(GetValueForNode(xmlReader)); }
                else if (xmlReader.Name == "Input6MaxValue")                         { Input6MaxValue                               = double.Parse(GetValueForNode(xmlReader)); }
                else if (xmlReader.Name == "Input6MinValue")                         { Input6MinValue                               = double.Parse(GetValueForNode(xmlReader)); }
                else if (xmlReader.Name == "IsInput5_010V")                          { IsInput5_010V                                = bool.Parse(GetValueForNode(xmlReader)); }
                else if (xmlReader.Name == "IsInput5_05V")                           { IsInput5_05V                                 = bool.Parse(GetValueForNode(xmlReader)); }
                else if (xmlReader.Name == "IsInput5_PWM")                           { IsInput5_PWM                                 = bool.Parse(GetValueForNode(xmlReader)); }
                else if (xmlReader.Name == "IsInput6_010V")                          { IsInput6_010V                                = bool.Parse(GetValueForNode(xmlReader)); }
                else if (xmlReader.Name == "IsInput6_05V")                           { IsInput6_05V                                 = bool.Parse(GetValueForNode(xmlReader)); }
                else if (xmlReader.Name == "IsInput6_PWM")                           { IsInput6_PWM                                 = bool.Parse(GetValueForNode(xmlReader)); }
                else if (xmlReader.Name == "OutputIsType1Checked")                   { _outputsViewModel.IsType1Checked             = bool.Parse(GetValueForNode(xmlReader)); }
                else if (xmlReader.Name == "OutputIsType2Checked")                   { _outputsViewModel.IsType2Checked             = bool.Parse(GetValueForNode(xmlReader)); }
                else if (xmlReader.Name == "OutputIsType3Checked")                   { _outputsViewModel.IsType3Checked             = bool.Parse(GetValueForNode(xmlReader)); }
                else if (xmlReader.Name == "OutputIsType4Checked")                   { _outputsViewModel.IsType4Checked             = bool.Parse(GetValueForNode(xmlReader)); }
                else if (xmlReader.Name == "OutputT1O1Pulse")                        { _outputsViewModel.T1O1Pulse                  = double.Parse(GetValueForNode(xmlReader)); }
                else if (xmlReader.Name == "OutputT1O2PWMFreq")                      { _outputsViewModel.T1O2PWMFreq                = double.Parse(GetValueForNode(xmlReader)); }
                else if (xmlReader.Name == "OutputT1O2S2Torque")                     { _outputsViewModel.T1O2S2Torque               = double.Parse(GetValueForNode(xmlReader)); }
                else if (xmlReader.Name == "OutputT2O1PWMFreq")                      { _outputsViewModel.T2O1PWMFreq                = double.Parse(GetValueForNode(xmlReader)); }
                else if (xmlReader.Name == "OutputT2O2PWMFreq")                      { _outputsViewModel.T2O2PWMFreq                = double.Parse(GetValueForNode(xmlReader)); }
                else if (xmlReader.Name == "OutputT2O2S2Torque")                     { _outputsViewModel.T2O2S2Torque               = double.Parse(GetValueForNode(xmlReader)); }
                else if (xmlReader.Name == "ContinuousTorque")                       { ContinuousTorque                             = uint.Parse(GetValueForNode(xmlReader)); }
                else if (xmlReader.Name == "PeakTorque")                             { PeakTorque                                   = double.Parse(GetValueForNode(xmlReader)); }
                else if (xmlReader.Name == "PeakTime")                               { PeakTime                                     = ushort.Parse(GetValueForNode(xmlReader)); }
                else if (xmlReader.Name == "VelocityWindow")                         { VelocityWindow                               = double.Parse(GetValueForNode(xmlReader)); }
                else if (xmlReader.Name == "VelocityWindowTime")                     { VelocityWindowTime                           = ushort.Parse(GetValueForNode(xmlReader)); }
                else if (xmlReader.Name == "VelocityThreshold")                      { VelocityThreshold                            = double.Parse(GetValueForNode(xmlReader)); }
                else if (xmlReader.Name == "VelocityThresholdTime")                  { VelocityThresholdTime                        = ushort.Parse(GetValueForNode(xmlReader)); }
                else if (xmlReader.Name == "MaxCurrent")                             { MaxCurrent                                   = double.Parse(GetValueForNode(xmlReader)); }
                else if (xmlReader.Name == "MinimumSWVoltage")                       { MinimumSWVoltage                             = double.Parse(GetValueForNode(xmlReader)); }
                else if (xmlReader.Name == "MaximumSWVoltage")                       { MaximumSWVoltage                             = double.Parse(GetValueForNode(xmlReader)); }
                else if (xmlReader.Name == "MinimumSWTemperature")                   { MinimumSWTemperature                         = double.Parse(GetValueForNode(xmlReader)); }
                else if (xmlReader.Name == "MaximumSWTemperature")                   { MaximumSWTemperature                         = double.Parse(GetValueForNode(xmlReader)); }
                else if (xmlReader.Name == "ProportionalGain")                       { ProportionalGain                             = uint.Parse(GetValueForNode(xmlReader)); }
                else if (xmlReader.Name == "IntegralGain")                           { IntegralGain                                 = uint.Parse(GetValueForNode(xmlReader)); }
                else if (xmlReader.Name == "DerivativeGain")                         { DerivativeGain                               = uint.Parse(GetValueForNode(xmlReader)); }
                else if (xmlReader.Name == "OutputT2O1S1Velocity")                   { _outputsViewModel.T2O1S1Velocity             = double.Parse(GetValueForNode(xmlReader)); }
                else if (xmlReader.Name == "OutputT3O1Frequency")                    { _outputsViewModel.T3O1Frequency              = double.Parse(GetValueForNode(xmlReader)); }
                else if (xmlReader.Name == "OutputT4O1PWMFreq")                      { _outputsViewModel.T4O1PWMFreq                = double.Parse(GetValueForNode(xmlReader)); }
                else if (xmlReader.Name == "OutputT4O1S1Velocity")                   { _outputsViewModel.T4O1S1Velocity             = double.Parse(GetValueForNode(xmlReader)); }
                else if (xmlReader.Name == "OutputT4O2PWMFreq")                      { _outputsViewModel.T4O2PWMFreq                = double.Parse(GetValueForNode(xmlReader)); }
                else if (xmlReader.Name == "OutputT4O2S2Torque")                     { _outputsViewModel.T4O2S2Torque               = double.Parse(GetValueForNode(xmlReader)); }
                else if (xmlReader.Name == "SWVoltage")                              { SWVoltage                                    = double.Parse(GetValueForNode(xmlReader)); }
                else if (xmlReader.Name == "ShuntEnabled")                           { IsShuntEnabled = bool.Parse(GetValueForNode(xmlReader)); IsShuntDisabled = !IsShuntEnabled; }
                else if (xmlReader.Name == "ShuntBallastThreshold")                  { _shuntBallastThreshold                       = int.Parse(GetValueForNode(xmlReader)); }
                else if (xmlReader.Name == "ShuntHysteresis")                        { _shuntHysteresis                             = int.Parse(GetValueForNode(xmlReader)); }
            }
        }

        /// <summary>
        /// Reads forward to the next end element and keeps the value of the last text node seen.
        /// For &lt;HoldingTorque&gt;150&lt;/HoldingTorque&gt; it returns "150"; for an element with
        /// no text it returns String.Empty.
        /// </summary>
        private string GetValueForNode(XmlReader xmlReader)
        {
            String finalValue = String.Empty;

            while (xmlReader.NodeType != XmlNodeType.EndElement)
            {
                xmlReader.Read();
                if (xmlReader.NodeType == XmlNodeType.Text)
                {
                    finalValue = xmlReader.Value;
                }
            }

            // Moves past the element's end tag so the caller's loop, which stops on an end
            // element, does not end after the first setting.
            xmlReader.Read();

            return finalValue;
        }

        #endregion
    }
}
