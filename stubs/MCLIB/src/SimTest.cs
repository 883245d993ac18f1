// Stand-in for the native MCLIB library: the drive's tests. Each runs in real time against the simulated motor
// (stator field, current or voltage excitation), raises its status codes and proposes objects computed from what
// it measured. Failures and stops are thrown as the library's error names.
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Threading;

namespace MCLIB
{
    internal sealed class SimTest : SimHandle
    {
        internal const UInt32 PREPARING = 0x10000001, RUNNING = 0x10000002, SINCOS_COLLECTING = 0x20000001, SINCOS_PROCESSING = 0x20000002,
            SINCOS_VERIFYING = 0x20000003, MULTISINUS_MONITORING = 0x30000001, MULTISINUS_COLLECTING = 0x30000002, MULTISINUS_PROCESSING = 0x30000003;
        private static readonly Int32[] Harmonics = { 1, 2, 3, 5, 7, 10, 15, 20, 30, 50, 70, 100, 150, 200 };
        private const Double BASE_FREQUENCY = 10, SPEED = 200, DT = SimNode.DT;   // Hz; rad/s; s
        private const Int32 SETTLE = 4000, WINDOW = 1000;                         // steps
        internal const Double AMPLITUDE_MIN = 1, AMPLITUDE_MAX = 100;

        internal readonly ETestType Kind;
        private readonly SimNode _node;
        internal TestStatusCallback StatusCallback;
        internal EventCallback BodeReady, TransferFunctionReady;
        internal SinCosDataCallback SinCosData;
        internal SinCosIdealCallback SinCosIdeal;
        internal SinCosEstimatedCallback SinCosEstimated;
        internal readonly List<Int64[]> Proposed = new List<Int64[]>();
        internal readonly SimBode CollectedBode = new SimBode();
        internal readonly SimTF EstimatedTF = new SimTF();
        internal readonly Dictionary<String, Double> Settings = new Dictionary<String, Double>();  // by name; TorqueCheck, VelocityCheck, DisturbanceAmplitude and StepTargetVelocity steer the model
        private volatile Boolean _stop;
        private Boolean _running;
        private Double _start;
        internal UInt32 LastStatus;

        internal UInt32 Duration = 2000, DurationMin = 100, DurationMax = 10000;
        internal Byte Percentage = 10, PercentageMin = 1, PercentageMax = 50, Tolerance = 10, ToleranceMin = 1, ToleranceMax = 50;
        internal UInt16 Current = 300, CurrentMin = 50, CurrentMax = 1000;     // per mille of the rated current
        internal Double Amplitude = 50;                                        // percent
        internal Int32 TestType;
        internal Int16 TargetTorque = 300;                                     // per mille
        internal Double Kp, Ki, Kd, OpenLoopAmplitude;
        internal Int32 PairPoles;

        internal SimTest(ETestType kind, SimNode node)
        {
            Kind = kind;
            _node = node;
            if (kind == ETestType.ResolverCommutation) { Duration = 1000; Tolerance = 5; }
        }

        internal Boolean CanRun { get { return _node.Present; } }
        internal Int32 Emergency { get { lock (_node) { return (Int32)_node.Get(0x603F, 0); } } }
        internal Int32 RatedMilliAmps { get { lock (_node) { return (Int32)_node.Get(0x6075, 0); } } }

        internal void Run()
        {
            lock (this) { if (_running) throw new Exception("TEST_ERROR_RUNNING"); _running = true; }
            try
            {
                if (!_node.Present) throw new Exception("MCE_MCCONNNOTACTIVE");
                if (_node.State == SimNode.Sm.Fault) throw new Exception("TEST_CANNOT_ENABLE_MOTOR");
                _stop = false;
                lock (Proposed) Proposed.Clear();
                Status(PREPARING);
                Execute();
            }
            finally
            {
                _node.EndTest();
                _running = false;
            }
        }

        internal void Stop() { _stop = true; }

        internal static void Check(Double value, Double min, Double max)
        {
            if (value < min) throw new Exception("MCLIB_VALUE_LESS_THAN_MINIMUM");
            if (value > max) throw new Exception("MCLIB_VALUE_HIGHER_THAN_MAXIMUM");
        }

