using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MCComposer.Models;
using MCComposer.ViewModels;
using MCManager.Models;
using Telerik.Windows.Controls;

namespace MCComposer.Views
{
    /// <summary>
    /// One macro's steps (the content of its pane in the composer window).
    /// </summary>
    public partial class MacroView : UserControl
    {
        private readonly MacroViewModel _viewModel;

        public MacroView(RadWindow composerWindow, MotionController mc, ComposerMacro macro, ICommand macroSelectionCommand, ICommand sizeRecalcCommand,
                         ICommand functionSelectionCommand, OnChangedValuesDelegate functionValuesDelegate)
        {
            InitializeComponent();
            _viewModel = new MacroViewModel(composerWindow, mc, macro, macroSelectionCommand, sizeRecalcCommand, functionSelectionCommand, functionValuesDelegate);
            _viewModel.GridView = FunctionsGrid;
            DataContext = _viewModel;
            // The pane's content is loaded each time its tab is shown.
            Loaded += (sender, e) => _viewModel.SelectMacro();
        }

        /// <summary>
        /// Reloads the steps after the composer file's macros were replaced.
        /// </summary>
        public void RefreshFunctions()
        {
            _viewModel.UpdateFunctions();
        }

        private void FunctionsGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _viewModel.SelectFunction(FunctionsGrid.SelectedItem as IComposerFunction);
        }

        private void FunctionsGrid_CellEditEnded(object sender, GridViewCellEditEndedEventArgs e)
        {
            _viewModel.CreateUndo();
        }

        private void Active_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.ActivateFunction((IComposerFunction)((FrameworkElement)sender).DataContext);
        }
    }
}
