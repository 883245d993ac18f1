/*
 * Starts monitoring on the MonitoringViewModel held as DataContext when the control is loaded and
 * stops it when the control is unloaded, so that work runs only while the control is in the visual
 * tree.
 */
using System.Windows;
using System.Windows.Controls;
using IxvaVex.ViewModels;

namespace IxvaVex.Views
{
    public partial class Monitoring : GroupBox
    {
        private MonitoringViewModel _viewModel;

        public Monitoring()
        {
            InitializeComponent();
            _viewModel = null;
            Loaded += Monitoring_Loaded;
            Unloaded += Monitoring_Unloaded;
            DataContextChanged += Monitoring_DataContextChanged;
        }

        private void Monitoring_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            _viewModel = (MonitoringViewModel)e.NewValue;
        }

        private void Monitoring_Loaded(object sender, RoutedEventArgs e)
        {
            // Only a DataContext set before Loaded starts monitoring; one assigned later waits for
            // the next Loaded, and a null DataContext makes both handlers no-ops.
            if (_viewModel != null)
                _viewModel.StartMonitoring();
        }

        private void Monitoring_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_viewModel != null)
                _viewModel.StopMonitoring();
        }
    }
}
