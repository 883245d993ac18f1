using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace MCLIB_NET
{
    /// <summary>
    /// Position auto-tuning test. The amplitudes are in counts, per the property summaries.
    /// </summary>
    public class PositionAutoTuningTest : IObjectsTest
    {
        /// <summary>
        /// Signals the collected Data Bode is ready.
        /// </summary>
        public delegate void CollectedDataBodeReadyEventHandlerDelegate();

        /// <summary>
        /// Signals the estimated transfer function is ready.
        /// </summary>
        public delegate void EstimatedTransferFunctionReadyEventHandlerDelegate();

        /// <summary>
        /// The base pointer reinterpreted as a PositionAutoTuningTest.
        /// </summary>
        unsafe private MCLIB.PositionAutoTuningTest* _positionAutoTuningTest;

        //======================= public =======================

        //======================= private =======================

        //======================= protected =======================

        //======================= internal =======================
        unsafe internal PositionAutoTuningTest(MCLIB.ITest** positionAutoTuningTest) : base(positionAutoTuningTest)
        {
            // A failure before the flag is set makes the finally block dispose this object.
            Boolean bLocalException = false;
            try
            {
                this._positionAutoTuningTest = (MCLIB.PositionAutoTuningTest*)*positionAutoTuningTest;
                bLocalException = true;
            }
            finally
            {
                if (!bLocalException)
                {
                    this.Dispose(true);
                }
            }
        } 

        //======================= Destructor =======================

        //======================= Events =======================

        //======================= Properties =======================

        /// <summary>
        /// Property that returns max signal amplitude (in counts)
        /// </summary>
        unsafe public Double MaxSignalAmplitude
        {
            get
            {
                // Upper amplitude bound in counts, read live.
                return MCLIB.PositionAutoTuningTestPrimitivesWrapper.getMaxSignalAmplitude(_positionAutoTuningTest);
            }
        }
        /// <summary>
        /// Property that returns min signal amplitude (in counts)
        /// </summary>
        unsafe public Double MinSignalAmplitude
        {
            get
            {
                // Lower amplitude bound in counts, read live.
                return MCLIB.PositionAutoTuningTestPrimitivesWrapper.getMinSignalAmplitude(_positionAutoTuningTest);
            }
        }
        /// <summary>
        /// Property that returns open loop signal amplitude (in counts)
        /// </summary>
        unsafe public Double SignalAmplitudeOpenLoop
        {
            get
            {
                // Open-loop amplitude, read live.
                return MCLIB.PositionAutoTuningTestPrimitivesWrapper.getSignalAmplitudeOpenLoop(_positionAutoTuningTest);
            }
        }
        /// <summary>
        /// Property that sets the proportional constant initial value
        /// </summary>
        unsafe public UInt32 ProportionalConstantInitialValue
        {
            // Write-only. An unsigned type, so negative values cannot be passed.
            set
            {
                MCLIB.PositionAutoTuningTestPrimitivesWrapper.setSetPropoerationConstatntWeakRobustnesTestInit(_positionAutoTuningTest, value);
            }
        }
        /// <summary>
        /// Property that sets the executed test type, used also to retrieve the set test type value.
        /// </summary>
        unsafe public EPositionAutoTuningTestTypeManaged TestType
        {
            get
            {
                // Unchecked enum cast from the native value.
                return (EPositionAutoTuningTestTypeManaged)MCLIB.PositionAutoTuningTestPrimitivesWrapper.getTestType(_positionAutoTuningTest);
            }
            set
            {
                // The managed value is cast to the native enum type used by this call, with no
                // range check.
                MCLIB.PositionAutoTuningTestPrimitivesWrapper.setTestType(_positionAutoTuningTest, (MCLIB.EMultisinusTestType)value);
            }
        }
        //======================= Functions =======================
        /// <summary>
        /// Method that sets the percentage of maximum deviation in count to use as signal amplitude.
        /// </summary>
        unsafe public void SetCountsPercentage(Double dCountsPercentage)
        {
            // The percentage is passed unchanged. Native code decides how values outside 0 to 100
            // are handled.
            MCLIB.PositionAutoTuningTestPrimitivesWrapper.setCountsPercentage(_positionAutoTuningTest, dCountsPercentage);
        }
        /// <summary>
        /// Sets whether the test will use open or closed loop. Method for enabling multisinus shift strategy (the one used by the online auto tuning)
        /// </summary>
        unsafe public void SetIsOpenLoop([MarshalAs(UnmanagedType.U1)]Boolean IsOpenLoop)
        {
            // Marshalled as a one-byte boolean.
            MCLIB.PositionAutoTuningTestPrimitivesWrapper.setIsOpenLoop(_positionAutoTuningTest, IsOpenLoop);
        }
        /// <summary>
        /// Sets whether the signal is high frequency or not. Method for enabling multisinus shift strategy (the one used by the online auto tuning)
        /// </summary>
        unsafe public void SetIsHighFrequency([MarshalAs(UnmanagedType.U1)]Boolean IsHighFrequency)
        {
            // Marshalled as a one-byte boolean.
            MCLIB.PositionAutoTuningTestPrimitivesWrapper.setIsHighFrequency(_positionAutoTuningTest, IsHighFrequency);
        }
        //======================= PrivateCallbacks_getter_setter =======================

        //======================= PrivateDataMembers_getter_setter =======================
    }
}
