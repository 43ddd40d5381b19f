/*
 * Implements a WPF chart control that holds two primary axes, an observable collection of series
 * and collections of behaviors, layers and plot areas, and passes drawing, plot-area layout and
 * hit testing to a ChartRenderer built in the constructor. Collection and property changes lead to
 * Invalidate, which either marks the template's RenderCanvas dirty or, when animation is enabled
 * and idle, starts a DispatcherTimer whose ticks advance an AnimationHelper and redraw. The
 * explicit IChart members give the renderer, which receives this control, its axes, series,
 * options with fallback defaults, x values read from the items source and label-rendering hooks.
 * OnApplyTemplate must run before anything is drawn, because Invalidate does nothing while the
 * render canvas is null. Mouse presses toggle series through the legend, change axis group levels
 * and update selection, and SaveImage renders the same chart into an SVG or raster engine.
 */
using C1.Chart;
using C1.WPF.Chart.Interaction;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using Size = System.Windows.Size;
using Point = System.Windows.Point;
using System.IO;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace C1.WPF.Chart
{
    /// <summary>
    /// Renders a chart using the visuals/elements supplied in its template. 
    /// </summary>
    [ContentProperty("Series")]
    [TemplatePart(Name = CanvasElementName, Type = typeof(RenderCanvas))]
    [TemplatePart(Name = LayersElementName, Type = typeof(Canvas))]
    public partial class FlexChart : FlexChartBase, IChart, ISupportCustomRenderEngine, IHitTester, IAnimatedChart
    {
        /// <summary>
        /// Created once in the constructor through the virtual CreateChartRenderer and shared with
        /// the render canvas, so hit testing, plot rect and image export all read the same layout
        /// state.
        /// </summary>
        private ChartRenderer _chartRenderer;
        private RenderCanvas canvas;
        private Canvas _layersCanvas;
        /// <summary>
        /// Constant Name for RenderCanvas Element.
        /// </summary>
        internal const string CanvasElementName = "canvas";
        /// <summary>
        /// Constant Name for Layers Element.
        /// </summary>
        internal const string LayersElementName = "Layers";

        /// <summary>
        /// Default primary axes; the setters below replace null with a fresh Axis, so code can read
        /// _ax and _ay without null checks.
        /// </summary>
        private Axis _ax = new Axis() { AxisType = C1.Chart.AxisType.X, Position = C1.Chart.Position.Bottom };
        /// <summary>
        /// The default Y axis draws no axis line or tick marks but shows major gridlines.
        /// </summary>
        private Axis _ay = new Axis() { AxisType = C1.Chart.AxisType.Y, Position = C1.Chart.Position.Left, AxisLine = false, MajorGrid = true, MajorTickMarks = TickMark.None };
        private ObservableCollection<Series> _series = new ObservableCollection<Series>();
        private ObservableCollection<C1.WPF.Chart.Interaction.IBehavior> _behaviors = new ObservableCollection<C1.WPF.Chart.Interaction.IBehavior>();
        private ObservableCollection<IChartLayer> _layers = new ObservableCollection<IChartLayer>();
        /// <summary>
        /// Mirrors of the behaviors and layers actually attached, kept because a Reset notification
        /// carries no OldItems and these lists are the only record of what must be detached.
        /// </summary>
        private List<C1.WPF.Chart.Interaction.IBehavior> _attachedBehaviors = new List<C1.WPF.Chart.Interaction.IBehavior>();
        private List<IChartLayer> _attachedLayers = new List<IChartLayer>();
        private ObservableCollection<PlotArea> _plotAreas = new ObservableCollection<PlotArea>();
        private DataLabel _dataLabel;
        /// <summary>
        /// Cached ISeries view of _series, rebuilt lazily by IChart.Series and cleared whenever the
        /// series collection changes.
        /// </summary>
        private IList<ISeries> _seriesList;

        /// <summary>
        /// Points the default style key at FlexChart so the control picks up its own theme
        /// template, which must contain the canvas and Layers parts.
        /// </summary>
        static FlexChart()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(FlexChart),
                new FrameworkPropertyMetadata(typeof(FlexChart)));
        }

        /// <summary>
        /// Creates a new instance of FlexChart class.
        /// </summary>
        public FlexChart()
        {
            // Axes need the chart back-reference and current chart type before any series or
            // render pass touches them.
            _ax.Chart = _ay.Chart = this;
            _ax.ChartType = _ay.ChartType = ChartType;
            // On every change, all series, not only the added ones, get this chart as owner, so
            // moving a series in or replacing one needs no special handling.
            _series.CollectionChanged += (s, e) =>
            {
                for (int i = 0, cnt = Series.Count; i < cnt; i++)
                {
                    Series[i].Chart = this;
                }

                // Drops the cached ISeries list so the next IChart.Series read sees the new
                // contents.
                _seriesList = null;

                Invalidate();
            };
            // Behaviors and layers are wired through handlers that attach or detach each item and
            // track it in the _attached lists.
            _behaviors.CollectionChanged += OnBehaviorCollectionChanged;
            _layers.CollectionChanged += OnLayersCollectionChanged;

            _plotAreas.CollectionChanged += (s, e) =>
            {
                Invalidate();
            };
            // A default data label exists from the start; the DataLabel setter may later replace
            // it with null.
            _dataLabel = new DataLabel();
            _dataLabel.Chart = this;
            // Setting Options raises OptionsChanged, which calls Invalidate; that call is harmless
            // here only because canvas is still null, so Invalidate returns before touching
            // _animationHelper, which is assigned two lines later.
            Options = new ChartOptions();
            // The renderer is created before the template is applied so OnApplyTemplate can hand
            // it to the canvas.
            _chartRenderer = CreateChartRenderer();
            _animationHelper = new AnimationHelper(this);
        }

        /// <summary>
        /// Get a template child with a given name.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The render canvas is required; without it the control cannot draw, so a missing part
            // throws instead of failing silently later.
            canvas = GetTemplateChild(CanvasElementName) as RenderCanvas;
            if(canvas != null)
            {
                canvas.Chart = this;
                canvas.ChartRenderer = _chartRenderer;
            }
            else
                throw new Exception("Can't find render canvas");

            // The layers canvas is optional; when it is missing, layers and scrollbars are simply
            // not hosted.
            _layersCanvas = GetTemplateChild(LayersElementName) as Canvas;
            if (_layersCanvas != null)
            {
                foreach (var layer in Layers)
                {
                    // Annotation layers are never placed on the layers canvas; every other layer
                    // is assumed to be a Control and added once, the Contains check preventing
                    // duplicates when the template is applied again.
                    if (layer is C1.Chart.Annotation.IAnnotationLayer)
                    {
                    }
                    else
                    {
                        Control control = layer as Control;
                        if (!_layersCanvas.Children.Contains(control))
                        {
                            _layersCanvas.Children.Add(control);
                        }
                    }
                }

                // Scrollbars assigned before the template existed were skipped by AddScrollbar, so
                // they are added here for the primary axes and every series-specific axis.
                AddScrollbar(_ax.Scrollbar);
                AddScrollbar(_ay.Scrollbar);
                foreach (var series in Series)
                {
                    if (series.AxisX != null && series.AxisX.Scrollbar != null)
                        AddScrollbar(series.AxisX.Scrollbar);
                    if (series.AxisY != null && series.AxisY.Scrollbar != null)
                        AddScrollbar(series.AxisY.Scrollbar);
                }
            }
        }

        #region public

        /// <summary>
        /// Gets or sets the general type of the plotted entities.
        /// </summary>
        public ChartType ChartType
        {
            get { return (ChartType)GetValue(ChartTypeProperty); }
            set {
                // Axes are updated in the CLR setter before the dependency property; values set
                // through SetValue, bindings or styles skip this wrapper and leave the axes'
                // ChartType unchanged.
                _ax.ChartType = _ay.ChartType = value;
                SetValue(ChartTypeProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets whether and how values are stacked.
        /// </summary>
        public Stacking Stacking
        {
            get { return (Stacking)GetValue(StackingProperty); }
            set { SetValue(StackingProperty, value); }
        }
        /// <summary>
        /// Gets or sets whether rotation of chart is enabled.
        /// </summary>
        public bool Rotated
        {
            get { return (bool)GetValue(RotatedProperty); }
            set { SetValue(RotatedProperty, value); }
        }

        /// <summary>
        /// Gets or sets the rendering mode of the chart.
        /// </summary>
        public RenderMode RenderMode
        {
            get { return (RenderMode)GetValue(RenderModeProperty); }
            set { SetValue(RenderModeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the binding for the property providing the values for the X axis.
        /// </summary>
        public string BindingX
        {
            get { return (string)GetValue(BindingXProperty); }
            set { SetValue(BindingXProperty, value); }
        }

        /// <summary>
        /// Gets or sets the plot margin for the flex chart.
        /// </summary>
        public Thickness PlotMargin
        {
            get { return (Thickness)GetValue(PlotMarginProperty); }
            set { SetValue(PlotMarginProperty, value); }
        }

        /// <summary>
        /// Gets or sets the x-axis for the flex chart.
        /// </summary>
        public Axis AxisX
        {
            get { return _ax; }
            set
            {
                // Reassigning the same axis is a no-op; otherwise the old axis's scrollbar is
                // removed from the layers canvas before the swap so it does not stay on screen.
                if(_ax != value)
                {
                    RemoveScrollbar(_ax.Scrollbar);
                    _ax = value;
                    // Null is replaced by a new bottom axis, and AxisType is forced to X even for
                    // a supplied axis, so the X slot always holds an X axis.
                    if (_ax == null)
                        _ax = new Axis() { Position = C1.Chart.Position.Bottom };
                    _ax.AxisType = C1.Chart.AxisType.X;

                    _ax.Chart = this;
                    AddScrollbar(_ax.Scrollbar);
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the primary axis for the flex chart.
        /// </summary>
        public Axis AxisY
        {
            get { return _ay; }
            set
            {
                if(_ay != value)
                {
                    // Same swap as AxisX: remove the old scrollbar, substitute a new left axis for
                    // null, force AxisType to Y, then add the new scrollbar and redraw.
                    RemoveScrollbar(_ay.Scrollbar);
                    _ay = value;
                    if (_ay == null)
                        _ay = new Axis() { Position = C1.Chart.Position.Left };
                    _ay.AxisType = C1.Chart.AxisType.Y;

                    _ay.Chart = this;
                    AddScrollbar(_ay.Scrollbar);
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the chart options.
        /// </summary>
        public ChartOptions Options
        {
            get
            {
                return (ChartOptions)GetValue(OptionsProperty);
            }
            set
            {
                SetValue(OptionsProperty, value);
            }
        }

        /// <summary>
        /// Gets the collection of series for the chart.
        /// </summary>
        public ObservableCollection<Series> Series
        {
            get { return _series; }
        }

        /// <summary>
        /// Gets the behaviors for the chart.
        /// </summary>
        public ObservableCollection<C1.WPF.Chart.Interaction.IBehavior> Behaviors
        {
            get { return _behaviors; }
        }

        /// <summary>
        /// Gets the layers for the chart.
        /// </summary>
        public ObservableCollection<IChartLayer> Layers
        {
            get { return _layers; }
        }

        /// <summary>
        /// Plot areas are only stored here; IChart.GetPlotAreas hands a copy to the renderer, and
        /// each collection change triggers a redraw.
        /// </summary>
        public ObservableCollection<PlotArea> PlotAreas
        {
            get { return _plotAreas; }
        }

        /// <summary>
        /// Gets or sets the selected series for the chart.
        /// </summary>
        public Series SelectedSeries
        {
            get
            {
                return (Series)GetValue(SelectedSeriesProperty);
            }
            set
            {
                SetValue(SelectedSeriesProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the data label to display for each data point.
        /// </summary>
        public DataLabel DataLabel
        {
            get { return _dataLabel; }
            set
            {
                // A null label is allowed and stored as is; only a non-null label gets the chart
                // back-reference.
                if (_dataLabel != value)
                {
                    _dataLabel = value;
                    if (_dataLabel != null)
                        _dataLabel.Chart = this;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets the size of chart's plot area.
        /// </summary>
        public Rect PlotRect
        {
            get
            {
                // Converts the renderer's last computed plot rectangle into a WPF Rect; its value
                // reflects the most recent layout pass.
                var r = _chartRenderer.PlotRect;
                return new Rect(r.Left, r.Top, r.Width, r.Height);
            }
        }

        /// <summary>
        /// Specifies whether to show axes on top of series. Default value is False.
        /// </summary>
        public bool AxesOnTop
        {
            get { return (bool)GetValue(AxesOnTopProperty); }
            set { SetValue(AxesOnTopProperty, value); }
        }
        /// <summary>
        /// Occurs when the series visibility changed.
        /// </summary>
        public event EventHandler<SeriesEventArgs> SeriesVisibilityChanged;

        /// <summary>
        /// Saves a picture of the chart into a specified stream.
        /// </summary>
        /// <param name="stream">The stream to save the image to.</param>
        /// <param name="fmt">The format in which to save the image.</param>
        /// <param name="w">The width of the picture saved. If 0, the width of the chart is used.</param>
        /// <param name="h">The height of the picture saved. If 0, the height of the chart is used.</param>
        /// <param name="backColor">The background color of the picture saved.</param>
        public void SaveImage(Stream stream, ImageFormat fmt, int w = 0, int h = 0, System.Windows.Media.Color? backColor = null)
        {
            // Nothing is written when no renderer exists. A width or height of 0 falls back to the
            // control's actual size, truncated to int, for example ActualWidth 412.7 gives 412.
            if(_chartRenderer != null)
            {
                var cw = w == 0 ? (int)ActualWidth : w;
                var ch = h == 0 ? (int)ActualHeight : h;
                System.Windows.Media.Brush fill = new System.Windows.Media.SolidColorBrush { Color = System.Windows.Media.Colors.White };
                System.Windows.Media.Brush bkg = canvas != null ? canvas.Background : null;
                // c stays Transparent unless the canvas background is a SolidColorBrush, so a
                // gradient or image canvas brush never wins the fill choice below.
                var c = System.Windows.Media.Colors.Transparent;
                if (bkg is System.Windows.Media.SolidColorBrush)
                {
                    c = (bkg as System.Windows.Media.SolidColorBrush).Color; 
                }
                // Background fill is chosen in order: explicit backColor, the chart's Background,
                // a non-transparent solid canvas background, the parent Control's background, the
                // parent Panel's background, and finally white.
                if (backColor != null)
                {
                    fill = new System.Windows.Media.SolidColorBrush { Color = backColor.Value };
                }
                else if (this.Background != null)
                {
                    fill = this.Background;
                }
                else if (canvas != null && bkg != null &&
                    c != System.Windows.Media.Colors.Transparent)
                {
                    fill = canvas.Background;
                }
                else
                {
                    Control cnt = this.Parent as Control;
                    if (cnt != null && cnt.Background != null)
                        fill = cnt.Background;
                    else
                    {
                        Panel p = this.Parent as Panel;
                        if (p != null && p.Background != null)
                            fill = p.Background;
                    }
                }

                // SVG output draws the background rectangle first, clears the fill so later shapes
                // are not filled by it, then renders the chart on top.
                if (fmt == ImageFormat.Svg)
                {
                    var re = new SvgRenderEngine(cw, ch);

                    re.SetFill(fill);
                    re.DrawRect(0, 0, cw, ch);
                    re.SetFill(null);

                    _chartRenderer.RenderChart(this, re, cw, ch);
                    // The SVG text is written as UTF-8 bytes; an empty document writes nothing.
                    byte[] buffer = System.Text.Encoding.UTF8.GetBytes(re.ToString());
                    if (buffer != null && buffer.Length > 0)
                    {
                        stream.Write(buffer, 0, buffer.Length);
                    }
                    // The stream is rewound for the caller to read, so it must support seeking or
                    // Stream.Seek throws.
                    stream.Seek(0, SeekOrigin.Begin);
                }
                else // vector to raster formats
                {
                    // Every format except SVG goes through a Direct2D engine drawn on an
                    // off-screen Canvas of the requested size, then encoded by the engine's
                    // SaveImage.
                    var re = new Direct2DRenderEngine(true);

                    re.SetCanvas(new Canvas { Width = cw, Height = ch });
                    re.BeginDraw(true, fill, new Size(cw, ch));

                    _chartRenderer.RenderChart(this, re, cw, ch);

                    re.EndDraw();
                    // The engine is disposed after encoding, before the stream is rewound.
                    re.SaveImage(stream, fmt, cw, ch);
                    re.Dispose();
                    re = null;

                    stream.Seek(0, SeekOrigin.Begin);
                }

            }
        }

        #endregion public

        #region coordinate

        /// <summary>
        /// Returns the FlexChart element at a specified position.
        /// </summary>
        /// <param name="pt">Position to get the elements information in pixel unit.</param>
        /// <returns>Chart's hit test information at the specified position.</returns>
        public override HitTestInfo HitTest(Point pt)
        {
            // Hit testing uses the renderer's stored layout, so results match the last rendered
            // frame.
            return _chartRenderer.HitTest(new _Point(pt.X, pt.Y));
        }

        /// <summary>
        /// Converts a point's coordinates in pixel unit to data coordinates.
        /// </summary>
        /// <param name="pt">Point's coordinates in pixel unit.</param>
        /// <returns>Point's data coordinates.</returns>
        public Point PointToData(Point pt)
        {
            // Uses only the primary AxisX and AxisY; series plotted on their own axes need those
            // axes' ConvertBack instead.
            return new Point(AxisX.ConvertBack(pt.X), AxisY.ConvertBack(pt.Y));
        }

        /// <summary>
        /// Converts a data point's coordinates to pixel unit.
        /// </summary>
        /// <param name="pt">Data point's coordinates.</param>
        /// <returns>Point's coordinates in pixel unit.</returns>
        public Point DataToPoint(Point pt)
        {
            return new Point(AxisX.Convert(pt.X), AxisY.Convert(pt.Y));
        }

        #endregion coordinate

        #region internal
        internal void AddScrollbar(Interaction.C1AxisScrollbar scrollbar)
        {
            // Does nothing before the template provides a layers canvas, which is why
            // OnApplyTemplate adds existing scrollbars again; an already hosted scrollbar is not
            // added twice.
            if (scrollbar != null && _layersCanvas != null && !_layersCanvas.Children.Contains(scrollbar))
            {
                // Orientation follows the owning axis: X axes get horizontal scrollbars, every
                // other axis type vertical ones.
                if (scrollbar.ParentAxis != null)
                    scrollbar.Orientation = (scrollbar.ParentAxis.AxisType == C1.Chart.AxisType.X) ? System.Windows.Controls.Orientation.Horizontal : System.Windows.Controls.Orientation.Vertical;
                _layersCanvas.Children.Add(scrollbar);
            }
        }

        internal void RemoveScrollbar(Interaction.C1AxisScrollbar scrollbar)
        {
            if (scrollbar != null && _layersCanvas != null && _layersCanvas.Children.Contains(scrollbar))
                _layersCanvas.Children.Remove(scrollbar);
        }

        #endregion internal

        #region IChart

        IAxis IChart.AxisX
        {
            get { return _ax; }
        }

        IAxis IChart.AxisY
        {
            get { return _ay; }
        }

        IDataLabel IChart.DataLabel
        {
            get { return _dataLabel; }
        }

        internal ChartRenderer Renderer => _chartRenderer;

        bool IChart.IsRotated()
        {
            // Bar charts are inherently rotated, so Rotated inverts them: Bar with Rotated false
            // reports true, Bar with Rotated true reports false; other types report Rotated
            // unchanged.
            return ChartType == ChartType.Bar ? !Rotated : Rotated;
        }

        System.Collections.Generic.List<IAxis> IChart.GetAxes()
        {
            // Primary axes always come first, at indices 0 and 1, followed by series axes in
            // series order.
            var a = new System.Collections.Generic.List<IAxis>();
            a.Add(_ax);
            a.Add(_ay);

            for (int i = 0, s = Series.Count; i < s; i++ )
            {
                var x = Series[i];
                var ax = x.AxisX;
                // A series axis shared by several series is listed once and adopted by this chart
                // on the way.
                if(ax != null && !a.Contains(ax))
                {
                    a.Add(ax);
                    ax.Chart = this;
                }

                var ay = x.AxisY;
                if (ay != null && !a.Contains(ay))
                {
                    a.Add(ay);
                    ay.Chart = this;
                }

                // Extra axes from an IAxesProvider series are appended as returned, without the
                // Contains check used for AxisX and AxisY.
                var aa = x as IAxesProvider;
                if (aa != null)
                {
                    var aal = aa.GetAxes();
                    if (aal != null)
                        a.AddRange(aal);
                }
            }

            return a;
        }

        _Rect IChart.GetPlotRect()
        {
            return _chartRenderer.PlotRect;
        }

        _Margin IChart.GetPlotMargin()
        {
            // Copies the PlotMargin sides; the property's default is NaN on every side.
            return new _Margin()
            {
                Bottom = PlotMargin.Bottom,
                Left = PlotMargin.Left,
                Right = PlotMargin.Right,
                Top = PlotMargin.Top
            };
        }

        List<object> IChart.GetXItems()
        {
            List<object> xvals = null;
            Series fs = null;
            // The x values come from the first series that uses both primary axes, or else the
            // first series with no axes of its own; when neither exists fs stays null and
            // chart-level settings are used.
            foreach (var x in Series)
            {
                if (x.AxisX == AxisX && x.AxisY == AxisY)
                {
                    fs = x;
                    break;
                }
                else if (x.AxisX == null && x.AxisY == null)
                {
                    fs = x;
                    break;
                }
            }

            // Grouped series supply their own grouped data instead of the chart's ItemsSource.
            object itemsSource = fs != null && fs.GroupInfo != null ? fs.GroupInfo.Data : ItemsSource;
            // When grouped labels exist, the names of the first label level become the x items and
            // BindingX is ignored.
            if (fs != null && fs.GroupInfo != null && fs.GroupInfo.AxisGroupedLabels.Any())
            {
                xvals = fs.GroupInfo.AxisGroupedLabels[0].Select(p => p.Name).ToList<object>();
            }
            else
            {
                // A chart-level BindingX takes precedence; the chosen series' BindingX is used
                // only when the chart's is null or empty. With no source or no binding the result
                // is null.
                var src = BindingX;
                if (string.IsNullOrEmpty(src) && fs != null)
                {
                    src = fs.BindingX;
                }
                if (itemsSource != null && !string.IsNullOrEmpty(src))
                {
                    xvals = new List<object>();
                    var ie = itemsSource as IEnumerable;
                    if (ie != null)
                    {
                        foreach (var item in ie)
                        {
                            object val = DataUtils.GetValue(item, src);
                            // int, float and decimal values become double so numeric x values
                            // compare uniformly, for example 3 becomes 3.0; other types, including
                            // long and DateTime, are kept as they are.
                            if (val is int || val is float || val is decimal)
                                val = Convert.ToDouble(val);
                            xvals.Add(val);
                        }
                    }

                    // Only the first waterfall series and the first box-whisker series get to
                    // adjust the list; the waterfall edits it in place, while the box-whisker may
                    // return a replacement.
                    var wf = Series.Where(s => s is IWaterfall).FirstOrDefault() as IWaterfall;
                    if (wf != null)
                    {
                        wf.UpdateXItems(xvals);
                    }

                    var bw = Series.Where(s => s is IBoxWhisker).FirstOrDefault() as IBoxWhisker;
                    if (bw != null)
                    {
                        xvals = bw.UpdateXItems(xvals);
                    }
                }
            }

            return xvals;
        }

        /// <summary>
        /// Can show tooltip if no animation is running
        /// </summary>
        protected override bool CanShowTooltip
        {
            get
            {
                // Position 1 means the animation has finished, so tooltips are suppressed while a
                // frame in between is showing.
                return (base.CanShowTooltip && _animationHelper.Position == 1);
            }
        }

        /// <summary>
        /// Get the content to be shown inside the tooltip.
        /// </summary>
        protected override string GetContent(HitTestInfo hti, string template)
        {
            var se = hti.Series as Series;
            // A series' own Tooltip template overrides the chart-wide template.
            if (se != null && !string.IsNullOrEmpty(se.Tooltip))
                template = se.Tooltip;
            // The series' own chart type, when set, decides how the content is formatted;
            // otherwise the chart's ChartType is used.
            var ct = (hti.Series == null || !hti.Series.ChartType.HasValue) ? ChartType : hti.Series.ChartType.Value;
            return _chartRenderer.GetContent(hti, Binding, template, ct);
        }
        
        object IChart.GetOption(string name)
        {
            // Options may be null, so each known option has a fallback: cluster size 70 percent,
            // no null interpolation, bubble sizes 5 and 30, funnel neck width 0.2 and height 0,
            // default funnel type. AxesOnTop is read from the chart itself.
            switch(name)
            {
                case "ClusterSize":
                    return Options == null ? new ElementSize()
                    {
                        SizeType = ElementSizeType.Percentage,
                        Value = 70
                    } : Options.ClusterSize;
                case "InterpolateNulls":
                    return Options == null ? false : Options.InterpolateNulls;
                case "BubbleMinSize":
                    return Options == null ? 5 : Options.BubbleMinSize;
                case "BubbleMaxSize":
                    return Options == null ? 30 : Options.BubbleMaxSize;
                case "FunnelNeckWidth":
                    return Options == null ? 0.2 : Options.FunnelNeckWidth;
                case "FunnelNeckHeight":
                    return Options == null ? 0 : Options.FunnelNeckHeight;
                case "FunnelType":
                    return Options == null ? FunnelChartType.Default : Options.FunnelType;
                case "AxesOnTop":
                    return AxesOnTop;
            }

            // Unknown option names yield null, leaving the caller to choose its own default.
            return null;
        }

        IList<ISeries> IChart.Series
        {
            get
            {
                // Built on first read after any series change and reused until the
                // CollectionChanged handler clears it.
                if (_seriesList == null)
                    _seriesList = _series.ToList<ISeries>();
                return _seriesList;
            }
            set
            {
                // Setting clears the collection and adds only items that are Series; other ISeries
                // implementations are dropped. Each Add raises CollectionChanged, which redraws
                // and resets the cache.
                _series.Clear();
                if (value != null)
                {
                    foreach (var s in value)
                    {
                        var sc = s as Series;
                        if (sc != null)
                            _series.Add(sc);
                    }
                }
            }
        }

        ISeries IChart.SelectedSeries
        {
            get { return SelectedSeries; }
        }

        // Service of making series
        ISeries IChart.CreateSeries()
        {
            // New series created through IChart are plain Series and are not added to the
            // collection here.
            return new Series();
        }

        /// <summary>
        /// Notifies engine of coming data
        /// </summary>
        void IChart.OnRenderingData(IRenderEngine engine)
        {
        }

        IList<IPlotArea> IChart.GetPlotAreas()
        {
            // Returns a copy, so the caller can iterate while PlotAreas changes.
            return _plotAreas.ToList<IPlotArea>();
        }

        internal virtual ChartRenderer CreateChartRenderer()
        {
            // Virtual so derived charts can supply their own renderer; it is called once, from the
            // constructor.
            return new ChartRenderer(this);
        }

        internal override Canvas RenderCanvas
        {
            get { return canvas; }
        }

        #endregion

        #region protected

        /// <summary>
        /// Called when value of Options property is changed.
        /// </summary>
        /// <param name="obj">The dependency object that the property is changed.</param>
        /// <param name="args">Arguments of the event.</param>
        protected static void OptionsChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            // Gives the new options object its chart back-reference; a null Options is allowed,
            // and GetOption then falls back to defaults.
            FlexChart c = (FlexChart)obj;
            if(c.Options != null)
                c.Options.Chart = c;
            c.Invalidate();
        }

        private void HandleLegendToggle(Point pt)
        {
            // The legend hit test yields a series index; a Funnel chart forces it to 0, so any
            // legend click toggles the first series when at least one exists.
            var s = _legend.HitTest(pt.X, pt.Y);
            s = ChartType == ChartType.Funnel ? 0 : s;
            if ((s >= 0 && s < Series.Count) || (ChartType == ChartType.Funnel && Series.Count > 0))
            {
                // Toggling swaps Visible and Legend only; a series in any other visibility state
                // is left unchanged.
                var ss = Series[s];
                if (ss.Visibility == SeriesVisibility.Visible)
                    ss.Visibility = SeriesVisibility.Legend;
                else if (ss.Visibility == SeriesVisibility.Legend)
                    ss.Visibility = SeriesVisibility.Visible;
            }
        }

        private void HandleSelection(Point pt)
        {
            var ht = HitTest(pt);
            // Change is decided before the selection is modified, so BeginSelection and
            // EndSelection bracket the updates only when the selected series, or in point mode the
            // selected index, actually differs.
            bool selChanged = SelectedSeries != ht.Series ||
                (SelectionMode == ChartSelectionMode.Point && SelectedIndex != ht.PointIndex);
            if(selChanged)    
                BeginSelection();
            if (SelectionMode == ChartSelectionMode.Series)
            {
                if (ht.Series != null)
                {
                    // In series mode a legend hit selects its series at any distance, while a plot
                    // hit needs Distance below 2; a miss clears the selection and the index is
                    // always -1.
                    if (ht.ChartElement == ChartElement.Legend)
                    {
                        SelectedSeries = (Series)ht.Series;
                        SelectedIndex = -1;
                    }
                    else if (ht.Distance < 2)
                    {
                        SelectedSeries = (Series)ht.Series;
                        SelectedIndex = -1;
                    }
                    else
                    {
                        SelectedSeries = null;
                        SelectedIndex = -1;
                    }
                }
                else
                {
                    SelectedSeries = null;
                    SelectedIndex = -1;
                }
            }
            else if (SelectionMode == ChartSelectionMode.Point)
            {
                // In point mode both a valid point index and Distance below 2 are required;
                // otherwise selection is cleared.
                if (ht.PointIndex >= 0 && ht.Distance < 2)
                {
                    SelectedSeries = (Series)ht.Series;
                    SelectedIndex = ht.PointIndex;
                }
                else
                {
                    SelectedSeries = null;
                    SelectedIndex = -1;
                }
            }

            if(selChanged)
                 EndSelection();
        }

        /// <summary>
        /// Called when the value of the ItemsSource property is changed.
        /// </summary>
        /// <param name="oldValue">The old value of the property.</param>
        protected override void OnItemsSourceChanged(object oldValue)
        {
            if (this.Series != null)
            {
                // Each series reacts to the new items source itself; the old value is not used.
                foreach (var s in this.Series)
                {
                    s.HandleItemsSourceChanged();
                }
            }
        }

        /// <summary>
        /// Raises the MouseDown routed event by invoking OnMouseDown directly
        /// from its override in a derived class. Implement this method to add
        /// class handling for this event.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            // Legend toggling, axis group levels and selection are handled in that order on the
            // same press.
            if (LegendToggle)
            {
                Point pt = e.GetPosition(this);
                HandleLegendToggle(pt);
            }

            // axis: interactively change group level
            List<IAxis> axes = new List<IAxis>() { AxisX, AxisY };
            // axchanged is set once and never reset inside the loop, so after the first axis hit,
            // later hit axes also get GroupVisibilityLevel written.
            bool axchanged = false;
            foreach (var x in Series)
            {
                // Axes shared by several series can appear more than once in this list.
                if (x.AxisX != null) axes.Add(x.AxisX);
                if (x.AxisY != null) axes.Add(x.AxisY);
            }

            foreach (var axis in axes)
            {
                Point pt = e.GetPosition(this);
                var ax = axis as Axis;
                // The axis renderer reports which group level was hit, or a negative value for
                // none.
                var idx = ax._axrend.HitTest(pt.X, pt.Y);
                if (idx >= 0)
                {
                    // ci is the 1-based level clicked. For positive lvl 2: clicking ci 3 sets lvl
                    // 3, clicking ci 2 lowers it to 1, and ci 1 leaves it at 2.
                    var ci = idx + 1;
                    var lvl = ax.GroupVisibilityLevel;
                    if (lvl > 0)
                    {
                        if (ci > lvl)
                            lvl = ci;
                        else if (ci == lvl)
                            lvl = lvl - 1;

                        axchanged = true;
                    }
                    else if (lvl < 0)
                    {
                        // For negative lvl -2: ci 1 gives -1, ci 2 gives -3, and ci 3 leaves -2. A
                        // level of 0 is never changed by clicks.
                        if (ci < -lvl)
                            lvl = -ci;
                        else if (ci == -lvl)
                            lvl = lvl - 1;

                        axchanged = true;
                    }

                    if (axchanged)
                        ax.GroupVisibilityLevel = lvl;
                }
            }

            // Selection runs last, after legend toggling may already have changed series
            // visibility.
            if (SelectionMode != ChartSelectionMode.None)
            {
                Point pt = e.GetPosition(this);
                HandleSelection(pt);
            }
        }

        /// <summary>
        /// Forces the invalidation of the rendered content, and ensures a new rendering pass will occur.
        /// </summary>
        public override void Invalidate()
        {
            // Nothing happens while an update batch is open (_updating non-zero) or before the
            // template supplies the canvas.
            if (_updating == 0 && canvas != null)
            {
                // An animation starts only when none is running, Position being 1, and never in
                // design mode; otherwise the canvas is marked dirty and re-arranged.
                if ((_animationHelper.Enabled || _animationHelper.AnimateAxes) && _animationHelper.Position == 1 && !IsDesignMode)
                {
                    StartAnimation();
                }
                else
                {
                    canvas.Dirty = true;
                    canvas.InvalidateArrange();
                }
            }
        }

        internal void OnSeriesVisiblityChanged(Series series)
        {
            // Raised without a null-safe copy of the handler list, so it runs on the UI thread
            // where handlers change.
            if (SeriesVisibilityChanged != null)
                SeriesVisibilityChanged(this, new SeriesEventArgs(series));
        }

        #endregion protected

        #region event trigger
        /// <summary>
        /// Occurs when the chart is about to render a data label.
        /// </summary>
        public event EventHandler<RenderDataLabelEventArgs> LabelRendering;

        /// <summary>
        /// Occurs after the chart renders a data label.
        /// </summary>
        public event EventHandler<RenderDataLabelEventArgs> LabelRendered;


        bool IChart.OnLabelRendering(IRenderEngine engine, ref string text, ISeries series, int index, ref double x, ref double y)
        {
            // Handlers may rewrite the label text and move its anchor through the args; returning
            // false, when a handler set Cancel, skips the label.
            if (LabelRendering != null)
            {
                var args = new RenderDataLabelEventArgs(engine, text, series, index, new Point(x, y));
                LabelRendering(this, args);
                text = args.Text;
                x = args.Point.X;
                y = args.Point.Y;
                return !args.Cancel;
            }

            // Without handlers the label is drawn with its text and position unchanged.
            return true;
        }

        void IChart.OnLabelRendered(IRenderEngine engine, string text, ISeries series, int index, double x, double y)
        {
            // Fires after drawing with the final text and position; the values are informational
            // only.
            if (LabelRendered != null)
                LabelRendered(this, new RenderDataLabelEventArgs(engine, text, series, index, new Point(x, y)));
        }

        private void OnBehaviorCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Move and Replace notifications are ignored, so a replaced behavior is not attached
            // or detached by this handler.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                if (e.NewItems != null)
                {
                    foreach (var item in e.NewItems)
                    {
                        Interaction.IBehavior l = item as Interaction.IBehavior;
                        if (l != null)
                        {
                            // The chart reference is set before OnAttach so the behavior can use
                            // it during attachment.
                            _attachedBehaviors.Add(l);
                            l.Chart = this;
                            l.OnAttach();
                        }
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Reset)
            {
                // Reset gives no OldItems, so the tracked list is used; ToList makes a copy
                // because items are removed from _attachedBehaviors inside the loop.
                IList oldItems = e.Action == NotifyCollectionChangedAction.Reset ? _attachedBehaviors.ToList() : e.OldItems;
                if (oldItems != null)
                {
                    foreach (var item in oldItems)
                    {
                        Interaction.IBehavior l = item as Interaction.IBehavior;
                        if (l != null)
                        {
                            _attachedBehaviors.Remove(l);
                            // The chart reference is cleared before OnDetach is called.
                            l.Chart = null;
                            l.OnDetach();
                        }
                    }
                }
            }
        }

        private void OnLayersCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                if (e.NewItems != null)
                {
                    foreach (var item in e.NewItems)
                    {
                        IChartLayer l = item as IChartLayer;
                        if (l != null)
                        {
                            _attachedLayers.Add(l);
                            l.Chart = this;
                            // Layers added before the template exists are only tracked here;
                            // OnApplyTemplate places them on the layers canvas later.
                            if (_layersCanvas != null && !(l is C1.Chart.Annotation.IAnnotationLayer))
                            {
                                _layersCanvas.Children.Add(item as Control);
                            }
                        }
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Reset)
            {
                // As with behaviors, Reset detaches every tracked layer, using a copy of the list
                // while it is modified.
                IList oldLayers = e.Action == NotifyCollectionChangedAction.Reset ? _attachedLayers.ToList() : e.OldItems;
                if (oldLayers != null)
                {
                    foreach (var item in oldLayers)
                    {
                        IChartLayer l = item as IChartLayer;
                        if (l != null)
                        {
                            _attachedLayers.Remove(l);
                            l.Chart = null;
                            if (_layersCanvas != null && !(l is C1.Chart.Annotation.IAnnotationLayer))
                                _layersCanvas.Children.Remove(item as Control);
                        }
                    }
                }
            }
        }

        void ISupportCustomRenderEngine.Attach(ICustomRenderEngine engine)
        {
            // This chart draws only through its own canvas or an engine passed to Render;
            // attaching or detaching a custom engine always throws NotSupportedException.
            throw new NotSupportedException();
        }

        void ISupportCustomRenderEngine.Render(IRenderEngine engine, int w, int h)
        {
            // Renders the chart into a caller-supplied engine at the given size, the same path
            // SaveImage uses.
            _chartRenderer.RenderChart(this, engine, w, h);
        }

        void ISupportCustomRenderEngine.Detach()
        {
            throw new NotSupportedException();
        }

        #endregion

        #region IHitTester

        void IHitTester.Add(_Rect rect, int si, int pi, double datax, double datay)
        {
            // Each hit rectangle is tagged with its series index, point index and data values and
            // registered under series index si.
            _chartRenderer.HitTester.Add(new RectArea(rect) { Tag = new DataPoint(si, pi, datax, datay) }, si);
        }

        #endregion

        #region Animation

        /// <summary>
        /// Gets a <see cref="AnimationLoadOptions"/> object that is used to customize the initial load animation.
        /// </summary>
        public AnimationLoadOptions AnimationLoad
        {
            get { return _animationHelper.LoadOptions; }
        }

        /// <summary>
        /// Gets a <see cref="AnimationOptions"/> object that is used to customize the update animation.
        /// </summary>
        public AnimationOptions AnimationUpdate
        {
            get { return _animationHelper.UpdateOptions; }
        }

        /// <summary>
        /// Gets or sets a <see cref="AnimationSettings"/> value that specifies when the chart animate.
        /// </summary>
        public AnimationSettings AnimationSettings
        {
            get { return _animationHelper.Settings; }
            set { _animationHelper.Settings = value; }
        }

        /// <summary>
        /// Occurs when user overrides the animation.
        /// </summary>
        public new event EventHandler<AnimationTransformEventArgs> AnimationTransform
        {
            add { _animationHelper.AnimationTransform += value; }
            remove { _animationHelper.AnimationTransform -= value; }
        }

        bool IAnimatedChart.IsAnimating
        {
            // Position reaches 1 when an animation completes, so any other value counts as
            // animating.
            get { return _animationHelper.Position != 1; }
        }

        double IAnimatedChart.T
        {
            get { return _animationHelper.Position; }
        }

        double[] IAnimatedChart.TransformValues(double[] values, AxisType atype, ISeries ser)
        {
            return _animationHelper.TransformValues(values, atype, ser);
        }

        ISeries[] IAnimatedChart.GetSeries()
        {
            return _animationHelper.GetSeries();
        }

        bool IAnimatedChart.IsVisible(ISeries ser)
        {
            return _animationHelper.IsVisible(ser);
        }

        object IAnimatedChart.DataSource
        {
            get { return ItemsSource; }
        }

        bool IAnimatedChart.AnimateAxes
        {
            get { return _animationHelper.AnimateAxes; }
        }

        /// <summary>
        /// Created in the constructor after Options is set; Invalidate relies on canvas being null
        /// until then.
        /// </summary>
        private AnimationHelper _animationHelper;
        /// <summary>
        /// Created lazily on the first animation and reused, so its Tick handler is attached only
        /// once.
        /// </summary>
        private DispatcherTimer _animationTimer;

        private void StartAnimation()
        {
            // An open tooltip is closed because it would refer to positions that change during the
            // animation.
            if (ToolTip != null) ToolTip.IsOpen = false;
            if(_animationTimer == null)
            {
                _animationTimer = new DispatcherTimer();
                _animationTimer.Tick += _animationTimer_Tick;
            }
            // If the helper's StartAnimation moves Position away from 1, this nested Invalidate
            // takes the dirty-canvas branch rather than starting another animation.
            _animationHelper.StartAnimation();
            Invalidate();
            // The tick interval is read from AnimationOptions.Interval on every start.
            _animationTimer.Interval = System.TimeSpan.FromMilliseconds(AnimationOptions.Interval);
            _animationTimer.Start();
        }

        private void StopAnimation()
        {
            _animationHelper.StopAnimation();
        }

        private void _animationTimer_Tick(object sender, EventArgs e)
        {
            // When Tick reports no more frames, the timer stops first and then the helper is told
            // to stop.
            if (!_animationHelper.Tick())
            {
                _animationTimer.Stop();
                StopAnimation();
            }
            // A redraw follows every tick, including the last one, so the final frame is drawn.
            // ForceRedraw is used instead of Invalidate so that frames never start a new
            // animation.
            ForceRedraw();
        }
        private void ForceRedraw()
        {
            // Marks the canvas dirty and re-arranges it directly, skipping the update-batch and
            // animation checks in Invalidate.
            if (this.canvas != null)
            {
                this.canvas.Dirty = true;
                this.canvas.InvalidateArrange();
            }
        }
        #endregion
    }
}
