/*
 * Edits and applies one drive program's parameter set through a WPF view model. The constructor
 * reads the product code first, because every ParametersConverter default is keyed by it. On a
 * virtual node the defaults come from that converter; on a real node they are overwritten by
 * values read from the drive. Properties hold the edited values, some scaled between displayed
 * units and stored thousandths. LoadProgram converts the fields to drive units, writes them
 * register by register, commits, and triggers register 0x2C10. SaveApplicationSettings and
 * LoadApplicationSettings carry the same values to and from XML elements of matching names.
 */
#region "Using"
using IxvaVex.Resources;
using IxvaVex.ViewModels.ViewHelpers;
using MCLIB_NET;
using MCManager.Models;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Xml;

#endregion

namespace IxvaVex.ViewModels
{
    /// <summary>
    /// Implements the P202ViewModel class derived from the ProgramViewModel.
    /// </summary>
    internal class P202ViewModel : ProgramViewModel
    {
        /// <summary>
        /// Pack URIs of embedded images for output types 5 to 9. The constructor starts
        /// OutputImageSource on the type 5 image, matching the type 5 output it checks by default.
        /// </summary>
        public const string OUTPUT_5_IMAGE_SOURCE = @"/IxvaVex;component/Resources/Images/PositionP200/PositionP202/Outputs5.png";
        public const string OUTPUT_6_IMAGE_SOURCE = @"/IxvaVex;component/Resources/Images/PositionP200/PositionP202/Outputs6.png";
        public const string OUTPUT_7_IMAGE_SOURCE = @"/IxvaVex;component/Resources/Images/PositionP200/PositionP202/Outputs7.png";
        public const string OUTPUT_8_IMAGE_SOURCE = @"/IxvaVex;component/Resources/Images/PositionP200/PositionP202/Outputs8.png";
        public const string OUTPUT_9_IMAGE_SOURCE = @"/IxvaVex;component/Resources/Images/PositionP200/PositionP202/Outputs9.png";


        #region "Class Members"
        /// <summary>
        /// Public field that the owner must assign before LoadProgram runs. LoadProgram sets
        /// IsClockwiseDirection on it between the profile writes and the homing writes. If it is
        /// null there, the exception lands in LoadProgram's catch and every later register write is
        /// skipped.
        /// </summary>
        public MonitoringViewModel monitoringViewModel;
        /// <summary>
        /// Holds the output type selection and the per-type values. LoadProgram picks registers
        /// from it, and the XML methods save and restore it under "Output…" element names.
        /// </summary>
        private OutputsViewModel _outputsViewModel;
        /// <summary>
        /// Product code read once from object 0x1018/0x02. Its decimal string is the key for every
        /// ParametersConverter lookup in the constructor, and one specific value sets _bIsSmi22.
        /// </summary>
        private UInt32 ProductCodeValue;
        /// <summary>
        /// Backing field for OutputImageSource, initialised to OUTPUT_5_IMAGE_SOURCE in the
        /// constructor.
        /// </summary>
        private string _outputImageSource;
        // Application member variables
        private bool _isIN1HighActive;
        /// <summary>
        /// Input polarity flags, all true by default. This class reads and writes them only through
        /// the IsINnHighActive properties and the XML settings.
        /// </summary>
        private bool _isIN2HighActive;
        private bool _isIN3HighActive;
        private bool _isIN4HighActive;
        private bool _isIN5HighActive;
        private bool _isIN6HighActive;

        /// <summary>
        /// Profile speeds in rpm. LoadProgram converts them with GetNativeVelocityFrom_rpm before
        /// writing to 0x2C00 subindices 0x20 and 0x24. The defaults are 500 and 2500.
        /// </summary>
        private double _Profile1Speed;
        private double _Profile2Speed;

        // Acceleration
        private double _Profile1Acceleration;
        /// <summary>
        /// Profile accelerations in rpm/s, converted by GetNativeAccelerationFrom_rpm_s and written
        /// to 0x2C00/0x21 and 0x25.
        /// </summary>
        private double _Profile2Acceleration;

        // Deceleration
        private double _Profile1Deceleration;
        /// <summary>
        /// Profile decelerations, also in rpm/s and converted the same way as accelerations, then
        /// written to 0x2C00/0x22 and 0x26.
        /// </summary>
        private double _Profile2Deceleration;

        /// <summary>
        /// Stroke written unconverted to 0x2C00/0x28. It is also the base of the Input5MaxValue and
        /// Input6MaxValue limits, so changing it changes both.
        /// </summary>
        private double _totalApplicationStroke;
        /// <summary>
        /// Text of the chosen entry of ResolutionCoefficientCombo. It is parsed as a number by the
        /// Input limit getters and as an int by LoadProgram, which writes its base-2 logarithm.
        /// </summary>
        private string _selectedResolutionCoefficient;
        // Particular configuration
        private bool _isHoming1Checked;
        /// <summary>
        /// Homing method choice. LoadProgram tests the flags in order 1 to 6 and uses only the
        /// first true one. If none is true, no homing registers are written.
        /// </summary>
        private bool _isHoming2Checked;
        private bool _isHoming3Checked;
        private bool _isHoming4Checked;
        private bool _isHoming5Checked;
        private bool _isHoming6Checked;
        /// <summary>
        /// Switch polarity choice turned into a 16-bit mask by GetPolarityDriverValue and written
        /// to 0x2A02/0x01. Its initial value is the bool default, false, so the mask starts with
        /// one bit cleared.
        /// </summary>
        private bool _homingSwitchStatus;
        /// <summary>
        /// Raw homing offsets written without conversion. Offset 1 is used by homing methods 2 to
        /// 6, and offset 2 only by methods 3 to 6.
        /// </summary>
        private Int32 _homingOffset1;
        private Int32 _homingOffset2;
        /// <summary>
        /// Homing and approach speeds in rpm. Homing speed is used by methods 2 to 6; approach
        /// speed by all six, including method 1.
        /// </summary>
        private double _homingSpeed;
        private double _approachSpeed;
        /// <summary>
        /// Homing torque in mNm, converted with GetNativeTorqueFrom_mNm. The maximum comes from the
        /// converter and bounds the edited value only through the bound property.
        /// </summary>
        private double _homingTorqueMaximum;
        private double _homingTorque;
        /// <summary>
        /// Homing time limit, multiplied by 1000 and rounded when written. The default 300 becomes
        /// "300000". Homing method 1 writes 300000 regardless of this field.
        /// </summary>
        private double _homingMaxTime;
        /// <summary>
        /// Direction flag. It selects the odd or even homing method code, sets the sign of both
        /// Input limits, and its negation is copied to monitoringViewModel.IsClockwiseDirection.
        /// </summary>
        private bool _homingDirectionRotation;

        // Torque Limit
        private UInt32 _u32ContinuousTorque;
        /// <summary>
        /// Continuous torque in mNm and its upper bound. The bound comes only from the converter;
        /// the value is replaced by the motor rated torque on a real node.
        /// </summary>
        private UInt32 _u32ContinuousTorqueMaximum;
        /// <summary>
        /// Peak torque in mNm and its bound. On a real node the value is read back from 0x2702/0x01
        /// and converted to mNm.
        /// </summary>
        private double _dPeakTorque;
        private double _dPeakTorqueMaximum;
        /// <summary>
        /// Peak time written to 0x2702/0x02 without conversion, defaulting to 2000.
        /// </summary>
        private UInt16 _u16PeakTime;

        // Position Settings
        private double _dVelocityWindow;
        /// <summary>
        /// Despite their names, these four fields back the PositionWindow and PositionThreshold
        /// properties, stored at objects 0x6067, 0x6068, 0x6065 and 0x6066.
        /// </summary>
        private UInt16 _u16VelocityWindowTime;
        private double _dVelocityThreshold;
        private UInt16 _u16VelocityThresholdTime;

        // Supply and Product Monitoring
        private double _dMaxCurrent;
        /// <summary>
        /// Limits stored in thousandths of the displayed unit. The properties divide by 1000 on
        /// read and multiply on write, so the default 8000 shows as 8 and -40000 as -40.
        /// LoadProgram writes the stored value.
        /// </summary>
        private double _dMinimumSWVoltage;
        private double _dMaximumSWVoltage;
        private double _dMinimumSWTemperature;
        private double _dMaximumSWTemperature;
        /// <summary>
        /// Unlike the fields above, this is read and written by the SWVoltage property without
        /// scaling, and LoadProgram multiplies it by 1000 when writing.
        /// </summary>
        private double _dSWVoltage;

        // Adjustment
        private UInt32 _u32ProportionalGain;
        /// <summary>
        /// Controller gains written raw to 0x2500 subindices 0x01 to 0x03. On a virtual node they
        /// come from the converter, otherwise from the drive.
        /// </summary>
        private UInt32 _u32IntegralGain;
        private UInt32 _u32DerivativeGain;

        /// <summary>
        /// Cached results of the Input5MaxValue getter, which recomputes and overwrites it on every
        /// read.
        /// </summary>
        private double _input5MaxValue;
        private double _input5MinValue;

        private double _input6MaxValue;
        /// <summary>
        /// Cached Input6 limits. The max is recomputed on each read of Input6MaxValue; the min
        /// stays 0 unless set.
        /// </summary>
        private double _input6MinValue;

        /// <summary>
        /// Resolution choices offered to the view. The constructor fills it with powers of two from
        /// 2 to 64.
        /// </summary>
        private ObservableCollection<string> _resolutionCoefficientCombo;

        /// SMI22 shunt configuration settings.
        private bool _bIsShuntDisabled;
        /// <summary>
        /// Complementary shunt flags. Every assignment in this class sets one true and the other
        /// false, and LoadProgram writes only the enabled one.
        /// </summary>
        private bool _bIsShuntEnabled;
        /// <summary>
        /// Shunt threshold and hysteresis, written to 0x2103/0x04 and 0x03 only when _bIsSmi22 is
        /// set. On a virtual node without that flag they stay 0.
        /// </summary>
        private int _shuntBallastThreshold;
        private int _shuntHysteresis;
        /// <summary>
        /// True only when ProductCodeValue equals the constant tested in the constructor. It gates
        /// the shunt reads and writes.
        /// </summary>
        private bool _bIsSmi22;

