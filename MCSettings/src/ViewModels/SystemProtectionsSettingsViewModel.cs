/*
 * Shows and edits the current, voltage and temperature protection limits of one online motion
 * controller, chosen by the "ID" navigation parameter. On navigation it looks up the controller by
 * name and takes two SettingsSystemProtections objects: the editable settings from ConfigHelper
 * and the synchronized copy from ConfigHelperSync. It subscribes to their change events and to the
 * controller's units converter. Value getters turn stored drive values into user values, and
 * setters turn them back. Colour properties mark a field as modified when the two objects differ,
 * and warning properties read the controller's Warnings list. On navigating away it writes the
 * settings back when still connected, detaches every handler and clears the references.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using MCManager.Models;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using CommonServiceLocator;
using MCLIB_NET;

using MCManager;
using MCManager.ViewModels.ViewHelpers;
using ResourceNames = MCManager.ResourceNames;

namespace MCSettings.ViewModels
{
    /// <summary>
    /// Prism region view model. Values exist only between OnNavigatedTo and OnNavigatedFrom, and
    /// the page is rebuilt for each visit because KeepAlive is false.
    /// </summary>
    public class SystemProtectionsSettingsViewModel : Telerik.Windows.Controls.ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        #region Fields

        private readonly IRegionManager _regionManager;
        /// <summary>
        /// Assigned only in OnNavigatedTo when an "ID" parameter is present. Nearly every getter
        /// dereferences it, so they rely on that navigation having happened first.
        /// </summary>
        private MotionController _myMC;

        /// <summary>
        /// Editable settings of the current controller. Setters write here, and its PropertyChanged
        /// events are forwarded through _settings_PropertyChanged.
        /// </summary>
        private SettingsSystemProtections _systemProtections;
        /// <summary>
        /// Synchronized settings, the baseline each *Color property compares against. It shares the
        /// same change handler, so a change on either side refreshes the colour.
        /// </summary>
        private SettingsSystemProtections _systemProtectionsSynch;

        #endregion   // Fields

        #region Constructors

        public SystemProtectionsSettingsViewModel()
        {
            // The parameterless constructor gets the region manager from the global service
            // locator instead of through a constructor parameter.
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            #region Commands

            // Both settings fields are still null here, so this call detaches nothing and only
            // leaves them null.
            ResetLocalModelSettingsVariables();
            #region MotorNavigationCommand

            // The command argument is passed to OnMotorNavigate, which ignores it.
            MotorNavigationCommand = new DelegateCommand<object>(OnMotorNavigate);

            #endregion   // MotorNavigationCommand

            #endregion   // Commands
        }

        #endregion   // Constructors

        #region Properties

        public Visibility AreSectionLinksAvailable
        {
            get
            {
                // Follows the global DocumentationLinks flag. Collapsed removes the links from
                // layout instead of just hiding them.
                return DocumentationLinks.AreSectionLinksAvailable ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public string HeaderImage
        {
            get
            {
                // The converter is used only for its parameter, the image file name; value, target
                // type and culture are passed as null.
                return (string)ResourceNames.ImageConverter.Convert(null, null, "system_protections_48.png", null);
            }
        }

        public string InfoImage
        {
            get
            {
                return (string)ResourceNames.ImageConverter.Convert(null, null, "info_32.png", null);
            }
        }

        public string MotorImage
        {
            get
            {
                return (string)ResourceNames.ImageConverter.Convert(null, null, "motor_24.png", null);
            }
        }

        public string MaxCurrentWarningMessage
        {
            get 
            {
                string warningMessage = string.Empty;
                // The "less than peak" warning is checked first, so if both max-current warnings
                // are present its text wins. With neither present the result is an empty string.
                if (_myMC.ConfigHelper.Warnings.Where(message => message.MessageContent == MessageContent.MAX_CURRENT_LESS_PEAK_CURRENT).Count() > 0)
                {
                    warningMessage = MessageContent.MAX_CURRENT_LESS_PEAK_CURRENT.GetLocalizedDescription();
                }
                else if (_myMC.ConfigHelper.Warnings.Where(message => message.MessageContent == MessageContent.MAX_CURRENT_GREATER_PEAK_CURRENT).Count() > 0)
                {
                    warningMessage = MessageContent.MAX_CURRENT_GREATER_PEAK_CURRENT.GetLocalizedDescription();
                }
                return warningMessage;
            }
        }

        public string MaxCurrentWarningImage
        {
            get
            {
                string image = string.Empty;
                // With no "less than peak" warning this falls back to the "greater than peak"
                // image even when no warning exists. MaxCurrentWarningVisible decides whether
                // anything is shown.
                if (_myMC.ConfigHelper.Warnings.Where(message => message.MessageContent == MessageContent.MAX_CURRENT_LESS_PEAK_CURRENT).Count() > 0)
                {
                    image = DriveConfigurationMessage.GetSeverityImageFromMessageContent(MessageContent.MAX_CURRENT_LESS_PEAK_CURRENT);
                }
                else
                {
                    image = DriveConfigurationMessage.GetSeverityImageFromMessageContent(MessageContent.MAX_CURRENT_GREATER_PEAK_CURRENT);
                }
                return image;
            }
        }

        public Visibility MaxCurrentWarningVisible
        {
            get
            {
                Visibility visibility;
                // Visible when either of the two max-current warnings is in the list. This matches
                // the two branches of the message and image getters.
                if (_myMC.ConfigHelper.Warnings.Where(message => message.MessageContent == MessageContent.MAX_CURRENT_LESS_PEAK_CURRENT).Count() > 0 ||
                    _myMC.ConfigHelper.Warnings.Where(message => message.MessageContent == MessageContent.MAX_CURRENT_GREATER_PEAK_CURRENT).Count() > 0)
                {
                    visibility = Visibility.Visible;
                }
                else
                {
                    visibility = Visibility.Collapsed;
                }
                return visibility;
            }
        }

        public double MaximumHWPeakCurrent
        {
            get
            {
                // Returned as stored, with no unit conversion, unlike the voltage and temperature
                // limits below.
                return _systemProtections.MaximumHWPeakCurrent;
            }
        }

        public string PeakCurrentText
        {
            get
            {
                // Lower-cased with the invariant culture, so the result does not change with the
                // user's culture.
                return _myMC.ConfigHelper.MotorSettings.PeakCurrentText.ToLowerInvariant();
            }
        }

        public string MotorRatedCurrentText
        {
            get
            {
                return _myMC.ConfigHelper.MotorSettings.MotorRatedCurrentText.ToLowerInvariant();
            }
        }

        public double PeakCurrent
        {
            get
            {
                return _myMC.ConfigHelper.MotorSettings.PeakCurrent;
            }
        }

        public uint MotorRatedCurrent
        {
            get
            {
                return _myMC.ConfigHelper.MotorSettings.MotorRatedCurrent;
            }
        }

        public double MaxCurrent
        {
            get
            {
                return _systemProtections.MaxCurrent;
            }
            set
            {
                // Example: a typed value goes to drive units relative to MotorRatedCurrent and
                // comes back to user units. Only that round-tripped value is stored, so MaxCurrent
                // always holds a value the drive conversion can represent.
                var value_ = value;

                double value_drive = SettingsSystemProtections.GetCurrentDriveValue(_myMC.ConfigHelper.MotorSettings.MotorRatedCurrent, value_);
                double value_user = SettingsSystemProtections.GetCurrentUserValue(_myMC.ConfigHelper.MotorSettings.MotorRatedCurrent, value_drive);

                // Unlike the voltage and temperature setters, this one raises no notification
                // itself. The view updates only through _settings_PropertyChanged, if the settings
                // object reports the change.
                _systemProtections.MaxCurrent = value_user;
            }
        }

        public Brush MaxCurrentColor
        {
            get
            {
                // Compares the raw stored doubles for exact equality. Any difference, however
                // small, shows the modified brush.
                if (_systemProtections.MaxCurrent != _systemProtectionsSynch.MaxCurrent)
                {
                    return LayoutValues.ModifiedBrush;
                }
                return LayoutValues.BaseBrush;
            }
        }

        public double MinimumHWVoltage
        {
            get
            {
                // The hardware limits are read-only and are only converted into user units for
                // display.
                return SettingsSystemProtections.GetVoltageUserValue(_systemProtections.MinimumHWVoltage);
            }
        }

        public double MaximumHWVoltage
        {
            get
            {
                return SettingsSystemProtections.GetVoltageUserValue(_systemProtections.MaximumHWVoltage);
            }
        }

        public double MinimumSWVoltage
        {
            get
            {
                return SettingsSystemProtections.GetVoltageUserValue(_systemProtections.MinimumSWVoltage);
            }
            set
            {
                // The user value is converted to drive units before storing, so the getter shows
                // the value after that conversion. The notification below is raised here even if
                // the settings object raises its own.
                _systemProtections.MinimumSWVoltage = SettingsSystemProtections.GetVoltageDriveValue(value);
                OnPropertyChanged("MinimumSWVoltage");
            }
        }

        public double MaximumSWVoltage
        {
            get
            {
                return SettingsSystemProtections.GetVoltageUserValue(_systemProtections.MaximumSWVoltage);
            }
            set
            {
                _systemProtections.MaximumSWVoltage = SettingsSystemProtections.GetVoltageDriveValue(value);
                OnPropertyChanged("MaximumSWVoltage");
            }
        }

        public Brush MinimumSWVoltageColor
        {
            get
            {
                // Compares the stored drive values, so a change of display units does not change
                // the colour.
                if (_systemProtections.MinimumSWVoltage != _systemProtectionsSynch.MinimumSWVoltage)
                {
                    return LayoutValues.ModifiedBrush;
                }
                return LayoutValues.BaseBrush;
            }
        }

        public Brush MaximumSWVoltageColor
        {
            get
            {
                if (_systemProtections.MaximumSWVoltage != _systemProtectionsSynch.MaximumSWVoltage)
                {
                    return LayoutValues.ModifiedBrush;
                }
                return LayoutValues.BaseBrush;
            }
        }

        public string MinVoltageWarningMessage
        {
            get
            {
                string warningMessage = string.Empty;;
                // Empty string unless the controller currently holds the min-above-max voltage
                // warning.
                if (_myMC.ConfigHelper.Warnings.Where(message => message.MessageContent == MessageContent.MIN_VOLTAGE_GREATER_MAX_VOLTAGE).Count() > 0)
                {
                    warningMessage = MessageContent.MIN_VOLTAGE_GREATER_MAX_VOLTAGE.GetLocalizedDescription();
                }
                return warningMessage;
            }
        }

        public string MinVoltageWarningImage
        {
            get
            {
                // Returns the image whether or not the warning exists. MinVoltageWarningVisible
                // controls whether it is shown.
                return DriveConfigurationMessage.GetSeverityImageFromMessageContent(MessageContent.MIN_VOLTAGE_GREATER_MAX_VOLTAGE);
            }
        }

        public Visibility MinVoltageWarningVisible
        {
            get
            {
                Visibility visibility;
                if (_myMC.ConfigHelper.Warnings.Where(message => message.MessageContent == MessageContent.MIN_VOLTAGE_GREATER_MAX_VOLTAGE).Count() > 0)
                {
                    visibility = Visibility.Visible;
                }
                else
                {
                    visibility = Visibility.Collapsed;
                }
                return visibility;
            }
        }

        public string MaxVoltageWarningMessage
        {
            get
            {
                // Always returns the text. Whether it appears is decided only by
                // MaxVoltageWarningVisible.
                return MessageContent.MAX_VOLTAGE_LESS_MIN_VOLTAGE.GetLocalizedDescription();;
            }
        }

        public string MaxVoltageWarningImage
        {
            get
            {
                return DriveConfigurationMessage.GetSeverityImageFromMessageContent(MessageContent.MAX_VOLTAGE_LESS_MIN_VOLTAGE);
            }
        }

        public Visibility MaxVoltageWarningVisible
        {
            get
            {
                Visibility visibility;
                // Visible only while the max-below-min voltage warning is in the controller's
                // Warnings list.
                if (_myMC.ConfigHelper.Warnings.Where(message => message.MessageContent == MessageContent.MAX_VOLTAGE_LESS_MIN_VOLTAGE).Count() > 0)
                {
                    visibility = Visibility.Visible;
                }
                else
                {
                    visibility = Visibility.Collapsed;
                }
                return visibility; ;
            }
        }

        public double MinimumHWTemperature
        {
            get
            {
                // Temperature limits follow the same pattern as the voltage ones: stored in drive
                // units, shown in user units.
                return SettingsSystemProtections.GetTemperatureUserValue(_systemProtections.MinimumHWTemperature);
            }
        }

        public double MaximumHWTemperature
        {
            get
            {
                return SettingsSystemProtections.GetTemperatureUserValue(_systemProtections.MaximumHWTemperature);
            }
        }

        public double MinimumSWTemperature
        {
            get
            {
                return SettingsSystemProtections.GetTemperatureUserValue(_systemProtections.MinimumSWTemperature);
            }
            set
            {
                // Stored in drive units, then this property is notified. The matching colour and
                // warning properties are refreshed only through _settings_PropertyChanged.
                _systemProtections.MinimumSWTemperature = SettingsSystemProtections.GetTemperatureDriveValue(value);
                OnPropertyChanged("MinimumSWTemperature");
            }
        }

        public double MaximumSWTemperature
        {
            get
            {
                return SettingsSystemProtections.GetTemperatureUserValue(_systemProtections.MaximumSWTemperature);
            }
            set
            {
                _systemProtections.MaximumSWTemperature = SettingsSystemProtections.GetTemperatureDriveValue(value);
                OnPropertyChanged("MaximumSWTemperature");
            }
        }

        public Brush MinimumSWTemperatureColor
        {
            get
            {
                // Modified brush when the edited minimum temperature differs from the synchronized
                // one.
                if (_systemProtections.MinimumSWTemperature != _systemProtectionsSynch.MinimumSWTemperature)
                {
                    return LayoutValues.ModifiedBrush;
                }
                return LayoutValues.BaseBrush;
            }
        }

        public Brush MaximumSWTemperatureColor
        {
            get
            {
                if (_systemProtections.MaximumSWTemperature != _systemProtectionsSynch.MaximumSWTemperature)
                {
                    return LayoutValues.ModifiedBrush;
                }
                return LayoutValues.BaseBrush;
            }
        }

        public string MinTemperatureWarningMessage
        {
            get
            {
                // Always returns the text, like the other temperature warning messages.
                // MinTemperatureWarningVisible decides whether it is shown.
                return MessageContent.MIN_TEMPERATURE_GREATER_MAX_TEMPERATURE.GetLocalizedDescription();
            }
        }

        public string MinTemperatureWarningImage
        {
            get
            {
                return DriveConfigurationMessage.GetSeverityImageFromMessageContent(MessageContent.MIN_TEMPERATURE_GREATER_MAX_TEMPERATURE);
            }
        }

        public Visibility MinTemperatureWarningVisible
        {
            get
            {
                Visibility visibility;
                // Tests only for this warning's presence. Its severity only selects the image
                // above.
                if (_myMC.ConfigHelper.Warnings.Where(message => message.MessageContent == MessageContent.MIN_TEMPERATURE_GREATER_MAX_TEMPERATURE).Count() > 0)
                {
                    visibility = Visibility.Visible;
                }
                else
                {
                    visibility = Visibility.Collapsed;
                }
                return visibility;
            }
        }

        public string MaxTemperatureWarningMessage
        {
            get
            {
                return MessageContent.MAX_TEMPERATURE_LESS_MIN_TEMPERATURE.GetLocalizedDescription(); ;
            }
        }

        public string MaxTemperatureWarningImage
        {
            get
            {
                return DriveConfigurationMessage.GetSeverityImageFromMessageContent(MessageContent.MAX_TEMPERATURE_LESS_MIN_TEMPERATURE);
            }
        }

        public Visibility MaxTemperatureWarningVisible
        {
            get
            {
                Visibility visibility;
                // Visible only while the max-below-min temperature warning is listed.
                if (_myMC.ConfigHelper.Warnings.Where(message => message.MessageContent == MessageContent.MAX_TEMPERATURE_LESS_MIN_TEMPERATURE).Count() > 0)
                {
                    visibility = Visibility.Visible;
                }
                else
                {
                    visibility = Visibility.Collapsed;
                }
                return visibility;
            }
        }
        public string MotorResume
        {
            get
            {
                // Summary text of the Motor category for the current controller, shown beside the
                // link to the motor page.
                return CategoryHelper.GetResumeCategoryInfo(Category.Motor, _myMC);
            }
        }
        #endregion   // Properties
        #region Commands

        /// <summary>
        /// Assigned once in the constructor and bound by the view's motor link.
        /// </summary>
        public ICommand MotorNavigationCommand { get; set; }
        #endregion   // Commands
        #region Methods
        #region Commands

        public void OnMotorNavigate(object arg)
        {
            // Keeps the current controller's type and object id and changes only the page, to the
            // Motor category page.
            NavigationInfo navInfo = new NavigationInfo
            {
                type = _myMC.NavInfo.type,
                object_id = _myMC.NavInfo.object_id,
                page_url = CategoryHelper.GetPageURIFromCategory(Category.Motor)
            };

            // Navigation is requested first, then the tree selection is moved to the matching
            // Motor node so the tree agrees with the shown page.
            Tree.Instance.RequestNavigate(navInfo);
            Tree.Instance.SelectNode(CategoryHelper.GetNodeCategoryPath(Category.Motor, _myMC));
        }


        #endregion   // Commands
        #region Navigation aware

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true lets Prism reuse an existing instance of this view for any navigation
            // request to it.
            return true;
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Without an "ID" parameter nothing is loaded, and _myMC and the settings fields keep
            // their previous values.
            if (navigationContext.Parameters["ID"] != null)
            {
                string name = navigationContext.Parameters["ID"];
                MCManagerClass.Instance.CurrentDriveInfo.Name = name;
                // The name is also stored as the current drive name, then the online controller
                // with that name is fetched.
                _myMC = MCManagerClass.Instance.getOnlineMCByName(name);
                // Removing before adding keeps exactly one subscription when the same controller
                // is visited again.
                _myMC.UnitsConverter.PropertyChanged -= UnitsConverter_PropertyChanged;
                _myMC.UnitsConverter.PropertyChanged += UnitsConverter_PropertyChanged;

                #region Methods

                // Takes the two settings objects, subscribes to them and raises the first round of
                // notifications.
                GetParameters();

                #endregion   // Methods

                #region Toolbar delegates

                // The toolbar is a singleton, so its read and write callbacks point at this
                // instance until OnNavigatedFrom clears them.
                Toolbar.Instance.AfterReadParametersDelegate = AfterReadWriteParameters;
                Toolbar.Instance.AfterWriteParametersDelegate = AfterReadWriteParameters;

                #endregion   // Toolbar delegates

                #region Local model settings

                // Loads the SystemProtections category from the controller's dictionary into the
                // models. The notifications are then raised again so the bindings show the loaded
                // values.
                CategoryHelper.UpdateModelsFromDictionaryFromCategory(Category.SystemProtections, _myMC);
                AfterReadWriteParameters();

                #endregion   // Local model settings
            }
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // _myMC is null if this page was never navigated to with an ID, so only the toolbar
            // and field cleanup below runs.
            if (_myMC != null)
                {
                #region Local model settings
                // After a lost connection nothing is written back, and the tree's not-synchronized
                // marker is left as it was.
                if (!_myMC.ConnectionLost)
                {
                    // Copies the edited model back into the dictionary, then updates the node's
                    // not-synchronized image from it.
                    CategoryHelper.UpdateDictionaryFromApplicationModelFromCategory(Category.SystemProtections, _myMC);
                    Tree.Instance.UpdateNodeNotSyncImageVisibility(CategoryHelper.GetNodeCategoryPath(Category.SystemProtections, _myMC), _myMC);
                }
                #endregion    // Local model settings
                // _myMC itself is not cleared. Only the units handler is removed, so later unit
                // changes no longer reach this instance.
                _myMC.UnitsConverter.PropertyChanged -= UnitsConverter_PropertyChanged;
                    
            }

            #region Toolbar delegates

            // Cleared unconditionally so toolbar reads and writes after leaving the page do not
            // refresh this view model.
            Toolbar.Instance.AfterReadParametersDelegate = null;
            Toolbar.Instance.AfterWriteParametersDelegate = null;

            #endregion   // Toolbar delegates

            #region Model variables ref counter

            // Detaches both settings handlers so the shared settings objects stop calling into
            // this view model.
            ResetLocalModelSettingsVariables();

            #endregion   // Model variables ref counter
        }

        public bool KeepAlive
        {
            // False makes Prism remove this view from the region when it is navigated away from.
            get { return false; }
        }

        #endregion   // Navigation aware

        #region Automation

        #region Connecting events

        private void AfterReadWriteParameters()
        {
            // Refreshes values and warning texts first, then the warning visibilities, then the
            // modified colours.
            UpdateParameterValues();
            UpdateVisibilities();
            UpdateParameterColors();
        }

        private void _settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Forwards the settings property name unchanged, so each settings property name must
            // match a property of this view model. The "Color" suffix names its modified-state
            // brush.
            OnPropertyChanged(e.PropertyName);
            OnPropertyChanged(e.PropertyName + "Color");
            // Example: a MaximumSWVoltage change raises MaximumSWVoltage, MaximumSWVoltageColor
            // and the three MaxVoltageWarning properties. Warnings are only re-read from the
            // controller's list, not recomputed here.
            switch (e.PropertyName)
            {
                case "MaxCurrent":
                    OnPropertyChanged("MaxCurrentWarningImage");
                    OnPropertyChanged("MaxCurrentWarningMessage");
                    OnPropertyChanged("MaxCurrentWarningVisible");
                    break;
                case "MaximumSWVoltage":
                    OnPropertyChanged("MaxVoltageWarningImage");
                    OnPropertyChanged("MaxVoltageWarningMessage");
                    OnPropertyChanged("MaxVoltageWarningVisible");
                    break;
                case "MinimumSWVoltage":
                    OnPropertyChanged("MinVoltageWarningImage");
                    OnPropertyChanged("MinVoltageWarningMessage");
                    OnPropertyChanged("MinVoltageWarningVisible");
                    break;
                case "MaximumSWTemperature":
                    OnPropertyChanged("MaxTemperatureWarningImage");
                    OnPropertyChanged("MaxTemperatureWarningMessage");
                    OnPropertyChanged("MaxTemperatureWarningVisible");
                    break;
                case "MinimumSWTemperature":
                    OnPropertyChanged("MinTemperatureWarningImage");
                    OnPropertyChanged("MinTemperatureWarningMessage");
                    OnPropertyChanged("MinTemperatureWarningVisible");
                    break;
                default:
                    break;;
            }

        }

        private void UnitsConverter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only value properties are refreshed, because colours and warnings depend on stored
            // drive values, which a units change leaves untouched. Skipped while the connection is
            // lost.
            if (_myMC != null && !_myMC.ConnectionLost)
            {
                UpdateParameterValues();
            }
        }

        #endregion   // Connecting events
        #region Model variables ref counter

        private void ResetLocalModelSettingsVariables()
        {
            //System protections
            if (_systemProtections != null)
                _systemProtections.PropertyChanged -= _settings_PropertyChanged;
            if (_systemProtectionsSynch != null)
                _systemProtectionsSynch.PropertyChanged -= _settings_PropertyChanged;

            _systemProtections = null;
            _systemProtectionsSynch = null;
        }

        private void UpdateParameterValues()
        {
            // Raises every displayed value together with the warning images and texts.
            // Visibilities and colours have their own methods.
            OnPropertyChanged("MaximumHWPeakCurrent");
            OnPropertyChanged("PeakCurrentText");
            OnPropertyChanged("MotorRatedCurrentText");
            OnPropertyChanged("PeakCurrent");
            OnPropertyChanged("MotorRatedCurrent");
            OnPropertyChanged("MaxCurrent");
            OnPropertyChanged("MinimumHWVoltage");
            OnPropertyChanged("MaximumHWVoltage");
            OnPropertyChanged("MinimumSWVoltage");
            OnPropertyChanged("MaximumSWVoltage");
            OnPropertyChanged("MinimumHWTemperature");
            OnPropertyChanged("MaximumHWTemperature");
            OnPropertyChanged("MinimumSWTemperature");
            OnPropertyChanged("MaximumSWTemperature");
            OnPropertyChanged("MaxCurrentWarningImage");
            OnPropertyChanged("MaxCurrentWarningMessage");
            OnPropertyChanged("MaxVoltageWarningImage");
            OnPropertyChanged("MaxVoltageWarningMessage");
            OnPropertyChanged("MinVoltageWarningImage");
            OnPropertyChanged("MinVoltageWarningMessage");
            OnPropertyChanged("MaxTemperatureWarningImage");
            OnPropertyChanged("MaxTemperatureWarningMessage");
            OnPropertyChanged("MinTemperatureWarningImage");
            OnPropertyChanged("MinTemperatureWarningMessage");
        }

        private void UpdateVisibilities()
        {
            // Each visibility re-reads the controller's Warnings list when the binding queries it
            // again.
            OnPropertyChanged("MaxCurrentWarningVisible");
            OnPropertyChanged("MaxVoltageWarningVisible");
            OnPropertyChanged("MinVoltageWarningVisible");
            OnPropertyChanged("MaxTemperatureWarningVisible");
            OnPropertyChanged("MinTemperatureWarningVisible");
        }
        private void UpdateParameterColors()
        {
            // Raises the five modified-state brushes, one for each editable limit.
            OnPropertyChanged("MaxCurrentColor");
            OnPropertyChanged("MinimumSWVoltageColor");
            OnPropertyChanged("MaximumSWVoltageColor");
            OnPropertyChanged("MinimumSWTemperatureColor");
            OnPropertyChanged("MaximumSWTemperatureColor");
        }
        #endregion   // Model variables ref counter

        #region Functions

        private void GetParameters()
        {
            try
            {
                // Takes the live settings objects rather than copies, so edits here change the
                // controller's ConfigHelper directly.
                _systemProtections = _myMC.ConfigHelper.SystemProtectionSettings;
                _systemProtections.PropertyChanged += _settings_PropertyChanged;

                _systemProtectionsSynch = _myMC.ConfigHelperSync.SystemProtectionSettings;
                _systemProtectionsSynch.PropertyChanged += _settings_PropertyChanged;

                AfterReadWriteParameters();
            }
            catch (Exception ex)
            {
                // Any exception is only shown as a message and not rethrown, so navigation goes on
                // with whatever was assigned before the failure.
                MCManagerClass.ShowError(ex.Message);
            }
        }

        #endregion   // Functions

        #endregion   // Automation

        #endregion   // Methods
    }
}
