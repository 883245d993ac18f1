/*
 * Maps the drive's motor description onto typed properties and converts some of them between drive
 * units and shown values. Peak current and the stepper run and stand-by currents are stored as per
 * mille of the rated current. Their bindings convert through SettingsSystemProtections using the
 * MotorRatedCurrent the model holds at that moment. The motor type selects torque or force wording
 * for labels and feeds static helpers that classify types. The microstep setting is shown as text
 * from a fixed list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MCManager.Models.Enums;

namespace MCManager.Models
{
    /// <summary>
    /// The motor: type (0x6402), rated current (0x6075, mA) and torque (0x6076, mNm), peak current
    /// and time (0x2702, per mille of the rated current and ms), maximum speed (0x6080, c/s),
    /// resistance and inductance (0x2331, mOhm and µH), mechanics (0x2703) and stepper
    /// settings (0x2704). Currents are kept in mA.
    /// </summary>
    public class SettingsMotor : SettingsBase
    {
        /// <summary>
        /// The position in this list is the bit count: entry n stands for a division by 2 to the n,
        /// from 0 for full step up to 8 for 1/256.
        /// </summary>
        private static readonly ObservableCollection<String> _microstepTexts = new ObservableCollection<String>
        {
            "Full step", "1/2", "1/4", "1/8", "1/16", "1/32", "1/64", "1/128", "1/256"
        };

        /// <summary>
        /// This converter turns a drive value into a shown value. The model passed in must be a
        /// SettingsMotor, or the cast throws InvalidCastException.
        /// </summary>
        private static double PerMilleToCurrent(SettingsBase model, double dPerMille)
        {
            return SettingsSystemProtections.GetCurrentUserValue(((SettingsMotor)model).MotorRatedCurrent, dPerMille);
        }

        /// <summary>
        /// This is the reverse of PerMilleToCurrent and is used when storing. Both read the rated
        /// current at call time, so changing MotorRatedCurrent changes how the same stored per
        /// mille is shown.
        /// </summary>
        private static double CurrentToPerMille(SettingsBase model, double dCurrent)
        {
            return SettingsSystemProtections.GetCurrentDriveValue(((SettingsMotor)model).MotorRatedCurrent, dCurrent);
        }

        private static readonly ObjectBinding[] _bindings =
        {
            B("MotorType", "0x6402"),
            B("MotorRatedCurrent", "0x6075"),
            B("MotorRatedTorque", "0x6076"),
            B("PeakCurrent", "0x2702", "0x01").Converted(PerMilleToCurrent, CurrentToPerMille),
            B("PeakTime", "0x2702", "0x02"),
            B("MaxMotorSpeed", "0x6080"),
            B("MotorResistance", "0x2331", "0x01"),
            B("Inductance", "0x2331", "0x02"),
            B("Stroke", "0x2703", "0x01").Per(1000),
            B("TorqueConstant", "0x2703", "0x02"),
            B("PairPoles", "0x2703", "0x03"),
            B("LinearPolePitch", "0x2703", "0x04").Per(1000),
            B("StepperMicrostepBits", "0x2704", "0x01"),
            B("UseEnhancedCurrentMode", "0x2704", "0x02"),
            B("StepperRunCurrent", "0x2704", "0x03").Converted(PerMilleToCurrent, CurrentToPerMille),
            B("StepperStandByCurrent", "0x2704", "0x04").Converted(PerMilleToCurrent, CurrentToPerMille),
            B("StepperStepsPerRevolution", "0x2704", "0x05")
        };

        /// <summary>
        /// MotorTypes is filled with every value of the enumeration. The microstep choices reuse
        /// the static list itself.
        /// </summary>
        public SettingsMotor()
        {
            MotorTypes = new ObservableCollection<MotorTypes>(Enum.GetValues(typeof(MotorTypes)).Cast<MotorTypes>());
            StepperMicrostepBitsValues = _microstepTexts;
        }

        internal override IEnumerable<ObjectBinding> Bindings
        {
            get { return _bindings; }
        }

        #region Motor type
        public MotorTypes MotorType
        {
            get { return Get<MotorTypes>(); }
            // The two labels that depend on the type are announced after the value is set, so a
            // bound view refreshes them as well.
            set { Set(value); OnPropertyChanged("MotorRatedTorqueText"); OnPropertyChanged("TorqueConstantText"); }
        }

        public ObservableCollection<MotorTypes> MotorTypes { get { return Get<ObservableCollection<MotorTypes>>(); } set { Set(value); } }

        public static bool IsLinear(MotorTypes motorType)
        {
            // Enum values are written as Enums.MotorTypes because, inside this class, MotorTypes
            // also names the collection property.
            return motorType == Enums.MotorTypes.CustomBrushlessLinear || motorType == Enums.MotorTypes.CustomVoiceCoil || motorType == Enums.MotorTypes.CustomDCBrushLinear;
        }

        /// <summary>
        /// Returns true for both the rotary and the linear brushless type. IsLinearBrushless and
        /// IsRotaryBrushless each test one of the two.
        /// </summary>
        public static bool IsBrushless(MotorTypes motorType)
        {
            return motorType == Enums.MotorTypes.CustomBrushless || motorType == Enums.MotorTypes.CustomBrushlessLinear;
        }

        public static bool IsLinearBrushless(MotorTypes motorType)
        {
            return motorType == Enums.MotorTypes.CustomBrushlessLinear;
        }

        public static bool IsRotaryBrushless(MotorTypes motorType)
        {
            return motorType == Enums.MotorTypes.CustomBrushless;
        }
        #endregion

        #region Electrical and mechanical values
        public uint MotorRatedCurrent { get { return Get<uint>(); } set { Set(value); } }
        public uint MotorRatedTorque { get { return Get<uint>(); } set { Set(value); } }
        public double PeakCurrent { get { return Get<double>(); } set { Set(value); } }
        public String PeakTime { get { return Get<String>(); } set { Set(value); } }
        public uint MaxMotorSpeed { get { return Get<uint>(); } set { Set(value); } }
        public UInt16 MotorResistance { get { return Get<UInt16>(); } set { Set(value); } }
        public double Inductance { get { return Get<double>(); } set { Set(value); } }
        public double Stroke { get { return Get<double>(); } set { Set(value); } }
        public String TorqueConstant { get { return Get<String>(); } set { Set(value); } }
        public String PairPoles { get { return Get<String>(); } set { Set(value); } }
        public double LinearPolePitch { get { return Get<double>(); } set { Set(value); } }
        #endregion

        #region Labels (force instead of torque for a linear motor)
        public String MotorRatedCurrentText { get { return "Rated current"; } }
        public String PeakCurrentText { get { return "Peak current"; } }
        /// <summary>
        /// IsLinear covers the linear brushless, voice coil and linear DC brush types, and for
        /// these the labels speak of force.
        /// </summary>
        public String MotorRatedTorqueText { get { return IsLinear(MotorType) ? "Rated force" : "Rated torque"; } }
        public String TorqueConstantText { get { return IsLinear(MotorType) ? "Force constant" : "Torque constant"; } }
        public String InductanceText { get { return "Phase to phase inductance"; } }
        public String MotorResistanceText { get { return "Phase to phase resistance"; } }
        #endregion

        #region Stepper
        public Byte StepperMicrostepBits { get { return Get<Byte>(); } set { Set(value); } }
        public ObservableCollection<String> StepperMicrostepBitsValues { get { return Get<ObservableCollection<String>>(); } set { Set(value); } }
        public bool UseEnhancedCurrentMode { get { return Get<bool>(); } set { Set(value); } }
        public String StepperRunCurrent { get { return Get<String>(); } set { Set(value); } }
        public String StepperStandByCurrent { get { return Get<String>(); } set { Set(value); } }
        public String StepperStepsPerRevolution { get { return Get<String>(); } set { Set(value); } }

        /// <summary>
        /// The drive offers the enhanced current mode when its object can be written.
        /// </summary>
        public bool CanConfigureEnhancedCurrentMode
        {
            // Returns false while Owner is null. Only otherwise does it ask the controller whether
            // 0x2704:02 is writable.
            get { return Owner != null && Controller.IsWritable("0x2704", "0x02"); }
        }

        /// <summary>
        /// The text of a microstep setting (the number of bits of the step division).
        /// </summary>
        public static String getStepperMicroStepBitsFromValue(Byte u8Bits)
        {
            // A bit count beyond the list falls back to its number as text. For example, 4 gives
            // "1/16" and 9 gives "9".
            return u8Bits < _microstepTexts.Count ? _microstepTexts[u8Bits] : u8Bits.ToString();
        }

        public static Byte getValueFromStepperMicroStepBits(String sText)
        {
            // Unknown text makes IndexOf return -1, which Math.Max raises to 0, meaning full step.
            // "1/8" maps to 3. A number text produced by the fallback above does not map back to
            // its value.
            return (Byte)Math.Max(0, _microstepTexts.IndexOf(sText));
        }
        #endregion
    }
}
