/*
 * Presents three linear Hall offsets and three linear gains from a motion controller's sensor
 * settings for editing, and colors each one by whether it differs from a synchronized copy. On
 * navigation it looks up the controller named by the "ID" parameter and attaches to two
 * SensorsSettings objects: the editable one from ConfigHelper and the reference one from
 * ConfigHelperSync. It also registers toolbar callbacks that republish all values and colors after
 * a read or write. Change events from either model are forwarded as the property name plus its
 * "Color" companion. Leaving the page copies the category back to the dictionary while the
 * connection is up, then detaches every handler and drops both models until the next navigation.
 */
using System.ComponentModel;
using System.Windows;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using CommonServiceLocator;
using Telerik.Windows.Controls;
using System.Windows.Media;
using MCManager;
using MCManager.ResourceNames;
using MCManager.Models;
using System;

namespace MCSettings.ViewModels
{
    public class SensorAnalogHallsViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        private readonly IRegionManager _regionManager;
        /// <summary>
        /// Set only in OnNavigatedTo; it stays null if the page is left without a valid "ID", which
        /// the null check in OnNavigatedFrom covers.
        /// </summary>
        private MotionController _myMC;

        /// <summary>
        /// Editable settings that the setters write to, compared against _sensorsSynch by the Color
        /// properties; the constructor and OnNavigatedFrom set both fields to null, so they hold
        /// models only between a navigation to a controller and leaving it.
        /// </summary>
        SettingsSensors _sensors;
        SettingsSensors _sensorsSynch;

        public SensorAnalogHallsViewModel()
        {
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();

            // Both fields are still null here, so this only sets up the unattached state that
            // OnNavigatedTo fills in later.
            ResetLocalModelSettingsVariables();

            // Bound to the restore action; the command argument is passed through and ignored by
            // the handler.
            RestoreDefaultAnalogValues = new DelegateCommand<object>(OnRestoreDefaultAnalogValues);
        }

        public Visibility AreSectionLinksAvailable
        {
            get
            {
                if (!DocumentationLinks.AreSectionLinksAvailable)
                {
                    return Visibility.Collapsed;
                }
                else
                    return Visibility.Visible;
            }
        }

        public string HeaderImage
        {
            get { return ((string)ImageConverter.Convert(null, null, "analog_sensor_48.png", null)); }
        }
		
		 public string InfoImage
        {
            get { return ((string)ImageConverter.Convert(null, null, "info_32.png", null)); }
        }

        public string AnHallsRestoreImage
        {
            get { return (string)ImageConverter.Convert(null, null, "restore_settings_20.png", null); }
        }

        #region Parameters

        /// <summary>
        /// The setter writes straight into the editable model and raises both the value and its
        /// Color name, so the background changes at once without waiting for the model's own event.
        /// </summary>
        public string LinearHall1Offset
        {
            get { return _sensors.LinearHall1Offset; }
            set
            {
                _sensors.LinearHall1Offset = value;
                OnPropertyChanged("LinearHall1Offset");
                OnPropertyChanged("LinearHall1OffsetColor");
            }
        }

        public Brush LinearHall1OffsetColor
        {
            get
            {
                // Plain string comparison against the synchronized copy: "100" against "100" gives
                // BaseBrush, while "0100" against "100" gives ModifiedBrush even though the
                // numbers are equal.
                if (_sensors.LinearHall1Offset != _sensorsSynch.LinearHall1Offset)
                {
                    return LayoutValues.ModifiedBrush;
                }
                else
                {
                    return LayoutValues.BaseBrush;
                }
            }
        }

        public string LinearHall2Offset
        {
            get { return _sensors.LinearHall2Offset; }
            set
            {
                _sensors.LinearHall2Offset = value;
                OnPropertyChanged("LinearHall2Offset");
                OnPropertyChanged("LinearHall2OffsetColor");
            }
        }

        public Brush LinearHall2OffsetColor
        {
            get
            {
                if (_sensors.LinearHall2Offset != _sensorsSynch.LinearHall2Offset)
                {
                    return LayoutValues.ModifiedBrush;
                }
                else
                {
                    return LayoutValues.BaseBrush;
                }
            }
        }

