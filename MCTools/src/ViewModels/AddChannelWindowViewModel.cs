/*
 * Builds the list of controller registers a user can add to a scope as channels, and hands the
 * chosen set back to the caller. The constructor takes the scope's current channels from the
 * "MainRegion" context and clears that context. It then builds a lookup table of known registers:
 * a fixed list, or in developer mode every register the controller lists. Matching that table
 * against the online controller's register list gives AvailableChannel entries, and channels
 * already on the scope start selected. OK builds a new channel collection from the selected
 * entries and the math channels and writes it back to the region context. Default colors come from
 * a seeded Random that draws Telerik standard palette colors without replacement.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using CommonServiceLocator;
using Telerik.Windows.Controls;
using MCTools.Models;
using MCManager.Models;
using MCManager.Views;
using System.Windows.Media;

namespace MCTools.ViewModels
{
    /// <summary>
    /// One row of the lookup table: the index/subindex pair GetRegisterInfo matches on, plus the
    /// type, units, time units and default color given to a channel built from it.
    /// </summary>
    public class RegisterInfo
    {
        public RegisterInfo(string sIndex, string sSubIndex, RegisterType type, string sUnits, string sTimeUnits, Color color)
        {
            Index = sIndex;
            SubIndex = sSubIndex;
            Type = type;
            Units = sUnits;
            TimeUnits = sTimeUnits;
            ChannelColor = color;
        }

        public string Index { get; set; }
        public string SubIndex { get; set; }
        public RegisterType Type { get; set; }
        public string Units { get; set; }
        public string TimeUnits { get; set; }
        public Color ChannelColor { get; set; }
    }

    public class AddChannelWindowViewModel : Telerik.Windows.Controls.ViewModelBase
    {
        /// <summary>
        /// A fixed seed gives the same sequence of palette picks each time the window opens, so a
        /// table entry gets the same default color as long as the table order and the palette stay
        /// the same.
        /// </summary>
        const int i32CSeedForChannelColor = 1000;
        /// <summary>
        /// Every table entry, in both the fixed and the developer branch, uses this same time unit.
        /// </summary>
        const string POLLING_CHANNEL_TIME_UNIT_TEXT = "s";

        private readonly IRegionManager _regionManager;

        private MCManager.Models.MCManagerClass _mcManager;
        private MCManager.Models.MotionController _myMC;
        private Telerik.Windows.Controls.RadWindow _window;
        private MCManager.Models.SettingsMotor _motor;
        private System.Random _randomizer;
        private List<Color> _colors;

        /// <summary>
        /// Filled by CreateRegistersList and read only through GetRegisterInfo, so it decides which
        /// controller registers can become channels.
        /// </summary>
        private ObservableCollection<RegisterInfo> _registers;
        /// <summary>
        /// The channels the scope had when the window opened, taken from the region context by the
        /// constructor.
        /// </summary>
        private ObservableCollection<IScopeChannel> _currentChannels;
        /// <summary>
        /// Replaced by a sorted copy at the end of CreateAvailableChannelsList, so this is a
        /// different instance from the one the entries were first added to.
        /// </summary>
        private ObservableCollection<AvailableChannel> _availableChannels;

        /// <summary>
        /// The order matters here: _myMC must be set before CreateAvailableChannelsList runs,
        /// because the unit properties read its UnitsConverter. _randomizer must also exist before
        /// then, because every table entry calls GetRandomColor.
        /// </summary>
        public AddChannelWindowViewModel()
        {
            this._regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();

            _mcManager = MCManager.Models.MCManagerClass.Instance;

            String actMC = _mcManager.CurrentDriveInfo.Name;
            _myMC = _mcManager.getOnlineMCByName(actMC);
            _motor = _myMC.ConfigHelper.MotorSettings;

            // The region context carries the scope's channels into this window; the explicit cast
            // throws InvalidCastException if the context holds any other type.
            _currentChannels = (ObservableCollection<IScopeChannel>)_regionManager.Regions
                ["MainRegion"].Context;

            // Clearing the context here means that after the window closes it holds only what OnOk
            // writes; after Cancel it stays null.
            _regionManager.Regions["MainRegion"].Context = null;

            _randomizer = new System.Random(i32CSeedForChannelColor);

            CreateAvailableChannelsList();

            this.CancelCommand = new DelegateCommand<object>(this.OnCancel);
            this.OkCommand = new DelegateCommand<object>(this.OnOk);
        }

        /// <summary>
        /// Both commands call Close on this window, so it must be assigned before either one can
        /// run.
        /// </summary>
        public RadWindow Window
        {
            get { return _window; }
            set { _window = value; OnPropertyChanged("Window"); }
        }

        public ObservableCollection<AvailableChannel> AvailableChannels
        {
            get { return _availableChannels; }
        }

        /// <summary>
        /// These unit strings are read live from the controller, but CreateRegistersList copies
        /// them into each RegisterInfo when the window is built.
        /// </summary>
        public string PositionUnits
        {
            get { return _myMC.UnitsConverter.PositionUnit; }
        }
        public string VelocityUnits
        {
            get { return _myMC.UnitsConverter.VelocityUnit; }
        }
        public string AccelerationUnits
        {
            get { return _myMC.UnitsConverter.AccelerationUnit; }
        }
        public string TorqueUnits
        {
            get { return UnitsConverter.GetTorqueUnits(_myMC); }
        }

        #region CancelCommand
        public ICommand CancelCommand { get; private set; }

        /// <summary>
        /// Closes without writing to the region context, which the constructor already set to null.
        /// </summary>
        public void OnCancel(object arg)
        {
            _window.Close();
        }
        #endregion

        #region OkCommand
        public ICommand OkCommand { get; private set; }

        /// <summary>
        /// Builds a new collection instead of editing _currentChannels. Selected entries become
        /// register channels and unselected ones are left out, so clearing a checkbox removes that
        /// channel. Math channels are then added after all register channels.
        /// </summary>
        public void OnOk(object arg)
        {
            ObservableCollection<IScopeChannel> channels = new ObservableCollection<IScopeChannel>();
            bool bChannelExists = false;

            foreach (AvailableChannel chan in _availableChannels)
            {
                if (chan.IsSelected) //insert in the channels list
                {
                    foreach (IScopeChannel aScopeChannel in _currentChannels)
                    {
                        // ChannelType is checked first so the cast to ScopeRegisterChannel is
                        // applied only to register channels; the match uses == on the MCObject.
                        if (aScopeChannel.ChannelType == "_REGISTER_" && ((ScopeRegisterChannel)aScopeChannel).Object == chan.MCObj)
                        {
                            bChannelExists = true;
                            // The existing channel object is reused with all its other state, and
                            // only the color and chart chosen in the dialog are copied onto it.
                            aScopeChannel.Color = chan.ChannelColor;
                            aScopeChannel.SelectedChart = chan.SelectedChart;
                            channels.Add(aScopeChannel);
                            // Only the first matching scope channel is taken for each available
                            // channel.
                            break;
                        }
                    }

                    if (!bChannelExists)
                    {
                        // No existing channel matched, so a new one is created from the entry's
                        // object, color, type and units.
                        ScopeRegisterChannel auxChannel = new ScopeRegisterChannel
                                                    (chan.MCObj, chan.ChannelColor, chan.RegType, chan.Units, chan.TimeUnits);
                        auxChannel.SelectedChart = chan.SelectedChart;

                        channels.Add(auxChannel);
                    }
                }

                // Reset for every entry, so a match for one entry does not stop a new channel from
                // being created for the next.
                bChannelExists = false;
            }

            //these are the math channels
            foreach (IScopeChannel aScopeChannel in _currentChannels)
            {
                if (aScopeChannel.ChannelType == "_MATH_")
                {
                    bChannelExists = true;
                    channels.Add(aScopeChannel);
                }
            }            

            // The result leaves the dialog through the region context, the same place the
            // constructor read the original channels from.
            this._regionManager.Regions["MainRegion"].Context = channels;   

            _window.Close();
        }
        #endregion

        /// <summary>
        /// Walks the controller's RegisterList. An object with SubNumber 0 is looked up with
        /// subindex "0x00" and shown with an empty group name. An object with sub-objects is not
        /// offered itself; each sub-object is looked up by its own index and subindex and carries
        /// the parent's Name. Only objects found in _registers become entries, so the table works
        /// as a filter. For example, a group "0x2600" listing subindexes 0x01 to 0x03 gives three
        /// entries in the fixed table.
        /// </summary>
        private void CreateAvailableChannelsList()
        {
            _availableChannels = new ObservableCollection<AvailableChannel>();

            CreateRegistersList();
            
            foreach (MCObject MCObj in _myMC.RegisterList)
            {
                if (MCObj.SubNumber == 0)
                {
                    RegisterInfo aRegInfo = GetRegisterInfo(MCObj.Index, "0x00");
                    if (aRegInfo != null)
                    {
                        // Units, time units and default color come from the matched table row, not
                        // from the controller object.
                        _availableChannels.Add(new AvailableChannel(MCObj, string.Empty, aRegInfo.Type, aRegInfo.Units, aRegInfo.TimeUnits,
                            aRegInfo.ChannelColor));
                    }
                }
                else
                {
                    foreach (MCObject subMCObj in MCObj.SubObjects)
                    {
                        RegisterInfo aRegInfo = GetRegisterInfo(subMCObj.Index, subMCObj.SubIndex);
                        if (aRegInfo != null)
                        {
                            _availableChannels.Add(new AvailableChannel(subMCObj, MCObj.Name,
                                aRegInfo.Type, aRegInfo.Units, aRegInfo.TimeUnits, aRegInfo.ChannelColor));
                        }
                    }
                }
            }
                
            //Check if exists register in ScopeChannels List
            bool bExists = false;
            // Pre-selects entries whose object is already a register channel on the scope, and
            // copies that channel's color and chart so the dialog shows what the scope currently
            // uses instead of the random default.
            foreach (AvailableChannel aAvailableChannel in _availableChannels)
            {
                foreach (IScopeChannel aScopeChannel in _currentChannels)
                {
                    if (aScopeChannel.ChannelType == "_REGISTER_" && ((ScopeRegisterChannel)aScopeChannel).Object == aAvailableChannel.MCObj)
                    {
                        aAvailableChannel.IsSelected = true;
                        aAvailableChannel.ChannelColor = aScopeChannel.Color;
                        aAvailableChannel.SelectedChart = aScopeChannel.SelectedChart;
                        bExists = true;
                    }
                }

                if (bExists)
                {
                    bExists = false;
                }
            }

            // Entries are sorted by Name into a new collection, which replaces the field; the sort
            // is not stable-checked against equal names, so their relative order follows OrderBy's
            // stable ordering of insertion order.
            List < AvailableChannel > aux = new List<AvailableChannel>(_availableChannels);
            aux = aux.OrderBy(o => o.Name).ToList();
            _availableChannels = new ObservableCollection<AvailableChannel>(aux);

            OnPropertyChanged("AvailableObjects");
        }

        /// <summary>
        /// Each entry calls GetRandomColor in sequence, so inserting or moving an entry shifts the
        /// default colors of every entry after it. The DEVELOPER_ENABLED value is unboxed to bool,
        /// which throws if the stored value is null or of another type.
        /// </summary>
        private void CreateRegistersList()
        {
            _registers = new ObservableCollection<RegisterInfo>();            

            if (!((bool) ConfigurationManager.Instance.GetValue("DEVELOPER_ENABLED")))
            {
                // Keys are hex strings matched ignoring case by GetRegisterInfo; only the pairs
                // listed here can be offered in this mode.
                _registers.Add(new RegisterInfo("0x6062", "0x00", RegisterType.Position, PositionUnits, POLLING_CHANNEL_TIME_UNIT_TEXT,
                    GetRandomColor()));
                _registers.Add(new RegisterInfo("0x6063", "0x00", RegisterType.Position, PositionUnits, POLLING_CHANNEL_TIME_UNIT_TEXT,
                    GetRandomColor()));
                _registers.Add(new RegisterInfo("0x6064", "0x00", RegisterType.Position, PositionUnits, POLLING_CHANNEL_TIME_UNIT_TEXT,
                    GetRandomColor()));
                _registers.Add(new RegisterInfo("0x606b", "0x00", RegisterType.Velocity, VelocityUnits,
                    POLLING_CHANNEL_TIME_UNIT_TEXT, GetRandomColor()));
                _registers.Add(new RegisterInfo("0x606c", "0x00", RegisterType.Velocity, VelocityUnits,
                    POLLING_CHANNEL_TIME_UNIT_TEXT, GetRandomColor()));
                _registers.Add(new RegisterInfo("0x6071", "0x00", RegisterType.Torque, TorqueUnits,
                    POLLING_CHANNEL_TIME_UNIT_TEXT, GetRandomColor()));
                _registers.Add(new RegisterInfo("0x6074", "0x00", RegisterType.Torque, TorqueUnits,
                    POLLING_CHANNEL_TIME_UNIT_TEXT, GetRandomColor()));
                _registers.Add(new RegisterInfo("0x6077", "0x00", RegisterType.Torque, TorqueUnits,
                    POLLING_CHANNEL_TIME_UNIT_TEXT, GetRandomColor()));
                _registers.Add(new RegisterInfo("0x6078", "0x00", RegisterType.Current, "mA", POLLING_CHANNEL_TIME_UNIT_TEXT,
                    GetRandomColor()));
                _registers.Add(new RegisterInfo("0x607a", "0x00", RegisterType.Position, PositionUnits,
                    POLLING_CHANNEL_TIME_UNIT_TEXT, GetRandomColor()));
                _registers.Add(new RegisterInfo("0x60f4", "0x00", RegisterType.Position, PositionUnits,
                    POLLING_CHANNEL_TIME_UNIT_TEXT, GetRandomColor()));
                _registers.Add(new RegisterInfo("0x60fa", "0x00", RegisterType.Regular, "-", POLLING_CHANNEL_TIME_UNIT_TEXT,
                    GetRandomColor()));
                _registers.Add(new RegisterInfo("0x60fc", "0x00", RegisterType.Position, PositionUnits,
                    POLLING_CHANNEL_TIME_UNIT_TEXT, GetRandomColor()));
                _registers.Add(new RegisterInfo("0x60fd", "0x00", RegisterType.Regular, "-", POLLING_CHANNEL_TIME_UNIT_TEXT,
                    GetRandomColor()));
                _registers.Add(new RegisterInfo("0x60ff", "0x00", RegisterType.Velocity, VelocityUnits,
                    POLLING_CHANNEL_TIME_UNIT_TEXT, GetRandomColor()));
                _registers.Add(new RegisterInfo("0x20c2", "0x01", RegisterType.Regular, "mCº", POLLING_CHANNEL_TIME_UNIT_TEXT,
                    GetRandomColor()));
                _registers.Add(new RegisterInfo("0x2101", "0x01", RegisterType.Regular, "mV", POLLING_CHANNEL_TIME_UNIT_TEXT,
                    GetRandomColor()));
                _registers.Add(new RegisterInfo("0x2600", "0x01", RegisterType.Regular, "ADC counts",
                    POLLING_CHANNEL_TIME_UNIT_TEXT, GetRandomColor()));
                _registers.Add(new RegisterInfo("0x2600", "0x02", RegisterType.Regular, "ADC counts",
                    POLLING_CHANNEL_TIME_UNIT_TEXT, GetRandomColor()));
                _registers.Add(new RegisterInfo("0x2600", "0x03", RegisterType.Regular, "ADC counts",
                    POLLING_CHANNEL_TIME_UNIT_TEXT, GetRandomColor()));
                _registers.Add(new RegisterInfo("0x2601", "0x01", RegisterType.Current, "mA", POLLING_CHANNEL_TIME_UNIT_TEXT,
                    GetRandomColor()));
                _registers.Add(new RegisterInfo("0x2601", "0x02", RegisterType.Current, "mA", POLLING_CHANNEL_TIME_UNIT_TEXT,
                    GetRandomColor()));

                _registers.Add(new RegisterInfo("0x2340", "0x01", RegisterType.Regular, "", POLLING_CHANNEL_TIME_UNIT_TEXT,
                    GetRandomColor()));
                _registers.Add(new RegisterInfo("0x2340", "0x02", RegisterType.Regular, "", POLLING_CHANNEL_TIME_UNIT_TEXT,
                    GetRandomColor()));
                _registers.Add(new RegisterInfo("0x2340", "0x03", RegisterType.Regular, "", POLLING_CHANNEL_TIME_UNIT_TEXT,
                    GetRandomColor()));

                _registers.Add(new RegisterInfo("0x2350", "0x01", RegisterType.Regular, "", POLLING_CHANNEL_TIME_UNIT_TEXT,
                    GetRandomColor()));
                _registers.Add(new RegisterInfo("0x2350", "0x02", RegisterType.Regular, "", POLLING_CHANNEL_TIME_UNIT_TEXT,
                    GetRandomColor()));

                _registers.Add(new RegisterInfo("0x2353", "0x00", RegisterType.Regular, "", POLLING_CHANNEL_TIME_UNIT_TEXT,
                    GetRandomColor()));
                _registers.Add(new RegisterInfo("0x2305", "0x03", RegisterType.Regular, "", POLLING_CHANNEL_TIME_UNIT_TEXT,
                    GetRandomColor()));
                _registers.Add(new RegisterInfo("0x6083", "0x00", RegisterType.Regular, "c/s2", POLLING_CHANNEL_TIME_UNIT_TEXT,
                    GetRandomColor()));
                _registers.Add(new RegisterInfo("0x6084", "0x00", RegisterType.Regular, "c/s2", POLLING_CHANNEL_TIME_UNIT_TEXT,
                    GetRandomColor()));

                _registers.Add(new RegisterInfo("0x2435", "0x05", RegisterType.Regular, "‰", POLLING_CHANNEL_TIME_UNIT_TEXT,
                    GetRandomColor()));
                _registers.Add(new RegisterInfo("0x2435", "0x06", RegisterType.Regular, "μs", POLLING_CHANNEL_TIME_UNIT_TEXT,
                    GetRandomColor()));
                _registers.Add(new RegisterInfo("0x243a", "0x00", RegisterType.Motion, "{Motion Units}", POLLING_CHANNEL_TIME_UNIT_TEXT,
                    GetRandomColor()));
                _registers.Add(new RegisterInfo("0x2344", "0x00", RegisterType.Regular, "2*pi/65536",
                    POLLING_CHANNEL_TIME_UNIT_TEXT, GetRandomColor()));

                _registers.Add(new RegisterInfo("0x2381", "0x00", RegisterType.Position, PositionUnits,
                    POLLING_CHANNEL_TIME_UNIT_TEXT,
                    GetRandomColor()));
                _registers.Add(new RegisterInfo("0x2382", "0x00", RegisterType.Position, PositionUnits,
                    POLLING_CHANNEL_TIME_UNIT_TEXT,
                    GetRandomColor()));

                _registers.Add(new RegisterInfo("0x2610", "0x01", RegisterType.Regular, "mV",
                    POLLING_CHANNEL_TIME_UNIT_TEXT, GetRandomColor()));
                _registers.Add(new RegisterInfo("0x2610", "0x02", RegisterType.Regular, "mV",
                    POLLING_CHANNEL_TIME_UNIT_TEXT, GetRandomColor()));
                _registers.Add(new RegisterInfo("0x2610", "0x03", RegisterType.Regular, "mV",
                    POLLING_CHANNEL_TIME_UNIT_TEXT, GetRandomColor()));

                _registers.Add(new RegisterInfo("0x2611", "0x01", RegisterType.Regular, "", POLLING_CHANNEL_TIME_UNIT_TEXT,
                    GetRandomColor()));
                _registers.Add(new RegisterInfo("0x2611", "0x02", RegisterType.Regular, "", POLLING_CHANNEL_TIME_UNIT_TEXT,
                    GetRandomColor()));

                _registers.Add(new RegisterInfo("0x2602", "0x01", RegisterType.Current, "mA", POLLING_CHANNEL_TIME_UNIT_TEXT,
                    GetRandomColor()));
                _registers.Add(new RegisterInfo("0x2602", "0x02", RegisterType.Current, "mA", POLLING_CHANNEL_TIME_UNIT_TEXT,
                    GetRandomColor()));
                _registers.Add(new RegisterInfo("0x2602", "0x03", RegisterType.Current, "mA", POLLING_CHANNEL_TIME_UNIT_TEXT,
                    GetRandomColor()));

                _registers.Add(new RegisterInfo("0x2603", "0x01", RegisterType.Current, "mA", POLLING_CHANNEL_TIME_UNIT_TEXT,
                    GetRandomColor()));
                _registers.Add(new RegisterInfo("0x2603", "0x02", RegisterType.Current, "mA", POLLING_CHANNEL_TIME_UNIT_TEXT,
                    GetRandomColor()));

                _registers.Add(new RegisterInfo("0x2A0A", "0x02", RegisterType.Regular, "", POLLING_CHANNEL_TIME_UNIT_TEXT,
                    GetRandomColor()));
                _registers.Add(new RegisterInfo("0x2A0A", "0x03", RegisterType.Regular, "", POLLING_CHANNEL_TIME_UNIT_TEXT,
                    GetRandomColor()));
                _registers.Add(new RegisterInfo("0x2A0A", "0x04", RegisterType.Regular, "", POLLING_CHANNEL_TIME_UNIT_TEXT,
                    GetRandomColor()));
                _registers.Add(new RegisterInfo("0x2A0A", "0x05", RegisterType.Regular, "", POLLING_CHANNEL_TIME_UNIT_TEXT,
                    GetRandomColor()));

                _registers.Add(new RegisterInfo("0x2A0B", "0x02", RegisterType.Regular, "", POLLING_CHANNEL_TIME_UNIT_TEXT,
                    GetRandomColor()));
                _registers.Add(new RegisterInfo("0x2A0B", "0x03", RegisterType.Regular, "", POLLING_CHANNEL_TIME_UNIT_TEXT,
                    GetRandomColor()));
                _registers.Add(new RegisterInfo("0x2A0B", "0x04", RegisterType.Regular, "", POLLING_CHANNEL_TIME_UNIT_TEXT,
                    GetRandomColor()));
                _registers.Add(new RegisterInfo("0x2A0B", "0x05", RegisterType.Regular, "", POLLING_CHANNEL_TIME_UNIT_TEXT,
                    GetRandomColor()));

                _registers.Add(new RegisterInfo("0x2315", "0x00", RegisterType.Acceleration, AccelerationUnits,
                    POLLING_CHANNEL_TIME_UNIT_TEXT, GetRandomColor()));

                _registers.Add(new RegisterInfo("0x2800", "0x05", RegisterType.Torque, TorqueUnits,
                    POLLING_CHANNEL_TIME_UNIT_TEXT,
                    GetRandomColor()));
                _registers.Add(new RegisterInfo("0x2800", "0x06", RegisterType.Torque, TorqueUnits,
                    POLLING_CHANNEL_TIME_UNIT_TEXT,
                    GetRandomColor()));
                _registers.Add(new RegisterInfo("0x2800", "0x07", RegisterType.Torque, TorqueUnits,
                    POLLING_CHANNEL_TIME_UNIT_TEXT,
                    GetRandomColor()));
                _registers.Add(new RegisterInfo("0x2800", "0x0c", RegisterType.Torque, TorqueUnits,
                    POLLING_CHANNEL_TIME_UNIT_TEXT,
                    GetRandomColor()));

                // The number of extra "0x2a03" entries comes from the controller's current value
                // of that object's subindex 0x00; if the object is not found, none are added.
                MCObject aObj = _myMC.getObjectByIndex("0x2a03", "0x00");
                if (aObj != null)
                {
                    // The count fits in a byte, so the loop adds 0 to 255 entries; for example, a
                    // value of 3 adds subindexes "0x01", "0x02" and "0x03".
                    Byte u8NumberOfActiveADCs = DataConverter.getNumericValueU8(aObj.Value);

                    for (int adcs = 1; adcs <= u8NumberOfActiveADCs; adcs++)
                    {
                        String sAuxSubIndex;
                        // Lowercase two-digit hex keeps the same "0x0c" style as the other table
                        // entries; GetRegisterInfo compares the strings ignoring case.
                        sAuxSubIndex = "0x" + adcs.ToString("X2").ToLower();

                        _registers.Add(new RegisterInfo("0x2a03", sAuxSubIndex, RegisterType.Regular, "ADC counts",
                            POLLING_CHANNEL_TIME_UNIT_TEXT, GetRandomColor()));
                    }
                }
            }
            else    //Developer access level
            {
                // Every group gets an entry under its own index and subindex, and so does each of
                // its sub-objects, all as Regular with "-" units. This makes everything the
                // controller lists selectable.
                foreach (MCObject aGroup in _myMC.RegisterList)
                {
                    _registers.Add(new RegisterInfo(aGroup.Index, aGroup.SubIndex, RegisterType.Regular,
                            "-", POLLING_CHANNEL_TIME_UNIT_TEXT, GetRandomColor()));
                   
                    if (aGroup.SubNumber > 0)
                    {
                        foreach (MCObject aRegister in aGroup.SubObjects)
                        {
                            _registers.Add(new RegisterInfo(aRegister.Index, aRegister.SubIndex, RegisterType.Regular,
                            "-", POLLING_CHANNEL_TIME_UNIT_TEXT, GetRandomColor()));
                        }
                    }                    
                }
            }
        }

        /// <summary>
        /// Case is ignored, so "0x2A0A" and "0x2a0a" are the same key. With duplicates,
        /// the last match wins. Returns null when nothing matches.
        /// </summary>
        private RegisterInfo GetRegisterInfo(string sIndex, string sSubIndex)
        {
            RegisterInfo returnRegInfo = null;

            // A full linear scan with no early exit, so building the list costs the number of
            // controller objects times the number of table rows.
            foreach (RegisterInfo aRegInfo in _registers)
            {
                if(String.Equals(aRegInfo.Index, sIndex, StringComparison.OrdinalIgnoreCase) && String.Equals(aRegInfo.SubIndex, sSubIndex, StringComparison.OrdinalIgnoreCase))
                {
                    returnRegInfo = aRegInfo;
                }
            }

            return returnRegInfo;
        }

        /// <summary>
        /// Fills the pool with the full standard palette. GetRandomColor calls this again whenever
        /// the pool is empty, so colors start to repeat once every palette color has been used.
        /// </summary>
        private void createColorsList()
        {
            Telerik.Windows.Controls.ColorPicker.StandardPalette palette = new Telerik.Windows.Controls.ColorPicker.StandardPalette();
            _colors = (List<Color>)palette.GetColors();
        }

        /// <summary>
        /// Draws without replacement: the picked color is removed from the pool, so later calls
        /// cannot return it until the pool is refilled.
        /// </summary>
        private Color GetRandomColor()
        {
            Color returnColor;

            if (_colors == null || _colors.Count < 1)
            {
                createColorsList();
            }

            // Next's upper bound is exclusive, so the index falls in 0 to Count−2. With one color
            // left, Next(0, 0) returns 0, that color is taken, and the next call refills the pool.
            int randIndex = _randomizer.Next(0, _colors.Count - 1);
            returnColor = _colors.ElementAt(randIndex);
            _colors.Remove(returnColor);

            return returnColor;
        }
    }
}
