using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using MCLIB_NET;
using MCLocalization.Resources;

namespace MCManager.Models
{
    /// <summary>
    /// The drive's objects read from and written to the drive through MCLIB_NET. Value is the working
    /// value, SyncValue the value last read from or written to the drive; numbers read from the
    /// drive are written "0x.." in hex with the object's size. A drive opened from a file has no
    /// node, so every network call fails for it.
    /// </summary>
    public partial class MotionController
    {
        private const UInt32 ABORT_NO_OBJECT = 0x06020000;
        private const UInt32 ABORT_NO_ANSWER = 0x05040000;
        private const String STORE_ALL_SAVE = "0x65766173";
        private readonly List<Tuple<UInt32, INode.NodeEventHandlerDelegate, INode.NodeEventHandlerDelegate>> _eventReaders =
            new List<Tuple<UInt32, INode.NodeEventHandlerDelegate, INode.NodeEventHandlerDelegate>>();

        /// <summary>
        /// True while the drive does not answer (node gone or connection lost).
        /// </summary>
        public bool ConnectionLost { get; private set; }

        #region Node
        /// <summary>
        /// The drive's node on the network; null when it is gone from the channel.
        /// </summary>
        private INode GetNode()
        {
            if (OnlineInfo == null || OnlineInfo.Device == null)
            {
                throw new Exception(Name + " is not connected to a drive.");
            }
            return OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(OnlineInfo.NodeID);
        }

        private UInt32 Transfer(Func<INode, UInt32> transfer)
        {
            INode node = GetNode();
            UInt32 u32Result = node == null ? ABORT_NO_ANSWER : transfer(node);
            ConnectionLost = u32Result == ABORT_NO_ANSWER;
            return u32Result;
        }

        private static String GetIOErrorText(String sOperation, MCObject obj, UInt32 u32AbortCode)
        {
            return ErrorManager.GetFormattedErrorMessage(String.Format(CultureInfo.InvariantCulture, "Unable to {0} {1} ({2}:{3}): 0x{4:X8}",
                sOperation, obj.Name, obj.Index, obj.SubIndex, u32AbortCode));
        }

        private static String FormatValue(Int64 i64Data, DataTypeValue eDataType)
        {
            int iSize = MCObject.GetByteSize(eDataType);
            UInt64 u64Bits = iSize == 0 || iSize >= 8 ? unchecked((UInt64)i64Data) : unchecked((UInt64)i64Data) & ((1UL << (iSize * 8)) - 1);
            return "0x" + u64Bits.ToString("X" + Math.Max(2, iSize * 2), CultureInfo.InvariantCulture);
        }
        #endregion

        #region Read and write
        /// <summary>
        /// Reads the object from the drive into its Value and SyncValue; throws with the drive's
        /// error otherwise.
        /// </summary>
        public MCObject readMCObjectFromNetwork(MCObject obj)
        {
            UInt32 u32Index = obj.Index.getNumericValueU32();
            Byte u8SubIndex = obj.SubIndex.getNumericValueU8();
            String sValue = null;
            UInt32 u32Result = Transfer(node =>
            {
                if (obj.DataType == DataTypeValue.VisibleString)
                {
                    return node.ReadStringObject(u32Index, u8SubIndex, out sValue);
                }
                Int64 i64Data;
                UInt32 u32Code = node.ReadObject(u32Index, u8SubIndex, out i64Data);
                sValue = FormatValue(i64Data, obj.DataType);
                return u32Code;
            });
            if (u32Result != 0)
            {
                throw new Exception(GetIOErrorText("read", obj, u32Result));
            }
            obj.Value = obj.SyncValue = sValue;
            return obj;
        }

        /// <summary>
        /// Writes the object's Value to the drive; SyncValue takes it when the drive accepts it.
        /// </summary>
        public void writeMCObjectToNetwork(MCObject obj)
        {
            UInt32 u32Index = obj.Index.getNumericValueU32();
            Byte u8SubIndex = obj.SubIndex.getNumericValueU8();
            Int64 i64Data = obj.DataType == DataTypeValue.VisibleString ? 0 : obj.Value.getNumericValue64();
            UInt32 u32Result = Transfer(node => node.WriteObject(u32Index, u8SubIndex, (UInt32)MCObject.GetByteSize(obj.DataType), i64Data));
            if (u32Result != 0)
            {
                throw new Exception(GetIOErrorText("write", obj, u32Result));
            }
            obj.SyncValue = obj.Value;
        }

