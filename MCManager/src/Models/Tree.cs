using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using CommonServiceLocator;
using Microsoft.Practices.Prism.Regions;

namespace MCManager.Models
{
    /// <summary>
    /// The drives tree: one node per drive (the MotionController itself) with its setting
    /// categories below. Node paths start with ROOT_PATH: "Drives/Drive1/Motor".
    /// </summary>
    public class Tree
    {
        public const String ROOT_PATH = "Drives";
        private const String MAIN_REGION = "MainRegion";
        private static readonly Tree _instance = new Tree();

        private Tree()
        {
            Items = new ObservableCollection<ITreeItem>();
        }

        public static Tree Instance
        {
            get { return _instance; }
        }

        public ObservableCollection<ITreeItem> Items { get; private set; }

        /// <summary>
        /// Shows the category nodes that do not apply to the drive's set-up too.
        /// </summary>
        public bool ShowAllSettings { get; set; }

        #region Drives
        public void AddMotionController(MotionController mc)
        {
            if (!Items.Contains(mc))
            {
                if (mc.Children.Count == 0)
                {
                    CategoryHelper.CreateCategoryNodes(mc);
                }
                Items.Add(mc);
            }
        }

        public void RemoveMotionController(MotionController mc)
        {
            Items.Remove(mc);
        }
        #endregion

        #region Navigation
        /// <summary>
        /// Makes the node's drive the current drive and opens its page in the main region with the
        /// drive's name as the ID parameter; a node without a page only selects the drive.
        /// </summary>
        public void RequestNavigate(NavigationInfo navInfo)
        {
            MCManagerClass.Instance.CurrentDriveInfo.Name = navInfo.object_id;
            if (!String.IsNullOrEmpty(navInfo.page_url))
            {
                IRegionManager regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
                regionManager.Regions[MAIN_REGION].RequestNavigate(navInfo.page_url + "?ID=" + navInfo.object_id);
            }
        }

        /// <summary>
        /// Selects the node of that path and opens the nodes above it; nothing when there is none.
        /// </summary>
        public void SelectNode(String sPath)
        {
            List<ITreeItem> chain = GetChain(sPath);
            if (chain.Count > 0 && chain.Last().Path == sPath)
            {
                foreach (ITreeItem parent in chain.Take(chain.Count - 1))
                {
                    parent.IsExpanded = true;
                }
                chain.Last().IsSelected = true;
            }
        }
        #endregion

        #region Node marks
        /// <summary>
        /// Marks the node of that path, and each node above it, as not synchronised while an
        /// object of its category (or a node below it) has a value the drive does not hold.
        /// </summary>
        public void UpdateNodeNotSyncImageVisibility(String sPath, MotionController mc)
        {
            List<ITreeItem> chain = GetChain(sPath);
            for (int i = chain.Count - 1; i >= 0; i--)
            {
                ITreeItem node = chain[i];
                bool bNotSync = (node.AssociatedCategory.HasValue && mc.IsCategoryNotSynchronised(node.AssociatedCategory.Value))
                    || node.Children.Any(child => child.NotSyncImageVisibility == Visibility.Visible);
                node.NotSyncImageVisibility = bNotSync ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public void HideAllReadWriteButtons()
        {
            foreach (ITreeItem node in Items.SelectMany(GetDescendants))
            {
                node.ReadImageVisibility = Visibility.Collapsed;
                node.WriteImageVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Handler of the "show all settings" switch: each drive shows or hides its nodes again.
        /// </summary>
        public void OnShowAllSettings(object arg)
        {
            foreach (MotionController mc in Items.OfType<MotionController>())
            {
                mc.setTreeNodesVisibility();
            }
        }
        #endregion

        #region Nodes
        /// <summary>
        /// The node and every node below it.
        /// </summary>
        public static IEnumerable<ITreeItem> GetDescendants(ITreeItem node)
        {
            return new[] { node }.Concat(node.Children.SelectMany(GetDescendants));
        }

        /// <summary>
        /// The nodes from the top of the tree down to the node of that path (as far as they exist).
        /// </summary>
        private List<ITreeItem> GetChain(String sPath)
        {
            List<ITreeItem> chain = new List<ITreeItem>();
            IEnumerable<ITreeItem> level = Items;
            ITreeItem node;
            while ((node = level.FirstOrDefault(n => sPath == n.Path || sPath.StartsWith(n.Path + "/"))) != null)
            {
                chain.Add(node);
                level = node.Children;
            }
            return chain;
        }
        #endregion
    }
}
