// Stand-in for the Telerik WPF controls: RadGridView (a WPF DataGrid with Telerik's filter descriptors, row
// deleting, cell validating and cell edit ended events, SelectedItems as a collection, and an Items list that
// edits the bound source), its rows, cells and columns, and RadTreeListView.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

namespace Telerik.Windows.Data
{
    public interface IFilterDescriptor
    {
        bool SatisfiesFilter(object dataItem);
    }

    /// <summary>
    /// This stub has only equality tests; Telerik's FilterOperator also has Contains, StartsWith,
    /// IsGreaterThan and more.
    /// </summary>
    public enum FilterOperator { IsEqualTo, IsNotEqualTo }

    /// <summary>Keeps the items whose property Member compares to Value as Operator says.</summary>
    public class FilterDescriptor : IFilterDescriptor
    {
        public FilterDescriptor(string member, FilterOperator filterOperator, object value)
        {
            Member = member;
            Operator = filterOperator;
            Value = value;
        }

        public string Member { get; set; }

        public FilterOperator Operator { get; set; }

        public object Value { get; set; }

        public bool SatisfiesFilter(object dataItem)
        {
            PropertyInfo property = dataItem == null ? null : dataItem.GetType().GetProperty(Member);
            bool equal = property != null && object.Equals(property.GetValue(dataItem, null), Value);
            return Operator == FilterOperator.IsEqualTo ? equal : !equal;
        }
    }
}

namespace Telerik.Windows.Controls
{
    [ContentProperty("Columns")]
    public class RadGridView : DataGrid
    {
        private readonly ObservableCollection<IFilterDescriptor> _filterDescriptors = new ObservableCollection<IFilterDescriptor>();
        private readonly ObservableCollection<object> _selectedItems = new ObservableCollection<object>();

        /// <summary>
        /// In this stub the grid is a WPF DataGrid with none of Telerik's grouping or filtering UI;
        /// Telerik's RadGridView derives from its own GridViewDataControl.
        /// </summary>
        public RadGridView()
        {
            CanUserAddRows = false;
            _filterDescriptors.CollectionChanged += (s, e) => ApplyFilter();
            CommandManager.AddPreviewExecutedHandler(this, OnPreviewExecuted);
        }

        /// <summary>Rows are shown only when every descriptor keeps them.</summary>
        public ObservableCollection<IFilterDescriptor> FilterDescriptors
        {
            get { return _filterDescriptors; }
        }

        /// <summary>The rows' items; removing one removes it from the bound source.</summary>
        public new DataItemCollection Items
        {
            // This stub returns a new wrapper on each get, with only Count, RemoveAt and Refresh;
            // Telerik's Items is a full list of the data items.
            get { return new DataItemCollection(this); }
        }

        /// <summary>The cell that has the focus, or null.</summary>
        public new GridViewCell CurrentCell
        {
            // Here the current cell follows keyboard focus, so it is null while focus is outside
            // the grid; Telerik's grid keeps a current cell of its own.
            get { return Keyboard.FocusedElement is DependencyObject ? ParentOfTypeExtensions.SelfOrParentOfType<GridViewCell>((DependencyObject)Keyboard.FocusedElement) : null; }
        }

        /// <summary>The selected rows' items.</summary>
        public new ObservableCollection<object> SelectedItems
        {
            // This collection is rebuilt from the DataGrid's selection on each change, so adding
            // to it selects no rows, unlike in Telerik.
            get { return _selectedItems; }
        }

        /// <summary>Raised once an edited cell's value is committed.</summary>
        public event EventHandler<GridViewCellEditEndedEventArgs> CellEditEnded;

        /// <summary>Raised before the selected rows are deleted (Delete key); Cancel keeps them.</summary>
        public event EventHandler<GridViewDeletingEventArgs> RowDeleting;

        /// <summary>Raised when an edited cell is committed; IsValid false keeps the cell in edit with ErrorMessage.</summary>
        public event EventHandler<GridViewCellValidatingEventArgs> CellValidating;

        /// <summary>Starts a new row when the source can make one.</summary>
        public void BeginInsert()
        {
            // This stub only asks the collection view for a new item; Telerik's BeginInsert also
            // raises AddingNewDataItem and puts the new row in edit.
            IEditableCollectionView view = base.Items;
            if (view.CanAddNew)
                view.AddNew();
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new GridViewRow();
        }

