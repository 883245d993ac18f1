/*
 * Backs a dialog that checks a motor's phases on the online drive in two background steps. The
 * max-current step reads a value from the drive into MaxCurrentLevel and, only if that read
 * succeeds, enables the phase check. The phase check runs the drive's electrical verification at
 * CurrentLevel. Each step disables the buttons while its BackgroundWorker runs, reports progress
 * through StatusMessage, and re-enables the buttons in its completion handler on the UI
 * dispatcher. The flag bMaxCurrentSuccess carries the read result from the worker to its
 * completion handler.
 */
namespace MCSettings.ViewModels
{
    using MCLIB_NET;
    using MCManager.Models;
    using Microsoft.Practices.Prism.Commands;
    using Microsoft.Practices.Prism.Regions;
    using CommonServiceLocator;
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;
    using Telerik.Windows.Controls;

    public class CheckMotorPhasesWindowViewModel : ViewModelBase
    {
        #region Constructor & Descrutor.
        //constructor
        public CheckMotorPhasesWindowViewModel()
        {

            this._regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();

            this._mcManager = MCManagerClass.Instance;
            // The drive is looked up once, by the name of the current drive, so the dialog works
            // with that controller for its whole lifetime.
            this._myMC = this._mcManager.getOnlineMCByName(this._mcManager.CurrentDriveInfo.Name);

            // The level starts at 50 within bounds of 0 to 100, until a successful read replaces
            // the upper bound with the drive's maximum; Start stays disabled until then.
            this.CurrentLevel = 50;
            this.MinCurrentLevel = 0;
            this.MaxCurrentLevel = 100;
            this.StatusMessage = "Not started";
            this.ButtonsEnabled = true;
            this.StartEnabled = false;

            _bWorkerCalcMaxCurrent = new BackgroundWorker();
            _bWorkerCalcMaxCurrent.DoWork += WorkerCalcMaxCurrentDoWork;
            _bWorkerCalcMaxCurrent.RunWorkerCompleted += WorkerCalcMaxCurrentWorkCompleted;

            _bWorkerCheckPhases = new BackgroundWorker();
            _bWorkerCheckPhases.DoWork += WorkerCheckPhasesDoWork;
            _bWorkerCheckPhases.RunWorkerCompleted += WorkerCheckPhasesWorkCompleted;

            //Bind the commands to their respective handlers
            this.CalculateMaxCurrentCommand = new DelegateCommand<object>(this.OnCalculateMaxCurrent);
            this.CheckPhasesCommand = new DelegateCommand<object>(this.OnCheckPhases);
            this.OkCommand = new DelegateCommand<object>(this.OnOk);
        }
        #endregion

        #region Properties

        /// <summary>
        /// The dialog window that OK closes; the constructor leaves it null, so the code that opens
        /// the dialog must set it.
        /// </summary>
        public Telerik.Windows.Controls.RadWindow Window
        {
            get { return this._window; }
            set { this._window = value; }
        }

        public int CurrentLevel
        {
            get
            {
                return this._i32CurrentLevel;
            }
            set
            {
                this._i32CurrentLevel = value;
                this.OnPropertyChanged("CurrentLevel");
            }
        }

        public int MaxCurrentLevel
        {
            get
            {
                return this._i32MaxCurrentLevel;
            }
            set
            {
                this._i32MaxCurrentLevel = value;
                this.OnPropertyChanged("MaxCurrentLevel");
            }
        }
        public int MinCurrentLevel
        {
            get
            {
                return this._i32MinCurrentLevel;
            }
            set
            {
                this._i32MinCurrentLevel = value;
                this.OnPropertyChanged("MinCurrentLevel");
            }
        }

        public bool StartEnabled
        {
            get
            {
                return this._startEnabled;
            }
            set
            {
                this._startEnabled = value;
                this.OnPropertyChanged("StartEnabled");
            }
        }
        public bool ButtonsEnabled
        {
            get
            {
                return this._buttonsEnabled;
            }
            set
            {
                this._buttonsEnabled = value;
                this.OnPropertyChanged("ButtonsEnabled");
            }
        }
        public string StatusMessage
        {
            get
            {
                return this._statusMessage;
            }
            set
            {
                this._statusMessage = value;
                this.OnPropertyChanged("StatusMessage");
            }
        }
        #endregion

