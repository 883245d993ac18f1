using System.Windows;
using Microsoft.Practices.Prism.Regions;
using CommonServiceLocator;
using Telerik.Windows.Controls;
using MCManager;
using MCManager.ResourceNames;
using MCManager.Models;

namespace MCSettings.ViewModels
{
    /// <summary>
    /// The SSI absolute encoder page of one drive. Like the other sensor pages it takes the
    /// category's settings from the drive objects when shown and puts them back when left; the
    /// drive objects of the category are those the catalog gives it.
    /// </summary>
    public class SensorAbsoluteEncoderViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        private readonly IRegionManager _regionManager;
        private MotionController _myMC;

        public SensorAbsoluteEncoderViewModel()
        {
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
        }

        public Visibility AreSectionLinksAvailable
        {
            get { return DocumentationLinks.AreSectionLinksAvailable ? Visibility.Visible : Visibility.Collapsed; }
        }

        public string HeaderImage
        {
            get { return (string)ImageConverter.Convert(null, null, "encoder_digital_48.png", null); }
        }

        public string InfoImage
        {
            get { return (string)ImageConverter.Convert(null, null, "info_32.png", null); }
        }

        /// <summary>
        /// The category's settings as edited ("object name: value" each).
        /// </summary>
        public string AbsoluteEncoderResume
        {
            get { return _myMC == null ? string.Empty : CategoryHelper.GetResumeCategoryInfo(Category.SSIAbsoluteEncoder, _myMC); }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (navigationContext.Parameters["ID"] != null)
            {
                string s = navigationContext.Parameters["ID"];
                MCManagerClass.Instance.CurrentDriveInfo.Name = s;
                _myMC = MCManagerClass.Instance.getOnlineMCByName(s);

                Toolbar.Instance.AfterReadParametersDelegate = AfterReadWriteParameters;
                Toolbar.Instance.AfterWriteParametersDelegate = AfterReadWriteParameters;
                CategoryHelper.UpdateModelsFromDictionaryFromCategory(Category.SSIAbsoluteEncoder, _myMC);

                AfterReadWriteParameters();
            }
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            if (_myMC != null && !_myMC.ConnectionLost)
            {
                CategoryHelper.UpdateDictionaryFromApplicationModelFromCategory(Category.SSIAbsoluteEncoder, _myMC);
                Tree.Instance.UpdateNodeNotSyncImageVisibility(CategoryHelper.GetNodeCategoryPath(Category.SSIAbsoluteEncoder, _myMC), _myMC);
            }
            Toolbar.Instance.AfterReadParametersDelegate = null;
            Toolbar.Instance.AfterWriteParametersDelegate = null;
        }

        public bool KeepAlive
        {
            get { return false; }
        }

        private void AfterReadWriteParameters()
        {
            OnPropertyChanged("AbsoluteEncoderResume");
        }
    }
}
