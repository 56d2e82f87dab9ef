// Stand-in for the LiveCharts.Geared library, which no package registry here serves. It holds only
// the members BatteryStudio calls; a GLineSeries is drawn by the LiveCharts.Wpf stand-in's chart.
using System.Windows;
using System.Windows.Media;
using LiveCharts.Wpf;

namespace LiveCharts.Geared
{
    public enum Quality { Low, Medium, High, Highest }

    /// <summary>Chart values; the quality is only kept.</summary>
    public class GearedValues<T> : ChartValues<T>
    {
        public Quality Quality { get; private set; }

        public GearedValues<T> WithQuality(Quality quality)
        {
            Quality = quality;
            return this;
        }
    }

    public class GLineSeries : Series
    {
        public Geometry PointGeometry { get; set; }

        public Brush Fill { get; set; }
    }
}
