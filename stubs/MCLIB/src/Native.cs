// Stand-in for the native MCLIB library (the drive library MCLIBNET wraps): the native object types MCLIBNET points at,
// the callback types and the handle registry. Each native object is a small unmanaged block (its id) whose
// address maps to a managed simulator object, so the pointers MCLIBNET keeps stay valid.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace MCLIB
{
    public struct Actuator { int h; } public struct Bode { int h; } public struct CANNode { int h; }
    public struct CalibrateReferenceSensorTest { int h; } public struct CommunicationDelegate { int h; }
    public struct DigitalHallsTest { int h; } public struct DriveCapabilities { int h; } public struct ECATNode { int h; }
    public struct ElectricalVerificationTest { int h; } public struct EncoderPolarityTest { int h; }
    public struct FeedbackPolarityTest { int h; } public struct IChannel { int h; } public struct IDevice { int h; }
    public struct INode { int h; } public struct IObjectsTest { int h; } public struct ITest { int h; }
    public struct IdentificationElectricalTest { int h; } public struct IdentificationMechanicalTest { int h; }
    public struct Monitoring { int h; } public struct MotionController { int h; }
    public struct OnlineIdentificationMultisinusTest { int h; } public struct PositionAutoTuningTest { int h; }
    public struct PositionTuningTest { int h; } public struct PowerSupplyCheckTest { int h; }
    public struct ResolverCommutationTest { int h; } public struct SerialNode { int h; }
    public struct SinCosCalibrationTest { int h; } public struct StateMachine { int h; }
    public struct SystemPolarityCheckTest { int h; } public struct TorqueTuningTest { int h; }
    public struct TransferFunction { int h; } public struct VelocityAutoTuningTest { int h; }
    public struct VelocityTuningTest { int h; } public struct VirtualNode { int h; }

    public enum EMultisinusTestType { Identification = 0, Verification, AutoTuning }

    /// <summary>The tests a node offers (Node_GetTest).</summary>
    public enum ETestType
    {
        DigitalHalls, EncoderPolarity, SinCosCalibration, ResolverCommutation, OnlineIdentificationMultisinus,
        TorqueTuning, PositionTuning, PositionAutoTuning, VelocityTuning, VelocityAutoTuning, IdentificationMechanical,
        IdentificationElectrical, ElectricalVerification, SystemPolarityCheck, PowerSupplyCheck, FeedbackPolarity,
        CalibrateReferenceSensor
    }

    public delegate void NodeEventCallback(Byte u8NodeID, UInt32 u32Index, Byte u8SubIndex, UInt32 dwObjSize, Int64 i64Data, Boolean isReadOperation);
    public delegate void TestStatusCallback(UInt32 u32NewTestStatus);
    public delegate void EventCallback();
    public delegate void SinCosDataCallback(Int16 i16Sinus, Int16 i16Cosinus);
    public delegate void SinCosIdealCallback(Double dAmplitude, Double dOffset);
    public delegate void SinCosEstimatedCallback(Double dSinusGain, Double dCosinusGain, Double dSinusOffset, Double dCosinusOffset);

    /// <summary>A simulator object reachable from a native pointer.</summary>
    internal abstract class SimHandle
    {
        private static readonly Dictionary<IntPtr, SimHandle> _objects = new Dictionary<IntPtr, SimHandle>();
        internal readonly IntPtr Handle;

        protected unsafe SimHandle()
        {
            Handle = Marshal.AllocHGlobal(sizeof(int));
            lock (_objects)
            {
                *(int*)Handle = _objects.Count + 1;
                _objects[Handle] = this;
            }
        }

        internal static unsafe T Get<T>(void* p) where T : SimHandle
        {
            lock (_objects) { return (T)_objects[(IntPtr)p]; }
        }

        internal unsafe T* Ptr<T>() where T : unmanaged { return (T*)Handle; }
    }
}
