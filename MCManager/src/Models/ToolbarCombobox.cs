/*
 * Holds one drop-down of a toolbar row, with its list of entries, its width and the chosen entry,
 * and passes each new choice to a callback the creator gives.
 */
using System;
using System.Collections.ObjectModel;
using Telerik.Windows.Controls;

namespace MCManager.Models
{
    public delegate void SelectedFunctionTypeDelegate(String sFunctionType);

    /// <summary>
    /// A combo box of Items, Width pixels wide; each new SelectedItem is handed to the delegate.
    /// </summary>
    public class ToolbarCombobox : ViewModelBase, IToolbarElement
    {
        private readonly SelectedFunctionTypeDelegate _selectionChanged;
        private String _sSelectedItem;

        public ToolbarCombobox(String sName, ObservableCollection<String> items, String sSelectedItem, int iWidth, SelectedFunctionTypeDelegate selectionChanged)
        {
            Name = sName;
            // The caller's collection is kept itself, so entries it adds later show in the list.
            Items = items;
            // Stored in the field, so the starting choice raises no event and skips the callback.
            _sSelectedItem = sSelectedItem;
            Width = iWidth;
            _selectionChanged = selectionChanged;
        }

        public String Name { get; private set; }
        public ObservableCollection<String> Items { get; private set; }
        public int Width { get; private set; }

        public String SelectedItem
        {
            get { return _sSelectedItem; }
            set
            {
                _sSelectedItem = value;
                OnPropertyChanged("SelectedItem");
                // Runs on every set, even an unchanged one, after bindings are told; a null
                // callback is allowed.
                if (_selectionChanged != null)
                {
                    _selectionChanged(value);
                }
            }
        }
    }
}
