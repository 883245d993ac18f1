/*
 * Runs one motion controller in profile-torque mode for a WPF view and exposes its torque-related
 * drive settings for editing. Target, actual and increment torque are held in drive-native units
 * and converted to the user's units on every get and set, so a unit change only needs the bindings
 * re-raised. Enabling the motor starts a background worker that selects profile-torque mode,
 * enables operation and sends the target torque whenever it changes, until a disable request
 * cancels it. Load subscribes to the controller's settings and starts a second worker that polls
 * actual torque. Unload reverses both and stops the scope or monitoring sampler.
 */
using Microsoft.Practices.Prism.Commands;
using MCLIB_NET;
using MCManager;
using MCManager.Models;
using MCManager.Models.Enums;
using MCManager.ViewModels.ViewHelpers;
using MCTools.Models;
using MCTools.Models.Motion;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Controls;

namespace MCTools.ViewModels
{    
    /// <summary>
    /// Class including all the features presented on Torque control view logic
    /// </summary>
    public class TorqueViewModel : ViewModelBase, IMotionViewModel
    {
        /// <summary>
        /// Period of the target-torque loop in WorkerProfileTorqueDoWork. On non-CAN nodes
        /// SetNewTargetTorque also sleeps this long after each write, so a pass that sends a value
        /// lasts about two periods before the next check.
        /// </summary>
        private const int PROFILE_TORQUE_POLLING_ms = 150;
        private const int ENOUGH_TIME_TO_RECEIVE_THE_NEXT_STATUSWORD_CHANGE_AFTER_INHIBIT_TIME = 150;
        /// <summary>
        /// Starting TorqueIncrement in native units, set by InitializeVariables. TorqueWindowTime
        /// also uses it as a fixed scale of 10 between the stored window time and the shown value.
        /// </summary>
        private const double DEFAULT_TORQUE_INCREMENT = 10;
        /// <summary>
        /// Masks for the status-word bits that StatusWordNotificationReceived maps to target
        /// reached (bit 10, 0x400), internal limit active (bit 11, 0x800) and following error (bit
        /// 13, 0x2000).
        /// </summary>
        private const long BIT_10_MASK = 1 << 10;
        private const long BIT_11_MASK = 1 << 11;
        private const long BIT_13_MASK = 1 << 13;

        private MotionController _motionController;
        private bool _isMotorEnabled;
        private bool _isDisableMotorEnabled;
        private bool _isEnableMotorEnabled;
        /// <summary>
        /// Runs the enable, stream and switch-back sequence. OnEnableMotor starts it,
        /// OnDisableMotor cancels it, and its completion handler resets the motor flags.
        /// </summary>
        private BackgroundWorker _bWorkerProfileTorque;
        /// <summary>
        /// Polls actual torque from Load until Unload cancels it.
        /// </summary>
        private BackgroundWorker _bWorkerActualTorque;
        /// <summary>
        /// Drive-native target torque. The UI thread writes it through TargetTorque, and each pass
        /// of the profile-torque worker reads it and sends it when it differs from the last value
        /// sent.
        /// </summary>
        private double _dTargetTorque;
        /// <summary>
        /// Native-unit actual torque, filled by the polling worker from a signed 16-bit read.
        /// ActualTorque converts it on each get.
        /// </summary>
        private double _dActualTorque;
        private double _dTorqueIncrement;
        private string _sActualPosition;
        /// <summary>
        /// Leading zeros that, together with the magnitude text from sActualPosition, make a
        /// 10-character display. The sActualPosition getter recomputes it on every read.
        /// </summary>
        private string _sZeros;
        private bool _isActualPositionNegative;
        /// <summary>
        /// Set by Load when the polling worker is still ending a cancelled run, so that
        /// WorkerActualTorqueWorkCompleted restarts polling once that run is over.
        /// </summary>
        private bool _mustStartActualTorquePolling;
        /// <summary>
        /// True when the drive's node reports CAN. It decides whether SetNewTargetTorque pauses
        /// after each write.
        /// </summary>
        private bool _isCANNode;
        /// <summary>
        /// Status-word flags. They change only while the motor is enabled, are cleared when the
        /// profile-torque worker completes, and select the indicator brushes.
        /// </summary>
        private bool _isTargetReached;
        private bool _isInternalLimitActive;
        private bool _isFollowingErrorActive;
        private bool _isAdditionalTorqueParametetersExpanded;
        private MotionScopeModel _motionScopeModel;

        private double _dDriveVoltage;
        private double _dDriveTemperature;
        private MotionMonitoringModel _motionMonitoringModel;
        private string _targetReachText;

        #region Attributes

        public TorqueViewModel ScopeDataContext { get; set; }


        #endregion

        public TorqueViewModel(MotionController motionController)
        {
            // InitializeVariables reads the controller's online node, so the controller must be
            // assigned before that call.
            _motionController = motionController;

            InitializeVariables();

            EnableMotorCommand = new DelegateCommand<object>(OnEnableMotor);
            DisableMotorCommand = new DelegateCommand<object>(OnDisableMotor);
            IncreaseTorqueCommand = new DelegateCommand<object>(OnIncreaseTorque);
            DecreaseTorqueCommand = new DelegateCommand<object>(OnDecreaseTorque);
            ResetScopeCommand = new DelegateCommand<object>(OnResetScope);
            PauseScopeCommand = new DelegateCommand<object>(OnPauseScope);
            PlayScopeCommand = new DelegateCommand<object>(OnPlayScope);

            // Both workers accept cancellation. Their loops end on CancellationPending, so each
            // completion handler runs once its loop notices a cancel request; the profile worker
            // also completes when its setup fails.
            _bWorkerProfileTorque = new BackgroundWorker();
            _bWorkerProfileTorque.DoWork += WorkerProfileTorqueDoWork;
            _bWorkerProfileTorque.WorkerSupportsCancellation = true;
            _bWorkerProfileTorque.RunWorkerCompleted += WorkerProfileTorqueWorkCompleted;

            _bWorkerActualTorque = new BackgroundWorker();
            _bWorkerActualTorque.DoWork += WorkerActualTorqueDoWork;
            _bWorkerActualTorque.WorkerSupportsCancellation = true;
            _bWorkerActualTorque.RunWorkerCompleted += WorkerActualTorqueWorkCompleted;

            _mustStartActualTorquePolling = false;

            _isTargetReached = false;
            _isInternalLimitActive = false;
            _isFollowingErrorActive = false;
            _isEnableMotorEnabled = true;

            _isActualPositionNegative = false;

            // The scope and monitoring models are built on the same three object indices with the
            // torque register type. TabSelectedIndex decides which of them samples.
            MotionScopeModel = new MotionScopeModel(_motionController, "0x6077", "0x6071", "0x6074", RegisterType.Torque);
            MotionMonitoringModel = new MotionMonitoringModel(_motionController, "0x6077", "0x6071", "0x6074", RegisterType.Torque);

            _sActualPosition = "";
            _isActualPositionNegative = false;
            _sZeros = "000000000";

            _dDriveVoltage = 0;
            _dDriveTemperature = 0;

            // Removing before adding leaves at most one handler from this instance on the
            // Statusbar singleton. StatusBar_PropertyChanged forwards that singleton's changes to
            // the view under the same names.
            Statusbar.Instance.PropertyChanged -= StatusBar_PropertyChanged;
            Statusbar.Instance.PropertyChanged += StatusBar_PropertyChanged;
            ScopeDataContext = this;
            _targetReachText = "\uf111 TARGET TORQUE REACH";

            _scopePaused = false;
        }

