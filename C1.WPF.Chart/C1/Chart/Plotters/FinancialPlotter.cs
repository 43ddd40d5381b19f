/*
 * Draws one financial series per call, either as candle bodies with wicks or as high-low bars with
 * open and close ticks, and widens the plot limits so that symbols at the ends of the data are not
 * cut off. AdjustLimits scans every series on the chart's primary Y axis to find the value range
 * and the largest symbol size. PlotSeries loads and transforms the series arrays into the shared
 * fields, lets Calculate prepare per-count state, and builds a FinItem through GetItem for each
 * visible point. It hands that item to DrawSymbol or, for custom symbols, to DrawCustomSymbol.
 * Each drawn body or bar goes to the hit tester, tagged with a DataPoint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using C1.Chart;
using SmartAssembly.Attributes;

namespace C1.Chart.Plotters
{
    /// <summary>
    /// Plotter for candle and high-low-open-close series. Subclasses can replace GetItem, Calculate
    /// and DrawSymbol to derive the drawn values in another way.
    /// </summary>
    [DoNotObfuscateType]
    internal class FinancialPlotter : BasePlotter
    {
        /// <summary>
        /// Transformed value arrays of the series being plotted. PlotSeries overwrites them on each
        /// call and GetItem reads them per point, so they only hold meaning during that call.
        /// </summary>
        protected double[] _highs;
        protected double[] _lows;
        protected double[] _opens;
        protected double[] _closes;
        /// <summary>
        /// When true, the symbol width is the series SymbolSize in pixels. When false, it is the
        /// data X spacing in axis units, which DrawSymbol converts per point.
        /// </summary>
        protected bool _isPixel = true;
        //---------------------------------------------------------------------
        public FinancialPlotter(IChart chart, DataInfo dataInfo) :
            base(chart, dataInfo)
        {
            Flags = PlotterFlags.Candle;
        }
        //---------------------------------------------------------------------
        public override _Rect AdjustLimits(_Rect plotRect)
        {
            double xmin, ymin, xmax, ymax;

            // When the chart is rotated the category axis runs vertically, so the rect's vertical
            // extent is taken as the X range and its horizontal extent as the Y range. The result
            // is swapped back at the end.
            if (Chart.IsRotated())
            {
                xmin = plotRect.Top;
                ymin = plotRect.Left;
                xmax = plotRect.Bottom;
                ymax = plotRect.Right;
            }
            else
            {
                xmin = plotRect.Left;
                ymin = plotRect.Top;
                xmax = plotRect.Right;
                ymax = plotRect.Bottom;
            }

            double deltax = _dataInfo.getDeltaX();
            if (deltax <= 0)
                deltax = 1;
            
            var allSeries = Chart.Series;
            int allCnt = allSeries.Count;
            int maxSize = 0;
            for (int si = 0; si < allCnt; si++)
            {
                var ser = allSeries[si];
                // Series bound to another Y axis do not contribute, since their values are scaled
                // on a different axis.
                if (ser.AxisY != null && ser.AxisY != this.Chart.AxisY)
                    continue;

                double[] highs = ser.GetValues(2);
                double[] lows = ser.GetValues(3);
                double[] closes = ser.GetValues(4);
                // The count stays 0 when array 2 is missing, so such a series is ignored.
                // Otherwise the count is the shortest of the arrays present, which keeps every
                // index in range.
                int count = 0;

                if (highs != null)
                    count = highs.Length;
                if (lows != null)
                    count = Math.Min(count, lows.Length);
                if (closes != null)
                    count = Math.Min(count, closes.Length);

                if (count > 0)
                {
                    // set maximum symbol size
                    int symSize = ser.SymbolSize;
                    if (symSize > maxSize)
                        maxSize = symSize;

                    for (int i = 0; i < count; i++)
                    {
                        var vals = new List<double>();
                        if (highs != null)
                            vals.Add(highs[i]);
                        if (lows != null)
                            vals.Add(lows[i]);
                        if (closes != null)
                            vals.Add(closes[i]);

                        foreach(double val in vals)
                        {
                            if (DataUtils.IsValid(val))
                            {
                                // The NaN checks let a plot rect with undefined limits take the
                                // first valid value as both its minimum and its maximum.
                                if (double.IsNaN(ymin) || val < ymin)
                                    ymin = val;
                                if (double.IsNaN(ymax) || val > ymax)
                                    ymax = val;
                            }
                        }
                    }
                }
            }

            // Despite its name, ydelta holds the category (X) extent here, and that extent is
            // widened below.
            double ydelta = xmax - xmin;

            // normalize the limit for pixel based chart (take into account symbol size)
            _Rect plotRect2 = Chart.GetPlotRect();
            if (plotRect2.Width > 0)
            {
                // Two pixels of margin are added to the largest symbol size. Scaling the extent by
                // Width/(Width - maxSize) reserves maxSize pixels, half at each end. Example:
                // width 400 and symbol size 8 give maxSize 10, so an extent of 100 becomes about
                // 102.56 and xmin moves left by about 1.28.
                maxSize += 2;
                double ydelta2 = plotRect2.Width / (plotRect2.Width - maxSize) * ydelta;
                xmin -= 0.5 * (ydelta2 - ydelta);
                ydelta = ydelta2;
            }

            return Chart.IsRotated() ?
                new _Rect(ymin, xmin, ymax - ymin, ydelta) :
                new _Rect(xmin, ymin, ydelta, ymax - ymin);
        }
        //---------------------------------------------------------------------
        public override void PlotSeries(IRenderEngine engine, ISeries series)
        {
            // find series index
            int si = Chart.Series.IndexOf(series);

            IAxis xAx, yAx;
            xAx = GetAxisX(series);
            yAx = GetAxisY(series);

            // Array 0 supplies the highs, 1 the X values, 2 the lows, 3 the opens and 4 the
            // closes. A series without highs draws nothing.
            _highs = series.GetValues(0);
            double[] datax = series.GetValues(1);
            _lows = series.GetValues(2);
            _opens = series.GetValues(3);
            _closes = series.GetValues(4);

            // symbol width in pixels
            double w = 1.0;

            // check flags
            bool rotated = Chart.IsRotated();
            // A body is drawn only when Flags carries the Bar bit. Otherwise each point is a
            // high-low line with open and close ticks.
            bool isCandle = (Flags & PlotterFlags.Bar) > 0;

            if (_highs == null)
                return;

            // transform values
            _highs = TransformValues(_highs, AxisType.Y, series);
            _lows = TransformValues(_lows, AxisType.Y, series);
            _opens = TransformValues(_opens, AxisType.Y, series);
            _closes = TransformValues(_closes, AxisType.Y, series);
            datax = TransformValues(datax, AxisType.X, series);

            // resolve datax
            if (datax == null)
            {
                // Without X values on the series, the X values shared through the data info are
                // used. If those are missing too, points are placed at their index.
                var xvals = _dataInfo.getXVals();
                if (xvals != null)
                    datax = xvals.ToArray();
            }

            if (datax != null)
            {
                double dx = _dataInfo.getDeltaX();
                // In data-unit mode the symbol width becomes the X spacing, so a spacing of 1
                // gives a body one unit wide. In pixel mode w is not used as the symbol size.
                if (dx > 0 &&
                    !_isPixel)
                {
                    w *= dx;
                }
            }

            int count = _highs.Length;

            bool hasDatax = true;
            // With no X values at all, a zero array is allocated so the code stays uniform, and
            // the loop uses the index i instead.
            if (datax == null)
            {
                hasDatax = false;
                datax = new double[count];
            }
            else
                count = Math.Min(count, datax.Length);

            // Subclasses receive the final point count here, after the X values are resolved and
            // before any GetItem call.
            Calculate(count);

            double symSize = _isPixel ? series.SymbolSize : w;
            _Style style = GetStyle(series);
            _Style symSelStyle = GetSelectedSymStyle(series);
            if(symSelStyle != null && symSelStyle.Fill == null)
                symSelStyle.Fill = _chart.GetColor(si);
            _Style altStyle = ((IStyleProvider)series).GetStyle("AltStyle");

            int symSelIdx = Chart.SelectedSeries == series ? Chart.SelectedIndex : -1;

            // A missing stroke or fill falls back to the palette color for the series index.
            object stroke = style.Stroke != null ? style.Stroke : _chart.GetColor(si);
            object fill = style.Fill != null ? style.Fill : _chart.GetColor(si);

            engine.SetStroke(stroke);
            engine.SetStrokeThickness(style.StrokeThickness);
            engine.SetStrokePattern(style.StrokePattern);

            // Points outside the category axis range are skipped. When the chart is rotated that
            // axis is the Y axis, so its limits are used.
            double minx = rotated ? yAx.GetMin() : xAx.GetMin();
            double maxx = rotated ? yAx.GetMax() : xAx.GetMax();

            bool hasCustomSymbol = series.HasCustomSymbol;

            _Rect rectClip = GetClipRect(xAx, yAx);

            // Increase the clip rect dimensions to fit symbols crossing the edges of the plotrect.
            rectClip.Left -= 10;
            rectClip.Width += 20;

            engine.SetClipRect(rectClip);

            for (int i = 0; i < count; i++)
            {
                double datax2 = hasDatax ? datax[i] : i;

                if (!(DataUtils.IsValid(datax2) && minx <= datax2 && datax2 <= maxx))
                    continue;

                FinItem item = GetItem(i, datax2);

                // set fg/bg color
                if (altStyle != null)
                {
                    // An open at or above the close takes the main fill and stroke. A rising point
                    // takes the alternate style or, without one, no fill, so its body is hollow. A
                    // NaN open or close makes the comparison false and also lands in the rising
                    // branch.
                    engine.SetFill(item.Open >= item.Close ? fill : altStyle.Fill);
                    engine.SetStroke(item.Open >= item.Close ? stroke : altStyle.Stroke);
                }
                else
                {
                    engine.SetFill(item.Open >= item.Close ? fill : null);
                    engine.SetStroke(stroke);
                }

                if (hasCustomSymbol)
                    DrawCustomSymbol(engine, series, xAx, yAx, si, i, symSize, item, isCandle);
                else
                    DrawSymbol(engine, xAx, yAx, si, i, symSize, item, isCandle);
            }

            // Clearing the clip keeps it from applying to whatever this engine draws next.
            engine.SetClipRect(null);
        }
        //---------------------------------------------------------------------
        protected virtual void DrawSymbol(IRenderEngine engine, IAxis ax, IAxis ay, int si, int pi, double w, FinItem item, bool isCandle)
        {
            double x = item.X;
            double hi = item.High;
            double lo = item.Low;
            double op = item.Open;
            double cl = item.Close;
            RectArea area;
            double y1 = double.NaN;
            double y2 = double.NaN;
            double x1 = double.NaN;
            double x2 = double.NaN;
            bool rotated = Chart.IsRotated();
            // The hit tag records the point's high as its value, with the coordinates swapped when
            // rotated.
            DataPoint dataPoint = rotated ?
                new DataPoint(si, pi, hi, x) :
                new DataPoint(si, pi, x, hi);

            // swap axes if rotated
            if (rotated)
            {
                IAxis temp = ay;
                ay = ax;
                ax = temp;
            }

            if (!_isPixel)
            {
                // In data-unit mode the half-widths are converted through the axis and then put in
                // order, since a reversed axis maps x - w/2 to the larger pixel.
                x1 = ax.Convert(x - 0.5 * w);
                x2 = ax.Convert(x + 0.5 * w);
                if (x1 > x2)
                {
                    double temp = x1;
                    x1 = x2;
                    x2 = temp;
                }
            }

            x = ax.Convert(x);

            if (_isPixel)
            {
                // In pixel mode the width is applied after conversion, centered on the point.
                x1 = x - 0.5 * w;
                x2 = x + 0.5 * w;
            }

            if (isCandle)
            {
                if (DataUtils.IsValid(op, cl))
                {
                    op = ay.Convert(op);
                    cl = ay.Convert(cl);
                    // The body spans the converted open and close and is at least 1 pixel tall.
                    // Example: an open at 120 and a close at 120.4 pixels give a body from 120 to
                    // 121.
                    y1 = Math.Min(op, cl);
                    double range = Math.Max(1, Math.Abs(op - cl));
                    y2 = y1 + range;

                    if (rotated)
                    {
                        engine.DrawRect(y1, x1, y2 - y1, x2 - x1);
                        area = new RectArea(new _Rect(y1, x1, y2 - y1, x2 - x1));
                    }
                    else
                    {
                        engine.DrawRect(x1, y1, x2 - x1, y2 - y1);
                        area = new RectArea(new _Rect(x1, y1, x2 - x1, y2 - y1));
                    }
                    area.Tag = dataPoint;
                    HitTester.Add(area, si);
                }

                // Wicks are drawn only when a body was drawn, since they start at its edges.
                // Unrotated, the high wick leaves edge y1 and the low wick leaves y2. Rotated,
                // values grow along the other direction, so the high wick starts at y2 and the low
                // wick at y1.
                if (DataUtils.IsValid(hi))
                {
                    hi = ay.Convert(hi);
                    if (!double.IsNaN(y1))
                    {
                        if (rotated)
                            engine.DrawLine(y2, x, hi, x);
                        else
                            engine.DrawLine(x, y1, x, hi);
                    }
                }

                if (DataUtils.IsValid(lo))
                {
                    lo = ay.Convert(lo);
                    if (!double.IsNaN(y2))
                    {
                        if (rotated)
                            engine.DrawLine(y1, x, lo, x);
                        else
                            engine.DrawLine(x, y2, x, lo);
                    }
                }
            }
            else
            {
                // In bar mode the hit area covers the full symbol width and the high-low span,
                // even though only a line is drawn there.
                if (DataUtils.IsValid(hi, lo))
                {
                    hi = ay.Convert(hi);
                    lo = ay.Convert(lo);
                    y1 = Math.Min(hi, lo);
                    y2 = y1 + Math.Abs(hi - lo);

                    if (rotated)
                    {
                        engine.DrawLine(lo, x, hi, x);
                        area = new RectArea(new _Rect(y1, x1, y2 - y1, x2 - x1));
                    }
                    else
                    {
                        engine.DrawLine(x, lo, x, hi);
                        area = new RectArea(new _Rect(x1, y1, x2 - x1, y2 - y1));
                    }

                    area.Tag = dataPoint;
                    HitTester.Add(area, si);
                }

                // The open tick runs from the near edge x1 to the center, and the close tick runs
                // from the center to the far edge x2.
                if (DataUtils.IsValid(op))
                {
                    op = ay.Convert(op);
                    if (rotated)
                        engine.DrawLine(op, x1, op, x);
                    else
                        engine.DrawLine(x1, op, x, op);
                }

                if (DataUtils.IsValid(cl))
                {
                    cl = ay.Convert(cl);
                    if (rotated)
                        engine.DrawLine(cl, x, cl, x2);
                    else
                        engine.DrawLine(x, cl, x2, cl);
                }
            }
        }
        //---------------------------------------------------------------------
        private void DrawCustomSymbol(IRenderEngine engine, ISeries series, IAxis ax, IAxis ay, int si, int pi, double w, FinItem item, bool isCandle)
        {
            // The callback receives the point's pixel center, halfway between high and low. When
            // it returns true the standard symbol is drawn as well, and OnSymbolRendered runs in
            // both cases.
            double x = ax.Convert(item.X);
            double y = ay.Convert((item.High + item.Low) * 0.5);

            if (series.OnSymbolRendering(engine, pi, x, y))
                DrawSymbol(engine, ax, ay, si, pi, w, item, isCandle);

            series.OnSymbolRendered(engine, pi, x, y);
        }

        /// <summary>
        /// Missing lows, opens or closes become NaN, and DrawSymbol checks each with
        /// DataUtils.IsValid before drawing that part. Highs must exist, which PlotSeries ensures
        /// before it gets here.
        /// </summary>
        protected virtual FinItem GetItem(int i, double x)
        {
            return new FinItem
            {
                X = x,
                High = _highs[i],
                Low = (_lows != null ? _lows[i] : double.NaN),
                Open = (_opens != null ? _opens[i] : double.NaN),
                Close = (_closes != null ? _closes[i] : double.NaN)
            };
        }

        /// <summary>
        /// Empty hook, run once per PlotSeries call with the point count. Subclasses can fill the
        /// value fields here before GetItem is called for each point.
        /// </summary>
        protected virtual void Calculate(int len)
        {
        }
    }
}
