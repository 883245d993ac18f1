namespace MCManager.Models.Chart
{
    /// <summary>
    /// One (x, y) point of a chart series.
    /// </summary>
    public class ChartPoint
    {
        public ChartPoint(double dX, double dY)
        {
            XValue = dX;
            YValue = dY;
        }

        public double? XValue { get; set; }
        public double? YValue { get; set; }
    }
}
