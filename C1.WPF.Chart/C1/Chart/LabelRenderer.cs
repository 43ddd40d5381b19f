/*
 * Draws the data labels of every series in three passes. CreateLabels turns each qualifying data
 * point in the hit-test areas into a label anchored at its plot position, with keywords in the
 * label content expanded. ArrangeLabels measures, trims or wraps each text and places its
 * rectangle by label position. It then hands Auto labels to ForceHelper and can hide overlaps.
 * RenderLabels draws each label that still has a rectangle. Label options come from the series
 * DataLabel, falling back to the chart's.
 */
using System;
using System.Collections.Generic;

namespace C1.Chart
{
    #region LabelRenderer class

    internal class LabelRenderer
    {
        private IChart _chart;
        private ChartRenderer _chartRenderer;
        /// <summary>
        /// Areas of the labels drawn by RenderLabels, each tagged with its DataPoint; cleared at
        /// the start of every CreateLabels call.
        /// </summary>
        private List<RectArea> _lblAreas = new List<RectArea>();

        public LabelRenderer(IChart chart, ChartRenderer chartRenderer)
        {
            _chart = chart;
            _chartRenderer = chartRenderer;
        }

        public void RenderDataLabels(IRenderEngine engine, HitTester hitTester)
        {
            var lbls = CreateLabels(engine, hitTester);
            // Nothing is arranged or drawn when no series yields a label.
            if (lbls == null || lbls.Count == 0)
                return;

            ArrangeLabels(engine, lbls);
            RenderLabels(engine, lbls);
        }

        #region private

        private List<Lbl> CreateLabels(IRenderEngine engine, HitTester hitTester)
        {
            _lblAreas.Clear();
            var prect = _chartRenderer.PlotRect;
            // The plot rect is grown by 1 pixel on each side, so anchors lying on the plot edge
            // still get labels.
            var bnds = new _Rect(prect.Left - 1, prect.Top - 1, prect.Width + 2, prect.Height + 2);

            var lbls = new List<Lbl>();

            for (int si = 0; si < _chart.Series.Count; si++)
            {
                var series = _chart.Series[si];
                var dl = series.DataLabel != null ? series.DataLabel : _chart.DataLabel;
                // A series with no label options, empty content or position None gets no labels.
                if (dl == null || string.IsNullOrEmpty(dl.Content) || dl.Position == LabelPosition.None)
                    continue;

                var provider = series as IDataLabelProvider;
                var areas = hitTester.GetArea(si);
                if (areas != null)
                {
                    var n = areas.Count;
                    for (var i = 0; i < n; i++)
                    {
                        var dp = areas[i].Tag as DataPoint;
                        // A series that implements IDataLabelProvider can refuse labels for single
                        // points.
                        if (provider != null && !provider.IsDataLabel(dp))
                            dp = null;

                        if (dp != null)
                        {
                            // The hit point is unused here; the object only carries the data point
                            // so that Keywords can expand the content text.
                            var hi = new HitTestInfo(_chart, new _Point(0, 0), ChartElement.None);
                            hi.SetDataPoint(dp);
                            var kw = new Keywords(hi);
                            var content = kw.Replace(dl.Content);

                            var ax = series.AxisX != null ? series.AxisX : _chart.AxisX;
                            var ay = series.AxisY != null ? series.AxisY : _chart.AxisY;
                            var pt0 = _chartRenderer.Convert(new _Point(dp.DataX, dp.DataY), ax, ay);

                            var ar = areas[i];
                            // For rectangle areas the anchor snaps to the centre of the rectangle
                            // along one axis: the vertical centre when the chart is rotated, the
                            // horizontal centre otherwise. Funnel segments use their own centre.
                            if (ar is RectArea)
                            {
                                var ra = (RectArea)ar;
                                if (_chart.IsRotated())
                                    pt0.Y = ra.Rect.Top + 0.5 * ra.Rect.Height;
                                else
                                    pt0.X = ra.Rect.Left + 0.5 * ra.Rect.Width;
                            }
                            else if (ar is FunnelSegment)
                            {
                                var fs = (FunnelSegment)ar;
                                pt0.X = fs.Center.X;
                                pt0.Y = fs.Center.Y;
                            }

                            // Labels whose anchor lies outside the grown plot rect are dropped.
                            if (bnds.Contains(pt0.X, pt0.Y))
                                lbls.Add(new Lbl() { Point0 = pt0, Text = content, DataPoint = dp });
                        }
                    }
                }
            }

            return lbls;
        }

