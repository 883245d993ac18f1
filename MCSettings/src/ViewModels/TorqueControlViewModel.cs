/*
 * Presents the current-loop (torque) settings of one motion controller and keeps the screen in
 * step with two copies of those settings. The editable copy comes from ConfigHelper and the
 * reference copy from ConfigHelperSync. Each XColor property compares the two copies to pick
 * BaseBrush or ModifiedBrush. OnNavigatedTo resolves the controller by ID, subscribes to change
 * events, installs toolbar read/write callbacks and raises change notifications. OnNavigatedFrom
 * updates the category dictionary from the model, unsubscribes, clears the callbacks and drops
 * both loop references. The value properties read _myMC and the loop copies, so they only work
 * between these two calls.
 */
using System;
using System.Windows;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using CommonServiceLocator;
using MCManager.Models;
using MCManager;
using MCSettings.Views;
using ResourceNames = MCManager.ResourceNames;

namespace MCSettings.ViewModels
{
    /// <summary>
    /// Because KeepAlive returns false, Prism's region lifetime handling removes this instance once
    /// it is deactivated, so every visit starts from a fresh constructor call.
    /// </summary>
    public class TorqueControlViewModel : Telerik.Windows.Controls.ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        #region Constructors

        private readonly IRegionManager _regionManager;
        /// <summary>
        /// Only commands and fields are set up here; _myMC, _currentLoop and _currentLoopSynch stay
        /// null until OnNavigatedTo runs with an "ID" parameter.
        /// </summary>
        public TorqueControlViewModel()
        {
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();

            // On a new instance both loop references are already null, so this call detaches no
            // handlers and just leaves them null.
            ResetLocalModelSettingsVariables();

            // No canExecute delegate is passed, so the three commands are always enabled; each
            // handler ignores its argument and dereferences _myMC.
            LimitsNavigationCommand = new DelegateCommand<object>(OnLimitsNavigate);
            SystemProtectionsNavigationCommand = new DelegateCommand<object>(OnSystemProtectionsNavigate);
            TorqueLoopTuningCommand = new DelegateCommand<object>(OnTorqueLoopTuning);
        }

        #endregion
        #region Properties

        #region Icon
        /// <summary>
        /// Get the associated icon.
        /// </summary>
        public string HeaderImage
        {
            // The image name is passed as the converter parameter with a null value; the result is
            // cast to string for binding.
            get { return (string)ResourceNames.ImageConverter.Convert(null, null, "loops_48.png", null); }
        }
        #endregion
        public string InfoImage
        {
            get { return (string)ResourceNames.ImageConverter.Convert(null, null, "info_32.png", null); }
        }
        #region System Protections Resume
        /// <summary>
        /// Get the resume string associated with current system protections.
        /// </summary>
        public string SystemProtectionsResume
        {
            // The text is rebuilt from _myMC on every read, so it refreshes only when
            // UpdateParameterValues raises a change for this name.
            get { return CategoryHelper.GetResumeCategoryInfo(Category.SystemProtections, _myMC); }
        }
        #endregion
        #region Motion Limits Resume
        /// <summary>
        /// Get the resume string associated with current motion limits.
        /// </summary>
        public string LimitsResume
        {
            get { return CategoryHelper.GetResumeCategoryInfo(Category.MotionLimits, _myMC); }
        }
        #endregion
        /// <summary>
        /// Gets the maximum current.
        /// </summary>
        public double MaximumCurrent
        {
            // Read from the editable ConfigHelper copy; SystemProtectionSettings_PropertyChanged
            // raises a change for this when "MaxCurrent" changes.
            get { return _myMC.ConfigHelper.SystemProtectionSettings.MaxCurrent; }
        }
        #region Torque Limit
        /// <summary>
        /// Gets the maximum torque limit.
        /// </summary>
        public double MaximumTorqueLimit
        {
            // The stored limit goes through UnitsConverter, so when the units change,
            // UnitsConverter_PropertyChanged re-raises this through UpdateParameterValues.
            get { return _myMC.UnitsConverter.GetTorqueUserValue(_myMC.ConfigHelper.MotionLimitsSettings.MaximumTorque); }
        }
        /// <summary>
        /// Gets the minimum torque limit.
        /// </summary>
        public double MinimumTorqueLimit
        {
            get { return _myMC.UnitsConverter.GetTorqueUserValue(_myMC.ConfigHelper.MotionLimitsSettings.MinimumTorque); }
        }
        #endregion
        #region Torque Offset
        /// <summary>
        /// Passes straight through to the editable copy with no unit conversion; the screen
        /// refreshes only if that copy raises PropertyChanged, which _settings_PropertyChanged
        /// forwards together with TorqueOffsetColor.
        /// </summary>
        public double TorqueOffset
        {
            get { return _currentLoop.TorqueOffset; }
            set { _currentLoop.TorqueOffset = value; }
        }

