/*
 * Code-behind of the P304 screen. Whenever its data context becomes a ProgramViewModel, it gives
 * the embedded Monitoring control a new MonitoringViewModel built on the same motion controller.
 * Its buttons call LoadProgram or StopProgram(true) directly on the data context. Hovering over a
 * control copies that control's Tag into the window's InformationText box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IxvaVex.ViewModels;
using MCManager.ViewModels.ViewHelpers;

namespace IxvaVex.Views
{
    /// <summary>
    /// Screen of the expert program P304: the drive's monitoring and the stop command.
    /// </summary>
    public partial class P304 : UserControl
    {
        public P304()
        {
            InitializeComponent();
            DataContextChanged += P304_DataContextChanged;
        }

        private void P304_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Each change to a ProgramViewModel context creates a fresh monitor model; any other
            // context leaves the monitor as it was. The monitor is found by position: the first
            // child of mainDockPanel must be a ScrollViewer whose content is the Monitoring
            // control, or the casts fail.
            if (DataContext is ProgramViewModel)
            {
                ((Monitoring)((ScrollViewer)mainDockPanel.Children[0]).Content).DataContext = new MonitoringViewModel(((ProgramViewModel)DataContext).MotionController);
            }
        }

        private void ControlMouseEnter(object sender, MouseEventArgs e)
        {
            // The search starts from the containing window, so the text box can sit outside this
            // control. When no such box is found, nothing is shown.
            TextBox informationText = UIHelper.FindChild<TextBox>(Window.GetWindow(this), "InformationText");
            if (informationText != null && sender is FrameworkElement)
            {
                informationText.Text = ((FrameworkElement)sender).Tag.ToString();
            }
        }

        private void LoadProgramButton_Click(object sender, RoutedEventArgs e)
        {
            // When the context is not a program view model, the click does nothing.
            if (DataContext is ProgramViewModel)
            {
                ((ProgramViewModel)DataContext).LoadProgram();
            }
        }

        private void StopButton_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is ProgramViewModel)
            {
                ((ProgramViewModel)DataContext).StopProgram(true);
            }
        }
    }
}
