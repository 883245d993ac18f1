using MCManager;
using MCManager.Models;
using MCSettings.ViewModels;
using Telerik.Windows;
using Telerik.Windows.Controls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;

namespace MCSettings.Views
{
    /// <summary>
    /// Interaction logic for IOSettingsView.xaml
    /// </summary>
    public partial class IOSettingsView : UserControl
    {
        #region Data Members

        /// <summary>
        /// the view model
        /// </summary>
        private IOSettingsViewModel _vm;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor of IOSettingsView
        /// </summary>
        public IOSettingsView()
        {
            InitializeComponent();

            // Expanders are restored before the view model is created. Each stored value goes
            // through Convert.ToBoolean, so a missing (null) key gives false (collapsed), while a
            // stored string other than "True" or "False" throws here.
            analogInputExpander.IsExpanded = Convert.ToBoolean(ConfigurationManager.Instance.GetValue("AnalogInputExpanderExpandedState"));
            analogOutputExpander.IsExpanded = Convert.ToBoolean(ConfigurationManager.Instance.GetValue("AnalogOutputExpanderExpandedState"));
            digitalInputExpander.IsExpanded = Convert.ToBoolean(ConfigurationManager.Instance.GetValue("DigitalInputExpanderExpandedState"));
            digitalOutputExpander.IsExpanded = Convert.ToBoolean(ConfigurationManager.Instance.GetValue("DigitalOutputExpanderExpandedState"));

            _vm = new IOSettingsViewModel();
            this.DataContext = _vm;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Handlers for keyDown event
        /// </summary>
        /// <param name="sender"> the send of the event </param>
        /// <param name="e"> the event args </param>
        private void Numeric_KeyDown(Object sender, KeyEventArgs e)
        {
            // Any failure is swallowed and the key is then left unhandled. This covers a sender
            // that is not a RadNumericUpDown, typed text that does not parse, or a control with no
            // inner TextBox yet.
            try
            {
                if (e.Key == Key.Return)
                {
                    // An empty field clears the value to null instead of parsing it, so Enter on a
                    // blank box empties the setting instead of failing.
                    if (String.IsNullOrEmpty((sender as RadNumericUpDown).ContentText))
                    {
                        (sender as RadNumericUpDown).Value = null;
                    }
                    else
                    {
                        (sender as RadNumericUpDown).Value = DataConverter.getNumericValueDouble((sender as RadNumericUpDown).ContentText);
                    }
                    (sender as RadNumericUpDown).ChildrenOfType<TextBox>().FirstOrDefault().SelectAll();
                    // Marking Enter handled keeps it from bubbling to parent controls once the
                    // typed value has been committed.
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Handler for MouseUp event
        /// Handler open documentation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HelpTextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Opens the I/O settings documentation through the shell's default handler for the
            // link.
            Process.Start(DocumentationLinks.sCIO);
        }

        /// <summary>
        /// Update the digital inputs under the comboBox
        /// </summary>
        /// <param name="sender"> the combobox </param>
        /// <param name="e"> the event args </param>
        private void RadComboBox_SelectionChanged_DigInput(object sender, SelectionChangedEventArgs e)
        {
            // Changing the selection in the combobox only asks the view model to refresh the
            // dependent input values. The selection itself comes from the binding.
            _vm.UpdateDigInputsValues();
        }

        /// <summary>
        /// Update the digital outputs under the comboBox
        /// </summary>
        /// <param name="sender"> the combobox </param>
        /// <param name="e"> the event args </param>
        private void RadComboBox_SelectionChanged_DigOutput(object sender, SelectionChangedEventArgs e)
        {
            _vm.UpdateDigOutputsValues();
        }

        /// <summary>
        /// Update the digital inputs under the radioButton
        /// </summary>
        /// <param name="sender"> the radioButton </param>
        /// <param name="e"> the event args </param>
        private void RadioButton_Inputs_Click(object sender, RoutedEventArgs e)
        {
            _vm.UpdateDigitalInputsPolarityColor();
        }

        /// <summary>
        /// Update the digital outputs under the radioButton
        /// </summary>
        /// <param name="sender"> the radioButton </param>
        /// <param name="e"> the event args </param>
        private void RadioButton_Outputs_Click(object sender, RoutedEventArgs e)
        {
            _vm.UpdateDigitalOutputsPolarityColor();
        }

        /// <summary>
        /// Update the analog outputs from the radNumericUpDown
        /// </summary>
        /// <param name="sender"> the radNumericUpDown </param>
        /// <param name="e"> the event args </param>
        private void AnalogOutputRadNumericUpDown_ValueChanged(object sender, Telerik.Windows.Controls.RadRangeBaseValueChangedEventArgs e)
        {
            // Every value change, whether typed or from the spinner, recolors the analog outputs.
            _vm.UpdateAnalogOutputsColor();
        }

        /// <summary>
        /// Saving the new expanded state for analog and digital input and outputs expanders in configuration manager 
        /// </summary>
        /// <param name="sender"> the sender </param>
        /// <param name="e"> the event args </param>
        private void IOExpander_Expanded(object sender, RadRoutedEventArgs e)
        {
            SaveExpanderState();
        }

        /// <summary>
        /// Saving the new collapsed state for analog and digital input and outputs expanders in configuration manager
        /// </summary>
        /// <param name="sender"> the sender </param>
        /// <param name="e"> the event args </param>
        private void IOExpander_Collapsed(object sender, RadRoutedEventArgs e)
        {
            SaveExpanderState();
        }
        #endregion

        #region Helper Methods

        /// <summary>
        /// Method that updates the values in Configuration Manager with new changed values
        /// </summary>
        private void SaveExpanderState()
        {
            // Setting IsExpanded in the constructor raises Expanded and Collapsed before the view
            // is loaded. This guard keeps those startup events from writing the values just read
            // back into the configuration and saving it.
            if (IsLoaded == true)
            {
                // All four states are written and saved together, whichever expander changed, so
                // the stored set always matches the screen.
                ConfigurationManager.Instance.SetValue("AnalogInputExpanderExpandedState", analogInputExpander.IsExpanded);
                ConfigurationManager.Instance.SetValue("AnalogOutputExpanderExpandedState", analogOutputExpander.IsExpanded);
                ConfigurationManager.Instance.SetValue("DigitalInputExpanderExpandedState", digitalInputExpander.IsExpanded);
                ConfigurationManager.Instance.SetValue("DigitalOutputExpanderExpandedState", digitalOutputExpander.IsExpanded);
                ConfigurationManager.Instance.SaveConfiguration();
            }
        }

        #endregion
    }
}