        protected override void OnCellEditEnding(DataGridCellEditEndingEventArgs e)
        {
            EventHandler<GridViewCellValidatingEventArgs> handler = CellValidating;
            if (e.EditAction == DataGridEditAction.Commit && handler != null)
            {
                TextBox box = e.EditingElement as TextBox ?? e.EditingElement.ChildrenOfType<TextBox>().FirstOrDefault();
                // Here NewValue is the text box's text as a string, or null when the editor has no
                // text box; Telerik passes the editor's value.
                GridViewCellValidatingEventArgs args = new GridViewCellValidatingEventArgs
                {
                    Row = e.Row as GridViewRow,
                    Cell = ParentOfTypeExtensions.SelfOrParentOfType<GridViewCell>(e.EditingElement),
                    NewValue = box != null ? box.Text : null,
                    IsValid = true
                };
                handler(this, args);
                e.EditingElement.ToolTip = args.IsValid ? null : args.ErrorMessage;
                if (!args.IsValid)
                    e.Cancel = true;
            }
            base.OnCellEditEnding(e);
            EventHandler<GridViewCellEditEndedEventArgs> ended = CellEditEnded;
            if (!e.Cancel && e.EditAction == DataGridEditAction.Commit && ended != null)
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => ended(this, new GridViewCellEditEndedEventArgs())));
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            _selectedItems.Clear();
            foreach (object item in base.SelectedItems)
                _selectedItems.Add(item);
        }

        private void ApplyFilter()
        {
            base.Items.Filter = _filterDescriptors.Count == 0 ? null : new Predicate<object>(item => _filterDescriptors.All(f => f.SatisfiesFilter(item)));
        }

        private void OnPreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            EventHandler<GridViewDeletingEventArgs> handler = RowDeleting;
            if (e.Command != DataGrid.DeleteCommand || handler == null)
                return;
            GridViewDeletingEventArgs args = new GridViewDeletingEventArgs { Items = SelectedItems.ToList() };
            handler(this, args);
            e.Handled = args.Cancel;
        }
    }

    public class DataItemCollection
    {
        private readonly RadGridView _grid;

        internal DataItemCollection(RadGridView grid)
        {
            _grid = grid;
        }

        public int Count
        {
            get { return ((ItemsControl)_grid).Items.Count; }
        }

        public void RemoveAt(int index)
        {
            IList source = _grid.ItemsSource as IList;
            object item = ((ItemsControl)_grid).Items[index];
            if (source != null)
                source.Remove(item);
            else
                ((ItemsControl)_grid).Items.RemoveAt(index);
        }

        public void Refresh()
        {
            ((ItemsControl)_grid).Items.Refresh();
        }
    }

    public class GridViewCellEditEndedEventArgs : EventArgs
    {
    }

    public class GridViewDeletingEventArgs : EventArgs
    {
        public IEnumerable<object> Items { get; set; }

        public bool Cancel { get; set; }
    }

    public class GridViewCellValidatingEventArgs : EventArgs
    {
        public GridViewRow Row { get; set; }

        public GridViewCell Cell { get; set; }

        public object NewValue { get; set; }

        public bool IsValid { get; set; }

        public string ErrorMessage { get; set; }
    }

    public class GridViewColumn : DataGridTemplateColumn
    {
        private string _uniqueName;

        /// <summary>The column's name; by default the path of its DataMemberBinding.</summary>
        public string UniqueName
        {
            get
            {
                GridViewBoundColumnBase bound = this as GridViewBoundColumnBase;
                return _uniqueName ?? (bound != null && bound.DataMemberBinding != null ? bound.DataMemberBinding.Path.Path : null);
            }
            set { _uniqueName = value; }
        }

        public virtual void CopyPropertiesFrom(GridViewColumn source)
        {
            // This stub copies only the header, unique name, templates and read-only flag;
            // Telerik's copy also takes other column settings such as width and visibility.
            Header = source.Header;
            _uniqueName = source._uniqueName;
            CellTemplate = source.CellTemplate;
            CellEditingTemplate = source.CellEditingTemplate;
            IsReadOnly = source.IsReadOnly;
        }
    }

    /// <summary>
    /// A column showing the DataMemberBinding value as text (or the CellTemplate) and editing it in a text box;
    /// the edit reaches the item when the cell is committed.
    /// </summary>
    public class GridViewBoundColumnBase : GridViewColumn
    {
        private Binding _dataMemberBinding;

        public Binding DataMemberBinding
        {
            get { return _dataMemberBinding; }
            set
            {
                _dataMemberBinding = value;
                if (value != null && value.Path != null)
                    SortMemberPath = value.Path.Path;
            }
        }

        /// <summary>The property of the edit element whose binding is written back on commit.</summary>
        public DependencyProperty BindingTarget { get; set; }

        public virtual FrameworkElement CreateCellElement(GridViewCell cell, object dataItem)
        {
            if (CellTemplate != null || DataMemberBinding == null)
                return base.GenerateElement(cell, dataItem);
            TextBlock text = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            text.SetBinding(TextBlock.TextProperty, DataMemberBinding);
            return text;
        }

        public virtual FrameworkElement CreateCellEditElement(GridViewCell cell, object dataItem)
        {
            if (CellEditingTemplate != null || CellTemplate != null || DataMemberBinding == null)
                return base.GenerateEditingElement(cell, dataItem);
            // Here every bound column edits in a text box, whatever the value's type; Telerik
            // picks the editor by type, such as a check box for bool.
            TextBox box = new TextBox();
            BindingTarget = TextBox.TextProperty;
            box.SetBinding(TextBox.TextProperty, new Binding
            {
                Path = DataMemberBinding.Path,
                Converter = DataMemberBinding.Converter,
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.Explicit
            });
            return box;
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            return CreateCellElement(cell as GridViewCell, dataItem);
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            return CreateCellEditElement(cell as GridViewCell, dataItem);
        }

        protected override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
        {
            TextBox box = editingElement as TextBox;
            if (box == null)
                return base.PrepareCellForEdit(editingElement, editingEventArgs);
            box.Focus();
            box.SelectAll();
            return box.Text;
        }

        protected override bool CommitCellEdit(FrameworkElement editingElement)
        {
            BindingExpression binding = BindingTarget == null ? null : BindingOperations.GetBindingExpression(editingElement, BindingTarget);
            if (binding != null)
                binding.UpdateSource();
            return base.CommitCellEdit(editingElement);
        }

        public override void CopyPropertiesFrom(GridViewColumn source)
        {
            base.CopyPropertiesFrom(source);
            GridViewBoundColumnBase bound = source as GridViewBoundColumnBase;
            if (bound != null)
                DataMemberBinding = bound.DataMemberBinding;
        }
    }

    public class GridViewDataColumn : GridViewBoundColumnBase
    {
    }

    /// <summary>A tree of items with a HierarchicalDataTemplate.</summary>
    public class RadTreeListView : TreeView
    {
    }
}

