/*
 * Presents, saves and restores the settings of the P101 program for one motion controller, and
 * writes them to the drive. The constructor first reads the product code from object 0x1018:02 and
 * uses it as the key for per-product defaults from ParametersConverter. It then fills the
 * drive-model fields in one of two ways: from fixed values and product parameters on a virtual
 * node, or from network reads of the drive's objects on a real one. The view edits the values
 * through properties that raise change notifications. LoadProgram converts the values to drive
 * units, writes them register by register and commits them. SaveApplicationSettings and
 * LoadApplicationSettings move the same values to and from XML elements, and
 * LoadApplicationSettings first clears two 0x2C10 entries and commits before it reads.
 */
using IxvaVex.Resources;
using MCManager.Models;
using MCLIB_NET;
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml;

using ParametersConverter = IxvaVex.ViewModels.ViewHelpers.ParametersConverter;

namespace IxvaVex.ViewModels
{
    /// <summary>
    /// View model of the P101 program page, overriding ProgramViewModel's title, load, save and
    /// restore members. Most fields are plain backing stores behind properties that notify on set.
    /// The software voltage and temperature limits are kept in thousandths behind properties that
    /// scale by 1000. The minimum and maximum torque limits are not fields here; they live in the
    /// settings object held by _motionLimits and go to the drive as soon as they are set.
    /// </summary>
    public class P101ViewModel : ProgramViewModel
    {
        #region Constants

        /// <summary>
        /// Starting source image for OUTPUT5.
        /// </summary>
        public const string OUTPUT_5_IMAGE_SOURCE = "/IxvaVex;component/Resources/Images/PositionP100/PositionP101/Outputs5.png";

        /// <summary>
        /// Starting source image for OUTPUT6.
        /// </summary>
        public const string OUTPUT_6_IMAGE_SOURCE = "/IxvaVex;component/Resources/Images/PositionP100/PositionP101/Outputs6.png";

        /// <summary>
        /// Starting source image for OUTPUT7.
        /// </summary>
        public const string OUTPUT_7_IMAGE_SOURCE = "/IxvaVex;component/Resources/Images/PositionP100/PositionP101/Outputs7.png";

        /// <summary>
        /// Starting source image for OUTPUT8.
        /// </summary>
        public const string OUTPUT_8_IMAGE_SOURCE = "/IxvaVex;component/Resources/Images/PositionP100/PositionP101/Outputs8.png";

        /// <summary>
        /// Starting source image for OUTPUT9.
        /// </summary>
        public const string OUTPUT_9_IMAGE_SOURCE = "/IxvaVex;component/Resources/Images/PositionP100/PositionP101/Outputs9.png";

        #endregion

        /// <summary>
        /// Holds the output-type selection and the per-type values. LoadProgram uses the first
        /// checked type from 5 to 9, and the XML methods copy its five checked flags and its T7, T8
        /// and T9 values.
        /// </summary>
        private OutputsViewModel _outputsViewModel;
        /// <summary>
        /// Product code read once from object 0x1018:02 in the constructor. Its decimal string is
        /// the key for every ParametersConverter lookup, and only the value 14403 sets _bIsSmi22.
        /// </summary>
        private uint ProductCodeValue;

        /// <summary>
        /// Image path bound to the view; the constructor starts it at OUTPUT_5_IMAGE_SOURCE to
        /// match the preselected output type 5.
        /// </summary>
        private string _outputImageSource;

        /// <summary>
        /// Input polarity flags, true meaning active high. For each INn whose flag is false,
        /// GetPolarityDriverValue clears bit n-1 of the word that LoadProgram writes to 0x2A02:01.
        /// </summary>
        private bool _isIN1HighActive;
        private bool _isIN2HighActive;
        private bool _isIN3HighActive;
        private bool _isIN4HighActive;
        private bool _isIN5HighActive;
        private bool _isIN6HighActive;

        // Ranges.
        private double _E1Position;
        private double _E2Position;
        private double _E3Position;
        private double _E4Position;

        /// <summary>
        /// Range speeds in rpm, and below them the accelerations and decelerations in rpm/s.
        /// LoadProgram converts each of these through UnitsConverter before writing it. The range
        /// positions above are written as they stand, with no conversion.
        /// </summary>
        private double _E1Speed;
        private double _E2Speed;
        private double _E3Speed;
        private double _E4Speed;

        /// <summary>
        /// Each range uses four consecutive 0x2C00 subindexes, in the order position, speed,
        /// acceleration, deceleration. E1 starts at 0x1F and each later range starts four higher,
        /// so E4's deceleration lands on 0x2E.
        /// </summary>
        private double _E1Acceleration;
        private double _E2Acceleration;
        private double _E3Acceleration;
        private double _E4Acceleration;

        private double _E1Deceleration;
        private double _E2Deceleration;
        private double _E3Deceleration;
        private double _E4Deceleration;

        /// <summary>
        /// Homing choice flags. The constructor checks only the first. LoadProgram uses the first
        /// true flag in the order 1, 2, 3, so if a file load leaves several true, the
        /// lowest-numbered one wins. If none is true, no homing entries are written.
        /// </summary>
        private bool _isHoming1Checked;
        private bool _isHoming2Checked;
        private bool _isHoming3Checked;

        /// <summary>
        /// Homing offsets, written as plain integers. The first goes to 0x2C00:0x0B for choices 2
        /// and 3. The second goes to 0x2C00:0x0C only for choice 3. Choice 1 writes 0 to both.
        /// </summary>
        private int _homingOffset1;
        private int _homingOffset2;

        /// <summary>
        /// Homing speed and approach speed are in rpm and homing torque in mNm; each is converted
        /// by UnitsConverter when written. LoadProgram multiplies _homingMaxTime by 1000 and rounds
        /// it, so the default 300 becomes 300000. _homingTorqueMaximum is only read from the
        /// product parameters; LoadProgram does not write it and the XML methods do not store it.
        /// </summary>
        private double _homingSpeed;
        private double _approachSpeed;
        private double _homingTorqueMaximum;
        private double _homingTorque;
        private double _homingMaxTime;
        /// <summary>
        /// Picks between the two method numbers of each homing choice: false writes 2 for choice 2
        /// and 4 for choice 3, true writes 3 and 5.
        /// </summary>
        private bool _homingDirectionRotation;

        /// <summary>
        /// Continuous torque in mNm and its upper bound from the product parameters. On a real
        /// drive the value starts from the motor's rated torque. LoadProgram converts it to native
        /// torque units for 0x2702:03.
        /// </summary>
        private uint _u32ContinuousTorque;
        private uint _u32ContinuousTorqueMaximum;

        /// <summary>
        /// Peak torque in mNm. On a real drive it is read from 0x2702:01 through
        /// GetmNmCurrentFrom_Native, so it holds a whole number.
        /// </summary>
        private double _dPeakTorque;
        private double _dPeakTorqueMaximum;

        /// <summary>
        /// Peak time, copied between 0x2702:02 and this ushort without conversion.
        /// </summary>
        private ushort _u16PeakTime;

        /// <summary>
        /// Backing store of the PositionWindow property; it is read from and written to 0x6067:00
        /// without unit conversion. The three fields below work the same way for
        /// PositionWindowTime, PositionThreshold and PositionThresholdTime, against 0x6068, 0x6065
        /// and 0x6066.
        /// </summary>
        private double _dVelocityWindow;

        private ushort _u16VelocityWindowTime;

        private double _dVelocityThreshold;

        private ushort _u16VelocityThresholdTime;


        /// <summary>
        /// Maximum current in mA. A real drive's 0x6073 value is converted from rated units with
        /// currentRatedToValue and rounded. LoadProgram reverses this with currentValueToRated.
        /// </summary>
        private double _dMaxCurrent;
        /// <summary>
        /// Software voltage and temperature limits, stored in thousandths. Their properties divide
        /// by 1000 on get and multiply on set, so the virtual default 8000 reads as 8 and -40000
        /// reads as -40.
        /// </summary>
        private double _dMinimumSWVoltage;
        private double _dMaximumSWVoltage;
        private double _dMinimumSWTemperature;
        private double _dMaximumSWTemperature;

        /// <summary>
        /// On a virtual node this is parsed from the OverVoltageWarningLevel product parameter with
        /// no scaling.
        /// </summary>
        private double _dSWVoltage;

        /// <summary>
        /// Position-loop gains, copied without conversion between these fields and 0x2500
        /// subindexes 1 to 3. On a virtual node they come from the product parameters.
        /// </summary>
        private uint _u32ProportionalGain;
        private uint _u32IntegralGain;
        private uint _u32DerivativeGain;

        /// <summary>
        /// Shunt settings only matter when _bIsSmi22 is true: only then does the constructor read
        /// them from 0x2103 and LoadProgram write them back. The constructor and the file load keep
        /// the two flags opposite. Any product that is not SMI22 leaves both flags false and both
        /// ints at 0.
        /// </summary>
        private bool _bIsShuntDisabled;
        private bool _bIsShuntEnabled;
        private int _shuntBallastThreshold;
        private int _shuntHysteresis;
        private bool _bIsSmi22;

