using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace MCLIB_NET
{
    /// <summary>
    /// Multisinus identification test. The parameterless delegates only signal readiness, and data
    /// is fetched separately.
    /// </summary>
    public class OnlineIdentificationMultisinusTest : IObjectsTest
    {
        #region OnlineIdentificationMultisinusTestCallbacks

        /// <summary>
        /// Signals the collected Data Bode is ready.
        /// </summary>
        /// <returns>
        /// Returns void.
        /// </returns>
        public delegate void CollectedDataBodeReadyEventHandlerDelegate();

        /// <summary>
        /// Signals the estimated transfer function is ready.
        /// </summary>
        /// <returns>
        /// Returns void.
        /// </returns>
        public delegate void EstimatedTransferFunctionReadyEventHandlerDelegate();
        #endregion OnlineIdentificationMultisinusTestCallbacks

        /// <summary>
        /// The base pointer reinterpreted as an OnlineIdentificationMultisinusTest.
        /// </summary>
        unsafe private MCLIB.OnlineIdentificationMultisinusTest* _onlineIdentificationMultisinusTest;

        //======================= public =======================

        //======================= private =======================

        //======================= protected =======================

        //======================= internal =======================
        unsafe internal OnlineIdentificationMultisinusTest(MCLIB.ITest** onlineIdentificationMultisinusTest) : base(onlineIdentificationMultisinusTest)
        {
            // If anything throws before the flag is set, Dispose(true) runs in the finally block
            // and the exception continues.
            Boolean bLocalException = false;
            try
            {
                this._onlineIdentificationMultisinusTest = (MCLIB.OnlineIdentificationMultisinusTest*)*onlineIdentificationMultisinusTest;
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
        /// Property that returns max signal amplitude (eInt_maxSignalAmplitude field)
        /// </summary>
        unsafe public Double MaxSignalAmplitude
        {
            get
            {
                // Upper amplitude bound, read live.
                return MCLIB.OnlineIdentificationMultisinusTestPrimitivesWrapper.getMaxSignalAmplitude(_onlineIdentificationMultisinusTest);
            }
        }
        /// <summary>
        /// Property that returns min signal amplitude (eInt_minSignalAmplitude field)
        /// </summary>
        unsafe public Double MinSignalAmplitude
        {
            get
            {
                // Lower amplitude bound, read live.
                return MCLIB.OnlineIdentificationMultisinusTestPrimitivesWrapper.getMinSignalAmplitude(_onlineIdentificationMultisinusTest);
            }
        }

        /// <summary>
        /// Property that returns current signal amplitude (e_int_signalAmplitude field)
        /// </summary>
        unsafe public Double SignalAmplitude
        {
            get
            {
                // The amplitude currently in use. It is expected within the Min/Max bounds.
                return MCLIB.OnlineIdentificationMultisinusTestPrimitivesWrapper.getSignalAmplitude(_onlineIdentificationMultisinusTest);
            }
        }
        /// <summary>
        /// Property that sets the executed test type, used also to retrieve the set test type value.
        /// </summary>
        unsafe public EMultisinusTestTypeManaged TestType
        {
            get
            {
                // Plain enum cast with no check, so a native value outside the managed enum still
                // comes back as that number.
                return (EMultisinusTestTypeManaged)MCLIB.OnlineIdentificationMultisinusTestPrimitivesWrapper.getTestType(_onlineIdentificationMultisinusTest);
            }
            set
            {
                // Cast with no validation. Any integer stored in the managed enum is passed to
                // native code.
                MCLIB.OnlineIdentificationMultisinusTestPrimitivesWrapper.setTestType(_onlineIdentificationMultisinusTest, (MCLIB.EMultisinusTestType)value);
            }
        }
        //======================= Functions =======================

        /// <summary>
        /// Method that enables/disable the test repeat.
        /// </summary>
        unsafe public void RepeatExecutionTest([MarshalAs(UnmanagedType.U1)]Boolean testRepeat)
        {
            // Marshalled as a one-byte boolean to match the native signature.
            MCLIB.OnlineIdentificationMultisinusTestPrimitivesWrapper.repeatExecutionTest(_onlineIdentificationMultisinusTest, testRepeat);
        }

        //======================= PrivateCallbacks_getter_setter =======================

        //======================= PrivateDataMembers_getter_setter =======================
    }
}
