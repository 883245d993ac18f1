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
    public struct Color
    {
        public byte R, G, B;
        public static Color FromRgb(byte r, byte g, byte b) { return new Color { R = r, G = g, B = b }; }
    }
    public sealed class Colors
    {
        public static Color Gray { get { return new Color { R = 128, G = 128, B = 128 }; } }
        public static Color Blue { get { return new Color { B = 255 }; } }
        public static Color Green { get { return new Color { G = 128 }; } }
    }
}

namespace System.Windows.Media
{
    public sealed class Brushes
    {
        public static SolidColorBrush Gray { get; } = new SolidColorBrush();
        public static SolidColorBrush Red { get; } = new SolidColorBrush();
        public static SolidColorBrush Black { get; } = new SolidColorBrush();
        public static SolidColorBrush DarkOrange { get; } = new SolidColorBrush();
    }
}
