/*
 * Backs the actuator settings page for one online motion controller. It exposes motor type, brake
 * availability and the position and velocity feedback choices from the controller's editable
 * settings models, and colours each value when it differs from the matching synchronized model.
 * Links and warnings are shown or hidden from the current values. OnNavigatedTo finds the
 * controller by the "ID" parameter, binds both settings copies through GetParameters, hooks the
 * toolbar's after-read and after-write callbacks and the units converter, then raises change
 * notifications. Edits come back through _settings_PropertyChanged, and OnNavigatedFrom writes the
 * category back, unhooks everything and clears the models.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using MCManager;
using MCManager.Models;
using MCManager.Models.Enums;
using MCManager.ResourceNames;
using MCManager.ViewModels.ViewHelpers;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using CommonServiceLocator;
using Telerik.Windows.Controls;

namespace MCSettings.ViewModels
{
    /// <summary>
    /// Implements INavigationAware so Prism calls OnNavigatedTo and OnNavigatedFrom, and
    /// IRegionMemberLifetime so the region drops this view once it is navigated away from.
    /// </summary>
    public class ActuatorSettingsViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        #region Constructors

        public ActuatorSettingsViewModel()
        {
            // Resolved from the global service locator because the constructor takes no
            // parameters.
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            // Only nulls the six settings fields at this point, because nothing is bound yet. The
            // models are attached later by GetParameters during OnNavigatedTo. Until then, any
            // getter that dereferences _motor, _brake, _feedbacks or _myMC throws a
            // NullReferenceException.
            ResetLocalModelSettingsVariables();

            // Each command ignores its argument and builds its request from _myMC.NavInfo. They
            // need OnNavigatedTo to have set the controller before they run.
            this.MotorNavigationCommand = new DelegateCommand<object>(OnMotorNavigate);
            this.CommutationNavigationCommand = new DelegateCommand<object>(OnCommutationNavigate);
            this.BrakeNavigationCommand = new DelegateCommand<object>(OnBrakeNavigate);
            this.PositionSensorNavigationCommand = new DelegateCommand<object>(OnPositionSensorNavigate);
            this.VelocitySensorNavigationCommand = new DelegateCommand<object>(OnVelocitySensorNavigate);
        }
        #endregion //Constructors

        #region Public Properties

        public Visibility AreSectionLinksAvailable
        {
            get
            {
                // Collapses the documentation section links when DocumentationLinks reports that
                // none are available.
                if (!DocumentationLinks.AreSectionLinksAvailable) return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        public string HeaderImage
        {
            get
            {
                // The image file name goes in the third argument of the converter. Value, target
                // type and culture are passed as null, and the result is cast to a path string.
                return (string)ImageConverter.Convert(null, null, "actuator_48.png", null);
            }
        }

        public string InfoImage
        {
            get
            {
                return (string)ImageConverter.Convert(null, null, "info_32.png", null);
            }
        }

        /// <summary>
        /// Reads and writes straight through to the editable motor model. UI refresh comes from the
        /// model's PropertyChanged event via _settings_PropertyChanged, not from this setter.
        /// </summary>
        public MotorTypes MotorType
        {
            get { return _motor.MotorType; }
            set { _motor.MotorType = value; }
        }

        public ObservableCollection<MotorTypes> MotorTypes
        {
            get { return _motor.MotorTypes; }
            set { _motor.MotorTypes = value; }
        }

        public Brush MotorTypeColor
        {
            get
            {
                // Uses ModifiedBrush when the edited motor type differs from the copy held in
                // ConfigHelperSync. For example, choosing a new type turns the field to
                // ModifiedBrush until both models hold the same value again.
                if (_motorSynch.MotorType != _motor.MotorType) return LayoutValues.ModifiedBrush;
                return LayoutValues.BaseBrush;
            }
        }

        /// <summary>
        /// Brake availability is held as a string rather than a bool. ConfigureBrakeVisibility
        /// compares it with the literal "Yes".
        /// </summary>
        public string IsBrakeAvailable
        {
            get { return _brake.IsBrakeAvailable; }
            set { _brake.IsBrakeAvailable = value; }
        }

        public ObservableCollection<string> IsBrakeAvailableAvailableValues
        {
            get { return _brake.AvailableValues; }
        }

        public Brush IsBrakeAvailableColor
        {
            get
            {
                if (_brakeSynch.IsBrakeAvailable != _brake.IsBrakeAvailable) return LayoutValues.ModifiedBrush;
                return LayoutValues.BaseBrush;
            }
        }

        public Visibility IsBrakeAvailableVisibility
        {
            get
            {
                // Hides the brake selector entirely when the brake model reports that no brake
                // module is present.
                if (!_brake.IsBrakeModuleAvailable) return Visibility.Collapsed;
                else return Visibility.Visible;
            }
        }

        /// <summary>
        /// Lazily yields the editable model's allowed motor types. A null list gives an empty
        /// sequence instead of throwing.
        /// </summary>
        public IEnumerable<MotorTypes> SupportedMotorTypesGet()
        {
            if (_motor.MotorTypes != null)
                foreach (MotorTypes mtype in _motor.MotorTypes) yield return mtype;
            yield break;
        }

        public Visibility ConfigureBrakeVisibility
        {
            get
            {
                // Uses an exact, case-sensitive string match, so any other value, including "yes"
                // or null, collapses the brake link.
                if(_brake.IsBrakeAvailable == "Yes")
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        public Visibility ConfigureCommutationVisibility
        {
            get
            {
                // Reads the motor type through _myMC.ConfigHelper.MotorSettings, the same model
                // GetParameters stores in _motor. Commutation settings are offered only when
                // SettingsMotor.IsBrushless accepts that type.
                if (!SettingsMotor.IsBrushless(_myMC.ConfigHelper.MotorSettings.MotorType)) return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        public string MotorResume
        {
            // Summary text for the motor category, built by CategoryHelper from the current
            // controller's values.
            get { return CategoryHelper.GetResumeCategoryInfo(Category.Motor, _myMC); }
        }

        public string CommutationResume
        {
            get { return CategoryHelper.GetResumeCategoryInfo(Category.Commutation, _myMC); }
        }

        public string BrakeResume
        {
            get { return CategoryHelper.GetResumeCategoryInfo(Category.Brake, _myMC); }
        }

        public String PositionSensorImage
        {
            get
            {
                // Starts empty, so LastFeedback, RelativeDigitalHall, AbsoluteFeedback and any
                // unlisted value return an empty string and leave the icon blank.
                String x = String.Empty;
                                // None, Incremental and EmulatedEncoder share the digital encoder
                                // icon, LVDT and AnalogLC share the analog icon, and SINCOS has
                                // its own icon.
                                if (_feedbacks.PositionSensor ==  PositionFeedbacks.None) x = (string)ImageConverter.Convert(null, null, "encoder_digital_24.png", null);
                else if (_feedbacks.PositionSensor ==  PositionFeedbacks.Incremental) x = (string)ImageConverter.Convert(null, null, "encoder_digital_24.png", null);
                else if (_feedbacks.PositionSensor ==  PositionFeedbacks.LVDT) x = (string)ImageConverter.Convert(null, null, "analog_sensor_24.png", null);
                else if (_feedbacks.PositionSensor ==  PositionFeedbacks.AnalogLC) x = (string)ImageConverter.Convert(null, null, "analog_sensor_24.png", null);
                else if (_feedbacks.PositionSensor ==  PositionFeedbacks.SINCOS) x = (string)ImageConverter.Convert(null, null, "sincos_24.png", null);
                else if (_feedbacks.PositionSensor ==  PositionFeedbacks.EmulatedEncoder) x = (string)ImageConverter.Convert(null, null, "encoder_digital_24.png", null);
                else if (_feedbacks.PositionSensor ==  PositionFeedbacks.LastFeedback) {}
                else if (_feedbacks.PositionSensor ==  PositionFeedbacks.RelativeDigitalHall) {}
                else if (_feedbacks.PositionSensor ==  PositionFeedbacks.AbsoluteFeedback) {}

                return x;
            }
        }

        /// <summary>
        /// Uses the same sensor-to-category mapping as OnPositionSensorNavigate. Sensors without
        /// their own category show the summary for Category.GenericMCObjects.
        /// </summary>
        public String PositionSensorResume
        {
            get
            {
                String x = String.Empty;
                                // Only Incremental, LVDT, AnalogLC and SINCOS pick a specific
                                // category. For example, AnalogLC reads the AnalogHalls summary,
                                // while None falls to GenericMCObjects.
                                if (_feedbacks.PositionSensor == PositionFeedbacks.None) x = CategoryHelper.GetResumeCategoryInfo(Category.GenericMCObjects, _myMC);
                else if (_feedbacks.PositionSensor == PositionFeedbacks.Incremental) x = CategoryHelper.GetResumeCategoryInfo(Category.DigitalEncoder, _myMC);
                else if (_feedbacks.PositionSensor == PositionFeedbacks.LVDT) x = CategoryHelper.GetResumeCategoryInfo(Category.AnalogSignal, _myMC);
                else if (_feedbacks.PositionSensor == PositionFeedbacks.AnalogLC) x = CategoryHelper.GetResumeCategoryInfo(Category.AnalogHalls, _myMC);
                else if (_feedbacks.PositionSensor == PositionFeedbacks.SINCOS) x = CategoryHelper.GetResumeCategoryInfo(Category.SinCosEncoder, _myMC);
                else if (_feedbacks.PositionSensor == PositionFeedbacks.EmulatedEncoder) x = CategoryHelper.GetResumeCategoryInfo(Category.GenericMCObjects, _myMC);
                else if (_feedbacks.PositionSensor == PositionFeedbacks.LastFeedback) x = CategoryHelper.GetResumeCategoryInfo(Category.GenericMCObjects, _myMC);
                else if (_feedbacks.PositionSensor == PositionFeedbacks.RelativeDigitalHall) x = CategoryHelper.GetResumeCategoryInfo(Category.GenericMCObjects, _myMC);
                else if (_feedbacks.PositionSensor == PositionFeedbacks.AbsoluteFeedback) x = CategoryHelper.GetResumeCategoryInfo(Category.GenericMCObjects, _myMC);
                else x = CategoryHelper.GetResumeCategoryInfo(Category.GenericMCObjects, _myMC);

                return x;
            }
        }

        public String VelocitySensorImage
        {
            get
            {
                String x = String.Empty;
                // Both branches resolve the same tachometer icon, so every velocity sensor value
                // shows it.
                if (_feedbacks.VelocitySensor == VelocityFeedbacks.DerivativeOfFeedback) x = (string)ImageConverter.Convert(null, null, "tachometer_24.png", null);
                else x = (string)ImageConverter.Convert(null, null, "tachometer_24.png", null);
                return x;
            }
        }

        public String VelocitySensorResume
        {
            get
            {
                String x = String.Empty;
                                // Only DerivativeOfFeedback gets a summary, taken from
                                // Category.GenericMCObjects. Velocity, Tachometer and any other
                                // value return the empty string set above.
                                if (_feedbacks.VelocitySensor == VelocityFeedbacks.DerivativeOfFeedback) x = CategoryHelper.GetResumeCategoryInfo(Category.GenericMCObjects, _myMC);
                else if (_feedbacks.VelocitySensor == VelocityFeedbacks.Velocity) {}
                else if (_feedbacks.VelocitySensor == VelocityFeedbacks.Tachometer) {}
                return x;
            }
        }

        public PositionFeedbacks PositionSensor
        {
            get { return _feedbacks.PositionSensor; }
            // Writes straight into the editable feedback model. That model's change event then
            // refreshes the image, summary, link and warnings that depend on the sensor.
            set { _feedbacks.PositionSensor = value; }
        }

        /// <summary>
        /// Yields the editable model's allowed position sensors, or nothing when the list is null.
        /// </summary>
        public IEnumerable<PositionFeedbacks> SupportedPositionFeedbacksGet()
        {
            if (_feedbacks.PositionSensorValues != null)
                foreach (PositionFeedbacks fback in _feedbacks.PositionSensorValues) yield return fback;
            yield break;
        }

        public Brush PositionSensorColor
        {
            get
            {
                // Compares the edited sensor with the synchronized copy. Both models belong to the
                // same controller, and both are subscribed in GetParameters so that a change on
                // either side recolours the field.
                if (_feedbacks.PositionSensor != _feedbacksSynch.PositionSensor) return LayoutValues.ModifiedBrush;
                return LayoutValues.BaseBrush;
            }
        }

        public VelocityFeedbacks VelocitySensor
        {
            get { return _feedbacks.VelocitySensor; }
            set { _feedbacks.VelocitySensor = value; }
        }

        /// <summary>
        /// Yields the editable model's allowed velocity sensors, or nothing when the list is null.
        /// </summary>
        public IEnumerable<VelocityFeedbacks> SupportedVelocityFeedbacksGet()
        {
            if (_feedbacks.VelocitySensorValues != null)
                foreach (VelocityFeedbacks fback in _feedbacks.VelocitySensorValues) yield return fback;
            yield break;
        }

        public Brush VelocitySensorColor
        {
            get
            {
                // Uses the same edited-against-synchronized rule as PositionSensorColor, applied
                // to the velocity sensor.
                if (_feedbacks.VelocitySensor != _feedbacksSynch.VelocitySensor) return LayoutValues.ModifiedBrush;
                return LayoutValues.BaseBrush;
            }
        }

        public Visibility ConfigurePositionSensorVisibility
        {
            get
            {
                Visibility visible;
                // Shows the configure link for the six sensors that OnPositionSensorNavigate
                // handles, including None and EmulatedEncoder, which both go to GenericMCObjects.
                // LastFeedback, RelativeDigitalHall, AbsoluteFeedback and unknown values collapse
                // the link.
                switch (_feedbacks.PositionSensor)
                {
                    case PositionFeedbacks.None:
                    case PositionFeedbacks.Incremental:
                    case PositionFeedbacks.LVDT:
                    case PositionFeedbacks.AnalogLC:
                    case PositionFeedbacks.SINCOS:
                    case PositionFeedbacks.EmulatedEncoder:
                        visible = Visibility.Visible;
                        break;
                    default:
                        visible = Visibility.Collapsed;
                        break;
                }
                return visible;
            }
        }

        public Visibility ConfigureVelocitySensorVisibility
        {
            get
            {
                Visibility visible;
                // Only DerivativeOfFeedback makes the velocity configure link visible.
                switch (_feedbacks.VelocitySensor)
                {
                    case VelocityFeedbacks.DerivativeOfFeedback:
                        visible = Visibility.Visible;
                        break;
                    default:
                        visible = Visibility.Collapsed;
                        break;
                }
                return visible;
            }
        }
        public Visibility VelocitySensorWarningVisible
        {
            get
            {
                Visibility visible;
                // Visible when the controller's warning list holds at least one
                // MotorUnsupportedByFbk entry, and duplicates make no difference. The list is
                // scanned again on every get, so the view only updates when a notification for
                // this property is raised.
                if (_myMC.ConfigHelper.Warnings.Where(message => message.MessageContent == MessageContent.MotorUnsupportedByFbk).Count() > 0) visible = Visibility.Visible;
                else visible = Visibility.Collapsed;
                return visible;
            }
        }
        public String VelocitySensorWarningMessage
        {
            get
            {
                // The text comes from the enum value's localized description, so it does not
                // depend on how many matching warnings exist.
                return EnumExtender.GetLocalizedDescription(MessageContent.MotorUnsupportedByFbk);
            }
        }

        public String VelocitySensorWarningImage
        {
            get
            {
                // The icon is looked up from the severity tied to this message kind, not from any
                // particular warning instance.
                return MCManager.Models.DriveConfigurationMessage.GetSeverityImageFromMessageContent(MessageContent.MotorUnsupportedByFbk);
            }
        }

        public Visibility PositionSensorWarningVisible
        {
            get
            {
                Visibility visible;
                // Raised again after MotorType or PositionSensor edits, because either change can
                // add or remove this warning.
                if (_myMC.ConfigHelper.Warnings.Where(message => message.MessageContent == MessageContent.FeedbackUnsupportedByMotorType).Count() > 0) visible = Visibility.Visible;
                else visible = Visibility.Collapsed;
                return visible;
            }
        }
        public String PositionSensorWarningMessage
        {
            get
            {
                return EnumExtender.GetLocalizedDescription(MessageContent.FeedbackUnsupportedByMotorType);
            }
        }

        public String PositionSensorWarningImage
        {
            get
            {
                return MCManager.Models.DriveConfigurationMessage.GetSeverityImageFromMessageContent(MessageContent.FeedbackUnsupportedByMotorType);
            }
        }

        public Visibility PositionSensorNoneWarningVisible
        {
            get
            {
                Visibility visible;
                // Covers the case where None is chosen as position feedback. The flag is refreshed
                // on the same motor and sensor changes as the warning above.
                if (_myMC.ConfigHelper.Warnings.Where(message => message.MessageContent == MessageContent.NoneFeedbackNotRecommended).Count() > 0) visible = Visibility.Visible;
                else visible = Visibility.Collapsed;
                return visible;
            }
        }
        public String PositionSensorNoneWarningMessage
        {
            get
            {
                return EnumExtender.GetLocalizedDescription(MessageContent.NoneFeedbackNotRecommended);
            }
        }

        public String PositionSensorNoneWarningImage
        {
            get
            {
                return MCManager.Models.DriveConfigurationMessage.GetSeverityImageFromMessageContent(MessageContent.NoneFeedbackNotRecommended);
            }
        }

        #endregion //Properties

        #region INavigationAware Members

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true lets Prism reuse an existing instance for any request. KeepAlive
            // being false still removes the view once it is navigated away from.
            return true;
        }


        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Without an "ID" parameter nothing is bound, and every settings field stays null.
            if (navigationContext.Parameters["ID"] != null)
            {
                string driveName = (string)navigationContext.Parameters["ID"];
                // Records the selected drive name on the shared CurrentDriveInfo before looking up
                // the controller.
                MCManagerClass.Instance.CurrentDriveInfo.Name = driveName;
                // Expects the name to match an online controller. A null result would throw on the
                // next line.
                _myMC = MCManagerClass.Instance.getOnlineMCByName(driveName);
                // Removing the handler before adding it keeps exactly one subscription, even if
                // the same controller is entered again without OnNavigatedFrom.
                _myMC.UnitsConverter.PropertyChanged -= UnitsConverter_PropertyChanged;
                _myMC.UnitsConverter.PropertyChanged += UnitsConverter_PropertyChanged;
                // Must run before the toolbar hooks and the final refresh, because both read
                // through the fields that GetParameters assigns.
                GetParameters();
                // Assigning replaces any callback another page set. After a toolbar read or write,
                // every property is re-raised through AfterReadWriteParameters.
                Toolbar.Instance.AfterReadParametersDelegate = new AfterReadParametersDelegate(AfterReadWriteParameters);
                Toolbar.Instance.AfterWriteParametersDelegate = new AfterWriteParametersDelegate(AfterReadWriteParameters);
                // Loads the actuator category from the controller's dictionary into the models.
                // The call that follows then pushes these values to the view, even though
                // GetParameters already refreshed once.
                CategoryHelper.UpdateModelsFromDictionaryFromCategory(Category.Actuator, _myMC);
                AfterReadWriteParameters();
            }
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {

            // Guards against leaving a page that was entered without an "ID", where no controller
            // was ever bound.
            if (_myMC != null)
            {
                // Writes edits back to the dictionary and updates the tree's not-synchronized
                // marker only while the connection is alive.
                if (!_myMC.ConnectionLost)
                {
                    CategoryHelper.UpdateDictionaryFromApplicationModelFromCategory(Category.Actuator, _myMC);
                    Tree.Instance.UpdateNodeNotSyncImageVisibility(CategoryHelper.GetNodeCategoryPath(Category.Actuator, _myMC), _myMC);
                }
                _myMC.UnitsConverter.PropertyChanged -= UnitsConverter_PropertyChanged;
            }
            // Cleared even when _myMC is null, so the toolbar no longer calls back into this
            // instance.
            Toolbar.Instance.AfterReadParametersDelegate = null;
            Toolbar.Instance.AfterWriteParametersDelegate = null;
            // Detaches from all six models so they stop raising events into this view model.
            ResetLocalModelSettingsVariables();
        }

        public bool KeepAlive
        {
            get { return false; }
        }

        #endregion //INavigationAware Members

        #region Functions

        /// <summary>
        /// Raises notifications for values, then visibilities, then colours. It reads no data
        /// itself, so it can be called whenever the models may have changed from outside this view.
        /// </summary>
        void AfterReadWriteParameters()
        {
            UpdateParameterValues();
            UpdateVisibilities();
            UpdateParameterColors();
        }

        /// <summary>
        /// One handler serves all six models, edited and synchronized. It re-raises the property
        /// name and its "Color" companion, which relies on the view-model properties sharing the
        /// model's names. For example, a MotorType change raises MotorType and MotorTypeColor.
        /// Raising a name that no binding uses has no effect.
        /// </summary>
        void _settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);
            OnPropertyChanged(e.PropertyName + "Color");
            // A motor change alters whether commutation applies and which feedback warnings hold.
            if (e.PropertyName == "MotorType")
            {
                OnPropertyChanged("ConfigureCommutationVisibility");
                OnPropertyChanged("PositionSensorWarningVisible");
                OnPropertyChanged("PositionSensorNoneWarningVisible");
            }

            // Brake module presence only affects whether the selector is shown.
            if (e.PropertyName == "IsBrakeModuleAvailable")
            {
                OnPropertyChanged("IsBrakeAvailableVisibility");
            }
            if (e.PropertyName == "IsBrakeAvailable")
            {
                OnPropertyChanged("ConfigureBrakeVisibility");
            }
            // A position sensor change touches the icon, the summary, the link and all three
            // warning flags.
            if (e.PropertyName == "PositionSensor")
            {
                OnPropertyChanged("PositionSensorImage");
                OnPropertyChanged("PositionSensorResume");
                OnPropertyChanged("ConfigurePositionSensorVisibility");
                OnPropertyChanged("VelocitySensorWarningVisible");
                OnPropertyChanged("PositionSensorWarningVisible");
                OnPropertyChanged("PositionSensorNoneWarningVisible");
            }
            // A velocity sensor change touches the velocity icon, summary, link and the
            // unsupported-motor warning.
            if (e.PropertyName == "VelocitySensor")
            {
                OnPropertyChanged("VelocitySensorImage");
                OnPropertyChanged("VelocitySensorResume");
                OnPropertyChanged("ConfigureVelocitySensorVisibility");
                OnPropertyChanged("VelocitySensorWarningVisible");
            }
        }

        void UnitsConverter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A units change only affects displayed values, so visibilities and colours are not
            // refreshed. The refresh is skipped entirely after the connection is lost.
            if (_myMC != null)
            {
                if (!_myMC.ConnectionLost)
                {
                    UpdateParameterValues();
                }
            }
        }

        public ICommand MotorNavigationCommand { get; set; }
        public void OnMotorNavigate(object arg)
        {
            // Targets the motor page of the same controller by copying its NavInfo type and object
            // id.
            NavigationInfo motorNavInfo = new NavigationInfo() 
            { 
                type = _myMC.NavInfo.type, 
                object_id = _myMC.NavInfo.object_id, 
                page_url = CategoryHelper.GetPageURIFromCategory(Category.Motor)
            };
            Tree.Instance.RequestNavigate(motorNavInfo);
            // Also selects the matching tree node so the tree and the content region show the same
            // category.
            Tree.Instance.SelectNode(CategoryHelper.GetNodeCategoryPath(Category.Motor, _myMC));
        }

        public ICommand CommutationNavigationCommand { get; set; }
        public void OnCommutationNavigate(object arg)
        {
            // Same pattern as OnMotorNavigate, aimed at the commutation page.
            NavigationInfo commNavInfo = new NavigationInfo()
            {
                type = _myMC.NavInfo.type,
                object_id = _myMC.NavInfo.object_id,
                page_url = CategoryHelper.GetPageURIFromCategory(Category.Commutation)
            };
            Tree.Instance.RequestNavigate(commNavInfo);
            Tree.Instance.SelectNode(CategoryHelper.GetNodeCategoryPath(Category.Commutation, _myMC));
        }

        public ICommand BrakeNavigationCommand { get; set; }
        public void OnBrakeNavigate(object arg)
        {
            // Same pattern as OnMotorNavigate, aimed at the brake page.
            NavigationInfo brakeNav = new NavigationInfo()
            {
                type = _myMC.NavInfo.type,
                object_id = _myMC.NavInfo.object_id,
                page_url = CategoryHelper.GetPageURIFromCategory(Category.Brake)
            };
            Tree.Instance.RequestNavigate(brakeNav);
            Tree.Instance.SelectNode(CategoryHelper.GetNodeCategoryPath(Category.Brake, _myMC));
        }

        public ICommand PositionSensorNavigationCommand { get; set; }
        /// <summary>
        /// Maps the selected position sensor to its detail page. Sensors without a page
        /// (LastFeedback, PositionFromHall, AbsoluteFeedback, unknown) fall through with
        /// Category.GenericMCObjects. ConfigurePositionSensorVisibility hides the link for exactly those, so
        /// this should only be reached for mapped sensors.
        /// </summary>
        public void OnPositionSensorNavigate(object arg)
        {
            NavigationInfo feedbackNav = new NavigationInfo()
            {
                type = _myMC.NavInfo.type,
                object_id = _myMC.NavInfo.object_id,
            };
            // Defaults to GenericMCObjects, so the cases below that only break still resolve a
            // page.
            Category category = Category.GenericMCObjects;
            switch (_feedbacks.PositionSensor)
            {
                case PositionFeedbacks.None:
                    category = Category.GenericMCObjects;
                    break;
                case PositionFeedbacks.Incremental:
                    category = Category.DigitalEncoder;
                    break;
                case PositionFeedbacks.LVDT:
                    category = Category.AnalogSignal;
                    break;
                case PositionFeedbacks.AnalogLC:
                    category = Category.AnalogHalls;
                    break;
                case PositionFeedbacks.SINCOS:
                    category = Category.SinCosEncoder;
                    break;
                case PositionFeedbacks.EmulatedEncoder:
                    category = Category.GenericMCObjects;
                    break;
                case PositionFeedbacks.LastFeedback:
                    break;
                case PositionFeedbacks.RelativeDigitalHall:
                    break;
                case PositionFeedbacks.AbsoluteFeedback:
                    break;
                default:
                    break;
            }
            // For example, SINCOS resolves the SinCosEncoder page here and the same category's
            // tree node below.
            feedbackNav.page_url = CategoryHelper.GetPageURIFromCategory(category);
            Tree.Instance.RequestNavigate(feedbackNav);
            Tree.Instance.SelectNode(CategoryHelper.GetNodeCategoryPath(category, _myMC));
        }

        public ICommand VelocitySensorNavigationCommand { get; set; }
        /// <summary>
        /// Only DerivativeOfFeedback has a detail page, which matches
        /// ConfigureVelocitySensorVisibility. Every other value leaves Category.GenericMCObjects.
        /// </summary>
        public void OnVelocitySensorNavigate(object arg)
        {
            NavigationInfo feedbackNav = new NavigationInfo()
            {
                type = _myMC.NavInfo.type,
                object_id = _myMC.NavInfo.object_id,
            };
            // Starts at GenericMCObjects, and the switch below leaves that value for every
            // velocity sensor.
            Category category = Category.GenericMCObjects;
            switch (_feedbacks.VelocitySensor)
            {
                case VelocityFeedbacks.DerivativeOfFeedback:
                    category = Category.GenericMCObjects;
                    break;
                case VelocityFeedbacks.Velocity:
                    break;
                case VelocityFeedbacks.Tachometer:
                    break;
                default:
                    break;
            }
            // Page and tree node are taken from one category value, so they always agree.
            feedbackNav.page_url = CategoryHelper.GetPageURIFromCategory(category);
            Tree.Instance.RequestNavigate(feedbackNav);
            Tree.Instance.SelectNode(CategoryHelper.GetNodeCategoryPath(category, _myMC));
        }

        /// <summary>
        /// Unsubscribes before nulling, so old models cannot keep calling _settings_PropertyChanged
        /// on this instance. The null checks make the constructor's first call and any repeated
        /// call harmless.
        /// </summary>
        private void ResetLocalModelSettingsVariables()
        {
            if (_motor != null) _motor.PropertyChanged -= _settings_PropertyChanged;
            if (_motorSynch != null) _motorSynch.PropertyChanged -= _settings_PropertyChanged;
            _motor = null;
            _motorSynch = null;

            if (_brake != null) _brake.PropertyChanged -= _settings_PropertyChanged;
            if (_brakeSynch != null) _brakeSynch.PropertyChanged -= _settings_PropertyChanged;
            _brake = null;
            _brakeSynch = null;

            if (_feedbacks != null) _feedbacks.PropertyChanged -= _settings_PropertyChanged;
            if (_feedbacksSynch != null) _feedbacksSynch.PropertyChanged -= _settings_PropertyChanged;
            _feedbacks = null;
            _feedbacksSynch = null;
        }
        /// <summary>
        /// Notifies every value-bearing property so the bindings read the current model state
        /// again.
        /// </summary>
        private void UpdateParameterValues()
        {
            OnPropertyChanged("SupportedMotorTypes");
            OnPropertyChanged("MotorType");
            OnPropertyChanged("MotorTypes");

            OnPropertyChanged("IsBrakeAvailable");
            OnPropertyChanged("IsBrakeAvailableAvailableValues");

            OnPropertyChanged("MotorType");
            OnPropertyChanged("IsBrakeAvailable");

            OnPropertyChanged("PositionSensor");
            OnPropertyChanged("SupportedPositionFeedbacks");
            OnPropertyChanged("VelocitySensor");
            OnPropertyChanged("SupportedVelocityFeedbacks");

            OnPropertyChanged("PositionSensorImage");
            OnPropertyChanged("PositionSensorResume");
            OnPropertyChanged("VelocitySensorImage");
            OnPropertyChanged("VelocitySensorResume");

            OnPropertyChanged("VelocitySensorWarningMessage");
            OnPropertyChanged("VelocitySensorWarningImage");
        }

        /// <summary>
        /// Notifies every visibility and warning flag. These are computed from the models and the
        /// warning list, so they must be re-raised after reads and writes.
        /// </summary>
        private void UpdateVisibilities()
        {
            OnPropertyChanged("ConfigureCommutationVisibility");
            OnPropertyChanged("IsBrakeAvailableVisibility");
            OnPropertyChanged("ConfigureBrakeVisibility");
            OnPropertyChanged("ConfigurePositionSensorVisibility");
            OnPropertyChanged("ConfigureVelocitySensorVisibility");
            OnPropertyChanged("VelocitySensorWarningVisible");
            OnPropertyChanged("PositionSensorWarningVisible");
            OnPropertyChanged("PositionSensorNoneWarningVisible");
        }

        /// <summary>
        /// Notifies the four highlight brushes, so edited-against-synchronized differences are
        /// recomputed after a read or write.
        /// </summary>
        private void UpdateParameterColors()
        {
            OnPropertyChanged("MotorTypeColor");
            OnPropertyChanged("IsBrakeAvailableColor");
            OnPropertyChanged("PositionSensorColor");
            OnPropertyChanged("VelocitySensorColor");
        }

        /// <summary>
        /// Points each field pair at the controller's editable ConfigHelper model and its
        /// ConfigHelperSync counterpart, and subscribes one handler to all six. An exception is
        /// shown to the user and swallowed, which can leave only some fields set, and OnNavigatedTo
        /// carries on after it.
        /// </summary>
        private void GetParameters()
        {
            try
            {
                _motor = _myMC.ConfigHelper.MotorSettings;           _motor.PropertyChanged += _settings_PropertyChanged;
                _motorSynch = _myMC.ConfigHelperSync.MotorSettings;  _motorSynch.PropertyChanged += _settings_PropertyChanged;

                _brake = _myMC.ConfigHelper.BrakeSettings;           _brake.PropertyChanged += _settings_PropertyChanged;
                _brakeSynch = _myMC.ConfigHelperSync.BrakeSettings;  _brakeSynch.PropertyChanged += _settings_PropertyChanged;

                _feedbacks = _myMC.ConfigHelper.FeedbacksSettings;           _feedbacks.PropertyChanged += _settings_PropertyChanged;
                _feedbacksSynch = _myMC.ConfigHelperSync.FeedbacksSettings;  _feedbacksSynch.PropertyChanged += _settings_PropertyChanged;

                AfterReadWriteParameters();
            }
            catch (Exception e)
            {
                MCManagerClass.ShowError(e.Message);
            }
        }
        #endregion //Functions

        #region Variables

        private readonly IRegionManager _regionManager;
        /// <summary>
        /// Controller chosen by the navigation "ID". It is null until OnNavigatedTo runs and is not
        /// cleared by OnNavigatedFrom.
        /// </summary>
        private MotionController _myMC;
        /// <summary>
        /// Each pair holds the editable model and its synchronized copy. The Color getters compare
        /// the two.
        /// </summary>
        private SettingsMotor _motor, _motorSynch;
        private SettingsBrake _brake, _brakeSynch;
        private SettingsFeedbacks _feedbacks, _feedbacksSynch;
        
        #endregion //Variables
    }
}
