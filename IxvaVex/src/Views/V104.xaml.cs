/*
 * Code-behind for a program view that binds a monitoring panel and an I/O configuration panel to
 * the motion controller of its ProgramViewModel data context. Each data-context change reuses one
 * MonitoringViewModel, builds a fresh IOConfigurationViewModel, and subscribes to PropertyChanged
 * on the view model and on its OutputsViewModel. Those events rerun two update methods that pick
 * image paths for input 6 and for outputs 1 and 2 from the selected modes. Inputs 1 to 5 and
 * outputs 3 and 4 are set to the digital image. The load and stop buttons forward to the view
 * model, and hovering a control copies its Tag into the window's InformationText box.
 */
using IxvaVex.ViewModels;
using MCManager;
using MCManager.Models;
using MCManager.ViewModels.ViewHelpers;
using Telerik.Windows.Controls.Navigation;
using Telerik.Windows.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IxvaVex.Views
{
    /// <summary>
    /// Logique d'interaction pour V104.xaml
    /// </summary>
    public partial class V104 : UserControl
    {
        /// <summary>
        /// Rebuilt on each ProgramViewModel data context and bound to the first child of
        /// RightStackPanel; both update methods write image paths into it.
        /// </summary>
        IOConfigurationViewModel _ioConfigurationViewModel;

        /// <summary>
        /// The current data context cast to its concrete type. It is null until the first
        /// ProgramViewModel context arrives, so the button handlers and update methods depend on
        /// that context being set first.
        /// </summary>
        V104ViewModel _V104ViewModel;
        /// <summary>
        /// Created once, then only retargeted to the new controller, so the Monitoring panel keeps
        /// the same view model across data-context changes.
        /// </summary>
        MonitoringViewModel monitoringViewModel;


        public V104()
        {
            InitializeComponent();

            mainScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;

            // All wiring waits for the data context, because the controller and the view models
            // are only reachable through it.
            DataContextChanged += V104_DataContextChanged;
        }

        private void V104_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any other context type, including null, leaves the view as it was.
            if (this.DataContext is ProgramViewModel)
            {
                MotionController mc = ((ProgramViewModel)DataContext).MotionController;

                if (monitoringViewModel == null)
                {
                    monitoringViewModel = new MonitoringViewModel(mc);
                }
                else
                {
                    monitoringViewModel.MotionController = mc;
                }

                // These are set on every change, so a reused view model always ends with input 5
                // hidden and input 6 shown.
                monitoringViewModel.IsIN5Visible = false;
                monitoringViewModel.IsIN6Visible = true;

                ((Monitoring)RightStackPanel.Children[1]).DataContext = monitoringViewModel;

                // Throws InvalidCastException if the context is a ProgramViewModel but not a
                // V104ViewModel.
                _V104ViewModel = (V104ViewModel)DataContext;
                _V104ViewModel.PropertyChanged += _V104ViewModel_PropertyChanged;
                _V104ViewModel.monitoringViewModel = monitoringViewModel;


                ((UserControl)outputsTabItem.Content).DataContext = _V104ViewModel.OutputsViewModel;
                _V104ViewModel.OutputsViewModel.PropertyChanged += outputsViewModel_PropertyChanged;


                // A new panel view model is created for each context, so images chosen for a
                // previous context do not carry over.
                _ioConfigurationViewModel = new IOConfigurationViewModel(mc);

                _ioConfigurationViewModel.IN1ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _ioConfigurationViewModel.IN2ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _ioConfigurationViewModel.IN3ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _ioConfigurationViewModel.IN4ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _ioConfigurationViewModel.IN5ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";

                _ioConfigurationViewModel.OUT3ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _ioConfigurationViewModel.OUT4ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";

                // Both images are chosen before the GroupBox is bound at the end, so the panel
                // receives a view model that already has every path set.
                UpdateOutputConfigurationImages();
                UpdateInputConfigurationImages();

                ((GroupBox)RightStackPanel.Children[0]).DataContext = _ioConfigurationViewModel;
            }
        }

        private void ControlMouseEnter(object sender, MouseEventArgs e)
        {
            if (sender is FrameworkElement)
            {
                // The text box is looked up by name from the containing window, and nothing
                // happens if it is not found. A null Tag throws here, because nothing catches it.
                TextBox informationText = UIHelper.FindChild<TextBox>(Window.GetWindow(this), "InformationText");
                if (informationText != null)
                {
                    informationText.Text = ((FrameworkElement)sender).Tag.ToString();
                }
            }
        }

        private void _V104ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            UpdateInputConfigurationImages();
        }

        private void outputsViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            UpdateOutputConfigurationImages();
        }

        /// <summary>
        /// Picks the input 6 image. Either voltage range gives analog.png, and PWM gives pwm.png.
        /// If none of the three modes is set, IN6ImageSource keeps whatever it held before.
        /// </summary>
        private void UpdateInputConfigurationImages()
        {
            if (_V104ViewModel.IsInput6_010V || _V104ViewModel.IsInput6_05V)
            {
                _ioConfigurationViewModel.IN6ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/analog.png";
            }
            else
            {
                if (_V104ViewModel.IsInput6_PWM)
                {
                    _ioConfigurationViewModel.IN6ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/pwm.png";
                }
            }
        }

        /// <summary>
        /// Checks the four output types in order and applies the first one that is checked, setting
        /// OUT1, OUT2 and the view model's OutputImageSource. For example, type 3 gives freq.png
        /// and digital.png with Outputs3.png. Types 2 and 4 set the same I/O images but different
        /// overview pictures. If no type is checked, nothing changes.
        /// </summary>
        private void UpdateOutputConfigurationImages()
        {
            if (_V104ViewModel.OutputsViewModel.IsType1Checked)
            {
                _ioConfigurationViewModel.OUT1ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/pulse.png";
                _ioConfigurationViewModel.OUT2ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/pwm.png";
                _V104ViewModel.OutputImageSource = "/IxvaVex;component/Resources/Images/SpeedV100/V104/Outputs1.png";
            }
            else
            {
                if (_V104ViewModel.OutputsViewModel.IsType2Checked)
                {
                    _ioConfigurationViewModel.OUT1ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/pwm.png";
                    _ioConfigurationViewModel.OUT2ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/pwm.png";
                    _V104ViewModel.OutputImageSource = "/IxvaVex;component/Resources/Images/SpeedV100/V104/Outputs2.png";
                }
                else
                {
                    if (_V104ViewModel.OutputsViewModel.IsType3Checked)
                    {
                        _ioConfigurationViewModel.OUT1ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/freq.png";
                        _ioConfigurationViewModel.OUT2ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                        _V104ViewModel.OutputImageSource = "/IxvaVex;component/Resources/Images/SpeedV100/V104/Outputs3.png";
                    }
                    else
                    {
                        if (_V104ViewModel.OutputsViewModel.IsType4Checked)
                        {
                            _ioConfigurationViewModel.OUT1ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/pwm.png";
                            _ioConfigurationViewModel.OUT2ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/pwm.png";
                            _V104ViewModel.OutputImageSource = "/IxvaVex;component/Resources/Images/SpeedV100/V104/Outputs4.png";

                        }
                    }
                }
            }
        }

        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        #region Button Handlers

        /// <summary>
        /// Needs an earlier V104ViewModel data context, because _V104ViewModel is null until then.
        /// </summary>
        private void LoadProgramButton_Click(object sender, RoutedEventArgs e)
        {
            _V104ViewModel.LoadProgram();
        }

        private void StopButton_Click(object sender, RoutedEventArgs e)
        {
            _V104ViewModel.StopProgram(true);
        }
        #endregion



    }
}
