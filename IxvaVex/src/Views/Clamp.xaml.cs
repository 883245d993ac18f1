/*
 * Runs the clamp page on a C101ViewModel that is created for each ApplicativeProgramViewModel
 * context. The data-context handler links that view model to a new monitoring view model. The
 * buttons reach it through RelatedExpertProgramViewModel, so they do nothing until such a context
 * is set.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using IxvaVex.ViewModels;
using MCManager.ViewModels.ViewHelpers;

namespace IxvaVex.Views
{
    public partial class Clamp : UserControl
    {
        public Clamp()
        {
            InitializeComponent();

            DataContextChanged += Clamp_DataContextChanged;
        }

        /// <summary>
        /// For each ApplicativeProgramViewModel context, creates a fresh C101ViewModel on the same
        /// controller and makes it the related expert program.
        /// </summary>
        private void Clamp_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is ApplicativeProgramViewModel)
            {
                var mc = ((ProgramViewModel)DataContext).MotionController;

                var c101ViewModel = new C101ViewModel(mc);
                ((ApplicativeProgramViewModel)DataContext).RelatedExpertProgramViewModel = c101ViewModel;

                // A new monitoring view model is made for each context. It is shared by the C101
                // view model and by the Monitoring control inside the ScrollViewer that must be
                // mainDockPanel's first child.
                var monitoringViewModel = new MonitoringViewModel(mc);
                monitoringViewModel.IsIN5Visible = true;
                monitoringViewModel.IsIN6Visible = true;
                c101ViewModel.monitoringViewModel = monitoringViewModel;
                ((Monitoring)((ScrollViewer)mainDockPanel.Children[0]).Content).DataContext = monitoringViewModel;
            }
        }
        /// <summary>
        /// Switches to expert mode through the applicative view model; other contexts are ignored.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is ApplicativeProgramViewModel)
            {
                ((ApplicativeProgramViewModel)DataContext).NagivateToExpertMode();
            }
        }
        /// <summary>
        /// Writes the hovered control's Tag into the window's InformationText box, if one is found.
        /// Hooked controls need a non-null Tag.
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
        /// Loads through the expert view model set in Clamp_DataContextChanged.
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
