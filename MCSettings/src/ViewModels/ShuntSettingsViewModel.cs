/*
 * Shows the shunt (ballast) settings of one motion controller for binding, and flags each value
 * whose edited copy differs from the synchronized copy. Navigating here with an "ID" parameter
 * looks up the online controller and binds the edited model (ConfigHelper.ShuntSettings) and the
 * synchronized model (ConfigHelperSync.ShuntSettings). It then subscribes to both models and hooks
 * the toolbar read/write callbacks so that values, visibilities and colors refresh. Leaving the
 * page writes the edits back to the parameter dictionary while the connection is alive, then
 * unsubscribes and clears both model references. Most bound properties read _shunt or _myMC
 * directly, so OnNavigatedTo must have run first.
 */
using MCManager;
using MCManager.Models;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using CommonServiceLocator;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Controls;
using ResourceNames = MCManager.ResourceNames;

namespace MCSettings.ViewModels
{
    /// <summary>
    /// KeepAlive returns false, so the region drops this instance after navigating away and a fresh
    /// one is built next time.
    /// </summary>
    public class ShuntSettingsViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime 
    {
        #region [Private iVars] 
        private readonly IRegionManager _regionManager;
        /// <summary>
        /// Set only in OnNavigatedTo and only when an "ID" parameter is present; it stays null
        /// until then.
        /// </summary>
        private MotionController _myMC;
        /// <summary>
        /// Edited values that the page reads and writes; the Color properties compare these against
        /// _shuntSynch, the synchronized copy.
        /// </summary>
        private SettingsShunt _shunt;
        private SettingsShunt _shuntSynch;
        #endregion

        public ShuntSettingsViewModel()
        {
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            // Both model references start out null here, so no model event handler is attached
            // before navigation.
            ResetLocalModelSettingsVariables();
            IONavigationCommand = new DelegateCommand<object>(this.OnIONavigate);
        }

