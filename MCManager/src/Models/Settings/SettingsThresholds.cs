/*
 * Exposes the motion threshold objects as typed properties. Each one's allowed range comes from
 * MinOf and MaxOf of SettingsBase, narrowed to the property's own type. Maximums for UInt16 times
 * are capped at UInt16.MaxValue, and the torque window maximum at Int16.MaxValue, before casting.
 * Torque window time limits are divided by ten to show them in ms. Both torque labels switch to
 * force wording through IsLinearMotor.
 */
using System;
using System.Collections.Generic;

namespace MCManager.Models
{
    /// <summary>
    /// Motion thresholds: following error window and time out (0x6065/0x6066), position window
    /// (0x6067/0x6068), velocity window (0x606D/0x606E), velocity threshold (0x606F/0x6070)
    /// and torque window (0x2510, time in 0.1 ms). The limits are those of the objects' types.
    /// </summary>
    public class SettingsThresholds : SettingsBase
    {
        /// <summary>
        /// Each window is paired with its time object at the next index, except the torque window,
        /// whose value and time are two subindices of 0x2510.
        /// </summary>
        private static readonly ObjectBinding[] _bindings =
        {
            B("ErrorWindow", "0x6065"), B("ErrorTimeout", "0x6066"),
            B("PositionWindow", "0x6067"), B("PositionWindowTime", "0x6068"),
            B("VelocityWindow", "0x606d"), B("VelocityWindowTime", "0x606e"),
            B("VelocityThreshold", "0x606f"), B("VelocityThresholdTime", "0x6070"),
            B("TorqueWindow", "0x2510", "0x01"), B("TorqueWindowTime", "0x2510", "0x02")
        };

        /// <summary>
        /// A static array, so every SettingsThresholds instance shares these bindings.
        /// </summary>
        internal override IEnumerable<ObjectBinding> Bindings
        {
            get { return _bindings; }
        }

        public double ErrorWindow { get { return Get<double>(); } set { Set(value); } }
        public UInt16 ErrorTimeout { get { return Get<UInt16>(); } set { Set(value); } }
        public double PositionWindow { get { return Get<double>(); } set { Set(value); } }
        public UInt16 PositionWindowTime { get { return Get<UInt16>(); } set { Set(value); } }
        public double VelocityWindow { get { return Get<double>(); } set { Set(value); } }
        public UInt16 VelocityWindowTime { get { return Get<UInt16>(); } set { Set(value); } }
        public double VelocityThreshold { get { return Get<double>(); } set { Set(value); } }
        public UInt16 VelocityThresholdTime { get { return Get<UInt16>(); } set { Set(value); } }
        public double TorqueWindow { get { return Get<double>(); } set { Set(value); } }
        public UInt16 TorqueWindowTime { get { return Get<UInt16>(); } set { Set(value); } }

        #region Limits
        public double ErrorWindowMinValue { get { return MinOf("0x6065"); } }
        public double ErrorWindowMaxValue { get { return MaxOf("0x6065"); } }
        public UInt16 ErrorTimeoutMinValue { get { return (UInt16)MinOf("0x6066"); } }
        /// <summary>
        /// MaxOf returns a double, and a cast to UInt16 does not saturate out-of-range values.
        /// Capping at 65535 first keeps a wider limit from turning into an unrelated value; every
        /// time maximum below uses the same cap.
        /// </summary>
        public UInt16 ErrorTimeoutMaxValue { get { return (UInt16)Math.Min(UInt16.MaxValue, MaxOf("0x6066")); } }
        public double PositionWindowMinValue { get { return MinOf("0x6067"); } }
        public double PositionWindowMaxValue { get { return MaxOf("0x6067"); } }
        public UInt16 PositionWindowTimeMinValue { get { return (UInt16)MinOf("0x6068"); } }
        public UInt16 PositionWindowTimeMaxValue { get { return (UInt16)Math.Min(UInt16.MaxValue, MaxOf("0x6068")); } }
        public double VelocityWindowMinValue { get { return MinOf("0x606d"); } }
        public double VelocityWindowMaxValue { get { return MaxOf("0x606d"); } }
        public UInt16 VelocityWindowTimeMinValue { get { return (UInt16)MinOf("0x606e"); } }
        public UInt16 VelocityWindowTimeMaxValue { get { return (UInt16)Math.Min(UInt16.MaxValue, MaxOf("0x606e")); } }
        public double VelocityThresholdMinValue { get { return MinOf("0x606f"); } }
        public double VelocityThresholdMaxValue { get { return MaxOf("0x606f"); } }
        public UInt16 VelocityThresholdTimeMinValue { get { return (UInt16)MinOf("0x6070"); } }
        public UInt16 VelocityThresholdTimeMaxValue { get { return (UInt16)Math.Min(UInt16.MaxValue, MaxOf("0x6070")); } }
        public Int16 TorqueWindowMinValue { get { return (Int16)MinOf("0x2510", "0x01"); } }
        /// <summary>
        /// The torque window is an Int16, so its maximum is capped at 32767 before the cast in the
        /// same way.
        /// </summary>
        public Int16 TorqueWindowMaxValue { get { return (Int16)Math.Min(Int16.MaxValue, MaxOf("0x2510", "0x01")); } }
        /// <summary>
        /// The object counts in 0.1 ms, so dividing by 10.0 gives ms; e.g. a limit of 500 becomes
        /// 50.0. TorqueWindowTime itself is returned without this conversion.
        /// </summary>
        public double TorqueWindowTimeMinValue { get { return MinOf("0x2510", "0x02") / 10.0; } }
        public double TorqueWindowTimeMaxValue { get { return MaxOf("0x2510", "0x02") / 10.0; } }
        #endregion

        /// <summary>
        /// For linear motors both labels use force wording, otherwise torque wording.
        /// </summary>
        public String TorqueWindowText { get { return IsLinearMotor ? "Force window" : "Torque window"; } }
        public String TorqueWindowTimeText { get { return IsLinearMotor ? "Force window time" : "Torque window time"; } }
    }
}
