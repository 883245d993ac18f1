/*
 * Runs the scope window for one drive. In polling mode a background worker reads register channels
 * on a timer, and in monitoring mode the drive's own monitoring capture runs and its samples are
 * read back. Either way the values become chart points for the chart views in the docking layout.
 * Chart views register callbacks through AddChartViewDelegate, and the view model pushes labels,
 * limits, zoom, cursor, state and the channel list to all of them through CallChartViewDelegate.
 * Each mode's channel list is kept as a separator-coded string and swapped when ScopeMode changes.
 * Those strings, the window bounds and the settings are written to isolated storage on close and
 * read back when Dock is set, so Window has to be assigned before Dock.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;
using System.Threading;
using MCManager;
using MCManager.Models;
using MCManager.Models.Enums;
using MCTools.Models;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using MCTools.Models.Scope;
using Microsoft.Practices.Prism.Regions;
using MCManager.ViewModels;
using MCTools.Models.Scope.Enums;
using MCTools.Views;
using Microsoft.Win32;
using Telerik.Windows.Data;
using Telerik.Windows.Controls;
using Microsoft.Practices.Prism.Commands;
using System.Windows.Threading;
using Enums = MCManager.Models.Enums;
using ResourceNames = MCManager.ResourceNames;


namespace MCTools.ViewModels
{
    /// <summary>
    /// Holds one scope session for the current drive. The constructor marks the controller's scope
    /// window as open and OnWindowClosed clears that flag again. Both background workers, the
    /// monitoring object handle and every chart callback belong to this instance, and they are only
    /// meaningful between the window opening and OnWindowClosed running.
    /// </summary>
    public class ScopeWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Changing this name makes saved docking layouts no longer found, so charts start from the
        /// designed layout.
        /// </summary>
        private const String sCScopeLayoutFile = "RadDockingScopeLayout_1.xml" ;
        /// <summary>
        /// The settings file is a line-ordered text file; changing what OnWindowClosed writes needs
        /// a new name here so old files are not misread.
        /// </summary>
        private const String SCOPE_SETTINGS_FILE_NAME = "SettingsScope_17.txt";
        /// <summary>
        /// Its MainRegion context carries data in both directions between this view model and the
        /// modal dialogs. Before a dialog opens, the channel list or mode settings are placed
        /// there. After the dialog closes, the same context is read back as the result and then
        /// reset.
        /// </summary>
        private readonly IRegionManager _regionManager;
        /// <summary>
        /// Manager singleton. The constructor uses it to find the online controller for the current
        /// drive name, and its static ShowError is used for every error message in this class.
        /// </summary>
        private MCManagerClass _mcManager;
        /// <summary>
        /// Online controller of the current drive. Every object lookup, network read, unit
        /// conversion and operation-mode check in this class goes through it. It must be non-null
        /// from construction on.
        /// </summary>
        private MotionController _myMC;
        /// <summary>
        /// Kept in a field so that the delegate handed to addNameDelegate is a single instance held
        /// for the window's lifetime.
        /// </summary>
        private NameChangedDelegate _nameChangedDelegate;
        /// <summary>
        /// Separates the fields inside one channel record. A units text or chart name that itself
        /// contains ';' would move every later field by one on restore and break that record.
        /// </summary>
        private const char CHANNEL_DATA_SEPARATOR = ';';
        /// <summary>
        /// Ends each channel record. Every string the save methods build ends with this character,
        /// so splitting on it always gives one empty last piece.
        /// </summary>
        private const char CHANNELS_SEPARATOR = '|';
        /// <summary>
        /// Prefix of chart names and pane headers. OnNewChart appends the chart number to it, for
        /// example Chart1. The layout search only fills panes whose header starts with it.
        /// </summary>
        private const String GENERIC_CHART_IDENTIFICATION = "Chart";

        /// <summary>
        /// Field positions inside one polling record. They must match the order in which
        /// SavePollingChannelsData appends the fields, or restored channels get their colour, type
        /// or object from the wrong field.
        /// </summary>
        private const int POLLING_CHANNEL_FORMATTED_DATA_UNITS_INDEX = 0;
        private const int POLLING_CHANNEL_FORMATTED_DATA_COLOR_INDEX = 1;
        private const int POLLING_CHANNEL_FORMATTED_DATA_IS_HIDDEN_INDEX = 2;
        private const int POLLING_CHANNEL_FORMATTED_DATA_SELECTED_CHART_INDEX = 3;
        private const int POLLING_CHANNEL_FORMATTED_DATA_TYPE_INDEX = 4;
        private const int POLLING_CHANNEL_FORMATTED_DATA_OBJECT_INDEX_INDEX = 5;
        private const int POLLING_CHANNEL_FORMATTED_DATA_OBJECT_SUBINDEX_INDEX = 6;
        /// <summary>
        /// Minimum number of fields a polling record needs before it is turned back into a channel.
        /// Records with fewer fields are skipped without an error.
        /// </summary>
        private const int POLLING_CHANNEL_FORMATTED_DATA_LENGHT = 7;

        /// <summary>
        /// Monitoring field positions. The first seven are laid out like the polling fields, and
        /// the enabled flag and the two sample counts follow them, in the order
        /// SaveMonitoringChannelsData writes them.
        /// </summary>
        private const int MONITORING_CHANNEL_FORMATTED_DATA_UNITS_INDEX = 0;
        private const int MONITORING_CHANNEL_FORMATTED_DATA_COLOR_INDEX = 1;
        private const int MONITORING_CHANNEL_FORMATTED_DATA_IS_HIDDEN_INDEX = 2;
        private const int MONITORING_CHANNEL_FORMATTED_DATA_SELECTED_CHART_INDEX = 3;
        private const int MONITORING_CHANNEL_FORMATTED_DATA_TYPE_INDEX = 4;
        private const int MONITORING_CHANNEL_FORMATTED_DATA_OBJECT_INDEX_INDEX = 5;
        private const int MONITORING_CHANNEL_FORMATTED_DATA_OBJECT_SUBINDEX_INDEX = 6;
        private const int MONITORING_CHANNEL_FORMATTED_DATA_ENABLED_INDEX = 7;
        private const int MONITORING_CHANNEL_FORMATTED_DATA_NUMBER_OF_SAMPLES_INDEX = 8;
        private const int MONITORING_CHANNEL_FORMATTED_DATA_MAX_NUMBER_OF_SAMPLES_INDEX = 9;
        /// <summary>
        /// Minimum number of fields a monitoring record needs. All ten positions are read, so a
        /// shorter record is skipped.
        /// </summary>
        private const int MONITORING_CHANNEL_FORMATTED_DATA_LENGHT = 10;

        /// <summary>
        /// Time unit text for each mode. It is handed to every restored channel and returned by
        /// TimeUnits: seconds for polling, milliseconds for monitoring.
        /// </summary>
        private const String POLLING_CHANNEL_TIME_UNIT_TEXT = "s";
        private const String MONITORING_CHANNEL_TIME_UNIT_TEXT = "ms";

        /// <summary>
        /// Default polling channels used until a settings file is read; the format is the one
        /// SavePollingChannelsData writes.
        /// </summary>
        private String _sPollingChannelsFormattedData = "c;#FFADFF2F;False;Chart1;2;0x6064;0x00|" +
                                                    "c;#FFFF0000;False;Chart1;2;0x6062;0x00|";

        /// <summary>
        /// Default monitoring channels; each record has the extra enabled, sample-count and
        /// max-sample fields.
        /// </summary>
        private String _sMonitoringChannelsFormattedData =  "c;#FFADFF2F;False;Chart1;2;0x6064;0x00;True;1400;1400|" +
                                                            "c;#FFFF0000;False;Chart1;2;0x6062;0x00;True;1400;1400|";


        /// <summary>
        /// Title text, rebuilt by onDriveNameChanged each time the name delegate fires.
        /// </summary>
        private String _sWindowHeader;
        /// <summary>
        /// The scope window. OnLoad sizes and places it from the settings file, the size and move
        /// handlers keep its last normal bounds, and dialogs and error messages use it as their
        /// owner.
        /// </summary>
        private RadWindow _window;
        /// <summary>
        /// Docking control. Its layout is loaded in OnLoad and saved in OnWindowClosed, and its
        /// document host and split containers are searched for chart panes.
        /// </summary>
        private RadDocking _radDocking;
        /// <summary>
        /// Document host of the docking control, cast to a split container in OnLoad. OnNewChart
        /// adds each new chart's pane group here, so it must be set before a chart is created.
        /// </summary>
        private RadSplitContainer _chartsContainer;

        /// <summary>
        /// Runs the endless polling loop. Only cancellation through OnStopTimer, or an error
        /// outside a round, ends it.
        /// </summary>
        private BackgroundWorker _bWorkerScopePolling;

        /// <summary>
        /// Runs the monitoring wait-and-read loop, repeating while auto-rearm is on. Cancellation
        /// goes through OnStopTimer, which also stops the device capture.
        /// </summary>
        private BackgroundWorker _bWorkerScopeMonitoring;

        /// <summary>
        /// Last window size and place seen while not minimized, written to the settings file on
        /// close. Left and top are nullable and stay null until OnLoad reads them or the window
        /// moves.
        /// </summary>
        private double _windowWidth;
        private Double _windowHeight;
        private Double? _windowLeft;
        private Double? _windowTop;
        
        /// <summary>
        /// Chart panes found in the loaded layout or created by OnNewChart. OnNewChart looks a
        /// chart up here by its header to show or hide it instead of creating it twice.
        /// </summary>
        private ObservableCollection<RadPane> _chartPanes;
        /// <summary>
        /// Current acquisition mode. Its setter swaps the channel lists, and start, stop, the
        /// channel save on close and the configuration dialog all branch on it.
        /// </summary>
        private ScopeModes _scopeMode;
        /// <summary>
        /// Start and Stop button flags. They are separate fields, but the start, stop and
        /// monitoring-completed code always sets them as opposites, so exactly one button is
        /// visible in normal use.
        /// </summary>
        private bool _bStartEnabled;
        private bool _bStopEnabled;
        private bool _bExportEnabled;
        /// <summary>
        /// Polling sample period, time scale and cursor-dot setting. The configuration dialog can
        /// replace the whole object with the one it returns.
        /// </summary>
        private PollingModeSettings _pollingModeSettings;
        /// <summary>
        /// Monitoring time, trigger and auto-rearm settings, built around _monitoring. The
        /// configuration dialog can replace this object as well.
        /// </summary>
        private MonitoringModeSettings _monitoringModeSettings;

        /// <summary>
        /// Monitoring object of the drive's node. It maps registers to entries, starts and stops
        /// the device capture, reports its state and hands back time values and samples.
        /// </summary>
        private MCLIB_NET.Monitoring _monitoring;

        /// <summary>
        /// Cursor pushed to chart views through SetCursor. It is Wait while monitoring data is
        /// being collected or filled and Arrow otherwise.
        /// </summary>
        private Cursor _scopeCursor;
        /// <summary>
        /// Zoom bar selection as fractions of the X range: 0 to 1 shows the whole range. The
        /// polling loop moves the start forward to scroll.
        /// </summary>
        private double _dPanZoomStart;
        private double _dPanZoomStop;
        /// <summary>
        /// Polling chart time in seconds, the running sum of the gaps between register reads.
        /// InitChart sets it back to 0.
        /// </summary>
        private double _dChartTime;
        /// <summary>
        /// X axis limits. Chart views receive them through SetXLimits in the order maximum, then
        /// minimum.
        /// </summary>
        private decimal _decMaxX;
        private decimal _decMinX;
        /// <summary>
        /// X axis label. It also heads every time column in the CSV export, so an export reflects
        /// the mode that was last started.
        /// </summary>
        private String _sXAxislabel;
        /// <summary>
        /// Sample limit sent to chart views. UpdateMaxNumberOfSamples computes it before each
        /// monitoring run.
        /// </summary>
        private int _maxNumberOfSamples;

        /// <summary>
        /// Show or hide flags for charts 1 to 4. Only Chart1 starts visible when no settings file
        /// is read. OnLoad reads these flags and InitCharts applies them.
        /// </summary>
        private bool _bChart1Enabled = true;
        private bool _bChart2Enabled;
        private bool _bChart3Enabled;
        private bool _bChart4Enabled;

        /// <summary>
        /// Acquisition state. It is changed through the ScopeState property so that chart views are
        /// told of every change.
        /// </summary>
        private ScopeState _scopeState;

        /// <summary>
        /// Channel list. Its order decides the monitoring entry numbers, the CSV column order and
        /// which channel the polling scroll follows.
        /// </summary>
        private ObservableCollection<IScopeChannel> _channels;

        /// <summary>
        /// Multicast callbacks that chart views register, one field per ChartDelegates kind. Each
        /// stays null until a view registers, and the call methods skip a null field.
        /// </summary>
        private SetXAxisLabelDelegate _setXAxisLabeldelegates;
        private SetCursorDelegate _setCursorDelegates;
        private SetZoomBarSelectionStartDelegate _setZoomBarSelectionStartDelegates;
        private SetZoomBarSelectionEndDelegate _setZoomBarSelectionEndDelegates;
        private SetXLimitsDelegate _setXLimitsDelegates;
        private UpdateChannelsDelegate _updateChannelsDelegates;
        private CloseScopeDelegate _closeScopeDelegates;
        private ScopeStateChangedDelegate _scopeStateChangedDelegates;
        private EditAxisDelegate _editAxisDelegates;
        private SetMaxNumberOfSamplesDelegate _setMaxNumberOfSamplesDelegates;
        private UpdateMonitoringProgressDelegate _updateMonitoringProgressDelegates;

        /// <summary>
        /// Rated current read at the start of each polling run. ConvertValueToDecimal uses it to
        /// scale Current-type channels.
        /// </summary>
        private UInt32 _u32RatedCurrentValue;

        /// <summary>
        /// Window size used when no settings file can be read.
        /// </summary>
        private const double dCScopeWidth = 1080;
        private const double dCScopeHeight = 768;

        /// <summary>
        /// Connects to the current drive's online controller and its node's monitoring object. It
        /// then sets idle defaults, creates every command and the two background workers, and hands
        /// the close command to the controller. Nothing is read from disk here; that happens later,
        /// when Dock is set.
        /// </summary>
        public ScopeWindowViewModel()
        {
            // The region manager comes from the service locator, so the container must be
            // configured before this view model is built.
            _regionManager = CommonServiceLocator.ServiceLocator.Current.GetInstance<IRegionManager>();
            _mcManager = MCManagerClass.Instance;
            // The controller is looked up by the current drive's name. The header line below falls
            // back to that name when no online controller is found.
            _myMC = _mcManager.getOnlineMCByName(_mcManager.CurrentDriveInfo.Name);
            onDriveNameChanged("", _myMC != null ? _myMC.DisplayName : _mcManager.CurrentDriveInfo.Name);
            // The constructor needs an online controller for the current drive; _myMC is used
            // right after the null check that only picks the header text.
            _myMC.ScopeWindowOpen = true;
            // onDriveNameChanged is handed to the controller so that a later name change can
            // rebuild the window header.
            _nameChangedDelegate = onDriveNameChanged;
            _myMC.addNameDelegate(_nameChangedDelegate);

            // Subscribes to the drive's motion settings. An OperationMode change relabels Motion
            // channels through MotionSettings_PropertyChanged.
            _myMC.ConfigHelperSync.MotionSettings.PropertyChanged += MotionSettings_PropertyChanged;

            // Monitoring is taken from the first channel of the device, at this drive's node ID.
            _monitoring = _myMC.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(_myMC.OnlineInfo.NodeID).Monitoring;

            // The library raises this event off the UI thread, so the work is posted to the
            // dispatcher. It acts only while acquisition runs (Start disabled): it moves the state
            // to FillingEntries unless already filling or collecting, shows the wait cursor once,
            // and refreshes the progress.
            _monitoring.AttachNewSamplesCollectedEventHandler(() =>
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    if (StartEnabled == false) // If we aren't collecting we ignore the event
                    {
                        if (_scopeState != ScopeState.FillingEntries && _scopeState != ScopeState.CollectingData)
                        {
                            ScopeState = ScopeState.FillingEntries;
                        }
                        if (_scopeCursor != Cursors.Wait)
                        {
                            _scopeCursor = Cursors.Wait;
                            CallChartViewDelegate(ChartDelegates.SetCursor);
                        }

                        // Progress is refreshed on every samples-collected event while a run is
                        // active, including the first event, which also switches the state and the
                        // cursor.
                        CallChartViewDelegate(ChartDelegates.UpdateMonitoringProgress);
                    }
                }));
            });

            // The scope always starts in polling mode. OnLoad may switch it to the mode stored in
            // the settings file.
            _scopeMode = ScopeModes.Polling;

            _bStartEnabled = true;
            _bStopEnabled = false;
            _bExportEnabled = false;
        
            // Initial state is idle with the arrow cursor, so chart views show an idle scope until
            // a run starts.
            _scopeState = Models.Scope.Enums.ScopeState.IDLE;
            _scopeCursor = Cursors.Arrow;

            // Full zoom range and an X range of 0 to 10, the same values InitChart sets.
            _dPanZoomStart = 0;
            _dPanZoomStop = 1;

            _decMinX = 0;
            _decMaxX = 10;

            // Polling label. StartMonitoring replaces it with the millisecond label, and
            // StartPolling sets it back.
            _sXAxislabel = "Time (s)";


            

            // No sample limit until a monitoring run computes one.
            _maxNumberOfSamples = 0;

            // The channel list panel is shown by default. The settings file can hide it.
            IsChannelsListDisplayed = true;

            _channels = new ObservableCollection<IScopeChannel>();

            // The select-all box starts unchecked, and the add-channel button starts enabled to
            // match the enabled Start button.
            _bAllChannelsSelected = false;
            _bAddChannelsButtonEnabled = true;

            // InitChart runs before any chart view has registered callbacks, so only the field
            // values are set here; the views pick them up when they ask.
            InitChart();

            // Polling settings are built from the controller. Monitoring settings wrap the
            // monitoring object obtained above.
            _pollingModeSettings = new PollingModeSettings(_myMC);
            _monitoringModeSettings = new MonitoringModeSettings(_monitoring);
            // The maximum monitoring sampling rate is the current loop frequency, cast to ushort.
            _monitoringModeSettings.MaxSamplingRate = (ushort)_myMC.ConfigHelperSync.CurrentLoopSettings.CurrentLoopFrecuency;

            // Every command takes an Object argument. Each handler casts it to the type it
            // expects, and a wrong type ends in that handler's catch.
            NewChartCommand = new DelegateCommand<Object>(OnNewChart);
            ConfigureChartCommand = new DelegateCommand<Object>(OnConfigureChart);
            AddChartViewDelegateCommand = new DelegateCommand<Object>(AddChartViewDelegate);
            CallChartViewDelegateCommand = new DelegateCommand<Object>(CallChartViewDelegate);
            CallChartViewDelegateCommandFromChart = new DelegateCommand<Object>(CallChartViewDelegateFromChart);
            AddChannelCommand = new DelegateCommand<Object>(OnAddChannel);
            AddMonitorChannelCommand = new DelegateCommand<Object>(OnAddMonitorChannel);
            DeleteChannelCommand = new DelegateCommand<Object>(OnDeleteChannel);
            DeleteAllChannelsCommand = new DelegateCommand<Object>(OnDeleteAllChannels);
            ClearAllChannelsCommand = new DelegateCommand<Object>(OnClearAllChannels);
            StartTimerCommand = new DelegateCommand<Object>(OnStartTimer); 
            StopTimerCommand = new DelegateCommand<Object>(OnStopTimer);
            CloseCommand = new DelegateCommand<Object>(OnClose);
            ExportChannelsCommand = new DelegateCommand<Object>(OnExportChannels);
            ConfigureScopeModeCommand = new DelegateCommand<Object>(OnConfigureScopeMode);

            // The controller keeps this command so the scope can be closed from outside the
            // window.
            _myMC.ScopeCloseCommand = this.CloseCommand;

            // The polling worker supports cancellation. Its completion handler enables export and
            // returns the state to idle.
            _bWorkerScopePolling = new BackgroundWorker();
            _bWorkerScopePolling.DoWork += WorkerPollingDoWork;
            _bWorkerScopePolling.WorkerSupportsCancellation = true;
            _bWorkerScopePolling.RunWorkerCompleted += WorkerPollingWorkCompleted;

            // The monitoring worker is cancellable. Its completion handler resets the Start and
            // Stop buttons, since a single capture without auto-rearm ends by itself.
            _bWorkerScopeMonitoring = new BackgroundWorker();
            _bWorkerScopeMonitoring.DoWork += WorkerDoWorkMonitoring;
            _bWorkerScopeMonitoring.WorkerSupportsCancellation = true;
            _bWorkerScopeMonitoring.WorkerReportsProgress = true;
            _bWorkerScopeMonitoring.RunWorkerCompleted += WorkerWorkCompletedMonitoring;
        }

        /// <summary>
        /// Scope window, assigned by the view before Dock.
        /// </summary>
        public RadWindow Window
        {
            get { return _window; }
            set 
            { 
                _window = value; 
                OnPropertyChanged("Window");

                // Handlers are added on every assignment, so setting Window twice would record
                // each size and move twice.
                Window.SizeChanged += Window_SizeChanged;
                Window.LocationChanged += Window_LocationChanged;
            }
        }

        public RadDocking Dock
        {
            get { return _radDocking; }
            set { _radDocking = value;
                OnPropertyChanged("Dock");
                // Setting Dock loads the saved settings and layout; Window must already be set,
                // since OnLoad sizes it.
                OnLoad(); }
        }

        /// <summary>
        /// Set only by OnLoad from the docking control's document host. Raising the change lets a
        /// binding pick up the container.
        /// </summary>
        public RadSplitContainer ChartsSplitContainer
        {
            get { return _chartsContainer; }
            set
            {
                _chartsContainer = value; OnPropertyChanged("ChartsSplitContainer");
            }
        }

        /// <summary>
        /// Bound to the window title and set only through onDriveNameChanged.
        /// </summary>
        public String WindowHeader
        {
            get { return _sWindowHeader; }
            set { _sWindowHeader = value; OnPropertyChanged("WindowHeader"); }
        }

        /// <summary>
        /// Relative image paths for the add and save buttons, returned as fixed strings.
        /// </summary>
        public String AddImage
        {
            get
            {
                return "../Resources/add.png";
            }
        }

        public String SaveImage
        {
            get
            {
                return "../Resources/file_save.png";
            }
        }
        /// <summary>
        /// Image paths resolved through the shared image converter. The file name is passed as the
        /// converter parameter and the result is cast to String.
        /// </summary>
        public String ChartImage
        {
            get 
            {
                return (String)ResourceNames.ImageConverter.Convert(null, null, "chart_24.png", null);
            }
        }

        public String ScopeSettingsImage
        {
            get
            {
                return (String)ResourceNames.ImageConverter.Convert(null, null, "scope_settings_32.png", null);
            }
        }

        public String ChartChannelsImage
        {
            get
            {
                return (String)ResourceNames.ImageConverter.Convert(null, null, "chart_channels_24.png", null);
            }
        }

        /// <summary>
        /// The setter raises no property change. Chart views learn of every assignment through the
        /// ScopeStateChanged callback, even when the value did not change.
        /// </summary>
        public ScopeState ScopeState
        {
            get { return _scopeState; }
            set { _scopeState = value;
                CallChartViewDelegate(ChartDelegates.ScopeStateChanged);
            }
        }

        /// <summary>
        /// Changing mode stops any running acquisition first, then clears points, saves the old
        /// mode's channels and restores the new mode's.
        /// </summary>
        public ScopeModes ScopeMode
        {
            get { return _scopeMode; }
            set
            {
                // The running acquisition is stopped only when the mode really changes. Setting
                // the same mode skips the stop but still clears the points and restores the list
                // below.
                if (_scopeMode != value)
                    this.StopTimerCommand.Execute(null);

                _scopeMode = value;
                OnPropertyChanged(() => ScopeMode);

                // Points are cleared on every assignment, including one that sets the same mode.
                this.ClearAllChannelsCommand.Execute(null);
                // The add-channel button is enabled again whatever the run state was, so a mode
                // change always leaves channels addable.
                this.AddPollingChannelsButtonEnabled = true;

                // The current list is saved under the mode being left, and then the other mode's
                // list is restored. Example: a switch from polling to monitoring saves the shown
                // channels into the polling string and then builds monitoring channels from the
                // monitoring string.
                if (_scopeMode == ScopeModes.Polling)
                {
                    SaveMonitoringChannelsData();
                    // Deletion is switched on for the channels of the list being left, before
                    // RestorePollingChannelsData replaces that list.
                    EnableChannelsDeletion();

                    RestorePollingChannelsData();
                }
                else if (_scopeMode == ScopeModes.Monitoring)
                {
                    SavePollingChannelsData();

                    // Stays false if any register read or version check throws, which leads to the
                    // error message and the fallback to polling.
                    bool isChannelCompatible = false;
                    try
                    {
                        // Monitoring needs a compatible firmware; the firmware version and product
                        // code are checked against the versions the library accepts for this mode.
                        UInt32 firmwareVersion = DataConverter.getNumericValueU32(_myMC.getObjectByIndex("0x1018", "0x02").Value);
                        UInt32 productCode = DataConverter.getNumericValueU32(_myMC.getObjectByIndex("0x1018", "0x03").Value);

                        // A product code of 0 or 1 is replaced by the 16-bit value of register
                        // 0x2FF2.
                        if (productCode == 0x0 || productCode == 0x1)
                            productCode = DataConverter.getNumericValueU16(_myMC.getObjectByIndex("0x2FF2", "0x00").Value);

                        // Three version and product checks are tried in turn. Any one of them
                        // passing is enough for monitoring.
                        isChannelCompatible = MCLIB_NET.MCLIB_NET.Instance.IsValidVersion(firmwareVersion,
                                                                                             25,
                                                                                             productCode,
                                                                                             277,
                                                                                             false, 0,
                                                                                             false, 0,
                                                                                             false, 0)
                                              || MCLIB_NET.MCLIB_NET.Instance.IsValidVersion(firmwareVersion,
                                                                                             14402,
                                                                                             productCode,
                                                                                             263,
                                                                                             false, 0,
                                                                                             false, 0,
                                                                                             false, 0);
                        isChannelCompatible = isChannelCompatible || MCLIB_NET.MCLIB_NET.Instance.IsValidVersion(firmwareVersion,
                                                                                            14403,
                                                                                            productCode,
                                                                                            1,
                                                                                            false, 0,
                                                                                            false, 0,
                                                                                            false, 0);
                    }
                    catch { }

                    if (isChannelCompatible)
                    {
                       // The monitoring object is initialised before the monitoring channels are
                       // restored.
                       _monitoring.Init();
                        RestoreMonitoringChannelsData();
                    }
                    else
                    {
                        MCManagerClass.ShowError("The actual FW version is not compatible with Monitoring mode.", Window);
                        // Falling back re-enters this setter with Polling, which saves the current
                        // channel list as monitoring channels and restores polling ones.
                        this.ScopeMode = ScopeModes.Polling;
                    }
                }

                // The state notification is sent again because the channel list and mode have
                // changed.
                CallChartViewDelegate(ChartDelegates.ScopeStateChanged);

                // IsPollingMode is raised last, so bindings that depend on the mode see the final
                // value, including after a fallback to polling.
                OnPropertyChanged(() => this.IsPollingMode);
            }
        }

        /// <summary>
        /// Time unit text for the current mode. A mode that is neither polling nor monitoring falls
        /// back to seconds.
        /// </summary>
        public String TimeUnits
        {
            get
            {
                switch (ScopeMode)
                {
                    case ScopeModes.Polling:
                        return POLLING_CHANNEL_TIME_UNIT_TEXT;
                    case ScopeModes.Monitoring:
                        return MONITORING_CHANNEL_TIME_UNIT_TEXT;
                    default:
                        return POLLING_CHANNEL_TIME_UNIT_TEXT;
                }
            }
        }

        /// <summary>
        /// Start enabled also means the add-channel button is enabled, so channels can only be
        /// added while idle.
        /// </summary>
        public bool StartEnabled
        {
            get { return _bStartEnabled; }
            set { _bStartEnabled = value; OnPropertyChanged("StartEnabled");
                OnPropertyChanged("StartButtonVisible");

                AddPollingChannelsButtonEnabled = value;
            }
        }

        /// <summary>
        /// While a run is active the Start button is collapsed, not just disabled, and the Stop
        /// button takes its place.
        /// </summary>
        public Visibility StartButtonVisible
        {
            get
            {
                if (_bStartEnabled)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Raising StopButtonVisible as well keeps the stop button's visibility in step with its
        /// enabled flag.
        /// </summary>
        public bool StopEnabled
        {
            get { return _bStopEnabled; }
            set { _bStopEnabled = value; OnPropertyChanged("StopEnabled");
                OnPropertyChanged("StopButtonVisible");
            }
        }

        /// <summary>
        /// Sets the same flag as StopEnabled but raises only StopEnabled, so StopButtonVisible is
        /// not refreshed.
        /// </summary>
        public bool StopEnabled2
        {
            get { return _bStopEnabled; }
            set
            {
                _bStopEnabled = value; 
                OnPropertyChanged("StopEnabled");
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
                return Visibility.Collapsed;
            }
        }

        

        /// <summary>
        /// Turned off when a run starts and turned on when a run ends or a channel is deleted while
        /// channels remain.
        /// </summary>
        public bool ExportEnabled
        {
            get { return _bExportEnabled; }
            set { _bExportEnabled = value; OnPropertyChanged("ExportEnabled"); }
        }

        /// <summary>
        /// The setter only raises the property change. It does not call the UpdateChannels
        /// callbacks, which StartPolling, StartMonitoring, OnNewChart and OnLoad call explicitly.
        /// </summary>
        public ObservableCollection<IScopeChannel> Channels
        {
            get { return _channels; }
            set { _channels = value; OnPropertyChanged("Channels"); }
        }

        private bool _bAddChannelsButtonEnabled;

        /// <summary>
        /// Enabled together with Start, and forced on by each mode change.
        /// </summary>
        public bool AddPollingChannelsButtonEnabled
        {
            get { return _bAddChannelsButtonEnabled; }
            set { _bAddChannelsButtonEnabled = value; OnPropertyChanged("AddPollingChannelsButtonEnabled"); }
        }

        /// <summary>
        /// True only in polling mode. The ScopeMode setter raises its change at the end.
        /// </summary>
        public bool IsPollingMode
        {
            get 
            {
                return _scopeMode == ScopeModes.Polling;
            }
        }

        /// <summary>
        /// Tri-state select-all flag. Null stands for a mix of hidden and shown channels.
        /// </summary>
        private Boolean? _bAllChannelsSelected;
        /// <summary>
        /// True hides every channel, false shows every channel, null leaves them as they are.
        /// </summary>
        public Boolean? AllChannelsSelected
        {
            get { return _bAllChannelsSelected; }
            set { _bAllChannelsSelected = value; OnPropertyChanged("AllChannelsSelected");
                // The value is applied after the notification. A null computed by
                // UpdateAllSelected therefore changes no channel's hidden flag.
                UpdateSelectedValues(value);
            }
        }

        /// <summary>
        /// Plain auto-property with no change notification. It is saved to and restored from the
        /// settings file.
        /// </summary>
        public bool IsChannelsListDisplayed { get; set; }

        /// <summary>
        /// Polling sample period in milliseconds. The polling loop compares elapsed milliseconds
        /// against it. Example: 100 means one register round every 100 ms at most.
        /// </summary>
        public UInt32 SampleRate
        {
            get
            {
                return this._pollingModeSettings.SampleRate;
            }

            set
            {
                this._pollingModeSettings.SampleRate = value;
                OnPropertyChanged(() => this.SampleRate);
            }
        }

        /// <summary>
        /// Width of the visible polling window in seconds. Once the newest point of the first
        /// channel passes it, the polling loop starts scrolling the zoom bar.
        /// </summary>
        public UInt32 TimeScale
        {
            get
            {
                return this._pollingModeSettings.TimeScale;
            }

            set
            {
                this._pollingModeSettings.TimeScale = value;
                OnPropertyChanged(() => this.TimeScale);
            }
        }

        /// <summary>
        /// Passed straight through to the polling settings and saved with the settings file.
        /// </summary>
        public bool DisplayCursorDot
        {
            get
            {
                return this._pollingModeSettings.DisplayCursorDot;
            }

            set
            {
                this._pollingModeSettings.DisplayCursorDot = value;
                OnPropertyChanged(() => this.DisplayCursorDot);
            }
        }

        

        /// <summary>
        /// Monitoring capture time in milliseconds. OnLoad clamps stored values, and
        /// UpdateMaxNumberOfSamples and the X limit both use it as an upper bound.
        /// </summary>
        public Double MonitoringTime
        {
            get
            {
                return this._monitoringModeSettings.MonitoringTime;
            }

            set
            {
                this._monitoringModeSettings.MonitoringTime = value;
                OnPropertyChanged("MonitoringTime");
            }
        }

        /// <summary>
        /// Read-only lower and upper limits for the monitoring time, taken from the monitoring
        /// settings.
        /// </summary>
        public UInt32 MinMonitoringTime
        {
            get
            {
                return this._monitoringModeSettings.MinMonitoringTime;
            }
        }


        public UInt32 MaxMonitoringTime
        {
            get
            {
                return this._monitoringModeSettings.MaxMonitoringTime;
            }
        }

        /// <summary>
        /// Trigger, delay and auto-rearm values all pass straight through to the current monitoring
        /// settings object, so a dialog result replaces them at once.
        /// </summary>
        public MonitoringTriggers TriggerValue
        {
            get
            {
                return this._monitoringModeSettings.TriggerValue;
            }

            set
            {
                this._monitoringModeSettings.TriggerValue = value;
                OnPropertyChanged("TriggerValue");
            }
        }

        public Double TriggerDelay
        {
            get
            {
                return this._monitoringModeSettings.TriggerDelay;
            }

            set
            {
                this._monitoringModeSettings.TriggerDelay = value;
                OnPropertyChanged("TriggerDelay");
            }
        }

        /// <summary>
        /// When true, the monitoring worker keeps looping: after each completed capture it waits
        /// AutoRearmDelay milliseconds and starts the device again.
        /// </summary>
        public bool AutoRearmEnabled
        {
            get
            {
                return this._monitoringModeSettings.AutoRearmEnabled;
            }

            set
            {
                this._monitoringModeSettings.AutoRearmEnabled = value;
                OnPropertyChanged("AutoRearmEnabled");
            }
        }

        /// <summary>
        /// Rearm pause in milliseconds. It is saved as an int and parsed back as UInt16, so stored
        /// values must fit 0 to 65535.
        /// </summary>
        public UInt16 AutoRearmDelay
        {
            get
            {
                return this._monitoringModeSettings.AutoRearmDelay;
            }

            set
            {
                this._monitoringModeSettings.AutoRearmDelay = value;
                OnPropertyChanged("AutoRearmDelay");
            }
        }

        /// <summary>
        /// Unit texts of the drive's converter. ConvertChannelsUnits compares a channel's Units
        /// against these to decide whether its points need rescaling.
        /// </summary>
        public String PositionUnits
        {
            get { return _myMC.UnitsConverter.PositionUnit; }
        }

        public String VelocityUnits
        {
            get { return _myMC.UnitsConverter.VelocityUnit; }
        }

        public String AccelerationUnits
        {
            get { return _myMC.UnitsConverter.AccelerationUnit; }
        }

        /// <summary>
        /// Torque units come from a static helper that is given the controller, not from the
        /// converter property used for the other three.
        /// </summary>
        public String TorqueUnits
        {
            get { return UnitsConverter.GetTorqueUnits(_myMC); }
        }

        /// <summary>
        /// Restores the window bounds, mode, channel strings, settings and chart flags from the
        /// settings file, then the docking layout. It then rebuilds a ChartView for every chart
        /// pane and pushes channels and state to the views. A parse failure switches to the default
        /// size, but the channel restore and layout steps still run.
        /// </summary>
        public void OnLoad()
        {
            StreamReader streamReader = null;

            try
            {
                // A missing settings file makes the stream constructor throw with FileMode.Open,
                // which sends control to the catch below with its default size.
                IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForAssembly();

                streamReader = new StreamReader(new IsolatedStorageFileStream(SCOPE_SETTINGS_FILE_NAME, FileMode.Open, store));

                if (streamReader != null)
                {
                    // Values are read in the exact order OnWindowClosed writes them. A missing
                    // line gives ReadLine null, Parse throws, and the catch falls back to the
                    // default size; fields assigned before the failing line keep their loaded
                    // values.
                    _windowWidth = Double.Parse(streamReader.ReadLine());
                    // Each value is applied to the window as soon as it is read, so a later
                    // failure still leaves the earlier bounds in place until the catch overrides
                    // the size.
                    Window.Width = _windowWidth;
                    _windowHeight = Double.Parse(streamReader.ReadLine());
                    Window.Height = _windowHeight;
                    _windowLeft = Double.Parse(streamReader.ReadLine());
                    Window.Left = _windowLeft.Value;
                    _windowTop = Double.Parse(streamReader.ReadLine());
                    Window.Top = _windowTop.Value;
                    // Assigning ScopeMode runs its setter, which stops acquisition, clears points,
                    // saves the current channel string and restores the other mode's channels, all
                    // before the saved channel strings below are read.
                    ScopeMode = (ScopeModes)Int32.Parse(streamReader.ReadLine());

                    // Each channel string sits whole on one line. The save methods write no line
                    // breaks into it.
                    _sPollingChannelsFormattedData = streamReader.ReadLine();
                    _sMonitoringChannelsFormattedData = streamReader.ReadLine();

                    // SampleRate is assigned through its property, so the polling settings object
                    // receives the value.
                    SampleRate = UInt32.Parse(streamReader.ReadLine());
                    // Monitoring time is clamped to 1 to 60000. Example: a stored 0 becomes 1 and
                    // a stored 90000 becomes 60000.
                    MonitoringTime = Math.Min(Math.Max(Double.Parse(streamReader.ReadLine()), 1), 60000);
                    TriggerDelay = Double.Parse(streamReader.ReadLine());

                    // Chart flags are only stored here. InitCharts later uses them to set the
                    // toggles and create or hide the panes.
                    _bChart1Enabled = Boolean.Parse(streamReader.ReadLine());
                    _bChart2Enabled = Boolean.Parse(streamReader.ReadLine());
                    _bChart3Enabled = Boolean.Parse(streamReader.ReadLine());
                    _bChart4Enabled = Boolean.Parse(streamReader.ReadLine());

                    // The label and limits go only into fields. Chart views get them when
                    // OnNewChart pushes them for a new chart, or on the next SetXLimits call.
                    _sXAxislabel = streamReader.ReadLine();
                    _decMaxX = Decimal.Parse(streamReader.ReadLine());
                    _decMinX = Decimal.Parse(streamReader.ReadLine());

                    // Auto-rearm values reach the monitoring settings through their properties.
                    AutoRearmEnabled = Boolean.Parse(streamReader.ReadLine());
                    AutoRearmDelay = UInt16.Parse(streamReader.ReadLine());

                    // The stored state is a WindowState value written as a short by
                    // OnWindowClosed.
                    Window.WindowState = (WindowState)Int16.Parse(streamReader.ReadLine());

                    IsChannelsListDisplayed = Boolean.Parse(streamReader.ReadLine());

                    // A file that ends before these two lines throws here. Every earlier value has
                    // been applied by then, and the catch still resets the size to the default.
                    TimeScale = UInt32.Parse(streamReader.ReadLine());
                    DisplayCursorDot = Boolean.Parse(streamReader.ReadLine());
                }
                else
                {
                    Window.Width = dCScopeWidth;
                    Window.Height = dCScopeHeight;
                    Window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
            }
            catch (Exception)
            {
                // The defaults are applied after any failure, even when earlier lines had already
                // set the size from the file.
                Window.Width = dCScopeWidth;
                Window.Height = dCScopeHeight;
                Window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            finally
            {
                // Closing the reader also closes the isolated storage stream it wraps.
                if (streamReader != null)
                    streamReader.Close();
            }

            // Channels are restored again here because the channel strings were read after
            // ScopeMode was set, so the setter restored the older strings.
            if (this.ScopeMode == ScopeModes.Polling)
            {
                RestorePollingChannelsData();
            }
            else if (this.ScopeMode == ScopeModes.Monitoring)
            {
                RestoreMonitoringChannelsData();
            }

            try
            {
                using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForAssembly())
                {
                    // A missing or unreadable layout file is ignored and the docking keeps its
                    // designed layout.
                    using (IsolatedStorageFileStream scopeLayoutFileStream = storage.OpenFile(sCScopeLayoutFile, FileMode.Open))
                    {
                        // The loaded layout restores panes and groups but not their content. The
                        // search below fills chart panes again.
                        _radDocking.LoadLayout(scopeLayoutFileStream);
                    }
                }
            }
            catch (Exception)
            {
            }

            // The document host is cast without a check; the later "is" test only guards the
            // recursive walk.
            ChartsSplitContainer = (RadSplitContainer)_radDocking.DocumentHost;

            // A fresh list is built on each load, so the panes found below are recorded once.
            _chartPanes = new ObservableCollection<RadPane>();

            // Empty pane groups are removed before searching, so only groups that really hold
            // chart panes are left in the restored layout.
            if (_radDocking.DocumentHost is RadSplitContainer)
            {
                RecursiveClearEmptyRadPaneGroupInSplitContainers((RadSplitContainer)_radDocking.DocumentHost);
                RecursiveSearchInRadSplitContainer((RadSplitContainer)_radDocking.DocumentHost);
            }
            // Floating and docked split containers are searched too, so a chart pane dragged out
            // of the document host still gets a chart view.
            foreach (RadSplitContainer radSplitContainer in _radDocking.SplitContainers)
            {
                RecursiveSearchInRadSplitContainer(radSplitContainer);
            }

            // Views that registered while their ChartView was constructed now receive the restored
            // channel list and state.
            CallChartViewDelegate(ChartDelegates.UpdateChannels);
            CallChartViewDelegate(ChartDelegates.ScopeStateChanged);
        }

        /// <summary>
        /// Records the window position. The nullable left and top become non-null here, which the
        /// save on close relies on.
        /// </summary>
        private void Window_LocationChanged(object sender, EventArgs e)
        {
            // Size and place are not recorded while minimized, so the settings file keeps the last
            // normal bounds.
            if (Window.WindowState != WindowState.Minimized)
            {
                _windowLeft = Window.Left;
                _windowTop = Window.Top;
            }
        }

        /// <summary>
        /// Only the dimension that actually changed is updated. A width-only resize keeps the
        /// stored height as it was.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (Window.WindowState != WindowState.Minimized)
            {
                if (e.HeightChanged)
                    _windowHeight = e.NewSize.Height;
                if (e.WidthChanged)
                    _windowWidth = e.NewSize.Width;
            }
        }

        /// <summary>
        /// Walks a split container depth first. Nested containers are searched again and pane
        /// groups are passed to RecursiveSearchInRadPaneGroup; other item types are passed over.
        /// </summary>
        private void RecursiveSearchInRadSplitContainer(RadSplitContainer radSplitContainer)
        {
            foreach (object item in radSplitContainer.Items)
            {
                if (item is RadSplitContainer)
                {
                    RecursiveSearchInRadSplitContainer((RadSplitContainer)item);
                }
                else if (item is RadPaneGroup)
                {
                    RecursiveSearchInRadPaneGroup((RadPaneGroup)item);
                }
            }
        }

        /// <summary>
        /// Checks each item of a pane group. Panes with a chart header get a ChartView, and nested
        /// containers and groups are walked the same way.
        /// </summary>
        private void RecursiveSearchInRadPaneGroup(RadPaneGroup radPaneGroup)
        {
            foreach (object item in radPaneGroup.Items)
            {
                if (item is RadPane)
                {
                    RadPane radPane = (RadPane)item;
                    // Only panes whose header starts with "Chart" get a new ChartView; a loaded
                    // layout restores the panes but not their content, so each one must be filled
                    // again here.
                    if (radPane.Header.ToString().StartsWith(GENERIC_CHART_IDENTIFICATION))
                    {
                        // The ChartView gets both commands, one to register its callbacks and one
                        // to send zoom changes that are relayed to the other charts.
                        radPane.Content = new ChartView(radPane.Header.ToString(), AddChartViewDelegateCommand, CallChartViewDelegateCommandFromChart);
                        ((ChartView)radPane.Content).SetWindow(Window);

                        // Recorded so that OnNewChart finds the pane by its header instead of
                        // creating a second pane with the same name.
                        _chartPanes.Add(radPane);
                    }
                }
                else if(item is RadSplitContainer)
                {
                    RecursiveSearchInRadSplitContainer((RadSplitContainer)item);
                }
                else if (item is RadPaneGroup)
                {
                    RecursiveSearchInRadPaneGroup((RadPaneGroup)item);
                }
            }
        }

        /// <summary>
        /// Removes pane groups with no items from a split container tree. It descends into
        /// non-empty groups and nested containers on the way down.
        /// </summary>
        private void RecursiveClearEmptyRadPaneGroupInSplitContainers(RadSplitContainer radSplitContainer)
        {
            // Removals are collected first and done after the loop, since removing from Items
            // while enumerating it throws.
            List<object> itemsToRemove = new List<object>();
            foreach (object item in radSplitContainer.Items)
            {
                if (item is RadSplitContainer)
                {
                    RecursiveClearEmptyRadPaneGroupInSplitContainers((RadSplitContainer)item);
                }
                else if (item is RadPaneGroup)
                {
                    // A group whose item list is null or empty counts as empty and is removed.
                    if (((RadPaneGroup)item).Items != null && ((RadPaneGroup)item).Items.Count > 0)
                    {
                        RecursiveClearEmptyRadPaneGroupInPaneGroup((RadPaneGroup)item);
                    }
                    else
                    {
                        itemsToRemove.Add(item);
                    }
                }
            }

            foreach (object item in itemsToRemove)
            {
                radSplitContainer.Items.Remove(item);
            }
        }

        /// <summary>
        /// Pane-group counterpart of the split container cleanup, with the same collect-then-remove
        /// order.
        /// </summary>
        private void RecursiveClearEmptyRadPaneGroupInPaneGroup(RadPaneGroup radPaneGroup)
        {
            // Panes are kept as they are; only nested groups with no items are removed, and nested
            // split containers are cleaned recursively.
            List<object> itemsToRemove = new List<object>();
            foreach (object item in radPaneGroup.Items)
            {
                if (item is RadPane)
                {
                    
                }
                else if (item is RadSplitContainer)
                {
                    RecursiveClearEmptyRadPaneGroupInSplitContainers((RadSplitContainer)item);
                }
                else if (item is RadPaneGroup)
                {
                    if (((RadPaneGroup)item).Items != null && ((RadPaneGroup)item).Items.Count > 0)
                    {
                        RecursiveClearEmptyRadPaneGroupInPaneGroup((RadPaneGroup)item);
                    }
                    else
                    {
                        itemsToRemove.Add(item);
                    }
                }
            }

            foreach (object item in itemsToRemove)
            {
                radPaneGroup.Items.Remove(item);
            }
        }

        /// <summary>
        /// Converts stored points when a channel's units differ from the drive's current units:
        /// each value goes user → native with the old units, then native → user with the current
        /// ones. Empty (null) points stay empty at the same time.
        /// </summary>
        void ConvertChannelsUnits()
        {
            // Each case is keyed on the channel's stored register type. Units only decide whether
            // anything is converted.
            foreach (IScopeChannel I_sc_channel in _channels)
            {
                switch (I_sc_channel.Type)
                {
                    case RegisterType.Position:
                        // Units are compared as plain text; equal text means no conversion. A
                        // point whose converted double is too large for decimal makes the cast
                        // throw.
                        if (I_sc_channel.Units != PositionUnits)
                        {
                            RadObservableCollection<ScopeChartPoint> tmpChartPoints = new RadObservableCollection<ScopeChartPoint>();
                            
                            foreach (ScopeChartPoint point in I_sc_channel.ChartPoints)
                            {
                                if (point.Value != null)
                                {
                                    // The value is taken to native units with the channel's old
                                    // unit and brought back with the drive's current unit. Any
                                    // pair of user units is therefore handled through the native
                                    // value. Example: a point stored in the old position unit is
                                    // first made native, then expressed in PositionUnits.
                                    Double dNewValue = _myMC.UnitsConverter.positionUserToNative(Convert.ToDouble(point.Value.Value), I_sc_channel.Units);
                                    dNewValue = _myMC.UnitsConverter.positionNativeToUser(dNewValue, PositionUnits);
                                    tmpChartPoints.Add(new ScopeChartPoint((decimal)dNewValue, point.Time));
                                }
                                else
                                {
                                    tmpChartPoints.Add(new ScopeChartPoint(null, point.Time));
                                }
                            }
                            
                            // The point list is replaced, not edited in place, so the chart sees
                            // one collection change instead of one per point.
                            I_sc_channel.ChartPoints = tmpChartPoints;

                            // Units are updated after the points, so the next call finds nothing
                            // left to convert for this channel.
                            I_sc_channel.Units = PositionUnits;
                        }
                        break;
                    // Velocity, acceleration and torque follow the same two-step path, each with
                    // its own converter pair and current unit text.
                    case RegisterType.Velocity:
                        if (I_sc_channel.Units != VelocityUnits)
                        {
                            RadObservableCollection<ScopeChartPoint> tmpChartPoints = new RadObservableCollection<ScopeChartPoint>();

                            foreach (ScopeChartPoint point in I_sc_channel.ChartPoints)
                            {
                                if (point.Value != null)
                                {
                                    Double dNewValue = _myMC.UnitsConverter.velocityUserToNative(Convert.ToDouble(point.Value.Value), I_sc_channel.Units);
                                    dNewValue = _myMC.UnitsConverter.velocityNativeToUser(dNewValue, VelocityUnits);
                                    tmpChartPoints.Add(new ScopeChartPoint((decimal)dNewValue, point.Time));
                                }
                                else
                                {
                                    tmpChartPoints.Add(new ScopeChartPoint(null, point.Time));
                                }
                            }

                            I_sc_channel.ChartPoints = tmpChartPoints;

                            I_sc_channel.Units = VelocityUnits;
                        }
                        break;
                    case RegisterType.Acceleration:
                        if (I_sc_channel.Units != AccelerationUnits)
                        {
                            RadObservableCollection<ScopeChartPoint> tmpChartPoints = new RadObservableCollection<ScopeChartPoint>();

                            foreach (ScopeChartPoint point in I_sc_channel.ChartPoints)
                            {
                                if (point.Value != null)
                                {
                                    Double dNewValue = _myMC.UnitsConverter.accelerationUserToNative(Convert.ToDouble(point.Value.Value), I_sc_channel.Units);
                                    dNewValue = _myMC.UnitsConverter.accelerationNativeToUser(dNewValue, AccelerationUnits);
                                    tmpChartPoints.Add(new ScopeChartPoint((decimal)dNewValue, point.Time));
                                }
                                else
                                {
                                    tmpChartPoints.Add(new ScopeChartPoint(null, point.Time));
                                }
                            }

                            I_sc_channel.ChartPoints = tmpChartPoints;

                            I_sc_channel.Units = AccelerationUnits;
                        }
                        break;
                    case RegisterType.Torque:
                        if (I_sc_channel.Units != TorqueUnits)
                        {
                            RadObservableCollection<ScopeChartPoint> tmpChartPoints = new RadObservableCollection<ScopeChartPoint>();

                            foreach (ScopeChartPoint point in I_sc_channel.ChartPoints)
                            {
                                if (point.Value != null)
                                {
                                    Double dNewValue = _myMC.UnitsConverter.torqueUserToNative(Convert.ToDouble(point.Value.Value), I_sc_channel.Units);
                                    dNewValue = _myMC.UnitsConverter.torqueNativeToUser(dNewValue, TorqueUnits);
                                    tmpChartPoints.Add(new ScopeChartPoint((decimal)dNewValue, point.Time));
                                }
                                else
                                {
                                    tmpChartPoints.Add(new ScopeChartPoint(null, point.Time));
                                }
                            }

                            I_sc_channel.ChartPoints = tmpChartPoints;

                            I_sc_channel.Units = TorqueUnits;
                        }
                        break;
                    // Motion channels follow the operation mode: position, velocity or torque
                    // units; any other mode just relabels the units "Duty" and leaves the values
                    // as they are.
                    case RegisterType.Motion:
                        if (SettingsMotion.IsPositionOperationMode(this._myMC.ConfigHelperSync.MotionSettings.OperationMode))
                        {
                            if (I_sc_channel.Units != PositionUnits)
                            {
                                RadObservableCollection<ScopeChartPoint> tmpChartPoints = new RadObservableCollection<ScopeChartPoint>();

                                foreach (ScopeChartPoint point in I_sc_channel.ChartPoints)
                                {
                                    if (point.Value != null)
                                    {
                                        Double dNewValue = _myMC.UnitsConverter.positionUserToNative(Convert.ToDouble(point.Value.Value), I_sc_channel.Units);
                                        dNewValue = _myMC.UnitsConverter.positionNativeToUser(dNewValue, PositionUnits);
                                        tmpChartPoints.Add(new ScopeChartPoint((decimal)dNewValue, point.Time));
                                    }
                                    else
                                    {
                                        tmpChartPoints.Add(new ScopeChartPoint(null, point.Time));
                                    }
                                }

                                I_sc_channel.ChartPoints = tmpChartPoints;

                                I_sc_channel.Units = PositionUnits;
                            }
                        }
                        else if (SettingsMotion.IsVelocityOperationMode(this._myMC.ConfigHelperSync.MotionSettings.OperationMode))
                        {
                            if (I_sc_channel.Units != VelocityUnits)
                            {
                                RadObservableCollection<ScopeChartPoint> tmpChartPoints = new RadObservableCollection<ScopeChartPoint>();

                                foreach (ScopeChartPoint point in I_sc_channel.ChartPoints)
                                {
                                    if (point.Value != null)
                                    {
                                        Double dNewValue = _myMC.UnitsConverter.velocityUserToNative(Convert.ToDouble(point.Value.Value), I_sc_channel.Units);
                                        dNewValue = _myMC.UnitsConverter.velocityNativeToUser(dNewValue, VelocityUnits);
                                        tmpChartPoints.Add(new ScopeChartPoint((decimal)dNewValue, point.Time));
                                    }
                                    else
                                    {
                                        tmpChartPoints.Add(new ScopeChartPoint(null, point.Time));
                                    }
                                }

                                I_sc_channel.ChartPoints = tmpChartPoints;

                                I_sc_channel.Units = VelocityUnits;
                            }
                        }
                        else if (SettingsMotion.IsTorqueOperationMode(this._myMC.ConfigHelperSync.MotionSettings.OperationMode))
                        {
                            if (I_sc_channel.Units != TorqueUnits)
                            {
                                RadObservableCollection<ScopeChartPoint> tmpChartPoints = new RadObservableCollection<ScopeChartPoint>();

                                foreach (ScopeChartPoint point in I_sc_channel.ChartPoints)
                                {
                                    if (point.Value != null)
                                    {
                                        Double dNewValue = _myMC.UnitsConverter.torqueUserToNative(Convert.ToDouble(point.Value.Value), I_sc_channel.Units);
                                        dNewValue = _myMC.UnitsConverter.torqueNativeToUser(dNewValue, TorqueUnits);
                                        tmpChartPoints.Add(new ScopeChartPoint((decimal)dNewValue, point.Time));
                                    }
                                    else
                                    {
                                        tmpChartPoints.Add(new ScopeChartPoint(null, point.Time));
                                    }
                                }

                                I_sc_channel.ChartPoints = tmpChartPoints;

                                I_sc_channel.Units = TorqueUnits;
                            }
                        }
                        else
                        {
                            I_sc_channel.Units = "Duty";
                        }
                        break;
                    // Regular channels are plotted as raw values and never converted.
                    case RegisterType.Regular:
                        break;
                }
            }
        }

        /// <summary>
        /// Stops acquisition, saves the current mode's channel list and clears the controller's
        /// scope-open flag. It then writes the settings file and the docking layout and drops most
        /// chart callbacks. Stopping only requests cancellation, so a worker may still be finishing
        /// when this method returns.
        /// </summary>
        public void OnWindowClosed()
        {
            this.OnStopTimer(null);

            // Only the active mode's string is rebuilt from the shown channels. The other string
            // keeps what was saved when that mode was last left.
            if (_scopeMode == ScopeModes.Polling)
            {
                SavePollingChannelsData();
            }
            else if (_scopeMode == ScopeModes.Monitoring)
            {
                SaveMonitoringChannelsData();
            }

            // The flag is cleared before the file writes, so it is reset even when saving fails.
            _myMC.ScopeWindowOpen = false;

            // Any exception while writing settings is swallowed; the window closes anyway and the
            // previous file may be left truncated, since FileMode.Create empties it first.
            try
            {
                IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForAssembly();

                StreamWriter streamWriter = new StreamWriter(new IsolatedStorageFileStream(SCOPE_SETTINGS_FILE_NAME, FileMode.Create, store));

                // The order of these lines is the file format; OnLoad reads them back in exactly
                // this order, so adding, removing or moving a line here needs the same change
                // there and a new settings file name.
                streamWriter.WriteLine(_windowWidth);
                streamWriter.WriteLine(_windowHeight);
                // _windowLeft and _windowTop are only set by OnLoad or by a move event; if neither
                // happened, .Value throws and the catch skips writing the whole settings file.
                streamWriter.WriteLine(_windowLeft.Value);
                streamWriter.WriteLine(_windowTop.Value);
                // The mode is written as its integer value, which OnLoad parses and casts back to
                // ScopeModes.
                streamWriter.WriteLine(((int)ScopeMode).ToString());

                // Channel strings are written as they are, each ending with '|', one line each.
                streamWriter.WriteLine(_sPollingChannelsFormattedData);
                streamWriter.WriteLine(_sMonitoringChannelsFormattedData);

                streamWriter.WriteLine(SampleRate);
                streamWriter.WriteLine(MonitoringTime);
                streamWriter.WriteLine(TriggerDelay);

                streamWriter.WriteLine(_bChart1Enabled);
                streamWriter.WriteLine(_bChart2Enabled);
                streamWriter.WriteLine(_bChart3Enabled);
                streamWriter.WriteLine(_bChart4Enabled);

                streamWriter.WriteLine(_sXAxislabel);
                streamWriter.WriteLine(_decMaxX);
                streamWriter.WriteLine(_decMinX);

                streamWriter.WriteLine(AutoRearmEnabled);
                // The delay is written as an int, and OnLoad parses it back as UInt16.
                streamWriter.WriteLine((int)AutoRearmDelay);

                // A minimized window is stored as Normal so the scope never reopens minimized.
                streamWriter.WriteLine((Window.WindowState == WindowState.Minimized) ? (short)WindowState.Normal : (short)Window.WindowState);

                streamWriter.WriteLine(IsChannelsListDisplayed);

                streamWriter.WriteLine(TimeScale);
                streamWriter.WriteLine(DisplayCursorDot);

                streamWriter.Flush();
                streamWriter.Close();

            }
            catch (Exception)
            {
            }

            // The chart callbacks are dropped so that later calls from running workers or events
            // reach no closed chart view.
            _setXAxisLabeldelegates = null;
            _setCursorDelegates = null;
            _setZoomBarSelectionStartDelegates = null;
            _setZoomBarSelectionEndDelegates = null;
            _setXLimitsDelegates = null;
            _updateChannelsDelegates = null;
            _closeScopeDelegates = null;
            _scopeStateChangedDelegates = null;
            _setMaxNumberOfSamplesDelegates = null;

            try
            {
                using(IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForAssembly())
                {
                    // FileMode.Create replaces any earlier layout file, so the saved layout always
                    // matches the panes at close.
                    using (IsolatedStorageFileStream scopeLayoutFileStream = storage.OpenFile(sCScopeLayoutFile, FileMode.Create))
                    {
                        _radDocking.SaveLayout(scopeLayoutFileStream);

                        // After saving, the stream is rewound and read back into a string that is
                        // not used further.
                        scopeLayoutFileStream.Seek(0, SeekOrigin.Begin);
                        StreamReader sr = new StreamReader(scopeLayoutFileStream);
                        String testLayout = sr.ReadToEnd();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Each polling channel is saved as units;color;hidden;chart;type;index;subindex followed
        /// by '|'. The restore code reads fields by the POLLING_CHANNEL_FORMATTED_DATA indices, so
        /// their order must match this write order.
        /// </summary>
        private void SavePollingChannelsData()
        {
            // The string is rebuilt from scratch from the current Channels list, so removed
            // channels vanish from it.
            _sPollingChannelsFormattedData = "";

            foreach (IScopeChannel channel in Channels)
            {
                _sPollingChannelsFormattedData += channel.Units;
                _sPollingChannelsFormattedData += CHANNEL_DATA_SEPARATOR;

                // The colour is written in its ToString form, #AARRGGBB, which
                // ColorConverter.ConvertFromString reads back on restore.
                _sPollingChannelsFormattedData += channel.Color.ToString();
                _sPollingChannelsFormattedData += CHANNEL_DATA_SEPARATOR;

                _sPollingChannelsFormattedData += channel.IsHidden.ToString();
                _sPollingChannelsFormattedData += CHANNEL_DATA_SEPARATOR;

                // SelectedChart holds the chart name, for example Chart1, as in the default
                // string.
                _sPollingChannelsFormattedData += channel.SelectedChart;
                _sPollingChannelsFormattedData += CHANNEL_DATA_SEPARATOR;

                // The type is written as its byte value, and the polling restore reads it back
                // with Byte.Parse.
                _sPollingChannelsFormattedData += ((byte)channel.Type).ToString();
                _sPollingChannelsFormattedData += CHANNEL_DATA_SEPARATOR;

                // Channels that are not ScopeRegisterChannel write only five fields and are
                // skipped on restore, since it needs at least seven.
                if (channel is ScopeRegisterChannel)
                {
                    // Index and subindex are written as the object holds them. Restore looks the
                    // object up again on the drive by these two texts.
                    _sPollingChannelsFormattedData += ((ScopeRegisterChannel)channel).Object.Index;
                    _sPollingChannelsFormattedData += CHANNEL_DATA_SEPARATOR;

                    _sPollingChannelsFormattedData += ((ScopeRegisterChannel)channel).Object.SubIndex;
                }

                _sPollingChannelsFormattedData += CHANNELS_SEPARATOR;
            }
        }

        /// <summary>
        /// Rebuilds the polling channels from _sPollingChannelsFormattedData. Example: the default
        /// string splits into two seven-field records and one empty piece. Each record gives a
        /// register channel on Chart1 with its colour, type and object taken from the fields named
        /// by the index constants.
        /// </summary>
        private void RestorePollingChannelsData()
        {
            // A new collection is created rather than cleared, so chart views only see it after
            // the Channels change notification and UpdateChannels.
            _channels = new ObservableCollection<IScopeChannel>();

            // The string ends with '|', so the last piece is empty; it fails the length check and
            // is skipped.
            String[] channelsArray = _sPollingChannelsFormattedData.Split(new char[] { CHANNELS_SEPARATOR });
            foreach (String channel in channelsArray)
            {                
                String[] channelDataArray = channel.Split(new char[]{ CHANNEL_DATA_SEPARATOR });
                // Records with too few fields, or whose object is unknown on this drive, are
                // dropped silently; a malformed colour, type or flag still throws to the caller.
                if (channelDataArray.Length >= POLLING_CHANNEL_FORMATTED_DATA_LENGHT)
                {
                    // The object is looked up on this drive by its index and subindex text. A null
                    // result drops the record, so channels saved for another drive type disappear.
                    MCObject newChannelObject = _myMC.getObjectByIndex(channelDataArray[POLLING_CHANNEL_FORMATTED_DATA_OBJECT_INDEX_INDEX], channelDataArray[POLLING_CHANNEL_FORMATTED_DATA_OBJECT_SUBINDEX_INDEX]);
                    if (newChannelObject != null)
                    {
                        ScopeRegisterChannel channelAux = new ScopeRegisterChannel(newChannelObject,
                                                                            (Color)ColorConverter.ConvertFromString(channelDataArray[POLLING_CHANNEL_FORMATTED_DATA_COLOR_INDEX]),
                                                                            (RegisterType)Byte.Parse(channelDataArray[POLLING_CHANNEL_FORMATTED_DATA_TYPE_INDEX]),
                                                                            channelDataArray[POLLING_CHANNEL_FORMATTED_DATA_UNITS_INDEX],
                                                                            POLLING_CHANNEL_TIME_UNIT_TEXT);
                        channelAux.IsHidden = Boolean.Parse(channelDataArray[POLLING_CHANNEL_FORMATTED_DATA_IS_HIDDEN_INDEX]);
                        channelAux.SelectedChart = channelDataArray[POLLING_CHANNEL_FORMATTED_DATA_SELECTED_CHART_INDEX];
                        // Each channel gets the command so it can trigger chart callbacks itself.
                        channelAux.CallChartViewDelegateCommand = CallChartViewDelegateCommand;

                        this._channels.Add(channelAux);
                    }
                }
            }

            OnPropertyChanged(() => this.Channels);

            // Run after the list is built, the unit pass brings each channel's units text into
            // line with the drive's current units and converts any points the channel holds.
            this.ConvertChannelsUnits();
        }

        /// <summary>
        /// Monitoring channels add enabled;samples;maxSamples after index and subindex, ten fields
        /// in all, matching the MONITORING_CHANNEL_FORMATTED_DATA indices.
        /// </summary>
        private void SaveMonitoringChannelsData()
        {
            // Rebuilt from the current list. Entries that are not MonitorChannel write only the
            // five common fields, which the monitoring restore then skips for being too short.
            _sMonitoringChannelsFormattedData = "";

            foreach (IScopeChannel channel in Channels)
            {
                _sMonitoringChannelsFormattedData += channel.Units;
                _sMonitoringChannelsFormattedData += CHANNEL_DATA_SEPARATOR;

                _sMonitoringChannelsFormattedData += channel.Color.ToString();
                _sMonitoringChannelsFormattedData += CHANNEL_DATA_SEPARATOR;

                _sMonitoringChannelsFormattedData += channel.IsHidden.ToString();
                _sMonitoringChannelsFormattedData += CHANNEL_DATA_SEPARATOR;

                _sMonitoringChannelsFormattedData += channel.SelectedChart;
                _sMonitoringChannelsFormattedData += CHANNEL_DATA_SEPARATOR;

                // The type is written as a byte number; the monitoring restore reads it with
                // Int32.Parse, which accepts the same text.
                _sMonitoringChannelsFormattedData += ((byte)channel.Type).ToString();
                _sMonitoringChannelsFormattedData += CHANNEL_DATA_SEPARATOR;

                if (channel is MonitorChannel)
                {
                    _sMonitoringChannelsFormattedData += ((MonitorChannel)channel).Object.Index;
                    _sMonitoringChannelsFormattedData += CHANNEL_DATA_SEPARATOR;

                    _sMonitoringChannelsFormattedData += ((MonitorChannel)channel).Object.SubIndex;
                    _sMonitoringChannelsFormattedData += CHANNEL_DATA_SEPARATOR;

                    // The enabled flag is written as True or False and parsed back with
                    // Boolean.Parse.
                    _sMonitoringChannelsFormattedData += ((MonitorChannel)channel).ChannelEnabled.ToString();
                    _sMonitoringChannelsFormattedData += CHANNEL_DATA_SEPARATOR;
                    
                    // Both sample counts are written as numbers and parsed back as UInt16.
                    _sMonitoringChannelsFormattedData += ((MonitorChannel)channel).NumberOfSamples;
                    _sMonitoringChannelsFormattedData += CHANNEL_DATA_SEPARATOR;
                    
                    _sMonitoringChannelsFormattedData += ((MonitorChannel)channel).MaxNumberOfSamples;
                }

                _sMonitoringChannelsFormattedData += CHANNELS_SEPARATOR;
            }
        }
        
        /// <summary>
        /// Rebuilds monitoring channels from _sMonitoringChannelsFormattedData. Unlike the polling
        /// restore, it builds a display name from the parent object and restores the enabled flag
        /// and both sample counts.
        /// </summary>
        private void RestoreMonitoringChannelsData()
        {
            _channels = new ObservableCollection<IScopeChannel>();

            String[] channelsArray = _sMonitoringChannelsFormattedData.Split(new char[] { CHANNELS_SEPARATOR });
            foreach (String channel in channelsArray)
            {                
                String[] channelDataArray = channel.Split(new char[]{ CHANNEL_DATA_SEPARATOR });
                if (channelDataArray.Length >= MONITORING_CHANNEL_FORMATTED_DATA_LENGHT)
                {
                    MCObject newChannelObject = _myMC.getObjectByIndex(channelDataArray[MONITORING_CHANNEL_FORMATTED_DATA_OBJECT_INDEX_INDEX], channelDataArray[MONITORING_CHANNEL_FORMATTED_DATA_OBJECT_SUBINDEX_INDEX]);
                    if (newChannelObject != null)
                    {
                        String sDeviceName = _myMC.getParentObjectName(newChannelObject.Index);
                        String sChannelFullDisplayName = newChannelObject.Name;
                        // When the object has a parent name, the display name becomes "[parent] -
                        // name".
                        if(sDeviceName != String.Empty)
                            sChannelFullDisplayName = "[" + sDeviceName + "] - " + sChannelFullDisplayName;

                        // MonitorChannel also receives the controller and the built display name,
                        // which the polling register channel does not.
                        MonitorChannel channelAux = new MonitorChannel(_myMC,
                                                                            newChannelObject,
                                                                            sChannelFullDisplayName,
                                                                            (Color)ColorConverter.ConvertFromString(channelDataArray[MONITORING_CHANNEL_FORMATTED_DATA_COLOR_INDEX]),
                                                                            (RegisterType)Int32.Parse(channelDataArray[MONITORING_CHANNEL_FORMATTED_DATA_TYPE_INDEX]),
                                                                            channelDataArray[MONITORING_CHANNEL_FORMATTED_DATA_UNITS_INDEX],
                                                                            MONITORING_CHANNEL_TIME_UNIT_TEXT);
                        channelAux.IsHidden = Boolean.Parse(channelDataArray[MONITORING_CHANNEL_FORMATTED_DATA_IS_HIDDEN_INDEX]);
                        channelAux.SelectedChart = channelDataArray[MONITORING_CHANNEL_FORMATTED_DATA_SELECTED_CHART_INDEX];

                        channelAux.ChannelEnabled = Boolean.Parse(channelDataArray[MONITORING_CHANNEL_FORMATTED_DATA_ENABLED_INDEX]);
                        // Sample counts are parsed as UInt16, so a stored value above 65535 throws
                        // and stops the restore.
                        channelAux.NumberOfSamples = UInt16.Parse(channelDataArray[MONITORING_CHANNEL_FORMATTED_DATA_NUMBER_OF_SAMPLES_INDEX]);
                        channelAux.MaxNumberOfSamples = UInt16.Parse(channelDataArray[MONITORING_CHANNEL_FORMATTED_DATA_MAX_NUMBER_OF_SAMPLES_INDEX]);
                        channelAux.CallChartViewDelegateCommand = CallChartViewDelegateCommand;
                        
                        this._channels.Add(channelAux);
                    }
                }
            }

            OnPropertyChanged(() => this.Channels);

            this.ConvertChannelsUnits();
        }

        /// <summary>
        /// Only the new name is used. Example: a drive named Axis1 gives the header "SCOPE: Axis1".
        /// </summary>
        private void onDriveNameChanged(String current_name, String future_name)
        {
            WindowHeader = "SCOPE: " + future_name;
        }

        /// <summary>
        /// Bound to the chart toggles. Its argument is a ChartSelection holding the chart number
        /// and whether the chart should be shown.
        /// </summary>
        public ICommand NewChartCommand { get; private set; }
        /// <summary>
        /// Shows or hides a chart pane named "Chart" plus the number; if the pane does not exist
        /// yet it is created in its own group and sent the current channels, state, X label, limits
        /// and zoom.
        /// </summary>
        public void OnNewChart(object arg)
        {
            try 
            {
                // A null argument does nothing.
                if(arg == null) return;

                // An argument that is not a ChartSelection throws here and ends in the "Unable to
                // Create new Chart" message.
                ChartSelection chartSelection = (ChartSelection)arg;

                // Example: ChartNumber "3" gives "Chart3", which is matched against the pane
                // headers.
                String sChartName = GENERIC_CHART_IDENTIFICATION + chartSelection.ChartNumber;

                // Created here in case a chart is requested before OnLoad has built the list.
                if (_chartPanes == null)
                    _chartPanes = new ObservableCollection<RadPane>();

                bool bExistsChart = false;
                foreach (RadPane p in _chartPanes)
                {
                    // The header is cast to String. A pane whose header is not a string throws and
                    // shows the error message.
                    if ((String)p.Header == sChartName)
                    {
                        bExistsChart = true;

                        p.IsHidden = !chartSelection.IsActive;

                        // Only charts 1 to 4 have a stored enabled flag; other numbers are shown
                        // or hidden but not remembered.
                        if (sChartName == "Chart1")
                        {
                            _bChart1Enabled = chartSelection.IsActive;
                        }
                        else if (sChartName == "Chart2")
                        {
                            _bChart2Enabled = chartSelection.IsActive;
                        }
                        else if (sChartName == "Chart3")
                        {
                            _bChart3Enabled = chartSelection.IsActive;
                        }
                        else if (sChartName == "Chart4")
                        {
                            _bChart4Enabled = chartSelection.IsActive;
                        }
                        break;
                    }
                }

                if (!bExistsChart)
                {
                    // CanUserClose is false, so the pane can only be hidden through its toggle and
                    // stays in _chartPanes.
                    RadPane newChart = new RadPane()
                    {
                        Title = sChartName,
                        Header = sChartName,
                        Content = new ChartView(sChartName, AddChartViewDelegateCommand, CallChartViewDelegateCommandFromChart),
                        CanUserClose = false,
                    };
                    ((ChartView)newChart.Content).SetWindow(Window);

                    _chartPanes.Add(newChart);

                    // Each new chart gets its own pane group, added to the document host
                    // container.
                    RadPaneGroup group = new RadPaneGroup();
                    group.Items.Add(newChart);

                    ChartsSplitContainer.Items.Add(group);

                    // These pushes go to every registered view, not only the new one, so existing
                    // charts get the same values again.
                    CallChartViewDelegate(ChartDelegates.UpdateChannels);
                    CallChartViewDelegate(ChartDelegates.ScopeStateChanged);
                    CallChartViewDelegate(ChartDelegates.SetXAxisLabel);
                    CallChartViewDelegate(ChartDelegates.SetXLimits);
                    CallChartViewDelegate(ChartDelegates.SetZoomBarSelectionStart);
                    CallChartViewDelegate(ChartDelegates.SetZoomBarSelectionEnd);

                    // The pane is hidden after it is added and filled, so a hidden chart still has
                    // its callbacks and data ready when shown.
                    newChart.IsHidden = !chartSelection.IsActive;
                    if (sChartName == "Chart1")
                    {
                        _bChart1Enabled = chartSelection.IsActive;
                    }
                    else if (sChartName == "Chart2")
                    {
                        _bChart2Enabled = chartSelection.IsActive;
                    }
                    else if (sChartName == "Chart3")
                    {
                        _bChart3Enabled = chartSelection.IsActive;
                    }
                    else if (sChartName == "Chart4")
                    {
                        _bChart4Enabled = chartSelection.IsActive;
                    }
                }
            }
            catch (Exception)
            {
                MCManagerClass.ShowError("Unable to Create new Chart", Window);
            }           
        }

        #region Delegates

        public ICommand AddChartViewDelegateCommand { get; private set; }
        /// <summary>
        /// Chart views register callbacks here; they are combined, so every registered view gets
        /// each call. A wrong delegate type throws and is ignored.
        /// </summary>
        public void AddChartViewDelegate(object arg)
        {
            try
            {
                if (arg != null)
                {
                    // The argument must be a DelegateParam whose DelegateObject has the delegate
                    // type that matches its Type. Any other combination throws and is ignored.
                    DelegateParam delegateParam = (DelegateParam)arg;

                    switch (delegateParam.Type)
                    {

                        case ChartDelegates.SetXAxisLabel:
                            {
                                // Callbacks are combined with +=, so registering the same view
                                // twice makes it receive each call twice.
                                _setXAxisLabeldelegates += ((SetXAxisLabelDelegate)delegateParam.DelegateObject);
                                break;
                            }
                        case ChartDelegates.SetCursor:
                            {
                                _setCursorDelegates += ((SetCursorDelegate)delegateParam.DelegateObject);
                                break;
                            }
                        case ChartDelegates.SetZoomBarSelectionStart:
                            {
                                _setZoomBarSelectionStartDelegates += ((SetZoomBarSelectionStartDelegate)delegateParam.DelegateObject);
                                break;
                            }
                        case ChartDelegates.SetZoomBarSelectionEnd:
                            {
                                _setZoomBarSelectionEndDelegates += ((SetZoomBarSelectionEndDelegate)delegateParam.DelegateObject);
                                break;
                            }
                        case ChartDelegates.SetXLimits:
                            {
                                _setXLimitsDelegates += ((SetXLimitsDelegate)delegateParam.DelegateObject);
                                break;
                            }
                        case ChartDelegates.UpdateChannels:
                            {
                                _updateChannelsDelegates += ((UpdateChannelsDelegate)delegateParam.DelegateObject);
                                break;
                            }
                        case ChartDelegates.CloseScope:
                            {
                                _closeScopeDelegates += ((CloseScopeDelegate)delegateParam.DelegateObject);
                                break;
                            }
                        case ChartDelegates.ScopeStateChanged:
                            {
                                _scopeStateChangedDelegates += ((ScopeStateChangedDelegate)delegateParam.DelegateObject);
                                break;
                            }
                        case ChartDelegates.EditAxis:
                            {
                                _editAxisDelegates += ((EditAxisDelegate)delegateParam.DelegateObject);
                                break;
                            }
                        case ChartDelegates.SetMaxNumberOfSamples:
                            {
                                _setMaxNumberOfSamplesDelegates += ((SetMaxNumberOfSamplesDelegate)delegateParam.DelegateObject);
                                break;
                            }
                        case ChartDelegates.UpdateMonitoringProgress:
                            {
                                _updateMonitoringProgressDelegates += ((UpdateMonitoringProgressDelegate)delegateParam.DelegateObject);
                                break;
                            }
                        default:
                            break;
                    }
                }
            }
            catch(Exception)
            { }
        }

        public ICommand CallChartViewDelegateCommand { get; private set; }
        /// <summary>
        /// Pushes the current view-model value to all registered chart views; an event with no
        /// registered views is skipped, and exceptions from the views are swallowed.
        /// </summary>
        public void CallChartViewDelegate(object arg)
        {
            try
            {
                if (arg != null)
                {
                    // The argument is a boxed ChartDelegates value. Anything else throws and is
                    // ignored by the catch.
                    ChartDelegates enuTmpDel = (ChartDelegates)arg;

                    switch (enuTmpDel)
                    {
                        case ChartDelegates.SetXAxisLabel:
                            {
                                if (_setXAxisLabeldelegates != null)
                                    _setXAxisLabeldelegates.Invoke(_sXAxislabel);
                                break;
                            }
                        case ChartDelegates.SetCursor:
                            {
                                if (_setCursorDelegates != null)
                                    _setCursorDelegates.Invoke(_scopeCursor);
                                break;
                            }
                        case ChartDelegates.SetZoomBarSelectionStart:
                            {
                                if (_setZoomBarSelectionStartDelegates != null)
                                    _setZoomBarSelectionStartDelegates.Invoke(_dPanZoomStart);
                                break;
                            }
                        case ChartDelegates.SetZoomBarSelectionEnd:
                            {
                                if (_setZoomBarSelectionEndDelegates != null)
                                    _setZoomBarSelectionEndDelegates.Invoke(_dPanZoomStop);
                                break;
                            }
                        case ChartDelegates.SetXLimits:
                            {
                                // Limits are passed maximum first, then minimum.
                                if (_setXLimitsDelegates != null)
                                    _setXLimitsDelegates.Invoke(_decMaxX, _decMinX);
                                break;
                            }
                        case ChartDelegates.SetMaxNumberOfSamples:
                            {
                                if (_setMaxNumberOfSamplesDelegates != null)
                                    _setMaxNumberOfSamplesDelegates.Invoke(_maxNumberOfSamples);
                                break;
                            }
                        case ChartDelegates.UpdateMonitoringProgress:
                            {
                                if (_updateMonitoringProgressDelegates != null)
                                    _updateMonitoringProgressDelegates.Invoke();
                                break;
                            }
                        // The field's collection itself is handed to the views.
                        case ChartDelegates.UpdateChannels:
                            {
                                if (_updateChannelsDelegates != null)
                                    _updateChannelsDelegates.Invoke(_channels);
                                break;
                            }
                        case ChartDelegates.CloseScope:
                            {
                                if (_closeScopeDelegates != null)
                                    _closeScopeDelegates.Invoke();
                                break;
                            }
                        case ChartDelegates.ScopeStateChanged:
                            {
                                if (_scopeStateChangedDelegates != null)
                                    _scopeStateChangedDelegates.Invoke(ScopeState);
                                break;
                            }
                        default:
                            break;
                    }
                }
            }
            catch (Exception)
            { }
        }

        public ICommand CallChartViewDelegateCommandFromChart { get; private set; }
        /// <summary>
        /// Same as CallChartViewDelegate, but zoom start and end take the value sent by the chart,
        /// so one chart's zoom is copied to the others without changing the stored zoom fields.
        /// </summary>
        public void CallChartViewDelegateFromChart(object arg)
        {
            try
            {
                if (arg != null)
                {
                    // The argument is a DelegateParam. For the two zoom cases, its Value must be a
                    // boxed double or the cast throws.
                    DelegateParam tmpDelegateParam = (DelegateParam)arg;

                    switch (tmpDelegateParam.Type)
                    {

                        case ChartDelegates.SetXAxisLabel:
                            {
                                if (_setXAxisLabeldelegates != null)
                                    _setXAxisLabeldelegates.Invoke(_sXAxislabel);
                                break;
                            }
                        case ChartDelegates.SetCursor:
                            {
                                if (_setCursorDelegates != null)
                                    _setCursorDelegates.Invoke(_scopeCursor);
                                break;
                            }
                        case ChartDelegates.SetZoomBarSelectionStart:
                            {
                                if (_setZoomBarSelectionStartDelegates != null)
                                    _setZoomBarSelectionStartDelegates.Invoke((double)tmpDelegateParam.Value);
                                break;
                            }
                        case ChartDelegates.SetZoomBarSelectionEnd:
                            {
                                if (_setZoomBarSelectionEndDelegates != null)
                                    _setZoomBarSelectionEndDelegates.Invoke((double)tmpDelegateParam.Value);
                                break;
                            }
                        case ChartDelegates.SetXLimits:
                            {
                                if (_setXLimitsDelegates != null)
                                    _setXLimitsDelegates.Invoke(_decMaxX, _decMinX);
                                break;
                            }
                        case ChartDelegates.SetMaxNumberOfSamples:
                            {
                                if (_setMaxNumberOfSamplesDelegates != null)
                                    _setMaxNumberOfSamplesDelegates.Invoke(_maxNumberOfSamples);
                                break;
                            }
                        case ChartDelegates.UpdateMonitoringProgress:
                            {
                                if (_updateMonitoringProgressDelegates != null)
                                    _updateMonitoringProgressDelegates.Invoke();
                                break;
                            }
                        case ChartDelegates.UpdateChannels:
                            {
                                if (_updateChannelsDelegates != null)
                                    _updateChannelsDelegates.Invoke(_channels);
                                break;
                            }
                        case ChartDelegates.CloseScope:
                            {
                                if (_closeScopeDelegates != null)
                                    _closeScopeDelegates.Invoke();
                                break;
                            }
                        case ChartDelegates.ScopeStateChanged:
                            {
                                if (_scopeStateChangedDelegates != null)
                                    _scopeStateChangedDelegates.Invoke(ScopeState);
                                break;
                            }
                        default:
                            break;
                    }
                }
            }
            catch (Exception)
            { }
        }
        #endregion

        public ICommand AddChannelCommand { get; private set; }
        /// <summary>
        /// Opens the polling add-channel dialog modally over the scope window and adopts whatever
        /// channel collection the dialog leaves in the region context.
        /// </summary>
        public void OnAddChannel(object arg)
        {
            try
            {
                // The channel list is handed to the dialog through the region context, and the
                // dialog's result is read back from it after it closes.
                _regionManager.Regions["MainRegion"].Context = (object)_channels;

                AddChannelWindow addChannelWindow = new AddChannelWindow();
                // The dialog is capped at 590 pixels high and centred on the scope window, with
                // the maximize and minimize buttons hidden.
                addChannelWindow.MaxHeight = 590;
                addChannelWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                addChannelWindow.Owner = Window;

                addChannelWindow.HideMaximizeButton = true;
                addChannelWindow.HideMinimizeButton = true;

                addChannelWindow.ShowDialog();

                Object result = _regionManager.Regions["MainRegion"].Context;
                if (result != null)
                {
                    // A result that is not an ObservableCollection of IScopeChannel makes this
                    // cast throw, which ends in the "Unable to Add Channel" message.
                    Channels = (ObservableCollection<IScopeChannel>)result;
                }

                // The context is reset to an empty string, not null, after the dialog.
                _regionManager.Regions["MainRegion"].Context = "";
                
            }
            catch (Exception)
            {
                MCManagerClass.ShowError("Unable to Add Channel", Window);
            }
        }

        public ICommand AddMonitorChannelCommand { get; private set; }
        /// <summary>
        /// Monitoring counterpart of OnAddChannel. It uses the same context handoff with the
        /// monitoring channel dialog.
        /// </summary>
        public void OnAddMonitorChannel(object arg)
        {
            try
            {
                _regionManager.Regions["MainRegion"].Context = (object)_channels;

                AddMonitorChannelWindow addMonitorChannelWindow = new AddMonitorChannelWindow();
                addMonitorChannelWindow.MaxHeight = 590;
                addMonitorChannelWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                addMonitorChannelWindow.Owner = Window;

                addMonitorChannelWindow.HideMaximizeButton = true;
                addMonitorChannelWindow.HideMinimizeButton = true;

                addMonitorChannelWindow.ShowDialog();

                Object result = _regionManager.Regions["MainRegion"].Context;
                if (result != null)
                {
                    Channels = (ObservableCollection<IScopeChannel>)result;
                }

                _regionManager.Regions["MainRegion"].Context = "";
            }
            catch (Exception)
            {
                MCManagerClass.ShowError("Unable to Add Channel", Window);
            }
        }

        public ICommand ConfigureScopeModeCommand { get; private set; }
        /// <summary>
        /// Opens the settings dialog for the current mode and replaces that mode's settings object
        /// with the one the dialog leaves in the region context.
        /// </summary>
        public void OnConfigureScopeMode(object arg)
        {
            try
            {
                // Stays null for a mode that is neither polling nor monitoring. No dialog is shown
                // then and the context is left untouched.
                RadWindow configModeWindow = null;

                switch (this.ScopeMode)
                {
                    case ScopeModes.Polling:
                        // Settings are passed to the dialog by region context; the returned object
                        // replaces the stored settings for the current mode.
                        _regionManager.Regions["MainRegion"].Context = (object)this._pollingModeSettings;
                        configModeWindow = new ConfigurePollingModeWindow();
                        break;

                    case ScopeModes.Monitoring:
                        _regionManager.Regions["MainRegion"].Context = (object)this._monitoringModeSettings;
                        configModeWindow = new ConfigureMonitoringModeWindow();
                        break;

                    default:
                        break;
                }

                if (configModeWindow != null)
                {
                    configModeWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    configModeWindow.Owner = Window;

                    configModeWindow.HideMaximizeButton = true;
                    configModeWindow.HideMinimizeButton = true;

                    configModeWindow.ShowDialog();

                    Object result = _regionManager.Regions["MainRegion"].Context;
                    if (result != null)
                    {
                        switch (this.ScopeMode)
                        {
                            case ScopeModes.Polling:
                                // The settings object is swapped, but no property change is raised
                                // here. Bound SampleRate or TimeScale values refresh only when
                                // their bindings read them again.
                                _pollingModeSettings = (PollingModeSettings)result;
                                break;

                            case ScopeModes.Monitoring:
                                _monitoringModeSettings = (MonitoringModeSettings)result;
                                break;

                            default:
                                break;
                        }
                    }

                    _regionManager.Regions["MainRegion"].Context = "";
                }
            }
            catch (Exception)
            {
                MCManagerClass.ShowError("Unable to open configuration window", Window);
            }
        }

        public ICommand ConfigureChartCommand { get; private set; }
        /// <summary>
        /// Asks the chart views to open the axis editor for the chart named by the ChartSelection
        /// argument.
        /// </summary>
        public void OnConfigureChart(object arg)
        {
            try
            {
                // Nothing happens until some chart view has registered an edit-axis callback.
                if (_editAxisDelegates != null)
                {
                    ChartSelection chartSelection = (ChartSelection)arg;
                    string sChartName = GENERIC_CHART_IDENTIFICATION + chartSelection.ChartNumber;

                    // Every registered edit-axis callback receives the chart name.
                    _editAxisDelegates(sChartName);
                }
            }
            catch (Exception)
            {
                MCManagerClass.ShowError("Unable to open axis configuration window", Window);
            }
        }

        public ICommand DeleteChannelCommand { get; private set; }
        /// <summary>
        /// Removes one channel from the list. In monitoring mode the entries are not remapped here;
        /// they are remapped at the next start.
        /// </summary>
        public void OnDeleteChannel(object arg)
        {
            try
            {
                if (arg != null)
                {
                    IScopeChannel deletingChannel = (IScopeChannel)arg;
                    // Removing a channel that is not in the list does nothing.
                    _channels.Remove(deletingChannel);

                    // Export is enabled only while channels remain; deleting the last channel
                    // leaves the flag as it was.
                    if (this.Channels.Count > 0)
                    {
                        this.ExportEnabled = true;
                    }
                }
            }
            catch (Exception)
            {
                MCManagerClass.ShowError("Unable to delete channel", Window);
            }
        }

        public ICommand DeleteAllChannelsCommand { get; private set; }
        /// <summary>
        /// Empties the channel list and turns export off.
        /// </summary>
        public void OnDeleteAllChannels(object arg)
        {
            try
            {
                _channels.Clear();

                // In monitoring mode the device entries are remapped so the removed channels no
                // longer occupy them.
                if(_scopeMode == ScopeModes.Monitoring)
                    this.MapMonitoringChannels();

                OnPropertyChanged("Channels");

                ExportEnabled = false;
            }
            catch (Exception)
            {
                MCManagerClass.ShowError("Unable to delete channels", Window);
            }
        }

        public ICommand ClearAllChannelsCommand { get; private set; }
        /// <summary>
        /// Clears the points but keeps the channels. InitChart then resets limits and zoom and
        /// clears the points a second time.
        /// </summary>
        public void OnClearAllChannels(object arg)
        {
            try
            {
                foreach (IScopeChannel channel in _channels)
                {
                    channel.ChartPoints.Clear();
                }
                OnPropertyChanged("Channels");

                InitChart();
            }
            catch (Exception)
            {
                MCManagerClass.ShowError("Unable to clear channels", Window);
            }
        }

        public ICommand StartTimerCommand { get; private set; }
        /// <summary>
        /// Export is turned off at start and turned back on by the worker-completed handlers.
        /// </summary>
        public void OnStartTimer(object arg)
        {
            try
            {
                ExportEnabled = false;

                if (this._scopeMode == ScopeModes.Polling)
                {
                    StartPolling();
                }
                else if (this._scopeMode == ScopeModes.Monitoring)
                {
                    StartMonitoring();
                }
            }
            catch (Exception Ex)
            {
                // Errors from starting are shown without an owner window.
                MCManagerClass.ShowError(Ex.Message);
            }
        }

        /// <summary>
        /// Resets the chart, hands each channel the rescale command, pushes channels and state,
        /// switches the buttons to running and starts the polling worker.
        /// </summary>
        private void StartPolling()
        {
            // The label is set and pushed even when there are no channels to poll.
            _sXAxislabel = "Time (s)";
            CallChartViewDelegate(ChartDelegates.SetXAxisLabel);

            // Polling with no channels does nothing, and the buttons stay as they are.
            if (_channels.Count > 0)
            {
                InitChart();
                SetChannelsRescaleCommand();
                CallChartViewDelegate(ChartDelegates.UpdateChannels);
                CallChartViewDelegate(ChartDelegates.ScopeStateChanged);
                StartEnabled = false;
                StopEnabled = true;

                // Preparing lasts for the whole polling run. The polling loop never changes the
                // state, and only its completion handler sets it back to IDLE.
                this.ScopeState = ScopeState.Preparing;

                // A worker that is still stopping is not restarted; the buttons show running but
                // no new run begins.
                if (!_bWorkerScopePolling.IsBusy)
                {
                    _bWorkerScopePolling.RunWorkerAsync();
                }
            }
        }

        /// <summary>
        /// Prepares and starts a monitoring capture. It remaps the entries, computes the sample
        /// limit, relabels Motion units, sets the millisecond label and clears the points, then
        /// starts the device before the worker that waits on it.
        /// </summary>
        private void StartMonitoring()
        {
            // Entries are remapped from the current list before each run, so device entries always
            // follow the channel order.
            this.MapMonitoringChannels();
            // Computed from the enabled channels' sample counts and the monitoring time, then
            // pushed to the views.
            this.UpdateMaxNumberOfSamples();

            UpdateMotionRegistersUnit();
            
            _sXAxislabel = "Time (ms)";
            CallChartViewDelegate(ChartDelegates.SetXAxisLabel);

            StartEnabled = false;
            StopEnabled = true;
            
            // Old points are cleared so the new capture starts from an empty chart.
            ClearChannelsPoints();
            
            SetChannelsRescaleCommand();
            CallChartViewDelegate(ChartDelegates.UpdateChannels);
            CallChartViewDelegate(ChartDelegates.ScopeStateChanged);

            // The X range is reset to 0–10 before the device starts.
            _decMinX = 0;
            _decMaxX = 10;
            CallChartViewDelegate(ChartDelegates.SetXLimits);

            // The device capture is started before the worker that waits for it.
            this._monitoring.RunAsync();

            if (!_bWorkerScopeMonitoring.IsBusy)
            {
                _bWorkerScopeMonitoring.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Entries 1 to 4 are unmapped, then the channels are mapped in list order starting at
        /// entry 1. The result loop reads entry n into _channels[n - 1], so the list order must not
        /// change between mapping and reading.
        /// </summary>
        private void MapMonitoringChannels()
        {
            // All four entries are unmapped whatever the list size, so entries left over from a
            // longer list are freed.
            this._monitoring.UnmapRegisterFromEntry(1);
            this._monitoring.UnmapRegisterFromEntry(2);
            this._monitoring.UnmapRegisterFromEntry(3);
            this._monitoring.UnmapRegisterFromEntry(4);

            byte entry = 1;
            // Every item is cast to MonitorChannel, so a list holding any other channel type
            // throws here.
            foreach (MonitorChannel channel in this._channels)
            {
                // The index text is turned into a 32-bit number and the subindex into an 8-bit
                // number for the register address.
                MCLIB_NET.Register register = new MCLIB_NET.Register();
                register.address = new MCLIB_NET.Address()
                {
                    index = DataConverter.getNumericValueU32(channel.Index),
                    subIndex = DataConverter.getNumericValueU8(channel.SubIndex)
                };

                // Each entry gets the channel's register address, data size, sample count and
                // enabled flag.
                register.dataSize = AddMonitorChannelViewModel.GetDataSizeManagedFromDataType(channel.Object.DataType);

                this._monitoring.MapRegisterToEntry(entry, register);
                this._monitoring.SetNumberOfSamplesForEntry(entry, channel.NumberOfSamples);
                this._monitoring.SetEnableForEntry(entry, channel.ChannelEnabled);

                // The entry is a byte that counts up from 1, one per channel.
                ++entry;
            }
        }

        /// <summary>
        /// Switches deletion on for every channel in the current list. It does nothing when the
        /// list is null.
        /// </summary>
        private void EnableChannelsDeletion()
        {
            if (_channels != null)
            {
                foreach (IScopeChannel channel in this.Channels)
                {
                    channel.DeleteEnabled = true;
                }
            }
        }

        public ICommand StopTimerCommand { get; private set; }
        /// <summary>
        /// Called by the Stop button, by ScopeMode on a real mode change and by OnWindowClosed.
        /// </summary>
        public void OnStopTimer(object arg)
        {
            // Stopping only asks the worker to cancel; the workers finish on their own and then
            // reset the state.
            if (this._scopeMode == ScopeModes.Polling)
            {
                if (_bWorkerScopePolling.WorkerSupportsCancellation)
                {
                    _bWorkerScopePolling.CancelAsync();
                }
            }
            else if (this._scopeMode == ScopeModes.Monitoring)
            {
                // In monitoring the device capture is stopped before cancelling the worker, so the
                // wait loop sees its state change.
                this._monitoring.Stop();

                if (_bWorkerScopeMonitoring.WorkerSupportsCancellation)
                {
                    _bWorkerScopeMonitoring.CancelAsync();
                }
            }

            // Buttons return to idle at once, without waiting for the worker to finish.
            StartEnabled = true;
            StopEnabled = false;
        }

        public ICommand CloseCommand { get; private set; }
        /// <summary>
        /// Window must already be set when this command runs.
        /// </summary>
        public void OnClose(object arg)
        {
            Window.Close();
        }

        public ICommand ExportChannelsCommand { get; private set; }
        /// <summary>
        /// Asks for a CSV path and writes every channel's points to it. A cancelled dialog writes
        /// nothing.
        /// </summary>
        public void OnExportChannels(object arg)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            // Offers "channels_data" with a .csv extension and a CSV-only filter.
            sfd.FileName = "channels_data";
            sfd.DefaultExt = ".csv";
            sfd.Filter = "Comma-Separated Values (.csv)|*.csv";
            Nullable<bool> retVal = sfd.ShowDialog();

            if (retVal == true)
            {
                try
                {
                    // The chosen path is split at backslashes and rejoined, so the folder keeps
                    // its trailing backslash and the name is the last part.
                    String[] fileNamePath = sfd.FileName.Split(new char[] {'\\'});
                    String sFilePath = "";
                    for (int i = 0; i < fileNamePath.Length - 1; ++i)
                    {
                        sFilePath += fileNamePath[i] + '\\';
                    }
                    // Example: a path "folder\run.csv" gives the folder part "folder\" and the
                    // name "run.csv", which ExportChannelsToFile joins back together.
                    String sFileName = fileNamePath[fileNamePath.Length - 1];

                    ExportChannelsToFile(sFilePath, sFileName);
                }
                catch (Exception Ex)
                {
                    // Errors while building or writing the file are shown under an "Export
                    // channels" title.
                    MCManagerClass.ShowError("Export channels", Ex.Message, Window);
                }
            }
        }

        /// <summary>
        /// Restores charts 1 to 4 from the saved flags, setting each toggle and creating or showing
        /// its pane.
        /// </summary>
        internal void InitCharts(RadToggleButton Chart1Switch, RadToggleButton Chart2Switch, RadToggleButton Chart3Switch, RadToggleButton Chart4Switch)
        {
            // Each toggle is set before its chart is created or shown, so the button matches the
            // pane.
            Chart1Switch.IsChecked = _bChart1Enabled;

            ChartSelection sel = new ChartSelection();
            sel.ChartNumber = "1";
            sel.IsActive = _bChart1Enabled;
            // On the first call OnNewChart creates the pane. Later calls with the same number only
            // show or hide it.
            OnNewChart(sel);

            Chart2Switch.IsChecked = _bChart2Enabled;

            ChartSelection sel2 = new ChartSelection();
            sel2.ChartNumber = "2";
            sel2.IsActive = _bChart2Enabled;
            OnNewChart(sel2);


            Chart3Switch.IsChecked = _bChart3Enabled;

            ChartSelection sel3 = new ChartSelection();
            sel3.ChartNumber = "3";
            sel3.IsActive = _bChart3Enabled;
            OnNewChart(sel3);


            Chart4Switch.IsChecked = _bChart4Enabled;

            ChartSelection sel4 = new ChartSelection();
            sel4.ChartNumber = "4";
            sel4.IsActive = _bChart4Enabled;
            OnNewChart(sel4);
        }

        /// <summary>
        /// Resets the X range to 0–10, the chart time to 0 and the zoom to the full range, then
        /// clears every channel's points.
        /// </summary>
        private void InitChart()
        {
            _decMinX = 0;
            _decMaxX = 10;
            // Pushes happen at once. With no views registered they do nothing, and the fields keep
            // the values for later pushes.
            CallChartViewDelegate(ChartDelegates.SetXLimits);

            _dChartTime = 0;
            _dPanZoomStart = 0;
            _dPanZoomStop = 1;
            CallChartViewDelegate(ChartDelegates.SetZoomBarSelectionStart);
            CallChartViewDelegate(ChartDelegates.SetZoomBarSelectionEnd);

            ClearChannelsPoints();
        }

        /// <summary>
        /// Clears every channel's points and raises Channels. The change is raised even when the
        /// list is null.
        /// </summary>
        private void ClearChannelsPoints()
        {
            if (_channels != null)
            {
                foreach (IScopeChannel channel in _channels)
                {
                    channel.ChartPoints.Clear();
                }
            }
            OnPropertyChanged("Channels");
        }

        /// <summary>
        /// Errors such as a channel index past the list end are swallowed, so that point is lost.
        /// </summary>
        private void AddPointToChart(int i32ChannelNumber, ScopeChartPoint point)
        {
            try
            {
                // When the new value equals the last two stored values, the last one is dropped
                // before adding, so a flat run keeps only its first and latest point. Example:
                // values 5, 5, 5, 5 end up stored as two points, the first 5 and the newest 5.
                if (_channels.ElementAt(i32ChannelNumber).ChartPoints.Count > 1)
                {
                    if (_channels.ElementAt(i32ChannelNumber).ChartPoints.ElementAt(_channels.ElementAt(i32ChannelNumber).ChartPoints.Count - 2).Value == point.Value)
                    {
                        if (_channels.ElementAt(i32ChannelNumber).ChartPoints.ElementAt(_channels.ElementAt(i32ChannelNumber).ChartPoints.Count - 1).Value == point.Value)
                        {
                            _channels.ElementAt(i32ChannelNumber).ChartPoints.RemoveAt(_channels.ElementAt(i32ChannelNumber).ChartPoints.Count - 1);
                        }
                    }
                }
                // The new point is always added after the check, so a run of equal values keeps
                // its first and newest point.
                _channels.ElementAt(i32ChannelNumber).ChartPoints.Add(point);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Appends a batch of points to one channel. A channel number past the end of the list is
        /// ignored by the catch.
        /// </summary>
        private void AddPointsToChart(int i32ChannelNumber, List<ScopeChartPoint> points)
        {
            try
            {
                _channels.ElementAt(i32ChannelNumber).ChartPoints.AddRange(points);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Resumes chart point notifications on every channel. The polling loop calls it at the end
        /// of each round on the UI thread.
        /// </summary>
        private void ResumeNotifications()
        {
            for (int idx = 0; idx < _channels.Count; ++idx)
            {
                _channels.ElementAt(idx).ChartPoints.ResumeNotifications();
            }
        }

        /// <summary>
        /// Suspends chart point notifications on every channel. It is called at the start of each
        /// polling round, before the reads.
        /// </summary>
        private void SuspendNotifications()
        {
            for (int idx = 0; idx < _channels.Count; ++idx)
            {
                _channels.ElementAt(idx).ChartPoints.SuspendNotifications();
            }
        }

        /// <summary>
        /// The sample limit is the largest sample count of any enabled channel, capped by the
        /// number of time values up to the monitoring time. Example: time values 0, 0.5, 1.0, 1.5
        /// with MonitoringTime 1.0 count 3; with a channel of 1400 samples the limit is 3.
        /// </summary>
        private void UpdateMaxNumberOfSamples()
        {
            // Starts from 0, so with no enabled channels the limit stays 0 whatever the time
            // values are.
            _maxNumberOfSamples = 0;

            List<double> timeValues = this._monitoring.GetTimeValues();

            for (int i = 0; i < this._channels.Count; ++i)
            {
                if (this._channels[i].ChannelEnabled)
                {
                    // Each enabled item is cast to MonitorChannel to read its sample count.
                    _maxNumberOfSamples = Math.Max(_maxNumberOfSamples, (int)((MonitorChannel)this._channels[i]).NumberOfSamples);
                }
            }

            int maxNumberOfSamples = 0;

            // Counting stops at the first time above the monitoring time, so the time values are
            // taken as rising.
            for(int i = 0; i < timeValues.Count; ++i)
            {
                if (this._monitoringModeSettings.MonitoringTime < timeValues[i])
                    break;

                ++maxNumberOfSamples;
            }

            _maxNumberOfSamples = Math.Min(_maxNumberOfSamples, maxNumberOfSamples);

            CallChartViewDelegate(ChartDelegates.SetMaxNumberOfSamples);
        }

        /// <summary>
        /// The number of data rows in the export is the longest channel; shorter channels leave
        /// empty cells.
        /// </summary>
        private int GetMaxChannelPoints()
        {
            int iMaxSize = 0;
            foreach (IScopeChannel channel in Channels)
            {
                if (channel.ChartPoints.Count > iMaxSize)
                {
                    iMaxSize = channel.ChartPoints.Count;
                }
            }
            return iMaxSize;
        }

        /// <summary>
        /// Each channel gets the command so it can ask the charts to rescale.
        /// </summary>
        private void SetChannelsRescaleCommand()
        {
            for (int i = 0; i < Channels.Count; ++i)
            {
                _channels.ElementAt(i).CallChartViewDelegateCommand = CallChartViewDelegateCommand;
            }
        }

        /// <summary>
        /// All hidden gives true and none hidden gives false, matching how UpdateSelectedValues
        /// applies the value; a mix gives null. With no channels both flags stay true and the
        /// result is true.
        /// </summary>
        internal void UpdateAllSelected()
        {
            bool bAllSelected = true;
            bool bAllDeselected = true;
            foreach (IScopeChannel tmpChannel in Channels)
            {
                // A channel counts as selected when it is hidden, matching how
                // UpdateSelectedValues applies true.
                if (!tmpChannel.IsHidden)
                {
                    bAllSelected = false;
                }
                if (tmpChannel.IsHidden)
                {
                    bAllDeselected = false;
                }
            }

            if (bAllSelected)
            {
                this.AllChannelsSelected = true;
            }
            else if (bAllDeselected)
            {
                this.AllChannelsSelected = false;
            }
            else
            {
                this.AllChannelsSelected = null;
            }
        }

        /// <summary>
        /// Applies a non-null select-all value to every channel's hidden flag. Null changes
        /// nothing.
        /// </summary>
        private void UpdateSelectedValues(Boolean? bValue)
        {
            if (bValue != null)
            {
                bool bIsHidden = bValue.Value;
                foreach (IScopeChannel tmpChannel in Channels)
                {
                    tmpChannel.IsHidden = bIsHidden;
                }
            }
        }

        /// <summary>
        /// Only an OperationMode change is acted on. Other motion setting changes are ignored.
        /// </summary>
        private void MotionSettings_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "OperationMode")
            {
                UpdateMotionRegistersUnit();
            }
        }

        /// <summary>
        /// Only the units label of Motion channels is changed here; the stored points are not
        /// converted.
        /// </summary>
        private void UpdateMotionRegistersUnit()
        {
            if (_channels != null)
            {
                for (int i = 0; i < _channels.Count; ++i)
                {
                    if (_channels.ElementAt(i).Type == RegisterType.Motion)
                    {
                        // Each mode group has its own units; any mode not listed gets "Duty".
                        switch (this._myMC.ConfigHelperSync.MotionSettings.OperationMode)
                        {
                            case OperationMode.ProfilePosition:
                            case OperationMode.InterpolatedPosition:
                            case OperationMode.CyclicSyncPosition:
                                _channels.ElementAt(i).Units = PositionUnits;
                                break;
                            case OperationMode.ProfileVelocity:
                            case OperationMode.CyclicSyncVelocity:
                                _channels.ElementAt(i).Units = VelocityUnits;
                                break;
                            case OperationMode.ProfileTorque:
                            case OperationMode.CyclicSyncTorque:
                                _channels.ElementAt(i).Units = TorqueUnits;
                                break;
                            default:
                                _channels.ElementAt(i).Units = "Duty";
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the object or its synchronised value is missing, and for data types
        /// not listed here, so the chart shows a gap at that time.
        /// </summary>
        private Decimal? ConvertValueToDecimal(MCObject tmpObj, RegisterType regType)
        {
            if (tmpObj == null) return null;
            if (tmpObj.SyncValue == null) return null;

            DataTypeValue type = tmpObj.DataType;
            switch (type)
            {
                case DataTypeValue.UNSIGNED8:
                case DataTypeValue.UNSIGNED16:
                case DataTypeValue.UNSIGNED32:
                case DataTypeValue.UNSIGNED64:
                {
                    // The four unsigned types share one path and are read into a 64-bit unsigned
                    // value.
                    UInt64 u64Aux;
                    // SyncValue is parsed as hexadecimal when Value has a "0x" prefix, and as
                    // decimal otherwise.
                    if (tmpObj.Value.StartsWith("0x"))
                    {
                        u64Aux = Convert.ToUInt64(tmpObj.SyncValue, 16);
                    }
                    else
                    {
                        u64Aux = Convert.ToUInt64(tmpObj.SyncValue);
                    }

                    Double dAux = 0;

                    switch (regType)
                    {
                        case RegisterType.Position:
                            // The register type picks the unit conversion. Regular and unknown
                            // types keep the raw number.
                            dAux = _myMC.UnitsConverter.positionNativeToUser((Double)u64Aux, PositionUnits);
                            break;
                        case RegisterType.Velocity:
                            dAux = _myMC.UnitsConverter.velocityNativeToUser((Double)u64Aux, VelocityUnits);
                            break;
                        case RegisterType.Acceleration:
                            dAux = _myMC.UnitsConverter.accelerationNativeToUser((Double)u64Aux, AccelerationUnits);
                            break;
                        case RegisterType.Torque:
                            dAux = _myMC.UnitsConverter.torqueNativeToUser((Double)u64Aux, TorqueUnits);
                            break;
                        // Current values are scaled by the rated current read at the start of the
                        // polling run.
                        case RegisterType.Current:
                            dAux = _myMC.UnitsConverter.currentRatedToValue((Double)u64Aux, _u32RatedCurrentValue);
                            break;
                        case RegisterType.Motion:
                            if (SettingsMotion.IsPositionOperationMode(this._myMC.ConfigHelperSync.MotionSettings.OperationMode))
                            {
                                dAux = _myMC.UnitsConverter.positionNativeToUser((Double)u64Aux, PositionUnits);
                            }
                            else if (SettingsMotion.IsVelocityOperationMode(this._myMC.ConfigHelperSync.MotionSettings.OperationMode))
                            {
                                dAux = _myMC.UnitsConverter.velocityNativeToUser((Double)u64Aux, VelocityUnits);
                            }
                            else if (SettingsMotion.IsTorqueOperationMode(this._myMC.ConfigHelperSync.MotionSettings.OperationMode))
                            {
                                dAux = _myMC.UnitsConverter.torqueNativeToUser((Double)u64Aux, TorqueUnits);
                            }
                            else
                            {
                                dAux = (Double)u64Aux;
                            }
                            break;
                        case RegisterType.Regular:
                        default:
                            dAux = (Double)u64Aux;
                            break;
                    }
                    // Convert.ToDecimal throws for doubles outside the decimal range or NaN.
                    return Convert.ToDecimal(dAux);
                }
                // Signed 8-bit values follow the same conversions. Example: the hex text "80"
                // parses to -128, and any text outside the signed 8-bit range makes Convert throw.
                case DataTypeValue.INTEGER8:
                {
                    SByte i8Aux;
                    if (tmpObj.Value.StartsWith("0x"))
                    {
                        i8Aux = Convert.ToSByte(tmpObj.SyncValue, 16);
                    }
                    else
                    {
                        i8Aux = Convert.ToSByte(tmpObj.SyncValue);
                    }

                    Double dAux = 0;

                    switch (regType)
                    {
                        case RegisterType.Position:
                            dAux = _myMC.UnitsConverter.positionNativeToUser((Double)i8Aux, PositionUnits);
                            break;
                        case RegisterType.Velocity:
                            dAux = _myMC.UnitsConverter.velocityNativeToUser((Double)i8Aux, VelocityUnits);
                            break;
                        case RegisterType.Acceleration:
                            dAux = _myMC.UnitsConverter.accelerationNativeToUser((Double)i8Aux, AccelerationUnits);
                            break;
                        case RegisterType.Torque:
                            dAux = _myMC.UnitsConverter.torqueNativeToUser((Double)i8Aux, TorqueUnits);
                            break;
                        case RegisterType.Current:
                            dAux = _myMC.UnitsConverter.currentRatedToValue((Double)i8Aux, _u32RatedCurrentValue);
                            break;
                        case RegisterType.Motion:
                            if (SettingsMotion.IsPositionOperationMode(this._myMC.ConfigHelperSync.MotionSettings.OperationMode))
                            {
                                dAux = _myMC.UnitsConverter.positionNativeToUser((Double)i8Aux, PositionUnits);
                            }
                            else if (SettingsMotion.IsVelocityOperationMode(this._myMC.ConfigHelperSync.MotionSettings.OperationMode))
                            {
                                dAux = _myMC.UnitsConverter.velocityNativeToUser((Double)i8Aux, VelocityUnits);
                            }
                            else if (SettingsMotion.IsTorqueOperationMode(this._myMC.ConfigHelperSync.MotionSettings.OperationMode))
                            {
                                dAux = _myMC.UnitsConverter.torqueNativeToUser((Double)i8Aux, TorqueUnits);
                            }
                            else
                            {
                                dAux = (Double)i8Aux;
                            }
                            break;
                        case RegisterType.Regular:
                        default:
                            dAux = (Double)i8Aux;
                            break;
                    }
                    return Convert.ToDecimal(dAux);
                }
                // Signed 16-bit path. Example: the hex text "FFFF" parses to -1, so negative
                // values come out with the right sign.
                case DataTypeValue.INTEGER16:
                {
                    Int16 i16Aux;
                    if (tmpObj.Value.StartsWith("0x"))
                    {
                        i16Aux = Convert.ToInt16(tmpObj.SyncValue, 16);
                    }
                    else
                    {
                        i16Aux = Convert.ToInt16(tmpObj.SyncValue);
                    }

                    Double dAux = 0;

                    switch (regType)
                    {
                        case RegisterType.Position:
                            dAux = _myMC.UnitsConverter.positionNativeToUser((Double)i16Aux, PositionUnits);
                            break;
                        case RegisterType.Velocity:
                            dAux = _myMC.UnitsConverter.velocityNativeToUser((Double)i16Aux, VelocityUnits);
                            break;
                        case RegisterType.Acceleration:
                            dAux = _myMC.UnitsConverter.accelerationNativeToUser((Double)i16Aux, AccelerationUnits);
                            break;
                        case RegisterType.Torque:
                            dAux = _myMC.UnitsConverter.torqueNativeToUser((Double)i16Aux, TorqueUnits);
                            break;
                        case RegisterType.Current:
                            dAux = _myMC.UnitsConverter.currentRatedToValue((Double)i16Aux, _u32RatedCurrentValue);
                            break;
                        case RegisterType.Motion:
                            if (SettingsMotion.IsPositionOperationMode(this._myMC.ConfigHelperSync.MotionSettings.OperationMode))
                            {
                                dAux = _myMC.UnitsConverter.positionNativeToUser((Double)i16Aux, PositionUnits);
                            }
                            else if (SettingsMotion.IsVelocityOperationMode(this._myMC.ConfigHelperSync.MotionSettings.OperationMode))
                            {
                                dAux = _myMC.UnitsConverter.velocityNativeToUser((Double)i16Aux, VelocityUnits);
                            }
                            else if (SettingsMotion.IsTorqueOperationMode(this._myMC.ConfigHelperSync.MotionSettings.OperationMode))
                            {
                                dAux = _myMC.UnitsConverter.torqueNativeToUser((Double)i16Aux, TorqueUnits);
                            }
                            else
                            {
                                dAux = (Double)i16Aux;
                            }
                            break;
                        case RegisterType.Regular:
                        default:
                            dAux = (Double)i16Aux;
                            break;
                    }
                    return Convert.ToDecimal(dAux);
                }
                // Signed 32-bit path. Example: the hex text "FFFFFFFE" parses to -2.
                case DataTypeValue.INTEGER32:
                {
                    Int32 i32Aux;
                    if (tmpObj.Value.StartsWith("0x"))
                    {
                        i32Aux = Convert.ToInt32(tmpObj.SyncValue, 16);
                    }
                    else
                    {
                        i32Aux = Convert.ToInt32(tmpObj.SyncValue);
                    }

                    Double dAux = 0;

                    switch (regType)
                    {
                        case RegisterType.Position:
                            dAux = _myMC.UnitsConverter.positionNativeToUser((Double)i32Aux, PositionUnits);
                            break;
                        case RegisterType.Velocity:
                            dAux = _myMC.UnitsConverter.velocityNativeToUser((Double)i32Aux, VelocityUnits);
                            break;
                        case RegisterType.Acceleration:
                            dAux = _myMC.UnitsConverter.accelerationNativeToUser((Double)i32Aux, AccelerationUnits);
                            break;
                        case RegisterType.Torque:
                            dAux = _myMC.UnitsConverter.torqueNativeToUser((Double)i32Aux, TorqueUnits);
                            break;
                        case RegisterType.Current:
                            dAux = _myMC.UnitsConverter.currentRatedToValue((Double)i32Aux, _u32RatedCurrentValue);
                            break;
                        case RegisterType.Motion:
                            if (SettingsMotion.IsPositionOperationMode(this._myMC.ConfigHelperSync.MotionSettings.OperationMode))
                            {
                                dAux = _myMC.UnitsConverter.positionNativeToUser((Double)i32Aux, PositionUnits);
                            }
                            else if (SettingsMotion.IsVelocityOperationMode(this._myMC.ConfigHelperSync.MotionSettings.OperationMode))
                            {
                                dAux = _myMC.UnitsConverter.velocityNativeToUser((Double)i32Aux, VelocityUnits);
                            }
                            else if (SettingsMotion.IsTorqueOperationMode(this._myMC.ConfigHelperSync.MotionSettings.OperationMode))
                            {
                                dAux = _myMC.UnitsConverter.torqueNativeToUser((Double)i32Aux, TorqueUnits);
                            }
                            else
                            {
                                dAux = (Double)i32Aux;
                            }
                            break;
                        case RegisterType.Regular:
                        default:
                            dAux = (Double)i32Aux;
                            break;
                    }
                    return Convert.ToDecimal(dAux);
                }
                // Signed 64-bit path, with the same hex and decimal parsing as the other widths.
                case DataTypeValue.INTEGER64:
                {
                    Int64 i64Aux;
                    if (tmpObj.Value.StartsWith("0x"))
                    {
                        i64Aux = Convert.ToInt64(tmpObj.SyncValue, 16);
                    }
                    else
                    {
                        i64Aux = Convert.ToInt64(tmpObj.SyncValue);
                    }

                    Double dAux = 0;

                    switch (regType)
                    {
                        case RegisterType.Position:
                            dAux = _myMC.UnitsConverter.positionNativeToUser((Double)i64Aux, PositionUnits);
                            break;
                        case RegisterType.Velocity:
                            dAux = _myMC.UnitsConverter.velocityNativeToUser((Double)i64Aux, VelocityUnits);
                            break;
                        case RegisterType.Acceleration:
                            dAux = _myMC.UnitsConverter.accelerationNativeToUser((Double)i64Aux, AccelerationUnits);
                            break;
                        case RegisterType.Torque:
                            dAux = _myMC.UnitsConverter.torqueNativeToUser((Double)i64Aux, TorqueUnits);
                            break;
                        case RegisterType.Current:
                            dAux = _myMC.UnitsConverter.currentRatedToValue((Double)i64Aux, _u32RatedCurrentValue);
                            break;
                        case RegisterType.Motion:
                            if (SettingsMotion.IsPositionOperationMode(this._myMC.ConfigHelperSync.MotionSettings.OperationMode))
                            {
                                dAux = _myMC.UnitsConverter.positionNativeToUser((Double)i64Aux, PositionUnits);
                            }
                            else if (SettingsMotion.IsVelocityOperationMode(this._myMC.ConfigHelperSync.MotionSettings.OperationMode))
                            {
                                dAux = _myMC.UnitsConverter.velocityNativeToUser((Double)i64Aux, VelocityUnits);
                            }
                            else if (SettingsMotion.IsTorqueOperationMode(this._myMC.ConfigHelperSync.MotionSettings.OperationMode))
                            {
                                dAux = _myMC.UnitsConverter.torqueNativeToUser((Double)i64Aux, TorqueUnits);
                            }
                            else
                            {
                                dAux = (Double)i64Aux;
                            }
                            break;
                        case RegisterType.Regular:
                        default:
                            dAux = (Double)i64Aux;
                            break;
                    }
                    return Convert.ToDecimal(dAux);
                }
                default:
                    break;
            }
            // Reached for any data type not listed above. The missing value becomes a gap in the
            // chart.
            return null;
        }

        /// <summary>
        /// Converts a raw 32-bit position to user units rounded to 2 decimals; with no converter
        /// the raw value is returned.
        /// </summary>
        private Double convertPositionToUser(String position)
        {
            Int32 tmp = DataConverter.getNumericValue32(position);
            return Math.Round((_myMC.UnitsConverter != null ? _myMC.UnitsConverter.positionNativeToUser(tmp, PositionUnits) : (Double)tmp), 2);
        }

        /// <summary>
        /// Velocity from raw text: parsed as a signed 32-bit number, then converted and rounded to
        /// 2 decimals.
        /// </summary>
        private Double convertVelocityToUser(String velocity)
        {
            return convertVelocityToUser(DataConverter.getNumericValue32(velocity));
        }

        /// <summary>
        /// Falls back to the unconverted value, still rounded to 2 decimals, when there is no
        /// converter.
        /// </summary>
        private Double convertVelocityToUser(Double velocity)
        {
            return Math.Round((_myMC.UnitsConverter != null ? _myMC.UnitsConverter.velocityNativeToUser(velocity, VelocityUnits) : velocity), 2);
        }

        /// <summary>
        /// Torque from raw text. It is rounded to 2 decimals only when the converter exists;
        /// otherwise the raw number is returned unrounded.
        /// </summary>
        private Double convertTorqueToUser(String sValue)
        {
            Double tmp = (Double)DataConverter.getNumericValue32(sValue);
            if (_myMC.UnitsConverter != null)
            {
                tmp = _myMC.UnitsConverter.torqueNativeToUser(tmp, TorqueUnits);
                return Math.Round(tmp, 2);
            }
            return tmp;
        }

        /// <summary>
        /// Converts a torque from user units back to native, rounded to the nearest integer.
        /// </summary>
        private int convertTorqueToNative(String sValue)
        {
            Double tmp = DataConverter.getNumericValue32(sValue);
            if (_myMC.UnitsConverter != null)
            {
                tmp = _myMC.UnitsConverter.torqueUserToNative(tmp, TorqueUnits);
            }
            return (int)Math.Round(tmp);
        }

        /// <summary>
        /// Polling loop on the worker thread. It reads each register channel, time-stamps the read
        /// from a stopwatch and hands the values to the UI thread to be converted and plotted, then
        /// slides the X window. It runs until cancelled, and an error outside a round shows a
        /// message and ends the run.
        /// </summary>
        private void WorkerPollingDoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            try
            {
                // Stopwatch ticks are turned into time with Stopwatch.Frequency, the number of
                // ticks per second.
                System.Diagnostics.Stopwatch s = System.Diagnostics.Stopwatch.StartNew();
                Int64 lastTime = s.ElapsedTicks;

                // The rated current is read once per polling run and kept in a field; Current-type
                // channels are scaled with it in ConvertValueToDecimal.
                MCObject ratedCurrentObj = this._myMC.getObjectByIndex("0x6075", "0x0");
                // The rated current object is read from the drive over the network, so each run
                // uses the value the drive holds at its start.
                ratedCurrentObj = this._myMC.readMCObjectFromNetwork(ratedCurrentObj);
                _u32RatedCurrentValue = DataConverter.getNumericValueU32(ratedCurrentObj.Value);

                // Motion channel units are relabelled from the worker thread before the first
                // round.
                UpdateMotionRegistersUnit();

                while (true)
                {
                    // Cancellation is checked once per loop pass, so a round already in progress
                    // completes before the loop stops.
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        break;
                    }
                    Int64 now = s.ElapsedTicks;
                    // Example: 5,000 ticks at a frequency of 10,000,000 per second gives 0.5 ms.
                    Double elapsed = (Double)(now - lastTime)
                                  / System.Diagnostics.Stopwatch.Frequency
                                  * 1000; //milliseconds

                    // A sample is taken when the sample period in milliseconds has passed, or when
                    // the first channel has no points yet, so a new run plots its first point at
                    // once without waiting a whole period.
                    if (elapsed > _pollingModeSettings.SampleRate ||
                        _channels.Count > 0 && _channels[0] != null && _channels[0].ChartPoints == null ||
                        _channels.Count > 0 && _channels[0] != null && _channels[0].ChartPoints.Count == 0)
                    {
                        try
                        {
                            // Notifications are suspended before the round and resumed after it,
                            // so the chart redraws once per round rather than once per added
                            // point.
                            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                            {
                                SuspendNotifications();
                            }));

                            // Each read is recorded with its channel number, object, time and
                            // type. All of them are then plotted in one dispatcher call.
                            var pointsToAddInfo = new List<Tuple<int, MCObject, double, RegisterType>>();


                            for (int i = 0; i < _channels.Count; ++i)
                            {
                                // Only register channels are read. Channels of any other type get
                                // no points while polling.
                                if (_channels.ElementAt(i).ChannelType == "_REGISTER_")
                                {
                                    MCObject newRegisterObj = ((ScopeRegisterChannel)_channels.ElementAt(i)).Object;
                                    RegisterType tmpRegType = ((ScopeRegisterChannel)_channels.ElementAt(i)).Type;

                                    if (newRegisterObj != null)
                                    {
                                        // Each read is a separate network round trip, so a round
                                        // over many channels takes longer and the time stamps
                                        // within it spread further apart.
                                        MCObject tmpObj = this._myMC.readMCObjectFromNetwork(newRegisterObj);

                                        now = s.ElapsedTicks;

                                        // Time moves forward after every single register read, not
                                        // once per round, so each channel in the same round gets a
                                        // slightly later time stamp matching when its value was
                                        // actually read.
                                        _dChartTime += (Double)(now - lastTime) / System.Diagnostics.Stopwatch.Frequency;
                                        // Times are rounded to milliseconds (3 decimals) before
                                        // plotting; ConvertValueToDecimal runs later on the UI
                                        // thread, where the unit converter and point collections
                                        // are touched.
                                        pointsToAddInfo.Add(new Tuple<int, MCObject, double, RegisterType>(i, tmpObj, Math.Round(_dChartTime, 3), tmpRegType));

                                        // lastTime is reset after each read, so the next read adds
                                        // only its own delay; the chart time is the running sum of
                                        // these gaps, in seconds.
                                        lastTime = now;
                                    }
                                }
                            }

                            // Invoke blocks the worker until the UI thread has added the points,
                            // so a round never overlaps the plotting of the one before it.
                            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                            {
                                foreach (var tmp in pointsToAddInfo)
                                    AddPointToChart(tmp.Item1, new ScopeChartPoint(ConvertValueToDecimal(tmp.Item2, tmp.Item4), tmp.Item3));
                            }));

                            if (_channels.Count > 0)
                            {
                                // The time scale is used as a width in seconds, the same unit as
                                // the chart times.
                                double window_time = _pollingModeSettings.TimeScale;
                                // The scroll window follows channel 0 only; it relies on channel 0
                                // having at least one point after the round, or ElementAt(iMax -
                                // 1) throws and the outer catch drops the rest of this round.
                                int iMax = _channels.ElementAt(0).ChartPoints.Count;
                                Double currentTime = _channels.ElementAt(0).ChartPoints.ElementAt(iMax - 1).Time;

                                if (currentTime > window_time)
                                {
                                    // Once the first channel passes the time scale, the X maximum
                                    // moves one second past the newest point and the zoom bar
                                    // shows only the last TimeScale seconds. Example: TimeScale
                                    // 10, current time 25 gives maxx 26, minn 15 and a zoom start
                                    // of 15/26 ≈ 0.577.
                                    double maxx = currentTime + 1;
                                    double minn = currentTime - window_time;
                                    double start = minn / maxx;

                                    // Limits and zoom are changed on the UI thread, where the
                                    // chart callbacks run.
                                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                                    {
                                        _decMaxX = (decimal)maxx;
                                        CallChartViewDelegate(ChartDelegates.SetXLimits);
                                        _dPanZoomStart = start;
                                        _dPanZoomStop = 1;
                                        CallChartViewDelegate(ChartDelegates.SetZoomBarSelectionStart);
                                        CallChartViewDelegate(ChartDelegates.SetZoomBarSelectionEnd);
                                    }));
                                }
                                else
                                {
                                    // Until the scale is reached, the X range runs from the
                                    // current minimum to TimeScale with full zoom.
                                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                                    {
                                        _decMaxX = (decimal)window_time;
                                        CallChartViewDelegate(ChartDelegates.SetXLimits);
                                        _dPanZoomStart = 0;
                                        _dPanZoomStop = 1;
                                        CallChartViewDelegate(ChartDelegates.SetZoomBarSelectionStart);
                                        CallChartViewDelegate(ChartDelegates.SetZoomBarSelectionEnd);
                                    }));
                                }
                            }

                            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                            {
                                ResumeNotifications();
                            }));
                        }

                        catch (Exception)
                        {
                        }
                    }
                    else
                    {
                        // Sleep is capped at 2000 ms so CancellationPending is checked at least
                        // every two seconds. Example: SampleRate 5000 and 1000 ms elapsed gives
                        // 4000, so the loop sleeps 2000 and checks again.
                        int sleepingTime = Math.Max((int)_pollingModeSettings.SampleRate - (int)elapsed, 0);
                        if (sleepingTime > 2000)
                        {
                            Thread.Sleep(2000);
                        }
                        else
                        {
                            Thread.Sleep(sleepingTime);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                // An error outside a round, such as a failed rated current read, ends the worker.
                // It is shown on the UI thread with the scope window as owner.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    MCManagerClass.ShowError(Ex.Message, Window);
                }));
            }
        }

        /// <summary>
        /// Runs after the polling worker ends by cancellation or error. It enables export when
        /// channels exist and sets the state to idle; the Start and Stop buttons are not touched
        /// here.
        /// </summary>
        private void WorkerPollingWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
            {
                // Polling finishes only on cancellation or an error; export is enabled if any
                // channel exists.
                if (this.Channels.Count > 0)
                {
                    this.ExportEnabled = true;
                }
                
                this.ScopeState = ScopeState.IDLE;
            }));
        }

        /// <summary>
        /// Monitoring loop on the worker thread. It waits for each capture to complete while
        /// mirroring device states into ScopeState, then turns every entry's samples into chart
        /// points on the UI thread. It repeats after a delay while auto-rearm is on, and always
        /// ends by returning to idle with the arrow cursor.
        /// </summary>
        private void WorkerDoWorkMonitoring(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            try
            {
                MCObject ratedCurrentObj = this._myMC.getObjectByIndex("0x6075", "0x0");
                ratedCurrentObj = this._myMC.readMCObjectFromNetwork(ratedCurrentObj);
                // The rated current is held in a local for this run. The field used by polling is
                // not changed.
                UInt32 u32RatedCurrentValue = DataConverter.getNumericValueU32(ratedCurrentObj.Value);

                // The first round uses the capture started by StartMonitoring; later rounds wait
                // AutoRearmDelay ms and start the device again on the UI thread.
                bool bFirstTime = true;
                MCLIB_NET.EMonitoringStateManaged enuMonState;

                do
                {
                    if (!bFirstTime)
                    {
                        // The rearm pause sleeps on the worker thread, so the UI stays responsive
                        // during the delay.
                        Thread.Sleep((int)this.AutoRearmDelay);
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                        {
                            // Re-Start Monitoring
                            this._monitoring.RunAsync();
                        }));
                    }
                    else
                    {
                        bFirstTime = false;
                    }

                    try
                    {
                        // The state at the start of the wait counts as already reported, so only
                        // later changes call the status setters.
                        MCLIB_NET.EMonitoringStateManaged lastEnuMonState = this._monitoring.State;
                        // The loop polls the device state every millisecond and reports only
                        // changes, until the capture completes or the worker is cancelled.
                        while (lastEnuMonState != MCLIB_NET.EMonitoringStateManaged.Complete && !worker.CancellationPending)
                        {
                            enuMonState = this._monitoring.State;

                            if (enuMonState != lastEnuMonState)
                            {
                                // Only these three states change the display. Complete ends the
                                // wait loop, and other states are recorded without any call.
                                switch (enuMonState)
                                {
                                    case MCLIB_NET.EMonitoringStateManaged.Preparing:
                                        this.SetStatusPreparing();
                                        break;

                                    case MCLIB_NET.EMonitoringStateManaged.WaitingTrigger:
                                        this.SetStatusWaitingForTrigger();
                                        break;

                                    case MCLIB_NET.EMonitoringStateManaged.CollectingData:
                                        this.SetStatusCollectingData();
                                        break;
                                }

                                lastEnuMonState = enuMonState;
                            }

                            // A one-millisecond sleep keeps the wait loop from spinning the
                            // processor at full load.
                            Thread.Sleep(1);
                        }

                        // Results are converted and plotted on the UI thread, and skipped when a
                        // stop was requested.
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                        {
                            if (!worker.CancellationPending)
                            {
                                // The time values are shared by every entry.
                                List<double> lstTimeValues = this._monitoring.GetTimeValues();

                                _dPanZoomStart = 0;
                                _dPanZoomStop = 1;
                                CallChartViewDelegate(ChartDelegates.SetZoomBarSelectionStart);
                                CallChartViewDelegate(ChartDelegates.SetZoomBarSelectionEnd);

                                ClearChannelsPoints();

                                // index tracks the longest sample run across all entries, for the
                                // X limit below. entry follows the channel order from 1.
                                int index = 0;
                                byte entry = 1;

                                foreach (IScopeChannel channel in _channels)
                                {
                                    RadObservableCollection<ScopeChartPoint> chartPoints = new RadObservableCollection<ScopeChartPoint>();
                                    // Entries are read in channel order starting at entry 1,
                                    // matching MapMonitoringChannels.
                                    List<int> entryData = this._monitoring.GetSamplesForEntry(entry);

                                    int pointNumber = 1;
                                    for (int i = 0; i < entryData.Count; ++i)
                                    {
                                        double value = 0;
                                        // The type is read from _channels[entry - 1], the same
                                        // channel as the loop variable, since entry counts from 1
                                        // in list order.
                                        switch (_channels[entry - 1].Type)
                                        {
                                            case RegisterType.Position:
                                                value = _myMC.UnitsConverter.positionNativeToUser((Double)entryData[i], PositionUnits);
                                                break;
                                            case RegisterType.Velocity:
                                                value = _myMC.UnitsConverter.velocityNativeToUser((Double)entryData[i], VelocityUnits);
                                                break;
                                            case RegisterType.Acceleration:
                                                value = _myMC.UnitsConverter.accelerationNativeToUser((Double)entryData[i], AccelerationUnits);
                                                break;
                                            case RegisterType.Torque:
                                                value = _myMC.UnitsConverter.torqueNativeToUser((Double)entryData[i], TorqueUnits);
                                                break;
                                            case RegisterType.Current:
                                                value = _myMC.UnitsConverter.currentRatedToValue((Double)entryData[i], u32RatedCurrentValue);
                                                break;
                                            case RegisterType.Motion:
                                                if (SettingsMotion.IsPositionOperationMode(this._myMC.ConfigHelperSync.MotionSettings.OperationMode))
                                                {
                                                    value = _myMC.UnitsConverter.positionNativeToUser((Double)entryData[i], PositionUnits);
                                                }
                                                else if (SettingsMotion.IsVelocityOperationMode(this._myMC.ConfigHelperSync.MotionSettings.OperationMode))
                                                {
                                                    value = _myMC.UnitsConverter.velocityNativeToUser((Double)entryData[i], VelocityUnits);
                                                }
                                                else if (SettingsMotion.IsTorqueOperationMode(this._myMC.ConfigHelperSync.MotionSettings.OperationMode))
                                                {
                                                    value = _myMC.UnitsConverter.torqueNativeToUser((Double)entryData[i], TorqueUnits);
                                                }
                                                else
                                                {
                                                    value = (Double)entryData[i];
                                                }
                                                break;
                                            case RegisterType.Regular:
                                            default:
                                                value = (Double)entryData[i];
                                                break;
                                        }

                                        // The device time values are in milliseconds and rounded
                                        // to 4 decimals; the i-th sample of every entry shares the
                                        // i-th time value.
                                        chartPoints.Add(new ScopeChartPoint((decimal)value, Math.Round(lstTimeValues[i], 4)));
                                        // pointNumber restarts at 1 for each channel, so index
                                        // ends as the largest entry length. Example: entries of
                                        // 300 and 500 samples give an index of 500.
                                        index = Math.Max(index, pointNumber++);
                                    }

                                    // Each channel's point list is replaced in one assignment, so
                                    // the chart sees one change per channel.
                                    _channels[entry - 1].ChartPoints = chartPoints;

                                    ++entry;
                                }

                                // The limits are left alone when the device returns no time
                                // values.
                                if (lstTimeValues.Count > 0)
                                {
                                    try
                                    {
                                        // The X maximum is the last time reached, capped by the
                                        // monitoring time, plus 10. Example: last sample at 480 ms
                                        // with a monitoring time of 500 gives 490.
                                        _decMaxX = Convert.ToDecimal(Math.Min(lstTimeValues.ElementAt(Math.Max(0, index - 1)), this._monitoringModeSettings.MonitoringTime)) + 10;
                                    }
                                    catch (Exception)
                                    {
                                        // A failed lookup or conversion falls back to an X maximum
                                        // of 10.
                                        _decMaxX = 10;
                                    }
                                    CallChartViewDelegate(ChartDelegates.SetXLimits);
                                }
                            }
                        }));
                    }
                    catch (Exception Ex)
                    {
                        // An error in one round is shown, and the loop still goes on to the
                        // auto-rearm check.
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                        {
                            MCManagerClass.ShowError(Ex.Message, Window);
                        }));
                    }
                }
                while (this.AutoRearmEnabled && !worker.CancellationPending);
            }
            catch (Exception Ex)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                    {
                        MCManagerClass.ShowError(Ex.Message, Window);
                    }));
            }
            
            // Whatever ended the loop, the state is set back to idle and the arrow cursor
            // restored.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
            {
                // Channels is raised so bindings refresh after the point lists were replaced.
                OnPropertyChanged(() => this.Channels);
                ScopeState = ScopeState.IDLE;

                _scopeCursor = Cursors.Arrow;
                CallChartViewDelegate(ChartDelegates.SetCursor);
            }));
        }

        /// <summary>
        /// Status helpers called from the monitoring worker. Each one switches to the UI thread,
        /// sets the state and pushes the matching cursor.
        /// </summary>
        private void SetStatusPreparing()
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
            {
                this.ScopeState = ScopeState.Preparing;

                _scopeCursor = Cursors.Arrow;
                CallChartViewDelegate(ChartDelegates.SetCursor);
            }));
        }

        private void SetStatusWaitingForTrigger()
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
            {
                this.ScopeState = ScopeState.WaitingForTrigger;

                _scopeCursor = Cursors.Arrow;
                CallChartViewDelegate(ChartDelegates.SetCursor);
            }));
        }

        private void SetStatusCollectingData()
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
            {
                this.ScopeState = ScopeState.CollectingData;

                // The wait cursor is shown only while the device is collecting; preparing and
                // waiting for a trigger keep the arrow.
                _scopeCursor = Cursors.Wait;
                CallChartViewDelegate(ChartDelegates.SetCursor);
            }));
        }

        /// <summary>
        /// The buttons are reset here as well as in OnStopTimer, because a run without auto-rearm
        /// ends by itself.
        /// </summary>
        private void WorkerWorkCompletedMonitoring(object sender, RunWorkerCompletedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
            {
                StartEnabled = true;
                StopEnabled = false;

                // Export is turned on only when channels exist; otherwise it keeps its earlier
                // value.
                if (this.Channels.Count > 0)
                {
                    this.ExportEnabled = true;
                }
            }));
        }

        /// <summary>
        /// Builds a semicolon-separated table with one time column and one value column per channel
        /// and one row per point index. It then writes the table to the joined path, replacing any
        /// file already there.
        /// </summary>
        private void ExportChannelsToFile(String sPath, String sFilename)
        {
            try
            {
                // The folder part already ends with a backslash, so plain concatenation gives the
                // full path.
                String newFileName = sPath + sFilename;
                List<String> lines = new List<string>();

                int numberOfDataLines = this.GetMaxChannelPoints();

                // Write headers
                String tmpLine = "";
                // The header has two columns per channel: the X axis label, then the name with its
                // units in brackets.
                for (int i = 0; i < Channels.Count; ++i)
                {
                    IScopeChannel channel = Channels.ElementAt(i);
                    // Example: a channel named Velocity in rpm with the label "Time (s)" gives the
                    // header cells "Time (s);Velocity [rpm];". Every line ends with ';'.
                    tmpLine += this._sXAxislabel + ";" + channel.DisplayName + " [" + channel.Units + "];";
                }
                lines.Add(tmpLine);

                // Write data
                for (int i = 0; i < numberOfDataLines; ++i)
                {
                    tmpLine = "";
                    for (int j = 0; j < Channels.Count; ++j)
                    {
                        IScopeChannel channel = Channels.ElementAt(j);
                        
                        if (channel.ChartPoints.Count > i)
                        {
                            // An empty value writes two empty cells so the later channels stay in
                            // their own columns.
                            if (channel.ChartPoints.ElementAt(i).Value.HasValue)
                            {
                                // Each channel writes its own time next to its value, so polling
                                // channels read at slightly different moments keep their exact
                                // stamps.
                                tmpLine += channel.ChartPoints.ElementAt(i).Time + ";" + channel.ChartPoints.ElementAt(i).Value + ";";
                            }
                            else
                            {
                                tmpLine += ";" + ";";
                            }
                        }
                        else
                        {
                            tmpLine += ";" + ";";
                        }
                    }
                    lines.Add(tmpLine);
                }

                // The file is written only after every line is built, so a failure while building
                // leaves no partial file.
                using (StreamWriter outputFile = new StreamWriter(newFileName))
                {
                    foreach (String line in lines)
                    {
                        outputFile.WriteLine(line);
                    }               
                }
            }
            catch (Exception Ex)
            {
                // The error is thrown again for OnExportChannels to show.
                throw Ex;
            }
        }
    }
}
