/*
 * View model for a motion controller's digital Hall sensor settings page: it exposes the Hall
 * polarity and step offset for editing, tracks the live Hall state and the actual position, and
 * can launch a polarity wizard. On navigation it binds to an editable settings model and a
 * synchronized copy, and shows a field as modified wherever the two differ. A background worker
 * reads the Hall input and position about every 200 ms and highlights the matching entry in a
 * fixed six-state table. Leaving the page writes the models back, clears the toolbar callbacks,
 * drops the settings models and cancels the worker.
 */
using MCLIB_NET;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using MCManager.Models;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using CommonServiceLocator;
using MCManager;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Telerik.Windows.Controls;
using MCSettings.Views;
using MCSettings.Models;
using ResourceNames = MCManager.ResourceNames;

namespace MCSettings.ViewModels
{
    /// <summary>
    /// Prism region view whose settings models exist only between OnNavigatedTo and
    /// OnNavigatedFrom, so the parameter getters that read _sensors depend on a controller having
    /// been bound first.
    /// </summary>
    public class SensorDigitalHallsViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        readonly IRegionManager _regionManager;

        MotionController _myMC;
        /// <summary>
        /// Editable settings that the page changes.
        /// </summary>
        SettingsSensors _sensors;
        /// <summary>
        /// Synchronized settings that the Color properties compare against.
        /// </summary>
        SettingsSensors _sensorsSynch;
        ObservableCollection<DigitalHallsState> _digitalHallsStates;

        BackgroundWorker _bWorkerDigitalHalls;
        string _actualPosition;

        /// <summary>
        /// At construction the settings fields are still null, so the reset removes no handlers and
        /// only leaves both models unset until navigation supplies them.
        /// </summary>
        public SensorDigitalHallsViewModel()
        {
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            // Reset variables
            ResetLocalModelSettingsVariables();

            createDigitalHallsStates();

            this.StartCheckDigitalHalls = new DelegateCommand<object>(this.OnStartCheckDigitalHalls);

            _bWorkerDigitalHalls = new BackgroundWorker();
            _bWorkerDigitalHalls.DoWork += new DoWorkEventHandler(WorkerDigitalHallsDoWork);
            // Cancellation is enabled so that navigating away or closing the settings can stop the
            // polling loop.
            _bWorkerDigitalHalls.WorkerSupportsCancellation = true;
        }

