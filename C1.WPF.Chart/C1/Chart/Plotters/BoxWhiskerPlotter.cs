/*
 * Draws box-and-whisker series. AdjustLimits widens the data range and counts the box-whisker
 * series, and PlotSeries uses that count to split each category's group width into one slot per
 * series. For each valid box, PlotSeries converts the quartiles, extremes, mean, median, outliers
 * and inner points to pixels, registers hit-test areas, picks a style and passes the pixel values
 * to DrawBoxWhisker. The same steps run with the axes swapped when the chart is rotated. The nser
 * count is built by AdjustLimits and zeroed only by Clear, so Clear must run before each layout
 * pass for the slot widths to match the series count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace C1.Chart.Plotters
{
    /// <summary>
    /// Plotter for series that implement IBoxWhisker; each data index yields one box drawn from a
    /// BoxData record.
    /// </summary>
    internal class BoxWhiskerPlotter : BasePlotter
    {
        /// <summary>
        /// Radius in pixels of the outlier and inner-point dots, and the side of the small hit-test
        /// squares.
        /// </summary>
        private const double pointRadius = 3;
        /// <summary>
        /// Half the size in pixels of the X drawn at the mean.
        /// </summary>
        private const double markOffset = 4;
        /// <summary>
        /// Number of IBoxWhisker series in the chart, added up in AdjustLimits and used in
        /// PlotSeries as the divisor of the group width.
        /// </summary>
        int nser = 0;
        /// <summary>
        /// Baseline value that PlotSeries clamps into the value axis range before converting it.
        /// </summary>
        double _origin = 0;

        public BoxWhiskerPlotter(IChart chart, DataInfo dataInfo)
            : base(chart, dataInfo)
        {
        }

        /// <summary>
        /// Returns the data-space rectangle the axes should cover, padded so that the outer boxes
        /// are not cut off at the plot edges.
        /// </summary>
        public override _Rect AdjustLimits(_Rect plotRect)
        {
            IChart ct = Chart;
            double xmin = _dataInfo.getMinX();
            double ymin = _dataInfo.getMinY();
            double xmax = _dataInfo.getMaxX();
            double ymax = _dataInfo.getMaxY();

            // Counts onto nser without resetting it; Clear is what sets it back to zero.
            for (int i = 0; i < ct.Series.Count; i++)
            {
                var ser = ct.Series[i];
                if (ser is IBoxWhisker)
                {
                    nser += 1;
                }
            }

            // With no box-whisker series the rectangle passed in is returned unchanged.
            if (nser == 0)
                return plotRect;

            // dx is the spacing between x values; it is zero or less when there is a single point,
            // so one data unit is used instead.
            double dx = _dataInfo.getDeltaX();
            if (dx <= 0) dx = 1; //just one point

            // Adds three data units of headroom above and below the value range.
            ymax += 3;
            ymin -= 3;

            // A rotated chart puts categories on the vertical axis, so the x and y extents swap
            // places in the rectangle.
            if (ct.IsRotated())
            {
                return new _Rect(ymin, xmin - 0.5 * dx, ymax - ymin, xmax - xmin + dx);
            }
            else
            {
                // Example: xmin 1, xmax 5, dx 1 gives left 0.5 and width 5, so half a step of room
                // lies outside the first and last categories.
                return new _Rect(xmin - 0.5 * dx, ymin, xmax - xmin + dx, ymax - ymin);
            }
        }

        /// <summary>
        /// Every coordinate is in pixels: middle is the box centre across the category direction,
        /// while min, median, max, mean and the point lists lie along the value direction. A null
        /// style keeps the stroke and fill that PlotSeries has already set.
        /// </summary>
        void DrawBoxWhisker(IRenderEngine engine, IBoxWhisker series, int iSer, _Rect rect, _Style style, double middle, double min, double median, double max, double mean, List<double> outliers, List<double> innerPoints)
        {
            if (style != null)
            {
                engine.SetStroke(style.Stroke);
                engine.SetFill(style.Fill);
                engine.SetStrokeThickness(style.StrokeThickness);
            }
            engine.DrawRect(rect.Left, rect.Top, rect.Width, rect.Height);
            if (!Chart.IsRotated())
            {
                // delta is three quarters of the half-width, so the whisker cap spans the middle
                // quarter of the box; a box 40 px wide has a half-width of 20, delta 15, and a cap
                // 10 px long.
                double delta = Math.Abs(middle - rect.Left) * 3 / 4;
                engine.DrawLine(rect.Left, median, rect.Right, median);

                // A whisker is drawn only when the extreme lies outside the box: min at or past
                // the bottom edge, and max above the top edge, since pixel y grows downward.
                if (min >= rect.Bottom)
                {
                    engine.DrawLine(rect.Left + delta, min, rect.Right - delta, min);
                    engine.DrawLine(middle, min, middle, rect.Bottom);
                }
                if (max < rect.Top)
                {
                    engine.DrawLine(rect.Left + delta, max, rect.Right - delta, max);
                    engine.DrawLine(middle, max, middle, rect.Top);
                }

                if (series.ShowMeanMarks)
                {
                    // Two crossing diagonals form an X centred on (middle, mean), 2 × markOffset
                    // pixels wide.
                    engine.DrawLine(middle - markOffset, mean - markOffset, middle + markOffset, mean + markOffset);
                    engine.DrawLine(middle - markOffset, mean + markOffset, middle + markOffset, mean - markOffset);
                }

                if (series.ShowOutliers)
                {
                    foreach (var r in outliers)
                    {
                        engine.DrawEllipse(middle, r, pointRadius, pointRadius);
                    }
                }

                if (series.ShowInnerPoints)
                {
                    foreach (var r in innerPoints)
                    {
                        engine.DrawEllipse(middle, r, pointRadius, pointRadius);
                    }
                }
            }
            else
            {
                // In the rotated layout the same shapes are drawn with x and y swapped: min
                // whiskers reach left of the box and max whiskers reach right of it.
                double delta = Math.Abs(middle - rect.Top) * 3 / 4;
                engine.DrawLine(median, rect.Top, median, rect.Bottom);

                if (min <= rect.Left)
                {
                    engine.DrawLine(min, rect.Top + delta, min, rect.Bottom - delta);
                    engine.DrawLine(min, middle, rect.Left, middle);
                }
                if (max >= rect.Right)
                {
                    engine.DrawLine(max, rect.Top + delta, max, rect.Bottom - delta);
                    engine.DrawLine(max, middle, rect.Right, middle);
                }

                if (series.ShowMeanMarks)
                {
                    engine.DrawLine(mean - markOffset, middle - markOffset, mean + markOffset, middle + markOffset);
                    engine.DrawLine(mean - markOffset, middle + markOffset, mean + markOffset, middle - markOffset);
                }

                if (series.ShowOutliers)
                {
                    foreach (var r in outliers)
                    {
                        engine.DrawEllipse(r, middle, pointRadius, pointRadius);
                    }
                }

                if (series.ShowInnerPoints)
                {
                    foreach (var r in innerPoints)
                    {
                        engine.DrawEllipse(r, middle, pointRadius, pointRadius);
                    }
                }
            }
        }

        /// <summary>
        /// Converts each BoxData of the series to pixel geometry, registers hit areas, and draws
        /// the boxes, followed by an optional mean line.
        /// </summary>
        public override void PlotSeries(IRenderEngine engine, ISeries series)
        {
            IBoxWhisker boxWhisker = series as IBoxWhisker;
            // The cast assumes the series implements IBoxWhisker; GetBoxData supplies one record
            // per category.
            List<BoxData> linePoints = boxWhisker.GetBoxData();

            if (linePoints.Count == 0)
                return;

            int iSer = Chart.Series.IndexOf(series);
            double width = boxWhisker.GroupWidth;
            
            IAxis axX = GetAxisX(series);
            IAxis axY = GetAxisY(series);

            // delta is the slot of one series within a group; GroupWidth 0.8 with nser 2 gives 0.4
            // data units.
            double delta = width / nser;
            double[] xvals = series.GetValues(1);
            if (xvals != null)
            {
                // When the data info has no spacing, the gap between the first two x values is
                // used instead.
                double dx = _dataInfo.getDeltaX();
                if (dx <= 0 && xvals.Length > 1)
                {
                    dx = Math.Abs(xvals[1] - xvals[0]);
                }
                if (dx > 0)
                {
                    // Scales the group and the slot to the x spacing: at a spacing of 10, width
                    // 0.8 becomes 8 and the slot becomes 4.
                    width *= dx;
                    delta *= dx;
                }
            }

            int n = Chart.Series.IndexOf(series);
            _Style stl = GetStyle(series);
            var selStl = GetSelectedSymStyle(series);
            // A selected-point style without a fill takes the series palette colour.
            if (selStl != null && selStl.Fill == null)
                selStl.Fill = _chart.GetColor(n);

            var altStl = (series as IStyleProvider).GetStyle("AltStyle");

            // Hit-test indices are box index × 9 + k, so dividing the selected index by 9 recovers
            // the selected box; the value is -1 when this series is not the selected one.
            var idx = Chart.SelectedSeries == series ? Chart.SelectedIndex / 9 : -1;

            object stroke = stl.Stroke;
            object fill = stl.Fill;
            // With neither stroke nor fill set, both use the palette colour, and the fill is made
            // translucent through AddTransparency.
            if (stroke == null && fill == null)
            {
                stroke = fill = _chart.GetColor(n);
                fill = AddTransparency(fill);
            }
            else if (fill == null && IsSelected(series))
            {
                fill = _chart.GetColor(n);
                fill = AddTransparency(fill);
            }

            // Only indices that have both box data and an x value are drawn.
            int len = linePoints.Count;
            if (xvals != null)
            {
                len = Math.Min(len, xvals.Length);
            }

            double origin = _origin;
            var hasCustomSymbol = series.HasCustomSymbol;

            var isInvert = Chart.IsRotated();
            var plotRect = Chart.GetPlotRect();
            // Clips drawing to the plot area; the clip is cleared with null at the end of the
            // method.
            engine.SetClipRect(plotRect);

            // Unrotated: categories run along the x axis and values along the y axis.
            if (!isInvert)
            {
                if (origin < axY.GetMin())
                {
                    origin = axY.GetMin();
                }
                else if (origin > axY.GetMax())
                {
                    origin = axY.GetMax();
                }
                var y0 = axY.Convert(origin);

                var minX = axX.GetMin();
                var maxX = axX.GetMax();

                List<double> meanLineX = null;
                List<double> meanLineY = null;
                if (boxWhisker.ShowMeanLine)
                {
                    meanLineX = new List<double>();
                    meanLineY = new List<double>();
                }

                for (int i = 0; i < len; i++)
                {
                    // Without x values, box i is placed at x = i.
                    double x = xvals != null ? xvals[i] : (double)i;
                    var boxData = linePoints[i];
                    if (DataUtils.IsValid(x) && boxData.IsValid())
                    {
                        int idx2 = i * 9;
                        y0 = axY.Convert(origin);
                        engine.SetFill(fill);
                        engine.SetStroke(stroke);
                        engine.SetStrokeThickness(stl.StrokeThickness);
                        // Slot bounds in data units; x 3, width 0.8, delta 0.4 and iSer 1 give
                        // lower 3.0 and upper 3.4. iSer is the series' position among all chart
                        // series.
                        double lower = x - 0.5 * width + iSer * delta;
                        double upper = x - 0.5 * width + (iSer + 1) * delta;
                        // Skips a box whose whole slot lies beyond one end of the x axis.
                        if (lower < minX && upper < minX || lower > maxX && upper > maxX) // out of range
                            continue;
                        lower = axX.Convert(lower);
                        upper = axX.Convert(upper);
                        if (!DataUtils.IsValid(lower) || !DataUtils.IsValid(upper))
                            continue;

                        // cw is the gap cut out of the slot, half on each side; a 40 px slot with
                        // GapWidth 0.25 gives cw 10 and a box 30 px wide, inset 5 px.
                        var cw = boxWhisker.GapWidth * Math.Abs(upper - lower);
                        var firstQuartile = axY.Convert(boxData.FirstQuartile);
                        var thirdQuartile = axY.Convert(boxData.ThirdQuartile);
                        var min = axY.Convert(boxData.Min);
                        var max = axY.Convert(boxData.Max);
                        var mean = axY.Convert(boxData.Mean);
                        var median = axY.Convert(boxData.Median);
                        // The top of the box is the smaller pixel of the two quartiles, whichever
                        // axis direction applies.
                        var rect = new _Rect(Math.Min(lower, upper) + cw/2, Math.Min(thirdQuartile, firstQuartile),
                            Math.Abs(upper - lower) - cw, Math.Abs(firstQuartile - thirdQuartile));
                        var middle = rect.Left + rect.Width / 2;

                        List<double> outliers = null;
                        if (boxWhisker.ShowOutliers)
                        {
                            outliers = new List<double>();
                            for (int j = 0; j < boxData.OutlierPoints.Count; j++)
                            {
                                var y = boxData.OutlierPoints[j];
                                var outlier = axY.Convert(y);
                                outliers.Add(outlier);
                            }
                        }

                        if (boxWhisker.ShowMeanLine)
                        {
                            meanLineX.Add(middle);
                            meanLineY.Add(mean);
                        }

                        List<double> inners = null;
                        if (boxWhisker.ShowInnerPoints)
                        {
                            inners = new List<double>();
                            for (int j = 0; j < boxData.InnerPoints.Count; j++)
                            {
                                var y = boxData.InnerPoints[j];
                                var point = axY.Convert(y);
                                // Inner points equal to Min or Max are dropped, because the
                                // whisker ends already mark those values.
                                if (y != boxData.Min && y != boxData.Max)
                                {
                                    inners.Add(point);
                                }
                            }
                        }

                        // Adds seven hit areas, one for each statistic in Values, tagged with
                        // index i × 9 + k. A NaN statistic gets an area covering the whole slot
                        // between the pixels of the first and last Data values; any other
                        // statistic gets a small square at its position.
                        for (int k = 0; k < 7; k++)
                        {
                            if (double.IsNaN(boxData.Values[k]))
                            {
                                var dx1 = boxData.Data.First();
                                var dx2 = boxData.Data.Last();
                                var y_1 = axY.Convert(dx1);
                                var y_2 = axY.Convert(dx2);
                                HitTester.Add(new RectArea(new _Rect(Math.Min(lower, upper), Math.Min(y_1, y_2), Math.Abs(lower - upper), Math.Abs(y_1 - y_2))) { Tag = new DataPoint(iSer, idx2 + k, x, boxData.Values[k]) }, iSer);
                            }
                            else
                            {
                                HitTester.Add(new RectArea(new _Rect(middle - pointRadius / 2, axY.Convert(boxData.Values[k]) - pointRadius / 2, pointRadius, pointRadius)) { Tag = new DataPoint(iSer, idx2 + k, x, boxData.Values[k]) }, iSer);
                            }
                        }

                        // Style priority: the selected style for the selected box, otherwise
                        // AltStyle when FirstQuartile is below zero, otherwise null, which keeps
                        // the series style.
                        _Style istl = idx == i && selStl != null ? selStl : null;
                        if (altStl != null && istl == null && boxData.FirstQuartile < 0) istl = altStl;
                        DrawBoxWhisker(engine, boxWhisker, iSer, rect, istl, middle, min, median, max, mean, outliers, inners);
                    }
                }

                // Joins the mean of every drawn box in one polyline, in index order.
                if (boxWhisker.ShowMeanLine)
                {
                    var pts1 = meanLineX.ToArray();
                    var pts2 = meanLineY.ToArray();
                    engine.DrawLines(pts1, pts2);
                }
            }
            else
            {
                // Rotated: categories run along the y axis and values along the x axis, so the
                // slot bounds are converted with axY and the statistics with axX.
                if (origin < axX.GetMin())
                {
                    origin = axX.GetMin();
                }
                else if (origin > axY.GetMax())
                {
                    origin = axX.GetMax();
                }
                var x0 = axX.Convert(origin);

                var minY = axY.GetMin();
                var maxY = axY.GetMax();

                List<double> meanLineX = null;
                List<double> meanLineY = null;
                if (boxWhisker.ShowMeanLine)
                {
                    meanLineX = new List<double>();
                    meanLineY = new List<double>();
                }

                for (int i = 0; i < len; i++)
                {
                    double x = xvals != null ? xvals[i] : (double)i;
                    var boxData = linePoints[i];
                    if (DataUtils.IsValid(x) && boxData.IsValid())
                    {
                        int idx2 = i * 9;
                        x0 = axY.Convert(origin);
                        engine.SetFill(fill);
                        engine.SetStroke(stroke);
                        engine.SetStrokeThickness(stl.StrokeThickness);
                        double lower = x - 0.5 * width + iSer * delta;
                        double upper = x - 0.5 * width + (iSer + 1) * delta;
                        if (lower < minY && upper < minY || lower > maxY && upper > maxY) // out of range
                            continue;
                        lower = axY.Convert(lower);
                        upper = axY.Convert(upper);
                        if (!DataUtils.IsValid(lower) || !DataUtils.IsValid(upper))
                            continue;

                        var cw = boxWhisker.GapWidth * Math.Abs(upper - lower);
                        var firstQuartile = axX.Convert(boxData.FirstQuartile);
                        var thirdQuartile = axX.Convert(boxData.ThirdQuartile);
                        var min = axX.Convert(boxData.Min);
                        var max = axX.Convert(boxData.Max);
                        var mean = axX.Convert(boxData.Mean);
                        var median = axX.Convert(boxData.Median);
                        // The box spans the quartiles horizontally and the inset slot vertically.
                        var rect = new _Rect(Math.Min(firstQuartile, thirdQuartile), Math.Min(lower, upper) + cw/2,
                            Math.Abs(firstQuartile - thirdQuartile), Math.Abs(lower - upper) - cw);
                        var middle = rect.Top + rect.Height / 2;

                        List<double> outliers = null;
                        if (boxWhisker.ShowOutliers)
                        {
                            outliers = new List<double>();
                            for (int j = 0; j < boxData.OutlierPoints.Count; j++)
                            {
                                var x1 = boxData.OutlierPoints[j];
                                var outlier = axX.Convert(x1);
                                outliers.Add(outlier);
                            }
                        }

                        if (boxWhisker.ShowMeanLine)
                        {
                            meanLineX.Add(mean);
                            meanLineY.Add(middle);
                        }

                        List<double> inners = null;
                        if (boxWhisker.ShowInnerPoints)
                        {
                            inners = new List<double>();
                            for (int j = 0; j < boxData.InnerPoints.Count; j++)
                            {
                                var x1 = boxData.InnerPoints[j];
                                var point = axX.Convert(x1);
                                if (x1 != boxData.Min && x1 != boxData.Max)
                                {
                                    inners.Add(point);
                                }
                            }
                        }

                        for (int k = 0; k < 7; k++)
                        {
                            if (double.IsNaN(boxData.Values[k]))
                            {
                                var v1 = boxData.Data.First();
                                var v2 = boxData.Data.Last();
                                var x_1 = axX.Convert(v1);
                                var x_2 = axX.Convert(v2);
                                // In this layout the DataPoint receives the statistic first and
                                // the category x second.
                                HitTester.Add(new RectArea(new _Rect(Math.Min(x_1, x_2), Math.Min(lower, upper), Math.Abs(x_1 - x_2), Math.Abs(lower - upper))) { Tag = new DataPoint(iSer, idx2 + k, boxData.Values[k], x) }, iSer);
                            }
                            else
                            {
                                HitTester.Add(new RectArea(new _Rect(axX.Convert(boxData.Values[k]) - pointRadius / 2, middle - pointRadius / 2, pointRadius, pointRadius)) { Tag = new DataPoint(iSer, idx2 + k, boxData.Values[k], x) }, iSer);
                            }
                        }

                        _Style istl = idx == i && selStl != null ? selStl : null;
                        if (altStl != null && istl == null && boxData.FirstQuartile < 0) istl = altStl;
                        DrawBoxWhisker(engine, boxWhisker, iSer, rect, istl, middle, min, median, max, mean, outliers, inners);
                    }
                }

                if (boxWhisker.ShowMeanLine)
                {
                    var pts1 = meanLineX.ToArray();
                    var pts2 = meanLineY.ToArray();
                    engine.DrawLines(pts1, pts2);
                }
            }
            engine.SetClipRect(null);
        }

        /// <summary>
        /// Resets the series count so that the next AdjustLimits counts from zero.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            nser = 0;
        }
    }
}
