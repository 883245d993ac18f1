/*
 * Holds the state of a drag-and-drop indicator: the item being dragged, the item under the
 * pointer, where a drop would land relative to that item, and a drop index. The three object and
 * position properties raise a change notification only when the new value differs from the old
 * one, so bindings refresh only on real changes.
 */
using Telerik.Windows.Controls;

namespace MCTools.ViewModels.ViewHelpers
{
    public class MultiPointDropIndicationDetails : ViewModelBase
    {
        private object currentDraggedItem;
        private DropPosition currentDropPosition;
        private object currentDraggedOverItem;

        public object CurrentDraggedOverItem
        {
            get
            {
                return this.currentDraggedOverItem;
            }
            set
            {
                // For object-typed values this is a reference comparison, so an equal but distinct
                // object still counts as a change.
                if (this.currentDraggedOverItem != value)
                {
                    this.currentDraggedOverItem = value;
                    this.OnPropertyChanged("CurrentDraggedOverItem");
                }
            }
        }

        /// <summary>
        /// This auto-property raises no change notification, so a binding only sees a new value
        /// when it reads the property again.
        /// </summary>
        public int DropIndex { set; get; }

        public DropPosition CurrentDropPosition
        {
            get
            {
                return this.currentDropPosition;
            }
            set
            {
                if (this.currentDropPosition != value)
                {
                    this.currentDropPosition = value;
                    this.OnPropertyChanged("CurrentDropPosition");
                }
            }
        }

        public object CurrentDraggedItem
        {
            get
            {
                return this.currentDraggedItem;
            }
            set
            {
                if (this.currentDraggedItem != value)
                {
                    this.currentDraggedItem = value;
                    this.OnPropertyChanged("CurrentDraggedItem");
                }
            }
        }
    }
}
