/*
 * Runs a SinCos encoder calibration wizard for the online motion controller and exposes bindable
 * state, commands and chart series to a window. Start resets the charts and runs the device's
 * calibration test on a BackgroundWorker. The worker first attaches handlers for status changes,
 * raw sensor samples and the ideal and estimated parameter reports, then pushes the chosen voltage
 * percentage and duration and calls Run. Raw samples are buffered and flushed to the plotted
 * series on the UI dispatcher, while the ideal circle, its tolerance rings and a corrected trace
 * are computed from the reported parameters. After a successful run the four proposed objects
 * become result rows, and closing the window stores either those rows or an empty list, depending
 * on whether OK was chosen.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Practices.Prism.Commands;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;
using Microsoft.Practices.Prism.Regions;
using CommonServiceLocator;
using MCManager;
using MCManager.Models;
using MCManager.Models.Chart;
using MCSettings.Models;
using System.Windows.Input;
using MCLIB_NET;

namespace MCSettings.ViewModels
{
    /// <summary>
    /// The constructor resolves the controller and its calibration test right away, so an online
    /// controller matching the current drive name must exist when this view model is created.
    /// </summary>
    public class CalibrateSinCosWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Selects the top four bits of a status word, which hold the facility; each status code
        /// below is a facility value plus a small sequence number.
        /// </summary>
        private const UInt32 TEST_STATUS_FACILITY_MASK = 0xF0000000;

        /// <summary>
        /// Generic facility. Its first code is the preparing status, on which the status handler
        /// restarts the stopwatch and empties the sample buffer.
        /// </summary>
        private const UInt32 FACILITY_GENERIC_TEST_STATUS = 0x10000000;
        private const UInt32 TEST_STATUS_PREPARING = FACILITY_GENERIC_TEST_STATUS + 1;

        /// <summary>
        /// Calibration-specific facility. The three codes below are its collecting, processing and
        /// verifying phases, and the status handler maps each one to a status message.
        /// </summary>
        private const UInt32 FACILITY_SINCOS_CALIBRATION_TEST_STATUS = 0x20000000;
        private const UInt32 SINCOS_CALIBRATION_TEST_STATUS_COLLECTING_SENSOR_DATA = FACILITY_SINCOS_CALIBRATION_TEST_STATUS + 1;
        private const UInt32 SINCOS_CALIBRATION_TEST_STATUS_PROCESSING_SENSOR_DATA = FACILITY_SINCOS_CALIBRATION_TEST_STATUS + 2;
        private const UInt32 SINCOS_CALIBRATION_TEST_STATUS_VERIFYING_CALCULATED_VALUES = FACILITY_SINCOS_CALIBRATION_TEST_STATUS + 3;

        #region Variables
        private readonly IRegionManager _regionManager;
        private MCManagerClass _mcManager;
        private MCManager.Models.MotionController _myMC;

        /// <summary>
        /// Measures the time since the last flush of buffered samples to the chart. It is restarted
        /// by the preparing and verifying statuses and after each flush.
        /// </summary>
        private Stopwatch _stopwatch = new Stopwatch();

        private bool _bStartEnabled;
        private bool _bStopEnabled;
        private bool _bButonsEnabled;
        /// <summary>
        /// Three-state result flag: null is neutral, true is error and false is success.
        /// StatusColor maps these states to brushes.
        /// </summary>
        private bool? _bErrorFound;
        private String _sStatusMessage;
        /// <summary>
        /// Neutral status brush, used by StatusColor while ErrorFound is null.
        /// </summary>
        private SolidColorBrush _baseBrush;

        private ObservableCollection<WizardResults> _results;
        private Visibility _resultsVisible;

        /// <summary>
        /// Runs the calibration off the UI thread. Its completion handler re-enables Start and
        /// decides whether to show results.
        /// </summary>
        private BackgroundWorker _bWorkerAutoCalibrateSinCos;

        private RadWindow _window;
        /// <summary>
        /// Set to true on the UI thread only when a run yields exactly four proposed objects, and
        /// set to false when the run throws. The completion handler reads it to decide whether the
        /// results appear.
        /// </summary>
        private bool _bEnable;

        /// <summary>
        /// Ideal circle points in device units. CalculateIdealSinCosChart rebuilds them and
        /// PaintIdealSinCosChart copies them into the chart series.
        /// </summary>
        private ObservableCollection<SinCosValue> _idealSinCosValues;

        /// <summary>
        /// Rings at the ideal amplitude plus and minus the tolerance percentage, filled by
        /// CalculateTolranceSinCosChart and copied to the chart by PaintToleranceSinCosChart.
        /// </summary>
        private ObservableCollection<SinCosValue> _outterSinCosToleranceValues;
        private ObservableCollection<SinCosValue> _innerSinCosToleranceValues;

        /// <summary>
        /// Plotted raw samples. This collection is changed only inside dispatcher calls, so chart
        /// bindings see changes on the UI thread.
        /// </summary>
        private RadObservableCollection<ChartPoint> _sinCosChartValues;
        /// <summary>
        /// Buffer that the sample handler fills off the UI thread. It is flushed in batches into
        /// _sinCosChartValues.
        /// </summary>
        private RadObservableCollection<ChartPoint> _sinCosChartValuesToAdd;
        private RadObservableCollection<ChartPoint> _idealSinCosChartValues;

        private RadObservableCollection<ChartPoint> _outterSinCosToleranceChartValues;
        private RadObservableCollection<ChartPoint> _innerSinCosToleranceChartValues;
        /// <summary>
        /// Raw plotted points after correction by the estimated gains and offsets.
        /// </summary>
        private RadObservableCollection<ChartPoint> _theoreticalSinCosToleranceChartValues;

        private SinCosCalibrationTest _sinCosCalibrationTest;

        /// <summary>
        /// Most recent ideal parameters reported by the test. The tolerance rings are computed from
        /// these stored values rather than from arguments.
        /// </summary>
        private double _dIdealAmplitude;
        private double _dIdealOffset;

        /// <summary>
        /// Set by OK and cleared by Cancel. OnClose uses it to decide whether the result rows are
        /// kept.
        /// </summary>
        private bool _bApplyValues;
        #endregion

        #region AccessMethods
        public RadWindow Window
        {
            get { return _window; }
            set { _window = value; }
        }

        public bool StartEnabled
        {
            get { return _bStartEnabled; }
            set
            {
                _bStartEnabled = value;
                OnPropertyChanged("StartEnabled");
                OnPropertyChanged("StartButtonVisible");
            }
        }

        /// <summary>
        /// Builds a new brush on every read at 70 % opacity. The cast requires the configuration
        /// value under this key to be a Color.
        /// </summary>
        public Brush LegendBackground
        {
            get
            {
                return new SolidColorBrush()
                {
                    Opacity = 0.7,
                    Color = (Color)(ConfigParametersManager.Instance.GetValue("chart_overlay_background_color"))
                };
            }
        }

        public Visibility StartButtonVisible
        {
            // Visibility is derived from StartEnabled, which is why the StartEnabled setter also
            // raises this property.
            get { return (StartEnabled == true ? Visibility.Visible : Visibility.Collapsed); }
        }

        public bool StopEnabled
        {
            get { return _bStopEnabled; }
            set
            {
                _bStopEnabled = value;
                OnPropertyChanged("StopEnabled");
                OnPropertyChanged("StopButtonVisible");
            }
        }

        public Visibility StopButtonVisible
        {
            get { return (StopEnabled == true ? Visibility.Visible : Visibility.Collapsed); }
        }

        public bool ButtonsEnabled
        {
            get { return _bButonsEnabled; }
            set
            {
                _bButonsEnabled = value;
                OnPropertyChanged("ButtonsEnabled");
            }
        }

        public bool? ErrorFound
        {
            get { return _bErrorFound; }
            set
            {
                _bErrorFound = value;
                OnPropertyChanged("ErrorFound");
                OnPropertyChanged("StatusColor");
            }
        }

        public String StatusMessage
        {
            get { return _sStatusMessage; }
            set
            {
                _sStatusMessage = value;
                OnPropertyChanged("StatusMessage");
            }
        }

        /// <summary>
        /// Returns the error brush for true, the success brush for false and the neutral base brush
        /// for null.
        /// </summary>
        public Brush StatusColor
        {
            get
            {
                if ((ErrorFound != null) && (ErrorFound == true))
                    return LayoutValues.WizardErrorBrush;
                if ((ErrorFound != null) && (ErrorFound == false))
                    return LayoutValues.WizardSuccessBrush;

                return _baseBrush;
            }
        }

        public ObservableCollection<WizardResults> Results
        {
            get { return _results; }
            set 
            { 
                _results = value;
                OnPropertyChanged("Results");
            }
        }

        public Visibility ResultsVisible 
        {
            get
            {
                return _resultsVisible;
            }
            set
            {
                _resultsVisible = value;

                OnPropertyChanged("ResultsVisible");
                OnPropertyChanged("IsApplyButtonEnabled");
            }
        }

        /// <summary>
        /// Apply is enabled exactly while the results are visible, which is why the ResultsVisible
        /// setter also raises this property.
        /// </summary>
        public bool IsApplyButtonEnabled
        {
            get
            {
                return (ResultsVisible == Visibility.Visible ? true : false);
            }
        }

        public RadObservableCollection<ChartPoint> SinCosChartValues
        {
            get { return _sinCosChartValues; }
            set
            {
                _sinCosChartValues = value;
                OnPropertyChanged("SinCosChartValues");
            }
        }

        public RadObservableCollection<ChartPoint> IdealSinCosChartValues
        {
            get { return _idealSinCosChartValues; }
            set
            {
                _idealSinCosChartValues = value;
                OnPropertyChanged("IdealSinCosChartValues");
            }
        }

        public RadObservableCollection<ChartPoint> OutterSinCosToleranceChartValues
        {
            get { return _outterSinCosToleranceChartValues; }
            set
            {
                _outterSinCosToleranceChartValues = value;
                OnPropertyChanged("OutterSinCosToleranceChartValues");
            }
        }

        public RadObservableCollection<ChartPoint> InnerSinCosToleranceChartValues
        {
            get { return _innerSinCosToleranceChartValues; }
            set
            {
                _innerSinCosToleranceChartValues = value;
                OnPropertyChanged("InnerSinCosToleranceChartValues");
            }
        }

        public RadObservableCollection<ChartPoint> TheoreticalSinCosToleranceChartValues
        {
            get { return _theoreticalSinCosToleranceChartValues; }
            set
            {
                _theoreticalSinCosToleranceChartValues = value;
                OnPropertyChanged("TheoreticalSinCosToleranceChartValues");
            }
        }

        /// <summary>
        /// Reads and writes go directly to the calibration test object. An exception from the
        /// setter is discarded and the notification is still raised, so a bound control re-reads
        /// the getter and shows the value the test object holds.
        /// </summary>
        public UInt32 TestDuration
        {
            get
            {
                return _sinCosCalibrationTest.GetTestDuration();
            }
            set
            {
                try
                {
                    _sinCosCalibrationTest.SetTestDuration(value);
                }
                catch{}
                OnPropertyChanged("TestDuration");
            }
        }

        /// <summary>
        /// Both bounds come from fields of the test object. getParameters raises their
        /// notifications once that object is assigned.
        /// </summary>
        public UInt32 MinTestDuration
        {
            get { return _sinCosCalibrationTest.u32MinTestDuration; }
        }

        public UInt32 MaxTestDuration
        {
            get { return _sinCosCalibrationTest.u32MaxTestDuration; }
        }

        /// <summary>
        /// Backed by the test object's rated voltage percentage. A rejected value is handled as in
        /// TestDuration: the exception is dropped and the notification still fires.
        /// </summary>
        public byte RatedCurrentPercentageUsed
        {
            get
            {
                return _sinCosCalibrationTest.GetRatedVoltagePercentageUsed();
            }
            set
            {
                try
                {
                    _sinCosCalibrationTest.SetRatedVoltagePercentageUsed(value);
                }
                catch{}
                OnPropertyChanged("RatedCurrentPercentageUsed");
            }
        }

        public uint MinRatedCurrentPercentageUsed
        {
            get { return _sinCosCalibrationTest.u8MinRatedVoltagePercentageUsed; }
        }

        public uint MaxRatedCurrentPercentageUsed
        {
            get { return _sinCosCalibrationTest.u8MaxRatedVoltagePercentageUsed; }
        }
        #endregion

        #region Command Methods
        #region StartTimer

        public ICommand StartTimerCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Swaps the Start and Stop buttons, hides earlier results and clears every chart series
        /// before the worker begins, so a new run starts from empty plots.
        /// </summary>
        public void OnStartTimer(object arg)
        {
            StartEnabled = false;
            StopEnabled = true;

            ResultsVisible = Visibility.Collapsed;

            ResetCharts();

            // RunWorkerAsync throws if the worker is already running, so the call is skipped while
            // it is busy.
            if (!(_bWorkerAutoCalibrateSinCos.IsBusy))
                _bWorkerAutoCalibrateSinCos.RunWorkerAsync();
        }

        #endregion

        #region StopTimer

        public ICommand StopTimerCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Resolves the calibration test through channel 0 and the controller's node ID, the same
        /// path the constructor uses, and asks it to stop. Any exception is shown in an error
        /// dialog instead of being thrown.
        /// </summary>
        public void OnStopTimer(object arg)
        {
            try
            {
                _myMC.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(_myMC.OnlineInfo.NodeID).SinCosCalibrationTest.Stop();
            }
            catch (Exception ex)
            {
                MCManagerClass.ShowError("Error", ex.Message);
            }
        }
        #endregion

        #region Ok

        public ICommand OkCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Marks the results for keeping before closing. OnClose reads the flag afterwards.
        /// </summary>
        public void OnOk(object arg)
        {
            _bApplyValues = true;

            Window.Close();
        }

        #endregion

        #region Cancel

        public ICommand CancelCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Also used as the controller's wizard close command, so closing from that path discards
        /// the results.
        /// </summary>
        public void OnCancel(object arg)
        {
            _bApplyValues = false;

            Window.Close();
        }
        #endregion
        #endregion

        #region Events
        /// <summary>
        /// Stops any running test, then saves the result list under a fixed key. If no run ever
        /// produced results, an empty list is saved.
        /// </summary>
        public void OnClose()
        {
            OnStopTimer(null);

            if (_results == null)
                _results = new ObservableCollection<WizardResults>();
            else
            {
                // Without OK, the rows are cleared in place, so the saved object is an empty list
                // rather than the proposed values.
                if (!_bApplyValues)
                    _results.Clear();
            }

            _myMC.ConfigSaver.addSavedObject("AutoCalibrateSinCosWizardResults", _results);
        }
        #endregion

        #region Methods
        public CalibrateSinCosWindowViewModel()
        {
            // The region manager is fetched from the service locator here; no other member of this
            // class uses it.
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();

            _mcManager = MCManagerClass.Instance;
            // Finds the online controller whose name matches the current drive and marks its
            // wizard as open.
            _myMC = _mcManager.getOnlineMCByName(_mcManager.CurrentDriveInfo.Name);
            _myMC.WizardWindowOpen = true;

            // This must be assigned before getParameters, because those notifications make bound
            // controls read the limits and current values from this object.
            _sinCosCalibrationTest = _myMC.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(_myMC.OnlineInfo.NodeID).SinCosCalibrationTest;
            
            getParameters();

            ResultsVisible = Visibility.Collapsed;
            // Neutral status brush, used while no result has been reported.
            _baseBrush = (SolidColorBrush)(new BrushConverter().ConvertFrom("#575859"));
            
            ErrorFound = null;
            StatusMessage = "Not started";

            StartEnabled = true;
            StopEnabled = false;
            ButtonsEnabled = true;

            // Wires the worker's work and completion handlers. Completion runs whether the work
            // succeeded or caught an error.
            _bWorkerAutoCalibrateSinCos = new BackgroundWorker();
            _bWorkerAutoCalibrateSinCos.DoWork += new DoWorkEventHandler(AutoCalibrateSinCosWorkerDoWork);
            _bWorkerAutoCalibrateSinCos.WorkerSupportsCancellation = true;
            _bWorkerAutoCalibrateSinCos.RunWorkerCompleted += new RunWorkerCompletedEventHandler(AutoCalibrateSinCosWorkerWorkCompleted);

            _stopwatch = new Stopwatch();

            StartTimerCommand = new DelegateCommand<object>(OnStartTimer);
            StopTimerCommand = new DelegateCommand<object>(OnStopTimer);
            OkCommand = new DelegateCommand<object>(OnOk);
            CancelCommand = new DelegateCommand<object>(OnCancel);

            // Gives the controller a close command with Cancel semantics, so an external close
            // does not keep the results.
            _myMC.WizardCloseCommand = CancelCommand;

            // Created here rather than in ResetCharts, which clears this buffer and so needs it to
            // exist. The plotted series stay null until the first Start.
            _sinCosChartValuesToAdd = new RadObservableCollection<ChartPoint>();
        }

        /// <summary>
        /// Raises change notifications for the limits first, then the current values, so bound
        /// range controls know their bounds before the value is read.
        /// </summary>
        private void getParameters()
        {
            OnPropertyChanged("MinRatedCurrentPercentageUsed");
            OnPropertyChanged("MaxRatedCurrentPercentageUsed");
            OnPropertyChanged("RatedCurrentPercentageUsed");

            OnPropertyChanged("MinTestDuration");
            OnPropertyChanged("MaxTestDuration");
            OnPropertyChanged("TestDuration");
        }

        /// <summary>
        /// Runs on the worker thread. It attaches the test's callbacks, configures and runs the
        /// test, then builds results on the UI thread. Any exception becomes an error status and
        /// disables the result display.
        /// </summary>
        private void AutoCalibrateSinCosWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Maps each reported status to a message. The preparing status also restarts the
                // flush timer and drops buffered samples left from before the run. Any code not
                // listed here is reported as an error status.
                _sinCosCalibrationTest.AttachTestStatusEventHandler(delegate(UInt32 newTestStatus)
                {
                    switch (newTestStatus)
                    {
                        case TEST_STATUS_PREPARING:
                            this.updateStatusMessage(null, "Preparing test ...");
                            _stopwatch.Restart();
                            _sinCosChartValuesToAdd.Clear();
                            break;
                        case SINCOS_CALIBRATION_TEST_STATUS_COLLECTING_SENSOR_DATA:
                            this.updateStatusMessage(null, "Collecting SinCos sensor data from motor movements ...");
                            break;
                        case SINCOS_CALIBRATION_TEST_STATUS_PROCESSING_SENSOR_DATA:
                            this.updateStatusMessage(null, "Processing the collected SinCos sensor data ...");
                            break;
                        case SINCOS_CALIBRATION_TEST_STATUS_VERIFYING_CALCULATED_VALUES:
                            this.updateStatusMessage(null, "Moving motor to verify the new SinCos calibration parameters ...");

                            // Before the verification movement, the plotted raw points are cleared
                            // on the UI thread, so the chart shows only samples from the motion
                            // with the new parameters.
                            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                _sinCosChartValues.Clear();
                                OnPropertyChanged("SinCosChartValues");
                            }));

                            _stopwatch.Restart();
                            _sinCosChartValuesToAdd.Clear();
                            break;
                        default:
                            this.updateStatusMessage(true, "Unknown test state");
                            break;
                    }
                });

                // Each raw sample pair becomes a point with sine on X and cosine on Y. The points
                // are buffered and flushed in batches instead of being added to the bound series
                // one by one.
                _sinCosCalibrationTest.AttachRealSinCosDataReceivedEventHandler(
                    delegate(Int16 sinusValue, Int16 cosinusValue)
                    {
                        ChartPoint p = new ChartPoint(sinusValue, cosinusValue);
    
                        _sinCosChartValuesToAdd.Add(p);

                        // The flush interval grows with the plotted count, capped at 500 ms. With
                        // no points plotted, any elapsed millisecond triggers a flush. With 400
                        // points the threshold is 200 ms, and from 1000 points on it stays at 500
                        // ms.
                        if (_stopwatch.ElapsedMilliseconds > Math.Min(500, (_sinCosChartValues.Count > 0 ? _sinCosChartValues.Count / 2 : 0)))
                        {
                            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                _sinCosChartValues.AddRange(_sinCosChartValuesToAdd);
                                OnPropertyChanged("SinCosChartValues");
                            }));

                            // The timer is restarted and the buffer cleared after the blocking
                            // Invoke, which has already copied the buffer into the series.
                            _stopwatch.Restart();
                            _sinCosChartValuesToAdd.Clear();
                        }
                    });

                // Stores the ideal amplitude and offset on the UI thread for later use by the
                // tolerance rings, then draws the ideal circle.
                _sinCosCalibrationTest.AttachIdealSinCosParametersCalculatedEventHandlerDelegate(
                    delegate(double dIdealAmplitude, double dIdealOffset)
                    {
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            _dIdealAmplitude = dIdealAmplitude;
                            _dIdealOffset = dIdealOffset;

                            CalculateIdealSinCosChart(dIdealAmplitude, dIdealOffset);
                            PaintIdealSinCosChart();
                        }));
                    });

                // Builds a corrected trace from the plotted raw points using the estimated gains
                // and offsets. BeginInvoke queues the work without blocking the thread that raised
                // the event.
                _sinCosCalibrationTest.AttachEstimatedSinCosParametersCalculatedEventHandlerDelegate(
                    delegate(double dEstimatedSinusGain, double dEstimatedCosinusGain, double dEstimatedSinusOffset, double dEstimatedCosinusOffset)
                    {
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            List<SinCosValue> sinCosToleranceValues = new List<SinCosValue>();

                            foreach (ChartPoint p in _sinCosChartValues)
                            {
                                // Each point is multiplied by its axis gain, the offset is
                                // subtracted, and the result is cast to short. For example, X of
                                // 1200 with gain 0.9 and offset 50 gives 1030.
                                sinCosToleranceValues.Add(new SinCosValue((short)(((p.XValue * dEstimatedSinusGain) - dEstimatedSinusOffset)), (short)(((p.YValue * dEstimatedCosinusGain) - dEstimatedCosinusOffset))));
                            }

                            // The collection is reused when it exists, so the instance bound to
                            // the chart is kept and only its contents change.
                            if (_theoreticalSinCosToleranceChartValues == null)
                                _theoreticalSinCosToleranceChartValues = new RadObservableCollection<ChartPoint>();
                            else
                                _theoreticalSinCosToleranceChartValues.Clear();

                            foreach (SinCosValue sincosValue in sinCosToleranceValues)
                            {
                                _theoreticalSinCosToleranceChartValues.Add(new ChartPoint((double)sincosValue.Sinus, (double)sincosValue.Cosinus));
                            }

                            OnPropertyChanged("TheoreticalSinCosToleranceChartValues");
                        }));
                    });

                // Pushes the current UI values to the test object before running. Run is called on
                // this worker thread, and the success message is set only if it returns without
                // throwing.
                _sinCosCalibrationTest.SetRatedVoltagePercentageUsed(this.RatedCurrentPercentageUsed);
                _sinCosCalibrationTest.SetTestDuration(this.TestDuration);
                _sinCosCalibrationTest.Run();

                this.updateStatusMessage(false, "Calibration finished successfully!");

                // Invoke blocks the worker until the rings and result rows are built, so _bEnable
                // is settled before the completion handler reads it.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => 
                {
                    // The tolerance rings use the stored ideal amplitude and offset together with
                    // the test object's tolerance percentage.
                    CalculateTolranceSinCosChart(_sinCosCalibrationTest.u8TolerancePercentage);
                    PaintToleranceSinCosChart();

                    if (_results == null)
                        _results = new ObservableCollection<WizardResults>();
                    else
                        _results.Clear();

                    List<tProposedObjectManaged> modifiedObjects = _sinCosCalibrationTest.ProposedObjects;

                    // Rows are built only when exactly four objects are proposed. Otherwise
                    // _bEnable keeps its previous value and the list stays empty.
                    if (modifiedObjects.Count == 4)
                    {
                        // The code treats the proposed objects as ordered: sine gain, cosine gain,
                        // sine offset, cosine offset. Each one is resolved to the controller's
                        // object by index and subindex.
                        MCObject motorSinusGain = _myMC.getObjectByIndex(modifiedObjects[0].u32ObjectIndex.ToString(), modifiedObjects[0].u8ObjectSubindex.ToString());
                        MCObject motorCosinusGain = _myMC.getObjectByIndex(modifiedObjects[1].u32ObjectIndex.ToString(), modifiedObjects[1].u8ObjectSubindex.ToString());
                        MCObject motorSinusOffset = _myMC.getObjectByIndex(modifiedObjects[2].u32ObjectIndex.ToString(), modifiedObjects[2].u8ObjectSubindex.ToString());
                        MCObject motorCosinusOffset = _myMC.getObjectByIndex(modifiedObjects[3].u32ObjectIndex.ToString(), modifiedObjects[3].u8ObjectSubindex.ToString());

                        // Each row pairs the object's current synced value with the proposed
                        // value, both as 16-bit raw values scaled to a percentage with one
                        // decimal. For example, 32768 × 1000 / 65535 rounds to 500, which gives
                        // 50.0.
                        _results.Add(new WizardResults((Math.Round(DataConverter.getNumericValueU16(motorSinusGain.SyncValue) * 1000.0 / 65535.0, 0) / 10.0).ToString(), (Math.Round((ushort)modifiedObjects[0].i64ObjectValue * 1000.0 / 65535.0, 0) / 10.0).ToString(), motorSinusGain.Name));
                        _results.Add(new WizardResults((Math.Round(DataConverter.getNumericValueU16(motorCosinusGain.SyncValue) * 1000.0 / 65535.0, 0) / 10.0).ToString(), (Math.Round((ushort)modifiedObjects[1].i64ObjectValue * 1000.0 / 65535.0, 0) / 10.0).ToString(), motorCosinusGain.Name));
                        _results.Add(new WizardResults((Math.Round(DataConverter.getNumericValueU16(motorSinusOffset.SyncValue) * 1000.0 / 65535.0, 0) / 10.0).ToString(), (Math.Round((ushort)modifiedObjects[2].i64ObjectValue * 1000.0 / 65535.0, 0) / 10.0).ToString(), motorSinusOffset.Name));
                        _results.Add(new WizardResults((Math.Round(DataConverter.getNumericValueU16(motorCosinusOffset.SyncValue) * 1000.0 / 65535.0, 0) / 10.0).ToString(), (Math.Round((ushort)modifiedObjects[3].i64ObjectValue * 1000.0 / 65535.0, 0) / 10.0).ToString(), motorCosinusOffset.Name));

                        _bEnable = true;
                    }
                }));
            }
            catch (Exception ex)
            {
                // A failed run hides the results, and the formatted exception text becomes the
                // error status.
                _bEnable = false;
                this.updateStatusMessage(true, ErrorManager.GetFormattedErrorMessage(ex.Message));
            }

            // Stops the flush timer in both the success and the error case.
            _stopwatch.Stop();
        }

        /// <summary>
        /// Empties the sample buffer and every chart series, creating any series that does not yet
        /// exist. This runs on the UI thread before the worker starts, so the bound instances can
        /// be replaced safely.
        /// </summary>
        private void ResetCharts()
        {
            _sinCosChartValuesToAdd.Clear();

            if (_sinCosChartValues == null)
                _sinCosChartValues = new RadObservableCollection<ChartPoint>();
            else
                _sinCosChartValues.Clear();

            if (_idealSinCosChartValues == null)
                _idealSinCosChartValues = new RadObservableCollection<ChartPoint>();
            else
                _idealSinCosChartValues.Clear();

            if (_outterSinCosToleranceChartValues == null)
                _outterSinCosToleranceChartValues = new RadObservableCollection<ChartPoint>();
            else
                _outterSinCosToleranceChartValues.Clear();

            if (_innerSinCosToleranceChartValues == null)
                _innerSinCosToleranceChartValues = new RadObservableCollection<ChartPoint>();
            else
                _innerSinCosToleranceChartValues.Clear();

            if (_theoreticalSinCosToleranceChartValues == null)
                _theoreticalSinCosToleranceChartValues = new RadObservableCollection<ChartPoint>();
            else
                _theoreticalSinCosToleranceChartValues.Clear();
        }

        /// <summary>
        /// Builds 101 points of a circle around the ideal offset. The cosine value uses a
        /// quarter-period shift of 25 samples, so sin((i + 25)/100 · 2π) equals cos(i/100 · 2π).
        /// </summary>
        private void CalculateIdealSinCosChart(double dIdealAmplitude, double dIdealOffset)
        {
            if (_idealSinCosValues == null)
                _idealSinCosValues = new ObservableCollection<SinCosValue>();
            else
                _idealSinCosValues.Clear();

            double dNumPoints = 100.0d;

            for (int i = 1; i <= dNumPoints; i++)
            {
                // With amplitude 1000 and offset 0, i = 25 gives sine 1000 and cosine 0. The casts
                // to Int16 truncate toward zero.
                _idealSinCosValues.Add(new SinCosValue((Int16)(dIdealOffset + (dIdealAmplitude * Math.Sin(2.0d * Math.PI * (1.0d / dNumPoints) * i))),
                (Int16)(dIdealOffset + (dIdealAmplitude * Math.Sin(2.0d * Math.PI * (1.0d / dNumPoints) * (i + (dNumPoints / 4.0d)))))));

                // On the last index, the i = 1 point is appended again to close the loop. i is
                // then restored to 100, so the loop ends after this pass.
                if (i == dNumPoints)
                {
                    i = 1;
                    _idealSinCosValues.Add(new SinCosValue((Int16)(dIdealOffset + (dIdealAmplitude * Math.Sin(2.0d * Math.PI * (1.0d / dNumPoints) * i))),
                        (Int16)(dIdealOffset + (dIdealAmplitude * Math.Sin(2.0d * Math.PI * (1.0d / dNumPoints) * (i + (dNumPoints / 4.0d)))))));

                    i = (int)dNumPoints;
                }
            }
        }

        /// <summary>
        /// Uses the same 100-point sweep and closing point as the ideal circle, but scales the
        /// amplitude by (1 + t/100) for the outer ring and (1 − t/100) for the inner ring.
        /// </summary>
        private void CalculateTolranceSinCosChart(byte tolerancePercentage)
        {
            if (_outterSinCosToleranceValues == null)
                _outterSinCosToleranceValues = new ObservableCollection<SinCosValue>();
            else
                _outterSinCosToleranceValues.Clear();

            if (_innerSinCosToleranceValues == null)
                _innerSinCosToleranceValues = new ObservableCollection<SinCosValue>();
            else
                _innerSinCosToleranceValues.Clear();

            double dNumPoints = 100.0d;

            for (int i = 1; i <= dNumPoints; i++)
            {
                // The offset is added outside the scaled sine term. With amplitude 1000, offset 0
                // and a tolerance of 10, the outer ring has radius 1100 and the inner ring 900.
                _outterSinCosToleranceValues.Add(new SinCosValue((Int16)(_dIdealOffset + (_dIdealAmplitude * (1 + (double)tolerancePercentage/100.0d)) * Math.Sin(2.0d * Math.PI * (1.0d / dNumPoints) * i)),
                (Int16)(_dIdealOffset + (_dIdealAmplitude * (1 + ((double)tolerancePercentage / 100.0d))) * Math.Sin(2.0d * Math.PI * (1.0d / dNumPoints) * (i + (dNumPoints / 4.0d))))));
                
                _innerSinCosToleranceValues.Add(new SinCosValue((Int16)(_dIdealOffset + (_dIdealAmplitude * (1 - ((double)tolerancePercentage / 100.0d))) * Math.Sin(2.0d * Math.PI * (1.0d / dNumPoints) * i)),
                (Int16)(_dIdealOffset + (_dIdealAmplitude * (1 - ((double)tolerancePercentage / 100.0d))) * Math.Sin(2.0d * Math.PI * (1.0d / dNumPoints) * (i + (dNumPoints / 4.0d))))));

                // Closes both rings by repeating their first point, then ends the loop, as in
                // CalculateIdealSinCosChart.
                if (i == dNumPoints)
                {
                    i = 1;
                    _outterSinCosToleranceValues.Add(new SinCosValue((Int16)(_dIdealOffset + (_dIdealAmplitude * (1 + ((double)tolerancePercentage / 100.0d))) * Math.Sin(2.0d * Math.PI * (1.0d / dNumPoints) * i)),
                        (Int16)(_dIdealOffset + (_dIdealAmplitude * (1 + ((double)tolerancePercentage / 100.0d))) * Math.Sin(2.0d * Math.PI * (1.0d / dNumPoints) * (i + (dNumPoints / 4.0d))))));

                    _innerSinCosToleranceValues.Add(new SinCosValue((Int16)(_dIdealOffset + (_dIdealAmplitude * (1 - ((double)tolerancePercentage / 100.0d))) * Math.Sin(2.0d * Math.PI * (1.0d / dNumPoints) * i)),
                        (Int16)(_dIdealOffset + (_dIdealAmplitude * (1 - ((double)tolerancePercentage / 100.0d))) * Math.Sin(2.0d * Math.PI * (1.0d / dNumPoints) * (i + (dNumPoints / 4.0d))))));

                    i = (int)dNumPoints;
                }
            }
        }

        /// <summary>
        /// Copies the computed ideal points into the bound series, reusing the instance if it
        /// exists, and raises one notification for the whole series.
        /// </summary>
        private void PaintIdealSinCosChart()
        {
            if (_idealSinCosChartValues == null)
                _idealSinCosChartValues = new RadObservableCollection<ChartPoint>();
            else
                _idealSinCosChartValues.Clear();

            if (_idealSinCosValues != null)
            {
                foreach (SinCosValue p in _idealSinCosValues)
                {
                    _idealSinCosChartValues.Add(new ChartPoint((double)p.Sinus, (double)p.Cosinus));
                }
            }

            OnPropertyChanged("IdealSinCosChartValues");
        }

        /// <summary>
        /// Clears both ring series, copies in the computed ring points and raises one notification
        /// for each series.
        /// </summary>
        private void PaintToleranceSinCosChart()
        {
        
            if (_outterSinCosToleranceChartValues == null)
                _outterSinCosToleranceChartValues = new RadObservableCollection<ChartPoint>();
            else
                _outterSinCosToleranceChartValues.Clear();

            if (_innerSinCosToleranceChartValues == null)
                _innerSinCosToleranceChartValues = new RadObservableCollection<ChartPoint>();
            else
                _innerSinCosToleranceChartValues.Clear();

            if (_outterSinCosToleranceValues != null)
            {
                foreach (SinCosValue p in _outterSinCosToleranceValues)
                {
                    _outterSinCosToleranceChartValues.Add(new ChartPoint((double)p.Sinus, (double)p.Cosinus));
                }
            }

            if (_innerSinCosToleranceValues != null)
            {
                foreach (SinCosValue p in _innerSinCosToleranceValues)
                {
                    _innerSinCosToleranceChartValues.Add(new ChartPoint((double)p.Sinus, (double)p.Cosinus));
                }
            }

            OnPropertyChanged("OutterSinCosToleranceChartValues");
            OnPropertyChanged("InnerSinCosToleranceChartValues");
        }

        /// <summary>
        /// Runs after both success and failure. It restores the buttons on the UI thread and shows
        /// the results only if the run produced all four rows.
        /// </summary>
        private void AutoCalibrateSinCosWorkerWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => 
            {
                this.StopEnabled = false;
                this.StartEnabled = true;
                this.EnableButtons(true);

                if (_bEnable)
                    this.ShowResults();
            }));
        }

        /// <summary>
        /// Sets the status flag first, so StatusColor changes together with the message. The
        /// message text is passed through the error formatter even for progress and success
        /// messages.
        /// </summary>
        private void updateStatusMessage(bool? bErrorFound, String msg)
        {
            ErrorFound = bErrorFound;

            StatusMessage = ErrorManager.GetFormattedErrorMessage(msg);
        }

        private void EnableButtons(bool bButtonsEnabled)
        {
            ButtonsEnabled = bButtonsEnabled;
        }

        /// <summary>
        /// Showing the results also enables Apply through ResultsVisible. The extra Results
        /// notification refreshes bindings, because the rows were added to the existing collection.
        /// </summary>
        private void ShowResults()
        {
            ResultsVisible = Visibility.Visible;
            OnPropertyChanged("Results");
        }
        #endregion
    }
}
