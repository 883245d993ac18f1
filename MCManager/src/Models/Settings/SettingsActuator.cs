/*
 * Models for the actuator settings of one drive: position and velocity sensors, brake, motor
 * enabling, shunt resistor and commutation. Each class lists static ObjectBinding entries that tie
 * a property name to an index and sub-index. SettingsBase.Load finds each bound object through the
 * owner's controller and sets the property of that name by reflection, and Store writes the
 * property back into the object's Value. The properties keep their values in the base's store,
 * keyed by the calling property's name, so a binding's name must match its property exactly.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MCManager.Models.Enums;
using MCManager.ViewModels.ViewHelpers;

namespace MCManager.Models
{
    /// <summary>
    /// The position and velocity sensors (0x2306). The sensors offered are those the program
    /// can name (with a text of their own).
    /// </summary>
    public class SettingsFeedbacks : SettingsBase
    {
        /// <summary>
        /// Sensor numbers become PositionFeedbacks and VelocityFeedbacks members through
        /// FromNumber, which rounds and calls Enum.ToObject, so a number with no named member still
        /// loads as an enum value.
        /// </summary>
        private static readonly ObjectBinding[] _bindings =
        {
            B("PositionSensor", "0x2306", "0x01"), B("VelocitySensor", "0x2306", "0x02")
        };

        internal override IEnumerable<ObjectBinding> Bindings
        {
            get { return _bindings; }
        }

        public PositionFeedbacks PositionSensor { get { return Get<PositionFeedbacks>(); } set { Set(value); } }
        public VelocityFeedbacks VelocitySensor { get { return Get<VelocityFeedbacks>(); } set { Set(value); } }

        public List<PositionFeedbacks> PositionSensorValues
        {
            get { return Named<PositionFeedbacks>(); }
        }

        public List<VelocityFeedbacks> VelocitySensorValues
        {
            get { return Named<VelocityFeedbacks>(); }
        }

        /// <summary>
        /// Keeps only the enum members whose field has a LocalizableDescriptionAttribute, in the
        /// order Enum.GetValues gives them. The lookup goes by the member's ToString name, so T
        /// must be an enum.
        /// </summary>
        internal static List<T> Named<T>()
        {
            return Enum.GetValues(typeof(T)).Cast<T>()
                       .Where(v => typeof(T).GetField(v.ToString()).IsDefined(typeof(LocalizableDescriptionAttribute), false)).ToList();
        }
    }

    /// <summary>
    /// Whether the motor has a brake (0x2307, "No"/"Yes"); the brake's output is set on the
    /// I/O page.
    /// </summary>
    public class SettingsBrake : SettingsBase
    {
        /// <summary>
        /// The list position is the drive number, so 0 reads as "No" and 1 as "Yes". Any other
        /// number loads as its decimal text. On Store, a text not in the list gives no number, and
        /// the object is left unchanged.
        /// </summary>
        private static readonly ObservableCollection<String> _yesNo = new ObservableCollection<String> { "No", "Yes" };

        private static readonly ObjectBinding[] _bindings =
        {
            B("IsBrakeAvailable", "0x2307").List(m => _yesNo)
        };

        internal override IEnumerable<ObjectBinding> Bindings
        {
            get { return _bindings; }
        }

        public String IsBrakeAvailable { get { return Get<String>(); } set { Set(value); } }
        public ObservableCollection<String> AvailableValues { get { return _yesNo; } }

        /// <summary>
        /// Availability depends on whether the controller reports 0x2307:00 as writable, not on the
        /// loaded Yes/No value.
        /// </summary>
        public bool IsBrakeModuleAvailable
        {
            get { return Controller.IsWritable("0x2307", "0x00"); }
        }
    }

    /// <summary>
    /// How the motor is enabled (0x2308): automatically at power up, and by the first general
    /// purpose input on drives without input mapping.
    /// </summary>
    public class SettingsEnableDisable : SettingsBase
    {
        /// <summary>
        /// These are plain bool bindings with no Mask, so any nonzero number loads as true, and
        /// Store writes 1 or 0.
        /// </summary>
        private static readonly ObjectBinding[] _bindings =
        {
            B("MotorEnableAutomatic", "0x2308", "0x01"), B("MotorEnableGPDI1", "0x2308", "0x02")
        };

        internal override IEnumerable<ObjectBinding> Bindings
        {
            get { return _bindings; }
        }

        public bool MotorEnableAutomatic { get { return Get<bool>(); } set { Set(value); } }
        public bool MotorEnableGPDI1 { get { return Get<bool>(); } set { Set(value); } }
    }

    /// <summary>
    /// The shunt (ballast) resistor (0x2103): duty used, threshold (mV) and hysteresis.
    /// </summary>
    public class SettingsShunt : SettingsBase
    {
        /// <summary>
        /// FromNumber rounds and clamps to the property's type, so a number of 300 loads into the
        /// Byte Hysteresis as 255.
        /// </summary>
        private static readonly ObjectBinding[] _bindings =
        {
            B("DutyUsed", "0x2103", "0x02"), B("Hysteresis", "0x2103", "0x03"), B("BallastThreshold", "0x2103", "0x04")
        };

        internal override IEnumerable<ObjectBinding> Bindings
        {
            get { return _bindings; }
        }

        public UInt16 DutyUsed { get { return Get<UInt16>(); } set { Set(value); } }
        public Byte Hysteresis { get { return Get<Byte>(); } set { Set(value); } }
        public int BallastThreshold { get { return Get<int>(); } set { Set(value); } }
    }

    /// <summary>
    /// Commutation (0x2320): sensor, initial angle determination and its process time (ms),
    /// current (per mille of the rated current, kept in mA) and tolerance, and the initial rotor
    /// angle (0.01°).
    /// </summary>
    public class SettingsCommutation : SettingsBase
    {
        /// <summary>
        /// The forced alignment method is at position 0 of the method list, so drive number 0
        /// selects it and enables the three CanConfigure properties.
        /// </summary>
        internal const String FORCED_ALIGNMENT = "Forced alignment method";

        private static readonly ObservableCollection<String> _methods = new ObservableCollection<String>
        {
            FORCED_ALIGNMENT, "Initial rotor position known", "Non incremental sensor used"
        };

        /// <summary>
        /// The method texts come from this instance's InitialAngleDeterminationValues.
        /// ProcessCurrent is converted with Owner.MotorSettings.MotorRatedCurrent, so the owner's
        /// motor settings must be set before Load or Store. Per(100) means a number of 4500 loads
        /// as 45.0°, and 45.0 is stored back as 4500.
        /// </summary>
        private static readonly ObjectBinding[] _bindings =
        {
            B("CommutationSensor", "0x2320", "0x01"),
            B("InitialAngleDetermination", "0x2320", "0x02").List(m => ((SettingsCommutation)m).InitialAngleDeterminationValues),
            B("ProcessTime", "0x2320", "0x03"),
            B("ProcessCurrent", "0x2320", "0x04").Converted(
                (m, d) => SettingsSystemProtections.GetCurrentUserValue(m.Owner.MotorSettings.MotorRatedCurrent, d),
                (m, d) => SettingsSystemProtections.GetCurrentDriveValue(m.Owner.MotorSettings.MotorRatedCurrent, d)),
            B("ProcessTolerance", "0x2320", "0x05"),
            B("InitialRotorAngle", "0x2320", "0x06").Per(100)
        };

        /// <summary>
        /// Every instance gets the same static collection, so a change to it shows in all
        /// commutation models.
        /// </summary>
        public SettingsCommutation()
        {
            InitialAngleDeterminationValues = _methods;
        }

        internal override IEnumerable<ObjectBinding> Bindings
        {
            get { return _bindings; }
        }

        public PositionFeedbacks CommutationSensor { get { return Get<PositionFeedbacks>(); } set { Set(value); } }
        public List<PositionFeedbacks> CommutationSensorValues { get { return SettingsFeedbacks.Named<PositionFeedbacks>(); } }
        public String InitialAngleDetermination { get { return Get<String>(); } set { Set(value); } }
        public ObservableCollection<String> InitialAngleDeterminationValues { get { return Get<ObservableCollection<String>>(); } set { Set(value); } }
        /// <summary>
        /// The text is written with the current culture on Load. On Store it is parsed back, and a
        /// text that fails to parse leaves the object unchanged.
        /// </summary>
        public String ProcessTime { get { return Get<String>(); } set { Set(value); } }
        public double ProcessCurrent { get { return Get<double>(); } set { Set(value); } }
        public String ProcessTolerance { get { return Get<String>(); } set { Set(value); } }
        public double InitialRotorAngle { get { return Get<double>(); } set { Set(value); } }

        /// <summary>
        /// The process is configured only with the forced alignment method.
        /// </summary>
        public bool CanConfigureProcessTime { get { return InitialAngleDetermination == FORCED_ALIGNMENT; } }
        public bool CanConfigureProcessCurrent { get { return InitialAngleDetermination == FORCED_ALIGNMENT; } }
        public bool CanConfigureProcessTolerance { get { return InitialAngleDetermination == FORCED_ALIGNMENT; } }
    }
}
