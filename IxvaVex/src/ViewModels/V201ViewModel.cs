/*
 * Edits one screen's motion, protection, input and output settings for a motor drive and pushes
 * them to the drive. The constructor reads an identifying value from 0x1018/0x02 and uses it as
 * the key for a parameter table that supplies limits. It then fills the current settings either
 * from fixed defaults on a virtual node or by reading registers from the drive. Bound properties
 * hold the values in screen units, some scaled by 1000 against their fields, and raise change
 * notifications. LoadProgram converts the values to drive units, writes them register by register
 * and then re-reads several configuration categories. SaveApplicationSettings and
 * LoadApplicationSettings move the same values to and from XML, and loading also writes 0 to the
 * two 0x2C10 registers until the next LoadProgram writes 11 to them.
 */
using System;
using System.Xml;
using IxvaVex.Resources;
using MCManager.Models;
using MCLIB_NET;
using MCManager;
using IxvaVex.ViewModels.ViewHelpers;

namespace IxvaVex.ViewModels
{
    /// <summary>
    /// View model for the V201 program screen. The constructor reads limits, protections and gains,
    /// LoadProgram writes every setting to the drive, and the application settings methods save and
    /// restore them as XML.
    /// </summary>
    class V201ViewModel : ProgramViewModel
    {
        /// <summary>
        /// Resource path, in component form, to the outputs image inside this application's
        /// assembly. The constructor assigns it to the field behind OutputImageSource and does not
        /// use any other image.
        /// </summary>
        public const string OUTPUT_1_IMAGE_SOURCE = "/IxvaVex;component/Resources/Images/SpeedV200/V201/Outputs.png";
        
        /// <summary>
        /// This is the outputs view model that the view binds through OutputsViewModel. LoadProgram
        /// checks its IsType11Checked flag before writing the 0x2C00/0x01-0x05 block. The XML
        /// settings methods save and restore that flag and six of its numeric values.
        /// </summary>
        private OutputsViewModel _outputsViewModel;
        /// <summary>
        /// Set once in the constructor from 0x1018/0x02. Its decimal text is the key for every
        /// parameter-table lookup in this class, and only the value 14403 turns the shunt handling
        /// on.
        /// </summary>
        private uint ProductCodeValue;
        private string _outputImageSource;

        /// <summary>
        /// Input polarity flags. IN1 to IN3 each map to one bit of the polarity word that
        /// GetPolarityDriverValue builds for 0x2A02/0x01. All four start true in the constructor.
        /// </summary>
        private bool _isIN1HighActive;
        private bool _isIN2HighActive;
        private bool _isIN3HighActive;
        private bool _isIN4HighActive;

        private double _holdingTorque;

        /// <summary>
        /// Label text for the first analog input's range. These are strings for the view and are
        /// not written to the drive.
        /// </summary>
        private string _input6SMaxValue;
        private string _input6SMinValue;
        /// <summary>
        /// Numeric range for the second analog input. LoadProgram writes it unconverted to
        /// 0x2C00/0x19 and 0x2C00/0x1A.
        /// </summary>
        private double _input6PMaxValue;
        private double _input6PMinValue;
        /// <summary>
        /// Mode flags for the two analog inputs, three per group. For each group LoadProgram checks
        /// 0-10 V first, then 0-5 V, then PWM, and writes 0, 1 or 2 for the first flag that is
        /// true.
        /// </summary>
        private bool _isInput6S_010V;
        private bool _isInput6S_05V;
        private bool _isInput6S_PWM;
        private bool _isInput6P_010V;
        private bool _isInput6P_05V;
        private bool _isInput6P_PWM;

        /// <summary>
        /// Held in mNm. LoadProgram converts it with the mNm torque helper before writing
        /// 0x2702/0x03. On a real drive it starts from the motor's rated torque and not from that
        /// register.
        /// </summary>
        private uint _u32ContinuousTorque;
        /// <summary>
        /// Upper bound taken from the parameter table and exposed to the view. Nothing in this
        /// class clamps ContinuousTorque to it.
        /// </summary>
        private uint _u32ContinuousTorqueMaximum;
        /// <summary>
        /// Peak torque in mNm. On a real drive it is read from 0x2702/0x01, rounded to a whole
        /// number, and later written back to the same register.
        /// </summary>
        private double _dPeakTorque;
		private double _dPeakTorqueMaximum;
        /// <summary>
        /// Raw 16-bit value for 0x2702/0x02, read and written without unit conversion.
        /// </summary>
        private ushort _u16PeakTime;
        /// <summary>
        /// Velocity window in rpm. It is converted from native units when read from 0x606D and back
        /// to native units when written. Its time companion below stays raw.
        /// </summary>
        private double _dVelocityWindow;
        private ushort _u16VelocityWindowTime;
        private double _dVelocityThreshold;
        private ushort _u16VelocityThresholdTime;
        /// <summary>
        /// Raw value for 0x2C00/0x1B. The drive read goes through a signed decode before it is
        /// stored here as unsigned.
        /// </summary>
        private uint _analogInputHisteresis;
        /// <summary>
        /// Maximum current in mA. It is converted between mA and the rated-current scale, with
        /// rounding, around register 0x6073.
        /// </summary>
        private double _dMaxCurrent;
        /// <summary>
        /// Read raw from 0x2101/0x03 and written back raw. The scaling by 1000 happens only in the
        /// MinimumSWVoltage property.
        /// </summary>
        private double _dMinimumSWVoltage;
        /// <summary>
        /// Set only from the parameter table in the constructor. LoadProgram writes no register
        /// from it, and the MaximumSWVoltage property shows it divided by 1000.
        /// </summary>
        private double _dMaximumSWVoltage;
        private double _dMinimumSWTemperature;
        private double _dMaximumSWTemperature;
        /// <summary>
        /// Unlike the neighbouring voltage fields, its property applies no scaling. The drive read
        /// stores the register divided by 1000, and LoadProgram multiplies by 1000 when writing
        /// 0x2101/0x02.
        /// </summary>
        private double _dSWVoltage;
        /// <summary>
        /// Gains are raw unsigned 32-bit values for 0x2500 subindexes 0x01 to 0x03, with no
        /// conversion in either direction.
        /// </summary>
        private uint _u32ProportionalGain;
        private uint _u32IntegralGain;
        private uint _u32DerivativeGain;

        /// <summary>
        /// Written to 0x2C00/0x32 as the first register of the GPO block, ahead of the four speed
        /// bands.
        /// </summary>
        private double _minGpiTime;
        /// <summary>
        /// Pulse counts that LoadProgram writes to 0x2C00/0x23, 0x2C00/0x27 and 0x2C00/0x2B. Each
        /// count is placed just before the velocity of profile 1, 2 or 3.
        /// </summary>
        private double _pulses1;
        private double _pulses2;
        private double _pulses3;

        /// <summary>
        /// Injection profiles 1 to 4. LoadProgram writes profile 4 first, at 0x2C00/0x20-0x22, then
        /// profiles 1 to 3 in order, with a pulse count ahead of each.
        /// </summary>
        private double _velocity1;
        private double _velocity2;
        private double _velocity3;
        private double _velocity4;
        private double _acceleration1;
        private double _acceleration2;
        private double _acceleration3;
        private double _acceleration4;
        private double _deceleration1;
        private double _deceleration2;
        private double _deceleration3;
        private double _deceleration4;

        /// <summary>
        /// Four speed bands for the GPO block, each made of a minimum velocity, a maximum velocity,
        /// an acceleration and a deceleration. They are written in groups of four registers from
        /// 0x2C00/0x33 through 0x2C00/0x42.
        /// </summary>
        private double _minVelocity1;
        private double _minVelocity2;
        private double _minVelocity3;
        private double _minVelocity4;
        private double _maxVelocity1;
        private double _maxVelocity2;
        private double _maxVelocity3;
        private double _maxVelocity4;
        private double _spAcceleration1;
        private double _spAcceleration2;
        private double _spAcceleration3;
        private double _spAcceleration4;
        private double _spDeceleration1;
        private double _spDeceleration2;
        private double _spDeceleration3;
        private double _spDeceleration4;
        


        private double _velocity1MinValue;
        private double _velocity2MinValue;
        private double _velocity3MinValue;
        private double _velocity4MinValue;
        private double _velocity1MaxValue;
        private double _velocity2MaxValue;
        private double _velocity3MaxValue;
        private double _velocity4MaxValue;
        /// <summary>
        /// The shunt flags are meant to hold opposite values for a pair of choices. The constructor
        /// and LoadApplicationSettings set both flags together, but each property setter changes
        /// only its own flag.
        /// </summary>
        private bool _bIsShuntDisabled;
        private bool _bIsShuntEnabled;
        /// <summary>
        /// Raw values for 0x2103/0x04 and 0x2103/0x03. The constructor reads them and LoadProgram
        /// writes them only when _bIsSmi22 is true.
        /// </summary>
        private int _shuntBallastThreshold;
        private int _shuntHysteresis;
        private bool _bIsSmi22;
        private SettingsMotionLimits _motionLimits;
        /// <summary>
        /// Taken from the controller's ConfigHelper, and in this class it is used only to read
        /// MotorRatedTorque in the constructor.
        /// </summary>
        private SettingsMotor _motor;

