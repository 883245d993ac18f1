/*
 * Code-behind for a valve positions view whose data context is an ApplicativeProgramViewModel.
 * When the context arrives, it creates a P111ViewModel on the context's motion controller, stores
 * it as the related expert program, and gives the embedded Monitoring panel its own
 * MonitoringViewModel. The load and stop buttons act on that related expert view model, another
 * button asks the context to switch to expert mode, and the data grid relabels its position
 * columns.
 */
using IxvaVex.ViewModels;
using MCManager;
using MCManager.ViewModels.ViewHelpers;
using System;
using Telerik.Windows.Controls.Navigation;
using Telerik.Windows.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Timers;
using MCManager.Models;

namespace IxvaVex.Views
{
    /// <summary>
    /// Logique d'interaction pour Valve30Positions.xaml
    /// </summary>
    public partial class Valve30Positions : UserControl
    {


        public Valve30Positions()
        {
            InitializeComponent();

            DataContextChanged += Valve30Positions_DataContextChanged;

        }


        /// <summary>
        /// Each ApplicativeProgramViewModel data context creates a new P111ViewModel and
        /// MonitoringViewModel; nothing is kept in fields.
        /// </summary>
        private void Valve30Positions_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext is ApplicativeProgramViewModel)
            {
                MotionController mc = ((ProgramViewModel)DataContext).MotionController;

                // The load and stop buttons need RelatedExpertProgramViewModel to be set here
                // first.
                P111ViewModel p111ViewModel = new P111ViewModel(mc);

                ((ApplicativeProgramViewModel)DataContext).RelatedExpertProgramViewModel = p111ViewModel;

                // The Monitoring control is reached as the content of the ScrollViewer that is
                // mainDockPanel's first child; a different layout makes these casts throw.
                MonitoringViewModel monitoringViewModel = new MonitoringViewModel(mc);

                ((Monitoring)((ScrollViewer)mainDockPanel.Children[0]).Content).DataContext = monitoringViewModel;
            }

        }

        /// <summary>
        /// Does nothing unless the context is an ApplicativeProgramViewModel.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is ApplicativeProgramViewModel)
            {
                ((ApplicativeProgramViewModel)DataContext).NagivateToExpertMode();
            }
        }

        #region Control Mouse Handlers

        private void ControlMouseEnter(object sender, MouseEventArgs e)
        {
            if (sender is FrameworkElement)
            {
                // A missing text box is skipped, but a null Tag throws, because nothing catches
                // it.
                TextBox informationText = UIHelper.FindChild<TextBox>(Window.GetWindow(this), "InformationText");
                if (informationText != null)
                {
                    informationText.Text = ((FrameworkElement)sender).Tag.ToString();
                }
            }
        }
        #endregion

        #region Button Handlers

        /// <summary>
        /// The type check skips other contexts. RelatedExpertProgramViewModel itself is only
        /// assigned by the data-context handler above.
        /// </summary>
        private void LoadProgramButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is ApplicativeProgramViewModel)
            {
                ((ApplicativeProgramViewModel)DataContext).RelatedExpertProgramViewModel.LoadProgram();
            }
        }

        private void StopButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is ApplicativeProgramViewModel)
            {
                ((ApplicativeProgramViewModel)DataContext).RelatedExpertProgramViewModel.StopProgram(true);
            }
        }
        #endregion

        private void dataGridAutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            // Matches by prefix, so a property such as PositionTurn2 also gets the header Position
            // (turn). Columns that match neither prefix keep their generated header.
            if (e.PropertyName.StartsWith("PositionTurn"))
                e.Column.Header = "Position (turn)";
            else if (e.PropertyName.StartsWith("PositionPulse"))
            {
                e.Column.Header = "Position (pulse)";
            }

        }
    }
}
