using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using MCLIB;

namespace MCLIB_NET
{
    /// <summary>
    /// This is a plain value struct, so copies are independent. Index, subindex and value are laid
    /// out in declaration order.
    /// </summary>
    public struct tProposedObjectManaged
    {
        public UInt32 u32ObjectIndex;
        public byte u8ObjectSubindex;
        public Int64 i64ObjectValue;
    };

    public class FeedbackPolarityTest : IObjectsTest
    {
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
        /// The native object arrives as an ITest pointer and is reinterpreted as the concrete test
        /// type. The caller must pass a pointer that really refers to a native
        /// FeedbackPolarityTest, because the cast is not checked.
        /// </summary>
        internal unsafe FeedbackPolarityTest(MCLIB.ITest** digitalEncoderPolarityTest):
            base(digitalEncoderPolarityTest)
        {
            Boolean success = false;

            try
            {
            _feedbackPolarityTest = (MCLIB.FeedbackPolarityTest *) *digitalEncoderPolarityTest;
            
            success = true;
            }
            finally
            {
            // If the cast step throws, the base part built by base(...) is disposed so a
            // half-built wrapper keeps nothing alive. The success flag is set last for this
            // reason.
            if(!success)
            {
                base.Dispose(true);
            }
            }
        }

        #endregion

        #region GET/SET VALUES

        public  Int16 PairPoles
        {
            get
            {
            unsafe{
                // The native pair-pole count is narrowed to a short by the cast. A value outside
                // the Int16 range would not fit.
                return (short) MCLIBPrivateInterface.ITest_GetFeedbackPolarityTestPairPoles(_feedbackPolarityTest);
            }
            }
        }
        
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
        
