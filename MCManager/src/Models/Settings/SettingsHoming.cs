/*
 * Two models of SettingsBase whose binding tables drive the base Load and Store: each property is
 * tied to one drive object with the default factor of 1, so the model holds the object's number
 * unchanged. Unit conversion is left to static helpers that callers use on their own. The homing
 * helpers answer, from the integer value of a HomingMethods member, which switches and pulses the
 * method needs. The friction helpers convert between the drive's millionths, per mille and
 * millivolts and the units the application shows.
 */
using System;
using System.Collections.Generic;
using MCManager.Models.Enums;

namespace MCManager.Models
{
    /// <summary>
    /// Homing: method (0x6098), offset (0x607C), speeds (0x6099), acceleration (0x609A), time
    /// out (0x2102:01, ms) and torque limit (0x2102:02, per mille of the rated torque); and which
    /// switches and pulses a method looks for (CiA 402 method numbers).
    /// </summary>
    public class SettingsHoming : SettingsBase
    {
        /// <summary>
        /// Returned for every method, whatever value is passed.
        /// </summary>
        private const String HOMING_IMAGE = "homing_48.png";

        /// <summary>
        /// One static array shared by every instance, the working and the Sync copy alike; entries
        /// without a sub-index get "0x00" from B.
        /// </summary>
        private static readonly ObjectBinding[] _bindings =
        {
            B("HomingMethod", "0x6098"), B("HomingOffset", "0x607c"),
            B("SpeedSwitchSearch", "0x6099", "0x01"), B("SpeedIndexSearch", "0x6099", "0x02"),
            B("HomingAcceleration", "0x609a"),
            B("HomingTimeout", "0x2102", "0x01"), B("TorqueLimit", "0x2102", "0x02")
        };

        /// <summary>
        /// Load and Store walk this table in order; an object the drive lacks is skipped.
        /// </summary>
        internal override IEnumerable<ObjectBinding> Bindings
        {
            get { return _bindings; }
        }

        /// <summary>
        /// Values live in the base dictionary under the property name, so Get gives default (enum
        /// 0, 0.0) until Load runs, and Set raises PropertyChanged only on a real change.
        /// </summary>
        public HomingMethods HomingMethod { get { return Get<HomingMethods>(); } set { Set(value); } }
        public double HomingOffset { get { return Get<double>(); } set { Set(value); } }
        public double SpeedSwitchSearch { get { return Get<double>(); } set { Set(value); } }
        public double SpeedIndexSearch { get { return Get<double>(); } set { Set(value); } }
        public double HomingAcceleration { get { return Get<double>(); } set { Set(value); } }
        /// <summary>
        /// On Load the object's number is rounded and clamped to 0..UInt32.MaxValue before it lands
        /// here.
        /// </summary>
        public uint HomingTimeout { get { return Get<uint>(); } set { Set(value); } }
        public double TorqueLimit { get { return Get<double>(); } set { Set(value); } }

        #region Methods
        /// <summary>
        /// Inclusive at both ends: Between(method, 7, 10) is true for the values 7, 8, 9 and 10.
        /// </summary>
        private static bool Between(HomingMethods method, int iFirst, int iLast)
        {
            return (int)method >= iFirst && (int)method <= iLast;
        }

        public static bool HomingMethodUsesPositiveSwitch(HomingMethods method)
        {
            return method == HomingMethods.PositiveLimitSwitch || method == HomingMethods.PositiveLimitSwitchOnly ||
                   Between(method, 7, 10) || Between(method, 23, 26);
        }

        public static bool HomingMethodUsesNegativeSwitch(HomingMethods method)
        {
            return method == HomingMethods.NegativeLimitSwitch || method == HomingMethods.NegativeLimitSwitchOnly ||
                   Between(method, 11, 14) || Between(method, 27, 30);
        }

        /// <summary>
        /// The ranges overlap those of the limit switch checks, so a method valued 8 answers true
        /// here and in HomingMethodUsesPositiveSwitch; callers can get more than one true.
        /// </summary>
        public static bool HomingMethodUsesHomeSwitch(HomingMethods method)
        {
            return Between(method, 3, 14) || Between(method, 19, 30);
        }

        public static bool HomingMethodUsesIndexPulse(HomingMethods method)
        {
            return Between(method, 1, 14) || method == HomingMethods.IndexPulseNegative || method == HomingMethods.IndexPulsePositive ||
                   method == HomingMethods.CurrentThresholdPositiveSpeedIndexPulse || method == HomingMethods.CurrentThresholdNegativeSpeedIndexPulse ||
                   method == HomingMethods.FollowingErrorPositiveSpeedIndexPulse || method == HomingMethods.FollowingErrorNegativeSpeedIndexPulse;
        }

        /// <summary>
        /// The picture of a method: the core ships one homing picture for all methods.
        /// </summary>
        public static String GetHomingMethodImage(HomingMethods method)
        {
            return HOMING_IMAGE;
        }

        /// <summary>
        /// The animation of a method; the core ships none, so there is none to play.
        /// </summary>
        public static String GetHomingMethodVideo(HomingMethods method)
        {
            return String.Empty;
        }

        /// <summary>
        /// Delegates to GetHomingMethodVideo, so it also gives an empty string.
        /// </summary>
        public static String GetHomingMotionMethodVideo(HomingMethods method)
        {
            return GetHomingMethodVideo(method);
        }
        #endregion
    }

