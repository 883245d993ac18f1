/*
 * Drives a composer window for one motion controller's macros. The constructor finds the
 * controller by name, online before offline, and takes its ComposerFile from ComposerFileManager.
 * It then creates the commands, three BackgroundWorkers and the toolbar, recalculates the memory
 * charts and may write reserved memory to the drive. Selections flow from MacroView panes through
 * MacroSelectionCommand and FunctionSelectionCommand into CurrentMacro, SelectedFunction and the
 * property grid. Long drive writes run on workers while a modal LoadingWindow waits; their
 * completion handlers close it through the shared _loadingViewModel and report errors held in
 * _bErrorFound and _sErrorDescription.
 */
using Microsoft.Practices.Prism.Commands;
using MCComposer.Models;
using MCManager.Models;
using MCManager.Views;
using MCComposer.Views;
using Telerik.Windows.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Text;
using MCManager.ViewModels;
using MCManager;
using System.Xml;

namespace MCComposer.ViewModels
{
    /// <summary>
    /// Every setter here calls the base OnPropertyChanged so bound views refresh. Several setters
    /// also raise notices for other property names that read the same field, as CurrentMacro does
    /// for its three derived macro fields.
    /// </summary>
    public class ComposerViewModel : Telerik.Windows.Controls.ViewModelBase
    {
        /// <summary>
        /// Status codes passed to updateMacroStatus; NA, and any value other than STOP or RUN,
        /// shows the default N/A text in grey.
        /// </summary>
        public const uint MACROSTATUS_NA = 0x00;
        public const uint MACROSTATUS_STOP = 0x01;
        public const uint MACROSTATUS_RUN = 0x02;

        /// <summary>
        /// Controller this window edits, resolved once in the constructor and used for every read,
        /// write and StopMovement call. The constructor uses it right after the lookup, so
        /// sDriveName is expected to match an online or offline controller.
        /// </summary>
        MotionController _myMC;
        /// <summary>
        /// Kept in a field so the same delegate instance registered through addNameDelegate stays
        /// referenced while the window lives; it rewrites WindowHeader when the drive is renamed.
        /// </summary>
        NameChangedDelegate _nameChangedDelegate;

        RadWindow _window;
        string _sWindowHeader;
 
        /// <summary>
        /// Per-drive macro file from ComposerFileManager; OnLoadMacroFile re-reads it from the
        /// manager after a load, and onWindowClosed sets it to null.
        /// </summary>
        ComposerFile _composerFile;

        ComposerMacro _currentMacro;
        IComposerFunction _selectedFunction;

        string _sButtonStyle;

        /// <summary>
        /// Chart series rebuilt in place by OnSizeRecalc: the macro collection holds Used and
        /// Empty, the drive collection holds Reserved, Used and Empty.
        /// </summary>
        ObservableCollection<DriveMemoryData> _macroMemoryUsage;
        ObservableCollection<DriveMemoryData> _driveMemoryUsage;

        /// <summary>
        /// Its setter also registers the group in _paneGroups, which GetPane and RefreshAllPanes
        /// search. New macro panes are added to this group, so it must be assigned before a macro
        /// that has no pane yet is opened.
        /// </summary>
        RadPaneGroup _macroPanes;
        ObservableCollection<RadPaneGroup> _paneGroups;

        RadPropertyGrid _propertyGrid;

        /// <summary>
        /// Macro number the Run button starts; it begins at 0 in addToolbarIcons and changes only
        /// through OnSetToolbarMacroNumber.
        /// </summary>
        ushort _u16ToolbarMacroNumber;

        /// <summary>
        /// Writes every non-empty macro to the drive; it is created without cancellation support.
        /// </summary>
        BackgroundWorker _bWorkerDownloadAllMacros;

        /// <summary>
        /// Polls macro status until the drive reports stopped, the status object is missing, or
        /// OnStopMacro requests cancellation. OnRunMacro starts it, and so does
        /// GetCurrentMacroStatus when a macro is already running.
        /// </summary>
        BackgroundWorker _bWorkerGetMacroStatus;

        #region ToolbarItems

        /// <summary>
        /// Names, captions and tooltips for the items addToolbarIcons builds; several tooltip
        /// strings also serve as titles for error and question dialogs.
        /// </summary>
        private const string TOOLBAR_ITEM_DOWNLOAD_BIOS_BUTTON_NAME = "DownloadBiosButton";
        private const string TOOLBAR_ITEM_DOWNLOAD_BIOS_BUTTON_TEXT = "Write reserved memory";
        private const string TOOLBAR_ITEM_DOWNLOAD_BIOS_BUTTON_TOOLTIP_TEXT = "Write reserved memory to Drive";

        private const string TOOLBAR_ITEM_SEPARATOR_00_NAME = "ComposerSeparator00";

        private const string TOOLBAR_ITEM_LOAD_MACRO_FILE_BUTTON_NAME = "LoadFileMacroButton";
        private const string TOOLBAR_ITEM_LOAD_MACRO_FILE_BUTTON_TEXT = "Load";
        private const string TOOLBAR_ITEM_LOAD_MACRO_FILE_BUTTON_TOOLTIP_TEXT = "Load Macros From File";

        private const string TOOLBAR_ITEM_SAVE_MACRO_FILE_BUTTON_NAME = "SaveFileMacroButton";
        private const string TOOLBAR_ITEM_SAVE_MACRO_FILE_BUTTON_TEXT = "Save All";
        private const string TOOLBAR_ITEM_SAVE_MACRO_FILE_BUTTON_TOOLTIP_TEXT = "Save Macros To File";

        private const string TOOLBAR_ITEM_SEPARATOR_0_NAME = "ComposerSeparator0";

        private const string TOOLBAR_ITEM_DOWNLOAD_ALL_MACROS_BUTTON_NAME = "DownloadAllMacroButton";
        private const string TOOLBAR_ITEM_DOWNLOAD_ALL_MACROS_BUTTON_TEXT = "Write All";
        private const string TOOLBAR_ITEM_DOWNLOAD_ALL_MACROS_BUTTON_TOOLTIP_TEXT = "Write All Macros";

        private const string TOOLBAR_ITEM_SEPARATOR_1_NAME = "ComposerSeparator1";

        private const string TOOLBAR_ITEM_SET_INTERRUPTS_BUTTON_NAME = "SetInterruptsButton";
        private const string TOOLBAR_ITEM_SET_INTERRUPTS_BUTTON_TEXT = "Set Interruptions";
        private const string TOOLBAR_ITEM_SET_INTERRUPTS_BUTTON_TOOLTIP_TEXT = "Set Macros Interruptions";

        private const string TOOLBAR_ITEM_SEPARATOR_2_NAME = "ComposerSeparator2";

        /// <summary>
        /// OnMacroSelection finds the numeric box by this name to copy the selected macro number
        /// into it, so the two must stay equal.
        /// </summary>
        private const string TOOLBAR_ITEM_MACRO_NUMERIC_BOX_NAME = "MacroNumBox";
        private const string TOOLBAR_ITEM_MACRO_NUMERIC_BOX_TEXT = "Macro Access: ";
        private const int TOOLBAR_ITEM_MACRO_NUMERIC_BOX_TEXT_SIZE = 85;
        private const int TOOLBAR_ITEM_MACRO_NUMERIC_BOX_WIDTH = 50;
        /// <summary>
        /// addToolbarIcons passes the literal limits 0 and 59 to the box instead of this constant;
        /// that range matches the 60 macros WorkerDoDownloadAllMacros walks.
        /// </summary>
        private const int TOOLBAR_ITEM_MACRO_NUMERIC_BOX_MINIMUM_VALUE = 0;

        private const string TOOLBAR_ITEM_RUN_MACRO_BUTTON_NAME = "RunMacroButton";
        private const string TOOLBAR_ITEM_RUN_MACRO_BUTTON_TEXT = "Run";
        private const string TOOLBAR_ITEM_RUN_MACRO_BUTTON_TOOLTIP_TEXT = "Run Macro";

        private const string TOOLBAR_ITEM_STOP_MACRO_BUTTON_NAME = "StopMacroButton";
        private const string TOOLBAR_ITEM_STOP_MACRO_BUTTON_TEXT = "Stop";
        private const string TOOLBAR_ITEM_STOP_MACRO_BUTTON_TOOLTIP_TEXT = "Stop Macro";

        private const string TOOLBAR_ITEM_SEPARATOR_3_NAME = "ComposerSeparator3";

