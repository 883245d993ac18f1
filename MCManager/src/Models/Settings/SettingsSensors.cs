/*
 * Exposes the drive's feedback-sensor objects as typed properties: a static table pairs each
 * property name with an object index and optional subindex, and the accessors call Get and Set of
 * SettingsBase, whose Bindings override returns that table. Text-valued objects carry option
 * lists, either fixed here or read from the owner's I/O settings. The SinCos offsets and gains
 * pass through a percent converter pair. The CanConfigure and IsAvailable flags ask the controller
 * whether a given object is writable. Static helpers convert between encoder swap texts and
 * values, and between an encoder's line count and its linear resolution, using the motor settings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace MCManager.Models
{
    /// <summary>
    /// The feedback sensors: digital encoder (swap mode 0x2311, type 0x2312, resolution 0x608F:
    /// increments per motor revolutions), digital halls (0x2321: polarity, step offset), analog
    /// halls (offsets 0x2341, gains 0x2342), analog signal (input 0x2345), SinCos encoder
    /// (offsets 0x2351 and gains 0x2352 in % of 65535, interpolation factor 0x2354,
    /// periods per revolution 0x2355), tachometer (0x2346: mV per rpm, input, offset mV) and SSI
    /// absolute encoder (0x2370: single-turn and multi-turn bits, clock frequency in kHz).
    /// </summary>
    public class SettingsSensors : SettingsBase
    {
        /// <summary>
        /// Position in this list is the value: GetEncoderSwapFromValue and GetValueFromEncoderSwap
        /// map index 0 to "Standard" and index 1 to "Inverted".
        /// </summary>
        private static readonly ObservableCollection<String> _swapTexts = new ObservableCollection<String> { "Standard", "Inverted" };
        private static readonly ObservableCollection<String> _encoderTypes = new ObservableCollection<String> { "Differential", "Single ended" };
        /// <summary>
        /// The order is the reverse of the swap list: here "Inverted" comes first, at index 0.
        /// </summary>
        private static readonly ObservableCollection<String> _hallsPolarities = new ObservableCollection<String> { "Inverted", "Standard" };
        /// <summary>
        /// Six entries, from 0º to 300º in 60º steps.
        /// </summary>
        private static readonly ObservableCollection<String> _hallsOffsets = new ObservableCollection<String> { "0º", "60º", "120º", "180º", "240º", "300º" };
        /// <summary>
        /// Powers of two as text: Range(0, 11) yields i = 0..10, and 1 &lt;&lt; i gives 1, 2, 4 …
        /// 1024, eleven entries in all.
        /// </summary>
        private static readonly ObservableCollection<String> _multipliers =
            new ObservableCollection<String>(Enumerable.Range(0, 11).Select(i => (1 << i).ToString()));

        /// <summary>
        /// SinCos offsets and gains are shown in % of the object's full range, with one decimal.
        /// </summary>
        private static double ToPercent(SettingsBase model, double dValue) { return Math.Round(dValue * 1000.0 / UInt16.MaxValue) / 10.0; }
        /// <summary>
        /// This is the inverse of ToPercent, but it does not round. For example, ToPercent of 32768
        /// is round(32768 × 1000 / 65535 = 500.0076) / 10 = 50.0. Going back, 50 % gives 50 × 65535
        /// / 100 = 32767.5, so a round trip can differ by a fraction of a count.
        /// </summary>
        private static double FromPercent(SettingsBase model, double dPercent) { return dPercent * UInt16.MaxValue / 100.0; }

        /// <summary>
        /// List attaches the texts a value is chosen from, and Converted attaches a pair of
        /// functions between the drive's value and the shown one. Lambdas taking m receive the
        /// model, so the analog input names are read through its owner each time the lambda runs
        /// rather than fixed here.
        /// </summary>
        private static readonly ObjectBinding[] _bindings =
        {
            B("DEncoderSwapMode", "0x2311").List(m => _swapTexts),
            B("DEncoderIncrementalEncoderType", "0x2312").List(m => _encoderTypes),
            B("DigitalEncoderTotalResolution", "0x608f", "0x01"), B("MotorRevolution", "0x608f", "0x02"),
            B("Polarity", "0x2321", "0x01").List(m => _hallsPolarities),
            B("HallsStepOffset", "0x2321", "0x03").List(m => _hallsOffsets),
            B("LinearHall1Offset", "0x2341", "0x01"), B("LinearHall2Offset", "0x2341", "0x02"), B("LinearHall3Offset", "0x2341", "0x03"),
            B("LinearGain1", "0x2342", "0x01"), B("LinearGain2", "0x2342", "0x02"), B("LinearGain3", "0x2342", "0x03"),
            B("ASignalInputUsed", "0x2345").List(m => m.Owner.IOSettings.AnalogInputNameValues),
            B("SinusOffset", "0x2351", "0x01").Converted(ToPercent, FromPercent),
            B("CosinusOffset", "0x2351", "0x02").Converted(ToPercent, FromPercent),
            B("SinusGain", "0x2352", "0x01").Converted(ToPercent, FromPercent),
            B("CosinusGain", "0x2352", "0x02").Converted(ToPercent, FromPercent),
            B("SinCosMultiplierFactor", "0x2354").List(m => _multipliers),
            B("SinCosResolution", "0x2355"),
            B("VoltagePerRpm", "0x2346", "0x01"),
            B("AnalogInputUsed", "0x2346", "0x02").List(m => m.Owner.IOSettings.AnalogInputNameValues),
            B("AnalogInputOffset", "0x2346", "0x03"),
            B("SSISingleTurnResolution", "0x2370", "0x01"), B("SSIMultiTurnResolution", "0x2370", "0x02"),
            B("SSIClockFrequency", "0x2370", "0x03")
        };

        /// <summary>
        /// The array is static, so every SettingsSensors instance returns the same bindings.
        /// </summary>
        internal override IEnumerable<ObjectBinding> Bindings
        {
            get { return _bindings; }
        }

        #region Digital encoder
        public String DEncoderSwapMode { get { return Get<String>(); } set { Set(value); } }
        public ObservableCollection<String> DEncoderSwapModeValues { get { return _swapTexts; } }
        public String DEncoderIncrementalEncoderType { get { return Get<String>(); } set { Set(value); } }
        public ObservableCollection<String> DEncoderIncrementalEncoderTypeValues { get { return _encoderTypes; } }
        /// <summary>
        /// Total resolution is counted over MotorRevolution revolutions: 0x608F:01 increments per
        /// 0x608F:02 revolutions, e.g. 4000 increments per 1 revolution.
        /// </summary>
        public uint DigitalEncoderTotalResolution { get { return Get<uint>(); } set { Set(value); } }
        public uint MotorRevolution { get { return Get<uint>(); } set { Set(value); } }

        /// <summary>
        /// Each flag asks the controller whether that object and subindex is writable on this
        /// drive. The plain encoder objects use subindex 0x00, and 0x608F uses 0x01 and 0x02.
        /// </summary>
        public bool CanConfigureDigitalEncoderType { get { return Controller.IsWritable("0x2312", "0x00"); } }
        public bool CanConfigureDigitalEncoderPolarity { get { return Controller.IsWritable("0x2311", "0x00"); } }
        public bool CanConfigureDigitalEncoderResolution { get { return Controller.IsWritable("0x608f", "0x01"); } }
        public bool CanUseMotorRevolutions { get { return Controller.IsWritable("0x608f", "0x02"); } }

        /// <summary>
        /// Maps a raw value to its text by position: 0 gives "Standard", 1 gives "Inverted".
        /// Anything else, including negatives, gives "Invalid value: " followed by the number, e.g.
        /// "Invalid value: 5".
        /// </summary>
        public static String GetEncoderSwapFromValue(int iValue)
        {
            return iValue >= 0 && iValue < _swapTexts.Count ? _swapTexts[iValue] : "Invalid value: " + iValue;
        }

        /// <summary>
        /// Reverse lookup returned as text: "Inverted" gives "1". An unknown or null text makes
        /// IndexOf return -1, which Math.Max lifts to 0, so it yields "0".
        /// </summary>
        public static String GetValueFromEncoderSwap(String sSwapMode)
        {
            return Math.Max(0, _swapTexts.IndexOf(sSwapMode)).ToString();
        }

        /// <summary>
        /// For a linear motor the encoder's resolution is per magnetic pole pitch (linear
        /// brushless) or per stroke; its linear resolution is the length of one line in µm.
        /// </summary>
        public static decimal GetLinearResolutionFromEncoderResolution(MotionController motionController, decimal dResolution)
        {
            // Worked example: a linear brushless motor with a 30 mm pole pitch has a length of
            // 30000 µm, and 1000 lines give 30 µm per line. A zero resolution returns 0 instead of
            // dividing by zero.
            decimal dLength = GetLinearLength(motionController);
            return dResolution == 0 ? 0 : dLength / dResolution;
        }

        public static decimal GetEncoderResolutionFromLinearResolution(MotionController motionController, decimal dLinearResolution)
        {
            // The same division works in this direction: 30000 µm over 30 µm per line gives back
            // 1000 lines. A zero linear resolution returns 0.
            decimal dLength = GetLinearLength(motionController);
            return dLinearResolution == 0 ? 0 : dLength / dLinearResolution;
        }

        private static decimal GetLinearLength(MotionController motionController)
        {
            SettingsMotor motor = motionController.ConfigHelper.MotorSettings;
            // Linear brushless motors measure over the pole pitch, and every other motor type over
            // the stroke. Both are in mm and are scaled by 1000 to µm on return.
            double dMillimetres = SettingsMotor.IsLinearBrushless(motor.MotorType) ? motor.LinearPolePitch : motor.Stroke;
            return (decimal)dMillimetres * 1000m;
        }
        #endregion

        #region Digital and analog halls
        public String Polarity { get { return Get<String>(); } set { Set(value); } }
        public ObservableCollection<String> PolarityValues { get { return _hallsPolarities; } }
        public String HallsStepOffset { get { return Get<String>(); } set { Set(value); } }
        public ObservableCollection<String> HallsStepOffsetValues { get { return _hallsOffsets; } }
        public bool CanConfigureDigitalHallsPolarity { get { return Controller.IsWritable("0x2321", "0x01"); } }
        public bool CanConfigureDigitalHallsStepOffset { get { return Controller.IsWritable("0x2321", "0x03"); } }
        /// <summary>
        /// Unlike the CanConfigure flags, this only checks that getObjectByIndex finds 0x2321:02,
        /// not that it is writable.
        /// </summary>
        public bool CanReadDigitalHallsValue { get { return Controller.getObjectByIndex("0x2321", "0x02") != null; } }

        /// <summary>
        /// Analog hall offsets and gains are bound as text with no converter, unlike the SinCos
        /// offsets and gains.
        /// </summary>
        public String LinearHall1Offset { get { return Get<String>(); } set { Set(value); } }
        public String LinearHall2Offset { get { return Get<String>(); } set { Set(value); } }
        public String LinearHall3Offset { get { return Get<String>(); } set { Set(value); } }
        public String LinearGain1 { get { return Get<String>(); } set { Set(value); } }
        public String LinearGain2 { get { return Get<String>(); } set { Set(value); } }
        public String LinearGain3 { get { return Get<String>(); } set { Set(value); } }
        #endregion

        #region Analog signal, SinCos, tachometer and SSI absolute encoder
        /// <summary>
        /// This and AnalogInputUsed choose from the same analog input names but bind different
        /// objects, 0x2345 and 0x2346:02.
        /// </summary>
        public String ASignalInputUsed { get { return Get<String>(); } set { Set(value); } }

        public String SinusOffset { get { return Get<String>(); } set { Set(value); } }
        public String CosinusOffset { get { return Get<String>(); } set { Set(value); } }
        public String SinusGain { get { return Get<String>(); } set { Set(value); } }
        public String CosinusGain { get { return Get<String>(); } set { Set(value); } }
        public String SinCosMultiplierFactor { get { return Get<String>(); } set { Set(value); } }
        public ObservableCollection<String> SinCosMultiplierFactorValues { get { return _multipliers; } }
        public uint SinCosResolution { get { return Get<uint>(); } set { Set(value); } }
        /// <summary>
        /// A single subindex, gain 0x2352:01, is the one probed for the whole SinCos configuration.
        /// </summary>
        public bool IsAvailableSinCosConfiguration { get { return Controller.IsWritable("0x2352", "0x01"); } }

        /// <summary>
        /// Tachometer values are held as text: mV per rpm, then the input used and its offset in
        /// mV.
        /// </summary>
        public String VoltagePerRpm { get { return Get<String>(); } set { Set(value); } }
        public String AnalogInputUsed { get { return Get<String>(); } set { Set(value); } }
        public String AnalogInputOffset { get { return Get<String>(); } set { Set(value); } }

        public uint SSISingleTurnResolution { get { return Get<uint>(); } set { Set(value); } }
        public uint SSIMultiTurnResolution { get { return Get<uint>(); } set { Set(value); } }
        public uint SSIClockFrequency { get { return Get<uint>(); } set { Set(value); } }
        #endregion
    }
}
