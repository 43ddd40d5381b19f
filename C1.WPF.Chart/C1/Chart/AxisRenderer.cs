/*
 * Measures, lays out and paints one chart axis, for both rectangular and radar charts. It works
 * out how much room the tick labels, ticks, group levels and title need, maps data values to
 * pixels, and draws grid lines, ticks, labels, group brackets, toggle buttons and the axis line.
 * UpdateActualLimits fixes the effective limits and the category label list. GetHeight then
 * measures and fills _annoSize, _actualAngle, _heights and _szTitle, and Layout stores the
 * rectangles and builds the conversion that Convert applies. Render or RenderPolar draws from all
 * of that state, collecting drawn label bounds in _rects for overlap tests and toggle-button
 * rectangles in _hitRects for HitTest. While the chart animates, ActualMin and ActualMax
 * interpolate between the old and new limits.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using SmartAssembly.Attributes;
using System.Linq;

namespace C1.Chart
{
    /// <summary>
    /// One renderer per IAxis. It caches the effective limits, label lists, measured sizes, band
    /// heights and the value-to-pixel mapping between the measuring, layout and drawing calls, so
    /// those calls share state through the fields below rather than through parameters.
    /// </summary>
    [global::SmartAssembly.Attributes.DoNotObfuscateType]
    internal class AxisRenderer
    {
        /// <summary>
        /// The axis being drawn. Style, position, format, limits, tick settings, grouping and the
        /// owning chart are all read from it on each call, so changes to the axis show up at the
        /// next measure or render.
        /// </summary>
        private IAxis _axis;
        /// <summary>
        /// Largest tick-label box found by the last measuring call, already enlarged for rotation
        /// when an angle applied. Render uses its Width or Height as the offset between staggered
        /// label rows, and GetAnnoNumber divides the axis length by it.
        /// </summary>
        private _Size _annoSize;
        /// <summary>
        /// Size of the axis title, measured in GetHeight with the "Title" style font.
        /// DrawTitleAndLine uses its Height to place the title half a line in from the outer edge.
        /// It is only rewritten when a title is present.
        /// </summary>
        private _Size _szTitle;
        // axis rectangle:
        private _Rect _plotrect;
        /// <summary>
        /// Area the axis draws into. For Y axes, Layout stores it with the incoming width and
        /// height swapped, and every vertical drawing path reads Left, Right, Top and Bottom from
        /// this swapped rectangle.
        /// </summary>
        private _Rect _axrect;

        /// <summary>
        /// Added twice to the measured width of a vertical axis band in GetSigleAnnoSize and
        /// GetAnnoSize.
        /// </summary>
        private const double _TICK_OVERLAP = 1;
        /// <summary>
        /// Gap in pixels between the end of a tick and its label. It is also added to the band
        /// width of vertical axes and to the radius where radar X labels sit.
        /// </summary>
        private const double _TICK_LABEL_DISTANCE = 4;

        /// <summary>
        /// Cap on the number of minor tick values CreateMinors collects. The downward and upward
        /// loops share the same list, so the cap covers both loops together.
        /// </summary>
        private const double MAX_MINOR = 1000;
        private const int GROUPED_LABEL_MARGIN = 2;

        /// <summary>
        /// Effective lower limit set by UpdateActualLimits: the axis Min when valid, otherwise the
        /// data minimum, then widened or clamped as that method describes. ConvertBack and the
        /// label generators read it directly, without animation.
        /// </summary>
        private double _actualMin;
        /// <summary>
        /// Effective upper limit, paired with _actualMin and produced by the same rules.
        /// </summary>
        private double _actualMax;
        /// <summary>
        /// Limit in effect before the latest UpdateActualLimits, used as the animation start point.
        /// It begins as NaN so the first layout snaps straight to the new limits instead of
        /// animating.
        /// </summary>
        private double _oldMin = double.NaN;
        /// <summary>
        /// Upper counterpart of _oldMin. It also starts as NaN so the first update does not
        /// animate.
        /// </summary>
        private double _oldMax = double.NaN;
        /// <summary>
        /// Label angle decided during measuring. It is the axis LabelAngle when set, -45 when an
        /// automatic X axis finds its category labels overlapping, and otherwise 0. Render and
        /// RenderPolar clamp it to the -90..90 range before use.
        /// </summary>
        private double _actualAngle = 0;
        /// <summary>
        /// Default date format chosen by TimeUtils from the current limits. FormatValue and
        /// CreateTimeLabels use it when the axis Format is empty.
        /// </summary>
        private string _defFmtTime;
        /// <summary>
        /// True when AddMinMaxLabels inserted the minimum at the front of the value list.
        /// CreateMinors uses it to skip that extra entry when it finds the major spacing.
        /// </summary>
        private bool addedMinLabel = false;
        /// <summary>
        /// True when AddMinMaxLabels inserted the maximum at the front of the list. It is counted
        /// together with addedMinLabel.
        /// </summary>
        private bool addedMaxLabel = false;
        /// <summary>
        /// Category label texts from UpdateActualLimits. When _values is empty, label i is placed
        /// at data position i.
        /// </summary>
        private List<string> _lbls = new List<string>();
        /// <summary>
        /// Explicit positions matching _lbls index by index. When this is empty, the labels fall
        /// back to their list index as position.
        /// </summary>
        private List<double> _values = new List<double>();
        /// <summary>
        /// Dictionary assigned through CustomLabels. When set, it takes precedence over the lookup
        /// built from ItemsSource.
        /// </summary>
        private Dictionary<double, string> _customLabels;
        /// <summary>
        /// Lookup from data value to label built by GetCustomLabels. It is kept until the axis
        /// ItemsSource or Binding reference changes.
        /// </summary>
        private Dictionary<double, string> _labels;
        private string _binding;
        private IEnumerable _itemsSource;
        /// <summary>
        /// Bounds of every label drawn in the current pass, each widened by 2 px per side. It is
        /// cleared at the start of Render and RenderPolar, and TestIntersection rejects new labels
        /// that touch any entry.
        /// </summary>
        private List<_Rect> _rects = new List<_Rect>();
        /// <summary>
        /// Numeric or date span of the series data on this axis, rebuilt in GetHeight for the group
        /// provider. It stays null for category data or when no series has values, which turns off
        /// the provider bands.
        /// </summary>
        internal IRange _range;
        /// <summary>
        /// Rounded pixel height of each group band, set in GetHeight. With a group provider, index
        /// 0 is the tick-label band and index i is level i. With grouped labels, there is one entry
        /// per level, and a collapsed level gets 0.
        /// </summary>
        private int[] _heights;
        /// <summary>
        /// One entry per group level visited in the last draw, in level order. It holds the toggle
        /// button rectangle, or null where no button was drawn, so the index HitTest returns
        /// identifies the level.
        /// </summary>
        private List<_Rect?> _hitRects = new List<_Rect?>();

        /// <summary>
        /// Width each label may occupy when OverlappingLabels is Trim or WordWrap. A value of 0
        /// turns trimming and wrapping off in RenderLabel.
        /// </summary>
        private double _wlbl = 0;
        /// <summary>
        /// Set when UpdateActualLimits receives date data. It switches to OADate formatting and
        /// time labels, and allows limit animation.
        /// </summary>
        private bool isTime = false;
        /// <summary>
        /// Set for number data. It allows limit animation and lets GetHeight build a DoubleRange
        /// for the group provider.
        /// </summary>
        private bool isNumeric = false;

        /// <summary>
        /// Until Layout runs, Convert uses ConvertRegular with val0 and k still 0, so every value
        /// maps to pixel 0.
        /// </summary>
        public AxisRenderer(IAxis axis)
        {
            _axis = axis;
            _convertFunc = ConvertRegular;
        }

        /// <summary>
        /// Only numeric and date axes interpolate their limits during animation. Category axes jump
        /// straight to the new range.
        /// </summary>
        bool CanAnimate
        {
            get
            {
                return isNumeric || isTime;
            }
        }

        /// <summary>
        /// While the chart is animating axes, returns the old limit plus chart.T times the change.
        /// For example, an old minimum of 0, a new one of 100 and T 0.25 give 25. Otherwise, or on
        /// the first update when the old value is NaN, it returns the stored limit.
        /// </summary>
        public double ActualMin
        {
            get
            {
                var chart = _axis.Chart as IAnimatedChart;
                if (chart != null && chart.IsAnimating && CanAnimate && chart.AnimateAxes && !double.IsNaN(_oldMin))
                    return (_oldMin + chart.T * (_actualMin - _oldMin));
                else return _actualMin;
            }
        }
        /// <summary>
        /// Same interpolation as ActualMin, applied to the upper limit. For example, an old 50, a
        /// new 150 and T 0.5 give 100.
        /// </summary>
        public double ActualMax
        {
            get
            {
                var chart = _axis.Chart as IAnimatedChart;
                if (chart != null && chart.IsAnimating && CanAnimate && chart.AnimateAxes && !double.IsNaN(_oldMax))
                    return (_oldMax + chart.T * (_actualMax - _oldMax));
                else return _actualMax;
            }
        }
        public _Rect AxisRect
        {
            get { return _axrect; }
        }
        /// <summary>
        /// Render reads Width or Height from this as the spacing between staggered label rows. A
        /// value set from outside replaces the measured one until the next measuring call
        /// overwrites it.
        /// </summary>
        public _Size AnnoSize
        {
            get { return _annoSize; }
            set { _annoSize = value; }
        }
        public _Size TitleSize
        {
            get { return _szTitle; }
        }

        /// <summary>
        /// Named category ranges for each group level, innermost level first. Render uses the names
        /// of the first level as tick labels, GetHeight sizes one band per level, and DrawGroups
        /// draws the brackets and names.
        /// </summary>
        internal List<IEnumerable<DoubleRange>> AxisGroupedLabels
        {
            get
            {
                return _axisGroupedLabels;
            }
            set
            {
                if (_axisGroupedLabels != value)
                {
                    _axisGroupedLabels = value;
                }
            }
        }

        /// <summary>
        /// When this is Bar, the group drawing code takes the same branches as for a rotated chart.
        /// </summary>
        internal ChartType? ChartType { get; set; }
        List<IEnumerable<DoubleRange>>  _axisGroupedLabels = null;
        internal IEnumerable<DoubleRange> DateTimeLables { get; set; }

        /// <summary>
        /// Returns the thickness, across the axis line, that the axis needs in pixels, and fills
        /// _heights, _annoSize, _actualAngle and _szTitle as side effects. Grouped labels give one
        /// band per level, a group provider gives a tick band plus one band per provider level, and
        /// otherwise a single label band is measured. The title height is added in all three cases.
        /// </summary>
        public double GetHeight(IRenderEngine engine, double maxw)
        {
            IAxis ax = _axis;
            double h = 2;
            // Visibility level for groups. A positive value collapses the levels below it, a
            // negative value collapses the levels deeper than its magnitude, and 0 shows all
            // levels. With three levels, 2 hides level 1, and -2 hides level 3.
            int gLevel = ax.GroupVisibilityLevel;
            var groupstyle = ax.GetGroupStyle();
            // Stroke thickness of the group style, or 0 without one. Each band adds it, the very
            // first queued band adds only half, and a final half is added to the total.
            var groupSWhalf = groupstyle == null ? 0 : groupstyle.StrokeThickness;
            if (AxisGroupedLabels != null && AxisGroupedLabels.Any())
            {
                Queue<int> list = new Queue<int>();
                int idx = 0;
                foreach (var byStr in AxisGroupedLabels)
                {
                    idx++;
                    // A collapsed level is queued with height 0. It still takes its slot, so
                    // _heights stays aligned with level numbers.
                    if ((gLevel > 0 && idx < gLevel) || (gLevel < 0 && !(idx <= -gLevel)))
                    {
                        list.Enqueue(0);
                        continue;
                    };
                    // Band height is the measured extent of that level's names plus the stroke
                    // share, rounded to whole pixels. Only the first level lets GetAnnoSize apply
                    // the label rotation, because igoreAngle is true for every later level.
                    var height = (int)System.Math.Round(GetAnnoSize(engine, ax, maxw, byStr.Select(p => p.Name).ToList(), byStr != AxisGroupedLabels.FirstOrDefault()) + (list.Any() ? groupSWhalf : groupSWhalf / 2));
                    list.Enqueue(height);
                }
                _heights = list.ToArray();
                // For example, bands of 20 and 24 px with a 2 px stroke give 44 + 1 = 45.
                h = list.Sum() + (int)System.Math.Round(groupSWhalf / 2);
            }
            else if (ax.GroupProvider != null)
            {
                // Fixed 5 px padding added to the tick band and to every provider band.
                double gap = 5;
                // Band 0 holds the ordinary tick labels, so it is measured as a plain axis.
                var anno = GetSigleAnnoSize(engine, ax, maxw);
                // Cleared so that, when no series has data, _range stays null and no provider
                // levels are measured.
                _range = null;
                Queue<_Point> allData = new Queue<_Point>();
                foreach (var ss in ax.Chart.Series)
                {
                    // A series belongs to this axis when its own axis for this direction is this
                    // one, or when it has none and the chart's default axis for this direction is
                    // this one.
                    var sax = ax.AxisType == AxisType.X ? ss.AxisX : ss.AxisY;
                    var xAxis = ax.AxisType == AxisType.X ? ax.Chart.AxisX : ax.Chart.AxisY;
                    var type = ss.ChartType;
                    var charType = type != null ? ss.ChartType : ss.Chart.ChartType;
                    var chartIsRotated = ss.Chart.IsRotated();
                    if (sax == ax || (sax == null && xAxis == ax))
                    {
                        // Uses value set 1 when this is a Y axis of a bar or rotated chart, or an
                        // X axis of an unrotated non-bar chart. Otherwise it uses value set 0.
                        // Each matching series contributes its minimum and maximum as X and Y of a
                        // point.
                        var data = (charType == C1.Chart.ChartType.Bar || chartIsRotated) && ax.AxisType == AxisType.Y
                            || (charType != C1.Chart.ChartType.Bar && !chartIsRotated && ax.AxisType == AxisType.X)
                            ? ss.GetValues(1) : ss.GetValues(0);
                        if (data != null && data.Any())
                            allData.Enqueue(new _Point(data.Min(), data.Max()));
                    }
                }
                // The range type follows the data type of the last UpdateActualLimits. With
                // category data, neither flag is set and _range stays null.
                if (allData != null && allData.Any())
                {
                    if (isNumeric)
                    {
                        _range = new DoubleRange(null, System.Convert.ToDouble(allData.Select(p => p.X).Min()), System.Convert.ToDouble(allData.Select(p => p.Y).Max()));
                    }
                    else if (isTime)
                    {
                        _range = new TimeRange(null, DataUtils.FromOADate(allData.Select(p => p.X).Min()), DataUtils.FromOADate(allData.Select(p => p.Y).Max()));
                    }
                }
                // The provider reports how many levels the range needs. The band array gets one
                // extra slot for the tick labels at index 0.
                int levels = ax.GroupProvider.GetLevels(_range);
                _heights = new int[1 + levels];
                _heights[0] = (int)System.Math.Round(anno + gap + groupSWhalf / 2);
                // When _range is null, the loop does not run and all provider bands stay 0.
                for (int i = 1; i < _heights.Length && _range != null; i++)
                {
                    var ranges = ax.GroupProvider.GetRanges(_range, i);
                    if ((gLevel > 0 && i < gLevel) || (gLevel < 0 && !(i <= -gLevel)))
                    {
                        _heights[i] = 0;
                        continue;
                    };
                    var labels = ranges == null ? null : ranges.Select(p => p.Name).ToList();
                    var height = (int)System.Math.Round(GetAnnoSize(engine, ax, maxw, labels) + gap + groupSWhalf);
                    // A level whose provider returns no ranges takes no space.
                    if (labels == null) height = 0;
                    _heights[i] = height;
                }
                h = _heights.Sum() + (int)System.Math.Round(groupSWhalf / 2);
            }
            else
            {
                // No grouping: the single band from GetSigleAnnoSize, including stagger and ticks.
                h = GetSigleAnnoSize(engine, ax, maxw);
            }
            // The title is stacked outside the label bands. An empty title leaves _szTitle as it
            // was and adds nothing.
            if (!string.IsNullOrEmpty(_axis.Title))
            {
                string t = _axis.Title;
                _Style st = ((IStyleProvider)_axis).GetStyle("Title");
                engine.SetFont(st.Font);
                _szTitle = engine.MeasureString(t);
                h += _szTitle.Height;
            }
            return h;
        }

        /// <summary>
        /// Measures the widest and tallest tick label and returns the band height of a plain axis:
        /// 2 px, plus labels times staggered lines, plus the outward tick length. It uses the
        /// category labels in _lbls when there are any. Otherwise it formats padded sample values
        /// near the limits, so the measured width covers the numbers Render will print.
        /// </summary>
        double GetSigleAnnoSize(IRenderEngine engine, IAxis ax, double maxw)
        {
            double amin = ax.GetMin();
            double amax = ax.GetMax();
            double range = amax - amin;
            // Math.Round accepts only 0 to 15 decimals, so any precision outside that range falls
            // back to 0.
            int precision = (int)NicePrecision(range);
            if (precision < 0 || precision > 15)
                precision = 0;
            // Samples are taken 10% beyond each limit. For limits 0..50, "-5" and "55" are
            // measured, so wider labels outside the exact limits still fit.
            double diff = .1 * (range);
            var lbls = _lbls;

            double angle = ax.LabelAngle;
            // A NaN angle means automatic. It starts at 0 here and may be changed to -45 below.
            _actualAngle = double.IsNaN(angle) ? 0 : angle;

            if (_axis.Labels)
            {
                _Style st = ((IStyleProvider)_axis).GetStyle(null);
                engine.SetFont(st.Font);

                if (lbls != null && lbls.Count > 0)
                {
                    // For WordWrap, the allowed width is the pixel distance between two
                    // neighbouring categories times the staggered line count. It uses the
                    // conversion left by the last Layout.
                    if (_axis.OverlappingLabels == OverlappingLabels.WordWrap)
                        _wlbl = _axis.StaggeredLines * (Convert(amin + 1) - Convert(amin));
                    _annoSize = new _Size();
                    for (int i = 0; i < lbls.Count; i++)
                    {
                        if (lbls[i] != null)
                        {
                            string lbl = lbls[i];
                            // Each label is wrapped to the same width before measuring, so wrapped
                            // labels report their multi-line height.
                            if (_axis.OverlappingLabels == OverlappingLabels.WordWrap)
                                lbl = RenderUtils.Wrap(engine, lbl, _wlbl, 0);
                            _Size szl = engine.MeasureString(lbl);
                            if (szl.Width > _annoSize.Width) _annoSize.Width = szl.Width;
                            if (szl.Height > _annoSize.Height) _annoSize.Height = szl.Height;

                        }
                    }
                    // Only automatic X axes rotate. When the labels would crowd into maxw, both
                    // angle and _actualAngle become -45, and the size is then enlarged for
                    // rotation below.
                    if (double.IsNaN(angle) && ax.AxisType == AxisType.X)
                    {
                        if (IsOverlapped(engine, maxw)) angle = _actualAngle = -45;
                        else _actualAngle = 0;
                    }
                }
                else
                {
                    string smin = "";
                    string smax = "";
                    _Size sz;
                    // On a natural-log axis the samples are the limits rounded in log space. For
                    // example, a minimum of 1 gives Exp(Round(0)) = 1.
                    if (_axis.LogBase == System.Math.E)
                    {
                        double dmin = System.Math.Exp(System.Math.Round(System.Math.Log(amin), precision));
                        double dmax = System.Math.Exp(System.Math.Round(System.Math.Log(amax), precision));
                        smin = FormatValue(dmin);
                        smax = FormatValue(dmax);
                    }
                    else
                    {
                        // With NaN limits the samples stay empty strings, and the measured size is
                        // that of an empty string.
                        if (!double.IsNaN(amin) && !double.IsNaN(amax) && !double.IsNaN(diff))
                        {
                            smin = FormatValue(System.Math.Round(amin - diff, precision));
                            smax = FormatValue(System.Math.Round(amax + diff, precision));
                        }
                    }

                    sz = engine.MeasureString(smin);
                    _annoSize = sz;
                    sz = engine.MeasureString(smax);
                    if (sz.Width > _annoSize.Width) _annoSize.Width = sz.Width;
                    if (sz.Height > _annoSize.Height) _annoSize.Height = sz.Height;
                }
                // Bounding box of the rotated label: w·|cos| + h·|sin| by w·|sin| + h·|cos|. At
                // 45°, a 40×10 label becomes about 35.4×35.4. Radar charts keep the unrotated
                // size.
                if (!double.IsNaN(angle) && angle != 0 && !(ax.Chart is IRadarChart))
                {
                    if (angle > 90) angle = 90;
                    else if (angle < -90) angle = -90;
                    double radangle = angle * System.Math.PI / 180;
                    double w = _annoSize.Width;
                    double h = _annoSize.Height;
                    _annoSize.Width = w * System.Math.Abs(System.Math.Cos(radangle))
                        + h * System.Math.Abs(System.Math.Sin(radangle));
                    _annoSize.Height = w * System.Math.Abs(System.Math.Sin(radangle))
                        + h * System.Math.Abs(System.Math.Cos(radangle));
                }
            }
            else _annoSize = new _Size();

            double height = 2;

            if (ax.AxisType == AxisType.X)
            {
                // Horizontal axes stack label heights per staggered line. Vertical axes stack
                // widths and also add the tick gap and the overlap allowance.
                height += _annoSize.Height * ax.StaggeredLines;
            }
            else
            {
                height += _annoSize.Width * ax.StaggeredLines + _TICK_LABEL_DISTANCE + 2 * _TICK_OVERLAP;
            }

            double tl = 0;
            // tick length
            double len = _axis.TickLength;
            // k is 1 for outside, -1 for inside and 0 for cross. The part of a tick outside the
            // axis is 0.5·(1 + k)·length, so 6 px ticks add 6, 3 or 0 px.
            double k = 1;
            TickMark tm = _axis.MajorTickMarks;
            if (tm == TickMark.Outside)
                k = 1;
            else if (tm == TickMark.Inside)
                k = -1;
            else if (tm == TickMark.Cross)
                k = 0;
            if (tm != TickMark.None)
                tl = 0.5 * (1 + k) * len;
            // Minor ticks reuse the same rule, and the longer outside part of major and minor
            // ticks counts.
            tm = _axis.MinorTickMarks;
            if (tm == TickMark.Outside)
                k = 1;
            else if (tm == TickMark.Inside)
                k = -1;
            else if (tm == TickMark.Cross)
                k = 0;
            if (tm != TickMark.None)
                tl = System.Math.Max(tl, 0.5 * (1 + k) * len);
            height += tl;
            return height;
        }

        /// <summary>
        /// Measures one group level's names and returns that band's height. Unlike
        /// GetSigleAnnoSize, it ignores staggering and WordWrap, applies rotation only when
        /// igoreAngle is false, and adds the outside tick length twice. Its automatic-angle check
        /// inspects the axis labels in _lbls, not the list passed in.
        /// </summary>
        double GetAnnoSize(IRenderEngine engine, IAxis ax, double maxw, List<string> lbls, bool igoreAngle = true)
        {
            double amin = ax.GetMin();
            double amax = ax.GetMax();
            double range = amax - amin;
            int precision = (int)NicePrecision(range);
            // The same 0..15 clamp as in GetSigleAnnoSize, so Math.Round gets a legal digit count.
            if (precision < 0 || precision > 15)
                precision = 0;
            double diff = .1 * (range);

            double angle = ax.LabelAngle;
            _actualAngle = double.IsNaN(angle) ? 0 : angle;

            if (_axis.Labels)
            {
                _Style st = ((IStyleProvider)_axis).GetStyle(null);
                engine.SetFont(st.Font);

                // Only the longest and tallest names matter. The band must fit the largest one at
                // that level.
                if (lbls != null && lbls.Count > 0)
                {
                    _annoSize = new _Size();
                    for (int i = 0; i < lbls.Count; i++)
                    {
                        if (lbls[i] != null)
                        {
                            _Size szl = engine.MeasureString(lbls[i]);
                            if (szl.Width > _annoSize.Width) _annoSize.Width = szl.Width;
                            if (szl.Height > _annoSize.Height) _annoSize.Height = szl.Height;

                        }
                    }
                    if (double.IsNaN(angle) && ax.AxisType == AxisType.X)
                    {
                        if (IsOverlapped(engine, maxw)) angle = _actualAngle = -45;
                        else _actualAngle = 0;
                    }
                }
                else
                {
                    string smin = "";
                    string smax = "";
                    _Size sz;
                    if (_axis.LogBase == System.Math.E)
                    {
                        double dmin = System.Math.Exp(System.Math.Round(System.Math.Log(amin), precision));
                        double dmax = System.Math.Exp(System.Math.Round(System.Math.Log(amax), precision));
                        smin = FormatValue(dmin);
                        smax = FormatValue(dmax);
                    }
                    else
                    {
                        if (!double.IsNaN(amin) && !double.IsNaN(amax) && !double.IsNaN(diff))
                        {
                            smin = FormatValue(System.Math.Round(amin - diff, precision));
                            smax = FormatValue(System.Math.Round(amax + diff, precision));
                        }
                    }

                    sz = engine.MeasureString(smin);
                    _annoSize = sz;
                    sz = engine.MeasureString(smax);
                    if (sz.Width > _annoSize.Width) _annoSize.Width = sz.Width;
                    if (sz.Height > _annoSize.Height) _annoSize.Height = sz.Height;
                }
                // The rotated bounding box is computed the same way as in GetSigleAnnoSize, but
                // there is no clamp to ±90 here.
                if (!igoreAngle && !double.IsNaN(angle) && angle != 0 && !(ax.Chart is IRadarChart))
                {
                    double radangle = angle * System.Math.PI / 180;
                    double w = _annoSize.Width;
                    double h = _annoSize.Height;
                    _annoSize.Width = w * System.Math.Abs(System.Math.Cos(radangle))
                        + h * System.Math.Abs(System.Math.Sin(radangle));
                    _annoSize.Height = w * System.Math.Abs(System.Math.Sin(radangle))
                        + h * System.Math.Abs(System.Math.Cos(radangle));
                }
            }
            else _annoSize = new _Size();

            double height = 2;

            if (ax.AxisType == AxisType.X)
            {
                height += _annoSize.Height;
            }
            else
            {
                height += _annoSize.Width + _TICK_LABEL_DISTANCE + 2 * _TICK_OVERLAP;
            }

            double tl = 0;
            // tick length
            double len = _axis.TickLength;
            double k = 1;
            TickMark tm = _axis.MajorTickMarks;
            if (tm == TickMark.Outside)
                k = 1;
            else if (tm == TickMark.Inside)
                k = -1;
            else if (tm == TickMark.Cross)
                k = 0;
            if (tm != TickMark.None)
                tl = 0.5 * (1 + k) * len;
            tm = _axis.MinorTickMarks;
            if (tm == TickMark.Outside)
                k = 1;
            else if (tm == TickMark.Inside)
                k = -1;
            else if (tm == TickMark.Cross)
                k = 0;
            if (tm != TickMark.None)
                tl = System.Math.Max(tl, 0.5 * (1 + k) * len);
            // For example, a 6 px outside tick adds 12 px to the band.
            height += tl * 2;
            return height;
        }

        /// <summary>
        /// Stores the plot and axis rectangles and rebuilds the value-to-pixel mapping. Convert
        /// gives meaningful pixels only after this call, and any change to the rectangles or limits
        /// needs another call.
        /// </summary>
        public void Layout(_Rect axisRect, _Rect plotRect)
        {
            bool isVert = IsVertical();
            bool nearside = IsNear();

            _plotrect = plotRect;
            if (isVert)
                _axrect = new _Rect(axisRect.Left, axisRect.Top, axisRect.Height, axisRect.Width);
            else
                _axrect = axisRect;

            UpdateConvert();
        }
        private bool IsVertical()
        {
            return _axis.AxisType == AxisType.Y;
        }
        /// <summary>
        /// True unless the axis sits at Top or Right. Near axes draw ticks and labels from the edge
        /// next to the plot: Right for vertical axes, Top for horizontal ones.
        /// </summary>
        private bool IsNear()
        {
            return _axis.Position != Position.Top && _axis.Position != Position.Right;
        }

        /// <summary>
        /// Draws one rectangular axis. The tick values and labels come from the first source
        /// available: custom labels, category labels, the first grouped level, dates, linear steps
        /// or log steps. For each value it draws the major grid line, tick and label, then the
        /// minor ticks, the group bands, the title and the axis line. A custom-rendering axis can
        /// cancel the pass and is notified after it.
        /// </summary>
        public void Render(IRenderEngine engine)
        {
            // Nothing is drawn for a hidden axis or one with no assigned rectangle. In that case
            // the custom-rendering hooks are not called either.
            if (_axis.Position == Position.None || _axis.Rect == _Rect.Empty) return;
            var custRendering = _axis as ICustomRendering;
            if (custRendering != null)
            {
                if (!custRendering.OnRendering(engine))
                    return;
            }

            double angle = _actualAngle;
            if (angle > 90) angle = 90;
            else if (angle < -90) angle = -90;

            bool isVert = IsVertical();
            bool nearside = IsNear();

            double min = _axis.GetMin();
            double max = _axis.GetMax();
            double range = max - min;

            _Style st = ((IStyleProvider)_axis).GetStyle(null);

            if (!double.IsNaN(range))
            {
                // Custom Major Units
                double mu = CalcMajorUnit();
                // Fallback major unit: one tenth of the nice number above the range. A range of 37
                // gives NiceTickNumber 50, so the unit is 5.
                if (mu == 0) mu = NiceTickNumber(range) * .1;
                // Number of steps that fit in the range. For example, range 100 and unit 20 give 6
                // values.
                int len = (int)(System.Math.Floor(range / mu) + 1);
                List<double> vals = new List<double>();
                List<string> lbls = new List<string>();

                _rects.Clear();
                double start;
                // On the category direction of a histogram (X, or Y when the chart is rotated),
                // ticks start exactly at min so they line up with the bin edges.
                bool useCatIndex = _axis.AxisType == AxisType.X ^ _axis.Chart.IsRotated()
                    && _axis.Chart.Series.Any(s => RenderUtils.IsHistogram(s.ChartType));
                if (useCatIndex) start = min;
                else
                {
                    // Otherwise ticks start at the first multiple of the unit that is not below
                    // min. For example, min 3 and unit 5 give floor(0.6) × 5 = 0, which is raised
                    // to 5.
                    start = System.Math.Floor(min / mu) * mu;
                    if (start < min) start += mu;
                }
                bool animateCustom = false;
                // Each dictionary entry becomes a tick at its key, labelled with its text. The
                // entries are read through the CustomLabels getter, which may build the lookup
                // from ItemsSource.
                if (CustomLabels != null && CustomLabels.Count > 0)
                {
                    for (int i = 0; i < CustomLabels.Count; i++)
                    {
                        vals.Add(CustomLabels.ElementAt(i).Key);
                        lbls.Add(CustomLabels.ElementAt(i).Value);
                    }
                }
                else if (_lbls != null && _lbls.Count > 0)
                {
                    // Category labels are placed at their index when no positions were given.
                    // animateCustom then enables MajorUnit thinning and the Trim or WordWrap
                    // width.
                    lbls = _lbls;
                    if (_values.Count == 0)
                    {
                        animateCustom = true;
                        for (int i = 0; i < lbls.Count; i++) vals.Add(i);
                    }
                    else vals = _values;
                }
                else if (AxisGroupedLabels != null && AxisGroupedLabels.Any()) { 
                    // The first grouped level provides the tick labels, placed by index in the
                    // same way as category labels.
                    lbls = AxisGroupedLabels.FirstOrDefault().Select(p => p.Name).ToList();
                    if (_values.Count == 0)
                    {
                        animateCustom = true;
                        for (int i = 0; i < lbls.Count; i++) vals.Add(i);
                    }
                    else vals = _values;}
                else if (isTime)
                    CreateTimeLabels(start, len, vals, lbls);
                else if (double.IsNaN(_axis.LogBase))
                    CreateLabels(start, len, mu, vals, lbls);
                else
                    CreateLogLabels(_actualMin, _actualMax, _axis.MajorUnit, vals, lbls, true);
                // The loop below pairs values and labels, so the longer list is cut to the shorter
                // one.
                len = System.Math.Min(vals.Count, lbls.Count);

                double tickLength = _axis.TickLength;
                double k = 1;
                TickMark tm = _axis.MajorTickMarks;
                if (tm == TickMark.Outside)
                    k = 1;
                else if (tm == TickMark.Inside)
                    k = -1;
                else if (tm == TickMark.Cross)
                    k = 0;
                // A tick runs from tlow to thigh, measured outward from the axis edge. With a 6 px
                // tick, outside gives 0..6, inside gives -6..0 and cross gives -3..3.
                double tlow = 0.5 * (k - 1) * tickLength;
                double thigh = 0.5 * (1 + k) * tickLength;

                int align = GetLabelAlign(isVert);

                _Style majorGridStyle = ((IStyleProvider)_axis).GetStyle("MajorGrid");

                // A chart that converts styles may adjust the grid style before it is used.
                if (_axis.Chart is IStyleConverter)
                    ((IStyleConverter)_axis.Chart).Convert(_axis, majorGridStyle, "MajorGrid");
                _Style stc = st;
                engine.SetFill(st.Stroke);
                engine.SetFont(st.Font);
                // Label i goes to row i % nLines and is pushed out by that many label sizes, so
                // neighbouring labels alternate rows.
                int nLines = _axis.StaggeredLines > 0 ? _axis.StaggeredLines : 1;
                // The per-label width covers nLines category slots. For example, 40 px between
                // categories and 2 rows give 80 px. Any other label source turns trimming and
                // wrapping off.
                if (animateCustom && (_axis.OverlappingLabels == OverlappingLabels.Trim || _axis.OverlappingLabels == OverlappingLabels.WordWrap))
                    _wlbl = nLines * (Convert(min + 1) - Convert(min));
                else _wlbl = 0;
                // When the grouped levels start collapsed above level 1, the first-level names are
                // not drawn as tick labels here, because that level's band has no height.
                var isCustomLabel = AxisGroupedLabels != null && AxisGroupedLabels.Count > 0 && _axis.GroupVisibilityLevel > 1;
                for (int i = 0; i < len; i++)
                {
                    int il = i % nLines;
                    double val = vals[i];
                    string lbl = lbls[i];
                    bool doLabels = _axis.Labels && lbl != null && !isCustomLabel;
                    // With index-placed labels and MajorUnit 3, only labels 0, 3, 6 and so on are
                    // drawn, while ticks and grid lines stay at every value.
                    if (doLabels && animateCustom && _axis.MajorUnit > 0)
                    {
                        if (i % _axis.MajorUnit != 0)
                            doLabels = false;
                    }
                    // Values outside the current limits are skipped. NaN values also fail the
                    // test.
                    if (!(val >= min && val <= max)) continue;
                    bool doGrid = _axis.MajorGrid;
                    if (isVert)
                    {
                        double p = Convert(val);
                        // Positions that are not valid, such as NaN from a log axis for a value of
                        // 0 or less, suppress the grid line and label for this value.
                        if (!DataUtils.IsValid(p)) doGrid = doLabels = false;

                        // grid always goes across the plot area
                        if (doGrid)
                        {
                            engine.SetStroke(majorGridStyle.Stroke);
                            engine.SetStrokeThickness(majorGridStyle.StrokeThickness);
                            engine.SetStrokePattern(majorGridStyle.StrokePattern);
                            engine.DrawLine(_plotrect.Left, p, _plotrect.Right, p);
                        }

                        // tick and major tick marks outside axis area
                        engine.SetStrokePattern(null);
                        engine.SetStroke(stc.Stroke);
                        engine.SetStrokeThickness(stc.StrokeThickness);
                        if (nearside)
                        {
                            if (tm != TickMark.None)
                            {
                                // Near vertical axis: the tick hangs off the right edge, pointing
                                // away from the plot for outside ticks.
                                engine.DrawLine(_axrect.Right - tlow, p, _axrect.Right - thigh, p);
                            }
                            if (doLabels)
                            {
                                engine.SetFill(st.Stroke);
                                // The label sits left of the tick, past the tick gap, moved one
                                // label width further out per staggered row. Unrotated labels are
                                // drawn with horizontal alignment 2 against this point.
                                _Point pt = new _Point(_axrect.Right - thigh - _TICK_LABEL_DISTANCE - il * AnnoSize.Width, p);
                                if (angle > 0)
                                {
                                    if (angle == 90)
                                        RenderUtils.RenderRotatedText(engine, lbl, pt, 1, 2, pt, angle);
                                    else RenderUtils.RenderRotatedText(engine, lbl, pt, 2, 1, pt, angle);
                                }
                                else if (angle < 0)
                                {
                                    if (angle == -90)
                                        RenderUtils.RenderRotatedText(engine, lbl, pt, 1, 0, pt, angle);
                                    else RenderUtils.RenderRotatedText(engine, lbl, pt, 2, 1, pt, angle);
                                }
                                else RenderLabel(engine, val, lbl, pt, 2, align);
                            }
                        }

                        // tick and major marks inside axis area
                        else
                        {
                            if (tm != TickMark.None)
                                engine.DrawLine(_axrect.Left + tlow, p, _axrect.Left + thigh, p);
                            if (doLabels)
                            {
                                engine.SetFill(st.Stroke);
                                _Point pt = new _Point(_axrect.Left + thigh + _TICK_LABEL_DISTANCE + il * AnnoSize.Width, p);
                                if (angle > 0)
                                {
                                    if (angle == 90)
                                        RenderUtils.RenderRotatedText(engine, lbl, pt, 1, 0, pt, angle);
                                    else RenderUtils.RenderRotatedText(engine, lbl, pt, 0, 1, pt, angle);
                                }
                                else if (angle < 0)
                                {
                                    if (angle == -90)
                                        RenderUtils.RenderRotatedText(engine, lbl, pt, 1, 2, pt, angle);
                                    else RenderUtils.RenderRotatedText(engine, lbl, pt, 0, 1, pt, angle);
                                }
                                else RenderLabel(engine, val, lbl, pt, 0, align);
                            }
                        }
                    }
                    else
                    {
                        // Horizontal axis: the position runs along X, and grid lines span the
                        // plot's full height.
                        double p = Convert(val);
                        if (!DataUtils.IsValid(p)) doGrid = doLabels = false;

                        // grid always goes across the plot area
                        if (doGrid)
                        {
                            engine.SetStroke(majorGridStyle.Stroke);
                            engine.SetStrokeThickness(majorGridStyle.StrokeThickness);
                            engine.SetStrokePattern(majorGridStyle.StrokePattern);
                            engine.DrawLine(p, _plotrect.Top, p, _plotrect.Bottom);
                        }

                        // tick and major tick marks outside axis area
                        engine.SetStrokePattern(null);
                        engine.SetStroke(stc.Stroke);
                        engine.SetStrokeThickness(stc.StrokeThickness);
                        if (nearside)
                        {
                            bool labelRendered = false;
                            if (doLabels)
                            {
                                engine.SetFill(st.Stroke);
                                // Near horizontal axis: the label hangs below the top edge, past
                                // the outside tick part, with staggered rows moved down by the
                                // label height.
                                _Point pt = new _Point(p, _axrect.Top + thigh + il * AnnoSize.Height);
                                if (angle != 0)
                                    labelRendered = DrawRotatedLabel(engine, lbl, pt, angle, nearside);

                                // do ticks only if there are labels, or they get ahead of gridlines if they're close together
                                else
                                    labelRendered = RenderLabel(engine, val, lbl, pt, align, 0);
                            }
                            // With grouped labels, no major ticks are drawn. The group brackets
                            // mark the boundaries instead.
                            if ((AxisGroupedLabels == null || !AxisGroupedLabels.Any())) 
                            {
                                if (tm != TickMark.None)
                                {
                                    // 280970: use Convert only to calculate p
                                    if (labelRendered)
                                    {
                                        p = Convert(val);
                                        engine.DrawLine(p, _axrect.Top + tlow, p, _axrect.Top + thigh);
                                    }
                                }
                            }
                        }

                        // tick and major marks inside axis area
                        else
                        {
                            if (doLabels)
                            {
                                engine.SetFill(st.Stroke);
                                // Far horizontal axis: the label sits above the bottom edge and
                                // staggered rows move upward.
                                _Point pt = new _Point(p, _axrect.Bottom - thigh - il * AnnoSize.Height);
                                if (angle != 0)
                                    DrawRotatedLabel(engine, lbl, pt, angle, nearside);
                                else RenderLabel(engine, val, lbl, pt, align, 2);
                            }
                            // Unlike the near side, ticks here are drawn whether or not the label
                            // was placed.
                            if ((AxisGroupedLabels == null || !AxisGroupedLabels.Any())) 
                            {
                                if (tm != TickMark.None)
                                {
                                    // 280970
                                    p = Convert(val);
                                    engine.DrawLine(p, _axrect.Bottom - tlow, p, _axrect.Bottom - thigh);
                                }
                            }
                        }
                    }
                }

                // vals still contains any min or max entries that AddMinMaxLabels put in front.
                // CreateMinors skips them by using the added flags.
                DrawMinorGridAndTicks(engine, vals, isVert, nearside);
  
                // Grouped labels take priority over a group provider. Both need the _heights array
                // filled by GetHeight.
                if (AxisGroupedLabels != null && AxisGroupedLabels.Any()) {
                    DrawGroups(engine);
                }
                else if (_axis.GroupProvider != null) {
                    DrawNumericRange(engine);
                }
            }

            DrawTitleAndLine(engine, st, isVert, nearside);
            if (custRendering != null)
                custRendering.OnRendered(engine);
        }
        /// <summary>
        /// On linear axes, minor positions are derived from the major values. Log axes draw minors
        /// only when MinorUnit is positive. They build the positions with CreateLogLabels and keep
        /// those that are not already major values and lie above the minimum.
        /// </summary>
        private void DrawMinorGridAndTicks(IRenderEngine engine, List<double> vals, bool isVert, bool isNear)
        {
            // minor gridlines and ticks (588830)
            if (_axis.MinorGrid || _axis.MinorTickMarks != TickMark.None)
            {
                if (double.IsNaN(_axis.LogBase))
                    CreateMinors(engine, vals, isVert, isNear, false);
                else
                {
                    if (_axis.MinorUnit > 0)
                    {
                        var minorVals = new List<double>();
                        CreateLogLabels(_actualMin, _actualMax, _axis.MinorUnit, minorVals, null, false);
                        var ticks = new List<double>();
                        for (int i = 0; i < minorVals.Count; i++)
                        {
                            double val = minorVals[i];
                            // The exact-match test relies on both lists being produced by the same
                            // arithmetic, so equal values compare equal.
                            if (vals.IndexOf(val) == -1 && val > _actualMin)
                                ticks.Add(val);
                        }
                        RenderMinors(engine, ticks, isVert, isNear);
                    }
                }
            }
        }
        /// <summary>
        /// Draws the axis line along the edge next to the plot and the title against the outer
        /// edge. Vertical titles are rotated 90° on the near side and -90° on the far side.
        /// Horizontal titles are centred below a near axis or above a far axis.
        /// </summary>
        private void DrawTitleAndLine(IRenderEngine engine, _Style style, bool isVert, bool isNear)
        {
            engine.SetStroke(style.Stroke);
            engine.SetStrokeThickness(style.StrokeThickness);
            engine.SetStrokePattern(style.StrokePattern);

            if (isVert)
            {
                if (isNear)
                {
                    if (_axis.AxisLine)
                        engine.DrawLine(_axrect.Right, _axrect.Top, _axrect.Right, _axrect.Bottom);

                    if (!string.IsNullOrEmpty(_axis.Title))
                    {
                        // The title centre sits half a title line in from the outer edge and
                        // halfway along the axis.
                        _Point lpt = new _Point(_axrect.Left + _szTitle.Height * .5, _axrect.Top + .5 * _axrect.Height);
                        _Style st = ((IStyleProvider)_axis).GetStyle("Title");
                        engine.SetFill(st.Stroke);
                        engine.SetFont(st.Font);
                        RenderUtils.RenderRotatedText(engine, _axis.Title, lpt, 1, 1, lpt, 90);
                    }
                }
                else
                {
                    if (_axis.AxisLine)
                        engine.DrawLine(_axrect.Left, _axrect.Top, _axrect.Left, _axrect.Bottom);

                    if (!string.IsNullOrEmpty(_axis.Title))
                    {
                        _Point lpt = new _Point(_axrect.Right - _szTitle.Height * .5, _axrect.Top + .5 * _axrect.Height);
                        _Style st = ((IStyleProvider)_axis).GetStyle("Title");
                        engine.SetFill(st.Stroke);
                        engine.SetFont(st.Font);
                        RenderUtils.RenderRotatedText(engine, _axis.Title, lpt, 1, 1, lpt, -90);
                    }
                }
            }
            else
            {
                if (isNear)
                {
                    if (_axis.AxisLine)
                        engine.DrawLine(_axrect.Left, _axrect.Top, _axrect.Right, _axrect.Top);

                    if (!string.IsNullOrEmpty(_axis.Title))
                    {
                        _Style st = ((IStyleProvider)_axis).GetStyle("Title");
                        engine.SetFill(st.Stroke);
                        engine.SetFont(st.Font);
                        RenderUtils.RenderText(engine, _axis.Title, new _Point(_axrect.Left + .5 * _axrect.Width, _axrect.Bottom), 1, 2);
                    }
                }
                else
                {
                    if (_axis.AxisLine)
                        engine.DrawLine(_axrect.Left, _axrect.Bottom, _axrect.Right, _axrect.Bottom);

                    if (!string.IsNullOrEmpty(_axis.Title))
                    {
                        _Style st = ((IStyleProvider)_axis).GetStyle("Title");
                        engine.SetFill(st.Stroke);
                        engine.SetFont(st.Font);
                        RenderUtils.RenderText(engine, _axis.Title, new _Point(_axrect.Left + .5 * _axrect.Width, _axrect.Top), 1, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Draws the grouped-label bands level by level with the group style merged with the axis
        /// style. It adds a toggle button for levels at or beyond the visibility level, and
        /// dispatches each named range to the drawing routine for the separator mode. Collapsed
        /// levels record their hit entry but draw nothing.
        /// </summary>
        private void DrawGroups(IRenderEngine engine)
        {
            IAxis ax = _axis;
            object fillBrush = null;
            _hitRects.Clear();
            if (ax != null)
            {
                var groupstyle = ax.GetGroupStyle();
                var axStyle = ((IStyleProvider)_axis).GetStyle(null); ;
                if (groupstyle != null)
                {
                    groupstyle = groupstyle.Combine(axStyle);
                    engine.SetFill(groupstyle.Stroke);
                    engine.SetStroke(groupstyle.Stroke);
                    engine.SetFont(groupstyle.Font);
                    engine.SetStrokeThickness(groupstyle.StrokeThickness);
                    engine.SetStrokePattern(groupstyle.StrokePattern);
                    fillBrush = groupstyle.Stroke;
                }
            }
            if (AxisGroupedLabels == null || !AxisGroupedLabels.Any())
                return;
            // The three values below share one condition: Grid or Vertical separators on an
            // unrotated non-bar chart, or Grid or Horizontal separators on a rotated or bar chart.
            // When it holds, drawing starts at level 1 with offset 0. Otherwise the first level is
            // skipped, since Render drew it as tick labels, and drawing starts after its band.
            var skipAxisState = (!ax.Chart.IsRotated() && this.ChartType != C1.Chart.ChartType.Bar && (ax.GroupSeparator == AxisGroupSeparator.Grid || ax.GroupSeparator == AxisGroupSeparator.Vertical)) ||
                     (ax.Chart.IsRotated() || this.ChartType == C1.Chart.ChartType.Bar) && (ax.GroupSeparator == AxisGroupSeparator.Grid || ax.GroupSeparator == AxisGroupSeparator.Horizontal) ? 0 : 1;
            var lables = AxisGroupedLabels.Skip(skipAxisState);
            int startBiz = (!ax.Chart.IsRotated() && this.ChartType != C1.Chart.ChartType.Bar && (ax.GroupSeparator == AxisGroupSeparator.Grid || ax.GroupSeparator == AxisGroupSeparator.Vertical)) ||
                (ax.Chart.IsRotated() || this.ChartType == C1.Chart.ChartType.Bar) && (ax.GroupSeparator == AxisGroupSeparator.Grid || ax.GroupSeparator == AxisGroupSeparator.Horizontal) ? 0 : _heights[0];
            var levelStyle = (!ax.Chart.IsRotated() && this.ChartType != C1.Chart.ChartType.Bar && (ax.GroupSeparator == AxisGroupSeparator.Grid || ax.GroupSeparator == AxisGroupSeparator.Vertical)) ||
                (ax.Chart.IsRotated() || this.ChartType == C1.Chart.ChartType.Bar) && (ax.GroupSeparator == AxisGroupSeparator.Grid || ax.GroupSeparator == AxisGroupSeparator.Horizontal) ? 0 : 1;
            // For a positive level with three levels and level 2: level 1 has no button, level 2
            // gets "+" and level 3 gets "-". For a negative level, levels up to its magnitude,
            // except the last, get buttons, with "+" at exactly that level.
            int glevel = ax.GroupVisibilityLevel;
            int i = 0;
            foreach (var byStr in lables)
            {
                int height = _heights[levelStyle];
                i++;
                bool? expand = null;
                if (glevel > 0)
                {
                    if (i > 1 && i >= glevel)
                    {
                        expand = i == glevel;
                    }
                }
                else if (glevel < 0 && lables.Count(p => true) is var count)
                {
                    if (i < count && i <= -glevel)
                    {
                        expand = i == -glevel;
                    }
                }
                // Exactly one entry is added per level, either null or the button rectangle, so
                // hit indices follow level order.
                if (expand == null)
                    _hitRects.Add(null);
                else
                    DrawGroupButton(engine, ax, startBiz, height, expand.Value, fillBrush);
                // A collapsed level moves to the next band index without advancing startBiz. Its
                // stored height is 0 anyway.
                if ((glevel > 0 && i < glevel) || (glevel < 0 && !(i <= -glevel)))
                {
                    levelStyle++;
                    continue;
                };
                foreach (var label in byStr)
                {
                    // Categories sit at whole-number positions. Ranges normally extend half a slot
                    // each way, so 2..4 becomes 1.5..4.5 and neighbouring groups meet. Horizontal
                    // separators on unrotated charts and Vertical separators on rotated ones use
                    // the exact bounds.
                    double rangeS = (!ax.Chart.IsRotated() && this.ChartType != C1.Chart.ChartType.Bar && ax.GroupSeparator == AxisGroupSeparator.Horizontal)
                        || (ax.Chart.IsRotated() || this.ChartType == C1.Chart.ChartType.Bar) && ax.GroupSeparator == AxisGroupSeparator.Vertical ? label.Min : label.Min - .5;
                    double rangeE = (!ax.Chart.IsRotated() && this.ChartType != C1.Chart.ChartType.Bar && ax.GroupSeparator == AxisGroupSeparator.Horizontal)
                        || (ax.Chart.IsRotated() || this.ChartType == C1.Chart.ChartType.Bar) && ax.GroupSeparator == AxisGroupSeparator.Vertical ? label.Max : label.Max + .5;
                    // Start lines are drawn only inside the visible limits. The end line is drawn
                    // only for a level's last range, so neighbouring groups share a single
                    // boundary.
                    bool isDrawStart = rangeS >= ActualMin;
                    bool isDrawEnd = label == byStr.LastOrDefault() && rangeE <= ActualMax;
                    switch (ax.GroupSeparator)
                    {
                        case AxisGroupSeparator.None:
                            RendererNone(engine, ax, startBiz, height, rangeS, rangeE, label, ax.Labels);
                            break;
                        case AxisGroupSeparator.Vertical:
                            if (ax.Chart.IsRotated() || this.ChartType == C1.Chart.ChartType.Bar)
                            {
                                RenderHorizontal(engine, ax, startBiz, height, rangeS, rangeE, label, ax.Labels);
                            }
                            else
                            {
                                RenderLine(engine, ax, startBiz, height, rangeS, rangeE, label, isDrawStart, isDrawEnd, ax.Labels && levelStyle != 0);
                            }
                            break;
                        case AxisGroupSeparator.Horizontal:
                            if (ax.Chart.IsRotated() || this.ChartType == C1.Chart.ChartType.Bar)
                            {
                                RenderLine(engine, ax, startBiz, height, rangeS, rangeE, label, isDrawStart, isDrawEnd, ax.Labels && levelStyle != 0);
                            }
                            else
                            {
                                RenderHorizontal(engine, ax, startBiz, height, rangeS, rangeE, label, ax.Labels);

                            }
                            break;
                        case AxisGroupSeparator.Grid:
                            RenderGrid(engine, ax, startBiz, height, rangeS, rangeE, label, isDrawStart, isDrawEnd, ax.Labels && levelStyle != 0);
                            break;
                    }
                }
                // The next level is drawn one band further out from the axis.
                startBiz += _heights[levelStyle];
                levelStyle++;
            }
        }

        /// <summary>
        /// Draws a circular "+" (collapsed level) or "-" toggle and stores its rectangle for
        /// HitTest. The circle is a square of 0.9 times the larger side of the measured sign. It is
        /// placed left of an X axis or above a Y axis, centred across the band that starts biz
        /// pixels out. The sign's strokes are inset 3 px, and the circle is filled at 10% opacity.
        /// </summary>
        private void DrawGroupButton(IRenderEngine engine, IAxis ax, int biz, int height, bool expandButton, object fillBrush)
        {
            string text = expandButton ? "+" : "-";
            _Size tSize = engine.MeasureString(text);
            tSize.Height = tSize.Width = .9 * Math.Max(tSize.Height, tSize.Width);
            _Rect rect = new _Rect();
            if (ax.AxisType == AxisType.X)
            {
                // On a Top axis, the band is measured upward from the bottom edge. Otherwise it is
                // measured downward from the top edge, and the button is centred within the band
                // height.
                double top = ax.Position == Position.Top
                        ? _axrect.Bottom - biz - (height+tSize.Height)/2
                        : _axrect.Top + biz+ (height - tSize.Height)/2;
                rect = new _Rect(ax.Rect.Left - tSize.Width - 4, top, tSize.Width, tSize.Height);
            }
            else
            {
                // On a Left axis, the band is measured leftward from the right edge. Otherwise it
                // is measured rightward from the left edge.
                double x = ax.Position == Position.Left
                        ? _axrect.Right - biz - (height+tSize.Width)/2
                        : _axrect.Left + biz + (height-tSize.Width) / 2;
                rect = new _Rect(x, ax.Rect.Top - tSize.Height - 3, tSize.Width, tSize.Height);
            }
            double lSWh = 3;
            if (expandButton)
                engine.DrawLine(rect.Left + rect.Width / 2, rect.Top + lSWh, rect.Left + rect.Width / 2, rect.Bottom - lSWh);
            engine.DrawLine(rect.Left + lSWh, rect.Top + rect.Height / 2, rect.Right - lSWh, rect.Top + rect.Height / 2);
            var color = engine.SetOpacity(fillBrush, .1);
            engine.SetFill(color);
            engine.DrawEllipse(rect.Left + rect.Width / 2, rect.Top + rect.Height / 2, rect.Width / 2, rect.Height / 2);
            // The full brush is restored so later text in the same style is not drawn at 10%
            // opacity.
            engine.SetFill(fillBrush);
            _hitRects.Add(rect);
        }
        /// <summary>
        /// Draws the group-provider bands for levels 1 and up, starting after the tick band at
        /// _heights[0]. Each range is clipped to the visible limits. Labels are drawn only when the
        /// clipped span in pixels is at least the name's width (X) or height (Y), so cramped names
        /// are dropped instead of overlapping.
        /// </summary>
        private void DrawNumericRange(IRenderEngine engine)
        {
            IAxis ax = _axis;
            int biz = _heights[0];
            object fillBrush = null;
            int glevel = ax.GroupProvider.GetLevels(_range);
            _hitRects.Clear();
            if (ax != null)
            {
                var groupstyle = ax.GetGroupStyle();
                var axStyle = ((IStyleProvider)_axis).GetStyle(null); ;
                if (groupstyle != null)
                {
                    groupstyle = groupstyle.Combine(axStyle);
                    engine.SetFill(groupstyle.Stroke);
                    engine.SetStroke(groupstyle.Stroke);
                    engine.SetFont(groupstyle.Font);
                    engine.SetStrokeThickness(groupstyle.StrokeThickness);
                    engine.SetStrokePattern(groupstyle.StrokePattern);
                    fillBrush = groupstyle.Stroke;
                }
            }
            // The toggle buttons follow the axis visibility level, like DrawGroups. For a negative
            // level, the button test is against the provider's level count.
            glevel = ax.GroupVisibilityLevel;
            for (int i = 1; i < _heights.Length && _range != null; i++)
            {
                int height = _heights[i];
                var ranges = ax.GroupProvider.GetRanges(_range, i);
                // A level without ranges still records a null hit entry, keeping the entries in
                // level order.
                if (ranges == null || !ranges.Any())
                {
                    _hitRects.Add(null);
                    continue;
                };
                bool? expand = null;
                if (glevel > 0)
                {
                    if (i > 1 && i >= glevel)
                    {
                        expand = i == glevel;
                    }
                }
                else if (glevel < 0)
                {
                    var levels = ax.GroupProvider.GetLevels(_range);
                    if (i < levels && i <= -glevel)
                    {
                        expand = i == -glevel;
                    }
                }
                if (expand == null)
                    _hitRects.Add(null);
                else
                    DrawGroupButton(engine, ax, biz, height, expand.Value, fillBrush);
                // Collapsed levels get their button but no ranges. Their band height was set to 0
                // in GetHeight.
                if ((glevel > 0 && i < glevel) || (glevel < 0 && !(i <= -glevel)))
                    continue;;
                foreach (var range in ranges)
                {
                    double min = 0;
                    double max = 0;
                    min = range.Min;
                    max = range.Max;
                    var label = new DoubleRange(range.Name, min, max);
                    // Ranges are clipped to the visible limits. For example, a range of 0..100 on
                    // an axis of 20..80 draws from 20 to 80, so every range has a visible start.
                    double rangeS = Math.Max(ActualMin, label.Min);
                    double rangeE = Math.Min(ActualMax, label.Max);
                    bool isDrawStart = true;
                    // Only the level's last range draws a closing line. Adjacent ranges share the
                    // start line of the following range.
                    bool isDrawEnd = range.Equals(ranges.LastOrDefault());
                    double startP = Convert(rangeS);
                    double endP = Convert(rangeE);
                    var nameSize = engine.MeasureString(label.Name);
                    switch (ax.GroupSeparator)
                    {
                        case AxisGroupSeparator.None:
                            RendererNone(engine, ax, biz, height, rangeS, rangeE, label, ax.Labels);
                            break;
                        case AxisGroupSeparator.Vertical:
                            if (ax.AxisType == AxisType.Y)
                            {
                                RenderGroupLine(engine, ax, biz, height, rangeS, rangeE, label, isDrawStart, isDrawEnd, ax.Labels);
                            }
                            else
                            {
                                RenderLine(engine, ax, biz, height, rangeS, rangeE, label, isDrawStart, isDrawEnd, ax.Labels && Math.Abs(endP - startP) >= nameSize.Width);
                            }
                            break;
                        case AxisGroupSeparator.Horizontal:
                            if (ax.AxisType == AxisType.Y)
                            {
                                RenderLine(engine, ax, biz, height, rangeS, rangeE, label, isDrawStart, isDrawEnd, ax.Labels && Math.Abs(endP - startP) >= nameSize.Height);
                            }
                            else
                            {
                                RenderGroupLine(engine, ax, biz, height, rangeS, rangeE, label, isDrawStart, isDrawEnd, ax.Labels);
                            }
                            break;
                        case AxisGroupSeparator.Grid:
                            // Grid mode adds a line along the band's inner edge between the
                            // clipped positions, then RenderGrid draws the outer edge, the
                            // boundaries and the name.
                            switch (ax.Position)
                            {
                                case Position.Left:
                                    engine.DrawLine(_axrect.Right - biz, startP, _axrect.Right - biz, endP);
                                    break;
                                case Position.Right:
                                    engine.DrawLine(_axrect.Left + biz, startP, _axrect.Left + biz, endP);
                                    break;
                                case Position.Top:
                                    engine.DrawLine(startP, _axrect.Bottom - biz, endP, _axrect.Bottom - biz);
                                    break;
                                case Position.Bottom:
                                    engine.DrawLine(startP, _axrect.Top + biz, endP, _axrect.Top + biz);
                                    break;
                                // Auto position is treated as Left for Y axes and bar charts, and
                                // as Bottom otherwise.
                                case Position.Auto:
                                    if (ax.AxisType == AxisType.Y || this.ChartType == C1.Chart.ChartType.Bar)
                                    {
                                        goto case Position.Left;
                                    }
                                    else
                                    {
                                        goto case Position.Bottom;
                                    }
                                case Position.None:
                                default:
                                    break;
                            }
                            if (ax.AxisType == AxisType.Y)
                            { 
                                RenderGrid(engine, ax, biz, height, rangeS, rangeE, label, isDrawStart, isDrawEnd, ax.Labels && Math.Abs(endP - startP) >= nameSize.Height);
                            }
                            else
                            {
                                RenderGrid(engine, ax, biz, height, rangeS, rangeE, label, isDrawStart, isDrawEnd, ax.Labels && Math.Abs(endP - startP) >= nameSize.Width);
                            }

                            break;
                    }
                }
                // The next level starts one band height further out.
                biz += height;
            }
        }

        /// <summary>
        /// Draws only a group's name, without separator lines. The title position is computed as in
        /// the other group routines: pick the start, middle or end of the visible span from
        /// GroupTitleAlignment, then shift by the name size so the text ends at that point.
        /// </summary>
        private void RendererNone(IRenderEngine engine, IAxis ax, int biz, int height, double rangeS, double rangeE, DoubleRange label, bool isDrawLabel = true)
        {
            double startP = Convert(rangeS);
            double endP = Convert(rangeE);
            double startPV = Convert(Math.Max(ActualMin, rangeS));
            double endPV = Convert(Math.Min(ActualMax, rangeE));
            var nameSize = engine.MeasureString(label.Name);
            bool special = false;
            // A group cut off by the limits on the side the title aligns to gets its title moved
            // by half the name size, so the title does not hang past the visible end.
            if ((rangeS < ActualMin && (ax.AxisType == AxisType.X && ax.GroupTitleAlignment == AxisLabelAlignment.Left || ax.AxisType == AxisType.Y && ax.GroupTitleAlignment == AxisLabelAlignment.Bottom))
                || rangeE > ActualMax && (ax.AxisType == AxisType.X && ax.GroupTitleAlignment == AxisLabelAlignment.Right || ax.AxisType == AxisType.Y && ax.GroupTitleAlignment == AxisLabelAlignment.Top))
            {
                special = true;
            }
            double offSetPos = (ax.AxisType == AxisType.X && ax.GroupTitleAlignment == AxisLabelAlignment.Right || ax.AxisType == AxisType.Y && ax.GroupTitleAlignment == AxisLabelAlignment.Bottom) ? (special ? (ax.AxisType == AxisType.X ? nameSize.Width : nameSize.Height) / 2 : 0)
                        : -(special ? (ax.AxisType == AxisType.X ? nameSize.Width : nameSize.Height) / 2 : 0);
            double sp = startPV + offSetPos;
            double ep = endPV + offSetPos;
            var swf = ax.GetGroupStyle();
            // Index 0 is the start, 1 the centre and 2 the end. For an X axis the offsets put the
            // text after the start line, centred, or before the end line.
            double[] ats = new[] { sp, (sp + ep) / 2, ep };
            double[] ofs = ax.AxisType == AxisType.X ? new[] { swf.StrokeThickness / 2, -nameSize.Width / 2, -swf.StrokeThickness / 2 - nameSize.Width }
            : new[] { -swf.StrokeThickness / 2 - nameSize.Height, -nameSize.Height / 2, swf.StrokeThickness / 2 };
            // Left for X and Bottom for Y pick the start, Right for X and Top for Y pick the end,
            // and any other alignment centres. For example, a centred X span of 100..200 with a 40
            // px name gives 150 - 20 = 130.
            var covert = 1;
            if (ax.AxisType == AxisType.X && ax.GroupTitleAlignment == AxisLabelAlignment.Left)
            {
                covert = 0;
            }
            else if (ax.AxisType == AxisType.X && (ax.GroupTitleAlignment == AxisLabelAlignment.Right))
            {
                covert = 2;
            }
            if (ax.AxisType == AxisType.Y && ax.GroupTitleAlignment == AxisLabelAlignment.Bottom)
            {
                covert = 0;
            }
            else if (ax.AxisType == AxisType.Y && ax.GroupTitleAlignment == AxisLabelAlignment.Top)
            {
                covert = 2;
            }
            var titlePos = ats[covert] + ofs[covert];
            switch (ax.Position)
            {
                case Position.Left:
                    // Within the band, the name is centred across its thickness, here between the
                    // band's outer edge and the biz offset.
                    if (isDrawLabel) RenderLabel(engine, titlePos, label.Name, new _Point(_axrect.Right - biz - height + (height - nameSize.Width) / 2, titlePos), 0, 0);
                    break;
                case Position.Right:
                    if (isDrawLabel)  RenderLabel(engine, titlePos, label.Name, new _Point(_axrect.Left + biz + (height - nameSize.Width) / 2, titlePos), 0, 0);
                    break;
                case Position.Top:
                    if (isDrawLabel) RenderLabel(engine, titlePos, label.Name, new _Point(titlePos, _axrect.Bottom - biz - height + (height - nameSize.Height) / 2), 0, 0);
                    break;
                case Position.Bottom:
                    if (isDrawLabel) RenderLabel(engine, titlePos, label.Name, new _Point(titlePos, _axrect.Top + biz + (height - nameSize.Height) / 2), 0, 0);
                    break;
                case Position.Auto:
                    if (ax.AxisType == AxisType.Y || this.ChartType == C1.Chart.ChartType.Bar)
                    {
                        goto case Position.Left;
                    }
                    else
                    {
                        goto case Position.Bottom;
                    }
                case Position.None:
                default:
                    break;
            }
        }

        /// <summary>
        /// Draws a group as boundary lines across the full band height at its start and end, plus
        /// its name. The names are placed as in RendererNone, but with 2 extra pixels clearing the
        /// boundary lines.
        /// </summary>
        private void RenderLine(IRenderEngine engine, IAxis ax, int biz, int height, double rangeS, double rangeE, DoubleRange label, bool isDrawStart = true, bool isDrawEnd = true, bool isDrawLabel = true)
        {
            double startP = Convert(rangeS);
            double endP = Convert(rangeE);
            double startPV = Convert(Math.Max(ActualMin, rangeS));
            double endPV = Convert(Math.Min(ActualMax, rangeE));
            var nameSize = engine.MeasureString(label.Name);
            bool special = false;
            if ((rangeS < ActualMin && (ax.AxisType == AxisType.X && ax.GroupTitleAlignment == AxisLabelAlignment.Left || ax.AxisType == AxisType.Y && ax.GroupTitleAlignment == AxisLabelAlignment.Bottom))
                || rangeE > ActualMax && (ax.AxisType == AxisType.X && ax.GroupTitleAlignment == AxisLabelAlignment.Right || ax.AxisType == AxisType.Y && ax.GroupTitleAlignment == AxisLabelAlignment.Top))
            {
                special = true;
            }
            double offSetPos = (ax.AxisType == AxisType.X && ax.GroupTitleAlignment == AxisLabelAlignment.Right || ax.AxisType == AxisType.Y && ax.GroupTitleAlignment == AxisLabelAlignment.Bottom) ? (special ? (ax.AxisType == AxisType.X ? nameSize.Width : nameSize.Height) / 2 : 0)
                        : -(special ? (ax.AxisType == AxisType.X ? nameSize.Width : nameSize.Height) / 2 : 0);
            double sp = startPV + offSetPos;
            double ep = endPV + offSetPos;
            var swf = ax.GetGroupStyle();
            double[] ats = new[] { sp, (sp + ep) / 2, ep };
            // The 2 px added here keeps the name off the boundary lines this routine draws.
            double[] ofs = ax.AxisType == AxisType.X ? new[] { swf.StrokeThickness / 2 + 2, -nameSize.Width / 2, -swf.StrokeThickness / 2 - nameSize.Width - 2 }
            : new[] { -swf.StrokeThickness / 2 - nameSize.Height - 2, -nameSize.Height / 2, swf.StrokeThickness / 2 + 2 };
            var covert = 1;
            if (ax.AxisType == AxisType.X && ax.GroupTitleAlignment == AxisLabelAlignment.Left)
            {
                covert = 0;
            }
            else if (ax.AxisType == AxisType.X && (ax.GroupTitleAlignment == AxisLabelAlignment.Right))
            {
                covert = 2;
            }
            if (ax.AxisType == AxisType.Y && ax.GroupTitleAlignment == AxisLabelAlignment.Bottom)
            {
                covert = 0;
            }
            else if (ax.AxisType == AxisType.Y && ax.GroupTitleAlignment == AxisLabelAlignment.Top)
            {
                covert = 2;
            }
            var titlePos = ats[covert] + ofs[covert];
            switch (ax.Position)
            {
                case Position.Left:
                    // The boundary lines use the unclipped range ends, so a group running past the
                    // limits still marks its real edge.
                    if (isDrawStart) engine.DrawLine(_axrect.Right - biz, startP, _axrect.Right - biz - height, startP);
                    if (isDrawEnd) engine.DrawLine(_axrect.Right - biz, endP, _axrect.Right - biz - height, endP);
                    if (isDrawLabel) RenderLabel(engine, titlePos, label.Name, new _Point(_axrect.Right - biz - height + (height - nameSize.Width) / 2, titlePos), 0, 0);
                    break;
                case Position.Right:
                    if (isDrawStart) engine.DrawLine(_axrect.Left + biz, startP, _axrect.Left + biz + height, startP);
                    if (isDrawEnd) engine.DrawLine(_axrect.Left + biz, endP, _axrect.Left + biz + height, endP);
                    if (isDrawLabel) RenderLabel(engine, titlePos, label.Name, new _Point(_axrect.Left + biz + (height - nameSize.Width) / 2, titlePos), 0, 0);
                    break;
                case Position.Top:
                    if (isDrawStart) engine.DrawLine(startP, _axrect.Bottom - biz, startP, _axrect.Bottom - biz - height);
                    if (isDrawEnd) engine.DrawLine(endP, _axrect.Bottom - biz, endP, _axrect.Bottom - biz - height);
                    if (isDrawLabel) RenderLabel(engine, titlePos, label.Name, new _Point(titlePos, _axrect.Bottom - biz - height + (height - nameSize.Height) / 2), 0, 0);
                    break;
                case Position.Bottom:
                    if (isDrawStart) engine.DrawLine(startP, _axrect.Top + biz, startP, _axrect.Top + biz + height);
                    if (isDrawEnd) engine.DrawLine(endP, _axrect.Top + biz, endP, _axrect.Top + biz + height);
                    if (isDrawLabel) RenderLabel(engine, titlePos, label.Name, new _Point(titlePos, _axrect.Top + biz + (height - nameSize.Height) / 2), 0, 0);
                    break;
                case Position.Auto:
                    if (ax.AxisType == AxisType.Y || this.ChartType == C1.Chart.ChartType.Bar)
                    {
                        goto case Position.Left;
                    }
                    else
                    {
                        goto case Position.Bottom;
                    };
                case Position.None:
                default:

                    break;
            }
        }
        /// <summary>
        /// Draws a group as a single line along the band's inner edge from start to end, plus the
        /// centred or aligned name, with no boundary lines.
        /// </summary>
        private void RenderHorizontal(IRenderEngine engine, IAxis ax, int biz, int height, double rangeS, double rangeE, DoubleRange label, bool isDrawLabel = true)
        {
            double startP = Convert(rangeS);
            double endP = Convert(rangeE);
            double startPV = Convert(Math.Max(ActualMin, rangeS));
            double endPV = Convert(Math.Min(ActualMax, rangeE));
            var nameSize = engine.MeasureString(label.Name);
            bool special = false;
            if ((rangeS < ActualMin && (ax.AxisType == AxisType.X && ax.GroupTitleAlignment == AxisLabelAlignment.Left || ax.AxisType == AxisType.Y && ax.GroupTitleAlignment == AxisLabelAlignment.Bottom))
                || rangeE > ActualMax && (ax.AxisType == AxisType.X && ax.GroupTitleAlignment == AxisLabelAlignment.Right || ax.AxisType == AxisType.Y && ax.GroupTitleAlignment == AxisLabelAlignment.Top))
            {
                special = true;
            }
            double offSetPos = (ax.AxisType == AxisType.X && ax.GroupTitleAlignment == AxisLabelAlignment.Right || ax.AxisType == AxisType.Y && ax.GroupTitleAlignment == AxisLabelAlignment.Bottom) ? (special ? (ax.AxisType == AxisType.X ? nameSize.Width : nameSize.Height) / 2 : 0)
                        : -(special ? (ax.AxisType == AxisType.X ? nameSize.Width : nameSize.Height) / 2 : 0);
            double sp = startPV + offSetPos;
            double ep = endPV + offSetPos;
            var swf = ax.GetGroupStyle();
            double[] ats = new[] { sp, (sp + ep) / 2, ep };
            double[] ofs = ax.AxisType == AxisType.X ? new[] { swf.StrokeThickness / 2, -nameSize.Width / 2, -swf.StrokeThickness / 2 - nameSize.Width }
            : new[] { -swf.StrokeThickness / 2 - nameSize.Height, -nameSize.Height / 2, swf.StrokeThickness / 2 };
            var covert = 1;
            if (ax.AxisType == AxisType.X && ax.GroupTitleAlignment == AxisLabelAlignment.Left)
            {
                covert = 0;
            }
            else if (ax.AxisType == AxisType.X && (ax.GroupTitleAlignment == AxisLabelAlignment.Right))
            {
                covert = 2;
            }
            if ((ax.AxisType == AxisType.Y && ax.GroupTitleAlignment == AxisLabelAlignment.Bottom))
            {
                covert = 0;
            }
            else if (ax.AxisType == AxisType.Y && (ax.GroupTitleAlignment == AxisLabelAlignment.Top))
            {
                covert = 2;
            }
            var titlePos = ats[covert] + ofs[covert];
            switch (ax.Position)
            {
                case Position.Left:
                    engine.DrawLine(_axrect.Right - biz, startP, _axrect.Right - biz, endP);
                    if (isDrawLabel) RenderLabel(engine, titlePos, label.Name, new _Point(_axrect.Right - biz - height + (height - nameSize.Width) / 2, titlePos), 0, 0);
                    break;
                case Position.Right:
                    engine.DrawLine(_axrect.Left + biz, startP, _axrect.Left + biz, endP);
                    if (isDrawLabel)RenderLabel(engine, titlePos, label.Name, new _Point(_axrect.Left + biz + (height - nameSize.Width) / 2, titlePos), 0, 0);
                    break;
                case Position.Top:
                    engine.DrawLine(startP, _axrect.Bottom - biz, endP, _axrect.Bottom - biz);
                    if (isDrawLabel)  RenderLabel(engine, titlePos, label.Name, new _Point(titlePos, _axrect.Bottom - biz - height + (height - nameSize.Height) / 2), 0, 0);
                    break;
                case Position.Bottom:
                    engine.DrawLine(startP, _axrect.Top + biz, endP, _axrect.Top + biz);
                    if (isDrawLabel) RenderLabel(engine, titlePos, label.Name, new _Point(titlePos, _axrect.Top + biz + (height - nameSize.Height) / 2), 0, 0);
                    break;
                case Position.Auto:
                    if (ax.AxisType == AxisType.Y || this.ChartType == C1.Chart.ChartType.Bar)
                    {
                        goto case Position.Left;
                    }
                    else
                    {
                        goto case Position.Bottom;
                    }
                case Position.None:
                default:
                    break;
            }
        }
        /// <summary>
        /// Draws a group as a box. It draws the line at the band's outer edge across the visible
        /// span, extended by half a stroke at each end so the corners close, plus the start and end
        /// lines spanning the band and the name.
        /// </summary>
        private void RenderGrid(IRenderEngine engine, IAxis ax, int biz, int height, double rangeS, double rangeE, DoubleRange label, bool isDrawStart = true, bool isDrawEnd = true, bool isDrawLabel = true)
        {
            double startP = Convert(rangeS);
            double endP = Convert(rangeE);
            double startPV = Convert(Math.Max(ActualMin, rangeS));
            double endPV = Convert(Math.Min(ActualMax, rangeE));
            var nameSize = engine.MeasureString(label.Name);
            bool special = false;
            if ((rangeS < ActualMin && (ax.AxisType == AxisType.X && ax.GroupTitleAlignment == AxisLabelAlignment.Left || ax.AxisType == AxisType.Y && ax.GroupTitleAlignment == AxisLabelAlignment.Bottom))
                || rangeE > ActualMax && (ax.AxisType == AxisType.X && ax.GroupTitleAlignment == AxisLabelAlignment.Right || ax.AxisType == AxisType.Y && ax.GroupTitleAlignment == AxisLabelAlignment.Top))
            {
                special = true;
            }
            double offSetPos = (ax.AxisType == AxisType.X && ax.GroupTitleAlignment == AxisLabelAlignment.Right || ax.AxisType == AxisType.Y && ax.GroupTitleAlignment == AxisLabelAlignment.Bottom) ? (special ? (ax.AxisType == AxisType.X ? nameSize.Width : nameSize.Height) / 2 : 0)
                        : -(special ? (ax.AxisType == AxisType.X ? nameSize.Width : nameSize.Height) / 2 : 0);
            double sp = startPV + offSetPos;
            double ep = endPV + offSetPos;
            var swf = ax.GetGroupStyle();
            double[] ats = new[] { sp, (sp + ep) / 2, ep };
            double[] ofs = ax.AxisType == AxisType.X ? new[] { swf.StrokeThickness / 2 + 2, -nameSize.Width / 2, -swf.StrokeThickness / 2 - nameSize.Width - 2 }
            : new[] { -swf.StrokeThickness / 2 - nameSize.Height - 2, -nameSize.Height / 2, swf.StrokeThickness / 2 + 2 };
            var covert = 1;
            if (ax.AxisType == AxisType.X && ax.GroupTitleAlignment == AxisLabelAlignment.Left)
            {
                covert = 0;
            }
            else if (ax.AxisType == AxisType.X && (ax.GroupTitleAlignment == AxisLabelAlignment.Right))
            {
                covert = 2;
            }
            if (ax.AxisType == AxisType.Y && ax.GroupTitleAlignment == AxisLabelAlignment.Bottom)
            {
                covert = 0;
            }
            else if (ax.AxisType == AxisType.Y && ax.GroupTitleAlignment == AxisLabelAlignment.Top)
            {
                covert = 2;
            }
            var titlePos = ats[covert] + ofs[covert];
            switch (ax.Position)
            {
                case Position.Left:
                    // The outer-edge line uses the clipped positions, while the boundary lines
                    // below use the unclipped ones.
                    engine.DrawLine(_axrect.Right - biz - height, startPV - swf.StrokeThickness / 2, _axrect.Right - biz - height, endPV + swf.StrokeThickness / 2);
                    if (isDrawStart) engine.DrawLine(_axrect.Right - biz, startP, _axrect.Right - biz - height, startP);
                    if (isDrawEnd) engine.DrawLine(_axrect.Right - biz, endP, _axrect.Right - biz - height, endP);
                    if (isDrawLabel) RenderLabel(engine, titlePos, label.Name, new _Point(_axrect.Right - biz - height + (height - nameSize.Width) / 2, titlePos), 0, 0);
                    break;
                case Position.Right:
                    engine.DrawLine(_axrect.Left + biz+height, startPV - swf.StrokeThickness / 2, _axrect.Left + biz + height, endPV + swf.StrokeThickness / 2);
                    if (isDrawStart) engine.DrawLine(_axrect.Left + biz, startP, _axrect.Left + biz + height, startP);
                    if (isDrawEnd) engine.DrawLine(_axrect.Left + biz, endP, _axrect.Left + biz + height, endP);
                    if (isDrawLabel) RenderLabel(engine, titlePos, label.Name, new _Point(_axrect.Left + biz + (height - nameSize.Width) / 2, titlePos), 0, 0);
                    break;
                case Position.Top:
                    engine.DrawLine(startPV - swf.StrokeThickness / 2, _axrect.Bottom - biz - height, endPV + swf.StrokeThickness / 2, _axrect.Bottom - biz - height);
                    if (isDrawStart) engine.DrawLine(startP, _axrect.Bottom - biz, startP, _axrect.Bottom - biz - height);
                    if (isDrawEnd) engine.DrawLine(endP, _axrect.Bottom - biz, endP, _axrect.Bottom - biz - height);
                    if (isDrawLabel) RenderLabel(engine, titlePos, label.Name, new _Point(titlePos, _axrect.Bottom - biz - height + (height - nameSize.Height) / 2), 0, 0);
                    break;
                case Position.Bottom:
                    engine.DrawLine(startPV - swf.StrokeThickness / 2, _axrect.Top + biz + height, endPV + swf.StrokeThickness / 2, _axrect.Top + biz + height);
                    if (isDrawStart) engine.DrawLine(startP, _axrect.Top + biz, startP, _axrect.Top + biz + height);
                    if (isDrawEnd) engine.DrawLine(endP, _axrect.Top + biz, endP, _axrect.Top + biz + height);
                    if (isDrawLabel) RenderLabel(engine, titlePos, label.Name, new _Point(titlePos, _axrect.Top + biz + (height - nameSize.Height) / 2), 0, 0);
                    break;
                case Position.Auto:
                    if (ax.AxisType == AxisType.Y || this.ChartType == C1.Chart.ChartType.Bar)
                    {
                        goto case Position.Left;
                    }
                    else
                    {
                        goto case Position.Bottom;
                    }
                case Position.None:
                default:
                    break;
            }
        }
        /// <summary>
        /// Draws a group as a line along the band's inner edge with short end ticks one TickLength
        /// long, plus its name. Separator modes use this for the orientation where full-height
        /// boundaries would cross the tick labels.
        /// </summary>
        private void RenderGroupLine(IRenderEngine engine, IAxis ax, int biz, int height, double rangeS, double rangeE, DoubleRange label, bool isDrawStart = true, bool isDrawEnd = true, bool isDrawLabel = true)
        {
            double startP = Convert(rangeS);
            double endP = Convert(rangeE);
            double startPV = Convert(Math.Max(ActualMin, rangeS));
            double endPV = Convert(Math.Min(ActualMax, rangeE));
            var nameSize = engine.MeasureString(label.Name);
            bool special = false;
            if ((rangeS < ActualMin && (ax.AxisType == AxisType.X && ax.GroupTitleAlignment == AxisLabelAlignment.Left || ax.AxisType == AxisType.Y && ax.GroupTitleAlignment == AxisLabelAlignment.Bottom))
                || rangeE > ActualMax && (ax.AxisType == AxisType.X && ax.GroupTitleAlignment == AxisLabelAlignment.Right || ax.AxisType == AxisType.Y && ax.GroupTitleAlignment == AxisLabelAlignment.Top))
            {
                special = true;
            }
            double offSetPos = (ax.AxisType == AxisType.X && ax.GroupTitleAlignment == AxisLabelAlignment.Right || ax.AxisType == AxisType.Y && ax.GroupTitleAlignment == AxisLabelAlignment.Bottom) ? (special ? (ax.AxisType == AxisType.X ? nameSize.Width : nameSize.Height) / 2 : 0)
                        : -(special ? (ax.AxisType == AxisType.X ? nameSize.Width : nameSize.Height) / 2 : 0);
            double sp = startPV + offSetPos;
            double ep = endPV + offSetPos;
            var swf = ax.GetGroupStyle();
            double[] ats = new[] { sp, (sp + ep) / 2, ep };
            double[] ofs = ax.AxisType == AxisType.X ? new[] { swf.StrokeThickness / 2 + 2, -nameSize.Width / 2, -swf.StrokeThickness / 2 - nameSize.Width - 2 }
            : new[] { -swf.StrokeThickness / 2 - nameSize.Height - 2, -nameSize.Height / 2, swf.StrokeThickness / 2 + 2 };
            var covert = 1;
            if (ax.AxisType == AxisType.X && ax.GroupTitleAlignment == AxisLabelAlignment.Left)
            {
                covert = 0;
            }
            else if (ax.AxisType == AxisType.X && (ax.GroupTitleAlignment == AxisLabelAlignment.Right))
            {
                covert = 2;
            }
            if (ax.AxisType == AxisType.Y && ax.GroupTitleAlignment == AxisLabelAlignment.Bottom)
            {
                covert = 0;
            }
            else if (ax.AxisType == AxisType.Y && ax.GroupTitleAlignment == AxisLabelAlignment.Top)
            {
                covert = 2;
            }
            var titlePos = ats[covert] + ofs[covert];
            var tS = _axis.TickLength;
            switch (ax.Position)
            {
                case Position.Left:
                    engine.DrawLine(_axrect.Right - biz, startP, _axrect.Right - biz, endP);
                    if (isDrawStart) engine.DrawLine(_axrect.Right - biz, startP, _axrect.Right - biz - tS, startP);
                    if (isDrawEnd) engine.DrawLine(_axrect.Right - biz, endP, _axrect.Right - biz - tS, endP);
                    if (isDrawLabel) RenderLabel(engine, titlePos, label.Name, new _Point(_axrect.Right - biz - height + (height - nameSize.Width) / 2, titlePos), 0, 0);
                    break;
                case Position.Right:
                    engine.DrawLine(_axrect.Left + biz, startP, _axrect.Left + biz, endP);
                    if (isDrawStart) engine.DrawLine(_axrect.Left + biz, startP, _axrect.Left + biz + tS, startP);
                    if (isDrawEnd) engine.DrawLine(_axrect.Left + biz, endP, _axrect.Left + biz + tS, endP);
                    if (isDrawLabel) RenderLabel(engine, titlePos, label.Name, new _Point(_axrect.Left + biz + (height - nameSize.Width) / 2, titlePos), 0, 0);
                    break;
                case Position.Top:
                    engine.DrawLine(startP, _axrect.Bottom - biz, endP, _axrect.Bottom - biz);
                    if (isDrawStart) engine.DrawLine(startP, _axrect.Bottom - biz, startP, _axrect.Bottom - biz - tS);
                    if (isDrawEnd) engine.DrawLine(endP, _axrect.Bottom - biz, endP, _axrect.Bottom - biz - tS);
                    if (isDrawLabel) RenderLabel(engine, titlePos, label.Name, new _Point(titlePos, _axrect.Bottom - biz - height + (height - nameSize.Height) / 2), 0, 0);
                    break;
                case Position.Bottom:
                    engine.DrawLine(startP, _axrect.Top + biz, endP, _axrect.Top + biz);
                    if (isDrawStart) engine.DrawLine(startP, _axrect.Top + biz, startP, _axrect.Top + biz + tS);
                    if (isDrawEnd) engine.DrawLine(endP, _axrect.Top + biz, endP, _axrect.Top + biz + tS);
                    if (isDrawLabel) RenderLabel(engine, titlePos, label.Name, new _Point(titlePos, _axrect.Top + biz + (height - nameSize.Height) / 2), 0, 0);
                    break;
                case Position.Auto:
                    if (ax.AxisType == AxisType.Y || this.ChartType == C1.Chart.ChartType.Bar)
                    {
                        goto case Position.Left;
                    }
                    else
                    {
                        goto case Position.Bottom;
                    }
                case Position.None:
                default:
                    break;
            }
        }

        /// <summary>
        /// Only a radar chart's X axis in polar mode counts. Its limits then default to 0..360 when
        /// none are set.
        /// </summary>
        bool IsPolar()
        {
            return _axis.AxisType == AxisType.X && _axis.Chart is IRadarChart && ((IRadarChart)_axis.Chart).IsPolar;
        }
        /// <summary>
        /// Replaces the linear and log mapping with caller functions that take the value, start
        /// pixel and end pixel. The next Layout switches Convert to the wrapper, and ConvertBack
        /// uses the inverse immediately.
        /// </summary>
        internal void SetCustomConversion(Func<double, double, double, double> convert, Func<double, double, double, double> convertBack)
        {
            _customConvert = convert;
            _customConvertBack = convertBack;
        }
        /// <summary>
        /// Positions of the category labels: their indices when no explicit positions exist,
        /// otherwise the internal _values list itself. The radar code uses it to find the polygon
        /// corners.
        /// </summary>
        internal List<double>GetValues()
        {
                if (_values.Count == 0 && _lbls.Count > 0)
                {
                    List<double> vals = new List<double>();
                    for (int i = 0; i < _lbls.Count; i++) vals.Add(i);
                    return vals;
                }
            else return _values;
        }

        /// <summary>
        /// Draws an axis of a radar chart. The Y axis draws rings (circles in polar mode, polygons
        /// through the category angles otherwise) and labels along the starting spoke. The X axis
        /// draws spokes from the centre, ticks beyond the radius and labels outside it. Only
        /// category labels or generated values are used here, not custom or grouped labels.
        /// </summary>
        public void RenderPolar(IRenderEngine engine, IRadarChart radarChart)
        {
            if (_axis.Position == Position.None) return;

            double angle = _actualAngle;
            if (angle > 90) angle = 90;
            else if (angle < -90) angle = -90;

            bool isVert = IsVertical();
            bool isNear = IsNear();

            double min = _axis.GetMin();
            double max = _axis.GetMax();
            double range = max - min;

            _Style st = ((IStyleProvider)_axis).GetStyle(null);

            double r = radarChart.Radius;
            _Point c = radarChart.Center;
            bool polar = radarChart.IsPolar;

            if (!double.IsNaN(range))
            {
                // Custom Major Units
                double mu = CalcMajorUnit();
                if (mu == 0) mu = NiceTickNumber(range) * .1;
                int len = (int)(System.Math.Floor(range / mu) + 1);
                List<double> vals = new List<double>();
                List<string> lbls = new List<string>();

                _rects.Clear();

                // Same start rule as Render: the first multiple of the unit not below min.
                double start = System.Math.Floor(min / mu) * mu;
                if (start < min) start += mu;

                bool animateCustom = false;
                if (_lbls != null && _lbls.Count > 0)
                {
                    lbls = _lbls;
                    if (_values.Count == 0)
                    {
                        animateCustom = true;
                        for (int i = 0; i < lbls.Count; i++) vals.Add(i);
                    }
                    else vals = _values;
                }
                else if (isTime)
                    CreateTimeLabels(start, len, vals, lbls);
                else if (double.IsNaN(_axis.LogBase))
                    CreateLabels(start, len, mu, vals, lbls);
                else
                    CreateLogLabels(_actualMin, _actualMax, _axis.MajorUnit, vals, lbls, true);
                len = System.Math.Min(vals.Count, lbls.Count);

                double tickLength = _axis.TickLength;
                double k = 1;
                TickMark tm = _axis.MajorTickMarks;
                if (tm == TickMark.Outside)
                    k = 1;
                else if (tm == TickMark.Inside)
                    k = -1;
                else if (tm == TickMark.Cross)
                    k = 0;
                double tlow = 0.5 * (k - 1) * tickLength;
                double thigh = 0.5 * (1 + k) * tickLength;

                int align = GetLabelAlign(isVert);

                _Style majorGridStyle = ((IStyleProvider)_axis).GetStyle("MajorGrid");

                _Style stc = st;
                engine.SetFill(st.Stroke);
                engine.SetFont(st.Font);
                for (int i = 0; i < len; i++)
                {
                    double val = vals[i];
                    string lbl = lbls[i];
                    bool doLabels = _axis.Labels && lbl != null;
                    if (doLabels && animateCustom && _axis.MajorUnit > 0)
                    {
                        if (i % _axis.MajorUnit != 0)
                            doLabels = false;
                    }
                    if (!(val >= min && val <= max)) continue;
                    bool doGrid = _axis.MajorGrid;
                    if (isVert)
                    {
                        double p = Convert(val);
                        // The ring radius is the vertical distance between the centre and the
                        // converted position.
                        double p1 = radarChart.Center.Y - p;
                        if (doGrid)
                        {
                            engine.SetStroke(majorGridStyle.Stroke);
                            engine.SetStrokeThickness(majorGridStyle.StrokeThickness);
                            engine.SetStrokePattern(majorGridStyle.StrokePattern);
                            engine.SetFill(null);
                            if (polar)
                            {
                                if (p1 > 0) engine.DrawEllipse(radarChart.Center.X, radarChart.Center.Y, p1, p1);
                            }
                            //cyclic
                            else
                            {
                                List<double> list = radarChart.AxisX.GetValues();
                                if (list != null && list.Count > 1)
                                {
                                    // Each category corner is joined to the previous one. Index 0
                                    // wraps to the last corner, so the polygon closes.
                                    for (int k1 = 0; k1 < list.Count; k1++)
                                    {
                                        double angle1 = GetAngle(radarChart,list[(k1 == 0) ? list.Count - 1 : k1 - 1]);
                                        double angle2 = GetAngle(radarChart, list[k1]);
                                        engine.DrawLine(p1 * Math.Cos(angle1) + c.X, p1 * Math.Sin(angle1) + c.Y, p1 * Math.Cos(angle2) + c.X, p1 * Math.Sin(angle2) + c.Y);
                                    }
                                }
                            }
                        }

                        engine.SetStrokePattern(null);
                        engine.SetStroke(stc.Stroke);
                        engine.SetStrokeThickness(stc.StrokeThickness);
                        // The start angle in degrees becomes radians minus 90°, so a start angle
                        // of 0 points straight up on a screen whose Y grows downward.
                        double startAngle = radarChart.StartAngle * Math.PI / 180 - Math.PI / 2;

                        double pax = p1 * System.Math.Cos(startAngle) + c.X;
                        double pay = p1 * System.Math.Sin(startAngle) + c.Y;
                        if (isNear)
                        {
                            if (tm != TickMark.None)
                            {
                                // The tick runs perpendicular to the spoke, along (-sin, cos), at
                                // the ring's point on the spoke.
                                engine.DrawLine(pax - tlow * Math.Sin(startAngle), pay + tlow * Math.Cos(startAngle), pax - thigh * Math.Sin(startAngle), pay + thigh * Math.Cos(startAngle));
                            }
                            if (doLabels)
                            {
                                engine.SetFill(st.Stroke);
                                // The label's X comes from the spoke point, while its Y is the
                                // converted position.
                                _Point pt = new _Point(pax - thigh - _TICK_LABEL_DISTANCE , p);
                                if (angle > 0)
                                {
                                    if (angle == 90)
                                    {
                                        pt.X += _TICK_LABEL_DISTANCE;
                                        RenderUtils.RenderRotatedText(engine, lbl, pt, 1, 2, pt, angle);
                                    }
                                    else RenderUtils.RenderRotatedText(engine, lbl, pt, 2, 1, pt, angle);
                                }
                                else if (angle < 0)
                                {
                                    if (angle == -90)
                                    {
                                        pt.X += _TICK_LABEL_DISTANCE;
                                        RenderUtils.RenderRotatedText(engine, lbl, pt, 1, 0, pt, angle);
                                    }
                                    else RenderUtils.RenderRotatedText(engine, lbl, pt, 2, 1, pt, angle);
                                }
                                else RenderLabel(engine, val, lbl, pt, 2, align);
                            }
                        }

                        // tick and major marks inside axis area
                        else
                        {
                            if (tm != TickMark.None)
                                engine.DrawLine(_axrect.Left + tlow, p, _axrect.Left + thigh, p);
                            if (doLabels)
                            {
                                engine.SetFill(st.Stroke);
                                _Point pt = new _Point(_axrect.Left + thigh + _TICK_LABEL_DISTANCE, p);
                                if (angle > 0)
                                {
                                    if (angle == 90)
                                        RenderUtils.RenderRotatedText(engine, lbl, pt, 1, 0, pt, angle);
                                    else RenderUtils.RenderRotatedText(engine, lbl, pt, 0, 1, pt, angle);
                                }
                                else if (angle < 0)
                                {
                                    if (angle == -90)
                                        RenderUtils.RenderRotatedText(engine, lbl, pt, 1, 2, pt, angle);
                                    else RenderUtils.RenderRotatedText(engine, lbl, pt, 0, 1, pt, angle);
                                }
                                else RenderLabel(engine, val, lbl, pt, 0, align);
                            }
                        }
                    }
                    else
                    {
                        double labelAngle = GetAngle(radarChart, val);
                        // X labels sit 4 px beyond the outer radius, along each category's angle.
                        double lr = r + _TICK_LABEL_DISTANCE ;
                        double cosA = Math.Cos(labelAngle);
                        double sinA = Math.Sin(labelAngle);
                        double gx = lr * cosA + c.X;
                        double gy = lr * sinA + c.Y;
 
                        double p = Convert(val);

                        // Only labels are dropped for an invalid position. The spoke and tick use
                        // the angle, not the position.
                        if (double.IsNaN(p) || double.IsInfinity(p)) doLabels = false;

                        // grid always goes across the plot area
                        if (doGrid)
                        {
                            double gxx = r * cosA + c.X;
                            double gyy = r * sinA + c.Y;
                            engine.SetStroke(majorGridStyle.Stroke);
                            engine.SetStrokeThickness(majorGridStyle.StrokeThickness);
                            engine.SetStrokePattern(majorGridStyle.StrokePattern);
                            engine.DrawLine(c.X, c.Y, gxx, gyy);
                        }

                        // tick and major tick marks outside axis area
                        engine.SetStrokePattern(null);
                        engine.SetStroke(stc.Stroke);
                        engine.SetStrokeThickness(stc.StrokeThickness);
                        if (tm != TickMark.None)
                        {
                            // Ticks extend radially from r + tlow to r + thigh, the same outside,
                            // inside and cross rule as on straight axes.
                            double ra = r + tlow;
                            double rb = r + thigh;
                            double gxa = ra * cosA + c.X;
                            double gya = ra * sinA + c.Y;
                            double gxb = rb * cosA + c.X;
                            double gyb = rb * sinA + c.Y;                        
                            engine.DrawLine(gxa,gya,gxb,gyb);
                        }
                        if (doLabels)
                        {
                            engine.SetFill(st.Stroke);
                            // The alignment is picked so the label grows away from the circle at
                            // its angle.
                            var al1 = GetPolarLabelAlign(labelAngle * 180 / System.Math.PI);
                            _Point pt = new _Point(gx, gy);
                            RenderLabel(engine, val, lbl, pt,(int)al1.X, (int)al1.Y);
                        }
                    }
                }
            }
            if (_axis.AxisLine)
            {
                engine.SetStroke(st.Stroke);
                engine.SetStrokeThickness(st.StrokeThickness);
                engine.SetStrokePattern(st.StrokePattern);
                engine.SetFill(null);
                if (isVert)
                {
                    // The Y axis line is the starting spoke from the centre to the outer radius.
                    double startAngle = radarChart.StartAngle * Math.PI / 180 - Math.PI / 2;
                    double ax = r * System.Math.Cos(startAngle) + c.X;
                    double ay = r * System.Math.Sin(startAngle) + c.Y;
                    engine.DrawLine(c.X, c.Y, ax,ay);
                }
                else
                {
                    if (polar) engine.DrawEllipse(c.X, c.Y, r, r);
                    //cyclic
                    else
                    {
                        List<double> list = radarChart.AxisX.GetValues();
                        if (list != null && list.Count > 1)
                        {
                            for (int k1 = 0; k1 < list.Count; k1++)
                            {
                                double angle1 = GetAngle(radarChart, list[(k1 == 0) ? list.Count - 1 : k1 - 1]);
                                double angle2 = GetAngle(radarChart, list[k1]);
                                // Corners whose angle cannot be computed are left unjoined.
                                if (!double.IsNaN(angle1) && (!double.IsNaN(angle2)))
                                    engine.DrawLine(r * Math.Cos(angle1) + c.X, r * Math.Sin(angle1) + c.Y, r * Math.Cos(angle2) + c.X, r * Math.Sin(angle2) + c.Y);
                            }
                        }
                    }
                }
            }
        }

        private double GetAngle(IRadarChart radarChart,double val)
        {
            return radarChart.ConvertAngle(val);
        }

        /// <summary>
        /// Normalises the angle to -180..180 and returns the horizontal alignment in X and the
        /// vertical one in Y. The right half (|a| &lt; 90) gives 0, the left half gives 2, and
        /// exactly ±90 gives 1. Vertically, -90 (top) gives 2, 90 (bottom) gives 0, and other
        /// angles give 1. For example, 30° gives (0, 1).
        /// </summary>
        _Point GetPolarLabelAlign(double angle)
        {
            if (angle < -180) angle += 360;
            else if (angle > 180) angle -= 360;
            _Point point = new _Point();
            if (angle == -90) point.Y = 2;
            else if (angle == 90) point.Y = 0;
            else point.Y = 1;
            if (Math.Abs(angle) < 90) point.X = -1;
            else if (Math.Abs(angle) > 90) point.X = 1;
            point.X += 1;
            return point;
        }
        /// <summary>
        /// Draws a rotated horizontal-axis label and reports whether it was drawn. Show always
        /// draws. Auto draws only when a box of the label's height + 2 by its width, anchored at
        /// the point, touches no earlier label. Any other OverlappingLabels value draws nothing and
        /// returns false. A drawn label's box joins _rects for later tests.
        /// </summary>
        bool DrawRotatedLabel(IRenderEngine engine, string s, _Point lpt, double angle, bool isNear)
        {
            _Size sz = engine.MeasureString(s);
            _Rect r = new _Rect(lpt.X, lpt.Y, sz.Height + 2, sz.Width);
            bool b = _axis.OverlappingLabels == OverlappingLabels.Show || (_axis.OverlappingLabels == OverlappingLabels.Auto && TestIntersection(r));
            if (b)
            {
                _rects.Add(r);
                // Slanted labels move away from the axis by half their height times |sin|, so the
                // corner nearest the axis clears the ticks. At ±90 the text already runs straight
                // out.
                if (angle != 90 && angle != -90)
                {
                    if (isNear)
                        lpt.Y += 0.5 * sz.Height * Math.Abs(Math.Sin(angle * Math.PI / 180));
                    else
                        lpt.Y -= 0.5 * sz.Height * Math.Abs(Math.Sin(angle * Math.PI / 180));
                }
                int align = isNear ? 2 : 0;
                if (angle > 0)
                    RenderUtils.RenderRotatedText(engine, s, lpt, align, 1, lpt, angle);
                else if (angle < 0)
                    RenderUtils.RenderRotatedText(engine, s, lpt, 2 - align, 1, lpt, angle);
            }
            return b;
        }

        /// <summary>
        /// Returns 0, 1 or 2 for the label alignment across the axis direction, centred by default.
        /// Top and Bottom affect only vertical axes, and Left and Right only horizontal ones. Other
        /// combinations stay centred.
        /// </summary>
        int GetLabelAlign(bool isVert)
        {
            int align = 1;
            switch (_axis.LabelAlignment)
            {
                case AxisLabelAlignment.Top:
                    if (isVert) align = 0;
                    break;
                case AxisLabelAlignment.Bottom:
                    if (isVert) align = 2;
                    break;
                case AxisLabelAlignment.Left:
                    if (!isVert) align = 0;
                    break;
                case AxisLabelAlignment.Right:
                    if (!isVert) align = 2;
                    break;
            }
            return align;
        }

        string SuperDigits(double value)
        {
            return SuperDigits(value.ToString());
        }

        /// <summary>
        /// Replaces each digit with its superscript character and '.' with a middle dot. Other
        /// characters such as '-' are kept, so "-2.5" becomes "-²·⁵".
        /// </summary>
        private string SuperDigits(string str)
        {

            char[] a = new[] { '⁰', '¹', '²', '³', '⁴', '⁵', '⁶', '⁷', '⁸', '⁹' };
            var sb = new StringBuilder(str);
            for (int i = 0; i < sb.Length; i++)
            {
                sb[i] = char.IsDigit(sb[i]) ? a[sb[i] - '0'] : sb[i] == '.' ? '·' : sb[i];
            }
            return sb.ToString();
        }

        /// <summary>
        /// Formats a log-axis value as a power expression. It returns an empty string for a NaN
        /// base or one below 1. For a whole base above 2 with a major unit set, it divides out the
        /// base while the value divides evenly: 300 in base 10 gives " 3 * 10 ²". Otherwise it
        /// prints the base and the rounded exponent: 8 in base 2 gives "2 ³".
        /// </summary>
        private string expFormat(double value)
        {
            var valueParam = value;
            var logbase = _axis.LogBase;
            var remainder = value % logbase;

            if (double.IsNaN(logbase) || logbase < 1)
                return "";
            else if (_axis.LogBase == Math.Truncate((double)_axis.LogBase) && _axis.LogBase > 2 && (!double.IsNaN(_axis.MajorUnit)))
            {
                int n = 0;
                while (value % logbase == 0)
                {
                    value /= logbase;
                    n++;
                }

                return $" {value} * {logbase} {SuperDigits(n)}";
            }
            else
                return $"{_axis.LogBase} {SuperDigits(System.Math.Round(System.Math.Log(value, _axis.LogBase)))}";
        }

        /// <summary>
        /// Turns an axis value into label text. Date axes convert from OADate with the axis format
        /// or the default date format. Natural-log axes print "e" with a superscript exponent. The
        /// "exp" format on log axes uses the power form. Formats starting with X, x or D are
        /// integer-only, so the value is rounded to int first. Any formatting exception falls back
        /// to the default ToString.
        /// </summary>
        internal string FormatValue(double value)
        {
            try
            {
                if (isTime)
                {
                    string fmt = string.IsNullOrEmpty(_axis.Format) ? _defFmtTime : _axis.Format;
                    var dt = DataUtils.FromOADate(value);
                    return dt.ToString(fmt);
                }
                else
                {
                    string fmt = _axis.Format;
                    if (string.IsNullOrEmpty(fmt) || (_axis.LogBase == System.Math.E))
                    {
                        if (_axis.LogBase == System.Math.E)
                            return value > 0 ? "e " + SuperDigits(System.Math.Round(System.Math.Log(value))) : "";
                        else
                            return value.ToString();
                    }
                    else
                    {
                        if (_axis.LogBase > 1 && fmt == "exp")
                        {
                            return value > 0 ? expFormat(value) : "";
                        }
                        else
                        { //612858
                            string fmtTrim = fmt.Trim();
                            if (fmtTrim.StartsWith("X") || fmtTrim.StartsWith("x") || fmtTrim.StartsWith("D")) // integer format
                                return ((int)Math.Round(value)).ToString(fmt);
                            else
                                return value.ToString(fmt);
                        }
                    }
                }
            }
            catch (Exception)
            {
                return value.ToString();
            }
        }

        /// <summary>
        /// Rebuilds the mapping pixel = val0 + k·value, using ln(value) on log axes. For an X axis
        /// with Left 50, Width 400 and limits 0..100: k = 4 and val0 = 50, so 25 maps to 150. For a
        /// Y axis with Top 10, Height 300 and limits 0..100: k = -3 and val0 = 310, so 0 lands at
        /// the bottom.
        /// </summary>
        void UpdateConvert()
        {
            // if customized, use it:
            if (_customConvert != null)
            {
                _convertFunc = CustomConvertWrapper;
                return;
            }

            double min = _axis.GetMin();
            double max = _axis.GetMax();

            // if min equals max, what can we do?
            if (min == max)
            {
                // Equal limits would divide by zero. Every value then maps to pixel 0.
                val0 = 0;
                k = 0;
                _convertFunc = ConvertRegular;
                return;
            }

            // compute conversion factor and constant
            // coordinates x associated with positions t are computed with k*t + val0
            double x0 = _axrect.Left;
            double w0 = _axrect.Width;
            double y0 = _axrect.Top;
            double h0 = _axrect.Height;
            AxisType t0 = _axis.AxisType;

            // take logarithm into account, if any
            double logbase = _axis.LogBase;
            // A NaN or non-positive LogBase means a linear axis. Any positive base selects the log
            // mapping below, and the base itself cancels out of the ratio.
            if (double.IsNaN(logbase) || logbase <= 0)
            {
                // no log
                if (_axis.Reversed)
                {
                    // reversed
                    if (t0 == AxisType.Y)
                    {
                        // Reversed Y axes grow downward, so the minimum sits at the top edge.
                        k = h0 / (max - min);
                        val0 = y0 - min * h0 / (max - min);
                    }
                    else
                    {
                        // Reversed X axes put the minimum at the right edge.
                        k = -w0 / (max - min);
                        val0 = x0 + w0 + min * w0 / (max - min);
                    }
                }
                else
                {
                    // normal
                    if (t0 == AxisType.Y)
                    {
                        k = -h0 / (max - min);
                        val0 = y0 + h0 + min * h0 / (max - min);
                    }
                    else
                    {
                        k = w0 / (max - min);
                        val0 = x0 - min * w0 / (max - min);
                    }
                }

                _convertFunc = ConvertRegular;
            }
            else
            {
                // with log
                double logratio = System.Math.Log(max / min);
                if (_axis.Reversed)
                {
                    // reversed
                    if (t0 == AxisType.Y)
                    {
                        k = h0 / logratio;
                        val0 = y0 - k * System.Math.Log(min);
                    }
                    else
                    {
                        k = -w0 / logratio;
                        val0 = x0 + w0 - k * System.Math.Log(min);
                    }
                }
                else
                {
                    // normal
                    if (t0 == AxisType.Y)
                    {
                        k = -h0 / logratio;
                        val0 = y0 + h0 - k * System.Math.Log(min);
                    }
                    else
                    {
                        k = w0 / logratio;
                        val0 = x0 - k * System.Math.Log(min);
                    }
                }

                _convertFunc = ConvertLog;
            }
        }
        double ConvertRegular(double val)
        {
            return val0 + k * val;
        }
        double ConvertLog(double val)
        {
            // Values of 0 or less have no position on a log axis. The NaN result makes Render skip
            // their grid line and label.
            if (val <= 0)
                return double.NaN;
            else
                return val0 + k * System.Math.Log(val);
        }
        /// <summary>
        /// The custom function maps between the rectangle's start and end edges. Reversal mirrors
        /// its result inside the rectangle: end - (p - start).
        /// </summary>
        double CustomConvertWrapper(double val)
        {
            if (_axis.AxisType == AxisType.X)
            {
                if (_axis.Reversed)
                    return _axrect.Right - (_customConvert(val, _axrect.Left, _axrect.Right) - _axrect.Left);
                else
                    return _customConvert(val, _axrect.Left, _axrect.Right);
            }
            else
            {
                if (_axis.Reversed)
                    return _axrect.Bottom - (_customConvert(val, _axrect.Top, _axrect.Bottom) - _axrect.Top);
                else
                    return _customConvert(val, _axrect.Top, _axrect.Bottom);
            }
        }

        public double Convert(double val)
        {
            return _convertFunc(val);
        }

        double val0;
        double k;
        Func<double, double> _convertFunc;
        Func<double, double, double, double> _customConvert;

        /// <summary>
        /// Inverts Convert for a pixel, using the current rectangle and the non-animated limits. It
        /// returns 0 when the limits are equal. For example, an X axis with Left 50, Width 400 and
        /// limits 0..100 maps pixel 150 back to 25. Log axes interpolate in log space, so the
        /// middle of 1..100 gives 10.
        /// </summary>
        public double ConvertBack(double val)
        {
            if (_actualMax == _actualMin) return 0;
            // axis params
            double x0 = _axrect.Left;
            double w0 = _axrect.Width;
            double y0 = _axrect.Top;
            double h0 = _axrect.Height;
            double dlt = _actualMax - _actualMin;
            double logbase = _axis.LogBase;

            AxisType t0 = _axis.AxisType;

            // direction of coordinates
            if (_customConvertBack != null)
            {
                // Reversal is undone by mirroring the pixel before the custom inverse, matching
                // the mirror CustomConvertWrapper applies.
                double start = _axis.AxisType == AxisType.X ? _axrect.Left : _axrect.Top;
                double end = start + (_axis.AxisType == AxisType.X ? _axrect.Width : _axrect.Height);
                if (_axis.Reversed)
                    val = end - (val - start);
                return _customConvertBack(val, start, end);
            }
            else if (double.IsNaN(logbase))
            {
                // not a log axis:
                if (_axis.Reversed)
                {
                    if (t0 == AxisType.Y)
                        return _actualMin + ((val - y0) * dlt) / h0;
                    else
                        return _actualMin + ((x0 + w0 - val) * dlt) / w0;
                }
                else
                {
                    if (t0 == AxisType.Y)
                        return _actualMax - ((val - y0) * dlt) / h0;
                    else
                        return _actualMin + ((val - x0) * dlt) / w0;
                }
            }
            else
            {
                double vlog = 0;
                if (_axis.Reversed)
                {
                    if (t0 == AxisType.Y)
                        vlog = (val - y0) / h0;
                    else
                        vlog = 1 - (val - x0) / w0;
                }
                else
                {
                    if (t0 == AxisType.Y)
                        vlog = 1 - (val - y0) / h0;
                    else
                        vlog = (val - x0) / w0;
                }

                // a log axis:
                return System.Math.Pow(logbase, (System.Math.Log(_actualMin) + (System.Math.Log(_actualMax) - System.Math.Log(_actualMin)) * vlog) / System.Math.Log(logbase));
            }
        }

        Func<double, double, double, double> _customConvertBack;

        /// <summary>
        /// Records the previous limits as the animation start, sets the date and number flags,
        /// computes the effective limits from the axis settings or the data, and reloads the label
        /// lists. The axis CustomLabels, when present, replace the label and value lists passed in.
        /// </summary>
        public void UpdateActualLimits(DataType? dataType, double dataMin, double dataMax, List<string> labels = null, List<double> values = null)
        {
            _oldMin = _axis.GetMin();
            _oldMax = _axis.GetMax();
            isTime = dataType == DataType.Date;
            isNumeric = dataType == DataType.Number;
            // limits:
            double min = _axis.Min;
            double max = _axis.Max;
            if (IsPolar())
            {
                // A polar X axis is an angle axis, so it defaults to 0..360 instead of the data
                // range.
                _actualMin = DataUtils.IsValid(min) ? min : 0;
                _actualMax = DataUtils.IsValid(max) ? max : 360;
            }
            else
            {
                _actualMin = DataUtils.IsValid(min) ? min : dataMin;
                _actualMax = DataUtils.IsValid(max) ? max : dataMax;
            }
            // A single value gets a one-unit span centred on it, so a range of 7..7 becomes
            // 6.5..7.5 and the conversion never divides by zero.
            if (_actualMin == _actualMax)
            {
                _actualMin -= 0.5;
                _actualMax += 0.5;
            }

            double logbase = _axis.LogBase;
            // Log axes need a positive range. A minimum of 0 or less becomes 1, and a maximum
            // below it becomes min + 1.
            if (logbase > 0)
            {
                double log = System.Math.Log(logbase);
                if (_actualMin <= 0)
                {
                    _actualMin = 1;
                }
                if (_actualMax < _actualMin)
                {
                    _actualMax = _actualMin + 1;
                }
            }

            if (isTime)
            {
                // datetime format
               _defFmtTime = TimeUtils.GetTimeDefaultFormat(_actualMax, _actualMin);
            }

            // labels:
            var labelAxis = _axis.CustomLabels;
            if (labelAxis != null)
            {
                _lbls.Clear();
                _values.Clear();
                foreach (var kvp in labelAxis)
                {
                    _lbls.Add(kvp.Value);
                    _values.Add(kvp.Key);
                }
            }
            else
            {
                _lbls.Clear();
                if (labels != null) _lbls.AddRange(labels);
                _values.Clear();
                if (values != null) _values.AddRange(values);
            }
        }

        /// <summary>
        /// When LabelMax or LabelMin is set, puts the exact limits in front of the generated values
        /// so they also get ticks and labels. The maximum is inserted first and the minimum then in
        /// front of it. For example, [0, 20, 40] with limits -5..45 becomes [-5, 45, 0, 20, 40].
        /// The flags tell CreateMinors how many entries to skip.
        /// </summary>
        void AddMinMaxLabels(List<double> vals, List<string> lbls)
        {
            // Minor-tick generation passes no label list, so no limit entries are added in that
            // case.
            if (lbls == null)
                return;
            addedMinLabel = addedMaxLabel = false;
            int last = vals.Count - 1;
            if (_axis.LabelMax && (vals.Count == 0 || _actualMax != vals[last]))
            {
                vals.Insert(0, _actualMax);
                lbls.Insert(0, FormatValue(_actualMax));
                addedMaxLabel = true;
            }
            if (_axis.LabelMin && (vals.Count == 0 || _actualMin != vals[0]))
            {
                vals.Insert(0, _actualMin);
                lbls.Insert(0, FormatValue(_actualMin));
                addedMinLabel = true;
            }
        }

        /// <summary>
        /// Builds evenly spaced major values and their texts, then adds the limit entries.
        /// </summary>
        void CreateLabels(double start, int len, double delta, List<double> vals, List<string> lbls)
        {
            for (int i = 0; i < len; i++)
            {
                // Rounding to 14 decimals removes floating drift, so 0.1 × 3 becomes 0.3 instead
                // of 0.30000000000000004 and formats cleanly.
                double v = System.Math.Round(start + delta * i, 14);
                string lbl = FormatValue(v);
                vals.Add(v);
                lbls.Add(lbl);
            }
            AddMinMaxLabels(vals, lbls);
        }

        /// <summary>
        /// Truncates to the date and returns the start of the unit containing it, moved delta
        /// units. unit receives the day, month, quarter, week index or year. For example, Quarter
        /// on 20 May gives unit 2 and, for delta 0, 1 April. Weeks count in 7-day blocks from 1
        /// January, so 10 January starts the block beginning 8 January.
        /// </summary>
        DateTime GetTimeUnit(TimeUnits mtu, DateTime dt, int delta, ref int unit)
        {
            DateTime newDt = new DateTime(dt.Year, dt.Month, dt.Day);

            unit = 0;
            switch (mtu)
            {
                case TimeUnits.Day:
                    newDt = newDt.AddDays(delta);
                    unit = dt.Day;
                    break;
                case TimeUnits.Month:
                    newDt = newDt.AddDays(1 - newDt.Day).AddMonths(delta);
                    unit = dt.Month;
                    break;
                case TimeUnits.Quarter:
                    unit = (newDt.Month + 2) / 3;
                    newDt = newDt.AddDays(1 - newDt.DayOfYear).AddMonths((unit - 1 + delta) * 3);
                    break;
                case TimeUnits.Week:
                    unit = (newDt.DayOfYear + 6) / 7;
                    newDt = newDt.AddDays(1 - newDt.DayOfYear).AddDays((unit - 1 + delta) * 7);
                    break;
                case TimeUnits.Year:
                    newDt = newDt.AddDays(1 - newDt.DayOfYear).AddYears(delta);
                    unit = dt.Year;
                    break;
            }

            return newDt;
        }

        /// <summary>
        /// Lists the boundaries of the chosen time unit from the start date to the end of the last
        /// day, stepping by the major unit rounded to whole units.
        /// </summary>
        void CreateTimeValues(TimeUnits mtu, DateTime startDate, DateTime endDate, double majorUnit, List<DateTime> dates)
        {
            int unit = 0;

            startDate = new DateTime(startDate.Year, startDate.Month, startDate.Day);
            // The end date is moved to 23:59:59, so a boundary on the last day is still included.
            endDate = new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59);

            DateTime dt = GetTimeUnit(mtu, startDate, 0, ref unit);

            // to ensure we are beyond start date
            if (dt < startDate) 
                dt = GetTimeUnit(mtu, dt, 1, ref unit);

            while (dt <= endDate)
            {
                dates.Add(dt);
                dt = GetTimeUnit(mtu, dt, (int)System.Math.Round(majorUnit), ref unit);
            }
        }

        /// <summary>
        /// Builds date ticks. A fixed unit with a positive major unit steps through calendar
        /// boundaries. Otherwise a span is chosen from at most 12 labels: whole years when it is a
        /// year or more, whole months when it is 30 days or more, and otherwise fixed tick steps
        /// aligned near the minimum. The limit entries are added in every case.
        /// </summary>
        void CreateTimeLabels(double start, int len, List<double> vals, List<string> lbls)
        {
            double min = _actualMin;
            double max = _actualMax;
            DateTime dmin = DataUtils.FromOADate(_actualMin);
            DateTime dmax = DataUtils.FromOADate(_actualMax);

            var format = _axis.Format;
            double anno = GetAnnoNumber(_axis.AxisType == AxisType.Y);
            if (anno > 12) anno = 12; // for time chart
            double timeDelta = (_actualMax - _actualMin) / anno;
            TimeSpan span = TimeSpan.FromDays(timeDelta);
            // A missing, NaN or non-positive major unit means the span is picked automatically
            // from the axis length.
            bool automaticUnits = double.IsNaN(_axis.MajorUnit) || _axis.MajorUnit <= 0;

            if (!automaticUnits && _axis.TimeUnit != TimeUnits.None)
            {
                List<DateTime> dates = new List<DateTime>();
                List<string> lables = new List<string>();
                CreateTimeValues(_axis.TimeUnit, dmin, dmax, (double)_axis.MajorUnit, dates);
                foreach (DateTime dt in dates)
                {
                    double ddt = DataUtils.ToOADate(dt);
                    vals.Add(ddt);
                    lbls.Add(FormatValue(ddt));
                }
                AddMinMaxLabels(vals, lbls);
            }
            else 
            {
                // With automatic units, TimeUtils picks a rounded span near range / labels.
                // Otherwise the major unit is taken as a number of days.
                TimeSpan ts = automaticUnits ? TimeUtils.NiceTimeSpan(span, format) : TimeSpan.FromDays(_axis.MajorUnit);
                if (string.IsNullOrEmpty(format))
                    format = _defFmtTime;
                long bix = ts.Ticks;
             
                // round min and max to nice numbers: 280970 - do not change actual limits!

                double rmin = TimeUtils.RoundTime(min, ts.TotalDays, false);
                if (!double.IsNaN(rmin))
                {
                    min = rmin;
                }
                double rmax = TimeUtils.RoundTime(max, ts.TotalDays, true);
                if (!double.IsNaN(rmax))
                {
                    max = rmax;
                }
                DateTime firstDate = DataUtils.FromOADate(min);
                DateTime lastDate = DataUtils.FromOADate(max);

                // Trying to get a "nice" tickmarks. For example, we have 1 year but it split by 1.5 years tickmarks
                // and we get: 4 Jul 2010 --- 4 Jan 2011 --- 4 Jul 2011 --- 4 Jan 2012. So we trying to correct first
                // tickmark using more readable dates, e.g. 1 Jan 2010.

                if (ts.TotalDays >= 365 && automaticUnits)
                {
                    firstDate = new DateTime(dmin.Year, 1, 1);
                    if (firstDate < dmin)
                        firstDate = firstDate.AddYears(1);

                    // For example, a span of 730 days gives a step of 2 years from the first 1
                    // January on or after the minimum.
                    int step = (int)(ts.TotalDays / 365);
                    for (DateTime dt = firstDate; dt <= dmax; dt = dt.AddYears(step))
                    {
                        double dtDouble = DataUtils.ToOADate(dt);
                        vals.Add(dtDouble);
                        lbls.Add(FormatValue(dtDouble));
                    }
                }
                else if (ts.TotalDays >= 30 && automaticUnits)
                {
                    firstDate = new DateTime(dmin.Year, dmin.Month, 1);
                    if (firstDate < dmin)
                        firstDate = firstDate.AddMonths(1);

                    // For example, a span of 91 days gives a step of 3 months from the first month
                    // start on or after the minimum.
                    int step = (int)(ts.TotalDays / 30);
                    for (DateTime dt = firstDate; dt <= dmax; dt = dt.AddMonths(step))
                    {
                        double dtDouble = DataUtils.ToOADate(dt);
                        vals.Add(dtDouble);
                        lbls.Add(FormatValue(dtDouble));
                    }
                }
                else
                {
                    // The jump forward is a whole number of spans toward the minimum, so ticks
                    // stay on the rounded grid from firstDate instead of restarting at an odd
                    // time.
                    long iter = bix;
                    DateTime curTime = firstDate;
                    long diff = (dmin - curTime).Ticks;
                    if (diff > iter)
                    {
                        curTime = curTime.AddTicks((long)Math.Floor((double)(diff / iter)) * iter);
                    }
                    while (curTime <= dmax)
                    {
                        if (curTime >= dmin)
                        {
                            double ddd = DataUtils.ToOADate(curTime);
                            vals.Add(ddd);
                            lbls.Add(FormatValue(ddd));
                        }
                        curTime = curTime.AddTicks(bix);
                    }
                }
                AddMinMaxLabels(vals, lbls);
            }
        }

        /// <summary>
        /// Builds log-axis values for each power of the base from floor(log min) to ceil(log max).
        /// Within each power, it takes base^n × (1 + i·delta) while i·delta &lt; base - 1. Without
        /// a unit, labels are the powers only: 1, 10, 100 and 1000 for 1..1000 in base 10. For
        /// minors without a unit, delta 1 gives 1 to 9 times each power.
        /// </summary>
        void CreateLogLabels(double min, double max, double unit, List<double> vals, List<string> lbls, bool isLabels)
        {
            double logbase = (double)_axis.LogBase;
            double l = System.Math.Log(logbase);
            double first = System.Math.Floor(System.Math.Log(min) / l);
            double last = System.Math.Ceiling(System.Math.Log(max) / l);

            bool majorStrategy = true; 
            double delta = logbase;
            if (unit > 0)
            {
                majorStrategy = false;
                delta = unit;
            }
            // Estimated value count. When it exceeds what fits along the axis, every skip-th value
            // is used: an estimate of 40 with room for 10 gives a skip of 5.
            double anno = (last - first + 1) * logbase / delta;
            if (delta > logbase)
                delta = logbase;
            // Non-integer bases use delta equal to the base, which yields only the powers
            // themselves.
            if (System.Math.Truncate(logbase) != logbase)
            {
                majorStrategy = false;
                delta = logbase;
            }

            int skip = 1;
            if (isLabels)
            {
                double maxAnno = GetAnnoNumber(IsVertical(), false);
                if (anno > maxAnno)
                    skip = (int)(System.Math.Floor(anno / maxAnno + 1));
            }
            else if (majorStrategy)
            {
                delta = 1;
            }
            else if (System.Math.Truncate(logbase) == logbase)
            {
                // With an integer base, a unit above 1 is read as subdivisions per step, so a unit
                // of 4 gives delta 0.25.
                if (unit > 1)
                    delta = 1 / (double)unit;
                else
                    delta = unit;

            }

            bool first_label = true;
            for (double l1 = first; l1 <= last; l1++)
            {
                double v = System.Math.Pow(logbase, l1);
                for (int i = 0; i * delta < logbase - 1; i += skip)
                {
                    double vv = v * (1 + i * delta);

                    if (vv >= min && vv <= max)
                    {
                        if (first_label)
                        {
                            first_label = false;
                            vals.Insert(0, vv);
                            if (lbls != null)
                                lbls.Insert(0, FormatValue(vv));
                        }
                        else
                        {
                            vals.Add(vv);
                            if (lbls != null)
                                lbls.Add(FormatValue(vv));
                        }
                    }
                }
            }
            AddMinMaxLabels(vals, lbls);
        }

        /// <summary>
        /// Collects minor tick positions and hands them to RenderMinors. It skips any inserted
        /// limit entries, takes the major spacing from MajorUnit or the first two values, and
        /// defaults the minor step to half of it. Date axes with a fixed unit use midpoints between
        /// majors, or unit boundaries from MinorUnit. Other axes step out from the first major in
        /// both directions and skip positions equal to a major.
        /// </summary>
        void CreateMinors(IRenderEngine engine, List<double> vals, bool isVert, bool isNear, bool isCategory)
        {
            int start = (addedMinLabel ? 1 : 0) + (addedMaxLabel ? 1 : 0);
            if (vals != null && vals.Count > start)
            {
                double mu = _axis.MajorUnit;
                double dv = 0;
                if ((double.IsNaN(mu) || mu <= 0) && vals.Count > start)
                {
                    if (start + 1 < vals.Count)
                        dv = vals[start + 1] - vals[start];
                }
                else if (!double.IsNaN(mu))
                    dv = (double)mu;

                double minor = double.IsNaN(_axis.MinorUnit) || _axis.MinorUnit <= 0 ? dv * .5 : _axis.MinorUnit;
                // A zero step would make the loops below endless, so nothing is drawn.
                if (minor == 0)
                    return;
                List<double> ticks = new List<double>();
                // Process date data with auto units
                if (isTime && !double.IsNaN(_axis.MajorUnit) && _axis.MajorUnit > 0 && _axis.TimeUnit != TimeUnits.None)
                {
                    if (double.IsNaN(_axis.MinorUnit) || _axis.MinorUnit <= 0)
                    {
                        // to fix incorrect date value we start from the lowest one
                        if (start + 1 >= vals.Count)
                            return;
                        // The midpoint spacing is also used before the first major, added only
                        // when that position lies inside the limits.
                        var tmp = (vals[start + 1] - vals[start]) / 2;
                        if (((vals[start] - tmp) > _actualMin))
                            ticks.Add(vals[start] - tmp);

                        start++;

                        while (start < vals.Count)
                        {
                            tmp = (vals[start] + vals[start - 1]) / 2;
                            ticks.Add(tmp);
                            start++;
                        }

                        // The tick after the last major mirrors the last midpoint across it, added
                        // when it is below the maximum.
                        tmp = vals[start - 1] - tmp + vals[start - 1];
                        if (tmp < _actualMax)
                            ticks.Add(tmp);
                    }
                    else if (_axis.MinorUnit < _axis.MajorUnit && _axis.MinorUnit == (int)_axis.MinorUnit)
                    {
                        
                        var startTime = DataUtils.FromOADate(_actualMin);
                        var lastTime = DataUtils.FromOADate(_actualMax);

                        var dates = new List<DateTime>();

                        CreateTimeValues(_axis.TimeUnit, startTime, lastTime, (double)_axis.MinorUnit, dates);

                        foreach (var dt in dates)
                        {
                            double dtx = DataUtils.ToOADate(dt);
                            if (!vals.Contains(dtx))
                                ticks.Add(dtx);
                        }
                    }

                    RenderMinors(engine, ticks, isVert, isNear);
                }
                else
                {
                    // For majors 0, 20, 40 with limits -5..45 and a minor step of 10: stepping
                    // down from 0 finds nothing inside, and stepping up gives 10 and 30, while 20
                    // and 40 are dropped as majors.
                    double A = double.NaN;
                    if (vals.Count > start)
                        A = vals[start];
                    else if (double.IsNaN(mu))
                        A = System.Math.Floor(_actualMin / minor) * minor;
                    else
                        A = System.Math.Floor(_actualMin / mu) * mu;
                    for (double r = A; r > _actualMin && ticks.Count < MAX_MINOR; r -= minor)
                    {
                        if (vals.IndexOf(r) == -1)
                            ticks.Add(r);
                    }
                    for (double r = A + minor; r < _actualMax && ticks.Count < MAX_MINOR; r += minor)
                    {
                        if (vals.IndexOf(r) == -1)
                            ticks.Add(r);
                        else if (isCategory && !double.IsNaN(mu) && r % mu != 0)
                            ticks.Add(r);
                    }
                    RenderMinors(engine, ticks, isVert, isNear);
                }
            }
        }

        /// <summary>
        /// Draws minor ticks with the minor tick mode and the axis stroke, and minor grid lines
        /// across the plot with the "MinorGrid" style. The tick span follows the same outside,
        /// inside and cross rule as the major ticks, and no ticks are drawn when the mode is None.
        /// </summary>
        void RenderMinors(IRenderEngine engine, List<double> ticks, bool isVert, bool isNear)
        {
            double tickLength = _axis.TickLength;
            double k = 1;
            TickMark tm = _axis.MinorTickMarks;
            bool TicksVisible = true;
            if (tm == TickMark.Outside)
                k = 1;
            else if (tm == TickMark.Inside)
                k = -1;
            else if (tm == TickMark.Cross)
                k = 0;
            else
                TicksVisible = false;
            double tlow = 0.5 * (k - 1) * tickLength;
            double thigh = 0.5 * (1 + k) * tickLength;

            int len = ticks != null ? ticks.Count : 0;
            bool grid = _axis.MinorGrid;
            _Rect r = _plotrect;

            _Style st = ((IStyleProvider)_axis).GetStyle(null);
            _Style minorGridStyle = ((IStyleProvider)_axis).GetStyle("MinorGrid");

            for (int i = 0; i < len; i++)
            {
                if (isVert)
                {
                    double p = Convert(ticks[i]);

                    // tick marks
                    if (TicksVisible)
                    {
                        engine.SetStrokePattern(null);
                        engine.SetStroke(st.Stroke);
                        engine.SetStrokeThickness(st.StrokeThickness);
                        if (isNear)
                            engine.DrawLine(_axrect.Right - tlow, p, _axrect.Right - thigh, p);
                        else
                            engine.DrawLine(_axrect.Left + tlow, p, _axrect.Left + thigh, p);
                    }

                    // grid lines
                    if (grid)
                    {
                        engine.SetStroke(minorGridStyle.Stroke);
                        engine.SetStrokeThickness(minorGridStyle.StrokeThickness);
                        engine.SetStrokePattern(minorGridStyle.StrokePattern);
                        engine.DrawLine(r.Left, p, r.Right, p);
                    }
                }
                else
                {
                    double p = Convert(ticks[i]);

                    // tick marks
                    if (TicksVisible)
                    {
                        engine.SetStrokePattern(null);
                        engine.SetStroke(st.Stroke);
                        engine.SetStrokeThickness(st.StrokeThickness);
                        if (isNear)
                            engine.DrawLine(p, _axrect.Top + tlow, p, _axrect.Top + thigh);
                        else
                            engine.DrawLine(p, _axrect.Bottom - tlow, p, _axrect.Bottom - thigh);
                    }

                    // grid lines
                    if (grid)
                    {
                        engine.SetStroke(minorGridStyle.Stroke);
                        engine.SetStrokeThickness(minorGridStyle.StrokeThickness);
                        engine.SetStrokePattern(minorGridStyle.StrokePattern);
                        engine.DrawLine(p, r.Top, p, r.Bottom);
                    }
                }
            }
        }

        /// <summary>
        /// Draws one label and reports whether any text appeared. It trims or wraps to _wlbl when
        /// that width is set. Auto mode lets RenderText drop text that collides with earlier
        /// labels. A zero-width result means nothing was drawn. Drawn bounds are widened by 2 px
        /// per side before being stored, so later labels must leave a gap.
        /// </summary>
        bool RenderLabel(IRenderEngine engine, double val, string text, _Point pos, int ha, int va)
        {
            bool rendered = false;
            if (!string.IsNullOrEmpty(text))
            {

                _Rect rect;
                if (_axis.OverlappingLabels == OverlappingLabels.Trim && _wlbl > 0)
                {
                    text = RenderUtils.Compact(engine, text, _wlbl, EllipsisFormat.End);
                    rect = RenderUtils.RenderText(engine, text, pos, ha, va);
                }
                else if (_axis.OverlappingLabels == OverlappingLabels.WordWrap && _wlbl > 0)
                {
                    text = RenderUtils.Wrap(engine, text, _wlbl, 0);
                    rect = RenderUtils.RenderText(engine, text, pos, ha, va);
                }
                else
                {
                    rect = _axis.OverlappingLabels == OverlappingLabels.Auto ? RenderUtils.RenderText(engine, text, pos, ha, va, null, null, TestIntersection)
                    : RenderUtils.RenderText(engine, text, pos, ha, va);
                }

                if (rect.Width > 0)
                {
                    rect.Left -= 2;
                    rect.Width += 4;
                    _rects.Add(rect);
                    rendered = true;
                }
            }
            return rendered;
        }

        /// <summary>
        /// True when the box touches none of the label boxes drawn so far in this pass.
        /// </summary>
        bool TestIntersection(_Rect rect)
        {
            for (int i = _rects.Count, j = 0; j < i; j++)
            {
                if (_rects[j].Intersect(rect))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Predicts whether category labels would collide across width w before any layout. Each
        /// in-range label is placed proportionally between the limits and compared with the
        /// previous in-range one. For example, 10 labels over 0..9 on 600 px are about 66.7 px
        /// apart, and a 60 px label needs 72 px, so they overlap.
        /// </summary>
        bool IsOverlapped(IRenderEngine engine, double w)
        {
            var lbls = _lbls;
            if (lbls != null && lbls.Count > 0)
            {
                int len = lbls.Count;
                var vals = _values != null && _values.Count == len ? _values : null;

                double prev = 0;
                for (int i = 0; i < len; i++)
                {
                    double val = vals != null ? vals[i] : i;
                    if (val >= _actualMin && val <= _actualMax)
                    {
                        double loc = w * (val - _actualMin) / (_actualMax - _actualMin);
                        _Size sz = engine.MeasureString(lbls[i]);
                        if (i > 0 && System.Math.Abs(loc - prev) < sz.Width + 12)
                        {
                            return true;
                        }
                        prev = loc;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the major unit: the axis MajorUnit when positive, a histogram's bin width on its
        /// category direction, or otherwise a rounded step for the range divided by the label count
        /// that fits. For example, range 100 with room for 10 labels gives 10, and NiceNumber(20,
        /// 1) gives 20.
        /// </summary>
        double CalcMajorUnit()
        {
            double ti = _axis.MajorUnit;
            if (double.IsNaN(ti) || ti <= 0)
            {
                IHistogramSeries hs = _axis.AxisType == AxisType.X ^ _axis.Chart.IsRotated() ? HistogramSeries() : null;
                if (hs != null)
                {
                    ti = hs.BinWidth;
                }
                else
                {
                    double range = ActualMax - ActualMin;
                    double precision = NicePrecision(range);
                    double anno = range / GetAnnoNumber(_axis.AxisType == AxisType.Y);

                    ti = NiceNumber(2 * anno, -precision, true);
                    // A step smaller than one label slot would crowd the labels, so coarser
                    // rounding is tried, then the 1-2-5 ceiling.
                    if (ti < anno)
                    {
                        ti = NiceNumber(anno, -precision + 1, false);
                    }
                    if (ti < anno) ti = NiceTickNumber(anno);
                }
            }
            return ti;
        }

        /// <summary>
        /// The first series whose chart type counts as a histogram, or null when none does or it
        /// lacks the histogram interface.
        /// </summary>
        IHistogramSeries HistogramSeries()
        {
            ISeries s = _axis.Chart.Series.FirstOrDefault(p => RenderUtils.IsHistogram(p.ChartType));
            return s == null ? null : s as IHistogramSeries;
        }

        /// <summary>
        /// Rounds |x| up to 1, 2, 5 or 10 times a power of ten. For example, 37 gives 50 and 0.3
        /// gives 0.5, while 0 returns 0.
        /// </summary>
        double NiceTickNumber(double x)
        {
            if (x == 0)
                return x;
            if (x < 0) x = -x;
            double lx = System.Math.Log10(x);
            double flx = System.Math.Floor(lx);
            double dx = x / System.Math.Pow(10, flx);
            double result = 10;
            if (dx <= 1)
                result = 1;
            else if (dx <= 2)
                result = 2;
            else if (dx <= 5)
                result = 5;

            return result * System.Math.Pow(10, flx);
        }

        /// <summary>
        /// How many labels fit along the axis: its length divided by the label size along it, at
        /// least 1, and capped at 10 when limit is true. Before anything is measured, it returns
        /// 10. For example, 500 px with 60 px labels gives 8.
        /// </summary>
        double GetAnnoNumber(bool isVert, bool limit = true)
        {
            double annoSize = isVert ? _annoSize.Height : _annoSize.Width;
            double axisLen = isVert ? _axrect.Height : _axrect.Width;

            // avoid invalid values
            if (annoSize > 0 && axisLen > 0)
            {
                double anno = System.Math.Floor(axisLen / annoSize);
                if (anno <= 0)
                {
                    anno = 1;
                }
                return limit ? System.Math.Min(anno, 10) : anno;
            }

            return 10;
        }

        /// <summary>
        /// Returns a digit count used as the rounding precision and, negated, as the rounding
        /// exponent. The range's order of magnitude is pushed up when the scaled value is below 3.
        /// For example, 0.05 gives 3 and 50 gives 1. Non-positive or NaN ranges give 0.
        /// </summary>
        double NicePrecision(double range)
        {
            if (range <= 0 || double.IsNaN(range))
            {
                return 0;
            }
            else
            {
                double lx = System.Math.Log10(range);
                double flx;
                if (lx >= 0)
                {
                    flx = System.Math.Floor(lx);
                }
                else
                {
                    flx = System.Math.Ceiling(lx);
                }
                double dx = range / System.Math.Pow(10, flx);
                if (dx < 3)
                {
                    flx = -flx + 1;
                    dx = range / System.Math.Pow(10, flx);
                    if (dx < 3)
                    {
                        flx += 1;
                    }
                }

                return flx;
            }
        }

        /// <summary>
        /// Scales |x| by 10^-exp and maps it to 1, 2, 4, 5 or 10 by nearest thresholds when round
        /// is true, or to the 1-2-5-10 ceiling otherwise, then scales back. For example, 20 with
        /// exp 1 gives 2 × 10 = 20.
        /// </summary>
        double NiceNumber(double x, double exp, bool round)
        {
            if (x == 0)
                return x;
            if (x < 0) x = -x;
            double lx = x / System.Math.Pow(10, exp);
            double result = 10;
            if (round)
            {
                if (lx < 1.5)
                    result = 1;
                else if (lx < 3)
                    result = 2;
                else if (lx < 4.5)
                    result = 4;
                else if (lx < 7)
                    result = 5;
            }
            else
            {
                if (lx <= 1)
                    result = 1;
                else if (lx <= 2)
                    result = 2;
                else if (lx <= 5)
                    result = 5;
            }

            return result * System.Math.Pow(10, exp);
        }

        /// <summary>
        /// An assigned dictionary wins. Otherwise each read consults the lookup built from the axis
        /// ItemsSource and Binding.
        /// </summary>
        public Dictionary<double, string> CustomLabels
        {
            get
            {
                if (_customLabels != null)
                    return _customLabels;
                else
                    return GetCustomLabels(_axis.ItemsSource, _axis.Binding);
            }
            set
            {
                _customLabels = value;
            }
        }
        /// <summary>
        /// Builds the value-to-label lookup, rebuilt only when the ItemsSource or Binding reference
        /// changes. A "values,labels" binding keys each numeric or date item (dates become OADate)
        /// by its value, and a repeated value keeps the last label. Without a binding, or for a
        /// string list, item i is keyed by index i. An empty result returns null.
        /// </summary>
        private Dictionary<double, string> GetCustomLabels(IEnumerable itemsSource, string binding)
        {
            if (_itemsSource != itemsSource || _binding != binding)
            {
                // clear:
                _binding = binding;
                _itemsSource = itemsSource;
                _labels = null;

                // need to create lookup table?
                IEnumerable vals_ = itemsSource;
                if (vals_ != null)
                {
                    string bind_ = binding;
                    bool vals_is_gen_strarray = vals_ is IList<string>;
                    if (!string.IsNullOrEmpty(bind_) && !vals_is_gen_strarray)
                    {
                        string[] toks = bind_.Split(',');
                        // A binding with fewer than two comma-separated parts builds nothing, so
                        // no custom labels result.
                        if (toks.Length >= 2)
                        {
                            if (_labels == null)
                                _labels = new Dictionary<double, string>();
                            string bindVals = toks[0];
                            string bindLbls = toks[1];
                            foreach (object o in vals_)
                            {
                                object v = DataUtils.GetValue(o, bindVals);
                                if (v is DateTime)
                                    v = DataUtils.ToOADate((DateTime)v);
                                if (v is double || v is float || v is int || v is long || v is short)
                                {
                                    string s = DataUtils.GetValue(o, bindLbls) as string;
                                    if (s != null)
                                        _labels[System.Convert.ToDouble(v)] = s;
                                }
                            }
                        }
                    }
                    else
                    {
                        // no binding, just strings?
                        if (_labels == null)
                            _labels = new Dictionary<double, string>();
                        int k = 0;
                        foreach (object o in vals_)
                            _labels.Add(k++, o.ToString());
                    }
                }
            }
            if (_labels != null && _labels.Count > 0)
                return _labels;
            else
                return null;
        }

        /// <summary>
        /// Returns the index of the first stored toggle button containing the point, which is the
        /// position of its level among those last drawn, or -1 when no button is hit.
        /// </summary>
        internal int HitTest(double x, double y)
        {
            if (_hitRects != null && _hitRects.Count > 0)
            {
                for (int i = 0; i < _hitRects.Count; i++)
                {
                    if (_hitRects[i] != null && _hitRects[i].Value.Contains(x,y))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }
    }
}
