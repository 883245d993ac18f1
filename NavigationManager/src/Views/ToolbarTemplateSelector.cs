/*
 * Returns the template set for the toolbar item's type, testing button, separator, numeric box,
 * text box and combobox in that order; a template left unset yields null.
 */
using System.Windows;
using System.Windows.Controls;
using MCManager.Models;

namespace NavigationManager.Views
{
    /// <summary>
    /// Picks the template of a toolbar item by its kind.
    /// </summary>
    public class ToolbarTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ButtonTemplate { get; set; }
        public DataTemplate SeparatorTemplate { get; set; }
        public DataTemplate NumericTemplate { get; set; }
        public DataTemplate TextBoxTemplate { get; set; }
        public DataTemplate ComboboxTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is ToolbarButton) return ButtonTemplate;
            if (item is ToolbarSeparator) return SeparatorTemplate;
            if (item is ToolbarNumericBox) return NumericTemplate;
            if (item is ToolbarTextBox) return TextBoxTemplate;
            if (item is ToolbarCombobox) return ComboboxTemplate;
            // The base DataTemplateSelector returns null, so any other item gets no template from
            // this selector.
            return base.SelectTemplate(item, container);
        }
    }
}
