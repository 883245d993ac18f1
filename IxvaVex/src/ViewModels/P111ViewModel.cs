/*
 * Holds the settings of the P111 valve-positioning program for one motion controller, shows them
 * as bindable properties, and moves them between the drive, an XML file and the screen. The
 * constructor reads the product code from the device. For a virtual node it then fills each
 * setting from the parameter table keyed by that code and from literal defaults; otherwise it
 * reads each setting from device registers. LoadProgram writes every setting, the chosen output
 * type, the position table and the chosen homing mode into registers, then writes 6 to object
 * 0x2C10 around a commit. LoadApplicationSettings first writes 0 to the same two subindexes and
 * commits, then parses the elements that SaveApplicationSettings wrote. The position table is
 * rebuilt whenever NumberOfPositions changes, so the count must be applied before any per-position
 * values.
 */
using System;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using MCManager.Models;
using MCLIB_NET;
using IxvaVex.Models;
using Microsoft.Practices.Prism.Commands;
using IxvaVex.Resources;
using System.ComponentModel;
using System.Collections.ObjectModel;
using IxvaVex.ViewModels.ViewHelpers;

namespace IxvaVex.ViewModels
{
    /// <summary>
    /// Derives from ProgramViewModel, which supplies _motionController, _projName and
    /// OnPropertyChanged; none of the three is declared in this class.
    /// </summary>
    public class P111ViewModel : ProgramViewModel
    {

        /// <summary>
        /// Image paths for output types 5 to 9. The constructor starts OutputImageSource on the
        /// type 5 picture so that it matches IsType5Checked, which it also sets.
        /// </summary>
        public const string OUTPUT_5_IMAGE_SOURCE = "/IxvaVex;component/Resources/Images/PositionP100/PositionP111/Outputs5.png";
        public const string OUTPUT_6_IMAGE_SOURCE = "/IxvaVex;component/Resources/Images/PositionP100/PositionP111/Outputs6.png";
        public const string OUTPUT_7_IMAGE_SOURCE = "/IxvaVex;component/Resources/Images/PositionP100/PositionP111/Outputs7.png";
        public const string OUTPUT_8_IMAGE_SOURCE = "/IxvaVex;component/Resources/Images/PositionP100/PositionP111/Outputs8.png";
        public const string OUTPUT_9_IMAGE_SOURCE = "/IxvaVex;component/Resources/Images/PositionP100/PositionP111/Outputs9.png";

        private OutputsViewModel _outputsViewModel;
        /// <summary>
        /// Read once in the constructor from object 0x1018 subindex 0x02. Its decimal text is the
        /// key for every ParametersConverter lookup, and it alone decides _bIsSmi22.
        /// </summary>
        private uint ProductCodeValue;
        private string _outputImageSource;
        /// <summary>
        /// Row 0 is "Stop" and row 1 is "Start Homing"; row k + 1 is "Position k". Every position
        /// loop here therefore offsets by 2.
        /// </summary>
        private ObservableCollection<P111Position> _p111Positions;

        /// <summary>
        /// Count of numbered position rows only; the collection always holds two more rows than
        /// this.
        /// </summary>
        int _numberOfPositions;

        bool _isIN6HighActive;

        /// <summary>
        /// LoadProgram uses only the first true flag, checked in the order 1 to 6. If all six are
        /// false, none of the homing subindexes 0x0A to 0x10 is written.
        /// </summary>
        bool _isHoming1Checked;
        bool _isHoming2Checked;
        bool _isHoming3Checked;
        bool _isHoming4Checked;
        bool _isHoming5Checked;
        bool _isHoming6Checked;
        /// <summary>
        /// Read only by GetPolarityDriverValue: false clears one bit of the polarity word written
        /// to 0x2A02.
        /// </summary>
        bool _homingSwitchStatus;

        int _homingOffset1;
        int _homingOffset2;

        /// <summary>
        /// Speeds are in rpm and torques in mNm, judging by the unit strings passed to
        /// UnitsConverter when LoadProgram writes them.
        /// </summary>
        double _homingSpeed;
        double _homingTorqueMaximum;
        double _homingTorque;
        double _approachSpeed;

        /// <summary>
        /// Multiplied by 1000 and rounded before it is written, so the default 300 becomes 300000.
        /// </summary>
        double _homingMaxTime;
        bool _homingDirectionRotation;

        /// <summary>
        /// In mNm. LoadProgram converts it with the "mNm" torque conversion before writing it to
        /// 0x2702/0x03.
        /// </summary>
        UInt32 _u32ContinuousTorque;
        UInt32 _u32ContinuousTorqueMaximum;

        /// <summary>
        /// In mNm after conversion. On a real node the constructor turns the native register value
        /// into mNm, and LoadProgram converts it back.
        /// </summary>
        double _dPeakTorque;
        double _dPeakTorqueMaximum;
        UInt16 _u16PeakTime;

        /// <summary>
        /// Despite the velocity names, these four fields back PositionWindow, PositionWindowTime,
        /// PositionThreshold and PositionThresholdTime. They are written to 0x6067, 0x6068, 0x6065
        /// and 0x6066 without any unit conversion.
        /// </summary>
        double _dVelocityWindow;
        UInt16 _u16VelocityWindowTime;

        double _dVelocityThreshold;
        UInt16 _u16VelocityThresholdTime;

        /// <summary>
        /// In mA. The constructor converts the native value to mA, and LoadProgram converts it back
        /// with GetNativeCurrentFrom_mA.
        /// </summary>
        double _dMaxCurrent;

        /// <summary>
        /// Stored in thousandths. The public properties divide by 1000 on read and multiply on
        /// write, so a stored 8000 reads as 8.
        /// </summary>
        double _dMinimumSWVoltage;
        double _dMaximumSWVoltage;

        /// <summary>
        /// Also stored in thousandths: the virtual-node defaults -40000 and 110000 read back as -40
        /// and 110.
        /// </summary>
        double _dMinimumSWTemperature;
        double _dMaximumSWTemperature;

        /// <summary>
        /// Unlike its neighbours, this holds whole units. LoadProgram multiplies it by 1000 when
        /// writing 0x2101/0x02.
        /// </summary>
        double _dSWVoltage;


        /// <summary>
        /// Raw controller gains, copied to 0x2500 subindexes 0x01 to 0x03 unchanged.
        /// </summary>
        UInt32 _u32ProportionalGain;
        UInt32 _u32IntegralGain;
        UInt32 _u32DerivativeGain;

        /// <summary>
        /// Always set as an opposite pair. Only _bIsShuntEnabled is written to 0x2103/0x01 and
        /// saved to XML.
        /// </summary>
        bool _bIsShuntDisabled;
        bool _bIsShuntEnabled;
        /// <summary>
        /// Raw register values for 0x2103/0x04 and 0x2103/0x03. They are read and written only when
        /// _bIsSmi22 is true.
        /// </summary>
        int _shuntBallastThreshold;
        int _shuntHysteresis;

		/// <summary>
		/// Gates every shunt read and write, both in the constructor and in LoadProgram.
		/// </summary>
		bool _bIsSmi22;
		/// <summary>
		/// Taken from ConfigHelper at the end of the constructor. MinimumTorque and MaximumTorque
		/// read and change it.
		/// </summary>
		SettingsMotionLimits _motionLimits;
		SettingsMotor _motor;


