/*
 * Wraps a native Bode plot whose pointer the internal constructor copies, and reads its frequency,
 * gain and phase series through the native primitives wrapper. A dictionary of GC handles keyed by
 * id sits beside the pointer. Both disposal paths free every handle in it and then empty it,
 * leaving the native pointer as it is.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;


namespace MCLIB_NET
{
    public partial class Bode : IDisposable
    {
        unsafe private MCLIB.Bode* _bode;
        internal Dictionary<UInt32, GCHandle> _dGCHandles;

        //======================= public =======================

        //======================= private =======================

        //======================= protected =======================

        //======================= internal =======================
        unsafe internal Bode(MCLIB.Bode** bode)
        {
            // Callers such as TransferFunction.ComputeBode and
            // VelocityTuningTest.GetCollectedDataBode pass the address of a local pointer, so the
            // value is copied out here rather than keeping the double pointer.
            this._bode = *bode;

            _dGCHandles = new Dictionary<UInt32, GCHandle>();
        }

        //======================= Destructor =======================
        private void FreeMem()
        {
            CloseAllGCHandle();
        }
        private void MyFinalize()
        {
            CloseAllGCHandle();
        }

        //======================= Events =======================

        //======================= Properties =======================

        //======================= Functions =======================

        /// <summary>
        /// Frequencies of the plot (Hz).
        /// </summary>
        unsafe public List<Double> GetFrequencies()
        {
            return MCLIB.BodePrimitivesWrapper.getFrequencies(_bode);
        }

        /// <summary>
        /// Gains (dB), one per frequency.
        /// </summary>
        unsafe public List<Double> GetGains()
        {
            return MCLIB.BodePrimitivesWrapper.getGains(_bode);
        }

        /// <summary>
        /// Phases (degrees, unwrapped), one per frequency.
        /// </summary>
        unsafe public List<Double> GetPhases()
        {
            return MCLIB.BodePrimitivesWrapper.getPhases(_bode);
        }

        private void CloseAllGCHandle()
        {
            foreach (GCHandle gcHandle in _dGCHandles.Values)
            {
                gcHandle.Free();
            }
            // Emptying the dictionary keeps a second Dispose from freeing the same handles again.
            _dGCHandles.Clear();
        }

        #region IDisposable Support
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
        {

            // Both branches end in CloseAllGCHandle, so the flag does not change what gets freed.
            if (disposing)
            {
                FreeMem();
            }

            else
            {
                MyFinalize();
            }

        }

        /// <summary>
        /// Free memory explicitly.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // The handles are already freed at this point, so the runtime is told not to run
            // finalization for this object.
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable Support
    }
}
