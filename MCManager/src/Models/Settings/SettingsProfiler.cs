using System;
using System.Collections.Generic;

namespace MCManager.Models
{
    /// <summary>
    /// The profiler: profile velocity (0x6081), acceleration (0x6083), deceleration (0x6084) and
    /// torque slope (0x6087, per mille of the rated torque per second).
    /// </summary>
    public class SettingsProfiler : SettingsBase
    {
        private static readonly ObjectBinding[] _bindings =
        {
            B("ProfileVelocity", "0x6081"), B("ProfileAcceleration", "0x6083"),
            B("ProfileDeceleration", "0x6084"), B("TorqueSlope", "0x6087")
        };

        internal override IEnumerable<ObjectBinding> Bindings
        {
            get { return _bindings; }
        }

        public double ProfileVelocity { get { return Get<double>(); } set { Set(value); } }
        public double ProfileAcceleration { get { return Get<double>(); } set { Set(value); } }
        public double ProfileDeceleration { get { return Get<double>(); } set { Set(value); } }
        public double TorqueSlope { get { return Get<double>(); } set { Set(value); } }

        public String TorqueSlopeUnits
        {
            get { return UnitsConverter.GetTorqueUnits(Controller) + "/s"; }
        }
    }
}
