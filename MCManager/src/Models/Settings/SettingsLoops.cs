/*
 * Three settings models map the drive's position, velocity and current loop parameters onto typed
 * properties. Each class keeps one static table that ties a property name to an object index and
 * an optional sub-index, and returns that table through the Bindings override. Every property
 * reads and writes through Get and Set of the base class, and its name matches the name in its
 * binding. The velocity and current models also derive limits from the loop frequencies kept in
 * 0x2A0B. The current model also reads gain ranges and writability from the drive's objects.
 */
using System;
using System.Collections.Generic;

namespace MCManager.Models
{
    /// <summary>
    /// Position loop gains (0x2500).
    /// </summary>
    public class SettingsPositionLoop : SettingsBase
    {
        /// <summary>
        /// The table is shared by all instances. Each first argument is the name of a property
        /// below, so a rename must change both places together.
        /// </summary>
        private static readonly ObjectBinding[] _bindings =
        {
            B("ProportionalGain", "0x2500", "0x01"), B("IntegralGain", "0x2500", "0x02"),
            B("DerivativeGain", "0x2500", "0x03"), B("IntegralAWGain", "0x2500", "0x04"),
            B("VelocityFFGain", "0x2500", "0x05"), B("AccelerationFFGain", "0x2500", "0x06"),
            B("IntegralLimit", "0x2500", "0x07")
        };

        internal override IEnumerable<ObjectBinding> Bindings
        {
            get { return _bindings; }
        }

        public uint ProportionalGain { get { return Get<uint>(); } set { Set(value); } }
        public uint IntegralGain { get { return Get<uint>(); } set { Set(value); } }
        public uint DerivativeGain { get { return Get<uint>(); } set { Set(value); } }
        public uint IntegralAWGain { get { return Get<uint>(); } set { Set(value); } }
        public uint VelocityFFGain { get { return Get<uint>(); } set { Set(value); } }
        public uint AccelerationFFGain { get { return Get<uint>(); } set { Set(value); } }
        public uint IntegralLimit { get { return Get<uint>(); } set { Set(value); } }
    }

    /// <summary>
    /// Velocity loop gains (0x2501) and the loop's frequency (0x2A0B:03, Hz).
    /// </summary>
    public class SettingsVelocityLoop : SettingsBase
    {
        /// <summary>
        /// Unlike the position loop, sub-index 0x05 here is the acceleration feed forward gain and
        /// there is no velocity feed forward entry. The loop frequency comes from a separate
        /// object, 0x2A0B:03.
        /// </summary>
        private static readonly ObjectBinding[] _bindings =
        {
            B("ProportionalGain", "0x2501", "0x01"), B("IntegralGain", "0x2501", "0x02"),
            B("DerivativeGain", "0x2501", "0x03"), B("IntegralAWGain", "0x2501", "0x04"),
            B("AccelerationFFGain", "0x2501", "0x05"), B("IntegralLimit", "0x2501", "0x06"),
            B("VelocityLoopFrecuency", "0x2A0B", "0x03")
        };

        internal override IEnumerable<ObjectBinding> Bindings
        {
            get { return _bindings; }
        }

        public uint ProportionalGain { get { return Get<uint>(); } set { Set(value); } }
        public uint IntegralGain { get { return Get<uint>(); } set { Set(value); } }
        public uint DerivativeGain { get { return Get<uint>(); } set { Set(value); } }
        public uint IntegralAWGain { get { return Get<uint>(); } set { Set(value); } }
        public uint AccelerationFFGain { get { return Get<uint>(); } set { Set(value); } }
        public uint IntegralLimit { get { return Get<uint>(); } set { Set(value); } }
        public uint VelocityLoopFrecuency { get { return Get<uint>(); } set { Set(value); } }

        /// <summary>
        /// The highest bandwidth the tuning may ask for: a tenth of the loop's frequency (Hz).
        /// </summary>
        public double BandwidthHighBoundary
        {
            // Dividing by 10.0 keeps the fraction: a 20000 Hz loop gives 2000.0 Hz, and 25 Hz
            // gives 2.5 Hz rather than 2.
            get { return VelocityLoopFrecuency / 10.0; }
        }
    }

    /// <summary>
    /// Current (torque) loop gains (0x2502), torque offset (0x2505), the torque demand low pass
    /// filter (0x2504) and the loop's frequency (0x2A0B:02, Hz).
    /// </summary>
    public class SettingsCurrentLoop : SettingsBase
    {
        /// <summary>
        /// TorqueOffset names only the index 0x2505, with no sub-index, unlike every other entry in
        /// this table.
        /// </summary>
        private static readonly ObjectBinding[] _bindings =
        {
            B("ProportionalGain", "0x2502", "0x01"), B("IntegralGain", "0x2502", "0x02"),
            B("ConstantScaling", "0x2502", "0x03"),
            B("TorqueDemandLowPassFilterEnabled", "0x2504", "0x01"),
            B("TorqueDemandLowPassFilterCutoffFrequency", "0x2504", "0x02"),
            B("TorqueOffset", "0x2505"),
            B("CurrentLoopFrecuency", "0x2A0B", "0x02")
        };

        internal override IEnumerable<ObjectBinding> Bindings
        {
            get { return _bindings; }
        }

        public UInt16 ProportionalGain { get { return Get<UInt16>(); } set { Set(value); } }
        public UInt16 IntegralGain { get { return Get<UInt16>(); } set { Set(value); } }
        public Byte ConstantScaling { get { return Get<Byte>(); } set { Set(value); } }
        public Byte TorqueDemandLowPassFilterEnabled { get { return Get<Byte>(); } set { Set(value); } }
        public UInt16 TorqueDemandLowPassFilterCutoffFrequency { get { return Get<UInt16>(); } set { Set(value); } }
        public double TorqueOffset { get { return Get<double>(); } set { Set(value); } }
        public UInt16 CurrentLoopFrecuency { get { return Get<UInt16>(); } set { Set(value); } }

        /// <summary>
        /// These bounds repeat the sub-indices of the binding table instead of reading them from
        /// it, so a change to one must be made to the other as well.
        /// </summary>
        public UInt16 ProportionalGainMinValue { get { return (UInt16)MinOf("0x2502", "0x01"); } }
        public UInt16 ProportionalGainMaxValue { get { return (UInt16)MaxOf("0x2502", "0x01"); } }
        public UInt16 IntegralGainMinValue { get { return (UInt16)MinOf("0x2502", "0x02"); } }
        public UInt16 IntegralGainMaxValue { get { return (UInt16)MaxOf("0x2502", "0x02"); } }
        public Byte ConstantScalingMinValue { get { return (Byte)MinOf("0x2502", "0x03"); } }
        public Byte ConstantScalingMaxValue { get { return (Byte)MaxOf("0x2502", "0x03"); } }

        /// <summary>
        /// The filter can cut off at most at half the current loop's frequency.
        /// </summary>
        public UInt16 TorqueDemandLowPassFilterMaximumCutoffFrequency
        {
            // The integer division truncates, so both 10000 Hz and 10001 Hz allow 5000 Hz. A
            // UInt16 divided by 2 always fits back into UInt16.
            get { return (UInt16)(CurrentLoopFrecuency / 2); }
        }

        public bool CanConfigureTorqueDemandLowPassFilter
        {
            // Only the enable sub-index is checked. The filter's whole configuration hangs on that
            // one entry being writable.
            get { return Controller.IsWritable("0x2504", "0x01"); }
        }
    }
}
