// Stand-in for the Telerik WPF ChartView: RadCartesianChart, a plain renderer holding its axes, scatter-line series
// (drawn as polylines over the range of their points or the axis limits), annotations and behaviours; the
// series provider that makes one series per item of a source; the chart data types.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using Telerik.Charting;
using Telerik.Windows.Controls.ChartView;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.ChartView")]

namespace Telerik.Charting
{
    public class ScatterDataPoint
    {
        public double XValue { get; set; }

        public double YValue { get; set; }
    }

    public class DataPointCollection<T> : Collection<T>
    {
    }

    public struct DataTuple
    {
        public DataTuple(object firstValue, object secondValue) : this()
        {
            FirstValue = firstValue;
            SecondValue = secondValue;
        }

        public object FirstValue { get; set; }

        public object SecondValue { get; set; }
    }

    public struct ValueRange<T>
    {
        public ValueRange(T minimum, T maximum) : this()
        {
            Minimum = minimum;
            Maximum = maximum;
        }

        public T Minimum { get; set; }

        public T Maximum { get; set; }
    }

    public struct RadRect
    {
        public RadRect(double x, double y, double width, double height) : this()
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }
    }
}

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// The plot in the upper right cell, the vertical axis left of it, the horizontal axis under it. Series and the
    /// annotation layer lie over the plot.
    /// </summary>
    [ContentProperty("Series")]
    public class RadCartesianChart : Grid
    {
        public static readonly DependencyProperty SeriesProviderProperty = DependencyProperty.Register(
            "SeriesProvider", typeof(ChartSeriesProvider), typeof(RadCartesianChart), new PropertyMetadata(null, OnSeriesProviderChanged));

        private readonly ObservableCollection<CartesianSeries> _series = new ObservableCollection<CartesianSeries>();
        private readonly ObservableCollection<CartesianChartAnnotation> _annotations = new ObservableCollection<CartesianChartAnnotation>();
        /// <summary>
        /// Behaviours are only held here: none is attached to the chart or reacts to input, unlike
        /// Telerik, where pan, zoom and similar behaviours act on the chart.
        /// </summary>
        private readonly ObservableCollection<ChartBehavior> _behaviors = new ObservableCollection<ChartBehavior>();
        private readonly Canvas _annotationLayer = new Canvas { ClipToBounds = true };
        private CartesianAxis _horizontalAxis;
        private CartesianAxis _verticalAxis;

        public RadCartesianChart()
        {
            Background = Brushes.Transparent;
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            ColumnDefinitions.Add(new ColumnDefinition());
            RowDefinitions.Add(new RowDefinition());
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            AddToPlot(new Border { BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1) });
            AddToPlot(_annotationLayer);
            _series.CollectionChanged += OnSeriesChanged;
            _annotations.CollectionChanged += (s, e) => ArrangeAnnotations();
            SizeChanged += (s, e) => InvalidatePlot();
        }

        public ObservableCollection<CartesianSeries> Series
        {
            get { return _series; }
        }

        public ObservableCollection<CartesianChartAnnotation> Annotations
        {
            get { return _annotations; }
        }

        public ObservableCollection<ChartBehavior> Behaviors
        {
            get { return _behaviors; }
        }

        public ChartSeriesProvider SeriesProvider
        {
            get { return (ChartSeriesProvider)GetValue(SeriesProviderProperty); }
            set { SetValue(SeriesProviderProperty, value); }
        }

        public CartesianAxis HorizontalAxis
        {
            get { return _horizontalAxis; }
            set { _horizontalAxis = SetAxis(_horizontalAxis, value, 1, 1); }
        }

        public CartesianAxis VerticalAxis
        {
            get { return _verticalAxis; }
            set { _verticalAxis = SetAxis(_verticalAxis, value, 0, 0); }
        }

        /// <summary>The plot area within the chart.</summary>
        public RadRect PlotAreaClip
        {
            get
            {
                Point origin = _annotationLayer.TranslatePoint(new Point(), this);
                return new RadRect(origin.X, origin.Y, _annotationLayer.ActualWidth, _annotationLayer.ActualHeight);
            }
        }

        internal ValueRange<double> XRange { get; private set; }

        internal ValueRange<double> YRange { get; private set; }

        /// <summary>The (x, y) data values at a point of the chart.</summary>
        public DataTuple ConvertPointToData(Point point)
        {
            RadRect plot = PlotAreaClip;
            double x = XRange.Minimum + (point.X - plot.X) / Math.Max(plot.Width, 1) * (XRange.Maximum - XRange.Minimum);
            double y = YRange.Maximum - (point.Y - plot.Y) / Math.Max(plot.Height, 1) * (YRange.Maximum - YRange.Minimum);
            return new DataTuple(x, y);
        }

        internal Point ToPlot(double x, double y)
        {
            double width = XRange.Maximum - XRange.Minimum, height = YRange.Maximum - YRange.Minimum;
            return new Point((x - XRange.Minimum) / (width == 0 ? 1 : width) * _annotationLayer.ActualWidth,
                (YRange.Maximum - y) / (height == 0 ? 1 : height) * _annotationLayer.ActualHeight);
        }

        /// <summary>Takes the ranges anew from the axis limits and the points, and redraws.</summary>
        internal void InvalidatePlot()
        {
            List<ScatterDataPoint> points = _series.Where(s => s.Visibility == Visibility.Visible).SelectMany(s => s.DataPoints).ToList();
            XRange = Range(_horizontalAxis as LinearAxis, points.Select(p => p.XValue));
            YRange = Range(_verticalAxis as LinearAxis, points.Select(p => p.YValue));
            foreach (UIElement element in new UIElement[] { _horizontalAxis, _verticalAxis }.Concat(_series))
                if (element != null)
                    element.InvalidateVisual();
            ArrangeAnnotations();
        }

        private static ValueRange<double> Range(LinearAxis axis, IEnumerable<double> values)
        {
            List<double> list = values.ToList();
            // An automatic limit here is the bare lowest or highest point value, while Telerik's
            // LinearAxis widens its automatic range out to round major steps.
            double min = axis != null && !double.IsInfinity(axis.Minimum) ? axis.Minimum : (list.Count > 0 ? list.Min() : 0);
            double max = axis != null && !double.IsInfinity(axis.Maximum) ? axis.Maximum : (list.Count > 0 ? list.Max() : 1);
            if (max <= min)
                max = min + 1;
            if (axis != null)
                axis.ActualRange = new ValueRange<double>(min, max);
            return new ValueRange<double>(min, max);
        }

        private void AddToPlot(UIElement element)
        {
            SetColumn(element, 1);
            SetRow(element, 0);
            Children.Add(element);
        }

        private CartesianAxis SetAxis(CartesianAxis old, CartesianAxis axis, int column, int row)
        {
            if (old != null)
                Children.Remove(old);
            if (axis != null)
            {
                axis.Chart = this;
                SetColumn(axis, column);
                SetRow(axis, row);
                Children.Add(axis);
            }
            InvalidatePlot();
            return axis;
        }

        private void OnSeriesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (CartesianSeries series in e.OldItems)
                    Children.Remove(series);
            if (e.NewItems != null)
                foreach (CartesianSeries series in e.NewItems)
                {
                    series.Chart = this;
                    SetColumn(series, 1);
                    SetRow(series, 0);
                    Children.Insert(Children.IndexOf(_annotationLayer), series);
                }
            if (e.Action == NotifyCollectionChangedAction.Reset)
                foreach (CartesianSeries series in Children.OfType<CartesianSeries>().ToList())
                    Children.Remove(series);
            InvalidatePlot();
        }

        private void ArrangeAnnotations()
        {
            _annotationLayer.Children.Clear();
            foreach (CartesianChartAnnotation annotation in _annotations)
            {
                CartesianGridLineAnnotation line = annotation as CartesianGridLineAnnotation;
                CartesianCustomAnnotation custom = annotation as CartesianCustomAnnotation;
                // The annotation's Axis is not read here: every grid line is drawn vertically at
                // Value on the horizontal range, whereas Telerik draws the line across the plot at
                // Value on the axis it names.
                if (line != null && line.Value is IConvertible)
                {
                    double x = ToPlot(Convert.ToDouble(line.Value, CultureInfo.InvariantCulture), 0).X;
                    _annotationLayer.Children.Add(new Line { X1 = x, X2 = x, Y2 = _annotationLayer.ActualHeight, Stroke = Brushes.Gray });
                }
                else if (custom != null && custom.HorizontalValue is IConvertible && custom.VerticalValue is IConvertible)
                {
                    Point at = ToPlot(Convert.ToDouble(custom.HorizontalValue, CultureInfo.InvariantCulture), Convert.ToDouble(custom.VerticalValue, CultureInfo.InvariantCulture));
                    // ClipToPlotArea is not read here: the layer clips every annotation to the
                    // plot, whereas Telerik lets an annotation with ClipToPlotArea false extend
                    // past the plot.
                    ContentPresenter presenter = new ContentPresenter { Content = custom.Content, ContentTemplate = custom.ContentTemplate };
                    Canvas.SetLeft(presenter, at.X);
                    Canvas.SetTop(presenter, at.Y);
                    Panel.SetZIndex(presenter, custom.ZIndex);
                    _annotationLayer.Children.Add(presenter);
                }
            }
        }

        private static void OnSeriesProviderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadCartesianChart chart = (RadCartesianChart)d;
            if (e.OldValue != null)
                ((ChartSeriesProvider)e.OldValue).Chart = null;
            if (e.NewValue != null)
                ((ChartSeriesProvider)e.NewValue).Chart = chart;
        }
    }

    /// <summary>Makes one series of the chart per item of Source, as its descriptor says.</summary>
    [ContentProperty("SeriesDescriptors")]
    public class ChartSeriesProvider : Freezable
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
            "Source", typeof(IEnumerable), typeof(ChartSeriesProvider), new PropertyMetadata(null, OnSourceChanged));

        private readonly List<CartesianSeries> _made = new List<CartesianSeries>();
        private readonly List<ScatterSeriesDescriptor> _seriesDescriptors = new List<ScatterSeriesDescriptor>();
        private RadCartesianChart _chart;

        public ChartSeriesProvider()
        {
        }

        public IEnumerable Source
        {
            get { return (IEnumerable)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public List<ScatterSeriesDescriptor> SeriesDescriptors
        {
            get { return _seriesDescriptors; }
        }

        internal RadCartesianChart Chart
        {
            get { return _chart; }
            set
            {
                Clear();
                _chart = value;
                Make();
            }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new ChartSeriesProvider();
        }

        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ChartSeriesProvider provider = (ChartSeriesProvider)d;
            if (e.OldValue is INotifyCollectionChanged)
                ((INotifyCollectionChanged)e.OldValue).CollectionChanged -= provider.OnSourceCollectionChanged;
            if (e.NewValue is INotifyCollectionChanged)
                ((INotifyCollectionChanged)e.NewValue).CollectionChanged += provider.OnSourceCollectionChanged;
            provider.Clear();
            provider.Make();
        }

        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Clear();
            Make();
        }

        private void Clear()
        {
            if (_chart != null)
                foreach (CartesianSeries series in _made)
                    _chart.Series.Remove(series);
            _made.Clear();
        }

        private void Make()
        {
            if (_chart == null || Source == null || SeriesDescriptors.Count == 0)
                return;
            // Only the first descriptor is used and every source item becomes a ScatterLineSeries
            // here, whereas Telerik can pick a descriptor for each item and makes the series type
            // that descriptor calls for.
            ScatterSeriesDescriptor descriptor = SeriesDescriptors[0];
            foreach (object item in Source)
            {
                ScatterLineSeries series = new ScatterLineSeries
                {
                    DataContext = item,
                    XValueBinding = new PropertyNameDataPointBinding(descriptor.XValuePath),
                    YValueBinding = new PropertyNameDataPointBinding(descriptor.YValuePath)
                };
                if (descriptor.Style != null)
                    series.Style = descriptor.Style;
                series.SetBinding(ChartSeries.ItemsSourceProperty, new Binding(descriptor.ItemsSourcePath));
                _made.Add(series);
                _chart.Series.Add(series);
            }
        }
    }

    public class ScatterSeriesDescriptor
    {
        public string ItemsSourcePath { get; set; }

        public string XValuePath { get; set; }

        public string YValuePath { get; set; }

        public Style Style { get; set; }
    }

    public class ChartBehavior : DependencyObject
    {
    }

    /// <summary>The stand-in chart neither pans nor zooms, so a drag-to-zoom is never under way.</summary>
    public class ChartPanAndZoomBehavior : ChartBehavior
    {
        public void CancelDragToZoom()
        {
        }
    }
}

