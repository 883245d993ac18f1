/*
 * Backs a WPF position-control panel for one drive: it exposes target and actual position plus
 * profiler, limit, threshold and position-loop settings as bindable properties, converting between
 * native drive units and the user's selected unit, and turns enable, disable and jog commands into
 * drive writes. Two BackgroundWorkers carry the drive traffic. One is started by OnEnableMotor: it
 * enables the drive in profile-position mode and re-sends _dTargetPosition whenever the UI changes
 * it. The other is started by Load: it reads voltage and temperature once and then polls the
 * actual position about every 200 ms. Settings setters write through ConfigHelper and push the
 * category to the drive, while getters read ConfigHelperSync; the change handlers attached in Load
 * and detached in Unload re-raise the matching notifications, so the window must pair those two
 * calls with its own lifetime.
 */
using MCManager;
using MCManager.Models;
using MCManager.Models.Enums;
using MCTools.Models;
using MCTools.Models.Motion;
using Microsoft.Practices.Prism.Commands;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Telerik.Windows.Controls;

namespace MCTools.ViewModels
{
    /// <summary>
    /// The hosting window calls Load when its load event is processed and Unload when it closes;
    /// the motion events let it react around enable and stop.
    /// </summary>
    public class PositionViewModel : ViewModelBase, IMotionViewModel
    {
        #region ATTRIBUTES

        /// <summary>
        /// Sleep between checks of _dTargetPosition in the profile-position loop, so a target typed
        /// in the UI reaches the drive within about this time plus the write time.
        /// </summary>
        private const int PROFILE_POSITION_POLLING_ms=150;
        /// <summary>
        /// Pause inside SetNewTargetPosition between raising and lowering the control word; skipped
        /// when InitializeVariables detected a CAN node.
        /// </summary>
        private const int  ENOUGH_TIME_TO_RECEIVE_THE_NEXT_STATUSWORD_CHANGE_AFTER_INHIBIT_TIME=150; //ms
        /// <summary>
        /// Start value of the jog step in native units; also used as the divisor that scales the
        /// raw voltage and temperature readings.
        /// </summary>
        private const double DEFAULT_POSITION_INCREMENT= 1000 ;
        /// <summary>
        /// Start value for the number of turns moved by the one-turn commands.
        /// </summary>
        private const double DEFAULT_POSITION_TURNS = 1 ;

        /// <summary>
        /// Status-word masks tested in StatusWordNotificationReceived: bit 10 feeds the
        /// target-reached flag, bit 11 the internal-limit flag, bit 13 the following-error flag. A
        /// status word of 0x0437, for example, has bit 10 set (0x0400) and bits 11 and 13 clear.
        /// </summary>
        private const long BIT_10_MASK = 1 << 10;
        private const long BIT_11_MASK = 1 << 11;
        private const long BIT_13_MASK = 1 << 13;
        /// <summary>
        /// Drive this view model works with; unit conversions, settings and position reads and
        /// writes go through it, while voltage and temperature are read through the online
        /// controller looked up by drive name.
        /// </summary>
        MotionController _motionController;

        //Enable, Disable
        bool _isMotorEnabled;
        /// <summary>
        /// These two flags set whether the Enable and Disable buttons are active; the commands and
        /// the worker's completion handler flip them opposite to each other.
        /// </summary>
        bool _isDisableMotorEnabled;
        bool _isEnableMotorEnabled;
        /// <summary>
        /// Runs WorkerProfilePositionDoWork while the motor is enabled; OnDisableMotor cancels it.
        /// </summary>
        BackgroundWorker _bWorkerProfilePosition;
        /// <summary>
        /// Runs WorkerActualPositionDoWork between Load and Unload.
        /// </summary>
        BackgroundWorker _bWorkerActualPosition;
        /// <summary>
        /// Held in native drive units; the UI thread writes it through TargetPosition and the
        /// profile-position worker reads it on every loop pass, comparing it with the last value
        /// sent.
        /// </summary>
        double _dTargetPosition;
        double _dActualPosition;
        string _sActualPosition;
        /// <summary>
        /// Leading zeros shown in front of the actual-position digits; the sActualPosition getter
        /// recomputes it so digits plus zeros make ten characters.
        /// </summary>
        string _sZeros;
        /// <summary>
        /// Set by the sActualPosition getter from the sign of the actual position;
        /// NegativeBackground reads it.
        /// </summary>
        bool _isActualPositionNegative;

        //Movement Commands
        double _dPositionIncrement;
        /// <summary>
        /// Turn count for the one-turn commands; unlike the jog step it is stored as entered, with
        /// no unit conversion.
        /// </summary>
        double _dPositionTurns;

        /// <summary>
        /// Set by Load when the actual-position worker is still running because a cancel from
        /// Unload has not finished, so WorkerActualPositionWorkCompleted restarts polling once the
        /// old run ends.
        /// </summary>
        bool _mustStartActualPositionPolling;
        /// <summary>
        /// True when the drive's node reports the CAN type; SetNewTargetPosition then pulses the
        /// control word without the inhibit-time sleep.
        /// </summary>
        bool _isCANNode;
        /// <summary>
        /// Indicator flags taken from the status word; the profile worker's completion handler
        /// clears them.
        /// </summary>
        bool _isTargetReached;
        bool _isInternalLimitActive;
        bool _isFollowingErrorActive;

        //Additional Parameters Bindings
        bool _isAdditionalPositionParametetersExpanded;

        //Scope
        MotionScopeModel _motionScopeModel;

        //MonitoringMotion 
        double _dDriveVoltage;
        double _dDriveTemperature;
        /// <summary>
        /// The worker of this model is started from the TargetPosition getter and stopped on tab
        /// changes and in Unload.
        /// </summary>
        MotionMonitoringModel _motionMonitoringModel;
        /// <summary>
        /// Label text with a leading glyph character, assigned once in the constructor.
        /// </summary>
        string _targetReachText;
        #endregion

        #region PROPERTIES

        /// <summary>
        /// The constructor sets this to the instance itself, so scope bindings resolve against the
        /// same view model.
        /// </summary>
        public PositionViewModel ScopeDataContext
        {
            get;
            set;
        }

