using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace MCLIB_NET
{
    /// <summary>
    /// Sin/cos calibration test. The delegates declare callback shapes, and all data reads go to
    /// native code.
    /// </summary>
    public class SinCosCalibrationTest : IObjectsTest
    {
        #region SinCosCalibrationTestCallbacks

        /// <summary>
        /// Signals the real sin cos data received
        /// </summary>
        /// <returns>
        /// Returns void.
        /// </returns>
        public delegate void RealSinCosDataReceivedEventHandlerDelegate(Int16 i16SinusValue, Int16 i16CosinusValue);

        /// <summary>
        /// Signals the ideal sin/cos parameters have been calculated
        /// </summary>
        /// <returns>
        /// Returns void.
        /// </returns>
        public delegate void IdealSinCosParametersCalculatedEventHandlerDelegate(Double dIdealAmplitude, Double dIdealOffset);

        /// <summary>
        /// Signals the estimated sin/cos parameters have been calculated
        /// </summary>
        /// <returns>
        /// Returns void.
        /// </returns>
        public delegate void EstimatedSinCosParametersCalculatedEventHandlerDelegate(Double dEstimatedSinusGain, Double dEstimatedCosinusGain, Double dEstimatedSinusOffset, Double dEstimatedCosinusOffset);
        #endregion SinCosCalibrationTestCallbacks

        /// <summary>
        /// Shares the base pointer, reinterpreted as a SinCosCalibrationTest.
        /// </summary>
        unsafe private MCLIB.SinCosCalibrationTest* _sinCosCalibrationTest;

        //======================= public =======================

        //======================= private =======================

        //======================= protected =======================

        //======================= internal =======================
        unsafe internal SinCosCalibrationTest(MCLIB.ITest** sinCosCalibrationTest) : base(sinCosCalibrationTest)
        {
            // If the cast or store throws, the flag stays false. The finally block then disposes
            // this partly built test before the exception leaves the constructor.
            Boolean bLocalException = false;
            try
            {
                this._sinCosCalibrationTest = (MCLIB.SinCosCalibrationTest*)*sinCosCalibrationTest;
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
        /// Property that returns u32MaxTestDuration
        /// </summary>
        unsafe public UInt32 u32MaxTestDuration
        {
            get
            {
                // Upper duration bound reported by the native test. Units are as defined natively.
                return MCLIB.SinCosCalibrationTestPrimitivesWrapper.getMaxTestDuration(_sinCosCalibrationTest);
            }
        }

        /// <summary>
        /// Property that returns u32MinTestDuration
        /// </summary>
        unsafe public UInt32 u32MinTestDuration
        {
            get
            {
                // Lower duration bound, paired with u32MaxTestDuration.
                return MCLIB.SinCosCalibrationTestPrimitivesWrapper.getMinTestDuration(_sinCosCalibrationTest);
            }
        }

        /// <summary>
        /// Property that returns u8MaxRatedVoltagePercentageUsed
        /// </summary>
        unsafe public Byte u8MaxRatedVoltagePercentageUsed
        {
            get
            {
                // Returns one byte, so the percentage fits 0 to 255 as far as this type goes.
                return MCLIB.SinCosCalibrationTestPrimitivesWrapper.getRatedVoltagePercentageUsedMax(_sinCosCalibrationTest);
            }
        }

        /// <summary>
        /// Property that returns u8MinRatedVoltagePercentageUsed
        /// </summary>
        unsafe public Byte u8MinRatedVoltagePercentageUsed
        {
            get
            {
                // Lower voltage-percentage bound, paired with the maximum above.
                return MCLIB.SinCosCalibrationTestPrimitivesWrapper.getRatedVoltagePercentageUsedMin(_sinCosCalibrationTest);
            }
        }

        /// <summary>
        /// Property that returns u8TolerancePercentage
        /// </summary>
        unsafe public Byte u8TolerancePercentage
        {
            get
            {
                // Tolerance read from the native test as a byte percentage.
                return MCLIB.SinCosCalibrationTestPrimitivesWrapper.getTolerancePercentage(_sinCosCalibrationTest);
            }
        }
        //======================= Functions =======================

        /// <summary>
        /// Method that returns Test Duration
        /// </summary>
        unsafe public UInt32 GetTestDuration()
        {
            // The current duration setting, as opposed to the min/max bounds above.
            return MCLIB.SinCosCalibrationTestPrimitivesWrapper.getTestDuration(_sinCosCalibrationTest);
        }

        /// <summary>
        /// Method that returns Rated Voltage Percentage Used
        /// </summary>
        unsafe public Byte GetRatedVoltagePercentageUsed()
        {
            // The current percentage in use. It is expected between the Min and Max properties as
            // reported natively.
            return MCLIB.SinCosCalibrationTestPrimitivesWrapper.getRatedVoltagePercentageUsed(_sinCosCalibrationTest);
        }

        /// <summary>
        /// Method that sets Test Duration
        /// </summary>
        unsafe public void SetTestDuration(UInt32 u32TestDuration)
        {
            MCLIB.SinCosCalibrationTestPrimitivesWrapper.setTestDuration(_sinCosCalibrationTest, u32TestDuration);
        }

        /// <summary>
        /// Method that sets Rated Voltage Percentage Used
        /// </summary>
        unsafe public void SetRatedVoltagePercentageUsed(Byte u8RatedVoltagePercentageUsed)
        {
            MCLIB.SinCosCalibrationTestPrimitivesWrapper.setRatedVoltagePercentageUsed(_sinCosCalibrationTest, u8RatedVoltagePercentageUsed);
        }

        /// <summary>
        /// Sets the handler of the sensor samples collected while the test runs.
        /// </summary>
        unsafe public void AttachRealSinCosDataReceivedEventHandler(RealSinCosDataReceivedEventHandlerDelegate realSinCosDataReceivedEventHandler)
        {
            MCLIB.SinCosDataCallback callback = new MCLIB.SinCosDataCallback(realSinCosDataReceivedEventHandler);
            SetGCHandle(REAL_SINCOS_DATA_CALLBACK_ID, callback);
            MCLIB.SinCosCalibrationTestPrimitivesWrapper.attachRealSinCosDataReceivedCallback(_sinCosCalibrationTest, callback);
        }

        /// <summary>
        /// Sets the handler of the ideal amplitude and offset, raised once they are calculated.
        /// </summary>
        unsafe public void AttachIdealSinCosParametersCalculatedEventHandlerDelegate(IdealSinCosParametersCalculatedEventHandlerDelegate idealSinCosParametersCalculatedEventHandler)
        {
            MCLIB.SinCosIdealCallback callback = new MCLIB.SinCosIdealCallback(idealSinCosParametersCalculatedEventHandler);
            SetGCHandle(IDEAL_SINCOS_PARAMETERS_CALLBACK_ID, callback);
            MCLIB.SinCosCalibrationTestPrimitivesWrapper.attachIdealSinCosParametersCalculatedCallback(_sinCosCalibrationTest, callback);
        }

        /// <summary>
        /// Sets the handler of the estimated gains and offsets (a sample is corrected as value * gain - offset).
        /// </summary>
        unsafe public void AttachEstimatedSinCosParametersCalculatedEventHandlerDelegate(EstimatedSinCosParametersCalculatedEventHandlerDelegate estimatedSinCosParametersCalculatedEventHandler)
        {
            MCLIB.SinCosEstimatedCallback callback = new MCLIB.SinCosEstimatedCallback(estimatedSinCosParametersCalculatedEventHandler);
            SetGCHandle(ESTIMATED_SINCOS_PARAMETERS_CALLBACK_ID, callback);
            MCLIB.SinCosCalibrationTestPrimitivesWrapper.attachEstimatedSinCosParametersCalculatedCallback(_sinCosCalibrationTest, callback);
        }

        //======================= PrivateCallbacks_getter_setter =======================

        private const UInt32 REAL_SINCOS_DATA_CALLBACK_ID = 1;
        private const UInt32 IDEAL_SINCOS_PARAMETERS_CALLBACK_ID = 2;
        private const UInt32 ESTIMATED_SINCOS_PARAMETERS_CALLBACK_ID = 3;

        //======================= PrivateDataMembers_getter_setter =======================
    }
}
