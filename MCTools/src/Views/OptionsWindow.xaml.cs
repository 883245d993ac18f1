/*
 * Code-behind for an options dialog built on a Telerik RadWindow. The constructor creates the view
 * model, links the window to it, sets it as the data context and gives the Cancel button the
 * starting focus. Selecting an entry in the options list passes that item's Tag string to the view
 * model's CurrentItem. Pressing Return in a numeric box commits its typed text the same way the
 * other views do.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MCManager;
using MCManager.Models;
using MCManager.ViewModels;
using MCTools.ViewModels;
using Telerik.Windows.Controls;

namespace MCTools.Views {
    /// <summary>
    /// Interaction logic for OptionsWindow.xaml
    /// </summary>
    public partial class OptionsWindow : RadWindow {
        OptionsWindowViewModel _vm;
        public OptionsWindow() {
            InitializeComponent();

            this._vm = new MCTools.ViewModels.OptionsWindowViewModel();
            this.DataContext = this._vm;
            _vm.Window = this;

            // Initial focus goes to Cancel within this window's focus scope.
            FocusManager.SetFocusedElement(this, CancelButton);
        }

        private void Numeric_KeyDown(object sender, KeyEventArgs e) {
            try {
                if (e.Key == Key.Return) {
                    // Empty text becomes a null value and any other text is parsed; the text is
                    // then selected and the key marked handled.
                    if (string.IsNullOrEmpty((sender as RadNumericUpDown).ContentText)) {
                        (sender as RadNumericUpDown).Value = null;
                    } else {
                        (sender as RadNumericUpDown).Value = DataConverter.getNumericValueDouble((sender as RadNumericUpDown).ContentText);
                    }

                    ((RadNumericUpDown)sender).ChildrenOfType<TextBox>().FirstOrDefault().SelectAll();
                    e.Handled = true;
                }
            }
            catch (Exception) {
            }
}

        private void optionsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            try
            {
                // Only the first added item counts; a pure deselection has no added items and
                // leaves CurrentItem unchanged.
                if (e.AddedItems != null && e.AddedItems.Count > 0)
                {
                    // A non-RadListBoxItem item or a non-string Tag throws, and the catch below
                    // absorbs it, so CurrentItem keeps its old value; a null Tag is skipped by the
                    // next check.
                    string option = (string)((RadListBoxItem)e.AddedItems[0]).Tag;
                    if (option != null)
                    {
                        _vm.CurrentItem = option;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
    }