        private void Status(UInt32 u32Status)
        {
            LastStatus = u32Status;
            TestStatusCallback callback = StatusCallback;
            if (callback != null) callback(u32Status);
        }

        private void Propose(UInt32 u32Index, Byte u8SubIndex, Int64 i64Value) { lock (Proposed) Proposed.Add(new Int64[] { u32Index, u8SubIndex, i64Value }); }

        private void Execute()
        {
            Double seconds = Duration / 1000.0, volts = Percentage / 100.0 * SimMotor.BusVoltage;
            Double ratedMilliAmps = _node.Get(0x6075, 0), torqueAmps = TargetTorque / 1000.0 * ratedMilliAmps / 1000.0;
            switch (Kind)
            {
                case ETestType.DigitalHalls: Halls(volts / SimMotor.Resistance, seconds); break;
                case ETestType.EncoderPolarity:
                    Status(RUNNING);
                    Propose(0x2311, 0, Move(volts / SimMotor.Resistance, seconds) < 0 ? 1 : 0);
                    break;
                case ETestType.SinCosCalibration: SinCos(volts / SimMotor.Resistance, seconds); break;
                case ETestType.ResolverCommutation: Resolver(Current / 1000.0 * ratedMilliAmps / 1000.0, seconds); break;
                case ETestType.VelocityTuning:
                case ETestType.PositionAutoTuning:
                case ETestType.IdentificationMechanical:
                case ETestType.VelocityAutoTuning:
                case ETestType.PositionTuning:
                    Mechanical(ratedMilliAmps);
                    break;
                case ETestType.OnlineIdentificationMultisinus:
                case ETestType.IdentificationElectrical:
                case ETestType.ElectricalVerification:
                case ETestType.TorqueTuning:
                    Electrical();
                    break;
                case ETestType.SystemPolarityCheck:
                    Status(RUNNING);
                    Double moved = Settings.ContainsKey("TorqueCheck") && Settings["TorqueCheck"] != 0
                        ? Measure(() => { Apply(() => 0.1, 0.02, null); }) : Move(volts / SimMotor.Resistance, 0.1);
                    Boolean velocityCheck = Settings.ContainsKey("VelocityCheck") && Settings["VelocityCheck"] != 0;
                    Propose(0x607E, 0, moved < 0 ? (velocityCheck ? 0x40 : 0x80) : 0);
                    break;
                case ETestType.PowerSupplyCheck:
                    Status(RUNNING);
                    Double busMilliVolts = _node.Get(0x6079, 0);
                    if ((Has(0x2101, 3) && busMilliVolts < _node.Get(0x2101, 3)) || (Has(0x2101, 2) && _node.Get(0x2101, 2) > 0 && busMilliVolts > _node.Get(0x2101, 2)))
                    {
                        throw new Exception("TEST_ERROR_RUNNING");
                    }
                    break;
                case ETestType.FeedbackPolarity:
                    Status(RUNNING);
                    PairPoles = (Int32)Math.Round(SimMotor.CountsPerRevolution / Math.Abs(Move(torqueAmps, 0.2)));
                    break;
                case ETestType.CalibrateReferenceSensor:
                    Status(RUNNING);
                    Move(torqueAmps, 0.2);
                    break;
            }
        }

        private Boolean Has(UInt32 u32Index, Byte u8SubIndex) { return _node.Objects.ContainsKey(SimCatalog.Key(u32Index, u8SubIndex)); }

        #region Excitation

        /// <summary>Runs the excitation in the drive loop for the given time; stop requests and faults end the test.</summary>
        private void Apply(Func<Double> excite, Double seconds, Action outsideLock)
        {
            Double end;
            lock (_node)
            {
                _node.Update();
                _start = _node.T;
                end = _start + seconds;
                _node.Excite = excite;
            }
            try
            {
                while (true)
                {
                    if (_stop) throw new Exception("TEST_STOPPED_BY_USER");
                    Boolean done;
                    lock (_node) { _node.Update(); done = _node.T >= end; }
                    if (outsideLock != null) outsideLock();
                    if (done) return;
                    Thread.Sleep(2);
                }
            }
            finally
            {
                lock (_node) { _node.Excite = null; }
            }
        }

