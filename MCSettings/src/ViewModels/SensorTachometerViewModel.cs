/*
 * Backs a settings page for a tachometer sensor on one online motion controller. When the page is
 * navigated to with an "ID" parameter, it binds to two SettingsSensors models: the editable one
 * from ConfigHelper and the synchronized one from ConfigHelperSync. It raises change notifications
 * so the view shows the values and colors each field that differs from its synchronized value.
 * Toolbar read/write callbacks refresh values, warning visibility and colors. A BackgroundWorker
 * reads object "0x606C"/"0x0" about every 200 ms and publishes it as ActualVelocity. Leaving the
 * page writes the category back, unhooks every handler and delegate, clears both models and asks
 * the poll to stop.
 */
using Microsoft.Practices.Prism.Regions;
using CommonServiceLocator;
using MCLocalization;
using MCManager;
using MCManager.Models;
using System;
using System.Text;
using Telerik.Windows.Controls;
using MCLIB_NET;
using NavigationManager;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Threading;
using MCManager.ViewModels.ViewHelpers;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using ResourceNames = MCManager.ResourceNames;

namespace MCSettings.ViewModels
{
    /// <summary>
    /// KeepAlive returns false, so the region discards this instance once navigation leaves it, and
    /// a later visit gets a fresh view model.
    /// </summary>
    public class SensorTachometerViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        #region Fields

        private readonly IRegionManager _regionManager;
        private MotionController _myMC;

        /// <summary>
        /// Editable model; every bound value property reads or writes through it, so those
        /// properties only work between GetParameters and ResetLocalModelSettingsVariables.
        /// </summary>
        private SettingsSensors _sensors;
        /// <summary>
        /// Last synchronized model; it is only read, as the reference for the *Color properties.
        /// </summary>
        private SettingsSensors _sensorsSynch;

        /// <summary>
        /// Written from the background worker thread, so its PropertyChanged is raised off the UI
        /// thread.
        /// </summary>
        private string _actualVelocity;

        private BackgroundWorker _bWorker;

        #endregion

        #region Constructor

        public SensorTachometerViewModel()
        {
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();

            ResetLocalModelSettingsVariables();

            // Created once per instance with a DoWork handler only, so no progress or completion
            // handler runs.
            _bWorker = new BackgroundWorker();
            _bWorker.DoWork += WorkerDoWork;
            _bWorker.WorkerSupportsCancellation = true;
        }

        #endregion

        #region Properties

