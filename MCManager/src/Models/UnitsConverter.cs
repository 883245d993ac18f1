/*
 * Keeps the units the user chose for one drive and turns values between them and the drive's own
 * units. Each motion unit maps to a Scale, and CountsPerUnit turns a Scale into counts per user
 * unit from the drive objects; torque units go through NativePerTorqueUnit instead. Native-to-user
 * divides by that factor and user-to-native multiplies, and the chosen-unit wrappers round and
 * clamp the result to the drive's integer type. The factors are read from the objects on each
 * call, so nothing is cached and a new read takes effect on the next conversion.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace MCManager.Models
{
    /// <summary>
    /// Converts one drive's values between drive units and the units the user chose. Drive
    /// units: counts (c, c/s, c/s2) for motion, per mille of the rated torque and of the rated
    /// current. The factors come from the drive's objects as last read: encoder increments per
    /// motor revolution (0x608F), feed in µm per revolution for linear units (0x6092), rated
    /// torque in mNm (0x6076) and rated current in mA (0x6075).
    /// </summary>
    public class UnitsConverter : INotifyPropertyChanged
    {
        #region Units
        /// <summary>
        /// These strings are both the shown unit names and the values compared in the setters and
        /// switches, so changing one changes what is accepted.
        /// </summary>
        private const String TORQUE_RATED = "‰ rated torque";
        private const String TORQUE_MNM = "mNm";
        private const String FORCE_RATED = "‰ cont force";
        private const String FORCE_MN = "mN";

        /// <summary>
        /// Counts is the drive's own unit with factor 1; Minutes serves rpm and rpm/s, where one
        /// revolution per minute is a sixtieth of a revolution per second.
        /// </summary>
        private enum Scale { Counts, Revolutions, Degrees, Minutes, Millimetres }

        /// <summary>
        /// Keys are compared case-sensitively, so "RPM" or "Deg" are refused. No key appears in
        /// more than one of the three tables, which lets GetScale look a unit up in all of them;
        /// velocity has no rev or deg entry.
        /// </summary>
        private static readonly Dictionary<String, Scale> _positionUnits = new Dictionary<String, Scale>
        {
            { "c", Scale.Counts }, { "rev", Scale.Revolutions }, { "deg", Scale.Degrees }, { "mm", Scale.Millimetres }
        };
        private static readonly Dictionary<String, Scale> _velocityUnits = new Dictionary<String, Scale>
        {
            { "c/s", Scale.Counts }, { "rpm", Scale.Minutes }, { "mm/s", Scale.Millimetres }
        };
        private static readonly Dictionary<String, Scale> _accelerationUnits = new Dictionary<String, Scale>
        {
            { "c/s2", Scale.Counts }, { "rpm/s", Scale.Minutes }, { "mm/s2", Scale.Millimetres }
        };
        #endregion

        private readonly MotionController _motionController;
        /// <summary>
        /// The defaults are the drive units, so a new converter returns values unchanged apart from
        /// rounding and clamping on the way to the drive.
        /// </summary>
        private String _sPositionUnit = "c";
        private String _sVelocityUnit = "c/s";
        private String _sAccelerationUnit = "c/s2";
        private String _sRotaryTorqueUnit = TORQUE_RATED;

        public event PropertyChangedEventHandler PropertyChanged;

        public UnitsConverter(MotionController motionController)
        {
            // Every conversion factor is read from this drive's objects; counts and per mille
            // torque read none.
            _motionController = motionController;
        }

        #region Chosen units
        public static IEnumerable<String> PositionUnits { get { return _positionUnits.Keys; } }
        public static IEnumerable<String> VelocityUnits { get { return _velocityUnits.Keys; } }
        public static IEnumerable<String> AccelerationUnits { get { return _accelerationUnits.Keys; } }
        /// <summary>
        /// Built anew on each call; unlike the motion lists, no table stands behind it.
        /// </summary>
        public static IEnumerable<String> RotaryTorqueUnits { get { return new[] { TORQUE_RATED, TORQUE_MNM }; } }

        public String PositionUnit
        {
            get { return _sPositionUnit; }
            set { SetUnit(ref _sPositionUnit, value, _positionUnits, "PositionUnit"); }
        }

        public String VelocityUnit
        {
            get { return _sVelocityUnit; }
            set { SetUnit(ref _sVelocityUnit, value, _velocityUnits, "VelocityUnit"); }
        }

        public String AccelerationUnit
        {
            get { return _sAccelerationUnit; }
            set { SetUnit(ref _sAccelerationUnit, value, _accelerationUnits, "AccelerationUnit"); }
        }

        /// <summary>
        /// Torque unit of a rotary axis: per mille of the rated torque, or mNm. A linear axis uses
        /// the matching force unit (see GetTorqueUnits).
        /// </summary>
        public String RotaryTorqueUnit
        {
            get { return _sRotaryTorqueUnit; }
            set
            {
                // Null is refused too, as it matches neither unit; the field keeps its old value
                // when this throws.
                if (value != TORQUE_RATED && value != TORQUE_MNM)
                {
                    throw new ArgumentException("Unknown torque unit: " + value);
                }
                _sRotaryTorqueUnit = value;
                OnPropertyChanged("RotaryTorqueUnit");
            }
        }

        private void SetUnit(ref String sField, String sValue, Dictionary<String, Scale> units, String sPropertyName)
        {
            // A null unit makes the dictionary throw ArgumentNullException rather than this
            // ArgumentException. PropertyChanged is raised even when the unit is set to the one it
            // already has.
            if (!units.ContainsKey(sValue))
            {
                throw new ArgumentException("Unknown unit: " + sValue);
            }
            sField = sValue;
            OnPropertyChanged(sPropertyName);
        }

        /// <summary>
        /// A unit in counts gives whole numbers; any other motion unit gives fractions.
        /// </summary>
        public bool IsIntegerPosition() { return _positionUnits[PositionUnit] == Scale.Counts; }
        public bool IsIntegerVelocity() { return _velocityUnits[VelocityUnit] == Scale.Counts; }
        public bool IsIntegerAcceleration() { return _accelerationUnits[AccelerationUnit] == Scale.Counts; }
        /// <summary>
        /// Per mille of rated torque is the drive's own torque unit, hence integer; mNm is not.
        /// </summary>
        public bool IsIntegerTorque() { return RotaryTorqueUnit == TORQUE_RATED; }
        #endregion

        #region Static helpers
        /// <summary>
        /// The torque unit of the drive: a force unit when its position unit is linear.
        /// </summary>
        public static String GetTorqueUnits(MotionController motionController)
        {
            // Only the returned label changes: RotaryTorqueUnit keeps its rotary value, and a
            // linear axis maps per mille to per mille of continuous force and mNm to mN.
            UnitsConverter converter = motionController.UnitsConverter;
            if (!IsLinearAxis(converter))
            {
                return converter.RotaryTorqueUnit;
            }
            return converter.RotaryTorqueUnit == TORQUE_RATED ? FORCE_RATED : FORCE_MN;
        }

        /// <summary>
        /// Unit of the rated torque (rated force on a linear axis).
        /// </summary>
        public static String GetRatedTorqueUnits(MotionController motionController)
        {
            // Independent of the chosen torque unit, since the rated value itself is given in mNm
            // or mN.
            return IsLinearAxis(motionController.UnitsConverter) ? FORCE_MN : TORQUE_MNM;
        }

        /// <summary>
        /// Counts suit both kinds of axis.
        /// </summary>
        public static bool isLinearUnits(String sUnit)
        {
            // A null or unknown string gives a null scale, which equals neither Scale, so only the
            // force checks can still make it true.
            return GetScale(sUnit) == Scale.Counts || GetScale(sUnit) == Scale.Millimetres || sUnit == FORCE_RATED || sUnit == FORCE_MN;
        }

        public static bool isRotaryUnits(String sUnit)
        {
            Scale? scale = GetScale(sUnit);
            // Every motion unit but mm is rotary, so "c" is both linear and rotary; the force
            // units are not rotary.
            return (scale != null && scale != Scale.Millimetres) || sUnit == TORQUE_RATED || sUnit == TORQUE_MNM;
        }

        private static bool IsLinearAxis(UnitsConverter converter)
        {
            // An axis is linear exactly when its position unit is mm; velocity and acceleration
            // units play no part.
            return _positionUnits[converter.PositionUnit] == Scale.Millimetres;
        }

        private static Scale? GetScale(String sUnit)
        {
            Scale scale;
            // Null is checked first because Dictionary.TryGetValue throws on a null key.
            if (sUnit != null && (_positionUnits.TryGetValue(sUnit, out scale) || _velocityUnits.TryGetValue(sUnit, out scale) || _accelerationUnits.TryGetValue(sUnit, out scale)))
            {
                return scale;
            }
            return null;
        }
        #endregion

        #region Drive factors
        private double GetObjectValue(String sIndex, String sSubIndex)
        {
            // The synchronised value is read as unsigned 32-bit on every call.
            return _motionController.getObjectByIndex(sIndex, sSubIndex).SyncValue.getNumericValueU32();
        }

        private double CountsPerRevolution
        {
            // Example: sub-index 0x01 = 4096 and 0x02 = 1 give 4096 counts per revolution; 10000
            // and 4 give 2500.
            get { return GetObjectValue("0x608F", "0x01") / GetObjectValue("0x608F", "0x02"); }
        }

        private double CountsPerUnit(Scale scale)
        {
            switch (scale)
            {
                case Scale.Revolutions: return CountsPerRevolution;
                // With 4096 counts per revolution one degree is 4096 / 360 ≈ 11.38 counts, and one
                // rpm is 4096 / 60 ≈ 68.27 c/s.
                case Scale.Degrees: return CountsPerRevolution / 360.0;
                case Scale.Minutes: return CountsPerRevolution / 60.0;
                // Example: 4096 counts per revolution with 0x6092 sub-index 0x01 = 5000 and 0x02 =
                // 1 gives 4096 × 1 × 1000 / 5000 = 819.2 counts per mm.
                case Scale.Millimetres: return CountsPerRevolution * GetObjectValue("0x6092", "0x02") * 1000.0 / GetObjectValue("0x6092", "0x01");
                // Counts, the drive unit, needs no factor and reads no object.
                default: return 1.0;
            }
        }

        private double CountsPerUnit(String sUnit, Dictionary<String, Scale> units)
        {
            Scale scale;
            // The unit must belong to this quantity's table: "rpm" given as a position unit throws
            // here, while NativeToUser would accept it.
            if (sUnit == null || !units.TryGetValue(sUnit, out scale))
            {
                throw new ArgumentException("Unknown unit: " + sUnit);
            }
            return CountsPerUnit(scale);
        }

        /// <summary>
        /// Drive torque units per user torque unit.
        /// </summary>
        private double NativePerTorqueUnit(String sUnit)
        {
            switch (sUnit)
            {
                case TORQUE_RATED:
                // Per mille is the drive's own torque unit, factor 1.
                case FORCE_RATED: return 1.0;
                case TORQUE_MNM:
                // Example: a rated torque of 2000 mNm gives 1000 / 2000 = 0.5 ‰ per mNm, so 100
                // mNm becomes 50 ‰; mN on a linear axis uses the same object.
                case FORCE_MN: return 1000.0 / GetObjectValue("0x6076", "0x00");
                default: throw new ArgumentException("Unknown torque unit: " + sUnit);
            }
        }
        #endregion

        #region Conversions with a given unit
        /// <summary>
        /// Native to user divides by counts per user unit, user to native multiplies: 8192 c at
        /// 4096 c/rev is 2 rev.
        /// </summary>
        public double positionNativeToUser(double dValue, String sUnit) { return dValue / CountsPerUnit(sUnit, _positionUnits); }
        public double positionUserToNative(double dValue, String sUnit) { return dValue * CountsPerUnit(sUnit, _positionUnits); }
        public double velocityNativeToUser(double dValue, String sUnit) { return dValue / CountsPerUnit(sUnit, _velocityUnits); }
        public double velocityUserToNative(double dValue, String sUnit) { return dValue * CountsPerUnit(sUnit, _velocityUnits); }
        public double accelerationNativeToUser(double dValue, String sUnit) { return dValue / CountsPerUnit(sUnit, _accelerationUnits); }
        public double accelerationUserToNative(double dValue, String sUnit) { return dValue * CountsPerUnit(sUnit, _accelerationUnits); }
        /// <summary>
        /// Example: 50 ‰ with a rated torque of 2000 mNm is 50 / 0.5 = 100 mNm.
        /// </summary>
        public double torqueNativeToUser(double dValue, String sUnit) { return dValue / NativePerTorqueUnit(sUnit); }
        public double torqueUserToNative(double dValue, String sUnit) { return dValue * NativePerTorqueUnit(sUnit); }

        /// <summary>
        /// Converts with any position, velocity, acceleration or torque unit.
        /// </summary>
        public double NativeToUser(double dValue, String sUnit)
        {
            // The unit alone picks the factor, so callers can convert in a unit other than the
            // chosen one; a string that is no motion unit is tried as a torque unit and throws if
            // it is not one either.
            return dValue / NativePerUnit(sUnit);
        }

        public double UserToNative(double dValue, String sUnit)
        {
            return dValue * NativePerUnit(sUnit);
        }

        private double NativePerUnit(String sUnit)
        {
            Scale? scale = GetScale(sUnit);
            return scale != null ? CountsPerUnit(scale.Value) : NativePerTorqueUnit(sUnit);
        }
        #endregion

        #region Conversions with the chosen units
        public double GetPositionUserValue(double dValue) { return positionNativeToUser(dValue, PositionUnit); }
        /// <summary>
        /// Rounded to whole counts but not clamped, and returned as a double.
        /// </summary>
        public double GetPositionDriveValue(double dValue) { return Math.Round(positionUserToNative(dValue, PositionUnit)); }
        public double GetVelocityUserValue(double dValue) { return velocityNativeToUser(dValue, VelocityUnit); }
        /// <summary>
        /// Negative results become 0 and results above UInt32.MaxValue become that maximum; for
        /// example −3.4 rounds to −3 and then becomes 0.
        /// </summary>
        public UInt32 GetVelocityDriveValue(double dValue) { return (UInt32)Clamp(velocityUserToNative(dValue, VelocityUnit), 0, UInt32.MaxValue); }
        public double GetAccelerationUserValue(double dValue) { return accelerationNativeToUser(dValue, AccelerationUnit); }
        public UInt32 GetAccelerationDriveValue(double dValue) { return (UInt32)Clamp(accelerationUserToNative(dValue, AccelerationUnit), 0, UInt32.MaxValue); }
        public double GetTorqueUserValue(double dValue) { return torqueNativeToUser(dValue, GetTorqueUnits(_motionController)); }
        /// <summary>
        /// Uses the label from GetTorqueUnits, so a linear axis converts with its force unit; 40000
        /// ‰ is clamped to 32767.
        /// </summary>
        public Int16 GetTorqueDriveValue(double dValue) { return (Int16)Clamp(torqueUserToNative(dValue, GetTorqueUnits(_motionController)), Int16.MinValue, Int16.MaxValue); }

        private static double Clamp(double dValue, double dMin, double dMax)
        {
            // Rounding comes before clamping, and Math.Round by default rounds halves to even, so
            // 2.5 becomes 2 and 3.5 becomes 4.
            return Math.Max(dMin, Math.Min(dMax, Math.Round(dValue)));
        }
        #endregion

        #region Current and rated torque
        public double currentRatedToValue(double dValue)
        {
            // Reads the rated current from the drive and hands it to the overload below.
            return currentRatedToValue(dValue, (UInt32)GetObjectValue("0x6075", "0x00"));
        }

        /// <summary>
        /// Per mille of the rated current to mA.
        /// </summary>
        public double currentRatedToValue(double dValue, UInt32 u32RatedCurrent)
        {
            // Example: 500 ‰ of a rated current of 3000 mA is 500 × 3000 / 1000 = 1500 mA.
            return dValue * u32RatedCurrent / 1000.0;
        }

        public double currentValueToRated(double dValue)
        {
            // Inverse of currentRatedToValue: 1500 mA with 3000 mA rated is 500 ‰.
            return dValue * 1000.0 / GetObjectValue("0x6075", "0x00");
        }

        /// <summary>
        /// mNm to per mille of the rated torque.
        /// </summary>
        public double torqueValueToRated(double dValue)
        {
            // Example: 100 mNm with 2000 mNm rated gives 50 ‰; unlike torqueUserToNative, this
            // ignores the chosen torque unit.
            return dValue * 1000.0 / GetObjectValue("0x6076", "0x00");
        }
        #endregion

        private void OnPropertyChanged(String sPropertyName)
        {
            // Copied to a local so the null check and the call use the same delegate even if a
            // handler is removed in between.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(sPropertyName));
            }
        }
    }
}
