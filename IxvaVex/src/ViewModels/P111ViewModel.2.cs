/*
 * Turns the P111 positioning settings into drive register writes and keeps them between sessions.
 * The constructor fills the fields with defaults, and properties expose them with change
 * notifications. Changing NumberOfPositions calls UpdatePositions, which rebuilds the table and
 * takes each row's input code from UpdateValvePositionInputAndOutputs. LoadProgram reads the
 * fields and the OutputsViewModel, converts values with the controller's units converter or with
 * two drive registers, and sends each one through WriteRegister, then commits and writes
 * 0x2C10/0x01. SaveApplicationSettings writes one XML element per setting, and
 * LoadApplicationSettings reads them back through GetValueForNode and the same properties.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml;
using IxvaVex.Models;
using IxvaVex.Resources;
using MCLIB_NET;
using MCManager.Models;
using MotionController = MCManager.Models.MotionController;

namespace IxvaVex.ViewModels {
    /// <summary>
    /// Positioning program P111. It holds a target table selected by inputs IN1..IN5 (whose codes
    /// cover 30 positions), homing options, output types, protection limits and gains. LoadProgram
    /// writes them to the drive, and Save/LoadApplicationSettings keep them in XML.
    /// </summary>
    public class P111ViewModel : ProgramViewModel
    {
        /// <summary>
        /// Pack paths into this assembly's resources for the picture of each output type 5 to 9.
        /// The constructor starts OutputImageSource on the type 5 picture.
        /// </summary>
        public const string OUTPUT_5_IMAGE_SOURCE = "/IxvaVex;component/Resources/Images/PositionP100/PositionP111/Outputs5.png";
        public const string OUTPUT_6_IMAGE_SOURCE = "/IxvaVex;component/Resources/Images/PositionP100/PositionP111/Outputs6.png";
        public const string OUTPUT_7_IMAGE_SOURCE = "/IxvaVex;component/Resources/Images/PositionP100/PositionP111/Outputs7.png";
        public const string OUTPUT_8_IMAGE_SOURCE = "/IxvaVex;component/Resources/Images/PositionP100/PositionP111/Outputs8.png";
        public const string OUTPUT_9_IMAGE_SOURCE = "/IxvaVex;component/Resources/Images/PositionP100/PositionP111/Outputs9.png";

        #region Variables
        /// <summary>
        /// Holds the output type choice and the per-type values (PWM frequencies, torques, pulse)
        /// that LoadProgram writes to 0x2C00/0x01..0x05 and that the XML settings save and restore.
        /// It is created in the constructor with this view model's controller.
        /// </summary>
        private OutputsViewModel _outputsViewModel;

        /// <summary>
        /// Path of the output picture currently bound, set to the type 5 path at construction.
        /// </summary>
        private string _outputImageSource;
        /// <summary>
        /// Built by UpdatePositions. Rows 0 and 1 are the fixed Stop and Start Homing rows with
        /// null motion values, and one row per position follows, so a table of n positions has n +
        /// 2 rows.
        /// </summary>
        private ObservableCollection<P111Position> _p111Positions;
        /// <summary>
        /// Starts at the int default 0, so the constructor's assignment of 30 counts as a change
        /// and builds the first table.
        /// </summary>
        private int _numberOfPositions;
        private bool _isIN6HighActive;
        /// <summary>
        /// The six homing flags are tested in order 1 to 6 by LoadProgram, and only the first true
        /// one is written.
        /// </summary>
        private bool _isHoming1Checked;
        private bool _isHoming2Checked;
        private bool _isHoming3Checked;
        private bool _isHoming4Checked;
        private bool _isHoming5Checked;
        private bool _isHoming6Checked;
        /// <summary>
        /// Only feeds GetPolarityDriverValue, where false clears one bit of the polarity word.
        /// </summary>
        private bool _homingSwitchStatus;
        /// <summary>
        /// Offsets are written unconverted to 0x2C00/0x0B and 0x0C. Option 2 writes only the first,
        /// and options 3 to 6 write both.
        /// </summary>
        private int _homingOffset1;
        private int _homingOffset2;
        /// <summary>
        /// Homing and approach speeds are converted as rpm and homing torque as mNm when written.
        /// Max time is multiplied by 1000, and the direction flag adds 1 to the homing mode code.
        /// </summary>
        private double _homingSpeed;
        private double _homingTorque;
        private double _approachSpeed;
        private double _homingMaxTime;
        private bool _homingDirectionRotation;

        /// <summary>
        /// Continuous torque is unsigned and is converted through the mNm torque conversion before
        /// it reaches 0x2702/0x03.
        /// </summary>
        private uint _u32ContinuousTorque;
        private double _dPeakTorque;
        private ushort _u16PeakTime;
        /// <summary>
        /// _dVelocityWindow and the three fields after it back PositionWindow, PositionWindowTime,
        /// PositionThreshold and PositionThresholdTime, and are written unconverted to 0x6067,
        /// 0x6068, 0x6065 and 0x6066.
        /// </summary>
        private double _dVelocityWindow;
        private ushort _u16VelocityWindowTime;
        private double _dVelocityThreshold;
        private ushort _u16VelocityThresholdTime;
        /// <summary>
        /// Passed through currentValueToRated and rounded before it is written to 0x6073.
        /// </summary>
        private double _dMaxCurrent;
        /// <summary>
        /// These four fields hold thousandths of the unit the properties show. The defaults 8000
        /// and 57000 appear as 8 and 57, and -40000 and 110000 as -40 and 110.
        /// </summary>
        private double _dMinimumSWVoltage;
        private double _dMaximumSWVoltage;
        private double _dMinimumSWTemperature;
        private double _dMaximumSWTemperature;
        /// <summary>
        /// The three gains are written unconverted to 0x2500/0x01, 0x02 and 0x03.
        /// </summary>
        private uint _u32ProportionalGain;
        private uint _u32IntegralGain;
        private uint _u32DerivativeGain;
        #endregion

        /// <summary>
        /// The defaults set here must agree with each other: output type 5 is checked and its image
        /// is the one shown, and homing option 1 is the only option checked.
        /// </summary>
        public P111ViewModel(MotionController motionController)
            : base(motionController)
        {
            // Built with the same controller so that both view models refer to one drive.
            _outputsViewModel = new OutputsViewModel(motionController);
            // All of types 5 to 9 are enabled, which are exactly the five types LoadProgram tests.
            _outputsViewModel.IsType5Enabled = true;
            _outputsViewModel.IsType6Enabled = true;
            _outputsViewModel.IsType7Enabled = true;
            _outputsViewModel.IsType8Enabled = true;
            _outputsViewModel.IsType9Enabled = true;

            // Only type 5 is checked, so the first-checked test in LoadProgram writes type 5 until
            // the user picks another.
            _outputsViewModel.IsType5Checked = true;

            _outputImageSource = OUTPUT_5_IMAGE_SOURCE;

            // _projName is the base-class field that the ProjectName property reads and writes.
            _projName = "P111";
            _isIN6HighActive = true;
            // Assigned through the property so that the change from 0 triggers UpdatePositions and
            // builds the default 30-position table.
            NumberOfPositions = 30;

            // Fields are assigned directly here, so no change notifications are raised for these
            // defaults during construction.
            _isHoming2Checked = false;
            _isHoming3Checked = false;
            _isHoming4Checked = false;
            _isHoming5Checked = false;
            _isHoming6Checked = false;
            _isHoming1Checked = true;
            _homingSwitchStatus = true;
            _homingOffset1 = 0;
            _homingOffset2 = 0;
            // 100 and 50 become rpm values for 0x0D and 0x10, and 100 a torque in mNm for 0x0E.
            // 300 becomes 300000 in 0x0F.
            _homingSpeed = 100;
            _homingTorque = 100;
            _approachSpeed = 50;
            _homingMaxTime = 300;
            _homingDirectionRotation = false;

            // 250 and 500 go through the mNm torque conversion. The peak time 2000 is written as
            // it stands.
            _u32ContinuousTorque = 250;
            _dPeakTorque = 500;
            _u16PeakTime = 2000;
            _dVelocityWindow = 50;
            _u16VelocityWindowTime = 10;
            _dVelocityThreshold = 50;
            _u16VelocityThresholdTime = 100;
            // 25000 equals the fallback MaximumHWPeakCurrent returns when there is no controller.
            _dMaxCurrent = 25000;
            _dMinimumSWVoltage = 8000;
            _dMaximumSWVoltage = 57000;
            _dMinimumSWTemperature = -40000;
            _dMaximumSWTemperature = 110000;
            // Default gains, written to the drive exactly as these numbers.
            _u32ProportionalGain = 68248;
            _u32IntegralGain = 819;
            _u32DerivativeGain = 409491;
        }

        /// <summary>
        /// LoadProgram and both settings methods read the field, so a view model assigned here is
        /// the one they write and save.
        /// </summary>
        public OutputsViewModel OutputsViewModel
        {
            get { return _outputsViewModel; }
            // Replacing the object raises a notification for the property itself, not for the
            // values inside it.
            set { _outputsViewModel = value; OnPropertyChanged(() => OutputsViewModel); }
        }

        /// <summary>
        /// Bound path of the output picture. Within this class it is set only in the constructor.
        /// </summary>
        public string OutputImageSource
        {
            get { return _outputImageSource; }
            set { _outputImageSource = value; OnPropertyChanged(() => OutputImageSource); }
        }

        /// <summary>
        /// Assigning a list here skips UpdatePositions. LoadProgram indexes it by
        /// NumberOfPositions, and the settings methods use its own Count.
        /// </summary>
        public ObservableCollection<P111Position> P111Positions
        {
            get { return _p111Positions; }
            set { _p111Positions = value; OnPropertyChanged(() => P111Positions); }
        }

        /// <summary>
        /// Setting a different count rebuilds the whole table with default values and discards any
        /// edited positions. Setting the same count leaves the table as it is.
        /// </summary>
        public int NumberOfPositions
        {
            get { return _numberOfPositions; }
            set
            {
                // The comparison must run before the field is overwritten, or it would always find
                // the values equal and the table would never be rebuilt.
                var isNumberOfPositionsChanged = _numberOfPositions != value;
                _numberOfPositions = value;
                // Notified before the rebuild, and UpdatePositions raises its own notification for
                // P111Positions afterwards.
                OnPropertyChanged(() => NumberOfPositions);

                if (isNumberOfPositionsChanged)
                {
                    // UpdatePositions reads _numberOfPositions, which is why the field is stored
                    // first.
                    UpdatePositions();
                }
            }
        }

        /// <summary>
        /// Saved as the first XML element and restored from it. It stays a plain string with no
        /// check.
        /// </summary>
        public string ProjectName
        {
            get { return _projName; }
            set { _projName = value; OnPropertyChanged(() => ProjectName); }
        }

        /// <summary>
        /// Defaults to true and is saved and loaded with the other settings.
        /// </summary>
        public bool IsIN6HighActive
        {
            get { return _isIN6HighActive; }
            set { _isIN6HighActive = value; OnPropertyChanged(() => IsIN6HighActive); }
        }

        /// <summary>
        /// Homing option 1 writes mode 1 and zeros for 0x0B..0x10. When more than one option is
        /// true, the lowest-numbered one wins.
        /// </summary>
        public bool IsHoming1Checked
        {
            get { return _isHoming1Checked; }
            set { _isHoming1Checked = value; OnPropertyChanged(() => IsHoming1Checked); }
        }

        public bool IsHoming2Checked
        {
            get { return _isHoming2Checked; }
            set { _isHoming2Checked = value; OnPropertyChanged(() => IsHoming2Checked); }
        }

        public bool IsHoming3Checked
        {
            get { return _isHoming3Checked; }
            set { _isHoming3Checked = value; OnPropertyChanged(() => IsHoming3Checked); }
        }

        public bool IsHoming4Checked
        {
            get { return _isHoming4Checked; }
            set { _isHoming4Checked = value; OnPropertyChanged(() => IsHoming4Checked); }
        }

        public bool IsHoming5Checked
        {
            get { return _isHoming5Checked; }
            set { _isHoming5Checked = value; OnPropertyChanged(() => IsHoming5Checked); }
        }

        public bool IsHoming6Checked
        {
            get { return _isHoming6Checked; }
            set { _isHoming6Checked = value; OnPropertyChanged(() => IsHoming6Checked); }
        }

        /// <summary>
        /// False clears bit 5 of the word written to 0x2A02/0x01, giving 65503 instead of 65535.
        /// </summary>
        public bool HomingSwitchStatus
        {
            get { return _homingSwitchStatus; }
            set { _homingSwitchStatus = value; OnPropertyChanged(() => HomingSwitchStatus); }
        }

        /// <summary>
        /// Written unconverted to 0x2C00/0x0B for homing options 2 to 6.
        /// </summary>
        public int HomingOffset1
        {
            get { return _homingOffset1; }
            set { _homingOffset1 = value; OnPropertyChanged(() => HomingOffset1); }
        }

        /// <summary>
        /// Written unconverted to 0x2C00/0x0C for homing options 3 to 6. Option 2 writes 0 there.
        /// </summary>
        public int HomingOffset2
        {
            get { return _homingOffset2; }
            set { _homingOffset2 = value; OnPropertyChanged(() => HomingOffset2); }
        }

        /// <summary>
        /// Converted from rpm to native velocity and written to 0x2C00/0x0D for options 2 to 6.
        /// </summary>
        public double HomingSpeed
        {
            get { return _homingSpeed; }
            set { _homingSpeed = value; OnPropertyChanged(() => HomingSpeed); }
        }

        /// <summary>
        /// Converted as mNm to native torque and written to 0x2C00/0x0E for options 2 to 6.
        /// </summary>
        public double HomingTorque
        {
            get { return _homingTorque; }
            set { _homingTorque = value; OnPropertyChanged(() => HomingTorque); }
        }

        /// <summary>
        /// Written to 0x2C00/0x10 only for homing options 4 to 6. Options 1 to 3 write 0 there.
        /// </summary>
        public double ApproachSpeed
        {
            get { return _approachSpeed; }
            set { _approachSpeed = value; OnPropertyChanged(() => ApproachSpeed); }
        }

        /// <summary>
        /// Multiplied by 1000 and rounded when written. For example, 2.5 becomes 2500 in
        /// 0x2C00/0x0F.
        /// </summary>
        public double HomingMaxTime
        {
            get { return _homingMaxTime; }
            set { _homingMaxTime = value; OnPropertyChanged(() => HomingMaxTime); }
        }

        /// <summary>
        /// True adds 1 to the homing mode code of options 2 to 6, for example 2 becomes 3. Option 1
        /// ignores it.
        /// </summary>
        public bool HomingDirectionRotation
        {
            get { return _homingDirectionRotation; }
            set { _homingDirectionRotation = value; OnPropertyChanged(() => HomingDirectionRotation); }
        }

        /// <summary>
        /// Unsigned, so negative text in a settings file fails to parse instead of loading.
        /// </summary>
        public UInt32 ContinuousTorque
        {
            get { return _u32ContinuousTorque; }
            set
            {
                _u32ContinuousTorque = value;
                OnPropertyChanged(() => ContinuousTorque);
            }
        }

        /// <summary>
        /// Goes through the same mNm conversion as ContinuousTorque, into 0x2702/0x01.
        /// </summary>
        public double PeakTorque
        {
            get { return _dPeakTorque; }
            set { _dPeakTorque = (value); OnPropertyChanged(() => PeakTorque); }
        }

        /// <summary>
        /// Written unconverted to 0x2702/0x02. As a UInt16 it holds 0 to 65535.
        /// </summary>
        public UInt16 PeakTime
        {
            get { return _u16PeakTime; }
            set { _u16PeakTime = value; OnPropertyChanged(() => PeakTime); }
        }

        /// <summary>
        /// Exposes _dVelocityWindow and is written unconverted to 0x6067/0x00.
        /// </summary>
        public double PositionWindow
        {
            get { return _dVelocityWindow; }
            set { _dVelocityWindow = value; OnPropertyChanged(() => PositionWindow); }
        }

        /// <summary>
        /// Exposes _u16VelocityWindowTime and is written to 0x6068/0x00.
        /// </summary>
        public UInt16 PositionWindowTime
        {
            get { return _u16VelocityWindowTime; }
            set { _u16VelocityWindowTime = value; OnPropertyChanged(() => PositionWindowTime); }
        }

        /// <summary>
        /// Exposes _dVelocityThreshold and is written to 0x6065/0x00.
        /// </summary>
        public double PositionThreshold
        {
            get { return _dVelocityThreshold; }
            set { _dVelocityThreshold = value; OnPropertyChanged(() => PositionThreshold); }
        }

        /// <summary>
        /// Exposes _u16VelocityThresholdTime and is written to 0x6066/0x00.
        /// </summary>
        public UInt16 PositionThresholdTime
        {
            get { return _u16VelocityThresholdTime; }
            set { _u16VelocityThresholdTime = value; OnPropertyChanged(() => PositionThresholdTime); }
        }

        /// <summary>
        /// Stored as entered. LoadProgram converts it with currentValueToRated and rounds before
        /// writing 0x6073.
        /// </summary>
        public double MaxCurrent
        {
            get { return _dMaxCurrent; }
            set { _dMaxCurrent = value; OnPropertyChanged(() => MaxCurrent); }
        }

        /// <summary>
        /// Without a controller this falls back to 25000. That fallback is in the same unit as
        /// MaxCurrent, which, unlike the voltage and temperature limits, is not scaled by 1000.
        /// </summary>
        public double MaximumHWPeakCurrent
        {
            get
            {
                if (_motionController == null)
                {
                    return 25000;
                }
                // Returned as the controller reports it, with no division, unlike the voltage and
                // temperature limits below.
                return _motionController.ConfigHelperSync.SystemProtectionSettings.MaximumHWPeakCurrent;
            }
        }

        /// <summary>
        /// The controller value is in thousandths. The fallback 8 is already in whole units and
        /// matches 8000 / 1000.
        /// </summary>
        public double MinimumHWVoltage
        {
            get
            {
                if (_motionController == null)
                {
                    return 8;
                }
                // The cast makes the division floating-point, so a reading of 8500 gives 8.5.
                return (double)_motionController.ConfigHelperSync.SystemProtectionSettings.MinimumHWVoltage / 1000;
            }
        }

        /// <summary>
        /// The field stores thousandths, the property shows whole units, and the register receives
        /// the field unchanged. Example: entering 57.5 stores 57500 and writes 57500 to the drive.
        /// </summary>
        public double MinimumSWVoltage
        {
            get { return _dMinimumSWVoltage / 1000; }
            set { _dMinimumSWVoltage = (value * 1000); OnPropertyChanged(() => MinimumSWVoltage); }
        }

        /// <summary>
        /// Uses the same thousandths scaling as MinimumSWVoltage. The default 57000 shows as 57 and
        /// is written to 0x2101/0x02.
        /// </summary>
        public double MaximumSWVoltage
        {
            get { return _dMaximumSWVoltage / 1000; }
            set { _dMaximumSWVoltage = (value * 1000); OnPropertyChanged(() => MaximumSWVoltage); }
        }

        /// <summary>
        /// The fallback -40 is in whole units and matches -40000 / 1000 from the controller.
        /// </summary>
        public double MinimumHWTemperature
        {
            get
            {
                if (_motionController == null)
                {
                    return -40;
                }
                // The cast keeps the fraction: a reading of -39500 gives -39.5.
                return (double)_motionController.ConfigHelperSync.SystemProtectionSettings.MinimumHWTemperature / 1000;
            }
        }

        /// <summary>
        /// Uses the same thousandths scaling as the voltages: entering -40 is stored and written as
        /// -40000.
        /// </summary>
        public double MinimumSWTemperature
        {
            get { return _dMinimumSWTemperature / 1000; }
            set { _dMinimumSWTemperature = (value * 1000); OnPropertyChanged(() => MinimumSWTemperature); }
        }

        /// <summary>
        /// The default 110000 shows as 110 and is written unchanged to 0x20C2/0x02.
        /// </summary>
        public double MaximumSWTemperature
        {
            get { return _dMaximumSWTemperature / 1000; }
            set { _dMaximumSWTemperature = (value * 1000); OnPropertyChanged(() => MaximumSWTemperature); }
        }

        /// <summary>
        /// The gains have no scaling: the number shown is the number written.
        /// </summary>
        public UInt32 ProportionalGain
        {
            get { return _u32ProportionalGain; }
            set { _u32ProportionalGain = value; OnPropertyChanged(() => ProportionalGain); }
        }
        public UInt32 IntegralGain
        {
            get { return _u32IntegralGain; }
            set { _u32IntegralGain = value; OnPropertyChanged(() => IntegralGain); }
        }
        public UInt32 DerivativeGain
        {
            get { return _u32DerivativeGain; }
            set { _u32DerivativeGain = value; OnPropertyChanged(() => DerivativeGain); }
        }

        /// <summary>
        /// Starts with all sixteen bits set (0xFFFF = 65535). When HomingSwitchStatus is false,
        /// only bit 5 (0b100000 = 32) is cleared, giving 65503 (0xFFDF). No other bit depends on
        /// the settings.
        /// </summary>
        private string GetPolarityDriverValue()
        {
            // The polarity word starts with every bit set. Only the homing switch status can
            // change it.
            var value = UInt16.MaxValue;
            if (!_homingSwitchStatus)
            {
                // The inner value is 32. ~ works on int, so the cast back to UInt16 keeps the low
                // 16 bits, 0xFFDF.
                value &= ((UInt16)~Convert.ToUInt16("100000", 2));
            }

            // Written as decimal text, "65535" or "65503", not as hex.
            return value.ToString();
        }
        /// <summary>
        /// Rows 0 and 1 are fixed (Stop, Start Homing) and carry no motion values, so configurable
        /// rows start at index 2. Each position n defaults to n * 1000 pulses (Position 3 gives
        /// 3000), speed 1000, and acceleration and deceleration of 40000. The field is replaced
        /// directly, so one change notification is raised after the list is filled.
        /// </summary>
        private void UpdatePositions()
        {
            // A new collection replaces the old one, so edited rows and any bindings to the old
            // list are left behind.
            _p111Positions = new ObservableCollection<P111Position>();

            // Stop takes input code 0, all five inputs low.
            _p111Positions.Add(new P111Position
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

            // Start Homing takes code 1, only IN1 high.
            _p111Positions.Add(new P111Position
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

            // Positions are numbered from 1. A count of 0 or less adds no rows and leaves only the
            // two fixed ones.
            for (int i = 1; i <= _numberOfPositions; i++)
            {
                // Motion values get defaults here, and the input bits are filled in by the next
                // call.
                var valvePosition = new P111Position
                {
                    PositionIndex = "Position " + i,
                    PositionPulses = i * 1000,
                    Speed = 1000,
                    Acceleration = 40000,
                    Deceleration = 40000
                };

                // Passed by ref, so the IN values set there reach this row even if P111Position is
                // a value type.
                UpdateValvePositionInputAndOutputs(i, ref valvePosition);

                // The row is added only after its inputs are set, so the list never holds a row
                // without its code.
                _p111Positions.Add(valvePosition);
            }

            // Raised once because the field, not the property, was assigned.
            OnPropertyChanged(() => P111Positions);
        }

        private string GetNativeTorqueFrom_mNm(double torque_mNm)
        {
            // Dereferences _motionController without a check. LoadProgram calls it only inside its
            // null test.
            var nativeTorque = _motionController.UnitsConverter.torqueUserToNative(torque_mNm, "mNm");
            return nativeTorque.ToString();
        }
        /// <summary>
        /// Uses the torque conversion with unit "mNm", so it returns the same value as
        /// GetNativeTorqueFrom_mNm for the same input.
        /// </summary>
        private string GetNativeCurrentFrom_mNm(double torque_mNm)
        {
            var nativeCurrent = _motionController.UnitsConverter.torqueUserToNative(torque_mNm, "mNm");
            return nativeCurrent.ToString();
        }

        /// <summary>
        /// Converts the time to seconds, multiplies it by the value read from 0x2A1F/0x01, and
        /// rounds to whole counts. Example: 500 µs with a register value of 20000 gives 0.0005 *
        /// 20000 = 10.
        /// </summary>
        private string GetActiveCountsFrom_us(double time_us)
        {
            // The register is read on every call, so each conversion uses the drive's current
            // value of 0x2A1F/0x01.
            var encoderIncrements = DataConverter.getNumericValueU32(_motionController.getObjectByIndex("0x2A1F", "0x01").SyncValue);
            // Math.Pow(10, -6) turns microseconds into seconds. Math.Round with 0 digits rounds
            // halves to even, so 2.5 gives 2.
            return Math.Round(time_us * Math.Pow(10, -6) * encoderIncrements, 0).ToString();
        }
        /// <summary>
        /// Divides the value read from 0x2A0B/0x01 by the frequency and rounds. Example: 20000 /
        /// 1000 Hz = 20. The division is done in double, so 0 Hz yields an infinite value rather
        /// than an exception.
        /// </summary>
        private string GetActiveCountsFrom_Hz(double time_Hz)
        {
            var encoderIncrements = DataConverter.getNumericValueU32(_motionController.getObjectByIndex("0x2A0B", "0x01").SyncValue);
            // Same half-to-even rounding: 20000 / 8000 Hz = 2.5 gives 2.
            return Math.Round(encoderIncrements / time_Hz, 0).ToString();
        }
        private string GetNativeVelocityFrom_rpm(double velocity_rpm)
        {
            // Not rounded here. Callers that round do so before converting.
            var nativeVelocity = _motionController.UnitsConverter.velocityUserToNative(velocity_rpm, "rpm");
            return nativeVelocity.ToString();
        }
        private string GetNativeAccelerationFrom_rpm_s(double acceleration_rpm_s)
        {
            // Used for both acceleration and deceleration of each table row.
            var nativeAcceleration = _motionController.UnitsConverter.accelerationUserToNative(acceleration_rpm_s, "rpm/s");
            return nativeAcceleration.ToString();
        }
        /// <summary>
        /// The converted value is rounded to a whole number before it is written.
        /// </summary>
        private string GetNativeCurrentFrom_mA(double current_mA)
        {
            // Unlike the other converters this one takes no unit string. The result is rounded
            // half to even.
            var nativeCurrent = _motionController.UnitsConverter.currentValueToRated(current_mA);
            return (Math.Round(nativeCurrent, 0)).ToString();
        }

        /// <summary>
        /// The value is written with network confirmation and then passed to
        /// setControllerNetworkValue. Any exception goes to the caller. In LoadProgram that stops
        /// the remaining writes, and registers already written keep their new values.
        /// </summary>
        private void WriteRegister(string index, string subindex, string value)
        {
            // Index and subindex are passed as "0x" hex strings, exactly as LoadProgram builds
            // them.
            var mcObject = _motionController.getObjectByIndex(index, subindex);
            // The value is assigned as text, so each caller formats its number before calling.
            mcObject.Value = value;
            _motionController.writeMCObjectToNetworkConfirmed(mcObject);
            // Reached only if the confirmed write did not throw.
            _motionController.setControllerNetworkValue(mcObject);
        }

        /// <summary>
        /// IN1..IN5 encode the row's index in P111Positions as a binary number, with IN1 as the
        /// lowest bit, so position n is selected by the code n + 1. Example: position 12 gives 13 =
        /// 0b01101, which sets IN1, IN3 and IN4. Stop (0) and Start Homing (1) take the two lowest
        /// codes, so 30 positions use all 32 five-bit codes. An index outside 1..30 matches no case
        /// and keeps the IN values the row was created with.
        /// </summary>
        private static void UpdateValvePositionInputAndOutputs(int positionIndex, ref P111Position p111Position)
        {
            switch (positionIndex)
            {
                // Position 1 → code 2 = 0b00010: IN2 only.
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
                // Position 3 → code 4 = 0b00100: IN3 only.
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
                // Position 5 → code 6 = 0b00110: IN2 and IN3.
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
                // Position 8 → code 9 = 0b01001: IN1 and IN4.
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
                // Position 15 → code 16 = 0b10000: IN5 only.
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
                // Position 20 → code 21 = 0b10101: IN1, IN3 and IN5.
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
                // Position 30 → code 31 = 0b11111: all five inputs high, the last five-bit code.
                case 30:
                    p111Position.IN1 = 1;
                    p111Position.IN2 = 1;
                    p111Position.IN3 = 1;
                    p111Position.IN4 = 1;
                    p111Position.IN5 = 1;
                    break;
            }
        }

        public override string GetProgramTitle()
        {
            // The title is a resource text, so it follows the application's language.
            return ResourceTexts.P111;
        }

        /// <summary>
        /// Drive status polling is turned off for the whole write sequence and turned back on at
        /// the end. An exception inside the try block is shown as a single error and does not skip
        /// turning polling back on.
        /// </summary>
        public override void LoadProgram()
        {
            // Turned off before base.LoadProgram, so polling stays off for the base work as well
            // as the writes below.
            Statusbar.Instance.CanPoolDriveInformation = false;

            base.LoadProgram();

            // With no controller nothing is written, but polling is still turned back on at the
            // end.
            if (_motionController != null)
            {
                try
                {
                    // A drive already in DRIVE_READY or OPERATION_ENABLED keeps its state. Any
                    // other state is moved to READY_TO_SWITCH_ON before the registers are written.
                    var state = _motionController.getCurrentState();
                    // The state is read once before any write, and the sequence does not check it
                    // again.
                    if (state != EStateMachineStatusManaged.STATE_MACHINE_STATUS_DRIVE_READY &&
                        state != EStateMachineStatusManaged.STATE_MACHINE_STATUS_OPERATION_ENABLED)
                    {
                        // Only states other than the two listed are changed. A drive in
                        // OPERATION_ENABLED stays enabled while its registers are rewritten.
                        _motionController.setStateMachine(EStateMachineStatusManaged.STATE_MACHINE_STATUS_READY_TO_SWITCH_ON);
                    }

                    #region Write Register values in controller

                    // Continuous and peak torque go through the mNm torque conversion. The peak
                    // time is written unconverted.
                    WriteRegister("0x2702", "0x03", GetNativeCurrentFrom_mNm(_u32ContinuousTorque));
                    WriteRegister("0x2702", "0x01", GetNativeCurrentFrom_mNm(_dPeakTorque));
                    WriteRegister("0x2702", "0x02", _u16PeakTime.ToString());
                    // The window and threshold values are written as the text of the stored
                    // numbers, with no unit conversion.
                    WriteRegister("0x6067", "0x00", _dVelocityWindow.ToString());
                    WriteRegister("0x6068", "0x00", _u16VelocityWindowTime.ToString());
                    WriteRegister("0x6065", "0x00", _dVelocityThreshold.ToString());
                    WriteRegister("0x6066", "0x00", _u16VelocityThresholdTime.ToString());
                    // Maximum current is the only limit here that goes through
                    // currentValueToRated.
                    WriteRegister("0x6073", "0x00", GetNativeCurrentFrom_mA(_dMaxCurrent));
                    // Temperature and voltage limits are written as the stored thousandths, not as
                    // the whole units the properties show.
                    WriteRegister("0x20C2", "0x02", _dMaximumSWTemperature.ToString());
                    WriteRegister("0x20C2", "0x03", _dMinimumSWTemperature.ToString());
                    WriteRegister("0x2101", "0x02", _dMaximumSWVoltage.ToString());
                    WriteRegister("0x2101", "0x03", _dMinimumSWVoltage.ToString());
                    // The gains follow the limits and come before the category reads.
                    WriteRegister("0x2500", "0x01", _u32ProportionalGain.ToString());
                    WriteRegister("0x2500", "0x02", _u32IntegralGain.ToString());
                    WriteRegister("0x2500", "0x03", _u32DerivativeGain.ToString());

                    // The four categories are read back from the controller after the limit and
                    // gain writes and before the output, table and homing writes.
                    CategoryHelper.ReadParametersFromCategory(Category.Definition, _motionController);
                    CategoryHelper.ReadParametersFromCategory(Category.Automatic, _motionController);
                    CategoryHelper.ReadParametersFromCategory(Category.DrivingModes, _motionController);
                    CategoryHelper.ReadParametersFromCategory(Category.PositionProfile, _motionController);

                    #region Outputs

                    // Only the first checked output type, tested in order 5 to 9, is written. If
                    // none is checked, 0x2C00/0x01..0x05 are left unchanged. Subindex 0x01 holds
                    // the type number. Types 7 and 8 use 0x04 and 0x05, and type 9 uses only 0x02.
                    // Subindices a type does not use are written as 0.
                    if (_outputsViewModel.IsType5Checked)
                    {
                        // Type 5 writes its number and zeros in 0x02 to 0x05.
                        WriteRegister("0x2C00", "0x01", "5");
                        WriteRegister("0x2C00", "0x02", "0");
                        WriteRegister("0x2C00", "0x03", "0");
                        WriteRegister("0x2C00", "0x04", "0");
                        WriteRegister("0x2C00", "0x05", "0");
                    }
                    else if (_outputsViewModel.IsType6Checked)
                    {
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
                        // 0x04 gets the PWM frequency as counts. Example: 1000 Hz with 20000 in
                        // 0x2A0B/0x01 gives 20. 0x05 gets the torque converted as mNm.
                        WriteRegister("0x2C00", "0x04", GetActiveCountsFrom_Hz(_outputsViewModel.T7O2PWMFreq));
                        WriteRegister("0x2C00", "0x05", GetNativeTorqueFrom_mNm(_outputsViewModel.T7O2S2Torque));
                    }
                    else if (_outputsViewModel.IsType8Checked)
                    {
                        WriteRegister("0x2C00", "0x01", "8");
                        WriteRegister("0x2C00", "0x02", "0");
                        WriteRegister("0x2C00", "0x03", "0");
                        // Type 8 fills the same two subindices as type 7 from its own T8 values.
                        WriteRegister("0x2C00", "0x04", GetActiveCountsFrom_Hz(_outputsViewModel.T8O2PWMFreq));
                        WriteRegister("0x2C00", "0x05", GetNativeTorqueFrom_mNm(_outputsViewModel.T8O2S2Torque));
                    }
                    else if (_outputsViewModel.IsType9Checked)
                    {
                        WriteRegister("0x2C00", "0x01", "9");
                        // Type 9 converts its pulse length from microseconds. Example: 500 µs with
                        // 20000 in 0x2A1F/0x01 gives 10.
                        WriteRegister("0x2C00", "0x02", GetActiveCountsFrom_us(_outputsViewModel.T9O1Pulse));
                        WriteRegister("0x2C00", "0x03", "0");
                        WriteRegister("0x2C00", "0x04", "0");
                        WriteRegister("0x2C00", "0x05", "0");
                    }

                    #endregion

                    // Written after the output block and before the table: 65535, or 65503 when
                    // the homing switch status is false.
                    WriteRegister("0x2A02", "0x01", GetPolarityDriverValue());
                    // Subindex 0x1E holds the count, and the table entries start at the next
                    // subindex, 0x1F.
                    WriteRegister("0x2C00", "0x1E", NumberOfPositions.ToString());

                    // This loop expects P111Positions to hold exactly NumberOfPositions + 2 rows.
                    // That holds as long as the list is only replaced through the
                    // NumberOfPositions setter.
                    for (int i = 0; i < NumberOfPositions; i++)
                    {
                        // Position n (1-based, i = n - 1 here) uses four subindices starting at
                        // 0x1F + 4*i: position, speed, acceleration, deceleration. Position 1 uses
                        // 0x1F..0x22 and position 30 uses 0x93..0x96. P111Positions is offset by 2
                        // because rows 0 and 1 are the fixed Stop and Start Homing rows, so their
                        // null motion values are never cast here. "X2" gives two hex digits for up
                        // to 56 positions, since 0x1F + 4*55 + 3 = 0xFE.
                        WriteRegister("0x2C00", "0x" + (31 + i * 4).ToString("X2"), (Math.Round((double)P111Positions[i + 2].PositionPulses, 0)).ToString());
                        // Speed is rounded to whole rpm before conversion, so 1000.4 is converted
                        // as 1000. The converted value itself is not rounded.
                        WriteRegister("0x2C00", "0x" + (32 + i * 4).ToString("X2"), GetNativeVelocityFrom_rpm(Math.Round((double)P111Positions[i + 2].Speed, 0)).ToString());
                        // Acceleration is rounded first, then converted as rpm/s.
                        WriteRegister("0x2C00", "0x" + (33 + i * 4).ToString("X2"), GetNativeAccelerationFrom_rpm_s(Math.Round((double)P111Positions[i + 2].Acceleration, 0)).ToString());
                        // Deceleration goes through the acceleration converter too, at the fourth
                        // subindex of the group.
                        WriteRegister("0x2C00", "0x" + (34 + i * 4).ToString("X2"), GetNativeAccelerationFrom_rpm_s(Math.Round((double)P111Positions[i + 2].Deceleration, 0)).ToString());
                    }

                    #region Homing

                    // As with the outputs, only the first checked homing option is written. If
                    // none is checked, nothing from 0x0A to 0x10 is written. Subindex 0x0A holds
                    // the mode: 1 for option 1; for option n ≥ 2 it is 2(n - 1), plus 1 when
                    // HomingDirectionRotation is true. Example: option 4 gives 6 or 7.
                    if (_isHoming1Checked)
                    {
                        // Option 1 writes mode 1 and clears every other homing subindex, including
                        // both offsets.
                        WriteRegister("0x2C00", "0x0A", "1");
                        WriteRegister("0x2C00", "0x0B", "0");
                        WriteRegister("0x2C00", "0x0C", "0");
                        WriteRegister("0x2C00", "0x0D", "0");
                        WriteRegister("0x2C00", "0x0E", "0");
                        WriteRegister("0x2C00", "0x0F", "0");
                        WriteRegister("0x2C00", "0x10", "0");
                    }
                    else if (_isHoming2Checked)
                    {
                        // Option 2 gives mode 2, or 3 when HomingDirectionRotation is true.
                        var x1RotationDirection = _homingDirectionRotation ? "3" : "2";
                        WriteRegister("0x2C00", "0x0A", x1RotationDirection);
                        // Only the first offset is used. 0x0C is written as 0 below.
                        WriteRegister("0x2C00", "0x0B", _homingOffset1.ToString());
                        WriteRegister("0x2C00", "0x0C", "0");
                        // Speed and torque are converted here without rounding.
                        WriteRegister("0x2C00", "0x0D", GetNativeVelocityFrom_rpm(_homingSpeed));
                        WriteRegister("0x2C00", "0x0E", GetNativeTorqueFrom_mNm(_homingTorque));
                        // The maximum time is multiplied by 1000 and rounded, so the default 300
                        // is written as 300000.
                        WriteRegister("0x2C00", "0x0F", Math.Round(_homingMaxTime * 1000, 0).ToString());
                        // Options 2 and 3 have no approach speed, so 0x10 is cleared.
                        WriteRegister("0x2C00", "0x10", "0");
                    }
                    else if (_isHoming3Checked)
                    {
                        // Option 3 gives mode 4 or 5 and writes both offsets.
                        var x2RotationDirection = _homingDirectionRotation ? "5" : "4";
                        WriteRegister("0x2C00", "0x0A", x2RotationDirection);
                        WriteRegister("0x2C00", "0x0B", _homingOffset1.ToString());
                        WriteRegister("0x2C00", "0x0C", _homingOffset2.ToString());
                        WriteRegister("0x2C00", "0x0D", GetNativeVelocityFrom_rpm(_homingSpeed));
                        WriteRegister("0x2C00", "0x0E", GetNativeTorqueFrom_mNm(_homingTorque));
                        WriteRegister("0x2C00", "0x0F", Math.Round(_homingMaxTime * 1000, 0).ToString());
                        WriteRegister("0x2C00", "0x10", "0");
                    }
                    else if (_isHoming4Checked)
                    {
                        // Option 4 gives mode 6 or 7 and is the first to write the approach speed
                        // to 0x10.
                        var x2x1RotationDirection = _homingDirectionRotation ? "7" : "6";
                        WriteRegister("0x2C00", "0x0A", x2x1RotationDirection);
                        WriteRegister("0x2C00", "0x0B", _homingOffset1.ToString());
                        WriteRegister("0x2C00", "0x0C", _homingOffset2.ToString());
                        WriteRegister("0x2C00", "0x0D", GetNativeVelocityFrom_rpm(_homingSpeed));
                        WriteRegister("0x2C00", "0x0E", GetNativeTorqueFrom_mNm(_homingTorque));
                        WriteRegister("0x2C00", "0x0F", Math.Round(_homingMaxTime * 1000, 0).ToString());
                        WriteRegister("0x2C00", "0x10", GetNativeVelocityFrom_rpm(_approachSpeed));
                    }
                    else if (_isHoming5Checked)
                    {
                        // Option 5 gives mode 8 or 9, with the same fields as option 4.
                        var x3x1RotationDirection = _homingDirectionRotation ? "9" : "8";
                        WriteRegister("0x2C00", "0x0A", x3x1RotationDirection);
                        WriteRegister("0x2C00", "0x0B", _homingOffset1.ToString());
                        WriteRegister("0x2C00", "0x0C", _homingOffset2.ToString());
                        WriteRegister("0x2C00", "0x0D", GetNativeVelocityFrom_rpm(_homingSpeed));
                        WriteRegister("0x2C00", "0x0E", GetNativeTorqueFrom_mNm(_homingTorque));
                        WriteRegister("0x2C00", "0x0F", Math.Round(_homingMaxTime * 1000, 0).ToString());
                        WriteRegister("0x2C00", "0x10", GetNativeVelocityFrom_rpm(_approachSpeed));
                    }
                    else if (_isHoming6Checked)
                    {
                        // Option 6 gives mode 10 or 11, with the same fields as option 4.
                        var x3x2x1RotationDirection = _homingDirectionRotation ? "11" : "10";
                        WriteRegister("0x2C00", "0x0A", x3x2x1RotationDirection);
                        WriteRegister("0x2C00", "0x0B", _homingOffset1.ToString());
                        WriteRegister("0x2C00", "0x0C", _homingOffset2.ToString());
                        WriteRegister("0x2C00", "0x0D", GetNativeVelocityFrom_rpm(_homingSpeed));
                        WriteRegister("0x2C00", "0x0E", GetNativeTorqueFrom_mNm(_homingTorque));
                        WriteRegister("0x2C00", "0x0F", Math.Round(_homingMaxTime * 1000, 0).ToString());
                        WriteRegister("0x2C00", "0x10", GetNativeVelocityFrom_rpm(_approachSpeed));
                    }

                    #endregion

                    // This order is kept: 0x2C10/0x03 is written, the parameters are committed,
                    // and only then is 0x2C10/0x01 written.
                    WriteRegister("0x2C10", "0x03", "6");
                    // Commits everything written above. The write to 0x2C10/0x01 comes after this
                    // commit.
                    _motionController.CommitParameters();

                    // The last write of the sequence. An exception anywhere above means it is
                    // never sent.
                    WriteRegister("0x2C10", "0x01", "6");

                    #endregion
                }
                catch (Exception exc)
                {
                    // Catching here lets the method reach the line that turns polling back on.
                    // Only the exception's message goes to the formatter.
                    MCManagerClass.ShowError("Error loading program." + Environment.NewLine + ErrorManager.GetFormattedErrorMessage(exc.Message));
                }
            }

            // Reached after success, after a caught error, and when there is no controller.
            Statusbar.Instance.CanPoolDriveInformation = true;
        }

        /// <summary>
        /// Voltages and temperatures are saved through their properties, so the file holds whole
        /// units (57, not 57000), and loading through the same properties multiplies them back by
        /// 1000. Numbers are written and parsed in the current culture's format, so a file is read
        /// back as written only under the same number format.
        /// </summary>
        public override void SaveApplicationSettings(XmlWriter xmlWriter)
        {
            // Saved through the property, so the file holds whatever text ProjectName has.
            xmlWriter.WriteElementString("ProjectName", ProjectName);
            xmlWriter.WriteElementString("NumberOfPositions", NumberOfPositions.ToString());
            // Starts at 2 to skip the Stop and Start Homing rows. Element suffixes are list
            // indices, so 30 positions are saved as Position2..Position31, Speed2..Speed31, and so
            // on.
            for (int i = 2; i < _p111Positions.Count; i++)
            {
                // .Value throws InvalidOperationException if a row's value is null. Rows from
                // index 2 get values in UpdatePositions.
                xmlWriter.WriteElementString("Position" + i, _p111Positions[i].PositionPulses.Value.ToString());
                xmlWriter.WriteElementString("Speed" + i, _p111Positions[i].Speed.Value.ToString());
                xmlWriter.WriteElementString("Acceleration" + i, _p111Positions[i].Acceleration.Value.ToString());
                xmlWriter.WriteElementString("Deceleration" + i, _p111Positions[i].Deceleration.Value.ToString());
            }
            // bool.ToString writes "True" or "False", which bool.Parse reads back.
            xmlWriter.WriteElementString("IsIN6HighActive", IsIN6HighActive.ToString());
            // All six homing flags are saved, not just the chosen one, so the file keeps the exact
            // checkbox state.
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
            xmlWriter.WriteElementString("ApproachSpeed", ApproachSpeed.ToString());
            xmlWriter.WriteElementString("HomingMaxTime", HomingMaxTime.ToString());
            xmlWriter.WriteElementString("HomingDirectionRotation", HomingDirectionRotation.ToString());

            // All five output flags are saved, and on load each is set on its own.
            xmlWriter.WriteElementString("OutputIsType5Checked", _outputsViewModel.IsType5Checked.ToString());
            xmlWriter.WriteElementString("OutputIsType6Checked", _outputsViewModel.IsType6Checked.ToString());
            xmlWriter.WriteElementString("OutputIsType7Checked", _outputsViewModel.IsType7Checked.ToString());
            xmlWriter.WriteElementString("OutputIsType8Checked", _outputsViewModel.IsType8Checked.ToString());
            xmlWriter.WriteElementString("OutputIsType9Checked", _outputsViewModel.IsType9Checked.ToString());
            // Values of every type are saved, even for types that are not checked.
            xmlWriter.WriteElementString("OutputT7O2PWMFreq", _outputsViewModel.T7O2PWMFreq.ToString());
            xmlWriter.WriteElementString("OutputT7O2S2Torque", _outputsViewModel.T7O2S2Torque.ToString());
            xmlWriter.WriteElementString("OutputT8O2PWMFreq", _outputsViewModel.T8O2PWMFreq.ToString());
            xmlWriter.WriteElementString("OutputT8O2S2Torque", _outputsViewModel.T8O2S2Torque.ToString());
            xmlWriter.WriteElementString("OutputT9O1Pulse", _outputsViewModel.T9O1Pulse.ToString());

            // The limits are saved through their properties, in the units the properties show.
            xmlWriter.WriteElementString("ContinuousTorque", ContinuousTorque.ToString());
            xmlWriter.WriteElementString("PeakTorque", PeakTorque.ToString());
            xmlWriter.WriteElementString("PeakTime", PeakTime.ToString());
            xmlWriter.WriteElementString("PositionWindow", PositionWindow.ToString());
            xmlWriter.WriteElementString("PositionWindowTime", PositionWindowTime.ToString());
            xmlWriter.WriteElementString("PositionThreshold", PositionThreshold.ToString());
            xmlWriter.WriteElementString("PositionThresholdTime", PositionThresholdTime.ToString());
            xmlWriter.WriteElementString("MaxCurrent", MaxCurrent.ToString());
            // Whole units from the getters. For example, the default 8000 is saved as 8.
            xmlWriter.WriteElementString("MinimumSWVoltage", MinimumSWVoltage.ToString());
            xmlWriter.WriteElementString("MaximumSWVoltage", MaximumSWVoltage.ToString());
            xmlWriter.WriteElementString("MinimumSWTemperature", MinimumSWTemperature.ToString());
            xmlWriter.WriteElementString("MaximumSWTemperature", MaximumSWTemperature.ToString());
            // Gains are unsigned integers and are read back with uint.Parse.
            xmlWriter.WriteElementString("ProportionalGain", ProportionalGain.ToString());
            xmlWriter.WriteElementString("IntegralGain", IntegralGain.ToString());
            xmlWriter.WriteElementString("DerivativeGain", DerivativeGain.ToString());
        }

        /// <summary>
        /// Reads elements until the reader lands on an end tag. NumberOfPositions has to be read
        /// before the Position/Speed/Acceleration/Deceleration elements, because changing the count
        /// rebuilds the table and overwrites any values already loaded. SaveApplicationSettings
        /// writes the count first.
        /// </summary>
        public override void LoadApplicationSettings(XmlReader xmlReader)
        {
            while (xmlReader.NodeType != XmlNodeType.EndElement)
            {
                xmlReader.Read();
                if (xmlReader.Name == "ProjectName")
                {
                    // Assigned through the property, so a change notification is raised.
                    ProjectName = GetValueForNode(xmlReader);
                }
                else if (xmlReader.Name == "NumberOfPositions")
                {
                    // int.Parse rejects text such as "30.0", which throws FormatException.
                    NumberOfPositions = int.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "IsIN6HighActive")
                {
                    // bool.Parse ignores case, so "true" and "True" both load.
                    IsIN6HighActive = bool.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "IsHoming1Checked")
                {
                    // Each homing flag is set on its own. If a file has more than one true,
                    // LoadProgram uses the lowest-numbered.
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
                else if (xmlReader.Name == "IsHoming4Checked")
                {
                    IsHoming4Checked = bool.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "IsHoming5Checked")
                {
                    IsHoming5Checked = bool.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "IsHoming6Checked")
                {
                    IsHoming6Checked = bool.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "HomingSwitchStatus")
                {
                    // Restores the bit 5 choice that GetPolarityDriverValue applies on the next
                    // LoadProgram.
                    HomingSwitchStatus = bool.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "HomingOffset1")
                {
                    // Offsets are whole numbers, so int.Parse throws on a fraction such as "1.5".
                    HomingOffset1 = int.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "HomingOffset2")
                {
                    HomingOffset2 = int.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "HomingSpeed")
                {
                    // double.Parse uses the current culture, matching the ToString used when
                    // saving.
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
                    // Output flags are set directly on the outputs view model. If several load as
                    // true, LoadProgram writes the first of 5 to 9.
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
                    // The per-type values are restored whether or not their type is checked.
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
                    // uint.Parse throws OverflowException for negative text such as "-1".
                    ContinuousTorque = uint.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "PeakTorque")
                {
                    PeakTorque = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "PeakTime")
                {
                    // ushort.Parse throws OverflowException for values above 65535.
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
                    // Through the property, so the saved whole units are multiplied by 1000. For
                    // example, 8 becomes 8000.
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
                    // Parsed as uint, matching the unsigned property type.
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
                // These checks run on every pass, whether or not a named setting matched on the
                // same node. Element names carry the list index, so "Position2" fills the first
                // real position. Names whose index is at or beyond the current row count are
                // ignored.
                for (int i = 2; i < _p111Positions.Count; i++)
                {
                    // The names compared are built from the current row count, so the table must
                    // already have its final size.
                    if (xmlReader.Name == ("Position" + i))
                    {
                        // Only the value is replaced. The row's IN bits and its label stay as
                        // UpdatePositions made them.
                        _p111Positions[i].PositionPulses = double.Parse(GetValueForNode(xmlReader));
                    }
                    else if (xmlReader.Name == ("Speed" + i))
                    {
                        _p111Positions[i].Speed = double.Parse(GetValueForNode(xmlReader));
                    }
                    else if (xmlReader.Name == ("Acceleration" + i))
                    {
                        _p111Positions[i].Acceleration = double.Parse(GetValueForNode(xmlReader));
                    }
                    else if (xmlReader.Name == ("Deceleration" + i))
                    {
                        _p111Positions[i].Deceleration = double.Parse(GetValueForNode(xmlReader));
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the last text node seen before the element's end tag, then reads once more so the
        /// reader sits on the node after that end tag. If no text node is found, the empty string
        /// is returned and the callers' Parse calls throw FormatException.
        /// </summary>
        private string GetValueForNode(XmlReader xmlReader)
        {
            // Stays empty if the element has no text node before its end tag.
            var value = string.Empty;
            while (xmlReader.NodeType != XmlNodeType.EndElement)
            {
                // Keeps reading until an end tag. For an element with text, that end tag is the
                // element's own.
                xmlReader.Read();
                if (xmlReader.NodeType == XmlNodeType.Text)
                {
                    // Overwritten on each text node, so only the last one is returned.
                    value = xmlReader.Value;
                }
            }

            // Moves past the end tag, so the caller's next check sees the following node.
            xmlReader.Read();

            return value;
        }
    }
}
