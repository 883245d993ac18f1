/*
 * Backs a WPF panel that runs one drive in profile velocity mode and edits its motion settings.
 * Most properties convert between the drive's native values and user units through the
 * controller's UnitsConverter. Getters read ConfigHelperSync, while setters store into
 * ConfigHelper and write the whole settings category to the drive. OnEnableMotor starts a
 * background loop that switches the drive to Operation Enabled and resends the target whenever the
 * native target field changes. OnDisableMotor cancels that loop, and its completion handler then
 * resets buttons and indicators on the UI thread. A second worker, started by Load and cancelled
 * by Unload, reads voltage and temperature once and then polls actual velocity.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using MCLIB_NET;
using MCManager.Models;
using MCManager.Models.Enums;
using MCManager.ViewModels.ViewHelpers;
using MCTools.Models.Motion;
using Microsoft.Practices.Prism.Commands;
using Telerik.Windows.Controls;
using MCTools.Models;
using System.Linq;
using MCManager;

namespace MCTools.ViewModels
{
    /// <summary>
    /// Property notifications go through the base class's OnPropertyChanged. Many getters are
    /// computed, so their names are raised from other members, such as UpdateUI, the settings
    /// handlers and the workers, and not from a setter of their own.
    /// </summary>
    public class VelocityViewModel : ViewModelBase, IMotionViewModel
    {
        #region Const
        /// <summary>
        /// The profile loop sleeps this long between checks for a changed target or cancellation.
        /// </summary>
        private const int PROFILE_VELOCITY_POLLING_ms = 150;
        /// <summary>
        /// Read only by SetNewTargetVelocity, which sleeps this long after each target write when
        /// _isCANNode is false.
        /// </summary>
        private const int ENOUGH_TIME_TO_RECEIVE_THE_NEXT_STATUSWORD_CHANGE_AFTER_INHIBIT_TIME = 150;

        /// <summary>
        /// Also used as the 1000 divisor that scales voltage and temperature readings.
        /// </summary>
        private const double DEFAULT_VELOCITY_INCREMENT = 1000.0;

        /// <summary>
        /// Single-bit masks for status word bits 10 to 13. Each is tested as (value &amp; mask) ==
        /// mask, so a bit counts as set whatever the other bits hold.
        /// </summary>
        private const long BIT_10_MASK = 0x400;
        private const long BIT_11_MASK = 0x800;
        private const long BIT_12_MASK = 0x1000;
        private const long BIT_13_MASK = 0x2000;
        #endregion

        #region Fields
        /// <summary>
        /// The drive that every object read and write, settings write and unit conversion in this
        /// class goes through. It is assigned once, in the constructor.
        /// </summary>
        private MotionController _motionController;

        /// <summary>
        /// Gates StatusWordNotificationReceived and chooses MotorDisabledBackground. OnEnableMotor
        /// sets it, and only WorkerProfileVelocityWorkCompleted clears it.
        /// </summary>
        private bool _isMotorEnabled;

        /// <summary>
        /// Backs IsDisableMotorEnabled. It stays false until the first enable, because the
        /// constructor leaves it at its default.
        /// </summary>
        private bool _isDisableMotorEnabled;

        /// <summary>
        /// Backs IsEnableMotorEnabled. The constructor sets it true, OnEnableMotor clears it, and
        /// OnDisableMotor and the profile completion handler set it again.
        /// </summary>
        private bool _isEnableMotorEnabled;

        /// <summary>
        /// Runs the profile velocity loop. OnEnableMotor starts it only when it is idle and
        /// OnDisableMotor cancels it, so at most one loop sends targets at a time.
        /// </summary>
        private BackgroundWorker _bWorkerProfileVelocity;

        /// <summary>
        /// Polls actual velocity. Load starts it and Unload cancels it. Its completion handler
        /// restarts it when a Load arrived while it was still running.
        /// </summary>
        private BackgroundWorker _bWorkerActualVelocity;

        /// <summary>
        /// Target in native drive units. The UI thread writes it through TargetVelocity, and the
        /// profile worker reads it on each loop pass and again inside SetNewTargetVelocity.
        /// </summary>
        private double _dTargetVelocity;

        /// <summary>
        /// Actual velocity in native units. The polling worker writes it directly, bypassing the
        /// ActualVelocity setter, and raises the same notifications itself.
        /// </summary>
        private double _dActualVelocity;

        private string _sActualVelocity;

        /// <summary>
        /// Backs sZeros, the zero padding shown before the actual velocity text. It is rewritten on
        /// every read of sActualPosition.
        /// </summary>
        private string _sZeros;

        /// <summary>
        /// Step for the increase and decrease commands, kept in native units. It starts at 1000
        /// native and SaveConfiguration persists it as native, so the step shown in user units
        /// follows the current unit choice.
        /// </summary>
        private double _dVelocityIncrement;

        /// <summary>
        /// Changed only through IsActualPositionNegative by the sActualPosition getter, and read by
        /// NegativeBackground.
        /// </summary>
        private bool _isActualVelocityNegative;

        /// <summary>
        /// Load sets this when the polling worker is still busy. WorkerActualVelocityWorkCompleted
        /// then clears it and starts a new run.
        /// </summary>
        private bool _mustStartActualVelocityPolling;

        /// <summary>
        /// Chosen once, by InitializeVariables. While it is false, each target write is followed by
        /// an extra settle delay.
        /// </summary>
        private bool _isCANNode;

        /// <summary>
        /// These four flags are written by StatusWordNotificationReceived and cleared by
        /// WorkerProfileVelocityWorkCompleted. Only the background brush getters read them.
        /// </summary>
        private bool _isTargetReached; // bit 10

        private bool _isInternalLimitActive; // bit 11

        private bool _isMotorMoving; // bit 12

        private bool _isFollowingErrorActive; // bit 13

        /// <summary>
        /// SaveConfiguration persists it as the second line, after the increment.
        /// </summary>
        private bool _isAdditionalVelocityParametetersExpanded;

        /// <summary>
        /// Its Worker is started by selecting tab 0 and by OnEnableMotor. It is cancelled by
        /// OnDisableMotor, by Unload and by choosing another tab. Pause and play drive its
        /// _bWorkerScopePosition instead.
        /// </summary>
        private MotionScopeModel _motionScopeModel;

        /// <summary>
        /// Native reading divided by 1000 and rounded to one decimal. It is set once per polling
        /// run.
        /// </summary>
        private double _dDriveVoltage;

        /// <summary>
        /// Like _dDriveVoltage, it is read once when a polling run starts.
        /// </summary>
        private double _dDriveTemperature;

        /// <summary>
        /// Its Worker is started from the TargetVelocity getter while tab 1 is selected. It is
        /// cancelled when tab 0 is chosen, or by Unload while another tab is shown.
        /// </summary>
        private MotionMonitoringModel _motionMonitoringModel;

        /// <summary>
        /// Set in the constructor, and nothing else in this class changes it.
        /// </summary>
        private string _targetReachText;

        /// <summary>
        /// OnEnableMotor reads this so that enabling the motor does not restart a paused scope.
        /// </summary>
        private bool _scopePaused;

        /// <summary>
        /// Starts at 0, so assigning 0 to TabSelectedIndex before any other tab does nothing, and
        /// the scope worker is not started by that assignment.
        /// </summary>
        private int _selectedIndex;
        #endregion

        #region Properties
        /// <summary>
        /// Set to this instance by the constructor and never changed here.
        /// </summary>
        public VelocityViewModel ScopeDataContext { get; set; }

        /// <summary>
        /// Wires the commands and both workers, builds the scope and monitoring models for objects
        /// 0x606C, 0x60FF and 0x606B, and hooks the shared status bar. It neither subscribes to
        /// controller settings nor starts a worker. Load does those, and the scope and monitoring
        /// workers wait for a tab change or an enable.
        /// </summary>
        public VelocityViewModel(MotionController motionController)
        {
            // Variables
            _motionController = motionController;
            // Sets the CAN flag and the default increment. It reads the controller's online
            // device, and any exception there is swallowed inside.
            InitializeVariables();

            // Commands 
            EnableMotorCommand = new DelegateCommand<object>(OnEnableMotor);
            DisableMotorCommand = new DelegateCommand<object>(OnDisableMotor);
            IncreaseVelocityCommand = new DelegateCommand<object>(OnIncreaseVelocity);
            DecreaseVelocityCommand = new DelegateCommand<object>(OnDecreaseVelocity);
            ResetScopeCommand = new DelegateCommand<object>(OnResetScope);
            PauseScopeCommand = new DelegateCommand<object>(OnPauseScope);
            PlayScopeCommand = new DelegateCommand<object>(OnPlayScope);

            // Workers
            _bWorkerProfileVelocity = new BackgroundWorker();
            // BackgroundWorker throws InvalidOperationException from CancelAsync unless
            // WorkerSupportsCancellation is true. The CancelAsync calls on these two workers are
            // guarded by that flag.
            _bWorkerProfileVelocity.DoWork += WorkerProfileVelocityDoWork;
            _bWorkerProfileVelocity.WorkerSupportsCancellation = true;
            // RunWorkerCompleted runs after every exit from DoWork, including the error path, and
            // it is where the motor flags are cleared.
            _bWorkerProfileVelocity.RunWorkerCompleted += WorkerProfileVelocityWorkCompleted;

            _bWorkerActualVelocity = new BackgroundWorker();
            _bWorkerActualVelocity.DoWork += WorkerActualVelocityDoWork;
            _bWorkerActualVelocity.WorkerSupportsCancellation = true;
            // This completion handler carries out a restart that Load deferred.
            _bWorkerActualVelocity.RunWorkerCompleted += WorkerActualVelocityWorkCompleted;

            // Auxiliary variables
            _mustStartActualVelocityPolling = false;
            _isTargetReached = false;
            _isInternalLimitActive = false;
            _isMotorMoving = false;
            _isFollowingErrorActive = false;
            _isEnableMotorEnabled = true;

            ScopeDataContext = this;
            // The scope and monitoring models both use actual velocity 0x606C, target 0x60FF and
            // demand 0x606B, in velocity units.
            _motionScopeModel = new MotionScopeModel(_motionController, "0x606C", "0x60FF", "0x606B", RegisterType.Velocity);
            // Assigned through the property, so a change notification is raised. The scope model
            // above is assigned to its field directly.
            MotionMonitoringModel = new MotionMonitoringModel(_motionController, "0x606C", "0x60FF", "0x606B", RegisterType.Velocity);
            
            // Both stay 0 until the polling worker's first read after Load.
            _dDriveVoltage = 0;
            _dDriveTemperature = 0;

            // Removing the handler before adding it keeps this model's handler on the shared
            // status bar from being added twice. Each status bar change is re-raised under the
            // same name.
            Statusbar.Instance.PropertyChanged -= StatusBar_PropertyChanged;
            Statusbar.Instance.PropertyChanged += StatusBar_PropertyChanged;

            _sActualVelocity = "";
            _isActualVelocityNegative = false;
            // This is the initial padding. The sActualPosition getter recomputes it on every read.
            _sZeros = "000000000";

            _targetReachText = "\uF111" + " TARGET VELOCITY REACH";
            _scopePaused = false;
        }

        /// <summary>
        /// Set by the pause and play commands.
        /// </summary>
        public bool ScopePaused
        {
            get
            {
                return _scopePaused;
            }
            set
            {
                _scopePaused = value;
                OnPropertyChanged("ScopePaused");
            }
        }

        public string TargetReachText
        {
            get
            {
                return _targetReachText;
            }
            set
            {
                _targetReachText = value;
                OnPropertyChanged("TargetReachText");
            }
        }

        /// <summary>
        /// The setter does not refresh MotorDisabledBackground. The completion handler and the
        /// status word handler raise that name separately.
        /// </summary>
        public bool IsMotorEnabled
        {
            get
            {
                return _isMotorEnabled;
            }
            set
            {
                _isMotorEnabled = value;
                OnPropertyChanged("IsMotorEnabled");
            }
        }

        public bool IsDisableMotorEnabled
        {
            get
            {
                return _isDisableMotorEnabled;
            }
            set
            {
                _isDisableMotorEnabled = value;
                OnPropertyChanged("IsDisableMotorEnabled");
            }
        }

        /// <summary>
        /// Set from the polling worker's thread, so its change notification is raised off the UI
        /// thread.
        /// </summary>
        public double DriveVoltage
        {
            get
            {
                return _dDriveVoltage;
            }
            set
            {
                _dDriveVoltage = value;
                OnPropertyChanged("DriveVoltage");
            }
        }

        public double DriveTemperature
        {
            get
            {
                return _dDriveTemperature;
            }
            set
            {
                _dDriveTemperature = value;
                OnPropertyChanged("DriveTemperature");
            }
        }

        public bool IsEnableMotorEnabled
        {
            get
            {
                return _isEnableMotorEnabled;
            }
            set
            {
                _isEnableMotorEnabled = value;
                OnPropertyChanged("IsEnableMotorEnabled");
            }
        }

        /// <summary>
        /// Exposes _dTargetVelocity in the current user units. Setting it does not write to the
        /// drive. A running profile loop picks up the new native value on its next pass, within
        /// about 150 ms.
        /// </summary>
        public double TargetVelocity
        {
            get
            {
                // Reading TargetVelocity on tab 1 starts the monitoring worker if it is idle, so a
                // binding refresh has that side effect.
                if (!MotionMonitoringModel.Worker.IsBusy && this.TabSelectedIndex == 1)
                {
                    MotionMonitoringModel.Worker.RunWorkerAsync();
                }
                return _motionController.UnitsConverter.velocityNativeToUser(_dTargetVelocity, VelocityUnits);
            }
            set
            {
                // With the motor disabled, the value only waits here and becomes the first target
                // sent on the next enable.
                _dTargetVelocity = _motionController.UnitsConverter.velocityUserToNative(value, VelocityUnits);
                OnPropertyChanged("TargetVelocity");
            }
        }

        /// <summary>
        /// This is the sign of the actual velocity, set by the sActualPosition getter.
        /// </summary>
        public bool IsActualPositionNegative
        {
            get
            {
                return _isActualVelocityNegative;
            }
            set
            {
                _isActualVelocityNegative = value;
                OnPropertyChanged("IsActualPositionNegative");
            }
        }

        /// <summary>
        /// Switching to tab 0 stops monitoring and starts the scope. Any other tab stops the scope.
        /// Monitoring itself is started lazily from the TargetVelocity getter.
        /// </summary>
        public int TabSelectedIndex
        {
            get
            {
                return _selectedIndex;
            }
            set
            {
                // Only a real change has an effect, so assigning the current index again starts,
                // stops and raises nothing.
                if (_selectedIndex != value)
                {
                    if (value == 0)
                    {
                        if (this.MotionMonitoringModel.Worker.WorkerSupportsCancellation)
                        {
                            this.MotionMonitoringModel.Worker.CancelAsync();
                        }
                        // RunWorkerAsync throws InvalidOperationException on a busy
                        // BackgroundWorker, so starts in this class check IsBusy first.
                        if (!this.MotionScopeModel.Worker.IsBusy)
                        {
                            this.MotionScopeModel.Worker.RunWorkerAsync();
                        }
                    }
                    else if (this.MotionScopeModel.Worker.WorkerSupportsCancellation)
                    {
                        // Any index other than 0 stops the scope but does not start monitoring.
                        // Monitoring starts on the next TargetVelocity read.
                        this.MotionScopeModel.Worker.CancelAsync();
                    }
                    _selectedIndex = value;
                    // Raises "SelectedIndex", not this property's name.
                    OnPropertyChanged("SelectedIndex");
                }
            }
        }

        public MotionMonitoringModel MotionMonitoringModel
        {
            get
            {
                return _motionMonitoringModel;
            }
            set
            {
                _motionMonitoringModel = value;
                OnPropertyChanged("MotionMonitoringModel");
            }
        }

        /// <summary>
        /// Converts the native reading to user units on every read, so after a units change the new
        /// unit shows once UpdateUI raises this name.
        /// </summary>
        public double ActualVelocity
        {
            get
            {
                return _motionController.UnitsConverter.velocityNativeToUser(_dActualVelocity, VelocityUnits);
            }
            set
            {
                _dActualVelocity = _motionController.UnitsConverter.velocityUserToNative(value, VelocityUnits);
                OnPropertyChanged("ActualVelocity");
                // Raising sActualPosition makes bindings run its getter again, which refreshes the
                // sign flag and the zero padding.
                OnPropertyChanged("sActualPosition");
                OnPropertyChanged("IsActualPositionNegative");
            }
        }

        /// <summary>
        /// Padding text, written by the sActualPosition getter on each read.
        /// </summary>
        public string sZeros
        {
            get
            {
                return _sZeros;
            }
            set
            {
                _sZeros = value;
                OnPropertyChanged("sZeros");
            }
        }

        /// <summary>
        /// The status bar reports "N/A" when there is no fault, and that is shown as empty text.
        /// Any other message gets a warning glyph in front.
        /// </summary>
        public string FaultMessage
        {
            get
            {
                var msg = Statusbar.Instance.FaultMessage;
                // Only the exact text "N/A" counts as no fault. An empty message still gets the
                // prefix.
                if (msg == "N/A") msg = "";
                else msg = "\uF071" + " " + msg;
                return msg;
            }
        }

        /// <summary>
        /// The getter sets IsActualPositionNegative and sZeros and returns the absolute value. The
        /// zeros pad the text to 10 characters. For example, -1234.5 gives "1234.5", four zeros and
        /// the negative flag set.
        /// </summary>
        public string sActualPosition
        {
            get
            {
                var val = "";
                if (ActualVelocity < 0)
                {
                    IsActualPositionNegative = true;
                    // Negating gives the magnitude. ToString uses the current culture, so the
                    // decimal separator counts toward the 10-character width.
                    val = (ActualVelocity * -1).ToString();
                }
                else
                {
                    IsActualPositionNegative = false;
                    val = ActualVelocity.ToString();
                }

                // Text of 10 or more characters gets no padding. For example, "1234567.891" has 11
                // characters, so sZeros becomes empty.
                if (val.Length< 10)
                {
                    sZeros = "";
                    // Appends one zero per missing character. For example, "12.5" has 4
                    // characters, so it gets six zeros.
                    for (int i = 10 - val.Length; i > 0; i--)
                    {
                        sZeros += "0";
                    }
                }
                else
                {
                    sZeros = "";
                }
                return val;
            }
            // The setter stores a field the getter never reads. The getter always derives its text
            // from ActualVelocity.
            set
            {
                _sActualVelocity = value;
                OnPropertyChanged("sActualPosition");
            }
        }

        /// <summary>
        /// Green while bit 10 was last seen set, and the default brush otherwise.
        /// </summary>
        public Brush TargetPositionReachedBackground
        {
            get
            {
                if (!_isTargetReached)
                {
                    return LayoutValues.StatusBarBackgroundDefaultBrush;
                }
                return LayoutValues.StatusBarBackgroundCorporativeGreenBrush;
            }
        }

        /// <summary>
        /// This is the reverse of the other indicators: it is green while the motor is not enabled.
        /// </summary>
        public Brush MotorDisabledBackground
        {
            get
            {
                if (!_isMotorEnabled)
                {
                    return LayoutValues.StatusBarBackgroundCorporativeGreenBrush;
                }
                return LayoutValues.StatusBarBackgroundDefaultBrush;
            }
        }

        /// <summary>
        /// Follows the sign flag from the last sActualPosition read. For that reason the polling
        /// worker raises NegativeBackground after sActualPosition.
        /// </summary>
        public Brush NegativeBackground
        {
            get
            {
                if (!_isActualVelocityNegative)
                {
                    return LayoutValues.StatusBarBackgroundDefaultBrush;
                }
                return LayoutValues.StatusBarBackgroundCorporativeGreenBrush;
            }
        }

        public Brush InternalLimitBackground
        {
            get
            {
                if (!_isInternalLimitActive)
                {
                    return LayoutValues.StatusBarBackgroundDefaultBrush;
                }
                return LayoutValues.StatusBarBackgroundCorporativeGreenBrush;
            }
        }

        /// <summary>
        /// The only indicator that uses the red brush, shown while bit 12 is set.
        /// </summary>
        public Brush MotorMovingBackground
        {
            get
            {
                if (!_isMotorMoving)
                {
                    return LayoutValues.StatusBarBackgroundDefaultBrush;
                }
                return LayoutValues.StatusBarBackgroundRedBrush;
            }
        }

        public Brush FollowingErrorBackground
        {
            get
            {
                if (!_isFollowingErrorActive)
                {
                    return LayoutValues.StatusBarBackgroundDefaultBrush;
                }
                return LayoutValues.StatusBarBackgroundCorporativeGreenBrush;
            }
        }

        /// <summary>
        /// Converts the native step to user units on each read. The default step of 1000 native
        /// units is shown as whatever that converts to in the current unit.
        /// </summary>
        public double VelocityIncrement
        {
            get
            {
                return _motionController.UnitsConverter.velocityNativeToUser(_dVelocityIncrement, VelocityUnits);
            }
            set
            {
                _dVelocityIncrement = _motionController.UnitsConverter.velocityUserToNative(value, VelocityUnits);
                OnPropertyChanged("VelocityIncrement");
            }
        }

        public bool AdditionalVelocityParametetersExpanded
        {
            get
            {
                return _isAdditionalVelocityParametetersExpanded;
            }
            set
            {
                _isAdditionalVelocityParametetersExpanded = value;
                OnPropertyChanged("AdditionalVelocityParametetersExpanded");
            }
        }
        #endregion

        #region Convertion Properties
        /// <summary>
        /// The unit string passed to every velocityNativeToUser and velocityUserToNative call in
        /// this class.
        /// </summary>
        public string VelocityUnits
        {
            get
            {
                return _motionController.UnitsConverter.VelocityUnit;
            }
        }

        public bool IsIntegerVelocity
        {
            get
            {
                return _motionController.UnitsConverter.IsIntegerVelocity();
            }
        }

        /// <summary>
        /// The valid limit is the lower of the profiler maximum and the motor maximum speed,
        /// converted to user units.
        /// </summary>
        public double MaximumValidProfilerVelocity
        {
            get
            {
                // Compares native values before converting. For example, a profiler maximum of
                // 5000 and a motor maximum of 3000 give 3000, which is then converted to user
                // units.
                return _motionController.UnitsConverter.GetVelocityUserValue(Math.Min(_motionController.ConfigHelperSync.MotionLimitsSettings.MaximumProfilerVelocity, _motionController.ConfigHelperSync.MotorSettings.MaxMotorSpeed));
            }
        }

        public double NegativeMaximumValidProfilerVelocity
        {
            get
            {
                return -MaximumValidProfilerVelocity;
            }
        }

        /// <summary>
        /// Taken from the manager's current drive, not from _motionController. The polling worker
        /// uses this name to find the drive it reads voltage and temperature from.
        /// </summary>
        public string DriveName
        {
            get
            {
                return MCManagerClass.Instance.CurrentDriveInfo.Name;
            }
        }

        /// <summary>
        /// Falls back to the raw name when no online controller has that name.
        /// </summary>
        public string DisplayDriveName
        {
            get
            {
                string res = DriveName;
                MotionController mc = MCManagerClass.Instance.getOnlineMCByName(DriveName);
                if (mc != null)
                {
                    res = mc.DisplayName;
                }

                return res;
            }
        }

        public MotionScopeModel MotionScopeModel
        {
            get
            {
                return _motionScopeModel;
            }
            set
            {
                _motionScopeModel = value;
                OnPropertyChanged("MotionScopeModel");
            }
        }

        /// <summary>
        /// The setter raises no notification itself. The shown value refreshes when
        /// ConfigHelperSync.ProfilerSettings reports ProfileAcceleration, which
        /// ProfilerSettings_PropertyChanged forwards.
        /// </summary>
        public double ProfileAcceleration
        {
            get
            {
                return _motionController.UnitsConverter.GetAccelerationUserValue(_motionController.ConfigHelperSync.ProfilerSettings.ProfileAcceleration);
            }
            set
            {
                _motionController.ConfigHelper.ProfilerSettings.ProfileAcceleration = _motionController.UnitsConverter.GetAccelerationDriveValue(value);
                // Sends the whole Profiler category to the drive, not only this value.
                CategoryHelper.WriteParametersOfCategory(Category.Profiler, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.Profiler, _motionController));
            }
        }

        public string AccelerationUnits
        {
            get
            {
                return _motionController.UnitsConverter.AccelerationUnit;
            }
        }

        public bool IsIntegerAcceleration
        {
            get
            {
                return _motionController.UnitsConverter.IsIntegerAcceleration();
            }
        }

        public double MaximumAcceleration
        {
            get
            {
                return _motionController.UnitsConverter.accelerationNativeToUser(_motionController.ConfigHelperSync.MotionLimitsSettings.MaximumProfilerAcceleration, AccelerationUnits);
            }
        }

        public double MaximumDeceleration
        {
            get
            {
                return _motionController.UnitsConverter.accelerationNativeToUser(_motionController.ConfigHelperSync.MotionLimitsSettings.MaximumProfilerDeceleration, AccelerationUnits);
            }
        }

        /// <summary>
        /// Same read and write pattern as ProfileAcceleration, with the same category write.
        /// </summary>
        public double ProfileDeceleration
        {
            get
            {
                return _motionController.UnitsConverter.GetAccelerationUserValue(_motionController.ConfigHelperSync.ProfilerSettings.ProfileDeceleration);
            }
            set
            {
                _motionController.ConfigHelper.ProfilerSettings.ProfileDeceleration = _motionController.UnitsConverter.GetAccelerationDriveValue(value);
                CategoryHelper.WriteParametersOfCategory(Category.Profiler, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.Profiler, _motionController));
            }
        }

        /// <summary>
        /// Setting it writes the MotionLimits category and then clamps the target. For example,
        /// lowering the maximum to 2000 with a target of 2500 sets the target to 2000, while a
        /// target of -2500 stays as it is.
        /// </summary>
        public double MaximumProfilerVelocity
        {
            get
            {
                return _motionController.UnitsConverter.GetVelocityUserValue(_motionController.ConfigHelperSync.MotionLimitsSettings.MaximumProfilerVelocity);
            }
            set
            {
                _motionController.ConfigHelper.MotionLimitsSettings.MaximumProfilerVelocity = _motionController.UnitsConverter.GetVelocityDriveValue(value);
                CategoryHelper.WriteParametersOfCategory(Category.MotionLimits, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.MotionLimits, _motionController));

                // Lowering the maximum clamps a target above it down to the new limit. A negative
                // target is not raised by this clamp.
                TargetVelocity = Math.Min(TargetVelocity, MaximumProfilerVelocity);
            }
        }

        /// <summary>
        /// Both bounds come from one stored maximum, so they always mirror each other.
        /// </summary>
        public double NegativeMaximumProfilerVelocity
        {
            get
            {
                return -MaximumProfilerVelocity;
            }
            set
            {
                // Setting the negative bound writes its negation as the single symmetric maximum.
                MaximumProfilerVelocity = -value;
            }
        }

        public double MaximumMotorSpeed
        {
            get
            {
                return _motionController.UnitsConverter.GetVelocityUserValue(_motionController.ConfigHelperSync.MotorSettings.MaxMotorSpeed);
            }
        }

        /// <summary>
        /// Converts uint.MaxValue, the largest value a uint can hold, to user units.
        /// </summary>
        public double MaximumMotorSpeedValue
        {
            get
            {
                return _motionController.UnitsConverter.GetVelocityUserValue(uint.MaxValue);
            }
        }

        public double NegativeMaximumMotorSpeed
        {
            get
            {
                return -MaximumMotorSpeed;
            }
        }

        public string MaxVelocityWarningImage
        {
            get
            {
                return DriveConfigurationMessage.GetSeverityImageFromMessageContent(MessageContent.MaxPermissibleSpeedIsAboveMaxMotorSpeed);
            }
        }

        public Visibility MaxVelocityWarningVisibility
        {
            get
            {
                // The limit warning shows whenever the configuration holds a maximum permissible
                // speed warning.
                if (_motionController.ConfigHelper.Warnings.Where(message => message.MessageContent == MessageContent.MaxPermissibleSpeedIsAboveMaxMotorSpeed).Count() > 0)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        public string MaxVelocityWarningMessage
        {
            get
            {
                return MessageContent.MaxPermissibleSpeedIsAboveMaxMotorSpeed.GetLocalizedDescription();
            }
        }

        /// <summary>
        /// Same write pattern as the profiler settings, but it writes the MotionThresholds
        /// category.
        /// </summary>
        public double VelocityWindow
        {
            get
            {
                return _motionController.UnitsConverter.GetVelocityUserValue(_motionController.ConfigHelperSync.ThresholdsSettings.VelocityWindow);
            }
            set
            {
                _motionController.ConfigHelper.ThresholdsSettings.VelocityWindow = _motionController.UnitsConverter.GetVelocityDriveValue(value);
                CategoryHelper.WriteParametersOfCategory(Category.MotionThresholds, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.MotionThresholds, _motionController));
            }
        }

        /// <summary>
        /// Passed through without unit conversion. The ushort type limits it to 0 to 65535.
        /// </summary>
        public ushort VelocityWindowTime
        {
            get
            {
                return _motionController.ConfigHelperSync.ThresholdsSettings.VelocityWindowTime;
            }
            set
            {
                _motionController.ConfigHelper.ThresholdsSettings.VelocityWindowTime = value;
                CategoryHelper.WriteParametersOfCategory(Category.MotionThresholds, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.MotionThresholds, _motionController));
            }
        }

        public double VelocityThreshold
        {
            get
            {
                return _motionController.UnitsConverter.GetVelocityUserValue(_motionController.ConfigHelperSync.ThresholdsSettings.VelocityThreshold);
            }
            set
            {
                _motionController.ConfigHelper.ThresholdsSettings.VelocityThreshold = _motionController.UnitsConverter.GetVelocityDriveValue(value);
                CategoryHelper.WriteParametersOfCategory(Category.MotionThresholds, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.MotionThresholds, _motionController));
            }
        }

        public ushort VelocityThresholdTime
        {
            get
            {
                return _motionController.ConfigHelperSync.ThresholdsSettings.VelocityThresholdTime;
            }
            set
            {
                _motionController.ConfigHelper.ThresholdsSettings.VelocityThresholdTime = value;
                CategoryHelper.WriteParametersOfCategory(Category.MotionThresholds, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.MotionThresholds, _motionController));
            }
        }

        /// <summary>
        /// Raw drive gains, passed through without unit conversion. Each setter writes the whole
        /// PositionLoop category.
        /// </summary>
        public uint PositionProportionalGain
        {
            get
            {
                return _motionController.ConfigHelperSync.PositionLoopSettings.ProportionalGain;
            }
            set
            {
                _motionController.ConfigHelper.PositionLoopSettings.ProportionalGain = value;
                CategoryHelper.WriteParametersOfCategory(Category.PositionLoop, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.PositionLoop, _motionController));
            }
        }

        public uint PositionIntegralGain
        {
            get
            {
                return _motionController.ConfigHelperSync.PositionLoopSettings.IntegralGain;
            }
            set
            {
                _motionController.ConfigHelper.PositionLoopSettings.IntegralGain = value;
                CategoryHelper.WriteParametersOfCategory(Category.PositionLoop, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.PositionLoop, _motionController));
            }
        }

        public uint PositionDerivativeGain
        {
            get
            {
                return _motionController.ConfigHelperSync.PositionLoopSettings.DerivativeGain;
            }
            set
            {
                _motionController.ConfigHelper.PositionLoopSettings.DerivativeGain = value;
                CategoryHelper.WriteParametersOfCategory(Category.PositionLoop, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.PositionLoop, _motionController));
            }
        }

        public uint PositionIntegralAWGain
        {
            get
            {
                return _motionController.ConfigHelperSync.PositionLoopSettings.IntegralAWGain;
            }
            set
            {
                _motionController.ConfigHelper.PositionLoopSettings.IntegralAWGain = value;
                CategoryHelper.WriteParametersOfCategory(Category.PositionLoop, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.PositionLoop, _motionController));
            }
        }

        public uint PositionVelocityFFGain
        {
            get
            {
                return _motionController.ConfigHelperSync.PositionLoopSettings.VelocityFFGain;
            }
            set
            {
                _motionController.ConfigHelper.PositionLoopSettings.VelocityFFGain = value;
                CategoryHelper.WriteParametersOfCategory(Category.PositionLoop, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.PositionLoop, _motionController));
            }
        }

        public uint PositionAccelerationFFGain
        {
            get
            {
                return _motionController.ConfigHelperSync.PositionLoopSettings.AccelerationFFGain;
            }
            set
            {
                _motionController.ConfigHelper.PositionLoopSettings.AccelerationFFGain = value;
                CategoryHelper.WriteParametersOfCategory(Category.PositionLoop, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.PositionLoop, _motionController));
            }
        }

        public uint PositionIntegralLimit
        {
            get
            {
                return _motionController.ConfigHelperSync.PositionLoopSettings.IntegralLimit;
            }
            set
            {
                _motionController.ConfigHelper.PositionLoopSettings.IntegralLimit = value;
                CategoryHelper.WriteParametersOfCategory(Category.PositionLoop, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.PositionLoop, _motionController));
            }
        }

        /// <summary>
        /// The velocity loop gains follow the same pattern, written as the VelocityLoop category.
        /// </summary>
        public uint VelocityProportionalGain
        {
            get
            {
                return _motionController.ConfigHelperSync.VelocityLoopSettings.ProportionalGain;
            }
            set
            {
                _motionController.ConfigHelper.VelocityLoopSettings.ProportionalGain = value;
                CategoryHelper.WriteParametersOfCategory(Category.VelocityLoop, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.VelocityLoop, _motionController));
            }
        }

        public uint VelocityIntegralGain
        {
            get
            {
                return _motionController.ConfigHelperSync.VelocityLoopSettings.IntegralGain;
            }
            set
            {
                _motionController.ConfigHelper.VelocityLoopSettings.IntegralGain = value;
                CategoryHelper.WriteParametersOfCategory(Category.VelocityLoop, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.VelocityLoop, _motionController));
            }
        }

        public uint VelocityDerivativeGain
        {
            get
            {
                return _motionController.ConfigHelperSync.VelocityLoopSettings.DerivativeGain;
            }
            set
            {
                _motionController.ConfigHelper.VelocityLoopSettings.DerivativeGain = value;
                CategoryHelper.WriteParametersOfCategory(Category.VelocityLoop, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.VelocityLoop, _motionController));
            }
        }

        public uint VelocityIntegralAWGain
        {
            get
            {
                return _motionController.ConfigHelperSync.VelocityLoopSettings.IntegralAWGain;
            }
            set
            {
                _motionController.ConfigHelper.VelocityLoopSettings.IntegralAWGain = value;
                CategoryHelper.WriteParametersOfCategory(Category.VelocityLoop, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.VelocityLoop, _motionController));
            }
        }

        public uint VelocityAccelerationFFGain
        {
            get
            {
                return _motionController.ConfigHelperSync.VelocityLoopSettings.AccelerationFFGain;
            }
            set
            {
                _motionController.ConfigHelper.VelocityLoopSettings.AccelerationFFGain = value;
                CategoryHelper.WriteParametersOfCategory(Category.VelocityLoop, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.VelocityLoop, _motionController));
            }
        }

        public uint VelocityIntegralLimit
        {
            get
            {
                return _motionController.ConfigHelperSync.VelocityLoopSettings.IntegralLimit;
            }
            set
            {
                _motionController.ConfigHelper.VelocityLoopSettings.IntegralLimit = value;
                CategoryHelper.WriteParametersOfCategory(Category.VelocityLoop, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.VelocityLoop, _motionController));
            }
        }

        public bool IsPositionLoopUsed
        {
            get
            {
                // The position loop counts as used only when the setting is the exact string
                // "Yes".
                return _motionController.ConfigHelperSync.LoopsConfigSettings.VelocityModeUsePositionLoopValue == "Yes";
            }
        }
        #endregion

        #region Private
        /// <summary>
        /// Called once, from the constructor.
        /// </summary>
        private void InitializeVariables()
        {
            // Starts false so that, if the lookup throws, the node is treated as non-CAN.
            _isCANNode = false;
            try
            {
                // Any failure while finding the node leaves _isCANNode false, so the settle delay
                // after each target write applies.
                if (_motionController.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(_motionController.OnlineInfo.NodeID).NodeTypeGet() == ENodeTypeManaged.CAN ||
                    _motionController.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(_motionController.OnlineInfo.NodeID).NodeTypeGet() == ENodeTypeManaged.CAN)
                {
                    _isCANNode = true;
                }
            }
            catch
            {
            }

            // Native units, not converted, so the default shown to the user depends on the
            // velocity unit.
            _dVelocityIncrement = DEFAULT_VELOCITY_INCREMENT;
            _isAdditionalVelocityParametetersExpanded = false;
        }

        /// <summary>
        /// Raises the names the panel binds to that depend on units or settings. It is called from
        /// Load, from LoadConfiguration and on every units change while connected.
        /// </summary>
        private void UpdateUI()
        {
            OnPropertyChanged("IsMotorEnabled");
            OnPropertyChanged("IsDisableMotorEnabled");
            OnPropertyChanged("IsEnableMotorEnabled");

            OnPropertyChanged("TargetVelocity");
            OnPropertyChanged("MaximumValidProfilerVelocity");
            OnPropertyChanged("NegativeMaximumValidProfilerVelocity");
            OnPropertyChanged("ActualVelocity");

            OnPropertyChanged("TargetPositionReachedBackground");
            OnPropertyChanged("InternalLimitBackground");
            OnPropertyChanged("MotorDisabledBackground");
            OnPropertyChanged("MotorMovingBackground");

            OnPropertyChanged("VelocityIncrement");
            OnPropertyChanged("AdditionalVelocityParametetersExpanded");

            OnPropertyChanged("VelocityUnits");
            OnPropertyChanged("IsIntegerVelocity");

            UpdateProfilerUI();

            UpdateLimitUI();

            UpdateThresholdUI();

            UpdatePositionLoopUI();

            UpdateVelocityLoopUI();
        }

        /// <summary>
        /// Groups the profiler names so UpdateUI can refresh them together.
        /// </summary>
        private void UpdateProfilerUI()
        {
            OnPropertyChanged("ProfileAcceleration");
            OnPropertyChanged("AccelerationUnits");
            OnPropertyChanged("IsIntegerAcceleration");

            OnPropertyChanged("MaximumAcceleration");
            OnPropertyChanged("MaximumDeceleration");
            OnPropertyChanged("ProfileDeceleration");
        }

        /// <summary>
        /// Limit names, including the warning visibility, which depends on the configuration's
        /// warnings.
        /// </summary>
        private void UpdateLimitUI()
        {
            OnPropertyChanged("MaximumProfilerVelocity");
            OnPropertyChanged("NegativeMaximumProfilerVelocity");

            OnPropertyChanged("MaximumMotorSpeed");
            OnPropertyChanged("MaximumMotorSpeedValue");
            OnPropertyChanged("NegativeMaximumMotorSpeed");

            OnPropertyChanged("MaxVelocityWarningVisibility");
        }

        private void UpdateThresholdUI()
        {
            OnPropertyChanged("VelocityWindow");
            OnPropertyChanged("VelocityWindowTime");
            OnPropertyChanged("VelocityThreshold");
            OnPropertyChanged("VelocityThresholdTime");
        }

        private void UpdatePositionLoopUI()
        {
            OnPropertyChanged("PositionProportionalGain");
            OnPropertyChanged("PositionIntegralGain");
            OnPropertyChanged("PositionDerivativeGain");
            OnPropertyChanged("PositionIntegralAWGain");
            OnPropertyChanged("PositionVelocityFFGain");
            OnPropertyChanged("PositionAccelerationFFGain");
            OnPropertyChanged("PositionIntegralLimit");
        }

        private void UpdateVelocityLoopUI()
        {
            OnPropertyChanged("VelocityProportionalGain");
            OnPropertyChanged("VelocityIntegralGain");
            OnPropertyChanged("VelocityDerivativeGain");
            OnPropertyChanged("VelocityIntegralAWGain");
            OnPropertyChanged("VelocityAccelerationFFGain");
            OnPropertyChanged("VelocityIntegralLimit");
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Subscribes to the ConfigHelperSync objects that the getters read, so changes there reach
        /// the bindings. It is called only from Load.
        /// </summary>
        private void SubscribeToMotionControllerPropertiesChanged()
        {
            _motionController.UnitsConverter.PropertyChanged += UnitsConverter_PropertyChanged;
            _motionController.ConfigHelperSync.MotionLimitsSettings.PropertyChanged += MotionLimitsSettings_PropertyChanged;
            _motionController.ConfigHelperSync.ProfilerSettings.PropertyChanged += ProfilerSettings_PropertyChanged;
            _motionController.ConfigHelperSync.ThresholdsSettings.PropertyChanged += ThresholdsSettings_PropertyChanged;
            _motionController.ConfigHelperSync.LoopsConfigSettings.PropertyChanged += LoopsConfigSettings_PropertyChanged;
            _motionController.ConfigHelperSync.MotorSettings.PropertyChanged += MotorSettings_PropertyChanged;
            _motionController.ConfigHelperSync.PositionLoopSettings.PropertyChanged += PositionLoopSettings_PropertyChanged;
            _motionController.ConfigHelperSync.VelocityLoopSettings.PropertyChanged += VelocityLoopSettings_PropertyChanged;
        }

        /// <summary>
        /// Removing a handler that was never added has no effect on a C# event, so Unload without a
        /// prior Load does nothing here.
        /// </summary>
        private void UnsubscribeToMotionControllerPropertiesChanged()
        {
            _motionController.UnitsConverter.PropertyChanged -= UnitsConverter_PropertyChanged;
            _motionController.ConfigHelperSync.MotionLimitsSettings.PropertyChanged -= MotionLimitsSettings_PropertyChanged;
            _motionController.ConfigHelperSync.ProfilerSettings.PropertyChanged -= ProfilerSettings_PropertyChanged;
            _motionController.ConfigHelperSync.ThresholdsSettings.PropertyChanged -= ThresholdsSettings_PropertyChanged;
            _motionController.ConfigHelperSync.LoopsConfigSettings.PropertyChanged -= LoopsConfigSettings_PropertyChanged;
            _motionController.ConfigHelperSync.MotorSettings.PropertyChanged -= MotorSettings_PropertyChanged;
            _motionController.ConfigHelperSync.PositionLoopSettings.PropertyChanged -= PositionLoopSettings_PropertyChanged;
            _motionController.ConfigHelperSync.VelocityLoopSettings.PropertyChanged -= VelocityLoopSettings_PropertyChanged;
        }

        /// <summary>
        /// Every units change refreshes the whole UI, since all user-unit values depend on the
        /// converter, but not after the connection has been lost.
        /// </summary>
        private void UnitsConverter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_motionController != null)
            {
                if (!_motionController.ConnectionLost)
                {
                    UpdateUI();
                }
            }
        }

        /// <summary>
        /// A new profiler maximum changes both the raw bounds and the lower-of-two valid bounds,
        /// and it may show or hide the limit warning.
        /// </summary>
        private void MotionLimitsSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "MaximumProfilerVelocity")
            {
                OnPropertyChanged("MaximumProfilerVelocity");
                OnPropertyChanged("NegativeMaximumProfilerVelocity");

                OnPropertyChanged("MaximumValidProfilerVelocity");
                OnPropertyChanged("NegativeMaximumValidProfilerVelocity");

                OnPropertyChanged("MaxVelocityWarningVisibility");
            }
            else if (e.PropertyName == "MaximumProfilerAcceleration")
            {
                OnPropertyChanged("MaximumAcceleration");
            }
            else if (e.PropertyName == "MaximumProfilerDeceleration")
            {
                OnPropertyChanged("MaximumDeceleration");
            }
        }

        /// <summary>
        /// Other profiler setting names are ignored.
        /// </summary>
        private void ProfilerSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ProfileAcceleration")
            {
                OnPropertyChanged("ProfileAcceleration");
            }
            else if (e.PropertyName == "ProfileDeceleration")
            {
                OnPropertyChanged("ProfileDeceleration");
            }
        }

        private void ThresholdsSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "VelocityWindow")
            {
                OnPropertyChanged("VelocityWindow");
            }
            else if (e.PropertyName == "VelocityWindowTime")
            {
                OnPropertyChanged("VelocityWindowTime");
            }
            else if (e.PropertyName == "VelocityThreshold")
            {
                OnPropertyChanged("VelocityThreshold");
            }
            else if (e.PropertyName == "VelocityThresholdTime")
            {
                OnPropertyChanged("VelocityThresholdTime");
            }
        }

        /// <summary>
        /// The motor maximum feeds MaximumMotorSpeed and the valid profiler bounds, so both pairs
        /// are raised together with the warning.
        /// </summary>
        private void MotorSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "MaxMotorSpeed")
            {
                OnPropertyChanged("MaximumMotorSpeed");
                OnPropertyChanged("NegativeMaximumMotorSpeed");

                OnPropertyChanged("MaximumValidProfilerVelocity");
                OnPropertyChanged("NegativeMaximumValidProfilerVelocity");

                OnPropertyChanged("MaxVelocityWarningVisibility");
            }
        }

        /// <summary>
        /// Only a change to the velocity-mode position-loop setting matters here.
        /// </summary>
        private void LoopsConfigSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "VelocityModeUsePositionLoopValue")
            {
                OnPropertyChanged("IsPositionLoopUsed");
            }
        }

        /// <summary>
        /// Maps the loop setting's names onto this class's Position-prefixed property names.
        /// VelocityLoopSettings_PropertyChanged does the same with Velocity-prefixed names.
        /// </summary>
        private void PositionLoopSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ProportionalGain")
            {
                OnPropertyChanged("PositionProportionalGain");
            }
            else if (e.PropertyName == "IntegralGain")
            {
                OnPropertyChanged("PositionIntegralGain");
            }
            else if (e.PropertyName == "DerivativeGain")
            {
                OnPropertyChanged("PositionDerivativeGain");
            }
            else if (e.PropertyName == "IntegralAWGain")
            {
                OnPropertyChanged("PositionIntegralAWGain");
            }
            else if (e.PropertyName == "VelocityFFGain")
            {
                OnPropertyChanged("PositionVelocityFFGain");
            }
            else if (e.PropertyName == "AccelerationFFGain")
            {
                OnPropertyChanged("PositionAccelerationFFGain");
            }
            else if (e.PropertyName == "IntegralLimit")
            {
                OnPropertyChanged("PositionIntegralLimit");
            }
        }

        private void VelocityLoopSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ProportionalGain")
            {
                OnPropertyChanged("VelocityProportionalGain");
            }
            else if (e.PropertyName == "IntegralGain")
            {
                OnPropertyChanged("VelocityIntegralGain");
            }
            else if (e.PropertyName == "DerivativeGain")
            {
                OnPropertyChanged("VelocityDerivativeGain");
            }
            else if (e.PropertyName == "IntegralAWGain")
            {
                OnPropertyChanged("VelocityIntegralAWGain");
            }
            else if (e.PropertyName == "AccelerationFFGain")
            {
                OnPropertyChanged("VelocityAccelerationFFGain");
            }
            else if (e.PropertyName == "IntegralLimit")
            {
                OnPropertyChanged("VelocityIntegralLimit");
            }
        }
        #endregion

        #region Commands
        #region EnableMotorCommand
        public ICommand EnableMotorCommand { get; private set; }

        /// <summary>
        /// BeforeMotionStart is called first, synchronously, before any button or drive state
        /// changes.
        /// </summary>
        public void OnEnableMotor(object arg)
        {
            if (BeforeMotionStart != null)
            {
                BeforeMotionStart();
            }

            // The button states change at once. The drive itself switches later, inside the
            // worker.
            IsMotorEnabled = true;
            IsEnableMotorEnabled = false;
            IsDisableMotorEnabled = true;

            // The operation mode is written as VELOCITY only when a new profile worker is started.
            // Pressing enable while the worker runs changes only the buttons and the scope.
            if (!_bWorkerProfileVelocity.IsBusy)            
            {
                // The operation mode is stored in ConfigHelper and the Motion category is written
                // on the calling thread before the worker starts.
                _motionController.ConfigHelper.MotionSettings.OperationMode = OperationMode.ProfileVelocity;
                CategoryHelper.WriteParametersOfCategory(Category.Motion, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.Motion, _motionController));
                _bWorkerProfileVelocity.RunWorkerAsync();
            }
            // The scope is restarted only when it was not paused, so a paused scope stays paused
            // across enable.
            if (!this.ScopePaused && !this.MotionScopeModel.Worker.IsBusy)
            {
                this.MotionScopeModel.Worker.RunWorkerAsync();
            }
        }
        #endregion
        #region DisableMotorCommand
        public ICommand DisableMotorCommand { get; private set; }

        public void OnDisableMotor(object arg)
        {
            // The buttons flip at once, but IsMotorEnabled stays true until the loop has stopped,
            // so status word updates keep arriving until then.
            IsEnableMotorEnabled = true;
            IsDisableMotorEnabled = false;

            // Only cancellation is requested here. The motor flags are cleared later in
            // WorkerProfileVelocityWorkCompleted, once the loop has set the drive state.
            if (_bWorkerProfileVelocity.WorkerSupportsCancellation)
            {
                // This only signals the loop. It notices on its next pass, after the current sleep
                // and any write, so the switch back to Ready To Switch On and AfterMotionStop
                // follow up to about 150 ms later.
                _bWorkerProfileVelocity.CancelAsync();
            }
            if (this.MotionScopeModel.Worker.WorkerSupportsCancellation)
            {
                // The scope stops together with the motor. OnEnableMotor restarts it unless it is
                // paused.
                this.MotionScopeModel.Worker.CancelAsync();
            }
        }
        #endregion
        #region IncreaseVelocityCommand
        public ICommand IncreaseVelocityCommand { get; private set; }

        /// <summary>
        /// Adds the step in user units and clamps at the profiler maximum. For example, a target of
        /// 4500 with a step of 1000 and a maximum of 5000 becomes 5000, not 5500.
        /// </summary>
        public void OnIncreaseVelocity(object arg)
        {
            // The increment is clamped to the profiler maximum, not to the lower of the profiler
            // and motor maximums.
            TargetVelocity = Math.Min(TargetVelocity + VelocityIncrement, MaximumProfilerVelocity);
        }
        #endregion
        #region DecreaseVelocityCommand
        public ICommand DecreaseVelocityCommand { get; private set; }

        public void OnDecreaseVelocity(object arg)
        {
            // Mirror of the increase. For example, a target of -4500 with a step of 1000 and a
            // maximum of 5000 becomes -5000.
            TargetVelocity = Math.Max(TargetVelocity - VelocityIncrement, NegativeMaximumProfilerVelocity);
        }
        #endregion
        #region ResetScopeCommand
        public ICommand ResetScopeCommand { get; private set; }

        /// <summary>
        /// Only raises the flag, and the scope model acts on it.
        /// </summary>
        public void OnResetScope(object arg)
        {
            this.MotionScopeModel.IsResetActive = true;
        }
        #endregion
        #region PauseScopeCommand
        public ICommand PauseScopeCommand { get; private set; }

        /// <summary>
        /// ScopePaused is set before the cancel, so a later enable leaves the scope paused.
        /// </summary>
        public void OnPauseScope(object arg)
        {
            this.ScopePaused = true;
            // Pausing and playing drive the scope's position worker directly, not
            // MotionScopeModel.Worker.
            this.MotionScopeModel._bWorkerScopePosition.CancelAsync();
        }
        #endregion
        #region PlayScopeCommand
        public ICommand PlayScopeCommand { get; private set; }

        /// <summary>
        /// Clears the pause and starts the position worker only if it is idle.
        /// </summary>
        public void OnPlayScope(object arg)
        {
            this.ScopePaused = false;
            if (!this.MotionScopeModel._bWorkerScopePosition.IsBusy)
            {
                this.MotionScopeModel._bWorkerScopePosition.RunWorkerAsync();
            }
        }
        #endregion
        #endregion
        #region Background Workers
        /// <summary>
        /// Runs on a thread-pool thread. The steps are: a confirmed write of 0 to 0x2430, the
        /// switch to Operation Enabled, a wait for AfterMotionStart on the UI thread, the first
        /// target write, a loop until cancelled, and then the return to Ready To Switch On.
        /// </summary>
        private void WorkerProfileVelocityDoWork(object sender, DoWorkEventArgs e)
        {
            var worker = sender as BackgroundWorker;
            try
            {
                // A failed confirmed write of 0 to 0x2430 aborts the whole start. The empty
                // exception goes to the outer catch, which turns drive polling back on and shows
                // an error unless the connection is lost.
                if (_motionController.writeMCObjectToNetworkConfirmed("0x2430", "0x00", "0").ErrorFound)
                {
                    throw new Exception();
                }

                // Control word object
                MCObject controlWordObject = _motionController.getObjectByIndex("0x6040", "0x00");

                // Target velocity object
                MCObject targetVelocityObject = _motionController.getObjectByIndex("0x60FF", "0x00");

                // Status bar drive polling is held off only while the state machine is switched to
                // Operation Enabled. If that switch throws, the outer catch turns polling back on.
                Statusbar.Instance.CanPoolDriveInformation = false;
                _motionController.setStateMachine(EStateMachineStatusManaged.OperationEnabled, false);
                Statusbar.Instance.CanPoolDriveInformation = true;
                // Invoke blocks this worker until AfterMotionStart has run on the UI thread, so
                // listeners finish their setup before the first target velocity is sent.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate ()
                {
                    if (AfterMotionStart != null)
                    {
                        AfterMotionStart();
                    }
                }));

                // The first target is written without condition. Later writes happen only when
                // _dTargetVelocity differs from the last value sent, so the loop does not flood
                // the bus with repeats.
                double previousTargetVelocity = _dTargetVelocity;
                SetNewTargetVelocity(controlWordObject, targetVelocityObject, previousTargetVelocity);

                // Cancellation is checked once per pass, after the 150 ms sleep and any write.
                while (!worker.CancellationPending)
                {
                    try
                    {
                        // Setting new target velocity by Control Mode Bits
                        double newTargetVelocity = _dTargetVelocity;
                        // This is an exact double comparison. A value that converts back from user
                        // units to the same native value is not resent.
                        if (previousTargetVelocity != newTargetVelocity)
                        {
                            // If this throws, previousTargetVelocity keeps its old value, so the
                            // next pass retries the same change after the sleep.
                            SetNewTargetVelocity(controlWordObject, targetVelocityObject, newTargetVelocity);
                            previousTargetVelocity = newTargetVelocity;
                        }
                    }
                    catch
                    {
                    }
                    Thread.Sleep(PROFILE_VELOCITY_POLLING_ms);
                }

                // The drive is returned to Ready To Switch On after cancellation, except when it
                // is in Fault or Not Ready To Switch On.
                if (Statusbar.Instance.DriveStatus != StateMachine.Fault && Statusbar.Instance.DriveStatus != StateMachine.NotReadyToSwitchOn)
                {
                    // The fault check uses the status bar's last reported state, not a fresh read
                    // from the drive.
                    _motionController.setStateMachine(EStateMachineStatusManaged.ReadyToSwitchOn, false);
                }

                // e.Cancel is set even on a normal stop, so the completion handler sees every stop
                // as a cancellation.
                e.Cancel = true;
            }
            catch (Exception ex)
            {
                // This path leaves e.Cancel unset. Because the exception is caught inside DoWork,
                // RunWorkerCompleted still runs and resets the buttons as it does after a normal
                // stop.
                Statusbar.Instance.CanPoolDriveInformation = true;
                if (!_motionController.ConnectionLost)
                {
                    // BeginInvoke queues the dialog without blocking the worker, which then
                    // finishes.
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate ()
                    {
                        if (GetOwnerWindow != null)
                        {
                            // No dialog is shown when nothing handles GetOwnerWindow.
                            MCManagerClass.ShowError(ex.Message, GetOwnerWindow());
                        }
                    }));
                }
            }
        }

        /// <summary>
        /// Called only from the profile worker thread, so its sleep holds up that loop and not the
        /// UI.
        /// </summary>
        private void SetNewTargetVelocity(MCObject controlWordObject, MCObject targetVelocityObject, double dTargetVelocity)
        {
            // The drive receives _dTargetVelocity as read at this moment, not the dTargetVelocity
            // parameter. A value the UI sets between the caller's read and this line is written
            // now, and the loop then sees it as a change and writes it again.
            targetVelocityObject.Value = _dTargetVelocity.ToString();
            // Uses the unconfirmed write, and its result is not checked, unlike the confirmed
            // 0x2430 write at the start.
            _motionController.writeMCObjectToNetwork(targetVelocityObject);
            if (!_isCANNode)
            {
                // Only non-CAN nodes wait here, giving the drive time to report the next status
                // word change before another write. With a 150 ms loop sleep on top, one target
                // change takes about 300 ms on such nodes.
                Thread.Sleep(ENOUGH_TIME_TO_RECEIVE_THE_NEXT_STATUSWORD_CHANGE_AFTER_INHIBIT_TIME);
            }
        }

        /// <summary>
        /// Resets the buttons and status flags after every stop, whether it came from cancellation
        /// or an error. The disable button stays enabled here, unlike the state OnDisableMotor
        /// leaves.
        /// </summary>
        private void WorkerProfileVelocityWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Dispatcher.Invoke keeps these updates on the UI thread. When this handler already
            // runs there, the delegate runs at once.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate ()
            {
                IsMotorEnabled = false;
                IsEnableMotorEnabled = true;
                IsDisableMotorEnabled = true;

                _isTargetReached = false;
                _isInternalLimitActive = false;
                _isFollowingErrorActive = false;
                _isMotorMoving = false;

                OnPropertyChanged("TargetPositionReachedBackground");
                OnPropertyChanged("InternalLimitBackground");
                OnPropertyChanged("MotorDisabledBackground");
                OnPropertyChanged("MotorMovingBackground");

                // AfterMotionStop runs on the UI thread after the indicators have been reset.
                if (AfterMotionStop != null)
                {
                    AfterMotionStop();
                }
            }));
        }

        /// <summary>
        /// Reads voltage and temperature once, through the drive named by DriveName. It then reads
        /// actual velocity once and polls it every 200 ms until cancelled.
        /// </summary>
        private void WorkerActualVelocityDoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            // Voltage and temperature are read through the drive found by name, while actual
            // velocity is read through _motionController. If no online controller matches the
            // name, driveMC is null and this worker faults before it starts polling.
            MotionController driveMC = MCManagerClass.Instance.getOnlineMCByName(DriveName);
            MCObject driveVoltageObject = driveMC.getObjectByIndex("0x6079", "0x0");
            MCObject driveTemperatureObject = driveMC.getObjectByIndex("0x20c2", "0x01");

            MCObject actualVelocityObject = _motionController.getObjectByIndex("0x606C", "0x0");

                // A failed voltage or temperature read leaves the previous value shown and does
                // not stop the worker.
                try
                {
                    driveVoltageObject = driveMC.readMCObjectFromNetwork(driveVoltageObject);
                    // Voltage and temperature are scaled by 1000 through the increment constant
                    // and rounded to one decimal. For example, a raw value of 24350 is shown as
                    // 24.4.
                    DriveVoltage = Math.Round((DataConverter.getNumericValue32(driveVoltageObject.Value)) / DEFAULT_VELOCITY_INCREMENT, 1);
                    driveTemperatureObject = driveMC.readMCObjectFromNetwork(driveTemperatureObject);
                    // Temperature uses the unsigned conversion and voltage the signed one. So a
                    // raw value with bit 31 set gives a large positive temperature but a negative
                    // voltage.
                    DriveTemperature = Math.Round((DataConverter.getNumericValueU32(driveTemperatureObject.Value)) / DEFAULT_VELOCITY_INCREMENT, 1);
                }
                catch
                {
                }

                // When the actual velocity object is missing, the voltage and temperature are read
                // once and the worker ends without polling.
                if (actualVelocityObject != null)
                {
                    try
                    {
                        actualVelocityObject = _motionController.readMCObjectFromNetwork(actualVelocityObject);
                        // Stores the raw native value. The conversion to user units happens in the
                        // ActualVelocity getter.
                        _dActualVelocity = DataConverter.getNumericValue32(actualVelocityObject.Value);
                        OnPropertyChanged("ActualVelocity");
                        OnPropertyChanged("sActualPosition");
                        OnPropertyChanged("IsActualPositionNegative");
                        OnPropertyChanged("NegativeBackground");
                    }
                    catch (Exception)
                    {
                    }

                    // Polls actual velocity about every 200 ms. The thread sleeps for the rest of
                    // each interval and checks for cancellation between reads. Voltage and
                    // temperature are read only once, before this loop.
                    MCManager.Models.Timer timer = new MCManager.Models.Timer();
                    uint intervalms = 200;
                    timer.getTick();
                    // The first getTick call's result is thrown away. The interval is measured
                    // from the second tick.
                    long previousCountValue = timer.getTick();

                    while (true)
                    {
                        // Cancellation is seen within one sleep, so at most about 200 ms after
                        // Unload.
                        if (worker.CancellationPending)
                        {
                            e.Cancel = true;
                            return;
                        }

                        long currentCountValue = timer.getTick();
                        double ellapsedTime = timer.getEllapsedMilliseconds(previousCountValue, currentCountValue);
                        // The test is strictly greater. At exactly 200 ms elapsed the sleep is 0,
                        // and the next pass does the read.
                        if (ellapsedTime > intervalms)
                        {
                            try
                            {
                                // Read failures are swallowed and the interval still restarts, so
                                // a broken link gets one attempt per interval.
                                actualVelocityObject = _motionController.readMCObjectFromNetwork(actualVelocityObject);
                                _dActualVelocity = DataConverter.getNumericValue32(actualVelocityObject.Value);
                                OnPropertyChanged("ActualVelocity");
                                OnPropertyChanged("sActualPosition");
                                OnPropertyChanged("IsActualPositionNegative");
                                OnPropertyChanged("NegativeBackground");
                            }
                            catch (Exception)
                            {
                            }

                            // The interval restarts after the read, so each period is 200 ms plus
                            // the read time.
                            previousCountValue = timer.getTick();
                        }
                        else
                        {
                            // The sleep is clamped at zero so it never goes negative. For example,
                            // after 170 ms have passed it sleeps for 30 ms.
                            Thread.Sleep((int)Math.Max(intervalms - ellapsedTime, 0));
                        }
                    }
                }
        }

        /// <summary>
        /// Load may have asked for polling while the previous worker was still stopping. In that
        /// case polling restarts here, once that worker has finished.
        /// </summary>
        private void WorkerActualVelocityWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Clearing the flag first keeps the restart from repeating on the next completion.
            if (_mustStartActualVelocityPolling)
            {
                _mustStartActualVelocityPolling = false;
                _bWorkerActualVelocity.RunWorkerAsync();
            }
        }
        #endregion
        #region Delegates & Events
        /// <summary>
        /// Raised synchronously by OnEnableMotor before anything else happens.
        /// </summary>
        public event BeforeMotionStartDelegate BeforeMotionStart;

        /// <summary>
        /// Raised on the UI thread from the profile worker, which waits until its handlers return.
        /// </summary>
        public event AfterMotionStartDelegate AfterMotionStart;

        /// <summary>
        /// Raised on the UI thread by the profile completion handler after every stop.
        /// </summary>
        public event AfterMotionStopDelegate AfterMotionStop;

        /// <summary>
        /// Used only to find the owner window for the error dialog.
        /// </summary>
        public event GetOwnerWindowDelegate GetOwnerWindow;
        #endregion
        #region Interface Methods
        /// <summary>
        /// Runs only while the motor is enabled, so status bits that arrive while it is disabled
        /// leave the flags as the completion handler cleared them. Bits 10 to 13 of the status word
        /// each map to one indicator: bit 10 (0x400) target reached, bit 11 (0x800) internal limit,
        /// bit 12 (0x1000) moving, bit 13 (0x2000) following error.
        /// </summary>
        public void StatusWordNotificationReceived(byte u8ID, uint u32Index, byte u8SubIndex, uint dwObjSize, Int64 i64Data, bool isReadOperation)
        {
            if (_isMotorEnabled)
            {
                // For example, a status word of 0x1400 has bits 12 and 10 set, so target reached
                // and moving are true, while internal limit and following error are false.
                _isTargetReached = (i64Data & BIT_10_MASK) == BIT_10_MASK;
                _isInternalLimitActive = (i64Data & BIT_11_MASK) == BIT_11_MASK;
                _isMotorMoving = (i64Data & BIT_12_MASK) == BIT_12_MASK;
                _isFollowingErrorActive = (i64Data & BIT_13_MASK) == BIT_13_MASK;

                OnPropertyChanged("TargetPositionReachedBackground");
                OnPropertyChanged("InternalLimitBackground");
                OnPropertyChanged("MotorMovingBackground");
                OnPropertyChanged("MotorDisabledBackground");
                OnPropertyChanged("FollowingErrorBackground");
            }
        }

        /// <summary>
        /// Reads two lines in the order SaveConfiguration writes them: first the native increment,
        /// then the expanded flag. A missing or malformed line throws from Parse.
        /// </summary>
        public void LoadConfiguration(StreamReader streamReader)
        {
            // The increment is stored in native units without conversion, matching what
            // SaveConfiguration writes.
            _dVelocityIncrement = double.Parse(streamReader.ReadLine());
            _isAdditionalVelocityParametetersExpanded = bool.Parse(streamReader.ReadLine());

            UpdateUI();
        }

        public void SaveConfiguration(StreamWriter streamWriter)
        {
            // TextWriter.WriteLine(double) and double.Parse in LoadConfiguration both use the
            // current culture, so a file reads back only under a culture with the same number
            // format.
            streamWriter.WriteLine(_dVelocityIncrement);
            // A bool is written as "True" or "False", which bool.Parse accepts.
            streamWriter.WriteLine(_isAdditionalVelocityParametetersExpanded);
        }

        public void StopMotion()
        {
            // Stops motion through the same path as the UI button, which cancels the profile and
            // scope workers.
            DisableMotorCommand.Execute(null);
        }

        /// <summary>
        /// Subscribes to controller setting changes. Each Load needs a matching Unload, or the
        /// handlers are added twice and each change is raised twice.
        /// </summary>
        public void Load()
        {
            // Subscribes before UpdateUI so later setting changes reach the bindings. UpdateUI
            // then raises every bound name once for the current values.
            SubscribeToMotionControllerPropertiesChanged();
            UpdateUI();

            // If polling is still busy, for example still winding down after Unload, it is flagged
            // to restart when it completes and not started twice.
            if (!_bWorkerActualVelocity.IsBusy)
            {
                _mustStartActualVelocityPolling = false;
                _bWorkerActualVelocity.RunWorkerAsync();
            }
            else
            {
                // Deferred start: the completion handler sees this flag and starts a fresh run.
                _mustStartActualVelocityPolling = true;
            }
        }

        public void Unload()
        {
            UnsubscribeToMotionControllerPropertiesChanged();

            if (_bWorkerActualVelocity.WorkerSupportsCancellation)
            {
                // Cancellation is asynchronous, so the worker may still be running when Load is
                // next called. Load handles that through _mustStartActualVelocityPolling.
                _bWorkerActualVelocity.CancelAsync();
            }
            // Only the worker for the current tab is cancelled: index 0 uses the scope and any
            // other index uses the monitoring view.
            if (this.TabSelectedIndex == 0)
            {
                if (this.MotionScopeModel.Worker.WorkerSupportsCancellation)
                {
                    this.MotionScopeModel.Worker.CancelAsync();
                }
            }
            else if (this.MotionMonitoringModel.Worker.WorkerSupportsCancellation)
            {
                this.MotionMonitoringModel.Worker.CancelAsync();
            }
        }

        private void StatusBar_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A status bar change named FaultMessage therefore makes bindings read this class's
            // FaultMessage getter again, which wraps the status bar text.
            OnPropertyChanged(e.PropertyName);
        }
        #endregion
    }   
}
