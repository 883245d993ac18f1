/*
 * Draws a shared hover cursor across all charts given the same annotation group. Moving the mouse
 * over one chart converts the pointer to an x value. Then, on each chart in that group, it places
 * a vertical grid line, a dot on the nearest point of each scatter-line series and a panel listing
 * those points' values. Setting the attached group property registers the chart in a static set
 * and hooks its mouse events; setting it to null unhooks and forgets the chart. All state is
 * static and shared across charts, and every annotation added is tagged with this class's type so
 * it can be found and removed without touching other annotations.
 */
using MCManager.Models;
using Telerik.Charting;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace MCTools.Models
{
    /// <summary>
    /// The helper class that enables showing actual value, target velocity and demand current information
    /// on the Motion tool, Basic Operation tool and Velocity Loop Gain tool chart.
    /// </summary>
    class MotionChartUtilities
    {
        /// <summary>
        /// Keeps the info panel above the chart's other annotations so series lines and dots cannot
        /// cover it.
        /// </summary>
        private const int Z_INDEX_HIGH_ENOUGH_VALUE_TO_BE_ON_TOP = 100000;

        /// <summary>
        /// Charts currently hooked for mouse events; membership prevents wiring the same chart
        /// twice.
        /// </summary>
        private static HashSet<RadCartesianChart> attachedCharts = new HashSet<RadCartesianChart>();
        /// <summary>
        /// Set on every mouse move and cleared when that chart is detached.
        /// </summary>
        private static RadCartesianChart lastMouseOveredChart;
        /// <summary>
        /// Rebuilt for each panel row in AddAnnotations, so it holds only the most recently built
        /// row template.
        /// </summary>
        private static DataTemplate pointDataTemplate = null;
        /// <summary>
        /// Cached dot template shared by all charts; it is rebuilt when the scope dot brush
        /// changes.
        /// </summary>
        private static DataTemplate intersectionDataTemplate = null;
        /// <summary>
        /// The brush the cached dot template was built with, compared by reference to detect a
        /// replaced brush.
        /// </summary>
        private static Brush previousScopeDotBrush = MCManagerClass.Instance.ScopeDotBrush;

        /// <summary>
        /// Charts with equal group strings move their cursors together; each assignment runs
        /// AnnotationsGroupChanged.
        /// </summary>
        public static readonly DependencyProperty AnnotationsGroupProperty = DependencyProperty.RegisterAttached("AnnotationsGroup", typeof(string), typeof(MotionChartUtilities), new PropertyMetadata(null, AnnotationsGroupChanged));
        public static readonly DependencyProperty PointTemplateProperty = DependencyProperty.RegisterAttached("PointTemplate", typeof(DataTemplate), typeof(MotionChartUtilities), new PropertyMetadata(null));
        /// <summary>
        /// The last x value drawn on a chart, or null after its annotations are hidden.
        /// </summary>
        private static readonly DependencyProperty CurrentXProperty = DependencyProperty.RegisterAttached("CurrentX", typeof(object), typeof(MotionChartUtilities), new PropertyMetadata(null));

        /// <summary>
        /// Applies to all charts at once. When false, the cursor stays where the mouse last was
        /// after the mouse leaves.
        /// </summary>
        public static bool HidesAnnotationsOnMouseLeave
        {
            get; set;
        }

        public static string GetAnnotationsGroup(DependencyObject obj)
        {
            return (string)obj.GetValue(AnnotationsGroupProperty);
        }

        public static void SetAnnotationsGroup(DependencyObject obj, string value)
        {
            obj.SetValue(AnnotationsGroupProperty, value);
        }

        public static DataTemplate GetPointTemplate(DependencyObject obj)
        {
            return (DataTemplate)obj.GetValue(PointTemplateProperty);
        }

        public static void SetPointTemplate(DependencyObject obj, DataTemplate value)
        {
            obj.SetValue(PointTemplateProperty, value);
        }

        private static object GetCurrentX(DependencyObject obj)
        {
            return (object)obj.GetValue(CurrentXProperty);
        }

        private static void SetCurrentX(DependencyObject obj, object value)
        {
            obj.SetValue(CurrentXProperty, value);
        }

        private static void AnnotationsGroupChanged(DependencyObject target, DependencyPropertyChangedEventArgs args)
        {
            // Only RadCartesianChart targets take part; other elements can hold the value with no
            // effect.
            RadCartesianChart chart = target as RadCartesianChart;
            if (chart == null)
            {
                return;
            }

            string group = (string)args.NewValue;
            // An empty group leaves the chart's current wiring exactly as it was.
            if (group == "")
            {
                return;
            }

            // Moving from one non-null group to another needs no rewiring, because the handlers
            // read the group at event time.
            if (group != null && !attachedCharts.Contains(chart))
            {
                attachedCharts.Add(chart);
                chart.MouseMove += Chart_MouseMove;
                chart.MouseLeave += Chart_MouseLeave;
            }
            else if (group == null)
            {
                // Detaching also drops the last-hovered reference so the static field no longer
                // holds this chart.
                chart.MouseMove -= Chart_MouseMove;
                attachedCharts.Remove(chart);
                chart.MouseLeave -= Chart_MouseLeave;
                if (lastMouseOveredChart == chart)
                {
                    lastMouseOveredChart = null;
                }
            }
        }


        private static void Chart_MouseLeave(object sender, MouseEventArgs e)
        {
            RadCartesianChart chart = (RadCartesianChart)sender;
            // Hides every chart in the left chart's group, not only the chart the mouse left.
            if (HidesAnnotationsOnMouseLeave)
            {
                HideAnnotations(GetAnnotationsGroup(chart));
            }
        }

        private static void Chart_MouseMove(object sender, MouseEventArgs e)
        {
            RadCartesianChart chart = (RadCartesianChart)sender;
            lastMouseOveredChart = chart;
            string group = GetAnnotationsGroup(chart);
            Point point = e.GetPosition(chart);
            // Converts the pixel position to axis values; FirstValue is the horizontal value and
            // is passed on as a double.
            object xValue = chart.ConvertPointToData(point).FirstValue;

            // Redraws every chart in the group, this one included, at the same x.
            UpdateCharts(group, (double)xValue);
        }

        private static void HideAnnotations(string group)
        {
            // Matching uses the group each chart holds at this moment.
            foreach (RadCartesianChart chart in attachedCharts.Where(chart => group == MotionChartUtilities.GetAnnotationsGroup(chart)))
            {
                RemoveAnnotations(chart);
                MotionChartUtilities.SetCurrentX(chart, null);
            }
        }

        public static void UpdateCharts(string group, double xValue)
        {
            // Old annotations on each matching chart are removed before new ones are added, so
            // each chart shows one cursor set.
            foreach (RadCartesianChart chart in attachedCharts.Where(chart => object.Equals(group, MotionChartUtilities.GetAnnotationsGroup(chart))))
            {
                MotionChartUtilities.SetCurrentX(chart, xValue);
                RemoveAnnotations(chart);
                AddAnnotations(chart, xValue);
            }
        }

        private static void RemoveAnnotations(RadCartesianChart chart)
        {
            // Removes only annotations tagged with this class. ToList takes a snapshot so removals
            // do not change the collection being enumerated.
            foreach (CartesianChartAnnotation annotation in chart.Annotations.Where(ann => object.Equals(ann.Tag, typeof(MotionChartUtilities))).ToList())
            {
                chart.Annotations.Remove(annotation);
            }
        }

        private static void AddAnnotations(RadCartesianChart chart, double xValue)
        {
            // grid line annotation
            chart.Annotations.Add(new CartesianGridLineAnnotation()
            {
                Axis = chart.HorizontalAxis,
                Value = xValue,
                Tag = typeof(MotionChartUtilities),
            });

            //Create the values info panel;
            StackPanel dataPointsInfoPanel = new StackPanel();
            // Counts series that produced a point, and the count picks the label: the first such
            // series is "Actual", the second "Demand" and any later one "Target". A series with no
            // point near xValue does not advance the counter, so labels follow the order of
            // matching series, not their index.
            int counter = 0;
            foreach (CartesianSeries series in chart.Series)
            {
                // Series of other types are skipped and get no dot or panel row.
                ScatterLineSeries currentSeries = series as ScatterLineSeries;
                if (currentSeries != null)
                {
                    ScatterDataPoint dataPoint = GetDataPoint(currentSeries.DataPoints, xValue);
                    if (dataPoint != null)
                    {
                        //Add the intersection point
                        if (intersectionDataTemplate == null  || previousScopeDotBrush != MCManagerClass.Instance.ScopeDotBrush)
                        {
                            FrameworkElementFactory ellipseFactory = new FrameworkElementFactory(typeof(Ellipse));
                            ellipseFactory.SetValue(Ellipse.WidthProperty, (double)8);
                            ellipseFactory.SetValue(Ellipse.HeightProperty, (double)8);
                            ellipseFactory.SetValue(Ellipse.StrokeProperty, MCManagerClass.Instance.ScopeDotBrush);
                            ellipseFactory.SetValue(Ellipse.FillProperty, MCManagerClass.Instance.ScopeDotBrush);
                            // The 8 by 8 ellipse is shifted by half its size, -4 on each axis, so
                            // its centre lands on the data point rather than its top-left corner.
                            ellipseFactory.SetValue(Ellipse.MarginProperty, new Thickness(-4, -4, 0, 0));
                            intersectionDataTemplate = new DataTemplate { VisualTree = ellipseFactory };
                            previousScopeDotBrush = MCManagerClass.Instance.ScopeDotBrush;
                        }
                        AddIntersectionPoint(chart, intersectionDataTemplate, dataPoint);
                        ContentPresenter presenter = new ContentPresenter();

                        //Create the template
                        string labelsText = "";
                        Brush elementsBrush = null;
                        if (counter == 0)
                        {
                            labelsText = "Actual";
                            // Each label colour is read from configuration and cast to Color, so
                            // the stored value must be a Color.
                            elementsBrush = new SolidColorBrush(
                                            (Color)(ConfigParametersManager.Instance.GetValue("quick_test_color")));
                        }
                        else if (counter == 1)
                        {
                            labelsText = "Demand";
                            elementsBrush = new SolidColorBrush(
                                            (Color)(ConfigParametersManager.Instance.GetValue("quick_test_color2")));
                        }
                        else
                        {
                            labelsText = "Target";
                            elementsBrush = new SolidColorBrush(
                                            (Color)(ConfigParametersManager.Instance.GetValue("quick_test_color1")));
                        }

                        FrameworkElementFactory stackPanelFactory = new FrameworkElementFactory(typeof(StackPanel));
                        // Row background at 0.6 opacity, drawn over the panel's own 0.65-opacity
                        // background.
                        stackPanelFactory.SetValue(StackPanel.BackgroundProperty, new SolidColorBrush()
                        {
                            Color = (Color)(ConfigParametersManager.Instance.GetValue("chart_overlay_background_color")),
                            Opacity = 0.6
                        });
                        stackPanelFactory.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);

                        FrameworkElementFactory currentAxisTextBlock = new FrameworkElementFactory(typeof(TextBlock));
                        currentAxisTextBlock.SetValue(TextBlock.TextProperty, labelsText);
                        currentAxisTextBlock.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
                        currentAxisTextBlock.SetValue(TextBlock.MarginProperty, new Thickness(2.5, 4, 2.5, 4));
                        currentAxisTextBlock.SetValue(TextBlock.ForegroundProperty, elementsBrush);

                        FrameworkElementFactory valueTextBlock = new FrameworkElementFactory(typeof(TextBlock));
                        valueTextBlock.SetValue(TextBlock.TextProperty, "Value: ");
                        valueTextBlock.SetValue(TextBlock.ForegroundProperty, elementsBrush);
                        valueTextBlock.SetValue(TextBlock.MarginProperty, new Thickness(0, 4, 0, 4));

                        FrameworkElementFactory valueAxisTextBlock = new FrameworkElementFactory(typeof(TextBlock));
                        // Bound to the ScatterDataPoint set as the presenter's content, so this
                        // text shows that point's YValue.
                        valueAxisTextBlock.SetValue(TextBlock.TextProperty, new System.Windows.Data.Binding("YValue"));
                        valueAxisTextBlock.SetValue(TextBlock.ForegroundProperty, elementsBrush);
                        valueAxisTextBlock.SetValue(TextBlock.MarginProperty, new Thickness(0, 4, 0, 4));

                        FrameworkElementFactory valueyTextBlock = new FrameworkElementFactory(typeof(TextBlock));
                        valueyTextBlock.SetValue(TextBlock.TextProperty, " ");
                        valueyTextBlock.SetValue(TextBlock.ForegroundProperty, elementsBrush);
                        valueyTextBlock.SetValue(TextBlock.MarginProperty, new Thickness(0, 4, 0, 4));

                        FrameworkElementFactory valueunitesTextBlock = new FrameworkElementFactory(typeof(TextBlock));
                        valueunitesTextBlock.SetValue(TextBlock.ForegroundProperty, elementsBrush);
                        valueunitesTextBlock.SetValue(TextBlock.MarginProperty, new Thickness(0, 4, 0, 4));

                        FrameworkElementFactory timeTextBlock = new FrameworkElementFactory(typeof(TextBlock));
                        timeTextBlock.SetValue(TextBlock.TextProperty, " Time: ");
                        timeTextBlock.SetValue(TextBlock.ForegroundProperty, elementsBrush);
                        timeTextBlock.SetValue(TextBlock.MarginProperty, new Thickness(0, 4, 0, 4));

                        FrameworkElementFactory horisentalAxisTextBlock = new FrameworkElementFactory(typeof(TextBlock));
                        // Uses the same binding source as the value text and shows the point's
                        // XValue after " Time: ".
                        horisentalAxisTextBlock.SetValue(TextBlock.TextProperty, new System.Windows.Data.Binding("XValue"));
                        horisentalAxisTextBlock.SetValue(TextBlock.ForegroundProperty, elementsBrush);
                        horisentalAxisTextBlock.SetValue(TextBlock.MarginProperty, new Thickness(0, 4, 0, 4));

                        FrameworkElementFactory horisentalxTextBlock = new FrameworkElementFactory(typeof(TextBlock));
                        horisentalxTextBlock.SetValue(TextBlock.TextProperty, " ");
                        horisentalxTextBlock.SetValue(TextBlock.ForegroundProperty, elementsBrush);
                        horisentalxTextBlock.SetValue(TextBlock.MarginProperty, new Thickness(0, 4, 0, 4));

                        FrameworkElementFactory horisentalTimeUnitesTextBlock = new FrameworkElementFactory(typeof(TextBlock));
                        horisentalTimeUnitesTextBlock.SetValue(TextBlock.ForegroundProperty, elementsBrush);
                        horisentalTimeUnitesTextBlock.SetValue(TextBlock.MarginProperty, new Thickness(0, 4, 5, 4));

                        stackPanelFactory.AppendChild(currentAxisTextBlock);
                        stackPanelFactory.AppendChild(valueTextBlock);
                        stackPanelFactory.AppendChild(valueAxisTextBlock);
                        stackPanelFactory.AppendChild(valueyTextBlock);
                        stackPanelFactory.AppendChild(valueunitesTextBlock);

                        stackPanelFactory.AppendChild(timeTextBlock);
                        stackPanelFactory.AppendChild(horisentalAxisTextBlock);
                        stackPanelFactory.AppendChild(horisentalxTextBlock);
                        stackPanelFactory.AppendChild(horisentalTimeUnitesTextBlock);

                        // A new template is made for each row because each row's label and brush
                        // differ.
                        pointDataTemplate = new DataTemplate() { VisualTree = stackPanelFactory };

                        counter++;
                            
                        presenter.ContentTemplate = pointDataTemplate;
                        // The data point becomes the binding source for the XValue and YValue
                        // texts in the template.
                        presenter.Content = dataPoint;
                        dataPointsInfoPanel.Children.Add(presenter);
                    }
                }
            }

            // custom annotation for displaying the values next to the nearest points
            LinearAxis axis = (LinearAxis)chart.VerticalAxis;
            CartesianCustomAnnotation customAnnotation = new CartesianCustomAnnotation();
            customAnnotation.Tag = typeof(MotionChartUtilities);
            customAnnotation.HorizontalValue = xValue;
            // Anchoring at the top of the vertical axis's actual range puts the panel at the top
            // of the plot, at the cursor's x.
            customAnnotation.VerticalValue = axis.ActualRange.Maximum;
            customAnnotation.Content = PrepareInfoContent(dataPointsInfoPanel, chart);
            // Lets the panel extend beyond the plot area when the cursor is near an edge.
            customAnnotation.ClipToPlotArea = false;
            customAnnotation.ZIndex = Z_INDEX_HIGH_ENOUGH_VALUE_TO_BE_ON_TOP;
            chart.Annotations.Add(customAnnotation);
        }//End of  AddAnnotations

        private static void AddIntersectionPoint(RadCartesianChart chart, DataTemplate intersectionPointTemplate, ScatterDataPoint dataPoint)
        {
            //Create the point content
            CartesianCustomAnnotation pointTemplate = new CartesianCustomAnnotation();
            pointTemplate.ContentTemplate = intersectionPointTemplate;

            //Add tag to easily remove the annotations
            pointTemplate.HorizontalValue = dataPoint.XValue;
            // Places the dot at the found point's own coordinates, not at xValue, so it sits on
            // the curve.
            pointTemplate.VerticalValue = dataPoint.YValue;
            // The tag marks the dot for RemoveAnnotations.
            pointTemplate.Tag = typeof(MotionChartUtilities);
            chart.Annotations.Add(pointTemplate);
        }
        
        private static object PrepareInfoContent(StackPanel dataPointsInfoPanel, RadCartesianChart chart)
        {
            Border dataPointsBorder = new Border()
            {
                Child = dataPointsInfoPanel
            };

            dataPointsBorder.Background = new SolidColorBrush()
            {
                Color = (Color)(ConfigParametersManager.Instance.GetValue("chart_overlay_background_color")),
                Opacity = 0.65
            };

            dataPointsBorder.BorderBrush = new SolidColorBrush(Color.FromRgb(130, 130, 130));
            dataPointsBorder.BorderThickness = new Thickness(1, 3, 1, 3);
            dataPointsBorder.CornerRadius = new CornerRadius(4);
            // Measuring with unlimited space gives the panel's natural width before it is placed.
            dataPointsBorder.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            // A negative left margin of half that width centres the panel on the cursor x; for
            // example, a 200-wide panel gets -100. The top margin is the plot area's clip Y.
            dataPointsBorder.Margin = new Thickness(-dataPointsBorder.DesiredSize.Width / 2, chart.PlotAreaClip.Y, 0, 0);
            return dataPointsBorder;
        }

        /// <summary>
        /// Finds the point nearest xValue by splitting the axis at the midpoints between
        /// neighbours, working on points in ascending XValue order. For x values 0, 10 and 20 the
        /// midpoints are 5 and 15, so 3 gives the first point, 12 the second and 17 the last.
        /// </summary>
        private static ScatterDataPoint GetDataPoint(DataPointCollection<ScatterDataPoint> dataPoints, double xValue)
        {
            //If there is only one point in the points collection than it is the 
            //desired point
            if (dataPoints != null && dataPoints.Count > 0 && dataPoints.Count == 1)
            {
                // A lone point is returned whatever xValue is.
                return dataPoints[0];
            }

            //If there are more than one points the we need to find out 
            //which point is the closest two the user click
            for (int i = 0; i < dataPoints.Count; i++)
            {
                // The first point claims everything below the first midpoint, and the last point
                // everything above the last midpoint. Each middle point claims the open range
                // between its two midpoints.
                if (i == 0)
                {
                    if (xValue < (dataPoints[i].XValue + dataPoints[i + 1].XValue) / 2)
                    {
                        return dataPoints[i];
                    }
                }
                else
                    if (i == dataPoints.Count - 1)
                    {
                        if (xValue > (dataPoints[i].XValue + dataPoints[i - 1].XValue) / 2)
                        {
                            return dataPoints[i];
                        }
                    }
                    else
                    {
                        if (xValue > (dataPoints[i - 1].XValue + dataPoints[i].XValue) / 2 &&
                            xValue < (dataPoints[i].XValue + dataPoints[i + 1].XValue) / 2)
                        {
                            return dataPoints[i];
                        }
                    }
            }

            // An empty collection, or an xValue that falls in none of the ranges, gives null, and
            // the caller then skips that series.
            return null;
        }
    }
}
