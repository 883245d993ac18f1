/*
 * Code-behind where the data context is an applicative program, while loading and stopping act on
 * a P201ViewModel that this class creates for the same MotionController. Unlike the P101 screen,
 * one MonitoringViewModel is both stored on the P201 model and shown by the embedded Monitoring
 * control. The buttons work through RelatedExpertProgramViewModel or call NagivateToExpertMode,
 * and hovering copies a control's Tag into the window's InformationText box.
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
    /// Screen of the applicative program; its settings feed the related P201 expert program, which
    /// loads and stops the program on the drive.
    /// </summary>
    public partial class WormGearProportional : UserControl
    {
        public WormGearProportional()
        {
            InitializeComponent();
            DataContextChanged += WormGearProportional_DataContextChanged;
        }

        private void WormGearProportional_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Each change to such a context creates a new P201 model and monitor, replacing the
            // earlier ones.
            if (DataContext is ApplicativeProgramViewModel)
            {
                MotionController mc = ((ProgramViewModel)DataContext).MotionController;
                // The monitor is created inside the initializer so that the instance stored on the
                // P201 model is the very one given to the Monitoring control below.
                P201ViewModel p201ViewModel = new P201ViewModel(mc) { monitoringViewModel = new MonitoringViewModel(mc) };
                ((ApplicativeProgramViewModel)DataContext).RelatedExpertProgramViewModel = p201ViewModel;
                ((Monitoring)((ScrollViewer)mainDockPanel.Children[0]).Content).DataContext = p201ViewModel.monitoringViewModel;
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
        /// This relies on the data-context handler having set RelatedExpertProgramViewModel for
        /// every context that passes this type check.
        /// </summary>
        private void LoadProgramButton_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is ApplicativeProgramViewModel)
            {
                ((ApplicativeProgramViewModel)DataContext).RelatedExpertProgramViewModel.LoadProgram();
            }
        }

        /// <summary>
        /// The stop is sent through the related P201 model.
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
