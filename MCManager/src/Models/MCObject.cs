using System;
using System.Collections.Generic;
using System.Linq;
using MCManager.Models.Enums;

namespace MCManager.Models
{
    /// <summary>
    /// CANopen data type of a drive object; the names are those of the drive-object catalog.
    /// </summary>
    public enum DataTypeValue
    {
        BOOL,
        INTEGER8,
        INTEGER16,
        INTEGER32,
        INTEGER64,
        UNSIGNED8,
        UNSIGNED16,
        UNSIGNED24,
        UNSIGNED32,
        UNSIGNED64,
        VisibleString,
        /// <summary>
        /// Empty placeholder entry (a PDO dummy slot); it has no size on the drive.
        /// </summary>
        Void
    }

    public enum AccessTypeValue
    {
        ReadOnly,
        ReadWrite,
        WriteOnly
    }

    /// <summary>
    /// One entry of a drive's object dictionary. Index and SubIndex keep the text of the catalog
    /// ("0x6041", "0x00"); Value is the working value and SyncValue the value last read from or
    /// written to the drive, both as "0x.." hex or decimal text.
    /// </summary>
    public class MCObject
    {
        #region Construction
        public MCObject()
        {
            SubObjects = new List<MCObject>();
        }

        /// <summary>
        /// Copy constructor: the sub-objects are copied too, so the copy shares nothing with the
        /// original.
        /// </summary>
        public MCObject(MCObject other)
        {
            Index = other.Index;
            SubIndex = other.SubIndex;
            Name = other.Name;
            DataType = other.DataType;
            AccessType = other.AccessType;
            IsPDOMappable = other.IsPDOMappable;
            Value = other.Value;
            SyncValue = other.SyncValue;
            DataByteSize = other.DataByteSize;
            CategoryName = other.CategoryName;
            SubObjects = other.SubObjects.Select(o => new MCObject(o)).ToList();
        }
        #endregion

        #region Properties
        public String Index { get; set; }
        public String SubIndex { get; set; }
        public String Name { get; set; }
        public DataTypeValue DataType { get; set; }
        public AccessTypeValue AccessType { get; set; }
        public PDOmapping IsPDOMappable { get; set; }
        public String Value { get; set; }
        public String SyncValue { get; set; }

        /// <summary>
        /// The Category column of the catalog (a member name of the core's Category enum, or
        /// empty).
        /// </summary>
        internal String CategoryName { get; set; }

        /// <summary>
        /// Entries 1..n of a record or array; the object itself is its sub-index 0.
        /// </summary>
        public List<MCObject> SubObjects { get; set; }

        public int SubNumber
        {
            get { return SubObjects.Count; }
        }

        public String DataTypeGrid
        {
            get { return DataType.ToString(); }
        }

        /// <summary>
        /// Size of the value on the drive in bytes, as the catalog gives it ("0" for a visible
        /// string, whose length varies); not set on objects that are not on the drive.
        /// </summary>
        public String DataByteSize { get; set; }
        #endregion

        public static int GetByteSize(DataTypeValue eDataType)
        {
            switch (eDataType)
            {
                case DataTypeValue.BOOL:
                case DataTypeValue.INTEGER8:
                case DataTypeValue.UNSIGNED8: return 1;
                case DataTypeValue.INTEGER16:
                case DataTypeValue.UNSIGNED16: return 2;
                case DataTypeValue.UNSIGNED24: return 3;
                case DataTypeValue.INTEGER32:
                case DataTypeValue.UNSIGNED32: return 4;
                case DataTypeValue.INTEGER64:
                case DataTypeValue.UNSIGNED64: return 8;
                default: return 0;
            }
        }
    }

    /// <summary>
    /// What went wrong in a confirmed read or write; shown as its text.
    /// </summary>
    public class MCObjectIOErrorInfo
    {
        public MCObjectIOErrorInfo(String sErrorInfo)
        {
            ErrorInfo = sErrorInfo;
        }

        public String ErrorInfo { get; private set; }

        public override String ToString()
        {
            return ErrorInfo;
        }
    }

    /// <summary>
    /// Result of a confirmed read or write of one object.
    /// </summary>
    public class MCObjectIOResult
    {
        public bool ErrorFound { get; set; }
        public MCObject Object { get; set; }
        public MCObjectIOErrorInfo ErrorInfo { get; set; }
    }
}
