/*
 * Two WPF view models run wizard dialogs for the connected motion controller. One runs a digital
 * halls test and the other an encoder polarity test, and each offers the settings its test
 * proposes. Each constructor finds the online controller for the current drive, takes the test
 * object from channel 0 at the controller's node, loads defaults, and wires up the commands and a
 * BackgroundWorker. Start runs the test on the worker, which reports progress through a status
 * callback and then, on the UI thread, turns the proposed objects into rows pairing each current
 * value with its proposed value. When OnClose runs, the rows are kept only after OK; otherwise
 * they are cleared, and the collection is then stored in the controller's ConfigSaver.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using CommonServiceLocator;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Controls;
using System.ComponentModel;
using MCManager;
using MCManager.Models;

namespace MCSettings.ViewModels
{
    /// <summary>
    /// Drives the digital halls wizard. The user sets a percentage and a test duration and starts
    /// the test; after a successful run, two rows appear, a polarity and an offset, each comparing
    /// the controller's current value with the proposed one.
    /// </summary>
    public class CheckDigitalHallsViewModel : ViewModelBase
    {
        #region Attributes and constants
        private readonly IRegionManager _regionManager;
        private MCManagerClass _mcManager;
        /// <summary>
        /// Online controller for the drive named in CurrentDriveInfo. Its objects supply the
        /// current values shown next to the proposals, and its ConfigSaver receives the results on
        /// close.
        /// </summary>
        private MotionController _myMC;

        //Modifiable attributes
        private Byte _u8CurrentUsed;
        private UInt32 _u32MaxTestTime;
        private Boolean _bStartEnabled;
        private Boolean _bStopEnabled;
        private Boolean _bButonsEnabled;
        /// <summary>
        /// Three-state outcome: null while idle or in progress, true after an error, false after
        /// success. StatusColor maps each state to a brush.
        /// </summary>
        private Boolean? _bErrorFound;
        private String _sStatusMessage;
        private SolidColorBrush _baseBrush;
        /// <summary>
        /// Rows shown after a successful run. The collection is created on first use, either by the
        /// worker or by OnClose, and later runs clear it instead of replacing it.
        /// </summary>
        private ObservableCollection<MCSettings.Models.WizardResults> _results;
        private Visibility _resultsVisible;
        private BackgroundWorker _bWorkerCheckDigitalHalls;
        private RadWindow _window;
        /// <summary>
        /// Set to true only when the worker finds the expected number of proposals, and set to
        /// false when the test throws. WorkerWorkCompleted reveals the results only while it is
        /// true.
        /// </summary>
        private Boolean _bEnable;
        /// <summary>
        /// Test object for this controller's node. It is fetched once in the constructor and used
        /// by MaxTestTime, getParameters and the worker.
        /// </summary>
        MCLIB_NET.DigitalHallsTest _digitalHallsTest;

        //Constants
        const String sCPolarityInverted = "Inverted";
        const String sCPolarityStandard = "Standard";

        /// <summary>
        /// Status codes carry a facility in the top four bits, which this mask selects, and a code
        /// in the low bits. For example, TEST_STATUS_RUNNING is 0x10000000 | 0x2 = 0x10000002.
        /// </summary>
        const UInt32 TEST_STATUS_FACILITY_MASK = 0xF0000000;
        const UInt32 FACILITY_GENERIC_TEST_STATUS = 0x10000000;
        const UInt32 TEST_STATUS_PREPARING = (FACILITY_GENERIC_TEST_STATUS | 0x00000001);
        const UInt32 TEST_STATUS_RUNNING = (FACILITY_GENERIC_TEST_STATUS | 0x00000002);
        /// <summary>
        /// The sin/cos calibration facility's data-collection status is accepted as well, and is
        /// reported with the same message as a running test.
        /// </summary>
        const UInt32 FACILITY_SINCOS_CALIBRATION_TEST_STATUS = 0x20000000;
        const UInt32 SINCOS_CALIBRATION_TEST_STATUS_COLLECTING_SENSOR_DATA = (FACILITY_SINCOS_CALIBRATION_TEST_STATUS | 0x00000001);
        #endregion

        /// <summary>
        /// Order matters: the test object must be fetched before getParameters, because MaxTestTime
        /// reads and writes the duration through it.
        /// </summary>
        public CheckDigitalHallsViewModel()
        {
            //Inicializar
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            _mcManager = MCManagerClass.Instance;

            //Get current Motor Controller
            _myMC = _mcManager.getOnlineMCByName(_mcManager.CurrentDriveInfo.Name);
            _myMC.WizardWindowOpen = true;

            // Uses the first channel of the device and the node whose ID is held in the
            // controller's online info.
            _digitalHallsTest = _myMC.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID((Byte)_myMC.OnlineInfo.NodeID).DigitalHallsTest;

            //Setear parametros actuales
            getParameters();
            // Results stay hidden until a run produces proposals.
            ResultsVisible = Visibility.Collapsed;

            // Neutral status brush, used while ErrorFound is null, that is, before a run has
            // ended.
            _baseBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#575859");
            ErrorFound = null;
            StatusMessage = "Not started";
            StartEnabled = true;
            StopEnabled = false;
            ButtonsEnabled = true;

            // The test's Run call executes on this worker so the dialog stays responsive. Progress
            // reaches the view through the test's status callback rather than through worker
            // progress reports.
            _bWorkerCheckDigitalHalls = new BackgroundWorker();
            _bWorkerCheckDigitalHalls.DoWork += new DoWorkEventHandler(this.WorkerDoWork);
            _bWorkerCheckDigitalHalls.WorkerSupportsCancellation = true;
            _bWorkerCheckDigitalHalls.RunWorkerCompleted +=
                new RunWorkerCompletedEventHandler(this.WorkerWorkCompleted);

            StartTimerCommand = new DelegateCommand<object>(OnStartTimer);
            StopTimerCommand = new DelegateCommand<object>(OnStopTimer);
            OkCommand = new DelegateCommand<object>(OnOk);
            CancelCommand = new DelegateCommand<object>(OnCancel);
            // Routes the controller's wizard close action to Cancel, so closing that way marks the
            // results as not to be applied.
            _myMC.WizardCloseCommand = CancelCommand;
        }

        /// <summary>
        /// OnOk and OnCancel both call Close on this window, so it must be assigned before either
        /// command runs.
        /// </summary>
        public RadWindow Window
        {
            get { return _window; }
            set { _window = value; }
        }

        /// <summary>
        /// Passed to the test as the rated-voltage percentage when a run starts; getParameters sets
        /// it to 40.
        /// </summary>
        public Byte CurrentUsed
        {
            set
            {
                _u8CurrentUsed = value;
                if (_u8CurrentUsed < 0) _u8CurrentUsed = 0;
                OnPropertyChanged("CurrentUsed");
            }
            get { return _u8CurrentUsed; }
        }

        /// <summary>
        /// Not backed by a field: both accessors go straight to the test object, so the shown value
        /// is what the device reports. The notification is raised after every write attempt, so a
        /// binding re-reads the duration from the device.
        /// </summary>
        public UInt32 MaxTestTime
        {
            set
            {
                try
                {
                    _digitalHallsTest.SetTestDuration(value);
                }
                catch
                {
                }
                OnPropertyChanged("MaxTestTime");
            }
            get
            {
                return _digitalHallsTest.GetTestDuration();
            }
        }

        /// <summary>
        /// Each setter also raises the matching visibility property, so bound Start and Stop
        /// buttons enable and collapse together.
        /// </summary>
        public Boolean StartEnabled
        {
            set
            {
                _bStartEnabled = value;
                OnPropertyChanged("StartEnabled");
                OnPropertyChanged("StartButtonVisible");
            }
            get { return _bStartEnabled; }
        }

        /// <summary>
        /// Derived from StartEnabled; it is recomputed only when StartEnabled's setter raises its
        /// notification.
        /// </summary>
        public Visibility StartButtonVisible
        {
            get
            {
                if (_bStartEnabled)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        public Boolean StopEnabled
        {
            set
            {
                _bStopEnabled = value;
                OnPropertyChanged("StopEnabled");
                OnPropertyChanged("StopButtonVisible");
            }
            get { return _bStopEnabled; }
        }

        public Visibility StopButtonVisible
        {
            get
            {
                if (_bStopEnabled)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        public Boolean ButtonsEnabled
        {
            set
            {
                _bButonsEnabled = value;
                OnPropertyChanged("ButtonsEnabled");
            }
            get { return _bButonsEnabled; }
        }

        /// <summary>
        /// Setting this also raises StatusColor, the brush derived from it.
        /// </summary>
        public Boolean? ErrorFound
        {
            set
            {
                _bErrorFound = value;
                OnPropertyChanged("ErrorFound");
                OnPropertyChanged("StatusColor");
            }
            get { return _bErrorFound; }
        }

        public String StatusMessage
        {
            set
            {
                _sStatusMessage = value;
                OnPropertyChanged("StatusMessage");
            }
            get { return _sStatusMessage; }
        }

        /// <summary>
        /// null gives the base brush, true the wizard error brush, and false the wizard success
        /// brush.
        /// </summary>
        public Brush StatusColor
        {
            get
            {
                if (null != _bErrorFound)
                {
                    if ((bool)_bErrorFound)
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

        /// <summary>
        /// The worker fills this collection in place without calling the setter, so ShowResults
        /// raises the notification itself.
        /// </summary>
        public ObservableCollection<MCSettings.Models.WizardResults> Results
        {
            set
            {
                _results = value;
                OnPropertyChanged("Results");
            }
            get { return _results; }
        }

        public Visibility ResultsVisible
        {
            set
            {
                _resultsVisible = value;
                OnPropertyChanged("ResultsVisible");
            }
            get { return _resultsVisible; }
        }

        public ICommand StartTimerCommand { private set; get; }
        /// <summary>
        /// Switches the buttons to the running state and hides old results before starting. The
        /// IsBusy check prevents a second RunWorkerAsync, which would throw while the worker is
        /// still running, but the button flags change either way.
        /// </summary>
        public void OnStartTimer(object arg)
        {
            StartEnabled = false;
            StopEnabled = true;
            ResultsVisible = Visibility.Collapsed;

            if (!_bWorkerCheckDigitalHalls.IsBusy)
            {
                _bWorkerCheckDigitalHalls.RunWorkerAsync();
            }
        }

        public ICommand StopTimerCommand { private set; get; }
        /// <summary>
        /// Stops the test through its ITest interface, looking up the test object again from the
        /// device the same way the constructor does. Any failure is shown in an error dialog rather
        /// than propagated.
        /// </summary>
        public void OnStopTimer(object arg)
        {
            try
            {
                ((MCLIB_NET.ITest)_myMC.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID((Byte)_myMC.OnlineInfo.NodeID).DigitalHallsTest).Stop();
            }
            catch (Exception e)
            {
                MCManagerClass.ShowError("Error", e.Message);
            }
        }

        public ICommand OkCommand { private set; get; }
        /// <summary>
        /// Records how the dialog was closed. It is false by default, so OnClose treats any close
        /// not made through OK as a cancel.
        /// </summary>
        Boolean _bApplyValues;
        public void OnOk(object arg)
        {
            _bApplyValues = true;
            Window.Close();
        }

        public ICommand CancelCommand { private set; get; }
        public void OnCancel(object arg)
        {
            _bApplyValues = false;
            Window.Close();
        }

        /// <summary>
        /// Publishes the wizard's outcome. With no run yet it stores an empty collection; after
        /// Cancel, or any close without OK, it empties the existing rows; after OK it keeps them.
        /// The same instance is then stored under the halls result key.
        /// </summary>
        public void OnClose()
        {
            if (_results == null)
            {
                _results = new ObservableCollection<MCSettings.Models.WizardResults>();
            }
            else
            {
                if (!_bApplyValues)
                {
                    _results.Clear();
                }
            }

            _myMC.ConfigSaver.addSavedObject("DigHallsWizardResult", _results);
        }

        //Inicia array de valores con valores actuales de la controladora
        private void getParameters()
        {
            // Loads the defaults: 40 for CurrentUsed, and the device's current duration written
            // back through MaxTestTime so the binding is notified. If reading the duration fails,
            // the error dialog shows the message and MaxTestTime is not set.
            try
            {
                CurrentUsed = 40;
                MaxTestTime = _digitalHallsTest.GetTestDuration();
            }
            catch (Exception e)
            {
                MCManagerClass.ShowError(e.Message);
            }
        }

        /// <summary>
        /// Runs on the worker thread. The status handler is attached before Run so that updates
        /// during the test reach the status line. The percentage and duration are then pushed to
        /// the test and Run is called.
        /// </summary>
        private void WorkerDoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                ((MCLIB_NET.ITest)_digitalHallsTest).AttachTestStatusEventHandler((UInt32 newTestStatus) =>
                {
                    switch (newTestStatus)
                    {
                        case TEST_STATUS_PREPARING:
                            updateStatusMessage(null, "Preparing test ...");
                            break;
                        case TEST_STATUS_RUNNING:
                        case SINCOS_CALIBRATION_TEST_STATUS_COLLECTING_SENSOR_DATA:
                            updateStatusMessage(null, "Collecting data from motor movements ...");
                            break;
                        // Any status code not listed, including other codes from the same
                        // facilities, marks the status as an error.
                        default:
                            updateStatusMessage(true, "Unknown test state");
                            break;
                    }
                });

                _digitalHallsTest.SetRatedVoltagePercentageUsed(_u8CurrentUsed);
                // MaxTestTime reads the duration back from the test, so this re-sends the device's
                // current value before running.
                _digitalHallsTest.SetTestDuration(MaxTestTime);
                ((MCLIB_NET.ITest)_digitalHallsTest).Run();

                // Reached only when Run returns without throwing; any exception goes to the catch
                // instead, which shows its message as an error.
                updateStatusMessage(false, "Test finished successfully!");

                // The rows are built on the UI thread because the ObservableCollection is bound to
                // the view. Invoke waits for the delegate to finish, so _bEnable is set before the
                // worker completes.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(() =>
                    {
                        if (_results == null)
                        {
                            _results = new ObservableCollection<MCSettings.Models.WizardResults>();
                        }
                        else
                        {
                            // The existing collection is cleared rather than replaced, so the view
                            // keeps its binding to the same instance.
                            _results.Clear();
                        }

                        //Get proposals
                        List<MCLIB_NET.tProposedObjectManaged> proposedObjects =
                            ((MCLIB_NET.IObjectsTest)_digitalHallsTest).ProposedObjects;

                        // Exactly two proposals are expected: index 0 holds the polarity and index
                        // 1 the offset. Any other count adds no rows and leaves _bEnable
                        // unchanged.
                        if (proposedObjects.Count == 2)
                        {
                            //Encoder 1
                            MCManager.Models.MCObject motorSensorOffsetObj = _myMC.getObjectByIndex(
                                proposedObjects[0].u32ObjectIndex.ToString(),
                                proposedObjects[0].u8ObjectSubindex.ToString());
                            // The current value is read from the controller's object at the
                            // proposal's index and subindex and converted by DataConverter. The
                            // proposal is narrowed with a byte cast, which by default keeps only
                            // the low eight bits, so an i64ObjectValue of 257 becomes 1.
                            byte originalEncoderPolarity = DataConverter.getNumericValueU8(motorSensorOffsetObj.SyncValue);
                            byte proposedEncoderPolarity = (byte)proposedObjects[0].i64ObjectValue;
                            _results.Add(new MCSettings.Models.WizardResults(
                                getPolarityFromValue(originalEncoderPolarity),
                                getPolarityFromValue(proposedEncoderPolarity),
                                motorSensorOffsetObj.Name));

                            //Encoder 2
                            MCManager.Models.MCObject motorSensorOffsetEncObj = _myMC.getObjectByIndex(
                                proposedObjects[1].u32ObjectIndex.ToString(),
                                proposedObjects[1].u8ObjectSubindex.ToString());
                            byte originalEncodeOffset = DataConverter.getNumericValueU8(motorSensorOffsetEncObj.SyncValue);
                            // Both offset values go through getOffsetFromValue, so the row shows
                            // angles rather than raw bytes.
                            byte proposedEncodeOffset = (byte)proposedObjects[1].i64ObjectValue;
                            _results.Add(new MCSettings.Models.WizardResults(
                                getOffsetFromValue(originalEncodeOffset),
                                getOffsetFromValue(proposedEncodeOffset),
                                motorSensorOffsetEncObj.Name));

                            _bEnable = true;
                        }
                    }));
            }
            catch (Exception error)
            {
                // A failure clears the flag so that rows from an earlier run are not revealed, and
                // the exception text becomes the error status.
                _bEnable = false;
                updateStatusMessage(true, error.Message);
            }
        }

        /// <summary>
        /// Maps the polarity byte to a label: 0 is Inverted and 1 is Standard; any other value
        /// yields no text.
        /// </summary>
        private String getPolarityFromValue(Byte dh_polarity)
        {
            switch (dh_polarity)
            {
                case 0:
                    return sCPolarityInverted;
                case 1:
                    return sCPolarityStandard;
                default:
                    return "";
            }
        }

        /// <summary>
        /// Folds the value into 0..6 by subtracting 6 while it exceeds 6, then multiplies by 60 and
        /// appends a degree sign. For example, 8 becomes 2 and then 120º, 6 stays 6 and gives 360º,
        /// and 0 gives 0º.
        /// </summary>
        private String getOffsetFromValue(Byte value)
        {
            Byte cleanValue = value;
            while (cleanValue > 6)
            {
                cleanValue -= 6;
            }
            return (cleanValue*60).ToString()+"º";
        }

        //Action for finishing the worker work
        private void WorkerWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            //Executed when action finishes to update UI components
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                new Action(() =>
                {
                    // Runs on the UI thread whatever the outcome and returns the buttons to the
                    // idle state. Results are revealed only if the worker set _bEnable.
                    StopEnabled = false;
                    StartEnabled = true;
                    EnableButtons(true);
                    if (_bEnable)
                    {
                        ShowResults();
                    }
                }));
        }

        /// <summary>
        /// Called both from the worker and from the test's status callback. The text goes through
        /// ErrorManager formatting whether or not it reports an error.
        /// </summary>
        private void updateStatusMessage(Boolean? bErrorFound, String msg)
        {
            ErrorFound = bErrorFound;
            StatusMessage = ErrorManager.GetFormattedErrorMessage(msg);
        }

        private void EnableButtons(Boolean bButtonsEnabled)
        {
            ButtonsEnabled = bButtonsEnabled;
        }

        /// <summary>
        /// Results was filled in place, so its notification is raised again to make the view pick
        /// up the rows.
        /// </summary>
        private void ShowResults()
        {
            ResultsVisible = Visibility.Visible;
            OnPropertyChanged("Results");
        }
    }
    /// <summary>
    /// Follows the same workflow as the digital halls wizard, but its test proposes a single
    /// swap-mode object, shown through getSwapModeString, and CurrentUsed defaults to 25.
    /// </summary>
    public class CheckEncoderPolarityViewModel : ViewModelBase
    {
        #region Attributes and constants
        private readonly IRegionManager _regionManager;
        private MCManagerClass _mcManager;
        private MotionController _myMC;

        //Modifiable attributes
        private Byte _u8CurrentUsed;
        private Boolean _bStartEnabled;
        private Boolean _bStopEnabled;
        private Boolean _bButonsEnabled;
        private Boolean? _bErrorFound;
        private String _sStatusMessage;
        private SolidColorBrush _baseBrush;
        private ObservableCollection<MCSettings.Models.WizardResults> _results;
        private Visibility _resultsVisible;
        /// <summary>
        /// Runs the encoder polarity test off the UI thread, wired the same way as the halls
        /// worker.
        /// </summary>
        private BackgroundWorker _bWorkerSwapMode;
        private RadWindow _window;
        private Boolean _bEnable;
        MCLIB_NET.EncoderPolarityTest _encoderPolarityTest;

        /// <summary>
        /// Same status encoding as the halls wizard, but there is no sin/cos calibration case here,
        /// so that code would fall into the unknown-state branch.
        /// </summary>
        const UInt32 TEST_STATUS_FACILITY_MASK = 0xF0000000;
        const UInt32 FACILITY_GENERIC_TEST_STATUS = 0x10000000;
        const UInt32 TEST_STATUS_PREPARING = (FACILITY_GENERIC_TEST_STATUS | 0x00000001);
        const UInt32 TEST_STATUS_RUNNING = (FACILITY_GENERIC_TEST_STATUS | 0x00000002);
        #endregion

        public CheckEncoderPolarityViewModel()
        {
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            _mcManager = MCManagerClass.Instance;

            //Get current Motor Controller
            _myMC = _mcManager.getOnlineMCByName(_mcManager.CurrentDriveInfo.Name);
            _myMC.WizardWindowOpen = true;

            // Fetched from the first channel at the controller's node before getParameters runs,
            // because getParameters reads the duration through it.
            _encoderPolarityTest = _myMC.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID((Byte)_myMC.OnlineInfo.NodeID).EncoderPolarityTest;

            //Setear parametros actuales
            getParameters();
            ResultsVisible = Visibility.Collapsed;

            _baseBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#575859");
            ErrorFound = null;
            StatusMessage = "Not started";
            StartEnabled = true;
            StopEnabled = false;
            ButtonsEnabled = true;

            _bWorkerSwapMode = new BackgroundWorker();
            _bWorkerSwapMode.DoWork += new DoWorkEventHandler(this.WorkerDoWork);
            _bWorkerSwapMode.WorkerSupportsCancellation = true;
            _bWorkerSwapMode.RunWorkerCompleted +=
                new RunWorkerCompletedEventHandler(this.WorkerWorkCompleted);

            StartTimerCommand = new DelegateCommand<object>(OnStartTimer);
            StopTimerCommand = new DelegateCommand<object>(OnStopTimer);
            OkCommand = new DelegateCommand<object>(OnOk);
            CancelCommand = new DelegateCommand<object>(OnCancel);
            _myMC.WizardCloseCommand = CancelCommand;
        }

        public RadWindow Window
        {
            get { return _window; }
            set { _window = value; }
        }

        public Byte CurrentUsed
        {
            set
            {
                _u8CurrentUsed = value;
                if (_u8CurrentUsed < 0) _u8CurrentUsed = 0;
                OnPropertyChanged("CurrentUsed");
            }
            get { return _u8CurrentUsed; }
        }

        public UInt32 MaxTestTime
        {
            set
            {
                try
                {
                    _encoderPolarityTest.SetTestDuration(value);
                }
                catch
                {
                }
                OnPropertyChanged("MaxTestTime");
            }
            get
            {
                return _encoderPolarityTest.GetTestDuration();
            }
        }

        public Boolean StartEnabled
        {
            set
            {
                _bStartEnabled = value;
                OnPropertyChanged("StartEnabled");
                OnPropertyChanged("StartButtonVisible");
            }
            get { return _bStartEnabled; }
        }

        public Visibility StartButtonVisible
        {
            get
            {
                if (_bStartEnabled)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        public Boolean StopEnabled
        {
            set
            {
                _bStopEnabled = value;
                OnPropertyChanged("StopEnabled");
                OnPropertyChanged("StopButtonVisible");
            }
            get { return _bStopEnabled; }
        }

        public Visibility StopButtonVisible
        {
            get
            {
                if (_bStopEnabled)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        public Boolean ButtonsEnabled
        {
            set
            {
                _bButonsEnabled = value;
                OnPropertyChanged("ButtonsEnabled");
            }
            get { return _bButonsEnabled; }
        }

        public Boolean? ErrorFound
        {
            set
            {
                _bErrorFound = value;
                OnPropertyChanged("ErrorFound");
                OnPropertyChanged("StatusColor");
            }
            get { return _bErrorFound; }
        }

        public String StatusMessage
        {
            set
            {
                _sStatusMessage = value;
                OnPropertyChanged("StatusMessage");
            }
            get { return _sStatusMessage; }
        }

        /// <summary>
        /// Same three-way brush choice as the halls dialog.
        /// </summary>
        public Brush StatusColor
        {
            get
            {
                if (null != _bErrorFound)
                {
                    if ((bool)_bErrorFound)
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

        public ObservableCollection<MCSettings.Models.WizardResults> Results
        {
            set
            {
                _results = value;
                OnPropertyChanged("Results");
            }
            get { return _results; }
        }

        public Visibility ResultsVisible
        {
            set
            {
                _resultsVisible = value;
                OnPropertyChanged("ResultsVisible");
            }
            get { return _resultsVisible; }
        }

        public ICommand StartTimerCommand { private set; get; }
        /// <summary>
        /// Same guard as the halls dialog: pressing Start while the worker is busy only changes the
        /// button flags.
        /// </summary>
        public void OnStartTimer(object arg)
        {
            StartEnabled = false;
            StopEnabled = true;
            ResultsVisible = Visibility.Collapsed;

            if (!_bWorkerSwapMode.IsBusy)
            {
                _bWorkerSwapMode.RunWorkerAsync();
            }
        }

        public ICommand StopTimerCommand { private set; get; }
        /// <summary>
        /// Unlike the halls dialog, this stops the test object cached in the constructor; a failure
        /// is shown in an error dialog.
        /// </summary>
        public void OnStopTimer(object arg)
        {
            try
            {
                ((MCLIB_NET.ITest)_encoderPolarityTest).Stop();
            }
            catch (Exception e)
            {
                MCManagerClass.ShowError(e.Message);
            }
        }

        public ICommand OkCommand { private set; get; }
        Boolean _bApplyValues;
        public void OnOk(object arg)
        {
            _bApplyValues = true;
            Window.Close();
        }

        public ICommand CancelCommand { private set; get; }
        public void OnCancel(object arg)
        {
            _bApplyValues = false;
            Window.Close();
        }

        /// <summary>
        /// Same outcome rules as the halls dialog, stored under the encoder result key: rows
        /// survive only after OK.
        /// </summary>
        public void OnClose()
        {
            if (_results == null)
            {
                _results = new ObservableCollection<MCSettings.Models.WizardResults>();
            }
            else
            {
                if (!_bApplyValues)
                {
                    _results.Clear();
                }
            }

            _myMC.ConfigSaver.addSavedObject("DigEncoderWizardResult", _results);
        }

        //Inicia array de valores con valores actuales de la controladora
        private void getParameters()
        {
            try
            {
                // A lower default percentage than the halls wizard's 40.
                CurrentUsed = 25;
                MaxTestTime = _encoderPolarityTest.GetTestDuration();
            }
            catch (Exception e)
            {
                MCManagerClass.ShowError(e.Message);
            }
        }

        /// <summary>
        /// Mirrors the halls worker: attach the status handler, set the percentage and duration,
        /// run, then convert the proposal into a row on the UI thread.
        /// </summary>
        private void WorkerDoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                ((MCLIB_NET.ITest)_encoderPolarityTest).AttachTestStatusEventHandler((UInt32 newTestStatus) =>
                {
                    switch (newTestStatus)
                    {
                        case TEST_STATUS_PREPARING:
                            updateStatusMessage(null, "Preparing test ...");
                            break;
                        case TEST_STATUS_RUNNING:
                            updateStatusMessage(null, "Collecting data from motor movements ...");
                            break;
                        default:
                            updateStatusMessage(true, "Unknown test state");
                            break;
                    }
                });

                _encoderPolarityTest.SetRatedVoltagePercentageUsed(_u8CurrentUsed);
                _encoderPolarityTest.SetTestDuration(MaxTestTime);
                ((MCLIB_NET.ITest)_encoderPolarityTest).Run();

                updateStatusMessage(false, "Test finished successfully!");

                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(() =>
                    {
                        if (_results == null)
                        {
                            _results = new ObservableCollection<MCSettings.Models.WizardResults>();
                        }
                        else
                        {
                            _results.Clear();
                        }

                        //Get proposals
                        List<MCLIB_NET.tProposedObjectManaged> proposedObjects =
                            ((MCLIB_NET.IObjectsTest)_encoderPolarityTest).ProposedObjects;

                        // Exactly one proposal, the swap mode, is expected. Any other count leaves
                        // the rows empty and _bEnable unchanged.
                        if (proposedObjects.Count == 1)
                        {
                            //Swap mode
                            MCManager.Models.MCObject swapModeObj = _myMC.getObjectByIndex(
                                proposedObjects[0].u32ObjectIndex.ToString(),
                                proposedObjects[0].u8ObjectSubindex.ToString());
                            // The current value is read from the controller's object at the
                            // proposal's index and subindex; the proposal is narrowed to a byte.
                            byte originalSwapMode = DataConverter.getNumericValueU8(swapModeObj.SyncValue);
                            byte proposedSwapMode = (byte)proposedObjects[0].i64ObjectValue;
                            _results.Add(new MCSettings.Models.WizardResults(
                                getSwapModeString(originalSwapMode),
                                getSwapModeString(proposedSwapMode),
                                swapModeObj.Name));

                            _bEnable = true;
                        }
                    }));
            }
            catch (Exception error)
            {
                // Any failure keeps the results hidden at completion and shows the exception text
                // as an error.
                _bEnable = false;
                updateStatusMessage(true, error.Message);
            }
        }

        //Action for finishing the worker work
        private void WorkerWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            //Executed when action finishes to update UI components
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                new Action(() =>
                {
                    // Back on the UI thread, the buttons return to idle whatever the outcome; the
                    // result row is shown only if _bEnable was set.
                    StopEnabled = false;
                    StartEnabled = true;
                    EnableButtons(true);
                    if (_bEnable)
                    {
                        ShowResults();
                    }
                }));
        }

        private void updateStatusMessage(Boolean? bErrorFound, String msg)
        {
            ErrorFound = bErrorFound;
            StatusMessage = ErrorManager.GetFormattedErrorMessage(msg);
        }

        private void EnableButtons(Boolean bButtonsEnabled)
        {
            ButtonsEnabled = bButtonsEnabled;
        }

        //Auxiliary functions
        private Byte getSwapModeByte(String sSwapMode)
        {
            // Inverse of getSwapModeString for the two known labels; any other text maps to 0x01,
            // the Inverted value.
            switch (sSwapMode)
            {
                case "Standard":
                    return 0x00;
                case "Inverted":
                    return 0x01;
            }
            return 0x01;
        }

        /// <summary>
        /// Here 0 means Standard and 1 means Inverted, the reverse of the halls polarity mapping.
        /// Other bytes are shown with their number, so 2 gives Invalid value: 2.
        /// </summary>
        private String getSwapModeString(byte swap_mode)
        {
            switch (swap_mode)
            {
                case 0x00:
                    return "Standard";
                case 0x01:
                    return "Inverted";
                default:
                    return "Invalid value: " + swap_mode;
            }
        }

        /// <summary>
        /// Raises Results again because the worker's dispatcher call filled the collection in
        /// place.
        /// </summary>
        private void ShowResults()
        {
            ResultsVisible = Visibility.Visible;
            OnPropertyChanged("Results");
        }
    }
}
