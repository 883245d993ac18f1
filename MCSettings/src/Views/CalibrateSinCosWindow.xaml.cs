/*
 * Hosts a sine/cosine calibration view model in a Telerik RadWindow and handles the input the
 * bindings don't cover. The constructor creates the view model, makes it the DataContext and gives
 * it a reference back to this window. Closing is refused while the view model reports its buttons
 * disabled; otherwise the view model's OnClose runs first. The chart's mouse handlers add an
 * Escape-key handler to the hosting window while a button is held and remove it on release, so
 * Escape can cancel a drag-to-zoom. They also show a hand cursor while the right button is down.
 */
using MCSettings.ViewModels;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using System.Windows.Input;

using MCManager.Models;
using MCLocalization;

namespace MCSettings.Views
{
    public partial class CalibrateSinCosWindow : RadWindow
    {
        private CalibrateSinCosWindowViewModel _vm;

        public CalibrateSinCosWindow()
        {
            // Must run before CancelButton and panAndZoomBehavior are used, since those named
            // elements are created here.
            InitializeComponent();
            this.HideMaximizeButton = true;
            this.HideMinimizeButton = true;

            _vm = new CalibrateSinCosWindowViewModel();
            this.DataContext = _vm;
            // Hands the view model this window so it can act on it directly.
            _vm.Window = this;

            // Gives the Cancel button initial keyboard focus.
            FocusManager.SetFocusedElement(this, CancelButton);
        }

        #region Event Handlers
        /// <summary>
        /// On Enter, writes the typed text into Value straight away, clearing Value to null when
        /// the text is empty, then selects all of it so the next keystrokes replace it.
        /// </summary>
        private void Numeric_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    if (string.IsNullOrEmpty((sender as RadNumericUpDown).ContentText))
                    {
                        (sender as RadNumericUpDown).Value = null;
                    }
                    else
                    {
                        (sender as RadNumericUpDown).Value = DataConverter.getNumericValueDouble((sender as RadNumericUpDown).ContentText);
                    }

                    ((sender as RadNumericUpDown).ChildrenOfType<TextBox>()).FirstOrDefault().SelectAll();
                    // Marks Enter as handled so handlers further along the route don't act on it
                    // too.
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {

            }
        }

        protected override void OnPreviewClosed(Telerik.Windows.Controls.WindowPreviewClosedEventArgs args)
        {
            // While the view model disables its buttons, the close is cancelled and the window
            // stays open.
            if (!_vm.ButtonsEnabled)
            {
                args.Cancel = true;
            }
            else
            {
                // OnClose runs only when the close goes ahead.
                _vm.OnClose();
            }
            base.OnPreviewClosed(args);
        }

        private void ChannelsChart_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A right-click abandons any drag-to-zoom in progress.
            panAndZoomBehavior.CancelDragToZoom();
        }

        private void ChannelsChart_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Window window = Window.GetWindow(this);
            // GetWindow can return null, so the Escape handler is added only when a hosting window
            // exists.
            if (window != null)
                window.KeyDown += Window_KeyDown;
            if (e.RightButton == MouseButtonState.Pressed)
                Mouse.OverrideCursor = Cursors.Hand;
        }

        private void ChannelsChart_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Window window = Window.GetWindow(this);
            if (window != null)
                window.KeyDown -= Window_KeyDown;
            // Restores the default cursor once the right button is released over the chart.
            if (e.RightButton == MouseButtonState.Released)
                Mouse.OverrideCursor = null;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape) //Cancel drag on Escape key
                panAndZoomBehavior.CancelDragToZoom();
        }

        /// <summary>
        /// Resets the cursor when the pointer leaves the chart, so the hand doesn't remain if the
        /// button is released elsewhere.
        /// </summary>
        private void ChannelsChart_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }
        #endregion
    }
}