namespace Telerik.Windows.Controls.GridView
{
    public class GridViewRow : DataGridRow
    {
        private static readonly ControlTemplate RowTemplate = CreateTemplate();

        public GridViewRow()
        {
            Template = RowTemplate;
        }

        /// <summary>The row's cells in column order.</summary>
        public IList<GridViewCellBase> Cells
        {
            get { return this.ChildrenOfType<GridViewCellBase>().OrderBy(c => ((DataGridCell)c).Column.DisplayIndex).ToList(); }
        }

        private static ControlTemplate CreateTemplate()
        {
            FrameworkElementFactory border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(BorderBrushProperty));
            border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(BorderThicknessProperty));
            border.AppendChild(new FrameworkElementFactory(typeof(GridViewCellsPresenter)));
            return new ControlTemplate(typeof(GridViewRow)) { VisualTree = border };
        }
    }

    /// <summary>Makes the row's cells GridViewCells.</summary>
    public class GridViewCellsPresenter : System.Windows.Controls.Primitives.DataGridCellsPresenter
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new GridViewCell();
        }
    }

    public class GridViewCellBase : DataGridCell
    {
        public new GridViewColumn Column
        {
            get { return base.Column as GridViewColumn; }
        }

        /// <summary>The row that holds the cell.</summary>
        public GridViewRow ParentRow
        {
            get { return this.ParentOfType<GridViewRow>(); }
        }
    }

    public class GridViewCell : GridViewCellBase
    {
    }
}
