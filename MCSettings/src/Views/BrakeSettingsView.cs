/*
 * Hosts the brake settings screen. The constructor creates a BrakeSettingsViewModel and makes it
 * the data context. The handlers commit numeric input on Enter, start a process for the brake help
 * target, or pass navigation on to the view model's IO command.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using MCSettings.ViewModels;
using System.Diagnostics;
using MCManager;
using MCManager.Models;

namespace MCSettings.Views
{
    /// <summary>
    /// View for brake settings
    /// </summary>
    public partial class BrakeSettingsView : UserControl
    {
        private BrakeSettingsViewModel _vm;

        /// <summary>
        /// The constructor of the class
        /// </summary>
        public BrakeSettingsView()
        {
            InitializeComponent();
            _vm = new BrakeSettingsViewModel();
            DataContext = _vm;
        }

        /// <summary>
        /// When Enter is pressed, this commits the typed text at once instead of waiting for focus
        /// to leave. Empty text clears the value to null, and any other text is converted by
        /// DataConverter.getNumericValueDouble. The text is then selected in full so the next entry
        /// replaces it.
        /// </summary>
        private void Numeric_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    if (string.IsNullOrEmpty((sender as RadNumericUpDown).ContentText))
                    {
                        ((sender as RadNumericUpDown)).Value = null;
                    }
                    else
                    {
                        (sender as RadNumericUpDown).Value = DataConverter.getNumericValueDouble(((sender as RadNumericUpDown).ContentText));
                    }
                    (sender as RadNumericUpDown).ChildrenOfType<TextBox>().FirstOrDefault().SelectAll();
                    // Marks Enter as consumed so it goes no further.
                    e.Handled = true;
                }
            }
            catch (Exception ex) { }
        }

        private void HelpTextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Process.Start(DocumentationLinks.sCBrake);
        }

        private void Configure_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _vm.IONavigationCommand.Execute(null);
        }
    }
}
