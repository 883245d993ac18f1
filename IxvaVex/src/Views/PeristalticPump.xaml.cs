/*
 * Connects a pump view to its view models and to the motion controller. When the data context
 * becomes an ApplicativeProgramViewModel, it builds an expert V201ViewModel and a
 * MonitoringViewModel that share one MotionController. It attaches the expert model to the
 * applicative model and hands the monitoring model to the Monitoring control inside mainDockPanel.
 * The load and stop handlers then act through that expert model, which the data-context handler
 * sets. Hovering a control shows its Tag in a window-wide text box, and a grid column handler
 * relabels and sizes columns by property-name prefix.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using IxvaVex.ViewModels;
using MCManager.Models;
using MCManager.ViewModels;
using MCManager.ViewModels.ViewHelpers;
using Telerik.Windows.Controls;

namespace IxvaVex.Views
{
    /// <summary>
    /// Interaction logic for PeristalticPump.xaml
    /// </summary>
    public partial class PeristalticPump : UserControl
    {
        public PeristalticPump()
        {
            InitializeComponent();
            // Because this hooks the data-context change and not construction alone, both view
            // models are rebuilt whenever a new data context is assigned.
            DataContextChanged += PeristalticPump_DataContextChanged;
        }

        private void PeristalticPump_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any other data context type leaves the existing view models and the monitoring
            // control's data context as they were.
            if (DataContext is ApplicativeProgramViewModel)
            {
                // The controller is read through the ProgramViewModel type, and the expert and
                // monitoring models below both receive this same instance.
                MotionController motionController = (DataContext as ProgramViewModel).MotionController;


                // A fresh expert model is created on each change, replacing whatever
                // RelatedExpertProgramViewModel held before.
                V201ViewModel expViewModel = new V201ViewModel(motionController);

                (DataContext as ApplicativeProgramViewModel).RelatedExpertProgramViewModel = expViewModel;

                MonitoringViewModel monitoringViewModel = new MonitoringViewModel(motionController);
                // IN6 is turned on for monitoring in this view.
                monitoringViewModel.IsIN6Visible = true;
                ((this.mainDockPanel.Children[0] as ScrollViewer).Content as Monitoring).DataContext = monitoringViewModel;
            }
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is ApplicativeProgramViewModel)
            {
                (DataContext as ApplicativeProgramViewModel).NagivateToExpertMode();
            }
        }

        private void ControlMouseEnter(object sender, MouseEventArgs e)
        {
            if (sender is FrameworkElement)
            {
                // The text box is searched by name across the whole window. If no element named
                // InformationText exists, hovering changes nothing.
                TextBox infoTextbox = UIHelper.FindChild<TextBox>(Window.GetWindow(this), "InformationText");
                if (infoTextbox != null)
                {
                    // The hovered element's Tag must be set, because ToString is called on it
                    // directly.
                    infoTextbox.Text = (sender as FrameworkElement).Tag.ToString();
                }
            }
        }

        private void LoadProgramButton_Click(object sender, RoutedEventArgs e)
        {

            if (DataContext is ApplicativeProgramViewModel)
            {
                (DataContext as ApplicativeProgramViewModel).RelatedExpertProgramViewModel.LoadProgram();
            }
        }

        private void StopButton_Click(object sender, RoutedEventArgs e)
        {
            // Loading and stopping both use RelatedExpertProgramViewModel, so they expect the
            // data-context handler to have run first.
            if (DataContext is ApplicativeProgramViewModel)
            {
                (DataContext as ApplicativeProgramViewModel).RelatedExpertProgramViewModel.StopProgram(true);
            }
        }

        /// <summary>
        /// The rules are checked as prefixes, in order, and the first match returns. For example, a
        /// property named IN10 would also match "IN1" and be headed IN4.
        /// </summary>
        void dataGridAutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            if (e.PropertyName.StartsWith("Position"))
            {
                e.Column.Header = "Position (mm)";
                // Star widths share the leftover space in proportion to their values.
                e.Column.Width = new DataGridLength(1, System.Windows.Controls.DataGridLengthUnitType.Star);
                return;
            }
            if (e.PropertyName.StartsWith("IN1"))
            {
                e.Column.Header = "IN4";
                e.Column.Width = new DataGridLength(1, System.Windows.Controls.DataGridLengthUnitType.SizeToHeader);
                // Each matching column gets its own Style, which sets the cell background brush.
                Style cellStyle = new Style(typeof(DataGridCell)) ;
                cellStyle.Setters.Add(new Setter(DataGridCell.BackgroundProperty, new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFADD8E6"))));
                e.Column.CellStyle = cellStyle;
                return;
            }
            if (e.PropertyName.StartsWith("IN2"))
            {
                e.Column.Header = "IN5";
                e.Column.Width = new DataGridLength(1, System.Windows.Controls.DataGridLengthUnitType.SizeToHeader);
                Style cellStyle = new Style(typeof(DataGridCell));
                cellStyle.Setters.Add(new Setter(DataGridCell.BackgroundProperty, new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFADD8E6"))));
                e.Column.CellStyle = cellStyle;
                return;
            }
            if (e.PropertyName.StartsWith("MinSpeed"))
            {
                e.Column.Header = "Min Speed \n (rpm)";
                e.Column.Width = new DataGridLength(1, System.Windows.Controls.DataGridLengthUnitType.SizeToHeader);
                Style cellStyle = new Style(typeof(DataGridCell));
                cellStyle.Setters.Add(new Setter(DataGridCell.BackgroundProperty, new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFADD8E6"))));
                e.Column.CellStyle = cellStyle;
                return;
            }
            if (e.PropertyName.StartsWith("MaxSpeed"))
            {
                e.Column.Header = "Max Speed \n (rpm)";
                e.Column.Width = new DataGridLength(1, System.Windows.Controls.DataGridLengthUnitType.SizeToHeader);
                Style cellStyle = new Style(typeof(DataGridCell));
                cellStyle.Setters.Add(new Setter(DataGridCell.BackgroundProperty, new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFADD8E6"))));
                e.Column.CellStyle = cellStyle;
                return;
            }
            if (e.PropertyName.StartsWith("MinFlow"))
            {
                e.Column.Header = "Min Flow \n (L/min)";
                e.Column.Width = new DataGridLength(1, System.Windows.Controls.DataGridLengthUnitType.SizeToHeader);
                // Unlike the speed columns, the flow columns keep the default cell background.
                return;
            }
            if (e.PropertyName.StartsWith("MaxFlow"))
            {
                e.Column.Header = "Max Flow \n (L/min)";
                e.Column.Width = new DataGridLength(1, System.Windows.Controls.DataGridLengthUnitType.Star);
                return;
            }
            // Columns that match no prefix get 0.3 star. With Position and MaxFlow at 1 star each
            // and two unmatched columns, those five star units split as 1 : 1 : 0.3 : 0.3.
            e.Column.Width = new DataGridLength(0.3, System.Windows.Controls.DataGridLengthUnitType.Star);
        }

    }
}
