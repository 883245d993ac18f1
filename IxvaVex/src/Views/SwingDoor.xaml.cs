/*
 * Code-behind of the swing-door screen. When the data context becomes a ProgramViewModel, it sets
 * a new MonitoringViewModel on the embedded Monitoring control for that program's motion
 * controller. The stop button calls StopProgram(true) on the same view model. Hovering over a
 * control copies its Tag into the window's InformationText box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IxvaVex.ViewModels;
using MCManager.ViewModels.ViewHelpers;

namespace IxvaVex.Views
{
    /// <summary>
    /// Screen of the swing door, which has no expert program to load: the drive's monitoring and the stop command.
    /// </summary>
    public partial class SwingDoor : UserControl
    {
        public SwingDoor()
        {
            InitializeComponent();
            DataContextChanged += SwingDoor_DataContextChanged;
        }

        private void SwingDoor_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The Monitoring control is reached by position, as the content of the ScrollViewer
            // that is mainDockPanel's first child. A context of any other type leaves the monitor
            // unchanged.
            if (DataContext is ProgramViewModel)
            {
                ((Monitoring)((ScrollViewer)mainDockPanel.Children[0]).Content).DataContext = new MonitoringViewModel(((ProgramViewModel)DataContext).MotionController);
            }
        }

        private void ControlMouseEnter(object sender, MouseEventArgs e)
        {
            // The search starts from the enclosing window, not from this control; a missing box is
            // ignored.
            TextBox informationText = UIHelper.FindChild<TextBox>(Window.GetWindow(this), "InformationText");
            if (informationText != null && sender is FrameworkElement)
            {
                informationText.Text = ((FrameworkElement)sender).Tag.ToString();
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
