/*
 * Draws histogram and ranged-histogram series as bars from an origin line to each value,
 * optionally with a frequency polygon through the bin centers and a normal curve fitted to the
 * drawn bars. AdjustLimits stores the origin in _origin and widens the X range by one bin.
 * PlotSeries reads that origin, clamps it to the value axis and draws each bar through DrawSymbol
 * or DrawCustomSymbol, recording hit areas as it goes. Along the way it collects the polygon
 * vertices and the pixel bounding box of the bars. After the bar loop, the polygon is drawn from
 * those vertices and DrawNormal draws the curve inside the box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using SmartAssembly.Attributes;
using System.Runtime.CompilerServices;

namespace C1.Chart.Plotters
{
    /// <summary>
    /// Plotter for simple and ranged histograms. PlotSeries uses the origin from the most recent
    /// AdjustLimits call, or 0 before any such call.
    /// </summary>
    [DoNotObfuscateType]
    internal class HistogramPlotter : BasePlotter
    {
        #region Members
        const double DEFAULT_WIDTH = 1.0;


        /// <summary>
        /// Baseline value of the bars. AdjustLimits sets it from the axis origin, using 0 when that
        /// origin is NaN.
        /// </summary>
        private double _origin = 0.0;
        #endregion

        #region Constructor
        //---------------------------------------------------------------------
        public HistogramPlotter(IChart chart, DataInfo info) :
            base(chart, info)
        {
        }
        #endregion

        #region Overrides

        //---------------------------------------------------------------------
        public override void Clear()
        {
            base.Clear();
        }
        //---------------------------------------------------------------------
        public override _Rect AdjustLimits(_Rect plotRect)
        {
            IChart chart = Chart;
            double minx = _dataInfo.getMinX();
            double miny = _dataInfo.getMinY();
            double maxx = _dataInfo.getMaxX();
            double maxy = _dataInfo.getMaxY();
            double deltax = _dataInfo.getDeltaX();
            if (deltax <= 0)
                deltax = 1;
            // Simple histogram bins start at their X value, while other types are centered on it,
            // so their range starts half a bin earlier. Example: X values 0..10 with spacing 2
            // give 0..12 for a histogram and -1..11 otherwise.
            double offsetX = chart.ChartType == ChartType.Histogram ? 0.0 : 0.5;
            
            if (chart.IsRotated())
            {
                // The origin is pulled into the value range only when the checked axis is linear
                // (NaN log base), so that bars can reach the baseline. Example: values 5..20 with
                // origin 0 give a range of 0..20.
                _origin = double.IsNaN(chart.AxisY.Origin) ? 0.0 : chart.AxisY.Origin;
                if (double.IsNaN(chart.AxisX.LogBase))
                {
                    if (_origin > maxy)
                        maxy = _origin;
                    else if(_origin < miny)
                        miny = _origin;
                }
                return new _Rect(
                    miny,
                    minx - offsetX * deltax,
                    maxy - miny,
                    maxx - minx + deltax);
            }
            else
            {
                _origin = double.IsNaN(chart.AxisX.Origin) ? 0.0 : chart.AxisX.Origin;
                if (double.IsNaN(Chart.AxisY.LogBase))
                {
                    if (_origin > maxy)
                        maxy = _origin;
                    else if(_origin < miny)
                        miny = _origin;
                }
                return new _Rect(
                    minx - offsetX * deltax,
                    miny,
                    maxx - minx + deltax,
                    maxy - miny);
            }
        }

        /// <summary>
        /// Hook for a per-bar baseline. The default keeps the shared origin for every bar.
        /// </summary>
        public virtual double GetSymbolOrigin(ISeries ser, double origin, int i, int len)
        {
            return origin;
        }

        /// <summary>
        /// Hook for a per-bar style. Returning null keeps the current colors.
        /// </summary>
        public virtual _Style GetSymbolStyle(ISeries ser, int i, int len)
        {
            return null;
        }

        public override void PlotSeries(IRenderEngine engine, ISeries series)
        {
            // check if we handle this chart type
            ChartType? seriesType = series.ChartType;
            // The series' own chart type takes precedence over the chart's.
            ChartType? type = seriesType.HasValue || Chart == null ? 
                seriesType :
                Chart.ChartType;
            bool isRanged = (type == ChartType.RangedHistogram);
            bool isSimple = (type == ChartType.Histogram);
            if (!isSimple && !isRanged)
                return;

            // if the series is a histogram series, 
            // check the appearance (histogram, curve or both)
            if (isRanged && !(series is IRangedHistogramSeries))
                return;
            else if (isSimple && !(series is IHistogramSeries))
                return;

            bool isCurve = false;
            bool isHistogram = false;
            if (!isRanged)
            {
                // HistogramAppearance is a flag set, so bars and the frequency polygon can both be
                // on. Ranged histograms always draw bars and never the polygon.
                HistogramAppearance app = ((IHistogramSeries)series).HistogramAppearance;
                isHistogram = (app & HistogramAppearance.Histogram) == HistogramAppearance.Histogram;
                isCurve = (app & HistogramAppearance.FrequencyPolygon) == HistogramAppearance.FrequencyPolygon;
            }

            IDistributionSeries dist = (IDistributionSeries)series;

            // set default axis labels
            double[] datax = series.GetValues(1);
            string[] xLabels = (type == ChartType.RangedHistogram) ?
                ((IRangedHistogramSeries)dist).GetXLabels() :
                null;
            // X values are mapped to the series' label strings and set as custom axis labels, on
            // the Y axis when rotated because the category axis is then vertical. Dictionary.Add
            // throws on a repeated X value, and the label array must be at least as long as the X
            // values.
            if (datax != null && datax.Length > 0 && xLabels != null && xLabels.Length > 0)
            {
                var dict = new Dictionary<double, string>();
                for (int i = 0; i < datax.Length; i++)
                {
                    dict.Add(datax[i], xLabels[i]);
                }

                var xAxis = series.AxisX == null ?
                    series.Chart.AxisX :
                    series.AxisX;
                var yAxis = series.AxisY == null ? 
                    series.Chart.AxisY :
                    series.AxisY;
                if (series.Chart.IsRotated())
                {
                    yAxis.CustomLabels = dict;
                }
                else
                {
                    xAxis.CustomLabels = dict;
                }
            }


            // get current series index
            int si = Chart.Series.IndexOf(series);

            // symbol width in pixels
            double symWidth = 1.0;
            double symOffX = 0.0f;

            IAxis xAx = GetAxisX(series);
            IAxis yAx = GetAxisY(series);

            // Bar extent in data units along the category axis: 1 for ranged histograms, and the
            // bin width for simple ones once it is applied below.
            double useOrigin = symWidth;

            // get series values
            double[] syVals = series.GetValues(0);
            double[] syValsX = series.GetValues(1);    // this array can be null for histograms

            // we have to have at least y-axis data
            if (syVals == null)
                return;

            // transform values (log/reverse)
            syVals = TransformValues(syVals, AxisType.Y, series);
            syValsX = TransformValues(syValsX, AxisType.X, series);

            int index = Chart.Series.IndexOf(series);

            _Style style = GetStyle(series);
            _Style symSelStyle = GetSelectedSymStyle(series);
            if(symSelStyle != null && symSelStyle.Fill == null)
                symSelStyle.Fill = _chart.GetColor(index);
            _Style altStyle = ((IStyleProvider)series).GetStyle("AltStyle");

            int symSelIdx = Chart.SelectedSeries == series ? Chart.SelectedIndex : -1;

            // color docking
            object stroke = style.Stroke;
            object fill = style.Fill;
            // With no colors set, stroke and fill use the series palette color and the fill is
            // made translucent. A selected series without a fill gets the same translucent fill.
            // Otherwise fill stays as styled, possibly null.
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

            int count = syVals.Length;
            if (syValsX != null)
            {
                count = Math.Min(count, syValsX.Length);
            }

            // px and py collect one pixel vertex per point, at x + bw/2, for the frequency
            // polygon. They are filled before the validity check so that their indexes match the
            // point indexes.
            double orgY = _origin;
            List<double> px = new List<double>();
            List<double> py = new List<double>();

            double bw = dist.BinWidth;

            // update width/position so bars fit between points
            if (type == ChartType.Histogram)
            {
                // Example: a bin width of 5 makes the bar at X 10 span 10..15.
                symWidth *= bw;
                useOrigin *= bw;
            }

            bool hasCustomSymbol = series.HasCustomSymbol;
            
            bool rotated = Chart.IsRotated();
            _Rect rectClip = GetClipRect(xAx, yAx);

            engine.SetClipRect(rectClip);

            // Pixel bounding box of all drawn bars, used for the normal curve. mnx and mxx are the
            // left and right extremes, mxy the smallest top and mny the largest bottom. The start
            // values are replaced by any drawn bar.
            double mnx = double.MaxValue, mxx = double.MinValue;
            double mxy = double.MaxValue, mny = double.MinValue;


            // plot histogram
            if (!rotated)
            {
                // clamp origin to the axis range
                if (orgY < yAx.GetMin())
                {
                    orgY = yAx.GetMin();
                }
                else
                if (orgY > yAx.GetMax())
                {
                    orgY = yAx.GetMax();
                }

                // Pixel position of the baseline. It is replaced per bar by the converted
                // GetSymbolOrigin result.
                double orgy = yAx.Convert(orgY);

                double minx = xAx.GetMin();
                double maxx = xAx.GetMax();

                for (int i = 0; i < count; i++)
                {
                    double x = syValsX != null ? syValsX[i] : i;
                    double y = syVals[i];

                    px.Add(xAx.Convert(x + bw / 2));
                    py.Add(yAx.Convert(y));

                    // A style returned by the hook replaces fill and stroke for this bar. Because
                    // the variables are shared, those colors also stay for later bars whose hook
                    // returns null.
                    _Style symStyle = GetSymbolStyle(series, i, count);
                    if (symStyle != null)
                    {
                        fill = symStyle.Fill;
                        stroke = symStyle.Stroke;
                    }

                    orgy = yAx.Convert(GetSymbolOrigin(series, orgY, i, count));

                    engine.SetFill(fill);
                    engine.SetStroke(stroke);
                    engine.SetStrokeThickness(style.StrokeThickness);

                    if (isHistogram || isRanged)
                    {
                        // bail-out if invalid point
                        if (!DataUtils.IsValid(x, y))
                            continue;

                        // simple and ranged histograms have to be handled differently.
                        double symx = (type == ChartType.Histogram) ? 0 : -0.5 * symWidth;
                        // Example: a ranged bar at X 3 spans 2.5..3.5.
                        double xval1 = x + symx;
                        double xval2 = x + symx + useOrigin;
                        
                        // only draw symbols that are (at least partially) in the visible range.
                        if ((xval1 < minx && xval2 < minx) ||
                            (xval1 > maxx && xval2 > maxx))
                            continue;

                        xval1 = xAx.Convert(xval1);
                        xval2 = xAx.Convert(xval2);

                        // skip points with NaN values
                        if (!DataUtils.IsValid(xval1) || !DataUtils.IsValid(xval2))
                            continue;

                        // The bar runs between the converted value and the baseline. Min and Abs
                        // keep the width and height non-negative for reversed axes or for values
                        // below the origin.
                        double yval2 = yAx.Convert(y);

                        // calculate the symbol rectangle
                        _Rect rect = new _Rect(
                            Math.Min(xval1, xval2),
                            Math.Min(yval2, orgy),
                            Math.Abs(xval2 - xval1), 
                            Math.Abs(orgy - yval2));
                            
                        // calculate the hit area rectangle
                        RectArea hitRect;
                        
                        if (symOffX > 0)
                        {
                            double m = symOffX;
                            double ratio = 1.0f - (m / rect.Width);
                            if (ratio < 0)
                                ratio = 0.0f;
                            // calculate offset in respective axis' space
                            double k = xAx.Convert(x);
                            rect.Left += (k - rect.Left) * ratio; // add offset
                            rect.Width = Math.Min(m, rect.Width);
                        }

                        hitRect = new RectArea(rect);

                        // check if selected
                        _Style ss = symSelStyle != null && i == symSelIdx ? symSelStyle : null;
                        // check if alt
                        if (altStyle != null && ss == null && y < 0)
                            ss = altStyle;
                            

                        // Custom symbols receive the bar's center on the category axis and its
                        // value end as their point.
                        if (hasCustomSymbol)
                            DrawCustomSymbol(engine, series, i, 0.5 * (xval2 + xval1), yval2, rect,ss);
                        else
                            DrawSymbol(engine, rect, ss);

                        // update normal curve info
                        if (mny < rect.Bottom)
                            mny = rect.Bottom;
                        if (mnx > rect.Left)
                            mnx = rect.Left;
                        if (mxx < rect.Right)
                            mxx = rect.Right;
                        if (mxy > rect.Top)
                            mxy = rect.Top;

                        // hit area tag        
                        hitRect.Tag = new DataPoint(si, i, x, y);

                        // store hit area
                        HitTester.Add(hitRect, si);
                    }
                }
            }
            else 
            {
                // clamp origin to the axis range
                if (orgY < xAx.GetMin())
                {
                    orgY = xAx.GetMin();
                }
                else
                if (orgY > xAx.GetMax())
                {
                    orgY = xAx.GetMax();
                }

                // In rotated mode the value axis is X, so the baseline is converted on it and the
                // bars extend horizontally from it.
                double orgx = xAx.Convert(orgY);

                double miny = yAx.GetMin();
                double maxy = yAx.GetMax();

                for (int i = 0;i < count; i++)
                {
                    double x = syValsX != null ? syValsX[i] : i;
                    double y = syVals[i];

                    // The vertex coordinates are exchanged to match the rotated layout.
                    px.Add(xAx.Convert(y));
                    py.Add(yAx.Convert(x + bw / 2));

                    orgx = xAx.Convert(GetSymbolOrigin(series, orgY, i, count));

                    _Style symStyle = GetSymbolStyle(series, i, count);
                    if (symStyle != null)
                    {
                        fill = symStyle.Fill;
                        stroke = symStyle.Stroke;
                    }

                    engine.SetFill(fill);
                    engine.SetStroke(stroke);
                    engine.SetStrokeThickness(style.StrokeThickness);

                    if (isHistogram || isRanged)
                    {
                        if (DataUtils.IsValid(x, y))
                        {
                            double symy = (type == ChartType.Histogram) ? 0 : -0.5 * symWidth;
                            double yval1 = x + symy;
                            double yval2 = x + symy + useOrigin;
                            if ((yval1 < miny && yval2 < miny) ||
                                (yval1 > maxy && yval2 > maxy))
                                continue;
                            yval1 = yAx.Convert(yval1);
                            yval2 = yAx.Convert(yval2);

                            double xval2 = xAx.Convert(y);

                            // draw rect
                            _Rect rect = new _Rect(
                                Math.Min(xval2, orgx),
                                Math.Min(yval1, yval2),
                                Math.Abs(orgx - xval2),
                                Math.Abs(yval2 - yval1));

                            // hit area rect
                            RectArea hitRect;

                            // apply min bar filter
                            if (symOffX > 0)
                            {
                                double m = symOffX;
                                double ratio = 1.0f - (m / rect.Height);
                                if (ratio < 0)
                                    ratio = 0.0f;
                                double k = yAx.Convert(x);
                                // calculate offset in respective axis' space
                                rect.Top += (k - rect.Top) * ratio;
                                rect.Height = Math.Min(m, rect.Height);
                            }

                            hitRect = new RectArea(rect);

                            var ss = symSelStyle != null && i == symSelIdx ? symSelStyle : null;
                            if (altStyle != null && ss == null && y < 0)
                                ss = altStyle;

                            if (hasCustomSymbol)
                                DrawCustomSymbol(engine, series, i, xval2, 0.5 * (yval2 + yval1), rect, ss);
                            else
                                DrawSymbol(engine,  rect, ss);

                            // update normal curve info
                            if (mny < rect.Bottom)
                                mny = rect.Bottom;
                            if (mnx > rect.Left)
                                mnx = rect.Left;
                            if (mxx < rect.Right)
                                mxx = rect.Right;
                            if (mxy > rect.Top)
                                mxy = rect.Top;

                            // The tag lists the value before the X value, matching the rotated
                            // layout.
                            hitRect.Tag = new DataPoint(si, i, y, x);
                            HitTester.Add(hitRect, si);
                        }
                    }
                }
            }

            // plot histogram curve
            if (isCurve)
            {
                // The polygon stroke defaults to the palette color at index Series.Count, one past
                // the series indexes. Each vertex gets a circular hit area with a radius of half
                // the series stroke thickness, and the whole line gets a lines area.
                _Style fpstyle = ((IStyleProvider)series).GetStyle("FrequencyPolygon");
                stroke = fpstyle.Stroke == null ? _chart.GetColor(_chart.Series.Count) : fpstyle.Stroke;
                engine.SetStroke(stroke);
                engine.SetStrokeThickness(fpstyle.StrokeThickness);

                // draw symbols
                DataPoint p;
                IHitArea area;
                for (int i = 0; i < count; i++)
                {
                    p = new DataPoint(si, i, syValsX != null ? syValsX[i] : i, syVals[i]);
                    area = new CircleArea(new _Point(px[i], py[i]), style.StrokeThickness * 0.5f);
                    area.Tag = p;
                    HitTester.Add(area, si);
                }

                // draw lines
                engine.DrawLines(px.ToArray(), py.ToArray());
                this.HitTester.Add(new LinesArea(px, py), si);
            }

            // plot normal curve
            if (!isRanged && isHistogram && mxx > mnx && mny > mxy)
            {
                // The normal curve is drawn only for simple histograms that show bars, and only
                // when the bounding box has positive width and height, which means at least one
                // bar was drawn.
                _Style normalStyle = ((IStyleProvider)series).GetStyle("NormalCurve");
                if (normalStyle != null)
                {
                    engine.SetStroke(normalStyle.Stroke == null ? Chart.GetColor(si) : normalStyle.Stroke);
                    engine.SetStrokeThickness(normalStyle.StrokeThickness);
                    DrawNormal(engine, new _Rect(
                        mnx, mxy, mxx - mnx, mny - mxy), rotated);
                }
            }

            // Clearing the clip keeps later drawing from being limited to this series' area.
            engine.SetClipRect(null);
        }

        /// <summary>
        /// Draws one bar. A non-null style replaces stroke, fill and thickness before drawing, and
        /// PlotSeries sets its colors again for the next bar.
        /// </summary>
        private void DrawSymbol(IRenderEngine engine, _Rect rect, _Style style)
        {
            if (style != null)
            {
                engine.SetStroke(style.Stroke);
                engine.SetFill(style.Fill);
                engine.SetStrokeThickness(style.StrokeThickness);
            }

            engine.DrawRect(
                rect.Left,
                rect.Top,
                rect.Width,
                rect.Height);
        }

        /// <summary>
        /// Works like DrawSymbol, but the rectangle is drawn only if OnSymbolRendering returns
        /// true. OnSymbolRendered runs either way with the same center point.
        /// </summary>
        private void DrawCustomSymbol(IRenderEngine engine, ISeries series, int i, double x, double y, _Rect rect, _Style style)
        {
            if (style != null)
            {
                engine.SetStroke(style.Stroke);
                engine.SetFill(style.Fill);
                engine.SetStrokeThickness(style.StrokeThickness);
            }

            if (series.OnSymbolRendering(engine, i, x, y))
            {
                engine.DrawRect(
                    rect.Left,
                    rect.Top,
                    rect.Width,
                    rect.Height);
            }

            series.OnSymbolRendered(engine, i, x, y);
        }
        #endregion




        /// <summary>
        /// Draws a bell curve across the box, one point per pixel along the category axis, with its
        /// baseline on the bottom edge (the left edge when rotated). The standard normal variable t
        /// runs from -4 to 4.
        /// </summary>
        private void DrawNormal(IRenderEngine engine, _Rect r, bool rotated=false)
        {
            double dst = 0;
            double mn = 0;
            double p = 0;
            double q = 0;

	        // note: 2.5 because this is a custom normal curve
	        double mul = 2.5 / Math.Sqrt(2 * Math.PI);

            // select orientation
            if (rotated)
            {
                // Scaled by the box extent on the value axis, the peak at t = 0 reaches
                // 2.5/sqrt(2π) ≈ 0.997 of that extent.
                mul *= r.Width;
                dst = r.Height;
                mn = r.Left;
                p = r.Top;
            }
            else
            {
                mul *= r.Height;
                dst = r.Width;
                mn = r.Bottom;
                p = r.Left;
            }
            q = p + dst;

            // symmetrical positions
            int len = (int)Math.Floor(dst);
            // A box with fewer than two pixels along the axis draws nothing.
            if (len > 1)
            {
                double[] px = new double[len];
                double[] py = new double[len];

                // fixed wrt floating error positions
                px[0] = p;
                py[0] = mn;
                px[len - 1] = q = q - 1;
                py[len - 1] = mn;

                // calculate
                double dt = 8.0 / dst;
                double mt = -4;
                double tmp = 0;
                for (int i = 1, j = len - 2; q > p; i++, j--)
                {
                    // increase mathematical time
                    mt += dt;
                    // calculate value for current time
                    double v = mul * Math.Exp(-.5 * mt * mt);
                    // When rotated, the curve has to grow rightward from the left edge, so v is
                    // negated and mn - v adds it. The arrays are swapped when drawing.
                    if (rotated)
                        v = -v;
                    tmp = mn - v;
                    px[i] = p = p + 1;
                    py[i] = tmp;
                    px[j] = q = q - 1;
                    py[j] = tmp;
                }
                // plot values
                if (rotated)
                    engine.DrawLines(py, px);
                else
                    engine.DrawLines(px, py);
            }
        }
    }
}
