/*
 * Drives the PWM conveyor belt page. For each ApplicativeProgramViewModel context it builds a
 * V101ViewModel with PWM inputs, makes it the related expert program and shows a new monitoring
 * view model. The buttons switch to expert mode, or load and stop through that view model.
 */
using System.Windows.Controls;
using System.Windows;
using IxvaVex.ViewModels;
using MCManager.ViewModels.ViewHelpers;
using System.Windows.Input;

namespace IxvaVex.Views
{
    public partial class ConveyorBeltPWM : UserControl
    {
        public ConveyorBeltPWM()
        {
            InitializeComponent();

            DataContextChanged += ConveyorBeltPWM_DataContextChanged;
        }

        private void ConveyorBeltPWM_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is ApplicativeProgramViewModel)
            {
                var mc = ((ProgramViewModel)DataContext).MotionController;

                // Inputs 5 and 6 are set to PWM and output type 2 replaces type 1, all before the
                // view model is published to the context.
                var vp4PViewModel = new V101ViewModel(mc);
                vp4PViewModel.IsInput5_PWM = true;
                vp4PViewModel.IsInput6_PWM = true;
                vp4PViewModel.OutputsViewModel.IsType1Checked = false;
                vp4PViewModel.OutputsViewModel.IsType2Checked = true;
                ((ApplicativeProgramViewModel)DataContext).RelatedExpertProgramViewModel = vp4PViewModel;

                // Shown in the Monitoring control of mainDockPanel's first-child ScrollViewer,
                // which the layout must keep. It is not attached to the V101 view model.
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
        /// Copies the hovered control's Tag to the window's InformationText box. Hooked controls
        /// need a non-null Tag.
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
        private void LoadProgramButton_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is ApplicativeProgramViewModel)
            {
                ((ApplicativeProgramViewModel)DataContext).RelatedExpertProgramViewModel.LoadProgram();
            }
        }
        /// <summary>
        /// Passes true to StopProgram on the expert view model; other contexts are ignored.
        /// </summary>
        private void StopButton_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is ApplicativeProgramViewModel)
            {
                ((ApplicativeProgramViewModel)DataContext).RelatedExpertProgramViewModel.StopProgram(true);
            }
        }
    }
}
