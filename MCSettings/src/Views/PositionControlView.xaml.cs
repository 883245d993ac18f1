/*
 * Shows the position control loop settings through a view model created here and set as
 * DataContext. Numeric fields commit their typed text on Enter. A help link opens the
 * position-loop documentation. Two links navigate to torque control and to position sensor
 * configuration; the sensor link acts only when the view model allows it.
 */
using MCSettings.ViewModels;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;

using MCManager;
using MCManager.Models;
using MCLIB_NET;
using Telerik.Windows.Controls.ChartView;

namespace MCSettings.Views
{
    /// <summary>
    /// Interaction logic for PositionControlView.xaml
    /// </summary>
    public partial class PositionControlView : UserControl
    {
        readonly PositionControlViewModel _vm;
        
        public PositionControlView()
        {
            InitializeComponent();
            _vm = new PositionControlViewModel();

            // Bindings in the XAML resolve against this view model.
            this.DataContext = _vm;
        }


        #region Event Handlers
        private void Numeric_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    // Empty text clears Value to null; otherwise the text is converted to a double
                    // and written, and then the inner TextBox text is selected for replacement.
                    if (string.IsNullOrEmpty((sender as RadNumericUpDown).ContentText))
                    {
                        (sender as RadNumericUpDown).Value = null;
                    }
                    else
                    {
                        (sender as RadNumericUpDown).Value = DataConverter.getNumericValueDouble((sender as RadNumericUpDown).ContentText);
                    }

                    ((sender as RadNumericUpDown).ChildrenOfType<TextBox>()).FirstOrDefault().SelectAll();
                    // Keeps the Enter key from reaching other handlers.
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                
            }
        }

        private void HelpTextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Opens the position-loop documentation with the default handler.
            Process.Start(DocumentationLinks.sCLoopsPosition);
        }

        private void Configure_TorqueControlMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Runs the torque control navigation command with no parameter.
            _vm.TorqueControlNavigationCommand.Execute(null);
        }

        private void Configure_PositionFeedbackMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Without this check a click would navigate even when the view model says the sensor
            // can't be configured.
            if (_vm.CanConfigurePositionSensor)
            {
                _vm.PositionSensorNavigationCommand.Execute(null);
            }
        }
        #endregion
    }
}
