/*
 * Drives a motor in open loop from a WPF view. The user sets a signed 16-bit target voltage (full
 * scale ±32767) and a frequency, and a background worker sends both to the motion controller.
 * Enabling writes the operation mode and motion parameters and then starts the worker. The worker
 * zeroes the drive target, switches the drive to operation enabled and loops every 50 ms, ramping
 * the written voltage toward the user's target and reading the bus voltage to show applied volts.
 * Disabling only requests cancellation; the worker then returns the drive to switch-on-disabled
 * unless it is faulted, and the completion handler resets the UI flags. Which options show depends
 * on motor type, commutation sensor and supported drive modes, and the settings are saved and
 * loaded as five text lines.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using MCLIB_NET;
using MCManager.Models;
using Telerik.Windows.Controls;
using System.IO;
using System.Threading;
using System.Windows.Threading;
using System.Collections.Generic;
using Enums = MCManager.Models.Enums;


namespace MCTools.ViewModels
{
    /// <summary>
    /// Implements the motion view model contract. Its four events let the host prepare before
    /// motion, react after start and stop, and supply an owner window for error dialogs.
    /// </summary>
    public class OpenLoopViewModel : ViewModelBase, IMotionViewModel
    {
        #region Constant Values

        /// <summary>
        /// Default ramp step in raw counts per 50 ms cycle. With a 48 V drive voltage it shows as
        /// 48 × 1000 / 32767 ≈ 1.46 V.
        /// </summary>
        private const ushort DEFAULT_MAXIMUM_VOLTAGE_INCREMENT = 1000;
        /// <summary>
        /// Default raw step for the increase and decrease buttons, in the same ±32767 scale as the
        /// target voltage.
        /// </summary>
        private const ushort DEFAULT_STEP_RAW_VOLTAGE = 1000;
        /// <summary>
        /// Default percentage step. 5 % of 32767 is 1638.35, which the cast in the step handlers
        /// truncates to 1638 counts.
        /// </summary>
        private const byte DEFAULT_STEP_PERCENTAGE_VOLTAGE = 5;
        /// <summary>
        /// Sleep between worker iterations, so ramp steps and frequency changes reach the drive at
        /// most once per 50 ms plus I/O time.
        /// </summary>
        private const int OPEN_LOOP_POLLING_ms = 50;
        /// <summary>
        /// The post-decrement check in the loop fires when the counter reaches zero, so the bus
        /// voltage is read every 41 iterations, roughly every 2 s.
        /// </summary>
        private const int BUS_VOLTAGE_OPEN_LOOP_POLLING_MAX_COUNTER_VALUE = 40;
        #endregion

        #region Variables

        private MotionController _motionController = null;
        private bool _isMotorEnabled;
        private bool _isDisableMotorEnabled;
        /// <summary>
        /// Drive modes reported by the connected node, or every enum value when they can't be read.
        /// It feeds all the visibility and mode logic.
        /// </summary>
        private List<EDriveModesManaged> _supportedDriveModes;
        /// <summary>
        /// Selects vector (true) or scalar (false) operation mode when the motor is enabled. The
        /// UseFeedbackForCommutate getter may overwrite it as a side effect.
        /// </summary>
        private bool _useOpenLoopVector;
        /// <summary>
        /// Runs the open loop session. OnEnableMotor starts it only when it isn't busy, so at most
        /// one run is active.
        /// </summary>
        private BackgroundWorker _bWorkerOpenLoop = null;
        /// <summary>
        /// Written by the UI thread through TargetVoltage and read directly by the worker each
        /// iteration as the value to ramp toward.
        /// </summary>
        private short _i16TargetVoltage;
        private ushort _u16TargetFrequency;
        private double _realAppliedVoltageValue;
        private ushort _maximumVoltageIncrement;
        private byte _stepPercentageValue;
        private ushort _stepRawValue;
        #endregion

        #region Constructor

        /// <summary>
        /// Supported modes and defaults are set before the commands and worker exist. The worker
        /// handlers are hooked once here for the object's lifetime.
        /// </summary>
        public OpenLoopViewModel(MotionController motionController)
        {
            _motionController = motionController;

            InitializeVariables();

            EnableMotorCommand = new DelegateCommand<object>(OnEnableMotor);
            DisableMotorCommand = new DelegateCommand<object>(OnDisableMotor);
            IncreaseStepVoltagePercentageCommand = new DelegateCommand<object>(OnIncreaseStepVoltagePercentage);
            DecreaseStepVoltagePercentageCommand = new DelegateCommand<object>(OnDecreaseStepVoltagePercentage);
            IncreaseStepVoltageRawCommand = new DelegateCommand<object>(OnIncreaseStepVoltageRaw);
            DecreaseStepVoltageRawCommand = new DelegateCommand<object>(OnDecreaseStepVoltageRaw);
            SetVoltageToZeroCommand = new DelegateCommand<object>(OnSetVoltageToZero);

            _bWorkerOpenLoop = new BackgroundWorker();
            _bWorkerOpenLoop.DoWork += WorkerOpenLoopDoWork;
            // Required so that CancelAsync in OnDisableMotor sets CancellationPending instead of
            // throwing InvalidOperationException.
            _bWorkerOpenLoop.WorkerSupportsCancellation = true;
            _bWorkerOpenLoop.RunWorkerCompleted += WorkerOpenLoopWorkCompleted;

            // Keeps the Real*Value strings current when the status bar's DriveVoltage changes.
            // Removing the handler first keeps this instance registered at most once.
            Statusbar.Instance.PropertyChanged -= StatusBar_PropertyChanged;
            Statusbar.Instance.PropertyChanged += StatusBar_PropertyChanged;
        }
        #endregion

        #region Public Calls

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
        /// Shows the sensor checkbox in exactly the case where UseFeedbackForCommutate returns the
        /// stored choice: a brushless motor with a non-incremental commutation sensor, or a
        /// stepper, on a drive supporting both vector and scalar modes.
        /// </summary>
        public Visibility UseFeedbackForCommutateVisibility
        {
            get
            {
                return (((SettingsMotor.IsBrushless(_motionController.ConfigHelperSync.MotorSettings.MotorType)) && (_motionController.ConfigHelperSync.CommutationSettings.CommutationSensor != Enums.PositionFeedbacks.Incremental)) || (_motionController.ConfigHelperSync.MotorSettings.MotorType == Enums.MotorTypes.Stepper_Motor)) &&
                        (_supportedDriveModes.Contains(EDriveModesManaged.OpenLoopVector) && _supportedDriveModes.Contains(EDriveModesManaged.OpenLoopScalar)) ?
                        Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Forces the mode where only one answer fits and lets the user choose otherwise. The
        /// getter writes any forced result back into _useOpenLoopVector, which OnEnableMotor reads
        /// directly.
        /// </summary>
        public bool UseFeedbackForCommutate
        {
            get
            {
                // A brushed (non-brushless, non-stepper) motor on a vector-only drive must use
                // vector mode.
                if ((SettingsMotor.IsBrushless(_motionController.ConfigHelperSync.MotorSettings.MotorType) == false) &&
                    (_motionController.ConfigHelperSync.MotorSettings.MotorType != Enums.MotorTypes.Stepper_Motor) &&
                    (_supportedDriveModes.Contains(EDriveModesManaged.OpenLoopVector)) &&
                    (_supportedDriveModes.Contains(EDriveModesManaged.OpenLoopScalar) == false))
                 {
                    _useOpenLoopVector = true;
                    return true;
                }
                // Also forces vector when a brushed motor has both modes or a brushless motor has
                // vector only. A stepper never matches here because each branch excludes it.
                if (((SettingsMotor.IsBrushless(_motionController.ConfigHelperSync.MotorSettings.MotorType) == false) &&
                    (_motionController.ConfigHelperSync.MotorSettings.MotorType != Enums.MotorTypes.Stepper_Motor) &&
                    (_supportedDriveModes.Contains(EDriveModesManaged.OpenLoopVector)) &&
                    (_supportedDriveModes.Contains(EDriveModesManaged.OpenLoopScalar))) ||
                    ((SettingsMotor.IsBrushless(_motionController.ConfigHelperSync.MotorSettings.MotorType)) &&
                        (_motionController.ConfigHelperSync.MotorSettings.MotorType != Enums.MotorTypes.Stepper_Motor) &&
                        (_supportedDriveModes.Contains(EDriveModesManaged.OpenLoopVector)) &&
                        (_supportedDriveModes.Contains(EDriveModesManaged.OpenLoopScalar) == false))
                    )
                {
                    _useOpenLoopVector = true;
                    return true;
                }
                else
                {
                    // The stored user choice is kept only in the choice case, which uses the same
                    // condition as the checkbox visibility. For example, a brushless motor with an
                    // incremental sensor and both modes falls through to scalar.
                    if (((SettingsMotor.IsBrushless(_motionController.ConfigHelperSync.MotorSettings.MotorType)) && (_motionController.ConfigHelperSync.CommutationSettings.CommutationSensor != Enums.PositionFeedbacks.Incremental)) ||
                       (_motionController.ConfigHelperSync.MotorSettings.MotorType == Enums.MotorTypes.Stepper_Motor))
                    {
                        if ((_supportedDriveModes.Contains(EDriveModesManaged.OpenLoopVector)) &&
                            (_supportedDriveModes.Contains(EDriveModesManaged.OpenLoopScalar)))
                        {
                            return _useOpenLoopVector;
                        }
                    }
                    
                    _useOpenLoopVector = false;
                    return false;
                }
            }
            set
            {
                // Also raises IsTargetFrequencyEnabled, because frequency entry depends on whether
                // the sensor option is on.
                _useOpenLoopVector = value;
                OnPropertyChanged("UseFeedbackForCommutate");
                OnPropertyChanged("IsTargetFrequencyEnabled");
            }
        }

        public string UseFeedbackForCommutateText
        {
            get
            {
                // The same checkbox carries a different meaning for steppers, so only its label
                // changes.
                if (_motionController.ConfigHelperSync.MotorSettings.MotorType != Enums.MotorTypes.Stepper_Motor)
                {
                    return "Use commutation sensor";
                }
                else
                {
                    return "Use as holding torque";
                }
               
            }
        }

        public string InternallyGenerateCommutationText
        {
            get
            {
                if (_motionController.ConfigHelperSync.MotorSettings.MotorType != Enums.MotorTypes.Stepper_Motor)
                {
                    return "Internally generate commutation angle";
                }
                else
                {
                    return "Rotate the motor with a velocity determined by the frequency";
                }
               
            }
        }

        public short TargetVoltage
        {
            get
            {
                return _i16TargetVoltage;
            }
            set
            {
                _i16TargetVoltage = value;
                OnPropertyChanged("TargetVoltage");
                OnPropertyChanged("TargetVoltagePercentage");
            }
        }

        public double TargetVoltagePercentage
        {
            get
            {
                // Maps the raw ±32767 scale to percent. For example, 16384 gives 100 × 16384 /
                // 32767 = 50.0015, which rounds to 50.0.
                return Math.Round((100.0 * TargetVoltage) / 32767.0, 2);
            }
            set
            {
                // Math.Round uses banker's rounding here: 50 % gives 16383.5, which rounds to the
                // even value 16384.
                double newTemp = Math.Round(((value * 32767.0) / 100.0), 0);
                // Out-of-range input such as 150 % (49150.5) is dropped, leaving TargetVoltage
                // unchanged and raising no change notification.
                if ((newTemp <= 32767) && (newTemp >= -32768))
                {
                    TargetVoltage = (short)newTemp;
                }
            }
        }

        /// <summary>
        /// Applied voltage shown to the user. The worker thread sets it from the last bus reading
        /// and the ramped voltage, and it is reset to 0 when the run ends.
        /// </summary>
        public double RealAppliedVoltageValue
        {
            get
            {
                return _realAppliedVoltageValue;
            }

            set
            {
                _realAppliedVoltageValue = value;
                OnPropertyChanged("RealAppliedVoltageValue");
            }
        }

        public Visibility TargetFrequencyVisibility
        {
            get
            {
                // Frequency entry shows for brushless or stepper motors whenever scalar mode is
                // supported. The first branch covers scalar alongside vector, and the second
                // covers a scalar-only drive.
                if (((SettingsMotor.IsBrushless(_motionController.ConfigHelperSync.MotorSettings.MotorType)) || (_motionController.ConfigHelperSync.MotorSettings.MotorType == Enums.MotorTypes.Stepper_Motor)) &&
                    (_supportedDriveModes.Contains(EDriveModesManaged.OpenLoopVector)) && (_supportedDriveModes.Contains(EDriveModesManaged.OpenLoopScalar)))
                {
                    return Visibility.Visible;
                }
                else
                {
                    if (((SettingsMotor.IsBrushless(_motionController.ConfigHelperSync.MotorSettings.MotorType)) || (_motionController.ConfigHelperSync.MotorSettings.MotorType == Enums.MotorTypes.Stepper_Motor)) &&
                        (_supportedDriveModes.Contains(EDriveModesManaged.OpenLoopVector) == false) && (_supportedDriveModes.Contains(EDriveModesManaged.OpenLoopScalar)))
                    {
                        return Visibility.Visible;
                    }
                    else
                    {
                        return Visibility.Collapsed;
                    }
                }
            }
        }

        public bool IsTargetFrequencyEnabled
        {
            get
            {
                // When the sensor choice is offered, frequency is editable only while the sensor
                // is off. In every other case it stays enabled, even when it is collapsed.
                if (UseFeedbackForCommutateVisibility == Visibility.Visible)
                {
                    return !UseFeedbackForCommutate;
                }
                else
                {
                    return true;
                }
            }
        }

        public ushort TargetFrequency
        {
            get
            {
                return _u16TargetFrequency;
            }
            set
            {
                _u16TargetFrequency = value;
                OnPropertyChanged("TargetFrequency");
            }
        }

        public ushort MaximumVoltageIncrement
        {
            get
            {
                return _maximumVoltageIncrement;
            }
            set
            {
                _maximumVoltageIncrement = value;
                OnPropertyChanged("MaximumVoltageIncrement");
                OnPropertyChanged("RealMaximumVoltageIncrementValue");
            }
        }

        public string RealMaximumVoltageIncrementValue
        {
            get
            {
                // Converts the raw increment to volts against the status bar's DriveVoltage. For
                // example, 48 × 1000 / 32767 ≈ 1.46.
                return Math.Abs(Math.Round((MCManager.Models.Statusbar.Instance.DriveVoltage * MaximumVoltageIncrement) / 32767.0, 2)).ToString();
            }
        }

        /// <summary>
        /// The worker reads this each iteration. When true, the written voltage jumps straight to
        /// the target instead of ramping.
        /// </summary>
        public bool IsVoltageRampDisabled
        {
            get; set;
        }

        public byte StepPercentageValue
        {
            get
            {
                return _stepPercentageValue;
            }
            set
            {
                _stepPercentageValue = value;
                OnPropertyChanged("StepPercentageValue");
                OnPropertyChanged("RealStepPercentageValue");
            }
        }

        public string RealStepPercentageValue
        {
            get
            {
                // Percentage step in volts. For example, 48 × 5 / 100 = 2.4.
                return Math.Abs(Math.Round((MCManager.Models.Statusbar.Instance.DriveVoltage * StepPercentageValue) / 100.0, 2)).ToString();
            }
        }

        public ushort StepRawValue
        {
            get
            {
                return _stepRawValue;
            }
            set
            {
                _stepRawValue = value;
                OnPropertyChanged("StepRawValue");
                OnPropertyChanged("RealStepRawValue");
            }
        }

        public string RealStepRawValue
        {
            get
            {
                // Raw step in volts, computed the same way as the increment. For example, 48 ×
                // 1000 / 32767 ≈ 1.46.
                return Math.Abs(Math.Round((MCManager.Models.Statusbar.Instance.DriveVoltage * StepRawValue) / 32767.0, 2)).ToString();
            }
        }

        #endregion

        #region Private Calls

        private void InitializeVariables()
        {
            try
            {
                // Reads the node's drive capabilities from the first channel of the online device.
                // Any exception there is treated as unknown modes.
                _supportedDriveModes = _motionController.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(_motionController.OnlineInfo.NodeID).DriveCapabilities.SupportedDriveModes;
            }
            catch { _supportedDriveModes = null; }

            // With unknown modes, every enum value is assumed supported. This puts both vector and
            // scalar in the list, so the sensor choice is offered wherever the motor type allows
            // it.
            if (_supportedDriveModes == null)
            {
                _supportedDriveModes = new List<EDriveModesManaged>();
                foreach (EDriveModesManaged edm in (EDriveModesManaged[])Enum.GetValues(typeof(EDriveModesManaged)))
                {
                    _supportedDriveModes.Add(edm);
                }
            }

            MaximumVoltageIncrement = DEFAULT_MAXIMUM_VOLTAGE_INCREMENT;
            StepRawValue = DEFAULT_STEP_RAW_VOLTAGE;
            StepPercentageValue = DEFAULT_STEP_PERCENTAGE_VOLTAGE;
            // Defaults the stored choice to vector through the setter, which also raises the
            // related notifications.
            UseFeedbackForCommutate = true;
            IsVoltageRampDisabled = false;
        }

        /// <summary>
        /// Raises every bindable property so the view re-reads them all, including the
        /// UseFeedbackForCommutate getter with its side effect.
        /// </summary>
        private void UpdateUI()
        {
            OnPropertyChanged("IsMotorEnabled");
            OnPropertyChanged("IsDisableMotorEnabled");
            OnPropertyChanged("UseFeedbackForCommutateVisibility");
            OnPropertyChanged("UseFeedbackForCommutate");
            OnPropertyChanged("TargetVoltage");
            OnPropertyChanged("TargetVoltagePercentage");
            OnPropertyChanged("RealAppliedVoltageValue");
            OnPropertyChanged("TargetFrequencyVisibility");
            OnPropertyChanged("IsTargetFrequencyEnabled");
            OnPropertyChanged("TargetFrequency");
            OnPropertyChanged("MaximumVoltageIncrement");
            OnPropertyChanged("RealMaximumVoltageIncrementValue");
            OnPropertyChanged("StepPercentageValue");
            OnPropertyChanged("RealStepPercentageValue");
            OnPropertyChanged("StepRawValue");
            OnPropertyChanged("RealStepRawValue");
            OnPropertyChanged("UseFeedbackForCommutateText");
            OnPropertyChanged("InternallyGenerateCommutationText");
        }

        /// <summary>
        /// Lets edits to motor type and commutation sensor refresh the visibility and mode logic
        /// while the view is loaded. Unload removes the same handlers.
        /// </summary>
        private void SubscribeToMotionControllerPropertiesChanged()
        {
            _motionController.ConfigHelperSync.MotorSettings.PropertyChanged += MotorSettings_PropertyChanged;
            _motionController.ConfigHelperSync.CommutationSettings.PropertyChanged += CommutationSettings_PropertyChanged;
        }

        private void UnsubscribeToMotionControllerPropertiesChanged()
        {
            _motionController.ConfigHelperSync.MotorSettings.PropertyChanged -= MotorSettings_PropertyChanged;
            _motionController.ConfigHelperSync.CommutationSettings.PropertyChanged -= CommutationSettings_PropertyChanged;
        }

        /// <summary>
        /// A motor settings change can alter the motor type, so all type-dependent properties and
        /// labels are raised again.
        /// </summary>
        private void MotorSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged("UseFeedbackForCommutateVisibility");
            OnPropertyChanged("UseFeedbackForCommutate");
            OnPropertyChanged("TargetFrequencyVisibility");
            OnPropertyChanged("IsTargetFrequencyEnabled");
            OnPropertyChanged("UseFeedbackForCommutateText");
            OnPropertyChanged("InternallyGenerateCommutationText");
        }

        /// <summary>
        /// Commutation changes affect only the sensor condition. The labels depend on motor type
        /// alone, so they aren't raised here.
        /// </summary>
        private void CommutationSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged("UseFeedbackForCommutateVisibility");
            OnPropertyChanged("UseFeedbackForCommutate");
            OnPropertyChanged("TargetFrequencyVisibility");
            OnPropertyChanged("IsTargetFrequencyEnabled");
        }

        private void StatusBar_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only DriveVoltage feeds the volt conversions; other status bar properties are
            // ignored.
            if (e.PropertyName == "DriveVoltage")
            {
                OnPropertyChanged("RealMaximumVoltageIncrementValue");
                OnPropertyChanged("RealStepRawValue");
                OnPropertyChanged("RealStepPercentageValue");
            }
        }

        #endregion

        #region Commands

        #region EnableMotorCommand
        public ICommand EnableMotorCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Notifies the host and sets both flags, then starts the worker only if it isn't already
        /// running. A second press during a run only sets the flags again.
        /// </summary>
        public void OnEnableMotor(object arg)
        {
            if(BeforeMotionStart != null)
            {
                BeforeMotionStart();
            }

            IsMotorEnabled = true;
            IsDisableMotorEnabled = true;

            if (_bWorkerOpenLoop.IsBusy == false)
            {
                // The mode comes from _useOpenLoopVector as last set by the setter, by
                // LoadConfiguration or by the UseFeedbackForCommutate getter.
                _motionController.ConfigHelper.MotionSettings.OperationMode = _useOpenLoopVector ? Enums.OperationMode.OpenLoopVector :
                                                                                Enums.OperationMode.OpenLoopScalar;
                // Writes the motion category, including the operation mode just set, to the drive
                // before the worker enables it.
                CategoryHelper.WriteParametersOfCategory(Category.Motion, _motionController, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.Motion, _motionController));
                _bWorkerOpenLoop.RunWorkerAsync();
            }

           
        }

        #endregion

        #region DisableMotorCommand

        public ICommand DisableMotorCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Only requests cancellation. The worker sees it at its next loop check, up to one 50 ms
        /// sleep plus I/O later, and the completion handler turns this button back on.
        /// </summary>
        public void OnDisableMotor(object arg)
        {
            IsDisableMotorEnabled = false;
            // Always true as set in the constructor. CancelAsync on an idle worker leaves no
            // lasting effect, because RunWorkerAsync clears the pending flag.
            if (_bWorkerOpenLoop.WorkerSupportsCancellation == true)
            {
                _bWorkerOpenLoop.CancelAsync();
            }
        }

        #endregion

        #region IncreaseStepVoltagePercentageCommand
        public ICommand IncreaseStepVoltagePercentageCommand
        {
            get;
            private set;
        }

        public void OnIncreaseStepVoltagePercentage(object arg)
        {
            // At 5 % this gives 1638.35 counts. The cast truncates the sum, so one press from 0
            // yields 1638.
            double newVoltage = (32767 * StepPercentageValue) / 100.0;
            // Math.Min caps the value before the cast. For example, 32000 + 1638.35 becomes 32767
            // instead of wrapping negative.
            TargetVoltage = (short)Math.Min(32767, (TargetVoltage + newVoltage));
        }

        #endregion

        #region DecreaseStepVoltagePercentageCommand
        public ICommand DecreaseStepVoltagePercentageCommand
        {
            get;
            private set;
        }

        public void OnDecreaseStepVoltagePercentage(object arg)
        {
            double newVoltage = (32767 * StepPercentageValue) / 100.0;
            // The cast truncates toward zero, so one 5 % press from 0 gives -1638. Math.Max stops
            // the value at -32768.
            TargetVoltage = (short)Math.Max(-32768, (TargetVoltage - newVoltage));
        }

        #endregion

        #region IncreaseStepVoltageRawCommand
        public ICommand IncreaseStepVoltageRawCommand
        {
            get;
            private set;
        }

        public void OnIncreaseStepVoltageRaw(object arg)
        {
            // A short plus a ushort is computed as int. So 32000 + 1000 = 33000 is capped at 32767
            // before narrowing.
            TargetVoltage = (short)Math.Min(32767, (TargetVoltage + StepRawValue));
        }

        #endregion

        #region DecreaseStepVoltageRawCommand
        public ICommand DecreaseStepVoltageRawCommand
        {
            get;
            private set;
        }

        public void OnDecreaseStepVoltageRaw(object arg)
        {
            // Computed as int, then floored before narrowing. For example, -32000 - 1000 = -33000
            // becomes -32768.
            TargetVoltage = (short)Math.Max(-32768, (TargetVoltage - StepRawValue));
        }

        #endregion

        #region SetVoltageToZeroCommand
        public ICommand SetVoltageToZeroCommand
        {
            get;
            private set;
        }

        public void OnSetVoltageToZero(object arg)
        {
            // The worker then brings the written voltage down to 0 by MaximumVoltageIncrement per
            // cycle, unless the ramp is disabled.
            TargetVoltage = 0;
        }

        #endregion

        #endregion


        #region Background Worker
        /// <summary>
        /// Runs off the UI thread. It prepares the drive with confirmed writes, enables it and
        /// loops until cancelled. A failure before the loop jumps to the outer catch, which reports
        /// it, while failures inside an iteration are swallowed so the loop continues.
        /// </summary>
        private void WorkerOpenLoopDoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            try
            {
                MCObject objDriveTarget = _motionController.getObjectByIndex("0x2D00", "0x01");
                MCObject objTargetFrequency = _motionController.getObjectByIndex("0x2D00", "0x02");

                // Confirmed write of 0 to object 0x2430. An error answer aborts the start through
                // the outer catch.
                MCObjectIOResult answer = _motionController.writeMCObjectToNetworkConfirmed("0x2430", "0x0", 0.ToString());
                if (answer.ErrorFound == true)
                {
                    throw new Exception();
                }

                // The drive target starts at 0, so the ramp begins from zero whatever
                // TargetVoltage already holds.
                short appliedVoltageValue = 0;
                if (objDriveTarget != null)
                {
                    objDriveTarget.Value = appliedVoltageValue.ToString();
                    answer = _motionController.writeMCObjectToNetworkConfirmed(objDriveTarget);
                    if (answer.ErrorFound == true)
                    {
                        throw new Exception();
                    }
                }
                else
                {
                    // Without the drive target object the loop can't write voltage, so the start
                    // is aborted.
                    throw new Exception();
                }

                // Target frequency is written only in scalar mode. In vector mode the angle comes
                // from the commutation source instead.
                // Only the frequency written before the loop is cached. Later changes are written
                // when they differ from this copy.
                ushort tempTargetFrequency = TargetFrequency;
                if (_motionController.ConfigHelperSync.MotionSettings.OperationMode == Enums.OperationMode.OpenLoopScalar)
                {
                    if (objTargetFrequency != null)
                    {
                        objTargetFrequency.Value = tempTargetFrequency.ToString();
                        // This answer is not checked here; it is tested after the bus voltage
                        // read. In vector mode that later check re-tests the drive target write
                        // instead.
                        answer = _motionController.writeMCObjectToNetworkConfirmed(objTargetFrequency);
                    }
                    else
                    {
                        throw new Exception();
                    }
                }

                MCObject busVoltage = _motionController.getObjectByIndex("0x6079", "0x0");
                if (busVoltage != null)
                {
                    // An initial bus reading gives the display calculation in the loop a value
                    // before the first periodic read.
                    busVoltage = _motionController.readMCObjectFromNetwork(busVoltage);

                    RealAppliedVoltageValue = 0;
                }
                else
                {
                    throw new Exception();
                }

                if (answer.ErrorFound == true)
                {
                    throw new Exception();
                }

                // Status bar polling of drive information is switched off only for the duration of
                // the state change to operation enabled.
                Statusbar.Instance.CanPoolDriveInformation = false;
                _motionController.setStateMachine(EStateMachineStatusManaged.OperationEnabled, false);
                Statusbar.Instance.CanPoolDriveInformation = true;

                // Notify listeners that the motion has started
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    // Runs synchronously on the UI thread, so the loop starts only after the
                    // host's AfterMotionStart handlers return.
                    if(AfterMotionStart != null)
                    {
                        AfterMotionStart();
                    }
                }));


                // Store the current value of the target voltage
                // If this value changes, write the object in the MC
                short tempTargetVoltage = appliedVoltageValue;
                // The byte holds 40 and is reset at zero, so it never wraps.
                byte u8BusVoltageReadCounter = BUS_VOLTAGE_OPEN_LOOP_POLLING_MAX_COUNTER_VALUE;
                // Set when the applied voltage display needs recomputing, either because a new
                // voltage was written or because a fresh bus reading arrived.
                bool IsBusVoltageReadingPending = false;

                while (worker.CancellationPending == false)
                {
                    try
                    {
                        IsBusVoltageReadingPending = false;
                        // One snapshot of the field per iteration, so the comparison and the ramp
                        // step use the same target.
                        short actualTargetVoltage = _i16TargetVoltage;
                        // In order to generate a smooth ramp, increase the previous value with the maximum voltage increment
                        if (tempTargetVoltage != actualTargetVoltage)
                        {
                            if (IsVoltageRampDisabled == true)
                            {
                                // With the ramp disabled, the target is written in a single step.
                                tempTargetVoltage = (short)actualTargetVoltage;
                            }
                            else
                            if (tempTargetVoltage > actualTargetVoltage)
                            {
                                // Steps down by at most the increment without passing the target.
                                // For example, from 2500 toward 0 with an increment of 1000, the
                                // writes are 1500, 500 and 0.
                                tempTargetVoltage = (short)Math.Max(tempTargetVoltage - MaximumVoltageIncrement, actualTargetVoltage);
                            } else
                            {
                                // Steps up the same way. For example, from 0 toward 2500 with an
                                // increment of 1000, the writes are 1000, 2000 and 2500 over three
                                // cycles.
                                tempTargetVoltage = (short)Math.Min(tempTargetVoltage + MaximumVoltageIncrement, actualTargetVoltage);
                            }

                            objDriveTarget.Value = tempTargetVoltage.ToString();
                            // Unconfirmed write, so an error answer here doesn't stop the loop.
                            _motionController.writeMCObjectToNetwork(objDriveTarget);
                            IsBusVoltageReadingPending = true;
                        }

                        // Frequency edits made during the run are sent on the next iteration,
                        // compared against the value cached before the loop.
                        ushort actualTargetfrequency = _u16TargetFrequency;

                        // Write the differences in the target frequency
                        if (tempTargetFrequency != actualTargetfrequency)
                        {
                            objTargetFrequency.Value = actualTargetfrequency.ToString();
                            _motionController.writeMCObjectToNetwork(objTargetFrequency);

                            // The cache is updated only after the write call returns, so a throw
                            // causes the write to be tried again next iteration.
                            tempTargetFrequency = actualTargetfrequency;
                        }

                        if ((u8BusVoltageReadCounter--) == 0)
                        {
                            u8BusVoltageReadCounter = BUS_VOLTAGE_OPEN_LOOP_POLLING_MAX_COUNTER_VALUE;
                            // Refreshes busVoltage with a new reading; its Value feeds the display
                            // calculation below.
                            busVoltage = _motionController.readMCObjectFromNetwork(busVoltage);
                            IsBusVoltageReadingPending = true;
                        }

                        if (IsBusVoltageReadingPending == true)
                        {
                            // Uses the ramped value actually written, not the user's target. For
                            // example, a bus value of 48000 and a written voltage of 16384 give
                            // 48000 × 16384 / (32767 × 1000) ≈ 24.0.
                            RealAppliedVoltageValue =
                             Math.Abs(Math.Round(((double)DataConverter.getNumericValueU32(busVoltage.Value) * tempTargetVoltage) / (32767 * 1e3), 2));
                            // Raised from the worker thread together with the applied value.
                            OnPropertyChanged("RealMaximumVoltageIncrementValue");
                            OnPropertyChanged("RealStepRawValue");
                            OnPropertyChanged("RealStepPercentageValue");

                            IsBusVoltageReadingPending = false;
                        }

                    }
                    catch {  }

                    Thread.Sleep(OPEN_LOOP_POLLING_ms);

                }

                // Returns the drive to switch-on-disabled, except when it is in fault or
                // fault-reaction-active, where the state is left unchanged.
                if (((Enums.StateMachine)Statusbar.Instance.DriveStatus != Enums.StateMachine.FaultReactionActive) &&
                ((Enums.StateMachine)Statusbar.Instance.DriveStatus != Enums.StateMachine.Fault))
                {
                    _motionController.setStateMachine(EStateMachineStatusManaged.SwitchOnDisabled, false);
                }

                // Marks the run as cancelled, which RunWorkerCompleted reports through its
                // Cancelled flag.
                e.Cancel = true;
            }
            catch (Exception ex)
            {
                // Restores status bar polling in case the failure happened while it was paused.
                // The drive state isn't changed on this path.
                Statusbar.Instance.CanPoolDriveInformation = true;
                // No dialog is shown when the connection is lost. Otherwise the message is shown
                // asynchronously over the host's owner window, if one is supplied.
                if (_motionController.ConnectionLost == false)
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
        /// Runs after both the normal and the failed path. It resets the UI on the dispatcher and
        /// fires AfterMotionStop.
        /// </summary>
        private void WorkerOpenLoopWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            //The task has completed. Update graphical interface...
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
            {
                IsMotorEnabled = false;
                // Turns back on the disable button that OnDisableMotor switched off.
                IsDisableMotorEnabled = true;

                RealAppliedVoltageValue = 0;

                if(AfterMotionStop != null)
                {
                    AfterMotionStop();
                }
            }));
        }

        #endregion


        #region Interface Methods

        public event BeforeMotionStartDelegate BeforeMotionStart;
        public event AfterMotionStartDelegate AfterMotionStart;
        public event AfterMotionStopDelegate AfterMotionStop;
        public event GetOwnerWindowDelegate GetOwnerWindow;

        /// <summary>
        /// Status-word notifications are ignored. The run ends only through cancellation or an
        /// exception in the worker.
        /// </summary>
        public void StatusWordNotificationReceived(byte u8ID,
                                                   uint u32Index,
                                                   byte u8SubIndex,
                                                   uint dwObjSize,
                                                   long i64Data,
                                                   bool isReadOperation)
        { }

        /// <summary>
        /// Reads five lines in the order SaveConfiguration writes them. A short or malformed file
        /// throws from Parse: ArgumentNullException at end of stream, or FormatException or
        /// OverflowException otherwise. Fields are set directly and UpdateUI then raises
        /// everything, so the UseFeedbackForCommutate getter may replace the loaded mode when the
        /// choice isn't offered.
        /// </summary>
        public void LoadConfiguration(StreamReader streamReader)
        {
            _useOpenLoopVector = Boolean.Parse(streamReader.ReadLine());
            _maximumVoltageIncrement = UInt16.Parse(streamReader.ReadLine());
            _stepPercentageValue = Byte.Parse(streamReader.ReadLine());
            _stepRawValue = UInt16.Parse(streamReader.ReadLine());
            IsVoltageRampDisabled = Boolean.Parse(streamReader.ReadLine());

            UpdateUI();
        }

        /// <summary>
        /// Writes one value per line with default formatting, so LoadConfiguration can parse each
        /// back. TargetVoltage and TargetFrequency aren't saved.
        /// </summary>
        public void SaveConfiguration(StreamWriter streamWriter)
        {
            streamWriter.WriteLine(_useOpenLoopVector);
            streamWriter.WriteLine(_maximumVoltageIncrement);
            streamWriter.WriteLine(_stepPercentageValue);
            streamWriter.WriteLine(_stepRawValue);
            streamWriter.WriteLine(IsVoltageRampDisabled);
        }

        public void StopMotion()
        {
            // Goes through the command, so stopping behaves the same as pressing the disable
            // button.
            DisableMotorCommand.Execute(null);
        }

        public void Load()
        {
            // Subscribes before raising, so settings edits made after loading are seen.
            SubscribeToMotionControllerPropertiesChanged();
            UpdateUI();
        }

        public void Unload()
        {
            // Removes the settings handlers added in Load. The status bar subscription from the
            // constructor stays in place.
            UnsubscribeToMotionControllerPropertiesChanged();
        }

        #endregion
    }
}
