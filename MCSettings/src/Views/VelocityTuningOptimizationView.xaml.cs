/*
 * Gives a tuning view keyboard handling on top of its XAML layout: Enter commits what is typed in
 * numeric fields, while F1 and F12 call commands on the shared toolbar and status bar.
 */
#region Using directives

using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using MCManager.Models;
using Telerik.Windows.Controls;

#endregion // Using directives


namespace MCSettings.Views
{
    public partial class VelocityTuningOptimizationView : UserControl
    {
        #region Constructor

        public VelocityTuningOptimizationView()
        {
            InitializeComponent();
        }
        #endregion // Constructor

        #region Events

        /// <summary>
        /// Empty text on Enter clears the control's Value. Other text goes through DataConverter
        /// and the result becomes Value, then all the inner text is selected.
        /// </summary>
        private void Numeric_KeyDown(object sender, KeyEventArgs e)
        {
            // Exceptions are caught and ignored, so a failure leaves Handled false.
            try
            {
                if (e.Key == Key.Enter)
                {
                    if (string.IsNullOrEmpty((sender as RadNumericUpDown).ContentText))
                    {
                        (sender as RadNumericUpDown).Value = null;
                    }
                    else
                    {
                        (sender as RadNumericUpDown).Value = DataConverter.getNumericValueDouble((sender as RadNumericUpDown).ContentText);
                    }
                    ((sender as RadNumericUpDown).ChildrenOfType<TextBox>()).FirstOrDefault().SelectAll();
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
            }
        }

        private void View_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Other keys pass through untouched, and even F1 and F12 are not marked handled.
            if (e.Key == Key.F1)
            {
                Toolbar.Instance.DocumentationCommand.Execute(null);
            }
            else if (e.Key == Key.F12)
            {
                Statusbar.Instance.PanicCommand.Execute(null);
            }
        }
        #endregion //Events
    }
}
