/*
 * Analog signal check window that gives its view model a reference to itself and commits typed
 * numeric input when Enter is pressed.
 */
using MCManager.Models;
using MCSettings.ViewModels;
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;

namespace MCSettings.Views
{
    /// <summary>
    /// Window for checking analog signals
    /// </summary>
    public partial class CheckAnalogSignalWindow
    {
        private CheckAnalogSignalWindowViewModel _vm;

        /// <summary>
        /// Constructor
        /// </summary>
        public CheckAnalogSignalWindow()
        {
            InitializeComponent();
            _vm = new CheckAnalogSignalWindowViewModel();
            DataContext = _vm;
            _vm.Window = this;
        }

        /// <summary>
        /// Performs needed actions when enter key is pressed in numeric field.
        /// </summary>
        private void Numeric_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Only Return is handled, and other keys reach the control unchanged. Empty text
                // clears the value to null; otherwise the text is parsed by
                // DataConverter.getNumericValueDouble. The inner TextBox's text is then selected,
                // so the next entry replaces it.
                if (e.Key == Key.Return)
                {
                    if (string.IsNullOrEmpty((sender as RadNumericUpDown).ContentText))
                    {
                        (sender as RadNumericUpDown).Value = null;
                    }
                    else
                    {
                        (sender as RadNumericUpDown).Value = (DataConverter.getNumericValueDouble((sender as RadNumericUpDown).ContentText));
                    }

                    (sender as RadNumericUpDown).ChildrenOfType<TextBox>().FirstOrDefault().SelectAll();
                    // Reached only after the select step succeeds. Any exception above, such as a
                    // missing inner TextBox, is swallowed, and the key then stays unhandled.
                    e.Handled = true;
                }
            }
            catch (Exception) { }
        }
    }
}
