/*
 * Commits a numeric field's typed text when Enter is pressed, and lets F12 disable the motor
 * through the TorqueViewModel found in the DataContext.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using MCTools.ViewModels;
using MCManager.Models;
using Telerik.Windows.Controls;

namespace MCTools.Views
{
    /// <summary>
    /// Interaction logic for TorqueView.xaml
    /// </summary>
    public partial class TorqueView : UserControl
    {
        public TorqueView()
        {
            InitializeComponent();
        }
        private void Numeric_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {

                    // On Enter, empty text clears the value to null; otherwise the text is parsed
                    // by DataConverter.getNumericValueDouble. The inner text box is then fully
                    // selected and the key is marked handled.
                    if (string.IsNullOrEmpty((sender as RadNumericUpDown).ContentText))
                        (sender as RadNumericUpDown).Value = null;
                    else
                        (sender as RadNumericUpDown).Value = DataConverter.getNumericValueDouble((sender as RadNumericUpDown).ContentText);

                    (sender as RadNumericUpDown).ChildrenOfType<TextBox>().FirstOrDefault().SelectAll();
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {

            }
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            TorqueViewModel tvm = this.DataContext as TorqueViewModel;
            // F12 disables the motor only when the DataContext is a TorqueViewModel whose command
            // can execute. The key is passed on to the base class in every case.
            if (e.Key == Key.F12 && tvm != null && tvm.DisableMotorCommand.CanExecute(null))
            {
                tvm.DisableMotorCommand.Execute(null);
            }
            base.OnKeyDown(e);
        }
    }

}
