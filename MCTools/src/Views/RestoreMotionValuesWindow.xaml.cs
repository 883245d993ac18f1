/*
 * Dialog code-behind that creates its view model, gives it a reference to this window and binds it
 * as the DataContext. Each checkbox click asks the view model to recompute the selection.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MCTools.ViewModels;
using Telerik.Windows.Controls;

namespace MCTools.Views
{
	/// <summary>
	/// Interaction logic for RestoreMotionValuesWindow.xaml
	/// </summary>
	public partial class RestoreMotionValuesWindow : RadWindow
	{
		private RestoreMotionValuesWindowViewModel _vm;

		public RestoreMotionValuesWindow()
		{
			InitializeComponent();

			// Caps the tree list at three quarters of the primary screen height; a 1080-pixel
			// screen gives 810.
			radTreeListView.MaxHeight = SystemParameters.PrimaryScreenHeight * 3.0 / 4.0;

			_vm = new RestoreMotionValuesWindowViewModel();
			_vm.Window = this;
			this.DataContext = _vm;

			// The OK button starts with focus.
			FocusManager.SetFocusedElement(this, OkButton);
		}

		private void CheckBox_Click(object sender, RoutedEventArgs e)
		{
			_vm.UpdateSelected();
		}
	}
}
