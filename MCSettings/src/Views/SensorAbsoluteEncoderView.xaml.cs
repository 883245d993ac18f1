/*
 * Shows the absolute encoder sensor settings through a view model created here and used as
 * DataContext. Numeric fields commit their typed text on Enter, and a help link opens the absolute
 * encoder documentation.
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
    /// Interaction logic for SensorAbsoluteEncoderView.xaml
    /// </summary>
    public partial class SensorAbsoluteEncoderView : UserControl
    {
        readonly SensorAbsoluteEncoderViewModel _vm;

        public SensorAbsoluteEncoderView()
        {
            InitializeComponent();
            _vm = new SensorAbsoluteEncoderViewModel();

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
                    // and written, then selected so the next input replaces it.
                    if (string.IsNullOrEmpty((sender as RadNumericUpDown).ContentText))
                    {
                        (sender as RadNumericUpDown).Value = null;
                    }
                    else
                    {
                        (sender as RadNumericUpDown).Value = DataConverter.getNumericValueDouble((sender as RadNumericUpDown).ContentText);
                    }

                    ((sender as RadNumericUpDown).ChildrenOfType<TextBox>()).FirstOrDefault().SelectAll();
                    // Marks Enter handled so it goes no further.
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void HelpTextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Opens the absolute encoder documentation with the default handler.
            Process.Start(DocumentationLinks.sCAbsEncoder);
        }
        #endregion
    }
}
