/*
 * Backs a WPF homing panel for one MotionController. Its properties convert homing, motion-limit
 * and threshold settings between user and drive units, write each edited category back to the
 * drive, and work out which inputs, warnings, images and help text apply to the selected homing
 * method. Load subscribes to the controller's settings and warnings, refreshes every binding and
 * starts a worker that reads the actual position about every 200 ms; Unload removes those handlers
 * and cancels that worker. OnEnableMotor puts the drive in homing mode and runs a second worker.
 * That worker enables the axis, clears and then sets controlword bit 0x0010, and waits until
 * DisableMotorCommand or StopMotion cancels it. During a run, StatusWordNotificationReceived turns
 * three statusword bits into coloured status backgrounds, and the completion handler clears them
 * and raises AfterMotionStop.
 */
using MCManager.Models;
using MCManager.Models.Enums;
using MCManager.ResourceNames;
using Microsoft.Practices.Prism.Commands;
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Input;
using Telerik.Windows.Controls;
using System.Windows.Media;
using System.IO;
using CommonServiceLocator;
using System.IO.MemoryMappedFiles;
using MCManager;
using MCManager.ViewModels.ViewHelpers;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.Threading;
using System.Collections.Specialized;
using Telerik.Windows.Controls.Docking;
using System.Management;
using System.Windows.Controls;
using System.Security.Permissions;
using Telerik.Windows.Controls.Navigation;

namespace MCTools.ViewModels
{
    /// <summary>
    /// Implements IMotionViewModel, so callers drive it through Load, Unload, StopMotion, the
    /// configuration stream methods and the statusword callback, and can listen to its motion
    /// events. All drive access goes through the single MotionController passed to the constructor.
    /// </summary>
    public class HomingViewModel : ViewModelBase, IMotionViewModel
    {
        #region CONSTANTS

        /// <summary>
        /// Sleep in the homing worker's wait loop between cancellation checks. A cancel request is
        /// therefore noticed within about this many milliseconds.
        /// </summary>
        private const int HOMING_POLLING_ms = 150;
        /// <summary>
        /// Milliseconds the homing worker waits between writing the controlword with bit 0x0010
        /// cleared and writing it with the bit set. The wait is used only when _isCANNode is false;
        /// for CAN nodes the two writes follow each other directly.
        /// </summary>
        private const int ENOUGH_TIME_TO_RECEIVE_THE_NEXT_STATUSWORD_CHANGE_AFTER_INHIBIT_TIME = 150;

        /// <summary>
        /// Each mask isolates one statusword bit: 0x800 is bit 11 (2048), 0x1000 is bit 12 (4096)
        /// and 0x2000 is bit 13 (8192). StatusWordNotificationReceived tests them against the
        /// 64-bit notification value.
        /// </summary>
        private const long BIT_11_MASK = 0x0000000000000800; //InternalLimitActive
        private const long BIT_12_MASK = 0x0000000000001000; //HomingAttained
        private const long BIT_13_MASK = 0x0000000000002000; //HomingError

        #endregion

        #region VARIABLES

        // instances
        private MotionController _motionController;

        // motion
        private bool _isMotorEnabled;
        /// <summary>
        /// _isMotorEnabled, just above, is true only from OnEnableMotor until the homing worker
        /// completes, and it gates statusword parsing. This field backs IsDisableMotorEnabled:
        /// OnEnableMotor and the homing completion set it to true, and OnDisableMotor sets it to
        /// false.
        /// </summary>
        private bool _isDisableMotorEnabled;

        // BackgroundWorkers
        private BackgroundWorker _bWorkerHoming;
        /// <summary>
        /// _bWorkerHoming runs one homing sequence per OnEnableMotor. This worker polls the actual
        /// position. Load starts it, or its own completion handler restarts it when Load arrived
        /// while it was still busy. Unload cancels it.
        /// </summary>
        private BackgroundWorker _bWorkerActualPosition;

        /// <summary>
        /// Last position read from the drive, kept in native drive units. ActualPosition converts
        /// it to user units on every read.
        /// </summary>
        private double _dActualPosition;

        // flags
        private bool _isCANNode;
        /// <summary>
        /// Set by Load when the position worker is still busy. WorkerActualPositionWorkCompleted
        /// then clears it and restarts polling once the old run has ended.
        /// </summary>
        private bool _mustStartActualPositionPolling;

        // flags for bits
        private bool _homingFinishedSuccessfully;
        /// <summary>
        /// These three flags mirror statusword bits 12, 11 and 13. StatusWordNotificationReceived
        /// sets them, and the homing completion handler resets all of them to false.
        /// </summary>
        private bool _isInternalLimitActive;
        private bool _homingError;
        /// <summary>
        /// Expander state of the additional parameters section. It is the only value that
        /// SaveConfiguration and LoadConfiguration persist.
        /// </summary>
        private bool _isAdditionalHomingParametetersExpanded;

        #endregion

        #region CONSTRUCTORS

        /// <summary>
        /// Only wires commands and workers; neither worker starts here. Position polling begins in
        /// Load and homing begins in OnEnableMotor. InitializeVariables runs right after the
        /// controller is stored because it queries the controller's online device to decide
        /// _isCANNode.
        /// </summary>
        public HomingViewModel(MotionController motionController)
        {
            _motionController = motionController;

            // initializes flags
            InitializeVariables();

            EnableMotorCommand = new DelegateCommand<object>(OnEnableMotor);
            DisableMotorCommand = new DelegateCommand<object>(OnDisableMotor);

            // backgroundWorkers
            _bWorkerHoming = new BackgroundWorker();
            this._bWorkerHoming.DoWork += new DoWorkEventHandler(this.WorkerProfilePositionDoWork);
            // Both workers allow cancellation because OnDisableMotor and Unload stop them only
            // through CancelAsync. CancelAsync throws when cancellation is not supported.
            this._bWorkerHoming.WorkerSupportsCancellation = true;
            // The completion handler resets the motion flags in the same way whether the run ended
            // by cancellation or by an exception caught inside DoWork.
            this._bWorkerHoming.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.WorkerProfilePositionWorkCompleted);

            _bWorkerActualPosition = new BackgroundWorker();
            this._bWorkerActualPosition.DoWork += new DoWorkEventHandler(this.WorkerActualPositionDoWork);
            this._bWorkerActualPosition.WorkerSupportsCancellation = true;
            // This completion handler is what restarts polling when Load came in while a
            // cancellation from Unload was still pending.
            this._bWorkerActualPosition.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.WorkerActualPositionWorkCompleted);

            // flags
            _mustStartActualPositionPolling = false;