        private const string TOOLBAR_ITEM_STATUS_TEXTBOX_NAME = "StatusTextBox";
        private const string TOOLBAR_ITEM_STATUS_TEXTBOX_TEXT = "Program Status:";
        private const string TOOLBAR_ITEM_STATUS_TEXTBOX_DEFAULT_VALUE = "N/A";
        private const int TOOLBAR_ITEM_STATUS_TEXTBOX_TEXT_SIZE = 80;
        /// <summary>
        /// Same grey that updateMacroStatus uses for the N/A state, so the box starts in that look.
        /// </summary>
        private static readonly Color TOOLBAR_ITEM_STATUS_TEXTBOX_TEXT_COLOR = Color.FromRgb(85, 85, 85);

        private const string TOOLBAR_ITEM_SEPARATOR_4_NAME = "ComposerSeparator4";

        private const string TOOLBAR_ITEM_GET_INFO_BUTTON_NAME = "GetInfoButton";
        private const string TOOLBAR_ITEM_GET_INFO_BUTTON_TEXT = "Info";
        private const string TOOLBAR_ITEM_GET_INFO_BUTTON_TOOLTIP_TEXT = "Get more info";
        #endregion

        #region Download BIOS internal variables
        /// <summary>
        /// Shared by the reserved-memory write and the Write All flow. Each start overwrites them,
        /// and the matching completion handler closes the window through _loadingViewModel.OnClose.
        /// </summary>
        LoadingWindow _loadingWindow;
        LoadingViewModel _loadingViewModel;
        /// <summary>
        /// Error flag and text read by the completion handlers; each flow resets them before its
        /// worker starts.
        /// </summary>
        bool _bErrorFound;
        string _sErrorDescription;

        BackgroundWorker _bWorkerDownloadBIOS;
        #endregion

        #region Backgroud Methods Variables
        /// <summary>
        /// Set only by the Closed handlers of the question dialogs. Each flow clears its flag,
        /// shows the dialog modally, then reads it, so it is true only when that dialog closed with
        /// DialogResult true.
        /// </summary>
        bool _bLoadFile;
        bool bExecuteDownload;
        bool bSetInterruptions;

        /// <summary>
        /// Object indices for the interruption vector and enable entries; OnSetInterruptions uses
        /// each interruption's InterruptVector as the subindex under both.
        /// </summary>
        private const string sCInterruptVectorIndex = "0x2c07";
        private const string sCInterruptEnableIndex = "0x2c08";
        #endregion

        #region Toolbar Variables
        ObservableCollection<IToolbarElement> _toolbarItems;

        /// <summary>
        /// Kept so updateDownloadAllButton can toggle it; it is only created for the DigitalIN4P
        /// type and stays null otherwise.
        /// </summary>
        ToolbarButton downloadAll_btn;
        /// <summary>
        /// Status box that updateMacroStatus writes into; created only for the DigitalIN4P type,
        /// the same condition under which status reading starts.
        /// </summary>
        ToolbarTextBox status_tbox;

        /// <summary>
        /// Status object looked up by GetCurrentMacroStatus and reused by the polling worker; null
        /// when the lookup found nothing.
        /// </summary>
        MCObject mcObj_macroStatus;
        #endregion

        #region Constructor
        /// <summary>
        /// Order matters: commands must exist before addToolbarIcons captures them in buttons, and
        /// workers must be wired before GetCurrentMacroStatus or OnDownloadBios can start them.
        /// </summary>
        public ComposerViewModel(string sDriveName)
        {
            // Prefers the online controller and falls back to the offline one with the same name.
            _myMC = MCManagerClass.Instance.getOnlineMCByName(sDriveName);
            if(_myMC == null)
            {
                _myMC = MCManagerClass.Instance.getOfflineMCByName(sDriveName);
            }
            // Uses the display name when a controller was found, else the raw name; later renames
            // arrive through the delegate registered below.
            OnDriveNameChanged("", _myMC != null ? _myMC.DisplayName : sDriveName);
            // onWindowClosed clears this flag again.
            _myMC.ComposerWindowOpen = true;
            _nameChangedDelegate = new NameChangedDelegate(OnDriveNameChanged);
            _myMC.addNameDelegate(_nameChangedDelegate);
            
            // Fetched by the name passed in rather than the display name; FileName is notified
            // because its getter reads the new file's Name.
            _composerFile = ComposerFileManager.Instance.GetDriveFile(sDriveName);
            OnPropertyChanged("FileName");
            // Going through the property setters raises notices, so bound views start with no
            // macro and no function selected.
            CurrentMacro = null;

            SelectedFunction = null;

            _paneGroups = new ObservableCollection<RadPaneGroup>();

            InfoLinkCommand = new DelegateCommand<object>(OnInfoLink);
            SizeRecalcCommand = new DelegateCommand<object>(OnSizeRecalc);
            MacroSelectionCommand = new DelegateCommand<object>(OnMacroSelection);
            FunctionSelectionCommand = new DelegateCommand<object>(OnFunctionSelection);

            LoadMacroFileCommand = new DelegateCommand<object>(OnLoadMacroFile);
            SaveMacrosFileCommand = new DelegateCommand<object>(OnSaveMacrosFile);

           DownloadBiosCommand = new DelegateCommand<object>(OnDownloadBios);
            DownloadAllMacrosCommand = new DelegateCommand<object>(OnDownloadAllMacros);
               SetInterruptionsCommand = new DelegateCommand<object>(OnSetInterruptions);

            SetToolbarMacroNumberCommand = new DelegateCommand<object>(OnSetToolbarMacroNumber);
            RunMacroCommand = new DelegateCommand<object>(OnRunMacro);
            StopMacroCommand = new DelegateCommand<object>(OnStopMacro);

            CloseCommand = new DelegateCommand<object>(OnClose);
            // Hands CloseCommand to the controller so code that holds the controller can close
            // this window.
            _myMC.ComposerCloseCommand = CloseCommand;

            _bWorkerDownloadAllMacros = new BackgroundWorker();
            _bWorkerDownloadAllMacros.DoWork += WorkerDoDownloadAllMacros;
            _bWorkerDownloadAllMacros.RunWorkerCompleted += WorkerDownloadAllMacrosCompleted;

            _bWorkerGetMacroStatus = new BackgroundWorker();
            // Only the status poller supports cancellation; OnStopMacro checks this flag before
            // calling CancelAsync.
            _bWorkerGetMacroStatus.WorkerSupportsCancellation = true;
            _bWorkerGetMacroStatus.DoWork += WorkerDoGetMacroStatus;
            _bWorkerGetMacroStatus.RunWorkerCompleted += WorkerGetMacroStatusCompleted;

            _bWorkerDownloadBIOS = new BackgroundWorker();
            _bWorkerDownloadBIOS.DoWork += WorkerDoDownloadBIOS;
            _bWorkerDownloadBIOS.RunWorkerCompleted += WorkerDownloadBIOSCompleted;

            // Placed after command creation because each toolbar button takes its command object
            // when built.
            addToolbarIcons();

            // First recalculation creates both chart collections; an exception escaping it is
            // reported but does not stop construction.
            try
            {
                OnSizeRecalc(null);
            }
            catch (Exception)
            {
                MCManagerClass.ShowError("Macros size could not be calculated.");
            }

            // Status is read only for DigitalIN4P, the one type whose toolbar has the status box
            // updateMacroStatus writes.
            if (_myMC.Type == MotionControllerType.DigitalIN4P)
            {
                GetCurrentMacroStatus();
            }

            // Runs only while BiosDownloaded is false, and the worker sets it true, so later
            // openings skip it. OnDownloadBios shows its loading window with ShowDialog, so the
            // constructor waits here until that window closes.
            if (!_myMC.BiosDownloaded)
            {
                OnDownloadBios(null);
            }
        }
        #endregion

