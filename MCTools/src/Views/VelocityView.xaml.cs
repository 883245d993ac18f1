/*
 * Code-behind for the velocity view: Enter commits the text typed into a numeric field, and F12
 * runs the view model's disable-motor command.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using Telerik.Windows.Controls;
using Microsoft.Practices.Prism.Commands;
using MCTools.ViewModels;

namespace MCTools.Views
{
    /// <summary>
    /// Interaction logic for VelocityView
    /// </summary>
    
    public partial class VelocityView : UserControl
    {
        public VelocityView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// On Return, empty text sets Value to null and any other text is converted through
        /// DataConverter. All the text is then selected so the next value can be typed over it, and
        /// the key is marked handled. Exceptions are swallowed, so a failed conversion leaves the
        /// value unchanged.
        /// </summary>
        private void Numeric_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    if ((sender as RadNumericUpDown).ContentText == null || (sender as RadNumericUpDown).ContentText == "" || (sender as RadNumericUpDown).ContentText == String.Empty)
                    {
                        (sender as RadNumericUpDown).Value = null;
                    }
                    else
                    {
                        (sender as RadNumericUpDown).Value = (double) MCManager.Models.DataConverter.getNumericValueDouble((sender as RadNumericUpDown).ContentText);
                    }

                    (sender as RadNumericUpDown).ChildrenOfType<TextBox>().FirstOrDefault().SelectAll();
                    e.Handled = true;
                }
            }
            catch (Exception) { }
        }



        protected override void OnKeyDown(KeyEventArgs e)
        {   //this is to disable the motor in any menu.
            VelocityViewModel VM = this.DataContext as VelocityViewModel;
            // The command runs only when the DataContext is a VelocityViewModel and CanExecute
            // allows it.
            if (e.Key == Key.F12 && VM != null && VM.DisableMotorCommand.CanExecute(null))
            {
                VM.DisableMotorCommand.Execute(null);
            }

            // The base handler still runs, so F12 and other keys still reach normal processing.
            base.OnKeyDown(e);
        }
    }
}
