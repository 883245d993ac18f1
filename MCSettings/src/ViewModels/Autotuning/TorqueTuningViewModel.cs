/*
 * Drives the torque loop tuning window for the current online drive. Identify runs the node's
 * multisinus test on a BackgroundWorker, and the test's status callbacks update StatusMessage and
 * StatusColor. On completion the proposed resistance and inductance are published on the UI
 * thread. The user may write either value to the drive and move the response slider, which sets
 * DesiredBandwidth between the motor's electrical cutoff and the top of the range. The resulting
 * PI gains can then be written to the current loop. The constructor marks the drive's wizard as
 * open, and OnWindowClose stops the test and clears that mark.
 */
using CommonServiceLocator;
using MCLIB_NET;
using MCManager.Models;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Telerik.Windows.Controls;

namespace MCSettings.ViewModels.Autotuning
{
    /// <summary>
    /// Torque (current) loop tuning wizard: the drive identifies the motor's resistance and inductance (online
    /// multisinus identification), the user applies them, and the PI gains that cancel the electrical pole at the
    /// desired bandwidth are written to the current loop.
    /// </summary>
    public class TorqueTuningViewModel : ViewModelBase
    {
        #region Fields
        /// <summary>
        /// These are status codes the test reports through its callback. Each known one sets a
        /// neutral progress message; any other marks the status as an error.
        /// </summary>
        private const uint TEST_STATUS_PREPARING = 0x10000001;
        private const uint ONLINE_IDENTIFICATION_MULTISINUS_TEST_STATUS_PREPARING_MONITORING = 0x30000001;
        private const uint ONLINE_IDENTIFICATION_MULTISINUS_TEST_STATUS_COLLECTING_MOTOR_DATA = 0x30000002;
        private const uint ONLINE_IDENTIFICATION_MULTISINUS_TEST_STATUS_PROCESSING_COLLECTED_DATA = 0x30000003;

        private readonly IRegionManager _regionManager;
        private MCManagerClass _mcManager;
        private MotionController _myMC;
        private RadWindow _window;
        private OnlineIdentificationMultisinusTest _identificationTest;
        private BackgroundWorker _bWorkerIdentification;
        private List<tProposedObjectManaged> _proposedObjects = new List<tProposedObjectManaged>();
        private bool? _errorFound;
        private Brush _baseBrush;
        private string _statusMessage = "Click \"Identify\" to identify the motor's resistance and inductance.";
        private bool _isIdentifyEnabled = true;
        private double _dDesiredBandwidth;
        private double _dSystemResponse = 80;
        private double _dVerificationSignalAmplitude = 70;
        #endregion

        #region Constructor
        public TorqueTuningViewModel()
        {
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            _mcManager = MCManagerClass.Instance;
            // Requires the current drive to be online. The identification test is taken from that
            // drive's node on the device's first channel.
            _myMC = _mcManager.getOnlineMCByName(_mcManager.CurrentDriveInfo.Name);
            _identificationTest = _myMC.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(_myMC.OnlineInfo.NodeID).OnlineIdentificationMultisinusTest;
            _baseBrush = (SolidColorBrush)(new BrushConverter().ConvertFrom("#575859"));
            // Starts at half the maximum, rounded: a loop at 20000 gives a maximum of 2000 and a
            // start of 1000.
            _dDesiredBandwidth = Math.Round(MaximumBandwidth / 2.0, 0);

            _bWorkerIdentification = new BackgroundWorker();
            _bWorkerIdentification.DoWork += WorkerIdentificationDoWork;
            _bWorkerIdentification.RunWorkerCompleted += WorkerIdentificationWorkCompleted;

            IdentifyCommand = new DelegateCommand<object>(OnIdentify);
            StopIdentificationCommand = new DelegateCommand<object>(OnStopIdentification);
            ApplyResistanceCommand = new DelegateCommand<object>(arg => ApplyProposedObject(0));
            ApplyInductanceCommand = new DelegateCommand<object>(arg => ApplyProposedObject(1));
            ApplyGainsCommand = new DelegateCommand<object>(OnApplyGains);
            CloseWindowCommand = new DelegateCommand<object>(OnCloseWindow);

            // Registers the window with the drive, which can then close it through
            // CloseWindowCommand; OnWindowClose clears the flag.
            _myMC.WizardWindowOpen = true;
            _myMC.WizardCloseCommand = CloseWindowCommand;
        }
        #endregion