            // flags for bits
            _homingFinishedSuccessfully = false;
            _isInternalLimitActive = false;
            _homingError = false;
        }

        #endregion

        #region PROPERTIES

        /// <summary>
        /// True while a homing run is active. StatusWordNotificationReceived ignores notifications
        /// while this is false, so the status backgrounds only change during a run.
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

        /// <summary>
        /// Returns false when the warnings list holds any of the four configuration warnings: home,
        /// positive or negative switch not mapped to a GPI, or no index-pulse encoder. The selected
        /// homing method does not affect the result. With none of them present, including an empty
        /// list, it returns true.
        /// </summary>
        public bool IsValidHomingMode
        {
            get
            {
                if (_motionController.ConfigHelper.Warnings.Where(message => message.MessageContent == MessageContent.HomeSwitchNotConfiguredToAnyGPI
                || message.MessageContent == MessageContent.PositiveSwitchNotConfiguredToAnyGPI
                || message.MessageContent == MessageContent.NegativeSwitchNotConfiguredToAnyGPI
                || message.MessageContent == MessageContent.NoDigitalEncoderWithIndexPulseConfigured).Count() > 0)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// True after enabling and again after each run completes; false as soon as a disable has
        /// been requested.
        /// </summary>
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
        /// The unit strings come directly from the controller's UnitsConverter. UpdateUI raises
        /// them again when the converter reports any change.
        /// </summary>
        public string PositionUnit
        {
            get
            {
                return _motionController.UnitsConverter.PositionUnit;
            }
        }

        public string VelocityUnits
        {
            get
            {
                return _motionController.UnitsConverter.VelocityUnit;
            }
        }

        public string AccelerationUnits
        {
            get
            {
                return _motionController.UnitsConverter.AccelerationUnit;
            }
        }

        /// <summary>
        /// Each read converts the native _dActualPosition with the current PositionUnit. A unit
        /// change therefore needs only a notification, not a new read from the drive.
        /// </summary>
        public double ActualPosition
        {
            get
            {
                return _motionController.UnitsConverter.positionNativeToUser(_dActualPosition, PositionUnit);
            }
            set
            {
                // The setter stores the value in native units. The polling worker writes
                // _dActualPosition directly and does not use this conversion.
                _dActualPosition = _motionController.UnitsConverter.positionUserToNative(value, PositionUnit);
                OnPropertyChanged("ActualPosition");
            }
        }

        /// <summary>
        /// The integer flags pass straight through from UnitsConverter. Bindings re-read them only
        /// when UpdateUI raises their names.
        /// </summary>
        public bool IsPositionInteger
        {
            get
            {
                return _motionController.UnitsConverter.IsIntegerPosition();
            }
        }

        public bool IsIntegerVelocity
        {
            get
            {
                return _motionController.UnitsConverter.IsIntegerVelocity();
            }
        }

        public bool IsIntegerAcceleration
        {
            get
            {
                return _motionController.UnitsConverter.IsIntegerAcceleration();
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
        /// Red while statusword bit 13 was last seen set during a run; the default brush otherwise.
        /// </summary>
        public Brush HomingErrorBackground
        {
            get
            {
                if (!_homingError)
                {
                    return LayoutValues.StatusBarBackgroundDefaultBrush;
                }
                else
                {
                    return LayoutValues.StatusBarBackgroundRedBrush;
                }
            }
        }

        /// <summary>
        /// Green while statusword bit 11 was last seen set during a run; the default brush
        /// otherwise.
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
        /// Green once statusword bit 12 is reported. It returns to the default brush when the
        /// homing worker completes.
        /// </summary>
        public Brush HomingAttainedBackground
        {
            get
            {
                if (!_homingFinishedSuccessfully)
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
        /// Restored by LoadConfiguration and written by SaveConfiguration.
        /// </summary>
        public bool AdditionalHomingParametetersExpanded
        {
            get
            {
                return _isAdditionalHomingParametetersExpanded;
            }
            set
            {
                _isAdditionalHomingParametetersExpanded = value;
                OnPropertyChanged("AdditionalHomingParametetersExpanded");
            }
        }

        /// <summary>
        /// Reads from ConfigHelperSync but writes to ConfigHelper, then sends the whole Homing
        /// category to the drive. The setter raises no notification itself. The new value and every
        /// method-dependent property refresh when ConfigHelperSync.HomingSettings reports
        /// HomingMethod to HomingSettings_PropertyChanged.
        /// </summary>
        public HomingMethods HomingMethod
        {
            get
            {
                return _motionController.ConfigHelperSync.HomingSettings.HomingMethod;
            }
            set
            {
                _motionController.ConfigHelper.HomingSettings.HomingMethod = value;
                CategoryHelper.WriteParametersOfCategory(Category.Homing, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.Homing, _motionController));
            }
        }

        /// <summary>
        /// Picks help text with a switch on the method, and several home-switch methods share one
        /// text. Any method without a case, such as the following-error methods, gives an empty
        /// string.
        /// </summary>
        public string HomingMethodDescription
        {
            get
            {
                string helpText = string.Empty;
                switch ((HomingMethods)HomingMethod)
                {
                    case HomingMethods.CurrentThresholdPositiveSpeed:
                        helpText = "This method starts the movement in a positive direction (to the right n the figure) until a mechanical limit is detected. The system considers that a mechanical limit has been reached when the Torque actual value exceed the Torque limit of the Homing extra parameters register.\n" +
                                                                "The whole homing process should be done within the time specified by the Homing timeout register, otherwise the Homing process is aborted, the statusword error bit is raised and an emergency message is sent.";
                        break;
                    case HomingMethods.CurrentThresholdNegativeSpeed:
                        helpText = "This method starts the movement in a negative direction (to the left in the figure) until a mechanical limit is detected. The system considers that a mechanical limit has been reached when the Torque actual value exceed the Torque limit of the Homing extra parameters register.\n" +
                                                                "The whole homing process should be done within the time specified by the Homing timeout register, otherwise the Homing processis aborted, the statusword error bit is raised and an emergency message is sent.";
                        break;
                    case HomingMethods.CurrentThresholdPositiveSpeedIndexPulse:
                        helpText = "This method starts the movement in a positive direction (to the right in the figure) until a mechanical limit is detected. The home position is the first index pulse to the left of this position. The system considers that a mechanical limit has been reached when the Torque actual value exceed the Torque limit of the Homing extra parameters register.\n" +
                                                                "The whole homing process should be done within the time specified by the Homing timeout register, otherwise the Homing process is aborted, the statusword error bit is raised and an emergency message is sent.";
                        break;
                    case HomingMethods.CurrentThresholdNegativeSpeedIndexPulse:
                        helpText = "This method starts the movement in a negative direction (to the left in the figure) until a mechanical limit is detected. The home position is the first index pulse to the right of this position. The system considers that a mechanical limit has been reached when the Torque actual value exceed the Torque limit of the Homing extra parameters register.\n" +
                                                                "The whole homing process should be done within the time specified by the Homing timeout register, otherwise the Homing process is aborted, the statusword error bit is raised and an emergency message is sent.";
                        break;
                    case HomingMethods.NegativeLimitSwitch:
                        helpText = "This method starts the movement in a negative direction (to the left in the figure). The home position is the first index pulse to the right of the position where the negative limit switch is inactive.";
                        break;
                    case HomingMethods.PositiveLimitSwitch:
                        helpText = "This method starts the movement in a positive direction (to the right in the figure). The home position is the first index pulse to the left of the position where the positive limit switch is inactive.";
                        break;
                    case HomingMethods.HomeSwitchNegativeSpeedPositiveSwitch:
                    case HomingMethods.HomeSwitchPositiveSpeedPositiveSwitch:
                    case HomingMethods.HomeSwitchNegativeSpeedNegativeSwitch:
                    case HomingMethods.HomeSwitchPositiveSpeedNegativeSwitch:
                        helpText = "By using these methods, the initial movement direction depends on the state of the home switch. The home position is the first index pulse to the left or right of the position where the home switch changes status.";
                        break;
                    case HomingMethods.NegativeLimitSwitchOnly:
                        helpText = "This method is similar to method 1, except that the home position does not depend on the index pulse, rather simply on the switch transitions.";
                        break;
                    case HomingMethods.PositiveLimitSwitchOnly:
                        helpText = "This method is similar to method 2, except that the home position does not depend on the index pulse, rather simply on the switch transitions.";
                        break;
                    case HomingMethods.HomeSwitchNegativeSpeedPositiveSwitchOnly:
                    case HomingMethods.HomeSwitchPositiveSpeedPositiveSwitchOnly:
                        helpText = "These methods are similar to methods 3 and 4, except that the home position does not depend on the index pulse, rather simply on the switch transitions.";
                        break;
                    case HomingMethods.HomeSwitchNegativeSpeedNegativeSwitchOnly:
                    case HomingMethods.HomeSwitchPositiveSpeedNegativeSwitchOnly:
                        helpText = "These methods are similar to methods 5 and 6, except that the home position does not depend on the index pulse, rather simply on the switch transitions.";
                        break;
                    case HomingMethods.IndexPulseNegative:
                    case HomingMethods.IndexPulsePositive:
                        helpText = "By using methods 33 and 34, the homing direction is negative or positive respectively. The home position will be the first index pulse found in the selected direction.\n" +
                                                    "The homing process should be done within the time specified by the Homing timeout register, otherwise the Homing process is aborted, the statusword error bit is raised and an emergency message is sent.";
                        break;
                    case HomingMethods.HomePosition:
                        helpText = "In method 35, the current position will be used as home position.";
                        break;
                }
                return helpText;
            }
        }

        /// <summary>
        /// Converts the user value to drive position units before storing it. Writing and
        /// refreshing follow the same path as HomingMethod: store in ConfigHelper, write the Homing
        /// category, and re-read from ConfigHelperSync when it reports the change.
        /// </summary>
        public double HomingOffset
        {
            get
            {
                return _motionController.UnitsConverter.GetPositionUserValue(_motionController.ConfigHelperSync.HomingSettings.HomingOffset);
            }
            set
            {
                _motionController.ConfigHelper.HomingSettings.HomingOffset = _motionController.UnitsConverter.GetPositionDriveValue(value);
                CategoryHelper.WriteParametersOfCategory(Category.Homing, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.Homing, _motionController));
            }
        }

        /// <summary>
        /// Stored in drive acceleration units; the getter converts the synced value back to user
        /// units.
        /// </summary>
        public double HomingAcceleration
        {
            get
            {
                return _motionController.UnitsConverter.GetAccelerationUserValue(_motionController.ConfigHelperSync.HomingSettings.HomingAcceleration);
            }
            set
            {
                _motionController.ConfigHelper.HomingSettings.HomingAcceleration = _motionController.UnitsConverter.GetAccelerationDriveValue(value);
                CategoryHelper.WriteParametersOfCategory(Category.Homing, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.Homing, _motionController));
            }
        }

        /// <summary>
        /// Collapsed only for HomePosition; every other method shows the acceleration input.
        /// </summary>
        public Visibility HomingAccelerationVisibility
        {
            get
            {
                if ((HomingMethods)HomingMethod == HomingMethods.HomePosition)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Passed through without unit conversion, unlike the position, speed, acceleration and
        /// torque values.
        /// </summary>
        public uint HomingTimeout
        {
            get
            {
                return _motionController.ConfigHelperSync.HomingSettings.HomingTimeout;
            }
            set
            {
                _motionController.ConfigHelper.HomingSettings.HomingTimeout = value;
                CategoryHelper.WriteParametersOfCategory(Category.Homing, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.Homing, _motionController));
            }
        }

        public Visibility HomingTimeoutVisibility
        {
            get
            {
                if ((HomingMethods)HomingMethod == HomingMethods.HomePosition)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Stored in drive velocity units, and written and refreshed like the other homing values.
        /// </summary>
        public double SpeedSwitchSearch
        {
            get
            {
                return _motionController.UnitsConverter.GetVelocityUserValue(_motionController.ConfigHelperSync.HomingSettings.SpeedSwitchSearch);
            }
            set
            {
                _motionController.ConfigHelper.HomingSettings.SpeedSwitchSearch = _motionController.UnitsConverter.GetVelocityDriveValue(value);
                CategoryHelper.WriteParametersOfCategory(Category.Homing, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.Homing, _motionController));
            }
        }

        /// <summary>
        /// Collapsed for HomePosition and for both IndexPulse methods; visible for every other
        /// method.
        /// </summary>
        public Visibility SpeedSwitchSearchVisibility
        {
            get
            {
                if ((HomingMethods)HomingMethod == HomingMethods.HomePosition || (HomingMethods)HomingMethod == HomingMethods.IndexPulsePositive || (HomingMethods)HomingMethod == HomingMethods.IndexPulseNegative)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public double SpeedIndexSearch
        {
            get
            {
                return _motionController.UnitsConverter.GetVelocityUserValue(_motionController.ConfigHelperSync.HomingSettings.SpeedIndexSearch);
            }
            set
            {
                _motionController.ConfigHelper.HomingSettings.SpeedIndexSearch = _motionController.UnitsConverter.GetVelocityDriveValue(value);
                CategoryHelper.WriteParametersOfCategory(Category.Homing, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.Homing, _motionController));
            }
        }

        /// <summary>
        /// Collapsed for HomePosition and for the current-threshold and following-error methods
        /// without an IndexPulse suffix. Their IndexPulse variants keep this input visible.
        /// </summary>
        public Visibility SpeedIndexSearchVisibility
        {
            get
            {
                if ((HomingMethods)HomingMethod == HomingMethods.HomePosition
                   || (HomingMethods)HomingMethod == HomingMethods.CurrentThresholdNegativeSpeed
                   || (HomingMethods)HomingMethod == HomingMethods.CurrentThresholdPositiveSpeed
                   || (HomingMethods)HomingMethod == HomingMethods.FollowingErrorNegativeSpeed
                   || (HomingMethods)HomingMethod == HomingMethods.FollowingErrorPositiveSpeed)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Chooses the label by motor type: a linear motor shows "Force threshold" and any other
        /// motor shows "Torque threshold".
        /// </summary>
        public string TorqueThresholdText
        {
            get
            {
                bool isLinearMotor = SettingsMotor.IsLinear(_motionController.ConfigHelperSync.MotorSettings.MotorType);
                if (isLinearMotor)
                {
                    return "Force threshold";
                }
                else
                {
                    return "Torque threshold";
                }
            }
        }

        /// <summary>
        /// Stored in drive torque units. MotionLimitsSettings_PropertyChanged lowers it through
        /// this setter when the torque limit for the homing direction drops below it.
        /// </summary>
        public double TorqueLimit
        {
            get
            {
                return _motionController.UnitsConverter.GetTorqueUserValue(_motionController.ConfigHelperSync.HomingSettings.TorqueLimit);
            }
            set
            {
                _motionController.ConfigHelper.HomingSettings.TorqueLimit= _motionController.UnitsConverter.GetTorqueDriveValue(value);
                CategoryHelper.WriteParametersOfCategory(Category.Homing, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.Homing, _motionController));
            }
        }

        /// <summary>
        /// Visible only for the four current-threshold methods, with or without index pulse.
        /// </summary>
        public Visibility TorqueLimitVisibility
        {
            get
            {
                if ((HomingMethods)HomingMethod == HomingMethods.CurrentThresholdNegativeSpeed
                   || (HomingMethods)HomingMethod == HomingMethods.CurrentThresholdPositiveSpeed
                   || (HomingMethods)HomingMethod == HomingMethods.CurrentThresholdPositiveSpeedIndexPulse
                   || (HomingMethods)HomingMethod == HomingMethods.CurrentThresholdNegativeSpeedIndexPulse)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Visible only for the four following-error methods, with or without index pulse.
        /// </summary>
        public Visibility FollowingErrorVisibility
        {
            get
            {
                if ((HomingMethods)HomingMethod == HomingMethods.FollowingErrorNegativeSpeed
                    || (HomingMethods)HomingMethod == HomingMethods.FollowingErrorNegativeSpeedIndexPulse
                    || (HomingMethods)HomingMethod == HomingMethods.FollowingErrorPositiveSpeed
                    || (HomingMethods)HomingMethod == HomingMethods.FollowingErrorPositiveSpeedIndexPulse)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Visible for the two positive limit switch methods, with and without index pulse.
        /// </summary>
        public Visibility PositiveSwitchVisibility
        {
            get
            {
                if ((HomingMethods)HomingMethod == HomingMethods.PositiveLimitSwitch
                    || (HomingMethods)HomingMethod == HomingMethods.PositiveLimitSwitchOnly)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Visible for the two negative limit switch methods, with and without index pulse.
        /// </summary>
        public Visibility NegativeSwitchVisibility
        {
            get
            {
                if ((HomingMethods)HomingMethod == HomingMethods.NegativeLimitSwitch
                    || (HomingMethods)HomingMethod == HomingMethods.NegativeLimitSwitchOnly)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Visible for all eight home-switch methods, with and without the Only suffix.
        /// </summary>
        public Visibility HomeSwitchVisibility
        {
            get
            {
                if ((HomingMethods)HomingMethod == HomingMethods.HomeSwitchNegativeSpeedPositiveSwitch
              || (HomingMethods)HomingMethod == HomingMethods.HomeSwitchNegativeSpeedNegativeSwitch
              || (HomingMethods)HomingMethod == HomingMethods.HomeSwitchPositiveSpeedPositiveSwitch
              || (HomingMethods)HomingMethod == HomingMethods.HomeSwitchPositiveSpeedNegativeSwitch
              || (HomingMethods)HomingMethod == HomingMethods.HomeSwitchNegativeSpeedPositiveSwitchOnly
              || (HomingMethods)HomingMethod == HomingMethods.HomeSwitchNegativeSpeedNegativeSwitchOnly
              || (HomingMethods)HomingMethod == HomingMethods.HomeSwitchPositiveSpeedPositiveSwitchOnly
              || (HomingMethods)HomingMethod == HomingMethods.HomeSwitchPositiveSpeedNegativeSwitchOnly)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Visible when any of the three switch rows is visible. For example,
        /// PositiveLimitSwitchOnly makes PositiveSwitchVisibility visible, and so this one too.
        /// </summary>
        public Visibility IOVisibility
        {
            get
            {
                if (this.PositiveSwitchVisibility == Visibility.Visible
                    || this.NegativeSwitchVisibility == Visibility.Visible
                    || this.HomeSwitchVisibility == Visibility.Visible)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Shows the additional parameters section when at least one of its parts is visible: the
        /// switch rows, the index-pulse warning, the torque threshold or the following-error
        /// inputs. For HomePosition, the switch, torque and following-error parts are all
        /// collapsed.
        /// </summary>
        public Visibility AdditionalParametersVisibility
        {
            get
            {
                if (this.IOVisibility == Visibility.Visible
                    || this.IsHomingIndexPulseWarningVisibility == Visibility.Visible
                    || this.TorqueLimitVisibility == Visibility.Visible
                    || this.FollowingErrorVisibility == Visibility.Visible)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Gets the image name for the method from SettingsHoming and passes it as the value
        /// argument of ImageConverter.Convert, with the other three arguments null. The result is
        /// cast to string.
        /// </summary>
        public string HomingImage
        {
            get
            {
                return (string)ImageConverter.Convert(
                    null,
                    null,
                    SettingsHoming.GetHomingMethodImage(this.HomingMethod),
                    null);
            }
        }

        /// <summary>
        /// Same path as HomingImage, using the method's motion video instead of its image.
        /// </summary>
        public string HomingVideo
        {
            get
            {
                return (string)ImageConverter.Convert(
                    null,
                    null,
                    SettingsHoming.GetHomingMotionMethodVideo(this.HomingMethod),
                    null);
            }
        }

        /// <summary>
        /// Visible only when both conditions hold: the method uses an index pulse, and the warnings
        /// list reports that no digital encoder with an index pulse is configured.
        /// </summary>
        public Visibility IsHomingIndexPulseWarningVisibility
        {
            get
            {
                if (SettingsHoming.HomingMethodUsesIndexPulse(this.HomingMethod) &&
                    _motionController.ConfigHelper.Warnings.Where(message => message.MessageContent == MessageContent.NoDigitalEncoderWithIndexPulseConfigured).Count() > 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Localized description of the same warning that IsHomingIndexPulseWarningVisibility
        /// checks.
        /// </summary>
        public string HomingIndexPulseWarningMessage
        {
            get
            {
                return MCManager.Models.MessageContent.NoDigitalEncoderWithIndexPulseConfigured.GetLocalizedDescription();
            }
        }

        /// <summary>
        /// Severity image for that warning, supplied by DriveConfigurationMessage.
        /// </summary>
        public string HomingIndexPulseWarningImage
        {
            get
            {
                return DriveConfigurationMessage.GetSeverityImageFromMessageContent(MessageContent.NoDigitalEncoderWithIndexPulseConfigured);
            }
        }

        /// <summary>
        /// Visible when no PositiveSwitchNotConfiguredToAnyGPI warning exists. One or more matching
        /// warnings collapse it.
        /// </summary>
        public Visibility IsPositiveSwitchConfiguredVisibility
        {
            get
            {
                if (_motionController.ConfigHelper.Warnings.Where(message => message.MessageContent == MessageContent.PositiveSwitchNotConfiguredToAnyGPI).Count() == 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public string PositiveSwitchWarningMessage
        {
            get
            {
                return MCManager.Models.MessageContent.PositiveSwitchNotConfiguredToAnyGPI.GetLocalizedDescription();
            }
        }

        public string PositiveSwitchWarningImage
        {
            get
            {
                return DriveConfigurationMessage.GetSeverityImageFromMessageContent(MessageContent.PositiveSwitchNotConfiguredToAnyGPI);
            }
        }

        /// <summary>
        /// Looks up which GPI the PositiveSwitch mapping parameter points to, and turns that index
        /// into the displayed switch value.
        /// </summary>
        public string PositiveSwitch
        {
            get
            {
                return MCManager.Models.SettingsIO.GetSwitchValueFromIndex(MCManager.Models.SettingsIO.GetGPIMappingParameterIndex(_motionController, GPIMappingParameter.PositiveSwitch));
            }
        }

        /// <summary>
        /// Visible when no NegativeSwitchNotConfiguredToAnyGPI warning exists; any matching warning
        /// collapses it.
        /// </summary>
        public Visibility IsNegativeSwitchConfiguredVisibility
        {
            get
            {
                if (_motionController.ConfigHelper.Warnings.Where(message => message.MessageContent == MessageContent.NegativeSwitchNotConfiguredToAnyGPI).Count() == 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }
        public string NegativeSwitchWarningMessage
        {
            get
            {
                return MCManager.Models.MessageContent.NegativeSwitchNotConfiguredToAnyGPI.GetLocalizedDescription();
            }
        }

        public string NegativeSwitchWarningImage
        {
            get
            {
                return DriveConfigurationMessage.GetSeverityImageFromMessageContent(MessageContent.NegativeSwitchNotConfiguredToAnyGPI);
            }
        }
        /// <summary>
        /// Same GPI lookup as PositiveSwitch, for the NegativeSwitch mapping parameter.
        /// </summary>
        public string NegativeSwitch
        {
            get
            {
                return MCManager.Models.SettingsIO.GetSwitchValueFromIndex(MCManager.Models.SettingsIO.GetGPIMappingParameterIndex(_motionController, GPIMappingParameter.NegativeSwitch));
            }
        }

        /// <summary>
        /// Visible when no HomeSwitchNotConfiguredToAnyGPI warning exists; any matching warning
        /// collapses it.
        /// </summary>
        public Visibility IsHomeSwitchConfiguredVisibility
        {
            get
            {
                if (_motionController.ConfigHelper.Warnings.Where(message => message.MessageContent == MessageContent.HomeSwitchNotConfiguredToAnyGPI).Count() == 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public string HomeSwitchWarningMessage
        {
            get
            {
                return MCManager.Models.MessageContent.HomeSwitchNotConfiguredToAnyGPI.GetLocalizedDescription();
            }
        }

        public string HomeSwitchWarningImage
        {
            get
            {
                return DriveConfigurationMessage.GetSeverityImageFromMessageContent(MessageContent.HomeSwitchNotConfiguredToAnyGPI);
            }
        }

        /// <summary>
        /// Same GPI lookup as PositiveSwitch, for the HomeSwitch mapping parameter.
        /// </summary>
        public string HomeSwitch
        {
            get
            {
                return MCManager.Models.SettingsIO.GetSwitchValueFromIndex(MCManager.Models.SettingsIO.GetGPIMappingParameterIndex(_motionController, GPIMappingParameter.HomeSwitch));
            }
        }

        /// <summary>
        /// Upper bound for the torque threshold in the homing direction. For example, with
        /// MaximumTorque 3 and MinimumTorque -2.5, the positive current-threshold methods give 3.
        /// Every other method, negative or not, gives |-2.5| = 2.5.
        /// </summary>
        public double MaxTorqueLimit
        {
            get
            {
                if ((HomingMethods)HomingMethod == HomingMethods.CurrentThresholdPositiveSpeed
                    || (HomingMethods)HomingMethod == HomingMethods.CurrentThresholdPositiveSpeedIndexPulse)
                {
                    return Math.Abs(MaximumTorque);
                }
                else
                {
                    return Math.Abs(MinimumTorque);
                }
            }
        }

        /// <summary>
        /// Taken from the static UnitsConverter helper for this controller, and raised again when
        /// MotorType changes.
        /// </summary>
        public string TorqueUnits
        {
            get
            {
                return UnitsConverter.GetTorqueUnits(_motionController);
            }
        }

        /// <summary>
        /// Belongs to the MotionLimits category, so a set writes that category and not Homing.
        /// Callers in this class use Math.Abs of it, so its sign does not affect the torque
        /// threshold clamp.
        /// </summary>
        public double MinimumTorque
        {
            get
            {
                return _motionController.UnitsConverter.GetTorqueUserValue(_motionController.ConfigHelperSync.MotionLimitsSettings.MinimumTorque);
            }
            set
            {
                _motionController.ConfigHelper.MotionLimitsSettings.MinimumTorque = _motionController.UnitsConverter.GetTorqueDriveValue(value);
                CategoryHelper.WriteParametersOfCategory(Category.MotionLimits, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.MotionLimits, _motionController));
            }
        }

        /// <summary>
        /// Also in the MotionLimits category. A change reported by ConfigHelperSync triggers the
        /// clamp of TorqueLimit in MotionLimitsSettings_PropertyChanged.
        /// </summary>
        public double MaximumTorque
        {
            get
            {
                return _motionController.UnitsConverter.GetTorqueUserValue(_motionController.ConfigHelperSync.MotionLimitsSettings.MaximumTorque);
            }
            set
            {
                _motionController.ConfigHelper.MotionLimitsSettings.MaximumTorque = _motionController.UnitsConverter.GetTorqueDriveValue(value);
                CategoryHelper.WriteParametersOfCategory(Category.MotionLimits, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.MotionLimits, _motionController));
            }
        }

        /// <summary>
        /// Scales rated torque by the ratio of peak to rated current. For example, peak 10, rated
        /// torque 2 and rated current 4 give 10 * 2 / 4 = 5. That value is then passed through
        /// torqueValueToRated and converted to user units. The formula needs a nonzero
        /// MotorRatedCurrent.
        /// </summary>
        public double MaximumMotorTorque
        {
            get
            {
                return _motionController.UnitsConverter.GetTorqueUserValue(_motionController.UnitsConverter.torqueValueToRated(_motionController.ConfigHelperSync.MotorSettings.PeakCurrent * _motionController.ConfigHelperSync.MotorSettings.MotorRatedTorque / _motionController.ConfigHelperSync.MotorSettings.MotorRatedCurrent));
            }
        }

        /// <summary>
        /// Mirror of MaximumMotorTorque; for example, 5 becomes -5.
        /// </summary>
        public double NegativeMaximumMotorTorque
        {
            get
            {
                return -MaximumMotorTorque;
            }
        }

        /// <summary>
        /// A linear motor says force and any other motor says torque, as in TorqueThresholdText.
        /// </summary>
        public string PositiveTorqueLimitText
        {
            get
            {
                bool isLinearMotor = SettingsMotor.IsLinear(_motionController.ConfigHelperSync.MotorSettings.MotorType);
                if (isLinearMotor)
                {
                    return "Positive force limit";
                }
                else
                {
                    return "Positive torque limit";
                }
            }
        }

        public string NegativeTorqueLimitText
        {
            get
            {
                bool isLinearMotor = SettingsMotor.IsLinear(_motionController.ConfigHelperSync.MotorSettings.MotorType);
                if (isLinearMotor)
                {
                    return "Negative force limit";
                }
                else
                {
                    return "Negative torque limit";
                }
            }
        }

        /// <summary>
        /// Belongs to the MotionThresholds category and is converted with the position unit
        /// conversions.
        /// </summary>
        public double ErrorWindow
        {
            get
            {
                return _motionController.UnitsConverter.GetPositionUserValue(_motionController.ConfigHelperSync.ThresholdsSettings.ErrorWindow);
            }
            set
            {
                _motionController.ConfigHelper.ThresholdsSettings.ErrorWindow = _motionController.UnitsConverter.GetPositionDriveValue(value);
                CategoryHelper.WriteParametersOfCategory(Category.MotionThresholds, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.MotionThresholds, _motionController));
            }
        }

        /// <summary>
        /// UInt16, so the bound value must lie between 0 and 65535. It is stored without unit
        /// conversion.
        /// </summary>
        public UInt16 ErrorTimeout
        {
            get
            {
                return _motionController.ConfigHelperSync.ThresholdsSettings.ErrorTimeout;
            }
            set
            {
                _motionController.ConfigHelper.ThresholdsSettings.ErrorTimeout = value;
                CategoryHelper.WriteParametersOfCategory(Category.MotionThresholds, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.MotionThresholds, _motionController));
            }
        }

        #endregion

        #region METHODS

        /// <summary>
        /// Marks the node as CAN when the node with this NodeID on channel 0 reports the CAN node
        /// type. Any exception from that lookup is swallowed and leaves _isCANNode false. In that
        /// case the homing worker always takes the path with the extra wait.
        /// </summary>
        private void InitializeVariables()
        {
            // flags
            _isCANNode = false;
            try
            {
                if (_motionController.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(_motionController.OnlineInfo.NodeID).NodeTypeGet() == MCLIB_NET.ENodeTypeManaged.CAN || _motionController.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(_motionController.OnlineInfo.NodeID).NodeTypeGet() == MCLIB_NET.ENodeTypeManaged.CAN)
                {
                    _isCANNode = true;
                }
            }
            catch
            {

            }

            _isAdditionalHomingParametetersExpanded = false;
        }

        /// <summary>
        /// Raises change notifications for every bound property so that bindings re-read them. It
        /// is called after Load, after LoadConfiguration and after a unit change. It reads nothing
        /// itself; each getter recomputes its value from the controller.
        /// </summary>
        private void UpdateUI()
        {
            OnPropertyChanged("IsMotorEnabled");
            OnPropertyChanged("IsDisableMotorEnabled");
            OnPropertyChanged("PositionUnit");
            OnPropertyChanged("VelocityUnits");
            OnPropertyChanged("AccelerationUnits");
            OnPropertyChanged("ActualPosition");
            OnPropertyChanged("IsPositionInteger");
            OnPropertyChanged("IsIntegerVelocity");
            OnPropertyChanged("IsIntegerAcceleration");
            OnPropertyChanged("IsIntegerTorque");
            OnPropertyChanged("HomingErrorBackground");
            OnPropertyChanged("InternalLimitBackground");
            OnPropertyChanged("HomingAttainedBackground");

            OnPropertyChanged("AdditionalHomingParametetersExpanded");
            OnPropertyChanged("HomingMethod");
            OnPropertyChanged("HomingMethodDescription");
            OnPropertyChanged("HomingOffset");
            OnPropertyChanged("HomingAcceleration");
            OnPropertyChanged("HomingAccelerationVisibility");
            OnPropertyChanged("HomingTimeout");
            OnPropertyChanged("HomingTimeoutVisibility");
            OnPropertyChanged("SpeedSwitchSearch");
            OnPropertyChanged("SpeedSwitchSearchVisibility");
            OnPropertyChanged("SpeedIndexSearch");
            OnPropertyChanged("SpeedIndexSearchVisibility");
            OnPropertyChanged("TorqueLimit");
            OnPropertyChanged("TorqueLimitVisibility");

            OnPropertyChanged("HomingImage");
            OnPropertyChanged("HomingVideo");

            OnPropertyChanged("MaxTorqueLimit");

            OnPropertyChanged("FollowingErrorVisibility");
            OnPropertyChanged("PositiveSwitchVisibility");
            OnPropertyChanged("NegativeSwitchVisibility");
            OnPropertyChanged("HomeSwitchVisibility");
            OnPropertyChanged("IOVisibility");
            OnPropertyChanged("AdditionalParametersVisibility");
            OnPropertyChanged("IsValidHomingMode");

            // The grouped helpers are also raised on their own by the event handlers, which is why
            // they are separate methods.
            this.UpdateIndexPulseUI();
            this.UpdateIOUI();
            this.UpdateLimitUI();
            this.UpdateThresholdUI();
            this.UpdateTextUI();
        }

        /// <summary>
        /// Properties tied to the missing index-pulse encoder warning.
        /// </summary>
        private void UpdateIndexPulseUI()
        {
            OnPropertyChanged("IsHomingIndexPulseWarningVisibility");
            OnPropertyChanged("HomingIndexPulseWarningMessage");
            OnPropertyChanged("HomingIndexPulseWarningImage");
        }

        /// <summary>
        /// For each switch: the configured-visibility flag, the warning text, the warning image and
        /// the mapped switch value.
        /// </summary>
        private void UpdateIOUI()
        {
            OnPropertyChanged("IsHomeSwitchConfiguredVisibility");
            OnPropertyChanged("HomeSwitchWarningMessage");
            OnPropertyChanged("HomeSwitchWarningImage");
            OnPropertyChanged("HomeSwitch");

            OnPropertyChanged("IsPositiveSwitchConfiguredVisibility");
            OnPropertyChanged("PositiveSwitchWarningMessage");
            OnPropertyChanged("PositiveSwitchWarningImage");
            OnPropertyChanged("PositiveSwitch");

            OnPropertyChanged("IsNegativeSwitchConfiguredVisibility");
            OnPropertyChanged("NegativeSwitchWarningMessage");
            OnPropertyChanged("NegativeSwitchWarningImage");
            OnPropertyChanged("NegativeSwitch");
        }

        /// <summary>
        /// Torque limit values and the motor-derived maximum with its negation.
        /// </summary>
        private void UpdateLimitUI()
        {
            OnPropertyChanged("MinimumTorque");
            OnPropertyChanged("MaximumTorque");
            OnPropertyChanged("MaximumMotorTorque");
            OnPropertyChanged("NegativeMaximumMotorTorque");
        }

        private void UpdateThresholdUI()
        {
            OnPropertyChanged("ErrorWindow");
            OnPropertyChanged("ErrorTimeout");
        }

        /// <summary>
        /// Labels that switch between force and torque depending on motor type.
        /// </summary>
        private void UpdateTextUI()
        {
            OnPropertyChanged("PositiveTorqueLimitText");
            OnPropertyChanged("NegativeTorqueLimitText");
            OnPropertyChanged("TorqueThresholdText");
        }

        /// <summary>
        /// Warnings is taken from ConfigHelper, while the settings objects come from
        /// ConfigHelperSync, which matches where the getters read them. Load and Unload are meant
        /// to be called in pairs. A second Load without Unload adds every handler again, and each
        /// event then runs it twice.
        /// </summary>
        private void SubscribeToMotionControllerPropertiesChanged()
        {
            _motionController.ConfigHelper.Warnings.CollectionChanged += Warnings_CollectionChanged;
            _motionController.UnitsConverter.PropertyChanged += UnitsConverter_PropertyChanged;
            _motionController.ConfigHelperSync.MotionLimitsSettings.PropertyChanged += MotionLimitsSettings_PropertyChanged;
            _motionController.ConfigHelperSync.ThresholdsSettings.PropertyChanged += ThresholdsSettings_PropertyChanged;
            _motionController.ConfigHelperSync.MotorSettings.PropertyChanged += MotorSettings_PropertyChanged;
            _motionController.ConfigHelperSync.IOSettings.PropertyChanged += IOSettings_PropertyChanged;
            _motionController.ConfigHelperSync.HomingSettings.PropertyChanged += HomingSettings_PropertyChanged;
        }

        /// <summary>
        /// Must remove exactly the handlers that Subscribe added. Otherwise the controller keeps
        /// references to these handlers and they keep firing after Unload.
        /// </summary>
        private void UnsubscribeToMotionControllerPropertiesChanged()
        {
            _motionController.ConfigHelper.Warnings.CollectionChanged -= Warnings_CollectionChanged;
            _motionController.UnitsConverter.PropertyChanged -= UnitsConverter_PropertyChanged;
            _motionController.ConfigHelperSync.MotionLimitsSettings.PropertyChanged -= MotionLimitsSettings_PropertyChanged;
            _motionController.ConfigHelperSync.ThresholdsSettings.PropertyChanged -= ThresholdsSettings_PropertyChanged;
            _motionController.ConfigHelperSync.MotorSettings.PropertyChanged -= MotorSettings_PropertyChanged;
            _motionController.ConfigHelperSync.IOSettings.PropertyChanged -= IOSettings_PropertyChanged;
            _motionController.ConfigHelperSync.HomingSettings.PropertyChanged -= HomingSettings_PropertyChanged;
        }

        #endregion

        #region EVENT_HANDLERS

        /// <summary>
        /// A change in the warnings affects only the index-pulse warning, the three switch rows and
        /// IsValidHomingMode, so only those are raised.
        /// </summary>
        private void Warnings_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.UpdateIndexPulseUI();
            this.UpdateIOUI();

            OnPropertyChanged("IsValidHomingMode");
        }

        /// <summary>
        /// Dispatches by property name. Each switch refreshes its own four properties; any other
        /// name is ignored.
        /// </summary>
        private void IOSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "HomeSwitch")
            {
                OnPropertyChanged("IsHomeSwitchConfiguredVisibility");
                OnPropertyChanged("HomeSwitchWarningMessage");
                OnPropertyChanged("HomeSwitchWarningImage");
                OnPropertyChanged("HomeSwitch");
            }

            if (e.PropertyName == "PositiveSwitch")
            {
                OnPropertyChanged("IsPositiveSwitchConfiguredVisibility");
                OnPropertyChanged("PositiveSwitchWarningMessage");
                OnPropertyChanged("PositiveSwitchWarningImage");
                OnPropertyChanged("PositiveSwitch");
            }

            if (e.PropertyName == "NegativeSwitch")
            {
                OnPropertyChanged("IsNegativeSwitchConfiguredVisibility");
                OnPropertyChanged("NegativeSwitchWarningMessage");
                OnPropertyChanged("NegativeSwitchWarningImage");
                OnPropertyChanged("NegativeSwitch");
            }
        }

        /// <summary>
        /// A converter change can alter every displayed value and unit, so the whole UI is
        /// refreshed. This is skipped when there is no controller or its connection is lost.
        /// </summary>
        private void UnitsConverter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_motionController != null && !_motionController.ConnectionLost)
            {
                UpdateUI();
            }
        }

        /// <summary>
        /// Only the three inputs of MaximumMotorTorque and MotorType matter here. Any other
        /// property name falls through without effect.
        /// </summary>
        private void MotorSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PeakCurrent" || e.PropertyName == "MotorRatedTorque" || e.PropertyName == "MotorRatedCurrent")
            {
                OnPropertyChanged("MaximumMotorTorque");
                OnPropertyChanged("NegativeMaximumMotorTorque");
                return;
            }

            if (e.PropertyName == "MotorType")
            {
                UpdateTextUI();
                OnPropertyChanged("TorqueUnits");
                return;
            }
        }

        /// <summary>
        /// Keeps TorqueLimit within the limit for the homing direction. Positive current-threshold
        /// methods compare it with |MaximumTorque|, negative ones with |MinimumTorque|. Example: a
        /// positive method with TorqueLimit 4 and MaximumTorque lowered to 3 gives 4 &gt; 3.
        /// TorqueLimit becomes 3, and the Homing category is written again. Other methods leave
        /// TorqueLimit unchanged.
        /// </summary>
        private void MotionLimitsSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "MaximumTorque")
            {
                OnPropertyChanged("MaximumTorque");
                OnPropertyChanged("MaxTorqueLimit");

                if ((HomingMethods)HomingMethod == HomingMethods.CurrentThresholdPositiveSpeed || (HomingMethods)HomingMethod == HomingMethods.CurrentThresholdPositiveSpeedIndexPulse)
                {
                    if (TorqueLimit > Math.Abs(MaximumTorque))
                    {
                        TorqueLimit = Math.Abs(MaximumTorque);
                    }
                }
                if ((HomingMethods)HomingMethod == HomingMethods.CurrentThresholdNegativeSpeed || (HomingMethods)HomingMethod == HomingMethods.CurrentThresholdNegativeSpeedIndexPulse)
                {
                    if (TorqueLimit > Math.Abs(MinimumTorque))
                    {
                        TorqueLimit = Math.Abs(MinimumTorque);
                    }
                }
            }

            // The same clamp runs when MinimumTorque changes, because MaxTorqueLimit for the
            // negative methods depends on it.
            if (e.PropertyName == "MinimumTorque")
            {
                OnPropertyChanged("MinimumTorque");
                OnPropertyChanged("MaxTorqueLimit");

                if ((HomingMethods)HomingMethod == HomingMethods.CurrentThresholdPositiveSpeed || (HomingMethods)HomingMethod == HomingMethods.CurrentThresholdPositiveSpeedIndexPulse)
                {
                    if (TorqueLimit > Math.Abs(MaximumTorque))
                    {
                        TorqueLimit = Math.Abs(MaximumTorque);
                    }
                }
                if ((HomingMethods)HomingMethod == HomingMethods.CurrentThresholdNegativeSpeed || (HomingMethods)HomingMethod == HomingMethods.CurrentThresholdNegativeSpeedIndexPulse)
                {
                    if (TorqueLimit > Math.Abs(MinimumTorque))
                    {
                        TorqueLimit = Math.Abs(MinimumTorque);
                    }
                }
            }
        }

        /// <summary>
        /// Each threshold change re-raises only its own property; other names are ignored.
        /// </summary>
        private void ThresholdsSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ErrorWindow")
            {
                OnPropertyChanged("ErrorWindow");
                return;
            }

            if (e.PropertyName == "ErrorTimeout")
            {
                OnPropertyChanged("ErrorTimeout");
                return;
            }
        }

        /// <summary>
        /// A method change affects visibility, images, help text, the torque bound and validity, so
        /// all of these are raised. Each value change raises only its own property. Names not
        /// listed here are ignored.
        /// </summary>
        private void HomingSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "HomingMethod")
            {
                OnPropertyChanged("HomingMethod");
                OnPropertyChanged("HomingMethodDescription");
                OnPropertyChanged("HomingImage");
                OnPropertyChanged("HomingVideo");
                OnPropertyChanged("HomingAccelerationVisibility");
                OnPropertyChanged("HomingTimeoutVisibility");
                OnPropertyChanged("SpeedSwitchSearchVisibility");
                OnPropertyChanged("SpeedIndexSearchVisibility");
                OnPropertyChanged("TorqueLimitVisibility");
                OnPropertyChanged("MaxTorqueLimit");
                OnPropertyChanged("FollowingErrorVisibility");
                OnPropertyChanged("PositiveSwitchVisibility");
                OnPropertyChanged("NegativeSwitchVisibility");
                OnPropertyChanged("HomeSwitchVisibility");
                OnPropertyChanged("IOVisibility");
                OnPropertyChanged("AdditionalParametersVisibility");
                OnPropertyChanged("IsHomingIndexPulseWarningVisibility");
                OnPropertyChanged("IsValidHomingMode");
                return;
            }

            if (e.PropertyName == "TorqueLimit")
            {
                OnPropertyChanged("TorqueLimit");
                return;
            }

            if (e.PropertyName == "SpeedSwitchSearch")
            {
                OnPropertyChanged("SpeedSwitchSearch");
                return;
            }

            if (e.PropertyName == "SpeedIndexSearch")
            {
                OnPropertyChanged("SpeedIndexSearch");
                return;
            }

            if (e.PropertyName == "HomingAcceleration")
            {
                OnPropertyChanged("HomingAcceleration");
                return;
            }

            if (e.PropertyName == "HomingOffset")
            {
                OnPropertyChanged("HomingOffset");
                return;
            }

            if (e.PropertyName == "HomingTimeout")
            {
                OnPropertyChanged("HomingTimeout");
                return;
            }
        }

        #endregion

        #region COMMANDS

        /// <summary>
        /// Created in the constructor. The command parameter is ignored.
        /// </summary>
        public ICommand EnableMotorCommand { get; private set; }

        /// <summary>
        /// Raises BeforeMotionStart first, then marks the motor enabled so that statusword
        /// notifications are parsed from now on. Only when no homing run is active does it set the
        /// operation mode to Homing, write the Motion category and start the worker. A second call
        /// during a run only re-raises the event and sets the flags again.
        /// </summary>
        public void OnEnableMotor(object arg)
        {
            if (BeforeMotionStart != null)
            {
                BeforeMotionStart();
            }

            IsMotorEnabled = true;
            IsDisableMotorEnabled = true;

            if (!_bWorkerHoming.IsBusy)
            {
                _motionController.ConfigHelper.MotionSettings.OperationMode = OperationMode.Homing;
                CategoryHelper.WriteParametersOfCategory(Category.Motion, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.Motion, _motionController));

                _bWorkerHoming.RunWorkerAsync();
            }
        }

        public ICommand DisableMotorCommand { get; private set; }

        /// <summary>
        /// Only requests cancellation. The worker sees it within HOMING_POLLING_ms, switches the
        /// drive to SwitchOn unless it is faulted, and the completion handler resets the flags.
        /// WorkerSupportsCancellation is set in the constructor, so this check always passes. A
        /// request made while no run is active is cleared by the next RunWorkerAsync.
        /// </summary>
        public void OnDisableMotor(object arg)
        {
            IsDisableMotorEnabled = false;

            // homingOperation
            if (_bWorkerHoming.WorkerSupportsCancellation == true)
            {
                _bWorkerHoming.CancelAsync();
            }
        }

        #endregion

        #region BACKGROUND_WORKERS

        /// <summary>
        /// Runs one homing sequence on a pool thread. It enables the axis (or disables it for
        /// HomePosition), writes the controlword with bit 0x0010 cleared and then set, waits until
        /// cancelled, and finally returns the drive to SwitchOn unless it is faulted.
        /// </summary>
        private void WorkerProfilePositionDoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            try
            {
                // Status bar polling is paused while the state machine is driven to
                // OperationEnabled and resumed afterwards. If setStateMachine throws, the catch
                // below resumes it.
                if (HomingMethod != HomingMethods.HomePosition)
                {
                    Statusbar.Instance.CanPoolDriveInformation = false;
                    _motionController.setStateMachine(MCLIB_NET.EStateMachineStatusManaged.OperationEnabled, false);
                    Statusbar.Instance.CanPoolDriveInformation = true;

                    // AfterMotionStart handlers run on the UI thread. Invoke waits for them to
                    // finish before the controlword is touched.
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                    (Action)(() =>
                    {
                        if (AfterMotionStart != null)
                        {
                            AfterMotionStart();
                        }
                    }));
                }
                else
                {
                    // For HomePosition the axis goes to SwitchOnDisabled and DisableMotorCommand
                    // runs, which sets CancellationPending on this worker. The controlword writes
                    // below still happen, and the wait loop exits on its first check.
                    this._motionController.setStateMachine(MCLIB_NET.EStateMachineStatusManaged.SwitchOnDisabled, false);
                    DisableMotorCommand.Execute(null);
                }

                // Reads the current controlword from the drive, so only bit 0x0010 changes and
                // every other bit is written back as it was read.
                MCObject controlWordObject = _motionController.getObjectByIndex("0x6040", "0x00");
                controlWordObject = _motionController.readMCObjectFromNetwork(controlWordObject);

                // Inhibit
                UInt16 controlWordValue = DataConverter.getNumericValueU16(controlWordObject.SyncValue);
                // Example: a read value of 0x001F becomes 0x000F here and is written as the string
                // "0xF", because ToString("X") drops leading zeros.
                controlWordValue = (ushort)(controlWordValue & ~0x0010);
                controlWordObject.Value = "0x" + controlWordValue.ToString("X");
                _motionController.writeMCObjectToNetwork(controlWordObject);

                if (!_isCANNode)
                {
                    // EtherCAT requires more time to trigger a new change event
                    Thread.Sleep(ENOUGH_TIME_TO_RECEIVE_THE_NEXT_STATUSWORD_CHANGE_AFTER_INHIBIT_TIME);
                }

                // Start movement
                controlWordValue = (ushort)(controlWordValue | 0x0010);
                // Setting the bit again turns 0x000F back into 0x001F. Because the bit is cleared
                // first, the drive sees a 0-to-1 change even when the bit was already set on
                // entry.
                controlWordObject.Value = "0x" + controlWordValue.ToString("X");
                _motionController.writeMCObjectToNetwork(controlWordObject);

                // This thread only waits for a cancel request from OnDisableMotor, StopMotion or
                // the HomePosition branch.
                while (!worker.CancellationPending)
                {
                    Thread.Sleep(HOMING_POLLING_ms);
                }

                // Fault and FaultReactionActive states are left as they are; any other state is
                // switched back to SwitchOn.
                if (Statusbar.Instance.DriveStatus != StateMachine.Fault && Statusbar.Instance.DriveStatus != StateMachine.FaultReactionActive)
                {
                    this._motionController.setStateMachine(MCLIB_NET.EStateMachineStatusManaged.SwitchOn, false);
                }

                // Marks the result as cancelled. The completion handler does not look at it and
                // resets the UI the same way after an error.
                e.Cancel = true;
            }
            catch(Exception ex)
            {
                // Resumes status bar polling in case the exception was thrown while it was paused.
                Statusbar.Instance.CanPoolDriveInformation = true;

                // An error is shown only while the connection is up and a GetOwnerWindow handler
                // exists. BeginInvoke queues the dialog, so the worker can finish without waiting
                // for it to close.
                if (!_motionController.ConnectionLost)
                {
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                    {
                        if (GetOwnerWindow != null)
                        {
                            MCManagerClass.ShowError(ex.Message, GetOwnerWindow());
                        }
                    }));
                }
            }
        }

        /// <summary>
        /// Resets everything on the UI thread: the motor flag goes off, disabling becomes available
        /// again, and all three status flags clear with their backgrounds. Listeners then get
        /// AfterMotionStop.
        /// </summary>
        private void WorkerProfilePositionWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                (Action)(() =>
                {
                    IsMotorEnabled = false;
                    IsDisableMotorEnabled = true;

                    _homingFinishedSuccessfully = false;
                    _isInternalLimitActive = false;
                    _homingError = false;

                    OnPropertyChanged("HomingErrorBackground");
                    OnPropertyChanged("InternalLimitBackground");
                    OnPropertyChanged("HomingAttainedBackground");

                    if (AfterMotionStop != null)
                    {
                        AfterMotionStop();
                    }
                }));
        }

        /// <summary>
        /// Returns at once when the object is not found, which ends polling until the next Load.
        /// Otherwise it reads the position once, then loops until cancelled and reads again
        /// whenever more than iterationTime milliseconds have passed since the last read.
        /// </summary>
        private void WorkerActualPositionDoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            MCObject actualPositionMCObject = _motionController.getObjectByIndex("0x6064", "0x0");

            if (actualPositionMCObject != null)
            {
                // First iteration
                try
                {
                    actualPositionMCObject = _motionController.readMCObjectFromNetwork(actualPositionMCObject);
                    // The value is converted with getNumericValue32 and stored in native units. A
                    // failed read is ignored and leaves the previous position displayed.
                    _dActualPosition = DataConverter.getNumericValue32(actualPositionMCObject.Value);
                    OnPropertyChanged("ActualPosition");
                }
                catch (Exception)
                {

                }

                MCManager.Models.Timer timer = new MCManager.Models.Timer();
                uint iterationTime = 200;

                // The first tick is discarded; the second becomes the reference time for the first
                // interval.
                timer.getTick();
                long actualTimeInTicks = timer.getTick();
                while (true)
                {
                    if (worker.CancellationPending == true)
                    {
                        e.Cancel = true;
                        return;
                    }

                    long timeInTicksIter = timer.getTick();
                    double elapsedTimeIter = (double)timer.getEllapsedMilliseconds(actualTimeInTicks, timeInTicksIter);
                    // Example: after 120 ms the else branch sleeps 200 - 120 = 80 ms. At 210 ms
                    // the position is read and the reference time is reset. A failed read only
                    // skips that one update.
                    if (elapsedTimeIter > iterationTime)
                    {
                        try
                        {
                            actualPositionMCObject = _motionController.readMCObjectFromNetwork(actualPositionMCObject);
                            _dActualPosition = DataConverter.getNumericValue32(actualPositionMCObject.Value);
                            OnPropertyChanged("ActualPosition");
                        }
                        catch (Exception)
                        {

                        }
                        actualTimeInTicks = timer.getTick();
                    }
                    else
                    {
                        // In this branch elapsed is at most iterationTime, so the difference is 0
                        // or more. At exactly 200 ms the loop sleeps 0 and reads on the next pass.
                        Thread.Sleep(Math.Max((int)(iterationTime - (uint)elapsedTimeIter), 0));
                    }
                }
            }
        }

        /// <summary>
        /// Restarts polling only if Load asked for it while this worker was still running. The flag
        /// is cleared first, so a restart happens only once per request.
        /// </summary>
        private void WorkerActualPositionWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (_mustStartActualPositionPolling)
            {
                _mustStartActualPositionPolling = false;
                _bWorkerActualPosition.RunWorkerAsync();
            }
        }

        #endregion

        #region IMOTIONVIEWMODEL

        /// <summary>
        /// Raised by OnEnableMotor on the calling thread before anything is written to the drive.
        /// </summary>
        public event BeforeMotionStartDelegate BeforeMotionStart;

        /// <summary>
        /// Raised on the UI thread once the axis reaches OperationEnabled; it is not raised for
        /// HomePosition.
        /// </summary>
        public event AfterMotionStartDelegate AfterMotionStart;

        /// <summary>
        /// Raised on the UI thread when a homing run has finished and all flags are reset.
        /// </summary>
        public event AfterMotionStopDelegate AfterMotionStop;

        /// <summary>
        /// Supplies the owner window for error dialogs from the homing worker. Without a handler,
        /// errors are not shown.
        /// </summary>
        public event GetOwnerWindowDelegate GetOwnerWindow;

        /// <summary>
        /// Parsed only while _isMotorEnabled is true. Only i64Data is used. Example: 0x1800 has
        /// bits 11 and 12 set, because 0x1800 &amp; 0x800 = 0x800 and 0x1800 &amp; 0x1000 = 0x1000,
        /// while 0x1800 &amp; 0x2000 = 0. The internal limit and attained backgrounds turn green
        /// and the error background stays default.
        /// </summary>
        public void StatusWordNotificationReceived(byte u8ID, uint u32Index, byte u8SubIndex, uint dwObjSize, Int64 i64Data, bool isReadOperation)
        {
            // Only parse statusword notificatios when the axis is under Homing operation
            if (_isMotorEnabled)
            {
                _isInternalLimitActive = (i64Data & BIT_11_MASK) == BIT_11_MASK;
                _homingFinishedSuccessfully = (i64Data & BIT_12_MASK) == BIT_12_MASK;
                _homingError = (i64Data & BIT_13_MASK) == BIT_13_MASK;

                OnPropertyChanged("HomingErrorBackground");
                OnPropertyChanged("InternalLimitBackground");
                OnPropertyChanged("HomingAttainedBackground");
            }
        }

        /// <summary>
        /// Consumes exactly one line, mirroring SaveConfiguration. Boolean.Parse accepts "True" or
        /// "False" in any case and throws for other text or a null line at the end of the stream.
        /// UpdateUI then refreshes all bindings.
        /// </summary>
        public void LoadConfiguration(StreamReader streamReader)
        {
            _isAdditionalHomingParametetersExpanded = Boolean.Parse(streamReader.ReadLine());

            UpdateUI();
        }

        /// <summary>
        /// Writes the bool as "True" or "False" on one line, which LoadConfiguration reads back.
        /// </summary>
        public void SaveConfiguration(StreamWriter streamWriter)
        {
            streamWriter.WriteLine(_isAdditionalHomingParametetersExpanded);
        }

        /// <summary>
        /// Uses the same cancellation path as the disable button.
        /// </summary>
        public void StopMotion()
        {
            DisableMotorCommand.Execute(null);
        }

        /// <summary>
        /// Subscribes to the controller, refreshes every binding, then starts position polling. If
        /// polling is still running from before, it is restarted later by the completion handler.
        /// </summary>
        public void Load()
        {
            SubscribeToMotionControllerPropertiesChanged();

            UpdateUI();

            // When a previous Unload's cancellation has not finished yet, the worker is still busy
            // and RunWorkerAsync would throw. The flag asks the completion handler to restart it
            // instead.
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
        /// Removes the handlers first, so no further notifications arrive, then asks the position
        /// worker to stop. It finishes on its next loop pass.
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
    }
}
