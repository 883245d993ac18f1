// Stand-in for the native MCLIB library: its flat entry points (library, device, channel, node, monitoring),
// answered by the simulated drive.
using System;
using System.Collections.Generic;

namespace MCLIB
{
    internal static unsafe class Sim
    {
        internal static SimNode Node(void* p) { return SimHandle.Get<SimNode>(p); }
        internal static SimTest Test(void* p) { return SimHandle.Get<SimTest>(p); }
        internal static SimMonitoring Monitoring(void* p) { return SimHandle.Get<SimMonitoring>(p); }
        internal static SimTF TF(void* p) { return SimHandle.Get<SimTF>(p); }
        internal static SimChannel Channel(void* p) { return SimHandle.Get<SimChannel>(p); }
    }

    public static unsafe class MCLIBPrivateInterface
    {
        #region Library

        public static void MCLIB_SetVirtualNodeEnable(bool enabled) { SimBus.VirtualNodeEnabled = enabled; }

        /// <summary>The revision holds the version (bits 0-15), branch (16-23), branch version (24-27) and feature (28-31).</summary>
        public static bool MCLIB_IsValidVersion(UInt32 productCode, UInt32 requiredProductCode, UInt32 revisionNumber, UInt16 requiredVersionNumber,
            bool mustCheckBranch, Byte requiredBranch, bool mustCheckBranchVersion, Byte requiredBranchVersion, bool mustCheckFeature, Byte requiredFeature)
        {
            return productCode == requiredProductCode && (revisionNumber & 0xFFFF) >= requiredVersionNumber
                && (!mustCheckBranch || ((revisionNumber >> 16) & 0xFF) == requiredBranch)
                && (!mustCheckBranchVersion || ((revisionNumber >> 24) & 0x0F) >= requiredBranchVersion)
                && (!mustCheckFeature || ((revisionNumber >> 28) & 0x0F) == requiredFeature);
        }

        public static void MCLIB_ScanDevices() { SimBus.Scan(); }
        public static UInt32 MCLIB_GetDevicesCount() { return SimBus.Device == null ? 0u : 1u; }
        public static IDevice* MCLIB_GetDevice(UInt32 u32Position) { return SimBus.Device.Ptr<IDevice>(); }

        #endregion

        #region Device and channel

        public static void Device_GetInfo(IDevice* p, out String strDriverVersion, out String strFriendlyName, out String strHardwareID, out String strManufacturer)
        {
            strDriverVersion = SimDevice.DRIVER_VERSION;
            strFriendlyName = SimDevice.FRIENDLY_NAME;
            strHardwareID = SimDevice.HARDWARE_ID;
            strManufacturer = SimDevice.MANUFACTURER;
        }

        public static UInt32 Device_GetChannelsCount(IDevice* p) { return 1; }
        public static IChannel* Device_GetChannel(IDevice* p, UInt32 u32Position) { return SimHandle.Get<SimDevice>(p).Channel.Ptr<IChannel>(); }
        public static void Device_SetCommunicationTimeout(CommunicationDelegate* p, UInt32 ms) { Sim.Node(p).CommunicationTimeout = ms; }

        public static UInt32 Interface_u8InterfaceIDGet(IChannel* p) { return 0; }
        public static Int32 Channel_GetBaudRate(IChannel* p) { return 0; }
        public static UInt32 Channel_GetNodesCount(IChannel* p) { return (UInt32)Sim.Channel(p).Nodes.Count; }
        public static INode* Channel_GetNode(IChannel* p, UInt32 u32Position) { return Sim.Channel(p).Nodes[(Int32)u32Position].Ptr<INode>(); }

        public static INode* Channel_GetNodeByID(IChannel* p, Byte u8NodeID)
        {
            SimNode node = Sim.Channel(p).NodeByID(u8NodeID);
            return node == null ? null : node.Ptr<INode>();
        }

        #endregion

        #region Node

        public static Byte Node_u8NodeIDGet(INode* p) { return Sim.Node(p).NodeID; }
        public static Int32 Node_GetType(INode* p) { return Sim.Node(p).IsVirtual ? 3 : 1; }
        public static ITest* Node_GetTest(INode* p, ETestType eTestType) { return Sim.Node(p).Tests[eTestType].Ptr<ITest>(); }
        public static Monitoring* Node_GetMonitoring(INode* p) { return Sim.Node(p).Monitoring.Ptr<Monitoring>(); }
        public static DriveCapabilities* Node_GetDriveCapabilities(INode* p) { return (DriveCapabilities*)p; }
        public static MotionController* Node_GetMotionController(INode* p) { return (MotionController*)p; }
        public static Actuator* Node_GetActuator(INode* p) { return (Actuator*)p; }

        public static UInt32 Node_ReadObject(INode* p, UInt32 u32Index, Byte u8SubIndex, out Int64 i64Data)
        {
            String text;
            return Sim.Node(p).Read(u32Index, u8SubIndex, false, out i64Data, out text);
        }

