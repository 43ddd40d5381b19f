/*
 * Draws the chart's first series as a funnel whose segments stand for the values in series array
 * 0. The funnel takes one of two forms: stacked centered rectangles scaled to the largest value,
 * or a cone narrowing into a neck in which each segment's area matches its share of the total.
 * PlotSeries walks the points from top to bottom, carrying the current left edge, top and width
 * from one segment to the next. GetTrapezoidOffsetY and GetTrapezoidArea supply the geometry of
 * cone slices, and SetStyle picks the colors per segment. Each drawn segment is added to the hit
 * tester with a DataPoint tag.
 */
namespace C1.Chart.Plotters
{
    using System;
    using System.Linq;

    internal class FunnelPlotter : ColumnPlotter
    {
        public FunnelPlotter(IChart chart, DataInfo dataInfo)
            : base(chart, dataInfo)
        {
        }

        /// <summary>
        /// Limits come straight from the data extents and are swapped when the chart is rotated.
        /// </summary>
        public override _Rect AdjustLimits(_Rect plotRect)
        {
            DataInfo dataInfo = _dataInfo;
            double minx = dataInfo.getMinX();
            double miny = dataInfo.getMinY();
            double maxx = dataInfo.getMaxX();
            double maxy = dataInfo.getMaxY();
            return this.Chart.IsRotated() ? new _Rect(miny, minx, maxy - miny, maxx - minx) : new _Rect(minx, miny, maxx - minx, maxy - miny);
        }