        //this check determines if the help links are viable.
        public Visibility AreSectionLinksAvailable
        {
            get
            {
                if (!DocumentationLinks.AreSectionLinksAvailable)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        // Image's
        public string HeaderImage => ResourceNames.ImageConverter.Convert(null, null, "shunt_48.png", null) as string;

        public string InfoImage => ResourceNames.ImageConverter.Convert(null, null, "info_32.png", null) as string;

        public string IOImage => ResourceNames.ImageConverter.Convert(null, null, "io_24.png", null) as string;

        // Parameters
        public ushort DutyUsed
        {
            get { return _shunt.DutyUsed; }
            set
            {
                _shunt.DutyUsed = value;
            }
        }

        public int BallastThreshold
        {
            get { return _shunt.BallastThreshold; }
            set
            {
                _shunt.BallastThreshold = value;
                // The warning visibility depends on this threshold, so it is re-raised on every
                // set; the value and its color are relayed through _settings_PropertyChanged when
                // the model raises its own PropertyChanged.
                OnPropertyChanged("IsBallastThreasholdGreater");
            }
        }


        // Colors
        public Brush BallastThresholdColor
        {
            get
            {
                // For example, an edited threshold of 390 against a synchronized 380 returns the
                // modified brush, while equal values return the base brush.
                if (_shunt.BallastThreshold != _shuntSynch.BallastThreshold)
                {
                    return LayoutValues.ModifiedBrush;
                }
                else
                {
                    return LayoutValues.BaseBrush;
                }
            }
        }

        public Brush DutyUsedColor
        {
            get
            {
                if (_shunt.DutyUsed != _shuntSynch.DutyUsed)
                {
                    return LayoutValues.ModifiedBrush;
                }
                else
                {
                    return LayoutValues.BaseBrush;
                }
            }
        }
        
        public byte Hysteresis
        {
            get { return _shunt.Hysteresis; }
            set
            {
                _shunt.Hysteresis = value;
            }
        }

        public Brush HysteresisColor
        {
            get
            {
                if (_shunt.Hysteresis != _shuntSynch.Hysteresis)
                {
                    return LayoutValues.ModifiedBrush;
                }
                else
                {
                    return LayoutValues.BaseBrush;
                }
            }
        }


        public string ShuntGPO
        {
            get
            {
                // Takes the GPO index mapped to MAP_SB on this controller and turns it into the
                // output text shown on the page.
                return SettingsIO.GetOutputByValue(MCManager.Models.SettingsIO.GetGPOMappingParameterIndex(_myMC, GPOMappingParameter.MAP_SB));
            }
        }


       public Visibility IsBallastThreasholdGreater
        {
            get
            {
                // The warning is shown only when the threshold is strictly above the maximum SW
                // voltage; for example, a maximum of 400 with a threshold of 420 shows it, while
                // 400 with 400 hides it.
                if (_myMC.ConfigHelper.SystemProtectionSettings.MaximumSWVoltage < BallastThreshold)
                {
                    return Visibility.Visible;
                }
                else return Visibility.Collapsed;
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        /// <summary>
        /// Called when the implementer has been navigated to.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Without an "ID" nothing is loaded, and _myMC and _shunt remain null.
            if (navigationContext.Parameters["ID"] != null)
            {
                //set current mc in model to one send by navigation target selection.
                var s = navigationContext.Parameters["ID"];

                MCManagerClass.Instance.CurrentDriveInfo.Name = s;

                _myMC = MCManagerClass.Instance.getOnlineMCByName(s);

                // Removing the handler before adding it keeps a single subscription if the same
                // controller's units converter is already hooked.
                _myMC.UnitsConverter.PropertyChanged -= UnitsConverter_PropertyChanged;
                _myMC.UnitsConverter.PropertyChanged += UnitsConverter_PropertyChanged;

                GetParameters();

                // Both a read and a write from the toolbar refresh this page through the same
                // method.
                Toolbar.Instance.AfterReadParametersDelegate = new AfterReadParametersDelegate(this.AfterReadWriteParameters);
                Toolbar.Instance.AfterWriteParametersDelegate = new AfterWriteParametersDelegate(this.AfterReadWriteParameters);

                // This runs after GetParameters, so the models are refreshed from the parameter
                // dictionary and the final AfterReadWriteParameters call republishes the updated
                // values.
                CategoryHelper.UpdateModelsFromDictionaryFromCategory(Category.Shunt, _myMC);

                AfterReadWriteParameters();
            }
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            if (_myMC != null)
            {
                // Edits are copied back and the tree's not-synced marker is updated only while the
                // connection is still up.
                if (!_myMC.ConnectionLost)
                {
                    CategoryHelper.UpdateDictionaryFromApplicationModelFromCategory(Category.Shunt, _myMC);
                    Tree.Instance.UpdateNodeNotSyncImageVisibility(CategoryHelper.GetNodeCategoryPath(Category.Shunt, _myMC), _myMC);
                }

                _myMC.UnitsConverter.PropertyChanged -= UnitsConverter_PropertyChanged;
            }

            Toolbar.Instance.AfterReadParametersDelegate = null;
            Toolbar.Instance.AfterWriteParametersDelegate = null;
            // Detaches both models so that this discarded instance no longer receives their change
            // events.
            ResetLocalModelSettingsVariables();
        }

        /// <summary>
        /// Gets a value indicating whether the object is eligible for being removed from the navigation service.
        /// </summary>
        public bool KeepAlive
        {
            get { return false; }
        }

        #region [Available/Visibility]
        //MAP_SB Mapping

        public Visibility IsShuntOutputConfiguredVisibility
        {
            get
            {
                if (_myMC.ConfigHelper.IOSettings.IsAvailableGPIOMappingParameters)
                {
                    // The output counts as not configured, and the line is hidden, when the MAP_SB
                    // index is 0 or 9. When GPIO mapping parameters are unavailable, the line is
                    // always visible.
                    if ((SettingsIO.GetGPOMappingParameterIndex(_myMC, GPOMappingParameter.MAP_SB) == 0) ||
                        (SettingsIO.GetGPOMappingParameterIndex(_myMC, GPOMappingParameter.MAP_SB) == 9))
                    {
                        return Visibility.Collapsed;
                    }
                }
                return Visibility.Visible;
            }
        }

        #endregion

        public ICommand IONavigationCommand { get; set; }

        public void OnIONavigate(object arg)
        {
            // Keeps the controller's navigation type and object id but swaps the page for the IO
            // category, then selects the matching IO node in the tree.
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
            UpdateParameterValues();
            UpdateVisibilities();
            UpdateParameterColors();
        }

        private void _settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Relays the model's property name and the same name with "Color" appended. This works
            // because the page properties share the model's names, so a Hysteresis change also
            // refreshes HysteresisColor.
            this.OnPropertyChanged(e.PropertyName);
            this.OnPropertyChanged(e.PropertyName + "Color");
        }

        private void UnitsConverter_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (_myMC != null && !_myMC.ConnectionLost)
            {
                // A units change refreshes only the values, not the visibilities or the colors.
                UpdateParameterValues();
            }
        }

        private void ResetLocalModelSettingsVariables()
        {
            if (_shunt != null)
            {
                _shunt.PropertyChanged -= _settings_PropertyChanged;
            }
            if (_shuntSynch != null)
            {
                _shuntSynch.PropertyChanged -= _settings_PropertyChanged;
            }
            _shunt = null;
            _shuntSynch = null;
        }

        private void UpdateParameterValues()
        {
            this.OnPropertyChanged("Hysteresis");
            this.OnPropertyChanged("DutyUsed");

            this.OnPropertyChanged("ShuntGPO");

            this.OnPropertyChanged("BallastThreshold");
        }

        private void UpdateVisibilities()
        {
            this.OnPropertyChanged("IsShuntOutputConfiguredVisibility");
        }

        private void UpdateParameterColors()
        {
            this.OnPropertyChanged("BallastThresholdColor");
            this.OnPropertyChanged("HysteresisColor");
            this.OnPropertyChanged("DutyUsedColor");
        }

        private void GetParameters()
        {
            try
            {
                // Subscribes to both models so that a change in either one refreshes the value and
                // its color. If an exception occurs, it is shown to the user and any subscription
                // already made stays in place.
                _shunt = _myMC.ConfigHelper.ShuntSettings;
                _shunt.PropertyChanged += _settings_PropertyChanged;

                _shuntSynch = _myMC.ConfigHelperSync.ShuntSettings;
                _shuntSynch.PropertyChanged += _settings_PropertyChanged;

                AfterReadWriteParameters();

            }
            catch (Exception e)
            {
                MCManagerClass.ShowError(e.Message);
            }
        }

        #endregion
    }
}
