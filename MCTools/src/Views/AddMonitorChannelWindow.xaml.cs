/*
 * Monitor-channel dialog set up like the add-channel dialog: its own view model is given this
 * window and bound as DataContext, it uses the same localized header, and focus starts in the
 * filter box.
 */
using MCTools.ViewModels;
using MCLocalization.Resources;
using Telerik.Windows.Controls;
using System.Windows;
using System.Windows.Input;

namespace MCTools.Views
{
    public partial class AddMonitorChannelWindow : RadWindow
    {
        private AddMonitorChannelViewModel _vm;
        public AddMonitorChannelWindow()
        {
            InitializeComponent();
            
            _vm = new AddMonitorChannelViewModel();
            _vm.Window = this;
            this.DataContext = _vm;

            this.Header = ResourceTexts.ScopeAddChannelWindowHeaderText;
            FocusManager.SetFocusedElement(this, textBoxFilterValue);                    
        }

        /// <summary>
        /// Clicking the advanced checkbox asks the view model to refresh its advanced settings.
        /// </summary>
        private void ShowAdvancedCheckBox_Click(object sender, RoutedEventArgs e)
        {
            _vm.UpdateAdvancedSettings();
        }
    }
}
