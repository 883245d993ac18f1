using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;

namespace MCManager.Models
{
    /// <summary>
    /// A node of the drives tree: a drive (MotionController) or one of its setting categories
    /// (TreeNode). Path is "Drives/&lt;drive name&gt;/..." as CategoryHelper.GetNodeCategoryPath gives it.
    /// </summary>
    public interface ITreeItem : INotifyPropertyChanged
    {
        String Header { get; }
        String Path { get; }
        NavigationInfo NavInfo { get; }
        Category? AssociatedCategory { get; }
        ObservableCollection<ITreeItem> Children { get; }
        Visibility ReadImageVisibility { get; set; }
        Visibility WriteImageVisibility { get; set; }
        Visibility NotSyncImageVisibility { get; set; }
        Visibility NodeVisibility { get; }
        bool IsSelected { get; set; }
        bool IsExpanded { get; set; }
    }
}
