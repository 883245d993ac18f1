/*
 * Code-behind for the tachometer sensor view: it binds a new SensorTachometerViewModel as
 * DataContext, commits numeric input on Enter, and opens the help entry when it is clicked.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MCSettings.ViewModels;
using CommonServiceLocator;
using MCManager;
using MCManager.Models;
using Telerik.Windows.Controls;
using MCManager.Models.Enums;
using MCSettings.Models;

namespace MCSettings.Views
{
    /// <summary>
    /// Interaction logic for SensorTachometerView.xaml
    /// </summary>
    public partial class SensorTachometerView : UserControl
    {
        private SensorTachometerViewModel _vm;

        public SensorTachometerView()
        {            
            InitializeComponent();

            _vm = new SensorTachometerViewModel();

            this.DataContext = _vm;
        }

        private void Numeric_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter pushes the typed text into Value at once. Empty text becomes null, and
                // other text is parsed by DataConverter.getNumericValueDouble. The inner TextBox
                // text is then selected for the next entry and the key is marked handled. Any
                // exception, such as a sender that is not a RadNumericUpDown, is ignored.
                if (e.Key == Key.Enter)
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
            {
            }
        }

        private void HelpTextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Process.Start is given DocumentationLinks.sCTachometer, so the shell opens it with
            // its default handler.
            System.Diagnostics.Process.Start(DocumentationLinks.sCTachometer);
        }
    }
}
