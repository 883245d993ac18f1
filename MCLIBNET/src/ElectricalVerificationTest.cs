/*
 * The constructor keeps a typed view of the shared native test pointer in a field named
 * _encoderPolarityTest, and SetRatedCurrentUsed writes through that view with no range check here.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace MCLIB_NET
{
    /// <summary>
    /// Holds the native pointer; beyond the IObjectsTest base it sets the current the check uses.
    /// </summary>
    public class ElectricalVerificationTest : IObjectsTest
    {
        unsafe private MCLIB.ElectricalVerificationTest* _encoderPolarityTest;

        //======================= public =======================

        //======================= private =======================

        //======================= protected =======================

        //======================= internal =======================
        unsafe internal ElectricalVerificationTest(MCLIB.ITest** encoderPolarityTest) : base(encoderPolarityTest)
        {
            Boolean bLocalException = false;
            try
            {
                // Reinterprets the shared ITest pointer as an electrical verification test;
                // nothing checks the native object's real type.
                this._encoderPolarityTest = (MCLIB.ElectricalVerificationTest*)*encoderPolarityTest;
                bLocalException = true;
            }
            finally
            {
                // The flag is set only after the assignment, so this disposes only when that step
                // threw, freeing the base's GC handles.
                if (!bLocalException)
                {
                    this.Dispose(true);
                }
            }
        } 

        //======================= Destructor =======================

        //======================= Events =======================

        //======================= Properties =======================

        

        //======================= Functions =======================

        /// <summary>
        /// Method that sets Rated Current Used
        /// </summary>
        unsafe public void SetRatedCurrentUsed(UInt16 u16RatedCurrentUsed)
        {
            // The value is passed unchanged as a 16-bit unsigned integer, so it cannot exceed
            // 65535.
            MCLIB.ElectricalVerificationTestPrimitivesWrapper.setRatedCurrentUsed(_encoderPolarityTest, u16RatedCurrentUsed);
        }


        //======================= PrivateCallbacks_getter_setter =======================

        //======================= PrivateDataMembers_getter_setter =======================
    }
}
