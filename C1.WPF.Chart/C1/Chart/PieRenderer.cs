/*
 * Lays out and draws pie and donut charts, and later hit-tests what was drawn. Render takes space
 * for the header, footer and legend. It pads what remains by a label distance, then draws one pie,
 * or a grid of pies with one per group. Drawing runs RenderData, then RenderPie, then
 * RenderSlices, then DrawSlice. DrawSlice stores each drawn segment in _areas as a hit area tagged
 * with its point index, and HitTest searches those areas and the stored header, footer, legend and
 * plot rects. Each RenderData call with positive data overwrites _center and _radius, so after a
 * grid render they describe the last such group.
 */
using C1.Chart.Data;
using C1.Chart.Series;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace C1.Chart
{
    /// <summary>
    /// Keeps the layout results of the last Render so that HitTest and the label renderer can use
    /// them.
    /// </summary>
    internal class PieRenderer : ChartRendererBase
    {
        protected IPieChart _chart;
        /// <summary>
        /// Set by RenderData to the middle of the rect the current pie is drawn in; subclasses read
        /// it to place their slices.
        /// </summary>
        protected _Point _center;
        private _Rect _plotRect;
        /// <summary>
        /// The rect left after the header, footer and legend, before the label margin is applied.
        /// </summary>
        private _Rect _chartRect;
        /// <summary>
        /// Pie radius after it is shrunk to make room for exploded slices; HitTest treats a value
        /// of 1 or less as a pie too small to bound-check.
        /// </summary>
        private double _radius;
        private PieLabelRenderer _labelRenderer;
        /// <summary>
        /// Cleared at the start of each data pass and filled by DrawSlice in drawing order.
        /// </summary>
        private List<IHitArea> _areas = new List<IHitArea>();

        public PieRenderer(IPieChart chart)
        {
            _chartBase = _chart = chart;
            _labelRenderer = new PieLabelRenderer(chart, this);
        }

        public override void RenderChart(IChartBase chart, IRenderEngine engine, double x, double y, double w, double h)
        {
            // The coordinates are truncated to int, and the direct cast throws
            // InvalidCastException if the engine does not implement IRenderEngine2.
            Render((IRenderEngine2)engine, (int)x, (int)y, (int)w, (int)h);
        }

        public void Render(IRenderEngine2 engine, int w, int h)
        {
            Render(engine, 0, 0, w, h);
        }

        public void Render(IRenderEngine2 engine, int x, int y, int w, int h)
        {
            // With a zero size nothing is drawn, no events are raised and _areas keeps the
            // previous hit areas.
            if (w == 0 || h == 0)
                return;

            _Rect rect = new _Rect(0, 0, w, h);
            rect.Left += x;
            rect.Top += y;

            // title
            rect = DrawTitle(engine, rect, _chart.Header, false);
            // Each DrawTitle call returns the rect left after its title, so the footer is laid out
            // in what the header left.
            rect = DrawTitle(engine, rect, _chart.Footer, true);

            // legend
            ILegend legend = _chart.Legend;
            // The legend position and rect are stored here and used at the end of Render to draw
            // the legend.
            rect = MeasureLegend(engine, legend, rect);

            // labels
            IPieDataLabel label = _chart.DataLabel;
            // Labels are drawn only when a label exists, its content is non-empty and its position
            // is not None.
            bool b = label != null && !string.IsNullOrEmpty(label.Content) && label.Position != PieLabelPosition.None;
            // Base margin in pixels between the pie and the layout rect; for example, Outside
            // labels with Offset 10 give a margin of 30.
            double dist = 20;
            if (b && label.Offset > 0 && label.Position == PieLabelPosition.Outside)
                dist += label.Offset;
            if (b && label.Position == PieLabelPosition.Auto)
            {
                // Auto labels add the extra room the label renderer measures, capped at a quarter
                // of the smaller side. For a 400x300 rect, a measured 100 gives 120, which the cap
                // reduces to 75.
                dist += _labelRenderer.AnalyseLabels(engine, rect);
                double maxdist = 0.25 * Math.Min(rect.Width, rect.Height);
                dist = Math.Min(dist, maxdist);
            }

            // The same margin is applied to all four sides, so the pie stays centered.
            _Margin dataBounds = new _Margin() { Left = dist, Top = dist, Right = dist, Bottom = dist };
            _chartRect = rect;
            rect = dataBounds.Apply(rect); // data bounds

            // notify listeners:
            _chart.OnRendering(engine, w, h);

            // draw actual data:
            _areas.Clear();
            var multi = _chart.AsMultiPie();
            if (multi != null)
            {
                var n = multi.NGroups;
                // One group or fewer falls back to a single pie drawn from the plain chart values.
                if (n > 1)
                {
                    // layout regions for groups
                    var subrects = Layout(rect, n);
                    // Height of the tallest group title plus 2 pixels. It is reserved at the top
                    // of every cell, even cells whose group has no title, so all pies in the grid
                    // keep the same size.
                    var textHeight = 0D;

                    _Style titleStyle = GetTitleStyle();
                    // The font is set before measuring, so the sizes match the text drawn later.
                    engine.SetFont(titleStyle.Font);
                    for (int i = 0; i < n; i++)
                    {
                        var title = multi.GetGroupName(i);
                        if (!string.IsNullOrEmpty(title))
                            textHeight = Math.Max(textHeight, (engine as IRenderEngine).MeasureString(title).Height + 2);
                    }

                    for (int i = 0; i < n; i++)
                    {
                        var subrect = subrects[i];
                        subrect.Top += textHeight;
                        subrect.Height -= textHeight;
                        // The group index goes down to DrawSlice so that hit-area tags from
                        // different groups do not collide.
                        RenderData(engine, subrect, multi.GetValues(i), i);
                    }

                    // Titles are drawn after every pie and centered horizontally at the top of
                    // their cell.
                    if (textHeight > 0)
                    {
                        engine.SetFill(titleStyle.Stroke);
                        engine.SetFont(titleStyle.Font);
                        for (int i = 0; i < n; i++)
                        {
                            var title = multi.GetGroupName(i);
                            if (!string.IsNullOrEmpty(title))
                            {
                                var szTitle = (engine as IRenderEngine).MeasureString(title);
                                var subrect = subrects[i];
                                (engine as IRenderEngine).DrawString(title, new _Point(subrect.Left + 0.5 * (subrect.Width - szTitle.Width), subrect.Top));
                            }
                        }
                    }
                }
                else
                    RenderData(engine, rect, GetValues(), 0);
            }
            else
                RenderData(engine, rect, GetValues(), 0);

            // done
            _plotRect = rect;

            // Labels are rendered after all slices, so they overlay them.
            if (b)
                _labelRenderer.RenderLabels(engine);

            // legend
            if (legend.Position != Position.None)
                legend.Render(engine, _legendPosition, _legendRect);
            else    // in case of having Legend entries, but Legend.Position is None, Legend.Render still has to be called to handle the IDisposable properly.
                legend.Render(engine, Position.None, _legendRect);

            // Listeners are notified only after the data, labels and legend are drawn.
            _chart.OnRendered(engine, w, h);
        }

        /// <summary>
        /// Merges the Header style with the base chart style. If the Header style has no Stroke,
        /// its Fill is assigned as the Stroke, because group titles are filled with the style's
        /// Stroke color.
        /// </summary>
        private _Style GetTitleStyle()
        {
            _Style baseStyle = _chartBase.GetStyle();
            _Style titleStyle = _chartBase.GetStyle("Header");
            if (titleStyle == null)
                titleStyle = baseStyle;
            else
            {
                if (titleStyle.Stroke == null)
                    titleStyle.Stroke = titleStyle.Fill;
                titleStyle = titleStyle.Combine(baseStyle);
            }

            return titleStyle;
        }

        public List<IHitArea> Areas
        {
            get { return _areas; }
        }

        public double Radius
        {
            get { return _radius; }
        }

        public _Point Center
        {
            get { return _center; }
        }

        public _Rect ChartRect
        {
            get { return _chartRect; }
        }

        public _Rect PlotRect
        {
            get { return _plotRect; }
        }

        /// <summary>
        /// For an animated chart, the raw values are replaced by its transformed values before
        /// anything is summed or drawn.
        /// </summary>
        private double[] GetValues()
        {
            var vals = _chart.GetValues();
            var animated = _chart as IAnimatedPieChart;
            if (animated != null)
                vals = animated.TransformValues(vals);
            return vals;
        }

        /// <summary>
        /// Picks the column count that gives the largest square cell. For 3 groups in 600x300: 1
        /// column gives min(600,100)=100, 2 columns give min(300,150)=150, 3 columns give
        /// min(200,300)=200, so 3 columns of 200 win. The grid is then centered with dx=0 and
        /// dy=50, and each cell is inset by 8 on every side.
        /// </summary>
        private List<_Rect> Layout(_Rect r, int n)
        {
            var sqsize = 0;
            var sqcols = n;
            var sqrows = 1;
            var extraTextHeight = 0;
            for (int i = 1; i <= n; i++)
            {
                // Integer ceiling of n/i, the number of rows needed for i columns.
                var rows = (int)Math.Floor((n + i - 1D) / i);
                var sqw = (int)Math.Floor(r.Width / i);
                var sqh = (int)Math.Floor(r.Height / rows);
                sqh -= extraTextHeight;
                if (sqh < sqw)
                    sqw = sqh;

                // The strict comparison keeps the smaller column count on ties; rows*columns may
                // exceed n, and the extra cells are not used.
                if (sqw > sqsize)
                {
                    sqsize = sqw;
                    sqcols = i;
                    sqrows = rows;
                }
            }

            var result = new List<_Rect>();
            const int padding = 8;
            var dx = 0.5 * (r.Width - sqsize * sqcols);
            var dy = 0.5 * (r.Height - (sqsize + extraTextHeight) * sqrows);
            for (int i = 0; i < sqrows; i++)
                for (int j = 0; j < sqcols; j++)
                {
                    result.Add(new _Rect(r.Left + sqsize * j + padding + dx, r.Top + (sqsize + extraTextHeight) * i + padding + dy + extraTextHeight, sqsize - 2 * padding, sqsize - 2 * padding));
                }

            return result;
        }

        /// <summary>
        /// Computes the start angle, center and radius for one set of values and hands them to
        /// RenderPie. The StartAngle property is offset by 180 degrees, and the inner radius is
        /// clamped to a 0..1 fraction of the outer radius.
        /// </summary>
        private void RenderData(IRenderEngine2 engine, _Rect rect, double[] values, int igr = 0)
        {
            if (values == null)
                return;

            int n = values.Length;
            double sum = GetSum(values);
            double startAngle = _chart.StartAngle + 180D;
            bool reversed = _chart.Reversed;
            double innerRadius = _chart.InnerRadius;
            if (innerRadius < 0D)
                innerRadius = 0D;
            else if (innerRadius > 1D)
                innerRadius = 1D;

            double offset = _chart.Offset;
            var selItemOffset = _chart.SelectedItemOffset;

            // calculate start angle based on selected index:
            var sel = _chart.SelectedIndex;
            // A valid selected index with a Left, Top or Bottom SelectedItemPosition rotates the
            // pie so the middle of the selected slice faces that side, replacing the
            // StartAngle-based start; Right leaves the target at 0 degrees.
            if (sel >= 0 && sel < n)
            {
                var val = values[sel];
                var spos = _chart.SelectedItemPosition;
                if (spos != Position.Auto && spos != Position.None)
                {
                    if (DataUtils.IsValid(val))
                    {
                        var deg = 0D;
                        if (spos == Position.Left)
                            deg = 180D;
                        else if (spos == Position.Top)
                            deg = reversed ? 90 : -90;
                        else if (spos == Position.Bottom)
                            deg = reversed ? -90 : 90;

                        // Worked example for values {1,1,2}, selected index 2, Top, not reversed:
                        // the rotation is 360*(2+1)/4=270, so deg=-90-270=-360. Slice 2 then spans
                        // 180 to 360 degrees with its middle at 270, which is straight up on a
                        // y-down screen.
                        deg -= GetRotation(sel, values);
                        if (reversed)
                            deg = -deg;
                        startAngle = deg;
                    }
                }
            }

            // render only if there's effective data:
            if (sum > 0)
            {
                double angle = startAngle * Math.PI / 180D;

                // constrained to the available space:
                double x = rect.Left + 0.5 * rect.Width;
                double y = rect.Top + 0.5 * rect.Height;
                // Half of the smaller side, kept at least 1.
                double r = Math.Min(0.5 * rect.Width, 0.5 * rect.Height);
                if (r < 1D)
                    r = 1D;
                _center = new _Point(x, y);

                var selOffset = Math.Max(offset, selItemOffset);
                if (selOffset > 0)
                {
                    // Shrinks the radius so an exploded slice still fits, then turns the
                    // fractional offset into pixels. For r=100, Offset 0.1 and SelectedItemOffset
                    // 0.25, r becomes 80 and offset becomes 8.
                    r /= 1 + selOffset;
                    offset *= r;
                }
                _radius = r;

                // and account for donut, if any:
                var irad = innerRadius * r;

                RenderPie(engine, values, r, irad, angle, offset, igr);
            }
        }

        /// <summary>
        /// Sums the absolute values of valid entries; with null it uses the current chart values.
        /// </summary>
        internal virtual double GetSum(double[] vals = null)
        {
            if (vals == null)
                vals = GetValues();

            return vals.Select(v => Math.Abs(v)).Where(val => DataUtils.IsValid(val)).Sum();
        }

        /// <summary>
        /// Degrees from the pie start to the middle of the given slice: the valid absolute values
        /// before it plus half its own value, over the total.
        /// </summary>
        protected virtual double GetRotation(int selIdx, double[] vals = null)
        {
            if (vals == null)
                vals = GetValues();

            var ids = vals.Select(v => Math.Abs(v)).ToArray();
            var sum = GetSum(vals);
            var attach = ids.Take(selIdx).Where(val => DataUtils.IsValid(val)).Sum();
            var value = ids[selIdx];
            return 360D *(attach + 0.5 * value) / sum;
        }

        protected virtual void RenderPie(IRenderEngine2 engine, double[] values, double r, double irad, double startAngle, double offset, int igr = 0)
        {
            double sum = GetSum(values);
            // The whole pie spans a full 2π turn.
            RenderSlices(engine, values, sum, r, irad, startAngle, 2 * Math.PI, offset, igr);
        }

        /// <summary>
        /// Walks the values and draws each slice from the running angle. An invalid value is
        /// skipped without advancing the angle, so it takes no space.
        /// </summary>
        private void RenderSlices(IRenderEngine2 engine, double[] values, double sum, double r, double irad, double angle, double totalSweep, double offset, int igr = 0)
        {
            int n = values.Length;
            double cx = _center.X;
            double cy = _center.Y;
            bool reversed = _chart.Reversed;
            var selItemOffset = _chart.SelectedItemOffset;

            Slice selSlice = null;

            for (int i = 0; i < n; i++)
            {
                double val = values[i];
                if (!DataUtils.IsValid(val))
                    continue;

                val = Math.Abs(val);

                // A slice counts as selected only in Point selection mode.
                bool isSelected = _chart.SelectionMode == ChartSelectionMode.Point && i == _chart.SelectedIndex;
                double x = cx;
                double y = cy;

                // draw pie or donut segment:
                object fill = _chart.GetColor(i);
                // The outline uses the full palette color, while the fill goes through
                // AddTransparency.
                engine.SetStroke(fill);
                engine.SetStrokePattern(null);
                engine.SetStrokeThickness(1.0);
                fill = AddTransparency(fill);
                engine.SetFill(fill);

                if (_chart.SelectionMode == ChartSelectionMode.Point && i == _chart.SelectedIndex)
                {
                    var style = _chart.GetStyle("Selected");
                    if (style != null)
                    {
                        if (style.Fill != null)
                            engine.SetFill(style.Fill);
                        if (style.Stroke != null)
                            engine.SetStroke(style.Stroke);
                        engine.SetStrokeThickness(style.StrokeThickness);
                        if (style.StrokePattern != null)
                            engine.SetStrokePattern(style.StrokePattern);
                    }
                }

                // A single value that equals the sum gets exactly 2π, avoiding rounding error. For
                // {3,1}, the sweeps are 1.5π and 0.5π.
                var sweep = Math.Abs(val - sum) < 1e-10 ? 2 * Math.PI : 2 * Math.PI * val / sum;

                // The selected slice is pushed out by SelectedItemOffset times the radius; the
                // others use the common offset, already in pixels.
                var sliceOffset = isSelected ? selItemOffset * r : offset;

                double midAngle;
                if (reversed)
                    midAngle = angle - 0.5 * sweep;
                else
                    midAngle = angle + 0.5 * sweep;

                // The slice center moves outward along the bisector of the slice.
                if (sliceOffset > 0)
                {
                    x += sliceOffset * Math.Cos(midAngle);
                    y += sliceOffset * Math.Sin(midAngle);
                }

                // on a full slice circle...
                if (sweep >= 2 * Math.PI)
                {
                    x = cx;
                    y = cy;
                }

                // The selected slice is stored and drawn after the loop, so it ends up on top of
                // its neighbours.
                if (isSelected)
                    selSlice = new Slice() { I = i, CX = x, CY = y, R = r, RI = irad, Angle = angle, Sweep = sweep, G = igr };

                // note: the actual size of a size is determined during layout pass.
                // here the center offset value only shifts the center of that actual,
                // determined size.
                RenderSlice(engine, x, y, midAngle, i, r, irad, angle, sweep, isSelected, igr);

                // The running angle moves clockwise or counter-clockwise, depending on Reversed.
                if (reversed)
                    angle -= sweep;
                else
                    angle += sweep;
            }

            // draw the selected slice on top:
            if (selSlice != null)
            {
                // The selected slice uses its palette color with no transparency, then any
                // Selected style overrides it.
                var selectFill = _chart.GetColor(selSlice.I);
                engine.SetFill(selectFill);
                engine.SetStroke(selectFill);
                var style = _chart.GetStyle("Selected");
                if (style != null)
                {
                    if (style.Fill != null)
                        engine.SetFill(style.Fill);
                    if (style.Stroke != null)
                        engine.SetStroke(style.Stroke);
                    engine.SetStrokeThickness(style.StrokeThickness);
                    if (style.StrokePattern != null)
                        engine.SetStrokePattern(style.StrokePattern);
                }

                RenderSelectedSlice(engine, selSlice);
            }
        }

        /// <summary>
        /// A selected slice is skipped here and drawn later through RenderSelectedSlice.
        /// </summary>
        protected void RenderSlice(IRenderEngine2 engine, double cx, double cy, double currentAngle, int i, double r, double irad, double angle, double sweep, bool isSelected, int igr = 0)
        {
            if (isSelected)
                return;

            DrawSlice(engine, i, cx, cy, r, irad, angle, sweep, igr);
        }

        protected void RenderSelectedSlice(IRenderEngine2 engine, Slice selSlice)
        {
            DrawSlice(engine, selSlice.I, selSlice.CX, selSlice.CY, selSlice.R, selSlice.RI, selSlice.Angle, selSlice.Sweep, selSlice.G);
        }

        /// <summary>
        /// OnSliceRendering can cancel the slice, which means no drawing, no hit area and no
        /// OnSliceRendered. An animated chart may change the PieSlice before drawing, and the drawn
        /// shape and hit area use those changed values while both events get the unchanged ones.
        /// </summary>
        private void DrawSlice(IRenderEngine2 engine, int i, double cx, double cy, double r, double irad, double angle, double sweep, int igr = 0)
        {
            bool render = _chart.OnSliceRendering(engine, cx, cy, i, r, irad, angle, sweep);
            if (!render)
                return;

            var slice = new PieSlice() { PointIndex = i, CenterX = cx, CenterY = cy, Radius = r, InnerRadius = irad, Angle = angle, Sweep = sweep };
            (_chart as IAnimatedPieChart)?.Transform(slice);

            IHitArea area = null;

            // When reversed, the slice covers angle minus sweep up to angle, so the engine gets
            // that start with a positive sweep.
            if (_chart.Reversed)
            {
                if (irad > 0)
                {
                    // A zero sweep draws nothing and adds no hit area.
                    if (sweep != 0)
                    {
                        engine.DrawDonutSegment(slice.CenterX, slice.CenterY, slice.Radius, slice.InnerRadius, slice.Angle - slice.Sweep, slice.Sweep);
                        area = new DonutSegment(new _Point(slice.CenterX, slice.CenterY), slice.Radius, slice.InnerRadius, slice.Angle - slice.Sweep, slice.Sweep);
                    }
                }
                else
                {
                    if (sweep != 0)
                    {
                        engine.DrawPieSegment(slice.CenterX, slice.CenterY, slice.Radius, slice.Angle - slice.Sweep, slice.Sweep);
                        area = new PieSegment(new _Point(slice.CenterX, slice.CenterY), slice.Radius, slice.Angle - slice.Sweep, slice.Sweep);
                    }
                }
            }
            else
            {
                if (irad > 0)
                {
                    if (sweep != 0)
                    {
                        engine.DrawDonutSegment(slice.CenterX, slice.CenterY, slice.Radius, slice.InnerRadius, slice.Angle, slice.Sweep);
                        area = new DonutSegment(new _Point(slice.CenterX, slice.CenterY), slice.Radius, slice.InnerRadius, slice.Angle, slice.Sweep);
                    }
                }
                else
                {
                    if (sweep != 0)
                    {
                        engine.DrawPieSegment(slice.CenterX, slice.CenterY, slice.Radius, slice.Angle, slice.Sweep);
                        area = new PieSegment(new _Point(slice.CenterX, slice.CenterY), slice.Radius, slice.Angle, slice.Sweep);
                    }
                }
            }

            if (area != null)
            {
                var multi = _chart.AsMultiPie();
                // In a grid, the tag adds the group index times the length of the first group.
                // With groups of 4 values, slice 1 of group 2 gets tag 9.
                area.Tag = multi != null && multi.NGroups > 1 ? i + igr * multi.GetValues(0).Length : i;
                _areas.Add(area);
            }

            _chart.OnSliceRendered(engine, cx, cy, i, r, irad, angle, sweep);
        }

        /// <summary>
        /// Checks the header, footer, legend and plot area in that order; the first rect that
        /// contains the point decides the element.
        /// </summary>
        internal HitTestInfo HitTest(_Point pt)
        {
            HitTestInfo hti = new HitTestInfo(_chart, pt, ChartElement.None);

            // hit test:
            int li = -1;
            if (_headerRect.Contains(pt.X, pt.Y))
                hti.ChartElement = ChartElement.Header;
            else if (_footerRect.Contains(pt.X, pt.Y))
                hti.ChartElement = ChartElement.Footer;
            else if (_legendRect.Contains(pt.X, pt.Y))
            {
                hti.ChartElement = ChartElement.Legend;
                li = _chart.Legend.HitTest(pt.X, pt.Y);
                // A legend hit maps straight to a point index, and only when that index is below
                // the number of hit areas.
                if (li >= 0 && li < _areas.Count)
                    hti.SetData(null, li);
            }
            else if (_plotRect.Contains(pt.X, pt.Y) || _radius <= 1)
            {
                int na = _areas.Count;
                double dist = double.NaN;
                IHitArea dista = null;
                for (int i = 0; i < na; i++)
                {
                    var p = pt;
                    IHitArea area = _areas[i];
                    // The first area containing the point wins with distance 0; otherwise the
                    // closest area by Distance is kept, ignoring NaN distances.
                    if (area.Contains(p))
                    {
                        hti.SetData(null, (int)area.Tag);
                        hti.Distance = 0;
                        break;
                    }

                    // update distance:
                    var d = area.Distance(p);
                    if (!double.IsNaN(d))
                    {
                        if (double.IsNaN(dist) || d < dist)
                        {
                            dist = d;
                            dista = area;
                        }
                    }
                }

                // find closest:
                if (hti.Distance != 0 && dista != null)
                {
                    hti.SetData(null, (int)dista.Tag);
                    hti.Distance = dist;
                }

                hti.ChartElement = ChartElement.ChartArea;
            }

            return hti;
        }

        /// <summary>
        /// A chart whose CustomPalette metric is 1 keeps its colors; every other chart, including
        /// one that is not an IMetricProvider, gets fills at 0.7 opacity.
        /// </summary>
        protected object AddTransparency(object fill)
        {
            if ((_chart as IMetricProvider)?.GetMetric("CustomPalette") == 1)
                return fill;
            else return RenderUtils.SetOpacity(fill, 0.7);
        }

        /// <summary>
        /// Geometry and group index of the selected slice, stored so it can be drawn after all
        /// other slices.
        /// </summary>
        protected class Slice
        {
            public int I;
            public double CX, CY;
            public double R, RI;
            public double Angle, Sweep;
            public int G;
        }
    }

    /// <summary>
    /// Slice geometry that an animated chart may change through Transform before the slice is
    /// drawn.
    /// </summary>
    internal class PieSlice
    {
        public int PointIndex { get; set; }
        public double CenterX { get; set; }
        public double CenterY { get; set; }
        public double Radius { get; set; }
        public double InnerRadius { get; set; }
        public double Angle { get; set; }
        public double Sweep { get; set; }
    }
}