        #region Properties
        public RadWindow Window
        {
            get { return _window; }
            set { _window = value; }
        }

        public string WindowHeader
        {
            get { return "Torque Loop Tuning: " + _mcManager.CurrentDriveInfo.Name; }
        }

        public string StatusMessage
        {
            get { return _statusMessage; }
        }

        public Brush StatusColor
        {
            // With no result yet (null) the status keeps the base brush; true shows the error
            // brush and false the success brush.
            get { return _errorFound.HasValue ? (_errorFound.Value ? MCManager.LayoutValues.WizardErrorBrush : MCManager.LayoutValues.WizardSuccessBrush) : _baseBrush; }
        }

        public bool IsIdentifyEnabled
        {
            get { return _isIdentifyEnabled; }
            set { _isIdentifyEnabled = value; OnPropertyChanged("IsIdentifyEnabled"); }
        }

        /// <summary>Identified phase resistance (mOhm) and inductance (µH), as the drive proposes them.</summary>
        public double? IdentifiedResistance
        {
            // Both values exist only when the test proposed exactly two objects, taken in its
            // order: the first as resistance, the second as inductance.
            get { return _proposedObjects.Count == 2 ? _proposedObjects[0].i64ObjectValue : (double?)null; }
        }

        public double? IdentifiedInductance
        {
            get { return _proposedObjects.Count == 2 ? _proposedObjects[1].i64ObjectValue : (double?)null; }
        }

        /// <summary>The drive's phase resistance (mOhm) and inductance (µH) now.</summary>
        public double MotorResistance
        {
            get { return DataConverter.getNumericValueDouble(_myMC.getObjectByIndex("0x2331", "0x01").SyncValue); }
        }

        public double MotorInductance
        {
            get { return DataConverter.getNumericValueDouble(_myMC.getObjectByIndex("0x2331", "0x02").SyncValue); }
        }

        public bool AllowNavigateToOptimization
        {
            get { return _proposedObjects.Count == 2; }
        }

        public double MaximumBandwidth
        {
            // One tenth of the current loop frequency: a loop frequency of 20000 gives 2000.
            get { return _myMC.ConfigHelperSync.CurrentLoopSettings.CurrentLoopFrecuency / 10.0; }
        }

        public double DesiredBandwidth
        {
            get { return _dDesiredBandwidth; }
            set
            {
                // The value is clamped to the range 0 to MaximumBandwidth. The gains depend on it,
                // so their change notices are raised too.
                _dDesiredBandwidth = Math.Max(0.0, Math.Min(value, MaximumBandwidth));
                OnPropertyChanged(() => DesiredBandwidth);
                OnPropertyChanged(() => ProportionalGain);
                OnPropertyChanged(() => IntegralGain);
            }
        }

        /// <summary>
        /// Maps a 0–100 slider onto a desired bandwidth between the motor's electrical cutoff R/(2πL) and the point
        /// halfway to the maximum bandwidth, as the velocity tuning does with its identified cutoff.
        /// </summary>
        public double SystemResponse
        {
            get { return _dSystemResponse; }
            set
            {
                _dSystemResponse = value;
                OnPropertyChanged(() => SystemResponse);
                // Before identification only the slider value is stored.
                if (AllowNavigateToOptimization)
                {
                    // Electrical cutoff R/(2πL) in Hz, with mOhm and µH converted to Ohm and H:
                    // 500 mOhm and 1000 µH give about 79.6.
                    double dA = (IdentifiedResistance.Value / 1000.0) / (2.0 * Math.PI * IdentifiedInductance.Value / 1e6);
                    // Top of the range, halfway between the cutoff and the maximum: with a maximum
                    // of 2000 it is about 1039.8. A cutoff above the maximum is held to the
                    // maximum.
                    double dB = Math.Min((dA + MaximumBandwidth) / 2.0, MaximumBandwidth);
                    // Linear between the two: a response of 80 gives 79.6 + 960.2 × 0.8 ≈ 847.8,
                    // which the DesiredBandwidth setter then clamps.
                    DesiredBandwidth = Math.Max(dA + ((dB - dA) * _dSystemResponse / 100.0), 0.0);
                }
            }
        }

