using System;
using System.Globalization;

namespace MCManager.Models
{
    /// <summary>
    /// Turns object values ("0x.." hex or decimal text, possibly negative) into numbers of the
    /// object's type. Hex text is the raw bit pattern, so "0xFFFF" read as 16-bit signed is -1;
    /// an empty value reads as 0.
    /// </summary>
    public static class DataConverter
    {
        #region Raw parsing
        private static UInt64 getRawValue(String sValue)
        {
            if (String.IsNullOrWhiteSpace(sValue))
            {
                return 0;
            }
            String sText = sValue.Trim();
            if (sText.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                return UInt64.Parse(sText.Substring(2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
            }
            Int64 i64Value;
            if (Int64.TryParse(sText, NumberStyles.Integer, CultureInfo.InvariantCulture, out i64Value))
            {
                return unchecked((UInt64)i64Value);
            }
            UInt64 u64Value;
            if (UInt64.TryParse(sText, NumberStyles.Integer, CultureInfo.InvariantCulture, out u64Value))
            {
                return u64Value;
            }
            // A value with a fraction keeps its integer part.
            return unchecked((UInt64)(Int64)Double.Parse(sText, NumberStyles.Float, CultureInfo.InvariantCulture));
        }
        #endregion

        #region Typed values
        public static Byte getNumericValueU8(this String sValue) { return unchecked((Byte)getRawValue(sValue)); }
        public static SByte getNumericValue8(this String sValue) { return unchecked((SByte)getRawValue(sValue)); }
        public static UInt16 getNumericValueU16(this String sValue) { return unchecked((UInt16)getRawValue(sValue)); }
        public static Int16 getNumericValue16(this String sValue) { return unchecked((Int16)getRawValue(sValue)); }
        public static UInt32 getNumericValueU32(this String sValue) { return unchecked((UInt32)getRawValue(sValue)); }
        public static Int32 getNumericValue32(this String sValue) { return unchecked((Int32)getRawValue(sValue)); }
        public static UInt64 getNumericValueU64(this String sValue) { return getRawValue(sValue); }
        public static Int64 getNumericValue64(this String sValue) { return unchecked((Int64)getRawValue(sValue)); }

        /// <summary>
        /// Reads a number typed by the user (current culture first, then invariant) or an object
        /// value in hex.
        /// </summary>
        public static Double getNumericValueDouble(this String sValue)
        {
            if (String.IsNullOrWhiteSpace(sValue))
            {
                return 0;
            }
            String sText = sValue.Trim();
            if (sText.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                return getRawValue(sText);
            }
            Double dValue;
            if (Double.TryParse(sText, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out dValue))
            {
                return dValue;
            }
            return Double.Parse(sText, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture);
        }
        #endregion

        /// <summary>
        /// Clamps a value to the largest value the data type can hold.
        /// </summary>
        public static UInt32 checkBoundaries(UInt32 u32Value, DataTypeValue eDataType)
        {
            UInt32 u32Max;
            switch (eDataType)
            {
                case DataTypeValue.BOOL: u32Max = 1; break;
                case DataTypeValue.INTEGER8: u32Max = (UInt32)SByte.MaxValue; break;
                case DataTypeValue.UNSIGNED8: u32Max = Byte.MaxValue; break;
                case DataTypeValue.INTEGER16: u32Max = (UInt32)Int16.MaxValue; break;
                case DataTypeValue.UNSIGNED16: u32Max = UInt16.MaxValue; break;
                case DataTypeValue.UNSIGNED24: u32Max = 0xFFFFFF; break;
                case DataTypeValue.INTEGER32: u32Max = (UInt32)Int32.MaxValue; break;
                default: u32Max = UInt32.MaxValue; break;
            }
            return Math.Min(u32Value, u32Max);
        }
    }
}
