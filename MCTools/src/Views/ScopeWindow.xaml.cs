/*
 * Hosts the scope tool as a Telerik window, with a ScopeWindowViewModel doing the channel, chart
 * and timer work. The code here mostly forwards UI events to that view model's commands and
 * methods. The constructor hands the view model this window and its docking control, then
 * initialises the four chart switches. Pinning or unpinning any pane is spread to its whole pane
 * group, and two counters make each direction apply only once until the opposite change happens.
 * Keyboard shortcuts go to the shared toolbar and status bar models, and closing the window
 * notifies the view model.
 */
using MCTools.ViewModels;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Docking;
using Telerik.Windows.Controls.Navigation;

namespace MCTools.Views
{
    /// <summary>
    /// Interaction logic for ScopeWindow.xaml
    /// </summary>
    public partial class ScopeWindow : RadWindow
    {
        #region - Attributes - 
        private ScopeWindowViewModel _vm;
        #endregion

        #region - Constructors - 

        /// <summary>
        /// Create a new ScopeWindow.
        /// </summary>
        public ScopeWindow()
        {
            InitializeComponent();
                        
            IconTemplate = Resources["WindowIconTemplate"] as DataTemplate;

            _vm = new ScopeWindowViewModel();
            // The view model gets the window and docking references before it becomes the
            // DataContext, so bindings find them already set.
            _vm.Window = this;
            _vm.Dock = this.ScopeDocking;            
            this.DataContext = _vm;

            // The channels grid starts in insert mode as soon as the window is built.
            ChannelsGrid.BeginInsert();
            count_unpin = 0;
            count_pin = 0;
            _vm.InitCharts(Chart1Switch, Chart2Switch, Chart3Switch, Chart4Switch);
        }
        /// <summary>
        /// Only "Stop" is recognised, and it runs the view model's stop-timer command. Any other
        /// string, including null, falls to the default branch and does nothing.
        /// </summary>
        public void SendCommand(String command)
        {
            switch (command)
            {
                case "Stop":
                    _vm.StopTimerCommand.Execute(null);
                    break;
                default:
                    break;
            }
        }

        protected override void OnPreviewClosed(WindowPreviewClosedEventArgs args)
        {
            base.OnPreviewClosed(args);
            // The view model is notified from the preview-close step, after the base class has
            // raised its PreviewClosed event.
            _vm.OnWindowClosed();
        }
        #endregion
        /// <summary>
        /// count_unpin stays at 1 after an unpin has been spread to the group, until the next pin
        /// resets it to 0; count_pin works the other way round. For example, after an unpin,
        /// count_unpin is 1 and count_pin is 0, so further unpin events post nothing. A pin then
        /// sets count_pin to 1 and count_unpin to 0.
        /// </summary>
        int count_unpin = 0;
        int count_pin = 0;
        #region - Events - 

