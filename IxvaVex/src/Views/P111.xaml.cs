/*
 * Code-behind for the P111 page. It wires the page's panels to view models when a ProgramViewModel
 * becomes the DataContext, and keeps the output images in step with the output type chosen in the
 * outputs tab. The handler reads the motion controller, points the monitoring panel at it and
 * binds the outputs tab to OutputsViewModel. It then builds an IO configuration view model with
 * fixed input images and sets the output images from the current type. After that, every property
 * change on OutputsViewModel sets the output images again. The remaining handlers adjust
 * scrolling, show control hints and pass the load and stop buttons on to the view model.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IxvaVex.ViewModels;
using MCManager.Models;
using MCManager.ViewModels.ViewHelpers;

namespace IxvaVex.Views
{
    public partial class P111
    {
        /// <summary>
        /// Replaced with a new instance on each qualifying DataContext change;
        /// UpdateOutputConfigurationImages writes into whichever instance is current.
        /// </summary>
        private IOConfigurationViewModel _ioConfigurationViewModel;
        private P111ViewModel _p111ViewModel;        
        /// <summary>
        /// Created once and kept across DataContext changes; later changes only swap its
        /// MotionController.
        /// </summary>
        private MonitoringViewModel monitoringViewModel;

        public P111()
        {
            InitializeComponent();

            mainScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;

            // All panel wiring waits for this event, because the view models come from the
            // DataContext and not from the constructor.
            DataContextChanged += P111_DataContextChanged;
        }

        private void P111_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is ProgramViewModel)
            {
                MotionController motionController = ((ProgramViewModel)DataContext).MotionController;

                // Reusing the instance keeps the monitoring panel bound to the same object; only
                // the controller it watches changes.
                if (monitoringViewModel == null)
                {
                    monitoringViewModel = new MonitoringViewModel(motionController);
                }
                else
                {
                    monitoringViewModel.MotionController = motionController;
                }

                ((Monitoring)RightStackPanel.Children[1]).DataContext = monitoringViewModel;

                _p111ViewModel = (P111ViewModel)DataContext;

                ((UserControl)outputsTabItem.Content).DataContext = _p111ViewModel.OutputsViewModel;

                // Any property change on the outputs view model, whatever its name, sends the
                // images through UpdateOutputConfigurationImages again.
                _p111ViewModel.OutputsViewModel.PropertyChanged += outputsViewModel_PropertyChanged;

                _ioConfigurationViewModel = new IOConfigurationViewModel(motionController);

                _ioConfigurationViewModel.IN1ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _ioConfigurationViewModel.IN2ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _ioConfigurationViewModel.IN3ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _ioConfigurationViewModel.IN4ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _ioConfigurationViewModel.IN5ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _ioConfigurationViewModel.IN6ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _ioConfigurationViewModel.OUT3ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _ioConfigurationViewModel.OUT4ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";

                // Must run after both _p111ViewModel and _ioConfigurationViewModel are assigned,
                // since it reads the first and writes the second.
                UpdateOutputConfigurationImages();

                ((GroupBox)RightStackPanel.Children[0]).DataContext = _ioConfigurationViewModel;
            }
        }

        void TextBox_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            try
            {
                // Only digits get through: anything Convert.ToInt32 rejects is swallowed.
                System.Convert.ToInt32(e.Text);
            }
            catch
            {
                // Marking the event handled cancels the typed text, so a character that does not
                // parse as an integer never reaches the TextBox.
                e.Handled = true;
            }
        }

        private void outputsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateOutputConfigurationImages();
        }

        /// <summary>
        /// The first checked type from 5 to 9 wins. For example, type 7 gives digital on OUT1, pwm
        /// on OUT2 and Outputs7.png. If none of them is checked, nothing is assigned: the previous
        /// images stay, or OUT1 and OUT2 stay unset on a freshly created IO configuration view
        /// model.
        /// </summary>
        private void UpdateOutputConfigurationImages()
        {
            if (_p111ViewModel.OutputsViewModel.IsType5Checked)
            {
                _ioConfigurationViewModel.OUT1ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _ioConfigurationViewModel.OUT2ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _p111ViewModel.OutputImageSource = "/IxvaVex;component/Resources/Images/PositionP100/PositionP111/Outputs5.png";
            }
            else if (_p111ViewModel.OutputsViewModel.IsType6Checked)
            {
                _ioConfigurationViewModel.OUT1ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _ioConfigurationViewModel.OUT2ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _p111ViewModel.OutputImageSource = "/IxvaVex;component/Resources/Images/PositionP100/PositionP111/Outputs6.png";
            }
            else if (_p111ViewModel.OutputsViewModel.IsType7Checked)
            {
                _ioConfigurationViewModel.OUT1ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _ioConfigurationViewModel.OUT2ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/pwm.png";
                _p111ViewModel.OutputImageSource = "/IxvaVex;component/Resources/Images/PositionP100/PositionP111/Outputs7.png";
            }
            else if (_p111ViewModel.OutputsViewModel.IsType8Checked)
            {
                _ioConfigurationViewModel.OUT1ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _ioConfigurationViewModel.OUT2ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/pwm.png";
                _p111ViewModel.OutputImageSource = "/IxvaVex;component/Resources/Images/PositionP100/PositionP111/Outputs8.png";
            }
            else if (_p111ViewModel.OutputsViewModel.IsType9Checked)
            {
                _ioConfigurationViewModel.OUT1ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/pulse.png";
                _ioConfigurationViewModel.OUT2ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _p111ViewModel.OutputImageSource = "/IxvaVex;component/Resources/Images/PositionP100/PositionP111/Outputs9.png";
            }
        }

        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The outputs tab turns horizontal scrolling off; every other tab brings back the Auto
            // setting the constructor starts with.
            if (tabControl.SelectedItem == outputsTabItem)
            {
                mainScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            }
            else
            {
                mainScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            }
        }

        private void ControlMouseEnter(object sender, MouseEventArgs e)
        {
            if (sender is FrameworkElement)
            {
                // The hint box is looked up by name from the hosting window on each entry. When it
                // is not found, the hint is skipped.
                TextBox informationText = UIHelper.FindChild<TextBox>(Window.GetWindow(this), "InformationText");

                if (informationText != null)
                {
                    // The hovered control's Tag holds its hint text; it must be non-null, because
                    // ToString is called on it directly.
                    informationText.Text = ((FrameworkElement)sender).Tag.ToString();
                }
            }
        }

        private void LoadProgramButton_Click(object sender, RoutedEventArgs e)
        {
            // Uses the view model captured in P111_DataContextChanged, so it only works once a
            // ProgramViewModel DataContext has been set.
            _p111ViewModel.LoadProgram();
        }

        private void StopButton_Click(object sender, RoutedEventArgs e)
        {
            // Also needs _p111ViewModel to be set, as LoadProgramButton_Click does; it passes true
            // to StopProgram.
            _p111ViewModel.StopProgram(true);
        }
    }
}
