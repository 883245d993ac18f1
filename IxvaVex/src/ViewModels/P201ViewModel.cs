/*
 * Keeps the settings of program P201 for one drive, lets the view edit them, and moves them to the
 * drive and to XML. The constructor reads the product code first. It then fills every field from
 * fixed defaults, from a per-product parameter table and, for a real drive, from object reads.
 * LoadProgram converts the fields to drive units, sends them one register at a time through
 * WriteRegister, commits, and then writes the application registers. SaveApplicationSettings
 * writes the fields as flat elements. LoadApplicationSettings first writes zero to the application
 * registers and then restores the fields from those elements.
 */
using IxvaVex.Resources;
using IxvaVex.ViewModels.ViewHelpers;
using MCLIB_NET;
using MCManager;
using MCManager.Models;
using System;
using System.Collections.ObjectModel;
using System.Xml;

namespace IxvaVex.ViewModels
{
    /// <summary>
    /// View model for program P201. It starts from defaults, takes current values from the drive or
    /// from the parameter table, writes them all in LoadProgram, and saves or loads them as XML.
    /// Voltage and temperature fields are kept ×1000, and their properties divide by 1000.
    /// </summary>
    internal class P201ViewModel : ProgramViewModel
    {
        #region Private attributes

        /// <summary>
        /// Component resource paths of the output pictures, one for each output type from 5 to 9.
        /// The field initializer and the constructor both choose the type 5 path, which matches the
        /// type 5 output that the constructor checks.
        /// </summary>
        public const string OUTPUT_5_IMAGE_SOURCE = @"/IxvaVex;component/Resources/Images/PositionP200/PositionP201/Outputs5.png";
        public const string OUTPUT_6_IMAGE_SOURCE = @"/IxvaVex;component/Resources/Images/PositionP200/PositionP201/Outputs6.png";
        public const string OUTPUT_7_IMAGE_SOURCE = @"/IxvaVex;component/Resources/Images/PositionP200/PositionP201/Outputs7.png";
        public const string OUTPUT_8_IMAGE_SOURCE = @"/IxvaVex;component/Resources/Images/PositionP200/PositionP201/Outputs8.png";
        public const string OUTPUT_9_IMAGE_SOURCE = @"/IxvaVex;component/Resources/Images/PositionP200/PositionP201/Outputs9.png";

        /// <summary>
        /// Assigned from outside after construction. LoadProgram sets its IsClockwiseDirection, so
        /// it must already be non-null when LoadProgram runs.
        /// </summary>
        public MonitoringViewModel monitoringViewModel;
        /// <summary>
        /// Created by the constructor with the same controller. It carries the output type flags
        /// and the PWM frequency, torque and pulse values that LoadProgram, SaveApplicationSettings
        /// and LoadApplicationSettings read and write.
        /// </summary>
        OutputsViewModel _outputsViewModel;

        /// <summary>
        /// Holds 0 until the constructor reads 0x1018/0x02. The same number also decides IsSmi22,
        /// and nothing changes it after the constructor.
        /// </summary>
        uint ProductCodeValue = 0;

        /// <summary>
        /// Path of the picture bound in the view. After construction it changes only through the
        /// OutputImageSource setter.
        /// </summary>
        string _outputImageSource = OUTPUT_5_IMAGE_SOURCE;

        // Inputs
        private bool _isIN1HighActive = true;
        private bool _isIN2HighActive = true;
        private bool _isIN3HighActive = true;
        private bool _isIN4HighActive = true;
        private bool _isIN5HighActive = true;
        private bool _isIN6HighActive = true;

        /// <summary>
        /// Profile speeds are in rpm, and accelerations and decelerations are in rpm/s. LoadProgram
        /// converts them with those unit names when it writes them to 0x2C00, subindices 0x20 to
        /// 0x26.
        /// </summary>
        private double _Profile1Speed = 500;
        private double _Profile2Speed = 2500;
        private double _Profile1Acceleration = 50;
        private double _Profile2Acceleration = 1000;
        private double _Profile1Deceleration = 50;
        private double _Profile2Deceleration = 1000;

        /// <summary>
        /// 4096 × 10 = 40960. LoadProgram writes it as decimal text to 0x2C00/0x28, and the
        /// Input5MaxValue and Input6MaxValue getters scale it by the resolution coefficient.
        /// </summary>
        private double _totalApplicationStroke = 4096 * 10;

        /// <summary>
        /// Must parse as a number. The input maximum getters divide by it, and LoadProgram writes
        /// its base-2 logarithm cut to an integer.
        /// </summary>
        private string _selectedResolutionCoefficient = "16";

        //Homing
        private bool _isHoming1Checked = true;
        /// <summary>
        /// The setters never clear the other homing flags, so more than one flag can be true.
        /// LoadProgram then acts only on the first true flag in the order 1 to 6.
        /// </summary>
        private bool _isHoming2Checked = false;
        private bool _isHoming3Checked = false;
        private bool _isHoming4Checked = false;
        private bool _isHoming5Checked = false;
        private bool _isHoming6Checked = false;
        /// <summary>
        /// When false, GetPolarityDriverValue clears one bit of the polarity word written to
        /// 0x2A02/0x01. No other part of LoadProgram reads it.
        /// </summary>
        bool _homingSwitchStatus = true;
        /// <summary>
        /// Written to the drive as plain integers with no unit conversion. Mode 2 uses only the
        /// first offset, modes 3 to 6 use both, and mode 1 writes zero for both.
        /// </summary>
        private int _homingOffset1 = 0;
        private int _homingOffset2 = 0;
        /// <summary>
        /// Both speeds are in rpm. HomingSpeed is written only for modes 2 to 6, while every mode
        /// writes ApproachSpeed.
        /// </summary>
        private double _homingSpeed = 100;
        private double _approachSpeed = 50;
        /// <summary>
        /// Replaced in the constructor by the table entry for the product code, for both node
        /// types. The drive reads do not change it.
        /// </summary>
        private double _homingTorqueMaximum = 100;
        private double _homingTorque = 100;
        /// <summary>
        /// Held in the units the user enters. Modes 2 to 6 multiply it by 1000 before writing, and
        /// mode 1 writes a fixed value in its place.
        /// </summary>
        private double _homingMaxTime = 300;
        /// <summary>
        /// Decides three things: true selects the odd homing code, gives the input maxima a
        /// positive sign, and makes LoadProgram set the monitor's IsClockwiseDirection to false.
        /// </summary>
        private bool _homingDirectionRotation = false;

        //Protections
        private uint _u32ContinuousTorque = 100;
        /// <summary>
        /// The constructor replaces this field and _dPeakTorqueMaximum from the parameter table
        /// whatever the node type. The drive-read path does not touch them.
        /// </summary>
        private uint _u32ContinuousTorqueMaximum = 50;
        private double _dPeakTorque = 200;
        private double _dPeakTorqueMaximum = 100;
        /// <summary>
        /// Kept in drive units. The constructor reads it from 0x2702/0x02 on a real drive, and
        /// LoadProgram writes it back to the same object unchanged.
        /// </summary>
        private ushort _u16PeakTime = 2000;
        /// <summary>
        /// The velocity-named fields back PositionWindow, PositionThreshold and their times. On a
        /// real drive they hold the raw readings of 0x6065 to 0x6068, with no unit conversion in
        /// either direction.
        /// </summary>
        private double _dVelocityWindow = 50;
        private ushort _u16VelocityWindowTime = 10;
        private double _dVelocityThreshold = 50;
        private ushort _u16VelocityThresholdTime = 100;
        /// <summary>
        /// Unsigned. On a real drive it comes from a signed reading through text, and LoadProgram
        /// writes it raw to 0x2C00/0x1B.
        /// </summary>
        private uint _analogInputHisteresis = 2;
        /// <summary>
        /// Held in mA. The rated-current helpers convert it on both the read and the write, and
        /// both round to a whole number.
        /// </summary>
        private double _dMaxCurrent = 500;
        private double _dMinimumSWVoltage = 8000;
        private double _dMaximumSWVoltage = 240;
        private double _dMinimumSWTemperature = -40000;
        private double _dMaximumSWTemperature = 110000;
        private double _dSWVoltage = 240;

        /// <summary>
        /// Plain unsigned numbers. LoadProgram writes them unchanged to 0x2500, subindices 0x01,
        /// 0x02 and 0x03.
        /// </summary>
        private uint _u32ProportionalGain = 0;
        private uint _u32IntegralGain = 0;
        private uint _u32DerivativeGain = 0;

        /// <summary>
        /// Backing values for the input range properties. Each getter overwrites the two max
        /// fields. The two min fields stay 0 unless a setter changes them, and
        /// SaveApplicationSettings stores none of the four.
        /// </summary>
        private double _input5MaxValue = 0;
        private double _input5MinValue = 0;
        private double _input6MaxValue = 0;
        private double _input6MinValue = 0;

        /// <summary>
        /// Built once in the constructor with the six strings "2" to "64". All of them are powers
        /// of two, so LoadProgram's logarithm gives whole exponents from 1 to 6.
        /// </summary>
        private ObservableCollection<string> _resolutionCoefficientCombo;

        //Shunt

        private bool _bIsShuntDisabled = true;

        /// <summary>
        /// The constructor and LoadApplicationSettings set it to the opposite of _bIsShuntDisabled.
        /// The two property setters on their own do not keep the pair opposite.
        /// </summary>
        private bool _bIsShuntEnabled = false;
        //Ballast Threshold
        private int _shuntBallastThreshold;

        //Shunt Hysteresis
        private int _shuntHysteresis;

