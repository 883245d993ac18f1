/*
 * Exposes a reference sensor test on top of IObjectsTest. The constructor reinterprets the shared
 * native test pointer as this test's type, and TargetTorque reads and writes the native target
 * torque through it. Running, stopping, status events and proposed objects come from the base
 * classes.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace MCLIB_NET
{
    public class CalibrateReferenceSensorTest : IObjectsTest
    {
        unsafe private MCLIB.CalibrateReferenceSensorTest* _calibrateReferenceSensorTest;

        //======================= public =======================

        //======================= private =======================

        //======================= protected =======================

        //======================= internal =======================
        unsafe internal CalibrateReferenceSensorTest(MCLIB.ITest** calibrateReferenceSensorTest) : base(calibrateReferenceSensorTest)
        {
            
            Boolean bLocalException = false;
            try
            {
                // ITest and IObjectsTest already stored the same native object. This cast gives
                // the typed view that the TargetTorque accessors need.
                this._calibrateReferenceSensorTest = (MCLIB.CalibrateReferenceSensorTest*)*calibrateReferenceSensorTest;
                bLocalException = true;
            }
            finally
            {
                // The flag is set only after the assignment completes. If that step throws,
                // finally disposes the object, freeing any GC handles held by ITest, before the
                // exception leaves the constructor.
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
        /// Property that returns i16TargetTorque
        /// </summary>
        unsafe public Int16 TargetTorque
        {
            get
            {
                return MCLIB.CalibrateReferenceSensorTestPrimitivesWrapper.getTargetTorque(_calibrateReferenceSensorTest);
            }
            set
            {
                MCLIB.CalibrateReferenceSensorTestPrimitivesWrapper.setTargetTorque(_calibrateReferenceSensorTest, value);
            }
        }
        //======================= Functions =======================

        //======================= PrivateCallbacks_getter_setter =======================

        //======================= PrivateDataMembers_getter_setter =======================
    }
}
