/*
 * Shows drive configuration messages in a grid bound to an ErrorListViewModel, and lets three
 * toggle buttons hide or show messages by severity. Each toggle owns one fixed filter that
 * excludes its own severity. Unchecking a toggle adds that filter to the grid and checking it
 * removes the filter, so the visible rows are those whose severity has no active filter. Clicking
 * a message's text asks the view model to go to the page of the category the message relates to.
 */
using MCTools.ViewModels;
using MCManager.Models;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;

namespace MCTools.Views
{
    /// <summary>
    /// Events handler for  the warning messge list view
    /// </summary>
    ///
    public partial class ErrorListView : UserControl
    {
        ErrorListViewModel _vm;
        /// <summary>
        /// The three filters are built once and kept as fields, so each toggle handler adds and
        /// removes the same object.
        /// </summary>
        private IFilterDescriptor _errorsFilterDescriptor;
        private IFilterDescriptor _warningsFilterDescriptor;
        private IFilterDescriptor _infosFilterDescriptor;

        /// <summary>
        /// Initializations
        /// </summary>
        public ErrorListView()
        {
            InitializeComponent();
            _vm = new ErrorListViewModel();
            this.DataContext = _vm;
            // Each filter keeps only rows whose MessageSeverity differs from the given value, so
            // adding one hides that severity. For example, with the errors and warnings filters
            // both in the grid, only Info rows remain.
            _errorsFilterDescriptor = new FilterDescriptor("MessageSeverity", FilterOperator.IsNotEqualTo, MessageSeverity.Error);
            _warningsFilterDescriptor = new FilterDescriptor("MessageSeverity", FilterOperator.IsNotEqualTo, MessageSeverity.Warning);
            _infosFilterDescriptor = new FilterDescriptor("MessageSeverity", FilterOperator.IsNotEqualTo, MessageSeverity.Info);
        }

        /// <summary>
        /// Envet handler for clicks on the grid cells
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The clicked element's Tag must carry its DriveConfigurationMessage. A Tag of
                // another type, or a null Tag (which makes m null), lands in the catch below and
                // the click has no effect.
                DriveConfigurationMessage m = (DriveConfigurationMessage)((FrameworkElement)sender).Tag;

                _vm.GoToPage(m.RelatedCategory);                
            }
            catch (Exception ex) {

            }
        }

        private void ErrorsRadToggleButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // IsChecked is read after the click has already toggled it, so checked means errors
            // should be shown.
            if (ErrorsRadToggleButton.IsChecked.Value)
            {
                WarningMessagesGrid.FilterDescriptors.Remove(_errorsFilterDescriptor);                
            }
            else
            {
                WarningMessagesGrid.FilterDescriptors.Add(_errorsFilterDescriptor);
            }
        }

        private void WarningsRadToggleButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (WarningsRadToggleButton.IsChecked.Value)
            {
                WarningMessagesGrid.FilterDescriptors.Remove(_warningsFilterDescriptor);
            }
            else
            {
                WarningMessagesGrid.FilterDescriptors.Add(_warningsFilterDescriptor);
            }
        }

        private void InfosRadToggleButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (InfosRadToggleButton.IsChecked.Value)
            {
                WarningMessagesGrid.FilterDescriptors.Remove(_infosFilterDescriptor);
            }
            else
            {
                WarningMessagesGrid.FilterDescriptors.Add(_infosFilterDescriptor);
            }
        }
    }


}
