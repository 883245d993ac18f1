/*
 * Lets the user edit one macro's function list and send it to a file or to the controller, keeping
 * toolbar state and memory figures in step with each edit. Each editing command, when it goes
 * ahead, changes the macro, raises Functions, calls UpdateMemoryCharts, and then calls
 * SelectFunction. UpdateMemoryCharts recomputes usage, notifies the owner through
 * SizeRecalcCommand and refreshes button states. SelectFunction reports the macro number and
 * selection to the owner. Writing to the drive passes through a yes/no dialog, a BackgroundWorker
 * and a modal loading window; the worker and its completed handler share an error flag and text.
 * Copy or move hands off to a separate dialog and reads its result back from the main region's
 * Context, and after OnClose the macro and controller references are null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Microsoft.Win32;
using MCManager.Models;
using MCComposer.Models;
using MCManager.ViewModels;
using MCManager.Views;
using MCComposer.Views;
using System.Windows.Controls;
using System.Windows.Threading;
using CommonServiceLocator;
using Microsoft.Practices.Prism.Regions;

namespace MCComposer.ViewModels
{
    /// <summary>
    /// View model for editing one macro: function list, toolbar state, undo/redo, memory charts,
    /// saving to file and writing to the drive.
    /// </summary>
    public class MacroViewModel : ViewModelBase
    {
        #region Regions
        /// <summary>
        /// Resolved from the service locator; it is used only to reach the main region's Context,
        /// which is how the copy dialog returns its settings.
        /// </summary>
        private readonly IRegionManager _regionManager;
        #endregion Regions

        #region Members
        /// <summary>
        /// The controller being edited for: its Name finds the drive file, its Type decides whether
        /// the Write button exists, and it performs every drive write. OnClose sets it to null.
        /// </summary>
        private MotionController _myMC;
        /// <summary>
        /// The macro being edited. Most members use it without a null check; only the write, save
        /// and CreateUndo paths test it first. It is null after OnClose and may become null after
        /// UpdateFunctions.
        /// </summary>
        private ComposerMacro _macro;
        private RadWindow _window;
        /// <summary>
        /// Set by the view. OnAddFunction reads its selection to place new functions, and
        /// SelectFunction writes its selection, but only for a non-null function.
        /// </summary>
        private RadGridView _gridView;

        /// <summary>
        /// The *Enabled helpers find buttons in this collection by Name, so the names given in
        /// CreateToolbarItems act as lookup keys.
        /// </summary>
        private ObservableCollection<IToolbarElement> _toolbarItems;

        /// <summary>
        /// Written by SelectFunction and by the SelectedFunction setter; whether it is null decides
        /// if the Delete button is enabled.
        /// </summary>
        private IComposerFunction _selectedFunction;
        /// <summary>
        /// Passed to FunctionFactory.Create for each new function, so value changes in a function
        /// reach the owner through it. OnClose sets it to null.
        /// </summary>
        private OnChangedValuesDelegate _functionValesChangedDelegate;

        /// <summary>
        /// Holds the display string, which may be a Description text rather than the enum name, and
        /// OnAddFunction converts it back.
        /// </summary>
        private string _selectedFunctionType;
        private ObservableCollection<string> _functionTypes;
        /// <summary>
        /// Handed to the toolbar combo, so it must exist before CreateToolbarItems runs.
        /// </summary>
        private SelectedFunctionTypeDelegate _functionTypeChanged;

        #region DonwloadMacro
        /// <summary>
        /// Runs WorkerDoDownloadMacro off the UI thread; it is created once in the constructor and
        /// reused for every write.
        /// </summary>
        private BackgroundWorker _bWorkerDownloadMacro;
        /// <summary>
        /// A new window and view model are built for each write; the completed handler closes the
        /// window through the view model.
        /// </summary>
        private LoadingWindow _loadingWindow;
        private LoadingViewModel _loadingViewModel;

        /// <summary>
        /// Reset on the UI thread before each write, set by the worker through the dispatcher, and
        /// read by the completed handler.
        /// </summary>
        private bool _bErrorFound;
        private string _sErrorDescription;
        #endregion DownloadMacro

        /// <summary>
        /// False before the confirm dialog opens; true only if its Closed handler saw DialogResult
        /// true.
        /// </summary>
        private bool bExecuteDownload;

        /// <summary>
        /// Set from the last save dialog; the path keeps its trailing backslash so it can be joined
        /// directly with the name.
        /// </summary>
        private string sMacrosFilePath;
        private string sMacrosFileName;
        #endregion Members

        #region Properties

        /// <summary>
        /// Used as Owner for every dialog this view model opens, so they centre on the editor.
        /// </summary>
        public RadWindow Window
        {
            get
            {
                return _window;
            }

            set
            {
                _window = value;
                OnPropertyChanged("Window");
            }
        }

        /// <summary>
        /// Passed to the copy dialog as the origin slot and included in every selection report.
        /// </summary>
        public UInt16 MacroNumber
        {
            get
            {
                return _macro.Number;
            }
        }

        #region Toolbar
        /// <summary>
        /// The setter replaces the whole collection; CreateToolbarItems instead fills the field
        /// directly and raises the change itself.
        /// </summary>
        public ObservableCollection<IToolbarElement> ToolbarItems
        {
            get
            {
                return _toolbarItems;
            }

            set
            {
                _toolbarItems = value;
                OnPropertyChanged("ToolbarItems");
            }
        }

        /// <summary>
        /// These relative paths are resolved by the view; CreateToolbarItems passes its own literal
        /// paths rather than reading these properties.
        /// </summary>
        public string AddFunctionImage
        {
            get
            {
                return @"../Resources/add.png";
            }
        }

        public string DeleteFunctionImage
        {
            get
            {
                return @"../Resources/remove.png";
            }
        }

        public string DeleteAllFunctionsImage
        {
            get
            {
                return @"../Resources/removeAll.png";
            }
        }

        public string UnDoImage
        {
            get
            {
                return @"../Resources/undo.png";
            }
        }

        public string ReDoImage
        {
            get
            {
                return @"../Resources/redo.png";
            }
        }
        #endregion Toolbar

        /// <summary>
        /// Exposes the macro's own collection, so the grid binds to the macro's list; the setter
        /// replaces the list on the macro.
        /// </summary>
        public ObservableCollection<IComposerFunction> Functions
        {
            get
            {
                return _macro.Functions;
            }

            set
            {
                _macro.Functions = value;
                OnPropertyChanged("Functions");
            }
        }

        /// <summary>
        /// The combo callback OnFunctionTypeChanged writes the field directly and raises no change
        /// notification; only this setter does.
        /// </summary>
        public string SelectedFunctionType
        {
            get
            {
                return _selectedFunctionType;
            }

            set
            {
                _selectedFunctionType = value;
                OnPropertyChanged("SelectedFunctionType");
            }
        }

        public ObservableCollection<string> FunctionTypes
        {
            get { return _functionTypes; }
            set
            {
                _functionTypes = value;
                OnPropertyChanged("FunctionTypes");
            }
        }

        /// <summary>
        /// Unlike SelectFunction, this setter neither reports to the owner nor updates the Delete
        /// button.
        /// </summary>
        public IComposerFunction SelectedFunction
        {
            get
            {
                return _selectedFunction;
            }

            set
            {
                _selectedFunction = value;
                OnPropertyChanged("SelectedFunction");
            }
        }

        /// <summary>
        /// Assigned by the view after construction, which is why the constructor's
        /// SelectFunction(null) must not touch it.
        /// </summary>
        public RadGridView GridView
        {
            get { return _gridView; }
            set
            {
                _gridView = value;
                OnPropertyChanged("GridView");
            }
        }
        #endregion Properties

        #region Commands
        /// <summary>
        /// Supplied by the owner; executed with the target macro number after a successful copy or
        /// move, and with null from OnClose.
        /// </summary>
        public ICommand MacroSelectionCommand { get;
            private set;
        }

        /// <summary>
        /// Supplied by the owner and executed with null by UpdateMemoryCharts after memory usage
        /// has been recomputed.
        /// </summary>
        public ICommand SizeRecalcCommand { get;
            private set;
        }

        /// <summary>
        /// Receives a List of macro number and function; the list is cleared right after Execute,
        /// so a receiver must copy the values and not keep the list.
        /// </summary>
        public ICommand FunctionSelectionCommand { get;
            private set;
        }

        public DelegateCommand AddFunctionCommand { get; private set; }
        /// <summary>
        /// Any failure, including an unparsable type, a missing grid or an error from the factory
        /// or the macro, ends in the same generic error message and leaves the selection unchanged.
        /// </summary>
        public void OnAddFunction(object arg)
        {
            try
            {
                // Display names in the type combo may hold spaces; removing them must give an
                // EFunctionType member name, or Parse throws and the add is reported as failed.
                string functionType = SelectedFunctionType.Replace(" ", "");
                // Enum.Parse here is case-sensitive, so the display name with spaces removed must
                // match a member name exactly.
                EFunctionType type = (EFunctionType)Enum.Parse(typeof(EFunctionType), functionType);

                // Null when nothing is selected in the grid; the macro receives it as the position
                // reference either way.
                IComposerFunction pSelectedFunction = (IComposerFunction)GridView.SelectedItem;

                // The controller is passed so the new function can be built for it.
                IComposerFunction newFunction = FunctionFactory.Create(type, _functionValesChangedDelegate, _myMC);

                // The new function is placed relative to the grid's current selection, which may
                // be null.
                _macro.addFunction(newFunction, pSelectedFunction);

                // Raised before the memory refresh so the grid shows the new row; SelectFunction
                // then highlights it.
                OnPropertyChanged("Functions");
                UpdateMemoryCharts();
                SelectFunction(newFunction);
                
            }
            catch (Exception ex)
            {
                MCManagerClass.ShowError("Unable to add function");
            }
        }

        public DelegateCommand DeleteFunctionCommand { get; private set; }
        /// <summary>
        /// The argument comes from the view; passing anything other than an
        /// ObservableCollection&lt;object&gt; fails the cast and shows the generic delete error.
        /// </summary>
        public void OnDeleteFunction(object arg)
        {
            try
            {
                // A null argument is treated as nothing selected and reported to the user instead
                // of throwing.
                if (arg != null)
                {
                    // The argument is expected to be the grid's selected-items collection; it is
                    // cleared afterwards so the view drops the deleted rows from its selection.
                    ObservableCollection<object> itemsToDelete = (ObservableCollection<object>)arg;

                    if (itemsToDelete != null)
                    {
                        // All items are handed over in one call, so a multi-row selection is
                        // removed in one step.
                        _macro.DeleteFunctions(itemsToDelete);
                        OnPropertyChanged("Functions");
                        UpdateMemoryCharts();

                        // After a delete the selection moves to the first remaining function, or
                        // to none when the macro is empty.
                        if (_macro.Functions.Count > 0)
                        {
                            SelectFunction(_macro.Functions.ElementAt(0));
                        }
                        else
                        {
                            SelectFunction(null);
                        }

                        itemsToDelete.Clear();
                    }
                }
                else
                {
                    // Shown only when the argument is null; an empty collection passes through to
                    // DeleteFunctions.
                    MCManagerClass.ShowError("Delete function", "No function selected");
                }
            }
            catch (Exception ex)
            {
                MCManagerClass.ShowError("Unable to delete function");
            }
        }

        public DelegateCommand DeleteAllFunctionsCommand { get; private set; }
        /// <summary>
        /// Clears the macro's functions and the selection; the toolbar refresh then disables Delete
        /// All and Write because the list is empty.
        /// </summary>
        public void OnDeleteAllFunctions(object arg)
        {
            try
            {
                // A null list is skipped silently with no message.
                if (_macro.Functions != null)
                {
                    _macro.deleteAllFunctions();
                    OnPropertyChanged("Functions");
                    UpdateMemoryCharts();
                    SelectFunction(null);
                }
            }
            catch (Exception ex)
            {
                MCManagerClass.ShowError("Unable to delete all functions");
            }
        }

        public DelegateCommand UndoCommand { get; private set; }
        /// <summary>
        /// The restore itself is done by _macro.UnDo; this method only refreshes the list, memory
        /// figures and buttons.
        /// </summary>
        public void OnUndo(object arg)
        {
            try
            {
                // Any exception from UnDo, such as an empty history, shows "Unable to undo" and
                // skips the refresh.
                _macro.UnDo();
                OnPropertyChanged("Functions");
                UpdateMemoryCharts();
                // Undo and redo replace the function list, so any earlier selection may no longer
                // exist and is cleared.
                SelectFunction(null);
            }
            catch (Exception ex)
            {
                MCManagerClass.ShowError("Unable to undo");
            }
        }

        public DelegateCommand RedoCommand { get; private set; }
        public void OnRedo(object arg)
        {
            try
            {
                // Mirrors OnUndo; the Redo button state comes from the macro's RedoSize in
                // UpdateToolbarButtons.
                _macro.ReDo();
                OnPropertyChanged("Functions");
                UpdateMemoryCharts();
                SelectFunction(null);
            }
            catch (Exception ex)
            {
                MCManagerClass.ShowError("Unable to redo");
            }
        }

        public System.Windows.Input.ICommand CopyMoveMacroCommand { get; private set; }
        /// <summary>
        /// Works on the drive file found by controller name; if there is none, nothing happens and
        /// no message is shown.
        /// </summary>
        public void OnCopyMoveMacro(object arg)
        {
            ComposerFile file = ComposerFileManager.Instance.GetDriveFile(_myMC.Name);
            if (file != null)
            {
                // Context is cleared first so a config left over from an earlier dialog is not
                // mistaken for this one's result.
                _regionManager.Regions["MainRegion"].Context = "";
                // The dialog gets the shared drive file and this macro's number as the origin
                // slot.
                MacroCopyWindow mcw = new MacroCopyWindow(file, this.MacroNumber);
                mcw.Owner = this.Window;
                mcw.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // Blocks until the dialog closes, so the Context check below sees the dialog's
                // result.
                mcw.ShowDialog();
                // Raised whether or not the dialog succeeded, as the dialog may have changed this
                // macro's functions.
                OnPropertyChanged("Functions");

                if (_regionManager.Regions["MainRegion"].Context is MacroCopyWindowConfig)
                {
                    MacroCopyWindowConfig config = (MacroCopyWindowConfig)_regionManager.Regions["MainRegion"].Context;

                    // Cleared once read so a later check does not act on the same config again.
                    _regionManager.Regions["MainRegion"].Context = "";

                    // After a successful copy or move, the editor switches to the target macro
                    // slot.
                    MacroSelectionCommand.Execute(config._u16MacroNumberTo);
                }
            }
        }

        public DelegateCommand DownloadMacroCommand { get; private set; }
        /// <summary>
        /// Needs a macro; with none, the user sees an error and no dialog opens.
        /// </summary>
        public void OnDownloadMacro(object arg)
        {
            if (_macro != null)
            {
                // Set only by the confirm window's Closed handler when the user answers yes.
                bExecuteDownload = false;

                string title = "Write Macro";
                string message = "This operation will write current macro to the drive.\nMotor will be switched off during the process.\nDo you want to continue?";

                // A yes/no window; only its Closed handler decides whether the write goes ahead.
                UserInteractionWindow confirmWindow = new UserInteractionWindow(UserWindowType.YesNo, title, message, "", "");

                confirmWindow.Owner = this.Window;
                confirmWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // The handler is attached to a new window on each call, so handlers never pile up
                // on one window.
                confirmWindow.Closed += OnClosedDownloadMacro;
                // The flag check below relies on this call returning only after the window has
                // closed and the handler has run.
                confirmWindow.ShowDialog();

                if (bExecuteDownload == true)
                {
                    // Clearing the error state first keeps an error from a previous write from
                    // being reported again.
                    _bErrorFound = false;
                    _sErrorDescription = "";

                    // If a write is already running no second one starts, but the loading window
                    // is still shown.
                    if (!_bWorkerDownloadMacro.IsBusy)
                    {
                        // RunWorkerAsync returns at once; the completed handler fires after the
                        // loading window below has opened.
                        _bWorkerDownloadMacro.RunWorkerAsync();
                    }

                    // Prepare loading window's data
                    _loadingViewModel = new LoadingViewModel();
                    _loadingViewModel.IsBusy = true;
                    _loadingViewModel.Message = "Writing Macro to Drive..";

                    _loadingWindow = new LoadingWindow();

                    // A fixed 250 by 150 window that cannot be resized or moved, centred on the
                    // editor.
                    _loadingWindow.Height = 150;
                    _loadingWindow.Width = 250;
                    _loadingWindow.Owner = this.Window;
                    _loadingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    _loadingWindow.Header = "Please wait";
                    _loadingWindow.ResizeMode = System.Windows.ResizeMode.NoResize;
                    _loadingWindow.CanMove = false;

                    // Show loading window
                    _loadingWindow.setDataContext(_loadingViewModel);
                    // ShowDialog blocks here until WorkerDownloadMacroCompleted closes the loading
                    // view model.
                    _loadingWindow.ShowDialog();
                }
            }
            else
            {
                MCManagerClass.ShowError("Write Macro", "No macro selected");
            }
        }

        /// <summary>
        /// DialogResult is nullable; only an explicit true, not false or null, allows the write.
        /// </summary>
        private void OnClosedDownloadMacro(object sender, WindowClosedEventArgs e)
        {
            if (e.DialogResult == true)
            {
                bExecuteDownload = true;
            }
        }

        /// <summary>
        /// Runs on a worker thread; every exception is caught here, so the completed handler sees
        /// the outcome only through _bErrorFound.
        /// </summary>
        private void WorkerDoDownloadMacro(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Motion is stopped before writing, as the confirmation message tells the user.
                _myMC.StopMovement();

                // The macro code is generated from the edited functions at the moment of writing,
                // not when the dialog opened.
                EmclMacro macro = _macro.getMacroCode();
                // The first instruction's value is written as the default macro before the rest;
                // the macro code must therefore hold at least one instruction.
                this.ResetMacro(macro.Instructions.ElementAt(0).Value);

                // The first instruction is visited again here and is written as well when its
                // index is non-empty.
                foreach (MacroInstruction instruction in macro.Instructions)
                {
                    // Instructions with an empty index are skipped and not written.
                    if (instruction.Index != "")
                    {
                        // The confirmed write returns a result object instead of throwing, so
                        // errors are checked by hand.
                        MCObjectIOResult result = _myMC.writeMCObjectToNetworkConfirmed(instruction.Index, instruction.Subindex, instruction.Value);

                        if (result.ErrorFound)
                        {
                            // The first failed write aborts the rest; the macro on the drive may
                            // then be only partly written.
                            throw new Exception(result.ErrorInfo.ErrorInfo);
                        }
                    }
                }

                // Marks the drive's macro info as stale so it is read again later.
                _myMC.MacrosInfoUpdated = false;
            }
            catch (Exception ex)
            {
                // Error state is set on the UI thread, where the completed handler reads it.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    // Invoke blocks the worker until the UI thread has stored the error, so the
                    // values are set before the worker finishes.
                    this._bErrorFound = true;
                    this._sErrorDescription = "Write failed: " + ex.Message;
                }));
            }
        }

        /// <summary>
        /// Raised on the thread that started the worker, the UI thread here; closing the loading
        /// view model lets its ShowDialog return.
        /// </summary>
        private void WorkerDownloadMacroCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on success and on failure alike, so the loading window always closes.
            _loadingViewModel.IsBusy = false;
            _loadingViewModel.OnClose(null);

            if (_bErrorFound)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    // For example, a failed reset shows "Write failed: Unable to reset macro"
                    // followed by the value passed to ResetMacro.
                    MCManagerClass.ShowError("Write Macro", _sErrorDescription);
                }));
            }
        }

        public DelegateCommand SaveMacroFileCommand { get; private set; }
        /// <summary>
        /// Without a macro nothing happens and no message is shown.
        /// </summary>
        public void OnSaveMacroFile(object arg)
        {
            if (_macro != null)
            {
                try
                {
                    SaveFileDialog saveFileDialog = new SaveFileDialog();

                    // For macro number 3 the suggested name is "macro_3", with ".ximf" added as
                    // the default extension.
                    saveFileDialog.FileName = "macro_" + _macro.Number;
                    saveFileDialog.DefaultExt = ".ximf";
                    saveFileDialog.Filter = "Xml Jallanex Macros File|*.ximf|MotionLab Macro|*.mlm";

                    // ShowDialog returns a nullable bool; only true means the user picked a file.
                    Nullable<bool> result = saveFileDialog.ShowDialog();

                    if (result == true)
                    {
                        // Path and name are split at the last backslash; the path keeps a trailing
                        // backslash. For "C:\m\macro_3.ximf" this gives "C:\m\" and
                        // "macro_3.ximf".
                        string[] pathSplit = saveFileDialog.FileName.Split('\\');
                        int fileLength = pathSplit.Length;

                        // Retrieve macros file path and name
                        sMacrosFilePath = "";
                        // For three parts, this joins parts 0 and 1, each followed by a backslash.
                        for (int i = 0; i < fileLength - 1; i++)
                        {
                            sMacrosFilePath += pathSplit[i] + "\\";
                        }
                        sMacrosFileName = pathSplit[fileLength - 1];

                        // The format follows the extension, case-insensitive; any other extension
                        // saves nothing and shows no error.
                        if (sMacrosFileName.EndsWith(".ximf", true, System.Globalization.CultureInfo.InvariantCulture))
                        {
                            // This format stores the composer macro itself, through the shared
                            // file manager.
                            ComposerFileManager.Instance.SaveSingleMacroToFile(sMacrosFilePath, sMacrosFileName, _macro);
                        }
                        else if (sMacrosFileName.EndsWith(".mlm", true, System.Globalization.CultureInfo.InvariantCulture))
                        {
                            // This format stores the generated macro code instead of the composer
                            // macro.
                            EmclMacro mlMacroFunction = _macro.getMacroCode();
                            MacroFileSerializer serializer = new MacroFileSerializer();
                            serializer.SaveSingleMacroToMlmFile(sMacrosFilePath, sMacrosFileName, mlMacroFunction);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from splitting, generating or writing is shown with its
                    // message; nothing is retried.
                    MCManagerClass.ShowError("SaveMacroFile", "Unable to save file: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// After this call _macro and _myMC are null, so the commands, properties and selection
        /// methods must not be used.
        /// </summary>
        public void OnClose()
        {
            // Undo history is cleared before the macro reference is dropped.
            _macro.ClearMemento();

            _window = null;
            _myMC = null;
            _macro = null;
            // Clearing empties the same collections the toolbar combo and toolbar view were given,
            // not copies.
            _functionTypes.Clear();
            _toolbarItems.Clear();
            _functionValesChangedDelegate = null;
            _functionTypeChanged = null;
            // Executing with null tells the owner that no macro is selected any more.
            MacroSelectionCommand.Execute(null);
        }
        #endregion Commands

        #region Initialization
        /// <summary>
        /// The owner supplies the editor window, controller, macro and the three callbacks this
        /// view model reports through.
        /// </summary>
        public MacroViewModel(RadWindow composerWindow, MotionController mc, ComposerMacro macro, ICommand macroSelectionCommand, ICommand sizeRecalcCommand,
                             ICommand functionSelectionCommand, OnChangedValuesDelegate functionValesDelegate)
        {
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();

            _window = composerWindow;

            _myMC = mc;
            _macro = macro;

            _functionValesChangedDelegate = functionValesDelegate;
            this.MacroSelectionCommand = macroSelectionCommand;
            this.SizeRecalcCommand = sizeRecalcCommand;
            this.FunctionSelectionCommand = functionSelectionCommand;

            // Commands are created before CreateToolbarItems because each button stores the
            // command it is given at creation.
            AddFunctionCommand = new DelegateCommand(OnAddFunction);
            DeleteFunctionCommand = new DelegateCommand(OnDeleteFunction);
            DeleteAllFunctionsCommand = new DelegateCommand(OnDeleteAllFunctions);

            UndoCommand = new DelegateCommand(OnUndo);
            RedoCommand = new DelegateCommand(OnRedo);
            CopyMoveMacroCommand = new DelegateCommand(OnCopyMoveMacro);
            SaveMacroFileCommand = new DelegateCommand(OnSaveMacroFile);

            DownloadMacroCommand = new DelegateCommand(OnDownloadMacro);

            // Handlers are attached once here; later writes reuse this worker.
            _bWorkerDownloadMacro = new BackgroundWorker();
            _bWorkerDownloadMacro.DoWork += WorkerDoDownloadMacro;
            _bWorkerDownloadMacro.RunWorkerCompleted += WorkerDownloadMacroCompleted;

            // Must run before CreateToolbarItems, which gives the combo FunctionTypes and
            // SelectedFunctionType.
            this.CreateFunctionTypes();
            _functionTypeChanged = new SelectedFunctionTypeDelegate(OnFunctionTypeChanged);
            this.CreateToolbarItems();

            // Memory charts and toolbar states need the toolbar built first, so this runs after
            // CreateToolbarItems.
            this.UpdateMemoryCharts();

            // With null, SelectFunction reports no selection to the owner and disables Delete
            // without touching GridView, which the view has not set yet.
            SelectFunction(null);
        }

        /// <summary>
        /// Stores the combo's choice directly, so bindings to SelectedFunctionType are not
        /// notified.
        /// </summary>
        private void OnFunctionTypeChanged(string sFunctionType)
        {
            _selectedFunctionType = sFunctionType;
        }

        /// <summary>
        /// Expects the function's Active flag to be changed already; deactivation only refreshes,
        /// while activation is checked against the memory limit.
        /// </summary>
        public void ActivateFunction(IComposerFunction function)
        {
            if (function.Active == false)
            {
                this.UpdateMemoryCharts();
            }
            else
            {
                // Recomputed first so the limit check sees usage with the function active.
                _macro.UpdateMemoryUsage();

                // Activation is undone when used memory goes over 128 after recalculation; usage
                // is computed with the function already active.
                if (_macro.Memory.UsedMemory > 128)
                {
                    function.Active = false;
                    MCManagerClass.ShowError("Error", "Function cannot be activated: not enought memory.");
                }

                // Refreshing again recomputes usage, so a reverted activation is reflected; for
                // example, usage of 130 reverts Active, and the charts then show the lower figure.
                UpdateMemoryCharts();
            }
        }

        /// <summary>
        /// A state is recorded only when a macro is loaded; the refresh then enables Undo if the
        /// macro's undo size is now above zero.
        /// </summary>
        internal void CreateUndo()
        {
            if (_macro != null)
            {
                _macro.CreateUnDo();
                this.UpdateMemoryCharts();
            }
        }

        /// <summary>
        /// Informs the owner with [macro number, function]; the function may be null to clear the
        /// selection.
        /// </summary>
        public void SelectFunction(IComposerFunction function)
        {
            // The field is set before the owner is notified, so the owner sees the new selection.
            _selectedFunction = function;
            List<object> Params = new List<object>();
            Params.Add(_macro.Number);
            Params.Add(_selectedFunction);

            FunctionSelectionCommand.Execute(Params);
            Params.Clear();
            this.DeleteEnabled(_selectedFunction != null);

            if (function != null)
            {
                GridView.SelectedItem = function;
            }
        }

        /// <summary>
        /// Sends the macro number and the remembered selection again without changing them, and
        /// restores the grid selection if one exists.
        /// </summary>
        public void SelectMacro()
        {
            List<object> Params = new List<object>();
            Params.Add(this._macro.Number);
            Params.Add(_selectedFunction);

            FunctionSelectionCommand.Execute(Params);
            Params.Clear();
            this.DeleteEnabled(_selectedFunction != null);

            if (_selectedFunction != null)
            {
                this.GridView.SelectedItem = _selectedFunction;
            }
        }

        /// <summary>
        /// Usage is recomputed before SizeRecalcCommand so the owner reads fresh figures; button
        /// states are refreshed last.
        /// </summary>
        public void UpdateMemoryCharts()
        {
            _macro.UpdateMemoryUsage();
            SizeRecalcCommand.Execute(null);
            UpdateToolbarButtons();
        }

        public void UpdateFunctions()
        {
            // The macro is reloaded by its current number, so _macro must not be null when this is
            // called.
            ComposerFile OpenFile = ComposerFileManager.Instance.GetDriveFile(_myMC.Name);
            if (OpenFile != null)
            {
                // Reloads this macro from the drive file; if the file has no such macro, _macro
                // becomes null.
                _macro = OpenFile.GetMacro(_macro.Number);
                // With no such macro nothing is refreshed and _macro stays null.
                if (_macro != null)
                {
                    OnPropertyChanged("Functions");
                    UpdateMemoryCharts();
                    SelectFunction(null);
                }
            }
        }

        /// <summary>
        /// Any failure, whether an error result or an exception from the write, is rethrown as
        /// "Unable to reset macro" plus the value, and the original message is dropped.
        /// </summary>
        private void ResetMacro(string sMacroNumber)
        {
            try
            {
                string defaultMacro = sMacroNumber;

                // Reset default macro
                if (_myMC.writeMCObjectToNetworkConfirmed("0x2c04", "0x04", defaultMacro).ErrorFound)
                {
                    throw new Exception();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to reset macro " + sMacroNumber);
            }
        }

        /// <summary>
        /// Builds the combo entries in the order Enum.GetValues returns, which follows the members'
        /// underlying values.
        /// </summary>
        private void CreateFunctionTypes()
        {
            _functionTypes = new ObservableCollection<string>();
            foreach (EFunctionType functionType in Enum.GetValues(typeof(EFunctionType)))
            {
                string displayString = functionType.ToString();

                // A Description attribute on an enum member replaces its name in the combo;
                // OnAddFunction later removes spaces to parse it back.
                DescriptionAttribute[] attributes = (DescriptionAttribute[])functionType.GetType().GetField(functionType.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);

                if (attributes.Length > 0)
                {
                    displayString = attributes[0].Description;
                }

                _functionTypes.Add(displayString);
            }

            // Raised here because the field was filled directly without going through the setter.
            OnPropertyChanged("FunctionTypes");

            // The first type is preselected, so the enum must have at least one member.
            SelectedFunctionType = _functionTypes.ElementAt(0);
        }

        /// <summary>
        /// Delete needs a selection; Delete All and Write need at least one function; Undo and Redo
        /// need a non-empty history.
        /// </summary>
        private void UpdateToolbarButtons()
        {
            DeleteEnabled(_selectedFunction != null);
            DeleteAllEnabled(_macro.Functions.Count > 0);
            DownloadEnabled(_macro.Functions.Count > 0);
            RedoEnabled(_macro.RedoSize > 0);
            UndoEnabled(_macro.UndoSize > 0);
        }

        /// <summary>
        /// Buttons are added in display order; renaming one means updating the *Enabled helper that
        /// looks it up.
        /// </summary>
        private void CreateToolbarItems()
        {
            _toolbarItems = new ObservableCollection<IToolbarElement>();
            IToolbarElement button = new ToolbarButton("AddFunctionButton", "Add", @"../Resources/add.png", "Add Function to Macro", AddFunctionCommand);
            _toolbarItems.Add(button);

            IToolbarElement combo = new ToolbarCombobox("TypesCombo", FunctionTypes, SelectedFunctionType, 140, _functionTypeChanged);
            _toolbarItems.Add(combo);

            IToolbarElement separator = new ToolbarSeparator("Separator1");
            _toolbarItems.Add(separator);

            button = new ToolbarButton("DeleteButton", "Remove", @"../Resources/remove.png", "Delete selected Function from Macro", DeleteFunctionCommand);
            ((ToolbarButton)button).IsEnabled = false;
            _toolbarItems.Add(button);

            button = new ToolbarButton("DeleteAllButton", "Remove All", @"../Resources/removeAll.png", "Delete All Functions from Macro", DeleteAllFunctionsCommand);
            _toolbarItems.Add(button);

            separator = new ToolbarSeparator("Separator3");
            _toolbarItems.Add(separator);

            button = new ToolbarButton("SaveFileMacroButton", "Save", @"../Resources/file_save.png", "Save Macro To File", SaveMacroFileCommand);
            _toolbarItems.Add(button);

            // The Write button exists only for Jallanex controllers; DownloadEnabled finds no
            // button otherwise and does nothing.
            if (_myMC.Type == MotionControllerType.Jallanex)
            {
                button = new ToolbarButton("DownloadMacroButton", "Write", @"../Resources/download_macro.png", "Write Current Macro", DownloadMacroCommand);
                _toolbarItems.Add(button);
            }

            separator = new ToolbarSeparator("Separator4");
            _toolbarItems.Add(separator);

            // Passed an empty image path, so this button has no icon.
            button = new ToolbarButton("CopyMacroButton", "Copy/Move", "", "Copy/Move Macro", CopyMoveMacroCommand);
            _toolbarItems.Add(button);

            OnPropertyChanged("ToolbarItems");
        }

        /// <summary>
        /// Toolbar buttons are found by name; a name not in the toolbar leaves everything
        /// unchanged.
        /// </summary>
        private void DeleteEnabled(bool bDeleteEnabled)
        {
            // Only the first element with a matching name is changed; that element must be a
            // ToolbarButton or the cast throws.
            foreach (IToolbarElement element in _toolbarItems)
            {
                if (element.Name == "DeleteButton")
                {
                    ToolbarButton button = (ToolbarButton)element;
                    button.IsEnabled = bDeleteEnabled;
                    break;
                }
            }
        }

        private void DeleteAllEnabled(bool bDeleteAllEnabled)
        {
            // Same name lookup as DeleteEnabled, keyed on "DeleteAllButton".
            foreach (IToolbarElement element in _toolbarItems)
            {
                if (element.Name == "DeleteAllButton")
                {
                    ToolbarButton button = (ToolbarButton)element;
                    button.IsEnabled = bDeleteAllEnabled;
                    break;
                }
            }
        }

        private void DownloadEnabled(bool bDownloadEnabled)
        {
            // Same name lookup, keyed on "DownloadMacroButton".
            foreach (IToolbarElement element in _toolbarItems)
            {
                if (element.Name == "DownloadMacroButton")
                {
                    ToolbarButton button = (ToolbarButton)element;
                    button.IsEnabled = bDownloadEnabled;
                    break;
                }
            }
        }

        private void RedoEnabled(bool bRedoEnabled)
        {
            foreach (IToolbarElement element in _toolbarItems)
            {
                // No button with this name is created in CreateToolbarItems, so this loop changes
                // nothing as the toolbar stands.
                if (element.Name == "RedoButton")
                {
                    ToolbarButton button = (ToolbarButton)element;
                    button.IsEnabled = bRedoEnabled;
                    break;
                }
            }
        }

        private void UndoEnabled(bool bUndoEnabled)
        {
            // As with RedoEnabled, CreateToolbarItems creates no "UndoButton", so this loop finds
            // nothing as the toolbar stands.
            foreach (IToolbarElement element in _toolbarItems)
            {
                if (element.Name == "UndoButton")
                {
                    ToolbarButton button = (ToolbarButton)element;
                    button.IsEnabled = bUndoEnabled;
                    break;
                }
            }
        }
        #endregion Initialization
    }
}
