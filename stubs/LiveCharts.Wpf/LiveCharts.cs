// Stand-in for the LiveCharts WPF charting library, which no package registry here serves.
// It holds only the members BatteryStudio calls; a chart draws each series as one plain polyline
// scaled to the control, and nothing else (no axes, labels, legends, zoom or animation).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using LiveCharts.Configurations;
using LiveCharts.Defaults;

namespace LiveCharts
{
    /// <summary>Values of a series; the chart redraws when they change.</summary>
    public class ChartValues<T> : ObservableCollection<T>
    {
    }

    public enum SeriesOrientation { Horizontal, Vertical, All }

    public enum ZoomingOptions { None, X, Y, Xy }

    /// <summary>Global point mappers, by point type.</summary>
    public static class Charting
    {
        internal static readonly Dictionary<Type, object> Mappers = new Dictionary<Type, object>();

        /// <summary>
        /// The orientation argument is ignored, and a later call for the same point type replaces
        /// the earlier mapper. In LiveCharts, the orientation decides which series orientations the
        /// mapper serves.
        /// </summary>
        public static void For<T>(CartesianMapper<T> mapper, SeriesOrientation orientation = SeriesOrientation.All)
        {
            Mappers[typeof(T)] = mapper;
        }

        /// <summary>X and Y of one value: a registered mapper, a DateTimePoint's ticks and value, else index and value.</summary>
        internal static Point Map(object value, int index)
        {
            object mapper;
            if (value != null && Mappers.TryGetValue(value.GetType(), out mapper))
                return ((IPointMapper)mapper).Map(value);
            DateTimePoint point = value as DateTimePoint;
            if (point != null)
                return new Point(point.DateTime.Ticks, point.Value);
            return new Point(index, Convert.ToDouble(value));
        }
    }
}

namespace LiveCharts.Defaults
{
    public class DateTimePoint
    {
        public DateTimePoint()
        {
        }

        public DateTimePoint(DateTime dateTime, double value)
        {
            DateTime = dateTime;
            Value = value;
        }

        public DateTime DateTime { get; set; }

        public double Value { get; set; }
    }
}

namespace LiveCharts.Configurations
{
    internal interface IPointMapper
    {
        Point Map(object value);
    }

    public class CartesianMapper<T> : IPointMapper
    {
        private Func<T, double> x = v => 0;
        private Func<T, double> y = v => 0;

        public CartesianMapper<T> X(Func<T, double> selector)
        {
            x = selector;
            return this;
        }

        public CartesianMapper<T> Y(Func<T, double> selector)
        {
            y = selector;
            return this;
        }

        Point IPointMapper.Map(object value)
        {
            return new Point(x((T)value), y((T)value));
        }
    }

    public static class Mappers
    {
        public static CartesianMapper<T> Xy<T>()
        {
            return new CartesianMapper<T>();
        }
    }
}