        /// <summary>PI gains (V/A, V/(A·s)) that cancel the pole of 1/(Ls+R) at the desired bandwidth: Kp = L·ωc, Ki = R·ωc.</summary>
        public double ProportionalGain
        {
            // With the example's 1000 µH and 847.8 Hz, Kp = 0.001 × 2π × 847.8 ≈ 5.33; it is zero
            // before identification.
            get { return AllowNavigateToOptimization ? IdentifiedInductance.Value / 1e6 * 2.0 * Math.PI * _dDesiredBandwidth : 0.0; }
        }

        public double IntegralGain
        {
            // With 500 mOhm, Ki = 0.5 × 2π × 847.8 ≈ 2663.
            get { return AllowNavigateToOptimization ? IdentifiedResistance.Value / 1000.0 * 2.0 * Math.PI * _dDesiredBandwidth : 0.0; }
        }

        public double VerificationSignalAmplitude
        {
            get { return _dVerificationSignalAmplitude; }
            set
            {
                _dVerificationSignalAmplitude = value;
                OnPropertyChanged(() => VerificationSignalAmplitude);
                OnPropertyChanged(() => RealAppliedCurrentValue);
            }
        }

        /// <summary>Rated current × percentage / 100, rounded.</summary>
        public double RealAppliedCurrentValue
        {
            // A rated current of 4000 at 70 % gives 2800.
            get { return Math.Round((_myMC.ConfigHelperSync.MotorSettings.MotorRatedCurrent * _dVerificationSignalAmplitude) / 100.0, 0); }
        }

        public UInt16 ProportionalGainRegisterValue
        {
            // The loop's register values are read from ConfigHelperSync and refreshed after
            // OnApplyGains writes new ones.
            get { return _myMC.ConfigHelperSync.CurrentLoopSettings.ProportionalGain; }
        }

        public UInt16 IntegralGainRegisterValue
        {
            get { return _myMC.ConfigHelperSync.CurrentLoopSettings.IntegralGain; }
        }
        #endregion

        #region Commands
        public ICommand IdentifyCommand { get; private set; }
        public void OnIdentify(object arg)
        {
            // The button stays disabled until the worker completes. A second start while busy is
            // skipped, since RunWorkerAsync throws when the worker is busy.
            IsIdentifyEnabled = false;
            if (!_bWorkerIdentification.IsBusy)
            {
                _bWorkerIdentification.RunWorkerAsync();
            }
        }

        public ICommand StopIdentificationCommand { get; private set; }
        public void OnStopIdentification(object arg)
        {
            try
            {
                // No stop is sent over a lost connection. Any error from the stop is shown instead
                // of thrown, which also covers the closing path.
                if (!_myMC.ConnectionLost)
                {
                    _identificationTest.Stop();
                }
            }
            catch (Exception exc)
            {
                MCManagerClass.ShowError(exc.Message);
            }
        }

        public ICommand ApplyResistanceCommand { get; private set; }
        public ICommand ApplyInductanceCommand { get; private set; }

        /// <summary>Writes the identified value (resistance or inductance) to the drive.</summary>
        private void ApplyProposedObject(int iProposed)
        {
            // Does nothing until identification has produced both values.
            if (!AllowNavigateToOptimization)
            {
                return;
            }
            // The drive object is found by the index and subindex that the test proposed.
            MCObject mcObject = _myMC.getObjectByIndex(_proposedObjects[iProposed].u32ObjectIndex.ToString(), _proposedObjects[iProposed].u8ObjectSubindex.ToString());
            mcObject.Value = _proposedObjects[iProposed].i64ObjectValue.ToString();
            // On a failed write the status shows the error. The changed-value notice is raised
            // either way, so the view rereads the drive's value.
            if (_myMC.writeMCObjectToNetworkConfirmed(mcObject).ErrorFound)
            {
                UpdateStatusMessage(true, "Error sending " + mcObject.Name + " to the drive.");
            }
            OnPropertyChanged(iProposed == 0 ? "MotorResistance" : "MotorInductance");
        }

        public ICommand ApplyGainsCommand { get; private set; }

