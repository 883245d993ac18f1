/*
 * Presents the position loop settings of one connected motion controller and links to its current
 * loop and position sensor pages. Seven uint gain properties read and write the editable settings
 * object from ConfigHelper. Each gain has a Color property that compares it with the synced copy
 * from ConfigHelperSync. OnNavigatedTo looks up the controller by the "ID" parameter, subscribes
 * to change events, attaches both settings objects and hooks the toolbar's read and write
 * callbacks. OnNavigatedFrom writes the model back to the dictionary unless the connection is
 * lost, then undoes every subscription. Most getters dereference _myMC, so bindings must not be
 * read before OnNavigatedTo has set it.
 */
using System;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using CommonServiceLocator;
using MCManager;
using System.Windows;
using Telerik.Windows.Controls;
using MCManager.ViewModels.ViewHelpers;
using MCManager.Models;
using System.Windows.Media;
using ResourceNames = MCManager.ResourceNames;


namespace MCSettings.ViewModels
{
    public class PositionControlViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        /// <summary>
        /// Only the commands and the region manager are set up here; the settings objects stay null
        /// until OnNavigatedTo runs GetParameters, and the reset call has nothing to detach yet.
        /// </summary>
        public PositionControlViewModel()
            : base()
        {           
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            ResetLocalModelSettingsVariables();
            this.TorqueControlNavigationCommand = new DelegateCommand<object>(this.OnTorqueControlNavigate);
            this.PositionSensorNavigationCommand = new DelegateCommand<object>(this.OnPositionSensorNavigate);
            this.PositionLoopTuningCommand = new DelegateCommand<object>(this.OnPositionLoopTuning);
        }

        #region Control Variables/Properties

        public string HeaderImage
        {
            // The converter receives only the file name, as its parameter argument; value, target
            // type and culture are passed as null, and the result is cast to a path string.
            get { return (string)ResourceNames.ImageConverter.Convert(null, null, "loops_48.png", null); }
        }

        public string InfoImage
        {
            get { return (string)ResourceNames.ImageConverter.Convert(null, null, "info_32.png", null); }
        }

        public bool IsTorqueControlLoopEnabled
        {
            // The comparison is exact and case-sensitive, so any other value, including null,
            // reports the loop as disabled.
            get { return _myMC.ConfigHelper.LoopsConfigSettings.EnableTorqueLoopValue == "Yes"; }
        }

        public string TorqueControlResume
        {
            get 
            {
                // Builds the short summary text for the current loop category of this controller,
                // shown next to the torque control link.
                return CategoryHelper.GetResumeCategoryInfo(Category.CurrentLoop, _myMC);
            }
           
        }

        public string PositionSensorName
        {
            // Shows the sensor's localized description rather than its enum name.
            get { return _myMC.ConfigHelper.FeedbacksSettings.PositionSensor.GetLocalizedDescription(); }
        }