        private Double Elapsed { get { return _node.T - _start; } }
        private Double RawCounts { get { lock (_node) { return SimMotor.EncoderDirection * _node.Counts; } } }

        /// <summary>The stator field turns the electrical revolutions in the time; the rotor, aligned first to the
        /// field's zero, follows it while the current's torque overcomes the friction.</summary>
        private Func<Double> Field(Double amps, Double turns, Double seconds, Action<Double> sample)
        {
            Double speed = 2 * Math.PI * turns / seconds / SimMotor.PolePairs;
            Boolean follows = SimMotor.TorqueConstant * amps > SimMotor.CoulombFriction + SimMotor.ViscousFriction * Math.Abs(speed);
            Double theta0;
            lock (_node) { theta0 = Math.Round(_node.ElectricalAngle / (2 * Math.PI)) * 2 * Math.PI / SimMotor.PolePairs; }
            return () =>
            {
                Double angle = 2 * Math.PI * turns * Math.Min(1, Elapsed / seconds);
                if (follows)
                {
                    _node.Theta = theta0 + angle / SimMotor.PolePairs;
                    _node.Omega = Elapsed < seconds ? speed : 0;
                }
                if (sample != null) sample(angle);
                return Double.NaN;
            };
        }

        private Double Measure(Action action)
        {
            Double before = RawCounts;
            action();
            return RawCounts - before;
        }

        /// <summary>One electrical revolution of the field; the encoder's counts, checked for movement.</summary>
        private Double Move(Double amps, Double seconds)
        {
            Double moved = Measure(() => Apply(Field(amps, 1, seconds, null), seconds, null));
            if (Math.Abs(moved) < 0.5 * SimMotor.CountsPerRevolution / SimMotor.PolePairs) throw new Exception("ENCODER_POLARITY_TEST_NO_MOVEMENT_DETECTED");
            return moved;
        }

        private static Double MultiSine(Double t)
        {
            Double sum = 0;
            for (Int32 k = 0; k < Harmonics.Length; k++)
            {
                sum += Math.Sin(2 * Math.PI * BASE_FREQUENCY * Harmonics[k] * t - Math.PI * k * (k - 1) / Harmonics.Length);
            }
            return sum / Math.Sqrt(Harmonics.Length);
        }

        /// <summary>Records input and output over one base period after the settling time; the response at each harmonic.</summary>
        private List<Complex> Response(Func<Int32, Double> input, Func<Double, Double> output, out List<Double> frequencies, out List<Double> inputs, out List<Double> outputs)
        {
            List<Double> x = new List<Double>(), y = new List<Double>();
            Int32 n = 0;
            Apply(() =>
            {
                Double u = input(n);
                Double torque = output(u);
                if (n >= SETTLE && n < SETTLE + WINDOW) { x.Add(u); y.Add(Last); }
                n++;
                return torque;
            }, (SETTLE + WINDOW + 1) * DT, null);
            frequencies = new List<Double>();
            List<Complex> response = new List<Complex>();
            foreach (Int32 h in Harmonics)
            {
                frequencies.Add(BASE_FREQUENCY * h);
                response.Add(SimFit.Dft(y, BASE_FREQUENCY * h, DT) / SimFit.Dft(x, BASE_FREQUENCY * h, DT));
            }
            inputs = x;
            outputs = y;
            return response;
        }

        private Double Last;    // the measured output of the current step

        #endregion

        #region Tests