        /// <summary>
        /// _motionLimits backs MinimumTorque and MaximumTorque and is taken from ConfigHelper as
        /// the constructor's last step. _motor supplies the rated torque used as the continuous
        /// torque on a real drive.
        /// </summary>
        private SettingsMotionLimits _motionLimits;
        private SettingsMotor _motor;

        /// <summary>
        /// Constructs a new instance of <c>P101ViewModel</c>.
        /// </summary>
        /// <param name="motionController">The motion controller to refer to.</param>
        public P101ViewModel(MotionController motionController)
            : base(motionController)
        {
            // The product code is read before anything else because every product-parameter lookup
            // below is keyed by it.
            MCObject temp = _motionController.getObjectByIndex("0x1018", "0x02");
            temp = _motionController.readMCObjectFromNetwork(temp);
            ProductCodeValue = DataConverter.getNumericValueU32(temp.Value);

            ParametersConverter parametersConverter = ParametersConverter.Instance;

            // Only product code 14403 sets the SMI22 flag. That flag decides which shunt values
            // are loaded below and whether LoadProgram writes the 0x2103 registers.
            if(ProductCodeValue == 14403)
            {
                _bIsSmi22 = true;
            }
            else
            {
                _bIsSmi22 = false;
            }

            // All five output types are offered and type 5 is preselected, together with its
            // image. A new program therefore writes output type 5, with zeros in subindexes 2 to
            // 5, unless the view changes the selection.
            _outputsViewModel = new OutputsViewModel(motionController);
            _outputsViewModel.IsType5Enabled = true;
            _outputsViewModel.IsType6Enabled = true;
            _outputsViewModel.IsType7Enabled = true;
            _outputsViewModel.IsType8Enabled = true;
            _outputsViewModel.IsType9Enabled = true;

            _outputsViewModel.IsType5Checked = true;
            _outputImageSource = OUTPUT_5_IMAGE_SOURCE;

            // Default project name, stored under the ProjectName element.
            _projName = "P101";

            // Inputs.
            _isIN1HighActive = true;
            _isIN2HighActive = true;
            _isIN3HighActive = true;
            _isIN4HighActive = true;
            _isIN5HighActive = true;
            _isIN6HighActive = true;

            // Ranges.
            _E1Position = -1000;
            _E2Position = -2000;
            _E3Position = -3000;
            _E4Position = -4000;

            _E1Speed = 1000;
            _E2Speed = 1000;
            _E3Speed = 1000;
            _E4Speed = 1000;

            _E1Acceleration = 40000;
            _E2Acceleration = 40000;
            _E3Acceleration = 40000;
            _E4Acceleration = 40000;

            _E1Deceleration = 40000;
            _E2Deceleration = 40000;
            _E3Deceleration = 40000;
            _E4Deceleration = 40000;

            // Homing choice 1 is the default. LoadProgram writes it as method 16 with a fixed
            // 300000 timeout.
            _isHoming1Checked = true;
            _isHoming2Checked = false;
            _isHoming3Checked = false;

            _homingOffset1 = 0;
            _homingOffset2 = 0;

            // Each per-product value is parsed from the string ParametersConverter returns for
            // this product code and key. A string that is not a valid number makes the parse
            // throw, and construction fails.
            _homingTorqueMaximum = double.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "P100_HomingTorqueMaximum"));
            _homingSpeed = 100;
            _approachSpeed = 50;
            _homingTorque = 100;
            _homingMaxTime = 300;
            _homingDirectionRotation = false;

