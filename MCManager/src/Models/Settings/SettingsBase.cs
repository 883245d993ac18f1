using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace MCManager.Models
{
    /// <summary>
    /// One setting backed by a drive object: the model property, the object, and how the object's
    /// number becomes the property's value. By default the model value is the object's number
    /// divided by Factor; a Mask makes it a flag (1 when all the mask's bits are set); Texts makes
    /// it the text at that position of a list; ToModel/ToDrive convert with the model at hand.
    /// </summary>
    internal class ObjectBinding
    {
        public ObjectBinding(String sProperty, String sIndex, String sSubIndex)
        {
            Property = sProperty;
            Index = sIndex;
            SubIndex = sSubIndex;
            Factor = 1.0;
        }

        public String Property { get; private set; }
        public String Index { get; private set; }
        public String SubIndex { get; private set; }
        public double Factor { get; private set; }
        public Int64 Mask { get; private set; }
        public Func<SettingsBase, IList<String>> Texts { get; private set; }
        public Func<SettingsBase, double, double> ToModel { get; private set; }
        public Func<SettingsBase, double, double> ToDrive { get; private set; }

        public ObjectBinding Per(double dFactor) { Factor = dFactor; return this; }
        public ObjectBinding Flag(Int64 i64Mask) { Mask = i64Mask; return this; }
        public ObjectBinding List(Func<SettingsBase, IList<String>> texts) { Texts = texts; return this; }

        public ObjectBinding Converted(Func<SettingsBase, double, double> toModel, Func<SettingsBase, double, double> toDrive)
        {
            ToModel = toModel;
            ToDrive = toDrive;
            return this;
        }
    }

    /// <summary>
    /// Base of the Settings* models: property change notification, and the copy of the bound
    /// drive objects into the model (Load) and back (Store). A model belongs to one ConfigHelper:
    /// the working copy loads the objects' Value, the Sync copy their SyncValue.
    /// </summary>
    public abstract class SettingsBase : INotifyPropertyChanged
    {
        private static readonly ObjectBinding[] NO_BINDINGS = new ObjectBinding[0];
        private readonly Dictionary<String, Object> _values = new Dictionary<String, Object>();

        public event PropertyChangedEventHandler PropertyChanged;

        internal ConfigHelper Owner { get; set; }

        internal MotionController Controller
        {
            get { return Owner.Controller; }
        }

        internal virtual IEnumerable<ObjectBinding> Bindings
        {
            get { return NO_BINDINGS; }
        }

        internal static ObjectBinding B(String sProperty, String sIndex, String sSubIndex = "0x00")
        {
            return new ObjectBinding(sProperty, sIndex, sSubIndex);
        }

        #region Property store
        protected T Get<T>([CallerMemberName] String sName = null)
        {
            Object value;
            return _values.TryGetValue(sName, out value) ? (T)value : default(T);
        }

        protected void Set<T>(T value, [CallerMemberName] String sName = null)
        {
            Object old;
            if (_values.TryGetValue(sName, out old) && Equals(old, value))
            {
                return;
            }
            _values[sName] = value;
            OnPropertyChanged(sName);
        }

        protected void OnPropertyChanged(String sPropertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(sPropertyName));
            }
        }
        #endregion

        #region Objects to model and back
        /// <summary>
        /// Takes every bound object's Value (SyncValue for the Sync copy) into the model.
        /// </summary>
        internal void Load()
        {
            foreach (ObjectBinding binding in Bindings)
            {
                MCObject obj = Controller.getObjectByIndex(binding.Index, binding.SubIndex);
                if (obj != null)
                {
                    SetFromDrive(binding, ReadNumber(obj, Owner.IsSync ? obj.SyncValue : obj.Value));
                }
            }
            OnLoaded();
        }

        /// <summary>
        /// Puts the model's values into the bound objects' Value; an object keeps its text when
        /// its number does not change.
        /// </summary>
        internal void Store()
        {
            foreach (ObjectBinding binding in Bindings)
            {
                MCObject obj = Controller.getObjectByIndex(binding.Index, binding.SubIndex);
                Int64? i64Value = obj == null ? null : DriveValue(binding, obj);
                if (i64Value != null)
                {
                    SetObjectNumber(obj, i64Value.Value);
                }
            }
            OnStored();
        }

        protected virtual void OnLoaded() { }

        /// <summary>
        /// The number of an object as this copy sees it (Value, or SyncValue for the Sync copy);
        /// 0 when the drive has no such object.
        /// </summary>
        protected Int64 ObjectNumber(String sIndex, String sSubIndex)
        {
            MCObject obj = Controller.getObjectByIndex(sIndex, sSubIndex);
            return obj == null ? 0 : ReadNumber(obj, Owner.IsSync ? obj.SyncValue : obj.Value);
        }

        /// <summary>
        /// Puts a number into an object's Value, when the drive has the object.
        /// </summary>
        protected void StoreNumber(String sIndex, String sSubIndex, Int64 i64Value)
        {
            MCObject obj = Controller.getObjectByIndex(sIndex, sSubIndex);
            if (obj != null)
            {
                SetObjectNumber(obj, i64Value);
            }
        }

        /// <summary>
        /// The number of entries (sub-indexes 1..n) of a record or array of the drive.
        /// </summary>
        protected int EntryCount(String sIndex)
        {
            MCObject obj = Controller.getObjectByIndex(sIndex, "0x00");
            return obj == null ? 0 : obj.SubNumber;
        }

        protected virtual void OnStored() { }

        internal void SetFromDrive(ObjectBinding binding, Int64 i64Raw)
        {
            PropertyInfo property = GetType().GetProperty(binding.Property);
            if (binding.Mask != 0)
            {
                i64Raw = (i64Raw & binding.Mask) == binding.Mask ? 1 : 0;
            }
            Object value;
            if (binding.Texts != null)
            {
                IList<String> texts = binding.Texts(this);
                value = (i64Raw >= 0 && i64Raw < texts.Count) ? texts[(int)i64Raw] : i64Raw.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                double dValue = binding.ToModel != null ? binding.ToModel(this, i64Raw) : i64Raw / binding.Factor;
                value = FromNumber(dValue, property.PropertyType);
            }
            property.SetValue(this, value, null);
        }

        /// <summary>
        /// The object value the model's property stands for; with a Mask, the object's value with
        /// the mask's bits set or cleared. Null when the property holds no value for the drive.
        /// </summary>
        internal Int64? DriveValue(ObjectBinding binding, MCObject obj)
        {
            Object value = GetType().GetProperty(binding.Property).GetValue(this, null);
            double dValue;
            if (binding.Texts != null)
            {
                int iIndex = binding.Texts(this).IndexOf(value as String);
                if (iIndex < 0)
                {
                    return null;
                }
                dValue = iIndex;
            }
            else if (!TryToNumber(value, out dValue))
            {
                return null;
            }
            else
            {
                dValue = binding.ToDrive != null ? binding.ToDrive(this, dValue) : dValue * binding.Factor;
            }
            Int64 i64Value = (Int64)Math.Round(dValue);
            if (binding.Mask != 0)
            {
                Int64 i64Current = ReadNumber(obj, obj.Value);
                return i64Value != 0 ? (i64Current | binding.Mask) : (i64Current & ~binding.Mask);
            }
            return i64Value;
        }

        private static bool TryToNumber(Object value, out double dValue)
        {
            dValue = 0;
            if (value == null)
            {
                return false;
            }
            if (value is Enum)
            {
                dValue = Convert.ToInt64(value, CultureInfo.InvariantCulture);
            }
            else if (value is bool)
            {
                dValue = (bool)value ? 1 : 0;
            }
            else if (value is String)
            {
                try
                {
                    dValue = ((String)value).getNumericValueDouble();
                }
                catch (FormatException)
                {
                    return false;
                }
            }
            else
            {
                dValue = Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            return true;
        }

        private static Object FromNumber(double dValue, Type type)
        {
            if (type == typeof(String))
            {
                return dValue.ToString(CultureInfo.CurrentCulture);
            }
            if (type.IsEnum)
            {
                return Enum.ToObject(type, (Int64)Math.Round(dValue));
            }
            if (type == typeof(bool))
            {
                return dValue != 0;
            }
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Double: return dValue;
                case TypeCode.Single: return (Single)dValue;
                case TypeCode.Decimal: return (Decimal)dValue;
            }
            double dMin = Convert.ToDouble(type.GetField("MinValue").GetValue(null), CultureInfo.InvariantCulture);
            double dMax = Convert.ToDouble(type.GetField("MaxValue").GetValue(null), CultureInfo.InvariantCulture);
            return Convert.ChangeType(Math.Max(dMin, Math.Min(dMax, Math.Round(dValue))), type, CultureInfo.InvariantCulture);
        }
        #endregion

        #region Limits of the drive objects
        protected bool IsLinearMotor
        {
            get { return SettingsMotor.IsLinear(Owner.MotorSettings.MotorType); }
        }

        /// <summary>
        /// The smallest value the object's data type holds; 0 when the drive has no such object.
        /// </summary>
        protected double MinOf(String sIndex, String sSubIndex = "0x00")
        {
            MCObject obj = Controller.getObjectByIndex(sIndex, sSubIndex);
            if (obj == null)
            {
                return 0;
            }
            switch (obj.DataType)
            {
                case DataTypeValue.INTEGER8: return SByte.MinValue;
                case DataTypeValue.INTEGER16: return Int16.MinValue;
                case DataTypeValue.INTEGER32: return Int32.MinValue;
                case DataTypeValue.INTEGER64: return Int64.MinValue;
                default: return 0;
            }
        }

        /// <summary>
        /// The largest value the object's data type holds; 0 when the drive has no such object.
        /// </summary>
        protected double MaxOf(String sIndex, String sSubIndex = "0x00")
        {
            MCObject obj = Controller.getObjectByIndex(sIndex, sSubIndex);
            if (obj == null)
            {
                return 0;
            }
            switch (obj.DataType)
            {
                case DataTypeValue.INTEGER8: return SByte.MaxValue;
                case DataTypeValue.INTEGER16: return Int16.MaxValue;
                case DataTypeValue.INTEGER32: return Int32.MaxValue;
                case DataTypeValue.INTEGER64: return Int64.MaxValue;
                case DataTypeValue.UNSIGNED64: return UInt64.MaxValue;
                default: return DataConverter.checkBoundaries(UInt32.MaxValue, obj.DataType);
            }
        }
        #endregion

        #region Object numbers
        /// <summary>
        /// The number an object value text stands for, read with the object's data type (hex text
        /// is the raw bit pattern, so "0xFFFF" of an INTEGER16 is -1).
        /// </summary>
        internal static Int64 ReadNumber(MCObject obj, String sText)
        {
            switch (obj.DataType)
            {
                case DataTypeValue.INTEGER8: return sText.getNumericValue8();
                case DataTypeValue.INTEGER16: return sText.getNumericValue16();
                case DataTypeValue.INTEGER32: return sText.getNumericValue32();
                case DataTypeValue.INTEGER64: return sText.getNumericValue64();
                case DataTypeValue.BOOL:
                case DataTypeValue.UNSIGNED8: return sText.getNumericValueU8();
                case DataTypeValue.UNSIGNED16: return sText.getNumericValueU16();
                case DataTypeValue.UNSIGNED24: return sText.getNumericValueU32() & 0xFFFFFF;
                case DataTypeValue.UNSIGNED32: return sText.getNumericValueU32();
                default: return sText.getNumericValue64();
            }
        }

        /// <summary>
        /// Sets the object's Value to a number clamped to the object's data type, written the way
        /// its text is written now (hex with the object's size, or decimal); the text stays when
        /// the number is the same.
        /// </summary>
        internal static void SetObjectNumber(MCObject obj, Int64 i64Value)
        {
            int iSize = MCObject.GetByteSize(obj.DataType);
            bool bSigned = obj.DataType == DataTypeValue.INTEGER8 || obj.DataType == DataTypeValue.INTEGER16 ||
                           obj.DataType == DataTypeValue.INTEGER32 || obj.DataType == DataTypeValue.INTEGER64;
            if (iSize > 0 && iSize < 8)
            {
                Int64 i64Max = (1L << (iSize * 8 - (bSigned ? 1 : 0))) - 1;
                i64Value = Math.Max(bSigned ? -i64Max - 1 : 0, Math.Min(i64Max, i64Value));
            }
            if (obj.Value != null && obj.Value.Trim().Length > 0 && ReadNumber(obj, obj.Value) == i64Value)
            {
                return;
            }
            UInt64 u64Bits = iSize >= 8 || iSize == 0 ? unchecked((UInt64)i64Value) : unchecked((UInt64)i64Value) & ((1UL << (iSize * 8)) - 1);
            if (obj.Value != null && obj.Value.Trim().StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                obj.Value = "0x" + u64Bits.ToString("X" + Math.Max(1, iSize * 2), CultureInfo.InvariantCulture);
            }
            else
            {
                obj.Value = bSigned ? i64Value.ToString(CultureInfo.InvariantCulture) : u64Bits.ToString(CultureInfo.InvariantCulture);
            }
        }
        #endregion
    }
}
