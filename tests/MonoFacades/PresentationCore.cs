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

    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        public static Color FromRgb(byte r, byte g, byte b) { return new Color { A = 255, R = r, G = g, B = b }; }
    }
}
