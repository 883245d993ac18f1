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

        public uint ProfileVelocity { get { return Get<uint>(); } set { Set(value); } }
        public uint ProfileAcceleration { get { return Get<uint>(); } set { Set(value); } }
        public uint ProfileDeceleration { get { return Get<uint>(); } set { Set(value); } }
        public Int16 TorqueSlope { get { return Get<Int16>(); } set { Set(value); } }

        public String TorqueSlopeUnits
        {
            get { return UnitsConverter.GetTorqueUnits(Controller) + "/s"; }
        }
    }
}