        public static UInt32 Node_ReadStringObject(INode* p, UInt32 u32Index, Byte u8SubIndex, out String strData)
        {
            Int64 value;
            return Sim.Node(p).Read(u32Index, u8SubIndex, true, out value, out strData);
        }

        public static UInt32 Node_WriteObject(INode* p, UInt32 u32Index, Byte u8SubIndex, UInt32 dwObjSize, Int64 i64Data)
        {
            return Sim.Node(p).Write(u32Index, u8SubIndex, dwObjSize, i64Data);
        }

        public static UInt32 Node_AttachEventHandler(INode* p, NodeEventCallback callback) { return Sim.Node(p).AttachEvent(callback); }
        public static void Node_DetachEventHandler(INode* p, UInt32 u32CallbackID) { Sim.Node(p).DetachEvent(u32CallbackID); }

        public static void VirtualNode_Init(VirtualNode* p) { Sim.Node(p).Init(); }
        public static void VirtualNode_ClearAllRegisters(VirtualNode* p) { Sim.Node(p).ClearAllRegisters(); }

        #endregion

        #region Monitoring

        public static Double Monitoring_GetDuration(Monitoring* p) { return Sim.Monitoring(p).Duration; }
        public static void Monitoring_SetDuration(Monitoring* p, Double v) { Sim.Monitoring(p).Duration = v; }
        public static UInt16 Monitoring_GetSamplingRate(Monitoring* p) { return Sim.Monitoring(p).SamplingRate; }
        public static void Monitoring_SetSamplingRate(Monitoring* p, UInt16 v) { Sim.Monitoring(p).SamplingRate = v; }
        public static Double Monitoring_GetTriggerDelay(Monitoring* p) { return Sim.Monitoring(p).TriggerDelay; }
        public static void Monitoring_SetTriggerDelay(Monitoring* p, Double v) { Sim.Monitoring(p).TriggerDelay = v; }
        public static UInt16 Monitoring_GetMaxNumberOfSamplesPerChannel(Monitoring* p) { return Sim.Monitoring(p).MaxSamplesPerChannel; }
        public static Int32 Monitoring_GetState(Monitoring* p) { return (Int32)Sim.Monitoring(p).State; }
        public static void Monitoring_Init(Monitoring* p) { Sim.Monitoring(p).Init(); }
        public static void Monitoring_RunAsync(Monitoring* p) { Sim.Monitoring(p).RunAsync(); }
        public static void Monitoring_Stop(Monitoring* p) { Sim.Monitoring(p).Stop(); }

        public static void Monitoring_MapRegisterToEntry(Monitoring* p, Byte u8Entry, UInt32 u32Index, Byte u8SubIndex, Int32 i32DataSize)
        {
            Sim.Monitoring(p).Map(u8Entry, u32Index, u8SubIndex, i32DataSize);
        }

        public static void Monitoring_UnmapRegisterFromEntry(Monitoring* p, Byte u8Entry) { Sim.Monitoring(p).Unmap(u8Entry); }
        public static void Monitoring_SetNumberOfSamplesForEntry(Monitoring* p, Byte u8Entry, UInt16 u16Samples) { Sim.Monitoring(p).SetSamples(u8Entry, u16Samples); }
        public static void Monitoring_SetEnableForEntry(Monitoring* p, Byte u8Entry, bool isEnabled) { Sim.Monitoring(p).SetEnable(u8Entry, isEnabled); }
        public static List<Double> Monitoring_GetTimeValues(Monitoring* p) { return Sim.Monitoring(p).TimeValues(); }
        public static List<Int32> Monitoring_GetSamplesForEntry(Monitoring* p, Byte u8Entry) { return Sim.Monitoring(p).Samples(u8Entry); }
        public static void Monitoring_AttachNewSamplesCollectedCallback(Monitoring* p, EventCallback callback) { Sim.Monitoring(p).SamplesCallback = callback; }

        #endregion

        #region Tests

        public static UInt16 ITest_GetFeedbackPolarityTestPairPoles(FeedbackPolarityTest* p) { return (UInt16)Sim.Test(p).PairPoles; }
        public static Int16 ITest_GetFeedbackPolarityTestTargetTorque(FeedbackPolarityTest* p) { return Sim.Test(p).TargetTorque; }
        public static void ITest_SetFeedbackPolarityTestTargetTorque(FeedbackPolarityTest* p, Int16 v) { Sim.Test(p).TargetTorque = v; }
        public static Int32 ITest_GetFeedbackPolarityTestFeedback(FeedbackPolarityTest* p) { return 0; }

        public static void ITest_SetSystemPolarityCheckControlVariable(SystemPolarityCheckTest* p, bool isVelocityCheck, bool isTorqueCheck)
        {
            Sim.Test(p).Settings["VelocityCheck"] = isVelocityCheck ? 1 : 0;
            Sim.Test(p).Settings["TorqueCheck"] = isTorqueCheck ? 1 : 0;
        }

        #endregion
    }
}
