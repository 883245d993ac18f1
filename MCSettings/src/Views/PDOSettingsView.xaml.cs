using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;
using MCSettings.ViewModels;
using MCManager;
using MCManager.Models;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using System.Dynamic;
using System.Collections.Generic;

namespace MCSettings.Views
{
    /// <summary>
    /// Interaction logic for PDOSettingsView.xaml
    /// </summary>
    public partial class PDOSettingsView : UserControl
    {
        #region Class Members

        private PDOSettingsViewModel _vm;
        /// <summary>
        /// pdoComboBox has SelectedIndex="0" in XAML, so SelectionChanged fires inside
        /// InitializeComponent before _vm exists; this flag makes that handler return early.
        /// </summary>
        private bool _isViewInitialized = false;

        #endregion

        #region Class Constructor

        public PDOSettingsView()
        {
            // Indicate that we are about to initialize the view.
            _isViewInitialized = false;

            // Perform component initialization.
            InitializeComponent();

            // Create and set the view model backing this view.
            _vm = new PDOSettingsViewModel();
            this.DataContext = _vm;

            // Indicate that we are have initialized the view.
            _isViewInitialized = true;
        }

        #endregion

        #region Class Methods

        // Help button logic.
        private void HelpTextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Open an external browser instance navigating to the appropriate help page.
            Process.Start(DocumentationLinks.sCPDO);
        }

        /// <summary>
        /// Matches the selected item's x:Name against fixed strings, so the XAML item names must
        /// stay identical to them; an unmatched name leaves the current PDO unchanged.
        /// </summary>
        private void RadComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // If the view is not yet initialized, exit out.
            if (!_isViewInitialized) return;

            // Find which combo box this is.
            RadComboBox comboBox = sender as RadComboBox;

