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
    public static class Brushes
    {
        private static readonly SolidColorBrush _black = new SolidColorBrush(), _darkOrange = new SolidColorBrush();
        public static SolidColorBrush Black { get { return _black; } }
        public static SolidColorBrush DarkOrange { get { return _darkOrange; } }
    }
}
