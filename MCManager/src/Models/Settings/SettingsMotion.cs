using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MCManager.Models.Enums;

namespace MCManager.Models
{
    /// <summary>
    /// Motion: the mode of operation (0x6060; the modes offered are those the drive supports,
    /// 0x6502), the system polarity (0x607E position and velocity bits), the interpolation
    /// period (0x60C2: value and power of ten of seconds) and the buffer organization of the
    /// interpolated position mode (0x60C4:03).
    /// </summary>
    public class SettingsMotion : SettingsBase
    {
        private static readonly ObservableCollection<String> _polarityTexts = new ObservableCollection<String> { "Normal", "Inverted" };

        private static readonly ObjectBinding[] _bindings =
        {
            B("OperationMode", "0x6060"),
            B("SystemPolarity", "0x607e").Flag(0xC0).List(m => _polarityTexts),
            B("InterpolationPeriod", "0x60c2", "0x01"),
            B("InterpolationPeriodIndex", "0x60c2", "0x02"),
            B("BufferOrganization", "0x60c4", "0x03")
        };

        /// <summary>
        /// Bit of 0x6502 for each mode; the open loop modes use the manufacturer bits 16 and 17.
        /// </summary>
        private static readonly Dictionary<OperationMode, int> _supportedModeBits = new Dictionary<OperationMode, int>
        {
            { OperationMode.ProfilePosition, 0 }, { OperationMode.Velocity, 1 }, { OperationMode.ProfileVelocity, 2 },
            { OperationMode.ProfileTorque, 3 }, { OperationMode.Homing, 5 }, { OperationMode.InterpolatedPosition, 6 },
            { OperationMode.CyclicSyncPosition, 7 }, { OperationMode.CyclicSyncVelocity, 8 }, { OperationMode.CyclicSyncTorque, 9 },
            { OperationMode.OpenLoopScalar, 16 }, { OperationMode.OpenLoopVector, 17 }
        };

        internal override IEnumerable<ObjectBinding> Bindings
        {
            get { return _bindings; }
        }

        public OperationMode OperationMode
        {
            get { return Get<OperationMode>(); }
            set
            {
                Set(value);
                OnPropertyChanged("InterpolationPeriodIndexes");
                OnPropertyChanged("MinimumInterpolationTimePeriodValue");
                OnPropertyChanged("CanConfigureCyclicSettings");
                OnPropertyChanged("CanConfigureInterpolatedPositionSettings");
            }
        }

        public List<OperationMode> OperationModeValues
        {
            get
            {
                MCObject supported = Controller.getObjectByIndex("0x6502", "0x00");
                UInt32 u32Bits = supported == null ? UInt32.MaxValue : supported.SyncValue.getNumericValueU32();
                return _supportedModeBits.Where(mode => (u32Bits & (1u << mode.Value)) != 0).Select(mode => mode.Key).ToList();
            }
        }

        public String SystemPolarity { get { return Get<String>(); } set { Set(value); } }
        public ObservableCollection<String> SystemPolarityValues { get { return _polarityTexts; } }

        public Byte InterpolationPeriod { get { return Get<Byte>(); } set { Set(value); } }

        /// <summary>
        /// The interpolation period's unit as a power of ten of seconds (-3: ms).
        /// </summary>
        public decimal InterpolationPeriodIndex
        {
            get { return Get<decimal>(); }
            set { Set(value); OnPropertyChanged("MinimumInterpolationTimePeriodValue"); }
        }

        /// <summary>
        /// Milliseconds only in interpolated position mode, else milliseconds or tenths of them.
        /// </summary>
        public ObservableCollection<decimal> InterpolationPeriodIndexes
        {
            get
            {
                return OperationMode == OperationMode.InterpolatedPosition
                    ? new ObservableCollection<decimal> { -3 } : new ObservableCollection<decimal> { -3, -4 };
            }
        }

        /// <summary>
        /// The shortest period the drive follows: one position loop cycle (0x2A0B:04, Hz) in the
        /// chosen unit, at least 1.
        /// </summary>
        public Byte MinimumInterpolationTimePeriodValue
        {
            get
            {
                MCObject frequency = Controller.getObjectByIndex("0x2A0B", "0x04");
                double dHertz = frequency == null ? 0 : frequency.SyncValue.getNumericValueU32();
                if (dHertz <= 0)
                {
                    return 1;
                }
                double dPeriods = Math.Ceiling(1.0 / (dHertz * Math.Pow(10, (double)InterpolationPeriodIndex)) - 1e-9);
                return (Byte)Math.Max(1, Math.Min(Byte.MaxValue, dPeriods));
            }
        }

        public BufferOrganization BufferOrganization { get { return Get<BufferOrganization>(); } set { Set(value); } }

        public bool CanConfigureCyclicSettings
        {
            get { return OperationMode == OperationMode.CyclicSyncPosition || OperationMode == OperationMode.CyclicSyncVelocity || OperationMode == OperationMode.CyclicSyncTorque; }
        }

        public bool CanConfigureInterpolatedPositionSettings
        {
            get { return OperationMode == OperationMode.InterpolatedPosition; }
        }

        #region Kinds of mode
        public static bool IsPositionOperationMode(OperationMode mode)
        {
            return mode == OperationMode.ProfilePosition || mode == OperationMode.InterpolatedPosition ||
                   mode == OperationMode.CyclicSyncPosition || mode == OperationMode.Homing;
        }

        public static bool IsVelocityOperationMode(OperationMode mode)
        {
            return mode == OperationMode.Velocity || mode == OperationMode.ProfileVelocity || mode == OperationMode.CyclicSyncVelocity;
        }

        public static bool IsTorqueOperationMode(OperationMode mode)
        {
            return mode == OperationMode.ProfileTorque || mode == OperationMode.CyclicSyncTorque;
        }

        /// <summary>
        /// The unit of the motion a command source drives in the drive's mode of operation.
        /// </summary>
        public static String GetMotionUnits(MotionController motionController)
        {
            OperationMode mode = motionController.ConfigHelper.MotionSettings.OperationMode;
            if (IsVelocityOperationMode(mode))
            {
                return motionController.UnitsConverter.VelocityUnit;
            }
            if (IsTorqueOperationMode(mode))
            {
                return UnitsConverter.GetTorqueUnits(motionController);
            }
            return motionController.UnitsConverter.PositionUnit;
        }
        #endregion
    }

    /// <summary>
    /// Which loops a mode uses (0x2506): the position loop in velocity modes, and the torque
    /// loop.
    /// </summary>
    public class SettingsLoopsConfig : SettingsBase
    {
        private static readonly ObservableCollection<String> _yesNo = new ObservableCollection<String> { "No", "Yes" };

        private static readonly ObjectBinding[] _bindings =
        {
            B("VelocityModeUsePositionLoopValue", "0x2506", "0x01").List(m => _yesNo),
            B("EnableTorqueLoopValue", "0x2506", "0x02").List(m => _yesNo)
        };

        internal override IEnumerable<ObjectBinding> Bindings
        {
            get { return _bindings; }
        }

        public String VelocityModeUsePositionLoopValue { get { return Get<String>(); } set { Set(value); } }
        public String EnableTorqueLoopValue { get { return Get<String>(); } set { Set(value); } }
        public ObservableCollection<String> VelocityModeUsePositionLoopValues { get { return _yesNo; } }
        public ObservableCollection<String> EnableTorqueLoopValues { get { return _yesNo; } }

        public bool CanConfigureVelocityModeToUsePositionLoop
        {
            get { return Controller.IsWritable("0x2506", "0x01"); }
        }
    }
}