        private bool _scopePaused;
        /// <summary>
        /// Read by OnEnableMotor: while this is true, enabling the motor does not restart the scope
        /// worker.
        /// </summary>
        public bool ScopePaused
        {
            get { return _scopePaused; }
            set
            {
                _scopePaused = value;
                OnPropertyChanged("ScopePaused");
            }
        }

        public string TargetReachText
        {
            get { return _targetReachText; }
            set
            {
                _targetReachText = value;
                OnPropertyChanged("TargetReachText");
            }
        }

        public bool IsMotorEnabled
        {
            get { return _isMotorEnabled; }
            set
            {
                _isMotorEnabled = value;
                OnPropertyChanged("IsMotorEnabled");
            }
        }

        public bool IsDisableMotorEnabled
        {
            get { return _isDisableMotorEnabled; }
            set
            {
                _isDisableMotorEnabled = value;
                OnPropertyChanged("IsDisableMotorEnabled");
            }
        }

        public bool IsEnableMotorEnabled
        {
            get { return _isEnableMotorEnabled; }
            set
            {
                _isEnableMotorEnabled = value;
                OnPropertyChanged("IsEnableMotorEnabled");
            }
        }

        /// <summary>
        /// Converts between the user's units and the native _dTargetTorque. Only the native value
        /// is stored, so switching units changes what is shown but not what the worker sends. The
        /// getter also starts the monitoring worker when it is idle and tab index 1 is selected.
        /// </summary>
        public double TargetTorque
        {
            get {
                if (MotionMonitoringModel.Worker.IsBusy == false && TabSelectedIndex == 1)
                {
                    MotionMonitoringModel.Worker.RunWorkerAsync();
                }

                return _motionController.UnitsConverter.torqueNativeToUser(_dTargetTorque, TorqueUnits); 
            }
            set 
            {
                _dTargetTorque = _motionController.UnitsConverter.torqueUserToNative(value, TorqueUnits);                
                OnPropertyChanged("TargetTorque"); 
            }
        }

        private int _selectedIndex = 0;
        public int TabSelectedIndex
        {
            get
            {
                return _selectedIndex;
            }
            set
            {
                // Selecting the tab that is already current returns early, so no worker is started
                // or cancelled a second time.
                if (_selectedIndex == value)
                {
                    return;
                }

                // Index 0 is the scope tab: entering it cancels monitoring and starts the scope if
                // idle. Any other index cancels the scope, and monitoring is started from the
                // TargetTorque getter instead. Example: going from 0 to 1 cancels the scope, and
                // the next TargetTorque read starts monitoring.
                if (value == 0)
                {
                    if(MotionMonitoringModel.Worker.WorkerSupportsCancellation == true)
                    {
                        MotionMonitoringModel.Worker.CancelAsync();
                    }

                    if (MotionScopeModel.Worker.IsBusy == false)
                    {
                        MotionScopeModel.Worker.RunWorkerAsync();
                    }
                }
                else
                {
                    if (MotionScopeModel.Worker.WorkerSupportsCancellation == true)
                    {
                        MotionScopeModel.Worker.CancelAsync();
                    }
                }

                _selectedIndex = value;
                OnPropertyChanged("SelectedIndex");
            }
        }

        public MotionMonitoringModel MotionMonitoringModel
        {
            get { return _motionMonitoringModel; }
            set
            {
                _motionMonitoringModel = value;
                OnPropertyChanged("MotionMonitoringModel");
            }
        }


        #region Torque methods

        /// <summary>
        /// Upper bound for the target: the lower of the configured maximum torque limit and the
        /// motor's peak torque, both in user units. Example: a limit of 3.0 and a motor peak of 4.0
        /// give 3.0.
        /// </summary>
        public double MaximumTargetTorque
        {
            get
            {
                return Math.Min(_motionController.UnitsConverter.GetTorqueUserValue(_motionController.ConfigHelperSync.MotionLimitsSettings.MaximumTorque), this.MaximumMotorTorque);
            }
        }

        /// <summary>
        /// Lower bound for the target: the higher of the configured minimum limit and
        /// NegativeMaximumMotorTorque. Example: a limit of -5 and a motor peak of 4 give -4. For a
        /// stepper motor the second value is 0, so any negative limit gives 0.
        /// </summary>
        public double MinimumTargetTorque
        {
            get
            {
                return Math.Max(_motionController.UnitsConverter.GetTorqueUserValue(_motionController.ConfigHelperSync.MotionLimitsSettings.MinimumTorque), this.NegativeMaximumMotorTorque);
            }
        }

        public bool IsActualPositionNegative 
        { 
            get { return _isActualPositionNegative; } 
            set
            {
                _isActualPositionNegative = value;
                OnPropertyChanged("IsActualPositionNegative");
            }
        }

        /// <summary>
        /// The polling worker writes _dActualTorque directly and raises this change itself, so the
        /// setter is not on that path.
        /// </summary>
        public double ActualTorque 
        { 
            get { return _motionController.UnitsConverter.torqueNativeToUser(_dActualTorque, TorqueUnits); }
            set
            {
                _dActualTorque = _motionController.UnitsConverter.torqueUserToNative(value, TorqueUnits);
                OnPropertyChanged("ActualTorque");
            }
        }

        // ActualPosition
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
        /// Returns the actual torque's magnitude as text and sets IsActualPositionNegative from its
        /// sign. It also rebuilds sZeros so that padding plus text reach 10 characters. Example:
        /// ActualTorque -12.5 gives "12.5", sets the sign flag, and makes sZeros "000000". Text of
        /// 10 or more characters gets no padding. The decimal separator follows the current
        /// culture.
        /// </summary>
        public string sActualPosition
        {
            get 
            {
                string sActual = "";
                if (ActualTorque < 0)
                {
                    IsActualPositionNegative = true;
                    sActual = (ActualTorque * -1).ToString();
                }
                else
                {
                    IsActualPositionNegative = false;
                    sActual = ActualTorque.ToString();
                }
                if(sActual.Length < 10)
                {
                    sZeros = "";
                    for (int i = (10 - sActual.Length); i > 0; i--)
                    {
                        sZeros += '0';
                    }
                }
                else
                {
                    sZeros = "";
                }
                return sActual;
            }

            set { _sActualPosition = value; OnPropertyChanged("sActualPosition"); }
        }

        public Brush TargetTorqueReachedBackground
        {
            get
            {
                if (_isTargetReached == false)
                {                    
                    return LayoutValues.StatusBarBackgroundDefaultBrush;
                }
                return LayoutValues.StatusBarBackgroundGreenBrush;
            }
        }

        /// <summary>
        /// Step used by OnIncreaseTorque and OnDecreaseTorque. It is stored in native units and
        /// saved and loaded in that form, so a saved file keeps the same physical step whatever
        /// unit is shown.
        /// </summary>
        public double TorqueIncrement
        {
            get {
                return _motionController.UnitsConverter.torqueNativeToUser(_dTorqueIncrement, TorqueUnits); 
            }
            set
            {
                _dTorqueIncrement = _motionController.UnitsConverter.torqueUserToNative(value, TorqueUnits);
                OnPropertyChanged("TorqueIncrement");
            }
        }

        public bool AdditionalTorqueParametetersExpanded
        {
            get { return _isAdditionalTorqueParametetersExpanded; }
            set
            {
                _isAdditionalTorqueParametetersExpanded = value;
                OnPropertyChanged("AdditionalTorqueParametetersExpanded");
            }
        }

        /// <summary>
        /// TargetTorque, ActualTorque and TorqueIncrement convert with this unit string, so it is
        /// re-raised when units or motor type change.
        /// </summary>
        public string TorqueUnits
        {
            get { return UnitsConverter.GetTorqueUnits(_motionController); }
        }

