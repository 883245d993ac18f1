/*
 * Code-behind for a chart user control with a pan-and-zoom behaviour and numeric inputs, where
 * Return commits a box's typed text as its value. While a mouse button is down over the channels
 * chart, the hosting window's KeyDown is routed to Window_KeyDown so Escape can cancel a
 * drag-to-zoom; mouse up removes that subscription. A right-button press shows a hand cursor
 * through Mouse.OverrideCursor, which is cleared on right-button release or when the mouse leaves
 * the chart.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MCTools.Models;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;
using MCManager.Models;

namespace MCTools.Views {
    /// <summary>
    /// Interaction logic for OscillationView.xaml 
    /// </summary>
    public partial class OscillationView : UserControl {
        #region Constructors

        public OscillationView() {
            InitializeComponent();
        }

        #endregion Constructors

        private void Numeric_KeyDown(object sender, KeyEventArgs e) {
            try {
                if (e.Key == Key.Return) {
                    if (string.IsNullOrEmpty((sender as RadNumericUpDown).ContentText)) {
                        (sender as RadNumericUpDown).Value = null;
                    } else {
                        (sender as RadNumericUpDown).Value = DataConverter.getNumericValueDouble((sender as RadNumericUpDown).ContentText);
                    }

                    ((RadNumericUpDown)sender).ChildrenOfType<TextBox>().FirstOrDefault().SelectAll();
                    e.Handled = true;
                }
            } catch (Exception) {
            }
        }
        private void ChannelsChart_MouseRightButtonDown(object sender, MouseButtonEventArgs e) {
            // Pressing the right button abandons any drag-to-zoom already in progress.
            panAndZoomBehavior.CancelDragToZoom();
        }

        private void ChannelsChart_MouseDown(object sender, MouseButtonEventArgs e) {
            // Window.GetWindow returns null when the control is not hosted in a window, in which
            // case no key subscription is made.
            Window window = Window.GetWindow(this);
            if (window != null) {
                // This subscription is removed again in ChannelsChart_MouseUp, so Escape only
                // cancels zooming while a button is held over the chart.
                window.KeyDown += Window_KeyDown;
            }

            // Changing platform cursor after right button is pressed doesn't work so the windows cursor is changed instead.
            if (e.RightButton == MouseButtonState.Pressed) {
                // OverrideCursor applies across the whole application until it is set back to
                // null.
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void ChannelsChart_MouseUp(object sender, MouseButtonEventArgs e) {
            Window window = Window.GetWindow(this);
            if (window != null) {
                window.KeyDown -= Window_KeyDown;
            }

            // If RightButton is not pressed then new changes have to be applied to the platform cursor.
            if (e.RightButton == MouseButtonState.Released) {
                // The cursor is reset only once the right button is up; releasing the left button
                // while the right is still held keeps the hand cursor.
                Mouse.OverrideCursor = null;
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Escape) {
                panAndZoomBehavior.CancelDragToZoom();
            }
        }

        private void ChannelsChart_MouseLeave(object sender, MouseEventArgs e) {
            // Leaving the chart clears the override even if a button is still pressed, so the hand
            // cursor does not remain outside the chart.
            Mouse.OverrideCursor = null;
        }
    }
}