        public Visibility AreSectionLinksAvailable
        {
            get
            {
                if (!DocumentationLinks.AreSectionLinksAvailable)
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
        }

        /// <summary>
        /// Header image
        /// </summary>
        public string HeaderImage
        {
            get { return (string)ResourceNames.ImageConverter.Convert(null, null,    "tachometer_48.png", null);  }
        }

        /// <summary>
        /// Info image
        /// </summary>
        public string InfoImage
        {
            get { return (string)ResourceNames.ImageConverter.Convert(null, null, "info_32.png", null); }
        }

        /// <summary>
        /// The setter also raises VoltagePerRpmColor, so the highlight updates as soon as the value
        /// is edited.
        /// </summary>
        public string VoltagePerRpm
        {
            get { return _sensors.VoltagePerRpm; }
            set
            {
                _sensors.VoltagePerRpm = value;
                OnPropertyChanged("VoltagePerRpm");
                OnPropertyChanged("VoltagePerRpmColor");
            }
        }

        /// <summary>
        /// Compares strings, not numbers: synced "0.5" against edited "0.50" counts as modified.
        /// </summary>
        public Brush VoltagePerRpmColor
        {
            get
            {
                if (_sensors.VoltagePerRpm != _sensorsSynch.VoltagePerRpm)
                {
                    return LayoutValues.ModifiedBrush;
                }
                else
                {
                    return LayoutValues.BaseBrush;
                }
            }
        }

        public string AnalogInputUsed
        {
            get { return _sensors.AnalogInputUsed; }
            // Raises no notification itself; views update only if the model raises
            // PropertyChanged, which _settings_PropertyChanged forwards.
            set { _sensors.AnalogInputUsed = value; }
        }

        /// <summary>
        /// Depends on the selected input; _settings_PropertyChanged re-raises it whenever
        /// AnalogInputUsed changes.
        /// </summary>
        public string AnalogInputVoltageRange
        {
            get { return _myMC.ConfigHelper.IOSettings.GetAnalogInputRange(AnalogInputUsed); }
        }

        public ObservableCollection<string> AnalogInputNameValues
        {
            get { return _myMC.ConfigHelper.IOSettings.AnalogInputNameValues; }
        }

        public Brush AnalogInputUsedColor
        {
            get
            {
                if (_sensors.AnalogInputUsed != _sensorsSynch.AnalogInputUsed)
                {
                    return LayoutValues.ModifiedBrush;
                }
                else
                {
                    return LayoutValues.BaseBrush;
                }
            }
        }

        public string AnalogInputOffset
        {
            get { return _sensors.AnalogInputOffset; }
            set { _sensors.AnalogInputOffset = value; }
        }

        public Brush AnalogInputOffsetColor
        {
            get
            {
                if (_sensors.AnalogInputOffset != _sensorsSynch.AnalogInputOffset)
                {
                    return LayoutValues.ModifiedBrush;
                }
                else
                {
                    return LayoutValues.BaseBrush;
                }
            }
        }

        public string ActualVelocity
        {
            get { return _actualVelocity; }
            set
            {
                _actualVelocity = value;
                OnPropertyChanged("ActualVelocity");
            }
        }

        public string VelocityUnits
        {
            get { return _myMC.UnitsConverter.VelocityUnit; }
        }

        public Visibility VelocityUnitsWarningVisibility
        {
            get
            {
                // Visible when at least one warning in ConfigHelper.Warnings carries the
                // tachometer velocity-unit content.
                if (_myMC.ConfigHelper.Warnings.Where(message => message.MessageContent == MessageContent.VELOCITY_UNIT_VALUE_INCORRECT_TACHOMETER).Count() > 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public string VelocityUnitsWarningMessage
        {
            get { return MessageContent.VELOCITY_UNIT_VALUE_INCORRECT_TACHOMETER.GetLocalizedDescription(); }
        }

        public string VelocityUnitsWarningImage
        {
            get { return DriveConfigurationMessage.GetSeverityImageFromMessageContent(MessageContent.VELOCITY_UNIT_VALUE_INCORRECT_TACHOMETER); }
        }

        #endregion

        #region INavigationAware

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Always true, so an existing instance in the region handles every navigation to this
            // view, whatever its parameters.
            return true;
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Without an "ID" parameter nothing is set up: _myMC and both models stay null and the
            // poll is not started.
            if (navigationContext.Parameters["ID"] != null)
            {
                var ID = navigationContext.Parameters["ID"];
                MCManagerClass.Instance.CurrentDriveInfo.Name = ID;
                _myMC = MCManagerClass.Instance.getOnlineMCByName(ID);

                // Unsubscribing first keeps a repeated navigation from attaching the handler
                // twice.
                _myMC.UnitsConverter.PropertyChanged -= UnitsConverter_PropertyChanged;
                _myMC.UnitsConverter.PropertyChanged += UnitsConverter_PropertyChanged;

                // GetParameters already refreshes the view once; the dictionary load below can
                // change the models, so AfterReadWriteParameters runs again afterwards.
                GetParameters();

                Toolbar.Instance.AfterReadParametersDelegate = this.AfterReadWriteParameters;
                Toolbar.Instance.AfterWriteParametersDelegate = this.AfterReadWriteParameters;

                CategoryHelper.UpdateModelsFromDictionaryFromCategory(Category.Tachometer, _myMC);

                AfterReadWriteParameters();

                // A worker still running from an earlier visit is not started a second time.
                if (!_bWorker.IsBusy)
                {
                    _bWorker.RunWorkerAsync();
                }

                _myMC.addCloseSettingDelegate(OnCloseSetting);
            }
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            if (_myMC != null)
            {
                // When the connection is lost, the dictionary and the tree node's not-synced image
                // are left unchanged.
                if (!_myMC.ConnectionLost)
                {
                    CategoryHelper.UpdateDictionaryFromApplicationModelFromCategory(Category.Tachometer, _myMC);

                    Tree.Instance.UpdateNodeNotSyncImageVisibility(CategoryHelper.GetNodeCategoryPath(Category.Tachometer,
                        _myMC), _myMC);
                }

                _myMC.UnitsConverter.PropertyChanged -= UnitsConverter_PropertyChanged;
            }

            Toolbar.Instance.AfterReadParametersDelegate = null;
            Toolbar.Instance.AfterWriteParametersDelegate = null;

            // After this, the value and color properties throw until the next OnNavigatedTo,
            // because both models are null.
            ResetLocalModelSettingsVariables();

            // Always true here, since the constructor enables cancellation.
            if (_bWorker.WorkerSupportsCancellation)
            {
                _bWorker.CancelAsync();
            }

            if (_myMC != null)
                _myMC.removeCloseSettingDelegate(OnCloseSetting);
        }

        #endregion

        #region IRegionMemberLifetime

        public bool KeepAlive
        {
            get
            {
                return false; //Region will be destroyed
            }
        }
        #endregion

        #region Private functions

        /// <summary>
        /// Called through the controller's close-setting delegate; it requests cancellation and
        /// then blocks the calling thread for 100 ms.
        /// </summary>
        private void OnCloseSetting()
        {
            if (_bWorker.WorkerSupportsCancellation)
            {
                _bWorker.CancelAsync();
            }

            System.Threading.Thread.Sleep(100);
        }

        /// <summary>
        /// Refreshes values first, then warning visibility, then colors.
        /// </summary>
        private void AfterReadWriteParameters()
        {
            this.UpdateParameterValues();
            this.UpdateVisibilities();
            this.UpdateParameterColors();
        }

        /// <summary>
        /// Attached to both models, so an edit or a sync recolors the field. Each model property is
        /// forwarded under its own name and under name + "Color": for example, "AnalogInputOffset"
        /// also raises "AnalogInputOffsetColor".
        /// </summary>
        private void _settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);
            OnPropertyChanged(e.PropertyName + "Color");

            if (e.PropertyName == "AnalogInputUsed")
            {
                OnPropertyChanged("AnalogInputVoltageRange");
            }
        }

        /// <summary>
        /// Re-raises the values so VelocityUnits updates; the stored ActualVelocity string keeps
        /// the old units until the next poll writes it.
        /// </summary>
        private void UnitsConverter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ((_myMC != null) && !_myMC.ConnectionLost)
            {
                this.UpdateParameterValues();
            }
        }

