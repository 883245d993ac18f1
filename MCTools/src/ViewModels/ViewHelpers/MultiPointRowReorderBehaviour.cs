/*
 * Attaching IsEnabled to a RadGridView lets the user drag a row onto another row and moves its
 * item within the grid's ItemsSource list. A left-button mouse move over a row that is not being
 * edited starts a WPF drag and records the item in a shared drop-details object. The Drop handler
 * reads that record, chooses before or after from the pointer's height in the target row, and
 * reinserts the item.
 */
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace MCTools.ViewModels.ViewHelpers
{
    public enum DropPosition
    {
        Before,
        After
    }

    /// <summary>
    /// Lets the user drag a row of the grid before or after another row; the item moves in the grid's source.
    /// </summary>
    public class MultiPointRowReorderBehaviour
    {
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached(
            "IsEnabled", typeof(bool), typeof(MultiPointRowReorderBehaviour), new PropertyMetadata(false, OnIsEnabledChanged));

        /// <summary>
        /// Static and shared by every grid with the behaviour, so only one drag is tracked at a
        /// time; the Contains check on drop keeps out an item from another grid's list.
        /// </summary>
        private static readonly MultiPointDropIndicationDetails _dropDetails = new MultiPointDropIndicationDetails();

        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }

        private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadGridView grid = (RadGridView)d;
            grid.AllowDrop = (bool)e.NewValue;
            if ((bool)e.NewValue)
            {
                grid.PreviewMouseMove += Grid_PreviewMouseMove;
                grid.Drop += Grid_Drop;
            }
            else
            {
                grid.PreviewMouseMove -= Grid_PreviewMouseMove;
                grid.Drop -= Grid_Drop;
            }
        }

        private static void Grid_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            GridViewRow row = ((DependencyObject)e.OriginalSource).ParentOfType<GridViewRow>();
            // A drag starts from a row that is not being edited.
            if (e.LeftButton != MouseButtonState.Pressed || row == null || row.IsEditing || e.OriginalSource is TextBox)
            {
                return;
            }
            _dropDetails.CurrentDraggedItem = row.Item;
            // DoDragDrop blocks until the drag ends, so Grid_Drop runs while the dragged item is
            // still recorded, and the record is cleared afterwards.
            DragDrop.DoDragDrop(row, row.Item, DragDropEffects.Move);
            _dropDetails.CurrentDraggedItem = null;
        }

        private static void Grid_Drop(object sender, DragEventArgs e)
        {
            RadGridView grid = (RadGridView)sender;
            IList source = grid.ItemsSource as IList;
            GridViewRow row = ((DependencyObject)e.OriginalSource).ParentOfType<GridViewRow>();
            object dragged = _dropDetails.CurrentDraggedItem;
            if (source == null || row == null || dragged == null || row.Item == dragged || !source.Contains(dragged))
            {
                return;
            }
            _dropDetails.CurrentDraggedOverItem = row.Item;
            _dropDetails.CurrentDropPosition = e.GetPosition(row).Y < row.ActualHeight / 2 ? DropPosition.Before : DropPosition.After;
            // Removing before looking up the index keeps the result right whichever side the item
            // came from. Example: in [A, B, C, D], dropping A on C's lower half gives [B, C, D],
            // with C at 1, so A is inserted at 2, giving [B, C, A, D].
            source.Remove(dragged);
            _dropDetails.DropIndex = source.IndexOf(row.Item) + (_dropDetails.CurrentDropPosition == DropPosition.After ? 1 : 0);
            source.Insert(_dropDetails.DropIndex, dragged);
        }
    }
}
