/*
 * Declares, under the System.Windows namespaces, the visibility, brush, colour and cursor types
 * the tested code uses, each holding only data or nothing at all. Colours keep their channel
 * bytes, but no brush keeps a colour: both brush constructors, the converter and the named brushes
 * all give empty SolidColorBrush objects. Tests read a Visibility by its name through ToString, so
 * the member names matter.
 */
namespace System.Windows
{
    public enum Visibility { Visible, Hidden, Collapsed }
}

namespace System.Windows.Media
{
    public abstract class Brush { }
    public sealed class SolidColorBrush : Brush
    {
        public SolidColorBrush() { }
        public SolidColorBrush(Color color) { }
    }

    public class BrushConverter : System.ComponentModel.TypeConverter
    {
        /// <summary>
        /// Ignores the context, culture and value, so any input, even text that is not a colour,
        /// gives a new empty brush.
        /// </summary>
        public override object ConvertFrom(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value) { return new SolidColorBrush(); }
    }

    public static class ColorConverter
    {
        /// <summary>
        /// Every string gives opaque black: A is 255 and R, G and B keep their default of zero,
        /// whatever the text names.
        /// </summary>
        public static object ConvertFromString(string value) { return new Color { A = 255 }; }
    }

    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        /// <summary>
        /// Always opaque; for example FromRgb(128, 128, 128) gives A 255, R 128, G 128, B 128.
        /// </summary>
        public static Color FromRgb(byte r, byte g, byte b) { return new Color { A = 255, R = r, G = g, B = b }; }
    }

    public sealed class Colors
    {
        public static Color Gray { get { return Color.FromRgb(128, 128, 128); } }
        public static Color Blue { get { return Color.FromRgb(0, 0, 255); } }
        public static Color Green { get { return Color.FromRgb(0, 128, 0); } }
        public static Color CornflowerBlue { get { return Color.FromRgb(100, 149, 237); } }
        public static Color GreenYellow { get { return Color.FromRgb(173, 255, 47); } }
    }

    public static class Brushes
    {
        public static SolidColorBrush Gray { get; } = new SolidColorBrush();
        public static SolidColorBrush Black { get; } = new SolidColorBrush();
        public static SolidColorBrush Transparent { get; } = new SolidColorBrush();
        public static SolidColorBrush LightGray { get; } = new SolidColorBrush();
        public static SolidColorBrush Red { get; } = new SolidColorBrush();
    }
}

namespace System.Windows.Input
{
    public sealed class Cursor { }
    /// <summary>
    /// Wait is null, so setting Mouse.OverrideCursor to it leaves the override null.
    /// </summary>
    public static class Cursors { public static Cursor Wait { get { return null; } } }
    public static class Mouse { public static Cursor OverrideCursor { get; set; } }
}
