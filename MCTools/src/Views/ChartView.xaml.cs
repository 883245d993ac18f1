/*
 * Chart control code-behind. The constructor builds a ChartViewModel from the chart name, the
 * vertical axis and the two commands passed in, and SetWindow lets the host hand over the
 * enclosing RadWindow afterwards. The mouse handlers drive the pan-and-zoom behaviour: a right
 * press shows a hand cursor and cancels drag-to-zoom. While a button is held, the host window's
 * KeyDown is subscribed so that Escape can cancel a drag.
 */
using MCTools.ViewModels;
using MCManager.Models;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls.ChartView;
using System.Windows;
using Telerik.Windows.Controls;
using MCTools.Models;

namespace MCTools.Views
{
    public partial class ChartView : UserControl
    {
        private ChartViewModel _vm;
        public ChartView(string sChartName, ICommand addDelegateCommand, ICommand callDelegateCommand)
        {
            InitializeComponent();

            _vm = new ChartViewModel(sChartName, this.verticalLinearAxis, addDelegateCommand, callDelegateCommand);
            _vm.Window = this.ParentOfType<RadWindow>();
            this.DataContext = _vm;

            MotionChartUtilities.HidesAnnotationsOnMouseLeave = true;
        }

        public void SetWindow(RadWindow radWindow)
        {
            _vm.Window = radWindow;
        }

        private void ChannelsChart_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.panAndZoomBehavior.CancelDragToZoom();
        }

        private void ChannelsChart_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Subscribing only between mouse down and mouse up limits Escape handling to an active
            // drag; ChannelsChart_MouseUp removes the same handler.
            Window win = Window.GetWindow(this);
            if (win != null)
            {
                win.KeyDown += Window_KeyDown;
            }

            if (e.RightButton == MouseButtonState.Pressed)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void ChannelsChart_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Window win = Window.GetWindow(this);
            if (win != null)
            {
                win.KeyDown -= Window_KeyDown;
            }

            if(e.RightButton == MouseButtonState.Released)
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.panAndZoomBehavior.CancelDragToZoom();
            }
        }

        private void ChannelsChart_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the chart clears the hand cursor whatever the button state is.
            Mouse.OverrideCursor = null;
        }

        private void LinearAxis_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a click on a linear axis opens the view model's axis configuration window; any
            // other sender is ignored.
            if (sender is LinearAxis)
            {
                _vm.ShowAxisConfigureWindow();
            }
        }
    }

}
