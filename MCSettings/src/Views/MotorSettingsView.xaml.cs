/*
 * Code-behind for the motor settings control: it creates its own MotorSettingsViewModel as
 * DataContext and forwards button and link clicks to that view model's commands. Most of the logic
 * drives the linked-parameter display, where the three calculate buttons choose which of rated
 * torque, torque constant and rated current is derived, set an =, * or / sign beside each value,
 * and fill the view model's equation texts. AreLinkedButton_Checked re-applies or clears that
 * choice, both when its toggle fires and whenever the view model reports that
 * AreParameterValuesRelated changed. Escape and a right-click cancel a drag-to-zoom on the chart.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MCManager;
using MCManager.Models;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;
using MCSettings.ViewModels;
using System.Linq;
using System;

namespace MCSettings.Views
{
    /// <summary>
    /// Interaction logic for MotorSettingsView.xaml
    /// </summary>
    public partial class MotorSettingsView : UserControl
    {
        #region Fields

        private MotorSettingsViewModel _vm;
        /// <summary>
        /// Signs written into the three calculate text blocks; ChangeCalculateText compares against
        /// these exact strings to choose font size and margin, so changing one of them changes
        /// which styling branch applies.
        /// </summary>
        private const string EQUALS_TEXT = "=";
        private const string MULTIPLIED_TEXT = "*";
        private const string DIVISION_TEXT = "/";
        /// <summary>
        /// Used to clear the signs when values are unlinked; it matches no branch in
        /// ChangeCalculateText, so each block keeps its previous font size and margin.
        /// </summary>
        private const string EMPTY_TEXT = "";

        #endregion

        #region Constructors

        public MotorSettingsView()
        {
            InitializeComponent();

            _vm = new MotorSettingsViewModel();
            // The handler re-runs AreLinkedButton_Checked whenever AreParameterValuesRelated
            // changes, keeping the signs in step with the view model even when the change comes
            // from code rather than the toggle.
            _vm.PropertyChanged += _vm_PropertyChanged;
            DataContext = _vm;
        }

        #endregion

        #region Private Methods

        private void CheckPhasesButton_Click(object sender, RoutedEventArgs e)
        {
            _vm.CheckMotorCommand.Execute(null);
        }

        private void Numeric_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Only Enter is taken; other keys reach the control unchanged.
                if (e.Key == Key.Enter)
                {
                    // Empty text clears the value to null instead of parsing; otherwise the text
                    // goes through DataConverter.getNumericValueDouble and is written straight to
                    // Value, so Enter commits what was typed.
                    if (String.IsNullOrEmpty((sender as RadNumericUpDown).ContentText))
                    {
                        (sender as RadNumericUpDown).Value = null;
                    }
                    else
                    {
                        (sender as RadNumericUpDown).Value = DataConverter.getNumericValueDouble((sender as RadNumericUpDown).ContentText);
                    }

                    (sender as RadNumericUpDown).ChildrenOfType<TextBox>().FirstOrDefault().SelectAll();
                    // Reached only if setting the value and selecting the text succeed; an
                    // exception jumps to the empty catch and the key then stays unhandled.
                    e.Handled = true;            
                }
            }
            catch (Exception) { }
        }

        private void HelpTextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start(DocumentationLinks.sCMotor);
        }

        private void RadCartesianChart_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A right-click aborts any drag-to-zoom in progress on the chart.
            panAndZoomBehavior.CancelDragToZoom();
        }

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // PreviewKeyDown tunnels from this control down, so Escape cancels the zoom drag even
            // while a child element has focus.
            if (e.Key == Key.Escape) panAndZoomBehavior.CancelDragToZoom();
        }

        private void calculateRatedTorqueButton_Click(object sender, RoutedEventArgs e)
        {
            // Rated torque becomes the result: it gets = and both inputs get *, matching the
            // product UpdateTooltipContent shows (torque = torque constant * current).
            ChangeCalculateText(calculateRatedTorqueTextBlock, EQUALS_TEXT);
            ChangeCalculateText(calculateTorqueConstantTextBlock, MULTIPLIED_TEXT);
            ChangeCalculateText(calculateRatedCurrentTextBlock, MULTIPLIED_TEXT);

            // Stored so AreLinkedButton_Checked can later replay this choice by raising this
            // button's click.
            _vm.ParameterCalculatedAutomatically = MotorSettingsViewModel.CalculateAutomatically.RatedTorque;
            UpdateTooltipContent(_vm.ParameterCalculatedAutomatically);
        }

        private void calculateTorqueConstantButton_Click(object sender, RoutedEventArgs e)
        {
            // Torque constant is derived as rated torque / rated current, hence * before the
            // torque, = on the constant and / before the current.
            ChangeCalculateText(calculateRatedTorqueTextBlock, MULTIPLIED_TEXT);
            ChangeCalculateText(calculateTorqueConstantTextBlock, EQUALS_TEXT);
            ChangeCalculateText(calculateRatedCurrentTextBlock, DIVISION_TEXT);

            _vm.ParameterCalculatedAutomatically = MotorSettingsViewModel.CalculateAutomatically.TorqueConstant;
            UpdateTooltipContent(_vm.ParameterCalculatedAutomatically);
        }

        private void calculateRatedCurrentButton_Click(object sender, RoutedEventArgs e)
        {
            // Rated current is derived as rated torque / torque constant, hence / before the
            // constant and = on the current.
            ChangeCalculateText(calculateRatedTorqueTextBlock, MULTIPLIED_TEXT);
            ChangeCalculateText(calculateTorqueConstantTextBlock, DIVISION_TEXT);
            ChangeCalculateText(calculateRatedCurrentTextBlock, EQUALS_TEXT);

            _vm.ParameterCalculatedAutomatically = MotorSettingsViewModel.CalculateAutomatically.RatedCurrent;
            UpdateTooltipContent(_vm.ParameterCalculatedAutomatically);
        }

        private void UpdateTooltipContent(MotorSettingsViewModel.CalculateAutomatically parameterCalculatedAutomatically)
        {
            // Only the texts for the chosen layout are written: the product case leaves the top
            // and bottom texts as they were, the division cases leave the left and right texts,
            // and the Visibility flags hide the unused ones. None matches no case and changes
            // nothing.
            switch (parameterCalculatedAutomatically)
            {
                case MotorSettingsViewModel.CalculateAutomatically.RatedTorque:
                    _vm.IsDivisionOperation = Visibility.Collapsed;
                    _vm.IsProductOperation = Visibility.Visible;
                    _vm.LeftHandSideText = _vm.MotorRatedTorqueText;
                    _vm.RightHandSideLeftText = _vm.TorqueConstantText;
                    _vm.RightHandSideRightText = _vm.MotorRatedCurrentText;
                    break;


                case MotorSettingsViewModel.CalculateAutomatically.TorqueConstant:
                    _vm.IsDivisionOperation = Visibility.Visible;
                    _vm.IsProductOperation = Visibility.Collapsed;
                    _vm.LeftHandSideText = _vm.TorqueConstantText;
                    _vm.RightHandSideTopText = _vm.MotorRatedTorqueText;
                    _vm.RightHandSideBottomText = _vm.MotorRatedCurrentText;
                    break;


                case MotorSettingsViewModel.CalculateAutomatically.RatedCurrent:
                    _vm.IsDivisionOperation = Visibility.Visible;
                    _vm.IsProductOperation = Visibility.Collapsed;
                    _vm.LeftHandSideText = _vm.MotorRatedCurrentText;
                    _vm.RightHandSideTopText = _vm.MotorRatedTorqueText;
                    _vm.RightHandSideBottomText = _vm.TorqueConstantText;
                    break;
            }
        }

        /// <summary>
        /// Sender and args are never read, which lets _vm_PropertyChanged call this with nulls.
        /// </summary>
        private void AreLinkedButton_Checked(object sender, RoutedEventArgs e)
        {
            if (_vm.AreParameterValuesRelated)
            {
                // Raising Click re-runs the matching calculate handler, rebuilding the signs,
                // ParameterCalculatedAutomatically and tooltip from the stored choice.
                switch (_vm.ParameterCalculatedAutomatically)
                {
                    case MotorSettingsViewModel.CalculateAutomatically.None:
                        return;

                    case MotorSettingsViewModel.CalculateAutomatically.RatedTorque:
                        calculateRatedTorqueButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        return;

                    case MotorSettingsViewModel.CalculateAutomatically.TorqueConstant:
                        calculateTorqueConstantButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        return;

                    case MotorSettingsViewModel.CalculateAutomatically.RatedCurrent:
                        calculateRatedCurrentButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        return;
                }
            }
            else
            {
                // Unlinked: the signs are cleared, but the tooltip still shows the equation for
                // LastParameterCalculatedAutomatically, a value this class never writes.
                ChangeCalculateText(calculateRatedTorqueTextBlock, EMPTY_TEXT);
                ChangeCalculateText(calculateTorqueConstantTextBlock, EMPTY_TEXT);
                ChangeCalculateText(calculateRatedCurrentTextBlock, EMPTY_TEXT);

                UpdateTooltipContent(_vm.LastParameterCalculatedAutomatically);
            }
        }

        private void ChangeCalculateText(TextBlock textBlock, string newTextValue)
        {
            textBlock.Text = newTextValue;

            // Each sign gets its own size and offset, for example = uses size 20 with a top margin
            // of -5; any other text, including empty, keeps the previous styling.
            if (newTextValue.Equals(EQUALS_TEXT))
            {
                textBlock.FontSize = 20;
                textBlock.Margin = new Thickness(0, -5, 0, 0);
            }
            else if (newTextValue.Equals(MULTIPLIED_TEXT))
            {
                textBlock.FontSize = 17;
                textBlock.Margin = new Thickness(0, 0, 0, -4);
            }
            else if (newTextValue.Equals(DIVISION_TEXT))
            {
                textBlock.FontSize = 16;
                textBlock.Margin = new Thickness(-1, 0 ,0, 1);
            }
        }

        #endregion

        #region Events

        private void _vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Matched by literal name, so renaming the view model property silently stops this
            // sync.
            if (e.PropertyName.Equals("AreParameterValuesRelated"))
            {
                AreLinkedButton_Checked(null, null);
            }
        }

        private void ConfigureCommutation_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _vm.CommutationNavigationCommand.Execute(null);
        }

        #endregion
    }
}
