/*
 * Backs the brake page of one online drive named by the "ID" navigation parameter. Each value
 * property reads and writes the drive's working brake model, and its Color partner compares that
 * value with the synchronized model. On arrival the page fetches and subscribes to both models,
 * hooks the toolbar's after-read and after-write callbacks, loads the models from the drive's
 * parameter dictionary and refreshes every binding. On leaving it writes the models back, unhooks
 * the callbacks and detaches from the models.
 */
using MCManager;
using MCManager.Models;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using CommonServiceLocator;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Controls;
using MCManager.ViewModels.ViewHelpers;
using ResourceNames = MCManager.ResourceNames;

namespace MCSettings.ViewModels
{
    /// <summary>
    /// Edits the brake settings of one online controller: whether the motor has a brake, and the
    /// output it is driven by (set on the IO page). Built like the other pages: the working copy
    /// is compared with the synchronized copy to color changed values.
    /// </summary>
    public class BrakeSettingsViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        #region [Private iVars]
        private readonly IRegionManager _regionManager;
        /// <summary>
        /// Looked up by name on arrival and not cleared on leaving.
        /// </summary>
        private MotionController _myMC;
        private SettingsBrake _brake;
        /// <summary>
        /// Only read, to choose the Color brushes; its events are forwarded too, so a change on the
        /// synchronized side recolors the field.
        /// </summary>
        private SettingsBrake _brakeSynch;
        #endregion

        public BrakeSettingsViewModel()
        {
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            ResetLocalModelSettingsVariables();
            IONavigationCommand = new DelegateCommand<object>(this.OnIONavigate);
        }

        public Visibility AreSectionLinksAvailable
        {
            get { return DocumentationLinks.AreSectionLinksAvailable ? Visibility.Visible : Visibility.Collapsed; }
        }

        public string HeaderImage => ResourceNames.ImageConverter.Convert(null, null, "actuator_48.png", null) as string;

        public string InfoImage => ResourceNames.ImageConverter.Convert(null, null, "info_32.png", null) as string;

        public string IOImage => ResourceNames.ImageConverter.Convert(null, null, "io_24.png", null) as string;

        public string IsBrakeAvailable
        {
            get { return _brake.IsBrakeAvailable; }
            set { _brake.IsBrakeAvailable = value; }
        }

        public ObservableCollection<string> IsBrakeAvailableValues
        {
            get { return _brake.AvailableValues; }
        }

        public Brush IsBrakeAvailableColor
        {
            get { return _brake.IsBrakeAvailable != _brakeSynch.IsBrakeAvailable ? LayoutValues.ModifiedBrush : LayoutValues.BaseBrush; }
        }

        /// <summary>
        /// The output the brake is mapped to on the IO page.
        /// </summary>
        public string BrakeGPO
        {
            // Finds which GPO mapping parameter carries the Brake function and turns its index
            // into the output name; no brake model announces this value, so
            // AfterReadWriteParameters raises it by name.
            get { return SettingsIO.GetOutputByValue(SettingsIO.GetGPOMappingParameterIndex(_myMC, GPOMappingParameter.Brake)); }
        }

        public Visibility BrakeWarningVisibility
        {
            // Checks only the working ConfigHelper's warning list, not the synchronized one.
            get { return _myMC.ConfigHelper.Warnings.Any(w => w.MessageContent == MessageContent.BrakeNotConfiguredToAnyGPO) ? Visibility.Visible : Visibility.Collapsed; }
        }

