/*
 * Code-behind for the digital encoder sensor settings control: it creates a
 * SensorDigitalEncoderViewModel as its DataContext. Numeric_KeyDown lets Enter commit the typed
 * text of a RadNumericUpDown, setting null for empty text, and HelpTextBlock_MouseUp passes
 * DocumentationLinks.sCDigEncoder to Process.Start.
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

namespace MCSettings.Views
{
    /// <summary>
    /// Interaction logic for SensorDigitalEncoderView.xaml
    /// </summary>
    public partial class SensorDigitalEncoderView : UserControl
    {
        #region Fields

        private SensorDigitalEncoderViewModel _vm;

        #endregion

        #region Constructors

        public SensorDigitalEncoderView()
        {
            InitializeComponent();

            _vm = new SensorDigitalEncoderViewModel();
            DataContext = _vm;
        }

        #endregion

        #region Private Methods

        private void Numeric_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Only Enter is taken; ContentText is parsed by
                // DataConverter.getNumericValueDouble, then the inner TextBox is fully selected so
                // the next typing replaces the value.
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
                    // Reached only when the value and selection succeed; an exception goes to the
                    // empty catch and the key is left unhandled.
                    e.Handled = true;            
                }
            }
            catch (Exception) { }
        }

        private void HelpTextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start(DocumentationLinks.sCDigEncoder);
        }

        #endregion
    }
}
