/*
 * Lets a drive act as the top node of the settings tree. Its header and path come from Name, and
 * its Children hold the category nodes. Its icon visibilities, selection and expansion raise
 * PropertyChanged so bindings refresh. setTreeNodesVisibility walks the TreeNode items below the
 * drive and collapses each whose IsInUse test fails, unless Tree.Instance.ShowAllSettings is on.
 * IsCategoryNotSynchronised scans the drive's objects and their sub-objects for one of the
 * category whose Value differs from its SyncValue; numbers are compared only within the object's
 * byte size.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace MCManager.Models
{
    /// <summary>
    /// The drive as a node of the drives tree: its setting categories are its Children.
    /// </summary>
    public partial class MotionController : ITreeItem
    {
        /// <summary>
        /// Readonly, so Children always returns this same collection and callers fill or clear it
        /// in place.
        /// </summary>
        private readonly ObservableCollection<ITreeItem> _treeChildren = new ObservableCollection<ITreeItem>();
        private Visibility _readImageVisibility = Visibility.Collapsed;
        private Visibility _writeImageVisibility = Visibility.Collapsed;
        private Visibility _notSyncImageVisibility = Visibility.Collapsed;
        private bool _bIsSelected;
        private bool _bIsExpanded;

        public event PropertyChangedEventHandler PropertyChanged;

        #region ITreeItem
        public String Header
        {
            get { return Name; }
        }

        public String Path
        {
            // For a drive named "Axis1" the path is ROOT_PATH followed by "/Axis1".
            get { return Tree.ROOT_PATH + "/" + Name; }
        }

        Category? ITreeItem.AssociatedCategory
        {
            // The drive node stands for no single category, so it reports none.
            get { return null; }
        }

        public ObservableCollection<ITreeItem> Children
        {
            get { return _treeChildren; }
        }

        public Visibility ReadImageVisibility
        {
            get { return _readImageVisibility; }
            // These setters notify on every set, even when the value is unchanged.
            set { _readImageVisibility = value; OnTreePropertyChanged("ReadImageVisibility"); }
        }

        public Visibility WriteImageVisibility
        {
            get { return _writeImageVisibility; }
            set { _writeImageVisibility = value; OnTreePropertyChanged("WriteImageVisibility"); }
        }

        public Visibility NotSyncImageVisibility
        {
            get { return _notSyncImageVisibility; }
            set { _notSyncImageVisibility = value; OnTreePropertyChanged("NotSyncImageVisibility"); }
        }

        public Visibility NodeVisibility
        {
            // The drive node itself is never hidden; setTreeNodesVisibility only toggles the nodes
            // below it.
            get { return Visibility.Visible; }
        }

        public bool IsSelected
        {
            get { return _bIsSelected; }
            set { _bIsSelected = value; OnTreePropertyChanged("IsSelected"); }
        }

        public bool IsExpanded
        {
            get { return _bIsExpanded; }
            set { _bIsExpanded = value; OnTreePropertyChanged("IsExpanded"); }
        }
        #endregion

        /// <summary>
        /// Shows the category nodes that apply to the drive as it is set up, or all of them while
        /// Tree.ShowAllSettings is on.
        /// </summary>
        public void setTreeNodesVisibility()
        {
            foreach (TreeNode node in Tree.GetDescendants(this).OfType<TreeNode>())
            {
                // A node with no IsInUse test counts as in use. When ShowAllSettings is on, the ||
                // stops early and IsInUse is not called.
                bool bVisible = Tree.Instance.ShowAllSettings || node.IsInUse == null || node.IsInUse();
                node.NodeVisibility = bVisible ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// True when an object of the category holds a working value the drive does not have.
        /// </summary>
        internal bool IsCategoryNotSynchronised(Category eCategory)
        {
            String sCategory = eCategory.ToString();
            // Flattens one level: each object is followed by its SubObjects. CategoryName must
            // equal the enum member's name exactly to match.
            return RegisterList.SelectMany(o => new[] { o }.Concat(o.SubObjects))
                .Any(o => o.CategoryName == sCategory && !IsSynchronised(o));
        }

        /// <summary>
        /// Value and SyncValue may be written as hex or decimal text: numbers are compared within
        /// the object's size.
        /// </summary>
        private static bool IsSynchronised(MCObject obj)
        {
            // Identical text counts as synchronised without parsing, and this is the only way a
            // VisibleString can match.
            if (obj.Value == obj.SyncValue)
            {
                return true;
            }
            // Text objects have no numeric form, so any difference in text means out of sync.
            if (obj.DataType == DataTypeValue.VisibleString)
            {
                return false;
            }
            try
            {
                int iSize = MCObject.GetByteSize(obj.DataType);
                // A size of 8 or more takes the full mask, because in C# 1UL << 64 wraps to 1UL <<
                // 0. For size 2 the mask is 0xFFFF.
                UInt64 u64Mask = iSize >= 8 ? UInt64.MaxValue : (1UL << (8 * iSize)) - 1;
                // With size 1, "0x0FF" and "255" both mask to 255 and count as synchronised.
                return (obj.Value.getNumericValueU64() & u64Mask) == (obj.SyncValue.getNumericValueU64() & u64Mask);
            }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
                // Unparsable text counts as not synchronised, so the category is flagged instead
                // of the check throwing.
                return false;
            }
        }

        private void OnTreePropertyChanged(String sPropertyName)
        {
            // The handler is copied first, so an unsubscribe between the null check and the call
            // cannot leave a null delegate.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(sPropertyName));
            }
        }
    }
}
