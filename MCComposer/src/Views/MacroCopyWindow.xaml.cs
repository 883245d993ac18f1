using MCComposer.Models;
using MCComposer.ViewModels;
using Telerik.Windows.Controls;

namespace MCComposer.Views
{
    /// <summary>
    /// Asks where to copy or move the steps of a macro.
    /// </summary>
    public partial class MacroCopyWindow : RadWindow
    {
        public MacroCopyWindow(ComposerFile composerFile, ushort u16MacroOrigin)
        {
            InitializeComponent();
            MacroCopyWindowViewModel viewModel = new MacroCopyWindowViewModel(composerFile, u16MacroOrigin);
            viewModel.Window = this;
            DataContext = viewModel;
        }
    }
}
