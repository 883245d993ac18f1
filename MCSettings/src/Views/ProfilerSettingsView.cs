/*
 * Hosts the profiler settings screen. The constructor creates a ProfilerSettingsViewModel as the
 * data context, numeric fields commit their typed text on Enter, and clicking the help text block
 * starts a process with the profiler help target.
 */
using MCManager;
using MCManager.Models;
using MCManager.Models.Enums;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using MCSettings.ViewModels;

namespace MCSettings.Views
{
    /// <summary>
    /// User control for the profiler view
    /// </summary>
    public partial class ProfilerSettingsView : UserControl
    {
        private ProfilerSettingsViewModel _vm;

        /// <summary>
        /// The constructor of the class
        /// </summary>
        public ProfilerSettingsView()
        {
            InitializeComponent();
            _vm = new ProfilerSettingsViewModel();
            DataContext = _vm;
        }

        /// <summary>
        /// Empty text clears the value to null instead of being converted. After the value is set,
        /// the text is selected in full so typing replaces it, and Handled stops Enter here.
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
                    e.Handled = true;
                }
            }
            catch (Exception ex) { }
        }

        private void HelpTextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Process.Start is given the profiler help string from DocumentationLinks.sCProfiler.
            Process.Start(DocumentationLinks.sCProfiler);
        }
    }
}