        /// <summary>The gains converted to the drive's values at the current loop's sample period, written to the current loop.</summary>
        public void OnApplyGains(object arg)
        {
            try
            {
                // Converts the gains into the drive's Kp, Ki and scaling values for a sample
                // period of one over the loop frequency. These are set on ConfigHelper before the
                // current loop category is written to the drive.
                CurrentLoopControlDriveValues driveValues = TuningUtils.Instance.GetCurrentLoopControlDriveValuesFromEMCLValues(ProportionalGain, IntegralGain, 1.0 / _myMC.ConfigHelper.CurrentLoopSettings.CurrentLoopFrecuency);
                _myMC.ConfigHelper.CurrentLoopSettings.ProportionalGain = driveValues.u16Kp;
                _myMC.ConfigHelper.CurrentLoopSettings.IntegralGain = driveValues.u16Ki;
                _myMC.ConfigHelper.CurrentLoopSettings.ConstantScaling = driveValues.u8Scale;
                CategoryHelper.WriteParametersOfCategory(Category.CurrentLoop, _myMC, false, false, true,
                                                         CategoryHelper.GetMotionFriendlyCategoryInfo(Category.CurrentLoop, _myMC));
                // The register properties read ConfigHelperSync, so they are refreshed after the
                // write.
                OnPropertyChanged(() => ProportionalGainRegisterValue);
                OnPropertyChanged(() => IntegralGainRegisterValue);
            }
            catch (Exception exc)
            {
                MCManagerClass.ShowError("Error applying the torque loop gains: " + exc.Message);
            }
        }

        public ICommand CloseWindowCommand { get; private set; }
        public void OnCloseWindow(object arg)
        {
            if (Window != null)
            {
                Window.Close();
            }
        }

        /// <summary>Stops a running identification and clears the open flag.</summary>
        public void OnWindowClose()
        {
            // Stops any running identification before the drive's wizard flag is cleared.
            StopIdentificationCommand.Execute(null);
            _myMC.WizardWindowOpen = false;
        }
        #endregion

        #region Workers
        private void WorkerIdentificationDoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // The callback is attached before Run so that status changes during the test reach
                // the status line.
                _identificationTest.AttachTestStatusEventHandler(newTestStatus =>
                {
                    switch (newTestStatus)
                    {
                        case TEST_STATUS_PREPARING:
                            UpdateStatusMessage(null, "Preparing ...");
                            break;
                        case ONLINE_IDENTIFICATION_MULTISINUS_TEST_STATUS_PREPARING_MONITORING:
                            UpdateStatusMessage(null, "Preparing monitoring ...");
                            break;
                        case ONLINE_IDENTIFICATION_MULTISINUS_TEST_STATUS_COLLECTING_MOTOR_DATA:
                            UpdateStatusMessage(null, "Collecting motor data...");
                            break;
                        case ONLINE_IDENTIFICATION_MULTISINUS_TEST_STATUS_PROCESSING_COLLECTED_DATA:
                            UpdateStatusMessage(null, "Processing the collected data ...");
                            break;
                        default:
                            UpdateStatusMessage(true, "Unknown test state.");
                            break;
                    }
                });
                _identificationTest.TestType = EMultisinusTestTypeManaged.Identification;
                _identificationTest.Run();
                // Run returns when the test ends, and its proposed objects replace any earlier
                // result. If Run throws, the earlier result stays.
                _proposedObjects = _identificationTest.ProposedObjects;
                UpdateStatusMessage(false, "Identification finished successfully! Apply the values and click next to tune the loop.");
            }
            catch (Exception exc)
            {
                UpdateStatusMessage(true, exc.Message);
            }
        }

        private void WorkerIdentificationWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Publishes the new result on the UI thread. Reassigning SystemResponse recomputes
            // DesiredBandwidth, and with it the gains, from the new resistance and inductance.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
            {
                IsIdentifyEnabled = true;
                OnPropertyChanged(() => IdentifiedResistance);
                OnPropertyChanged(() => IdentifiedInductance);
                OnPropertyChanged(() => AllowNavigateToOptimization);
                SystemResponse = SystemResponse;
            }));
        }

        private void UpdateStatusMessage(bool? bErrorFound, string message)
        {
            // Null leaves the status in its neutral state, true marks an error and false a
            // success. The message is passed through ErrorManager's formatting.
            _errorFound = bErrorFound;
            _statusMessage = ErrorManager.GetFormattedErrorMessage(message);
            OnPropertyChanged(() => StatusColor);
            OnPropertyChanged(() => StatusMessage);
        }
        #endregion
    }
}
