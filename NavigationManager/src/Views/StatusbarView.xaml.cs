/*
 * Code-behind for the status bar view, which binds to the shared Statusbar singleton rather than a
 * per-view model, so every instance shows the same status.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Unity;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using NavigationManager.ViewModels;

using MCManager.Models;
using NavigationManager.Models;

namespace NavigationManager.Views
{
    /// <summary>
    /// Interaction logic for StatusbarView.xaml
    /// </summary>
    public partial class StatusbarView : UserControl
    {
        public StatusbarView()
        {
            InitializeComponent();
            DataContext = Statusbar.Instance;
        }
    }
}
