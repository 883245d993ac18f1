/*
 * Polling-mode configuration dialog built like the monitoring-mode one. Its own view model is told
 * about this window and bound as DataContext, and focus starts on Cancel. Enter in a numeric box
 * commits the typed text.
 */
using MCTools.ViewModels;
using Telerik.Windows.Controls;
using System;
using System.Linq;
using System.Windows.Input;

namespace MCTools.Views
{
    public partial class ConfigurePollingModeWindow : RadWindow
    {
        private ConfigurePollingModeViewModel _viewModel;

        public ConfigurePollingModeWindow()
        {
            InitializeComponent();
            _viewModel = new ConfigurePollingModeViewModel();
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
