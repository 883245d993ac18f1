/*
 * User control for drive faults that binds a new DriveFaultsViewModel. Its button opens the
 * drive-faults documentation link with Process.Start, which hands the string to the default shell
 * handler.
 */
using MCTools.ViewModels;
using MCManager;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace MCTools.Views
{
    public partial class DriveFaultsView : UserControl
    {
        private DriveFaultsViewModel _vm;
        public DriveFaultsView()
        {
            InitializeComponent();
            _vm = new DriveFaultsViewModel();
            this.DataContext = _vm;
        }

        private void RadButton_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(DocumentationLinks.sCDriveFaultsDocumentation);
        }
    }
}