namespace Telerik.Windows.Controls.ChartView
{
    public abstract class CartesianAxis : FrameworkElement
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            "Title", typeof(object), typeof(CartesianAxis), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public object Title
        {
            get { return GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        internal RadCartesianChart Chart { get; set; }
    }

    /// <summary>Minimum and Maximum are the fixed limits; infinite means taken from the points.</summary>
    public class LinearAxis : CartesianAxis
    {
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            "Minimum", typeof(double), typeof(LinearAxis), new PropertyMetadata(double.NegativeInfinity, OnLimitChanged));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            "Maximum", typeof(double), typeof(LinearAxis), new PropertyMetadata(double.PositiveInfinity, OnLimitChanged));

        public LinearAxis()
        {
            ActualRange = new ValueRange<double>(0, 1);
        }

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public ValueRange<double> ActualRange { get; internal set; }

        private bool IsVertical
        {
            get { return Chart != null && Chart.VerticalAxis == this; }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // The axis takes a fixed 60 wide or 34 high whatever its labels and title, whereas
            // Telerik measures the axis to fit its labels, ticks and title.
            return IsVertical ? new Size(60, 0) : new Size(0, 34);
        }

        /// <summary>The lowest and highest value at the ends of the axis, and the title.</summary>
        protected override void OnRender(DrawingContext dc)
        {
            // Only the two end values are labelled here, unlike Telerik's LinearAxis, which draws
            // ticks and labels at every major step.
            Brush brush = Brushes.Black;
            FormattedText min = Text(ActualRange.Minimum.ToString("G5", CultureInfo.CurrentCulture), brush);
            FormattedText max = Text(ActualRange.Maximum.ToString("G5", CultureInfo.CurrentCulture), brush);
            FormattedText title = Text(Title == null ? "" : Title.ToString(), brush);
            if (IsVertical)
            {
                dc.DrawText(max, new Point(ActualWidth - max.Width - 2, 0));
                dc.DrawText(min, new Point(ActualWidth - min.Width - 2, ActualHeight - min.Height));
                dc.PushTransform(new RotateTransform(-90, 0, ActualHeight / 2));
                dc.DrawText(title, new Point(-title.Width / 2, ActualHeight / 2));
                dc.Pop();
            }
            else
            {
                dc.DrawText(min, new Point(0, 0));
                dc.DrawText(max, new Point(ActualWidth - max.Width, 0));
                dc.DrawText(title, new Point((ActualWidth - title.Width) / 2, min.Height));
            }
        }

