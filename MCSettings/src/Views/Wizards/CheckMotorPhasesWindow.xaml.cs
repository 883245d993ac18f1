using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using MCSettings.ViewModels;
using MCManager.Models;

namespace MCSettings.Views.Wizards
{
    /// <summary>
    /// Interaction logic for CheckMotorPhasesWindow.xaml
    /// </summary>
    public partial class MotorPhasesWindow : RadWindow
    {
        #region Data Members

        private CheckMotorPhasesWindowViewModel _vm;

        #endregion

        #region Constructors

        public MotorPhasesWindow()
        {
            InitializeComponent();

            _vm = new CheckMotorPhasesWindowViewModel();
            this.DataContext = _vm;
            // The view model holds this window, so it can close or otherwise act on the dialog
            // itself.
            _vm.Window = this;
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
            try
            {
                // Like the settings views, this handler commits and reselects the current text
                // only when Enter is pressed.
                if (e.Key != Key.Enter)
                {
                    return;
                }
                if (String.IsNullOrEmpty((sender as RadNumericUpDown).ContentText))
                {
                    (sender as RadNumericUpDown).Value = null;
                }
                else
                {
                    (sender as RadNumericUpDown).Value = DataConverter.getNumericValueDouble((sender as RadNumericUpDown).ContentText);
                }
                (sender as RadNumericUpDown).ChildrenOfType<TextBox>().FirstOrDefault().SelectAll();
                // Enter is marked handled after a successful commit, which stops it from
                // bubbling further.
                e.Handled = true;
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
