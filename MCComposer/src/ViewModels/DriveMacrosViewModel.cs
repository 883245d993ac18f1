/*
 * Lets the user inspect and drive the macro programs stored in a motion-controller drive: it reads
 * every macro's instructions, charts memory use, runs, stops and resets macros, saves them to a
 * file, and polls whether a macro is running. Prism navigation supplies the drive name, which
 * selects the online controller. It also installs this view's toolbar controls, triggers a macro
 * refresh when the controller's cache is stale, and reads the macro status. Long drive operations
 * run on BackgroundWorkers while a modal loading window blocks the UI thread; their completion
 * handlers close it. Shared flags carry dialog answers and worker errors back to the UI-thread
 * code.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Win32;
using System;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Threading;

using Telerik.Windows.Controls;

using MCManager;
using MCManager.Models;
using MCManager.Views;
using MCManager.ViewModels;
using ResourceNames = MCManager.ResourceNames;

using MCComposer.Models;
using MCComposer.Views;
using System.Windows.Media;

namespace MCComposer.ViewModels
{
    public class DriveMacrosViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        /// <summary>
        /// Limits of the drive's macro store; the shown loops and the toolbar's numeric range use
        /// the literal 60 and 59 rather than this constant.
        /// </summary>
        public const ushort u16CTotalMacros = 64; //64, but only the first 60 are usable
        public const ushort u16CBiosMacros = 4; //0, 1, 2 and 3. User availablemacros are 4 to 59 inclusive
        /// <summary>
        /// Bounds the per-macro read loop to slots 0..127 and is the denominator of the
        /// current-macro memory chart.
        /// </summary>
        public const ushort u16CMacroSize = 128; //每個Macro可以儲存最多128個指令
        public const ushort u16CDriveSize = 8192; //8K words (32 bits/word)

        /// <summary>
        /// Values passed to updateMacroStatus; GetCurrentMacroStatus and the polling worker map a
        /// raw drive reading of 255 to RUN and 0 to STOP.
        /// </summary>
        public const UInt32 MACROSTATUS_NA = 0; //macro status is not available
        public const UInt32 MACROSTATUS_STOP = 1; //macro has finished executing
        public const UInt32 MACROSTATUS_RUN = 2; //macro is running
        /// <summary>
        /// Toolbar element names; OnMacroSelection looks the numeric box up again by its name, so
        /// names must stay unique within the lower toolbar.
        /// </summary>
        private const string TOOLBAR_ITEM_REFRESH_MACROS_BUTTON_NAME = "RefreshMacrosButton";
        private const string TOOLBAR_ITEM_DUMP_MACROS_BUTTON_NAME = "DumpMacrosButton";
        private const string TOOLBAR_ITEM_SEPARATOR_0_NAME = "ComposerSeparator0";
        private const string TOOLBAR_ITEM_MACRO_NUMERIC_BOX_NAME = "MacroNumBox";
        private const string TOOLBAR_ITEM_RUN_MACRO_BUTTON_NAME = "RunMacroButton";
        private const string TOOLBAR_ITEM_STOP_MACRO_BUTTON_NAME = "StopMacroButton";
        private const string TOOLBAR_ITEM_RESET_MACRO_BUTTON_NAME = "ResetMacroButton";
        private const string TOOLBAR_ITEM_SEPARATOR_1_NAME = "ComposerSeparator1";
        private const string TOOLBAR_ITEM_STATUS_TEXTBOX_NAME = "StatusTextBox";
        private const string TOOLBAR_ITEM_SEPARATOR_3_NAME = "ComposerSeparator3";
        private const string TOOLBAR_ITEM_RESET_ALL_MACROS_BUTTON_NAME = "ResetAllMacroButton";
        private const string TOOLBAR_ITEM_SEPARATOR_4_NAME = "ComposerSeparator4";

        private const string TOOLBAR_ITEM_STATUS_TEXTBOX_DEFAULT_VALUE = "N/A";

        /// <summary>
        /// Layout values for the toolbar's numeric box and status box; the numeric box's upper
        /// bound is given literally as 59 in addToolbarIcons.
        /// </summary>
        private const int TOOLBAR_ITEM_STATUS_TEXTBOX_TEXT_SIZE = 80;
        private const int TOOLBAR_ITEM_MACRO_NUMERIC_BOX_TEXT_SIZE = 85;
        private const int TOOLBAR_ITEM_MACRO_NUMERIC_BOX_WIDTH = 50;
        private const int TOOLBAR_ITEM_MACRO_NUMERIC_BOX_MINIMUM_VALUE = 0;
        /// <summary>
        /// Same grey that updateMacroStatus uses for the N/A state, so the initial look matches a
        /// status reset.
        /// </summary>
        private static readonly Color TOOLBAR_ITEM_STATUS_TEXTBOX_TEXT_COLOR = Color.FromRgb(0x55, 0x55, 0x55);

        private const string TOOLBAR_ITEM_MOTION_BUTTON_TEXT = "MOTION";
        private const string TOOLBAR_ITEM_MOTION_BUTTON_TOOLTIP_TEXT = "Open Motion for Current Drive";
        private const string TOOLBAR_ITEM_SCOPE_BUTTON_TEXT = "SCOPE";
        private const string TOOLBAR_ITEM_SCOPE_BUTTON_TOOLTIP_TEXT = "Open Scope for Current Drive";
        private const string TOOLBAR_ITEM_COMPOSER_BUTTON_TEXT = "COMPOSER";
        private const string TOOLBAR_ITEM_COMPOSER_BUTTON_TOOLTIP_TEXT = "Open Composer for Current Drive";
        private const string TOOLBAR_ITEM_UNITS_BUTTON_TEXT = "Units converter";
        private const string TOOLBAR_ITEM_UNITS_BUTTON_TOOLTIP_TEXT = "Convert values between different units";
        private const string TOOLBAR_ITEM_FAULT_RESET_BUTTON_TEXT = "Fault Reset";
        private const string TOOLBAR_ITEM_FAULT_RESET_BUTTON_TOOLTIP_TEXT = "Execute Fault Reset";

        private const string TOOLBAR_ITEM_REFRESH_MACROS_BUTTON_TEXT = "Refresh";
        private const string TOOLBAR_ITEM_REFRESH_MACROS_BUTTON_TOOLTIP_TEXT = "Refresh Drive Macros Info";
        private const string TOOLBAR_ITEM_DUMP_MACROS_BUTTON_TEXT = "Dump";
        private const string TOOLBAR_ITEM_DUMP_MACROS_BUTTON_TOOLTIP_TEXT = "Dump Drive Macros Info";
        private const string TOOLBAR_ITEM_MACRO_NUMERIC_BOX_TEXT = "Macro Access: ";
        private const string TOOLBAR_ITEM_RUN_MACRO_BUTTON_TEXT = "Run";
        private const string TOOLBAR_ITEM_RUN_MACRO_BUTTON_TOOLTIP_TEXT = "Run Macro";
        private const string TOOLBAR_ITEM_STOP_MACRO_BUTTON_TEXT = "Stop";
        private const string TOOLBAR_ITEM_STOP_MACRO_BUTTON_TOOLTIP_TEXT = "Stop Macro";
        private const string TOOLBAR_ITEM_RESET_MACRO_BUTTON_TEXT = "Reset";
        private const string TOOLBAR_ITEM_RESET_MACRO_BUTTON_TOOLTIP_TEXT = "Reset Macro";
        private const string TOOLBAR_ITEM_RESET_ALL_MACROS_BUTTON_TEXT = "Reset All";
        private const string TOOLBAR_ITEM_RESET_ALL_MACROS_BUTTON_TOOLTIP_TEXT = "Reset All Macros";
        private const string TOOLBAR_ITEM_STATUS_TEXTBOX_TEXT = "Program Status:";

        //motion controller
        private MCManager.Models.MCManagerClass _mcManager;
        /// <summary>
        /// Set in OnNavigatedTo from the "ID" parameter; stays null until then or when the named
        /// drive is not online, and most commands dereference it.
        /// </summary>
        private MotionController _myMC;
        
        //drive macros info
        private ObservableCollection<MacroGridState> _gridStates;

        //memory usage
        private string _sButtonStyle;
        /// <summary>
        /// Macro selected in the grid; drives CurrentMacroInstructions and the "Current Macro
        /// Memory" chart entries.
        /// </summary>
        private UInt16 _u16CurrentMacro;
        /// <summary>
        /// Macro targeted by the toolbar's Run and Reset buttons; set from the numeric box and
        /// reset to 0 each time the toolbar is built.
        /// </summary>
        private UInt16 _u16ToolbarMacroNumber;
        /// <summary>
        /// Chart series, each a two-entry list: index 0 is total drive memory, index 1 the current
        /// macro. Values are changed in place by updateMemoryUsageData.
        /// </summary>
        private IEnumerable<DriveMemoryData> _usedMemory;
        private IEnumerable<DriveMemoryData> _freeMemory;
        private IEnumerable<DriveMemoryData> _reservedMemory;

        //background worker for refresh
        private BackgroundWorker _bWorkerRefreshMacroInfo; //prevent main thread from being blocked
        private BackgroundWorker _bWorkerResetAllMacros; //prevent main thread from being blocked
        private BackgroundWorker _bWorkerGetMacroStatus; //prevent main thread from being blocked
        /// <summary>
        /// Replaced on each refresh or reset-all; the matching completion handler closes whichever
        /// instance is current.
        /// </summary>
        private LoadingWindow _loadingWindow; // loading window
        private LoadingViewModel _loadingViewModel; // loading view model

        /// <summary>
        /// Written by the reset-all worker through the dispatcher and read by its completion
        /// handler; OnRefreshMacros clears both.
        /// </summary>
        private bool _bErrorFound;
        private string _sErrorDescription;
        /// <summary>
        /// Set only by the Closed handlers of the confirmation dialogs; cleared before each dialog
        /// so a dismissed dialog leaves it false.
        /// </summary>
        private bool _bResetMacro;
        private bool _bDoResetAll;

        //macro status text box in toolbar
        private ToolbarTextBox status_tbox;

        //image file names
        public string HeaderImage { get { return (string)ResourceNames.ImageConverter.Convert(null, null, "program_memory_48.png", null); } }
        /// <summary>
        /// These properties resolve image file names to usable paths through the shared image
        /// converter each time they are read.
        /// </summary>
        public string WarningImage { get { return (string)ResourceNames.ImageConverter.Convert(null, null, "warning_48.png", null); } }
        public string InfoImage { get { return (string)ResourceNames.ImageConverter.Convert(null, null, "info_32.png", null); } }
        public string RefreshImage { get { return (string)ResourceNames.ImageConverter.Convert(null, null, "refresh_20.png", null); } }

        /// <summary>
        /// Builds the grid states and chart series before any drive is known, so bindings have
        /// data, then wires commands and workers. Only the status worker supports cancellation,
        /// since it loops until told to stop.
        /// </summary>
        public DriveMacrosViewModel()
        {
            //motion controller
            _mcManager = MCManager.Models.MCManagerClass.Instance;

            //style for buttons in cells
            _sButtonStyle = "undefined";

            // Chart series must exist before updateMemoryUsageData runs, because it writes into
            // their elements by index.
            createMemoryUsageData();
            createMemoryUsage();

            //memory usage
            _u16CurrentMacro = 0;

            //commands
            RefreshMacrosCommand = new DelegateCommand<object>(OnRefreshMacros);
            DumpMacrosCommand = new DelegateCommand<object>(OnDumpMacros);
            SetToolbarMacroNumberCommand = new DelegateCommand<object>(OnSetToolbarMacroNumber);
            RunMacroCommand = new DelegateCommand<object>(OnRunMacro);
            StopMacroCommand = new DelegateCommand<object>(OnStopMacro);
            ResetMacroCommand = new DelegateCommand<object>(OnResetMacro);
            ResetAllMacrosCommand = new DelegateCommand<object>(OnResetAllMacros);
            MacroSelectionCommand = new DelegateCommand<object>(OnMacroSelection);

            //background workers
            _bWorkerRefreshMacroInfo = new BackgroundWorker();
            // DoWork runs on a pool thread; RunWorkerCompleted closes the loading window and
            // updates the charts.
            _bWorkerRefreshMacroInfo.DoWork += WorkerDoRefreshMacroInfo;
            _bWorkerRefreshMacroInfo.RunWorkerCompleted += WorkerRefreshMacroInfoCompleted;

            _bWorkerResetAllMacros = new BackgroundWorker();
            _bWorkerResetAllMacros.DoWork += WorkerDoResetAllMacros;
            _bWorkerResetAllMacros.RunWorkerCompleted += WorkerResetAllMacrosCompleted;

            //background worker for reading macro status
            _bWorkerGetMacroStatus = new BackgroundWorker();
            _bWorkerGetMacroStatus.WorkerSupportsCancellation = true;   //enable canceling async operation
            _bWorkerGetMacroStatus.DoWork += WorkerDoGetMacroStatus;
            _bWorkerGetMacroStatus.RunWorkerCompleted += WorkerGetMacroStatusCompleted;
        }

        /// <summary>
        /// Maps the shared documentation flag to Visibility so the view can hide section links
        /// without a converter.
        /// </summary>
        public Visibility AreSectionLinksAvailable
        {
            get
            {
                if (!DocumentationLinks.AreSectionLinksAvailable)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// The memory methods raise a change for this property after rewriting chart values, rather
        /// than notifying the memory collections.
        /// </summary>
        public string SelectedStyle
        {
            get
            {
                return _sButtonStyle;
            }
            set
            {
                _sButtonStyle = value;
                OnPropertyChanged("SelectedStyle");
            }
        }

        //current macro
        public UInt16 CurrentMacro
        {
            get { return _u16CurrentMacro; }
            set
            {
                // CurrentMacroInstructions is derived from this field, so its change notification
                // is raised here too.
                _u16CurrentMacro = value;
                OnPropertyChanged("CurrentMacro");
                OnPropertyChanged("CurrentMacroInstructions");
            }
        }

        //返回現在的Macro有用的Instructions數量
        public string CurrentMacroInstructions
        {
            // Builds "used / capacity" text for the selected macro, e.g. macro 5 holding 12
            // instructions gives "12 / 128".
            get
            {
                string sCurrentMacroInstructions = "";
                // With no controller the count shows as "0 / 128"; if no entry matches the
                // selected macro, only " / 128" remains.
                if (_myMC!=null)
                {
                    //get current macro instructions count
                    foreach (DriveMacroInfo driveMacroInfo in _myMC.MacrosInfoData)
                    {
                        if (driveMacroInfo.MacroNumber == _u16CurrentMacro)
                        {
                            // The count is appended as text, once for each entry whose number
                            // matches.
                            sCurrentMacroInstructions = sCurrentMacroInstructions + driveMacroInfo.MacroInstructionsCount;
                        }
                    }
                }
                else
                {
                    sCurrentMacroInstructions = sCurrentMacroInstructions + "0";
                }

                return sCurrentMacroInstructions + " / " + u16CMacroSize;
            }
        }

        //系統使用Memory
        public IEnumerable<DriveMemoryData> UsedMemory { get { return _usedMemory; } }

        //系統未使用Memory
        public IEnumerable<DriveMemoryData> FreeMemory { get { return _freeMemory; } }

        //系統Memory保留
        public IEnumerable<DriveMemoryData> ReservedMemory { get { return _reservedMemory; } }

        /// <summary>
        /// Exposes the controller chosen by navigation; null before navigation or when the drive is
        /// offline.
        /// </summary>
        public MotionController MC { get { return _myMC; } }

        #region INavigationAware

        /// <summary>
        /// Always true, so Prism reuses this instance for any navigation request to the view.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        /// <summary>
        /// The navigation parameter "ID" names the drive. Without it nothing is set up.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (navigationContext.Parameters["ID"] != null)
            {
                string sCurrentDrive = navigationContext.Parameters["ID"];
                

                // Looks up only online controllers; an offline name yields null.
                _myMC = _mcManager.getOnlineMCByName(sCurrentDrive);
                // The shared current-drive name is set even when the lookup fails.
                _mcManager.CurrentDriveInfo.Name = sCurrentDrive;
                // Called before the null check so the toolbar backup always happens and the
                // RestoreLowerItems call in OnNavigatedFrom stays balanced; controls are added
                // only when a controller was found.
                addToolbarIcons();
                if (_myMC == null) return;

                // MacrosInfoUpdated lives on the controller object, so macro data read on an
                // earlier visit is reused instead of re-read.
                if (!_myMC.MacrosInfoUpdated)
                {
                    //得到Macros Info
                    OnRefreshMacros(null);
                }
                // Shows the current run state and starts polling if a macro is already running.
                GetCurrentMacroStatus();
            }

        }

        /// <summary>
        /// Cancelling makes the polling worker read the status once more and then exit; the toolbar
        /// is then restored to its backup.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            //abort backgroung thread
            if (_bWorkerGetMacroStatus.WorkerSupportsCancellation)
            {
                //cancel async operation
                _bWorkerGetMacroStatus.CancelAsync();
            }

            removeToolbarIcons();
        }


        /// <summary>
        /// False means Prism removes the view from the region when it is deactivated, so each visit
        /// builds a new view model.
        /// </summary>
        public bool KeepAlive
        {
            get { return false; }
        }

        #endregion


        #region Refresh

        public ICommand RefreshMacrosCommand { get; private set; }
        /// <summary>
        /// The worker starts before the loading window is shown, because ShowDialog blocks the UI
        /// thread until the completion handler closes the window through its view model.
        /// </summary>
        public void OnRefreshMacros(object arg)
        {
            try
            {
                _bErrorFound = false;
                _sErrorDescription = "";

                //launch thread to get drive macros info
                if (!_bWorkerRefreshMacroInfo.IsBusy)
                {
                    // If a refresh is already running, no new one starts, but a new loading window
                    // is still shown.
                    _bWorkerRefreshMacroInfo.RunWorkerAsync();
                }

                _loadingViewModel = new LoadingViewModel();
                _loadingViewModel.IsBusy = true;
                _loadingViewModel.Message = "Getting Macros Information from Drive...";

                _loadingWindow = new LoadingWindow();
                _loadingWindow.Height = 150;
                _loadingWindow.Width = 300;
                _loadingWindow.Owner = (ContentControl)Application.Current.MainWindow;
                _loadingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                _loadingWindow.Header = "Please wait";
                _loadingWindow.ResizeMode = ResizeMode.NoResize;
                _loadingWindow.CanMove = false;
                _loadingWindow.setDataContext(_loadingViewModel);
                _loadingWindow.ShowDialog();
            }
            catch(Exception ex)
            {
                MCManager.Models.MCManagerClass.ShowError("Refresh Macros", ex.Message);
            }
        }
        /// <summary>
        /// Reads every macro's code through object 0x2c05: subindex 0x01 selects the macro, 0x02
        /// selects an instruction slot, 0x03 returns that slot's content.
        /// </summary>
        private void WorkerDoRefreshMacroInfo(object sender, DoWorkEventArgs e)
        {

            try
            {
                // Any failed read or write throws and abandons the remaining macros;
                // MacrosInfoUpdated then stays false, so the next navigation refreshes again.
                const string DRIVE_MACROS_INFO_INDEX = "0x2c05";

                //get drive macros data using DMCL code
                foreach (DriveMacroInfo driveMacroInfo in _myMC.MacrosInfoData)
                {

                    // Earlier code and counts are discarded first, so a failure part-way leaves
                    // this macro empty rather than stale.
                    driveMacroInfo.MacroCode = new EmclMacro();
                    driveMacroInfo.MacroInstructionsCount = 0;

                    //choose macro to store data
                    MCObjectIOResult ioResult = _myMC.writeMCObjectToNetworkConfirmed(DRIVE_MACROS_INFO_INDEX, "0x01", driveMacroInfo.MacroNumber.ToString());
                    if (ioResult.ErrorFound)
                    {
                        throw new Exception();
                    }
                    // MacroCode is recorded as a replayable write sequence. It starts with the
                    // macro-select write, then adds a slot-select and value write per instruction,
                    // so three instructions give seven entries.
                    driveMacroInfo.MacroCode.Instructions.Add(new MacroInstruction(DRIVE_MACROS_INFO_INDEX, "0x01", driveMacroInfo.MacroNumber.ToString()));

                    //读取程式码
                    for (int iSub = 0; iSub <= (u16CMacroSize-1); iSub++)//u16CMacroSize (128) - 這個Macro定義指令可以被儲存在一個Macro Buffer中的長度
                    {
                        //write macro instruction number to index 0x2c05, subindex 0x02
                        ioResult = _myMC.writeMCObjectToNetworkConfirmed(DRIVE_MACROS_INFO_INDEX, "0x02", "0x" + iSub.ToString("X"));
                        // Slots are written in hex, e.g. slot 10 is sent as "0xA".
                        if (ioResult.ErrorFound)
                        {
                            throw new Exception();
                        }

                        //read data
                        ioResult = _myMC.readMCObjectFromNetworkConfirmed(DRIVE_MACROS_INFO_INDEX, "0x03");
                        if (ioResult.ErrorFound)
                        {
                            throw new Exception();
                        }

                        //if last instruction was read
                        if (ioResult.Object.Value == "0xFFFFFFF1FFFFFFFF")
                        {
                            // A read equal to the end-marker string ends this macro; the marker is
                            // not stored or counted.
                            break;
                        }

                        //if not last instruction, add it to list
                        driveMacroInfo.MacroCode.Instructions.Add(new MacroInstruction(DRIVE_MACROS_INFO_INDEX, "0x02", "0x" + iSub.ToString("X")));
                        // The value read from subindex 0x03 is stored as a write to that subindex,
                        // so the sequence can later restore the slot.
                        driveMacroInfo.MacroCode.Instructions.Add(new MacroInstruction(DRIVE_MACROS_INFO_INDEX, "0x03", ioResult.Object.Value));
                        // Counts only real instructions, at most 128 per macro; this feeds the
                        // memory charts and instruction text.
                        driveMacroInfo.MacroInstructionsCount++;
                    }
                }

                // Set only after every macro has been read without error.
                _myMC.MacrosInfoUpdated = true;
            }
            catch (Exception)
            {
                // The error box is marshalled to the UI thread because DoWork runs on a pool
                // thread.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    MCManager.Models.MCManagerClass.ShowError("Error", "Unable to refresh Macros Info from Drive");
                }));
            }
        }
        /// <summary>
        /// Closing the loading view model ends the ShowDialog call in OnRefreshMacros, which lets
        /// that method return.
        /// </summary>
        private void WorkerRefreshMacroInfoCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _loadingViewModel.IsBusy = false;
            _loadingViewModel.OnClose(null);

            // The charts and instruction text are recomputed from the freshly read MacrosInfoData.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                //reflect changes on memory usage
                updateMemoryUsageData();

                //notify grid content that could changed
                OnPropertyChanged("CurrentMacroInstructions");

                // Shows an error only if the flag was set. OnRefreshMacros clears it before each
                // run, and the refresh worker itself does not set it.
                if (_bErrorFound)
                {
                    MCManager.Models.MCManagerClass.ShowError("Refresh Macros", _sErrorDescription);
                }
            }));
        }

        #endregion

        #region Dump

        // 另存為檔案
        public ICommand DumpMacrosCommand { get; private set; }
        /// <summary>
        /// Refreshes first so the file holds the drive's current code. The save dialog opens only
        /// after the modal loading window closes.
        /// </summary>
        public void OnDumpMacros(object arg)
        {
            try
            {
                OnRefreshMacros(null);
                // The controller name, reduced to its last backslash segment, is the default file
                // name.
                String time = _myMC.Name;
                SaveFileDialog dlg = new SaveFileDialog();
                dlg.FileName = getFileNameFromCompletePath(time);
                dlg.DefaultExt = ".mlm";
                dlg.Filter = "MotionLab Macro|*.mlm";
                Nullable<bool> result = dlg.ShowDialog();
                
                // The dialog returns null or false on cancel; only an explicit true proceeds.
                if ((bool)(result == true))
                {
                    //read data
                    string path = dlg.FileName;
                    // Splits the chosen path into a folder with a trailing backslash and a file
                    // name, e.g. C:\data\axis1.mlm gives "C:\data\" and "axis1.mlm".
                    String[] Files = dlg.FileName.Split('\\');

                    //folder part of the selected path
                    string UpPath = "";
                    for(int i =0;i< Files.Length -1;i++)
                    {
                        UpPath = UpPath + Files[i] +"\\" ;
                    }
                    //文件名稱，test.mlm file
                    path = Files[Files.Length-1];


                    // The extension check ignores case; a name with another extension is not saved
                    // and no message is shown.
                    if (path.EndsWith(".mlm", true, CultureInfo.InvariantCulture)) //file extension validation
                    {
                        ///////////////////////////////-----Serialier--------- ///////////////////////////////////
                        //save file
                        MacroFileSerializer oMacroFileSerializer = new MacroFileSerializer();

                        // Collects one macro per MacrosInfoData entry, in that list's order, as
                        // the serializer's input.
                        ObservableCollection<EmclMacro> oMacrosData = new ObservableCollection<EmclMacro>();

                        //fill data
                        foreach (DriveMacroInfo driveMacroInfo in _myMC.MacrosInfoData)
                        {
                            oMacrosData.Add(driveMacroInfo.MacroCode);
                        }

                        //serialize data //UpPath //path
                        oMacroFileSerializer.SaveMacrosToMlmFile(UpPath, path, oMacrosData);
                    }
                }

            }
            catch (Exception ex)
            {
                MCManager.Models.MCManagerClass.ShowError("Dump Macros", "Unable to save file: " + ex.Message);
            }

        }

        /// <summary>
        /// Returns the text after the last backslash, or the whole string when there is none.
        /// </summary>
        private String getFileNameFromCompletePath(String sFileName)
        {
            String[] Files = sFileName.Split('\\');
            return Files[Files.Length - 1];//文件名稱，test.mlm file
            
        }
        #endregion

        #region Macro Controls

        public ICommand SetToolbarMacroNumberCommand { get; private set; }
        /// <summary>
        /// The numeric box passes its value; text that is not a number from 0 to 65535, or a null
        /// argument, raises an error and keeps the previous number.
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
                //create exception info
                MCManager.Models.MCManagerClass.ShowError("Set Macro Number", "Macro number could not be set");
            }
        }

        public ICommand RunMacroCommand { get; private set; }
        /// <summary>
        /// Sends the run command for the toolbar's macro number, then polls the status until the
        /// macro stops.
        /// </summary>
        public void OnRunMacro(object arg)
        {
            try
            {
                // If the run write fails this throws, so polling is not started.
                runMacro(_u16ToolbarMacroNumber);

                //launch thread to check macro status
                if (!_bWorkerGetMacroStatus.IsBusy)
                {
                    _bWorkerGetMacroStatus.RunWorkerAsync();
                }
            }
            catch (Exception)
            {
                MCManager.Models.MCManagerClass.ShowError(TOOLBAR_ITEM_RUN_MACRO_BUTTON_TOOLTIP_TEXT, "Unable to run macro " + _u16ToolbarMacroNumber);
            }
        }

        public ICommand StopMacroCommand { get; private set; }
        /// <summary>
        /// Stops motion first; cancelling the poller then makes it read the status one final time
        /// and exit.
        /// </summary>
        public void OnStopMacro(object arg)
        {
            try
            {
                _myMC.StopMovement();

                //stop async operation
                if (_bWorkerGetMacroStatus.WorkerSupportsCancellation)
                {
                    //cancel async operation
                    _bWorkerGetMacroStatus.CancelAsync();
                }
            }
            catch (Exception)
            {
                MCManager.Models.MCManagerClass.ShowError(TOOLBAR_ITEM_STOP_MACRO_BUTTON_TOOLTIP_TEXT, "Unable to stop macros");
            }
        }

        public ICommand ResetMacroCommand { get; private set; }
        /// <summary>
        /// ShowDialog blocks until the dialog closes, and the Closed handler has set the flag by
        /// then, so the check below sees the user's answer.
        /// </summary>
        public void OnResetMacro(object arg)
        {
            _bResetMacro = false;

            //confirmation window
            string sHeaderText = TOOLBAR_ITEM_RESET_MACRO_BUTTON_TOOLTIP_TEXT;
            string sInformationText = "This will reset macro code in Drive and motor movement will be stopped. Are you sure to continue?";
            string sWarningText = "";
            string sWarningTextDetail = "";

            UserInteractionWindow oUserInteractionWindow = new UserInteractionWindow(UserWindowType.AcceptCancel, sHeaderText, sInformationText, sWarningText, sWarningTextDetail);
            oUserInteractionWindow.Owner = (ContentControl)Application.Current.MainWindow;
            oUserInteractionWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            oUserInteractionWindow.Closed += new EventHandler<WindowClosedEventArgs>(OnClosedResetMacro);
            oUserInteractionWindow.ShowDialog();


            if (_bResetMacro)
            {
                try
                {
                    // Motion is stopped before the macro's code is cleared.
                    _myMC.StopMovement();

                    resetMacro(_u16ToolbarMacroNumber);
                }
                catch (Exception)
                {
                    MCManager.Models.MCManagerClass.ShowError(TOOLBAR_ITEM_RESET_MACRO_BUTTON_TOOLTIP_TEXT, "Unable to reset macro " + _u16ToolbarMacroNumber);
                }

                // Runs whether or not the reset succeeded, so the grid and charts show what the
                // drive really holds.
                OnRefreshMacros(null);
            }
        }
        /// <summary>
        /// Only an explicit accept sets the flag; cancel or close leaves it false.
        /// </summary>
        private void OnClosedResetMacro(object sender, WindowClosedEventArgs e)
        {
            if (e.DialogResult == true)
            {
                _bResetMacro = true;
            }
        }

        public ICommand ResetAllMacrosCommand { get; private set; }
        /// <summary>
        /// Same confirmation pattern as OnResetMacro, but the reset runs on a worker behind a modal
        /// loading window.
        /// </summary>
        public void OnResetAllMacros(object arg)
        {
            _bDoResetAll = false;

            //confirmation window
            string sHeaderText = TOOLBAR_ITEM_RESET_ALL_MACROS_BUTTON_TOOLTIP_TEXT;
            string sInformationText = "This will reset all macros code in Drive and motor movement will be stopped. Are you sure to continue?";
            string sWarningText = "";
            string sWarningTextDetail = "";

            UserInteractionWindow oUserInteractionWindow = new UserInteractionWindow(UserWindowType.AcceptCancel, sHeaderText, sInformationText, sWarningText, sWarningTextDetail);
            oUserInteractionWindow.Owner = (ContentControl)Application.Current.MainWindow;
            oUserInteractionWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            oUserInteractionWindow.Closed += new EventHandler<WindowClosedEventArgs>(OnClosedResetAllMacros);
            oUserInteractionWindow.ShowDialog();



            if (_bDoResetAll)
            {
                try
                {
                    _bErrorFound = false;
                    _sErrorDescription = "";

                    //launch thread to reset macros
                    if (!_bWorkerResetAllMacros.IsBusy)
                    {
                        // Started before the loading window is shown, since ShowDialog blocks
                        // until the completion handler closes it.
                        _bWorkerResetAllMacros.RunWorkerAsync();
                    }

                    _loadingViewModel = new LoadingViewModel();
                    _loadingViewModel.IsBusy = true;
                    _loadingViewModel.Message = "Reseting All Macros from Drive.";

                    _loadingWindow = new LoadingWindow();
                    _loadingWindow.Height = 150;
                    _loadingWindow.Width = 250;
                    _loadingWindow.Owner = (ContentControl)Application.Current.MainWindow;
                    _loadingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    _loadingWindow.Header = "Please wait";
                    _loadingWindow.ResizeMode = ResizeMode.NoResize;
                    _loadingWindow.CanMove = false;
                    _loadingWindow.setDataContext(_loadingViewModel);
                    _loadingWindow.ShowDialog();
                }
                catch(Exception ex)
                {
                    MCManager.Models.MCManagerClass.ShowError(TOOLBAR_ITEM_RESET_ALL_MACROS_BUTTON_TOOLTIP_TEXT, ex.Message);
                }
            }
        }
        /// <summary>
        /// Only an explicit accept sets the flag; cancel or close leaves it false.
        /// </summary>
        private void OnClosedResetAllMacros(object sender, WindowClosedEventArgs e)
        {
            if (e.DialogResult == true)
            {
                _bDoResetAll = true;
            }
        }
        /// <summary>
        /// Runs on a pool thread: stops motion, then resets macros 0 to 59 in order.
        /// </summary>
        private void WorkerDoResetAllMacros(object sender, DoWorkEventArgs e)
        {

            try
            {
                _myMC.StopMovement();

                // The first failure ends the loop, so later macros keep their code.
                for (UInt16 u16Macro = 0; u16Macro < 60; u16Macro++)
                {
                    resetMacro(u16Macro);
                }
            }
            catch (Exception ex)
            {
                // The error is stored on the UI thread and shown by the completion handler after
                // the refresh.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    _bErrorFound = true;
                    _sErrorDescription = "Reset All Macros failed: " + ex.Message;
                }));
            }
        }
        /// <summary>
        /// Closes the reset loading window, then refreshes so the grid reflects the cleared macros.
        /// </summary>
        private void WorkerResetAllMacrosCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _loadingViewModel.IsBusy = false;
            _loadingViewModel.OnClose(null);

            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                // Copied first because OnRefreshMacros clears _bErrorFound and _sErrorDescription;
                // without the copy the reset error would be lost.
                bool bResetErrorFound = _bErrorFound;
                string sResetErrorDescription = _sErrorDescription;
                // Opens its own modal loading window; the reset error is shown only after that
                // refresh completes.
                OnRefreshMacros(null);

                if (bResetErrorFound)
                {
                    MCManager.Models.MCManagerClass.ShowError(TOOLBAR_ITEM_RESET_ALL_MACROS_BUTTON_TOOLTIP_TEXT, sResetErrorDescription);
                }
            }));
        }

        #endregion

        #region Macro Selection

        public ICommand MacroSelectionCommand { get; private set; }
        /// <summary>
        /// Called from the grid with the macro number; a null argument is ignored.
        /// </summary>
        public void OnMacroSelection(object arg)
        {
            if (arg != null)
            {
                try
                {
                    // The argument is converted with Convert.ToUInt16, so a boxed 7 or the text
                    // "7" both select macro 7; a bad value raises an error.
                    CurrentMacro = Convert.ToUInt16(arg);

                    // Recomputes the per-macro chart entries for the newly selected macro; this
                    // needs _myMC to be set.
                    updateMemoryUsageData();

                    // Finds the toolbar's numeric box by name so it follows the grid selection;
                    // when the box is absent nothing changes.
                    IToolbarElement oToolbarElement = Toolbar.Instance.LowerItems
                    .Where((toolbarElement) => toolbarElement.Name == TOOLBAR_ITEM_MACRO_NUMERIC_BOX_NAME)
                    .FirstOrDefault();


                    if ((oToolbarElement != null) && (oToolbarElement is ToolbarNumericBox))
                    {
                        ((ToolbarNumericBox)oToolbarElement).Value = (int)CurrentMacro;
                    }
                }
                catch (Exception ex)
                {
                    MCManager.Models.MCManagerClass.ShowError("OnMacroSelection", ex.Message);
                }
            }
        }

        #endregion

        #region Memory Usage

        /// <summary>
        /// One grid state per usable macro, 0 to 59, each starting Empty.
        /// </summary>
        private void createMemoryUsageData()
        {
            _gridStates = new ObservableCollection<MacroGridState>();

            for (UInt16 u16I = 0; u16I < 60; u16I++)
            {
                _gridStates.Add(MacroGridState.Empty);
            }
        }
        /// <summary>
        /// Builds the chart series once. Before any data is read, total memory shows reserved
        /// 0.0625 and free 0.9375, and the current macro shows fully free.
        /// </summary>
        private void createMemoryUsage()
        {

            const double dBiasFactor = (((double)u16CBiosMacros * (double)u16CMacroSize) / 8192); // 512 / 8192 words -> 6.25 %
            const double dFreeFactor = 1.0 - dBiasFactor;

            // Each series is created only if null, so repeated calls keep the objects the view is
            // bound to.
            if (_usedMemory == null)
            {
                _usedMemory = new List<DriveMemoryData>
                {
                    new DriveMemoryData("Total Drive Memory", 0), //引擎Memory使用
                    new DriveMemoryData("Current Macro Memory", 0) // Macro使用
                };
            }
            if (_freeMemory == null)
            {
                _freeMemory = new List<DriveMemoryData>
                {
                    new DriveMemoryData("Total Drive Memory", dFreeFactor), //引擎Memory尚未使用
                    new DriveMemoryData("Current Macro Memory", 1) //Macro尚未使用
                };
            }
            if (_reservedMemory == null)
            {
                _reservedMemory = new List<DriveMemoryData>
                {
                    new DriveMemoryData("Total Drive Memory", dBiasFactor), //記憶體預設為固定保留區域 
                    new DriveMemoryData("Current Macro Memory", 0) //Macro Memory Usage
                };
            }

            OnPropertyChanged("SelectedStyle");
        }
        /// <summary>
        /// Fills the charts from MacrosInfoData: index 0 is the share of all 8192 words, index 1
        /// the share of the selected macro's 128 slots.
        /// </summary>
        private void updateMemoryUsageData()
        {

            double dMacroMemoryUsage = 0;
            double dMacroMemoryFree = 0;
            double dAllMacroMemoryUsage = 0;

            // Sums every macro's count, and takes the selected macro's own count and free slots
            // along the way.
            foreach (DriveMacroInfo driveMacroInfo in _myMC.MacrosInfoData)
            {
                // If no entry matches the selected macro, its used and free values both stay 0.
                if (driveMacroInfo.MacroNumber == _u16CurrentMacro)
                {
                    //usage is macro instructions count
                    dMacroMemoryUsage = driveMacroInfo.MacroInstructionsCount;

                    //free macro space is total space minus used space
                    dMacroMemoryFree = (u16CMacroSize - driveMacroInfo.MacroInstructionsCount);
                }

                //compute all macro instructions usage
                dAllMacroMemoryUsage += driveMacroInfo.MacroInstructionsCount;
            }

            //reflect computed data in graphs
            _usedMemory.ElementAt(0).Value = dAllMacroMemoryUsage / u16CDriveSize;
            // Free total memory excludes the reserved 512 words. For example, 300 instructions
            // overall give used 300/8192 ≈ 0.037 and free 7380/8192 ≈ 0.901, so used, free and the
            // reserved 0.0625 add to 1.
            _freeMemory.ElementAt(0).Value = (u16CDriveSize - dAllMacroMemoryUsage - ((u16CBiosMacros * u16CMacroSize))) / (double)u16CDriveSize;

            // For example, 20 instructions in the selected macro give used 20/128 = 0.156 and free
            // 108/128 = 0.844.
            _usedMemory.ElementAt(1).Value = dMacroMemoryUsage / u16CMacroSize;
            _freeMemory.ElementAt(1).Value = dMacroMemoryFree / (double)u16CMacroSize;

            OnPropertyChanged("SelectedStyle");
        }

        #endregion

        #region Macro Commands

        /// <summary>
        /// Resets one macro by writing its number, in decimal, to object 0x2c04 subindex 0x04.
        /// </summary>
        private void resetMacro(int i32MacroNumber)
        {
            const string RESET_MACRO_COMMAND_INDEX = "0x2c04";
            const string RESET_MACRO_COMMAND_SUBINDEX = "0x04";

            try
            {
                MCObjectIOResult ioResult = _myMC.writeMCObjectToNetworkConfirmed(RESET_MACRO_COMMAND_INDEX, RESET_MACRO_COMMAND_SUBINDEX, i32MacroNumber.ToString());
                if (ioResult.ErrorFound)
                {
                    throw new Exception();
                }
            }
            catch (Exception)
            {
                // Any failure, including an error flag on the result, is rethrown as a new
                // exception naming the macro; the original detail is dropped.
                throw new Exception("Unable to reset macro " + i32MacroNumber);
            }
        }

        /// <summary>
        /// Starts one macro by writing its number, in decimal, to object 0x2c04 subindex 0x07.
        /// </summary>
        private void runMacro(int i32MacroNumber)
        {
            const string RUN_MACRO_COMMAND_INDEX = "0x2c04";
            const string RUN_MACRO_COMMAND_SUBINDEX = "0x07";

            try
            {
                MCObjectIOResult ioResult = _myMC.writeMCObjectToNetworkConfirmed(RUN_MACRO_COMMAND_INDEX, RUN_MACRO_COMMAND_SUBINDEX, i32MacroNumber.ToString());
                if (ioResult.ErrorFound)
                {
                    throw new Exception();
                }
            }
            catch (Exception)
            {
                // Any failure, including an error flag on the result, is rethrown as a new
                // exception naming the macro.
                throw new Exception("Unable to run macro " + i32MacroNumber);
            }
        }

        #endregion
        #region Macro Status

        /// <summary>
        /// Status object cached by GetCurrentMacroStatus and reused by the polling worker; null
        /// when the controller has no such object.
        /// </summary>
        private MCObject mcObj_macroStatus;

        /// <summary>
        /// Reads object 0x2c0a subindex 0x03 once: 255 means running and starts polling, 0 means
        /// stopped, and any other value leaves the display as it was.
        /// </summary>
        private void GetCurrentMacroStatus()
        {
            const string MACRO_STATUS_INDEX = "0x2c0a";
            const string MACRO_STATUS_SUBINDEX = "0x03";

            try
            {
                // A null result means the controller does not define this object, so the status
                // shows N/A.
                mcObj_macroStatus = _myMC.getObjectByIndex(MACRO_STATUS_INDEX, MACRO_STATUS_SUBINDEX);
                if (mcObj_macroStatus != null)
                {
                    MCObjectIOResult ioResult = _myMC.readMCObjectFromNetworkConfirmed(mcObj_macroStatus);
                    if (ioResult.ErrorFound)
                    {
                        throw new Exception();
                    }

                    int i32MacroStatus = DataConverter.getNumericValue32(ioResult.Object.Value);
                    if (i32MacroStatus == 255)
                    {
                        updateMacroStatus(MACROSTATUS_RUN);

                        // Starts polling only if it is not already running, so a second start
                        // cannot happen.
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
                    //not available
                    updateMacroStatus(MACROSTATUS_NA);
                }
            }
            catch (Exception)
            {
                // A failed read shows an error and sets the status to N/A.
                MCManager.Models.MCManagerClass.ShowError("Unable to read macro status");
                updateMacroStatus(MACROSTATUS_NA);
            }
        }

        /// <summary>
        /// Polls the status object on a pool thread at the configured interval. It ends when the
        /// macro stops, when the object is missing, or on cancellation.
        /// </summary>
        private void WorkerDoGetMacroStatus(object sender, DoWorkEventArgs e)
        {

            BackgroundWorker backgroundWorker = sender as BackgroundWorker;

            // The configured interval is read as an unsigned number of milliseconds and compared
            // against getEllapsedMilliseconds.
            uint uiPollingTime = Convert.ToUInt32(ConfigurationManager.Instance.GetValue("MacrosPollingTime"));

            MCManager.Models.Timer timer = new MCManager.Models.Timer();
            timer.getTick();
            // A value of 0 means no poll has happened yet, so the first pass polls at once.
            long lLastPolling = 0;

            // Cancellation is checked before each interval; a cancelled run still does one last
            // read so the display shows the final state.
            while (true)
            {
                //if the BackgroundWorker is cancalling this wokers, enable the CancelEventArgs
                if (backgroundWorker.CancellationPending)
                {
                    //check status one last time
                    if (mcObj_macroStatus != null)
                    {
                        // An exception here ends the worker; BackgroundWorker passes it to
                        // WorkerGetMacroStatusCompleted in the event args.
                        MCObjectIOResult ioResult = _myMC.readMCObjectFromNetworkConfirmed(mcObj_macroStatus);
                        if (ioResult.ErrorFound)
                        {
                            throw new Exception();
                        }

                        int i32MacroStatus = DataConverter.getNumericValue32(ioResult.Object.Value);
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
                        //not available
                        updateMacroStatus(MACROSTATUS_NA);
                    }

                    //stop async op.
                    e.Cancel = true;
                    // Setting Cancel marks the run as cancelled for the completion handler.
                    return;
                }

                // Measures time since the last poll to decide between reading now and sleeping.
                long lNow = timer.getTick();

                double dEllapsedTime;
                // Forces the first pass to count as a full interval, so the status is read right
                // away.
                if (lLastPolling == 0)
                {
                    dEllapsedTime = uiPollingTime;
                }
                else
                {
                    dEllapsedTime = timer.getEllapsedMilliseconds(lLastPolling, lNow);
                }

                // Reads only when a full interval has passed; otherwise the else branch sleeps for
                // the remainder.
                if (dEllapsedTime >= uiPollingTime)
                {
                    try
                    {
                        if (mcObj_macroStatus != null)
                        {
                            MCObjectIOResult ioResult = _myMC.readMCObjectFromNetworkConfirmed(mcObj_macroStatus);
                            if (ioResult.ErrorFound)
                            {
                                throw new Exception();
                            }

                            int i32MacroStatus = DataConverter.getNumericValue32(ioResult.Object.Value);
                            if (i32MacroStatus == 255)
                            {
                                updateMacroStatus(MACROSTATUS_RUN);
                            }
                            else if (i32MacroStatus == 0)
                            {
                                updateMacroStatus(MACROSTATUS_STOP);

                                //stop async op.
                                e.Cancel = true;
                                // A stopped macro ends polling; the next Run starts a new worker.
                                break;
                            }
                        }
                        else
                        {
                            //not available
                            updateMacroStatus(MACROSTATUS_NA);

                            //stop async op.
                            e.Cancel = true;
                            // Without a status object there is nothing to poll, so the loop ends.
                            break;
                        }
                    }
                    catch (Exception)
                    {
                        // A transient read error shows N/A but keeps polling.
                        updateMacroStatus(MACROSTATUS_NA);
                    }

                    // Time is taken after the read, so the interval runs from the end of one poll
                    // to the start of the next.
                    lLastPolling = timer.getTick();
                }
                else
                {
                    // Sleeps only for what is left, e.g. a 500 ms interval with 120 ms elapsed
                    // sleeps 380 ms.
                    Thread.Sleep((int)(uiPollingTime - (uint)dEllapsedTime));
                }
            }
        }
        /// <summary>
        /// The worker has already updated the status display, so nothing is left to do here.
        /// </summary>
        private void WorkerGetMacroStatusCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }
        #endregion

        #region Toolbar
        /// <summary>
        /// Adds this view's controls to the shared lower toolbar, left to right in the order added.
        /// </summary>
        private void addToolbarIcons()
        {
            
            // Always backs up the current items, even with no controller, so RestoreLowerItems in
            // removeToolbarIcons undoes exactly this view's additions.
            Toolbar.Instance.BackupLowerItems();

            // Without a controller no controls are added, and status_tbox stays unset.
            if (_myMC != null)
            {
                //attach event to 'Refresh Macros in Drive' button
                ToolbarButton refreshMacrosButton = new ToolbarButton(TOOLBAR_ITEM_REFRESH_MACROS_BUTTON_NAME, TOOLBAR_ITEM_REFRESH_MACROS_BUTTON_TEXT, (string)ResourceNames.ImageConverter.Convert(null, null, "refresh_20.png", null), TOOLBAR_ITEM_REFRESH_MACROS_BUTTON_TOOLTIP_TEXT, RefreshMacrosCommand);
                Toolbar.Instance.LowerItems.Add(refreshMacrosButton);

                //dump macro to file
                ToolbarButton dumpMacrosButton = new ToolbarButton(TOOLBAR_ITEM_DUMP_MACROS_BUTTON_NAME, TOOLBAR_ITEM_DUMP_MACROS_BUTTON_TEXT, "../Resources/download_Allmacros.png", TOOLBAR_ITEM_DUMP_MACROS_BUTTON_TOOLTIP_TEXT, DumpMacrosCommand);
                Toolbar.Instance.LowerItems.Add(dumpMacrosButton);

                ToolbarSeparator separator0 = new ToolbarSeparator(TOOLBAR_ITEM_SEPARATOR_0_NAME);
                Toolbar.Instance.LowerItems.Add(separator0);


                //macro controls toolbar
                _u16ToolbarMacroNumber = 0;
                // Limited to 0 to 59, the usable macro numbers; its value changes reach
                // OnSetToolbarMacroNumber through SetToolbarMacroNumberCommand.
                ToolbarNumericBox macroNumberNumericBox = new ToolbarNumericBox(TOOLBAR_ITEM_MACRO_NUMERIC_BOX_NAME, TOOLBAR_ITEM_MACRO_NUMERIC_BOX_TEXT_SIZE, TOOLBAR_ITEM_MACRO_NUMERIC_BOX_WIDTH, TOOLBAR_ITEM_MACRO_NUMERIC_BOX_TEXT, (int)_u16ToolbarMacroNumber, TOOLBAR_ITEM_MACRO_NUMERIC_BOX_MINIMUM_VALUE, 59, SetToolbarMacroNumberCommand);
                Toolbar.Instance.LowerItems.Add(macroNumberNumericBox);


                ToolbarButton runMacroButton = new ToolbarButton(TOOLBAR_ITEM_RUN_MACRO_BUTTON_NAME, TOOLBAR_ITEM_RUN_MACRO_BUTTON_TEXT, "../Resources/run.png", TOOLBAR_ITEM_RUN_MACRO_BUTTON_TOOLTIP_TEXT, RunMacroCommand);
                Toolbar.Instance.LowerItems.Add(runMacroButton);
                
                ToolbarButton stopMacroButton = new ToolbarButton(TOOLBAR_ITEM_STOP_MACRO_BUTTON_NAME, TOOLBAR_ITEM_STOP_MACRO_BUTTON_TEXT, "../Resources/stop.png", TOOLBAR_ITEM_STOP_MACRO_BUTTON_TOOLTIP_TEXT, StopMacroCommand);
                Toolbar.Instance.LowerItems.Add(stopMacroButton);
                
                ToolbarButton resetMacroButton = new ToolbarButton(TOOLBAR_ITEM_RESET_MACRO_BUTTON_NAME, TOOLBAR_ITEM_RESET_MACRO_BUTTON_TEXT, "../Resources/reset.png", TOOLBAR_ITEM_RESET_MACRO_BUTTON_TOOLTIP_TEXT, ResetMacroCommand);
                Toolbar.Instance.LowerItems.Add(resetMacroButton);

                ToolbarSeparator separator1 = new ToolbarSeparator(TOOLBAR_ITEM_SEPARATOR_1_NAME);
                Toolbar.Instance.LowerItems.Add(separator1);


                //macro status
                status_tbox = new ToolbarTextBox(TOOLBAR_ITEM_STATUS_TEXTBOX_NAME, TOOLBAR_ITEM_STATUS_TEXTBOX_TEXT, 
                    TOOLBAR_ITEM_STATUS_TEXTBOX_DEFAULT_VALUE, TOOLBAR_ITEM_STATUS_TEXTBOX_TEXT_SIZE, true, TOOLBAR_ITEM_STATUS_TEXTBOX_TEXT_COLOR);
               
                status_tbox.IsEnabled = false; // Status readBack Field must be disable
                Toolbar.Instance.LowerItems.Add(status_tbox);
                
                ToolbarSeparator separator3 = new ToolbarSeparator(TOOLBAR_ITEM_SEPARATOR_3_NAME);
                Toolbar.Instance.LowerItems.Add(separator3);

                ToolbarButton resetAllMacroButton = new ToolbarButton(TOOLBAR_ITEM_RESET_ALL_MACROS_BUTTON_NAME, TOOLBAR_ITEM_RESET_ALL_MACROS_BUTTON_TEXT, "../Resources/resetAll.png", TOOLBAR_ITEM_RESET_ALL_MACROS_BUTTON_TOOLTIP_TEXT, ResetAllMacrosCommand);
                Toolbar.Instance.LowerItems.Add(resetAllMacroButton);

                ToolbarSeparator separator4 = new ToolbarSeparator(TOOLBAR_ITEM_SEPARATOR_4_NAME);
                Toolbar.Instance.LowerItems.Add(separator4);
            }
        }
        private void removeToolbarIcons()
        {
            Toolbar.Instance.RestoreLowerItems();
        }
        /// <summary>
        /// Shows the status as text and colour in the toolbar box; it needs status_tbox, which
        /// exists only after addToolbarIcons ran with a controller.
        /// </summary>
        private void updateMacroStatus(uint uiStatus)
        {
            string sStatus;
            Color oStatusColor;
            // STOP shows red "STOPPED", RUN shows green "RUNNING..."; any other value falls
            // through to the default.
            switch (uiStatus)
            {
                case MACROSTATUS_STOP:
                    sStatus = "STOPPED";
                    oStatusColor = Color.FromRgb(0xC9, 0x00, 0x00);
                    break;
                case MACROSTATUS_RUN:
                    sStatus = "RUNNING...";
                    oStatusColor = Color.FromRgb(0x0A, 0x69, 0x0B);
                    break;
                case MACROSTATUS_NA:
                // Unknown values are shown the same as N/A, in the same grey used when the box is
                // created.
                default:
                    sStatus = TOOLBAR_ITEM_STATUS_TEXTBOX_DEFAULT_VALUE;
                    oStatusColor = Color.FromRgb(0x55, 0x55, 0x55);
                    break;
            }
            status_tbox.Value = sStatus;
            status_tbox.Color = oStatusColor;
        }
        #endregion
    }
}
