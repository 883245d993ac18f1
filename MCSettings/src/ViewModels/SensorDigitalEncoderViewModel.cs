/*
 * Backs the digital encoder settings page by binding an editable sensors settings object and its
 * synchronized counterpart from the selected motion controller. It exposes encoder type, swap mode
 * and resolution, each with a brush that marks values differing from the synchronized copy.
 * Navigating in with an ID parameter looks up the online controller, attaches change handlers,
 * refreshes every bound property and starts a background worker that polls the actual position
 * about every 200 ms. Navigating away writes edits back to the category dictionary while the
 * connection is alive, detaches handlers, nulls both settings objects and cancels the worker.
 * Resolution is stored as an integer count over a power-of-ten revolution divisor, so fractional
 * per-channel values survive the round trip.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Telerik.Windows.Controls;
using MCManager;
using MCManager.Models;
using System.Windows.Media;
using System.Collections.ObjectModel;
using Microsoft.Practices.Prism.Regions;
using CommonServiceLocator;
using System.Windows;
using System.Threading;
using Microsoft.Practices.Prism.Commands;
using System.Windows.Input;
using MCManager.ViewModels.ViewHelpers;
using MCSettings.Views;
using System.Windows.Controls;
using ResourceNames = MCManager.ResourceNames;

namespace MCSettings.ViewModels
{
    public class SensorDigitalEncoderViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        private readonly IRegionManager _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
        /// <summary>
        /// Set in OnNavigatedTo from the ID navigation parameter; most getters dereference it, so
        /// they must not be read before navigation.
        /// </summary>
        private MCManager.Models.MotionController _myMC;

        /// <summary>
        /// Editable sensors settings of the controller, compared against _digitalEncoderSynch to
        /// pick the modified or base brush. Both are null before navigation and after
        /// ResetLocalModelSettingsVariables.
        /// </summary>
        private SettingsSensors _digitalEncoder;
        /// <summary>
        /// Synchronized copy from ConfigHelperSync, used only as the comparison baseline; it is
        /// subscribed too, so changes to it recolor the fields.
        /// </summary>
        private SettingsSensors _digitalEncoderSynch;
        private string _actualPosition;
        /// <summary>
        /// Polls the position while the page is shown; started in OnNavigatedTo and cancelled on
        /// navigation away or through OnCloseSetting.
        /// </summary>
        private BackgroundWorker _bWorker;

        #region C'tor
        public Visibility AreSectionLinksAvailable
        {
            get
            {
                if (DocumentationLinks.AreSectionLinksAvailable == false)
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Starts with both settings objects null and hooks the worker to WorkerDoWork;
        /// cancellation is enabled so OnNavigatedFrom and OnCloseSetting can stop the polling loop.
        /// </summary>
        public SensorDigitalEncoderViewModel()
        {
            ResetLocalModelSettingsVariables();
            CheckSwapMode = new DelegateCommand<object>(OnCheckSwapMode);

            _bWorker = new System.ComponentModel.BackgroundWorker();
            _bWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.WorkerDoWork);
            _bWorker.WorkerSupportsCancellation = true;

        }

        #endregion

        #region Images

        public string HeaderImage
        {
            get
            {
                return (string)ResourceNames.ImageConverter.Convert(null, null, "encoder_digital_48.png", null);
            }
        }

        public string InfoImage
        {
            get { return (string)ResourceNames.ImageConverter.Convert(null, null, "info_32.png", null); }
        }
        public string CheckImage
        {
            get { return (string)ResourceNames.ImageConverter.Convert(null, null, "magic_wand_32.png", null); }
        }

        #endregion
        #region Incremental Encoder

        public string IncrementalEncoderType
        {
            get { return _digitalEncoder.DEncoderIncrementalEncoderType; }
            // Notifies the Color property as well, because the edit may now differ from the
            // synchronized value.
            set
            {
                _digitalEncoder.DEncoderIncrementalEncoderType = value;
                OnPropertyChanged("IncrementalEncoderType");
                OnPropertyChanged("IncrementalEncoderTypeColor");
            }
        }

        public ObservableCollection<string> IncrementalEncoderTypeValues
        {
            get { return _digitalEncoder.DEncoderIncrementalEncoderTypeValues; }
        }

        /// <summary>
        /// Modified brush while the edited type differs from the synchronized one, base brush
        /// otherwise; every Color property here follows this pattern.
        /// </summary>
        public Brush IncrementalEncoderTypeColor
        {
            get
            {
                if (_digitalEncoder.DEncoderIncrementalEncoderType != _digitalEncoderSynch.DEncoderIncrementalEncoderType)
                {
                    return LayoutValues.ModifiedBrush;
                }

                else return LayoutValues.BaseBrush;
            }
        }

        /// <summary>
        /// Each of these three hides its field when the controller reports that setting as not
        /// configurable.
        /// </summary>
        public Visibility EncoderTypeVisibility
        {
            get { if (_digitalEncoder.CanConfigureDigitalEncoderType == false) return Visibility.Collapsed; return Visibility.Visible; }
        }

        public Visibility PolarityVisibility
        {
            get { if (_digitalEncoder.CanConfigureDigitalEncoderPolarity == false) return Visibility.Collapsed; return Visibility.Visible; }
        }

        public Visibility ResolutionVisibility
        {
            get { if (_digitalEncoder.CanConfigureDigitalEncoderResolution == false) return Visibility.Collapsed; return Visibility.Visible; }
        }

        #endregion
        #region Swap Mode

        public string SwapMode
        {
            get { return _digitalEncoder.DEncoderSwapMode; }
            set
            {
                _digitalEncoder.DEncoderSwapMode = value;
                OnPropertyChanged("SwapMode");
                OnPropertyChanged("SwapModeColor");
            }
        }

        public ObservableCollection<string> SwapModeValues
        {
            get { return _digitalEncoder.DEncoderSwapModeValues; }
        }

        public Brush SwapModeColor
        {
            get
            {
                if (_digitalEncoder.DEncoderSwapMode != _digitalEncoderSynch.DEncoderSwapMode)
                    return LayoutValues.ModifiedBrush;

                else return LayoutValues.BaseBrush;
            }
        }
        #endregion

        #region Digital Encoder

        /// <summary>
        /// IsLinearMotor and IsRotaryMotor are exact complements on SettingsMotor.IsLinear for the
        /// current motor type, so exactly one of the two views is visible.
        /// </summary>
        public Visibility IsLinearMotor
        {
            get
            {
                if (SettingsMotor.IsLinear(_myMC.ConfigHelper.MotorSettings.MotorType) == false)
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }

        public Visibility IsRotaryMotor
        {
            get
            {
                if (SettingsMotor.IsLinear(_myMC.ConfigHelper.MotorSettings.MotorType) == false)
                    return Visibility.Visible;

                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Counts per channel for one revolution: the stored total divided by four times the
        /// revolution divisor. For example, a total of 100100 with MotorRevolution 100 gives 100100
        /// / 400 = 250.25.
        /// </summary>
        public decimal DigitalEncoderChannelResolution
        {
            get
            {
                return (decimal)_digitalEncoder.DigitalEncoderTotalResolution / (4.0m * _digitalEncoder.MotorRevolution);
            }
            set
            {
                // The exponent is the decimal scale of four times the value, its count of digits
                // after the point, so the value can be kept as an integer total over a
                // power-of-ten divisor. Without motor revolution support the scale is forced to 0
                // and the value is rounded to whole counts.
                int exponent;
                if (_digitalEncoder.CanUseMotorRevolutions == false)
                {
                    exponent = 0;
                }
                else
                {
                    // Byte 2 of the flags element from decimal.GetBits holds the scale. For
                    // 250.25, value * 4 is 1001.00 with scale 2, so the exponent is 2; trailing
                    // zeros count, so 250.50 also gives 2.
                    int[] bits = decimal.GetBits(value * 4m);
                    byte[] bytes = BitConverter.GetBytes(bits[3]);
                    exponent = bytes[2];
                }


                // With the example above, 1001.00 * 100 = 100100. With exponent 0, Math.Round on
                // decimal rounds halves to even, so 0.625 gives 2.500 and stores 2. The explicit
                // uint conversion throws OverflowException for results outside the uint range.
                _digitalEncoder.DigitalEncoderTotalResolution = (uint)Math.Round(value * 4.0m * (decimal)Math.Max(1.0, Math.Pow(10, exponent)), 0);

                // Math.Max keeps the divisor at least 1, so the getters never divide by zero.
                _digitalEncoder.MotorRevolution = Math.Max(1u, (uint)Math.Pow(10, exponent));

                // All three resolution views derive from the same stored pair, so each of them and
                // its color is notified.
                OnPropertyChanged("DigitalEncoderChannelResolution");
                OnPropertyChanged("DigitalEncoderChannelResolutionColor");
                OnPropertyChanged("LinearDigitalEncoderChannelResolution");
                OnPropertyChanged("LinearDigitalEncoderChannelResolutionColor");
                OnPropertyChanged("DigitalEncoderTotalResolution");
                OnPropertyChanged("DigitalEncoderTotalResolutionColor");
            }
        }

        /// <summary>
        /// Both stored fields are compared: the same displayed value can be held as different
        /// pairs, such as 1001 over 1 and 100100 over 100, and a changed pair still counts as
        /// modified.
        /// </summary>
        public Brush DigitalEncoderChannelResolutionColor
        {
            get
            {
                if (_digitalEncoder.DigitalEncoderTotalResolution != _digitalEncoderSynch.DigitalEncoderTotalResolution ||
                    _digitalEncoder.MotorRevolution != _digitalEncoderSynch.MotorRevolution)
                    return LayoutValues.ModifiedBrush;

                return LayoutValues.BaseBrush;
            }
        }

        /// <summary>
        /// Converts through SettingsSensors using the controller; the setter converts back and goes
        /// through DigitalEncoderChannelResolution, so storage and notifications are the same in
        /// both units.
        /// </summary>
        public decimal LinearDigitalEncoderChannelResolution
        {
            get
            {
                return SettingsSensors.GetLinearResolutionFromEncoderResolution(_myMC, DigitalEncoderChannelResolution);
            }
            set
            {
                DigitalEncoderChannelResolution = SettingsSensors.GetEncoderResolutionFromLinearResolution(_myMC, value);
            }
        }

        public Brush LinearDigitalEncoderChannelResolutionColor
        {
            get
            {
                if (_digitalEncoder.DigitalEncoderTotalResolution != _digitalEncoderSynch.DigitalEncoderTotalResolution ||
                    _digitalEncoder.MotorRevolution != _digitalEncoderSynch.MotorRevolution)
                    return LayoutValues.ModifiedBrush;

                return LayoutValues.BaseBrush;
            }
        }

        #endregion
        #region Total resolution

        /// <summary>
        /// Rotary motors are checked first; among linear motors, brushless ones use the magnetic
        /// pole pitch and the rest the stroke.
        /// </summary>
        public string TotalResolutionUnits
        {
            get
            {
                if (SettingsMotor.IsLinear(_myMC.ConfigHelper.MotorSettings.MotorType) == false)
                    return "counts / revolution";
                if (SettingsMotor.IsLinearBrushless(_myMC.ConfigHelper.MotorSettings.MotorType))
                    return "counts / magnetic pole pitch";
                return "counts / stroke";
            }
        }

        /// <summary>
        /// Counts for one revolution: the stored total over the divisor, four times the channel
        /// resolution. Setting it divides by four and reuses the channel setter, so setting 4000
        /// stores the same pair as a channel resolution of 1000.
        /// </summary>
        public decimal DigitalEncoderTotalResolution
        {
            get
            {
                return (decimal)_digitalEncoder.DigitalEncoderTotalResolution / (decimal)_digitalEncoder.MotorRevolution;
            }
            set
            {
                DigitalEncoderChannelResolution = value / 4.0m;
            }
        }

        public Brush DigitalEncoderTotalResolutionColor
        {
            get
            {
                if (_digitalEncoder.DigitalEncoderTotalResolution != _digitalEncoderSynch.DigitalEncoderTotalResolution ||
                    _digitalEncoder.MotorRevolution != _digitalEncoderSynch.MotorRevolution)
                    return LayoutValues.ModifiedBrush;

                return LayoutValues.BaseBrush;
            }
        }

        #endregion
        #region Positon Monitor
        /// <summary>
        /// Written by the background worker, so its PropertyChanged is raised from that thread.
        /// </summary>
        public string ActualPosition
        {
            get { return _actualPosition; }
            set
            {
                _actualPosition = value;
                OnPropertyChanged("ActualPosition");
            }
        }

        public string PositionUnits
        {
            get { return _myMC.UnitsConverter.PositionUnit; }
        }

        #endregion
        #region Position Units Warning
        /// <summary>
        /// Visible while the controller's warnings contain any position-unit/encoder-unit mismatch
        /// message.
        /// </summary>
        public Visibility PositionUnitsWarningVisibility
        {
            get
            {
                if (_myMC.ConfigHelper.Warnings.Where(message => message.MessageContent == MessageContent.PositionUnit_EncoderUnitMismatch).Count() > 0)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }
        public string PositionUnitsWarningMessage
        {
            get { return MessageContent.PositionUnit_EncoderUnitMismatch.GetLocalizedDescription(); }
        }

        public string PositionUnitsWarningImage
        {
            get { return DriveConfigurationMessage.GetSeverityImageFromMessageContent(MessageContent.PositionUnit_EncoderUnitMismatch); }
        }
        #endregion

        #region INavigationAware

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        /// <summary>
        /// Does nothing unless an ID parameter is supplied. The handler is removed before it is
        /// added, so repeated navigation leaves a single subscription.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (navigationContext.Parameters["ID"] != null)
            {
                string myID = navigationContext.Parameters["ID"];
                MCManagerClass.Instance.CurrentDriveInfo.Name = myID;
                _myMC = MCManagerClass.Instance.getOnlineMCByName(myID);
                _myMC.UnitsConverter.PropertyChanged -= UnitsConverter_PropertyChanged;
                _myMC.UnitsConverter.PropertyChanged += UnitsConverter_PropertyChanged;

                // The settings objects are bound before the toolbar delegates are set, so toolbar
                // reads and writes can refresh values, visibilities and colors.
                GetParameters();

                Toolbar.Instance.AfterReadParametersDelegate = AfterReadWriteParameters;
                Toolbar.Instance.AfterWriteParametersDelegate = AfterReadWriteParameters;

                // Models are reloaded from the category dictionary, then everything is refreshed
                // again so the view shows the loaded values.
                CategoryHelper.UpdateModelsFromDictionaryFromCategory(Category.DigitalEncoder, _myMC);

                AfterReadWriteParameters();

                // RunWorkerAsync throws InvalidOperationException on a busy worker, so a
                // still-running loop is left alone.
                if (!_bWorker.IsBusy)
                {
                    _bWorker.RunWorkerAsync();
                }
                // Registers OnCloseSetting with the controller; OnNavigatedFrom removes it again.
                _myMC.addCloseSettingDelegate(OnCloseSetting);
            }
        }

        /// <summary>
        /// Edits are copied back and the tree's sync icons updated only while the connection is up;
        /// the handlers and worker are released either way.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            if (_myMC != null)
            {
                if (_myMC.ConnectionLost == false)
                {
                    CategoryHelper.UpdateDictionaryFromApplicationModelFromCategory(Category.DigitalEncoder, _myMC);

                    // Call UpdateNodeNotSyncImageVisibility function to update the sync icons of the Sensors category and subcategroies (Encoder and Analog input)
                    Tree.Instance.UpdateNodeNotSyncImageVisibility(CategoryHelper.GetNodeCategoryPath(Category.DigitalEncoder, _myMC), _myMC);
                }
                _myMC.UnitsConverter.PropertyChanged -= UnitsConverter_PropertyChanged;
            }
            Toolbar.Instance.AfterReadParametersDelegate = null;
            Toolbar.Instance.AfterWriteParametersDelegate = null;
            // Detaches and clears both settings objects; until the next OnNavigatedTo the value
            // and color getters would dereference null.
            ResetLocalModelSettingsVariables();
            
            // Cancellation is only requested, not awaited; the loop exits at its next check of
            // CancellationPending.
            if (_bWorker.WorkerSupportsCancellation == true)
            {
                _bWorker.CancelAsync();
            }
            if (_myMC != null)
                _myMC.removeCloseSettingDelegate(OnCloseSetting);

        }

        /// <summary>
        /// False lets the region remove this view once it is navigated away from.
        /// </summary>
        public bool KeepAlive { get { return false; } }

        #endregion

        #region Event Handlers
        /// <summary>
        /// Requests cancellation, then blocks the calling thread 100 ms so the loop has a chance to
        /// see the flag.
        /// </summary>
        private void OnCloseSetting()
        {
            if (_bWorker.WorkerSupportsCancellation == true)
            {
                _bWorker.CancelAsync();
            }
            // wait portion of time of the worker
            Thread.Sleep(100);
        }

        /// <summary>
        /// Runs after toolbar reads and writes and during navigation: values first, then
        /// visibilities, then colors.
        /// </summary>
        private void AfterReadWriteParameters()
        {
            UpdateParameterValues();
            UpdateVisibilities();

            UpdateParameterColors();
        }

        /// <summary>
        /// Re-raises a settings change under its own name and under name plus Color, then maps
        /// model names that differ from this class's names. A change to the total or the divisor
        /// refreshes all three resolution views, since each is derived from both.
        /// </summary>
        void _settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);
            OnPropertyChanged(e.PropertyName + "Color");

            if (e.PropertyName == "DEncoderIncrementalEncoderType")
            {
                OnPropertyChanged("IncrementalEncoderType");
                OnPropertyChanged("IncrementalEncoderTypeColor");
            }

            if (e.PropertyName == "DEncoderSwapMode")
            {
                OnPropertyChanged("SwapMode");
                OnPropertyChanged("SwapModeColor");
            }

            if (e.PropertyName == "DigitalEncoderTotalResolution" ||
                e.PropertyName == "MotorRevolution")
            {
                OnPropertyChanged("DigitalEncoderChannelResolution");
                OnPropertyChanged("DigitalEncoderChannelResolutionColor");
                OnPropertyChanged("LinearDigitalEncoderChannelResolution");
                OnPropertyChanged("LinearDigitalEncoderChannelResolutionColor");
                OnPropertyChanged("DigitalEncoderTotalResolution");
                OnPropertyChanged("DigitalEncoderTotalResolutionColor");
            }

        }

        /// <summary>
        /// Unit changes alter the displayed conversions, so values are re-raised; skipped with no
        /// controller or a lost connection.
        /// </summary>
        void UnitsConverter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_myMC != null && !_myMC.ConnectionLost)
            {
                UpdateParameterValues();
            }
        }
        #endregion

        #region Commands

        public ICommand CheckSwapMode { get; private set; }
        /// <summary>
        /// Runs only if the first channel's node for this controller offers a polarity test that
        /// can run. The dialog is modal; after it closes, the first suggested value saved under
        /// DigEncoderWizardResult becomes the swap mode, which also recolors it. Any exception is
        /// shown through ShowError instead of propagating.
        /// </summary>
        public void OnCheckSwapMode(object arg)
        {
            try
            {
                MCLIB_NET.EncoderPolarityTest polarityTest 
                    = _myMC.OnlineInfo.Device.Instance.ChannelsGet()[0].
                    GetNodeByID(_myMC.OnlineInfo.NodeID).EncoderPolarityTest;
                if (polarityTest != null && polarityTest.CanTestRun())
                {
                    CheckEncoderPolarityWindow wind = new CheckEncoderPolarityWindow();
                    wind.Header = "Identify Encoder Polarity";
                    wind.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                    wind.Owner = System.Windows.Application.Current.MainWindow;
                    wind.ShowDialog();

                    ObservableCollection<MCSettings.Models.WizardResults> MyResults =
                        (ObservableCollection<MCSettings.Models.WizardResults>)_myMC.ConfigSaver.getSavedObject("DigEncoderWizardResult");
                    
                    if (MyResults != null && MyResults.Count > 0)
                        SwapMode = MyResults.ElementAt(0).SuggestedValue;
                }
                else
                {
                    MCManagerClass.ShowError("Unable to open wizard. The current Drive FW version does not support it.");
                }
            }
            catch (Exception e)
            {
                MCManagerClass.ShowError("Error checking polarity: " + e.Message);
            }
        }
        #endregion

        #region Helper Methods

        /// <summary>
        /// Unsubscribes before dropping the references, so the old settings objects no longer call
        /// into this instance.
        /// </summary>
        private void ResetLocalModelSettingsVariables()
        {
            if (_digitalEncoder != null)
                _digitalEncoder.PropertyChanged -= _settings_PropertyChanged;

            if (_digitalEncoderSynch != null)
                _digitalEncoderSynch.PropertyChanged -= _settings_PropertyChanged;

            _digitalEncoder = null;
            _digitalEncoderSynch = null;
        }

        /// <summary>
        /// Re-raises each value property so bindings re-read them; no stored value changes here.
        /// </summary>
        private void UpdateParameterValues()
        {
            OnPropertyChanged("IncrementalEncoderType");
            OnPropertyChanged("IncrementalEncoderTypeValues");
            OnPropertyChanged("SwapMode");
            OnPropertyChanged("SwapModeValues");
            OnPropertyChanged("DigitalEncoderChannelResolution");
            OnPropertyChanged("LinearDigitalEncoderChannelResolution");
            OnPropertyChanged("TotalResolutionUnits");
            OnPropertyChanged("DigitalEncoderTotalResolution");

            OnPropertyChanged("ActualPosition");
            OnPropertyChanged("PositionUnits");
        }

        private void UpdateVisibilities()
        {
            OnPropertyChanged("EncoderTypeVisibility");
            OnPropertyChanged("PolarityVisibility");
            OnPropertyChanged("ResolutionVisibility");

            OnPropertyChanged("PositionUnitsWarningVisibility");

            OnPropertyChanged("IsLinearMotor");
            OnPropertyChanged("IsRotaryMotor");
        }

        private void UpdateParameterColors()
        {
            OnPropertyChanged("IncrementalEncoderTypeColor");
            OnPropertyChanged("SwapModeColor");
            OnPropertyChanged("DigitalEncoderChannelResolutionColor");
            OnPropertyChanged("LinearDigitalEncoderChannelResolutionColor");
            OnPropertyChanged("DigitalEncoderTotalResolutionColor");
        }

        /// <summary>
        /// Subscribes to both the edited and the synchronized settings so a change in either
        /// recolors fields; a failure is shown as an error and keeps whatever was assigned before
        /// it.
        /// </summary>
        private void GetParameters()
        {
            try
            {
                _digitalEncoder = _myMC.ConfigHelper.SensorsSettings;
                _digitalEncoder.PropertyChanged += _settings_PropertyChanged;

                _digitalEncoderSynch = _myMC.ConfigHelperSync.SensorsSettings;
                _digitalEncoderSynch.PropertyChanged += _settings_PropertyChanged;

                AfterReadWriteParameters();


            }
            catch (Exception w)
            {
                MCManagerClass.ShowError(w.Message);
            }
        }

        /// <summary>
        /// Runs on the worker thread. It reads the object at index 0x6064, subindex 0, converts its
        /// 32-bit value to user position units, then polls it in a loop; if the object is not found
        /// the worker ends at once.
        /// </summary>
        private void WorkerDoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            MCObject myObj = _myMC.getObjectByIndex("0x6064", "0x0");

            if (myObj != null)
            {
                try
                {
                    // A failed read or conversion is swallowed, leaving the previous
                    // ActualPosition.
                    myObj = _myMC.readMCObjectFromNetwork(myObj);
                    ActualPosition = _myMC.UnitsConverter.positionNativeToUser(DataConverter.getNumericValue32(myObj.Value), PositionUnits).ToString();
                }
                catch (Exception ex) { }

                MCManager.Models.Timer myTimer = new MCManager.Models.Timer();
                uint UpadateInterval = 200;
                // The first tick is discarded; changeTick marks the time of the last read.
                myTimer.getTick();
                long changeTick = myTimer.getTick();
                while (true)
                {
                    // Checked on every pass, so cancellation takes effect within one sleep.
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        break;
                    }

                    long currentTick = myTimer.getTick();
                    double ellapsedMSec = myTimer.getEllapsedMilliseconds(changeTick, currentTick);

                    // After more than 200 ms since the last read, read again; otherwise sleep the
                    // remainder, so 50 ms elapsed gives a 150 ms sleep. In the sleep branch
                    // elapsed is at most 200, so the uint subtraction does not wrap.
                    if (ellapsedMSec > UpadateInterval)
                    {
                        try
                        {
                            myObj = _myMC.readMCObjectFromNetwork(myObj);
                            ActualPosition = _myMC.UnitsConverter.positionNativeToUser(DataConverter.getNumericValue32(myObj.Value), PositionUnits).ToString();
                        }
                        catch (Exception ex) { }
                        // Reset after the read, so each interval is measured from the end of one
                        // read to the next.
                        changeTick = myTimer.getTick();
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(Math.Max((int)(UpadateInterval - (uint)ellapsedMSec), 0));
                    }
                }
            }



        }

        #endregion
    }
}
