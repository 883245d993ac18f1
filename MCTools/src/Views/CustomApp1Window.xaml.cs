/*
 * Code-behind for a Telerik RadWindow that creates its own view model, hands the view model a
 * reference to the window, and sets it as the data context. Before the base close handling runs,
 * the view model is told the window is closing. F1 and F12 run commands on the shared Toolbar and
 * Statusbar instances. A left double-click on the image closes the window.
 */
using System.Windows.Input;
using MCManager.Models;
using Telerik.Windows.Controls;
using MCTools.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace MCTools.Views
{
    /// <summary>
    /// Interaction logic for CustomApp1Window.xaml
    /// </summary>
    public partial class CustomApp1Window : RadWindow
    {
        private CustomApp1WindowViewModel _vm;

        #region Constructors

        public CustomApp1Window()
        {
            InitializeComponent();
            // The icon template is looked up in the window's resources by key; the `as` cast
            // yields null if the entry is missing or is not a DataTemplate.
            IconTemplate = this.Resources["WindowIconTemplate"] as System.Windows.DataTemplate;
            this._vm = new CustomApp1WindowViewModel();
            _vm.Window = this;
            this.DataContext = _vm;
        }

        #endregion Constructors

        #region Methods


        protected override void OnPreviewClosed(WindowPreviewClosedEventArgs args) {
            // The view model is notified first, ahead of the base preview-close handling.
            _vm.OnWindowClosed();
            base.OnPreviewClosed(args);
        }


        private void View_PreviewKeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.F1) {
                Toolbar.Instance.DocumentationCommand.Execute(null);
            }

            else if (e.Key == Key.F12) {
                // Any other key passes through untouched, since e.Handled is never set here.
                Statusbar.Instance.PanicCommand.Execute(null);
            }
        }

        private void Image_MouseDown(object sender, MouseButtonEventArgs e) {
            // Only a left-button double-click closes the window; single clicks and other buttons
            // do nothing.
            if (e.ChangedButton == MouseButton.Left && e.ClickCount == 2) {
                Close();
            }
        }

        #endregion Methods
    }
}