        public bool IsIntegerTorque
        {
            get { return _motionController.UnitsConverter.IsIntegerTorque(); }
        }
        #endregion 

        public MotionScopeModel MotionScopeModel 
        { 
            get { return _motionScopeModel; } 
            set
            {
                _motionScopeModel = value;
                OnPropertyChanged("MotionScopeModel");
            }
        }

        #region Backgroud methods

        /// <summary>
        /// Each brush here shows the default background while its flag is clear and a highlight
        /// brush while it is set. MotorDisabledBackground is inverted and highlights while the
        /// motor is off.
        /// </summary>
        public Brush MotorDisabledBackground
        {
            get
            {
                if (_isMotorEnabled == false)
                {
                    return LayoutValues.StatusBarBackgroundCorporativeGreenBrush;
                }
                return LayoutValues.StatusBarBackgroundDefaultBrush;
            }
        }

        public Brush NegativeBackground
        {
            get
            {
                if (_isActualPositionNegative == false)
                {
                    return LayoutValues.StatusBarBackgroundDefaultBrush;
                }
                return LayoutValues.StatusBarBackgroundCorporativeGreenBrush;
            }
        }

        public Brush TargetPositionReachedBackground
        {
            get
            {
                if (_isTargetReached == false)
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
                if (_isInternalLimitActive == false)
                {
                    return LayoutValues.StatusBarBackgroundDefaultBrush;
                }
                return LayoutValues.StatusBarBackgroundCorporativeGreenBrush;
            }
        }

        public Brush FollowingErrorBackground
        {
            get
            {
                if (_isFollowingErrorActive == false)
                {
                    return LayoutValues.StatusBarBackgroundDefaultBrush;
                }
                return LayoutValues.StatusBarBackgroundCorporativeGreenBrush;
            }
        }

        public double DriveVoltage
        {
            get { return _dDriveVoltage; }
            set
            {
                _dDriveVoltage = value;
                OnPropertyChanged("DriveVoltage");
            }
        }

        public double DriveTemperature
        {
            get { return _dDriveTemperature; }
            set
            {
                _dDriveTemperature = value;
                OnPropertyChanged("DriveTemperature");
            }
        }
        #endregion

        /// <summary>
        /// Like the other editable drive settings below, it reads from ConfigHelperSync, writes
        /// into ConfigHelper, then writes the parameters of its category to the drive. The setter
        /// raises no change itself; the refresh arrives through ProfilerSettings_PropertyChanged.
        /// </summary>
        public double TorqueSlope
        {
            get { return _motionController.UnitsConverter.GetTorqueUserValue(_motionController.ConfigHelperSync.ProfilerSettings.TorqueSlope); }
            set
            {
                _motionController.ConfigHelper.ProfilerSettings.TorqueSlope = _motionController.UnitsConverter.GetTorqueDriveValue(value);
                CategoryHelper.WriteParametersOfCategory(Category.Profiler, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.Profiler, _motionController));
            }
        }

