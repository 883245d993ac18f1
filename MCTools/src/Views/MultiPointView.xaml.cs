/*
 * Handles a multipoint editor made of a position grid with row reordering turned on and a chart
 * with pan-and-zoom. The per-row capture and delete buttons carry their MultiPoint in Tag and pass
 * it to the MultiPointViewModel taken from DataContext, and clearing deletes every row the same
 * way. While a chart mouse button is held, the hosting window's KeyDown is subscribed so that
 * Escape can cancel a drag-to-zoom.
 */
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Controls;
using System;
using System.Linq;
using System.Windows.Input;
using System.Windows.Controls;
using MCTools.ViewModels;
using MCTools.ViewModels.ViewHelpers;
using System.Windows;
using MCManager.Models;

namespace MCTools.Views
{
    public partial class MultiPointView : UserControl
    {
        public MultiPointView()
        {
            this.InitializeComponent();

            MultiPointRowReorderBehaviour.SetIsEnabled(MultiPointGridView, true);
        }

        private void Numeric_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Return commits ContentText through DataConverter.getNumericValueDouble, or null
                // when it is empty, then selects the text for retyping; any exception is swallowed
                // and Handled stays false.
                if(e.Key == Key.Return)
                {
                    if (string.IsNullOrEmpty(((RadNumericUpDown)sender).ContentText))
                    {
                        ((RadNumericUpDown)sender).Value = null;
                    }
                    else
                    {
                        ((RadNumericUpDown)sender).Value = DataConverter.getNumericValueDouble(((RadNumericUpDown)sender).ContentText);
                    }

                    ((RadNumericUpDown)sender).ChildrenOfType<TextBox>().FirstOrDefault().SelectAll();
                    e.Handled = true;
                }
            }
            catch(Exception)
            {/*ignore*/}
        }

        private void ChannelsChart_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A right-button press drops any drag-to-zoom rectangle in progress.
            panAndZoomBehavior.CancelDragToZoom();
        }

        private void ChannelsChart_MouseDown(object sender, MouseButtonEventArgs e)
        {
            //We subscribe to window events
            Window window = Window.GetWindow(this);
            // GetWindow gives null when the view isn't hosted in a window, and then no key handler
            // is attached.
            if(window != null)
            {
                window.KeyDown += Window_KeyDown;
            }

            if (e.RightButton == MouseButtonState.Pressed)
            {
                // OverrideCursor applies across the whole application until mouse up with the
                // right button released or the pointer leaving the chart.
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void ChannelsChart_MouseUp(object sender, MouseButtonEventArgs e)
        {
            //We unsubscribe to window events
            Window window = Window.GetWindow(this);
            if (window != null)
            {
                // Removing the handler on mouse up, paired with adding it on mouse down, limits
                // Escape to cancelling zoom while a button is held.
                window.KeyDown -= Window_KeyDown;
            }

            if (e.RightButton == MouseButtonState.Released)
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                panAndZoomBehavior.CancelDragToZoom();
            }
        }

        private void ChannelsChart_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }

        private void CapturePositionButton_Click(object sender, RoutedEventArgs e)
        {
            RadButton refRadButton = (RadButton)sender;

            // The cast above already throws for a sender that isn't a RadButton, so this test only
            // catches a null sender.
            if(refRadButton != null)
            {
                MultiPointViewModel multiPointWithMotor = (MultiPointViewModel)this.DataContext;
                MCTools.ViewModels.MultiPoint refMultiPoint = (MCTools.ViewModels.MultiPoint)refRadButton.Tag;

                multiPointWithMotor.CapturePositionToMultipoint(refMultiPoint);
            }
        }

        private void DeletePositionButton_Click(object sender, RoutedEventArgs e)
        {
            RadButton refRadButton = (RadButton)sender;

            if (refRadButton != null)
            {
                MultiPointViewModel multiPointWithMotor = (MultiPointViewModel)this.DataContext;
                MCTools.ViewModels.MultiPoint refMultiPoint = (MCTools.ViewModels.MultiPoint)refRadButton.Tag;

                multiPointWithMotor.DeletePositionFromMultipoint(refMultiPoint);
            }
        }

        private bool IsCellBeingEdited(GridViewCellBase cell)
        {
            // True only for a cell whose content is a ContentControl wrapping a TextBox; a null
            // cell gives false.
            return cell != null 
                && cell.Content is ContentControl
                && ((ContentControl)cell.Content).Content is TextBox;
        }

        private void ClearGrid_Click(object sender, RoutedEventArgs e)
        {
            if (MultiPointGridView.Items != null)
            {
                // Deletes every position through the view model, so the list is as when the mode
                // opened: its empty slots, the first able to capture.
                MultiPointViewModel multiPointWithMotor = (MultiPointViewModel)this.DataContext;
                // ToList takes a snapshot, so any change the view model makes to MultiPointList
                // while deleting can't break the enumeration.
                foreach (MCTools.ViewModels.MultiPoint refMultiPoint in multiPointWithMotor.MultiPointList.ToList())
                {
                    multiPointWithMotor.DeletePositionFromMultipoint(refMultiPoint);
                }
            }
            // Refresh makes the grid read its items again after the view model has changed them.
            MultiPointGridView.Items.Refresh();
        }
    }
}
