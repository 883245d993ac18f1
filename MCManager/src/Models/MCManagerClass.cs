using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using MCLIB_NET;
using Telerik.Windows.Controls;

namespace MCManager.Models
{
    /// <summary>
    /// The program's drives: those online on the network and those opened from files, and the
    /// drive the user works on now.
    /// </summary>
    public partial class MCManagerClass
    {
        private static readonly MCManagerClass _instance = new MCManagerClass();
        private static readonly Dictionary<UInt32, MotionControllerType> _typesByProductCode = new Dictionary<UInt32, MotionControllerType>
        {
            { 14403, MotionControllerType.MC7X }, { 14402, MotionControllerType.DigitalIN4P }, { 25, MotionControllerType.Jallanex }
        };
        private Brush _scopeDotBrush;

        private MCManagerClass()
        {
            OnlineMControllers = new List<MotionController>();
            OfflineMControllers = new List<MotionController>();
            CurrentDriveInfo = new DriveInfo();
        }

        public static MCManagerClass Instance
        {
            get { return _instance; }
        }

        public List<MotionController> OnlineMControllers { get; private set; }
        public List<MotionController> OfflineMControllers { get; private set; }
        public DriveInfo CurrentDriveInfo { get; private set; }
        public bool IsApplicationClosing { get; set; }

        /// <summary>
        /// Brush of the sample dots on the scope charts; transparent hides them.
        /// </summary>
        public Brush ScopeDotBrush
        {
            get
            {
                if (_scopeDotBrush == null)
                {
                    _scopeDotBrush = Brushes.LightGray;
                }
                return _scopeDotBrush;
            }
            set { _scopeDotBrush = value; }
        }

        /// <summary>
        /// The online drive with this name, or null.
        /// </summary>
        public MotionController getOnlineMCByName(String sName)
        {
            return OnlineMControllers.Find(mc => mc.Name == sName);
        }

        /// <summary>
        /// The drive opened from a file with this name, or null.
        /// </summary>
        public MotionController getOfflineMCByName(String sName)
        {
            return OfflineMControllers.Find(mc => mc.Name == sName);
        }

        #region Drives
        /// <summary>
        /// Finds the drives on the channel and adds one online drive per node not yet connected
        /// ("Drive" and the node ID); the first of them becomes the current drive.
        /// </summary>
        public List<MotionController> connectControllers()
        {
            MCLIB_NET.MCLIB_NET.Instance.ScanDevices();
            List<Device> devices = MCLIB_NET.MCLIB_NET.Instance.DevicesGet();
            List<MotionController> connected = new List<MotionController>();
            for (int iDevice = 0; iDevice < devices.Count; iDevice++)
            {
                Device device = devices[iDevice].Instance;
                List<Channel> channels = device.ChannelsGet();
                if (channels.Count == 0)
                {
                    continue;
                }
                foreach (INode node in channels[0].NodesGet())
                {
                    String sName = "Drive" + node.u8NodeID + (iDevice > 0 ? "-" + (iDevice + 1) : String.Empty);
                    if (getOnlineMCByName(sName) == null)
                    {
                        connected.Add(AddOnlineController(sName, device, node));
                    }
                }
            }
            if (connected.Count > 0)
            {
                CurrentDriveInfo.Name = connected[0].Name;
            }
            return connected;
        }

        private MotionController AddOnlineController(String sName, Device device, INode node)
        {
            node.SetCommunicationTimeout(Convert.ToUInt32(ConfigurationManager.Instance.GetValue("IOTimeout") ?? 1000u));
            node.MotionController.StateMachine.SetStatusTransitionTimeout(Convert.ToUInt32(ConfigurationManager.Instance.GetValue("ChangeStateMachineStatusTimeout1") ?? 1000u));
            String sProductName;
            MotionController mc = new MotionController(sName, MotionControllerType.MC7X, true)
            {
                OnlineInfo = new OnlineInfo
                {
                    Device = device,
                    NodeID = node.u8NodeID,
                    IsVirtualNode = node.NodeTypeGet() == ENodeTypeManaged.Virtual,
                    IsConnected = true,
                    ProductNameStr = node.ReadStringObject(0x1008, 0, out sProductName) == 0 ? sProductName : null
                }
            };
            // The identity, and the product code older firmwares keep in 0x2FF2, are read at once:
            // the drive's type and the scope's firmware check compare them. So are the motor and the
            // versions (0x2FFC) that the motor information window shows.
            foreach (String sSubIndex in new[] { "0x01", "0x02", "0x03", "0x04" })
            {
                mc.readMCObjectFromNetworkConfirmed("0x1018", sSubIndex);
            }
            foreach (MCObject obj in mc.getObjectByIndex("0x2FFC", "0x00").SubObjects)
            {
                mc.readMCObjectFromNetworkConfirmed(obj);
            }
            mc.readMCObjectFromNetworkConfirmed("0x2FF2", "0x00");
            mc.Type = GetTypeFromIdentity(mc);
            if (true.Equals(ConfigurationManager.Instance.GetValue("AutoUploadParameters")))
            {
                foreach (MCObject obj in mc.RegisterList.SelectMany(o => new[] { o }.Concat(o.SubObjects)).Where(o => o.AccessType != AccessTypeValue.WriteOnly))
                {
                    mc.readMCObjectFromNetworkConfirmed(obj);
                }
            }
            OnlineMControllers.Add(mc);
            Tree.Instance.AddMotionController(mc);
            return mc;
        }

