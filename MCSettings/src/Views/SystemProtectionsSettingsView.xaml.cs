using System;
using System.Windows.Controls;
using System.Windows.Input;
using MCSettings.ViewModels;
using System.Diagnostics;
using MCManager;
using MCManager.Models;
using Telerik.Windows.Controls;
using System.Dynamic;
using System.Linq;

namespace MCSettings.Views
{
    /// <summary>
    /// Interaction logic for SystemProtectionsSettingsView.xaml
    /// </summary>
    public partial class SystemProtectionsSettingsView : UserControl
    {
        #region Class Members

        private SystemProtectionsSettingsViewModel _vm;

        #endregion

        #region Class Constructor

        public SystemProtectionsSettingsView()
        {
            // Perform component initialization.
            InitializeComponent();

            // Create and set the view model backing this view.
            _vm = new SystemProtectionsSettingsViewModel();
            // Built here rather than injected, so each instance of this view holds its own view
            // model.
            this.DataContext = _vm;
        }

        #endregion

        #region Class Methods

        // Help button logic.
        private void HelpTextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Open an external browser instance navigating to the appropriate help page.
            Process.Start(DocumentationLinks.sCSystemProtections);
        }

        // When the user hits Enter update the numeric value
        //  and select all of the input text.
        private void Numeric_KeyDown(object sender, KeyEventArgs e)
        {
            // Attempt to catch all exceptions generated below.
            try
            {
                // Return is the only commit key, and a blank box becomes null rather than a parsed
                // number. Every exception is swallowed: if parsing fails the old Value stays, and
                // if no inner TextBox is found after a successful parse the value is already
                // updated while e.Handled stays false.
                if (e.Key == Key.Return)
                {
                    // If the text box is empty update the undelying value to null.
                    // This will update the backing model to appropriately display
                    // -NaN or ensure that an empty string value in the GUI does not
                    // change the drive parameters, etc.
                    if (string.IsNullOrEmpty((sender as RadNumericUpDown).ContentText))
                    {
                        (sender as RadNumericUpDown).Value = default( Nullable<double> );
                    }
                    else
                    {
                        // Update the value behind this rad numeric up down to sender's content text.
                        (sender as RadNumericUpDown).Value = DataConverter.getNumericValueDouble((sender as RadNumericUpDown).ContentText);
                    }
                    
                    // Automatically select all of the text in the update rad numeric up down
                    // for easy further modification.
                    (sender as RadNumericUpDown).ChildrenOfType<TextBox>().FirstOrDefault().SelectAll();
                    // Indicate that this event has been handled.
                    e.Handled = true;
                }
            }

            // Catch all exceptions
            catch ( Exception ) {}
        }

        /// <summary>
        /// Executes the motor navigation command with a null parameter; CanExecute is not
        /// consulted.
        /// </summary>
        private void ConfigureMotor_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _vm.MotorNavigationCommand.Execute(null);
        }

        #endregion
    }
}