        //SMI22
        private bool _bIsSmi22 = false;

        /// <summary>
        /// Taken from ConfigHelper in the constructor. The MinimumTorque and MaximumTorque
        /// properties read and set its drive-unit torque values.
        /// </summary>
        private SettingsMotionLimits _motionLimits;
        /// <summary>
        /// Taken from ConfigHelper in the constructor. Only the real-drive path reads
        /// MotorRatedTorque from it.
        /// </summary>
        private SettingsMotor _motor;
        #endregion

        #region Class constructors

        /// <summary>
        /// The reads and table parses here can throw, and an exception leaves the constructor with
        /// no instance created. The product code must be read first, because every table lookup and
        /// the SMI22 choice depend on it.
        /// </summary>
        public P201ViewModel(MotionController motionController)
            : base(motionController)
        {
            // Reused for every object. Each block looks up the object, replaces it with the result
            // of the network read, and converts the returned Value with the width that object
            // needs.
            MCObject mcObject;

            // Initializes OutputsViewModel
            _outputsViewModel = new OutputsViewModel(motionController);

            //Detect SMI22

            mcObject = _motionController.getObjectByIndex("0x1018", "0x02");
            // The product code is read from the drive even for a virtual node. Its decimal text is
            // the key for every parameter table lookup below.
            mcObject = _motionController.readMCObjectFromNetwork(mcObject);
            // Kept as a number. The table lookups below pass its decimal text, so 14403 becomes
            // the key "14403".
            ProductCodeValue = DataConverter.getNumericValueU32(mcObject.Value);
            // A single instance serves all lookups below. Each lookup takes the product code text
            // and a parameter name and returns text that the caller parses.
            ParametersConverter parametersConverter = ParametersConverter.Instance;
            // Only this product code turns on the shunt settings through IsSmi22.
            if (ProductCodeValue == 14403)
            {
                _bIsSmi22 = true;
            }
            else
            {
                _bIsSmi22 = false;
            }

            // Initializes properties values for MVVM to work

            _outputsViewModel.IsType5Enabled = true;
            // All five output types are made available and type 5 is checked, which matches the
            // initial type 5 image.
            _outputsViewModel.IsType6Enabled = true;
            _outputsViewModel.IsType7Enabled = true;
            _outputsViewModel.IsType8Enabled = true;
            _outputsViewModel.IsType9Enabled = true;
            _outputsViewModel.IsType5Checked = true;
            _outputImageSource = OUTPUT_5_IMAGE_SOURCE;
            // _projName is declared outside this class. ProjectName reads and writes it.
            _projName = "P201";
            // These assignments repeat the field initializer values, so both node types start from
            // the same defaults. The table lookups and drive reads below then replace some of
            // them.
            _isIN1HighActive = true;
            _isIN2HighActive = true;
            _isIN3HighActive = true;
            _isIN4HighActive = true;
            _isIN5HighActive = true;
            _isIN6HighActive = true;
            _Profile1Speed = 500;
            _Profile2Speed = 2500;
            _Profile1Acceleration = 50;
            _Profile2Acceleration = 1000;
            _Profile1Deceleration = 50;
            _Profile2Deceleration = 1000;

            _totalApplicationStroke = 4096 * 10;
            _isHoming1Checked = true;
            _isHoming2Checked = false;
            _isHoming3Checked = false;
            _isHoming4Checked = false;
            _isHoming5Checked = false;
            _isHoming6Checked = false;
            _homingSwitchStatus = true;
            _homingOffset1 = 0;
            _homingOffset2 = 0;
            _homingSpeed = 100;
            _approachSpeed = 50;
            // Each table entry must be numeric text. A null or non-numeric entry makes Parse throw
            // out of the constructor.
            _homingTorqueMaximum = double.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "P200_HomingTorqueMaximum"));
            // Homing torque stays at 100 for both node types. It is read neither from the drive
            // nor from the table.
            _homingTorque = 100;
            _homingMaxTime = 300;
            _homingDirectionRotation = false;