        public string LinearHall3Offset
        {
            get { return _sensors.LinearHall3Offset; }
            set
            {
                _sensors.LinearHall3Offset = value;
                OnPropertyChanged("LinearHall3Offset");
                OnPropertyChanged("LinearHall3OffsetColor");
            }
        }

        public Brush LinearHall3OffsetColor
        {
            get
            {
                if (_sensors.LinearHall3Offset != _sensorsSynch.LinearHall3Offset)
                {
                    return LayoutValues.ModifiedBrush;
                }
                else
                {
                    return LayoutValues.BaseBrush;
                }
            }
        }

        /// <summary>
        /// The gain properties follow the same pattern as the offsets: write to the editable model,
        /// then raise the value and its Color name.
        /// </summary>
        public string LinearGain1
        {
            get { return _sensors.LinearGain1; }
            set
            {
                _sensors.LinearGain1 = value;
                OnPropertyChanged("LinearGain1");
                OnPropertyChanged("LinearGain1Color");
            }
        }

        public Brush LinearGain1Color
        {
            get
            {
                if (_sensors.LinearGain1 != _sensorsSynch.LinearGain1)
                {
                    return LayoutValues.ModifiedBrush;
                }
                else
                {
                    return LayoutValues.BaseBrush;
                }
            }
        }

        public string LinearGain2
        {
            get { return _sensors.LinearGain2; }
            set
            {
                _sensors.LinearGain2 = value;
                OnPropertyChanged("LinearGain2");
                OnPropertyChanged("LinearGain2Color");
            }
        }

        public Brush LinearGain2Color
        {
            get
            {
                if (_sensors.LinearGain2 != _sensorsSynch.LinearGain2)
                {
                    return LayoutValues.ModifiedBrush;
                }
                else
                {
                    return LayoutValues.BaseBrush;
                }
            }
        }

        public string LinearGain3
        {
            get { return _sensors.LinearGain3; }
            set
            {
                _sensors.LinearGain3 = value;
                OnPropertyChanged("LinearGain3");
                OnPropertyChanged("LinearGain3Color");
            }
        }

        public Brush LinearGain3Color
        {
            get
            {
                if (_sensors.LinearGain3 != _sensorsSynch.LinearGain3)
                {
                    return LayoutValues.ModifiedBrush;
                }
                else
                {
                    return LayoutValues.BaseBrush;
                }
            }
        }

        #endregion // Parameters