        public string BrakeWarningMessage
        {
            get { return MessageContent.BrakeNotConfiguredToAnyGPO.GetLocalizedDescription(); }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (navigationContext.Parameters["ID"] != null)
            {
                var s = navigationContext.Parameters["ID"];
                MCManagerClass.Instance.CurrentDriveInfo.Name = s;
                _myMC = MCManagerClass.Instance.getOnlineMCByName(s);

                // Subscribing before the dictionary load below lets any change that the load
                // announces reach the bindings.
                GetParameters();

                // The toolbar holds one delegate of each kind, so the page navigated to last gets
                // the callbacks; one refresh serves both reads and writes.
                Toolbar.Instance.AfterReadParametersDelegate = new AfterReadParametersDelegate(this.AfterReadWriteParameters);
                Toolbar.Instance.AfterWriteParametersDelegate = new AfterWriteParametersDelegate(this.AfterReadWriteParameters);

                CategoryHelper.UpdateModelsFromDictionaryFromCategory(Category.Brake, _myMC);

                AfterReadWriteParameters();
            }
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // With the connection lost, nothing is written back and the tree's not-synchronized
            // marker is left as it was.
            if (_myMC != null && !_myMC.ConnectionLost)
            {
                CategoryHelper.UpdateDictionaryFromApplicationModelFromCategory(Category.Brake, _myMC);
                Tree.Instance.UpdateNodeNotSyncImageVisibility(CategoryHelper.GetNodeCategoryPath(Category.Brake, _myMC), _myMC);
            }

            // Cleared so the toolbar stops calling a page that has been left.
            Toolbar.Instance.AfterReadParametersDelegate = null;
            Toolbar.Instance.AfterWriteParametersDelegate = null;
            ResetLocalModelSettingsVariables();
        }

        public bool KeepAlive
        {
            // False lets Prism drop the page from its region when it is left.
            get { return false; }
        }

        public ICommand IONavigationCommand { get; set; }

        public void OnIONavigate(object arg)
        {
            // Keeps this drive's tree type and object id and changes only the page address, so the
            // IO page opens for the same drive.
            var navInfo = new NavigationInfo
            {
                type = this._myMC.NavInfo.type,
                object_id = this._myMC.NavInfo.object_id,
                page_url = CategoryHelper.GetPageURIFromCategory(Category.IO)
            };
            Tree.Instance.RequestNavigate(navInfo);
            Tree.Instance.SelectNode(CategoryHelper.GetNodeCategoryPath(Category.IO, _myMC));
        }

        #region [Private Methods]
        private void AfterReadWriteParameters()
        {
            this.OnPropertyChanged("IsBrakeAvailable");
            this.OnPropertyChanged("BrakeGPO");
            this.OnPropertyChanged("BrakeWarningVisibility");
            this.OnPropertyChanged("IsBrakeAvailableColor");
        }

        private void _settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Relies on this page's property names matching the model's: when IsBrakeAvailable
            // changes in either model, this page raises IsBrakeAvailable and
            // IsBrakeAvailableColor.
            this.OnPropertyChanged(e.PropertyName);
            this.OnPropertyChanged(e.PropertyName + "Color");
            // The drive's warnings are checked again on every change of its settings.
            this.OnPropertyChanged("BrakeWarningVisibility");
        }

        private void ResetLocalModelSettingsVariables()
        {
            if (_brake != null)
            {
                // The models belong to the drive and outlive the page; without detaching, they
                // would keep calling this instance after it is gone.
                _brake.PropertyChanged -= _settings_PropertyChanged;
            }
            if (_brakeSynch != null)
            {
                _brakeSynch.PropertyChanged -= _settings_PropertyChanged;
            }
            _brake = null;
            _brakeSynch = null;
        }

        private void GetParameters()
        {
            try
            {
                _brake = _myMC.ConfigHelper.BrakeSettings;
                _brake.PropertyChanged += _settings_PropertyChanged;

                _brakeSynch = _myMC.ConfigHelperSync.BrakeSettings;
                _brakeSynch.PropertyChanged += _settings_PropertyChanged;
            }
            catch (Exception e)
            {
                // The error is shown and not rethrown, so navigation goes on with whichever fields
                // were set before the failure.
                MCManagerClass.ShowError(e.Message);
            }
        }
        #endregion
    }
}
