/*
 * Drives a wizard that tunes a drive's velocity loop in three stages: it runs an online
 * identification test on the connected motion controller, designs PI gains from the identified
 * transfer function, and runs a verification test after writing those gains to the drive. Both
 * tests run on BackgroundWorker threads, and the test callbacks move chart updates onto the UI
 * dispatcher. The shared fields _identifiedOnlineSystemTransferFunction, the measured online data
 * series and the identification frequency span carry results from identification into
 * OnUpdateOptimization. Changing a gain, changing the chart selection or revealing the
 * identification result re-runs UpdateOptimizationCommand, which rebuilds every optimization Bode
 * series and the stability figures. The mode choices and the chart selection are saved to isolated
 * storage when the window closes and reloaded by the constructor.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using CommonServiceLocator;
using MCLIB_NET;
using MCManager.Models;
using MCManager.Models.Chart;
using NavigationManager.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;

namespace MCSettings.ViewModels.Autotuning
{
    /// <summary>
    /// Bound to the tuning window through property-change notifications from the base class. Most
    /// setters raise their own notification, and several also start a recalculation, so assigning a
    /// backing field directly skips both the notification and the recalculation.
    /// </summary>
    public class VelocityTuningViewModel : ViewModelBase
    {
        #region Fields
        #region Constants
        /// <summary>
        /// Name of the per-user isolated-storage file that SaveConfiguration writes and
        /// LoadConfiguration reads. Both methods use the same five-line layout, so a change to one
        /// must be matched in the other.
        /// </summary>
        private const string VELOCITY_TUNING_SETTINGS_FILE_NAME = "VelocityTunning01.txt";

        // wizard chart selected element
        private const string SHOW_CONTROLLER = "controller";
        /// <summary>
        /// These are the values held in _sDataDisplayedInChart and persisted with the settings. The
        /// constructor starts on the open-loop view.
        /// </summary>
        private const string SHOW_OPEN_LOOP_SYSTEM = "open_loop_system";
        private const string SHOW_CLOSE_LOOP_SYSTEM = "close_loop_system";

        // online identification combo box options
        private const string TIME_DOMAIN_STEP = "Step";
        /// <summary>
        /// The time-domain and frequency-domain PRBS entries have the same display text. Each mode
        /// list holds only one of them, so the Contains checks in LoadConfiguration stay
        /// unambiguous within a list.
        /// </summary>
        private const string TIME_DOMAIN_PRBS = "Pseudo-Random Binary Signal";
        private const string FREQUENCY_DOMAIN_MULTISINUS = "Multi-Sinus";
        private const string FREQUENCY_DOMAIN_SWEEP = "Sine Sweep";
        private const string FREQUENCY_DOMAIN_PRBS = "Pseudo-Random Binary Signal";

        // online identification test status codes
        private const uint TEST_STATUS_FACILITY_MASK = 0xF0000000;
        /// <summary>
        /// A status code keeps a facility in its top nibble, which TEST_STATUS_FACILITY_MASK
        /// selects, and a step number in its low bits. For example, 0x10000000 | 0x2 gives
        /// 0x10000002 for the generic running step.
        /// </summary>
        private const uint FACILITY_GENERIC_TEST_STATUS = 0x10000000;
        private const uint TEST_STATUS_PREPARING = FACILITY_GENERIC_TEST_STATUS | 0x1;
        private const uint TEST_STATUS_RUNNING = FACILITY_GENERIC_TEST_STATUS | 0x2;
        /// <summary>
        /// Multi-sinus codes use facility 0x3. The status handlers in both workers map 0x30000001
        /// through 0x30000003 to progress messages.
        /// </summary>
        private const uint FACILITY_ONLINE_IDENTIFICATION_MULTISINUS_TEST_STATUS = 0x30000000;
        private const uint ONLINE_IDENTIFICATION_MULTISINUS_TEST_STATUS_PREPARING_MONITORING = FACILITY_ONLINE_IDENTIFICATION_MULTISINUS_TEST_STATUS | 0x1;
        private const uint ONLINE_IDENTIFICATION_MULTISINUS_TEST_STATUS_COLLECTING_MOTOR_DATA = FACILITY_ONLINE_IDENTIFICATION_MULTISINUS_TEST_STATUS | 0x2;
        private const uint ONLINE_IDENTIFICATION_MULTISINUS_TEST_STATUS_PROCESSING_COLLECTED_DATA = FACILITY_ONLINE_IDENTIFICATION_MULTISINUS_TEST_STATUS | 0x3;
        #endregion

        private readonly IRegionManager _regionManager;

        /// <summary>
        /// These hold the manager singleton and the online controller that matches the current
        /// drive name. _myMC supplies the configuration, the unit conversion and the device node
        /// for every test, property and command below.
        /// </summary>
        private MCManager.Models.MCManagerClass _mcManager;
        private MCManager.Models.MotionController _myMC;

        /// <summary>
        /// Set by the owning view. OnCloseWindow does nothing while this is null.
        /// </summary>
        private RadWindow _window;

        // Online Identification
        private TransferFunction _identifiedOnlineSystemTransferFunction;
        /// <summary>
        /// Frequency span of the identification charts, in Hz. OnUpdateOptimization copies this
        /// span into the close-loop limits, so the optimization plots cover the same range as the
        /// identification plots.
        /// </summary>
        private double _dMinimumFrequency;
        private double _dMaximumFrequency;
        /// <summary>
        /// These hold the measured (Data) and model (Estimation) Bode series. The data series also
        /// feed the real open-loop and close-loop responses in OnUpdateOptimization, which reads
        /// the gain and phase series by the same index.
        /// </summary>
        private RadObservableCollection<ChartPoint> _onlineDataGainChartValues;
        private RadObservableCollection<ChartPoint> _onlineEstimationGainChartValues;
        private RadObservableCollection<ChartPoint> _onlineDataPhaseChartValues;
        private RadObservableCollection<ChartPoint> _onlineEstimationPhaseChartValues;
        /// <summary>
        /// _velocityTuningTest is the drive's test object. _activeOnlineIdentificationTest is the
        /// object that Start, Stop and both workers use, and only the multi-sinus frequency mode
        /// assigns it; every other mode sets it to null.
        /// </summary>
        private VelocityTuningTest _velocityTuningTest = null;
        private IObjectsTest _activeOnlineIdentificationTest = null;
        /// <summary>
        /// Identification and verification each have their own worker. Each worker is started only
        /// when it is not already busy.
        /// </summary>
        private BackgroundWorker _bWorkerOnlineIdentification = null;
        /// <summary>
        /// Persisted as the first line of the settings file.
        /// </summary>
        private byte _onlineIdentificationCurrentLevelPercentage;
        private Visibility _onlineIdentificationResultVisibility;
        /// <summary>
        /// Filled from the test's proposed objects after a successful identification run.
        /// </summary>
        private double _identifiedMotorFriction = 0;
        private double _identifiedMotorInertia = 0;

        // used for deciding which identification options we are using
        private bool _useTimeDomainIdentification = false;

        /// <summary>
        /// These are the option lists for the two mode combo boxes. The constructor rebuilds them
        /// with the same entries.
        /// </summary>
        private readonly List<string> _timeDomainModes = new List<string>() { TIME_DOMAIN_STEP, TIME_DOMAIN_PRBS };
        private readonly List<string> _frequencyDomainModes = new List<string>() { FREQUENCY_DOMAIN_MULTISINUS, FREQUENCY_DOMAIN_SWEEP, FREQUENCY_DOMAIN_PRBS };
        private string _selectedTimeDomainMode;
        private string _selectedFrequencyDomainMode;
        private bool _isStartOnlineIdentificationEnabled;
        private Visibility _startOnlineIdentificationButtonVisibility;
        /// <summary>
        /// Three states: null while idle or running, false after success, and true after an error.
        /// The flag drives the status colour, and it decides whether the completed handler shows
        /// the results.
        /// </summary>
        private bool? _onlineIdentificationErrorFound = null;
        /// <summary>
        /// Neutral status colour, used while the matching error flag is null.
        /// </summary>
        private Brush _baseBrush;
        private string _onlineIdentificationStatusMessage;
        /// <summary>
        /// The gain and pole are read from the identified model. The estimation cutoff comes from
        /// the pole. The data cutoff comes from the -3 dB crossing of the estimated gain curve.
        /// </summary>
        private double _onlineEstimationGain;
        private double _onlineEstimationPole;
        private double _onlineEstimationCutoffFrequency;
        private double _onlineDataCutoffFrequency;
        /// <summary>
        /// Percent value passed to SetCountsPercentage when identification starts.
        /// </summary>
        private double _dIdentificationSignalAmplitude = 50;
        private double _realAppliedTorqueValue = 0;

        // Optimization
        private double _dMinimumFrequencyCloseLoop = 0;
        private double _dMaximumFrequencyCloseLoop = 0;
        /// <summary>
        /// These are the Bode series for the optimization stage: the controller alone, the model
        /// open loop, the model close loop, and the "Real" series that combine measured plant
        /// points with the controller.
        /// </summary>
        private RadObservableCollection<ChartPoint> _controllerGainChartValues;
        private RadObservableCollection<ChartPoint> _optimizationOpenLoopEstimationGainChartValues;
        private RadObservableCollection<ChartPoint> _optimizationOpenLoopRealEstimationGainChartValues;
        private RadObservableCollection<ChartPoint> _optimizationCloseLoopEstimationGainChartValues;
        private RadObservableCollection<ChartPoint> _optimizationRealCloseLoopEstimationGainChartValues;
        private RadObservableCollection<ChartPoint> _controllerPhaseChartValues;
        private RadObservableCollection<ChartPoint> _optimizationOpenLoopEstimationPhaseChartValues;
        private RadObservableCollection<ChartPoint> _optimizationOpenLoopRealEstimationPhaseChartValues;
        private RadObservableCollection<ChartPoint> _optimizationCloseLoopEstimationPhaseChartValues;
        private RadObservableCollection<ChartPoint> _optimizationRealCloseLoopEstimationPhaseChartValues;
        /// <summary>
        /// Chart selection. The constructor sets the open-loop view, and LoadConfiguration may
        /// replace it with the saved value.
        /// </summary>
        private string _sDataDisplayedInChart = SHOW_OPEN_LOOP_SYSTEM;
        /// <summary>
        /// These are the PI gains being designed. Their setters re-run the full optimization.
        /// </summary>
        private double _dProportionalGain = 1.0;
        private double _dIntegralGain = 0.0;
        /// <summary>
        /// Null when no crossing was found or the margin computation failed. The display then shows
        /// N/A.
        /// </summary>
        private double? _dGainMargin;
        private double? _dPhaseMargin;
        /// <summary>
        /// Targets for pole placement. DesiredPhaseMargin follows from the damping rate through
        /// TuningUtils.
        /// </summary>
        private double _dDesiredDampingRate = 0.6;
        private double _dDesiredPhaseMargin = 86.0;
        /// <summary>
        /// Starts at half of MaximumBandwidth, rounded. For example, a 500 Hz limit gives 250 Hz.
        /// </summary>
        private double _dDesiredBandwidth;
        /// <summary>
        /// The -3 dB bandwidth of the real close-loop gain series, or null before any such series
        /// exists.
        /// </summary>
        private double? _dAchievedBandwidth;

        // Verification
        private double? _dVerifiedBandwidth;
        /// <summary>
        /// Rated current times the verification percent, rounded. Only the
        /// VerificationSignalAmplitude setter updates it.
        /// </summary>
        private double _dRealAppliedCurrentValue = 0.0f;
        /// <summary>
        /// Slider percent between the plant cutoff and the bandwidth limit; SystemResponse shows
        /// how it maps to a bandwidth.
        /// </summary>
        private double _dSystemResponse = 80;
        private Visibility _startVerificationButtonVisibility = Visibility.Visible;
        private bool? _verificationErrorFound = null;
        private string _verificationStatusMessage = "Click \"Start verification\" to check the close loop system response.";
        private RadObservableCollection<ChartPoint> _verificationGainChartValues;
        private RadObservableCollection<ChartPoint> _verificationPhaseChartValues;
        /// <summary>
        /// Percent applied when verification starts. WorkerVerificationDoWork scales it down before
        /// passing it to the test.
        /// </summary>
        private double _dVerificationSignalAmplitude = 70;
        private BackgroundWorker _bWorkerVerification = null;



        #endregion

        #region Constructors
        /// <summary>
        /// Constructor
        /// <para>An instance of Velocity Loop Tuning Window is created when this class is called</para>
        /// </summary>
        public VelocityTuningViewModel()
        {
            //Initiate Region Manager
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();

            // Get the connected motion controller
            _mcManager = MCManager.Models.MCManagerClass.Instance;
            // The current drive is looked up by name among the online controllers. Every later
            // member assumes this lookup returned a controller.
            _myMC = _mcManager.getOnlineMCByName(_mcManager.CurrentDriveInfo.Name);

            // Stops this controller's scope before any test object is fetched or configured.
            WindowsManager.Instance.SendScopeCommand("Stop", _myMC.Name);
            // The tuning test is taken from the node on channel 0 whose ID matches this
            // controller's NodeID. Multi-sinus is the default frequency mode, so this test also
            // starts as the active one.
            _velocityTuningTest = _myMC.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(_myMC.OnlineInfo.NodeID).VelocityTuningTest;
            _activeOnlineIdentificationTest = _velocityTuningTest;

            // Both are computed properties. Raising them refreshes the bindings for the drive name
            // and the configured overlay colour.
            OnPropertyChanged("WindowHeader");
            OnPropertyChanged("LegendBackground");

            // Bode plot parameters for step and pulse sequence test
            // The Bode handlers only lower the minimum (Math.Min with 10 Hz), and the plots space
            // their frequencies logarithmically from it, so it starts at 10 Hz, not 0.
            _dMinimumFrequency = Math.Pow(10, 1);
            // A zero maximum is raised to 10^4 Hz when the first collected-data Bode arrives,
            // because that handler takes Math.Max with 10^4.
            _dMaximumFrequency = 0.0;

            _onlineDataGainChartValues = null;
            _onlineEstimationGainChartValues = null;
            _onlineDataPhaseChartValues = null;
            _onlineEstimationPhaseChartValues = null;

            _dIdentificationSignalAmplitude = 50;

            _onlineEstimationGain = 0;
            _onlineEstimationPole = 0;
            _onlineEstimationCutoffFrequency = 0;
            _onlineDataCutoffFrequency = 0;

            // Bode plot parameters for PI tuning
            _dMinimumFrequencyCloseLoop = 0.0;
            // These stay at zero until OnUpdateOptimization copies the identification span into
            // them.
            _dMaximumFrequencyCloseLoop = 0.0;

            _controllerGainChartValues = null;
            _controllerPhaseChartValues = null;
            _optimizationOpenLoopEstimationGainChartValues = null;
            _optimizationOpenLoopEstimationPhaseChartValues = null;
            _optimizationOpenLoopRealEstimationGainChartValues = null;
            _optimizationOpenLoopRealEstimationPhaseChartValues = null;
            _optimizationCloseLoopEstimationGainChartValues = null;
            _optimizationRealCloseLoopEstimationGainChartValues = null;
            _optimizationRealCloseLoopEstimationPhaseChartValues = null;
            _optimizationCloseLoopEstimationPhaseChartValues = null;

            _dProportionalGain = 1.0;
            _dIntegralGain = 0.0;

            _dGainMargin = null;
            _dPhaseMargin = null;
            _dDesiredDampingRate = 0.6;
            _dDesiredPhaseMargin = 86.0;
            // Reads _myMC through MaximumBandwidth, so it must run after the controller is
            // resolved.
            _dDesiredBandwidth = Math.Round(MaximumBandwidth / 2.0, 0);

            // Bode plot parameters for verification
            _dVerificationSignalAmplitude = 70.0;
            _dRealAppliedCurrentValue = 0.0f;
            _dSystemResponse = 80;

            _dAchievedBandwidth = null;
            _dVerifiedBandwidth = null;

            _identifiedOnlineSystemTransferFunction = null;

            _sDataDisplayedInChart = SHOW_OPEN_LOOP_SYSTEM;
            _startVerificationButtonVisibility = Visibility.Visible;
            _verificationErrorFound = null;
            _verificationStatusMessage = "Click \"Start verification\" to check the close loop system response.";

            _verificationGainChartValues = null;
            _verificationPhaseChartValues = null;

            _onlineIdentificationResultVisibility = Visibility.Collapsed;

            _identifiedMotorFriction = 0.0;
            _identifiedMotorInertia = 0.0;

            _realAppliedTorqueValue = 0.0;

            _useTimeDomainIdentification = false;

            // Reassigns the readonly lists, which C# allows inside a constructor. The new lists
            // hold the same entries as the initializers.
            _timeDomainModes = new List<string>() { TIME_DOMAIN_STEP, TIME_DOMAIN_PRBS };
            _frequencyDomainModes = new List<string>() { FREQUENCY_DOMAIN_MULTISINUS, FREQUENCY_DOMAIN_SWEEP, FREQUENCY_DOMAIN_PRBS };

            // The fields are set directly so the mode setters do not run yet. LoadConfiguration
            // may then apply the saved modes through the setters.
            _selectedTimeDomainMode = _timeDomainModes[0];
            _selectedFrequencyDomainMode = _frequencyDomainModes[0];
            // Start is enabled only if the active test reports that it can run.
            _isStartOnlineIdentificationEnabled = (_activeOnlineIdentificationTest != null) ? _activeOnlineIdentificationTest.CanTestRun() : false;
            _startOnlineIdentificationButtonVisibility = Visibility.Visible;

            _onlineIdentificationErrorFound = null;
            // The colour is parsed once here and reused by both status-colour properties.
            _baseBrush = (SolidColorBrush)(new BrushConverter().ConvertFrom("#575859"));
            _onlineIdentificationStatusMessage = "Click \"Start identification\" to begin the online identification the motor.";

            // Cancellation support is switched on, but both stop commands call the test's Stop
            // method instead of CancelAsync.
            _bWorkerOnlineIdentification = new BackgroundWorker();
            _bWorkerOnlineIdentification.DoWork += WorkerOnlineIdentificationDoWork;
            _bWorkerOnlineIdentification.WorkerSupportsCancellation = true;
            _bWorkerOnlineIdentification.RunWorkerCompleted += WorkerOnlineIdentificationWorkCompleted;

            _bWorkerVerification = new BackgroundWorker();
            _bWorkerVerification.DoWork += WorkerVerificationDoWork;
            _bWorkerVerification.WorkerSupportsCancellation = true;
            _bWorkerVerification.RunWorkerCompleted += WorkerVerificationWorkCompleted;

            // Initialize commands
            StartOnlineIdentificationCommand = new DelegateCommand<object>(OnStartOnlineIdentification);
            StopOnlineIdentificationCommand = new DelegateCommand<object>(OnStopOnlineIdentification);

            StartVerificationCommand = new DelegateCommand<object>(OnStartVerification);
            StopVerificationCommand = new DelegateCommand<object>(OnStopVerification);

            CloseWindowCommand = new DelegateCommand<object>(OnCloseWindow);

            UpdateOptimizationCommand = new DelegateCommand<object>(OnUpdateOptimization);
            UpdateControllerUsingDiscretePolePlacementCommand = new DelegateCommand<object>(OnUpdateControllerUsingDIscretePolePlacement);

            // Marks the wizard as open on the controller and lets other code close it through the
            // controller's WizardCloseCommand. OnWindowClose clears the flag.
            _myMC.WizardWindowOpen = true;
            _myMC.WizardCloseCommand = CloseWindowCommand;

            // This runs after _velocityTuningTest is set, because the frequency-mode setter may
            // assign that test as the active one. It loads into fields, so the notification below
            // publishes the saved chart selection without running an optimization.
            LoadConfiguration();

            OnPropertyChanged(() => DataDisplayedInChart);

            // Pushes the initial values of the identification and verification bindings in one
            // batch.
            UpdateOnlineIdentificationParameters();
            UpdateVerificationParameters();
        }
        #endregion

        #region Properties

        // get and set the window
        public RadWindow Window
        {
            get { return _window; }
            set { _window = value; }
        }

        public string WindowHeader
        {
            get
            {
                // Built from the current drive info on each read.
                return "Velocity Loop Tuning: " + _mcManager.CurrentDriveInfo.Name;
            }
        }

        // step and pulse sequence
        public double MinimumFrequency
        {
            get { return _dMinimumFrequency; }
            set
            {
                _dMinimumFrequency = value;
                OnPropertyChanged("MinimumFrequency");
            }
        }
        public double MaximumFrequency
        {
            get { return _dMaximumFrequency; }
            set
            {
                _dMaximumFrequency = value;
                OnPropertyChanged("MaximumFrequency");
            }
        }
        public RadObservableCollection<ChartPoint> OnlineDataGainChartValues
        {
            get
            {
                return _onlineDataGainChartValues;
            }
            set
            {
                _onlineDataGainChartValues = value;
                OnPropertyChanged("OnlineDataGainChartValues");
            }
        }
        public RadObservableCollection<ChartPoint> OnlineEstimationGainChartValues
        {
            get
            {
                return _onlineEstimationGainChartValues;
            }
            set
            {
                _onlineEstimationGainChartValues = value;
                OnPropertyChanged("OnlineEstimationGainChartValues");
            }
        }
        public RadObservableCollection<ChartPoint> OnlineDataPhaseChartValues
        {
            get
            {
                return _onlineDataPhaseChartValues;
            }
            set
            {
                _onlineDataPhaseChartValues = value;
                OnPropertyChanged("OnlineDataPhaseChartValues");
            }
        }
        public RadObservableCollection<ChartPoint> OnlineEstimationPhaseChartValues
        {
            get
            {
                return _onlineEstimationPhaseChartValues;
            }
            set
            {
                _onlineEstimationPhaseChartValues = value;
                OnPropertyChanged("OnlineEstimationPhaseChartValues");
            }
        }
        public Brush LegendBackground
        {
            get
            {
                // Returns a new brush on every read, using the configured overlay colour at 70%
                // opacity.
                return new SolidColorBrush { Color = (Color)MCManager.Models.ConfigParametersManager.Instance.GetValue("chart_overlay_background_color"), Opacity = 0.7 };
            }
        }

        public byte OnlineIdentificationCurrentLevelPercentage
        {
            get { return _onlineIdentificationCurrentLevelPercentage; }
            set { _onlineIdentificationCurrentLevelPercentage = value; OnPropertyChanged("OnlineIdentificationCurrentLevelPercentage"); }
        }

        public Visibility OnlineIdentificationResultVisibility
        {
            get { return _onlineIdentificationResultVisibility; }
            set
            {
                _onlineIdentificationResultVisibility = value;
                OnPropertyChanged("OnlineIdentificationResultVisibility");

                // Showing the results at once recomputes the optimization with the current gains.
                // Hiding them only disables navigation to the optimization step.
                if (_onlineIdentificationResultVisibility == Visibility.Visible)
                {
                    UpdateOptimizationCommand.Execute(null);
                }
                OnPropertyChanged(() => AllowNavigateToOptimization);
            }
        }

        public bool AllowNavigateToOptimization
        {
            get { return OnlineIdentificationResultVisibility == Visibility.Visible; }
        }

        public double IdentifiedMotorFriction
        {
            get { return _identifiedMotorFriction; }
        }

        public double IdentifiedMotorInertia
        {
            get { return _identifiedMotorInertia; }
        }

        public bool UseTimeDomainIdentification
        {
            get { return _useTimeDomainIdentification; }
            set
            {
                _useTimeDomainIdentification = value;

                // Assigning the current mode to itself re-runs that mode's setter. That setter
                // recomputes the active test and whether Start is enabled, so switching domains
                // updates both.
                if (_useTimeDomainIdentification)
                {
                    SelectedTimeDomainMode = SelectedTimeDomainMode;
                }
                else
                {
                    SelectedFrequencyDomainMode = SelectedFrequencyDomainMode;
                }

                OnPropertyChanged("UseTimeDomainIdentification");
            }
        }

        public List<string> TimeDomainModes
        {
            get { return _timeDomainModes; }
        }

        public List<string> FrequencyDomainModes
        {
            get { return _frequencyDomainModes; }
        }

        public string SelectedTimeDomainMode
        {
            get { return _selectedTimeDomainMode; }
            set
            {
                _selectedTimeDomainMode = value;
                // The active test is cleared, so IsStartOnlineIdentificationEnabled becomes false
                // for every time-domain mode.
                _activeOnlineIdentificationTest = null;
                IsStartOnlineIdentificationEnabled = (_activeOnlineIdentificationTest != null) ? _activeOnlineIdentificationTest.CanTestRun() : false;

                OnPropertyChanged("SelectedTimeDomainMode");
            }
        }

        public string SelectedFrequencyDomainMode
        {
            get { return _selectedFrequencyDomainMode; }
            set
            {
                _selectedFrequencyDomainMode = value;

                // Only Multi-Sinus binds the velocity tuning test. Sine Sweep and PRBS leave no
                // active test, which disables Start.
                if (_selectedFrequencyDomainMode == FREQUENCY_DOMAIN_MULTISINUS)
                {
                    _activeOnlineIdentificationTest = _velocityTuningTest;
                }
                else
                {
                    _activeOnlineIdentificationTest = null;
                }

                IsStartOnlineIdentificationEnabled = (_activeOnlineIdentificationTest != null) ? _activeOnlineIdentificationTest.CanTestRun() : false;

                OnPropertyChanged("SelectedFrequencyDomainMode");
            }
        }

        public bool IsStartOnlineIdentificationEnabled
        {
            get { return _isStartOnlineIdentificationEnabled; }
            set
            {
                _isStartOnlineIdentificationEnabled = value;
                OnPropertyChanged("IsStartOnlineIdentificationEnabled");
            }
        }

        public Visibility StartOnlineIdentificationButtonVisibility
        {
            get { return _startOnlineIdentificationButtonVisibility; }
            set { _startOnlineIdentificationButtonVisibility = value; OnPropertyChanged("StartOnlineIdentificationButtonVisibility"); }
        }

        public string OnlineIdentificationStatusMessage
        {
            get { return _onlineIdentificationStatusMessage; }
            set { _onlineIdentificationStatusMessage = value; OnPropertyChanged("OnlineIdentificationStatusMessage"); }
        }

        public Brush OnlineIdentificationStatusColor
        {
            get
            {
                // if error is not found, return base brush
                if (!_onlineIdentificationErrorFound.HasValue)
                {
                    return _baseBrush;
                }


                // return success or failure color
                return (_onlineIdentificationErrorFound.Value ? MCManager.LayoutValues.WizardErrorBrush : MCManager.LayoutValues.WizardSuccessBrush);
            }
        }

        public double OnlineIdentificationSignalAmplitude
        {
            get { return _dIdentificationSignalAmplitude; }
            set
            {
                _dIdentificationSignalAmplitude = value;
                OnPropertyChanged(() => OnlineIdentificationSignalAmplitude);
                // Refreshes the displayed torque value together with the amplitude.
                UpdateRealAppliedTorque();
            }
        }

        /// <summary>
        /// Both amplitude limits come from the test object, so identification and verification
        /// share the same range.
        /// </summary>
        public double OnlineIdentificationMaxSignalAmplitude
        {
            get { return _velocityTuningTest.MaxSignalAmplitude; }
        }

        public double OnlineIdentificationMinSignalAmplitude
        {
            get { return _velocityTuningTest.MinSignalAmplitude; }
        }

        public double OnlineEstimationCutoffFrequency
        {
            get { return _onlineEstimationCutoffFrequency; }
        }

        public double OnlineDataCutoffFrequency
        {
            get { return _onlineDataCutoffFrequency; }
        }

        public double OnlineEstimationGain
        {
            get { return _onlineEstimationGain; }
        }

        public double OnlineEstimationPole
        {
            get { return _onlineEstimationPole; }
        }

        public double RealAppliedTorqueValue
        {
            get { return _realAppliedTorqueValue; }
        }

        public string TorqueUnits
        {
            get { return UnitsConverter.GetTorqueUnits(_myMC); }
        }

        public double MinimumFrequencyCloseLoop
        {
            get { return _dMinimumFrequencyCloseLoop; }
            set
            {
                _dMinimumFrequencyCloseLoop = value;
                OnPropertyChanged(() => MinimumFrequencyCloseLoop);
            }
        }
        public double MaximumFrequencyCloseLoop
        {
            get { return _dMaximumFrequencyCloseLoop; }
            set
            {
                _dMaximumFrequencyCloseLoop = value;
                OnPropertyChanged(() => MaximumFrequencyCloseLoop);
            }
        }
        public RadObservableCollection<ChartPoint> ControllerGainChartValues
        {
            get
            {
                return _controllerGainChartValues;
            }
            set
            {
                _controllerGainChartValues = value;
                OnPropertyChanged(() => ControllerGainChartValues);
            }
        }
        public RadObservableCollection<ChartPoint> ControllerPhaseChartValues
        {
            get
            {
                return _controllerPhaseChartValues;
            }
            set
            {
                _controllerPhaseChartValues = value;
                OnPropertyChanged(() => ControllerPhaseChartValues);
            }
        }
        public RadObservableCollection<ChartPoint> OptimizationOpenLoopEstimationGainChartValues
        {
            get
            {
                return _optimizationOpenLoopEstimationGainChartValues;
            }
            set
            {
                _optimizationOpenLoopEstimationGainChartValues = value;
                OnPropertyChanged(() => OptimizationOpenLoopEstimationGainChartValues);
            }
        }
        public RadObservableCollection<ChartPoint> OptimizationOpenLoopEstimationPhaseChartValues
        {
            get
            {
                return _optimizationOpenLoopEstimationPhaseChartValues;
            }
            set
            {
                _optimizationOpenLoopEstimationPhaseChartValues = value;
                OnPropertyChanged(() => OptimizationOpenLoopEstimationPhaseChartValues);
            }
        }

        public RadObservableCollection<ChartPoint> OptimizationOpenLoopRealEstimationGainChartValues
        {
            get
            {
                return _optimizationOpenLoopRealEstimationGainChartValues;
            }
            set
            {
                _optimizationOpenLoopRealEstimationGainChartValues = value;
                OnPropertyChanged(() => OptimizationOpenLoopRealEstimationGainChartValues);
            }
        }
        public RadObservableCollection<ChartPoint> OptimizationOpenLoopRealEstimationPhaseChartValues
        {
            get
            {
                return _optimizationOpenLoopRealEstimationPhaseChartValues;
            }
            set
            {
                _optimizationOpenLoopRealEstimationPhaseChartValues = value;
                OnPropertyChanged(() => OptimizationOpenLoopRealEstimationPhaseChartValues);
            }
        }

        public RadObservableCollection<ChartPoint> OptimizationCloseLoopEstimationGainChartValues
        {
            get
            {
                return _optimizationCloseLoopEstimationGainChartValues;
            }
            set
            {
                _optimizationCloseLoopEstimationGainChartValues = value;
                OnPropertyChanged(() => OptimizationCloseLoopEstimationGainChartValues);
            }
        }
        public RadObservableCollection<ChartPoint> OptimizationRealCloseLoopEstimationGainChartValues
        {
            get
            {
                return _optimizationRealCloseLoopEstimationGainChartValues;
            }
            set
            {
                _optimizationRealCloseLoopEstimationGainChartValues = value;
                OnPropertyChanged(() => OptimizationRealCloseLoopEstimationGainChartValues);
            }
        }
        public RadObservableCollection<ChartPoint> OptimizationRealCloseLoopEstimationPhaseChartValues
        {
            get
            {
                return _optimizationRealCloseLoopEstimationPhaseChartValues;
            }
            set
            {
                _optimizationRealCloseLoopEstimationPhaseChartValues = value;
                OnPropertyChanged(() => OptimizationRealCloseLoopEstimationPhaseChartValues);
            }
        }
        public RadObservableCollection<ChartPoint> OptimizationCloseLoopEstimationPhaseChartValues
        {
            get
            {
                return _optimizationCloseLoopEstimationPhaseChartValues;
            }
            set
            {
                _optimizationCloseLoopEstimationPhaseChartValues = value;
                OnPropertyChanged(() => OptimizationCloseLoopEstimationPhaseChartValues);
            }
        }
        public string DataDisplayedInChart
        {
            get { return _sDataDisplayedInChart; }
            set
            {
                _sDataDisplayedInChart = value;
                // Any change to the chart selection re-runs the full optimization before the
                // change is announced.
                UpdateOptimizationCommand.Execute(null);
                OnPropertyChanged(() => DataDisplayedInChart);
            }
        }
        public double ProportionalGain
        {
            get { return _dProportionalGain; }
            set
            {
                // Each gain change rebuilds every optimization series and the margins, then
                // refreshes the derived integral frequency.
                _dProportionalGain = value;
                OnPropertyChanged(() => ProportionalGain);
                UpdateOptimizationCommand.Execute(null);
                OnPropertyChanged(() => ControllerIntegralFrequency);
            }
        }
        public double IntegralGain
        {
            get { return _dIntegralGain; }
            set
            {
                _dIntegralGain = value;
                OnPropertyChanged(() => IntegralGain);
                UpdateOptimizationCommand.Execute(null);
                OnPropertyChanged(() => ControllerIntegralFrequency);
            }
        }

        public double ControllerIntegralFrequency
        {
            // Computes Ki / (2π·Kp), rounded to two places. Kp 2 with Ki 12.566 gives 1.0 Hz, and
            // any Kp at or below 0 gives 0.
            get { return Math.Round((ProportionalGain > 0.0 ? (IntegralGain / (ProportionalGain * 2.0 * Math.PI)) : 0.0), 2); }
        }
        public string GainMarginValue
        {
            get
            {
                // Shows the margin rounded to two places with its unit, or N/A when it is null.
                return (_dGainMargin.HasValue ? (Math.Round(_dGainMargin.Value, 2) + " dB") : "N/A");
            }
        }
        public string PhaseMarginValue
        {
            get
            {
                return (_dPhaseMargin.HasValue ? (Math.Round(_dPhaseMargin.Value, 2) + " degrees") : "N/A");
            }
        }
        public string AchievedBandwidth
        {
            get
            {
                return (_dAchievedBandwidth.HasValue ? (Math.Round(_dAchievedBandwidth.Value, 2) + " Hz") : "N/A");
            }
        }
        public string VerifiedBandwidth
        {
            get
            {
                return (_dVerifiedBandwidth.HasValue ? (Math.Round(_dVerifiedBandwidth.Value, 2) + " Hz") : "N/A");
            }
        }
        public string IsCloseLoopStable
        {
            get
            {
                // A stable result needs at least one margin. Both margins null gives No, and any
                // present margin that is NaN or negative gives No. Otherwise the result is Yes, so
                // one non-negative margin with the other null counts as stable. For example, a
                // gain margin of 8 dB with no phase margin gives Yes, while a phase margin of -5
                // gives No.
                bool bIsStable = true;
                if (!_dGainMargin.HasValue && !_dPhaseMargin.HasValue)
                {
                    bIsStable = false;
                }
                else if ((_dGainMargin.HasValue && (double.IsNaN(_dGainMargin.Value) || _dGainMargin.Value < 0.0))
                   || (_dPhaseMargin.HasValue && (double.IsNaN(_dPhaseMargin.Value) || _dPhaseMargin.Value < 0.0)))
                {
                    bIsStable = false;
                }

                return (bIsStable ? "Yes" : "No");
            }
        }

        public string StabilityStatus
        {
            get
            {
                // Derived from the Yes/No string, so the stability rules live only in
                // IsCloseLoopStable.
                return ((IsCloseLoopStable == "Yes") ? "STABLE" : "UNSTABLE");
            }
        }

        public Brush StabilityStatusColor
        {
            get
            {
                return ((IsCloseLoopStable == "Yes") ? MCManager.LayoutValues.WizardSuccessBrush : MCManager.LayoutValues.WizardErrorBrush);
            }
        }

        public bool IsSystemUnstable
        {
            get
            {
                return StabilityStatus == "UNSTABLE";
            }
        }

        public string IsMarginInRange
        {
            // The bounds are strict: 20 and 60 degrees both give No, and 45 gives Yes.
            get { return (_dPhaseMargin.HasValue && _dPhaseMargin.Value > 20.0 && _dPhaseMargin.Value < 60.0) ? "Yes" : "No"; }
        }
        public double DesiredDampingRate
        {
            get { return _dDesiredDampingRate; }
            set
            {
                _dDesiredDampingRate = value;
                OnPropertyChanged(() => DesiredDampingRate);
                // Pole placement runs with the new damping rate before DesiredPhaseMargin is
                // updated. It changes the gains only when an identified model exists.
                UpdateControllerUsingDiscretePolePlacementCommand.Execute(null);
                DesiredPhaseMargin = TuningUtils.Instance.GetPhaseMarginFromDampingRate(_dDesiredDampingRate);
            }
        }
        public double DesiredPhaseMargin
        {
            get { return _dDesiredPhaseMargin; }
            set
            {
                _dDesiredPhaseMargin = value;
                OnPropertyChanged(() => DesiredPhaseMargin);
            }
        }
        public double DesiredBandwidth
        {
            get { return _dDesiredBandwidth; }
            set
            {
                _dDesiredBandwidth = value;
                OnPropertyChanged(() => DesiredBandwidth);
                // Pole placement re-runs with the new target. Through the gain setters, this
                // rebuilds the optimization charts.
                UpdateControllerUsingDiscretePolePlacementCommand.Execute(null);
            }
        }
        public double MaximumBandwidth
        {
            // Upper limit for the desired bandwidth, read from the controller's velocity loop
            // settings on each access.
            get { return _myMC.ConfigHelperSync.VelocityLoopSettings.BandwidthHighBoundary; }
        }
        public double RealAppliedCurrentValue
        {
            get { return _dRealAppliedCurrentValue; }
        }
        public double SystemResponse
        {
            get { return _dSystemResponse; }
            set
            {
                _dSystemResponse = value;
                OnPropertyChanged(() => SystemResponse);

                // Maps the percent onto a bandwidth between dA, the plant cutoff, and dB, the
                // midpoint toward MaximumBandwidth. The result is then clamped to at most
                // MaximumBandwidth and at least the plant cutoff. With a cutoff of 100 and a
                // maximum of 400, dB is 250 and 80% gives 220 Hz. With a cutoff of 500 above a 400
                // maximum, dB is 400 and the final Math.Max returns 500.
                double dSystemBandwidth = OnlineDataCutoffFrequency;
                double dA = dSystemBandwidth;
                double dB = Math.Min(((dSystemBandwidth + MaximumBandwidth) / 2.0), MaximumBandwidth);

                // Goes through the DesiredBandwidth setter, so pole placement and the optimization
                // run again.
                DesiredBandwidth = Math.Max(Math.Min(dA + ((dB - dA) * _dSystemResponse / 100.0), MaximumBandwidth), dSystemBandwidth);
            }
        }
        public Visibility StartVerificationButtonVisibility
        {
            get { return _startVerificationButtonVisibility; }
            set
            {
                _startVerificationButtonVisibility = value;
                OnPropertyChanged(() => StartVerificationButtonVisibility);
            }
        }
        public string VerificationStatusMessage
        {
            get { return _verificationStatusMessage; }
            set
            {
                _verificationStatusMessage = value;
                OnPropertyChanged(() => VerificationStatusMessage);
            }
        }

        public Brush VerificationStatusColor
        {
            get
            {
                // if error is not found, return base brush
                if (!_verificationErrorFound.HasValue)
                {
                    return _baseBrush;
                }

                // return success or failure color
                return (_verificationErrorFound.Value ? MCManager.LayoutValues.WizardErrorBrush : MCManager.LayoutValues.WizardSuccessBrush);
            }
        }

        public RadObservableCollection<ChartPoint> VerificationGainChartValues
        {
            get
            {
                return _verificationGainChartValues;
            }
            set
            {
                _verificationGainChartValues = value;
                OnPropertyChanged(() => VerificationGainChartValues);
            }
        }
        public RadObservableCollection<ChartPoint> VerificationPhaseChartValues
        {
            get
            {
                return _verificationPhaseChartValues;
            }
            set
            {
                _verificationPhaseChartValues = value;
                OnPropertyChanged(() => VerificationPhaseChartValues);
            }
        }
        public double VerificationSignalAmplitude
        {
            get { return _dVerificationSignalAmplitude; }
            set
            {
                _dVerificationSignalAmplitude = value;
                OnPropertyChanged(() => VerificationSignalAmplitude);

                // Computes rated current × percent / 100, rounded to whole units. A rating of 4 at
                // 70% gives 2.8, which is shown as 3.
                _dRealAppliedCurrentValue = Math.Round((_myMC.ConfigHelperSync.MotorSettings.MotorRatedCurrent * _dVerificationSignalAmplitude) / 100.0, 0);
                OnPropertyChanged(() => RealAppliedCurrentValue);
            }
        }

        public double VerificationMaxSignalAmplitude
        {
            get { return _velocityTuningTest.MaxSignalAmplitude; }
        }

        public double VerificationMinSignalAmplitude
        {
            get { return _velocityTuningTest.MinSignalAmplitude; }
        }

        public UInt32 ProportionalGainRegisterValue
        {
            // Reads and writes the drive register through ConfigHelperSync.
            // WorkerVerificationWorkCompleted re-announces it after OnStartVerification writes new
            // gains.
            get { return _myMC.ConfigHelperSync.VelocityLoopSettings.ProportionalGain; }
            set
            {
                _myMC.ConfigHelperSync.VelocityLoopSettings.ProportionalGain = value;
            }
        }

        public UInt32 IntegralGainRegisterValue
        {
            get { return _myMC.ConfigHelperSync.VelocityLoopSettings.IntegralGain; }
        }
        #endregion

        #region Methods
        private void UpdateRealAppliedTorque()
        {
            // Peak torque is peak current times rated torque per rated current, then converted
            // with torqueValueToRated.
            double dTorquePeakValue = _myMC.UnitsConverter.torqueValueToRated(_myMC.ConfigHelperSync.MotorSettings.PeakCurrent * _myMC.ConfigHelperSync.MotorSettings.MotorRatedTorque / _myMC.ConfigHelperSync.MotorSettings.MotorRatedCurrent);

            // applied current will be pulled from the test
            double dResultingTorqueForward = -dTorquePeakValue;

            // The result is the smaller magnitude of two values: the peak clipped by
            // MaximumTorque, and the negative peak clipped by MinimumTorque. With a peak of 300, a
            // maximum of 250 and a minimum of -200, the candidates are 250 and 200, so the result
            // is 200.
            double dValueHelper = Math.Min(_myMC.ConfigHelperSync.MotionLimitsSettings.MaximumTorque, dTorquePeakValue);
            double dResultingTorqueReverse = Math.Max(_myMC.ConfigHelperSync.MotionLimitsSettings.MinimumTorque, dResultingTorqueForward);
            _realAppliedTorqueValue = Math.Round(Math.Min(Math.Abs(dValueHelper), Math.Abs(dResultingTorqueReverse)), 0); // test is done with negative torque

            OnPropertyChanged(() => RealAppliedTorqueValue);
        }

        /// <summary>
        /// Counts the decimal order of the cutoff and sets the chart span from one decade above it
        /// to two decades below it, bounded to 10 Hz through 10 kHz.
        /// </summary>
        private void UpdateLimitFrequenciesFromCutoffFrequency(double cutoffFrequency)
        {
            int iCurrentOrder;

            // Above 1 the loop divides until the value is at most 1. For 250 the steps are 25, 2.5
            // and 0.25, so the order is 3; the maximum becomes 10^4 and the minimum becomes
            // max(10, 10) = 10.
            if (cutoffFrequency > 1.0)
            {
                iCurrentOrder = 0;
                while (cutoffFrequency > 1)
                {
                    cutoffFrequency /= 10.0;
                    iCurrentOrder++;
                }
            }
            else
            {
                // At or below 1 the order starts at 2 and drops once per multiply. For 0.05 the
                // steps are 0.5 and 5, so the order is 0 and both limits become 10. Exactly 1.0
                // keeps order 2, which gives a maximum of 1000 and a minimum of 10.
                iCurrentOrder = 2;
                while (cutoffFrequency < 1)
                {
                    cutoffFrequency *= 10.0;
                    iCurrentOrder--;
                }
            }

            // Going through the setters raises a change notification for each limit.
            MaximumFrequency = Math.Min(Math.Pow(10, 4), Math.Pow(10, iCurrentOrder + 1));
            MinimumFrequency = Math.Max(Math.Pow(10, 1), Math.Pow(10, iCurrentOrder - 2));
        }

        private void UpdateGainAndPhaseMargins()
        {
            // Both margins start as null, so any path that finds no crossing reports N/A.
            _dGainMargin = null;
            _dPhaseMargin = null;

            try
            {
                // phase margin
                if (_optimizationOpenLoopEstimationGainChartValues[0].YValue.Value > 0)
                {
                    // The first point below 0 dB is taken as the crossover, and the phase there
                    // plus 180 gives the margin. For example, a phase of -120 degrees gives a 60
                    // degree margin.
                    int iIndex = -1;
                    for (int i = 0; i < _optimizationOpenLoopEstimationGainChartValues.Count; i++)
                    {
                        if (_optimizationOpenLoopEstimationGainChartValues[i].YValue.Value < 0)
                        {
                            iIndex = i;
                            break;
                        }
                    }
                    if (iIndex != -1)
                    {
                        _dPhaseMargin = (180.0 + _optimizationOpenLoopEstimationPhaseChartValues[iIndex].YValue.Value);
                    }
                    else
                    {
                        _dPhaseMargin = null;
                    }
                }

                // gain margin
                int iIndex2 = -1;
                // The gain margin uses the first point where the phase falls below -180 degrees,
                // and the negated gain there is the margin; -8 dB gives 8 dB. The gain and phase
                // series share indexes because OnUpdateOptimization fills them in the same loop.
                for (int i = 0; i < this._optimizationOpenLoopEstimationPhaseChartValues.Count; i++)
                {
                    if (_optimizationOpenLoopEstimationPhaseChartValues[i].YValue.Value < -180.0)
                    {
                        iIndex2 = i;
                        break;
                    }
                }
                if (iIndex2 != -1)
                {
                    _dGainMargin = (-_optimizationOpenLoopEstimationGainChartValues[iIndex2].YValue.Value);
                }
                else
                {
                    _dGainMargin = null;
                }
            }
            catch (Exception exc)
            {
                // A null or empty series throws when it is read. Both margins are then reported as
                // N/A.
                _dGainMargin = null;
                _dPhaseMargin = null;
            }

            // Every display that depends on the margins is refreshed, on the failure path too.
            OnPropertyChanged("GainMarginValue");
            OnPropertyChanged("PhaseMarginValue");
            OnPropertyChanged("IsCloseLoopStable");
            OnPropertyChanged("StabilityStatus");
            OnPropertyChanged("StabilityStatusColor");
            OnPropertyChanged("IsSystemUnstable");
            OnPropertyChanged("IsMarginInRange");
        }

        private void UpdateIdentificationBodePlotsParameters()
        {
            // Only raises notifications, so the values must already be in the fields.
            OnPropertyChanged("MaximumFrequency");
            OnPropertyChanged("MinimumFrequency");
            OnPropertyChanged("OnlineEstimationCutoffFrequency");
            OnPropertyChanged("OnlineDataCutoffFrequency");
        }

        private void UpdateOptimizationBodePlotsParameters()
        {
            OnPropertyChanged("MaximumFrequencyCloseLoop");
            OnPropertyChanged("MinimumFrequencyCloseLoop");
        }

        private void UpdateOptimizationParameters()
        {
            // Re-announces the gains, the margin displays and the damping rate after an
            // optimization pass.
            OnPropertyChanged("ProportionalGain");
            OnPropertyChanged("IntegralGain");
            OnPropertyChanged("GainMarginValue");
            OnPropertyChanged("PhaseMarginValue");
            OnPropertyChanged("IsCloseLoopStable");
            OnPropertyChanged("StabilityStatus");
            OnPropertyChanged("StabilityStatusColor");
            OnPropertyChanged("IsSystemUnstable");
            OnPropertyChanged("IsMarginInRange");
            OnPropertyChanged("DesiredDampingRate");
        }

        private void UpdateOnlineIdentificationParameters()
        {
            // Bulk refresh of the identification bindings. The constructor calls it once, after
            // the saved settings are loaded.
            OnPropertyChanged("OnlineIdentificationCurrentLevelPercentage");
            OnPropertyChanged("OnlineIdentificationResultVisibility");

            OnPropertyChanged("IdentifiedMotorFriction");
            OnPropertyChanged("IdentifiedMotorInertia");

            OnPropertyChanged("TimeDomainModes");
            OnPropertyChanged("FrequencyDomainModes");

            OnPropertyChanged("SelectedTimeDomainMode");
            OnPropertyChanged("SelectedFrequencyDomainMode");

            OnPropertyChanged("IsStartOnlineIdentificationEnabled");
            OnPropertyChanged("StartOnlineIdentificationButtonVisibility");
            OnPropertyChanged("OnlineIdentificationStatusMessage");
            OnPropertyChanged("OnlineIdentificationStatusColor");
            OnPropertyChanged("OnlineIdentificationSignalAmplitude");
            OnPropertyChanged("OnlineIdentificationMinSignalAmplitude");
            OnPropertyChanged("OnlineIdentificationMaxSignalAmplitude");
            OnPropertyChanged("OnlineEstimationGain");
            OnPropertyChanged("OnlineEstimationPole");
        }

        private void UpdateVerificationParameters()
        {
            OnPropertyChanged(() => StartVerificationButtonVisibility);
            OnPropertyChanged(() => VerificationStatusMessage);
            OnPropertyChanged(() => VerificationStatusColor);
        }

        // method for saving and loading settings for the next time the window is opened
        public void SaveConfiguration()
        {
            // Writes five lines in the order LoadConfiguration reads them: level percent,
            // time-domain flag, time mode, frequency mode and chart selection. FileMode.Create
            // replaces any earlier file. Any failure is swallowed, so closing the window never
            // fails because of storage.
            try
            {
                // Uses the user store scoped to this assembly, so the settings are kept per user.
                IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForAssembly();
                StreamWriter writer = new StreamWriter(new IsolatedStorageFileStream(VELOCITY_TUNING_SETTINGS_FILE_NAME, FileMode.Create, isoFile));

                if (writer != null)
                {
                    writer.WriteLine(_onlineIdentificationCurrentLevelPercentage);
                    writer.WriteLine(_useTimeDomainIdentification);
                    writer.WriteLine(_selectedTimeDomainMode);
                    writer.WriteLine(_selectedFrequencyDomainMode);
                    writer.WriteLine(_sDataDisplayedInChart);

                    writer.Flush();
                    writer.Close();

                }
            }
            catch { /* ignore any errors */ }
        }

        private void LoadConfiguration()
        {
            // Reads the five-line file into fields. A missing file or a line that fails to parse
            // stops the read. Later values then keep their defaults, while values already read
            // stay loaded.
            StreamReader reader = null;

            try
            {
                IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForAssembly();
                reader = new StreamReader(new IsolatedStorageFileStream(VELOCITY_TUNING_SETTINGS_FILE_NAME, FileMode.Open, isoFile));

                if (reader != null)
                {
                    // These field assignments skip the setters, so the time-domain flag does not
                    // re-run mode selection here.
                    _onlineIdentificationCurrentLevelPercentage = byte.Parse(reader.ReadLine());
                    _useTimeDomainIdentification = bool.Parse(reader.ReadLine());
                    var tmd = reader.ReadLine();
                    // check if the last mode saved is still applicable for time and frequency domain as restrictions may change over time on the back-end
                    if (TimeDomainModes.Contains(tmd))
                        SelectedTimeDomainMode = tmd;
                    // The frequency setter runs after the time setter. When both saved modes are
                    // valid, the frequency mode therefore decides the final active test and
                    // whether Start is enabled.
                    var fmd = reader.ReadLine();
                    if (FrequencyDomainModes.Contains(fmd))
                        SelectedFrequencyDomainMode = fmd;
                    // The saved chart selection is taken as written, with no check against the
                    // SHOW_ values.
                    _sDataDisplayedInChart = reader.ReadLine();
                }
            }
            catch { return; }
            finally
            {
                // The reader is closed in finally, so the stream is released whether the read
                // succeeds or fails.
                if (reader != null)
                    reader.Close();
            }
        }

        private void UpdateOnlineIdentificationStatusMessage(bool? bErrorFound, string message)
        {
            // The error flag is set before the colour notification so the binding reads the new
            // state. The text goes through ErrorManager's formatter, and this method is called
            // from the worker's DoWork as well as from the status callback.
            _onlineIdentificationErrorFound = bErrorFound;
            OnPropertyChanged(() => OnlineIdentificationStatusColor);
            OnlineIdentificationStatusMessage = ErrorManager.GetFormattedErrorMessage(message);
        }

        private void UpdateVerificationStatusMessage(bool? bErrorFound, string message)
        {
            // Same ordering as the identification version, but for the verification status.
            _verificationErrorFound = bErrorFound;
            OnPropertyChanged(() => VerificationStatusColor);
            VerificationStatusMessage = ErrorManager.GetFormattedErrorMessage(message);
        }

        #region command helpers

        #endregion
        #endregion

        #region Static Methods
        /// <summary>
        /// Estimates the -3 dB bandwidth of a gain series. The reference level is the mean of the
        /// first five gains minus 3 dB, and the result is the mean frequency of every point where
        /// the gain crosses that level. Returns null for a null channel or when nothing crosses.
        /// </summary>
        private static double? GetBandwidthFromChannel(RadObservableCollection<ChartPoint> channel)
        {
            double? dBandwidth = null;

            if (channel != null)
            {
                double dLowFrequenciesAverage = 0.0;
                // The channel must hold at least five points, or the averaging loop indexes past
                // the end.
                int iFrequenciesCountAverage = 5;
                for (int i = 0; i < iFrequenciesCountAverage; i++)
                {
                    dLowFrequenciesAverage += channel[i].YValue.Value;
                }
                dLowFrequenciesAverage /= iFrequenciesCountAverage;

                double dReferenceGainValue = dLowFrequenciesAverage - 3.0;
                List<double> lfFrequencyAsCutoffFrequency = new List<double>();

                // The comparisons are strict, so a point lying exactly on the reference is not a
                // crossing on either side. Each crossing records the frequency of the later point
                // of its pair.
                for (int i = 1; i < channel.Count; i++)
                {
                    if (((channel[i].YValue.Value < dReferenceGainValue) && (channel[i - 1].YValue.Value > dReferenceGainValue))
                       || ((channel[i].YValue.Value > dReferenceGainValue) && (channel[i - 1].YValue.Value < dReferenceGainValue)))
                    {
                        lfFrequencyAsCutoffFrequency.Add(channel[i].XValue.Value);
                    }
                }

                // Multiple crossings are averaged. For example, with five low points at 0 dB the
                // reference is -3 dB, and crossings at 100 Hz and 300 Hz give 200 Hz.
                if (lfFrequencyAsCutoffFrequency.Count > 0)
                {
                    dBandwidth = 0.0;
                    foreach (double dElement in lfFrequencyAsCutoffFrequency)
                    {
                        dBandwidth = dBandwidth + dElement;
                    }
                    dBandwidth = dBandwidth / lfFrequencyAsCutoffFrequency.Count;
                }
            }

            return dBandwidth;
        }
        #endregion

        #region Commands

        #region Online Identification commands

        #region StartOnlineIdentificationCommand
        public ICommand StartOnlineIdentificationCommand { get; private set; }

        public void OnStartOnlineIdentification(object arg)
        {
            try
            {
                // Start and the results are hidden before the worker starts. Hiding the results
                // also blocks navigation to the optimization step.
                StartOnlineIdentificationButtonVisibility = Visibility.Collapsed;
                OnlineIdentificationResultVisibility = Visibility.Collapsed;

                // A busy worker is left alone, so a second click cannot start a parallel run.
                if (!_bWorkerOnlineIdentification.IsBusy)
                {
                    _bWorkerOnlineIdentification.RunWorkerAsync();
                }
            }
            catch (Exception exc)
            {
                MCManager.Models.MCManagerClass.ShowError("Error running Online Identification: " + exc.Message);
            }
        }
        #endregion

        #region StopOnlineIdentificationCommand
        public ICommand StopOnlineIdentificationCommand { get; private set; }

        public void OnStopOnlineIdentification(object arg)
        {
            try
            {
                // Stop is skipped when the connection is lost. Any exception, including one from a
                // null active test, is reported through ShowError.
                if (!_myMC.ConnectionLost)
                {
                    _activeOnlineIdentificationTest.Stop();
                }
            }
            catch (Exception exc)
            {
                MCManager.Models.MCManagerClass.ShowError(exc.Message);
            }
        }
        #endregion

        #endregion

        #region Verification commands

        #region StartVerificationCommand
        public ICommand StartVerificationCommand { get; private set; }

        public void OnStartVerification(object arg)
        {
            try
            {
                // The designed gains are written to the drive before verification starts, so the
                // test measures the loop with the new controller.
                StartVerificationButtonVisibility = Visibility.Collapsed;

                // update the motor settings
                CurrentLoopControlDriveValues currentLoopControlDriveValues = TuningUtils.Instance.GetCurrentLoopControlDriveValuesFromEMCLValues(ProportionalGain, IntegralGain, 1.0 / _myMC.ConfigHelper.VelocityLoopSettings.VelocityLoopFrecuency);
                // Converts the floating gains to a 16-bit value and a scale, using the loop period
                // 1/VelocityLoopFrecuency. The value is then shifted left by 16 minus the scale;
                // Kp 0x1234 with scale 4 becomes 0x1234 << 12 = 0x01234000.
                _myMC.ConfigHelper.VelocityLoopSettings.ProportionalGain = (uint)currentLoopControlDriveValues.u16Kp << (16 - currentLoopControlDriveValues.u8Scale);
                _myMC.ConfigHelper.VelocityLoopSettings.IntegralGain = (uint)currentLoopControlDriveValues.u16Ki << (16 - currentLoopControlDriveValues.u8Scale);
                // Writes the velocity loop category to the device from the ConfigHelper values set
                // above.
                CategoryHelper.WriteParametersOfCategory(Category.VelocityLoop, _myMC, false, false, true,
                                                            CategoryHelper.GetMotionFriendlyCategoryInfo(Category.VelocityLoop, _myMC));

                // As with identification, a busy verification worker is not restarted.
                if (!_bWorkerVerification.IsBusy)
                {
                    _bWorkerVerification.RunWorkerAsync();
                }
            }
            catch (Exception exc)
            {
                MCManager.Models.MCManagerClass.ShowError("Error running Verification: " + exc.Message);
            }
        }
        #endregion

        #region StopVerificationCommand
        public ICommand StopVerificationCommand { get; private set; }

        public void OnStopVerification(object arg)
        {
            try
            {
                // Stops the same active test object that the verification worker runs.
                if (!_myMC.ConnectionLost)
                {
                    _activeOnlineIdentificationTest.Stop();
                }
            }
            catch (Exception exc)
            {
                MCManager.Models.MCManagerClass.ShowError(exc.Message);
            }
        }
        #endregion

        #endregion

        #region Common Commands

        #region CloseWindowCommando
        public ICommand CloseWindowCommand { get; private set; }

        public void OnCloseWindow(object arg)
        {
            // Only closes the window. Saving the settings and stopping the tests happen in
            // OnWindowClose.
            if (this.Window != null)
            {
                this.Window.Close();
            }
        }
        /// <summary>
        /// Saves the settings first, then stops both tests, each stop going through the connection
        /// check, and finally clears the controller's open flag.
        /// </summary>
        public void OnWindowClose()
        {
            //save the settings
            SaveConfiguration();
            // Stop any commedn that is runnit before we close the window
            StopOnlineIdentificationCommand.Execute(null);
            StopVerificationCommand.Execute(null);
            _myMC.WizardWindowOpen = false; // window no any more open
        }
        #endregion

        #endregion

        #region Wizard Commands

        #region UpdateControllerUsingDiscretePolePlacementCommand
        public ICommand UpdateControllerUsingDiscretePolePlacementCommand { get; private set; }

        public void OnUpdateControllerUsingDIscretePolePlacement(object arg)
        {
            // Runs only after a model has been identified. Negative gains are clamped to zero.
            // Each gain setter re-runs the optimization, so this causes two recomputes, the first
            // with the new Kp and the old Ki.
            if (_identifiedOnlineSystemTransferFunction != null)
            {
                PIController piController = TuningUtils.Instance.GetPIControllerUsingCurrentLoopTuningDiscretePolePlacement(_identifiedOnlineSystemTransferFunction, _dDesiredDampingRate, _dDesiredBandwidth);
                ProportionalGain = Math.Max(piController.dKp, 0.0);
                IntegralGain = Math.Max(piController.dKi, 0.0);
            }
        }
        #endregion

        #region UpdateOptimizationCommand
        public ICommand UpdateOptimizationCommand { get; private set; }

        public void OnUpdateOptimization(object arg)
        {
            // Rebuilds the optimization charts from the identified model and the current gains, in
            // this order: model open loop with its margins, controller alone, model close loop,
            // then two "real" responses built from measured plant points combined with the
            // controller. An exception aborts the remaining steps and is shown to the user.
            try
            {
                // open loop transfer function
                if (_identifiedOnlineSystemTransferFunction != null)
                {
                    // Called on the stored model with the loop sample period before the open-loop
                    // function is built. The identification handler last called
                    // DiscreteToContinuous on this same object.
                    _identifiedOnlineSystemTransferFunction.ContinuousToDiscrete(1.0 / _myMC.ConfigHelperSync.VelocityLoopSettings.VelocityLoopFrecuency);
                    TransferFunction openLoopTransferFunctionTransferFunction = TuningUtils.Instance.GetOpenLoopTransferFunction(_identifiedOnlineSystemTransferFunction, _dProportionalGain, _dIntegralGain);

                    // The close-loop span copies the identification span, so all optimization
                    // curves match the identification charts.
                    _dMaximumFrequencyCloseLoop = _dMaximumFrequency;
                    _dMinimumFrequencyCloseLoop = _dMinimumFrequency;

                    // Uses 700 log-spaced frequencies between the limits; 10 Hz to 10 kHz, for
                    // example, spans three decades.
                    List<double> lfOpenLoopFrequencies = TuningUtils.Instance.GetLogEquidistantPoints(_dMinimumFrequencyCloseLoop, _dMaximumFrequencyCloseLoop, 700);
                    Bode bode = openLoopTransferFunctionTransferFunction.ComputeBode(lfOpenLoopFrequencies);
                    List<double> OpenLoopChannelGain = bode.GetGains();
                    List<double> OpenLoopChannelPhase = bode.GetPhases();

                    // The fields are assigned directly and notifications are suspended while the
                    // series fill. One property change is raised afterwards, so each chart redraws
                    // once with the complete series.
                    _optimizationOpenLoopEstimationGainChartValues = new RadObservableCollection<ChartPoint>();
                    this.OptimizationOpenLoopEstimationGainChartValues.SuspendNotifications();
                    _optimizationOpenLoopEstimationPhaseChartValues = new RadObservableCollection<ChartPoint>();
                    this.OptimizationOpenLoopEstimationPhaseChartValues.SuspendNotifications();
                    for (int i = 0; i < OpenLoopChannelGain.Count; i++)
                    {
                        this.OptimizationOpenLoopEstimationGainChartValues.Add(new ChartPoint(lfOpenLoopFrequencies[i], OpenLoopChannelGain[i]));
                        this.OptimizationOpenLoopEstimationPhaseChartValues.Add(new ChartPoint(lfOpenLoopFrequencies[i], OpenLoopChannelPhase[i]));
                    }
                    this.OptimizationOpenLoopEstimationGainChartValues.ResumeNotifications();
                    this.OptimizationOpenLoopEstimationPhaseChartValues.ResumeNotifications();

                    OnPropertyChanged(() => OptimizationOpenLoopEstimationGainChartValues);
                    OnPropertyChanged(() => OptimizationOpenLoopEstimationPhaseChartValues);

                    // Must run after the fill, because the margins are read from these two series.
                    UpdateGainAndPhaseMargins();
                }

                // controller transfer function
                if (_identifiedOnlineSystemTransferFunction != null)
                {
                    _controllerGainChartValues = new RadObservableCollection<ChartPoint>();
                    this.ControllerGainChartValues.SuspendNotifications();
                    _controllerPhaseChartValues = new RadObservableCollection<ChartPoint>();
                    this.ControllerPhaseChartValues.SuspendNotifications();

                    // The controller Bode uses the same sample period and span as the open loop.
                    TransferFunction controllerTransferFunction = TuningUtils.Instance.GetControllerTransferFunction(_dProportionalGain, _dIntegralGain, 1.0 / _myMC.ConfigHelperSync.VelocityLoopSettings.VelocityLoopFrecuency);

                    _dMaximumFrequencyCloseLoop = _dMaximumFrequency;
                    _dMinimumFrequencyCloseLoop = _dMinimumFrequency;

                    List<double> lfControllerFrequencies = TuningUtils.Instance.GetLogEquidistantPoints(_dMinimumFrequencyCloseLoop, _dMaximumFrequencyCloseLoop, 700);
                    Bode bode = controllerTransferFunction.ComputeBode(lfControllerFrequencies);
                    List<double> controllerChannelGain = bode.GetGains();
                    List<double> controllerChannelPhase = bode.GetPhases();

                    for (int i = 0; i < controllerChannelGain.Count; i++)
                    {
                        this.ControllerGainChartValues.Add(new ChartPoint(lfControllerFrequencies[i], controllerChannelGain[i]));
                        this.ControllerPhaseChartValues.Add(new ChartPoint(lfControllerFrequencies[i], controllerChannelPhase[i]));
                    }
                    this.ControllerGainChartValues.ResumeNotifications();
                    this.ControllerPhaseChartValues.ResumeNotifications();

                    OnPropertyChanged(() => ControllerGainChartValues);
                    OnPropertyChanged(() => ControllerPhaseChartValues);
                }

                // close loop transfer function
                if (_identifiedOnlineSystemTransferFunction != null)
                {
                    // Called again on the same model object before the close-loop function is
                    // built.
                    _identifiedOnlineSystemTransferFunction.ContinuousToDiscrete(1.0 / _myMC.ConfigHelperSync.VelocityLoopSettings.VelocityLoopFrecuency);
                    TransferFunction closeLoopTransferFunction = TuningUtils.Instance.GetCloseLoopTransferFunction(_identifiedOnlineSystemTransferFunction, _dProportionalGain, _dIntegralGain);

                    _dMaximumFrequencyCloseLoop = _dMaximumFrequency;
                    _dMinimumFrequencyCloseLoop = _dMinimumFrequency;

                    List<double> lfCloseLoopFrequencies = TuningUtils.Instance.GetLogEquidistantPoints(_dMinimumFrequencyCloseLoop, _dMaximumFrequencyCloseLoop, 700);
                    Bode bode = closeLoopTransferFunction.ComputeBode(lfCloseLoopFrequencies);
                    List<double> closeLoopChannelGain = bode.GetGains();
                    List<double> closeLoopChannelPhase = bode.GetPhases();

                    _optimizationCloseLoopEstimationGainChartValues = new RadObservableCollection<ChartPoint>();
                    this.OptimizationCloseLoopEstimationGainChartValues.SuspendNotifications();
                    _optimizationCloseLoopEstimationPhaseChartValues = new RadObservableCollection<ChartPoint>();
                    this.OptimizationCloseLoopEstimationPhaseChartValues.SuspendNotifications();
                    for (int i = 0; i < closeLoopChannelGain.Count; i++)
                    {
                        this.OptimizationCloseLoopEstimationGainChartValues.Add(new ChartPoint(lfCloseLoopFrequencies[i], closeLoopChannelGain[i]));
                        this.OptimizationCloseLoopEstimationPhaseChartValues.Add(new ChartPoint(lfCloseLoopFrequencies[i], closeLoopChannelPhase[i]));
                    }
                    this.OptimizationCloseLoopEstimationGainChartValues.ResumeNotifications();
                    this.OptimizationCloseLoopEstimationPhaseChartValues.ResumeNotifications();

                    OnPropertyChanged(() => OptimizationCloseLoopEstimationGainChartValues);
                    OnPropertyChanged(() => OptimizationCloseLoopEstimationPhaseChartValues);
                }

                // we will use open loop system and controller to compute the close loop real response
                if ((_identifiedOnlineSystemTransferFunction != null) && (this.OnlineDataGainChartValues != null))
                {
                    // Computed point by point at the measured frequencies, so it needs the data
                    // series. The phase series is read at the same index as the gain series.
                    _optimizationRealCloseLoopEstimationGainChartValues = new RadObservableCollection<ChartPoint>();
                    this.OptimizationRealCloseLoopEstimationGainChartValues.SuspendNotifications();
                    _optimizationRealCloseLoopEstimationPhaseChartValues = new RadObservableCollection<ChartPoint>();
                    this.OptimizationRealCloseLoopEstimationPhaseChartValues.SuspendNotifications();
                    for (int i = 0; i < this.OnlineDataGainChartValues.Count; i++)
                    {
                        double response_gain = 0.0;
                        double response_phase = 0.0;

                        TuningUtils.Instance.CalculateCloseLoopResponseFromSystemAndController(this.OnlineDataGainChartValues[i].YValue.Value,
                                                                                                this.OnlineDataPhaseChartValues[i].YValue.Value,
                                                                                                _dProportionalGain,
                                                                                                _dIntegralGain,
                                                                                                1.0 / _myMC.ConfigHelperSync.VelocityLoopSettings.VelocityLoopFrecuency,
                                                                                                this.OnlineDataGainChartValues[i].XValue.Value,
                                                                                                ref response_gain,
                                                                                                ref response_phase);
                        // A jump of more than +180 degrees from the previous point is moved down
                        // by 360. For example, a previous -170 and a new 175 becomes -185, while
                        // downward jumps are kept as they are.
                        if (i > 0)
                        {
                            if ((response_phase - this.OptimizationRealCloseLoopEstimationPhaseChartValues[i - 1].YValue.Value) > 180.0)
                            {
                                response_phase = response_phase - 360.0;
                            }
                        }
                        this.OptimizationRealCloseLoopEstimationGainChartValues.Add(new ChartPoint(this.OnlineDataGainChartValues[i].XValue.Value, response_gain));
                        this.OptimizationRealCloseLoopEstimationPhaseChartValues.Add(new ChartPoint(this.OnlineDataGainChartValues[i].XValue.Value, response_phase));
                    }
                    this.OptimizationRealCloseLoopEstimationGainChartValues.ResumeNotifications();
                    this.OptimizationRealCloseLoopEstimationPhaseChartValues.ResumeNotifications();

                    OnPropertyChanged(() => OptimizationRealCloseLoopEstimationGainChartValues);
                    OnPropertyChanged(() => OptimizationRealCloseLoopEstimationPhaseChartValues);
                }
                // Runs even when the real series were not rebuilt. Without data it reports on the
                // last built series, or N/A when none exists yet.
                _dAchievedBandwidth = GetBandwidthFromChannel(_optimizationRealCloseLoopEstimationGainChartValues);
                OnPropertyChanged(() => AchievedBandwidth);

                // we will use open loop system and controller to compute the open loop real response
                if ((_identifiedOnlineSystemTransferFunction != null) && (this.OnlineDataGainChartValues != null))
                {
                    // Same loop as the real close-loop series, but through the open-loop helper.
                    _optimizationOpenLoopRealEstimationGainChartValues = new RadObservableCollection<ChartPoint>();
                    this.OptimizationOpenLoopRealEstimationGainChartValues.SuspendNotifications();
                    _optimizationOpenLoopRealEstimationPhaseChartValues = new RadObservableCollection<ChartPoint>();
                    this.OptimizationOpenLoopRealEstimationPhaseChartValues.SuspendNotifications();
                    for (int i = 0; i < this.OnlineDataGainChartValues.Count; i++)
                    {
                        double response_gain = 0.0;
                        double response_phase = 0.0;

                        TuningUtils.Instance.CalculateOpenLoopResponseFromSystemAndController(this.OnlineDataGainChartValues[i].YValue.Value,
                                                                                                this.OnlineDataPhaseChartValues[i].YValue.Value,
                                                                                                _dProportionalGain,
                                                                                                _dIntegralGain,
                                                                                                1.0 / _myMC.ConfigHelperSync.VelocityLoopSettings.VelocityLoopFrecuency,
                                                                                                this.OnlineDataGainChartValues[i].XValue.Value,
                                                                                                ref response_gain,
                                                                                                ref response_phase);
                        if (i > 0)
                        {
                            if ((response_phase - this.OptimizationOpenLoopRealEstimationPhaseChartValues[i - 1].YValue.Value) > 180.0)
                            {
                                response_phase = response_phase - 360.0;
                            }
                        }
                        this.OptimizationOpenLoopRealEstimationGainChartValues.Add(new ChartPoint(this.OnlineDataGainChartValues[i].XValue.Value, response_gain));
                        this.OptimizationOpenLoopRealEstimationPhaseChartValues.Add(new ChartPoint(this.OnlineDataGainChartValues[i].XValue.Value, response_phase));
                    }
                    this.OptimizationOpenLoopRealEstimationGainChartValues.ResumeNotifications();
                    this.OptimizationOpenLoopRealEstimationPhaseChartValues.ResumeNotifications();

                    OnPropertyChanged(() => OptimizationOpenLoopRealEstimationGainChartValues);
                    OnPropertyChanged(() => OptimizationOpenLoopRealEstimationPhaseChartValues);
                }

                // Final refresh of the gains, the margins and the chart limits.
                UpdateOptimizationParameters();
                UpdateOptimizationBodePlotsParameters();
            }
            catch (Exception exc)
            {
                MCManager.Models.MCManagerClass.ShowError("Error performing optimization: " + exc.Message);
            }
        }
        #endregion

        #endregion

        #endregion

        #region Workers
        /// <summary>
        /// Runs on the worker thread. It saves the node's monitoring duration, attaches the status
        /// and result handlers, and runs the active test. It then posts success and reads the
        /// proposed friction and inertia, and finally restores the duration whether or not the run
        /// failed.
        /// </summary>
        private void WorkerOnlineIdentificationDoWork(object sender, DoWorkEventArgs e)
        {
            // save the drive monitoring duration
            double? dMonitoringDuration = null;
            try
            {
                // A failed read leaves the value null, which also skips the restore at the end.
                dMonitoringDuration = _myMC.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(_myMC.OnlineInfo.NodeID).Monitoring.Duration;
            }
            catch
            {
                dMonitoringDuration = null;
            }

            try
            {
                // Maps status codes to progress messages. Any code not listed sets the error flag
                // with an unknown-state message.
                _activeOnlineIdentificationTest.AttachTestStatusEventHandler(newTestStatus =>
                {
                    switch (newTestStatus)
                    {
                        case TEST_STATUS_PREPARING:
                            UpdateOnlineIdentificationStatusMessage(null, "Preparing ...");
                            break;
                        case ONLINE_IDENTIFICATION_MULTISINUS_TEST_STATUS_PREPARING_MONITORING:
                            UpdateOnlineIdentificationStatusMessage(null, "Preparing monitoring ...");
                            break;
                        case ONLINE_IDENTIFICATION_MULTISINUS_TEST_STATUS_COLLECTING_MOTOR_DATA:
                            UpdateOnlineIdentificationStatusMessage(null, "Collecting motor data...");
                            break;
                        case ONLINE_IDENTIFICATION_MULTISINUS_TEST_STATUS_PROCESSING_COLLECTED_DATA:
                            UpdateOnlineIdentificationStatusMessage(null, "Processing the collected data ...");
                            break;
                        default:
                            UpdateOnlineIdentificationStatusMessage(true, "Unknown test state.");
                            break;
                    }
                });

                // The data and estimate handlers are attached only when the active test is the
                // velocity tuning test.
                if (_activeOnlineIdentificationTest == _velocityTuningTest)
                {
                    // Passes the identification amplitude percent unchanged.
                    _velocityTuningTest.SetCountsPercentage(OnlineIdentificationSignalAmplitude);

                    // Shared by both handlers. The data handler replaces it with the measured
                    // frequencies, and the estimate handler evaluates the model at them, so the
                    // two curve pairs line up point by point. If the estimate arrived first, the
                    // list would still be empty and the estimate series would stay empty.
                    List<double> frequencies = new List<double>();
                    _velocityTuningTest.AttachCollectedDataBodeReadyEventHandler(delegate ()
                    {
                        // The series are bound to the UI, so they are built on the dispatcher
                        // thread.
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                            (Action)(() =>
                        {
                            // online identification
                            // after the motor response was collected, plot the bode plots for both the response and estimated transfer function
                            Bode bodePlot = _velocityTuningTest.GetCollectedDataBode();

                            // update the maximum and minimum frequencies
                            MaximumFrequency = Math.Max(this.MaximumFrequency, Math.Pow(10, 4));
                            // Widens the span to cover at least 10 Hz to 10 kHz; limits that are
                            // already wider are kept.
                            MinimumFrequency = Math.Min(this.MinimumFrequency, Math.Pow(10, 1));

                            // create a chart
                            frequencies = bodePlot.GetFrequencies();
                            List<double> channelGain = bodePlot.GetGains();
                            List<double> channelPhase = bodePlot.GetPhases();

                            this._onlineDataGainChartValues = new RadObservableCollection<ChartPoint>();
                            this.OnlineDataGainChartValues.SuspendNotifications();
                            this._onlineDataPhaseChartValues = new RadObservableCollection<ChartPoint>();
                            this.OnlineDataPhaseChartValues.SuspendNotifications();
                            for (int i = 0; i < frequencies.Count; i++)
                            {
                                this.OnlineDataGainChartValues.Add(new ChartPoint(frequencies[i], channelGain[i]));
                                this.OnlineDataPhaseChartValues.Add(new ChartPoint(frequencies[i], channelPhase[i]));
                            }
                            this.OnlineDataGainChartValues.ResumeNotifications();
                            this.OnlineDataPhaseChartValues.ResumeNotifications();

                            OnPropertyChanged("OnlineDataGainChartValues");
                            OnPropertyChanged("OnlineDataPhaseChartValues");
                        }));
                    }
                    );

                    _velocityTuningTest.AttachEstimatedTransferFunctionReadyEventHandler(delegate ()
                    {
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                            (Action)(() =>
                        {
                            TransferFunction estimatedIdentifiedOnlineSystemTransferFunction = _velocityTuningTest.GetEstimatedTransferFunction();
                            // The shared model set here is what the optimization and pole
                            // placement use afterwards.
                            _identifiedOnlineSystemTransferFunction = estimatedIdentifiedOnlineSystemTransferFunction;
                            TransferFunction estimatedTransferFunction = estimatedIdentifiedOnlineSystemTransferFunction;
                            Bode estimatedBodePlot = estimatedTransferFunction.ComputeBode(frequencies);
                            List<double> estimatedChannelGain = estimatedBodePlot.GetGains();
                            List<double> estimatedChannelPhase = estimatedBodePlot.GetPhases();

                            this._onlineEstimationGainChartValues = new RadObservableCollection<ChartPoint>();
                            this.OnlineEstimationGainChartValues.SuspendNotifications();
                            this._onlineEstimationPhaseChartValues = new RadObservableCollection<ChartPoint>();
                            this.OnlineEstimationPhaseChartValues.SuspendNotifications();
                            for (int i = 0; i < frequencies.Count; i++)
                            {
                                this.OnlineEstimationGainChartValues.Add(new ChartPoint(frequencies[i], estimatedChannelGain[i]));
                                this.OnlineEstimationPhaseChartValues.Add(new ChartPoint(frequencies[i], estimatedChannelPhase[i]));
                            }
                            this.OnlineEstimationGainChartValues.ResumeNotifications();
                            this.OnlineEstimationPhaseChartValues.ResumeNotifications();

                            OnPropertyChanged("OnlineEstimationGainChartValues");
                            OnPropertyChanged("OnlineEstimationPhaseChartValues");

                            // The gain and pole are recorded before DiscreteToContinuous, and the
                            // cutoff is taken after it as pole/2π. A pole of 628.32 gives 100.0
                            // Hz.
                            _onlineEstimationGain = Math.Round(_identifiedOnlineSystemTransferFunction.Gain, 2);
                            _onlineEstimationPole = Math.Round(_identifiedOnlineSystemTransferFunction.Pole, 2);

                            _identifiedOnlineSystemTransferFunction.DiscreteToContinuous();
                            _onlineEstimationCutoffFrequency = Math.Round(_identifiedOnlineSystemTransferFunction.Pole / (2.0 * Math.PI), 2);
                            // The data cutoff is measured on the estimated gain curve. It becomes
                            // NaN when that curve has no -3 dB crossing.
                            double? dBandwidth = GetBandwidthFromChannel(_onlineEstimationGainChartValues);
                            _onlineDataCutoffFrequency = dBandwidth.HasValue ? dBandwidth.Value : double.NaN;

                            OnPropertyChanged("OnlineEstimationGain");
                            OnPropertyChanged("OnlineEstimationPole");
                            OnPropertyChanged("OnlineEstimationCutoffFrequency");
                            OnPropertyChanged("OnlineDataCutoffFrequency");
                        }));
                    });
                    // The test type is chosen after the handlers are attached and before Run.
                    _velocityTuningTest.TestType = EVelocityTuningTestTypeManaged.Identification;
                }

                // The success message is posted only after Run returns without throwing.
                _activeOnlineIdentificationTest.Run();

                UpdateOnlineIdentificationStatusMessage(false, "Online identification finished successfully! Click next to optimize and verify the tuning.");

                // after the identification is finished update the moment of inertia and friction if multi-sinus identification is used
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                    (Action)(() =>
                {
                    List<tProposedObjectManaged> lstProposedObjectsIdentificationResult = _activeOnlineIdentificationTest.ProposedObjects;
                    // Exactly two proposed objects are read, as friction then inertia. Any other
                    // count leaves the earlier values unchanged.
                    if (lstProposedObjectsIdentificationResult.Count == 2)
                    {
                        _identifiedMotorFriction = lstProposedObjectsIdentificationResult[0].i64ObjectValue;
                        OnPropertyChanged("IdentifiedMotorFriction");
                        _identifiedMotorInertia = lstProposedObjectsIdentificationResult[1].i64ObjectValue;
                        OnPropertyChanged("IdentifiedMotorInertia");
                    }
                }));
            }
            catch (Exception exc)
            {
                // The error message also sets the flag that keeps the results hidden in the
                // completed handler.
                UpdateOnlineIdentificationStatusMessage(true, exc.Message);
            }

            // restore the drive monitoring duration
            try
            {
                // The saved duration is restored after both success and failure.
                if (dMonitoringDuration != null)
                {
                    _myMC.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(_myMC.OnlineInfo.NodeID).Monitoring.Duration = dMonitoringDuration.Value;
                }
            }
            catch { /* try to restore */ }
        }

        private void WorkerOnlineIdentificationWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
              (Action)(() =>
                {
                    // Start reappears in every case, but the results show only after an explicit
                    // success; showing them runs the optimization.
                    StartOnlineIdentificationButtonVisibility = Visibility.Visible;

                    if (_onlineIdentificationErrorFound == false)
                    {
                        OnlineIdentificationResultVisibility = Visibility.Visible;
                    }
                }));
        }

        /// <summary>
        /// Follows the identification flow, with four differences: verification messages, the
        /// verification test type, a scaled amplitude, and measured curves that feed
        /// VerifiedBandwidth.
        /// </summary>
        private void WorkerVerificationDoWork(object sender, DoWorkEventArgs e)
        {
            // save the drive monitoring duration
            double? dMonitoringDuration = null;
            try
            {
                dMonitoringDuration = _myMC.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(_myMC.OnlineInfo.NodeID).Monitoring.Duration;
            }
            catch
            {
                dMonitoringDuration = null;
            }

            try
            {
                _activeOnlineIdentificationTest.AttachTestStatusEventHandler(newTestStatus =>
                {
                    switch (newTestStatus)
                    {
                        case TEST_STATUS_PREPARING:
                            UpdateVerificationStatusMessage(null, "Preparing ...");
                            break;
                        case ONLINE_IDENTIFICATION_MULTISINUS_TEST_STATUS_PREPARING_MONITORING:
                            UpdateVerificationStatusMessage(null, "Preparing monitoring ...");
                            break;
                        case ONLINE_IDENTIFICATION_MULTISINUS_TEST_STATUS_COLLECTING_MOTOR_DATA:
                            UpdateVerificationStatusMessage(null, "Collecting motor data...");
                            break;
                        case ONLINE_IDENTIFICATION_MULTISINUS_TEST_STATUS_PROCESSING_COLLECTED_DATA:
                            UpdateVerificationStatusMessage(null, "Processing the collected data ...");
                            break;
                        default:
                            UpdateVerificationStatusMessage(true, "Unknown test state.");
                            break;
                    }
                });

                if (_activeOnlineIdentificationTest == _velocityTuningTest)
                {
                    // the verification signal amplitude is scaled down before it is applied to the test
                    double dRealSignalAmplitude = VerificationSignalAmplitude * (3.0518509475997192 / 100.0);
                    // The test receives the slider percent times the factor; 70 gives about 2.136.
                    _velocityTuningTest.SetCountsPercentage(dRealSignalAmplitude);

                    List<double> frequencies = new List<double>();
                    _velocityTuningTest.AttachCollectedDataBodeReadyEventHandler(delegate ()
                    {
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                            (Action)(() =>
                        {
                        // verification
                        Bode bodePlot = _velocityTuningTest.GetCollectedDataBode();

                        // update the maximum and minimum frequencies
                        MaximumFrequency = Math.Max(this.MaximumFrequency, Math.Pow(10, 4));
                        MinimumFrequency = Math.Min(this.MinimumFrequency, Math.Pow(10, 1));

                        // create a chart
                        frequencies = bodePlot.GetFrequencies();
                            List<double> channelGain = bodePlot.GetGains();
                            List<double> channelPhase = bodePlot.GetPhases();

                            this._verificationGainChartValues = new RadObservableCollection<ChartPoint>();
                        this.VerificationGainChartValues.SuspendNotifications();
                        this._verificationPhaseChartValues = new RadObservableCollection<ChartPoint>();
                        this.VerificationPhaseChartValues.SuspendNotifications();
                        for (int i = 0; i < frequencies.Count; i++)
                        {
                            this._verificationGainChartValues.Add(new ChartPoint(frequencies[i], channelGain[i]));
                            this._verificationPhaseChartValues.Add(new ChartPoint(frequencies[i], channelPhase[i]));
                        }
                        this.VerificationGainChartValues.ResumeNotifications();
                        this.VerificationPhaseChartValues.ResumeNotifications();

                        OnPropertyChanged(() => VerificationGainChartValues);
                        OnPropertyChanged(() => VerificationPhaseChartValues);

                        // Bandwidth of the measured close-loop gain, found with the same -3 dB
                        // rule used by the optimization.
                        _dVerifiedBandwidth = GetBandwidthFromChannel(_verificationGainChartValues);
                        OnPropertyChanged(() => VerifiedBandwidth);
                    }));
                    });
                    // Selects the verification type on the shared test object before Run.
                    _velocityTuningTest.TestType = EVelocityTuningTestTypeManaged.Verification;
                }

                _activeOnlineIdentificationTest.Run();

                // As in identification, success is posted only when Run returns without throwing.
                UpdateVerificationStatusMessage(false, "Verification finished successfully!");
            }
            catch (Exception exc)
            {
                UpdateVerificationStatusMessage(true, exc.Message);
            }

            // restore the drive monitoring duration
            try
            {
                if (dMonitoringDuration != null)
                {
                    _myMC.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(_myMC.OnlineInfo.NodeID).Monitoring.Duration = dMonitoringDuration.Value;
                }
            }
            catch { /* try to restore */ }
        }

        private void WorkerVerificationWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
              (Action)(() =>
              {
                  // Shows Start again and re-announces the register values that
                  // OnStartVerification wrote.
                  StartVerificationButtonVisibility = Visibility.Visible;

                // update the motor configuration
                OnPropertyChanged(() => ProportionalGainRegisterValue);
                  OnPropertyChanged(() => IntegralGainRegisterValue);
              }));
        }
        #endregion
    }
}
