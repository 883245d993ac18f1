/*
 * WPF code-behind that waits for a ProgramViewModel DataContext and then wires its monitoring,
 * outputs and IO configuration child controls to view models. The DataContextChanged handler
 * reuses the program's MonitoringViewModel and updates its motion controller, or creates one if
 * none exists. It hands the OutputsViewModel to the outputs tab and builds a fresh
 * IOConfigurationViewModel with fixed input and output images. The output-dependent images come
 * from UpdateOutputConfigurationImages, which runs once during wiring and again on every
 * PropertyChanged of the outputs view model, with pictures taken from the PositionP202 image
 * folder. The remaining handlers adjust scrolling per tab, show Tag help text, and forward Load
 * and Stop clicks.
 */
using System.Linq;
using MCManager.ViewModels.ViewHelpers;
using IxvaVex.ViewModels;
using System.Windows.Controls;
using MCManager.Models;
using System.Windows;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Threading;


namespace IxvaVex.Views
{
    /// <summary>
    /// Interaction logic for P202Control
    /// </summary>
    public partial class P202 : UserControl
    {
        #region Fields

        /// <summary>
        /// Instance for IOs control
        /// </summary>
        private IOConfigurationViewModel _ioConfigurationViewModel;

        /// <summary>
        /// Private instance of P202ViewModel
        /// </summary>
        private P202ViewModel _p202ViewModel;
        
        #endregion

        #region Ctors

        /// <summary>
        /// P202 Constructor
        /// </summary>
        public P202()
        {
            // Named elements such as mainScrollViewer exist only after InitializeComponent, so it
            // must come first.
            this.InitializeComponent();

            // Default parameters when user control loads
            this.mainScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            // DataContextChange delegate handler             
            this.DataContextChanged += P202_DataContextChanged;
          

        }

        #endregion

        #region Private Methods

        /// <summary>
        /// DataContextChange event delegate handler
        /// </summary>
        /// <param name="sender">Caller</param>
        /// <param name="e">DataContextChanged Event Arguments</param>
        private void P202_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Check if datacontext is not null and object is ProgramViewModel type
            if (DataContext is ProgramViewModel)
            {
                // Get motion controller property from ProgramViewModel instance
                MotionController motionController = ((ProgramViewModel)DataContext).MotionController;
                // Instance of p202ViewModel = DataContext of control
                _p202ViewModel = (P202ViewModel)DataContext;

                // Check if monitoringViewModel is null
                if (_p202ViewModel.monitoringViewModel == null)
                    // Connections to MonitoringViewModel
                    _p202ViewModel.monitoringViewModel = new MonitoringViewModel(motionController);
                else
                    // Set new MC value for MonitoringViewmodel
                    _p202ViewModel.monitoringViewModel.MotionController = motionController;

                // Visibility of IOs in Monitoring UserControl
                _p202ViewModel.monitoringViewModel.IsIN5Visible = true;
                // The monitoring display is set to show IN5, IN6 and their combined result, and
                // these flags are only ever set to true here.
                _p202ViewModel.monitoringViewModel.IsIN6Visible = true;
                _p202ViewModel.monitoringViewModel.IsIN5IN6ResultVisible = true;

                // Connections to Monitoring Usercontrol
                ((Monitoring)this.RightStackPanel.Children[1]).DataContext = _p202ViewModel.monitoringViewModel;

                // Connections to ExtendedOutputs Usercontrol
                ((UserControl)this.outputsTabItem.Content).DataContext = _p202ViewModel.OutputsViewModel;
                // The handler below ignores which property changed, so any change in the outputs
                // view model refreshes the output images.
                _p202ViewModel.OutputsViewModel.PropertyChanged += outputsViewModel_PropertyChanged;

                // Connections to IOConfiguration Usercontrol
                _ioConfigurationViewModel = new IOConfigurationViewModel(motionController);
                // The IO configuration view model is rebuilt on each qualifying DataContext
                // change. Inputs 1 to 4 get the digital image, inputs 5 and 6 the analog image,
                // and OUT3 and OUT4 stay digital. OUT1 and OUT2 are set by
                // UpdateOutputConfigurationImages because they vary with the output type.
                _ioConfigurationViewModel.IN1ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _ioConfigurationViewModel.IN2ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _ioConfigurationViewModel.IN3ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _ioConfigurationViewModel.IN4ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _ioConfigurationViewModel.IN5ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/analog.png";
                _ioConfigurationViewModel.IN6ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/analog.png";
                _ioConfigurationViewModel.OUT3ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _ioConfigurationViewModel.OUT4ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";

                // Update output configuration images
                this.UpdateOutputConfigurationImages();

                // Binding IOConfigurationViewModel to IOConfiguration
                ((GroupBox)this.RightStackPanel.Children[0]).DataContext = _ioConfigurationViewModel;
            }
        }

