using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace MCLIB_NET
{
    /// <summary>
    /// Torque tuning test. The gain getters read live results, and the list setters unpack
    /// parameters by position.
    /// </summary>
    public class TorqueTuningTest : IObjectsTest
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
        /// The base pointer reinterpreted as a TorqueTuningTest.
        /// </summary>
        unsafe private MCLIB.TorqueTuningTest* _torqueTuningTest;

        //======================= public =======================

        //======================= private =======================

        //======================= protected =======================

        //======================= internal =======================
        unsafe internal TorqueTuningTest(MCLIB.ITest** torqueTuningTest) : base(torqueTuningTest)
        {
            // A failure before the flag is set disposes this partly built object in the finally
            // block.
            Boolean bLocalException = false;
            try
            {
                this._torqueTuningTest = (MCLIB.TorqueTuningTest*)*torqueTuningTest;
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
        /// Property that reports get Integral gain value
        /// </summary>
        unsafe public Double getIntegralGainReal
        {
            get
            {
                // The current native result, which can change while a test runs.
                return MCLIB.TorqueTuningTestPrimitivesWrapper.getIntegralGainReal(_torqueTuningTest);
            }
        }

        /// <summary>
        /// Property that reports get Proportional gain value
        /// </summary>
        unsafe public Double getProportionalGainReal
        {
            get
            {
                return MCLIB.TorqueTuningTestPrimitivesWrapper.getProportionalGainReal(_torqueTuningTest);
            }
        }

        /// <summary>
        /// Property that reports get Status message
        /// </summary>
        unsafe public Int32 getStatusMessage
        {
            get
            {
                // A raw Int32 status code from native code, with no managed enum mapping.
                return MCLIB.TorqueTuningTestPrimitivesWrapper.getStatusMessage(_torqueTuningTest);
            }
        }

        /// <summary>
        /// Property that reports set Step Input Number Of Points
        /// </summary>
        unsafe public Int32 StepInputNumberOfPoints
        {
            // Write-only property, so the value cannot be read back through this wrapper.
            set
            {
                MCLIB.TorqueTuningTestPrimitivesWrapper.setStepInputNumberOfPoints(_torqueTuningTest, value);
            }
        }

        /// <summary>
        /// Property that reports set Step input amplitude percentage (% of rated current)
        /// </summary>
        unsafe public Int32 StepInputAmplitudePercentage
        {
            // Write-only. Per the summary, the unit is percent of rated current.
            set
            {
                MCLIB.TorqueTuningTestPrimitivesWrapper.setStepInputAmplitudePercentage(_torqueTuningTest, value);
            }
        }

        /// <summary>
        /// Property that sets the close loop torque control parameters [proportional gain, integral gain, integral limit]
        /// </summary>
        unsafe public List<Int32> setClosedLoopTorqueParam
        {
            // The list needs at least 3 items in the order [P, I, limit], or indexing throws
            // ArgumentOutOfRangeException. A null list throws before any native call, and items
            // beyond the third are ignored.
            set
            {
                Int32 i32dIntegralLimitInt, i32ProportionalGain, i32dIntegralGainInt;
                i32ProportionalGain = value[0];
                i32dIntegralGainInt = value[1];
                i32dIntegralLimitInt = value[2];
                MCLIB.TorqueTuningTestPrimitivesWrapper.setClosedLoopTorqueParam(_torqueTuningTest, i32ProportionalGain, i32dIntegralGainInt, i32dIntegralLimitInt);
            }
        }

        /// <summary>
        /// Property that sets the close loop torque control parameters
        /// </summary>
        unsafe public List<Double> setClosedLoopTorqueParamReal
        {
            // Needs at least 2 items. The first two are passed in list order and the rest are
            // ignored.
            set
            {
                Double dParam1, dParam2;
                dParam1 = value[0];
                dParam2 = value[1];
                MCLIB.TorqueTuningTestPrimitivesWrapper.setClosedLoopTorqueParamReal(_torqueTuningTest, dParam1, dParam2);
            }
        }

        /// <summary>
        /// Property that sets Test type
        /// </summary>
        unsafe public Int32 setTestType
        {
            set
            {
                // A raw Int32 with no enum or range check.
                MCLIB.TorqueTuningTestPrimitivesWrapper.setTestType(_torqueTuningTest, value);
            }
        }
        //======================= Functions =======================


        //======================= PrivateCallbacks_getter_setter =======================

        //======================= PrivateDataMembers_getter_setter =======================
    }
}
