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
}
