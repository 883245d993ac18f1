/*
 * Dialog that edits a chart's linear axis through an EditAxisViewModel, which is also given a
 * reference back to this window. Every way of closing, Escape included, passes through
 * OnPreviewClosed, which reverts the axis to its starting values unless the view model's
 * SaveParameters flag is set.
 */
using MCManager.Models;
using MCTools.ViewModels;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;

namespace MCTools.Views
{
    public partial class EditAxisWindow : RadWindow
    {
        EditAxisViewModel _viewModel;

        public EditAxisWindow(Telerik.Windows.Controls.ChartView.LinearAxis editedLinearAxis, string chartName)
        {
            this.InitializeComponent();

            _viewModel = new EditAxisViewModel(editedLinearAxis);
            _viewModel.Window = this;

            this.DataContext = _viewModel;

            // Inserts a space before the name's last character and puts it ahead of the XAML
            // header, so "Chart1" gives "Chart 1 - " plus the header; an empty name makes
            // Substring throw.
            this.Header = chartName.Substring(0, chartName.Length - 1) + " " + chartName.Substring(chartName.Length - 1) + " - " + (this.Header);

            FocusManager.SetFocusedElement(this, CancelButton);
        }

        private void Numeric_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    if (string.IsNullOrEmpty(((RadNumericUpDown)sender).ContentText))
                    {
                        ((RadNumericUpDown)sender).Value = null;
                    }
                    else
                    {
                        ((RadNumericUpDown)sender).Value = Convert.ToDouble(((RadNumericUpDown)sender).ContentText);
                    }

                    ((RadNumericUpDown)sender).ChildrenOfType<TextBox>().FirstOrDefault().SelectAll();
                    e.Handled = true;
                }
            }
            catch (Exception)
            {/*ignore*/}
        }

        protected override bool OnPreviewClosed()
        {
            if(!_viewModel.SaveParameters)
            {
                _viewModel.RestoreInitialValues();
            }
            return base.OnPreviewClosed();
        }

        private void RadWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }
    }
}