        private void Halls(Double amps, Double seconds)
        {
            List<Double> angles = new List<Double>();
            List<Byte> codes = new List<Byte>();
            Status(SINCOS_COLLECTING);
            Apply(Field(amps, 2, seconds, angle => { angles.Add(angle); codes.Add(_node.HallCode); }), seconds, null);
            List<Int32> order = new List<Int32>();
            Int32[] votes = new Int32[6];
            for (Int32 i = 0; i < codes.Count; i++)
            {
                Int32 index = Array.IndexOf(SimNode.HallSequence, codes[i]);
                if (index < 0) throw new Exception("DIGITAL_HALLS_TEST_HALL_COMBINATION_ERROR");
                if (order.Count == 0 || order[order.Count - 1] != index) order.Add(index);
                Double sector = angles[i] % (2 * Math.PI) / (Math.PI / 3);
                if (sector > 0.1 && sector < 0.9) votes[index]++;
            }
            Int32 step = order.Count > 1 ? (order[1] - order[0] + 6) % 6 : 0;
            for (Int32 i = 1; i < order.Count; i++)
            {
                if ((order[i] - order[i - 1] + 6) % 6 != step) step = 0;
            }
            if (order.Count < 7 || (step != 1 && step != 5)) throw new Exception("DIGITAL_HALLS_TEST_HALL_SEQUENCE_ERROR");
            Int32 offset = 0;
            for (Int32 i = 1; i < 6; i++) if (votes[i] > votes[offset]) offset = i;
            Propose(0x2321, 1, step == 1 ? 1 : 0);
            Propose(0x2321, 3, offset);
        }

        private void SinCos(Double amps, Double seconds)
        {
            List<Double> sinus = new List<Double>(), cosinus = new List<Double>();
            Queue<Int16[]> pending = new Queue<Int16[]>();
            Int32 step = 0;
            Status(SINCOS_COLLECTING);
            Double moved = Measure(() => Apply(Field(amps, 1, seconds, angle =>
            {
                if (step++ % 10 != 0) return;
                Double phase = SimMotor.SinCosPeriods * _node.Theta;
                Int16 s = (Int16)Math.Round(SimMotor.SinAmplitude * Math.Sin(phase) + SimMotor.SinOffset);
                Int16 c = (Int16)Math.Round(SimMotor.CosAmplitude * Math.Cos(phase) + SimMotor.CosOffset);
                sinus.Add(s);
                cosinus.Add(c);
                lock (pending) pending.Enqueue(new[] { s, c });
            }), seconds, () =>
            {
                SinCosDataCallback callback = SinCosData;
                lock (pending) while (pending.Count > 0) { Int16[] v = pending.Dequeue(); if (callback != null) callback(v[0], v[1]); }
            }));
            Status(SINCOS_PROCESSING);
            Double periods = SimMotor.SinCosPeriods * Math.Abs(moved) / SimMotor.CountsPerRevolution;
            if (periods < 1) throw new Exception("SINCOS_CALIBRATION_TEST_NOT_ENOUGH_MOVEMENT_ERROR");
            if (sinus.Count / periods < 8) throw new Exception("SINCOS_CALIBRATION_TEST_MOVEMENT_TOO_FAST_ERROR");
            Double sinAmplitude, sinOffset, cosAmplitude, cosOffset;
            Extent(sinus, out sinAmplitude, out sinOffset);
            Extent(cosinus, out cosAmplitude, out cosOffset);
            Double ideal = Math.Min(sinAmplitude, cosAmplitude), sinGain = ideal / sinAmplitude, cosGain = ideal / cosAmplitude;
            if (SinCosIdeal != null) SinCosIdeal(ideal, 0);
            if (SinCosEstimated != null) SinCosEstimated(sinGain, cosGain, sinOffset * sinGain, cosOffset * cosGain);
            Status(SINCOS_VERIFYING);
            for (Int32 i = 0; i < sinus.Count; i++)
            {
                Double radius = Math.Sqrt(Math.Pow((sinus[i] - sinOffset) * sinGain, 2) + Math.Pow((cosinus[i] - cosOffset) * cosGain, 2));
                if (Math.Abs(radius - ideal) / ideal * 100 > Tolerance) throw new Exception("TEST_ERROR_RUNNING");
            }
            Propose(0x2352, 1, (Int64)Math.Round(65535 * sinGain));
            Propose(0x2352, 2, (Int64)Math.Round(65535 * cosGain));
            Propose(0x2351, 1, 32768 - (Int64)Math.Round(sinOffset));
            Propose(0x2351, 2, 32768 - (Int64)Math.Round(cosOffset));
        }

        private static void Extent(List<Double> values, out Double amplitude, out Double offset)
        {
            Double max = Double.MinValue, min = Double.MaxValue;
            foreach (Double v in values) { max = Math.Max(max, v); min = Math.Min(min, v); }
            amplitude = (max - min) / 2;
            offset = (max + min) / 2;
        }

