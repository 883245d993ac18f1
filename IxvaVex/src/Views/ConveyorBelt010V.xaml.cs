/*
 * Drives the 0-10 V conveyor belt page through a V101ViewModel that is created for each
 * ApplicativeProgramViewModel context and exposed as its RelatedExpertProgramViewModel. The load
 * and stop buttons act on that view model, and the help handler shows a hovered control's Tag.
 */
using System.Windows.Controls;
using System.Windows;
using IxvaVex.ViewModels;
using MCManager.ViewModels.ViewHelpers;
using System.Windows.Input;

namespace IxvaVex.Views
{
    public partial class ConveyorBelt010V : UserControl
    {
        public ConveyorBelt010V()
        {
            InitializeComponent();

            DataContextChanged += ConveyorBelt010V_DataContextChanged;
        }

        private void ConveyorBelt010V_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is ApplicativeProgramViewModel)
            {
                var mc = ((ProgramViewModel)DataContext).MotionController;

                // Output type 2 replaces type 1. The input modes keep the V101 defaults, unlike
                // the PWM belt page, which sets inputs 5 and 6 to PWM.
                var vp4PViewModel = new V101ViewModel(mc);
                vp4PViewModel.OutputsViewModel.IsType1Checked = false;
                vp4PViewModel.OutputsViewModel.IsType2Checked = true;
                ((ApplicativeProgramViewModel)DataContext).RelatedExpertProgramViewModel = vp4PViewModel;

                // The monitoring view model goes only to the Monitoring control in mainDockPanel's
                // first-child ScrollViewer; it is not handed to the V101 view model.
                var monitoringViewModel = new MonitoringViewModel(mc);
                monitoringViewModel.IsIN5Visible = true;
                monitoringViewModel.IsIN6Visible = true;
                ((Monitoring)((ScrollViewer)mainDockPanel.Children[0]).Content).DataContext = monitoringViewModel;
            }
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is ApplicativeProgramViewModel)
            {
                ((ApplicativeProgramViewModel)DataContext).NagivateToExpertMode();
            }
        }
        /// <summary>
        /// Hooked controls need a non-null Tag; without an InformationText box nothing changes.
        /// </summary>
        private void ControlMouseEnter(object sender, MouseEventArgs e)
        {
            if (sender is FrameworkElement)
            {
                var textBox = UIHelper.FindChild<TextBox>(Window.GetWindow(this), "InformationText");
                if (textBox != null)
                {
                    textBox.Text = ((FrameworkElement)sender).Tag.ToString();
                }
            }
        }
        /// <summary>
        /// Does nothing until a context has set RelatedExpertProgramViewModel.
        /// </summary>
        private void LoadProgramButton_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is ApplicativeProgramViewModel)
            {
                ((ApplicativeProgramViewModel)DataContext).RelatedExpertProgramViewModel.LoadProgram();
            }
        }
        private void StopButton_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is ApplicativeProgramViewModel)
            {
                ((ApplicativeProgramViewModel)DataContext).RelatedExpertProgramViewModel.StopProgram(true);
            }
        }
    }
}
