/*
 * Exposes the drive's current, voltage and temperature limits as typed properties bound to their
 * objects. Static helpers convert between the drive's units and the shown ones. Only MaxCurrent is
 * converted inside the binding table, using the rated current from the motor settings. The voltage
 * and temperature helpers take and return plain numbers, and the ones going to the drive round and
 * clamp to their object's integer type.
 */
using System;
using System.Collections.Generic;

namespace MCManager.Models
{
    /// <summary>
    /// The drive's protections: maximum current (0x6073, per mille of the motor rated current,
    /// kept in mA), software voltage (0x2101, mV) and temperature (0x20C2, m°C) limits, and the
    /// hardware limits they must stay within (read only).
    /// </summary>
    public class SettingsSystemProtections : SettingsBase
    {
        /// <summary>
        /// The first function converts the drive's per mille to mA and the second converts back.
        /// Both read MotorRatedCurrent from the owner's motor settings each time they run.
        /// </summary>
        private static readonly ObjectBinding[] _bindings =
        {
            B("MaxCurrent", "0x6073").Converted(
                (m, d) => GetCurrentUserValue(m.Owner.MotorSettings.MotorRatedCurrent, d),
                (m, d) => GetCurrentDriveValue(m.Owner.MotorSettings.MotorRatedCurrent, d)),
            B("MaximumSWVoltage", "0x2101", "0x02"),
            B("MinimumSWVoltage", "0x2101", "0x03"),
            B("MaximumHWVoltage", "0x2101", "0x04"),
            B("MinimumHWVoltage", "0x2101", "0x05"),
            B("MaximumSWTemperature", "0x20c2", "0x02"),
            B("MinimumSWTemperature", "0x20c2", "0x03"),
            B("MaximumHWTemperature", "0x20c2", "0x04"),
            B("MinimumHWTemperature", "0x20c2", "0x05"),
            B("MaximumHWPeakCurrent", "0x2706")
        };

        internal override IEnumerable<ObjectBinding> Bindings
        {
            get { return _bindings; }
        }

        public double MaxCurrent { get { return Get<double>(); } set { Set(value); } }
        public UInt32 MaximumSWVoltage { get { return Get<UInt32>(); } set { Set(value); } }
        public UInt32 MinimumSWVoltage { get { return Get<UInt32>(); } set { Set(value); } }
        public Int32 MaximumSWTemperature { get { return Get<Int32>(); } set { Set(value); } }
        public Int32 MinimumSWTemperature { get { return Get<Int32>(); } set { Set(value); } }
        public double MaximumHWVoltage { get { return Get<double>(); } set { Set(value); } }
        public double MinimumHWVoltage { get { return Get<double>(); } set { Set(value); } }
        public double MaximumHWTemperature { get { return Get<double>(); } set { Set(value); } }
        public double MinimumHWTemperature { get { return Get<double>(); } set { Set(value); } }
        public double MaximumHWPeakCurrent { get { return Get<double>(); } set { Set(value); } }

        #region Units
        /// <summary>
        /// mA to per mille of the rated current, rounded as the drive keeps it.
        /// </summary>
        public static double GetCurrentDriveValue(uint u32RatedCurrent, double dCurrent)
        {
            // Example: with a rated current of 2000 mA, 3000 mA gives 3000 × 1000 / 2000 = 1500 ‰.
            // A zero rated current returns 0 rather than dividing by zero.
            return u32RatedCurrent == 0 ? 0 : Math.Round(dCurrent * 1000.0 / u32RatedCurrent);
        }

        public static double GetCurrentUserValue(uint u32RatedCurrent, double dPerMille)
        {
            // Example: 1500 ‰ of 2000 mA is 1500 × 2000 / 1000 = 3000 mA. There is no rounding,
            // and a zero rated current gives 0.
            return dPerMille * u32RatedCurrent / 1000.0;
        }

        /// <summary>
        /// mV to V.
        /// </summary>
        public static double GetVoltageUserValue(double dMilliVolts)
        {
            return dMilliVolts / 1000.0;
        }

        public static UInt32 GetVoltageDriveValue(double dVolts)
        {
            // Rounds to whole mV, then clamps to UInt32's range before the cast: 48.0004 V gives
            // 48000, and -5 V gives 0 instead of wrapping.
            return (UInt32)Math.Max(0, Math.Min(UInt32.MaxValue, Math.Round(dVolts * 1000.0)));
        }

        /// <summary>
        /// m°C to °C.
        /// </summary>
        public static double GetTemperatureUserValue(double dMilliDegrees)
        {
            return dMilliDegrees / 1000.0;
        }

        public static Int32 GetTemperatureDriveValue(double dDegrees)
        {
            // The same for signed temperatures, clamped to Int32's range: -20.5 °C gives -20500
            // m°C.
            return (Int32)Math.Max(Int32.MinValue, Math.Min(Int32.MaxValue, Math.Round(dDegrees * 1000.0)));
        }
        #endregion
    }
}