            // The torque bounds come from the product parameters on both virtual and real nodes;
            // only the current values further down depend on the node type.
            _u32ContinuousTorqueMaximum = uint.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "P101_ContinuousTorqueMaximum"));
            _dPeakTorqueMaximum = double.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "P101_PeakTorqueMaximum"));

            // The maximum software voltage comes from the product parameters for every node. The
            // minimum is set separately in each branch below.
            _dMaximumSWVoltage = double.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "MaximumOverVoltageWarningLevel"));

            // _motor must be assigned before the real-drive branch reads MotorRatedTorque.
            _motor = _motionController.ConfigHelper.MotorSettings;

            // A virtual node has no drive to read, so its values come from fixed defaults and
            // product parameters. A real node reads each value from the drive over the network.
            if(_motionController.OnlineInfo.IsVirtualNode)
            {
                _u32ContinuousTorque = uint.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "P101_ContinuousTorque"));
                _dPeakTorque = double.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "P101_PeakTorque"));
                // Fixed virtual defaults: peak time 2000; window and threshold 50 with times 10
                // and 100; minimum voltage 8000 thousandths, which reads as 8; temperature limits
                // -40000 to 110000 thousandths, which read as -40 to 110.
                _u16PeakTime = 2000;
                _dVelocityWindow = 50;
                _u16VelocityWindowTime = 10;
                _dVelocityThreshold = 50;
                _u16VelocityThresholdTime = 100;
                _dMaxCurrent = double.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "MaximumSystemCurrent"));
                _dMinimumSWVoltage = 8000;
                _dSWVoltage = double.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "OverVoltageWarningLevel"));
                _dMinimumSWTemperature = -40000;
                _dMaximumSWTemperature = 110000;
                _u32ProportionalGain = uint.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "P100_ProportionalGain"));
                _u32IntegralGain = uint.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "P100_IntegralGain"));
                _u32DerivativeGain = uint.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "P100_DerativeGain"));

                // Shunt defaults for an SMI22 virtual node: disabled, ballast threshold 78000,
                // hysteresis 5.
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
                // On a real drive, continuous torque comes from the motor's rated torque rather
                // than from 0x2702:03, the register LoadProgram later writes it to.
                _u32ContinuousTorque = _motor.MotorRatedTorque;

                // Every real-drive value is fetched the same way. Look up the object by index and
                // subindex, read it from the network, then convert its Value with the
                // DataConverter method that matches its width and sign.
                MCObject temp2 = _motionController.getObjectByIndex("0x2702", "0x01");
                temp2 = _motionController.readMCObjectFromNetwork(temp2);
                // Peak torque is converted to mNm, rounded to a string by
                // GetmNmCurrentFrom_Native, and parsed back to a double. For example, a native
                // value that converts to 1234.6 mNm is stored as 1235.
                _dPeakTorque = double.Parse(GetmNmCurrentFrom_Native(DataConverter.getNumericValueU16(temp2.Value)));

                MCObject temp3 = _motionController.getObjectByIndex("0x2702", "0x02");
                temp3 = _motionController.readMCObjectFromNetwork(temp3);
                _u16PeakTime = DataConverter.getNumericValueU16(temp3.Value);

                MCObject temp4 = _motionController.getObjectByIndex("0x6067", "0x00");
                temp4 = _motionController.readMCObjectFromNetwork(temp4);
                // Unsigned 32-bit register values widen into the double fields without loss.
                _dVelocityWindow = DataConverter.getNumericValueU32(temp4.Value);

                MCObject temp5 = _motionController.getObjectByIndex("0x6068", "0x00");
                temp5 = _motionController.readMCObjectFromNetwork(temp5);
                _u16VelocityWindowTime = DataConverter.getNumericValueU16(temp5.Value);

                MCObject temp6 = _motionController.getObjectByIndex("0x6065", "0x00");
                temp6 = _motionController.readMCObjectFromNetwork(temp6);
                _dVelocityThreshold = DataConverter.getNumericValueU32(temp6.Value);

                MCObject temp7 = _motionController.getObjectByIndex("0x6066", "0x00");
                temp7 = _motionController.readMCObjectFromNetwork(temp7);
                _u16VelocityThresholdTime = DataConverter.getNumericValueU16(temp7.Value);

                MCObject temp8 = _motionController.getObjectByIndex("0x6073", "0x00");
                temp8 = _motionController.readMCObjectFromNetwork(temp8);
                // Max current is converted from the drive's rated units to mA and rounded before
                // it is stored.
                _dMaxCurrent = double.Parse(GetmACurrentFrom_native(DataConverter.getNumericValueU16(temp8.Value)));

                MCObject temp9 = _motionController.getObjectByIndex("0x2101", "0x03");
                temp9 = _motionController.readMCObjectFromNetwork(temp9);
                // The minimum voltage stays in thousandths as read, which matches the
                // MinimumSWVoltage property's division by 1000.
                _dMinimumSWVoltage = DataConverter.getNumericValueU32(temp9.Value);

                MCObject temp10 = _motionController.getObjectByIndex("0x2101", "0x02");
                temp10 = _motionController.readMCObjectFromNetwork(temp10);
                // The register value holds thousandths and is divided by 1000.0, so the fraction
                // is kept when the double is stored. For example, 48500 becomes 48.5, and
                // LoadProgram later writes that back as 48500.
                // Unlike the minimum and maximum voltage fields, which hold thousandths, SWVoltage
                // holds whole units.
                SWVoltage = (DataConverter.getNumericValueU32(temp10.Value) / 1000.0);

                // Temperature limits are read as signed 32-bit values, so a negative minimum such
                // as -40000 keeps its sign. They stay in thousandths.
                MCObject temp11 = _motionController.getObjectByIndex("0x20C2", "0x03");
                temp11 = _motionController.readMCObjectFromNetwork(temp11);
                _dMinimumSWTemperature = DataConverter.getNumericValue32(temp11.Value);

                MCObject temp12 = _motionController.getObjectByIndex("0x20C2", "0x02");
                temp12 = _motionController.readMCObjectFromNetwork(temp12);
                _dMaximumSWTemperature = DataConverter.getNumericValue32(temp12.Value);

                MCObject temp13 = _motionController.getObjectByIndex("0x2500", "0x01");
                temp13 = _motionController.readMCObjectFromNetwork(temp13);
                _u32ProportionalGain = DataConverter.getNumericValueU32(temp13.Value);

                MCObject temp14 = _motionController.getObjectByIndex("0x2500", "0x02");
                temp14 = _motionController.readMCObjectFromNetwork(temp14);
                _u32IntegralGain = DataConverter.getNumericValueU32(temp14.Value);

                MCObject temp15 = _motionController.getObjectByIndex("0x2500", "0x03");
                temp15 = _motionController.readMCObjectFromNetwork(temp15);
                _u32DerivativeGain = DataConverter.getNumericValueU32(temp15.Value);

                // Shunt values are read only for an SMI22 drive. A shunt byte of 1 means enabled;
                // any other value is treated as disabled.
                if(_bIsSmi22)
                {
                    MCObject tempShunt = _motionController.getObjectByIndex("0x2103", "0x01");
                    tempShunt = _motionController.readMCObjectFromNetwork(tempShunt);
                    if(DataConverter.getNumericValueU8(tempShunt.Value) == 1)
                    {
                        _bIsShuntDisabled = false;
                        _bIsShuntEnabled = true;
                    }
                    else
                    {
                        _bIsShuntDisabled = true;
                        _bIsShuntEnabled = false;
                    }

                    // The ballast threshold is subindex 0x04 and the hysteresis is 0x03, the same
                    // pairing LoadProgram writes back.
                    MCObject tempShuntBallastThreshold = _motionController.getObjectByIndex("0x2103", "0x04");
                    tempShuntBallastThreshold = _motionController.readMCObjectFromNetwork(tempShuntBallastThreshold);
                    _shuntBallastThreshold = DataConverter.getNumericValue32(tempShuntBallastThreshold.Value);

                    MCObject tempShuntHysteresis = _motionController.getObjectByIndex("0x2103", "0x03");
                    tempShuntHysteresis = _motionController.readMCObjectFromNetwork(tempShuntHysteresis);
                    _shuntHysteresis = DataConverter.getNumericValueU8(tempShuntHysteresis.Value);
                }
            }

            // _motionLimits is assigned last, so the torque properties can only be read once the
            // constructor has finished.
            _motionLimits = _motionController.ConfigHelper.MotionLimitsSettings;
        }

        #region Properties

        /// <summary>
        /// LoadProgram and both XML methods go through _outputsViewModel, so replacing it changes
        /// what they act on.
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
                this.OnPropertyChanged(() => this.OutputsViewModel);
            }
        }

        /// <summary>
        /// Raises a notification so a bound image updates when the path changes.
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
                this.OnPropertyChanged(() => OutputImageSource);

            }
        }

        /// <summary>
        /// Reads and writes _projName, the name that SaveApplicationSettings stores and
        /// LoadApplicationSettings restores.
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
                this.OnPropertyChanged(() => ProjectName);

            }
        }

        /// <summary>
        /// Input polarity properties follow the same set-and-notify pattern as the rest. Each false
        /// flag clears one bit in the word written to 0x2A02:01.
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
                this.OnPropertyChanged(() => IsIN1HighActive);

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
                this.OnPropertyChanged(() => IsIN2HighActive);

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
                this.OnPropertyChanged(() => IsIN3HighActive);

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
                this.OnPropertyChanged(() => IsIN4HighActive);
            }
        }

        public bool IsIN5HighActive
        {
            get
            {
                return _isIN5HighActive;
            }
            set
            {
                _isIN5HighActive = value;
                this.OnPropertyChanged(() => IsIN5HighActive);

            }
        }

        public bool IsIN6HighActive
        {
            get
            {
                return _isIN6HighActive;
            }
            set
            {
                _isIN6HighActive = value;
                this.OnPropertyChanged(() => IsIN6HighActive);

            }
        }

        /// <summary>
        /// Range position properties. Their values reach the drive without conversion; see the
        /// 0x2C00 layout in LoadProgram.
        /// </summary>
        public double E1Position
        {
            get
            {
                return _E1Position;
            }
            set
            {
                _E1Position = value;
                this.OnPropertyChanged(() => E1Position);

            }
        }

        public double E2Position
        {
            get
            {
                return _E2Position;
            }
            set
            {
                _E2Position = value;
                this.OnPropertyChanged(() => E2Position);

            }
        }

        public double E3Position
        {
            get
            {
                return _E3Position;
            }
            set
            {
                _E3Position = value;
                this.OnPropertyChanged(() => E3Position);

            }
        }

        public double E4Position
        {
            get
            {
                return _E4Position;
            }
            set
            {
                _E4Position = value;
                this.OnPropertyChanged(() => E4Position);

            }
        }

        /// <summary>
        /// Range speeds in rpm, converted by GetNativeVelocityFrom_rpm when written.
        /// </summary>
        public double E1Speed
        {
            get
            {
                return _E1Speed;
            }
            set
            {
                _E1Speed = value;
                this.OnPropertyChanged(() => E1Speed);

            }
        }

        public double E2Speed
        {
            get
            {
                return _E2Speed;
            }
            set
            {
                _E2Speed = value;
                this.OnPropertyChanged(() => E2Speed);

            }
        }

        public double E3Speed
        {
            get
            {
                return _E3Speed;
            }
            set
            {
                _E3Speed = value;
                this.OnPropertyChanged(() => E3Speed);

            }
        }

        public double E4Speed
        {
            get
            {
                return _E4Speed;
            }
            set
            {
                _E4Speed = value;
                this.OnPropertyChanged(() => E4Speed);

            }
        }

        /// <summary>
        /// Range accelerations in rpm/s, converted by GetNativeAccelerationFrom_rpm_s when written.
        /// The decelerations further down use the same conversion.
        /// </summary>
        public double E1Acceleration
        {
            get
            {
                return _E1Acceleration;
            }
            set
            {
                _E1Acceleration = value;
                this.OnPropertyChanged(() => E1Acceleration);

            }
        }

        public double E2Acceleration
        {
            get
            {
                return _E2Acceleration;
            }
            set
            {
                _E2Acceleration = value;
                this.OnPropertyChanged(() => E2Acceleration);

            }
        }

        public double E3Acceleration
        {
            get
            {
                return _E3Acceleration;
            }
            set
            {
                _E3Acceleration = value;
                this.OnPropertyChanged(() => E3Acceleration);

            }
        }

        public double E4Acceleration
        {
            get
            {
                return _E4Acceleration;
            }
            set
            {
                _E4Acceleration = value;
                this.OnPropertyChanged(() => E4Acceleration);

            }
        }

        public double E1Deceleration
        {
            get
            {
                return _E1Deceleration;
            }
            set
            {
                _E1Deceleration = value;
                this.OnPropertyChanged(() => E1Deceleration);

            }
        }

        public double E2Deceleration
        {
            get
            {
                return _E2Deceleration;
            }
            set
            {
                _E2Deceleration = value;
                this.OnPropertyChanged(() => E2Deceleration);

            }
        }

        public double E3Deceleration
        {
            get
            {
                return _E3Deceleration;
            }
            set
            {
                _E3Deceleration = value;
                this.OnPropertyChanged(() => E3Deceleration);

            }
        }

        public double E4Deceleration
        {
            get
            {
                return _E4Deceleration;
            }
            set
            {
                _E4Deceleration = value;
                this.OnPropertyChanged(() => E4Deceleration);

            }
        }

        /// <summary>
        /// Setting one homing choice does not clear the others. LoadProgram settles any overlap by
        /// taking the first true choice in the order 1, 2, 3.
        /// </summary>
        public bool IsHoming1Checked
        {
            get
            {
                return _isHoming1Checked;
            }
            set
            {
                _isHoming1Checked = value;
                this.OnPropertyChanged(() => IsHoming1Checked);
            }
        }

        public bool IsHoming2Checked
        {
            get
            {
                return _isHoming2Checked;
            }
            set
            {
                _isHoming2Checked = value;
                this.OnPropertyChanged(() => IsHoming2Checked);
            }
        }

        public bool IsHoming3Checked
        {
            get
            {
                return _isHoming3Checked;
            }
            set
            {
                _isHoming3Checked = value;
                this.OnPropertyChanged(() => IsHoming3Checked);
            }
        }

        /// <summary>
        /// Offsets are stored, saved and written as plain integers, with no unit conversion.
        /// </summary>
        public int HomingOffset1
        {
            get
            {
                return _homingOffset1;
            }
            set
            {
                _homingOffset1 = value;
                this.OnPropertyChanged(() => HomingOffset1);
            }
        }

        public int HomingOffset2
        {
            get
            {
                return _homingOffset2;
            }
            set
            {
                _homingOffset2 = value;
                this.OnPropertyChanged(() => HomingOffset2);
            }
        }

        /// <summary>
        /// Upper bound for the homing torque, taken from the product parameters and exposed to the
        /// view. It is neither saved to XML nor written by LoadProgram.
        /// </summary>
        public double HomingTorqueMaximum
        {
            get
            {
                return _homingTorqueMaximum;
            }
            set
            {
                _homingTorqueMaximum = value;
                this.OnPropertyChanged(() => HomingTorqueMaximum);
            }
        }

        public double HomingSpeed
        {
            get
            {
                return _homingSpeed;
            }
            set
            {
                _homingSpeed = value;
                this.OnPropertyChanged(() => HomingSpeed);
            }
        }

        public double ApproachSpeed
        {
            get
            {
                return _approachSpeed;
            }
            set
            {
                _approachSpeed = value;
                this.OnPropertyChanged(() => ApproachSpeed);
            }
        }

        public double HomingTorque
        {
            get
            {
                return _homingTorque;
            }
            set
            {
                _homingTorque = value;
                this.OnPropertyChanged(() => HomingTorque);
            }
        }

        /// <summary>
        /// Held in the units the view edits. LoadProgram multiplies it by 1000 and rounds before
        /// writing 0x2C00:0x0F, but only for homing choices 2 and 3.
        /// </summary>
        public double HomingMaxTime
        {
            get
            {
                return _homingMaxTime;
            }
            set
            {
                _homingMaxTime = value;
                this.OnPropertyChanged(() => HomingMaxTime);
            }
        }


        /// <summary>
        /// Direction flag that picks the odd method number when true and the even one when false,
        /// for homing choices 2 and 3 only.
        /// </summary>
        public bool HomingDirectionRotation
        {
            get
            {
                return _homingDirectionRotation;
            }
            set
            {
                _homingDirectionRotation = value;
                this.OnPropertyChanged(() => HomingDirectionRotation);
            }
        }

        /// <summary>
        /// Bound from the product parameters. It is not saved to XML, so after a file load it keeps
        /// the value set at construction.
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
                this.OnPropertyChanged(() => ContinuousTorqueMaximum);
            }
        }

        /// <summary>
        /// Continuous torque in mNm, written to 0x2702:03 after conversion from mNm to native
        /// torque.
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
                this.OnPropertyChanged(() => ContinuousTorque);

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
                this.OnPropertyChanged(() => PeakTorqueMaximum);
            }
        }

        /// <summary>
        /// Peak torque in mNm, converted the same way as ContinuousTorque and written to 0x2702:01.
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
                this.OnPropertyChanged(() => PeakTorque);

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
                this.OnPropertyChanged(() => PeakTime);

            }
        }

        /// <summary>
        /// This property and the three after it expose the _dVelocity and _u16Velocity fields under
        /// Position names. The XML elements use the Position names too.
        /// </summary>
        public double PositionWindow
        {
            get
            {
                return _dVelocityWindow;
            }
            set
            {
                _dVelocityWindow = value;
                this.OnPropertyChanged(() => PositionWindow);

            }
        }

        public ushort PositionWindowTime
        {
            get
            {
                return _u16VelocityWindowTime;
            }
            set
            {
                _u16VelocityWindowTime = value;
                this.OnPropertyChanged(() => PositionWindowTime);

            }
        }

        public double PositionThreshold
        {
            get
            {
                return _dVelocityThreshold;
            }
            set
            {
                _dVelocityThreshold = value;
                this.OnPropertyChanged(() => PositionThreshold);

            }
        }

        public ushort PositionThresholdTime
        {
            get
            {
                return _u16VelocityThresholdTime;
            }
            set
            {
                _u16VelocityThresholdTime = value;
                this.OnPropertyChanged(() => PositionThresholdTime);

            }
        }


        /// <summary>
        /// Max current in mA. GetNativeCurrentFrom_mA converts it to rated units and rounds it
        /// before it is written to 0x6073.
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
                this.OnPropertyChanged(() => MaxCurrent);

            }
        }

        /// <summary>
        /// Hardware limits are read fresh through ConfigHelperSync on every get; the constants are
        /// returned only when no controller is set. The peak current is returned as read, while the
        /// voltage and temperature minimums below are divided by 1000.
        /// </summary>
        public double MaximumHWPeakCurrent
        {
            get
            {
                if(_motionController == null)
                {
                    return 25000;
                }
                else
                {
                    return _motionController.ConfigHelperSync.SystemProtectionSettings.MaximumHWPeakCurrent;
                }
            }

            
        }

        public double MinimumHWVoltage
        {
            get
            {
                if(_motionController == null)
                {
                    return 8;
                }
                else
                {
                    return _motionController.ConfigHelperSync.SystemProtectionSettings.MinimumHWVoltage / 1000.0;
                }
            }
        }

        /// <summary>
        /// Shows the thousandths field in whole units: 8000 reads as 8, and setting 12.5 stores
        /// 12500. LoadProgram writes that raw field to 0x2101:03 through Convert.ToInt32.
        /// </summary>
        public double MinimumSWVoltage
        {
            get
            {
                return (double)(_dMinimumSWVoltage / 1000.0);
            }
            set
            {
                _dMinimumSWVoltage = value * 1000.0;
                this.OnPropertyChanged(() => MinimumSWVoltage);
            }
        }

        /// <summary>
        /// Uses the same thousandths scaling as MinimumSWVoltage. The field starts from the
        /// MaximumOverVoltageWarningLevel product parameter and is saved and restored through XML.
        /// </summary>
        public double MaximumSWVoltage
        {
            get
            {
                return (double)(_dMaximumSWVoltage / 1000.0);
            }
            set
            {
                _dMaximumSWVoltage = value * 1000.0;
                this.OnPropertyChanged(() => MaximumSWVoltage);
            }
        }

        /// <summary>
        /// The change notification here uses a name string rather than an expression, so renaming
        /// the property also means updating the string. The shunt properties below follow the same
        /// pattern.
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
        /// Same thousandths scaling as the voltages: -40000 reads as -40. LoadProgram writes the
        /// raw field to 0x20C2:03 through Convert.ToInt32, which rounds halves to the even integer.
        /// </summary>
        public double MinimumSWTemperature
        {
            get
            {
                return (double)(_dMinimumSWTemperature / 1000.0);
            }
            set
            {
                _dMinimumSWTemperature = value * 1000.0;
                this.OnPropertyChanged(() => MinimumSWTemperature);
            }
        }

        public double MaximumSWTemperature
        {
            get
            {
                return (double)(_dMaximumSWTemperature / 1000.0);
            }
            set
            {
                _dMaximumSWTemperature = value * 1000.0;
                this.OnPropertyChanged(() => MaximumSWTemperature);
            }
        }

        /// <summary>
        /// Gains are copied without conversion to 0x2500 subindexes 1 to 3.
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
                this.OnPropertyChanged(() => ProportionalGain);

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
                this.OnPropertyChanged(() => IntegralGain);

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
                this.OnPropertyChanged(() => DerivativeGain);

            }
        }

        /// <summary>
        /// Gets the minimum value for the PositionWindow parameter.
        /// </summary>
        public double PositionWindowMinValue
        {
            // These bound getters read through ConfigHelperSync on every get and convert with the
            // controller's UnitsConverter. Unlike the hardware limits above, they need
            // _motionController to be set.
            get
            {
                return _motionController.UnitsConverter.GetPositionUserValue(_motionController.ConfigHelperSync.ThresholdsSettings.PositionWindowMinValue);
            }
        }

        /// <summary>
        /// Gets the maximum value for the PositionWindow parameter.
        /// </summary>
        public double PositionWindowMaxValue
        {
            get
            {
                return _motionController.UnitsConverter.GetPositionUserValue(_motionController.ConfigHelperSync.ThresholdsSettings.PositionWindowMaxValue);
            }
        }

        /// <summary>
        /// Gets the minimum value for the PositionWindowTime parameter.
        /// </summary>
        public double PositionWindowTimeMinValue
        {
            get
            {
                return _motionController.UnitsConverter.GetPositionUserValue(_motionController.ConfigHelperSync.ThresholdsSettings.PositionWindowTimeMinValue);
            }
        }

        /// <summary>
        /// Gets the maximum value for the PositionWindowTime parameter.
        /// </summary>
        public double PositionWindowTimeMaxValue
        {
            get
            {
                return _motionController.UnitsConverter.GetPositionUserValue(_motionController.ConfigHelperSync.ThresholdsSettings.PositionWindowTimeMaxValue);
            }
        }

        /// <summary>
        /// Gets the minimum value for the ErrorWindow parameter.
        /// </summary>
        public double ErrorWindowMinValue
        {
            get
            {
                return _motionController.UnitsConverter.GetPositionUserValue(_motionController.ConfigHelperSync.ThresholdsSettings.ErrorWindowMinValue);
            }
        }

        /// <summary>
        /// Gets the maximum value for the ErrorWindow parameter.
        /// </summary>
        public double ErrorWindowMaxValue
        {
            get
            {
                return _motionController.UnitsConverter.GetPositionUserValue(_motionController.ConfigHelperSync.ThresholdsSettings.ErrorWindowMaxValue);
            }
        }

        /// <summary>
        /// Gets the minimum value for the ErrorTimeout parameter.
        /// </summary>
        public ushort ErrorTimeoutMinValue
        {
            // The error timeout bounds are returned as stored, with no unit conversion.
            get
            {
                return _motionController.ConfigHelperSync.ThresholdsSettings.ErrorTimeoutMinValue;
            }
        }

        /// <summary>
        /// Gets the maximum value for the ErrorTimeout parameter.
        /// </summary>
        public ushort ErrorTimeoutMaxValue
        {
            get
            {
                return _motionController.ConfigHelperSync.ThresholdsSettings.ErrorTimeoutMaxValue;
            }
        }

        /// <summary>
        /// Only IsShuntEnabled is saved to XML and written to 0x2103:01. This flag is set to its
        /// opposite when a file is loaded.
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
                // Setting this does not change IsShuntDisabled; the constructor and the file load
                // set the two as opposites.
                _bIsShuntEnabled = value;
                OnPropertyChanged("IsShuntEnabled");
            }
        }

        /// <summary>
        /// Written to 0x2103:04 only for SMI22. A file load assigns the field directly, so no
        /// change notification is raised for the loaded value.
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

        /// <summary>
        /// Written to 0x2103:03 only for SMI22. Like the threshold, it is restored straight into
        /// the field on a file load.
        /// </summary>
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
        /// Set from the product code at construction and not saved to XML. A loaded file keeps its
        /// shunt values, but whether they are written depends on the connected product.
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

        #region MinimumTorque

        /// <summary>
        /// The getter reads the limit from _motionLimits in drive units and converts it to user
        /// units. The setter converts back, stores the value in that settings object and at once
        /// writes the whole MotionLimits category. Each edit therefore reaches the drive without
        /// waiting for LoadProgram. It raises no change notification.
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
        /// Gets the minimum value for MinimumTorque parameter.
        /// </summary>
        public double MinimumTorqueMinValue
        {
            // The bounds are read through ConfigHelperSync and converted to user torque units on
            // every get.
            get
            {
                return _motionController.UnitsConverter.GetTorqueUserValue(_motionController.ConfigHelperSync.MotionLimitsSettings.MinimumTorqueMinValue);
            }
        }

        /// <summary>
        /// Gets the maximum value for MinimumTorque parameter.
        /// </summary>
        public double MinimumTorqueMaxValue
        {
            get
            {
                return _motionController.UnitsConverter.GetTorqueUserValue(_motionController.ConfigHelperSync.MotionLimitsSettings.MinimumTorqueMaxValue);
            }
        }

        /// <summary>
        /// Returns if the torque's are integers or not.
        /// </summary>
        public bool IsIntegerTorque
        {
            get
            {
                return _motionController.UnitsConverter.IsIntegerTorque();
            }
        }

        /// <summary>
        /// The unit label is taken from the static UnitsConverter helper for this controller and
        /// recomputed on every get.
        /// </summary>
        public string TorqueUnits
        {
            get
            {
                return UnitsConverter.GetTorqueUnits(_motionController);
            }
        }

        #endregion

        #region MaximumTorque

        /// <summary>
        /// Same path as MinimumTorque, for the maximum limit. Either setter rewrites the full
        /// MotionLimits category.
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

        /// <summary>
        /// Gets the minimum value for MaximumTorque parameter.
        /// </summary>
        public double MaximumTorqueMinValue
        {
            get
            {
                return _motionController.UnitsConverter.GetTorqueUserValue(_motionController.ConfigHelperSync.MotionLimitsSettings.MaximumTorqueMinValue);
            }
        }

        /// <summary>
        /// Gets the maximum value for MaximumTorque parameter.
        /// </summary>
        public double MaximumTorqueMaxValue
        {
            get
            {
                return _motionController.UnitsConverter.GetTorqueUserValue(_motionController.ConfigHelperSync.MotionLimitsSettings.MaximumTorqueMaxValue);
            }
        }
        #endregion

        #endregion

        #region Convert

        /// <summary>
        /// Starts with all sixteen bits set and clears bits 0 to 5 for each input marked active
        /// low, then returns the word as a decimal string. For example, IN2 and IN5 active low
        /// clear 0x02 and 0x10, which gives 0xFFED, written as 65517. The binary string literals
        /// parse to the masks 1, 2, 4, 8, 16 and 32.
        /// </summary>
        private string GetPolarityDriverValue()
        {
            ushort outputs = 0xFFFF;        //All the other registers to active high

            // The complement is taken on an int and then cast back to ushort. The upper bits of
            // the mask stay set, so only the chosen bit is cleared.
            if (!_isIN1HighActive)
                outputs = (ushort)(outputs & ~System.Convert.ToUInt16("000001", 2));
            if (!_isIN2HighActive)
                outputs = (ushort)(outputs & ~System.Convert.ToUInt16("000010", 2));
            if (!_isIN3HighActive)
                outputs = (ushort)(outputs & ~System.Convert.ToUInt16("000100", 2));
            if (!_isIN4HighActive)
                outputs = (ushort)(outputs & ~System.Convert.ToUInt16("001000", 2));
            if (!_isIN5HighActive)
                outputs = (ushort)(outputs & ~System.Convert.ToUInt16("010000", 2));
            if (!_isIN6HighActive)
                outputs = (ushort)(outputs & ~System.Convert.ToUInt16("100000", 2));

            return outputs.ToString();
        }

        /// <summary>
        /// Converts mNm to the drive's native torque units and returns the result's default string,
        /// without rounding here.
        /// </summary>
        private string GetNativeTorqueFrom_mNm(double torque_mNm)
        {
            return _motionController.UnitsConverter.torqueUserToNative(torque_mNm, "mNm").ToString();
        }

        /// <summary>
        /// Converts a torque in mNm exactly as GetNativeTorqueFrom_mNm does. LoadProgram uses it
        /// for the continuous and peak torque registers.
        /// </summary>
        private string GetNativeCurrentFrom_mNm(double torque_mNm)
        {
            return _motionController.UnitsConverter.torqueUserToNative(torque_mNm, "mNm").ToString();
        }

        /// <summary>
        /// Converts from native units to mNm, rounded to a whole number with Math.Round's default
        /// round-half-to-even rule, so 12.5 gives 12 and 13.5 gives 14.
        /// </summary>
        private string GetmNmCurrentFrom_Native(double current_native)
        {
            return Math.Round(_motionController.UnitsConverter.torqueNativeToUser(current_native, "mNm"), 0).ToString();
        }

        /// <summary>
        /// Turns microseconds into counts of the frequency held in the cached SyncValue of
        /// 0x2A1F:01, without a network read. The count is the time in seconds times that
        /// frequency, rounded. With a frequency of 20000 and 50 us, 50e-6 times 20000 gives 1.
        /// </summary>
        private string GetActiveCountsFrom_us(double time_us)
        {
            uint PWMfreq = DataConverter.getNumericValueU32(_motionController.getObjectByIndex("0x2A1F", "0x01").SyncValue);

            return Math.Round(time_us * Math.Pow(10, -6) * PWMfreq, 0).ToString();
        }

        /// <summary>
        /// Divides the cached value of 0x2A0B:01 by the given frequency and rounds the result; with
        /// 20000 and 400 Hz the result is 50. Because time_Hz is a double the division is floating
        /// point, so a zero argument does not throw.
        /// </summary>
        private string GetActiveCountsFrom_Hz(double time_Hz)
        {
            uint PWMfreq = DataConverter.getNumericValueU32(_motionController.getObjectByIndex("0x2A0B", "0x01").SyncValue);

            return Math.Round(PWMfreq / time_Hz, 0).ToString();
        }

        /// <summary>
        /// The velocity and acceleration conversions pass the fixed unit names rpm and rpm/s to
        /// UnitsConverter and return the unrounded result's string.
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
        /// Converts mA to the drive's rated current units, rounded to a whole number.
        /// GetmACurrentFrom_native is its inverse and also rounds.
        /// </summary>
        private string GetNativeCurrentFrom_mA(double current_mA)
        {
            return Math.Round(_motionController.UnitsConverter.currentValueToRated(current_mA), 0).ToString();
        }

        private string GetmACurrentFrom_native(double current_native)
        {
            return Math.Round(_motionController.UnitsConverter.currentRatedToValue(current_native), 0).ToString();
        }

        #endregion



        /// <summary>
        /// Looks up the object, sets its value as a string, writes it to the drive with
        /// confirmation, and then records it as the controller's network value. Every register
        /// write in LoadProgram and LoadApplicationSettings goes through here, so any exception
        /// from these steps reaches the caller. LoadProgram catches such exceptions;
        /// LoadApplicationSettings does not.
        /// </summary>
        private void WriteRegister(string index, string subindex, string value)
        {
            MCObject obj = _motionController.getObjectByIndex(index, subindex);
            obj.Value = value;
            _motionController.writeMCObjectToNetworkConfirmed(obj);
            _motionController.setControllerNetworkValue(obj);
        }

        #region Implementation A virtual from ProgramaViewModel

        /// <summary>
        /// The title text comes from the P101 resource string.
        /// </summary>
        public override string GetProgramTitle()
        {
            return ResourceTexts.P101;
        }


        /// <summary>
        /// Loads the program configuration in the MC.
        /// </summary>
        public override void LoadProgram()
        {
            // Drive-information polling is switched off for the whole load and back on after the
            // try block. An error inside the try is shown to the user, and the method still
            // reaches that last line.
            Statusbar.Instance.CanPoolDriveInformation = false;

            // The base load runs before any of this program's registers are written.
            base.LoadProgram();

            if (_motionController != null)
            {
                try
                {
                    // The drive is brought to SwitchOnDisabled unless it is already there or in
                    // ReadyToSwitchOn, so the writes below happen in one of those two states.
                    EStateMachineStatusManaged driveStatus = _motionController.getCurrentState();
                    if (driveStatus != EStateMachineStatusManaged.SwitchOnDisabled && driveStatus != EStateMachineStatusManaged.ReadyToSwitchOn)
                    {
                         _motionController.setStateMachine(EStateMachineStatusManaged.SwitchOnDisabled);
                    }

                    // Model parameters.
                    WriteRegister("0x2702", "0x03",     GetNativeCurrentFrom_mNm(_u32ContinuousTorque));
                    // Torque registers receive native units, the window and threshold registers
                    // raw values, and 0x6073 rated current units. The temperature and
                    // minimum-voltage fields are already in thousandths and are only rounded to
                    // int.
                    WriteRegister("0x2702", "0x01",     GetNativeCurrentFrom_mNm(_dPeakTorque));
                    WriteRegister("0x2702", "0x02",     _u16PeakTime.ToString());
                    WriteRegister("0x6067", "0x00",     _dVelocityWindow.ToString());
                    WriteRegister("0x6068", "0x00",     _u16VelocityWindowTime.ToString());
                    WriteRegister("0x6065", "0x00",     _dVelocityThreshold.ToString());
                    WriteRegister("0x6066", "0x00",     _u16VelocityThresholdTime.ToString());
                    WriteRegister("0x6073", "0x00",     GetNativeCurrentFrom_mA(_dMaxCurrent));
                    WriteRegister("0x20C2", "0x02",     Convert.ToInt32(_dMaximumSWTemperature).ToString());
                    WriteRegister("0x20C2", "0x03",     Convert.ToInt32(_dMinimumSWTemperature).ToString());
                    WriteRegister("0x2101", "0x02",     Convert.ToInt32(SWVoltage * 1000).ToString());
                    WriteRegister("0x2101", "0x03",     Convert.ToInt32(_dMinimumSWVoltage).ToString());
                    WriteRegister("0x2500", "0x01",     _u32ProportionalGain.ToString());
                    WriteRegister("0x2500", "0x02",     _u32IntegralGain.ToString());
                    WriteRegister("0x2500", "0x03",     _u32DerivativeGain.ToString());

                    // The three shunt registers are written only for an SMI22 product; the enabled
                    // flag goes out as 1 or 0.
                    if(IsSmi22)
                    {
                        WriteRegister("0x2103", "0x01", (_bIsShuntEnabled ? 1 : 0).ToString());
                        WriteRegister("0x2103", "0x04", _shuntBallastThreshold.ToString());
                        WriteRegister("0x2103", "0x03", _shuntHysteresis.ToString());
                    }

                    // Program parameters.
                    if(_outputsViewModel.IsType5Checked)
                    {
                        // The output type number goes to 0x2C00:01, and subindexes 2 to 5 carry
                        // its parameters. Types 5 and 6 set all four to zero, which clears values
                        // left by an earlier type. The first checked type from 5 to 9 is used; if
                        // none is checked, these registers are left unchanged.
                        WriteRegister("0x2C00", "0x01", "5");
                        WriteRegister("0x2C00", "0x02", "0");
                        WriteRegister("0x2C00", "0x03", "0");
                        WriteRegister("0x2C00", "0x04", "0");
                        WriteRegister("0x2C00", "0x05", "0");
                    }
                    else if(_outputsViewModel.IsType6Checked)
                    {
                        WriteRegister("0x2C00", "0x01", "6");
                        WriteRegister("0x2C00", "0x02", "0");
                        WriteRegister("0x2C00", "0x03", "0");
                        WriteRegister("0x2C00", "0x04", "0");
                        WriteRegister("0x2C00", "0x05", "0");
                    }
                    else if(_outputsViewModel.IsType7Checked)
                    {
                        WriteRegister("0x2C00", "0x01", "7");
                        WriteRegister("0x2C00", "0x02", "0");
                        WriteRegister("0x2C00", "0x03", "0");
                        // Type 7 writes its PWM frequency, converted to a count by
                        // GetActiveCountsFrom_Hz, to subindex 4 and its torque in native units to
                        // subindex 5. Type 8 does the same with its own values.
                        WriteRegister("0x2C00", "0x04", GetActiveCountsFrom_Hz(_outputsViewModel.T7O2PWMFreq));
                        WriteRegister("0x2C00", "0x05", GetNativeTorqueFrom_mNm(_outputsViewModel.T7O2S2Torque));
                    }
                    else if(_outputsViewModel.IsType8Checked)
                    {
                        WriteRegister("0x2C00", "0x01", "8");
                        WriteRegister("0x2C00", "0x02", "0");
                        WriteRegister("0x2C00", "0x03", "0");
                        WriteRegister("0x2C00", "0x04", GetActiveCountsFrom_Hz(_outputsViewModel.T8O2PWMFreq));
                        WriteRegister("0x2C00", "0x05", GetNativeTorqueFrom_mNm(_outputsViewModel.T8O2S2Torque));
                    }
                    else if(_outputsViewModel.IsType9Checked)
                    {
                        WriteRegister("0x2C00", "0x01", "9");
                        // Type 9 uses subindex 2 alone, for its pulse time converted from
                        // microseconds to counts.
                        WriteRegister("0x2C00", "0x02", GetActiveCountsFrom_us(_outputsViewModel.T9O1Pulse));
                        WriteRegister("0x2C00", "0x03", "0");
                        WriteRegister("0x2C00", "0x04", "0");
                        WriteRegister("0x2C00", "0x05", "0");
                    }

                    // Polarity
                    WriteRegister("0x2A02", "0x01", GetPolarityDriverValue());

                    // Ranges e1,e2,e3,e4.
                    WriteRegister("0x2C00", "0x1F", (_E1Position).ToString());
                    // Positions are written with the double's default string. Speed, acceleration
                    // and deceleration go through the native-unit conversions.
                    WriteRegister("0x2C00", "0x20", GetNativeVelocityFrom_rpm(_E1Speed));

                    WriteRegister("0x2C00", "0x21", GetNativeAccelerationFrom_rpm_s(_E1Acceleration));
                    WriteRegister("0x2C00", "0x22", GetNativeAccelerationFrom_rpm_s(_E1Deceleration));

                    WriteRegister("0x2C00", "0x23", (_E2Position).ToString());
                    WriteRegister("0x2C00", "0x24", GetNativeVelocityFrom_rpm(_E2Speed));

                    WriteRegister("0x2C00", "0x25", GetNativeAccelerationFrom_rpm_s(_E2Acceleration));
                    WriteRegister("0x2C00", "0x26", GetNativeAccelerationFrom_rpm_s(_E2Deceleration));

                    WriteRegister("0x2C00", "0x27", (_E3Position).ToString());
                    WriteRegister("0x2C00", "0x28", GetNativeVelocityFrom_rpm(_E3Speed));

                    WriteRegister("0x2C00", "0x29", GetNativeAccelerationFrom_rpm_s(_E3Acceleration));
                    WriteRegister("0x2C00", "0x2A", GetNativeAccelerationFrom_rpm_s(_E3Deceleration));

                    WriteRegister("0x2C00", "0x2B", (_E4Position).ToString());
                    WriteRegister("0x2C00", "0x2C", GetNativeVelocityFrom_rpm(_E4Speed));

                    WriteRegister("0x2C00", "0x2D", GetNativeAccelerationFrom_rpm_s(_E4Acceleration));
                    WriteRegister("0x2C00", "0x2E", GetNativeAccelerationFrom_rpm_s(_E4Deceleration));

                    // Homing.
                    if (_isHoming1Checked)
                    {
                        // Homing choice 1 writes method 16 with zero offsets, speed and torque and
                        // a fixed 300000 timeout. Only the approach speed comes from the settings.
                        WriteRegister("0x2C00", "0x0A", "16");
                        WriteRegister("0x2C00", "0x0B", (0).ToString());

                        WriteRegister("0x2C00", "0x0C", (0).ToString());

                        WriteRegister("0x2C00", "0x0D", (0).ToString());

                        WriteRegister("0x2C00", "0x0E", (0).ToString());

                        WriteRegister("0x2C00", "0x0F", Math.Round(300000.0, 0).ToString());

                        WriteRegister("0x2C00", "0x10", GetNativeVelocityFrom_rpm(_approachSpeed));
                    }
                    else if (_isHoming2Checked)
                    {
                        // Choice 2 writes method 3 or 2 depending on the direction and uses only
                        // the first offset. The timeout is HomingMaxTime times 1000, rounded, so
                        // 300 becomes 300000.
                        WriteRegister("0x2C00", "0x0A", (_homingDirectionRotation? "3" : "2"));
                        WriteRegister("0x2C00", "0x0B", (_homingOffset1).ToString());

                        WriteRegister("0x2C00", "0x0C", (0).ToString());

                        WriteRegister("0x2C00", "0x0D", GetNativeVelocityFrom_rpm(_homingSpeed));

                        WriteRegister("0x2C00", "0x0E", GetNativeTorqueFrom_mNm(_homingTorque));

                        WriteRegister("0x2C00", "0x0F", Math.Round(_homingMaxTime * 1000.0, 0).ToString());

                        WriteRegister("0x2C00", "0x10", GetNativeVelocityFrom_rpm(_approachSpeed));
                    }
                    else if (_isHoming3Checked)
                    {
                        // Choice 3 writes method 5 or 4 and uses both offsets; otherwise it
                        // matches choice 2.
                        WriteRegister("0x2C00", "0x0A", (_homingDirectionRotation? "5" : "4"));
                        WriteRegister("0x2C00", "0x0B", (_homingOffset1).ToString());

                        WriteRegister("0x2C00", "0x0C", (_homingOffset2).ToString());

                        WriteRegister("0x2C00", "0x0D", GetNativeVelocityFrom_rpm(_homingSpeed));

                        WriteRegister("0x2C00", "0x0E", GetNativeTorqueFrom_mNm(_homingTorque));

                        WriteRegister("0x2C00", "0x0F", Math.Round(_homingMaxTime * 1000.0, 0).ToString());

                        WriteRegister("0x2C00", "0x10", GetNativeVelocityFrom_rpm(_approachSpeed));
                    }

                    // 0x2C10 subindex 3 is set to 3 before the commit and subindex 1 after it.
                    // LoadApplicationSettings sets both to 0 and commits before it restores a
                    // file. Keep this order when changing either method.
                    WriteRegister("0x2C10", "0x03", "3");

                    _motionController.CommitParameters();

                    WriteRegister("0x2C10", "0x01", "3");

                    // Motor.
                    CategoryHelper.ReadParametersFromCategory(Category.Motor, _motionController);
                    // Together with the Motor read above, these reads refresh the controller's
                    // category settings from the drive after the commit.
                    CategoryHelper.ReadParametersFromCategory(Category.SystemProtections, _motionController);
                    CategoryHelper.ReadParametersFromCategory(Category.SystemProtections, _motionController);
                    CategoryHelper.ReadParametersFromCategory(Category.MotionThresholds, _motionController);
                    CategoryHelper.ReadParametersFromCategory(Category.PositionLoop, _motionController);
                    CategoryHelper.ReadParametersFromCategory(Category.IO, _motionController);

                }
                catch (Exception ex)
                {
                    // An exception from the state change, a write, the commit or a read-back skips
                    // the remaining steps and is shown with a formatted message. Registers already
                    // written keep their new values.
                    MCManagerClass.ShowError("Error loading program." + Environment.NewLine + ErrorManager.GetFormattedErrorMessage(ex.Message));
                }
            }

            Statusbar.Instance.CanPoolDriveInformation = true;
        }

        /// <summary>
        /// Writes each setting as a child element, using its property value's current-culture
        /// string. LoadApplicationSettings matches elements by name, so the order here does not
        /// matter to it. Voltage and temperature limits are saved in whole units through their
        /// properties. ContinuousTorqueMaximum, PeakTorqueMaximum, HomingTorqueMaximum and IsSmi22
        /// are not saved.
        /// </summary>
        public override void SaveApplicationSettings(XmlWriter xmlWriter)
        {
            xmlWriter.WriteElementString("ProjectName", ProjectName);

            xmlWriter.WriteElementString("IsIN1HighActive", IsIN1HighActive.ToString());
            xmlWriter.WriteElementString("IsIN2HighActive", IsIN2HighActive.ToString());
            xmlWriter.WriteElementString("IsIN3HighActive", IsIN3HighActive.ToString());
            xmlWriter.WriteElementString("IsIN4HighActive", IsIN4HighActive.ToString());
            xmlWriter.WriteElementString("IsIN5HighActive", IsIN5HighActive.ToString());
            xmlWriter.WriteElementString("IsIN6HighActive", IsIN6HighActive.ToString());

            xmlWriter.WriteElementString("E1Position", E1Position.ToString());
            xmlWriter.WriteElementString("E2Position", E2Position.ToString());
            xmlWriter.WriteElementString("E3Position", E3Position.ToString());
            xmlWriter.WriteElementString("E4Position", E4Position.ToString());

            xmlWriter.WriteElementString("E1Speed", E1Speed.ToString());
            xmlWriter.WriteElementString("E2Speed", E2Speed.ToString());
            xmlWriter.WriteElementString("E3Speed", E3Speed.ToString());
            xmlWriter.WriteElementString("E4Speed", E4Speed.ToString());

            xmlWriter.WriteElementString("E1Acceleration", E1Acceleration.ToString());
            xmlWriter.WriteElementString("E2Acceleration", E2Acceleration.ToString());
            xmlWriter.WriteElementString("E3Acceleration", E3Acceleration.ToString());
            xmlWriter.WriteElementString("E4Acceleration", E4Acceleration.ToString());

            xmlWriter.WriteElementString("E1Deceleration", E1Deceleration.ToString());
            xmlWriter.WriteElementString("E2Deceleration", E2Deceleration.ToString());
            xmlWriter.WriteElementString("E3Deceleration", E3Deceleration.ToString());
            xmlWriter.WriteElementString("E4Deceleration", E4Deceleration.ToString());

            xmlWriter.WriteElementString("IsHoming1Checked", IsHoming1Checked.ToString());
            xmlWriter.WriteElementString("IsHoming2Checked", IsHoming2Checked.ToString());
            xmlWriter.WriteElementString("IsHoming3Checked", IsHoming3Checked.ToString());

            xmlWriter.WriteElementString("HomingOffset1", HomingOffset1.ToString());
            xmlWriter.WriteElementString("HomingOffset2", HomingOffset2.ToString());

            xmlWriter.WriteElementString("HomingSpeed", HomingSpeed.ToString());
            xmlWriter.WriteElementString("HomingTorque", HomingTorque.ToString());
            xmlWriter.WriteElementString("ApproachSpeed", ApproachSpeed.ToString());
            xmlWriter.WriteElementString("HomingMaxTime", HomingMaxTime.ToString());
            xmlWriter.WriteElementString("HomingDirectionRotation", HomingDirectionRotation.ToString());

            // All five output-type flags are saved, so a load can restore a state with several of
            // them true; LoadProgram then takes the first.
            xmlWriter.WriteElementString("OutputIsType5Checked", _outputsViewModel.IsType5Checked.ToString());
            xmlWriter.WriteElementString("OutputIsType6Checked", _outputsViewModel.IsType6Checked.ToString());
            xmlWriter.WriteElementString("OutputIsType7Checked", _outputsViewModel.IsType7Checked.ToString());
            xmlWriter.WriteElementString("OutputIsType8Checked", _outputsViewModel.IsType8Checked.ToString());
            xmlWriter.WriteElementString("OutputIsType9Checked", _outputsViewModel.IsType9Checked.ToString());

            xmlWriter.WriteElementString("OutputT7O2PWMFreq", _outputsViewModel.T7O2PWMFreq.ToString());
            xmlWriter.WriteElementString("OutputT7O2S2Torque", _outputsViewModel.T7O2S2Torque.ToString());
            xmlWriter.WriteElementString("OutputT8O2PWMFreq", _outputsViewModel.T8O2PWMFreq.ToString());
            xmlWriter.WriteElementString("OutputT8O2S2Torque", _outputsViewModel.T8O2S2Torque.ToString());
            xmlWriter.WriteElementString("OutputT9O1Pulse", _outputsViewModel.T9O1Pulse.ToString());

            xmlWriter.WriteElementString("ContinuousTorque", ContinuousTorque.ToString());
            xmlWriter.WriteElementString("PeakTorque", PeakTorque.ToString());

            xmlWriter.WriteElementString("PeakTime", PeakTime.ToString());

            xmlWriter.WriteElementString("PositionWindow", PositionWindow.ToString());
            xmlWriter.WriteElementString("PositionWindowTime", PositionWindowTime.ToString());

            xmlWriter.WriteElementString("PositionThreshold", PositionThreshold.ToString());
            xmlWriter.WriteElementString("PositionThresholdTime", PositionThresholdTime.ToString());

            xmlWriter.WriteElementString("MaxCurrent", MaxCurrent.ToString());


            xmlWriter.WriteElementString("MinimumSWVoltage", MinimumSWVoltage.ToString());
            xmlWriter.WriteElementString("MaximumSWVoltage", MaximumSWVoltage.ToString());

            xmlWriter.WriteElementString("MinimumSWTemperature", MinimumSWTemperature.ToString());
            xmlWriter.WriteElementString("MaximumSWTemperature", MaximumSWTemperature.ToString());

            xmlWriter.WriteElementString("ProportionalGain", ProportionalGain.ToString());
            xmlWriter.WriteElementString("IntegralGain", IntegralGain.ToString());
            xmlWriter.WriteElementString("DerivativeGain", DerivativeGain.ToString());
            xmlWriter.WriteElementString("SWVoltage", SWVoltage.ToString());

            // Shunt values are saved for every product. Only the enabled flag is stored, since the
            // disabled flag is restored as its opposite.
            xmlWriter.WriteElementString("ShuntEnabled", _bIsShuntEnabled.ToString());
            xmlWriter.WriteElementString("ShuntBallastThreshold", _shuntBallastThreshold.ToString());
            xmlWriter.WriteElementString("ShuntHysteresis", _shuntHysteresis.ToString());

        }

        /// <summary>
        /// Before the file is read, 0x2C10 subindexes 3 and 1 are set to 0 and committed, the
        /// reverse of what LoadProgram sets. These writes are outside any try block, so a failure
        /// reaches the caller before any setting is read.
        /// </summary>
        public override void LoadApplicationSettings(XmlReader xmlReader)
        {
            WriteRegister("0x2C10", "0x03", "0");
            WriteRegister("0x2C10", "0x01", "0");

            _motionController.CommitParameters();

            // The loop moves one node per pass and dispatches on the element name, using the
            // public setters so change notifications fire. It ends when the reader is on an end
            // tag at the top of a pass. An element whose name matches no branch here is stepped
            // into node by node, so its own end tag also ends the loop.
            while (xmlReader.NodeType != XmlNodeType.EndElement)
            {
                xmlReader.Read();

                if (xmlReader.Name == "ProjectName")
                {
                    // GetValueForNode leaves the reader one node past the element's end tag.
                    ProjectName = GetValueForNode(xmlReader);
                }
                else if (xmlReader.Name == "IsIN1HighActive")
                {
                    // Boolean and numeric values are parsed with the current culture, matching the
                    // ToString calls in SaveApplicationSettings. A value that fails to parse
                    // throws out of this method, with the settings read before it already applied.
                    IsIN1HighActive = bool.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "IsIN2HighActive")
                {
                    IsIN2HighActive = bool.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "IsIN3HighActive")
                {
                    IsIN3HighActive = bool.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "IsIN4HighActive")
                {
                    IsIN4HighActive = bool.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "IsIN5HighActive")
                {
                    IsIN5HighActive = bool.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "IsIN6HighActive")
                {
                    IsIN6HighActive = bool.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "E1Position")
                {
                    E1Position = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "E2Position")
                {
                    E2Position = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "E3Position")
                {
                    E3Position = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "E4Position")
                {
                    E4Position = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "E1Speed")
                {
                    E1Speed = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "E2Speed")
                {
                    E2Speed = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "E3Speed")
                {
                    E3Speed = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "E4Speed")
                {
                    E4Speed = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "E1Acceleration")
                {
                    E1Acceleration = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "E2Acceleration")
                {
                    E2Acceleration = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "E3Acceleration")
                {
                    E3Acceleration = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "E4Acceleration")
                {
                    E4Acceleration = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "E1Deceleration")
                {
                    E1Deceleration = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "E2Deceleration")
                {
                    E2Deceleration = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "E3Deceleration")
                {
                    E3Deceleration = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "E4Deceleration")
                {
                    E4Deceleration = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "IsHoming1Checked")
                {
                    IsHoming1Checked = bool.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "IsHoming2Checked")
                {
                    IsHoming2Checked = bool.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "IsHoming3Checked")
                {
                    IsHoming3Checked = bool.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "HomingOffset1")
                {
                    HomingOffset1 = int.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "HomingOffset2")
                {
                    HomingOffset2 = int.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "HomingSpeed")
                {
                    HomingSpeed = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "HomingTorque")
                {
                    HomingTorque = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "ApproachSpeed")
                {
                    ApproachSpeed = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "HomingMaxTime")
                {
                    HomingMaxTime = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "HomingDirectionRotation")
                {
                    HomingDirectionRotation = bool.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputIsType5Checked")
                {
                    // The output flags are assigned one by one through OutputsViewModel's setters,
                    // in the order they appear in the file.
                    _outputsViewModel.IsType5Checked = bool.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputIsType6Checked")
                {
                    _outputsViewModel.IsType6Checked = bool.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputIsType7Checked")
                {
                    _outputsViewModel.IsType7Checked = bool.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputIsType8Checked")
                {
                    _outputsViewModel.IsType8Checked = bool.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputIsType9Checked")
                {
                    _outputsViewModel.IsType9Checked = bool.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputT7O2PWMFreq")
                {
                    _outputsViewModel.T7O2PWMFreq = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputT7O2S2Torque")
                {
                    _outputsViewModel.T7O2S2Torque = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputT8O2PWMFreq")
                {
                    _outputsViewModel.T8O2PWMFreq = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputT8O2S2Torque")
                {
                    _outputsViewModel.T8O2S2Torque = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputT9O1Pulse")
                {
                    _outputsViewModel.T9O1Pulse = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "ContinuousTorque")
                {
                    ContinuousTorque = uint.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "PeakTorque")
                {
                    PeakTorque = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "PeakTime")
                {
                    PeakTime = ushort.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "PositionWindow")
                {
                    PositionWindow = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "PositionWindowTime")
                {
                    PositionWindowTime = ushort.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "PositionThreshold")
                {
                    PositionThreshold = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "PositionThresholdTime")
                {
                    PositionThresholdTime = ushort.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "MaxCurrent")
                {
                    MaxCurrent = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "MinimumSWVoltage")
                {
                    // These voltage and temperature elements hold whole units and pass through the
                    // scaling setters, which turn them back into thousandths.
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
                else if (xmlReader.Name == "SWVoltage")
                {
                    SWVoltage = double.Parse(GetValueForNode(xmlReader));
                }
                else if(xmlReader.Name == "ShuntEnabled")
                {
                    // Only the enabled flag is stored in the file; IsShuntDisabled is set to its opposite.
                    IsShuntEnabled = bool.Parse(GetValueForNode(xmlReader));
                    IsShuntDisabled = !IsShuntEnabled;
                }
                else if (xmlReader.Name == "ShuntBallastThreshold")
                {
                    // The shunt threshold and hysteresis are assigned straight to their fields, so
                    // bound views are not told about the new values.
                    _shuntBallastThreshold = int.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "ShuntHysteresis")
                {
                    _shuntHysteresis = int.Parse(GetValueForNode(xmlReader));
                }
            }
        }

        /// <summary>
        /// Reads forward until an end tag, keeping the value of the last text node seen, then reads
        /// once more so the caller resumes after that end tag. For an E1Position element holding
        /// -1000 it returns the string -1000. If no text node comes before the end tag, it returns
        /// an empty string.
        /// </summary>
        private string GetValueForNode(XmlReader xmlReader)
        {
            string ret = string.Empty;

            while (xmlReader.NodeType != XmlNodeType.EndElement)
            {
                xmlReader.Read();

                if (xmlReader.NodeType == XmlNodeType.Text)
                {
                    ret = xmlReader.Value;
                }
            }

            xmlReader.Read();

            return ret;
        }

        #endregion
    }
}
