/*
 * Drives a settings page that shows and edits the velocity loop gains of one online motion
 * controller, next to summaries of the torque loop and of the chosen position and velocity
 * sensors. When the page is navigated to, it finds the controller from the "ID" parameter. It then
 * hooks the controller's two velocity loop settings objects and its change events, and registers
 * refresh callbacks on the toolbar. When the page is left, it copies the edits back into the
 * category dictionary and undoes every hook. Each gain property reads and writes the settings from
 * ConfigHelper, while its Color twin compares that value with the one from ConfigHelperSync. The
 * sensor summaries and the navigation commands pick a category from the sensor type, and a
 * separate command opens a modal tuning window.
 */
using MCLIB_NET;
using MCManager;
using MCManager.Models;
using MCManager.Models.Enums;
using MCManager.ResourceNames;
using MCManager.ViewModels.ViewHelpers;
using MCSettings.Views;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using CommonServiceLocator;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Navigation;

namespace MCSettings.ViewModels
{
    public class VelocityControlViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        /// <summary>
        /// Set only by OnNavigatedTo when an "ID" parameter is present. The sensor, summary and
        /// command members dereference it without a check, so they assume navigation has already
        /// happened.
        /// </summary>
        MotionController _myMC;

        private readonly IRegionManager _regionManager;

        /// <summary>
        /// Editable velocity loop settings taken from ConfigHelper. The gain properties read and
        /// write this object, and it is null after ResetLocalModelSettingsVariables.
        /// </summary>
        private SettingsVelocityLoop _velocityLoop;

        /// <summary>
        /// Settings taken from ConfigHelperSync. The Color getters use them only as the reference
        /// that the editable values are compared against.
        /// </summary>
        private SettingsVelocityLoop _velocityLoopSynch;

        public string HeaderImage
        {
            // ImageConverter turns the file name into a string for binding; the "as" cast yields
            // null if the converter returns anything else.
            get { return ImageConverter.Convert(null, null, "loops_48.png", null) as string; }
        }

        public string InfoImage
        {
            get { return ImageConverter.Convert(null, null, "info_32.png", null) as string; }
        }

        public VelocityControlViewModel()
        {
            // The region manager comes from the service locator, so one must be registered before
            // this view model is built.
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();

            // Both settings fields are still null here, so this only makes the empty starting
            // state explicit; no handlers are detached yet.
            ResetLocalModelSettingsVariables();

            VelocitySensorNavigationCommand = new DelegateCommand<object>(OnVelocitySensorNavigate);
            TorqueControlNavigationCommand = new DelegateCommand<object>(OnTorqueControlNavigate);
            PositionSensorNavigationCommand = new DelegateCommand<object>(OnPositionSensorNavigate);
            VelocityLoopTuningCommand = new DelegateCommand<object>(OnVelocityLoopTuning);
        }

        /// <summary>
        /// Exact string comparison: any value other than "Yes", including null or a different
        /// casing, reads as disabled.
        /// </summary>
        public bool IsTorqueControlLoopEnabled { get { return _myMC.ConfigHelper.LoopsConfigSettings.EnableTorqueLoopValue == "Yes"; } }

        /// <summary>
        /// True only when the velocity sensor setting is DerivativeOfFeedback. Every other velocity
        /// sensor value gives false.
        /// </summary>
        public bool IsPositionSensorUsed { get { return _myMC.ConfigHelper.FeedbacksSettings.VelocitySensor == VelocityFeedbacks.DerivativeOfFeedback; } }

        public string TorqueControlResume
        {
            get
            {
                // The summary text for the torque side comes from the CurrentLoop category of the
                // same controller.
                return CategoryHelper.GetResumeCategoryInfo(Category.CurrentLoop, _myMC);
            }
        }

        public string PositionSensorName
        {
            get { return _myMC.ConfigHelper.FeedbacksSettings.PositionSensor.GetLocalizedDescription(); }
        }

