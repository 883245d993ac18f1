// Stand-in for the native MCLIB library: its transfer-function, Bode and tuning mathematics, and the frequency
// response fitting the simulated drive's identification tests use.
using System;
using System.Collections.Generic;
using System.Numerics;

namespace MCLIB
{
    internal sealed class SimBode : SimHandle
    {
        internal List<Double> Frequencies = new List<Double>(), Gains = new List<Double>(), Phases = new List<Double>();

        /// <summary>Fills the gains (dB) and unwrapped phases (degrees) of a response at the frequencies (Hz).</summary>
        internal void Set(IList<Double> frequencies, IList<Complex> response)
        {
            Frequencies = new List<Double>(frequencies);
            Gains = new List<Double>();
            Phases = new List<Double>();
            Double previous = 0;
            for (Int32 i = 0; i < response.Count; i++)
            {
                Gains.Add(20 * Math.Log10(response[i].Magnitude));
                Double phase = response[i].Phase * 180 / Math.PI;
                if (i > 0) phase -= 360 * Math.Round((phase - previous) / 360);
                Phases.Add(previous = phase);
            }
        }
    }

    /// <summary>A rational transfer function: coefficients in ascending powers of s, or of z with a sampling time.</summary>
    internal sealed class SimTF : SimHandle
    {
        internal Double[] Num = { 0 }, Den = { 1 };
        internal Boolean Discrete;
        internal Double Ts;
        internal readonly SimBode Bode = new SimBode();

        internal void Set(Double[] num, Double[] den, Boolean discrete, Double ts) { Num = num; Den = den; Discrete = discrete; Ts = ts; }
        internal void CopyFrom(SimTF other) { Set(other.Num, other.Den, other.Discrete, other.Ts); }

        internal Double Gain
        {
            get { return Lead(Num) / Lead(Den); }
            set { Double gain = Gain; Num = gain == 0 ? new[] { value * Lead(Den) } : Poly.Scale(Num, value / gain); }
        }

        /// <summary>The magnitude of the pole of a first-order system (rad/s when continuous).</summary>
        internal Double Pole
        {
            get
            {
                Double[] den = Poly.Trim(Den);
                if (den.Length != 2) throw new Exception("MCLIB_GENERIC_ERROR");
                return Math.Abs(den[0] / den[1]);
            }
        }

        internal Complex At(Double frequency)
        {
            Complex x = Discrete ? Complex.Exp(new Complex(0, 2 * Math.PI * frequency * Ts)) : new Complex(0, 2 * Math.PI * frequency);
            return Poly.Eval(Num, x) / Poly.Eval(Den, x);
        }

        /// <summary>A first-order plant K/(s + a) by zero-order hold (b/(z - p), p = exp(-a Ts)), any other system by
        /// Tustin (s = 2/Ts (z-1)/(z+1)); from discrete form the transform is undone first.</summary>
        internal void ToDiscrete(Double ts)
        {
            if (Discrete && ts == Ts) return;
            ToContinuous();
            Double[] num = Poly.Trim(Num), den = Poly.Trim(Den);
            if (num.Length == 1 && den.Length == 2)
            {
                Double a = den[0] / den[1], k = num[0] / den[1], p = Math.Exp(-a * ts);
                Num = new[] { a == 0 ? k * ts : k * (1 - p) / a };
                Den = new[] { -p, 1 };
            }
            else Substitute(new[] { -2 / ts, 2 / ts }, new[] { 1.0, 1.0 });
            Discrete = true;
            Ts = ts;
        }

        /// <summary>The inverse of ToDiscrete; the sampling time is kept for later discretization.</summary>
        internal void ToContinuous()
        {
            if (!Discrete) return;
            Double[] num = Poly.Trim(Num), den = Poly.Trim(Den);
            if (num.Length == 1 && den.Length == 2)
            {
                Double p = -den[0] / den[1], b = num[0] / den[1], a = -Math.Log(p) / Ts;
                Num = new[] { a == 0 ? b / Ts : b * a / (1 - p) };
                Den = new[] { a, 1 };
            }
            else Substitute(new[] { 1, Ts / 2 }, new[] { 1, -Ts / 2 });
            Discrete = false;
        }

        /// <summary>Replaces x by p(y)/q(y) in num and den, both multiplied by q^n (n the higher degree).</summary>
        private void Substitute(Double[] p, Double[] q)
        {
            Double[] num = Poly.Trim(Num), den = Poly.Trim(Den);
            Int32 n = Math.Max(num.Length, den.Length) - 1;
            Num = Substitute(num, p, q, n);
            Den = Substitute(den, p, q, n);
        }

