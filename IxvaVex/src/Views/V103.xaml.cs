using IxvaVex.ViewModels;
using MCManager.Models;
using MCManager.ViewModels.ViewHelpers;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IxvaVex.Views
{
    /// <summary>
    /// Interaction logic for V103.xaml
    /// </summary>
    public partial class V103 : UserControl
    {
        #region Attributes
        private IOConfigurationViewModel _ioConfigurationViewModel;
        private V103ViewModel _V103ViewModel;
        private MonitoringViewModel monitoringViewModel;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="V103"/> class.
        /// </summary>
        public V103()
        {
            this.InitializeComponent();
            // This matches the state tabControl_SelectionChanged sets for every tab other than
            // Outputs.
            this.mainScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;

            // Wiring happens on every DataContext change rather than once at construction, because
            // the monitoring, output and I/O panels all depend on the view model's motion
            // controller.
            this.DataContextChanged += V103_DataContextChanged;
        }
        #endregion

        #region Events
        /// <summary>
        /// Handles the DataContextChanged event of the control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void V103_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only a ProgramViewModel context is wired. Any other context, null included, leaves
            // the panels bound to whatever they had before.
            if (this.DataContext is ProgramViewModel)
            {
                MotionController mc = ((ProgramViewModel)this.DataContext).MotionController;

                // The monitoring view model is created once and kept across context changes. Later
                // changes only point it at the new controller.
                if (this.monitoringViewModel == null)
                {
                    this.monitoringViewModel = new MonitoringViewModel(mc);
                }
                else
                {
                    this.monitoringViewModel.MotionController = mc;
                }

                // IN5 on this variant has no mode choice and is drawn as digital, so only IN6
                // appears in monitoring.
                this.monitoringViewModel.IsIN5Visible = false;
                this.monitoringViewModel.IsIN6Visible = true;

                // Index 1 relies on the XAML order of RightStackPanel: the I/O group box first,
                // the Monitoring control second. Reordering those children breaks this cast and
                // the one below.
                Monitoring _monitoring = (Monitoring)this.RightStackPanel.Children[1];
                _monitoring.DataContext = this.monitoringViewModel;

                // The context must also be a V103ViewModel, because the cast throws for any other
                // ProgramViewModel.
                _V103ViewModel = (V103ViewModel)this.DataContext;
                _V103ViewModel.PropertyChanged += _V103ViewModel_PropertyChanged;

                UserControl _outputUserControl = (UserControl)this.outputsTabItem.Content;
                _outputUserControl.DataContext = _V103ViewModel.OutputsViewModel;
                _V103ViewModel.OutputsViewModel.PropertyChanged += outputsViewModel_PropertyChanged;

                // A fresh I/O view model is built for each context, so the fixed images are set
                // again here.
                _ioConfigurationViewModel = new IOConfigurationViewModel(mc);
                _ioConfigurationViewModel.IN1ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _ioConfigurationViewModel.IN2ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _ioConfigurationViewModel.IN3ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _ioConfigurationViewModel.IN4ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                // Unlike V101, IN5 gets a fixed digital image here, and
                // UpdateInputConfigurationImages never touches it.
                _ioConfigurationViewModel.IN5ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _ioConfigurationViewModel.OUT3ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _ioConfigurationViewModel.OUT4ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                // Both updates need _ioConfigurationViewModel assigned first. The change handlers
                // subscribed above call them as well.
                UpdateOutputConfigurationImages();
                UpdateInputConfigurationImages();

                // The group box is bound only after every image path is set, so it first reads a
                // fully filled view model.
                GroupBox _ioConfigurationGroupBox = (GroupBox)this.RightStackPanel.Children[0];
                _ioConfigurationGroupBox.DataContext = this._ioConfigurationViewModel;
            }
        }


        /// <summary>
        /// Handles the PropertyChanged event of the V103ViewModel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void _V103ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change on the screen view model refreshes the input images, not only
            // changes to the IN6 mode flags.
            UpdateInputConfigurationImages(); 
        }

        /// <summary>
        /// Handles the PropertyChanged event of the OutputsViewModel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void outputsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateOutputConfigurationImages();
        }
        #endregion

        #region Method
        
        /// <summary>
        /// Updates the input configuration images.
        /// </summary>
        private void UpdateInputConfigurationImages()
        {
            // Both voltage ranges share the analog image. If no IN6 mode is set, its image is left
            // as it was.
            if (this._V103ViewModel.IsInput6_010V || this._V103ViewModel.IsInput6_05V)
            {
                _ioConfigurationViewModel.IN6ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/analog.png";   
            }
            else if (this._V103ViewModel.IsInput6_PWM)
            {
                _ioConfigurationViewModel.IN6ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/pwm.png";              
            }
        }

        /// <summary>
        /// Updates the output configuration images.
        /// </summary>
        private void UpdateOutputConfigurationImages()
        {
            // Types are tested in order 1 to 4 and the first checked one wins. With none checked,
            // all three images stay unchanged. OutputImageSource points into this variant's own
            // image folder.
            if (this._V103ViewModel.OutputsViewModel.IsType1Checked)
            {
                _ioConfigurationViewModel.OUT1ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/pulse.png";    // Pulse
                _ioConfigurationViewModel.OUT2ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/pwm.png";   // PWM                
                _V103ViewModel.OutputImageSource = "/IxvaVex;component/Resources/Images/SpeedV100/V103/Outputs1.png";
            }
            else if (this._V103ViewModel.OutputsViewModel.IsType2Checked)
            {
                _ioConfigurationViewModel.OUT1ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/pwm.png";   // PWM
                _ioConfigurationViewModel.OUT2ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/pwm.png";   // PWM
                _V103ViewModel.OutputImageSource = "/IxvaVex;component/Resources/Images/SpeedV100/V103/Outputs2.png";
            }
            else if (this._V103ViewModel.OutputsViewModel.IsType3Checked)
            {
                _ioConfigurationViewModel.OUT1ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/freq.png";    // Frequency
                _ioConfigurationViewModel.OUT2ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png"; // Digital
                _V103ViewModel.OutputImageSource = "/IxvaVex;component/Resources/Images/SpeedV100/V103/Outputs3.png";
            }
            else if (this._V103ViewModel.OutputsViewModel.IsType4Checked)
            {
                _ioConfigurationViewModel.OUT1ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/pwm.png";   // PWM
                _ioConfigurationViewModel.OUT2ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/pwm.png";   // PWM
                _V103ViewModel.OutputImageSource = "/IxvaVex;component/Resources/Images/SpeedV100/V103/Outputs4.png";
            }
        }



        #endregion

        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // On the Outputs tab the horizontal scrollbar is disabled, so the outputs control is
            // measured to the viewport width instead of an unlimited width.
            if (this.tabControl.SelectedItem == this.outputsTabItem)
            {
                this.mainScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            }
            else
            {
                this.mainScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            }        
        }

        /// <summary>
        /// Controls the mouse enter event control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        private void ControlMouseEnter(object sender, MouseEventArgs e)
        {
            // Shows the hovered element's Tag in the window's InformationText box, if one is
            // found. Every element wired to this handler needs a Tag, since the Tag is read with
            // ToString.
            if (sender is FrameworkElement)
            {
                var information = UIHelper.FindChild<TextBox>(Window.GetWindow(this), "InformationText");

                if (information != null)
                {
                    information.Text = ((FrameworkElement)sender).Tag.ToString();
                }
            }
        }

        /// <summary>
        /// Handles the Click event of the LoadProgramButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void LoadProgramButton_Click(object sender, RoutedEventArgs e)
        {
            this._V103ViewModel.LoadProgram();
        }

        /// <summary>
        /// Handles the Click event of the StopButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void StopButton_Click(object sender, RoutedEventArgs e)
        {
            this._V103ViewModel.StopProgram(true);
        }
    }
}