        //Documentation links
        public Visibility AreSectionLinksAvailable
        {
            // addToolbarIcons also reads this to decide whether to add the Info button.
            get
            {
                if (!DocumentationLinks.AreSectionLinksAvailable)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }
        
        #region UI Properties
        /// <summary>
        /// This window view
        /// </summary>
        public RadWindow Window
        {
            // Used as owner for dialogs and error boxes, and passed into every MacroView this
            // model creates.
            get { return _window; }
            set
            {
                _window = value;
                OnPropertyChanged("Window"); 
            }
        }

        public string WindowHeader
        {
            get
            {
                return _sWindowHeader;
            }
            set
            {
                _sWindowHeader = value;
                OnPropertyChanged("WindowHeader");
            }
        }
        
        /// <summary>
        /// Toolbar collection. List of toolbar items, including properties about how each item
        /// should be displayed on the toolbar. The list is displayed in the same order as the list's items.
        /// </summary>
        public ObservableCollection<IToolbarElement> ToolbarItems
        {
            // Items show in list order; addToolbarIcons appends to the existing collection instead
            // of replacing it.
            get { return _toolbarItems; }
            set 
            { 
                _toolbarItems = value;
                OnPropertyChanged("ToolbarItems"); 
            }
        }
        #endregion

        #region Composer File Properties
        public ComposerFile ComposerFile
        {
            get { return _composerFile; }
        }
        public string FileName
        {
            // Reads and writes the composer file's own name; there is no separate field, so it
            // needs _composerFile to be set.
            get { return _composerFile.Name; }
            set 
            { 
                _composerFile.Name = value;
                OnPropertyChanged("FileName");
            }
        }

        /// <summary>
        /// Setting replaces the file's interruption collection; OnLoadMacroFile uses it when a
        /// loaded file brings any interruptions.
        /// </summary>
        public ObservableCollection<ComposerInterruption> InterruptionsInfo
        {
            get { return _composerFile.Interruptions; }
            set
            {
                _composerFile.Interruptions = value;
                OnPropertyChanged("InterruptionsInfo");
            }
        }

        public string SelectedStyle
        {
            get { return _sButtonStyle;  }
            set
            {
                _sButtonStyle = value;
                OnPropertyChanged("SelectedStyle"); 
            }
        }

        public ObservableCollection<DriveMemoryData> MacroMemoryUsage
        {
            get { return _macroMemoryUsage; }
            set 
            {
                _macroMemoryUsage = value; 
                OnPropertyChanged("MacroMemoryUsage");
            }
        }

        public ObservableCollection<DriveMemoryData> DriveMemoryUsage
        {
            get { return _driveMemoryUsage; }
            set 
            {
                _driveMemoryUsage = value;
                OnPropertyChanged("DriveMemoryUsage");
            }
        }

        /// <summary>
        /// Every assigned group is passed to AddPaneGroup, which ignores groups already registered.
        /// </summary>
        public RadPaneGroup MacroPanes
        {
            get { return _macroPanes; }
            set 
            { 
                _macroPanes = value;
                OnPropertyChanged("MacroPanes");
                AddPaneGroup(_macroPanes);
            }
        }
        #endregion

        #region Macro Information
        /// <summary>
        /// RefreshPropertyGrid does nothing until this is assigned.
        /// </summary>
        public RadPropertyGrid PropertyGrid
        {
            get { return _propertyGrid; }
            set 
            {
                _propertyGrid = value;
                OnPropertyChanged("PropertyGrid");
            }
        }

        /// <summary>
        /// Also notifies MacroNumber, MacroDescription and MacroDescriptionEnabled, because all
        /// three read _currentMacro.
        /// </summary>
        public ComposerMacro CurrentMacro
        {
            get { return _currentMacro; }
            set 
            { 
                _currentMacro = value;
                OnPropertyChanged("CurrentMacro");
                OnPropertyChanged("MacroNumber");
                OnPropertyChanged("MacroDescription");
                OnPropertyChanged("MacroDescriptionEnabled");
            }
        }

        /// <summary>
        /// The number text also serves as pane title and header, and GetPane looks panes up by it;
        /// with no macro it returns N/A.
        /// </summary>
        public string MacroNumber
        {
            get
            {
                if (_currentMacro != null)
                {
                    return _currentMacro.Number.ToString();
                }

                return TOOLBAR_ITEM_STATUS_TEXTBOX_DEFAULT_VALUE;
            }
        }

        public string MacroDescription
        {
            get
            {
                if (_currentMacro != null)
                {
                    return _currentMacro.Description;
                }
                return "";
            }
            // Without a current macro the value is dropped but the notice still fires, so a bound
            // box snaps back to the empty getter value.
            set
            {
                if (_currentMacro != null)
                {
                    _currentMacro.Description = value;
                }
                OnPropertyChanged("MacroDescription");
            }
        }

        /// <summary>
        /// Lets the view disable the description field while no macro is selected.
        /// </summary>
        public bool MacroDescriptionEnabled
        {
            get
            {
                if(_currentMacro != null)
                {
                    return true;
                }
                return false;
            }
        }

        public IComposerFunction SelectedFunction
        {
            get { return _selectedFunction; }
            set 
            { 
                _selectedFunction = value;
                OnPropertyChanged("SelectedFunction");
            }
        }
        #endregion

        #region Command Methods
        public ICommand InfoLinkCommand { get; private set; }
        /// <summary>
        /// Opens the composer documentation link through the shell.
        /// </summary>
        public void OnInfoLink(object arg)
        {
            Process.Start(DocumentationLinks.sCComposer);
        }

        public ICommand MacroSelectionCommand { get; private set; }
        /// <summary>
        /// Accepts a value convertible to a ushort macro number, or a List&lt;object&gt; holding a
        /// macro number and a function. Null clears the selection. Choosing the current macro again
        /// returns early. Otherwise it syncs the toolbar box, loads the macro and recalculates
        /// charts, then either activates its existing pane and forwards the function, or opens a
        /// new pane.
        /// </summary>
        public void OnMacroSelection(object arg)
        {
            ushort u16MacroNumber = 0;
            IComposerFunction function = null;

            if (arg != null)
            {
                try
                {
                    List<object> params_list = arg as List<object>;
                    if (params_list == null)
                    {
                        // Example: a boxed int 5 or the string "5" both become 5; an unconvertible
                        // or negative value makes the method return silently.
                        u16MacroNumber = Convert.ToUInt16(arg);
                    }
                    else
                    {
                        // The unboxing cast needs the element to be a boxed ushort exactly; a
                        // boxed int throws and the selection is silently ignored.
                        u16MacroNumber = (ushort)params_list.ElementAt(0);
                        function = (IComposerFunction)params_list.ElementAt(1);
                    }
                }
                catch (Exception)
                {
                    return;
                }

                // Skips rebuilding when the same macro is chosen again; in that case a function
                // passed in the list is not forwarded either.
                if (CurrentMacro != null && CurrentMacro.Number == u16MacroNumber)
                {
                    return;
                }

                // Keeps the toolbar macro number in step with the selection; the box exists only
                // for DigitalIN4P, so for other types nothing changes.
                IToolbarElement toolbarElement = _toolbarItems.Where
                    <IToolbarElement>
                    (element => element.Name == TOOLBAR_ITEM_MACRO_NUMERIC_BOX_NAME)
                    .FirstOrDefault();
                if (toolbarElement != null && toolbarElement is ToolbarNumericBox)
                {
                    ((ToolbarNumericBox)toolbarElement).Value = u16MacroNumber;
                }

                try
                {
                    // CurrentMacro must be set before GetPane, because MacroNumber reads it to
                    // form the header text searched for.
                    CurrentMacro = _composerFile.GetMacro(u16MacroNumber);
                    
                    OnSizeRecalc(null);

                    // Existing pane: activate it and pass the function on through
                    // FunctionSelectionCommand so the property grid follows.
                    RadPane pane = GetPane(MacroNumber);
                    if (pane != null)
                    {
                        pane.IsActive = true;
                        
                        List<Object> arg_list = new List<Object>();
                        arg_list.Add(u16MacroNumber);
                        arg_list.Add(function);
                        // By now the macro is current, so OnFunctionSelection does not switch
                        // macros again and only handles the function.
                        FunctionSelectionCommand.Execute(arg_list);
                        arg_list.Clear();
                    }
                    else
                    {
                        // The new MacroView gets the window, controller, macro, both selection
                        // commands, the size command and RefreshPropertyGrid, so the view can
                        // report selections and edits back here.
                        RadPane composerPane = new RadPane()
                        {
                            Title = MacroNumber,
                            Header = MacroNumber,
                            Content = new MacroView(Window, _myMC, _currentMacro, MacroSelectionCommand, SizeRecalcCommand, FunctionSelectionCommand, RefreshPropertyGrid)
                        };

                        // Requires MacroPanes to be assigned; a null group lands in the catch and
                        // shows the selection error.
                        MacroPanes.Items.Add(composerPane);
                    }
                }
                catch (Exception)
                {
                    MCManagerClass.ShowError("Error", "Unable to Select Macro");
                    return;
                }
            }
            else
            {
                // Null arg clears the selection and resets the macro chart to its empty state.
                CurrentMacro = null;
                OnSizeRecalc(null);
            }
        }

        public ICommand SizeRecalcCommand { get; private set; }
        /// <summary>
        /// Clears and refills the two chart collections instead of replacing them. The macro chart
        /// comes from the current macro, the drive chart from the file's freshly recalculated
        /// memory, and the Write All button is enabled only when the file uses memory.
        /// </summary>
        public void OnSizeRecalc(object arg)
        {
            if (_macroMemoryUsage == null)
            {
                _macroMemoryUsage = new ObservableCollection<DriveMemoryData>();
            }
            else
            {
                _macroMemoryUsage.Clear();
            }

            if(_driveMemoryUsage == null)
            {
                _driveMemoryUsage = new ObservableCollection<DriveMemoryData>();
            }
            else
            {
                _driveMemoryUsage.Clear();
            }

            if (_currentMacro != null)
            {
                // Values are divided by 128; example: 32 used and 96 free give 0.25 and 0.75.
                // Without a macro the chart shows 0 used and 1 empty.
                _macroMemoryUsage.Add(new DriveMemoryData("Used", (double)_currentMacro.Memory.UsedMemory / 128d));
                _macroMemoryUsage.Add(new DriveMemoryData("Empty", (double)_currentMacro.Memory.FreeMemory / 128d));
                OnPropertyChanged("MacroMemoryUsage");
            }
            else
            {
                _macroMemoryUsage.Add(new DriveMemoryData("Used", (double)0));
                _macroMemoryUsage.Add(new DriveMemoryData("Empty", (double)1));
                OnPropertyChanged("MacroMemoryUsage");
            }

            try
            {
                // Recalculated before Memory is read so the chart includes edits made since the
                // last call.
                _composerFile.RecalcMemoryUsage();

                // Drive figures are divided by 8192; example: reserved 1024, used 2048 and free
                // 5120 give 0.125, 0.25 and 0.625.
                _driveMemoryUsage.Add(new DriveMemoryData("Reserved", (double)this._composerFile.Memory.ReservedMemory / 8192d));
                _driveMemoryUsage.Add(new DriveMemoryData("Used", (double)this._composerFile.Memory.UsedMemory / 8192d));
                _driveMemoryUsage.Add(new DriveMemoryData("Empty", (double)this._composerFile.Memory.FreeMemory / 8192d));
                OnPropertyChanged("DriveMemoryUsage");
            }
            catch (Exception ex)
            {
                MCManagerClass.ShowError("Error while recalculating memory usage: " + Environment.NewLine + Environment.NewLine + ex.Message, Window);
            }

            // Runs even when recalculation threw, using whatever UsedMemory then holds; zero
            // disables the button.
            updateDownloadAllButton(_composerFile.Memory.UsedMemory > 0);

            // Notifies SelectedStyle so bindings on it re-evaluate after each recalculation.
            OnPropertyChanged("SelectedStyle");
        }

        public ICommand FunctionSelectionCommand { get; private set; }
        /// <summary>
        /// Expects a List&lt;object&gt; of a macro number and a function; null does nothing. If
        /// another macro is current it first selects the list's macro, then, unless the same
        /// function is already selected, stores it and refreshes the property grid. A list of the
        /// wrong shape or types is reported through the catch.
        /// </summary>
        public void OnFunctionSelection(object arg)
        {
            try
            {
                if (arg != null)
                {
                    List<object> params_list = arg as List<object>;
                    ushort u16MacroNumber = (ushort)params_list.ElementAt(0);
                    // With no current macro this switch is skipped and only the function changes.
                    if (CurrentMacro != null && CurrentMacro.Number != u16MacroNumber)
                    {
                        OnMacroSelection(u16MacroNumber);
                    }

                    IComposerFunction function = (IComposerFunction)params_list.ElementAt(1);

                    // Reference comparison: choosing the same function instance again leaves the
                    // grid untouched.
                    if (SelectedFunction != null && SelectedFunction == function)
                    {
                        return;
                    }

                    SelectedFunction = function;

                    RefreshPropertyGrid();
                }
            }
            catch (Exception)
            {
                MCManagerClass.ShowError("Error", "Unable to Select Function", Window);
            }
        }

        public ICommand LoadMacroFileCommand { get; private set; }
        /// <summary>
        /// Asks for a file, warns that local macros will be replaced, loads it, merges its macros
        /// by number into the drive file and takes its interruptions if any. It then re-reads the
        /// drive file and refreshes panes, the current macro and the charts. Errors in loading and
        /// in the outer steps get separate messages.
        /// </summary>
        public void OnLoadMacroFile(object arg)
        {
            try
            {
                //Open a file dialog to get the file
                Microsoft.Win32.OpenFileDialog fd = new Microsoft.Win32.OpenFileDialog();
                fd.DefaultExt = ".ximf";
                fd.Filter = "Xml Jallanex Macros File|*.ximf";

                // Closing the dialog without choosing a file returns here.
                if (!(bool)fd.ShowDialog())
                {
                    return;
                }

                // Splits on backslash into a folder with a trailing separator and the bare name;
                // example: C:\m\a.ximf gives C:\m\ and a.ximf.
                string[] folders = fd.FileName.Split('\\');
                string filePath = "";
                int i = 0;
                for( ; i < folders.Length - 1 ; i++)
                {
                    filePath += folders[i] + "\\";
                }
                string fileName = folders[i];

                // Cleared before the modal question; OnClosedLoadFile sets it only on a true
                // result, and ShowDialog waits for the user, so the check below reads the answer.
                _bLoadFile = false;
                UserInteractionWindow questionWindow = new UserInteractionWindow(
                    UserWindowType.Question, "Load File",
                    "Actual local macros will be lost.\nContinue anyway?", "", "");
                questionWindow.Owner = Window;
                questionWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                questionWindow.Closed += OnClosedLoadFile;
                questionWindow.ShowDialog();

                if (_bLoadFile)
                {
                    try
                    {
                        ComposerFile load_file = ComposerFileManager.Instance.LoadComposerFile(filePath, fileName, RefreshPropertyGrid, _myMC);
                        // Null Macros skips the macro merge, but interruptions below are still
                        // taken.
                        if (load_file.Macros != null)
                        {
                            FileName = fileName;
                            // Same count: the loaded collection replaces the old one whole.
                            // Otherwise each existing macro is replaced in place by loaded macros
                            // with its number, and numbers only in the loaded file are dropped.
                            // Example: existing 0, 1, 2 and loaded 1 give 0, loaded 1, 2.
                            if (load_file.Macros.Count == _composerFile.Macros.Count)
                            {
                                _composerFile.Macros = load_file.Macros;
                            }
                            else
                            {
                                ObservableCollection<ComposerMacro> newMacroList = new ObservableCollection<ComposerMacro>();
                                foreach (ComposerMacro macro in _composerFile.Macros)
                                {
                                    bool bAdded = false;
                                    foreach (ComposerMacro loadMacro in load_file.Macros)
                                    {
                                        if (macro.Number == loadMacro.Number)
                                        {
                                            newMacroList.Add(loadMacro);
                                            bAdded = true;
                                        }
                                    }
                                    if (!bAdded)
                                    {
                                        newMacroList.Add(macro);
                                    }
                                }
                                _composerFile.Macros = newMacroList;
                            }
                        }
                        if (load_file.Interruptions.Count > 0)
                        {
                            InterruptionsInfo = load_file.Interruptions;
                        }

                        // Re-reads the drive file by the controller's Name, then notifies FileName
                        // for the new instance.
                        _composerFile = ComposerFileManager.Instance.GetDriveFile(_myMC.Name);
                        OnPropertyChanged("FileName");

                        // Panes rebuild their function lists, then CurrentMacro is re-fetched by
                        // number so the selection points at the macro object now held by the file.
                        RefreshAllPanes();
                        if (_currentMacro != null)
                        {
                            CurrentMacro = _composerFile.GetMacro(_currentMacro.Number);
                        }
                        OnSizeRecalc(null);
                    }
                    catch (Exception ex)
                    {
                        MCManagerClass.ShowError("Load File", "ERROR: Unable to Load " + fileName + ". " + ex.Message, Window);
                    }
                }
            }
            catch (Exception ex)
            {
                MCManagerClass.ShowError("Load File", "Error Loading: " + ex.Message, Window);
            }
        }
        /// <summary>
        /// Closed handler for the load question; only a true DialogResult sets the flag.
        /// </summary>
        private void OnClosedLoadFile(object sender, WindowClosedEventArgs e)
        {
            if (e.DialogResult == true)
            {
                _bLoadFile = true;
            }
        }

        public ICommand SaveMacrosFileCommand { get; private set; }
        /// <summary>
        /// Chooses the format by extension, compared without case. For .ximf it saves through
        /// ComposerFileManager and updates FileName. For .mlm it converts each macro with
        /// getMacroCode and writes the list with MacroFileSerializer, leaving FileName as it was.
        /// Any other extension writes nothing.
        /// </summary>
        public void OnSaveMacrosFile(object arg)
        {
            try
            {
                Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
                // Proposes the current file name in the dialog.
                sfd.FileName = FileName;
                sfd.DefaultExt = ".ximf";
                sfd.Filter = "Xml Jallanex Macros File|*.ximf|MotionLab Macro|*.mlm";

                if ((bool)sfd.ShowDialog())
                {
                    string[] folders = sfd.FileName.Split('\\');
                    string filePath = "";
                    int i = 0;
                    for (; i < folders.Length - 1; i++)
                    {
                        filePath += folders[i] + "\\";
                    }
                    string fileName = folders[i];

                    if (fileName.EndsWith(".ximf", true, CultureInfo.InvariantCulture))
                    {
                        ComposerFileManager.Instance.SaveMacrosToFile(filePath, fileName, _composerFile);
                        this.FileName = fileName;
                    }
                    else if (fileName.EndsWith(".mlm", true, CultureInfo.InvariantCulture))
                    {
                        MacroFileSerializer mfs = new MacroFileSerializer();
                        
                        ObservableCollection<EmclMacro> saveMacroObs = new ObservableCollection<EmclMacro>();
                        foreach (ComposerMacro macro in _composerFile.Macros)
                        {
                            saveMacroObs.Add(macro.getMacroCode());
                        }
                        mfs.SaveMacrosToMlmFile(filePath, fileName, saveMacroObs);
                    }
                }
            }
            catch (Exception ex)
            {
                MCManagerClass.ShowError("SaveMacroFile", "Unable to save file: " + ex.Message, Window);
            }
        }

        public ICommand DownloadBiosCommand { get; private set; }
        /// <summary>
        /// Starts the reserved-memory worker if it is idle, then blocks in a modal LoadingWindow
        /// bound to a new LoadingViewModel until WorkerDownloadBIOSCompleted closes it.
        /// </summary>
        public void OnDownloadBios(object arg)
        {
            // Cleared first so the worker's BiosDownloaded check passes even when reserved memory
            // was written before, letting the toolbar button write it again.
            _myMC.BiosDownloaded = false;
            try
            {
                this._bErrorFound = false;
                this._sErrorDescription = "";

                if (_bWorkerDownloadBIOS.IsBusy != true)
                {
                    _bWorkerDownloadBIOS.RunWorkerAsync();
                }

                _loadingViewModel = new LoadingViewModel();
                _loadingViewModel.IsBusy = true;
                _loadingViewModel.Message = "Preparing reserved memory in Drive...";

                _loadingWindow = new MCManager.Views.LoadingWindow();
                _loadingWindow.Height = 150;
                _loadingWindow.Width = 300;
                _loadingWindow.Owner = Window;
                _loadingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                _loadingWindow.Header = "Please wait";
                _loadingWindow.ResizeMode = ResizeMode.NoResize;
                _loadingWindow.CanMove = false;
                _loadingWindow.setDataContext(_loadingViewModel);
                _loadingWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                MCManagerClass.ShowError("Prepare reserved memory", ex.Message, Window);
            }
        }
        /// <summary>
        /// Loads bios.mlm from the macros folder under the current directory. For each macro the
        /// first instruction's value gives its number, which is reset before every instruction is
        /// written with confirmation. The first failed write skips all remaining writes and shows
        /// an error through the dispatcher.
        /// </summary>
        private void WorkerDoDownloadBIOS(object sender, DoWorkEventArgs e)
        {
            if (!_myMC.BiosDownloaded)
            {
                try
                {
                    MacroFileSerializer mfs = new MacroFileSerializer();
                    List<EmclMacro> macroList = new List<EmclMacro>();

                    string filePath = MCManagerClass.Instance.GetCurrentDirectory();
                    filePath = filePath + "\\macros\\";
                    macroList = mfs.LoadMacrosFromMlmFile(filePath, "bios.mlm");
                    foreach (EmclMacro macro in macroList)
                    {
                        // The macro number is parsed as an unsigned 16-bit value from the first
                        // instruction's value.
                        int i32MacroNumber = DataConverter.getNumericValueU16(macro.Instructions.ElementAt(0).Value);
                        ResetMacro(i32MacroNumber);
                        foreach (MacroInstruction instruction in macro.Instructions)
                        {
                            MCObjectIOResult result = _myMC.writeMCObjectToNetworkConfirmed(instruction.Index, instruction.Subindex, instruction.Value);
                            if (result.ErrorFound)
                            {
                                throw new Exception(result.ErrorInfo.ErrorInfo);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Marshals the error dialog onto the UI thread, since this handler runs on the
                    // worker thread.
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new Action(
                            () => { MCManagerClass.ShowError("Error", "Unable to prepare reserved memory in Drive"); }
                        ));
                }
                // Set whether or not the writes succeeded, so later openings of the composer do
                // not run this again; the toolbar button still can.
                _myMC.BiosDownloaded = true;
                _loadingViewModel.Message = "Getting Macros Information from Drive...";
            }
        }
        /// <summary>
        /// Closes the loading window through its view model, then shows any error recorded in
        /// _bErrorFound.
        /// </summary>
        private void WorkerDownloadBIOSCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this._loadingViewModel.IsBusy = false;
            this._loadingViewModel.OnClose(null);

            #region Show Error Handling
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
                () =>
                {
                    if (_bErrorFound)
                    {
                        MCManagerClass.ShowError("Refresh Macros", _sErrorDescription);
                    }
                }));
            #endregion
        }