        public string PositionSensorImage
        {
            get
            {
                // Starts empty so that sensor kinds without an icon, whether listed with a bare
                // break or not listed at all (the switch has no default), bind an empty path.
                string image = string.Empty;

                // The three incremental kinds share the digital encoder icon, and LVDT and
                // Analog1Expansion share the analog icon. Add a case here and in
                // PositionSensorResume and OnPositionSensorNavigate when a new sensor gets a page.
                switch (_myMC.ConfigHelper.FeedbacksSettings.PositionSensor)
                {
                    case MCManager.Models.Enums.PositionFeedbacks.Incremental:
                    {
                        image = (string)ResourceNames.ImageConverter.Convert(null, null, "encoder_digital_24.png", null);
                        break;
                    }
                    case MCManager.Models.Enums.PositionFeedbacks.EXTINCREMENTAL:
                    {
                        image = (string)ResourceNames.ImageConverter.Convert(null, null, "encoder_digital_24.png", null);
                        break;
                    }
                    case MCManager.Models.Enums.PositionFeedbacks.IncrementalEncoder2Expansion :
                    {
                        image = (string)ResourceNames.ImageConverter.Convert(null, null, "encoder_digital_24.png", null);
                        break;
                    }
                    case MCManager.Models.Enums.PositionFeedbacks.LVDT:
                    {
                        image = (string)ResourceNames.ImageConverter.Convert(null, null, "analog_sensor_24.png", null);
                        break;
                    }
                    case MCManager.Models.Enums.PositionFeedbacks.Analog1Expansion:
                    {
                        image = (string)ResourceNames.ImageConverter.Convert(null, null, "analog_sensor_24.png", null);
                        break;
                    }
                    case MCManager.Models.Enums.PositionFeedbacks.SINCOS:
                    {
                        image = (string)ResourceNames.ImageConverter.Convert(null, null, "sincos_24.png", null);
                        break;
                    }
                    case MCManager.Models.Enums.PositionFeedbacks.IncrementalEncoder1Expansion:
                    {
                        break;
                    }
                    case MCManager.Models.Enums.PositionFeedbacks.RelativeDigitalHall:
                    {
                        break;
                    }
                    case MCManager.Models.Enums.PositionFeedbacks.EmulatedEncoder:
                    {
                        break;
                    }
                }
                return image;
            }
        }

         public string PositionSensorResume
        {
            get 
            {
                // Same mapping as the image and navigation switches: digital encoder, analog
                // signal or SinCos category; any other sensor kind yields an empty summary.
                string parameterName = string.Empty;
                switch (_myMC.ConfigHelper.FeedbacksSettings.PositionSensor)
                {
                    case MCManager.Models.Enums.PositionFeedbacks.Incremental:
                    {
                        parameterName = CategoryHelper.GetResumeCategoryInfo(Category.DigitalEncoder, _myMC);
                        break;
                    }
                    case MCManager.Models.Enums.PositionFeedbacks.EXTINCREMENTAL:
                    {
                        parameterName = CategoryHelper.GetResumeCategoryInfo(Category.DigitalEncoder, _myMC);
                        break;
                    }
                    case MCManager.Models.Enums.PositionFeedbacks.IncrementalEncoder2Expansion :
                    {
                        parameterName = CategoryHelper.GetResumeCategoryInfo(Category.DigitalEncoder, _myMC);
                        break;
                    }
                    case MCManager.Models.Enums.PositionFeedbacks.LVDT:
                    {
                       parameterName = CategoryHelper.GetResumeCategoryInfo(Category.AnalogSignal, _myMC);
                        break;
                    }
                    case MCManager.Models.Enums.PositionFeedbacks.Analog1Expansion:
                    {
                        parameterName = CategoryHelper.GetResumeCategoryInfo(Category.AnalogSignal, _myMC);
                        break;
                    }
                    case MCManager.Models.Enums.PositionFeedbacks.SINCOS:
                    {
                        parameterName = CategoryHelper.GetResumeCategoryInfo(Category.SinCosEncoder, _myMC);
                        break;
                    }
                    case MCManager.Models.Enums.PositionFeedbacks.IncrementalEncoder1Expansion:
                    {
                        break;
                    }
                    case MCManager.Models.Enums.PositionFeedbacks.RelativeDigitalHall:
                    {
                        break;
                    }
                    case MCManager.Models.Enums.PositionFeedbacks.EmulatedEncoder:
                    {
                        break;
                    }
               }
                return parameterName;                   
            }
           
        }