        public System.Windows.Media.Brush TorqueOffsetColor
        {
            // Example: editable offset 5 and reference offset 3 give ModifiedBrush; once a write
            // makes the reference 5, BaseBrush is returned.
            get { return _currentLoop.TorqueOffset == _currentLoopSynch.TorqueOffset ? LayoutValues.BaseBrush : LayoutValues.ModifiedBrush; }
        }
        #endregion
        #region Torque Units
        public string TorqueUnits
        {
            get { return UnitsConverter.GetTorqueUnits(_myMC); }
        }

        public bool IsIntegerTorque
        {
            get { return _myMC.UnitsConverter.IsIntegerTorque(); }
        }
        #endregion
        #region Proportional Gain
        public ushort ProportionalGain
        {
            get { return _currentLoop.ProportionalGain; }
            set { _currentLoop.ProportionalGain = value; }
        }
        /// <summary>
        /// The bounds come from the editable copy, so they follow whatever object GetParameters
        /// attached.
        /// </summary>
        public ushort ProportionalGainMinValue
        {
            get { return _currentLoop.ProportionalGainMinValue; }
        }
        public ushort ProportionalGainMaxValue
        {
            get { return _currentLoop.ProportionalGainMaxValue; }
        }
        public System.Windows.Media.Brush ProportionalGainColor
        {
            get { return _currentLoop.ProportionalGain == _currentLoopSynch.ProportionalGain ? LayoutValues.BaseBrush : LayoutValues.ModifiedBrush; }
        }
        #endregion
        #region Integral Gain
        public ushort IntegralGain
        {
            get { return _currentLoop.IntegralGain; }
            set { _currentLoop.IntegralGain = value; }
        }
        public ushort IntegralGainMinValue
        {
            get { return _currentLoop.IntegralGainMinValue; }
        }
        public ushort IntegralGainMaxValue
        {
            get { return _currentLoop.IntegralGainMaxValue; }
        }
        public System.Windows.Media.Brush IntegralGainColor
        {
            get { return _currentLoop.IntegralGain == _currentLoopSynch.IntegralGain ? LayoutValues.BaseBrush : LayoutValues.ModifiedBrush; }
        }
        #endregion
        #region Constant Scaling
        public byte ConstantScaling
        {
            get { return _currentLoop.ConstantScaling; }
            set { _currentLoop.ConstantScaling = value; }
        }
        public byte ConstantScalingMinValue
        {
            get { return _currentLoop.ConstantScalingMinValue; }
        }
        public byte ConstantScalingMaxValue
        {
            get { return _currentLoop.ConstantScalingMaxValue; }
        }
        public System.Windows.Media.Brush ConstantScalingColor
        {
            get { return _currentLoop.ConstantScaling == _currentLoopSynch.ConstantScaling ? LayoutValues.BaseBrush : LayoutValues.ModifiedBrush; }
        }
        #endregion
        #region Torque Demand LPF
        /// <summary>
        /// Torque Demand LPF Cutoff Frequency
        /// </summary>
        public ushort TorqueDemandLowPassFilterCutoffFrequency
        {
            get { return _currentLoop.TorqueDemandLowPassFilterCutoffFrequency; }
            set { _currentLoop.TorqueDemandLowPassFilterCutoffFrequency = value; }
        }
        /// <summary>
        /// Get the color indicating whether torque demand LPF cutoff frequency was modified.
        /// </summary>
        public System.Windows.Media.Brush TorqueDemandLowPassFilterCutoffFrequencyColor
        {
            get { return _currentLoop.TorqueDemandLowPassFilterCutoffFrequency == _currentLoopSynch.TorqueDemandLowPassFilterCutoffFrequency ? LayoutValues.BaseBrush : LayoutValues.ModifiedBrush; }
        }