        public ICommand DownloadAllMacrosCommand { get; private set; }
        /// <summary>
        /// Asks for confirmation; on yes it resets error state, starts the write-all worker if
        /// idle, and blocks in a modal LoadingWindow until WorkerDownloadAllMacrosCompleted closes
        /// it.
        /// </summary>
        public void OnDownloadAllMacros(object arg)
        {
            bExecuteDownload = false;
            string sTitle = TOOLBAR_ITEM_DOWNLOAD_ALL_MACROS_BUTTON_TOOLTIP_TEXT;
            string sMessage = "This will re-write all macros code in Drive and motor movement will be stopped. Are you sure to continue?";

            UserInteractionWindow question = new UserInteractionWindow(UserWindowType.Question, sTitle, sMessage, "", "");
            question.Owner = Window;
            question.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            question.Closed += OnClosedDownloadAllMacros;
            question.ShowDialog();

            if (bExecuteDownload)
            {
                try
                {
                    this._bErrorFound = false;
                    this._sErrorDescription = "";

                    if (_bWorkerDownloadAllMacros.IsBusy != true)
                    {
                        _bWorkerDownloadAllMacros.RunWorkerAsync();
                    }

                    _loadingViewModel = new LoadingViewModel();
                    _loadingViewModel.IsBusy = true;
                    _loadingViewModel.Message = "Writing All Macros to Drive..";

                    _loadingWindow = new MCManager.Views.LoadingWindow();
                    _loadingWindow.Height = 150;
                    _loadingWindow.Width = 250;
                    _loadingWindow.Owner = Window;
                    _loadingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    _loadingWindow.Header = "Please wait";
                    _loadingWindow.ResizeMode = ResizeMode.NoResize;
                    _loadingWindow.CanMove = false;
                    _loadingWindow.setDataContext(_loadingViewModel);
                    _loadingWindow.ShowDialog();
                    
                }
                catch (Exception ex)
                {
                    MCManagerClass.ShowError(TOOLBAR_ITEM_DOWNLOAD_ALL_MACROS_BUTTON_TOOLTIP_TEXT, ex.Message);
                }
            }
        }
        /// <summary>
        /// Closed handler for the Write All question; only a true DialogResult sets the flag.
        /// </summary>
        private void OnClosedDownloadAllMacros(object sender, WindowClosedEventArgs e)
        {
            if (e.DialogResult == true)
            {
                bExecuteDownload = true;
            }
        }
        /// <summary>
        /// Stops movement and waits 200 ms, then walks macros 0 through 59. Each macro whose code
        /// has more than one instruction is reset, then each instruction with a non-empty index is
        /// written with confirmation. Any failure ends the loop, and the message is stored through
        /// the dispatcher for the completion handler.
        /// </summary>
        private void WorkerDoDownloadAllMacros(object sender, DoWorkEventArgs e)
        {
            try
            {
                _myMC.StopMovement();
                Thread.Sleep(200);

                for (ushort i = 0; i < 60; i++)
                {
                    EmclMacro macro = _composerFile.GetMacro(i).getMacroCode();
                    // Macros with one instruction or none are skipped and left as they are on the
                    // drive.
                    if (macro.Instructions.Count > 1)
                    {
                        ResetMacro(i);
                        foreach (MacroInstruction instruction in macro.Instructions)
                        {
                            // Instructions with an empty index are passed over rather than
                            // written.
                            if (instruction.Index != "")
                            {
                                MCObjectIOResult result = _myMC.writeMCObjectToNetworkConfirmed(instruction.Index, instruction.Subindex, instruction.Value);
                                if (result.ErrorFound)
                                {
                                    throw new Exception(result.ErrorInfo.ErrorInfo);
                                }
                            }
                        }
                    }
                }
                // Cleared only after every write succeeded; a failure jumps to the catch and
                // leaves it unchanged.
                _myMC.MacrosInfoUpdated = false;
            }
            catch (Exception ex)
            {
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                new Action(
                    () => { 
                        _bErrorFound = true;
                        _sErrorDescription = "Write All Macros failed: " + ex.Message; 
                    }
                ));
            }
        }
        /// <summary>
        /// Writes the macro number to object 0x2c04 subindex 0x04 with confirmation. A reported
        /// error or any exception becomes one exception naming the macro, which aborts the caller's
        /// loop.
        /// </summary>
        private void ResetMacro(int i32MacroNumber)
        {
            try
            {
                MCObjectIOResult resetMacro_rx = _myMC.writeMCObjectToNetworkConfirmed(
                    "0x2c04",
                    "0x04",
                    ((int)(i32MacroNumber)).ToString());
                if (resetMacro_rx.ErrorFound)
                {
                    throw new Exception();
                }
            }
            catch (Exception)
            {
                throw new Exception("Unable to reset macro " + i32MacroNumber.ToString());
            }
        }
        /// <summary>
        /// Closes the loading window, then shows the stored error on the UI thread if the worker
        /// recorded one.
        /// </summary>
        private void WorkerDownloadAllMacrosCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this._loadingViewModel.IsBusy = false;
            this._loadingViewModel.OnClose(null);