        /// <summary>
        /// Redraws the output images for every property change raised by the outputs view model.
        /// </summary>
        private void outputsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.UpdateOutputConfigurationImages();
        }

        /// <summary>
        /// The flags are checked in the order 5, 6, 7, 8, 9, and the first one set wins. It writes
        /// OUT1 and OUT2 to the IO configuration view model and an Outputs picture to the program
        /// view model. With no flag set, nothing changes. It needs both fields to be assigned
        /// first, which the DataContextChanged handler does before calling it.
        /// </summary>
        private void UpdateOutputConfigurationImages()
        {
            if (_p202ViewModel.OutputsViewModel.IsType5Checked)
            {
                _ioConfigurationViewModel.OUT1ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _ioConfigurationViewModel.OUT2ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _p202ViewModel.OutputImageSource = "/IxvaVex;component/Resources/Images/PositionP200/PositionP202/Outputs5.png";
            }
            else if (_p202ViewModel.OutputsViewModel.IsType6Checked)
            {
                _ioConfigurationViewModel.OUT1ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _ioConfigurationViewModel.OUT2ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _p202ViewModel.OutputImageSource = "/IxvaVex;component/Resources/Images/PositionP200/PositionP202/Outputs6.png";
            }
            else if (_p202ViewModel.OutputsViewModel.IsType7Checked)
            {
                // Types 7 and 8 put the PWM image on OUT2 and keep OUT1 digital. For example,
                // IsType7Checked alone gives digital.png, pwm.png and Outputs7.png.
                _ioConfigurationViewModel.OUT1ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _ioConfigurationViewModel.OUT2ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/pwm.png";
                _p202ViewModel.OutputImageSource = "/IxvaVex;component/Resources/Images/PositionP200/PositionP202/Outputs7.png";
            }
            else if (_p202ViewModel.OutputsViewModel.IsType8Checked)
            {
                _ioConfigurationViewModel.OUT1ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _ioConfigurationViewModel.OUT2ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/pwm.png";
                _p202ViewModel.OutputImageSource = "/IxvaVex;component/Resources/Images/PositionP200/PositionP202/Outputs8.png";
            }
            else if (_p202ViewModel.OutputsViewModel.IsType9Checked)
            {
                // For type 9 the pulse image moves to OUT1 and OUT2 is digital.
                _ioConfigurationViewModel.OUT1ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/pulse.png";
                _ioConfigurationViewModel.OUT2ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _p202ViewModel.OutputImageSource = "/IxvaVex;component/Resources/Images/PositionP200/PositionP202/Outputs9.png";
            }
        }

        #endregion

        #region Eventhandlers

        /// <summary>
        /// Selection changed event delegate handler
        /// </summary>
        /// <param name="sender">Caller</param>
        /// <param name="e">Event Arguments</param>
        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Check the selected tabitem
            if (this.tabControl.SelectedItem == this.outputsTabItem)
            {
                // Horizontal scrolling is turned off on the outputs tab, and returning here keeps
                // the Auto line below from undoing that. Any other tab brings back Auto, matching
                // the constructor's default.
                this.mainScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                return;
            }
            this.mainScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        /// <summary>
        /// Event when mouse enter the control
        /// </summary>
        /// <param name="sender">caller</param>
        /// <param name="e">Event Arguments</param>
        private void ControlMouseEnter(object sender, MouseEventArgs e)
        {
            // Only a FrameworkElement sender has a Tag to show. The help box named InformationText
            // is searched for in the whole window that contains this control, and nothing is shown
            // if it is absent.
            if (sender is FrameworkElement)
            {
                TextBox tb = UIHelper.FindChild<TextBox>(Window.GetWindow(this), "InformationText");
                if (tb != null)
                    tb.Text = ((FrameworkElement)sender).Tag.ToString();
            }
        }

        /// <summary>
        /// Load button event handler
        /// </summary>
        /// <param name="sender">Caller</param>
        /// <param name="e">Event Arguments</param>
        private void LoadProgramButton_Click(object sender, RoutedEventArgs e)
        {
            // Relies on the view model stored by the DataContextChanged handler, so loading works
            // only after that handler has seen a ProgramViewModel context.
            _p202ViewModel.LoadProgram();
        }

        /// <summary>
        /// Stop button event handler
        /// </summary>
        /// <param name="sender">Caller</param>
        /// <param name="e">Event Arguments</param>
        private void StopButton_Click(object sender, RoutedEventArgs e)
        {
            // The stop request goes to the stored view model with true always passed to
            // StopProgram.
            _p202ViewModel.StopProgram(true);
        }

        #endregion
    }
}
