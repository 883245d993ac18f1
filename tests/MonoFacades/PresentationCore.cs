namespace System.Windows
{
    public enum Visibility { Visible, Hidden, Collapsed }
}

namespace System.Windows.Media
{
    public abstract class Brush { }
    public sealed class SolidColorBrush : Brush { }
}

namespace System.Windows.Media
{
    public class BrushConverter : System.ComponentModel.TypeConverter
    {
        public override object ConvertFrom(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value) { return new SolidColorBrush(); }
    }

    public static class Brushes
    {
        public static SolidColorBrush Transparent { get; } = new SolidColorBrush();
        public static SolidColorBrush LightGray { get; } = new SolidColorBrush();
    }
}
