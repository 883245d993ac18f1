/*
 * Code-behind for the analog Halls sensor settings control: it creates a
 * SensorAnalogHallsViewModel as its DataContext. Numeric_KeyDown lets Enter commit the typed text
 * of a RadNumericUpDown, clearing the value to null when the text is empty, and
 * HelpTextBlock_MouseUp passes DocumentationLinks.sCAnHalls to Process.Start.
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
    /// Interaction logic for SensorAnalogHallsView.xaml
    /// </summary>
    public partial class SensorAnalogHallsView : UserControl
    {
        #region Fields

        private SensorAnalogHallsViewModel _vm;

        #endregion

        #region Constructors

        public SensorAnalogHallsView()
        {
            InitializeComponent();

            _vm = new SensorAnalogHallsViewModel();
            DataContext = _vm;
        }

        #endregion

        #region Private Methods

        private void Numeric_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Only Enter is taken; the value is parsed from ContentText by
                // DataConverter.getNumericValueDouble, and the inner TextBox is then fully
                // selected so the next entry overwrites it.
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
                    // Reached only after the value and selection succeed; any exception is
                    // swallowed by the catch and the key stays unhandled.
                    e.Handled = true;            
                }
            }
            catch (Exception) { }
        }

        private void HelpTextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start(DocumentationLinks.sCAnHalls);
        }

        #endregion
    }
}
