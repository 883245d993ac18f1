/*
 * Runs the I/O settings page for one motion controller. On navigation it picks the controller
 * named by the "ID" parameter and binds two I/O models from it: an editable one and a synchronized
 * one. It exposes their digital and analog channels, the automatic analog output fields and the
 * per-channel mode lists to the view, and the color getters compare the two models to flag edited
 * values. A background worker polls input values about every 600 ms while their expanders are
 * open, and clicking a digital output can write it straight to the controller. Leaving the page
 * pushes models back, clears the toolbar hooks and handlers, and cancels the worker.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using System.Windows.Media;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using MCManager;
using MCManager.Models;
using Telerik.Windows.Controls;
using CommonServiceLocator;

using System.Windows;
using ResourceNames = MCManager.ResourceNames;

namespace MCSettings.ViewModels
{
    /// <summary>
    /// KeepAlive returns false, so Prism drops the view from its region when the user navigates
    /// away, and the state held here lasts for one visit.
    /// </summary>
    public class IOSettingsViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        /// <summary>
        /// Resolved through the service locator because the constructor takes no arguments.
        /// </summary>
        private readonly IRegionManager _regionManager;
        /// <summary>
        /// Set in OnNavigatedTo only when the navigation carries an "ID" parameter; the null checks
        /// in OnNavigatedFrom and UnitsConverter_PropertyChanged rely on it staying null until
        /// then.
        /// </summary>
        private MotionController _myMC;
        /// <summary>
        /// Editable I/O settings taken from the controller's ConfigHelper. It is null before
        /// GetParameters and after ResetLocalModelSettingsVariables, so getters without a null
        /// guard need a controller to be loaded.
        /// </summary>
        private SettingsIO _io;
        /// <summary>
        /// Synchronized I/O settings from ConfigHelperSync. They are the reference every color
        /// getter compares against: a value on _io that differs from this model is painted with
        /// ModifiedBrush.
        /// </summary>
        private SettingsIO _ioSynch;
        /// <summary>
        /// Polls input values off the UI thread. Only DoWork is handled, so there is no completion
        /// callback and the loop ends only through cancellation.
        /// </summary>
        private BackgroundWorker _bWorkerIO;

        public IOSettingsViewModel()
        {
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();

            // Both models are still null at construction, so no handler is detached here; the call
            // only puts the fields into the unloaded state.
            ResetLocalModelSettingsVariables();

            _bWorkerIO = new BackgroundWorker();
            _bWorkerIO.DoWork += WorkerDoWork;
            // Cancellation must be enabled, or the CancelAsync calls in OnNavigatedFrom and
            // OnCloseSetting would throw InvalidOperationException.
            _bWorkerIO.WorkerSupportsCancellation = true;
        }

        #region Resources

        /// <summary>
        /// Collapses the section link area whenever DocumentationLinks reports that no section
        /// links exist.
        /// </summary>
        public Visibility AreSectionLinksAvailable
        {
            get
            {
                if (false == DocumentationLinks.AreSectionLinksAvailable)
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
        }

        public string HeaderImage
        {
            get
            {
                // The image file name goes in as the converter parameter; the value, target type
                // and culture arguments are null, and the result is cast to string.
                return (string)ResourceNames.ImageConverter.Convert(null, null, "io_48.png", null);
            }
        }

        public string InfoImage
        {
            get
            {
                // Same conversion as HeaderImage, for the info icon.
                return (string)ResourceNames.ImageConverter.Convert(null, null, "info_32.png", null);
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Reads and writes _io without a null guard, so it needs a loaded controller;
        /// UpdateParameterValues raises it after each refresh.
        /// </summary>
        public bool AutoUpdateDOs
        {
            get
            {
                return _io.AutoUpdateDOs;
            }

            set
            {
                _io.AutoUpdateDOs = value;
                OnPropertyChanged("AutoUpdateDOs");
            }
        }

        public ObservableCollection<IOTypeValue> DigitalInputs
        {
            get 
            {
                // Returns null while no controller is loaded; UpdateDigInputsValues checks for
                // this before building mode lists.
                if (null == _io)
                    return null;
                else
                    return _io.DigitalInputs; 
            }
            set 
            {
                // Replaces the collection on the editable model; only the collection notification
                // is raised, with no color companion.
                _io.DigitalInputs = value;
                OnPropertyChanged("DigitalInputs");                
            }
        }

        public ObservableCollection<IOTypeValue> DigitalOutputs
        {
            get
            {
                // Null-guarded like DigitalInputs; UpdateDigOutputsValues checks this for null
                // before touching the output modes.
                if (null == _io)
                    return null;
                else
                    return _io.DigitalOutputs;
            }
            set
            {
                _io.DigitalOutputs = value;
                OnPropertyChanged("DigitalOutputs");
            }
        }

        public ObservableCollection<IOTypeValue> AnalogInputs
        {
            get
            {
                // Analog input values in this collection are overwritten by the polling worker on
                // the UI thread while the analog expander is open.
                if (null == _io)
                    return null;
                else
                    return _io.AnalogInputs;
            }
            set
            {
                _io.AnalogInputs = value;
                OnPropertyChanged("AnalogInputs");                
            }
        }

        public ObservableCollection<IOTypeValue> AnalogOutputs
        {
            get 
            {
                if (null == _io)
                    return null;
                else
                    return _io.AnalogOutputs; 
            }
            set 
            {
                _io.AnalogOutputs = value;
                OnPropertyChanged("AnalogOutputs");
                // Table visibility depends on the collection count, so it is re-evaluated every
                // time the collection is replaced.
                OnPropertyChanged("AnalogOutputsTableVisible");
            }
        }
        
        public Visibility AnalogOutputsTableVisible
        {
            get
            {
                // Collapsed only when the collection exists and is empty: Count 0 gives Collapsed,
                // while Count 2 or a null collection gives Visible.
                if (_io.AnalogOutputs != null && _io.AnalogOutputs.Count < 1)
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
        }
        
        public bool ShowInputsPolarity
        {
            // Comes from the controller's ConfigHelper capabilities rather than from the edited
            // values, so it changes only when UpdateParameterValues re-raises it after a refresh.
            get { return _myMC.ConfigHelper.IOSettings.CanConfigureDigitalInputsPolarity; }
        }

        public bool ShowOutputsPolarity
        {
            get { return _myMC.ConfigHelper.IOSettings.CanConfigureDigitalOutputsPolarity; }
        }

        public Visibility AutomaticAOutputVisible
        {
            get
            {
                // Shown only when the controller's ConfigHelper reports that the automatic analog
                // output can be configured.
                if (_myMC.ConfigHelper.IOSettings.CanConfigureAutomaticAnalogOutput)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        public bool AutomaticAOutputEnabled
        {
            get
            {
                return _io.AutomaticAOutputEnabled;
            }
            set
            {
                // Raises the color companion too, so the field repaints as soon as it differs from
                // the synchronized value.
                _io.AutomaticAOutputEnabled = value;
                OnPropertyChanged("AutomaticAOutputEnabled");
                OnPropertyChanged("AutomaticAOutputEnabledColor");
            }
        }

        public string SourceRegister
        {
            get
            {
                return _io.SourceRegister;
            }
            set
            {
                // Raising SourceRegisterColor lets the view compare the new string with
                // _ioSynch.SourceRegister right away.
                _io.SourceRegister = value;
                OnPropertyChanged("SourceRegister");
                OnPropertyChanged("SourceRegisterColor");
            }
        }

        public ObservableCollection<string> SourceRegisterValues
        {
            get 
            { 
                // Choices for SourceRegister, held on the editable model.
                return _io.SourceRegisterValues; 
            }
            set 
            {
                _io.SourceRegisterValues = value;
                OnPropertyChanged("SourceRegisterValues");                
            }
        }

        public string DestinationOutput
        {
            get 
            { 
                return _io.DestinationOutput; 
            }
            set
            {
                // Raising DestinationOutputColor repaints the field against
                // _ioSynch.DestinationOutput.
                _io.DestinationOutput = value;
                OnPropertyChanged("DestinationOutput");
                OnPropertyChanged("DestinationOutputColor");
            }
        }
        
        public ObservableCollection<string> DestinationOutputValues
        {
            get
            {
                // Choices for DestinationOutput, held on the editable model.
                return _io.DestinationOutputValues;
            }
            set
            {
                _io.DestinationOutputValues = value;
                OnPropertyChanged("DestinationOutputValues");
            }
        }

        public uint MaxRepresentedValue
        {
            get
            {
                return _io.MaxRepresentedValue;
            }
            set
            {
                // Check boundaries and write the value back in order to update the UI string input.
                uint checked_value = (uint)DataConverter.checkBoundaries(value,DataTypeValue.INTEGER32);
                // The stored value is the one checkBoundaries returned, so a typed value outside
                // the INTEGER32 range is replaced in the text box by the value actually kept.
                _io.MaxRepresentedValue = checked_value;
                OnPropertyChanged("MaxRepresentedValue");
                OnPropertyChanged("MaxRepresentedValueColor");
            }
        }
        #endregion

        #region Colors Properties

        public System.Windows.Media.Brush AutomaticAOutputEnabledColor
        {
            get
            {
                // Each color getter starts from BaseBrush and switches to ModifiedBrush only when
                // the edited and synchronized values differ. Example: AutomaticAOutputEnabled true
                // on _io and false on _ioSynch gives ModifiedBrush.
                System.Windows.Media.Brush r_color = LayoutValues.BaseBrush;
                if (_io.AutomaticAOutputEnabled != _ioSynch.AutomaticAOutputEnabled)
                    r_color = LayoutValues.ModifiedBrush;
                return r_color;
            }
        }

        public System.Windows.Media.Brush SourceRegisterColor
        {
            get
            {
                System.Windows.Media.Brush r_color = LayoutValues.BaseBrush;
                // C# string inequality compares contents, so equal texts held in separate string
                // instances still give BaseBrush.
                if (_io.SourceRegister != _ioSynch.SourceRegister)
                    r_color = LayoutValues.ModifiedBrush;
                return r_color;
            }
        }

        public System.Windows.Media.Brush DestinationOutputColor
        {
            get
            {
                System.Windows.Media.Brush r_color = LayoutValues.BaseBrush;
                if (_io.DestinationOutput != _ioSynch.DestinationOutput)
                    r_color = LayoutValues.ModifiedBrush;
                return r_color;
            }
        }

        public System.Windows.Media.Brush MaxRepresentedValueColor
        {
            get
            {
                System.Windows.Media.Brush r_color = LayoutValues.BaseBrush;
                // A value clamped by the MaxRepresentedValue setter is compared after clamping, so
                // typing an out-of-range number that clamps to the synchronized value leaves the
                // field unmarked.
                if (_io.MaxRepresentedValue != _ioSynch.MaxRepresentedValue)
                    r_color = LayoutValues.ModifiedBrush;
                return r_color;
            }
        }

        #endregion

        #region Prism INavigationAware Overrides
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Always true, so Prism reuses this instance for any navigation to its view while it
            // is alive instead of creating another.
            return true;
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Without an "ID" parameter nothing is loaded, and _myMC keeps whatever it held
            // before.
            if (navigationContext.Parameters["ID"] != null)
            {
                string id = navigationContext.Parameters["ID"];
                // Records the selected name on the manager's current drive info, then looks up the
                // online controller with that name.
                MCManagerClass.Instance.CurrentDriveInfo.Name = id;
                // The lines below dereference _myMC without a check, so the name must match an
                // online controller.
                _myMC = MCManagerClass.Instance.getOnlineMCByName(id);

                // Removing before adding leaves exactly one subscription even when this method
                // runs again for the same controller, because delegates with the same target and
                // method compare equal.
                _myMC.UnitsConverter.PropertyChanged -= new PropertyChangedEventHandler(UnitsConverter_PropertyChanged);
                _myMC.UnitsConverter.PropertyChanged += new PropertyChangedEventHandler(UnitsConverter_PropertyChanged);                
                // Binds _io and _ioSynch and does a first refresh; it must run before anything
                // below reads the models. AfterReadWriteParameters runs again further down, after
                // CategoryHelper has updated the category models.
                GetParameters();

                // Assign this call to the dynamic toolbar button that reads the parameters from the drive
                Toolbar.Instance.AfterReadParametersDelegate = new AfterReadParametersDelegate(AfterReadWriteParameters);
                // The write hook shares the same refresh as the read hook; both are plain
                // assignments, so any hook left by another page is replaced, and OnNavigatedFrom
                // sets them back to null.
                Toolbar.Instance.AfterWriteParametersDelegate = new AfterWriteParametersDelegate(AfterReadWriteParameters);

                // From the MC object and the Category, update all the viewmodel models (dictionary) with the new MC model
                CategoryHelper.UpdateModelsFromDictionaryFromCategory(Category.IO, _myMC);

                // Update synch models
                AfterReadWriteParameters();

                // Force readding
                if (!_bWorkerIO.IsBusy)
                    _bWorkerIO.RunWorkerAsync();

                // Registered last, so closing the controller's settings can cancel the polling
                // worker; OnNavigatedFrom removes the same delegate again.
                _myMC.addCloseSettingDelegate(OnCloseSetting);
            }
        }

        /// <summary>
        /// The order matters. Models are pushed back and the tree updated while _io is still bound;
        /// then the hooks are cleared and the models reset; only after that is the worker asked to
        /// stop.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            if (null != _myMC)
            {
                // From the dictionary of viewmodel models, update the MC models back when the synch values are updated
                if (!_myMC.ConnectionLost)
                {
                    // Runs only while the connection is up. The tree node's not-synchronized image
                    // is refreshed right after, using the same category path.
                    CategoryHelper.UpdateDictionaryFromApplicationModelFromCategory(Category.IO, _myMC);
                    Tree.Instance.UpdateNodeNotSyncImageVisibility(CategoryHelper.GetNodeCategoryPath(Category.IO, _myMC), _myMC);
                }

                // Detaches the units handler so unit changes on this controller no longer refresh
                // a page that has been left.
                _myMC.UnitsConverter.PropertyChanged -= new PropertyChangedEventHandler(UnitsConverter_PropertyChanged);
            }

            // Remove the dynamic toolbar button for read parameters from the drive
            Toolbar.Instance.AfterReadParametersDelegate = null;
            // Both toolbar hooks are cleared even when no controller was ever loaded.
            Toolbar.Instance.AfterWriteParametersDelegate = null;

            // Drops both models after detaching the relay handler, so later changes on the
            // controller's models raise nothing on this instance.
            ResetLocalModelSettingsVariables();

            // CancelAsync only sets CancellationPending. The worker sees it at the top of its next
            // loop pass, which may come after a running poll cycle or a sleep of up to 600 ms.
            if (_bWorkerIO.WorkerSupportsCancellation)
            {
                // Force the CancelAsync method here if its worker is still running so it doesn't wait to be closed to end the worker.
                _bWorkerIO.CancelAsync();
            }
            // The close delegate is removed only when a drive was loaded.
            if (null != _myMC)
                _myMC.removeCloseSettingDelegate(OnCloseSetting);
        }

        public bool KeepAlive
        {
            get { return false; } // return false so the View is recreated
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Refresh sequence shared by navigation and the toolbar read and write hooks. It updates
        /// the category models through CategoryHelper, makes sure polling runs, pushes values, mode
        /// lists, visibilities and colors to the view, and then hooks every digital output of
        /// ConfigHelper to DigitalOutClicked.
        /// </summary>
        private void AfterReadWriteParameters()
        {
            CategoryHelper.UpdateModelsFromDictionaryFromCategory(Category.IO, _myMC);

            // Force readding
            if (!_bWorkerIO.IsBusy)
                _bWorkerIO.RunWorkerAsync();

            // UpdateParameterValues also rebuilds the mode lists and mode colors of the channels.
            // UpdateParameterColors then handles polarity, analog output and scalar field colors,
            // so the two must both run on every refresh.
            UpdateParameterValues();
            UpdateVisibilities();
            UpdateParameterColors();

            // Assigned on every refresh, so outputs in a newly created collection also report
            // clicks; since this is an assignment rather than +=, repeating it never stacks
            // handlers.
            foreach (IOTypeValue do_value in _myMC.ConfigHelper.IOSettings.DigitalOutputs)
                do_value.DOUpdateDelegate = DigitalOutClicked;
        }

        /// <summary>
        /// Attached to both _io and _ioSynch, so a change on either model re-raises the property
        /// and its "Color" companion. Example: a SourceRegister change raises SourceRegister and
        /// SourceRegisterColor.
        /// </summary>
        void _settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);
            OnPropertyChanged(e.PropertyName + "Color");
            // AnalogOutputs has a visibility property instead of a color one, so it needs its own
            // extra notification.
            if (e.PropertyName =="AnalogOutputs")
                OnPropertyChanged("AnalogOutputsTableVisible");
        }

        /// <summary>
        /// Unit changes on the controller re-push all values, but only while a controller is loaded
        /// and its connection is up.
        /// </summary>
        void UnitsConverter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (null != _myMC && !_myMC.ConnectionLost)
                UpdateParameterValues();
        }

        /// <summary>
        /// Writes one clicked digital output straight to the controller when AutoUpdateDOs is on.
        /// It reads the output object, writes a new output value and a mask, and reads the
        /// confirmed mask back to rebuild the synchronized outputs. Then it restores the output
        /// object's original value.
        /// </summary>
        private void DigitalOutClicked(uint u32DOutId, bool bState)
        {
            if (AutoUpdateDOs)
            {
                try
                {
                    // UInt32.MaxValue is the fallback when the controller has no object at
                    // 0x2FF0/0x1F; it is passed on to CreateDigitalOutputsFromValue unchanged.
                    uint pole = System.UInt32.MaxValue;
                    // Objects are looked up by index and subindex, and any lookup can return null;
                    // only the mask object and the output object are required.
                    MCObject objDOutMask = _myMC.getObjectByIndex("0x60FE", "0x01");
                    MCObject objPole = _myMC.getObjectByIndex("0x2FF0", "0x1F");
                    MCObject objDigOutput = _myMC.getObjectByIndex("0x60FE", "0x02");
                    MCObject objSense = _myMC.getObjectByIndex("0x2A02", "0x2");

                    // The pole value is read from the object's cached Value, not from the network.
                    if (null != objPole)
                        pole = DataConverter.getNumericValueU32(objPole.Value);

                    // If either required object is missing, the click is ignored without any
                    // message.
                    if (null != objDOutMask && null != objDigOutput)
                    {
                        // read the output back
                        MCObjectIOResult ioResult = _myMC.readMCObjectFromNetworkConfirmed(objDigOutput);
                        // Each failed confirmed read or write throws, and the catch below turns
                        // all of them into one error message.
                        if (ioResult.ErrorFound)
                            throw new Exception();

                        // Saved so the output object can be put back once the mask has been
                        // written.
                        string originalValue = ioResult.Object.Value;

                        uint maskValue = 0;
                        // The mask is built from the synchronized outputs, not the edited ones:
                        // the clicked output takes bState, and every other output keeps its
                        // synchronized State.
                        foreach (IOTypeValue ioValue in _ioSynch.DigitalOutputs)
                        {
                            uint currentBit = 0;
                            if (ioValue.Index == u32DOutId)
                            {
                                if (bState)
                                    currentBit = 1;
                            }
                            else if (ioValue.State)
                                currentBit = 1;

                            // Shifts once per unit of Index, so Index 1 yields 2 and Index 2
                            // yields 4.
                            for (int j = 1; j <= ioValue.Index; ++j)
                                currentBit <<= 1;

                            // The shifted bits occupy distinct positions for distinct indexes, so
                            // adding them is the same as combining them bitwise.
                            maskValue += currentBit;
                        }
                        // Moves the states into the upper 16 bits. Example: Index 1 on and Index 2
                        // clicked on sum to 6, and 6 << 16 = 0x60000, which is written as the
                        // string "0x60000".
                        maskValue <<= 16;

                        objDOutMask.Value = "0x" + maskValue.ToString("X");
                        // The output object gets a value computed from the edited outputs by
                        // SettingsIO.GetMaskFromDigitalIO, while the mask object carries the
                        // synchronized states built above.
                        objDigOutput.Value = SettingsIO.GetMaskFromDigitalIO(_io.DigitalOutputs);

                        // The output object is written before the mask object. If either write
                        // fails, everything after it is skipped, including the restore of the
                        // original value.
                        MCObjectIOResult ioResultDigOutput = _myMC.writeMCObjectToNetworkConfirmed(objDigOutput);
                        MCObjectIOResult ioResultOutMask = _myMC.writeMCObjectToNetworkConfirmed(objDOutMask);
                        if (ioResultDigOutput.ErrorFound || ioResultOutMask.ErrorFound)
                            throw new Exception();

                        // Takes the confirmed mask from its synchronized value and drops the low
                        // 16 bits, so 0x60000 becomes 6 again.
                        uint triggerValue = DataConverter.getNumericValueU32(ioResultOutMask.Object.SyncValue);
                        triggerValue >>= 16;

                        // Stays 0 when the controller has no object at 0x2A02/0x2.
                        ushort digitalOutputsSense = 0x0000;
                        if (null != objSense)
                        {
                            MCObjectIOResult ioResultSense = _myMC.readMCObjectFromNetworkConfirmed(objSense);
                            if (ioResultSense.ErrorFound)
                                throw new Exception();
                            digitalOutputsSense = DataConverter.getNumericValueU16(ioResultSense.Object.SyncValue);
                        }

                        // The synchronized outputs are rebuilt from the confirmed states, so later
                        // polarity colors compare against what the controller accepted.
                        _ioSynch.DigitalOutputs = _myMC.ConfigHelper.IOSettings.CreateDigitalOutputsFromValue(triggerValue, pole, digitalOutputsSense);

                        // Puts back the value that was read at the start of the click.
                        objDigOutput.Value = originalValue;
                        _myMC.writeMCObjectToNetworkConfirmed(objDigOutput);
                                            
                        // The view re-reads the collection and the polarity colors are recomputed
                        // against the rebuilt synchronized outputs.
                        OnPropertyChanged("DigitalOutputs");
                        UpdateDigitalOutputsPolarityColor();
                    }
                }
                catch (Exception)
                {
                    // Shown for any exception in the block, including the explicit throws after
                    // failed reads or writes.
                    MCManagerClass.ShowError("Unable to write Digital Output to Drive");
                }
            }
        }

        /// <summary>
        /// Called through the close-setting hook registered in OnNavigatedTo. It requests
        /// cancellation, then blocks the calling thread for 100 ms.
        /// </summary>
        private void OnCloseSetting()
        {
            if (_bWorkerIO.WorkerSupportsCancellation)
            {
                // Trigger CancelAsync method here if its worker is still running so it doesn't wait to be closed to end the worker.
                _bWorkerIO.CancelAsync();
            }
            Thread.Sleep(100);
        }

        /// <summary>
        /// Rebuilds, for every digital input, the list of modes it may select and its mode color,
        /// and records on _io which input holds each mode. Each mode can be held by one input at a
        /// time. The controller's enable and homing warnings are refreshed at the end.
        /// </summary>
        internal void UpdateDigInputsValues()
        {
            if (this.DigitalInputs != null)
            {
                // With GPIO mapping parameters five input modes are offered; without them only the
                // three switch modes are offered.
                if (_myMC.ConfigHelper.IOSettings.IsAvailableGPIOMappingParameters)
                {
                    // Find all configured digital inputs modes
                    bool configured_positive = false;
                    bool configured_negative = false;
                    bool configured_home = false;
                    bool configured_enable = false;
                    bool configured_fault = false;
                    // A mode counts as taken if any input selects it; a selection outside the five
                    // names sets no flag.
                    foreach (IOTypeValue digital_input in this.DigitalInputs)
                    {
                        switch (digital_input.SelectedDInputMode)
                        {
                            case "Positive Switch":
                                configured_positive = true;
                                break;
                            case "Negative Switch":
                                configured_negative = true;
                                break;
                            case "Home Switch":
                                configured_home = true;
                                break;
                            case "Motor Enable":
                                configured_enable = true;
                                break;
                            case "Fault Reset":
                                configured_fault = true;
                                break;
                        }
                    }

                    //Create general available digital inputs modes list
                    List<string> av_digital_inputs_modes = new List<string>();
                    // Free modes keep a fixed order: Positive Switch, Negative Switch, Home
                    // Switch, Motor Enable, Fault Reset.
                    if (!configured_positive)
                        av_digital_inputs_modes.Add("Positive Switch");
                    if (!configured_negative)
                        av_digital_inputs_modes.Add("Negative Switch");
                    if (!configured_home)
                        av_digital_inputs_modes.Add("Home Switch");
                    if (!configured_enable)
                        av_digital_inputs_modes.Add("Motor Enable");
                    if (!configured_fault)
                        av_digital_inputs_modes.Add("Fault Reset");


                    // Configure the digital input modes lists for each input
                    _io.PositiveSwitch = "None";
                    // All five names start at "None" and are set below to the name of the input
                    // holding each mode; if two inputs hold the same mode, the later one in the
                    // collection wins.
                    _io.NegativeSwitch = "None";
                    _io.HomeSwitch = "None";
                    _io.EnableSignal = "None";
                    _io.FaultReset = "None";

                    ObservableCollection<string> current_inputmodes_list = null;
                    foreach (IOTypeValue digital_input in this.DigitalInputs)
                    {
                        bool is_configured_input = true;
                        // Each input gets a new list: "None", then its own mode if it is one of
                        // the five, then every mode no input holds. Example: input A on Home
                        // Switch and input B on none gives A the list None, Home Switch, Positive
                        // Switch, Negative Switch, Motor Enable, Fault Reset, and gives B the same
                        // list without Home Switch.
                        current_inputmodes_list = new ObservableCollection<string>();
                        current_inputmodes_list.Add("None");
                        switch (digital_input.SelectedDInputMode)
                        {
                            case "Positive Switch":
                                _io.PositiveSwitch = digital_input.Name;
                                break;
                            case "Negative Switch":
                                _io.NegativeSwitch = digital_input.Name;
                                break;
                            case "Home Switch":
                                _io.HomeSwitch = digital_input.Name;
                                break;
                            case "Motor Enable":
                                _io.EnableSignal = digital_input.Name;
                                break;
                            case "Fault Reset":
                                _io.FaultReset = digital_input.Name;
                                break;
                            default:
                                is_configured_input = false;
                                break;
                        }
                        
                        if (is_configured_input)
                            current_inputmodes_list.Add(digital_input.SelectedDInputMode);
                        foreach(string input_mode in av_digital_inputs_modes)
                            current_inputmodes_list.Add(input_mode);
                        // A fresh collection per input, so changing one input's choices never
                        // alters another's.
                        digital_input.AvailableDInputModes = current_inputmodes_list;
                    }

                    // Configure colors
                    foreach (IOTypeValue digital_input in this.DigitalInputs)
                    {
                        // An input with a mode gets BaseBrush only if the synchronized model
                        // assigns that same mode to this input's name.
                        switch (digital_input.SelectedDInputMode)
                        {
                            case "Positive Switch":
                                if (digital_input.Name == this._ioSynch.PositiveSwitch)
                                    digital_input.DigitalInputColor = LayoutValues.BaseBrush;
                                else
                                    digital_input.DigitalInputColor = LayoutValues.ModifiedBrush;
                                break;
                            case "Negative Switch":
                                if (digital_input.Name == this._ioSynch.NegativeSwitch)
                                    digital_input.DigitalInputColor = LayoutValues.BaseBrush;
                                else
                                    digital_input.DigitalInputColor = LayoutValues.ModifiedBrush;
                                break;
                            case "Home Switch":
                                if (digital_input.Name == this._ioSynch.HomeSwitch)
                                    digital_input.DigitalInputColor = LayoutValues.BaseBrush;
                                else
                                    digital_input.DigitalInputColor = LayoutValues.ModifiedBrush;
                                break;
                            case "Motor Enable":
                                if (digital_input.Name == this._ioSynch.EnableSignal)
                                    digital_input.DigitalInputColor = LayoutValues.BaseBrush;
                                else
                                    digital_input.DigitalInputColor = LayoutValues.ModifiedBrush;
                                break;
                            case "Fault Reset":
                                if (digital_input.Name == this._ioSynch.FaultReset)
                                    digital_input.DigitalInputColor = LayoutValues.BaseBrush;
                                else
                                    digital_input.DigitalInputColor = LayoutValues.ModifiedBrush;
                                break;
                            default:
                                // An input with no mode is marked modified when the synchronized
                                // model still has it holding one of the five modes, meaning the
                                // mode was taken off it.
                                if (digital_input.Name == this._ioSynch.PositiveSwitch
                                    || digital_input.Name == this._ioSynch.NegativeSwitch
                                    || digital_input.Name == this._ioSynch.HomeSwitch
                                    || digital_input.Name == this._ioSynch.EnableSignal
                                    || digital_input.Name == this._ioSynch.FaultReset)
                                    digital_input.DigitalInputColor = LayoutValues.ModifiedBrush;
                                else
                                    digital_input.DigitalInputColor = LayoutValues.BaseBrush;
                                break;

                        }
                    }

                }
                else
                {
                    // Find all configured digital inputs modes
                    bool configured_positive = false;
                    bool configured_negative = false;
                    bool configured_home = false;
                    // Same flags for the three switch modes only; Motor Enable and Fault Reset
                    // selections are not considered in this branch.
                    foreach (IOTypeValue digital_input in this.DigitalInputs)
                    {
                        switch (digital_input.SelectedDInputMode)
                        {
                            case "Positive Switch":
                                configured_positive = true;
                                break;
                            case "Negative Switch":
                                configured_negative = true;
                                break;
                            case "Home Switch":
                                configured_home = true;
                                break;
                        }
                    }

                    // Configure the digital input modes lists for each input
                    _io.PositiveSwitch = "None";
                    _io.NegativeSwitch = "None";
                    _io.HomeSwitch = "None";
                    ObservableCollection<string> av_digital_inputs_modes = null;
                    foreach (IOTypeValue digital_input in this.DigitalInputs)
                    {
                        // Each list starts with "None", then the input's own mode, then the other
                        // free switch modes in the order Positive, Negative, Home. Example: with
                        // only input B on Negative Switch, B gets None, Negative Switch, Positive
                        // Switch, Home Switch, and every other input gets None, Positive Switch,
                        // Home Switch.
                        av_digital_inputs_modes = new ObservableCollection<string>();
                        av_digital_inputs_modes.Add("None");
                        switch (digital_input.SelectedDInputMode)
                        {
                            case "Positive Switch":
                                this._io.PositiveSwitch = digital_input.Name;
                                av_digital_inputs_modes.Add("Positive Switch");
                                if (!configured_negative)
                                    av_digital_inputs_modes.Add("Negative Switch");
                                if (!configured_home)
                                    av_digital_inputs_modes.Add("Home Switch");
                                break;
                            case "Negative Switch":
                                this._io.NegativeSwitch = digital_input.Name;
                                av_digital_inputs_modes.Add("Negative Switch");
                                if (!configured_positive)
                                    av_digital_inputs_modes.Add("Positive Switch");
                                if (!configured_home)
                                    av_digital_inputs_modes.Add("Home Switch");
                                break;
                            case "Home Switch":
                                this._io.HomeSwitch = digital_input.Name;
                                av_digital_inputs_modes.Add("Home Switch");
                                if (!configured_positive)
                                    av_digital_inputs_modes.Add("Positive Switch");
                                if (!configured_negative)
                                    av_digital_inputs_modes.Add("Negative Switch");
                                break;
                            default:
                                if (!configured_positive)
                                    av_digital_inputs_modes.Add("Positive Switch");
                                if (!configured_negative)
                                    av_digital_inputs_modes.Add("Negative Switch");
                                if (!configured_home)
                                    av_digital_inputs_modes.Add("Home Switch");
                                break;

                        }
                        digital_input.AvailableDInputModes = av_digital_inputs_modes;
                    }

                    // Configure colors
                    foreach (IOTypeValue digital_input in this.DigitalInputs)
                    {
                        // Same color rule as the mapped branch, restricted to the three switch
                        // modes.
                        switch (digital_input.SelectedDInputMode)
                        {
                            case "Positive Switch":
                                if (digital_input.Name == this._ioSynch.PositiveSwitch)
                                    digital_input.DigitalInputColor = LayoutValues.BaseBrush;
                                else
                                    digital_input.DigitalInputColor = LayoutValues.ModifiedBrush;
                                break;
                            case "Negative Switch":
                                if (digital_input.Name == this._ioSynch.NegativeSwitch)
                                    digital_input.DigitalInputColor = LayoutValues.BaseBrush;
                                else
                                    digital_input.DigitalInputColor = LayoutValues.ModifiedBrush;
                                break;
                            case "Home Switch":
                                if (digital_input.Name == this._ioSynch.HomeSwitch)
                                    digital_input.DigitalInputColor = LayoutValues.BaseBrush;
                                else
                                    digital_input.DigitalInputColor = LayoutValues.ModifiedBrush;
                                break;
                            default:
                                if (digital_input.Name == this._ioSynch.PositiveSwitch
                                    || digital_input.Name == this._ioSynch.NegativeSwitch
                                    || digital_input.Name == this._ioSynch.HomeSwitch)
                                    digital_input.DigitalInputColor = LayoutValues.ModifiedBrush;
                                else
                                    digital_input.DigitalInputColor = LayoutValues.BaseBrush;
                                break;

                        }
                    }
		    }
            }

            // UPDATE HOME AND ENABLE WARNINGS
            _myMC.UpdateEnableDisableWarnings();
            // Both warning refreshes run even when DigitalInputs is null, so _myMC must already be
            // set.
            _myMC.UpdateHomingSettingsWarnings();
        }

        /// <summary>
        /// Does for digital outputs what UpdateDigInputsValues does for inputs: per-output mode
        /// lists, the mode names recorded on _io, and mode colors against _ioSynch. The non-mapped
        /// branch also depends on brake state and on whether the controller has a Health mode. The
        /// controller's brake warnings are refreshed at the end.
        /// </summary>
        internal void UpdateDigOutputsValues()
        {
            if (this.DigitalOutputs != null)
            {
                // Five output modes with GPIO mapping parameters, three otherwise.
                if (_myMC.ConfigHelper.IOSettings.IsAvailableGPIOMappingParameters)
                {
                    // Find all configured digital outputs modes using a switch in order to simplify it
                    bool configured_brake = false;
                    bool configured_health = false;
                    bool configured_generator = false;
                    bool configured_limit = false;
                    bool configured_target = false;
                    foreach (IOTypeValue digital_output in this.DigitalOutputs)
                    {
                        // A mode counts as taken if any output selects it; a selection outside the
                        // five names sets no flag.
                        switch (digital_output.SelectedDOutputMode)
                        {
                            case "Brake":
                                configured_brake = true;
                                break;
                            case "Health":
                                configured_health = true;
                                break;
                            case "Internal Generator":
                                configured_generator = true;
                                break;
                            case "Internal Limit":
                                configured_limit = true;
                                break;
                            case "Target Reached":
                                configured_target = true;
                                break;
                        }
                    }

                    //Create general available digital outputs modes list
                    List<string> av_digital_outputs_modes = new List<string>();
                    // Free modes keep the order Brake, Health, Internal Generator, Internal Limit,
                    // Target Reached.
                    if (!configured_brake)
                        av_digital_outputs_modes.Add("Brake");
                    if (!configured_health)
                        av_digital_outputs_modes.Add("Health");
                    if (!configured_generator)
                        av_digital_outputs_modes.Add("Internal Generator");
                    if (!configured_limit)
                        av_digital_outputs_modes.Add("Internal Limit");
                    if (!configured_target)
                        av_digital_outputs_modes.Add("Target Reached");


                    // Configure the digital output modes lists for each output
                    _io.Brake = "None";
                    // All five names start at "None" and are set to the holding output's name; a
                    // later output with the same mode overwrites an earlier one.
                    _io.Health = "None";
                    _io.InternalGenerator = "None";
                    _io.InternalLimit = "None";
                    _io.TargetReached = "None";

                    ObservableCollection<string> current_outputmodes_list = null;
                    foreach (IOTypeValue digital_output in this.DigitalOutputs)
                    {
                        bool is_configured_output = true;
                        // Each output gets "None", its own mode if it has one of the five, then
                        // every mode no output holds.
                        current_outputmodes_list = new ObservableCollection<string>();
                        current_outputmodes_list.Add("None");
                        switch (digital_output.SelectedDOutputMode)
                        {
                            case "Brake":
                                _io.Brake = digital_output.Name;
                                break;
                            case "Health":
                                _io.Health = digital_output.Name;
                                break;
                            case "Internal Generator":
                                _io.InternalGenerator = digital_output.Name;
                                break;
                            case "Internal Limit":
                                _io.InternalLimit = digital_output.Name;
                                break;
                            case "Target Reached":
                                _io.TargetReached = digital_output.Name;
                                break;
                            default:
                                is_configured_output = false;
                                break;
                        }

                        if (is_configured_output)
                            current_outputmodes_list.Add(digital_output.SelectedDOutputMode);
                        foreach (string output_mode in av_digital_outputs_modes)
                            current_outputmodes_list.Add(output_mode);
                        digital_output.AvailableDOutputModes = current_outputmodes_list;
                    }

                    // Configure colors
                    foreach (IOTypeValue digital_output in this.DigitalOutputs)
                    {
                        // An output with a mode gets BaseBrush only if the synchronized model
                        // gives that mode to the same name.
                        switch (digital_output.SelectedDOutputMode)
                        {
                            case "Brake":
                                if (digital_output.Name == this._ioSynch.Brake)
                                    digital_output.DigitalOutputColor = LayoutValues.BaseBrush;
                                else
                                    digital_output.DigitalOutputColor = LayoutValues.ModifiedBrush;
                                break;
                            case "Health":
                                if (digital_output.Name == this._ioSynch.Health)
                                    digital_output.DigitalOutputColor = LayoutValues.BaseBrush;
                                else
                                    digital_output.DigitalOutputColor = LayoutValues.ModifiedBrush;
                                break;
                            case "Internal Generator":
                                if (digital_output.Name == this._ioSynch.InternalGenerator)
                                    digital_output.DigitalOutputColor = LayoutValues.BaseBrush;
                                else
                                    digital_output.DigitalOutputColor = LayoutValues.ModifiedBrush;
                                break;
                            case "Internal Limit":
                                if (digital_output.Name == this._ioSynch.InternalLimit)
                                    digital_output.DigitalOutputColor = LayoutValues.BaseBrush;
                                else
                                    digital_output.DigitalOutputColor = LayoutValues.ModifiedBrush;
                                break;
                            case "Target Reached":
                                if (digital_output.Name == this._ioSynch.TargetReached)
                                    digital_output.DigitalOutputColor = LayoutValues.BaseBrush;
                                else
                                    digital_output.DigitalOutputColor = LayoutValues.ModifiedBrush;
                                break;
                            default:
                                // An output with no mode is marked modified when the synchronized
                                // model still has it holding any of the five modes.
                                if (digital_output.Name == this._ioSynch.Brake
                                    || digital_output.Name == this._ioSynch.Health
                                    || digital_output.Name == this._ioSynch.InternalGenerator
                                    || digital_output.Name == this._ioSynch.InternalLimit
                                    || digital_output.Name == this._ioSynch.TargetReached)
                                    digital_output.DigitalOutputColor = LayoutValues.ModifiedBrush;
                                else
                                    digital_output.DigitalOutputColor = LayoutValues.BaseBrush;
                                break;

                        }
                    }

                }
                else
                {
                    // Find all configured digital outputs modes using a switch in order to simplify it
                    bool configured_brake = false;
                    // Flags for the three modes of the non-mapped branch; the other two mode names
                    // are ignored here.
                    bool configured_health = false;
                    bool configured_generator = false;
                    foreach (IOTypeValue digital_output in this.DigitalOutputs)
                    {
                        switch (digital_output.SelectedDOutputMode)
                        {
                            case "Brake":
                                configured_brake = true;
                                break;
                            case "Health":
                                configured_health = true;
                                break;
                            case "Internal Generator":
                                configured_generator = true;
                                break;
                        }
                    }

                    // Configure the digital output modes lists for each output
                    _io.Brake = "None";
                    _io.Health = "None";
                    _io.InternalGenerator = "None";
                    
                    ObservableCollection<string> av_digital_outputs_modes = null;
                    foreach (IOTypeValue digital_output in this.DigitalOutputs)
                    {
                        // Brake is offered only while _io.IsBrakeActive, Health only when the
                        // controller reports HealthModeExists, and Internal Generator whenever it
                        // is free.
                        av_digital_outputs_modes = new ObservableCollection<string>();
                        av_digital_outputs_modes.Add("None");
                        switch (digital_output.SelectedDOutputMode)
                        {
                            case "Brake":
                                // An output set to Brake while brake is inactive gets only "None"
                                // in its list and does not become _io.Brake.
                                if (this._io.IsBrakeActive)
                                {
                                    this._io.Brake = digital_output.Name;
                                    av_digital_outputs_modes.Add("Brake");
                                    if (_myMC.ConfigHelper.IOSettings.HealthModeExists && !configured_health)
                                        av_digital_outputs_modes.Add("Health");
                                    if (!configured_generator)
                                        av_digital_outputs_modes.Add("Internal Generator");
                                }
                                break;
                            case "Health":
                                // Selecting Health also switches IsHealthActive on in the edited
                                // model.
                                this._io.IsHealthActive = true;
                                this._io.Health = digital_output.Name;
                                av_digital_outputs_modes.Add("Health");
                                if (this._io.IsBrakeActive && !configured_brake)
                                    av_digital_outputs_modes.Add("Brake");
                                if (!configured_generator)
                                    av_digital_outputs_modes.Add("Internal Generator");
                                break;
                            case "Internal Generator":
                                this._io.InternalGenerator = digital_output.Name;
                                av_digital_outputs_modes.Add("Internal Generator");
                                if (this._io.IsBrakeActive && !configured_brake)
                                    av_digital_outputs_modes.Add("Brake");
                                if (_myMC.ConfigHelper.IOSettings.HealthModeExists && !configured_health)
                                    av_digital_outputs_modes.Add("Health");
                                break;
                            default:
                                if (this._io.IsBrakeActive && !configured_brake)
                                    av_digital_outputs_modes.Add("Brake");
                                if (_myMC.ConfigHelper.IOSettings.HealthModeExists && !configured_health)
                                    av_digital_outputs_modes.Add("Health");
                                if (!configured_generator)
                                    av_digital_outputs_modes.Add("Internal Generator");
                                break;

                        }
                        digital_output.AvailableDOutputModes = av_digital_outputs_modes;
                    }

                    // Configure colors
                    foreach (IOTypeValue digital_output in this.DigitalOutputs)
                    {
                        switch (digital_output.SelectedDOutputMode)
                        {
                            case "Brake":
                                // A change of IsBrakeActive itself marks the Brake output as
                                // modified, whatever the name comparison gives.
                                if (this._ioSynch.IsBrakeActive == this._io.IsBrakeActive)
                                {
                                    if (digital_output.Name == this._ioSynch.Brake)
                                        digital_output.DigitalOutputColor = LayoutValues.BaseBrush;
                                    else
                                        digital_output.DigitalOutputColor = LayoutValues.ModifiedBrush;
                                }
                                else
                                    digital_output.DigitalOutputColor = LayoutValues.ModifiedBrush;
                                break;
                            case "Health":
                                if (digital_output.Name == this._ioSynch.Health)
                                    digital_output.DigitalOutputColor = LayoutValues.BaseBrush;
                                else
                                    digital_output.DigitalOutputColor = LayoutValues.ModifiedBrush;
                                break;
                            case "Internal Generator":
                                if (digital_output.Name == this._ioSynch.InternalGenerator)
                                    digital_output.DigitalOutputColor = LayoutValues.BaseBrush;
                                else
                                    digital_output.DigitalOutputColor = LayoutValues.ModifiedBrush;
                                break;
                            default:
                                // An output that held Brake in the synchronized model counts as
                                // modified only if brake was active there. One that held Health or
                                // Internal Generator is always modified now that it has no mode.
                                if (digital_output.Name == this._ioSynch.Brake)
                                {
                                    if (this._ioSynch.IsBrakeActive)
                                        digital_output.DigitalOutputColor = LayoutValues.ModifiedBrush;
                                    else
                                        digital_output.DigitalOutputColor = LayoutValues.BaseBrush;
                                }
                                else if (digital_output.Name == this._ioSynch.Health)
                                    digital_output.DigitalOutputColor = LayoutValues.ModifiedBrush;
                                else if (digital_output.Name == this._ioSynch.InternalGenerator)
                                    digital_output.DigitalOutputColor = LayoutValues.ModifiedBrush;
                                else
                                    digital_output.DigitalOutputColor = LayoutValues.BaseBrush;
                                break;
                        }
                    }
                }
            }

            // UPDATE BRAKE WARNINGS
            _myMC.UpdateBrakeSettingsWarnings();
        }

        internal void UpdateDigitalInputsPolarityColor()
        {
            // Matches inputs by Name with a nested search. The first synchronized input with the
            // same name decides the color; an input without a match keeps its current
            // PolarityColor.
            foreach (IOTypeValue ioValue in _io.DigitalInputs)
            {
                foreach (IOTypeValue ioValueSynch in _ioSynch.DigitalInputs)
                {
                    if (ioValue.Name == ioValueSynch.Name)
                    {
                        if (ioValue.ActiveHighPolarity == ioValueSynch.ActiveHighPolarity)
                        {
                            ioValue.PolarityColor = LayoutValues.BaseBrush;
                        }
                        else
                        {
                            ioValue.PolarityColor = LayoutValues.ModifiedBrush;
                        }
                        break;
                    }
                }
            }
        }

        internal void UpdateDigitalOutputsPolarityColor()
        {
            // Same name-matched comparison for outputs. DigitalOutClicked calls it after
            // rebuilding _ioSynch.DigitalOutputs.
            foreach (IOTypeValue ioValue in _io.DigitalOutputs)
            {
                foreach (IOTypeValue ioValueSynch in _ioSynch.DigitalOutputs)
                {
                    if (ioValue.Name == ioValueSynch.Name)
                    {
                        if (ioValue.ActiveHighPolarity == ioValueSynch.ActiveHighPolarity)
                        {
                            ioValue.PolarityColor = LayoutValues.BaseBrush;
                        }
                        else
                        {
                            ioValue.PolarityColor = LayoutValues.ModifiedBrush;
                        }
                        break;
                    }
                }
            }
        }

        internal void UpdateAnalogOutputsColor()
        {
            // Analog outputs use PolarityColor as their only color, set by comparing Value instead
            // of polarity; e.g. 100 on _io against 100 on _ioSynch gives BaseBrush.
            foreach (IOTypeValue ioValue in _io.AnalogOutputs)
            {
                foreach (IOTypeValue ioValueSynch in _ioSynch.AnalogOutputs)
                {
                    if (ioValue.Name == ioValueSynch.Name)
                    {
                        if (ioValue.Value == ioValueSynch.Value)
                        {
                            ioValue.PolarityColor = LayoutValues.BaseBrush;
                        }
                        else
                        {
                            ioValue.PolarityColor = LayoutValues.ModifiedBrush;
                        }
                        break;
                    }
                }
            }
        }

        private void ResetLocalModelSettingsVariables()
        {
            // Unsubscribing with the same method removes the handler added in GetParameters. Doing
            // it before nulling the fields stops notifications from models this page no longer
            // shows.
            if (_io != null)
                _io.PropertyChanged -= _settings_PropertyChanged;
            if (_ioSynch != null)
                _ioSynch.PropertyChanged -= _settings_PropertyChanged;

            _io = null;
            _ioSynch = null;
        }

        private void UpdateParameterValues()
        {
            // Mode lists are rebuilt first, so the mode names on _io are current when the view
            // re-reads the properties raised below.
            UpdateDigInputsValues();
            UpdateDigOutputsValues();

            OnPropertyChanged("AutoUpdateDOs");

            OnPropertyChanged("DigitalInputs");
            OnPropertyChanged("DigitalOutputs");

            OnPropertyChanged("AnalogInputs");
            OnPropertyChanged("AnalogOutputs");
            OnPropertyChanged("ShowInputsPolarity");
            OnPropertyChanged("ShowOutputsPolarity");

            OnPropertyChanged("AutomaticAOutputEnabled");
            OnPropertyChanged("SourceRegister");
            OnPropertyChanged("SourceRegisterValues");
            OnPropertyChanged("DestinationOutput");
            OnPropertyChanged("DestinationOutputValues");
            OnPropertyChanged("MaxRepresentedValue");
        }

        private void UpdateVisibilities()
        {
            // Both visibilities depend on the loaded controller and its collections, so they are
            // re-raised on every refresh.
            OnPropertyChanged("AnalogOutputsTableVisible");
            OnPropertyChanged("AutomaticAOutputVisible");
        }

        private void UpdateParameterColors()
        {
            // Recomputes the per-channel colors directly on each channel, then raises the four
            // scalar color properties so their getters run again.
            UpdateDigitalOutputsPolarityColor();
            UpdateDigitalInputsPolarityColor();
            UpdateAnalogOutputsColor();
            OnPropertyChanged("AutomaticAOutputEnabledColor");
            OnPropertyChanged("SourceRegisterColor");
            OnPropertyChanged("DestinationOutputColor");
            OnPropertyChanged("MaxRepresentedValueColor");
        }

        private void GetParameters()
        {
            try
            {
                // Binding must come before AfterReadWriteParameters, which reads both models. Any
                // exception here, including one from that refresh, is shown with its message, and
                // whatever was assigned before it stays in place.
                _io = _myMC.ConfigHelper.IOSettings;
                // The relay handler is attached to both models; ResetLocalModelSettingsVariables
                // detaches it from both.
                _io.PropertyChanged += _settings_PropertyChanged;
                _ioSynch = _myMC.ConfigHelperSync.IOSettings;
                _ioSynch.PropertyChanged += _settings_PropertyChanged;

                AfterReadWriteParameters();
            }
            catch (Exception e)
            {
                MCManagerClass.ShowError(e.Message);
            }
        }
        #endregion

        #region Background Worker Methods

        /// <summary>
        /// Polling loop on the worker thread. Every 600 ms or more it reads analog inputs and the
        /// digital input word from the controller, for each panel stored as expanded. Each value is
        /// handed to the UI thread, and the loop sleeps in between until cancellation is requested.
        /// </summary>
        private void WorkerDoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            MCManager.Models.Timer timer = new MCManager.Models.Timer();
            // Target interval between polling cycles, in milliseconds.
            uint sleep_time = 600;

            // Taken before the loop, so the first pass finds almost no elapsed time and sleeps
            // about 600 ms before the first poll.
            long time = timer.getTick();
            while (true)
            {
                // Check for cancellation between each message read
                if (worker.CancellationPending)
                {
                    // Marks the run as cancelled and leaves; this check is the only way out of the
                    // loop.
                    e.Cancel = true;
                    return;
                }

                long current_time = timer.getTick();
                double difference = timer.getEllapsedMilliseconds(time, current_time);
                // A cycle starts only after more than 600 ms have passed since the last one ended.
                if (difference > sleep_time)
                {
                    // Update Inputs values
                    try
                    {
                        // Analog inputs are read only while their expander is stored as expanded
                        // in the configuration; the setting is read again each cycle.
                        if (Convert.ToBoolean(ConfigurationManager.Instance.GetValue("AnalogInputExpanderExpandedState")))
                        {
                            foreach (IOTypeValue io_value in _io.AnalogInputs)
                            {
                                // index 9... range 1.2.3....8.9.10...16
                                MCObject an_in_object;
                                // The subindex is written in hex; small indexes get a leading
                                // zero, e.g. 9 becomes "0x09", and 16 becomes "0x10".
                                uint current_index = io_value.Index;
                                if (DataConverter.getNumericValueU8(current_index.ToString()) < 16)
                                    an_in_object = _myMC.getObjectByIndex("0x2a03", "0x0" + current_index.ToString("X"));
                                else
                                    an_in_object = _myMC.getObjectByIndex("0x2a03", "0x" + current_index.ToString("X"));

                                // Reads without confirmation; a null result skips that input and
                                // keeps its previous value.
                                an_in_object = _myMC.readMCObjectFromNetwork(an_in_object);
                                if (null != an_in_object)
                                {
                                    uint an_in_value = DataConverter.getNumericValueU32(an_in_object.Value);
                                    // Dispatcher.Invoke blocks until the UI thread has applied the
                                    // value, so the values land one at a time in collection order.
                                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate { io_value.Value = an_in_value; }));
                                }
                            }
                            // Raised once after all analog values of the cycle have been set.
                            OnPropertyChanged("AnalogInputs");
                        }

                        // Update Digital Inputs
                        if (Convert.ToBoolean(ConfigurationManager.Instance.GetValue("DigitalInputExpanderExpandedState")))
                        {
                            // All digital inputs come from a single object, read once per cycle.
                            MCObject digitalInputsObject = _myMC.getObjectByIndex("0x60fd", "0x00");
                            digitalInputsObject = _myMC.readMCObjectFromNetwork(digitalInputsObject);

                            // Stays 0 when the read returns null, so every input then shows as
                            // off.
                            uint digitalInputsBitValues = 0;
                            if (null != digitalInputsObject)
                            {
                                digitalInputsBitValues = DataConverter.getNumericValueU32(digitalInputsObject.Value);
                                // The high part represents the current state of the inputs
                                digitalInputsBitValues >>= 16;
                            }

                            foreach (IOTypeValue io_value in _io.DigitalInputs)
                            {
                                // Index n tests bit n-1 of the shifted value: Index 1 tests 1 and
                                // Index 3 tests 4. With bits 0x5, inputs with Index 1 and 3 are on
                                // and Index 2 is off.
                                uint currentBit = 1;
                                for (int j = 1; j < io_value.Index; ++j)
                                    currentBit <<= 1;
                                if ((currentBit & digitalInputsBitValues) == currentBit)
                                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate { io_value.State = true; }));
                                else
                                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate { io_value.State = false; }));
                            }
                            OnPropertyChanged("DigitalInputs");
                        }
                    }
                    catch (Exception)
                    {
                    }

                    // Any exception in a cycle is swallowed. The timestamp is reset either way, so
                    // the next poll again waits a full interval.
                    time = timer.getTick();
                }
                else
                {
                    // Sleeps for the rest of the interval, but at least 200 ms: 100 ms elapsed
                    // gives 500 ms, and 500 ms elapsed gives 100, raised to 200.
                    uint check_time = sleep_time - (uint)difference;
                    if (check_time < 200)
                        check_time = 200;

                    Thread.Sleep(Math.Max((int)check_time, 0));
                }
            }
        }

        #endregion
    }
}