        public P111ViewModel(MotionController motionController)
            : base(motionController)
        {

            // The object returned by readMCObjectFromNetwork replaces the looked-up object. Its
            // Value is parsed as an unsigned 32-bit number to get the product code.
            MCObject fwversion = _motionController.getObjectByIndex("0x1018", "0x02");
            fwversion = _motionController.readMCObjectFromNetwork(fwversion);
            ProductCodeValue = DataConverter.getNumericValueU32(fwversion.Value);

            // Each lookup below returns text that is parsed with double.Parse or uint.Parse. An
            // entry that doesn't parse as a number makes the constructor throw.
            ParametersConverter _paramsConverter = ParametersConverter.Instance;
			// Only this one product code sets _bIsSmi22. That turns on the shunt block further
			// down and the shunt writes in LoadProgram.
			if (ProductCodeValue == 14403u)
			{
				_bIsSmi22 = true;
			}
			else
			{
				_bIsSmi22 = false;
			}

            // All five output types are offered, and type 5 starts checked, matching the image
            // chosen on the next lines.
            _outputsViewModel = new OutputsViewModel(motionController);

            _outputsViewModel.IsType5Enabled = true;
            _outputsViewModel.IsType6Enabled = true;
            _outputsViewModel.IsType7Enabled = true;
            _outputsViewModel.IsType8Enabled = true;
            _outputsViewModel.IsType9Enabled = true;

            _outputsViewModel.IsType5Checked = true;
            _outputImageSource = OUTPUT_5_IMAGE_SOURCE;


            _projName = "P111";
            _isIN6HighActive = true;

            // Goes through the property on purpose. The field starts at 0, so the value differs
            // and UpdatePositions builds the table: Stop, Start Homing and 30 positions, 32 rows
            // in all.
            NumberOfPositions = 30;

            // Only homing mode 1 starts selected. Its LoadProgram branch writes fixed values and
            // ignores the offsets, speeds and torque set just below.
            _isHoming2Checked = false;
            _isHoming3Checked = false;
            _isHoming4Checked = false;
            _isHoming5Checked = false;
            _isHoming6Checked = false;
			_isHoming1Checked = true;

            _homingSwitchStatus = true;

            _homingOffset1 = 0;
            _homingOffset2 = 0;

            // Starting values for homing modes 2 to 6: 100 rpm homing speed, 100 mNm homing torque
            // and 50 rpm approach speed.
            _homingSpeed = 100;
			// The ceiling comes from the parameter table entry named P100_HomingTorqueMaximum.
			// Only this constructor sets the value, and it is never saved to or loaded from XML.
			double homingTorqueMax = double.Parse(_paramsConverter.getParametersById(ProductCodeValue.ToString(), "P100_HomingTorqueMaximum"));
			_homingTorqueMaximum = homingTorqueMax;
			_homingTorque = 100;
            _approachSpeed = 50;

            // 300 is sent as 300000 once LoadProgram multiplies it by 1000. The default rotation
            // flag selects the even action codes.
            _homingMaxTime = 300;
            _homingDirectionRotation = false;

            // The torque ceilings come from the parameter table on both virtual and real nodes; no
            // register is read for them.
            _u32ContinuousTorqueMaximum = uint.Parse(_paramsConverter.getParametersById(ProductCodeValue.ToString(), "P111_ContinuousTorqueMaximum"));

            double peak_tor_max = double.Parse(_paramsConverter.getParametersById(ProductCodeValue.ToString(), "P111_PeakTorqueMaximum"));
			_dPeakTorqueMaximum = peak_tor_max;

			// Stored straight into the thousandths field, so MaximumSWVoltage shows this table
			// value divided by 1000.
			double swVoltage_max = double.Parse(_paramsConverter.getParametersById(ProductCodeValue.ToString(), "MaximumOverVoltageWarningLevel"));
			_dMaximumSWVoltage = swVoltage_max; 

            // Shunt defaults to disabled. The SMI22 blocks below may replace this with the device
            // value on a real node.
            _bIsShuntDisabled = true;
            _bIsShuntEnabled = false;

            _motor = _motionController.ConfigHelper.MotorSettings;

			// On a virtual node nothing is read from the device, and every setting comes from the
			// parameter table or a literal. Otherwise each setting is read from the register that
			// LoadProgram later writes it back to.
			if (_motionController.OnlineInfo.IsVirtualNode)
			{
				// The gain entries are looked up under P100 keys, with the key names used exactly
				// as written.
				_u32ProportionalGain = uint.Parse(_paramsConverter.getParametersById(ProductCodeValue.ToString(), "P100_ProportionalGain"));
				_u32IntegralGain = uint.Parse(_paramsConverter.getParametersById(ProductCodeValue.ToString(), "P100_IntegralGain"));
				_u32DerivativeGain = uint.Parse(_paramsConverter.getParametersById(ProductCodeValue.ToString(), "P100_DerativeGain"));

				_u32ContinuousTorque = uint.Parse(_paramsConverter.getParametersById(ProductCodeValue.ToString(), "P111_ContinuousTorque"));

                _dPeakTorque = double.Parse(_paramsConverter.getParametersById(ProductCodeValue.ToString(), "P111_PeakTorque"));

                // Literal defaults for values a virtual node can't report: peak time 2000, window
                // 50 for 10, and threshold 50 for 100.
                _u16PeakTime = 2000;

                _dVelocityWindow = 50;
                _u16VelocityWindowTime = 10;

                _dVelocityThreshold = 50;
                _u16VelocityThresholdTime = 100;

                _dMaxCurrent = double.Parse(_paramsConverter.getParametersById(ProductCodeValue.ToString(), "MaximumSystemCurrent"));

                _dMinimumSWVoltage = 8000;

                // The table value is stored directly into _dSWVoltage, which holds whole units.
                _dSWVoltage = double.Parse(_paramsConverter.getParametersById(ProductCodeValue.ToString(), "OverVoltageWarningLevel"));

                _dMinimumSWTemperature = -40000;
                _dMaximumSWTemperature = 110000;


				// On a virtual SMI22 node the shunt stays disabled, with threshold 78000 and
				// hysteresis 5 stored as raw register values.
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
				// Continuous torque is taken from the motor settings, not read from 0x2702/0x03,
				// even though LoadProgram writes it to that register.
				_u32ContinuousTorque = _motor.MotorRatedTorque;

				// The register holds native units, read as 16 bits. GetmNmCurrentFrom_Native
				// converts them to mNm rounded to a whole number as text, and double.Parse turns
				// that back into a number.
				MCObject peakCurrentObj = _motionController.getObjectByIndex("0x2702", "0x01");
				peakCurrentObj = _motionController.readMCObjectFromNetwork(peakCurrentObj);
				_dPeakTorque = double.Parse(GetmNmCurrentFrom_Native(DataConverter.getNumericValueU16(peakCurrentObj.Value)));

				MCObject peakTimeObj = _motionController.getObjectByIndex("0x2702", "0x02");
				peakTimeObj = _motionController.readMCObjectFromNetwork(peakTimeObj);
				_u16PeakTime = DataConverter.getNumericValueU16(peakTimeObj.Value);

				// The 32-bit register value is widened to double. LoadProgram writes it back with
				// ToString, so it round-trips unchanged.
				MCObject positionWindowObj = _motionController.getObjectByIndex("0x6067", "0x00");
				positionWindowObj = _motionController.readMCObjectFromNetwork(positionWindowObj);
				_dVelocityWindow = DataConverter.getNumericValueU32(positionWindowObj.Value);

				MCObject positionWindowTimeObj = _motionController.getObjectByIndex("0x6068", "0x00");
				positionWindowTimeObj = _motionController.readMCObjectFromNetwork(positionWindowTimeObj);
				_u16VelocityWindowTime = DataConverter.getNumericValueU16(positionWindowTimeObj.Value);

				MCObject velocityThresholdObj = _motionController.getObjectByIndex("0x6065", "0x00");
				velocityThresholdObj = _motionController.readMCObjectFromNetwork(velocityThresholdObj);
				_dVelocityThreshold = DataConverter.getNumericValueU32(velocityThresholdObj.Value);

				MCObject velocityThresholdTimeObj = _motionController.getObjectByIndex("0x6066", "0x00");
				velocityThresholdTimeObj = _motionController.readMCObjectFromNetwork(velocityThresholdTimeObj);
				_u16VelocityThresholdTime = DataConverter.getNumericValueU16(velocityThresholdTimeObj.Value);

				// Native 16-bit current, converted to mA by currentRatedToValue and rounded to a
				// whole number.
				MCObject maxCurrentObj = _motionController.getObjectByIndex("0x6073", "0x00");
				maxCurrentObj = _motionController.readMCObjectFromNetwork(maxCurrentObj);
				_dMaxCurrent = double.Parse(GetmACurrentFrom_native(DataConverter.getNumericValueU16(maxCurrentObj.Value)));

				// Kept in thousandths as read, matching the MinimumSWVoltage property, which
				// divides by 1000.
				MCObject minVoltageObj = _motionController.getObjectByIndex("0x2101", "0x03");
				minVoltageObj = _motionController.readMCObjectFromNetwork(minVoltageObj);
				_dMinimumSWVoltage = DataConverter.getNumericValueU32(minVoltageObj.Value);

				MCObject swVoltageObj = _motionController.getObjectByIndex("0x2101", "0x02");
				swVoltageObj = _motionController.readMCObjectFromNetwork(swVoltageObj);
				// The register holds thousandths and is divided by 1000.0, so 48500 becomes 48.5.
				// It goes through the property, so bound controls are notified, unlike the
				// other reads in this constructor.
				SWVoltage = DataConverter.getNumericValueU32(swVoltageObj.Value) / 1000.0;

				// Temperatures are read as signed 32-bit values, so a negative minimum is kept.
				// They stay in thousandths.
				MCObject minTemperatureObj = _motionController.getObjectByIndex("0x20C2", "0x03");
				minTemperatureObj = _motionController.readMCObjectFromNetwork(minTemperatureObj);
				_dMinimumSWTemperature = DataConverter.getNumericValue32(minTemperatureObj.Value);

				MCObject sWTemperatureObj = _motionController.getObjectByIndex("0x20C2", "0x02");
				sWTemperatureObj = _motionController.readMCObjectFromNetwork(sWTemperatureObj);
				_dMaximumSWTemperature = DataConverter.getNumericValue32(sWTemperatureObj.Value);

				MCObject propGainObj = _motionController.getObjectByIndex("0x2500", "0x01");
				propGainObj = _motionController.readMCObjectFromNetwork(propGainObj);
				_u32ProportionalGain = DataConverter.getNumericValueU32(propGainObj.Value);

				MCObject integralGainObj = _motionController.getObjectByIndex("0x2500", "0x02");
				integralGainObj = _motionController.readMCObjectFromNetwork(integralGainObj);
				_u32IntegralGain = DataConverter.getNumericValueU32(integralGainObj.Value);

				MCObject derivativeGainObj = _motionController.getObjectByIndex("0x2500", "0x03");
				derivativeGainObj = _motionController.readMCObjectFromNetwork(derivativeGainObj);
				_u32DerivativeGain = DataConverter.getNumericValueU32(derivativeGainObj.Value);


				// The shunt block runs only for SMI22. A first subindex equal to 1 means enabled;
				// any other value, including 2 or 255, means disabled.
				if (_bIsSmi22)
				{
					MCObject shuntOutObj = _motionController.getObjectByIndex("0x2103", "0x01");
					shuntOutObj = _motionController.readMCObjectFromNetwork(shuntOutObj);
					if (DataConverter.getNumericValueU8(shuntOutObj.Value) == 1)
					{
						_bIsShuntDisabled = false;
						_bIsShuntEnabled = true;
					}
					else
					{
						_bIsShuntDisabled = true;
						_bIsShuntEnabled = false;
					}

					// Threshold is read as signed 32-bit and hysteresis as unsigned 8-bit, both
					// stored raw.
					MCObject shuntBallastThresholdObject = _motionController.getObjectByIndex("0x2103", "0x04");
					shuntBallastThresholdObject = _motionController.readMCObjectFromNetwork(shuntBallastThresholdObject);
					_shuntBallastThreshold = DataConverter.getNumericValue32(shuntBallastThresholdObject.Value);

					MCObject shuntHysteresisObject = _motionController.getObjectByIndex("0x2103", "0x03");
					shuntHysteresisObject = _motionController.readMCObjectFromNetwork(shuntHysteresisObject);
					_shuntHysteresis = DataConverter.getNumericValueU8(shuntHysteresisObject.Value);

				}
			}

			// Fetched after both branches, so MinimumTorque and MaximumTorque have a settings
			// object on virtual and real nodes alike.
			_motionLimits = _motionController.ConfigHelper.MotionLimitsSettings;

		}

