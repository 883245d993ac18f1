/*
 * Models the drive's eight PDOs and translates them to and from the raw communication and mapping
 * objects. SettingsPDOs builds four transmit models and then four receive models, and derives each
 * PDO's object indices from its position in the collection. OnLoaded decodes the COB-ID word,
 * transmission type, timers and mapping entries into each SettingsPDO, and looks up each mapped
 * object through the controller. OnStored encodes the same fields back and keeps the COB-ID bits
 * it does not own.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace MCManager.Models
{
    /// <summary>
    /// One PDO: its communication parameters (COB-ID with bit 31 set when not active,
    /// transmission type, inhibit time, event timer) and the objects mapped into it.
    /// </summary>
    public class SettingsPDO : SettingsBase
    {
        /// <summary>
        /// A PDO carries at most 8 bytes.
        /// </summary>
        private const int MAPPING_CAPACITY = 8;

        /// <summary>
        /// SettingsPDOs sets this at construction from the PDO's position.
        /// </summary>
        public PDOType PDOType { get; internal set; }
        public int MaximumMappingCapacity { get { return MAPPING_CAPACITY; } }
        public bool IsActive { get { return Get<bool>(); } set { Set(value); } }
        /// <summary>
        /// Holds only the 11-bit identifier; the flag in bit 31 is kept in IsActive.
        /// </summary>
        public UInt16 COB_ID { get { return Get<UInt16>(); } set { Set(value); } }
        public PDOTransmissionType TransmissionType { get { return Get<PDOTransmissionType>(); } set { Set(value); } }
        public Byte NumberOfSYNCToSendPDO { get { return Get<Byte>(); } set { Set(value); } }
        public UInt16 InhibitTime { get { return Get<UInt16>(); } set { Set(value); } }
        public UInt16 EventTime { get { return Get<UInt16>(); } set { Set(value); } }
        public List<MCObject> MappedObjects { get { return Get<List<MCObject>>(); } set { Set(value); } }

        /// <summary>
        /// Bytes the mapped objects take.
        /// </summary>
        public Byte UsedMappingCapacity { get { return Get<Byte>(); } set { Set(value); } }
    }

    /// <summary>
    /// The drive's PDOs: transmit PDOs 1-4 (0x1800-0x1803 communication, 0x1A00-0x1A03 mapping) then
    /// receive PDOs 1-4 (0x1400-0x1403, 0x1600-0x1603). A mapping entry is index &lt;&lt; 16 | sub-index
    /// &lt;&lt; 8 | length in bits. A change of any PDO is reported under the PDO's property name.
    /// </summary>
    public class SettingsPDOs : SettingsBase
    {
        /// <summary>
        /// Both the collection size, 2 * 4, and the index arithmetic below depend on this count.
        /// </summary>
        private const int PDOS_PER_KIND = 4;

        public SettingsPDOs()
        {
            ObservableCollection<SettingsPDO> pdos = new ObservableCollection<SettingsPDO>();
            for (int i = 0; i < 2 * PDOS_PER_KIND; i++)
            {
                SettingsPDO pdo = new SettingsPDO { PDOType = i < PDOS_PER_KIND ? PDOType.TPDO : PDOType.RPDO, MappedObjects = new List<MCObject>() };
                pdo.PropertyChanged += (sender, e) => OnPropertyChanged(e.PropertyName);
                pdos.Add(pdo);
            }
            SettingPDOCollection = pdos;
        }

        public ObservableCollection<SettingsPDO> SettingPDOCollection { get; private set; }

        private static String CommunicationIndex(int iPdo)
        {
            // Positions 0-3 give 0x1800-0x1803 and positions 4-7 give 0x1400-0x1403. For example,
            // position 5 gives 0x1400 + 1, written as "0x1401".
            return "0x" + ((iPdo < PDOS_PER_KIND ? 0x1800 : 0x1400) + iPdo % PDOS_PER_KIND).ToString("X4");
        }

        private static String MappingIndex(int iPdo)
        {
            return "0x" + ((iPdo < PDOS_PER_KIND ? 0x1A00 : 0x1600) + iPdo % PDOS_PER_KIND).ToString("X4");
        }

        protected override void OnLoaded()
        {
            for (int i = 0; i < SettingPDOCollection.Count; i++)
            {
                SettingsPDO pdo = SettingPDOCollection[i];
                String sCommunication = CommunicationIndex(i), sMapping = MappingIndex(i);
                Int64 i64CobId = ObjectNumber(sCommunication, "0x01");
                Int64 i64Type = ObjectNumber(sCommunication, "0x02");
                // Bit 31 clear means active. Any other bits above the identifier are dropped here,
                // but OnStored keeps them on the drive.
                pdo.IsActive = (i64CobId & 0x80000000L) == 0;
                pdo.COB_ID = (UInt16)(i64CobId & 0x7FF);
                // A type outside 1-240 gives a SYNC count of 1, the lowest valid cyclic count.
                pdo.NumberOfSYNCToSendPDO = (Byte)(i64Type >= 1 && i64Type <= 240 ? i64Type : 1);
                // Type 0 is synchronous, 1-240 is cyclic every n SYNCs, 241-253 is remote request
                // only, and 254-255 is event driven. For example, 10 gives SynchronousCyclic with
                // a count of 10.
                pdo.TransmissionType = i64Type == 0 ? PDOTransmissionType.Synchronous
                                     : i64Type <= 240 ? PDOTransmissionType.SynchronousCyclic
                                     : i64Type <= 253 ? PDOTransmissionType.RemoteRequestOnly : PDOTransmissionType.EventDriven;
                pdo.InhibitTime = (UInt16)ObjectNumber(sCommunication, "0x03");
                pdo.EventTime = (UInt16)ObjectNumber(sCommunication, "0x05");
                List<MCObject> mapped = new List<MCObject>();
                // The loop stops at the smaller of the count in sub-index 0x00 and the record's
                // EntryCount, so an oversized count cannot read past the record.
                for (int n = 1; n <= Math.Min(ObjectNumber(sMapping, "0x00"), EntryCount(sMapping)); n++)
                {
                    Int64 i64Entry = ObjectNumber(sMapping, "0x" + n.ToString("X2"));
                    // An entry such as 0x60400010 splits into index 0x6040 from bits 16-31 and
                    // sub-index 0x00 from bits 8-15. Its length bits go unused, because the size
                    // comes from the object that is found.
                    MCObject obj = Controller.getObjectByIndex("0x" + (i64Entry >> 16).ToString("X4"), "0x" + ((i64Entry >> 8) & 0xFF).ToString("X2"));
                    if (obj != null)
                    {
                        // An entry whose object is not found is skipped, so the list can be
                        // shorter than the stored count.
                        mapped.Add(new MCObject(obj));
                    }
                }
                pdo.MappedObjects = mapped;
                // The used capacity is the sum of the byte sizes of the found objects; for
                // example, two 4-byte objects give 8, the full capacity.
                pdo.UsedMappingCapacity = (Byte)mapped.Sum(o => MCObject.GetByteSize(o.DataType));
            }
        }

        protected override void OnStored()
        {
            for (int i = 0; i < SettingPDOCollection.Count; i++)
            {
                SettingsPDO pdo = SettingPDOCollection[i];
                String sCommunication = CommunicationIndex(i), sMapping = MappingIndex(i);
                // Clears bit 31 and the identifier bits, keeps every other bit, then ORs in the
                // new identifier and, for an inactive PDO, bit 31. For example, 0x80000181 with an
                // active COB_ID of 0x201 becomes 0x00000201.
                Int64 i64CobId = (ObjectNumber(sCommunication, "0x01") & ~0x800007FFL) | pdo.COB_ID | (pdo.IsActive ? 0 : 0x80000000L);
                StoreNumber(sCommunication, "0x01", i64CobId);
                switch (pdo.TransmissionType)
                {
                    case PDOTransmissionType.Synchronous: StoreNumber(sCommunication, "0x02", 0); break;
                    // The count is clamped to 1-240 so the stored type stays in the cyclic range,
                    // and a count of 0 is stored as 1.
                    case PDOTransmissionType.SynchronousCyclic: StoreNumber(sCommunication, "0x02", Math.Max((Byte)1, Math.Min((Byte)240, pdo.NumberOfSYNCToSendPDO))); break;
                    case PDOTransmissionType.RemoteRequestOnly: StoreNumber(sCommunication, "0x02", 253); break;
                    default: StoreNumber(sCommunication, "0x02", 255); break;
                }
                StoreNumber(sCommunication, "0x03", pdo.InhibitTime);
                StoreNumber(sCommunication, "0x05", pdo.EventTime);
                // A mapping longer than the record is cut to EntryCount.
                List<MCObject> mapped = pdo.MappedObjects.Take(EntryCount(sMapping)).ToList();
                for (int n = 1; n <= EntryCount(sMapping); n++)
                {
                    // Sub-indices past the mapped objects are written as 0, so no earlier entry is
                    // left behind.
                    MCObject obj = n <= mapped.Count ? mapped[n - 1] : null;
                    // This reverses the decoding on load. For example, index 0x6041 with sub-index
                    // 0 and a 2-byte object gives 0x60410010.
                    Int64 i64Entry = obj == null ? 0 : ((Int64)obj.Index.getNumericValueU32() << 16) | ((Int64)obj.SubIndex.getNumericValueU8() << 8) | (Int64)(8 * MCObject.GetByteSize(obj.DataType));
                    StoreNumber(sMapping, "0x" + n.ToString("X2"), i64Entry);
                }
                // The count is written after all entries and holds only the number of objects
                // actually mapped.
                StoreNumber(sMapping, "0x00", mapped.Count);
            }
        }
    }
}
