// Stand-in for the Telerik WPF grid view: a DataGrid whose SelectedItems is an ObservableCollection<object> and
// which raises CellEditEnded once an edited cell's value is committed.
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Telerik.Windows.Controls
{
    public class RadGridView : DataGrid
    {
        public RadGridView()
        {
            SelectedItems = new ObservableCollection<object>();
        }

        public new ObservableCollection<object> SelectedItems { get; private set; }

        public event EventHandler<GridViewCellEditEndedEventArgs> CellEditEnded;

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            SelectedItems.Clear();
            foreach (object item in base.SelectedItems)
                SelectedItems.Add(item);
        }

        protected override void OnCellEditEnding(DataGridCellEditEndingEventArgs e)
        {
            base.OnCellEditEnding(e);
            EventHandler<GridViewCellEditEndedEventArgs> handler = CellEditEnded;
            if (!e.Cancel && e.EditAction == DataGridEditAction.Commit && handler != null)
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => handler(this, new GridViewCellEditEndedEventArgs())));
        }
    }

    public class GridViewCellEditEndedEventArgs : EventArgs
    {
    }
}