        /// <summary>A current vector at two field angles; the resolver's angle against each gives the offset.</summary>
        private void Resolver(Double amps, Double seconds)
        {
            Status(RUNNING);
            if (SimMotor.TorqueConstant * amps <= SimMotor.CoulombFriction) throw new Exception("RESOLVER_COMMUTATION_TEST_LOW_CURRENT");
            Double first = Align(0, seconds / 2), second = Align(Math.PI / 2, seconds / 2);
            Double difference = Wrap(first - second);
            if (Math.Abs(difference) > Tolerance / 100.0 * 2 * Math.PI) throw new Exception("RESOLVER_COMMUTATION_TEST_REVISE_CONNECTIONS");
            Double offset = Wrap(second + difference / 2);
            Propose(0x2361, 0, (Int64)Math.Round((offset < 0 ? offset + 2 * Math.PI : offset) / (2 * Math.PI) * 65536) & 0xFFFF);
        }

        private Double Align(Double fieldAngle, Double seconds)
        {
            Double target;
            lock (_node) { target = fieldAngle + 2 * Math.PI * Math.Round((_node.ElectricalAngle - fieldAngle) / (2 * Math.PI)); }
            Apply(() => { _node.Theta = target / SimMotor.PolePairs; _node.Omega = 0; return Double.NaN; }, seconds, null);
            lock (_node) { return Wrap(_node.ElectricalAngle + SimMotor.ResolverOffset - fieldAngle); }
        }

        private static Double Wrap(Double angle) { return Math.Atan2(Math.Sin(angle), Math.Cos(angle)); }

        /// <summary>Current multisine around a constant speed: the velocity response (counts/s per mA), its first-order
        /// fit and from it the inertia and viscous friction; or, for a verification, the closed velocity loop's response.</summary>
        private void Mechanical(Double ratedMilliAmps)
        {
            Boolean multisinus = Kind == ETestType.VelocityTuning || Kind == ETestType.PositionAutoTuning;
            Double toCounts = SimMotor.CountsPerRevolution / (2 * Math.PI), speed = SPEED;
            Double amplitude = Amplitude / 100 * 0.2 * ratedMilliAmps;
            if (Kind == ETestType.IdentificationMechanical && Settings.ContainsKey("DisturbanceAmplitude") && Settings["DisturbanceAmplitude"] > 0) amplitude = Settings["DisturbanceAmplitude"];
            if (Kind == ETestType.VelocityAutoTuning && Settings.ContainsKey("StepTargetVelocity") && Settings["StepTargetVelocity"] > 0) speed = Settings["StepTargetVelocity"] * 2 * Math.PI / 60;
            Status(multisinus ? MULTISINUS_MONITORING : RUNNING);
            _node.Monitoring.Duration = (SETTLE + WINDOW) * DT * 1000;
            if (multisinus) Status(MULTISINUS_COLLECTING);
            List<Double> frequencies, inputs, outputs;
            List<Complex> response;
            if (Kind == ETestType.VelocityTuning && TestType == (Int32)EMultisinusTestType.Verification)
            {
                Double kp = _node.Get(0x2501, 1) / 65536.0, ki = _node.Get(0x2501, 2) / 65536.0, integral = 0, reference = speed * toCounts;
                Double tmax = _node.Get(0x6072, 0) / 1000.0 * _node.RatedTorque;
                response = Response(n => reference * (1 + Amplitude / 100 * MultiSine(n * DT)), r =>
                {
                    Last = _node.Omega * toCounts;
                    integral += ki * (r - Last);
                    return Math.Max(-tmax, Math.Min(tmax, SimMotor.TorqueConstant * (kp * (r - Last) + integral) / 1000));
                }, out frequencies, out inputs, out outputs);
                Status(MULTISINUS_PROCESSING);
                CollectedBode.Set(frequencies, response);
                if (BodeReady != null) BodeReady();
                return;
            }
            Double bias = (SimMotor.CoulombFriction + SimMotor.ViscousFriction * speed) / SimMotor.TorqueConstant * 1000;
            response = Response(n => bias + amplitude * MultiSine(n * DT), i => { Last = _node.Omega * toCounts; return SimMotor.TorqueConstant * i / 1000; },
                out frequencies, out inputs, out outputs);
            if (multisinus) Status(MULTISINUS_PROCESSING);
            Double b, p;
            SimFit.FirstOrder(frequencies, response, DT, out b, out p);
            Double inertia = DT * SimMotor.TorqueConstant * toCounts / (1000 * b), friction = (1 - p) / DT * inertia;
            Double peak = 0;
            foreach (Double v in outputs) peak = Math.Max(peak, Math.Abs(v - speed * toCounts));
            OpenLoopAmplitude = peak / toCounts * 60 / (2 * Math.PI);
            CollectedBode.Set(frequencies, response);
            if (BodeReady != null) BodeReady();
            EstimatedTF.Set(new[] { b }, new[] { -p, 1 }, true, DT);
            if (TransferFunctionReady != null) TransferFunctionReady();
            Double wn, kt = SimMotor.TorqueConstant;
            switch (Kind)
            {
                case ETestType.PositionTuning:
                    wn = 2 * Math.PI * 20;
                    Kd = (3 * wn * inertia - friction) / kt;
                    Kp = 3 * wn * wn * inertia / kt;
                    Ki = wn * wn * wn * inertia / kt;
                    break;
                case ETestType.VelocityAutoTuning:
                    wn = 2 * Math.PI * 50;
                    Double scale = 65536 * 1000 / toCounts;     // A per rad/s -> Q16 mA per count/s
                    Kp = Math.Round((2 * wn * inertia - friction) / kt * scale);
                    Ki = Math.Round(wn * wn * inertia / kt * DT * scale);
                    Kd = 0;
                    break;
                default:
                    Propose(0x2330, 1, (Int64)Math.Round(friction * 1e6));
                    Propose(0x2330, 2, (Int64)Math.Round(inertia * 1e7));
                    break;
            }
        }

