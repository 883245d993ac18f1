/*
 * Fills the motor-type, position-sensor and velocity-sensor combo boxes of an actuator settings
 * view with lists read from its view model, opens the help target, and forwards configure clicks.
 * Each combo box gets its items from an ObjectDataProvider that calls one of the public Get
 * methods on this view. The providers start unloaded and are reloaded only when the view model
 * raises PropertyChanged for the matching list name. Configure clicks run the view model's
 * navigation commands.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using MCSettings.ViewModels;
using MCManager.Models.Enums;
using System.Diagnostics;
using MCManager;

namespace MCSettings.Views
{
    public partial class ActuatorSettingsView : UserControl
    {
        #region DataMembers

        /// <summary>
        /// Created in the constructor and used both as the DataContext and as the source for the
        /// three list methods, which return an empty sequence while it is null.
        /// </summary>
        private ActuatorSettingsViewModel _vm;
        /// <summary>
        /// Each provider calls its named method on this view and feeds the result to one combo
        /// box's ItemsSource.
        /// </summary>
        private ObjectDataProvider _motorDataProvider;
        private ObjectDataProvider _positionSensorDataProvider;
        private ObjectDataProvider _velocitySensorDataProvider;

        #endregion DataMembers

        #region Constructor

        /// <summary>
        /// View constructor, where binding of comboboxes is done.
        /// </summary>
        public ActuatorSettingsView() 
        {
            InitializeComponent();

            _vm = new ActuatorSettingsViewModel();
            _vm.PropertyChanged += _vm_PropertyChanged;
            DataContext = _vm;

            _motorDataProvider = new ObjectDataProvider();
            // With initial load disabled, the provider does not call its method when the binding
            // is made, so the combo box stays empty until _vm_PropertyChanged calls Refresh.
            _motorDataProvider.IsInitialLoadEnabled = false;
            _motorDataProvider.ObjectInstance = this;
            // MethodName is looked up by name at run time, so it must match a public method on
            // this class exactly.
            _motorDataProvider.MethodName = "GetSupportedMotorTypes";
            Binding motorTypeBinding = new Binding();
            motorTypeBinding.Source = _motorDataProvider;
            MotorTypeComboBox.SetBinding(ItemsControl.ItemsSourceProperty, motorTypeBinding);

            _positionSensorDataProvider = new ObjectDataProvider();
            _positionSensorDataProvider.IsInitialLoadEnabled = false;
            _positionSensorDataProvider.ObjectInstance = this;
            _positionSensorDataProvider.MethodName = "GetSupportedPositionFeedbacks";
            Binding positionSensorBinding = new Binding();
            positionSensorBinding.Source = _positionSensorDataProvider;
            PositionSensorComboBox.SetBinding(ItemsControl.ItemsSourceProperty, positionSensorBinding);

            _velocitySensorDataProvider = new ObjectDataProvider();
            _velocitySensorDataProvider.IsInitialLoadEnabled = false;
            _velocitySensorDataProvider.ObjectInstance = this;
            _velocitySensorDataProvider.MethodName = "GetSupportedVelocityFeedbacks";
            Binding velocitySensorBinding = new Binding();
            velocitySensorBinding.Source = _velocitySensorDataProvider;
            VelocitySensorComboBox.SetBinding(ItemsControl.ItemsSourceProperty, velocitySensorBinding);
        }

        #endregion Constructor

        /// <summary>
        /// Property changed event handler
        /// Refreshes supported motor/sensor lists when the corresponding view model property changes.
        /// </summary>
        private void _vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The three checks are independent, so each list name refreshes only its own provider,
            // and any other property name does nothing.
            if (string.Equals(e.PropertyName, "SupportedMotorTypes"))
            {
                //Refresh list of supported motors
                _motorDataProvider.Refresh();
            }
            if (string.Equals(e.PropertyName, "SupportedPositionFeedbacks"))
            {
                _positionSensorDataProvider.Refresh();
            }
            if (string.Equals(e.PropertyName, "SupportedVelocityFeedbacks"))
            {
                _velocitySensorDataProvider.Refresh();
            }
        }

        /// <summary>
        /// Hands DocumentationLinks.sCActuator to Process.Start, which opens it with whatever the
        /// system associates with it.
        /// </summary>
        private void HelpTextBlock_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Process.Start(DocumentationLinks.sCActuator);
        }

        #region Bindings

        /// <summary>
        /// An iterator, so the body runs only when the provider enumerates the result.
        /// SupportedMotorTypesGet is called twice, once for the null check and again to enumerate.
        /// A null view model or a null list gives an empty sequence rather than null.
        /// </summary>
        public IEnumerable<MotorTypes> GetSupportedMotorTypes()
        {
            if (_vm != null && _vm.SupportedMotorTypesGet() != null)
            {
                foreach (MotorTypes value in _vm.SupportedMotorTypesGet())
                {
                    yield return value;
                }
            }
        }

        #endregion Bindings

        #region Mouse events

        private void ConfigureMotor_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Passes null as the command parameter; the other configure handlers below do the same
            // with their own navigation commands.
            _vm.MotorNavigationCommand.Execute(null);
        }

        private void ConfigureCommutation_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _vm.CommutationNavigationCommand.Execute(null);
        }

        private void ConfigureBrake_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _vm.BrakeNavigationCommand.Execute(null);
        }

        private void ConfigurePositionSensor_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _vm.PositionSensorNavigationCommand.Execute(null);
        }

        private void ConfigureVelocitySensor_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _vm.VelocitySensorNavigationCommand.Execute(null);
        }

        #endregion Mouse events

        #region Sensor bindings

        /// <summary>
        /// Same pattern as GetSupportedMotorTypes: deferred, and empty when the view model or its
        /// position list is null.
        /// </summary>
        public IEnumerable<PositionFeedbacks> GetSupportedPositionFeedbacks()
        {
            if (_vm != null && _vm.SupportedPositionFeedbacksGet() != null)
            {
                foreach (PositionFeedbacks value in _vm.SupportedPositionFeedbacksGet())
                {
                    yield return value;
                }
            }
        }

        public IEnumerable<VelocityFeedbacks> GetSupportedVelocityFeedbacks()
        {
            if (_vm != null && _vm.SupportedVelocityFeedbacksGet() != null)
            {
                foreach (VelocityFeedbacks value in _vm.SupportedVelocityFeedbacksGet())
                {
                    yield return value;
                }
            }
        }

        #endregion Sensor bindings
    }
}
