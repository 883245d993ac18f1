/*
 * Program screen for a motion controller that wires its side panels and outputs tab the same way
 * as P101 but draws its outputs diagrams from the PositionP111 folder. A ProgramViewModel
 * DataContext yields one MotionController, which is passed to a new MonitoringViewModel and a new
 * IOConfigurationViewModel. The outputs view model's PropertyChanged re-selects the OUT1, OUT2 and
 * diagram images. It also filters typed input so that TextBoxes hooked up through the style
 * connector accept only text that parses as an Int32.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IxvaVex.ViewModels;
using MCManager.Models;
using MCManager.ViewModels.ViewHelpers;

namespace IxvaVex.Views
{
    public partial class P111 : UserControl
    {
        /// <summary>
        /// Assembly image paths that are given to the I/O configuration view model's IN and OUT
        /// slots.
        /// </summary>
        private const string DigitalImage = "/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
        private const string PwmImage = "/IxvaVex;component/Resources/Images/IOConfiguration/pwm.png";
        private const string PulseImage = "/IxvaVex;component/Resources/Images/IOConfiguration/pulse.png";
        /// <summary>
        /// Folder prefix, distinct from P101's, which is joined with names such as Outputs8.png.
        /// </summary>
        private const string OutputsImageFolder = "/IxvaVex;component/Resources/Images/PositionP100/PositionP111/";

        private IOConfigurationViewModel _ioConfigurationViewModel;
        private P111ViewModel _p111ViewModel;

        public P111()
        {
            InitializeComponent();
            mainScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            DataContextChanged += P111_DataContextChanged;
        }

        private void P111_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A DataContext that is null or not a ProgramViewModel leaves every field and panel
            // untouched.
            if (!(DataContext is ProgramViewModel))
                return;

            // Index 1 of RightStackPanel must be the Monitoring control and index 0 the I/O
            // configuration GroupBox.
            MotionController motionController = ((ProgramViewModel)DataContext).MotionController;
            ((Monitoring)RightStackPanel.Children[1]).DataContext = new MonitoringViewModel(motionController);

            _p111ViewModel = (P111ViewModel)DataContext;
            ((UserControl)outputsTabItem.Content).DataContext = _p111ViewModel.OutputsViewModel;
            // Every DataContext change that passes the check adds a subscription to the new
            // outputs view model.
            _p111ViewModel.OutputsViewModel.PropertyChanged += outputsViewModel_PropertyChanged;

            _ioConfigurationViewModel = new IOConfigurationViewModel(motionController);
            _ioConfigurationViewModel.IN1ImageSource = DigitalImage;
            _ioConfigurationViewModel.IN2ImageSource = DigitalImage;
            _ioConfigurationViewModel.IN3ImageSource = DigitalImage;
            _ioConfigurationViewModel.IN4ImageSource = DigitalImage;
            _ioConfigurationViewModel.IN5ImageSource = DigitalImage;
            _ioConfigurationViewModel.IN6ImageSource = DigitalImage;
            _ioConfigurationViewModel.OUT3ImageSource = DigitalImage;
            _ioConfigurationViewModel.OUT4ImageSource = DigitalImage;
            // Runs only once both _p111ViewModel and _ioConfigurationViewModel are assigned,
            // because it writes to both.
            UpdateOutputConfigurationImages();
            ((GroupBox)RightStackPanel.Children[0]).DataContext = _ioConfigurationViewModel;
        }

        /// <summary>
        /// Rejects each text piece that Convert.ToInt32 cannot parse. For "7" the parse succeeds
        /// and the text reaches the TextBox, while "x" or "." throws, and setting Handled keeps the
        /// TextBox from ever receiving that text.
        /// </summary>
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                Convert.ToInt32(e.Text);
            }
            catch
            {
                e.Handled = true;
            }
        }

        private void outputsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateOutputConfigurationImages();
        }

        private void UpdateOutputConfigurationImages()
        {
            var outputs = _p111ViewModel.OutputsViewModel;
            // The checks run from 5 to 9 and the first set flag decides. Type 9, for example,
            // gives OUT1 the pulse image and OUT2 the digital image. When no flag is set, the
            // earlier images stay.
            if (outputs.IsType5Checked)
                SetOutputImages(DigitalImage, DigitalImage, "Outputs5.png");
            else if (outputs.IsType6Checked)
                SetOutputImages(DigitalImage, DigitalImage, "Outputs6.png");
            else if (outputs.IsType7Checked)
                SetOutputImages(DigitalImage, PwmImage, "Outputs7.png");
            else if (outputs.IsType8Checked)
                SetOutputImages(DigitalImage, PwmImage, "Outputs8.png");
            else if (outputs.IsType9Checked)
                SetOutputImages(PulseImage, DigitalImage, "Outputs9.png");
        }

        private void SetOutputImages(string out1Image, string out2Image, string outputsImage)
        {
            _ioConfigurationViewModel.OUT1ImageSource = out1Image;
            _ioConfigurationViewModel.OUT2ImageSource = out2Image;
            // The result is the folder prefix followed by the file name, for example the
            // PositionP111 folder plus Outputs9.png.
            _p111ViewModel.OutputImageSource = OutputsImageFolder + outputsImage;
        }

        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The outputs tab turns horizontal scrolling off and every other tab restores Auto,
            // the state the constructor sets.
            mainScrollViewer.HorizontalScrollBarVisibility = tabControl.SelectedItem == outputsTabItem
                ? ScrollBarVisibility.Disabled
                : ScrollBarVisibility.Auto;
        }

        private void ControlMouseEnter(object sender, MouseEventArgs e)
        {
            var element = sender as FrameworkElement;
            if (element == null)
                return;

            // The box is looked up from the window that holds this control, and the hovered
            // element's Tag text goes into it when it is found.
            TextBox informationText = UIHelper.FindChild<TextBox>(Window.GetWindow(this), "InformationText");
            if (informationText != null)
                informationText.Text = element.Tag.ToString();
        }

        private void LoadProgramButton_Click(object sender, RoutedEventArgs e)
        {
            _p111ViewModel.LoadProgram();
        }

        private void StopButton_Click(object sender, RoutedEventArgs e)
        {
            _p111ViewModel.StopProgram(true);
        }
    }
}
