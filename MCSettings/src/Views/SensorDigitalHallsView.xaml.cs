/*
 * Code-behind for the digital Halls sensor settings control: it creates a
 * SensorDigitalHallsViewModel as DataContext and, on a click of the help text, passes
 * DocumentationLinks.sCDigHalls to Process.Start.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using MCSettings.ViewModels;
using MCManager;

namespace MCSettings.Views
{
    /// <summary>
    /// Interaction logic for SensorDigitalHallsView.xaml
    /// </summary>
    public partial class SensorDigitalHallsView : UserControl
    {
        #region Fields

        private SensorDigitalHallsViewModel _vm;

        #endregion

        #region Constructors

        public SensorDigitalHallsView()
        {
            InitializeComponent();

            // The view model is created here, so each instance of this control gets its own.
            _vm = new SensorDigitalHallsViewModel();
            DataContext = _vm;
        }

        #endregion

        #region Private Methods

        private void HelpTextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start(DocumentationLinks.sCDigHalls);
        }

        #endregion
    }
}