		/// <summary>
		/// Exposes the shared output-type state. LoadProgram, SaveApplicationSettings and
		/// LoadApplicationSettings all read its IsTypeNChecked flags and type parameters.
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
                OnPropertyChanged(() => this.OutputsViewModel);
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



        /// <summary>
        /// Replacing the collection here doesn't change NumberOfPositions. The loop in LoadProgram
        /// indexes this collection by NumberOfPositions and needs at least that many rows after the
        /// first two.
        /// </summary>
        public ObservableCollection<P111Position> P111Positions
        {
            get
            {
                return _p111Positions;
            }
            set
            {
                _p111Positions = value;
                OnPropertyChanged(() => P111Positions);
            }
        }

        /// <summary>
        /// The notification is always raised, but the table is rebuilt only when the count changes.
        /// A rebuild discards every edited pulse, speed and ramp value and restores the defaults.
        /// </summary>
        public int NumberOfPositions
        {
            get
            {
                return _numberOfPositions;
            }
            set
            {
                bool positionsDidChange = _numberOfPositions != value;

                _numberOfPositions = value;
                OnPropertyChanged(() => NumberOfPositions);

                if (positionsDidChange)
                {
                    UpdatePositions();
                }
            }
        }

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
        /// Saved to and loaded from XML with the other settings.
        /// </summary>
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
        /// None of the six homing setters clears the others. LoadProgram picks the first true flag
        /// in order 1 to 6, so two true flags make the lower-numbered mode win.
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
        /// True leaves the polarity word at 65535; false clears its 32 bit, giving 65503.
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
        /// Written to 0x2C00/0x0B by homing modes 2 to 6; mode 1 writes 0 instead.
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

        /// <summary>
        /// Written to 0x2C00/0x0C only by modes 3 to 6; modes 1 and 2 write 0 there.
        /// </summary>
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
        /// Converted from rpm to native velocity for modes 2 to 6 before it is written to
        /// 0x2C00/0x0D.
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
        /// A ceiling that only the constructor sets, from the parameter table. It is not written to
        /// the device or saved.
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
        /// Converted from mNm to native torque for modes 2 to 6 before it is written to
        /// 0x2C00/0x0E.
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

