/*
 * Dialog for configuring monitoring mode. It creates and binds its own view model, gives it this
 * window, and puts the initial focus on Cancel. Pressing Enter in a numeric box commits the typed
 * text at once.
 */
using MCTools.ViewModels;
using Telerik.Windows.Controls;
using System;
using System.Linq;
using System.Windows.Input;

namespace MCTools.Views
{
    public partial class ConfigureMonitoringModeWindow : RadWindow
    {
        private ConfigureMonitoringModeViewModel _viewModel;

        public ConfigureMonitoringModeWindow()
        {
            InitializeComponent();
            _viewModel = new ConfigureMonitoringModeViewModel();
            _viewModel.Window = this;
            this.DataContext = _viewModel;

            FocusManager.SetFocusedElement(this, this.CancelButton);
        }

        private void Numeric_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (e.Key == System.Windows.Input.Key.Return)
                {
                    if (String.IsNullOrEmpty(((RadNumericUpDown)sender).ContentText))
                    {
                        ((RadNumericUpDown)sender).Value = null;
                    }
                    else
                    {
                        ((RadNumericUpDown)sender).Value = Convert.ToDouble(((RadNumericUpDown)sender).ContentText);
                    }

                    ((RadNumericUpDown)sender).ChildrenOfType<System.Windows.Controls.TextBox>().FirstOrDefault().SelectAll();
                    e.Handled = true;
                }
            }
            catch (Exception)
            { }
        }
    }
}