        public double MinimumTorque
        {
            get { return _motionController.UnitsConverter.GetTorqueUserValue(_motionController.ConfigHelperSync.MotionLimitsSettings.MinimumTorque); }
            set
            {
                // After the new minimum is written, the target is raised to it if it lies below,
                // reading the limit back through the getter. Example: a target of -8 with a new
                // minimum of -5 becomes -5; a target of 2 is kept.
                _motionController.ConfigHelper.MotionLimitsSettings.MinimumTorque = _motionController.UnitsConverter.GetTorqueDriveValue(value);
                CategoryHelper.WriteParametersOfCategory(Category.MotionLimits, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.MotionLimits, _motionController));

                // Update target torque to be in the new valid range
                TargetTorque = Math.Max(TargetTorque, MinimumTorque);
            }
        }

        public double MaximumTorque
        {
            get { return _motionController.UnitsConverter.GetTorqueUserValue(_motionController.ConfigHelperSync.MotionLimitsSettings.MaximumTorque); }
            set
            {
                // After the new maximum is written, the target is lowered to it if it lies above.
                // Example: a target of 12 with a new maximum of 10 becomes 10; a target of 8 is
                // kept.
                _motionController.ConfigHelper.MotionLimitsSettings.MaximumTorque = _motionController.UnitsConverter.GetTorqueDriveValue(value);
                CategoryHelper.WriteParametersOfCategory(Category.MotionLimits, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.MotionLimits, _motionController));

                // Update target torque to be in the new valid range
                TargetTorque = Math.Min(TargetTorque, MaximumTorque);
            }
        }

        /// <summary>
        /// Estimates peak torque by scaling rated torque by peak current over rated current, then
        /// converts the result to rated and then user units. Example: peak current 10, rated torque
        /// 2 and rated current 5 give 10 × 2 / 5 = 4 before conversion.
        /// </summary>
        public double MaximumMotorTorque
        {
            get { return _motionController.UnitsConverter.GetTorqueUserValue(_motionController.UnitsConverter.torqueValueToRated((_motionController.ConfigHelperSync.MotorSettings.PeakCurrent * _motionController.ConfigHelperSync.MotorSettings.MotorRatedTorque) / _motionController.ConfigHelperSync.MotorSettings.MotorRatedCurrent)); }
        }

        /// <summary>
        /// Stepper motors get 0 as the negative bound, so MinimumTargetTorque cannot go below zero
        /// for them. Other motor types mirror the positive peak.
        /// </summary>
        public double NegativeMaximumMotorTorque
        {
            get
            {
                if(_motionController.ConfigHelper.MotorSettings.MotorType == MotorTypes.Stepper_Motor)
                {
                    return 0;
                }
                else
                {
                    return -MaximumMotorTorque;
                }
            }
        }

        /// <summary>
        /// These are the bounds of a signed 16-bit drive value in user units. They match the 16-bit
        /// decode of actual torque in the polling worker.
        /// </summary>
        public double MaximumValidMotorTorque
        {
            get { return _motionController.UnitsConverter.GetTorqueUserValue(short.MaxValue); }
        }

        public double NegativeMaximumValidMotorTorque
        {
            get { return _motionController.UnitsConverter.GetTorqueUserValue(short.MinValue); }
        }

        public string PositiveTorqueWarningImage
        {
            get
            {
                return DriveConfigurationMessage.GetSeverityImageFromMessageContent(MessageContent.MaxTorqueLimitIsAboveMaxMotorTorque);
            }
        }

        /// <summary>
        /// Visible while the controller's warning list holds at least one warning with this
        /// content. The two visibilities below follow the same pattern with their own content. This
        /// class re-raises all three from the limit and motor settings handlers.
        /// </summary>
        public Visibility PositiveTorqueWarningVisibility
        {
            get
            {
                if (_motionController.ConfigHelper.Warnings.Where(message => message.MessageContent == MessageContent.MaxTorqueLimitIsAboveMaxMotorTorque).Count() > 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public string PositiveTorqueWarningMessage
        {
            get { return MessageContent.MaxTorqueLimitIsAboveMaxMotorTorque.GetLocalizedDescription(); }
        }

        public string NegativeTorqueWarningImage
        {
            get
            {
                return DriveConfigurationMessage.GetSeverityImageFromMessageContent(MessageContent.MinTorqueLimitIsBelowMaxMotorTorque);
            }
        }

        public Visibility NegativeTorqueWarningVisibility
        {
            get
            {
                if (_motionController.ConfigHelper.Warnings.Where(message => message.MessageContent == MessageContent.MinTorqueLimitIsBelowMaxMotorTorque).Count() > 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public string NegativeTorqueWarningMessage
        {
            get { return MessageContent.MinTorqueLimitIsBelowMaxMotorTorque.GetLocalizedDescription(); }
        }

        public string NegativeTorqueSteppersWarningImage
        {
            get
            {
                return DriveConfigurationMessage.GetSeverityImageFromMessageContent(MessageContent.TorqueMustBePositiveForSteppers);
            }
        }

        public Visibility NegativeTorqueSteppersWarningVisibility
        {
            get
            {
                if (_motionController.ConfigHelper.Warnings.Where(message => message.MessageContent == MessageContent.TorqueMustBePositiveForSteppers).Count() > 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public string NegativeTorqueSteppersWarningMessage
        {
            get { return MessageContent.TorqueMustBePositiveForSteppers.GetLocalizedDescription(); }
        }

        public double TorqueWindow
        {
            get { return _motionController.UnitsConverter.GetTorqueUserValue(_motionController.ConfigHelperSync.ThresholdsSettings.TorqueWindow); }
            set
            {
                _motionController.ConfigHelper.ThresholdsSettings.TorqueWindow = _motionController.UnitsConverter.GetTorqueDriveValue(value);
                CategoryHelper.WriteParametersOfCategory(Category.MotionThresholds, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.MotionThresholds, _motionController));
            }
        }

        /// <summary>
        /// Shows the stored window time divided by 10 and rounded to one decimal. The setter
        /// multiplies by 10, rounds to a whole number and clamps the result to 0..65535 for the
        /// ushort field. Example: 2.36 becomes 23.6, is rounded to 24 and is shown back as 2.4. An
        /// input of 7000 becomes 70000 and is clamped to 65535; -1 becomes 0.
        /// </summary>
        public double TorqueWindowTime
        {
            get { return Math.Round(_motionController.ConfigHelperSync.ThresholdsSettings.TorqueWindowTime / DEFAULT_TORQUE_INCREMENT, 1); }
            set
            {
                _motionController.ConfigHelper.ThresholdsSettings.TorqueWindowTime = (ushort)Math.Min(Math.Max(Math.Round(value * DEFAULT_TORQUE_INCREMENT, 0), 0), ushort.MaxValue);
                CategoryHelper.WriteParametersOfCategory(Category.MotionThresholds, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.MotionThresholds, _motionController));
            }
        }

        /// <summary>
        /// Each current-loop setting below writes the CurrentLoop category after changing one
        /// value. The Min/Max companions only supply bounds to the view; this class does not clamp
        /// against them.
        /// </summary>
        public ushort TorqueProportionalGain
        {
            get { return _motionController.ConfigHelperSync.CurrentLoopSettings.ProportionalGain; }
            set
            {
                _motionController.ConfigHelper.CurrentLoopSettings.ProportionalGain = value;
                CategoryHelper.WriteParametersOfCategory(Category.CurrentLoop, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.CurrentLoop, _motionController));
            }
        }

        public ushort TorqueProportionalGainMinValue
        {
            get { return _motionController.ConfigHelperSync.CurrentLoopSettings.ProportionalGainMinValue; }
        }

        public ushort TorqueProportionalGainMaxValue
        {
            get { return _motionController.ConfigHelperSync.CurrentLoopSettings.ProportionalGainMaxValue; }
        }

        public ushort TorqueIntegralGain
        {
            get { return _motionController.ConfigHelperSync.CurrentLoopSettings.IntegralGain; }
            set
            {
                _motionController.ConfigHelper.CurrentLoopSettings.IntegralGain = value;
                CategoryHelper.WriteParametersOfCategory(Category.CurrentLoop, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.CurrentLoop, _motionController));
            }
        }

        public ushort TorqueIntegralGainMinValue
        {
            get { return _motionController.ConfigHelperSync.CurrentLoopSettings.IntegralGainMinValue; }
        }

        public ushort TorqueIntegralGainMaxValue
        {
            get { return _motionController.ConfigHelperSync.CurrentLoopSettings.IntegralGainMaxValue; }
        }

        public byte TorqueConstantScaling
        {
            get { return _motionController.ConfigHelperSync.CurrentLoopSettings.ConstantScaling; }
            set
            {
                _motionController.ConfigHelper.CurrentLoopSettings.ConstantScaling = value;
                CategoryHelper.WriteParametersOfCategory(Category.CurrentLoop, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.CurrentLoop, _motionController));
            }
        }

        public byte TorqueConstantScalingMinValue
        {
            get { return _motionController.ConfigHelperSync.CurrentLoopSettings.ConstantScalingMinValue; }
        }

        public byte TorqueConstantScalingMaxValue
        {
            get { return _motionController.ConfigHelperSync.CurrentLoopSettings.ConstantScalingMaxValue; }
        }

        public ushort TorqueDemandLowPassFilterCutoffFrequency
        {
            get { return _motionController.ConfigHelperSync.CurrentLoopSettings.TorqueDemandLowPassFilterCutoffFrequency; }
            set
            {
                _motionController.ConfigHelper.CurrentLoopSettings.TorqueDemandLowPassFilterCutoffFrequency = value;
                CategoryHelper.WriteParametersOfCategory(Category.CurrentLoop, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.CurrentLoop, _motionController));
            }
        }

        public ushort TorqueDemandLowPassFilterMaximumCutoffFrequency
        {
            get { return _motionController.ConfigHelperSync.CurrentLoopSettings.TorqueDemandLowPassFilterMaximumCutoffFrequency; }
        }

        /// <summary>
        /// Stored as a byte: the setter writes 1 or 0, and the getter treats any non-zero byte as
        /// enabled.
        /// </summary>
        public bool TorqueDemandLowPassFilterEnabled
        {
            get { return _motionController.ConfigHelperSync.CurrentLoopSettings.TorqueDemandLowPassFilterEnabled != 0; }
            set
            {
                _motionController.ConfigHelper.CurrentLoopSettings.TorqueDemandLowPassFilterEnabled = value ? (byte)1 : (byte)0;
                CategoryHelper.WriteParametersOfCategory(Category.CurrentLoop, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.CurrentLoop, _motionController));
            }
        }

        /// <summary>
        /// Hidden when the synced current-loop settings report that the filter cannot be
        /// configured.
        /// </summary>
        public Visibility TorqueDemandLowPassFilterVisibility
        {
            get { return _motionController.ConfigHelperSync.CurrentLoopSettings.CanConfigureTorqueDemandLowPassFilter ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// This label and the ones after it switch to force wording when the configured motor type
        /// is linear. UpdateTextUI re-raises them when the motor type changes.
        /// </summary>
        public String ActualTorqueText
        {
            get
            {
                if (SettingsMotor.IsLinear(_motionController.ConfigHelperSync.MotorSettings.MotorType))
                {
                    return "Actual force";
                }
                return "Actual torque";
            }
        }
        public String TargetTorqueText
        {
            get
            {
                if (SettingsMotor.IsLinear(_motionController.ConfigHelperSync.MotorSettings.MotorType))
                {
                    return "Target force";
                }
                return "Target torque";
            }
        }
        public String AdditionalTorqueParametersText
        {
            get
            {
                if (SettingsMotor.IsLinear(_motionController.ConfigHelperSync.MotorSettings.MotorType))
                {
                    return "Additional force parameters";
                }
                return "Additional torque parameters";
            }
        }
        public string TorqueSlopeText
        {
            get
            {
                if (SettingsMotor.IsLinear(_motionController.ConfigHelperSync.MotorSettings.MotorType))
                {
                    return "Force slope";
                }
                return "Torque slope";
            }
        }
        public string PositiveTorqueLimitText
        {
            get
            {
                if (SettingsMotor.IsLinear(_motionController.ConfigHelperSync.MotorSettings.MotorType))
                {
                    return "Positive force limit";
                }
                return "Positive torque limit";
            }
        }
        public string NegativeTorqueLimitText
        {
            get
            {
                if (SettingsMotor.IsLinear(_motionController.ConfigHelperSync.MotorSettings.MotorType))
                {
                    return "Negative force limit";
                }
                return "Negative torque limit";
            }
        }
        public string TorqueWindowText
        {
            get
            {
                if (SettingsMotor.IsLinear(_motionController.ConfigHelperSync.MotorSettings.MotorType))
                {
                    return "Force window";
                }
                return "Torque window";
            }
        }
        public string TorqueWindowTimeText
        {
            get
            {
                if (SettingsMotor.IsLinear(_motionController.ConfigHelperSync.MotorSettings.MotorType))
                {
                    return "Force window time";
                }
                return "Torque window time";
            }
        }

        /// <summary>
        /// Turns the status bar's "N/A" into empty text, so nothing is shown. Any other message
        /// gets a fixed leading character and a space. The value refreshes when the status bar
        /// raises a change named FaultMessage, which StatusBar_PropertyChanged forwards.
        /// </summary>
        public string FaultMessage
        {
            get
            {
                string sMessage = Statusbar.Instance.FaultMessage;

                if (sMessage == "N/A")
                {
                    sMessage = "";
                }
                else
                {
                    sMessage = "\uf071 " + sMessage;
                }

                return sMessage;
            }
        }

        public string DriveName
        {
            get
            {
                return MCManagerClass.Instance.CurrentDriveInfo.Name;
            }
        }

        /// <summary>
        /// Falls back to the stored drive name when no online controller is registered under that
        /// name.
        /// </summary>
        public string DisplayDriveName
        {
            get
            {
                string DisplayDriveName = DriveName;
                MotionController motionController = MCManagerClass.Instance.getOnlineMCByName(DriveName);
                if (motionController != null)
                {
                    DisplayDriveName = motionController.DisplayName;
                }
                return DisplayDriveName;
            }
        }

        #region Init methods
        /// <summary>
        /// If querying the node fails, for example with an empty channel list or an unknown node,
        /// the exception is swallowed and _isCANNode stays false. Target writes then pause after
        /// each send.
        /// </summary>
        private void InitializeVariables()
        {
            _isCANNode = false;
            try
            {
                if (_motionController.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(_motionController.OnlineInfo.NodeID).NodeTypeGet() == ENodeTypeManaged.CAN || _motionController.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(_motionController.OnlineInfo.NodeID).NodeTypeGet() == ENodeTypeManaged.CAN)
                {
                    _isCANNode = true;
                }
            }
            catch { }

            // The default increment is in native units, so the first TorqueIncrement shown is 10
            // native units converted to the user's unit.
            _dTorqueIncrement = DEFAULT_TORQUE_INCREMENT;
            _isAdditionalTorqueParametetersExpanded = false;
        }

        /// <summary>
        /// Re-raises every bound property so the view reads them again, since most getters convert
        /// or query the controller on each read. Load, LoadConfiguration and unit changes call it.
        /// </summary>
        private void UpdateUI()
        {
            OnPropertyChanged("IsMotorEnabled");
            OnPropertyChanged("IsEnableMotorEnabled");
            OnPropertyChanged("IsDisableMotorEnabled");
            OnPropertyChanged("TargetTorque");
            OnPropertyChanged("ActualTorque");
            OnPropertyChanged("TargetPositionReachedBackground");
            OnPropertyChanged("MotorDisabledBackground");
            OnPropertyChanged("InternalLimitBackground");
            OnPropertyChanged("TorqueIncrement");
            OnPropertyChanged("AdditionalTorqueParametetersExpanded");
            OnPropertyChanged("FollowingErrorBackground");
            OnPropertyChanged("TorqueUnits");
            OnPropertyChanged("IsIntegerTorque");

            UpdateProfilerUI();
            UpdateLimitUI();
            UpdateThresholdUI();
            UpdateTorqueLoopUI();            
            UpdateTextUI();
        }

        private void UpdateProfilerUI()
        {
            OnPropertyChanged("TorqueSlope");
        }

        private void UpdateLimitUI()
        {
            OnPropertyChanged("MinimumTorque");
            OnPropertyChanged("MaximumTorque");
            OnPropertyChanged("MaximumMotorTorque");
            OnPropertyChanged("NegativeMaximumMotorTorque");
            OnPropertyChanged("MaximumTargetTorque");
            OnPropertyChanged("MinimumTargetTorque");
            OnPropertyChanged("MaximumValidMotorTorque");
            OnPropertyChanged("NegativeMaximumValidMotorTorque");
            OnPropertyChanged("PositiveTorqueWarningVisibility");
            OnPropertyChanged("NegativeTorqueWarningVisibility");
            OnPropertyChanged("NegativeTorqueSteppersWarningVisibility");
        }

        private void UpdateThresholdUI()
        {
            OnPropertyChanged("TorqueWindow");
            OnPropertyChanged("TorqueWindowTime");
        }

        private void UpdateTorqueLoopUI()
        {
            OnPropertyChanged("TorqueProportionalGain");
            OnPropertyChanged("TorqueIntegralGain");
            OnPropertyChanged("TorqueConstantScaling");
            OnPropertyChanged("TorqueDemandLowPassFilterVisibility");
            OnPropertyChanged("TorqueDemandLowPassFilterEnabled");
            OnPropertyChanged("TorqueDemandLowPassFilterMaximumCutoffFrequency");
            OnPropertyChanged("TorqueDemandLowPassFilterCutoffFrequency");
        }

        private void UpdateTextUI()
        {
            OnPropertyChanged("ActualTorqueText");
            OnPropertyChanged("TargetTorqueText");
            OnPropertyChanged("AdditionalTorqueParametersText");
            OnPropertyChanged("TorqueSlopeText");
            OnPropertyChanged("PositiveTorqueLimitText");
            OnPropertyChanged("NegativeTorqueLimitText");
            OnPropertyChanged("TorqueWindowText");
            OnPropertyChanged("TorqueWindowTimeText");
        }

        #endregion

        #region MotionController Property Changes

        /// <summary>
        /// Load and Unload pair these calls. Each Load adds one handler per source, so the matching
        /// Unload is what removes them.
        /// </summary>
        private void SubscribeToMotionControllerPropertiesChanged()
        {
            _motionController.UnitsConverter.PropertyChanged += UnitsConverter_PropertyChanged;
            _motionController.ConfigHelperSync.MotionLimitsSettings.PropertyChanged += MotionLimitsSettings_PropertyChanged;
            _motionController.ConfigHelperSync.ProfilerSettings.PropertyChanged += ProfilerSettings_PropertyChanged;
            _motionController.ConfigHelperSync.ThresholdsSettings.PropertyChanged += ThresholdsSettings_PropertyChanged;
            _motionController.ConfigHelperSync.MotorSettings.PropertyChanged += MotorSettings_PropertyChanged;
            _motionController.ConfigHelperSync.CurrentLoopSettings.PropertyChanged += CurrentLoopSettings_PropertyChanged;
        }

        private void UnsubscribeToMotionControllerPropertiesChanged()
        {
            _motionController.UnitsConverter.PropertyChanged -= UnitsConverter_PropertyChanged;
            _motionController.ConfigHelperSync.MotionLimitsSettings.PropertyChanged -= MotionLimitsSettings_PropertyChanged;
            _motionController.ConfigHelperSync.ProfilerSettings.PropertyChanged -= ProfilerSettings_PropertyChanged;
            _motionController.ConfigHelperSync.ThresholdsSettings.PropertyChanged -= ThresholdsSettings_PropertyChanged;
            _motionController.ConfigHelperSync.MotorSettings.PropertyChanged -= MotorSettings_PropertyChanged;
            _motionController.ConfigHelperSync.CurrentLoopSettings.PropertyChanged -= CurrentLoopSettings_PropertyChanged;
        }

        /// <summary>
        /// A unit change can alter any converted value, so the whole view is refreshed. The refresh
        /// is skipped once the controller reports a lost connection.
        /// </summary>
        private void UnitsConverter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_motionController != null && _motionController.ConnectionLost == false)
            {
                UpdateUI();
            }
        }
        
        /// <summary>
        /// A changed limit can move the target bounds and change whether the limit warnings apply,
        /// so those properties are re-raised along with the limit itself.
        /// </summary>
        private void MotionLimitsSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "MaximumTorque")
            {
                OnPropertyChanged("MaximumTorque");
                OnPropertyChanged("MaximumTargetTorque");
                OnPropertyChanged("PositiveTorqueWarningVisibility");
                OnPropertyChanged("NegativeTorqueWarningVisibility");
                OnPropertyChanged("NegativeTorqueSteppersWarningVisibility");
            }
            else if (e.PropertyName == "MinimumTorque")
            {
                OnPropertyChanged("MinimumTorque");
                OnPropertyChanged("MinimumTargetTorque");
                OnPropertyChanged("PositiveTorqueWarningVisibility");
                OnPropertyChanged("NegativeTorqueWarningVisibility");
                OnPropertyChanged("NegativeTorqueSteppersWarningVisibility");
            }
        }

        private void ProfilerSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "TorqueSlope")
            {
                OnPropertyChanged("TorqueSlope");
            }
        }

        private void ThresholdsSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "TorqueWindow")
            {
                OnPropertyChanged("TorqueWindow");
            }
            else if (e.PropertyName == "TorqueWindowTime")
            {
                OnPropertyChanged("TorqueWindowTime");
            }
        }

        /// <summary>
        /// A change to the current or torque ratings alters the estimated peak and therefore the
        /// target bounds. A motor-type change alters the force or torque wording, the units and the
        /// stepper rule for the negative bound.
        /// </summary>
        private void MotorSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PeakCurrent" || e.PropertyName == "MotorRatedTorque" || e.PropertyName == "MotorRatedCurrent")
            {
                OnPropertyChanged("MaximumMotorTorque");
                OnPropertyChanged("NegativeMaximumMotorTorque");
                OnPropertyChanged("PositiveTorqueWarningVisibility");
                OnPropertyChanged("NegativeTorqueWarningVisibility");
                OnPropertyChanged("MaximumTargetTorque");
                OnPropertyChanged("MinimumTargetTorque");
            }
            else if(e.PropertyName == "MotorType")
            {
                UpdateTextUI();
                OnPropertyChanged("TorqueUnits");
                OnPropertyChanged("NegativeMaximumMotorTorque");
                OnPropertyChanged("NegativeTorqueSteppersWarningVisibility");
            }
        }

        /// <summary>
        /// Translates the settings object's property names into this class's Torque-prefixed names.
        /// CanConfigureTorqueDemandLowPassFilter maps to the filter's visibility.
        /// </summary>
        private void CurrentLoopSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ProportionalGain")
            {
                OnPropertyChanged("TorqueProportionalGain");
            }
            else if (e.PropertyName == "IntegralGain")
            {
                OnPropertyChanged("TorqueIntegralGain");
            }
            else if (e.PropertyName == "ConstantScaling")
            {
                OnPropertyChanged("TorqueConstantScaling");
            }
            else if (e.PropertyName == "TorqueDemandLowPassFilterEnabled")
            {
                OnPropertyChanged("TorqueDemandLowPassFilterEnabled");
            }
            else if (e.PropertyName == "TorqueDemandLowPassFilterCutoffFrequency")
            {
                OnPropertyChanged("TorqueDemandLowPassFilterCutoffFrequency");
            }
            else if (e.PropertyName == "CanConfigureTorqueDemandLowPassFilter")
            {
                OnPropertyChanged("TorqueDemandLowPassFilterVisibility");
            }
            else if (e.PropertyName == "TorqueDemandLowPassFilterMaximumCutoffFrequency")
            {
                OnPropertyChanged("TorqueDemandLowPassFilterMaximumCutoffFrequency");
            }
        }
        #endregion

        #region EnableMotor methods

        public ICommand EnableMotorCommand { get; private set; }
        /// <summary>
        /// Raises BeforeMotionStart first and then sets the button flags. The profile-torque worker
        /// is started only when no run is active. If a previous run is still ending after a
        /// disable, the flags change but no new run starts. The scope restarts unless the user
        /// paused it.
        /// </summary>
        public void OnEnableMotor(object arg)
        {
            if (BeforeMotionStart != null)
            {
                BeforeMotionStart();
            }

            this.IsMotorEnabled = true;
            this.IsEnableMotorEnabled = false;
            this.IsDisableMotorEnabled = true;
            if (!_bWorkerProfileTorque.IsBusy)
            {
                // The operation mode is set and the Motion category written before the worker
                // starts, so the drive is in profile-torque mode when the worker enables
                // operation.
                _motionController.ConfigHelper.MotionSettings.OperationMode = OperationMode.ProfileTorque;
                CategoryHelper.WriteParametersOfCategory(Category.Motion, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.Motion, _motionController));
                _bWorkerProfileTorque.RunWorkerAsync();
            }
            if (ScopePaused == false)
            {
                if (MotionScopeModel.Worker.IsBusy == false)
                {
                    MotionScopeModel.Worker.RunWorkerAsync();
                }
            }
        }
        #endregion

        #region DisableMotor methods

        public ICommand DisableMotorCommand { get; private set; }
        /// <summary>
        /// Only requests cancellation. IsMotorEnabled stays true until the worker leaves its loop
        /// and switches the drive back, and WorkerProfileTorqueWorkCompleted then clears it.
        /// Status-word updates keep applying during that gap.
        /// </summary>
        public void OnDisableMotor(object arg)
        {
            this.IsEnableMotorEnabled = true;
            this.IsDisableMotorEnabled = false;
            if (this._bWorkerProfileTorque.WorkerSupportsCancellation)
            {                
                this._bWorkerProfileTorque.CancelAsync();
            }
            if (MotionScopeModel.Worker.WorkerSupportsCancellation == true)
            {
                MotionScopeModel.Worker.CancelAsync();
            }            
        }
        #endregion

        #region IncreaseTorque methods

        public ICommand IncreaseTorqueCommand { get; private set; }
        /// <summary>
        /// Clamped by the configured MaximumTorque limit in user units. Example: a target of 95
        /// with an increment of 10 and a limit of 100 gives 100. The worker sends the new native
        /// value on its next pass.
        /// </summary>
        public void OnIncreaseTorque(object arg)
        {
            this.TargetTorque = Math.Min(TargetTorque + TorqueIncrement, MaximumTorque);
        }

        #endregion

        #region DecreaseTorque methods

        public ICommand DecreaseTorqueCommand { get; private set; }
        /// <summary>
        /// Mirror of the increase, clamped by MinimumTorque. Example: a target of -95 with an
        /// increment of 10 and a limit of -100 gives -100.
        /// </summary>
        public void OnDecreaseTorque(object arg)
        {
            this.TargetTorque = Math.Max(TargetTorque - TorqueIncrement, MinimumTorque);
        }

        #endregion

        #region Scope control methods
        public ICommand ResetScopeCommand { get; private set; }
        public void OnResetScope(object arg)
        {
            MotionScopeModel.IsResetActive = true;
        }

        public ICommand PauseScopeCommand { get; private set; }
        /// <summary>
        /// Cancels the scope model's sampling worker directly. ScopePaused also stops OnEnableMotor
        /// from restarting it.
        /// </summary>
        public void OnPauseScope(object arg)
        {
            ScopePaused = true;
            MotionScopeModel._bWorkerScopePosition.CancelAsync();
        }

        public ICommand PlayScopeCommand { get; private set; }
        /// <summary>
        /// Restarts sampling only when the previous run has ended. A run that is still finishing a
        /// cancel is left alone and is not restarted.
        /// </summary>
        public void OnPlayScope(object arg)
        {
            ScopePaused = false;
            if (MotionScopeModel._bWorkerScopePosition.IsBusy == false)
            {
                MotionScopeModel._bWorkerScopePosition.RunWorkerAsync();
            }
        }
        #endregion

        #region ProfileTorque BackgroundWorker methods
        /// <summary>
        /// Runs on a worker thread in this order: clear the object at 0x2430 with a confirmed
        /// write, fetch the objects, enable operation, raise AfterMotionStart on the UI thread,
        /// send the current target, then send changes until cancelled. At the end it drops back to
        /// switched-on unless the drive is faulted. A failure during setup jumps to the catch and
        /// ends the run, and the completion handler still runs.
        /// </summary>
        private void WorkerProfileTorqueDoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker _bWorker = sender as BackgroundWorker;

            string strTargetTorquePDOMapping = "0x6071";
            string strTargetTorqueIndexNetowrkConfig = "0x2430";

            // Value for the confirmed write below. If that write reports an error, a plain
            // exception is thrown, so the run stops before the drive is enabled and the user sees
            // that exception's default message.
            UInt16 u16WriteData = 0;

            try
            {
                MCObject controlWordObject;
                MCObject torqueOfffsetObject;

                //disable OFFSET
                if (_motionController.writeMCObjectToNetworkConfirmed(strTargetTorqueIndexNetowrkConfig, "0x00", u16WriteData.ToString()).ErrorFound)
                {
                    throw new Exception();
                }

                // Fetched once from the controller's object list and reused for every write in the
                // loop.
                controlWordObject = _motionController.getObjectByIndex("0x6040", "0x00");
                torqueOfffsetObject = _motionController.getObjectByIndex(strTargetTorquePDOMapping, "0x00");

                // Status polling is switched off while the state machine moves to operation
                // enabled and switched back on afterwards. The catch also switches it back on in
                // case the transition throws.
                Statusbar.Instance.CanPoolDriveInformation = false;
                _motionController.setStateMachine(EStateMachineStatusManaged.OperationEnabled, false);
                Statusbar.Instance.CanPoolDriveInformation = true;

                // Invoke blocks the worker until the AfterMotionStart handlers finish on the UI
                // thread, so they run before the first target is sent.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                new Action(
                delegate()
                {
                    if (AfterMotionStart != null)
                    {
                        AfterMotionStart();
                    }
                }
                ));                

                // Sends the target once right away, then tracks it in lastTorque so the loop
                // writes only when _dTargetTorque changes. Example: with 500 sent, pressing
                // increase sets 510; the next pass sees that 510 differs from 500 and sends it.
                double currentTorque = this._dTargetTorque;
                SetNewTargetTorque(controlWordObject, torqueOfffsetObject, currentTorque);

                double newTorque;
                double lastTorque = currentTorque;
                while (_bWorker.CancellationPending == false)
                {
                    // A failed write is swallowed so that one bad pass does not end motion.
                    // lastTorque is updated only after a successful write, so the same value is
                    // retried on the next pass.
                    try
                    {
                        newTorque = this._dTargetTorque;
                        if (lastTorque != newTorque)
                        {
                            SetNewTargetTorque(controlWordObject, torqueOfffsetObject, newTorque);
                            lastTorque = newTorque;
                        }                        
                    }
                    catch { }
                    System.Threading.Thread.Sleep(PROFILE_TORQUE_POLLING_ms);
                }

                // avoid modifying the state machine if its' already in inhibit state
                if (Statusbar.Instance.DriveStatus != StateMachine.Fault && 
                    Statusbar.Instance.DriveStatus != StateMachine.FaultReactionActive)
                {
                    // Skipped when the status bar reports Fault or FaultReactionActive, which
                    // leaves the drive's state machine alone in those states.
                    _motionController.setStateMachine(EStateMachineStatusManaged.SwitchOn, false);
                }

                // Marks the run as cancelled for the completion handler.
                e.Cancel = true;
            }
            catch (Exception exc)
            {
                // Restores status polling in case the failure happened between switching it off
                // and back on. The error is shown asynchronously on the UI thread. Nothing is
                // shown after a lost connection or when no owner-window handler is attached.
                Statusbar.Instance.CanPoolDriveInformation = true;
                if (_motionController.ConnectionLost == false)
                {
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(
                    delegate()
                    {
                        if (GetOwnerWindow != null)
                        {
                            MCManagerClass.ShowError(exc.Message, GetOwnerWindow());
                        }
                    }
                    ));
                }
            }            
        }

        /// <summary>
        /// Writes the native value as text with an unconfirmed network write. On non-CAN nodes it
        /// then blocks for one polling period, which adds to the loop's own wait.
        /// </summary>
        private void SetNewTargetTorque(MCObject controlWordObject, MCObject targetTorqueObject, double dTargetTorque)
        {
            targetTorqueObject.Value = dTargetTorque.ToString();
            
            _motionController.writeMCObjectToNetwork(targetTorqueObject);
            if (_isCANNode == false)//if we are not on CAN we should sleep to prevent messed up
            {
                System.Threading.Thread.Sleep(PROFILE_TORQUE_POLLING_ms);
            }
        }


        /// <summary>
        /// Runs after any ending of the profile-torque worker, cancelled or failed. On the UI
        /// thread it marks the motor disabled, clears the three status flags and their brushes, and
        /// raises AfterMotionStop.
        /// </summary>
        private void WorkerProfileTorqueWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                new Action(
                delegate()
                {
                    this.IsMotorEnabled = false;
                    this.IsEnableMotorEnabled = true;
                    this.IsDisableMotorEnabled = true;
                    _isTargetReached = false;
                    _isInternalLimitActive = false;
                    _isFollowingErrorActive = false;
                    OnPropertyChanged("TargetPositionReachedBackground");
                    OnPropertyChanged("MotorDisabledBackground");
                    OnPropertyChanged("InternalLimitBackground");
                    OnPropertyChanged("FollowingErrorBackground");

                    if (AfterMotionStop != null)
                    {
                        AfterMotionStop();
                    }
                }
                ));
        }
        #endregion

        #region ActualTorque methods

        /// <summary>
        /// Reads drive voltage and temperature once per run, through the controller registered
        /// under DriveName. It then reads actual torque through _motionController and keeps polling
        /// it about every 200 ms until cancelled. If the actual-torque object is not found, the run
        /// ends after the drive information read.
        /// </summary>
        private void WorkerActualTorqueDoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker _bWorker = sender as BackgroundWorker;
            
            MotionController _driveController = MCManagerClass.Instance.getOnlineMCByName(DriveName);

            MCObject driveVoltageObject = _driveController.getObjectByIndex("0x6079", "0x0");
            MCObject driveTemperatureObject = _driveController.getObjectByIndex("0x20c2", "0x01");

            MCObject l_actualTorqueObject;
            l_actualTorqueObject = _motionController.getObjectByIndex("0x6077", "0x0");

            #region Drive information update

            try
            {
                driveVoltageObject = _driveController.readMCObjectFromNetwork(driveVoltageObject);
                // Both values arrive in thousandths and are shown to one decimal. Example: a raw
                // voltage of 48260 gives 48.26, rounded to 48.3. Temperature is read as unsigned
                // in the same way. A failed read skips the rest of this block and leaves the
                // earlier values.
                DriveVoltage = Math.Round(DataConverter.getNumericValue32(driveVoltageObject.Value) / 1000.0, 1);

                driveTemperatureObject = _driveController.readMCObjectFromNetwork(driveTemperatureObject);
                DriveTemperature = Math.Round(DataConverter.getNumericValueU32(driveTemperatureObject.Value) / 1000.0, 1);
            }
            catch { }

            #endregion

            #region Actual torque update
            if (l_actualTorqueObject != null)
            {
                try
                {
                    l_actualTorqueObject = _motionController.readMCObjectFromNetwork(l_actualTorqueObject);
                    // Decoded as a signed 16-bit value in native units. The notifications also
                    // refresh sActualPosition, whose getter derives the sign flag and the padding
                    // from this value.
                    _dActualTorque = DataConverter.getNumericValue16(l_actualTorqueObject.Value);
                    OnPropertyChanged("ActualTorque");
                    OnPropertyChanged("sActualPosition");
                    OnPropertyChanged("IsActualPositionNegative");
                    OnPropertyChanged("NegativeBackground");
                }
                catch (Exception) { }
            }
            #endregion

            #region Actual torque polling loop
            if (l_actualTorqueObject != null)
            {
                // Reads only when more than pollingRate milliseconds have passed since the last
                // read; otherwise it sleeps for the remainder. Example: with 50 ms elapsed it
                // sleeps 150 ms, and the next pass reads. Cancellation is checked at the top of
                // every pass.
                Timer torqueTimer =  new Timer();
                UInt32 pollingRate = 200;

                double actualTorqueElapsedTime;

                torqueTimer.getTick();
                long currentTick = torqueTimer.getTick(); ;
                while (true)
                {
                    if (_bWorker.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }
                    long actualTick = torqueTimer.getTick();

                    actualTorqueElapsedTime = torqueTimer.getEllapsedMilliseconds(currentTick, actualTick);

                    if (actualTorqueElapsedTime > pollingRate)
                    {
                        try
                        {
                            l_actualTorqueObject = _motionController.readMCObjectFromNetwork(l_actualTorqueObject);
                            _dActualTorque = DataConverter.getNumericValue16(l_actualTorqueObject.Value);
                            OnPropertyChanged("ActualTorque");
                            OnPropertyChanged("sActualPosition");
                            OnPropertyChanged("IsActualPositionNegative");
                            OnPropertyChanged("NegativeBackground");
                        }
                        catch (Exception) { }
                        // The interval restarts after the read, so the read's own duration adds to
                        // the 200 ms spacing.
                        currentTick = torqueTimer.getTick(); ;
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(Math.Max((int)pollingRate - (int)actualTorqueElapsedTime, 0));
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Restarts polling that Load requested while the previous, cancelled run was still ending.
        /// Example: Unload followed by Load before the worker stops sets the flag, and the restart
        /// happens here.
        /// </summary>
        private void WorkerActualTorqueWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (_mustStartActualTorquePolling == true)
            {
                _mustStartActualTorquePolling = false;
                this._bWorkerActualTorque.RunWorkerAsync();
            }
        }
        #endregion

        #region Public events

        /// <summary>
        /// BeforeMotionStart is raised on the calling thread in OnEnableMotor. AfterMotionStart and
        /// AfterMotionStop are raised on the UI thread around the profile-torque worker.
        /// GetOwnerWindow supplies the parent window for error dialogs.
        /// </summary>
        public event BeforeMotionStartDelegate BeforeMotionStart;

        public event AfterMotionStartDelegate AfterMotionStart;

        public event AfterMotionStopDelegate AfterMotionStop;

        public event GetOwnerWindowDelegate GetOwnerWindow;
        #endregion

        #region IMotionViewModel interface implementation

        /// <summary>
        /// Uses only the data value, and only while the motor is enabled. Example: 0x0400 sets
        /// target reached and clears the other two flags; 0x2C00 sets all three.
        /// </summary>
        public void StatusWordNotificationReceived(byte u8ID, uint u32Index, byte u8SubIndex, uint dwObjSize, Int64 i64Data, bool isReadOperation)
        {
            if (_isMotorEnabled)
            {
                _isTargetReached = ((i64Data & BIT_10_MASK) == BIT_10_MASK);
                _isInternalLimitActive = ((i64Data & BIT_11_MASK) == BIT_11_MASK);
                _isFollowingErrorActive = ((i64Data & BIT_13_MASK) == BIT_13_MASK);
                OnPropertyChanged("TargetPositionReachedBackground");
                OnPropertyChanged("MotorDisabledBackground");
                OnPropertyChanged("InternalLimitBackground");
                OnPropertyChanged("FollowingErrorBackground");
            }
        }

        /// <summary>
        /// Reads two lines in the order SaveConfiguration writes them: the increment in native
        /// units, then the expanded flag. A missing or unparsable line makes Parse throw to the
        /// caller. Both reading and writing use the current culture's number format.
        /// </summary>
        public void LoadConfiguration(StreamReader streamReader)
        {
            _dTorqueIncrement = Double.Parse(streamReader.ReadLine());
            _isAdditionalTorqueParametetersExpanded = Boolean.Parse(streamReader.ReadLine());

            UpdateUI();
        }

        public void SaveConfiguration(StreamWriter streamWriter)
        {
            streamWriter.WriteLine(_dTorqueIncrement);
            streamWriter.WriteLine(_isAdditionalTorqueParametetersExpanded);
        }

        /// <summary>
        /// Goes through the command, so stopping behaves like pressing disable: cancellation is
        /// requested, and the drive is switched back when the worker ends.
        /// </summary>
        public void StopMotion()
        {
            DisableMotorCommand.Execute(null);
        }

        /// <summary>
        /// Subscribes, refreshes the view and starts actual-torque polling. If a cancelled run is
        /// still ending, the start is deferred to that run's completion handler.
        /// </summary>
        public void Load()
        {
            SubscribeToMotionControllerPropertiesChanged();
            UpdateUI();

            if (_bWorkerActualTorque.IsBusy == false)
            {
                _mustStartActualTorquePolling = false;
                this._bWorkerActualTorque.RunWorkerAsync();
            }
            else
            {
                _mustStartActualTorquePolling = true;
            }

        }

        /// <summary>
        /// Cancels polling and whichever sampler the current tab uses. It does not cancel the
        /// profile-torque worker; StopMotion does that.
        /// </summary>
        public void Unload()
        {
            UnsubscribeToMotionControllerPropertiesChanged();
            if (_bWorkerActualTorque.WorkerSupportsCancellation)
            {
                this._bWorkerActualTorque.CancelAsync();
            }

            if (TabSelectedIndex == 0)
            {
                if (MotionScopeModel.Worker.WorkerSupportsCancellation == true)
                {
                    MotionScopeModel.Worker.CancelAsync();
                }
            }
            else
            {
                if (MotionMonitoringModel.Worker.WorkerSupportsCancellation == true)
                {
                    MotionMonitoringModel.Worker.CancelAsync();
                }
            }
        }

        #endregion
        /// <summary>
        /// Passes the status bar's property names through unchanged, so any property here with the
        /// same name, such as FaultMessage, is read again.
        /// </summary>
        void StatusBar_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);
        }
    }
}