        /// <summary>
        /// Computes each label's rectangle. Point1, the connector end, is set here for Top, Bottom,
        /// Left and Right; for Auto labels ForceHelper sets it.
        /// </summary>
        private void ArrangeLabels(IRenderEngine engine, List<Lbl> lbls)
        {
            var autoLbls = new List<Lbl>();
            var maxAuto = 0;
            for (int i = 0; i < lbls.Count; i++)
            {
                // get LabelOptions instance
                var series = _chart.Series[lbls[i].DataPoint.SeriesIndex];
                var dl = series.DataLabel != null ? series.DataLabel : _chart.DataLabel;

                var pt0 = lbls[i].Point0;
                var text = lbls[i].Text;
                var position = dl.Position;
                if (position == LabelPosition.Auto)
                {
                    // The auto label limit is taken from the options of the first Auto label
                    // found.
                    if (autoLbls.Count == 0)
                        maxAuto = dl.MaxAutoLabels;
                    autoLbls.Add(lbls[i]);
                }
                var style = dl.GetStyle();
                var bdrflag = dl.Border;
                var bdrStyle = bdrflag ? dl.GetStyle("Border") : null;
                var margin = 2;
                var offset = dl.Offset;
                var connectLine = dl.ConnectingLine;
                // With no explicit offset, a connecting line gets a default offset of 16. A border
                // then takes the 2-pixel margin off the offset.
                if (offset == 0)
                    offset = connectLine ? 16 : 0;
                if (bdrflag)
                    offset -= margin;

                // The style and font are set before measuring so that the size matches the text as
                // drawn.
                engine.SetFill(style.Stroke);
                engine.SetStrokeThickness(style.StrokeThickness);
                engine.SetStroke(style.Stroke);
                engine.SetFont(style.Font);
                engine.SetStrokePattern(style.StrokePattern);

                var sz = engine.MeasureString(text);
                // A positive MaxWidth either trims the text with an end ellipsis or wraps it up to
                // MaxLines, then measures it again. Any other content option keeps the full text.
                if (dl.MaxWidth > 0)
                {
                    if (dl.ContentOptions == ContentOptions.Trim)
                    {
                        text = RenderUtils.Compact(engine, text, dl.MaxWidth, EllipsisFormat.End);
                        sz = engine.MeasureString(text);
                        lbls[i].Text = text;

                    }
                    else if (dl.ContentOptions == ContentOptions.WordWrap)
                    {
                        text = RenderUtils.Wrap(engine, text, dl.MaxWidth, dl.MaxLines);
                        sz = engine.MeasureString(text);
                        lbls[i].Text = text;
                    }
                }

                switch (position)
                {
                    // Example without a border: an anchor at (100, 50), offset 16 and a 30×12 text
                    // give Point1 = (100, 34) and the rectangle (85, 20, 30, 12), since 50 - 18 -
                    // 12 = 20.
                    case LabelPosition.Top:
                        lbls[i].Point1 = new _Point(pt0.X, pt0.Y - offset);
                        pt0.Y -= margin + offset;
                        pt0.X -= 0.5 * sz.Width;
                        pt0.Y -= sz.Height;
                        break;
                    case LabelPosition.Bottom:
                        lbls[i].Point1 = new _Point(pt0.X, pt0.Y + offset);
                        pt0.Y += margin + offset;
                        pt0.X -= 0.5 * sz.Width;
                        break;
                    case LabelPosition.Left:
                        lbls[i].Point1 = new _Point(pt0.X - offset, pt0.Y);
                        pt0.X -= margin + offset;
                        pt0.X -= sz.Width;
                        pt0.Y -= 0.5 * sz.Height;
                        break;
                    case LabelPosition.Right:
                        lbls[i].Point1 = new _Point(pt0.X + offset, pt0.Y);
                        pt0.X += margin + offset;
                        pt0.Y -= 0.5 * sz.Height;
                        break;
                    // Center labels get no Point1, and RenderLabels draws no connector for them.
                    case LabelPosition.Center:
                        pt0.X -= 0.5 * sz.Width;
                        pt0.Y -= 0.5 * sz.Height;
                        break;
                    case LabelPosition.Auto:
                        // Auto rectangles start at the origin, widened for the border; ForceHelper
                        // replaces their position.
                        if (bdrStyle != null)
                            sz.Width += 2 * (2 + bdrStyle.StrokeThickness);
                        pt0.X = 0;
                        pt0.Y = 0;
                        break;
                }

                lbls[i].Rect = new _Rect(pt0.X, pt0.Y, sz.Width, sz.Height);
            }

            // A chart-wide Auto position sends all labels to the force layout. Otherwise only the
            // labels whose own position is Auto are arranged.
            if (_chart.DataLabel != null && _chart.DataLabel.Position == LabelPosition.Auto)
                ArrangeLabelsAuto(engine, lbls, _chart.DataLabel.MaxAutoLabels);
            else if (autoLbls.Count > 0)
                ArrangeLabelsAuto(engine, autoLbls, maxAuto);
            // Overlap hiding runs after all placement and is controlled only by the chart-level
            // DataLabel settings.
            if (_chart.DataLabel != null && _chart.DataLabel.Overlapping == LabelOverlapping.Hide)
                HideOverlappedLabels(lbls, _chart.GetPlotRect(), _chart.DataLabel.OverlappingOptions);
        }

