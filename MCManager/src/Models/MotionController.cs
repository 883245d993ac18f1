using System;
using System.Collections.Generic;

namespace MCManager.Models
{
    /// <summary>
    /// One drive: its name and kind, and its own copy of the drive objects.
    /// </summary>
    public partial class MotionController
    {
        private readonly Dictionary<UInt32, MCObject> _objectsByAddress = new Dictionary<UInt32, MCObject>();

        /// <summary>
        /// bOnline: the drive is on the network; its pages are then requested as Online.
        /// </summary>
        public MotionController(String sName, MotionControllerType eType, bool bOnline)
        {
            Name = sName;
            Type = eType;
            NavInfo = new NavigationInfo { type = bOnline ? MotionControllerType.Online : eType, object_id = sName };
            RegisterList = DriveObjectCatalog.CreateObjects();
            foreach (MCObject obj in RegisterList)
            {
                _objectsByAddress[GetAddress(obj.Index, obj.SubIndex)] = obj;
                foreach (MCObject subObject in obj.SubObjects)
                {
                    _objectsByAddress[GetAddress(subObject.Index, subObject.SubIndex)] = subObject;
                }
            }
            UnitsConverter = new UnitsConverter(this);
        }

        #region Properties
        public String Name { get; private set; }
        public MotionControllerType Type { get; internal set; }
        public NavigationInfo NavInfo { get; private set; }
        public UnitsConverter UnitsConverter { get; private set; }

        /// <summary>
        /// The drive's objects; records and arrays hold their entries in SubObjects.
        /// </summary>
        public List<MCObject> RegisterList { get; private set; }
        #endregion

        #region Objects
        private static UInt32 GetAddress(String sIndex, String sSubIndex)
        {
            return (sIndex.getNumericValueU32() << 8) | sSubIndex.getNumericValueU8();
        }

        /// <summary>
        /// The drive's object at this index and sub-index, each given as "0x.." hex or decimal
        /// text; null when the drive has no such object.
        /// </summary>
        public MCObject getObjectByIndex(String sIndex, String sSubIndex)
        {
            MCObject obj;
            try
            {
                _objectsByAddress.TryGetValue(GetAddress(sIndex, sSubIndex), out obj);
            }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
                obj = null;
            }
            return obj;
        }

        /// <summary>
        /// Name of the record or array an index belongs to; empty for a single object.
        /// </summary>
        public String getParentObjectName(String sIndex)
        {
            MCObject parent = getObjectByIndex(sIndex, "0x00");
            return (parent != null && parent.SubNumber > 0) ? parent.Name : String.Empty;
        }
        #endregion
    }
}
