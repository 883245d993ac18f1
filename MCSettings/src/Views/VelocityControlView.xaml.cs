/*
 * Code-behind for the velocity control loop settings view. It creates a VelocityControlViewModel
 * as its DataContext, commits numeric entries on Enter, passes DocumentationLinks.sCLoopVelocity
 * to Process.Start, and routes clicks to the view model's navigation commands. Sensor navigation
 * runs only when the matching view model flag allows it.
 */
using MCManager;
using MCManager.Models;
using MCSettings.ViewModels;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;

namespace MCSettings.Views
{
    /// <summary>
    /// UserControl for velocity control loop configuration
    /// </summary>
    public partial class VelocityControlView : UserControl
    {
        private VelocityControlViewModel _vm;

        public VelocityControlView()
        {
            this.InitializeComponent();
            // The handlers use this same instance that becomes the DataContext, so the commands
            // they run act on the bound state.
            this._vm = new VelocityControlViewModel();

            this.DataContext = this._vm;
        }

        private void Numeric_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter is handled as in the torque view: empty text clears Value to null and
                // other text is parsed. The text is then selected, so the next typing replaces it.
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
            Process.Start(DocumentationLinks.sCLoopVelocity);
        }

        private void Configure_TorqueControlMouseUp(object sender, MouseButtonEventArgs e)
        {
            this._vm.TorqueControlNavigationCommand.Execute(null);
        }

        private void Configure_VelocityFeedbackMouseUp(object sender, MouseButtonEventArgs e)
        {
            // When CanConfigureVelocitySensor is false, the click does nothing instead of running
            // the command.
            if (this._vm.CanConfigureVelocitySensor)
            {
                this._vm.VelocitySensorNavigationCommand.Execute(null);
            }
        }

        private void Configure_PositionFeedbackMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this._vm.CanConfigurePositionSensor)
            {
                this._vm.PositionSensorNavigationCommand.Execute(null);
            }
        }
    }
}
