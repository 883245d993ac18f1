/*
 * Drives a multi-point profile-position sequence for one motion controller and mirrors its motion
 * settings for a WPF view. Fifteen MultiPoint slots hold target positions in user units, and a
 * PropertyChanged handler keeps captured slots ahead of empty ones and decides which slots may
 * capture. Enabling the motor switches the drive to profile position mode and starts a background
 * worker. That worker streams the captured targets through the control word and target position
 * objects, then waits for the statusword target-reached flag (to pause and repeat) or for
 * cancellation. Separate workers poll the actual position while the view is loaded and rebuild the
 * chart preview, with refresh requests coalesced. Load subscribes to the controller's settings
 * change notices and Unload removes them, so the two calls must be paired.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;

using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

using Microsoft.Practices.Prism.Commands;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;

using MCLIB_NET;
using MCManager;
using MCManager.Models;
using MCManager.Models.Chart;
using MCManager.Models.Enums;

namespace MCTools.ViewModels
{
    /// <summary>
    /// Implements IMotionViewModel for the multi-point view. All drive access goes through the
    /// MotionController passed in. Positions move between user units (UI, MultiPoint slots, chart)
    /// and native drive units (network objects, saved files) through that controller's
    /// UnitsConverter.
    /// </summary>
    public class MultiPointViewModel : ViewModelBase, IMotionViewModel
    {
        #region Constants
        /// <summary>
        /// Interval in milliseconds of the motion worker's wait loop, and the extra delay before
        /// that loop on non-CAN nodes. It also bounds how long a cancel request can go unnoticed
        /// there, outside the repeat pause.
        /// </summary>
        private const int PROFILE_POSITION_POLLING_ms = 150;
        private const int ENOUGH_TIME_TO_RECEIVE_THE_NEXT_STATUSWORD_CHANGE_AFTER_INHIBIT_TIME = 150;
        //Statusword masks
        private const long BIT_10_MASK = 0x400;
        /// <summary>
        /// Statusword bit 11 mask (0x800 = 1 &lt;&lt; 11), copied into _isInternalLimitActive by
        /// StatusWordNotificationReceived.
        /// </summary>
        private const long BIT_11_MASK = 0x800;
        /// <summary>
        /// Statusword bit 13 mask (0x2000 = 1 &lt;&lt; 13), copied into _isFollowingErrorActive.
        /// The bit 10 mask above (0x400) feeds _isTargetReached, which the motion worker also waits
        /// on.
        /// </summary>
        private const long BIT_13_MASK = 0x2000;

        //Default values of the new properties
        private const uint DEFAULT_PAUSE_BEFORE_REPEATING = 2000;

        //Max number of points in the Multi Point motion mode (based on the I351 Object 0x2430 Multipoint Interface, Subindex 0x00)
        private const int MAX_NUMBER_OF_POINTS = 15;
        #endregion Constants

        #region Private members
        //Reference to the parent view model
        private MotionController _motionController;

        //Gets and sets the visibility of the Enable and Disable motor buttons
        private bool _isMotorEnabled;
        //Gets and sets the Enable state of the Enable and Disbale motor buttons
        private bool _isDisableMotorEnabled;

        //The background worker
        private BackgroundWorker _bWorkerMultiPoint;
        //Background worker responsible for polling the Actual Position
        private BackgroundWorker _bWorkerActualPosition;
        //Actual position
        private double _dActualPosition;
        //Gets or sets the data source for the UI list
        private RadObservableCollection<MultiPoint> _multiPointList;
        //Variable for indicating that position polling must be started
        private bool _mustStartActualPositionPolling;

        //Variables for indicating the status of the Profile Position Mode
        private bool _isCANNode; //CANopen node

        //Variables for updating the status indicators background
        private bool _isTargetReached;
        /// <summary>
        /// Set from statusword bit 11 while the motor is enabled. It only changes the
        /// InternalLimitBackground brush.
        /// </summary>
        private bool _isInternalLimitActive;
        /// <summary>
        /// Set from statusword bit 13 and turns FollowingErrorBackground red. All three indicator
        /// flags are cleared together when the motion worker completes.
        /// </summary>
        private bool _isFollowingErrorActive;

        //NEW PROPERTIES
        //Gets and sets if the additional profile position parameters are expanded
        private bool _isAdditionalPositionParametetersExpanded;

        //This property controlls if the movement sequence is repeated
        private bool _isRepeatSequenceChecked;

        //This property controlls the time in miliseconds that the drive must wait to repeat the movement sequence. NOTE: Don't set 0 as default value for this property, because there is an infinite loop when using the range notation in the xaml. That means that PauseBeforeRepeating > 0
        private uint _u32PauseBeforeRepeating;

        //This property is used to prevent reentrant
        private bool _isUpdatingMultipointList;

        //Chart refresh
        private bool _mustRefreshChart;
        /// <summary>
        /// Builds the chart preview off the UI thread. OnRefreshChart starts it, or, if it is
        /// already running, sets _mustRefreshChart so it runs once more on completion.
        /// </summary>
        private BackgroundWorker _bWorkerRefreshChart;
        /// <summary>
        /// Chart points for the preview. Each refresh replaces this collection as a whole rather
        /// than editing it in place.
        /// </summary>
        private RadObservableCollection<ChartPoint> _motionChannel;
        #endregion Private members

        #region Constructors
        /// <summary>
        /// Needs a controller with online info and a units converter, since InitializeVariables
        /// reads both here. Subscriptions to the controller's settings are not made here; Load
        /// makes them.
        /// </summary>
        public MultiPointViewModel(MotionController motionController)
            : base()
        {
            // Must be assigned before InitializeVariables, which dereferences it for the CAN check
            // and through the slot conversion delegates.
            _motionController = motionController;

            // Initialize view model properties that are both controller instance dependant and UI initialization independent
            InitializeVariables();

            // Initialize Commands
            EnableMotorCommand = new DelegateCommand<object>(this.OnEnableMotor);
            // Disable only requests cancellation; the motion worker finishes its current wait step
            // before the drive is switched back.
            DisableMotorCommand = new DelegateCommand<object>(this.OnDisableMotor);
            // Executed from point and list change handlers as well as from the view;
            // OnRefreshChart coalesces overlapping requests.
            RefreshChartCommand = new DelegateCommand<object>(this.OnRefreshChart);

            // Background workers

            //Profile Position
            _bWorkerMultiPoint = new BackgroundWorker();
            // Runs the whole multi-point sequence. With repeat off, its wait loop runs until
            // cancellation, so CancelAsync is the normal way it ends and
            // WorkerSupportsCancellation has to stay true.
            _bWorkerMultiPoint.DoWork += new DoWorkEventHandler(WorkerProfilePositionDoWork);
            _bWorkerMultiPoint.WorkerSupportsCancellation = true;
            // The completed handler resets buttons and status flags whether the run ended by
            // cancellation or by an exception.
            _bWorkerMultiPoint.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerProfilePositionWorkCompleted);

            //Actual position
            _bWorkerActualPosition = new BackgroundWorker();
            // Polls object 0x6064 roughly every 200 ms between Load and Unload.
            _bWorkerActualPosition.DoWork += new DoWorkEventHandler(WorkerActualPositionDoWork);
            _bWorkerActualPosition.WorkerSupportsCancellation = true;
            // The completed handler restarts polling if Load asked for it while the previous run
            // was still ending.
            _bWorkerActualPosition.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerActualPositionWorkCompleted);
            // Set by Load only when the poller is still busy, and consumed by
            // WorkerActualPositionWorkCompleted.
            _mustStartActualPositionPolling = false;

            //Status indicators
            _isTargetReached = false;
            // The indicator flags start cleared, so the brushes show the default background until
            // a statusword arrives during a sequence.
            _isInternalLimitActive = false;
            _isFollowingErrorActive = false;

            // Chart constants - Paint information
            _bWorkerRefreshChart = new BackgroundWorker();
            // Chart preview worker. DoWork reads a snapshot of the point list and assigns
            // MotionChannel.
            _bWorkerRefreshChart.DoWork += new DoWorkEventHandler(WorkerRefreshChartDoWork);
            _bWorkerRefreshChart.WorkerSupportsCancellation = true;
            _bWorkerRefreshChart.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerRefreshChartWorkCompleted);
            // Empty until the first refresh, which the first captured position requests.
            _motionChannel = new RadObservableCollection<ChartPoint>();

            // No refresh is queued at start.
            _mustRefreshChart = false;
        }
        #endregion Constructors

        #region Public properties
        /// <summary>
        /// True while a sequence is in progress: OnEnableMotor sets it and worker completion clears
        /// it. StatusWordNotificationReceived also checks the backing field to decide whether to
        /// decode statuswords.
        /// </summary>
        public bool IsMotorEnabled
        {
            get { return _isMotorEnabled; }
            set
            {
                _isMotorEnabled = value;
                OnPropertyChanged("IsMotorEnabled");
            }
        }

        /// <summary>
        /// Cleared by OnDisableMotor so the disable button cannot be pressed again during one stop.
        /// It is set again when enabling and after the worker completes.
        /// </summary>
        public bool IsDisableMotorEnabled
        {
            get { return _isDisableMotorEnabled; }
            set
            {
                _isDisableMotorEnabled = value;
                OnPropertyChanged("IsDisableMotorEnabled");
            }
        }

        #region Profile Position Mode Configuration/Status
        //Profile Position Mode

        public string PositionUnit
        {
            // Read live from the converter, so it follows the user's unit selection;
            // UnitsConverter_PropertyChanged re-announces it through UpdateUI.
            get { return _motionController.UnitsConverter.PositionUnit; }
        }

        /// <summary>
        /// Exposed as ObservableCollection while the field stays a RadObservableCollection, whose
        /// RemoveRange and AddRange the reorder code uses. The list keeps its fifteen slots; only
        /// their order and Position values change.
        /// </summary>
        public ObservableCollection<MultiPoint> MultiPointList
        {
            get { return _multiPointList; }
        }

        /// <summary>
        /// Backed by _dActualPosition in native units, which the polling worker writes. The getter
        /// converts on every read, so a unit change needs only a PropertyChanged notice; the setter
        /// converts the other way.
        /// </summary>
        public double ActualPosition
        {
            get { return _motionController.UnitsConverter.positionNativeToUser(_dActualPosition, PositionUnit); }
            set
            {
                _dActualPosition = _motionController.UnitsConverter.positionUserToNative(value, PositionUnit);
                OnPropertyChanged("ActualPosition");
            }
        }

        /// <summary>
        /// Lets the view choose integer or decimal editing for positions in the current unit.
        /// </summary>
        public bool IsPositionInteger
        {
            get { return _motionController.UnitsConverter.IsIntegerPosition(); }
        }

        /// <summary>
        /// Green while statusword bit 10 was last seen set during a sequence, default brush
        /// otherwise.
        /// </summary>
        public Brush TargetPositionReachedBackground
        {
            get
            {
                if (_isTargetReached)
                    return LayoutValues.StatusBarBackgroundGreenBrush;
                else
                    return LayoutValues.StatusBarBackgroundDefaultBrush;
            }
        }

        /// <summary>
        /// Green while bit 11 was last seen set, default brush otherwise.
        /// </summary>
        public Brush InternalLimitBackground
        {
            get
            {
                if (_isInternalLimitActive)
                    return LayoutValues.StatusBarBackgroundGreenBrush;
                else
                    return LayoutValues.StatusBarBackgroundDefaultBrush;
            }
        }

        /// <summary>
        /// Uses red rather than green because bit 13 reports a following error.
        /// </summary>
        public Brush FollowingErrorBackground
        {
            get
            {
                if (_isFollowingErrorActive)
                    return LayoutValues.StatusBarBackgroundRedBrush;
                else
                    return LayoutValues.StatusBarBackgroundDefaultBrush;
            }
        }

        //NEW PROPERTIES
        public bool AdditionalPositionParametetersExpanded
        {
            // Saved and loaded as the first line of the configuration file; it has no effect on
            // motion.
            get { return _isAdditionalPositionParametetersExpanded; }
            set
            {
                _isAdditionalPositionParametetersExpanded = value;
                OnPropertyChanged("AdditionalPositionParametetersExpanded");
            }
        }

        /// <summary>
        /// The motion worker reads this from its own thread at each wait step and at the end of
        /// each pass. When checked, the sequence restarts after target reached plus the pause. When
        /// unchecked, the worker waits for cancellation after one pass.
        /// </summary>
        public bool IsRepeatSequenceChecked
        {
            get { return _isRepeatSequenceChecked; }
            set
            {
                _isRepeatSequenceChecked = value;
                OnPropertyChanged("IsRepeatSequenceChecked");
            }
        }

        public uint PauseBeforeRepeating
        {
            // Milliseconds the worker sleeps after target reached before repeating; for example,
            // 2000 gives a two-second pause. The worker casts the value to int, so values above
            // int.MaxValue wrap negative and are clamped to 0.
            get { return _u32PauseBeforeRepeating; }
            set
            {
                 _u32PauseBeforeRepeating = value;
                OnPropertyChanged("PauseBeforeRepeating");
            }
        }

        // Profiler Settings
        /// <summary>
        /// Gets the Profile Velocity in the units currently defined
        /// </summary>
        public double ProfileVelocity
        {
            // The getter reads ConfigHelperSync and the setter writes ConfigHelper, then writes
            // the Profiler category to the drive. The setter raises no PropertyChanged itself; the
            // view hears of the change only through ProfilerSettings_PropertyChanged, which Load
            // subscribes.
            get { return _motionController.UnitsConverter.GetVelocityUserValue(_motionController.ConfigHelperSync.ProfilerSettings.ProfileVelocity); }
            set
            {
                // The user-unit value is converted to the drive value before it is stored.
                // ProfileAcceleration and ProfileDeceleration follow the same store-then-write
                // pattern.
                _motionController.ConfigHelper.ProfilerSettings.ProfileVelocity = _motionController.UnitsConverter.GetVelocityDriveValue(value);

                // Write to drive, async category since it is only one object.
                CategoryHelper.WriteParametersOfCategory(Category.Profiler, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.Profiler, _motionController));
            }
        }

        /// <summary>
        /// Gets the Velocity Unit currently defined to be shown along the UI
        /// </summary>
        public string VelocityUnits
        {
            get { return _motionController.UnitsConverter.VelocityUnit; }
        }

        /// <summary>
        /// Lets the view choose integer or decimal velocity editing.
        /// </summary>
        public bool IsIntegerVelocity
        {
            get { return _motionController.UnitsConverter.IsIntegerVelocity(); }
        }

        /// <summary>
        /// Gets the Maximum Velocity in the units currently defined
        /// </summary>
        public double MaximumVelocity
        {
            // Upper bound for the velocity editor, converted with VelocityUnits. It is
            // re-announced by MotionLimitsSettings_PropertyChanged when MaximumProfilerVelocity
            // changes.
            get { return _motionController.UnitsConverter.velocityNativeToUser(_motionController.ConfigHelperSync.MotionLimitsSettings.MaximumProfilerVelocity, VelocityUnits); }
        }

        /// <summary>
        /// Gets the Profile Acceleration in the units currently defined
        /// </summary>
        public double ProfileAcceleration
        {
            get { return _motionController.UnitsConverter.GetAccelerationUserValue(_motionController.ConfigHelperSync.ProfilerSettings.ProfileAcceleration); }
            set
            {
                _motionController.ConfigHelper.ProfilerSettings.ProfileAcceleration = _motionController.UnitsConverter.GetAccelerationDriveValue(value);

                // Write to drive, async category since it is only one object.
                CategoryHelper.WriteParametersOfCategory(Category.Profiler, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.Profiler, _motionController));
            }
        }

        public string AccelerationUnits
        {
            get { return _motionController.UnitsConverter.AccelerationUnit; }
        }

        public bool IsIntegerAcceleration
        {
            get { return _motionController.UnitsConverter.IsIntegerAcceleration(); }
        }

        /// <summary>
        /// Gets the Maximum Acceleration in the units currently defined
        /// </summary>
        public double MaximumAcceleration
        {
            // Acceleration and deceleration limits share AccelerationUnits for conversion.
            get { return _motionController.UnitsConverter.accelerationNativeToUser(_motionController.ConfigHelperSync.MotionLimitsSettings.MaximumProfilerAcceleration, AccelerationUnits); }
        }

        /// <summary>
        /// Gets the Maximum Deceleration in the units currently defined
        /// </summary>
        public double MaximumDeceleration
        {
            get { return _motionController.UnitsConverter.accelerationNativeToUser(_motionController.ConfigHelperSync.MotionLimitsSettings.MaximumProfilerDeceleration, AccelerationUnits); }
        }

        /// <summary>
        /// Gets the Profile Deceleration in the units currently defined
        /// </summary>
        public double ProfileDeceleration
        {
            get { return _motionController.UnitsConverter.GetAccelerationUserValue(_motionController.ConfigHelperSync.ProfilerSettings.ProfileDeceleration); }
            set
            {
                _motionController.ConfigHelper.ProfilerSettings.ProfileDeceleration = _motionController.UnitsConverter.GetAccelerationDriveValue(value);

                // Write to drive, async category since it is only one object.
                CategoryHelper.WriteParametersOfCategory(Category.Profiler, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.Profiler, _motionController));
            }
        }

        // Limit Settings
        /// <summary>
        /// Gets the Minimum Position Limit in the units currently defined
        /// </summary>
        public double MinimumPosition
        {
            // Lower soft limit in user units. It also supplies MotionMinSystemLimit for the
            // chart's vertical range.
            get { return _motionController.UnitsConverter.GetPositionUserValue(_motionController.ConfigHelperSync.MotionLimitsSettings.MinimumPosition); }
            set
            {
                // Same pattern as the profiler setters, but the MotionLimits category is written.
                // The view is updated through MotionLimitsSettings_PropertyChanged.
                _motionController.ConfigHelper.MotionLimitsSettings.MinimumPosition = _motionController.UnitsConverter.GetPositionDriveValue(value);

                // Write to drive, async category since it is only one object.
                CategoryHelper.WriteParametersOfCategory(Category.MotionLimits, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.MotionLimits, _motionController));
            }
        }

        /// <summary>
        /// Gets the Maximum Position Limit in the units currently defined
        /// </summary>
        public double MaximumPosition
        {
            // Upper soft limit in user units. It also supplies MotionMaxSystemLimit.
            get { return _motionController.UnitsConverter.GetPositionUserValue(_motionController.ConfigHelperSync.MotionLimitsSettings.MaximumPosition); }
            set
            {
                _motionController.ConfigHelper.MotionLimitsSettings.MaximumPosition = _motionController.UnitsConverter.GetPositionDriveValue(value);

                // Write to drive, async category since it is only one object.
                CategoryHelper.WriteParametersOfCategory(Category.MotionLimits, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.MotionLimits, _motionController));
            }
        }

        /// <summary>
        /// Both the Minimum and Maximum Position range
        /// </summary>
        public double MinimumPositionValue
        {
            // Editor range floor: the smallest 32-bit native position converted into the current
            // unit.
            get { return _motionController.UnitsConverter.positionNativeToUser((double)Int32.MinValue, PositionUnit); }
        }

        /// <summary>
        /// Gets the Maximum Position Value for Array position initialization, this depends on the Tick Frecuency
        /// </summary>
        public double MaximumPositionValue
        {
            // Editor range ceiling: the largest 32-bit native position in the current unit.
            get { return _motionController.UnitsConverter.positionNativeToUser((double)Int32.MaxValue, PositionUnit); }
        }

        /// <summary>
        /// This tiken frecuency depends on the display resolution selected by the user
        /// </summary>
        public double PositionTickFrecuency
        {
            // Equals the magnitude of MinimumPositionValue, that is 2^31 native counts in user
            // units. For a unit whose conversion leaves native values unchanged, this is
            // 2147483648.
            get { return Math.Abs((double)MinimumPositionValue); }
        }

        // Thresholds Settings
        /// <summary>
        /// Position Window (Threshold) in the units currently defined
        /// </summary>
        public double PositionWindow
        {
            get { return _motionController.UnitsConverter.GetPositionUserValue(_motionController.ConfigHelperSync.ThresholdsSettings.PositionWindow); }
            set
            {
                // Thresholds use the same pattern with the MotionThresholds category, and are
                // re-announced by ThresholdsSettings_PropertyChanged.
                _motionController.ConfigHelper.ThresholdsSettings.PositionWindow = _motionController.UnitsConverter.GetPositionDriveValue(value);

                // Write to drive, async category since it is only one object.
                CategoryHelper.WriteParametersOfCategory(Category.MotionThresholds, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.MotionThresholds, _motionController));
            }
        }

        public ushort PositionWindowTime
        {
            // Time values are ushort and pass through with no unit conversion.
            get { return _motionController.ConfigHelperSync.ThresholdsSettings.PositionWindowTime; }
            set
            {
                _motionController.ConfigHelper.ThresholdsSettings.PositionWindowTime = value;

                // Write to drive, async category since it is only one object.
                CategoryHelper.WriteParametersOfCategory(Category.MotionThresholds, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.MotionThresholds, _motionController));
            }
        }

        /// <summary>
        /// Following Error Window (Threshold) in the units currently defined
        /// </summary>
        public double ErrorWindow
        {
            get { return _motionController.UnitsConverter.GetPositionUserValue(_motionController.ConfigHelperSync.ThresholdsSettings.ErrorWindow); }
            set
            {
                _motionController.ConfigHelper.ThresholdsSettings.ErrorWindow = _motionController.UnitsConverter.GetPositionDriveValue(value);

                // Write to drive, async category since it is only one object.
                CategoryHelper.WriteParametersOfCategory(Category.MotionThresholds, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.MotionThresholds, _motionController));
            }
        }

        public ushort ErrorTimeout
        {
            get { return _motionController.ConfigHelperSync.ThresholdsSettings.ErrorTimeout; }
            set
            {
                _motionController.ConfigHelper.ThresholdsSettings.ErrorTimeout = value;

                // Write to drive, async category since it is only one object.
                CategoryHelper.WriteParametersOfCategory(Category.MotionThresholds, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.MotionThresholds, _motionController));
            }
        }

        // Position Settings
        public uint PositionProportionalGain
        {
            // Loop gains are raw uint values with no unit conversion. Each setter writes the whole
            // PositionLoop category.
            get { return _motionController.ConfigHelperSync.PositionLoopSettings.ProportionalGain; }
            set
            {
                _motionController.ConfigHelper.PositionLoopSettings.ProportionalGain = value;

                // Write to drive, async category since it is only one object.
                CategoryHelper.WriteParametersOfCategory(Category.PositionLoop, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.PositionLoop, _motionController));
            }
        }

        public uint PositionIntegralGain
        {
            get { return _motionController.ConfigHelperSync.PositionLoopSettings.IntegralGain; }
            set
            {
                _motionController.ConfigHelper.PositionLoopSettings.IntegralGain = value;

                // Write to drive, async category since it is only one object.
                CategoryHelper.WriteParametersOfCategory(Category.PositionLoop, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.PositionLoop, _motionController));
            }
        }

        public uint PositionDerivativeGain
        {
            get { return _motionController.ConfigHelperSync.PositionLoopSettings.DerivativeGain; }
            set
            {
                _motionController.ConfigHelper.PositionLoopSettings.DerivativeGain = value;

                // Write to drive, async category since it is only one object.
                CategoryHelper.WriteParametersOfCategory(Category.PositionLoop, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.PositionLoop, _motionController));
            }
        }

        public uint PositionIntegralAWGain
        {
            get { return _motionController.ConfigHelperSync.PositionLoopSettings.IntegralAWGain; }
            set
            {
                _motionController.ConfigHelper.PositionLoopSettings.IntegralAWGain = value;

                // Write to drive, async category since it is only one object.
                CategoryHelper.WriteParametersOfCategory(Category.PositionLoop, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.PositionLoop, _motionController));
            }
        }

        public uint PositionVelocityFFGain
        {
            get { return _motionController.ConfigHelperSync.PositionLoopSettings.VelocityFFGain; }
            set
            {
                _motionController.ConfigHelper.PositionLoopSettings.VelocityFFGain = value;

                // Write to drive, async category since it is only one object.
                CategoryHelper.WriteParametersOfCategory(Category.PositionLoop, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.PositionLoop, _motionController));
            }
        }

        public uint PositionAccelerationFFGain
        {
            get { return _motionController.ConfigHelperSync.PositionLoopSettings.AccelerationFFGain; }
            set
            {
                _motionController.ConfigHelper.PositionLoopSettings.AccelerationFFGain = value;

                // Write to drive, async category since it is only one object.
                CategoryHelper.WriteParametersOfCategory(Category.PositionLoop, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.PositionLoop, _motionController));
            }
        }

        public uint PositionIntegralLimit
        {
            get { return _motionController.ConfigHelperSync.PositionLoopSettings.IntegralLimit; }
            set
            {
                _motionController.ConfigHelper.PositionLoopSettings.IntegralLimit = value;

                // Write to drive, async category since it is only one object.
                CategoryHelper.WriteParametersOfCategory(Category.PositionLoop, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.PositionLoop, _motionController));
            }
        }
        #endregion Profile Position Mode Configuration/Status
        #region Chart Personalization
        /// <summary>
        /// Bound by the chart. WorkerRefreshChartDoWork replaces it wholesale, so this setter's
        /// PropertyChanged is what makes the chart read the new points.
        /// </summary>
        public RadObservableCollection<ChartPoint> MotionChannel
        {
            get { return _motionChannel; }
            set
            {
                _motionChannel = value;
                OnPropertyChanged("MotionChannel");
            }
        }

        public string ChartHorizontalAxisTitle
        {
            get { return "Time (ms)"; }
        }

        public string ChartVerticalAxisTitle
        {
            // Rebuilt on each read, so it follows unit changes; a unit named u gives "Position
            // (u)".
            get { return "Position (" + PositionUnit + ")"; }
        }

        /// <summary>
        /// The Maximum position is set as the General Limit of the position by default, it also adjust the Axis Y range 
        /// </summary>
        public double MotionMaxSystemLimit { get { return MaximumPosition; } }

        /// <summary>
        /// The Minimum position is set as the Genral limit of the position by default, it also adjust the Axis Y range
        /// </summary>
        public double MotionMinSystemLimit { get { return MinimumPosition; } }

        public Brush LegendBackground
        {
            get
            {
                // The configuration value is unboxed as a Color, so a missing or non-Color value
                // makes this cast throw.
                Color modifiedLegendBackgroundColor = (Color)(ConfigParametersManager.Instance.GetValue("chart_overlay_background_color"));
                // Each read creates a new brush in the configured color at 70% opacity.
                Brush originalLegendBackground = new SolidColorBrush { Color = modifiedLegendBackgroundColor, Opacity = 0.7 };
                return originalLegendBackground;
            }
        }
        public Visibility MotionLimitedWarningVisibility
        {
            get
            {
                // Fixed value: this view never shows the motion-limited warning.
                return Visibility.Collapsed;
            }
        }
        #endregion Chart Personalization
        #endregion Public properties
        #region Private commands
        /// <summary>
        /// Called once from the constructor. It detects whether the node is a CAN node and builds
        /// the fifteen empty slots.
        /// </summary>
        private void InitializeVariables()
        {
            #region CANopen Node Variables (CoE and CoE + SoE)
            _isCANNode = false;
            // Any failure while querying channel 0 or the node, such as a missing node, leaves
            // _isCANNode false.
            try   //If controller doesn't contain this objects
            {
                // A node counts as CAN when its type on channel 0 is ENodeTypeManaged.CAN.
                if (_motionController.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(_motionController.OnlineInfo.NodeID).NodeTypeGet() == ENodeTypeManaged.CAN
                 || _motionController.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(_motionController.OnlineInfo.NodeID).NodeTypeGet() == ENodeTypeManaged.CAN)
                {
                    _isCANNode = true;
                }
            }
            catch { }
            #endregion

            #region NEW PROPERTIES
            _isAdditionalPositionParametetersExpanded = false;
            _isRepeatSequenceChecked = false;
            // A non-zero default, in line with the note on the field.
            _u32PauseBeforeRepeating = DEFAULT_PAUSE_BEFORE_REPEATING;
            _isUpdatingMultipointList = false;

            _multiPointList = new RadObservableCollection<MultiPoint>();

            for (int i = 0; i < MAX_NUMBER_OF_POINTS; i++)
            {
                // Slots start with a null position and convert through this view model's
                // delegates, so they follow the current unit.
                MultiPoint newMultiPointPosition = new MultiPoint(null, this.GetUserPositionValue, this.GetNativePositionValue);
                // Each slot's change notice drives the reorder logic and, for Position changes,
                // the chart refresh.
                newMultiPointPosition.PropertyChanged += new PropertyChangedEventHandler(multiPoint_PropertyChanged);
                _multiPointList.Add(newMultiPointPosition);
            }

            // In an all-empty list only the first slot may capture, which is what
            // multiPoint_PropertyChanged would compute.
            _multiPointList[0].CanCapturePosition = true;
            // Subscribed after the list is filled, so the fifteen Add calls request no chart
            // refresh.
            _multiPointList.CollectionChanged += new NotifyCollectionChangedEventHandler(multiPointList_CollectionChanged);

            OnPropertyChanged("MultiPointList");
            #endregion NEW PROPERTIES
        }

        /// <summary>
        /// Native-to-user converter handed to each MultiPoint and used by LoadConfiguration on
        /// saved positions.
        /// </summary>
        private double GetUserPositionValue(double nativePostionValue)
        {
            return _motionController.UnitsConverter.GetPositionUserValue(nativePostionValue);
        }

        /// <summary>
        /// User-to-native converter handed to each MultiPoint and used by SaveConfiguration.
        /// </summary>
        private double GetNativePositionValue(double userPostionValue)
        {
            return _motionController.UnitsConverter.GetPositionDriveValue(userPostionValue);
        }

        /// <summary>
        /// Reads the value that the drive has at the position read from the encoder
        /// and passes it to the bound variable in the UI
        /// </summary>
        public void CapturePositionToMultipoint(MultiPoint multiPoint)
        {
            // Copies the last polled position in user units, so the value can be up to one polling
            // interval old.
            multiPoint.Position = ActualPosition;
        }

        /// <summary>
        /// Writes to the bound variable in the UI that there's no value
        /// </summary>
        public void DeletePositionFromMultipoint(MultiPoint multiPoint)
        {
            // An empty position moves the slot behind the captured ones when
            // multiPoint_PropertyChanged next reorders the list.
            multiPoint.Position = null;
        }

        /// <summary>
        /// Raises change notices for the bound properties so the view re-reads them after Load,
        /// LoadConfiguration or a unit change.
        /// </summary>
        private void UpdateUI()
        {
            OnPropertyChanged("IsMotorEnabled");
            OnPropertyChanged("IsDisableMotorEnabled");

            OnPropertyChanged("TargetPosition");
            OnPropertyChanged("IsPositionInteger");
            OnPropertyChanged("PositionUnit");
            OnPropertyChanged("ActualPosition");
            OnPropertyChanged("TargetPositionReachedBackground");
            OnPropertyChanged("InternalLimitBackground");
            OnPropertyChanged("MovingToNewPositionBackground");
            OnPropertyChanged("FollowingErrorBackground");

            OnPropertyChanged("PositionIncrement");
            OnPropertyChanged("MultiPointList");

            //Update UI from Additional Position Parameters
            OnPropertyChanged("IsAdditionalPositionParametetersExpanded");
            OnPropertyChanged("IsRepeatSequenceChecked");
            OnPropertyChanged("PauseBeforeRepeating");

            // Each group is also raised on its own by its settings handler; here they are all
            // raised together.
            UpdateProfilerUI();
            UpdateLimitUI();
            UpdateThresholdUI();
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
            // The range and tick properties depend on the current unit, so they are refreshed with
            // the limits.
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
        /// Keeps captured slots first, in their original relative order, with empty slots after
        /// them. It then allows capture on every captured slot and on the first empty one only.
        /// Example: [10, null, 20, null, ...] becomes [10, 20, null, null, ...], with capture
        /// allowed on 10, on 20 and on the first null.
        /// </summary>
        private void multiPoint_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // If multipointList variable doesn't create a loop when calling reorganizeCollection function
            if (!_isUpdatingMultipointList)
            {
                // Set before the list is touched, so nested notices from RemoveRange, AddRange and
                // CanCapturePosition changes do nothing. That includes the CollectionChanged chart
                // refresh.
                _isUpdatingMultipointList = true;

                // Empty slots are gathered in list order, so appending them again keeps their
                // relative order.
                RadObservableCollection<MultiPoint> pointsToRemove = new RadObservableCollection<MultiPoint>();

                for (int i = 0; i < _multiPointList.Count; i++)
                {
                    if (!_multiPointList[i].Position.HasValue)
                    {
                        pointsToRemove.Add(_multiPointList[i]);
                    }
                }

                //Reorganizing List
                _multiPointList.RemoveRange(pointsToRemove);
                // Removing and then appending moves the empty slots to the end. With no empty
                // slots, both calls get an empty range and nothing moves.
                _multiPointList.AddRange(pointsToRemove);

                // Tracks whether the first empty slot, the next place to capture, has been seen.
                bool firstNullFound = false;
                for (int i = 0; i < _multiPointList.Count; i++)
                {
                    if (_multiPointList[i].Position.HasValue)
                    {
                        _multiPointList[i].CanCapturePosition = true;
                    }
                    else
                    {
                        if (!firstNullFound)
                        {
                            _multiPointList[i].CanCapturePosition = true;
                            firstNullFound = true;
                        }
                        else
                        {
                            _multiPointList[i].CanCapturePosition = false;
                        }
                    }
                }
                OnPropertyChanged("MultiPointList");

                // Cleared before the refresh request, so later collection changes are handled
                // normally again.
                _isUpdatingMultipointList = false;

                // A captured or deleted position changes the preview.
                if (e.PropertyName == "Position")
                    RefreshChartCommand.Execute(null);
            }
        }

        /// <summary>
        /// Points taken out of the list and put back (a units change) change the preview too; the
        /// list's own reordering above is left out.
        /// </summary>
        private void multiPointList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Skips the notices raised by the reorder above, which runs with the flag set.
            if (!_isUpdatingMultipointList)
                RefreshChartCommand.Execute(null);
        }

        /// <summary>
        /// Called from Load, and each handler added here is removed in Unload. Calling Load twice
        /// without Unload would attach every handler twice, doubling each notice.
        /// </summary>
        private void SubscribeToMotionControllerPropertiesChanged()
        {
            // Unit changes re-read the whole UI and re-seat the point list.
            _motionController.UnitsConverter.PropertyChanged += new PropertyChangedEventHandler(UnitsConverter_PropertyChanged);
           
            _motionController.ConfigHelperSync.MotionLimitsSettings.PropertyChanged += new PropertyChangedEventHandler(MotionLimitsSettings_PropertyChanged);
            _motionController.ConfigHelperSync.ProfilerSettings.PropertyChanged += new PropertyChangedEventHandler(ProfilerSettings_PropertyChanged);
            _motionController.ConfigHelperSync.ThresholdsSettings.PropertyChanged += new PropertyChangedEventHandler(ThresholdsSettings_PropertyChanged);
            _motionController.ConfigHelperSync.PositionLoopSettings.PropertyChanged += new PropertyChangedEventHandler(PositionLoopSettings_PropertyChanged);
        }

        private void UnsubscribeToMotionControllerPropertiesChanged()
        {
            _motionController.UnitsConverter.PropertyChanged -= UnitsConverter_PropertyChanged;
            
            _motionController.ConfigHelperSync.MotionLimitsSettings.PropertyChanged -= MotionLimitsSettings_PropertyChanged;
            _motionController.ConfigHelperSync.ProfilerSettings.PropertyChanged -= ProfilerSettings_PropertyChanged;
            _motionController.ConfigHelperSync.ThresholdsSettings.PropertyChanged -= ThresholdsSettings_PropertyChanged;
            _motionController.ConfigHelperSync.PositionLoopSettings.PropertyChanged -= PositionLoopSettings_PropertyChanged;
        }

        private void UnitsConverter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Does nothing when the controller is missing or its connection is lost.
            if (_motionController != null && _motionController.ConnectionLost == false)
            {
                UpdateUI();

                // Removing and re-adding every slot in the same order raises collection notices
                // without changing the order. Because _isUpdatingMultipointList is false here,
                // multiPointList_CollectionChanged requests a chart refresh.
                RadObservableCollection<MultiPoint> temporalList = new RadObservableCollection<MultiPoint>(_multiPointList);

                _multiPointList.RemoveRange(temporalList);
                _multiPointList.AddRange(temporalList);
            }
        }

        /// <summary>
        /// Maps settings names to this view model's property names; the MaximumProfiler settings
        /// surface as the Maximum properties. Unlisted names are ignored.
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
            // Profile settings keep their names one to one.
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

        /// <summary>
        /// Loop settings are re-announced under Position-prefixed names; unlisted names are
        /// ignored.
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
        #endregion Private commands

        #region IMotionViewModel members

        #region Commands
        public ICommand EnableMotorCommand { get; private set; }

        /// <summary>
        /// Raises BeforeMotionStart first, then sets both button flags. If the motion worker is
        /// still running from a previous sequence, only the flags change and no new run starts.
        /// </summary>
        public void OnEnableMotor(object arg)
        {
            if (BeforeMotionStart != null)
                BeforeMotionStart();

            IsMotorEnabled = true;
            IsDisableMotorEnabled = true;

            if (!_bWorkerMultiPoint.IsBusy)
            {
                // The operation mode goes into ConfigHelper, and the Motion category is written
                // before the worker starts its own writes.
                _motionController.ConfigHelper.MotionSettings.OperationMode = OperationMode.ProfilePosition;
                CategoryHelper.WriteParametersOfCategory(Category.Motion, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.Motion, _motionController));
                _bWorkerMultiPoint.RunWorkerAsync();
            }
        }

        public ICommand DisableMotorCommand { get; private set; }

        /// <summary>
        /// Only requests cancellation. The worker notices at its next check, normally within one
        /// polling interval, or after the repeat pause if it is sleeping there, and then switches
        /// the drive back.
        /// </summary>
        public void OnDisableMotor(object arg)
        {
            IsDisableMotorEnabled = false;

            // Always true for this worker, since the constructor sets it.
            if (_bWorkerMultiPoint.WorkerSupportsCancellation)
                _bWorkerMultiPoint.CancelAsync();
        }

        public ICommand RefreshChartCommand { get; private set; }
        
        /// <summary>
        /// Coalesces requests: while a refresh runs, any number of further requests collapse into
        /// one queued run through _mustRefreshChart.
        /// </summary>
        public void OnRefreshChart(object arg)
        {
            if (!_bWorkerRefreshChart.IsBusy)
            {
                // Cleared before starting, so only a request arriving during this run queues
                // another.
                _mustRefreshChart = false;
                _bWorkerRefreshChart.RunWorkerAsync();
            }
            else
            {
                _mustRefreshChart = true;
            }
        }
        #endregion Commands

        #region Background Worker
        private void WorkerProfilePositionDoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            // Any failure lands in the catch, including the confirmed write below reporting an
            // error. The exception thrown for that case carries only the default message.
            try
            {
                //Write 0 to I351 Object 0x2430-Multipoint Interface, Subindex 0x00
                if (_motionController.writeMCObjectToNetworkConfirmed("0x2430", "0x00", Convert.ToUInt16(0).ToString()).ErrorFound)
                    throw new Exception();

                //ControlWord object
                MCObject controlWordObject = _motionController.getObjectByIndex("0x6040", "0x00");

                //Target position object
                MCObject targetPositionObject = _motionController.getObjectByIndex("0x607A", "0x00");

                // Passed unchanged to both state machine calls: the enable below and the switch
                // back at the end.
                bool tryToStopInmediatlyPositionInProfileMode = false;

                // Status polling is paused while the drive goes to operation enabled and resumed
                // afterwards. If setStateMachine throws, the catch resumes it.
                Statusbar.Instance.CanPoolDriveInformation = false;
                _motionController.setStateMachine(EStateMachineStatusManaged.OperationEnabled, tryToStopInmediatlyPositionInProfileMode);
                Statusbar.Instance.CanPoolDriveInformation = true;

                // Invoke blocks until AfterMotionStart has run on the UI thread, so listeners
                // finish before the first target is written.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, 
                    new Action(
                    delegate
                    {
                        if (this.AfterMotionStart != null)
                            AfterMotionStart();
                    }));

                // One pass per repetition; with repeat unchecked the body runs once and the worker
                // then waits in the inner loop for cancellation.
                do
                {
                    //Writing the number of points that will be written/moved
                    ushort numberOfPoints = MAX_NUMBER_OF_POINTS;

                    // The value 15 is formatted as "0xF" and written to the control word object
                    // before any target.
                    controlWordObject.Value = "0x" + numberOfPoints.ToString("X");
                    _motionController.writeMCObjectToNetwork(controlWordObject);


                    // Remembers the last captured point so the first empty slot can resend it.
                    // Because captured slots come first, the loop covers exactly the leading
                    // captured run. Example: [10, 20, null, ...] writes 10, 20 and 20 again; a
                    // full list writes fifteen targets with no resend; an all-empty list writes
                    // nothing.
                    MultiPoint previousPoint = null;
                    foreach(MultiPoint currentPoint in _multiPointList)
                    {
                        if (currentPoint.Position.HasValue)
                        {
                            //Writing -> Points to PDO
                            SetNewTargetPosition(controlWordObject, targetPositionObject, _motionController.UnitsConverter.GetPositionDriveValue(currentPoint.Position.Value));
                            previousPoint = currentPoint;
                        }
                        else
                        {
                            if (previousPoint == null)
                                break; //Don't move motor in case that the first point is null
                            else
                            {
                                SetNewTargetPosition(controlWordObject, targetPositionObject, _motionController.UnitsConverter.GetPositionDriveValue(previousPoint.Position.Value));
                                break;
                            }
                        }
                    }

                    if (!_isCANNode)
                        System.Threading.Thread.Sleep(PROFILE_POSITION_POLLING_ms); //This if for a getTick resolution problem, TargetPositionReached is caught in CAN interface but is not yet propagated to the UI

                    //Wait until the sequence must be repeated or the motion is cancelled
                    while (!worker.CancellationPending)
                    {
                        // _isTargetReached is updated by statusword notifications while the motor
                        // is enabled. With repeat checked, the pass ends once the flag is set,
                        // after the pause. With repeat unchecked, this condition never holds, so
                        // the loop ends only on cancel.
                        if (IsRepeatSequenceChecked && _isTargetReached)
                        {
                            // PauseBeforeRepeating is read at each pause, so edits apply to the
                            // next repetition. Values that wrap negative in the int cast become 0.
                            System.Threading.Thread.Sleep(Math.Max(0, (int)PauseBeforeRepeating));
                            break;
                        }

                        System.Threading.Thread.Sleep(PROFILE_POSITION_POLLING_ms);
                    }
                } while (!worker.CancellationPending && IsRepeatSequenceChecked);


                // The drive returns to switched on unless the status bar shows it not ready to
                // switch on or faulted. The exception path skips this step.
                if (Statusbar.Instance.DriveStatus != StateMachine.NotReadyToSwitchOn && Statusbar.Instance.DriveStatus != StateMachine.Fault)
                    _motionController.setStateMachine(EStateMachineStatusManaged.SwitchOn, tryToStopInmediatlyPositionInProfileMode);

                // Marks the run as cancelled; WorkerProfilePositionWorkCompleted performs the same
                // cleanup either way.
                e.Cancel = true;
            }
            catch (Exception ex)
            {
                // Restores polling in case the exception came between disabling and re-enabling
                // it.
                Statusbar.Instance.CanPoolDriveInformation = true;

                if (!_motionController.ConnectionLost)
                {
                    // The error dialog is queued rather than awaited, and is owned by the window
                    // GetOwnerWindow returns. No dialog appears when no handler is attached.
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new Action(
                    delegate
                    {
                        if (this.GetOwnerWindow != null) //Because, in some cases, the element by which the source window is obtained has not been shown (opened), We are using BeginInvoke to wait until opens
                            MCManagerClass.ShowError(ex.Message, GetOwnerWindow());
                    }));
                }
            }
        }

        /// <summary>
        /// Loads one target. The native position is written to the target position object first,
        /// then the control word is pulsed with 31 ("0x1F") and then 15 ("0xF"). The two values
        /// differ only in the 0x10 bit, the New Set Point bit named in the comments below. Because
        /// the target goes out before the pulse, the set point signalled is the new one.
        /// </summary>
        private void SetNewTargetPosition(MCObject controlWordObject, MCObject targetPositionObject, double newPosition)
        {
            //Writing -> Points to PDO WITHOUT set-immediately
            targetPositionObject.Value = newPosition.ToString();
            _motionController.writeMCObjectToNetwork(targetPositionObject);

            ushort controlWordValue = 31;
            //New Set Point. 1
            controlWordObject.Value = "0x" + controlWordValue.ToString("X");
            _motionController.writeMCObjectToNetwork(controlWordObject);

            //Reseting New Set Point bit
            controlWordValue = 15;
            controlWordObject.Value = "0x" + controlWordValue.ToString("X");
            _motionController.writeMCObjectToNetwork(controlWordObject);
        }

        /// <summary>
        /// Runs when the sequence ends by cancellation or by exception. On the UI thread it resets
        /// the motor buttons and all three status flags, then raises AfterMotionStop.
        /// </summary>
        private void WorkerProfilePositionWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new Action(
                    delegate
                    {
                        IsMotorEnabled = false;
                        // Set back to true so the next enable starts with the disable button
                        // usable.
                        IsDisableMotorEnabled = true;

                        _isTargetReached = false;
                        _isInternalLimitActive = false;
                        _isFollowingErrorActive = false;
                        OnPropertyChanged("TargetPositionReachedBackground");
                        OnPropertyChanged("InternalLimitBackground");
                        OnPropertyChanged("FollowingErrorBackground");

                        if (this.AfterMotionStop != null)
                            AfterMotionStop();
                    }));
        }

        /// <summary>
        /// Reads 0x6064 once at start, then again whenever more than 200 ms have passed, until
        /// cancelled. Read errors are swallowed, so a failed read keeps the last value. If the
        /// object is not found, the worker ends at once and no polling runs.
        /// </summary>
        private void WorkerActualPositionDoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            MCObject actualPosititionObject = _motionController.getObjectByIndex("0x6064", "0x0");
            if (actualPosititionObject != null)
            {
                try
                {
                    actualPosititionObject = _motionController.readMCObjectFromNetwork(actualPosititionObject);
                    // Stored in native units via DataConverter.getNumericValue32; the
                    // ActualPosition getter converts the value to user units.
                    _dActualPosition = DataConverter.getNumericValue32(actualPosititionObject.Value);
                    OnPropertyChanged("ActualPosition");
                }
                catch (Exception) { }

                //Virtually null interval set to avoid connection lost
                MCManager.Models.Timer currentTimer = new MCManager.Models.Timer();
                uint measurementInterval = 200;

                currentTimer.getTick();
                long startTime = currentTimer.getTick();
                do
                {
                    //If required by the client code, set the e.Cancel property 
                    //to true and return.
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }

                    long endTime = currentTimer.getTick();
                    // Example: after 50 ms the worker sleeps 150 ms, the rest of the 200 ms
                    // interval. Once more than 200 ms have passed, it reads the position and
                    // resets the start tick.
                    double iDiff = currentTimer.getEllapsedMilliseconds(startTime, endTime);
                    if (iDiff > measurementInterval)
                    {
                        try
                        {
                            actualPosititionObject = _motionController.readMCObjectFromNetwork(actualPosititionObject);
                            _dActualPosition = DataConverter.getNumericValue32(actualPosititionObject.Value);
                            OnPropertyChanged("ActualPosition");
                        }
                        catch (Exception) { }

                        startTime = currentTimer.getTick();
                    }
                    else
                    {
                        // The uint subtraction cannot go below zero, because this branch runs only
                        // when the elapsed time is at most 200; for example, 199.7 truncates to
                        // 199 and the worker sleeps 1 ms.
                        Thread.Sleep(Math.Max((int)(measurementInterval - (uint)iDiff), 0));
                    }
                } while (true);
            }
        }

        /// <summary>
        /// Restarts polling when Load ran while an earlier poller was still ending. Example: Unload
        /// then Load in quick succession; Load sees IsBusy and sets the flag, and this handler
        /// starts the new run.
        /// </summary>
        private void WorkerActualPositionWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (_mustStartActualPositionPolling)
            {
                _mustStartActualPositionPolling = false;
                _bWorkerActualPosition.RunWorkerAsync();
            }
        }
        #endregion Background Worker

        #region Buttons

        #region Refresh
        /// <summary>
        /// Builds the preview of the sequence: one chart point per captured position, in the
        /// list's order, numbered along the horizontal axis. The new points replace the chart's
        /// collection, so the bound collection is never changed off the UI thread and the chart
        /// is never empty in between.
        /// </summary>
        private void WorkerRefreshChartDoWork(object sender, DoWorkEventArgs e)
        {
            // Built as a fresh collection and assigned to MotionChannel in one step.
            RadObservableCollection<ChartPoint> motionPoints = new RadObservableCollection<ChartPoint>();
            // Iterates a copy of the list, so later list changes do not affect this enumeration.
            foreach (MultiPoint multiPoint in new List<MultiPoint>(_multiPointList))
            {
                // Empty slots are skipped, and each point's horizontal value is its index among
                // the captured points. Example: [10, 20, null, ...] gives (0, 10) and (1, 20).
                if (multiPoint.Position.HasValue)
                    motionPoints.Add(new ChartPoint(motionPoints.Count, multiPoint.Position.Value));
            }
            MotionChannel = motionPoints;
        }

        private void WorkerRefreshChartWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs the queued refresh if one was requested meanwhile; OnRefreshChart clears the
            // flag again.
            if (_mustRefreshChart)
                RefreshChartCommand.Execute(null);
        }
        #endregion Refresh

        private void RemoveMotionChannelPoints(IEnumerable<ChartPoint> pointsToRemove)
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new Action(
                    delegate
                    {
                        _motionChannel.RemoveRange(pointsToRemove);
                        OnPropertyChanged("MotionChannel");
                    }));
        }
        #endregion Buttons
        #endregion IMotionViewModel members

        #region IMultiPointViewModel members
        /// <summary>
        /// Raised by OnEnableMotor before the button flags change and before any drive write.
        /// </summary>
        public event BeforeMotionStartDelegate BeforeMotionStart;
        /// <summary>
        /// Raised on the UI thread after the drive reaches operation enabled, before the first
        /// target is written.
        /// </summary>
        public event AfterMotionStartDelegate AfterMotionStart;
        /// <summary>
        /// Raised on the UI thread after the sequence ends and the indicators are reset.
        /// </summary>
        public event AfterMotionStopDelegate AfterMotionStop;
        /// <summary>
        /// Supplies the owner window for worker error dialogs; if it is unset, errors are not
        /// shown.
        /// </summary>
        public event GetOwnerWindowDelegate GetOwnerWindow;

        /// <summary>
        /// Decodes a statusword into the three indicator flags, but only while the motor is
        /// enabled; notices outside a sequence leave the indicators unchanged. Only i64Data is
        /// read. Example: 0x0400 sets target reached only, and 0x2C00 sets all three.
        /// </summary>
        public void StatusWordNotificationReceived(byte u8ID, uint u32Index, byte u8SubIndex, uint dwObjSize, long i64Data, bool isReadOperation)
        {
            // Don't do anything if motor is not enabled
            if (_isMotorEnabled == true)
            {
                _isTargetReached = (i64Data & BIT_10_MASK) == BIT_10_MASK;
                _isInternalLimitActive = (i64Data & BIT_11_MASK) == BIT_11_MASK;
                _isFollowingErrorActive = (i64Data & BIT_13_MASK) == BIT_13_MASK;
                OnPropertyChanged("TargetPositionReachedBackground");
                OnPropertyChanged("InternalLimitBackground");
                OnPropertyChanged("FollowingErrorBackground");
            }
        }

        /// <summary>
        /// Reads lines in the order SaveConfiguration writes them: expanded flag, repeat flag,
        /// pause, point count, then that many native positions, which are converted to user units.
        /// The settings go straight to the fields, so nothing is announced until UpdateUI at the
        /// end. Parse errors throw, and a count above fifteen fails on the list index.
        /// </summary>
        public void LoadConfiguration(StreamReader streamReader)
        {
            _isAdditionalPositionParametetersExpanded = bool.Parse(streamReader.ReadLine());
            _isRepeatSequenceChecked = bool.Parse(streamReader.ReadLine());
            _u32PauseBeforeRepeating = uint.Parse(streamReader.ReadLine());

            int numberOfMaxPositions = int.Parse(streamReader.ReadLine());
            for (int i = 0; i < numberOfMaxPositions; i++)
            {
                // Each point raises PropertyChanged, so the list is reordered after every load
                // step; slots past the count are emptied below.
                _multiPointList[i].Position = GetUserPositionValue(double.Parse(streamReader.ReadLine()));
            }

            // Clears slots from the end backwards. Each cleared slot already sits just before the
            // trailing empty ones, so the reorder leaves the order unchanged.
            for (int i = _multiPointList.Count - 1; i >= numberOfMaxPositions; i--)
            {
                _multiPointList[i].Position = null;
            }

            UpdateUI();
        }

        /// <summary>
        /// Writes the format LoadConfiguration reads. Positions are saved in native units, so a
        /// file loads the same under any current unit.
        /// </summary>
        public void SaveConfiguration(StreamWriter streamWriter)
        {
            streamWriter.WriteLine(_isAdditionalPositionParametetersExpanded);
            streamWriter.WriteLine(_isRepeatSequenceChecked);
            streamWriter.WriteLine(_u32PauseBeforeRepeating);

            int numberOfMaxPositions = 0;
            // Counts only the leading captured slots, relying on the reorder keeping captured
            // slots first.
            foreach (MultiPoint multiPoint in _multiPointList)
            {
                if (!multiPoint.Position.HasValue)
                    break;

                numberOfMaxPositions++;
            }

            streamWriter.WriteLine(numberOfMaxPositions);
            for (int i = 0; i < numberOfMaxPositions; i++)
            {
                streamWriter.WriteLine(GetNativePositionValue(_multiPointList[i].Position.Value));
            }
        }

        public void StopMotion()
        {
            // Same as pressing the disable button: cancellation is only requested, not awaited.
            DisableMotorCommand.Execute(null);
        }
        #endregion IMultiPointViewModel members

        #region IMCViewModel members
        /// <summary>
        /// Subscribes to controller notices, refreshes the view and starts position polling. If the
        /// previous poller has not finished, the restart is deferred to its completion handler.
        /// </summary>
        public void Load()
        {
            SubscribeToMotionControllerPropertiesChanged();

            UpdateUI();

            if(!_bWorkerActualPosition.IsBusy)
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
        /// Removes the subscriptions made in Load and asks the poller to stop. A running motion
        /// sequence is not stopped here.
        /// </summary>
        public void Unload()
        {
            UnsubscribeToMotionControllerPropertiesChanged();

            if (_bWorkerActualPosition.WorkerSupportsCancellation)
                _bWorkerActualPosition.CancelAsync();
        }
        #endregion IMCViewModel members
    }
}
