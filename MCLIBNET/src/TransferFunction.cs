using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace MCLIB_NET
{
    public partial class TransferFunction : IDisposable
    {
        /// <summary>
        /// Native transfer function pointer. It is exposed raw to this assembly through
        /// GetTransferFunctionRawPointer.
        /// </summary>
        unsafe private MCLIB.TransferFunction* _transferFunction;
        /// <summary>
        /// GC handles released by CloseAllGCHandle on both dispose paths.
        /// </summary>
        internal Dictionary<UInt32, GCHandle> _dGCHandles;

        //======================= public =======================

        //======================= private =======================

        //======================= protected =======================

        //======================= internal =======================
        unsafe internal TransferFunction(MCLIB.TransferFunction** transferFunction)
        {
            // Copied once. The native object is not freed by this class.
            this._transferFunction = *transferFunction;

            // Created after the pointer, and must exist before Dispose runs.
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

        /// <summary>
        /// Gain getter/setter
        /// </summary>
        unsafe public Double Gain
        {
            get
            {
                return MCLIB.TransferFunctionPrimitivesWrapper.getGain(_transferFunction);
            }
            set
            {
                // Written straight to the native object with no validation, so zero or negative
                // gains pass through.
                MCLIB.TransferFunctionPrimitivesWrapper.setGain(_transferFunction, value);
            }
        }

        /// <summary>
        /// Pole getter: for a first-order system, the magnitude of its pole (rad/s when continuous).
        /// </summary>
        unsafe public Double Pole
        {
            get
            {
                return MCLIB.TransferFunctionPrimitivesWrapper.getPole(_transferFunction);
            }
        }

        /// <summary>
        /// Hands out the internal pointer to other code in this assembly. It stays valid only as
        /// long as the native object does.
        /// </summary>
        internal unsafe MCLIB.TransferFunction* GetTransferFunctionRawPointer()
        {
            return _transferFunction;
        }

        //======================= Functions =======================

        /// <summary> 
        /// Perform a transformation from continuous to discrete
        /// </summary>
        unsafe public void ContinuousToDiscrete(Double dSamplingTime)
        {
            // The sampling time is passed unchanged. Its unit and the handling of zero or
            // negatives are decided natively.
            MCLIB.TransferFunctionPrimitivesWrapper.hContinuousToDiscrete(_transferFunction, dSamplingTime);
        }

        /// <summary> 
        /// Perform a transformation from discrete to continuous
        /// </summary>
        unsafe public void DiscreteToContinuous()
        {
            // Takes no sampling time, so the native side must already hold one from a previous
            // conversion or setup.
            MCLIB.TransferFunctionPrimitivesWrapper.vDiscreteToContinuous(_transferFunction);
        }

        /// <summary> 
        /// Computes the frequency response at the frequencies (Hz). The Bode belongs to this transfer function and
        /// is overwritten by its next computation.
        /// </summary>
        unsafe public Bode ComputeBode(List<Double> lfFrequencies)
        {
            MCLIB.Bode* bode = MCLIB.TransferFunctionPrimitivesWrapper.computeBode(_transferFunction, lfFrequencies);
            return new Bode(&bode);
        }

        private void CloseAllGCHandle()
        {
            foreach (GCHandle gcHandle in _dGCHandles.Values)
            {
                gcHandle.Free();
            }
            _dGCHandles.Clear();
        }
        #region IDisposable Support
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
        {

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
            // Releases the GC handles and then suppresses finalization.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable Support
    }
}
