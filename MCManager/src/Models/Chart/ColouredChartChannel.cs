using System.Windows.Media;
using Telerik.Windows.Data;

namespace MCManager.Models.Chart
{
    /// <summary>
    /// One series of a chart with the brush it is drawn with.
    /// </summary>
    public class ColouredChartChannel
    {
        public ColouredChartChannel(Brush channelBrush)
        {
            ChannelBrush = channelBrush;
            ChartPoints = new RadObservableCollection<ChartPoint>();
        }

        public Brush ChannelBrush { get; set; }
        public RadObservableCollection<ChartPoint> ChartPoints { get; set; }
    }
}