         /// <summary>
         /// Disables sensor navigation for sensors that have no configuration page here.
         /// IncrementalEncoder1Expansion is not excluded, even though OnPositionSensorNavigate maps
         /// it to Category.GenericMCObjects.
         /// </summary>
         public bool CanConfigurePositionSensor
         {
             get
             {
                 // Evaluated each time it is read, so it follows a sensor change only once
                 // PropertyChanged is raised for this name.
                 return (_myMC.ConfigHelper.FeedbacksSettings.PositionSensor != MCManager.Models.Enums.PositionFeedbacks.EmulatedEncoder) &&
                        (_myMC.ConfigHelper.FeedbacksSettings.PositionSensor != MCManager.Models.Enums.PositionFeedbacks.None) &&
                        (_myMC.ConfigHelper.FeedbacksSettings.PositionSensor != MCManager.Models.Enums.PositionFeedbacks.AccEncoder) &&
                        (_myMC.ConfigHelper.FeedbacksSettings.PositionSensor != MCManager.Models.Enums.PositionFeedbacks.RelativeDigitalHall);
             }
         }

        public uint ProportionalGain
        {
            // Reads and writes the editable settings object directly. The setter raises no
            // notification itself; the settings object's own PropertyChanged event reaches
            // _settings_PropertyChanged, which refreshes both this value and its color.
            get { return _positionLoop.ProportionalGain; }
            set { _positionLoop.ProportionalGain = value; }
        }

        public Brush ProportionalGainColor
        {
            get 
            {
                // Marks a gain that differs from the synced copy: editable 120 against synced 100
                // gives ModifiedBrush, and equal values give BaseBrush. The other six Color
                // properties follow the same rule for their own field.
                if (_positionLoop.ProportionalGain != _positionLoopSynch.ProportionalGain)
                {
                    return LayoutValues.ModifiedBrush;
                }
                return LayoutValues.BaseBrush;
            }
        }

        public uint IntegralGain
        {
            get { return _positionLoop.IntegralGain; }
            set { _positionLoop.IntegralGain = value; }
        }

        public Brush IntegralGainColor
        {
            get
            {
                if (_positionLoop.IntegralGain != _positionLoopSynch.IntegralGain)
                {
                    return LayoutValues.ModifiedBrush;
                }
                return LayoutValues.BaseBrush;
            }
        }

        public uint DerivativeGain
        {
            get { return _positionLoop.DerivativeGain; }
            set { _positionLoop.DerivativeGain = value; }
        }

        public Brush DerivativeGainColor
        {
            get
            {
                if (_positionLoop.DerivativeGain != _positionLoopSynch.DerivativeGain)
                {
                    return LayoutValues.ModifiedBrush;
                }
                return LayoutValues.BaseBrush;
            }
        }

        public uint IntegralAWGain
        {
            get { return _positionLoop.IntegralAWGain; }
            set { _positionLoop.IntegralAWGain = value; }
        }

        public Brush IntegralAWGainColor
        {
            get
            {
                if (_positionLoop.IntegralAWGain != _positionLoopSynch.IntegralAWGain)
                {
                    return LayoutValues.ModifiedBrush;
                }
                return LayoutValues.BaseBrush;
            }
        }

        public uint VelocityFFGain
        {
            get { return _positionLoop.VelocityFFGain; }
            set { _positionLoop.VelocityFFGain = value; }
        }

        public Brush VelocityFFGainColor
        {
            get
            {
                if (_positionLoop.VelocityFFGain != _positionLoopSynch.VelocityFFGain)
                {
                    return LayoutValues.ModifiedBrush;
                }
                return LayoutValues.BaseBrush;
            }
        }

        public uint AccelerationFFGain
        {
            get { return _positionLoop.AccelerationFFGain; }
            set { _positionLoop.AccelerationFFGain = value; }
        }

        public Brush AccelerationFFGainColor
        {
            get
            {
                if (_positionLoop.AccelerationFFGain != _positionLoopSynch.AccelerationFFGain)
                {
                    return LayoutValues.ModifiedBrush;
                }
                return LayoutValues.BaseBrush;
            }
        }

        public uint IntegralLimit
        {
            get { return _positionLoop.IntegralLimit; }
            set { _positionLoop.IntegralLimit = value; }
        }

        public Brush IntegralLimitColor
        {
            get
            {
                if (_positionLoop.IntegralLimit != _positionLoopSynch.IntegralLimit)
                {
                    return LayoutValues.ModifiedBrush;
                }
                return LayoutValues.BaseBrush;
            }
        }
        #endregion

