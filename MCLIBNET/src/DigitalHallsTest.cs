/*
 * Exposes a digital halls test on top of IObjectsTest through a typed view of the shared native
 * test pointer. Read-only properties report the native limits for test duration and rated voltage
 * percentage. The Get/Set method pairs read and change the current values. Every accessor forwards
 * straight to the native primitives wrapper, with no range checks in this class.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace MCLIB_NET
{
    public class DigitalHallsTest : IObjectsTest
    {
        /// <summary>
        /// Typed view of the same native object that ITest and IObjectsTest hold; this class never
        /// frees it.
        /// </summary>
        unsafe private MCLIB.DigitalHallsTest* _digitalHallsTest;

        //======================= public =======================

        //======================= private =======================

        //======================= protected =======================

        //======================= internal =======================
        unsafe internal DigitalHallsTest(MCLIB.ITest** digitalHallsTest) : base(digitalHallsTest)
        {
            Boolean bLocalException = false;
            try
            {
                // Reinterprets the ITest pointer as the derived native type. Nothing here checks
                // that the native object really is a digital halls test, so the caller must hand
                // in one that is.
                this._digitalHallsTest = (MCLIB.DigitalHallsTest*)*digitalHallsTest;
                bLocalException = true;
            }
            finally
            {
                // Reached only when the assignment above threw, since the flag is set right after
                // it. Dispose(true) then releases the base's GC handles before the exception
                // propagates.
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
        /// Property that returns u32MaxTestDuration
        /// </summary>
        unsafe public UInt32 u32MaxTestDuration
        {
            // Upper bound reported by the native test; SetTestDuration does not compare against it
            // here.
            get
            {
                return MCLIB.DigitalHallsTestPrimitivesWrapper.getMaxTestDuration(_digitalHallsTest);
            }
        }

        /// <summary>
        /// Property that returns u32MinTestDuration
        /// </summary>
        unsafe public UInt32 u32MinTestDuration
        {
            get
            {
                return MCLIB.DigitalHallsTestPrimitivesWrapper.getMinTestDuration(_digitalHallsTest);
            }
        }

        /// <summary>
        /// Property that returns u8MaxRatedVoltagePercentageUsed
        /// </summary>
        unsafe public Byte u8MaxRatedVoltagePercentageUsed
        {
            get
            {
                return MCLIB.DigitalHallsTestPrimitivesWrapper.getRatedVoltagePercentageUsedMax(_digitalHallsTest);
            }
        }

        /// <summary>
        /// Property that returns u8MinRatedVoltagePercentageUsed
        /// </summary>
        unsafe public Byte u8MinRatedVoltagePercentageUsed
        {
            get
            {
                return MCLIB.DigitalHallsTestPrimitivesWrapper.getRatedVoltagePercentageUsedMin(_digitalHallsTest);
            }
        }
        //======================= Functions =======================

        /// <summary>
        /// Method that returns Test Duration
        /// </summary>
        unsafe public UInt32 GetTestDuration()
        {
            return MCLIB.DigitalHallsTestPrimitivesWrapper.getTestDuration(_digitalHallsTest);
        }

        /// <summary>
        /// Method that returns Rated Voltage Percentage Used
        /// </summary>
        unsafe public Byte GetRatedVoltagePercentageUsed()
        {
            return MCLIB.DigitalHallsTestPrimitivesWrapper.getRatedVoltagePercentageUsed(_digitalHallsTest);
        }

        /// <summary>
        /// Method that sets Test Duration
        /// </summary>
        unsafe public void SetTestDuration(UInt32 u32TestDuration)
        {
            // The duration is forwarded as is. A value outside u32MinTestDuration to
            // u32MaxTestDuration is not rejected by this wrapper, so compare it with those
            // properties before calling.
            MCLIB.DigitalHallsTestPrimitivesWrapper.setTestDuration(_digitalHallsTest, u32TestDuration);
        }

        /// <summary>
        /// Method that sets Rated Voltage Percentage Used
        /// </summary>
        unsafe public void SetRatedVoltagePercentageUsed(Byte u8RatedVoltagePercentageUsed)
        {
            // The percentage likewise goes through unchecked; compare it with the Min and Max
            // properties first.
            MCLIB.DigitalHallsTestPrimitivesWrapper.setRatedVoltagePercentageUsed(_digitalHallsTest, u8RatedVoltagePercentageUsed);
        }

        //======================= PrivateCallbacks_getter_setter =======================

        //======================= PrivateDataMembers_getter_setter =======================
    }
}
