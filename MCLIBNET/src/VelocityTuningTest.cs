using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace MCLIB_NET
{
    /// <summary>
    /// Velocity tuning test. The amplitudes are in rpm, per the property summaries.
    /// </summary>
    public class VelocityTuningTest : IObjectsTest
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
        /// The base pointer reinterpreted as a VelocityTuningTest.
        /// </summary>
        unsafe private MCLIB.VelocityTuningTest* _velocityTuningTest;

        //======================= public =======================

        //======================= private =======================

        //======================= protected =======================

        //======================= internal =======================
        unsafe internal VelocityTuningTest(MCLIB.ITest** velocityTuningTest) : base(velocityTuningTest)
        {
            // The finally block disposes this object if the cast or store throws.
            Boolean bLocalException = false;
            try
            {
                this._velocityTuningTest = (MCLIB.VelocityTuningTest*)*velocityTuningTest;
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
        /// Property that returns max signal amplitude (in rpm)
        /// </summary>
        unsafe public Double MaxSignalAmplitude
        {
            get
            {
                // Upper amplitude bound in rpm, read live.
                return MCLIB.VelocityTuningTestPrimitivesWrapper.getMaxSignalAmplitude(_velocityTuningTest);
            }
        }
        /// <summary>
        /// Property that returns min signal amplitude (in rpm)
        /// </summary>
        unsafe public Double MinSignalAmplitude
        {
            get
            {
                // Lower amplitude bound in rpm, read live.
                return MCLIB.VelocityTuningTestPrimitivesWrapper.getMinSignalAmplitude(_velocityTuningTest);
            }
        }
        /// <summary>
        /// Property that returns open loop signal amplitude (in rpm)
        /// </summary>
        unsafe public Double SignalAmplitudeOpenLoop
        {
            get
            {
                // Open-loop amplitude, read live.
                return MCLIB.VelocityTuningTestPrimitivesWrapper.getSignalAmplitudeOpenLoop(_velocityTuningTest);
            }
        }
        /// <summary>
        /// Property that sets the proportional constant initial value
        /// </summary>
        unsafe public UInt32 ProportionalConstantInitialValue
        {
            set
            {
                // Write-only and unsigned.
                MCLIB.VelocityTuningTestPrimitivesWrapper.setProportionalConstatntWeakRobustnesTestInit(_velocityTuningTest, value);
            }
        }
        /// <summary>
        /// Property that sets the executed test type, used also to retrieve the set test type value.
        /// </summary>
        unsafe public EVelocityTuningTestTypeManaged TestType
        {
            get
            {
                // Unchecked enum cast from the native value.
                return (EVelocityTuningTestTypeManaged)MCLIB.VelocityTuningTestPrimitivesWrapper.getTestType(_velocityTuningTest);
            }
            set
            {
                // The managed value is cast to the native enum used by this call, with no range
                // check.
                MCLIB.VelocityTuningTestPrimitivesWrapper.setTestType(_velocityTuningTest, (MCLIB.EMultisinusTestType)value);
            }
        }

        //======================= Functions =======================
        /// <summary>
        /// Method that sets the percentage of maximum demand speed in count to use as signal amplitude.
        /// </summary>
        unsafe public void SetCountsPercentage(Double dCountsPercentage)
        {
            // Passed through unchanged, with no clamping here.
            MCLIB.VelocityTuningTestPrimitivesWrapper.setCountsPercentage(_velocityTuningTest, dCountsPercentage);
        }
        /// <summary>
        /// Sets whether the test will use open or closed loop. Method for enabling multisinus shift strategy (the one used by the online auto tuning)
        /// </summary>
        unsafe public void SetIsOpenLoop([MarshalAs(UnmanagedType.U1)]Boolean IsOpenLoop)
        {
            // Marshalled as a one-byte boolean.
            MCLIB.VelocityTuningTestPrimitivesWrapper.setIsOpenLoop(_velocityTuningTest, IsOpenLoop);
        }
        /// <summary>
        /// Sets whether the signal is high frequency or not. Method for enabling multisinus shift strategy (the one used by the online auto tuning)
        /// </summary>
        unsafe public void SetIsHighFrequency([MarshalAs(UnmanagedType.U1)]Boolean IsHighFrequency)
        {
            // Marshalled as a one-byte boolean.
            MCLIB.VelocityTuningTestPrimitivesWrapper.setIsHighFrequency(_velocityTuningTest, IsHighFrequency);
        }
        /// <summary>
        /// Sets the handler raised when the response collected from the motor is ready (GetCollectedDataBode).
        /// </summary>
        unsafe public void AttachCollectedDataBodeReadyEventHandler(CollectedDataBodeReadyEventHandlerDelegate collectedDataBodeReadyEventHandler)
        {
            MCLIB.EventCallback callback = new MCLIB.EventCallback(collectedDataBodeReadyEventHandler);
            SetGCHandle(COLLECTED_DATA_BODE_READY_CALLBACK_ID, callback);
            MCLIB.VelocityTuningTestPrimitivesWrapper.attachCollectedDataBodeReadyCallback(_velocityTuningTest, callback);
        }

        /// <summary>
        /// Sets the handler raised when the transfer function estimated from the response is ready.
        /// </summary>
        unsafe public void AttachEstimatedTransferFunctionReadyEventHandler(EstimatedTransferFunctionReadyEventHandlerDelegate estimatedTransferFunctionReadyEventHandler)
        {
            MCLIB.EventCallback callback = new MCLIB.EventCallback(estimatedTransferFunctionReadyEventHandler);
            SetGCHandle(ESTIMATED_TRANSFER_FUNCTION_READY_CALLBACK_ID, callback);
            MCLIB.VelocityTuningTestPrimitivesWrapper.attachEstimatedTransferFunctionReadyCallback(_velocityTuningTest, callback);
        }

        /// <summary>
        /// Method that returns the Bode of the response collected by the last run
        /// </summary>
        unsafe public Bode GetCollectedDataBode()
        {
            MCLIB.Bode* bode = MCLIB.VelocityTuningTestPrimitivesWrapper.getCollectedDataBode(_velocityTuningTest);
            return new Bode(&bode);
        }

        /// <summary>
        /// Method that returns the transfer function estimated by the last identification (in discrete form)
        /// </summary>
        unsafe public TransferFunction GetEstimatedTransferFunction()
        {
            MCLIB.TransferFunction* transferFunction = MCLIB.VelocityTuningTestPrimitivesWrapper.getEstimatedTransferFunction(_velocityTuningTest);
            return new TransferFunction(&transferFunction);
        }

        //======================= PrivateCallbacks_getter_setter =======================

        private const UInt32 COLLECTED_DATA_BODE_READY_CALLBACK_ID = 1;
        private const UInt32 ESTIMATED_TRANSFER_FUNCTION_READY_CALLBACK_ID = 2;

        //======================= PrivateDataMembers_getter_setter =======================
    }
}
