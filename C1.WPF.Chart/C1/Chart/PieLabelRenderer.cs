/*
 * Places and draws the data labels of a pie or donut chart from the segments the PieRenderer has
 * already laid out. RenderLabels walks the renderer's hit areas, computes an anchor for each
 * segment from the label position mode, expands the content template through Keywords, and lets
 * the chart change or cancel the text. Labels are drawn at once, except in Auto mode, where they
 * are collected as Lbl entries, spread by a force helper, pruned by HideOverlappedLabels and only
 * then drawn. AnalyseLabels is a separate measuring pass over the chart values that returns a size
 * based on the tallest label.
 */
namespace C1.Chart
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Holds only the chart and renderer given to the constructor, so every call recomputes its
    /// geometry from their current state.
    /// </summary>
    class PieLabelRenderer
    {
        IPieChart _chart;
        PieRenderer _renderer;
        public PieLabelRenderer(IPieChart chart, PieRenderer renderer)
        {
            _chart = chart;
            _renderer = renderer;
        }

        public void RenderLabels(IRenderEngine2 engine)
        {
            List<IHitArea> areas = _renderer.Areas;
            int nareas = areas.Count;
            IPieDataLabel dt = _chart.DataLabel;
            PieLabelPosition position = dt.Position;
            int d = 2;
            bool bConnect = dt.ConnectingLine;
            int offset = dt.Offset;
            // With connecting lines on and no offset, a default of 8 is used so the line has
            // visible length.
            if (bConnect && offset == 0)
                offset = 8;
            // Label text is filled with the style's stroke brush, not a separate fill.
            _Style lblst = dt.GetStyle();
            engine.SetFill(lblst.Stroke);
            engine.SetStrokeThickness(lblst.StrokeThickness);
            engine.SetStroke(lblst.Stroke);
            engine.SetFont(lblst.Font);
            // bdst stays null when no border is wanted, and the text helpers receive it as is.
            _Style bdst = dt.Border ? dt.GetStyle("Border") : null;
            List<Lbl> lbls = new List<Lbl>();
            for (int i = 0; i < nareas; ++i)
            { 
                var S = (PieSegment)areas[i];
                // The int Tag is used further down as the data point index, so areas without one,
                // or with no radius, get no label.
                if (S == null || !(S.Tag is int) || S.Radius <= 0)
                    continue;
                double r = S.Radius;
                double a = S.Angle;
                double rot = 0;
                int va = 1;
                int ha = 1;
                switch (position)
                { 
                    case PieLabelPosition.Center:
                        // Center puts the anchor midway across the ring, e.g. radius 100 and inner
                        // radius 40 give r = 100 * 0.5 * 1.4 = 70; a plain pie gives 50.
                        r *= 0.5 * (1 + (S is DonutSegment ? ((DonutSegment)S).InnerRadius : 0) / S.Radius);
                        break;
                    case PieLabelPosition.Radial:
                        r *= 0.5 * (1 + (S is DonutSegment ? ((DonutSegment)S).InnerRadius : 0) / S.Radius);
                        // Radial text runs along the radius; on the half where a lies between 90
                        // and 180 or between -90 and -180, it is turned by 180 more, e.g. a = 150
                        // gives rot = -150 + 180 = 30, so the text is not drawn upside down.
                        a = MathUtils.ClampAngle(a);
                        rot = -a;
                        if (a <= -90 && a >= -180 || a >= 90 && a <= 180)
                        {
                            rot += 180;
                        }
                        break;
                    case PieLabelPosition.Circular:
                        r *= 0.5 * (1 + (S is DonutSegment ? ((DonutSegment)S).InnerRadius : 0) / S.Radius);
                        a = MathUtils.ClampAngle(a);
                        rot= a;
                        break;
                }
                // Angles stay in degrees up to here for the rotation values, then become radians
                // for Cos and Sin.
                a *= MathUtils.ToRadians;

                double rt = r ;
                // Outside, Inside and Auto keep the full radius, so the anchor sits on the edge
                // and the offset moves it outward or inward.
                if (position == PieLabelPosition.Outside)
                    rt += offset;
                else if (position == PieLabelPosition.Inside)
                    rt -= offset;

                _Point pt = new _Point(
                    S.Center.X + rt * Math.Cos(a),
                    S.Center.Y + rt * Math.Sin(a));

                if (dt.Border && position != PieLabelPosition.Center)
                {
                    if (ha == 0) pt.X += d;
                    else if (ha == 2) pt.X -= d;
                    if (va == 0) pt.Y += d;
                    else if (va == 2) pt.Y -= d;
                }

                // The hit test point uses r, not rt, so it lies on the segment; it only binds the
                // point index that the keywords read.
                var hti = new HitTestInfo(_chart, new _Point(
                    S.Center.X + r * Math.Cos(a),
                    S.Center.Y + r * Math.Sin(a)), ChartElement.SeriesSymbol);
                hti.SetData(null, (int)S.Tag);
                // A negative PointIndex means SetData did not resolve a data point for this Tag.
                if (hti.PointIndex < 0)
                    continue;
                Keywords kw = new Keywords(hti);
                string content = kw.Replace(dt.Content);
                if (!string.IsNullOrEmpty(content))
                {
                    _Point pt0 = pt;
                    // pt0 keeps the unadjusted anchor for the connecting line and for Auto layout,
                    // while pt is shifted by the text size.
                    pt = AdjustPosition(engine, pt0, a, content, position);
                    DonutSegment ds = S as DonutSegment;
                    // The handler may rewrite content through ref, and returning false drops this
                    // label.
                    bool render = _chart.OnLabelRendering(engine, ref content, S.Center.X, S.Center.Y, i, S.Radius, ds != null ? ds.InnerRadius : 0, S.Angle, S.Sweep);
                    if (!render) continue;

                    // Outside and Auto have no handler here, so their text passes through
                    // unchanged.
                    if (dt.Overlapping != PieLabelOverlapping.Default)
                    { 
                        if (position == PieLabelPosition.Radial)
                            content = HandleOverlappingRadial(engine, content, dt.Overlapping, S);
                        else if (position == PieLabelPosition.Circular)
                            content = HandleOverlappingCircular(engine, content, dt.Overlapping, S);
                        else if (position == PieLabelPosition.Inside || position == PieLabelPosition.Center)
                            content = HandleOverlapping(engine, content, dt.Overlapping, pt, S, ha);

                        if (string.IsNullOrEmpty(content))
                            continue;
                        // Trimming changes the text width, so the position is recomputed from pt0.
                        pt = AdjustPosition(engine, pt0, a, content, position);
                    }

                    // Auto labels are boxed around pt0, and Point0 on the segment edge marks where
                    // the connector will start after the labels are moved.
                    if (position == PieLabelPosition.Auto)
                    { 
                        // add chunk for later processing:
                        _Size size = engine.MeasureString(content);
                        _Rect rect = new _Rect(pt0.X - 0.5 * size.Width, pt0.Y - 0.5 * size.Height, size.Width, size.Height);
                        lbls.Add(new Lbl()
                        {
                            Point1 = pt0,
                            Point0 = new _Point(S.Center.X + r * Math.Cos(a), S.Center.Y + r * Math.Sin(a)),
                            Rect = rect,
                            Text = content,
                            Data = S
                        });
                    }
                    else 
                    {
                        // The connector joins the unadjusted anchor to the point on the segment at
                        // radius r.
                        if (bConnect)
                        {
                            _Point ptt = new _Point(S.Center.X + r * Math.Cos(a), S.Center.Y + r * Math.Sin(a));
                            engine.DrawLine(pt0.X, pt0.Y, ptt.X, ptt.Y);
                        }
                        if (position == PieLabelPosition.Circular)
                            RenderUtils.RenderCircularText(engine, content, pt, S.Center, rot, r, lblst, bdst);
                        else 
                            RenderUtils.RenderRotatedText(engine, content, pt, ha, va, pt, rot, lblst, bdst);

                        // Only labels drawn in this branch raise OnLabelRendered; Auto labels
                        // drawn later do not.
                        _chart.OnLabelRendered(engine, content, S.Center.X, S.Center.Y, i, S.Radius, ds != null ? ds.InnerRadius : 0, S.Angle, S.Sweep);
                    }

                }
            }

            if (position == PieLabelPosition.Auto)
            {
                // have to make a pass
                lbls = lbls.OrderByDescending(i => Math.Abs(((PieSegment)i.Data).Sweep)).ToList();
                ArrangeLabelsAuto(engine, lbls);
                HideOverlappedLabels(engine, lbls, _renderer.ChartRect, LabelOverlappingOptions.OverlapDataPoints);
                _Point center = _renderer.Center;
                for (int i = 0; i < lbls.Count; ++i)
                {
                    Lbl l = lbls[i];
                    // A null Rect marks a label hidden by HideOverlappedLabels.
                    if (!l.Rect.HasValue)
                        continue;
                    _Rect r = l.Rect.Value;
                    _Point p = l.Rect.Value.Center;
                    if (bConnect)
                    {
                        // The connector stops short of the label centre: for a label straight
                        // right of the center, aa is 0 and p1 is the midpoint of the box's left
                        // edge.
                        double aa = -Math.Atan2(p.Y - center.Y, p.X - center.X);
                        double f = 0.5;
                        _Point p1 = new _Point(p.X - f * r.Width * Math.Cos(aa), p.Y + f * r.Height * Math.Sin(aa));
                        engine.DrawLine(l.Point0.X, l.Point0.Y, p1.X, p1.Y);
                    }
                    // Arranged labels are drawn centred and unrotated at their final box.
                    RenderUtils.RenderRotatedText(engine, l.Text, p, 1, 1, l.Point1, 0, lblst, bdst);
                }
            }

        }

        /// <summary>
        /// At most maxLabels, 100 by default, are passed to the force layout inside PlotRect.
        /// </summary>
        void ArrangeLabelsAuto(IRenderEngine engine, List<Lbl> lbls, int maxLabels = 100)
        {
            var forceHelper = new PieForceHelper(_renderer.Radius);
            forceHelper.Arrange(engine, lbls, _renderer.PlotRect, maxLabels);
        }

        /// <summary>
        /// Moves the anchor along angle a by half the text box plus 2 for Outside, or inward by 0.6
        /// of it plus 2 for Inside; e.g. Outside text 40 by 10 at a = 0 gives pt.X + 22 and no Y
        /// change. Other modes return pt unchanged.
        /// </summary>
        _Point AdjustPosition(IRenderEngine engine, _Point pt, double a, string content, PieLabelPosition pos)
        {
            _Size size = engine.MeasureString(content);
            double dx = 0, dy = 0;
            if (pos == PieLabelPosition.Outside)
            {
                dx = 0.5 * size.Width + 2;
                dy = 0.5 * size.Height + 2;
            }
            else if (pos == PieLabelPosition.Inside)
            {
                dx = -(0.6 * size.Width + 2);
                dy = -(0.6 * size.Height + 2);
            }
            pt.X += dx * Math.Cos(a);
            pt.Y += dy * Math.Sin(a);
            return pt;
        }

        /// <summary>
        /// Radial labels have the ring thickness as their room: radius 100 with inner radius 40
        /// leaves 60, so Hide clears wider text and Trim compacts to 60.
        /// </summary>
        string HandleOverlappingRadial(IRenderEngine2 engine, string content, PieLabelOverlapping over, PieSegment seg)
        {
            _Size size = engine.MeasureString(content);
            double r = seg.Radius;
            if (seg is DonutSegment)
                r -= ((DonutSegment)seg).InnerRadius;
            if (over == PieLabelOverlapping.Hide)
            {
                if (size.Width > r)
                    content = null;
            }
            else if (over == PieLabelOverlapping.Trim)
                content = RenderUtils.Compact(engine, content, r);
            return content;
        }

        /// <summary>
        /// Circular labels have the arc length on the mid ring as their room, radiusLine times
        /// Sweep in radians; e.g. radiusLine 50 and Sweep 30 give about 26.2.
        /// </summary>
        string HandleOverlappingCircular(IRenderEngine2 engine, string content, PieLabelOverlapping over, PieSegment seg)
        {
            _Size size = engine.MeasureString(content);
            double radiusLine = 0.5 * seg.Radius;
            if (seg is DonutSegment)
                radiusLine = 0.5 * (seg.Radius + ((DonutSegment)seg).InnerRadius);
            double maxArcSize = radiusLine * seg.Sweep * MathUtils.ToRadians, arcSize = size.Width;
            if (over == PieLabelOverlapping.Hide)
            {
                if (arcSize > maxArcSize)
                    content = null;
            }
            else if (over == PieLabelOverlapping.Trim)
                content = RenderUtils.Compact(engine, content, maxArcSize);
            return content;
        }

        /// <summary>
        /// Finds the free horizontal span at the label's line by crossing it with both segment
        /// sides and the outer circle, plus the inner circle for donuts. It then takes the nearest
        /// crossing on each side of pt.X. RenderLabels passes ha, which is 1, as va, so dy is 0
        /// from there.
        /// </summary>
        string HandleOverlapping(IRenderEngine2 engine, string content, PieLabelOverlapping over, _Point pt, PieSegment seg, int va)
        {
            _Size size = engine.MeasureString(content);
            List<double> xchoords = new List<double>();
            // choord X-values corresponding to line Y0
            double dy = (1 - va) * 0.5 * size.Height;
            pt.Y += dy;
            double a0 = (seg.Angle - seg.Sweep) * MathUtils.ToRadians; 
            double a1 = (seg.Angle + seg.Sweep) * MathUtils.ToRadians;
            double cx = seg.Center.X, cy = seg.Center.Y;
            // segment sides:
            double x1s = seg.Center.X + seg.Radius * Math.Cos(a0);
            double y1s = seg.Center.Y + seg.Radius * Math.Sin(a0);
            // Solves the side line through the center for x at pt.Y; a horizontal side gives an
            // infinite or NaN value, which the magnitude and NaN checks drop.
            double xx = (x1s - cx) / (y1s - cy) * (pt.Y - cy) + cx;
            if (!double.IsNaN(xx) && Math.Abs(xx) < 1E5)
            {
                xchoords.Add(xx);
            }

            double x2s = seg.Center.X + seg.Radius * Math.Cos(a1);
            double y2s = seg.Center.Y + seg.Radius * Math.Sin(a1);
            xx = (x2s - cx) / (y2s - cy) * (pt.Y - cy) + cx;
            if (!double.IsNaN(xx) && Math.Abs(xx) < 1E4)
            {
                xchoords.Add(xx);
            }

            // semicircle:
            double yc = seg.Center.Y - pt.Y;
            // The circle x^2 + yc^2 = R^2 gives two crossings only when the line passes inside it,
            // i.e. d > 0.
            double d = seg.Radius * seg.Radius - yc * yc;
            if (d > 0)
            {
                double x1r = seg.Center.X - Math.Sqrt(d);
                double x2r = seg.Center.X + Math.Sqrt(d);
                xchoords.Add(x1r);
                xchoords.Add(x2r);
            }
            if (seg is DonutSegment)
            { 
                double dd =  ((DonutSegment)seg).InnerRadius *((DonutSegment)seg).InnerRadius - yc * yc;
                if (dd > 0)
                {
                    double x3r = seg.Center.X - Math.Sqrt(dd);
                    double x4r = seg.Center.X + Math.Sqrt(dd);
                    xchoords.Add(x3r);
                    xchoords.Add(x4r);
                }
            } 
            xchoords.Sort();

            // up find limiting x-coord:
            double minx = pt.X, maxx = pt.X;
            for (int i = 0; i < xchoords.Count; ++i)
            {
                if (xchoords[i] < pt.X)
                    minx = xchoords[i];
                else if (xchoords[i] > pt.X)
                { 
                    maxx = xchoords[i];
                    break;
                }
            }

            if (over == PieLabelOverlapping.Hide)
            {
                // Hide drops text wider than the span, or text with a corner too far outside the
                // segment.
                if (size.Width > maxx - minx)
                    content = null;
                if (!string.IsNullOrEmpty(content) && !InsideSegment(engine, seg, pt, content))
                    content = null;
            }
            else if (over == PieLabelOverlapping.Trim)
            {
                // Trim compacts to a width shrinking by 10 each step until the box fits; if none
                // fits, the last compacted text is kept, and a zero span leaves content unchanged.
                for (double r = maxx - minx; r > 0; r -= 10)
                {
                    content = RenderUtils.Compact(engine, content, r);
                    if (InsideSegment(engine, seg, pt, content))
                    {
                        break;
                    }
                }
            }
            return content;
        }

        /// <summary>
        /// Tests the four corners of the text box centred on pt; any corner whose distance from the
        /// segment exceeds maxd fails the test.
        /// </summary>
        bool InsideSegment(IRenderEngine engine, PieSegment seg, _Point pt, string s, double maxd = 10)
        {
            _Size size = engine.MeasureString(s);
            double dw = 0.5 * size.Width;
            double dh = 0.5 * size.Height;
            // The figure is roundtangular, convenient to test 4 corners
            _Point[] pts = new _Point[] {
                new _Point(pt.X - dw, pt.Y - dh),
                new _Point(pt.X - dw, pt.Y + dh),
                new _Point(pt.X + dw, pt.Y - dh),
                new _Point(pt.X + dw, pt.Y + dh),
            };
            foreach (_Point p in pts)
            {
                double d = seg.Distance(p);
                if (d > maxd)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Sets the label font, measures the label of every non-zero, non-NaN value, and returns
        /// five times the tallest label height, or 0 when the chart has no values.
        /// </summary>
        public double AnalyseLabels(IRenderEngine2 engine, _Rect rect)
        {
            double[] parts = _chart.GetValues();
            if (parts == null)
                return 0;
            List<_Size> sizes = new List<_Size>();
            List<string> ss = new List<string>();
            IPieDataLabel dt = _chart.DataLabel;
            _Style lblst = dt.GetStyle();
            engine.SetFont(lblst.Font);
            double hsize = 0;
            double vsize = 0;
            for (int j = 0; j < parts.Length; ++j)
            {
                if (parts[j] == 0 || double.IsNaN(parts[j]))
                    continue;
                HitTestInfo hti = new HitTestInfo(_chart, default(_Point), ChartElement.SeriesSymbol);
                hti.SetData(null, j);
                Keywords kw = new Keywords(hti);
                string content = kw.Replace(dt.Content);
                if (!string.IsNullOrEmpty(content))
                {
                    ss.Add(content);
                    _Size size = engine.MeasureString(content);
                    hsize = Math.Max(hsize, size.Height);
                    vsize += size.Width * size.Height;
                    sizes.Add(size);
                }
            }
            double rm = 0.5 * Math.Min(rect.Width, rect.Height);
            double occ = (rect.Width * rect.Height - Math.PI * rm * rm) / (vsize * 1.2);
            double f = 3 * hsize;
            if (occ < 1)
                f += 3 * hsize;
            else
                f += hsize * (10 - occ) / 3;
            return hsize * 5;
        }

        void HideOverlappedLabels(IRenderEngine engine, List<Lbl> lbls, _Rect bnds, LabelOverlappingOptions options)
        {
            int nlbls = lbls.Count;
            // lblstoo is true when OverlapDataLabels is not set, and borders is true when
            // InsetDataLabels is not set.
            bool lblstoo = (int)(options & LabelOverlappingOptions.OverlapDataLabels) <= 0;
            bool borders = (int)(options & LabelOverlappingOptions.InsetDataLabels) <= 0;
            int nhidden = 0;
            for (int i = 0; i < nlbls; ++i)
            {
                Lbl lbl = lbls[i]; 
                if (!lbl.Rect.HasValue)
                    continue;
                _Rect rt0 = lbls[i].Rect.Value;
                if (borders)
                {
                    _Rect rt1 = _Rect.Intersect(rt0, bnds);
                    // A label sticking out sideways by more than 2 is cut to the bounds and
                    // compacted when Trim is on and more than 30 stays visible; otherwise it is
                    // hidden.
                    if (rt0.Width - rt1.Width > 2)
                    {
                        if (rt1.Width > 30 && _chart.DataLabel.Overlapping == PieLabelOverlapping.Trim)
                        {
                            lbl.Rect = rt1;
                            lbl.Text = RenderUtils.Compact(engine, lbl.Text, rt1.Width);
                        }
                        else
                        {
                            lbls[i].Rect = null;
                            ++nhidden;
                            continue;
                        }
                    }
                    else if (rt0.Height - rt1.Height > 2)
                    {
                        lbls[i].Rect = null;
                        ++nhidden;
                        continue;
                    }
                }
                // Each label is tested only against earlier labels that are still visible; it is
                // hidden if it covers an earlier label's Point0 or overlaps its box by more than 4
                // by 4.
                for (int j = 0; j < i; ++j)
                {
                    if (!lbls[j].Rect.HasValue)
                        continue;
                    _Rect rt1 = lbls[j].Rect.Value;
                    if (lblstoo && rt0.Contains(lbls[j].Point0.X, lbls[j].Point0.Y))
                    {
                        lbls[i].Rect = null;
                        ++nhidden;
                        break;
                    }
                    else
                    {
                        _Rect rt = _Rect.Intersect(rt0, rt1);
                        if (rt != _Rect.Empty && rt.Width > 4 && rt.Height > 4)
                        {
                            lbls[i].Rect = null;
                            ++nhidden;
                            break;
                        }
                    }
                }
            }
            // The hidden share is reported as a ratio; with no labels it is 0.0 / 0.0, which is
            // NaN.
            IMetricProvider m = _chart as IMetricProvider;
            if (m != null)
                m.SetMetric("NHiddenLabels", (double)nhidden / (double)nlbls);
        }
    }
}
