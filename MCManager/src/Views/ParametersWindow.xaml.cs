/*
 * Hosts a ParametersWindowViewModel and hands the window to the model so its error dialogs appear
 * over it. SetMotionController passes the drive on and titles the window with its display name, or
 * N/A for none.
 */
using MCManager.Models;
using MCManager.ViewModels;
using Telerik.Windows.Controls;

namespace MCManager.Views
{
    /// <summary>
    /// All objects of a drive, read from and written to it.
    /// </summary>
    public partial class ParametersWindow : RadWindow
    {
        private readonly ParametersWindowViewModel _viewModel = new ParametersWindowViewModel();

        public ParametersWindow()
        {
            InitializeComponent();
            _viewModel.Window = this;
            DataContext = _viewModel;
        }

        public void SetMotionController(MotionController motionController)
        {
            _viewModel.SetMotionController(motionController);
            Header = "PARAMETERS: " + (motionController == null ? "N/A" : motionController.DisplayName);
        }
    }
}
