/*
 * Maps the drive's motion limits onto typed properties through a binding table and derives the
 * bounds offered for the two torque limits. The bounds of the negative limit are the drive's range
 * of 0x60E1, negated and swapped, so the drive's smallest value becomes the largest allowed one.
 * Every label text switches between torque and force wording on IsLinearMotor.
 */
using System;
using System.Collections.Generic;

namespace MCManager.Models
{
    /// <summary>
    /// Motion limits: software position limits (0x607D), maximum profile velocity (0x607F),
    /// acceleration and deceleration (0x60C5/0x60C6), torque limits (0x60E0 positive, 0x60E1
    /// negative, kept as a negative number) and the maximum torque at constant speed (0x6072).
    /// Torques are per mille of the rated torque.
    /// </summary>
    public class SettingsMotionLimits : SettingsBase
    {
        private static readonly ObjectBinding[] _bindings =
        {
            B("MinimumPosition", "0x607d", "0x01"), B("MaximumPosition", "0x607d", "0x02"),
            B("MaximumProfilerVelocity", "0x607f"),
            B("MaximumProfilerAcceleration", "0x60c5"), B("MaximumProfilerDeceleration", "0x60c6"),
            B("MaximumTorque", "0x60e0"), B("MinimumTorque", "0x60e1").Per(-1),
            B("MaxTorqueCtSpeed", "0x6072")
        };

        internal override IEnumerable<ObjectBinding> Bindings
        {
            get { return _bindings; }
        }

        public double MinimumPosition { get { return Get<double>(); } set { Set(value); } }
        public double MaximumPosition { get { return Get<double>(); } set { Set(value); } }
        public double MaximumProfilerVelocity { get { return Get<double>(); } set { Set(value); } }
        public uint MaximumProfilerAcceleration { get { return Get<uint>(); } set { Set(value); } }
        public uint MaximumProfilerDeceleration { get { return Get<uint>(); } set { Set(value); } }
        public double MaximumTorque { get { return Get<double>(); } set { Set(value); } }
        public double MinimumTorque { get { return Get<double>(); } set { Set(value); } }
        public Int16 MaxTorqueCtSpeed { get { return Get<Int16>(); } set { Set(value); } }

        public Int16 MaximumTorqueMinValue { get { return (Int16)MinOf("0x60e0"); } }
        /// <summary>
        /// The drive's maximum is clamped to Int16.MaxValue before the cast, so a larger limit
        /// cannot overflow the short.
        /// </summary>
        public Int16 MaximumTorqueMaxValue { get { return (Int16)Math.Min(Int16.MaxValue, MaxOf("0x60e0")); } }
        /// <summary>
        /// Negating the drive's largest value gives the lowest negative limit, after the same
        /// clamp. A maximum of 3000 gives -3000, and anything past 32767 gives -32767.
        /// </summary>
        public Int16 MinimumTorqueMinValue { get { return (Int16)(-Math.Min(Int16.MaxValue, MaxOf("0x60e1"))); } }
        /// <summary>
        /// Negating the drive's smallest value gives the upper bound. A minimum of 0 gives 0, so
        /// the negative limit can rise as far as zero.
        /// </summary>
        public Int16 MinimumTorqueMaxValue { get { return (Int16)(-MinOf("0x60e1")); } }

        /// <summary>
        /// Each label picks force wording for a linear motor and torque wording otherwise.
        /// </summary>
        public String TorqueLimitText { get { return IsLinearMotor ? "Force limits" : "Torque limits"; } }
        public String PositiveTorqueLimitText { get { return IsLinearMotor ? "Positive force limit" : "Positive torque limit"; } }
        public String NegativeTorqueLimitText { get { return IsLinearMotor ? "Negative force limit" : "Negative torque limit"; } }
        public String MaxTorqueCtSpeedText { get { return IsLinearMotor ? "Max force at constant speed" : "Max torque at constant speed"; } }
        public String MaxMotorTorqueText { get { return IsLinearMotor ? "Max motor force" : "Max motor torque"; } }
    }
}
