using System;
using System.ComponentModel;
using System.Reflection;

namespace MCManager.ViewModels.ViewHelpers
{
    /// <summary>
    /// Description of an enum value taken from a resource class: the static string property
    /// named by the key. A missing text gives the key itself.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class LocalizableDescriptionAttribute : DescriptionAttribute
    {
        private readonly Type _resourceType;

        public LocalizableDescriptionAttribute(String sResourceKey, Type resourceType)
            : base(sResourceKey)
        {
            _resourceType = resourceType;
        }

        public override String Description
        {
            get
            {
                String sText = null;
                try
                {
                    PropertyInfo property = _resourceType.GetProperty(DescriptionValue, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                    if (property != null)
                    {
                        sText = property.GetValue(null, null) as String;
                    }
                }
                catch (TargetInvocationException)
                {
                    // The resources of the current language are not there.
                }
                return sText ?? DescriptionValue;
            }
        }
    }
}
