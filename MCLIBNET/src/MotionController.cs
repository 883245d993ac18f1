using System.Runtime.CompilerServices;

namespace MCLIB_NET
{
    /// <summary>
    /// Represent an object which control a motor. Named apart from the core's MotionController (a drive), which
    /// files importing both namespaces use; it is reached as INode.MotionController.
    /// </summary>
    public class NodeMotionController
    {

        #region Attributes
        /// <summary>
        /// Native controller pointer, copied by the constructor.
        /// </summary>
        unsafe private MCLIB.MotionController* _motionController;

        /// <summary>
        /// The StateMachine getter returns this field as is; the constructor builds it from the native controller.
        /// </summary>
        private NodeStateMachine _stateMachine;
        #endregion

        #region Internal
        unsafe internal NodeMotionController(MCLIB.MotionController** motionController)
        {
            this._motionController = *motionController;

            MCLIB.StateMachine* stateMachine = MCLIB.MotionControllerPrimitivesWrapper.getStateMachine(this._motionController);
            this._stateMachine = new NodeStateMachine(&stateMachine);
        }
        #endregion

        #region Public


        #region Properties

        /// <summary>
        /// StateMachine getter
        /// </summary>
        public NodeStateMachine StateMachine
        {
            get
            {
                // Returns the same instance on every call. It is not recreated per access.
                return this._stateMachine;
            }
        }



        #endregion

        #region Functions

        /// <summary>
        /// Takes the drive's state machine to Operation enabled (shutdown, switch on, enable operation). Throws when
        /// the state cannot be reached, e.g. from Fault.
        /// </summary>
        unsafe public void EnableMotor()
        {
            MCLIB.MotionControllerPrimitivesWrapper.enableMotor(this._motionController);
        }

        /// <summary>
        /// Disables the operation: the drive goes from Operation enabled back to Switched on.
        /// </summary>
        unsafe public void DisableMotor()
        {
            MCLIB.MotionControllerPrimitivesWrapper.disableMotor(this._motionController);
        }

        #endregion

        #endregion Properties            
    }

}