        /// <summary>
        /// Unlike the cutoff value itself, the maximum is read from the reference copy in
        /// ConfigHelperSync.
        /// </summary>
        public ushort TorqueDemandLowPassFilterMaximumCutoffFrequency
        {
            get { return _myMC.ConfigHelperSync.CurrentLoopSettings.TorqueDemandLowPassFilterMaximumCutoffFrequency; }
        }

        /// <summary>
        /// Gets a value indicating whether the Torque Demand LPF is on.
        /// </summary>
        public bool TorqueDemandLowPassFilterEnabled
        {
            // The model stores a byte flag; any nonzero value counts as enabled, and the setter
            // writes only 1 or 0.
            get { return _currentLoop.TorqueDemandLowPassFilterEnabled != 0; }
            set { _currentLoop.TorqueDemandLowPassFilterEnabled = (value) ? (byte)1 : (byte)0; }
        }
        /// <summary>
        /// Gets a value indicating whether the Torque Demand LPF enabled type is the same from local and synch models.
        /// </summary>
        public bool IsTorqueDemandLowPassFilterEnabledSync
        {
            // The raw bytes are compared, not the bool view. Example: if the reference holds 2 and
            // the user switches the filter off and on, the editable copy holds 1. This returns
            // false and the color shows modified, even though both copies read as enabled.
            get { return (_currentLoop.TorqueDemandLowPassFilterEnabled == _currentLoopSynch.TorqueDemandLowPassFilterEnabled); }
        }
        /// <summary>
        /// Get the color indicating whether torque demand LPF enabled type was modified.
        /// </summary>
        public System.Windows.Media.Brush TorqueDemandLowPassFilterEnabledColor
        {
            get { return _currentLoop.TorqueDemandLowPassFilterEnabled == _currentLoopSynch.TorqueDemandLowPassFilterEnabled ? LayoutValues.BaseBrush : LayoutValues.ModifiedBrush; }
        }
        public Visibility TorqueDemandLowPassFilterVisibility
        {
            // Uses the reference copy's capability flag; MotionSettings_PropertyChanged re-raises
            // this when "OperationMode" changes.
            get { return _myMC.ConfigHelperSync.CurrentLoopSettings.CanConfigureTorqueDemandLowPassFilter ? Visibility.Visible : Visibility.Collapsed; }
        }
        #endregion
        #endregion
        #region INavigationAware Members

