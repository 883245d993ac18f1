using MCSettings.ViewModels;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Input;
using MCManager;

namespace MCSettings.Views
{
    /// <summary>
    /// User control for the sensor analog signal view
    /// </summary>
    public partial class SensorAnalogSignalView : UserControl
    {
        /// <summary>
        /// The view owns its view model; it is created in the constructor and never replaced.
        /// </summary>
        private SensorAnalogSignalViewModel _vm;

        /// <summary>
        /// The constructor of the class
        /// </summary>
        public SensorAnalogSignalView()
        {
            InitializeComponent();
            _vm = new SensorAnalogSignalViewModel();
            DataContext = _vm;
        }

        /// <summary>
        /// Opens the analog signal documentation with the system's default handler for the link.
        /// </summary>
        private void HelpTextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Process.Start(DocumentationLinks.sCAnSignal);
        }
    }
}
