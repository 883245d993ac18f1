/*
 * Backs a WPF page where the commutation settings of one online motion controller are viewed and
 * edited. The page binds to two SettingsCommutation models taken from the controller: the editable
 * one from ConfigHelper and the one from ConfigHelperSync. Each Color property compares the two
 * and returns the modified brush where they differ. OnNavigatedTo picks the controller from the
 * "ID" parameter, hooks both models and the units converter, and registers toolbar read and write
 * callbacks. OnNavigatedFrom writes the category back, unhooks everything and drops the models.
 * Between these calls, model and unit changes are relayed to the view as PropertyChanged
 * notifications.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using CommonServiceLocator;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Navigation;
using MCManager;
using MCManager.Models;
using MCManager.Models.Enums;
using NavigationManager;
using MCManager.ViewModels.ViewHelpers;
using MCSettings.Views;
using ResourceNames = MCManager.ResourceNames;


namespace MCSettings.ViewModels
{
    /// <summary>
    /// Because KeepAlive returns false, Prism removes this view from its region after navigating
    /// away, so each visit starts from the state OnNavigatedTo sets up.
    /// </summary>
    public class CommutationSettingsViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        readonly IRegionManager _regionManager;
        /// <summary>
        /// Set only in OnNavigatedTo when an "ID" parameter is present; most getters read it or
        /// _commutation, so they need a completed OnNavigatedTo first.
        /// </summary>
        private MotionController _myMC;
        /// <summary>
        /// Editable model held by the controller's ConfigHelper; setters below write straight into
        /// it rather than into a local copy.
        /// </summary>
        private SettingsCommutation _commutation;
        /// <summary>
        /// Reference copy from ConfigHelperSync that every Color getter compares against.
        /// </summary>
        private SettingsCommutation _commutationSynch;

        public CommutationSettingsViewModel()
        {
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            // On a new instance both model fields are still null, so this only leaves them null;
            // it matters again in OnNavigatedFrom.
            ResetLocalModelSettingsVariables();

            CommutationSensorNavigationCommand = new DelegateCommand<object>(OnCommutationSensorNavigate);
            CalibrateResolverCommand = new DelegateCommand<object>(OnCalibrateResolver);
        }

        public Visibility AreSectionLinksAvailable
        {
            get { return DocumentationLinks.AreSectionLinksAvailable ? Visibility.Visible : Visibility.Collapsed; }
        }

        
        public String HeaderImage
        {
            // The converter is called with only a file name as its parameter, and its result is
            // cast to a path string; the other image getters do the same.
            get { return (String)ResourceNames.ImageConverter.Convert(null, null, "commutation_48.png", null); }
        }

        public String InfoImage
        {
            get { return (String)ResourceNames.ImageConverter.Convert(null, null, "info_32.png", null); }
        }

        public String CommutationSensorImage
        {
            get
            {
                // The digital encoder image is the default, so AbsoluteFeedback, ENDAT, BISS and
                // any value not listed in the switch (RESOLVER, for example) show it.
                String path = (String)ResourceNames.ImageConverter.Convert(null, null, "encoder_digital_24.png", null);
                switch (_commutation.CommutationSensor)
                {
                    case PositionFeedbacks.EXTINCREMENTAL:
                    case PositionFeedbacks.EXTINCREMENTAL_AND_HALL:
                        path = (String)ResourceNames.ImageConverter.Convert(null, null, "encoder_digital_24.png", null);
                        break;
                    case PositionFeedbacks.Incremental:
                        path = (String)ResourceNames.ImageConverter.Convert(null, null, "encoder_digital_24.png", null);
                        break;
                    case PositionFeedbacks.EXTABSOLUTE:
                        path = (String)ResourceNames.ImageConverter.Convert(null, null, "analog_sensor_24.png", null);
                        break;
                    case PositionFeedbacks.INTABSOLUTE:
                        path = (String)ResourceNames.ImageConverter.Convert(null, null, "analog_sensor_24.png", null);
                        break;
                    case PositionFeedbacks.SINCOS:
                        path = (String)ResourceNames.ImageConverter.Convert(null, null, "sincos_24.png", null);
                        break;
                    case PositionFeedbacks.AbsoluteFeedback:
                        break;
                    case PositionFeedbacks.ENDAT:
                        break;
                    case PositionFeedbacks.BISS:
                        break;
                }

                return path;
            }
        }

        public PositionFeedbacks CommutationSensor
        {
            get { return _commutation.CommutationSensor; }
            set { _commutation.CommutationSensor = value; }
        }

        public Visibility CommutationSensorWarningVisible
        {
            get
            {
                Visibility visible;
                // The icon shows when at least one entry in ConfigHelper.Warnings has this
                // MessageContent; the other warning getters follow the same pattern with their own
                // content.
                if (_myMC.ConfigHelper.Warnings.Where(message => message.MessageContent == MessageContent.CommutationSensor).Count() > 0)
                    visible = Visibility.Visible;
                else
                    visible = Visibility.Collapsed;

                return visible;
            }
        }
        public String CommutationSensorWarningImage
        {
            get{ return DriveConfigurationMessage.GetSeverityImageFromMessageContent(MessageContent.CommutationSensor);  }
        }

        /// <summary>
        /// Being an iterator, the null check runs only when the result is enumerated, and a null
        /// value list yields an empty sequence instead of throwing.
        /// </summary>
        public IEnumerable<PositionFeedbacks> SupportedPositionFeedbacksGet()
        {
            
            if (_commutation.CommutationSensorValues != null)
            {
                foreach (PositionFeedbacks value in _commutation.CommutationSensorValues)
                {
                    yield return value;
                }
            }
        }

        public Brush CommutationSensorColor
        {
            get
            {
                // Example: if the sensor picked in the editor differs from the one in the
                // ConfigHelperSync model, the modified brush is returned until the two match
                // again.
                if (_commutation.CommutationSensor != _commutationSynch.CommutationSensor)
                    return LayoutValues.ModifiedBrush;

                return LayoutValues.BaseBrush;
            }
        }

        public String CommutationSensorWarning
        {
            get { return MessageContent.CommutationSensor.GetLocalizedDescription(); }
        }

        public String InitialAngleDetermination
        {
            get { return _commutation.InitialAngleDetermination; }
            set { _commutation.InitialAngleDetermination = value; }
        }

        public Visibility InitialAngleWarningVisible
        {
            get
            {
                Visibility visible;
                if (_myMC.ConfigHelper.Warnings.Where(message => message.MessageContent == MessageContent.InitialAngleDetermination).Count() > 0)
                    visible = Visibility.Visible;
                else
                    visible = Visibility.Collapsed;

                return visible;
            }
        }
        public String InitialAngleWarningImage
        {
            get { return DriveConfigurationMessage.GetSeverityImageFromMessageContent(MessageContent.InitialAngleDetermination); }
        }



        public Visibility ResolverWarningVisible
        {
            get
            {
                Visibility visible;
                if (_myMC.ConfigHelper.Warnings.Where(message => message.MessageContent == MessageContent.MismatchPairPolesResolver).Count() > 0)
                    visible = Visibility.Visible;
                else
                    visible = Visibility.Collapsed;

                return visible;
            }
        }
        public String ResolverWarningImage
        {
            get { return DriveConfigurationMessage.GetSeverityImageFromMessageContent(MessageContent.MismatchPairPolesResolver); }
        }
        public String ResolverWarning
        {
            get { return MessageContent.MismatchPairPolesResolver.GetLocalizedDescription(); }
        }

        public Visibility BLDCWarningVisible
        {
            get
            {
                Visibility visible;
                if (_myMC.ConfigHelper.Warnings.Where(message => message.MessageContent == MessageContent.SignMismatchBLDC).Count() > 0)
                    visible = Visibility.Visible;
                else
                    visible = Visibility.Collapsed;

                return visible;
            }
        }
        public String BLDCWarningImage
        {
            get { return DriveConfigurationMessage.GetSeverityImageFromMessageContent(MessageContent.SignMismatchBLDC); }
        }
        public String BLDCWarning
        {
            get { return MessageContent.SignMismatchBLDC.GetLocalizedDescription(); }
        }



        public ObservableCollection<String> InitialAngleDeterminationValues
        {
            get { return _commutation.InitialAngleDeterminationValues; }
            set { _commutation.InitialAngleDeterminationValues = value; }
        }

        public Brush InitialAngleDeterminationColor
        {
            get
            {
                if (_commutation.InitialAngleDetermination != _commutationSynch.InitialAngleDetermination)
                    return LayoutValues.ModifiedBrush;

                return LayoutValues.BaseBrush;
            }
        }
        public String InitialAngleWarning
        {
            get { return MessageContent.InitialAngleDetermination.GetLocalizedDescription(); }
        }

        public String ProcessTime
        {
            get { return _commutation.ProcessTime; }
            set { _commutation.ProcessTime = value; }
        }

        public Brush ProcessTimeColor
        {
            get
            {
                if (_commutation.ProcessTime != _commutationSynch.ProcessTime)
                    return LayoutValues.ModifiedBrush;

                return LayoutValues.BaseBrush;
            }
        }

        public Double ProcessCurrent
        {
            get { return _commutation.ProcessCurrent; }
            set 
            {
                double driveValue = value;

                // The typed value is converted to drive units using the motor rated current and
                // then back to user units, so the stored value is whatever that round trip yields,
                // not the raw input.
                double currentUserDrive = SettingsSystemProtections.GetCurrentDriveValue(_myMC.ConfigHelper.MotorSettings.MotorRatedCurrent, driveValue);
                double currentUser = SettingsSystemProtections.GetCurrentUserValue(_myMC.ConfigHelper.MotorSettings.MotorRatedCurrent, currentUserDrive);

                _commutation.ProcessCurrent = currentUser; 
            }
        }

        public Brush ProcessCurrentColor
        {
            get
            {
                // Doubles are compared exactly, so any difference the round trip in the setter
                // leaves against the synced value marks the field as modified.
                if (_commutation.ProcessCurrent != _commutationSynch.ProcessCurrent)
                    return LayoutValues.ModifiedBrush;

                return LayoutValues.BaseBrush;
            }
        }

        public String ProcessTolerance
        {
            get { return _commutation.ProcessTolerance; }
            set { _commutation.ProcessTolerance = value; }
        }

        public Brush ProcessToleranceColor
        {
            get
            {
                if (_commutation.ProcessTolerance != _commutationSynch.ProcessTolerance)
                    return LayoutValues.ModifiedBrush;

                return LayoutValues.BaseBrush;
            }
        }

        public double InitialRotorAngle
        {
            get { return _commutation.InitialRotorAngle; }
            set { _commutation.InitialRotorAngle = value; }
        }

        public Brush InitialRotorAngleColor
        {
            get
            {
                if (_commutation.InitialRotorAngle != _commutationSynch.InitialRotorAngle)
                    return LayoutValues.ModifiedBrush;

                return LayoutValues.BaseBrush;
            }
        }

        public Visibility IsForcedAlignment
        {
            // These checks compare against fixed display strings, so they only match if the
            // entries in InitialAngleDeterminationValues use exactly the same text.
            get { return _commutation.InitialAngleDetermination == "Forced alignment method" ? Visibility.Visible : Visibility.Collapsed; }
        }
        public Visibility IsInitialRotorKnown
        {
            get { return _commutation.InitialAngleDetermination == "Initial rotor position known" ? Visibility.Visible : Visibility.Collapsed; }
        }
        public Visibility IsNonIncrementalAlignmentAndResolver
        {
            // Visible only when both hold: the non-incremental method is selected and the sensor
            // is RESOLVER.
            get { return _commutation.InitialAngleDetermination == "Non incremental sensor used" && _commutation.CommutationSensor == PositionFeedbacks.RESOLVER ? Visibility.Visible : Visibility.Collapsed; }
        }

        public Visibility AngleDeterminationVisible
        {
            // Hides the whole angle selection when the model offers no methods.
            get { return InitialAngleDeterminationValues.Count > 0 ? Visibility.Visible : Visibility.Collapsed; }
        }

        public Visibility ProcessTimeVisibility
        {
            get { return _commutation.CanConfigureProcessTime ? Visibility.Visible : Visibility.Collapsed; }
        }

        public Visibility ProcessCurrentVisibility
        {
            get { return _commutation.CanConfigureProcessCurrent ? Visibility.Visible : Visibility.Collapsed; }
        }

        public Visibility ProcessToleranceVisibility
        {
            get { return _commutation.CanConfigureProcessTolerance ? Visibility.Visible : Visibility.Collapsed; }
        }

        public Visibility InitialRotorAngleVisibility
        {
            // Unlike the Is* getters, this checks whether the option is offered at all, not
            // whether it is currently selected.
            get { return _commutation.InitialAngleDeterminationValues.Contains("Non incremental sensor used") ? Visibility.Visible : Visibility.Collapsed; }
        }

        public Visibility ConfigureSensorVisibility
        {
            get
            {
                Visibility visible;
                // The sensors listed here are the ones that CommutationSensorResume and
                // OnCommutationSensorNavigate map to a sensor category; all other sensors hide the
                // configure link.
                switch (_commutation.CommutationSensor)
                {
                    case PositionFeedbacks.EXTINCREMENTAL:
                    case PositionFeedbacks.Incremental:
                    case PositionFeedbacks.EXTABSOLUTE:
                    case PositionFeedbacks.INTABSOLUTE:
                    case PositionFeedbacks.SINCOS:
                    case PositionFeedbacks.EXTINCREMENTAL_AND_HALL:
                        visible = Visibility.Visible;
                        break;
                    default:
                        visible = Visibility.Collapsed;
                        break;
                }
                
                return visible;
            }
        }

        public String CommutationSensorResume
        {
            get
            {
                String resume;
                // Mapping: EXTINCREMENTAL and Incremental use DigitalEncoder,
                // EXTINCREMENTAL_AND_HALL uses DigitalHalls, the two absolute kinds and SINCOS use
                // SinCosEncoder, and any other sensor gives an empty summary.
                switch (_commutation.CommutationSensor)
                {
                    case PositionFeedbacks.EXTINCREMENTAL:
                        resume = CategoryHelper.GetResumeCategoryInfo(Category.DigitalEncoder, _myMC);
                        break;
                    case PositionFeedbacks.EXTINCREMENTAL_AND_HALL:
                        resume = CategoryHelper.GetResumeCategoryInfo(Category.DigitalHalls, _myMC);
                        break;
                    case PositionFeedbacks.Incremental:
                        resume = CategoryHelper.GetResumeCategoryInfo(Category.DigitalEncoder, _myMC);
                        break;
                    case PositionFeedbacks.EXTABSOLUTE:
                        resume = CategoryHelper.GetResumeCategoryInfo(Category.SinCosEncoder, _myMC);
                        break;
                    case PositionFeedbacks.INTABSOLUTE:
                        resume = CategoryHelper.GetResumeCategoryInfo(Category.SinCosEncoder, _myMC);
                        break;
                    case PositionFeedbacks.SINCOS:
                        resume = CategoryHelper.GetResumeCategoryInfo(Category.SinCosEncoder, _myMC);
                        break;
                    default:
                        resume = String.Empty;
                        break;
                }

                return resume;
            }
        }


        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true lets Prism reuse an existing instance for any navigation request to
            // this view.
            return true;
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Without an "ID" parameter nothing is loaded, and the model fields stay null.
            if (navigationContext.Parameters["ID"] != null)
            {
                String selectedItemPath = navigationContext.Parameters["ID"];

                MCManagerClass.Instance.CurrentDriveInfo.Name = selectedItemPath;
                _myMC = MCManagerClass.Instance.getOnlineMCByName(selectedItemPath);
                // Removing the handler before adding it keeps the subscription single if this
                // instance is navigated to again.
                _myMC.UnitsConverter.PropertyChanged -= UnitsConverter_PropertyChanged;
                _myMC.UnitsConverter.PropertyChanged += UnitsConverter_PropertyChanged;

                // Models are hooked first so the toolbar callbacks and the dictionary update below
                // act on them. Any exception inside GetParameters is shown as an error, and the
                // steps below still run.
                GetParameters();
                Toolbar.Instance.AfterReadParametersDelegate = AfterReadWriteParameters;
                Toolbar.Instance.AfterWriteParametersDelegate = AfterReadWriteParameters;

                // After the models are filled from the category dictionary, every binding is
                // raised again so the view shows the new values.
                CategoryHelper.UpdateModelsFromDictionaryFromCategory(Category.Commutation, _myMC);
                AfterReadWriteParameters(); 
            }
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            if (_myMC != null)
            {
                // The edited values are copied back to the dictionary and the tree's not-synced
                // marker is refreshed only while the connection is up.
                if (!_myMC.ConnectionLost)
                {
                    CategoryHelper.UpdateDictionaryFromApplicationModelFromCategory(Category.Commutation, _myMC);
                    Tree.Instance.UpdateNodeNotSyncImageVisibility(CategoryHelper.GetNodeCategoryPath(Category.Commutation, _myMC), _myMC);
                }
                _myMC.UnitsConverter.PropertyChanged -= UnitsConverter_PropertyChanged;               
            }
            // The toolbar callbacks are cleared even without a controller, so a later read or
            // write does not call into this departed view model.
            Toolbar.Instance.AfterReadParametersDelegate = null;
            Toolbar.Instance.AfterWriteParametersDelegate = null;

            // Unhooks and drops both models so they no longer raise notifications on this
            // instance.
            ResetLocalModelSettingsVariables();
        }

        public bool KeepAlive
        {
            get { return false; }
        }

        /// <summary>
        /// Values are raised first, then visibilities, then colors; every getter reads current
        /// model state, so each group reflects the latest read or write.
        /// </summary>
        private void AfterReadWriteParameters()
        {
            UpdateParameterValues();
            UpdateVisibilities();
            UpdateParameterColors();
        }


        /// <summary>
        /// Shared by both models. The raised names rely on each view-model property having the same
        /// name as the model property, plus a "Color" variant. Example: a ProcessTime change in
        /// either model raises ProcessTime and ProcessTimeColor, so a synced-side change also
        /// recolors the field.
        /// </summary>
        void _settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);
            OnPropertyChanged(e.PropertyName + "Color");
            // A sensor change can alter warnings, the method-dependent panels, the image, the
            // configure link and the summary, so each of these is raised as well.
            if (e.PropertyName == "CommutationSensor")
            {
                OnPropertyChanged("CommutationSensorWarningVisible");
                OnPropertyChanged("InitialAngleWarningVisible");
                OnPropertyChanged("ResolverWarningVisible");
                OnPropertyChanged("BLDCWarningVisible");
                OnPropertyChanged("IsForcedAlignment");
                OnPropertyChanged("IsInitialRotorKnown");
                OnPropertyChanged("IsNonIncrementalAlignmentAndResolver");
                OnPropertyChanged("CommutationSensorImage"); 
                OnPropertyChanged("ConfigureSensorVisibility");
                OnPropertyChanged("CommutationSensorResume");
            }
            if (e.PropertyName == "InitialAngleDetermination")
            {
                OnPropertyChanged("InitialAngleWarningVisible");
                OnPropertyChanged("ResolverWarningVisible");
                OnPropertyChanged("BLDCWarningVisible");
                OnPropertyChanged("IsForcedAlignment");
                OnPropertyChanged("IsInitialRotorKnown");
                OnPropertyChanged("IsNonIncrementalAlignmentAndResolver");
            }
        }        

        /// <summary>
        /// A change in units refreshes the displayed values only, and only while a controller is
        /// set and its connection is not lost; colors are not raised here.
        /// </summary>
        void UnitsConverter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            if (_myMC != null)
                if (!_myMC.ConnectionLost)
                {
                    UpdateParameterValues();
                }
        }

        #region Commands
        public ICommand CommutationSensorNavigationCommand { get; set; }
        public void OnCommutationSensorNavigate(object arg)
        {
            // The navigation target keeps the controller's type and object id; only the page URL
            // is chosen below.
            NavigationInfo navInfo = new NavigationInfo()
            {
                type = _myMC.NavInfo.type,
                object_id = _myMC.NavInfo.object_id,
            };

            // Sensors without a setup page keep Category.GenericMCObjects, and the URI and tree node are
            // still requested for that category.
            Category category = Category.GenericMCObjects;
            // Uses the same sensor-to-category mapping as CommutationSensorResume.
            switch (_commutation.CommutationSensor)
            {
                case PositionFeedbacks.EXTINCREMENTAL:
                    category = Category.DigitalEncoder;
                    break;
                case PositionFeedbacks.EXTINCREMENTAL_AND_HALL:
                    category = Category.DigitalHalls;
                    break;
                case PositionFeedbacks.Incremental:
                    category = Category.DigitalEncoder;
                    break;
                case PositionFeedbacks.EXTABSOLUTE:
                    category = Category.SinCosEncoder;
                    break;
                case PositionFeedbacks.INTABSOLUTE:
                    category = Category.SinCosEncoder;
                    break;
                case PositionFeedbacks.SINCOS:
                    category = Category.SinCosEncoder;
                    break;
                case PositionFeedbacks.AbsoluteFeedback:
                    break;
                case PositionFeedbacks.ENDAT:
                    break;
                case PositionFeedbacks.BISS:
                    break;
            }
            
            // The page is navigated to first, and then the matching tree node is selected so the
            // tree follows the page.
            navInfo.page_url = CategoryHelper.GetPageURIFromCategory(category);
            Tree.Instance.RequestNavigate(navInfo);
            Tree.Instance.SelectNode(CategoryHelper.GetNodeCategoryPath(category, _myMC));
        }


        public ICommand CalibrateResolverCommand { get; set; }
        public void OnCalibrateResolver(object arg)
        {
            try
            {
                // Uses the first channel of the online device and the node with the controller's
                // NodeID; any exception along this path, such as a missing channel, is caught
                // below and shown with its message.
                var ch = _myMC.OnlineInfo.Device.Instance.ChannelsGet()[0];
                MCLIB_NET.ResolverCommutationTest test = ch.GetNodeByID(_myMC.OnlineInfo.NodeID).ResolverCommutationTest;
                // A null test object or a test that reports it cannot run both lead to the
                // firmware-support message instead of opening the window.
                if (test != null && test.CanTestRun())
                {
                    CalibrateResolverCommutationWindow window = new CalibrateResolverCommutationWindow();
                    window.Owner = Application.Current.MainWindow;
                    window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    RadWindowInteropHelper.SetShowInTaskbar(window, true);
                    // ShowDialog blocks until the window closes, so BringToFront runs only after
                    // the dialog has been dismissed.
                    window.ShowDialog();
                    window.BringToFront();
                }
                else
                {
                    MCManagerClass.ShowError("Unable to open wizard. The current Drive FW version does not support it."); 
                }
            }
            catch (Exception ex)
            {
                MCManagerClass.ShowError("Unable to open Resolver commutation calibration window: " + ex.Message);
            }
        }
        
        #endregion

        private void ResetLocalModelSettingsVariables()
        {
            // Handlers are removed before the fields are cleared; otherwise the old models would
            // keep raising notifications on this view model.
            if (_commutation != null)
            {
                _commutation.PropertyChanged -= _settings_PropertyChanged;
            }

            if (_commutationSynch != null)
            {
                _commutationSynch.PropertyChanged -= _settings_PropertyChanged;
            }

            _commutation = null;
            _commutationSynch = null;
        }

        /// <summary>
        /// Raises every value, warning, panel, image and summary binding; colors and section
        /// visibilities are raised by the two methods that follow.
        /// </summary>
        private void UpdateParameterValues()
        {
            OnPropertyChanged("CommutationSensor");
            OnPropertyChanged("CommutationSensorWarningVisible");
            OnPropertyChanged("SupportedPositionFeedbacks");
            OnPropertyChanged("InitialAngleDetermination");
            OnPropertyChanged("InitialAngleWarningVisible");
            OnPropertyChanged("ResolverWarningVisible");
            OnPropertyChanged("BLDCWarningVisible");
            OnPropertyChanged("InitialAngleDeterminationValues");
            OnPropertyChanged("ProcessTime");
            OnPropertyChanged("ProcessCurrent");
            OnPropertyChanged("ProcessTolerance");
            OnPropertyChanged("InitialRotorAngle");
            OnPropertyChanged("IsForcedAlignment");
            OnPropertyChanged("IsInitialRotorKnown");
            OnPropertyChanged("IsNonIncrementalAlignmentAndResolver");
            OnPropertyChanged("CommutationSensorImage");
            OnPropertyChanged("InitialAngleWarningImage");
            OnPropertyChanged("CommutationSensorWarningImage");
            OnPropertyChanged("CommutationSensorResume");
        }

        private void UpdateVisibilities()
        {
            OnPropertyChanged("AngleDeterminationVisible");
            OnPropertyChanged("ProcessTimeVisibility");
            OnPropertyChanged("ProcessCurrentVisibility");
            OnPropertyChanged("ProcessToleranceVisibility");
            OnPropertyChanged("InitialRotorAngleVisibility");
            OnPropertyChanged("ConfigureSensorVisibility");
        }

        private void UpdateParameterColors()
        {
            OnPropertyChanged("CommutationSensorColor");
            OnPropertyChanged("InitialAngleDeterminationColor");
            OnPropertyChanged("ProcessTimeColor");
            OnPropertyChanged("ProcessCurrentColor");
            OnPropertyChanged("ProcessToleranceColor");
            OnPropertyChanged("InitialRotorAngleColor");
        }

        /// <summary>
        /// Hooks the controller's own settings objects, so edits through the setters change them
        /// directly. If any step throws, the error message is shown and the remaining subscriptions
        /// and the refresh are skipped.
        /// </summary>
        private void GetParameters()
        {
            try
            {
                _commutation = _myMC.ConfigHelper.CommutationSettings;
                _commutation.PropertyChanged += _settings_PropertyChanged;
                _commutationSynch = _myMC.ConfigHelperSync.CommutationSettings;
                _commutationSynch.PropertyChanged += _settings_PropertyChanged;

                AfterReadWriteParameters();
            }
            catch (Exception ex)
            {
                MCManagerClass.ShowError(ex.Message);
            }
        }
    }
}
