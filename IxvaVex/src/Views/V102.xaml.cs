/*
 * Wires the V102 page to its view models whenever its data context becomes a ProgramViewModel. It
 * reuses a single monitoring view model across context changes, builds a new I/O configuration
 * view model each time, and gives each to a child of RightStackPanel chosen by position. Property
 * changes on the page view model and on its outputs view model redraw the input and output
 * connector images. Tab changes switch horizontal scrolling, and the buttons hand load and stop
 * requests to the page view model.
 */
using IxvaVex.Models;
using IxvaVex.ViewModels;
using MCLIB_NET;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using MCManager;
using MCManager.ViewModels.ViewHelpers;
using Telerik.Windows.Controls;
using MCManager.Models;

namespace IxvaVex.Views
{
    /// <summary>
    /// Interaction logic for V102.xaml
    /// </summary>
    public partial class V102 : UserControl
    {
        /// <summary>
        /// Recreated on every data context change; its input and output image paths are filled in
        /// here from the page settings.
        /// </summary>
        private IOConfigurationViewModel _ioConfigurationViewModel;
        private V102ViewModel _V102ViewModel;
        /// <summary>
        /// Created once, on the first data context change, and then only pointed at the new motion
        /// controller, so the same instance survives later changes.
        /// </summary>
        private MonitoringViewModel monitoringViewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="V102"/> class.
        /// </summary>
        public V102()
        {
            InitializeComponent();
            // Matches the state that tabControl_SelectionChanged restores for every tab except
            // Outputs.
            mainScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            DataContextChanged += V102_DataContextChanged;
        }

        /// <summary>
        /// Updates the data context for the entire page.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        void V102_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The context is used both as a ProgramViewModel, for the motion controller, and,
            // further down, as a V102ViewModel; anything else leaves the page unwired.
            if (DataContext is ProgramViewModel)
            {
                MotionController motionController = ((ProgramViewModel)DataContext).MotionController;

                if (monitoringViewModel == null)
                {
                    monitoringViewModel = new MonitoringViewModel(motionController);
                }
                else
                {
                    monitoringViewModel.MotionController = motionController;
                }
                // Inputs 5 and 6 are the configurable analog or PWM inputs on this page, so the
                // monitor shows them.
                monitoringViewModel.IsIN5Visible = true;
                monitoringViewModel.IsIN6Visible = true;

                // Relies on the child order in RightStackPanel: index 1 must be the Monitoring
                // control and index 0 the I/O configuration group box.
                Monitoring monitoring = (Monitoring)RightStackPanel.Children[1];
                monitoring.DataContext = monitoringViewModel;

                // Both view model fields must be set before the Update calls below, since those
                // calls read _V102ViewModel and _ioConfigurationViewModel.
                _V102ViewModel = (V102ViewModel)DataContext;
                _V102ViewModel.PropertyChanged += _V102ViewModel_PropertyChanged;
                _V102ViewModel.monitoringViewModel = monitoringViewModel;
                ((UserControl)outputsTabItem.Content).DataContext = _V102ViewModel.OutputsViewModel;
                // Output-type changes come from the outputs view model, not from the page view
                // model, so they need a separate subscription.
                _V102ViewModel.OutputsViewModel.PropertyChanged += outputsViewModel_PropertyChanged;

                _ioConfigurationViewModel = new IOConfigurationViewModel(motionController);
                // IN1 to IN4 and OUT3 and OUT4 are fixed digital connectors on this page; only
                // IN5, IN6, OUT1 and OUT2 depend on the selected modes.
                _ioConfigurationViewModel.IN1ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _ioConfigurationViewModel.IN2ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _ioConfigurationViewModel.IN3ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _ioConfigurationViewModel.IN4ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
               
                _ioConfigurationViewModel.OUT3ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _ioConfigurationViewModel.OUT4ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";

                // Sets the variable images once from the current settings, since the handlers only
                // run on later changes.
                UpdateOutputConfigurationImages();
                UpdateInputConfigurationImages();
                GroupBox groupBox = (GroupBox)RightStackPanel.Children[0];
                groupBox.DataContext = _ioConfigurationViewModel;

            }
        }

