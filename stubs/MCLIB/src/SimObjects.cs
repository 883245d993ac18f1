// Stand-in for the native MCLIB library: the simulated drive's object dictionary, built from the catalog file
// DriveObjects.csv (when present in the base directory) and the objects the drive's own model needs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace MCLIB
{
    internal sealed class SimObject
    {
        internal UInt32 Index;
        internal Byte Sub;
        internal Int32 Size;            // bytes, 0 = VisibleString
        internal Boolean Signed;
        internal String Access;         // ReadOnly, ReadWrite, WriteOnly
        internal Int64 Value, Default;
        internal String Text, TextDefault;

        internal Int64 Normalize(Int64 i64Value)
        {
            if (Size == 0 || Size >= 8) return i64Value;
            Int32 bits = Size * 8;
            Int64 masked = i64Value & ((1L << bits) - 1);
            return (Signed && (masked >> (bits - 1)) != 0) ? masked - (1L << bits) : masked;
        }
    }

    internal static class SimCatalog
    {
        internal const String FILE_NAME = "DriveObjects.csv";

        /// <summary>Objects the drive model needs, used when the catalog lacks them: index;sub;type;access;default.</summary>
        private static readonly String[] ModelObjects =
        {
            "0x1001;0x00;UNSIGNED8;ReadOnly;0", "0x1003;0x00;UNSIGNED8;ReadWrite;0",
            "0x1018;0x00;UNSIGNED8;ReadOnly;4", "0x1018;0x01;UNSIGNED32;ReadOnly;0", "0x1018;0x02;UNSIGNED32;ReadOnly;0",
            "0x1018;0x03;UNSIGNED32;ReadOnly;0", "0x1018;0x04;UNSIGNED32;ReadOnly;0",
            "0x2311;0x00;UNSIGNED8;ReadWrite;0", "0x2430;0x00;UNSIGNED16;ReadWrite;0", "0x2321;0x01;UNSIGNED8;ReadWrite;1", "0x2321;0x02;UNSIGNED8;ReadOnly;0",
            "0x2321;0x03;UNSIGNED8;ReadWrite;0", "0x2330;0x01;UNSIGNED32;ReadWrite;0", "0x2330;0x02;UNSIGNED32;ReadWrite;0",
            "0x2331;0x01;UNSIGNED32;ReadWrite;0", "0x2331;0x02;UNSIGNED32;ReadWrite;0",
            "0x2351;0x01;UNSIGNED16;ReadWrite;0x8000", "0x2351;0x02;UNSIGNED16;ReadWrite;0x8000",
            "0x2352;0x01;UNSIGNED16;ReadWrite;0xFFFF", "0x2352;0x02;UNSIGNED16;ReadWrite;0xFFFF", "0x2361;0x00;UNSIGNED16;ReadWrite;0",
            "0x2501;0x01;UNSIGNED32;ReadWrite;4850", "0x2501;0x02;UNSIGNED32;ReadWrite;76",
            "0x603F;0x00;UNSIGNED16;ReadOnly;0", "0x6040;0x00;UNSIGNED16;ReadWrite;0", "0x6041;0x00;UNSIGNED16;ReadOnly;0",
            "0x6060;0x00;INTEGER8;ReadWrite;0", "0x6061;0x00;INTEGER8;ReadOnly;0", "0x6062;0x00;INTEGER32;ReadOnly;0",
            "0x6063;0x00;INTEGER32;ReadOnly;0", "0x6064;0x00;INTEGER32;ReadOnly;0", "0x6065;0x00;UNSIGNED32;ReadWrite;10000",
            "0x6067;0x00;UNSIGNED32;ReadWrite;10", "0x606B;0x00;INTEGER32;ReadOnly;0", "0x606C;0x00;INTEGER32;ReadOnly;0",
            "0x606D;0x00;UNSIGNED16;ReadWrite;100", "0x606F;0x00;UNSIGNED16;ReadWrite;10", "0x6071;0x00;INTEGER16;ReadWrite;0",
            "0x6072;0x00;UNSIGNED16;ReadWrite;3000", "0x6074;0x00;INTEGER16;ReadOnly;0", "0x6075;0x00;UNSIGNED32;ReadWrite;3000",
            "0x6076;0x00;UNSIGNED32;ReadWrite;1000", "0x6077;0x00;INTEGER16;ReadOnly;0", "0x6078;0x00;INTEGER16;ReadOnly;0",
            "0x6079;0x00;UNSIGNED32;ReadOnly;48000", "0x607A;0x00;INTEGER32;ReadWrite;0", "0x607C;0x00;INTEGER32;ReadWrite;0",
            "0x607E;0x00;UNSIGNED8;ReadWrite;0", "0x6081;0x00;UNSIGNED32;ReadWrite;20000", "0x6083;0x00;UNSIGNED32;ReadWrite;100000",
            "0x6084;0x00;UNSIGNED32;ReadWrite;100000", "0x6085;0x00;UNSIGNED32;ReadWrite;400000", "0x6087;0x00;UNSIGNED32;ReadWrite;0",
            "0x6098;0x00;INTEGER8;ReadWrite;19", "0x6099;0x00;UNSIGNED8;ReadOnly;2", "0x6099;0x01;UNSIGNED32;ReadWrite;4000",
            "0x6099;0x02;UNSIGNED32;ReadWrite;1000", "0x609A;0x00;UNSIGNED32;ReadWrite;100000", "0x60FC;0x00;INTEGER32;ReadOnly;0",
            "0x60FD;0x00;UNSIGNED32;ReadOnly;0", "0x60FE;0x00;UNSIGNED8;ReadOnly;2", "0x60FE;0x01;UNSIGNED32;ReadWrite;0",
            "0x60FE;0x02;UNSIGNED32;ReadWrite;0xFFFFFFFF", "0x60FF;0x00;INTEGER32;ReadWrite;0"
        };

        private static List<String[]> _catalog;

        /// <summary>Builds a node's dictionary: the model's objects, then the catalog's (whose access, size and default win).</summary>
        internal static Dictionary<UInt32, SimObject> Build()
        {
            Dictionary<UInt32, SimObject> objects = new Dictionary<UInt32, SimObject>();
            foreach (String line in ModelObjects)
            {
                String[] f = line.Split(';');
                Add(objects, f[0], f[1], f[2], f[3], f[4]);
            }
            for (Byte sub = 1; sub <= SimNode.FAULT_HISTORY_SIZE; sub++)
            {
                Add(objects, "0x1003", sub.ToString(), "UNSIGNED32", "ReadOnly", "0");
            }
            foreach (String[] f in Catalog())
            {
                Add(objects, f[0], f[1], f[3], f[4], f[6]);
            }
            return objects;
        }

        internal static UInt32 Key(UInt32 u32Index, Byte u8SubIndex) { return (u32Index << 8) | u8SubIndex; }

        private static List<String[]> Catalog()
        {
            if (_catalog != null) return _catalog;
            List<String[]> rows = new List<String[]>();
            String path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FILE_NAME);
            if (File.Exists(path))
            {
                foreach (String line in File.ReadAllLines(path))
                {
                    String[] f = line.Split(';');
                    if (line.TrimStart().StartsWith("#") || f.Length < 7 || !f[0].Trim().StartsWith("0x", StringComparison.OrdinalIgnoreCase)) continue;
                    rows.Add(f);
                }
            }
            return _catalog = rows;
        }

        private static void Add(Dictionary<UInt32, SimObject> objects, String index, String sub, String type, String access, String def)
        {
            SimObject o = new SimObject { Index = (UInt32)ParseNumber(index), Sub = (Byte)ParseNumber(sub), Access = access.Trim() };
            o.Size = SizeOf(type.Trim(), out o.Signed);
            if (o.Size == 0) { o.TextDefault = o.Text = def; }
            else { o.Default = o.Value = o.Normalize(def.Trim().Length == 0 ? 0 : ParseNumber(def)); }
            objects[Key(o.Index, o.Sub)] = o;
        }

        private static Int64 ParseNumber(String s)
        {
            s = s.Trim();
            if (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) return (Int64)UInt64.Parse(s.Substring(2), NumberStyles.HexNumber);
            return Int64.Parse(s, CultureInfo.InvariantCulture);
        }

        private static Int32 SizeOf(String type, out Boolean signed)
        {
            signed = type.StartsWith("INTEGER");
            switch (type)
            {
                case "BOOL": case "INTEGER8": case "UNSIGNED8": return 1;
                case "INTEGER16": case "UNSIGNED16": return 2;
                case "UNSIGNED24": return 3;
                case "INTEGER32": case "UNSIGNED32": return 4;
                case "INTEGER64": case "UNSIGNED64": return 8;
                default: return 0;
            }
        }
    }
}