        public  EFeedbacksManaged Feedback
        {
            get
            {
            unsafe{
                // The value is cast without a range check. A native code that has no entry in
                // EFeedbacksManaged still comes back as a number.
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

        internal unsafe PowerSupplyCheckTest(MCLIB.ITest** powerSupplyCheckTest):
            base(powerSupplyCheckTest)
        {
            Boolean success = false;

            try
            {
            _powerSupplyCheckTest = (MCLIB.PowerSupplyCheckTest *) *powerSupplyCheckTest;
            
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

        #endregion

        #region MARSHALING FUNCTIONS

        #endregion

        #region CONSTANTS

        #endregion

        #region CLASS INTERNAL DATA

        #endregion
    }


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
        /// The two flags are marshalled as one-byte booleans (U1) to match the native bool
        /// parameters. The native library decides what happens when both or neither flag is set.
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
        private unsafe MCLIB.Monitoring* _monitoring;
        #region CONSTRUCITON AND DESTRUCTION

        #endregion

        #region GET/SET VALUES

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
        /// This holds GCHandles keyed by a number. CloseAllGCHandle frees them on dispose, so every
        /// handle added here must stay in the map until then.
        /// </summary>
        internal Dictionary<UInt32, GCHandle>  _dGCHandles;

        /// <summary>
        /// The wrapper only copies the native pointer. This class never creates or deletes the
        /// native Monitoring object.
        /// </summary>
        internal unsafe Monitoring(MCLIB.Monitoring** monitoring)
        {
            _monitoring = (MCLIB.Monitoring *)* monitoring;
            _dGCHandles = new Dictionary<UInt32, GCHandle>();
        }

        private void DestructorLogic()
        {
            CloseAllGCHandle();
        }
        #endregion

        #region GET/SET VALUES
        /// <summary>
        /// Both getters and setters pass straight through to the native object, so units and valid
        /// ranges are the ones the native library enforces.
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
        /// This is read-only and comes from the native side. The product of Duration and
        /// SamplingRate would need to fit within it, if the native library enforces such a limit.
        /// </summary>
        public unsafe UInt16 MaxNumberOfSamplesPerChannel
        {
            get
            {
                return MCLIBPrivateInterface.Monitoring_GetMaxNumberOfSamplesPerChannel( _monitoring);;
            }
        }
        public unsafe EMonitoringStateManaged State
        {
            get
            {
                return (EMonitoringStateManaged) MCLIBPrivateInterface.Monitoring_GetState( _monitoring);;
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

        #region DISPOSE

        /// <summary>
        /// HandleProcessCorruptedStateExceptions lets this method catch corrupted-state exceptions
        /// raised by native code. No catch block is present, so none is caught here.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
        {
            // Both branches do the same thing: CloseAllGCHandle runs whether this is called from
            // Dispose or from a finalizer.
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
            Dispose(true);
            // Dispose(true) runs before SuppressFinalize, so the finalizer is only cancelled once
            // cleanup has finished.
            GC.SuppressFinalize(this);
        }

        #endregion

    }

    public abstract partial class INode : IDisposable
    {
        /// <summary>
        /// The test, monitoring and actuator wrappers below are only returned by their properties.
        /// Nothing in the code shown assigns them, so the properties can return null.
        /// </summary>
        private unsafe MCLIB.INode* _iNode;
        private DriveCapabilities _driveCapabilities;
        private MotionController _motionController;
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

        internal Dictionary<UInt32, GCHandle>  _dGCHandles;
        /// <summary>
        /// isReadOperation is marshalled as a one-byte bool to match the native callback signature.
        /// Changing any parameter type breaks the native call.
        /// </summary>
        public delegate void NodeEventHandlerDelegate(Byte u8NodeID, UInt32 u32Index, Byte u8SubIndex, UInt32 dwObjSize, Int64 i64Data, [MarshalAs(UnmanagedType.U1)]Boolean isReadOperation);

        public abstract ENodeTypeManaged NodeTypeGet();

        private void DestructorLogic()
        {
            CloseAllGCHandle();
        }
        #endregion

        #region GET/SET VALUES
        public unsafe Byte u8NodeID
        {
            get
            {
                return MCLIBPrivateInterface.Node_u8NodeIDGet( _iNode);;
            }
        }
        public DriveCapabilities DriveCapabilities
        {
            get
            {
                return _driveCapabilities;
            }
        }

        public MotionController MotionController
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

        public unsafe void SetCommunicationTimeout(UInt32 u32CommunicationTimeout)
        {
            // The node pointer is reinterpreted as CommunicationDelegate, so the native INode must
            // begin with or derive from that base for this call to work.
            MCLIBPrivateInterface.Device_SetCommunicationTimeout( (MCLIB.CommunicationDelegate*) _iNode, u32CommunicationTimeout);;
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
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

    }

    public class ECATNode : INode
    {
        private unsafe MCLIB.ECATNode* _ecatNode;

        /// <summary>
        /// This follows the same pattern as the test wrappers: the base is disposed if the cast
        /// step fails. The concrete pointer aliases the INode pointer that base(...) receives.
        /// </summary>
        internal unsafe ECATNode(MCLIB.INode** ecatNode):
            base(ecatNode)
        {
            Boolean success = false;

            try
            {
            _ecatNode = (MCLIB.ECATNode *) *ecatNode;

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
            return ENodeTypeManaged.ECAT;
        }
    }

    public partial class Channel: IDisposable
    {
        private unsafe MCLIB.IChannel* _iChannel;
        #region CONSTRUCITON AND DESTRUCTION

        #endregion

        #region GET/SET VALUES

        public delegate void ChannelEventHandlerDelegate(UInt32 u32ChannelID, UInt32 u32OwnerDeviceID);

        #endregion

        #region PROCEDURES

        #endregion

        #region MARSHALING FUNCTIONS

        #endregion

        #region CONSTANTS

        #endregion

        #region CLASS INTERNAL DATA

        private Dictionary<UInt32, GCHandle> _dGCHandles;

        /// <summary>
        /// The wrapper stores the native channel pointer without owning it, and sets up a separate
        /// handle map for this channel's callbacks.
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
        public unsafe EBaudRateManaged u32BaudRate
        {
            get
            {
                return (EBaudRateManaged) MCLIBPrivateInterface.Channel_GetBaudRate( _iChannel);;
            }
        }
        /// <summary>
        /// Despite the u8 prefix, this returns a UInt32 taken from the interface ID.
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
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

    }

    public class Device
    {
        private unsafe MCLIB.IDevice* _iDevice;

        internal unsafe Device(MCLIB.IDevice** iDevice)
        {
            _iDevice = (MCLIB.IDevice *)* iDevice;
        }
    }

    public class MCLIB_NET
    {
        /// <summary>
        /// The private copy constructor always throws, and the private default constructor means
        /// the only instance is the static one below.
        /// </summary>
        private MCLIB_NET(MCLIB_NET other) { throw new InvalidOperationException("MCLIB_NET cannot be copy-constructed"); }
        private MCLIB_NET() { }

        /// <summary>
        /// This is created by the static initializer, so the singleton is built once per AppDomain
        /// and is safe to read from any thread.
        /// </summary>
        private static readonly MCLIB_NET _instance = new MCLIB_NET();

        public static MCLIB_NET Instance
        {
            get { return _instance; }
        }

        #region CONSTRUCITON AND DESTRUCTION

        #endregion

        #region GET/SET VALUES

        public delegate void FirmwareLoaderStateEventHandlerDelegate(EFirmwareLoaderStateManaged eFirmwareLoaderStateManaged);

        #endregion

        #region PROCEDURES

        /// <summary>
        /// The flag is one-byte marshalled to match the native bool. It changes global library
        /// state, not a single node.
        /// </summary>
        public void SetVirtualNodeEnable([MarshalAs(UnmanagedType.U1)] Boolean isVirtualNodeEnabled)
        {
            MCLIBPrivateInterface.MCLIB_SetVirtualNodeEnable(isVirtualNodeEnabled);
        }

        /// <summary>
        /// The return value and each mustCheck flag are one-byte booleans. When a flag is false,
        /// the required value paired with it is passed but whether it is ignored is up to the
        /// native check.
        /// </summary>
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

        #endregion
    }

    public class CANNode : INode
    {
        private unsafe MCLIB.CANNode* _canNode;

        internal unsafe CANNode(MCLIB.INode** canNode):
            base(canNode)
        {
            Boolean success = false;

            try
            {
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

    public class SerialNode : INode
    {
        private unsafe MCLIB.SerialNode* _serialNode;

        internal unsafe SerialNode(MCLIB.INode** serialNode):
            base(serialNode)
        {
            Boolean success = false;

            try
            {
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


    public class VirtualNode : INode
    {
        private unsafe MCLIB.VirtualNode* _virtualNode;

        internal unsafe VirtualNode(MCLIB.INode** virtualNode):
            base(virtualNode)
        {
            Boolean success = false;

            try
            {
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
        /// <summary>
        /// Init and ClearAllRegisters act only on the simulated node's native state.
        /// </summary>
        public unsafe void Init()
        {
            MCLIBPrivateInterface.VirtualNode_Init(_virtualNode);
        }

        public unsafe void ClearAllRegisters()
        {
            MCLIBPrivateInterface.VirtualNode_ClearAllRegisters(_virtualNode);
        }
    }

    public class TuningUtils
    {
        private TuningUtils(TuningUtils other) { throw new InvalidOperationException("TuningUtils cannot be copy-constructed"); }
        private TuningUtils() { }
        /// <summary>
        /// As with MCLIB_NET, this is a single static instance. The private copy constructor always
        /// throws.
        /// </summary>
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

        #endregion

        #region MARSHALING FUNCTIONS

        #endregion

        #region CONSTANTS

        #endregion

        #region CLASS INTERNAL DATA

        #endregion
    }

    public enum ECommandSourcesManaged
    {
        Network = 0,
        AnalogInput,
        PWM,
        StepAndDirection,
        /// <summary>
        /// Value 4 is skipped, so ElectronicGearing and InternalGenerator carry explicit numbers.
        /// AnalogInput, PWM and StepAndDirection are 1 to 3.
        /// </summary>
        ElectronicGearing = 5,
        InternalGenerator = 6
    };

    public enum EUARTBaudRateManaged
    {
        BaudRate_115200bps = 0,
        BaudRate_9600bps
    };

    public enum EDeviceTypeManaged
    {
        Serial = 0,
        CAN,
        /// <summary>
        /// Value 2 is skipped here, while ENodeTypeManaged uses 2 for ECAT and 3 for Virtual. The
        /// two enums are not interchangeable by cast for every entry.
        /// </summary>
        Virtual = 3
    };

    public enum ECommunicationInterfacesManaged
    {
        SerialUART = 0,
        USB,
        CAN,
        EtherCAT
    };

    public enum EFeedbacksManaged
    {
        DigitalEncoder = 0,
        DigitalHalls,
        AnalogHalls,
        AbsoluteEncoder = 5,
        /// <summary>
        /// Values are not in source order: AnalogSignal is 4 and AbsoluteEncoder is 5, so an
        /// implicit successor takes the value of the entry just before it, not its position in the
        /// list. Keep every number matched to the native feedback codes, because Feedback casts the
        /// native value straight to this type.
        /// </summary>
        AnalogSignal = 4,
        SinCos = 6,
        PWMSignal,
        Resolver,
        /// <summary>
        /// Tachometer is 20 and Simulated is 11, so DigitalTachometer is 12 and Panasonic is 13.
        /// PWMSignal and Resolver follow SinCos as 7 and 8. Inserting an entry without an explicit
        /// value shifts every implicit one after it.
        /// </summary>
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
    
    public struct PIController
    {
        public Double dKp;
        public Double dKi;

    };  
    
    public struct VelocityLoopControlDriveValues
    {
        /// <summary>
        /// These fields are named u16 but declared UInt32. Their width must match the native struct
        /// layout, not the name.
        /// </summary>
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
    /// The field order (scale, Kp, Ki) fixes the sequential layout. Do not reorder if the struct
    /// crosses into native code.
    /// </summary>
    public struct CurrentLoopControlDriveValues
    {
        public Byte u8Scale;
        public UInt16 u16Kp;
        public UInt16 u16Ki;
    };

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
        /// <summary>
        /// The open-loop modes are negative so they cannot clash with the positive profile and
        /// cyclic mode numbers.
        /// </summary>
        OpenLoopScalar = -1,
        OpenLoopVector = -2
    };

    public enum EMotorTypesManaged
    {
        SquirrelCageInduction = 7,
        Stepper = 9,
        RotaryBrushlessAC = 10,
        RotaryBrushlessDC = 11,
        RotaryBrushedDC = 13,
        /// <summary>
        /// From 0x8000 the linear types count up implicitly: LinearBrushlessAC is 0x8001 and
        /// LinearBrushedDC is 0x8004.
        /// </summary>
        RotaryVoiceCoil = 0x8000,
        LinearBrushlessAC,
        LinearBrushlessDC,
        LinearVoiceCoil,
        LinearBrushedDC
    }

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
    };
    
    /// <summary>
    /// This has the same members and values as EDataSizeManaged, but the two are separate types, so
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

    public struct Address
    {
        public UInt32 index;
        public Byte subIndex;
    }

    public struct Register
    {
        public Address address;
        public EDataSizeManaged dataSize;
    }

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

    public enum EBaudRateManaged
    {
        BaudRate_1M = 0,
        /// <summary>
        /// Value 1 is skipped: BaudRate_1M is 0 and BaudRate_500k is 2, so the later rates are 3, 4
        /// and 5. u32BaudRate casts the native value directly, so a native 1 comes back as an
        /// unnamed enum value.
        /// </summary>
        BaudRate_500k = 2,
        BaudRate_250k,
        BaudRate_125k,
        BaudRate_100k,
        BaudRate_50k
    };

    public enum ENodeTypeManaged
    {
        Serial = 0,
        CAN,
        ECAT,
        Virtual
    };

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

    public enum EMonitoringStateManaged
    {
        IDLE = 0,
        Preparing,
        FillingEntries = 3,
        /// <summary>
        /// WaitingTrigger (2) comes before FillingEntries (3) in value even though it is listed
        /// after it. State casts the native value directly, so these numbers must match the native
        /// enum, not the order in which they are read.
        /// </summary>
        WaitingTrigger = 2,
        CollectingData = 4
    };  
    
    public struct sDeviceInfo
    {
        public string strDriverVersion;
        public string strFriendlyName;
        public string strHardwareID;
        public string strManufacturer;
    };

}
