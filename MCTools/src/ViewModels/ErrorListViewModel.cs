/*
 * Tracks the configuration messages of one online motion controller for display and exposes how
 * many of them are errors, warnings and infos. The constructor registers UpdateWarningsList as the
 * warnings delegate on the manager's current drive info. When that delegate is called with a
 * controller name, the method looks up the online controller and assigns its config helper's
 * Warnings collection, or null, to WarningMessages. The setter moves the CollectionChanged
 * subscription to the new collection and raises change notifications for the list and all three
 * counts. Any later change inside the collection raises the same notifications. GoToPage navigates
 * to a category page of the current drive and selects its tree node.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using Microsoft.Practices.Prism.Regions;
using CommonServiceLocator;
using Unity;
using MCManager.Models;
using Telerik.Windows.Controls;
using System.Windows;
using System.ComponentModel;
using ResourceNames = MCManager.ResourceNames;

namespace MCTools.ViewModels
{
    public class ErrorListViewModel : ViewModelBase
    {


        #region PrivateFields
        private readonly IRegionManager _regionManager;
        private MCManagerClass _mcManager;
        private ObservableCollection<DriveConfigurationMessage> _driveConfigurationMessages;
        #endregion

        #region Construction
        public ErrorListViewModel()
        {
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            _mcManager = MCManagerClass.Instance;
            _driveConfigurationMessages = null;

            // Until this delegate is first called, WarningMessages stays null and every count
            // reads zero.
            _mcManager.CurrentDriveInfo.WarningsDelegate = new UpdateWarningsDelegate(UpdateWarningsList);

        }
        #endregion

        #region Properties
        public string WarningImage
        {
            get
            {
                // The image file name goes in as the converter parameter, while value, target type
                // and culture are passed as null.
                return (string)MCManager.ResourceNames.ImageConverter.Convert(null, null, "warning_48.png", null);
            }
            
        }

        public ObservableCollection<DriveConfigurationMessage> WarningMessages
        {
            get
            {
                return _driveConfigurationMessages;
            }

            set
            {
                // Unhooking the old collection first stops a collection that is no longer shown
                // from still raising notifications here, and stops its handler list from holding
                // this view model.
                if (_driveConfigurationMessages != null)
                    _driveConfigurationMessages.CollectionChanged -= _driveConfigurationMessages_CollectionChanged;

                _driveConfigurationMessages = value;

                if (_driveConfigurationMessages != null)
                    _driveConfigurationMessages.CollectionChanged += _driveConfigurationMessages_CollectionChanged;

                 // Notifications are raised on every assignment, even when the same collection or
                 // null is set again.
                 UpdateProperties();
            }
        }

        public int NumberOfErrors
        {
            get
            {
                if (_driveConfigurationMessages == null) return 0;
                // Counts are recomputed by scanning the whole collection on each read. For
                // example, 2 errors and 3 warnings give NumberOfErrors 2 and NumberOfWarnings 3. A
                // message with any other severity is counted by none of the three properties.
                return _driveConfigurationMessages.Where(message => message.MessageSeverity == MessageSeverity.Error).Count();
            }
        }
        public int NumberOfWarnings
        {
            get
            {
                if (_driveConfigurationMessages == null) return 0;
                return _driveConfigurationMessages.Where(message => message.MessageSeverity == MessageSeverity.Warning).Count();
            }
        }

        public int NumberOfInfos
        {
            get
            {
                if (_driveConfigurationMessages == null) return 0;
                return _driveConfigurationMessages.Where(message => message.MessageSeverity == MessageSeverity.Info).Count();
            }
        }
        #endregion


        public void UpdateWarningsList(string sControllerName)
        {
            // An unknown or offline name gives null, which clears the list and drops all counts to
            // zero through the setter.
            MotionController mc = _mcManager.getOnlineMCByName(sControllerName);

            if (mc == null)
            {
                WarningMessages = null;
            }
            else
            {
                WarningMessages = mc.ConfigHelper.Warnings;
            }
        }


        #region Public Functions
        internal void GoToPage(Category category)
        {
            NavigationInfo navigationInfo = new NavigationInfo()
            {
                type = MotionControllerType.Online,
                object_id = _mcManager.CurrentDriveInfo.Name,
                page_url = CategoryHelper.GetPageURIFromCategory(category),

            }
            ;
            Tree.Instance.RequestNavigate(navigationInfo);
            // The node path is "Drives/" plus the drive name plus the category's tree suffix. For
            // example, drive "D1" gives "Drives/D1" followed by that suffix.
            Tree.Instance.SelectNode("Drives/" + _mcManager.CurrentDriveInfo.Name + CategoryHelper.GetTreeURIFromCategory(category));
        }
        #endregion

        #region Private Functions
        private void _driveConfigurationMessages_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Adds, removes, replacements and resets all re-raise the four notifications, so bound
            // counts follow the collection's contents.
            UpdateProperties();
        }

        private void UpdateProperties()
        {
            OnPropertyChanged("WarningMessages");
            OnPropertyChanged("NumberOfErrors");
            OnPropertyChanged("NumberOfWarnings");
            OnPropertyChanged("NumberOfInfos");

        }

        #endregion
    }
}
