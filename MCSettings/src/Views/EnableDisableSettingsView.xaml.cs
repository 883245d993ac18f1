using System.Windows.Controls;
using System.Windows.Input;
using MCSettings.ViewModels;
using System.Diagnostics;
using MCManager;

namespace MCSettings.Views
{
    /// <summary>
    /// Interaction logic for EnableDisableSettingsView.xaml
    /// </summary>
    public partial class EnableDisableSettingsView : UserControl
    {
        #region Class Members

        private EnableDisableSettingsViewModel _vm;

        #endregion

        #region Class Constructor

        public EnableDisableSettingsView()
        {
            // Perform component initialization.
            InitializeComponent();

            // Create and set the view model backing this view.
            _vm = new EnableDisableSettingsViewModel();
            // The view builds its own view model rather than receiving one, so each instance of
            // this view has separate state.
            this.DataContext = _vm;
        }

        #endregion

        #region Class Methods

        // Help button logic.
        private void HelpTextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Open an external browser instance navigating to the appropriate help page.
            Process.Start( DocumentationLinks.sCEnableDisable );
        }

        /// <summary>
        /// Runs the I/O navigation command with no parameter and without checking CanExecute.
        /// </summary>
        private void Configure_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _vm.IONavigationCommand.Execute(null);
        }

        #endregion
    }
}
