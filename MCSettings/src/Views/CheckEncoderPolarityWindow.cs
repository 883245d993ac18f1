/*
 * A dialog window for the encoder polarity check. It has no minimize or maximize buttons and binds
 * to a new CheckEncoderPolarityViewModel that also receives this window. Numeric fields commit
 * their text on Enter. A close request is cancelled while the view model's ButtonsEnabled is
 * false; otherwise the view model's OnClose is called before the base handler runs.
 */
using MCSettings.ViewModels;
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using MCManager.Models;

namespace MCSettings.Views
{
    /// <summary>
    /// A window for check encoder polarity method
    /// </summary>
    public partial class CheckEncoderPolarityWindow : RadWindow
    {
        private CheckEncoderPolarityViewModel _vm;

        /// <summary>
        /// The constructor of the class
        /// </summary>
        public CheckEncoderPolarityWindow()
        {
            InitializeComponent();
            HideMaximizeButton = true;
            HideMinimizeButton = true;
            _vm = new CheckEncoderPolarityViewModel();
            DataContext = _vm;
            _vm.Window = this;
            // Cancel holds the keyboard focus when the window first opens.
            FocusManager.SetFocusedElement(this, CancelButton);
        }

        /// <summary>
        /// Enter applies the typed text: empty text becomes a null value, and other text goes
        /// through DataConverter.getNumericValueDouble. The text is reselected afterwards and the
        /// key is marked handled.
        /// </summary>
        private void Numeric_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    if (string.IsNullOrEmpty((sender as RadNumericUpDown).ContentText))
                    {
                        ((sender as RadNumericUpDown)).Value = null;
                    }
                    else
                    {
                        (sender as RadNumericUpDown).Value = DataConverter.getNumericValueDouble(((sender as RadNumericUpDown).ContentText));
                    }
                    (sender as RadNumericUpDown).ChildrenOfType<TextBox>().FirstOrDefault().SelectAll();
                    e.Handled = true;
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Prevents window's closing when needed
        /// </summary>
        /// <param name="args">args</param>
        protected override void OnPreviewClosed(WindowPreviewClosedEventArgs args)
        {
            // While the view model keeps its buttons disabled, the window cannot be closed, and
            // OnClose only runs for a close that is allowed.
            if (!_vm.ButtonsEnabled)
            {
                args.Cancel = true;
            }
            else
            {
                _vm.OnClose();
            }
            base.OnPreviewClosed(args);
        }
    }
}
