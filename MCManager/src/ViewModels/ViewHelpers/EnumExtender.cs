using System;
using System.ComponentModel;
using System.Reflection;

namespace MCManager.ViewModels.ViewHelpers
{
    public static class EnumExtender
    {
        /// <summary>
        /// The value's text from its [LocalizableDescription] (or [Description]); its name when
        /// it has none.
        /// </summary>
        public static String GetLocalizedDescription(this Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            DescriptionAttribute attribute = field == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return attribute != null ? attribute.Description : value.ToString();
        }
    }
}