        public Visibility AreSectionLinksAvailable
        {
            get
            {
                if (DocumentationLinks.AreSectionLinksAvailable)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        #region Resources

        public string HeaderImage
        {
            get
            {
                // The image file name is passed as the converter parameter, and the converted
                // result is returned as a string path.
                return (string)ResourceNames.ImageConverter.Convert(null, null, "encoder_digital_48.png", null);
            }
        }

        public string InfoImage
        {
            get
            {
                return (string)ResourceNames.ImageConverter.Convert(null, null, "info_32.png", null);
            }
        }

        public string DigHallsCheckImage
        {
            get
            {
                return (string)ResourceNames.ImageConverter.Convert(null, null, "magic_wand_32.png", null);
            }
        }



        #endregion

        #region Parameters

        #region Polarity
        public string Polarity
        {
            get { return _sensors.Polarity; }
            set { _sensors.Polarity = value; OnPropertyChanged("Polarity"); OnPropertyChanged("PolarityColor"); }
        }

        public ObservableCollection<string> PolarityValues
        {
            get { return _sensors.PolarityValues; }
        }

        public Brush PolarityColor
        {
            get
            {
                // The C# != operator on strings compares values, so editing Polarity back to its
                // synchronized value restores the base brush.
                if (_sensors.Polarity != _sensorsSynch.Polarity)
                    return LayoutValues.ModifiedBrush;
                else return LayoutValues.BaseBrush;
            }
        }
        #endregion

        #region HallsStepOffset
        public string HallsStepOffset
        {
            get { return _sensors.HallsStepOffset; }
            set { _sensors.HallsStepOffset = value; OnPropertyChanged("HallsStepOffset"); OnPropertyChanged("HallsStepOffsetColor"); }
        }

        public ObservableCollection<string> HallsStepOffsetValues
        {
            get { return _sensors.HallsStepOffsetValues; }
        }

        public Brush HallsStepOffsetColor
        {
            get
            {
                if (_sensors.HallsStepOffset != _sensorsSynch.HallsStepOffset)
                    return LayoutValues.ModifiedBrush;
                else return LayoutValues.BaseBrush;
            }
        }
        #endregion

        #region Hall's sensor state

        /// <summary>
        /// Holds the six Hall states built in createDigitalHallsStates, and the polling worker
        /// updates their IsActive flags in place.
        /// </summary>
        public ObservableCollection<DigitalHallsState> DigitalHallsStates
        {
            get { return _digitalHallsStates; }
            set { _digitalHallsStates = value; OnPropertyChanged("DigitalHallsStates"); }
        }


        #endregion

        #region Visibilities

        public Visibility PolarityVisibility
        {
            get
            {
                if (_sensors.CanConfigureDigitalHallsPolarity)
                    return Visibility.Visible;
                else return Visibility.Collapsed;
            }
        }

        public Visibility HallStepOffsetVisibility
        {
            get
            {
                if (_sensors.CanConfigureDigitalHallsStepOffset)
                    return Visibility.Visible;
                else return Visibility.Collapsed;
            }
        }

        public Visibility QuickTestVisibility
        {
            get
            {
                if (_sensors.CanReadDigitalHallsValue)
                    return Visibility.Visible;
                else return Visibility.Collapsed;
            }
        }

        public string ActualPosition
        {
            get { return _actualPosition; }
            // The setter raises a change notification every time it runs, including the calls the
            // polling worker makes.
            set { _actualPosition = value; OnPropertyChanged("ActualPosition"); }
        }

        public string PositionUnits
        {
            get { return _myMC.UnitsConverter.PositionUnit; }
        }

        #endregion

        #endregion

        #region Navigation

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        /// <summary>
        /// Does nothing unless the navigation carries an "ID" parameter naming an online
        /// controller.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (navigationContext.Parameters["ID"] != null)
            {
                string myMC_ID = (string)navigationContext.Parameters["ID"];
                MCManagerClass.Instance.CurrentDriveInfo.Name = myMC_ID;

                _myMC = MCManagerClass.Instance.getOnlineMCByName(myMC_ID);
                // Removing the handler before adding it keeps it subscribed exactly once when the
                // page is visited again, because delegates built from the same instance and method
                // compare equal.
                _myMC.UnitsConverter.PropertyChanged -= new PropertyChangedEventHandler(UnitsConverter_PropertyChanged);
                _myMC.UnitsConverter.PropertyChanged += new PropertyChangedEventHandler(UnitsConverter_PropertyChanged);

                // This must run before any getter that reads _sensors, since those getters
                // dereference the settings models it assigns.
                GetParameters();
                MCManager.Models.Toolbar.Instance.AfterReadParametersDelegate = AfterReadWriteParameters;
                MCManager.Models.Toolbar.Instance.AfterWriteParametersDelegate = AfterReadWriteParameters;

                // After the models are refreshed from the controller's dictionary, every value,
                // visibility and colour binding is raised again.
                CategoryHelper.UpdateModelsFromDictionaryFromCategory(Category.DigitalHalls, _myMC);

                AfterReadWriteParameters();

                // Start background worker to poll digital halls and position
                if (_bWorkerDigitalHalls.IsBusy != true)
                {
                    _bWorkerDigitalHalls.RunWorkerAsync();
                }

                _myMC.addCloseSettingDelegate(new CloseSettingDelegate(OnCloseSetting));
            }
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            if (_myMC != null)
            {
                // Page edits are written back to the dictionary and the tree's not-synchronized
                // marker is refreshed only while the connection is alive.
                if (!_myMC.ConnectionLost)
                {
                    CategoryHelper.UpdateDictionaryFromApplicationModelFromCategory(Category.DigitalHalls, _myMC);
                    Tree.Instance.UpdateNodeNotSyncImageVisibility(CategoryHelper.GetNodeCategoryPath(Category.DigitalHalls, _myMC), _myMC);
                }
                _myMC.UnitsConverter.PropertyChanged -= new PropertyChangedEventHandler(UnitsConverter_PropertyChanged);
            }

            MCManager.Models.Toolbar.Instance.AfterReadParametersDelegate = null;
            MCManager.Models.Toolbar.Instance.AfterWriteParametersDelegate = null;

            // After this the settings models are null, so the parameter getters must not be read
            // again until the next OnNavigatedTo.
            ResetLocalModelSettingsVariables();

            if (_bWorkerDigitalHalls.WorkerSupportsCancellation == true)
                _bWorkerDigitalHalls.CancelAsync();
        }

        /// <summary>
        /// Returning false lets Prism remove this view from the region when navigating away, so
        /// each visit creates a new instance.
        /// </summary>
        public bool KeepAlive
        {
            get { return false; }
        }

        void OnCloseSetting()
        {
            //stop thread
            if (_bWorkerDigitalHalls.WorkerSupportsCancellation == true)
                _bWorkerDigitalHalls.CancelAsync();

            // The short pause gives the polling loop a chance to see the cancellation, since the
            // loop checks it between reads.
            Thread.Sleep(100);
        }

        #endregion

        void AfterReadWriteParameters()
        {
            UpdateParameterValues();
            UpdateVisibilities();
            UpdateParameterColors();
        }

        /// <summary>
        /// Both settings models report here, so a change in either one raises the property and its
        /// Color counterpart, for example "Polarity" and "PolarityColor".
        /// </summary>
        void _settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);
            OnPropertyChanged(e.PropertyName + "Color");
        }

        /// <summary>
        /// A change in the position units refreshes all values, including ActualPosition and
        /// PositionUnits.
        /// </summary>
        void UnitsConverter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_myMC != null && !_myMC.ConnectionLost)
                UpdateParameterValues();
            return;
        }

        #region wizard
        public ICommand StartCheckDigitalHalls { get; private set; }
        /// <summary>
        /// Locates the node through the first channel of the controller's device and runs the
        /// wizard only if that node's Hall test reports that it can run.
        /// </summary>
        public void OnStartCheckDigitalHalls(object arg)
        {
            try
            {
                Device dev = _myMC.OnlineInfo.Device;
                Channel ch = dev.Instance.ChannelsGet()[0];
                INode nd = ch.GetNodeByID(_myMC.OnlineInfo.NodeID);
                DigitalHallsTest test = nd.DigitalHallsTest;

                if (test != null && ((ITest)test).CanTestRun())
                {
                    CheckDigitalHallsWindow checkDigitalHallsWindow = new CheckDigitalHallsWindow();
                    checkDigitalHallsWindow.Header = "Identify Digital Halls Polarity";
                    checkDigitalHallsWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    checkDigitalHallsWindow.Owner = Application.Current.MainWindow;
                    // ShowDialog blocks until the wizard closes, and the wizard's results are read
                    // only after that.
                    checkDigitalHallsWindow.ShowDialog();

                    ObservableCollection<WizardResults> wizardResults = (ObservableCollection<WizardResults>)_myMC.ConfigSaver.getSavedObject("DigHallsWizardResult");
                    if (wizardResults != null && wizardResults.Count > 0)
                    {
                        // The first result is taken as the polarity and the second as the step
                        // offset; assigning them through the properties raises the value and Color
                        // notifications.
                        Polarity = wizardResults.ElementAt(0).SuggestedValue;
                        HallsStepOffset = wizardResults.ElementAt(1).SuggestedValue;
                    }
                }
                else
                    MCManagerClass.ShowError("Unable to open wizard. The current Drive FW version does not support it.");
            }
            catch (Exception ex)
            {
                // Any failure while locating the node or running the wizard is reported in a
                // message and is not rethrown.
                MCManagerClass.ShowError("Error running wizard: " + ex.Message);
            }
        }
        #endregion

        #region Private auxiliary functions

        void ResetLocalModelSettingsVariables()
        {
            if (_sensors != null)
                _sensors.PropertyChanged -= new PropertyChangedEventHandler(_settings_PropertyChanged);
            if (_sensorsSynch != null)
                _sensorsSynch.PropertyChanged -= new PropertyChangedEventHandler(_settings_PropertyChanged);
            _sensors = null;
            _sensorsSynch = null;
        }

        void UpdateParameterValues()
        {
            OnPropertyChanged("Polarity");
            OnPropertyChanged("PolarityValues");

            OnPropertyChanged("HallsStepOffset");
            OnPropertyChanged("HallsStepOffsetValues");

            OnPropertyChanged("DigitalHallsStates");

            OnPropertyChanged("ActualPosition");
            OnPropertyChanged("PositionUnits");
        }

        void UpdateVisibilities()
        {
            OnPropertyChanged("PolarityVisibility");
            OnPropertyChanged("HallStepOffsetVisibility");

            OnPropertyChanged("QuickTestVisibility");
        }

        void UpdateParameterColors()
        {
            OnPropertyChanged("PolarityColor");
            OnPropertyChanged("HallsStepOffsetColor");
        }

        void GetParameters()
        {
            try
            {
                _sensors = _myMC.ConfigHelper.SensorsSettings;
                _sensors.PropertyChanged += new PropertyChangedEventHandler(_settings_PropertyChanged);
                _sensorsSynch = _myMC.ConfigHelperSync.SensorsSettings;
                _sensorsSynch.PropertyChanged += new PropertyChangedEventHandler(_settings_PropertyChanged);

                AfterReadWriteParameters();
            }
            catch (System.Exception ex)
            {
                MCManagerClass.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Builds six Hall patterns as (Hall1, Hall2, Hall3), with the first marked active until
        /// the first reading arrives: 100, 110, 010, 011, 001, 101. Each pattern differs from the
        /// one before it in one bit, and the last differs from the first in one bit.
        /// </summary>
        void createDigitalHallsStates()
        {
            _digitalHallsStates = new ObservableCollection<DigitalHallsState>();

            DigitalHallsState state = new DigitalHallsState(1, 0, 0);
            state.IsActive = true;
            _digitalHallsStates.Add(state);

            state = new DigitalHallsState(1, 1, 0);
            _digitalHallsStates.Add(state);

            state = new DigitalHallsState(0, 1, 0);
            _digitalHallsStates.Add(state);

            state = new DigitalHallsState(0, 1, 1);
            _digitalHallsStates.Add(state);

            state = new DigitalHallsState(0, 0, 1);
            _digitalHallsStates.Add(state);

            state = new DigitalHallsState(1, 0, 1);
            _digitalHallsStates.Add(state);
        }

        /// <summary>
        /// Maps the low three bits of the reading to the Halls: bit 2 is Hall1, bit 1 is Hall2 and
        /// bit 0 is Hall3. For example, 6 (110) gives dH1=4→1, dH2=2→1 and dH3=0, which marks only
        /// (1,1,0) active. A reading of 0 or 7 matches no entry, so every state becomes inactive.
        /// </summary>
        void setActiveDigitalHallState(byte digital_halls)
        {
            try
            {
                byte dH1 = (byte)(digital_halls & 4);
                byte dH2 = (byte)(digital_halls & 2);
                // Bit 0 already yields 0 or 1, so only the two higher bits need to be scaled down.
                byte dH3 = (byte)(digital_halls & 1);

                if (dH1 == 4)
                    dH1 = 1;
                if (dH2 == 2)
                    dH2 = 1;

                foreach (DigitalHallsState state in DigitalHallsStates)
                {
                    if (state.DigitalHall1 == dH1 &&
                       state.DigitalHall2 == dH2 &&
                       state.DigitalHall3 == dH3)
                        state.IsActive = true;
                    else
                        state.IsActive = false;
                }

                // The states are edited in place, so the collection's change notification is
                // raised explicitly.
                OnPropertyChanged("DigitalHallsStates");
            }
            catch (System.Exception) { }
        }
        #endregion

        #region BackgroundWorker
        /// <summary>
        /// If the Hall object cannot be found, the method returns at once and no polling takes
        /// place. Otherwise it runs until cancellation is requested.
        /// </summary>
        void WorkerDigitalHallsDoWork(object sender, DoWorkEventArgs e)
        {
            //Get the BackgroundWorker that raised this event.
            BackgroundWorker worker = sender as BackgroundWorker;
            MCObject objDigitalHalls = _myMC.getObjectByIndex("0x2321", "0x02"); // Read digital halls
            MCObject objActualPosition = _myMC.getObjectByIndex("0x6064", "0x0"); // Read actual position

            if (objDigitalHalls != null)
            {
                // The first Hall value comes from the object as returned by getObjectByIndex, with
                // no network read, and only the position is read from the network before the loop
                // starts.
                byte u8Digitalhalls_value = DataConverter.getNumericValueU8(objDigitalHalls.Value);
                // The state flags are updated on the UI dispatcher, and Invoke waits for that
                // update before the worker continues.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Action(() =>
                {
                    setActiveDigitalHallState(u8Digitalhalls_value);
                }));

                try
                {
                    objActualPosition = _myMC.readMCObjectFromNetwork(objActualPosition);
                    ActualPosition = _myMC.UnitsConverter.positionNativeToUser(DataConverter.getNumericValue32(objActualPosition.Value), PositionUnits).ToString();
                }
                catch (System.Exception) { }

                MCManager.Models.Timer _timer = new MCManager.Models.Timer();
                int sleepTime = 200;
                _timer.getTick();
                // insttTicks marks the start of the current 200 ms interval.
                long insttTicks = _timer.getTick();


                while (true)
                {
                    if (worker.CancellationPending == true)
                    {
                        e.Cancel = true;
                        break;
                    }
                    else
                    {
                        long nextTicks = _timer.getTick();
                        double elapsedMilli = _timer.getEllapsedMilliseconds(insttTicks, nextTicks);
                        // Once more than 200 ms have passed, both values are read again and the
                        // interval restarts. Otherwise the thread sleeps for the rest of the
                        // interval: after 50 ms it sleeps 150 ms, and Math.Max keeps the sleep
                        // from going below zero.
                        if (elapsedMilli > sleepTime)
                        {
                            try
                            {
                                // Read failures are swallowed, so a failed poll leaves the
                                // previous state and position shown and the next interval tries
                                // again.
                                objDigitalHalls = _myMC.readMCObjectFromNetwork(objDigitalHalls);
                                u8Digitalhalls_value = DataConverter.getNumericValueU8(objDigitalHalls.Value);
                                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Action(() =>
                                {
                                    setActiveDigitalHallState(u8Digitalhalls_value);
                                }));
                            }
                            catch (System.Exception) { }

                            try
                            {
                                objActualPosition = _myMC.readMCObjectFromNetwork(objActualPosition);
                                ActualPosition = _myMC.UnitsConverter.positionNativeToUser(DataConverter.getNumericValue32(objActualPosition.Value), PositionUnits).ToString();
                            }
                            catch (System.Exception) { }

                            // The next interval is timed from the end of these reads, so the time
                            // taken by the reads adds to the gap between polls.
                            insttTicks = _timer.getTick();
                        }
                        else
                            Thread.Sleep(Math.Max(sleepTime - (int)elapsedMilli, 0));
                    }
                }
            }
        }
        #endregion
    }
}
