/*
 * Backs a dialog that reads one parameter from an online motion controller and runs a timed check
 * on a background worker. The constructor takes the controller name from the MainRegion context,
 * looks up that controller, loads the displayed values, sets the initial button and status state,
 * and wires the worker and the commands. Start hands the work to the worker, whose completion
 * handler re-enables Start and shows results only when _bEnable is true. Ok and Cancel both close
 * Window, so the view must assign Window before either command runs.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Threading;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using MCSettings.Models;
using MCManager.Models;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using Telerik.Windows.Controls;
using CommonServiceLocator;


namespace MCSettings.ViewModels
{
    public class CheckAnalogSignalWindowViewModel : ViewModelBase
    {
        readonly IRegionManager _regionManager;
        MCManagerClass _mcManager;
        MotionController _myMC;

        private string _resistance;
        private string _proveTime;
        private bool _startEnabled;
        private bool _stopEnabled;
        private string _statusMessage;
        ObservableCollection<WizardResults> _results;
        private Visibility _resultsVisible;

        private BackgroundWorker _bWorkerSwapMode;

        private RadWindow _window;
        private Boolean _bEnable;



        #region Constructor
        public CheckAnalogSignalWindowViewModel()
        {
            _mcManager = MCManagerClass.Instance;
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            // The controller name arrives through the region context. Clearing it right after
            // reading means the name is used by this window only, and the next reader of the
            // context gets an empty string.
            String mc = (string)_regionManager.Regions["MainRegion"].Context;
            _regionManager.Regions["MainRegion"].Context = "";
            _myMC = _mcManager.getOnlineMCByName(mc);

            // Runs before the status and button defaults are set. A read failure is shown as an
            // error but does not stop construction.
            getParameters();
            
            ResultsVisible = Visibility.Collapsed;
            StatusMessage = "Not started";
            StartEnabled = true;
            StopEnabled = false;

            _bWorkerSwapMode = new BackgroundWorker();
            _bWorkerSwapMode.DoWork += WorkerDoWork;
            _bWorkerSwapMode.WorkerSupportsCancellation = true;
            _bWorkerSwapMode.RunWorkerCompleted += WorkerWorkCompleted;

            StartTimerCommand = new DelegateCommand<object>(OnStartTimer);
            StopTimerCommand = new DelegateCommand<object>(OnStopTimer);
            OkCommand = new DelegateCommand<object>(OnOk);
            CancelCommand = new DelegateCommand<object>(OnCancel);
        }
        #endregion

        #region public properties
        public RadWindow Window
        {
            get { return _window; }
            set { _window = value; }
        }
   
        public String MotorResistance
        {
            get 
            { 
                return _resistance;
            }
            set
            {
                _resistance = value;
                OnPropertyChanged("MotorResistance");
            }
        }

        public String MaxProveTime
        {
            get
            {
                return _proveTime;
            }
            set
            {
                _proveTime = value;
                OnPropertyChanged("MaxProveTime");
            }
        }

        public bool StartEnabled
        {
            get { return _startEnabled; }
            set
            {
                _startEnabled = value;
                OnPropertyChanged("StartEnabled");
                // StartButtonVisible always returns Visible, so this notification only makes
                // bindings read the same value again.
                OnPropertyChanged("StartButtonVisible");
            }
        }

        public Visibility StartButtonVisible
        {
            get { return Visibility.Visible; }
        }

        public bool StopEnabled
        {
            get { return _stopEnabled; }
            set
            {
                _stopEnabled = value;
                OnPropertyChanged("StopEnabled");
                // StopButtonVisible always returns Collapsed, so this notification only makes
                // bindings read the same value again.
                OnPropertyChanged("StopButtonVisible");
            }
        }

        public Visibility StopButtonVisible
        {
            get { return Visibility.Collapsed; }
        }

        public String StatusMessage
        {
            get { return _statusMessage; }
            set
            {
                _statusMessage = value;
                OnPropertyChanged("StatusMessage");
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
            get { return _resultsVisible; }
            set
            {
                _resultsVisible = value;
                OnPropertyChanged("ResultsVisible");
            }
        }
        #endregion

        #region Command
        public ICommand StartTimerCommand { get; private set; }
        public void OnStartTimer(object arg)
        {
            StartEnabled = false;
            StopEnabled = true;
            ResultsVisible = Visibility.Collapsed;
            // RunWorkerAsync throws InvalidOperationException while the worker is busy, so a
            // repeated Start during a run leaves the current run going instead of failing.
            if (!_bWorkerSwapMode.IsBusy)
                _bWorkerSwapMode.RunWorkerAsync();

        }

        public ICommand StopTimerCommand { get; private set; }
        public void OnStopTimer(object arg)
        {
            // WorkerSupportsCancellation is set to true in the constructor, so this condition
            // holds and CancelAsync is called.
            if (_bWorkerSwapMode.WorkerSupportsCancellation == true)
                _bWorkerSwapMode.CancelAsync();
        }

        public ICommand OkCommand { get; private set; }
        public void OnOk(object arg)
        {
            // Throws NullReferenceException if Window was never assigned.
            Window.Close();
        }

        public ICommand CancelCommand { get; private set; }
        public void OnCancel(object arg)
        {
            Window.Close();
        }
        #endregion

        #region private methods
        
        private void getParameters()
        {
            // The index is formatted with ToString("X4"), giving "0x2701", and is read with
            // subindex "0x01".
            const UInt16 SWAP_MODE_PARAMETER = 0x2701;

            try
            {
                // Set before the controller read, so it stays "25000" even when the read throws.
                MaxProveTime = "25000";


                MCObject res = _myMC.getObjectByIndex("0x" + SWAP_MODE_PARAMETER.ToString("X4"), "0x01");
                // The raw object value is converted by DataConverter.getNumericValue16 and stored
                // as decimal text. If the lookup or conversion throws, MotorResistance keeps its
                // previous value, which is null on first load.
                MotorResistance = DataConverter.getNumericValue16(res.Value).ToString();
            }
            catch(Exception e)
            {
                MCManagerClass.ShowError(e.Message);
            }


        }


        private void WorkerDoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                updateStatusMessage("Running...");

                // The worker's whole job is this 4000 ms wait. The "Running..." status is shown
                // during it.
                Thread.Sleep((int)4000);
            }
            catch (Exception)
            {
                // The completion handler then replaces this message with "Test completed", because
                // it runs after DoWork returns whether or not this catch ran.
                updateStatusMessage("Error found during execution");
            }
        }

        private void WorkerWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            updateStatusMessage("Test completed");
        
            // Invoke runs the button updates synchronously on the application's dispatcher thread,
            // so Start and Stop change state together before the handler returns.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => 
            {
                StopEnabled = false;
                StartEnabled = true;

                if (_bEnable == true)
                    showResults();
            }));

        }

        private void updateStatusMessage(string msg)
        {
            // Every status text goes through ErrorManager.GetFormattedErrorMessage, so
            // StatusMessage holds the formatted text rather than the raw msg.
            StatusMessage = ErrorManager.GetFormattedErrorMessage(msg);
        }

        private string getSwapModeString(byte swap_mode)
        {
            // Maps a swap mode byte to a label. For example, 0 gives "Standard", 1 gives
            // "Inverted", and 5 gives "Invalid value: 5".
            switch (swap_mode)
            {
                case 0:
                    return "Standard";
                case 1:
                    return "Inverted";
                default:
                    return "Invalid value: " + swap_mode;
            }
        }

        private void showResults()
        {
            ResultsVisible = Visibility.Visible;
            // Raising Results makes bindings re-read the collection at the moment the results area
            // becomes visible.
            OnPropertyChanged("Results");
        }

        
        #endregion
    }

}
