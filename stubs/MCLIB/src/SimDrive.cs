// Stand-in for the native MCLIB library and the drive behind it: one simulated CAN adapter with one channel and
// N nodes (MCLIB_SIM_NODES, default 1; plus a virtual node when enabled). Each node has an object dictionary, the
// CiA 402 state machine and a motor model that integrates the elapsed wall-clock time whenever it is accessed.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace MCLIB
{
    /// <summary>The simulated motor's physics (fixed; the drive's objects are its settings).</summary>
    public static class SimMotor
    {
        public const Double Inertia = 2.5e-5;               // kg m^2
        public const Double ViscousFriction = 1e-3;         // N m s/rad
        public const Double CoulombFriction = 0.05;         // N m
        public const Double TorqueConstant = 1.0 / 3.0;     // N m/A
        public const Double Resistance = 4.0;               // ohm
        public const Double Inductance = 2.5e-3;            // H
        public const Double BusVoltage = 48.0;              // V
        public const Int32 CountsPerRevolution = 4000, PolePairs = 4, SinCosPeriods = 32;
        public const Int32 EncoderDirection = -1, HallDirection = -1, HallOffset = 2;
        public const Double SinAmplitude = 12000, CosAmplitude = 10500, SinOffset = 600, CosOffset = -450;
        public const Double ResolverOffset = 0.7;           // rad (electrical)
    }

    internal static class SimBus
    {
        internal static readonly Stopwatch Clock = Stopwatch.StartNew();
        internal static Boolean VirtualNodeEnabled;
        internal static SimDevice Device;
        private static readonly Object _lock = new Object();

        internal static void Scan()
        {
            lock (_lock)
            {
                if (Device == null) Device = new SimDevice();
                Device.Channel.Scan();
            }
        }
    }

    internal sealed class SimDevice : SimHandle
    {
        internal readonly SimChannel Channel = new SimChannel();
        internal const String FRIENDLY_NAME = "Simulated USB-to-CAN adapter", MANUFACTURER = "Simulated", HARDWARE_ID = "SIM-CAN-1", DRIVER_VERSION = "1.0";
    }

    internal sealed class SimChannel : SimHandle
    {
        private readonly Dictionary<Byte, SimNode> _allNodes = new Dictionary<Byte, SimNode>();
        internal List<SimNode> Nodes = new List<SimNode>();

        internal void Scan()
        {
            Int32 count;
            if (!Int32.TryParse(Environment.GetEnvironmentVariable("MCLIB_SIM_NODES"), out count) || count < 0) count = 1;
            List<SimNode> nodes = new List<SimNode>();
            for (Int32 id = 1; id <= count + (SimBus.VirtualNodeEnabled ? 1 : 0) && id < 128; id++)
            {
                Boolean isVirtual = id > count;
                SimNode node;
                if (!_allNodes.TryGetValue((Byte)id, out node) || node.IsVirtual != isVirtual)
                {
                    _allNodes[(Byte)id] = node = new SimNode((Byte)id, isVirtual);
                }
                nodes.Add(node);
            }
            foreach (SimNode node in _allNodes.Values) node.Present = nodes.Contains(node);
            Nodes = nodes;
        }

        internal SimNode NodeByID(Byte u8NodeID)
        {
            foreach (SimNode node in Nodes) if (node.NodeID == u8NodeID) return node;
            return null;
        }
    }

    internal sealed class SimNode : SimHandle
    {
        internal const Int32 FAULT_HISTORY_SIZE = 8;
        internal const Double DT = 1e-4, TAU_V = 1e-3, KPP = 200.0;
        internal const UInt32 ABORT_NO_OBJECT = 0x06020000, ABORT_NO_SUB = 0x06090011, ABORT_WRITE_ONLY = 0x06010001,
            ABORT_READ_ONLY = 0x06010002, ABORT_LENGTH = 0x06070010, ABORT_NO_ANSWER = 0x05040000, ABORT_VALUE = 0x06090030;
        internal const UInt16 FOLLOWING_ERROR = 0x8611;
        internal const UInt32 VENDOR_ID = 0x000001A5, REVISION = 288;
        /// <summary>The product codes the nodes take in turn (node 1 the first, node 4 the first again): MC7X, DigitalIN4P, Jallanex.</summary>
        internal static readonly UInt32[] PRODUCT_CODES = { 14403, 14402, 25 };
        internal const Int32 SET_POINT_BUFFER = 15;     // profile position set-points held: the one in progress and those waiting
        internal static readonly Byte[] HallSequence = { 4, 6, 2, 3, 1, 5 };

        internal enum Sm { NotReadyToSwitchOn, SwitchOnDisabled, ReadyToSwitchOn, SwitchedOn, OperationEnabled, QuickStopActive, FaultReactionActive, Fault }

        internal readonly Byte NodeID;
        internal readonly Boolean IsVirtual;
        internal Boolean Present = true;
        internal UInt32 CommunicationTimeout = 1000, StatusTransitionTimeout = 1000;
        internal Dictionary<UInt32, SimObject> Objects;
        private HashSet<UInt32> _indices;
        private readonly Dictionary<UInt32, NodeEventCallback> _eventCallbacks = new Dictionary<UInt32, NodeEventCallback>();
        private UInt32 _nextCallbackID = 1;
        internal readonly SimMonitoring Monitoring;
        internal readonly SimMacro Macro;
        internal readonly Dictionary<ETestType, SimTest> Tests = new Dictionary<ETestType, SimTest>();

        internal Sm State;
        internal Boolean IadpFinished;
        internal Double T, Theta, Omega, Torque;    // model time s; rotor rad, rad/s; motor torque N m
        internal Func<Double> Excite;               // a running test's excitation: torque, or NaN when it moves the rotor itself
        private UInt16 _controlword, _errorCode;
        private UInt32 _outputs;
        private readonly Dictionary<Int64, List<Int64>> _macros = new Dictionary<Int64, List<Int64>>();   // macro number -> code words
        internal const Int64 MACRO_END = unchecked((Int64)0xFFFFFFF1FFFFFFFF);
        private Double _posOffset, _pd, _vd, _ad, _td, _target, _fieldAngle, _generatorStart, _generatorCenter;
        private readonly List<Double> _setPoints = new List<Double>();     // profile position set-points waiting, in order
        private Boolean _moving, _setPointAck, _homing, _homed, _stopping, _searchStarted, _lastSwitch, _limitActive, _quiet, _generating;
        private Int32 _searchDir;

        internal SimNode(Byte u8NodeID, Boolean isVirtual)
        {
            NodeID = u8NodeID;
            IsVirtual = isVirtual;
            Monitoring = new SimMonitoring(this);
            Macro = new SimMacro(this);
            foreach (ETestType type in Enum.GetValues(typeof(ETestType))) Tests[type] = new SimTest(type, this);
            Init();
        }

        /// <summary>Power-on: defaults, state machine in Switch on disabled, motor at rest.</summary>
        internal void Init()
        {
            lock (this)
            {
                Objects = SimCatalog.Build();
                _indices = new HashSet<UInt32>();
                foreach (SimObject o in Objects.Values) _indices.Add(o.Index);
                State = Sm.SwitchOnDisabled;
                Omega = Torque = _posOffset = _vd = _ad = _td = 0;
                _controlword = _errorCode = 0;
                _outputs = 0;
                _moving = _homing = _homed = IadpFinished = _quiet = _generating = false;
                _setPoints.Clear();
                Macro.Running = false;
                T = SimBus.Clock.Elapsed.TotalSeconds;
            }
        }

        internal void ClearAllRegisters()
        {
            lock (this) { foreach (SimObject o in Objects.Values) { o.Value = 0; o.Text = ""; } _quiet = false; }
        }

        #region Time

        internal void Update()
        {
            lock (this)
            {
                Double now = SimBus.Clock.Elapsed.TotalSeconds;
                if (_quiet && Excite == null && !Monitoring.Filling) { T = Math.Max(T, now); return; }
                while (T + DT <= now) { Step(); T += DT; }
            }
        }

        private void Step()
        {
            Double torque = 0;
            if (Excite != null) torque = Excite();
            else if (State == Sm.OperationEnabled || State == Sm.QuickStopActive) torque = Control();
            if (!Double.IsNaN(torque)) Dynamics(torque);
            Torque = Double.IsNaN(torque) ? 0 : torque;
            if (Monitoring.Filling) Monitoring.Sample();
            SByte mode = Mode;
            if (Excite == null && State == Sm.OperationEnabled && (mode == 1 || mode == 6) && Get(0x6065, 0) != 0xFFFFFFFF
                && Math.Abs(_pd - Counts) > Get(0x6065, 0))
            {
                Fault(FOLLOWING_ERROR);
            }
            _quiet = Omega == 0 && Torque == 0 && _vd == 0 && !_moving && !_homing && !_generating && Excite == null;
            if (Macro.Running) { Macro.Step(); _quiet = false; }
        }

        /// <summary>J dw/dt = T - B w - Tc sign(w), with the rotor held by static friction while |T| is within Tc.</summary>
        private void Dynamics(Double torque)
        {
            if (Omega == 0 && Math.Abs(torque) <= SimMotor.CoulombFriction) return;
            Double coulomb = SimMotor.CoulombFriction * Math.Sign(Omega != 0 ? Omega : torque);
            Double w = Omega + DT * (torque - SimMotor.ViscousFriction * Omega - coulomb) / SimMotor.Inertia;
            if (Omega != 0 && Math.Sign(w) != Math.Sign(Omega) && Math.Abs(torque) <= SimMotor.CoulombFriction) w = 0;
            Omega = w;
            Theta += w * DT;
        }

        /// <summary>The drive's profile generators and loops: the demand is followed within the torque limit.</summary>
        private Double Control()
        {
            SByte mode = Mode;
            Double k = 2 * Math.PI / SimMotor.CountsPerRevolution;
            Double tmax = Get(0x6072, 0) / 1000.0 * RatedTorque;
            Boolean halt = (_controlword & 0x100) != 0;
            if (State == Sm.QuickStopActive)
            {
                Ramp(0, Get(0x6085, 0), Get(0x6085, 0));
                // Once stopped, the node always falls to Switch on disabled, as CiA 402 quick stop
                // option codes 1 to 3 do. Codes 5 to 8, which stay in Quick stop active, are not
                // modelled, because 0x605A is never read.
                if (_vd == 0 && Math.Abs(Omega) < 1e-3) { State = Sm.SwitchOnDisabled; Omega = 0; return 0; }
            }
            else if (mode == 1) ProfilePosition(halt);
            else if (mode == 3) Ramp(halt ? 0 : (Int32)Get(0x60FF, 0), Get(0x6083, 0), Get(0x6084, 0));
            else if (mode == 6) Homing();
            else if (mode == 4)
            {
                Double target = halt ? 0 : (Int16)Get(0x6071, 0), slope = Get(0x6087, 0);
                _td = slope == 0 ? target : _td + Math.Max(-slope * DT, Math.Min(slope * DT, target - _td));
                _limitActive = Math.Abs(_td / 1000.0 * RatedTorque) > tmax;
                return Math.Max(-tmax, Math.Min(tmax, _td / 1000.0 * RatedTorque));
            }
            else if ((mode == -1 || mode == -2) && _indices.Contains(0x2D00)) return OpenLoop(mode);
            else if ((mode == 7 || mode == 8) && Get(0x2430, 0) == 6 && _indices.Contains(0x2436)) Generator();
            else { _vd = _ad = 0; _generating = false; }
            Double error = _pd - Counts;
            if (_vd == 0 && Math.Abs(Omega) < 1e-6 && (mode == 3 || Math.Abs(error) < 1e-3))
            {
                if (mode != 3) Theta = _pd * k;
                Omega = 0;
                return 0;
            }
            Double wd = _vd * k + (mode == 3 ? 0 : KPP * error * k);
            Double alpha = _ad * k + (wd - Omega) / TAU_V;
            Double torque = SimMotor.Inertia * alpha + SimMotor.ViscousFriction * Omega
                + SimMotor.CoulombFriction * Math.Sign(Omega != 0 ? Omega : wd);
            _limitActive = Math.Abs(torque) > tmax;
            return Math.Max(-tmax, Math.Min(tmax, torque));
        }

        /// <summary>Moves the velocity demand toward a target at the acceleration (speeding up) or deceleration.</summary>
        private void Ramp(Double target, Double acc, Double dec)
        {
            Double dv = target - _vd, rate = (_vd * dv > 0 || _vd == 0) ? acc : dec;
            Double step = Math.Max(-rate * DT, Math.Min(rate * DT, dv));
            _ad = step / DT;
            _vd += step;
            _pd += _vd * DT;
        }

        private void ProfilePosition(Boolean halt)
        {
            if (!_moving) { _vd = _ad = 0; return; }
            Double dec = Get(0x6084, 0), dist = _target - _pd;
            Double vDes = halt ? 0 : Math.Sign(dist) * Math.Min(Get(0x6081, 0), Math.Sqrt(2 * dec * Math.Abs(dist)));
            Ramp(vDes, Get(0x6083, 0), dec);
            if (Math.Abs(_target - _pd) <= Math.Max(0.5, Math.Abs(_vd) * DT) && Math.Abs(_vd) <= 2 * dec * DT)
            {
                _pd = _target;
                _vd = _ad = 0;
                _moving = _setPoints.Count > 0;     // the next buffered set-point, if any, starts from here
                if (_moving) { _target = _setPoints[0]; _setPoints.RemoveAt(0); }
            }
        }

        /// <summary>Open loop (-1 scalar, -2 vector): 0x2D00:01 (of 32767 the bus voltage) across the winding, at a field angle that
        /// turns at 0x2D00:02 Hz (scalar) or on the rotor's quadrature axis (vector); the current it drives against the back EMF
        /// makes the torque.</summary>
        private Double OpenLoop(SByte mode)
        {
            Double volts = (Int32)Get(0x2D00, 1) / 32767.0 * SimMotor.BusVoltage;
            _fieldAngle += 2 * Math.PI * (Int32)Get(0x2D00, 2) * DT;
            Double quadrature = mode == -2 ? 1 : Math.Sin(_fieldAngle - ElectricalAngle);
            _pd = Counts;
            _vd = _ad = 0;
            return SimMotor.TorqueConstant * (volts * quadrature - SimMotor.TorqueConstant * Omega) / SimMotor.Resistance;
        }

        /// <summary>The internal generator (command source 6) as the position demand of the interpolated modes: 0x2436:02 counts
        /// about the position it started at, at 0x2436:03 Hz, a sine (function 0) or else a square wave (+ the first half period).</summary>
        private void Generator()
        {
            if (!_generating) { _generating = true; _generatorStart = T; _generatorCenter = _pd; }
            Double phase = 2 * Math.PI * Get(0x2436, 3) * (T - _generatorStart) % (2 * Math.PI);
            Double position = _generatorCenter + Get(0x2436, 2) * (Get(0x2436, 1) == 0 ? Math.Sin(phase) : phase < Math.PI ? 1 : -1);
            Double velocity = (position - _pd) / DT;
            _ad = (velocity - _vd) / DT;
            _vd = velocity;
            _pd = position;
        }

        /// <summary>Methods 35/37 take the current position (from their start edge, in any state); the others search the home
        /// switch edge.</summary>
        private void Homing()
        {
            if (!_homing) { _vd = _ad = 0; return; }
            SByte method = (SByte)Get(0x6098, 0);
            if (method == 35 || method == 37)
            {
                _posOffset = (Int32)Get(0x607C, 0) - Counts;
                _homing = false;
                _homed = true;
                return;
            }
            Boolean homeSwitch = HomeSwitch;
            if (!_searchStarted) { _searchDir = homeSwitch ? -1 : 1; _searchStarted = true; _lastSwitch = homeSwitch; }
            Double acc = Get(0x609A, 0);
            Ramp(_stopping ? 0 : _searchDir * (Double)Get(0x6099, 1), acc, acc);
            if (!_stopping && homeSwitch != _lastSwitch)
            {
                _posOffset = (Int32)Get(0x607C, 0) - Counts;
                _stopping = true;
            }
            if (_stopping && _vd == 0) { _homing = false; _homed = true; }
            _lastSwitch = homeSwitch;
        }

        internal void EndTest()
        {
            lock (this)
            {
                Excite = null;
                _quiet = false;
                if (State == Sm.OperationEnabled) ResetDemand();
            }
        }

        private void ResetDemand()
        {
            _pd = Counts;
            _vd = Omega * SimMotor.CountsPerRevolution / (2 * Math.PI);
            _ad = _td = 0;
            _moving = _homing = _generating = false;
            _setPoints.Clear();
            _fieldAngle = ElectricalAngle;
        }

        internal void Fault(UInt16 u16ErrorCode)
        {
            State = Sm.Fault;
            _errorCode = u16ErrorCode;
            Int64 count = Math.Min(Get(0x1003, 0) + 1, FAULT_HISTORY_SIZE);
            for (Byte sub = (Byte)count; sub > 1; sub--) Objects[SimCatalog.Key(0x1003, sub)].Value = Get(0x1003, (Byte)(sub - 1));
            Objects[SimCatalog.Key(0x1003, 1)].Value = u16ErrorCode;
            Objects[SimCatalog.Key(0x1003, 0)].Value = count;
        }

        #endregion

        #region Model values

        internal SByte Mode { get { return (SByte)Get(0x6060, 0); } }
        internal Double Counts { get { return Theta * SimMotor.CountsPerRevolution / (2 * Math.PI); } }
        internal Double RatedTorque { get { return Get(0x6076, 0) / 1000.0; } }
        internal Boolean HomeSwitch { get { return Theta >= Math.PI; } }
        internal Double ElectricalAngle { get { return SimMotor.PolePairs * Theta; } }

        internal Byte HallCode
        {
            get
            {
                Double angle = SimMotor.HallDirection * ElectricalAngle % (2 * Math.PI);
                if (angle < 0) angle += 2 * Math.PI;
                return HallSequence[((Int32)(angle / (Math.PI / 3)) + SimMotor.HallOffset) % 6];
            }
        }

        internal Int64 Get(UInt32 u32Index, Byte u8SubIndex) { return Value(Objects[SimCatalog.Key(u32Index, u8SubIndex)]); }

        private UInt16 Statusword()
        {
            UInt16[] bits = { 0x00, 0x40, 0x21, 0x33, 0x37, 0x17, 0x1F, 0x08 };
            Int32 sw = bits[(Int32)State] | 0x200 | (_limitActive ? 0x800 : 0);
            SByte mode = Mode;
            if (State != Sm.OperationEnabled && mode != 6) return (UInt16)sw;   // homing's bits tell of a home taken in any state
            Double velocity = Omega * SimMotor.CountsPerRevolution / (2 * Math.PI);
            if (mode == 1)
            {
                if (!_moving && Math.Abs(Counts - _pd) <= Get(0x6067, 0)) sw |= 0x400;
                if (_setPointAck) sw |= 0x1000;
                if (Math.Abs(_pd - Counts) > Get(0x6065, 0)) sw |= 0x2000;
            }
            else if (mode == 3)
            {
                if (Math.Abs((Int32)Get(0x60FF, 0) - velocity) <= Get(0x606D, 0)) sw |= 0x400;
                if (Math.Abs(velocity) <= Get(0x606F, 0)) sw |= 0x1000;
            }
            else if (mode == 4 && _td == (Int16)Get(0x6071, 0)) sw |= 0x400;
            else if ((mode == 7 || mode == 8) && _generating) sw |= 0x1000;
            else if (mode == 6)
            {
                if (!_homing) sw |= 0x400;
                if (_homed) sw |= 0x1000;
            }
            return (UInt16)sw;
        }

        /// <summary>An object's value: computed by the model for the objects it produces, else what was last written.</summary>
        private Int64 Value(SimObject o)
        {
            Double toUnits = SimMotor.CountsPerRevolution / (2 * Math.PI);
            switch (o.Index)
            {
                // Only bit 0 of the error register is ever reported here, and only while in Fault.
                // CiA 301 defines further bits (current, voltage, temperature and others) that a
                // device sets by the kind of error, and this stub never sets them.
                case 0x1001: return State == Sm.Fault ? 1 : 0;
                // The identity values are fixed constants chosen by node ID, not read from a
                // device. Vendor and revision are constant, the product code cycles through
                // PRODUCT_CODES, and the serial number is 1000 + node ID; for example, node 4 gets
                // product code 14403 and serial 1004.
                case 0x1018: return o.Sub == 1 ? VENDOR_ID : o.Sub == 2 ? PRODUCT_CODES[(NodeID - 1) % PRODUCT_CODES.Length] : o.Sub == 3 ? REVISION : o.Sub == 4 ? 1000 + NodeID : o.Value;
                case 0x2321: if (o.Sub == 2) return HallCode; break;
                case 0x2701: if (o.Sub == 1) return Math.Min(100, Get(0x6073, 0) / 10); break;   // phases check current (%): the max current, per mille
                case 0x603F: return _errorCode;
                case 0x6041: return Statusword();
                case 0x6061: return Mode;
                case 0x6062: case 0x60FC: return (Int64)Math.Round(_pd + _posOffset);
                case 0x6063: case 0x6064: return (Int64)Math.Round(Counts + _posOffset);
                case 0x606B: return (Int64)Math.Round(_vd);
                case 0x606C: return (Int64)Math.Round(Omega * toUnits);
                case 0x6074: case 0x6077: return (Int64)Math.Round(Torque / RatedTorque * 1000);
                case 0x6078: return (Int64)Math.Round(Torque / SimMotor.TorqueConstant / (Get(0x6075, 0) / 1000.0) * 1000);
                // The DC link voltage is always the model's fixed bus voltage, 48000 mV. CiA 402
                // has a drive report the voltage it measures.
                case 0x6079: return (Int64)(SimMotor.BusVoltage * 1000);
                // Only bit 2, the home switch, comes from the model. CiA 402's bits 0 and 1
                // (negative and positive limit switch) always read 0 here.
                case 0x60FD: return (HomeSwitch ? 4u : 0u) | (_outputs & 0xFFFF0000);
                case 0x2C05: if (o.Sub == 3) return MacroWord(Get(0x2C05, 1), Get(0x2C05, 2)); break;
                case 0x2C0A: if (o.Sub == 3) return Macro.Status; break;
            }
            return o.Value;
        }

        #endregion

        #region Object access

        internal UInt32 Read(UInt32 u32Index, Byte u8SubIndex, Boolean isString, out Int64 i64Data, out String strData)
        {
            i64Data = 0;
            strData = null;
            SimObject o;
            UInt32 result;
            lock (this)
            {
                result = Find(u32Index, u8SubIndex, out o);
                if (result == 0 && o.Access == "WriteOnly") result = ABORT_WRITE_ONLY;
                if (result == 0 && (o.Size == 0) != isString) result = ABORT_LENGTH;
                if (result != 0) return result;
                Update();
                if (o.Size == 0) strData = o.Text; else i64Data = Value(o);
            }
            Raise(u32Index, u8SubIndex, (UInt32)o.Size, i64Data, true);
            return 0;
        }

        /// <summary>isMacro: a write of the running macro (in the drive loop, no event).</summary>
        internal UInt32 Write(UInt32 u32Index, Byte u8SubIndex, UInt32 dwObjSize, Int64 i64Data, Boolean isMacro = false)
        {
            SimObject o;
            lock (this)
            {
                UInt32 result = Find(u32Index, u8SubIndex, out o);
                if (result == 0 && o.Access == "ReadOnly") result = ABORT_READ_ONLY;
                if (result == 0 && (o.Size == 0 || dwObjSize != o.Size)) result = ABORT_LENGTH;
                if (result == 0 && u32Index == 0x1003 && i64Data != 0) result = ABORT_VALUE;
                if (result != 0) return result;
                if (!isMacro) Update();
                i64Data = o.Normalize(i64Data);
                o.Value = i64Data;
                _quiet = false;
                if (u32Index == 0x6040) Controlword((UInt16)i64Data);
                else if (u32Index == 0x6060 && State == Sm.OperationEnabled) ResetDemand();
                else if (u32Index == 0x1003) for (Byte sub = 1; sub <= FAULT_HISTORY_SIZE; sub++) Objects[SimCatalog.Key(0x1003, sub)].Value = 0;
                else if (u32Index == 0x2C05 && u8SubIndex == 3) StoreMacroWord(Get(0x2C05, 1), Get(0x2C05, 2), i64Data);
                else if (u32Index == 0x2C04 && u8SubIndex == 4) _macros.Remove(i64Data);
                else if (u32Index == 0x60FE && u8SubIndex == 1)
                {
                    UInt32 mask = (UInt32)Get(0x60FE, 2);
                    _outputs = (_outputs & ~mask) | ((UInt32)i64Data & mask);
                }
                if (!isMacro) Macro.Written(u32Index, u8SubIndex, i64Data);
            }
            if (!isMacro) Raise(u32Index, u8SubIndex, dwObjSize, i64Data, false);
            return 0;
        }

        /// <summary>Macro memory (0x2C05: 1 macro, 2 word slot, 3 word); a slot past the macro's code reads the end marker.</summary>
        internal Int64 MacroWord(Int64 i64Macro, Int64 i64Slot)
        {
            List<Int64> code;
            return _macros.TryGetValue(i64Macro, out code) && i64Slot < code.Count ? code[(Int32)i64Slot] : MACRO_END;
        }

        private void StoreMacroWord(Int64 i64Macro, Int64 i64Slot, Int64 i64Word)
        {
            List<Int64> code;
            if (!_macros.TryGetValue(i64Macro, out code)) _macros[i64Macro] = code = new List<Int64>();
            while (code.Count <= i64Slot) code.Add(MACRO_END);
            code[(Int32)i64Slot] = i64Word;
        }

        private UInt32 Find(UInt32 u32Index, Byte u8SubIndex, out SimObject o)
        {
            o = null;
            if (!Present) return ABORT_NO_ANSWER;
            if (Objects.TryGetValue(SimCatalog.Key(u32Index, u8SubIndex), out o)) return 0;
            return _indices.Contains(u32Index) ? ABORT_NO_SUB : ABORT_NO_OBJECT;
        }

        /// <summary>CiA 402 device control: the command in bits 0-3 and 7, set-point and homing start in bit 4.</summary>
        private void Controlword(UInt16 u16Controlword)
        {
            UInt16 old = _controlword;
            _controlword = u16Controlword;
            Sm before = State;
            if (State == Sm.Fault)
            {
                if ((u16Controlword & 0x80) != 0 && (old & 0x80) == 0) { State = Sm.SwitchOnDisabled; _errorCode = 0; }
                return;
            }
            if ((u16Controlword & 0x02) == 0) State = Sm.SwitchOnDisabled;
            else if ((u16Controlword & 0x04) == 0)
            {
                if (State == Sm.OperationEnabled) State = Sm.QuickStopActive;
                else if (State == Sm.ReadyToSwitchOn || State == Sm.SwitchedOn) State = Sm.SwitchOnDisabled;
            }
            else if ((u16Controlword & 0x01) == 0)
            {
                if (State == Sm.SwitchOnDisabled || State == Sm.SwitchedOn || State == Sm.OperationEnabled) State = Sm.ReadyToSwitchOn;
            }
            else if ((u16Controlword & 0x08) == 0)
            {
                if (State == Sm.ReadyToSwitchOn || State == Sm.OperationEnabled) State = Sm.SwitchedOn;
            }
            else if (State == Sm.ReadyToSwitchOn || State == Sm.SwitchedOn || State == Sm.QuickStopActive) State = Sm.OperationEnabled;
            if (State == Sm.OperationEnabled && before != Sm.OperationEnabled) { ResetDemand(); IadpFinished = true; }

            Boolean newSetPoint = (u16Controlword & 0x10) != 0 && (old & 0x10) == 0;
            if ((u16Controlword & 0x10) == 0) _setPointAck = false;
            SByte method = (SByte)Get(0x6098, 0);
            // Homing on the current position needs no motion: its start edge takes it in any state.
            if (newSetPoint && Mode == 6 && (method == 35 || method == 37)) { _homing = true; Homing(); return; }
            if (State != Sm.OperationEnabled || !newSetPoint) return;
            if (Mode == 1)
            {
                // Without "change set immediately" (bit 5) a set-point given while one is in progress waits in the buffer.
                Boolean buffered = _moving && (u16Controlword & 0x20) == 0;
                if (buffered && _setPoints.Count + 1 >= SET_POINT_BUFFER) return;
                Double from = _setPoints.Count > 0 ? _setPoints[_setPoints.Count - 1] : _moving ? _target : _pd;
                Double target = (u16Controlword & 0x40) != 0 ? from + (Int32)Get(0x607A, 0) : (Int32)Get(0x607A, 0) - _posOffset;
                if (buffered) _setPoints.Add(target);
                else { _setPoints.Clear(); _target = target; _moving = true; }
                _setPointAck = true;
            }
            else if (Mode == 6)
            {
                _homing = true;
                _homed = _stopping = _searchStarted = false;
            }
        }

        #endregion

        #region Events

        internal UInt32 AttachEvent(NodeEventCallback callback)
        {
            lock (_eventCallbacks) { _eventCallbacks[_nextCallbackID] = callback; return _nextCallbackID++; }
        }

        internal void DetachEvent(UInt32 u32CallbackID)
        {
            lock (_eventCallbacks) { _eventCallbacks.Remove(u32CallbackID); }
        }

        private void Raise(UInt32 u32Index, Byte u8SubIndex, UInt32 dwObjSize, Int64 i64Data, Boolean isRead)
        {
            List<NodeEventCallback> callbacks;
            lock (_eventCallbacks) { callbacks = new List<NodeEventCallback>(_eventCallbacks.Values); }
            foreach (NodeEventCallback callback in callbacks) callback(NodeID, u32Index, u8SubIndex, dwObjSize, i64Data, isRead);
        }

        #endregion

        #region Motion controller

        /// <summary>Shutdown, switch on, enable operation through the controlword, as the drive library does.</summary>
        internal void EnableMotor()
        {
            foreach (UInt16 command in new UInt16[] { 0x06, 0x07, 0x0F })
            {
                if (State == Sm.OperationEnabled) break;
                Write(0x6040, 0, 2, command);
            }
            if (State != Sm.OperationEnabled) throw new Exception("STATE_MACHINE_UNABLE_TO_REACH_STATE");
        }

        internal void DisableMotor()
        {
            if (State == Sm.OperationEnabled) Write(0x6040, 0, 2, 0x07);
        }

        #endregion

        #region Drive capabilities

        /// <summary>What the model does, each with the object it needs: the drive modes it moves in (the profile modes; open loop
        /// scalar and vector and the voltage mode with the voltage of 0x2D00) and the command sources it follows (the network; the
        /// internal generator of 0x2436). The node supports those whose object it has.</summary>
        private static readonly Int32[,] ModelDriveModes = { { 1, 0x607A }, { 3, 0x60FF }, { 4, 0x6071 }, { 6, 0x6098 }, { -1, 0x2D00 }, { -2, 0x2D00 }, { -3, 0x2D00 } };
        private static readonly Int32[,] ModelCommandSources = { { 0, 0x6040 }, { 6, 0x2436 } };

        internal Int32[] DriveModes { get { return Supported(ModelDriveModes); } }
        internal Int32[] CommandSources { get { return Supported(ModelCommandSources); } }

        private Int32[] Supported(Int32[,] model)
        {
            List<Int32> supported = new List<Int32>();
            for (Int32 i = 0; i < model.GetLength(0); i++) if (_indices.Contains((UInt32)model[i, 1])) supported.Add(model[i, 0]);
            return supported.ToArray();
        }

        #endregion
    }
}
