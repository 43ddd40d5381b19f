/*
 * Draws area charts: each series becomes a filled polygon plus a stroked outline, which can be
 * splined, stepped, stacked, ranged between low and high values, or drawn on a radar chart.
 * AdjustLimits widens the value range before layout. PlotSeries converts one series to pixel
 * points and registers hit-test areas. It then closes the polygon against the origin line, a stack
 * baseline or the series' low values, and fills and strokes it. Invalid values either split the
 * series into separate runs drawn by DrawNaNs, or are skipped so their neighbours join. Stack
 * totals live in the inherited stackPos and stackNeg dictionaries, so series stack in the order
 * PlotSeries is called until Clear resets them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

namespace C1.Chart.Plotters
{
    /// <summary>
    /// Plotter for area series; the Flags property selects spline or step outlines, and the chart's
    /// Stacking setting selects stacking.
    /// </summary>
    internal class AreaPlotter : BasePlotter
    {
        public AreaPlotter(IChart chart, DataInfo dataInfo) : base(chart, dataInfo) { }

        /// <summary>
        /// Widens the value range of the plot rectangle so the area shapes fit: it adds room for
        /// spline overshoot, the high values of ranged series and the origin the areas are filled
        /// to. The value range is the horizontal span when the chart is rotated and the vertical
        /// span otherwise; log axes are left alone.
        /// </summary>
        public override _Rect AdjustLimits(_Rect plotRect)
        {
            // prepare to render splines that may go beyond data limits
            if ((Flags & PlotterFlags.Splines) != 0)
            {
                if (_chart.IsRotated())
                {
                    if (double.IsNaN(_chart.AxisX.LogBase))
                    {
                        var min = plotRect.Left;
                        var max = plotRect.Right;
                        // Pads 10% of the range on each side; for a range of 0 to 100, k is 10 and
                        // the range becomes -10 to 110.
                        var k = 0.1 * (max - min);
                        min -= k;
                        max += k;
                        plotRect.Left = min;
                        plotRect.Width = max - min;
                    }
                }
                else
                {
                    if (double.IsNaN(_chart.AxisY.LogBase))
                    {
                        var min = plotRect.Top;
                        var max = plotRect.Bottom;
                        var k = 0.1 * (max - min);
                        min -= k;
                        max += k;
                        plotRect.Top = min;
                        plotRect.Height = max - min;
                    }
                }
            }

            // The base implementation returns the rectangle unchanged; the high-value and origin
            // expansion below works on its result.
            var r = base.AdjustLimits(plotRect);

            if (_chart.IsRotated())
            {
                if (double.IsNaN(_chart.AxisX.LogBase))
                {
                    var xmin = plotRect.Left;
                    var xmax = plotRect.Right;
                    for (var i = 0; i < _chart.Series.Count; i++)
                    {
                        var ser = _chart.Series[i];
                        if (IsRanged(ser))
                        {
                            var vals = ser.GetValues((int)ChartSeriesDescriptorIndex.HighValues);
                            // Stretches the range by each high value that lies below the current
                            // minimum or above the current maximum.
                            vals.ToList().ForEach(v => { if (v < xmin) { xmin = v; } else if (v > xmax) { xmax = v; } });
                        }
                    }

                    // Areas are filled to the other axis' Origin, or to 0 when it is unset, so the
                    // range is extended to reach it; data spanning 5..20 with no origin gives a
                    // range of 0..20.
                    var y0 = double.IsNaN(_chart.AxisY.Origin) ? 0.0 : _chart.AxisY.Origin;
                    if (double.IsNaN(_chart.AxisY.LogBase) && _chart.Series.Count > 0)
                    {
                        if (y0 > xmax)
                            xmax = y0;
                        else if (y0 < xmin)
                            xmin = y0;
                    }

                    r.Left = xmin;
                    r.Width = xmax - xmin;
                }
            }
            else
            {
                if (double.IsNaN(_chart.AxisY.LogBase))
                {
                    var ymin = r.Top;
                    var ymax = r.Bottom;
                    for (var i = 0; i < _chart.Series.Count; i++)
                    {
                        var ser = _chart.Series[i];
                        if (IsRanged(ser))
                        {
                            var vals = ser.GetValues((int)ChartSeriesDescriptorIndex.HighValues);
                            // Same stretch for a regular chart, where the values run along the
                            // vertical span of the rectangle.
                            vals.ToList().ForEach(v => { if (v < ymin) { ymin = v; } else if (v > ymax) { ymax = v; } });
                        }
                    }

                    var x0 = double.IsNaN(_chart.AxisX.Origin) ? 0.0 : _chart.AxisX.Origin;
                    if (double.IsNaN(Chart.AxisY.LogBase) && _chart.Series.Count > 0)
                    {
                        if (x0 > ymax)
                            ymax = x0;
                        else if (x0 < ymin)
                            ymin = x0;
                    }

                    r.Top = ymin;
                    r.Height = ymax - ymin;
                }
            }

            // The expanded rectangle passes through the base hook once more before it is returned.
            return base.AdjustLimits(r);
        }

        /// <summary>
        /// Bundles what DrawNaNs needs in one argument: the engine, the axes, the pixel outline
        /// points, the stack baseline points (xvals0, yvals0) and the style.
        /// </summary>
        class RenderContext
        {
            public IRenderEngine engine;
            public IAxis ax;
            public IAxis ay;
            public List<double> xvals;
            public List<double> yvals;
            public List<double> xvals0;
            public List<double> yvals0;
            public object stroke;
            public object fill;
            public double swidth;
        }

        /// <summary>
        /// Returns the value the areas are filled down to: the axis Origin, or 0 when unset,
        /// clamped into the value axis' current range. For a Y range of 5..20 and no origin, 0 is
        /// clamped up to 5, so the areas fill to the bottom of the plot.
        /// </summary>
        private double CalcOrigin()
        {
            double origin = 0;
            var chart = _chart;
            if (chart.IsRotated())
            {
                origin = !double.IsNaN(chart.AxisY.Origin) ? chart.AxisY.Origin : 0;
                if (origin > chart.AxisX.GetMax())
                    origin = chart.AxisX.GetMax();
                else if (origin < chart.AxisX.GetMin())
                    origin = chart.AxisX.GetMin();
            }
            else
            {
                origin = !double.IsNaN(chart.AxisX.Origin) ? chart.AxisX.Origin : 0;
                if (origin > chart.AxisY.GetMax())
                    origin = chart.AxisY.GetMax();
                else if (origin < chart.AxisY.GetMin())
                    origin = chart.AxisY.GetMin();
            }
            return origin;
        }

        /// <summary>
        /// A series is ranged when it supplies a non-empty HighValues array; its primary values at
        /// index 0 then act as the low edge of the band.
        /// </summary>
        private bool IsRanged(ISeries series)
        {
            double[] highs = series.GetValues((int)ChartSeriesDescriptorIndex.HighValues);
            if (highs != null && highs.Length > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Renders one series. It reads the values, sorts them by X when X values exist, and
        /// converts each point to pixels while building stack totals and hit areas. It then picks
        /// colors and either draws run by run through DrawNaNs or builds one closed polygon, fills
        /// it and strokes its data edge. Index 0 holds the Y (or low) values and index 1 the X
        /// values; without X values the point index serves as X.
        /// </summary>
        public override void PlotSeries(IRenderEngine engine, ISeries series)
        {
            // get axes
            var ax = GetAxisX(series);
            var ay = GetAxisY(series);

            // get conversions
            var cvtx = GetConvertFuncX(ax, ay);
            var cvty = GetConvertFuncY(ax, ay);

            var list = GetSeries();
            var plotRect = GetClipRect(ax, ay);
            // The position in the series list supplies the palette index and the hit-test series
            // index.
            int iser = list.IndexOf(series);

            var yvals = series.GetValues(0);
            var svals = series.GetValues(1);
            bool isRanged = IsRanged(series);
            List<double> listLows = null;
            List<double> yvals0 = null;

            // Copies the lows and highs so each pair can be put into low-then-high order; a point
            // given as 8..3 becomes low 3, high 8.
            if (isRanged && yvals != null)
            {
                listLows = series.GetValues(0).ToList();
                yvals0 = series.GetValues((int)ChartSeriesDescriptorIndex.HighValues).ToList();
                for (int i = 0; i < yvals.Length; i++)
                {
                    if (yvals0[i] < listLows[i])
                    {
                        var temp = listLows[i];
                        listLows[i] = yvals0[i];
                        yvals0[i] = temp;
                    }
                }
            }
            // Without primary values there is nothing to draw.
            if (yvals == null)
                return;

            yvals = TransformValues(yvals, AxisType.Y, series);
            svals = TransformValues(svals, AxisType.X, series);

            // Only as many points as both arrays cover are used; 10 Y values with 8 X values give
            // 8 points.
            var count = yvals.Length;
            var parsedx = true;
            if (svals == null)
            {
                parsedx = false;
                // Zero-filled placeholder; while parsedx is false, the loop uses the point index
                // instead of these entries.
                svals = new double[count];
            }
            else if (svals.Length < count) count = svals.Length;

            if (count == 0) return;

            if (parsedx)
            {
                // Sorting works on a clone, so the array obtained above stays in its original
                // order while X and Y are reordered together.
                yvals = (double[])yvals.Clone();
                if (isRanged)
                {
                    // Sorts a copy of X together with the indices 0..n-1 to get the permutation
                    // that orders X, then applies it to the lows and highs. For X values 3, 1, 2
                    // the order is 1, 2, 0, so the lows become lows[1], lows[2], lows[0].
                    var order = Enumerable.Range(0, svals.Length).ToArray();
                    Array.Sort((double[])svals.Clone(), order);
                    var lows = listLows.ToList();
                    var highs = yvals0.ToList();
                    for (int i = 0; i < order.Length; i++)
                    {
                        listLows[i] = lows[order[i]];
                        yvals0[i] = highs[order[i]];
                    }
                }
                Array.Sort(svals, yvals); // both arrays will be sorted by X!
            }

            var xvals = new List<double>();
            var yvals1 = new List<double>();
            var xvals0 = new List<double>();
            var yvals01 = new List<double>();
            List<double> spx = null;
            List<double> spy = null;
            var stacking = this.Chart.Stacking;
            var doStacking = stacking != Stacking.None;
            var stacked100pc = stacking == Stacking.Stacked100pc;
            if (IsCustomChartType(series))
            { // do not stack custom charts, like bubble
                doStacking = stacked100pc = false;
            }
            var rotated = Chart.IsRotated();
            // On radar charts the baseline corners, symbols and polygon splitting are all skipped.
            var isRadarPolar = Chart is IRadarChart;

            bool anyNaNs = false;
            // When true, invalid points are dropped so their neighbours connect; when false, they
            // leave NaN markers that DrawNaNs treats as gaps.
            var interpolateNaNs = GetOption<bool>("InterpolateNulls");
            // A positive length makes DrawAreaBuffered split large polygons; radar charts use 0,
            // which never splits.
            maxBufLen = isRadarPolar ? 0 : RenderUtils.GetValue<int>(engine, "DrawPolygonBufferLength");

            // The smallest and largest X seen, used for the two origin corners of a plain area.
            // Both are updated before the validity test, so invalid points count too.
            double maxIndex = double.NaN;
            double minIndex = double.NaN;

            var origin = CalcOrigin();

            // Custom symbols are drawn only for non-stacked, non-radar areas.
            var renderSymbols = series.HasCustomSymbol && !doStacking && !isRadarPolar;
            if (renderSymbols)
            {
                spx = new List<double>();
                spy = new List<double>();
            }

            for (int i = 0; i < count; i++)
            {
                var index = parsedx ? svals[i] : i;
                var xx = yvals[i];

                if (double.IsNaN(maxIndex) || index > maxIndex)
                {
                    maxIndex = index;
                }
                if (double.IsNaN(minIndex) || index < minIndex)
                {
                    minIndex = index;
                }

                // Invalid X or Y: with interpolation off, a NaN pair keeps the list aligned and
                // marks a gap. When stacking, a NaN baseline pair is added as well.
                if (!DataUtils.IsValid(index, xx))
                {
                    anyNaNs = true;
                    if (!interpolateNaNs)
                    {
                        xvals.Add(double.NaN);
                        yvals1.Add(double.NaN);
                        if (doStacking)
                        {
                            xvals0.Add(double.NaN);
                            yvals01.Add(double.NaN);
                        }
                    }
                    continue;
                }

                // Pixel position along the category axis; the regular-chart branch below
                // recomputes it.
                double y = rotated ? cvty(xx, index) : cvtx(index, xx);

                if (doStacking)
                {
                    // For 100% stacking, each value becomes its share of the absolute total at
                    // this X; with 30 and -10 at the same X the sum is 40, giving 0.75 and -0.25.
                    if (stacked100pc)
                    {
                        var sum = _dataInfo.getStackedAbsSum(index);
                        xx = (sum != 0) ? (xx / sum) : 0;
                    }

                    // Positive values stack on the running positive total at this X, and negative
                    // values on the negative one; the previous total becomes this series'
                    // baseline. With earlier series totalling 5 here and a value of 3, min is 5
                    // and the new top is 8.
                    double min = 0;
                    if (xx >= 0)
                    {
                        if (!stackPos.TryGetValue(index, out min))
                            min = 0;
                        xx = min + xx;
                        stackPos[index] = xx;
                    }
                    else
                    {
                        if (!stackNeg.TryGetValue(index, out min))
                            min = 0;
                        xx = min + xx;
                        stackNeg[index] = xx;
                    }

                    // The baseline value is clamped to the value axis minimum, so the lower edge
                    // never goes below the visible axis, then converted to pixels.
                    if (rotated)
                    {
                        if (min < ax.GetMin())
                            min = ax.GetMin();
                        xvals0.Add(ax.Convert(min));
                        yvals01.Add(y);
                    }
                    else
                    {
                        xvals0.Add(cvtx(index, min));
                        if (min < ay.GetMin())
                            min = ay.GetMin();
                        yvals01.Add(cvty(index, min));
                    }
                }

                // Rotated charts put values on the horizontal axis: the X pixel comes from the
                // value and the Y pixel from the category position.
                if (rotated)
                {
                    var xy = ax.Convert(xx);
                    if (!double.IsNaN(y) && !double.IsNaN(xy))
                    {
                        // A ranged series traces its high values here; the lows are appended in
                        // reverse later to close the band.
                        if (isRanged)
                        {
                            var xy0 = ax.Convert(yvals0[i]);
                            xvals.Add(xy0);
                            yvals1.Add(y);
                        }
                        else
                        {
                            xvals.Add(xy);
                            yvals1.Add(y);
                        }

                        // A hit circle is added only for points inside the clip rectangle, tagged
                        // with the series index, the point index and the value (the high for
                        // ranged series). This branch passes the value before X, while the regular
                        // branch passes X before the value.
                        if (plotRect.Contains(xy, y))
                        {
                            var area = new CircleArea(new _Point(xy, y), DEFAULT_SYM_SIZE);
                            if (isRanged)
                                area.Tag = new DataPoint(iser, i, yvals0[i], index);
                            else
                                area.Tag = new DataPoint(iser, i, xx, index);
                            HitTester.Add(area, iser);
                        }
                    }
                    else
                    {
                        // A value whose pixel conversion yields NaN also becomes a gap, unless
                        // stacking or interpolation is on.
                        anyNaNs = true;
                        if (!doStacking && !interpolateNaNs)
                        {
                            xvals.Add(double.NaN); yvals1.Add(double.NaN);
                        }
                    }
                }
                else
                {
                    // regular chart: swap X and Y
                    var xy = cvty(index, xx);
                    y = cvtx(index, xx);
                    if (!double.IsNaN(y) && !double.IsNaN(xy))
                    {
                        if (isRanged)
                        {
                            var xy0 = ay.Convert(yvals0[i]);
                            xvals.Add(y);
                            yvals1.Add(xy0);
                        }
                        else
                        {
                            xvals.Add(y);
                            yvals1.Add(xy);
                        }

                        if (plotRect.Contains(y, xy))
                        {
                            var area = new CircleArea(new _Point(y, xy), DEFAULT_SYM_SIZE);
                            if (isRanged)
                                area.Tag = new DataPoint(iser, i, index, yvals0[i]);
                            else
                                area.Tag = new DataPoint(iser, i, index, xx);
                            HitTester.Add(area, iser);
                        }
                    }
                    else
                    {
                        anyNaNs = true;
                        if (!doStacking && !interpolateNaNs)
                        {
                            xvals.Add(double.NaN);
                            yvals1.Add(double.NaN);
                        }
                    }
                }
            }

            var style = GetStyle(series);

            var i0 = list.IndexOf(series);
            var stroke = style.Stroke;
            var fill = style.Fill;
            // With no style colors, both stroke and fill come from the palette entry for the
            // series index, and the fill is made partly transparent.
            if (stroke == null && fill == null)
            {
                stroke = fill = _chart.GetColor(i0);
                fill = AddTransparency(fill); // pull fill colors towards transparent
            }
            else if (fill == null && IsSelected(series))
            { // series selection: use distinct palette color to fill (if not otherwise specified)
                fill = _chart.GetColor(i0);
                fill = AddTransparency(fill); // pull fill colors towards transparent
            }
            var swidth = style.StrokeThickness;

            // Clipping to the plot area is skipped while the chart animates; the clip is cleared
            // at the end either way.
            if (!IsAnimating)
                engine.SetClipRect(plotRect);
            // Symbol positions are copied now, before spline, step or closing points are added to
            // the lists.
            if (renderSymbols)
            {
                spx.AddRange(xvals);
                spy.AddRange(yvals1);
            }

            // Gaps kept as NaN mean each unbroken run must be drawn on its own.
            if (!interpolateNaNs & anyNaNs)
            {
                var rc = new RenderContext
                {
                    engine = engine,
                    ax = ax, ay = ay,
                    fill = fill, stroke = stroke, swidth = swidth,
                    xvals = xvals, yvals = yvals1,
                    xvals0 = xvals0, yvals0 = yvals01
                };
                DrawNaNs(rc, iser, count, listLows, origin, rotated, doStacking, isRadarPolar, isRanged);
            }
            else
            {
                // Spline or step conversion runs before closing points are added, so only the data
                // edge is curved or stepped.
                ConvertPoints(xvals, yvals1);

                if (doStacking)
                {
                    ConvertPoints(xvals0, yvals01);
                    // On a radar chart, every series after the first repeats its first top and
                    // baseline point to close both loops, then appends the reversed baseline so
                    // the fill lies between them. The first series is filled from its own outline
                    // alone.
                    if (isRadarPolar)
                    {
                        if (iser > 0)
                        {
                            xvals.Add(xvals[0]); yvals1.Add(yvals1[0]);
                            xvals0.Add(xvals0[0]); yvals01.Add(yvals01[0]);
                            xvals0.Reverse(); yvals01.Reverse();
                            xvals.AddRange(xvals0);
                            yvals1.AddRange(yvals01);
                        }
                    }
                    else
                    {
                        // The reversed baseline makes the polygon run along the top and back along
                        // the bottom: tops t0, t1, t2 and bases b0, b1, b2 give t0 t1 t2 b2 b1 b0.
                        xvals0.Reverse(); yvals01.Reverse();
                        xvals.AddRange(xvals0);
                        yvals1.AddRange(yvals01);
                    }
                }
                else
                {
                    if (!isRadarPolar)
                    {
                        // With interpolation on, NaN lows and highs are removed, leaving only
                        // numeric lows for the closing edge.
                        if (interpolateNaNs & isRanged)
                        {
                            var listVals = new List<double>();
                            foreach (var val in listLows)
                            {
                                if (!double.IsNaN(val))
                                    listVals.Add(val);
                            }
                            listLows.Clear();
                            listLows.AddRange(listVals);
                            listVals.Clear();
                            foreach (var val in yvals0)
                            {
                                if (!double.IsNaN(val))
                                    listVals.Add(val);
                            }
                            yvals0.Clear();
                            yvals0.AddRange(listVals);
                            listVals.Clear();
                        }
                        if (rotated)
                        {
                            if (isRanged)
                            {
                                // Walks the lows backwards, pairing each one with the category
                                // pixel at the same position, so the band returns along its lower
                                // edge.
                                for (int i = listLows.Count - 1; i >= 0; i--)
                                {
                                    var index = parsedx ? svals[i] : i;
                                    var lowvalue = listLows[i];
                                    var xy = ax.Convert(lowvalue);
                                    yvals1.Add(yvals1[i]);
                                    xvals.Add(xy);
                                }
                            }
                            else
                            {
                                // Closes the area with two corners on the origin line, first at
                                // the largest X and then at the smallest. The outline therefore
                                // drops from the last point to the origin and returns under the
                                // first.
                                yvals1.Add(ay.Convert(maxIndex));
                                yvals1.Add(ay.Convert(minIndex));
                                xvals.Add(ax.Convert(origin));
                                xvals.Add(ax.Convert(origin));
                            }
                        }
                        else
                        {
                            if (isRanged)
                            {
                                for (int i = listLows.Count - 1; i >= 0; i--)
                                {
                                    var index = parsedx ? svals[i] : i;
                                    var lowvalue = listLows[i];
                                    var xy = cvty(index, lowvalue);
                                    xvals.Add(xvals[i]);
                                    yvals1.Add(xy);
                                }
                            }
                            else
                            {
                                // Same two origin corners, with the roles of the axes swapped for
                                // a regular chart.
                                xvals.Add(ax.Convert(maxIndex));
                                xvals.Add(ax.Convert(minIndex));
                                yvals1.Add(ay.Convert(origin));
                                yvals1.Add(ay.Convert(origin));
                            }
                        }
                    }
                }

                engine.SetFill(fill);
                engine.SetStroke(null);
                // The fill is drawn without a stroke so the closing edges are not outlined.
                DrawAreaBuffered(engine, xvals.ToArray(), yvals1.ToArray(), maxBufLen, rotated, doStacking);

                // Removes the closing points again so the stroke follows only the data edge: the
                // appended baseline when stacked, or the two origin corners otherwise. Ranged
                // series keep their low edge, so both edges are stroked; radar series keep every
                // point.
                if (!isRadarPolar)
                {
                    if (doStacking)
                    {
                        xvals.RemoveRange(xvals.Count - xvals0.Count, xvals0.Count);
                        yvals1.RemoveRange(yvals1.Count - yvals01.Count, yvals01.Count);
                    }
                    else
                    {
                        if (!isRanged)
                        {
                            xvals.RemoveRange(xvals.Count - 2, 2);
                            yvals1.RemoveRange(yvals1.Count - 2, 2);
                        }
                    }
                }

                // stroke last points
                engine.SetStroke(stroke);
                engine.SetStrokeThickness(swidth);
                engine.SetStrokePattern(style.StrokePattern);
                engine.SetFill(null);
                engine.DrawLines(xvals.ToArray(), yvals1.ToArray());
                // The stroked outline also becomes a line hit area for the series.
                HitTester.Add(new LinesArea(xvals, yvals1), iser);
            }

            if (renderSymbols)
            {
                // Only stored points inside the plot rectangle raise the symbol events, with their
                // list position and pixel coordinates; NaN entries fail IsValid and are skipped.
                count = Math.Min(spx.Count, spy.Count);
                for (int i = 0; i < count; i++)
                {
                    var x = spx[i];
                    var y = spy[i];
                    if (IsValid(x, y, plotRect))
                    {
                        series.OnSymbolRendering(engine, i, x, y);
                        series.OnSymbolRendered(engine, i, x, y);
                    }
                }
            }

            // Clears the clip so later drawing is not restricted.
            engine.SetClipRect(null);
        }

        /// <summary>
        /// Draws a gapped series: NaN entries in xvals split the points into runs. Each run of two
        /// or more points is converted, stroked, registered as a line hit area, closed the same way
        /// as in PlotSeries and filled. Single-point runs are dropped. lows holds the per-point low
        /// values of a ranged series; len bounds the scan, which also stops at the end of xvals.
        /// </summary>
        private void DrawNaNs(RenderContext rc, int iser, int len, List<double> lows, double origin, bool rotated, bool stacked, bool isRadar, bool isRanged)
        {
            var engine = rc.engine;
            var xvals = rc.xvals;
            var yvals = rc.yvals;
            var xvals0 = rc.xvals0;
            var yvals0 = rc.yvals0;
            var xv = new List<double>();
            var yv = new List<double>();

            List<double> lows2 = null;
            List<double> xv0 = null;
            List<double> yv0 = null;
            // Per-run copies of the lows and the stack baseline points, kept in step with xv and
            // yv.
            if (isRanged) lows2 = new List<double>();
            if (stacked)
            {
                xv0 = new List<double>();
                yv0 = new List<double>();
            }

            for (int i = 0; i < len; i++)
            {
                if (i >= xvals.Count)
                    break;
                if (double.IsNaN(xvals[i]))
                {
                    // A NaN entry ends the current run.
                    if (xv.Count > 1)
                    { // draw lines
                        ConvertPoints(xv, yv);
                        engine.SetStroke(rc.stroke);
                        engine.SetStrokeThickness(rc.swidth);
                        engine.SetFill(null);
                        engine.DrawLines(xv.ToArray(), yv.ToArray());
                        HitTester.Add(new LinesArea(xv, yv), iser);
                        if (!isRadar)
                        {
                            if (rotated)
                            {
                                if (isRanged)
                                {
                                    // Ranged runs close by walking their lows backwards, as in
                                    // PlotSeries.
                                    for (int j = yv.Count - 1; j >= 0; j--)
                                    {
                                        var xy = rc.ax.Convert(lows2[j]);
                                        yv.Add(yv[j]);
                                        xv.Add(xy);
                                    }
                                }
                                else if (stacked)
                                {
                                    xv0.Reverse(); yv0.Reverse();
                                    xv.AddRange(xv0);
                                    yv.AddRange(yv0);
                                }
                                else
                                {
                                    // Non-stacked runs close with two origin-line corners at the
                                    // run's last and first category positions.
                                    yv.Add(yv[yv.Count - 1]);
                                    yv.Add(yv[0]);
                                    xv.Add(rc.ax.Convert(origin));
                                    xv.Add(rc.ax.Convert(origin));
                                }
                            }
                            else
                            {
                                if (isRanged)
                                {
                                    for (int j = xv.Count - 1; j >= 0; j--)
                                    {
                                        var xy = rc.ay.Convert(lows2[j]);
                                        xv.Add(xv[j]);
                                        yv.Add(xy);
                                    }
                                }
                                else if (stacked)
                                {
                                    xv0.Reverse(); yv0.Reverse();
                                    xv.AddRange(xv0);
                                    yv.AddRange(yv0);
                                }
                                else
                                {
                                    xv.Add(xv[xv.Count - 1]);
                                    xv.Add(xv[0]);
                                    yv.Add(rc.ay.Convert(origin));
                                    yv.Add(rc.ay.Convert(origin));
                                }
                            }
                        }

                        // draw filled area
                        engine.SetFill(rc.fill);
                        engine.SetStroke(null);
                        // Ranged runs are filled with the outline stroke set; other runs inside
                        // the loop are filled without a stroke.
                        if (isRanged)
                            engine.SetStroke(rc.stroke);
                        DrawAreaBuffered(engine, xv.ToArray(), yv.ToArray(), maxBufLen, rotated, stacked);
                    }

                    // The run buffers are reset at every gap, whether or not a run was drawn.
                    xv.Clear();
                    yv.Clear();
                    if (isRanged) lows2.Clear();
                    if (stacked)
                    {
                        xv0.Clear();
                        yv0.Clear();
                    }
                }
                else
                { // valid data, just collect the points
                    xv.Add(xvals[i]); yv.Add(yvals[i]);
                    if (isRanged) lows2.Add(lows[i]);
                    if (stacked)
                    {
                        xv0.Add(xvals0[i]);
                        yv0.Add(yvals0[i]);
                    }
                }
            }

            // The run left open after the last gap is drawn the same way.
            if (xv.Count > 1)
            { // draw lines
                ConvertPoints(xv, yv);
                engine.SetStroke(rc.stroke);
                engine.SetStrokeThickness(rc.swidth);
                engine.SetFill(null);
                engine.DrawLines(xv.ToArray(), yv.ToArray());
                HitTester.Add(new LinesArea(xv, yv), iser);
                if (!isRadar)
                {
                    if (rotated)
                    {
                        if (isRanged)
                        {
                            for (int i = yv.Count - 1; i >= 0; i--)
                            {
                                var xy = rc.ax.Convert(lows2[i]);
                                yv.Add(yv[i]);
                                xv.Add(xy);
                            }
                        }
                        else if (stacked)
                        {
                            xv0.Reverse(); yv0.Reverse();
                            xv.AddRange(xv0);
                            yv.AddRange(yv0);
                        }
                        else
                        {
                            yv.Add(yv[yv.Count - 1]);
                            yv.Add(yv[0]);
                            xv.Add(rc.ax.Convert(origin));
                            xv.Add(rc.ax.Convert(origin));
                        }
                    }
                    else
                    {
                        if (isRanged)
                        {
                            for (int i = xv.Count - 1; i >= 0; i--)
                            {
                                var xy = rc.ay.Convert(lows2[i]);
                                xv.Add(xv[i]);
                                yv.Add(xy);
                            }
                        }
                        else if (stacked)
                        {
                            xv0.Reverse(); yv0.Reverse();
                            xv.AddRange(xv0);
                            yv.AddRange(yv0);
                        }
                        else
                        {
                            xv.Add(xv[xv.Count - 1]);
                            xv.Add(xv[0]);
                            yv.Add(rc.ay.Convert(origin));
                            yv.Add(rc.ay.Convert(origin));
                        }
                    }
                }

                // draw filled area
                engine.SetFill(rc.fill);
                // This final run is filled with the outline stroke set, whatever its kind.
                engine.SetStroke(rc.stroke);
                DrawAreaBuffered(engine, xv.ToArray(), yv.ToArray(), maxBufLen, rotated, stacked);
            }
        }

        /// <summary>
        /// Reshapes a pixel outline in place. With the Splines flag, the lists are replaced by the
        /// points returned by Spline.ConvertToSpline; otherwise the Step flag inserts corner
        /// points. With neither flag the lists stay as they are, and Splines wins when both are
        /// set.
        /// </summary>
        void ConvertPoints(List<double> xs, List<double> ys)
        {
            // convert line to curves
            if ((Flags & PlotterFlags.Splines) != 0)
            {
                var res = Spline.ConvertToSpline(xs, ys);
                xs.Clear(); xs.AddRange(res.Xs);
                ys.Clear(); ys.AddRange(res.Ys);
            }
            else if ((Flags & PlotterFlags.Step) != 0)
                CalculateStepPoints(xs, ys);
        }

        /// <summary>
        /// Polygon split length for the series being plotted; it is set at the start of each
        /// PlotSeries call and also read by DrawNaNs.
        /// </summary>
        int maxBufLen;

        // Draws the polygon in several parts when the number of points exceeds the maximum buffer length;
        // consecutive parts overlap by one point.
        void DrawAreaBuffered(IRenderEngine engine, double[] xs, double[] ys, int maxBufferLen, bool rotated, bool stacked)
        {
            int cur;
            var count = xs.Length;
            // Polygons that fit within the limit, or any polygon when the limit is 0, are drawn in
            // one call.
            if (maxBufferLen > 0 && count > maxBufferLen)
            {
                if (stacked)
                {
                    // A stacked polygon is a top edge followed by its reversed baseline, so each
                    // half gets half the limit. Each chunk copies a stretch of the top plus the
                    // mirrored stretch from the end of the array, which is the matching baseline
                    // in reverse. With 20 points (10 on top) and a limit of 8, chunks of 4 are
                    // taken: top 0..3 with array positions 16..19, then top 3..6 with 13..16, and
                    // so on.
                    maxBufferLen = maxBufferLen / 2;

                    for (cur = 0; cur < count / 2; cur += maxBufferLen - 1)
                    {
                        int bufferLength = cur + maxBufferLen >= count / 2 ? count / 2 - cur : maxBufferLen;
                        var xpoints = new double[bufferLength * 2];
                        var ypoints = new double[bufferLength * 2];
                        Array.Copy(xs, cur, xpoints, 0, bufferLength);
                        Array.Copy(ys, cur, ypoints, 0, bufferLength);
                        Array.Copy(xs, count - cur - bufferLength, xpoints, bufferLength, bufferLength);
                        Array.Copy(ys, count - cur - bufferLength, ypoints, bufferLength, bufferLength);
                        engine.DrawPolygon(xpoints, ypoints);
                    }
                }
                else
                {
                    // A plain polygon ends with two closing points, so the loop splits only the
                    // first count minus 2 points. Each chunk gets two extra corners on the closing
                    // line, using the value coordinate of the array's last point. With 12 points
                    // and a limit of 4, the first chunk is points 0..3 plus corners below points 3
                    // and 0, and the next chunk starts at point 3.
                    for (cur = 0; cur < count - 2; cur += maxBufferLen - 1)
                    {
                        int bufferLength = cur + maxBufferLen >= count - 2 ? count - cur : maxBufferLen;
                        var xpoints = new double[bufferLength + 2];
                        var ypoints = new double[bufferLength + 2];
                        Array.Copy(xs, cur, xpoints, 0, bufferLength);
                        Array.Copy(ys, cur, ypoints, 0, bufferLength);
                        if (rotated)
                        {
                            xpoints[bufferLength] = xs[count - 1];
                            xpoints[bufferLength + 1] = xs[count - 1];
                            ypoints[bufferLength] = ypoints[bufferLength - 1];
                            ypoints[bufferLength + 1] = ypoints[0];
                        }
                        else
                        {
                            xpoints[bufferLength] = xpoints[bufferLength - 1];
                            xpoints[bufferLength + 1] = xpoints[0];
                            ypoints[bufferLength] = ys[count - 1];
                            ypoints[bufferLength + 1] = ys[count - 1];
                        }
                        engine.DrawPolygon(xpoints, ypoints);
                    }
                }
            }
            else
                engine.DrawPolygon(xs, ys);
        }

        /// <summary>
        /// Turns a polyline into steps by inserting a corner between each pair of points, working
        /// backwards so insert positions stay valid; n points become 2n-1. In a regular chart the
        /// corner takes the next X and the current Y, so (0,5),(1,7) becomes (0,5),(1,5),(1,7);
        /// rotated charts take the current X and the next Y instead.
        /// </summary>
        void CalculateStepPoints(List<double> xs, List<double> ys)
        {
            var xcount = xs.Count;
            var ycount = ys.Count;
            // Lists of different lengths, or with fewer than two points, are left unchanged.
            if (xcount != ycount || xcount < 2)
            {
                return;
            }

            for (var i = xcount - 2; i >= 0; i--)
            {
                if (_chart.IsRotated())
                {
                    xs.Insert(i + 1, xs.ElementAt(i));
                    ys.Insert(i + 1, ys.ElementAt(i + 1));
                }
                else
                {
                    xs.Insert(i + 1, xs.ElementAt(i + 1));
                    ys.Insert(i + 1, ys.ElementAt(i));
                }
            }
        }

        /// <summary>
        /// True when both coordinates pass DataUtils.IsValid and lie inside the rectangle, edges
        /// included.
        /// </summary>
        bool IsValid(double x, double y, _Rect prect)
        {
            return DataUtils.IsValid(x) && DataUtils.IsValid(y) &&
                   prect.Left <= x && prect.Right >= x && prect.Top <= y && prect.Bottom >= y;
        }
    }
}
