/*
 * Code-behind for a V201 program view that binds a monitoring panel and an I/O configuration panel
 * to the motion controller of its ProgramViewModel data context. On each data-context change it
 * reuses one MonitoringViewModel, creates a new IOConfigurationViewModel with digital images
 * preset, and subscribes to PropertyChanged on the view model and on its OutputsViewModel. Those
 * events rerun two update methods that choose images for inputs 5 and 6 from the S and P input
 * modes, and for all four outputs from the output type. The buttons forward load and stop to the
 * view model, and switching tabs toggles horizontal scrolling.
 */
using IxvaVex.ViewModels;
using MCManager;
using MCManager.Models;
using MCManager.ViewModels.ViewHelpers;
using System;
using Telerik.Windows.Controls.Navigation;
using Telerik.Windows.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IxvaVex.Views
{
    /// <summary>
    /// Logique d'interaction pour V201.xaml
    /// </summary>
    public partial class V201 : UserControl
    {
        IOConfigurationViewModel _ioConfigurationViewModel;

        /// <summary>
        /// Set from the data context and used by every handler. It is null before the first
        /// ProgramViewModel context arrives.
        /// </summary>
        V201ViewModel _v201ViewModel;
        /// <summary>
        /// Kept across data-context changes; after the first change only its MotionController is
        /// replaced.
        /// </summary>
        MonitoringViewModel monitoringViewModel;

        public V201()
        {
            InitializeComponent();

            mainScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;

            DataContextChanged += V201_DataContextChanged;
        }


        private void V201_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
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

                // These are set again on every change, so a reused view model ends with input 5
                // hidden and input 6 shown.
                monitoringViewModel.IsIN5Visible = false;
                monitoringViewModel.IsIN6Visible = true;

                ((Monitoring)RightStackPanel.Children[1]).DataContext = monitoringViewModel;


                // Throws InvalidCastException when the ProgramViewModel is not a V201ViewModel.
                _v201ViewModel = (V201ViewModel)DataContext;
                _v201ViewModel.PropertyChanged += _v201ViewModel_PropertyChanged;


                ((UserControl)outputsTabItem.Content).DataContext = _v201ViewModel.OutputsViewModel;
                _v201ViewModel.OutputsViewModel.PropertyChanged += outputsViewModel_PropertyChanged;



                // A fresh instance for each context. Its preset digital images are only defaults,
                // which the update methods below may override for IN5, IN6 and OUT1 to OUT4.
                _ioConfigurationViewModel = new IOConfigurationViewModel(mc);

                _ioConfigurationViewModel.IN1ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _ioConfigurationViewModel.IN2ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _ioConfigurationViewModel.IN3ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _ioConfigurationViewModel.IN4ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _ioConfigurationViewModel.IN5ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";

                _ioConfigurationViewModel.OUT3ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _ioConfigurationViewModel.OUT4ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";

                // The GroupBox is bound only after these two calls have filled in the images.
                UpdateOutputConfigurationImages();
                UpdateInputConfigurationImages();

                ((GroupBox)RightStackPanel.Children[0]).DataContext = _ioConfigurationViewModel;
            }
        }



        private void _v201ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            UpdateInputConfigurationImages();
        }

        private void outputsViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            UpdateOutputConfigurationImages();
        }

        /// <summary>
        /// The S modes drive IN5 and the P modes drive IN6. For IN5, a voltage range gives
        /// digital.png and PWM gives pwm.png. For IN6, a voltage range gives analog.png and PWM
        /// gives pwm.png. A pair with no mode set keeps its previous image; for example, IN5 stays
        /// digital.png from the initial setup.
        /// </summary>
        private void UpdateInputConfigurationImages()
        {
            if (_v201ViewModel.IsInput6S_010V || _v201ViewModel.IsInput6S_05V)
            {
                _ioConfigurationViewModel.IN5ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
            }
            else
            {
                if (_v201ViewModel.IsInput6S_PWM)
                {
                    _ioConfigurationViewModel.IN5ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/pwm.png";
                }
            }

            if (_v201ViewModel.IsInput6P_010V || _v201ViewModel.IsInput6P_05V)
            {
                _ioConfigurationViewModel.IN6ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/analog.png";
            }
            else
            {
                if (_v201ViewModel.IsInput6P_PWM)
                {
                    _ioConfigurationViewModel.IN6ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/pwm.png";
                }
            }
        }

        /// <summary>
        /// Only type 11 is handled. It sets all four outputs to digital.png and the overview
        /// picture to Outputs.png; any other state leaves the images as they were.
        /// </summary>
        private void UpdateOutputConfigurationImages()
        {
            if (_v201ViewModel.OutputsViewModel.IsType11Checked)
            {
                _ioConfigurationViewModel.OUT1ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _ioConfigurationViewModel.OUT2ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _ioConfigurationViewModel.OUT3ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _ioConfigurationViewModel.OUT4ImageSource = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
                _v201ViewModel.OutputImageSource = "/IxvaVex;component/Resources/Images/SpeedV200/V201/Outputs.png";
            }
        }

        /// <summary>
        /// With Disabled, the ScrollViewer gives its content only the viewport width while the
        /// outputs tab is selected. All other tabs get Auto scrolling.
        /// </summary>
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

        private void ControlMouseEnter(object sender, MouseEventArgs e)
        {
            // Any exception, such as one from a null Tag, is swallowed, so a hover cannot raise an
            // error out of this handler.
            try
            {
                if (sender is FrameworkElement)
                {
                    TextBox informationText = UIHelper.FindChild<TextBox>(Window.GetWindow(this), "InformationText");
                    if (informationText != null)
                    {
                        informationText.Text = ((FrameworkElement)sender).Tag.ToString();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        #region Button Handlers

        /// <summary>
        /// Requires an earlier V201ViewModel context, because _v201ViewModel is null until then.
        /// </summary>
        private void LoadProgramButton_Click(object sender, RoutedEventArgs e)
        {
            _v201ViewModel.LoadProgram();
        }

        private void StopButton_Click(object sender, RoutedEventArgs e)
        {
            _v201ViewModel.StopProgram(true);
        }
        #endregion


    }
}
