using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MCSettings.Views
{
    /// <summary>
    /// Shows a number as hex text and takes hex text back (the PDO page's COB-ID box, which the
    /// view checks as hex); text that is no hex number leaves the value as it is.
    /// </summary>
    public class HexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is IFormattable ? ((IFormattable)value).ToString("X", CultureInfo.InvariantCulture) : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ushort number;
            return ushort.TryParse(value as string, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out number) ? (object)number : DependencyProperty.UnsetValue;
        }
    }
}
