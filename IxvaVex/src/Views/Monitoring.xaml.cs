/*
 * Starts monitoring on the view model bound as DataContext when the view loads, and stops it when
 * the view unloads, tracking that view model as DataContext changes.
 */
using System.Windows;
using System.Windows.Controls;
using IxvaVex.ViewModels;

namespace IxvaVex.Views
{
    public partial class Monitoring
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

        void Monitoring_DataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // A null DataContext casts to null, so the load and unload handlers then do nothing; a
            // DataContext of any other type throws here.
            _viewModel = (MonitoringViewModel)e.NewValue;
        }

        void Monitoring_Loaded(object sender, RoutedEventArgs e)
        {            
            if (_viewModel != null)
            {
                _viewModel.StartMonitoring();
            }
        }

        void Monitoring_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_viewModel != null)
            {
                _viewModel.StopMonitoring();
            }
        }
    }
}