        /// <summary>
        /// _motionController is not assigned in this class, so every read below depends on it being
        /// set through the base constructor call. The drive's object dictionary has to contain
        /// 0x1018/0x02, and the parameter table has to hold every key looked up below for this
        /// product code.
        /// </summary>
        public V201ViewModel(MotionController motionController)
            : base(motionController)
        {
            // The outputs view model shares this controller and is created before anything is read
            // from the drive.
            _outputsViewModel = new OutputsViewModel(motionController);

            // The product code is read from the drive during construction, so building this view
            // model needs a reachable or virtual controller. A failed read throws out of the
            // constructor.
            MCObject obj = _motionController.getObjectByIndex("0x1018", "0x02");
            // The object returned by the network read is the one whose Value is decoded. The
            // object found by the lookup is replaced by it.
            obj = _motionController.readMCObjectFromNetwork(obj);
            // The register is decoded as unsigned 32-bit. For example, a stored 14403 gives the
            // key "14403" for every table lookup below.
            ProductCodeValue = DataConverter.getNumericValueU32(obj.Value);
            // The parameter table is reached through its shared Instance. Every table lookup in
            // this constructor uses this one reference.
            ParametersConverter parametersConverter = ParametersConverter.Instance;
            // Only product code 14403 sets _bIsSmi22. That flag decides whether the shunt
            // registers under 0x2103 are read here and written in LoadProgram.
            if (ProductCodeValue == 14403)
            {
                _bIsSmi22 = true;
            }
            else
            {
                _bIsSmi22 = false;
            }

            // Set out1 as type11 and out1 image.            
            _outputsViewModel.IsType11Enabled = true;
            // Type 11 starts both enabled and checked. Unless the user unchecks it, LoadProgram
            // writes 11 to 0x2C00/0x01 and 0 to subindexes 0x02-0x05.
            _outputsViewModel.IsType11Checked = true;
            _outputImageSource = OUTPUT_1_IMAGE_SOURCE;

            // Setting hardcoded values to test.
            _projName = "V201";
            _isIN1HighActive = true;
            _isIN2HighActive = true;
            _isIN3HighActive = true;
            _isIN4HighActive = true;
            // The holding torque starts at 150 on both virtual and real drives and is not read
            // from any register here.
            _holdingTorque = 150.0;

            _input6SMaxValue = "Max (rpm)";
            _input6SMinValue = "Min (rpm)";
            // The second input's numeric range starts at 0 to 4096. LoadProgram sends these
            // numbers to the drive unchanged.
            _input6PMaxValue = 4096;
            _input6PMinValue = 0;
            // These are set through the properties rather than the fields, so each setter also
            // clears the other two mode flags of its group.
            IsInput6S_010V = true;
            IsInput6P_010V = true;

            // Parameter lookups are keyed by the product code as a decimal string. uint.Parse and
            // double.Parse throw if an entry is missing or not numeric, and they use the current
            // culture's number format.
            _u32ContinuousTorqueMaximum = uint.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "V201_ContinuousTorqueMaximum"));
			// Unlike ContinuousTorqueMaximum, this bound is parsed as a double, so the table entry
			// may hold a fractional value.
			_dPeakTorqueMaximum = double.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "V201_PeakTorqueMaximum"));
             // The table value is stored as it is, and the MaximumSWVoltage property divides it by
             // 1000 when read.
             _dMaximumSWVoltage = double.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "MaximumOverVoltageWarningLevel"));
			
            // Both shunt flags start at disabled before the virtual branch is chosen. On a drive
            // whose product code is not 14403 no shunt register is read, so they keep these
            // values.
            _bIsShuntDisabled = true;
            _bIsShuntEnabled = false;
            // _motor is captured before the branch because the non-virtual branch takes the
            // continuous torque from the motor's rated torque.
            _motor = _motionController.ConfigHelper.MotorSettings;
            // A virtual node has no drive to read from, so values come from the parameter table
            // and fixed defaults. Otherwise every value below is read from the drive.
            if (_motionController.OnlineInfo.IsVirtualNode)
            {
                // For virtual nodes, the torques, current limit, warning voltage and gains all
                // come from the parameter table for this product code.
                _u32ContinuousTorque = uint.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "V201_ContinuousTorque"));
                _dPeakTorque = double.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "V201_PeakTorque"));
                // These are fixed defaults. Peak time and the two time values are raw register
                // values. The velocity window and threshold of 10 are in rpm, the same unit the
                // drive branch converts to.
                _u16PeakTime = 2000;
                _dVelocityWindow = 10;
                _u16VelocityWindowTime = 10;
                _dVelocityThreshold = 10;
                _u16VelocityThresholdTime = 100;
                // On a virtual node the current limit comes from the table. The drive branch
                // instead reads 0x6073 and converts it to mA.
                _dMaxCurrent = double.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "MaximumSystemCurrent"));
                // Voltage and temperature fields hold thousandths of the unit shown to the user.
                // For example, 8000 displays as 8, -40000 as -40 and 110000 as 110.
                _dMinimumSWVoltage = 8000;
                // Stored without scaling. LoadProgram multiplies SWVoltage by 1000 when writing
                // 0x2101/0x02, so the register receives this table value times 1000.
                _dSWVoltage = double.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "OverVoltageWarningLevel"));
                _dMinimumSWTemperature = -40000;
                _dMaximumSWTemperature = 110000;
                // Raw hysteresis default, written unchanged to 0x2C00/0x1B by LoadProgram.
                _analogInputHisteresis = 2;
                // On a virtual node the three gains come from the table under keys with the V200_
                // prefix.
                _u32ProportionalGain = uint.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "V200_ProportionalGain"));
                _u32IntegralGain = uint.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "V200_IntegralGain"));
                _u32DerivativeGain = uint.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "V200_DerativeGain"));
                // Shunt values get defaults only for product code 14403. On other products they
                // keep their zero defaults, and LoadProgram does not write them.
                if (_bIsSmi22)
                {
                    _bIsShuntDisabled = true;
                    _bIsShuntEnabled = false;
                    // The shunt threshold and hysteresis are kept in raw drive units and written
                    // back unchanged.
                    _shuntBallastThreshold = 78000;
                    _shuntHysteresis = 5;
                }
            }
            else
            {
                // On a real drive the continuous torque comes from the motor settings and is not
                // read from 0x2702/0x03, even though LoadProgram writes it to that register.
                _u32ContinuousTorque = _motor.MotorRatedTorque;
                // Each read below follows the same three steps: look up the object by index and
                // subindex, read it from the network, and decode it with the width of that
                // register. Any failed read throws out of the constructor.
                MCObject obj2 = _motionController.getObjectByIndex("0x2702", "0x01");
                obj2 = _motionController.readMCObjectFromNetwork(obj2);
                // Peak torque is converted from native units to mNm as a rounded string and then
                // parsed back into a double.
                _dPeakTorque = double.Parse(GetmNmCurrentFrom_Native(DataConverter.getNumericValueU16(obj2.Value)));
                MCObject obj3 = _motionController.getObjectByIndex("0x2702", "0x02");
                obj3 = _motionController.readMCObjectFromNetwork(obj3);
                // The peak time is kept in raw register units with no conversion.
                _u16PeakTime = DataConverter.getNumericValueU16(obj3.Value);
                MCObject obj4 = _motionController.getObjectByIndex("0x606D", "0x00");
                obj4 = _motionController.readMCObjectFromNetwork(obj4);
                // The rpm value is rounded to a whole-number string and parsed back, so any
                // fraction of an rpm from the drive is lost.
                _dVelocityWindow = double.Parse(GetrpmVelocityFrom_native(DataConverter.getNumericValueU16(obj4.Value)));
                MCObject obj5 = _motionController.getObjectByIndex("0x606E", "0x00");
                obj5 = _motionController.readMCObjectFromNetwork(obj5);
                _u16VelocityWindowTime = DataConverter.getNumericValueU16(obj5.Value);
                MCObject obj6 = _motionController.getObjectByIndex("0x606F", "0x00");
                obj6 = _motionController.readMCObjectFromNetwork(obj6);
                _dVelocityThreshold = double.Parse(GetrpmVelocityFrom_native(DataConverter.getNumericValueU16(obj6.Value)));
                MCObject obj7 = _motionController.getObjectByIndex("0x6070", "0x00");
                obj7 = _motionController.readMCObjectFromNetwork(obj7);
                _u16VelocityThresholdTime = DataConverter.getNumericValueU16(obj7.Value);
                MCObject obj8 = _motionController.getObjectByIndex("0x6073", "0x00");
                obj8 = _motionController.readMCObjectFromNetwork(obj8);
                // The converted current is rounded to whole mA before it is parsed into the double
                // field.
                _dMaxCurrent = double.Parse(GetmACurrentFrom_native(DataConverter.getNumericValueU16(obj8.Value)));
                MCObject obj10 = _motionController.getObjectByIndex("0x2101", "0x03");
                obj10 = _motionController.readMCObjectFromNetwork(obj10);
                // Stored raw, in the thousandths that the MinimumSWVoltage property divides out.
                _dMinimumSWVoltage = DataConverter.getNumericValueU32(obj10.Value);
                MCObject obj11 = _motionController.getObjectByIndex("0x2101", "0x02");
                obj11 = _motionController.readMCObjectFromNetwork(obj11);
                // This assignment goes through the SWVoltage property, so it raises a change
                // notification. LoadProgram multiplies the value by 1000 again before writing it.
                SWVoltage = DataConverter.getNumericValueU32(obj11.Value) / 1000.0;
                MCObject obj13 = _motionController.getObjectByIndex("0x20C2", "0x03");
                obj13 = _motionController.readMCObjectFromNetwork(obj13);
                // Temperatures are decoded as signed 32-bit values so that readings below zero are
                // kept. The voltage registers above use the unsigned decoder.
                _dMinimumSWTemperature = DataConverter.getNumericValue32(obj13.Value);
                MCObject obj14 = _motionController.getObjectByIndex("0x20C2", "0x02");
                obj14 = _motionController.readMCObjectFromNetwork(obj14);
                _dMaximumSWTemperature = DataConverter.getNumericValue32(obj14.Value);
                MCObject obj15 = _motionController.getObjectByIndex("0x2C00", "0x1B");
                obj15 = _motionController.readMCObjectFromNetwork(obj15);
                // The signed 32-bit value is passed through its decimal string into uint.Parse. A
                // negative value therefore throws and aborts construction.
                _analogInputHisteresis = uint.Parse(DataConverter.getNumericValue32(obj15.Value).ToString());
                MCObject obj16 = _motionController.getObjectByIndex("0x2500", "0x01");
                obj16 = _motionController.readMCObjectFromNetwork(obj16);
                // The gains are decoded as unsigned 32-bit values and stored without conversion.
                // LoadProgram writes them back as the same numbers.
                _u32ProportionalGain = DataConverter.getNumericValueU32(obj16.Value);
                MCObject obj17 = _motionController.getObjectByIndex("0x2500", "0x02");
                obj17 = _motionController.readMCObjectFromNetwork(obj17);
                _u32IntegralGain = DataConverter.getNumericValueU32(obj17.Value);
                MCObject obj18 = _motionController.getObjectByIndex("0x2500", "0x03");
                obj18 = _motionController.readMCObjectFromNetwork(obj18);
                _u32DerivativeGain = DataConverter.getNumericValueU32(obj18.Value);
                if (_bIsSmi22)
                {
                    MCObject obj19 = _motionController.getObjectByIndex("0x2103", "0x01");
                    obj19 = _motionController.readMCObjectFromNetwork(obj19);
                    // Only a raw byte value of exactly 1 counts as shunt enabled. Any other value
                    // leaves the shunt disabled. The two flags are always set as an opposite pair.
                    if (DataConverter.getNumericValueU8(obj19.Value) == 1)
                    {
                        _bIsShuntDisabled = false;
                        _bIsShuntEnabled = true;
                    }
                    else
                    {
                        _bIsShuntDisabled = true;
                        _bIsShuntEnabled = false;
                    }
                    MCObject obj20 = _motionController.getObjectByIndex("0x2103", "0x04");
                    obj20 = _motionController.readMCObjectFromNetwork(obj20);
                    // The threshold is decoded as a signed 32-bit value into an int, while the
                    // enable flag and the hysteresis are single bytes.
                    _shuntBallastThreshold = DataConverter.getNumericValue32(obj20.Value);
                    MCObject obj21 = _motionController.getObjectByIndex("0x2103", "0x03");
                    obj21 = _motionController.readMCObjectFromNetwork(obj21);
                    _shuntHysteresis = DataConverter.getNumericValueU8(obj21.Value);
                }
            }

            // Velocities are in rpm and accelerations in rpm/s, since LoadProgram converts them
            // with the rpm and rpm/s helpers. Pulse counts and MinGpiTime are written without
            // conversion.
            _minGpiTime = 15;
            _pulses1 = 1000;
            _pulses2 = 2000;
            _pulses3 = 3000;

            // The four injection profiles start with equal velocity, acceleration and
            // deceleration. Only the speed bands below have different starting values.
            _velocity1 = 1000;
            _velocity2 = 1000;
            _velocity3 = 1000;
            _velocity4 = 1000;
            _acceleration1 = 4000;
            _acceleration2 = 4000;
            _acceleration3 = 4000;
            _acceleration4 = 4000;
            _deceleration1 = 4000;
            _deceleration2 = 4000;
            _deceleration3 = 4000;
            _deceleration4 = 4000;

            // The speed bands start next to one another: each band's minimum equals the previous
            // band's maximum. Band 1 starts at 1, and band 4 ends at 3500.
            _minVelocity1 = 1;
            _minVelocity2 = 1000;
            _minVelocity3 = 2000;
            _minVelocity4 = 3000;
            _maxVelocity1 = 1000;
            _maxVelocity2 = 2000;
            _maxVelocity3 = 3000;
            _maxVelocity4 = 3500;
            _spAcceleration1 = 4000;
            _spAcceleration2 = 4000;
            _spAcceleration3 = 4000;
            _spAcceleration4 = 4000;
            _spDeceleration1 = 4000;
            _spDeceleration2 = 4000;
            _spDeceleration3 = 4000;
            _spDeceleration4 = 4000;

            // The per-profile velocity bounds come from the parameter table for this product code.
            // They are exposed for the view and are not used to clamp the velocities.
            _velocity1MinValue = double.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "V201_MinVelocity1"));
            _velocity2MinValue = double.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "V201_MinVelocity2"));
            _velocity3MinValue = double.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "V201_MinVelocity3"));
            _velocity4MinValue = double.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "V201_MinVelocity4"));
            _velocity1MaxValue = double.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "V201_MaxVelocity1"));
            _velocity2MaxValue = double.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "V201_MaxVelocity2"));
            _velocity3MaxValue = double.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "V201_MaxVelocity3"));
            _velocity4MaxValue = double.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "V201_MaxVelocity4"));
            // _motionLimits is the controller's MotionLimits settings object. The torque setters
            // change it in place and write the whole category to the drive.
            _motionLimits = _motionController.ConfigHelper.MotionLimitsSettings;
        }

        /// <summary>
        /// LoadProgram and both XML settings methods read _outputsViewModel, so replacing it here
        /// changes which output settings they use.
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
        /// Path of the image shown for the outputs. The constructor sets it to
        /// OUTPUT_1_IMAGE_SOURCE through the field, so no notification is raised at that point.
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
        /// Backed by _projName. It is saved and restored as the ProjectName element and is not
        /// written to the drive.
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
        /// Feeds bit 0 of the polarity word. True leaves the bit set, and false clears it, giving
        /// 65534 when only IN1 is low-active.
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

        /// <summary>
        /// Feeds bit 1 of the polarity word. False clears value 2 from the word.
        /// </summary>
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

        /// <summary>
        /// Feeds bit 2 of the polarity word. False clears value 4 from the word.
        /// </summary>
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

        /// <summary>
        /// Saved and restored with the XML settings like the other three input flags.
        /// </summary>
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

        public string Input6SMaxValue
        {
            get
            {
                return _input6SMaxValue;
            }
            set
            {
                _input6SMaxValue = value;
                OnPropertyChanged(() => Input6SMaxValue);
            }
        }

        public string Input6SMinValue
        {
            get
            {
                return _input6SMinValue;
            }
            set
            {
                _input6SMinValue = value;
                OnPropertyChanged(() => Input6SMinValue);
            }
        }

        /// <summary>
        /// Written unconverted to 0x2C00/0x19 and saved as the Input6PMaxValue element. It is
        /// formatted with the current culture in both places.
        /// </summary>
        public double Input6PMaxValue
        {
            get
            {
                return _input6PMaxValue;
            }
            set
            {
                _input6PMaxValue = value;
                OnPropertyChanged(() => Input6PMaxValue);
            }
        }

        /// <summary>
        /// Written unconverted to 0x2C00/0x1A, the subindex after the maximum.
        /// </summary>
        public double Input6PMinValue
        {
            get
            {
                return _input6PMinValue;
            }
            set
            {
                _input6PMinValue = value;
                OnPropertyChanged(() => Input6PMinValue);
            }
        }

        public bool IsInput6S_010V
        {
            get
            {
                return _isInput6S_010V;
            }
            set
            {
                _isInput6S_010V = value;
                OnPropertyChanged(() => IsInput6S_010V);

                // Setting a flag to true clears the other two in its group. Setting a flag to
                // false changes nothing else, so all three can end up false, and LoadProgram then
                // writes mode 0, the same as 0-10 V. The nested setters are given false, so they
                // stop after one level.
                if (_isInput6S_010V)
                {
                    IsInput6S_05V = false;
                    IsInput6S_PWM = false;
                }
            }
        }

        /// <summary>
        /// Same grouping as IsInput6S_010V. Setting this to true clears the 0-10 V and PWM flags,
        /// and LoadProgram then writes mode 1 to 0x2C00/0x15.
        /// </summary>
        public bool IsInput6S_05V
        {
            get
            {
                return _isInput6S_05V;
            }
            set
            {
                _isInput6S_05V = value;
                OnPropertyChanged(() => IsInput6S_05V);

                if (_isInput6S_05V)
                {
                    IsInput6S_010V = false;
                    IsInput6S_PWM = false;
                }
            }
        }

        /// <summary>
        /// Setting this to true clears the other two flags in the first group, and LoadProgram then
        /// writes mode 2 to 0x2C00/0x15.
        /// </summary>
        public bool IsInput6S_PWM
        {
            get
            {
                return _isInput6S_PWM;
            }
            set
            {
                _isInput6S_PWM = value;
                OnPropertyChanged(() => IsInput6S_PWM);

                if (_isInput6S_PWM)
                {
                    IsInput6S_010V = false;
                    IsInput6S_05V = false;
                }
            }
        }

        /// <summary>
        /// Second group, for register 0x2C00/0x18. Setting this to true clears only the other two
        /// flags of this group and never touches the first group.
        /// </summary>
        public bool IsInput6P_010V
        {
            get
            {
                return _isInput6P_010V;
            }
            set
            {
                _isInput6P_010V = value;
                OnPropertyChanged(() => IsInput6P_010V);

                if (_isInput6P_010V)
                {
                    IsInput6P_05V = false;
                    IsInput6P_PWM = false;
                }
            }
        }

        /// <summary>
        /// Setting this to true clears the second group's 0-10 V and PWM flags, and LoadProgram
        /// then writes mode 1 to 0x2C00/0x18.
        /// </summary>
        public bool IsInput6P_05V
        {
            get
            {
                return _isInput6P_05V;
            }
            set
            {
                _isInput6P_05V = value;
                OnPropertyChanged(() => IsInput6P_05V);

                if (_isInput6P_05V)
                {
                    IsInput6P_010V = false;
                    IsInput6P_PWM = false;
                }
            }
        }

        /// <summary>
        /// Setting this to true clears the second group's 0-10 V and 0-5 V flags, and LoadProgram
        /// then writes mode 2 to 0x2C00/0x18.
        /// </summary>
        public bool IsInput6P_PWM
        {
            get
            {
                return _isInput6P_PWM;
            }
            set
            {
                _isInput6P_PWM = value;
                OnPropertyChanged(() => IsInput6P_PWM);

                if (_isInput6P_PWM)
                {
                    IsInput6P_010V = false;
                    IsInput6P_05V = false;
                }
            }
        }

        /// <summary>
        /// Value in mNm. LoadProgram converts it to native torque units and writes it to
        /// 0x2702/0x03. uint.Parse on load rejects negative or fractional text.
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

        /// <summary>
        /// Bound from the parameter table for the view. The ContinuousTorque setter does not check
        /// against it.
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
        /// Value in mNm, converted with the same torque helper as the continuous torque and written
        /// to 0x2702/0x01.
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
        /// Table bound exposed for the view. The PeakTorque setter accepts values above it.
        /// </summary>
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
        /// Raw 16-bit value for 0x2702/0x02. ushort.Parse in LoadApplicationSettings rejects saved
        /// text outside 0 to 65535.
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
        /// Held in rpm and converted to native units only when LoadProgram writes 0x606D.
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
        /// Raw 16-bit time value for 0x606E, written without conversion.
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

        /// <summary>
        /// Held in rpm and converted to native units only when LoadProgram writes 0x606F.
        /// </summary>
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

        /// <summary>
        /// Raw 16-bit time value for 0x6070, written without conversion.
        /// </summary>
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
        /// Written unconverted to 0x2C00/0x1B and saved as the AnalogInputHisteresis element.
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
        /// Held in mA. LoadProgram converts it to the rated-current scale and rounds it to a whole
        /// number before writing 0x6073.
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

        // Max Current allowed in device
        public double MaximumHWPeakCurrent
        {
            get
            {
                // Without a controller a fixed fallback is returned. Otherwise the value is read
                // from the synced system protection settings each time.
                if (_motionController == null)
                    return 25000.0;
                return _motionController.ConfigHelperSync.SystemProtectionSettings.MaximumHWPeakCurrent;
            }
        }

        public double MinimumHWVoltage
        {
            get
            {
                // The drive value is in thousandths of a volt, so 8000 reads as 8.0. The fallback
                // is already in volts.
                if (_motionController == null)
                    return 8.0;
                return _motionController.ConfigHelperSync.SystemProtectionSettings.MinimumHWVoltage / 1000.0;
            }
        }

        public double MinimumSWVoltage
        {
            get
            {
                // The getter returns the field divided by 1000 and the setter stores the value
                // times 1000. For example, entering 12.5 stores 12500.
                return _dMinimumSWVoltage / 1000;
            }
            set
            {
                _dMinimumSWVoltage = value * 1000;
                OnPropertyChanged(() => MinimumSWVoltage);
            }
        }

        /// <summary>
        /// Uses the same scaling by 1000 as MinimumSWVoltage, so entering 60 stores 60000. No
        /// register is written from this value.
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
        /// Holds volts with no scaling in either direction. The register scale is applied only when
        /// LoadProgram multiplies by 1000.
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
                // Notifies with the literal name "SWVoltage" rather than the expression form used
                // by most properties here.
                OnPropertyChanged("SWVoltage");
            }
        }

        public double MinimumHWTemperature
        {
            get
            {
                if (_motionController == null)
                    return -40.0;
                // The drive value is in thousandths of a degree, so it is divided by 1000. The
                // fallback is already in degrees.
                return _motionController.ConfigHelperSync.SystemProtectionSettings.MinimumHWTemperature / 1000.0;
            }
        }

        /// <summary>
        /// Scaled by 1000 in both directions, so entering -40 stores -40000. LoadProgram sends that
        /// number through Convert.ToInt32 to 0x20C2/0x03.
        /// </summary>
        public double MinimumSWTemperature
        {
            get
            {
                return _dMinimumSWTemperature / 1000.0;
            }
            set
            {
                _dMinimumSWTemperature = value * 1000;
                OnPropertyChanged(() => MinimumSWTemperature);
            }
        }

        /// <summary>
        /// Entering 110 stores 110000, which LoadProgram writes to 0x20C2/0x02.
        /// </summary>
        public double MaximumSWTemperature
        {
            get
            {
                return _dMaximumSWTemperature / 1000.0;
            }
            set
            {
                _dMaximumSWTemperature = value * 1000;
                OnPropertyChanged(() => MaximumSWTemperature);
            }
        }

        /// <summary>
        /// Written unconverted to 0x2500/0x01.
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

        /// <summary>
        /// Written unconverted to 0x2500/0x02.
        /// </summary>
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

        /// <summary>
        /// Written unconverted to 0x2500/0x03.
        /// </summary>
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
        /// Written to 0x2C00/0x32 with the current culture's ToString, so a fractional value is
        /// sent with a decimal part.
        /// </summary>
        public double MinGpiTime
        {
            get
            {
                return _minGpiTime;
            }
            set
            {
                _minGpiTime = value;
                OnPropertyChanged(() => MinGpiTime);
            }
        }

        /// <summary>
        /// Pulse count written to 0x2C00/0x23, just ahead of profile 1's velocity.
        /// </summary>
        public double Pulses1
        {
            get
            {
                return _pulses1;
            }
            set
            {
                _pulses1 = value;
                OnPropertyChanged(() => Pulses1);
            }
        }

        /// <summary>
        /// Pulse count written to 0x2C00/0x27, just ahead of profile 2's velocity.
        /// </summary>
        public double Pulses2
        {
            get
            {
                return _pulses2;
            }
            set
            {
                _pulses2 = value;
                OnPropertyChanged(() => Pulses2);
            }
        }

        /// <summary>
        /// Pulse count written to 0x2C00/0x2B, just ahead of profile 3's velocity.
        /// </summary>
        public double Pulses3
        {
            get
            {
                return _pulses3;
            }
            set
            {
                _pulses3 = value;
                OnPropertyChanged(() => Pulses3);
            }
        }

        /// <summary>
        /// Converted from rpm to native units and written to 0x2C00/0x24.
        /// </summary>
        public double Velocity1
        {
            get
            {
                return _velocity1;
            }
            set
            {
                _velocity1 = value;
                OnPropertyChanged(() => Velocity1);
            }
        }

        /// <summary>
        /// Converted from rpm to native units and written to 0x2C00/0x28.
        /// </summary>
        public double Velocity2
        {
            get
            {
                return _velocity2;
            }
            set
            {
                _velocity2 = value;
                OnPropertyChanged(() => Velocity2);
            }
        }

        /// <summary>
        /// Converted from rpm to native units and written to 0x2C00/0x2C.
        /// </summary>
        public double Velocity3
        {
            get
            {
                return _velocity3;
            }
            set
            {
                _velocity3 = value;
                OnPropertyChanged(() => Velocity3);
            }
        }

        /// <summary>
        /// Converted from rpm and written to 0x2C00/0x20. Profile 4 is the first injection profile
        /// LoadProgram writes.
        /// </summary>
        public double Velocity4
        {
            get
            {
                return _velocity4;
            }
            set
            {
                _velocity4 = value;
                OnPropertyChanged(() => Velocity4);
            }
        }

        /// <summary>
        /// Converted from rpm/s and written to 0x2C00/0x25.
        /// </summary>
        public double Acceleration1
        {
            get
            {
                return _acceleration1;
            }
            set
            {
                _acceleration1 = value;
                OnPropertyChanged(() => Acceleration1);
            }
        }

        /// <summary>
        /// Converted from rpm/s and written to 0x2C00/0x29.
        /// </summary>
        public double Acceleration2
        {
            get
            {
                return _acceleration2;
            }
            set
            {
                _acceleration2 = value;
                OnPropertyChanged(() => Acceleration2);
            }
        }

        /// <summary>
        /// Converted from rpm/s and written to 0x2C00/0x2D.
        /// </summary>
        public double Acceleration3
        {
            get
            {
                return _acceleration3;
            }
            set
            {
                _acceleration3 = value;
                OnPropertyChanged(() => Acceleration3);
            }
        }

        /// <summary>
        /// Converted from rpm/s and written to 0x2C00/0x21, right after Velocity4.
        /// </summary>
        public double Acceleration4
        {
            get
            {
                return _acceleration4;
            }
            set
            {
                _acceleration4 = value;
                OnPropertyChanged(() => Acceleration4);
            }
        }

        /// <summary>
        /// Converted from rpm/s and written to 0x2C00/0x26.
        /// </summary>
        public double Deceleration1
        {
            get
            {
                return _deceleration1;
            }
            set
            {
                _deceleration1 = value;
                OnPropertyChanged(() => Deceleration1);
            }
        }

        /// <summary>
        /// Converted from rpm/s and written to 0x2C00/0x2A.
        /// </summary>
        public double Deceleration2
        {
            get
            {
                return _deceleration2;
            }
            set
            {
                _deceleration2 = value;
                OnPropertyChanged(() => Deceleration2);
            }
        }

        /// <summary>
        /// Converted from rpm/s and written to 0x2C00/0x2E, the last injection register.
        /// </summary>
        public double Deceleration3
        {
            get
            {
                return _deceleration3;
            }
            set
            {
                _deceleration3 = value;
                OnPropertyChanged(() => Deceleration3);
            }
        }

        /// <summary>
        /// Converted from rpm/s and written to 0x2C00/0x22, closing profile 4's block.
        /// </summary>
        public double Deceleration4
        {
            get
            {
                return _deceleration4;
            }
            set
            {
                _deceleration4 = value;
                OnPropertyChanged(() => Deceleration4);
            }
        }

        /// <summary>
        /// Band 1 minimum. It is converted from rpm and written to 0x2C00/0x33, the first band
        /// register.
        /// </summary>
        public double MinVelocity1
        {
            get
            {
                return _minVelocity1;
            }
            set
            {
                _minVelocity1 = value;
                OnPropertyChanged(() => MinVelocity1);
            }
        }

        /// <summary>
        /// Band 2 minimum, written to 0x2C00/0x37.
        /// </summary>
        public double MinVelocity2
        {
            get
            {
                return _minVelocity2;
            }
            set
            {
                _minVelocity2 = value;
                OnPropertyChanged(() => MinVelocity2);
            }
        }

        /// <summary>
        /// Band 3 minimum, written to 0x2C00/0x3B.
        /// </summary>
        public double MinVelocity3
        {
            get
            {
                return _minVelocity3;
            }
            set
            {
                _minVelocity3 = value;
                OnPropertyChanged(() => MinVelocity3);
            }
        }

        /// <summary>
        /// Band 4 minimum, written to 0x2C00/0x3F.
        /// </summary>
        public double MinVelocity4
        {
            get
            {
                return _minVelocity4;
            }
            set
            {
                _minVelocity4 = value;
                OnPropertyChanged(() => MinVelocity4);
            }
        }

        /// <summary>
        /// Band 1 maximum, written to 0x2C00/0x34. No setter checks it against MinVelocity1.
        /// </summary>
        public double MaxVelocity1
        {
            get
            {
                return _maxVelocity1;
            }
            set
            {
                _maxVelocity1 = value;
                OnPropertyChanged(() => MaxVelocity1);
            }
        }

        /// <summary>
        /// Band 2 maximum, written to 0x2C00/0x38.
        /// </summary>
        public double MaxVelocity2
        {
            get
            {
                return _maxVelocity2;
            }
            set
            {
                _maxVelocity2 = value;
                OnPropertyChanged(() => MaxVelocity2);
            }
        }

        /// <summary>
        /// Band 3 maximum, written to 0x2C00/0x3C.
        /// </summary>
        public double MaxVelocity3
        {
            get
            {
                return _maxVelocity3;
            }
            set
            {
                _maxVelocity3 = value;
                OnPropertyChanged(() => MaxVelocity3);
            }
        }

        /// <summary>
        /// Band 4 maximum, written to 0x2C00/0x40.
        /// </summary>
        public double MaxVelocity4
        {
            get
            {
                return _maxVelocity4;
            }
            set
            {
                _maxVelocity4 = value;
                OnPropertyChanged(() => MaxVelocity4);
            }
        }

        /// <summary>
        /// Band 1 acceleration in rpm/s, written to 0x2C00/0x35.
        /// </summary>
        public double SpAcceleration1
        {
            get
            {
                return _spAcceleration1;
            }
            set
            {
                _spAcceleration1 = value;
                OnPropertyChanged(() => SpAcceleration1);
            }
        }

        /// <summary>
        /// Band 2 acceleration, written to 0x2C00/0x39.
        /// </summary>
        public double SpAcceleration2
        {
            get
            {
                return _spAcceleration2;
            }
            set
            {
                _spAcceleration2 = value;
                OnPropertyChanged(() => SpAcceleration2);
            }
        }

        /// <summary>
        /// Band 3 acceleration, written to 0x2C00/0x3D.
        /// </summary>
        public double SpAcceleration3
        {
            get
            {
                return _spAcceleration3;
            }
            set
            {
                _spAcceleration3 = value;
                OnPropertyChanged(() => SpAcceleration3);
            }
        }

        /// <summary>
        /// Band 4 acceleration, written to 0x2C00/0x41.
        /// </summary>
        public double SpAcceleration4
        {
            get
            {
                return _spAcceleration4;
            }
            set
            {
                _spAcceleration4 = value;
                OnPropertyChanged(() => SpAcceleration4);
            }
        }

        /// <summary>
        /// Band 1 deceleration in rpm/s, written to 0x2C00/0x36.
        /// </summary>
        public double SpDeceleration1
        {
            get
            {
                return _spDeceleration1;
            }
            set
            {
                _spDeceleration1 = value;
                OnPropertyChanged(() => SpDeceleration1);
            }
        }

        /// <summary>
        /// Band 2 deceleration, written to 0x2C00/0x3A.
        /// </summary>
        public double SpDeceleration2
        {
            get
            {
                return _spDeceleration2;
            }
            set
            {
                _spDeceleration2 = value;
                OnPropertyChanged(() => SpDeceleration2);
            }
        }

        /// <summary>
        /// Band 3 deceleration, written to 0x2C00/0x3E.
        /// </summary>
        public double SpDeceleration3
        {
            get
            {
                return _spDeceleration3;
            }
            set
            {
                _spDeceleration3 = value;
                OnPropertyChanged(() => SpDeceleration3);
            }
        }

        /// <summary>
        /// Band 4 deceleration, written to 0x2C00/0x42, the last register LoadProgram writes before
        /// the 0x2C10 pair.
        /// </summary>
        public double SpDeceleration4
        {
            get
            {
                return _spDeceleration4;
            }
            set
            {
                _spDeceleration4 = value;
                OnPropertyChanged(() => SpDeceleration4);
            }
        }

        /// <summary>
        /// Table bound for Velocity1, set once at construction. This and the other seven velocity
        /// bounds are not part of the XML settings.
        /// </summary>
        public double Velocity1MinValue
        {
            get
            {
                return _velocity1MinValue;
            }
            set
            {
                _velocity1MinValue = value;
                OnPropertyChanged(() => Velocity1MinValue);
            }
        }

        public double Velocity2MinValue
        {
            get
            {
                return _velocity2MinValue;
            }
            set
            {
                _velocity2MinValue = value;
                OnPropertyChanged(() => Velocity2MinValue);
            }
        }

        public double Velocity3MinValue
        {
            get
            {
                return _velocity3MinValue;
            }
            set
            {
                _velocity3MinValue = value;
                OnPropertyChanged(() => Velocity3MinValue);
            }
        }

        public double Velocity4MinValue
        {
            get
            {
                return _velocity4MinValue;
            }
            set
            {
                _velocity4MinValue = value;
                OnPropertyChanged(() => Velocity4MinValue);
            }
        }

        /// <summary>
        /// Upper table bound for Velocity1, set at construction and not saved to XML.
        /// </summary>
        public double Velocity1MaxValue
        {
            get
            {
                return _velocity1MaxValue;
            }
            set
            {
                _velocity1MaxValue = value;
                OnPropertyChanged(() => Velocity1MaxValue);
            }
        }

        public double Velocity2MaxValue
        {
            get
            {
                return _velocity2MaxValue;
            }
            set
            {
                _velocity2MaxValue = value;
                OnPropertyChanged(() => Velocity2MaxValue);
            }
        }

        public double Velocity3MaxValue
        {
            get
            {
                return _velocity3MaxValue;
            }
            set
            {
                _velocity3MaxValue = value;
                OnPropertyChanged(() => Velocity3MaxValue);
            }
        }

        public double Velocity4MaxValue
        {
            get
            {
                return _velocity4MaxValue;
            }
            set
            {
                _velocity4MaxValue = value;
                OnPropertyChanged(() => Velocity4MaxValue);
            }
        }

        /// <summary>
        /// These range bounds for the view are converted from drive units to the user velocity unit
        /// on every read.
        /// </summary>
        public double VelocityWindowMinValue
        {
            // Nothing backs this with a field. Each get reads the synced threshold settings again
            // and converts them, so no change notification is raised when the underlying value
            // changes.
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

        public ushort VelocityWindowTimeMinValue
        {
            get
            {
                // Time bounds are returned in drive units with no conversion, matching the raw
                // time values written to 0x606E and 0x6070.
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
        /// Setting this does not change IsShuntEnabled. LoadProgram looks only at _bIsShuntEnabled
        /// when writing 0x2103/0x01.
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

        /// <summary>
        /// Decides whether 1 or 0 is written to 0x2103/0x01, and only when IsSmi22 is true.
        /// </summary>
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
        /// Raw value for 0x2103/0x04. LoadApplicationSettings assigns the field directly instead of
        /// going through this property.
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
        /// Raw value for 0x2103/0x03. LoadApplicationSettings also assigns this field directly.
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
        /// Set from the product code at construction. LoadProgram checks this property, so a value
        /// set later decides whether the three 0x2103 registers are written, even though the
        /// constructor did not read them.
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

        //This comes from MotionSettings
        public double MinimumTorque
        {
            // Reads the limits object held in _motionLimits and converts drive units to user
            // torque units on every get.
            get
            {
                return _motionController.UnitsConverter.GetTorqueUserValue(_motionLimits.MinimumTorque);
            }
            set
            {
                // The value is converted from user torque units to drive units and written to the
                // drive at once through the MotionLimits category. This setter raises no change
                // notification.
                _motionLimits.MinimumTorque = _motionController.UnitsConverter.GetTorqueDriveValue(value);
                CategoryHelper.WriteParametersOfCategory(Category.MotionLimits, _motionController, false, false, true,
                    CategoryHelper.GetMotionFriendlyCategoryInfo(Category.MotionLimits, _motionController));
            }
        }

        /// <summary>
        /// These bounds come from ConfigHelperSync, while the torque values come from the
        /// ConfigHelper object held in _motionLimits.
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

        public string TorqueUnits
        {
            get
            {
                return UnitsConverter.GetTorqueUnits(_motionController);
            }
        }

        //This comes from MotionSettings
        public double MaximumTorque
        {
            get
            {
                return _motionController.UnitsConverter.GetTorqueUserValue(_motionLimits.MaximumTorque);
            }
            set
            {
                // Same immediate write to the drive as MinimumTorque, and likewise no change
                // notification.
                _motionLimits.MaximumTorque = _motionController.UnitsConverter.GetTorqueDriveValue(value);
                CategoryHelper.WriteParametersOfCategory(Category.MotionLimits, _motionController, false, false, true,
                    CategoryHelper.GetMotionFriendlyCategoryInfo(Category.MotionLimits, _motionController));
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


        

        #region Unit conversion

        /// <summary>
        /// Converts mNm to native torque units and formats the result without rounding.
        /// </summary>
        private string GetNativeTorqueFrom_mNm(double torque_mNm)
        {
            return _motionController.UnitsConverter.torqueUserToNative(torque_mNm, "mNm").ToString();
        }
        /// <summary>
        /// Performs the same mNm-to-native torque conversion. LoadProgram uses this method for both
        /// torque registers in 0x2702.
        /// </summary>
        private string GetNativeCurrentFrom_mNm(double torque_mNm)
        {
            return _motionController.UnitsConverter.torqueUserToNative(torque_mNm, "mNm").ToString();
        }
        /// <summary>
        /// Math.Round with no mode rounds halves to even. For example, 1234.5 becomes "1234" and
        /// 1235.5 becomes "1236".
        /// </summary>
        private string GetmNmCurrentFrom_Native(double current_native)
        {
            return Math.Round(_motionController.UnitsConverter.torqueNativeToUser(current_native, "mNm"), 0).ToString();
        }

        /// <summary>
        /// Reads the counts value at 0x2A1F/0x01 from the cached SyncValue, not from the network.
        /// Microseconds are scaled to seconds and multiplied by the counts. For example, 500 µs
        /// with 20000 counts gives 500e-6 × 20000 = 10.
        /// </summary>
        private string GetActiveCountsFrom_us(double time_us)
        {
            uint u32ActiveCounts;
            MCObject activeCountObj = _motionController.getObjectByIndex("0x2A1F", "0x01");
            u32ActiveCounts = DataConverter.getNumericValueU32(activeCountObj.SyncValue);
            return Math.Round(time_us * Math.Pow(10, -6) * u32ActiveCounts, 0).ToString();
        }
        /// <summary>
        /// Divides the counts value at 0x2A0B/0x01 by the frequency and rounds. For example, 20000
        /// counts at 1000 Hz gives 20.
        /// </summary>
        private string GetActiveCountsFrom_Hz(double time_Hz)
        {
            uint u32ActiveCounts;
            MCObject activeCountObj = _motionController.getObjectByIndex("0x2A0B", "0x01");
            u32ActiveCounts = DataConverter.getNumericValueU32(activeCountObj.SyncValue);
            // uint divided by double gives a double, so nothing is truncated before rounding. A
            // zero frequency gives infinity, or NaN when the counts are also zero, and that is
            // formatted as the culture's text for it.
            return Math.Round(u32ActiveCounts / time_Hz, 0).ToString();
        }
        private string GetNativeVelocityFrom_rpm(double velocity_rpm)
        {
            // No rounding is applied here, unlike GetrpmVelocityFrom_native in the other
            // direction.
            return _motionController.UnitsConverter.velocityUserToNative(velocity_rpm, "rpm").ToString();
        }
        private string GetrpmVelocityFrom_native(double velocity_native)
        {
            // Rounded to whole rpm with halves going to even, and returned as a string that
            // callers parse back.
            return Math.Round(_motionController.UnitsConverter.velocityNativeToUser(velocity_native, "rpm"), 0).ToString();
        }
        private string GetNativeAccelerationFrom_rpm_s(double acceleration_rpm_s)
        {
            // The rpm/s value is converted to native units and formatted with no rounding.
            return _motionController.UnitsConverter.accelerationUserToNative(acceleration_rpm_s, "rpm/s").ToString();
        }
        private string GetNativeCurrentFrom_mA(double current_mA)
        {
            // The mA value is converted to the rated-current scale and rounded to a whole number,
            // the same way as its inverse below.
            return Math.Round(_motionController.UnitsConverter.currentValueToRated(current_mA), 0).ToString();
        }
        private string GetmACurrentFrom_native(double current_native)
        {
            // Converts from the native rated-current scale to mA and rounds to a whole number.
            return Math.Round(_motionController.UnitsConverter.currentRatedToValue(current_native), 0).ToString();
        }

        #endregion

        #region Writing

        /// <summary>
        /// The local controller value is updated only after the confirmed network write has
        /// returned. A write that throws leaves the local copy unchanged.
        /// </summary>
        private void WriteRegister(string index, string subindex, string value)
        {
            MCObject obj = _motionController.getObjectByIndex(index, subindex);
            // Value is a string, so each caller formats the number before passing it in.
            obj.Value = value;
            _motionController.writeMCObjectToNetworkConfirmed(obj);
            // Keeps the controller's local copy of the object equal to the value just confirmed on
            // the network.
            _motionController.setControllerNetworkValue(obj);
        }

        #endregion

        #region Overrides

        /// <summary>
        /// The title is the V201 text from the resource strings.
        /// </summary>
        public override string GetProgramTitle()
        {
            return ResourceTexts.V201;
        }

        /// <summary>
        /// Pushes all screen values to the drive, refreshes the cached categories, and reports any
        /// failure in an error dialog instead of rethrowing it.
        /// </summary>
        public override void LoadProgram()
        {
            // Drive polling is paused for the whole write sequence. The catch below swallows write
            // errors, so polling is turned back on after a failed load as well.
            Statusbar.Instance.CanPoolDriveInformation = false;
            // The base call runs before any write and outside the try, so an exception there skips
            // every write and also skips re-enabling polling.
            base.LoadProgram();
            // With no controller, only the base call runs and polling is turned back on.
            if (_motionController != null)
            {
                // The state change, every register write and the category re-reads share this one
                // try, so a failure in any of them is reported by the same dialog.
                try
                {
                    // The state machine is moved to channel 1 only when the drive is not in a
                    // single-step or multi-step fault. In a fault state the writes below are still
                    // attempted.
                    EStateMachineStatusManaged state = _motionController.getCurrentState();
                    if (state != EStateMachineStatusManaged.Fault && state != EStateMachineStatusManaged.FaultReactionActive)
                        _motionController.setStateMachine(EStateMachineStatusManaged.SwitchOn);

                    // Writes run in a fixed order, each confirmed before the next. The first one
                    // that throws ends the sequence. Registers already written keep their new
                    // values and the rest keep their old ones.
                    WriteRegister("0x2702", "0x03", GetNativeCurrentFrom_mNm(_u32ContinuousTorque));
                    // Peak torque goes through the same mNm conversion as the continuous torque
                    // above.
                    WriteRegister("0x2702", "0x01", GetNativeCurrentFrom_mNm(_dPeakTorque));
                    WriteRegister("0x2702", "0x02", _u16PeakTime.ToString());
                    // The velocity window and threshold pass through rpm-to-native conversion, the
                    // reverse of the constructor's read.
                    WriteRegister("0x606D", "0x00", GetNativeVelocityFrom_rpm(_dVelocityWindow));
                    WriteRegister("0x606E", "0x00", _u16VelocityWindowTime.ToString());
                    WriteRegister("0x606F", "0x00", GetNativeVelocityFrom_rpm(_dVelocityThreshold));
                    WriteRegister("0x6070", "0x00", _u16VelocityThresholdTime.ToString());
                    WriteRegister("0x2C00", "0x1B", _analogInputHisteresis.ToString());
                    // The current limit is converted from mA to the rated scale and rounded before
                    // it is written.
                    WriteRegister("0x6073", "0x00", GetNativeCurrentFrom_mA(_dMaxCurrent));
                    // Convert.ToInt32 rounds halves to the nearest even integer and throws if the
                    // value is outside the Int32 range.
                    WriteRegister("0x20C2", "0x02", Convert.ToInt32(_dMaximumSWTemperature).ToString());
                    // Temperature fields already hold thousandths, so they are written without
                    // scaling. -40 degrees is stored as -40000 and sent as "-40000".
                    WriteRegister("0x20C2", "0x03", Convert.ToInt32(_dMinimumSWTemperature).ToString());
                    // SWVoltage is held in volts, so it is scaled to thousandths for the register.
                    // For example, 48.5 is written as 48500.
                    WriteRegister("0x2101", "0x02", Convert.ToInt32(SWVoltage * 1000).ToString());
                    // The minimum voltage field is already in thousandths and is sent unscaled,
                    // unlike SWVoltage just above.
                    WriteRegister("0x2101", "0x03", Convert.ToInt32(_dMinimumSWVoltage).ToString());
                    // Gains are sent as their raw unsigned values formatted as decimal text.
                    WriteRegister("0x2500", "0x01", _u32ProportionalGain.ToString());
                    WriteRegister("0x2500", "0x02", _u32IntegralGain.ToString());
                    WriteRegister("0x2500", "0x03", _u32DerivativeGain.ToString());
                    // This uses the IsSmi22 property, so its current value, not only the product
                    // code, decides whether the shunt registers are written.
                    if (IsSmi22)
                    {
                        // Shunt enable is written as 1 or 0 from _bIsShuntEnabled alone.
                        WriteRegister("0x2103", "0x01", (_bIsShuntEnabled ? 1 : 0).ToString());
                        WriteRegister("0x2103", "0x04", _shuntBallastThreshold.ToString());
                        WriteRegister("0x2103", "0x03", _shuntHysteresis.ToString());
                    }
                    // Re-reads these categories from the drive after the raw register writes, so
                    // the ConfigHelper settings objects match what was just written.
                    CategoryHelper.ReadParametersFromCategory(Category.CurrentLoop, _motionController);
                    CategoryHelper.ReadParametersFromCategory(Category.VelocityLoop, _motionController);
                    CategoryHelper.ReadParametersFromCategory(Category.PositionLoop, _motionController);
                    CategoryHelper.ReadParametersFromCategory(Category.MotionLimits, _motionController);
                    CategoryHelper.ReadParametersFromCategory(Category.Profiler, _motionController);
                    CategoryHelper.ReadParametersFromCategory(Category.SystemProtections, _motionController);
                    CategoryHelper.ReadParametersFromCategory(Category.MotionThresholds, _motionController);

                    // When type 11 is unchecked, none of 0x2C00/0x01-0x05 is written, and the
                    // drive keeps whatever values it had there.
                    if (_outputsViewModel.IsType11Checked)
                    {
                        // Subindex 0x01 gets 11 and subindexes 0x02-0x05 are cleared to 0.
                        WriteRegister("0x2C00", "0x01", "11");
                        WriteRegister("0x2C00", "0x02", "0");
                        WriteRegister("0x2C00", "0x03", "0");
                        WriteRegister("0x2C00", "0x04", "0");
                        WriteRegister("0x2C00", "0x05", "0");

                    }

                    // Inputs that are not high-active have their bit cleared. See
                    // GetPolarityDriverValue.
                    WriteRegister("0x2A02", "0x01", GetPolarityDriverValue());

                    //Analog input
                    WriteRegister("0x2C00", "0x15", _isInput6S_010V ? "0" : _isInput6S_05V ? "1" : _isInput6S_PWM ? "2" : "0");

                    //Values of input A analogue brake

                    WriteRegister("0x2C00", "0x18", _isInput6P_010V ? "0" : _isInput6P_05V ? "1" : _isInput6P_PWM ? "2" : "0");
                    // These are written as raw numbers with no unit conversion, formatted in the
                    // current culture.
                    WriteRegister("0x2C00", "0x19", Input6PMaxValue.ToString());
                    // Goes to the subindex right after the maximum, also unconverted.
                    WriteRegister("0x2C00", "0x1A", Input6PMinValue.ToString());

                    //Values of injection
                    WriteRegister("0x2C00", "0x20", GetNativeVelocityFrom_rpm(Velocity4));
                    // Profile 4's acceleration and deceleration follow its velocity, before any of
                    // profiles 1 to 3.
                    WriteRegister("0x2C00", "0x21", GetNativeAccelerationFrom_rpm_s(Acceleration4));
                    WriteRegister("0x2C00", "0x22", GetNativeAccelerationFrom_rpm_s(Deceleration4));
                    // From here the order for each of profiles 1 to 3 is pulse count, velocity,
                    // acceleration, deceleration, filling 0x23 through 0x2E.
                    WriteRegister("0x2C00", "0x23", Pulses1.ToString());
                    WriteRegister("0x2C00", "0x24", GetNativeVelocityFrom_rpm(Velocity1));
                    WriteRegister("0x2C00", "0x25", GetNativeAccelerationFrom_rpm_s(Acceleration1));
                    WriteRegister("0x2C00", "0x26", GetNativeAccelerationFrom_rpm_s(Deceleration1));
                    WriteRegister("0x2C00", "0x27", Pulses2.ToString());
                    WriteRegister("0x2C00", "0x28", GetNativeVelocityFrom_rpm(Velocity2));
                    WriteRegister("0x2C00", "0x29", GetNativeAccelerationFrom_rpm_s(Acceleration2));
                    WriteRegister("0x2C00", "0x2A", GetNativeAccelerationFrom_rpm_s(Deceleration2));
                    WriteRegister("0x2C00", "0x2B", Pulses3.ToString());
                    WriteRegister("0x2C00", "0x2C", GetNativeVelocityFrom_rpm(Velocity3));
                    WriteRegister("0x2C00", "0x2D", GetNativeAccelerationFrom_rpm_s(Acceleration3));
                    WriteRegister("0x2C00", "0x2E", GetNativeAccelerationFrom_rpm_s(Deceleration3));

                    //Values of Gpo
                    WriteRegister("0x2C00", "0x32", MinGpiTime.ToString());
                    // The bands follow in the order minimum, maximum, acceleration, deceleration,
                    // four subindexes per band for bands 1 to 4.
                    WriteRegister("0x2C00", "0x33", GetNativeVelocityFrom_rpm(MinVelocity1));
                    WriteRegister("0x2C00", "0x34", GetNativeVelocityFrom_rpm(MaxVelocity1));
                    WriteRegister("0x2C00", "0x35", GetNativeAccelerationFrom_rpm_s(SpAcceleration1));
                    WriteRegister("0x2C00", "0x36", GetNativeAccelerationFrom_rpm_s(SpDeceleration1));
                    WriteRegister("0x2C00", "0x37", GetNativeVelocityFrom_rpm(MinVelocity2));
                    WriteRegister("0x2C00", "0x38", GetNativeVelocityFrom_rpm(MaxVelocity2));
                    WriteRegister("0x2C00", "0x39", GetNativeAccelerationFrom_rpm_s(SpAcceleration2));
                    WriteRegister("0x2C00", "0x3A", GetNativeAccelerationFrom_rpm_s(SpDeceleration2));
                    WriteRegister("0x2C00", "0x3B", GetNativeVelocityFrom_rpm(MinVelocity3));
                    WriteRegister("0x2C00", "0x3C", GetNativeVelocityFrom_rpm(MaxVelocity3));
                    WriteRegister("0x2C00", "0x3D", GetNativeAccelerationFrom_rpm_s(SpAcceleration3));
                    WriteRegister("0x2C00", "0x3E", GetNativeAccelerationFrom_rpm_s(SpDeceleration3));
                    WriteRegister("0x2C00", "0x3F", GetNativeVelocityFrom_rpm(MinVelocity4));
                    WriteRegister("0x2C00", "0x40", GetNativeVelocityFrom_rpm(MaxVelocity4));
                    WriteRegister("0x2C00", "0x41", GetNativeAccelerationFrom_rpm_s(SpAcceleration4));
                    WriteRegister("0x2C00", "0x42", GetNativeAccelerationFrom_rpm_s(SpDeceleration4));

                    // 0x2C10/0x03 is written before the commit and 0x2C10/0x01 after it.
                    // LoadApplicationSettings undoes these with the same order: it writes 0 to
                    // both and then commits.
                    WriteRegister("0x2C10", "0x03", "11");
                    // The commit is placed between the two 0x2C10 writes.
                    _motionController.CommitParameters();
                    WriteRegister("0x2C10", "0x01", "11");

                }
                catch (Exception ex)
                {
                    // The exception message is formatted into an error dialog here, so callers of
                    // LoadProgram never receive the exception from this block.
                    MCManagerClass.ShowError("Error loading program." + Environment.NewLine + ErrorManager.GetFormattedErrorMessage(ex.Message));
                }
            }
            Statusbar.Instance.CanPoolDriveInformation = true;
        }

        /// <summary>
        /// Reads settings elements into the properties until the enclosing element ends. Radio
        /// flags follow setter order, so a later true flag clears any earlier one in its group.
        /// </summary>
        public override void LoadApplicationSettings(XmlReader xmlReader)
        {
            // Loading settings first writes 0 to both 0x2C10 registers and commits. The drive
            // keeps those zeros until LoadProgram writes 11 again.
            WriteRegister("0x2C10", "0x03", "0");
            // These writes and the commit run before any XML is read and outside any try, so a
            // failure throws to the caller with no settings loaded.
            WriteRegister("0x2C10", "0x01", "0");
            _motionController.CommitParameters();
            // Reads forward until the reader stands on an end tag. Each handled element is
            // consumed through its own end tag by GetValueForNode, so the first end tag this loop
            // sees is the one closing the enclosing settings element. Elements with other names
            // are stepped over one node at a time.
            while (xmlReader.NodeType != XmlNodeType.EndElement)
            {
                // Read runs before the first name check, so the node the reader stands on at entry
                // is never matched by name.
                xmlReader.Read();
                // Names are matched exactly and with case. Whitespace and text nodes have an empty
                // name and match nothing.
                if (xmlReader.Name == "ProjectName") ProjectName = GetValueForNode(xmlReader);
                else if (xmlReader.Name == "IsIN1HighActive") IsIN1HighActive = bool.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "IsIN2HighActive") IsIN2HighActive = bool.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "IsIN3HighActive") IsIN3HighActive = bool.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "IsIN4HighActive") IsIN4HighActive = bool.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "Input6PMaxValue") Input6PMaxValue = double.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "Input6PMinValue") Input6PMinValue = double.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "IsInput6P_010V") IsInput6P_010V = bool.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "IsInput6P_05V") IsInput6P_05V = bool.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "IsInput6P_PWM") IsInput6P_PWM = bool.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "IsInput6S_010V") IsInput6S_010V = bool.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "IsInput6S_05V") IsInput6S_05V = bool.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "IsInput6S_PWM") IsInput6S_PWM = bool.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "IntegralGain") IntegralGain = uint.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "OutputIsType11Checked") _outputsViewModel.IsType11Checked = bool.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "OutputT1O1Pulse") _outputsViewModel.T1O1Pulse = double.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "OutputT1O2PWMFreq") _outputsViewModel.T1O2PWMFreq = double.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "OutputT1O2S2Torque") _outputsViewModel.T1O2S2Torque = double.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "OutputT2O1PWMFreq") _outputsViewModel.T2O1PWMFreq = double.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "OutputT2O2PWMFreq") _outputsViewModel.T2O2PWMFreq = double.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "OutputT2O2S2Torque") _outputsViewModel.T2O2S2Torque = double.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "VelocityWindow") VelocityWindow = double.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "VelocityWindowTime") VelocityWindowTime = ushort.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "VelocityThreshold") VelocityThreshold = double.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "VelocityThresholdTime") VelocityThresholdTime = ushort.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "MaxCurrent") MaxCurrent = double.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "MinimumSWVoltage") MinimumSWVoltage = double.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "MaximumSWVoltage") MaximumSWVoltage = double.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "MinimumSWTemperature") MinimumSWTemperature = double.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "MaximumSWTemperature") MaximumSWTemperature = double.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "ProportionalGain") ProportionalGain = uint.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "DerivativeGain") DerivativeGain = uint.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "Velocity1") Velocity1 = double.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "Velocity2") Velocity2 = double.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "Velocity3") Velocity3 = double.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "Velocity4") Velocity4 = double.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "Pulses1") Pulses1 = double.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "Pulses2") Pulses2 = double.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "Pulses3") Pulses3 = double.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "Acceleration1") Acceleration1 = double.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "Acceleration2") Acceleration2 = double.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "Acceleration3") Acceleration3 = double.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "Acceleration4") Acceleration4 = double.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "Deceleration1") Deceleration1 = double.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "Deceleration2") Deceleration2 = double.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "Deceleration3") Deceleration3 = double.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "Deceleration4") Deceleration4 = double.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "MinVelocity1") MinVelocity1 = double.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "MinVelocity2") MinVelocity2 = double.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "MinVelocity3") MinVelocity3 = double.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "MinVelocity4") MinVelocity4 = double.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "MaxVelocity1") MaxVelocity1 = double.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "MaxVelocity2") MaxVelocity2 = double.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "MaxVelocity3") MaxVelocity3 = double.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "MaxVelocity4") MaxVelocity4 = double.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "SpAcceleration1") SpAcceleration1 = double.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "SpAcceleration2") SpAcceleration2 = double.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "SpAcceleration3") SpAcceleration3 = double.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "SpAcceleration4") SpAcceleration4 = double.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "SpDeceleration1") SpDeceleration1 = double.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "SpDeceleration2") SpDeceleration2 = double.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "SpDeceleration3") SpDeceleration3 = double.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "SpDeceleration4") SpDeceleration4 = double.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "MinGpiTime") MinGpiTime = double.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "ContinuousTorque") ContinuousTorque = uint.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "PeakTorque") PeakTorque = double.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "PeakTime") PeakTime = ushort.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "AnalogInputHisteresis") AnalogInputHisteresis = uint.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "SWVoltage") SWVoltage = double.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "ShuntEnabled") { IsShuntEnabled = bool.Parse(GetValueForNode(xmlReader)); IsShuntDisabled = !IsShuntEnabled; }
                else if (xmlReader.Name == "ShuntBallastThreshold") _shuntBallastThreshold = int.Parse(GetValueForNode(xmlReader));
                else if (xmlReader.Name == "ShuntHysteresis") _shuntHysteresis = int.Parse(GetValueForNode(xmlReader));
            }
        }

        /// <summary>
        /// Builds the polarity word for 0x2A02/0x01 as a decimal string.
        /// </summary>
        private string GetPolarityDriverValue()
        {
            // All 16 bits start set, and a bit is cleared for each of IN1-IN3 that is not
            // high-active. For example, with only IN2 low-active the result is 65535 & ~2 = 65533.
            ushort polarityDriverValue = UInt16.MaxValue;
            // Convert.ToUInt16 with base 2 parses the binary text, so "0001" is 1, "0010" is 2 and
            // "0100" is 4. Each is inverted and ANDed to clear just that bit.
            if (!_isIN1HighActive)
                polarityDriverValue = (ushort)(polarityDriverValue & ~Convert.ToUInt16("0001", 2));
            if (!_isIN2HighActive)
                polarityDriverValue = (ushort)(polarityDriverValue & ~Convert.ToUInt16("0010", 2));
            if (!_isIN3HighActive)
                polarityDriverValue = (ushort)(polarityDriverValue & ~Convert.ToUInt16("0100", 2));
            // With IN1 to IN3 all high-active the result is "65535". With all three low-active it
            // is 65535 & ~7 = "65528". Bits above bit 2 always stay set.
            return polarityDriverValue.ToString();
        }

        /// <summary>
        /// Element names must match the names LoadApplicationSettings looks for. Numbers are
        /// written in the current culture and parsed back with it.
        /// </summary>
        public override void SaveApplicationSettings(XmlWriter xmlWriter)
        {
            // Each value becomes its own element in the order below. The bool values are written
            // with bool.ToString, which bool.Parse reads back.
            xmlWriter.WriteElementString("ProjectName", this.ProjectName);
            xmlWriter.WriteElementString("IsIN1HighActive", this.IsIN1HighActive.ToString());
            xmlWriter.WriteElementString("IsIN2HighActive", this.IsIN2HighActive.ToString());
            xmlWriter.WriteElementString("IsIN3HighActive", this.IsIN3HighActive.ToString());
            xmlWriter.WriteElementString("IsIN4HighActive", this.IsIN4HighActive.ToString());

            xmlWriter.WriteElementString("Input6PMaxValue", this.Input6PMaxValue.ToString());
            xmlWriter.WriteElementString("Input6PMinValue", this.Input6PMinValue.ToString());
            // Loading replays the mode flags in this same order, so a group saved with exactly one
            // true flag comes back the same.
            xmlWriter.WriteElementString("IsInput6P_010V", this.IsInput6P_010V.ToString());
            xmlWriter.WriteElementString("IsInput6P_05V", this.IsInput6P_05V.ToString());
            xmlWriter.WriteElementString("IsInput6P_PWM", this.IsInput6P_PWM.ToString());

            xmlWriter.WriteElementString("IsInput6S_010V", this.IsInput6S_010V.ToString());
            xmlWriter.WriteElementString("IsInput6S_05V", this.IsInput6S_05V.ToString());
            xmlWriter.WriteElementString("IsInput6S_PWM", this.IsInput6S_PWM.ToString());

            // Output settings are taken from the shared outputs view model and not from fields of
            // this class.
            xmlWriter.WriteElementString("OutputIsType11Checked", this._outputsViewModel.IsType11Checked.ToString());
            xmlWriter.WriteElementString("OutputT1O1Pulse", this._outputsViewModel.T1O1Pulse.ToString());
            xmlWriter.WriteElementString("OutputT1O2PWMFreq", this._outputsViewModel.T1O2PWMFreq.ToString());
            xmlWriter.WriteElementString("OutputT1O2S2Torque", this._outputsViewModel.T1O2S2Torque.ToString());
            xmlWriter.WriteElementString("OutputT2O1PWMFreq", this._outputsViewModel.T2O1PWMFreq.ToString());
            xmlWriter.WriteElementString("OutputT2O2PWMFreq", this._outputsViewModel.T2O2PWMFreq.ToString());
            xmlWriter.WriteElementString("OutputT2O2S2Torque", this._outputsViewModel.T2O2S2Torque.ToString());
            // Velocities and accelerations are saved in the rpm and rpm/s held on screen, not in
            // native drive units.
            xmlWriter.WriteElementString("VelocityWindow", this.VelocityWindow.ToString());
            xmlWriter.WriteElementString("VelocityWindowTime", this.VelocityWindowTime.ToString());
            xmlWriter.WriteElementString("VelocityThreshold", this.VelocityThreshold.ToString());
            xmlWriter.WriteElementString("VelocityThresholdTime", this.VelocityThresholdTime.ToString());
            xmlWriter.WriteElementString("MaxCurrent", this.MaxCurrent.ToString());
            // Voltages and temperatures are saved in whole units through the properties, not in
            // the thousandths held in the fields, and the setters scale them back by 1000 on load.
            xmlWriter.WriteElementString("MinimumSWVoltage", this.MinimumSWVoltage.ToString());
            xmlWriter.WriteElementString("MaximumSWVoltage", this.MaximumSWVoltage.ToString());
            xmlWriter.WriteElementString("MinimumSWTemperature", this.MinimumSWTemperature.ToString());
            xmlWriter.WriteElementString("MaximumSWTemperature", this.MaximumSWTemperature.ToString());
            xmlWriter.WriteElementString("ProportionalGain", this.ProportionalGain.ToString());
            xmlWriter.WriteElementString("IntegralGain", this.IntegralGain.ToString());
            xmlWriter.WriteElementString("DerivativeGain", this.DerivativeGain.ToString());
            xmlWriter.WriteElementString("Velocity1", this.Velocity1.ToString());
            xmlWriter.WriteElementString("Velocity2", this.Velocity2.ToString());
            xmlWriter.WriteElementString("Velocity3", this.Velocity3.ToString());
            xmlWriter.WriteElementString("Velocity4", this.Velocity4.ToString());
            xmlWriter.WriteElementString("Pulses1", this.Pulses1.ToString());
            xmlWriter.WriteElementString("Pulses2", this.Pulses2.ToString());
            xmlWriter.WriteElementString("Pulses3", this.Pulses3.ToString());
            xmlWriter.WriteElementString("Acceleration1", this.Acceleration1.ToString());
            xmlWriter.WriteElementString("Acceleration2", this.Acceleration2.ToString());
            xmlWriter.WriteElementString("Acceleration3", this.Acceleration3.ToString());
            xmlWriter.WriteElementString("Acceleration4", this.Acceleration4.ToString());
            xmlWriter.WriteElementString("Deceleration1", this.Deceleration1.ToString());
            xmlWriter.WriteElementString("Deceleration2", this.Deceleration2.ToString());
            xmlWriter.WriteElementString("Deceleration3", this.Deceleration3.ToString());
            xmlWriter.WriteElementString("Deceleration4", this.Deceleration4.ToString());
            xmlWriter.WriteElementString("MinVelocity1", this.MinVelocity1.ToString());
            xmlWriter.WriteElementString("MinVelocity2", this.MinVelocity2.ToString());
            xmlWriter.WriteElementString("MinVelocity3", this.MinVelocity3.ToString());
            xmlWriter.WriteElementString("MinVelocity4", this.MinVelocity4.ToString());
            xmlWriter.WriteElementString("MaxVelocity1", this.MaxVelocity1.ToString());
            xmlWriter.WriteElementString("MaxVelocity2", this.MaxVelocity2.ToString());
            xmlWriter.WriteElementString("MaxVelocity3", this.MaxVelocity3.ToString());
            xmlWriter.WriteElementString("MaxVelocity4", this.MaxVelocity4.ToString());
            xmlWriter.WriteElementString("SpAcceleration1", this.SpAcceleration1.ToString());
            xmlWriter.WriteElementString("SpAcceleration2", this.SpAcceleration2.ToString());
            xmlWriter.WriteElementString("SpAcceleration3", this.SpAcceleration3.ToString());
            xmlWriter.WriteElementString("SpAcceleration4", this.SpAcceleration4.ToString());
            xmlWriter.WriteElementString("SpDeceleration1", this.SpDeceleration1.ToString());
            xmlWriter.WriteElementString("SpDeceleration2", this.SpDeceleration2.ToString());
            xmlWriter.WriteElementString("SpDeceleration3", this.SpDeceleration3.ToString());
            xmlWriter.WriteElementString("SpDeceleration4", this.SpDeceleration4.ToString());
            xmlWriter.WriteElementString("MinGpiTime", this.MinGpiTime.ToString());
            xmlWriter.WriteElementString("ContinuousTorque", this.ContinuousTorque.ToString());
            xmlWriter.WriteElementString("PeakTorque", this.PeakTorque.ToString());
            xmlWriter.WriteElementString("PeakTime", this.PeakTime.ToString());
            xmlWriter.WriteElementString("AnalogInputHisteresis", this.AnalogInputHisteresis.ToString());
            // SWVoltage is saved in the volts it is held in, with no scaling either way.
            xmlWriter.WriteElementString("SWVoltage", this.SWVoltage.ToString());
            // The shunt values are saved from their fields even when IsSmi22 is false, and on load
            // they are restored the same way.
            xmlWriter.WriteElementString("ShuntEnabled", _bIsShuntEnabled.ToString());
            xmlWriter.WriteElementString("ShuntBallastThreshold", _shuntBallastThreshold.ToString());
            xmlWriter.WriteElementString("ShuntHysteresis", _shuntHysteresis.ToString());
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Reads forward to the current element's end tag and keeps the last text node seen, then
        /// reads once more so the caller is left past that end tag. An element with no text returns
        /// string.Empty, and the numeric and bool Parse calls on that throw.
        /// </summary>
        private string GetValueForNode(XmlReader xmlReader)
        {
            String value = string.Empty;
            // Starting on the element's start tag, the loop reads through its content up to the
            // first end tag.
            while (xmlReader.NodeType != XmlNodeType.EndElement)
            {
                xmlReader.Read();
                // Only Text nodes are kept, so CDATA and whitespace nodes leave the value
                // unchanged. If there are several text nodes, the last one wins.
                if (xmlReader.NodeType == XmlNodeType.Text) value = xmlReader.Value;
            }
            // Steps past the end tag so the outer loop's end-element check does not stop on this
            // element.
            xmlReader.Read();
            return value;
        }

        #endregion
    }
}
