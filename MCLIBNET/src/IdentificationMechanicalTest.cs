using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace MCLIB_NET
{
    /// <summary>
    /// Mechanical identification test. Its list setters unpack torque and mechanical loop
    /// parameters by position.
    /// </summary>
    public class IdentificationMechanicalTest : IObjectsTest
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
        /// The base pointer reinterpreted as an IdentificationMechanicalTest.
        /// </summary>
        unsafe private MCLIB.IdentificationMechanicalTest* _identificationMechanicalTest;

        //======================= public =======================

        //======================= private =======================

        //======================= protected =======================

        //======================= internal =======================
        unsafe internal IdentificationMechanicalTest(MCLIB.ITest** identificationMechanicalTest) : base(identificationMechanicalTest)
        {
            // A failure before the flag is set disposes this object in the finally block.
            Boolean bLocalException = false; 
            try
            {
                this._identificationMechanicalTest = (MCLIB.IdentificationMechanicalTest*)*identificationMechanicalTest;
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
        /// Property that reports in mA to set Close Loop Parameters ([proportional_gain, integral_gain, integral_limit])
        /// </summary>
        unsafe public List<Int32> setClosedLoopTorqueParam
        {
            // Needs at least 3 items in the order [P, I, limit]. Fewer throws
            // ArgumentOutOfRangeException, and extra items are ignored.
            set
            {
                Int32 i32dIntegralLimitInt, i32ProportionalGain, i32dIntegralGainInt;
                i32ProportionalGain = value[0];
                i32dIntegralGainInt = value[1];
                i32dIntegralLimitInt = value[2];
                MCLIB.IdentificationMechanicalTestPrimitivesWrapper.setClosedLoopTorqueParam(_identificationMechanicalTest, i32ProportionalGain, i32dIntegralGainInt, i32dIntegralLimitInt);
            }
        }


        /// <summary>
        /// Property that reports to set Close Loop Mechanical parameter used in the mechanical identification test.
        /// </summary>
        unsafe public List<Int32> setClosedLoopMechanicalParam
        {
            // Needs at least 4 items. value[0] to value[3] go to native code in list order as ttf,
            // Ts, Kratio, T.
            set
            {
                Int32 i32T, i32Ts, i32Kratio;
                Int32 i32ttf = value[0];
                i32Ts = value[1];
                i32Kratio = value[2];
                i32T = value[3];
                MCLIB.IdentificationMechanicalTestPrimitivesWrapper.setClosedLoopMechanicalParam(_identificationMechanicalTest, i32ttf, i32Ts, i32Kratio, i32T);
            }
        }

        /// <summary>
        /// Property that sets Center Value Actual
        /// </summary>
        unsafe public Boolean setCenterValueActual
        {
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
              if (value)
                  MCLIB.IdentificationMechanicalTestPrimitivesWrapper.setCenterValueActual(_identificationMechanicalTest);
            }
        }

        /// <summary>
        /// Property that reports set Disturbance amplitude
        /// </summary>
        unsafe public Int32 setDisturbanceAmplitude
        {
            set
            {
               // Passed through unchanged, so sign and range are left to native code.
               MCLIB.IdentificationMechanicalTestPrimitivesWrapper.setDisturbanceAmplitude(_identificationMechanicalTest, value);
            }
        }
        /// <summary>
        /// Property that reports to set Open loop measurement flag
        /// </summary>
        unsafe public Boolean setOpenLoopMeasurement
        {
            // Marshalled as a one-byte boolean.
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                MCLIB.IdentificationMechanicalTestPrimitivesWrapper.setOpenLoopMeasurement(_identificationMechanicalTest, value);
            }
        }
        /// <summary>
        /// Property that reports to set  Bypass Torque Loop flag 
        /// </summary>
        unsafe public Boolean setBypassTorqueLoop
        {
            // Marshalled as a one-byte boolean.
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                MCLIB.IdentificationMechanicalTestPrimitivesWrapper.setBypassTorqueLoop(_identificationMechanicalTest, value);
            }
        }
        /// <summary>
        /// Property that reports % to set Injection point on torque control block diagram (0% -> input to the torque loop 100% -> output of the torque loop)
        /// </summary>
        unsafe public Int32 setInjectionPoint
        {
            set
            {
                // Per the summary, 0 means the torque loop input and 100 its output. No clamping
                // happens here.
                MCLIB.IdentificationMechanicalTestPrimitivesWrapper.setInjectionPoint(_identificationMechanicalTest, value);
            }
        }


        /// <summary>
        /// Property that reports to set Target value for mechanical identification test
        /// </summary>
        unsafe public Int32 setTargetValue
        {
            set
            {
                // Write-only and passed unchanged.
                MCLIB.IdentificationMechanicalTestPrimitivesWrapper.setTargetValue(_identificationMechanicalTest, value);
            }
        }
        /// <summary>
        /// Property that reports % to set Motor Open Loop Centre Torque
        /// </summary>
        unsafe public Int32 setCenterValue
        {
            set
            {
                // Write-only. The unit is percent per the summary.
                MCLIB.IdentificationMechanicalTestPrimitivesWrapper.setCenterValue(_identificationMechanicalTest, value);
            }
        }
        
        //======================= Functions =======================

        //======================= PrivateCallbacks_getter_setter =======================

        //======================= PrivateDataMembers_getter_setter =======================
    }
}