        private static Double[] Substitute(Double[] poly, Double[] p, Double[] q, Int32 n)
        {
            Double[] result = { 0 };
            for (Int32 k = 0; k < poly.Length; k++)
            {
                result = Poly.Add(result, Poly.Scale(Poly.Mul(Poly.Pow(p, k), Poly.Pow(q, n - k)), poly[k]));
            }
            return result;
        }

        private static Double Lead(Double[] poly) { Double[] t = Poly.Trim(poly); return t[t.Length - 1]; }
    }

    internal static class Poly
    {
        internal static Double[] Trim(Double[] a)
        {
            Int32 n = a.Length;
            while (n > 1 && a[n - 1] == 0) n--;
            Double[] r = new Double[n];
            Array.Copy(a, r, n);
            return r;
        }

        internal static Double[] Mul(Double[] a, Double[] b)
        {
            Double[] r = new Double[a.Length + b.Length - 1];
            for (Int32 i = 0; i < a.Length; i++) for (Int32 j = 0; j < b.Length; j++) r[i + j] += a[i] * b[j];
            return r;
        }

        internal static Double[] Add(Double[] a, Double[] b)
        {
            Double[] r = new Double[Math.Max(a.Length, b.Length)];
            for (Int32 i = 0; i < r.Length; i++) r[i] = (i < a.Length ? a[i] : 0) + (i < b.Length ? b[i] : 0);
            return r;
        }

        internal static Double[] Scale(Double[] a, Double k) { Double[] r = new Double[a.Length]; for (Int32 i = 0; i < a.Length; i++) r[i] = a[i] * k; return r; }
        internal static Double[] Pow(Double[] a, Int32 n) { Double[] r = { 1 }; for (Int32 i = 0; i < n; i++) r = Mul(r, a); return r; }

        internal static Complex Eval(Double[] a, Complex x)
        {
            Complex r = 0;
            for (Int32 i = a.Length - 1; i >= 0; i--) r = r * x + a[i];
            return r;
        }
    }

    /// <summary>The tuning mathematics of the library (discrete PI controller C(z) = Kp + Ki Ts z/(z-1)).</summary>
    internal static class SimTuning
    {
        internal static readonly SimTF OpenLoop = new SimTF(), CloseLoop = new SimTF(), Controller = new SimTF();

        internal static Double PhaseMarginFromDampingRate(Double damping)
        {
            Double z2 = damping * damping;
            return Math.Atan(2 * damping / Math.Sqrt(Math.Sqrt(1 + 4 * z2 * z2) - 2 * z2)) * 180 / Math.PI;
        }

        internal static Double[] PINum(Double kp, Double ki, Double ts) { return new[] { -kp, kp + ki * ts }; }
        internal static readonly Double[] PIDen = { -1, 1 };

        internal static void ControllerTF(Double kp, Double ki, Double ts) { Controller.Set(PINum(kp, ki, ts), PIDen, true, ts); }

        internal static void OpenLoopTF(SimTF plant, Double kp, Double ki)
        {
            SimTF g = Discretized(plant);
            OpenLoop.Set(Poly.Mul(g.Num, PINum(kp, ki, g.Ts)), Poly.Mul(g.Den, PIDen), true, g.Ts);
        }

        internal static void CloseLoopTF(SimTF plant, Double kp, Double ki)
        {
            SimTF g = Discretized(plant);
            Double[] num = Poly.Mul(g.Num, PINum(kp, ki, g.Ts));
            CloseLoop.Set(num, Poly.Add(Poly.Mul(g.Den, PIDen), num), true, g.Ts);
        }

        private static SimTF Discretized(SimTF plant)
        {
            if (plant.Ts <= 0) throw new Exception("MCLIB_GENERIC_ERROR");
            SimTF g = new SimTF();
            g.CopyFrom(plant);
            g.ToDiscrete(plant.Ts);
            return g;
        }

