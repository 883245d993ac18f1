/*
 * Code-behind for the sin/cos encoder settings control: it creates a SensorSinCosViewModel as its
 * DataContext. Numeric_KeyDown lets Enter commit the typed text of a RadNumericUpDown, with null
 * for empty text. Each value change of the configuration up-down box runs CreateTrajectoryCommand,
 * and HelpTextBlock_MouseUp passes DocumentationLinks.sCSinCosEncoder to Process.Start.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using MCSettings.ViewModels;
using MCManager;
using MCManager.Models;
using Telerik.Windows.Controls.ChartView;

namespace MCSettings.Views
{
    /// <summary>
    /// Interaction logic for SensorSinCosView.xaml
    /// </summary>
    public partial class SensorSinCosView : UserControl
    {
        #region Fields

        private SensorSinCosViewModel _vm;

        #endregion

        #region Constructors

        public SensorSinCosView()
        {
            InitializeComponent();

            _vm = new SensorSinCosViewModel();
            DataContext = _vm;
        }

        #endregion

        #region Private Methods

        private void Numeric_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Only Enter is taken; ContentText is parsed by
                // DataConverter.getNumericValueDouble, then the inner TextBox is fully selected
                // for the next entry.
                if (e.Key == Key.Enter)
                {
                    if (String.IsNullOrEmpty((sender as RadNumericUpDown).ContentText))
                    {
                        (sender as RadNumericUpDown).Value = null;
                    }
                    else
                    {
                        (sender as RadNumericUpDown).Value = DataConverter.getNumericValueDouble((sender as RadNumericUpDown).ContentText);
                    }

                    (sender as RadNumericUpDown).ChildrenOfType<TextBox>().FirstOrDefault().SelectAll();
                    // Reached only after the value and selection succeed; an exception is
                    // swallowed and the key stays unhandled.
                    e.Handled = true;            
                }
            }
            catch (Exception) { }
        }

        private void HelpTextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start(DocumentationLinks.sCSinCosEncoder);
        }

        private void ConfigurationUpDownBox_ValueChanged(object sender, RadRangeBaseValueChangedEventArgs e)
        {
            // Executes CreateTrajectoryCommand with a null parameter on every value change, not
            // only on Enter.
            _vm.CreateTrajectoryCommand.Execute(null);
        }

        #endregion
    }
}
