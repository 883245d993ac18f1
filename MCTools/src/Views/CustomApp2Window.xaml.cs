/*
 * Custom application window. It loads its title-bar icon template from resources, creates and
 * binds its view model with a reference to this window, and lets the view model react before the
 * window closes. Preview key handling maps F1 to the documentation command and F12 to the panic
 * command from the shared toolbar and status bar instances. Double-clicking the icon image closes
 * the window.
 */
using MCTools.ViewModels;
using Telerik.Windows.Controls;
using MCManager.Models;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MCTools.Views
{
    public partial class CustomApp2Window : RadWindow
    {
        private CustomApp2WindowViewModel _vm;
        public CustomApp2Window()
        {
            InitializeComponent();

            // this header template is used for the small 16x16 icon in the win title
            this.IconTemplate = this.Resources["WindowIconTemplate"] as DataTemplate;
                        
            _vm = new CustomApp2WindowViewModel();            
            _vm.Window = this;
            this.DataContext = _vm;            
        }

        protected override void OnPreviewClosed(WindowPreviewClosedEventArgs args)
        {
            // Notifying the view model before calling base lets it act while the close is still in
            // its preview stage.
            _vm.OnWindowClosed();
            base.OnPreviewClosed(args);
        }

        /// <summary>
        /// catch F1 and F12 for help and panic on window level
        /// </summary>
        private void View_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                MCManager.Models.Toolbar.Instance.DocumentationCommand.Execute(null);
                return;
            }

            if (e.Key == Key.F12)
            {
                MCManager.Models.Statusbar.Instance.PanicCommand.Execute(null);                
                return;
            }
        }

        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if(e.ChangedButton == MouseButton.Left)
            {
                if(e.ClickCount == 2)
                {
                    this.Close();
                }
            }
        }
    }
}