        private void ArrangeLabelsAuto(IRenderEngine engine, List<Lbl> lbls, int maxLabels)
        {
            var forceHelper = new ForceHelper();
            forceHelper.Arrange(engine, lbls, _chart.GetPlotRect(), maxLabels);
        }

        private void RenderLabels(IRenderEngine engine, List<Lbl> lbls)
        {
            for (var i = 0; i < lbls.Count; i++)
            {
                if (lbls[i].Rect == null)
                    continue;

                _Rect? lbla = null;
                var rect = lbls[i].Rect.Value;
                var pt0 = lbls[i].Point0;
                var pt1 = lbls[i].Point1;
                var s = lbls[i].Text;
                var dp = lbls[i].DataPoint;
                var series = _chart.Series[dp.SeriesIndex];
                var dl = series.DataLabel != null ? series.DataLabel : _chart.DataLabel;
                var drawLine = dl.ConnectingLine && dl.Position != LabelPosition.Center;
                var style = dl.GetStyle();
                var bdrStyle = dl.Border ? dl.GetStyle("Border") : null;
                var index = dp.PointIndex;
                var lpt = new _Point(rect.Left, rect.Top);
                // The handler can change the text and the position through the ref arguments. A
                // false return skips drawing, but OnLabelRendered still fires.
                if (_chart.OnLabelRendering(engine, ref s, series, index, ref lpt.X, ref lpt.Y))
                {
                    if (drawLine)
                        engine.DrawLine(pt0.X, pt0.Y, pt1.X, pt1.Y);

                    // Rotated drawing is used only for a non-zero angle outside the Auto position.
                    // Rotated labels add no entry to _lblAreas.
                    if (dl.Angle != 0 && dl.Position != LabelPosition.Auto)
                        RenderRotatedLabel(engine, s, dl, lpt, rect, style, bdrStyle);
                    else
                        lbla = RenderUtils.RenderText(engine, s, lpt, 0, 0, style, bdrStyle);
                }

                if (lbla != null)
                {
                    var ra = new RectArea(lbla.Value);
                    ra.Tag = dp;
                    _lblAreas.Add(ra);
                }

                _chart.OnLabelRendered(engine, s, series, index, (float)lpt.X, (float)lpt.Y);
            }
        }

