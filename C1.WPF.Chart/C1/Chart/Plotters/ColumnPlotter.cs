/*
 * Draws column and bar series as rectangles and sizes the plot area so those rectangles fit.
 * AdjustLimits runs first: it pads the category range by half a category step on each side, widens
 * the value range to take in range values and the axis origin, and stores that origin for
 * PlotSeries. PlotSeries is called once per series. It works out each point's rectangle (side by
 * side in slots, stacked, or stacked to 100 percent), draws it through the render engine and
 * registers it with the hit tester. Running totals in seriesPerAxis and the stack dictionaries
 * carry over from one PlotSeries call to the next until Clear resets them.
 */
namespace C1.Chart.Plotters
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Plotter for Column and Bar chart types.
    /// </summary>
    [SmartAssembly.Attributes.DoNotObfuscateTypeAttribute]
    internal class ColumnPlotter : BasePlotter
    {
        const double DEFAULT_WIDTH = 0.7;
        /// <summary>
        /// Baseline value in data units, which bars grow from. AdjustLimits sets it from the axis
        /// Origin, using 0 when Origin is NaN; if AdjustLimits has not run, it stays 0.0.
        /// </summary>
        double _origin = 0.0;
        /// <summary>
        /// Built lazily by SeriesPerAxisCalc and indexed by axis position. Row 0 holds how many
        /// column or bar series share that axis, and PlotSeries uses it as the slot count. Row 1 is
        /// a running slot counter that PlotSeries bumps after each series; it restarts only when
        /// Clear sets this field to null.
        /// </summary>
        int[,] seriesPerAxis = null;

        /// <summary>
        /// Running stack totals for grouped stacking, keyed by category value and then by group
        /// value. Positive items are added here; zero and negative items go to stackGroupNeg.
        /// </summary>
        protected Dictionary<double, Dictionary<int, double>> stackGroupPos = new Dictionary<double, Dictionary<int, double>>();
        /// <summary>
        /// Negative-side counterpart of stackGroupPos. It also receives zero values, because the
        /// positive test is a strict y &gt; 0.
        /// </summary>
        protected Dictionary<double, Dictionary<int, double>> stackGroupNeg = new Dictionary<double, Dictionary<int, double>>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ColumnPlotter"/> class.
        /// </summary>
        /// <param name="chart">
        /// Chart control.
        /// </param>
        public ColumnPlotter(IChart chart, DataInfo info) : base(chart, info)
        {
        }

        /// <summary>
        /// When true, range values are ignored and the cluster fills the whole category step (width
        /// 1, no fixed ClusterSize).
        /// </summary>
        public bool IsRelative { get; set; }

        /// <summary>
        /// Must run between drawing passes. Without it the slot counters in seriesPerAxis and the
        /// stack totals would keep growing, and bars would be offset or stacked onto the previous
        /// pass.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            seriesPerAxis = null;
            stackGroupPos.Clear();
            stackGroupNeg.Clear();
        }

        /// <summary>
        /// Overriden. Adjusts plot area for having data limits of the current plotter.
        /// </summary>
        /// <param name="plotRect">Original plot area.</param>
        /// <returns>Adjusted plot area.</returns>
        public override _Rect AdjustLimits(_Rect plotRect)
        {
            // In this method min and max run along the category direction and ymin and ymax along
            // the value direction. The two pairs are read from opposite sides of plotRect when the
            // chart is rotated.
            double ymin, ymax;
            IChart chart = Chart;

            if (seriesPerAxis == null)
            {
                seriesPerAxis = SeriesPerAxisCalc(new ChartType[] { ChartType.Column, ChartType.Bar });
            }

            // If no column or bar series is counted on the relevant axis, the plot area is
            // returned untouched.
            var ipaxis = chart.IsRotated() ?  seriesPerAxis[0, 1] : seriesPerAxis[0, 0];

            if (ipaxis == 0)
                return plotRect;

            double min, max;

            if (chart.IsRotated())
            {
                min = plotRect.Top;
                ymin = plotRect.Left;
                max = plotRect.Bottom;
                ymax = plotRect.Right;
            }
            else
            {
                min = plotRect.Left;
                ymin = plotRect.Top;
                max = plotRect.Right;
                ymax = plotRect.Bottom;
            }

            System.Diagnostics.Debug.Assert(ymin <= ymax, "Limits are corrupted: min = " + ymin + "; max = " + ymax);
            
            // Category step used for padding; a zero or negative step falls back to 1 so the
            // rectangle still grows.
            var deltax = _dataInfo.getDeltaX();
            if (deltax <= 0.0)
                deltax = 1.0;

            // Only ranged Column or Bar series can push the value range out, since their third
            // value array holds each bar's other end. A series without its own ChartType follows
            // the chart's.
            for (int j = 0; j < chart.Series.Count; j++)
            {
                var ser = chart.Series[j];
                ChartType stype = ser.ChartType ?? chart.ChartType;

                if (stype == ChartType.Column || stype == ChartType.Bar)
                {
                    bool ranged = IsRanged(ser);

                    if (ranged)
                    { 
                        var vals = ser.GetValues(2);
                        System.Diagnostics.Debug.Assert(vals.Length == 0 || vals.Length == ser.GetValues(0).Length, "Number of values mismatched for ranged column.");
                        // The else-if relies on ymin <= ymax, so a value below ymin cannot also be
                        // above ymax.
                        vals.ToList().ForEach(v => 
                        {
                            if (v < ymin)
                            {
                                ymin = v;
                            }
                            else if (v > ymax)
                            {
                                ymax = v;
                            }
                        });
                    }
                }
            }

            if (chart.IsRotated())
            {
                // Rotated charts read the origin from AxisY and the log base from AxisX; the
                // unrotated branch uses the opposite pair.
                _origin = double.IsNaN(chart.AxisY.Origin) ? 0.0 : chart.AxisY.Origin;
                // The origin is pulled into the value range only when the axis has no log base
                // (NaN). This lets bars start from the baseline on linear axes.
                if (double.IsNaN(chart.AxisX.LogBase))
                {
                    if (_origin > ymax)
                        ymax = _origin;
                    else if (_origin < ymin)
                        ymin = _origin;
                }
                // Example: categories 1..5 with step 1 and values 2..10 with origin 0 give a value
                // span of 0..10 along X and a category span of 0.5..5.5 along Y (top 0.5, height
                // 5).
                return new _Rect(ymin, min - 0.5 * deltax, ymax - ymin, max - min + deltax);
            }
            else
            {
                _origin = double.IsNaN(chart.AxisX.Origin) ? 0.0 : chart.AxisX.Origin;
                if (double.IsNaN(this.Chart.AxisY.LogBase))
                {
                    if (_origin > ymax)
                        ymax = _origin;
                    else if (_origin < ymin)
                        ymin = _origin;
                }
                // Same result with the axes in the usual order: for categories 1..5, step 1,
                // values 0..10, this gives left 0.5, width 5, top 0, height 10.
                return new _Rect(min - 0.5 * deltax, ymin, max - min + deltax, ymax - ymin);
            }
        }

        /// <summary>
        /// Per-point baseline hook, given the series, the clamped origin, the point index and the
        /// point count. The base version returns the shared origin; PlotSeries converts the result
        /// with the value axis, and a valid range value then takes its place.
        /// </summary>
        public virtual double GetSymbolOrigin(ISeries ser, double origin, int i, int len)
        {
            return origin;
        }

        /// <summary>
        /// Per-point style hook. A non-null result replaces the fill and stroke variables that
        /// PlotSeries passes to the engine; the base version returns null.
        /// </summary>
        public virtual _Style GetSymbolStyle(ISeries ser, int i, int len)
        {
            return null;
        }

        /// <summary>
        /// A series counts as ranged when it has a non-empty third value array and IsRelative is
        /// false. Each bar then runs from that value to the main value instead of from the origin.
        /// </summary>
        bool IsRanged(ISeries series)
        {
            if (IsRelative)
                return false;
            var vals = series.GetValues(2);
            if (vals != null && vals.Length > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Overriden. Draws series.
        /// </summary>
        /// <param name="engine">IRenderEngine instance.</param>
        /// <param name="series">Series to be drawn.</param>
        public override void PlotSeries(IRenderEngine engine, ISeries series)
        {
            // globalnum is this series' slot within a category cluster and total is the number of
            // slots. skipcount keeps mixed-type charts from touching the shared counters.
            int globalnum = 0,
                total = 0;
            bool skipcount = false;
            var slist = GetSeries();
            var sindex = slist.IndexOf(series);
            double width = DEFAULT_WIDTH;
            double origin = 0.0;
            IAxis axis_x = GetAxisX(series);
            IAxis axis_y = GetAxisY(series);

            int ipaxis;
            // If the chart's own type is not Column or Bar, this series is drawn alone: one
            // full-width slot, no stacking, no counter update.
            if (Chart.ChartType != ChartType.Column && Chart.ChartType != ChartType.Bar)
            {
                globalnum = 0;
                total = 1;
                skipcount = true;
                ipaxis = -1;
            }
            else
            {
                if (seriesPerAxis == null)
                    seriesPerAxis = SeriesPerAxisCalc(new ChartType[] { ChartType.Column, ChartType.Bar });

                // The slot totals are found by the position of the series' own axis in GetAxes().
                // A series without an axis falls back to position 0 when rotated and 1 otherwise.
                if (_chart.IsRotated())
                    ipaxis = series.AxisX == null ? 0 : _chart.GetAxes().IndexOf(series.AxisX);
                else
                    ipaxis = series.AxisY == null ? 1 : _chart.GetAxes().IndexOf(series.AxisY);

                if (ipaxis >= 0)
                {
                    total = seriesPerAxis[0, ipaxis];
                    globalnum = seriesPerAxis[1, ipaxis];
                }
            }

            // With several stack groups, only the groups that qualify are counted, with a minimum
            // of 1. Each counted group gets its own share of the category width in
            // GetStackedItemRect.
            var groupLen = _dataInfo.GroupLength;
            if (groupLen > 1)
            {
                int counter = 0;
                var subs = _dataInfo.GroupData.Values.Distinct();
                foreach (var v in subs)
                {
                    // A group qualifies when the chart type is Bar, or when the chart type is
                    // Column and none of its series sets its own ChartType. GroupData keys are
                    // used as indices into slist.
                    if (_dataInfo.GroupData.Where(p => p.Value == v).Select(p => p.Key).All(p => !(slist[p].ChartType.HasValue || Chart.ChartType != ChartType.Column) || Chart.ChartType == ChartType.Bar))
                        counter++;
                }
                groupLen = counter > 0 ? counter : 1;
            }

            // A percentage ClusterSize sets the cluster width as a fraction of the category step
            // (70 gives 0.7). Any other size type keeps the full step and stores the value in
            // clMinSize as a width cap in plot coordinates.
            var clusterSize = GetOption<ElementSize>("ClusterSize");
            double clMinSize;
            if (clusterSize.SizeType == ElementSizeType.Percentage)
            {
                clMinSize = 0;
                width = clusterSize.Value / 100d;
            }
            else
            {
                clMinSize = clusterSize.Value;
                width = 1d;
            }

            if (IsRelative)
            {
                clMinSize = 0;
                width = 1;
            }

            // Width of one slot. For example, width 0.7 shared by total 2 gives w 0.35.
            double w = width / total;

            double[] yvals = series.GetValues(0);
            double[] xvals = series.GetValues(1);

            bool ranged = IsRanged(series);

            double[] rvals = null;
            if (ranged)
            {
                rvals = series.GetValues(2);
            }

            if (yvals == null) return;

            yvals = TransformValues(yvals, AxisType.Y, series);
            xvals = TransformValues(xvals, AxisType.X, series);

            // Widths above are in category steps, so they are scaled into x-data units here. If
            // the data step is zero or less, the gap between the first two x values is used.
            // Example: x = 10, 20, 30 with no step gives dx 10, so width 0.7 becomes 7 and w 0.35
            // becomes 3.5.
            if (xvals != null)
            {
                // tweak
                var dx = _dataInfo.getDeltaX();
                if (dx <= 0.0 && xvals.Length > 1)
                {
                    dx = Math.Abs(xvals[1] - xvals[0]);
                }
                if (dx > 0.0)
                {
                    width *= dx;
                    w *= dx;
                }
            }

            var index = slist.IndexOf(series);

            var style = GetStyle(series);
            // The selection highlight style borrows the series palette colour when it has no fill
            // of its own.
            var hlStyle = GetSelectedSymStyle(series);
            if (hlStyle != null && hlStyle.Fill == null)
                hlStyle.Fill = _chart.GetColor(index);
            // Optional style used for negative values, unless the point is the selected one.
            var altstyle = series.GetStyle("AltStyle");

            // Index of the selected point when this series is the selected one, otherwise -1,
            // which matches no point.
            int selpos = Chart.SelectedSeries == series ? Chart.SelectedIndex : -1;

            object stroke = style.Stroke;
            object fill = style.Fill;
            
            // With neither stroke nor fill set, both take the palette colour and the fill is made
            // transparent. A selected series with only a stroke gets the same transparent palette
            // fill.
            if (stroke == null && fill == null)
            {
                stroke = fill = _chart.GetColor(index);
                fill = AddTransparency(fill);
            }
            else if (fill == null && IsSelected(series))
            {
                fill = _chart.GetColor(index);
                fill = AddTransparency(fill);
            }

            // Only indices present in both value arrays are drawn.
            int nums = yvals.Length;
            if (xvals != null)
            {
                nums = Math.Min(nums, xvals.Length);
            }

            double origincoord = _origin;

            var stacked = Chart.Stacking != Stacking.None;
            var stacked100 = Chart.Stacking == Stacking.Stacked100pc;
            // Series with a custom chart type, and lone-drawn series, are never stacked, even when
            // the chart stacks.
            if (IsCustomChartType(series) || skipcount)
            {
                stacked = stacked100 = false;
            }
            var customSymbols = series.HasCustomSymbol;
            var rotated = Chart.IsRotated();
            var clipRect = GetClipRect(axis_x, axis_y);
            // Clipping is skipped during animation. It is reset to null once all points are drawn.
            if (!IsAnimating)
                engine.SetClipRect(clipRect);

            // Unrotated layout: categories run along axis_x and values along axis_y. The baseline
            // is first clamped into axis_y's range so that Convert gets an in-range value.
            if (!rotated)
            {
                // bypass exceptions soon to be
                if (origincoord < axis_y.GetMin())
                {
                    origincoord = axis_y.GetMin();
                }
                else if (origincoord > axis_y.GetMax())
                {
                    origincoord = axis_y.GetMax();
                }
                double originx = axis_y.Convert(origincoord);
                double zeroX = axis_x.GetMin();
                double maxX = axis_x.GetMax();

                for (int i = 0; i < nums; i++)
                {
                    // Without x values, each point's index serves as its category position.
                    double x = xvals != null ? xvals[i] : i;
                    double y = yvals[i];
                    _Style syleSel = GetSymbolStyle(series, i, nums);

                    if (syleSel != null)
                    {
                        fill = syleSel.Fill;
                        stroke = syleSel.Stroke;
                    }

                    originx = axis_y.Convert(GetSymbolOrigin(series, origincoord, i, nums));
                    // For a ranged point, a valid range value replaces the baseline. An invalid
                    // one leaves the origin in place.
                    if (ranged)
                    {
                        var value = rvals[i];
                        if (DataUtils.IsValid(value))
                        {
                            originx = axis_y.Convert(value);
                        }
                    }

                    // Engine state is set again for every point, because DrawSymbol and
                    // DrawCustomSymbol may have changed it for the previous one.
                    engine.SetFill(fill);
                    engine.SetStroke(stroke);
                    engine.SetStrokeThickness(style.StrokeThickness);
                    engine.SetStrokePattern(style.StrokePattern);

                    if (DataUtils.IsValid(x, y))
                    {
                        // Stacked bars take the whole cluster width, centred on x, rather than a
                        // slot within it.
                        if (stacked)
                        {
                            double x0 = x - 0.5 * width;
                            double x1 = x + 0.5 * width;
                            // A bar lying wholly to one side of the x-axis range is skipped before
                            // conversion.
                            if (x0 < zeroX && x1 < zeroX || x0 > maxX && x1 > maxX)
                                continue;
                            x0 = axis_x.Convert(x0);
                            x1 = axis_x.Convert(x1);
                            if (!DataUtils.IsValid(x0, x1))
                                continue;

                            double y0 = 0.0;
                            double y1 = 0.0;

                            // For 100% stacking, y becomes its share of the sum that
                            // getStackedAbsSum gives for this x (per group when grouped). Example:
                            // y 30 with sum 40 becomes 0.75. A zero or NaN sum gives 0.
                            if (stacked100)
                            {
                                if (groupLen > 1)
                                {
                                    var groupIndex = -1;
                                    _dataInfo.GroupData.TryGetValue(sindex, out groupIndex);
                                    var stackedSumValue = _dataInfo.getStackedAbsSum(groupIndex, x);
                                    y = double.IsNaN(stackedSumValue) || stackedSumValue == 0.0 ? 0.0 : y / stackedSumValue;
                                }
                                else
                                {
                                    var stackedSumValue = _dataInfo.getStackedAbsSum(x);
                                    y = double.IsNaN(stackedSumValue) || stackedSumValue == 0.0 ? 0.0 : y / stackedSumValue;
                                }
                            }

                            double sy = 0.0;
                            _Rect r = _Rect.Empty;

                            // Grouped stacking reads the stack base sy here only for the hit-test
                            // tag. GetStackedItemRect then reads the same base and moves the
                            // running total on.
                            if (groupLen > 1)
                            {
                                Dictionary<int, double> ddata = null;
                                var globalIndex = 0;
                                // The group value found here is the same key GetStackedItemRect
                                // uses as gindex.
                                _dataInfo.GroupData?.TryGetValue(sindex, out globalIndex);

                                if (y > 0.0)
                                {
                                    stackGroupPos.TryGetValue(x, out ddata);
                                    if (ddata != null)
                                        ddata.TryGetValue(globalIndex, out sy);
                                }
                                else
                                {
                                    stackGroupNeg.TryGetValue(x, out ddata);
                                    if (ddata != null)
                                        ddata.TryGetValue(globalIndex, out sy);
                                }

                                r = GetStackedItemRect(axis_y, x, y, x0, x1, sindex, groupLen);
                            }
                            else
                            {
                                // Ungrouped stacking keeps one running total per x and sign.
                                // Example: series A with y 3 spans 0..3 and leaves stackPos[x] =
                                // 3; series B with y 2 then spans 3..5.
                                if (y > 0.0)
                                {
                                    stackPos.TryGetValue(x, out sy);
                                    y0 = axis_y.Convert(sy);
                                    y1 = axis_y.Convert(sy + y);
                                    stackPos[x] = sy + y;
                                }
                                else
                                {
                                    stackNeg.TryGetValue(x, out sy);
                                    y0 = axis_y.Convert(sy);
                                    y1 = axis_y.Convert(sy + y);
                                    stackNeg[x] = sy + y;
                                }
                                r = new _Rect(Math.Min(x0, x1), Math.Min(y0, y1), Math.Abs(x1 - x0), Math.Abs(y1 - y0));
                            }

                            // check ClusterSize property
                            bool isRelClSize = clMinSize > 0.0;
                            // clMinSize caps the bar width and keeps it centred. Example: left
                            // 100, width 40, cap 10 gives factor 0.75 and centre 120, so the new
                            // left is 115 and the width 10. When the cap is at least the width,
                            // the factor clamps to 0 and nothing changes.
                            if (isRelClSize)
                            {
                                double factor = 1d - clMinSize / r.Width;
                                if (factor < 0d)
                                {
                                    factor = 0d;
                                }

                                double center = r.Left + 0.5 * r.Width;
                                r.Left += ((center - r.Left) * factor);
                                r.Width = Math.Min(clMinSize, r.Width);
                            }

                            RectArea area = new RectArea(r);
                            // The selected point gets the highlight style. Otherwise a negative
                            // value gets AltStyle, if there is one; otherwise the engine state set
                            // above is used.
                            _Style highlightStyle = hlStyle != null && i == selpos ? hlStyle : null;
                            if (altstyle != null && highlightStyle == null && y < 0d)
                                highlightStyle = altstyle;

                            // Custom symbols are anchored at the bar's horizontal centre and y1.
                            if (customSymbols)
                                DrawCustomSymbol(engine, series, i, 0.5 * (x0 + x1), y1, r, highlightStyle);
                            else
                                DrawSymbol(engine, r, highlightStyle);
                            // The tag records the cumulative stack top (sy + y) as the point's
                            // value, so hit tests report the stacked total.
                            area.Tag = new DataPoint(sindex, i, x, sy + y);
                            HitTester.Add(area, sindex);
                        }
                        else
                        {
                            // Side-by-side slot: the cluster starts half a width left of x, and
                            // this series takes slot globalnum. Example: x 3, width 0.7, w 0.35,
                            // globalnum 1 gives 3.0..3.35.
                            double x0 = x - 0.5 * width + globalnum * w;
                            double x1 = x - 0.5 * width + (globalnum + 1) * w;

                            if (x0 < zeroX && x1 < zeroX || x0 > maxX && x1 > maxX)
                                continue;
                            x0 = axis_x.Convert(x0);
                            x1 = axis_x.Convert(x1);
                            if (!DataUtils.IsValid(x0) || !DataUtils.IsValid(x1))
                                continue;

                            double yp = axis_y.Convert(y);
                            // The bar spans from the converted value to the converted baseline,
                            // whichever is above.
                            _Rect r = new _Rect(Math.Min(x0, x1), Math.Min(yp, originx), Math.Abs(x1 - x0), Math.Abs(originx - yp));

                            // check ClusterSize property
                            if (clMinSize > 0)
                            {
                                // With a fixed cluster size, each slot gets cap/total and is
                                // pulled toward the category centre, not the slot centre. Example:
                                // slots 40 wide, cap 20 (10 each), factor 0.75; slot 0 moves from
                                // C-40 to C-10, and slot 1 stays at C, so the two bars meet at the
                                // centre C.
                                double relWidth = clMinSize / total;
                                double factor = 1d - relWidth / r.Width;
                                if (factor < 0d)
                                {
                                    factor = 0d;
                                }

                                double center = axis_x.Convert(x);
                                r.Left += ((center - r.Left) * factor);
                                r.Width = Math.Min(relWidth, r.Width);
                            }

                            RectArea area = new RectArea(r);
                            _Style highlightStyle = hlStyle != null && i == selpos ? hlStyle : null;
                            if (altstyle != null && highlightStyle == null && y < 0d)
                                highlightStyle = altstyle;

                            if (customSymbols)
                                DrawCustomSymbol(engine, series, i, 0.5 * (x0 + x1), yp, r, highlightStyle);
                            else
                                DrawSymbol(engine, r, highlightStyle);
                            // A ranged bar's tag reports the data value at the rectangle's top
                            // edge rather than y.
                            if (ranged)
                                area.Tag = new DataPoint(sindex, i, x, axis_y.ConvertBack(r.Top));
                            else
                                area.Tag = new DataPoint(sindex, i, x, y);
                            HitTester.Add(area, sindex);
                        }
                    }
                }
            }
            else
            {
                // bypass exceptions soon to be
                if (origincoord < axis_x.GetMin())
                {
                    origincoord = axis_x.GetMin();
                }
                else if (origincoord > axis_x.GetMax())
                {
                    origincoord = axis_x.GetMax();
                }
                // Rotated layout mirrors the branch above: categories run along axis_y and values
                // along axis_x. The baseline is clamped and converted with axis_x.
                double originx = axis_x.Convert(origincoord);
                double zeroY = axis_y.GetMin();
                double maxY = axis_y.GetMax();

                for (int i = 0; i < nums; i++)
                {
                    double x = xvals != null ? xvals[i] : i;
                    double y = yvals[i];
                    originx = axis_x.Convert(GetSymbolOrigin(series, origincoord, i, nums));
                    if (ranged)
                    {
                        var value = rvals[i];
                        if (DataUtils.IsValid(value))
                        {
                            originx = axis_x.Convert(value);
                        }
                    }

                    var syleSel = GetSymbolStyle(series, i, nums);

                    if (syleSel != null)
                    {
                        fill = syleSel.Fill;
                        stroke = syleSel.Stroke;
                    }

                    engine.SetFill(fill);
                    engine.SetStroke(stroke);
                    engine.SetStrokeThickness(style.StrokeThickness);
                    engine.SetStrokePattern(style.StrokePattern);

                    if (DataUtils.IsValid(x) && DataUtils.IsValid(y))
                    {
                        if (stacked)
                        {
                            // y0 and y1 here are category extents on axis_y. Along with x0 and x1,
                            // these variables keep their roles swapped for the rest of this
                            // branch.
                            double y0 = x - 0.5 * width;
                            double y1 = x + 0.5 * width;

                            if (y0 < zeroY && y1 < zeroY || y0 > maxY && y1 > maxY)
                                continue;
                            y0 = axis_y.Convert(y0);
                            y1 = axis_y.Convert(y1);

                            double x0 = 0.0;
                            double x1 = 0.0;
                            if (stacked100)
                            {
                                if (groupLen > 1)
                                {
                                    var groupIndex = -1;
                                    _dataInfo.GroupData.TryGetValue(sindex, out groupIndex);
                                    var stackedSumValue = _dataInfo.getStackedAbsSum(groupIndex, x);
                                    y = double.IsNaN(stackedSumValue) || stackedSumValue == 0.0 ? 0.0 : y / stackedSumValue;
                                }
                                else
                                {
                                    var stackedSumValue = _dataInfo.getStackedAbsSum(x);
                                    y = double.IsNaN(stackedSumValue) || stackedSumValue == 0.0 ? 0.0 : y / stackedSumValue;
                                }
                            }

                            double sy = 0.0;
                            _Rect r = _Rect.Empty;
                            if (groupLen > 1)
                            {
                                Dictionary<int, double> ddata = null;
                                var globalIndex = 0;
                                _dataInfo.GroupData?.TryGetValue(sindex, out globalIndex);

                                if (y > 0.0)
                                {
                                    stackGroupPos.TryGetValue(x, out ddata);
                                    if (ddata != null)
                                        ddata.TryGetValue(globalIndex, out sy);
                                }
                                else
                                {
                                    stackGroupNeg.TryGetValue(x, out ddata);
                                    if (ddata != null)
                                        ddata.TryGetValue(globalIndex, out sy);
                                }

                                // The trailing true makes GetStackedItemRect lay group shares
                                // along the vertical category extent.
                                r = GetStackedItemRect(axis_x, x, y, y0, y1, sindex, groupLen, true);
                            }
                            else
                            {
                                if (y > 0.0)
                                {
                                    stackPos.TryGetValue(x, out sy);
                                    x0 = axis_x.Convert(sy);
                                    x1 = axis_x.Convert(sy + y);
                                    stackPos[x] = sy + y;
                                }
                                else
                                {
                                    stackNeg.TryGetValue(x, out sy);
                                    x0 = axis_x.Convert(sy);
                                    x1 = axis_x.Convert(sy + y);
                                    stackNeg[x] = sy + y;
                                }
                                r = new _Rect(Math.Min(x0, x1), Math.Min(y0, y1), Math.Abs(x1 - x0), Math.Abs(y1 - y0));
                            }

                            // check ClusterSize property
                            if (clMinSize > 0d)
                            {
                                // The same width cap as the unrotated branch, applied to height
                                // and top.
                                double factor = 1d - clMinSize / r.Height;
                                if (factor < 0d)
                                {
                                    factor = 0d;
                                }

                                double center = r.Top + 0.5 * r.Height;
                                r.Top += ((center - r.Top) * factor);
                                r.Height = Math.Min(clMinSize, r.Height);
                            }

                            RectArea area = new RectArea(r);
                            _Style highlightStyle = hlStyle != null && i == selpos ? hlStyle : null;
                            if (altstyle != null && highlightStyle == null && y < 0d)
                                highlightStyle = altstyle;

                            if (customSymbols)
                                DrawCustomSymbol(engine, series, i, x1, 0.5 * (y0 + y1), r, highlightStyle);
                            else
                                DrawSymbol(engine, r, highlightStyle);
                            // DataPoint takes the value first and the category second in the
                            // rotated layout.
                            area.Tag = new DataPoint(sindex, i, sy + y, x);
                            HitTester.Add(area, sindex);
                        }
                        else
                        {
                            // Slot layout along the vertical category axis, using the same slot
                            // arithmetic as the unrotated case.
                            double y0 = x - 0.5 * width + globalnum * w;
                            double y1 = x - 0.5 * width + (globalnum + 1) * w;

                            if (y0 < zeroY && y1 < zeroY || y0 > maxY && y1 > maxY)
                                continue;
                            y0 = axis_y.Convert(y0);
                            y1 = axis_y.Convert(y1);

                            double yp = axis_x.Convert(y);

                            // The bar spans horizontally between the converted value and the
                            // baseline.
                            _Rect r = new _Rect(Math.Min(yp, originx), Math.Min(y0, y1), Math.Abs(originx - yp), Math.Abs(y1 - y0));

                            // check ClusterSize property
                            if (clMinSize > 0d)
                            {
                                // The per-slot cap is pulled toward the converted category centre
                                // on axis_y.
                                double relWidth = clMinSize / total;
                                double factor = 1d - relWidth / r.Height;
                                if (factor < 0d)
                                {
                                    factor = 0d;
                                }

                                double center = axis_y.Convert(x);
                                r.Top += ((center - r.Top) * factor);
                                r.Height = Math.Min(relWidth, r.Height);
                            }

                            RectArea area = new RectArea(r);
                            _Style highlightStyle = hlStyle != null && i == selpos ? hlStyle : null;
                            if (altstyle != null && highlightStyle == null && y < 0d)
                                highlightStyle = altstyle;

                            if (customSymbols)
                                DrawCustomSymbol(engine, series, i, yp, 0.5 * (y0 + y1), r, highlightStyle);
                            else
                                DrawSymbol(engine, r, highlightStyle);
                            // A ranged bar's tag reports the data value at the rectangle's right
                            // edge.
                            if (ranged)
                                area.Tag = new DataPoint(sindex, i, axis_x.ConvertBack(r.Right), x);
                            else
                                area.Tag = new DataPoint(sindex, i, y, x);
                            HitTester.Add(area, sindex);
                        }
                    }
                }
            }

            engine.SetClipRect(null);
            // Moves the slot counter on, so the next column series on this axis takes the next
            // slot. Calls must come in series order between Clear calls.
            if (!skipcount && ipaxis >= 0)
                seriesPerAxis[1, ipaxis]++;
        }

        void Stackplotter()
        {
        }

        /// <summary>
        /// Builds the rectangle for one item of a grouped stack and adds it to that group's running
        /// total for datax. The category extent (stableValue0..stableValue1, already converted) is
        /// cut into groupLen equal shares, and the series' group takes the share at its position.
        /// </summary>
        _Rect GetStackedItemRect(IAxis axis, double datax, double datay, double stableValue0, double stableValue1, int si, int groupLen, bool isRotated = false)
        {
            _Rect r = _Rect.Empty;
            double y0 = 0.0, y1 = 0.0, sy = 0.0;
            var gdata = _dataInfo.GroupData;
            var gindex = 0;
            gdata.TryGetValue(si, out gindex);
            // pos is the group's position among the distinct group values, in GroupData's
            // enumeration order. A series missing from GroupData counts as group 0.
            var pos = gdata.Values.Distinct().ToList().IndexOf(gindex);

            Dictionary<int, double> subDict = null;

            // Strictly positive values stack on the positive side; zero and negatives go to the
            // negative side.
            if (datay > 0.0)
            {
                stackGroupPos.TryGetValue(datax, out subDict);
                if (subDict != null)
                    subDict.TryGetValue(gindex, out sy);
                y0 = axis.Convert(sy);
                y1 = axis.Convert(sy + datay);

                if (!stackGroupPos.Keys.Contains(datax))
                    stackGroupPos.Add(datax, new Dictionary<int, double>());

                // The running total is stored back so the next series in this group and category
                // starts from the new top.
                stackGroupPos[datax][gindex] = sy + datay;
            }
            else
            {

                stackGroupNeg.TryGetValue(datax, out subDict);
                if (subDict != null)
                    subDict.TryGetValue(gindex, out sy);
                y0 = axis.Convert(sy);
                y1 = axis.Convert(sy + datay);

                if (!stackGroupNeg.Keys.Contains(datax))
                    stackGroupNeg.Add(datax, new Dictionary<int, double>());

                stackGroupNeg[datax][gindex] = sy + datay;
            }

            // Example: extent 100..160 with groupLen 3 gives shares of 20. Unrotated, pos 1 spans
            // left 120, width 20; rotated, shares count down from the larger end, so pos 0 spans
            // top 140, height 20.
            if (isRotated)
                r = new _Rect(
                    Math.Min(y0, y1),
                    Math.Max(stableValue0, stableValue1) - Math.Abs(stableValue1 - stableValue0) / groupLen * (pos + 1),
                    Math.Abs(y1 - y0),
                    Math.Abs(stableValue1 - stableValue0) / groupLen);
            else
                r = new _Rect(
                    Math.Min(stableValue0, stableValue1) + Math.Abs(stableValue1 - stableValue0) / groupLen * pos,
                    Math.Min(y0, y1),
                    Math.Abs(stableValue1 - stableValue0) / groupLen,
                    Math.Abs(y1 - y0));

            return r;
        }

        /// <summary>
        /// A non-null style overrides the fill and stroke already set on the engine, but only for
        /// this rectangle, because PlotSeries sets them again before the next point.
        /// </summary>
        void DrawSymbol(IRenderEngine engine, _Rect rect, _Style style)
        {
            if (style != null)
            {
                engine.SetFill(style.Fill);
                style.SetStroke(engine);
            }

            engine.DrawRect(rect.Left, rect.Top, rect.Width, rect.Height);
        }

        /// <summary>
        /// Gives the series a chance to draw the point itself. x and y are the anchor position in
        /// plot coordinates that PlotSeries chose.
        /// </summary>
        void DrawCustomSymbol(IRenderEngine engine, ISeries series, int i, double x, double y, _Rect rect, _Style style)
        {
            if (style != null)
            {
                engine.SetFill(style.Fill);
                style.SetStroke(engine);
            }

            // The default rectangle is drawn only when OnSymbolRendering returns true.
            if (series.OnSymbolRendering(engine, i, x, y))
            {
                engine.DrawRect(rect.Left, rect.Top, rect.Width, rect.Height);
            }
            // Called after every rendering attempt, whether or not the rectangle was drawn.
            series.OnSymbolRendered(engine, i, x, y);
        }
    }
}
