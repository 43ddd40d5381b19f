using System;
using SmartAssembly.Attributes;

namespace C1.Chart
{
    /// <summary>
    /// Contains result of hit-testing operation represented by <see cref="ChartHitTester.HitTest(Point,double)"/> method.
    /// </summary>
    [DoNotObfuscateType]
    public class HitTestInfo
    {
        private IChartBase _chart;
        private _Point _pt;
        private ISeries _series;
        private int _pointIndex;
        private ChartElement _chartElement = ChartElement.None;
        private double _dist;
        private object _item;
        private object _x;
        private string __xfmt;
        private object _y;
        private string __yfmt;
        private DataPoint _dataPoint;
        /// <summary>
        /// Group of the hit slice on a multi-group pie; SetData sets it.
        /// </summary>
        private int _igr;

        /// <summary>
        /// PointIndex -1 means no data point was hit. Distance stays NaN until a hit test sets it.
        /// </summary>
        internal HitTestInfo(IChartBase chart, _Point point, ChartElement element = ChartElement.None)
        {
            _chart = chart;
            _pt = point;
            _chartElement = element;
            _pointIndex = -1;
            _dist = double.NaN;
        }

        #region object model

        /// <summary>
        /// Gets the chart containing this item, if any.
        /// </summary>
        internal IChartBase Chart
        {
            get { return _chart; }
        }

        /// <summary>
        /// Gets the point, in relative to the chart control, that was hit-tested.
        /// </summary>
        private _Point Point
        {
            get { return _pt; }
        }

        /// <summary>
        /// Gets the series that was hit-tested, or null value if there is none.
        /// </summary>
        public ISeries Series
        {
            get { return _series; }
        }

        /// <summary>
        /// Gets the index of the data point in the series that was hit-tested.
        /// </summary>
        public int PointIndex
        {
            get { return _pointIndex; }
        }

        /// <summary>
        /// Gets a value indicating which part of the chart was hit-tested.
        /// </summary>
        public ChartElement ChartElement
        {
            get { return _chartElement; }
            internal set { _chartElement = value; }
        }

        /// <summary>
        /// Gets the distance from the hitting point to the closest data point.
        /// </summary>
        public double Distance
        {
            get { return _dist; }
            internal set { _dist = value; }
        }

        /// <summary>
        /// Gets the item associated with the point that was hit-tested.
        /// </summary>
        public object Item
        {
            get
            {
                // The item is cached only when non-null, so a miss is looked up again on each
                // read. Series takes precedence over the pie chart.
                if (_item == null)
                {
                    if (PointIndex >= 0)
                    {
                        if (Series != null)
                            _item = Series.GetItem(PointIndex);
                        else if (_chart is IPieChart)
                            _item = ((IPieChart)_chart).GetItem(PointIndex);
                    }
                }
                return _item;
            }
            internal set
            {
                _item = value;
            }
        }

        /// <summary>
        /// Gets the X value at the point that was hit-tested.
        /// </summary>
        public object X
        {
            get
            {
                // Values index 1 is X and index 0 is Y, matching _getValue. A null result is not
                // cached and is recomputed on each read.
                if (_x == null)
                    _x = _getValue(1, false);
                return _x;
            }
        }

        /// <summary>
        /// Gets the Y value at the point that was hit-tested.
        /// </summary>
        public object Y
        {
            get
            {
                if (_y == null)
                    _y = _getValue(0, false);
                return _y;
            }
            internal set
            {
                _y = value;
            }
        }

        /// <summary>
        /// Returns a <see cref="string"/> that is a copy of the input <see cref="string"/> with the following keywords replaced:
        /// "@x" by a string representation of the <see cref="X"/> property,
        /// "@y" by a string representation of the <see cref="Y"/> property,
        /// "@name" by the name of the item associated with the hit point,
        /// "@value" by the value of the item associated with the hit point,
        /// "@y0" and "@y1" by the corresponding Low and High data values for whisker charts.
        /// </summary>
        /// <param name="s">A <see cref="string"/> that contains keywords and formatting codes to replace.</param>
        /// <returns>A copy of the input <see cref="string"/> with the keywords and formatting codes being replaced by the corresponding text representations.</returns>
        public string Format(string s)
        {
            var keywords = new Keywords(this);
            return keywords.Replace(s);
        }


        /// <summary>
        ///  Gets the axis associated with the data point. 
        /// </summary>
        public IAxis Axis { get; internal set; }

        #endregion object model

        #region implementation
        /// <summary>
        /// Holds the axis-formatted string. It is typed as object but only ever holds a string or
        /// null.
        /// </summary>
        internal object _xfmt
        {
            get
            {
                if (__xfmt == null)
                {
                    var v = _getValue(1, true);
                    if (v != null)
                        __xfmt = v.ToString();
                }
                return __xfmt;
            }
        }
        internal object _yfmt
        {
            get
            {
                if (__yfmt == null)
                {
                    var v = _getValue(0, true);
                    if (v != null)
                        __yfmt = v.ToString();
                }
                return __yfmt;
            }
            set
            {
                // Non-string values are stored as null, so the next read recomputes the formatted
                // value.
                __yfmt = value as string;
            }
        }