    /// <summary>
    /// Friction compensation: friction and inertia of the load (0x2330, millionths), and its
    /// settings (0x2332): enables, gear ratio, Coulomb and breakaway friction (per mille of the
    /// rated torque), voltage ramp (mV) and dead bands.
    /// </summary>
    public class SettingsFrictionCompensation : SettingsBase
    {
        /// <summary>
        /// Drive value per application unit: 2.5 in the application is 2500000 on the drive.
        /// </summary>
        private const double COEFFICIENT_SCALE = 1e6;

        /// <summary>
        /// With factor 1 the properties hold raw drive numbers (millionths, per mille, mV); the
        /// static helpers below convert them for display. Bool properties load as number != 0 and
        /// store as 1 or 0.
        /// </summary>
        private static readonly ObjectBinding[] _bindings =
        {
            B("ViscousFrictionCoeffValue", "0x2330", "0x01"), B("InertiaValue", "0x2330", "0x02"),
            B("IsFrictionCompensationEnabled", "0x2332", "0x01"), B("IsVoltageCompensationEnabled", "0x2332", "0x02"),
            B("MotorShaftRevolutionsValue", "0x2332", "0x03"), B("DrivingShaftRevolutionsValue", "0x2332", "0x04"),
            B("CoulombFrictionCoeffValue", "0x2332", "0x05"), B("BreakawayFrictionCoeffValue", "0x2332", "0x06"),
            B("StartRampVoltageValue", "0x2332", "0x07"), B("EndRampVoltageValue", "0x2332", "0x08"),
            B("InertiaAccelerationDeadbandValue", "0x2332", "0x09"), B("FrictionVelocityDeadbandValue", "0x2332", "0x0a"),
            B("BreakawayVelocityThresholdValue", "0x2332", "0x0b")
        };

        internal override IEnumerable<ObjectBinding> Bindings
        {
            get { return _bindings; }
        }

        public UInt32 ViscousFrictionCoeffValue { get { return Get<UInt32>(); } set { Set(value); } }
        public UInt32 InertiaValue { get { return Get<UInt32>(); } set { Set(value); } }
        public bool IsFrictionCompensationEnabled { get { return Get<bool>(); } set { Set(value); } }
        public bool IsVoltageCompensationEnabled { get { return Get<bool>(); } set { Set(value); } }
        public uint MotorShaftRevolutionsValue { get { return Get<uint>(); } set { Set(value); } }
        public uint DrivingShaftRevolutionsValue { get { return Get<uint>(); } set { Set(value); } }
        public UInt32 CoulombFrictionCoeffValue { get { return Get<UInt32>(); } set { Set(value); } }
        public UInt32 BreakawayFrictionCoeffValue { get { return Get<UInt32>(); } set { Set(value); } }
        public UInt32 StartRampVoltageValue { get { return Get<UInt32>(); } set { Set(value); } }
        public UInt32 EndRampVoltageValue { get { return Get<UInt32>(); } set { Set(value); } }
        public uint InertiaAccelerationDeadbandValue { get { return Get<uint>(); } set { Set(value); } }
        public uint FrictionVelocityDeadbandValue { get { return Get<uint>(); } set { Set(value); } }
        public uint BreakawayVelocityThresholdValue { get { return Get<uint>(); } set { Set(value); } }

        #region Units
        /// <summary>
        /// Example: 1500000 gives 1.5.
        /// </summary>
        public static double GetInertiaOrViscousFrictionCoeffAppValue(UInt32 u32Value)
        {
            return u32Value / COEFFICIENT_SCALE;
        }

        public static UInt32 GetInertiaOrViscousFrictionCoeffDriveValue(double dValue)
        {
            // Rounds, then clamps to the UInt32 range: 2.5 gives 2500000, and any negative value
            // gives 0.
            return (UInt32)Math.Max(0, Math.Min(UInt32.MaxValue, Math.Round(dValue * COEFFICIENT_SCALE)));
        }

        /// <summary>
        /// Per mille of the rated torque to mNm.
        /// </summary>
        public static double GetCoulombAndBreakawayFrictionCoeffAppValue(UInt32 u32Value, MotionController motionController)
        {
            // Example: 250 per mille with a rated torque of 400 gives 250 * 400 / 1000.0 = 100
            // mNm.
            return u32Value * motionController.ConfigHelper.MotorSettings.MotorRatedTorque / 1000.0;
        }

        public static UInt32 GetCoulombAndBreakawayFrictionCoeffDriveValue(double dValue, MotionController motionController)
        {
            // Reads the rated torque from the working copy's motor settings, not from the Sync
            // copy.
            uint u32Rated = motionController.ConfigHelper.MotorSettings.MotorRatedTorque;
            // A rated torque of 0 gives 0 instead of dividing by zero; otherwise 100 mNm at 400
            // rated gives 100 * 1000 / 400 = 250 per mille, rounded and clamped to
            // 0..UInt32.MaxValue.
            return u32Rated == 0 ? 0 : (UInt32)Math.Max(0, Math.Min(UInt32.MaxValue, Math.Round(dValue * 1000.0 / u32Rated)));
        }

        /// <summary>
        /// Delegates to SettingsSystemProtections so ramp voltages show the same way as its
        /// voltages.
        /// </summary>
        public static double GetVoltageAppValue(UInt32 u32MilliVolts)
        {
            return SettingsSystemProtections.GetVoltageUserValue(u32MilliVolts);
        }

        public static UInt32 GetVoltageDriveValue(double dVolts)
        {
            return SettingsSystemProtections.GetVoltageDriveValue(dVolts);
        }
        #endregion
    }
}
