/*
 * Code-behind for a chart user control that loads its XAML and sets
 * MotionChartUtilities.HidesAnnotationsOnMouseLeave to true each time one is constructed.
 */
using System.Windows;
using System.Windows.Controls;
using MCManager.Models;
using MCTools.Models;
using MCTools.ViewModels;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;

namespace MCTools.Views {
    /// <summary>
    /// UserControl for MotionChart.
    /// </summary>
    public partial class MotionChartView : UserControl {
        #region Constructors

        public MotionChartView() {
            InitializeComponent();
            MotionChartUtilities.HidesAnnotationsOnMouseLeave = true;
        }

        #endregion Constructors
    }
}
