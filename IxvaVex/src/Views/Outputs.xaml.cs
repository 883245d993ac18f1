/*
 * Keeps the outputs panel scrolled to the section for whichever output type the view model marks
 * as checked. Once a data context that is an OutputsViewModel arrives, the control keeps a
 * reference to it and listens to its property changes. On every change, the checked flags are
 * tested in order from type 1 to type 13 and the matching stack panel is brought into view.
 * Hovering a control shows its Tag text in a text box named InformationText found in the hosting
 * window.
 */
using IxvaVex.ViewModels;
using MCManager.ViewModels.ViewHelpers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;

namespace IxvaVex.Views
{
    /// <summary>
    /// Interaction logic for Outputs.xaml
    /// </summary>
    public partial class Outputs : UserControl
    {
        /// <summary>
        /// Set only when the data context is an OutputsViewModel, so it stays null until then and
        /// the property-change handler is never wired before it is assigned.
        /// </summary>
        private OutputsViewModel _viewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="Outputs"/> class.
        /// </summary>
        public Outputs()
        {
            InitializeComponent();
            // The view model arrives later through binding, so subscribing to its changes is
            // deferred to this handler rather than done here.
            DataContextChanged += Outputs_DataContextChanged;
        }

        void Outputs_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

            // Any other data context, including null, is ignored, and the previously stored view
            // model stays in place.
            if (DataContext is OutputsViewModel)
            {
                _viewModel = (OutputsViewModel)DataContext;
                _viewModel.PropertyChanged += viewModel_PropertyChanged;
            }
        }

        /// <summary>
        /// Runs on every property change, whatever its name, so unrelated changes also re-scroll to
        /// the current section.
        /// </summary>
        void viewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only the first checked type in the order 1 to 13 is scrolled to, so if several flags
            // were true, the lowest number wins; with none checked, nothing scrolls.
            if (_viewModel.IsType1Checked)
            {
                type1StackPanel.BringIntoView();
            }
            else if (_viewModel.IsType2Checked)
            {
                type2StackPanel.BringIntoView();
            }
            else if (_viewModel.IsType3Checked)
            {
                type3StackPanel.BringIntoView();
            }
            else if (_viewModel.IsType4Checked)
            {
                type4StackPanel.BringIntoView();
            }
            else if (_viewModel.IsType5Checked)
            {
                type5StackPanel.BringIntoView();
            }
            else if (_viewModel.IsType6Checked)
            {
                type6StackPanel.BringIntoView();
            }
            else if (_viewModel.IsType7Checked)
            {
                type7StackPanel.BringIntoView();
            }
            else if (_viewModel.IsType8Checked)
            {
                type8StackPanel.BringIntoView();
            }
            else if (_viewModel.IsType9Checked)
            {
                type9StackPanel.BringIntoView();
            }
            else if (_viewModel.IsType10Checked)
            {
                type10StackPanel.BringIntoView();
            }
            else if (_viewModel.IsType11Checked)
            {
                type11StackPanel.BringIntoView();
            }
            else if (_viewModel.IsType12Checked)
            {
                type12StackPanel.BringIntoView();
            }
            else if (_viewModel.IsType13Checked)
            {
                type13StackPanel.BringIntoView();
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
                // The text box is looked up by name from the top-level window rather than from
                // this control, because it lives outside this user control; if it is not found,
                // the hover text is dropped.
                TextBox infoTextBox = UIHelper.FindChild<TextBox>(Window.GetWindow(this), "InformationText");

                if (infoTextBox != null)
                {
                    infoTextBox.Text = ((FrameworkElement)sender).Tag.ToString();
                }
            }
        }
    }
}
