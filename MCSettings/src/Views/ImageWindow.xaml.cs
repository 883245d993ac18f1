/*
 * Shows an image view model built from the given path in a fixed-size window with its maximize
 * button hidden.
 */
using MCSettings.ViewModels;
using System.Windows;
using Telerik.Windows.Controls;

namespace MCSettings.Views
{
    public partial class ImageWindow : RadWindow
    {
        private ImageWindowViewModel _vm;

        public ImageWindow(string sImagePath)
        {
            InitializeComponent();
            _vm = new ImageWindowViewModel(sImagePath);
            DataContext = _vm;
            HideMaximizeButton = true;
            ResizeMode = ResizeMode.NoResize;
        }
    }
}
