/*
 * Runs a resolver commutation calibration on the drive that is currently selected in the manager,
 * and writes the resulting setting back to that drive. It exposes the test's current, duration and
 * tolerance settings and their limits, with current shown in user units. The test runs on a
 * background worker, and status codes that arrive through a callback become messages plus a
 * three-state error flag that also picks the status brush. If the test proposes exactly one
 * object, that object is written to the drive on the UI dispatcher. When the worker completes,
 * Stop is hidden and Start is shown again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using MCManager;
using MCManager.Models;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using CommonServiceLocator;
using MCLIB_NET;
using Telerik.Windows.Controls;

namespace MCSettings.ViewModels
{
    public class CalibrateResolverCommutationViewModel : ViewModelBase
    {
        #region Local constants
        private const uint TEST_STATUS_FACILITY_MASK = 0xF0000000;
        private const uint FACILITY_GENERIC_TEST_STATUS = 0x10000000;
        /// <summary>
        /// Status codes are the facility value plus a small code, so preparing is 0x10000001 and
        /// running is 0x10000002; the handler in WorkerDoWork matches the full value.
        /// </summary>
        private const uint TEST_STATUS_PREPARING = FACILITY_GENERIC_TEST_STATUS + 1;
        private const uint TEST_STATUS_RUNNING = FACILITY_GENERIC_TEST_STATUS + 2;
        #endregion

        #region Local variables

        private readonly IRegionManager _regionManager;

        private MCManagerClass _mcManager;

        private MotionController _myMC;
        
        private bool _bStartEnabled;

        private bool _bStopEnabled;

        /// <summary>
        /// Null means no result yet and gives the neutral brush, true means an error and false
        /// means success; StatusColor depends on this distinction.
        /// </summary>
        private bool? _bErrorFound;

        private string _sStatusMessage;

        /// <summary>
        /// Fallback brush that StatusColor returns while ErrorFound is null.
        /// </summary>
        private SolidColorBrush _baseBrush;

        private BackgroundWorker _bWorkerSwapMode;

        /// <summary>
        /// Assigned from outside through Window; OnCancel dereferences it, so it must be set before
        /// the Cancel command or the wizard close command fires.
        /// </summary>
        private RadWindow _window;
        private ResolverCommutationTest _resolverCommutationTest;
        #endregion

        #region Constructor

        public CalibrateResolverCommutationViewModel()
        {
            // Resolves the drive by the name in CurrentDriveInfo and flags it as having a wizard
            // open.
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            _mcManager = MCManagerClass.Instance;
            _myMC = _mcManager.getOnlineMCByName(_mcManager.CurrentDriveInfo.Name);
            _myMC.WizardWindowOpen = true;

            // Takes the test object from the node matching the drive's NodeID on the first
            // channel; First throws if the device reports no channels.
            _resolverCommutationTest = _myMC.OnlineInfo.Device.Instance.ChannelsGet().First().GetNodeByID(_myMC.OnlineInfo.NodeID).ResolverCommutationTest;

            _baseBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#575859");

            // Initial state: neutral colour, "Not started", Start visible and Stop collapsed.
            ErrorFound = null;
            StatusMessage = "Not started";
            StartEnabled = true;
            StopEnabled = false;
            _bWorkerSwapMode = new BackgroundWorker();
            _bWorkerSwapMode.DoWork += WorkerDoWork;
            _bWorkerSwapMode.WorkerSupportsCancellation = true;
            _bWorkerSwapMode.RunWorkerCompleted += WorkerWorkCompleted;
            StartTimerCommand = new DelegateCommand<object>(OnStartTimer);
            StopTimerCommand = new DelegateCommand<object>(OnStopTimer);
            CancelCommand = new DelegateCommand<object>(OnCancel);

            // Closing the wizard through the drive's close command routes to OnCancel, the same
            // path as the Cancel button.
            _myMC.WizardCloseCommand = CancelCommand;
        }

        #endregion

        #region Public properties

        public RadWindow Window
        {
            get
            {
                return _window;
            }
            set
            {
                _window = value;
            }
        }

        /// <summary>
        /// The device holds current in rated units, and the getter converts them to user units
        /// through the drive's UnitsConverter.
        /// </summary>
        public double CurrentUsed
        {
            get
            {
                return _myMC.UnitsConverter.currentRatedToValue(_resolverCommutationTest.GetRatedCurrentUsed());
            }
            set
            {
                try
                {
                    // The converted value is rounded to a whole number and cast to UInt16, so a
                    // converted 512.6 is sent as 513. Any exception from the conversion or the set
                    // is swallowed.
                    _resolverCommutationTest.SetRatedCurrentUsed((UInt16)Math.Round(_myMC.UnitsConverter.currentValueToRated(value), 0));
                }
                catch { }

                // Raised even when the set failed, so the binding re-reads the getter and shows
                // the value the device actually holds.
                OnPropertyChanged(() => CurrentUsed);
            }
        }

        public double MaxCurrentUsed
        {
            get
            {
                return _myMC.UnitsConverter.currentRatedToValue(_resolverCommutationTest.MaxRatedCurrentUsed);
            }
        }

        public double MinCurrentUsed
        {
            get
            {
                return _myMC.UnitsConverter.currentRatedToValue(_resolverCommutationTest.MinRatedCurrentUsed);
            }
        }

        public uint TestTime
        {
            get
            {
                return _resolverCommutationTest.GetTestDuration();
            }
            set
            {
                try
                {
                    // Dividing by 1.0 and rounding leave a whole uint as it is, so 30 is sent as
                    // 30. As with current, failures are swallowed.
                    _resolverCommutationTest.SetTestDuration((uint)Math.Round(value/1.0d, 0));
                }
                catch { }

                OnPropertyChanged(() => TestTime);
            }
        }

        public uint MaxTestTime
        {
            get
            {
                return _resolverCommutationTest.MaxTestDuration;
            }
        }

        public uint MinTestTime
        {
            get
            {
                return _resolverCommutationTest.MinTestDuration;
            }
        }

        public byte TestTolerance
        {
            get
            {
                return _resolverCommutationTest.GetTestTolerance();
            }
            set
            {
                try
                {
                    // A rejected tolerance is ignored, and the notification below makes the view
                    // fall back to the device's value.
                    _resolverCommutationTest.SetTestTolerance(value);
                }
                catch { }

                OnPropertyChanged(() => TestTolerance);
            }
        }

        public byte MaxTestTolerance
        {
            get
            {
                return _resolverCommutationTest.MaxTestTolerance;
            }
        }

        public byte MinTestTolerance
        {
            get
            {
                return _resolverCommutationTest.MinTestTolerance;
            }
        }

        public bool StartEnabled
        {
            get
            {
                return _bStartEnabled;
            }
            set
            {
                _bStartEnabled = value;
                // StartButtonVisible is derived from this flag, so both notifications are needed
                // to keep the button state and its visibility in step.
                OnPropertyChanged(() => StartEnabled);
                OnPropertyChanged(() => StartButtonVisible);
            }
        }

        public Visibility StartButtonVisible
        {
            get
            {
                // Collapsed rather than Hidden, so the Start and Stop buttons can share one layout
                // slot.
                if (_bStartEnabled)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public bool StopEnabled
        {
            get
            {
                return _bStopEnabled;
            }
            set
            {
                // As with StartEnabled, the visibility notification keeps StopButtonVisible in
                // step.
                _bStopEnabled = value;
                OnPropertyChanged(() => StopEnabled);
                OnPropertyChanged(() => StopButtonVisible);
            }
        }

        public Visibility StopButtonVisible
        {
            get
            {
                if (_bStopEnabled)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public bool? ErrorFound
        {
            get
            {
                return _bErrorFound;
            }
            set
            {
                // StatusColor is computed from this field, so its change is raised here as well.
                _bErrorFound = value;
                OnPropertyChanged(() => ErrorFound);
                OnPropertyChanged(() => StatusColor);
            }
        }

        public string StatusMessage
        {
            get
            {
                return _sStatusMessage;
            }
            set
            {
                _sStatusMessage = value;
                OnPropertyChanged(() => StatusMessage);
            }
        }

        public Brush StatusColor
        {
            get
            {
                // Null falls through to the base brush; a value picks the error or success brush
                // from LayoutValues.
                if (_bErrorFound.HasValue)
                {
                    bool bErrorFound = _bErrorFound.GetValueOrDefault();
                    if (bErrorFound == true)
                    {
                        return LayoutValues.WizardErrorBrush;
                    }
                    else
                    {
                        return LayoutValues.WizardSuccessBrush;
                    }
                }

                return _baseBrush;
            }
        }

        public ICommand StartTimerCommand { get; private set; }

        /// <summary>
        /// Perform test start
        /// </summary>
        /// <param name="arg"></param>
        public void OnStartTimer(object arg)
        {
            // The buttons are flipped before the busy check, so pressing Start while a run is
            // active only re-applies these flags and does not start a second run.
            StartEnabled = false;
            StopEnabled = true;
            if (!_bWorkerSwapMode.IsBusy)
            {
                _bWorkerSwapMode.RunWorkerAsync();
            }
        }

        public ICommand StopTimerCommand { get; private set; }

        /// <summary>
        /// Perform test stop if test is on going
        /// </summary>
        /// <param name="arg"></param>
        public void OnStopTimer(object arg)
        {
            try
            {
                // Asks the running test to stop; any exception is shown to the user instead of
                // being raised.
                _resolverCommutationTest.Stop();
            }
            catch (Exception e)
            {
                MCManagerClass.ShowError(e.Message);
            }
        }

        public ICommand CancelCommand { get; private set; }

        /// <summary>
        /// Handle cancel event.
        /// Close window only.
        /// </summary>
        /// <param name="arg"></param>
        public void OnCancel(object arg)
        {
            // Closes the window only; it does not stop a test that is running.
            Window.Close();
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Perform resolver commutation test and upload the proposed result into the drive.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WorkerDoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread; updateStatusMessage is called from here and from the
            // status callback, both off the UI thread.
            try
            {
                // A new status handler is attached on each run, before Run is called, so preparing
                // and running states are reported while the test is in progress.
                _resolverCommutationTest.AttachTestStatusEventHandler((uint newTestStatus) =>
                {// handler
                    // Only the preparing and running codes count as normal; any other code marks
                    // the status red with "Unknown test state".
                    switch (newTestStatus)
                    {
                        case TEST_STATUS_PREPARING:
                            updateStatusMessage(null, "Preparing test ..."); // no error
                            break;
                        case TEST_STATUS_RUNNING:
                            updateStatusMessage(null, "Calibrating resolver ..."); // no error
                            break;
                        default:
                            updateStatusMessage(true, "Unknown test state");
                            break;
                    }// switch
                });

                // If Run returns without throwing, success is reported; an exception skips the
                // success message and the write, and its message is shown as an error.
                _resolverCommutationTest.Run();
                // Test succeeded
                updateStatusMessage(false, "Test finished successfully!");
                
                // retrieve result
                System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new Action(
                        delegate()
                        {
                            // Invoke runs the write on the UI thread and blocks the worker until
                            // it ends, so WorkerWorkCompleted only fires after the write has been
                            // attempted.
                            List<tProposedObjectManaged> proposedObjects = _resolverCommutationTest.ProposedObjects;
                            // The write happens only when exactly one object is proposed; with
                            // zero or several, nothing is sent and the success message stays.
                            if (proposedObjects.Count == 1)
                            {// one object to write
                                // Index and subindex are passed as decimal strings, and the 64-bit
                                // value is also assigned as text.
                                MCObject mc_object = _myMC.getObjectByIndex(
                                    proposedObjects[0].u32ObjectIndex.ToString(),
                                    proposedObjects[0].u8ObjectSubindex.ToString());
                                // Get new value
                                mc_object.Value = proposedObjects[0].i64ObjectValue.ToString();
                                // Send to the drive
                                if (_myMC.writeMCObjectToNetworkConfirmed(mc_object).ErrorFound)
                                {
                                    // A failed confirmed write replaces the success message with
                                    // an error, so the user is told to repeat the test.
                                    updateStatusMessage(true, "Error sending the calibration settings to drive. Repeat the test please.");
                                }
                            }
                        }));
            }
            catch (Exception ex)
            {
                // Test failed
                updateStatusMessage(true, ex.Message);
            }
        }

        /// <summary>
        /// Worker process is over - restore the start and stop buttons.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WorkerWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Marshalled to the UI dispatcher so the button flags always change on the UI thread.
            // Stop is hidden before Start is shown.
            System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                new Action(
                    delegate()
                    {
                        StopEnabled = false;
                        StartEnabled = true;
                    }));
        }

        /// <summary>
        /// Update the status message
        /// </summary>
        /// <param name="bErrorFound"></param>
        /// <param name="msg"></param>
        private void updateStatusMessage(bool? bErrorFound, string msg)
        {
            // ErrorFound is set before the message, so the colour and the text change together;
            // the message is formatted through ErrorManager before it is shown.
            ErrorFound = bErrorFound;
            StatusMessage = ErrorManager.GetFormattedErrorMessage(msg);
        }
        #endregion
    }
}
