/*
 * Code-behind for the navigation tree. It creates its own TreeViewModel, fills the tree control
 * from the model's shared item list, and forwards keyboard, mouse and context-menu events to the
 * view model or the Tree singleton. Hovering a node that has a parameter category shows that
 * node's read and write buttons.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Unity;
using Microsoft.Practices.Prism.Regions;
using NavigationManager.ViewModels;

using MCManager.Models;

namespace NavigationManager.Views
{
    /// <summary>
    /// Interaction logic for TreeView.xaml
    /// </summary>
    public partial class TreeView : UserControl
    {
        TreeViewModel vm;
        public TreeView(IUnityContainer container, IRegionManager regionManager)
        {
            InitializeComponent();

            // The view model must exist before loadItems, which reads its items.
            if(vm == null) vm = new TreeViewModel();
            DataContext = vm;

            loadItems();
        }

        public void loadItems()
        {
            radTreeView.ItemsSource = vm.getItems();
        }

        private void radTreeView_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter navigates to the selected node; with no selection SelectedItem is null,
                // which sends the main region to StartView.
                vm.OnTreeNavigate(radTreeView.SelectedItem);
            }
        }

        /// <summary>
        /// Handles moves over a Grid or a RadTreeViewItem whose DataContext is an ITreeItem. For a
        /// node with a category, all read and write buttons are hidden first so only the hovered
        /// node shows them. Marking the event handled keeps the bubbling move from reaching
        /// handlers further up.
        /// </summary>
        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            ITreeItem item = null;
            if (sender is Grid && ((Grid)sender).DataContext != null && ((Grid)sender).DataContext is ITreeItem)
            {
                item = ((Grid)sender).DataContext as ITreeItem;
            }
            else if (sender is RadTreeViewItem && ((RadTreeViewItem)sender).DataContext != null && ((RadTreeViewItem)sender).DataContext is ITreeItem)
            {
                item = ((RadTreeViewItem)sender).DataContext as ITreeItem;
            }
            if (item != null)
            {
                if (item.AssociatedCategory != null)
                {
                    Tree.Instance.HideAllReadWriteButtons();
                    item.ReadImageVisibility = Visibility.Visible;
                    item.WriteImageVisibility = Visibility.Visible;
                    e.Handled = true;
                }
            }
        }

        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            Tree.Instance.HideAllReadWriteButtons();
        }

        /// <summary>
        /// The menu opens only for a node whose CommandParameter is a MotionController; setting
        /// Handled keeps it closed for any other node or for a click outside a node.
        /// </summary>
        private void contextMenu_Opening(object sender, RadRoutedEventArgs e)
        {
            RadTreeViewItem item = contextMenu.GetClickedElement<RadTreeViewItem>();
            if (item != null && item.CommandParameter != null)
            {
                e.Handled = !(item.CommandParameter is MotionController);
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Finds the node the context menu was opened on and disconnects it only if it holds a
        /// MotionController, repeating the checks from contextMenu_Opening for the click itself.
        /// </summary>
        private void RadMenuItem_Click(object sender, RadRoutedEventArgs e)
        {
            if (sender != null && sender is RadMenuItem)
            {
                RadMenuItem menuItem = (RadMenuItem)sender;
                if ((menuItem != null) && (menuItem.Menu != null) && (menuItem.Menu is RadContextMenu))
                {
                    RadTreeViewItem item = ((RadContextMenu)(menuItem.Menu)).GetClickedElement<RadTreeViewItem>();
                    if ((item != null) && (item.CommandParameter is MotionController))
                    {
                        vm.OnTreeDisconnectDrive(item.CommandParameter);
                    }
                }
            }

        }

    }
}
