/*
 * Holds a category node's display state for the tree view; each setter raises PropertyChanged so
 * bound controls refresh, and Tree sets these flags from outside (SelectNode expands and selects,
 * UpdateNodeNotSyncImageVisibility sets the not-sync mark). Path, Drive and NavInfo are not stored
 * but worked out on each read by walking up Parent.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using Telerik.Windows.Controls;

namespace MCManager.Models
{
    /// <summary>
    /// A setting-category node under a drive (or under another category node). Its path is the
    /// parent's path and its own segment ("Drives/Drive1" + "/" + "Motor"); its page is opened for
    /// the drive it belongs to.
    /// </summary>
    public class TreeNode : ViewModelBase, ITreeItem
    {
        /// <summary>
        /// Read and write marks start hidden; Tree.HideAllReadWriteButtons puts every node back in
        /// this state.
        /// </summary>
        private Visibility _readImageVisibility = Visibility.Collapsed;
        private Visibility _writeImageVisibility = Visibility.Collapsed;
        /// <summary>
        /// Tree.UpdateNodeNotSyncImageVisibility sets this from the deepest node upward, so a node
        /// shows it while any child does.
        /// </summary>
        private Visibility _notSyncImageVisibility = Visibility.Collapsed;
        private Visibility _nodeVisibility = Visibility.Visible;
        private bool _bIsSelected;
        private bool _bIsExpanded;

        public TreeNode(ITreeItem parent, String sSegment, String sHeader, Category? eCategory, String sPageUrl)
        {
            Parent = parent;
            Segment = sSegment;
            Header = sHeader;
            AssociatedCategory = eCategory;
            PageUrl = sPageUrl;
            Children = new ObservableCollection<ITreeItem>();
        }

        #region Properties
        public ITreeItem Parent { get; private set; }
        public String Segment { get; private set; }
        public String Header { get; private set; }
        public Category? AssociatedCategory { get; private set; }
        public String PageUrl { get; private set; }
        public ObservableCollection<ITreeItem> Children { get; private set; }

        /// <summary>
        /// Whether the category applies to the drive as it is set up; null means always. Hidden
        /// nodes are shown again while Tree.ShowAllSettings is on.
        /// </summary>
        public Func<bool> IsInUse { get; set; }

        public MotionController Drive
        {
            // Recurses up: each parent that is not a MotionController is cast to TreeNode, so a
            // node must sit under TreeNodes ending at a drive. For Drive1 > Motor > Brake, Brake's
            // parent Motor gives Drive1.
            get { return Parent as MotionController ?? ((TreeNode)Parent).Drive; }
        }

        public String Path
        {
            // Parent path "Drives/Drive1" and segment "Motor" give "Drives/Drive1/Motor";
            // Tree.GetChain matches nodes on this prefix.
            get { return Parent.Path + "/" + Segment; }
        }

        public NavigationInfo NavInfo
        {
            // Built on each read with the drive's name as object_id, so Tree.RequestNavigate makes
            // that drive current; an empty PageUrl only selects it.
            get { return new NavigationInfo { type = Drive.NavInfo.type, object_id = Drive.Name, page_url = PageUrl }; }
        }

        public Visibility ReadImageVisibility
        {
            get { return _readImageVisibility; }
            set { _readImageVisibility = value; OnPropertyChanged("ReadImageVisibility"); }
        }

        public Visibility WriteImageVisibility
        {
            get { return _writeImageVisibility; }
            set { _writeImageVisibility = value; OnPropertyChanged("WriteImageVisibility"); }
        }

        public Visibility NotSyncImageVisibility
        {
            get { return _notSyncImageVisibility; }
            set { _notSyncImageVisibility = value; OnPropertyChanged("NotSyncImageVisibility"); }
        }

        public Visibility NodeVisibility
        {
            get { return _nodeVisibility; }
            set { _nodeVisibility = value; OnPropertyChanged("NodeVisibility"); }
        }

        public bool IsSelected
        {
            get { return _bIsSelected; }
            set { _bIsSelected = value; OnPropertyChanged("IsSelected"); }
        }

        public bool IsExpanded
        {
            get { return _bIsExpanded; }
            set { _bIsExpanded = value; OnPropertyChanged("IsExpanded"); }
        }
        #endregion
    }
}
