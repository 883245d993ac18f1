// Stand-in for the Telerik WPF ChartView logarithmic axis: the stand-in chart draws it as a linear axis with its
// limits.
namespace Telerik.Windows.Controls.ChartView
{
    public class LogarithmicAxis : LinearAxis
    {
    }
}