        public MCObjectIOResult readMCObjectFromNetworkConfirmed(MCObject obj)
        {
            return Confirmed(obj, () => readMCObjectFromNetwork(obj));
        }

        /// <summary>
        /// Reads the drive's object at this index and sub-index; an object the drive is not known to
        /// have is an error.
        /// </summary>
        public MCObjectIOResult readMCObjectFromNetworkConfirmed(String sIndex, String sSubIndex)
        {
            MCObject obj = getObjectByIndex(sIndex, sSubIndex);
            return obj == null ? UnknownObject(sIndex, sSubIndex) : readMCObjectFromNetworkConfirmed(obj);
        }

        public MCObjectIOResult writeMCObjectToNetworkConfirmed(MCObject obj)
        {
            return Confirmed(obj, () => writeMCObjectToNetwork(obj));
        }

        /// <summary>
        /// Gives the drive's object at this index and sub-index the value and writes it.
        /// </summary>
        public MCObjectIOResult writeMCObjectToNetworkConfirmed(String sIndex, String sSubIndex, String sValue)
        {
            MCObject obj = getObjectByIndex(sIndex, sSubIndex);
            if (obj == null)
            {
                return UnknownObject(sIndex, sSubIndex);
            }
            obj.Value = sValue;
            return writeMCObjectToNetworkConfirmed(obj);
        }

        private static MCObjectIOResult Confirmed(MCObject obj, Action transfer)
        {
            try
            {
                transfer();
                return new MCObjectIOResult { ErrorFound = false, Object = obj };
            }
            catch (Exception e)
            {
                return new MCObjectIOResult { ErrorFound = true, Object = obj, ErrorInfo = new MCObjectIOErrorInfo(e.Message) };
            }
        }

        private static MCObjectIOResult UnknownObject(String sIndex, String sSubIndex)
        {
            MCObject obj = new MCObject { Index = sIndex, SubIndex = sSubIndex, Name = String.Empty };
            return new MCObjectIOResult { ErrorFound = true, Object = obj, ErrorInfo = new MCObjectIOErrorInfo(GetIOErrorText("find", obj, ABORT_NO_OBJECT)) };
        }
        #endregion

        #region Values known to be on the drive
        /// <summary>
        /// The drive's own object at obj's index and sub-index takes obj's value as held by the
        /// drive.
        /// </summary>
        public void setControllerNetworkValue(MCObject obj)
        {
            MCObject own = getObjectByIndex(obj.Index, obj.SubIndex);
            if (own != null)
            {
                own.Value = own.SyncValue = obj.Value;
            }
        }

        public List<MCObject> getObjectsfromIOResult(ObservableCollection<MCObjectIOResult> results)
        {
            return results.Where(r => !r.ErrorFound && r.Object != null).Select(r => r.Object).ToList();
        }

        public void setControllerNetworkValues(List<MCObject> objects)
        {
            foreach (MCObject obj in objects)
            {
                setControllerNetworkValue(obj);
            }
        }

        /// <summary>
        /// Stores the drive's parameters in its non-volatile memory ("save" to 0x1010:01).
        /// </summary>
        public void CommitParameters()
        {
            MCObject store = getObjectByIndex("0x1010", "0x01");
            store.Value = STORE_ALL_SAVE;
            writeMCObjectToNetwork(store);
        }
        #endregion

        #region Node events
        /// <summary>
        /// The handler is called on each read or write of this object on the drive.
        /// </summary>
        public void addEventReaderDelegate(MCObject obj, INode.NodeEventHandlerDelegate eventHandler)
        {
            UInt32 u32Address = GetAddress(obj.Index, obj.SubIndex);
            INode.NodeEventHandlerDelegate reader = (u8NodeID, u32Index, u8SubIndex, dwObjSize, i64Data, isReadOperation) =>
            {
                if (((u32Index << 8) | u8SubIndex) == u32Address)
                {
                    eventHandler(u8NodeID, u32Index, u8SubIndex, dwObjSize, i64Data, isReadOperation);
                }
            };
            GetNode().AttachNodeEventHandler(reader);
            lock (_eventReaders)
            {
                _eventReaders.Add(Tuple.Create(u32Address, eventHandler, reader));
            }
        }