        private void Docking_Unpin(object sender, StateChangeEventArgs e)
        {
            if (count_unpin == 0)
            {
                // The group-wide change is posted to the dispatcher, so it runs after this handler
                // returns. It uses the first affected pane's group, which needs e.Panes to be
                // non-empty.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    e.Panes.FirstOrDefault().PaneGroup.UnpinAllPanes();
                }));
                count_unpin++;
                count_pin = 0;

            }
        }

        private void Docking_Pin(object sender, StateChangeEventArgs e)
        {
            if (count_pin == 0)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    e.Panes.FirstOrDefault().PaneGroup.PinAllPanes();
                    // After pinning, the pane that triggered the change becomes the group's
                    // selected item, so it stays in front.
                    e.Panes.FirstOrDefault().PaneGroup.SelectedItem = e.Panes.FirstOrDefault();
                }));
                count_pin++;
                count_unpin = 0;
            }
        }

        private void View_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // F1 runs the toolbar's documentation command, and F12 runs the status bar's panic
            // command.
            if (e.Key == Key.F1)
            {
                MCManager.Models.Toolbar.Instance.DocumentationCommand.Execute(null);
            }
            if (e.Key == Key.F12)
            {
                MCManager.Models.Statusbar.Instance.PanicCommand.Execute(null);
            }
            // Alt combinations arrive with Key.System in e.Key and the letter in e.SystemKey. Each
            // shortcut also requires the left Alt key to be down, so right Alt does not trigger
            // them.
            if (e.SystemKey == Key.M && e.Key == Key.System && e.KeyboardDevice.IsKeyDown(Key.LeftAlt))
            {
                MCManager.Models.Toolbar.Instance.SimulateMotionToolbarItemClick();
            }
            if (e.SystemKey == Key.S && e.Key == Key.System && e.KeyboardDevice.IsKeyDown(Key.LeftAlt))
            {
                MCManager.Models.Toolbar.Instance.SimulateScopeToolbarItemClick();
            }
            if (e.SystemKey == Key.C && e.Key == Key.System && e.KeyboardDevice.IsKeyDown(Key.LeftAlt))
            {
                MCManager.Models.Toolbar.Instance.SimulateComposerToolbarItemClick();
            }
            if (e.SystemKey == Key.U && e.Key == Key.System && e.KeyboardDevice.IsKeyDown(Key.LeftAlt))
            {
                MCManager.Models.Toolbar.Instance.SimulateUnitsToolbarItemClick();
            }
            if (e.SystemKey == Key.O && e.Key == Key.System && e.KeyboardDevice.IsKeyDown(Key.LeftAlt))
            {
                MCManager.Models.Toolbar.Instance.SimulateOptionsToolbarItemClick();
            }
            if (e.SystemKey == Key.A && e.Key == Key.System && e.KeyboardDevice.IsKeyDown(Key.LeftAlt))
            {
                MCManager.Models.Toolbar.Instance.SimulateAboutToolbarItemClick();
            }
            if (e.SystemKey == Key.I && e.Key == Key.System && e.KeyboardDevice.IsKeyDown(Key.LeftAlt))
            {
                Application.Current.MainWindow.Activate();
            }
            if (e.SystemKey == Key.T && e.Key == Key.System && e.KeyboardDevice.IsKeyDown(Key.LeftAlt))
            {
                // Alt+T toggles the timer. A visible start button is taken to mean the timer is
                // stopped, so the timer starts; any other visibility runs the stop command.
                if (_vm.StartButtonVisible == Visibility.Visible)
                {
                    _vm.StartTimerCommand.Execute(null);
                }
                else _vm.StopTimerCommand.Execute(null);
            }
        }

        private void AddChannel_Click(object sender, RoutedEventArgs e)
        {
            // When the channels pane is auto-hidden, its group is pinned and later unpinned around
            // the add command. Both group changes go through the dispatcher, so they run after the
            // command returns, pin first and then unpin.
            bool pined = ChannelsPane.IsPinned;

            if (!pined)
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ChannelsPane.PaneGroup.PinAllPanes();
                }));

            _vm.AddChannelCommand.Execute(null);

            if (!pined)
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ChannelsPane.PaneGroup.UnpinAllPanes();
                }));
        }

        private void AddMonitoringChannel_Click(object sender, RoutedEventArgs e)
        {
            // Same pin-and-restore sequence as AddChannel_Click, but it runs the
            // monitoring-channel command.
            bool pined = ChannelsPane.IsPinned;

            if (!pined)
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ChannelsPane.PaneGroup.PinAllPanes();
                }));

            _vm.AddMonitorChannelCommand.Execute(null);

            if (!pined)
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ChannelsPane.PaneGroup.UnpinAllPanes();
                }));
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            _vm.UpdateAllSelected();
        }

        private void RemoveChannelButton_Click(object sender, RoutedEventArgs e)
        {
            // The remove button's Tag carries the channel its row belongs to, and that channel is
            // passed to OnDeleteChannel.
            var channel = (MCTools.Models.IScopeChannel)((RadButton)sender).Tag;
            _vm.OnDeleteChannel(channel);
        }

        private void RadToggleButton_Activate(object sender, RadRoutedEventArgs e)
        {
            try
            {
                // The toggle's Tag holds the chart number as a string, and its checked state marks
                // whether that chart is active. A sender that is not a RadToggleButton, or a Tag
                // that is not a string, ends in the catch.
                var a = sender as RadToggleButton;
                ChartSelection c = new ChartSelection()
                {
                    IsActive = a.IsChecked.Value,
                    ChartNumber = (string)a.Tag
                };
                _vm.NewChartCommand.Execute(c);
            }
            catch (Exception e1)
            {
            }
        }

        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A double left click on the image closes the window.
            if (e.ChangedButton == MouseButton.Left && e.ClickCount == 2)
                this.Close();
        }

        private void ScopeModeButton_Click(object sender, RoutedEventArgs e)
        {
            _vm.ConfigureScopeModeCommand.Execute(null);
        }
        #endregion

        private void ScopeChartsButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is RadButton)
                {
                    // The clicked button sits inside a chart toggle button, and the nearest
                    // RadToggleButton ancestor supplies the chart number and state. The same
                    // selection goes first to NewChartCommand and then to ConfigureChartCommand.
                    // If there is no such ancestor, toggle is null and the click ends in the
                    // catch.
                    var toggle = ((RadButton)sender).ParentOfType<RadToggleButton>();

                    ChartSelection c = new ChartSelection()
                    {
                        IsActive = toggle.IsChecked.Value,
                        ChartNumber = (string)toggle.Tag
                    };
                    _vm.NewChartCommand.Execute(c);
                    _vm.ConfigureChartCommand.Execute(c);
                }
            }
            catch (Exception e1)
            {

            }
        }
    }
}
