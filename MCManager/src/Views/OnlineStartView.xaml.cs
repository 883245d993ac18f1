using System.Windows.Controls;
using MCManager.ViewModels;

namespace MCManager.Views
{
    /// <summary>
    /// The page shown after a drive is disconnected.
    /// </summary>
    public partial class OnlineStartView : UserControl
    {
        public OnlineStartView()
        {
            InitializeComponent();
            DataContext = new StartViewModel();
        }
    }
}