        public void deleteEventReaderDelegate(MCObject obj, INode.NodeEventHandlerDelegate eventHandler)
        {
            UInt32 u32Address = GetAddress(obj.Index, obj.SubIndex);
            lock (_eventReaders)
            {
                foreach (var entry in _eventReaders.Where(e => e.Item1 == u32Address && e.Item2 == eventHandler).ToList())
                {
                    DetachEventReader(entry);
                }
            }
        }

        private void DetachEventReader(Tuple<UInt32, INode.NodeEventHandlerDelegate, INode.NodeEventHandlerDelegate> entry)
        {
            _eventReaders.Remove(entry);
            INode node = GetNode();
            if (node != null)
            {
                node.DetachNodeEventHandler(entry.Item3);
            }
        }

        /// <summary>
        /// Stops every handler given to addEventReaderDelegate (the drive is closed).
        /// </summary>
        internal void DetachEventReaders()
        {
            lock (_eventReaders)
            {
                foreach (var entry in _eventReaders.ToList())
                {
                    DetachEventReader(entry);
                }
            }
        }
        #endregion

        #region State machine (CiA 402)
        /// <summary>
        /// The drive's state from its statusword (0x6041).
        /// </summary>
        public EStateMachineStatusManaged getCurrentState()
        {
            UInt16 u16Status = readMCObjectFromNetwork(getObjectByIndex("0x6041", "0x00")).SyncValue.getNumericValueU16();
            switch (u16Status & 0x4F)
            {
                case 0x00: return EStateMachineStatusManaged.NotReadyToSwitchOn;
                case 0x40: return EStateMachineStatusManaged.SwitchOnDisabled;
                case 0x0F: return EStateMachineStatusManaged.FaultReactionActive;
                case 0x08: return EStateMachineStatusManaged.Fault;
            }
            switch (u16Status & 0x6F)
            {
                case 0x21: return EStateMachineStatusManaged.ReadyToSwitchOn;
                case 0x23: return EStateMachineStatusManaged.SwitchOn;
                case 0x27: return EStateMachineStatusManaged.OperationEnabled;
                case 0x07: return EStateMachineStatusManaged.QuickStopActive;
            }
            return EStateMachineStatusManaged.Unknown;
        }

