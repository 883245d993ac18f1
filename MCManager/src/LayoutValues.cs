using System.Windows.Media;

namespace MCManager
{
    /// <summary>
    /// Brushes shared by the pages: a value as on the drive (Base) or edited (Modified), the
    /// wizard results and the status bar backgrounds.
    /// </summary>
    public static class LayoutValues
    {
        public static Brush BaseBrush { get { return Brushes.Black; } }
        public static Brush ModifiedBrush { get { return Brushes.DarkOrange; } }
        public static Brush WizardErrorBrush { get { return Brushes.Red; } }
        public static Brush WizardSuccessBrush { get { return Brushes.Green; } }
        public static Brush StatusBarBackgroundDefaultBrush { get { return Brushes.SteelBlue; } }
        public static Brush StatusBarBackgroundRedBrush { get { return Brushes.Firebrick; } }
        public static Brush StatusBarBackgroundGreenBrush { get { return Brushes.ForestGreen; } }
        public static Brush StatusBarBackgroundCorporativeGreenBrush { get { return Brushes.SeaGreen; } }
    }
}
