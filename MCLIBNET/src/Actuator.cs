using System.Diagnostics.Contracts;

namespace MCLIB_NET
{
    /// <summary>
    /// Thin view over a native actuator object. It keeps only the pointer and calls the native
    /// wrapper on every read.
    /// </summary>
    public class Actuator
    {
        unsafe private MCLIB.Actuator* _actuator;

        //======================= private =======================

        //======================= protected =======================

        //======================= internal =======================
        unsafe internal Actuator(MCLIB.Actuator** actuator)
        {
            // The pointer is read once here, so later changes to *actuator are not seen. The
            // native object must outlive this wrapper, because nothing here frees it.
            this._actuator = *actuator;
        }

        //======================= Properties =======================

        /// <summary>
        /// Property that returns Amplitude of SinCos encoder 
        /// Amplitude is defined as the distance between the maximum voltage amplitude measurement and midpoint (1,5V) measured value.
        /// </summary>
        unsafe public uint Amplitude
        {
            get
            {
                // Each read goes to the native object, so the value is never cached and can change
                // between reads.
                return MCLIB.ActuatorPrimitivesWrapper.getAmplitude(_actuator);
            }
        }

        /// <summary>
        /// Property that returns Counts per mechanical revolution 
        /// </summary>
        unsafe public uint CountsPerRevolution
        {
            get
            {
                // This is read live from the native object on each access, like Amplitude.
                return MCLIB.ActuatorPrimitivesWrapper.getCountPerRevolution(_actuator);
            }
        }
        //======================= Functions =======================

    }
}
