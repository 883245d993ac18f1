using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace MCLIB_NET
{
    /// <summary>
    /// Electrical identification test. It has a torque parameter list plus disturbance, injection
    /// and offset setters.
    /// </summary>
    public class IdentificationElectricalTest : IObjectsTest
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
        /// The base pointer reinterpreted as an IdentificationElectricalTest.
        /// </summary>
        unsafe private MCLIB.IdentificationElectricalTest* _identificationElectricalTest;

        //======================= public =======================

        //======================= private =======================

        //======================= protected =======================

        //======================= internal =======================
        unsafe internal IdentificationElectricalTest(MCLIB.ITest** identificationElectricalTest) : base(identificationElectricalTest)
        {
            // The finally block disposes this object if the cast or store throws.
            Boolean bLocalException = false; 
            try
            {
                this._identificationElectricalTest = (MCLIB.IdentificationElectricalTest*)*identificationElectricalTest;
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
        /// Property that sets Close Loop Parameters ([proportional_gain, integral_gain, integral_limit])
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
                MCLIB.IdentificationElectricalTestPrimitivesWrapper.setClosedLoopTorqueParam(_identificationElectricalTest, i32ProportionalGain, i32dIntegralGainInt, i32dIntegralLimitInt);
            }
        }

        /// <summary>
        /// Property that sets Disturbance amplitude
        /// </summary>
        unsafe public Int32 setDisturbanceAmplitude
        {
            set
            {
                // Passed through unchanged.
                MCLIB.IdentificationElectricalTestPrimitivesWrapper.setDisturbanceAmplitude(_identificationElectricalTest, value);
            }
        }

        /// <summary>
        /// Property that sets Open loop measurement flag
        /// </summary>
        unsafe public Boolean setOpenLoopMeasurement
        {
            // Marshalled as a one-byte boolean.
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                if (value)
                    MCLIB.IdentificationElectricalTestPrimitivesWrapper.setOpenLoopMeasurement(_identificationElectricalTest);
            }
        }
        /// <summary>
        /// set Injection point on torque control block diagram (0% -> input to the torque loop 100% -> output of the torque loop) (%)
        /// </summary>
        unsafe public Int32 setInjectionPoint
        {
            set
            {
                // 0 means the torque loop input and 100 its output. No clamping happens here.
                MCLIB.IdentificationElectricalTestPrimitivesWrapper.setInjectionPoint(_identificationElectricalTest, value);
            }
        }
        /// <summary>
        /// Property that sets Torque offset (mA)
        /// </summary>
        unsafe public Int32 setTorqueOffset
        {
            set
            {
                // The unit is mA per the summary. A signed value, so negative offsets reach native
                // code.
                MCLIB.IdentificationElectricalTestPrimitivesWrapper.setTorqueOffset(_identificationElectricalTest, value);
            }
        }
        //======================= Functions =======================

        //======================= PrivateCallbacks_getter_setter =======================

        //======================= PrivateDataMembers_getter_setter =======================
    }
}
