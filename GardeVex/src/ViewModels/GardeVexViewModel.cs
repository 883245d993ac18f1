/*
 * Drives a firmware update over CAN for a motion controller: OnLoad fills the device, channel and
 * baud-rate lists, and the user picks a .hex file and confirms. On confirmation, a
 * BackgroundWorker runs WorkerDoUpdate while a modal loading window is shown. The worker may close
 * the current controller connection, then opens the CAN channel, may send a reset, connects,
 * uploads the file and compares checksums before starting the MCU. It then closes the interface.
 * The worker reports progress and navigation through the UI dispatcher, and leaves its error flag
 * and message in fields for WorkerUpdateCompleted to show.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Telerik.Windows.Controls;
using Microsoft.Win32;

using CANbootloaderNetLib;
using MCManager.Models;
using MCManager.Views;
using MCManager.ViewModels;

using MCLIB_NET;
using System.Linq;
using System.ComponentModel;
using System.Windows.Threading;
using System.Threading;
using CommonServiceLocator;
using Microsoft.Practices.Prism.Regions;
using System.Windows;


namespace GardeVex.ViewModels
{
    public class GardeVexViewModel : ViewModelBase
    {
        #region Fields
        /// <summary>
        /// Driver codes used only between GetDeviceDriver and getCanInterface; a device name
        /// becomes one of these codes, then the code becomes an ECANInterface.
        /// </summary>
        const uint u32CPeakDriver = 11;
        const uint u32CKVaserDriver = 17;
        const uint u32CIXXATDriver = 18;

        /// <summary>
        /// These strings are both the texts shown in BaudRateValues and the case labels in
        /// getBaudRate, so a change here changes both sides together.
        /// </summary>
        const string sCBaudRate1M = "1 Mbps";
        const string sCBaudRate500K = "500 kbps";
        const string sCBaudRate250K = "250 kbps";
        const string sCBaudRate125K = "125 kbps";
        const string sCBaudRate100K = "100 kbps";
        const string sCBaudRate50K = "50 kbps";

        /// <summary>
        /// Set by the hosting view through SetMotionController; the worker reads it only to decide
        /// whether a live connection must be closed first.
        /// </summary>
        private MotionController _motionController = null;
        private string _sDevice;
        private ObservableCollection<string> _deviceValues;
        private string _sChannel;
        /// <summary>
        /// Maps a device friendly name to its channel indexes as strings ("0", "1", ...); the
        /// worker turns the selected one back into a number with Convert.ToInt32.
        /// </summary>
        private Dictionary<string, ObservableCollection<string>> _channelValues;
        private string _sBaudRate;
        private ObservableCollection<string> _baudRateValues;
        private string _sFileName;
        private string _sResultOperation;

        // Message box to show while uploading
        private LoadingWindow _loadingWindow;
        /// <summary>
        /// A new instance is made for each confirmed update; the worker updates its Message through
        /// the dispatcher, and WorkerUpdateCompleted closes it.
        /// </summary>
        private LoadingViewModel _loadingViewModel;

        // WORKER TO MANAGE BACKGROUND OPERATION
        private BackgroundWorker _bWorkerLoading;
        /// <summary>
        /// Written by the worker and read in WorkerUpdateCompleted; the first error recorded wins,
        /// because the close step writes only when no error is set yet.
        /// </summary>
        private bool _bErrorFound;
        private string _sErrorMessage;

        private bool _bIsConnectEnabled;
        private uint _nodeID;
        private bool _useNodeID;
        #endregion



        #region Constructor
        /// <summary>
        /// Empty constructor.
        /// </summary>
        public GardeVexViewModel()
            : base()
        {
            FileName = null;
            ResultOperation = null;
            // With UseNodeID false, the worker sends 0xFF as the bootloader node and bUseID false,
            // and the value 32 is not used.
            _nodeID = 32;
            _useNodeID = false;

            // Command initalization.
            this.SelectFileCommand = new DelegateCommand(new Action<object>(this.OnSelectFile));
            this.ConnectCommand = new DelegateCommand(new Action<object>(this.OnConnect));

            // Worker initialization.
            _bWorkerLoading = new BackgroundWorker();
            _bWorkerLoading.DoWork += new DoWorkEventHandler(WorkerDoUpdate);
            _bWorkerLoading.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerUpdateCompleted);


            if (_channelValues == null)
            {
                // Created once and never cleared, so OnLoad adds or overwrites entries by device
                // name and keeps names from earlier scans.
                _channelValues = new Dictionary<string, ObservableCollection<string>>();
            }
        }
        #endregion



        #region Properties
        /// <summary>
        /// Motion Controller associated to the view.
        /// </summary>
        public MotionController MotionController
        {
            get
            {
                return _motionController;
            }
            set
            {
                _motionController = value;
            }
        }

        /// <summary>
        /// Selected Device value.
        /// </summary>
        public string Device
        {
            get { return _sDevice; }
            set
            {
                _sDevice = value;
                OnPropertyChanged(() => this.Device);
                // Raising ChannelValues makes the bound channel list read its getter again, and
                // that getter resets Channel to the new device's first channel.
                OnPropertyChanged(() => this.ChannelValues);
            }
        }

        /// <summary>
        /// Device values.
        /// </summary>
        public ObservableCollection<string> DeviceValues
        {
            get { return _deviceValues; }
            set {
                _deviceValues = value;
                OnPropertyChanged(() => this.DeviceValues);
            }
        }

        /// <summary>
        /// Selected Channel value.
        /// </summary>
        public string Channel
        {
            get { return _sChannel; }
            set {
                _sChannel = value;
                OnPropertyChanged(() => this.Channel);
            }
        }

        /// <summary>
        /// Channel values.
        /// </summary>
        public ObservableCollection<string> ChannelValues
        {
            get { 
                // Indexing by _sDevice requires Device to be a key in _channelValues; a device
                // with no channels gets no entry in OnLoad. The "No devices detected" placeholder
                // is stored with a null value, so it returns null here.
                if (_channelValues != null && _sDevice != null && _channelValues[_sDevice] != null)
                {
                    // Reading the list also selects its first entry, so every device change resets
                    // Channel to "0". ElementAt(0) cannot hit an empty list because OnLoad stores
                    // only lists with at least one channel.
                    Channel = _channelValues[_sDevice].ElementAt(0);
                    return _channelValues[_sDevice];
                }
                return null;
            }
        }

        /// <summary>
        /// Selected BaudRate value.
        /// </summary>
        public string BaudRate
        {
            get { return _sBaudRate; }
            set
            {
                _sBaudRate = value;
                OnPropertyChanged(() => this.BaudRate);
            } 
        }

        /// <summary>
        /// BaudRate values.
        /// </summary>
        public ObservableCollection<string> BaudRateValues
        {
            get { return _baudRateValues; }
            set {
                _baudRateValues = value;
                OnPropertyChanged(() => this.BaudRateValues);
            }
        }

        /// <summary>
        /// Firmware file value.
        /// </summary>
        public string FileName
        {
            get { return _sFileName; }
            set {
                _sFileName = value;
                OnPropertyChanged(() => this.FileName);
            }
        }

        /// <summary>
        /// Result of the operation.
        /// </summary>
        public string ResultOperation
        {
            get { return _sResultOperation; }
            set { 
                _sResultOperation = value;
                OnPropertyChanged(() => this.ResultOperation);
            }
        }

        /// <summary>
        /// Sent as the bootloader node and as the reset target only when UseNodeID is true;
        /// otherwise a controller's own NetworkID may be used for the reset.
        /// </summary>
        public uint NodeID
        {
            get { return _nodeID; }
            set
            {
                _nodeID = value;
                OnPropertyChanged(() => this.NodeID);
            }
        }

        public bool UseNodeID
        {
            get { return _useNodeID; }
            set
            {
                _useNodeID = value;
                OnPropertyChanged(() => this.UseNodeID);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Initialization method for the loaded event.
        /// </summary>
        public void OnLoad()
        {
            // Rebuilds the device list on each call, scanning through the MCLIB_NET singleton and
            // keeping only names that GetDeviceDriver can map.
            _deviceValues = new ObservableCollection<string>();
            MCLIB_NET.MCLIB_NET.Instance.ScanDevices();

            System.Collections.Generic.List<Device> _devices = MCLIB_NET.MCLIB_NET.Instance.DevicesGet();

            foreach (Device d in _devices)
            {
                sDeviceInfo di = d.DeviceInfoGet();
                // This filter uses the same substrings and the same "virtual" exclusion as
                // GetDeviceDriver, so every listed device resolves to a driver; if one side
                // changes, the other must change too.
                if ((di.strFriendlyName.ToLowerInvariant().Contains("kvaser") && (!di.strFriendlyName.ToLowerInvariant().Contains("virtual"))) ||
                    di.strFriendlyName.ToLowerInvariant().Contains("pcan") ||
                    di.strFriendlyName.ToLowerInvariant().Contains("usb-to-can"))
                {
                    _deviceValues.Add(di.strFriendlyName);
                    var _channels = d.ChannelsGet();
                    if (_channels.Count > 0)
                    {
                        ObservableCollection<string> _chvalues = new ObservableCollection<string>();

                        for (int i = 0; i < _channels.Count; i++)
                        {
                            // Channels are listed by position, not by any name from the device, so
                            // channel "1" means the second entry of ChannelsGet.
                            _chvalues.Add(i.ToString());
                        }

                        _channelValues[di.strFriendlyName] = _chvalues;
                    }
                }
            }

            if (_deviceValues.Count > 0)
            {
                // Setting Device raises change events, and when ChannelValues is later read it
                // selects the first channel.
                Device = _deviceValues.ElementAt(0);
            }
            else
            {
                // The placeholder keeps the combo box non-empty. It matches no driver substring,
                // so a confirmed update with it selected fails in GetDeviceDriver with "Unable to
                // determine interface driver".
                _deviceValues.Add("No devices detected");
                Device = _deviceValues.ElementAt(0);
                _channelValues[Device] = null;
            }
            OnPropertyChanged(() => this.DeviceValues);
            OnPropertyChanged(() => this.ChannelValues);

            // BaudRateValues Init
            _baudRateValues = new ObservableCollection<string>();
            _baudRateValues.Add(sCBaudRate1M);
            _baudRateValues.Add(sCBaudRate500K);
            _baudRateValues.Add(sCBaudRate250K);
            _baudRateValues.Add(sCBaudRate125K);
            _baudRateValues.Add(sCBaudRate100K);
            _baudRateValues.Add(sCBaudRate50K);
            OnPropertyChanged(() => this.BaudRateValues);

            // The first entry, 1 Mbps, is the default bit rate.
            BaudRate = _baudRateValues.ElementAt(0);

            ResultOperation = null;
        }

        /// <summary>
        /// Define the command to open the firmware file.
        /// </summary>
        public DelegateCommand SelectFileCommand { get; set; }

        /// <summary>
        /// Method called when the firmware file selected is obtained.
        /// </summary>
        /// <param name="parameter">required by the interface. Not used.</param>
        private void OnSelectFile(object parameter)
        {
            try
            {
                // Instantiates an Open File Dialog box
                OpenFileDialog ofd = new OpenFileDialog();

                // Sets the expected extension
                ofd.DefaultExt = ".hex";
                // Sets the filter to certain file types 
                ofd.Filter = "Bootloader files (.hex)|*.hex|All files (*.*)|*.*";
                // ShowDialog returns bool?, so a cancel (false) or a null result leaves FileName
                // unchanged.
                if (ofd.ShowDialog() == true)
                {
                    FileName = ofd.FileName;
                }
            }
            catch (Exception ex)
            {
                MCManagerClass.ShowError(ex.Message);
            }
        }

        public DelegateCommand ConnectCommand { get; set; }

        private void OnConnect(object parameter)
        {
            // Both null and "" are rejected before the confirmation is shown, so the worker always
            // gets a non-empty path.
            if (FileName == null || FileName == "")
            {
                MCManagerClass.ShowError("No file selected!");
                return;
            }

            DialogParameters parameters = new DialogParameters()
            {
                Owner = System.Windows.Application.Current.MainWindow,
                Header = "Connect Bootloader",
                Content = "This will disconnect actual node and reset its firmware.\nContinue anyway?",
                OkButtonContent = "Yes",
                CancelButtonContent = "No"
            };

            // The update starts only from this Closed handler, after the user answers the
            // confirmation.
            parameters.Closed += OnClosedRead;
            RadWindow.Confirm(parameters);
        }

        private void OnClosedRead(object sender, WindowClosedEventArgs e)
        {
            // DialogResult is bool? and is true only for the "Yes" button; "No" or closing the
            // window does nothing.
            if ((e.DialogResult == true))
            {
                try
                {
                    // Open LoadingWindow
                    _bErrorFound = false;
                    // The flag and default message are reset before each run, so an error from an
                    // earlier attempt is not shown again.
                    _sErrorMessage = "Undefined error";
                    if (!_bWorkerLoading.IsBusy)
                    {
                        // The worker starts before _loadingViewModel is assigned. Its first use of
                        // the view model is marshalled with Dispatcher.Invoke, and the UI thread
                        // runs that only after this handler reaches ShowDialog, so by then the
                        // field is set.
                        _bWorkerLoading.RunWorkerAsync();
                    }
                    _loadingViewModel = new LoadingViewModel();
                    _loadingViewModel.IsBusy = true;
                    _loadingViewModel.Message = "Connecting to Motion Controller...";
                    _loadingWindow = new LoadingWindow();
                    _loadingWindow.Owner = System.Windows.Application.Current.MainWindow;
                    _loadingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    _loadingWindow.Header = "Please Wait";
                    _loadingWindow.ResizeMode = ResizeMode.NoResize;
                    _loadingWindow.CanMove = false;
                    _loadingWindow.setDataContext(_loadingViewModel);
                    // ShowDialog blocks here until WorkerUpdateCompleted calls OnClose on the
                    // loading view model.
                    _loadingWindow.ShowDialog();
                    
                }
                catch (Exception ex)
                {
                    MCManagerClass.ShowError(ex.Message);
                }
            }
        }
        

        /// <summary>
        /// A null or unlisted text falls to default and throws; the worker catches it and reports
        /// it as an error.
        /// </summary>
        private ECANBaudrate getBaudRate(string sBaudRate)
        {
            switch(sBaudRate)
            {
                case sCBaudRate1M:
                    return ECANBaudrate.CAN_BITRATE_1M;
                case sCBaudRate500K:
                    return ECANBaudrate.CAN_BITRATE_500K;
                case sCBaudRate250K:
                    return ECANBaudrate.CAN_BITRATE_250K;
                case sCBaudRate125K:
                    return ECANBaudrate.CAN_BITRATE_125K;
                case sCBaudRate100K:
                    return ECANBaudrate.CAN_BITRATE_100K;
                case sCBaudRate50K:
                    return ECANBaudrate.CAN_BITRATE_50K;
                default:
                    throw new Exception("BaudRate value not available");
            }
        }

        /// <summary>
        /// Turns a driver code from GetDeviceDriver into the library enum; any other code throws
        /// with the number in the message.
        /// </summary>
        private ECANInterface getCanInterface(uint u32Driver)
        {
            switch(u32Driver)
            {
                case u32CKVaserDriver:
                    return ECANInterface.CAN_KVASER;
                case u32CPeakDriver:
                    return ECANInterface.CAN_PEAK;
                case u32CIXXATDriver:
                    return ECANInterface.CAN_IXXAT;
                default:
                    throw new Exception("Interface driver not valid: " + u32Driver.ToString());
            }
        }

        /// <summary>
        /// The test order matters: a name with "kvaser" but also "virtual" skips the first branch
        /// and throws unless it also contains "pcan" or "usb-to-can".
        /// </summary>
        private uint GetDeviceDriver(string deviceName)
        {
            if (deviceName.ToLowerInvariant().Contains("kvaser") && (!deviceName.ToLowerInvariant().Contains("virtual")))
            {
                return u32CKVaserDriver;
            }
            else if (deviceName.ToLowerInvariant().Contains("pcan"))
            {
                return u32CPeakDriver;
            }
            else if (deviceName.ToLowerInvariant().Contains("usb-to-can"))
            {
                return u32CIXXATDriver;
            }
            else
                throw new Exception("Unable to determine interface driver");
        }

        /// <summary>
        /// Method to execute the firmware update in background.
        /// </summary>
        private void WorkerDoUpdate(object sender, DoWorkEventArgs e) 
        {
            // Set inside the dispatcher call, which Dispatcher.Invoke completes before returning,
            // so later steps on this thread see the new value.
            bool hasDisconnectedFromCurrentDrive = false;

            // Tracks whether the close step must run; it is set only after cblNetOpenCANInterface
            // returns.
            bool bCANInterfaceOpened = false;
            int iDevice = -1;
            try
            {
                // A successful run leaves "Firmware update successful"; any exception leaves the
                // value "".
                ResultOperation = "";
                cCANbootloaderNetLibBaseClass cbl = cCANbootloaderNetLibBaseClass.Instance;

                sBootloaderParameters sParams = new sBootloaderParameters();

                //default values as in application examples
                sParams.uiBootID = 0x308;
                sParams.uiEraseID = 0x30A;
                sParams.uiReadID = 0x309;
                sParams.uiWriteID = 0x30B;
                sParams.uiCheckSumID = 0x30C;
                sParams.uiRunID = 0x30D;
                // With UseNodeID false, the node is 0xFF and bUseID is false; with it true, the
                // chosen NodeID is sent.
                sParams.uiNodeID = _useNodeID ? _nodeID : 0xFF;
                sParams.bUseID = _useNodeID;
                sParams.ulBootloaderStartAddress = 0x054000; 
                sParams.ulBootloaderEndAddress = 0x0557FE;
                cbl.cblNetInitCANBootloader(ref sParams);

                // Device and BaudRate are resolved here, so a device with no known driver or an
                // unknown rate fails before any CAN traffic.
                ECANInterface canInterface = getCanInterface(GetDeviceDriver(Device));
                ECANBaudrate baudRate = getBaudRate(BaudRate);
                uint u32TimeOut = 10000;

                cMCUMemoryZone MemoryZone = new cMCUMemoryZone();
                MemoryZone.ulStartAddress = 0x00000000;
                // The code zone ends at the same address as ulBootloaderEndAddress; the config and
                // EEPROM zones are passed as null.
                MemoryZone.ulEndAddress = 0x0557FE;
                MemoryZone.iInstructionsxRow = 128;
                MemoryZone.iRowsxSector = 8;
                MemoryZone.iAddressesxInstruction = 2;
                MemoryZone.iBytesxInstruction = 4;

                cMCUMemoryZone ConfigMemoryZone = null;
                cMCUMemoryZone EEMemoryZone = null;

                // Stays null unless a live controller supplies its NetworkID or UseNodeID supplies
                // NodeID; while null, no software reset is sent.
                uint? nodeID = null;

                // Only a controller that is connected and not marked as lost is closed first;
                // otherwise the update goes straight to opening the CAN channel.
                if(_motionController != null && _motionController.OnlineInfo != null && _motionController.OnlineInfo.IsConnected && !_motionController.ConnectionLost)
                {
                    //disconnect from actual drive
                    // THIS WILL CAUSE AN EXCEPTION WHEN ACCESSING FROM SEPARATE THREAD
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                    {
                        _loadingViewModel.Message = "Disconnecting from actual motion controller...";
                        hasDisconnectedFromCurrentDrive = true;

                        try
                        {
                            // The NetworkID is read before closeController, so the reset can still
                            // target that node; errors from either call are ignored.
                            nodeID = (uint)(_motionController.NetworkID);
                            MCManagerClass.Instance.closeController(_motionController.OnlineInfo, _motionController.Type);
                        }
                        catch
                        { }
                    }));
                }


                if (hasDisconnectedFromCurrentDrive)
                {
                    // The 3-second pause comes after closing the live connection and before the
                    // bootloader opens the interface.
                    Thread.Sleep(3000);
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                    {
                        _loadingViewModel.Message = "Connecting to Motion Controller...";
                    }));
                }

                // Opens the selected channel with standard-format frames. iDevice is assigned by ref
                // and is used by every later call, including the close.
                cbl.cblNetOpenCANInterface(ECANFormat.STANDARD_FORMAT, canInterface, 0, Convert.ToInt32(Channel), baudRate, ref iDevice);
                bCANInterfaceOpened = true;

                try
                {
                    // An explicit NodeID takes precedence over the NetworkID taken from the closed
                    // controller.
                    if (_useNodeID)
                    {
                        nodeID = _nodeID;
                    }
                    if (nodeID != null)
                    {
                        // Any exception from the reset is ignored, and the 300 ms pause after it
                        // runs before the MCU connect.
                        cbl.cblNetSendSWReset(iDevice, (uint)nodeID);
                        Thread.Sleep(300);
                    }
                }
                catch
                { }

                // The connect waits up to the u32TimeOut value; the catch below turns a "-4" error
                // from this call into a timeout message.
                cbl.cblNetMCUConnect(iDevice, u32TimeOut, MemoryZone, ConfigMemoryZone, EEMemoryZone);

                // THIS WILL CAUSE AN EXCEPTION WHEN ACCESSING FROM SEPARATE THREAD
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                {
                    _loadingViewModel.Message = "Downloading new Firmware...";
                }));

                cbl.cblNetLoadHexFile(iDevice, FileName);
                cbl.cblNetUploadCode(iDevice, true, false, false);
                ulong hostChecksum = 0;
                // Both checksums come back by ref. If they differ, the exception skips
                // cblNetRunMCU and the success text, and the catch records the message.
                cbl.cblNetComputeHostChecksum(iDevice, ref hostChecksum);
                ulong mcuChecksum = 0;
                cbl.cblNetComputeMCUChecksum(iDevice, ref mcuChecksum);

                // The MCU is started only when the host and MCU checksums match; otherwise the update failed.
                if (hostChecksum == mcuChecksum)
                {
                    cbl.cblNetRunMCU(iDevice);
                }
                else
                {
                    throw new Exception("Firmware checksum error: the motion controller does not hold the file's code.");
                }

                ResultOperation = "Firmware update successful";
            }
            catch (Exception ex)
            {
                _bErrorFound = true;
                // Only these exact message texts get fixed wording; all others go through
                // ErrorManager formatting.
                if (ex.Message == "CANbootloaderNetLib. Error in cblNetMCUConnect: -4")
                {
                    _sErrorMessage = "Unable to connect to motion controller: Timeout.";
                }
                else if (ex.Message == "CANbootloaderNetLib. Error in cblNetUploadCode: -6")
                {
                    _sErrorMessage = "Critical Error during update";
                }
                else
                {
                    _sErrorMessage = ErrorManager.GetFormattedErrorMessage(ex.Message);
                }
            }

            try
            {
                if (bCANInterfaceOpened)
                {
                    // The 2-second wait before closing runs after both a successful and a failed
                    // update, but only if the channel was opened.
                    Thread.Sleep(2000);
                    cCANbootloaderNetLibBaseClass.Instance.cblNetCloseCANInterface(iDevice);
                }
            }
            catch (Exception ex)
            {
                // A close failure is reported only when the update itself succeeded; otherwise the
                // earlier message is kept.
                if (!_bErrorFound)
                {
                    _bErrorFound = true;
                    if (ex.Message == "MCLNETAPI. Error in cblNetCloseCANInterface: -2")
                    {
                        _sErrorMessage = "Unable to close CAN interface.\nIt is being used by another program or\nthe CAN device has been disconnected from the PC.";
                    }
                    else
                    {
                        _sErrorMessage = ErrorManager.GetFormattedErrorMessage(ex.Message);
                    }
                }
            }

            try
            {
                // Navigation to "OnlineStartView" happens only when a live connection was closed
                // earlier; any exception here is ignored.
                if (hasDisconnectedFromCurrentDrive)
                {
                    // THIS WILL CAUSE AN EXCEPTION WHEN ACCESSING FROM SEPARATE THREAD
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                    {
                        // The checks skip navigation when the application or its main window is
                        // gone or not loaded.
                        if (Application.Current != null && Application.Current.MainWindow != null && Application.Current.MainWindow.IsLoaded)
                        {
                            IRegionManager regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
                            regionManager.Regions["MainRegion"].RequestNavigate("OnlineStartView");
                        }
                    }));
                }

            }
            catch
            { }
        }


        private void WorkerUpdateCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // BackgroundWorker raises this event on the thread that started it, here the UI
            // thread; closing the loading view model ends the ShowDialog wait in OnClosedRead.
            _loadingViewModel.IsBusy = false;
            _loadingViewModel.OnClose(null);

            if (_bErrorFound)
            {

                // The message is shown only when an error was recorded; success is shown only
                // through ResultOperation.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                {
                    MCManagerClass.ShowError(_sErrorMessage);
                }));
            }
        }

        #endregion
    }
}
