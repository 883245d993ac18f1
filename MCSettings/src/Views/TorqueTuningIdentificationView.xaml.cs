/*
 * Lets the user commit typed numbers with Enter and restores the Value bindings of four numeric
 * fields when the matching buttons are clicked. Each NumN_Loaded handler caches its field's
 * binding expression. ApplyR, ApplyL and Identify re-attach the cached ParentBinding to any field
 * that no longer has a binding on Value, so the Loaded handlers must run before these clicks. The
 * key handlers also send F1 and F12 to the shared toolbar and status bar commands.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using MCManager.Models;
using System.Linq;

namespace MCSettings.Views
{
	public partial class TorqueTuningIdentificationView : UserControl
	{
		/// <summary>
		/// Filled by the Loaded handlers of Num1 to Num4 in turn. Each stays null until its field
		/// has loaded, or if the field had no Value binding at that moment.
		/// </summary>
		private System.Windows.Data.BindingExpression valueBindingExpression1;
		private System.Windows.Data.BindingExpression valueBindingExpression2;
		private System.Windows.Data.BindingExpression valueBindingExpression3;
		private System.Windows.Data.BindingExpression valueBindingExpression4;

		public TorqueTuningIdentificationView()
		{
			this.InitializeComponent();
		}

		void Numeric_KeyDown(object sender, KeyEventArgs e)
		{
			try
			{
				if (e.Key == System.Windows.Input.Key.Enter)
				{
					// Empty text sets the value to null, and any other text is parsed by
					// DataConverter. Any exception, such as from a sender that is not a
					// RadNumericUpDown, is swallowed and the Enter key is left unhandled.
					if (String.IsNullOrEmpty((sender as RadNumericUpDown).ContentText))
						(sender as RadNumericUpDown).Value = null;
					else
						(sender as RadNumericUpDown).Value = DataConverter.getNumericValueDouble((sender as RadNumericUpDown).ContentText);
					(sender as RadNumericUpDown).ChildrenOfType<TextBox>().FirstOrDefault().SelectAll();
					// Marking Enter handled after selecting all text keeps it from going further,
					// so the user can type over the committed number at once.
					e.Handled = true;
				}
			}
			catch(Exception)
			{
				//do nothing
			}
		}

		private void View_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// As a preview handler this runs before the focused child sees the key. The key is not
			// marked handled, so it still reaches that child.
			if (e.Key == System.Windows.Input.Key.F1)
			{
				Toolbar.Instance.DocumentationCommand.Execute(null);
			}
			if(e.Key == System.Windows.Input.Key.F12)
			{
				Statusbar.Instance.PanicCommand.Execute(null);
			}
		}

		private void Num1_Loaded(object sender, RoutedEventArgs e)
		{
			valueBindingExpression1 = Num1.GetBindingExpression(RadNumericUpDown.ValueProperty);
		}

		private void Num2_Loaded(object sender, RoutedEventArgs e)
		{
			valueBindingExpression2 = Num2.GetBindingExpression(RadNumericUpDown.ValueProperty);
		}

		private void Num3_Loaded(object sender, RoutedEventArgs e)
		{
			valueBindingExpression3 = Num3.GetBindingExpression(RadNumericUpDown.ValueProperty);
		}

		private void Num4_Loaded(object sender, RoutedEventArgs e)
		{
			valueBindingExpression4 = Num4.GetBindingExpression(RadNumericUpDown.ValueProperty);
		}

		private void ApplyR_Click(object sender, RoutedEventArgs e)
		{
			// GetBindingExpression returns null once the binding is gone. Only then is the cached
			// binding re-applied, so a live binding is never replaced.
			if(Num1.GetBindingExpression(RadNumericUpDown.ValueProperty) == null)
				Num1.SetBinding(RadNumericUpDown.ValueProperty, valueBindingExpression1.ParentBinding);
		}

		private void ApplyL_Click(object sender, RoutedEventArgs e)
		{
			if (Num2.GetBindingExpression(RadNumericUpDown.ValueProperty) == null)
				Num2.SetBinding(RadNumericUpDown.ValueProperty, valueBindingExpression2.ParentBinding);
		}

		private void Identify_Click(object sender, RoutedEventArgs e)
		{
			if (Num3.GetBindingExpression(RadNumericUpDown.ValueProperty) == null)
				Num3.SetBinding(RadNumericUpDown.ValueProperty, valueBindingExpression3.ParentBinding);
			if (Num4.GetBindingExpression(RadNumericUpDown.ValueProperty) == null)
				Num4.SetBinding(RadNumericUpDown.ValueProperty, valueBindingExpression4.ParentBinding);
		}
	}
}
