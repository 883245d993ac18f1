/*
 * Wraps a native motion-control library for .NET: each managed class holds a raw pointer to its
 * native counterpart and forwards properties and methods through MCLIBPrivateInterface calls.
 * Control flows down a tree. The MCLIB_NET singleton scans and returns Device wrappers, each
 * Device lists its Channels, and each Channel returns INode wrappers of the node's concrete type.
 * Each INode builds the wrappers of its tests, monitoring, capabilities, motion controller and
 * actuator once, in its constructor. Device and node wrappers are cached in dictionaries keyed by
 * native pointer, so repeated lookups give the same managed object and the handlers attached to
 * it. Delegates handed to native code as callbacks are kept reachable by GCHandles stored per
 * object, which Dispose frees; the enums and structs carry values by number across the boundary.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using MCLIB;

namespace MCLIB_NET
{
    /// <summary>
    /// Pairs an object's dictionary address, as index and subindex, with a signed 64-bit value.
    /// </summary>
    public struct tProposedObjectManaged
    {
        public UInt32 u32ObjectIndex;
        public byte u8ObjectSubindex;
        public Int64 i64ObjectValue;
    };

    /// <summary>
    /// Wraps a native feedback polarity test. The base IObjectsTest receives the same native test
    /// pointer, and this class keeps it cast to the concrete native type for the calls only this
    /// test has.
    /// </summary>
    public class FeedbackPolarityTest : IObjectsTest
    {
        /// <summary>
        /// The same native object the base class was given, cast to the concrete type; set once in
        /// the constructor and read by every property below.
        /// </summary>
        private unsafe MCLIB.FeedbackPolarityTest* _feedbackPolarityTest;
        #region CONSTRUCITON AND DESTRUCTION

        #endregion

        #region GET/SET VALUES

        #endregion

        #region PROCEDURES

        #endregion

        #region MARSHALING FUNCTIONS

        #endregion

        #region CONSTANTS

        #endregion

        #region CLASS INTERNAL DATA

        #endregion


        #region CLASS CONSTRUCTORS/DESTRUCTORS

        /// <summary>
        /// Takes the address of the caller's ITest pointer, as INode's constructor passes
        /// &amp;iTest; the base constructor runs first with that same argument.
        /// </summary>
        internal unsafe FeedbackPolarityTest(MCLIB.ITest** digitalEncoderPolarityTest):
            base(digitalEncoderPolarityTest)
        {
            // Stays false if anything in the try throws, so the finally block can tell a failed
            // construction from a finished one.
            Boolean success = false;

            try
            {
            // Dereferenced at once because the argument points at a local in INode's constructor
            // that is overwritten for the next test right after this call returns.
            _feedbackPolarityTest = (MCLIB.FeedbackPolarityTest *) *digitalEncoderPolarityTest;
            
            success = true;
            }
            finally
            {
            // On failure the base part, already built, is disposed so an object that never
            // finished construction does not keep what the base set up.
            if(!success)
            {
                base.Dispose(true);
            }
            }
        }

        #endregion

        #region GET/SET VALUES

        /// <summary>
        /// Read-only. The native result is cast to short, and in the default unchecked context only
        /// its low 16 bits survive.
        /// </summary>
        public  Int16 PairPoles
        {
            get
            {
            unsafe{
                return (short) MCLIBPrivateInterface.ITest_GetFeedbackPolarityTestPairPoles(_feedbackPolarityTest);
            }
            }
        }
        
        /// <summary>
        /// No value is cached here; each get asks the native test and each set writes straight to
        /// it.
        /// </summary>
        public  Int16 TargetTorque
        {
            get
            {
            unsafe{
                return MCLIBPrivateInterface.ITest_GetFeedbackPolarityTestTargetTorque(_feedbackPolarityTest);
            }
            }
            set
            {
            unsafe{
                MCLIBPrivateInterface.ITest_SetFeedbackPolarityTestTargetTorque(_feedbackPolarityTest, value);
            }
            }
        }
        
        /// <summary>
        /// Cast by number, so EFeedbacksManaged must keep the native values; for example, a native
        /// 8 reads as Resolver, and a number with no member still casts and shows as a plain
        /// integer.
        /// </summary>
        public  EFeedbacksManaged Feedback
        {
            get
            {
            unsafe{
                return (EFeedbacksManaged) MCLIBPrivateInterface.ITest_GetFeedbackPolarityTestFeedback(_feedbackPolarityTest);
            }
            }
        }
        #endregion

        #region PROCEDURES

        #endregion

        #region MARSHALING FUNCTIONS

        #endregion

        #region CONSTANTS

        #endregion

        #region CLASS INTERNAL DATA

        #endregion
    }


    /// <summary>
    /// Wraps a native power supply check; beyond the typed pointer it adds nothing to IObjectsTest.
    /// </summary>
    public class PowerSupplyCheckTest : IObjectsTest
    {
        private unsafe MCLIB.PowerSupplyCheckTest* _powerSupplyCheckTest;
        #region CONSTRUCITON AND DESTRUCTION

        #endregion

        #region GET/SET VALUES

        #endregion

        #region PROCEDURES

        #endregion

        #region MARSHALING FUNCTIONS

        #endregion

        #region CONSTANTS

        #endregion

        #region CLASS INTERNAL DATA

        #endregion


        #region CLASS CONSTRUCTORS/DESTRUCTORS

        /// <summary>
        /// Receives &amp;iTest from INode's constructor, like the other test wrappers.
        /// </summary>
        internal unsafe PowerSupplyCheckTest(MCLIB.ITest** powerSupplyCheckTest):
            base(powerSupplyCheckTest)
        {
            Boolean success = false;

            try
            {
            // Copied now, before the caller's local is reused for the next test type.
            _powerSupplyCheckTest = (MCLIB.PowerSupplyCheckTest *) *powerSupplyCheckTest;
            
            success = true;
            }
            finally
            {
            // Disposes the already-built base part when the cast did not complete.
            if(!success)
            {
                base.Dispose(true);
            }
            }
        }

        #endregion

        #region GET/SET VALUES

        #endregion

        #region PROCEDURES

        #endregion

        #region MARSHALING FUNCTIONS

        #endregion

        #region CONSTANTS

        #endregion

        #region CLASS INTERNAL DATA

        #endregion
    }


    /// <summary>
    /// Wraps a native system polarity check and adds one native call to choose which quantities it
    /// checks.
    /// </summary>
    public class SystemPolarityCheckTest : IObjectsTest
    {
        private unsafe MCLIB.SystemPolarityCheckTest* _systemPolarityCheckTest;
        #region CONSTRUCITON AND DESTRUCTION

        #endregion

        #region GET/SET VALUES

        #endregion

        #region PROCEDURES

        #endregion

        #region MARSHALING FUNCTIONS

        #endregion

        #region CONSTANTS

        #endregion

        #region CLASS INTERNAL DATA

        #endregion


        #region CLASS CONSTRUCTORS/DESTRUCTORS

        internal unsafe SystemPolarityCheckTest(MCLIB.ITest** systemPolarityCheckTest):
            base(systemPolarityCheckTest)
        {
            Boolean success = false;

            try
            {
            // Copied now, before the caller's local is reused for the next test type.
            _systemPolarityCheckTest = (MCLIB.SystemPolarityCheckTest *) *systemPolarityCheckTest;
            
            success = true;
            }
            finally
            {
            if(!success)
            {
                base.Dispose(true);
            }
            }
        }

        #endregion

        #region GET/SET VALUES

        #endregion

        #region PROCEDURES

        /// <summary>
        /// Both flags go to the native test in one call, so every call sets the two together and no
        /// call changes just one.
        /// </summary>
        public unsafe void SetControlVariable( [MarshalAs(UnmanagedType.U1)] bool isVelocityCheck,  [MarshalAs(UnmanagedType.U1)] bool isTorqueCheck)
        {
                MCLIBPrivateInterface.ITest_SetSystemPolarityCheckControlVariable( _systemPolarityCheckTest, isVelocityCheck, isTorqueCheck);
        }
        #endregion

        #region MARSHALING FUNCTIONS

        #endregion

        #region CONSTANTS

        #endregion

        #region CLASS INTERNAL DATA

        #endregion
    }


    public partial class Monitoring : IDisposable
    {
        /// <summary>
        /// The native recorder every member of this class forwards to; assigned once by the
        /// constructor.
        /// </summary>
        private unsafe MCLIB.Monitoring* _monitoring;
        #region CONSTRUCITON AND DESTRUCTION

        #endregion

        #region GET/SET VALUES

        /// <summary>
        /// The handler carries no data; after it fires, the samples are read through
        /// GetSamplesForEntry and GetTimeValues.
        /// </summary>
        public delegate void NewSamplesCollectedEventHandlerDelegate();

        #endregion

        #region PROCEDURES

        #endregion

        #region MARSHALING FUNCTIONS

        #endregion

        #region CONSTANTS

        #endregion

        #region CLASS INTERNAL DATA

        /// <summary>
        /// Maps a callback id to the handle that keeps that callback delegate reachable while
        /// native code holds it; AttachNewSamplesCollectedEventHandler stores under
        /// NEW_SAMPLES_COLLECTED_CALLBACK_ID.
        /// </summary>
        internal Dictionary<UInt32, GCHandle>  _dGCHandles;

        /// <summary>
        /// INode's constructor passes the address of a local, so the pointer is copied out at once.
        /// </summary>
        internal unsafe Monitoring(MCLIB.Monitoring** monitoring)
        {
            _monitoring = (MCLIB.Monitoring *)* monitoring;
            _dGCHandles = new Dictionary<UInt32, GCHandle>();
        }

        /// <summary>
        /// Run by both Dispose paths; it frees the callback handles and does not touch the native
        /// recorder.
        /// </summary>
        private void DestructorLogic()
        {
            CloseAllGCHandle();
        }
        #endregion

        #region GET/SET VALUES
        /// <summary>
        /// Forwarded on every get and set; this wrapper does no range check of its own.
        /// </summary>
        public unsafe Double Duration
        {
            get
            {
                return MCLIBPrivateInterface.Monitoring_GetDuration( _monitoring);;
            }
            set
            {
            unsafe{
                MCLIBPrivateInterface.Monitoring_SetDuration( _monitoring, value);;
            }
            }
        }

        /// <summary>
        /// Same pass-through as Duration: no caching and no range check here.
        /// </summary>
        public unsafe UInt16 SamplingRate
        {
            get
            {
                return MCLIBPrivateInterface.Monitoring_GetSamplingRate( _monitoring);;
            }
            set
            {
            unsafe{
                MCLIBPrivateInterface.Monitoring_SetSamplingRate( _monitoring, value);;
            }
            }
        }

        /// <summary>
        /// Same pass-through as Duration: no caching and no range check here.
        /// </summary>
        public unsafe Double TriggerDelay
        {
            get
            {
                return MCLIBPrivateInterface.Monitoring_GetTriggerDelay( _monitoring);;
            }
            set
            {
            unsafe{
                MCLIBPrivateInterface.Monitoring_SetTriggerDelay( _monitoring, value);;
            }
            }
        }

        /// <summary>
        /// Read-only; the value comes from the native recorder and there is no setter.
        /// </summary>
        public unsafe UInt16 MaxNumberOfSamplesPerChannel
        {
            get
            {
                return MCLIBPrivateInterface.Monitoring_GetMaxNumberOfSamplesPerChannel( _monitoring);;
            }
        }
        /// <summary>
        /// Cast by number, not by name: a native 2 reads as WaitingTrigger and 3 as FillingEntries,
        /// although the enum lists them in the other order.
        /// </summary>
        public unsafe EMonitoringStateManaged State
        {
            get
            {
                return (EMonitoringStateManaged) MCLIBPrivateInterface.Monitoring_GetState( _monitoring);;
            }
        }

        #endregion


        #region PROCEDURES

        /// <summary>
        /// Prepares the recorder: stops a running acquisition and unmaps every entry.
        /// </summary>
        public unsafe void Init()
        {
            MCLIBPrivateInterface.Monitoring_Init( _monitoring);
        }

        /// <summary>
        /// Starts an acquisition and returns at once: State is Preparing on return and goes through WaitingTrigger,
        /// FillingEntries and CollectingData to Complete when the samples can be read. Throws when no enabled entry
        /// is mapped or an acquisition is running.
        /// </summary>
        public unsafe void RunAsync()
        {
            MCLIBPrivateInterface.Monitoring_RunAsync( _monitoring);
        }

        public unsafe void Stop()
        {
            MCLIBPrivateInterface.Monitoring_Stop( _monitoring);
        }

        /// <summary>
        /// Records the register in the entry (1 to 4); its samples are stored with the register's data size.
        /// </summary>
        public unsafe void MapRegisterToEntry(Byte u8Entry, Register register)
        {
            // The register is split into index, subindex and data size, and the size goes over as
            // its Int32 number; for example, INT16 is sent as 5 and UINT32 as 2.
            MCLIBPrivateInterface.Monitoring_MapRegisterToEntry( _monitoring, u8Entry, register.address.index, register.address.subIndex, (Int32) register.dataSize);
        }

        public unsafe void UnmapRegisterFromEntry(Byte u8Entry)
        {
            MCLIBPrivateInterface.Monitoring_UnmapRegisterFromEntry( _monitoring, u8Entry);
        }

        /// <summary>
        /// Limits the samples the entry keeps; 0 keeps as many as the acquisition takes.
        /// </summary>
        public unsafe void SetNumberOfSamplesForEntry(Byte u8Entry, UInt16 u16NumberOfSamples)
        {
            MCLIBPrivateInterface.Monitoring_SetNumberOfSamplesForEntry( _monitoring, u8Entry, u16NumberOfSamples);
        }

        /// <summary>
        /// Enabling and mapping are separate calls on the native recorder; this one changes only
        /// the enable flag of the entry.
        /// </summary>
        public unsafe void SetEnableForEntry(Byte u8Entry, [MarshalAs(UnmanagedType.U1)] Boolean isEnabled)
        {
            MCLIBPrivateInterface.Monitoring_SetEnableForEntry( _monitoring, u8Entry, isEnabled);
        }

        /// <summary>
        /// The times (ms from the start of the recording) of the samples of the last acquisition.
        /// </summary>
        public unsafe List<Double> GetTimeValues()
        {
            return MCLIBPrivateInterface.Monitoring_GetTimeValues( _monitoring);
        }

        public unsafe List<Int32> GetSamplesForEntry(Byte u8Entry)
        {
            return MCLIBPrivateInterface.Monitoring_GetSamplesForEntry( _monitoring, u8Entry);
        }

        /// <summary>
        /// Sets the handler raised, off the calling thread, while new samples are being recorded.
        /// </summary>
        public unsafe void AttachNewSamplesCollectedEventHandler(NewSamplesCollectedEventHandlerDelegate newSamplesCollectedEventHandler)
        {
            // The user's delegate is wrapped in the native callback type; the wrapper, not the
            // user's delegate, is what native code calls, so it is the object kept alive below.
            MCLIB.EventCallback callback = new MCLIB.EventCallback(newSamplesCollectedEventHandler);
            GCHandle gcHandle;
            // An earlier handler's handle is freed first, so attaching a second handler replaces
            // the first instead of leaving its handle allocated.
            if (_dGCHandles.TryGetValue(NEW_SAMPLES_COLLECTED_CALLBACK_ID, out gcHandle))
            {
                gcHandle.Free();
            }
            // A Normal GCHandle keeps the callback from being collected while the native side may
            // still call it; without it the delegate could be collected once this method returns.
            _dGCHandles[NEW_SAMPLES_COLLECTED_CALLBACK_ID] = GCHandle.Alloc(callback);
            // Handed to native code only after its handle is stored, so the callback is already
            // kept alive when native code can first call it.
            MCLIBPrivateInterface.Monitoring_AttachNewSamplesCollectedCallback( _monitoring, callback);
        }

        /// <summary>
        /// Frees every stored handle, then empties the map so a second call finds nothing to free
        /// again.
        /// </summary>
        private void CloseAllGCHandle()
        {
            foreach (GCHandle gcHandle in _dGCHandles.Values)
            {
                gcHandle.Free();
            }
            _dGCHandles.Clear();
        }

        /// <summary>
        /// All new-samples attaches use this one key, so only one such handler is kept at a time.
        /// </summary>
        private const UInt32 NEW_SAMPLES_COLLECTED_CALLBACK_ID = 0;

        #endregion

        #region MARSHALING FUNCTIONS

        #endregion

        #region CONSTANTS

        #endregion

        #region CLASS INTERNAL DATA

        #endregion

        #region DISPOSE

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
        {
            // Both branches run the same DestructorLogic, so a call with false frees the callback
            // handles as well.
            if(disposing)
            {
                // Release managed resources
                DestructorLogic();
            }
            else
            {
                // Try Releasing managed resources
                DestructorLogic();
            }
        }
        /// <summary>
        /// Releases the object explicitly. Calling this Dispose automatically calls GC.SuppressFinalize,
        /// hence finalization will not be performed.
        /// </summary>
        public void Dispose()
        {
            // Frees the callback handles; the native recorder pointer is left as it is.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

    }

    public abstract partial class INode : IDisposable
    {
        /// <summary>
        /// The test, monitoring and actuator wrappers below are only returned by their properties.
        /// The constructor builds them from the native node; a test the drive lacks stays null.
        /// </summary>
        private unsafe MCLIB.INode* _iNode;
        /// <summary>
        /// Built in the constructor from the native node's capabilities object and returned as-is
        /// by its property.
        /// </summary>
        private DriveCapabilities _driveCapabilities;
        private NodeMotionController _motionController;
        private SinCosCalibrationTest _sinCosCalibrationTest;
        private EncoderPolarityTest _encoderPolarityTest;
        private ResolverCommutationTest _resolverCommutationTest;
        private DigitalHallsTest _digitalHallsTest;
        private OnlineIdentificationMultisinusTest _onlineIdentificationMultisinusTest;
        private TorqueTuningTest _torqueTuningTest;
        private PositionTuningTest _positionTuningTest;
        private PositionAutoTuningTest _positionAutoTuningTest;
        private VelocityTuningTest _velocityTuningTest;
        private VelocityAutoTuningTest _velocityAutoTuningTest;
        private IdentificationMechanicalTest _identificationMechanicalTest;
        private IdentificationElectricalTest _identificationElectricalTest;
        private ElectricalVerificationTest _electricalVerificationTest;
        private SystemPolarityCheckTest _systemPolarityCheckTest;
        private PowerSupplyCheckTest _powerSupplyCheckTest;
        private FeedbackPolarityTest _feedbackPolarityTest;
        private CalibrateReferenceSensorTest _calibrateReferenceSensorTest;
        private Monitoring _monitoring;
        private Actuator _actuator;

        #region CONSTRUCITON AND DESTRUCTION

        #endregion

        #region GET/SET VALUES

        #endregion

        #region PROCEDURES

        #endregion

        #region MARSHALING FUNCTIONS

        #endregion

        #region CONSTANTS

        #endregion

        #region CLASS INTERNAL DATA

        /// <summary>
        /// Keys are the ids returned by the native AttachEventHandler, and values keep the matching
        /// callbacks reachable. After construction every use in this class locks the dictionary
        /// itself.
        /// </summary>
        internal Dictionary<UInt32, GCHandle>  _dGCHandles;
        /// <summary>
        /// Receives the node id, the object's index, subindex and size, its data as Int64, and true
        /// for a read.
        /// </summary>
        public delegate void NodeEventHandlerDelegate(Byte u8NodeID, UInt32 u32Index, Byte u8SubIndex, UInt32 dwObjSize, Int64 i64Data, [MarshalAs(UnmanagedType.U1)]Boolean isReadOperation);

        /// <summary>
        /// Each subclass returns a fixed constant; Channel.NodeGet does not use it and asks the
        /// native node for its type instead, since no wrapper exists yet at that point.
        /// </summary>
        public abstract ENodeTypeManaged NodeTypeGet();

        /// <summary>
        /// The wrapper copies the native node pointer and builds the wrappers of the node's sub-objects.
        /// </summary>
        internal unsafe INode(MCLIB.INode** iNode)
        {
            // Copied at once because the argument is the address of a local in Channel.NodeGet.
            _iNode = (MCLIB.INode *)* iNode;
            _dGCHandles = new Dictionary<UInt32, GCHandle>();

            // One local is reused for every test. Each wrapper constructor dereferences &iTest
            // straight away, so overwriting iTest for the next test leaves earlier wrappers
            // unchanged.
            MCLIB.ITest* iTest;
            iTest = MCLIBPrivateInterface.Node_GetTest( _iNode, MCLIB.ETestType.SinCosCalibration);
            // A null from Node_GetTest leaves the field null, so callers of the test properties
            // must check before use.
            _sinCosCalibrationTest = (iTest == null) ? null : new SinCosCalibrationTest(&iTest);
            iTest = MCLIBPrivateInterface.Node_GetTest( _iNode, MCLIB.ETestType.EncoderPolarity);
            _encoderPolarityTest = (iTest == null) ? null : new EncoderPolarityTest(&iTest);
            iTest = MCLIBPrivateInterface.Node_GetTest( _iNode, MCLIB.ETestType.ResolverCommutation);
            _resolverCommutationTest = (iTest == null) ? null : new ResolverCommutationTest(&iTest);
            iTest = MCLIBPrivateInterface.Node_GetTest( _iNode, MCLIB.ETestType.DigitalHalls);
            _digitalHallsTest = (iTest == null) ? null : new DigitalHallsTest(&iTest);
            iTest = MCLIBPrivateInterface.Node_GetTest( _iNode, MCLIB.ETestType.OnlineIdentificationMultisinus);
            _onlineIdentificationMultisinusTest = (iTest == null) ? null : new OnlineIdentificationMultisinusTest(&iTest);
            iTest = MCLIBPrivateInterface.Node_GetTest( _iNode, MCLIB.ETestType.TorqueTuning);
            _torqueTuningTest = (iTest == null) ? null : new TorqueTuningTest(&iTest);
            iTest = MCLIBPrivateInterface.Node_GetTest( _iNode, MCLIB.ETestType.PositionTuning);
            _positionTuningTest = (iTest == null) ? null : new PositionTuningTest(&iTest);
            iTest = MCLIBPrivateInterface.Node_GetTest( _iNode, MCLIB.ETestType.PositionAutoTuning);
            _positionAutoTuningTest = (iTest == null) ? null : new PositionAutoTuningTest(&iTest);
            iTest = MCLIBPrivateInterface.Node_GetTest( _iNode, MCLIB.ETestType.VelocityTuning);
            _velocityTuningTest = (iTest == null) ? null : new VelocityTuningTest(&iTest);
            iTest = MCLIBPrivateInterface.Node_GetTest( _iNode, MCLIB.ETestType.VelocityAutoTuning);
            _velocityAutoTuningTest = (iTest == null) ? null : new VelocityAutoTuningTest(&iTest);
            iTest = MCLIBPrivateInterface.Node_GetTest( _iNode, MCLIB.ETestType.IdentificationMechanical);
            _identificationMechanicalTest = (iTest == null) ? null : new IdentificationMechanicalTest(&iTest);
            iTest = MCLIBPrivateInterface.Node_GetTest( _iNode, MCLIB.ETestType.IdentificationElectrical);
            _identificationElectricalTest = (iTest == null) ? null : new IdentificationElectricalTest(&iTest);
            iTest = MCLIBPrivateInterface.Node_GetTest( _iNode, MCLIB.ETestType.ElectricalVerification);
            _electricalVerificationTest = (iTest == null) ? null : new ElectricalVerificationTest(&iTest);
            iTest = MCLIBPrivateInterface.Node_GetTest( _iNode, MCLIB.ETestType.SystemPolarityCheck);
            _systemPolarityCheckTest = (iTest == null) ? null : new SystemPolarityCheckTest(&iTest);
            iTest = MCLIBPrivateInterface.Node_GetTest( _iNode, MCLIB.ETestType.PowerSupplyCheck);
            _powerSupplyCheckTest = (iTest == null) ? null : new PowerSupplyCheckTest(&iTest);
            iTest = MCLIBPrivateInterface.Node_GetTest( _iNode, MCLIB.ETestType.FeedbackPolarity);
            _feedbackPolarityTest = (iTest == null) ? null : new FeedbackPolarityTest(&iTest);
            iTest = MCLIBPrivateInterface.Node_GetTest( _iNode, MCLIB.ETestType.CalibrateReferenceSensor);
            _calibrateReferenceSensorTest = (iTest == null) ? null : new CalibrateReferenceSensorTest(&iTest);

            // Unlike the tests, these four sub-objects are wrapped without a null check, so a
            // wrapper is built whatever pointer the native getter returns.
            MCLIB.Monitoring* monitoring = MCLIBPrivateInterface.Node_GetMonitoring( _iNode);
            _monitoring = new Monitoring(&monitoring);
            MCLIB.DriveCapabilities* driveCapabilities = MCLIBPrivateInterface.Node_GetDriveCapabilities( _iNode);
            _driveCapabilities = new DriveCapabilities(&driveCapabilities);
            MCLIB.MotionController* motionController = MCLIBPrivateInterface.Node_GetMotionController( _iNode);
            // The native motion controller is wrapped in NodeMotionController.
            _motionController = new NodeMotionController(&motionController);
            MCLIB.Actuator* actuator = MCLIBPrivateInterface.Node_GetActuator( _iNode);
            _actuator = new Actuator(&actuator);
        }

        /// <summary>
        /// Run by both Dispose paths; it detaches and frees the node event handlers and does not
        /// touch the sub-object wrappers.
        /// </summary>
        private void DestructorLogic()
        {
            CloseAllGCHandle();
        }

        /// <summary>
        /// Detaches the node event handlers from the native node and frees their handles.
        /// </summary>
        private unsafe void CloseAllGCHandle()
        {
            // Locked so a concurrent attach or detach cannot change the dictionary while it is
            // being enumerated, which would make the loop throw.
            lock (_dGCHandles)
            {
                foreach (KeyValuePair<UInt32, GCHandle> kvpGCHandle in _dGCHandles)
                {
                    // Detached on the native side before the handle is freed, so native code has
                    // stopped calling the delegate before it can be collected.
                    MCLIBPrivateInterface.Node_DetachEventHandler( _iNode, kvpGCHandle.Key);
                    kvpGCHandle.Value.Free();
                }
                // Emptied so a second call, such as a second Dispose, frees nothing twice.
                _dGCHandles.Clear();
            }
        }
        #endregion

        #region GET/SET VALUES
        /// <summary>
        /// Read from the native node on every get; nothing is cached.
        /// </summary>
        public unsafe Byte u8NodeID
        {
            get
            {
                return MCLIBPrivateInterface.Node_u8NodeIDGet( _iNode);;
            }
        }
        /// <summary>
        /// Returns the wrapper built in the constructor, so every get gives the same object.
        /// </summary>
        public DriveCapabilities DriveCapabilities
        {
            get
            {
                return _driveCapabilities;
            }
        }

        public NodeMotionController MotionController
        {
            get
            {
                return _motionController;
            }
        }

        public SinCosCalibrationTest SinCosCalibrationTest
        {
            get
            {
                return _sinCosCalibrationTest;
            }
        }

        public EncoderPolarityTest EncoderPolarityTest
        {
            get
            {
                return _encoderPolarityTest;
            }
        }

        public ResolverCommutationTest ResolverCommutationTest
        {
            get
            {
                return _resolverCommutationTest;
            }
        }

        public DigitalHallsTest DigitalHallsTest
        {
            get
            {
                return _digitalHallsTest;
            }
        }

        public OnlineIdentificationMultisinusTest OnlineIdentificationMultisinusTest
        {
            get
            {
                return _onlineIdentificationMultisinusTest;
            }
        }

        public TorqueTuningTest TorqueTuningTest
        {
            get
            {
                return _torqueTuningTest;
            }
        }

        public PositionTuningTest PositionTuningTest
        {
            get
            {
                return _positionTuningTest;
            }
        }

        public PositionAutoTuningTest PositionAutoTuningTest
        {
            get
            {
                return _positionAutoTuningTest;
            }
        }

        public VelocityAutoTuningTest VelocityAutoTuningTest
        {
            get
            {
                return _velocityAutoTuningTest;
            }
        }

        public IdentificationMechanicalTest IdentificationMechanicalTest
        {
            get
            {
                return _identificationMechanicalTest;
            }
        }

        public IdentificationElectricalTest IdentificationElectricalTest
        {
            get
            {
                return _identificationElectricalTest;
            }
        }

        public ElectricalVerificationTest ElectricalVerificationTest
        {
            get
            {
                return _electricalVerificationTest;
            }
        }

        public VelocityTuningTest VelocityTuningTest
        {
            get
            {
                return _velocityTuningTest;
            }
        }

        public FeedbackPolarityTest FeedbackPolarityTest
        {
            get
            {
                return _feedbackPolarityTest;
            }
        }

        public PowerSupplyCheckTest PowerSupplyCheckTest
        {
            get
            {
                return _powerSupplyCheckTest;
            }
        }

        public SystemPolarityCheckTest SystemPolarityCheckTest
        {
            get
            {
                return _systemPolarityCheckTest;
            }
        }

        public CalibrateReferenceSensorTest CalibrateReferenceSensorTest
        {
            get
            {
                return _calibrateReferenceSensorTest;
            }
        }

        /// <summary>
        /// Always the same Monitoring object, so a handler attached through it stays in place for
        /// every later caller of this property.
        /// </summary>
        public Monitoring Monitoring
        {
            get
            {
                return _monitoring;
            }
        }

        public Actuator Actuator
        {
            get
            {
                return _actuator;
            }
        }

        #endregion


        #region PROCEDURES

        /// <summary>
        /// The node pointer is reinterpreted as a CommunicationDelegate pointer for the
        /// device-level setter; no conversion or check happens in between.
        /// </summary>
        public unsafe void SetCommunicationTimeout(UInt32 u32CommunicationTimeout)
        {
            MCLIBPrivateInterface.Device_SetCommunicationTimeout( (MCLIB.CommunicationDelegate*) _iNode, u32CommunicationTimeout);;
        }

        /// <summary>
        /// Reads an object of the node's dictionary. Returns 0 on success, else the CANopen SDO abort code.
        /// </summary>
        public unsafe UInt32 ReadObject(UInt32 u32Index, Byte u8SubIndex, out Int64 i64Data)
        {
            return MCLIBPrivateInterface.Node_ReadObject( _iNode, u32Index, u8SubIndex, out i64Data);
        }

        /// <summary>
        /// Writes an object of dwObjSize bytes. Returns 0 on success, else the CANopen SDO abort code.
        /// </summary>
        public unsafe UInt32 WriteObject(UInt32 u32Index, Byte u8SubIndex, UInt32 dwObjSize, Int64 i64Data)
        {
            // dwObjSize is the byte count taken from i64Data. For example, dwObjSize 2 with
            // i64Data 1000 writes a 16-bit value of 1000.
            return MCLIBPrivateInterface.Node_WriteObject( _iNode, u32Index, u8SubIndex, dwObjSize, i64Data);
        }

        /// <summary>
        /// Reads a VISIBLE_STRING object. Returns 0 on success, else the CANopen SDO abort code.
        /// </summary>
        public unsafe UInt32 ReadStringObject(UInt32 u32Index, Byte u8SubIndex, out String strData)
        {
            return MCLIBPrivateInterface.Node_ReadStringObject( _iNode, u32Index, u8SubIndex, out strData);
        }

        /// <summary>
        /// Adds a handler raised on every object read or write of this node, on the thread doing it.
        /// </summary>
        public unsafe void AttachNodeEventHandler(NodeEventHandlerDelegate nodeEventHandler)
        {
            // The user's delegate is wrapped in the native callback type; DetachNodeEventHandler
            // later finds the user's delegate again through this wrapper's Target.
            MCLIB.NodeEventCallback callback = new MCLIB.NodeEventCallback(nodeEventHandler);
            lock (_dGCHandles)
            {
                // The native attach runs before the handle is allocated. The id it returns becomes
                // the key that DetachNodeEventHandler and CloseAllGCHandle later pass to
                // Node_DetachEventHandler.
                _dGCHandles[MCLIBPrivateInterface.Node_AttachEventHandler( _iNode, callback)] = GCHandle.Alloc(callback);
            }
        }

        public unsafe void DetachNodeEventHandler(NodeEventHandlerDelegate nodeEventHandler)
        {
            // The same lock as attach and CloseAllGCHandle, so the map cannot change during the
            // search.
            lock (_dGCHandles)
            {
                foreach (KeyValuePair<UInt32, GCHandle> kvpGCHandle in _dGCHandles)
                {
                    // A callback created with new NodeEventCallback(handler) has the handler
                    // delegate as its Target, and delegate Equals matches the same method on the
                    // same object, so an equal handler is found.
                    if (nodeEventHandler.Equals(((MCLIB.NodeEventCallback) kvpGCHandle.Value.Target).Target))
                    {
                        // Detached natively before the handle is freed, in the same order as
                        // CloseAllGCHandle.
                        MCLIBPrivateInterface.Node_DetachEventHandler( _iNode, kvpGCHandle.Key);
                        kvpGCHandle.Value.Free();
                        // Changing a Dictionary while enumerating it makes the next step throw, so
                        // the break right after Remove is required. It also means one call removes
                        // only the first matching entry, and a handler not found changes nothing.
                        _dGCHandles.Remove(kvpGCHandle.Key);
                        break;
                    }
                }
            }
        }



        #endregion

        #region MARSHALING FUNCTIONS

        #endregion

        #region CONSTANTS

        #endregion

        #region CLASS INTERNAL DATA

        #endregion

        #region DISPOSE

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
        {
            // Both branches run DestructorLogic, so the disposing flag does not change what is
            // released.
            if(disposing)
            {
                // Release managed resources
                DestructorLogic();
            }
            else
            {
                // Try Releasing managed resources
                DestructorLogic();
            }
        }
        /// <summary>
        /// Releases the object explicitly. Calling this Dispose automatically calls GC.SuppressFinalize,
        /// hence finalization will not be performed.
        /// </summary>
        public void Dispose()
        {
            // Frees the event handler handles; the native node and the sub-object wrappers stay as
            // they are.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

    }

    /// <summary>
    /// Channel.NodeGet creates it when the native node reports type 2 (ECAT).
    /// </summary>
    public class ECATNode : INode
    {
        private unsafe MCLIB.ECATNode* _ecatNode;

        /// <summary>
        /// The base INode constructor runs first and builds all the sub-object wrappers before this
        /// body runs.
        /// </summary>
        internal unsafe ECATNode(MCLIB.INode** ecatNode):
            base(ecatNode)
        {
            Boolean success = false;

            try
            {
            // Copied at once; the argument is the address of Channel.NodeGet's local.
            _ecatNode = (MCLIB.ECATNode *) *ecatNode;

            success = true;
            }
            finally
            {
                // Disposes the base part, detaching any handlers, if the typed pointer could not
                // be stored.
                if(!success)
                {
                    base.Dispose(true);
                }
            }
        }

        /// <summary>
        /// A fixed answer, independent of the native node.
        /// </summary>
        public override ENodeTypeManaged NodeTypeGet()
        {
            return ENodeTypeManaged.ECAT;
        }
    }

    public partial class Channel: IDisposable
    {
        /// <summary>
        /// The native channel every member forwards to; assigned once by the constructor.
        /// </summary>
        private unsafe MCLIB.IChannel* _iChannel;
        #region CONSTRUCITON AND DESTRUCTION

        #endregion

        #region GET/SET VALUES

        /// <summary>
        /// Receives the channel id and the owning device id.
        /// </summary>
        public delegate void ChannelEventHandlerDelegate(UInt32 u32ChannelID, UInt32 u32OwnerDeviceID);

        #endregion

        #region PROCEDURES

        #endregion

        #region MARSHALING FUNCTIONS

        #endregion

        #region CONSTANTS

        #endregion

        #region CLASS INTERNAL DATA

        /// <summary>
        /// Holds callback handles for this channel; CloseAllGCHandle frees and clears them.
        /// </summary>
        private Dictionary<UInt32, GCHandle> _dGCHandles;

        /// <summary>
        /// Device.ChannelsGet passes the address of its loop local, so the pointer is copied at
        /// once.
        /// </summary>
        internal unsafe Channel(MCLIB.IChannel** iChannel)
        {
            _iChannel = (MCLIB.IChannel *)* iChannel;
            _dGCHandles = new Dictionary<UInt32, GCHandle>();
        }

        private void DestructorLogic()
        {
            CloseAllGCHandle();
        }
        #endregion

        #region GET/SET VALUES
        /// <summary>
        /// Cast by number, and the enum has no member for 1: a native 2 reads as BaudRate_500k and
        /// 4 as BaudRate_125k.
        /// </summary>
        public unsafe EBaudRateManaged u32BaudRate
        {
            get
            {
                return (EBaudRateManaged) MCLIBPrivateInterface.Channel_GetBaudRate( _iChannel);;
            }
        }
        /// <summary>
        /// Read from the native interface on every get.
        /// </summary>
        public unsafe UInt32 u8ChannelID
        {
            get
            {
                return MCLIBPrivateInterface.Interface_u8InterfaceIDGet( _iChannel);;
            }
        }
        #endregion


        #region PROCEDURES

        /// <summary>
        /// The node with this id on the channel, or null when there is none.
        /// </summary>
        public unsafe INode GetNodeByID(Byte u8NodeID)
        {
            MCLIB.INode* iNode = MCLIBPrivateInterface.Channel_GetNodeByID( _iChannel, u8NodeID);
            // A null native pointer is returned as null without building a wrapper; any other
            // pointer goes through the NodeGet cache.
            return (iNode == null) ? null : NodeGet(iNode);
        }

        /// <summary>
        /// The nodes found on the channel by the last scan.
        /// </summary>
        public unsafe List<INode> NodesGet()
        {
            // A new list on each call, but the nodes in it come from NodeGet's cache, so one
            // native node gives the same INode on every call.
            List<INode> lstNodes = new List<INode>();
            // The count is read once before the loop, and each position below it is fetched by
            // index.
            UInt32 u32NodesCount = MCLIBPrivateInterface.Channel_GetNodesCount( _iChannel);
            for (UInt32 u32Position = 0; u32Position < u32NodesCount; u32Position++)
            {
                lstNodes.Add(NodeGet(MCLIBPrivateInterface.Channel_GetNode( _iChannel, u32Position)));
            }
            return lstNodes;
        }

        /// <summary>
        /// One wrapper per native node, of the node's type, so its sub-objects and handlers are shared.
        /// </summary>
        private unsafe INode NodeGet(MCLIB.INode* iNode)
        {
            // Locked so two threads asking for the same native node cannot both build a wrapper
            // and end up with two INode objects, each with its own handler map.
            lock (_dNodes)
            {
                INode node;
                // Keyed by the native node's address, so identity follows the native object.
                if (!_dNodes.TryGetValue((IntPtr) iNode, out node))
                {
                    // The type is asked from the native node. 0 gives SerialNode, 1 CANNode and 2
                    // ECATNode; 3, or any other value, gives VirtualNode.
                    switch ((ENodeTypeManaged) MCLIBPrivateInterface.Node_GetType(iNode))
                    {
                        case ENodeTypeManaged.Serial: node = new SerialNode(&iNode); break;
                        case ENodeTypeManaged.CAN: node = new CANNode(&iNode); break;
                        case ENodeTypeManaged.ECAT: node = new ECATNode(&iNode); break;
                        default: node = new VirtualNode(&iNode); break;
                    }
                    // Stored only after the constructor returned; if it throws, nothing is cached
                    // and the next call tries again.
                    _dNodes[(IntPtr) iNode] = node;
                }
                return node;
            }
        }

        /// <summary>
        /// Frees every stored handle and clears the map so a repeated call frees nothing twice.
        /// </summary>
        private void CloseAllGCHandle()
        {
            foreach (GCHandle gcHandle in _dGCHandles.Values)
            {
                gcHandle.Free();
            }
            _dGCHandles.Clear();
        }

        /// <summary>
        /// Cache of node wrappers keyed by native node address; NodeGet is the only member that
        /// adds to it.
        /// </summary>
        private readonly Dictionary<IntPtr, INode> _dNodes = new Dictionary<IntPtr, INode>();

        #endregion

        #region MARSHALING FUNCTIONS

        #endregion

        #region CONSTANTS

        #endregion

        #region CLASS INTERNAL DATA

        #endregion

        #region DISPOSE

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
        {
            // Both branches free only the callback handles; the cached nodes in _dNodes are left
            // as they are.
            if(disposing)
            {
                // Release managed resources
                DestructorLogic();
            }
            else
            {
                // Try Releasing managed resources
                DestructorLogic();
            }
        }
        /// <summary>
        /// Releases the object explicitly. Calling this Dispose automatically calls GC.SuppressFinalize,
        /// hence finalization will not be performed.
        /// </summary>
        public void Dispose()
        {
            // Runs the same release as Dispose(true) and then suppresses finalization.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

    }

    /// <summary>
    /// Holds the native device pointer and builds its Channel wrappers on first request; it has no
    /// Dispose.
    /// </summary>
    public class Device
    {
        private unsafe MCLIB.IDevice* _iDevice;
        /// <summary>
        /// Null until the first ChannelsGet, then the cached wrappers.
        /// </summary>
        private List<Channel> _lstChannels;

        /// <summary>
        /// MCLIB_NET.DevicesGet passes the address of its loop local, so the pointer is copied at
        /// once.
        /// </summary>
        internal unsafe Device(MCLIB.IDevice** iDevice)
        {
            _iDevice = (MCLIB.IDevice *)* iDevice;
        }

        /// <summary>
        /// The device itself.
        /// </summary>
        public Device Instance
        {
            get { return this; }
        }

        /// <summary>
        /// The device's channels; the wrappers are built once and shared.
        /// </summary>
        public unsafe List<Channel> ChannelsGet()
        {
            // Built only on the first call; later calls do not ask the native device again.
            if (_lstChannels == null)
            {
                List<Channel> lstChannels = new List<Channel>();
                UInt32 u32ChannelsCount = MCLIBPrivateInterface.Device_GetChannelsCount( _iDevice);
                for (UInt32 u32Position = 0; u32Position < u32ChannelsCount; u32Position++)
                {
                    MCLIB.IChannel* iChannel = MCLIBPrivateInterface.Device_GetChannel( _iDevice, u32Position);
                    // Channel's constructor copies the pointer immediately, so reusing the loop
                    // local for the next channel does not affect this one.
                    lstChannels.Add(new Channel(&iChannel));
                }
                // Assigned only after the whole list is built, so an exception mid-loop leaves the
                // cache null and the next call retries.
                _lstChannels = lstChannels;
            }
            // Returns a copy of the list so callers cannot add to or remove from the cache; the
            // Channel objects themselves are shared.
            return new List<Channel>(_lstChannels);
        }

        public unsafe sDeviceInfo DeviceInfoGet()
        {
            sDeviceInfo deviceInfo;
            // Each of the four fields is set through an out argument, which makes the whole struct
            // definitely assigned before it is returned.
            MCLIBPrivateInterface.Device_GetInfo( _iDevice, out deviceInfo.strDriverVersion, out deviceInfo.strFriendlyName, out deviceInfo.strHardwareID, out deviceInfo.strManufacturer);
            return deviceInfo;
        }
    }

    /// <summary>
    /// Singleton entry point to the library-wide native functions; it keeps the cache of Device
    /// wrappers.
    /// </summary>
    public class MCLIB_NET
    {
        /// <summary>
        /// Private and throwing, so the singleton cannot be copied through this constructor.
        /// </summary>
        private MCLIB_NET(MCLIB_NET other) { throw new InvalidOperationException("MCLIB_NET cannot be copy-constructed"); }
        private MCLIB_NET() { }

        /// <summary>
        /// Created when the type initializes and never replaced, so Instance always returns this
        /// one object.
        /// </summary>
        private static readonly MCLIB_NET _instance = new MCLIB_NET();

        public static MCLIB_NET Instance
        {
            get { return _instance; }
        }

        #region CONSTRUCITON AND DESTRUCTION

        #endregion

        #region GET/SET VALUES

        /// <summary>
        /// Receives the loader's current step as an EFirmwareLoaderStateManaged value.
        /// </summary>
        public delegate void FirmwareLoaderStateEventHandlerDelegate(EFirmwareLoaderStateManaged eFirmwareLoaderStateManaged);

        #endregion

        #region PROCEDURES

        public void SetVirtualNodeEnable([MarshalAs(UnmanagedType.U1)] Boolean isVirtualNodeEnabled)
        {
            // A library-wide native call; it takes no device or node pointer.
            MCLIBPrivateInterface.MCLIB_SetVirtualNodeEnable(isVirtualNodeEnabled);
        }

        /// <summary>
        /// Looks for the devices (adapters) and the nodes on their channels.
        /// </summary>
        public void ScanDevices()
        {
            MCLIBPrivateInterface.MCLIB_ScanDevices();
        }

        /// <summary>
        /// The devices found by the last scan; one wrapper per native device.
        /// </summary>
        public unsafe List<Device> DevicesGet()
        {
            List<Device> lstDevices = new List<Device>();
            // The lock is held across the count and all lookups, so concurrent callers cannot
            // build two Device wrappers for one native device.
            lock (_dDevices)
            {
                UInt32 u32DevicesCount = MCLIBPrivateInterface.MCLIB_GetDevicesCount();
                for (UInt32 u32Position = 0; u32Position < u32DevicesCount; u32Position++)
                {
                    MCLIB.IDevice* iDevice = MCLIBPrivateInterface.MCLIB_GetDevice(u32Position);
                    Device device;
                    // A device seen before keeps its wrapper and with it its cached channel list.
                    if (!_dDevices.TryGetValue((IntPtr) iDevice, out device))
                    {
                        // Device's constructor copies the pointer at once, so passing the address
                        // of the loop local works.
                        _dDevices[(IntPtr) iDevice] = device = new Device(&iDevice);
                    }
                    lstDevices.Add(device);
                }
            }
            return lstDevices;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsValidVersion(
            UInt32 u32ProductCode,
            UInt32 u32RequiredProductCode,
            UInt32 u32RevisionNumber,
            UInt16 u16RequiredVersionNumber,
            [MarshalAs(UnmanagedType.U1)] Boolean mustCheckBranch, Byte u8RequiredBranch,
            [MarshalAs(UnmanagedType.U1)] Boolean mustCheckBranchVersion, Byte u8RequiredBranchVersion,
            [MarshalAs(UnmanagedType.U1)] Boolean mustCheckFeature, Byte u8RequiredFeature)
        {
            // All ten arguments go to the native check unchanged and in the same order, and its
            // result is returned as is.
            return MCLIBPrivateInterface.MCLIB_IsValidVersion(
                u32ProductCode,
                u32RequiredProductCode,
                u32RevisionNumber,
                u16RequiredVersionNumber,
                mustCheckBranch, u8RequiredBranch,
                mustCheckBranchVersion, u8RequiredBranchVersion,
                mustCheckFeature, u8RequiredFeature);
        }
        #endregion

        #region MARSHALING FUNCTIONS

        #endregion

        #region CONSTANTS

        #endregion

        #region CLASS INTERNAL DATA

        /// <summary>
        /// Cache of Device wrappers keyed by native address; only DevicesGet adds to it, under a
        /// lock on this dictionary.
        /// </summary>
        private readonly Dictionary<IntPtr, Device> _dDevices = new Dictionary<IntPtr, Device>();

        #endregion
    }

    /// <summary>
    /// Channel.NodeGet creates it when the native node reports type 1 (CAN).
    /// </summary>
    public class CANNode : INode
    {
        private unsafe MCLIB.CANNode* _canNode;

        internal unsafe CANNode(MCLIB.INode** canNode):
            base(canNode)
        {
            Boolean success = false;

            try
            {
            // Copied at once; the argument is the address of Channel.NodeGet's local.
            _canNode = (MCLIB.CANNode *) *canNode;

            success = true;
            }
            finally
            {
                if(!success)
                {
                    base.Dispose(true);
                }
            }
        }

        public override ENodeTypeManaged NodeTypeGet()
        {
            return ENodeTypeManaged.CAN;
        }
    }

    /// <summary>
    /// Channel.NodeGet creates it when the native node reports type 0 (Serial).
    /// </summary>
    public class SerialNode : INode
    {
        private unsafe MCLIB.SerialNode* _serialNode;

        internal unsafe SerialNode(MCLIB.INode** serialNode):
            base(serialNode)
        {
            Boolean success = false;

            try
            {
            // Copied at once; the argument is the address of Channel.NodeGet's local.
            _serialNode = (MCLIB.SerialNode *) *serialNode;

            success = true;
            }
            finally
            {
                if(!success)
                {
                    base.Dispose(true);
                }
            }
        }

        public override ENodeTypeManaged NodeTypeGet()
        {
            return ENodeTypeManaged.Serial;
        }
    }


    /// <summary>
    /// Channel.NodeGet builds it for type 3 and for any type it does not recognise. It adds two
    /// calls that go to the native virtual node.
    /// </summary>
    public class VirtualNode : INode
    {
        private unsafe MCLIB.VirtualNode* _virtualNode;

        internal unsafe VirtualNode(MCLIB.INode** virtualNode):
            base(virtualNode)
        {
            Boolean success = false;

            try
            {
            // This typed pointer is the one Init and ClearAllRegisters use.
            _virtualNode = (MCLIB.VirtualNode *) *virtualNode;

            success = true;
            }
            finally
            {
                if(!success)
                {
                    base.Dispose(true);
                }
            }
        }

        public override ENodeTypeManaged NodeTypeGet()
        {
            return ENodeTypeManaged.Virtual;
        }
        public unsafe void Init()
        {
            MCLIBPrivateInterface.VirtualNode_Init(_virtualNode);
        }

        public unsafe void ClearAllRegisters()
        {
            MCLIBPrivateInterface.VirtualNode_ClearAllRegisters(_virtualNode);
        }
    }

    /// <summary>
    /// Holds no state; the singleton only groups forwards to the static
    /// TuningUtilsPrimitivesWrapper.
    /// </summary>
    public class TuningUtils
    {
        /// <summary>
        /// Private and throwing, so the singleton cannot be copied through this constructor.
        /// </summary>
        private TuningUtils(TuningUtils other) { throw new InvalidOperationException("TuningUtils cannot be copy-constructed"); }
        private TuningUtils() { }
        private static readonly TuningUtils _instance = new TuningUtils();
        
        public static TuningUtils Instance
        {
            get { return _instance; }
        }
        #region CONSTRUCITON AND DESTRUCTION

        #endregion

        #region GET/SET VALUES

        #endregion

        #region PROCEDURES

        /// <summary>
        /// Phase margin (degrees) of a second-order loop with this damping rate.
        /// </summary>
        public Double GetPhaseMarginFromDampingRate(Double dDampingRate)
        {
            return MCLIB.TuningUtilsPrimitivesWrapper.getPhaseMarginFromDampingRate(dDampingRate);
        }

        /// <summary>
        /// The drive's fixed-point values of a PI controller (Kp, and Ki per sample of dSamplingTime).
        /// </summary>
        public CurrentLoopControlDriveValues GetCurrentLoopControlDriveValuesFromEMCLValues(Double dKp, Double dKi, Double dSamplingTime)
        {
            CurrentLoopControlDriveValues currentLoopControlDriveValues;
            // Scale, Kp and Ki are each filled through an out argument, which makes the struct
            // definitely assigned before it is returned.
            MCLIB.TuningUtilsPrimitivesWrapper.getCurrentLoopControlDriveValuesFromEMCLValues(dKp, dKi, dSamplingTime,
                out currentLoopControlDriveValues.u8Scale, out currentLoopControlDriveValues.u16Kp, out currentLoopControlDriveValues.u16Ki);
            return currentLoopControlDriveValues;
        }

        /// <summary>
        /// The discrete PI controller that places the closed-loop poles of the first-order system at the damping
        /// rate and bandwidth (Hz).
        /// </summary>
        public unsafe PIController GetPIControllerUsingCurrentLoopTuningDiscretePolePlacement(TransferFunction transferFunction, Double dDampingRate, Double dBandwidth)
        {
            PIController piController;
            // Passes the native pointer behind the given transfer function; both gains come back
            // through out arguments.
            MCLIB.TuningUtilsPrimitivesWrapper.getPIControllerUsingCurrentLoopTuningDiscretePolePlacement(transferFunction.GetTransferFunctionRawPointer(),
                dDampingRate, dBandwidth, out piController.dKp, out piController.dKi);
            return piController;
        }

        /// <summary>
        /// The open loop (controller times system). The result is overwritten by the next call.
        /// </summary>
        public unsafe TransferFunction GetOpenLoopTransferFunction(TransferFunction transferFunction, Double dKp, Double dKi)
        {
            MCLIB.TransferFunction* openLoopTransferFunction = MCLIB.TuningUtilsPrimitivesWrapper.getOpenLoopTransferFunction(transferFunction.GetTransferFunctionRawPointer(), dKp, dKi);
            // The native result pointer is wrapped in a new TransferFunction, whose constructor
            // receives the address of the local pointer.
            return new TransferFunction(&openLoopTransferFunction);
        }

        /// <summary>
        /// The closed loop of the system under the PI controller. The result is overwritten by the next call.
        /// </summary>
        public unsafe TransferFunction GetCloseLoopTransferFunction(TransferFunction transferFunction, Double dKp, Double dKi)
        {
            MCLIB.TransferFunction* closeLoopTransferFunction = MCLIB.TuningUtilsPrimitivesWrapper.getCloseLoopTransferFunction(transferFunction.GetTransferFunctionRawPointer(), dKp, dKi);
            return new TransferFunction(&closeLoopTransferFunction);
        }

        /// <summary>
        /// The discrete PI controller. The result is overwritten by the next call.
        /// </summary>
        public unsafe TransferFunction GetControllerTransferFunction(Double dKp, Double dKi, Double dSamplingTime)
        {
            MCLIB.TransferFunction* controllerTransferFunction = MCLIB.TuningUtilsPrimitivesWrapper.getControllerTransferFunction(dKp, dKi, dSamplingTime);
            return new TransferFunction(&controllerTransferFunction);
        }

        /// <summary>
        /// i32NumberOfPoints values from dMinimum to dMaximum, equally spaced on a logarithmic scale.
        /// </summary>
        public List<Double> GetLogEquidistantPoints(Double dMinimum, Double dMaximum, Int32 i32NumberOfPoints)
        {
            // Forwards the three arguments and returns the list the native wrapper builds.
            return MCLIB.TuningUtilsPrimitivesWrapper.getLogEquidistantPoints(dMinimum, dMaximum, i32NumberOfPoints);
        }

        /// <summary>
        /// The closed-loop gain (dB) and phase (degrees) at the frequency from the system's measured gain and phase.
        /// </summary>
        public void CalculateCloseLoopResponseFromSystemAndController(Double dSystemGain, Double dSystemPhase, Double dKp, Double dKi, Double dSamplingTime,
            Double dFrequency, ref Double dResponseGain, ref Double dResponsePhase)
        {
            // The true flag selects the closed-loop response, and the open-loop method passes
            // false. The ref parameters are handed on as out arguments, so their incoming values
            // are ignored.
            MCLIB.TuningUtilsPrimitivesWrapper.calculateLoopResponseFromSystemAndController(dSystemGain, dSystemPhase, dKp, dKi, dSamplingTime, dFrequency,
                true, out dResponseGain, out dResponsePhase);
        }

        /// <summary>
        /// The open-loop gain (dB) and phase (degrees) at the frequency from the system's measured gain and phase.
        /// </summary>
        public void CalculateOpenLoopResponseFromSystemAndController(Double dSystemGain, Double dSystemPhase, Double dKp, Double dKi, Double dSamplingTime,
            Double dFrequency, ref Double dResponseGain, ref Double dResponsePhase)
        {
            MCLIB.TuningUtilsPrimitivesWrapper.calculateLoopResponseFromSystemAndController(dSystemGain, dSystemPhase, dKp, dKi, dSamplingTime, dFrequency,
                false, out dResponseGain, out dResponsePhase);
        }

        #endregion

        #region MARSHALING FUNCTIONS

        #endregion

        #region CONSTANTS

        #endregion

        #region CLASS INTERNAL DATA

        #endregion
    }

    /// <summary>
    /// Numbered 0 to 3 in list order, then 5 and 6; no member is 4.
    /// </summary>
    public enum ECommandSourcesManaged
    {
        Network = 0,
        AnalogInput,
        PWM,
        StepAndDirection,
        ElectronicGearing = 5,
        InternalGenerator = 6
    };

    public enum EUARTBaudRateManaged
    {
        BaudRate_115200bps = 0,
        BaudRate_9600bps
    };

    /// <summary>
    /// Virtual is 3, so no member is 2.
    /// </summary>
    public enum EDeviceTypeManaged
    {
        Serial = 0,
        CAN,
        Virtual = 3
    };

    /// <summary>
    /// Numbered 0 to 3 in list order.
    /// </summary>
    public enum ECommunicationInterfacesManaged
    {
        SerialUART = 0,
        USB,
        CAN,
        EtherCAT
    };

    /// <summary>
    /// Set out of list order. A member without a value counts on from the member before it, so
    /// PWMSignal is 7, Resolver 8, DigitalTachometer 12 and Panasonic 13, while AnalogSignal is 4
    /// though listed after AbsoluteEncoder at 5.
    /// </summary>
    public enum EFeedbacksManaged
    {
        DigitalEncoder = 0,
        DigitalHalls,
        AnalogHalls,
        AbsoluteEncoder = 5,
        AnalogSignal = 4,
        SinCos = 6,
        PWMSignal,
        Resolver,
        Tachometer = 20,
        Simulated = 11,
        DigitalTachometer,
        Panasonic
    };

    public struct PIDController
    {
        public Double dKp;
        public Double dKi;
        public Double dKd;

    };  
    
    /// <summary>
    /// Returned by GetPIControllerUsingCurrentLoopTuningDiscretePolePlacement, which fills both
    /// gains.
    /// </summary>
    public struct PIController
    {
        public Double dKp;
        public Double dKi;

    };  
    
    public struct VelocityLoopControlDriveValues
    {
        public UInt32 u16Kp;
        public UInt32 u16Ki;
    };

    public struct PositionLoopControlDriveValues
    {
        public UInt32 u16Kp;
        public UInt32 u16Ki;
        public UInt32 u16Kd;
    };

    /// <summary>
    /// Returned by GetCurrentLoopControlDriveValuesFromEMCLValues; the field types must match the
    /// out parameters of the native wrapper.
    /// </summary>
    public struct CurrentLoopControlDriveValues
    {
        public Byte u8Scale;
        public UInt16 u16Kp;
        public UInt16 u16Ki;
    };

    /// <summary>
    /// The positive values skip 2 and 5; the three negative members are OpenLoopScalar -1,
    /// OpenLoopVector -2 and Voltage -3.
    /// </summary>
    public enum EDriveModesManaged
    {
        ProfilePosition = 1,
        ProfileVelocity = 3,
        ProfileTorque = 4,
        Homing = 6,
        InterpolatedPosition = 7,
        CyclicSyncPosition = 8,
        CyclicSyncVelocity = 9,
        CyclicSyncTorque = 10,
        OpenLoopScalar = -1,
        OpenLoopVector = -2,
        /// <summary>
        /// Voltage mode (the oscillation motion), also negative and apart from the open-loop modes.
        /// </summary>
        Voltage = -3
    };

    /// <summary>
    /// RotaryVoiceCoil is 0x8000 (32768), and the four linear members count on from it as 0x8001 to
    /// 0x8004.
    /// </summary>
    public enum EMotorTypesManaged
    {
        SquirrelCageInduction = 7,
        Stepper = 9,
        RotaryBrushlessAC = 10,
        RotaryBrushlessDC = 11,
        RotaryBrushedDC = 13,
        RotaryVoiceCoil = 0x8000,
        LinearBrushlessAC,
        LinearBrushlessDC,
        LinearVoiceCoil,
        LinearBrushedDC
    }

    /// <summary>
    /// Numbered in list order: UINT8 is 0, INT64 is 7, VOID 8 and VISIBLESTRING 9.
    /// MapRegisterToEntry sends these numbers to the native side.
    /// </summary>
    public enum EDataSizeManaged
    {
        UINT8 = 0,
        UINT16,
        UINT32,
        UINT64,
        INT8,
        INT16,
        INT32,
        INT64,
        /// <summary>
        /// Objects without a numeric size (no data, or text), which the monitoring cannot record as numbers.
        /// </summary>
        VOID,
        VISIBLESTRING,
    };
    
    /// <summary>
    /// This has the same members and values as EDataSizeManaged up to INT64, but the two are separate types, so
    /// code must cast explicitly to move between them.
    /// </summary>
    public enum EDataTypeManaged
    {
        UINT8 = 0,
        UINT16,
        UINT32,
        UINT64,
        INT8,
        INT16,
        INT32,
        INT64,
    };

    /// <summary>
    /// An object's dictionary address in the same two parts that ReadObject and WriteObject take.
    /// </summary>
    public struct Address
    {
        public UInt32 index;
        public Byte subIndex;
    }

    /// <summary>
    /// MapRegisterToEntry reads all three parts of this struct.
    /// </summary>
    public struct Register
    {
        public Address address;
        public EDataSizeManaged dataSize;
    }

    /// <summary>
    /// Values 0 to 2, the same numbers as the other two test-type enums, but a distinct type.
    /// </summary>
    public enum EPositionAutoTuningTestTypeManaged
    {
        Identification = 0,
        Verification,
        AutoTuning
    };

    public enum EMultisinusTestTypeManaged
    {
        Identification = 0,
        Verification,
        AutoTuning
    };

    public enum EVelocityTuningTestTypeManaged
    {
        Identification = 0,
        Verification,
        AutoTuning
    };

    /// <summary>
    /// Numbered 0 to 16 in list order, so Connecting is 0, LoadingHexFile 7 and
    /// ExecutedDriveApplication 16.
    /// </summary>
    public enum EFirmwareLoaderStateManaged
    {
        Connecting = 0,
        Connected,
        StartingBootloaderMode,
        SynchronizingWithBootloader,
        SynchronizedWithBootloader,
        InitializingBootloader,
        InitializedBootloader,
        LoadingHexFile,
        LoadedHexFile,
        ErasingMemory,
        ErasedMemory,
        WritingMemory,
        WrittenMemory,
        VerifyingChecksum,
        VerifiedChecksum,
        ExecutingDriveApplication,
        ExecutedDriveApplication
    };

    /// <summary>
    /// Numbered in list order; Unknown is 8, after the eight states 0 to 7.
    /// </summary>
    public enum EStateMachineStatusManaged
    {
        NotReadyToSwitchOn = 0,
        SwitchOnDisabled,
        ReadyToSwitchOn,
        SwitchOn,
        OperationEnabled,
        QuickStopActive,
        FaultReactionActive,
        Fault,
        Unknown
    };

    /// <summary>
    /// Numbered 0 to 7 in list order.
    /// </summary>
    public enum EStateMachineCommandManaged
    {
        Shutdown = 0,
        SwitchOn,
        SwitchOnAndEnableOperation,
        DisableVoltage,
        QuickStop,
        DisableOperation,
        EnableOperation,
        FaultReset
    };

    /// <summary>
    /// No member is 1; BaudRate_500k is 2 and the rest count on: 250k is 3, 125k is 4, 100k is 5
    /// and 50k is 6.
    /// </summary>
    public enum EBaudRateManaged
    {
        BaudRate_1M = 0,
        BaudRate_500k = 2,
        BaudRate_250k,
        BaudRate_125k,
        BaudRate_100k,
        BaudRate_50k
    };

    /// <summary>
    /// Channel.NodeGet switches on these numbers to choose which INode subclass to build.
    /// </summary>
    public enum ENodeTypeManaged
    {
        Serial = 0,
        CAN,
        ECAT,
        Virtual
    };

    /// <summary>
    /// Numbered in list order from DriverNotDefined at 0 to CANVector at 6.
    /// </summary>
    public enum EDriverTypeManaged
    {
        DriverNotDefined = 0,
        SerialRS232,

        // Support for PC CAN inner devices.
        CANKvaser,
        CANPeak,
        CANIXXAT,
        CANLawicel,
        CANVector
    };  

    /// <summary>
    /// WaitingTrigger (2) is listed after FillingEntries (3); the State property casts by number,
    /// so the list order has no effect.
    /// </summary>
    public enum EMonitoringStateManaged
    {
        IDLE = 0,
        Preparing,
        FillingEntries = 3,
        WaitingTrigger = 2,
        CollectingData = 4,
        /// <summary>
        /// The acquisition has ended and its samples can be read; IDLE is the state before a run and after Stop.
        /// </summary>
        Complete = 5
    };  
    
    /// <summary>
    /// Filled field by field by Device.DeviceInfoGet through out arguments.
    /// </summary>
    public struct sDeviceInfo
    {
        public string strDriverVersion;
        public string strFriendlyName;
        public string strHardwareID;
        public string strManufacturer;
    };

}
