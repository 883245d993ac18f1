/*
 * Code-behind for a user control that loads its XAML and handles Return in its numeric spin boxes.
 * The handler commits the typed text as the box's value and then selects the text for the next
 * entry.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using MCManager.Models;
using Telerik.Windows.Controls;

namespace MCTools.Views {

    /// <summary>
    /// Interaction logic for OpenLoopView.xaml
    /// </summary>
    public partial class OpenLoopView : UserControl {
        #region Constructors

        public OpenLoopView() {
            InitializeComponent();
        }

        #endregion Constructors

        #region Methods

        private void Numeric_KeyDown(object sender, KeyEventArgs e) {
            try {
                if (e.Key == Key.Return) {
                    // Empty text clears the value to null; otherwise the text is parsed by
                    // DataConverter.getNumericValueDouble. Any exception is caught, for example a
                    // sender that is not a RadNumericUpDown, and the key is then left unhandled.
                    if (string.IsNullOrEmpty((sender as RadNumericUpDown).ContentText)) {
                        (sender as RadNumericUpDown).Value = null;
                    }
                    else {
                        (sender as RadNumericUpDown).Value = DataConverter.getNumericValueDouble((sender as RadNumericUpDown).ContentText);
                    }

                    ((RadNumericUpDown)sender).ChildrenOfType<TextBox>().FirstOrDefault().SelectAll();
                    // Marking the key handled keeps Return from reaching handlers further up the
                    // element tree.
                    e.Handled = true;
                }
            }
            catch (Exception) {
            }
        }
        #endregion Methods
    }
}
