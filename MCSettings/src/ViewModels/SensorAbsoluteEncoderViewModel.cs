/*
 * Backs the SSI absolute encoder page of the drive named by the "ID" navigation parameter. On
 * arrival the page subscribes to the working and synchronized sensors models, hooks the toolbar's
 * after-read and after-write callbacks, loads the SSI category from the drive's parameter
 * dictionary and refreshes its bindings. On leaving it writes the category back while the
 * connection holds, unhooks the callbacks and unsubscribes. Every value notification is raised
 * together with its Color notification, so the brush follows the number.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Microsoft.Practices.Prism.Regions;
using CommonServiceLocator;
using Telerik.Windows.Controls;
using MCManager;
using MCManager.ResourceNames;
using MCManager.Models;

namespace MCSettings.ViewModels
{
    /// <summary>
    /// The SSI absolute encoder page of one drive. Like the other sensor pages it edits the
    /// drive's sensors model (single-turn and multi-turn resolution, clock frequency), taken from
    /// the drive objects when shown and put back when left; a field differing from the drive's
    /// value is shown modified.
    /// </summary>
    public class SensorAbsoluteEncoderViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        private readonly IRegionManager _regionManager;
        private MotionController _myMC;
        private SettingsSensors _sensors;
        private SettingsSensors _sensorsSynch;

        /// <summary>
        /// The sensors fields stay null until OnNavigatedTo sets them, and every value and Color
        /// property reads through them.
        /// </summary>
        public SensorAbsoluteEncoderViewModel()
        {
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
        }

        public Visibility AreSectionLinksAvailable
        {
            get { return DocumentationLinks.AreSectionLinksAvailable ? Visibility.Visible : Visibility.Collapsed; }
        }

        public string HeaderImage
        {
            get { return (string)ImageConverter.Convert(null, null, "encoder_digital_48.png", null); }
        }

        public string InfoImage
        {
            get { return (string)ImageConverter.Convert(null, null, "info_32.png", null); }
        }

        public uint SSISingleTurnResolution
        {
            get { return _sensors.SSISingleTurnResolution; }
            set { _sensors.SSISingleTurnResolution = value; }
        }

        public Brush SSISingleTurnResolutionColor
        {
            // Example: a working resolution of 13 against a synchronized 12 gives ModifiedBrush;
            // once both read 13 again, the field returns to BaseBrush.
            get { return _sensors.SSISingleTurnResolution != _sensorsSynch.SSISingleTurnResolution ? LayoutValues.ModifiedBrush : LayoutValues.BaseBrush; }
        }

        public uint SSIMultiTurnResolution
        {
            get { return _sensors.SSIMultiTurnResolution; }
            set { _sensors.SSIMultiTurnResolution = value; }
        }

        public Brush SSIMultiTurnResolutionColor
        {
            get { return _sensors.SSIMultiTurnResolution != _sensorsSynch.SSIMultiTurnResolution ? LayoutValues.ModifiedBrush : LayoutValues.BaseBrush; }
        }

        public uint SSIClockFrequency
        {
            get { return _sensors.SSIClockFrequency; }
            set { _sensors.SSIClockFrequency = value; }
        }

        public Brush SSIClockFrequencyColor
        {
            get { return _sensors.SSIClockFrequency != _sensorsSynch.SSIClockFrequency ? LayoutValues.ModifiedBrush : LayoutValues.BaseBrush; }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Without an ID, no model is fetched and no callback is hooked.
            if (navigationContext.Parameters["ID"] != null)
            {
                string s = navigationContext.Parameters["ID"];
                MCManagerClass.Instance.CurrentDriveInfo.Name = s;
                _myMC = MCManagerClass.Instance.getOnlineMCByName(s);

                // The page edits the drive's own models; the Sync copy holds the drive's values.
                _sensors = _myMC.ConfigHelper.SensorsSettings;
                _sensors.PropertyChanged += _settings_PropertyChanged;
                _sensorsSynch = _myMC.ConfigHelperSync.SensorsSettings;
                _sensorsSynch.PropertyChanged += _settings_PropertyChanged;

                // The toolbar holds a single delegate of each kind, so the page navigated to last
                // receives the callbacks.
                Toolbar.Instance.AfterReadParametersDelegate = AfterReadWriteParameters;
                Toolbar.Instance.AfterWriteParametersDelegate = AfterReadWriteParameters;
                CategoryHelper.UpdateModelsFromDictionaryFromCategory(Category.SSIAbsoluteEncoder, _myMC);

                // Raises all three values and their colors once, whatever events the dictionary
                // load itself raised.
                AfterReadWriteParameters();
            }
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // After a lost connection, the edited values are not written back and the tree's
            // not-synchronized marker is left as it was.
            if (_myMC != null && !_myMC.ConnectionLost)
            {
                CategoryHelper.UpdateDictionaryFromApplicationModelFromCategory(Category.SSIAbsoluteEncoder, _myMC);
                Tree.Instance.UpdateNodeNotSyncImageVisibility(CategoryHelper.GetNodeCategoryPath(Category.SSIAbsoluteEncoder, _myMC), _myMC);
            }
            Toolbar.Instance.AfterReadParametersDelegate = null;
            Toolbar.Instance.AfterWriteParametersDelegate = null;
            // Both models are subscribed together on arrival, so testing _sensors alone covers
            // both; without this step, the drive's longer-lived models would keep calling a page
            // that has been left.
            if (_sensors != null)
            {
                _sensors.PropertyChanged -= _settings_PropertyChanged;
                _sensorsSynch.PropertyChanged -= _settings_PropertyChanged;
            }
        }

        public bool KeepAlive
        {
            // False lets Prism remove the page from its region when it is left.
            get { return false; }
        }

        /// <summary>
        /// A change in either model raises the property and its "Color" property.
        /// </summary>
        private void _settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The sensors model may announce names this page has no property for; those
            // notifications update no binding.
            OnPropertyChanged(e.PropertyName);
            OnPropertyChanged(e.PropertyName + "Color");
        }

        private void AfterReadWriteParameters()
        {
            // Example: "SSIClockFrequency" raises SSIClockFrequency and then
            // SSIClockFrequencyColor, so after a toolbar read or write each field and its brush
            // are read again.
            foreach (string sProperty in new[] { "SSISingleTurnResolution", "SSIMultiTurnResolution", "SSIClockFrequency" })
            {
                OnPropertyChanged(sProperty);
                OnPropertyChanged(sProperty + "Color");
            }
        }
    }
}
