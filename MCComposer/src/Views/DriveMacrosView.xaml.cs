using System.Windows.Controls;
using MCComposer.ViewModels;

namespace MCComposer.Views
{
    /// <summary>
    /// Page of the macros held by a drive (the navigation parameter ID names the drive).
    /// </summary>
    public partial class DriveMacrosView : UserControl
    {
        public DriveMacrosView()
        {
            InitializeComponent();
            DataContext = new DriveMacrosViewModel();
            for (int i = 0; i < 60; i++)
            {
                ComposerView.CreateMacroButton(MacroButtons, i, new DriveMacrosGridStyleConverter(), null);
            }
        }
    }
}
