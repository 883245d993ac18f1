using MCManager;
using MCManager.Models;
using MCSettings.ViewModels;
using MCSettings.Views.Wizards;
using Telerik.Windows.Controls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;

namespace MCSettings.Views
{
    /// <summary>
    /// Interaction logic for ThresholdsSettingsView.xaml
    /// </summary>
    public partial class ThresholdsSettingsView : UserControl
    {
        #region Data Members

        /// <summary>
        /// the view model property
        /// </summary>
        private ThresholdsSettingsViewModel _vm;

        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor of Thresholds Settings View
        /// </summary>
        public ThresholdsSettingsView()
        {
            // The view model is built after InitializeComponent and then set as the DataContext,
            // so bindings resolve against it.
            InitializeComponent();

            _vm = new ThresholdsSettingsViewModel();
            this.DataContext = _vm;
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Handlers for keyDown event
        /// </summary>
        /// <param name="sender"> the send of the event </param>
        /// <param name="e"> the event args </param>
        private void Numeric_KeyDown(Object sender, KeyEventArgs e)
        {
            // Errors are swallowed here as well. A parse failure leaves the previous value in
            // place, and the key stays unhandled.
            try
            {
                if (e.Key == Key.Return)
                {
                    // Enter on an empty field clears the threshold to null. Otherwise the text is
                    // parsed with DataConverter, the same way as in the I/O settings view.
                    if (String.IsNullOrEmpty((sender as RadNumericUpDown).ContentText))
                    {
                        (sender as RadNumericUpDown).Value = null;
                    }
                    else
                    {
                        (sender as RadNumericUpDown).Value = DataConverter.getNumericValueDouble((sender as RadNumericUpDown).ContentText);
                    }
                    (sender as RadNumericUpDown).ChildrenOfType<TextBox>().FirstOrDefault().SelectAll();
                    // Enter is consumed after committing, so it does not reach parent controls.
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Handler for MouseUp event
        /// Handler open documentation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HelpTextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Opens the thresholds documentation through the shell's default handler for the link.
            Process.Start(DocumentationLinks.sCThresholds);
        }
        #endregion
    }
}
