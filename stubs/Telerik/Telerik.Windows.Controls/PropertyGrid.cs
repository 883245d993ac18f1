// Stand-in for the Telerik WPF property grid: one editor per public property of Item, labelled and ordered by
// its DisplayAttribute (read through TypeDescriptor each time Item is set; AutoGenerateField false hides it).
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Telerik.Windows.Controls
{
    public class RadPropertyGrid : ContentControl
    {
        public static readonly DependencyProperty ItemProperty = DependencyProperty.Register(
            "Item", typeof(object), typeof(RadPropertyGrid), new PropertyMetadata(null, OnItemChanged));

        public object Item
        {
            get { return GetValue(ItemProperty); }
            set { SetValue(ItemProperty, value); }
        }

        private static void OnItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RadPropertyGrid)d).Content = e.NewValue == null ? null : CreateFields(e.NewValue);
        }

        private static UIElement CreateFields(object item)
        {
            Grid grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            // In this stub every property gets its own flat row, and categories are ignored;
            // RadPropertyGrid can group rows by category.
            var fields = TypeDescriptor.GetProperties(item).Cast<PropertyDescriptor>()
                .Select(p => new { Property = p, Display = (DisplayAttribute)p.Attributes[typeof(DisplayAttribute)] })
                .Where(f => f.Property.IsBrowsable && (f.Display == null || f.Display.GetAutoGenerateField() != false))
                .OrderBy(f => f.Display != null ? f.Display.GetOrder() ?? 0 : 0);
            foreach (var field in fields)
            {
                PropertyDescriptor property = field.Property;
                Binding binding = new Binding(property.Name) { Source = item, Mode = property.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay };
                FrameworkElement editor;
                if (property.PropertyType.IsEnum)
                {
                    editor = new ComboBox { ItemsSource = Enum.GetValues(property.PropertyType) };
                    editor.SetBinding(ComboBox.SelectedItemProperty, binding);
                }
                else if (property.PropertyType == typeof(bool))
                {
                    editor = new CheckBox();
                    editor.SetBinding(CheckBox.IsCheckedProperty, binding);
                }
                else
                {
                    // Every other type gets a plain TextBox in this stub; RadPropertyGrid also has
                    // dedicated editors for numbers and dates.
                    editor = new TextBox { IsReadOnly = property.IsReadOnly };
                    editor.SetBinding(TextBox.TextProperty, binding);
                }
                string label = field.Display != null ? field.Display.GetName() : null;
                TextBlock text = new TextBlock { Text = label ?? property.Name, Margin = new Thickness(2, 2, 6, 2), VerticalAlignment = VerticalAlignment.Center };
                editor.Margin = new Thickness(2);
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                Grid.SetRow(text, grid.RowDefinitions.Count - 1);
                Grid.SetRow(editor, grid.RowDefinitions.Count - 1);
                Grid.SetColumn(editor, 1);
                grid.Children.Add(text);
                grid.Children.Add(editor);
            }
            return new ScrollViewer { Content = grid, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }
    }
}
