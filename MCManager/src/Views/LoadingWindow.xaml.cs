using System;
using MCManager.ViewModels;
using Telerik.Windows.Controls;

namespace MCManager.Views
{
    /// <summary>
    /// Shows a LoadingViewModel's message while its operation runs; closed by the model's
    /// OnClose, from any thread.
    /// </summary>
    public partial class LoadingWindow : RadWindow
    {
        public LoadingWindow()
        {
            InitializeComponent();
        }

        public void setDataContext(LoadingViewModel viewModel)
        {
            DataContext = viewModel;
            viewModel.CloseWindow = () => Dispatcher.Invoke(new Action(Close));
        }
    }
}
