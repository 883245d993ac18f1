/*
 * Code-behind for a status user control whose constructor only loads its XAML content; it adds no
 * logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using MCTools.ViewModels;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;

namespace MCTools.Views {
    public partial class MotionStatusView : UserControl {
        #region Constructors

        public MotionStatusView() {
            InitializeComponent();
        }

        #endregion Constructors
    }
}