        public override void PlotSeries(IRenderEngine engine, ISeries series)
        {
            int si = this.Chart.Series.IndexOf(series);
            // Only the series at index 0 is drawn. Later series return without drawing anything.
            if (si > 0)
            {
                return;
            }

            object neckInvert = this.Chart.GetOption("Neck");
            double[] datax = series.GetValues(0);
            double[] datay = series.GetValues(1);
            _Rect plotRect = this.Chart.GetPlotRect();

            // Both options are fractions clamped to 0..1: the neck width as a share of the plot
            // width, and the neck height as a share of the plot height.
            double maxWidth = this.GetOption<double>("FunnelNeckWidth");
            maxWidth = Math.Max(Math.Min(1d, maxWidth), 0d);

            double topHeight = this.GetOption<double>("FunnelNeckHeight");
            topHeight = Math.Max(Math.Min(1d, topHeight), 0d);

            var funnelType = (FunnelChartType)this.Chart.GetOption("FunnelType");
            double neckWidth = maxWidth * plotRect.Width;

            double left = plotRect.Left;
            double top = plotRect.Top;
            double width = plotRect.Width;
            double height = plotRect.Height;

            double sigmaData = 0;
            double trpX = 0;
            double trpY = 0;
            double trpW = 0;

            // collect sigma data
            if (datax == null)
            {
                return;
            }
            // A zero neck width becomes 1 pixel, because segment heights in the neck are an area
            // divided by this width.
            neckWidth = neckWidth != 0 ? neckWidth : 1;

            int num1 = datax.Length;
            if (datay != null)
            {
                num1 = Math.Min(num1, datay.Length);
            }

            // The sum of valid values is the denominator of each segment's area share. Invalid
            // values count as 0.
            for (int i = 0; i < num1; i++)
            {
                sigmaData += DataUtils.IsValid(datax[i])
                    ? datax[i]
                    : 0;
            }

            int selIdx = (object)this.Chart.SelectedSeries == (object)series ? this.Chart.SelectedIndex : -1;
            _Style selSymStyle = GetSelectedSymStyle(series);
            _Style altStyle = ((IStyleProvider)series).GetStyle("AltStyle");
            _Style style = GetStyle(series);
            if (funnelType == FunnelChartType.Rectangle)
            {
                // In rectangle mode every point gets an equal band of height/count. Each band's
                // width is its value times the plot width, divided by the largest value.
                topHeight = height / num1;
                maxWidth = width;
                double? scale = null;
                for (int i = 0; i < num1; i++)
                {
                    double x = datay != null
                        ? datay[i]
                        : i;

                    double value = datax[i];

                    this.SetStyle(engine, style, selSymStyle, altStyle, value, i, selIdx);
                    if (DataUtils.IsValid(x) && DataUtils.IsValid(value))
                    {
                        if (!scale.HasValue)
                        {
                            // The scale is fixed at the first valid point, and all later points
                            // reuse the same factor.
                            scale = width / datax.Max();
                        }

                        IHitArea hitArea;
                        {
                            double curWidth = scale.Value * value;
                            // Each bar is centered under the previous one by moving the left edge
                            // by half the width difference. Example: widths of 400 then 200 move
                            // the left edge 100 pixels right. maxWidth carries the previous width
                            // into the next pass.
                            left += (maxWidth - curWidth) / 2;
                            engine.DrawRect(left, top, curWidth, topHeight);
                            hitArea = new FunnelSegment(new _Point(left, top), curWidth, topHeight, curWidth, topHeight);
                            top += topHeight;
                            maxWidth = curWidth;
                        }

                        hitArea.Tag = new DataPoint(si, i, x, value);
                        this.HitTester.Add(hitArea, si);
                    }
                }
            }
            else
            {
                // In cone mode, trpX is the neck's left edge and trpY is the height where the cone
                // ends and the neck begins. trpW is how far each side moves inward per pixel of
                // descent. Example: a 400x300 plot with neck width 0.2 and neck height 0.4 gives
                // trpX at left+160, trpY at top+180 and trpW = 160/180 ≈ 0.89.
                trpX = plotRect.Left + (plotRect.Width * (1 - maxWidth) / 2);
                trpY = plotRect.Top + (plotRect.Height * (1 - topHeight));

                trpW = ((1 - maxWidth) * plotRect.Width) / 2
                    / (plotRect.Height * (1 - topHeight));

                // When the cone has no height the slope is not finite, so drawing starts directly
                // in the neck at the neck width.
                if (double.IsNaN(trpW) || double.IsInfinity(trpW))
                {
                    width = neckWidth;
                    left = trpX;
                    top = trpY;
                }

                // Total funnel area: the neck column over the full height plus the two side
                // triangles of the cone. This equals the cone trapezoid plus the neck rectangle.
                double plotArea = (plotRect.Width * maxWidth * plotRect.Height)
                    + (plotRect.Width * (1 - maxWidth) / 2 * plotRect.Height * (1 - topHeight));

                for (int i = 0; i < num1; i++)
                {
                    double x = datay != null
                        ? datay[i]
                        : i;

                    double y = datax[i];

                    double[] xTrap = null;
                    double[] yTrap = null;
                    this.SetStyle(engine, style, selSymStyle, altStyle, y, i, selIdx);
                    if (DataUtils.IsValid(x) && DataUtils.IsValid(y))
                    {
                        // Each segment's area is proportional to its value. Example: values of 30
                        // and 70 get 30% and 70% of the area.
                        double areaVal = plotArea * y / sigmaData;

                        IHitArea hitArea;
                        if (width > neckWidth)
                        {
                            // This is the height of a cone slice with the required area and the
                            // current top width. If the slice would reach the neck, the else
                            // branch splits it.
                            double trpHeight = this.GetTrapezoidOffsetY(width, areaVal, trpW);
                            if (top + trpHeight < trpY)
                            {
                                double trpOffset = trpW * trpHeight;

                                xTrap = new[]
                                {
                                    left,
                                    left + trpOffset,
                                    left + width - trpOffset,
                                    left + width
                                };

                                yTrap = new[]
                                {
                                    top,
                                    top + trpHeight,
                                    top + trpHeight,
                                    top
                                };

                                hitArea = new FunnelSegment(new _Point(left, top), width, trpHeight, width - trpOffset * 2, 0);

                                width -= 2 * trpOffset;
                                left += trpOffset;
                                top += trpHeight;
                            }
                            else
                            {
                                // The segment crosses into the neck. The cone part ends at trpY,
                                // its area is subtracted, and the rest becomes a neck-wide
                                // rectangle below it, drawn together as one six-point polygon.
                                // trpX is reused here as the inset of that cone part.
                                trpHeight = trpY - top;
                                trpX = trpW * trpHeight;

                                areaVal -= this.GetTrapezoidArea(width, trpW, trpHeight);

                                double rectHeight = areaVal / neckWidth;

                                xTrap = new[]
                                {
                                    left,
                                    left + trpX,
                                    left + trpX,
                                    left + trpX + neckWidth,
                                    left + trpX + neckWidth,
                                    left + width
                                };

                                yTrap = new[]
                                {
                                    top,
                                    top + trpHeight,
                                    top + trpHeight + rectHeight,
                                    top + trpHeight + rectHeight,
                                    top + trpHeight,
                                    top
                                };

                                hitArea = new FunnelSegment(new _Point(left, top), width, trpHeight + rectHeight, neckWidth, rectHeight);

                                // Following segments start inside the neck, so they take the
                                // rectangle branch.
                                width = neckWidth;
                                left += trpX;
                                top = top + trpHeight + rectHeight;
                            }

                            engine.DrawPolygon(xTrap, yTrap);
                        }
                        else
                        {
                            // Inside the neck each segment is a rectangle of neck width, with a
                            // height equal to its area divided by that width.
                            double rectHeight = areaVal / neckWidth;
                            engine.DrawRect(left, top, width, rectHeight);
                            hitArea = new FunnelSegment(new _Point(left, top), neckWidth, rectHeight, neckWidth, rectHeight);
                            top += rectHeight;
                        }

                        hitArea.Tag = new DataPoint(si, i, x, y);
                        this.HitTester.Add(hitArea, si);
                    }
                }
            }
        }