        /// <summary>Voltage multisine on the locked rotor: the current response, its first-order fit, resistance and inductance.</summary>
        private void Electrical()
        {
            Boolean multisinus = Kind == ETestType.OnlineIdentificationMultisinus;
            Status(multisinus ? MULTISINUS_MONITORING : RUNNING);
            if (multisinus) Status(MULTISINUS_COLLECTING);
            Double amplitude = Amplitude / 100 * 0.1 * SimMotor.BusVoltage, current = 0;
            if (Kind == ETestType.IdentificationElectrical && Settings.ContainsKey("DisturbanceAmplitude") && Settings["DisturbanceAmplitude"] > 0) amplitude = Settings["DisturbanceAmplitude"] / 1000;
            if (Kind == ETestType.ElectricalVerification) amplitude = Current / 1000.0 * RatedMilliAmps / 1000.0 * SimMotor.Resistance;   // the current level's voltage
            List<Double> frequencies, inputs, outputs;
            List<Complex> response = Response(n => amplitude * MultiSine(n * DT), v =>
            {
                Last = current;
                current += DT * (v - SimMotor.Resistance * current) / SimMotor.Inductance;
                return 0;
            }, out frequencies, out inputs, out outputs);
            if (multisinus) Status(MULTISINUS_PROCESSING);
            Double b, p;
            SimFit.FirstOrder(frequencies, response, DT, out b, out p);
            Double inductance = DT / b, resistance = (1 - p) * inductance / DT;
            CollectedBode.Set(frequencies, response);
            EstimatedTF.Set(new[] { b }, new[] { -p, 1 }, true, DT);
            if (Kind == ETestType.TorqueTuning)
            {
                Double wc = 2 * Math.PI * 1000;
                Kp = inductance * wc;
                Ki = resistance * wc;
            }
            else if (Kind == ETestType.ElectricalVerification)
            {
                Double r = _node.Get(0x2331, 1) / 1000.0, l = _node.Get(0x2331, 2) / 1e6;
                if ((r > 0 && Math.Abs(resistance - r) > 0.2 * r) || (l > 0 && Math.Abs(inductance - l) > 0.2 * l)) throw new Exception("TEST_ERROR_RUNNING");
            }
            else
            {
                Propose(0x2331, 1, (Int64)Math.Round(resistance * 1000));
                Propose(0x2331, 2, (Int64)Math.Round(inductance * 1e6));
            }
        }

        #endregion
    }
}