        public bool IsNavigationTarget(Microsoft.Practices.Prism.Regions.NavigationContext navigationContext)
        {
            // Always true, so Prism reuses the existing instance for any navigation request to
            // this view instead of creating another.
            return true;

        }

        public void OnNavigatedTo(Microsoft.Practices.Prism.Regions.NavigationContext navigationContext)
        {
            // Without an "ID" parameter nothing is loaded and _myMC keeps whatever it held before,
            // which is null for a new instance.
            if (navigationContext.Parameters["ID"] != null)
            {
                string ID = navigationContext.Parameters["ID"];

                // Records the selected controller's name in the shared current-drive info before
                // the controller is fetched.
                MCManagerClass.Instance.CurrentDriveInfo.Name = ID;
                _myMC = MCManagerClass.Instance.getOnlineMCByName(ID);

                // Removing before adding keeps exactly one subscription even when the same
                // controller is navigated to repeatedly.
                _myMC.UnitsConverter.PropertyChanged -= UnitsConverter_PropertyChanged;
                _myMC.UnitsConverter.PropertyChanged += UnitsConverter_PropertyChanged;

                _myMC.ConfigHelper.MotionSettings.PropertyChanged -= MotionSettings_PropertyChanged;
                _myMC.ConfigHelper.MotionSettings.PropertyChanged += MotionSettings_PropertyChanged;

                // GetParameters must run before the toolbar callbacks are set, because
                // AfterReadWriteParameters reads both settings objects through the Color getters.
                GetParameters();
                // The toolbar holds a single shared delegate per action, so assigning here
                // replaces whatever callback another page registered.
                Toolbar.Instance.AfterReadParametersDelegate = AfterReadWriteParameters;
                Toolbar.Instance.AfterWriteParametersDelegate = AfterReadWriteParameters;

                // Loads the position loop model from the controller's parameter dictionary. The
                // second refresh afterwards republishes values and colors, since the refresh
                // inside GetParameters ran before this load.
                CategoryHelper.UpdateModelsFromDictionaryFromCategory(Category.PositionLoop, _myMC);
                AfterReadWriteParameters();
            }
        }

        public void OnNavigatedFrom(Microsoft.Practices.Prism.Regions.NavigationContext navigationContext)
        {
            // If the connection is lost, the write-back and tree update are skipped, but the
            // unsubscriptions below still run.
            if (_myMC != null)
            {
                if (!_myMC.ConnectionLost)
                {
                    // Copies the edited model back into the parameter dictionary. The tree node
                    // then updates its not-synced marker from the result.
                    CategoryHelper.UpdateDictionaryFromApplicationModelFromCategory(Category.PositionLoop, _myMC);
                    Tree.Instance.UpdateNodeNotSyncImageVisibility(CategoryHelper.GetNodeCategoryPath(Category.PositionLoop, _myMC), _myMC);
                }

                _myMC.UnitsConverter.PropertyChanged -= UnitsConverter_PropertyChanged;
                _myMC.ConfigHelper.MotionSettings.PropertyChanged -= MotionSettings_PropertyChanged;

            }
            // Cleared so that later toolbar reads and writes do not call into a view model that is
            // no longer displayed.
            Toolbar.Instance.AfterReadParametersDelegate = null;
            Toolbar.Instance.AfterWriteParametersDelegate = null;
            // Detaches from both settings objects and drops them, so the controller's settings no
            // longer forward changes to this instance.
            ResetLocalModelSettingsVariables();
        }

       public bool KeepAlive
        {
            // False lets the region remove the view when it is deactivated, so a fresh view model
            // is built on the next visit.
            get { return false; }
        }

        /// <summary>
        /// Raises change notifications for all gains, the torque loop flag and all seven colors, so
        /// every binding re-reads the model after the toolbar reads or writes parameters.
        /// </summary>
        private void AfterReadWriteParameters()
        {
            UpdateParameterValues();
            UpdateVisibilities();
            UpdateParameterColors();
        }