        /// <summary>
        /// Motion limits object taken from ConfigHelper. MinimumTorque and MaximumTorque edit it in
        /// drive units and write the MotionLimits category immediately.
        /// </summary>
        private SettingsMotionLimits _motionLimits;

        // Settings motor
        SettingsMotor _motor;

        #endregion
        #region "Constructor"
        /// <summary>
        /// Constructor of class P202ViewModel
        /// </summary>
        /// <param name="motionController"></param>
        public P202ViewModel(MotionController motionController)
            : base(motionController)
        {
            // Created first because the lines below set its type flags before any other state.
            _outputsViewModel = new OutputsViewModel(motionController);

            // getObjectByIndex returns the local object description, and readMCObjectFromNetwork
            // fetches its current value. This must come before every converter lookup, since they
            // key on the product code.
            var dataProductCode = _motionController.getObjectByIndex("0x1018", "0x02");

            dataProductCode = _motionController.readMCObjectFromNetwork(dataProductCode);
            ProductCodeValue = DataConverter.getNumericValueU32(dataProductCode.Value);

            // Shared converter that maps a product code and a parameter id to default text. Each
            // lookup below goes through double.Parse or UInt32.Parse, so non-numeric text throws
            // out of the constructor.
            ParametersConverter converter = ParametersConverter.Instance;

            if (ProductCodeValue == 0x383F) // SMI 22
            {
                _bIsSmi22 = true;
            }
            else
            {
                _bIsSmi22 = false;
            }

            // All five output types are selectable, with type 5 checked to match the initial
            // image.
            _outputsViewModel.IsType5Enabled = true;
            _outputsViewModel.IsType6Enabled = true;
            _outputsViewModel.IsType7Enabled = true;
            _outputsViewModel.IsType8Enabled = true;
            _outputsViewModel.IsType9Enabled = true;
            _outputsViewModel.IsType5Checked = true;
            _outputImageSource = OUTPUT_5_IMAGE_SOURCE;
            _projName = "P202";
            // Application members initializer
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
            // With this stroke, coefficient 16 and direction false, the limits computed at the end
            // are 40960 × 15/16 × -1 = -38400 for Input5 and 40960/16 × -1 = -2560 for Input6.
            _totalApplicationStroke = 40960;
            // Particular configuration
            _isHoming1Checked = true;
            _isHoming2Checked = false;
            _isHoming3Checked = false;
            _isHoming4Checked = false;
            _isHoming5Checked = false;
            _isHoming6Checked = false;
            _homingOffset1 = 0;
            _homingOffset2 = 0;
            _homingSpeed = 100;
            _approachSpeed = 50;

            // The maximum is looked up under a "P200_" id while the torque limit ids below use
            // "P202_". Both use the same product code key.
            _homingTorqueMaximum = double.Parse(converter.getParametersById(ProductCodeValue.ToString(), "P200_HomingTorqueMaximum"));
            _homingTorque = 100;
            _homingMaxTime = 300;
            _homingDirectionRotation = false;

            // Torque limit
            _u32ContinuousTorqueMaximum = UInt32.Parse(converter.getParametersById(ProductCodeValue.ToString(), "P202_ContinuousTorqueMaximum"));
            _u32ContinuousTorque = UInt32.Parse(converter.getParametersById(ProductCodeValue.ToString(), "P202_ContinuousTorque"));

            _dPeakTorqueMaximum = double.Parse(converter.getParametersById(ProductCodeValue.ToString(), "P202_PeakTorqueMaximum"));
            _dPeakTorque = double.Parse(converter.getParametersById(ProductCodeValue.ToString(), "P202_PeakTorque"));

            // Defaults for peak time and position settings; the real-node branch reads all of them
            // back from the drive.
            _u16PeakTime = 2000;

            // Position Settings
            _dVelocityWindow = 50;
            _u16VelocityWindowTime = 10;
            _dVelocityThreshold = 50;
            _u16VelocityThresholdTime = 100;

            // Supply and Product Monitoring
            _dMaxCurrent = double.Parse(converter.getParametersById(ProductCodeValue.ToString(), "MaximumSystemCurrent"));
            _dMinimumSWVoltage = 8000;
            _dMaximumSWVoltage = double.Parse(converter.getParametersById(ProductCodeValue.ToString(), "MaximumOverVoltageWarningLevel"));
            _dSWVoltage = double.Parse(converter.getParametersById(ProductCodeValue.ToString(), "OverVoltageWarningLevel"));
            _dMinimumSWTemperature = -40000;
            _dMaximumSWTemperature = 110000;
            // Shunt determination.
            _bIsShuntDisabled = true;
            _bIsShuntEnabled = false;

            //Supply motor setting
            _motor = _motionController.ConfigHelper.MotorSettings;
            // A virtual node takes gains and shunt defaults from the converter. Otherwise every
            // setting below is read from the drive, overwriting the defaults set above.
            if (_motionController.OnlineInfo.IsVirtualNode)
            {
                // Adjustment.
                _u32ProportionalGain = UInt32.Parse(converter.getParametersById(ProductCodeValue.ToString(), "P200_ProportionalGain"));

                // Adjustment.
                _u32IntegralGain = UInt32.Parse(converter.getParametersById(ProductCodeValue.ToString(), "P200_IntegralGain"));

                // Adjustment.
                _u32DerivativeGain = UInt32.Parse(converter.getParametersById(ProductCodeValue.ToString(), "P200_DerativeGain"));

                // Default shunt configuration for SMI22
                if (_bIsSmi22)
                {
                    // Fixed shunt defaults for a virtual node: disabled, threshold 78000,
                    // hysteresis 5.
                    _bIsShuntDisabled = true;
                    _bIsShuntEnabled = false;
                    _shuntBallastThreshold = 78000;
                    _shuntHysteresis = 5;
                }
            }
            else
            {
                //ContinuousTorque
                _u32ContinuousTorque = _motor.MotorRatedTorque;

                // Each read uses the same two steps: look up the object by index and subindex,
                // then refresh it from the network before decoding its value.
                var dataPeakTorque = _motionController.getObjectByIndex("0x2702", "0x01");
                dataPeakTorque = _motionController.readMCObjectFromNetwork(dataPeakTorque);
                // The raw 16-bit value is converted to mNm, rounded to a whole number as text, and
                // parsed back. A conversion result of 1234.6 becomes "1235" and then 1235.0.
                _dPeakTorque = double.Parse(GetmNmCurrentFrom_Native(DataConverter.getNumericValueU16(dataPeakTorque.Value)));

                var dataPeakTime = _motionController.getObjectByIndex("0x2702", "0x02");
                dataPeakTime = _motionController.readMCObjectFromNetwork(dataPeakTime);
                _u16PeakTime = DataConverter.getNumericValueU16(dataPeakTime.Value);

                var dataVelocityWindow = _motionController.getObjectByIndex("0x6067", "0x00");
                dataVelocityWindow = _motionController.readMCObjectFromNetwork(dataVelocityWindow);
                // A 32-bit unsigned value is stored in the double field that backs PositionWindow.
                _dVelocityWindow = DataConverter.getNumericValueU32(dataVelocityWindow.Value);

                var dataVelocityWindowTime = _motionController.getObjectByIndex("0x6068", "0x00");
                dataVelocityWindowTime = _motionController.readMCObjectFromNetwork(dataVelocityWindowTime);
                _u16VelocityWindowTime = DataConverter.getNumericValueU16(dataVelocityWindowTime.Value);

                var dataVelocityThreshold = _motionController.getObjectByIndex("0x6065", "0x00");
                dataVelocityThreshold = _motionController.readMCObjectFromNetwork(dataVelocityThreshold);
                _dVelocityThreshold = DataConverter.getNumericValueU32(dataVelocityThreshold.Value);

                var dataVelocityThresholdTime = _motionController.getObjectByIndex("0x6066", "0x00");
                dataVelocityThresholdTime = _motionController.readMCObjectFromNetwork(dataVelocityThresholdTime);
                _u16VelocityThresholdTime = DataConverter.getNumericValueU16(dataVelocityThresholdTime.Value);

                var dataMaxCurrent = _motionController.getObjectByIndex("0x6073", "0x00");
                dataMaxCurrent = _motionController.readMCObjectFromNetwork(dataMaxCurrent);
                // The raw 16-bit value goes through currentRatedToValue and is rounded to whole
                // mA, matching the mA unit that LoadProgram converts back with
                // GetNativeCurrentFrom_mA.
                _dMaxCurrent = double.Parse(GetmACurrentFrom_native(DataConverter.getNumericValueU16(dataMaxCurrent.Value)));

                var dataMinimumSWVoltage = _motionController.getObjectByIndex("0x2101", "0x03");
                dataMinimumSWVoltage = _motionController.readMCObjectFromNetwork(dataMinimumSWVoltage);
                // Kept in the drive's thousandths, which is the scale MinimumSWVoltage divides by
                // 1000 for display.
                _dMinimumSWVoltage = DataConverter.getNumericValueU32(dataMinimumSWVoltage.Value);

                var dataSWVoltage = _motionController.getObjectByIndex("0x2101", "0x02");
                dataSWVoltage = _motionController.readMCObjectFromNetwork(dataSWVoltage);
                // The raw reading is divided by 1000.0 as a double, so the fraction is kept:
                // 48500 becomes 48.5. SWVoltage is held at this scale and multiplied by 1000
                // again in LoadProgram.
                SWVoltage = DataConverter.getNumericValueU32(dataSWVoltage.Value) / 1000.0;

                var dataMinimumSWTemperature = _motionController.getObjectByIndex("0x20C2", "0x03");
                dataMinimumSWTemperature = _motionController.readMCObjectFromNetwork(dataMinimumSWTemperature);
                // Temperatures are decoded as signed 32-bit values so limits below zero survive.
                // They stay in thousandths like the defaults.
                _dMinimumSWTemperature = DataConverter.getNumericValue32(dataMinimumSWTemperature.Value);

                var dataMaximumSWTemperature = _motionController.getObjectByIndex("0x20C2", "0x02");
                dataMaximumSWTemperature = _motionController.readMCObjectFromNetwork(dataMaximumSWTemperature);
                _dMaximumSWTemperature = DataConverter.getNumericValue32(dataMaximumSWTemperature.Value);

                // Adjustment.
                var dataProportionalGain = _motionController.getObjectByIndex("0x2500", "0x01");
                dataProportionalGain = _motionController.readMCObjectFromNetwork(dataProportionalGain);
                // Gains are kept in drive units with no conversion, the same form LoadProgram
                // writes back.
                _u32ProportionalGain = DataConverter.getNumericValueU32(dataProportionalGain.Value);

                // Adjustment.
                var dataIntegralGain = _motionController.getObjectByIndex("0x2500", "0x02");
                dataIntegralGain = _motionController.readMCObjectFromNetwork(dataIntegralGain);
                _u32IntegralGain = DataConverter.getNumericValueU32(dataIntegralGain.Value);

                // Adjustment.
                var dataDerivativeGain = _motionController.getObjectByIndex("0x2500", "0x03");
                dataDerivativeGain = _motionController.readMCObjectFromNetwork(dataDerivativeGain);
                _u32DerivativeGain = DataConverter.getNumericValueU32(dataDerivativeGain.Value);

                // Shunt registers are read only when _bIsSmi22 is set. Otherwise the disabled
                // default above and zero threshold and hysteresis remain.
                if (_bIsSmi22)
                {
                    // Shunt determination.
                    var dataShuntEnableDisable = _motionController.getObjectByIndex("0x2103", "0x01");
                    dataShuntEnableDisable = _motionController.readMCObjectFromNetwork(dataShuntEnableDisable);
                    // Only a byte value of 1 counts as enabled; 0 or any other value leaves the
                    // pair in the disabled state.
                    if (DataConverter.getNumericValueU8(dataShuntEnableDisable.Value) == 1)
                    {
                        _bIsShuntDisabled = false;
                        _bIsShuntEnabled = true;
                    }
                    else
                    {
                        _bIsShuntDisabled = true;
                        _bIsShuntEnabled = false;
                    }

                    var dataShuntBallastThreshold = _motionController.getObjectByIndex("0x2103", "0x04");
                    dataShuntBallastThreshold = _motionController.readMCObjectFromNetwork(dataShuntBallastThreshold);
                    // The threshold is decoded as a signed 32-bit value, and the hysteresis below
                    // as an unsigned byte.
                    _shuntBallastThreshold = DataConverter.getNumericValue32(dataShuntBallastThreshold.Value);

                    var dataShuntHysteresis = _motionController.getObjectByIndex("0x2103", "0x03");
                    dataShuntHysteresis = _motionController.readMCObjectFromNetwork(dataShuntHysteresis);
                    _shuntHysteresis = DataConverter.getNumericValueU8(dataShuntHysteresis.Value);
                }
            }
            // The combo texts must parse both as double in the Input limit getters and as int in
            // LoadProgram, and must match a selection loaded from XML.
            _resolutionCoefficientCombo = new ObservableCollection<string>();
            _resolutionCoefficientCombo.Add("2");
            _resolutionCoefficientCombo.Add("4");
            _resolutionCoefficientCombo.Add("8");
            _resolutionCoefficientCombo.Add("16");
            _resolutionCoefficientCombo.Add("32");
            _resolutionCoefficientCombo.Add("64");
            // The default 16 gives a coefficient of 4 when LoadProgram writes log2 of it.
            _selectedResolutionCoefficient = "16";
            double resolutionValue = Convert.ToDouble(_selectedResolutionCoefficient);
            // These initial values match what the property getters compute. The getters recompute
            // on every read, so later edits of stroke, coefficient or direction apply without
            // touching these fields.
            _input5MaxValue = (_totalApplicationStroke * ((resolutionValue - 1) / resolutionValue) * (HomingDirectionRotation == true ? 1 : -1));
            _input5MinValue = 0;
            _input6MaxValue = (_totalApplicationStroke * (1 / resolutionValue) * (HomingDirectionRotation == true ? 1 : -1));
            _input6MinValue = 0;

            // Captured last; MinimumTorque and MaximumTorque read and modify this same object.
            _motionLimits = _motionController.ConfigHelper.MotionLimitsSettings;
        }
        #endregion
        #region "Properties"

