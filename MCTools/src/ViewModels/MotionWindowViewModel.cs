/*
 * Runs a motion test window for one online drive. It finds the drive's controller and works out
 * which motion modes the motor, the sensors and the drive's capabilities allow. The selected mode
 * is handed to one of seven per-mode view models, and all of them share this window's start, stop
 * and owner-window callbacks. Before a move it stops any running internal application and, on CAN
 * nodes, polls the statusword in a background worker; a statusword notification stops the move
 * when its masked state leaves the enabled value. At opening it snapshots the synced settings so
 * Restore can write them back after a review, and window geometry, the last mode and each mode's
 * settings are saved to an isolated storage file on close and read back at construction.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Microsoft.Practices.Prism.Regions;
using MCLIB_NET;
using MCManager;
using MCManager.Models;
using MCManager.Views;
using CommonServiceLocator;
using Microsoft.Practices.Prism.Commands;
using System.ComponentModel;
using MCTools.Models;
using MCTools.Views;
using MCManager.Models.Enums;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ResourceNames = MCManager.ResourceNames;

namespace MCTools.ViewModels
{
    /// <summary>
    /// View model for the motion window. The constructor does all setup and expects the drive to be
    /// online. OnWindowClosed is the matching teardown: it tells the controller the window is
    /// closed, removes the statusword handler and writes the original command source back.
    /// </summary>
    public class MotionWindowViewModel : ViewModelBase
    {
        //Used for Statusword during Status checks
        private const ushort STATUS_OPERATION_ENABLED = 39;
        /// <summary>
        /// A statusword counts as enabled when its low 16 bits, ANDed with this mask, equal the
        /// value above. The mask 111 has bits 0-3, 5 and 6 set, so bit 4 (16) and bits 7 and up are
        /// ignored: 55 &amp; 111 = 39 passes, while 40 &amp; 111 = 40 fails.
        /// </summary>
        private const ushort STATUS_OPERATION_ENABLED_MASK = 111;

        //Profile Position, Velocity, Torque constants
        private const String MODE_OF_OPERATION = "Operation mode";
        /// <summary>
        /// Like the key above and the string keys below, this is used only as a key into the
        /// snapshot dictionaries built by SaveActualValuesToDictionary and
        /// SaveSyncActualValuesToDictionary and read back by SetApplicationValuesFromDictionary. A
        /// key added to one snapshot method must also be added to the other and read in the setter,
        /// or the setter's indexer throws KeyNotFoundException.
        /// </summary>
        private const String PROFILE_VELOCITY = "Profile velocity";
        private const String PROFILE_ACCELERATION = "Profile acceleration";
        private const String PROFILE_DECELERATION = "Profile deceleration";
        private const String TORQUE_SLOPE = "Torque slope";

        //Motion Limits constants
        private const String MINIMUM_POSITION = "Minimum position";
        private const String MAXIMUM_POSITION = "Maximum position";
        private const String MAXIMUM_PROFILE_VELOCITY = "Maximum profile velocity";
        private const String POSITIVE_TORQUE_LIMIT = "Positive torque limit";
        private const String NEGATIVE_TORQUE_LIMIT = "Negative torque limit";

        //Motion Thresholds constants
        private const String POSITION_WINDOW = "Position window";
        private const String POSITION_WINDOW_TIME = "Position window time";
        private const String FOLLOWING_ERROR_WINDOW = "Following error window";
        private const String FOLLOWING_ERROR_TIMEOUT = "Following error timeout";
        private const String VELOCITY_WINDOW = "Velocity window";
        private const String VELOCITY_WINDOW_TIME = "Velocity window time";
        private const String VELOCITY_THRESHOLD = "Velocity threshold";
        private const String VELOCITY_THRESHOLD_TIME = "Velocity threshold time";
        private const String TORQUE_WINDOW = "Torque window";
        private const String TORQUE_WINDOW_TIME = "Torque window time";

        //Open Loop constants
        private const String OSCILLATION_MODE = "Oscillation mode";
        private const String OSCILLATION_AMPLITUDE = "Oscillation amplitude";
        private const String OSCILLATION_FREQUENCY = "Oscillation frequency";

        //Multi-Point constants
        private const String INTERPOLATION_PERIOD = "Interpolation period";
        private const String INTERPOLATION_INDEX = "Interpolation index";

        //Torque Loop constants
        private const String TORQUE_PROPORTIONAL_GAIN = "Torque proportional gain";
        private const String TORQUE_INTEGRAL_GAIN = "Torque integral gain";
        private const String TORQUE_CONSTANT_SCALING = "Torque constant scaling";
        private const String TORQUE_DEMAND_LOW_PASS_FILTER_ENABLED = "Torque demand low pass filter enabled";
        private const String TORQUE_DEMAND_LOW_PASS_FILTER_CUTOFF_FREQUENCY = "Torque demand low pass filter cutoff frequency";

        //Position Loop constants
        private const String POSITION_PROPORTIONAL_GAIN = "Position proportional gain";
        private const String POSITION_INTEGRAL_GAIN = "Position integral gain";
        private const String POSITION_DERIVATIVE_GAIN = "Position derivative gain";
        private const String POSITION_INTEGRAL_AW_GAIN = "Position integral AW gain";
        private const String POSITION_VELOCITY_FF_GAIN = "Position velocity FF gain";
        private const String POSITION_ACCELERATION_FF_GAIN = "Position acceleration FF gain";
        private const String POSITION_INTEGRAL_LIMIT = "Position integral limit";

        //Velocity Loop constants
        private const String VELOCITY_PROPORTIONAL_GAIN = "Velocity proportional gain";
        private const String VELOCITY_INTEGRAL_GAIN = "Velocity integral gain";
        private const String VELOCITY_DERIVATIVE_GAIN = "Velocity derivative gain";
        private const String VELOCITY_INTEGRAL_AW_GAIN = "Velocity integral AW gain";
        private const String VELOCITY_ACCELERATION_FF_GAIN = "Velocity acceleration FF gain";
        private const String VELOCITY_INTEGRAL_LIMIT = "Velocity integral limit";

        /// <summary>
        /// Homing keys follow the same rule. The homing method is boxed as SByte in both snapshots
        /// and unboxed as SByte before the enum cast in the setter.
        /// </summary>
        private const String HOMING_METHOD = "Homing method";
        private const String HOMING_TIMEOUT = "Homing timeout";
        private const String HOMING_OFFSET = "Homing offset";
        private const String HOMING_ACCELERATION = "Homing acceleration";
        private const String HOMING_SPEED_SWITCH_SEARCH = "Speed switch search";
        private const String HOMING_SPEED_INDEX_SEARCH = "Speed index search";
        private const String HOMING_TORQUE_THRESHOLD = "Torque threshold";

        /// <summary>
        /// Per-user, per-assembly isolated storage file holding window geometry, the last motion
        /// mode and each mode view model's settings, one value per line.
        /// </summary>
        private const String MOTION_SETTINGS_FILE_NAME = "SettingsMotion18.txt";

        /// <summary>
        /// Index and subindex passed to getObjectByIndex to find the statusword object, for the
        /// event-reader registration, its removal on close and the CAN polling loop.
        /// </summary>
        private const string STATUSWORD_REGISTER_INDEX = "0x6041";
        private const string STATUSWORD_REGISTER_SUBINDEX_VALUE = "0x00";
        /// <summary>
        /// Pause in milliseconds between statusword reads in the CAN polling loop, so a new read
        /// starts about every 10 ms plus the time the previous read took.
        /// </summary>
        private const int CAN_OPEN_STATUSWORD_REQUEST_TIME = 10;

        private readonly IRegionManager _regionManager;

        //Core Objects
        private MotionController _myMC;
        private NameChangedDelegate _nameChangedDelegate;
        /// <summary>
        /// Set through the Window property. The geometry handlers attach to it, it owns the commit
        /// and restore dialogs, and MotionWindowViewModel_GetOwnerWindow returns it.
        /// </summary>
        private RadWindow _window;

        /// <summary>
        /// Holds the Restore and Store buttons built in the constructor; exposed read-only through
        /// ToolbarItems.
        /// </summary>
        private ObservableCollection<IToolbarElement> _toolbarItems;

        //Motion Modes
        private MotionModes _eMotionMode;
        /// <summary>
        /// Rebuilt from scratch by CreateMotionModeValueList whenever motor, commutation, feedback
        /// or loop settings change; the order of its entries decides which mode is the fallback at
        /// index 0.
        /// </summary>
        private ObservableCollection<MotionModes> _motionModeValues;

        //ViewModels
        private IMotionViewModel _currentMotionViewModel;
        /// <summary>
        /// One view model per mode, created once in InitializeMotionViewModels and reused when the
        /// user switches modes, so each keeps its own settings; Torque and PosVel share the torque
        /// one.
        /// </summary>
        private PositionViewModel _positionViewModel;
        private VelocityViewModel _velocityViewModel;
        private TorqueViewModel _torqueViewModel;
        private MultiPointViewModel _multiPointViewModel;
        private OscillationViewModel _oscillationViewModel;
        private OpenLoopViewModel _openLoopViewModel;
        private HomingViewModel _homingViewModel;

        /// <summary>
        /// Polls the statusword on CAN nodes while a move runs; started in
        /// MotionWindowViewModel_BeforeMotionStart and cancelled in
        /// MotionWindowViewModel_AfterMotionStop.
        /// </summary>
        private BackgroundWorker _bWorkerCANopenStatuswordPolling;

        /// <summary>
        /// Kept so the same delegate instance passed to addEventReaderDelegate can be given to
        /// deleteEventReaderDelegate on close; stays null when the statusword object is not found.
        /// </summary>
        private MCLIB_NET.INode.NodeEventHandlerDelegate _statusEvHandler;

        //Common fields
        private bool _bMovementStarted = false;
        /// <summary>
        /// True from BeforeMotionStart until AfterMotionStop.
        /// </summary>
        private bool _isMotionModeWorking = false;
        /// <summary>
        /// Set once in the constructor from the node type; only CAN nodes get statusword polling.
        /// </summary>
        private Boolean _isCANNode;
        /// <summary>
        /// Set when a move starts while the previous polling run is still finishing its cancel; the
        /// completion handler then starts a new run.
        /// </summary>
        private Boolean _mustStartCANOpenStatusWordPolling;
        /// <summary>
        /// Command source read at construction and written back to the drive in OnWindowClosed.
        /// </summary>
        private CommandSources _originalCommandSource;
        /// <summary>
        /// Mode read from the settings file; LoadMotionConfiguration applies it only within the
        /// Position/MultiPoint pair.
        /// </summary>
        private MotionModes _lastMotionModeUsed;

        /// <summary>
        /// Snapshot of the synced settings taken at construction; Restore copies it into the
        /// application settings.
        /// </summary>
        private Dictionary<String, Object> _originalRestoreValues;
        /// <summary>
        /// Application settings as they were when Restore was pressed; put back if the user leaves
        /// the review without writing.
        /// </summary>
        private Dictionary<String, Object> _backupRestoreValues;

        /// <summary>
        /// Set by OnConfirmWriteParameters; once its modal dialog closes, OnRestoreParameters reads
        /// this to know whether the restored values were written or the backup must return.
        /// </summary>
        private Boolean _hasWrittenOriginalParameters;

        //Window position and layout
        private double _windowWidth;
        private double _windowHeight;
        /// <summary>
        /// Null means no saved position, in which case OnWindowLoad centres the window;
        /// LoadMotionConfiguration fills these from the file.
        /// </summary>
        private double? _windowLeft = null;
        private double? _windowTop = null;
        /// <summary>
        /// Never holds Minimized, because the state-change handler skips it, so a window closed
        /// while minimized reopens in its last visible state.
        /// </summary>
        private WindowState _windowState;

        //Run Button
        private Boolean _isRunEnabled;

        //Enable and Disable
        private ICommand _enableMotorCommand;
        private ICommand _disableMotorCommand;


        /// <summary>
        /// Order matters here. _myMC must be resolved before anything reads it, and the synced
        /// snapshot and command source are captured before the mode list is built and a mode
        /// selected. The mode view models must also exist before CreateMotionModeValueList sets
        /// MotionMode, which calls into them.
        /// </summary>
        public MotionWindowViewModel()
        {
            this._regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();

            // StatusBar_PropertyChanged re-raises status bar changes. Removing the handler first
            // keeps it from being attached twice to this instance.
            Statusbar.Instance.PropertyChanged -= new PropertyChangedEventHandler(StatusBar_PropertyChanged);
            Statusbar.Instance.PropertyChanged += new PropertyChangedEventHandler(StatusBar_PropertyChanged);

            String driveName = MCManager.Models.MCManagerClass.Instance.CurrentDriveInfo.Name;
            this._myMC = MCManager.Models.MCManagerClass.Instance.getOnlineMCByName(driveName);
            // If no online controller matches, the header falls back to the drive-info name.
            this.onDriveNameChanged("", _myMC != null ? _myMC.DisplayName : driveName);     //the drive should be online when the window opens

            // Read from the Sync settings before any motion runs, so OnWindowClosed can write it
            // back.
            this._originalCommandSource = this._myMC.ConfigHelperSync.SourcesSettings.CommandSource;
            this._originalRestoreValues = SaveSyncActualValuesToDictionary();
            // Changes to motor type, commutation sensor, position or velocity sensor, or the
            // velocity-loop option rebuild the mode list and select a mode again.
            SubscribeToMotionControllerProperties();

            this._isCANNode = false;
            // Any exception while looking up the channel or node leaves _isCANNode false, so the
            // window then works without statusword polling.
            try
            {
                if ((this._myMC.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(this._myMC.OnlineInfo.NodeID).NodeTypeGet() == ENodeTypeManaged.CAN) ||
                     (this._myMC.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(this._myMC.OnlineInfo.NodeID).NodeTypeGet() == ENodeTypeManaged.CAN))
                {
                    this._isCANNode = true;
                }
            }
            catch
            { }
            // Cleared at the end of OnWindowClosed, even when teardown fails.
            this._myMC.MotionWindowOpen = true;

            this._nameChangedDelegate = new NameChangedDelegate(this.onDriveNameChanged);
            // Renaming the drive updates the header through onDriveNameChanged.
            this._myMC.addNameDelegate(this._nameChangedDelegate);

            MCObject mcObject = this._myMC.getObjectByIndex(STATUSWORD_REGISTER_INDEX, STATUSWORD_REGISTER_SUBINDEX_VALUE);
            // Without a statusword object no handler is registered, so status changes never stop a
            // move and the mode view models get no statusword notifications.
            if (mcObject != null)
            {
                this._statusEvHandler = new MCLIB_NET.INode.NodeEventHandlerDelegate(this.StatusWordDelegate);
                this._myMC.addEventReaderDelegate(mcObject, this._statusEvHandler);
            }

            this.CloseCommand = new DelegateCommand<Object>(this.OnClose);
            this.CommitParametersCommand = new DelegateCommand<Object>(this.OnCommitParameters);
            this.RestoreParametersCommand = new DelegateCommand<Object>(this.OnRestoreParameters);

            // Lets the controller close this window through the same command the view uses.
            this._myMC.MotionCloseCommand = this.CloseCommand;

            this._bWorkerCANopenStatuswordPolling = new BackgroundWorker();
            this._bWorkerCANopenStatuswordPolling.DoWork += new DoWorkEventHandler(WorkerCANopenStatuswordPollingDoWork);
            // Cancellation support is what allows AfterMotionStop to call CancelAsync; without it
            // CancelAsync throws InvalidOperationException.
            this._bWorkerCANopenStatuswordPolling.WorkerSupportsCancellation = true;
            this._bWorkerCANopenStatuswordPolling.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerCANopenStatuswordPollingWorkCompleted);

            this._toolbarItems = new ObservableCollection<IToolbarElement>();
            // Both buttons take the commands created above, so those commands must be assigned
            // before the buttons are built or the buttons get null.
            ToolbarButton buttonRestore = new ToolbarButton("RestoreParamsButton", "RESTORE", (String)MCManager.ResourceNames.ImageConverter.Convert(null, null, "restore_setings_24.png", null), "Restore drive to the initial values (when Motion was opened)", this.RestoreParametersCommand);
            this._toolbarItems.Add(buttonRestore);
            ToolbarButton buttonCommit = new ToolbarButton("CommitParamsButton", "STORE", (String)MCManager.ResourceNames.ImageConverter.Convert(null, null, "commit_24.png", null), "Store drive parameters to non-volatile memory (NVM)", this.CommitParametersCommand);
            this._toolbarItems.Add(buttonCommit);

            try
            {
                // getCurrentState runs first so the settings read next are current.
                // InitializeMotionViewModels must come before CreateMotionModeValueList, because
                // setting MotionMode loads a view model. LoadMotionConfiguration comes last
                // because it compares the saved mode with the one just selected.
                this._myMC.getCurrentState(); //read all necessary information before continue
                this.InitializeMotionViewModels();
                this.CreateMotionModeValueList();
                this.LoadMotionConfiguration();
            }
            catch (Exception ex)
            {
                // A failure leaves the window open with whatever was set up before the exception;
                // the message is shown instead of being rethrown.
                MCManagerClass.ShowError("Error initializing Motion Window: " + ex.Message);
            }
        }
 

        /// <summary>
        /// Assigning the window applies the saved geometry and attaches size, location and state
        /// handlers; a second assignment attaches another copy of each handler.
        /// </summary>
        public RadWindow Window
        {
            get
            {
                return this._window;
            }
            set
            {
                this._window = value;
                this.OnPropertyChanged("Window");
                this.OnWindowLoad();
            }
        }

        /// <summary>
        /// Set only by onDriveNameChanged, which raises the change notification itself because the
        /// auto-property cannot.
        /// </summary>
        public String WindowHeader
        {
            get;
            set;
        }

        /// <summary>
        /// Exposes the active mode view model as ViewModelBase. The setter keeps only the
        /// IMotionViewModel side, so a value that does not implement it is stored as null.
        /// </summary>
        public ViewModelBase MotionViewModel
        {
            get
            {
                return this._currentMotionViewModel as ViewModelBase;
            }
            set
            {
                this._currentMotionViewModel = value as IMotionViewModel;
                this.OnPropertyChanged("MotionViewModel");
            }
        }

        /// <summary>
        /// Switching mode unloads the old view model, resets Run, swaps the enable and disable
        /// commands and the active view model, then loads the new one. CreateMotionModeValueList
        /// and LoadMotionConfiguration also go through this setter.
        /// </summary>
        public MotionModes MotionMode
        {
            get
            {
                return this._eMotionMode;
            }
            set
            {
                this._eMotionMode = value;
                // The controller is told the selected mode before any view model is loaded.
                this._myMC.MotionModeSelected = this._eMotionMode;

                // The outgoing view model is unloaded before the new one is chosen; on the first
                // selection there is none.
                if (this.MotionViewModel != null)
                {
                    (this.MotionViewModel as IMotionViewModel).Unload();
                }

                // Every mode starts with Run enabled except Homing, which takes the validity of
                // its homing method. Later changes arrive through
                // MotionWindowViewModel_PropertyChanged.
                this.IsRunEnabled = true;

                switch (value)
                {
                    case MotionModes.Position:
                        this.EnableMotorCommand = this._positionViewModel.EnableMotorCommand;
                        this.DisableMotorCommand = this._positionViewModel.DisableMotorCommand;
                        this.MotionViewModel = this._positionViewModel;
                        break;
                    case MotionModes.Velocity:
                        this.MotionViewModel = this._velocityViewModel;
                        this.EnableMotorCommand = this._velocityViewModel.EnableMotorCommand;
                        this.DisableMotorCommand = this._velocityViewModel.DisableMotorCommand;
                        break;
                    // Torque and PosVel both use the torque view model. CreateMotionModeValueList
                    // offers at most one of the two, depending on motor type.
                    case MotionModes.Torque:
                    case MotionModes.PosVel:
                        this.MotionViewModel = this._torqueViewModel;
                        this.EnableMotorCommand = this._torqueViewModel.EnableMotorCommand;
                        this.DisableMotorCommand = this._torqueViewModel.DisableMotorCommand;
                        break;
                    case MotionModes.MultiPoint:
                        this.MotionViewModel = this._multiPointViewModel;
                        this.EnableMotorCommand = this._multiPointViewModel.EnableMotorCommand;
                        this.DisableMotorCommand = this._multiPointViewModel.DisableMotorCommand;
                        break;
                    case MotionModes.Oscillation:
                        this.MotionViewModel = this._oscillationViewModel;
                        this.EnableMotorCommand = this._oscillationViewModel.EnableMotorCommand;
                        this.DisableMotorCommand = this._oscillationViewModel.DisableMotorCommand;
                        break;
                    case MotionModes.OpenLoop:
                        this.MotionViewModel = this._openLoopViewModel;
                        this.EnableMotorCommand = this._openLoopViewModel.EnableMotorCommand;
                        this.DisableMotorCommand = this._openLoopViewModel.DisableMotorCommand;
                        break;
                    case MotionModes.Homing:
                        this.IsRunEnabled = this._homingViewModel.IsValidHomingMode;
                        this.MotionViewModel = this._homingViewModel;
                        this.EnableMotorCommand = this._homingViewModel.EnableMotorCommand;
                        this.DisableMotorCommand = this._homingViewModel.DisableMotorCommand;
                        break;
                    default:
                        break;
                }

                // The notification is raised before the new view model's Load call.
                this.OnPropertyChanged("MotionMode");
                (this.MotionViewModel as IMotionViewModel).Load();
            }
        }

        public ObservableCollection<MotionModes> MotionModeValues
        {
            get
            {
                return this._motionModeValues;
            }
            set
            {
                this._motionModeValues = value;
                this.OnPropertyChanged("MotionModeValues");
            }
        }

        public ObservableCollection<IToolbarElement> ToolbarItems { get { return this._toolbarItems; } }

        /// <summary>
        /// Set by AfterMotionStart and cleared by AfterMotionStop; StatusWordDelegate stops motion
        /// only while this is true.
        /// </summary>
        public Boolean IsMovementStarted
        {
            get
            {
                return this._bMovementStarted;
            }
            set
            {
                this._bMovementStarted = value;
                this.OnPropertyChanged("IsMovementStarted");
            }
        }

        /// <summary>
        /// Unlike IsMovementStarted, this covers the whole span from BeforeMotionStart to
        /// AfterMotionStop, including the internal-application stop and the start of polling.
        /// </summary>
        public Boolean IsMotionModeWorking
        {
            get
            {
                return this._isMotionModeWorking;
            }
            set
            {
                this._isMotionModeWorking = value;
                this.OnPropertyChanged("IsMotionModeWorking");
            }
        }

        //Status Bar
        public String DriveStatus { get { return Statusbar.GetFriendlyDriveStatusText(Statusbar.Instance.DriveStatus); } }

        /// <summary>
        /// This and the neighbouring status properties get change notification only because
        /// StatusBar_PropertyChanged re-raises the status bar's property names, so their names must
        /// match the Statusbar properties they wrap.
        /// </summary>
        public System.Windows.Media.Brush DriveStatusBackground { get { return Statusbar.Instance.DriveStatusBackground; } }

        public String FaultMessage { get { return Statusbar.Instance.FaultMessage; } }

        public System.Windows.Media.Brush FaultMessageBackground { get { return Statusbar.Instance.FaultMessageBackground; } }

        //Window position and layout
        private void OnWindowLoad()
        {
            // Both coordinates are needed to restore geometry. If either is missing, because there
            // is no file or a read failed partway, the window is centred in Normal state and the
            // saved size is not applied.
            if (!this._windowLeft.HasValue || !this._windowTop.HasValue)
            {
                this.Window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                this.Window.WindowState = System.Windows.WindowState.Normal;
            }
            else
            {
                this.Window.Width = this._windowWidth;
                this.Window.Height = this._windowHeight;
                this.Window.Left = (double)this._windowLeft;
                this.Window.Top = (double)this._windowTop;
                this.Window.WindowState = this._windowState;
            }

            // From here on the geometry fields track the live window, so SaveMotionConfiguration
            // writes the last values seen while not minimized.
            this.Window.SizeChanged += new SizeChangedEventHandler(Window_SizeChanged);
            this.Window.LocationChanged += new EventHandler(Window_LocationChanged);
            this.Window.WindowStateChanged += new EventHandler(Window_WindowStateChanged);
        }

        private void Window_WindowStateChanged(object sender, EventArgs e)
        {
            // Minimized is skipped, so the saved state stays Normal or Maximized.
            if (this.Window.WindowState != System.Windows.WindowState.Minimized)
            {
                this._windowState = this.Window.WindowState;
            }
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            // Position changes while minimized are not recorded, so the saved position is the last
            // visible one.
            if (this.Window.WindowState != System.Windows.WindowState.Minimized)
            {
                this._windowLeft = this.Window.Left;
                this._windowTop = this.Window.Top;
            }
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.Window.WindowState != System.Windows.WindowState.Minimized)
            {
                // Only the dimension that changed is copied; the other keeps its previous or
                // loaded value.
                if (e.HeightChanged)
                {
                    this._windowHeight = e.NewSize.Height;
                }

                if (e.WidthChanged)
                {
                    this._windowWidth = e.NewSize.Width;
                }
            }
        }

        //close
        //called when the Close button is clicked
        public void OnWindowClosed()
        {
            // Teardown runs in this order: stop motion and run the stop callback (watchdog off,
            // polling cancelled), save the configuration while the view models still exist,
            // unload, drop subscriptions, remove the statusword handler, then restore the command
            // source. An exception skips the remaining steps, and its message is shown only if the
            // connection is still up.
            try
            {
                // StopMotion is called on the active mode view model even when nothing is moving.
                this._currentMotionViewModel.StopMotion();
                this.MotionWindowViewModel_AfterMotionStop();
                this.SaveMotionConfiguration();

                if (this.MotionViewModel != null)
                {
                    (this.MotionViewModel as IMotionViewModel).Unload();
                }

                this.UnSubscribeToMotionViewModelEvents();
                this.UnsubscribeToMotionControllerProperties();

                // The statusword object is looked up again; if it is missing, there is no handler
                // to remove.
                MCObject statuswordObject = this._myMC.getObjectByIndex(STATUSWORD_REGISTER_INDEX, STATUSWORD_REGISTER_SUBINDEX_VALUE);
                if (statuswordObject != null)
                {
                    this._myMC.deleteEventReaderDelegate(statuswordObject, this._statusEvHandler);
                }

                // Writes the byte value of the command source captured at construction to object
                // 0x2430, subindex 0x00, and waits for confirmation.
                this._myMC.writeMCObjectToNetworkConfirmed("0x2430", "0x00", ((Byte)this._originalCommandSource).ToString());
            }
            catch (Exception ex)
            {
                if (!this._myMC.ConnectionLost)
                {
                    MCManagerClass.ShowError(ex.Message);
                }
            }

            // Runs whether or not teardown succeeded.
            this._myMC.MotionWindowOpen = false;
        }

        /// <summary>
        /// Re-raises every status bar property name on this view model, which is what refreshes
        /// DriveStatus and its neighbours.
        /// </summary>
        private void StatusBar_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.OnPropertyChanged(e.PropertyName);
        }

        /// <summary>
        /// Only the new name is used; the header becomes 'MOTION: ' followed by it.
        /// </summary>
        private void onDriveNameChanged(String current_name, String future_name)
        {
            this.WindowHeader = "MOTION: " + future_name;
            this.OnPropertyChanged("WindowHeader");
        }

        /// <summary>
        /// Called by the controller's event reader for the statusword object. While a move is
        /// running, any statusword whose masked value is not the enabled value stops it, and the
        /// notification then goes to the active view model either way. Exceptions from either step
        /// are swallowed, so nothing propagates back into the event reader.
        /// </summary>
        private void StatusWordDelegate(byte u8ID, uint u32Index, byte u8SubIndex, uint dwObjSize, Int64 i64Data, bool isReadOperation)
        {
            try
            {
                if (this._currentMotionViewModel != null)
                {
                    if (this.IsMovementStarted)
                    {
                        // The 64-bit value is cut to its low 16 bits before masking. For example
                        // 0x10027 becomes 0x0027 (39) and passes, while 33 gives 33 & 111 = 33 and
                        // stops the move.
                        if ((((ushort)i64Data) & STATUS_OPERATION_ENABLED_MASK) != STATUS_OPERATION_ENABLED)   //the drive state has changed
                        {
                            this._currentMotionViewModel.StopMotion();
                        }
                    }

                    // Forwarded after any stop, so the view model also sees the notification that
                    // caused it.
                    this._currentMotionViewModel.StatusWordNotificationReceived(u8ID, u32Index, u8SubIndex, dwObjSize, i64Data, isReadOperation);
                }
            }
            catch (Exception)
            {
            }
        }

        //IMotionViewModel methods
        private void MotionWindowViewModel_BeforeMotionStart()
        {
            // Runs through the shared BeforeMotionStart event of whichever mode view model starts
            // a move. It marks the mode as working and enables the watchdog before anything is
            // written to the drive.
            this.IsMotionModeWorking = true;
            this._myMC.EnableWatchDog();


            //stop the internal firmware application (if any is running)
            MCObject getInternalApplicationStateMCObject = this._myMC.getObjectByIndex("0x2C11", "0x00");
            // Both objects must exist; drives without them skip the internal-application stop.
            MCObject setInternalApplicationCommandMCObject = this._myMC.getObjectByIndex("0x2C10", "0x01");
            if ((getInternalApplicationStateMCObject != null) && (setInternalApplicationCommandMCObject != null))
            {
                // The state is read from the network and its SyncValue is used.
                getInternalApplicationStateMCObject = this._myMC.readMCObjectFromNetwork(getInternalApplicationStateMCObject);
                UInt32 actualState = DataConverter.getNumericValueU16(getInternalApplicationStateMCObject.SyncValue);
                // Only bit 1 of the state triggers the stop command: a state of 2 or 3 sends it,
                // while 0 or 1 does not.
                if ((actualState & 2) == 2)
                {
                    setInternalApplicationCommandMCObject.Value = "0";
                    MCObjectIOResult objectIOResult = this._myMC.writeMCObjectToNetworkConfirmed(setInternalApplicationCommandMCObject);
                    // A failed write only shows a warning; the move still goes ahead.
                    if (!objectIOResult.ErrorFound)
                    {
                        setInternalApplicationCommandMCObject = objectIOResult.Object;
                    }
                    else
                    {
                        MCManagerClass.ShowWarning("Warning", "It was not possible to stop the internal firmware application." + Environment.NewLine + objectIOResult.ErrorInfo);
                    }
                }
            }

            // Polling starts only on CAN nodes, and RunWorkerAsync throws on a busy worker. So if
            // the previous run is still finishing its cancel, the start is deferred: the flag
            // makes WorkerCANopenStatuswordPollingWorkCompleted start a run once the old one ends.
            if (this._isCANNode)
            {
                if (!this._bWorkerCANopenStatuswordPolling.IsBusy)
                {
                    this._mustStartCANOpenStatusWordPolling = false;
                    this._bWorkerCANopenStatuswordPolling.RunWorkerAsync();
                }
                else
                {
                    this._mustStartCANOpenStatusWordPolling = true;
                }
            }
        }

        /// <summary>
        /// Marks the move as running, which arms the stop-on-status check in StatusWordDelegate.
        /// </summary>
        private void MotionWindowViewModel_AfterMotionStart()
        {
            this.IsMovementStarted = true;
        }

        /// <summary>
        /// Undoes BeforeMotionStart: watchdog off, polling cancelled and both flags cleared.
        /// WorkerSupportsCancellation is always true here, so on CAN nodes the cancel is always
        /// requested, and the loop sees it on its next pass.
        /// </summary>
        private void MotionWindowViewModel_AfterMotionStop()
        {
            this._myMC.DisableWatchDog();

            if (this._isCANNode && this._bWorkerCANopenStatuswordPolling.WorkerSupportsCancellation)
            {
                this._bWorkerCANopenStatuswordPolling.CancelAsync();
            }

            this.IsMotionModeWorking = false;
            this.IsMovementStarted = false;
        }

        /// <summary>
        /// Returns the current Window to mode view models that raise GetOwnerWindow; null until
        /// Window is set.
        /// </summary>
        private RadWindow MotionWindowViewModel_GetOwnerWindow()
        {
            return this.Window;
        }

        //Run Button
        public Boolean IsRunEnabled
        {
            // Reset to true on every mode change, and in Homing mode tied to the homing method's
            // validity.
            get
            {
                return this._isRunEnabled;
            }
            set
            {
                this._isRunEnabled = value;
                this.OnPropertyChanged("IsRunEnabled");
            }
        }

        //Enable
        public ICommand EnableMotorCommand
        {
            // Points to the enable command of the active mode view model; replaced in the
            // MotionMode setter.
            get
            {
                return this._enableMotorCommand;
            }
            set
            {
                this._enableMotorCommand = value;
                this.OnPropertyChanged("EnableMotorCommand");
            }
        }

        //Disable
        public ICommand DisableMotorCommand
        {
            get
            {
                return this._disableMotorCommand;
            }
            set
            {
                this._disableMotorCommand = value;
                this.OnPropertyChanged("DisableMotorCommand");
            }
        }

        //Close Motion Window
        public ICommand CloseCommand
        {
            // Created in the constructor and also given to the controller as MotionCloseCommand.
            get;
            private set;
        }

        //called when the view close button is pressed
        public void OnClose(Object arg)
        {
            // Only closes the window and does not call OnWindowClosed itself; does nothing before
            // Window is set.
            if (this.Window != null)
            {
                this.Window.Close();
            }
        }

        //CommitParameters
        public ICommand CommitParametersCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Asks for confirmation in a modal OK/Cancel window owned by the motion window; the store
        /// itself happens in OnClosedCommit.
        /// </summary>
        private void OnCommitParameters(Object arg)
        {
            String title = "Store drive parameters to non-volatile memory";
            String message = "This will store the current drive configuration to the non-volatile memory.\n\nEvery time the drive is powered up it will start with these values.\n\nDo you want to continue?";
            UserInteractionWindow window = new UserInteractionWindow(UserWindowType.OkCancel, title, message, "", "");
            window.Closed += new EventHandler<WindowClosedEventArgs>(this.OnClosedCommit);
            window.Owner = this.Window;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.ShowDialog();
        }

        private void OnClosedCommit(Object sender, WindowClosedEventArgs e)
        {
            // DialogResult is a nullable bool, so only an explicit OK commits; Cancel, or closing
            // the dialog, leaves the drive untouched.
            if (e.DialogResult == true)
            {
                try
                {
                    // Any failure gives the same generic error; the exception's details are not
                    // shown.
                    this._myMC.CommitParameters();
                }
                catch (Exception)
                {
                    MCManagerClass.ShowError("Error", "Unable to store parameters to non-volatile memory.");
                }
            }
        }

        //RestoreParameters
        public ICommand RestoreParametersCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Restore works on the application settings. It backs them up, overwrites them with the
        /// snapshot from window opening and shows a review window; if the user did not write the
        /// parameters, the backup is put back. Either way the controller's setting values, tree
        /// visibility and not-synced markers are refreshed afterwards.
        /// </summary>
        private void OnRestoreParameters(Object arg)
        {
            // Reset on every Restore, so a confirmation from an earlier Restore does not count.
            this._hasWrittenOriginalParameters = false;
            this._backupRestoreValues = this.SaveActualValuesToDictionary();

            this.SetApplicationValuesFromDictionary(this._originalRestoreValues);

            ObservableCollection<ReviewParameterInfo> reviewParametersInfo = CategoryHelper.GetMotionParametersInfo(this._myMC);
            this.RemoveEmptyCategories(reviewParametersInfo); //Note: need to be before the review, because before writing the parameters we call the Activate() method

            // A fresh command bound to OnConfirmWriteParameters is created on each Restore and
            // passed to the review model.
            this.ConfirmWriteParametersCommand = new DelegateCommand<Object>(this.OnConfirmWriteParameters);
            RestoreParametersReview vm = new RestoreParametersReview(this._myMC, this.ConfirmWriteParametersCommand, reviewParametersInfo);
            // The review model becomes the context of the region named MainRegion, taken again
            // from the service locator rather than from _regionManager.
            ServiceLocator.Current.GetInstance<IRegionManager>().Regions["MainRegion"].Context = vm;

            RestoreMotionValuesWindow subWindow = new RestoreMotionValuesWindow();
            subWindow.Header = "Restore parameters";
            subWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            subWindow.Owner = this.Window;
            subWindow.ResizeMode = System.Windows.ResizeMode.NoResize;
            // ShowDialog blocks until the restore window closes, so the check below sees whether
            // OnConfirmWriteParameters ran meanwhile.
            subWindow.ShowDialog();

            try
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                // No write was confirmed, so the pre-restore application values come back from the
                // backup.
                if (!this._hasWrittenOriginalParameters)
                {
                    this.SetApplicationValuesFromDictionary(this._backupRestoreValues);
                }

                // These refreshes run in both outcomes, under a wait cursor that the finally
                // always clears.
                this._myMC.UpdateSettingValuesFromModel();
                this._myMC.setTreeNodesVisibility();
                CategoryHelper.UpdateNodeNotSyncImageVisibilityFromAllCategories(this._myMC);
            }
            finally
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }

        public ICommand ConfirmWriteParametersCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Expects arg to be a List&lt;Object&gt; holding a bool at 0 and the
        /// ObservableCollection&lt;ReviewParameterInfo&gt; to write at 1; other shapes throw
        /// InvalidCastException. A null arg writes nothing and leaves the flag false, so
        /// OnRestoreParameters restores the backup.
        /// </summary>
        private void OnConfirmWriteParameters(Object arg)
        {
            try
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                if (arg != null)
                {
                    // Set before writing, so a write that throws still counts as written and the
                    // backup is not put back.
                    this._hasWrittenOriginalParameters = true;

                    List<Object> argList = (List<Object>)arg;
                    bool boolResult = (bool)argList.ElementAt(0);
                    ObservableCollection<ReviewParameterInfo> itemList = (ObservableCollection<ReviewParameterInfo>)argList.ElementAt(1);

                    CategoryHelper.WriteParametersOfAllCategories(this._myMC, boolResult, true, true, itemList);
                }
            }
            finally
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Writes one value per line in a fixed order that LoadMotionConfiguration reads back:
        /// width, height, left, top, window state as Int16, motion mode as Int32, then each mode
        /// view model's own block in the order homing, position, velocity, torque, multi-point,
        /// oscillation, open loop. Any change to this order must be made in the loader too.
        /// Exceptions are swallowed, so a failed save is silent.
        /// </summary>
        public void SaveMotionConfiguration()
        {
            try
            {
                IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForAssembly();
                // FileMode.Create replaces any previous file.
                StreamWriter output = new StreamWriter(new IsolatedStorageFileStream(MOTION_SETTINGS_FILE_NAME, FileMode.Create, store));

                output.WriteLine(this._windowWidth.ToString());
                output.WriteLine(this._windowHeight.ToString());
                // Value throws if the position is still null; the catch then ends the save at this
                // point.
                output.WriteLine(this._windowLeft.Value.ToString());
                output.WriteLine(this._windowTop.Value.ToString());
                output.WriteLine(((Int16)this._windowState).ToString());
                // MotionMode is saved as its Int32 value and read back into _lastMotionModeUsed.
                output.WriteLine(((Int32)this.MotionMode).ToString());

                ((IMotionViewModel)this._homingViewModel).SaveConfiguration(output);
                ((IMotionViewModel)this._positionViewModel).SaveConfiguration(output);
                ((IMotionViewModel)this._velocityViewModel).SaveConfiguration(output);
                ((IMotionViewModel)this._torqueViewModel).SaveConfiguration(output);
                ((IMotionViewModel)this._multiPointViewModel).SaveConfiguration(output);
                ((IMotionViewModel)this._oscillationViewModel).SaveConfiguration(output);
                ((IMotionViewModel)this._openLoopViewModel).SaveConfiguration(output);

                // Flush and Close are reached only when every write succeeded.
                output.Flush();
                output.Close();
            }
            catch
            {}
        }

        /// <summary>
        /// Reads the file written by SaveMotionConfiguration in the same line order. A missing file
        /// or a parse error stops reading where it fails: values already parsed stay set, the rest
        /// keep their defaults, and the exception is swallowed. Afterwards the saved mode may be
        /// applied.
        /// </summary>
        private void LoadMotionConfiguration()
        {
            StreamReader input = null;
            try
            {
                IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForAssembly();
                input = new StreamReader(new IsolatedStorageFileStream(MOTION_SETTINGS_FILE_NAME, FileMode.Open, store));

                if (input != null)
                {
                    // If parsing fails after Left but before Top, _windowLeft is set while
                    // _windowTop stays null, and OnWindowLoad still centres the window.
                    this._windowWidth = double.Parse(input.ReadLine());
                    this._windowHeight = double.Parse(input.ReadLine());
                    this._windowLeft = double.Parse(input.ReadLine());
                    this._windowTop = double.Parse(input.ReadLine());
                    this._windowState = (System.Windows.WindowState)Int16.Parse(input.ReadLine());
                    this._lastMotionModeUsed = (MotionModes)Int32.Parse(input.ReadLine());

                    ((IMotionViewModel)this._homingViewModel).LoadConfiguration(input);
                    ((IMotionViewModel)this._positionViewModel).LoadConfiguration(input);
                    ((IMotionViewModel)this._velocityViewModel).LoadConfiguration(input);
                    ((IMotionViewModel)this._torqueViewModel).LoadConfiguration(input);
                    ((IMotionViewModel)this._multiPointViewModel).LoadConfiguration(input);
                    ((IMotionViewModel)this._oscillationViewModel).LoadConfiguration(input);
                    ((IMotionViewModel)this._openLoopViewModel).LoadConfiguration(input);
                }
            }
            catch
            {}
            finally
            {
                if (input != null)
                {
                    input.Close();
                }
            }
            
            // The saved mode is applied only when both it and the mode just chosen from the
            // drive's operation mode are Position or MultiPoint, and only if the current list
            // offers the saved mode. Example: a drive in profile position selects Position and the
            // saved MultiPoint is offered, so MultiPoint is restored; had the drive selected
            // Velocity, the saved mode would be ignored.
            if ((this._lastMotionModeUsed == MotionModes.Position) || (this._lastMotionModeUsed == MotionModes.MultiPoint))
            {
                if ((this._eMotionMode == MotionModes.Position) || (this._eMotionMode == MotionModes.MultiPoint))
                {
                    if (this.MotionModeValues.Contains(this._lastMotionModeUsed))
                    {
                        this.MotionMode = this._lastMotionModeUsed;
                    }
                }
            }
        }

        /// <summary>
        /// Creates all seven mode view models on the same controller and wires each one to the
        /// shared start, stop and owner-window callbacks, so the window handles a move the same way
        /// whichever mode drives the motor.
        /// </summary>
        private void InitializeMotionViewModels()
        {
            this._positionViewModel = new PositionViewModel(this._myMC);
            ((IMotionViewModel)this._positionViewModel).BeforeMotionStart += new BeforeMotionStartDelegate(this.MotionWindowViewModel_BeforeMotionStart);
            ((IMotionViewModel)this._positionViewModel).AfterMotionStart += new AfterMotionStartDelegate(this.MotionWindowViewModel_AfterMotionStart);
            ((IMotionViewModel)this._positionViewModel).AfterMotionStop += new AfterMotionStopDelegate(this.MotionWindowViewModel_AfterMotionStop);
            ((IMotionViewModel)this._positionViewModel).GetOwnerWindow += new GetOwnerWindowDelegate(this.MotionWindowViewModel_GetOwnerWindow);

            this._velocityViewModel = new VelocityViewModel(this._myMC);
            ((IMotionViewModel)this._velocityViewModel).BeforeMotionStart += new BeforeMotionStartDelegate(this.MotionWindowViewModel_BeforeMotionStart);
            ((IMotionViewModel)this._velocityViewModel).AfterMotionStart += new AfterMotionStartDelegate(this.MotionWindowViewModel_AfterMotionStart);
            ((IMotionViewModel)this._velocityViewModel).AfterMotionStop += new AfterMotionStopDelegate(this.MotionWindowViewModel_AfterMotionStop);
            ((IMotionViewModel)this._velocityViewModel).GetOwnerWindow += new GetOwnerWindowDelegate(this.MotionWindowViewModel_GetOwnerWindow);

            this._torqueViewModel = new TorqueViewModel(this._myMC);
            ((IMotionViewModel)this._torqueViewModel).BeforeMotionStart += new BeforeMotionStartDelegate(this.MotionWindowViewModel_BeforeMotionStart);
            ((IMotionViewModel)this._torqueViewModel).AfterMotionStart += new AfterMotionStartDelegate(this.MotionWindowViewModel_AfterMotionStart);
            ((IMotionViewModel)this._torqueViewModel).AfterMotionStop += new AfterMotionStopDelegate(this.MotionWindowViewModel_AfterMotionStop);
            ((IMotionViewModel)this._torqueViewModel).GetOwnerWindow += new GetOwnerWindowDelegate(this.MotionWindowViewModel_GetOwnerWindow);

            this._multiPointViewModel = new MultiPointViewModel(this._myMC);
            ((IMotionViewModel)this._multiPointViewModel).BeforeMotionStart += new BeforeMotionStartDelegate(this.MotionWindowViewModel_BeforeMotionStart);
            ((IMotionViewModel)this._multiPointViewModel).AfterMotionStart += new AfterMotionStartDelegate(this.MotionWindowViewModel_AfterMotionStart);
            ((IMotionViewModel)this._multiPointViewModel).AfterMotionStop += new AfterMotionStopDelegate(this.MotionWindowViewModel_AfterMotionStop);
            ((IMotionViewModel)this._multiPointViewModel).GetOwnerWindow += new GetOwnerWindowDelegate(this.MotionWindowViewModel_GetOwnerWindow);

            this._oscillationViewModel = new OscillationViewModel(this._myMC);
            ((IMotionViewModel)this._oscillationViewModel).BeforeMotionStart += new BeforeMotionStartDelegate(this.MotionWindowViewModel_BeforeMotionStart);
            ((IMotionViewModel)this._oscillationViewModel).AfterMotionStart += new AfterMotionStartDelegate(this.MotionWindowViewModel_AfterMotionStart);
            ((IMotionViewModel)this._oscillationViewModel).AfterMotionStop += new AfterMotionStopDelegate(this.MotionWindowViewModel_AfterMotionStop);
            ((IMotionViewModel)this._oscillationViewModel).GetOwnerWindow += new GetOwnerWindowDelegate(this.MotionWindowViewModel_GetOwnerWindow);

            this._openLoopViewModel = new OpenLoopViewModel(this._myMC);
            ((IMotionViewModel)this._openLoopViewModel).BeforeMotionStart += new BeforeMotionStartDelegate(this.MotionWindowViewModel_BeforeMotionStart);
            ((IMotionViewModel)this._openLoopViewModel).AfterMotionStart += new AfterMotionStartDelegate(this.MotionWindowViewModel_AfterMotionStart);
            ((IMotionViewModel)this._openLoopViewModel).AfterMotionStop += new AfterMotionStopDelegate(this.MotionWindowViewModel_AfterMotionStop);
            ((IMotionViewModel)this._openLoopViewModel).GetOwnerWindow += new GetOwnerWindowDelegate(this.MotionWindowViewModel_GetOwnerWindow);

            this._homingViewModel = new HomingViewModel(this._myMC);
            ((IMotionViewModel)this._homingViewModel).BeforeMotionStart += new BeforeMotionStartDelegate(this.MotionWindowViewModel_BeforeMotionStart);
            ((IMotionViewModel)this._homingViewModel).AfterMotionStart += new AfterMotionStartDelegate(this.MotionWindowViewModel_AfterMotionStart);
            ((IMotionViewModel)this._homingViewModel).AfterMotionStop += new AfterMotionStopDelegate(this.MotionWindowViewModel_AfterMotionStop);
            ((IMotionViewModel)this._homingViewModel).GetOwnerWindow += new GetOwnerWindowDelegate(this.MotionWindowViewModel_GetOwnerWindow);
            // Only the homing view model's property changes are watched, to keep Run in step with
            // the validity of its homing method.
            this._homingViewModel.PropertyChanged += new PropertyChangedEventHandler(this.MotionWindowViewModel_PropertyChanged);
        }

        /// <summary>
        /// Reacts only to IsValidHomingMode; other homing property changes are ignored.
        /// </summary>
        private void MotionWindowViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsValidHomingMode")
            {
                this.IsRunEnabled = this._homingViewModel.IsValidHomingMode;
            }
        }

        /// <summary>
        /// Mirrors the wiring in InitializeMotionViewModels. Removing with a newly created delegate
        /// works because delegates compare equal when their target and method match.
        /// </summary>
        private void UnSubscribeToMotionViewModelEvents()
        {
            ((IMotionViewModel)this._positionViewModel).BeforeMotionStart -= new BeforeMotionStartDelegate(this.MotionWindowViewModel_BeforeMotionStart);
            ((IMotionViewModel)this._positionViewModel).AfterMotionStart -= new AfterMotionStartDelegate(this.MotionWindowViewModel_AfterMotionStart);
            ((IMotionViewModel)this._positionViewModel).AfterMotionStop -= new AfterMotionStopDelegate(this.MotionWindowViewModel_AfterMotionStop);
            ((IMotionViewModel)this._positionViewModel).GetOwnerWindow -= new GetOwnerWindowDelegate(this.MotionWindowViewModel_GetOwnerWindow);

            ((IMotionViewModel)this._velocityViewModel).BeforeMotionStart -= new BeforeMotionStartDelegate(this.MotionWindowViewModel_BeforeMotionStart);
            ((IMotionViewModel)this._velocityViewModel).AfterMotionStart -= new AfterMotionStartDelegate(this.MotionWindowViewModel_AfterMotionStart);
            ((IMotionViewModel)this._velocityViewModel).AfterMotionStop -= new AfterMotionStopDelegate(this.MotionWindowViewModel_AfterMotionStop);
            ((IMotionViewModel)this._velocityViewModel).GetOwnerWindow -= new GetOwnerWindowDelegate(this.MotionWindowViewModel_GetOwnerWindow);

            ((IMotionViewModel)this._torqueViewModel).BeforeMotionStart -= new BeforeMotionStartDelegate(this.MotionWindowViewModel_BeforeMotionStart);
            ((IMotionViewModel)this._torqueViewModel).AfterMotionStart -= new AfterMotionStartDelegate(this.MotionWindowViewModel_AfterMotionStart);
            ((IMotionViewModel)this._torqueViewModel).AfterMotionStop -= new AfterMotionStopDelegate(this.MotionWindowViewModel_AfterMotionStop);
            ((IMotionViewModel)this._torqueViewModel).GetOwnerWindow -= new GetOwnerWindowDelegate(this.MotionWindowViewModel_GetOwnerWindow);

            ((IMotionViewModel)this._multiPointViewModel).BeforeMotionStart -= new BeforeMotionStartDelegate(this.MotionWindowViewModel_BeforeMotionStart);
            ((IMotionViewModel)this._multiPointViewModel).AfterMotionStart -= new AfterMotionStartDelegate(this.MotionWindowViewModel_AfterMotionStart);
            ((IMotionViewModel)this._multiPointViewModel).AfterMotionStop -= new AfterMotionStopDelegate(this.MotionWindowViewModel_AfterMotionStop);
            ((IMotionViewModel)this._multiPointViewModel).GetOwnerWindow -= new GetOwnerWindowDelegate(this.MotionWindowViewModel_GetOwnerWindow);

            ((IMotionViewModel)this._oscillationViewModel).BeforeMotionStart -= new BeforeMotionStartDelegate(this.MotionWindowViewModel_BeforeMotionStart);
            ((IMotionViewModel)this._oscillationViewModel).AfterMotionStart -= new AfterMotionStartDelegate(this.MotionWindowViewModel_AfterMotionStart);
            ((IMotionViewModel)this._oscillationViewModel).AfterMotionStop -= new AfterMotionStopDelegate(this.MotionWindowViewModel_AfterMotionStop);
            ((IMotionViewModel)this._oscillationViewModel).GetOwnerWindow -= new GetOwnerWindowDelegate(this.MotionWindowViewModel_GetOwnerWindow);

            ((IMotionViewModel)this._openLoopViewModel).BeforeMotionStart -= new BeforeMotionStartDelegate(this.MotionWindowViewModel_BeforeMotionStart);
            ((IMotionViewModel)this._openLoopViewModel).AfterMotionStart -= new AfterMotionStartDelegate(this.MotionWindowViewModel_AfterMotionStart);
            ((IMotionViewModel)this._openLoopViewModel).AfterMotionStop -= new AfterMotionStopDelegate(this.MotionWindowViewModel_AfterMotionStop);
            ((IMotionViewModel)this._openLoopViewModel).GetOwnerWindow -= new GetOwnerWindowDelegate(this.MotionWindowViewModel_GetOwnerWindow);

            ((IMotionViewModel)this._homingViewModel).BeforeMotionStart -= new BeforeMotionStartDelegate(this.MotionWindowViewModel_BeforeMotionStart);
            ((IMotionViewModel)this._homingViewModel).AfterMotionStart -= new AfterMotionStartDelegate(this.MotionWindowViewModel_AfterMotionStart);
            ((IMotionViewModel)this._homingViewModel).AfterMotionStop -= new AfterMotionStopDelegate(this.MotionWindowViewModel_AfterMotionStop);
            ((IMotionViewModel)this._homingViewModel).GetOwnerWindow -= new GetOwnerWindowDelegate(this.MotionWindowViewModel_GetOwnerWindow);
        }

        /// <summary>
        /// Snapshot of the application-side settings in ConfigHelper. Values are boxed with their
        /// property types, except the operation mode and homing method, which are cast to SByte
        /// first so the setter can unbox them as SByte. The setter's unboxing casts must match the
        /// boxed types, or they throw InvalidCastException.
        /// </summary>
        private Dictionary<String, Object> SaveActualValuesToDictionary()
        {
            return new Dictionary<String, Object>()
            { 
                { MODE_OF_OPERATION, ((SByte)this._myMC.ConfigHelper.MotionSettings.OperationMode) }, 
                { PROFILE_VELOCITY, this._myMC.ConfigHelper.ProfilerSettings.ProfileVelocity }, 
                { PROFILE_ACCELERATION, this._myMC.ConfigHelper.ProfilerSettings.ProfileAcceleration },
                { PROFILE_DECELERATION, this._myMC.ConfigHelper.ProfilerSettings.ProfileDeceleration },
                { TORQUE_SLOPE, this._myMC.ConfigHelper.ProfilerSettings.TorqueSlope },
            
                { MINIMUM_POSITION, this._myMC.ConfigHelper.MotionLimitsSettings.MinimumPosition }, 
                { MAXIMUM_POSITION, this._myMC.ConfigHelper.MotionLimitsSettings.MaximumPosition }, 
                { MAXIMUM_PROFILE_VELOCITY, this._myMC.ConfigHelper.MotionLimitsSettings.MaximumProfilerVelocity },
                { NEGATIVE_TORQUE_LIMIT, this._myMC.ConfigHelper.MotionLimitsSettings.MinimumTorque },
                { POSITIVE_TORQUE_LIMIT, this._myMC.ConfigHelper.MotionLimitsSettings.MaximumTorque },
            
                { POSITION_WINDOW, this._myMC.ConfigHelper.ThresholdsSettings.PositionWindow },
                { POSITION_WINDOW_TIME, this._myMC.ConfigHelper.ThresholdsSettings.PositionWindowTime },
                { FOLLOWING_ERROR_WINDOW, this._myMC.ConfigHelper.ThresholdsSettings.ErrorWindow },
                { FOLLOWING_ERROR_TIMEOUT, this._myMC.ConfigHelper.ThresholdsSettings.ErrorTimeout },
                { VELOCITY_WINDOW, this._myMC.ConfigHelper.ThresholdsSettings.VelocityWindow },
                { VELOCITY_WINDOW_TIME, this._myMC.ConfigHelper.ThresholdsSettings.VelocityWindowTime },
                { VELOCITY_THRESHOLD, this._myMC.ConfigHelper.ThresholdsSettings.VelocityThreshold },
                { VELOCITY_THRESHOLD_TIME, this._myMC.ConfigHelper.ThresholdsSettings.VelocityThresholdTime },
                { TORQUE_WINDOW, this._myMC.ConfigHelper.ThresholdsSettings.TorqueWindow },
                { TORQUE_WINDOW_TIME, this._myMC.ConfigHelper.ThresholdsSettings.TorqueWindowTime }, 
            
            
                { OSCILLATION_MODE, this._myMC.ConfigHelper.SourcesSettings.ISignalFunctionType },
                { OSCILLATION_AMPLITUDE, this._myMC.ConfigHelper.SourcesSettings.ISignalAmplitude },
                { OSCILLATION_FREQUENCY, this._myMC.ConfigHelper.SourcesSettings.ISignalFrequency },
            
                { INTERPOLATION_PERIOD, this._myMC.ConfigHelper.MotionSettings.InterpolationPeriod },
                { INTERPOLATION_INDEX, this._myMC.ConfigHelper.MotionSettings.InterpolationPeriodIndex },
            
                { TORQUE_PROPORTIONAL_GAIN, this._myMC.ConfigHelper.CurrentLoopSettings.ProportionalGain },
                { TORQUE_INTEGRAL_GAIN, this._myMC.ConfigHelper.CurrentLoopSettings.IntegralGain },
                { TORQUE_CONSTANT_SCALING, this._myMC.ConfigHelper.CurrentLoopSettings.ConstantScaling },
                { TORQUE_DEMAND_LOW_PASS_FILTER_ENABLED, this._myMC.ConfigHelper.CurrentLoopSettings.TorqueDemandLowPassFilterEnabled },
                { TORQUE_DEMAND_LOW_PASS_FILTER_CUTOFF_FREQUENCY, this._myMC.ConfigHelper.CurrentLoopSettings.TorqueDemandLowPassFilterCutoffFrequency },
            
                { POSITION_PROPORTIONAL_GAIN, this._myMC.ConfigHelper.PositionLoopSettings.ProportionalGain },
                { POSITION_INTEGRAL_GAIN, this._myMC.ConfigHelper.PositionLoopSettings.IntegralGain },
                { POSITION_DERIVATIVE_GAIN, this._myMC.ConfigHelper.PositionLoopSettings.DerivativeGain },
                { POSITION_INTEGRAL_AW_GAIN, this._myMC.ConfigHelper.PositionLoopSettings.IntegralAWGain },
                { POSITION_VELOCITY_FF_GAIN, this._myMC.ConfigHelper.PositionLoopSettings.VelocityFFGain },
                { POSITION_ACCELERATION_FF_GAIN, this._myMC.ConfigHelper.PositionLoopSettings.AccelerationFFGain },
                { POSITION_INTEGRAL_LIMIT, this._myMC.ConfigHelper.PositionLoopSettings.IntegralLimit },
            
                { VELOCITY_PROPORTIONAL_GAIN, this._myMC.ConfigHelper.VelocityLoopSettings.ProportionalGain },
                { VELOCITY_INTEGRAL_GAIN, this._myMC.ConfigHelper.VelocityLoopSettings.IntegralGain },
                { VELOCITY_DERIVATIVE_GAIN, this._myMC.ConfigHelper.VelocityLoopSettings.DerivativeGain },
                { VELOCITY_INTEGRAL_AW_GAIN, this._myMC.ConfigHelper.VelocityLoopSettings.IntegralAWGain },
                { VELOCITY_ACCELERATION_FF_GAIN, this._myMC.ConfigHelper.VelocityLoopSettings.AccelerationFFGain },
                { VELOCITY_INTEGRAL_LIMIT, this._myMC.ConfigHelper.VelocityLoopSettings.IntegralLimit },

                { HOMING_METHOD, (SByte)this._myMC.ConfigHelper.HomingSettings.HomingMethod },
                { HOMING_TIMEOUT, this._myMC.ConfigHelper.HomingSettings.HomingTimeout },
                { HOMING_OFFSET, this._myMC.ConfigHelper.HomingSettings.HomingOffset },
                { HOMING_ACCELERATION, this._myMC.ConfigHelper.HomingSettings.HomingAcceleration },
                { HOMING_SPEED_SWITCH_SEARCH, this._myMC.ConfigHelper.HomingSettings.SpeedSwitchSearch },
                { HOMING_SPEED_INDEX_SEARCH, this._myMC.ConfigHelper.HomingSettings.SpeedIndexSearch },
                { HOMING_TORQUE_THRESHOLD, this._myMC.ConfigHelper.HomingSettings.TorqueLimit }
            };
        }

        /// <summary>
        /// Same keys and conversions as SaveActualValuesToDictionary, but read from
        /// ConfigHelperSync; the constructor uses it to capture the settings at window opening.
        /// </summary>
        private Dictionary<String, Object> SaveSyncActualValuesToDictionary()
        {
            return new Dictionary<String, Object>()
            { 
                { MODE_OF_OPERATION, ((SByte)this._myMC.ConfigHelperSync.MotionSettings.OperationMode) }, 
                { PROFILE_VELOCITY, this._myMC.ConfigHelperSync.ProfilerSettings.ProfileVelocity }, 
                { PROFILE_ACCELERATION, this._myMC.ConfigHelperSync.ProfilerSettings.ProfileAcceleration },
                { PROFILE_DECELERATION, this._myMC.ConfigHelperSync.ProfilerSettings.ProfileDeceleration },
                { TORQUE_SLOPE, this._myMC.ConfigHelperSync.ProfilerSettings.TorqueSlope },
            
                { MINIMUM_POSITION, this._myMC.ConfigHelperSync.MotionLimitsSettings.MinimumPosition }, 
                { MAXIMUM_POSITION, this._myMC.ConfigHelperSync.MotionLimitsSettings.MaximumPosition }, 
                { MAXIMUM_PROFILE_VELOCITY, this._myMC.ConfigHelperSync.MotionLimitsSettings.MaximumProfilerVelocity },
                { NEGATIVE_TORQUE_LIMIT, this._myMC.ConfigHelperSync.MotionLimitsSettings.MinimumTorque },
                { POSITIVE_TORQUE_LIMIT, this._myMC.ConfigHelperSync.MotionLimitsSettings.MaximumTorque },
            
                { POSITION_WINDOW, this._myMC.ConfigHelperSync.ThresholdsSettings.PositionWindow },
                { POSITION_WINDOW_TIME, this._myMC.ConfigHelperSync.ThresholdsSettings.PositionWindowTime },
                { FOLLOWING_ERROR_WINDOW, this._myMC.ConfigHelperSync.ThresholdsSettings.ErrorWindow },
                { FOLLOWING_ERROR_TIMEOUT, this._myMC.ConfigHelperSync.ThresholdsSettings.ErrorTimeout },
                { VELOCITY_WINDOW, this._myMC.ConfigHelperSync.ThresholdsSettings.VelocityWindow },
                { VELOCITY_WINDOW_TIME, this._myMC.ConfigHelperSync.ThresholdsSettings.VelocityWindowTime },
                { VELOCITY_THRESHOLD, this._myMC.ConfigHelperSync.ThresholdsSettings.VelocityThreshold },
                { VELOCITY_THRESHOLD_TIME, this._myMC.ConfigHelperSync.ThresholdsSettings.VelocityThresholdTime },
                { TORQUE_WINDOW, this._myMC.ConfigHelperSync.ThresholdsSettings.TorqueWindow },
                { TORQUE_WINDOW_TIME, this._myMC.ConfigHelperSync.ThresholdsSettings.TorqueWindowTime },
            
            
                { OSCILLATION_MODE, this._myMC.ConfigHelperSync.SourcesSettings.ISignalFunctionType },
                { OSCILLATION_AMPLITUDE, this._myMC.ConfigHelperSync.SourcesSettings.ISignalAmplitude },
                { OSCILLATION_FREQUENCY, this._myMC.ConfigHelperSync.SourcesSettings.ISignalFrequency },
            
                { INTERPOLATION_PERIOD, this._myMC.ConfigHelperSync.MotionSettings.InterpolationPeriod },
                { INTERPOLATION_INDEX, this._myMC.ConfigHelperSync.MotionSettings.InterpolationPeriodIndex },
            
                { TORQUE_PROPORTIONAL_GAIN, this._myMC.ConfigHelperSync.CurrentLoopSettings.ProportionalGain },
                { TORQUE_INTEGRAL_GAIN, this._myMC.ConfigHelperSync.CurrentLoopSettings.IntegralGain },
                { TORQUE_CONSTANT_SCALING, this._myMC.ConfigHelperSync.CurrentLoopSettings.ConstantScaling },
                { TORQUE_DEMAND_LOW_PASS_FILTER_ENABLED, this._myMC.ConfigHelperSync.CurrentLoopSettings.TorqueDemandLowPassFilterEnabled },
                { TORQUE_DEMAND_LOW_PASS_FILTER_CUTOFF_FREQUENCY, this._myMC.ConfigHelperSync.CurrentLoopSettings.TorqueDemandLowPassFilterCutoffFrequency },
            
                { POSITION_PROPORTIONAL_GAIN, this._myMC.ConfigHelperSync.PositionLoopSettings.ProportionalGain },
                { POSITION_INTEGRAL_GAIN, this._myMC.ConfigHelperSync.PositionLoopSettings.IntegralGain },
                { POSITION_DERIVATIVE_GAIN, this._myMC.ConfigHelperSync.PositionLoopSettings.DerivativeGain },
                { POSITION_INTEGRAL_AW_GAIN, this._myMC.ConfigHelperSync.PositionLoopSettings.IntegralAWGain },
                { POSITION_VELOCITY_FF_GAIN, this._myMC.ConfigHelperSync.PositionLoopSettings.VelocityFFGain },
                { POSITION_ACCELERATION_FF_GAIN, this._myMC.ConfigHelperSync.PositionLoopSettings.AccelerationFFGain },
                { POSITION_INTEGRAL_LIMIT, this._myMC.ConfigHelperSync.PositionLoopSettings.IntegralLimit },
            
                { VELOCITY_PROPORTIONAL_GAIN, this._myMC.ConfigHelperSync.VelocityLoopSettings.ProportionalGain },
                { VELOCITY_INTEGRAL_GAIN, this._myMC.ConfigHelperSync.VelocityLoopSettings.IntegralGain },
                { VELOCITY_DERIVATIVE_GAIN, this._myMC.ConfigHelperSync.VelocityLoopSettings.DerivativeGain },
                { VELOCITY_INTEGRAL_AW_GAIN, this._myMC.ConfigHelperSync.VelocityLoopSettings.IntegralAWGain },
                { VELOCITY_ACCELERATION_FF_GAIN, this._myMC.ConfigHelperSync.VelocityLoopSettings.AccelerationFFGain },
                { VELOCITY_INTEGRAL_LIMIT, this._myMC.ConfigHelperSync.VelocityLoopSettings.IntegralLimit },

                { HOMING_METHOD, (SByte)this._myMC.ConfigHelperSync.HomingSettings.HomingMethod },
                { HOMING_TIMEOUT, this._myMC.ConfigHelperSync.HomingSettings.HomingTimeout },
                { HOMING_OFFSET, this._myMC.ConfigHelperSync.HomingSettings.HomingOffset },
                { HOMING_ACCELERATION, this._myMC.ConfigHelperSync.HomingSettings.HomingAcceleration },
                { HOMING_SPEED_SWITCH_SEARCH, this._myMC.ConfigHelperSync.HomingSettings.SpeedSwitchSearch },
                { HOMING_SPEED_INDEX_SEARCH, this._myMC.ConfigHelperSync.HomingSettings.SpeedIndexSearch },
                { HOMING_TORQUE_THRESHOLD, this._myMC.ConfigHelperSync.HomingSettings.TorqueLimit }
            };
        }

        /// <summary>
        /// Writes every snapshot entry into ConfigHelper, never into ConfigHelperSync. Each key
        /// must be present, and each value must unbox to the type cast here.
        /// </summary>
        private void SetApplicationValuesFromDictionary(Dictionary<String, Object> dictionary)
        {
            // Unboxed as SByte, the type the snapshot boxed, and then cast to the enum.
            this._myMC.ConfigHelper.MotionSettings.OperationMode = (OperationMode)((SByte)dictionary[MODE_OF_OPERATION]);
            this._myMC.ConfigHelper.ProfilerSettings.ProfileVelocity = (Double)dictionary[PROFILE_VELOCITY];
            this._myMC.ConfigHelper.ProfilerSettings.ProfileAcceleration = (Double)dictionary[PROFILE_ACCELERATION];
            this._myMC.ConfigHelper.ProfilerSettings.ProfileDeceleration = (Double)dictionary[PROFILE_DECELERATION];
            this._myMC.ConfigHelper.ProfilerSettings.TorqueSlope = (Double)dictionary[TORQUE_SLOPE];

            this._myMC.ConfigHelper.MotionLimitsSettings.MinimumPosition = (Double)dictionary[MINIMUM_POSITION];
            this._myMC.ConfigHelper.MotionLimitsSettings.MaximumPosition = (Double)dictionary[MAXIMUM_POSITION];
            this._myMC.ConfigHelper.MotionLimitsSettings.MaximumProfilerVelocity = (Double)dictionary[MAXIMUM_PROFILE_VELOCITY];
            this._myMC.ConfigHelper.MotionLimitsSettings.MinimumTorque = (Double)dictionary[NEGATIVE_TORQUE_LIMIT];
            this._myMC.ConfigHelper.MotionLimitsSettings.MaximumTorque = (Double)dictionary[POSITIVE_TORQUE_LIMIT];
            
            this._myMC.ConfigHelper.ThresholdsSettings.PositionWindow = (Double)dictionary[POSITION_WINDOW];
            this._myMC.ConfigHelper.ThresholdsSettings.PositionWindowTime = (UInt16)dictionary[POSITION_WINDOW_TIME];
            this._myMC.ConfigHelper.ThresholdsSettings.ErrorWindow = (Double)dictionary[FOLLOWING_ERROR_WINDOW];
            this._myMC.ConfigHelper.ThresholdsSettings.ErrorTimeout = (UInt16)dictionary[FOLLOWING_ERROR_TIMEOUT];
            this._myMC.ConfigHelper.ThresholdsSettings.VelocityWindow = (Double)dictionary[VELOCITY_WINDOW];
            this._myMC.ConfigHelper.ThresholdsSettings.VelocityWindowTime = (UInt16)dictionary[VELOCITY_WINDOW_TIME];
            this._myMC.ConfigHelper.ThresholdsSettings.VelocityThreshold = (Double)dictionary[VELOCITY_THRESHOLD];
            this._myMC.ConfigHelper.ThresholdsSettings.VelocityThresholdTime = (UInt16)dictionary[VELOCITY_THRESHOLD_TIME];
            this._myMC.ConfigHelper.ThresholdsSettings.TorqueWindow = (Double)dictionary[TORQUE_WINDOW];
            this._myMC.ConfigHelper.ThresholdsSettings.TorqueWindowTime = (UInt16)dictionary[TORQUE_WINDOW_TIME];

            this._myMC.ConfigHelper.SourcesSettings.ISignalFunctionType = (InternalGeneratorFunctionType)((Byte)dictionary[OSCILLATION_MODE]);
            this._myMC.ConfigHelper.SourcesSettings.ISignalAmplitude = (Double)dictionary[OSCILLATION_AMPLITUDE];
            this._myMC.ConfigHelper.SourcesSettings.ISignalFrequency = (Byte)dictionary[OSCILLATION_FREQUENCY];

            this._myMC.ConfigHelper.MotionSettings.InterpolationPeriod = (Byte)dictionary[INTERPOLATION_PERIOD];
            this._myMC.ConfigHelper.MotionSettings.InterpolationPeriodIndex = (Decimal)dictionary[INTERPOLATION_INDEX];
            
            this._myMC.ConfigHelper.CurrentLoopSettings.ProportionalGain = (UInt16)dictionary[TORQUE_PROPORTIONAL_GAIN];
            this._myMC.ConfigHelper.CurrentLoopSettings.IntegralGain = (UInt16)dictionary[TORQUE_INTEGRAL_GAIN];
            this._myMC.ConfigHelper.CurrentLoopSettings.ConstantScaling = (Byte)dictionary[TORQUE_CONSTANT_SCALING];
            this._myMC.ConfigHelper.CurrentLoopSettings.TorqueDemandLowPassFilterEnabled = (Byte)dictionary[TORQUE_DEMAND_LOW_PASS_FILTER_ENABLED];
            this._myMC.ConfigHelper.CurrentLoopSettings.TorqueDemandLowPassFilterCutoffFrequency = (UInt16)dictionary[TORQUE_DEMAND_LOW_PASS_FILTER_CUTOFF_FREQUENCY];
            
            this._myMC.ConfigHelper.PositionLoopSettings.ProportionalGain = (UInt32)dictionary[POSITION_PROPORTIONAL_GAIN];
            this._myMC.ConfigHelper.PositionLoopSettings.IntegralGain = (UInt32)dictionary[POSITION_INTEGRAL_GAIN];
            this._myMC.ConfigHelper.PositionLoopSettings.DerivativeGain = (UInt32)dictionary[POSITION_DERIVATIVE_GAIN];
            this._myMC.ConfigHelper.PositionLoopSettings.IntegralAWGain = (UInt32)dictionary[POSITION_INTEGRAL_AW_GAIN];
            this._myMC.ConfigHelper.PositionLoopSettings.VelocityFFGain = (UInt32)dictionary[POSITION_VELOCITY_FF_GAIN];
            this._myMC.ConfigHelper.PositionLoopSettings.AccelerationFFGain = (UInt32)dictionary[POSITION_ACCELERATION_FF_GAIN];
            this._myMC.ConfigHelper.PositionLoopSettings.IntegralLimit = (UInt32)dictionary[POSITION_INTEGRAL_LIMIT];
            
            this._myMC.ConfigHelper.VelocityLoopSettings.ProportionalGain = (UInt32)dictionary[VELOCITY_PROPORTIONAL_GAIN];
            this._myMC.ConfigHelper.VelocityLoopSettings.IntegralGain = (UInt32)dictionary[VELOCITY_INTEGRAL_GAIN];
            this._myMC.ConfigHelper.VelocityLoopSettings.DerivativeGain = (UInt32)dictionary[VELOCITY_DERIVATIVE_GAIN];
            this._myMC.ConfigHelper.VelocityLoopSettings.IntegralAWGain = (UInt32)dictionary[VELOCITY_INTEGRAL_AW_GAIN];
            this._myMC.ConfigHelper.VelocityLoopSettings.AccelerationFFGain = (UInt32)dictionary[VELOCITY_ACCELERATION_FF_GAIN];
            this._myMC.ConfigHelper.VelocityLoopSettings.IntegralLimit = (UInt32)dictionary[VELOCITY_INTEGRAL_LIMIT];

            this._myMC.ConfigHelper.HomingSettings.HomingMethod = (HomingMethods)((SByte)dictionary[HOMING_METHOD]);
            this._myMC.ConfigHelper.HomingSettings.HomingTimeout = (UInt32)dictionary[HOMING_TIMEOUT];
            this._myMC.ConfigHelper.HomingSettings.HomingOffset = (Double)dictionary[HOMING_OFFSET];
            this._myMC.ConfigHelper.HomingSettings.HomingAcceleration = (Double)dictionary[HOMING_ACCELERATION];
            this._myMC.ConfigHelper.HomingSettings.SpeedSwitchSearch = (Double)dictionary[HOMING_SPEED_SWITCH_SEARCH];
            this._myMC.ConfigHelper.HomingSettings.SpeedIndexSearch = (Double)dictionary[HOMING_SPEED_INDEX_SEARCH];
            this._myMC.ConfigHelper.HomingSettings.TorqueLimit = (Double)dictionary[HOMING_TORQUE_THRESHOLD];
        }

        /// <summary>
        /// Drops, in place, categories whose value list is null or empty.
        /// </summary>
        private void RemoveEmptyCategories(ObservableCollection<ReviewParameterInfo> reviewParametersInfo)
        {
            for (int i = 0; i < reviewParametersInfo.Count; i++)
            {
                if ((reviewParametersInfo[i].ParametersInfoValues == null) || (reviewParametersInfo[i].ParametersInfoValues.Count == 0))
                {
                    // Decrementing i re-checks the slot the next item shifts into. With [A(empty),
                    // B(empty), C], removing A at 0 moves B to 0, the loop's increment brings i
                    // back to 0, B is removed too, and C then sits at 0 and is kept.
                    reviewParametersInfo.RemoveAt(i--);
                }
            }
        }

        /// <summary>
        /// Watches four Sync settings groups; each handler filters for the properties that change
        /// which modes are offered.
        /// </summary>
        private void SubscribeToMotionControllerProperties()
        {
            this._myMC.ConfigHelperSync.MotorSettings.PropertyChanged += new PropertyChangedEventHandler(MotorSettings_PropertyChanged);
            this._myMC.ConfigHelperSync.CommutationSettings.PropertyChanged += new PropertyChangedEventHandler(CommutationSettings_PropertyChanged);
            this._myMC.ConfigHelperSync.FeedbacksSettings.PropertyChanged += new PropertyChangedEventHandler(FeedbacksSettings_PropertyChanged);
            this._myMC.ConfigHelperSync.LoopsConfigSettings.PropertyChanged += new PropertyChangedEventHandler(LoopsConfigSettings_PropertyChanged);
        }

        /// <summary>
        /// Removes the same four handlers; called from OnWindowClosed.
        /// </summary>
        private void UnsubscribeToMotionControllerProperties()
        {
            this._myMC.ConfigHelperSync.MotorSettings.PropertyChanged -= new PropertyChangedEventHandler(MotorSettings_PropertyChanged);
            this._myMC.ConfigHelperSync.CommutationSettings.PropertyChanged -= new PropertyChangedEventHandler(CommutationSettings_PropertyChanged);
            this._myMC.ConfigHelperSync.FeedbacksSettings.PropertyChanged -= new PropertyChangedEventHandler(FeedbacksSettings_PropertyChanged);
            this._myMC.ConfigHelperSync.LoopsConfigSettings.PropertyChanged -= new PropertyChangedEventHandler(LoopsConfigSettings_PropertyChanged);
        }

        /// <summary>
        /// Each of these four handlers rebuilds the mode list, which also selects MotionMode again
        /// and reloads the active view model.
        /// </summary>
        private void CommutationSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CommutationSensor")
            {
                this.CreateMotionModeValueList();
            }
        }

        private void MotorSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "MotorType")
            {
                this.CreateMotionModeValueList();
            }
        }

        private void FeedbacksSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Either sensor can change whether Position, MultiPoint, Velocity, Homing and
            // Oscillation qualify.
            if ((e.PropertyName == "PositionSensor") || (e.PropertyName == "VelocitySensor"))
            {
                this.CreateMotionModeValueList();
            }
        }

        private void LoopsConfigSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "VelocityModeUsePositionLoopValue")
            {
                this.CreateMotionModeValueList();
            }
        }

        /// <summary>
        /// Builds the list of motion modes the drive can run and selects one. It classifies the
        /// motor and gathers the supported command sources and drive modes, taking every enum value
        /// when capabilities cannot be read. It then walks every drive mode, flags each motion mode
        /// that passes its motor and sensor checks, adds the flagged modes in a fixed order, and
        /// sets MotionMode from the drive's current operation mode.
        /// </summary>
        private void CreateMotionModeValueList()
        {
            bool commutatedMotor;
            bool openLoopOnlyMotor;
            // Stepper motors count as commutated and open-loop only; the DC brush and voice coil
            // types count as neither; every other type counts as commutated with closed-loop modes
            // allowed.
            switch (this._myMC.ConfigHelperSync.MotorSettings.MotorType)
            {
                case MotorTypes.Stepper_Motor:
                    commutatedMotor = true;
                    openLoopOnlyMotor = true;
                    break;
                case MotorTypes.DCBrush:
                case MotorTypes.CustomDCBrush:
                case MotorTypes.CustomDCBrushLinear:
                case MotorTypes.CustomVoiceCoil:
                    commutatedMotor = false;
                    openLoopOnlyMotor = false;
                    break;
                default:
                    commutatedMotor = true;
                    openLoopOnlyMotor = false;
                    break;
            }

            // A RelativeDigitalHall commutation sensor counts as having no commutation encoder,
            // which blocks open-loop vector for commutated motors.
            bool supportsCommutationEncoder = (this._myMC.ConfigHelperSync.CommutationSettings.CommutationSensor != PositionFeedbacks.RelativeDigitalHall);
            List<ECommandSourcesManaged> supportedCommandSources;
            // Capabilities come from the node with this ID on the first channel. An exception or a
            // null list means every command source is assumed supported; drive modes below get the
            // same treatment.
            try
            {
                supportedCommandSources = this._myMC.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(this._myMC.OnlineInfo.NodeID).DriveCapabilities.SupportedCommandSources;
            }
            catch
            {
                supportedCommandSources = null;
            }
            if (supportedCommandSources == null)
            {
                supportedCommandSources = new List<ECommandSourcesManaged>();
                foreach (ECommandSourcesManaged value in Enum.GetValues(typeof(ECommandSourcesManaged)))
                {
                    supportedCommandSources.Add(value);
                }
            }
            // The field is replaced, not cleared; the change is announced once all modes are
            // added.
            this._motionModeValues = new ObservableCollection<MotionModes>();
            List<EDriveModesManaged> supportedDriveModes;
            try
            {
                supportedDriveModes = this._myMC.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(this._myMC.OnlineInfo.NodeID).DriveCapabilities.SupportedDriveModes;
            }
            catch
            {
                supportedDriveModes = null;
            }
            if (supportedDriveModes == null)
            {
                supportedDriveModes = new List<EDriveModesManaged>();
                foreach (EDriveModesManaged value in Enum.GetValues(typeof(EDriveModesManaged)))
                {
                    supportedDriveModes.Add(value);
                }
            }
            // As with commutation, a RelativeDigitalHall position sensor counts as no usable
            // position sensor.
            bool supportsPositionSensor = (this._myMC.ConfigHelperSync.FeedbacksSettings.PositionSensor != PositionFeedbacks.RelativeDigitalHall);
            VelocityFeedbacks velocitySensor = this._myMC.ConfigHelperSync.FeedbacksSettings.VelocitySensor;
            // Compared with the exact string 'Yes'; any other value counts as not using the
            // position loop.
            bool velocityModeUsesPositionLoop = this._myMC.ConfigHelperSync.LoopsConfigSettings.VelocityModeUsePositionLoopValue == "Yes";
            bool positionMode = false;
            bool velocityMode = false;
            bool torqueMode = false;
            bool positionVelocityMode = false;
            bool interpolatedPositionMode = false;
            bool oscillationMode = false;
            bool openLoopMode = false;
            bool homingMode = false;

            // Iterates every enum value and keeps only those in supportedDriveModes. A continue
            // inside the switch skips to the next drive mode without setting a flag.
            foreach (EDriveModesManaged supportedDriveMode in Enum.GetValues(typeof(EDriveModesManaged)))
            {
                if (supportedDriveModes.Contains(supportedDriveMode))
                {
                    switch (supportedDriveMode)
                    {
                        case EDriveModesManaged.OpenLoopVector:
                            // Open-loop vector needs a commutation encoder only for commutated
                            // motors. Open-loop scalar below has no condition, so a stepper with a
                            // RelativeDigitalHall commutation sensor still gets OpenLoop if scalar
                            // is supported.
                            if (commutatedMotor && !supportsCommutationEncoder)
                            {
                                continue;
                            }
                            openLoopMode = true;
                            break;
                        case EDriveModesManaged.OpenLoopScalar:
                            openLoopMode = true;
                            break;
                        case EDriveModesManaged.ProfilePosition:
                            // Profile position enables both Position and MultiPoint, so MultiPoint
                            // is never offered without Position.
                            if (openLoopOnlyMotor || !supportsPositionSensor)
                            {
                                continue;
                            }
                            positionMode = true;
                            interpolatedPositionMode = true;
                            break;
                        case EDriveModesManaged.ProfileVelocity:
                            // Velocity is rejected for open-loop-only motors and a deactivated
                            // velocity sensor, and whenever it would depend on an unusable
                            // position sensor. Example: velocity sensor DerivativeOfFeedback,
                            // position loop not used and position sensor RelativeDigitalHall make
                            // velocityFromPositionSensor true with no usable position sensor, so
                            // Velocity is skipped.
                            if (openLoopOnlyMotor || (velocitySensor == VelocityFeedbacks.DeactivatedFeedback))
                            {
                                continue;
                            }
                            bool velocityFromPositionSensor = !velocityModeUsesPositionLoop && (velocitySensor == VelocityFeedbacks.DerivativeOfFeedback);
                            if ((velocityFromPositionSensor && !supportsPositionSensor) || (velocityModeUsesPositionLoop && !supportsPositionSensor))
                            {
                                continue;
                            }
                            velocityMode = true;
                            break;
                        // Profile torque becomes PosVel for the custom brushless, custom linear
                        // brushless, custom linear DC brush and custom voice coil types, and
                        // Torque for every other motor type.
                        case EDriveModesManaged.ProfileTorque:
                            if (openLoopOnlyMotor)
                            {
                                continue;
                            }
                            switch (this._myMC.ConfigHelper.MotorSettings.MotorType)
                            {
                                case MotorTypes.CustomBrushless:
                                case MotorTypes.CustomBrushlessLinear:
                                case MotorTypes.CustomDCBrushLinear:
                                case MotorTypes.CustomVoiceCoil:
                                    positionVelocityMode = true;
                                    break;
                                default:
                                    torqueMode = true;
                                    break;
                            }
                            break;
                        case EDriveModesManaged.Homing:
                            // Homing has the same requirements as profile position.
                            if (openLoopOnlyMotor || !supportsPositionSensor)
                            {
                                continue;
                            }
                            homingMode = true;
                            break;
                        case EDriveModesManaged.Voltage:
                            // Oscillation comes from the voltage drive mode and also needs the
                            // InternalGenerator command source and a usable position sensor.
                            if (!openLoopOnlyMotor && supportedCommandSources.Contains(ECommandSourcesManaged.InternalGenerator) && supportsPositionSensor)
                            {
                                oscillationMode = true;
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            // Modes are added in this fixed order, so index 0 is Homing whenever it qualifies.
            // Example: a DC brush motor with usable sensors and every capability supported yields
            // Homing, Position, Velocity, Torque, MultiPoint, Oscillation, OpenLoop.
            if (homingMode)
            {
                this._motionModeValues.Add(MotionModes.Homing);
            }

            if (positionMode)
            {
                this._motionModeValues.Add(MotionModes.Position);
            }
            if (velocityMode)
            {
                this._motionModeValues.Add(MotionModes.Velocity);
            }
            if (torqueMode)
            {
                this._motionModeValues.Add(MotionModes.Torque);
            }
            if (positionVelocityMode)
            {
                this._motionModeValues.Add(MotionModes.PosVel);
            }
            if (interpolatedPositionMode)
            {
                this._motionModeValues.Add(MotionModes.MultiPoint);
            }
            if (oscillationMode)
            {
                this._motionModeValues.Add(MotionModes.Oscillation);
            }
            if (openLoopMode)
            {
                this._motionModeValues.Add(MotionModes.OpenLoop);
            }

            this.OnPropertyChanged("MotionModeValues");

            // The drive's current operation mode picks the matching entry when it is offered and
            // falls back to index 0 otherwise; ProfileTorque tries Torque, then PosVel. Example: a
            // stepper with open-loop support gets only OpenLoop, so OpenLoop at index 0 is
            // selected whatever the operation mode. An empty list makes the index throw
            // ArgumentOutOfRangeException; during construction the catch there reports it.
            switch (this._myMC.ConfigHelperSync.MotionSettings.OperationMode)
            {
                case OperationMode.OpenLoopVector:
                case OperationMode.OpenLoopScalar:
                    if (this._motionModeValues.Contains(MotionModes.OpenLoop))
                    {
                        this.MotionMode = this._motionModeValues[this._motionModeValues.IndexOf(MotionModes.OpenLoop)];
                    }
                    else
                    {
                        this.MotionMode = this._motionModeValues[0];
                    }
                    break;
                case OperationMode.ProfileTorque:
                    if (this._motionModeValues.Contains(MotionModes.Torque))
                    {
                        this.MotionMode = this._motionModeValues[this._motionModeValues.IndexOf(MotionModes.Torque)];
                    }
                    else if (this._motionModeValues.Contains(MotionModes.PosVel))
                    {
                        this.MotionMode = this._motionModeValues[this._motionModeValues.IndexOf(MotionModes.PosVel)];
                    }
                    else
                    {
                        this.MotionMode = this._motionModeValues[0];
                    }
                    break;
                case OperationMode.ProfilePosition:
                    if (this._motionModeValues.Contains(MotionModes.Position))
                    {
                        this.MotionMode = this._motionModeValues[this._motionModeValues.IndexOf(MotionModes.Position)];
                    }
                    else
                    {
                        this.MotionMode = this._motionModeValues[0];
                    }
                    break;
                case OperationMode.ProfileVelocity:
                    if (this._motionModeValues.Contains(MotionModes.Velocity))
                    {
                        this.MotionMode = this._motionModeValues[this._motionModeValues.IndexOf(MotionModes.Velocity)];
                    }
                    else
                    {
                        this.MotionMode = this._motionModeValues[0];
                    }
                    break;
                case OperationMode.InterpolatedPosition:
                    if (this._motionModeValues.Contains(MotionModes.Oscillation))
                    {
                        this.MotionMode = this._motionModeValues[this._motionModeValues.IndexOf(MotionModes.Oscillation)];
                    }
                    else
                    {
                        this.MotionMode = this._motionModeValues[0];
                    }
                    break;
                case OperationMode.Homing:
                    if (this._motionModeValues.Contains(MotionModes.Homing))
                    {
                        this.MotionMode = this._motionModeValues[this._motionModeValues.IndexOf(MotionModes.Homing)];
                    }
                    else
                    {
                        this.MotionMode = this._motionModeValues[0];
                    }
                    break;
                default:
                    this.MotionMode = this._motionModeValues[0];
                    break;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread and reads the statusword every
        /// CAN_OPEN_STATUSWORD_REQUEST_TIME ms until cancelled. If the statusword object cannot be
        /// found, the run ends at once.
        /// </summary>
        private void WorkerCANopenStatuswordPollingDoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            MCObject statuswordObject = this._myMC.getObjectByIndex(STATUSWORD_REGISTER_INDEX, STATUSWORD_REGISTER_SUBINDEX_VALUE);
            
            if (statuswordObject != null)
            {
                while (true)
                {
                    // Cancellation is checked once per pass, so a stop takes effect only after the
                    // current read and sleep finish.
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        break;
                    }

                    // The returned object is not used here; this reads the same statusword object
                    // the constructor registered StatusWordDelegate for.
                    this._myMC.readMCObjectFromNetwork(statuswordObject);
                    Thread.Sleep(CAN_OPEN_STATUSWORD_REQUEST_TIME);
                }
            }
        }

        /// <summary>
        /// Runs after every polling run ends, cancelled or not. If a move started while the old run
        /// was finishing, it clears the flag first and then starts a new run.
        /// </summary>
        private void WorkerCANopenStatuswordPollingWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (this._mustStartCANOpenStatusWordPolling)
            {
                this._mustStartCANOpenStatusWordPolling = false;
                this._bWorkerCANopenStatuswordPolling.RunWorkerAsync();
            }
        }
    }
}
