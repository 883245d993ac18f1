/*
 * Code-behind for the command sources settings view, built on a SourcesSettingsViewModel whose
 * PropertyChanged it watches. The source combo box gets its items from an ObjectDataProvider that
 * calls GetSupportedCommandSources on this view and reloads when the view model reports
 * SupportedCommandSources. Click and slider handlers forward to the view model's navigation
 * commands and quick test methods. One shared tooltip serves both motion warning images, and a
 * one-second timer closes it after the pointer leaves an image or the tooltip.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using MCManager;
using MCManager.Models;
using MCManager.Models.Enums;
using MCSettings.Models;
using MCSettings.ViewModels;
using Microsoft.Practices.Prism.Commands;
using CommonServiceLocator;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;

namespace MCSettings.Views
{
    /// <summary>
    /// Interaction logic for SourcesSettingsView.xaml
    /// </summary>
    public partial class SourcesSettingsView : UserControl
    {
        private SourcesSettingsViewModel _vm;
        /// <summary>
        /// Feeds SourceComboBox. Because initial load is disabled, the list stays empty until
        /// Refresh is called from _vm_PropertyChanged.
        /// </summary>
        private ObjectDataProvider _sourceDataProvider;
        private RadToolTip _radToolTip;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, which is why its callback
        /// goes through the Dispatcher.
        /// </summary>
        private System.Timers.Timer _toolTipTimer;

        public SourcesSettingsView()
        {            
            InitializeComponent();

            _vm = new SourcesSettingsViewModel();
            _vm.PropertyChanged += _vm_PropertyChanged;

            this.DataContext = _vm;

            // IsInitialLoadEnabled = false keeps the provider from querying when the binding
            // attaches. MethodName must match the public method below, which is looked up by name
            // at run time.
            _sourceDataProvider = new ObjectDataProvider()
            {
                IsInitialLoadEnabled = false,
                ObjectInstance = this,
                MethodName = "GetSupportedCommandSources"
            };
            Binding sourceBinding = new Binding()
            {
                Source = _sourceDataProvider
            };
            SourceComboBox.SetBinding(ItemsControl.ItemsSourceProperty, sourceBinding);

            InitializeInteractiveToolTips();
        }

        private void _vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the SupportedCommandSources notification reloads the combo box items; other
            // properties are ignored.
            if (string.Equals(e.PropertyName, "SupportedCommandSources"))
            {
                _sourceDataProvider.Refresh();
            }
        }       
        
        /// <summary>
        /// This is an iterator, so nothing runs until the provider enumerates it. It yields nothing
        /// when the view model or its list is null, and otherwise yields each source in order.
        /// </summary>
        public IEnumerable<CommandSources> GetSupportedCommandSources()
        {
            if (_vm != null && _vm.SupportedCommandSourcesGet() != null)
            {
                foreach (CommandSources commandSource in _vm.SupportedCommandSourcesGet())
                {
                    yield return commandSource;
                }
            }
        }

        private void HelpTextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start(DocumentationLinks.sCSources);
        }

        /// <summary>
        /// Navigate to the IO.
        /// </summary>
        private void Configure_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _vm.IONavigationCommand.Execute(null);
        }

        /// <summary>
        /// Navigate to the motion setting.
        /// </summary>
        private void ConfigureMotion_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _vm.MotionSettingNavigationCommand.Execute(null);
        }

        private void quickTestSlider_SelectionChanged(object sender, RadRoutedEventArgs e)
        {
            // _vm is checked because InitializeComponent runs before _vm is assigned, and a
            // selection set in XAML could raise this event then.
            if (_vm != null)
            {
                _vm.UpdateAnalogInputQuickTest();
            }
        }

        private void quickTestPWMSlider_SelectionChanged(object sender, RadRoutedEventArgs e)
        {
            if (_vm != null)
            {
                _vm.UpdatePWMQuickTest();
            }
        }

        /// <summary>
        /// Must run after _vm exists, because the tooltip shows the view model through the
        /// WarningMotionToolTipTemplate resource. The timer starts disabled and, with AutoReset,
        /// fires every 1000 ms while enabled.
        /// </summary>
        private void InitializeInteractiveToolTips()
        {
            this.Unloaded += SourcesSettingsView_Unloaded;

            _radToolTip = new RadToolTip();
            _radToolTip.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
            _radToolTip.MouseEnter += _radToolTip_MouseEnter;
            _radToolTip.MouseLeave += _radToolTip_MouseLeave;

            _radToolTip.Content = _vm;
            _radToolTip.ContentTemplate = this.Resources["WarningMotionToolTipTemplate"] as DataTemplate;

            _toolTipTimer = new System.Timers.Timer();
            _toolTipTimer.Elapsed += _toolTipTimer_Elapsed;
            _toolTipTimer.AutoReset = true;
            _toolTipTimer.Interval = 1000;
            _toolTipTimer.Enabled = false;
        }

        /// <summary>
        /// This panel, motionOffsetClickablePanel and systemLimitsPanel all run the same
        /// SystemLimitsSettingNavigationCommand.
        /// </summary>
        private void motionRangeClickablePanel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _vm.SystemLimitsSettingNavigationCommand.Execute(null);
        }

        private void motionOffsetClickablePanel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _vm.SystemLimitsSettingNavigationCommand.Execute(null);
        }

        private void systemLimitsPanel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _vm.SystemLimitsSettingNavigationCommand.Execute(null);
        }

        #region --- TimerCallbcks ---
        private void _toolTipTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                _radToolTip.IsOpen = false;               
            });
        }
        #endregion  --- TimerCallbcks ---

        #region --- Events ---

        private void _radToolTip_MouseLeave(object sender, MouseEventArgs e)
        {
            _toolTipTimer.Enabled = true;
        }

        private void _radToolTip_MouseEnter(object sender, MouseEventArgs e)
        {
            // Entering the tooltip stops the countdown, so the pointer can move from a warning
            // image onto the tooltip within a second and keep it open.
            _toolTipTimer.Enabled = false;
        }

        private void SourcesSettingsView_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stops the timer when the view unloads, so Elapsed no longer closes the tooltip.
            _toolTipTimer.Enabled = false;
        }

        #endregion --- Events ---

        private void analogInputMotionWarningImage_MouseEnter(object sender, MouseEventArgs e)
        {
            // Closing before changing PlacementTarget and reopening makes the shared tooltip
            // reappear beside this image. With Relative placement, a HorizontalOffset equal to the
            // image width puts the tooltip's left edge at the image's right edge.
            _radToolTip.IsOpen = false;
            _radToolTip.PlacementTarget = analogInputMotionWarningImage;
            _radToolTip.HorizontalOffset = analogInputMotionWarningImage.Width;
            _radToolTip.IsOpen = true;
            _toolTipTimer.Enabled = false;
        }

        private void analogInputMotionWarningImage_MouseLeave(object sender, MouseEventArgs e)
        {
            _toolTipTimer.Enabled = true;
        }

        private void pwmMotionWarningImage_MouseEnter(object sender, MouseEventArgs e)
        {
            // Same steps as for the analog input image, aimed at pwmMotionWarningImage.
            _radToolTip.IsOpen = false;
            _radToolTip.PlacementTarget = pwmMotionWarningImage;
            _radToolTip.HorizontalOffset = pwmMotionWarningImage.Width;
            _radToolTip.IsOpen = true;
            _toolTipTimer.Enabled = false;
        }

        private void pwmMotionWarningImage_MouseLeave(object sender, MouseEventArgs e)
        {
            _toolTipTimer.Enabled = true;
        }
    }
}