        /// <summary>
        /// Property used in view to represent outputs view model.
        /// </summary>
        public OutputsViewModel OutputsViewModel
        {
            get { return _outputsViewModel; }
            // Replacing the outputs view model changes where LoadProgram and the XML methods read
            // the output type choice.
            set { _outputsViewModel = value; OnPropertyChanged(() => OutputsViewModel); }
        }

        /// <summary>
        /// Property for OutputImageSourcce
        /// </summary>
        public string OutputImageSource
        {
            get { return _outputImageSource; }
            set { _outputImageSource = value; OnPropertyChanged(() => OutputImageSource); }
        }

        public string ProjectName
        {
            // Backed by _projName, which the constructor sets to "P202" and
            // LoadApplicationSettings can replace.
            get { return _projName; }
            set
            {
                _projName = value;
                OnPropertyChanged(() => ProjectName);
            }
        }

        public bool IsIN1HighActive
        {
            // Each IN property only stores its flag and raises a change notification.
            get { return _isIN1HighActive; }
            set { _isIN1HighActive = value; OnPropertyChanged(() => IsIN1HighActive); }
        }

        public bool IsIN2HighActive
        {
            get { return _isIN2HighActive; }
            set { _isIN2HighActive = value; OnPropertyChanged(() => IsIN2HighActive); }
        }

        public bool IsIN3HighActive
        {
            get { return _isIN3HighActive; }
            set { _isIN3HighActive = value; OnPropertyChanged(() => IsIN3HighActive); }
        }

        public bool IsIN4HighActive
        {
            get { return _isIN4HighActive; }
            set { _isIN4HighActive = value; OnPropertyChanged(() => IsIN4HighActive); }
        }

        public bool IsIN5HighActive
        {
            get { return _isIN5HighActive; }
            set { _isIN5HighActive = value; OnPropertyChanged(() => IsIN5HighActive); }
        }

        public bool IsIN6HighActive
        {
            get { return _isIN6HighActive; }
            set { _isIN6HighActive = value; OnPropertyChanged(() => IsIN6HighActive); }
        }

        /// <summary>
        /// Registered in SDO 2C00 20
        /// </summary>
        public double Profile1Speed
        {
            // Value in rpm as shown; converting to drive units happens only in LoadProgram.
            get { return _Profile1Speed; }
            set { _Profile1Speed = value; OnPropertyChanged(() => Profile1Speed); }
        }

        /// <summary>
        /// Registered in SDO 2C00 24
        /// </summary>
        public double Profile2Speed
        {
            get { return _Profile2Speed; }
            set { _Profile2Speed = value; OnPropertyChanged(() => Profile2Speed); }
        }

        /// <summary>
        /// Registered in SDO 2C00 21
        /// </summary>
        public double Profile1Acceleration
        {
            // Value in rpm/s; LoadProgram converts it with GetNativeAccelerationFrom_rpm_s.
            get { return _Profile1Acceleration; }
            set { _Profile1Acceleration = value; OnPropertyChanged(() => Profile1Acceleration); }
        }

        /// <summary>
        /// Registered in SDO 2C00 25
        /// </summary>
        public double Profile2Acceleration
        {
            get { return _Profile2Acceleration; }
            set { _Profile2Acceleration = value; OnPropertyChanged(() => Profile2Acceleration); }
        }

        /// <summary>
        /// Registered in SDO 2C00 22
        /// </summary>
        public double Profile1Deceleration
        {
            // Same units and conversion path as the acceleration properties.
            get { return _Profile1Deceleration; }
            set { _Profile1Deceleration = value; OnPropertyChanged(() => Profile1Deceleration); }
        }

        /// <summary>
        /// Registered in SDO 2C00 26
        /// </summary>
        public double Profile2Deceleration
        {
            get { return _Profile2Deceleration; }
            set { _Profile2Deceleration = value; OnPropertyChanged(() => Profile2Deceleration); }
        }

        /// <summary>
        /// Registered in SDO 2C00 28
        /// </summary>
        public double TotalApplicationStroke
        {
            get { return _totalApplicationStroke; }
            set
            {
                // Input5MaxValue and Input6MaxValue are notified too, because their getters derive
                // from this stroke.
                _totalApplicationStroke = value;

                OnPropertyChanged(() => TotalApplicationStroke);
                OnPropertyChanged(() => Input5MaxValue);
                OnPropertyChanged(() => Input6MaxValue);
            }
        }

        /// <summary>
        /// Registered in SDO 2C00 1E
        /// </summary>
        public string SelectedResolutionCoefficient
        {
            get { return _selectedResolutionCoefficient; }
            set
            {
                _selectedResolutionCoefficient = value;

                // The Input notifications let bound limits recompute with the new coefficient.
                OnPropertyChanged(() => SelectedResolutionCoefficient);
                OnPropertyChanged(() => Input5MaxValue);
                OnPropertyChanged(() => Input6MaxValue);
            }
        }

        /// <summary>
        /// Registered in SDO 2C00 0A
        /// </summary>
        public bool IsHoming1Checked
        {
            get { return _isHoming1Checked; }
            // Setting one homing flag does not clear the others; LoadProgram resolves overlaps by
            // taking the lowest-numbered true flag.
            set { _isHoming1Checked = value; OnPropertyChanged(() => IsHoming1Checked); }
        }

        /// <summary>
        /// Registered in SDO 2C00 0A
        /// </summary>
        public bool IsHoming2Checked
        {
            get { return _isHoming2Checked; }
            set { _isHoming2Checked = value; OnPropertyChanged(() => IsHoming2Checked); }
        }