        /// <summary>
        /// Picks a point on the label rectangle according to the position, then draws the text
        /// rotated around it. The numeric pair passed to RenderRotatedText depends on the position
        /// and the sign of the angle.
        /// </summary>
        private void RenderRotatedLabel(IRenderEngine engine, string s, IDataLabel lbl, _Point lpt, _Rect rect, _Style style, _Style bdrStyle)
        {
            var angle = lbl.Angle;
            if (lbl.Position == LabelPosition.Top)
            {
                lpt.X += 0.5 * rect.Width;
                lpt.Y += rect.Height;
                // Unless the angle is ±90, the point moves toward the centre by half the height
                // times |sin angle|. At 30 degrees and height 12 that is 3 pixels.
                if (angle != 90 && angle != -90)
                    lpt.Y -= 0.5 * rect.Height * Math.Abs(Math.Sin(angle * Math.PI / 180));
                if (angle > 0)
                    RenderUtils.RenderRotatedText(engine, s, lpt, 0, 1, lpt, angle, style, bdrStyle);
                else if (angle < 0)
                    RenderUtils.RenderRotatedText(engine, s, lpt, 2, 1, lpt, angle, style, bdrStyle);
            }
            else if (lbl.Position == LabelPosition.Bottom)
            {
                lpt.X += 0.5 * rect.Width;
                if (angle != 90 && angle != -90)
                    lpt.Y += 0.5 * rect.Height * Math.Abs(Math.Sin(angle * Math.PI / 180));
                if (angle > 0)
                    RenderUtils.RenderRotatedText(engine, s, lpt, 2, 1, lpt, angle, style, bdrStyle);
                else if (angle < 0)
                    RenderUtils.RenderRotatedText(engine, s, lpt, 0, 1, lpt, angle, style, bdrStyle);
            }
            else if (lbl.Position == LabelPosition.Left)
            {
                lpt.X += rect.Width;
                lpt.Y += 0.5 * rect.Height;
                if (angle > 0)
                {
                    if (angle == 90)
                        RenderUtils.RenderRotatedText(engine, s, lpt, 1, 2, lpt, angle, style, bdrStyle);
                    else
                        RenderUtils.RenderRotatedText(engine, s, lpt, 2, 1, lpt, angle, style, bdrStyle);
                }
                else if (angle < 0)
                {
                    if (angle == -90)
                        RenderUtils.RenderRotatedText(engine, s, lpt, 1, 0, lpt, angle, style, bdrStyle);
                    else
                        RenderUtils.RenderRotatedText(engine, s, lpt, 2, 1, lpt, angle, style, bdrStyle);
                }
            }
            else if (lbl.Position == LabelPosition.Right)
            {
                lpt.Y += 0.5 * rect.Height;
                if (angle > 0)
                {
                    if (angle == 90)
                        RenderUtils.RenderRotatedText(engine, s, lpt, 1, 0, lpt, angle, style, bdrStyle);
                    else
                        RenderUtils.RenderRotatedText(engine, s, lpt, 0, 1, lpt, angle, style, bdrStyle);
                }
                else if (angle < 0)
                {
                    if (angle == -90)
                        RenderUtils.RenderRotatedText(engine, s, lpt, 1, 2, lpt, angle, style, bdrStyle);
                    else
                        RenderUtils.RenderRotatedText(engine, s, lpt, 0, 1, lpt, angle, style, bdrStyle);
                }
            }
            else
            {
                lpt.X += 0.5 * rect.Width;
                lpt.Y += 0.5 * rect.Height;
                RenderUtils.RenderRotatedText(engine, s, lpt, 1, 1, lpt, lbl.Angle, style, bdrStyle);
            }
        }

        /// <summary>
        /// Hides a label by nulling its Rect. Each label is tested only against earlier ones, so
        /// the earlier label wins a conflict.
        /// </summary>
        private void HideOverlappedLabels(List<Lbl> lbls, _Rect bnds, LabelOverlappingOptions options)
        {
            var n = lbls.Count;
            // io is true unless NoMovements is set, and ib is true unless NoOutsidePlotArea is
            // set.
            var io = (options & LabelOverlappingOptions.NoMovements) <= 0;
            var ib = (options & LabelOverlappingOptions.NoOutsidePlotArea) <= 0;

            for (var i = 0; i < n; i++)
            {
                if (lbls[i].Rect == null)
                    continue;

                var r1 = lbls[i].Rect.Value;

                // hide labels outside plot area
                if (ib)
                {
                    var re = _Rect.Intersect(r1, bnds);
                    // A label sticking out of the plot area by more than 2 pixels in either
                    // direction is hidden. Example: rectangle (95, 10, 30, 12) in a 100×100 plot
                    // intersects to width 5, losing 25 pixels.
                    if (r1.Width - re.Width > 2 || r1.Height - re.Height > 2)                                        
                    {
                        lbls[i].Rect = null;
                        continue;
                    }
                }

                for (var j = 0; j < i; j++)
                {
                    if (lbls[j].Rect == null)
                        continue;

                    var r2 = lbls[j].Rect.Value;


                    // When NoMovements is clear, a label covering an earlier label's anchor is
                    // hidden.
                    if (io && r1.Contains(lbls[j].Point0.X, lbls[j].Point0.Y))
                    {
                        lbls[i].Rect = null;
                        continue;
                    }
                    else
                    {
                        // hide labels overlapping other labels
                        var re = _Rect.Intersect(r1, r2);
                        // Otherwise an overlap hides the label only when the shared area exceeds 4
                        // pixels in both width and height, so small touches are tolerated.
                        if (re != _Rect.Empty && re.Width > 4 && re.Height > 4)                            
                        {
                            lbls[i].Rect = null;
                            continue;
                        }
                    }
                }
            }
        }

        #endregion private
    }

    #endregion LabelRenderer class

    #region internal

    /// <summary>
    /// Working record for one label. Point0 is the data point's pixel anchor and Point1 the
    /// connector end. Rect is the placed box, where null means hidden. Data is copied into the
    /// label's force node.
    /// </summary>
    internal class Lbl
    {
        public _Point Point0 { get; set; }

        public _Point Point1 { get; set; }

        public _Rect? Rect { get; set; }

        public string Text { get; set; }

        public DataPoint DataPoint { get; set; }

        public object Data { get; set; }
    }
    #endregion
}
