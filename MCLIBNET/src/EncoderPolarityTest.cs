/*
 * Exposes an encoder polarity test on top of IObjectsTest through a typed view of the shared
 * native test pointer. Read-only properties report the native minimum and maximum for test
 * duration and rated voltage percentage. The Get/Set method pairs read and change the values the
 * test will use. Each accessor is a direct call into the native primitives wrapper, so limits are
 * enforced, if at all, on the native side.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace MCLIB_NET
{
    public class EncoderPolarityTest : IObjectsTest
    {
        /// <summary>
        /// Same native object as the base classes hold, cast to its derived type; this class never
        /// frees it.
        /// </summary>
        unsafe private MCLIB.EncoderPolarityTest* _encoderPolarityTest;

        //======================= public =======================

        //======================= private =======================

        //======================= protected =======================

        //======================= internal =======================
        unsafe internal EncoderPolarityTest(MCLIB.ITest** encoderPolarityTest) : base(encoderPolarityTest)
        {
            Boolean bLocalException = false;
            try
            {
                // The cast assumes the ITest pointer really addresses an encoder polarity test;
                // nothing here verifies it.
                this._encoderPolarityTest = (MCLIB.EncoderPolarityTest*)*encoderPolarityTest;
                bLocalException = true;
            }
            finally
            {
                // Because the flag is set only after the assignment succeeds, this branch runs
                // just when it threw, and Dispose(true) frees the base's GC handles before the
                // exception escapes.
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
            // Native upper limit for SetTestDuration; it is only reported, not applied, by this
            // wrapper.
            get
            {
                return MCLIB.EncoderPolarityTestPrimitivesWrapper.getMaxTestDuration(_encoderPolarityTest);
            }
        }

        /// <summary>
        /// Property that returns u32MinTestDuration
        /// </summary>
        unsafe public UInt32 u32MinTestDuration
        {
            get
            {
                return MCLIB.EncoderPolarityTestPrimitivesWrapper.getMinTestDuration(_encoderPolarityTest);
            }
        }

        /// <summary>
        /// Property that returns u8MaxRatedVoltagePercentageUsed
        /// </summary>
        unsafe public Byte u8MaxRatedVoltagePercentageUsed
        {
            get
            {
                // The native getter puts Max at the end of its name; the property exposes that
                // maximum percentage.
                return MCLIB.EncoderPolarityTestPrimitivesWrapper.getRatedVoltagePercentageUsedMax(_encoderPolarityTest);
            }
        }

        /// <summary>
        /// Property that returns u8MinRatedVoltagePercentageUsed
        /// </summary>
        unsafe public Byte u8MinRatedVoltagePercentageUsed
        {
            get
            {
                return MCLIB.EncoderPolarityTestPrimitivesWrapper.getRatedVoltagePercentageUsedMin(_encoderPolarityTest);
            }
        }

        //======================= Functions =======================
        /// <summary>
        /// Method that returns Test Duration
        /// </summary>
        unsafe public UInt32 GetTestDuration()
        {
            // Returns whatever the native test currently holds, including a value set through
            // SetTestDuration.
            return MCLIB.EncoderPolarityTestPrimitivesWrapper.getTestDuration(_encoderPolarityTest);
        }

        /// <summary>
        /// Method that returns Rated Voltage Percentage Used
        /// </summary>
        unsafe public Byte GetRatedVoltagePercentageUsed()
        {
            return MCLIB.EncoderPolarityTestPrimitivesWrapper.getRatedVoltagePercentageUsed(_encoderPolarityTest);
        }

        /// <summary>
        /// Method that sets Test Duration
        /// </summary>
        unsafe public void SetTestDuration(UInt32 u32TestDuration)
        {
            // Forwarded unchanged. Check the value against u32MinTestDuration and
            // u32MaxTestDuration first, since this wrapper does not.
            MCLIB.EncoderPolarityTestPrimitivesWrapper.setTestDuration(_encoderPolarityTest, u32TestDuration);
        }

        /// <summary>
        /// Method that sets Rated Voltage Percentage Used
        /// </summary>
        unsafe public void SetRatedVoltagePercentageUsed(Byte u8RatedVoltagePercentageUsed)
        {
            // Forwarded unchanged, as a Byte from 0 to 255. Keep it within the Min and Max
            // percentage properties, since no check is made here.
            MCLIB.EncoderPolarityTestPrimitivesWrapper.setRatedVoltagePercentageUsed(_encoderPolarityTest, u8RatedVoltagePercentageUsed);
        }

        //======================= PrivateCallbacks_getter_setter =======================

        //======================= PrivateDataMembers_getter_setter =======================
    }
}
