/*
 * Grid column for editing a color value. In view mode each cell is a rounded 45 by 20 border
 * painted from the bound member through ColorToBrushConverter. In edit mode a RadColorPicker is
 * bound two-way to the same path and uses the column's MainPalette. Both bindings reuse
 * DataMemberBinding's path, so that binding must be set. CopyPropertiesFrom carries the palette
 * over when the grid copies columns.
 */
using System.Windows;
using System.Windows.Data;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace MCTools.ViewModels
{
    public class ScopeRadColorPickerColumn : GridViewBoundColumnBase
    {
        /// <summary>
        /// Registered with a null default, so editors get a null palette until one is set.
        /// </summary>
        public static readonly DependencyProperty MainPaletteProperty = DependencyProperty.Register(
            "MainPalette", typeof (ColorPreset), typeof (ScopeRadColorPickerColumn),
            new PropertyMetadata(null));

        public ScopeRadColorPickerColumn()
        {
        }

        public ColorPreset MainPalette
        {
            get { return (ColorPreset) GetValue(MainPaletteProperty); }
            set { SetValue(MainPaletteProperty, value); }
        }

        public override FrameworkElement CreateCellElement(GridViewCell cell, object dataItem)
        {
            var element = new System.Windows.Controls.Border();

            // OneTime: the border reads the color when the cell is built and does not follow later
            // changes to the item.
            var binding = new Binding(DataMemberBinding.Path.Path)
                          {
                              Mode = BindingMode.OneTime,
                              Converter = new ColorToBrushConverter()
                          };
            element.SetBinding(System.Windows.Controls.Border.BackgroundProperty, binding);
            element.Width = 45;
            element.Height = 20;
            element.CornerRadius = new CornerRadius(5);

            return element;
        }

        public override FrameworkElement CreateCellEditElement(GridViewCell cell, object dataItem)
        {
            var editor = new RadColorPicker();
            // Tells the base column which editor property holds the edited value.
            BindingTarget = RadColorPicker.SelectedColorProperty;

            editor.MainPalette = MainPalette;
            // Hides the picker's no-color option.
            editor.NoColorVisibility = Visibility.Collapsed;

            var binding = CreateValueBinding();

            editor.SetBinding(RadColorPicker.SelectedColorProperty, binding);

            return editor;
        }

        private Binding CreateValueBinding()
        {
            var binding = new Binding();
            binding.Mode = BindingMode.TwoWay;
            binding.NotifyOnValidationError = true;
            binding.ValidatesOnExceptions = true;
            // Explicit: the item is written only when UpdateSource is called on this binding, not
            // on each color change. Exceptions from that write are reported as validation errors.
            binding.UpdateSourceTrigger = UpdateSourceTrigger.Explicit;
            binding.Path = new PropertyPath(DataMemberBinding.Path.Path);

            return binding;
        }

        public override void CopyPropertiesFrom(GridViewColumn source)
        {
            base.CopyPropertiesFrom(source);
            // Only another ScopeRadColorPickerColumn carries a palette; other source columns copy
            // base properties only.
            var scopeColumn = source as ScopeRadColorPickerColumn;
            if (scopeColumn != null)
            {
                MainPalette = scopeColumn.MainPalette;
            }
        }
    }
}
