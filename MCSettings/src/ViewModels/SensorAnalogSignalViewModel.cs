/*
 * Lets the user pick which analog input feeds the analog position signal, and shows that input's
 * voltage range, a live position in user units, and a warning when the base variable is not
 * synchronized. On navigation the controller named by "ID" supplies editable and synchronized
 * SensorsSettings, whose change events are forwarded with a "Color" companion, and toolbar
 * read/write callbacks republish everything. A BackgroundWorker started on entry reads one object
 * from the controller over the network about every 200 ms and converts it into ActualPosition. The
 * worker is asked to cancel when the page is left or when the controller invokes the close-setting
 * delegate registered on entry.
 */
using System.ComponentModel;
using System.Windows;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using CommonServiceLocator;
using System.Collections.ObjectModel;
using System.Linq;
using Telerik.Windows.Controls;
using System.Windows.Media;
using MCManager;
using MCManager.Models;
using System;
using System.Threading;
using MCManager.ResourceNames;
using MCManager.ViewModels;
using MCManager.ViewModels.ViewHelpers;

namespace MCSettings.ViewModels
{
    public class SensorAnalogSignalViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        private readonly IRegionManager _regionManager;
        private MotionController _myMC;

        SettingsSensors _sensors;
        SettingsSensors _sensorsSynch;

        /// <summary>
        /// Latest position text written by the worker thread; it is null until the first successful
        /// read.
        /// </summary>
        string _actualPosition;

        /// <summary>
        /// Created once per instance with cancellation enabled, started in OnNavigatedTo and asked
        /// to cancel in OnNavigatedFrom and OnCloseSetting.
        /// </summary>
        BackgroundWorker _bWorker;

        public SensorAnalogSignalViewModel()
        {
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();

            // Both model fields are null at this point, so there are no handlers to detach.
            ResetLocalModelSettingsVariables();

            _bWorker = new BackgroundWorker();
            _bWorker.DoWork += WorkerDoWork;
            _bWorker.WorkerSupportsCancellation = true;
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
            get { return (string)ImageConverter.Convert(null, null, "analog_sensor_48.png", null); }
        }

        public string InfoImage
        {
            get { return (string)ImageConverter.Convert(null, null, "info_32.png", null); }
        }

        #region Parameters

        /// <summary>
        /// The setter raises nothing itself. The value, its Color and AnalogInputVoltageRange
        /// refresh when the model's change event reaches _settings_PropertyChanged, or when
        /// AfterReadWriteParameters runs.
        /// </summary>
        public string ASignalInputUsed
        {
            get
            {
                return _sensors.ASignalInputUsed;
            }
            set
            {
                _sensors.ASignalInputUsed = value;
            }
        }

        /// <summary>
        /// Computed on every read from the controller's IO settings for the currently selected
        /// input; it has no backing field.
        /// </summary>
        public string AnalogInputVoltageRange
        {
            get
            {
                return _myMC.ConfigHelper.IOSettings.GetAnalogInputRange(ASignalInputUsed);
            }
        }