        #region Commands
        public ICommand CalculateMaxCurrentCommand { get; private set; }
        public void OnCalculateMaxCurrent(object arg)
        {
            // The flag is cleared first, so a failed read after an earlier success leaves Start
            // disabled. If the worker is already busy, no new run starts, and the buttons come
            // back when that run completes.
            this.bMaxCurrentSuccess = false;
            this.ButtonsEnabled = false;
            this.StartEnabled = false;

            if (!_bWorkerCalcMaxCurrent.IsBusy)
                _bWorkerCalcMaxCurrent.RunWorkerAsync();
        }

        void WorkerCalcMaxCurrentDoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                this.updateStatusMessage("Calculating Max Current...");
                // Reads object 0x2701, subindex 0x01, from the drive and waits for confirmation;
                // the value, parsed as an unsigned 16-bit number, is the highest current level.
                MCObject mcObject = _myMC.getObjectByIndex("0x2701", "0x01");
                MCObjectIOResult mcCommandMessage = this._myMC.readMCObjectFromNetworkConfirmed(mcObject);
                // The new maximum and the success flag are set only if the read and the parse do
                // not throw. Every exception is caught below, so the completion handler judges the
                // outcome by the flag, not by the event arguments.
                this.MaxCurrentLevel = DataConverter.getNumericValueU16(mcCommandMessage.Object.Value);
                this.bMaxCurrentSuccess = true;
                this.updateStatusMessage("Success");
            }
            catch (Exception)
            {
                this.updateStatusMessage("Error found during execution");
            }
        }
        private void WorkerCalcMaxCurrentWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Button state is updated through the application dispatcher, and Start is enabled
            // only after a successful read, so the phase check cannot run without a maximum from
            // the drive.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                () => {
                    this.ButtonsEnabled = true;
                    if (this.bMaxCurrentSuccess)
                    {
                        this.StartEnabled = true;
                    }
                    return;
                }
                ));
        }
        public ICommand CheckPhasesCommand { get; private set; }
        public void OnCheckPhases(object arg)
        {
            this.ButtonsEnabled = false;
            this.StartEnabled = false;
            if (!_bWorkerCheckPhases.IsBusy)
                _bWorkerCheckPhases.RunWorkerAsync();
        }

        void WorkerCheckPhasesDoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                this.updateStatusMessage("Running...");
                // The drive's electrical verification of the motor at the current level (percent,
                // passed in per mille of the rated current); it throws when the check fails.
                ElectricalVerificationTest electricalVerificationTest = _myMC.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(_myMC.OnlineInfo.NodeID).ElectricalVerificationTest;
                // For example, a level of 50 is passed as 500, and the full 100 is passed as 1000.
                electricalVerificationTest.SetRatedCurrentUsed((UInt16)(this.CurrentLevel * 10));
                electricalVerificationTest.Run();
                this.updateStatusMessage("Success");
            }
            catch (Exception ex)
            {
                // The exception's message is appended, so the status shows why the check failed.
                this.updateStatusMessage("Error found during execution: " + ex.Message);
            }
        }
        private void WorkerCheckPhasesWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                () => {
                    this.ButtonsEnabled = true;
                    // Start is re-enabled whatever the outcome, so the check can be rerun at
                    // another level without recalculating the maximum.
                    this.StartEnabled = true;
                    return;
                }
                ));
        }

        public ICommand OkCommand { get; private set; }
        public void OnOk(object arg)
        {
            this.Window.Close();
        }

        #endregion

        #region helper functions
        private void updateStatusMessage(String msg)
        {
            // Every status, including progress and success text, goes through ErrorManager's
            // formatter before it is displayed.
            this.StatusMessage = ErrorManager.GetFormattedErrorMessage(msg);
        }
        #endregion

        #region Local Variables

        private readonly IRegionManager _regionManager;
        MCManagerClass _mcManager;
        MotionController _myMC;

        BackgroundWorker _bWorkerCalcMaxCurrent;
        BackgroundWorker _bWorkerCheckPhases;
        /// <summary>
        /// Written by the max-current worker and read by its completion handler to decide
        /// StartEnabled.
        /// </summary>
        private bool bMaxCurrentSuccess;
        private int _i32CurrentLevel;
        private int _i32MaxCurrentLevel;
        private int _i32MinCurrentLevel;
        private bool _buttonsEnabled;
        private bool _startEnabled;
        private string _statusMessage;
        private RadWindow _window;
        #endregion
    }
}