        /// <summary>
        /// Returning true lets Prism reuse this instance for every navigation request to this view,
        /// whatever its parameters.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        /// <summary>
        /// Does nothing unless the navigation carries an "ID" parameter naming the online
        /// controller.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (navigationContext.Parameters["ID"] != null)
            {
                string fileName = navigationContext.Parameters["ID"];

                MCManagerClass.Instance.CurrentDriveInfo.Name = fileName;

                _myMC = MCManagerClass.Instance.getOnlineMCByName(fileName);
                // Removing before adding keeps a single subscription when the page is entered
                // again for a controller without leaving in between; removing a handler that is
                // not attached does nothing.
                _myMC.UnitsConverter.PropertyChanged -= UnitsConverter_PropertyChanged;
                _myMC.UnitsConverter.PropertyChanged += UnitsConverter_PropertyChanged;

                GetParameters();
                // The toolbar calls these after its read and write operations so this page
                // republishes values and colors; OnNavigatedFrom clears them again.
                Toolbar.Instance.AfterReadParametersDelegate = AfterReadWriteParameters;
                Toolbar.Instance.AfterWriteParametersDelegate = AfterReadWriteParameters;
                CategoryHelper.UpdateModelsFromDictionaryFromCategory(Category.AnalogHalls, _myMC);

                // Run again after the category models are loaded from the dictionary, because
                // GetParameters already published values before that load.
                AfterReadWriteParameters();
            }
        }
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            if (_myMC != null)
            {
                // With the connection lost, the dictionary and the tree's not-synchronized marker
                // are left untouched, but the units handler is still detached below.
                if (!_myMC.ConnectionLost)
                {
                    CategoryHelper.UpdateDictionaryFromApplicationModelFromCategory(Category.AnalogHalls, _myMC);
                    Tree.Instance.UpdateNodeNotSyncImageVisibility(CategoryHelper.GetNodeCategoryPath(Category.AnalogHalls, _myMC), _myMC);
                }
                _myMC.UnitsConverter.PropertyChanged -= UnitsConverter_PropertyChanged;
            }

            // Cleared so the toolbar does not call back into a page that is no longer shown.
            Toolbar.Instance.AfterReadParametersDelegate = null;
            Toolbar.Instance.AfterWriteParametersDelegate = null;

            ResetLocalModelSettingsVariables();
        }

        /// <summary>
        /// False tells Prism to remove this view from the region when it is deactivated instead of
        /// keeping it cached.
        /// </summary>
        public bool KeepAlive
        {
            get { return false; }
        }

        #region SettingsCommands

        public System.Windows.Input.ICommand RestoreDefaultAnalogValues
        {
            get;
            private set;
        }

        /// <summary>
        /// Writes fixed literals through the public setters, so each one reaches the editable model
        /// and raises its value and Color notifications; a field then shows ModifiedBrush wherever
        /// the synchronized copy holds a different string.
        /// </summary>
        public void OnRestoreDefaultAnalogValues(object arg)
        {
            LinearGain1 = "65535";
            LinearGain2 = "65535";
            LinearGain3 = "65535";

            LinearHall1Offset = "32767";
            LinearHall2Offset = "32767";
            LinearHall3Offset = "32767";
        }

        #endregion SettingsCommands

        /// <summary>
        /// Shared refresh used by GetParameters, OnNavigatedTo and the toolbar after a read or
        /// write: values first, then visibilities, then colors.
        /// </summary>
        private void AfterReadWriteParameters()
        {
            UpdateParameterValues();

            UpdateVisibilities();

            UpdateParameterColors();
        }

        /// <summary>
        /// Handles events from both the editable and the synchronized model, so a change on either
        /// side recomputes the Color. It relies on the model's property names matching this
        /// class's: a change to LinearGain2 raises "LinearGain2" and "LinearGain2Color".
        /// </summary>
        void _settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);
            OnPropertyChanged(e.PropertyName + "Color");
        }

        /// <summary>
        /// A unit change republishes only the values, not the colors, and nothing is raised while
        /// the connection is lost.
        /// </summary>
        void UnitsConverter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_myMC != null && !_myMC.ConnectionLost)
            {
                UpdateParameterValues();
            }
        }

        /// <summary>
        /// Handlers are detached before the references are dropped so the controller-owned settings
        /// objects no longer hold this view model through their events or call into it after the
        /// page is left.
        /// </summary>
        private void ResetLocalModelSettingsVariables()
        {

            if (_sensors != null)
            {
                _sensors.PropertyChanged -= _settings_PropertyChanged;
            }
            if (_sensorsSynch != null)
            {
                _sensorsSynch.PropertyChanged -= _settings_PropertyChanged;
            }

            _sensors = null;
            _sensorsSynch = null;
        }

        private void UpdateParameterValues()
        {
            OnPropertyChanged("LinearHall1Offset");
            OnPropertyChanged("LinearHall2Offset");
            OnPropertyChanged("LinearHall3Offset");

            OnPropertyChanged("LinearGain1");
            OnPropertyChanged("LinearGain2");
            OnPropertyChanged("LinearGain3");
        }

        private void UpdateVisibilities()
        {
            
        }

        private void UpdateParameterColors()
        {
            OnPropertyChanged("LinearHall1OffsetColor");
            OnPropertyChanged("LinearHall2OffsetColor");
            OnPropertyChanged("LinearHall3OffsetColor");

            OnPropertyChanged("LinearGain1Color");
            OnPropertyChanged("LinearGain2Color");
            OnPropertyChanged("LinearGain3Color");
        }

        /// <summary>
        /// Takes the editable and synchronized SensorsSettings from the controller and subscribes
        /// to both. Any exception is shown through ShowError and not rethrown, so navigation
        /// continues with whatever was assigned before the failure.
        /// </summary>
        private void GetParameters()
        {
            try
            {
                _sensors = _myMC.ConfigHelper.SensorsSettings;
                _sensors.PropertyChanged += _settings_PropertyChanged;
                _sensorsSynch = _myMC.ConfigHelperSync.SensorsSettings;
                _sensorsSynch.PropertyChanged += _settings_PropertyChanged;

                AfterReadWriteParameters();
            }
            catch (Exception ex)
            {
                MCManagerClass.ShowError(ex.Message);
            }
        }
    }
}