            // uint.Parse throws on a negative or fractional entry, so this table entry must be a
            // whole non-negative number.
            _u32ContinuousTorqueMaximum = uint.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "P201_ContinuousTorqueMaximum"));
            _dPeakTorqueMaximum = double.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "P201_PeakTorqueMaximum"));
            // For a virtual node this table value stays the max current. A real drive replaces it
            // below with the converted reading of 0x6073.
            _dMaxCurrent = double.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "MaximumSystemCurrent"));
            // 8000 shows as 8 through MinimumSWVoltage. A real drive replaces it below.
            _dMinimumSWVoltage = 8000;
            // Stored exactly as the table gives it and shown through MaximumSWVoltage divided by
            // 1000. Neither node type reads it from the drive.
            _dMaximumSWVoltage = double.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "MaximumOverVoltageWarningLevel"));
            // For a virtual node it keeps the table value. A real drive overwrites it below
            // through the SWVoltage property.
            _dSWVoltage = double.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "OverVoltageWarningLevel"));
            _dMinimumSWTemperature = -40000;
            _dMaximumSWTemperature = 110000;
            _bIsShuntDisabled = true;
            _bIsShuntEnabled = false;
            // Taken for both node types, but only the real-drive branch reads from it.
            _motor = _motionController.ConfigHelper.MotorSettings;
                // A virtual node takes limits and gains from the parameter table and fixed
                // defaults. A real drive has them read from its objects below.
                if (_motionController.OnlineInfo.IsVirtualNode)
            {
                // The torque values use table keys with the P201 prefix, while the gains below use
                // keys with the P200 prefix.
                _u32ContinuousTorque = uint.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "P201_ContinuousTorque"));
                _dPeakTorque = double.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "P201_PeakTorque"));
                // Fixed defaults for a virtual node. A real drive reads each of these from its own
                // object instead.
                _u16PeakTime = 2000;
                _dVelocityWindow = 50;
                _u16VelocityWindowTime = 10;
                _dVelocityThreshold = 50;
                _u16VelocityThresholdTime = 100;
                _analogInputHisteresis = 2;


                // uint.Parse requires each gain entry to be a whole non-negative number.
                _u32ProportionalGain = uint.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "P200_ProportionalGain"));
                _u32IntegralGain = uint.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "P200_IntegralGain"));
                _u32DerivativeGain = uint.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "P200_DerativeGain"));
                // A virtual SMI22 starts with the shunt disabled and a fixed threshold and
                // hysteresis. For other drives the shunt ints stay 0.
                if (_bIsSmi22)
                {
                    _bIsShuntDisabled = true;
                    _bIsShuntEnabled = false;
                    // The threshold is stored as given and written unchanged to 0x2103/0x04. The
                    // hysteresis goes to 0x2103/0x03.
                    _shuntBallastThreshold = 78000;
                    _shuntHysteresis = 5;
                 }

            }
            else
            {

                //Reading  parameters from drive
                //Torque parameters
                _u32ContinuousTorque = _motor.MotorRatedTorque;

                // Peak torque arrives in native units, is converted to mNm and rounded to a whole
                // number, then parsed back to double.
                mcObject = _motionController.getObjectByIndex("0x2702", "0x01");
                // Every object below follows the same three steps: look it up, read it over the
                // network, and convert Value with the matching signed or unsigned width.
                mcObject = _motionController.readMCObjectFromNetwork(mcObject);
                _dPeakTorque = double.Parse(GetmNmCurrentFrom_Native(DataConverter.getNumericValueU16(mcObject.Value)));

                mcObject = _motionController.getObjectByIndex("0x2702", "0x02");
                mcObject = _motionController.readMCObjectFromNetwork(mcObject);
                // Stored as the raw U16 reading. LoadProgram writes it back unchanged.
                _u16PeakTime = DataConverter.getNumericValueU16(mcObject.Value);

                //Velocity parameters
                mcObject = _motionController.getObjectByIndex("0x6067", "0x00");
                mcObject = _motionController.readMCObjectFromNetwork(mcObject);
                // The U32 reading widens to a double with no unit conversion. The same holds for
                // the threshold read from 0x6065 below.
                _dVelocityWindow = DataConverter.getNumericValueU32(mcObject.Value);

                mcObject = _motionController.getObjectByIndex("0x6068", "0x00");
                mcObject = _motionController.readMCObjectFromNetwork(mcObject);
                // Both times are raw U16 readings. LoadProgram returns them to 0x6068 and 0x6066
                // as read.
                _u16VelocityWindowTime = DataConverter.getNumericValueU16(mcObject.Value);

                mcObject = _motionController.getObjectByIndex("0x6065", "0x00");
                mcObject = _motionController.readMCObjectFromNetwork(mcObject);
                _dVelocityThreshold = DataConverter.getNumericValueU32(mcObject.Value);

                mcObject = _motionController.getObjectByIndex("0x6066", "0x00");
                mcObject = _motionController.readMCObjectFromNetwork(mcObject);
                _u16VelocityThresholdTime = DataConverter.getNumericValueU16(mcObject.Value);

                mcObject = _motionController.getObjectByIndex("0x6073", "0x00");
                mcObject = _motionController.readMCObjectFromNetwork(mcObject);
                // The U16 native current is converted to mA and rounded. The text is then parsed
                // back to double, so the field holds a whole number of mA.
                _dMaxCurrent = double.Parse(GetmACurrentFrom_native(DataConverter.getNumericValueU16(mcObject.Value)));


                mcObject = _motionController.getObjectByIndex("0x2101", "0x03");
                mcObject = _motionController.readMCObjectFromNetwork(mcObject);
                _dMinimumSWVoltage = DataConverter.getNumericValueU32(mcObject.Value);

                mcObject = _motionController.getObjectByIndex("0x2101", "0x02");
                mcObject = _motionController.readMCObjectFromNetwork(mcObject);
                // The U32 reading is divided by 1000 as a double, so the remainder is
                // kept: 24500 becomes 24.5. The minimum read from 0x2101/0x03 above is stored
                // undivided.
                SWVoltage = DataConverter.getNumericValueU32(mcObject.Value) / 1000.0;

                mcObject = _motionController.getObjectByIndex("0x20C2", "0x03");
                mcObject = _motionController.readMCObjectFromNetwork(mcObject);
                // Temperatures are kept as read. The properties divide by 1000 for display.
                _dMinimumSWTemperature = DataConverter.getNumericValue32(mcObject.Value);

                mcObject = _motionController.getObjectByIndex("0x20C2", "0x02");
                mcObject = _motionController.readMCObjectFromNetwork(mcObject);
                // Read as a signed 32-bit value so that negative temperatures keep their sign. The
                // minimum above is read the same way.
                _dMaximumSWTemperature = DataConverter.getNumericValue32(mcObject.Value);

                mcObject = _motionController.getObjectByIndex("0x2C00", "0x1B");
                mcObject = _motionController.readMCObjectFromNetwork(mcObject);
                // The signed reading goes through text into uint, so a negative value makes
                // uint.Parse throw.
                _analogInputHisteresis = uint.Parse(DataConverter.getNumericValue32(mcObject.Value).ToString());

                //PID Gains

                mcObject = _motionController.getObjectByIndex("0x2500", "0x01");
                mcObject = _motionController.readMCObjectFromNetwork(mcObject);
                // The three gains are read as U32 and stored unchanged. LoadProgram writes them
                // back to the same subindices.
                _u32ProportionalGain = DataConverter.getNumericValueU32(mcObject.Value);
                mcObject = _motionController.getObjectByIndex("0x2500", "0x02");
                mcObject = _motionController.readMCObjectFromNetwork(mcObject);
                _u32IntegralGain = DataConverter.getNumericValueU32(mcObject.Value);
                mcObject = _motionController.getObjectByIndex("0x2500", "0x03");
                mcObject = _motionController.readMCObjectFromNetwork(mcObject);
                _u32DerivativeGain = DataConverter.getNumericValueU32(mcObject.Value);

                // Only an SMI22 drive has its shunt objects read. For any other drive the flags
                // keep the disabled values set earlier, and the threshold and hysteresis stay 0.
                if (_bIsSmi22)
                {
                    //Shunt
                    mcObject = _motionController.getObjectByIndex("0x2103", "0x01");
                    mcObject = _motionController.readMCObjectFromNetwork(mcObject);
                    // Only a value of exactly 1 counts as enabled. Any other value leaves the
                    // shunt disabled.
                    if (DataConverter.getNumericValueU8(mcObject.Value) == 1)
                    {
                        _bIsShuntDisabled = false;
                        _bIsShuntEnabled = true;
                    }
                    else
                    {
                        _bIsShuntDisabled = true;
                        _bIsShuntEnabled = false;
                    }

                    //Ballast Threshold

                    mcObject = _motionController.getObjectByIndex("0x2103", "0x04");
                    mcObject = _motionController.readMCObjectFromNetwork(mcObject);
                    // Read as a signed 32-bit value straight into the int field.
                    _shuntBallastThreshold = DataConverter.getNumericValue32(mcObject.Value);

                    //Shunt Hysteresis

                    mcObject = _motionController.getObjectByIndex("0x2103", "0x03");
                    mcObject = _motionController.readMCObjectFromNetwork(mcObject);
                    // The U8 reading widens to int unchanged, so a value read from the drive lies
                    // between 0 and 255.
                    _shuntHysteresis = DataConverter.getNumericValueU8(mcObject.Value);
                }


            }

            //MotionSettings
            _motionLimits = _motionController.ConfigHelper.MotionLimitsSettings;

            //Radio controls
            _resolutionCoefficientCombo = new ObservableCollection<string>()
            {
                "2",
                "4",
                "8",
                "16",
                "32",
                "64",
      };



            // Uses the same formulas as the Input5MaxValue and Input6MaxValue getters. With these
            // defaults they give -38400 and -2560.
            _selectedResolutionCoefficient = "16";
            // "16" gives 16.0. The two lines below then give 40960 × 15/16 and 40960 × 1/16, both
            // made negative because the direction defaults to false.
            double test = Convert.ToDouble(_selectedResolutionCoefficient);
            _input5MaxValue = _totalApplicationStroke * ((test - 1) / test) * (_homingDirectionRotation ? 1 : -1);
            // Both inputs start with a minimum of 0. Nothing derived changes them later.
            _input5MinValue = 0;
            _input6MaxValue = _totalApplicationStroke * ((1) / test) * (_homingDirectionRotation ? 1 : -1);
            _input6MinValue = 0;

        }

        #endregion

        #region Properties

        // Exposes the OutputsViewModel to XAML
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

        // Properties exposed to XAML
        public string ProjectName
        {
            // Backed by a field declared outside this class. LoadApplicationSettings restores it
            // from the ProjectName element without parsing it.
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
        /// The six input polarity flags are plain bound values. Each one is saved and restored
        /// through an XML element of the same name.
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

        public bool IsIN5HighActive
        {
            get { return _isIN5HighActive; }
            set { _isIN5HighActive = value; OnPropertyChanged(() => IsIN5HighActive); }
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
                OnPropertyChanged(() => IsIN6HighActive);
            }
        }

        /// <summary>
        /// Profile values stay in user units until LoadProgram converts them. The native numbers
        /// written therefore depend on the controller's unit settings at load time.
        /// </summary>
        public double Profile1Speed
        {
            get { return _Profile1Speed; }
            set
            {
                _Profile1Speed = value;
                OnPropertyChanged(() => Profile1Speed);
            }
        }
        public double Profile2Speed
        {
            get { return _Profile2Speed; }
            set
            {
                _Profile2Speed = value;
                OnPropertyChanged(() => Profile2Speed);
            }
        }

        public double Profile1Acceleration
        {
            get { return _Profile1Acceleration; }
            set
            {
                _Profile1Acceleration = value;
                OnPropertyChanged(() => Profile1Acceleration);
            }
        }
        public double Profile2Acceleration
        {
            get { return _Profile2Acceleration; }
            set
            {
                _Profile2Acceleration = value;
                OnPropertyChanged(() => Profile2Acceleration);
            }
        }

        public double Profile1Deceleration
        {
            get { return _Profile1Deceleration; }
            set
            {
                _Profile1Deceleration = value;
                OnPropertyChanged(() => Profile1Deceleration);
            }
        }
        public double Profile2Deceleration
        {
            get { return _Profile2Deceleration; }
            set
            {
                _Profile2Deceleration = value;
                OnPropertyChanged(() => Profile2Deceleration);
            }
        }

        //Input Stabilization


        public double TotalApplicationStroke
        {
            get
            {
                return _totalApplicationStroke;
            }

            set
            {
                _totalApplicationStroke = value;
                OnPropertyChanged(() => TotalApplicationStroke);
                // Input5MaxValue and Input6MaxValue are derived from stroke, coefficient and
                // direction, so each of those three setters raises both.
                OnPropertyChanged(() => Input5MaxValue);
                OnPropertyChanged(() => Input6MaxValue);
            }
        }

        /// <summary>
        /// A change here changes both input maxima, so their notices are raised too. LoadProgram
        /// writes (int)log2 of this value: "16" gives 4 and "64" gives 6. A value that is not a
        /// power of two is truncated, so "10" gives 3.
        /// </summary>
        public string SelectedResolutionCoefficient
        {
            get { return _selectedResolutionCoefficient; }
            set
            {
                _selectedResolutionCoefficient = value;
                OnPropertyChanged(() => SelectedResolutionCoefficient);
                OnPropertyChanged(() => Input5MaxValue);
                OnPropertyChanged(() => Input6MaxValue);
            }
        }

        //Homing Modes
        public bool IsHoming1Checked
        {
            // Each IsHomingNChecked flag is saved and restored on its own, so a file can restore
            // several true flags at once. LoadProgram still uses only the first true one.
            get
            {
                return _isHoming1Checked;
            }

            set
            {
                _isHoming1Checked = value;
                OnPropertyChanged(() => IsHoming1Checked);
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
                OnPropertyChanged(() => IsHoming2Checked);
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
                OnPropertyChanged(() => IsHoming3Checked);
            }
        }

        public bool IsHoming4Checked
        {
            get
            {
                return _isHoming4Checked;
            }

            set
            {
                _isHoming4Checked = value;
                OnPropertyChanged(() => IsHoming4Checked);
            }
        }

        public bool IsHoming5Checked
        {
            get
            {
                return _isHoming5Checked;
            }

            set
            {
                _isHoming5Checked = value;
                OnPropertyChanged(() => IsHoming5Checked);
            }
        }

        public bool IsHoming6Checked
        {
            get
            {
                return _isHoming6Checked;
            }

            set
            {
                _isHoming6Checked = value;
                OnPropertyChanged(() => IsHoming6Checked);
            }
        }

        /// <summary>
        /// Saved and restored by name. Its only effect on the drive is through the polarity word.
        /// </summary>
        public bool HomingSwitchStatus
        {
            get
            {
                return _homingSwitchStatus;
            }

            set
            {
                _homingSwitchStatus = value;
                OnPropertyChanged(() => HomingSwitchStatus);
            }
        }

        /// <summary>
        /// Written as the plain integer, with no unit conversion, for homing modes 2 to 6.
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
                OnPropertyChanged(() => HomingOffset1);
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
                OnPropertyChanged(() => HomingOffset2);
            }
        }

        /// <summary>
        /// Converted from rpm and written to 0x2C00/0x0D for modes 2 to 6. Mode 1 writes 0 to that
        /// subindex.
        /// </summary>
        public double HomingSpeed
        {
            get
            {
                return _homingSpeed;
            }

            set
            {
                _homingSpeed = value;
                OnPropertyChanged(() => HomingSpeed);
            }
        }

        /// <summary>
        /// Converted from rpm and written to 0x2C00/0x10 by every homing mode, mode 1 included.
        /// </summary>
        public double ApproachSpeed
        {
            get
            {
                return _approachSpeed;
            }

            set
            {
                _approachSpeed = value;
                OnPropertyChanged(() => ApproachSpeed);
            }
        }

        /// <summary>
        /// Set from the parameter table in the constructor. It is neither saved to nor restored
        /// from XML.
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
                OnPropertyChanged(() => HomingTorqueMaximum);
            }
        }

        /// <summary>
        /// Converted from mNm to native torque and written to 0x2C00/0x0E for modes 2 to 6.
        /// </summary>
        public double HomingTorque
        {
            get
            {
                return _homingTorque;
            }

            set
            {
                _homingTorque = value;
                OnPropertyChanged(() => HomingTorque);
            }
        }

        public double HomingMaxTime
        {
            get
            {
                return _homingMaxTime;
            }

            set
            {
                _homingMaxTime = value;
                OnPropertyChanged(() => HomingMaxTime);
            }
        }

        /// <summary>
        /// Flipping the direction flips the sign of both input maxima, so their notices are raised
        /// with it. It also moves every homing code between its even and odd value.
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
                OnPropertyChanged(() => HomingDirectionRotation);
                OnPropertyChanged(() => Input5MaxValue);
                OnPropertyChanged(() => Input6MaxValue);
            }
        }

        //Protections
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
        /// Held in mNm. LoadProgram converts it to native units for 0x2702/0x03. On a real drive it
        /// comes from the motor's rated torque, and on a virtual node it comes from the table.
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
        /// After a drive read it holds a whole number of mNm, because the constructor rounds the
        /// converted reading.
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

        /// <summary>
        /// Written raw to 0x2702/0x02, with no conversion.
        /// </summary>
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

        /// <summary>
        /// Stored in _dVelocityWindow. LoadProgram writes it to 0x6067 and its time to 0x6068.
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
                OnPropertyChanged(() => PositionWindow);
            }
        }

        /// <summary>
        /// Raw U16 value written to 0x6068, with no conversion on either the read or the write.
        /// </summary>
        public ushort PositionWindowTime
        {
            get
            {
                return _u16VelocityWindowTime;
            }

            set
            {
                _u16VelocityWindowTime = value;
                OnPropertyChanged(() => PositionWindowTime);
            }
        }

        /// <summary>
        /// Stored in _dVelocityThreshold. LoadProgram writes it to 0x6065 and its time to 0x6066.
        /// </summary>
        public double PositionThreshold
        {
            get
            {
                return _dVelocityThreshold;
            }

            set
            {
                _dVelocityThreshold = value;
                OnPropertyChanged(() => PositionThreshold);
            }
        }

        /// <summary>
        /// Raw U16 value written to 0x6066, with no conversion on either the read or the write.
        /// </summary>
        public ushort PositionThresholdTime
        {
            get
            {
                return _u16VelocityThresholdTime;
            }

            set
            {
                _u16VelocityThresholdTime = value;
                OnPropertyChanged(() => PositionThresholdTime);
            }
        }

        /// <summary>
        /// Held in mA. On the way to 0x6073 it is rounded to a whole value through the
        /// rated-current conversion. A real drive fills it from that same object.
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
        /// Read-only and not cached: each get queries ConfigHelperSync again, and no change notice
        /// is ever raised for it.
        /// </summary>
        public double MaximumHWPeakCurrent
        {
            get
            {
                // These fallback values are returned when no controller is attached.
                if (_motionController == null)
                {
                    return 25000;
                }
                else
                {
                    return _motionController.ConfigHelperSync.SystemProtectionSettings.MaximumHWPeakCurrent;
                }
            }
        }

        /// <summary>
        /// Read-only like MaximumHWPeakCurrent. The fallback 8 is already in the divided scale used
        /// by the SW voltage properties.
        /// </summary>
        public double MinimumHWVoltage
        {
            get
            {
                if (_motionController == null)
                {
                    return 8;
                }
                else
                {
                    // Divided by 1000 to match the SW voltage properties: 8000 shows as 8.
                    return _motionController.ConfigHelperSync.SystemProtectionSettings.MinimumHWVoltage / 1000;
                }

            }
        }

        /// <summary>
        /// Stored ×1000 and shown ÷1000: setting 24 stores 24000.
        /// </summary>
        public double MinimumSWVoltage
        {
            get
            {
                // Double division keeps fractions: 8000 gives 8 and 24500 gives 24.5.
                return _dMinimumSWVoltage / 1000;
            }

            set
            {
                _dMinimumSWVoltage = value * 1000;
                OnPropertyChanged(() => MinimumSWVoltage);
            }
        }

        /// <summary>
        /// Stored ×1000 like the minimum: a stored 60000 shows as 60, and setting 60 stores 60000.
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
        /// Unlike the minimum and maximum, this value is stored already divided by 1000, and
        /// LoadProgram multiplies it back before writing.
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
                // The notice is raised with a string, so the text must match the property name
                // exactly for the binding to refresh.
                OnPropertyChanged("SWVoltage");

            }
        }

        /// <summary>
        /// Read-only. The fallback -40 is in the same divided scale as the SW temperature
        /// properties.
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
                    return _motionController.ConfigHelperSync.SystemProtectionSettings.MinimumHWTemperature / 1000;
                }

            }
        }

        /// <summary>
        /// Stored ×1000: the default -40000 shows as -40, and setting 110 stores 110000.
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
        /// LoadProgram writes the stored value through Convert.ToInt32, so setting 85.5 stores
        /// 85500 and sends 85500.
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
        /// LoadProgram writes the gains unchanged to 0x2500, subindices 0x01 to 0x03.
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

        public double Input5MaxValue
        {
            get
            {
                double test = Convert.ToDouble(_selectedResolutionCoefficient);
                // Input 5 limit: stroke × (coefficient − 1) / coefficient, made negative unless
                // HomingDirectionRotation is true. With stroke 40960 and coefficient "16": 40960 ×
                // 15 / 16 = 38400, returned as -38400. The field is recomputed on every get, so a
                // value passed to the setter is replaced on the next read.
                _input5MaxValue = _totalApplicationStroke * ((test - 1) / test) * (_homingDirectionRotation ? 1 : -1);

                // The int cast truncates toward zero, so 38399.9 becomes 38399 and -38399.9
                // becomes -38399.
                return (int)_input5MaxValue;
            }

            // A value set here lasts only until the next get, which recomputes the field. The
            // notice makes bindings read that recomputed value.
            set
            {
                _input5MaxValue = value;
                OnPropertyChanged(() => Input5MaxValue);
            }
        }
        /// <summary>
        /// A plain stored value, 0 by default. It does not depend on the stroke or the coefficient.
        /// </summary>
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

        public double Input6MaxValue
        {
            get
            {
                double test = Convert.ToDouble(_selectedResolutionCoefficient);
                // Input 6 limit: stroke / coefficient, with the same sign rule as input 5. With
                // coefficient "4" and HomingDirectionRotation true: 40960 / 4 = 10240. In exact
                // arithmetic the two maxima add up to the stroke in magnitude: 38400 + 2560 =
                // 40960.
                _input6MaxValue = _totalApplicationStroke * ((1) / test) * (_homingDirectionRotation ? 1 : -1);
                // Truncated toward zero like Input5MaxValue, then widened back to double.
                return (int)_input6MaxValue;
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
        /// Replacing the whole collection raises this notice. Adding to or removing from an
        /// ObservableCollection raises the collection's own change events instead.
        /// </summary>
        public ObservableCollection<string> ResolutionCoefficientCombo
        {
            get { return _resolutionCoefficientCombo; }
            set
            {
                _resolutionCoefficientCombo = value;
                OnPropertyChanged(() => ResolutionCoefficientCombo);
            }
        } //Combobox Values


        /// <summary>
        /// Unsigned, so uint.Parse throws on a negative value from XML.
        /// </summary>
        public uint AnalogInputHisteresis
        {
            get
            {
                return _analogInputHisteresis;
            }

            set
            {
                _analogInputHisteresis = value;
                OnPropertyChanged(() => AnalogInputHisteresis);
            }
        }

        /// <summary>
        /// Unlike the HW limits, these getters have no null check, so they need a controller. Each
        /// get reads ConfigHelperSync again.
        /// </summary>
        public double PositionWindowMinValue
        {
            get
            {
                // The drive-unit limit is converted to user position units on every read.
                return _motionController.UnitsConverter.GetPositionUserValue(_motionController.ConfigHelperSync.ThresholdsSettings.PositionWindowMinValue);
            }
        }
        public double PositionWindowMaxValue
        {
            get
            {
                return _motionController.UnitsConverter.GetPositionUserValue(_motionController.ConfigHelperSync.ThresholdsSettings.PositionWindowMaxValue);
            }
        }
        public double PositionWindowTimeMinValue
        {
            get
            {
                return _motionController.UnitsConverter.GetPositionUserValue(_motionController.ConfigHelperSync.ThresholdsSettings.PositionWindowTimeMinValue);
            }
        }
        public double PositionWindowTimeMaxValue
        {
            get
            {
                return _motionController.UnitsConverter.GetPositionUserValue(_motionController.ConfigHelperSync.ThresholdsSettings.PositionWindowTimeMaxValue);
            }
        }
        public double ErrorWindowMinValue
        {
            get
            {
                return _motionController.UnitsConverter.GetPositionUserValue(_motionController.ConfigHelperSync.ThresholdsSettings.ErrorWindowMinValue);
            }
        }
        public double ErrorWindowMaxValue
        {
            get
            {
                return _motionController.UnitsConverter.GetPositionUserValue(_motionController.ConfigHelperSync.ThresholdsSettings.ErrorWindowMaxValue);
            }
        }
        /// <summary>
        /// The timeout limits are returned as stored, with no user-unit conversion.
        /// </summary>
        public ushort ErrorTimeoutMinValue
        {
            get
            {
                return _motionController.ConfigHelperSync.ThresholdsSettings.ErrorTimeoutMinValue;
            }
        }
        public ushort ErrorTimeoutMaxValue
        {
            get
            {
                return _motionController.ConfigHelperSync.ThresholdsSettings.ErrorTimeoutMaxValue;
            }
        }

        //Shunt Disabled

        public bool IsShuntDisabled
        {
            // Paired with IsShuntEnabled for the two radio buttons. The constructor keeps them
            // opposite, and only IsShuntEnabled is written to the drive.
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
        //ShuntEnabled

        public bool IsShuntEnabled
        {
            // Written to 0x2103/0x01 as 1 when true and 0 otherwise, and only for an SMI22 drive.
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

        //Ballast Threshold
        public int ShuntBallastThreshold
        {
            // Signed int, written as decimal text to 0x2103/0x04. A virtual SMI22 starts at 78000.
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

        //Shunt Hysteresis
        public int ShuntHysteresis
        {
            // A value read from the drive comes from a U8 and so lies between 0 and 255. A value
            // from XML goes through Int32.Parse with no range check here.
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

        //SMI-22
        public bool IsSmi22
        {
            // Set by the constructor from the product code. LoadProgram reads this property, so
            // setting it decides whether the shunt registers are written.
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
        //Motion protections

        public double MinimumTorque
        {
            get
            {
                // Converts the stored drive value to user units on every get. The setter raises no
                // change notice.
                return _motionController.UnitsConverter.GetTorqueUserValue(_motionLimits.MinimumTorque);
            }

            // Unlike most properties here, this setter converts to drive units and writes the
            // whole MotionLimits category straight away instead of waiting for LoadProgram.
            set
            {
                _motionLimits.MinimumTorque = _motionController.UnitsConverter.GetTorqueDriveValue(value);
                CategoryHelper.WriteParametersOfCategory(Category.MotionLimits, _motionController,
                                                            false, false, true,
                                                            CategoryHelper.GetMotionFriendlyCategoryInfo(Category.MotionLimits,
                                                                                                         _motionController));

            }
        }

        /// <summary>
        /// These bounds come from ConfigHelperSync rather than from _motionLimits, and they go
        /// through the same torque conversion.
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

        public bool IsIntegerTorque
        {
            get
            {
                return _motionController.UnitsConverter.IsIntegerTorque();
            }
        }

        /// <summary>
        /// A static helper that takes the controller and returns its torque unit text.
        /// </summary>
        public string TorqueUnits
        {
            get
            {
                return UnitsConverter.GetTorqueUnits(_motionController);
            }
        }

        public double MaximumTorque
        {
            get
            {
                // Uses the same conversion as MinimumTorque, on the maximum stored in
                // _motionLimits.
                return _motionController.UnitsConverter.GetTorqueUserValue(_motionLimits.MaximumTorque);
            }

            set
            {
                // Like MinimumTorque, this setter writes the MotionLimits category to the drive
                // immediately.
                _motionLimits.MaximumTorque = _motionController.UnitsConverter.GetTorqueDriveValue(value);
                CategoryHelper.WriteParametersOfCategory(Category.MotionLimits,
                                                             _motionController, false, false, true,
                                                             CategoryHelper.GetMotionFriendlyCategoryInfo(Category.MotionLimits,
                                                                                                          _motionController));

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

        #endregion

        #region Private methods

        /// <summary>
        /// Builds the polarity word written to 0x2A02/0x01. Only HomingSwitchStatus changes it.
        /// </summary>
        private string GetPolarityDriverValue()
        {
            // 65535 has all 16 bits set.
            ushort init = 65535;
            if (!_homingSwitchStatus)
            {
                // Only bit 2 is cleared (binary 100, value 4). 65535 becomes 65531 when
                // HomingSwitchStatus is false; otherwise all 16 bits stay set.
                init &= (ushort)~(Convert.ToUInt16("100", 2));
            }
            // ToString gives decimal text, so the register receives "65535" or "65531", not a
            // hexadecimal string.
            return init.ToString();
        }

        /// <summary>
        /// Used for the homing torque and for the output type 7 and 8 torques. It returns the
        /// converter's native value as text.
        /// </summary>
        private string GetNativeTorqueFrom_mNm(double torque_mNm)
        {
            return _motionController.UnitsConverter.torqueUserToNative(torque_mNm, "mNm").ToString();
        }

        /// <summary>
        /// Performs the same mNm-to-native torque conversion as GetNativeTorqueFrom_mNm.
        /// LoadProgram uses it for the continuous and peak torque registers.
        /// </summary>
        private string GetNativeCurrentFrom_mNm(double torque_mNm)
        {
            return _motionController.UnitsConverter.torqueUserToNative(torque_mNm, "mNm").ToString();
        }

        /// <summary>
        /// Called only by the constructor, on the reading of 0x2702/0x01. The text it returns is
        /// parsed back to double there.
        /// </summary>
        private string GetmNmCurrentFrom_Native(double current_native)
        {
            // Rounded to whole mNm, so any fraction of an mNm read from the drive is lost on the
            // round trip.
            return Math.Round(_motionController.UnitsConverter.torqueNativeToUser(current_native, "mNm"), 0).ToString();

        }

        /// <summary>
        /// Used only for the output type 9 pulse, written to 0x2C00/0x02.
        /// </summary>
        private string GetActiveCountsFrom_us(double time_us)
        {
            MCObject mcObject = _motionController.getObjectByIndex("0x2A1F", "0x01");
            uint driveFrequency_Hz = DataConverter.getNumericValueU32(mcObject.SyncValue);
            // Converts a pulse width to drive counts: time_us × 10^-6 × frequency, rounded. 100 µs
            // at 20000 Hz gives 2. The frequency comes from the object's SyncValue; this method
            // does no network read.
            return Math.Round(time_us * Math.Pow(10, -6) * driveFrequency_Hz, 0).ToString();
        }

        private string GetActiveCountsFrom_Hz(double time_Hz)
        {
            MCObject mcObject = _motionController.getObjectByIndex("0x2A0B", "0x01");
            // Math.Round sends exact halves to the even neighbour: 20000 Hz / 8000 Hz = 2.5, which
            // is written as 2.
            uint driveFrequency_Hz = DataConverter.getNumericValueU32(mcObject.SyncValue);
            // Gives counts per period: drive frequency / requested frequency, rounded. 20000 Hz /
            // 1000 Hz gives 20. time_Hz must be non-zero, because double division by zero yields
            // infinity instead of throwing.
            return Math.Round(driveFrequency_Hz / time_Hz, 0).ToString();
        }

        /// <summary>
        /// Used for both profile speeds, the homing speed and the approach speed.
        /// </summary>
        private string GetNativeVelocityFrom_rpm(double velocity_rpm)
        {
            return _motionController.UnitsConverter.velocityUserToNative(velocity_rpm, "rpm").ToString();
        }
        /// <summary>
        /// Used for the four profile ramps, the acceleration and deceleration of each profile.
        /// </summary>
        private string GetNativeAccelerationFrom_rpm_s(double acceleration_rpm_s)
        {
            return _motionController.UnitsConverter.accelerationUserToNative(acceleration_rpm_s, "rpm/s").ToString();
        }

        private string GetNativeCurrentFrom_mA(double current_mA)
        {
            // Rounded to a whole value before it is written.
            return Math.Round(_motionController.UnitsConverter.currentValueToRated(current_mA), 0).ToString();
        }

        /// <summary>
        /// The reverse of GetNativeCurrentFrom_mA, used only by the constructor on the reading of
        /// 0x6073.
        /// </summary>
        private string GetmACurrentFrom_native(double current_native)
        {
            return Math.Round(_motionController.UnitsConverter.currentRatedToValue(current_native), 0).ToString();
        }

        /// <summary>
        /// Index, subindex and value are all passed as text. The value text must already be in the
        /// drive's units.
        /// </summary>
        private void WriteRegister(string index, string subindex, string value)
        {
            // The drive must confirm the write before the controller's network value is set. An
            // exception at either step goes to the caller, and LoadApplicationSettings has no
            // catch around its calls.
            MCObject mcObject = _motionController.getObjectByIndex(index, subindex);
            mcObject.Value = value;
            _motionController.writeMCObjectToNetworkConfirmed(mcObject);
            _motionController.setControllerNetworkValue(mcObject);
        }

        #endregion

        #region Public methods

        public override string GetProgramTitle()
        {
            return ResourceTexts.P201;
        }

        // Loads the program to drive
        public override void LoadProgram()
        {
            // Polling stays off for the whole load and is switched back on after the catch, so it
            // resumes whether or not the writes succeed.
            Statusbar.Instance.CanPoolDriveInformation = false;
            // Runs before the null check, so it runs even without a controller, and by then
            // polling is already off.
            base.LoadProgram();

            // Without a controller nothing is written and no error is shown. Polling is still
            // switched back on at the end.
            if (_motionController != null)
            {
                try
                {
                    // The state is read once here and is not checked again between the writes that
                    // follow.
                    EStateMachineStatusManaged stateMachine = _motionController.getCurrentState();
                    // A drive in Fault or OperationEnable is left in that state. Any other state
                    // is moved to Stop before the writes.
                    if (stateMachine != EStateMachineStatusManaged.Fault &&
                        stateMachine != EStateMachineStatusManaged.OperationEnabled)
                    {
                        _motionController.setStateMachine(EStateMachineStatusManaged.SwitchOn);
                    }

                    //Protections

                    WriteRegister("0x2702", "0x03", GetNativeCurrentFrom_mNm(_u32ContinuousTorque));
                    // Peak torque is held in mNm and converted back to native units here. The
                    // constructor read it from the same object using the reverse conversion,
                    // rounded to whole mNm.
                    WriteRegister("0x2702", "0x01", GetNativeCurrentFrom_mNm(_dPeakTorque));
                    WriteRegister("0x2702", "0x02", _u16PeakTime.ToString());

                    // These two pairs hold the PositionWindow and PositionThreshold values, which
                    // are stored in the _dVelocity… fields.
                    WriteRegister("0x6067", "0x00", _dVelocityWindow.ToString());
                    WriteRegister("0x6068", "0x00", _u16VelocityWindowTime.ToString());

                    WriteRegister("0x6065", "0x00", _dVelocityThreshold.ToString());
                    WriteRegister("0x6066", "0x00", _u16VelocityThresholdTime.ToString());

                    // Hysteresis is written raw, the same form in which the constructor read it
                    // from this object.
                    WriteRegister("0x2C00", "0x1B", _analogInputHisteresis.ToString());

                    // Max current is held in mA. The rated-current conversion rounds it to a whole
                    // value before it is written.
                    WriteRegister("0x6073", "0x00", GetNativeCurrentFrom_mA(_dMaxCurrent));

                    // Temperatures are already stored ×1000 in the fields, so no further scaling
                    // happens here. Convert.ToInt32 rounds to the nearest integer, and exact
                    // halves go to the even neighbour.
                    WriteRegister("0x20C2", "0x02", Convert.ToInt32(_dMaximumSWTemperature).ToString());
                    WriteRegister("0x20C2", "0x03", Convert.ToInt32(_dMinimumSWTemperature).ToString());

                    // In the drive-read path SWVoltage is stored divided by 1000, so it is
                    // multiplied back here. _dMinimumSWVoltage stays in drive units and is written
                    // unchanged.
                    WriteRegister("0x2101", "0x02", Convert.ToInt32(SWVoltage * 1000).ToString());
                    WriteRegister("0x2101", "0x03", Convert.ToInt32(_dMinimumSWVoltage).ToString());

                    //PID Gains

                    WriteRegister("0x2500", "0x01", _u32ProportionalGain.ToString());
                    WriteRegister("0x2500", "0x02", _u32IntegralGain.ToString());
                    WriteRegister("0x2500", "0x03", _u32DerivativeGain.ToString());

                    // The shunt registers are written only when the product code marked the drive
                    // as SMI22.
                    if (IsSmi22)
                    {
                        //Shunt
                        WriteRegister("0x2103", "0x01", (_bIsShuntEnabled == true ? 1 : 0).ToString());
                        // The threshold and the hysteresis are written as plain integers, with no
                        // scaling.
                        WriteRegister("0x2103", "0x04", _shuntBallastThreshold.ToString());
                        WriteRegister("0x2103", "0x03", _shuntHysteresis.ToString());
                    }

                    //Update Motion Protection
                    CategoryHelper.ReadParametersFromCategory(Category.Motion, _motionController);
                    // Together with the read on the line above, these refresh the controller's
                    // copies of these categories from the drive after the protection writes.
                    CategoryHelper.ReadParametersFromCategory(Category.MotionLimits, _motionController);
                    CategoryHelper.ReadParametersFromCategory(Category.MotionLimits, _motionController);
                    CategoryHelper.ReadParametersFromCategory(Category.MotionThresholds, _motionController);
                    CategoryHelper.ReadParametersFromCategory(Category.SystemProtections, _motionController);
                    CategoryHelper.ReadParametersFromCategory(Category.Actuator, _motionController);

                    //Writing Outputs parameters
                    if (_outputsViewModel.IsType5Checked)
                    {
                        // Each output type writes all five subindices 0x01 to 0x05 of 0x2C00 and
                        // fills the ones it does not use with 0, so no value from an earlier type
                        // is left behind. The type flags are tested in the order 5 to 9 and only
                        // the first true one counts. If none is true, these registers are left as
                        // they are.
                        WriteRegister("0x2C00", "0x01", "5");
                        WriteRegister("0x2C00", "0x02", "0");
                        WriteRegister("0x2C00", "0x03", "0");
                        WriteRegister("0x2C00", "0x04", "0");
                        WriteRegister("0x2C00", "0x05", "0");
                    }
                    else if (_outputsViewModel.IsType6Checked)
                    {
                        // Type 6 writes the same zeros as type 5; only the type code differs.
                        WriteRegister("0x2C00", "0x01", "6");
                        WriteRegister("0x2C00", "0x02", "0");
                        WriteRegister("0x2C00", "0x03", "0");
                        WriteRegister("0x2C00", "0x04", "0");
                        WriteRegister("0x2C00", "0x05", "0");
                    }
                    else if (_outputsViewModel.IsType7Checked)
                    {
                        WriteRegister("0x2C00", "0x01", "7");
                        WriteRegister("0x2C00", "0x02", "0");
                        WriteRegister("0x2C00", "0x03", "0");
                        // The PWM frequency is written as counts per period and the torque as a
                        // native value, so both depend on the drive's current frequency and unit
                        // settings.
                        WriteRegister("0x2C00", "0x04", GetActiveCountsFrom_Hz(_outputsViewModel.T7O2PWMFreq));
                        WriteRegister("0x2C00", "0x05", GetNativeTorqueFrom_mNm(_outputsViewModel.T7O2S2Torque));
                    }
                    else if (_outputsViewModel.IsType8Checked)
                    {
                        // Type 8 has the same layout as type 7 and uses its own frequency and
                        // torque values.
                        WriteRegister("0x2C00", "0x01", "8");
                        WriteRegister("0x2C00", "0x02", "0");
                        WriteRegister("0x2C00", "0x03", "0");
                        WriteRegister("0x2C00", "0x04", GetActiveCountsFrom_Hz(_outputsViewModel.T8O2PWMFreq));
                        WriteRegister("0x2C00", "0x05", GetNativeTorqueFrom_mNm(_outputsViewModel.T8O2S2Torque));
                    }
                    else if (_outputsViewModel.IsType9Checked)
                    {
                        // Only type 9 writes a non-zero value to subindex 0x02.
                        WriteRegister("0x2C00", "0x01", "9");
                        // The type 9 pulse width is converted from microseconds to drive counts.
                        WriteRegister("0x2C00", "0x02", GetActiveCountsFrom_us(_outputsViewModel.T9O1Pulse));
                        WriteRegister("0x2C00", "0x03", "0");
                        WriteRegister("0x2C00", "0x04", "0");
                        WriteRegister("0x2C00", "0x05", "0");
                    }

                    // Written after the outputs and before the coefficient. The word depends only
                    // on HomingSwitchStatus.
                    WriteRegister("0x2A02", "0x01", GetPolarityDriverValue());

                    //Resolution Coefficient
                    int res_coeff = (int)Math.Log(int.Parse(_selectedResolutionCoefficient), 2);
                    // string.Concat turns the exponent into its decimal text.
                    WriteRegister("0x2C00", "0x1E", string.Concat(res_coeff));

                    //Profiles
                    WriteRegister("0x2C00", "0x20", GetNativeVelocityFrom_rpm(_Profile1Speed));
                    WriteRegister("0x2C00", "0x21", GetNativeAccelerationFrom_rpm_s(_Profile1Acceleration));
                    WriteRegister("0x2C00", "0x22", GetNativeAccelerationFrom_rpm_s(_Profile1Deceleration));

                    // Profile 2 uses subindices 0x24 to 0x26, so 0x23, between the two profiles,
                    // is not written.
                    WriteRegister("0x2C00", "0x24", GetNativeVelocityFrom_rpm(_Profile2Speed));
                    WriteRegister("0x2C00", "0x25", GetNativeAccelerationFrom_rpm_s(_Profile2Acceleration));
                    WriteRegister("0x2C00", "0x26", GetNativeAccelerationFrom_rpm_s(_Profile2Deceleration));

                    //Input Stabilization

                    WriteRegister("0x2C00", "0x28", string.Concat(_totalApplicationStroke));

                    // monitoringViewModel must be assigned before LoadProgram runs. The monitor's
                    // direction is the inverse of HomingDirectionRotation. If it is null, the load
                    // ends in the catch below, after all the writes above have been sent.
                    monitoringViewModel.IsClockwiseDirection = !HomingDirectionRotation;

                    // Only the first checked homing mode is written. If none is checked,
                    // subindices 0x0A to 0x10 keep whatever the drive already holds.
                    if (_isHoming1Checked)
                    {
                        // Code written to 0x2C00/0x0A. Mode 1 writes 1 by default and 0 when
                        // HomingDirectionRotation is true. Modes 2 to 6 write the even code 2(n−1)
                        // by default and the next odd code when it is true.
                        WriteRegister("0x2C00", "0x0A", _homingDirectionRotation ? "0" : "1");
                        // Mode 1 clears both offsets, the homing speed and the torque.
                        WriteRegister("0x2C00", "0x0B", "0");
                        WriteRegister("0x2C00", "0x0C", "0");
                        WriteRegister("0x2C00", "0x0D", "0");
                        WriteRegister("0x2C00", "0x0E", "0");
                        // Mode 1 writes a fixed 300000 for the time limit and zero for offsets,
                        // homing speed and torque. Only the direction and approach speed come from
                        // the user settings.
                        WriteRegister("0x2C00", "0x0F", (Math.Round(300000.0, 0).ToString()));
                        WriteRegister("0x2C00", "0x10", GetNativeVelocityFrom_rpm(_approachSpeed));

                    }
                    else if (_isHoming2Checked)
                    {
                        // Mode 2 uses codes 2 and 3.
                        WriteRegister("0x2C00", "0x0A", _homingDirectionRotation ? "3" : "2");
                        // Mode 2 writes only the first offset. Modes 3 to 6 write both.
                        WriteRegister("0x2C00", "0x0B", _homingOffset1.ToString());
                        // Mode 2 writes the second offset as 0, so HomingOffset2 has no effect in
                        // this mode.
                        WriteRegister("0x2C00", "0x0C", "0");
                        WriteRegister("0x2C00", "0x0D", GetNativeVelocityFrom_rpm(_homingSpeed));
                        WriteRegister("0x2C00", "0x0E", GetNativeTorqueFrom_mNm(_homingTorque));
                        // HomingMaxTime is multiplied by 1000 and rounded, so the default 300 is
                        // written as 300000.
                        WriteRegister("0x2C00", "0x0F", (Math.Round(_homingMaxTime * 1000, 0).ToString()));
                        WriteRegister("0x2C00", "0x10", GetNativeVelocityFrom_rpm(_approachSpeed));
                    }
                    else if (_isHoming3Checked)
                    {
                        // Modes 3 to 6 differ only in their code pair and write the same six
                        // values after it.
                        WriteRegister("0x2C00", "0x0A", _homingDirectionRotation ? "5" : "4");
                        WriteRegister("0x2C00", "0x0B", _homingOffset1.ToString());
                        WriteRegister("0x2C00", "0x0C", _homingOffset2.ToString());
                        WriteRegister("0x2C00", "0x0D", GetNativeVelocityFrom_rpm(_homingSpeed));
                        WriteRegister("0x2C00", "0x0E", GetNativeTorqueFrom_mNm(_homingTorque));
                        WriteRegister("0x2C00", "0x0F", (Math.Round(_homingMaxTime * 1000, 0).ToString()));
                        WriteRegister("0x2C00", "0x10", GetNativeVelocityFrom_rpm(_approachSpeed));
                    }
                    else if (_isHoming4Checked)
                    {
                        WriteRegister("0x2C00", "0x0A", _homingDirectionRotation ? "7" : "6");
                        WriteRegister("0x2C00", "0x0B", _homingOffset1.ToString());
                        WriteRegister("0x2C00", "0x0C", _homingOffset2.ToString());
                        WriteRegister("0x2C00", "0x0D", GetNativeVelocityFrom_rpm(_homingSpeed));
                        WriteRegister("0x2C00", "0x0E", GetNativeTorqueFrom_mNm(_homingTorque));
                        WriteRegister("0x2C00", "0x0F", (Math.Round(_homingMaxTime * 1000, 0).ToString()));
                        WriteRegister("0x2C00", "0x10", GetNativeVelocityFrom_rpm(_approachSpeed));
                    }
                    else if (_isHoming5Checked)
                    {
                        WriteRegister("0x2C00", "0x0A", _homingDirectionRotation ? "9" : "8");
                        WriteRegister("0x2C00", "0x0B", _homingOffset1.ToString());
                        WriteRegister("0x2C00", "0x0C", _homingOffset2.ToString());
                        WriteRegister("0x2C00", "0x0D", GetNativeVelocityFrom_rpm(_homingSpeed));
                        WriteRegister("0x2C00", "0x0E", GetNativeTorqueFrom_mNm(_homingTorque));
                        WriteRegister("0x2C00", "0x0F", (Math.Round(_homingMaxTime * 1000, 0).ToString()));
                        WriteRegister("0x2C00", "0x10", GetNativeVelocityFrom_rpm(_approachSpeed));
                    }
                    else if (_isHoming6Checked)
                    {
                        WriteRegister("0x2C00", "0x0A", _homingDirectionRotation ? "11" : "10");
                        WriteRegister("0x2C00", "0x0B", _homingOffset1.ToString());
                        WriteRegister("0x2C00", "0x0C", _homingOffset2.ToString());
                        WriteRegister("0x2C00", "0x0D", GetNativeVelocityFrom_rpm(_homingSpeed));
                        WriteRegister("0x2C00", "0x0E", GetNativeTorqueFrom_mNm(_homingTorque));
                        WriteRegister("0x2C00", "0x0F", (Math.Round(_homingMaxTime * 1000, 0).ToString()));
                        WriteRegister("0x2C00", "0x10", GetNativeVelocityFrom_rpm(_approachSpeed));
                    }


                    //Applicacion version
                    WriteRegister("0x2C10", "0x03", "9");

                    //Save the parameters values

                    _motionController.CommitParameters();

                    //LoadApplication
                    WriteRegister("0x2C10", "0x01", "9");

                }
                catch (Exception e)
                {
                    // An exception from any write or conversion stops the sequence at that point.
                    // Registers already written keep their new values, and the later steps,
                    // including the commit and the final 0x2C10 writes, do not run.
                    MCManagerClass.ShowError("Error loading program." + Environment.NewLine +
                                             ErrorManager.GetFormattedErrorMessage(e.Message));
                }
            }
            Statusbar.Instance.CanPoolDriveInformation = true;
        }

        // Unloads application parameters from drive
        public override void LoadApplicationSettings(XmlReader xmlReader)
        {

            // LoadProgram sets these same two registers to 9 at the end of a load. Here both are
            // cleared and committed before any XML is read.
            WriteRegister("0x2C10", "0x03", "0");
            // Both writes go through WriteRegister, so a failure throws out of this method before
            // any element is read. CommitParameters is called only after both have succeeded.
            WriteRegister("0x2C10", "0x01", "0");
            _motionController.CommitParameters();

            // Reads child elements until the enclosing end tag. GetValueForNode leaves the reader
            // just past each child's end tag, so the next EndElement this loop stops on is the
            // parent's. Unknown element names are read past and ignored. A value that does not
            // parse throws out of this method, after the register writes above have already been
            // sent.
            while (xmlReader.NodeType != XmlNodeType.EndElement)
            {
                // The reader must start on the parent element. Each pass first moves one node
                // forward and then matches the node by name; a node whose name matches no case is
                // passed over by the next Read.
                xmlReader.Read();
                if (xmlReader.Name == "ProjectName")
                {
                    // Taken as text without parsing, so an element with no text gives an empty
                    // project name instead of an exception.
                    ProjectName = GetValueForNode(xmlReader);
                }
                else if (xmlReader.Name == "IsIN1HighActive")
                {
                    // Boolean.Parse accepts "True" and "False" in any letter case, with
                    // surrounding white space, which covers what bool.ToString writes in
                    // SaveApplicationSettings.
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
                else if (xmlReader.Name == "IsIN5HighActive")
                {
                    IsIN5HighActive = Boolean.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "IsIN6HighActive")
                {
                    IsIN6HighActive = Boolean.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "TotalApplicationStroke")
                {
                    // Set through the property, so the input maxima are notified again.
                    // Double.Parse uses the current culture, as do the ToString calls in
                    // SaveApplicationSettings, so a file round-trips when it is saved and loaded
                    // under the same culture.
                    TotalApplicationStroke = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "ResolutionCoefficient")
                {
                    // Taken as text. It is not checked against the combo values, so a bad value
                    // shows up only when a getter or LoadProgram parses it.
                    SelectedResolutionCoefficient = GetValueForNode(xmlReader);
                }
                else if (xmlReader.Name == "Profile1Speed")
                {
                    Profile1Speed = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "Profile2Speed")
                {
                    Profile2Speed = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "Profile1Acceleration")
                {
                    Profile1Acceleration = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "Profile2Acceleration")
                {
                    Profile2Acceleration = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "Profile1Deceleration")
                {
                    Profile1Deceleration = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "Profile2Deceleration")
                {
                    Profile2Deceleration = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "IsHoming1Checked")
                {
                    // Each flag is applied as read. If an element appears twice, the later value
                    // wins.
                    IsHoming1Checked = Boolean.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "IsHoming2Checked")
                {
                    IsHoming2Checked = Boolean.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "IsHoming3Checked")
                {
                    IsHoming3Checked = Boolean.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "IsHoming4Checked")
                {
                    IsHoming4Checked = Boolean.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "IsHoming5Checked")
                {
                    IsHoming5Checked = Boolean.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "IsHoming6Checked")
                {
                    IsHoming6Checked = Boolean.Parse(GetValueForNode(xmlReader));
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
                    HomingSpeed = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "HomingTorque")
                {
                    HomingTorque = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "HomingMaxTime")
                {
                    HomingMaxTime = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "HomingDirectionRotation")
                {
                    HomingDirectionRotation = Boolean.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputIsType5Checked")
                {
                    // These values go straight to the outputs view model, whose own setters handle
                    // any notices.
                    _outputsViewModel.IsType5Checked = Boolean.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputIsType6Checked")
                {
                    _outputsViewModel.IsType6Checked = Boolean.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputIsType7Checked")
                {
                    _outputsViewModel.IsType7Checked = Boolean.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputIsType8Checked")
                {
                    _outputsViewModel.IsType8Checked = Boolean.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputIsType9Checked")
                {
                    _outputsViewModel.IsType9Checked = Boolean.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputT7O2PWMFreq")
                {
                    _outputsViewModel.T7O2PWMFreq = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputT7O2S2Torque")
                {
                    _outputsViewModel.T7O2S2Torque = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputT8O2PWMFreq")
                {
                    _outputsViewModel.T8O2PWMFreq = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputT8O2S2Torque")
                {
                    _outputsViewModel.T8O2S2Torque = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputT9O1Pulse")
                {
                    _outputsViewModel.T9O1Pulse = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "ContinuousTorque")
                {
                    // uint.Parse throws on a negative or fractional value.
                    ContinuousTorque = uint.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "PeakTorque")
                {
                    PeakTorque = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "PeakTime")
                {
                    // ushort.Parse throws an OverflowException for values above 65535.
                    PeakTime = ushort.Parse(GetValueForNode(xmlReader));
                }

                //Position Window
                else if (xmlReader.Name == "PositionWindow")
                {
                    PositionWindow = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "PositionWindowTime")
                {
                    PositionWindowTime = ushort.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "PositionThreshold")
                {
                    PositionThreshold = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "PositionThresholdTime")
                {
                    PositionThresholdTime = ushort.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "MaxCurrent")
                {
                    MaxCurrent = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "MinimumSWVoltage")
                {
                    // Set through the property, which multiplies by 1000 again: a saved "8"
                    // becomes 8000.
                    MinimumSWVoltage = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "MaximumSWVoltage")
                {
                    MaximumSWVoltage = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "MinimumSWTemperature")
                {
                    // Set through the property as well: a saved "-40" becomes -40000.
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
                else if (xmlReader.Name == "IntegralGain")
                {
                    IntegralGain = uint.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "DerivativeGain")
                {
                    DerivativeGain = uint.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "HomingSwitchStatus")
                {
                    HomingSwitchStatus = Boolean.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "ApproachSpeed")
                {
                    ApproachSpeed = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "AnalogInputHisteresis")
                {
                    AnalogInputHisteresis = uint.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "SWVoltage")
                {
                    // Stored without scaling, because the SWVoltage setter keeps the value exactly
                    // as given.
                    SWVoltage = Double.Parse(GetValueForNode(xmlReader));
                }
                //Shunt
                else if (xmlReader.Name == "ShuntEnabled")
                {
                    // The threshold and hysteresis below are assigned to fields rather than
                    // properties, so no PropertyChanged is raised for them.
                    IsShuntEnabled = Boolean.Parse(GetValueForNode(xmlReader));
                    // Keeps the disabled flag equal to the inverse of the enabled flag.
                    IsShuntDisabled = !IsShuntEnabled;
                }
                //Ballast Threshold
                else if (xmlReader.Name == "ShuntBallastThreshold")
                {
                    // Int32.Parse throws on a fractional value.
                    _shuntBallastThreshold = Int32.Parse(GetValueForNode(xmlReader));
                }
                //Shunt Hysteresis
                else if (xmlReader.Name == "ShuntHysteresis")
                {
                    _shuntHysteresis = Int32.Parse(GetValueForNode(xmlReader));
                }

            }

        }

        // Saves application parameters to xml file
        public override void SaveApplicationSettings(XmlWriter xmlWriter)
        {
            // Element names must match the names LoadApplicationSettings checks for. The order
            // does not matter when reading. HomingTorqueMaximum and IsShuntDisabled are not saved.
            xmlWriter.WriteElementString("ProjectName", ProjectName);
            // bool.ToString writes "True" or "False", which Boolean.Parse reads back.
            xmlWriter.WriteElementString("IsIN1HighActive", IsIN1HighActive.ToString());
            xmlWriter.WriteElementString("IsIN2HighActive", IsIN2HighActive.ToString());
            xmlWriter.WriteElementString("IsIN3HighActive", IsIN3HighActive.ToString());
            xmlWriter.WriteElementString("IsIN4HighActive", IsIN4HighActive.ToString());
            xmlWriter.WriteElementString("IsIN5HighActive", IsIN5HighActive.ToString());
            xmlWriter.WriteElementString("IsIN6HighActive", IsIN6HighActive.ToString());
            // double.ToString uses the current culture's decimal separator.
            xmlWriter.WriteElementString("Profile1Speed", Profile1Speed.ToString());
            xmlWriter.WriteElementString("Profile2Speed", Profile2Speed.ToString());
            xmlWriter.WriteElementString("Profile1Acceleration", Profile1Acceleration.ToString());
            xmlWriter.WriteElementString("Profile2Acceleration", Profile2Acceleration.ToString());
            xmlWriter.WriteElementString("Profile1Deceleration", Profile1Deceleration.ToString());
            xmlWriter.WriteElementString("Profile2Deceleration", Profile2Deceleration.ToString());
            xmlWriter.WriteElementString("IsHoming1Checked", IsHoming1Checked.ToString());
            xmlWriter.WriteElementString("IsHoming2Checked", IsHoming2Checked.ToString());
            xmlWriter.WriteElementString("IsHoming3Checked", IsHoming3Checked.ToString());
            xmlWriter.WriteElementString("IsHoming4Checked", IsHoming4Checked.ToString());
            xmlWriter.WriteElementString("IsHoming5Checked", IsHoming5Checked.ToString());
            xmlWriter.WriteElementString("IsHoming6Checked", IsHoming6Checked.ToString());
            xmlWriter.WriteElementString("HomingOffset1", HomingOffset1.ToString());
            xmlWriter.WriteElementString("HomingOffset2", HomingOffset2.ToString());
            xmlWriter.WriteElementString("HomingSpeed", HomingSpeed.ToString());
            xmlWriter.WriteElementString("HomingTorque", HomingTorque.ToString());
            xmlWriter.WriteElementString("HomingMaxTime", HomingMaxTime.ToString());
            xmlWriter.WriteElementString("HomingDirectionRotation", HomingDirectionRotation.ToString());
            // The five output flags are written as they stand, so a file can hold several true
            // flags.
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

            //Position Window
            xmlWriter.WriteElementString("PositionWindow", PositionWindow.ToString());
            // The window and threshold values are saved in the same raw drive form in which they
            // are held.
            xmlWriter.WriteElementString("PositionWindowTime", PositionWindowTime.ToString());
            xmlWriter.WriteElementString("PositionThreshold", PositionThreshold.ToString());
            xmlWriter.WriteElementString("PositionThresholdTime", PositionThresholdTime.ToString());
            xmlWriter.WriteElementString("MaxCurrent", MaxCurrent.ToString());
            // The voltage and temperature elements hold divided values: a stored 8000 is saved as
            // "8", and LoadApplicationSettings multiplies it back.
            xmlWriter.WriteElementString("MinimumSWVoltage", MinimumSWVoltage.ToString());
            xmlWriter.WriteElementString("MaximumSWVoltage", MaximumSWVoltage.ToString());
            xmlWriter.WriteElementString("MinimumSWTemperature", MinimumSWTemperature.ToString());
            xmlWriter.WriteElementString("MaximumSWTemperature", MaximumSWTemperature.ToString());
            // The gains are saved as unsigned integers and restored with uint.Parse.
            xmlWriter.WriteElementString("ProportionalGain", ProportionalGain.ToString());
            xmlWriter.WriteElementString("IntegralGain", IntegralGain.ToString());
            xmlWriter.WriteElementString("DerivativeGain", DerivativeGain.ToString());

            xmlWriter.WriteElementString("TotalApplicationStroke", TotalApplicationStroke.ToString());
            xmlWriter.WriteElementString("ResolutionCoefficient", SelectedResolutionCoefficient.ToString());
            xmlWriter.WriteElementString("HomingSwitchStatus", HomingSwitchStatus.ToString());
            xmlWriter.WriteElementString("ApproachSpeed", ApproachSpeed.ToString());
            xmlWriter.WriteElementString("AnalogInputHisteresis", AnalogInputHisteresis.ToString());
            // SWVoltage is saved without scaling. LoadProgram multiplies it by 1000 when writing.
            xmlWriter.WriteElementString("SWVoltage", SWVoltage.ToString());
            //Shunt
            xmlWriter.WriteElementString("ShuntEnabled", _bIsShuntEnabled.ToString());
            //Ballast Threshold
            xmlWriter.WriteElementString("ShuntBallastThreshold", _shuntBallastThreshold.ToString());
            //Shunt Hysteresis
            xmlWriter.WriteElementString("ShuntHysteresis", _shuntHysteresis.ToString());

        }




        // Returns an XML node value as a string
        private string GetValueForNode(XmlReader xmlReader)
        {
            // Returns the last text node before the current element's end tag, or an empty string
            // if there is none. In that case the caller's Parse throws. The final Read moves past
            // the end tag.
            string value = string.Empty;
            // Entered on the child's start element, so the first Read moves onto its content.
            while (xmlReader.NodeType != XmlNodeType.EndElement)
            {
                xmlReader.Read();
                if (xmlReader.NodeType == XmlNodeType.Text)
                {
                    // Each text node overwrites value, so only the last text node before the end
                    // tag is returned.
                    value = xmlReader.Value;
                }
            }
            xmlReader.Read();
            return value;
        }

        #endregion
    }
}