        /// <summary>
        /// Registered in SDO 2C00 0A
        /// </summary>
        public bool IsHoming3Checked
        {
            get { return _isHoming3Checked; }
            set { _isHoming3Checked = value; OnPropertyChanged(() => IsHoming3Checked); }
        }

        /// <summary>
        /// Registered in SDO 2C00 0A
        /// </summary>
        public bool IsHoming4Checked
        {
            get { return _isHoming4Checked; }
            set { _isHoming4Checked = value; OnPropertyChanged(() => IsHoming4Checked); }
        }

        /// <summary>
        /// Registered in SDO 2C00 0A
        /// </summary>
        public bool IsHoming5Checked
        {
            get { return _isHoming5Checked; }
            set { _isHoming5Checked = value; OnPropertyChanged(() => IsHoming5Checked); }
        }

        /// <summary>
        /// Registered in SDO 2C00 0A
        /// </summary>
        public bool IsHoming6Checked
        {
            get { return _isHoming6Checked; }
            set { _isHoming6Checked = value; OnPropertyChanged(() => IsHoming6Checked); }
        }

        /// <summary>
        /// Registered in SDO 2A02 01
        /// </summary>
        public bool HomingSwitchStatus
        {
            get { return _homingSwitchStatus; }
            // Only stored here; GetPolarityDriverValue reads the backing field during LoadProgram.
            set { _homingSwitchStatus = value; OnPropertyChanged(() => HomingSwitchStatus); }
        }

        /// <summary>
        /// Registered in SDO 2C00 0B
        /// </summary>
        public Int32 HomingOffset1
        {
            get { return _homingOffset1; }
            set { _homingOffset1 = value; OnPropertyChanged(() => HomingOffset1); }
        }

        /// <summary>
        /// Registered in SDO 2C00 0C
        /// </summary>
        public Int32 HomingOffset2
        {
            get { return _homingOffset2; }
            set { _homingOffset2 = value; OnPropertyChanged(() => HomingOffset2); }
        }

        /// <summary>
        /// Registered in SDO 2C00 0D
        /// </summary>
        public double HomingSpeed
        {
            get { return _homingSpeed; }
            set { _homingSpeed = value; OnPropertyChanged(() => HomingSpeed); }
        }

        /// <summary>
        /// Registered in SDO 2C00 10
        /// </summary>
        public double ApproachSpeed
        {
            get { return _approachSpeed; }
            set { _approachSpeed = value; OnPropertyChanged(() => ApproachSpeed); }
        }

        /// <summary>
        /// Registered in SDO 2C00 0E, max value
        /// </summary>
        public double HomingTorqueMaximum
        {
            // Taken from the converter and not part of the saved XML, so a loaded project keeps
            // the value of the current product code.
            get { return _homingTorqueMaximum; }
            set { _homingTorqueMaximum = value; OnPropertyChanged(() => HomingTorqueMaximum); }
        }

        /// <summary>
        /// Registered in SDO 2C00 0E
        /// </summary>
        public double HomingTorque
        {
            get { return _homingTorque; }
            set { _homingTorque = value; OnPropertyChanged(() => HomingTorque); }
        }

        /// <summary>
        /// Registered in SDO 2C00 0F
        /// </summary>
        public double HomingMaxTime
        {
            get { return _homingMaxTime; }
            // Displayed value; LoadProgram multiplies it by 1000, except for homing method 1.
            set { _homingMaxTime = value; OnPropertyChanged(() => HomingMaxTime); }
        }

        /// <summary>
        /// Registered in SDO 2C00 0A
        /// </summary>
        public bool HomingDirectionRotation
        {
            get { return _homingDirectionRotation; }
            set
            {
                // The direction changes the sign of both Input limits, hence the two extra
                // notifications.
                _homingDirectionRotation = value;

                OnPropertyChanged(() => HomingDirectionRotation);
                OnPropertyChanged(() => Input5MaxValue);
                OnPropertyChanged(() => Input6MaxValue);
            }
        }

        public UInt32 ContinuousTorqueMaximum
        {
            // Comes only from the converter and is not saved to XML.
            get { return _u32ContinuousTorqueMaximum; }
            set { _u32ContinuousTorqueMaximum = value; OnPropertyChanged(() => ContinuousTorqueMaximum); }
        }

        /// <summary>
        /// ContinuousTorque, starting from the motor rated torque.
        /// Written in SDO 2702 03
        /// </summary>
        public UInt32 ContinuousTorque
        {
            get 
            { 
                // Held in mNm; LoadProgram converts it to drive units with
                // GetNativeCurrentFrom_mNm.
                return _u32ContinuousTorque; 
            }
            set { _u32ContinuousTorque = value; OnPropertyChanged(() => ContinuousTorque); }
        }

        /// <summary>
        /// Registered in SDO 2702 01
        /// </summary>
        public double PeakTorque
        {
            get { return _dPeakTorque; }
            set { _dPeakTorque = value; OnPropertyChanged(() => PeakTorque); }
        }

        public double PeakTorqueMaximum
        {
            // Comes only from the converter and is not saved to XML.
            get { return _dPeakTorqueMaximum; }
            set { _dPeakTorqueMaximum = value; OnPropertyChanged(() => PeakTorqueMaximum); }
        }

        /// <summary>
        /// Registered in SDO 2702 02
        /// </summary>
        public UInt16 PeakTime
        {
            get { return _u16PeakTime; }
            set { _u16PeakTime = value; OnPropertyChanged(() => PeakTime); }
        }

        /// <summary>
        /// Registered in SDO 6067
        /// </summary>
        public double PositionWindow
        {
            // Reads and writes the field named _dVelocityWindow, stored unconverted at 0x6067.
            get { return _dVelocityWindow; }
            set { _dVelocityWindow = value; OnPropertyChanged(() => PositionWindow); }
        }

        /// <summary>
        /// Registered in SDO 6068
        /// </summary>
        public UInt16 PositionWindowTime
        {
            get { return _u16VelocityWindowTime; }
            set { _u16VelocityWindowTime = value; OnPropertyChanged(() => PositionWindowTime); }
        }

        /// <summary>
        /// Registered in SDO 6065
        /// </summary>
        public double PositionThreshold
        {
            // Reads and writes the field named _dVelocityThreshold, stored unconverted at 0x6065.
            get { return _dVelocityThreshold; }
            set { _dVelocityThreshold = value; OnPropertyChanged(() => PositionThreshold); }
        }

        /// <summary>
        /// Registered in SDO 6066
        /// </summary>
        public UInt16 PositionThresholdTime
        {
            get { return _u16VelocityThresholdTime; }
            set { _u16VelocityThresholdTime = value; OnPropertyChanged(() => PositionThresholdTime); }
        }

        /// <summary>
        /// Registered in SDO 6073
        /// </summary>
        public double MaxCurrent
        {
            // Held in mA; LoadProgram converts it to native units with GetNativeCurrentFrom_mA.
            get { return _dMaxCurrent; }
            set { _dMaxCurrent = value; OnPropertyChanged(() => MaxCurrent); }
        }
        
        public double MaximumHWPeakCurrent
        {
            get 
            {
                // Read from the synchronous configuration helper on every access. 25000 is
                // returned only when no controller is attached.
                if (_motionController != null)
                {
                    return _motionController.ConfigHelperSync.SystemProtectionSettings.MaximumHWPeakCurrent;
                }
                return 25000;
            }
        }

        public double MinimumHWVoltage
        {
            get 
            {
                if (_motionController != null)
                {
                    // The drive value is in thousandths, so it is divided by 1000. The fallback 8
                    // matches the 8000 default of _dMinimumSWVoltage after the same scaling.
                    return _motionController.ConfigHelperSync.SystemProtectionSettings.MinimumHWVoltage / 1000.0;
                }
                return 8;
            }
        }
        
        /// <summary>
        /// Registered in SDO 2101 03
        /// </summary>
        public double MinimumSWVoltage
        {
            // Displayed in whole units and stored in thousandths: setting 12.5 stores 12500, and
            // LoadProgram writes Convert.ToInt32 of the stored value.
            get { return _dMinimumSWVoltage / 1000.0; }
            set { _dMinimumSWVoltage = value * 1000; OnPropertyChanged(() => MinimumSWVoltage); }
        }

        public double MaximumSWVoltage
        {
            get { return _dMaximumSWVoltage / 1000.0; }
            // Same thousandths scaling as MinimumSWVoltage. It is saved to and loaded from XML in
            // displayed units.
            set { _dMaximumSWVoltage = value * 1000; OnPropertyChanged(() => MaximumSWVoltage); }
        }

        /// <summary>
        /// Registered in SDO 2101 02
        /// </summary>
        public double SWVoltage
        {
            get { return _dSWVoltage; }
            set
            {
                // Raises its notification by string name, so the text must stay equal to the
                // property name.
                _dSWVoltage = value;
                OnPropertyChanged("SWVoltage");
            }
        }
        
        public double MinimumHWTemperature
        {
            get
            {
                if (_motionController != null)
                {
                    // Divides the drive's thousandths by 1000; -40 is the fallback when no
                    // controller is attached.
                    return _motionController.ConfigHelperSync.SystemProtectionSettings.MinimumHWTemperature / 1000.0; 
                }
                return -40;

            }
        }

        /// <summary>
        /// Registered in SDO 20C2 03
        /// </summary>
        public double MinimumSWTemperature
        {
            // Displayed value is the stored value / 1000; LoadProgram writes the stored
            // thousandths to 0x20C2/0x03.
            get { return _dMinimumSWTemperature / 1000.0; }
            set { _dMinimumSWTemperature = value *1000; OnPropertyChanged(() => MinimumSWTemperature); }
        }

        /// <summary>
        /// Registered in SDO 20C2 02
        /// </summary>
        public double MaximumSWTemperature
        {
            // Same scaling as MinimumSWTemperature; written to 0x20C2/0x02.
            get { return _dMaximumSWTemperature / 1000.0; }
            set { _dMaximumSWTemperature = value * 1000; OnPropertyChanged(() => MaximumSWTemperature); }
        }

