/*
 * Hosts the commutation settings screen. Its sensor combo box is filled by an ObjectDataProvider
 * that calls GetSupportedPositionFeedbacks on this control. A PropertyChanged for
 * SupportedPositionFeedbacks from the view model refreshes the provider, which enumerates the view
 * model's list into the combo box again. Other handlers commit numeric input on Enter, start a
 * process for the commutation help target and run the view model's commutation sensor navigation
 * command.
 */
using MCManager;
using MCManager.Models;
using MCManager.Models.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Telerik.Windows.Controls;
using MCSettings.ViewModels;

namespace MCSettings.Views
{
    /// <summary>
    /// View for commutation settings
    /// </summary>
    public partial class CommutationSettingsView : UserControl
    {
        private CommutationSettingsViewModel _vm;
        /// <summary>
        /// Supplies the sensor combo box items. It is kept as a field so _vm_PropertyChanged can
        /// refresh it.
        /// </summary>
        private ObjectDataProvider _sensorDataProvider;

        /// <summary>
        /// The constructor of the class
        /// </summary>
        public CommutationSettingsView()
        {
            InitializeComponent();
            _vm = new CommutationSettingsViewModel();
            _vm.PropertyChanged += new PropertyChangedEventHandler(_vm_PropertyChanged);
            DataContext = _vm;
            // Sensor Data Provider
            _sensorDataProvider = new ObjectDataProvider
            {
                IsInitialLoadEnabled = false,
                ObjectInstance = this,
                MethodName = "GetSupportedPositionFeedbacks"
            };
            // The provider finds its method through the name string above, so renaming
            // GetSupportedPositionFeedbacks breaks this binding. With IsInitialLoadEnabled set to
            // false, it does not call the method until the first Refresh, so the combo box stays
            // empty until then.
            var sensorBinding = new Binding { Source = _sensorDataProvider };
            CommutationSensorComboBox.SetBinding(RadComboBox.ItemsSourceProperty, sensorBinding);
        }

        private void _vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change to SupportedPositionFeedbacks refreshes the list; every other property
            // change is ignored here.
            if (string.Equals(e.PropertyName, "SupportedPositionFeedbacks"))
            {
                _sensorDataProvider.Refresh();
            }
        }

        /// <summary>
        /// Returns the list of supported position feedbacks
        /// </summary>
        /// <returns>IEnumerable, enumerables of positionfeedbacks</returns>
        public IEnumerable<PositionFeedbacks> GetSupportedPositionFeedbacks()
        {
            // Yields nothing when the view model or its list is null. Because this is an iterator,
            // the list is read only as the provider enumerates it, not at the moment the method is
            // called.
            if (_vm != null && _vm.SupportedPositionFeedbacksGet() != null)
            {
                foreach (PositionFeedbacks s in _vm.SupportedPositionFeedbacksGet())
                {
                    yield return s;
                }
            }
        }

        /// <summary>
        /// On Enter, an empty field is set to null and other text is converted to a double. The
        /// field's text is then selected, and the key is marked handled.
        /// </summary>
        private void Numeric_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    if (string.IsNullOrEmpty((sender as RadNumericUpDown).ContentText))
                    {
                        ((sender as RadNumericUpDown)).Value = null;
                    }
                    else
                    {
                        (sender as RadNumericUpDown).Value = DataConverter.getNumericValueDouble(((sender as RadNumericUpDown).ContentText));
                    }
                    (sender as RadNumericUpDown).ChildrenOfType<TextBox>().FirstOrDefault().SelectAll();
                    e.Handled = true;
                }
            }
            catch (Exception ex) { }
        }

        private void HelpTextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Process.Start(DocumentationLinks.sCCommutation);
        }

        private void Configure_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _vm.CommutationSensorNavigationCommand.Execute(null);
        }
    }
}
