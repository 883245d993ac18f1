using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using CommonServiceLocator;
using MCLIB_NET;
using MCManager;
using MCManager.Models;
using MCManager.Models.Chart;
using MCManager.ResourceNames;
using MCManager.ViewModels.ViewHelpers;
using MCSettings.Models;
using MCSettings.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;

namespace MCSettings.ViewModels
{
    public class SensorSinCosViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        #region fields

        private readonly IRegionManager _regionManager;

        private MotionController _myMC = null;

        private SettingsSensors _sinCosSensor = null;
        private SettingsSensors _sinCosSensorSynch = null;

        private string _actualPosition = null;
        BackgroundWorker _bWorkerActualPosition;

        BackgroundWorker _bWorkerTrajectoryCalc;

        private ObservableCollection<ColouredChartChannel> _sinCosChannels = null;
        private ColouredChartChannel _channelSinus = null;
        private ColouredChartChannel _channelCosinus = null;

        private bool _isCalibrating = false;

        #endregion

        #region constructor

        /// <summary>
        /// Default constructor
        /// </summary>
        public SensorSinCosViewModel()
        {
            // Resolved through the service locator, because this view model is built with the
            // default constructor.
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();

            // Starts with no settings objects. Properties that read them are usable only after
            // OnNavigatedTo has called GetParameters.
            ResetLocalModelSettingsVariables();

            CreateTrajectoryCommand = new DelegateCommand<object>(OnCreateTrajectory);
            AutoCalibrateSinCosCommand = new DelegateCommand<object>(OnAutoCalibrateSinCos);
            CheckSwapMode = new DelegateCommand<object>(OnCheckSwapMode);

            _bWorkerActualPosition = new BackgroundWorker();
            _bWorkerActualPosition.DoWork += new DoWorkEventHandler(WorkerActualPositionDoWork);
            _bWorkerActualPosition.WorkerSupportsCancellation = true;

            _bWorkerTrajectoryCalc = new BackgroundWorker();
            _bWorkerTrajectoryCalc.DoWork += new DoWorkEventHandler(WorkerTrajectoryCalcDoWork);
            _bWorkerTrajectoryCalc.WorkerSupportsCancellation = true;

            // The two channels are created once. Index 0 is the sine and index 1 is the cosine,
            // which is the order the trajectory worker relies on.
            createTrajectoryChannels();
        }

        #endregion

        #region databinding