        public Brush ASignalInputUsedColor
        {
            get
            {
                if (_sensors.ASignalInputUsed != _sensorsSynch.ASignalInputUsed)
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
        /// Choices offered for ASignalInputUsed, read live from the controller's IO settings.
        /// </summary>
        public ObservableCollection<string> AnalogInputNameValues
        {
            get
            {
                return _myMC.ConfigHelper.IOSettings.AnalogInputNameValues;
            }
        }

        public string ActualPosition
        {
            get
            {
                return _actualPosition;
            }
            set
            {
                _actualPosition = value;
                OnPropertyChanged("ActualPosition");
            }
        }

        /// <summary>
        /// Read from the units converter each time; UnitsConverter_PropertyChanged republishes it
        /// together with the values.
        /// </summary>
        public string PositionUnits
        {
            get
            {
                return _myMC.UnitsConverter.PositionUnit;
            }
        }

        #endregion // Parameters

        /// <summary>
        /// Visible when at least one of the controller's warnings carries
        /// BaseVariableNotSynchronized; one such warning among others is enough. It is re-evaluated
        /// only when UpdateVisibilities raises its name.
        /// </summary>
        public Visibility PositionUnitsWarningVisibility
        {
            get
            {
                Visibility ret;
                var warnings = _myMC.ConfigHelper.Warnings.Where(message => message.MessageContent == MessageContent.BaseVariableNotSynchronized);
                if (warnings.Count() > 0)
                {
                    ret = Visibility.Visible;
                }
                else
                {
                    ret = Visibility.Collapsed;
                }

                return ret;
            }
        }

        /// <summary>
        /// The message and the image below use the same message content that the visibility filter
        /// looks for.
        /// </summary>
        public string PositionUnitsWarningMessage
        {
            get
            {
                return ((MessageContent)MessageContent.BaseVariableNotSynchronized).GetLocalizedDescription();
            }
        }

        public string PositionUnitsWarningImage
        {
            get
            {
                return DriveConfigurationMessage.GetSeverityImageFromMessageContent(MessageContent.BaseVariableNotSynchronized);
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (navigationContext.Parameters["ID"] != null)
            {
                string fileName = navigationContext.Parameters["ID"];

                MCManagerClass.Instance.CurrentDriveInfo.Name = fileName;

                _myMC = MCManagerClass.Instance.getOnlineMCByName(fileName);
                _myMC.UnitsConverter.PropertyChanged -= UnitsConverter_PropertyChanged;
                _myMC.UnitsConverter.PropertyChanged += UnitsConverter_PropertyChanged;

                GetParameters();
                Toolbar.Instance.AfterReadParametersDelegate = AfterReadWriteParameters;
                Toolbar.Instance.AfterWriteParametersDelegate = AfterReadWriteParameters;
                CategoryHelper.UpdateModelsFromDictionaryFromCategory(Category.AnalogSignal, _myMC);

                AfterReadWriteParameters();

                // BackgroundWorker throws if started while it is still running, so a busy worker
                // is left as it is instead of being started a second time.
                if (!_bWorker.IsBusy)
                {
                    _bWorker.RunWorkerAsync();
                }

                // Lets the controller stop the worker through OnCloseSetting; the delegate is
                // removed again in OnNavigatedFrom.
                _myMC.addCloseSettingDelegate(OnCloseSetting);
            }
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            if (_myMC != null)
            {
                // With the connection lost, the dictionary and the tree marker are left untouched,
                // but the units handler is still detached.
                if (!_myMC.ConnectionLost)
                {
                    CategoryHelper.UpdateDictionaryFromApplicationModelFromCategory(Category.AnalogSignal, _myMC);
                    Tree.Instance.UpdateNodeNotSyncImageVisibility(CategoryHelper.GetNodeCategoryPath(Category.AnalogSignal, _myMC), _myMC);
                }
                _myMC.UnitsConverter.PropertyChanged -= UnitsConverter_PropertyChanged;
            }

            Toolbar.Instance.AfterReadParametersDelegate = null;
            Toolbar.Instance.AfterWriteParametersDelegate = null;

            ResetLocalModelSettingsVariables();

            // Always true here, since the constructor enables it and nothing changes it.
            // CancelAsync only sets CancellationPending, and the loop stops at its next check.
            if (_bWorker.WorkerSupportsCancellation)
            {
                _bWorker.CancelAsync();
            }

            // Skipped when leaving a page that never loaded a drive.
            if (_myMC != null)
            {
                _myMC.removeCloseSettingDelegate(OnCloseSetting);
            }
        }

        public bool KeepAlive
        {
            get { return false; }
        }

        /// <summary>
        /// Invoked by the controller through the delegate registered in OnNavigatedTo. It requests
        /// cancellation, then blocks the calling thread for 100 ms, giving the worker loop time to
        /// reach its CancellationPending check.
        /// </summary>
        private void OnCloseSetting()
        {
            if (_bWorker.WorkerSupportsCancellation)
            {
                _bWorker.CancelAsync();
            }

            Thread.Sleep(100);
        }

        private void AfterReadWriteParameters()
        {
            UpdateParameterValues();

            UpdateVisibilities();

            UpdateParameterColors();
        }

        /// <summary>
        /// Besides the value and its Color, a change of ASignalInputUsed also refreshes
        /// AnalogInputVoltageRange, because that range is looked up from the selected input.
        /// </summary>
        private void _settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);
            OnPropertyChanged(e.PropertyName + "Color");
            if (e.PropertyName == "ASignalInputUsed")
            {
                OnPropertyChanged("AnalogInputVoltageRange");
            }
        }

        /// <summary>
        /// Republishing the values includes PositionUnits, so the unit label follows a unit change;
        /// the worker picks up the new unit on its next conversion.
        /// </summary>
        void UnitsConverter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_myMC != null && !_myMC.ConnectionLost)
            {
                UpdateParameterValues();
            }
        }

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
            OnPropertyChanged("ASignalInputUsed");
            OnPropertyChanged("AnalogInputNameValues");
            OnPropertyChanged("ActualPosition");
            OnPropertyChanged("PositionUnits");
        }

        private void UpdateVisibilities()
        {
            // The warning list is consulted only here, so the banner updates after navigation or a
            // toolbar read or write, not on its own.
            OnPropertyChanged("PositionUnitsWarningVisibility");
        }

        private void UpdateParameterColors()
        {
            OnPropertyChanged("ASignalInputUsedColor");
        }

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

        /// <summary>
        /// Runs on a thread-pool thread. It reads the object once right away so a position shows
        /// without waiting, then loops until cancellation. Each pass checks CancellationPending,
        /// reads again once more than 200 ms have passed, and otherwise sleeps for the rest of the
        /// interval. If the object is not found, the method returns at once and ActualPosition
        /// stays unchanged.
        /// </summary>
        private void WorkerDoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = (sender as BackgroundWorker);
            MCObject positionObj = _myMC.getObjectByIndex("0x6064", "0x0");
            if (positionObj != null)
            {
                try
                {
                    positionObj = _myMC.readMCObjectFromNetwork(positionObj);

                    // The value from getNumericValue32 is cast to double and converted into the
                    // unit named by PositionUnits. Any failure in the read or the conversion is
                    // swallowed and the previous text remains.
                    ActualPosition = _myMC.UnitsConverter.positionNativeToUser((double)DataConverter.getNumericValue32(positionObj.Value), PositionUnits).ToString();
                }
                catch (Exception)
                {
                }

                MCManager.Models.Timer t = new MCManager.Models.Timer();
                uint threshold = 200; // ms

                t.getTick();

                long previousTime = t.getTick();
                while (true)
                {
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        break;
                    }
                    // Worked timing: 150 ms after the last read the else branch sleeps 200 - 150 =
                    // 50 ms. At 250 ms the object is read and previousTime restarts from the tick
                    // after the read, so read time does not count toward the next interval.
                    long now = t.getTick();
                    double ellapsedMilliseconds = t.getEllapsedMilliseconds(previousTime, now);
                    if (ellapsedMilliseconds > (double)threshold)
                    {
                        try
                        {
                            positionObj = _myMC.readMCObjectFromNetwork(positionObj);
                            ActualPosition = _myMC.UnitsConverter.positionNativeToUser((double)DataConverter.getNumericValue32(positionObj.Value), PositionUnits).ToString();
                        }
                        catch (Exception)
                        {
                        }

                        previousTime = t.getTick();
                    }
                    else
                    {
                        // Elapsed is at most 200 here, so the difference never drops below zero.
                        // The casts truncate fractions: 150.7 ms gives a 50 ms sleep, and exactly
                        // 200 ms sleeps 0 and reads on a later pass.
                        Thread.Sleep(Math.Max((int)(threshold - (uint)ellapsedMilliseconds), 0));
                    }
                }
            }
        }

    }
}
