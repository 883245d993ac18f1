/*
 * Shows the friction compensation settings through a view model that this control creates and uses
 * as its DataContext. It adds an Enter-key handler for the numeric fields, which writes the typed
 * text into the bound value and selects it. A help link opens the generic application
 * documentation.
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

namespace MCSettings.Views
{
    /// <summary>
    /// Interaction logic for FrictionCompensationView.xaml
    /// </summary>
    public partial class FrictionCompensationView : UserControl
    {
        readonly FrictionCompensationViewModel _vm;
        public FrictionCompensationView()
        {
            InitializeComponent();
            _vm = new FrictionCompensationViewModel();

            this.DataContext = _vm;
        }

        #region Event Handlers
        private void Numeric_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    // Empty text clears Value to null. Otherwise the text is converted to a double
                    // and written, then the inner TextBox text is selected.
                    if (string.IsNullOrEmpty((sender as RadNumericUpDown).ContentText))
                    {
                        (sender as RadNumericUpDown).Value = null;
                    }
                    else
                    {
                        (sender as RadNumericUpDown).Value = DataConverter.getNumericValueDouble((sender as RadNumericUpDown).ContentText);
                    }

                    ((sender as RadNumericUpDown).ChildrenOfType<TextBox>()).FirstOrDefault().SelectAll();
                    // Keeps Enter from reaching other handlers once the value is committed.
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void HelpTextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Process.Start opens the documentation target with its default handler.
            Process.Start(DocumentationLinks.sCGenericAppDocumentation);
        }
        #endregion
    }
}
