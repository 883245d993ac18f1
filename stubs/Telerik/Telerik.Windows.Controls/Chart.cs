// Stand-in for the Telerik WPF charts: bar series of the cartesian chart (ChartView.cs); each series lists its
// points as "category: value" text instead of drawing bars.
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using Telerik.Charting;
using Telerik.Windows.Controls.ChartView;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.Chart")]

namespace Telerik.Windows.Controls.Chart
{
    public enum ChartSeriesCombineMode { None, Stack }

    /// <summary>Points from ItemsSource: CategoryBinding and ValueBinding name the item properties (values shown as percents).</summary>
    public class BarSeries : CartesianSeries
    {
        public string CategoryBinding { get; set; }
        public string ValueBinding { get; set; }
        public ChartSeriesCombineMode CombineMode { get; set; }

        /// <summary>Bars have no scatter points: they take no part in the chart's ranges.</summary>
        public override DataPointCollection<ScatterDataPoint> DataPoints
        {
            get { return new DataPointCollection<ScatterDataPoint>(); }
        }

        protected override void OnRender(DrawingContext dc)
        {
            if (ItemsSource == null)
                return;
            Double y = 2;
            foreach (object item in (IEnumerable)ItemsSource)
            {
                String text = String.Format(CultureInfo.CurrentCulture, "{0}: {1:P0}", Property(item, CategoryBinding), Property(item, ValueBinding));
                FormattedText formatted = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), 12, Brushes.Black, 1.0);
                dc.DrawText(formatted, new Point(4, y));
                y += formatted.Height;
            }
        }

        private static object Property(object item, String sName)
        {
            PropertyInfo property = item == null || sName == null ? null : item.GetType().GetProperty(sName);
            return property == null ? null : property.GetValue(item, null);
        }
    }
}