        public string PositionSensorImage
        {
            get
            {
                var image = string.Empty;
                // Groups sensor types by picture: the three digital encoder types share one image,
                // the two analog types share another, and SINCOS has its own. Any other value,
                // such as None or a Remote type, returns an empty string.
                switch (_myMC.ConfigHelper.FeedbacksSettings.PositionSensor)
                {
                    case PositionFeedbacks.EXTINCREMENTAL:
                        image = ImageConverter.Convert(null, null, "encoder_digital_24.png", null) as string;
                        break;
                    case PositionFeedbacks.EncoderDigitalFeedback2:
                        image = ImageConverter.Convert(null, null, "encoder_digital_24.png", null) as string;
                        break;
                    case PositionFeedbacks.Incremental:
                        image = ImageConverter.Convert(null, null, "encoder_digital_24.png", null) as string;
                        break;
                    case PositionFeedbacks.LVDT:
                        image = ImageConverter.Convert(null, null, "analog_sensor_24.png", null) as string;
                        break;
                    case PositionFeedbacks.AnalogSensor2:
                        image = ImageConverter.Convert(null, null, "analog_sensor_24.png", null) as string;
                        break;
                    case PositionFeedbacks.SINCOS:
                        image = ImageConverter.Convert(null, null, "sincos_24.png", null) as string;
                        break;

                }

                return image;
            }
        }

        public string PositionSensorResume
        {
            get
            {
                var resume = string.Empty;
                // Uses the same grouping as PositionSensorImage and OnPositionSensorNavigate, so
                // the picture, the summary and the page opened by the command stay consistent.
                // Types outside the switch give an empty summary.
                switch (_myMC.ConfigHelper.FeedbacksSettings.PositionSensor)
                {
                    case PositionFeedbacks.EXTINCREMENTAL:
                        resume = CategoryHelper.GetResumeCategoryInfo(Category.DigitalEncoder, _myMC);
                        break;
                    case PositionFeedbacks.EncoderDigitalFeedback2:
                        resume = CategoryHelper.GetResumeCategoryInfo(Category.DigitalEncoder, _myMC);
                        break;
                    case PositionFeedbacks.Incremental:
                        resume = CategoryHelper.GetResumeCategoryInfo(Category.DigitalEncoder, _myMC);
                        break;
                    case PositionFeedbacks.LVDT:
                        resume = CategoryHelper.GetResumeCategoryInfo(Category.AnalogSignal, _myMC);
                        break;
                    case PositionFeedbacks.AnalogSensor2:
                        resume = CategoryHelper.GetResumeCategoryInfo(Category.AnalogSignal, _myMC);
                        break;
                    case PositionFeedbacks.SINCOS:
                        resume = CategoryHelper.GetResumeCategoryInfo(Category.SinCosEncoder, _myMC);
                        break;

                }

                return resume;
            }
        }

        public string VelocitySensorName
        {
            get { return _myMC.ConfigHelper.FeedbacksSettings.VelocitySensor.GetLocalizedDescription(); }
        }

        public string VelocitySensorImage
        {
            get {
                var image = string.Empty;
                // Only EncoderAnalogMotorPlus has an image; every other velocity sensor yields an
                // empty string.
                switch (_myMC.ConfigHelper.FeedbacksSettings.VelocitySensor)
                {
                    case VelocityFeedbacks.EncoderAnalogMotorPlus:
                        image = ImageConverter.Convert(null, null, "tachometer_24.png", null) as string;
                        break;
                }

                return image;

            }
        }

        public string VelocitySensorResume
        {
            get
            {
                var resume = string.Empty;
                // Only EncoderAnalogMotorPlus maps to a summary, taken from the AnalogSignal
                // category; others yield an empty string.
                switch (_myMC.ConfigHelper.FeedbacksSettings.VelocitySensor)
                {
                    case VelocityFeedbacks.EncoderAnalogMotorPlus:
                        resume = CategoryHelper.GetResumeCategoryInfo(Category.AnalogSignal, _myMC);
                        break;
                }

                return resume;
            }
        }