            #region Show Error Handling
            if (this._bErrorFound)
            {
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
                    () =>
                    {
                        MCManagerClass.ShowError(TOOLBAR_ITEM_DOWNLOAD_ALL_MACROS_BUTTON_TOOLTIP_TEXT, _sErrorDescription);
                    }));
            }
            #endregion
        
        }

        public ICommand SetInterruptionsCommand { get; private set; }
        /// <summary>
        /// After confirmation it stops movement and waits 200 ms. For each interruption it writes
        /// the macro number to the vector object and the active flag to the enable object, both
        /// looked up with InterruptVector as subindex. Each write has its own try, so one failing
        /// entry does not stop the rest, and no error is shown.
        /// </summary>
        public void OnSetInterruptions(object arg)
        {
            bSetInterruptions = false;
            // The dialog title reuses the Write All tooltip text.
            string sTitle = TOOLBAR_ITEM_DOWNLOAD_ALL_MACROS_BUTTON_TOOLTIP_TEXT;
            string sMessage = "This will re-write all interruptions in Drive and motor movement will be stopped. Are you sure to continue?";

            UserInteractionWindow question = new UserInteractionWindow(UserWindowType.Question, sTitle, sMessage, "", "");
            question.Owner = Window;
            question.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            question.Closed += OnClosedSetInterruptions;
            question.ShowDialog();

            if (bSetInterruptions)
            {
                try
                {
                    _myMC.StopMovement();
                    Thread.Sleep(200);

                    if (InterruptionsInfo != null)
                    {
                        foreach (ComposerInterruption interrupt in InterruptionsInfo)
                        {
                            try
                            {
                                // Objects the controller cannot find by index and subindex are
                                // skipped.
                                MCObject obj = _myMC.getObjectByIndex(sCInterruptVectorIndex, interrupt.InterruptVector);
                                if (obj != null)
                                {
                                    // Example: "--" writes 0 to the vector and "5" writes 5;
                                    // IsActive true writes 1 to the enable object, false writes 0.
                                    if (interrupt.MacroNumber == "--")
                                    {
                                        obj.Value = "0";
                                    }
                                    else
                                    {
                                        obj.Value = interrupt.MacroNumber;
                                    }

                                    MCObjectIOResult result = _myMC.writeMCObjectToNetworkConfirmed(obj);
                                    if (result.ErrorFound)
                                    {
                                        throw new Exception();
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }

                            try
                            {
                                MCObject obj = _myMC.getObjectByIndex(sCInterruptEnableIndex, interrupt.InterruptVector);
                                if (obj != null)
                                {
                                    if (interrupt.IsActive)
                                    {
                                        obj.Value = "1";
                                    }
                                    else
                                    {
                                        obj.Value = "0";
                                    }

                                    MCObjectIOResult result = _myMC.writeMCObjectToNetworkConfirmed(obj);
                                    if (result.ErrorFound)
                                    {
                                        throw new Exception();
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }
        private void OnClosedSetInterruptions(object sender, WindowClosedEventArgs e)
        {
            if (e.DialogResult == true)
            {
                bSetInterruptions = true;
            }
        }

        public ICommand SetToolbarMacroNumberCommand { get; private set; }
        /// <summary>
        /// Converts the box value through its string form; example: 12 or "12" gives 12. A
        /// non-numeric value, one outside 0 to 65535, or a null arg shows an error and keeps the
        /// previous number.
        /// </summary>
        public void OnSetToolbarMacroNumber(object arg)
        {
            try
            {
                string sMacroNumber = arg.ToString();
                _u16ToolbarMacroNumber = Convert.ToUInt16(sMacroNumber);
            }
            catch (Exception)
            {
                MCManagerClass.ShowError("Set Macro Number", "Macro number could not be set");
            }
        }

        public ICommand RunMacroCommand { get; private set; }
        /// <summary>
        /// Writes the toolbar macro number to object 0x2c04 subindex 0x07 with confirmation, then
        /// starts the status poller if it is not already running. A failed write shows an error
        /// naming the number and starts no polling.
        /// </summary>
        public void OnRunMacro(object arg)
        {
            try
            {   
                MCObjectIOResult resetRun_rx = _myMC.writeMCObjectToNetworkConfirmed(
                "0x2c04",
                "0x07",
                _u16ToolbarMacroNumber.ToString());

                if (resetRun_rx.ErrorFound)
                {
                    throw new Exception();
                }

                if (!_bWorkerGetMacroStatus.IsBusy)
                {
                    _bWorkerGetMacroStatus.RunWorkerAsync();
                }
            }
            catch (Exception)
            {                
                MCManagerClass.ShowError(TOOLBAR_ITEM_RUN_MACRO_BUTTON_TOOLTIP_TEXT, "Unable to run macro " + _u16ToolbarMacroNumber.ToString());
            }
        }

        public ICommand StopMacroCommand { get; private set; }
        /// <summary>
        /// Stops motor movement and asks the poller to cancel; the poller then reads the status
        /// once more before it ends.
        /// </summary>
        public void OnStopMacro(object arg)
        {
            try
            {
                _myMC.StopMovement();
                if (_bWorkerGetMacroStatus.WorkerSupportsCancellation)
                {
                    _bWorkerGetMacroStatus.CancelAsync();
                }
            }
            catch(Exception)
            {
                MCManagerClass.ShowError(TOOLBAR_ITEM_STOP_MACRO_BUTTON_TOOLTIP_TEXT, "Unable to stop macros");
            }
        }

        public ICommand CloseCommand { get; private set; }
        /// <summary>
        /// Only closes the window; references are released separately in onWindowClosed.
        /// </summary>
        public void OnClose(object arg)
        {
            if (Window != null)
            {
                Window.Close();
            }
        }
        /// <summary>
        /// Drops the selection and file references and clears the controller's open-composer flag
        /// set in the constructor.
        /// </summary>
        public void onWindowClosed()
        {
            _selectedFunction = null;
            _currentMacro = null;
            _composerFile = null;
            _myMC.ComposerWindowOpen = false;
        }

        #endregion

        #region Public Methods

        private void OnDriveNameChanged(string current_name, string future_name)
        {
            // The old name is ignored; the header shows COMPOSER: followed by the new name.
            WindowHeader = "COMPOSER: " + future_name;
        }
        /// <summary>
        /// For a newly selected function it first binds it and lets it update field visibility. In
        /// every case it then sets Item to null and back, so the grid rebuilds its rows even when
        /// the same object stays shown.
        /// </summary>
        public void RefreshPropertyGrid()
        {
            if (_propertyGrid != null)
            {
                if (SelectedFunction != null && SelectedFunction != _propertyGrid.Item)
                {
                    _propertyGrid.Item = SelectedFunction;
                    SelectedFunction.RefreshFieldsVisibility();
                }
                _propertyGrid.Item = null;
                _propertyGrid.Item = SelectedFunction;
            }
        }
        /// <summary>
        /// Keeps each group once; called from the MacroPanes setter.
        /// </summary>
        public void AddPaneGroup(RadPaneGroup paneGroup)
        {
            if (!_paneGroups.Contains(paneGroup))
            {
                _paneGroups.Add(paneGroup);
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// First prunes empty groups from index 1 on, so the first group stays even when empty; the
        /// decrement after RemoveAt keeps the loop from skipping the group that moves into the
        /// freed slot. Then it returns the first pane whose Header equals name, or null.
        /// </summary>
        private RadPane GetPane(string name)
        {
            for (int i = 1; i < _paneGroups.Count; i++)
            {
                if (_paneGroups.ElementAt(i).Items != null
                    && _paneGroups.ElementAt(i).Items.Count == 0)
                {
                    _paneGroups.RemoveAt(i);
                    i--;
                }
            }

            foreach (RadPaneGroup paneGroup in _paneGroups)
            {
                foreach (RadPane pane in paneGroup.Items)
                {
                    // Header is cast to string; panes created by OnMacroSelection carry the macro
                    // number text.
                    if (name == (string)pane.Header)
                    {
                        return pane;
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Makes every open MacroView rebuild its function list after a file load replaced macros;
        /// each pane's Content is cast to MacroView.
        /// </summary>
        private void RefreshAllPanes()
        {
            foreach (RadPaneGroup paneGroup in this._paneGroups)
            {
                foreach (RadPane pane in paneGroup.Items)
                {
                    MacroView view = (MacroView)pane.Content;
                    view.RefreshFunctions();
                }
            }
        }

        /// <summary>
        /// Appends toolbar items in display order: reserved-memory button, then load and save. For
        /// DigitalIN4P only it adds Write All, Set Interruptions, the macro box with Run and Stop,
        /// and the status box, each group ending with a separator. Info comes last when section
        /// links exist. Calling it twice duplicates the items.
        /// </summary>
        private void addToolbarIcons()
        {
            //Add toolbar operations in "composer mode" for the selected document
            if (_toolbarItems == null)
            {
                _toolbarItems = new ObservableCollection<IToolbarElement>();
            }

            if (_myMC != null)
            {
                ToolbarSeparator downloadBIOSSeparator = new ToolbarSeparator(TOOLBAR_ITEM_SEPARATOR_00_NAME);

                //Write reserved memory button
                ToolbarButton downloadBIOS_btn = new ToolbarButton(
                    TOOLBAR_ITEM_DOWNLOAD_BIOS_BUTTON_NAME,
                    TOOLBAR_ITEM_DOWNLOAD_BIOS_BUTTON_TEXT,
                    "../Resources/download_bios.png",
                    TOOLBAR_ITEM_DOWNLOAD_BIOS_BUTTON_TOOLTIP_TEXT,
                    DownloadBiosCommand);
                _toolbarItems.Add(downloadBIOS_btn);
                _toolbarItems.Add(downloadBIOSSeparator);

                #region FIll Toolbar Separator 0
                //Load macro file button
                ToolbarButton loadMacroFile_btn = new ToolbarButton(
                    TOOLBAR_ITEM_LOAD_MACRO_FILE_BUTTON_NAME,
                    TOOLBAR_ITEM_LOAD_MACRO_FILE_BUTTON_TEXT,
                    "../Resources/file_load.png",
                    TOOLBAR_ITEM_LOAD_MACRO_FILE_BUTTON_TOOLTIP_TEXT,
                    LoadMacroFileCommand);
                _toolbarItems.Add(loadMacroFile_btn);

                //Save file button
                ToolbarButton saveMacroFile_btn = new ToolbarButton(
                    TOOLBAR_ITEM_SAVE_MACRO_FILE_BUTTON_NAME,
                    TOOLBAR_ITEM_SAVE_MACRO_FILE_BUTTON_TEXT,
                    "../Resources/file_save.png",
                    TOOLBAR_ITEM_SAVE_MACRO_FILE_BUTTON_TOOLTIP_TEXT,
                    SaveMacrosFileCommand);
                _toolbarItems.Add(saveMacroFile_btn);

                //Save file separator
                ToolbarSeparator savemacrofileSeparator = new ToolbarSeparator(TOOLBAR_ITEM_SEPARATOR_0_NAME);
                _toolbarItems.Add(savemacrofileSeparator);
                #endregion

                if (_myMC.Type == MotionControllerType.DigitalIN4P)
                {
                    #region Fill Toolbar Separator 1

                    //Download all macro button
                    downloadAll_btn = new ToolbarButton(
                        TOOLBAR_ITEM_DOWNLOAD_ALL_MACROS_BUTTON_NAME,
                        TOOLBAR_ITEM_DOWNLOAD_ALL_MACROS_BUTTON_TEXT,
                        "../Resources/download_macro.png",
                        TOOLBAR_ITEM_DOWNLOAD_ALL_MACROS_BUTTON_TOOLTIP_TEXT,
                        DownloadAllMacrosCommand);
                    _toolbarItems.Add(downloadAll_btn);

                    //Download all macro separator
                    ToolbarSeparator downloadallmacrosSeparator = new ToolbarSeparator(TOOLBAR_ITEM_SEPARATOR_1_NAME);
                    _toolbarItems.Add(downloadallmacrosSeparator);
                    #endregion

                    #region Fill Toolbar Separator 2
                    //Download interruptions
                    ToolbarButton downloadInterruption_btn = new ToolbarButton(
                    TOOLBAR_ITEM_SET_INTERRUPTS_BUTTON_NAME,
                    TOOLBAR_ITEM_SET_INTERRUPTS_BUTTON_TEXT,
                    "../Resources/download_macro.png",
                    TOOLBAR_ITEM_SET_INTERRUPTS_BUTTON_TOOLTIP_TEXT,
                    SetInterruptionsCommand);
                    _toolbarItems.Add(downloadInterruption_btn);

                    //Separator
                    ToolbarSeparator setInterruptionsSeparator = new ToolbarSeparator(TOOLBAR_ITEM_SEPARATOR_2_NAME);
                    _toolbarItems.Add(setInterruptionsSeparator);
                    #endregion

                        #region Fill Toolbar Separator 3
                    //Macro numeric box
                    _u16ToolbarMacroNumber = 0;
                    // The 0 to 59 range matches the macros WorkerDoDownloadAllMacros loops over.
                    ToolbarNumericBox macroNumeric = new ToolbarNumericBox(
                        TOOLBAR_ITEM_MACRO_NUMERIC_BOX_NAME,
                        TOOLBAR_ITEM_MACRO_NUMERIC_BOX_TEXT_SIZE,
                        TOOLBAR_ITEM_MACRO_NUMERIC_BOX_WIDTH,
                        TOOLBAR_ITEM_MACRO_NUMERIC_BOX_TEXT,
                        _u16ToolbarMacroNumber,
                        0,
                        59,
                        SetToolbarMacroNumberCommand);
                    _toolbarItems.Add(macroNumeric);

                    //Run macro button
                    ToolbarButton runMacro_btn = new ToolbarButton(
                        TOOLBAR_ITEM_RUN_MACRO_BUTTON_NAME,
                        TOOLBAR_ITEM_RUN_MACRO_BUTTON_TEXT,
                        "../Resources/run.png",
                        TOOLBAR_ITEM_RUN_MACRO_BUTTON_TOOLTIP_TEXT,
                        RunMacroCommand);
                    _toolbarItems.Add(runMacro_btn);

                    //Stop macro button
                    ToolbarButton stopMacro_btn = new ToolbarButton(
                        TOOLBAR_ITEM_STOP_MACRO_BUTTON_NAME,
                        TOOLBAR_ITEM_STOP_MACRO_BUTTON_TEXT,
                        "../Resources/stop.png",
                        TOOLBAR_ITEM_STOP_MACRO_BUTTON_TOOLTIP_TEXT,
                        StopMacroCommand);
                    _toolbarItems.Add(stopMacro_btn);

                    //Separator for run macro
                    ToolbarSeparator runMacroSeparator = new ToolbarSeparator(TOOLBAR_ITEM_SEPARATOR_3_NAME);
                    _toolbarItems.Add(runMacroSeparator);
                    #endregion

                    #region Fill Tollbar Separator 4
                    //Add running macro tbox
                    status_tbox = new ToolbarTextBox(
                        TOOLBAR_ITEM_STATUS_TEXTBOX_NAME,
                        TOOLBAR_ITEM_STATUS_TEXTBOX_TEXT,
                        TOOLBAR_ITEM_STATUS_TEXTBOX_DEFAULT_VALUE,
                        TOOLBAR_ITEM_STATUS_TEXTBOX_TEXT_SIZE, true,
                        TOOLBAR_ITEM_STATUS_TEXTBOX_TEXT_COLOR);
                    // Disabled so the status text is for display only.
                    status_tbox.IsEnabled = false;
                    _toolbarItems.Add(status_tbox);

                    //Separator for status
                    ToolbarSeparator statusSeparator = new ToolbarSeparator(TOOLBAR_ITEM_SEPARATOR_4_NAME);
                    _toolbarItems.Add(statusSeparator);
                    #endregion
                }

                if (AreSectionLinksAvailable == Visibility.Visible)
                {
                    ToolbarButton infoLink_btn = new ToolbarButton(
                        TOOLBAR_ITEM_GET_INFO_BUTTON_NAME,
                        TOOLBAR_ITEM_GET_INFO_BUTTON_TEXT,
                        (string)MCManager.ResourceNames.ImageConverter.Convert(null, null, "info_32.png", null),
                        TOOLBAR_ITEM_GET_INFO_BUTTON_TOOLTIP_TEXT,
                        InfoLinkCommand);
                    _toolbarItems.Add(infoLink_btn);
                }
            }
        }
        /// <summary>
        /// Does nothing when the button was never created, as for types other than DigitalIN4P.
        /// </summary>
        private void updateDownloadAllButton(bool bIsActive)
        {
            if (downloadAll_btn != null)
            {
                downloadAll_btn.IsEnabled = bIsActive;
            }
        }
        /// <summary>
        /// Maps codes to text and color: STOP gives red STOPPED, RUN gives green RUNNING...,
        /// anything else gives grey N/A. It writes status_tbox, which exists only for DigitalIN4P,
        /// the type whose toolbar offers Run and whose constructor reads status.
        /// </summary>
        private void updateMacroStatus(uint uiStatus)
        {
            string sValue;
            Color color;
            switch (uiStatus)
            {
                case MACROSTATUS_STOP:
                    sValue = "STOPPED";
                    color = Color.FromRgb(200, 16, 16);
                    break;

                case MACROSTATUS_RUN:
                    sValue = "RUNNING...";
                    color = Color.FromRgb(24, 137, 16);
                    break;

                default:
                    sValue = TOOLBAR_ITEM_STATUS_TEXTBOX_DEFAULT_VALUE;
                    color = Color.FromRgb(85, 85, 85);
                    break;
            }

            status_tbox.Value = sValue;
            status_tbox.Color = color;
        }
        /// <summary>
        /// Reads object 0x2c0a subindex 0x03 once. A value of 255 shows RUNNING and starts the
        /// poller so it follows the macro to its end, 0 shows STOPPED, and other values leave the
        /// box as it was. A missing object shows N/A; a read error shows a dialog and N/A. The
        /// object is kept for the poller.
        /// </summary>
        private void GetCurrentMacroStatus()
        {
            try
            {
                mcObj_macroStatus = _myMC.getObjectByIndex("0x2c0a", "0x03");
                if (mcObj_macroStatus != null)
                {
                    MCObjectIOResult readStatus_rx = _myMC.readMCObjectFromNetworkConfirmed(mcObj_macroStatus);
                    if (readStatus_rx.ErrorFound)
                    {
                        throw new Exception();
                    }

                    int i32MacroStatus = DataConverter.getNumericValue32(readStatus_rx.Object.Value);
                    if (i32MacroStatus == 255)
                    {
                        updateMacroStatus(MACROSTATUS_RUN);
                        if (!_bWorkerGetMacroStatus.IsBusy)
                        {
                            _bWorkerGetMacroStatus.RunWorkerAsync();
                        }
                    }
                    else if (i32MacroStatus == 0)
                    {
                        updateMacroStatus(MACROSTATUS_STOP);
                    }
                }
                else
                {
                    updateMacroStatus(MACROSTATUS_NA);
                }
            }
            catch (Exception)
            {
                MCManagerClass.ShowError("Unable to read macro status");
                updateMacroStatus(MACROSTATUS_NA);
            }
        }
        /// <summary>
        /// Polls the status object every MacrosPollingTime milliseconds taken from configuration.
        /// It stops when the drive reports 0, when no status object exists, or on cancellation
        /// after one last read; 255 keeps it polling and other values change nothing.
        /// </summary>
        private void WorkerDoGetMacroStatus(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            //Get polling time
            uint ui32PollingTime = Convert.ToUInt32(ConfigurationManager.Instance.GetValue("MacrosPollingTime"));

            MCManager.Models.Timer milliseconds = new MCManager.Models.Timer();
            milliseconds.getTick();
            long llFarestTimeReference = 0;

            while (true)
            {
                // On cancellation it reads once more so the box shows the state after
                // StopMovement, then marks the result cancelled and leaves.
                if (worker.CancellationPending == true)
                {
                    if (mcObj_macroStatus != null)
                    {
                        MCObjectIOResult readStatus_rx = _myMC.readMCObjectFromNetworkConfirmed(mcObj_macroStatus);
                        if (readStatus_rx.ErrorFound)
                        {
                            throw new Exception();
                        }

                        int i32MacroStatus = DataConverter.getNumericValue32(readStatus_rx.Object.Value);
                        if (i32MacroStatus == 255)
                        {
                            updateMacroStatus(MACROSTATUS_RUN);
                        }
                        else if (i32MacroStatus == 0)
                        {
                            updateMacroStatus(MACROSTATUS_STOP);
                        }
                    }
                    else
                    {
                        updateMacroStatus(MACROSTATUS_NA);
                    }

                    e.Cancel = true;
                    break;
                }

                long llCurrentTimeReference = milliseconds.getTick();
                double dEllapsedMilliseconds;
                // Zero means no read has happened yet, so the elapsed time counts as a full period
                // and the first read happens at once.
                if (llFarestTimeReference == 0)
                {
                    dEllapsedMilliseconds = ui32PollingTime;
                }
                else
                {
                    dEllapsedMilliseconds = milliseconds.getEllapsedMilliseconds(llFarestTimeReference, llCurrentTimeReference);
                }

                // Example: with a 500 ms period and 200 ms elapsed the loop sleeps 300 ms and
                // checks again; at 500 ms or more it reads and resets the reference.
                if (dEllapsedMilliseconds >= ui32PollingTime)
                {
                    try
                    {
                        if (mcObj_macroStatus != null)
                        {
                            MCObjectIOResult readStatus_rx = _myMC.readMCObjectFromNetworkConfirmed(mcObj_macroStatus);
                            if (readStatus_rx.ErrorFound)
                            {
                                throw new Exception();
                            }

                            int i32MacroStatus = DataConverter.getNumericValue32(readStatus_rx.Object.Value);
                            if (i32MacroStatus == 255)
                            {
                                updateMacroStatus(MACROSTATUS_RUN);
                            }
                            else if (i32MacroStatus == 0)
                            {
                                updateMacroStatus(MACROSTATUS_STOP);

                                e.Cancel = true;
                                break;
                            }
                        }
                        else
                        {
                            updateMacroStatus(MACROSTATUS_NA);

                            e.Cancel = true;
                            break;
                        }
                    }
                    catch (Exception)
                    {
                        // A failed read shows N/A but keeps polling; the reference time is still
                        // reset below, so the next attempt waits a full period.
                        updateMacroStatus(MACROSTATUS_NA);
                    }

                    llFarestTimeReference = milliseconds.getTick();
                }
                else
                {
                    Thread.Sleep((int)(ui32PollingTime - (uint)dEllapsedMilliseconds));
                }
            }
        }
        /// <summary>
        /// Nothing to do here; the status box keeps the value from the worker's last read.
        /// </summary>
        private void WorkerGetMacroStatusCompleted(object sender, RunWorkerCompletedEventArgs e) { }
        #endregion
    }
}