        /// <summary>Places the closed-loop poles of a first-order discrete plant (b1 z + b0)/(z - p) under PI control.</summary>
        internal static void PolePlacement(SimTF plant, Double damping, Double bandwidth, out Double kp, out Double ki)
        {
            SimTF g = Discretized(plant);
            Double[] num = Poly.Trim(g.Num), den = Poly.Trim(g.Den);
            if (den.Length != 2 || num.Length > 2) throw new Exception("MCLIB_GENERIC_ERROR");
            Double b0 = num[0] / den[1], b1 = num.Length > 1 ? num[1] / den[1] : 0, p = -den[0] / den[1], ts = g.Ts;
            Double wn = 2 * Math.PI * bandwidth, c1, c0;
            if (damping < 1)
            {
                Double r = Math.Exp(-damping * wn * ts);
                c1 = -2 * r * Math.Cos(wn * ts * Math.Sqrt(1 - damping * damping));
                c0 = r * r;
            }
            else
            {
                Double s = Math.Sqrt(damping * damping - 1), r1 = Math.Exp((-damping + s) * wn * ts), r2 = Math.Exp((-damping - s) * wn * ts);
                c1 = -(r1 + r2);
                c0 = r1 * r2;
            }
            // (z-1)(z-p) + (b1 z + b0)(q z - kp) = (1 + b1 q)(z^2 + c1 z + c0), q = kp + ki ts
            Double a11 = -b1, a12 = b0 - c1 * b1, r1v = c1 + 1 + p, a21 = -b0, a22 = -c0 * b1, r2v = c0 - p;
            Double det = a11 * a22 - a12 * a21;
            kp = (r1v * a22 - a12 * r2v) / det;
            Double q = (a11 * r2v - a21 * r1v) / det;
            ki = (q - kp) / ts;
        }

        internal static List<Double> LogPoints(Double min, Double max, Int32 count)
        {
            List<Double> points = new List<Double>();
            Double a = Math.Log10(min), b = Math.Log10(max);
            for (Int32 i = 0; i < count; i++) points.Add(Math.Pow(10, count == 1 ? a : a + (b - a) * i / (count - 1)));
            return points;
        }

        /// <summary>The loop response at one frequency from the measured system gain (dB) and phase (degrees).</summary>
        internal static Complex LoopResponse(Double gain, Double phase, Double kp, Double ki, Double ts, Double frequency, Boolean closed)
        {
            Complex g = Complex.FromPolarCoordinates(Math.Pow(10, gain / 20), phase * Math.PI / 180);
            Complex z = Complex.Exp(new Complex(0, 2 * Math.PI * frequency * ts));
            Complex cg = Poly.Eval(PINum(kp, ki, ts), z) / Poly.Eval(PIDen, z) * g;
            return closed ? cg / (1 + cg) : cg;
        }

        /// <summary>The drive's fixed-point gains Kp and Ki Ts times 2^scale, at the finest scale where both fit 16 bits, at most
        /// 16 (the velocity loop, which has no scale of its own, gets them from its caller shifted back to scale 16).</summary>
        internal static void DriveValues(Double kp, Double ki, Double ts, out Byte scale, out UInt16 u16Kp, out UInt16 u16Ki)
        {
            scale = 16;
            while (scale > 0 && Math.Round(Math.Max(kp, ki * ts) * (1 << scale)) > 65535) scale--;
            u16Kp = (UInt16)Math.Max(0, Math.Min(65535, Math.Round(kp * (1 << scale))));
            u16Ki = (UInt16)Math.Max(0, Math.Min(65535, Math.Round(ki * ts * (1 << scale))));
        }
    }

    /// <summary>Frequency response of sampled input/output records and its first-order fit b/(z - p).</summary>
    internal static class SimFit
    {
        internal static Complex Dft(IList<Double> x, Double frequency, Double ts)
        {
            Complex sum = 0;
            for (Int32 n = 0; n < x.Count; n++) sum += x[n] * Complex.Exp(new Complex(0, -2 * Math.PI * frequency * n * ts));
            return sum;
        }

        internal static void FirstOrder(IList<Double> frequencies, IList<Complex> response, Double ts, out Double b, out Double p)
        {
            Double szz = 0, sz = 0, szy = 0, sy = 0;
            for (Int32 k = 0; k < response.Count; k++)
            {
                Complex z = Complex.Exp(new Complex(0, 2 * Math.PI * frequencies[k] * ts)), y = 1 / response[k];
                szz += z.Real * z.Real + z.Imaginary * z.Imaginary;
                sz += z.Real;
                szy += z.Real * y.Real + z.Imaginary * y.Imaginary;
                sy += y.Real;
            }
            // least squares of z u - v = 1/H over u = 1/b, v = p/b
            Double n = response.Count, det = szz * n - sz * sz;
            Double u = (szy * n - sz * sy) / det, v = (szy * sz - szz * sy) / det;
            b = 1 / u;
            p = v / u;
        }
    }
}
