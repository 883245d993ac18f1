/*
 * Reads the object definition file once, on first use through the Lazy, and gives each drive its
 * own copies. Load skips blank and '#' lines and takes the first remaining line as the header. It
 * builds one MCObject per later line, with Value and SyncValue both set to the default column. It
 * then groups the entries by numeric index, so the sub-index 0 entry becomes the parent of that
 * index's other entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MCManager.Models.Enums;

namespace MCManager.Models
{
    /// <summary>
    /// The drive objects the program knows, read once from DriveObjects.csv in the program's
    /// folder (Index;SubIndex;Name;DataType;Access;PDOMapping;Default;Category). An object with
    /// entries besides sub-index 0 becomes a parent holding them in SubObjects.
    /// </summary>
    internal static class DriveObjectCatalog
    {
        public const String FILE_NAME = "DriveObjects.csv";
        /// <summary>
        /// Lazy in its default mode runs Load once even with several threads; if Load throws, the
        /// Lazy keeps that exception and throws it again on every later access.
        /// </summary>
        private static readonly Lazy<List<MCObject>> _objects = new Lazy<List<MCObject>>(Load);

        /// <summary>
        /// A fresh copy of every object, for one drive.
        /// </summary>
        public static List<MCObject> CreateObjects()
        {
            // Each call builds new MCObject instances from the cached list, so callers never hold
            // the cached objects themselves.
            return _objects.Value.Select(o => new MCObject(o)).ToList();
        }

        private static List<MCObject> Load()
        {
            List<MCObject> entries = new List<MCObject>();
            String sPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FILE_NAME);
            if (!File.Exists(sPath))
            {
                // A missing file gives an empty catalog, not an error.
                return entries;
            }
            bool bHeaderRead = false;
            foreach (String sLine in File.ReadAllLines(sPath, Encoding.UTF8))
            {
                if (sLine.Trim().Length == 0 || sLine.TrimStart().StartsWith("#"))
                {
                    continue;
                }
                if (!bHeaderRead)
                {
                    bHeaderRead = true;
                    continue;
                }
                // Fields have no quoting, so a ';' inside a value splits it; fewer than seven
                // fields throws IndexOutOfRangeException, while the eighth (category) is optional.
                String[] fields = sLine.Split(';');
                MCObject obj = new MCObject
                {
                    Index = fields[0].Trim(),
                    SubIndex = fields[1].Trim(),
                    Name = fields[2].Trim(),
                    DataType = (DataTypeValue)Enum.Parse(typeof(DataTypeValue), fields[3].Trim()),
                    AccessType = (AccessTypeValue)Enum.Parse(typeof(AccessTypeValue), fields[4].Trim()),
                    IsPDOMappable = fields[5].Trim().Length == 0 ? PDOmapping.PDOMappable_NoMappable : (PDOmapping)Enum.Parse(typeof(PDOmapping), fields[5].Trim()),
                    CategoryName = fields.Length > 7 ? fields[7].Trim() : String.Empty
                };
                obj.Value = obj.SyncValue = fields[6].Trim();
                obj.DataByteSize = MCObject.GetByteSize(obj.DataType).ToString();
                entries.Add(obj);
            }

            List<MCObject> topLevel = new List<MCObject>();
            // Indexes are grouped by number, not text, so "0x6060" and "24672" fall into one
            // group.
            foreach (IGrouping<UInt32, MCObject> group in entries.GroupBy(o => o.Index.getNumericValueU32()))
            {
                // With no sub-index 0 entry, every entry of the index stays top level; with two,
                // the first in file order becomes the parent and the other joins its sub-objects.
                MCObject parent = group.FirstOrDefault(o => o.SubIndex.getNumericValueU8() == 0);
                if (parent == null)
                {
                    topLevel.AddRange(group);
                    continue;
                }
                parent.SubObjects.AddRange(group.Where(o => o != parent).OrderBy(o => o.SubIndex.getNumericValueU8()));
                topLevel.Add(parent);
            }
            return topLevel;
        }
    }
}
