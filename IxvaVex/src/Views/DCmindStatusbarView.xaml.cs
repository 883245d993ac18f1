/*
 * Shows the shared MCManager.Models.Statusbar.Instance by making it the data context on
 * construction.
 */
using System.Windows.Controls;
using MCLIB_NET;

namespace IxvaVex.Views
{
    public partial class DCmindStatusbarView : UserControl
    {
        public DCmindStatusbarView()
        {
            InitializeComponent();

            this.DataContext = MCManager.Models.Statusbar.Instance;
        }
    }
}