        /// <summary>
        /// Registered in SDO 2500 01
        /// </summary>
        public UInt32 ProportionalGain
        {
            // Gains pass through unconverted between view, XML and drive.
            get { return _u32ProportionalGain; }
            set { _u32ProportionalGain = value; OnPropertyChanged(() => ProportionalGain); }
        }

        /// <summary>
        /// Registered in SDO 2500 02
        /// </summary>
        public UInt32 IntegralGain
        {
            get { return _u32IntegralGain; }
            set { _u32IntegralGain = value; OnPropertyChanged(() => IntegralGain); }
        }

        /// <summary>
        /// Registered in SDO 2500 03
        /// </summary>
        public UInt32 DerivativeGain
        {
            get { return _u32DerivativeGain; }
            set { _u32DerivativeGain = value; OnPropertyChanged(() => DerivativeGain); }
        }

        public double Input5MaxValue
        {
            get 
            {
                // Recomputed on every read from stroke, coefficient and direction, so a value
                // given to the setter lasts only until the next read.
                double resolutionValue = Convert.ToDouble(_selectedResolutionCoefficient);

                // The result is stored and then cast to int, which truncates toward zero. With
                // stroke 1000, coefficient 64 and direction false, -984.375 becomes -984.
                _input5MaxValue = (_totalApplicationStroke * ((resolutionValue - 1) / resolutionValue) * (HomingDirectionRotation == true ? 1 : -1));

                return (int)_input5MaxValue;
            }
            set { _input5MaxValue = value; OnPropertyChanged(() => Input5MaxValue); }
        }

        public double Input5MinValue
        {
            // Input minima start at 0 and are changed only through their setters.
            get { return _input5MinValue; }
            set { _input5MinValue = value; OnPropertyChanged(() => Input5MinValue); }
        }

        public double Input6MaxValue
        {
            get 
            {
                // Input6 covers one coefficient step of the stroke, stroke / coefficient. For
                // example 40960 / 16 = 2560, negated when the direction flag is false.
                double resolutionValue = Convert.ToDouble(_selectedResolutionCoefficient);

                _input6MaxValue = (_totalApplicationStroke * (1 / resolutionValue) * (HomingDirectionRotation == true ? 1 : -1));

                return (int)_input6MaxValue;
            }
            set { _input6MaxValue = value; OnPropertyChanged(() => Input6MaxValue); }
        }

        public double Input6MinValue
        {
            get { return _input6MinValue; }
            set { _input6MinValue = value; OnPropertyChanged(() => Input6MinValue); }
        }

        public ObservableCollection<string> ResolutionCoefficientCombo
        {
            // Replacing the collection notifies the view. SelectedResolutionCoefficient is not
            // checked against the new items.
            get { return _resolutionCoefficientCombo; }
            set { _resolutionCoefficientCombo = value; OnPropertyChanged(() => ResolutionCoefficientCombo); }
        }

        public double PositionWindowMinValue
        {
            get
            {
                // Each limit getter queries ConfigHelperSync and the units converter on every
                // read, so a change in units or thresholds shows up without caching here.
                return _motionController.UnitsConverter
                        .GetPositionUserValue(_motionController.ConfigHelperSync.ThresholdsSettings.PositionWindowMinValue);
            }
        }

        public double PositionWindowMaxValue
        {
            get
            {
                return _motionController.UnitsConverter
                        .GetPositionUserValue(_motionController.ConfigHelperSync.ThresholdsSettings.PositionWindowMaxValue);
            }
        }

        public double PositionWindowTimeMinValue
        {
            get
            {
                // Time bounds go through GetPositionUserValue like the position bounds above.
                return _motionController.UnitsConverter
                        .GetPositionUserValue(_motionController.ConfigHelperSync.ThresholdsSettings.PositionWindowTimeMinValue);
            }
        }

        public double PositionWindowTimeMaxValue
        {
            get
            {
                return _motionController.UnitsConverter
                        .GetPositionUserValue(_motionController.ConfigHelperSync.ThresholdsSettings.PositionWindowTimeMaxValue);
            }
        }

        public double ErrorWindowMinValue
        {
            get
            {
                return _motionController.UnitsConverter
                        .GetPositionUserValue(_motionController.ConfigHelperSync.ThresholdsSettings.ErrorWindowMinValue);
            }
        }

        public double ErrorWindowMaxValue
        {
            get
            {
                return _motionController.UnitsConverter
                        .GetPositionUserValue(_motionController.ConfigHelperSync.ThresholdsSettings.ErrorWindowMaxValue);
            }
        }

