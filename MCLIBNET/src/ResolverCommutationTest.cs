/*
 * Exposes a resolver commutation test on top of IObjectsTest through a typed native pointer. It
 * handles three settings: test duration, rated current and test tolerance. Each has read-only Min
 * and Max properties reporting the native limits and a Get/Set method pair for the current value.
 * Every accessor forwards straight to the native primitives wrapper; the rated current values are
 * cast to UInt16 on the way out.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace MCLIB_NET
{
    public class ResolverCommutationTest : IObjectsTest
    {
        /// <summary>
        /// Typed view of the native object the base classes also hold; this class never frees it.
        /// </summary>
        unsafe private MCLIB.ResolverCommutationTest* _resolverCommutationTest;

        //======================= public =======================

        //======================= private =======================

        //======================= protected =======================

        //======================= internal =======================
        unsafe internal ResolverCommutationTest(MCLIB.ITest** resolverCommutationTest) : base(resolverCommutationTest)
        {
            Boolean bLocalException = false;
            try
            {
                // Reinterprets the shared ITest pointer as a resolver commutation test; the native
                // object's real type is not checked.
                this._resolverCommutationTest = (MCLIB.ResolverCommutationTest*)*resolverCommutationTest;
                bLocalException = true;
            }
            finally
            {
                // The flag is set only after the assignment, so this runs only when that step
                // threw. Dispose(true) then frees the base's GC handles before the exception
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
        unsafe public UInt32 MaxTestDuration
        {
            get
            {
                // Native upper limit for SetTestDuration, reported only; the setter below does not
                // apply it.
                return MCLIB.ResolverCommutationTestPrimitivesWrapper.getMaxTestDuration(_resolverCommutationTest);
            }
        }

        /// <summary>
        /// Property that returns u32MinTestDuration
        /// </summary>
        unsafe public UInt32 MinTestDuration
        {
            get
            {
                return MCLIB.ResolverCommutationTestPrimitivesWrapper.getMinTestDuration(_resolverCommutationTest);
            }
        }

        /// <summary>
        /// Property that returns u16MaxRatedCurrentUsed
        /// </summary>
        unsafe public UInt16 MaxRatedCurrentUsed
        {
            get
            {
                // The explicit cast narrows the native value to UInt16. In an unchecked context a
                // value above 65535 keeps only its low 16 bits, so 70000 would become 4464.
                return (UInt16)MCLIB.ResolverCommutationTestPrimitivesWrapper.getMaxRatedCurrentUsed(_resolverCommutationTest);
            }
        }

        /// <summary>
        /// Property that returns u16MinRatedCurrentUsed
        /// </summary>
        unsafe public UInt16 MinRatedCurrentUsed
        {
            get
            {
                // Narrowed the same way as MaxRatedCurrentUsed, so Min and Max compare directly as
                // UInt16.
                return (UInt16)MCLIB.ResolverCommutationTestPrimitivesWrapper.getMinRatedCurrentUsed(_resolverCommutationTest);
            }
        }

        /// <summary>
        /// Property that returns u8MaxTestTolerance
        /// </summary>
        unsafe public Byte MaxTestTolerance
        {
            get
            {
                // Tolerance limits come back as a Byte with no cast, so they range from 0 to 255.
                return MCLIB.ResolverCommutationTestPrimitivesWrapper.getMaxTestTolerance(_resolverCommutationTest);
            }
        }

        /// <summary>
        /// Property that returns u8MinTestTolerance
        /// </summary>
        unsafe public Byte MinTestTolerance
        {
            get
            {
                return MCLIB.ResolverCommutationTestPrimitivesWrapper.getMinTestTolerance(_resolverCommutationTest);
            }
        }

        //======================= Functions =======================

        /// <summary>
        /// Method that returns Test Duration
        /// </summary>
        unsafe public UInt32 GetTestDuration()
        {
            return MCLIB.ResolverCommutationTestPrimitivesWrapper.getTestDuration(_resolverCommutationTest);
        }

        /// <summary>
        /// Method that returns Rated Current Used
        /// </summary>
        unsafe public UInt16 GetRatedCurrentUsed()
        {
            // Cast like the Min/Max properties, so the current value can be compared with them
            // directly.
            return (UInt16)MCLIB.ResolverCommutationTestPrimitivesWrapper.getRatedCurrentUsed(_resolverCommutationTest);
        }

        /// <summary>
        /// Method that returns Test Tolerance
        /// </summary>
        unsafe public Byte GetTestTolerance()
        {
            return MCLIB.ResolverCommutationTestPrimitivesWrapper.getTestTolerance(_resolverCommutationTest);
        }

        /// <summary>
        /// Method that sets Test Duration
        /// </summary>
        unsafe public void SetTestDuration(UInt32 u32TestDuration)
        {
            // Forwarded unchanged. Compare it with MinTestDuration and MaxTestDuration first,
            // since nothing here rejects a value outside them.
            MCLIB.ResolverCommutationTestPrimitivesWrapper.setTestDuration(_resolverCommutationTest, u32TestDuration);
        }

        /// <summary>
        /// Method that sets Rated Current Used
        /// </summary>
        unsafe public void SetRatedCurrentUsed(UInt16 u16RatedCurrentUsed)
        {
            // Takes a UInt16, so the same range as the cast getters. MinRatedCurrentUsed and
            // MaxRatedCurrentUsed are not applied here.
            MCLIB.ResolverCommutationTestPrimitivesWrapper.setRatedCurrentUsed(_resolverCommutationTest, u16RatedCurrentUsed);
        }

        /// <summary>
        /// Method that sets Test Tolerance
        /// </summary>
        unsafe public void SetTestTolerance(Byte u8TestTolerance)
        {
            // Forwarded as is. Keep it between MinTestTolerance and MaxTestTolerance, because this
            // wrapper does not check it.
            MCLIB.ResolverCommutationTestPrimitivesWrapper.setTestTolerance(_resolverCommutationTest, u8TestTolerance);
        }

        //======================= PrivateCallbacks_getter_setter =======================

        //======================= PrivateDataMembers_getter_setter =======================
    }
}