        /// <summary>
        /// Wires commands and workers, builds the scope and monitoring models and attaches to the
        /// shared status bar. InitializeVariables runs first so the CAN flag and jog defaults are
        /// in place before any command can run; subscriptions to the drive's settings are made
        /// later, in Load.
        /// </summary>
        public PositionViewModel(MotionController motionController)
        {
            _motionController = motionController;

            InitializeVariables();

            //Commands
            EnableMotorCommand = new DelegateCommand<object>(this.OnEnableMotor);
            DisableMotorCommand = new DelegateCommand<object>(this.OnDisableMotor);
            IncreasePositionCommand = new DelegateCommand<object>(this.OnIncreasePosition);
            DecreasePositionCommand = new DelegateCommand<object>(this.OnDecreasePosition);
            OneTurnToLeftCommand = new DelegateCommand<object>(this.OnOneTurnToLeft);
            OneTurnToRightCommand = new DelegateCommand<object>(this.OnOneTurnToRight);

            ZoomingOutCommand = new DelegateCommand<object>(this.OnZoomingOut);
            ResetScopeCommand = new DelegateCommand<object>(this.OnResetScope);
            PauseScopeCommand = new DelegateCommand<object>(this.OnPauseScope);
            PlayScopeCommand = new DelegateCommand<object>(this.OnPlayScope);


            //Background Workers
            _bWorkerProfilePosition = new BackgroundWorker();
            // The profile worker can be cancelled; its completion handler restores the button
            // states after the drive loop ends or fails.
            _bWorkerProfilePosition.DoWork += WorkerProfilePositionDoWork;
            _bWorkerProfilePosition.WorkerSupportsCancellation = true;
            _bWorkerProfilePosition.RunWorkerCompleted += WorkerProfilePositionWorkCompleted;

            _bWorkerActualPosition = new BackgroundWorker();
            _bWorkerActualPosition.DoWork += WorkerActualPositionDoWork;
            _bWorkerActualPosition.WorkerSupportsCancellation = true;
            _bWorkerActualPosition.RunWorkerCompleted += WorkerActualPositionWorkCompleted;
            // No restart is pending until Load finds the actual-position worker still busy.
            _mustStartActualPositionPolling = false;

            _isTargetReached = false;
            _isInternalLimitActive = false;
            _isFollowingErrorActive = false;
            // The Enable button starts active, while _isDisableMotorEnabled keeps its default
            // false so Disable starts inactive.
            _isEnableMotorEnabled = true;

            //Scope
            ScopeDataContext = this;
            // Both models receive the same three object indexes and the position register type.
            MotionScopeModel = new MotionScopeModel(_motionController, "0x6064", "0x607A", "0x6062",RegisterType.Position);
            MotionMonitoringModel = new MotionMonitoringModel(_motionController, "0x6064", "0x607A", "0x6062", RegisterType.Position);

            //Monitoring Motion
            _dDriveVoltage = 0.0;
            _dDriveTemperature = 0.0;


            Statusbar.Instance.PropertyChanged -= StatusBar_PropertyChanged;//this is necessary becaus user can open the same window twice. otherwise the event would be subscribed twice.
            Statusbar.Instance.PropertyChanged += StatusBar_PropertyChanged;

            //Actual Position
            _sActualPosition = "";
            _isActualPositionNegative = false;
            // Nine zeros until the first sActualPosition read recomputes the padding.
            _sZeros = "000000000";
            _targetReachText = "\xF111 TARGET POSITION REACH";
            //Scope
            _scopePaused = false;
        }
        #region SCOPE
        bool _scopePaused;
        /// <summary>
        /// Set by the pause and play commands; OnEnableMotor checks it so enabling the motor does
        /// not restart a paused scope.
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
                base.OnPropertyChanged("TargetReachText");
            }
        }
        #endregion
        #region MOTOR STATES
        /// <summary>
        /// True from OnEnableMotor until the profile worker's completion handler clears it;
        /// OnDisableMotor leaves it set, so it stays true while cancellation is pending.
        /// </summary>
        public bool IsMotorEnabled
        {
            get { return _isMotorEnabled; }
            set
            {
                _isMotorEnabled = value;
                base.OnPropertyChanged("IsMotorEnabled");
            }
        }
        public bool IsEnableMotorEnabled
        {
            get { return _isEnableMotorEnabled; }
            set
            {
                _isEnableMotorEnabled = value;
                base.OnPropertyChanged("IsEnableMotorEnabled");
            }
        }
        public bool IsDisableMotorEnabled
        {
            get { return _isDisableMotorEnabled; }
            set
            {
                _isDisableMotorEnabled = value;
                base.OnPropertyChanged("IsDisableMotorEnabled");
            }
        }
        #endregion
        #region MOVEMENT PROPERTIES
        /// <summary>
        /// Unit name from the units converter; every position conversion in this class passes it,
        /// so displayed values follow the selected unit.
        /// </summary>
        public string PositionUnit
        {
            get
            {
                return _motionController.UnitsConverter.PositionUnit;
            }
        }
        /// <summary>
        /// Target in the user's unit; the backing field is native, so a unit change alters the
        /// shown number without changing the stored target.
        /// </summary>
        public double TargetPosition
        {
            get
            {
                // Reading has a side effect: with the motor enabled and the monitoring tab (index
                // 1) selected, it starts the monitoring worker if idle, so a binding refresh after
                // enabling starts monitoring.
                if (IsMotorEnabled)
                {
                    if (!MotionMonitoringModel.Worker.IsBusy && TabSelectedIndex == 1)//index=1 is monitoring
                        MotionMonitoringModel.Worker.RunWorkerAsync();
                }
                return _motionController.UnitsConverter.positionNativeToUser(_dTargetPosition, this.PositionUnit);
            }
            set
            {
                // Converted back to native units; the profile-position worker picks the change up
                // on its next pass.
                _dTargetPosition = _motionController.UnitsConverter.positionUserToNative(value, this.PositionUnit);
                base.OnPropertyChanged("TargetPosition");
            }
        }
        /// <summary>
        /// The native value comes from the polling worker and is converted on every read.
        /// </summary>
        public double ActualPosition
        {
            get
            {
                return _motionController.UnitsConverter.positionNativeToUser(_dActualPosition, this.PositionUnit);
            }
            set
            {
                // Raising the two derived names as well keeps the split display of digits and sign
                // in step with the number.
                _dActualPosition = _motionController.UnitsConverter.positionUserToNative(value, this.PositionUnit);
                base.OnPropertyChanged("ActualPosition");
                base.OnPropertyChanged("sActualPosition");
                base.OnPropertyChanged("IsActualPositionNegative");
            }
        }
        /// <summary>
        /// Returns the unsigned digits of ActualPosition and, as side effects, updates
        /// IsActualPositionNegative and pads sZeros so digits plus zeros make ten characters.
        /// Example: -123.5 gives "123.5", IsActualPositionNegative true and sZeros "00000"; a value
        /// of ten or more characters gets no zeros.
        /// </summary>
        public string sActualPosition
        {
            get
            {
               
                string real_value = "";
                // The sign is shown separately, so only the magnitude goes into the digits.
                if (this.ActualPosition < 0)
                {
                    IsActualPositionNegative = true;
                    real_value = (this.ActualPosition * -1).ToString();
                }
                else
                {
                    IsActualPositionNegative = false;
                    real_value = this.ActualPosition.ToString();
                }
                // Pads with 10 minus the length: 4200 has four characters, giving six zeros.
                if (real_value.Length < 10)
                {
                    sZeros = "";
                    for (int i = 10 - real_value.Length; i > 0; i--)
                    {
                        sZeros = sZeros + "0";
                    }
                }
                else
                    sZeros = "";
                return real_value;
            }
            set
            {
                _sActualPosition = value;
                base.OnPropertyChanged("sActualPosition");
            }

        }
        public string sZeros
        {
            get
            { return _sZeros; }
            set
            {
                _sZeros = value;
                base.OnPropertyChanged("sZeros");
            }
        }
        public bool IsActualPositionNegative
        {
            get
            {
                return _isActualPositionNegative;
            }
            set
            {
                _isActualPositionNegative = value;
                base.OnPropertyChanged("IsActualPositionNegative");
            }
        }
        /// <summary>
        /// Lets the view choose integer or decimal formatting for position editors.
        /// </summary>
        public bool IsPositionInteger
        {
            get
            {
                return _motionController.UnitsConverter.IsIntegerPosition();
            }
        }
        /// <summary>
        /// Returns the default brush while the motor is enabled and the green brush while it is
        /// disabled.
        /// </summary>
        public Brush MotorDisabledBackground
        {
            get
            {
                return _isMotorEnabled ? LayoutValues.StatusBarBackgroundDefaultBrush : LayoutValues.StatusBarBackgroundCorporativeGreenBrush;
            }
        }
        /// <summary>
        /// Green while the sActualPosition getter last found the position negative.
        /// </summary>
        public Brush NegativeBackground
        {
            get
            {
                return _isActualPositionNegative ? LayoutValues.StatusBarBackgroundCorporativeGreenBrush : LayoutValues.StatusBarBackgroundDefaultBrush;
            }
        }
        /// <summary>
        /// These three brushes follow the status-word flags; StatusWordNotificationReceived and the
        /// profile worker's completion handler raise their change notifications.
        /// </summary>
        public Brush TargetPositionReachedBackground
        {
            get
            {
                return _isTargetReached ? LayoutValues.StatusBarBackgroundCorporativeGreenBrush : LayoutValues.StatusBarBackgroundDefaultBrush;
            }
        }
        public Brush InternalLimitBackground
        {
            get
            {
                return _isInternalLimitActive ? LayoutValues.StatusBarBackgroundCorporativeGreenBrush : LayoutValues.StatusBarBackgroundDefaultBrush;
            }
        }
        public Brush FollowingErrorBackground
        {
            get
            {
                return _isFollowingErrorActive ? LayoutValues.StatusBarBackgroundCorporativeGreenBrush : LayoutValues.StatusBarBackgroundDefaultBrush;
            }
        }
        #endregion
                
        #region MOVEMENT COMMANDS
        /// <summary>
        /// Jog step in the user's unit; it is stored native, so LoadConfiguration and
        /// SaveConfiguration work with native values.
        /// </summary>
        public double PositionIncrement
        {
            get
            {
                return (_motionController.UnitsConverter.positionNativeToUser(_dPositionIncrement, this.PositionUnit));
            }
            set
            {
                _dPositionIncrement = _motionController.UnitsConverter.positionUserToNative(value, this.PositionUnit);
                OnPropertyChanged("PositionIncrement");
            }
        }
        public double PositionTurns
        {
            get
            { return _dPositionTurns; }
            set
            {
                _dPositionTurns = value;
                OnPropertyChanged("PositionTurns");
            }
        }
        #endregion
        /// <summary>
        /// Collapses rotary-only controls for a linear motor type; MotorSettings_PropertyChanged
        /// re-raises this when MotorType changes.
        /// </summary>
        public Visibility IsRotaryMotorVisibility
        {
            get
            {
                return SettingsMotor.IsLinear(_motionController.ConfigHelperSync.MotorSettings.MotorType) ? Visibility.Collapsed : Visibility.Visible;
            }
        }
        public bool AdditionalPositionParametetersExpanded
        {
            get
            {
                return _isAdditionalPositionParametetersExpanded;
            }
            set
            {
                _isAdditionalPositionParametetersExpanded = value;
                base.OnPropertyChanged("AdditionalPositionParametetersExpanded");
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
                base.OnPropertyChanged("MotionScopeModel");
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
                base.OnPropertyChanged("MotionMonitoringModel");
            }
        }
        /// <summary>
        /// Empty when the status bar reports "N/A", otherwise the status bar message prefixed with
        /// a glyph and a space; it refreshes when the status bar raises a change named
        /// FaultMessage, which StatusBar_PropertyChanged forwards under that name.
        /// </summary>
        public String FaultMessage
        {
            get
            {
                string sFaultMessage = Statusbar.Instance.FaultMessage;
                if (sFaultMessage=="N/A")
                sFaultMessage = "";
                else
                sFaultMessage = "\xF071 " + sFaultMessage;
                return sFaultMessage;
            }
        }

        //************ PROFILER SETTINGS **************
        public double ProfileVelocity
        {
            // Getters read ConfigHelperSync while setters write into ConfigHelper and then push
            // the whole Profiler category to the drive; each settings property below that has a
            // setter follows the same split.
            get
            {
                return (_motionController.UnitsConverter.GetVelocityUserValue(_motionController.ConfigHelperSync.ProfilerSettings.ProfileVelocity));
            }
            set
            {
                // No OnPropertyChanged here; the view is refreshed through
                // ProfilerSettings_PropertyChanged when ConfigHelperSync raises a change, and that
                // handler is attached only between Load and Unload.
                _motionController.ConfigHelper.ProfilerSettings.ProfileVelocity = _motionController.UnitsConverter.GetVelocityDriveValue(value);

                CategoryHelper.WriteParametersOfCategory(Category.Profiler, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.Profiler, _motionController));
            }
        }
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
        public double MaximumVelocity
        {
            get
            {
                // Upper bound for the velocity editor, taken from the motion limits and converted
                // to the velocity unit.
                return _motionController.UnitsConverter.velocityNativeToUser(_motionController.ConfigHelperSync.MotionLimitsSettings.MaximumProfilerVelocity, this.VelocityUnits);
            }
        }
        public double ProfileAcceleration
        {
            get
            {
                return (_motionController.UnitsConverter.GetAccelerationUserValue(_motionController.ConfigHelperSync.ProfilerSettings.ProfileAcceleration));
            }
            set
            {
                _motionController.ConfigHelper.ProfilerSettings.ProfileAcceleration = _motionController.UnitsConverter.GetAccelerationDriveValue(value);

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
                // Acceleration and deceleration bounds come from the motion limits in the same way
                // as MaximumVelocity.
                return _motionController.UnitsConverter.accelerationNativeToUser(_motionController.ConfigHelperSync.MotionLimitsSettings.MaximumProfilerAcceleration, this.AccelerationUnits);
            }
        }
        public double MaximumDeceleration
        {
            get
            {
                return _motionController.UnitsConverter.accelerationNativeToUser(_motionController.ConfigHelperSync.MotionLimitsSettings.MaximumProfilerDeceleration, this.AccelerationUnits);
            }
        }
        public double ProfileDeceleration
        {
            get
            {
                return (_motionController.UnitsConverter.GetAccelerationUserValue(_motionController.ConfigHelperSync.ProfilerSettings.ProfileDeceleration));
            }
            set
            {
                _motionController.ConfigHelper.ProfilerSettings.ProfileDeceleration = _motionController.UnitsConverter.GetAccelerationDriveValue(value);

                CategoryHelper.WriteParametersOfCategory(Category.Profiler, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.Profiler, _motionController));
            }
        }


        //Motion Limits Settings
        public double MinimumPosition
        {
            get
            {
                // Lower software limit, converted to the user's unit.
                return (_motionController.UnitsConverter.GetPositionUserValue(_motionController.ConfigHelperSync.MotionLimitsSettings.MinimumPosition));
            }
            set
            {
                _motionController.ConfigHelper.MotionLimitsSettings.MinimumPosition = _motionController.UnitsConverter.GetPositionDriveValue(value);

                CategoryHelper.WriteParametersOfCategory(Category.MotionLimits, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.MotionLimits, _motionController));

                // After the write, a target below the new minimum is raised to it: target 100 with
                // a new minimum of 250 becomes 250. The TargetPosition setter converts it back to
                // native units.
                TargetPosition = Math.Max(TargetPosition, MinimumPosition);
            }
        }
        public double MaximumPosition
        {
            get
            {
                return (_motionController.UnitsConverter.GetPositionUserValue(_motionController.ConfigHelperSync.MotionLimitsSettings.MaximumPosition));
            }
            set
            {
                _motionController.ConfigHelper.MotionLimitsSettings.MaximumPosition = _motionController.UnitsConverter.GetPositionDriveValue(value);

                CategoryHelper.WriteParametersOfCategory(Category.MotionLimits, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.MotionLimits, _motionController));

                // Lowers the target to a new maximum: target 500 with a maximum of 300 becomes
                // 300.
                TargetPosition = Math.Min(TargetPosition, MaximumPosition);
            }
        }
        public double MinimumPositionValue
        {
            get
            {
                // Edge of the range a 32-bit signed native position can hold, in user units; the
                // editors use these as outer bounds.
                return _motionController.UnitsConverter.positionNativeToUser((double)int.MinValue, this.PositionUnit);
            }
        }
        public double MaximumPositionValue
        {
            get
            {
                return _motionController.UnitsConverter.positionNativeToUser((double)int.MaxValue, this.PositionUnit);
            }
        }
        public double PositionTickFrecuency
        {
            get
            {
                // Magnitude of the lowest representable position: |int.MinValue| = 2147483648
                // native units, converted to the user's unit.
                return Math.Abs(this.MinimumPositionValue);
            }
        }


        //Monitoring Motion
        public string DriveName
        {
            get
            {
                return MCManagerClass.Instance.CurrentDriveInfo.Name;
            }
        }
        public string DisplayDriveName
        {
            get
            {
                // Falls back to the raw drive name when no online controller with that name is
                // found.
                string displayDriveName = this.DriveName;
                MotionController mc = MCManagerClass.Instance.getOnlineMCByName(this.DriveName);
                if (mc != null)
                {
                    displayDriveName = mc.DisplayName;
                }
                return displayDriveName;
            }
        }

        public double DriveVoltage
        {
            get
            {
                return _dDriveVoltage;
            }
            set
            {
                _dDriveVoltage = value;
                // Written from the actual-position worker once per run.
                base.OnPropertyChanged("DriveVoltage");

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
                base.OnPropertyChanged("DriveTemperature");

            }
        }

        //Thresholds Settings
        public double PositionWindow
        {
            get
            {
                // Window values are position quantities and go through the position converter; the
                // two times are passed as raw UInt16.
                return (_motionController.UnitsConverter.GetPositionUserValue(_motionController.ConfigHelperSync.ThresholdsSettings.PositionWindow));
            }
            set
            {
                _motionController.ConfigHelper.ThresholdsSettings.PositionWindow = _motionController.UnitsConverter.GetPositionDriveValue(value);

                CategoryHelper.WriteParametersOfCategory(Category.MotionThresholds, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.MotionThresholds, _motionController));
            }
        }
        public UInt16 PositionWindowTime
        {
            get
            {
                return (_motionController.ConfigHelperSync.ThresholdsSettings.PositionWindowTime);
            }
            set
            {
                _motionController.ConfigHelper.ThresholdsSettings.PositionWindowTime = value;

                CategoryHelper.WriteParametersOfCategory(Category.MotionThresholds, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.MotionThresholds, _motionController));
            }
        }
        public double ErrorWindow
        {
            get
            {
                return (_motionController.UnitsConverter.GetPositionUserValue(_motionController.ConfigHelperSync.ThresholdsSettings.ErrorWindow));
            }
            set
            {
                _motionController.ConfigHelper.ThresholdsSettings.ErrorWindow = _motionController.UnitsConverter.GetPositionDriveValue(value);

                CategoryHelper.WriteParametersOfCategory(Category.MotionThresholds, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.MotionThresholds, _motionController));
            }
        }
        public UInt16 ErrorTimeout
        {
            get
            {
                return (_motionController.ConfigHelperSync.ThresholdsSettings.ErrorTimeout);
            }
            set
            {
                _motionController.ConfigHelper.ThresholdsSettings.ErrorTimeout = value;

                CategoryHelper.WriteParametersOfCategory(Category.MotionThresholds, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.MotionThresholds, _motionController));
            }
        }

        //Position Loop Settings
        public UInt32 PositionProportionalGain
        {
            get
            {
                // Position-loop gains are passed as raw UInt32 with no unit conversion; each
                // setter pushes the PositionLoop category.
                return (_motionController.ConfigHelperSync.PositionLoopSettings.ProportionalGain);
            }
            set
            {
                _motionController.ConfigHelper.PositionLoopSettings.ProportionalGain = value;

                CategoryHelper.WriteParametersOfCategory(Category.PositionLoop, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.PositionLoop, _motionController));
            }
        }
        public UInt32 PositionIntegralGain
        {
            get
            {
                return (_motionController.ConfigHelperSync.PositionLoopSettings.IntegralGain);
            }
            set
            {
                _motionController.ConfigHelper.PositionLoopSettings.IntegralGain = value;

                CategoryHelper.WriteParametersOfCategory(Category.PositionLoop, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.PositionLoop, _motionController));
            }
        }
        public UInt32 PositionDerivativeGain
        {
            get
            {
                return (_motionController.ConfigHelperSync.PositionLoopSettings.DerivativeGain);
            }
            set
            {
                _motionController.ConfigHelper.PositionLoopSettings.DerivativeGain = value;

                CategoryHelper.WriteParametersOfCategory(Category.PositionLoop, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.PositionLoop, _motionController));
            }
        }
        public UInt32 PositionIntegralAWGain
        {
            get
            {
                return (_motionController.ConfigHelperSync.PositionLoopSettings.IntegralAWGain);
            }
            set
            {
                _motionController.ConfigHelper.PositionLoopSettings.IntegralAWGain = value;

                CategoryHelper.WriteParametersOfCategory(Category.PositionLoop, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.PositionLoop, _motionController));
            }
        }
        public UInt32 PositionVelocityFFGain
        {
            get
            {
                return (_motionController.ConfigHelperSync.PositionLoopSettings.VelocityFFGain);
            }
            set
            {
                _motionController.ConfigHelper.PositionLoopSettings.VelocityFFGain = value;

                CategoryHelper.WriteParametersOfCategory(Category.PositionLoop, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.PositionLoop, _motionController));
            }
        }
        public UInt32 PositionAccelerationFFGain
        {
            get
            {
                return (_motionController.ConfigHelperSync.PositionLoopSettings.AccelerationFFGain);
            }
            set
            {
                _motionController.ConfigHelper.PositionLoopSettings.AccelerationFFGain = value;

                CategoryHelper.WriteParametersOfCategory(Category.PositionLoop, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.PositionLoop, _motionController));
            }
        }
        public UInt32 PositionIntegralLimit
        {
            get
            {
                return (_motionController.ConfigHelperSync.PositionLoopSettings.IntegralLimit);
            }
            set
            {
                _motionController.ConfigHelper.PositionLoopSettings.IntegralLimit = value;

                CategoryHelper.WriteParametersOfCategory(Category.PositionLoop, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.PositionLoop, _motionController));
            }
        }
        #endregion

        #region PRIVATE METHODS
        /// <summary>
        /// Detects a CAN node through the first channel of the online device; any exception during
        /// that lookup is swallowed and leaves _isCANNode false. It then sets the jog defaults and
        /// collapses the additional parameters.
        /// </summary>
        private void InitializeVariables()
        {
            //CAN Node Behaviour Fix (the velocity object comes with default values)
            _isCANNode = false;
            try
            {
                if (
                            (_motionController.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(_motionController.OnlineInfo.NodeID).NodeTypeGet() == MCLIB_NET.ENodeTypeManaged.CAN) ||
                            (_motionController.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(_motionController.OnlineInfo.NodeID).NodeTypeGet() == MCLIB_NET.ENodeTypeManaged.CAN)
                            )
                {
                    _isCANNode = true;
                }
            }
            catch { }




            _dPositionIncrement = DEFAULT_POSITION_INCREMENT;//custom value in motion controller
            _dPositionTurns = DEFAULT_POSITION_TURNS;

            _isAdditionalPositionParametetersExpanded = false;
        }

        /// <summary>
        /// Raises change notifications for the motion, profiler, limit, threshold and position-loop
        /// properties so the view re-reads them. It is used by Load, by LoadConfiguration and on
        /// units-converter changes, since a unit change alters most displayed numbers.
        /// </summary>
        private void UpdateUI()
        {

            ////Motion UI
            OnPropertyChanged("IsMotorEnabled");
            OnPropertyChanged("IsEnableMotorEnabled");
            OnPropertyChanged("IsDisableMotorEnabled");

            OnPropertyChanged("TargetPosition");
            OnPropertyChanged("IsPositionInteger");
            OnPropertyChanged("PositionUnit");

            OnPropertyChanged("ActualPosition");
            OnPropertyChanged("TargetPositionReachedBackground");
            OnPropertyChanged("MotorDisabledBackground");
            OnPropertyChanged("InternalLimitBackground");
            OnPropertyChanged("MovingToNewPositionBackground");
            OnPropertyChanged("FollowingErrorBackground");

            OnPropertyChanged("PositionIncrement");
            OnPropertyChanged("IsRotaryMotorVisibility");


            ////Profiler
            UpdateProfilerUI();

            //Motion Limits
            UpdateLimitUI();

            //Position Error
            UpdateThresholdUI();


            //Position Loop
            UpdatePositionLoopUI();
        }
        private void UpdateProfilerUI()
        {
            OnPropertyChanged("ProfileVelocity");
            OnPropertyChanged("VelocityUnits");
            OnPropertyChanged("IsIntegerVelocity");
            OnPropertyChanged("MaximumVelocity");
            OnPropertyChanged("IsIntegerAcceleration");
            OnPropertyChanged("ProfileAcceleration");
            OnPropertyChanged("AccelerationUnits");
            OnPropertyChanged("MaximumAcceleration");
            OnPropertyChanged("ProfileDeceleration");
            OnPropertyChanged("MaximumDeceleration");
        }
        private void UpdateLimitUI()
        {
            OnPropertyChanged("MinimumPosition");
            OnPropertyChanged("MaximumPosition");
            OnPropertyChanged("MinimumPositionValue");
            OnPropertyChanged("MaximumPositionValue");
            OnPropertyChanged("PositionTickFrecuency");
        }
        private void UpdateThresholdUI()
        {
            OnPropertyChanged("PositionWindow");
            OnPropertyChanged("PositionWindowTime");
            OnPropertyChanged("ErrorWindow");
            OnPropertyChanged("ErrorTimeout");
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

        /// <summary>
        /// Attaches to the units converter and five settings groups; Unload removes them again, and
        /// a second Load without an Unload in between would attach every handler twice.
        /// </summary>
        private void SubscribeToMotionControllerPropertiesChanged()
        {
            _motionController.UnitsConverter.PropertyChanged += UnitsConverter_PropertyChanged;
            _motionController.ConfigHelperSync.MotionLimitsSettings.PropertyChanged += MotionLimitsSettings_PropertyChanged;
            _motionController.ConfigHelperSync.ProfilerSettings.PropertyChanged += ProfilerSettings_PropertyChanged;
            _motionController.ConfigHelperSync.ThresholdsSettings.PropertyChanged += ThresholdsSettings_PropertyChanged;
            _motionController.ConfigHelperSync.MotorSettings.PropertyChanged += MotorSettings_PropertyChanged;
            _motionController.ConfigHelperSync.PositionLoopSettings.PropertyChanged += PositionLoopSettings_PropertyChanged;
        }
        private void UnsubscribeToMotionControllerPropertiesChanged()
        {
            _motionController.UnitsConverter.PropertyChanged -= UnitsConverter_PropertyChanged;
            _motionController.ConfigHelperSync.MotionLimitsSettings.PropertyChanged -= MotionLimitsSettings_PropertyChanged;
            _motionController.ConfigHelperSync.ProfilerSettings.PropertyChanged -= ProfilerSettings_PropertyChanged;
            _motionController.ConfigHelperSync.ThresholdsSettings.PropertyChanged -= ThresholdsSettings_PropertyChanged;
            _motionController.ConfigHelperSync.MotorSettings.PropertyChanged -= MotorSettings_PropertyChanged;
            _motionController.ConfigHelperSync.PositionLoopSettings.PropertyChanged -= PositionLoopSettings_PropertyChanged;
        }

        private void UnitsConverter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Skipped while the connection is lost, so a dropped drive does not trigger a full
            // refresh whose getters read from it.
            if (_motionController != null && !_motionController.ConnectionLost)
            {
                UpdateUI();
            }
        }
        private void MotorSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only MotorType matters, because it decides linear or rotary visibility.
            if (e.PropertyName == "MotorType")
            {
                OnPropertyChanged("IsRotaryMotorVisibility");
            }
        }
        /// <summary>
        /// Maps settings property names to the names this view model exposes; names not listed are
        /// ignored.
        /// </summary>
        private void MotionLimitsSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "MinimumPosition")
            {
                OnPropertyChanged("MinimumPosition");
            }
            else if (e.PropertyName == "MaximumPosition")
            {
                OnPropertyChanged("MaximumPosition");
            }
            else if (e.PropertyName == "MaximumProfilerVelocity")
            {
                OnPropertyChanged("MaximumVelocity");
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
        private void ProfilerSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ProfileVelocity")
            {
                OnPropertyChanged("ProfileVelocity");
            }
            else if (e.PropertyName == "ProfileAcceleration")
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
            if (e.PropertyName == "PositionWindow")
            {
                OnPropertyChanged("PositionWindow");
            }
            else if (e.PropertyName == "PositionWindowTime")
            {
                OnPropertyChanged("PositionWindowTime");
            }
            else if (e.PropertyName == "ErrorWindow")
            {
                OnPropertyChanged("ErrorWindow");
            }
            else if (e.PropertyName == "ErrorTimeout")
            {
                OnPropertyChanged("ErrorTimeout");
            }
        }
        private void PositionLoopSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Settings names lack the Position prefix used by this view model, so each one is
            // mapped by hand.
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
        #region SCOPE
        public void ScopeWorkerCancelled(object sender, EventArgs e)
        {
            // Only logs to the console.
            Console.WriteLine("Cancelled!");
        }
        #region  ZOOM COMMANDS

        public ICommand ZoomingOutCommand { get; private set; }
        public void OnZoomingOut(object arg)
        {
            Console.WriteLine("ZoomingOut!");
        }

        #endregion

        #region  RESET COMMANDS

        public ICommand ResetScopeCommand { get; private set; }
        public void OnResetScope(object arg)
        {
            // Only sets IsResetActive on the scope model.
            MotionScopeModel.IsResetActive = true;
        }

        #endregion

        #endregion
        #region  ENABLE DISABLE COMMANDS

        public ICommand EnableMotorCommand { get; private set; }
        /// <summary>
        /// BeforeMotionStart runs first, on the calling thread. The button flags change at once,
        /// but the Motion category write and the worker start happen only when the profile worker
        /// is idle; the operation mode is written before the worker starts, so the drive is in
        /// profile-position mode before the worker enables it. The scope worker starts too, unless
        /// the user paused it.
        /// </summary>
        public void OnEnableMotor(object arg)
        {
            if (this.BeforeMotionStart != null)
            {
                this.BeforeMotionStart();
            }

            this.IsMotorEnabled = true;
            this.IsEnableMotorEnabled = false;
            this.IsDisableMotorEnabled = true;

            if (!_bWorkerProfilePosition.IsBusy)
            {
                _motionController.ConfigHelper.MotionSettings.OperationMode = OperationMode.ProfilePosition;
                CategoryHelper.WriteParametersOfCategory(Category.Motion, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.Motion, _motionController));

                _bWorkerProfilePosition.RunWorkerAsync();
            }
            if (ScopePaused == false)
                if (!MotionScopeModel.Worker.IsBusy)
                    MotionScopeModel.Worker.RunWorkerAsync();
        }

        public ICommand DisableMotorCommand { get; private set; }
        /// <summary>
        /// Only requests cancellation. IsMotorEnabled stays true, and status-word indicators keep
        /// updating, until the profile worker leaves its loop and its completion handler clears the
        /// flags.
        /// </summary>
        public void OnDisableMotor(object arg)
        {
            this.IsEnableMotorEnabled = true;
            this.IsDisableMotorEnabled = false;
            if (_bWorkerProfilePosition.WorkerSupportsCancellation)
            {
                _bWorkerProfilePosition.CancelAsync();
            }
            if (MotionScopeModel.Worker.WorkerSupportsCancellation)
            {
                MotionScopeModel.Worker.CancelAsync();
            }
        }
        #endregion
        /// <summary>
        /// Index 0 is the scope tab and index 1 the monitoring tab. Choosing index 0 stops
        /// monitoring and starts the scope worker if it is idle; any other index stops the scope.
        /// Monitoring itself is started by the TargetPosition getter, not here.
        /// </summary>
        public int TabSelectedIndex
        {
            get
            {
                return _selectedIndex;
            }
            set
            {
                // Reselecting the current tab returns at once, so no worker is started or
                // cancelled.
                if (_selectedIndex == value)
                    return;
                if (value == 0)//the fist tab was selected
                {
                    if (MotionMonitoringModel.Worker.WorkerSupportsCancellation)
                    {
                        MotionMonitoringModel.Worker.CancelAsync();
                    }
                    if(!MotionScopeModel.Worker.IsBusy)
                        MotionScopeModel.Worker.RunWorkerAsync();
                }
                else
                {
                    if(MotionScopeModel.Worker.WorkerSupportsCancellation)
                        MotionScopeModel.Worker.CancelAsync();
                }
                _selectedIndex = value;
                this.OnPropertyChanged("SelectedIndex");
            }
        }
        /// <summary>
        /// Starts at 0, the scope tab.
        /// </summary>
        int _selectedIndex;

        #region MOVEMENT COMMANDS

        public ICommand IncreasePositionCommand { get; private set; }
        public void OnIncreasePosition(object arg)
        {
            // Adds one jog step and clamps at MaximumPosition: target 900, step 1000 and maximum
            // 1500 give 1500 rather than 1900.
            TargetPosition = Math.Min(TargetPosition + PositionIncrement, MaximumPosition);
        }
        public ICommand DecreasePositionCommand { get; private set; }
        public void OnDecreasePosition(object arg)
        {
            // Subtracts one jog step, clamped at MinimumPosition.
            TargetPosition = Math.Max(TargetPosition - PositionIncrement, MinimumPosition);
        }
        public ICommand OneTurnToRightCommand { get; private set; }
        public void OnOneTurnToRight(object arg)
        {
            // One turn's length in the current unit comes from converting 360 in the degree unit
            // to native and back to PositionUnit. With PositionUnit in degrees, 2 turns from 100
            // ask for 820, capped at MaximumPosition.
            TargetPosition = Math.Min(TargetPosition + (PositionTurns * (_motionController.UnitsConverter.positionNativeToUser(_motionController.UnitsConverter.positionUserToNative(360, "º"), this.PositionUnit))), MaximumPosition);
        }
        public ICommand OneTurnToLeftCommand { get; private set; }
        public void OnOneTurnToLeft(object arg)
        {
            TargetPosition = Math.Max(TargetPosition - (PositionTurns * (_motionController.UnitsConverter.positionNativeToUser(_motionController.UnitsConverter.positionUserToNative(360, "º"), this.PositionUnit))), MinimumPosition);
        }
        public ICommand PauseScopeCommand { get; private set; }
        public void OnPauseScope(object arg)
        {
            // ScopePaused is set before the cancel, so OnEnableMotor will not restart the scope.
            ScopePaused = true;
            MotionScopeModel._bWorkerScopePosition.CancelAsync();
        }
        public ICommand PlayScopeCommand { get; private set; }
        public void OnPlayScope(object arg)
        {
            ScopePaused = false;
            // Restarts the scope worker only if its previous run has finished; while a
            // cancellation is still pending this does nothing, and the scope stays stopped until
            // play is pressed again.
            if (!MotionScopeModel._bWorkerScopePosition.IsBusy)
                MotionScopeModel._bWorkerScopePosition.RunWorkerAsync();
        }
        #endregion

        #region PROFILE POSITION

        /// <summary>
        /// Runs on the worker thread for as long as the motor is enabled. It writes 0 to object
        /// 0x2430 sub 0 and aborts if the drive reports an error, enables operation, raises
        /// AfterMotionStart, sends control word 0x000f and the current target, then every 150 ms
        /// resends the target if the UI changed it. On cancellation it returns the drive to
        /// SwitchOn unless the drive is in quick stop or fault reaction.
        /// </summary>
        private void WorkerProfilePositionDoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            try
            {
                {
                    //Modificar el objeto 0x2430 sub=0 y se coloca a 0 -> es para que cuando haya una falla se salga de este modo
                    //falla y el drive permita seguir mandando posiciones
                    if(_motionController.writeMCObjectToNetworkConfirmed("0x2430", "0x00", ((ushort)0).ToString()).ErrorFound)
                    {
                        // A failed confirmation aborts before any state change; the catch below
                        // shows the exception's message.
                        throw new Exception();
                    }
                    MCObject controlWordObject = _motionController.getObjectByIndex("0x6040", "0x00");
                    MCObject targetPositionObject = _motionController.getObjectByIndex("0x607A", "0x00");

                    // Status-bar polling is switched off only for the state-machine change; if
                    // setStateMachine throws, the catch below switches it back on.
                    Statusbar.Instance.CanPoolDriveInformation = false;
                    _motionController.setStateMachine(MCLIB_NET.EStateMachineStatusManaged.OperationEnabled, false);
                    Statusbar.Instance.CanPoolDriveInformation = true;

                    
                    // Invoke blocks until the handlers finish on the UI thread, so they run before
                    // the first control word is written.
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                                                        new System.Action(
                                                            delegate()
                                                            {
                                                                if (AfterMotionStart != null)
                                                                {
                                                                    AfterMotionStart();
                                                                }
                                                            }
                                                        )
                    );
                    // Control word goes to its base value before the first target;
                    // SetNewTargetPosition raises and lowers it around each target.
                    UInt16 controlWord = 0x000f;
                    controlWordObject.Value = "0x" + controlWord.ToString("X");
                    _motionController.writeMCObjectToNetwork(controlWordObject);

                    // The first target is sent without a check, and its value becomes the baseline
                    // for change detection in the loop.
                    double dPreviousTargetPosition = _dTargetPosition;
                    SetNewTargetPosition(controlWordObject, targetPositionObject, dPreviousTargetPosition);


                    while (!worker.CancellationPending)
                    {
                        try
                        {
                            // Copied once per pass, so the comparison and the write use the same
                            // value even if the UI changes it in between.
                            double dNewTargetPosition = _dTargetPosition;

                            // A failed write is swallowed and dPreviousTargetPosition is not
                            // updated, so the same target is tried again on the next pass.
                            if (dPreviousTargetPosition != dNewTargetPosition)
                            {
                                SetNewTargetPosition(controlWordObject, targetPositionObject, dNewTargetPosition);

                                dPreviousTargetPosition = dNewTargetPosition;
                            }
                        }
                        catch { }

                        System.Threading.Thread.Sleep(PROFILE_POSITION_POLLING_ms);
                    }

                    // Returning to SwitchOn is skipped while the status bar shows the drive in
                    // quick stop or fault reaction.
                    if ((Statusbar.Instance.DriveStatus != StateMachine.QuickStopActive) && (Statusbar.Instance.DriveStatus != StateMachine.FaultReactionActive))
                    {
                        _motionController.setStateMachine(MCLIB_NET.EStateMachineStatusManaged.SwitchOn, false);
                    }

         
                    // Marks the run as cancelled; the completion handler does the same UI reset on
                    // either path.
                    e.Cancel = true;
                }
            }
            catch (Exception ex)
            {
                // Re-enables status-bar polling in case the failure came while it was off.
                Statusbar.Instance.CanPoolDriveInformation = true;
                if (!_motionController.ConnectionLost)
                {
                    // BeginInvoke queues the error dialog on the UI thread without blocking the
                    // worker; no dialog appears when the connection is lost or no owner-window
                    // handler is attached.
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(() =>
                    {
                   if (GetOwnerWindow != null)
                            MCManagerClass.ShowError(ex.Message, GetOwnerWindow());
                    }));
                }
            }
        }
        /// <summary>
        /// Writes the target as text in native units, then pulses the control word from 0x003f back
        /// to 0x000f. The two values differ only in bits 4 and 5 (0x0030), so each call raises and
        /// lowers those bits once; between the two writes the thread sleeps 150 ms unless the node
        /// is CAN.
        /// </summary>
        private void SetNewTargetPosition(MCObject controlWordObject, MCObject targetPositionObject, double dTargetPosition)
        {
            targetPositionObject.Value = dTargetPosition.ToString();
            _motionController.writeMCObjectToNetwork(targetPositionObject);

            UInt16 controlWord = (UInt16)0x003f;
            controlWordObject.Value = "0x" + controlWord.ToString("X");
            _motionController.writeMCObjectToNetwork(controlWordObject);
            if (!_isCANNode)
            {
                System.Threading.Thread.Sleep(ENOUGH_TIME_TO_RECEIVE_THE_NEXT_STATUSWORD_CHANGE_AFTER_INHIBIT_TIME);
            }

            controlWord = (UInt16)0x000f;
            controlWordObject.Value = "0x" + controlWord.ToString("X");
            _motionController.writeMCObjectToNetwork(controlWordObject);
        }
        /// <summary>
        /// Runs after normal cancellation and after the exception path alike. On the UI thread it
        /// restores the button states, clears the status-word indicators and raises
        /// AfterMotionStop.
        /// </summary>
        private void WorkerProfilePositionWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
            {
                IsMotorEnabled = false;
                IsEnableMotorEnabled = true;
                IsDisableMotorEnabled = false;

                _isTargetReached = false;
                _isInternalLimitActive = false;
                _isFollowingErrorActive = false;
                OnPropertyChanged("TargetPositionReachedBackground");
                OnPropertyChanged("MotorDisabledBackground");
                OnPropertyChanged("InternalLimitBackground");
                OnPropertyChanged("FollowingErrorBackground");

                if (this.AfterMotionStop != null)
                {
                    this.AfterMotionStop();
                }
            }));
        }
        #endregion

        #region ACTUAL POSITION
        /// <summary>
        /// Reads drive voltage and temperature once per run, then loops until cancelled, reading
        /// the actual position whenever more than 200 ms have passed. Read failures are swallowed,
        /// so a missed read leaves the last value on screen.
        /// </summary>
        private void WorkerActualPositionDoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            // Looked up by name on each run; voltage and temperature objects come from this
            // controller, the position object from _motionController.
            MotionController onlineMotionController = MCManagerClass.Instance.getOnlineMCByName(this.DriveName);

            //Getting System Reference Of all Needed Items
            MCObject driveVoltageObject = onlineMotionController.getObjectByIndex("0x6079", "0x0");
            MCObject driveTemperatureObject = onlineMotionController.getObjectByIndex("0x20c2", "0x01");
            MCObject actualPositionObject = _motionController.getObjectByIndex("0x6064", "0x0");
            try
            {
                driveVoltageObject = onlineMotionController.readMCObjectFromNetwork(driveVoltageObject);
                // Raw readings are divided by 1000 and rounded to one decimal: a raw 24312 becomes
                // 24.3.
                DriveVoltage = Math.Round(DataConverter.getNumericValue32(driveVoltageObject.Value) / DEFAULT_POSITION_INCREMENT, 1);
                driveTemperatureObject = onlineMotionController.readMCObjectFromNetwork(driveTemperatureObject);
                DriveTemperature = Math.Round(DataConverter.getNumericValueU32(driveTemperatureObject.Value) / DEFAULT_POSITION_INCREMENT, 1);
            }
            catch { }

            // Without an actual-position object the worker ends at once, without polling.
            if (actualPositionObject != null)
            {
                try
                {
                    actualPositionObject = _motionController.readMCObjectFromNetwork(actualPositionObject);
                    _dActualPosition = DataConverter.getNumericValue32(actualPositionObject.Value);
                    OnPropertyChanged("ActualPosition");
                    OnPropertyChanged("sActualPosition");
                    OnPropertyChanged("IsActualPositionNegative");
                    OnPropertyChanged("NegativeBackground");
                }
                catch (Exception)
                {
                }

                MCManager.Models.Timer impulseCycleTimer = new MCManager.Models.Timer();
                // Polling window in milliseconds.
                UInt32 timeWindow = 200;
                long ticks = impulseCycleTimer.getTick();
                long timerStart = impulseCycleTimer.getTick();
                while (true)
                {
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }
                    ticks = impulseCycleTimer.getTick();
                    double timerNow = impulseCycleTimer.getEllapsedMilliseconds(timerStart, ticks);
                    // Past the window it reads and restarts the timer; inside the window it sleeps
                    // for what is left (50 ms elapsed gives a 150 ms sleep). Cancellation is
                    // checked before each read or sleep.
                    if (timerNow > timeWindow)
                    {
                        try
                        {
                            actualPositionObject = _motionController.readMCObjectFromNetwork(actualPositionObject);
                            _dActualPosition = DataConverter.getNumericValue32(actualPositionObject.Value);
                            OnPropertyChanged("ActualPosition");
                            OnPropertyChanged("sActualPosition");
                            OnPropertyChanged("IsActualPositionNegative");
                            OnPropertyChanged("NegativeBackground");
                        }
                        catch (Exception)
                        {
                        }
                        timerStart = impulseCycleTimer.getTick();
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(Math.Max((int)(timeWindow - (uint)timerNow), 0));
                    }
                }
            }
        }

        private void WorkerActualPositionWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Restarts polling when Load asked for it while the previous run was still winding
            // down; the flag is cleared first, so one request gives one restart.
            if (_mustStartActualPositionPolling)
            {
                _mustStartActualPositionPolling = false;
                _bWorkerActualPosition.RunWorkerAsync();// you can restart the polling task
            }
        }
        #endregion

        #region PUBLIC METHODS
        /// <summary>
        /// BeforeMotionStart is raised in OnEnableMotor on the caller's thread, AfterMotionStart
        /// from the profile worker on the UI thread after the drive is enabled, AfterMotionStop
        /// from the worker's completion handler.
        /// </summary>
        public event BeforeMotionStartDelegate BeforeMotionStart;
        public event AfterMotionStartDelegate AfterMotionStart;
        public event AfterMotionStopDelegate AfterMotionStop;
        /// <summary>
        /// Supplies the owner window for error dialogs; if no handler is attached, worker errors
        /// are not shown.
        /// </summary>
        public event GetOwnerWindowDelegate GetOwnerWindow;
        public void StatusWordNotificationReceived(Byte u8ID, UInt32 u32Index, Byte u8SubIndex, UInt32 dwObjSize, Int64 i64Data, bool isReadOperation)
        {
            // Notifications arriving while the motor is disabled are ignored, so the indicators
            // keep the cleared state set by the completion handler.
            if (_isMotorEnabled)
            {
                _isTargetReached = (i64Data & BIT_10_MASK) == BIT_10_MASK;
                _isInternalLimitActive = (i64Data & BIT_11_MASK) == BIT_11_MASK;
                _isFollowingErrorActive = (i64Data & BIT_13_MASK) == BIT_13_MASK;

                OnPropertyChanged("TargetPositionReachedBackground");
                OnPropertyChanged("MotorDisabledBackground");
                OnPropertyChanged("InternalLimitBackground");
                OnPropertyChanged("FollowingErrorBackground");
            }
        }

        /// <summary>
        /// Reads three lines in the order SaveConfiguration writes them: jog step in native units,
        /// turn count, expanded flag. A missing or malformed line makes Parse throw, leaving any
        /// earlier fields already assigned.
        /// </summary>
        public void LoadConfiguration(System.IO.StreamReader streamReader)//load
        {
            _dPositionIncrement = Double.Parse(streamReader.ReadLine());
            _dPositionTurns = Double.Parse(streamReader.ReadLine());
            _isAdditionalPositionParametetersExpanded = Boolean.Parse(streamReader.ReadLine());
            UpdateUI();
        }

        public void SaveConfiguration(System.IO.StreamWriter streamWriter)//save
        {
            // The step is saved in native units, so a file reloads to the same physical step
            // whatever unit is selected.
            streamWriter.WriteLine(_dPositionIncrement);
            streamWriter.WriteLine(_dPositionTurns);
            streamWriter.WriteLine(_isAdditionalPositionParametetersExpanded);
        }
        public void StopMotion()
        {
            // Goes through the command, so stopping from outside behaves like pressing Disable.
            DisableMotorCommand.Execute(null);
        }
        /// <summary>
        /// Attaches to the settings, refreshes the bound values and starts actual-position polling.
        /// If the previous polling run is still busy because Unload only requested cancellation, a
        /// restart is flagged for its completion handler instead, since RunWorkerAsync on a busy
        /// BackgroundWorker throws.
        /// </summary>
        public void Load()
        {
            //when the OnLoad event of the window is processed
            SubscribeToMotionControllerPropertiesChanged();
            this.UpdateUI();
            if (!_bWorkerActualPosition.IsBusy)
            {
                _mustStartActualPositionPolling = false;
                _bWorkerActualPosition.RunWorkerAsync();
            }
            else
            {
                _mustStartActualPositionPolling = true;
            }
        }
        /// <summary>
        /// Detaches the settings handlers, asks the polling worker to stop, then stops whichever of
        /// scope or monitoring belongs to the selected tab. The profile-position worker is left
        /// alone; stopping motion goes through StopMotion.
        /// </summary>
        public void Unload()
        {
            UnsubscribeToMotionControllerPropertiesChanged();
            if (_bWorkerActualPosition.WorkerSupportsCancellation)
            {
                _bWorkerActualPosition.CancelAsync();
            }


            if (TabSelectedIndex == 0)
            {
                if (MotionScopeModel.Worker.WorkerSupportsCancellation)
                {
                    MotionScopeModel.Worker.CancelAsync();
                }
            }
            else//TabSelectedIndex=1, you are in mointoring motion
            {
                if (MotionMonitoringModel.Worker.WorkerSupportsCancellation)
                {
                    MotionMonitoringModel.Worker.CancelAsync();
                }
            }
        }
        #endregion
        /// <summary>
        /// Re-raises each status-bar change under the same name, so properties of this view model
        /// that share a name with a status-bar property refresh with it.
        /// </summary>
        private void StatusBar_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);
        }
        #endregion

    }
}
