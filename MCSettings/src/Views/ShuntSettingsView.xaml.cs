/*
 * Code-behind that creates the shunt view model as its DataContext, commits numeric input when
 * Return is pressed, opens the brake help link and forwards the configure click to the view
 * model's IO navigation command.
 */
using MCManager;
using MCManager.Models;
using MCSettings.ViewModels;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;
using Telerik.Windows.Controls;

namespace MCSettings.Views
{
    /// <summary>
    /// Interaction logic for ShuntSettingsView.xaml
    /// </summary>
    public partial class ShuntSettingsView
    {
        private ShuntSettingsViewModel _vm;

        public ShuntSettingsView()
        {
            InitializeComponent();
            _vm = new ShuntSettingsViewModel();
            DataContext = _vm;
        }

        private void Numeric_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // On Return, empty text clears the value; otherwise the text is parsed to a double
                // and all text is selected so the next typing replaces it. Any exception is
                // swallowed, leaving the value unchanged.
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

                    (sender as RadNumericUpDown).ChildrenOfType<System.Windows.Controls.TextBox>().FirstOrDefault().SelectAll();
                    e.Handled = true;
                }
            }
            catch
            {

            }
        }

        private void HelpTextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Opens the documentation link through the operating system's default handler.
            System.Diagnostics.Process.Start(DocumentationLinks.sCBrake);
        }

        private void Configure_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _vm.IONavigationCommand.Execute(null);
        }
    }
}