        public bool CanConfigureVelocitySensor
        {
            // False for a deactivated velocity feedback and for DerivativeOfFeedback, the two
            // cases with no separate sensor page.
            get { return _myMC.ConfigHelper.FeedbacksSettings.VelocitySensor != VelocityFeedbacks.DeactivatedFeedback &&
                            _myMC.ConfigHelper.FeedbacksSettings.VelocitySensor != VelocityFeedbacks.DerivativeOfFeedback; }
        }

        public bool CanConfigurePositionSensor
        {
            // False for None and for the three Remote types; each of these also falls outside the
            // switches that pick an image, a summary and a page.
            get { return _myMC.ConfigHelper.FeedbacksSettings.PositionSensor != PositionFeedbacks.None &&
                            _myMC.ConfigHelper.FeedbacksSettings.PositionSensor != PositionFeedbacks.Remote1 &&
                            _myMC.ConfigHelper.FeedbacksSettings.PositionSensor != PositionFeedbacks.Remote2 &&
                            _myMC.ConfigHelper.FeedbacksSettings.PositionSensor != PositionFeedbacks.RemotePlus; }
        }

        public uint ProportionalGain
        {
            get { return _velocityLoop.ProportionalGain; }
            // The view model raises no notification here. The settings object's own
            // PropertyChanged reaches _settings_PropertyChanged, which raises both
            // "ProportionalGain" and "ProportionalGainColor". That relay depends on the settings
            // property names matching these view model names.
            set { _velocityLoop.ProportionalGain = value; }
        }

        public Brush ProportionalGainColor
        {
            get
            {
                // Example: an edited value of 120 against a ConfigHelperSync value of 100 gives
                // ModifiedBrush; once both hold 120 it returns BaseBrush again.
                if (_velocityLoop.ProportionalGain != _velocityLoopSynch.ProportionalGain)
                {
                    return LayoutValues.ModifiedBrush;
                }
                return LayoutValues.BaseBrush;
            }
        }

        public uint IntegralGain
        {
            get { return _velocityLoop.IntegralGain; }
            set { _velocityLoop.IntegralGain = value; }
        }

        public Brush IntegralGainColor
        {
            get
            {
                // Same comparison as ProportionalGainColor, applied to IntegralGain.
                if (_velocityLoop.IntegralGain != _velocityLoopSynch.IntegralGain)
                {
                    return LayoutValues.ModifiedBrush;
                }
                return LayoutValues.BaseBrush;
            }
        }

        public uint DerivativeGain
        {
            get { return _velocityLoop.DerivativeGain; }
            set { _velocityLoop.DerivativeGain = value; }
        }

        public Brush DerivativeGainColor
        {
            get
            {
                // Same comparison, applied to DerivativeGain.
                if (_velocityLoop.DerivativeGain != _velocityLoopSynch.DerivativeGain)
                {
                    return LayoutValues.ModifiedBrush;
                }
                return LayoutValues.BaseBrush;
            }
        }

        public uint IntegralAWGain
        {
            get { return _velocityLoop.IntegralAWGain; }
            set { _velocityLoop.IntegralAWGain = value; }
        }

        public Brush IntegralAWGainColor
        {
            get
            {
                // Same comparison, applied to the IntegralAWGain value.
                if (_velocityLoop.IntegralAWGain != _velocityLoopSynch.IntegralAWGain)
                {
                    return LayoutValues.ModifiedBrush;
                }
                return LayoutValues.BaseBrush;
            }
        }

        public uint AccelerationFFGain
        {
            get { return _velocityLoop.AccelerationFFGain; }
            set { _velocityLoop.AccelerationFFGain = value; }
        }

        public Brush AccelerationFFGainColor
        {
            get
            {
                // Same comparison, applied to AccelerationFFGain.
                if (_velocityLoop.AccelerationFFGain != _velocityLoopSynch.AccelerationFFGain)
                {
                    return LayoutValues.ModifiedBrush;
                }
                return LayoutValues.BaseBrush;
            }
        }

        public uint IntegralLimit
        {
            get { return _velocityLoop.IntegralLimit; }
            set { _velocityLoop.IntegralLimit = value; }
        }

