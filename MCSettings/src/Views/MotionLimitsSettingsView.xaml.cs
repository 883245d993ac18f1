using System;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Navigation;
using MCSettings.ViewModels;
using System.Diagnostics;
using MCManager;
using MCManager.Models;
using Telerik.Windows.Controls.ChartView;
using System.Dynamic;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;

using System.Windows.Media.Animation;
using System.Linq;
using MCSettings.Views;

namespace MCSettings.Views
{
    /// <summary>
    /// Interaction logic for MotionLimitsSettingsView.xaml
    /// </summary>
    public partial class MotionLimitsSettingsView : UserControl
    {
        #region Class Members

        private MotionLimitsSettingsViewModel _vm;

        #endregion

        #region Class Constructor

        public MotionLimitsSettingsView()
        {
            // Perform component initialization.
            InitializeComponent();

            // Create and set the view model backing this view.
            _vm = new MotionLimitsSettingsViewModel();
            // The view creates its own view model, so every instance of this view starts with
            // fresh state.
            this.DataContext = _vm;
        }

        #endregion

        #region Class Methods

        // When the user hits Enter update the numeric value
        //  and select all of the input text.
        private void Numeric_KeyDown(object sender, KeyEventArgs e)
        {
            // Attempt to catch all exceptions generated below.
            try
            {
                // Only Return commits; other keys are left unhandled so typing proceeds normally.
                // Empty text sets Value to null instead of being parsed. Any exception is
                // swallowed: a parse failure leaves Value unchanged, while a failure during text
                // selection leaves the new Value set but the key unhandled.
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

        // Help button logic.
        private void HelpTextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Open an external browser instance navigating to the appropriate help page.
            Process.Start(DocumentationLinks.sCLimits);
        }

        /// <summary>
        /// Shared by both Configure Motor links; runs the motor navigation command with no
        /// parameter and no CanExecute check.
        /// </summary>
        private void ConfigureMotor_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _vm.MotorNavigationCommand.Execute(null);
        }

        #endregion
    }
}