        private FormattedText Text(string text, Brush brush)
        {
            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), 11, brush, 1.0);
        }

        private static void OnLimitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LinearAxis axis = (LinearAxis)d;
            if (axis.Chart != null)
                axis.Chart.InvalidatePlot();
        }
    }

    public class DataPointBinding
    {
    }

    /// <summary>Takes a point's value from the property of that name; a string in XAML makes one.</summary>
    [TypeConverter(typeof(PropertyNameDataPointBindingConverter))]
    public class PropertyNameDataPointBinding : DataPointBinding
    {
        public PropertyNameDataPointBinding() { }

        public PropertyNameDataPointBinding(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; set; }

        internal double? GetValue(object item)
        {
            PropertyInfo property = item == null ? null : item.GetType().GetProperty(PropertyName);
            object value = property == null ? null : property.GetValue(item, null);
            return value is IConvertible ? Convert.ToDouble(value, CultureInfo.InvariantCulture) : (double?)null;
        }
    }

    public class PropertyNameDataPointBindingConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            return new PropertyNameDataPointBinding((string)value);
        }
    }

    public abstract class ChartSeries : FrameworkElement
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(IEnumerable), typeof(ChartSeries), new PropertyMetadata(null, OnItemsSourceChanged));

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        internal RadCartesianChart Chart { get; set; }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == VisibilityProperty && Chart != null)
                Chart.InvalidatePlot();
        }

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ChartSeries series = (ChartSeries)d;
            if (e.OldValue is INotifyCollectionChanged)
                ((INotifyCollectionChanged)e.OldValue).CollectionChanged -= series.OnItemsChanged;
            if (e.NewValue is INotifyCollectionChanged)
                ((INotifyCollectionChanged)e.NewValue).CollectionChanged += series.OnItemsChanged;
            series.OnItemsChanged(null, null);
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (Chart != null)
                Chart.InvalidatePlot();
        }
    }

    public abstract class CartesianSeries : ChartSeries
    {
        /// <summary>The points of ItemsSource that have both values.</summary>
        public abstract DataPointCollection<ScatterDataPoint> DataPoints { get; }
    }

    public class ScatterPointSeries : CartesianSeries
    {
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(
            "Stroke", typeof(Brush), typeof(ScatterPointSeries), new FrameworkPropertyMetadata(Brushes.Blue, FrameworkPropertyMetadataOptions.AffectsRender));

        public Brush Stroke
        {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        public DataPointBinding XValueBinding { get; set; }

        public DataPointBinding YValueBinding { get; set; }

        public override DataPointCollection<ScatterDataPoint> DataPoints
        {
            get
            {
                // A new collection is built from ItemsSource on every get, so points added to it
                // are lost; Telerik keeps one DataPoints collection that can also be filled
                // directly without ItemsSource.
                DataPointCollection<ScatterDataPoint> points = new DataPointCollection<ScatterDataPoint>();
                PropertyNameDataPointBinding x = XValueBinding as PropertyNameDataPointBinding, y = YValueBinding as PropertyNameDataPointBinding;
                if (ItemsSource == null || x == null || y == null)
                    return points;
                foreach (object item in ItemsSource)
                {
                    double? xValue = x.GetValue(item), yValue = y.GetValue(item);
                    if (xValue.HasValue && yValue.HasValue)
                        points.Add(new ScatterDataPoint { XValue = xValue.Value, YValue = yValue.Value });
                }
                return points;
            }
        }
    }

    /// <summary>Draws its points joined by lines.</summary>
    public class ScatterLineSeries : ScatterPointSeries
    {
        protected override void OnRender(DrawingContext dc)
        {
            if (Chart == null)
                return;
            Pen pen = new Pen(Stroke, 1.5);
            Point? last = null;
            foreach (ScatterDataPoint point in DataPoints)
            {
                Point at = Chart.ToPlot(point.XValue, point.YValue);
                if (last.HasValue)
                    dc.DrawLine(pen, last.Value, at);
                last = at;
            }
        }
    }

    public abstract class CartesianChartAnnotation : DependencyObject
    {
        public object Tag { get; set; }
    }

    public class CartesianGridLineAnnotation : CartesianChartAnnotation
    {
        public CartesianAxis Axis { get; set; }

        /// <summary>
        /// These are plain properties here, so XAML bindings cannot target them and changing them
        /// does not redraw, whereas Telerik's annotation values are dependency properties.
        /// </summary>
        public object Value { get; set; }
    }

    public class CartesianCustomAnnotation : CartesianChartAnnotation
    {
        public object HorizontalValue { get; set; }

        public object VerticalValue { get; set; }

        public object Content { get; set; }

        public DataTemplate ContentTemplate { get; set; }

        public bool ClipToPlotArea { get; set; }

        public int ZIndex { get; set; }
    }
}
