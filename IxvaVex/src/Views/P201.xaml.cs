/*
 * Code-behind for a WPF user control that, once its DataContext becomes a ProgramViewModel,
 * connects its child controls to view models and keeps their IO images in step. The
 * DataContextChanged handler takes the motion controller, reuses or creates the program's
 * MonitoringViewModel, gives the OutputsViewModel to the outputs tab, and builds a new
 * IOConfigurationViewModel with its image paths. UpdateOutputConfigurationImages then sets the
 * OUT1 and OUT2 images and the program's output picture from whichever output type is checked, and
 * it runs again on every PropertyChanged of the outputs view model. The other handlers toggle
 * horizontal scrolling by tab, show an element's Tag as help text, and pass Load and Stop clicks
 * to the view model.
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
    /// Interaction logic for P201Control
    /// </summary>
    public partial class P201 : UserControl
    {
        #region Fields

        /// <summary>
        /// Instance for IOs control
        /// </summary>
        private IOConfigurationViewModel _ioConfigurationViewModel;

        /// <summary>
        /// Private instance of P201ViewModel
        /// </summary>
        private P201ViewModel _p201ViewModel;
        
        #endregion

        #region Ctors

        /// <summary>
        /// P201 Constructor
        /// </summary>
        public P201()
        {
            // InitializeComponent builds the XAML tree and assigns named fields such as
            // mainScrollViewer, so it has to run before any of them are used below.
            this.InitializeComponent();

            // Default parameters when user control loads
            this.mainScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            // DataContextChange delegate handler             
            this.DataContextChanged += P201_DataContextChanged;
          

        }

        #endregion

        #region Private Methods

        /// <summary>
        /// DataContextChange event delegate handler
        /// </summary>
        /// <param name="sender">Caller</param>
        /// <param name="e">DataContextChanged Event Arguments</param>
        private void P201_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Check if datacontext is not null and object is ProgramViewModel type
            if (DataContext is ProgramViewModel)
            {
                // Get motion controller property from ProgramViewModel instance
                MotionController motionController = ((ProgramViewModel)DataContext).MotionController;
                // Instance of p201ViewModel = DataContext of control
                _p201ViewModel = (P201ViewModel)DataContext;

                // Check if monitoringViewModel is null
                if (_p201ViewModel.monitoringViewModel == null)
                    // Connections to MonitoringViewModel
                    _p201ViewModel.monitoringViewModel = new MonitoringViewModel(motionController);
                else
                    // Set new MC value for MonitoringViewmodel
                    _p201ViewModel.monitoringViewModel.MotionController = motionController;

                // Visibility of IOs in Monitoring UserControl
                _p201ViewModel.monitoringViewModel.IsIN5Visible = true;
                // Both analog inputs and their combined result are switched on in the monitoring
                // display, and this code never sets them back to false.
                _p201ViewModel.monitoringViewModel.IsIN6Visible = true;
                _p201ViewModel.monitoringViewModel.IsIN5IN6ResultVisible = true;

                // Connections to Monitoring Usercontrol
                ((Monitoring)this.RightStackPanel.Children[1]).DataContext = _p201ViewModel.monitoringViewModel;

                // Connections to ExtendedOutputs Usercontrol
                ((UserControl)this.outputsTabItem.Content).DataContext = _p201ViewModel.OutputsViewModel;
                // Any property change of the outputs view model, whatever its name, recomputes the
                // output images, so the view follows the checked output type without testing for
                // specific property names.
                _p201ViewModel.OutputsViewModel.PropertyChanged += outputsViewModel_PropertyChanged;

                // The monitoring direction copies the program's homing rotation only at the moment
                // the DataContext is set, and this code does not copy later changes. The
                // monitoring control's DataContext is then given the same view model again.
                _p201ViewModel.monitoringViewModel.IsClockwiseDirection = _p201ViewModel.HomingDirectionRotation;
                ((Monitoring)this.RightStackPanel.Children[1]).DataContext = _p201ViewModel.monitoringViewModel;

                // Connections to IOConfiguration Usercontrol
                _ioConfigurationViewModel = new IOConfigurationViewModel(motionController);
                // A new IO configuration view model is built on every qualifying DataContext
                // change. IN1 to IN4 use the digital image, IN5 and IN6 the analog one, and OUT3
                // and OUT4 are fixed to digital. OUT1 and OUT2 are left to
                // UpdateOutputConfigurationImages because they depend on the output type.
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

        private void outputsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.UpdateOutputConfigurationImages();
        }

        /// <summary>
        /// Tests the output type flags in the order 5, 6, 7, 8, 9, and the first one that is set
        /// chooses the OUT1 and OUT2 images and the matching Outputs picture. If no flag is set,
        /// nothing is written and the earlier images stay. Both fields must already be assigned,
        /// and the DataContextChanged handler assigns them before its first call.
        /// </summary>
        private void UpdateOutputConfigurationImages()
        {
            if (_p201ViewModel.OutputsViewModel.IsType5Checked)
            {
                _ioConfigurationViewModel.OUT1ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _ioConfigurationViewModel.OUT2ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _p201ViewModel.OutputImageSource = "/IxvaVex;component/Resources/Images/PositionP200/PositionP201/Outputs5.png";
            }
            else if (_p201ViewModel.OutputsViewModel.IsType6Checked)
            {
                _ioConfigurationViewModel.OUT1ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _ioConfigurationViewModel.OUT2ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _p201ViewModel.OutputImageSource = "/IxvaVex;component/Resources/Images/PositionP200/PositionP201/Outputs6.png";
            }
            else if (_p201ViewModel.OutputsViewModel.IsType7Checked)
            {
                _ioConfigurationViewModel.OUT1ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                // Types 7 and 8 give OUT2 the PWM image while OUT1 stays digital. For example,
                // with only IsType8Checked set, OUT1 is digital.png, OUT2 is pwm.png and the
                // picture is Outputs8.png.
                _ioConfigurationViewModel.OUT2ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/pwm.png";
                _p201ViewModel.OutputImageSource = "/IxvaVex;component/Resources/Images/PositionP200/PositionP201/Outputs7.png";
            }
            else if (_p201ViewModel.OutputsViewModel.IsType8Checked)
            {
                _ioConfigurationViewModel.OUT1ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _ioConfigurationViewModel.OUT2ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/pwm.png";
                _p201ViewModel.OutputImageSource = "/IxvaVex;component/Resources/Images/PositionP200/PositionP201/Outputs8.png";
            }
            else if (_p201ViewModel.OutputsViewModel.IsType9Checked)
            {
                // Type 9 is the one case where OUT1 shows the pulse image and OUT2 goes back to
                // digital.
                _ioConfigurationViewModel.OUT1ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/pulse.png";
                _ioConfigurationViewModel.OUT2ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _p201ViewModel.OutputImageSource = "/IxvaVex;component/Resources/Images/PositionP200/PositionP201/Outputs9.png";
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
                // On the outputs tab horizontal scrolling is disabled, and the return stops the
                // Auto setting below from overriding it. Every other tab restores Auto, the same
                // default the constructor sets.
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
            // Only a FrameworkElement sender has a Tag to show. The help box is looked up by the
            // name InformationText anywhere in the window that hosts this control, and if it is
            // not found the text stays unchanged.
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
            // Uses the view model stored by the DataContextChanged handler, so the button depends
            // on that handler having run with a ProgramViewModel context.
            _p201ViewModel.LoadProgram();
        }

        /// <summary>
        /// Stop button event handler
        /// </summary>
        /// <param name="sender">Caller</param>
        /// <param name="e">Event Arguments</param>
        private void StopButton_Click(object sender, RoutedEventArgs e)
        {
            // Sends the stop request to the same stored view model and always passes true as
            // StopProgram's argument.
            _p201ViewModel.StopProgram(true);
        }

        #endregion
    }
}
