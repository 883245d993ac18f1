/*
 * Code-behind for a position control. When Return is pressed in a numeric box, it parses the box's
 * typed text; a button click resets the target position to zero; and F12 runs the view model's
 * disable-motor command if that command can execute.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MCManager.Models;
using MCTools.ViewModels;
using Telerik.Windows.Controls;

namespace MCTools.Views
{
	/// <summary>
	/// Interaction logic for PositionView.xaml
	/// </summary>
	public partial class PositionView : UserControl
	{
		public PositionView()
		{
			InitializeComponent();
		}

		private void Numeric_KeyDown(Object sender, KeyEventArgs e)
		{
			try
			{
				// Select all text in the Numeric after editing is finished.
				if (e.Key == Key.Return)
				{
					// Empty text clears the value to null instead of being parsed, so the box can
					// be left blank.
					if (String.IsNullOrEmpty((sender as RadNumericUpDown).ContentText))
					{
						(sender as RadNumericUpDown).Value = null;
					}
					else
					{
						(sender as RadNumericUpDown).Value = DataConverter.getNumericValueDouble((sender as RadNumericUpDown).ContentText);
					}

					(sender as RadNumericUpDown).ChildrenOfType<TextBox>().FirstOrDefault().SelectAll();
					// Marking Return handled stops it from bubbling on to ancestor key handlers.
					e.Handled = true;
				}
			}
			catch (Exception)
			{ }
		}
		
		private void GoHome_Click(Object sender, RoutedEventArgs e)
		{
			TargetPositionNumericUpDown.Value = 0;
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			var vm = this.DataContext as PositionViewModel;

			// F12 does nothing when the DataContext is not a PositionViewModel, and the key is
			// still passed to the base handler either way.
			if(e.Key == Key.F12 && vm != null && vm.DisableMotorCommand.CanExecute(null))
			{
				vm.DisableMotorCommand.Execute(null);
			}

			base.OnKeyDown(e);
		}
	}
}
