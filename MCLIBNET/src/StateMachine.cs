using System;
using System.Diagnostics.Contracts;
using System.Runtime.InteropServices;

namespace MCLIB_NET
{
    /// <summary>
    /// Wrapper over the native drive state machine. It holds the pointer only and never frees it. Named apart from
    /// the core's StateMachine enum; it is reached as INode.MotionController.StateMachine.
    /// </summary>
    public class NodeStateMachine
    {
        unsafe private MCLIB.StateMachine* _stateMachine;

        //======================= private =======================

        //======================= protected =======================

        //======================= internal =======================
        unsafe internal NodeStateMachine(MCLIB.StateMachine** stateMachine)
        {
            // Copied once from the double pointer. Later changes to *stateMachine are not picked
            // up.
            this._stateMachine = *stateMachine;
        }

        //======================= Properties =======================
        /// <summary>
        /// Property that returns true if initial angle determination process finished
        /// </summary>
        unsafe public Boolean IsInitialAngleDeterminationProcessFinished
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // A live native query. The result can go from false to true while the object is
                // held.
                return MCLIB.StateMachinePrimitivesWrapper.bIADPFinished(_stateMachine);
            }
        }

        //======================= Functions =======================
        /// <summary>
        /// Method used to SetStatusTransitionTimeout
        /// </summary>
        unsafe public void SetStatusTransitionTimeout(UInt32 u32StatusTransitionTimeout)
        {
            // The value is passed through unchanged. Units and range are set by the native side.
            MCLIB.StateMachinePrimitivesWrapper.vSetStatusTransitionTimeout(_stateMachine, u32StatusTransitionTimeout);
        }
    }
}