            // Update the current PDO based on the sender;
            if ((comboBox.SelectedItem as RadComboBoxItem).Name == "TPDO1") _vm.ChangeCurrentPDO(PDOSettingsViewModel.AvailablePDOs.TPDO1);
            else if ((comboBox.SelectedItem as RadComboBoxItem).Name == "TPDO2") _vm.ChangeCurrentPDO(PDOSettingsViewModel.AvailablePDOs.TPDO2);
            else if ((comboBox.SelectedItem as RadComboBoxItem).Name == "TPDO3") _vm.ChangeCurrentPDO(PDOSettingsViewModel.AvailablePDOs.TPDO3);
            else if ((comboBox.SelectedItem as RadComboBoxItem).Name == "TPDO4") _vm.ChangeCurrentPDO(PDOSettingsViewModel.AvailablePDOs.TPDO4);
            else if ((comboBox.SelectedItem as RadComboBoxItem).Name == "RPDO1") _vm.ChangeCurrentPDO(PDOSettingsViewModel.AvailablePDOs.RPDO1);
            else if ((comboBox.SelectedItem as RadComboBoxItem).Name == "RPDO2") _vm.ChangeCurrentPDO(PDOSettingsViewModel.AvailablePDOs.RPDO2);
            else if ((comboBox.SelectedItem as RadComboBoxItem).Name == "RPDO3") _vm.ChangeCurrentPDO(PDOSettingsViewModel.AvailablePDOs.RPDO3);
            else if ((comboBox.SelectedItem as RadComboBoxItem).Name == "RPDO4") _vm.ChangeCurrentPDO(PDOSettingsViewModel.AvailablePDOs.RPDO4);
        }

        // Handle keyup inside the COB-ID textbox.
        private void COBIDTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Handle only return key being pressed.
            if (e.Key == Key.Return)
            {
                // Enter only drops focus; validation runs once, in the LostKeyboardFocus handler.
                Keyboard.ClearFocus();
            }
        }

        // Handle the loss of keyboard focus on the COB-ID textbox.
        private void COBIDTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Text is read as bare hex digits: "181" parses to 0x181, while "0x181", empty text or
            // anything above FFFF fails.
            ushort cobId;

            // Make sure that we have a proper input value (hex).
            bool isInputInvalid = !ushort.TryParse(cobIdTextBox.Text, System.Globalization.NumberStyles.AllowHexSpecifier, null, out cobId) ||
                !IsValidCOBId(cobId);

            // If the value is not valid show an error and restore the last value, then exit.
            if (isInputInvalid)
            {
                cobIdTextBox.Text = _vm.CurrentPDO.COB_ID.ToString("X");
                // Keep this message in step with the range checked by IsValidCOBId.
                MCManagerClass.ShowError("Invalid COB-ID", "Please enter a COB-ID in the range of 181 to 57F\nexcluding 200, 280, 300, 380, 400, 480 and 500.");
            }
        }

        /// <summary>
        /// Determines whether the specified COB-ID is a valid COB-ID that is supported in CANopen.
        /// </summary>
        private bool IsValidCOBId(ushort cobId)
        {
            // Accepts 0x181 to 0x57F except the multiples of 0x80 inside it, e.g. 0x201 passes and
            // 0x280 fails.
            return cobId >= 0x181 && cobId <= 0x57F &&
                cobId != 0x200 &&
                cobId != 0x280 &&
                cobId != 0x300 &&
                cobId != 0x380 &&
                cobId != 0x400 &&
                cobId != 0x480 &&
                cobId != 0x500;
        }

        private void mappedGridView_KeyUp(object sender, KeyEventArgs e)
        {
            // If the user presses Delete, remove selected row if a row is selected.
            if (e.Key == Key.Delete && mappedGridView.SelectedItem != null)
            {
                // The cast assumes every row is an MCObject; no exception is caught here.
                _vm.MappedObjects.Remove( (MCManager.Models.MCObject) mappedGridView.SelectedItem );
                // Each deleted row is replaced by a blank VOID_BITARR8 entry at the end, so the
                // row count stays the same.
                _vm.MappedObjects.Add( new MCManager.Models.MCObject() { Index = "", SubIndex = "", Name = "", DataType = MCManager.Models.DataTypeValue.Void } );

                // The Add above guarantees at least one entry, so index 0 exists; focus returns to
                // the grid so Delete can be pressed again.
                mappedGridView.SelectedItem = _vm.MappedObjects[0];
                mappedGridView.Focus();
            }
        }

        // Dragging a row of the mappable objects carries its object.
        private void mappableGridView_MouseMove(object sender, MouseEventArgs e)
        {
            GridViewRow row = ((DependencyObject)e.OriginalSource).ParentOfType<GridViewRow>();
            if (e.LeftButton == MouseButtonState.Pressed && row != null && row.Item is MCManager.Models.MCObject)
            {
                DragDrop.DoDragDrop(mappableGridView, row.Item, DragDropEffects.Copy);
            }
        }

        /// <summary>
        /// A dropped object takes the place of the placeholder row it is dropped on (below the rows: the first
        /// placeholder); dropped on a mapped row it is inserted before it and the last placeholder makes room.
        /// </summary>
        private void mappedGridView_Drop(object sender, DragEventArgs e)
        {
            MCManager.Models.MCObject dropped = e.Data.GetData(typeof(MCManager.Models.MCObject)) as MCManager.Models.MCObject;
            if (dropped == null)
            {
                return;
            }
            GridViewRow row = ((DependencyObject)e.OriginalSource).ParentOfType<GridViewRow>();
            MCManager.Models.MCObject target = row != null ? row.Item as MCManager.Models.MCObject : _vm.MappedObjects.FirstOrDefault(_vm.IsDummyObject);
            int index = target != null ? _vm.MappedObjects.IndexOf(target) : _vm.MappedObjects.Count;
            if (target != null && _vm.IsDummyObject(target))
            {
                _vm.MappedObjects[index] = new MCManager.Models.MCObject(dropped);
            }
            else
            {
                _vm.MappedObjects.Insert(index, new MCManager.Models.MCObject(dropped));
                MCManager.Models.MCObject last = _vm.MappedObjects.LastOrDefault(_vm.IsDummyObject);
                if (last != null)
                {
                    _vm.MappedObjects.Remove(last);
                }
            }
        }

        #endregion
    }
}