        internal DataPoint DataPoint
        {
            get { return _dataPoint; }
        }

        internal void SetData(ISeries series, int pi = -1)
        {
            _series = series;

            var multiPie = RenderUtils.AsMultiPie(_chart);
            // For a pie with several groups, the incoming index runs over all groups: group = pi /
            // n and point = pi % n, where n is the length of group 0. Example: n = 5 and pi = 12
            // give group 2, point 2; the default pi = -1 gives group 0, point -1. All groups are
            // taken to have the length of group 0.
            if (multiPie != null && multiPie.NGroups > 1)
            {
                var grpLength = multiPie.GetValues(0);
                if (grpLength != null)
                {
                    var n = grpLength.Length;
                    if (n > 0)
                    {
                        GroupIndex = pi / n;
                        pi %= n;
                    }
                }
            }

            _pointIndex = pi;
        }

        internal void SetDataPoint(DataPoint dataPoint)
        {
            _dataPoint = dataPoint;

            // An out-of-range series index leaves the series as set before. A null data point only
            // clears DataPoint.
            if (dataPoint != null)
            {
                _pointIndex = dataPoint.PointIndex;

                var chart = _chart as IChart;
                if (chart != null)
                {
                    var idx = dataPoint.SeriesIndex;
                    if (idx >= 0 && idx < chart.Series.Count)
                        _series = chart.Series[idx];
                }
            }
        }

        private object _getValue(int index, bool formatted)
        {
            double? d = null;
            var pie = _chart as IPieChart;
            // Pie values are returned raw even when formatted is true, so no axis formatting
            // applies.
            if (pie != null)
            {
                var multiPie = RenderUtils.AsMultiPie(_chart);
                if (multiPie != null)
                {
                    object v = null;
                    var pieValuesGrp = multiPie.GetValues(GroupIndex);
                    if (pieValuesGrp != null && PointIndex >= 0 && PointIndex < pieValuesGrp.Length)
                        v = pieValuesGrp[PointIndex];
                    return v;
                }
                else
                {
                    var pieValues = pie.GetValues();
                    if (pieValues != null && PointIndex >= 0 && PointIndex < pieValues.Length)
                        return pieValues[PointIndex];
                    return null;
                }
            }


            var chart = _chart as IChart;
            object v2 = null;
            double? v3ov = null;

            if (chart != null)
            {
                var pi = PointIndex;
                var rotated = chart.IsRotated();

                if (Series != null && pi >= 0)
                {
                    var vv = Series.GetValues(index);
                    var dt = Series.GetDataType(index);
                    // A point index past the end of the values leaves Y null, while X falls back
                    // to the chart's X items below.
                    if (vv != null && PointIndex < vv.Length)
                    {
                        d = vv[PointIndex];
                        v3ov = d;
                        // Unformatted dates become DateTime. Formatted ones stay double so the
                        // axis can format them.
                        if (dt == DataType.Date && !formatted)
                            v2 = DataUtils.FromOADate(d.Value);
                        else if (Series is IBoxWhisker && double.IsNaN(d.Value))
                        {
                            // A NaN box-whisker value gives null and skips formatting.
                            v3ov = null;
                        }
                        else
                            v2 = d;
                    }
                    else if (index == 1)
                    {
                        // ok with null values...
                        var xx = chart.GetXItems();
                        // Box-whisker series keep nine values per category, so the X item is
                        // PointIndex / 9; for example, PointIndex 20 maps to X item 2.
                        var i = Series is IBoxWhisker ? (int)(PointIndex / 9) : PointIndex;
                        if (xx != null && i < xx.Count)
                            v2 = xx[i];
                    }
                }

                // Formatting replaces the raw value with the axis string, dates included. When
                // v3ov is null, as with X taken from the X items or a NaN whisker, the raw value
                // stays.
                if (v3ov.HasValue && formatted)
                {
                    // A rotated chart swaps axes: Y values are formatted by AxisX and X values by
                    // AxisY.
                    if (rotated)
                    {
                        if (index == 0)
                            v2 = chart.AxisX.FormatValue(v3ov.Value);
                        else if (index == 1)
                            v2 = chart.AxisY.FormatValue(v3ov.Value);
                    }
                    else
                    {
                        if (index == 0)
                            v2 = chart.AxisY.FormatValue(v3ov.Value);
                        else if (index == 1)
                            v2 = chart.AxisX.FormatValue(v3ov.Value);
                    }
                }
            }

            return v2;
        }

        /// <summary>
        /// Gets the group index of the data point in series that was hit-tested.
        /// </summary>
        internal int GroupIndex
        {
            get { return _igr; }
            set { _igr = value; }
        }

        #endregion implementation
    }
}
