/*
 * Hosts the resolver commutation calibration dialog. The constructor hides the maximize and
 * minimize buttons, binds a new CalibrateResolverCommutationViewModel as DataContext, and gives
 * that view model a reference back to this window. Numeric_KeyDown commits typed numbers when
 * Enter is pressed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;
using MCManager.Models;
using MCManager;
using CommonServiceLocator;
using MCSettings.ViewModels;
using Telerik.Windows.Controls.GridView;

namespace MCSettings.Views
{
    /// <summary>
    /// Interaction logic for CalibrateResolverCommutationWindow.xaml
    /// </summary>
    public partial class CalibrateResolverCommutationWindow : RadWindow
    {
        private CalibrateResolverCommutationViewModel _vm;

        public CalibrateResolverCommutationWindow()
        {
            InitializeComponent();

            this.HideMaximizeButton = true;
            this.HideMinimizeButton = true;

            _vm = new CalibrateResolverCommutationViewModel();
            this.DataContext = _vm;

            // The view model holds this window through its Window property, which is set last,
            // after the DataContext binding is in place.
            _vm.Window = this;
        }

        private void Numeric_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter commits the text without waiting for focus loss. Empty text sets Value to
                // null, and other text is parsed by DataConverter.getNumericValueDouble. The text
                // is then reselected, and the key is marked handled so it goes no further. Any
                // exception, such as a sender that is not a RadNumericUpDown, is swallowed.
                if (e.Key == Key.Enter)
                {
                    if (string.IsNullOrEmpty((sender as RadNumericUpDown).ContentText))
                    {
                        (sender as RadNumericUpDown).Value = null;
                    }
                    else
                    {
                        (sender as RadNumericUpDown).Value = DataConverter.getNumericValueDouble((sender as RadNumericUpDown).ContentText);
                    }
                    (sender as RadNumericUpDown).ChildrenOfType<TextBox>().FirstOrDefault().SelectAll();
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
