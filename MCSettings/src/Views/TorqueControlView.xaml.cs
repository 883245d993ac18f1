/*
 * Code-behind for the torque control loop settings view. It creates its own
 * TorqueControlViewModel, makes it the DataContext, and forwards mouse clicks to that view model's
 * navigation commands or its low-pass filter flag. Numeric fields commit typed text on Enter, and
 * the help text passes DocumentationLinks.sCLoopsCurrent to Process.Start.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

using MCSettings.ViewModels;
using MCManager.Models;
using Telerik.Windows.Controls;
using MCManager;

namespace MCSettings.Views
{
    /// <summary>
    /// UserControl for torque control loop configuration
    /// </summary>
    public partial class TorqueControlView : UserControl
    {
        /// <summary>
        /// Assigned once in the constructor. Every handler below reads it, so the bindings and the
        /// handlers share one instance.
        /// </summary>
        private TorqueControlViewModel _vm;

        public TorqueControlView()
        {
            this.InitializeComponent();
            this._vm = new TorqueControlViewModel();

            this.DataContext = this._vm;
        }

        private void Numeric_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // On Return, empty text sets Value to null and any other text is parsed with
                // DataConverter.getNumericValueDouble. The inner TextBox is then fully selected
                // and the key is marked handled. An exception stops the steps wherever it occurs
                // and leaves the key unhandled.
                if (e.Key == Key.Return)
                {
                    if (string.IsNullOrEmpty((sender as RadNumericUpDown).ContentText))
                    {
                        (sender as RadNumericUpDown).Value = null;
                    }
                    else
                    {
                        (sender as RadNumericUpDown).Value = DataConverter.getNumericValueDouble((sender as RadNumericUpDown).ContentText);
                    }

                    (sender as RadNumericUpDown).ChildrenOfType<TextBox>().FirstOrDefault().SelectAll();
                    e.Handled = true;
                }
            }
            catch (Exception)
            { }
        }

        private void HelpTextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start(DocumentationLinks.sCLoopsCurrent);
        }

        private void ConfigureLimits_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this._vm.LimitsNavigationCommand.Execute(null);
        }

        private void ConfigureSystemProtections_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this._vm.SystemProtectionsNavigationCommand.Execute(null);
        }

        private void shapeSelector_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Each click flips the flag, so two clicks restore the starting state.
            this._vm.TorqueDemandLowPassFilterEnabled = !this._vm.TorqueDemandLowPassFilterEnabled;
        }
    }
}
