/*
 * Model for a live chart that keeps about the last two minutes of readings. UpdateChart appends a
 * value stamped with the current time, slides the axis window to run from two minutes before to
 * one second after that time, and drops the oldest point beyond 120. The constructor also
 * registers a global LiveCharts mapping for DateTimePoint, with X as ticks and Y as value, which
 * applies to every chart plotting that type in the process. GetInstance returns one shared
 * instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using LiveCharts;
using LiveCharts.Wpf;
using LiveCharts.Defaults;
using LiveCharts.Configurations;
using System.Windows;

namespace BatteryStudio
{
    class CBMSRecordChart : INotifyPropertyChanged
    {
        #region Singleton
        /// <summary>
        /// Created on first use by GetInstance under locker, using the same double-checked pattern
        /// as CBMSDataAnalysis.
        /// </summary>
        private static CBMSRecordChart recordChartInstance = null;
        private static readonly object locker = new object();

        #endregion

        private double _axisMax;
        private double _axisMin;

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }

        protected virtual void SetProperty<T>(ref T item, T value, string VarName)
        {
            if (!EqualityComparer<T>.Default.Equals(item, value))
            {
                item = value;
                OnPropertyChanged(new PropertyChangedEventArgs(VarName));
            }
        }

        /// <summary>
        /// 单例模式CBMSRecordChart对象
        /// </summary>
        /// <returns></returns>
        public static CBMSRecordChart GetInstance()
        {
            if (recordChartInstance == null)
            {
                lock (locker)
                {
                    if (recordChartInstance == null)
                    {
                        recordChartInstance = new CBMSRecordChart();
                    }
                    return recordChartInstance;
                }
            }
            return recordChartInstance;
        }

        public CBMSRecordChart()
        {
            var dayConfig = Mappers.Xy<DateTimePoint>().X(model => model.DateTime.Ticks).Y(model => model.Value);
            // Charting.For sets the default mapper for DateTimePoint application-wide, so each
            // construction re-registers the same global configuration.
            Charting.For<DateTimePoint>(dayConfig, SeriesOrientation.All);

            ChartValues = new ChartValues<DateTimePoint> { };
            DateTimeFormatter = value => new DateTime((long)value).ToString("HH:mm:ss");
            // 10 s is 100,000,000 ticks between axis labels, and AxisUnit of 500 ms is 5,000,000
            // ticks.
            AxisStep = TimeSpan.FromSeconds(10).Ticks;
            AxisUnit = 500 * TimeSpan.TicksPerMillisecond;
        }

        public ChartValues<DateTimePoint> ChartValues { get; set; }
        public Func<double, string> DateTimeFormatter { get; set; }
        public double AxisStep { get; set; }
        public double AxisUnit { get; set; }
        public double AxisMax
        {
            get { return _axisMax; }
            set
            {
                SetProperty(ref _axisMax, value, "AxisMax");
            }
        }
        public double AxisMin
        {
            get { return _axisMin; }
            set
            {
                SetProperty(ref _axisMin, value, "AxisMin");
            }
        }

        /// <summary>
        /// Starts as the literal text "null", not a null reference.
        /// </summary>
        private string strTitle = "null";
        public string StrTitle
        {
            get { return strTitle; }
            set { SetProperty(ref strTitle, value, "StrTitle"); }
        }

        public void UpdateChart(double value)
        {
            var now = DateTime.Now;

            ChartValues.Add(new DateTimePoint
            {
                DateTime = now,
                Value = value
            });
            // The axis limits move before trimming, so the new point is always inside the visible
            // window.
            this.SetAxisLimits(now);

            // Keeps at most 120 points. At one update per second, that matches the two-minute axis
            // window.
            if (ChartValues.Count > 120) ChartValues.RemoveAt(0);
        }

        public void SetAxisLimits(DateTime now)
        {
            // Example: an update at 12:00:00 shows the range 11:58:00 to 12:00:01, and the extra
            // second leaves room to the right of the newest point.
            AxisMax = now.Ticks + TimeSpan.FromSeconds(1).Ticks;
            AxisMin = now.Ticks - TimeSpan.FromMinutes(2).Ticks;
        }
    }
}