        /// <summary>
        /// Any page property change, whatever its name, recomputes the input images.
        /// </summary>
        private void _V102ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            UpdateInputConfigurationImages();
        }

        private void outputsViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            UpdateOutputConfigurationImages();
        }

        private void UpdateInputConfigurationImages()
        {
            // Either voltage range counts as analog; if neither analog range nor PWM is set, the
            // IN5 image is left as it was.
            if (_V102ViewModel.IsInput5_010V || _V102ViewModel.IsInput5_05V)
            {
                _ioConfigurationViewModel.IN5ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/analog.png";
            }
            else if (_V102ViewModel.IsInput5_PWM)
            {
                _ioConfigurationViewModel.IN5ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/pwm.png";
            }

            // Same rule for input 6, checked independently of input 5.
            if (_V102ViewModel.IsInput6_010V || _V102ViewModel.IsInput6_05V)
            {
                _ioConfigurationViewModel.IN6ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/analog.png";
            }
            else if (_V102ViewModel.IsInput6_PWM)
            {
                _ioConfigurationViewModel.IN6ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/pwm.png";
            }
        }

        private void UpdateOutputConfigurationImages()
        {
            // Only the first checked type from 1 to 4 is applied; with none of them checked, every
            // image keeps its previous value. For example, type 3 gives OUT1 the frequency image,
            // OUT2 the digital image and the page the Outputs3 picture.
            if (_V102ViewModel.OutputsViewModel.IsType1Checked)
            {
                _ioConfigurationViewModel.OUT1ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/pulse.png";
                _ioConfigurationViewModel.OUT2ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/pwm.png";

                _V102ViewModel.OutputImageSource = "/IxvaVex;component/Resources/Images/SpeedV100/V102/Outputs1.png";
            }
            else if (_V102ViewModel.OutputsViewModel.IsType2Checked)
            {
                _ioConfigurationViewModel.OUT1ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/pwm.png";
                _ioConfigurationViewModel.OUT2ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/pwm.png";

                _V102ViewModel.OutputImageSource = "/IxvaVex;component/Resources/Images/SpeedV100/V102/Outputs2.png";
            }
            else if (_V102ViewModel.OutputsViewModel.IsType3Checked)
            {
                _ioConfigurationViewModel.OUT1ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/freq.png";
                _ioConfigurationViewModel.OUT2ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";

                _V102ViewModel.OutputImageSource = "/IxvaVex;component/Resources/Images/SpeedV100/V102/Outputs3.png";
            }
            else if (_V102ViewModel.OutputsViewModel.IsType4Checked)
            {
                // Types 2 and 4 give the same connector images and differ only in the page
                // picture.
                _ioConfigurationViewModel.OUT1ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/pwm.png";
                _ioConfigurationViewModel.OUT2ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/pwm.png";

                _V102ViewModel.OutputImageSource = "/IxvaVex;component/Resources/Images/SpeedV100/V102/Outputs4.png";
            }
        }

        /// <summary>
        /// Handles the SelectionChanged event of the tabControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Horizontal scrolling is turned off while the Outputs tab is shown and set back to
            // Auto for every other tab.
            if (tabControl.SelectedItem == outputsTabItem)
            {
                mainScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            }
            else
            {
                mainScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            }
        }

        /// <summary>
        /// This method displays the information text that the mouse is hovering over.
        /// </summary>
        /// <param name="sender">the control being hovered over</param>
        /// <param name="e">n/a</param>
        private void ControlMouseEnter(object sender, MouseEventArgs e)
        {
            if (sender is FrameworkElement)
            {
                // The information text box sits elsewhere in the window, so the search starts from
                // the top-level window; if nothing is found, the hover is ignored.
                TextBox infoTextBox = UIHelper.FindChild<TextBox>(Window.GetWindow(this), "InformationText");

                if (infoTextBox != null)
                {
                    infoTextBox.Text = ((FrameworkElement)sender).Tag.ToString();
                }
            }
        }

        private void LoadProgramButton_Click(object sender, RoutedEventArgs e)
        {
            // Loading is handled entirely by the page view model; the view only forwards the
            // click.
            _V102ViewModel.LoadProgram();
        }

        private void StopButton_Click(object sender, RoutedEventArgs e)
        {
            _V102ViewModel.StopProgram(true);
        }
    }
}
