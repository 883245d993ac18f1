/*
 * Hosts motion tooling in a RadWindow that builds its own MotionWindowViewModel, gives it a
 * reference back to the window and makes it the DataContext. Keyboard shortcuts and toolbar
 * buttons do no work here. They forward to the shared Toolbar and Statusbar instances or to
 * commands carried by each button's Tag, so this window triggers the same actions as the main
 * toolbar. When closing, the view model is told first, then base close handling runs.
 */
using MCManager.Models;
using MCTools.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;

namespace MCTools.Views
{
    public partial class MotionWindow : RadWindow
    {
        MotionWindowViewModel _vm;

        public MotionWindow()
        {
            this.InitializeComponent();

            // If the resource is absent or is not a DataTemplate, the as cast yields null instead
            // of throwing, and the window gets no custom icon.
            this.IconTemplate = this.Resources["WindowIconTemplate"] as DataTemplate;

            _vm = new MotionWindowViewModel();
            // The back-reference is set before the DataContext, so the view model can reach the
            // window by the time bindings first read it.
            _vm.Window = this;

            this.DataContext = _vm;
        }

        /// <summary>
        /// Lets the view model react before the close goes ahead.
        /// </summary>
        protected override void OnPreviewClosed(WindowPreviewClosedEventArgs args)
        {
            _vm.OnWindowClosed();
            base.OnPreviewClosed(args);
        }

        #region WindowCommands
        /// <summary>
        /// PreviewKeyDown sees the shortcuts before child controls can consume them. Only the first
        /// matching key runs, because each branch returns.
        /// </summary>
        private void View_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                // F1 and F12 need no modifier, so they fire even while a child control has focus
                // and is editing text.
                Toolbar.Instance.DocumentationCommand.Execute(null);
                return;
            }

            if (e.Key == Key.F12)
            {
                Statusbar.Instance.PanicCommand.Execute(null);
                return;
            }

            // While Alt is held, WPF reports Key.System and puts the real key in SystemKey. Only
            // left Alt counts, so right Alt combinations are ignored.
            if (e.SystemKey == Key.M && e.Key == Key.System && e.KeyboardDevice.IsKeyDown(Key.LeftAlt))
            {
                Toolbar.Instance.SimulateMotionToolbarItemClick();
                return;
            }

            if (e.SystemKey == Key.S && e.Key == Key.System && e.KeyboardDevice.IsKeyDown(Key.LeftAlt))
            {
                Toolbar.Instance.SimulateScopeToolbarItemClick();
                return;
            }

            if (e.SystemKey == Key.C && e.Key == Key.System && e.KeyboardDevice.IsKeyDown(Key.LeftAlt))
            {
                Toolbar.Instance.SimulateComposerToolbarItemClick();
                return;
            }

            if (e.SystemKey == Key.U && e.Key == Key.System && e.KeyboardDevice.IsKeyDown(Key.LeftAlt))
            {
                Toolbar.Instance.SimulateUnitsToolbarItemClick();
                return;
            }

            if (e.SystemKey == Key.O && e.Key == Key.System && e.KeyboardDevice.IsKeyDown(Key.LeftAlt))
            {
                Toolbar.Instance.SimulateOptionsToolbarItemClick();
                return;
            }


            if (e.SystemKey == Key.A && e.Key == Key.System && e.KeyboardDevice.IsKeyDown(Key.LeftAlt))
            {
                Toolbar.Instance.SimulateAboutToolbarItemClick();
                return;
            }

            if (e.SystemKey == Key.I && e.Key == Key.System && e.KeyboardDevice.IsKeyDown(Key.LeftAlt))
            {
                Application.Current.MainWindow.Activate();
                return;
            }
        }

        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left double-click closes; a single click or any other button does nothing.
            if (e.ChangedButton == MouseButton.Left && e.ClickCount == 2)
            {
                this.Close();
            }
        }

        private void ToolbarButton_Click(object sender, RoutedEventArgs e)
        {
            // Each button's Tag must hold a ToolbarButton, or this cast throws.
            MCManager.Models.ToolbarButton toolbarButton = (MCManager.Models.ToolbarButton)((Button)sender).Tag;

            if (toolbarButton.ToolbarCommand != null)
            {
                // Buttons whose command is null are ignored, and every command runs with a null
                // parameter.
                toolbarButton.ToolbarCommand.Execute(null);
            }
        }

        #endregion // WindowCommands
    }
}
