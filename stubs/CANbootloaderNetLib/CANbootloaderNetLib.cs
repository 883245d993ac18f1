// Stand-in for the CANbootloaderNetLib device library (the CAN bootloader of the drives' MCU, used by GardeVex): a
// simulated bootloader on the simulated USB-to-CAN adapter (one channel). Its MCUs are the simulated drive's nodes
// (MCLIB_SIM_NODES, default 1): a node answers the bootloader after a software reset, takes an Intel HEX file checked
// record by record, is programmed sector by sector, row by row, keeps its program memory and runs the new firmware.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace CANbootloaderNetLib
{
    public enum ECANFormat { STANDARD_FORMAT }

    public enum ECANInterface { CAN_KVASER, CAN_PEAK, CAN_IXXAT }

    public enum ECANBaudrate { CAN_BITRATE_1M, CAN_BITRATE_500K, CAN_BITRATE_250K, CAN_BITRATE_125K, CAN_BITRATE_100K, CAN_BITRATE_50K }

    public struct sBootloaderParameters
    {
        public uint uiBootID, uiEraseID, uiReadID, uiWriteID, uiCheckSumID, uiRunID, uiNodeID;
        public bool bUseID;
        public ulong ulBootloaderStartAddress, ulBootloaderEndAddress;
    }

    /// <summary>A memory zone of the MCU; addresses are program addresses (iAddressesxInstruction per instruction).</summary>
    public class cMCUMemoryZone
    {
        public ulong ulStartAddress, ulEndAddress;
        public int iInstructionsxRow, iRowsxSector, iAddressesxInstruction, iBytesxInstruction;
    }

    public class cCANbootloaderNetLibBaseClass
    {
        private const int ERR_PARAMETER = -1, ERR_INTERFACE = -2, ERR_HEX_FILE = -3, ERR_TIMEOUT = -4, ERR_NOT_CONNECTED = -5, ERR_UPLOAD = -6;

        private class Mcu
        {
            internal bool InBootloader;
            internal readonly Dictionary<ulong, byte[]> Rows = new Dictionary<ulong, byte[]>();   // programmed rows by row address
        }

        private class Session
        {
            internal Mcu Mcu;
            internal cMCUMemoryZone Zone;
            internal SortedDictionary<ulong, byte> Hex;   // the loaded file: byte address -> byte
        }

        private static readonly cCANbootloaderNetLibBaseClass _instance = new cCANbootloaderNetLibBaseClass();
        private readonly Dictionary<uint, Mcu> _mcus = new Dictionary<uint, Mcu>();
        private readonly Dictionary<int, Session> _sessions = new Dictionary<int, Session>();
        private sBootloaderParameters _params;
        private int _nextHandle = 1;

        public static cCANbootloaderNetLibBaseClass Instance { get { return _instance; } }

        private static Exception Error(string sFunction, int iCode)
        {
            return new Exception("CANbootloaderNetLib. Error in " + sFunction + ": " + iCode);
        }

        public void cblNetInitCANBootloader(ref sBootloaderParameters sParams)
        {
            lock (this) _params = sParams;
        }

        /// <summary>The simulated adapter is a USB-to-CAN (IXXAT) device with one channel.</summary>
        public void cblNetOpenCANInterface(ECANFormat eFormat, ECANInterface eInterface, int iDeviceIndex, int iChannel, ECANBaudrate eBaudrate, ref int iDevice)
        {
            lock (this)
            {
                if (eInterface != ECANInterface.CAN_IXXAT || iDeviceIndex != 0 || iChannel != 0)
                    throw Error("cblNetOpenCANInterface", ERR_INTERFACE);
                int count;
                if (!int.TryParse(Environment.GetEnvironmentVariable("MCLIB_SIM_NODES"), out count) || count < 0) count = 1;
                for (uint id = 1; id <= count && id < 128; id++)
                    if (!_mcus.ContainsKey(id)) _mcus[id] = new Mcu();
                iDevice = _nextHandle++;
                _sessions[iDevice] = new Session();
            }
        }

        private Session Get(int iDevice, string sFunction, bool mustBeConnected)
        {
            Session session;
            if (!_sessions.TryGetValue(iDevice, out session)) throw Error(sFunction, ERR_PARAMETER);
            if (mustBeConnected && session.Mcu == null) throw Error(sFunction, ERR_NOT_CONNECTED);
            return session;
        }

        /// <summary>The addressed node restarts into its bootloader; a node that is not on the bus does not answer.</summary>
        public void cblNetSendSWReset(int iDevice, uint uiNodeID)
        {
            lock (this)
            {
                Get(iDevice, "cblNetSendSWReset", false);
                Mcu mcu;
                if (_mcus.TryGetValue(uiNodeID, out mcu)) mcu.InBootloader = true;
            }
        }

        /// <summary>Connects to the node given by the parameters (or, without bUseID, to any node in its bootloader).</summary>
        public void cblNetMCUConnect(int iDevice, uint u32TimeOut, cMCUMemoryZone programZone, cMCUMemoryZone configZone, cMCUMemoryZone eeZone)
        {
            lock (this)
            {
                Session session = Get(iDevice, "cblNetMCUConnect", false);
                if (programZone == null || programZone.iInstructionsxRow <= 0 || programZone.iRowsxSector <= 0
                    || programZone.iAddressesxInstruction <= 0 || programZone.iBytesxInstruction <= 0)
                    throw Error("cblNetMCUConnect", ERR_PARAMETER);
                foreach (KeyValuePair<uint, Mcu> mcu in _mcus)
                {
                    if (mcu.Value.InBootloader && (!_params.bUseID || mcu.Key == _params.uiNodeID))
                    {
                        session.Mcu = mcu.Value;
                        session.Zone = programZone;
                        return;
                    }
                }
                throw Error("cblNetMCUConnect", ERR_TIMEOUT);
            }
        }

        /// <summary>Reads an Intel HEX file: every record's length, type and checksum are checked, and the end record.</summary>
        public void cblNetLoadHexFile(int iDevice, string sFileName)
        {
            lock (this)
            {
                Session session = Get(iDevice, "cblNetLoadHexFile", false);
                SortedDictionary<ulong, byte> image = new SortedDictionary<ulong, byte>();
                ulong ulBase = 0;
                bool bEnd = false;
                if (!File.Exists(sFileName)) throw Error("cblNetLoadHexFile", ERR_HEX_FILE);
                foreach (string sRawLine in File.ReadAllLines(sFileName))
                {
                    string sLine = sRawLine.Trim();
                    if (sLine.Length == 0) continue;
                    if (bEnd || sLine[0] != ':' || sLine.Length < 11 || sLine.Length % 2 == 0) throw Error("cblNetLoadHexFile", ERR_HEX_FILE);
                    byte[] record = new byte[(sLine.Length - 1) / 2];
                    int sum = 0;
                    for (int i = 0; i < record.Length; i++)
                    {
                        if (!byte.TryParse(sLine.Substring(1 + 2 * i, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out record[i]))
                            throw Error("cblNetLoadHexFile", ERR_HEX_FILE);
                        sum += record[i];
                    }
                    if (record[0] + 5 != record.Length || (sum & 0xFF) != 0) throw Error("cblNetLoadHexFile", ERR_HEX_FILE);
                    ulong ulAddress = (ulong)((record[1] << 8) | record[2]);
                    switch (record[3])
                    {
                        case 0:
                            for (int i = 0; i < record[0]; i++) image[ulBase + ulAddress + (ulong)i] = record[4 + i];
                            break;
                        case 1: bEnd = true; break;
                        case 2: ulBase = (ulong)((record[4] << 8) | record[5]) << 4; break;
                        case 4: ulBase = (ulong)((record[4] << 8) | record[5]) << 16; break;
                        case 3: case 5: break;
                        default: throw Error("cblNetLoadHexFile", ERR_HEX_FILE);
                    }
                }
                if (!bEnd) throw Error("cblNetLoadHexFile", ERR_HEX_FILE);
                session.Hex = image;
            }
        }

        /// <summary>The file's rows in the program zone, each padded with erased bytes (0xFF), by row address.</summary>
        private Dictionary<ulong, byte[]> HostRows(Session session, string sFunction)
        {
            cMCUMemoryZone z = session.Zone;
            int iRowBytes = z.iInstructionsxRow * z.iBytesxInstruction;
            ulong ulRowAddresses = (ulong)(z.iInstructionsxRow * z.iAddressesxInstruction);
            Dictionary<ulong, byte[]> rows = new Dictionary<ulong, byte[]>();
            if (session.Hex == null) throw Error(sFunction, ERR_HEX_FILE);
            foreach (KeyValuePair<ulong, byte> b in session.Hex)
            {
                ulong ulAddress = b.Key * (ulong)z.iAddressesxInstruction / (ulong)z.iBytesxInstruction;
                if (ulAddress < z.ulStartAddress || ulAddress > z.ulEndAddress) continue;
                if (ulAddress >= _params.ulBootloaderStartAddress && ulAddress <= _params.ulBootloaderEndAddress) throw Error(sFunction, ERR_UPLOAD);
                ulong ulRow = ulAddress - ulAddress % ulRowAddresses;
                byte[] row;
                if (!rows.TryGetValue(ulRow, out row))
                {
                    rows[ulRow] = row = new byte[iRowBytes];
                    for (int i = 0; i < iRowBytes; i++) row[i] = 0xFF;
                }
                row[(int)(b.Key % (ulong)iRowBytes)] = b.Value;
            }
            return rows;
        }

        /// <summary>Erases each sector the file touches and writes the file's rows into it (program memory only here).</summary>
        public void cblNetUploadCode(int iDevice, bool bProgram, bool bConfig, bool bEEPROM)
        {
            lock (this)
            {
                Session session = Get(iDevice, "cblNetUploadCode", true);
                if (bConfig || bEEPROM) throw Error("cblNetUploadCode", ERR_PARAMETER);
                if (!bProgram) return;
                Dictionary<ulong, byte[]> rows = HostRows(session, "cblNetUploadCode");
                ulong ulSector = (ulong)(session.Zone.iInstructionsxRow * session.Zone.iAddressesxInstruction * session.Zone.iRowsxSector);
                foreach (ulong ulRow in rows.Keys)
                    foreach (ulong ulOld in new List<ulong>(session.Mcu.Rows.Keys))
                        if (ulOld / ulSector == ulRow / ulSector) session.Mcu.Rows.Remove(ulOld);
                foreach (KeyValuePair<ulong, byte[]> row in rows) session.Mcu.Rows[row.Key] = (byte[])row.Value.Clone();
            }
        }

        private static ulong Sum(IEnumerable<byte> bytes)
        {
            ulong ulSum = 0;
            foreach (byte b in bytes) ulSum += b;
            return ulSum;
        }

        /// <summary>Sum of the bytes of the file's rows.</summary>
        public void cblNetComputeHostChecksum(int iDevice, ref ulong ulChecksum)
        {
            lock (this)
            {
                ulChecksum = 0;
                foreach (byte[] row in HostRows(Get(iDevice, "cblNetComputeHostChecksum", true), "cblNetComputeHostChecksum").Values) ulChecksum += Sum(row);
            }
        }

        /// <summary>Sum of the bytes the MCU holds in the same rows (erased rows read 0xFF).</summary>
        public void cblNetComputeMCUChecksum(int iDevice, ref ulong ulChecksum)
        {
            lock (this)
            {
                Session session = Get(iDevice, "cblNetComputeMCUChecksum", true);
                ulChecksum = 0;
                foreach (KeyValuePair<ulong, byte[]> row in HostRows(session, "cblNetComputeMCUChecksum"))
                {
                    byte[] programmed;
                    ulChecksum += session.Mcu.Rows.TryGetValue(row.Key, out programmed) ? Sum(programmed) : 0xFFUL * (ulong)row.Value.Length;
                }
            }
        }

        /// <summary>The MCU leaves its bootloader and runs the programmed firmware.</summary>
        public void cblNetRunMCU(int iDevice)
        {
            lock (this)
            {
                Session session = Get(iDevice, "cblNetRunMCU", true);
                session.Mcu.InBootloader = false;
                session.Mcu = null;
            }
        }

        public void cblNetCloseCANInterface(int iDevice)
        {
            lock (this)
            {
                if (!_sessions.Remove(iDevice)) throw Error("cblNetCloseCANInterface", ERR_INTERFACE);
            }
        }
    }
}