        #region Parameters

        /// <summary>
        /// Detaching before nulling stops the old model instances from calling back into this view
        /// model.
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
            OnPropertyChanged("VoltagePerRpm");
            OnPropertyChanged("AnalogInputUsed");
            OnPropertyChanged("AnalogInputVoltageRange");
            OnPropertyChanged("AnalogInputNameValues");
            OnPropertyChanged("AnalogInputOffset");
            OnPropertyChanged("ActualVelocity");
            OnPropertyChanged("VelocityUnits");
        }

        private void UpdateVisibilities()
        {
            OnPropertyChanged("VelocityUnitsWarningVisibility");
        }

        private void UpdateParameterColors()
        {
            OnPropertyChanged("VoltagePerRpmColor");
            OnPropertyChanged("AnalogInputUsedColor");
            OnPropertyChanged("AnalogInputOffsetColor");
        }

        private void GetParameters()
        {
            // Any exception is shown through ShowError; if _myMC has no configuration, the fields
            // can be left partly assigned.
            try
            {
                _sensors = _myMC.ConfigHelper.SensorsSettings;
                _sensors.PropertyChanged += _settings_PropertyChanged;

                _sensorsSynch = _myMC.ConfigHelperSync.SensorsSettings;
                _sensorsSynch.PropertyChanged += _settings_PropertyChanged;

                AfterReadWriteParameters();
            }
            catch (Exception exc)
            {
                MCManagerClass.ShowError(exc.Message);
            }
        }

        #endregion
        #endregion

        private void WorkerDoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            // If the object is not found, the worker ends at once and ActualVelocity is never set.
            var mcObject = _myMC.getObjectByIndex("0x606C", "0x0");

            if (mcObject != null)
            {
                //first read
                try
                {
                    // The first read happens immediately, so a value shows without waiting for the
                    // first 200 ms interval.
                    mcObject = _myMC.readMCObjectFromNetwork(mcObject);
                    // Takes the object's value as a 32-bit number and converts it from native to
                    // user velocity units before formatting it as a string.
                    ActualVelocity = _myMC.UnitsConverter.velocityNativeToUser(DataConverter.getNumericValue32(mcObject.Value), VelocityUnits).ToString();
                }
                catch (Exception exc)
                {
                }

                MCManager.Models.Timer tmr = new MCManager.Models.Timer();
                uint minElapsedMilliseconds = 200;
                // The first tick is discarded; tick1 is the baseline for measuring each interval.
                tmr.getTick();
                long tick1 = tmr.getTick();
                while (true)
                {
                    // Cancellation is checked at the top of every pass, so stopping waits at most
                    // for one sleep or one read.
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        break;
                    }
                    long tick2 = tmr.getTick();
                    double elapsedMilliseconds = tmr.getEllapsedMilliseconds(tick1, tick2);

                    // A new read happens only after more than 200 ms have passed since the last
                    // read or since the start.
                    if (elapsedMilliseconds > minElapsedMilliseconds)
                    {
                        try
                        {
                            // Read and convert failures are swallowed; ActualVelocity keeps its
                            // last value and the read is retried on the next interval.
                            mcObject = _myMC.readMCObjectFromNetwork(mcObject);
                            ActualVelocity = _myMC.UnitsConverter.velocityNativeToUser(DataConverter.getNumericValue32(mcObject.Value), VelocityUnits).ToString();
                        }
                        catch (Exception exc)
                        {
                        }

                        // The baseline is reset after the read, so the period is 200 ms plus the
                        // read time.
                        tick1 = tmr.getTick();
                    }
                    else
                    {
                        // Sleeps for the rest of the interval: 150.7 ms elapsed is truncated to
                        // 150, so the worker sleeps 50 ms. At exactly 200 ms it sleeps 0 and loops
                        // again.
                        System.Threading.Thread.Sleep(Math.Max((int)(minElapsedMilliseconds - (uint)elapsedMilliseconds), 0));
                    }
                }
            }
        }
    }
}