namespace LiveCharts.Wpf
{
    public class Axis : FrameworkElement
    {
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue", typeof(double), typeof(Axis), new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.AffectsRender, Redraw));
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(double), typeof(Axis), new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.AffectsRender, Redraw));
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(Axis));
        public static readonly DependencyProperty LabelFormatterProperty = DependencyProperty.Register("LabelFormatter", typeof(Func<double, string>), typeof(Axis));

        public double MinValue { get { return (double)GetValue(MinValueProperty); } set { SetValue(MinValueProperty, value); } }
        public double MaxValue { get { return (double)GetValue(MaxValueProperty); } set { SetValue(MaxValueProperty, value); } }
        public string Title { get { return (string)GetValue(TitleProperty); } set { SetValue(TitleProperty, value); } }
        public Func<double, string> LabelFormatter { get { return (Func<double, string>)GetValue(LabelFormatterProperty); } set { SetValue(LabelFormatterProperty, value); } }

        internal static void Redraw(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement chart = LogicalTreeHelper.GetParent(d) as UIElement;
            if (chart != null)
                chart.InvalidateVisual();
        }
    }

    /// <summary>A series: its title and values.</summary>
    public abstract class Series : FrameworkElement
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(Series));
        public static readonly DependencyProperty ValuesProperty = DependencyProperty.Register("Values", typeof(IEnumerable), typeof(Series), new PropertyMetadata(null, ValuesChanged));

        public string Title { get { return (string)GetValue(TitleProperty); } set { SetValue(TitleProperty, value); } }
        public IEnumerable Values { get { return (IEnumerable)GetValue(ValuesProperty); } set { SetValue(ValuesProperty, value); } }

        private static void ValuesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Series series = (Series)d;
            if (e.OldValue is INotifyCollectionChanged)
                ((INotifyCollectionChanged)e.OldValue).CollectionChanged -= series.OnValuesChanged;
            if (e.NewValue is INotifyCollectionChanged)
                ((INotifyCollectionChanged)e.NewValue).CollectionChanged += series.OnValuesChanged;
            series.OnValuesChanged(null, null);
        }

        private void OnValuesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Axis.Redraw(this, new DependencyPropertyChangedEventArgs());
        }
    }

    public class CartesianChart : FrameworkElement
    {
        private static readonly Brush[] strokes = { Brushes.SteelBlue, Brushes.OrangeRed, Brushes.SeaGreen, Brushes.Purple };

        public List<Axis> AxisX { get; } = new List<Axis>();
        public List<Axis> AxisY { get; } = new List<Axis>();
        public List<Series> Series { get; } = new List<Series>();
        public ZoomingOptions Zoom { get; set; }
        public bool DisableAnimations { get; set; }
        public bool Hoverable { get; set; }

        protected override IEnumerator LogicalChildren
        {
            get { return AxisX.Cast<object>().Concat(AxisY).Concat(Series).GetEnumerator(); }
        }

        protected override void OnInitialized(EventArgs e)
        {
            // Axes and series are logical children, so their bindings see the chart's DataContext.
            foreach (FrameworkElement child in AxisX.Cast<FrameworkElement>().Concat(AxisY).Concat(Series))
                AddLogicalChild(child);
            base.OnInitialized(e);
        }

        protected override void OnRender(DrawingContext dc)
        {
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));
            for (int s = 0; s < Series.Count; s++)
            {
                if (Series[s].Values == null)
                    continue;
                List<Point> points = Series[s].Values.Cast<object>().Select(Charting.Map).ToList();
                if (points.Count < 2)
                    continue;
                // Each series is scaled to its own X range, and only the limits of the first X
                // axis are applied. In LiveCharts, all series on one axis share that axis's range.
                double minX = Limit(AxisX, true, points.Min(p => p.X)), maxX = Limit(AxisX, false, points.Max(p => p.X));
                // The Y range always comes from the series' own data, because AxisY MinValue and
                // MaxValue are never read here. In LiveCharts, those values fix the Y axis range.
                double minY = points.Min(p => p.Y), maxY = points.Max(p => p.Y);
                double spanX = maxX > minX ? maxX - minX : 1, spanY = maxY > minY ? maxY - minY : 1;
                StreamGeometry line = new StreamGeometry();
                using (StreamGeometryContext ctx = line.Open())
                {
                    ctx.BeginFigure(Scale(points[0], minX, spanX, minY, spanY), false, false);
                    ctx.PolyLineTo(points.Skip(1).Select(p => Scale(p, minX, spanX, minY, spanY)).ToList(), true, false);
                }
                dc.PushClip(new RectangleGeometry(new Rect(RenderSize)));
                dc.DrawGeometry(null, new Pen(strokes[s % strokes.Length], 1), line);
                dc.Pop();
            }
        }

        private static double Limit(List<Axis> axes, bool min, double fallback)
        {
            double value = axes.Count == 0 ? double.NaN : (min ? axes[0].MinValue : axes[0].MaxValue);
            return double.IsNaN(value) ? fallback : value;
        }

        private Point Scale(Point p, double minX, double spanX, double minY, double spanY)
        {
            return new Point((p.X - minX) / spanX * ActualWidth, ActualHeight - (p.Y - minY) / spanY * ActualHeight);
        }
    }
}
