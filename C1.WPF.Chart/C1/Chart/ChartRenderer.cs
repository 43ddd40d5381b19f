/*
 * Draws a whole chart into a render engine and later answers hit tests against what was drawn.
 * RenderChart runs one pass: it reads the chart's x items, analyses the series into the shared
 * DataInfo, widens the data bounds through the plotters and pushes the limits into the axes. It
 * then lays out titles, legend, axes and the plot area, either as a single area or as a grid of
 * plot areas. Finally it draws axes, series, data labels and legend in that order. Plotters are
 * created on first use and shared by all series, and GetPlotter rewrites their Flags on every
 * lookup, so the flags in force are those of the latest lookup. The plot rectangle, largest symbol
 * size and hit tester filled during a render are what HitTest reads, so hit testing reflects the
 * most recent render.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using C1.Chart.Plotters;
using C1.Chart.Interaction;
using SmartAssembly.Attributes;

namespace C1.Chart
{
    [DoNotObfuscateType]
    internal class ChartRenderer : ChartRendererBase
    {
        /// <summary>
        /// Assigned at the start of each RenderChart call, not in the constructor, so it stays null
        /// until the first render; HitTest checks for that and returns null.
        /// </summary>
        protected IChart _chart;

        /// <summary>
        /// Starts each render as the margin-inset chart rectangle and is replaced by the layout
        /// methods with the final plot area; HitTest and the origin conversions read it afterwards.
        /// </summary>
        private _Rect _plotRect;
        /// <summary>
        /// Passed into every plotter's constructor, so analysis done here in RenderChart is what
        /// all plotters work from.
        /// </summary>
        protected DataInfo _dataInfo = new DataInfo();

        /// <summary>
        /// Numeric forms of the chart's x items from BindX; kept only when every item converted,
        /// otherwise emptied so the labels are used instead.
        /// </summary>
        private List<double> _xvals = new List<double>();
        /// <summary>
        /// Text of each x item from BindX; emptied when every item converted to a number, so at
        /// most one of this list and _xvals is non-empty after BindX.
        /// </summary>
        private List<string> _xlabels = new List<string>();
        /// <summary>
        /// Largest SymbolSize among all series of the last RenderData pass; HitTest widens the plot
        /// bounds by this much so symbols drawn on the edge can still be hit.
        /// </summary>
        private int symSize = 0;

        private LinePlotter _linePlotter;
        private AreaPlotter _areaPlotter;
        private ColumnPlotter _columnPlotter;
        private BubblePlotter _bubblePlotter;
        private FinancialPlotter _financialPlotter;
        private WaterfallPlotter _waterfallPlotter;
        private FunnelPlotter _funnelPlotter;
        private BoxWhiskerPlotter _boxWhiskerPlotter;
        private HitTester _hitTester;

        /// <summary>
        /// Data type of the last x item that BindX could convert, or null; used only when DataInfo
        /// reports no x type of its own.
        /// </summary>
        private DataType? _xDataType;

        LabelRenderer _labelRenderer;

        /// <summary>
        /// Only the label renderer is built here, from the constructor argument; the chart used for
        /// drawing comes from each RenderChart call.
        /// </summary>
        public ChartRenderer(IChart chart)
        {
            _labelRenderer = new LabelRenderer(chart, this);
        }

        /// <summary>
        /// Reflects the most recent layout; before any render it holds a default rectangle.
        /// </summary>
        public _Rect PlotRect { get { return _plotRect; } }
        public DataInfo DataInfo { get { return _dataInfo; } }

        /// <summary>
        /// The same LinePlotter instance serves Line, Scatter, LineSymbols, Spline, SplineSymbols,
        /// Step and StepSymbols, with its Flags reset by GetPlotter each time one of those types is
        /// looked up.
        /// </summary>
        protected LinePlotter LinePlotter
        {
            get
            {
                if (_linePlotter == null)
                {
                    _linePlotter = new LinePlotter(_chart, _dataInfo);
                }
                return _linePlotter;
            }
        }

        /// <summary>
        /// Shared by Area, SplineArea and StepArea, which differ only in the Flags GetPlotter
        /// assigns.
        /// </summary>
        protected AreaPlotter AreaPlotter
        {
            get
            {
                if (_areaPlotter == null)
                {
                    _areaPlotter = new AreaPlotter(_chart, _dataInfo);
                }
                return _areaPlotter;
            }
        }

        /// <summary>
        /// Column and Bar both resolve to this one instance; GetPlotter sets no flags on it.
        /// </summary>
        protected ColumnPlotter ColumnPlotter
        {
            get
            {
                if (_columnPlotter == null)
                {
                    _columnPlotter = new ColumnPlotter(_chart, _dataInfo);
                }
                return _columnPlotter;
            }
        }

        /// <summary>
        /// Used for Histogram and RangedHistogram chart types and for series implementing
        /// IHistogramSeries.
        /// </summary>
        private HistogramPlotter _histogramPlotter;
        protected HistogramPlotter HistogramPlotter
        {
            get
            {
                if (_histogramPlotter == null)
                {
                    _histogramPlotter = new HistogramPlotter(_chart, _dataInfo);
                }
                return _histogramPlotter;
            }
        }

        protected BubblePlotter BubblePlotter
        {
            get
            {
                if (_bubblePlotter == null)
                {
                    _bubblePlotter = new BubblePlotter(_chart, _dataInfo);
                }
                return _bubblePlotter;
            }
        }

        /// <summary>
        /// Besides plotting Candlestick and HighLowOpenClose series, RenderChart uses this
        /// plotter's AdjustLimits when such series exist under a different main plotter; reading
        /// the property creates the instance if needed.
        /// </summary>
        protected FinancialPlotter FinancialPlotter
        {
            get
            {
                if (_financialPlotter == null)
                {
                    _financialPlotter = new FinancialPlotter(_chart, _dataInfo);
                }
                return _financialPlotter;
            }
        }

        protected WaterfallPlotter WaterfallPlotter
        {
            get
            {
                if (_waterfallPlotter == null)
                {
                    _waterfallPlotter = new WaterfallPlotter(_chart, _dataInfo);
                }
                return _waterfallPlotter;
            }
        }

        protected FunnelPlotter FunnelPlotter
        {
            get
            {
                if (_funnelPlotter == null)
                {
                    _funnelPlotter = new FunnelPlotter(_chart, _dataInfo);
                }
                return _funnelPlotter;
            }
        }

        protected BoxWhiskerPlotter BoxWhiskerPlotter
        {
            get
            {
                if (_boxWhiskerPlotter == null)
                {
                    _boxWhiskerPlotter = new BoxWhiskerPlotter(_chart, _dataInfo);
                }
                return _boxWhiskerPlotter;
            }
        }

        /// <summary>
        /// Created on first access; RenderData clears it at the start of every pass and hands it to
        /// each plotter, so it only holds areas from the latest render.
        /// </summary>
        public HitTester HitTester
        {
            get
            {
                if (_hitTester == null) _hitTester = new HitTester(_chart);
                return _hitTester;
            }
        }

        /// <summary>
        /// Draws at the engine origin, filling the full w by h.
        /// </summary>
        public void RenderChart(IChart chart, IRenderEngine engine, double w, double h)
        {
            RenderChart(chart, engine, 0, 0, w, h);
        }

        /// <summary>
        /// The step order matters: axis limits must be set before Layout because axis thickness
        /// depends on the labels the limits produce, layout must finish before anything is drawn,
        /// and the AxesOnTop option decides whether axes are drawn before or after the data.
        /// </summary>
        public override void RenderChart(IChartBase chart, IRenderEngine engine, double x, double y, double w, double h)
        {
            // The as cast stores null in both fields when the argument is not an IChart, and the
            // rest of the method reads _chart, so callers must pass an IChart.
            _chartBase = _chart = chart as IChart;

            _Size size = new _Size(w, h);
            _Margin margins = chart.GetMargin();

            // Example: w = 400, h = 300 and 10 on every margin give (10, 10, 380, 280), which is
            // then shifted by x and y.
            _Rect rect = new _Rect(margins.Left, margins.Top, w - margins.Left - margins.Right, h - margins.Top - margins.Bottom);
            rect.Left += x;
            rect.Top += y;

            // Provisional value; Layout overwrites it with the rectangle left after titles, legend
            // and axes take their space.
            _plotRect = rect;

            bool isRotated = _chart.IsRotated();
            Stacking stacking = _chart.Stacking;
            IAxis ax = _chart.AxisX;
            IAxis ay = _chart.AxisY;
            IList<ISeries> series = _chart.Series;

            // If any series is a histogram, BindX(true) only resets the x state, so the chart's x
            // items supply neither values nor labels for this pass.
            if (series.Any(s => RenderUtils.IsHistogram(s.ChartType) || RenderUtils.IsRangedHistogram(s.ChartType)))
                BindX(true);
            else
                BindX();

            _dataInfo.InitGroupData(series);
            // The bound x values are passed only when BindX produced some; each log flag is true
            // when that axis has a LogBase above zero.
            _dataInfo.Analyse(series, isRotated, stacking, (_xvals != null && _xvals.Count > 0) ? _xvals : null, ax.LogBase > 0, ay.LogBase > 0);
            // Group names on either axis make BindX run again after analysis, refilling x values
            // and labels even when the histogram branch emptied them above.
            if (!string.IsNullOrEmpty(_chart.AxisX.GroupNames) || !string.IsNullOrEmpty(_chart.AxisY.GroupNames))
            {
                BindX();
            }

            // Example: x from 0 to 10 and y from -5 to 20 give (0, -5, 10, 25), with Left/Right
            // holding the x range and Top/Bottom the y range.
            _Rect dataRect = new _Rect(_dataInfo.getMinX(), _dataInfo.getMinY(), _dataInfo.getMaxX() - _dataInfo.getMinX(), _dataInfo.getMaxY() - _dataInfo.getMinY());
            // For a rotated chart the ranges are swapped, so Left/Right now hold the y range that
            // goes on the horizontal axis.
            if (isRotated)
                dataRect = new _Rect(dataRect.Top, dataRect.Left, dataRect.Height, dataRect.Width);

            // With no series given, the lookup returns the waterfall or box-whisker plotter if any
            // series is of that kind, otherwise the plotter for the chart's own ChartType.
            IPlotter plotter = GetPlotter(null);
            // Existing plotters drop state from the previous pass before limits are adjusted and
            // series are plotted again.
            ClearPlotters();

            dataRect = plotter.AdjustLimits(dataRect);

            // Per-series types are scanned because a series can override the chart type, so the
            // main plotter may not cover every kind of series present.
            bool hasFinancial = false, hasPline = false;
            for (int i = 0; i < series.Count; i++)
            {
                ChartType? chartType = series[i].ChartType;
                if (chartType == ChartType.Candlestick || chartType == ChartType.HighLowOpenClose) hasFinancial = true;
                if (chartType == ChartType.Spline || chartType == ChartType.SplineSymbols || chartType == ChartType.SplineArea) hasPline = true;
            }

            // The reference comparison reads the FinancialPlotter property, which creates that
            // plotter if it does not yet exist.
            if (hasFinancial && plotter != FinancialPlotter)
                dataRect = FinancialPlotter.AdjustLimits(dataRect);

            // Decided by the text of the chart type name, so any chart type whose name starts with
            // Spline skips this extra spline widening.
            if (hasPline && !_chart.ChartType.ToString().StartsWith("Spline"))
                dataRect = LinePlotter.AdjustSplineLimits(dataRect);

            // When rotated, the horizontal AxisX receives the y data type and range, while AxisY
            // receives the x type, range, labels and values.
            if (isRotated)
            {
                // DataInfo's own x type wins; the type found by BindX is the fallback.
                DataType? xType = _dataInfo.GetDataTypeX();
                if (!xType.HasValue)
                {
                    xType = _xDataType;
                }
                ax.UpdateActualLimits(_dataInfo.GetDataTypeY(), dataRect.Left, dataRect.Right, null, null);
                ay.UpdateActualLimits(xType, dataRect.Top, dataRect.Bottom, _xlabels, _xvals);
            }
            else
            {
                DataType? xType = _dataInfo.GetDataTypeX();
                if (!xType.HasValue)
                {
                    xType = _xDataType;
                }
                ax.UpdateActualLimits(xType, dataRect.Left, dataRect.Right, _xlabels, _xvals);
                ay.UpdateActualLimits(_dataInfo.GetDataTypeY(), dataRect.Top, dataRect.Bottom, null, null);
            }

            // The chart style's font is set first so that title and axis measurements in the
            // layout use it.
            _Style style = chart.GetStyle();
            if (style != null && style.Font != null)
                engine.SetFont(style.Font);

            // Title area.
            rect = DrawTitle(engine, rect, _chart.Header, false);
            // The header is laid out first and then the footer; each call returns the rectangle
            // left over for the next step.
            rect = DrawTitle(engine, rect, _chart.Footer, true);

            // Calculate individual areas.
            List<IAxis> axes = _chart.GetAxes();

            // Update the units for auxiliary axes.
            UpdateAuxAxes(axes, isRotated);

            // Layout reserves the legend area and fixes the axis rectangles and the final
            // _plotRect.
            Layout(engine, rect, size);

            // Runs only after Layout, so the plotter sees the final plot area.
            plotter.AdjustLayout();

            // Raised after layout and before any axis or data drawing, with the full chart size.
            _chart.OnRendering(engine, w, h);

            // A funnel chart, decided by the first series' type or the chart type, draws no axes.
            bool hasAxes = HasAxes();

            bool isHistogram = RenderUtils.IsHistogram(_chart.ChartType) ||
                RenderUtils.IsRangedHistogram(_chart.ChartType);

            // The option must be a boxed bool equal to true; histogram chart types always draw
            // axes over the data.
            bool axesOnTop = _chart.GetOption("AxesOnTop") as bool? == true || isHistogram;

            if (hasAxes && !axesOnTop)
                // Draw axes.
                RenderAxes(engine, axes);

            // Data.
            _chart.OnRenderingData(engine);
            // Series are drawn between OnRenderingData and the optional late axis pass.
            RenderData(_chart, engine, plotter);

            if (hasAxes && axesOnTop)
                RenderAxes(engine, axes);

            // Drawn after data and axes so labels sit on top; the label renderer reads the areas
            // the hit tester collected while plotting.
            RenderDataLabels(engine);

            // Draw Legend.
            ILegend legend = _chart.Legend;
            // Both branches call Render; with no legend position, None is passed instead of the
            // position measured by layout.
            if (legend.Position != Position.None)
                legend.Render(engine, _legendPosition, _legendRect);
            else
                legend.Render(engine, Position.None, _legendRect);

            // Called on the original argument, the same object held in _chart.
            chart.OnRendered(engine, w, h);
        }

        /// <summary>
        /// A first series with its own ChartType decides; otherwise the chart's ChartType does.
        /// Example: chart type Funnel with a first series typed Column still gets axes.
        /// </summary>
        private bool HasAxes()
        {
            IList<ISeries> series = _chart.Series;
            if (series.Count != 0 && series[0].ChartType.HasValue)
                return series[0].ChartType != ChartType.Funnel;
            return _chart.ChartType != ChartType.Funnel;
        }

        /// <summary>
        /// Legend space comes out of the rectangle first, so axes and plot area are laid out in
        /// what remains.
        /// </summary>
        internal virtual void Layout(IRenderEngine engine, _Rect rect, _Size size)
        {
            if (_chart.Legend.Position != Position.None)
                // Make space for legend.
                rect = MeasureLegend(engine, _chart.Legend, rect);

            // Any defined plot area switches to the grid layout; with none, every axis shares one
            // plot rectangle.
            if (_chart.GetPlotAreas().Count > 0)
                layoutMultiple(engine, rect, size);
            else
                layoutSingle(engine, rect, size);
        }

        /// <summary>
        /// Axes are drawn in GetAxes order.
        /// </summary>
        internal virtual void RenderAxes(IRenderEngine engine, IList<IAxis> axes)
        {
            for (int i = 0; i < axes.Count; i++)
                axes[i].Render(engine);
        }

        /// <summary>
        /// Only plotters that already exist are cleared; none is created here.
        /// </summary>
        protected virtual void ClearPlotters()
        {
            if (_linePlotter != null) _linePlotter.Clear();
            if (_areaPlotter != null) _areaPlotter.Clear();
            if (_columnPlotter != null) _columnPlotter.Clear();
            if (_bubblePlotter != null) _bubblePlotter.Clear();
            if (_financialPlotter != null) _financialPlotter.Clear();
            if (_waterfallPlotter != null) _waterfallPlotter.Clear();
            if (_funnelPlotter != null) _funnelPlotter.Clear();
            if (_boxWhiskerPlotter != null) _boxWhiskerPlotter.Clear();
            if (_histogramPlotter != null) _histogramPlotter.Clear();
        }

        // Render data by series.
        private void RenderData(IChart chart, IRenderEngine engine, IPlotter plotter)
        {
            // Clearing first means areas from an earlier render cannot be hit after this pass.
            this.HitTester.Clear();
            IAnimatedChart ac = chart as IAnimatedChart;
            // An animated chart supplies its own series list, which can differ from chart.Series
            // during an animation.
            var series = ac == null ? chart.Series : ac.GetSeries();
            symSize = 0;
            for (int i = 0; i < series.Count; i++)
            {
                ISeries s = series[i];
                // Every series counts toward symSize, including hidden ones.
                symSize = Math.Max(symSize, s.SymbolSize);
                // The lookup runs for every series, visible or not, so it can rewrite a shared
                // plotter's Flags even for a series that is not drawn.
                IPlotter p = GetPlotter(s);

                if (this.IsVisible(ac, s))
                {
                    // A false return from OnRendering skips plotting, yet OnRendered is still
                    // raised for that series.
                    if (s.OnRendering(engine))
                    {
                        // Every plotter records its drawn areas into the one shared hit tester.
                        p.HitTester = this.HitTester;
                        p.PlotSeries(engine, s);
                    }
                    s.OnRendered(engine);
                }
            }
        }

        /// <summary>
        /// Visible and Plot series are drawn; a Hidden or Legend series is drawn only while the
        /// animated chart is animating and reports it visible.
        /// </summary>
        private bool IsVisible(IAnimatedChart ac, ISeries ser)
        {
            if (ac != null && ac.IsAnimating && ac.IsVisible(ser)) return true;
            return ser.Visibility == SeriesVisibility.Visible || ser.Visibility == SeriesVisibility.Plot;
        }

        #region Hit Test

        /// <summary>
        /// Performs hit test.
        /// </summary>
        /// <param name="pt">hit test</param>
        /// <returns>HitTestInfo </returns>
        public virtual HitTestInfo HitTest(_Point pt)
        {
            // No chart has been rendered yet, so there is nothing to test against.
            if (_chart == null) return null;

            // Header, footer and legend return at once; the data-point search does not return, so
            // a point found there stays attached when the element is later set to an axis, the
            // plot area or the chart area.
            HitTestInfo hti = new HitTestInfo(_chart, pt, ChartElement.None);

            if (_headerRect.Contains(pt.X, pt.Y))
            {
                hti.ChartElement = ChartElement.Header;
                return hti;
            }

            if (_footerRect.Contains(pt.X, pt.Y))
            {
                hti.ChartElement = ChartElement.Footer;
                return hti;
            }

            if (_legendRect.Contains(pt.X, pt.Y))
            {
                hti.ChartElement = ChartElement.Legend;
                int legendIndex = _chart.Legend.HitTest(pt.X, pt.Y);
                // Legend indexes outside the series list leave no series on the result; -1 marks
                // that no particular point was hit.
                if(legendIndex >=0 && legendIndex < _chart.Series.Count)
                    hti.SetData(_chart.Series[legendIndex], -1);
                return hti;
            }

            // A NaN coordinate counts as inside, which lets a caller test along one direction
            // only. Example: plot left 50 and symSize 10 accept x from 40 upward.
            bool contained = double.IsNaN(pt.X) || (pt.X >= _plotRect.Left - symSize && pt.X <= _plotRect.Right + symSize);
            bool containedV = double.IsNaN(pt.Y) || (pt.Y >= _plotRect.Top - symSize && pt.Y <= _plotRect.Bottom + symSize);
            if (_hitTester != null && contained && containedV)
            {
                // Nothing is searched if no render has created the hit tester yet.
                HitResult hr = _hitTester.HitTest(pt, false);
                if (hr != null && hr.Area != null)
                {
                    hti.SetDataPoint(hr.Area.Tag as DataPoint);
                    hti.Distance = hr.Distance;
                }
            }

            // AxisX and AxisY are tested before the plot area, so a point inside both is reported
            // as an axis.
            if (_chart.AxisX.Rect.Contains(pt.X, pt.Y))
            {
                hti.ChartElement = ChartElement.AxisX;
                hti.Axis = _chart.AxisX;
                return hti;
            }

            if (_chart.AxisY.Rect.Contains(pt.X, pt.Y))
            {
                hti.ChartElement = ChartElement.AxisY;
                hti.Axis = _chart.AxisY;
                return hti;
            }

            if (_plotRect.Contains(pt.X, pt.Y))
            {
                hti.ChartElement = ChartElement.PlotArea;
                return hti;
            }

            hti.ChartElement = ChartElement.ChartArea;
            List<IAxis> axes = _chart.GetAxes();
            // The first two entries of GetAxes are skipped, as in UpdateAuxAxes; the main axes
            // were already tested above through AxisX and AxisY.
            for (int i = 2; i < axes.Count; i++)
            {
                if (axes[i].Rect.Contains(pt.X, pt.Y))
                {
                    hti.Axis = axes[i];
                    // An extra axis reports AxisX or AxisY according to its own AxisType.
                    hti.ChartElement = hti.Axis.AxisType == AxisType.X ? ChartElement.AxisX : ChartElement.AxisY;
                    break;
                }
            }

            return hti;
        }

        /// <summary>
        /// Searches only the given series; returns null when there is no chart, no hit tester yet
        /// or no area was hit.
        /// </summary>
        public HitTestInfo HitTest(_Point pt, int seriesIndex, bool testLines = false)
        {
            if (_chart != null && _hitTester != null)
            {
                HitResult hr = _hitTester.HitTestSeries(pt, seriesIndex, testLines);
                if (hr != null && hr.Area != null)
                {
                    HitTestInfo hti = new HitTestInfo(_chart, pt, ChartElement.None);
                    hti.SetDataPoint(hr.Area.Tag as DataPoint);
                    hti.Distance = hr.Distance;

                    return hti;
                }
            }

            return null;
        }

        #endregion

        #region Chart area and axes.

        /// <summary>
        /// Waterfall takes precedence over box-whisker, which takes precedence over histogram
        /// series; after that the series' ChartType is used, or the chart's when the series has
        /// none or no series is given.
        /// </summary>
        protected virtual IPlotter GetPlotter(ISeries series = null)
        {
            // WaterfallPlotter will replace the original plotter for other chart types.
            if (series is IWaterfall || (series == null && _chart.Series.Any(s => s is IWaterfall)))
            {
                return WaterfallPlotter;
            }
            else if (series is IBoxWhisker || (series == null && _chart.Series.Any(s => s is IBoxWhisker)))
            {
                return BoxWhiskerPlotter;
            }
            else if (series is IHistogramSeries)
            {
                return HistogramPlotter;
            }

            ChartType seriesType = (series == null || !series.ChartType.HasValue) ? this._chart.ChartType : series.ChartType.Value;
            return this.GetPlotter(seriesType);
        }

        /// <summary>
        /// Mutates the Flags of the shared plotter it returns; chart types without a case return
        /// null.
        /// </summary>
        protected IPlotter GetPlotter(ChartType chartType)
        {
            IPlotter result = null;
            switch (chartType)
            {
                case ChartType.Line:
                    LinePlotter linePlotter = this.LinePlotter;
                    linePlotter.Flags = PlotterFlags.Lines;
                    result = linePlotter;
                    break;
                // Scatter draws symbols only, with no connecting lines.
                case ChartType.Scatter:
                    LinePlotter scatterPlotter = this.LinePlotter;
                    scatterPlotter.Flags = PlotterFlags.Symbols;
                    result = scatterPlotter;
                    break;
                case ChartType.LineSymbols:
                    LinePlotter lineSymbolPlotter = this.LinePlotter;
                    lineSymbolPlotter.Flags = PlotterFlags.Symbols | PlotterFlags.Lines;
                    result = lineSymbolPlotter;
                    break;

                // Area sets no flags; SplineArea and StepArea below reuse the same plotter with
                // Lines plus Splines or Step.
                case ChartType.Area:
                    AreaPlotter areaPlotter = this.AreaPlotter;
                    areaPlotter.Flags = PlotterFlags.None;
                    result = areaPlotter;
                    break;
                case ChartType.Spline:
                    LinePlotter splinePlotter = this.LinePlotter;
                    splinePlotter.Flags = PlotterFlags.Lines | PlotterFlags.Splines;
                    result = splinePlotter;
                    break;
                case ChartType.SplineSymbols:
                    LinePlotter splineSymbolPlotter = this.LinePlotter;
                    splineSymbolPlotter.Flags = PlotterFlags.Symbols | PlotterFlags.Lines | PlotterFlags.Splines;
                    result = splineSymbolPlotter;
                    break;
                case ChartType.SplineArea:
                    AreaPlotter splineAreaPlotter = this.AreaPlotter;
                    splineAreaPlotter.Flags = PlotterFlags.Lines | PlotterFlags.Splines;
                    result = splineAreaPlotter;
                    break;
                case ChartType.Step:
                    LinePlotter stepPlotter = this.LinePlotter;
                    stepPlotter.Flags = PlotterFlags.Lines | PlotterFlags.Step;
                    result = stepPlotter;
                    break;
                case ChartType.StepSymbols:
                    LinePlotter stepSymbolPlotter = this.LinePlotter;
                    stepSymbolPlotter.Flags = PlotterFlags.Symbols | PlotterFlags.Lines | PlotterFlags.Step;
                    result = stepSymbolPlotter;
                    break;
                case ChartType.StepArea:
                    AreaPlotter stepAreaPlotter = this.AreaPlotter;
                    stepAreaPlotter.Flags = PlotterFlags.Lines | PlotterFlags.Step;
                    result = stepAreaPlotter;
                    break;
                case ChartType.Column:
                    ColumnPlotter columnPlotter = this.ColumnPlotter;
                    result = columnPlotter;
                    break;
                case ChartType.Bar:
                    ColumnPlotter barPlotter = this.ColumnPlotter;
                    result = barPlotter;
                    break;
                // Both histogram kinds share one plotter and set no flags.
                case ChartType.Histogram:
                case ChartType.RangedHistogram:
                    HistogramPlotter histogram = HistogramPlotter;
                    result = histogram;
                    break;
                case ChartType.Bubble:
                    BubblePlotter bubblePlotter = this.BubblePlotter;
                    result = bubblePlotter;
                    break;
                // Candle flag selects candlestick bodies; HighLowOpenClose below clears the flags
                // on the same instance.
                case ChartType.Candlestick:
                    FinancialPlotter candlePlotter = this.FinancialPlotter;
                    candlePlotter.Flags = PlotterFlags.Candle;
                    result = candlePlotter;
                    break;
                case ChartType.HighLowOpenClose:
                    FinancialPlotter hlocPlotter = this.FinancialPlotter;
                    hlocPlotter.Flags = PlotterFlags.None;
                    result = hlocPlotter;
                    break;
                case ChartType.Funnel:
                    FunnelPlotter funnelPlotter = this.FunnelPlotter;
                    result = funnelPlotter;
                    break;
            }
            return result;
        }

        #endregion

        #region Layout

        /// <summary>
        /// Two sets of bounds are tracked: left/top/right/bottom keep half of the end annotations
        /// inside the chart, while left2/top2/right2/bottom2 subtract axis thickness; the tighter
        /// of each pair becomes the plot rectangle, then a second loop places each axis around it.
        /// </summary>
        private void layoutSingle(IRenderEngine engine, _Rect rect, _Size size)
        {
            double width = rect.Width;
            double height = rect.Height;

            // When drawing ticks, ticks may exceed range in cases like:
            // 1. Draw a tick at its actual value: at 0.98 with its value 1000.
            // 2. Draw a tick at its nearest integral value: 1.0.
            // Then, we need a desired size of axes using appropriate ticks.
            _Size axisXDesiredSize = new _Size(width, 0.75 * height);
            // Axis thickness is capped at three quarters of the other dimension. A Y axis size is
            // stored with the length as Width and the thickness as Height, the same convention as
            // for X axes. Example: height 400 caps an X axis at 300 thick.
            _Size axisYDesiredSize = new _Size(height, 0.75 * width);

            // The left, top, right, bottom locations where the plot area can be located.
            double left = 0;
            double top = 0;
            double right = width;
            double bottom = height;
            // These start at the full rectangle and shrink by axis thickness, in coordinates
            // relative to rect.
            double left2 = 0;
            double top2 = 0;
            double right2 = width;
            double bottom2 = height;

            List<IAxis> axes = _chart.GetAxes();
            for (int i = 0; i < axes.Count; i++)
            {
                IAxis axis = axes[i];
                // A finite origin inside the other axis' range draws this axis across the plot
                // instead of at its edge.
                double val = axis.Origin;

                if (axis.AxisType == AxisType.X)
                {
                    // Thickness of the axis for the given length, cut down to the cap.
                    double ah = axis.GetHeight(engine, width);
                    if (ah > axisXDesiredSize.Height) ah = axisXDesiredSize.Height;
                    axis.DesiredSize = new _Size(axisXDesiredSize.Width, ah);
                    // True only when the origin is not NaN and strictly between AxisY's min and
                    // max; an origin equal to either end is treated as no origin.
                    bool hasOrg = axis.HasOrigin = !double.IsNaN(val) && val > _chart.AxisY.GetMin() && val < _chart.AxisY.GetMax();

                    Position pos = axis.Position;
                    // An Auto X axis is placed at the bottom.
                    if (pos == Position.Auto)
                        pos = Position.Bottom;

                    if (pos == Position.Bottom)
                    {
                        // Half the annotation width is kept free at each end so the first and last
                        // labels are not clipped.
                        left = Math.Max(left, axis.AnnoSize.Width * 0.5);
                        right = Math.Min(right, width - axis.AnnoSize.Width * 0.5);
                        if (hasOrg)
                        {
                            // With an origin, only the part of the axis that would hang below the
                            // bottom edge is reserved. Example: top2 0, bottom2 300, ah 40: origin
                            // at 200 reserves nothing, origin at 280 reserves 20.
                            double conved = this._convertY(val, top2, bottom2);
                            bottom2 -= Math.Max(0, conved + ah - bottom2);
                        }
                        else
                        {
                            bottom2 -= ah;
                        }
                    }
                    else if (pos == Position.Top)
                    {
                        left = Math.Max(left, axis.AnnoSize.Width * 0.5);
                        right = Math.Min(right, width - axis.AnnoSize.Width * 0.5);
                        if (hasOrg)
                        {
                            double conved = this._convertY(val, top2, bottom2);
                            // Mirror of the bottom case: only the part that would rise above top2
                            // is reserved.
                            top2 += Math.Max(0, top2 - (conved - ah));
                        }
                        else
                        {
                            top2 += ah;
                        }
                    }
                }
                else if (axis.AxisType == AxisType.Y)
                {
                    // GetHeight is measured along the plot height; the result is the Y axis'
                    // horizontal thickness.
                    double aw = axis.GetHeight(engine, height);
                    if (aw > axisYDesiredSize.Height)
                    {
                        aw = axisYDesiredSize.Height;
                    }
                    axis.DesiredSize = new _Size(axisYDesiredSize.Width, aw);
                    // As for X axes, the origin must lie strictly inside AxisX's range to count.
                    bool hasOrg = axis.HasOrigin = !double.IsNaN(val) && val > _chart.AxisX.GetMin() && val < _chart.AxisX.GetMax();

                    Position pos = axis.Position;
                    if (pos == Position.Auto)
                        pos = Position.Left;

                    if (pos == Position.Left)
                    {
                        // Vertical insets keep half an annotation height free at top and bottom
                        // for the end labels.
                        top = Math.Max(top, axis.AnnoSize.Height * 0.5);
                        bottom = Math.Min(bottom, height - axis.AnnoSize.Height * 0.5);
                        if (hasOrg)
                        {
                            double conved = this._convertX(val, left2, right2);
                            // With an origin, only the part of the axis that would reach left of
                            // left2 is reserved.
                            left2 += Math.Max(0, left2 - (conved - aw));
                        }
                        else
                        {
                            left2 += aw;
                        }
                    }
                    else if (pos == Position.Right)
                    {
                        top = Math.Max(top, axis.AnnoSize.Height * 0.5);
                        bottom = Math.Min(bottom, height - axis.AnnoSize.Height * 0.5);
                        if (hasOrg)
                        {
                            double conved = this._convertX(val, left2, right2);
                            // Only the part that would extend past right2 is reserved.
                            right2 -= Math.Max(0, conved + aw - right2);
                        }
                        else
                        {
                            right2 -= aw;
                        }
                    }
                }
            }

            // Apply maximum space for the left and bottom.
            _Margin plotMargin = _chart.GetPlotMargin();
            // An explicit plot margin replaces the computed edge; Left and Top are absolute, while
            // Right and Bottom are measured back from the full size. Example: width 500 and right
            // margin 20 give right = 480. Computed edges take the tighter bound and are offset by
            // rect.
            if (!double.IsNaN(plotMargin.Left))
                left2 = left = plotMargin.Left;
            else
                left2 = left = Math.Max(left, left2) + rect.Left;

            if (!double.IsNaN(plotMargin.Right))
                right2 = right = size.Width - plotMargin.Right;
            else
                right2 = right = Math.Min(right, right2) + rect.Left;

            if (!double.IsNaN(plotMargin.Top))
                top2 = top = plotMargin.Top;
            else
            {
                // When data labels sit on top and the X axis is not at the top, the top edge
                // leaves at least one text line plus 8 for the labels. Example: a 14-high line
                // keeps top at 22 or more.
                top2 = top = Math.Max(top, top2) + rect.Top;
                IDataLabel dataLabel = _chart.DataLabel;
                if (dataLabel != null && dataLabel.Position == LabelPosition.Top && _chart.AxisX.Position != Position.Top)
                {
                    _Style labelStyle = _chart.DataLabel.GetStyle();
                    engine.SetFont(labelStyle.Font);
                    // The data label font is set on the engine before measuring.
                    _Size size1 = engine.MeasureString("0");
                    top2 = top = Math.Max(top, size1.Height + 8);
                }
            }

            if (!double.IsNaN(plotMargin.Bottom))
                bottom2 = bottom = size.Height - plotMargin.Bottom;
            else
                bottom2 = bottom = Math.Min(bottom, bottom2) + rect.Top;

            // A minimum of 1 keeps the size positive even when axes use up all the space.
            width = Math.Max(1, right - left);
            height = Math.Max(1, bottom - top);
            // Final plot area; the axis placement below and later hit tests use it.
            this._plotRect = new _Rect(left, top, width, height);

            _Style style = _chart.GetStyle("Plot");
            // The plot background is drawn during layout, before axes and data, so it lies
            // underneath them.
            if (style != null && (style.Fill != null || style.Stroke != null))
            {
                engine.SetStroke(style.Stroke);
                engine.SetStrokeThickness(style.StrokeThickness);
                engine.SetStrokePattern(style.StrokePattern);
                engine.SetFill(style.Fill);
                engine.DrawRect(left, top, width, height);
            }

            // Both bound sets now equal the plot edges, so axes without an origin stack outward
            // from the plot, each new one beyond the previous.
            for (int i = 0; i < axes.Count; i++)
            {
                IAxis axis = axes[i];
                double ver = axis.Origin;
                if (axis.AxisType == AxisType.X)
                {
                    _Rect axisRect = new _Rect();
                    Position pos = axis.Position;
                    if (pos == Position.Auto)
                        pos = Position.Bottom;

                    // Origin should consider when render grid and title.
                    if (!axis.HasOrigin || pos == Position.None)
                    {
                        // A bottom axis starts at the plot bottom and pushes bottom2 down for the
                        // next one; a top axis sits above and pulls top up. Position None gets a
                        // one-high rectangle at the plot's top-left.
                        if (pos == Position.Bottom)
                        {
                            axisRect = new _Rect(left, bottom2, width, axis.DesiredSize.Height);
                            bottom2 += axis.DesiredSize.Height;
                        }
                        else if (pos == Position.Top)
                        {
                            axisRect = new _Rect(left, top - axis.DesiredSize.Height, width, axis.DesiredSize.Height);
                            top -= axis.DesiredSize.Height;
                        }
                        else
                        {
                            axisRect = new _Rect(left, top, width, 1);
                        }
                    }
                    else
                    {
                        // Origin pixel computed against the final plot rectangle, not the
                        // provisional bounds used above.
                        double ver2 = this._convertY(ver, this._plotRect.Top, this._plotRect.Bottom);
                        if (pos == Position.Bottom)
                        {
                            axisRect = new _Rect(left, ver2, width, axis.DesiredSize.Height);
                            // Only an axis running past the plot bottom moves bottom2.
                            bottom2 += Math.Max(0, axisRect.Bottom - this._plotRect.Bottom);
                        }
                        else if (pos == Position.Top)
                        {
                            axisRect = new _Rect(left, ver2 - axis.DesiredSize.Height, width, axis.DesiredSize.Height);
                            top -= Math.Max(0, this._plotRect.Top - axisRect.Top);
                        }
                    }
                    // Each axis gets its own rectangle and the plot rectangle, where it can draw
                    // ticks and gridlines.
                    axis.Layout(axisRect, this._plotRect);
                }
                else if (axis.AxisType == AxisType.Y)
                {
                    _Rect axisRect = new _Rect();
                    Position pos = axis.Position;
                    if (pos == Position.Auto)
                        pos = Position.Left;

                    // Origin should consider when render grid and title.
                    if (!axis.HasOrigin || pos == Position.None)
                    {
                        if (pos == Position.Left)
                        {
                            // Y axis rectangles carry the plot height as Width and the thickness
                            // as Height, the same swapped order as DesiredSize.
                            axisRect = new _Rect(left - axis.DesiredSize.Height, top, height, axis.DesiredSize.Height);
                            left -= axis.DesiredSize.Height;
                        }
                        else if (pos == Position.Right)
                        {
                            axisRect = new _Rect(right, top, height, axis.DesiredSize.Height);
                            right += axis.DesiredSize.Height;
                        }
                        else
                        {
                            // Position None gets a one-thick rectangle at the plot's top-left.
                            axisRect = new _Rect(left, top, height, 1);
                        }
                    }
                    else
                    {
                        // The Y axis is placed at the pixel where its origin falls along the X
                        // axis.
                        double v2 = this._convertX(ver, this._plotRect.Left, this._plotRect.Right);
                        if (pos == Position.Left)
                        {
                            axisRect = new _Rect(v2 - axis.DesiredSize.Height, top, height, axis.DesiredSize.Height);
                            left -= axis.DesiredSize.Height;
                        }
                        else if (pos == Position.Right)
                        {
                            axisRect = new _Rect(v2, top, height, axis.DesiredSize.Height);
                            right += axis.DesiredSize.Height;
                        }
                    }
                    axis.Layout(axisRect, this._plotRect);
                }
            }
        }

        /// <summary>
        /// An axis whose min or max is NaN, or whose range is infinite minus infinite, gives NaN
        /// here and is treated as hidden.
        /// </summary>
        private bool ShowAxis(IAxis axis)
        {
            double min = axis.GetMin();
            double max = axis.GetMax();
            return !double.IsNaN(max - min);
        }

        /// <summary>
        /// Groups X axes by their plot area's column and Y axes by its row. Each group gets one
        /// _AreaDef that collects the space its axes need, and every group then shares the tightest
        /// common bounds. The plot rectangle is split into column widths and row heights, and each
        /// axis and plot area is placed in its slice.
        /// </summary>
        private void layoutMultiple(IRenderEngine engine, _Rect rect, _Size size)
        {
            double width = rect.Width;
            double height = rect.Height;

            List<_AreaDef> areaDefsH = new List<_AreaDef>(), areaDefsV = new List<_AreaDef>();
            List<IAxis> axes = _chart.GetAxes();
            int count = axes.Count;
            IList<IPlotArea> plotAreas = _chart.GetPlotAreas();
            Dictionary<IAxis, _Rect> axisRects = new Dictionary<IAxis, _Rect>();

            // Holds the left, top, right, bottom locations where the plot area can be located.
            double left = 0, top = 0, right = width, bottom = height;

            // Go through the axes and construct the sorted list with axis type.
            for (int i = 0; i < count; i++)
            {
                IAxis axis = axes[i];
                // An axis whose PlotAreaName matches no plot area goes into column or row 0.
                IPlotArea plotArea = GetPlotArea(plotAreas, axis.PlotAreaName);

                if (axis.AxisType == AxisType.X)
                {
                    int idx = plotArea != null ? plotArea.Column : 0;

                    // The list grows with empty definitions up to the index. Example: index 2 on
                    // an empty list adds three, leaving columns 0 and 1 without axes unless other
                    // axes fill them.
                    while (!(areaDefsH.Count > idx))
                        areaDefsH.Add(new _AreaDef());

                    areaDefsH[idx].Axes.Add(axis);
                }
                else if (axis.AxisType == AxisType.Y)
                {
                    int idx = plotArea != null ? plotArea.Row : 0;
                    while (!(areaDefsV.Count > idx))
                        areaDefsV.Add(new _AreaDef());
                    areaDefsV[idx].Axes.Add(axis);
                }
            }

            int cntH = areaDefsH.Count;
            int cntV = areaDefsV.Count;

            // Referenced from Layout.
            // When drawing ticks, ticks may exceed range in cases like:
            // 1. Draw a tick at its actual value: at 0.98 with its value 1000.
            // 2. Draw a tick at its nearest integral value: 1.0.
            // Then, we need a desired size of axes using appropriate ticks.
            _Size axisXDesiredSize = new _Size(width, 0.3 * height);
            // The cap here is 30% of the other dimension, tighter than the single-area layout.
            _Size axisYDesiredSize = new _Size(height, 0.3 * width);

            // Part 1: Sync Axis

            // Determine plotarea widths for each column.
            // Adjust the axis in the same column by synchronizing width and location.
            for (int i = 0; i < cntH; i++)
            {
                _AreaDef ad = areaDefsH[i];
                // Right and bottom start at the full size; left and top start at 0 from the field
                // initializers.
                ad.right = width; ad.bottom = height;
                for (int j = 0; j < ad.Axes.Count; j++)
                {
                    IAxis axis = ad.Axes[j];
                    // Hidden axes reserve no space and keep whatever DesiredSize they had.
                    if (!ShowAxis(axis)) continue; // Determine AxisWidth.
                    double ah = axis.GetHeight(engine, axis.AxisType == AxisType.X ? width : height);
                    if (ah > axisXDesiredSize.Height) ah = axisXDesiredSize.Height;
                    _Size axisRenderSize = new _Size(axisXDesiredSize.Width, ah);
                    axis.DesiredSize = axisRenderSize;

                    // Only the outermost columns need the half-label inset at the plot's left and
                    // right edges.
                    if (i == 0) ad.left = Math.Max(ad.left, axis.AnnoSize.Width * .5);
                    if (i == cntH - 1) ad.right = Math.Min(ad.right, width - axis.AnnoSize.Width * .5);

                    // Only axes explicitly at Bottom or Top reserve space in this pass; other
                    // positions reserve none here.
                    if (axis.Position == Position.Bottom)
                        ad.bottom -= axisRenderSize.Height;
                    else if (axis.Position == Position.Top)
                        ad.top += axisRenderSize.Height;
                }
            }

            // Determine plotarea heights for each row.
            // Adjust the axis in the same row by synchronizing height and location.
            for (int i = 0; i < cntV; i++)
            {
                _AreaDef ad = areaDefsV[i];
                ad.right = width; ad.bottom = height;
                for (int j = 0; j < ad.Axes.Count; j++)
                {
                    IAxis axis = ad.Axes[j];
                    if (!ShowAxis(axis)) continue;
                    // Y axis thickness, capped by the 30% width limit.
                    _Size axisRenderSize = new _Size(axisYDesiredSize.Width, axis.GetHeight(engine, axis.AxisType == AxisType.X ? width : height));
                    if (axisRenderSize.Height > axisYDesiredSize.Height) axisRenderSize.Height = axisYDesiredSize.Height;
                    axis.DesiredSize = axisRenderSize;

                    // The first and last rows inset by half the annotation width.
                    if (i == 0) ad.top = Math.Max(ad.top, axis.AnnoSize.Width * .5);
                    if (i == cntV - 1) ad.bottom = Math.Min(ad.bottom, height - axis.AnnoSize.Width * .5);

                    // Left and Right Y axes narrow the row's horizontal bounds by their thickness.
                    if (axis.Position == Position.Left)
                        ad.left += axisRenderSize.Height;
                    else if (axis.Position == Position.Right)
                        ad.right -= axisRenderSize.Height;
                }
            }

            // Part 2: Apply maximum space for the left, top, right and bottom, then separate plot area by rows and columns.

            // Apply maximum space for the left, top, right, bottom.
            double left1 = 0, top1 = 0, right1 = width, bottom1 = height;
            // The tightest bounds over all columns and rows are used, so all plot areas share the
            // same outer edges.
            for (int i = 0; i < cntH; i++)
            {
                _AreaDef ad = areaDefsH[i];
                left1 = Math.Max(left1, ad.left);
                top1 = Math.Max(top1, ad.top);
                right1 = Math.Min(right1, ad.right);
                bottom1 = Math.Min(bottom1, ad.bottom);
            }

            for (int i = 0; i < cntV; i++)
            {
                _AreaDef ad = areaDefsV[i];
                left1 = Math.Max(left1, ad.left);
                top1 = Math.Max(top1, ad.top);
                right1 = Math.Min(right1, ad.right);
                bottom1 = Math.Min(bottom1, ad.bottom);
            }
            
            _Margin plotMargin = _chart.GetPlotMargin();
            // Same margin rules as the single-area layout: explicit margins win, otherwise the
            // computed edges are offset by rect.
            if (!double.IsNaN(plotMargin.Left))
                left1 = left = plotMargin.Left;
            else
                left1 = left = Math.Max(left, left1) + rect.Left;

            if (!double.IsNaN(plotMargin.Right))
                right1 = right = size.Width - plotMargin.Right;
            else
                right1 = right = Math.Min(right, right1) + rect.Left;

            if (!double.IsNaN(plotMargin.Top))
                top1 = top = plotMargin.Top;
            else
                top1 = top = Math.Max(top, top1) + rect.Top;

            if (!double.IsNaN(plotMargin.Bottom))
                bottom1 = bottom = size.Height - plotMargin.Bottom;
            else
                bottom1 = bottom = Math.Min(bottom, bottom1) + rect.Top;

            // Never below 1, so column and row splits still get a positive total.
            width = Math.Max(1, right - left);
            height = Math.Max(1, bottom - top);
            this._plotRect = new _Rect(left, top, width, height);

            _Rect plotRect = _plotRect;
            // Draw plot area
            _Style style = _chart.GetStyle("Plot");
            // The plot background is drawn once across the whole grid, before any axis.
            if (style != null && (style.Fill != null || style.Stroke != null))
            {
                engine.SetStroke(style.Stroke);
                engine.SetStrokeThickness(style.StrokeThickness);
                engine.SetStrokePattern(style.StrokePattern);
                engine.SetFill(style.Fill);
                engine.DrawRect(left, top, plotRect.Width, plotRect.Height);
            }

            // Plot area widths in each column.
            double l = left;
            // One width per column, computed by the helper from the total plot width and the plot
            // areas.
            double[] widths = PlotAreaHelper.CalculateWidths(_plotRect.Width, cntH, plotAreas);

            for (int i = 0; i < cntH; i++)
            {
                // Each column restarts at the common top and bottom so its axes stack outward from
                // the shared plot edges.
                bottom = bottom1;
                top = top1;

                _AreaDef ad = areaDefsH[i];
                double w = widths[i];

                for (int j = 0; j < ad.Axes.Count; j++)
                {
                    IAxis axis = ad.Axes[j];

                    // axisRect is this column's slice of the plot and is recorded for later steps;
                    // areaRect is where the axis itself is drawn.
                    _Rect axisRect = new _Rect(l, plotRect.Top, w, plotRect.Height);
                    _Rect areaRect = new _Rect();

                    // Auto is treated as Bottom here; any other position leaves an empty drawing
                    // rectangle.
                    if ((axis.Position == Position.Bottom || axis.Position == Position.Auto))
                    {
                        areaRect = new _Rect(l, bottom, w, axis.DesiredSize.Height);
                        bottom += axis.DesiredSize.Height;
                    }
                    else if (axis.Position == Position.Top)
                    {
                        areaRect = new _Rect(l, top - axis.DesiredSize.Height, w, axis.DesiredSize.Height);
                        top -= axis.DesiredSize.Height;
                    }

                    axisRects[axis] = axisRect;

                    // build axis rect
                    axis.Layout(areaRect, axisRect);
                }

                // Update PlotArea values.
                IPlotArea defArea = plotAreas.FirstOrDefault(a => a.Column == 0);
                // Plot areas in this column take its left and width. Areas whose column exceeds
                // the column count copy the rect of the first column-0 area, and only while column
                // 0 is handled.
                for (int j = 0; j < plotAreas.Count; j++)
                {
                    IPlotArea plotArea = plotAreas[j];
                    if (plotArea.Column == i)
                        plotArea.Rect = new _Rect(l, plotArea.Rect.Top, w, plotArea.Rect.Height);
                    else if (plotArea.Column >= cntH && i == 0 && defArea != null)
                        // Inherits area info from the default area.
                        plotArea.Rect = defArea.Rect;
                }

                // Columns are placed left to right with no gap.
                l += w;
            }

            // Plot area heights in each row.
            double t = top1;
            // One height per row, split the same way as the widths.
            double[] heights = PlotAreaHelper.CalculateHeights(_plotRect.Height, cntV, plotAreas);

            for (int i = 0; i < cntV; i++)
            {
                left = left1;
                right = right1;

                _AreaDef ad = areaDefsV[i];
                double h = heights[i];

                // A row ending more than 1 below the plot bottom lays its axes out with empty
                // rectangles and is skipped, but t still advances. Example: plot bottom 400, t
                // 350, h 60 gives 409 > 400, so the row is skipped.
                if (t + h - 1d > _plotRect.Bottom)
                {
                    // If heights of plot areas are equal to or larger than chart height, remove axes.
                    foreach (IAxis axis in ad.Axes)
                        axis.Layout(_Rect.Empty, _Rect.Empty);
                    t += h;
                    continue;
                }

                // Separate plot areas in the same row.
                for (int j = 0; j < ad.Axes.Count; j++)
                {
                    IAxis axis = ad.Axes[j];

                    // The row slice spans the plot width unless a rect is already recorded for
                    // this axis; otherwise, when widths exist, it takes the first column's width.
                    _Rect axisRect = new _Rect(plotRect.Left, t, plotRect.Width, h);
                    if (axisRects.ContainsKey(axis))
                    {
                        axisRect.Left = axisRects[axis].Left;
                        axisRect.Width = axisRects[axis].Width;
                    }
                    else if (widths != null && widths.Length > 0)
                    {
                        axisRect.Width = widths[0];
                    }
                    _Rect areaRect = new _Rect();

                    // Auto is treated as Left; Right axes stack outward from the right edge.
                    if (axis.Position == Position.Left || axis.Position == Position.Auto)
                    {
                        areaRect = new _Rect(left - axis.DesiredSize.Height, t, h, axis.DesiredSize.Height);
                        left -= axis.DesiredSize.Height;
                    }
                    else if (axis.Position == Position.Right)
                    {
                        areaRect = new _Rect(right, t, h, axis.DesiredSize.Height);
                        right += axis.DesiredSize.Height;
                    }

                    axisRects[axis] = axisRect;
                    axis.Layout(areaRect, axisRect);
                }

                // Update PlotArea values.
                IPlotArea defArea = plotAreas.FirstOrDefault(a => a.Row == 0);
                // Plot areas in this row take its top and height, keeping the left and width set
                // in the column pass.
                for (int j = 0; j < plotAreas.Count; j++)
                {
                    IPlotArea plotArea = plotAreas[j];
                    if (plotArea.Row == i)
                        plotArea.Rect = new _Rect(plotArea.Rect.Left, t, plotArea.Rect.Width, h);
                    else if (plotArea.Row >= cntV && i == 0 && defArea != null)
                        // Inherits area info from the default area.
                        plotArea.Rect = defArea.Rect;
                }

                // Rows are placed top to bottom with no gap.
                t += h;
            }
        }

        /// <summary>
        /// Returns null when no plot area has that name, which sends the axis to column or row 0.
        /// </summary>
        private IPlotArea GetPlotArea(IList<IPlotArea> list, string name)
        {
            return list.FirstOrDefault(a => a.Name == name);
        }

        /// <summary>
        /// Holds the axes of one column or row plus the edges left once their thickness is taken
        /// off.
        /// </summary>
        class _AreaDef
        {
            List<IAxis> _axes = new List<IAxis>();

            public List<IAxis> Axes { get { return _axes; } }
            public double left = 0, right = 0, top = 0, bottom = 0;
        }
        #endregion

        #region rendering labels.
        /// <summary>
        /// The hit tester passed in was filled by RenderData during this render.
        /// </summary>
        private void RenderDataLabels(IRenderEngine engine)
        {
            _labelRenderer.RenderDataLabels(engine, _hitTester);
        }

        #endregion

        #region bind axis x item
        /// <summary>
        /// Converts each x item to a number where possible. Example: [1, 2.5, a date] all convert,
        /// so only values remain; ["a", 2] converts one of two, so the values are dropped and
        /// labels "a" and "2" remain. A float item is not in the list of converted types and
        /// becomes a label.
        /// </summary>
        private void BindX(bool cleanup = false)
        {
            _xDataType = null;
            _xlabels.Clear();
            _xvals.Clear();
            // The cleanup call only resets the state and leaves everything empty.
            if (cleanup) return;

            List<object> xitems = _chart.GetXItems();
            if (xitems != null)
            {
                int cnt = xitems.Count;
                for (int i = 0; i < cnt; i++)
                {
                    object item = xitems[i];
                    if (item is double)
                    {
                        _xvals.Add((double)item);
                        _xDataType = DataType.Number;
                    }
                    else if (item is DateTime)
                    {
                        // Dates become OLE automation day numbers so they can share an axis with
                        // plain numbers.
                        _xvals.Add(DataUtils.ToOADate((DateTime)item));
                        _xDataType = DataType.Date;
                    }
                    else if (item is long || item is int || item is short || item is decimal || item is byte)
                    {
                        _xvals.Add(System.Convert.ToDouble(item));
                        _xDataType = DataType.Number;
                    }

                    // Every item gets a label entry, null for null items, so labels stay aligned
                    // with the item index.
                    _xlabels.Add(item != null ? item.ToString() : null);
                }

                // All or nothing: with an empty item list both counts are 0, so the labels are
                // cleared and both lists end up empty.
                if (_xvals.Count == cnt) _xlabels.Clear();
                else _xvals.Clear();
            }
        }

        #endregion

        #region AuxAxes

        /// <summary>
        /// For every axis after the first two in GetAxes, the limits are recomputed from the series
        /// bound to that axis, because DataInfo covers only the main axes.
        /// </summary>
        private void UpdateAuxAxes(List<IAxis> axes, bool isRotated)
        {
            IPlotter plotter;
            for (int i = 2; i < axes.Count; i++)
            {
                IAxis axis = axes[i];
                List<ISeries> series = new List<ISeries>();
                for (int j = 0; j < _chart.Series.Count; j++)
                {
                    ISeries ser = _chart.Series[j];
                    // A series belongs to the axis when either of its axis references is that same
                    // object.
                    if (ser.AxisX == axis || ser.AxisY == axis)
                        series.Add(ser);
                }

                // Determine ActualMax and ActualMin
                double v1 = double.NaN, v2 = double.NaN;
                for (int j = 0; j < series.Count; j++)
                {
                    ISeries ser = series[j];
                    // Hidden and Legend series do not affect the limits, matching what RenderData
                    // draws.
                    if (ser.Visibility == SeriesVisibility.Hidden || ser.Visibility == SeriesVisibility.Legend)
                        continue;

                    plotter = this.GetPlotter(ser);

                    _Rect dataRect;
                    // Only column and line plotters widen a single series' bounds; the others use
                    // the raw data rectangle.
                    if (plotter is ColumnPlotter || plotter is LinePlotter)
                    {
                        dataRect = plotter.AdjustLimits(DataUtils.GetDataRect(ser));
                    }
                    else
                    {
                        dataRect = DataUtils.GetDataRect(ser);
                    }

                    // An empty data rectangle contributes nothing; NaN in v1 or v2 means no value
                    // yet.
                    if (dataRect != _Rect.Empty)
                    {
                        // A horizontal axis, meaning X when not rotated or Y when rotated, takes
                        // the left-right range; the others take the top-bottom range.
                        if ((axis.AxisType == AxisType.X && !isRotated) || (axis.AxisType == AxisType.Y && isRotated))
                        {
                            if (double.IsNaN(v1) || dataRect.Left < v1)
                            {
                                v1 = dataRect.Left;
                            }
                            if (double.IsNaN(v2) || dataRect.Right > v2)
                            {
                                v2 = dataRect.Right;
                            }
                        }
                        else
                        {
                            if (double.IsNaN(v1) || dataRect.Top < v1)
                            {
                                v1 = dataRect.Top;
                            }
                            if (double.IsNaN(v2) || dataRect.Bottom > v2)
                            {
                                v2 = dataRect.Bottom;
                            }
                        }
                    }
                }

                if (series.Count > 0)
                {
                    // The type index comes from the first bound series: 1 for an X axis and 0 for
                    // a Y axis. An axis with no series gets Number with NaN limits.
                    int iAxisIdx = axis.AxisType == AxisType.X ? 1 : 0;
                    DataType dt = series[0].GetDataType(iAxisIdx);
                    axes[i].UpdateActualLimits(dt, v1, v2, null, null);
                }
                else
                    axes[i].UpdateActualLimits(DataType.Number, v1, v2, null, null);
            }
        }
        #endregion

        #region Others

        /// <summary>
        /// Each coordinate is mapped through its own axis, so callers pick which pair of axes to
        /// use.
        /// </summary>
        public virtual _Point Convert(_Point pt, IAxis ax, IAxis ay)
        {
            return new _Point(ax.Convert(pt.X), ay.Convert(pt.Y));
        }

        /// <summary>
        /// Linear map from axis value to pixel. Example: min 0, max 100, left 50, right 450, x 25
        /// gives 150, or 350 when the axis is reversed.
        /// </summary>
        double _convertX(double x, double left, double right)
        {
            var axis = _chart.AxisX;
            if (axis.Reversed)
                return right - (right - left) * (x - axis.GetMin()) / (axis.GetMax() - axis.GetMin());
            else
                return left + (right - left) * (x - axis.GetMin()) / (axis.GetMax() - axis.GetMin());
        }

        /// <summary>
        /// Pixel y grows downward, so the unreversed map counts from the bottom. Example: min 0,
        /// max 100, top 0, bottom 400, y 25 gives 300, or 100 when reversed.
        /// </summary>
        double _convertY(double y, double top, double bottom)
        {
            var axis = _chart.AxisY;
            if (axis.Reversed)
                return top + (bottom - top) * (y - axis.GetMin()) / (axis.GetMax() - axis.GetMin());
            else
                return bottom - (bottom - top) * (y - axis.GetMin()) / (axis.GetMax() - axis.GetMin());
        }
        #endregion

        #region content
        /// <summary>
        /// Builds the tooltip text for a hit. With no template, one is made from the series name
        /// and bindings, then Keywords fills in the values from the hit.
        /// </summary>
        public virtual string GetContent(HitTestInfo hti, string binding, string template, ChartType chartType)
        {
            ISeries series = hti.Series;
            IChart ch = series != null ? series.Chart : null;

            if (series != null)
            {
                // If template is specified the Binding is unused
                if (string.IsNullOrEmpty(template))
                {
                    // Get series' binding and split it into array
                    binding = string.IsNullOrEmpty(series.Binding) ? binding : series.Binding;
                    // The series' own Binding wins over the one passed in.
                    string[] bindings = DataUtils.SplitBindings(binding);
                    int cnt = bindings != null ? bindings.Length : 0;

                    // initialize template with series' name
                    template = string.IsNullOrEmpty(series.Name) ? "" : series.Name + "\n";

                    // update template with properties from array of bindings
                    // currently supports bubble and candle chart types
                    if (cnt >= 2 && chartType == ChartType.Bubble)
                    {
                        // Example: bindings ["y", "size"] on a series named S give "S\n{y}
                        // ({size})".
                        template += "{" + bindings[0] + "} ({" + bindings[1] + "})";
                    }
                    else if (cnt >= 4 && (chartType == ChartType.Candlestick || chartType == ChartType.HighLowOpenClose))
                    {
                        // The four bindings are taken in order as high, low, open, close.
                        template += "H: {" + bindings[0] + "}\nL: {" + bindings[1] + "}\nO: {" + bindings[2] + "}\nC: {" + bindings[3] + "}";
                    }
                    else
                    {
                        // By default, add {y} at the end
                        template += "{y}";
                    }
                }
            }
            else
            {
                // Without a series, an empty template falls back to the y value alone.
                if (string.IsNullOrEmpty(template))
                    template = "{y}";
            }

            // replace the keywords of the template
            Keywords kw = new Keywords(hti);

            // Placeholders in braces are replaced with values from the hit-test result.
            string content = kw.Replace(template);
            return content;

        }

        #endregion

    }
}
