using System.Runtime.CompilerServices;

namespace MCLIB_NET
{
    /// <summary>
    /// Represent an object which control a motor
    /// </summary>
    public class MotionController
    {

        #region Attributes
        /// <summary>
        /// Native controller pointer. No code shown here assigns it.
        /// </summary>
        unsafe private MCLIB.MotionController* _motionController;

        /// <summary>
        /// The StateMachine getter returns this field as is, so it is null until assigned.
        /// </summary>
        private StateMachine _stateMachine;
        #endregion

        #region Public


        #region Properties

        /// <summary>
        /// StateMachine getter
        /// </summary>
        public StateMachine StateMachine
        {
            get
            {
                // Returns the same instance on every call. It is not recreated per access.
                return this._stateMachine;
            }
        }



        #endregion

        #endregion Properties            
    }

}