        public Brush IntegralLimitColor
        {
            get
            {
                // Same comparison, applied to IntegralLimit.
                if (_velocityLoop.IntegralLimit != _velocityLoopSynch.IntegralLimit)
                {
                    return LayoutValues.ModifiedBrush;
                }
                return LayoutValues.BaseBrush;
            }
        }

        #region Navigation

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true lets Prism reuse an existing instance for any navigation request to
            // this view.
            return true;
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Without an "ID" parameter nothing is set up, so _myMC and both settings fields keep
            // their previous values.
            if (navigationContext.Parameters["ID"] != null)
            {
                var driveName = navigationContext.Parameters["ID"];
                MCManagerClass.Instance.CurrentDriveInfo.Name = driveName;
                _myMC = MCManagerClass.Instance.getOnlineMCByName(driveName);
                // Removing each handler before adding it keeps exactly one subscription when the
                // page is reached again for the same controller.
                _myMC.UnitsConverter.PropertyChanged -= UnitsConverter_PropertyChanged;
                _myMC.UnitsConverter.PropertyChanged += UnitsConverter_PropertyChanged;
                _myMC.ConfigHelper.MotionSettings.PropertyChanged -= MotionSettings_PropertyChanged;
                _myMC.ConfigHelper.MotionSettings.PropertyChanged += MotionSettings_PropertyChanged;
                // Hooks both settings objects first, so that the values loaded by the next steps
                // reach the bindings through their change events.
                GetParameters();

                // The toolbar calls these after a parameter read or write, so the page refreshes
                // values, visibility and colors. OnNavigatedFrom clears them again.
                Toolbar.Instance.AfterReadParametersDelegate = AfterReadWriteParameters;
                Toolbar.Instance.AfterWriteParametersDelegate = AfterReadWriteParameters;
                // Loads the VelocityLoop category from the dictionary into the models, then
                // refreshes everything once so the bindings show the loaded values.
                CategoryHelper.UpdateModelsFromDictionaryFromCategory(Category.VelocityLoop, _myMC);
                AfterReadWriteParameters();

            }
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            if (_myMC != null)
            {
                // Skips the write-back and the tree marker update when the connection is lost, but
                // still detaches the handlers below.
                if (!_myMC.ConnectionLost)
                {
                    CategoryHelper.UpdateDictionaryFromApplicationModelFromCategory(Category.VelocityLoop, _myMC);
                    // Updates the tree node marker for the VelocityLoop node from the values just
                    // written back.
                    Tree.Instance.UpdateNodeNotSyncImageVisibility(CategoryHelper.GetNodeCategoryPath(Category.VelocityLoop, _myMC), _myMC);
                }
                _myMC.UnitsConverter.PropertyChanged -= UnitsConverter_PropertyChanged;
                _myMC.ConfigHelper.MotionSettings.PropertyChanged -= MotionSettings_PropertyChanged;
            }

