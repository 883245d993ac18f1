/*
 * Sets up the C101 program page once its data context becomes a ProgramViewModel, tying one
 * C101ViewModel to a monitoring panel, an outputs tab and an I/O configuration panel on the same
 * motion controller. The monitoring view model is kept across context changes, while the I/O
 * configuration view model is rebuilt each time. Property changes on the C101 view model and its
 * outputs view model refresh the IN5/IN6 and output image paths. The buttons pass load and stop
 * requests to the C101 view model, so they depend on the fields the context handler sets.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows;
using IxvaVex.ViewModels;
using MCManager.ViewModels.ViewHelpers;

namespace IxvaVex.Views
{
    public partial class C101 : UserControl
    {
        /// <summary>
        /// Rebuilt on each qualifying context change.
        /// </summary>
        private IOConfigurationViewModel _ioConfigurationViewModel;
        private C101ViewModel _c101ViewModel;
        /// <summary>
        /// Created on the first qualifying context change, then reused with only its
        /// MotionController replaced.
        /// </summary>
        private MonitoringViewModel monitoringViewModel;

        public C101()
        {
            InitializeComponent();
            // Horizontal scrolling starts enabled; tabControl_SelectionChanged turns it off only
            // while the outputs tab is selected.
            mainScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;

            DataContextChanged += C101_DataContextChanged;
        }

        private void C101_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Other contexts, null included, change nothing. Past this test the context is also
            // cast to C101ViewModel, so it must be one.
            if (DataContext is ProgramViewModel)
            {
                InitializeComponent();
                var mc = ((ProgramViewModel)DataContext).MotionController;
                        if (monitoringViewModel == null)
                        {
                            monitoringViewModel = new MonitoringViewModel(mc);
                        }
                        else
                        {
                            monitoringViewModel.MotionController = mc;
                        }                
                        monitoringViewModel.IsIN5Visible = true;
                        monitoringViewModel.IsIN6Visible = true;
                        ((Views.Monitoring)RightStackPanel.Children[1]).DataContext = monitoringViewModel;

                        // Subscribed so that later property changes on the C101 view model refresh
                        // the IN5/IN6 images.
                        _c101ViewModel = (C101ViewModel)DataContext;
                        _c101ViewModel.PropertyChanged += _C101ViewModel_PropertyChanged;
                        _c101ViewModel.monitoringViewModel = monitoringViewModel;


                        ((UserControl)outputsTabItem.Content).DataContext = _c101ViewModel.OutputsViewModel;
                        _c101ViewModel.OutputsViewModel.PropertyChanged += outputsViewModel_PropertyChanged;

                        // IN1-IN4 and OUT3-OUT4 get the digital picture and OUT1-OUT2 the PWM one.
                        // IN5 and IN6 come from the current input modes, which
                        // UpdateInputConfigurationImages writes into this new instance.
                        _ioConfigurationViewModel = new IOConfigurationViewModel(mc);
                        _ioConfigurationViewModel.IN1ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                        _ioConfigurationViewModel.IN2ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                        _ioConfigurationViewModel.IN3ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                        _ioConfigurationViewModel.IN4ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                        _ioConfigurationViewModel.OUT1ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/pwm.png";
                        _ioConfigurationViewModel.OUT2ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/pwm.png";
                        _ioConfigurationViewModel.OUT3ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                        _ioConfigurationViewModel.OUT4ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                        UpdateInputConfigurationImages();

                        ((GroupBox)RightStackPanel.Children[0]).DataContext = _ioConfigurationViewModel;
            }
        }

        private void _C101ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateInputConfigurationImages();
        }

        private void outputsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateOutputConfigurationImages();
        }

        /// <summary>
        /// Type 2 gives Outputs1.png and type 10 gives Outputs2.png; with neither checked the old
        /// path stays.
        /// </summary>
        private void UpdateOutputConfigurationImages()
        {
            if (_c101ViewModel.OutputsViewModel.IsType2Checked)
            {
                _c101ViewModel.OutputImageSource = "/IxvaVex;component/Resources/Images/TorqueC100/Outputs1.png";

            }
            else if (_c101ViewModel.OutputsViewModel.IsType10Checked)
            {
                _c101ViewModel.OutputImageSource = "/IxvaVex;component/Resources/Images/TorqueC100/Outputs2.png";
            }
        }
        /// <summary>
        /// Inputs 5 and 6 are each mapped on their own: 0-10 V or 0-5 V gives analog.png, PWM gives
        /// pwm.png, and no mode keeps the old path. For example, IsInput5_05V and IsInput6_PWM give
        /// IN5 analog.png and IN6 pwm.png.
        /// </summary>
        private void UpdateInputConfigurationImages()
        {
            if (_c101ViewModel.IsInput5_010V || _c101ViewModel.IsInput5_05V)
            {
                _ioConfigurationViewModel.IN5ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/analog.png";
            }
            else if (_c101ViewModel.IsInput5_PWM)
            {
                _ioConfigurationViewModel.IN5ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/pwm.png";
            }
            if (_c101ViewModel.IsInput6_010V || _c101ViewModel.IsInput6_05V)
            {
                _ioConfigurationViewModel.IN6ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/analog.png";
            }
            else if (_c101ViewModel.IsInput6_PWM)
            {
                _ioConfigurationViewModel.IN6ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/pwm.png";
            }
        }

        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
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
        /// Copies the hovered control's Tag into the window's InformationText box if one is found.
        /// Every control hooked to this handler needs a non-null Tag.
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
        /// Re-shows the IN5 and IN6 monitoring rows before loading. A prior ProgramViewModel
        /// context must already have set both fields.
        /// </summary>
        private void LoadProgramButton_Click(object sender, RoutedEventArgs e)
        {
            monitoringViewModel.IsIN5Visible = true;
            monitoringViewModel.IsIN6Visible = true;
            _c101ViewModel.LoadProgram();
        }
        private void StopButton_Click(object sender, RoutedEventArgs e)
        {
            _c101ViewModel.StopProgram(true);
        }
    }
}
