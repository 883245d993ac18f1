/*
 * A Prism view model for the enable/disable settings page of one motion controller. On navigation
 * it finds the controller named by the "ID" parameter and binds to two settings objects: the
 * editable one from ConfigHelper and the synchronized one from ConfigHelperSync. Each Color
 * property compares the two to mark edited fields. Toolbar read/write callbacks, units changes and
 * model events raise property-change notifications so the view re-reads values, colors and
 * warnings. Leaving the page updates the category dictionary (unless the connection is lost) and
 * unhooks every handler.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using CommonServiceLocator;
using MCManager;
using MCManager.Models;
using MCManager.ViewModels.ViewHelpers;
using Telerik.Windows.Controls;
using ResourceNames = MCManager.ResourceNames;

namespace MCSettings.ViewModels
{
    public class EnableDisableSettingsViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        #region constructor

        private readonly IRegionManager _regionManager;
        MotionController _myMC;
        /// <summary>
        /// _enableDisable holds the edited values and _enableDisableSynch the synchronized values
        /// they are compared against; both are null between navigations and are set only by
        /// GetParameters.
        /// </summary>
        SettingsEnableDisable _enableDisable, _enableDisableSynch;

        public EnableDisableSettingsViewModel()
        {
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            ResetLocalModelSettingsVariables();
            IONavigationCommand = new DelegateCommand<object>(OnIONavigate);
        }

        #endregion

        #region Properties

        public Visibility AreSectionLinksAvailable => DocumentationLinks.AreSectionLinksAvailable ? Visibility.Visible : Visibility.Collapsed;

        public string HeaderImage => (string)ResourceNames.ImageConverter.Convert(null, null, "enable_disable_48.png", null);
        public string InfoImage => (string)ResourceNames.ImageConverter.Convert(null, null, "info_32.png", null);
        public string IOImage => (string)ResourceNames.ImageConverter.Convert(null, null, "io_24.png", null);

        /// <summary>
        /// The older GPIO layout is shown only when the controller lacks GPIO mapping parameters.
        /// </summary>
        public Visibility IsOldGPIOConfigurationVisibility => _myMC.ConfigHelper.IOSettings.IsAvailableGPIOMappingParameters ? Visibility.Collapsed : Visibility.Visible;

        public bool MotorEnableGPDI1
        {
            get { return _enableDisable.MotorEnableGPDI1; }
            set { _enableDisable.MotorEnableGPDI1 = value; }
        }
        /// <summary>
        /// For example, edited true against synchronized false yields ModifiedBrush; equal values
        /// yield BaseBrush.
        /// </summary>
        public Brush MotorEnableGPDI1Color => _enableDisable.MotorEnableGPDI1 != _enableDisableSynch.MotorEnableGPDI1 ? LayoutValues.ModifiedBrush : LayoutValues.BaseBrush;

        public string EnableMotorGPI
        {
            get
            {
                var gpiIndex = SettingsIO.GetGPIMappingParameterIndex(_myMC, GPIMappingParameter.EnableMotor);
                var gpi = SettingsIO.GetSwitchValueFromIndex(gpiIndex);
                // The match ignores case because of ToUpper, so "None" becomes "None GPI"; any
                // other input name is returned unchanged.
                return gpi.ToUpper().Contains("NONE") ? gpi += " GPI" : gpi;
            }
        }
        /// <summary>
        /// Compares the edited GPI mapping index with the synchronized index, so remapping the
        /// enable input marks it as modified.
        /// </summary>
        public Brush IsMotorEnableInputColor => SettingsIO.GetGPIMappingParameterIndex(_myMC, GPIMappingParameter.EnableMotor) != SettingsIO.GetGPIMappingParameterSyncIndex(_myMC, GPIMappingParameter.EnableMotor) ? LayoutValues.ModifiedBrush : LayoutValues.BaseBrush;

        public bool MotorEnableAutomatic { get { return _enableDisable.MotorEnableAutomatic; } set { _enableDisable.MotorEnableAutomatic = value; } }
        public Brush MotorEnableAutomaticColor => _enableDisable.MotorEnableAutomatic != _enableDisableSynch.MotorEnableAutomatic ? LayoutValues.ModifiedBrush : LayoutValues.BaseBrush;
        /// <summary>
        /// Visible if either the error or the warning variant of the power-up message is present.
        /// </summary>
        public Visibility MotorEnableAfterPowerOnWarningVisibility => _myMC.ConfigHelper.Warnings.Where(message =>
                message.MessageContent == MessageContent.MotorPowerEnabledOnPowerUpError ||
                message.MessageContent == MessageContent.MotorPowerEnabledOnPowerUpWarning).Count() > 0 ? Visibility.Visible : Visibility.Collapsed;
        /// <summary>
        /// The error wins when present; otherwise the warning text is returned, even when neither
        /// message exists, because Visibility hides it then.
        /// </summary>
        public string MotorEnableAfterPowerOnWarningMessage => _myMC.ConfigHelper.Warnings.Where(message =>
            message.MessageContent == MessageContent.MotorPowerEnabledOnPowerUpError).Count() > 0
                ? MessageContent.MotorPowerEnabledOnPowerUpError.GetLocalizedDescription()
                : MessageContent.MotorPowerEnabledOnPowerUpWarning.GetLocalizedDescription();
        /// <summary>
        /// Uses the same error-over-warning precedence as the message so icon and text agree.
        /// </summary>
        public string MotorEnableAfterPowerOnWarningImage => _myMC.ConfigHelper.Warnings.Where(message =>
            message.MessageContent == MessageContent.MotorPowerEnabledOnPowerUpError).Count() > 0
                ? DriveConfigurationMessage.GetSeverityImageFromMessageContent(MessageContent.MotorPowerEnabledOnPowerUpError)
                : DriveConfigurationMessage.GetSeverityImageFromMessageContent(MessageContent.MotorPowerEnabledOnPowerUpWarning);
        public Visibility MotorEnableIsMappedToGPIWarningVisibility => _myMC.ConfigHelper.Warnings.Where(message =>
            message.MessageContent == MessageContent.IsMappedToGPIWarning).Count() > 0 ? Visibility.Visible : Visibility.Collapsed;
        public string MotorEnableIsMappedToGPIWarningMessage => MessageContent.IsMappedToGPIWarning.GetLocalizedDescription();
        public string MotorEnableIsMappedToGPIWarningImage => DriveConfigurationMessage.GetSeverityImageFromMessageContent(MessageContent.IsMappedToGPIWarning);

        #endregion

        #region commands

        public ICommand IONavigationCommand { get; set; }

        /// <summary>
        /// Keeps the current navigation type and object id but points page_url at the IO category
        /// page, then selects the matching IO node in the tree. The argument is ignored.
        /// </summary>
        public void OnIONavigate(object arg)
        {
            var navigationInfo = new NavigationInfo { type = _myMC.NavInfo.type, object_id = _myMC.NavInfo.object_id, page_url = CategoryHelper.GetPageURIFromCategory(Category.IO) };
            Tree.Instance.RequestNavigate(navigationInfo);
            Tree.Instance.SelectNode(CategoryHelper.GetNodeCategoryPath(Category.IO, _myMC));
        }
        #endregion

        #region prism overrides

        /// <summary>
        /// Returning true lets Prism reuse this instance for every navigation request to this view.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Without an "ID" parameter nothing is loaded, and the settings fields stay null.
            if (navigationContext.Parameters["ID"] != null)
            {
                var driveName = navigationContext.Parameters["ID"];
                MCManagerClass.Instance.CurrentDriveInfo.Name = driveName;
                _myMC = MCManagerClass.Instance.getOnlineMCByName(driveName);
                // Removing before adding keeps a single subscription if this controller is
                // navigated to again.
                _myMC.UnitsConverter.PropertyChanged -= UnitsConverter_PropertyChanged;
                _myMC.UnitsConverter.PropertyChanged += UnitsConverter_PropertyChanged;

                // GetParameters already refreshes all bindings; the second refresh below runs
                // after the models are updated from the category dictionary, so the view shows
                // those values.
                GetParameters();

                // Both toolbar callbacks point here so a read or write from the toolbar refreshes
                // this page; OnNavigatedFrom clears them.
                Toolbar.Instance.AfterReadParametersDelegate = AfterReadWriteParameters;
                Toolbar.Instance.AfterWriteParametersDelegate = AfterReadWriteParameters;
                CategoryHelper.UpdateModelsFromDictionaryFromCategory(Category.EnableDisable, _myMC);

                AfterReadWriteParameters();
            }
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            if (_myMC != null)
            {
                // With the connection lost, the dictionary update and the tree's not-synced icon
                // refresh are skipped, but handlers are still removed.
                if (!_myMC.ConnectionLost)
                {
                    CategoryHelper.UpdateDictionaryFromApplicationModelFromCategory(Category.EnableDisable, _myMC);
                    Tree.Instance.UpdateNodeNotSyncImageVisibility(CategoryHelper.GetNodeCategoryPath(Category.EnableDisable, _myMC), _myMC);
                }

                _myMC.UnitsConverter.PropertyChanged -= UnitsConverter_PropertyChanged;
            }
            Toolbar.Instance.AfterReadParametersDelegate = null;
            Toolbar.Instance.AfterWriteParametersDelegate = null;
            // Unsubscribing from both models stops their events from reaching this instance after
            // the page is left.
            ResetLocalModelSettingsVariables();
        }

        /// <summary>
        /// False tells Prism to remove this view from its region when navigation moves away.
        /// </summary>
        public bool KeepAlive => false;

        #endregion

        #region private methods

        private void AfterReadWriteParameters()
        {
            UpdateParameterValues();
            UpdateVisibilities();
            UpdateParameterColors();
        }

        /// <summary>
        /// Relies on this view model's property names matching the model's, so a change to
        /// MotorEnableGPDI1 also refreshes MotorEnableGPDI1Color. Because the synchronized object
        /// is subscribed too, a change on either side updates the color. MotorEnableAutomatic also
        /// refreshes the power-up warning text and image.
        /// </summary>
        private void _enableDisable_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);
            OnPropertyChanged(e.PropertyName + "Color");
            if (e.PropertyName == "MotorEnableAutomatic")
            {
                OnPropertyChanged("MotorEnableAfterPowerOnWarningImage");
                OnPropertyChanged("MotorEnableAfterPowerOnWarningMessage");
            }
        }

        /// <summary>
        /// A units change only re-raises the value properties, and only while the controller is
        /// connected.
        /// </summary>
        private void UnitsConverter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_myMC != null && _myMC.ConnectionLost == false)
            {
                UpdateParameterValues();
            }
        }

        /// <summary>
        /// Detaching before nulling matters because the models belong to the controller and outlive
        /// this view model.
        /// </summary>
        private void ResetLocalModelSettingsVariables()
        {
            if (_enableDisable != null)
            {
                _enableDisable.PropertyChanged -= _enableDisable_PropertyChanged;
            }
            if (_enableDisableSynch != null)
            {
                _enableDisableSynch.PropertyChanged -= _enableDisable_PropertyChanged;
            }
            _enableDisable = null;
            _enableDisableSynch = null;
        }

        /// <summary>
        /// Raising these names makes WPF call the getters again, which re-read the models and
        /// warnings.
        /// </summary>
        private void UpdateParameterValues()
        {
            OnPropertyChanged("MotorEnableAutomatic");
            OnPropertyChanged("MotorEnableGPDI1");
            OnPropertyChanged("EnableMotorGPI");
            OnPropertyChanged("MotorEnableIsMappedToGPIWarningImage");
            OnPropertyChanged("MotorEnableIsMappedToGPIWarningMessage");
            OnPropertyChanged("MotorEnableAfterPowerOnWarningImage");
            OnPropertyChanged("MotorEnableAfterPowerOnWarningMessage");
        }

        private void UpdateVisibilities()
        {
            OnPropertyChanged("IsOldGPIOConfigurationVisibility");
            OnPropertyChanged("MotorEnableIsMappedToGPIWarningVisibility");
            OnPropertyChanged("MotorEnableAfterPowerOnWarningVisibility");
        }

        private void UpdateParameterColors()
        {
            OnPropertyChanged("MotorEnableAutomaticColor");
            OnPropertyChanged("MotorEnableGPDI1Color");
            OnPropertyChanged("IsMotorEnableInputColor");
        }

        /// <summary>
        /// Both settings objects are subscribed so edits and synchronizations both refresh the
        /// bindings. Any exception is shown to the user through ShowError instead of propagating to
        /// the navigation call.
        /// </summary>
        private void GetParameters()
        {
            try
            {
                _enableDisable = _myMC.ConfigHelper.EnableDisableSettings;
                _enableDisable.PropertyChanged += _enableDisable_PropertyChanged;

                _enableDisableSynch = _myMC.ConfigHelperSync.EnableDisableSettings;
                _enableDisableSynch.PropertyChanged += _enableDisable_PropertyChanged;

                AfterReadWriteParameters();
            }
            catch (System.Exception ex)
            {
                MCManagerClass.ShowError(ex.Message);
            }
        }
        #endregion
    }
}
