// Stand-in for the Telerik WPF color picker: RadColorPicker (a combo box of the colours of its palette), the
// palettes and the colour-to-brush converter.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Telerik.Windows.Controls.ColorPicker;

namespace Telerik.Windows.Controls.ColorPicker
{
    /// <summary>
    /// Imitates the Telerik colour picker as a ComboBox listing the standard palette as small
    /// swatches, with SelectedColor and SelectedItem kept in step.
    /// </summary>
    public abstract class ColorPalette
    {
        public abstract IEnumerable<Color> GetColors();
    }

    /// <summary>The ten standard colours.</summary>
    public class StandardPalette : ColorPalette
    {
        private static readonly uint[] Colors = { 0xC00000, 0xFF0000, 0xFFC000, 0xFFFF00, 0x92D050, 0x00B050, 0x00B0F0, 0x0070C0, 0x002060, 0x7030A0 };

        public override IEnumerable<Color> GetColors()
        {
            return Colors.Select(c => Color.FromRgb((byte)(c >> 16), (byte)(c >> 8), (byte)c)).ToList();
        }
    }
}

namespace Telerik.Windows.Controls
{
    public enum ColorPreset { Standard }

    /// <summary>Offers the colours of MainPalette; the chosen one is SelectedColor.</summary>
    public class RadColorPicker : ComboBox
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            "SelectedColor", typeof(Color), typeof(RadColorPicker),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));

        public RadColorPicker()
        {
            MainPalette = ColorPreset.Standard;
            FrameworkElementFactory swatch = new FrameworkElementFactory(typeof(Border));
            swatch.SetValue(WidthProperty, 30.0);
            swatch.SetValue(HeightProperty, 14.0);
            swatch.SetBinding(Border.BackgroundProperty, new Binding { Converter = new ColorToBrushConverter() });
            ItemTemplate = new DataTemplate { VisualTree = swatch };
        }

        public ColorPreset MainPalette
        {
            get { return ColorPreset.Standard; }
            // The setter ignores the preset it is given and always loads the standard colours, and
            // the getter always gives Standard, whereas Telerik's picker keeps and shows the
            // preset that was set.
            set { ItemsSource = new StandardPalette().GetColors().ToList(); }
        }

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        /// <summary>The stand-in has no "no colour" choice to show.</summary>
        public Visibility NoColorVisibility { get; set; }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (SelectedItem is Color)
                SelectedColor = (Color)SelectedItem;
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RadColorPicker)d).SelectedItem = e.NewValue;
        }
    }

    public class ColorToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Color ? new SolidColorBrush((Color)value) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is SolidColorBrush ? ((SolidColorBrush)value).Color : Colors.Transparent;
        }
    }
}