        /// <summary>
        /// Used only by homing modes 4 to 6. Modes 1 to 3 write 0 to 0x2C00/0x10.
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
        /// Multiplied by 1000 and rounded when written to 0x2C00/0x0F, so 12.5 becomes 12500.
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
                OnPropertyChanged(() => HomingMaxTime);
            }
        }

        /// <summary>
        /// Picks the odd action code of each homing mode's pair: mode 2 writes 3 when true and 2
        /// when false, and mode 6 writes 11 or 10.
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
            }
        }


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
        /// In mNm. LoadProgram passes it through GetNativeCurrentFrom_mNm, which uses the torque
        /// conversion.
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
        /// Raw value from 0x2702/0x02, written back unchanged.
        /// </summary>
        public UInt16 PeakTime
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
        /// Backed by _dVelocityWindow and written raw to 0x6067.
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

        public UInt16 PositionWindowTime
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

        public UInt16 PositionThresholdTime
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
        /// In mA. LoadProgram converts it with currentValueToRated before writing 0x6073.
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
        /// Without a controller this returns a fixed 25000. Otherwise it returns the
        /// system-protection value unscaled, unlike the hardware voltage and temperature, which are
        /// divided by 1000.
        /// </summary>
        public double MaximumHWPeakCurrent
        {
            get
            {
                if (null == _motionController)
                {
                    return 25000d;
                }
                return _motionController.ConfigHelperSync.SystemProtectionSettings.MaximumHWPeakCurrent;
            }
        }

        /// <summary>
        /// The controller value is divided by 1000 to match MinimumSWVoltage's scale. The fallback
        /// of 8 equals the 8000 virtual default seen through that scale.
        /// </summary>
        public double MinimumHWVoltage
        {
            get
            {
                if (null == _motionController)
                {
                    return 8d;
                }
                return _motionController.ConfigHelperSync.SystemProtectionSettings.MinimumHWVoltage / 1000d;
            }
        }

        /// <summary>
        /// Scales between shown units and stored thousandths: setting 12.5 stores 12500, which
        /// LoadProgram writes to 0x2101/0x03 through Convert.ToInt32.
        /// </summary>
        public double MinimumSWVoltage
        {
            get
            {
                return _dMinimumSWVoltage / 1000d;
            }
            set
            {
                _dMinimumSWVoltage = value * 1000d;
                OnPropertyChanged(() => MinimumSWVoltage);
            }
        }

        /// <summary>
        /// Same thousandths scaling as MinimumSWVoltage. LoadProgram writes SWVoltage, not this
        /// value, to 0x2101/0x02.
        /// </summary>
        public double MaximumSWVoltage
        {
            get
            {
                return _dMaximumSWVoltage / 1000d;
            }
            set
            {
                _dMaximumSWVoltage = value * 1000d;
                OnPropertyChanged(() => MaximumSWVoltage);
            }
        }

        /// <summary>
        /// Whole units, not thousandths. LoadProgram multiplies by 1000, so 48.5 is written as
        /// 48500.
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
        /// Fallback of -40 without a controller; otherwise the stored value divided by 1000.
        /// </summary>
        public double MinimumHWTemperature
        {
            get
            {
                if (null == _motionController)
                {
                    return -40d;
                }
                return _motionController.ConfigHelperSync.SystemProtectionSettings.MinimumHWTemperature / 1000d;
            }
        }
        /// <summary>
        /// Thousandths scaling: setting -20 stores -20000, written to 0x20C2/0x03 via
        /// Convert.ToInt32.
        /// </summary>
        public double MinimumSWTemperature
        {
            get
            {
                return _dMinimumSWTemperature / 1000d;
            }
            set
            {
                _dMinimumSWTemperature = value * 1000d;
                OnPropertyChanged(() => MinimumSWTemperature);
            }
        }

        /// <summary>
        /// Thousandths scaling: setting 85 stores 85000, written to 0x20C2/0x02.
        /// </summary>
        public double MaximumSWTemperature
        {
            get
            {
                return _dMaximumSWTemperature / 1000d;
            }
            set
            {
                _dMaximumSWTemperature = value * 1000d;
                OnPropertyChanged(() => MaximumSWTemperature);
            }
        }

        /// <summary>
        /// The three gains are passed through untouched, both here and in LoadProgram.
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
		/// Every bound below is recomputed on each read from ConfigHelperSync, and each needs a
		/// non-null _motionController. The window bounds pass through GetPositionUserValue to get
		/// user units.
		/// </summary>
		public double PositionWindowMinValue
		{
			get
			{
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

		/// <summary>
		/// The window time bounds also go through GetPositionUserValue, exactly as written.
		/// </summary>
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
		/// The error timeout bounds are returned as stored, with no unit conversion.
		/// </summary>
		public UInt16 ErrorTimeoutMinValue
		{
			get
			{
				return _motionController.ConfigHelperSync.ThresholdsSettings.ErrorTimeoutMinValue;
			}
		}

		public UInt16 ErrorTimeoutMaxValue
		{
			get
			{
				return _motionController.ConfigHelperSync.ThresholdsSettings.ErrorTimeoutMaxValue;
			}
		}


        /// <summary>
        /// Set together with IsShuntEnabled: LoadApplicationSettings sets this to the opposite of
        /// IsShuntEnabled.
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
        /// Raw value for 0x2103/0x04, written with ToString and only for SMI22.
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
        /// LoadProgram tests this property, so changing it after construction decides whether the
        /// shunt registers are written.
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
		/// The getter converts the stored drive value to user units on every read. The setter
		/// converts back and writes the whole MotionLimits category to the device at once, not
		/// during LoadProgram.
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
		/// Delegates to UnitsConverter. TorqueUnits below supplies the matching unit text.
		/// </summary>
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

		/// <summary>
		/// Same pattern as MinimumTorque: converts to drive units and writes the MotionLimits
		/// category straight away.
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

		#region AuxiliarMethods

		/// <summary>
		/// Starts from 65535 (all 16 bits set). When the homing switch status is false, it clears
		/// binary 100000, which is 32, giving 65503. The result is returned as decimal text for
		/// 0x2A02/0x01.
		/// </summary>
		private string GetPolarityDriverValue()
        {
            UInt16 polValue = UInt16.MaxValue;
            if (!_homingSwitchStatus)
            {
                polValue = (UInt16)(polValue & ~Convert.ToUInt16("100000", 2));
            }
            return polValue.ToString();
        }

        /// <summary>
        /// Builds a fresh collection rather than trimming the old one, so earlier edits are lost.
        /// The two fixed rows carry input patterns but null motion values.
        /// </summary>
        private void UpdatePositions()
        {
            _p111Positions = new ObservableCollection<P111Position>();

            //Valve positions
            _p111Positions.Add(new P111Position()
            {
                PositionIndex = "Stop",
                IN1 = 0,
                IN2 = 0,
                IN3 = 0,
                IN4 = 0,
                IN5 = 0,
                PositionPulses = null,
                Speed = null,
                Acceleration = null,
                Deceleration = null
            });

            _p111Positions.Add(new P111Position()
            {
                PositionIndex = "Start Homing",
                IN1 = 1,
                IN2 = 0,
                IN3 = 0,
                IN4 = 0,
                IN5 = 0,
                PositionPulses = null,
                Speed = null,
                Acceleration = null,
                Deceleration = null
            });

            // Default motion for each numbered row: pulses of -1000 times the number, speed 1000,
            // and 40000 for both ramps. Position 3, for example, gets -3000.
            for (int position = 1; position <= _numberOfPositions; position++)
            {
                P111Position newPos = new P111Position()
                {
                    PositionIndex = "Position " + position.ToString(),
                    PositionPulses = position * -1000d,
                    Speed = 1000d,
                    Acceleration = 40000d,
                    Deceleration = 40000d
                };

                // Fills IN1 to IN5 from the row number; see UpdateValvePositionInputAndOutputs.
                UpdateValvePositionInputAndOutputs(position, ref newPos);

                _p111Positions.Add(newPos);
            }


            // The field was assigned directly, so bound views learn of the new collection only
            // through this notification.
            OnPropertyChanged(() => P111Positions);
        }

        /// <summary>
        /// Torque in mNm to native units, returned as text for WriteRegister.
        /// </summary>
        private string GetNativeTorqueFrom_mNm(double torque_mNm)
        {
            return _motionController.UnitsConverter.torqueUserToNative(torque_mNm, "mNm").ToString();
        }

        /// <summary>
        /// Uses the same mNm torque conversion as GetNativeTorqueFrom_mNm. LoadProgram uses it for
        /// the continuous and peak torque registers.
        /// </summary>
        private string GetNativeCurrentFrom_mNm(double torque_mNm)
        {
            return _motionController.UnitsConverter.torqueUserToNative(torque_mNm, "mNm").ToString();
        }

        /// <summary>
        /// Native units to mNm, rounded to whole mNm. The constructor parses the text back into a
        /// double.
        /// </summary>
        private string GetmNmCurrentFrom_Native(double current_native)
        {
            return Math.Round(_motionController.UnitsConverter.torqueNativeToUser(current_native, "mNm"), 0).ToString();
        }

        /// <summary>
        /// Converts a duration in microseconds to loop counts: time times 1e-6 times the loop
        /// frequency, using the SyncValue of 0x2A1F/0x01. With 500 µs and a loop frequency of
        /// 10000, the result is 5.
        /// </summary>
        private string GetActiveCountsFrom_us(double time_us)
        {
            UInt32 freqLoop = DataConverter.getNumericValueU32(_motionController.getObjectByIndex("0x2A1F", "0x01").SyncValue);

            //value = time_us / 1000000 / (1/freq)
            return Math.Round(time_us * (Math.Pow(10, -6)) * freqLoop, 0).ToString();
        }

        /// <summary>
        /// Converts a frequency to counts as loop frequency divided by the frequency, using
        /// 0x2A0B/0x01. With 10000 and 1000 the result is 10. A frequency of 0 divides to positive
        /// infinity, which is what gets formatted.
        /// </summary>
        private string GetActiveCountsFrom_Hz(double time_Hz)
        {
            //value = freq / freqLoop
            UInt32 freqLoop = DataConverter.getNumericValueU32(_motionController.getObjectByIndex("0x2A0B", "0x01").SyncValue);
            return Math.Round(freqLoop / time_Hz, 0).ToString();
        }

        /// <summary>
        /// Rpm to native velocity, returned as text for WriteRegister.
        /// </summary>
        private string GetNativeVelocityFrom_rpm(double velocity_rpm)
        {
            return _motionController.UnitsConverter.velocityUserToNative(velocity_rpm, "rpm").ToString();
        }

        /// <summary>
        /// Rpm/s to native acceleration; LoadProgram uses it for both acceleration and
        /// deceleration.
        /// </summary>
        private string GetNativeAccelerationFrom_rpm_s(double acceleration_rpm_s)
        {
            return _motionController.UnitsConverter.accelerationUserToNative(acceleration_rpm_s, "rpm/s").ToString();
        }

        /// <summary>
        /// mA to the controller's rated-current units, rounded to a whole number.
        /// </summary>
        private string GetNativeCurrentFrom_mA(double current_mA)
        {
            return Math.Round(_motionController.UnitsConverter.currentValueToRated(current_mA), 0).ToString();
        }

        /// <summary>
        /// The reverse of GetNativeCurrentFrom_mA, rounded to whole mA.
        /// </summary>
        private string GetmACurrentFrom_native(double current_native)
        {
            return Math.Round(_motionController.UnitsConverter.currentRatedToValue(current_native), 0).ToString();
        }

        /// <summary>
        /// Every register write in this class goes through here. It sets the value text on the
        /// looked-up object, waits for the confirmed network write, and then calls
        /// setControllerNetworkValue. A failure propagates to the caller: LoadProgram catches it,
        /// but LoadApplicationSettings does not.
        /// </summary>
        private void WriteRegister(string index, string subindex, string value)
        {
            MCObject obj = _motionController.getObjectByIndex(index, subindex);
            obj.Value = value;
            _motionController.writeMCObjectToNetworkConfirmed(obj);
            _motionController.setControllerNetworkValue(obj);
        }
        #endregion

        #region StaticMethods
        /// <summary>
        /// The five inputs spell row number plus 1 in binary, with IN1 as the lowest bit. Position
        /// 9 gives 10 = 01010, so only IN2 and IN4 are 1. Position 30 gives 31, with all five set.
        /// Stop is 0 and Start Homing is 1, which keeps the 32 patterns distinct. A number outside
        /// 1 to 30 leaves the inputs untouched.
        /// </summary>
        private static void UpdateValvePositionInputAndOutputs(int positionIndex, ref P111Position p111Position)
        {
            switch (positionIndex)
            {
                case 1:
                    p111Position.IN1 = 0;
                    p111Position.IN2 = 1;
                    p111Position.IN3 = 0;
                    p111Position.IN4 = 0;
                    p111Position.IN5 = 0;
                    break;
                case 2:
                    p111Position.IN1 = 1;
                    p111Position.IN2 = 1;
                    p111Position.IN3 = 0;
                    p111Position.IN4 = 0;
                    p111Position.IN5 = 0;
                    break;
                case 3:
                    p111Position.IN1 = 0;
                    p111Position.IN2 = 0;
                    p111Position.IN3 = 1;
                    p111Position.IN4 = 0;
                    p111Position.IN5 = 0;
                    break;
                case 4:
                    p111Position.IN1 = 1;
                    p111Position.IN2 = 0;
                    p111Position.IN3 = 1;
                    p111Position.IN4 = 0;
                    p111Position.IN5 = 0;
                    break;
                case 5:
                    p111Position.IN1 = 0;
                    p111Position.IN2 = 1;
                    p111Position.IN3 = 1;
                    p111Position.IN4 = 0;
                    p111Position.IN5 = 0;
                    break;
                case 6:
                    p111Position.IN1 = 1;
                    p111Position.IN2 = 1;
                    p111Position.IN3 = 1;
                    p111Position.IN4 = 0;
                    p111Position.IN5 = 0;
                    break;
                case 7:
                    p111Position.IN1 = 0;
                    p111Position.IN2 = 0;
                    p111Position.IN3 = 0;
                    p111Position.IN4 = 1;
                    p111Position.IN5 = 0;
                    break;
                case 8:
                    p111Position.IN1 = 1;
                    p111Position.IN2 = 0;
                    p111Position.IN3 = 0;
                    p111Position.IN4 = 1;
                    p111Position.IN5 = 0;
                    break;
                case 9:
                    p111Position.IN1 = 0;
                    p111Position.IN2 = 1;
                    p111Position.IN3 = 0;
                    p111Position.IN4 = 1;
                    p111Position.IN5 = 0;
                    break;
                case 10:
                    p111Position.IN1 = 1;
                    p111Position.IN2 = 1;
                    p111Position.IN3 = 0;
                    p111Position.IN4 = 1;
                    p111Position.IN5 = 0;
                    break;
                case 11:
                    p111Position.IN1 = 0;
                    p111Position.IN2 = 0;
                    p111Position.IN3 = 1;
                    p111Position.IN4 = 1;
                    p111Position.IN5 = 0;
                    break;
                case 12:
                    p111Position.IN1 = 1;
                    p111Position.IN2 = 0;
                    p111Position.IN3 = 1;
                    p111Position.IN4 = 1;
                    p111Position.IN5 = 0;
                    break;
                case 13:
                    p111Position.IN1 = 0;
                    p111Position.IN2 = 1;
                    p111Position.IN3 = 1;
                    p111Position.IN4 = 1;
                    p111Position.IN5 = 0;
                    break;
                case 14:
                    p111Position.IN1 = 1;
                    p111Position.IN2 = 1;
                    p111Position.IN3 = 1;
                    p111Position.IN4 = 1;
                    p111Position.IN5 = 0;
                    break;
                case 15:
                    p111Position.IN1 = 0;
                    p111Position.IN2 = 0;
                    p111Position.IN3 = 0;
                    p111Position.IN4 = 0;
                    p111Position.IN5 = 1;
                    break;
                case 16:
                    p111Position.IN1 = 1;
                    p111Position.IN2 = 0;
                    p111Position.IN3 = 0;
                    p111Position.IN4 = 0;
                    p111Position.IN5 = 1;
                    break;
                case 17:
                    p111Position.IN1 = 0;
                    p111Position.IN2 = 1;
                    p111Position.IN3 = 0;
                    p111Position.IN4 = 0;
                    p111Position.IN5 = 1;
                    break;
                case 18:
                    p111Position.IN1 = 1;
                    p111Position.IN2 = 1;
                    p111Position.IN3 = 0;
                    p111Position.IN4 = 0;
                    p111Position.IN5 = 1;
                    break;
                case 19:
                    p111Position.IN1 = 0;
                    p111Position.IN2 = 0;
                    p111Position.IN3 = 1;
                    p111Position.IN4 = 0;
                    p111Position.IN5 = 1;
                    break;
                case 20:
                    p111Position.IN1 = 1;
                    p111Position.IN2 = 0;
                    p111Position.IN3 = 1;
                    p111Position.IN4 = 0;
                    p111Position.IN5 = 1;
                    break;
                case 21:
                    p111Position.IN1 = 0;
                    p111Position.IN2 = 1;
                    p111Position.IN3 = 1;
                    p111Position.IN4 = 0;
                    p111Position.IN5 = 1;
                    break;
                case 22:
                    p111Position.IN1 = 1;
                    p111Position.IN2 = 1;
                    p111Position.IN3 = 1;
                    p111Position.IN4 = 0;
                    p111Position.IN5 = 1;
                    break;
                case 23:
                    p111Position.IN1 = 0;
                    p111Position.IN2 = 0;
                    p111Position.IN3 = 0;
                    p111Position.IN4 = 1;
                    p111Position.IN5 = 1;
                    break;
                case 24:
                    p111Position.IN1 = 1;
                    p111Position.IN2 = 0;
                    p111Position.IN3 = 0;
                    p111Position.IN4 = 1;
                    p111Position.IN5 = 1;
                    break;
                case 25:
                    p111Position.IN1 = 0;
                    p111Position.IN2 = 1;
                    p111Position.IN3 = 0;
                    p111Position.IN4 = 1;
                    p111Position.IN5 = 1;
                    break;
                case 26:
                    p111Position.IN1 = 1;
                    p111Position.IN2 = 1;
                    p111Position.IN3 = 0;
                    p111Position.IN4 = 1;
                    p111Position.IN5 = 1;
                    break;
                case 27:
                    p111Position.IN1 = 0;
                    p111Position.IN2 = 0;
                    p111Position.IN3 = 1;
                    p111Position.IN4 = 1;
                    p111Position.IN5 = 1;
                    break;
                case 28:
                    p111Position.IN1 = 1;
                    p111Position.IN2 = 0;
                    p111Position.IN3 = 1;
                    p111Position.IN4 = 1;
                    p111Position.IN5 = 1;
                    break;
                case 29:
                    p111Position.IN1 = 0;
                    p111Position.IN2 = 1;
                    p111Position.IN3 = 1;
                    p111Position.IN4 = 1;
                    p111Position.IN5 = 1;
                    break;
                case 30:
                    p111Position.IN1 = 1;
                    p111Position.IN2 = 1;
                    p111Position.IN3 = 1;
                    p111Position.IN4 = 1;
                    p111Position.IN5 = 1;
                    break;
                default:
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Returns the localized title from ResourceTexts.
        /// </summary>
        public override string GetProgramTitle()
        {
            return ResourceTexts.P111;
        }

        /// <summary>
        /// Writes the whole program to the drive in a fixed order: limits and gains, optional
        /// shunt, category read-back, output type, polarity, position table, homing mode, then the
        /// final 0x2C10 sequence. Any exception inside the try shows an error and stops the
        /// remaining writes.
        /// </summary>
        public override void LoadProgram()
        {
            // Drive-information polling is switched off for the write sequence. It is switched
            // back on after the try/catch, so a caught failure still restores it.
            Statusbar.Instance.CanPoolDriveInformation = false;

            base.LoadProgram();

            // With no controller, nothing is written; polling is just toggled off and on again.
            if (_motionController != null)
            {
                try
                {
                    // A drive already in SwitchOn or OperationEnabled is left as it is. Any other
                    // state is moved to ReadyToSwitchOn before the writes.
                    EStateMachineStatusManaged state = _motionController.getCurrentState();
                    if (state != EStateMachineStatusManaged.SwitchOn && state != EStateMachineStatusManaged.OperationEnabled)
                    {
                        _motionController.setStateMachine(EStateMachineStatusManaged.ReadyToSwitchOn);
                    }

                    // Values kept in user units (mNm, mA) are converted on the way out. The raw
                    // fields are sent as they are.
                    WriteRegister("0x2702", "0x03", GetNativeCurrentFrom_mNm(_u32ContinuousTorque));  // P111_Continuous_Torque

                    WriteRegister("0x2702", "0x01", GetNativeCurrentFrom_mNm(_dPeakTorque));  // P111_Peak_Torque

                    WriteRegister("0x2702", "0x02", _u16PeakTime.ToString());  // P111_Peak Torque Time

                    WriteRegister("0x6067", "0x00", _dVelocityWindow.ToString());  // P111_Position_Window

                    WriteRegister("0x6068", "0x00", _u16VelocityWindowTime.ToString());  // P111_Position_Window Time

                    WriteRegister("0x6065", "0x00", _dVelocityThreshold.ToString());  // P111_Position_Threshold

                    WriteRegister("0x6066", "0x00", _u16VelocityThresholdTime.ToString());  // P111_Position_Threshold Time

                    WriteRegister("0x6073", "0x00", GetNativeCurrentFrom_mA(_dMaxCurrent));  // P111_Max_Current

                    // The temperature and voltage fields are already in thousandths.
                    // Convert.ToInt32 rounds to the nearest integer, with ties going to the even
                    // one.
                    WriteRegister("0x20C2", "0x02", Convert.ToInt32(_dMaximumSWTemperature).ToString());  // P111_Maximum_SW_Temperature

                    WriteRegister("0x20C2", "0x03", Convert.ToInt32(_dMinimumSWTemperature).ToString());  // P111_Minimum_SW_Temperature

                    // SWVoltage is in whole units, so it is scaled here: 48.5 becomes 48500.
                    WriteRegister("0x2101", "0x02", Convert.ToInt32(SWVoltage * 1000d).ToString());  // P111_Maximum_SW_Voltage

                    WriteRegister("0x2101", "0x03", Convert.ToInt32(_dMinimumSWVoltage).ToString());  // P111_Minimum_SW_Voltage

                    WriteRegister("0x2500", "0x01", _u32ProportionalGain.ToString());  // P111_ProportionalGain

                    WriteRegister("0x2500", "0x02", _u32IntegralGain.ToString());  // P111_IntegralGain

                    WriteRegister("0x2500", "0x03", _u32DerivativeGain.ToString());  // P111_DerivativeGain

					// Only SMI22 gets the shunt registers. The enable flag is sent as 1 or 0.
					if (IsSmi22)
					{
						WriteRegister("0x2103", "0x01", (_bIsShuntEnabled ? 1 : 0).ToString());	//P111_Shunt_Enable
						WriteRegister("0x2103", "0x04", _shuntBallastThreshold.ToString());		//P111_Shunt_Ballast_Threshold
						WriteRegister("0x2103", "0x03", _shuntHysteresis.ToString());			//P111_Shunt_Hysteris 
					}

					// After the writes, the parameter categories are read back from the device
					// through CategoryHelper.
					CategoryHelper.ReadParametersFromCategory(Category.SystemProtections, _motionController);
					CategoryHelper.ReadParametersFromCategory(Category.SystemProtections, _motionController);
					CategoryHelper.ReadParametersFromCategory(Category.MotionLimits, _motionController);
					CategoryHelper.ReadParametersFromCategory(Category.AnalogSignal, _motionController);
					CategoryHelper.ReadParametersFromCategory(Category.GenericMCObjects, _motionController);
					CategoryHelper.ReadParametersFromCategory(Category.GenericMCObjects, _motionController);

					// Only the first checked type, in the order 5 to 9, is written. If none is
					// checked, object 0x2C00 subindexes 0x01 to 0x05 are left unchanged.
					if (_outputsViewModel.IsType5Checked)
                    {
                        WriteRegister("0x2C00", "0x01", "5");  // P111_Output Type

                        WriteRegister("0x2C00", "0x02", "0");  // P111_Output Ptype

                        WriteRegister("0x2C00", "0x03", "0");  // 0

                        WriteRegister("0x2C00", "0x04", "0");  // 0

                        WriteRegister("0x2C00", "0x05", "0");  // 0
                    }
                    else if (_outputsViewModel.IsType6Checked)
                    {
                        WriteRegister("0x2C00", "0x01", "6");  // P111_Output Type

                        WriteRegister("0x2C00", "0x02", "0");  // P111_Output Ptype

                        WriteRegister("0x2C00", "0x03", "0");  // 0

                        WriteRegister("0x2C00", "0x04", "0");  // 0

                        WriteRegister("0x2C00", "0x05", "0");  // 0
                    }
                    else if (_outputsViewModel.IsType7Checked)
                    {
                        WriteRegister("0x2C00", "0x01", "7");  // P111_Output Type

                        WriteRegister("0x2C00", "0x02", "0");  // P111_Output Ptype

                        WriteRegister("0x2C00", "0x03", "0");  // 0

                        // Types 7 and 8 turn a PWM frequency into counts for subindex 0x04 and a
                        // torque in mNm into native units for 0x05.
                        WriteRegister("0x2C00", "0x04", GetActiveCountsFrom_Hz(_outputsViewModel.T7O2PWMFreq));  // P111_Output 2 Active Counts

                        WriteRegister("0x2C00", "0x05", GetNativeTorqueFrom_mNm(_outputsViewModel.T7O2S2Torque));  // P111_Output 2 Torque

                    }
                    else if (_outputsViewModel.IsType8Checked)
                    {
                        WriteRegister("0x2C00", "0x01", "8"); // P111_Output Type

                        WriteRegister("0x2C00", "0x02", "0");  // P111_Output Ptype

                        WriteRegister("0x2C00", "0x03", "0");  // 0

                        WriteRegister("0x2C00", "0x04", GetActiveCountsFrom_Hz(_outputsViewModel.T8O2PWMFreq));  // P111_Output 2 Active Counts

                        WriteRegister("0x2C00", "0x05", GetNativeTorqueFrom_mNm(_outputsViewModel.T8O2S2Torque));  // P111_Output 2 Torque
                    }
                    else if (_outputsViewModel.IsType9Checked)
                    {
                        WriteRegister("0x2C00", "0x01", "9");  // P111_Output Type

                        // Type 9 converts a pulse length in microseconds into loop counts for
                        // subindex 0x02, with the rest set to 0.
                        WriteRegister("0x2C00", "0x02", GetActiveCountsFrom_us(_outputsViewModel.T9O1Pulse));  // P111_Output Ptype

                        WriteRegister("0x2C00", "0x03", "0");  // 0

                        WriteRegister("0x2C00", "0x04", "0");  // 0

                        WriteRegister("0x2C00", "0x05", "0");  // 0

                    }

                    // Built from HomingSwitchStatus. The position count is written to 0x2C00/0x1E
                    // right after it.
                    WriteRegister("0x2A02", "0x01", GetPolarityDriverValue());   // P111_Polarity

                    //==============================================================================================
                    WriteRegister("0x2C00", "0x1E", NumberOfPositions.ToString());   // P111_Number of Valve Positions

                    // Each position uses four consecutive subindexes from 31 + 4 * index, in hex:
                    // position 0 uses 0x1F to 0x22, and position 29 uses 0x93 to 0x96. The
                    // collection index is offset by 2 to skip Stop and Start Homing.
                    for (int position = 0; position < NumberOfPositions; position++)
                    {
                        // A null value is replaced by 0 in the row itself, so after loading the
                        // table shows the 0 that was sent.
                        if (!P111Positions[position + 2].PositionPulses.HasValue)
                        {
                            P111Positions[position + 2].PositionPulses = 0;
                        }

                        WriteRegister("0x2C00", "0x" + (31 + position * 4).ToString("X2"), System.Math.Round(P111Positions[position + 2].PositionPulses.Value, 0).ToString());
                        if (!P111Positions[position + 2].Speed.HasValue)
                        {
                            P111Positions[position + 2].Speed = 0;
                        }

                        // Speed and both ramps are rounded to whole rpm or rpm/s before the native
                        // conversion.
                        WriteRegister("0x2C00", "0x" + (32 + position * 4).ToString("X2"), GetNativeVelocityFrom_rpm(System.Math.Round(P111Positions[position + 2].Speed.Value, 0)).ToString());
                        if (!P111Positions[position + 2].Acceleration.HasValue)
                        {
                            P111Positions[position + 2].Acceleration = 0;
                        }

                        WriteRegister("0x2C00", "0x" + (33 + position * 4).ToString("X2"), GetNativeAccelerationFrom_rpm_s(System.Math.Round(P111Positions[position + 2].Acceleration.Value, 0)).ToString());
                        //Position acceleration
                        if (!P111Positions[position + 2].Deceleration.HasValue)
                        {
                            P111Positions[position + 2].Deceleration = 0;
                        }

                        WriteRegister("0x2C00", "0x" + (34 + position * 4).ToString("X2"), GetNativeAccelerationFrom_rpm_s(System.Math.Round(P111Positions[position + 2].Deceleration.Value, 0)).ToString());
                        //Position deceleration
                    }

                    // Mode 1 writes action code 16 and zeros for offsets, speeds and torque. Its
                    // maximum time is the fixed 300000, the default 300 times 1000, whatever
                    // HomingMaxTime holds.
                    if (_isHoming1Checked)
                    {
                        WriteRegister("0x2C00", "0x0A", "16");   // P111_Valve Homing Actions

                        WriteRegister("0x2C00", "0x0B", "0");  // P111_Valve Homing IN6 Offset

                        WriteRegister("0x2C00", "0x0C", "0");   // P111_Valve Homing Direction Extra Stroke

                        WriteRegister("0x2C00", "0x0D", "0");  // P111_Valve Homing Speed

                        WriteRegister("0x2C00", "0x0E", "0");  // P111_Valve Homing Torque

                        WriteRegister("0x2C00", "0x0F", Math.Round(300000.0, 0).ToString());   // P111_Valve Homing Max Time

                        WriteRegister("0x2C00", "0x10", "0");   // P111_Valve Homing Approach Speed
                    }
                    else if (_isHoming2Checked)
                    {
                        // Mode 2 uses the first offset, speed, torque and time, and writes 0 for
                        // the second offset and the approach speed.
                        WriteRegister("0x2C00", "0x0A", HomingDirectionRotation ? "3" : "2");   // P111_Valve Homing Actions

                        WriteRegister("0x2C00", "0x0B", _homingOffset1.ToString());  // P111_Valve Homing IN6 Offset

                        WriteRegister("0x2C00", "0x0C", "0");   // P111_Valve Homing Direction Extra Stroke

                        WriteRegister("0x2C00", "0x0D", GetNativeVelocityFrom_rpm(_homingSpeed));  // P111_Valve Homing Speed

                        WriteRegister("0x2C00", "0x0E", GetNativeTorqueFrom_mNm(_homingTorque));  // P111_Valve Homing Torque

                        WriteRegister("0x2C00", "0x0F", Math.Round(_homingMaxTime * 1000, 0).ToString());  // P111_Valve Homing Max Time

                        WriteRegister("0x2C00", "0x10", "0");  // P111_Valve Homing Approach Speed
                    }
                    else if (_isHoming3Checked)
                    {
                        // Mode 3 adds the second offset to 0x0C and still writes 0 for the
                        // approach speed.
                        WriteRegister("0x2C00", "0x0A", HomingDirectionRotation ? "5" : "4");   // P111_Valve Homing Actions

                        WriteRegister("0x2C00", "0x0B", _homingOffset1.ToString());  // P111_Valve Homing IN6 Offset

                        WriteRegister("0x2C00", "0x0C", _homingOffset2.ToString());  // P111_Valve Homing Direction Extra Stroke

                        WriteRegister("0x2C00", "0x0D", GetNativeVelocityFrom_rpm(_homingSpeed));  // P111_Valve Homing Speed

                        WriteRegister("0x2C00", "0x0E", GetNativeTorqueFrom_mNm(_homingTorque));  // P111_Valve Homing Torque

                        WriteRegister("0x2C00", "0x0F", Math.Round(_homingMaxTime * 1000, 0).ToString());  // P111_Valve Homing Max Time

                        WriteRegister("0x2C00", "0x10", "0");  // P111_Valve Homing Approach Speed
                    }
                    else if (_isHoming4Checked)
                    {
                        // Modes 4 to 6 read through the properties, which return the same fields.
                        // They also send the approach speed.
                        WriteRegister("0x2C00", "0x0A", HomingDirectionRotation ? "7" : "6");   // P111_Valve Homing Actions

                        WriteRegister("0x2C00", "0x0B", HomingOffset1.ToString());  // P111_Valve Homing IN6 Offset

                        WriteRegister("0x2C00", "0x0C", HomingOffset2.ToString());  // P111_Valve Homing Direction Extra Stroke

                        WriteRegister("0x2C00", "0x0D", GetNativeVelocityFrom_rpm(HomingSpeed));  // P111_Valve Homing Speed

                        WriteRegister("0x2C00", "0x0E", GetNativeTorqueFrom_mNm(HomingTorque));  // P111_Valve Homing Torque

                        WriteRegister("0x2C00", "0x0F", Math.Round(HomingMaxTime * 1000, 0).ToString());  // P111_Valve Homing Max Time

                        WriteRegister("0x2C00", "0x10", GetNativeVelocityFrom_rpm(ApproachSpeed));  // P111_Valve Homing Approach Speed
                    }
                    else if (_isHoming5Checked)
                    {
                        WriteRegister("0x2C00", "0x0A", HomingDirectionRotation ? "9" : "8");  // P111_Valve Homing Actions

                        WriteRegister("0x2C00", "0x0B", HomingOffset1.ToString());  // P111_Valve Homing IN6 Offset

                        WriteRegister("0x2C00", "0x0C", HomingOffset2.ToString());  // P111_Valve Homing Direction Extra Stroke

                        WriteRegister("0x2C00", "0x0D", GetNativeVelocityFrom_rpm(HomingSpeed));  // P111_Valve Homing Speed

                        WriteRegister("0x2C00", "0x0E", GetNativeTorqueFrom_mNm(HomingTorque));  // P111_Valve Homing Torque

                        WriteRegister("0x2C00", "0x0F", Math.Round(HomingMaxTime * 1000, 0).ToString());  // P111_Valve Homing Max Time

                        WriteRegister("0x2C00", "0x10", GetNativeVelocityFrom_rpm(ApproachSpeed));  // P111_Valve Homing Approach Speed
                    }
                    else if (_isHoming6Checked)
                    {
                        WriteRegister("0x2C00", "0x0A", HomingDirectionRotation ? "11" : "10");  // P111_Valve Homing Actions

                        WriteRegister("0x2C00", "0x0B", HomingOffset1.ToString());  // P111_Valve Homing IN6 Offset

                        WriteRegister("0x2C00", "0x0C", HomingOffset2.ToString());  // P111_Valve Homing Direction Extra Stroke

                        WriteRegister("0x2C00", "0x0D", GetNativeVelocityFrom_rpm(HomingSpeed));  // P111_Valve Homing Speed

                        WriteRegister("0x2C00", "0x0E", GetNativeTorqueFrom_mNm(HomingTorque));  // P111_Valve Homing Torque

                        WriteRegister("0x2C00", "0x0F", Math.Round(HomingMaxTime * 1000, 0).ToString());  // P111_Valve Homing Max Time

                        WriteRegister("0x2C00", "0x10", GetNativeVelocityFrom_rpm(ApproachSpeed));  // P111_Valve Homing Approach Speed
                    }

                    // Writes 6 to 0x2C10/0x03, commits, and only then writes 6 to 0x2C10/0x01.
                    // LoadApplicationSettings writes 0 to the same two subindexes before its own
                    // commit.
                    WriteRegister("0x2C10", "0x03", "6");   // 6

                    _motionController.CommitParameters();

                    WriteRegister("0x2C10", "0x01", "6");   // 6
                }
                catch (Exception ex)
                {
                    // The exception is shown to the user and not rethrown, so the caller sees a
                    // normal return.
                    MCManagerClass.ShowError("Error loading program." + Environment.NewLine + ErrorManager.GetFormattedErrorMessage(ex.Message));
                }
            }
            Statusbar.Instance.CanPoolDriveInformation = true;
        }

        /// <summary>
        /// Saves the P111 program to file.
        /// </summary>
        /// <param name="xmlWriter"></param>
        public override void SaveApplicationSettings(XmlWriter xmlWriter)
        {
            // Element names must match the ones LoadApplicationSettings tests for.
            // NumberOfPositions is written before the position elements, so a later load rebuilds
            // the table before filling it.
            xmlWriter.WriteElementString("ProjectName", ProjectName);
            xmlWriter.WriteElementString("NumberOfPositions", NumberOfPositions.ToString());

            // Elements are numbered by collection index, so "Position2" holds row "Position 1".
            // Null values are saved as 0. Numbers use ToString with the current culture, and the
            // loader parses them with the current culture too.
            for (int position = 2; position < _p111Positions.Count; position++)
            {
                if (_p111Positions[position].PositionPulses.HasValue)
                {
                    xmlWriter.WriteElementString("Position" + position, _p111Positions[position].PositionPulses.Value.ToString());
                }
                else
                    xmlWriter.WriteElementString("Position" + position, 0.ToString());

                if (_p111Positions[position].Speed.HasValue)
                {
                    xmlWriter.WriteElementString("Speed" + position, _p111Positions[position].Speed.Value.ToString());
                }
                else
                    xmlWriter.WriteElementString("Speed" + position, 0.ToString());

                if (_p111Positions[position].Acceleration.HasValue)
                {
                    xmlWriter.WriteElementString("Acceleration" + position, _p111Positions[position].Acceleration.Value.ToString());
                }
                else
                    xmlWriter.WriteElementString("Acceleration" + position, 0.ToString());

                if (_p111Positions[position].Deceleration.HasValue)
                {
                    xmlWriter.WriteElementString("Deceleration" + position, _p111Positions[position].Deceleration.Value.ToString());
                }
                else
                    xmlWriter.WriteElementString("Deceleration" + position, 0.ToString());
            }


            // Homing and output values are saved through their properties. The loader sets them
            // back through the same properties, so notifications fire.
            xmlWriter.WriteElementString("IsIN6HighActive", IsIN6HighActive.ToString());

            xmlWriter.WriteElementString("IsHoming1Checked", IsHoming1Checked.ToString());
            xmlWriter.WriteElementString("IsHoming2Checked", IsHoming2Checked.ToString());
            xmlWriter.WriteElementString("IsHoming3Checked", IsHoming3Checked.ToString());
            xmlWriter.WriteElementString("IsHoming4Checked", IsHoming4Checked.ToString());
            xmlWriter.WriteElementString("IsHoming5Checked", IsHoming5Checked.ToString());
            xmlWriter.WriteElementString("IsHoming6Checked", IsHoming6Checked.ToString());

            xmlWriter.WriteElementString("HomingSwitchStatus", HomingSwitchStatus.ToString());
            xmlWriter.WriteElementString("HomingOffset1", HomingOffset1.ToString());
            xmlWriter.WriteElementString("HomingOffset2", HomingOffset2.ToString());
            xmlWriter.WriteElementString("HomingSpeed", HomingSpeed.ToString());
            xmlWriter.WriteElementString("HomingTorque", HomingTorque.ToString());
            xmlWriter.WriteElementString("HomingMaxTime", HomingMaxTime.ToString());
            xmlWriter.WriteElementString("HomingDirectionRotation", HomingDirectionRotation.ToString());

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
            // The voltage and temperature limits are saved in shown units, already divided by
            // 1000. Loading through the setters multiplies them back to thousandths.
            xmlWriter.WriteElementString("MinimumSWVoltage", MinimumSWVoltage.ToString());
            xmlWriter.WriteElementString("MaximumSWVoltage", MaximumSWVoltage.ToString());
            xmlWriter.WriteElementString("MinimumSWTemperature", MinimumSWTemperature.ToString());
            xmlWriter.WriteElementString("MaximumSWTemperature", MaximumSWTemperature.ToString());
            xmlWriter.WriteElementString("ProportionalGain", ProportionalGain.ToString());
            xmlWriter.WriteElementString("IntegralGain", IntegralGain.ToString());
            xmlWriter.WriteElementString("DerivativeGain", DerivativeGain.ToString());
            xmlWriter.WriteElementString("ApproachSpeed", ApproachSpeed.ToString());
            xmlWriter.WriteElementString("SWVoltage", SWVoltage.ToString());

			// The shunt values are saved for every product, though only SMI22 writes them to the
			// device.
			xmlWriter.WriteElementString("ShuntEnabled", _bIsShuntEnabled.ToString());
			xmlWriter.WriteElementString("ShuntBallastThreshold", _shuntBallastThreshold.ToString());
			xmlWriter.WriteElementString("ShuntHysteresis", _shuntHysteresis.ToString());
        }

        /// <summary>
        /// Loads the P111 program with the InputValues.
        /// </summary>
        /// <param name="xmlReader"></param>
        public override void LoadApplicationSettings(XmlReader xmlReader)
        {
            // Before any value is parsed, 0 is written to 0x2C10 subindexes 0x03 and 0x01 and
            // committed. This runs outside any try, so a write failure leaves loading unstarted
            // and reaches the caller.
            WriteRegister("0x2C10", "0x03", "0");   // Drive enable

            // Drive mode consigne = 0
            WriteRegister("0x2C10", "0x01", "0");   // Drive mode consigne -> Disabled

            _motionController.CommitParameters();   // Commit

            // Reads node by node until an end element. Each matched element is consumed by
            // GetValueForNode, and unknown names are ignored.
            while (xmlReader.NodeType != XmlNodeType.EndElement)
            {
                xmlReader.Read();

                if (xmlReader.Name == "ProjectName")
                {
                    ProjectName = GetValueForNode(xmlReader);
                }
                else if (xmlReader.Name == "NumberOfPositions")
                {
                    // Setting the count rebuilds the table with defaults. That is why it must come
                    // before the Position, Speed, Acceleration and Deceleration elements, as
                    // SaveApplicationSettings orders them.
                    NumberOfPositions = Int32.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "IsIN6HighActive")
                {
                    IsIN6HighActive = Boolean.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "IsHoming1Checked")
                {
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
                else if (xmlReader.Name == "HomingSwitchStatus")
                {
                    HomingSwitchStatus = Boolean.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "HomingOffset1")
                {
                    HomingOffset1 = Int32.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "HomingOffset2")
                {
                    HomingOffset2 = Int32.Parse(GetValueForNode(xmlReader));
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
                else if (xmlReader.Name == "PositionWindow")
                {
                    PositionWindow = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "PositionWindowTime")
                {
                    PositionWindowTime = UInt16.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "PositionThreshold")
                {
                    PositionThreshold = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "PositionThresholdTime")
                {
                    PositionThresholdTime = UInt16.Parse(GetValueForNode(xmlReader));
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
                else if (xmlReader.Name == "ApproachSpeed")
                {
                    ApproachSpeed = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "SWVoltage")
                {
                    SWVoltage = Double.Parse(GetValueForNode(xmlReader));
                }
				else if (xmlReader.Name == "ShuntEnabled")
				{
					// Keeps the disabled flag the inverse of the enabled flag, since only the
					// enabled flag is stored.
					IsShuntEnabled = Boolean.Parse(GetValueForNode(xmlReader));
					IsShuntDisabled = !IsShuntEnabled;
				}
				else if (xmlReader.Name == "ShuntBallastThreshold")
				{
					// These two are assigned to the fields directly, so no change notification is
					// raised for them.
					_shuntBallastThreshold = int.Parse(GetValueForNode(xmlReader));
				}
				else if (xmlReader.Name == "ShuntHysteresis")
				{
					_shuntHysteresis = int.Parse(GetValueForNode(xmlReader));
				}


                // Checked on every node, after the named settings. Indexes 2 to 31 cover the
                // numbered names that SaveApplicationSettings can produce for 30 positions, and
                // each matched name writes into the row at that collection index.
                for (int position = 2; position <= 31; position++)
                {
                    if (xmlReader.Name == "Position" + position.ToString())
                    {
                        _p111Positions[position].PositionPulses = Double.Parse(GetValueForNode(xmlReader));
                    }
                    else if (xmlReader.Name == "Speed" + position.ToString())
                    {
                        _p111Positions[position].Speed = Double.Parse(GetValueForNode(xmlReader));
                    }
                    else if (xmlReader.Name == "Acceleration" + position.ToString())
                    {
                        _p111Positions[position].Acceleration = Double.Parse(GetValueForNode(xmlReader));
                    }
                    else if (xmlReader.Name == "Deceleration" + position.ToString())
                    {
                        _p111Positions[position].Deceleration = Double.Parse(GetValueForNode(xmlReader));
                    }
                }
            }
        }

        /// <summary>
        /// Reads forward to the element's end tag and keeps the last text node seen. An empty
        /// element returns string.Empty, which the callers' Parse calls then reject.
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
            // Steps past the end tag so the caller's loop doesn't stop on this element's closing
            // node.
            xmlReader.Read(); // Skip End

            return value;
        }
    }
}
