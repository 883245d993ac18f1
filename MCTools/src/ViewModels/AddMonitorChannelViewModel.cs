/*
 * Builds the list of registers that can be picked for monitoring on the current online motion
 * controller, restores the selection passed in through the main region context, and keeps the
 * device's monitoring entries in step with what the user ticks. The constructor takes and clears
 * that context, then CreateMonitoringChannels creates one MonitorChannel per eligible register or
 * sub-register, subscribes to each, reapplies earlier choices matched by index and subindex, and
 * sorts by display name. The PropertyChanged handler caps the selection at four and remaps entries
 * 1 to 4 on every change. OnOk writes copies of the selected channels back into the context before
 * closing. The static helpers map data types, register indices to a type and units, and hand out
 * palette colors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ColorPicker;
using Telerik.Windows.Controls.GridView;
using MCTools.Views;
using MCLIB_NET;
using MCTools.Models;
using MCManager.Models;
using CommonServiceLocator;
using System.Collections.ObjectModel;
using System.Windows.Media;
using Enums = MCManager.Models.Enums;

namespace MCTools.ViewModels
{
    /// <summary>
    /// View model for the window that adds monitoring channels; it must be created while a drive is
    /// current and online, because the constructor dereferences the controller without a null
    /// check.
    /// </summary>
    public class AddMonitorChannelViewModel : ViewModelBase
    {
        /// <summary>
        /// Fixed seed for the shared color randomizer, so the color sequence is the same on every
        /// run.
        /// </summary>
        private const int i32CSeedForChannelColor = 1000;

        private readonly IRegionManager _regionManager;

        private MCManagerClass _mcManager;
        private MotionController _myMC;
        private RadWindow _window;
        /// <summary>
        /// Static, so all instances draw colors from one random sequence and one shrinking palette.
        /// </summary>
        static private Random _randomizer;
        static private List<Color> _colors;
        /// <summary>
        /// Channels handed in through the region context when the window opened; used only to
        /// restore earlier selections.
        /// </summary>
        private ObservableCollection<IScopeChannel> _currentMonitoringChannels;
        private ObservableCollection<MonitorChannel> _monitoringChannels;
        private Monitoring _monitoring;

        public AddMonitorChannelViewModel()
        {
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();

            _mcManager = MCManagerClass.Instance;

            String sUpdatedName = _mcManager.CurrentDriveInfo.Name;
            _myMC = _mcManager.getOnlineMCByName(sUpdatedName);
            // Monitoring is taken from the first channel of the device, at the node whose ID
            // matches the controller's online node.
            _monitoring = _myMC.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(_myMC.OnlineInfo.NodeID).Monitoring;

            // The caller passes the current channel list through the region context; clearing it
            // right away means a stale list is not picked up later, and OnOk puts the result back
            // in the same slot.
            _currentMonitoringChannels = (ObservableCollection<IScopeChannel>)_regionManager.Regions["MainRegion"].Context;
            _regionManager.Regions["MainRegion"].Context = null;

            CreateMonitoringChannels();

            this.CancelCommand = new DelegateCommand<object>(this.OnCancel);
            this.OkCommand = new DelegateCommand<object>(this.OnOk);
        }
        public RadWindow Window
        {
            get
            {
                return this._window;
            }
            set
            {
                this._window = value;
                this.OnPropertyChanged("Window");
            }
        }
        public ObservableCollection<MonitorChannel> MonitoringChannels
        {
            get { return _monitoringChannels; }
            set
            {
                _monitoringChannels = value;
                OnPropertyChanged(() => MonitoringChannels);
            }
        }

        /// <summary>
        /// Counts selected channels on every read; three selected gives "3/4". The change handler
        /// compares this text with "5/4" to detect one selection too many.
        /// </summary>
        public string NumberOfSelectedChartsHeader
        {
            get
            {
                int iCounter = 0;
                foreach (MonitorChannel oMonitorChannel in MonitoringChannels)
                {
                    if (oMonitorChannel.IsSelected)
                    {
                        iCounter++;
                    }
                }
                return iCounter + "/4";
            }
        }

        public UInt16 MaxSamplesPerChannel
        {
            get
            {
                // Read live from the device monitoring object, so the value can differ after
                // entries are remapped; the change handler raises a notification for it after each
                // remap.
                return _monitoring.MaxNumberOfSamplesPerChannel;
            }
        }

        #region === CAN COMMANDS ===
        public ICommand CancelCommand { get; private set; }
        public void OnCancel(Object arg)
        {
            _window.Close();
        }
        public ICommand OkCommand { get; private set; }
        /// <summary>
        /// Selected channels are copied, not shared, so later edits in this window do not reach the
        /// list the caller now holds.
        /// </summary>
        public void OnOk(Object arg)
        {
            ObservableCollection<IScopeChannel> oNewMonitoringChannels = new ObservableCollection<IScopeChannel>();
            foreach (MonitorChannel oMonitorChannel in _monitoringChannels)
            {
                if (oMonitorChannel.IsSelected)
                {
                    oNewMonitoringChannels.Add(new MonitorChannel(oMonitorChannel));
                }
            }

            _regionManager.Regions["MainRegion"].Context = oNewMonitoringChannels;
            _window.Close();
        }
        #endregion === CAN COMMANDS ===
        #region === PRIVATE METHODS ===
        /// <summary>
        /// True when the object is mappable both ways, or mappable one way and read-write; for
        /// example, a TPDO-mappable read-only object returns false.
        /// </summary>
        private bool IsTPDOMappable(MCObject oMCObject)
        {
            if (oMCObject.IsPDOMappable == Enums.PDOmapping.Both ||
                (oMCObject.IsPDOMappable == Enums.PDOmapping.RPDOMappable && oMCObject.AccessType == AccessTypeValue.ReadWrite) ||
                (oMCObject.IsPDOMappable == Enums.PDOmapping.TPDOMappable && oMCObject.AccessType == AccessTypeValue.ReadWrite))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The order matters: default samples are set and handlers attached before earlier
        /// selections are restored, so restored values override defaults and any notification
        /// raised while restoring reaches the handler.
        /// </summary>
        private void CreateMonitoringChannels()
        {
            _monitoringChannels = new ObservableCollection<MonitorChannel>();
            // With no online controller or register list, the list stays empty but the later steps
            // still run.
            if (_myMC != null && _myMC.RegisterList != null)
            {
                foreach (MCObject oMCObject in _myMC.RegisterList)
                {
                    if (IsTPDOMappable(oMCObject))
                    {
                        RegisterType type = GetRegisterTypeFromIndexAndSubindex(oMCObject.Index, oMCObject.SubIndex);

                        // Each channel gets its own copy of the register object and the next
                        // palette color; "ms" is passed as the time unit.
                        _monitoringChannels.Add(new MonitorChannel(_myMC, new MCObject(oMCObject), oMCObject.Name, GetRandomColor(), type, GetUnitsFromRegisterType(type, _myMC, oMCObject.Index, oMCObject.SubIndex), "ms"));
                    }

                    // Sub-objects are checked independently of their parent, so a sub-entry can be
                    // listed even when its parent is not mappable.
                    if (oMCObject.SubNumber > 0)
                    {
                        foreach (MCObject oSubMCObject in oMCObject.SubObjects)
                        {
                            if (IsTPDOMappable(oSubMCObject))
                            {
                                // Sub-entries are named with the parent in brackets, for example
                                // "[Parent] - Child", which also groups them under the parent
                                // after sorting.
                                string sName = "[" + oMCObject.Name + "] - " + oSubMCObject.Name;
                                RegisterType type = GetRegisterTypeFromIndexAndSubindex(oSubMCObject.Index, oSubMCObject.SubIndex);

                                _monitoringChannels.Add(new MonitorChannel(_myMC, new MCObject(oSubMCObject), sName, GetRandomColor(), type, GetUnitsFromRegisterType(type, _myMC, oSubMCObject.Index, oSubMCObject.SubIndex), "ms"));
                            }
                        }
                    }
                }
            }
            foreach (MonitorChannel oMonitorChannel in _monitoringChannels)
            {
                oMonitorChannel.NumberOfSamples = MaxSamplesPerChannel;
            }
            // Same collection as _monitoringChannels, reached through the property.
            foreach (MonitorChannel oMonitorChannel in MonitoringChannels)
            {
                oMonitorChannel.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(monitoriChannel_PropertyChanged);
            }

            if (_currentMonitoringChannels != null)
            {
                foreach (MonitorChannel oCurrentMonitoringChannel in _currentMonitoringChannels)
                {
                    foreach (MonitorChannel oMonitorChannel in _monitoringChannels)
                    {
                        // Channels are matched only by index and subindex strings, so the restored
                        // color, chart, type and sample settings replace the freshly chosen ones.
                        if (oMonitorChannel.Object.Index == oCurrentMonitoringChannel.Object.Index &&
                            oMonitorChannel.Object.SubIndex == oCurrentMonitoringChannel.Object.SubIndex)
                        {
                            oMonitorChannel.IsSelected = true;
                            oMonitorChannel.Color = oCurrentMonitoringChannel.Color;
                            oMonitorChannel.SelectedChart = oCurrentMonitoringChannel.SelectedChart;
                            oMonitorChannel.Type = oCurrentMonitoringChannel.Type;
                            // Units are recomputed from the restored type rather than copied, so
                            // they follow the controller's current unit settings.
                            oMonitorChannel.Units = GetUnitsFromRegisterType(oMonitorChannel.Type, _myMC, oCurrentMonitoringChannel.Index, oCurrentMonitoringChannel.SubIndex);
                            oMonitorChannel.NumberOfSamples = oCurrentMonitoringChannel.NumberOfSamples;
                            oMonitorChannel.ChannelEnabled = oCurrentMonitoringChannel.ChannelEnabled;
                        }
                    }
                }
            }
            // Sorting builds a new collection from the same channel objects, so the handlers
            // attached above stay in place.
            List<MonitorChannel> oList = new List<MonitorChannel>(_monitoringChannels);
            oList = oList.OrderBy(o => o.DisplayName).ToList();
            _monitoringChannels = new ObservableCollection<MonitorChannel>(oList);

            OnPropertyChanged(() => MonitoringChannels);
        }

        /// <summary>
        /// Reacts only to IsSelected changes. A fifth selection is undone; otherwise all four
        /// entries are cleared and the selected channels are mapped again in list order, so two
        /// selected channels take entries 1 and 2 and entries 3 and 4 stay empty.
        /// </summary>
        private void monitoriChannel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                // The handler is detached while IsSelected is reset, so undoing the fifth
                // selection does not run this handler again.
                if (NumberOfSelectedChartsHeader == "5/4")
                {
                    (sender as MonitorChannel).PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(monitoriChannel_PropertyChanged);
                    (sender as MonitorChannel).IsSelected = false;
                    (sender as MonitorChannel).PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(monitoriChannel_PropertyChanged);
                }
                else
                {
                    // All four entries are cleared first so a deselected channel does not keep its
                    // old slot.
                    _monitoring.UnmapRegisterFromEntry(1);
                    _monitoring.UnmapRegisterFromEntry(2);
                    _monitoring.UnmapRegisterFromEntry(3);
                    _monitoring.UnmapRegisterFromEntry(4);

                    byte idx = 1;
                    foreach (MonitorChannel monitoriChannel in _monitoringChannels)
                    {
                        if (monitoriChannel.IsSelected)
                        {
                            Register reg = new Register();
                            // The register address is parsed from the channel's index and subindex
                            // strings, and the size comes from the object's data type.
                            reg.address = new Address { index = DataConverter.getNumericValueU32(monitoriChannel.Index), subIndex = DataConverter.getNumericValueU8(monitoriChannel.SubIndex) };
                            reg.dataSize = GetDataSizeManagedFromDataType(monitoriChannel.Object.DataType);
                            // idx starts at 1 and rises only for selected channels; the "5/4"
                            // check above keeps it at 4 or less.
                            _monitoring.MapRegisterToEntry(idx++, reg);
                        }
                    }

                    foreach (MonitorChannel monitoriChannel in _monitoringChannels)
                    {
                        monitoriChannel.MaxNumberOfSamples = MaxSamplesPerChannel;
                    }
                    // When a channel is deselected, every channel's sample count is reset to the
                    // newly read maximum.
                    if (!(sender as MonitorChannel).IsSelected)
                    {
                        foreach (MonitorChannel monitoriChannel in _monitoringChannels)
                        {
                            monitoriChannel.NumberOfSamples = MaxSamplesPerChannel;
                        }
                    }
                }
                OnPropertyChanged(() => NumberOfSelectedChartsHeader);
                OnPropertyChanged(() => MaxSamplesPerChannel);
            }
        }

        public void UpdateAdvancedSettings()
        {
            OnPropertyChanged(() => MaxSamplesPerChannel);
        }

        /// <summary>
        /// 64-bit integer types and any type not listed map to UINT64; VisibleString still gets its
        /// own size because case order inside a C# switch does not affect matching.
        /// </summary>
        public static EDataSizeManaged GetDataSizeManagedFromDataType(DataTypeValue dataTypeValue)
        {
            switch (dataTypeValue)
            {
                case DataTypeValue.UNSIGNED8: return EDataSizeManaged.UINT8;
                case DataTypeValue.UNSIGNED16: return EDataSizeManaged.UINT16;
                case DataTypeValue.UNSIGNED32: return EDataSizeManaged.UINT32;
                case DataTypeValue.INTEGER8: return EDataSizeManaged.INT8;
                case DataTypeValue.INTEGER16: return EDataSizeManaged.INT16;
                case DataTypeValue.INTEGER32: return EDataSizeManaged.INT32;
                case DataTypeValue.INTEGER64:
                case DataTypeValue.UNSIGNED64:
                default: return EDataSizeManaged.UINT64;
                case DataTypeValue.VisibleString: return EDataSizeManaged.VISIBLESTRING;
            }
        }
        /// <summary>
        /// The type depends only on the numeric index parsed from the string; for example, an index
        /// that parses to 9729 gives Current, and any unlisted index gives Regular.
        /// </summary>
        public static RegisterType GetRegisterTypeFromIndexAndSubindex(string sIndex, string sSubindex)
        {
            RegisterType iRegisterType;
            uint iValueIndex = DataConverter.getNumericValueU32(sIndex);
            byte iValueSubindex = DataConverter.getNumericValueU8(sSubindex);

            switch (iValueIndex)
            {
                case 8981:
                    iRegisterType = RegisterType.Acceleration;
                    break;
                case 24681:
                case 24683:
                case 24684:
                    iRegisterType = RegisterType.Velocity;
                    break;
                case 10240:
                case 24692:
                case 24695:
                    iRegisterType = RegisterType.Torque;
                    break;
                case 9274:
                    iRegisterType = RegisterType.Motion;
                    break;
                case 9089:
                case 9090:
                case 24674:
                case 24675:
                case 24676:
                case 24820:
                case 24828:
                    iRegisterType = RegisterType.Position;
                    break;
                case 9729:
                case 24696:
                    iRegisterType = RegisterType.Current;
                    break;
                default:
                    iRegisterType = RegisterType.Regular;
                    break;
            }

            return iRegisterType;
        }
        /// <summary>
        /// Motion units follow the controller's operation mode (position, velocity or torque),
        /// falling back to "{Motion}". Regular and unknown types fall through to a lookup by index,
        /// which also covers the indices the type helper already classifies, so a caller passing
        /// Regular still gets those units.
        /// </summary>
        public static string GetUnitsFromRegisterType(RegisterType registerType, MotionController motionController, string sIndex, string sSubindex)
        {
            string sUnits;
            switch (registerType)
            {
                case RegisterType.Motion:
                    if (SettingsMotion.IsPositionOperationMode(motionController.ConfigHelperSync.MotionSettings.OperationMode))
                    {
                        sUnits = motionController.UnitsConverter.PositionUnit;
                    }
                    else if (SettingsMotion.IsVelocityOperationMode(motionController.ConfigHelperSync.MotionSettings.OperationMode))
                    {
                        sUnits = motionController.UnitsConverter.VelocityUnit;
                    }
                    else if (SettingsMotion.IsTorqueOperationMode(motionController.ConfigHelperSync.MotionSettings.OperationMode))
                    {
                        sUnits = UnitsConverter.GetTorqueUnits(motionController);
                    }
                    else
                    {
                        sUnits = "{Motion}";
                    }
                    break;
                case RegisterType.Position:
                    sUnits = motionController.UnitsConverter.PositionUnit;
                    break;
                case RegisterType.Velocity:
                    sUnits = motionController.UnitsConverter.VelocityUnit;
                    break;
                case RegisterType.Acceleration:
                    sUnits = motionController.UnitsConverter.AccelerationUnit;
                    break;
                case RegisterType.Torque:
                    sUnits = UnitsConverter.GetTorqueUnits(motionController);
                    break;
                case RegisterType.Current:
                    sUnits = "mA";
                    break;
                case RegisterType.Regular:
                default:
                    // Example: a Regular register whose index parses to 9745 gets "Dc bus/32767";
                    // an index not listed gets "-".
                    uint iValueIndex = DataConverter.getNumericValueU32(sIndex);
                    byte iValueSubindex = DataConverter.getNumericValueU8(sSubindex);
                    switch (iValueIndex)
                    {
                        case 24681:
                        case 24683:
                        case 24684:
                            sUnits = motionController.UnitsConverter.VelocityUnit;
                            break;
                        case 24692:
                        case 24695:
                            sUnits = UnitsConverter.GetTorqueUnits(motionController);
                            break;
                        case 9089:
                        case 9090:
                        case 24674:
                        case 24675:
                        case 24676:
                        case 24820:
                        case 24828:
                            sUnits = motionController.UnitsConverter.PositionUnit;
                            break;
                        case 24643:
                        case 24644:
                            sUnits = "rpm";
                            break;
                        case 9274:
                            sUnits = "{Motion}";
                            break;
                        case 9745:
                            sUnits = "Dc bus/32767";
                            break;
                        case 9024:
                        case 9027:
                        case 9040:
                            sUnits = "1/65535";
                            break;
                        case 8386:
                            sUnits = "mCº";
                            break;
                        case 9729:
                        case 24696:
                            sUnits = "mA";
                            break;
                        case 8965:
                        case 9028:
                        case 9043:
                        case 9072:
                            sUnits = "2*pi/65536";
                            break;
                        case 8449:
                        case 9744:
                        case 24697:
                            sUnits = "mV";
                            break;
                        case 9728:
                        case 10755:
                            sUnits = "ADC counts";
                            break;
                        default:
                            sUnits = "-";
                            break;
                    }
                    break;
            }
            return sUnits;
        }

        /// <summary>
        /// Loads the standard Telerik palette into the shared list used by GetRandomColor.
        /// </summary>
        private static void createColorsList()
        {
            _colors = new StandardPalette().GetColors().ToList<Color>();
        }

        /// <summary>
        /// Each returned color is removed from the shared list, so colors do not repeat until the
        /// list is empty and is then reloaded from the palette.
        /// </summary>
        public static Color GetRandomColor()
        {
            if (_colors == null || _colors.Count < 1)
            {
                createColorsList();
            }

            if (_randomizer == null)
            {
                _randomizer = new Random(i32CSeedForChannelColor);
            }

            int randomIndex = _randomizer.Next(0, _colors.Count - 1);

            Color newColor = _colors.ElementAt(randomIndex);

            _colors.Remove(newColor);

            return newColor;
        }
        #endregion === PRIVATE METHODS ===
    }
}
