/*
 * Holds an image path for a window to bind to; the constructor sets SourceImage, and each
 * assignment raises a change notification so the bound view updates.
 */
namespace MCSettings.ViewModels
{
    using Telerik.Windows.Controls;

    public class ImageWindowViewModel : ViewModelBase
    {
        public ImageWindowViewModel(string sImagePath)
        {
            this.SourceImage = sImagePath;
        }

        private string _sImagePath;

        public string SourceImage
        {
            get { return this._sImagePath; }
            set
            {
                this._sImagePath = value;
                OnPropertyChanged("SourceImage");
            }
        }
    }
}