        public UInt16 ErrorTimeoutMinValue
        {
            get
            {
                // Error timeout bounds are returned as stored, with no units conversion.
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
        /// Property to store shunt value of disabled.
        /// </summary>
        public bool IsShuntDisabled
        {
            set
            {
                // This setter does not update IsShuntEnabled. Callers keep the pair complementary,
                // as LoadApplicationSettings does.
                _bIsShuntDisabled = value;
                OnPropertyChanged("IsShuntDisabled");
            }
            get
            {
                return _bIsShuntDisabled;
            }
        }

        /// <summary>
        /// Property to store shunt value of enabled.
        /// </summary>
        public bool IsShuntEnabled
        {
            set
            {
                // LoadProgram writes "1" or "0" from this flag's backing field.
                // SaveApplicationSettings stores only this flag.
                _bIsShuntEnabled = value;
                OnPropertyChanged("IsShuntEnabled");
            }
            get
            {
                return _bIsShuntEnabled;
            }
        }

        /// <summary>
        /// Property to store shunt ballast threshold.
        /// </summary>
        public int ShuntBallastThreshold
        {
            set
            {
                // Assigned straight from the view; LoadProgram writes it to 0x2103/0x04 only when
                // IsSmi22 is true.
                _shuntBallastThreshold = value;
                OnPropertyChanged("ShuntBallastThreshold");
            }
            get
            {
                return _shuntBallastThreshold;
            }
        }

        /// <summary>
        /// Property to store shunt hysteresis.
        /// </summary>
        public int ShuntHysteresis
        {
            set
            {
                // Written to 0x2103/0x03 under the same IsSmi22 condition as the threshold.
                _shuntHysteresis = value;
                OnPropertyChanged("ShuntHysteresis");
            }
            get
            {
                return _shuntHysteresis;
            }
        }

        /// <summary>
        /// Property to store the SMI22 information.
        /// </summary>
        public bool IsSmi22
        {
            set
            {
                // LoadProgram reads this property to decide whether to write the three shunt
                // registers.
                _bIsSmi22 = value;
                OnPropertyChanged("IsSmi22");
            }
            get
            {
                return _bIsSmi22;
            }
        }

        /// <summary>
        /// Description: Gets or sets the torque limits parameter minin value.
        /// </summary>
        public double MinimumTorque
        {
            get
            {
                // _motionLimits holds the drive value; the getter converts it to user units on
                // each read.
                return _motionController.UnitsConverter.GetTorqueUserValue(_motionLimits.MinimumTorque);
            }

            set
            {
                // The user value is converted back to drive units, and the whole MotionLimits
                // category is written at once rather than waiting for LoadProgram.
                _motionLimits.MinimumTorque = _motionController.UnitsConverter.GetTorqueDriveValue(value);
                CategoryHelper.WriteParametersOfCategory(Category.MotionLimits,
                   _motionController, false, false, true,
                   CategoryHelper.GetMotionFriendlyCategoryInfo(Category.MotionLimits, _motionController));
            }
        }
        /// <summary>
        /// Description: Gets a minimum torque minimum value.
        /// </summary>
        public double MinimumTorqueMinValue
        {
            get
            {
                // Bounds are read from ConfigHelperSync each time, not from _motionLimits, and
                // converted to user units.
                return _motionController.UnitsConverter.GetTorqueUserValue(_motionController.ConfigHelperSync.MotionLimitsSettings.MinimumTorqueMinValue);
            }
        }

        /// <summary>
        /// Description: Gets a minimum torque maximum value.
        /// </summary>
        public double MinimumTorqueMaxValue
        {
            get
            {
                return _motionController.UnitsConverter.GetTorqueUserValue(_motionController.ConfigHelperSync.MotionLimitsSettings.MinimumTorqueMaxValue);
            }
        }

        /// <summary>
        /// Description: Gets a boolean value depending if the torque in user units 
        /// behalves as integers or decimal values.
        /// </summary>
        public bool IsIntegerTorque
        {
            get
            {
                // Lets the view choose integer or decimal formatting for torque values.
                return _motionController.UnitsConverter.IsIntegerTorque();
            }
        }

        /// <summary>
        /// Description: Gets the torque units.
        /// </summary>
        public string TorqueUnits
        {
            get
            {
                // Static helper call; the unit text depends on the controller's current settings.
                return UnitsConverter.GetTorqueUnits(_motionController);
            }
        }

        /// <summary>
        /// Description: Gets or sets the torque limits parameter maxin value.
        /// </summary>
        public double MaximumTorque
        {
            get
            {
                // Same conversion pattern as MinimumTorque, applied to the maximum.
                return _motionController.UnitsConverter.GetTorqueUserValue(_motionLimits.MaximumTorque);
            }

            set
            {
                // As with MinimumTorque, setting this writes the MotionLimits category
                // immediately.
                _motionLimits.MaximumTorque = _motionController.UnitsConverter
                                                                    .GetTorqueDriveValue(value);
                CategoryHelper.WriteParametersOfCategory(Category.MotionLimits,
                    _motionController, false, false, true,
                    CategoryHelper.GetMotionFriendlyCategoryInfo(Category.MotionLimits, _motionController));
            }
        }

        /// <summary>
        /// Description: Gets the max torque minimum value.
        /// </summary>
        public double MaximumTorqueMinValue
        {
            get
            {
                // Bounds for MaximumTorque, converted to user units on each read.
                return _motionController.UnitsConverter.GetTorqueUserValue(_motionController.ConfigHelperSync.MotionLimitsSettings.MaximumTorqueMinValue);
            }
        }

        /// <summary>
        /// Description: Gets the max torque maximum value.
        /// </summary>
        public double MaximumTorqueMaxValue
        {
            get
            {
                return _motionController.UnitsConverter.GetTorqueUserValue(_motionController.ConfigHelperSync.MotionLimitsSettings.MaximumTorqueMaxValue);
            }
        }


        #endregion

        #region "Methods"

        /// <summary>
        /// Method to compute Polarity from SwitchStatus Boolean var
        /// </summary>
        private string GetPolarityDriverValue()
        {
            // Starts with all 16 bits set. When the switch status is false, the bit worth 4
            // (binary "100") is cleared, so the result is "65531"; when true it stays "65535".
            UInt16 polarity = 65535;
            if (!this._homingSwitchStatus)
            {
                polarity &= (ushort)~System.Convert.ToUInt16("100", 2);
            }
            return polarity.ToString();
        }

        /// <summary>
        /// Method to compute a String value for Torque from a mNm value (driver units)
        /// </summary>
        private string GetNativeTorqueFrom_mNm(double torque_mNm)
        {
            // Converts an mNm value with the units converter's "mNm" conversion and returns text
            // ready for WriteRegister. Used for the homing and output torques.
            return this._motionController.UnitsConverter.torqueUserToNative(torque_mNm, "mNm").ToString();
        }

        /// <summary>
        /// Method to compute a String value for Current from a mNm value (driver units)
        /// </summary>
        private string GetNativeCurrentFrom_mNm(double torque_mNm)
        {
            // Same torque conversion as GetNativeTorqueFrom_mNm. LoadProgram uses it for the
            // continuous and peak torque registers at 0x2702.
            return this._motionController.UnitsConverter.torqueUserToNative(torque_mNm, "mNm").ToString();
        }

        /// <summary>
        /// Method to compute a Torque value in mNm from Current
        /// </summary>
        private string GetmNmCurrentFrom_Native(double current_native)
        {
            // Converts native to mNm and rounds with Math.Round's default midpoint rule, to even,
            // so 2.5 gives "2" and 3.5 gives "4".
            return Math.Round(this._motionController.UnitsConverter.torqueNativeToUser(current_native, "mNm"), 0).ToString();
        }

        /// <summary>
        /// Method to compute a String value in Count Active from a us value (driver units)
        /// </summary>
        private String GetActiveCountsFrom_us(double time_us)
        {
            // Uses the locally held SyncValue of 0x2A1F/0x01 rather than a fresh network read. For
            // 500 µs and a value of 20000: 500 × 10^-6 × 20000 = 10, giving "10".
            UInt32 polesdiv4 = DataConverter.getNumericValueU32(_motionController.getObjectByIndex("0x2A1F", "0x01").SyncValue);
            return Math.Round((time_us * Math.Pow(10, -6) * polesdiv4), 0).ToString();
        }

        /// <summary>
        /// Method to compute a String value in Active Count from a Hz value (driver units)
        /// </summary>
        private String GetActiveCountsFrom_Hz(double time_Hz)
        {
            // Divides the SyncValue of 0x2A0B/0x01 by the frequency: 1000000 / 2000 = 500. A
            // frequency of 0 gives a double infinity instead of throwing.
            return Math.Round((DataConverter.getNumericValueU32(_motionController.getObjectByIndex("0x2A0B", "0x01").SyncValue) / time_Hz), 0).ToString();
        }

        /// <summary>
        /// Method to compute a Speed String value from a rpm value (driver units)
        /// </summary>
        private string GetNativeVelocityFrom_rpm(double velocity_rpm)
        {
            // Converts rpm to native velocity and returns the text; unlike the current helpers it
            // does not round.
            return this._motionController.UnitsConverter.velocityUserToNative(velocity_rpm, "rpm").ToString();
        }

        /// <summary>
        /// Method to compute an Acceleration/Deceleration String value from a rpm/s value (driver units)
        /// </summary>
        private string GetNativeAccelerationFrom_rpm_s(double acceleration_rpm_s)
        {
            // Converts rpm/s to native units and returns the text, used for both accelerations and
            // decelerations.
            return this._motionController.UnitsConverter.accelerationUserToNative(acceleration_rpm_s, "rpm/s").ToString();
        }

        /// <summary>
        /// Method to compute a Current String value from a mA value (driver units)
        /// </summary>
        private string GetNativeCurrentFrom_mA(double current_mA)
        {
            // Converts mA to the rated-current scale and rounds to a whole number of native units.
            return Math.Round(this._motionController.UnitsConverter.currentValueToRated(current_mA), 0).ToString();
        }

        /// <summary>
        /// Method to compute a Current String value in mA from a Current Native value (driver units)
        /// </summary>
        private string GetmACurrentFrom_native(double current_native)
        {
            // Reverse of GetNativeCurrentFrom_mA, rounded to whole mA. The constructor uses it for
            // the maximum current read from 0x6073.
            return Math.Round(this._motionController.UnitsConverter.currentRatedToValue(current_native), 0).ToString();
        }

        /// <summary>
        /// Method to update a Register in the drive.
        /// </summary>
        private void WriteRegister(string index, string subindex, string value)
        {
            // The value is set as text on the local object, sent with a confirmed write, then
            // stored as the controller's network value. Any exception propagates to the caller.
            var dataOutput = _motionController.getObjectByIndex(index, subindex);
            dataOutput.Value = value;
            _motionController.writeMCObjectToNetworkConfirmed(dataOutput);
            this._motionController.setControllerNetworkValue(dataOutput);
        }
        
        public override string GetProgramTitle()
        {
            // Title text comes from the resource table entry P202.
            return Resources.ResourceTexts.P202;
        }

        public override void LoadProgram()
        {
            // Drive polling is paused for the whole load and turned back on after the try/catch,
            // including when an error was shown.
            Statusbar.Instance.CanPoolDriveInformation = false;

            // The base class load runs before any register write.
            base.LoadProgram();
            if (this._motionController != null)
            {
                try
                {
                    EStateMachineStatusManaged currentState =
                          _motionController.getCurrentState();
                    // Unless the drive is already in OperationEnabled or SwitchOn, it is moved to
                    // ReadyToSwitchOn before the parameters are written.
                    if (currentState != EStateMachineStatusManaged.OperationEnabled &&
                        currentState != EStateMachineStatusManaged.SwitchOn)
                    {
                        _motionController.setStateMachine(
                        EStateMachineStatusManaged.ReadyToSwitchOn);
                    }

                    // The unsigned continuous torque is widened to double for the mNm conversion.
                    this.WriteRegister("0x2702", "0x03", this.GetNativeCurrentFrom_mNm(_u32ContinuousTorque));
                    this.WriteRegister("0x2702", "0x01", this.GetNativeCurrentFrom_mNm(_dPeakTorque));
                    this.WriteRegister("0x2702", "0x02", this._u16PeakTime.ToString());
                    // Position window and threshold values go out as their default ToString text
                    // with no units conversion.
                    this.WriteRegister("0x6067", "0x00", this._dVelocityWindow.ToString());
                    this.WriteRegister("0x6068", "0x00", this._u16VelocityWindowTime.ToString());
                    this.WriteRegister("0x6065", "0x00", this._dVelocityThreshold.ToString());
                    this.WriteRegister("0x6066", "0x00", this._u16VelocityThresholdTime.ToString());
                    this.WriteRegister("0x6073", "0x00", this.GetNativeCurrentFrom_mA(_dMaxCurrent));
                    // Temperatures and minimum voltage are stored in thousandths; Convert.ToInt32
                    // rounds each to the nearest integer, ties to even.
                    this.WriteRegister("0x20C2", "0x02", Convert.ToInt32(this._dMaximumSWTemperature).ToString());
                    this.WriteRegister("0x20C2", "0x03", Convert.ToInt32(this._dMinimumSWTemperature).ToString());
                    this.WriteRegister("0x2101", "0x02", Convert.ToInt32(this.SWVoltage * 1000).ToString());
                    this.WriteRegister("0x2101", "0x03", Convert.ToInt32(this._dMinimumSWVoltage).ToString());
                    this.WriteRegister("0x2500", "0x01", _u32ProportionalGain.ToString());
                    this.WriteRegister("0x2500", "0x02", _u32IntegralGain.ToString());
                    this.WriteRegister("0x2500", "0x03", _u32DerivativeGain.ToString());

                    // Shunt registers are written only when IsSmi22 is true. The enable register
                    // gets "1" or "0".
                    if (IsSmi22)
                    {
                        WriteRegister("0x2103", "0x01", (_bIsShuntEnabled) ? "1" : "0");
                        WriteRegister("0x2103", "0x04", _shuntBallastThreshold.ToString());
                        WriteRegister("0x2103", "0x03", _shuntHysteresis.ToString());
                    }

                    // These category reads run after the limit and gain writes and before the
                    // output and homing writes.
                    CategoryHelper.ReadParametersFromCategory(Category.Motor, this._motionController);
                    CategoryHelper.ReadParametersFromCategory(Category.MotionLimits, this._motionController);
                    CategoryHelper.ReadParametersFromCategory(Category.Motion, this._motionController);
                    CategoryHelper.ReadParametersFromCategory(Category.MotionLimits, this._motionController);
                    CategoryHelper.ReadParametersFromCategory(Category.GenericMCObjects, this._motionController);
                    CategoryHelper.ReadParametersFromCategory(Category.MotionLimits, this._motionController);

                    // Only the first checked output type from 5 to 9 is written. Subindex 0x01
                    // gets the type number and 0x02 to 0x05 its parameters, with "0" where the
                    // type has none. If none is checked, nothing is written.
                    if (this._outputsViewModel.IsType5Checked)
                    {
                        this.WriteRegister("0x2C00", "0x01", "5");
                        this.WriteRegister("0x2C00", "0x02", "0");
                        this.WriteRegister("0x2C00", "0x03", "0");
                        this.WriteRegister("0x2C00", "0x04", "0");
                        this.WriteRegister("0x2C00", "0x05", "0");
                    }
                    else if (this._outputsViewModel.IsType6Checked)
                    {
                        this.WriteRegister("0x2C00", "0x01", "6");
                        this.WriteRegister("0x2C00", "0x02", "0");
                        this.WriteRegister("0x2C00", "0x03", "0");
                        this.WriteRegister("0x2C00", "0x04", "0");
                        this.WriteRegister("0x2C00", "0x05", "0");
                    }
                    else if (this._outputsViewModel.IsType7Checked)
                    {
                        this.WriteRegister("0x2C00", "0x01", "7");
                        this.WriteRegister("0x2C00", "0x02", "0");
                        this.WriteRegister("0x2C00", "0x03", "0");
                        // For types 7 and 8, the PWM frequency becomes counts via
                        // GetActiveCountsFrom_Hz in subindex 0x04, and the torque in mNm goes to
                        // 0x05.
                        this.WriteRegister("0x2C00", "0x04", GetActiveCountsFrom_Hz(this._outputsViewModel.T7O2PWMFreq));
                        this.WriteRegister("0x2C00", "0x05", this.GetNativeTorqueFrom_mNm(this._outputsViewModel.T7O2S2Torque));
                    }
                    else if (this._outputsViewModel.IsType8Checked)
                    {
                        this.WriteRegister("0x2C00", "0x01", "8");
                        this.WriteRegister("0x2C00", "0x02", "0");
                        this.WriteRegister("0x2C00", "0x03", "0");
                        this.WriteRegister("0x2C00", "0x04", GetActiveCountsFrom_Hz(this._outputsViewModel.T8O2PWMFreq));
                        this.WriteRegister("0x2C00", "0x05", this.GetNativeTorqueFrom_mNm(this._outputsViewModel.T8O2S2Torque));
                    }
                    else if (this._outputsViewModel.IsType9Checked)
                    {
                        this.WriteRegister("0x2C00", "0x01", "9");
                        // Type 9 puts its pulse width, converted from microseconds to counts, in
                        // subindex 0x02.
                        this.WriteRegister("0x2C00", "0x02", GetActiveCountsFrom_us(this._outputsViewModel.T9O1Pulse));
                        this.WriteRegister("0x2C00", "0x03", "0");
                        this.WriteRegister("0x2C00", "0x04", "0");
                        this.WriteRegister("0x2C00", "0x05", "0");
                    }

                    this.WriteRegister("0x2A02", "0x01", this.GetPolarityDriverValue());

                    // The coefficient is written as its base-2 exponent: "16" gives 4 and "64"
                    // gives 6. The cast truncates, so a non-power such as 10 would give 3.
                    int acurateSPCCoefficient = (int)Math.Log(int.Parse(this._selectedResolutionCoefficient), 2);

                    this.WriteRegister("0x2C00", "0x1E", acurateSPCCoefficient + "");

                    // Profile 1 uses subindices 0x20 to 0x22 and profile 2 uses 0x24 to 0x26, each
                    // converted from rpm or rpm/s.
                    this.WriteRegister("0x2C00", "0x20", this.GetNativeVelocityFrom_rpm(this._Profile1Speed));
                    this.WriteRegister("0x2C00", "0x21", this.GetNativeAccelerationFrom_rpm_s(this._Profile1Acceleration));
                    this.WriteRegister("0x2C00", "0x22", this.GetNativeAccelerationFrom_rpm_s(this._Profile1Deceleration));
                    this.WriteRegister("0x2C00", "0x24", this.GetNativeVelocityFrom_rpm(this._Profile2Speed));
                    this.WriteRegister("0x2C00", "0x25", this.GetNativeAccelerationFrom_rpm_s(this._Profile2Acceleration));
                    this.WriteRegister("0x2C00", "0x26", this.GetNativeAccelerationFrom_rpm_s(this._Profile2Deceleration));
                    // The stroke is written unconverted, using the double's default text.
                    this.WriteRegister("0x2C00", "0x28", this._totalApplicationStroke + "");
                    // The monitoring direction is the inverse of the homing direction flag.
                    this.monitoringViewModel.IsClockwiseDirection = !this.HomingDirectionRotation;
                    // Homing method 1 writes code "1" for direction false and "0" for true.
                    // Offsets, homing speed and torque are zeroed, time is fixed at 300000, and
                    // only the approach speed is converted.
                    if (this._isHoming1Checked)
                    {
                        this.WriteRegister("0x2C00", "0x0A", this._homingDirectionRotation ? "0" : "1");
                        this.WriteRegister("0x2C00", "0x0B", "0");
                        this.WriteRegister("0x2C00", "0x0C", "0");
                        this.WriteRegister("0x2C00", "0x0D", "0");
                        this.WriteRegister("0x2C00", "0x0E", "0");
                        this.WriteRegister("0x2C00", "0x0F", Math.Round(300000.0, 0).ToString());
                        this.WriteRegister("0x2C00", "0x10", this.GetNativeVelocityFrom_rpm(this._approachSpeed));
                    }
                    else if (this._isHoming2Checked)
                    {
                        // For methods 2 to 6 the code is 2 × (n − 1), plus 1 when the direction
                        // flag is true. Method 2 gives 2 or 3 and method 6 gives 10 or 11.
                        this.WriteRegister("0x2C00", "0x0A", this._homingDirectionRotation ? "3" : "2");
                        this.WriteRegister("0x2C00", "0x0B", this._homingOffset1.ToString());
                        // Method 2 writes only the first offset; the second is forced to "0".
                        this.WriteRegister("0x2C00", "0x0C", "0");
                        this.WriteRegister("0x2C00", "0x0D", this.GetNativeVelocityFrom_rpm(this._homingSpeed));
                        this.WriteRegister("0x2C00", "0x0E", this.GetNativeTorqueFrom_mNm(this._homingTorque));
                        // The time limit is scaled by 1000 and rounded, so 300 becomes "300000".
                        this.WriteRegister("0x2C00", "0x0F", Math.Round(this._homingMaxTime * 1000, 0).ToString());
                        this.WriteRegister("0x2C00", "0x10", this.GetNativeVelocityFrom_rpm(this._approachSpeed));
                    }
                    else if (this._isHoming3Checked)
                    {
                        this.WriteRegister("0x2C00", "0x0A", this._homingDirectionRotation ? "5" : "4");
                        // Methods 3 to 6 write the same parameter set and differ only in their
                        // method code.
                        this.WriteRegister("0x2C00", "0x0B", this._homingOffset1.ToString());
                        this.WriteRegister("0x2C00", "0x0C", this._homingOffset2.ToString());
                        this.WriteRegister("0x2C00", "0x0D", this.GetNativeVelocityFrom_rpm(this._homingSpeed));
                        this.WriteRegister("0x2C00", "0x0E", this.GetNativeTorqueFrom_mNm(this._homingTorque));
                        this.WriteRegister("0x2C00", "0x0F", Math.Round(this._homingMaxTime * 1000, 0).ToString());
                        this.WriteRegister("0x2C00", "0x10", this.GetNativeVelocityFrom_rpm(this._approachSpeed));
                    }
                    else if (this._isHoming4Checked)
                    {
                        this.WriteRegister("0x2C00", "0x0A", this._homingDirectionRotation ? "7" : "6");
                        this.WriteRegister("0x2C00", "0x0B", this._homingOffset1.ToString());
                        this.WriteRegister("0x2C00", "0x0C", this._homingOffset2.ToString());
                        this.WriteRegister("0x2C00", "0x0D", this.GetNativeVelocityFrom_rpm(this._homingSpeed));
                        this.WriteRegister("0x2C00", "0x0E", this.GetNativeTorqueFrom_mNm(this._homingTorque));
                        this.WriteRegister("0x2C00", "0x0F", Math.Round(this._homingMaxTime * 1000, 0).ToString());
                        this.WriteRegister("0x2C00", "0x10", this.GetNativeVelocityFrom_rpm(this._approachSpeed));
                    }
                    else if (this._isHoming5Checked)
                    {
                        this.WriteRegister("0x2C00", "0x0A", this._homingDirectionRotation ? "9" : "8");
                        this.WriteRegister("0x2C00", "0x0B", this._homingOffset1.ToString());
                        this.WriteRegister("0x2C00", "0x0C", this._homingOffset2.ToString());
                        this.WriteRegister("0x2C00", "0x0D", this.GetNativeVelocityFrom_rpm(this._homingSpeed));
                        this.WriteRegister("0x2C00", "0x0E", this.GetNativeTorqueFrom_mNm(this._homingTorque));
                        this.WriteRegister("0x2C00", "0x0F", Math.Round(this._homingMaxTime * 1000, 0).ToString());
                        this.WriteRegister("0x2C00", "0x10", this.GetNativeVelocityFrom_rpm(this._approachSpeed));
                    }
                    else if (this._isHoming6Checked)
                    {
                        this.WriteRegister("0x2C00", "0x0A", this._homingDirectionRotation ? "11" : "10");
                        this.WriteRegister("0x2C00", "0x0B", this._homingOffset1.ToString());
                        this.WriteRegister("0x2C00", "0x0C", this._homingOffset2.ToString());
                        this.WriteRegister("0x2C00", "0x0D", this.GetNativeVelocityFrom_rpm(this._homingSpeed));
                        this.WriteRegister("0x2C00", "0x0E", this.GetNativeTorqueFrom_mNm(this._homingTorque));
                        this.WriteRegister("0x2C00", "0x0F", Math.Round(this._homingMaxTime * 1000, 0).ToString());
                        this.WriteRegister("0x2C00", "0x10", this.GetNativeVelocityFrom_rpm(this._approachSpeed));
                    }
                    // Start sequence: set 0x2C10/0x03 to 10, commit, block the calling thread for
                    // 500 ms, then set 0x2C10/0x01 to 10.
                    this.WriteRegister("0x2C10", "0x03", "10");
                    this._motionController.CommitParameters();
                    Thread.Sleep(500);
                    this.WriteRegister("0x2C10", "0x01", "10");
                }
                catch (Exception e)
                {
                    // Any exception from the writes above lands here. The message is shown and the
                    // remaining writes are skipped, but registers already written keep their new
                    // values.
                    MCManagerClass.ShowError("Error loading program." +
                        Environment.NewLine + ErrorManager.GetFormattedErrorMessage(e.Message));
                }
            }
            Statusbar.Instance.CanPoolDriveInformation = true;
        }

        /// <summary>
        /// Loads the application settings from the given reader.
        /// </summary>
        /// <param name="xmlReader"></param>
        public override void LoadApplicationSettings(XmlReader xmlReader)
        {
            // Before any XML is parsed, both 0x2C10 registers are set to 0 and committed. This
            // drive change happens even if parsing then throws.
            this.WriteRegister("0x2C10", "0x03", "0");
            this.WriteRegister("0x2C10", "0x01", "0");
            this._motionController.CommitParameters();
            // The reader must be inside the settings' parent element; the loop stops when it
            // reaches an end element. Parse errors are not caught here and propagate to the
            // caller.
            while (xmlReader.NodeType != XmlNodeType.EndElement)
            {
                xmlReader.Read();

                // Element names match those written by SaveApplicationSettings. Each matched
                // element's text is read by GetValueForNode, which also moves past its end tag.
                if (xmlReader.Name == "ProjectName")
                {
                    ProjectName = GetValueForNode(xmlReader);
                }
                else if (xmlReader.Name == "IsIN1HighActive")
                {
                    // Boolean.Parse accepts "True" and "False" in any letter case, the forms
                    // bool.ToString writes on save.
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
                else if (xmlReader.Name == "Profile1Speed")
                {
                    // Numbers are parsed with the current culture, the same culture ToString used
                    // when saving.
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
                    // Homing flags are restored one by one through their setters; none clears the
                    // others.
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
                    // Set through the property so both Input limits are notified of the sign
                    // change.
                    HomingDirectionRotation = Boolean.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputIsType5Checked")
                {
                    // Output flags go straight onto the outputs view model in file order; this
                    // loop does not make them exclusive.
                    this._outputsViewModel.IsType5Checked = Boolean.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputIsType6Checked")
                {
                    this._outputsViewModel.IsType6Checked = Boolean.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputIsType7Checked")
                {
                    this._outputsViewModel.IsType7Checked = Boolean.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputIsType8Checked")
                {
                    this._outputsViewModel.IsType8Checked = Boolean.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputIsType9Checked")
                {
                    this._outputsViewModel.IsType9Checked = Boolean.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputT7O2PWMFreq")
                {
                    this._outputsViewModel.T7O2PWMFreq = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputT7O2S2Torque")
                {
                    this._outputsViewModel.T7O2S2Torque = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputT8O2PWMFreq")
                {
                    this._outputsViewModel.T8O2PWMFreq = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputT8O2S2Torque")
                {
                    this._outputsViewModel.T8O2S2Torque = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OutputT9O1Pulse")
                {
                    this._outputsViewModel.T9O1Pulse = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "ContinuousTorque")
                {
                    // UInt32.Parse throws on text with a decimal part or a negative sign.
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
                    // The file holds displayed units, so the setter multiplies by 1000 again:
                    // "12.5" is stored as 12500.
                    MinimumSWVoltage = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "MaximumSWVoltage")
                {
                    MaximumSWVoltage = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "MinimumSWTemperature")
                {
                    // Temperatures also come back in displayed units and are scaled to thousandths
                    // by the setters.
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
                else if (xmlReader.Name == "TotalApplicationStroke")
                {
                    // Stroke and coefficient go through their setters so both Input limit
                    // notifications fire.
                    TotalApplicationStroke = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "ResolutionCoefficient")
                {
                    SelectedResolutionCoefficient = GetValueForNode(xmlReader);
                }
                else if (xmlReader.Name == "ApproachSpeed")
                {
                    ApproachSpeed = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "SWVoltage")
                {
                    // SWVoltage is restored without scaling, matching how it was saved.
                    SWVoltage = Double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "ShuntEnabled")
                {
                    // The threshold and hysteresis below are assigned to fields, not properties,
                    // so no change notification is raised for them.
                    IsShuntEnabled = Boolean.Parse(GetValueForNode(xmlReader));
                    // Disabled is kept as the complement, since only the enabled flag is saved.
                    IsShuntDisabled = !IsShuntEnabled;
                }
                else if (xmlReader.Name == "ShuntBallastThreshold")
                {
                    // Threshold and hysteresis are parsed with int.Parse and stored directly in
                    // their fields.
                    _shuntBallastThreshold = int.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "ShuntHysteresis")
                {
                    _shuntHysteresis = int.Parse(GetValueForNode(xmlReader));
                }
            }
        }

        /// <summary>
        /// Saves the application settings to the given writer.
        /// </summary>
        /// <param name="xmlWriter"></param>
        public override void SaveApplicationSettings(XmlWriter xmlWriter)
        {
            // Elements are written in a fixed order with the names LoadApplicationSettings
            // matches. No enclosing element is written here.
            xmlWriter.WriteElementString("ProjectName", ProjectName);
            xmlWriter.WriteElementString("IsIN1HighActive", IsIN1HighActive.ToString());
            xmlWriter.WriteElementString("IsIN2HighActive", IsIN2HighActive.ToString());
            xmlWriter.WriteElementString("IsIN3HighActive", IsIN3HighActive.ToString());
            xmlWriter.WriteElementString("IsIN4HighActive", IsIN4HighActive.ToString());
            xmlWriter.WriteElementString("IsIN5HighActive", IsIN5HighActive.ToString());
            xmlWriter.WriteElementString("IsIN6HighActive", IsIN6HighActive.ToString());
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

            // Output choices and per-type values are read from the outputs view model.
            xmlWriter.WriteElementString("OutputIsType5Checked", this._outputsViewModel.IsType5Checked.ToString());
            xmlWriter.WriteElementString("OutputIsType6Checked", this._outputsViewModel.IsType6Checked.ToString());
            xmlWriter.WriteElementString("OutputIsType7Checked", this._outputsViewModel.IsType7Checked.ToString());
            xmlWriter.WriteElementString("OutputIsType8Checked", this._outputsViewModel.IsType8Checked.ToString());
            xmlWriter.WriteElementString("OutputIsType9Checked", this._outputsViewModel.IsType9Checked.ToString());
            xmlWriter.WriteElementString("OutputT7O2PWMFreq", this._outputsViewModel.T7O2PWMFreq.ToString());
            xmlWriter.WriteElementString("OutputT7O2S2Torque", this._outputsViewModel.T7O2S2Torque.ToString());
            xmlWriter.WriteElementString("OutputT8O2PWMFreq", this._outputsViewModel.T8O2PWMFreq.ToString());
            xmlWriter.WriteElementString("OutputT8O2S2Torque", this._outputsViewModel.T8O2S2Torque.ToString());
            xmlWriter.WriteElementString("OutputT9O1Pulse", this._outputsViewModel.T9O1Pulse.ToString());

            // The converter-derived maximums are not written here, so they are not part of a saved
            // project.
            xmlWriter.WriteElementString("ContinuousTorque", ContinuousTorque.ToString());
            xmlWriter.WriteElementString("PeakTorque", PeakTorque.ToString());
            xmlWriter.WriteElementString("PeakTime", PeakTime.ToString());
            xmlWriter.WriteElementString("PositionWindow", PositionWindow.ToString());
            xmlWriter.WriteElementString("PositionWindowTime", PositionWindowTime.ToString());
            xmlWriter.WriteElementString("PositionThreshold", PositionThreshold.ToString());
            xmlWriter.WriteElementString("PositionThresholdTime", PositionThresholdTime.ToString());
            xmlWriter.WriteElementString("MaxCurrent", MaxCurrent.ToString());
            // Voltage and temperature limits are saved through their properties, so they appear in
            // displayed units (stored value / 1000).
            xmlWriter.WriteElementString("MinimumSWVoltage", MinimumSWVoltage.ToString());
            xmlWriter.WriteElementString("MaximumSWVoltage", MaximumSWVoltage.ToString());
            xmlWriter.WriteElementString("MinimumSWTemperature", MinimumSWTemperature.ToString());
            xmlWriter.WriteElementString("MaximumSWTemperature", MaximumSWTemperature.ToString());
            xmlWriter.WriteElementString("ProportionalGain", ProportionalGain.ToString());
            xmlWriter.WriteElementString("IntegralGain", IntegralGain.ToString());
            xmlWriter.WriteElementString("DerivativeGain", DerivativeGain.ToString());
            xmlWriter.WriteElementString("TotalApplicationStroke", TotalApplicationStroke.ToString());
            xmlWriter.WriteElementString("ResolutionCoefficient", SelectedResolutionCoefficient.ToString());
            xmlWriter.WriteElementString("ApproachSpeed", ApproachSpeed.ToString());
            // SWVoltage is written unscaled, matching how its property stores it.
            xmlWriter.WriteElementString("SWVoltage", SWVoltage.ToString());
            // Shunt state is written from the fields; only the enabled flag is stored and the
            // disabled flag is rebuilt on load.
            xmlWriter.WriteElementString("ShuntEnabled", _bIsShuntEnabled.ToString());
            xmlWriter.WriteElementString("ShuntBallastThreshold", _shuntBallastThreshold.ToString());
            xmlWriter.WriteElementString("ShuntHysteresis", _shuntHysteresis.ToString());
        }

        /// <summary>
        /// Reads the text value of the current node and moves past its end element.
        /// </summary>
        /// <param name="xmlReader"></param>
        /// <returns></returns>
        private string GetValueForNode(XmlReader xmlReader)
        {
            // Reads nodes until the current node is an end element, keeping the text of the last
            // text node seen. For <HomingSpeed>120</HomingSpeed> it returns "120". With no text
            // node it returns the empty string, which the Parse callers reject.
            string value = String.Empty;

            while (xmlReader.NodeType != XmlNodeType.EndElement)
            {
                xmlReader.Read();
                if (xmlReader.NodeType == XmlNodeType.Text)
                {
                    value = xmlReader.Value;
                }
            }
            // One more read moves past the end tag, so the caller continues after this element.
            xmlReader.Read();
            return value;
        }


        #endregion
    }
}