        /// <summary>
        /// Forwards a settings change under its own name and under that name plus "Color", e.g.
        /// "IntegralGain" also refreshes "IntegralGainColor". This depends on the settings object
        /// raising names that match this class's properties. Both the editable and the synced
        /// objects use this handler, so a change on either side updates the color.
        /// </summary>
        private void _settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.OnPropertyChanged(e.PropertyName);
            this.OnPropertyChanged(e.PropertyName + "Color");

        }

        void UnitsConverter_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only values are refreshed on a unit change, not colors; nothing is raised while
            // _myMC is null or the connection is lost.
            if (_myMC != null && !_myMC.ConnectionLost) 
            {
                UpdateParameterValues();
            }
        }

         void MotionSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Other motion setting changes are ignored; only an operation mode change re-evaluates
            // the torque loop flag.
            if (e.PropertyName == "OperationMode")
            {
                UpdateVisibilities();
            }
        }

        #region Navigation Commands

        public System.Windows.Input.ICommand TorqueControlNavigationCommand { get; set; }

        public void OnTorqueControlNavigate(Object arg)
        {

            // Keeps the controller's navigation type and object id, so only the page changes and
            // the same controller stays selected.
            NavigationInfo navInfo = new NavigationInfo()
            {
                type = _myMC.NavInfo.type,
                object_id = _myMC.NavInfo.object_id,
                page_url = CategoryHelper.GetPageURIFromCategory(Category.CurrentLoop)
            };

            // Navigates first and then selects the matching tree node, so the tree highlight
            // follows the displayed page.
            Tree.Instance.RequestNavigate(navInfo);
            Tree.Instance.SelectNode(CategoryHelper.GetNodeCategoryPath(Category.CurrentLoop, _myMC));
        }

        public System.Windows.Input.ICommand PositionSensorNavigationCommand { get; set; }

         public void OnPositionSensorNavigate(Object arg)
         {

             NavigationInfo navInfo = new NavigationInfo()
             {
                 type = _myMC.NavInfo.type,
                 object_id = _myMC.NavInfo.object_id
             };

             // Sensors without a case, including IncrementalEncoder1Expansion and
             // RelativeDigitalHall, leave the category as GenericMCObjects (no page), and that category is what
             // gets passed to the page and node lookups.
             Category ctgr = Category.GenericMCObjects;

             switch (_myMC.ConfigHelper.FeedbacksSettings.PositionSensor)
                {
                    case MCManager.Models.Enums.PositionFeedbacks.Incremental:
                    {
                        ctgr = Category.DigitalEncoder;
                        break;
                    }
                    case MCManager.Models.Enums.PositionFeedbacks.EXTINCREMENTAL:
                    {
                        ctgr = Category.DigitalEncoder;
                        break;
                    }
                    case MCManager.Models.Enums.PositionFeedbacks.IncrementalEncoder2Expansion:
                    {
                        ctgr = Category.DigitalEncoder;
                        break;
                    }
                    case MCManager.Models.Enums.PositionFeedbacks.LVDT:
                    {
                        ctgr = Category.AnalogSignal;
                        break;
                    }
                    case MCManager.Models.Enums.PositionFeedbacks.Analog1Expansion:
                    {
                        ctgr = Category.AnalogSignal;
                        break;
                    }
                    case MCManager.Models.Enums.PositionFeedbacks.SINCOS:
                    {
                        ctgr = Category.SinCosEncoder;
                        break;
                    }
                    case MCManager.Models.Enums.PositionFeedbacks.IncrementalEncoder1Expansion:
                    {
                        break;
                    }
                    case MCManager.Models.Enums.PositionFeedbacks.RelativeDigitalHall:
                    {
                        break;
                    }
                    case MCManager.Models.Enums.PositionFeedbacks.EmulatedEncoder:
                    {
                        break;
                    }
                }

                // Page lookup and node selection both use the chosen category, so the tree
                // highlight matches the page shown.
                navInfo.page_url = CategoryHelper.GetPageURIFromCategory(ctgr);

                Tree.Instance.RequestNavigate(navInfo);
                Tree.Instance.SelectNode(CategoryHelper.GetNodeCategoryPath(ctgr, _myMC));

         }


        public System.Windows.Input.ICommand PositionLoopTuningCommand { get; set; }

        public void OnPositionLoopTuning(Object arg)
        {
            return;
        }
        

        #endregion

        #region Private


        /// <summary>
        /// Handlers are removed before the references are nulled; nulling alone would leave the
        /// settings objects still calling _settings_PropertyChanged on this instance.
        /// </summary>
        private void ResetLocalModelSettingsVariables()
        {
            if (_positionLoop != null)
            {
                _positionLoop.PropertyChanged -= _settings_PropertyChanged;
            }
            if (_positionLoopSynch != null)
            {
                _positionLoopSynch.PropertyChanged -= _settings_PropertyChanged;
            }
            _positionLoop = null;
            _positionLoopSynch = null;
        }




        private void UpdateParameterValues()
        {

            // Names must match the public gain properties exactly, or bindings silently miss the
            // refresh.
            this.OnPropertyChanged("ProportionalGain");
            this.OnPropertyChanged("IntegralGain");
            this.OnPropertyChanged("DerivativeGain");
            this.OnPropertyChanged("IntegralAWGain");
            this.OnPropertyChanged("VelocityFFGain");
            this.OnPropertyChanged("AccelerationFFGain");
            this.OnPropertyChanged("IntegralLimit");

       }

        private void UpdateVisibilities()
        {
            // Only the torque loop flag depends on mode changes among this class's properties.
            this.OnPropertyChanged("IsTorqueControlLoopEnabled");

        }

        private void UpdateParameterColors()
        {
            // Raised separately from the values, because a color can change when only the synced
            // copy changes, e.g. after a toolbar write.
            this.OnPropertyChanged("ProportionalGainColor");
            this.OnPropertyChanged("IntegralGainColor");
            this.OnPropertyChanged("DerivativeGainColor");
            this.OnPropertyChanged("IntegralAWGainColor");
            this.OnPropertyChanged("VelocityFFGainColor");
            this.OnPropertyChanged("AccelerationFFGainColor");
            this.OnPropertyChanged("IntegralLimitColor");

        }

        private void GetParameters()
        {
            try
            {
                // The editable copy is attached first. If fetching the synced copy then throws,
                // the editable handler stays attached until ResetLocalModelSettingsVariables runs.
                _positionLoop = _myMC.ConfigHelper.PositionLoopSettings;
                _positionLoop.PropertyChanged += _settings_PropertyChanged;

                _positionLoopSynch = _myMC.ConfigHelperSync.PositionLoopSettings;
                _positionLoopSynch.PropertyChanged += _settings_PropertyChanged;

                // Publishes the new objects to the bindings as soon as both are attached.
                AfterReadWriteParameters();
            }
            catch (Exception ex)
            {
                // Any exception, including a null controller, is reported by its message only and
                // leaves the settings fields partly or wholly unset.
                MCManagerClass.ShowError(ex.Message);
            }    
        }

        #endregion       
       
        private readonly Microsoft.Practices.Prism.Regions.IRegionManager _regionManager;

        /// <summary>
        /// Set only in OnNavigatedTo and not cleared on navigation away.
        /// </summary>
        private MotionController _myMC = null;

       
        /// <summary>
        /// Editable settings that the view binds to and writes.
        /// </summary>
        private SettingsPositionLoop _positionLoop = null;
        /// <summary>
        /// Synced settings that the Color getters compare against; this class only reads them.
        /// </summary>
        private SettingsPositionLoop _positionLoopSynch = null;

      
    
        
    }
}
