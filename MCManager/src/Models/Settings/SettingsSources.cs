/*
 * Exposes the command-source object and the settings of each source as typed properties; a static
 * table ties each property to its object index and subindex, and the accessors call Get and Set of
 * SettingsBase. Choice lists come from enums, a fixed PWM mode list, or the owner's I/O input and
 * output names. The two IsNew…Available flags report whether one particular subindex is writable
 * on the connected drive.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MCManager.Models.Enums;

namespace MCManager.Models
{
    /// <summary>
    /// The command source (0x2430) and its settings: analog input (0x2437), electronic gearing
    /// (0x2438), step and direction (0x2439), PWM input (0x2435) and internal generator
    /// (0x2436: function, amplitude, frequency, signaling output). Motion ranges, offsets and
    /// dead bands are in drive units of the mode's motion.
    /// </summary>
    public class SettingsSources : SettingsBase
    {
        /// <summary>
        /// Returned by PwmModeValues whenever nothing has been stored for it.
        /// </summary>
        private static readonly ObservableCollection<String> _pwmModes = new ObservableCollection<String> { "Single Input", "Dual Input" };

        /// <summary>
        /// Only the PWM mode, the analog input and the signaling output carry lists; CommandSource
        /// and ISignalFunctionType are enum-typed instead. Of 0x2435, subindices 0x01 to 0x04 and
        /// 0x07 are bound here.
        /// </summary>
        private static readonly ObjectBinding[] _bindings =
        {
            B("CommandSource", "0x2430"),
            B("AnalogInputUsed", "0x2437", "0x01").List(m => m.Owner.IOSettings.AnalogInputNameValues),
            B("AnalogInputOffset", "0x2437", "0x02"), B("AnalogInputMotionRange", "0x2437", "0x03"),
            B("IsAnalogInputMotionRangeReverse", "0x2437", "0x04"), B("AnalogInputMotionOffset", "0x2437", "0x05"),
            B("VelocityDeadbandPercentage", "0x2437", "0x06"), B("VelocityDeadband", "0x2437", "0x07"),
            B("InputGear", "0x2438", "0x01"), B("OutputGear", "0x2438", "0x02"),
            B("StepValue", "0x2439"),
            B("PwmMode", "0x2435", "0x01").List(m => _pwmModes),
            B("PWMMotionRange", "0x2435", "0x02"), B("IsPWMMotionRangeReverse", "0x2435", "0x03"),
            B("PWMMotionOffset", "0x2435", "0x04"), B("PWMVelocityDeadband", "0x2435", "0x07"),
            B("ISignalFunctionType", "0x2436", "0x01"), B("ISignalAmplitude", "0x2436", "0x02"),
            B("ISignalFrequency", "0x2436", "0x03"),
            B("ISignalDigOutSignaling", "0x2436", "0x04").List(m => m.Owner.IOSettings.DigitalOutputNameValues)
        };

        /// <summary>
        /// A static array, so every SettingsSources instance shares these bindings.
        /// </summary>
        internal override IEnumerable<ObjectBinding> Bindings
        {
            get { return _bindings; }
        }

        public CommandSources CommandSource { get { return Get<CommandSources>(); } set { Set(value); } }
        /// <summary>
        /// Builds a fresh list of every CommandSources member on each read, in the enum's value
        /// order.
        /// </summary>
        public List<CommandSources> CommandSourceValues { get { return Enum.GetValues(typeof(CommandSources)).Cast<CommandSources>().ToList(); } }

        #region Analog input
        public String AnalogInputUsed { get { return Get<String>(); } set { Set(value); } }
        public String AnalogInputOffset { get { return Get<String>(); } set { Set(value); } }
        public int AnalogInputMotionRange { get { return Get<int>(); } set { Set(value); } }
        public bool IsAnalogInputMotionRangeReverse { get { return Get<bool>(); } set { Set(value); } }
        public int AnalogInputMotionOffset { get { return Get<int>(); } set { Set(value); } }
        /// <summary>
        /// The dead band is bound two ways: as a percentage held in a byte, and as an absolute
        /// value at 0x2437:07.
        /// </summary>
        public Byte VelocityDeadbandPercentage { get { return Get<Byte>(); } set { Set(value); } }
        public uint VelocityDeadband { get { return Get<uint>(); } set { Set(value); } }
        /// <summary>
        /// True only when the controller reports 0x2437:03, the motion range, as writable.
        /// </summary>
        public bool IsNewAnalogInputConfigurationAvailable { get { return Controller.IsWritable("0x2437", "0x03"); } }
        #endregion

        #region Gearing and step and direction
        /// <summary>
        /// Input and output gear are held as text, while the step value is a double.
        /// </summary>
        public String InputGear { get { return Get<String>(); } set { Set(value); } }
        public String OutputGear { get { return Get<String>(); } set { Set(value); } }
        public double StepValue { get { return Get<double>(); } set { Set(value); } }
        #endregion

        #region PWM
        public String PwmMode { get { return Get<String>(); } set { Set(value); } }
        /// <summary>
        /// Unlike the other lists, this one can be replaced through the setter. When the stored
        /// value is null, the static two-entry list is returned.
        /// </summary>
        public ObservableCollection<String> PwmModeValues { get { return Get<ObservableCollection<String>>() ?? _pwmModes; } set { Set(value); } }
        public int PWMMotionRange { get { return Get<int>(); } set { Set(value); } }
        public bool IsPWMMotionRangeReverse { get { return Get<bool>(); } set { Set(value); } }
        public int PWMMotionOffset { get { return Get<int>(); } set { Set(value); } }
        public uint PWMVelocityDeadband { get { return Get<uint>(); } set { Set(value); } }
        /// <summary>
        /// True only when the controller reports 0x2435:02, the PWM motion range, as writable.
        /// </summary>
        public bool IsNewPWMConfigurationAvailable { get { return Controller.IsWritable("0x2435", "0x02"); } }
        #endregion

        #region Internal generator
        public InternalGeneratorFunctionType ISignalFunctionType { get { return Get<InternalGeneratorFunctionType>(); } set { Set(value); } }

        public ObservableCollection<InternalGeneratorFunctionType> ISignalFunctionTypeValues
        {
            // A new collection holding every InternalGeneratorFunctionType member is built on each
            // read, so two reads never return the same instance.
            get { return new ObservableCollection<InternalGeneratorFunctionType>(Enum.GetValues(typeof(InternalGeneratorFunctionType)).Cast<InternalGeneratorFunctionType>()); }
        }

        public double ISignalAmplitude { get { return Get<double>(); } set { Set(value); } }
        /// <summary>
        /// A byte, so the frequency can range only from 0 to 255.
        /// </summary>
        public Byte ISignalFrequency { get { return Get<Byte>(); } set { Set(value); } }
        public String ISignalDigOutSignaling { get { return Get<String>(); } set { Set(value); } }
        #endregion
    }
}