        /// <summary>
        /// Takes the drive to the state through the controlword (0x6040); a fault is reset first
        /// (a drive in fault is already stopped for a quick stop).
        /// Waits for the state (a quick stop goes on by itself to Switch on disabled), within the
        /// user's state change timeout. The drive stops its profile move when the operation is
        /// disabled, so bStopImmediately changes nothing here.
        /// </summary>
        public void setStateMachine(EStateMachineStatusManaged eState, bool bStopImmediately = false)
        {
            EStateMachineStatusManaged eCurrent = getCurrentState();
            if (eCurrent == eState || (eCurrent == EStateMachineStatusManaged.Fault && eState == EStateMachineStatusManaged.QuickStopActive))
            {
                return;
            }
            List<UInt16> commands = new List<UInt16>();
            if (eCurrent == EStateMachineStatusManaged.Fault)
            {
                commands.AddRange(new UInt16[] { 0x00, 0x80 });
                eCurrent = EStateMachineStatusManaged.SwitchOnDisabled;
            }
            bool bDisabled = eCurrent == EStateMachineStatusManaged.SwitchOnDisabled || eCurrent == EStateMachineStatusManaged.NotReadyToSwitchOn;
            switch (eState)
            {
                case EStateMachineStatusManaged.SwitchOnDisabled: commands.Add(0x00); break;
                case EStateMachineStatusManaged.ReadyToSwitchOn: commands.Add(0x06); break;
                case EStateMachineStatusManaged.SwitchOn:
                    if (eCurrent != EStateMachineStatusManaged.OperationEnabled) commands.Add(0x06);
                    commands.Add(0x07);
                    break;
                case EStateMachineStatusManaged.OperationEnabled:
                    if (bDisabled) commands.Add(0x06);
                    commands.Add(0x0F);
                    break;
                case EStateMachineStatusManaged.QuickStopActive: commands.Add(0x02); break;
                default: throw new Exception(ResourceTexts.STATE_MACHINE_TRANSITION_NOT_IMPLEMENTED);
            }
            MCObject controlword = getObjectByIndex("0x6040", "0x00");
            foreach (UInt16 u16Command in commands)
            {
                controlword.Value = FormatValue(u16Command, controlword.DataType);
                writeMCObjectToNetwork(controlword);
            }
            if (eState == EStateMachineStatusManaged.QuickStopActive)
            {
                return;
            }
            Stopwatch watch = Stopwatch.StartNew();
            long lTimeout = Convert.ToInt64(ConfigurationManager.Instance.GetValue("ChangeStateMachineStatusTimeout1") ?? 1000u);
            while (getCurrentState() != eState)
            {
                if (watch.ElapsedMilliseconds > lTimeout)
                {
                    throw new Exception(ResourceTexts.STATE_MACHINE_UNABLE_TO_REACH_STATE);
                }
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Stops the motor's movement, and a running macro, in any state (halt, bit 8 of the
        /// controlword); the controlword's other bits are kept, so the state does not change.
        /// </summary>
        public void StopMovement()
        {
            MCObject controlword = readMCObjectFromNetwork(getObjectByIndex("0x6040", "0x00"));
            controlword.Value = FormatValue(controlword.Value.getNumericValueU16() | 0x0100, controlword.DataType);
            writeMCObjectToNetwork(controlword);
        }
        #endregion

        #region Faults
        /// <summary>
        /// Text of a fault code of the error history (0x1003) or the error code (0x603F); the
        /// upper 16 bits of a history entry are the drive's own information.
        /// </summary>
        public String GetErrorDescription(UInt32 u32ErrorCode)
        {
            UInt16 u16Code = (UInt16)(u32ErrorCode & 0xFFFF);
            String sKey;
            if (_faultTextKeys.TryGetValue(u16Code, out sKey))
            {
                return ResourceTexts.ResourceManager.GetString(sKey, ResourceTexts.Culture);
            }
            String sText;
            if (_faultTexts.TryGetValue(u16Code, out sText) || _faultTexts.TryGetValue((UInt16)(u16Code & 0xFF00), out sText)
                || _faultTexts.TryGetValue((UInt16)(u16Code & 0xF000), out sText))
            {
                return sText;
            }
            return "Unknown fault";
        }

        /// <summary>
        /// CiA 301/402 emergency codes that ResourceTexts has a text for.
        /// </summary>
        private static readonly Dictionary<UInt16, String> _faultTextKeys = new Dictionary<UInt16, String>
        {
            { 0x0000, "EMCYERRC_NO_ERROR" },
            { 0x3210, "EMCYERRC_VOLTAGE_INSIDE_THE_DEVICE_OVER" },
            { 0x3220, "EMCYERRC_VOLTAGE_INSIDE_THE_DEVICE_UNDER" },
            { 0x4200, "EMCYERRC_DRIVE_TEMPERATURE" },
            { 0x4210, "EMCYERRC_DRIVE_EXCESS_TEMPERATURE" },
            { 0x4220, "EMCYERRC_DRIVE_LOW_TEMPERATURE" },
            { 0x7121, "EMCYERRC_MOTOR_BLOCKED" },
            { 0x8110, "EMCYERRC_CAN_OVERRUN" },
            { 0x8120, "EMCYERRC_CAN_IN_ERROR_PASSIVE_MODE" },
            { 0x8130, "EMCYERRC_LIFEGUARD_ERROR_OR_HEARTBEAT_ERROR" },
            { 0x8140, "EMCYERRC_RECOVERED_FROM_BUSOFF" },
            { 0x8210, "EMCYERRC_PDO_NOT_PROCESSED_DUE_TO_LENGTH_ERROR" }
        };

        /// <summary>
        /// The other CiA 402 codes the drive raises, then the code groups (0xFF00, 0xN000).
        /// </summary>
        private static readonly Dictionary<UInt16, String> _faultTexts = new Dictionary<UInt16, String>
        {
            { 0x8611, "Following error" },
            { 0x2000, "Current" }, { 0x3000, "Voltage" }, { 0x4000, "Temperature" }, { 0x5000, "Device hardware" },
            { 0x6000, "Device software" }, { 0x7000, "Additional modules" }, { 0x8000, "Monitoring" }, { 0x9000, "External error" },
            { 0xF000, "Additional functions" }, { 0xFF00, "Device specific" }
        };
        #endregion
    }
}
