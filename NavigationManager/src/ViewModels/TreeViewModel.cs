/*
 * Exposes the navigation tree to the tree view and turns its commands into calls on shared
 * singletons. Navigation goes through the Tree model or straight to the main region, disconnect
 * closes an online controller, and read and write act on the parameter category tied to a tree
 * item. Services come from the service locator rather than injection, so the locator must be set
 * up before the first instance is built. Items and ShowAllSettings are not held here but read from
 * Tree.Instance, so every view model over the tree sees the same state.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows;
using System.Windows.Input;

using Telerik.Windows.Controls;

using Microsoft.Practices.Prism.Regions;
using CommonServiceLocator;
using Unity;
using MCManager.Models;
using NavigationManager.ViewModels;


namespace NavigationManager.ViewModels
{
    public class TreeViewModel : ViewModelBase
    {
        private readonly IRegionManager _regionManager;
        private readonly IUnityContainer _container;

        private MCManager.Models.Tree _tree;

        public TreeViewModel()
        {
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            _container = ServiceLocator.Current.GetInstance<IUnityContainer>();
 
            _tree = MCManager.Models.Tree.Instance;

            // Each command passes its parameter to the matching public handler; TreeView also
            // calls these handlers directly from key and menu events.
            TreeNavigationCommand = new DelegateCommand(this.OnTreeNavigate);
            TreeDisconnectDriveCommand = new DelegateCommand(this.OnTreeDisconnectDrive);
            ReadCategoryCommand = new DelegateCommand(this.OnReadCategory);
            WriteCategoryCommand = new DelegateCommand(this.OnWriteCategory);

            // Runs the Tree singleton's handler directly, so this path does not go through the
            // ShowAllSettings setter below or its change notice.
            ShowAllSettingsCommand = new DelegateCommand(MCManager.Models.Tree.Instance.OnShowAllSettings);
        }

        public ObservableCollection<ITreeItem> Items
        {
            get
            {
                return _tree.Items;
            }
        }

        /// <summary>
        /// Proxies the Tree singleton's flag; setting it raises the change notice under this view
        /// model's name so bindings to this model refresh.
        /// </summary>
        public Boolean ShowAllSettings
        {
            get
            {
                return Tree.Instance.ShowAllSettings;
            }
            set
            {
                Tree.Instance.ShowAllSettings = value;
                OnPropertyChanged("ShowAllSettings");
            }
        }

        #region TreeNavigationCommand
        public ICommand TreeNavigationCommand { get; set; }

        /// <summary>
        /// A null argument, as when no node is selected, sends the main region back to StartView;
        /// otherwise the item's NavInfo is passed to Tree for navigation. A non-null argument that
        /// is not an ITreeItem throws InvalidCastException.
        /// </summary>
        public void OnTreeNavigate(object arg)
        {
            if (arg != null)
            {
                ITreeItem treeItem = (ITreeItem)arg;
                Tree.Instance.RequestNavigate(treeItem.NavInfo);
            }
            else
            {
                _regionManager.Regions["MainRegion"].RequestNavigate("StartView");
            }
        }
        #endregion //TreeNavigationCommand

        #region TreeDisconnectDrive
        public ICommand TreeDisconnectDriveCommand { get; set; }

        /// <summary>
        /// Acts only on a MotionController argument: it closes that controller's online connection
        /// and then shows OnlineStartView in the main region. Any other argument, including null,
        /// is ignored.
        /// </summary>
        public void OnTreeDisconnectDrive(object arg)
        {
            if (arg != null)
            {
                if (arg is MotionController)
                {
                    MotionController motionController = (MotionController)arg;
                    MCManagerClass.Instance.closeController(motionController.OnlineInfo, MotionControllerType.Online);
                    _regionManager.Regions["MainRegion"].RequestNavigate("OnlineStartView");
                }
            }
        }
        #endregion //TreeDisconnectDrive

        #region WriteCategory
        public ICommand WriteCategoryCommand { get; set; }

        /// <summary>
        /// Looks the controller up by NavInfo.object_id in the online or offline list according to
        /// NavInfo.type, so any type other than Online is searched as offline. Nothing happens when
        /// no controller matches or the item has no associated category.
        /// </summary>
        public void OnWriteCategory(object arg)
        {
            if ((arg != null) && (arg is ITreeItem))
            {
                ITreeItem treeItem = (ITreeItem)arg;
                MotionController motionController = null;
                if (treeItem.NavInfo.type == MotionControllerType.Online)
                {
                    motionController = MCManagerClass.Instance.getOnlineMCByName(treeItem.NavInfo.object_id);
                }
                else
                {
                    motionController = MCManagerClass.Instance.getOfflineMCByName(treeItem.NavInfo.object_id);
                }

                if (motionController != null)
                {
                    if (treeItem.AssociatedCategory != null)
                    {
                        CategoryHelper.WriteParametersOfCategory(treeItem.AssociatedCategory.Value, motionController, false, true, true, CategoryHelper.GetFriendlyCategoryInfo(treeItem.AssociatedCategory.Value, motionController, true));
                        // Refreshes the out-of-sync markers of every category after the write,
                        // as it also writes the objects the category's models bind in others.
                        CategoryHelper.UpdateNodeNotSyncImageVisibilityFromAllCategories(motionController);
                    }
               }
            }

        }
        #endregion //WriteCategory

        #region ReadCategory
        public ICommand ReadCategoryCommand { get; set; }

        /// <summary>
        /// Uses the same controller lookup as OnWriteCategory, then reads the category's parameters
        /// and refreshes the out-of-sync markers across all categories. Nothing happens when no
        /// controller matches or the item has no category.
        /// </summary>
        public void OnReadCategory(object arg)
        {
            if ((arg != null) && (arg is ITreeItem))
            {
                ITreeItem treeItem = (ITreeItem)arg;
                MotionController motionController = null;
                if (treeItem.NavInfo.type == MotionControllerType.Online)
                {
                    motionController = MCManagerClass.Instance.getOnlineMCByName(treeItem.NavInfo.object_id);
                }
                else
                {
                    motionController = MCManagerClass.Instance.getOfflineMCByName(treeItem.NavInfo.object_id);
                }

                if (motionController != null)
                {
                    if (treeItem.AssociatedCategory != null)
                    {
                        CategoryHelper.ReadParametersFromCategory(treeItem.AssociatedCategory.Value, motionController);
                        CategoryHelper.UpdateNodeNotSyncImageVisibilityFromAllCategories(motionController);
                    }
                }
            }

        }
        #endregion //ReadCategory

        /// <summary>
        /// TreeView uses this to fill its tree control; it returns the same collection as Items,
        /// the Tree singleton's live list.
        /// </summary>
        public ObservableCollection<ITreeItem> getItems()
        {
            return this.Items;
        }

        #region ShowAllSettingsCommand
        public ICommand ShowAllSettingsCommand { get; set; }
        #endregion //ShowAllSettingsCommand
    }
}