        /// <summary>
        /// Visibility of the region Image with documentation section links
        /// </summary>
        public Visibility AreSectionLinksAvailable
        {
            get
            {
                if (!DocumentationLinks.AreSectionLinksAvailable)
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Current swap mode (editable field)
        /// </summary>
        public string SwapMode
        {
            get { return _sinCosSensor.DEncoderSwapMode; }
            set
            {
                _sinCosSensor.DEncoderSwapMode = value;
                OnPropertyChanged("SwapMode");
                OnPropertyChanged("SwapModeColor");
            }
        }

        #endregion

        #region databinding

        /// <summary>
        /// Brush for the backgroung color of the chart legend
        /// </summary>
        public Brush LegendBackground
        {
            get
            {
                // A new brush is created on each read, with opacity 0.7 over the configured
                // colour.
                SolidColorBrush _legendBackground = new SolidColorBrush();
                _legendBackground.Opacity = 0.7;
                _legendBackground.Color = (Color)ConfigParametersManager.Instance.GetValue("chart_overlay_background_color");
                return _legendBackground;
            }
        }

        #endregion

        #region databinding

        /// <summary>
        /// List of acceptable swap mode values
        /// </summary>
        public ObservableCollection<string> SwapModeValues
        {
            get { return _sinCosSensor.DEncoderSwapModeValues; }
        }

        /// <summary>
        /// Color of the swap mode selector (red if the value isn't the same of the Drive)
        /// </summary>
        public Brush SwapModeColor
        {
            get
            {
                if (_sinCosSensor.DEncoderSwapMode != _sinCosSensorSynch.DEncoderSwapMode)
                    return LayoutValues.ModifiedBrush;

                return LayoutValues.BaseBrush;
            }
        }

        #endregion

        #region databinding

        /// <summary>
        /// Preview image for the current section header
        /// </summary>
        public string HeaderImage
        {
            get 
            {
                return ImageConverter.Convert(null, null, "sincos_48.png", null) as string;
            }
        }

        /// <summary>
        /// Image for the calibrate button
        /// </summary>
        public string CalibrateImage
        {
            get
            {
                return ImageConverter.Convert(null, null, "sincos_calibrate_32.png", null) as string;
            }
        }

        /// <summary>
        /// Image for the check polarity button
        /// </summary>
        public string CheckImage
        {
            get
            {
                return ImageConverter.Convert(null, null, "magic_wand_32.png", null) as string;
            }
        }

        /// <summary>
        /// Image for the info button
        /// </summary>
        public string InfoImage
        {
            get
            {
                return ImageConverter.Convert(null, null, "info_32.png", null) as string;
            }
        }

        #endregion

        #region databinding

        /// <summary>
        /// Value true if the current section is available for the current FW, false otherwise
        /// </summary>
        public bool IsConfigurationEnabled
        {
            get
            {
                // All getters read through _myMC, so they are valid only after OnNavigatedTo has
                // set it.
                return _myMC.ConfigHelper.SensorsSettings.IsAvailableSinCosConfiguration;
            }
        }

        /// <summary>
        /// Value Visible if the current section isn't available for the current FW, Collapsed otherwise
        /// </summary>
        public Visibility UpdateFWMessageVisibility
        {
            get
            {
                if (!IsConfigurationEnabled)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Message to display if the current section isn't available for the current FW
        /// </summary>
        public string UpdateFWMessage
        {
            get
            {
                return $"This section is not available for the current drive version. " +
                    $"Please update the drive to the latest firmware version.";
            }
        }

        /// <summary>
        /// Value Visible if the current position units aren't Rotary Units , Collapsed otherwise
        /// </summary>
        public Visibility PositionUnitsWarningVisibility
        {
            get
            {
                // Visible whenever the drive's configuration warnings contain this message at
                // least once.
                if (_myMC.ConfigHelper.Warnings.Where(message => message.MessageContent == MessageContent.SinCosLinearUnitNeeded).Count() > 0)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            } 
        }

        /// <summary>
        /// Warning message to display if the current position units aren't Rotary Units
        /// </summary>
        public string PositionUnitsWarningMessage
        {
            get { return MessageContent.SinCosLinearUnitNeeded.GetLocalizedDescription(); }
        }

        /// <summary>
        /// Image for the Warning message to display if the current position units aren't Rotary Units
        /// </summary>
        public string PositionUnitsWarningImage
        {
            get { return DriveConfigurationMessage.GetSeverityImageFromMessageContent(MessageContent.SinCosLinearUnitNeeded); }
        }

        #endregion

        #region databinding

        /// <summary>
        /// Actual position as string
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

        /// <summary>
        /// Actual position units as string
        /// </summary>
        public string PositionUnits
        {
            get { return _myMC.UnitsConverter.PositionUnit; }
        }

        #endregion

        #region databinding

        /// <summary>
        /// Sinus offset (editable field)
        /// </summary>
        public string SinusOffset
        {
            get { return _sinCosSensor.SinusOffset; }
            set
            {
                // The text is parsed with the current culture and stored rounded to one decimal.
                // Unparsable text throws from the setter, so the binding keeps the old model
                // value. The setter then requests a chart redraw.
                _sinCosSensor.SinusOffset = Math.Round(Double.Parse(value), 1).ToString();
                OnPropertyChanged("SinusOffset");
                OnPropertyChanged("SinusOffsetColor");

                CreateTrajectoryCommand.Execute(null);
            }
        }

        /// <summary>
        /// Color of the sinus offset field (red if the value isn't the same of the Drive)
        /// </summary>
        public Brush SinusOffsetColor
        {
            get
            {
                if (_sinCosSensor.SinusOffset != _sinCosSensorSynch.SinusOffset)
                    return LayoutValues.ModifiedBrush;

                return LayoutValues.BaseBrush;
            }
        }

        /// <summary>
        /// Cosinus offset (editable field)
        /// </summary>
        public string CosinusOffset
        {
            get { return _sinCosSensor.CosinusOffset; }
            set
            {
                _sinCosSensor.CosinusOffset = Math.Round(Double.Parse(value), 1).ToString();
                OnPropertyChanged("CosinusOffset");
                OnPropertyChanged("CosinusOffsetColor");

                CreateTrajectoryCommand.Execute(null);
            }
        }

        /// <summary>
        /// Color of the cosinus offset field (red if the value isn't the same of the Drive)
        /// </summary>
        public Brush CosinusOffsetColor
        {
            get
            {
                if (_sinCosSensor.CosinusOffset != _sinCosSensorSynch.CosinusOffset)
                    return LayoutValues.ModifiedBrush;

                return LayoutValues.BaseBrush;
            }
        }

        #endregion

        #region databinding

        /// <summary>
        /// Sinus gain (editable field)
        /// </summary>
        public string SinusGain
        {
            get { return _sinCosSensor.SinusGain; }
            set
            {
                _sinCosSensor.SinusGain = Math.Round(Double.Parse(value), 1).ToString();
                OnPropertyChanged("SinusGain");
                OnPropertyChanged("SinusGainColor");

                CreateTrajectoryCommand.Execute(null);
            }
        }

        /// <summary>
        /// Color of the sinus gain field (red if the value isn't the same of the Drive)
        /// </summary>
        public Brush SinusGainColor
        {
            get
            {
                if (_sinCosSensor.SinusGain != _sinCosSensorSynch.SinusGain)
                    return LayoutValues.ModifiedBrush;

                return LayoutValues.BaseBrush;
            }
        }

        /// <summary>
        /// Cosinus gain (editable field)
        /// </summary>
        public string CosinusGain
        {
            get { return _sinCosSensor.CosinusGain; }
            set
            {
                _sinCosSensor.CosinusGain = Math.Round(Double.Parse(value), 1).ToString();
                OnPropertyChanged("CosinusGain");
                OnPropertyChanged("CosinusGainColor");

                CreateTrajectoryCommand.Execute(null);
            }
        }

        /// <summary>
        /// Color of the cosinus gain field (red if the value isn't the same of the Drive)
        /// </summary>
        public Brush CosinusGainColor
        {
            get
            {
                if (_sinCosSensor.CosinusGain != _sinCosSensorSynch.CosinusGain)
                    return LayoutValues.ModifiedBrush;

                return LayoutValues.BaseBrush;
            }
        }

        #endregion

        #region databinding

        /// <summary>
        /// Channels of the sinus and cosinus signals
        /// </summary>
        public ObservableCollection<ColouredChartChannel> Channels
        {
            get { return _sinCosChannels; }
            set
            {
                _sinCosChannels = value;
                OnPropertyChanged("Channels");
            }
        }

        #endregion

        #region databinding

        /// <summary>
        /// Visibility if the motor connected to the drive is linear, Collapsed otherwise
        /// </summary>
        public Visibility IsLinearMotor
        {
            get
            {
                if (!SettingsMotor.IsLinear(_myMC.ConfigHelper.MotorSettings.MotorType))
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
        }

        /// <summary>
        /// Visibility if the motor connected to the drive is Rotary, Collapsed otherwise
        /// </summary>
        public Visibility IsRotaryMotor
        {
            get
            {
                if (SettingsMotor.IsLinear(_myMC.ConfigHelper.MotorSettings.MotorType))
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
        }

        #endregion

        #region databinding

        /// <summary>
        /// Sinus cosinus multiplier factor value
        /// </summary>
        public string SinCosMultiplierFactor
        {
            get { return _sinCosSensor.SinCosMultiplierFactor; }
            set
            {
                // The multiplier feeds the total resolution, so both the total and its colour are
                // refreshed.
                _sinCosSensor.SinCosMultiplierFactor = value;
                OnPropertyChanged("SinCosMultiplierFactor");
                OnPropertyChanged("SinCosMultiplierFactorColor");

                OnPropertyChanged("TotalResolution");
                OnPropertyChanged("TotalResolutionColor");
            }
        }

        /// <summary>
        /// List of acceptable multiplier values
        /// </summary>
        public ObservableCollection<string> SinCosMultiplierFactorValues
        {
            get { return _sinCosSensor.SinCosMultiplierFactorValues; }
        }

        /// <summary>
        /// Color of the multiplier factor field (red if the value isn't the same of the Drive)
        /// </summary>
        public Brush SinCosMultiplierFactorColor
        {
            get
            {
                if (_sinCosSensor.SinCosMultiplierFactor != _sinCosSensorSynch.SinCosMultiplierFactor)
                    return LayoutValues.ModifiedBrush;

                return LayoutValues.BaseBrush;
            }
        }

        /// <summary>
        /// Sinus cosinus position resolution
        /// </summary>
        public decimal SinCosResolution
        {
            // Resolution per revolution is derived from the two stored integers rather than stored
            // directly. That lets fractional resolutions round-trip without floating-point loss.
            get { return ((decimal)_sinCosSensor.SinCosResolution / (decimal)_sinCosSensor.MotorRevolution); }
            set
            {
                // The scale of a decimal sits in byte 2 of its fourth GetBits element. Multiplying
                // by 4.0m adds one to it, so decimalPlaces is the scale of the entered value plus
                // one. For example, 2.5 has scale 1, so decimalPlaces is 2.
                int decimalPlaces = _sinCosSensor.CanUseMotorRevolutions ? BitConverter.GetBytes(decimal.GetBits(value * 4.0m)[3])[2] : 0;

                //UpdateMotorRevAndSenCosResFromPosRes (6+1)
                _sinCosSensor.SinCosResolution = (UInt32)Math.Round((value * (decimal)(Math.Max(1, Math.Pow(10, (double)decimalPlaces)))), 0);
                // This is never below 1, which keeps the division in the SinCosResolution getter
                // defined. When the sensor cannot use motor revolutions, decimalPlaces is 0, so
                // this is 1 and the value is rounded to a whole number of counts.
                _sinCosSensor.MotorRevolution = (UInt32)Math.Max(1, (UInt32)(Math.Pow(10, (double)decimalPlaces)));

                OnPropertyChanged("SinCosResolution");
                OnPropertyChanged("SinCosResolutionColor");

                OnPropertyChanged("LinearSinCosResolution");
                OnPropertyChanged("LinearSinCosResolutionColor");

                OnPropertyChanged("TotalResolution");
                OnPropertyChanged("TotalResolutionColor");
            }
        }

        /// <summary>
        /// Color of the cosinus signal resolution field (red if the value isn't the same of the Drive)
        /// </summary>
        public Brush SinCosResolutionColor
        {
            get
            {
                // Both stored integers must match the drive, because the same decimal can come
                // from different pairs. For example, 250/100 and 2500/1000 both give 2.5 but are
                // not equal here.
                if (_sinCosSensor.SinCosResolution != _sinCosSensorSynch.SinCosResolution || _sinCosSensor.MotorRevolution != _sinCosSensorSynch.MotorRevolution)
                    return LayoutValues.ModifiedBrush;

                return LayoutValues.BaseBrush;
            }
        }

        /// <summary>
        /// Linear sinus cosinus resolution
        /// </summary>
        public decimal LinearSinCosResolution
        {
            get
            {
                //dip110 (6.5)
                decimal linearResolution = SettingsSensors.GetLinearResolutionFromEncoderResolution(_myMC, SinCosResolution);
                return linearResolution;
            }
            set
            {
                //dip110 (6.5)
                SinCosResolution = SettingsSensors.GetEncoderResolutionFromLinearResolution(_myMC, value);

                OnPropertyChanged("LinearSinCosResolution");
                OnPropertyChanged("LinearSinCosResolutionColor");

                OnPropertyChanged("SinCosResolution");
                OnPropertyChanged("SinCosResolutionColor");

                OnPropertyChanged("TotalResolution");
                OnPropertyChanged("TotalResolutionColor");
            }
        }

        /// <summary>
        /// Color of the actual linear reference signal resolution field (red if the value isn't the same of the Drive)
        /// </summary>
        public Brush LinearSinCosResolutionColor
        {
            get
            {
                if (_sinCosSensor.SinCosResolution != _sinCosSensorSynch.SinCosResolution || _sinCosSensor.MotorRevolution != _sinCosSensorSynch.MotorRevolution)
                    return LayoutValues.ModifiedBrush;

                return LayoutValues.BaseBrush;
            }
        }

        /// <summary>
        /// Total sinus cosinus resolution units
        /// </summary>
        public string TotalResolutionUnits
        {
            get
            {
                //dip114 (6.9)
                if (!SettingsMotor.IsLinear(_myMC.ConfigHelper.MotorSettings.MotorType))
                    return "counts / revolution";
                else
                {
                    if (SettingsMotor.IsLinearBrushless(_myMC.ConfigHelper.MotorSettings.MotorType))
                        return "counts / magnetic pole pitch";
                    else
                        return "counts / stroke";
                }
            }
        }

        /// <summary>
        /// Total sinus cosinus resolution
        /// </summary>
        public decimal TotalResolution
        {
            get
            {
                //dip114 (6.9)
                decimal totalResolution;
                try
                {
                    // Total resolution is the per-revolution resolution times the multiplier. For
                    // example, 2.5 × 4 = 10.000. A multiplier string that does not parse as ushort
                    // yields 0 instead of throwing in a binding getter.
                    totalResolution = Math.Round(this.SinCosResolution * (ushort.Parse(this.SinCosMultiplierFactor)), 3);
                }
                catch
                {
                    totalResolution = 0;
                }
                return totalResolution;
            }
        }

        /// <summary>
        /// Color of the total reference signal resolution field (red if the value isn't the same of the Drive)
        /// </summary>
        public Brush TotalResolutionColor
        {
            get
            {
                if ((_sinCosSensor.SinCosResolution != _sinCosSensorSynch.SinCosResolution) ||
                    (_sinCosSensor.SinCosMultiplierFactor != _sinCosSensorSynch.SinCosMultiplierFactor) ||
                    (_sinCosSensor.MotorRevolution != _sinCosSensorSynch.MotorRevolution))
                    return LayoutValues.ModifiedBrush;

                return LayoutValues.BaseBrush;
            }
        }

        #endregion

        #region databinding

        /// <summary>
        /// Visibility based on if the CanConfigureDigitalEncoderPolarity of the HComonConfigurationHelper is true or not.
        /// </summary>
        public Visibility PolarityVisibility
        {
            get
            {
                if (!_myMC.ConfigHelper.SensorsSettings.CanConfigureDigitalEncoderPolarity)
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
        }

        #endregion

        #region navigationAware

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Nothing is loaded without an ID, so the page keeps no drive until one is passed.
            if (navigationContext.Parameters["ID"] != null)
            {
                string ID = navigationContext.Parameters["ID"];

                //update the MCManager CurrentDriveInfo to be the drive selected by the user  
                MCManagerClass.Instance.CurrentDriveInfo.Name = ID;

                this._myMC = MCManagerClass.Instance.getOnlineMCByName(ID);

                //add a delegate so that units' changes are reflected in the UI
                this._myMC.UnitsConverter.PropertyChanged -= UnitsConverter_PropertyChanged;
                this._myMC.UnitsConverter.PropertyChanged += UnitsConverter_PropertyChanged;

                // GetParameters must run before anything that reads _sinCosSensor or
                // _sinCosSensorSynch, because every value and colour getter dereferences them.
                GetParameters();

                //add a delegate for Toolbar to update the layout of this section upon read/write/menu actions
                Toolbar.Instance.AfterReadParametersDelegate = new AfterReadParametersDelegate(AfterReadWriteParameters);
                Toolbar.Instance.AfterWriteParametersDelegate = new AfterWriteParametersDelegate(AfterReadWriteParameters);

                //update the classes fields from the MCManager division dictionaries
                CategoryHelper.UpdateModelsFromDictionaryFromCategory(Category.SinCosEncoder, _myMC);

                AfterReadWriteParameters();

                //start worker process to refresh the actual position
                if (!_bWorkerActualPosition.IsBusy)
                    _bWorkerActualPosition.RunWorkerAsync();

                //attach close setting delegate
                _myMC.addCloseSettingDelegate(OnCloseSetting);
            }
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            if (_myMC != null)
            {
                if (!_myMC.ConnectionLost)
                {
                    //Update the classes fields to the MCManager division dictionaries
                    CategoryHelper.UpdateDictionaryFromApplicationModelFromCategory(Category.SinCosEncoder, _myMC);
                    Tree.Instance.UpdateNodeNotSyncImageVisibility(CategoryHelper.GetNodeCategoryPath(Category.SinCosEncoder, _myMC), _myMC);
                }
                
                this._myMC.UnitsConverter.PropertyChanged -= UnitsConverter_PropertyChanged;
            }

            //remove delegate for Toolbar from updating the layout of this section upon read/write/menu actions
            Toolbar.Instance.AfterReadParametersDelegate = null;
            Toolbar.Instance.AfterWriteParametersDelegate = null;

            // This unsubscribes from both settings objects, so this page stops reacting to changes
            // made elsewhere once it is left.
            ResetLocalModelSettingsVariables();

            //cancel worker to refresh the actual position
            if(_bWorkerActualPosition.WorkerSupportsCancellation)
            {
                _bWorkerActualPosition.CancelAsync();
            }

            if (_myMC != null)
                _myMC.removeCloseSettingDelegate(OnCloseSetting);
        }

        #endregion

        #region IRegionMemberLifetime

        /// <summary>
        /// False makes the region drop this view model on navigation away, so each visit builds a
        /// new instance with new workers.
        /// </summary>
        public bool KeepAlive => false;

        #endregion

        #region close

        private void OnCloseSetting()
        {
            //cancel worker to recalculate actual position
            if (_bWorkerActualPosition.WorkerSupportsCancellation)
            {
                _bWorkerActualPosition.CancelAsync();
            }

            // Gives the position worker a moment to see the cancellation request before the close
            // continues.
            System.Threading.Thread.Sleep(100);
        }

        #endregion

        #region aux

        /// <summary>
        /// Updates all datagrid values and visibilities
        /// </summary>
        private void AfterReadWriteParameters()
        {
            UpdateParameterValues();
            UpdateVisibilities();
            UpdateParameterColors();
        }

        /// <summary>
        /// Callback function to be called when the user changes a SettingSensors value through the UI
        /// </summary>
        /// <param name="sender">The SettingSensors object that emitted the event</param>
        /// <param name="e">PropertyChanged event argument (one of the SettingSensors fields)</param>
        private void _settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Relies on the naming rule that each bound property X has a colour property "X" +
            // "Color". The blocks below cover properties whose bound names differ from the model's
            // names or that feed derived values.
            OnPropertyChanged(e.PropertyName);
            OnPropertyChanged(e.PropertyName + "Color");

            if (e.PropertyName == "DEncoderSwapMode")
            {
                OnPropertyChanged("SwapMode");
                OnPropertyChanged("SwapModeColor");
            }
            if (e.PropertyName == "SinCosMultiplierFactor")
            {
                OnPropertyChanged("TotalResolution");
                OnPropertyChanged("TotalResolutionColor");
            }
            
            // Either stored integer changes the resolution, the linear resolution and the total
            // resolution.
            if (e.PropertyName == "SinCosResolution" || e.PropertyName == "MotorRevolution")
            {
                OnPropertyChanged("SinCosResolution");
                OnPropertyChanged("SinCosResolutionColor");

                OnPropertyChanged("LinearSinCosResolution");
                OnPropertyChanged("LinearSinCosResolutionColor");

                OnPropertyChanged("TotalResolution");
                OnPropertyChanged("TotalResolutionColor");
            }
        }
                
        #endregion

        #region event handlers

        private void UnitsConverter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            //update layout only if the drive is still online
            if (_myMC != null)
            {
                if (!_myMC.ConnectionLost)
                {
                    UpdateParameterValues();
                }
            }
        }
                
        #endregion

        #region commands

        #region checkSwapMode

        public ICommand CheckSwapMode { get; private set; }

        public void OnCheckSwapMode(object arg)
        {
            try
            {
                //Get wizard for the selected category
                var wiz = this._myMC.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(_myMC.OnlineInfo.NodeID).EncoderPolarityTest;

                //Check if the wizard can be run
                if (wiz != null && wiz.CanTestRun())
                {
                    //Wizard window initialization
                    var window = new CheckEncoderPolarityWindow();

                    window.Header = "Identify SinCos Encoder Polarity";
                    window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    window.Owner = Application.Current.MainWindow;

                    window.ShowDialog();

                    //Obtain data from the wizard result if it wasn't cancelled
                    ObservableCollection<WizardResults> wizardResults = (ObservableCollection<WizardResults>)this._myMC.ConfigSaver.getSavedObject("DigEncoderWizardResult");
                    if (wizardResults != null && wizardResults.Count > 0)
                    {
                        // Setting SwapMode marks the local value first. The synchronized copy is
                        // updated only from the value the drive confirms after the write.
                        this.SwapMode = wizardResults.ElementAt(0).SuggestedValue;
                        //dip110 (6.5)
                        MCObject mcObjectSwapMode = this._myMC.getObjectByIndex("0x2311", "0x00");
                        if (mcObjectSwapMode != null)
                        {
                            mcObjectSwapMode.Value = SettingsSensors.GetValueFromEncoderSwap(this.SwapMode);
                            // The write is confirmed, and the synced value is read back as U8 and
                            // converted back to the swap text, so the colour compares against the
                            // drive's real state.
                            var swapMode = DataConverter.getNumericValueU8(this._myMC.writeMCObjectToNetworkConfirmed(mcObjectSwapMode).Object.SyncValue);
                            this._sinCosSensorSynch.DEncoderSwapMode = SettingsSensors.GetEncoderSwapFromValue(swapMode);

                            OnPropertyChanged("SwapModeColor");
                        }
                    }
                }
                else
                {
                    MCManagerClass.ShowError($"Unable to open wizard. The current Drive FW version does not support it.");
                }
            }
            catch (Exception e)
            {
                MCManagerClass.ShowError($"Error running wizard: " + e.Message);
            }
        }

        #endregion

        #region auto calibrate SinCos

        public ICommand AutoCalibrateSinCosCommand { get; private set; }

        public void OnAutoCalibrateSinCos(object arg)
        {
            // While this flag is set, OnCreateTrajectory ignores requests, so the four setter
            // calls below do not start overlapping chart recalculations.
            _isCalibrating = true;

            //Run ID SinCos getting the corresponding object from the Wizards dictionary
            try
            {
                //Get wizard for the selected category
                var wiz = this._myMC.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(_myMC.OnlineInfo.NodeID).SinCosCalibrationTest;

                //Check if the wizard can be run
                if (wiz != null && wiz.CanTestRun())
                {
                    //Wizard window initialization
                    var window = new CalibrateSinCosWindow();

                    window.Header = "SinCos Calibration Test";
                    window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    window.Owner = Application.Current.MainWindow;

                    window.ShowDialog();

                    //Obtain data from the wizard result if it wasn't cancelled
                    ObservableCollection<WizardResults> wizardResults = (ObservableCollection<WizardResults>)this._myMC.ConfigSaver.getSavedObject("AutoCalibrateSinCosWizardResults");
                    if (wizardResults != null && wizardResults.Count > 0)
                    {
                        // Results are read by position: gain sine, gain cosine, offset sine,
                        // offset cosine. Fewer than four entries make ElementAt throw, and the
                        // catch below reports it. These setters also request a chart redraw, but
                        // _isCalibrating suppresses it until the end of the method.
                        this.SinusGain = wizardResults.ElementAt(0).SuggestedValue;
                        this.CosinusGain = wizardResults.ElementAt(1).SuggestedValue;
                        this.SinusOffset = wizardResults.ElementAt(2).SuggestedValue;
                        this.CosinusOffset = wizardResults.ElementAt(3).SuggestedValue;

                        MCObject mcSinusGain = this._myMC.getObjectByIndex("0x2352", "0x01");
                        MCObject mcCosinusGain = this._myMC.getObjectByIndex("0x2352", "0x02");
                        MCObject mcSinusOffset = this._myMC.getObjectByIndex("0x2351", "0x01");
                        MCObject mcCosinusOffset = this._myMC.getObjectByIndex("0x2351", "0x02");

                        if (mcSinusOffset != null)
                        {
                            // The percentage is scaled onto the full U16 range. For example, 50.0
                            // becomes round(50 × 65535 / 100) = 32768.
                            mcSinusOffset.Value = Math.Round(Double.Parse(this.SinusOffset) * ushort.MaxValue / 100, 0).ToString();
                            var sinusOffset = DataConverter.getNumericValueU16(this._myMC.writeMCObjectToNetworkConfirmed(mcSinusOffset).Object.SyncValue);
                            // The value confirmed by the drive is turned back into a percentage
                            // with one decimal. For example, 32768 × 1000 / 65535 ≈ 500.008, which
                            // rounds to 500 and divides to 50. The synchronized copy therefore
                            // reflects what the drive actually holds, so the field colour clears
                            // only if the drive accepted the value.
                            this._sinCosSensorSynch.SinusOffset = (Math.Round(sinusOffset * 1000.0 / ushort.MaxValue, 0) / 10).ToString();

                            OnPropertyChanged("SinusOffsetColor");
                        }

                        if (mcCosinusOffset != null)
                        {
                            mcCosinusOffset.Value = Math.Round(Double.Parse(this.CosinusOffset) * ushort.MaxValue / 100, 0).ToString();
                            var cosinusOffset = DataConverter.getNumericValueU16(this._myMC.writeMCObjectToNetworkConfirmed(mcCosinusOffset).Object.SyncValue);
                            this._sinCosSensorSynch.CosinusOffset = (Math.Round(cosinusOffset * 1000.0 / ushort.MaxValue, 0) / 10).ToString();

                            OnPropertyChanged("CosinusOffsetColor");
                        }

                        if (mcSinusGain != null)
                        {
                            mcSinusGain.Value = Math.Round(Double.Parse(this.SinusGain) * ushort.MaxValue / 100, 0).ToString();
                            var sinusGain = DataConverter.getNumericValueU16(this._myMC.writeMCObjectToNetworkConfirmed(mcSinusGain).Object.SyncValue);
                            this._sinCosSensorSynch.SinusGain = (Math.Round(sinusGain * 1000.0 / ushort.MaxValue, 0) / 10).ToString();

                            OnPropertyChanged("SinusGainColor");
                        }

                        if (mcCosinusGain != null)
                        {
                            mcCosinusGain.Value = Math.Round(Double.Parse(this.CosinusGain) * ushort.MaxValue / 100, 0).ToString();
                            var cosinusGain = DataConverter.getNumericValueU16(this._myMC.writeMCObjectToNetworkConfirmed(mcCosinusGain).Object.SyncValue);
                            this._sinCosSensorSynch.CosinusGain = (Math.Round(cosinusGain * 1000.0 / ushort.MaxValue, 0) / 10).ToString();

                            OnPropertyChanged("CosinusGainColor");
                        }
                    }
                }
                else
                {
                    MCManagerClass.ShowError($"Unable to open wizard. The current Drive FW version does not support it.");
                }
            }
            catch (Exception e)
            {
                MCManagerClass.ShowError($"Error calibrating SinCos: " + e.Message);
            }            

            // The flag is cleared even after an error, because the catch does not rethrow. A
            // single redraw then reflects the final values.
            _isCalibrating = false;
            CreateTrajectoryCommand.Execute(null);
        }

        #endregion

        #region create Trajectory

        /// <summary>
        /// Recalculates the sinus and cosinus signals shown in the chart
        /// </summary>
        public ICommand CreateTrajectoryCommand { get; private set; }

        public void OnCreateTrajectory(object arg)
        {
            if (!_isCalibrating)
            {
                //launch event
                if (!_bWorkerTrajectoryCalc.IsBusy)
                {
                    // If a calculation is already running, this request is dropped rather than
                    // queued. An edit made during a redraw is drawn only on the next request.
                    _bWorkerTrajectoryCalc.RunWorkerAsync();
                }
            }            
        }

        #endregion

        #endregion

        #region auxiliar methods

        /// <summary>
        /// Resets the local fields to null
        /// </summary>
        private void ResetLocalModelSettingsVariables()
        {
            //remove delegate to update layout on data change
            if (_sinCosSensor != null)
                _sinCosSensor.PropertyChanged -= _settings_PropertyChanged;
            // Both the edited and the synchronized objects were subscribed in GetParameters, so
            // both are detached here.
            if (_sinCosSensorSynch != null)
                _sinCosSensorSynch.PropertyChanged -= _settings_PropertyChanged;

            _sinCosSensor = null;
            _sinCosSensorSynch = null;
        }

        /// <summary>
        /// Updates all datagrid values
        /// </summary>
        private void UpdateParameterValues()
        {
            OnPropertyChanged("SwapMode");
            OnPropertyChanged("SwapModeValues");

            OnPropertyChanged("ActualPosition");
            OnPropertyChanged("PositionUnits");

            OnPropertyChanged("SinusOffset");
            OnPropertyChanged("CosinusOffset");

            OnPropertyChanged("SinusGain");
            OnPropertyChanged("CosinusGain");

            OnPropertyChanged("Channels");

            OnPropertyChanged("IsLinearMotor");
            OnPropertyChanged("IsRotaryMotor");

            OnPropertyChanged("SinCosMultiplierFactor");
            OnPropertyChanged("SinCosMultiplierFactorValues");
            OnPropertyChanged("SinCosResolution");
            OnPropertyChanged("LinearSinCosResolution");
            OnPropertyChanged("TotalResolutionUnits");
            OnPropertyChanged("TotalResolution");
        }

        /// <summary>
        /// Updates all datagrid visibilities
        /// </summary>
        private void UpdateVisibilities()
        {
            OnPropertyChanged("IsConfigurationEnabled");
            OnPropertyChanged("UpdateFWMessageVisibility");

            OnPropertyChanged("PositionUnitsWarningVisibility");

            OnPropertyChanged("PolarityVisibility");
        }

        /// <summary>
        /// Updates all datagrid values colors
        /// </summary>
        private void UpdateParameterColors()
        {
            OnPropertyChanged("SinusOffsetColor");
            OnPropertyChanged("CosinusOffsetColor");
            // These names have no matching property on this page, so raising them has no effect on
            // its bindings.
            OnPropertyChanged("ReferenceOffsetColor");

            OnPropertyChanged("SinusGainColor");
            OnPropertyChanged("CosinusGainColor");
            OnPropertyChanged("ReferenceGainColor");

            OnPropertyChanged("SinCosResolutionColor");
            OnPropertyChanged("LinearSinCosResolutionColor");
            OnPropertyChanged("SinCosMultiplierFactorColor");
            OnPropertyChanged("TotalResolutionColor");

            OnPropertyChanged("SwapModeColor");
        }

        /// <summary>
        /// Get the Sensors parameters from the MC and setup the SettingSensor this class fields 
        /// </summary>
        private void GetParameters()
        {
            try
            {
                //Save the SensorsSettings reference from the _myMC Sensors Parameters to maintain the PropertyChanged UI interaction
                _sinCosSensor = _myMC.ConfigHelper.SensorsSettings;
                //add a delegate so that drop down changes are reflected in the parameters to write to the drive but also the entire UI updated accordingly
                _sinCosSensor.PropertyChanged += _settings_PropertyChanged;

                //Save the SensorsSettings reference of the synchronized parameters
                _sinCosSensorSynch = _myMC.ConfigHelperSync.SensorsSettings;
                _sinCosSensorSynch.PropertyChanged += _settings_PropertyChanged;

                // Any exception while taking the references is shown to the user rather than
                // stopping navigation.
                AfterReadWriteParameters();
            }
            catch (Exception e)
            {
                MCManagerClass.ShowError(e.Message);
            }
        }

        void WorkerActualPositionDoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            // If the object is not found, the worker returns at once and the position is never
            // refreshed.
            MCObject mcObj = _myMC.getObjectByIndex("0x6064", "0x0");

            if (mcObj != null)
            {
                try
                {
                    // One read is made immediately so the value appears without waiting a full
                    // period.
                    mcObj = _myMC.readMCObjectFromNetwork(mcObj);
                    // This is set from the worker thread. The setter raises PropertyChanged, and
                    // WPF marshals that for simple property bindings.
                    ActualPosition = _myMC.UnitsConverter.positionNativeToUser(DataConverter.getNumericValue32(mcObj.Value), PositionUnits).ToString();
                }
                catch (Exception)
                {

                }

                //update actual position each 200 ms
                Timer timer = new Timer();
                UInt32 UpdatePeriod = 200; 
                // The first tick is discarded. The baseline is taken from the second call.
                timer.getTick();
                Int64 lastTick = timer.getTick();

                // The loop ends only through cancellation. It is checked every iteration, and the
                // sleep below waits at most one period.
                while (true)
                {
                    //cancel worker process
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }

                    Int64 ActualTick = timer.getTick();
                    double ellapsedTime = timer.getEllapsedMilliseconds(lastTick, ActualTick);

                    if (ellapsedTime > UpdatePeriod)
                    {
                        try
                        {
                            mcObj = _myMC.readMCObjectFromNetwork(mcObj);
                            ActualPosition = _myMC.UnitsConverter.positionNativeToUser(DataConverter.getNumericValue32(mcObj.Value), PositionUnits).ToString();
                        }
                        catch (Exception)
                        {

                        }

                        lastTick = timer.getTick();
                    }
                    else
                    {
                        // Sleeps for the rest of the 200 ms period. The elapsed time here is at
                        // most the period, so the argument is never negative.
                        System.Threading.Thread.Sleep(Math.Max((int)(UpdatePeriod - (UInt32)ellapsedTime), 0));
                    }
                }
            }
        }

        void WorkerTrajectoryCalcDoWork(object sender, DoWorkEventArgs e)
        {
            // Point counts are captured before new points are added. The new curve is appended and
            // only this many old points are then removed from the front, so the chart never goes
            // empty between the two steps.
            int numberOfPointsToRemoveFromChannel1 = _sinCosChannels[0].ChartPoints.Count;
            int numberOfPointsToRemoveFromChannel2 = _sinCosChannels[1].ChartPoints.Count;

            //Add trajectory points to the charts
            try
            {
                var sinusPoints = new RadObservableCollection<ChartPoint>();
                var cosinusPoints = new RadObservableCollection<ChartPoint>();

                double amplitude = 1;

                int pointsQuantity = 100;

                double positionDeltaRatio = amplitude / pointsQuantity;

                double position = 0; //position ratio 0 to 1
                double positionMM = 00; //position in mm to plot in the figure

                // One signal period is sampled in steps of 1/100.
                while (position < amplitude)
                {
                    double signalPositionRad = 2 * Math.PI * position;
                    // Values are stored with the current culture's separator, so commas are turned
                    // into dots before parsing with the invariant culture. An offset of 50 centres
                    // the curve on 0 (50 × 2 − 100), and the gain is the amplitude.
                    double sin = Convert.ToDouble(this.SinusOffset.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture) * 2 - 100 + Convert.ToDouble(this.SinusGain.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture) * Math.Sin(signalPositionRad);
                    double cos = Convert.ToDouble(this.CosinusOffset.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture) * 2 - 100 + Convert.ToDouble(this.CosinusGain.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture) * Math.Cos(signalPositionRad);

                    // The x value maps the 0..1000 range onto 0..360 degrees. For example,
                    // positionMM 500 plots at 180.
                    sinusPoints.Add(new ChartPoint(positionMM * 360 / 1000, sin));
                    cosinusPoints.Add(new ChartPoint(positionMM * 360 / 1000, cos));

                    position = position + positionDeltaRatio;
                    positionMM = positionMM + positionDeltaRatio * 1000;
                }

                // ChartPoints are bound to the chart, so they are changed only on the UI thread,
                // while the points are built on the worker thread.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                    () =>
                    {
                        _sinCosChannels.ElementAt(0).ChartPoints.AddRange(sinusPoints);
                        _sinCosChannels.ElementAt(1).ChartPoints.AddRange(cosinusPoints);

                        OnPropertyChanged("Channels");
                    }
                    ));
            }
            catch (Exception eX)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                    () =>
                    {
                        MCManagerClass.ShowError(eX.Message);
                    }
                    ));
            }

            // This runs even when the calculation failed, so the old curve is removed in that case
            // too.
            RemovePreviousChartPoints(numberOfPointsToRemoveFromChannel1, numberOfPointsToRemoveFromChannel2);
        }

        private void RemovePreviousChartPoints(int numberOfPointsToRemoveFromChannel1, int numberOfPointsToRemoveFromChannel2)
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                () =>
                {
                    for (int i = 0; i < numberOfPointsToRemoveFromChannel1; i++)
                    {
                        if (_sinCosChannels[0].ChartPoints.Count > 0)
                            _sinCosChannels[0].ChartPoints.RemoveAt(0);
                    }

                    for (int i = 0; i < numberOfPointsToRemoveFromChannel2; i++)
                    {
                        if (_sinCosChannels[1].ChartPoints.Count > 0)
                            _sinCosChannels[1].ChartPoints.RemoveAt(0);
                    }
                }
                ));
        }

        private void createTrajectoryChannels()
        {
            _sinCosChannels = new ObservableCollection<ColouredChartChannel>();

            // The sine channel colour comes from configuration, and the cosine channel uses a
            // fixed colour.
            _channelSinus = new ColouredChartChannel(new SolidColorBrush((Color)ConfigParametersManager.Instance.GetValue("quick_test_color")));
            _sinCosChannels.Add(_channelSinus);

            _channelCosinus = new ColouredChartChannel(new SolidColorBrush(Colors.CornflowerBlue));
            _sinCosChannels.Add(_channelCosinus);
        }

        private void clearTrajectoryChannels()
        {
            // Channels whose point collection is null are skipped.
            foreach (var c in _sinCosChannels)
            {
                if (c.ChartPoints != null)
                {
                    c.ChartPoints.Clear();
                }
            }
        }

        #endregion
    }
}
