/*
 * Add-channel dialog that creates its own view model, gives it this window, binds it as
 * DataContext, sets the localized header and starts with keyboard focus in the filter text box.
 */
using MCTools.ViewModels;
using MCLocalization.Resources;
using Telerik.Windows.Controls;
using System.Windows.Input;

namespace MCTools.Views
{
    public partial class AddChannelWindow : RadWindow
    {
        private AddChannelWindowViewModel _vm;
        public AddChannelWindow()
        {
            InitializeComponent();

            _vm = new AddChannelWindowViewModel();
            _vm.Window = this;
            this.DataContext = _vm;

            this.Header = ResourceTexts.ScopeAddChannelWindowHeaderText;
            FocusManager.SetFocusedElement(this, textBoxFilterValue);            
        }
    }
}
