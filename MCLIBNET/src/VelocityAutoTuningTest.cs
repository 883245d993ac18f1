using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace MCLIB_NET
{
    /// <summary>
    /// Velocity auto-tuning test. It uses integer gains and the order [P, D, I, limit].
    /// </summary>
    public class VelocityAutoTuningTest : IObjectsTest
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
        /// The base pointer reinterpreted as a VelocityAutoTuningTest.
        /// </summary>
        unsafe private MCLIB.VelocityAutoTuningTest* _velocityAutoTuningTest;

        //======================= public =======================

        //======================= private =======================

        //======================= protected =======================

        //======================= internal =======================
        unsafe internal VelocityAutoTuningTest(MCLIB.ITest** velocityAutoTuningTest) : base(velocityAutoTuningTest)
        {
            // If anything throws before the flag is set, the finally block calls Dispose(true).
            Boolean bLocalException = false;
            try
            {
                this._velocityAutoTuningTest = (MCLIB.VelocityAutoTuningTest*)*velocityAutoTuningTest;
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
        /// Property that reports get Proportional gain value
        /// </summary>
        unsafe public Int32 getProportionalGain
        {
            get
            {
                // An integer gain read live, unlike the Double gains of the tuning tests.
                return MCLIB.VelocityAutoTuningTestPrimitivesWrapper.getProportionalGain(_velocityAutoTuningTest);
            }
        }

        /// <summary>
        /// Property that reports get Derivitive gain value
        /// </summary>
        unsafe public Int32 getDerivitiveGain
        {
            get
            {
                return MCLIB.VelocityAutoTuningTestPrimitivesWrapper.getDerivitiveGain(_velocityAutoTuningTest);
            }
        }

        /// <summary>
        /// Property that reports get Integral gain value
        /// </summary>
        unsafe public Int32 getIntegralGain
        {
            get
            {
                return MCLIB.VelocityAutoTuningTestPrimitivesWrapper.getIntegralGain(_velocityAutoTuningTest);
            }
        }

        /// <summary>
        /// Property that reports get Integral limit value
        /// </summary>
        unsafe public Int32 getIntegralLimit
        {
            get
            {
                // Integral limit, read live.
                return MCLIB.VelocityAutoTuningTestPrimitivesWrapper.getIntegralLimit(_velocityAutoTuningTest);
            }
        }

        /// <summary>
        /// Property that sets the close velocity loop parameters [proportional gain, derivitive gain, integral gain, integral limit]
        /// </summary>
        unsafe public List<Int32> setClosedLoopVelocityParam
        {
            // Needs at least 4 items in the order [P, D, I, limit], or indexing throws
            // ArgumentOutOfRangeException. A null list throws, and extra items are ignored.
            set
            {
                Int32 i32dIntegralLimitInt, i32ProportionalGain, i32dIntegralGainInt, i32dDerivitiveGain;
                i32ProportionalGain = value[0];
                i32dDerivitiveGain = value[1];
                i32dIntegralGainInt = value[2];
                i32dIntegralLimitInt = value[3];
                MCLIB.VelocityAutoTuningTestPrimitivesWrapper.setClosedLoopVelocityParam(_velocityAutoTuningTest, i32ProportionalGain, i32dDerivitiveGain, i32dIntegralGainInt, i32dIntegralLimitInt);
            }
        }

        /// <summary>
        /// Property that sets step target velocity (rpm)
        /// </summary>
        unsafe public Int32 setStepTargetVelocity
        {
            set
            {
                // Write-only target speed, passed unchanged. Per the summary, the unit is rpm.
                MCLIB.VelocityAutoTuningTestPrimitivesWrapper.setStepTargetVelocity(_velocityAutoTuningTest, value);
            }
        }

        /// <summary>
        /// Property that sets Initial control params determination phase (0 for disable a/r auto tuning else enable it)
        /// </summary>
        unsafe public Int32 setInitialControlParamDeterminationPhase
        {
            set
            {
                // Per the summary, 0 disables this phase and any other value enables it.
                MCLIB.VelocityAutoTuningTestPrimitivesWrapper.setInitialControlParamDeterminationPhase(_velocityAutoTuningTest, value);
            }
        }

        /// <summary>
        /// Property that sets Test type
        /// </summary>
        unsafe public Int32 setTestType
        {
            set
            {
                // A raw Int32 with no enum check.
                MCLIB.VelocityAutoTuningTestPrimitivesWrapper.setTestType(_velocityAutoTuningTest, value);
            }
        }

        /// <summary>
        /// Property that reports to set Profile acceleration 1000RPM/s
        /// </summary>
        unsafe public Int32 setProfileAcceleration
        {
            set
            {
                // Write-only. The unit is 1000 RPM/s per the summary, so 3 means 3000 RPM/s.
                MCLIB.VelocityAutoTuningTestPrimitivesWrapper.setProfileAcceleration(_velocityAutoTuningTest, value);
            }
        }

        /// <summary>
        /// Property that reports Set Profile deceleration 1000RPM/s
        /// </summary>
        unsafe public Int32 setProfileDeceleration
        {
            set
            {
                // Same unit as setProfileAcceleration.
                MCLIB.VelocityAutoTuningTestPrimitivesWrapper.setProfileDeceleration(_velocityAutoTuningTest, value);
            }
        }
        //======================= Functions =======================

        /// <summary>
        /// Method that reports set Profile Deceleration To Max
        /// </summary>
        unsafe public void setProfileDecelerationToMax()
        {
            // The maximum is chosen natively, and no value is passed.
            MCLIB.VelocityAutoTuningTestPrimitivesWrapper.setProfileDecelerationToMax(_velocityAutoTuningTest);
        }

        /// <summary>
        /// Method that reports set Profile Acceleration To Max
        /// </summary>
        unsafe public void setProfileAccelerationToMax()
        {
            // The maximum is chosen natively, and no value is passed.
            MCLIB.VelocityAutoTuningTestPrimitivesWrapper.setProfileAccelerationToMax(_velocityAutoTuningTest);
        }

        //======================= PrivateCallbacks_getter_setter =======================

        //======================= PrivateDataMembers_getter_setter =======================
    }
}
