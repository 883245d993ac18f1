using System;
using System.Globalization;
using System.Windows.Data;
using MCManager.Models;
using MCManager.ResourceNames;

namespace MCManager.ViewModels.ViewHelpers
{
    /// <summary>
    /// Shows the image that an application parameter (the bound value is its key) names.
    /// </summary>
    public class ConfigKeyToImageSourceConverter : BaseConverter, IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            return ImageConverter.Convert(null, null, ConfigParametersManager.Instance.GetValue(value as String) as String, null);
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