        /// <summary>
        /// Returning true for any context lets an existing instance accept navigation for any ID;
        /// OnNavigatedTo then rebinds everything to that ID.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Always true!
            return true;
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Fill the fields from the model.
            _navigationContext = navigationContext;
            // Without an "ID" parameter nothing is bound or subscribed, and the view keeps
            // whatever state it had.
            if (navigationContext.Parameters["ID"] != null)
            {
                // Get the necessary information to to work with the model            
                string ID = navigationContext.Parameters["ID"];
                // Update drive info
                MCManagerClass.Instance.CurrentDriveInfo.Name = ID;
                // The controller found under this name becomes the source for every property and
                // command here.
                _myMC = MCManagerClass.Instance.getOnlineMCByName(ID);
                // Update model
                _myMC.UnitsConverter.PropertyChanged -= this.UnitsConverter_PropertyChanged;
                _myMC.UnitsConverter.PropertyChanged += this.UnitsConverter_PropertyChanged;
                _myMC.ConfigHelper.MotionSettings.PropertyChanged -= this.MotionSettings_PropertyChanged;
                _myMC.ConfigHelper.MotionSettings.PropertyChanged += this.MotionSettings_PropertyChanged;
                _myMC.ConfigHelper.SystemProtectionSettings.PropertyChanged -= this.SystemProtectionSettings_PropertyChanged;
                _myMC.ConfigHelper.SystemProtectionSettings.PropertyChanged += this.SystemProtectionSettings_PropertyChanged;
                _myMC.ConfigHelper.MotionLimitsSettings.PropertyChanged -= this.MotionLimitsSettings_PropertyChanged;
                _myMC.ConfigHelper.MotionLimitsSettings.PropertyChanged += this.MotionLimitsSettings_PropertyChanged;
                // Attaches to both loop copies and raises a first round of notifications.
                GetParameters();
                // Add Custom View Action
                Toolbar.Instance.AfterReadParametersDelegate = new AfterReadParametersDelegate(AfterReadWriteParameters);
                Toolbar.Instance.AfterWriteParametersDelegate = new AfterWriteParametersDelegate(AfterReadWriteParameters);
                // Update model
                CategoryHelper.UpdateModelsFromDictionaryFromCategory(Category.CurrentLoop, _myMC);
                AfterReadWriteParameters();
            }
        }

        /// <summary>
        /// Must mirror OnNavigatedTo: every subscription and toolbar hook made there is undone
        /// here.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Update model with the GUI values 
            if (_myMC != null)
            {
                // When the connection is lost, the dictionary and tree-node updates are skipped,
                // but the unsubscribing below still runs.
                if (!_myMC.ConnectionLost)
                {
                    CategoryHelper.UpdateDictionaryFromApplicationModelFromCategory(Category.CurrentLoop, _myMC);
                    // After the dictionary update, the tree node for the CurrentLoop category is
                    // asked to update its not-synchronized image.
                    Tree.Instance.UpdateNodeNotSyncImageVisibility(CategoryHelper.GetNodeCategoryPath(Category.CurrentLoop, _myMC), _myMC);
                }

                // Unsubscribes from the same four objects that OnNavigatedTo subscribed to on this
                // controller.
                _myMC.UnitsConverter.PropertyChanged -= this.UnitsConverter_PropertyChanged;
                _myMC.ConfigHelper.MotionSettings.PropertyChanged -= this.MotionSettings_PropertyChanged;
                _myMC.ConfigHelper.SystemProtectionSettings.PropertyChanged -= this.SystemProtectionSettings_PropertyChanged;
                _myMC.ConfigHelper.MotionLimitsSettings.PropertyChanged -= this.MotionLimitsSettings_PropertyChanged;
            }
            // Remove Custom View Action
            Toolbar.Instance.AfterReadParametersDelegate = null;
            Toolbar.Instance.AfterWriteParametersDelegate = null;
            // Runs even when _myMC is null; it detaches from both loop copies and nulls them.
            ResetLocalModelSettingsVariables();
        }

        public bool KeepAlive
        {
            // False lets the region discard this view model after navigation away instead of
            // keeping it alive.
            get { return false; }
        }

        #endregion
        #region Private Members

        // General Variables
        MotionController _myMC;

        /// <summary>
        /// _currentLoop is the editable copy and _currentLoopSynch the reference copy; every value
        /// and color property dereferences them, so they must be set by GetParameters before
        /// binding reads them.
        /// </summary>
        SettingsCurrentLoop _currentLoop = null;
        SettingsCurrentLoop _currentLoopSynch = null;

        NavigationContext _navigationContext;

        /// <summary>
        /// Raises values first, then visibility, then colors.
        /// </summary>
        private void AfterReadWriteParameters()
        {
            UpdateParameterValues();
            UpdateVisibilities();
            UpdateParameterColors();
        }

        /// <summary>
        /// Shared by both loop copies, so a change on either side refreshes the value and its
        /// color. Example: "IntegralGain" raises "IntegralGain" and "IntegralGainColor". Names
        /// without a matching Color property raise a notification that nothing binds to.
        /// </summary>
        private void _settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);
            OnPropertyChanged(e.PropertyName + "Color");

            switch (e.PropertyName)
            {
                #region TorqueDemandLowPassFilterEnabled
                // The sync flag depends on the enabled byte but has no Color suffix, so it is
                // raised separately.
                case "TorqueDemandLowPassFilterEnabled":
                    OnPropertyChanged("IsTorqueDemandLowPassFilterEnabledSync");
                    break;
                #endregion
            }
        }

        void UnitsConverter_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Skipped when no controller is bound or the connection is lost; otherwise all value
            // properties are re-raised, since converted limits may change.
            if (_myMC != null && !_myMC.ConnectionLost) UpdateParameterValues();
        }

        void MotionSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only "OperationMode" affects this screen, through the filter visibility; other names
            // are ignored.
            switch (e.PropertyName)
            {
                case "OperationMode":
                    OnPropertyChanged("TorqueDemandLowPassFilterVisibility");
                    break;

            }
        }

        void SystemProtectionSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Only MaxCurrent is shown here, so other protection changes are ignored.
                case "MaxCurrent":
                    OnPropertyChanged("MaximumCurrent");
                    break;
            }
        }

        void MotionLimitsSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Each stored limit maps to its converted property; names other than these two are
                // ignored.
                case "MaximumTorque":
                    OnPropertyChanged("MaximumTorqueLimit");
                    break;
                case "MinimumTorque":
                    OnPropertyChanged("MinimumTorqueLimit");
                    break;
            }
        }

        /// <summary>
        /// The Limits navigation command.
        /// </summary>
        public System.Windows.Input.ICommand LimitsNavigationCommand { get; set; }

        /// <summary>
        /// Method to invoke when the Limits navigation command is executed.
        /// </summary>
        public void OnLimitsNavigate(object arg)
        {
            // The new NavigationInfo keeps the current controller's type and object id and swaps
            // only the page URL, so the limits page opens for the same controller.
            NavigationInfo nav = new NavigationInfo();
            nav.type = _myMC.NavInfo.type;
            nav.object_id = _myMC.NavInfo.object_id;
            nav.page_url = CategoryHelper.GetPageURIFromCategory(Category.MotionLimits);
            Tree.Instance.RequestNavigate(nav);
            // The tree node is selected after navigating so the tree highlights the page that is
            // now shown.
            Tree.Instance.SelectNode(CategoryHelper.GetNodeCategoryPath(Category.MotionLimits, _myMC));
        }

        /// <summary>
        /// The SystemProtections navigation command.
        /// </summary>
        public System.Windows.Input.ICommand SystemProtectionsNavigationCommand { get; set; }

        /// <summary>
        /// Method to invoke when the SystemProtections navigation command is executed.
        /// </summary>
        public void OnSystemProtectionsNavigate(object arg)
        {
            // Same pattern as OnLimitsNavigate, with the SystemProtections page and tree node.
            NavigationInfo nav = new NavigationInfo();
            nav.type = _myMC.NavInfo.type;
            nav.object_id = _myMC.NavInfo.object_id;
            nav.page_url = CategoryHelper.GetPageURIFromCategory(Category.SystemProtections);
            Tree.Instance.RequestNavigate(nav);
            Tree.Instance.SelectNode(CategoryHelper.GetNodeCategoryPath(Category.SystemProtections, _myMC));
        }

        /// <summary>
        /// The TorqueLoopTuning command.
        /// </summary>
        public System.Windows.Input.ICommand TorqueLoopTuningCommand { get; set; }
        
        /// <summary>
        /// Method to invoke when the TorqueLoopTuning navigation command is executed.
        /// </summary>
        public void OnTorqueLoopTuning(object arg)
        {
            try
            {
                // Takes the first channel of the device and the node with this controller's
                // NodeID; any exception here, such as an empty channel list, is caught below.
                MCLIB_NET.OnlineIdentificationMultisinusTest eTest = _myMC.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(_myMC.OnlineInfo.NodeID).OnlineIdentificationMultisinusTest;
                // The test object is used through ITest; a null object or CanTestRun returning
                // false leads to the firmware error message instead of the window.
                if (eTest != null && ((MCLIB_NET.ITest)eTest).CanTestRun())
                {
                    TorqueTuningWindow w = new TorqueTuningWindow();
                    w.Owner = System.Windows.Application.Current.MainWindow;
                    w.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    // Display window in the TaskBar:
                    Telerik.Windows.Controls.Navigation.RadWindowInteropHelper.SetShowInTaskbar(w, true);
                    // ShowDialog blocks until the window closes, so BringToFront runs only after
                    // that.
                    w.ShowDialog();
                    w.BringToFront();
                }
                else
                {
                    MCManagerClass.ShowError("Unable to open wizard. The current Drive FW version does not support it.");
                }

            }
            catch (Exception e)
            {
                // Any exception from lookup or window creation is reported with its message rather
                // than propagated to the command.
                MCManagerClass.ShowError("Unable to open Torque Loop Tuning window: " + e.Message);
            }
        }

        #region Variables Functions

        /// <summary>
        /// Set the local model settings variables associated with all the parameters to null.
        /// </summary>
        private void ResetLocalModelSettingsVariables()
        {

            // A new delegate built from the same target and method compares equal to the one
            // added, so this removal detaches the handler.
            if (_currentLoop != null)
            {
                _currentLoop.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(_settings_PropertyChanged);
            }

            if (_currentLoopSynch != null)
            {
                _currentLoopSynch.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(_settings_PropertyChanged);
            }

            // After this, any value or color property read throws until GetParameters runs again.
            _currentLoop = null;
            _currentLoopSynch = null;

        }

        /// <summary>
        /// Raises only values, bounds and summaries; colors are raised separately by
        /// UpdateParameterColors.
        /// </summary>
        private void UpdateParameterValues()
        {
            OnPropertyChanged("TorqueOffset");
            OnPropertyChanged("TorqueUnits");
            OnPropertyChanged("IsIntegerTorque");
            OnPropertyChanged("ProportionalGain");
            OnPropertyChanged("IntegralGain");
            OnPropertyChanged("ConstantScaling");
            OnPropertyChanged("TorqueDemandLowPassFilterCutoffFrequency");
            OnPropertyChanged("TorqueDemandLowPassFilterMaximumCutoffFrequency");
            OnPropertyChanged("TorqueDemandLowPassFilterEnabled");
            OnPropertyChanged("IsTorqueDemandLowPassFilterEnabledSync");
            OnPropertyChanged("SystemProtectionsResume");
            OnPropertyChanged("LimitsResume");
            OnPropertyChanged("MaximumCurrent");
            OnPropertyChanged("MaximumTorqueLimit");
            OnPropertyChanged("MinimumTorqueLimit");
        }

        private void UpdateVisibilities()
        {
            OnPropertyChanged("TorqueDemandLowPassFilterVisibility");
        }

        /// <summary>
        /// These are the Color properties that compare the editable and reference copies.
        /// </summary>
        private void UpdateParameterColors()
        {
            OnPropertyChanged("TorqueOffsetColor");
            OnPropertyChanged("ProportionalGainColor");
            OnPropertyChanged("IntegralGainColor");
            OnPropertyChanged("ConstantScalingColor");
            OnPropertyChanged("TorqueDemandLowPassFilterCutoffFrequencyColor");
            OnPropertyChanged("TorqueDemandLowPassFilterEnabledColor");
        }

        private void GetParameters()
        {
            try
            {
                #region CurrentLoop
                // The editable copy comes from ConfigHelper and the reference copy from
                // ConfigHelperSync; both feed the same handler, so a write that updates the
                // reference copy also refreshes the colors.
                _currentLoop = _myMC.ConfigHelper.CurrentLoopSettings;
                _currentLoop.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(_settings_PropertyChanged);
                _currentLoopSynch = _myMC.ConfigHelperSync.CurrentLoopSettings;
                _currentLoopSynch.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(_settings_PropertyChanged);
                #endregion

                // Refreshes all bindings now that both copies are attached.
                AfterReadWriteParameters();
            }
            catch (Exception ex)
            {
                // Errors are shown and swallowed; OnNavigatedTo carries on with its remaining
                // steps afterwards.
                MCManagerClass.ShowError(ex.Message);
                return;
            }
        }
        #endregion
        #endregion
    }
}