        /// <summary>
        /// The drive's model from its identity: the product code (0x1018:02) of each model; a drive
        /// of another product code is taken as an MC7X.
        /// </summary>
        private static MotionControllerType GetTypeFromIdentity(MotionController mc)
        {
            MotionControllerType eType;
            return _typesByProductCode.TryGetValue(DataConverter.getNumericValueU32(mc.getObjectByIndex("0x1018", "0x02").Value), out eType) ? eType : MotionControllerType.MC7X;
        }

        /// <summary>
        /// A drive without a node: the drive objects' defaults, for a configuration to be edited
        /// or loaded from a file. It becomes the current drive.
        /// </summary>
        public MotionController openOfflineController(String sName)
        {
            MotionController mc = new MotionController(sName, MotionControllerType.MC7X, false) { OnlineInfo = new OnlineInfo() };
            mc.Type = mc.NavInfo.type = GetTypeFromIdentity(mc);
            OfflineMControllers.Add(mc);
            Tree.Instance.AddMotionController(mc);
            CurrentDriveInfo.Name = sName;
            return mc;
        }

        /// <summary>
        /// Closes the drive with this network place (online or opened from a file: the place
        /// tells which): its windows and pages close, it leaves the lists and the tree, and the
        /// next drive (or none) becomes the current drive.
        /// </summary>
        public void closeController(OnlineInfo onlineInfo, MotionControllerType eType)
        {
            MotionController mc = OnlineMControllers.Concat(OfflineMControllers).FirstOrDefault(m => m.OnlineInfo == onlineInfo);
            if (mc == null)
            {
                return;
            }
            mc.CloseWindows();
            mc.OnCloseSettings();
            mc.DetachEventReaders();
            onlineInfo.IsConnected = false;
            OnlineMControllers.Remove(mc);
            OfflineMControllers.Remove(mc);
            Tree.Instance.RemoveMotionController(mc);
            if (CurrentDriveInfo.Name == mc.Name)
            {
                MotionController next = OnlineMControllers.Concat(OfflineMControllers).FirstOrDefault();
                CurrentDriveInfo.Name = next == null ? "N/A" : next.Name;
            }
        }

        /// <summary>
        /// Closes every drive (the program ends).
        /// </summary>
        public void removeAllControllers()
        {
            foreach (MotionController mc in OnlineMControllers.Concat(OfflineMControllers).ToList())
            {
                closeController(mc.OnlineInfo, mc.Type);
            }
        }
        #endregion

        #region Messages
        public static void ShowError(String sMessage)
        {
            ShowMessage("Error", sMessage, null, MessageBoxImage.Error);
        }

        public static void ShowError(String sTitle, String sMessage)
        {
            ShowMessage(sTitle, sMessage, null, MessageBoxImage.Error);
        }

        public static void ShowError(String sMessage, RadWindow owner)
        {
            ShowMessage("Error", sMessage, owner, MessageBoxImage.Error);
        }

        public static void ShowError(String sTitle, String sMessage, RadWindow owner)
        {
            ShowMessage(sTitle, sMessage, owner, MessageBoxImage.Error);
        }

        public static void ShowWarning(String sTitle, String sMessage)
        {
            ShowMessage(sTitle, sMessage, null, MessageBoxImage.Warning);
        }

        /// <summary>
        /// A message window owned by the given window (else the main window), shown on the UI
        /// thread from any thread.
        /// </summary>
        private static void ShowMessage(String sTitle, String sMessage, RadWindow owner, MessageBoxImage eImage)
        {
            Application application = Application.Current;
            if (application == null)
            {
                Trace.TraceError(sTitle + ": " + sMessage);
                return;
            }
            application.Dispatcher.Invoke(new Action(() =>
            {
                Window ownerWindow = owner != null ? Window.GetWindow(owner) : application.MainWindow;
                if (ownerWindow != null)
                {
                    MessageBox.Show(ownerWindow, sMessage, sTitle, MessageBoxButton.OK, eImage);
                }
                else
                {
                    MessageBox.Show(sMessage, sTitle, MessageBoxButton.OK, eImage);
                }
            }));
        }
        #endregion

        /// <summary>
        /// The program's folder, without a trailing separator.
        /// </summary>
        public String GetCurrentDirectory()
        {
            return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
        }
    }
}
