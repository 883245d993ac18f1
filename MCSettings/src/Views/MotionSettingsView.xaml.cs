/*
 * Code-behind for a WPF motion settings control. It creates its own view model, makes it the
 * DataContext, and fills the drive mode combo box through an ObjectDataProvider that calls
 * GetSupportedDriveModes on this control. That provider is refreshed whenever the view model
 * raises PropertyChanged for "SupportedDriveModes". Mouse handlers on diagram shapes either flip a
 * two-choice view model value or run one of the view model's navigation commands, some only when
 * that section is configurable. Numeric fields commit their typed text when Return is pressed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Controls;
using MCManager.Models;
using MCManager.Models.Enums;
using MCSettings.ViewModels;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;
using System.Windows;

namespace MCSettings.Views
{
    /// <summary>
    /// Interaction logic for MotionSettingsView.xaml
    /// </summary>
    public partial class MotionSettingsView : UserControl
    {
        /// <summary>
        /// Created once in the constructor; every handler below dereferences it without a null
        /// check.
        /// </summary>
        private MotionSettingsViewModel _vm;
        private ObjectDataProvider _motionDataProvider;

        public MotionSettingsView()
        {
            InitializeComponent();

            // Binding data and view model
            this._vm = new MotionSettingsViewModel();
            this._vm.PropertyChanged += _vm_PropertyChanged;
            this.DataContext = this._vm;

            // Binding comboboxes
            _motionDataProvider = new ObjectDataProvider
            {
                IsInitialLoadEnabled = false,
                ObjectInstance = this,
                MethodName = "GetSupportedDriveModes"
            };

            // Because IsInitialLoadEnabled is false, the provider runs no query at first, so the
            // combo box stays empty until the view model reports SupportedDriveModes and Refresh
            // is called.
            var itemsSourceBinding = new Binding { Source = _motionDataProvider };
            MotionComboBox.SetBinding(ItemsControl.ItemsSourceProperty, itemsSourceBinding);
        }

        private void _vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only this exact, case-sensitive property name re-queries the drive modes; all other
            // notifications are ignored.
            if (string.Equals(e.PropertyName, "SupportedDriveModes"))
            {
                this._motionDataProvider.Refresh();
            }
        }

        /// <summary>
        /// On Return, empty text sets Value to null and any other text is converted to a double,
        /// then the inner text box is fully selected. An exception from any step is caught and
        /// dropped; because Handled is set last, the key then stays unhandled.
        /// </summary>
        private void Numeric_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (e.Key == System.Windows.Input.Key.Return)
                {
                    if (string.IsNullOrEmpty((sender as RadNumericUpDown).ContentText))
                    {
                        (sender as RadNumericUpDown).Value = null;
                    }
                    else
                    {
                        (sender as RadNumericUpDown).Value = DataConverter.getNumericValueDouble((sender as RadNumericUpDown).ContentText);
                    }

                    (sender as RadNumericUpDown).ChildrenOfType<TextBox>().FirstOrDefault().SelectAll();
                    e.Handled = true;
                }
            }
            catch(Exception)
            {
            }
        }

        private void HelpTextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Opens the motion documentation target through the shell.
            Process.Start(MCManager.DocumentationLinks.sCMotion);
        }

        /// <summary>
        /// This is an iterator, so the null checks run only when the provider enumerates it. It
        /// yields nothing while the view model or its list is null, which leaves the combo box
        /// empty.
        /// </summary>
        public IEnumerable<OperationMode> GetSupportedDriveModes()
        {
            if (this._vm != null && this._vm.SupportedDriveModesGet() != null)
            {
                foreach (OperationMode enumValue in this._vm.SupportedDriveModesGet())
                {
                    yield return enumValue;
                }
            }
        }

        private void shapeSelectorPositionVelocityControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Flips between the first two entries. Index 0 becomes index 1; any other current
            // value, even one not in the list, becomes index 0.
            if (this._vm.VelocityModeUsePositionLoopValue == this._vm.VelocityModeUsePositionLoopValues[0])
            {
                this._vm.VelocityModeUsePositionLoopValue = this._vm.VelocityModeUsePositionLoopValues[1];
            }
            else
            {
                this._vm.VelocityModeUsePositionLoopValue = this._vm.VelocityModeUsePositionLoopValues[0];
            }
        }

        private void shapeSelectorTorqueControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Same toggle as the velocity handler, applied to the torque loop choice.
            if(this._vm.EnableTorqueLoopValue == this._vm.EnableTorqueLoopValues[0])
            {
                this._vm.EnableTorqueLoopValue = this._vm.EnableTorqueLoopValues[1];
            }
            else
            {
                this._vm.EnableTorqueLoopValue = this._vm.EnableTorqueLoopValues[0];
            }
        }

        private void shapeTargetsSource_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Runs the command with a null parameter and does not check CanExecute first.
            this._vm.NavigateTargetsSource.Execute(null);
        }

        private void shapeLimits_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this._vm.NavigateLimits.Execute(null);
        }

        private void shapeThresholds_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this._vm.NavigateThresholds.Execute(null);
        }

        private void shapeCommutation_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this._vm.NavigateCommutation.Execute(null);
        }

        private void shapeFeedbacks_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this._vm.NavigateFeedbacks.Execute(null);
        }

        private void shapePositionControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // When the section is not configurable, the click does nothing.
            if (this._vm.IsPositionControlConfigurable)
            {
                this._vm.NavigatePositionControl.Execute(null);
            }
        }

        private void shapeVelocityControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this._vm.IsVelocityControlConfigurable)
            {
                this._vm.NavigateVelocityControl.Execute(null);
            }
        }

        private void shapeTorqueControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this._vm.IsTorqueControlConfigurable)
            {
                this._vm.NavigateTorqueControl.Execute(null);
            }
        }

        private void shapeProfiler_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Unlike the control loop shapes, the profiler opens without any configurable check.
            this._vm.NavigateProfiler.Execute(null);
        }
    }
}
