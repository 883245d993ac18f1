// Stand-in for the Telerik WPF charts: a cartesian chart holding bar series; each series lists its points as
// "category: value" text instead of drawing bars.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.Chart")]

namespace Telerik.Windows.Controls.Chart
{
    public enum ChartSeriesCombineMode { None, Stack }

    [ContentProperty("Series")]
    public class RadCartesianChart : ItemsControl
    {
        public ItemCollection Series { get { return Items; } }
    }

    /// <summary>Points from ItemsSource: CategoryBinding and ValueBinding name the item properties (values shown as percents).</summary>
    public class BarSeries : ItemsControl
    {
        public string CategoryBinding { get; set; }
        public string ValueBinding { get; set; }
        public ChartSeriesCombineMode CombineMode { get; set; }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            FrameworkElementFactory text = new FrameworkElementFactory(typeof(TextBlock));
            MultiBinding binding = new MultiBinding { StringFormat = "{0}: {1:P0}" };
            binding.Bindings.Add(new Binding(CategoryBinding));
            binding.Bindings.Add(new Binding(ValueBinding));
            text.SetBinding(TextBlock.TextProperty, binding);
            ItemTemplate = new DataTemplate { VisualTree = text };
        }
    }
}
