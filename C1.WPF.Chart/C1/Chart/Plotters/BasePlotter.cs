/*
 * Supplies the shared services of chart plotters. These are choosing each series' axes with
 * fallback to the chart's, merging styles with the selection style, finding a clip rectangle among
 * named plot areas, and reading chart options. It also converts data to pixels for cartesian or
 * radar charts, and defers to an animated chart for values and series when one is present.
 * Subclasses override AdjustLimits and PlotSeries, which do nothing here. The stackPos and
 * stackNeg dictionaries keep running stack totals per X value across PlotSeries calls until Clear
 * empties them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SmartAssembly.Attributes;
using System.Windows;

namespace C1.Chart.Plotters
{
    [DoNotObfuscateType]
    internal class BasePlotter : IPlotter
    {
        protected IChart _chart;
        protected DataInfo _dataInfo;

        public BasePlotter(IChart chart, DataInfo dataInfo)
        {
            _chart = chart;
            _dataInfo = dataInfo;
        }

        // returns axis to use for a given series
        protected IAxis GetAxisX(ISeries series)
        {
            return series.AxisX != null ? series.AxisX : _chart.AxisX;
        }

        // returns axis to use for a given series
        protected IAxis GetAxisY(ISeries series)
        {
            return series.AxisY != null ? series.AxisY : _chart.AxisY;
        }

        // returns true if parameter is the selected series
        protected bool IsSelected(ISeries series)
        {
            // Only Series selection mode marks a whole series; in other modes this is always
            // false.
            return _chart.SelectionMode == ChartSelectionMode.Series && series == _chart.SelectedSeries;
        }

        // gets style combining individual series and "selected" styles
        protected _Style GetStyle(ISeries series)
        {
            // Starts from the series' default style and combines the chart's Selected style with
            // it when this series is selected; a missing Selected style leaves it unchanged.
            var style = ((IStyleProvider)series).GetStyle(null);
            if (IsSelected(series))
            {
                var selected = ((IStyleProvider)_chart).GetStyle("Selected");
                if (selected != null)
                    style = selected.Combine(style);
            }
            return style;
        }

        // gets style combining Symbol and Selected styles (selection mode == Point only)
        protected _Style GetSelectedSymStyle(ISeries series)
        {
            _Style style = null;
            // Returns null unless the chart selects points and defines a Selected style. In that
            // case, Selected is combined with the series' Symbol style, which is itself combined
            // with the series' default style.
            if (Chart.SelectionMode == ChartSelectionMode.Point)
            { // selection mode is Point
                var selected = ((IStyleProvider)_chart).GetStyle("Selected");
                if (selected != null)
                    style = selected.Combine(((IStyleProvider)series).GetStyle("Symbol").Combine(((IStyleProvider)series).GetStyle(null)));
            }
            return style;
        }

        // calculate clipping rectangle for specified axes
        protected _Rect GetClipRect(IAxis ax, IAxis ay)
        {
            // Without plot areas the whole plot rectangle is used. Otherwise the area named by the
            // X axis wins, then the one named by the Y axis, then the plot rectangle again.
            var parts = _chart.GetPlotAreas();
            if (parts.Count == 0)
            {
                return _chart.GetPlotRect();
            }

            var area = parts.FirstOrDefault(a => a.Name == ax.PlotAreaName);
            if (area != null)
                return area.Rect;
            area = parts.FirstOrDefault(a => a.Name == ay.PlotAreaName);
            if (area != null)
            {
                var r = area.Rect;
                r.Top--; // allow symbols to be partially outside due to background appearance
                r.Height += 2;
                return r;
            }
            return _chart.GetPlotRect();
        }

        // get optional metrics value
        protected T GetOption<T>(string name)
        {
            // Casts the option directly, so the stored object must be a T; the overload below
            // returns defValue instead when it is not.
            return (T)Chart.GetOption(name);
        }

        // get optional metrics value
        protected T GetOption<T>(string name, T defValue)
        {
            var res = defValue;
            var obj = Chart.GetOption(name);
            if (obj is T)
                res = (T)obj;
            return res;
        }

        //size of symbol for hit tests
        protected double DEFAULT_SYM_SIZE = 10;

        /// <summary>
        /// Chart that uses this plotter
        /// </summary>
        public IChart Chart
        {
            get { return _chart; }
        }

        /// <summary>
        /// Gets a HitTester object associated with plotter's Chart
        /// </summary>
        public HitTester HitTester { get; set; }

        public virtual _Rect AdjustLimits(_Rect plotRect)
        {
            return plotRect;
        }

        public virtual void PlotSeries(IRenderEngine engine, ISeries series)
        {
        }

        /// <summary>
        /// Running stack totals keyed by X value: positive values accumulate in stackPos and
        /// negative ones in stackNeg.
        /// </summary>
        protected Dictionary<double, double> stackPos = new Dictionary<double, double>();
        protected Dictionary<double, double> stackNeg = new Dictionary<double, double>();

        public virtual void Clear()
        {
            stackPos.Clear();
            stackNeg.Clear();
        }

        PlotterFlags _flags;
        public PlotterFlags Flags
        {
            get { return _flags; }
            set { _flags = value; }
        }

        public virtual void AdjustLayout()
        {
        }

        protected object AddTransparency(object fill)
        {
            // A custom palette (metric equal to 1) keeps colors as given. Otherwise int colors get
            // 0.7 opacity while the data has fewer than 1000 points, and other fill objects pass
            // through.
            if (_chart is IMetricProvider && ((IMetricProvider)_chart).GetMetric("CustomPalette") == 1.0)
                return fill;
            if (fill is int && _dataInfo.NPts < 1000)
            {
                fill = RenderUtils.SetOpacity(fill, 0.7);
            }
            return fill;
        }

        // convert data coordinates to render coordinates
        // (except rotated axis that is converted later)
        protected virtual Func<double, double, double> GetConvertFuncX(IAxis ax, IAxis ay)
        {
            // Radar charts map the (x, y) pair through the chart and take the X of the result;
            // cartesian charts convert x on the X axis and ignore y.
            var rc = _chart as IRadarChart;
            if (rc != null)
            {
                return (x, y) => { return rc.Convert(new _Point(x, y)).X; };
            }
            else return (x, y) => { return ax.Convert(x); };
        }

        // convert data coordinates to render coordinates
        // (except rotated axis that is converted later)
        protected virtual Func<double, double, double> GetConvertFuncY(IAxis ax, IAxis ay)
        {
            // Same as GetConvertFuncX for the vertical pixel: radar charts use both inputs, while
            // cartesian charts convert only y on the Y axis.
            var rc = _chart as IRadarChart;
            if (rc != null)
            {
                return (x, y) => { return rc.Convert(new _Point(x, y)).Y; };
            }
            else return (x, y) => { return ay.Convert(y); };
        }

        // transformation helpers
        protected double[] TransformValues(double[] values, AxisType atype, ISeries ser)
        {
            // An animated chart supplies the values to plot; otherwise the same array is returned.
            var ac = Chart as IAnimatedChart;
            if (ac != null)
                return ac.TransformValues(values, atype, ser);
            return values;
        }

        protected bool IsAnimating
        {
            get
            {
                var ac = Chart as IAnimatedChart;
                return ac != null && ac.IsAnimating;
            }
        }

        protected IList<ISeries> GetSeries()
        {
            var ch = Chart as IAnimatedChart;
            // Animated charts provide their own series list, which PlotSeries uses to find a
            // series' index.
            return (ch == null) ? Chart.Series : ch.GetSeries();
        }

        // returns int[2, N] where [0, axisIdx] element contains the number of series using the axis with that index
        protected int[,] SeriesPerAxisCalc(ChartType[] types)
        {
            var axes = _chart.GetAxes();
            var count = new int[2, axes.Count];
            count.Initialize();
            for (var c = 0; c < _chart.Series.Count; c++)
            {
                ISeries ser = _chart.Series[c];
                int ix = -1, iy = -1;
                // A series counts only if its own chart type, or the chart's type when it has
                // none, is in types; every series counts when types is null.
                if ((types == null) || (ser.ChartType.HasValue
                    ? types.Contains(ser.ChartType.Value)
                    : types.Contains(_chart.ChartType)))
                {
                    // A series without its own axis counts toward column 0 for X and column 1 for
                    // Y.
                    if (ser.AxisX == null)
                        count[0, 0]++;
                    else
                    {
                        ix = axes.IndexOf(ser.AxisX);
                        count[0, ix]++;
                    }

                    if (ser.AxisY == null)
                        count[0, 1]++;
                    else
                    {
                        iy = axes.IndexOf(ser.AxisY);
                        count[0, iy]++;
                    }
                }
            }
            return count;
        }

        protected bool IsCustomChartType(ISeries ser)
        {
            // True when a series sets a chart type different from the chart's; AreaPlotter does
            // not stack such series.
            return ser.ChartType.HasValue && ser.ChartType.Value != Chart.ChartType;
        }
    }
}
