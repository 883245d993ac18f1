using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace MCLIB_NET
{
    #region ITest
    /// <summary>
    /// Base class for various test.
    /// </summary>
    /// \ingroup test_layer
    public abstract partial class ITest : IDisposable
    {
        #region TestsCallbacks

        /// <summary>
        /// Signals a test message.
        /// </summary>
        /// <returns>
        /// Returns void.
        /// </returns>
        public delegate void TestMessageEventHandlerDelegate(string sMessage);

        /// <summary>
        /// Signals a new test status.
        /// </summary>
        /// <returns>
        /// Returns void.
        /// </returns>
        public delegate void TestStatusEventHandlerDelegate(UInt32 u32NewTestStatus);
        #endregion TestsCallbacks

        /// <summary>
        /// Base native test pointer, shared by every derived test through the same ITest**
        /// argument.
        /// </summary>
        unsafe private MCLIB.ITest* _iTest;
        /// <summary>
        /// GC handles for delegates and objects passed to native code, keyed by id. They must stay
        /// allocated while the native test can still call back.
        /// </summary>
        internal Dictionary<UInt32, GCHandle> _dGCHandles;

        //======================= Public =======================

        //======================= Private =======================

        //======================= Protected =======================

        //======================= Internal =======================
        unsafe internal ITest(MCLIB.ITest** iTest)
        {
            // The pointer is copied once. Derived constructors reinterpret the same *iTest as
            // their own native type.
            this._iTest = *iTest;

            // This is created in the base constructor, so it already exists when a derived
            // constructor's failure path calls Dispose(true).
            _dGCHandles = new Dictionary<UInt32, GCHandle>();
        }

        //======================= Destructor =======================
        private void FreeMem()
        {
            CloseAllGCHandle();
        }
        private void MyFinalize()
        {
            CloseAllGCHandle();
        }

        //======================= Events =======================

        //======================= Properties =======================

        //======================= Functions =======================

        /// <summary>
        /// Asks the running test to stop; its Run then throws TEST_STOPPED_BY_USER.
        /// </summary>
        unsafe public void Stop()
        {
            MCLIB.ITestPrimitivesWrapper.stop(_iTest);
        }

        /// <summary>
        /// Runs the test. It blocks until the test ends, raising the status events meanwhile; a failure or a stop is
        /// thrown as an exception whose message is the library's error name.
        /// </summary>
        unsafe public void Run()
        {
            MCLIB.ITestPrimitivesWrapper.run(_iTest);
        }

        /// <summary>
        /// Sets the handler of the test status events, replacing the one set before.
        /// </summary>
        unsafe public void AttachTestStatusEventHandler(TestStatusEventHandlerDelegate testStatusEventHandler)
        {
            MCLIB.TestStatusCallback callback = new MCLIB.TestStatusCallback(testStatusEventHandler);
            SetGCHandle(TEST_STATUS_CALLBACK_ID, callback);
            MCLIB.ITestPrimitivesWrapper.attachTestStatusCallback(_iTest, callback);
        }

        /// <summary>
        /// Checks whether the test can be run.
        /// </summary>
        /// <returns>true if any test can be run otherwise false.</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        unsafe public Boolean CanTestRun()
        {
            // The answer comes from the native test each time and is not cached.
            return MCLIB.ITestPrimitivesWrapper.ptr_CanTestRun(_iTest);
        }

        //======================= PrivateCallbacks_getter_setter =======================

        /// <summary>
        /// Id of the status callback in _dGCHandles; derived tests key their own callbacks from 1 up.
        /// </summary>
        private const UInt32 TEST_STATUS_CALLBACK_ID = 0;

        /// <summary>
        /// Keeps a callback handed to the native test alive under its id, freeing the one it replaces.
        /// </summary>
        internal void SetGCHandle(UInt32 u32CallbackID, Object callback)
        {
            GCHandle gcHandle;
            if (_dGCHandles.TryGetValue(u32CallbackID, out gcHandle))
            {
                gcHandle.Free();
            }
            _dGCHandles[u32CallbackID] = GCHandle.Alloc(callback);
        }

        private void CloseAllGCHandle()
        {
            foreach (GCHandle gcHandle in _dGCHandles.Values)
            {
                gcHandle.Free();
            }
            _dGCHandles.Clear();
        }

        //======================= PrivateDataMembers_getter_setter =======================

        //======================= Destructor =======================

        #region IDisposable Support
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
        {

            if (disposing)
            {
                // Releases the GC handles only. The native test object is not freed here.
                FreeMem();
            }

            else
            {
                MyFinalize();
            }

        }

        /// <summary>
        /// Free memory explicitly.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // GC.SuppressFinalize runs only after the GC handles are released, so a Dispose that
            // throws leaves finalization active.
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable Support
        /// <summary>
        /// Read live from the native test. This value is an int, not an enumeration.
        /// </summary>
        unsafe public int EmergencyError
        {
            get
            {
                return MCLIB.ITestPrimitivesWrapper.getTestEmergency(_iTest);
            }
        }
    }
    #endregion ITest

    #region IObjectsTest
    /// <summary>
    /// Base class for various test that needs ObjectsMc.
    /// </summary>
    public abstract class IObjectsTest : ITest
    {
        /// <summary>
        /// The same native object as the base _iTest, viewed through the IObjectsTest type.
        /// </summary>
        unsafe private MCLIB.IObjectsTest* _iObjectsTest;

        //======================= public =======================

        //======================= private =======================

        //======================= protected =======================

        //======================= internal =======================
        unsafe internal IObjectsTest(MCLIB.ITest** iObjectsTest) : base(iObjectsTest)
        {
            // The flag turns true only after the cast and store succeed. Any exception before that
            // makes the finally block dispose the partly built object.
            Boolean bLocalException = false;
            try
            {
                // This is a plain pointer reinterpretation of the base pointer. No runtime type
                // check happens.
                this._iObjectsTest = (MCLIB.IObjectsTest*)*iObjectsTest;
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
        /// The objects the last run proposes from its results, as index, subindex and value.
        /// </summary>
        unsafe public List<tProposedObjectManaged> ProposedObjects
        {
            get
            {
                List<tProposedObjectManaged> lstProposedObjects = new List<tProposedObjectManaged>();
                foreach (Int64[] proposedObject in MCLIB.IObjectsTestPrimitivesWrapper.getProposedObjects(_iObjectsTest))
                {
                    tProposedObjectManaged tProposedObject;
                    tProposedObject.u32ObjectIndex = (UInt32)proposedObject[0];
                    tProposedObject.u8ObjectSubindex = (Byte)proposedObject[1];
                    tProposedObject.i64ObjectValue = proposedObject[2];
                    lstProposedObjects.Add(tProposedObject);
                }
                return lstProposedObjects;
            }
        }

        //======================= Functions =======================

        //======================= PrivateCallbacks_getter_setter =======================

        //======================= PrivateDataMembers_getter_setter =======================
    }
    #endregion IObjectsTest
}
