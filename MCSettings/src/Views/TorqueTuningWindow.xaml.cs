/*
 * Hosts the torque tuning wizard in a window bound to a new TorqueTuningViewModel, which also gets
 * a reference back to this window. Each close, whether from wizard completion or a double left
 * click on the image, first calls the view model's OnWindowClose before the base close logic runs.
 * Enter commits numeric text as in the identification view, and F1 and F12 run the shared
 * documentation and panic commands.
 */
using System;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using MCSettings.ViewModels.Autotuning;
using System.Linq;
using MCManager.Models;
using Telerik.Windows.Controls.Wizard;

namespace MCSettings.Views
{
	public partial class TorqueTuningWindow : RadWindow
	{
		TorqueTuningViewModel viewModel;

		public TorqueTuningWindow()
		{
			this.InitializeComponent();
			this.IconTemplate = this.Resources["WindowIconTemplate"] as DataTemplate;
			viewModel = new TorqueTuningViewModel();
			this.DataContext = this.viewModel;
			this.viewModel.Window = this;
		}

		void Numeric_KeyDown(object sender, KeyEventArgs e)
		{
			try
			{
				if (e.Key == System.Windows.Input.Key.Enter)
				{
					if (String.IsNullOrEmpty((sender as RadNumericUpDown).ContentText))
						(sender as RadNumericUpDown).Value = null;
					else
						(sender as RadNumericUpDown).Value = DataConverter.getNumericValueDouble((sender as RadNumericUpDown).ContentText);
					(sender as RadNumericUpDown).ChildrenOfType<TextBox>().FirstOrDefault().SelectAll();
					e.Handled = true;
				}
			}
			catch (Exception)
			{
				//do nothing
			}
		}

		protected override void OnPreviewClosed(WindowPreviewClosedEventArgs args)
		{
			// The view model is told before base.OnPreviewClosed runs, so it can act while the
			// window still exists.
			viewModel.OnWindowClose();
			base.OnPreviewClosed(args);
		}

		private void View_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == System.Windows.Input.Key.F1)
			{
				Toolbar.Instance.DocumentationCommand.Execute(null);
			}
			if (e.Key == System.Windows.Input.Key.F12)
			{
				Statusbar.Instance.PanicCommand.Execute(null);
			}
		}

		private void Image_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// Only a left-button double click closes the window; a single click or other buttons
			// are ignored.
			if (e.ChangedButton == MouseButton.Left && e.ClickCount == 2)
			{
				this.Close();
			}
		}

		private void wizard_Completed(object sender, WizardCompletedEventArgs e)
		{
			this.Close();
		}

		private void wizard_PageLoaded(object sender, PageEventArgs e)
		{
			// Each property is assigned to itself on every page load so that its setter runs again
			// for the page just shown.
			viewModel.DesiredBandwidth = viewModel.DesiredBandwidth; //Refresh table
			viewModel.VerificationSignalAmplitude = viewModel.VerificationSignalAmplitude;//Refresh table
			viewModel.SystemResponse = viewModel.SystemResponse;//Refresh table
		}
	}
}
