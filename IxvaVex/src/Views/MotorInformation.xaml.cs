using IxvaVex.ViewModels;
using MCManager.Models;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace IxvaVex.Views
{
    /// <summary>
    /// Interaction logic for MotorInformation.xaml
    /// </summary>
    public partial class MotorInformation : RadWindow
    {
        private MotorInformationViewModel _viewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="MotorInformation"/> class.
        /// </summary>
        public MotorInformation(string projectName)
        {
            InitializeComponent();

            // The project name is fixed when the window is built; the view model becomes the
            // DataContext straight away.
            _viewModel = new MotorInformationViewModel(projectName);
            DataContext = _viewModel;
        }

        /// <summary>
        /// The controller is supplied after construction and can be replaced at any time.
        /// </summary>
        public void SetMotionController(MotionController motionController)
        {
            _viewModel.MotionController = motionController;
        }

    }
}
