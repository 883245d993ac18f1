/*
 * Runs an oscillation test on one motion controller and exposes its settings, drive status flags
 * and a preview chart to a WPF view. The enable command starts a background worker that may first
 * move the drive to a custom initial position in profile position mode, then enables interpolated
 * position mode and waits until cancelled. A second worker polls the actual position while the
 * view is loaded, and a third rebuilds the chart points. Setters write ConfigHelper and send their
 * category, while getters read ConfigHelperSync, whose change events raise the bound
 * notifications. Load and Unload must be called in pairs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Serialization;
using Microsoft.Practices.Prism.Commands;
using Unity;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;
using MCLocalization.Resources;
using System.IO;
using MCManager.Models;
using MCManager.Models.Chart;
using MCManager.Models.Enums;
using MCManager;

using MCLIB_NET;

namespace MCTools.ViewModels
{
    /// <summary>
    /// Implements IMotionViewModel so a host can forward statusword notifications, save and restore
    /// the four view options, and stop motion. The host also supplies the owner window through
    /// GetOwnerWindow, which is used only for the error dialog raised by the oscillation worker.
    /// </summary>
    public class OscillationViewModel : ViewModelBase, IMotionViewModel
    {
        #region Constants

        /// <summary>
        /// Interval, in ms, at which the oscillation worker checks for cancellation while the drive
        /// runs the generator on its own.
        /// </summary>
        private const int OSCILLATION_POLLING_ms = 150;
        /// <summary>
        /// Interval, in ms, of the wait loop that ends once StatusWordNotificationReceived reports
        /// target reached during the move to the custom initial position.
        /// </summary>
        private const int PROFILE_POSITION_POLLING_ms = 10;
        /// <summary>
        /// Pause, in ms, after the immediate set point on non-CAN nodes, so that the next
        /// statusword change can arrive before the target-reached flag is cleared.
        /// </summary>
        private const int ENOUGH_TIME_TO_RECEIVE_THE_NEXT_STATUSWORD_CHANGE_AFTER_INHIBIT_TIME = 150;

        //Defines used to get the status bits
        private const Int64 BIT_10_MASK = 1 << 10;
        /// <summary>
        /// Masks for statusword bits 10 to 13 (1024, 2048, 4096 and 8192). For example, a
        /// statusword of 0x1400 (5120) has bits 10 and 12 set, so it reads as target reached and ip
        /// mode active, with no internal limit and no following error.
        /// </summary>
        private const Int64 BIT_11_MASK = 1 << 11;
        private const Int64 BIT_12_MASK = 1 << 12;
        private const Int64 BIT_13_MASK = 1 << 13;

        #endregion

        #region Events

        //Event to avoid another operation to be carried
        public event BeforeMotionStartDelegate BeforeMotionStart;

        //Event used to enable the menu and toolbar and bit
        public event AfterMotionStartDelegate AfterMotionStart;

        //Event used to disable the menu and toolbar and bit
        public event AfterMotionStopDelegate AfterMotionStop;

        //Event to get the main window
        public event GetOwnerWindowDelegate GetOwnerWindow;

        #endregion

        #region Public Functions

        #region ICommands

        /// <summary>
        /// Bound to the start button and wired to OnEnableMotor in the constructor.
        /// </summary>
        public ICommand EnableMotorCommand { get; private set; }

        /// <summary>
        /// Starts the oscillation. It raises BeforeMotionStart synchronously and marks the motor
        /// enabled, which also snapshots the actual position as the chart centre. Only if the
        /// worker is idle does it resend the interpolation index and operation mode and start the
        /// worker, so a second click while running changes flags but starts nothing.
        /// </summary>
        public void OnEnableMotor(object arg)
        {
            if (BeforeMotionStart != null)
                BeforeMotionStart.Invoke();

            IsMotorEnabled = true;
            IsDisableMotorEnabled = true;

            if (!_bWorkerOscillation.IsBusy)
            {
                // Assigning through the setter sends the last valid index to the drive with the
                // Motion category. This keeps the drive from running with an index that was
                // rejected by MotionSettings_PropertyChanged.
                InterpolationPeriodIndex = _lastValidInterpolationPeriodIndex; //To ensure that we are sending a valid value

                // With a custom start the drive is configured for profile position first. The
                // worker switches to interpolated mode itself once the move ends, by writing
                // object 0x6060.
                _motionController.ConfigHelper.MotionSettings.OperationMode =
                    UseCustomInitialPosition ? OperationMode.ProfilePosition : OperationMode.InterpolatedPosition;
                // Sends the Motion category so the chosen operation mode reaches the drive before
                // the worker begins its own mode and control word writes.
                CategoryHelper.WriteParametersOfCategory(Category.Motion, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.Motion, _motionController));

                _bWorkerOscillation.RunWorkerAsync();
            }
        }

        public ICommand DisableMotorCommand { get; private set; }

        /// <summary>
        /// Requests a stop. The Disable button is greyed out at once. The worker notices
        /// CancellationPending within one polling interval and returns the drive state.
        /// WorkerOscillationWorkCompleted then clears the indicator flags, enables the button again
        /// and raises AfterMotionStop.
        /// </summary>
        public void OnDisableMotor(object arg)
        {
            IsDisableMotorEnabled = false;

            // The constructor sets this to true, so the cancel request is always sent. CancelAsync
            // on a worker without cancellation support would throw InvalidOperationException.
            if (_bWorkerOscillation.WorkerSupportsCancellation == true)
            {
                _bWorkerOscillation.CancelAsync();
            }
        }


        public ICommand RefreshChartCommand { get; private set; }

        /// <summary>
        /// Coalesces redraw requests. If a redraw is already running, only a flag is set, and
        /// WorkerRefreshChartWorkCompleted starts one more run. Any number of requests made during
        /// one run therefore cause a single extra redraw, which uses the latest values.
        /// </summary>
        public void OnRefreshChart(object arg)
        {
            if (!_bWorkerRefreshChart.IsBusy)
            {
                // Cleared before starting, so only a request made during this run can set it
                // again.
                _mustRefreshChart = false;
                _bWorkerRefreshChart.RunWorkerAsync();
            }
            else
            {
                _mustRefreshChart = true;
            }
        }

        #endregion

        #region IMotionViewModel implementation

        /// <summary>
        /// Called by the host for each statusword notification. Only i64Data is examined, and
        /// nothing happens while the motor is not enabled. The flags set here are read by the
        /// oscillation worker thread and by the background brush properties.
        /// </summary>
        public void StatusWordNotificationReceived(byte u8ID, uint u32Index, byte u8SubIndex, uint dwObjSize, Int64 i64Data, bool isReadOperation)
        {
            if (_isMotorEnabled)
            {
                // During the move to the custom initial position only bit 10 matters. The worker
                // polls _isTargetReached to know when to switch to interpolated mode.
                if (_isPerformingInitialPositionMovement)
                {
                    _isTargetReached = ((i64Data & BIT_10_MASK) == BIT_10_MASK); //Profile position reached
                }
                else
                {
                    // Outside that move, the three indicator flags are updated on every
                    // notification and their brushes are re-queried. The masks above give a worked
                    // value.
                    _isDriveFollowsTarget = ((i64Data & BIT_12_MASK) == BIT_12_MASK); //ip mode active
                    _isInternalLimitActive = ((i64Data & BIT_11_MASK) == BIT_11_MASK); //internal limit active
                    _isFollowingErrorActive = ((i64Data & BIT_13_MASK) == BIT_13_MASK); //following error

                    OnPropertyChanged("DriveFollowsTargetBackground");
                    OnPropertyChanged("InternalLimitBackground");
                    OnPropertyChanged("FollowingErrorBackground");
                }
            }
        }

        /// <summary>
        /// Reads four lines in the order SaveConfiguration writes them: position panel expanded,
        /// oscillation panel expanded, use custom position, custom position. A missing or
        /// unparsable line makes Parse throw, and any fields assigned before that line keep their
        /// new values.
        /// </summary>
        public void LoadConfiguration(StreamReader streamReader)
        {
            _isAdditionalPositionParametetersExpanded = bool.Parse(streamReader.ReadLine());
            _isAdditionalOscillationParametetersExpanded = bool.Parse(streamReader.ReadLine());
            _useCustomInitialPosition = bool.Parse(streamReader.ReadLine());
            // Stored as read, in drive units, because SaveConfiguration writes the field itself
            // rather than the converted CustomInitialPosition.
            _customInitialPosition = double.Parse(streamReader.ReadLine());

            // The fields were set directly, bypassing their setters, so every binding is refreshed
            // here. The chart is not redrawn by this call.
            UpdateUI();
        }

        /// <summary>
        /// Writes one value per line. The order must stay identical to LoadConfiguration, or values
        /// load into the wrong fields or fail to parse.
        /// </summary>
        public void SaveConfiguration(StreamWriter streamWriter)
        {
            streamWriter.WriteLine(_isAdditionalPositionParametetersExpanded);
            streamWriter.WriteLine(_isAdditionalOscillationParametetersExpanded);
            streamWriter.WriteLine(_useCustomInitialPosition);
            streamWriter.WriteLine(_customInitialPosition);
        }

        /// <summary>
        /// Takes the same path as the Disable button, so it also greys out that button before
        /// cancelling.
        /// </summary>
        public void StopMotion()
        {
            DisableMotorCommand.Execute(null);
        }

        #endregion

        #region Public functions

        /// <summary>
        /// Call when the view becomes active. It subscribes to settings changes, snapshots the
        /// interpolation period choices, refreshes every binding, starts position polling and draws
        /// the chart.
        /// </summary>
        public void Load()
        {
            SubscribeToMotionControllerPropertiesChanged();

            //Due to limitations of the Ip mode, the interpolation is disabled on the database when the Ip mode is selected.
            //The following is to show the correct configuration to the user but without writing its value to the drive after any program start
            OperationMode lastOperationMode = _motionController.ConfigHelper.MotionSettings.OperationMode;
            _motionController.ConfigHelper.MotionSettings.OperationMode = OperationMode.InterpolatedPosition;
            // These two snapshots back InterpolationPeriodIndex and InterpolationPeriodIndexes.
            // The list is copied into a new collection, so later changes to the settings list do
            // not change the choices shown.
            _lastValidInterpolationPeriodIndex = _motionController.ConfigHelper.MotionSettings.InterpolationPeriodIndex;
            _lastValidInterpolationPeriodIndexes = new ObservableCollection<decimal>(_motionController.ConfigHelper.MotionSettings.InterpolationPeriodIndexes);
            OnPropertyChanged("InterpolationPeriodIndexes");
            OnPropertyChanged("MinimumInterpolationTimePeriodValue");
            _motionController.ConfigHelper.MotionSettings.OperationMode = lastOperationMode;

            UpdateUI();

            // If a previous polling run is still shutting down after Unload, the flag makes
            // WorkerActualPositionWorkCompleted restart it once it ends.
            if (!_bWorkerActualPosition.IsBusy)
            {
                _mustStartActualPositionPolling = false;
                _bWorkerActualPosition.RunWorkerAsync();
            }
            else
            {
                _mustStartActualPositionPolling = true;
            }

            RefreshChartCommand.Execute(null);
        }

        /// <summary>
        /// Call when the view is left. It removes the settings handlers and asks the polling worker
        /// to stop. A running oscillation is not stopped here; StopMotion does that.
        /// </summary>
        public void Unload()
        {
            UnsubscribeToMotionControllerPropertiesChanged();

            if (_bWorkerActualPosition.WorkerSupportsCancellation == true)
            {
                _bWorkerActualPosition.CancelAsync();
            }
        }

        #endregion

        #endregion

        #region Public Properties

        /// <summary>
        /// Setting true copies the current ActualPosition, in user units, into
        /// _dActualPositionWhenOscillationStarted. The chart uses that copy as its centre while the
        /// motor runs, so the preview stays fixed instead of following the moving drive.
        /// </summary>
        public bool IsMotorEnabled
        {
            get { return _isMotorEnabled; }
            set
            {
                _isMotorEnabled = value;
                OnPropertyChanged("IsMotorEnabled");

                if (_isMotorEnabled)
                {
                    _dActualPositionWhenOscillationStarted = ActualPosition;
                }
            }
        }

        /// <summary>
        /// Enables the Disable button. It is cleared when a stop is requested and set again when
        /// the worker finishes.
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

        public ObservableCollection<InternalGeneratorFunctionType> OscillationModeValues
        {
            // The getters here read ConfigHelperSync while the setters write ConfigHelper. A
            // setter raises no notification itself; SourcesSettings_PropertyChanged does, once the
            // synced settings report the change, and it also redraws the chart.
            get { return _motionController.ConfigHelperSync.SourcesSettings.ISignalFunctionTypeValues; }
        }


        public InternalGeneratorFunctionType OscillationMode
        {
            get { return _motionController.ConfigHelperSync.SourcesSettings.ISignalFunctionType; }
            set
            {
                _motionController.ConfigHelper.SourcesSettings.ISignalFunctionType = value;
                CategoryHelper.WriteParametersOfCategory(
                    Category.CommandSource, 
                    _motionController, 
                    false, 
                    false, 
                    true, 
                    CategoryHelper.GetMotionFriendlyCategoryInfo(Category.CommandSource, _motionController));
            }
        }

        public double OscillationAmplitude
        {
            // Converted between drive and user units by UnitsConverter in both directions, so a
            // units change redisplays the same physical amplitude.
            get { return _motionController.UnitsConverter.GetPositionUserValue(_motionController.ConfigHelperSync.SourcesSettings.ISignalAmplitude); }
            set
            {
                _motionController.ConfigHelper.SourcesSettings.ISignalAmplitude = _motionController.UnitsConverter.GetPositionDriveValue(value);
                CategoryHelper.WriteParametersOfCategory(
                    Category.CommandSource, 
                    _motionController, 
                    false, 
                    false, 
                    true, 
                    CategoryHelper.GetMotionFriendlyCategoryInfo(Category.CommandSource, _motionController));
            }
        }

        /// <summary>
        /// Used by the chart as a frequency in Hz. The period in ms is 1000 divided by this value,
        /// so 5 gives 200 ms.
        /// </summary>
        public byte OscillationFrequency
        {
            get { return _motionController.ConfigHelperSync.SourcesSettings.ISignalFrequency; }
            set
            {
                _motionController.ConfigHelper.SourcesSettings.ISignalFrequency = value;
                CategoryHelper.WriteParametersOfCategory(
                    Category.CommandSource, 
                    _motionController, 
                    false, 
                    false, 
                    true, 
                    CategoryHelper.GetMotionFriendlyCategoryInfo(Category.CommandSource, _motionController));
            }
        }

        public string InterpolatePeriodText
        {
            // Localised label with a colon appended.
            get { return ResourceTexts.MotionSettingsInterpolationTimePeriodText + ":"; }
        }

        public byte InterpolationPeriod
        {
            get { return _motionController.ConfigHelperSync.MotionSettings.InterpolationPeriod; }
            set
            {
                _motionController.ConfigHelper.MotionSettings.InterpolationPeriod = value;
                CategoryHelper.WriteParametersOfCategory(
                    Category.Motion, 
                    _motionController, 
                    false, 
                    false, 
                    true, 
                    CategoryHelper.GetMotionFriendlyCategoryInfo(Category.Motion, _motionController));
            }
        }

        public byte MinimumInterpolationTimePeriodValue
        {
            // Read from ConfigHelper, unlike most getters here, which read ConfigHelperSync.
            get { return _motionController.ConfigHelper.MotionSettings.MinimumInterpolationTimePeriodValue; }
        }

        public ObservableCollection<decimal> InterpolationPeriodIndexes
        {
            // Returns the snapshot taken in Load rather than the live settings list.
            get { return _lastValidInterpolationPeriodIndexes; }
        }

        public decimal InterpolationPeriodIndex
        {
            // Returns the last index found in InterpolationPeriodIndexes. The setter writes and
            // sends any value. MotionSettings_PropertyChanged copies the synced value into the
            // snapshot only when the list contains it; otherwise the display keeps the old value
            // and OnEnableMotor resends it.
            get { return _lastValidInterpolationPeriodIndex; }
            set
            {
                _motionController.ConfigHelper.MotionSettings.InterpolationPeriodIndex = value;

                CategoryHelper.WriteParametersOfCategory(
                    Category.Motion, 
                    _motionController, 
                    false, 
                    false, 
                    true, 
                    CategoryHelper.GetMotionFriendlyCategoryInfo(Category.Motion, _motionController));
            }
        }

        /// <summary>
        /// Kept only in this view model and the saved configuration. The worker reads it to decide
        /// whether to move first. Changing it updates both warnings and redraws the chart, whose
        /// centre depends on it.
        /// </summary>
        public bool UseCustomInitialPosition
        {
            get { return _useCustomInitialPosition; }
            set
            {
                _useCustomInitialPosition = value;
                OnPropertyChanged("UseCustomInitialPosition");

                OnPropertyChanged("MotionLimitedWarningVisibility");
                OnPropertyChanged("InitialPositionLimitedWarningVisibility");

                RefreshChartCommand.Execute(null);
            }
        }

        /// <summary>
        /// The field holds drive units while the property shows user units, so a change of units
        /// keeps the same physical start position.
        /// </summary>
        public double CustomInitialPosition
        {
            get { return _motionController.UnitsConverter.GetPositionUserValue(_customInitialPosition); }
            set
            {
                _customInitialPosition = _motionController.UnitsConverter.GetPositionDriveValue(value);
                OnPropertyChanged("CustomInitialPosition");

                OnPropertyChanged("MotionLimitedWarningVisibility");
                OnPropertyChanged("InitialPositionLimitedWarningVisibility");

                RefreshChartCommand.Execute(null);
            }
        }

        /// <summary>
        /// Visible only when a custom start is used and lies outside the position limits. For
        /// example, with limits of -1000 and 1000 a start of 1200 shows it, while exactly 1000 does
        /// not, because both comparisons are strict.
        /// </summary>
        public Visibility InitialPositionLimitedWarningVisibility
        {
            get
            {
                if (!UseCustomInitialPosition)
                {
                    return Visibility.Collapsed;
                }

                if (CustomInitialPosition > MaximumPosition
                    || CustomInitialPosition < MinimumPosition)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        public string PositionUnit
        {
            get { return _motionController.UnitsConverter.PositionUnit; }
        }

        /// <summary>
        /// _dActualPosition is in native units. The polling worker writes it directly and raises
        /// ActualPosition from its own thread.
        /// </summary>
        public double ActualPosition
        {
            get { return _motionController.UnitsConverter.positionNativeToUser(_dActualPosition, PositionUnit); }
            set
            {
                _dActualPosition = _motionController.UnitsConverter.positionUserToNative(value, PositionUnit);
                OnPropertyChanged("ActualPosition");

                OnPropertyChanged("MotionLimitedWarningVisibility");
            }
        }

        public bool IsPositionInteger
        {
            get { return _motionController.UnitsConverter.IsIntegerPosition(); }
        }


        /// <summary>
        /// Lower bound for the amplitude input: drive value 1 converted to user units. The upper
        /// bound below uses drive value 65535 the same way.
        /// </summary>
        public double MinimumumOscillationAmplitude
        {
            get { return _motionController.UnitsConverter.GetPositionUserValue(1); }
        }


        public double MaximumumOscillationAmplitude
        {
            get { return _motionController.UnitsConverter.GetPositionUserValue(65535); }
        }


        /// <summary>
        /// Grey while the motor is off. Otherwise green when statusword bit 12 was last seen set,
        /// and red when it was not.
        /// </summary>
        public Brush DriveFollowsTargetBackground
        {
            get
            {
                if (_isMotorEnabled)
                {
                    return _isDriveFollowsTarget ? LayoutValues.StatusBarBackgroundGreenBrush : LayoutValues.StatusBarBackgroundRedBrush;
                }
                else
                {
                    return LayoutValues.StatusBarBackgroundDefaultBrush;
                }
            }
        }

        /// <summary>
        /// Green when bit 11 is set and the default brush otherwise, whatever the motor state.
        /// </summary>
        public Brush InternalLimitBackground
        {
            get
            {
                if (!_isInternalLimitActive)
                {
                    return LayoutValues.StatusBarBackgroundDefaultBrush;
                }
                else
                {
                    return LayoutValues.StatusBarBackgroundGreenBrush;
                }
            }
        }

        /// <summary>
        /// Red when bit 13 is set and the default brush otherwise.
        /// </summary>
        public Brush FollowingErrorBackground
        {
            get
            {
                if (!_isFollowingErrorActive)
                {
                    return LayoutValues.StatusBarBackgroundDefaultBrush;
                }
                else
                {
                    return LayoutValues.StatusBarBackgroundRedBrush;
                }
            }
        }

        public bool AdditionalPositionParametetersExpanded
        {
            get { return _isAdditionalPositionParametetersExpanded; }
            set
            {
                _isAdditionalPositionParametetersExpanded = value;
                OnPropertyChanged("AdditionalPositionParametetersExpanded");
            }
        }

        public bool AdditionalOscillationParametetersExpanded
        {
            get { return _isAdditionalOscillationParametetersExpanded; }
            set
            {
                _isAdditionalOscillationParametetersExpanded = value;
                OnPropertyChanged("AdditionalOscillationParametetersExpanded");
            }
        }

        public bool IsInternalGeneratorDigitalOutputConfigured
        {
            get
            {
                // A GEN mapping index of 0 is read as no output configured for the generator.
                return (SettingsIO.GetGPOMappingParameterIndex(_motionController, GPOMappingParameter.GEN) != 0);
            }
        }

        public string InternalGeneratorGPO
        {
            get
            {
                // Turns the same mapping index into the output's display name.
                return SettingsIO.GetOutputByValue(SettingsIO.GetGPOMappingParameterIndex(_motionController, GPOMappingParameter.GEN));
            }
        }

        //Motion settings

        public double ProfileVelocity
        {
            // Profiler values are converted between drive and user units. Each setter sends the
            // Profiler category, and ProfilerSettings_PropertyChanged raises the notification.
            get { return _motionController.UnitsConverter.GetVelocityUserValue(_motionController.ConfigHelperSync.ProfilerSettings.ProfileVelocity); }
            set
            {
                _motionController.ConfigHelper.ProfilerSettings.ProfileVelocity = _motionController.UnitsConverter.GetVelocityDriveValue(value);
                CategoryHelper.WriteParametersOfCategory(
                    Category.Profiler, 
                    _motionController, 
                    false, 
                    false, 
                    true, 
                    CategoryHelper.GetMotionFriendlyCategoryInfo(Category.Profiler, _motionController));
            }
        }

        public string VelocityUnits
        {
            get { return _motionController.UnitsConverter.VelocityUnit; }
        }

        public bool IsIntegerVelocity
        {
            get { return _motionController.UnitsConverter.IsIntegerVelocity(); }
        }

        public double MaximumVelocity
        {
            // Read-only limit converted using the velocity unit name.
            // MotionLimitsSettings_PropertyChanged refreshes it.
            get { return _motionController.UnitsConverter.velocityNativeToUser(_motionController.ConfigHelperSync.MotionLimitsSettings.MaximumProfilerVelocity, VelocityUnits); }
        }

        public double ProfileAcceleration
        {
            get { return _motionController.UnitsConverter.GetAccelerationUserValue(_motionController.ConfigHelperSync.ProfilerSettings.ProfileAcceleration); }
            set
            {
                _motionController.ConfigHelper.ProfilerSettings.ProfileAcceleration = _motionController.UnitsConverter.GetAccelerationDriveValue(value);
                CategoryHelper.WriteParametersOfCategory(
                    Category.Profiler, 
                    _motionController, 
                    false, 
                    false, 
                    true, 
                    CategoryHelper.GetMotionFriendlyCategoryInfo(Category.Profiler, _motionController));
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

        public double MaximumAcceleration
        {
            get { return _motionController.UnitsConverter.accelerationNativeToUser(_motionController.ConfigHelperSync.MotionLimitsSettings.MaximumProfilerAcceleration, AccelerationUnits); }
        }

        public double MaximumDeceleration
        {
            get { return _motionController.UnitsConverter.accelerationNativeToUser(_motionController.ConfigHelperSync.MotionLimitsSettings.MaximumProfilerDeceleration, AccelerationUnits); }
        }

        public double ProfileDeceleration
        {
            get { return _motionController.UnitsConverter.GetAccelerationUserValue(_motionController.ConfigHelperSync.ProfilerSettings.ProfileDeceleration); }
            set
            {
                _motionController.ConfigHelper.ProfilerSettings.ProfileDeceleration = _motionController.UnitsConverter.GetAccelerationDriveValue(value);
                CategoryHelper.WriteParametersOfCategory(
                    Category.Profiler, 
                    _motionController, 
                    false, 
                    false, 
                    true, 
                    CategoryHelper.GetMotionFriendlyCategoryInfo(Category.Profiler, _motionController));
            }
        }

        //Limits settings

        public double MinimumPosition
        {
            // The position limits bound the chart through MotionMinSystemLimit and
            // MotionMaxSystemLimit, and both warnings use them. Changes come back through
            // MotionLimitsSettings_PropertyChanged, which also redraws the chart.
            get { return _motionController.UnitsConverter.GetPositionUserValue(_motionController.ConfigHelperSync.MotionLimitsSettings.MinimumPosition); }
            set
            {
                _motionController.ConfigHelper.MotionLimitsSettings.MinimumPosition = _motionController.UnitsConverter.GetPositionDriveValue(value);
                CategoryHelper.WriteParametersOfCategory(
                    Category.MotionLimits, 
                    _motionController, 
                    false, 
                    false, 
                    true, 
                    CategoryHelper.GetMotionFriendlyCategoryInfo(Category.MotionLimits, _motionController));
            }
        }

        public double MaximumPosition
        {
            get { return _motionController.UnitsConverter.GetPositionUserValue(_motionController.ConfigHelperSync.MotionLimitsSettings.MaximumPosition); }
            set
            {
                _motionController.ConfigHelper.MotionLimitsSettings.MaximumPosition = _motionController.UnitsConverter.GetPositionDriveValue(value);
                CategoryHelper.WriteParametersOfCategory(
                    Category.MotionLimits, 
                    _motionController, 
                    false, 
                    false, 
                    true, 
                    CategoryHelper.GetMotionFriendlyCategoryInfo(Category.MotionLimits, _motionController));
            }
        }

        public double MinimumPositionValue
        {
            // The full Int32 range of native positions converted to user units, used as the input
            // range for the limit fields.
            get { return _motionController.UnitsConverter.positionNativeToUser((double)Int32.MinValue, PositionUnit); }
        }

        public double MaximumPositionValue
        {
            get { return _motionController.UnitsConverter.positionNativeToUser((double)Int32.MaxValue, PositionUnit); }
        }

        public double PositionTickFrecuency
        {
            // Equals the magnitude of the lowest native position in user units.
            get { return Math.Abs(MinimumPositionValue); }
        }

        //Thresholds settings

        public double ErrorWindow
        {
            // The window values go through unit conversion, while the timeouts are passed through
            // raw. Every setter sends MotionThresholds.
            get { return _motionController.UnitsConverter.GetPositionUserValue(_motionController.ConfigHelperSync.ThresholdsSettings.ErrorWindow); }
            set
            {
                _motionController.ConfigHelper.ThresholdsSettings.ErrorWindow = _motionController.UnitsConverter.GetPositionDriveValue(value);
                CategoryHelper.WriteParametersOfCategory(
                    Category.MotionThresholds, 
                    _motionController, 
                    false, 
                    false, 
                    true, 
                    CategoryHelper.GetMotionFriendlyCategoryInfo(Category.MotionThresholds, _motionController));
            }
        }

        public UInt16 ErrorTimeout
        {
            get { return _motionController.ConfigHelperSync.ThresholdsSettings.ErrorTimeout; }
            set
            {
                _motionController.ConfigHelper.ThresholdsSettings.ErrorTimeout = value;
                CategoryHelper.WriteParametersOfCategory(
                    Category.MotionThresholds, 
                    _motionController, 
                    false, 
                    false, 
                    true, 
                    CategoryHelper.GetMotionFriendlyCategoryInfo(Category.MotionThresholds, _motionController));
            }
        }

        public double PositionWindow
        {
            get { return _motionController.UnitsConverter.GetPositionUserValue(_motionController.ConfigHelperSync.ThresholdsSettings.PositionWindow); }
            set
            {
                _motionController.ConfigHelper.ThresholdsSettings.PositionWindow = _motionController.UnitsConverter.GetPositionDriveValue(value);
                CategoryHelper.WriteParametersOfCategory
                    (Category.MotionThresholds, 
                    _motionController, 
                    false, 
                    false, 
                    true, 
                    CategoryHelper.GetMotionFriendlyCategoryInfo(Category.MotionThresholds, _motionController));
            }
        }

        public UInt16 PositionWindowTime
        {
            get { return _motionController.ConfigHelperSync.ThresholdsSettings.PositionWindowTime; }
            set
            {
                _motionController.ConfigHelper.ThresholdsSettings.PositionWindowTime = value;
                CategoryHelper.WriteParametersOfCategory(
                    Category.MotionThresholds, 
                    _motionController, 
                    false, 
                    false, 
                    true, 
                    CategoryHelper.GetMotionFriendlyCategoryInfo(Category.MotionThresholds, _motionController));
            }
        }

        public UInt32 PositionProportionalGain
        {
            // The gains are raw unsigned values with no unit conversion. Each setter sends the
            // PositionLoop category.
            get { return _motionController.ConfigHelperSync.PositionLoopSettings.ProportionalGain; }
            set
            {
                _motionController.ConfigHelper.PositionLoopSettings.ProportionalGain = value;
                CategoryHelper.WriteParametersOfCategory(
                    Category.PositionLoop, 
                    _motionController, 
                    false, 
                    false, 
                    true, 
                    CategoryHelper.GetMotionFriendlyCategoryInfo(Category.PositionLoop, _motionController));
            }
        }

        public UInt32 PositionIntegralGain
        {
            get { return _motionController.ConfigHelperSync.PositionLoopSettings.IntegralGain; }
            set
            {
                _motionController.ConfigHelper.PositionLoopSettings.IntegralGain = value;
                CategoryHelper.WriteParametersOfCategory(
                    Category.PositionLoop, 
                    _motionController, 
                    false, 
                    false, 
                    true, 
                    CategoryHelper.GetMotionFriendlyCategoryInfo(Category.PositionLoop, _motionController));
            }
        }

        public UInt32 PositionDerivativeGain
        {
            get { return _motionController.ConfigHelperSync.PositionLoopSettings.DerivativeGain; }
            set
            {
                _motionController.ConfigHelper.PositionLoopSettings.DerivativeGain = value;
                CategoryHelper.WriteParametersOfCategory(
                    Category.PositionLoop, 
                    _motionController, 
                    false, 
                    false, 
                    true, 
                    CategoryHelper.GetMotionFriendlyCategoryInfo(Category.PositionLoop, _motionController));
            }
        }

        public UInt32 PositionIntegralAWGain
        {
            get { return _motionController.ConfigHelperSync.PositionLoopSettings.IntegralAWGain; }
            set
            {
                _motionController.ConfigHelper.PositionLoopSettings.IntegralAWGain = value;
                CategoryHelper.WriteParametersOfCategory(
                    Category.PositionLoop, 
                    _motionController, 
                    false, 
                    false, 
                    true, 
                    CategoryHelper.GetMotionFriendlyCategoryInfo(Category.PositionLoop, _motionController));
            }
        }

        public UInt32 PositionVelocityFFGain
        {
            get { return _motionController.ConfigHelperSync.PositionLoopSettings.VelocityFFGain; }
            set
            {
                _motionController.ConfigHelper.PositionLoopSettings.VelocityFFGain = value;
                CategoryHelper.WriteParametersOfCategory(
                    Category.PositionLoop, 
                    _motionController, 
                    false, 
                    false, 
                    true, 
                    CategoryHelper.GetMotionFriendlyCategoryInfo(Category.PositionLoop, _motionController));
            }
        }

        public UInt32 PositionAccelerationFFGain
        {
            get { return _motionController.ConfigHelperSync.PositionLoopSettings.AccelerationFFGain; }
            set
            {
                _motionController.ConfigHelper.PositionLoopSettings.AccelerationFFGain = value;
                CategoryHelper.WriteParametersOfCategory(
                    Category.PositionLoop, 
                    _motionController, 
                    false, 
                    false, 
                    true, 
                    CategoryHelper.GetMotionFriendlyCategoryInfo(Category.PositionLoop, _motionController));
            }
        }

        public UInt32 PositionIntegralLimit
        {
            get { return _motionController.ConfigHelperSync.PositionLoopSettings.IntegralLimit; }
            set
            {
                _motionController.ConfigHelper.PositionLoopSettings.IntegralLimit = value;
                CategoryHelper.WriteParametersOfCategory(
                    Category.PositionLoop, 
                    _motionController, 
                    false, 
                    false, 
                    true, 
                    CategoryHelper.GetMotionFriendlyCategoryInfo(Category.PositionLoop, _motionController));
            }
        }

        //Chart

        public RadObservableCollection<ChartPoint> MotionChannel
        {
            // The chart's point collection. The refresh worker adds and removes points in it on
            // the UI thread rather than replacing the instance.
            get { return _motionChannel; }
            set
            {
                _motionChannel = value;
                OnPropertyChanged("MotionChannel");
            }
        }

        public string ChartHorizontalAxisTitle
        {
            // Fixed and not localised, unlike InterpolatePeriodText.
            get { return "Time (ms)"; }
        }

        public string ChartVerticalAxisTitle
        {
            get { return "Position (" + PositionUnit + ")"; }
        }
        public double MotionMaxSystemLimit
        {
            // Each chart point is clamped between this value and MotionMinSystemLimit.
            get { return MaximumPosition; }
        }

        public double MotionMinSystemLimit
        {
            get { return MinimumPosition; }
        }

        public Brush LegendBackground
        {
            get
            {
                // Builds a new brush on every read, 70 % opaque, with its colour taken from
                // configuration. The cast throws if the stored value is not a Color.
                return new SolidColorBrush()
                {
                    Opacity = 0.7,
                    Color = (Color)ConfigParametersManager.Instance.GetValue("chart_overlay_background_color")
                };
            }
        }

        /// <summary>
        /// Shows whether the oscillation would leave the limits around its centre, which is the
        /// custom start when used and the actual position otherwise. For example, position 100,
        /// amplitude 50 and maximum 120 give 150 &gt; 120, so it is visible. Polling and option
        /// changes re-evaluate it.
        /// </summary>
        public Visibility MotionLimitedWarningVisibility
        {
            get
            {
                if (UseCustomInitialPosition)
                {
                    if (CustomInitialPosition + OscillationAmplitude > MaximumPosition
                        || CustomInitialPosition - OscillationAmplitude < MinimumPosition)
                    {
                        return Visibility.Visible;
                    }
                }
                else
                {
                    if (ActualPosition + OscillationAmplitude > MaximumPosition
                        || ActualPosition - OscillationAmplitude < MinimumPosition)
                    {
                        return Visibility.Visible;
                    }
                }

                return Visibility.Collapsed;
            }
        }

        #endregion

        #region Constructors and destructors

        /// <summary>
        /// Creates the three commands and the three cancellable workers, and sets the default
        /// state. No device traffic happens until Load or a command runs, except the node type
        /// query in InitializeVariables.
        /// </summary>
        public OscillationViewModel(MotionController motionController)
        {
            this._motionController = motionController;

            EnableMotorCommand = new DelegateCommand<object>(this.OnEnableMotor);
            DisableMotorCommand = new DelegateCommand<object>(this.OnDisableMotor);
            RefreshChartCommand = new DelegateCommand<object>(this.OnRefreshChart);
            
            _bWorkerOscillation = new BackgroundWorker();
            _bWorkerOscillation.DoWork += WorkerOscillationDoWork;
            _bWorkerOscillation.WorkerSupportsCancellation = true;
            _bWorkerOscillation.RunWorkerCompleted += WorkerOscillationWorkCompleted;
            
            _bWorkerActualPosition = new BackgroundWorker();
            _bWorkerActualPosition.DoWork += WorkerActualPositionDoWork;
            _bWorkerActualPosition.WorkerSupportsCancellation = true;
            _bWorkerActualPosition.RunWorkerCompleted += WorkerActualPositionWorkCompleted;

            _bWorkerRefreshChart = new BackgroundWorker();
            _bWorkerRefreshChart.DoWork += WorkerRefreshChartDoWork;
            _bWorkerRefreshChart.WorkerSupportsCancellation = true;
            _bWorkerRefreshChart.RunWorkerCompleted += WorkerRefreshChartWorkCompleted;

            _motionChannel = new RadObservableCollection<ChartPoint>();

            _mustStartActualPositionPolling = false;
            _isDriveFollowsTarget = false;
            _isInternalLimitActive = false;
            _isFollowingErrorActive = false;
            _isTargetReached = false;
            _mustRefreshChart = false;

            InitializeVariables();
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Resets the option fields to their defaults and detects whether the node is on CAN. Any
        /// exception while querying the first channel leaves _isCANNode false. Non-CAN nodes get
        /// the extra pause during the initial move.
        /// </summary>
        private void InitializeVariables()
        {
            _isCANNode = false;
            try
            {
                if ((_motionController.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(_motionController.OnlineInfo.NodeID).NodeTypeGet() == ENodeTypeManaged.CAN) ||
                    (_motionController.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(_motionController.OnlineInfo.NodeID).NodeTypeGet() == ENodeTypeManaged.CAN))
                {
                    _isCANNode = true;
                }
            }
            catch (Exception ex) { }

            _isAdditionalPositionParametetersExpanded = false;
            _isAdditionalOscillationParametetersExpanded = false;
            _useCustomInitialPosition = false;
            _isPerformingInitialPositionMovement = false;
            _customInitialPosition = 0;

            _dActualPositionWhenOscillationStarted = 0;
        }

        private void UpdateUI()
        {
            //Oscillation
            OnPropertyChanged("IsMotorEnabled");
            // Raises every bound property so the view re-reads all values after Load,
            // LoadConfiguration or a units change.
            OnPropertyChanged("IsDisableMotorEnabled");
            OnPropertyChanged("OscillationModeValues");
            OnPropertyChanged("OscillationMode");
            OnPropertyChanged("OscillationAmplitude");
            OnPropertyChanged("OscillationFrequency");
            OnPropertyChanged("InterpolationPeriod");
            OnPropertyChanged("InterpolationPeriodIndex");
            OnPropertyChanged("PositionUnit");
            OnPropertyChanged("ActualPosition");
            OnPropertyChanged("MotionLimitedWarningVisibility");
            OnPropertyChanged("IsPositionInteger");
            OnPropertyChanged("DriveFollowsTargetBackground");
            OnPropertyChanged("InternalLimitBackground");
            OnPropertyChanged("FollowingErrorBackground");
            OnPropertyChanged("AdditionalPositionParametetersExpanded");
            OnPropertyChanged("AdditionalOscillationParametetersExpanded");
            OnPropertyChanged("MinimumumOscillationAmplitude");
            OnPropertyChanged("MaximumumOscillationAmplitude");
            OnPropertyChanged("UseCustomInitialPosition");
            OnPropertyChanged("CustomInitialPosition");
            OnPropertyChanged("InitialPositionLimitedWarningVisibility");

            UpdateIOUI();
            UpdateProfilerUI();
            UpdateLimitUI();
            UpdateThresholdUI();
            UpdatePositionLoopUI();
            UpdateChartUI();
        }

        private void UpdateIOUI()
        {
            // Refreshed on every IOSettings change, because the GEN output mapping may have
            // changed.
            OnPropertyChanged("IsInternalGeneratorDigitalOutputConfigured");
            OnPropertyChanged("InternalGeneratorGPO");
        }

        private void UpdateProfilerUI()
        {
            OnPropertyChanged("ProfileVelocity");
            OnPropertyChanged("VelocityUnits");
            OnPropertyChanged("IsIntegerVelocity");
            OnPropertyChanged("MaximumVelocity");
            OnPropertyChanged("ProfileAcceleration");
            OnPropertyChanged("AccelerationUnits");
            OnPropertyChanged("IsIntegerAcceleration");
            OnPropertyChanged("MaximumAcceleration");
            OnPropertyChanged("MaximumDeceleration");
            OnPropertyChanged("ProfileDeceleration");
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
            OnPropertyChanged("ErrorWindow");
            OnPropertyChanged("ErrorTimeout");
            OnPropertyChanged("PositionWindow");
            OnPropertyChanged("PositionWindowTime");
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
            OnPropertyChanged("VelocityCutOffFrequency");
            OnPropertyChanged("TorqueDemandLowPassFilterVisibility");
            OnPropertyChanged("VelocityFilterEnabled");
        }

        private void UpdateChartUI()
        {
            OnPropertyChanged("MotionChannel");
            OnPropertyChanged("AnalogInputChartHorizontalAxisTitle");
            OnPropertyChanged("ChartVerticalAxisTitle");
            OnPropertyChanged("MotionMaxSystemLimit");
            OnPropertyChanged("MotionMinSystemLimit");
        }

        private void SubscribeToMotionControllerPropertiesChanged()
        {
            // Each += must be matched by a -= in UnsubscribeToMotionControllerPropertiesChanged.
            // Calling Load twice without Unload registers every handler twice, so each
            // notification is raised twice.
            _motionController.UnitsConverter.PropertyChanged += UnitsConverter_PropertyChanged;

            _motionController.ConfigHelperSync.MotionLimitsSettings.PropertyChanged += MotionLimitsSettings_PropertyChanged;
            _motionController.ConfigHelperSync.ProfilerSettings.PropertyChanged += ProfilerSettings_PropertyChanged;
            _motionController.ConfigHelperSync.ThresholdsSettings.PropertyChanged += ThresholdsSettings_PropertyChanged;
            _motionController.ConfigHelperSync.MotionSettings.PropertyChanged += MotionSettings_PropertyChanged;
            _motionController.ConfigHelperSync.SourcesSettings.PropertyChanged += SourcesSettings_PropertyChanged;
            _motionController.ConfigHelperSync.PositionLoopSettings.PropertyChanged += PositionLoopSettings_PropertyChanged;
            _motionController.ConfigHelperSync.IOSettings.PropertyChanged += IOSettings_PropertyChanged;
        }

        private void UnsubscribeToMotionControllerPropertiesChanged()
        {
            // Must mirror the subscription list. A handler left out here keeps this view model
            // receiving notifications after Unload.
            _motionController.UnitsConverter.PropertyChanged -= UnitsConverter_PropertyChanged;

            _motionController.ConfigHelperSync.MotionLimitsSettings.PropertyChanged -= MotionLimitsSettings_PropertyChanged;
            _motionController.ConfigHelperSync.ProfilerSettings.PropertyChanged -= ProfilerSettings_PropertyChanged;
            _motionController.ConfigHelperSync.ThresholdsSettings.PropertyChanged -= ThresholdsSettings_PropertyChanged;
            _motionController.ConfigHelperSync.MotionSettings.PropertyChanged -= MotionSettings_PropertyChanged;
            _motionController.ConfigHelperSync.SourcesSettings.PropertyChanged -= SourcesSettings_PropertyChanged;
            _motionController.ConfigHelperSync.PositionLoopSettings.PropertyChanged -= PositionLoopSettings_PropertyChanged;
            _motionController.ConfigHelperSync.IOSettings.PropertyChanged -= IOSettings_PropertyChanged;
        }

        #region Change Units

        private void UnitsConverter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Skipped when there is no controller or its connection is lost. Otherwise a units
            // change refreshes every binding, because most values are shown in converted units.
            if (_motionController != null && !_motionController.ConnectionLost)
            {
                UpdateUI();
            }
        }

        #endregion

        #region IO

        private void IOSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the two generator output properties depend on IO settings.
            UpdateIOUI();
        }

        #endregion

        #region Limit Settings

        private void MotionLimitsSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Limit changes also move the chart clamp and the initial position warning, so both
            // limits redraw the chart.
            if (e.PropertyName == "MinimumPosition")
            {
                OnPropertyChanged("MinimumPosition");
                OnPropertyChanged("MotionMinSystemLimit");
                OnPropertyChanged("InitialPositionLimitedWarningVisibility");

                RefreshChartCommand.Execute(null);
            }
            else if (e.PropertyName == "MaximumPosition")
            {
                OnPropertyChanged("MaximumPosition");
                OnPropertyChanged("MotionMaxSystemLimit");
                OnPropertyChanged("InitialPositionLimitedWarningVisibility");

                RefreshChartCommand.Execute(null);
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

        #endregion

        #region Profiler Settings

        private void ProfilerSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Forwards only the three profile values under their own names and ignores all other
            // names.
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

        #endregion

        #region Thresholds Settings

        private void ThresholdsSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Forwards each threshold change under the same property name.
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

        #endregion

        #region Position Loop Settings

        private void SourcesSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every generator parameter shapes the preview, so each change also redraws the chart.
            if (e.PropertyName == "ISignalAmplitude")
            {
                OnPropertyChanged("OscillationAmplitude");

                RefreshChartCommand.Execute(null);
            }
            else if (e.PropertyName == "ISignalFrequency")
            {
                OnPropertyChanged("OscillationFrequency");

                RefreshChartCommand.Execute(null);
            }
            else if (e.PropertyName == "ISignalFunctionType")
            {
                OnPropertyChanged("OscillationMode");

                RefreshChartCommand.Execute(null);
            }
            else if (e.PropertyName == "ISignalFunctionTypeValues")
            {
                OnPropertyChanged("OscillationModeValues");

                RefreshChartCommand.Execute(null);
            }
        }

        private void MotionSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The two checks are separate ifs, not an else-if chain. Each name is tested
            // independently.
            if (e.PropertyName == "InterpolationPeriod")
            {
                OnPropertyChanged("InterpolationPeriod");

                RefreshChartCommand.Execute(null);
            }

            // A new index is accepted only if it is one of the choices snapshotted in Load.
            // Otherwise the previous valid index stays displayed and is resent when the motor is
            // enabled.
            if (e.PropertyName == "InterpolationPeriodIndex"
                 && InterpolationPeriodIndexes.Contains(_motionController.ConfigHelperSync.MotionSettings.InterpolationPeriodIndex))
            {
                _lastValidInterpolationPeriodIndex = _motionController.ConfigHelperSync.MotionSettings.InterpolationPeriodIndex;

                OnPropertyChanged("InterpolationPeriodIndex");

                RefreshChartCommand.Execute(null);
            }
        }

        #endregion

        #region Position Loop Settings

        private void PositionLoopSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Maps loop-setting names onto the Position-prefixed properties of this view model.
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

        #endregion

        #endregion

        #region Private Threads

        /// <summary>
        /// Runs the oscillation test off the UI thread until it is cancelled. Any confirmed write
        /// that reports an error throws, which jumps to the catch. The drive state is not changed
        /// there, and RunWorkerCompleted still resets the UI.
        /// </summary>
        private void WorkerOscillationDoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            try
            {
                MCObject controlWord;
                MCObject targetPosition;

                if (UseCustomInitialPosition)
                {
                    // For the length of the move, StatusWordNotificationReceived tracks bit 10
                    // instead of the indicator bits.
                    _isPerformingInitialPositionMovement = true;

                    //Set profile position mode
                    if (_motionController.writeMCObjectToNetworkConfirmed("0x6060", "0x00", ((sbyte)1).ToString()).ErrorFound) //PPM
                    {
                        throw new Exception();
                    }

                    //Disable forward position limit
                    if (_motionController.writeMCObjectToNetworkConfirmed("0x2430", "0x00", ((ushort)0).ToString()).ErrorFound)
                    {
                        throw new Exception();
                    }

                    //Enable
                    controlWord = _motionController.getObjectByIndex("0x6040", "0x00");
                    // Both objects are fetched once and reused for the three control word writes
                    // and the single target write.
                    targetPosition = _motionController.getObjectByIndex("0x607A", "0x00");

                    // Status bar polling is paused only around the state machine change. If
                    // setStateMachine throws, the catch block turns polling back on.
                    Statusbar.Instance.CanPoolDriveInformation = false;
                    _motionController.setStateMachine(EStateMachineStatusManaged.OperationEnabled, false);
                    Statusbar.Instance.CanPoolDriveInformation = true;

                    // Invoke blocks this worker until the UI thread has run AfterMotionStart.
                    System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
                    delegate()
                    {
                        if (AfterMotionStart != null)
                            AfterMotionStart.Invoke();
                    }
                    ));

                    //Set valid order
                    ushort wCtrlWrd = (ushort)(MCManagerConst.BIT0_MASK | MCManagerConst.BIT1_MASK | MCManagerConst.BIT2_MASK | MCManagerConst.BIT3_MASK); //Enables operation and new set point (without immediate change)
                    // Control word values are sent as "0x" followed by the upper-case hex digits
                    // of the combined BIT masks.
                    controlWord.Value = "0x" + wCtrlWrd.ToString("X");
                    _motionController.writeMCObjectToNetwork(controlWord);

                    //Target position
                    targetPosition.Value = _customInitialPosition.ToString();
                    // The target is the raw drive-unit field, not the converted
                    // CustomInitialPosition.
                    _motionController.writeMCObjectToNetwork(targetPosition);

                    // Adding the BIT4 and BIT5 masks starts the move with the new set point. The
                    // write after the pause drops them again, going back to the first value for
                    // the rest of the move.
                    wCtrlWrd = (ushort)(MCManagerConst.BIT0_MASK | MCManagerConst.BIT1_MASK | MCManagerConst.BIT2_MASK | MCManagerConst.BIT3_MASK | MCManagerConst.BIT4_MASK | MCManagerConst.BIT5_MASK); //Start operation with new set point (with immediate change)
                    controlWord.Value = "0x" + wCtrlWrd.ToString("X");
                    _motionController.writeMCObjectToNetwork(controlWord);

                    //Give the time enough to the drive to inhibit if it takes place
                    if (!_isCANNode)
                    {
                        Thread.Sleep(ENOUGH_TIME_TO_RECEIVE_THE_NEXT_STATUSWORD_CHANGE_AFTER_INHIBIT_TIME); //Enough time to receive the inhibit change
                    }

                    // Cleared only after the set point was sent and, on non-CAN nodes, after the
                    // pause. A target-reached bit reported before the move took effect then cannot
                    // end the wait below.
                    _isTargetReached = false;

                    //Set valid order
                    wCtrlWrd = (ushort)(MCManagerConst.BIT0_MASK | MCManagerConst.BIT1_MASK | MCManagerConst.BIT2_MASK | MCManagerConst.BIT3_MASK); //Enables operation and new set point (without immediate change)
                    controlWord.Value = "0x" + wCtrlWrd.ToString("X");
                    _motionController.writeMCObjectToNetwork(controlWord);

                    //Wait until target is reached
                    while (!worker.CancellationPending && !_isTargetReached)
                    {
                        // Ends on target reached or on cancellation. After cancellation the code
                        // still switches to interpolated mode, and the oscillation loop below then
                        // exits at once.
                        Thread.Sleep(PROFILE_POSITION_POLLING_ms);
                    }

                    //Set interpolate mode
                    if (_motionController.writeMCObjectToNetworkConfirmed("0x6060", "0x00", ((sbyte)8).ToString()).ErrorFound) //IPM
                    {
                        throw new Exception();
                    }
                }

                // Reached on both paths. From here on, statusword notifications update the
                // indicator flags.
                _isPerformingInitialPositionMovement = false;

                //Enable forward position limit
                if (_motionController.writeMCObjectToNetworkConfirmed("0x2430", "0x00", ((ushort)6).ToString()).ErrorFound)
                {
                    throw new Exception();
                }

                if (!UseCustomInitialPosition)
                {
                    //Enable
                    Statusbar.Instance.CanPoolDriveInformation = false;
                    // Without a custom start, the drive is enabled only here, after the limit
                    // write.
                    _motionController.setStateMachine(EStateMachineStatusManaged.OperationEnabled, false);
                    Statusbar.Instance.CanPoolDriveInformation = true;

                    System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
                    delegate()
                    {
                        if (AfterMotionStart != null)
                            AfterMotionStart.Invoke();
                    }
                    ));
                }

                //Executing oscillation command for output test
                while (!worker.CancellationPending)
                {
                    // The drive runs the generator itself. This loop only waits for CancelAsync.
                    Thread.Sleep(OSCILLATION_POLLING_ms);
                }

                // Puts the drive into ReadyToSwitchOn unless the status bar already reports
                // ReadyToSwitchOn or SwitchOn.
                if (Statusbar.Instance.DriveStatus != StateMachine.ReadyToSwitchOn && Statusbar.Instance.DriveStatus != StateMachine.SwitchOn)
                {
                    _motionController.setStateMachine(EStateMachineStatusManaged.ReadyToSwitchOn, false);
                }

                // Marks the result as cancelled, although WorkerOscillationWorkCompleted does not
                // read it.
                e.Cancel = true;
                
            }
            catch (Exception ex)
            {
                // Resumes status bar polling in case the failure happened while it was paused.
                Statusbar.Instance.CanPoolDriveInformation = true;

                // Errors are reported only while connected. BeginInvoke does not block the worker,
                // and no dialog appears when no GetOwnerWindow handler is attached.
                if (_motionController.ConnectionLost == false)
                {
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
                    delegate()
                    {
                        if (GetOwnerWindow != null)
                            MCManagerClass.ShowError(ex.Message, GetOwnerWindow.Invoke());
                    }
                    ));
                }
            }
        }

        /// <summary>
        /// Runs after a normal stop and after a failure alike. It resets the enable state, the
        /// indicator flags and their brushes, then raises AfterMotionStop on the UI thread.
        /// </summary>
        private void WorkerOscillationWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
            delegate()
            {
                // With IsMotorEnabled false, DriveFollowsTargetBackground turns grey and the
                // polling worker may redraw the chart from the live position again.
                IsMotorEnabled = false;
                IsDisableMotorEnabled = true;

                _isDriveFollowsTarget = false;
                _isInternalLimitActive = false;
                _isFollowingErrorActive = false;
                OnPropertyChanged("DriveFollowsTargetBackground");
                OnPropertyChanged("InternalLimitBackground");
                OnPropertyChanged("FollowingErrorBackground");

                if (AfterMotionStop != null)
                    AfterMotionStop.Invoke();
            }
            ));
        }

        /// <summary>
        /// Polls the actual position until cancelled. One read is made at once, then one roughly
        /// every 200 ms, and reads that throw are skipped. If the position object is not found, the
        /// worker ends immediately.
        /// </summary>
        private void WorkerActualPositionDoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            MCObject positionObject = _motionController.getObjectByIndex("0x6064", "0x0");

            if (positionObject != null)
            {
                try
                {
                    positionObject = _motionController.readMCObjectFromNetwork(positionObject);
                    _dActualPosition = DataConverter.getNumericValue32(positionObject.Value);
                    OnPropertyChanged("ActualPosition");
                }
                catch (Exception ex) { }

                // The timer measures time since the last query. start is reset after every query
                // attempt, whether it failed or not.
                MCManager.Models.Timer t = new MCManager.Models.Timer();
                uint responseTimeout = 200; //ms
                t.getTick();
                long start = t.getTick();

                // After every third successful read, about every 600 ms, the chart and the warning
                // are refreshed while the motor is off, because the preview centre then follows
                // the live position.
                int timesWithTheSameLimitFeedback = 3;
                int counter = 0;

                while (true)
                {
                    if (!worker.CancellationPending)
                    {
                        long now = t.getTick();
                        double ellapsed = t.getEllapsedMilliseconds(start, now);
                        if (ellapsed > responseTimeout)
                        {
                            //We need to query, NMTs are paused
                            try
                            {
                                positionObject = _motionController.readMCObjectFromNetwork(positionObject);
                                _dActualPosition = DataConverter.getNumericValue32(positionObject.Value);
                                
                                OnPropertyChanged("ActualPosition");

                                counter++;
                            }
                            catch (Exception ex) { }
                            start = t.getTick();
                        }
                        else
                        {
                            // Sleeps for the rest of the 200 ms window. For example, 50 ms elapsed
                            // gives a 150 ms sleep, and a negative remainder is clamped to 0.
                            Thread.Sleep(Math.Max((int)responseTimeout - (int)ellapsed, 0));
                        }

                        if (counter == timesWithTheSameLimitFeedback)
                        {
                            counter = 0;

                            //Specific generator implementation
                            if (!_isMotorEnabled)
                            {
                                // While the motor runs, the chart is centred on the start
                                // snapshot, so no redraw is needed then.
                                RefreshChartCommand.Execute(null);

                                OnPropertyChanged("MotionLimitedWarningVisibility");
                            }
                        }
                    }
                    else
                    {
                        // Returns with Cancel set. The completion handler restarts polling if Load
                        // was called during shutdown.
                        e.Cancel = true;
                        return;
                    }
                }
            }
        }

        private void WorkerActualPositionWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            //Manage to start again procedure in case it is pending
            if (_mustStartActualPositionPolling)
            {
                // Cleared before restarting, so a Load during the new run can request one more
                // restart.
                _mustStartActualPositionPolling = false;
                _bWorkerActualPosition.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Builds preview points for one oscillation period and adds them to the chart on the UI
        /// thread, then removes the points that were there before. The chart is therefore never
        /// empty between the two steps.
        /// </summary>
        private void WorkerRefreshChartDoWork(object sender, DoWorkEventArgs e)
        {
            // The copy is taken before anything is added, so only the earlier points are removed
            // at the end.
            List<ChartPoint> oldMotionChannelPoints = new List<ChartPoint>(_motionChannel);

            try
            {
                //Motion chart
                RadObservableCollection<ChartPoint> motionPoints = new RadObservableCollection<ChartPoint>();
                SolidColorBrush channelsColorBrush = new SolidColorBrush((System.Windows.Media.Color)ConfigParametersManager.Instance.GetValue("quick_test_color"));

                // This is the x step in ms per sample: the period value times ten to the index, in
                // seconds. For example, 2 at index -3 with a 100 ms period gives 51 points at 0, 2, …, 100.
                double samplingRate = InterpolationPeriod * Math.Pow(10, (double)InterpolationPeriodIndex) * 1000; //in x values unit
                // The period in ms comes from the frequency in Hz, so 4 Hz gives 250 ms. Points
                // run from 0 up to and including this period, one every samplingRate ms.
                double oscillationPeriod = 1000.0 / OscillationFrequency; //in x values unit

                double initPoint = 0;

                // Centre of the wave: the custom start if used, else the position captured at
                // start while running, else the live position.
                double middleValue = 0;
                if (UseCustomInitialPosition)
                {
                    middleValue = CustomInitialPosition;
                }
                else
                {
                    if (IsMotorEnabled)
                    {
                        middleValue = _dActualPositionWhenOscillationStarted;
                    }
                    else
                    {
                        middleValue = ActualPosition;
                    }
                }

                double amplitudeValue = OscillationAmplitude;
                double frequencyValue = OscillationFrequency;
                bool isSineMode = OscillationMode == InternalGeneratorFunctionType.FG_SINE;

                while (initPoint <= oscillationPeriod)
                {
                    // Each sample is the centre plus the amplitude times sin(2π f t / 1000) in
                    // sine mode, or plus the amplitude for the first half-period and minus it for
                    // the second, then clamped to the limits. For example, centre 1000, amplitude
                    // 500, 5 Hz and t = 50 ms give 1500, which a maximum of 1200 clamps to 1200.
                    motionPoints.Add(new ChartPoint(initPoint, Math.Max(MotionMinSystemLimit, Math.Min(MotionMaxSystemLimit, middleValue + amplitudeValue * (isSineMode ? Math.Sin(2 * System.Math.PI * frequencyValue * initPoint / 1000) : (initPoint < oscillationPeriod / 2.0 ? 1 : -1))))));

                    initPoint += samplingRate;
                }

                System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
                delegate()
                {
                    // Invoke blocks the worker until the UI thread has added the points.
                    _motionChannel.AddRange(motionPoints);
                }
                ));
            }
            catch (Exception ex)
            {
                // Errors are shown without an owner window, unlike the oscillation worker's
                // errors.
                System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
                delegate()
                {
                    MCManagerClass.ShowError(ex.Message);
                }));
            }

            // Runs after success or failure. If building the points failed, this still removes the
            // old points and leaves the chart empty.
            RemoveMotionChannelPoints(oldMotionChannelPoints);
        }

        /// <summary>
        /// Starts one more redraw if a request arrived while this one was running.
        /// </summary>
        private void WorkerRefreshChartWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (_mustRefreshChart)
            {
                RefreshChartCommand.Execute(null);
            }
        }

        /// <summary>
        /// Removes the given points on the UI thread and raises MotionChannel so the chart re-reads
        /// the collection.
        /// </summary>
        private void RemoveMotionChannelPoints(IEnumerable<ChartPoint> pointsToRemove)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
                delegate()
                {
                    _motionChannel.RemoveRange(pointsToRemove);

                    OnPropertyChanged("MotionChannel");
                }
                ));
        }

        #endregion

        #region Private Variables
        /// <summary>
        /// Shared by all properties and workers and set once in the constructor.
        /// </summary>
        private MotionController _motionController;

        //General information
        private bool _isMotorEnabled;
        /// <summary>
        /// Mirrors the enabled state of the Disable button.
        /// </summary>
        private bool _isDisableMotorEnabled;
        /// <summary>
        /// OnEnableMotor starts this worker only when it is idle.
        /// </summary>
        private BackgroundWorker _bWorkerOscillation;

        //Actual position related
        private BackgroundWorker _bWorkerActualPosition;
        /// <summary>
        /// Native units, written by the polling worker thread.
        /// </summary>
        private double _dActualPosition;
        /// <summary>
        /// User units, captured when IsMotorEnabled becomes true.
        /// </summary>
        private double _dActualPositionWhenOscillationStarted;
        /// <summary>
        /// When true, the pause after the immediate set point is skipped.
        /// </summary>
        private bool _isCANNode;
        /// <summary>
        /// Set from statusword bit 10 by StatusWordNotificationReceived and read by the wait loop
        /// of the oscillation worker.
        /// </summary>
        private bool _isTargetReached;
        /// <summary>
        /// Restart request for the polling worker when Load finds it still busy.
        /// </summary>
        private bool _mustStartActualPositionPolling;

        //Statusword
        private bool _isDriveFollowsTarget;
        /// <summary>
        /// Together with _isDriveFollowsTarget, written by StatusWordNotificationReceived and
        /// cleared when the oscillation worker completes.
        /// </summary>
        private bool _isInternalLimitActive;
        private bool _isFollowingErrorActive;
        
        //Expanded groupbox stuff
        private bool _isAdditionalPositionParametetersExpanded;
        /// <summary>
        /// Panel states persisted by SaveConfiguration and LoadConfiguration.
        /// </summary>
        private bool _isAdditionalOscillationParametetersExpanded;

        //Interpolation
        private decimal _lastValidInterpolationPeriodIndex;
        /// <summary>
        /// Choices snapshotted in Load and not updated afterwards.
        /// </summary>
        private ObservableCollection<decimal> _lastValidInterpolationPeriodIndexes;

        //Custom initial position
        private bool _useCustomInitialPosition;
        /// <summary>
        /// Drive units, converted by CustomInitialPosition for display.
        /// </summary>
        private double _customInitialPosition;
        /// <summary>
        /// Switches statusword handling between the target-reached bit and the indicator bits.
        /// </summary>
        private bool _isPerformingInitialPositionMovement;

        //Chart related
        private bool _mustRefreshChart;
        /// <summary>
        /// Redraws on this worker are coalesced through _mustRefreshChart.
        /// </summary>
        private BackgroundWorker _bWorkerRefreshChart;
        /// <summary>
        /// The same instance for the object's lifetime; only its contents change.
        /// </summary>
        private RadObservableCollection<ChartPoint> _motionChannel;

        #endregion
    }
}
