/*
 * Measures and draws a chart legend, then keeps the rectangle of each drawn entry so a point can
 * be mapped back to it. The work runs in two passes that share state. GetDesiredSize sorts the
 * visible series into named groups, measures each group, and fills the per-entry height list and
 * the scroll flag. Render then draws the title, each group header and its items using those stored
 * group sizes. While drawing, running counters of entries and height decide which entries lie
 * above the scroll position and how many fit, and RenderScrollBar turns those counters into the
 * scroll bar's range.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using SmartAssembly.Attributes;


namespace C1.Chart
{
    [DoNotObfuscateType]
    internal class LegendRenderer
    {
        protected ILegend _legend;
        protected IChartBase _chart;

        /// <summary>
        /// Hit-test rectangles, indexed either by a series' position in the chart or by an item
        /// index within a series. Null slots mark entries that were not recorded. Rebuilt on each
        /// Render and read by HitTest.
        /// </summary>
        private List<_Rect?> _areas = new List<_Rect?>();

        /// <summary>
        /// Default symbol box size. A series may resize it through GetLegendItemImageSource.
        /// </summary>
        const double LEGEND_ITEM_WIDTH = 10;
        const double LEGEND_ITEM_HEIGHT = 10;
        /// <summary>
        /// Padding used three times across an item (before the symbol, between symbol and text,
        /// after the text) and twice vertically.
        /// </summary>
        const double LEGEND_ITEM_MARGIN = 4;

        /// <summary>
        /// Number of scroll entries (group headers and items) counted while the running height th
        /// still fits within rc's height. RenderScrollBar derives the page size from it.
        /// </summary>
        private int npage;
        /// <summary>
        /// Running index of scroll entries met during the current Render. Entries whose index is
        /// below the scroll position are counted but not drawn.
        /// </summary>
        private int current;
        /// <summary>
        /// Running sum of entry heights and group gaps in the current Render, compared with
        /// rc.Height.
        /// </summary>
        private int th;
        /// <summary>
        /// Legend content area below the title, captured at the start of Render. The scroll bar is
        /// placed along its right edge.
        /// </summary>
        private _Rect rc;
        /// <summary>
        /// Page size set by RenderScrollBar as npage - 1 and read by GetScrollPosition at the start
        /// of the next Render, so the clamp there uses the previous pass's value.
        /// </summary>
        private int largeChange;
        /// <summary>
        /// Heights of group headers and vertically stacked items, filled by the inner
        /// GetDesiredSize in drawing order. GetScrollPosition walks it backwards to find the last
        /// full page.
        /// </summary>
        private List<int> heights = new List<int>();
        /// <summary>
        /// Groups built by GetDesiredSize. Null means the legend is drawn as one ungrouped list.
        /// </summary>
        private List<GroupData> groupDataList = null;
        /// <summary>
        /// Set by the last inner GetDesiredSize call: true when vertical scroll bars are on, items
        /// stack vertically and the measured height exceeds the height available.
        /// </summary>
        private bool needScroll;

        public LegendRenderer(IChartBase chart, ILegend legend)
        {
            _chart = chart;
            _legend = legend;
        }

        /// <summary>
        /// None when the legend does not implement the scrollable interface, so callers need not
        /// check for it.
        /// </summary>
        protected virtual LegendScrollBars ScrollBars
        {
            get
            {
                IScrollableLegend sl = _legend as IScrollableLegend;
                return sl == null ? LegendScrollBars.None : sl.ScrollBars;
            }
        }

        /// <summary>
        /// Falls back to 12 by 12 when the legend is not scrollable. Only the width is used, both
        /// for the bar strip and for the extra desired width.
        /// </summary>
        private _Size ScrollBarSize
        {
            get
            {
                IScrollableLegend sl = _legend as IScrollableLegend;
                return sl == null ?
                    new _Size(12, 12) :
                    sl.ScrollBarSize;
            }
        }

        /// <summary>
        /// Content rectangle captured by the last Render.
        /// </summary>
        internal _Rect Rect
        {
            get
            {
                return rc;
            }
        }

        /// <summary>
        /// Outer measure: builds the groups, sizes them and adds the title and scroll bar width. It
        /// must run before Render, because Render reuses groupDataList, heights and needScroll.
        /// Each call resets these first.
        /// </summary>
        public virtual _Size GetDesiredSize(IRenderEngine engine, double w, double h)
        {
            // Chart is null when the chart is not an IChart, so no groups are built and the
            // ungrouped path below measures pie or tree map labels instead.
            IList<ISeries> chartSeries = Chart == null ? null : Chart.Series;
            this.groupDataList = null;

            _Size sz = new _Size(0, 0);
            this.heights.Clear();
            _Size tit = new _Size();
            string title = _legend.Title;
            if (!string.IsNullOrEmpty(title))
            {
                _Style style = _legend.GetStyle("Title");
                engine.SetFont(style.Font);
                tit = engine.MeasureString(title);
                // The 1.1 factor adds spacing under the title. Render advances by the same factor,
                // so measuring and drawing agree.
                tit.Height *= 1.1;
            }
            if (chartSeries != null && chartSeries.Count > 0)
            {
                groupDataList = new List<GroupData>();
                GroupData def = null;
                _Size size;
                for (int i = 0; i < chartSeries.Count; i++)
                {
                    // Series hidden from the legend contribute no groups.
                    if (chartSeries[i].Visibility != SeriesVisibility.Visible &&
                        chartSeries[i].Visibility != SeriesVisibility.Legend)
                        continue;
                    int c = GetItemsCount(chartSeries[i]);
                    for (int j = 0; j < c; j++)
                    {
                        // Entries with neither a name nor an image are never drawn, so they must
                        // not create a group.
                        if (string.IsNullOrEmpty(GetItemName(chartSeries[i], j))
                          && GetItemImageSource(chartSeries[i], j, out size) == null)
                            continue;
                        string groupName = chartSeries[i].GetLegendItemGroup(j);
                        def = groupDataList.FirstOrDefault(gd => gd.Name == groupName);
                        if (def == null)
                        {
                            def = new GroupData(groupName);
                            // The unnamed group goes first so ungrouped items appear ahead of
                            // named groups. Named groups keep the order in which they were first
                            // seen.
                            if (string.IsNullOrEmpty(groupName))
                                groupDataList.Insert(0, def);
                            else
                                groupDataList.Add(def);
                        }
                        // A series is listed once in every group that any of its items names.
                        if (!def.ChartSeries.Contains(chartSeries[i]))
                            def.ChartSeries.Add(chartSeries[i]);
                    }
                }
                // A single unnamed group is the same as no grouping, so the plain single-list
                // layout below is used instead. When the count is 1, def is that one group, since
                // it is the only group ever created.
                if (groupDataList.Count == 1 && string.IsNullOrEmpty(def.Name))
                    groupDataList = null;
                if (groupDataList != null && groupDataList.Count >= 1)
                {
                    sz = new _Size(0, 0);

                    Position pos0 = GetPosition(w, h);
                    // Groups stack vertically when the legend is on the right or on all sides;
                    // otherwise they sit side by side.
                    bool vertical = pos0 == Position.All || pos0 == Position.Right;

                    int numSeries = 0;
                    foreach (GroupData gd in groupDataList)
                        numSeries += gd.ChartSeries.Count;

                    foreach (GroupData gd in groupDataList)
                    {
                        // For a non-scrolling vertical legend, height is shared out in proportion
                        // to each group's series count. For h = 300 and a group holding 1 of 3
                        // series, size0 = max(10, 100 - 20) = 80.
                        if (vertical && (this._legend as IScrollableLegend) != null && (this._legend as IScrollableLegend).ScrollBars == LegendScrollBars.None)
                        {
                            // Leave some room for the labels.
                            double size0 = Math.Max(GroupData.Gap, h * gd.ChartSeries.Count / numSeries - 2 * GroupData.Gap);
                            gd.Size = this.GetDesiredSize(engine, w, size0, gd.ChartSeries, gd.Name);

                            sz.Height += gd.Size.Height + GroupData.Gap;
                            sz.Width = Math.Max(sz.Width, gd.Size.Width);
                        }
                        else
                        {
                            // Otherwise each group is measured against what earlier groups left
                            // over, so later groups get less room and may wrap into more columns
                            // or rows.
                            gd.Size = this.GetDesiredSize(engine, w, h, gd.ChartSeries, gd.Name);

                            if (vertical)
                            {
                                h -= gd.Size.Height;
                                sz.Height += gd.Size.Height + GroupData.Gap;
                                sz.Width = Math.Max(sz.Width, gd.Size.Width);
                            }
                            else
                            {
                                w -= gd.Size.Width;
                                sz.Width += gd.Size.Width + GroupData.Gap;
                                sz.Height = Math.Max(sz.Height, gd.Size.Height);
                            }
                        }
                    }
                    // remove the extra margin
                    if (vertical)
                        sz.Height -= GroupData.Gap;
                    else
                        sz.Width -= GroupData.Gap;
                }
            }
            // A zero width means grouping was not used or produced nothing. All series are then
            // measured as one list with no header; a null series list falls back to pie or tree
            // map labels.
            if (sz.Width == 0)
                sz = this.GetDesiredSize(engine, w, h, chartSeries, null);

            sz.Height += tit.Height;
            sz.Width = Math.Max(sz.Width, tit.Width);
            // needScroll reflects only the last group measured, because each inner call overwrites
            // it.
            if (this.needScroll)
                sz.Width += this.ScrollBarSize.Width;
            return sz;
        }

        /// <summary>
        /// One legend group: its header name, the series that contribute items to it, and the size
        /// measured for it. Gap separates adjacent groups.
        /// </summary>
        private class GroupData
        {
            public string Name;
            public _Size Size;
            public IList<ISeries> ChartSeries;

            public const double Gap = 10;
            public GroupData(string name)
            {
                this.Name = name;
                this.Size = new _Size(0, 0);
                this.ChartSeries = new List<ISeries>();
            }
        }

        /// <summary>
        /// Measures one group's header and items. Items wrap into new columns when stacked
        /// vertically, or into new rows when laid out horizontally. The result is the size of the
        /// whole block. It also appends each header height and each vertically stacked item height
        /// to heights, and sets needScroll.
        /// </summary>
        public _Size GetDesiredSize(IRenderEngine engine, double w, double h, IList<ISeries> chartSeries, string groupName)
        {
            _Style style = _legend.GetStyle(null);
            Position pos = GetPosition(w, h);
            bool vertical = pos == Position.All || pos == Position.Right;

            // In a horizontal layout with several groups, an unnamed group is measured with a
            // blank header name, so it reserves a header's height like the named groups do.
            if (string.IsNullOrEmpty(groupName) && this.groupDataList != null && this.groupDataList.Count > 1 && !vertical)
                groupName = " ";

            _Size gSize = new _Size();
            _Size sz;
            if (!string.IsNullOrEmpty(groupName))
            {
                _Style gStyle = _legend.GetStyle("GroupHeader");
                engine.SetFont(gStyle.Font);
                gSize = engine.MeasureString(groupName);
                gSize.Height *= 1.1;
                // Headers after the first include the inter-group gap in their scroll height.
                if (this.heights.Count > 0)
                    this.heights.Add((int)(gSize.Height + GroupData.Gap));
                else
                    this.heights.Add((int)gSize.Height);
            }

            sz = new _Size();
            double ww = 0, hh = 0;
            int numItems = chartSeries == null ? 1 : chartSeries.Count;

            Orientation orientation = _legend.Orientation;
            // A Horizontal orientation still stacks items vertically when the legend is on the
            // right or on all sides.
            bool vert = orientation == Orientation.Vertical ||
                        (orientation == Orientation.Horizontal && (pos == Position.All || pos == Position.Right));

            for (int i = 0; i < numItems; i++)
            {
                ISeries ser = chartSeries == null ? null : chartSeries[i];
                int n = GetItemsCount(ser);
                for (int j = 0; j < n; j++)
                {
                    SeriesVisibility vis = GetItemVisibility(ser);
                    string itemName = GetItemName(ser, j);
                    string gName = GetItemGroupName(ser, j);
                    _Size size;
                    object imageSource = GetItemImageSource(ser, j, out size);
                    // A null group name and an empty group name are made equal here, because the
                    // ordinal comparison below would treat them as different and drop the item.
                    if (string.IsNullOrEmpty(gName) && string.IsNullOrEmpty(groupName))
                        gName = groupName;
                    // Same filter as the outer pass, plus a case-sensitive group-name match and
                    // the removal of series that are hidden or shown only on the plot.
                    if (string.IsNullOrEmpty(itemName) && imageSource == null
                        || string.Compare(gName, groupName, false) != 0
                        || vis == SeriesVisibility.Hidden  || vis == SeriesVisibility.Plot)
                        continue;

                    engine.SetFont(style.Font);
                    var itemSize = MeasureLegendItem(engine, itemName, size);
                    if (vert)
                    {
                        // Column wrap: when the next item would pass h, the finished column's
                        // width is added and the tallest column is kept. Items 30 high with h =
                        // 100 put three in a column (90) and start the fourth in a new one. With
                        // vertical scroll bars there is no wrap and items keep stacking.
                        if ((ScrollBars != LegendScrollBars.Vertical) && (hh + itemSize.Height > h))
                        {
                            sz.Width += ww;
                            ww = 0;
                            if (sz.Height < hh)
                                sz.Height = hh;
                            hh = 0;
                            hh += itemSize.Height;  // re-start with the current item
                        }
                        else
                            hh += itemSize.Height;
                        this.heights.Add((int)itemSize.Height);
                        if (ww < itemSize.Width) ww = itemSize.Width;
                    }
                    else
                    {
                        // Row wrap works the same way across the width: the finished row's height
                        // is added and the widest row is kept.
                        if (ww + itemSize.Width > w)
                        {
                            sz.Height += hh;
                            hh = 0;
                            if (sz.Width < ww)
                                sz.Width = ww;
                            ww = 0;
                            ww += itemSize.Width;  // re-start with the current item
                        }
                        else
                            ww += itemSize.Width;
                        if (hh < itemSize.Height) hh = itemSize.Height;
                    }
                }
            }

            // Close the last column or row, which the loop never folds into sz.
            if (vert)
            {
                if (sz.Height < hh)
                    sz.Height = hh;
                sz.Width += ww;
            }
            else
            {
                if (sz.Width < ww)
                    sz.Width = ww;
                sz.Height += hh;
            }

            sz.Height += gSize.Height;
            sz.Width = Math.Max(sz.Width, gSize.Width);
            // & binds tighter than &&, so this reads (vertical scroll bars and vertical stacking)
            // and the height overflows h.
            needScroll = this.ScrollBars == LegendScrollBars.Vertical & vert && sz.Height > h;

            return sz;
        }

        /// <summary>
        /// Draws the legend into rect after measurement. It resets the hit areas and scroll
        /// counters and draws the title. It then draws each group at the point the previous group
        /// left, and finally shows or hides the scroll bar and removes the clip.
        /// </summary>
        public virtual void Render(IRenderEngine engine, Position pos, _Rect rect)
        {
            _areas.Clear();
            // A None position draws nothing but still hides any scroll bar.
            if (pos == Position.None)
            {
                this.RenderScrollBar(false);
            }
            else
            {
                engine.SetClipRect(rect);
                string title = _legend.Title;
                if (!string.IsNullOrEmpty(title))
                {
                    _Style style = _legend.GetStyle("Title");
                    engine.SetFont(style.Font);
                    engine.SetFill(style.Stroke);
                    var sz = engine.MeasureString(title);
                    RenderUtils.RenderText(engine, title, new _Point(rect.Left + 0.5 * rect.Width, rect.Top), HorizontalAlignment.Center, VerticalAlignment.Top);
                    // Matches the 1.1 title spacing used when measuring.
                    rect.Top += sz.Height * 1.1;
                }

                IList<ISeries> chartSeries = Chart == null ? null : Chart.Series;
                // Pre-sizes the hit areas with nulls: one per series, or one per pie or tree map
                // label when there is no series list.
                int n = chartSeries != null ? chartSeries.Count : GetItemsCount(null);
                for (int i = 0; i < n; i++)
                    _areas.Add(null);

                this.rc = new _Rect(rect.Left, rect.Top, rect.Width, rect.Height);
                // The counters restart on each Render. The scroll bar range set afterwards depends
                // on their totals.
                this.th = this.current = this.npage = 0;

                bool vertical = pos == Position.All || pos == Position.Right;

                if (this.groupDataList != null && this.groupDataList.Count > 0)
                {
                    foreach (GroupData gd in this.groupDataList)
                    {
                        _Rect r = new _Rect(rect.Left, rect.Top, gd.Size.Width, gd.Size.Height);
                        // With vertical scroll bars, each group spans the full width so the bar
                        // has room at the right.
                        if (vertical && this.ScrollBars == LegendScrollBars.Vertical)
                            r.Width = rect.Width;
                        _Point p = this.Render(engine, pos, r, gd.ChartSeries, gd.Name);
                        if (vertical)
                        {
                            // When scrolling, groups are not placed by their measured height. The
                            // next group starts where this one's drawing ended, which already
                            // leaves out items skipped above the scroll position. The gap is added
                            // only if the group drew something below the top.
                            if (this.needScroll)
                            {
                                // skip the gap. If the group box is hidden because of scrolling, p.Y < rc.Top
                                if (p.Y > this.rc.Top)
                                    p.Y += GroupData.Gap;
                                rect.Top = p.Y;
                                // The gap also counts toward the running height that decides how
                                // many entries fit.
                                this.th += (int)GroupData.Gap;
                            }
                            else
                                rect.Top += r.Height + GroupData.Gap;
                        }
                        else
                            rect.Left += r.Width + GroupData.Gap;
                    }
                    this.RenderScrollBar(this.needScroll);
                    ResetClip(engine);
                }
                else
                {
                    // Ungrouped: all series are drawn as one block. chartSeries may be null, in
                    // which case pie or tree map labels are drawn.
                    Render(engine, pos, rect, chartSeries, null);
                    RenderScrollBar(this.needScroll);
                    ResetClip(engine);
                }
            }
        }

        /// <summary>
        /// Any exception from removing the clip is swallowed, so rendering still completes.
        /// </summary>
        private void ResetClip(IRenderEngine engine)
        {
            try
            {
                engine.SetClipRect(null);
            }
            catch
            {
                // engine can not support
            }
        }

        /// <summary>
        /// Shows the bar only when requested and at least one entry fitted (npage &gt;= 1). It
        /// passes 0, the total entry count and npage - 1 as the page. For 12 entries with 5
        /// fitting, that is 0, 12 and 4. Otherwise the page size is reset to 0 and the bar is
        /// hidden.
        /// </summary>
        private void RenderScrollBar(bool show)
        {
            IScrollableLegend sl = _legend as IScrollableLegend;
            if (sl == null)
                return;

            this.largeChange = this.npage - 1;

            if (show && this.largeChange >= 0)
            {
                double w = ScrollBarSize.Width;
                sl.ShowScrollBar(new _Rect(rc.Right - w, rc.Top, w, rc.Height), 0, this.current,
                    this.largeChange);
            }
            else
            {
                this.largeChange = 0;
                sl.HideScrollBar();
            }
        }

        /// <summary>
        /// Returns the index of the first entry to draw. Horizontal and non-scrollable legends
        /// always start at 0.
        /// </summary>
        private int GetScrollPosition()
        {
            int position =
                _legend is IScrollableLegend && _legend.Orientation != Orientation.Horizontal ?
                ((IScrollableLegend)_legend).ScrollPosition :
                0;
            // A position past the last full page is pulled back by walking heights from the end
            // until the total reaches rc.Height. For five entries of 20 with rc.Height 50 and
            // largeChange 1, any position above 5 becomes 4: the walk stops at index 2, then adds
            // 2. If all heights together stay below rc.Height, the walk ends at -1, so every entry
            // counts as at or after the position.
            if (position > heights.Count - this.largeChange + 1)
            {
                int y = 0;
                position = heights.Count - 1;
                for (; position >= 0; position--)
                {
                    y += heights[position];
                    if (y >= this.rc.Height)
                    {
                        position += 2;
                        break;
                    }
                }
            }
            return position;
        }

        /// <summary>
        /// Draws one group's header and items starting at rect's top-left, wrapping as the inner
        /// GetDesiredSize does. It records each drawn item's hit rectangle and returns the point
        /// after the last item. Entries before the scroll position are counted but take no space.
        /// </summary>
        public _Point Render(IRenderEngine engine, Position pos, _Rect rect, IList<ISeries> chartSeries, string groupName)
        {
            _Style style = _legend.GetStyle(null);
            _Point p = new _Point(rect.Left, rect.Top);

            bool vertical = pos == Position.All || pos == Position.Right;
            // Mirrors the blank-header rule in the inner GetDesiredSize, so drawing follows the
            // measured layout.
            if (string.IsNullOrEmpty(groupName) && this.groupDataList != null && this.groupDataList.Count > 1 && !vertical)
                groupName = " ";

            int position = this.GetScrollPosition();

            if (!string.IsNullOrEmpty(groupName))
            {
                _Style gStyle = _legend.GetStyle("GroupHeader");
                engine.SetFont(gStyle.Font);
                object fill = gStyle.Stroke;
                // A group with no Visible series, such as one whose series are all legend-only,
                // gets a half-opacity header.
                if (chartSeries.FirstOrDefault(cs => cs.Visibility == SeriesVisibility.Visible) == null)
                    engine.SetFill(engine.SetOpacity(fill, 0.5));
                else
                    engine.SetFill(fill);

                _Size gSize = engine.MeasureString(groupName);
                // A header before the scroll position is counted but not drawn, and it takes no
                // height.
                if (this.current >= position)
                {
                    RenderUtils.RenderText(engine, groupName, new _Point(rect.Left + 0.5 * rect.Width, rect.Top), HorizontalAlignment.Center, VerticalAlignment.Top);
                    p.Y += gSize.Height * 1.1;
                }
                this.th += (int)(gSize.Height * 1.1);
                // npage grows only while the running height still fits within rc.
                if (this.th <= this.rc.Height)
                    this.npage++;
                this.current++;
            }

            // Column and row wraps return to this point, below the header.
            _Point startPoint = p.Clone();
            double ww = 0, hh = 0;
            int numItems = chartSeries == null ? 1 : chartSeries.Count;

            Orientation orientation = _legend.Orientation;
            bool vert = orientation == Orientation.Vertical ||(orientation == Orientation.Horizontal && (pos == Position.All || pos == Position.Right));

            bool reversed = this.GetReversed();
            // Reversed pie and tree map legends also reverse the items within a series. With no
            // series list there is a single null pseudo-series, so reversing only the outer loop
            // would change nothing.
            bool funnelOrTreemap = reversed && (this.PieChart != null || this.TreeMap != null);

            for (int i = reversed ? numItems - 1 : 0; reversed ? i >= 0 : i < numItems; i += (reversed ? -1 : +1))
            {
                ISeries ser = chartSeries == null ? null : chartSeries[i];
                int n = GetItemsCount(ser);
                SeriesVisibility vis = GetItemVisibility(ser);
                for (int j = 0; j < n; j++)
                {
                    int j2 = funnelOrTreemap ? n - j - 1 : j;
                    string itemName = GetItemName(ser, j2);
                    string gName = GetItemGroupName(ser, j2);
                    _Size size;
                    object imageSource = GetItemImageSource(ser, j2, out size);
                    if (string.IsNullOrEmpty(gName) && string.IsNullOrEmpty(groupName))
                        gName = groupName;
                    if (string.IsNullOrEmpty(itemName) && imageSource == null
                        || string.Compare(gName, groupName, false) != 0
                        || vis == SeriesVisibility.Hidden || vis == SeriesVisibility.Plot)
                        continue;

                    engine.SetFont(style.Font);
                    _Size itemSize = this.MeasureLegendItem(engine, itemName, size);
                    if (vert)
                    {
                        // Wrap to a new column when the item would overrun the group's height by
                        // more than one unit; the one-unit slack absorbs rounding. Vertical scroll
                        // bars turn column wraps off.
                        if (ScrollBars != LegendScrollBars.Vertical && p.Y + itemSize.Height - (startPoint.Y + rect.Height) > 1)
                        {
                            p.Y = startPoint.Y;
                            p.X += ww;
                            ww = 0;
                        }
                    }
                    else
                    {
                        // Row wraps use the same one-unit tolerance across the width.
                        if (p.X + itemSize.Width - (startPoint.X + rect.Width) > 1)
                        {
                            p.X = startPoint.X;
                            p.Y += hh;
                            hh = 0;
                        }
                    }
                    _Rect region = new _Rect(p.X, p.Y, itemSize.Width, itemSize.Height);
                    bool draw = true;
                    // Horizontal layouts draw each such item without any scroll check.
                    if (vis == SeriesVisibility.Legend || vis == SeriesVisibility.Visible)
                    {
                        if (vert)
                        {
                            // Items at or after the scroll position are drawn only if they end
                            // within rc, with one unit of slack. Earlier items are counted and
                            // have their height undone, so their net advance is zero and no hit
                            // area is kept.
                            if (this.current >= position)
                            {
                                if (region.Bottom <= this.rc.Bottom + 1)
                                    this.DrawLegendItem(engine, ser, j2, region);
                            }
                            else
                            {
                                draw = false;
                                p.Y -= itemSize.Height;
                            }
                            this.th += (int)itemSize.Height;
                            if (this.th <= this.rc.Height)
                                this.npage++;
                            this.current++;
                        }
                        else
                            this.DrawLegendItem(engine, ser, j2, region);
                    }
                    // Hit index: a series with at most one legend item maps to its position in
                    // Chart.Series; otherwise the item index is used. So HitTest returns a series
                    // index for per-series legends and an item index for per-point ones.
                    int index = (ser != null && n <= 1) ? this.Chart.Series.IndexOf(ser) : j2;
                    // Grow the list with nulls when the index passes the pre-sized length.
                    if (index >= this._areas.Count)
                    {
                        for (int k = this._areas.Count; k <= index; k++)
                            this._areas.Add(null);
                    }
                    if (draw)
                        this._areas[index] = region;

                    if (vert)
                    {
                        p.Y += itemSize.Height;
                        if (ww < itemSize.Width) ww = itemSize.Width;
                    }
                    else
                    {
                        p.X += itemSize.Width;
                        if (hh < itemSize.Height) hh = itemSize.Height;
                    }

                }
                engine.SetFill(null);
            }

            return p;
        }

        /// <summary>
        /// Auto picks Right when the area is at least as wide as it is tall, else Bottom: 400 by
        /// 300 gives Right, 300 by 400 gives Bottom.
        /// </summary>
        public Position GetPosition(double w, double h)
        {
            if (_legend.Position == Position.Auto)
            {
                return w >= h ? Position.Right : Position.Bottom;
            }
            else
            {
                return _legend.Position;
            }
        }

        /// <summary>
        /// Returns the index of the first rectangle recorded by the last Render that contains pt,
        /// or -1. The index is a series index or an item index, following the rule in the inner
        /// Render.
        /// </summary>
        public int HitTest(_Point pt)
        {
            List<_Rect?> areas = _areas;
            for (int i = 0; i < _areas.Count; i++)
            {
                _Rect? r = areas[i];
                if (r != null && r.Value.Contains(pt.X, pt.Y))
                    return i;
            }
            return -1;
        }

        protected IChart Chart
        {
            get
            {
                return _chart as IChart;
            }
        }

        private IPieChart PieChart
        {
            get
            {
                return _chart as IPieChart;
            }
        }

        private ITreeMap TreeMap
        {
            get
            {
                return _chart as ITreeMap;
            }
        }

        /// <summary>
        /// Funnel when the first series is a funnel, or has no type of its own while the chart is a
        /// funnel. With no series, the chart type alone decides.
        /// </summary>
        private bool IsFunnelChart
        {
            get
            {
                return this.Chart.Series.Count == 0 ? this.Chart.ChartType == ChartType.Funnel :
                    this.Chart.Series[0].ChartType == ChartType.Funnel ||
                    (!this.Chart.Series[0].ChartType.HasValue && this.Chart.ChartType == ChartType.Funnel);
            }
        }

        /// <summary>
        /// Number of legend entries for a series, or for the pie or tree map label list when the
        /// series is null. A funnel series gives one entry per X category, else one per value, else
        /// 1.
        /// </summary>
        private int GetItemsCount(ISeries ser)
        {
            if (ser != null)
            {
                if (IsFunnelChart)
                {
                    var categories = this.Chart.GetXItems();
                    if (categories != null)
                    {
                        return categories.Count;
                    }
                    else
                    {
                        double[] vals = ser.GetValues(0);
                        if (vals != null)
                        {
                            return vals.Length;
                        }
                        else
                            return 1;
                    }
                }
                else
                {
                    return ser.GetLegendItemLength();
                }
            }
            else if (PieChart != null)
            {
                string[] names = PieChart.GetLegendLabels();
                return names != null ? names.Length : 0;
            }
            else if (TreeMap != null)
            {
                string[] names = TreeMap.GetLegendLabels();
                return names != null ? names.Length : 0;
            }
            else
                return 0;
        }

        /// <summary>
        /// Name of entry i, resolved the same way as GetItemsCount. For a funnel without
        /// categories, the X value is read from the bound item: a DataRowView column named by
        /// BindingX (a failed lookup gives null) or a property with that name. Without a value, the
        /// series name is used.
        /// </summary>
        private string GetItemName(ISeries ser, int i)
        {
            if (ser != null)
            {
                if (IsFunnelChart)
                {
                    var categories = this.Chart.GetXItems();
                    if (categories != null)
                    {
                        return categories[i].ToString();
                    }
                    else
                    {
                        object item = ser.GetItem(i);
                        object x = null;
                        DataRowView drv = item as DataRowView;
                        if (drv != null)
                        {
                            try
                            {
                                x = drv[ser.BindingX];
                            }
                            catch
                            {
                                x = null;
                            }
                        }
                        else
                        {
                            if (item != null)
                            {
                                PropertyInfo pi = item.GetType().GetProperty(ser.BindingX);
                                if (pi != null)
                                    x = pi.GetValue(item, null);
                            }
                        }
                        if (x != null)
                        {
                            return x.ToString();
                        }
                        else
                            return ser.Name;
                    }
                }
                else
                {
                    return ser.GetLegendItemName(i);
                }
            }
            else if (PieChart != null)
                return PieChart.GetLegendLabels()[i];
            else if (TreeMap != null)
                return TreeMap.GetLegendLabels()[i];
            else
                return null;
        }

        private string GetItemGroupName(ISeries ser, int i)
        {
            return ser == null ? null : ser.GetLegendItemGroup(i);
        }

        /// <summary>
        /// The size starts at the 10 by 10 default and the series may change it by reference. It is
        /// returned even when there is no image, and then sizes the drawn symbol.
        /// </summary>
        private object GetItemImageSource(ISeries ser, int i, out _Size size)
        {
            size = new _Size(LEGEND_ITEM_WIDTH, LEGEND_ITEM_HEIGHT);
            return ser == null ? null : ser.GetLegendItemImageSource(i, ref size);
        }

        /// <summary>
        /// Symbol series with SymbolSize 0 are shown as a plain line in the legend. Without an
        /// IChart, the type defaults to Column.
        /// </summary>
        protected virtual ChartType GetItemChartType(ISeries ser)
        {
            IChart chart = this.Chart;
            if (chart != null)
            {
                ChartType? t = ser.ChartType;
                if (t == null)
                    t = chart.ChartType;
                if (ser.SymbolSize == 0 && (t == ChartType.LineSymbols || t == ChartType.SplineSymbols || t == ChartType.StepSymbols))
                    t = ChartType.Line;
                return t.Value;
            }
            return ChartType.Column;
        }

        /// <summary>
        /// Builds the fill and stroke for entry i, in this order: the series or funnel style, the
        /// selection override, a default style, then a palette fill and stroke faded to 70%
        /// opacity.
        /// </summary>
        private _Style GetItemStyle(ISeries ser, int i)
        {
            _Style style = null;
            IChart chart = this.Chart;
            if (chart != null)
            {
                style = IsFunnelChart ?
                    ser.GetStyle(null) :
                    ser.GetLegendItemStyle(i);
                // Funnel items share the series style and take palette color i when that style has
                // no fill.
                if (IsFunnelChart)
                {
                    if (style != null && style.Fill == null)
                    {
                        style.Fill = this.Chart.GetColor(i);
                    }
                    i = 0;
                }
                // Series selection layers the Selected style over the item's style. Waterfall
                // series are left out.
                if (chart.SelectionMode == ChartSelectionMode.Series && !(ser is IWaterfall) && ser == chart.SelectedSeries)
                {
                    _Style selectedStyle = _chart.GetStyle("Selected");
                    if (selectedStyle != null)
                        style = selectedStyle.Combine(style);
                }
            }
            else
            {
                IPieChart pc = this._chart as IPieChart;
                if (pc != null)
                {
                    int selectedIndex = pc.SelectedIndex;
                    // In a sunburst the selected node maps to its root index, so the matching root
                    // entry is highlighted. A missing node gives -1, which matches no entry.
                    ISunburst sb = pc as ISunburst;
                    if (sb != null)
                    {
                        TreeItem ti = sb.GetTreeItem(selectedIndex);
                        selectedIndex = ti != null ? ti.RootIndex : -1;
                    }

                    // Point selection replaces the style outright with Selected for the matching
                    // entry.
                    if (pc.SelectionMode == ChartSelectionMode.Point && i == selectedIndex)
                    {
                        _Style selectedStyle = _chart.GetStyle("Selected");
                        if (selectedStyle != null)
                            style = selectedStyle;
                    }
                }
            }

            if (style == null)
                style = new _Style() { StrokeThickness = 1 };

            // Palette fill is picked by entry index without an IChart, and by series position with
            // one. The stroke copies the full-opacity fill before the fill is faded to 0.7; the
            // fade is skipped when the chart reports a nonzero CustomPalette metric.
            if (style.Fill == null)
            {
                if (chart == null)
                {
                    style.Fill = _chart.GetColor(i);
                }
                else
                {
                    int index = chart.Series.IndexOf(ser);
                    style.Fill = chart.GetColor(index);
                }
                if (style.Stroke == null)
                {
                    style.Stroke = style.Fill;
                }
                IMetricProvider mp = _chart as IMetricProvider;
                if ((mp == null || mp.GetMetric("CustomPalette") == 0))
                    style.Fill = RenderUtils.SetOpacity(style.Fill, 0.7);
            }
            return style;
        }

        /// <summary>
        /// A null series stands for pie or tree map labels, which count as visible.
        /// </summary>
        private SeriesVisibility GetItemVisibility(ISeries ser)
        {
            if (ser != null)
                return ser.Visibility;
            else
                return SeriesVisibility.Visible;
        }

        /// <summary>
        /// Label entries with no series use a box marker.
        /// </summary>
        private SymbolMarker GetItemMarker(ISeries series)
        {
            if (series != null)
            {
                return series.SymbolMarker;
            }
            else
            {
                return SymbolMarker.Box;
            }
        }

        private _Size MeasureLegendItem(IRenderEngine engine, string name)
        {
            _Size size = new _Size(LEGEND_ITEM_WIDTH, LEGEND_ITEM_HEIGHT);
            return MeasureLegendItem(engine, name, size);
        }

        /// <summary>
        /// Width is the symbol plus the text plus three margins; height is the taller of symbol and
        /// text plus two margins. A 10 by 10 symbol with text 40 by 16 gives 62 by 24. Truncate
        /// caps the text width at ItemMaxWidth, wrapping measures within that width with unlimited
        /// height, and NoWrap or an ItemMaxWidth of 0 measures a single line.
        /// </summary>
        private _Size MeasureLegendItem(IRenderEngine engine, string name, _Size sz)
        {
            if (!string.IsNullOrEmpty(name))
            {
                _Size sz0;
                if (_legend.TextWrapping == TextWrapping.NoWrap || _legend.ItemMaxWidth == 0)
                {
                    sz0 = engine.MeasureString(name);
                }
                else
                {
                    if (_legend.TextWrapping == C1.Chart.TextWrapping.Truncate)
                    {
                        sz0 = engine.MeasureString(name);
                        sz0.Width = Math.Min(sz0.Width, _legend.ItemMaxWidth);
                    }
                    else
                    {
                        sz0 = engine.MeasureString(name, new _Size(_legend.ItemMaxWidth, Double.PositiveInfinity));
                    }
                }
                sz.Width += sz0.Width;
                if (sz.Height < sz0.Height)
                {
                    sz.Height = sz0.Height;
                }
            }

            sz.Width += 3 * LEGEND_ITEM_MARGIN;
            sz.Height += 2 * LEGEND_ITEM_MARGIN;

            return sz;
        }

        /// <summary>
        /// Draws one entry's symbol and text in rect, using the layout MeasureLegendItem assumes:
        /// margin, symbol, margin, text. The symbol shape follows the chart type, or an image when
        /// the series provides one. Legend-only series are drawn at half opacity.
        /// </summary>
        private void DrawLegendItem(IRenderEngine engine, ISeries ser, int i, _Rect rect)
        {
            ChartType t = GetItemChartType(ser);
            // A legend items provider can override the chart type per item.
            if (ser is ILegendItemsProvider)
                t = ((ILegendItemsProvider)ser).GetChartType(i);

            engine.SetStrokeThickness(1);
            double margin = LEGEND_ITEM_MARGIN;
            _Style baseStyle = _legend.GetStyle(null);
            _Style seriesStyle = this.GetItemStyle(ser, i);
            object fill = seriesStyle.Fill;
            object stroke = seriesStyle.Stroke;
            object txtStroke = baseStyle.Stroke;
            SeriesVisibility visibility = this.GetItemVisibility(ser);
            if (visibility == SeriesVisibility.Legend)
            {
                fill = engine.SetOpacity(fill, 0.5);
                stroke = engine.SetOpacity(stroke, 0.5);
                txtStroke = engine.SetOpacity(txtStroke, 0.5);
            }

            engine.SetFill(fill);
            engine.SetStroke(stroke); engine.SetStrokeThickness(1);
            engine.SetStrokePattern(seriesStyle.StrokePattern);
            _Size size;
            object imageSource = GetItemImageSource(ser, i, out size);
            double ycenter = rect.Top + 0.5 * rect.Height;
            double width = size.Width;
            double height = size.Height;
            if (imageSource != null)
            {
                engine.DrawImage(imageSource, rect.Left + margin, ycenter - 0.5 * height, width, height);
            }
            else
            {
                switch (t)
                {
                    case ChartType.Area:
                    case ChartType.SplineArea:
                    case ChartType.StepArea:
                        engine.DrawRect(rect.Left + margin, ycenter - 0.5 * height, width, height);
                        break;
                    case ChartType.Column:
                    case ChartType.Bar:
                    case ChartType.Funnel:
                    case ChartType.Histogram:
                    case ChartType.RangedHistogram:
                        engine.DrawRect(rect.Left + margin, ycenter - 0.5 * height, width, height);
                        break;
                    case ChartType.Scatter:
                    case ChartType.Bubble:
                        // Markers are drawn at 60% of the smaller symbol side, centered in the
                        // symbol box.
                        double w2 = 0.6 * width;
                        double h2 = 0.6 * height;
                        SymbolMarker marker = GetItemMarker(ser);
                        ClearFill(engine, marker);
                        RenderUtils.DrawSymbol(engine, rect.Left + 0.5 * width + margin, ycenter, Math.Min(w2, h2), marker);
                        break;
                    case ChartType.Line:
                    case ChartType.Spline:
                    case ChartType.Step:
                        // Line thickness is capped at 10.
                        engine.SetStrokeThickness(seriesStyle.StrokeThickness < 10 ? seriesStyle.StrokeThickness : 10);
                        engine.DrawLine(rect.Left + margin, ycenter, rect.Left + width + margin, ycenter);
                        break;
                    case ChartType.LineSymbols:
                    case ChartType.SplineSymbols:
                    case ChartType.StepSymbols:
                        double t2 = 0.6 * width;
                        double h1 = 0.6 * height;
                        SymbolMarker marker1 = GetItemMarker(ser);
                        ClearFill(engine, marker1);
                        RenderUtils.DrawSymbol(engine, rect.Left + 0.5 * width + margin, ycenter, Math.Min(t2, h1), marker1);
                        engine.SetStrokeThickness(seriesStyle.StrokeThickness < 10 ? seriesStyle.StrokeThickness : 10);
                        engine.DrawLine(rect.Left + margin, ycenter, rect.Left + width + margin, ycenter);
                        break;
                    case ChartType.Candlestick:
                        engine.DrawRect(rect.Left + margin, ycenter - 0.5 * height, width, height);
                        break;
                    case ChartType.HighLowOpenClose:
                        engine.SetStrokeThickness(seriesStyle.StrokeThickness < 10 ? seriesStyle.StrokeThickness : 10);
                        engine.DrawLine(rect.Left + margin, ycenter, rect.Left + width + margin, ycenter);
                        break;
                }
            }
            string name = GetItemName(ser, i);
            if (!string.IsNullOrEmpty(name))
            {
                engine.SetFill(txtStroke);
                if (_legend.TextWrapping == TextWrapping.NoWrap || _legend.ItemMaxWidth == 0)
                {
                    RenderUtils.RenderText(engine, name, new _Point(rect.Left + width + 2 * margin, ycenter), HorizontalAlignment.Left, VerticalAlignment.Center);
                }
                else
                {
                    // The wrapped text box starts half a one-line item height below the top.
                    // Truncate limits the box to one text line, so overflow is cut rather than
                    // wrapped.
                    var sz = MeasureLegendItem(engine, "0", size);
                    _Rect r = new _Rect(rect.Left + width + 2 * margin, rect.Top + 0.5 * sz.Height, _legend.ItemMaxWidth, rect.Height);
                    if (_legend.TextWrapping == C1.Chart.TextWrapping.Truncate)
                    {
                        // For multiline text
                        r.Height = engine.MeasureString("0").Height;
                    }
                    RenderUtils.RenderText(engine, name, r, HorizontalAlignment.Left, VerticalAlignment.Center, (_Style)null, (_Style)null, (Func<_Rect, bool>)null, _legend.TextWrapping);
                }
            }
        }

        /// <summary>
        /// For these markers the fill is cleared, so only their stroke is drawn.
        /// </summary>
        private void ClearFill(IRenderEngine engine, SymbolMarker marker)
        {
            if (marker == SymbolMarker.Circle || marker == SymbolMarker.OpenDiamond
                || marker == SymbolMarker.OpenInvertedTri || marker == SymbolMarker.OpenTri
                || marker == SymbolMarker.Square)
                engine.SetFill(null);
        }

        /// <summary>
        /// Starts from the legend's Reversed flag. It is flipped only for rotated bar or column
        /// charts with no stacking and a Y axis that is not reversed.
        /// </summary>
        private bool GetReversed()
        {
            bool reversed = _chart.Legend.Reversed;
            // When the stacking is None and chart is rotated, the order of bar was changed.
            // And the orders of legend items can't match that of bars.
            // To avoid this, we change reversed = !reversed;.
            IChart chart = this.Chart;
            if (chart != null)
            {
                ChartType type = chart.ChartType;
                bool rotated = chart.IsRotated();
                if ((type == ChartType.Bar || type == ChartType.Column) && rotated)
                {
                    if (chart.Stacking == Stacking.None && !chart.AxisY.Reversed)
                    {
                        reversed = !reversed;
                    }
                }
            }
            return reversed;
        }
    }
}