            Toolbar.Instance.AfterReadParametersDelegate = null;
            Toolbar.Instance.AfterWriteParametersDelegate = null;
            // Runs last, after the controller handlers are gone, so this instance holds no
            // subscriptions once it is left.
            ResetLocalModelSettingsVariables();
        }

        public bool KeepAlive
        {
            // False asks Prism to drop the view from the region after navigating away, so each
            // visit builds a fresh instance.
            get { return false; }
        }
        #endregion

        private void AfterReadWriteParameters()
        {
            // Values are raised first, then visibility, then colors; the colors read the same
            // settings objects that the values do.
            UpdateParameterValues();
            UpdateVisibilities();
            UpdateParameterColors();
        }

        private void _settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);
            // Relays one settings change as two notifications: for example, "IntegralGain" also
            // raises "IntegralGainColor", so the highlight is re-evaluated with the value.
            OnPropertyChanged(e.PropertyName + "Color");
        }

        private void UnitsConverter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Unit changes only refresh the shown values, and only while a controller is attached
            // and its connection is up.
            if (_myMC != null && !_myMC.ConnectionLost)
            {
                UpdateParameterValues();
            }
        }

        private void MotionSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only an OperationMode change refreshes visibility; other motion setting changes are
            // ignored.
            if(e.PropertyName == "OperationMode")
                UpdateVisibilities();
        }

        public ICommand TorqueControlNavigationCommand { get; set; }

        public void OnTorqueControlNavigate(object arg)
        {
            // Keeps the controller's type and object id and swaps only the page, so the torque
            // page opens for the same controller.
            MCManager.Models.NavigationInfo nodeInfo = new MCManager.Models.NavigationInfo()
            {
                type = _myMC.NavInfo.type,
                object_id = _myMC.NavInfo.object_id,
                page_url = CategoryHelper.GetPageURIFromCategory(MCManager.Models.Category.CurrentLoop)
            };

            // Navigates first, then selects the matching tree node, so the highlighted tree node
            // follows the page shown.
            Tree.Instance.RequestNavigate(nodeInfo);
            Tree.Instance.SelectNode(CategoryHelper.GetNodeCategoryPath(MCManager.Models.Category.CurrentLoop, _myMC));

        }

        public ICommand VelocitySensorNavigationCommand { get; set; }

        public void OnVelocitySensorNavigate(object arg)
        {
            MCManager.Models.NavigationInfo nodeInfo = new MCManager.Models.NavigationInfo()
            {
                type = _myMC.NavInfo.type,
                object_id = _myMC.NavInfo.object_id,
            };

            // Stays GenericMCObjects for any sensor other than EncoderAnalogMotorPlus; that value is
            // then passed on to page lookup and node selection as is.
            Category newCategory = Category.GenericMCObjects;

            // Only EncoderAnalogMotorPlus leads to the AnalogSignal page.
            switch (_myMC.ConfigHelper.FeedbacksSettings.VelocitySensor)
            {
                case VelocityFeedbacks.EncoderAnalogMotorPlus:
                    newCategory = Category.AnalogSignal;
                    break;
            }

            nodeInfo.page_url = CategoryHelper.GetPageURIFromCategory(newCategory);

            Tree.Instance.RequestNavigate(nodeInfo);
            Tree.Instance.SelectNode(CategoryHelper.GetNodeCategoryPath(newCategory, _myMC));
        }

        public ICommand PositionSensorNavigationCommand { get; set; }

        public void OnPositionSensorNavigate(object arg)
        {
            MCManager.Models.NavigationInfo nodeInfo = new MCManager.Models.NavigationInfo()
            {
                type = _myMC.NavInfo.type,
                object_id = _myMC.NavInfo.object_id,
            };

            // Stays GenericMCObjects for sensors without their own page, the same set that gets no
            // image or summary above.
            Category newCategory = Category.GenericMCObjects;

            // Uses the same sensor grouping as PositionSensorResume.
            switch (_myMC.ConfigHelper.FeedbacksSettings.PositionSensor)
            {
                case PositionFeedbacks.EXTINCREMENTAL:
                    newCategory = Category.DigitalEncoder;
                    break;
                case PositionFeedbacks.EncoderDigitalFeedback2:
                    newCategory = Category.DigitalEncoder;
                    break;
                case PositionFeedbacks.Incremental:
                    newCategory = Category.DigitalEncoder;
                    break;
                case PositionFeedbacks.LVDT:
                    newCategory = Category.AnalogSignal;
                    break;
                case PositionFeedbacks.AnalogSensor2:
                    newCategory = Category.AnalogSignal;
                    break;
                case PositionFeedbacks.SINCOS:
                    newCategory = Category.SinCosEncoder;
                    break;
            }

            nodeInfo.page_url = CategoryHelper.GetPageURIFromCategory(newCategory);

            Tree.Instance.RequestNavigate(nodeInfo);
            Tree.Instance.SelectNode(CategoryHelper.GetNodeCategoryPath(newCategory, _myMC));
        }

        public ICommand VelocityLoopTuningCommand { get; set; }
        public void OnVelocityLoopTuning(object arg)
        {
            try
            {
                // Looks up the test on the first channel, at the node whose id matches this
                // controller's NodeID. A failure during the lookup is caught below and shown as an
                // error.
                VelocityTuningTest myTest = _myMC.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(_myMC.OnlineInfo.NodeID).VelocityTuningTest;

                // A missing test or one whose CanTestRun returns false shows the unsupported
                // firmware message instead of opening the window.
                if (myTest != null && myTest.CanTestRun())
                {
                    // Owned by the main window and centered on screen, then shown modally with a
                    // taskbar entry.
                    VelocityTuningWindow velocityTuningWindow = new VelocityTuningWindow()
                    {
                        Owner = Application.Current.MainWindow,
                        WindowStartupLocation = WindowStartupLocation.CenterScreen
                    };

                    Telerik.Windows.Controls.Navigation.RadWindowInteropHelper.SetShowInTaskbar(velocityTuningWindow, true);

                    velocityTuningWindow.ShowDialog();
                    velocityTuningWindow.BringToFront();
                }
                else
                {
                    MCManagerClass.ShowError("Unable to open wizard. The current Drive FW version does not support it.");
                }
            }
            catch (Exception ex)
            {
                // Any exception from the lookup or the window is reported with its message instead
                // of being passed up to the command.
                MCManagerClass.ShowError("Unable to open Velocity Loop Tuning window: " + ex.Message);
            }
        }

        #region Global

        /// <summary>
        /// Detaches before clearing, so old settings objects stop raising changes into this
        /// instance; calling it twice in a row does nothing more.
        /// </summary>
        private void ResetLocalModelSettingsVariables()
        {
            if (_velocityLoop != null)
            {
                _velocityLoop.PropertyChanged -= _settings_PropertyChanged;
            }
            if (_velocityLoopSynch != null)
            {
                _velocityLoopSynch.PropertyChanged -= _settings_PropertyChanged;
            }
            _velocityLoop = null;
            _velocityLoopSynch = null;
        }


        /// <summary>
        /// Raises change notifications so the bindings read the gain values again from the editable
        /// settings.
        /// </summary>
        private void UpdateParameterValues()
        {
            OnPropertyChanged("ProportionalGain");
            OnPropertyChanged("IntegralGain");
            OnPropertyChanged("DerivativeGain");
            OnPropertyChanged("IntegralAWGain");
            OnPropertyChanged("VelocityFFGain");
            OnPropertyChanged("AccelerationFFGain");
            OnPropertyChanged("IntegralLimit");
        }

        private void UpdateVisibilities()
        {
            // Only the torque loop flag is raised here; the sensor flags and summaries are not
            // refreshed by this call.
            OnPropertyChanged("IsTorqueControlLoopEnabled");
        }

        private void UpdateParameterColors()
        {
            // Raises change notifications so every Color getter compares the two settings objects
            // again.
            OnPropertyChanged("ProportionalGainColor");
            OnPropertyChanged("IntegralGainColor");
            OnPropertyChanged("DerivativeGainColor");
            OnPropertyChanged("IntegralAWGainColor");
            OnPropertyChanged("VelocityFFGainColor");
            OnPropertyChanged("AccelerationFFGainColor");
            OnPropertyChanged("IntegralLimitColor");
        }

        private void GetParameters()
        {
            try
            {
                // Attaches to the live settings objects of the controller itself, so bound edits
                // change the controller's settings directly.
                _velocityLoop = _myMC.ConfigHelper.VelocityLoopSettings;
                _velocityLoop.PropertyChanged += _settings_PropertyChanged;

                _velocityLoopSynch = _myMC.ConfigHelperSync.VelocityLoopSettings;
                _velocityLoopSynch.PropertyChanged += _settings_PropertyChanged;

                AfterReadWriteParameters();
            }
            catch (Exception Ex)
            {
                // Any failure is shown as a message and navigation continues; OnNavigatedTo still
                // runs its remaining steps afterwards.
                MCManagerClass.ShowError(Ex.Message);
            }

        }

        #endregion
    }
}
