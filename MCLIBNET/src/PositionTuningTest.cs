using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace MCLIB_NET
{
    public class PositionTuningTest : IObjectsTest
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
        /// The base pointer reinterpreted as a PositionTuningTest.
        /// </summary>
        unsafe private MCLIB.PositionTuningTest* _positionTuningTest;

        //======================= public =======================

        //======================= private =======================

        //======================= protected =======================

        //======================= internal =======================
        unsafe internal PositionTuningTest(MCLIB.ITest** positionTuningTest) : base(positionTuningTest)
        {
            // The finally block disposes this object if the cast or store throws.
            Boolean bLocalException = false;
            try
            {
                this._positionTuningTest = (MCLIB.PositionTuningTest*)*positionTuningTest;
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
                // Live native result, not cached.
                return MCLIB.PositionTuningTestPrimitivesWrapper.getIntegralGainReal(_positionTuningTest);
            }
        }

        /// <summary>
        /// Property that reports get Proportional gain value
        /// </summary>
        unsafe public Double getProportionalGainReal
        {
            get
            {
                return MCLIB.PositionTuningTestPrimitivesWrapper.getProportionalGainReal(_positionTuningTest);
            }
        }

        /// <summary>
        /// Property that reports get Derivitive gain value
        /// </summary>
        unsafe public Double getDerivitiveGainReal
        {
            get
            {
                return MCLIB.PositionTuningTestPrimitivesWrapper.getDerivitiveGainReal(_positionTuningTest);
            }
        }

        /// <summary>
        /// Property that sets Debug Parameter
        /// </summary>
        unsafe public Int32 setDebugParameter
        {
            set
            {
                // Write-only and passed through unchanged.
                MCLIB.PositionTuningTestPrimitivesWrapper.setDebugParameter(_positionTuningTest, value);
            }
        }

        /// <summary>
        /// Property that sets Step Response Variable
        /// </summary>
        unsafe public Boolean setStepResponseVariable
        {
            // Marshalled as a one-byte boolean to match the native signature.
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                MCLIB.PositionTuningTestPrimitivesWrapper.setStepResponseVariable(_positionTuningTest, value);
            }
        }

        /// <summary>
        /// Property that sets the close position loop parameters (proportional gain, derivitive gain, integral gain)
        /// </summary>
        unsafe public List<Int32> setClosedPositionParam
        {
            // The order is [P, D, I], unlike the [P, I, limit] order of the torque lists. Fewer
            // than 3 items throws ArgumentOutOfRangeException, and extra items are ignored.
            set
            {
                Int32 i32dIntegralGain, i32dProportionalGain, i32dDerivitiveGain;
                i32dProportionalGain = value[0];
                i32dDerivitiveGain = value[1];
                i32dIntegralGain = value[2];
                MCLIB.PositionTuningTestPrimitivesWrapper.setClosedPositionParam(_positionTuningTest, i32dProportionalGain, i32dDerivitiveGain, i32dIntegralGain);
            }
        }

        /// <summary>
        /// Property that sets the close position loop parameters
        /// </summary> 
        unsafe public List<Double> setClosedLoopPositionParamReal
        {
            // Needs at least 3 items, passed in list order. Extra items are ignored.
            set
            {
                Double dParam1, dParam2, dParam3;
                dParam1 = value[0];
                dParam2 = value[1];
                dParam3 = value[2];
                MCLIB.PositionTuningTestPrimitivesWrapper.setClosedLoopPositionParamReal(_positionTuningTest, dParam1, dParam2, dParam3);
            }
        }
        //======================= Functions =======================


        //======================= PrivateCallbacks_getter_setter =======================

        //======================= PrivateDataMembers_getter_setter =======================
    }
}