        /// <summary>
        /// Computes the area of a slice of height h whose sides each move inward by h*angle. The
        /// two side triangles together give h*angle*h and the inner rectangle gives (width -
        /// 2*h*angle)*h. Example: width 100, angle 0.5 and h 20 give 200 + 1600 = 1800.
        /// </summary>
        private double GetTrapezoidArea(double width, double angle, double height)
        {
            double widthDiff = height * angle;
            return (widthDiff * height) + (width - (2 * widthDiff)) * height;
        }

        /// <summary>
        /// Solves area = h*(width - angle*h) for the smaller root, h = width/(2·angle) -
        /// sqrt((width/(2·angle))² - area/angle). Example: width 100, angle 0.5 and area 1800 give
        /// 100 - sqrt(10000 - 3600) = 20. A negative radicand, which occurs when the area exceeds
        /// what the cone can hold, is clamped to 0 and yields the apex height.
        /// </summary>
        private double GetTrapezoidOffsetY(double width, double area, double angle)
        {
            double sqrt = Math.Pow(width / 2 / angle, 2) - area / angle;
            double res = (width / 2 / angle) - Math.Sqrt(sqrt >= 0 ? sqrt : 0);
            return res;
        }

        private void SetStyle(IRenderEngine engine, _Style style, _Style selSymStyle, _Style altStyle, double datay, int i, int selIdx)
        {
            // Segments are colored by point index, so each gets its own palette color unless the
            // style sets one.
            object stroke = style != null && style.Stroke != null ? style.Stroke : this.Chart.GetColor(i);
            object fill = style != null && style.Fill != null ? style.Fill : this.Chart.GetColor(i);

            engine.SetStroke(stroke);
            engine.SetFill(fill);
            engine.SetStrokeThickness(style.StrokeThickness);
            engine.SetStrokePattern(style.StrokePattern);

            // set selected style
            _Style ss = selSymStyle != null && i == selIdx ? selSymStyle : null;
            if (datay < 0 && ss == null && altStyle != null)
                ss = altStyle;
            if (ss != null)
            {
                if (ss.Stroke != null)
                {
                    engine.SetStroke(ss.Stroke);
                }

                if (ss.Fill != null)
                {
                    engine.SetFill(ss.Fill);
                }

                engine.SetStrokePattern(ss.StrokePattern);
                engine.SetStrokeThickness(ss.StrokeThickness);
            }
        }
    }
}
