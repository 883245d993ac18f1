/*
 * Code-behind where the data context is an applicative program, but loading and stopping act on a
 * P101ViewModel that this class creates. On each data-context change it builds that P101ViewModel
 * and a separate MonitoringViewModel, both on the same MotionController. The Load and Stop buttons
 * then work through RelatedExpertProgramViewModel. Another button calls NagivateToExpertMode, and
 * hovering copies a control's Tag into the window's InformationText box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IxvaVex.ViewModels;
using MCManager.Models;
using MCManager.ViewModels.ViewHelpers;

namespace IxvaVex.Views
{
    /// <summary>
    /// Screen of the applicative program; its settings feed the related P101 expert program, which
    /// loads and stops the program on the drive.
    /// </summary>
    public partial class Valve4Positions : UserControl
    {
        public Valve4Positions()
        {
            InitializeComponent();
            DataContextChanged += Valve4Positions_DataContextChanged;
        }

        private void Valve4Positions_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Every change to such a context replaces any earlier related P101 instance and
            // monitor model with new ones.
            if (DataContext is ApplicativeProgramViewModel)
            {
                // The controller is read once so the P101 model and the monitor use the same
                // drive.
                MotionController mc = ((ProgramViewModel)DataContext).MotionController;
                ((ApplicativeProgramViewModel)DataContext).RelatedExpertProgramViewModel = new P101ViewModel(mc);
                ((Monitoring)((ScrollViewer)mainDockPanel.Children[0]).Content).DataContext = new MonitoringViewModel(mc);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is ApplicativeProgramViewModel)
            {
                ((ApplicativeProgramViewModel)DataContext).NagivateToExpertMode();
            }
        }

        private void ControlMouseEnter(object sender, MouseEventArgs e)
        {
            TextBox informationText = UIHelper.FindChild<TextBox>(Window.GetWindow(this), "InformationText");
            if (informationText != null && sender is FrameworkElement)
            {
                informationText.Text = ((FrameworkElement)sender).Tag.ToString();
            }
        }

        /// <summary>
        /// RelatedExpertProgramViewModel was set by the data-context handler for any context that
        /// passes this same type check.
        /// </summary>
        private void LoadProgramButton_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is ApplicativeProgramViewModel)
            {
                ((ApplicativeProgramViewModel)DataContext).RelatedExpertProgramViewModel.LoadProgram();
            }
        }

        /// <summary>
        /// The stop goes to the related P101 model, not to the applicative program itself.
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
