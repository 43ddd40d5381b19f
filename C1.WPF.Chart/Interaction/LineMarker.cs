/*
 * Draws a crosshair marker, a vertical and/or horizontal line plus a content box, over a FlexChart
 * plot area. The marker keeps the intersection in two forms: pixels in _currentPosition and data
 * values in _currentDataPoint. Assigning a chart creates a chart-wide drag helper and subscribes
 * to MouseMove, Loaded and Rendered. In Move mode the marker follows the pointer. In Drag mode,
 * hovering picks the lines or the content as the drag target, and the drag-helper events then move
 * the marker. OnPositionChanged converts pixels to data, rebuilds the content and repositions the
 * parts. Handlers do nothing until OnApplyTemplate has run.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Input;
using C1.WPF.Core;
using C1.Chart;
using System.Diagnostics.CodeAnalysis;

namespace C1.WPF.Chart.Interaction
{
    /// <summary>
    /// C1LineMarker 표시합니다. </summary>
    [TemplatePart(Name = "Root", Type = typeof(Canvas))]
    [TemplatePart(Name = "VerticalLine", Type = typeof(Line))]
    [TemplatePart(Name = "HorizontalLine", Type = typeof(Line))]
    [TemplatePart(Name = "Content", Type = typeof(Border))]
    public class C1LineMarker : Control, IChartLayer
    {
        #region ** fileds

        /// <summary>
        /// These names must match the named elements in the control template, because
        /// OnApplyTemplate looks each part up by these strings.
        /// </summary>
        internal const string RootElementName = "Root";
        internal const string VerticalLinesElementName = "VerticalLine";
        internal const string HorizontalLinesElementName = "HorizontalLine";
        internal const string ContentElementName = "Content";

        internal Line _elementVerticalLine;
        internal Line _elementHorizontalLine;
        internal Border _elementContent;

        // windows position of Marker
        private Point _currentPosition;

        // data position of Marker
        private Point _currentDataPoint;

        /// <summary>
        /// _dragHelper watches the whole chart and is recreated whenever the chart changes.
        /// _contentDragHelper watches only the content border. Both feed the same three handlers,
        /// which tell the sources apart by _dragElement, not by sender.
        /// </summary>
        private C1DragHelper _dragHelper;
        private C1DragHelper _contentDragHelper;

        /// <summary>
        /// Records which part the pointer is hovering over (Lines, Content or None). DoDrag needs
        /// it to be something other than None, and OnDragCompleted resets it.
        /// </summary>
        private DragElement _dragElement;
        /// <summary>
        /// Holds the alignment resolved from Auto at the last reset. It is kept between non-reset
        /// updates so the content box does not switch sides on every move.
        /// </summary>
        private LineMarkerAlignment _actualAlignment;

        // Alignment MarkerContent
        public static readonly DependencyProperty AlignmentProperty =
            DependencyProperty.Register("Alignment", typeof(LineMarkerAlignment), typeof(C1LineMarker), new PropertyMetadata(LineMarkerAlignment.Auto, new PropertyChangedCallback(OnAlignmentPropertyChanged)));

        /// <summary>
        /// Content of Marker object.
        /// </summary>
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register(ContentElementName, typeof(object), typeof(C1LineMarker), new PropertyMetadata(null));

        /// <summary>
        /// Marker can be dragged using Content
        /// </summary>
        public static readonly DependencyProperty DragContentProperty =
            DependencyProperty.Register("DragContent", typeof(bool), typeof(C1LineMarker), new PropertyMetadata(false));

        /// <summary>
        /// Marker can be dragged using Lines
        /// </summary>
        public static readonly DependencyProperty DragLinesProperty =
            DependencyProperty.Register("DragLines", typeof(bool), typeof(C1LineMarker), new PropertyMetadata(false));

        /// <summary>
        /// Marker Dragging threshold
        /// </summary>
        public static readonly DependencyProperty DragThresholdProperty =
            DependencyProperty.Register("DragThreshold", typeof(double), typeof(C1LineMarker), new PropertyMetadata(15d));

        /// <summary>
        /// Property for displaying content only / dragging
        /// </summary>
        public static readonly DependencyProperty InteractionProperty =
            DependencyProperty.Register("Interaction", typeof(LineMarkerInteraction), typeof(C1LineMarker), new PropertyMetadata(LineMarkerInteraction.Move, new PropertyChangedCallback(OnInteractionPropertyChanged)));

        /// <summary>
        /// Display vertical/horizontal line
        /// </summary>
        public static readonly DependencyProperty LinesProperty =
            DependencyProperty.Register("Lines", typeof(LineMarkerLines), typeof(C1LineMarker), new PropertyMetadata(LineMarkerLines.Vertical, new PropertyChangedCallback(OnLinesPropertyChanged)));

        /// <summary>
        /// HorizontalPosition of intersection, 0 ~ 1, LeftEdge ~ RightEdge
        /// </summary>
        public static readonly DependencyProperty HorizontalPositionProperty =
            DependencyProperty.Register("HorizontalPosition", typeof(double), typeof(C1LineMarker), new PropertyMetadata(double.NaN, new PropertyChangedCallback(OnPositionPropertyChanged)));

        /// <summary>
        /// VerticalPosition of intersection, 0 ~ 1, TopEdge ~ BottomEdge
        /// </summary>
        public static readonly DependencyProperty VerticalPositionProperty =
            DependencyProperty.Register("VerticalPosition", typeof(double), typeof(C1LineMarker), new PropertyMetadata(double.NaN, new PropertyChangedCallback(OnPositionPropertyChanged)));

        /// <summary>
        /// Gets or sets the width of the line.
        /// </summary>
        public static readonly DependencyProperty LineWidthProperty =
            DependencyProperty.Register("LineWidth", typeof(double), typeof(C1LineMarker), new PropertyMetadata(1.0));

        /// <summary>
        /// The color of the line.
        /// </summary>
        public static readonly DependencyProperty LineBrushProperty =
            DependencyProperty.Register("LineBrush", typeof(Brush), typeof(C1LineMarker), new PropertyMetadata(Brushes.Black));
        #endregion

        /// <summary>
        /// 기본 Style Key 를 C1LineMarker 로 덮어씁니다. </summary>
        static C1LineMarker()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(C1LineMarker), new FrameworkPropertyMetadata(typeof(C1LineMarker)));
        }

        /// <summary>
        /// 새로운 C1LineMarker 인스턴스를 만듭니다. </summary>
        public C1LineMarker()
        {
            C1.Util.Licensing.LicenseHelper.Validate(typeof(C1LineMarker), this);
        }

        #region ** Private Properties

        /// <summary>
        /// _startDrag is true from DragPreview to DragCompleted, and it stops the hover handlers
        /// from changing _dragElement mid-drag. _isLoaded becomes true once template parts are
        /// fetched; until then the part fields may be null, so handlers return early.
        /// </summary>
        private bool _startDrag = false;
        private bool _isLoaded = false;

        /// <summary>
        /// A drag goes ahead only in Drag interaction mode and only while a hover handler has
        /// picked a target.
        /// </summary>
        private bool DoDrag
        {
            get
            {
                return Interaction == LineMarkerInteraction.Drag && _dragElement != DragElement.None;
            }
        }

        /// <summary>
        /// Converts the 0–1 fraction into a pixel Y inside the plot. With a plot at Y 20 and height
        /// 200, a VerticalPosition of 0.25 gives 70.
        /// </summary>
        private double FixedVerticalPosition
        {
            get
            {
                return ParentChart.PlotRect.Y + ParentChart.PlotRect.Height * VerticalPosition;
            }
        }

        /// <summary>
        /// With a plot at X 40 and width 400, a HorizontalPosition of 0.5 gives 240.
        /// </summary>
        private double FixedHorizontalPosition
        {
            get
            {
                return ParentChart.PlotRect.X + ParentChart.PlotRect.Width * HorizontalPosition;
            }
        }
        #endregion

        #region ** Public Properties
        /// <summary>
        /// X and Y are the data coordinates computed at the last OnPositionChanged. Re-rendering
        /// maps them to pixels but does not change them.
        /// </summary>
        public double X
        {
            get { return _currentDataPoint.X; }
        }

        public double Y
        {
            get { return _currentDataPoint.Y; }
        }

        public LineMarkerAlignment Alignment
        {
            get { return (LineMarkerAlignment)GetValue(AlignmentProperty); }
            set { SetValue(AlignmentProperty, value); }
        }

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public bool DragContent
        {
            get { return (bool)GetValue(DragContentProperty); }
            set { SetValue(DragContentProperty, value); }
        }

        public bool DragLines
        {
            get { return (bool)GetValue(DragLinesProperty); }
            set { SetValue(DragLinesProperty, value); }
        }

        public double DragThreshold
        {
            get { return (double)GetValue(DragThresholdProperty); }
            set { SetValue(DragThresholdProperty, value); }
        }

        public LineMarkerInteraction Interaction
        {
            get { return (LineMarkerInteraction)GetValue(InteractionProperty); }
            set { SetValue(InteractionProperty, value); }
        }

        public LineMarkerLines Lines
        {
            get { return (LineMarkerLines)GetValue(LinesProperty); }
            set { SetValue(LinesProperty, value); }
        }

        public double HorizontalPosition
        {
            get { return (double)GetValue(HorizontalPositionProperty); }
            set { SetValue(HorizontalPositionProperty, value); }
        }

        public double VerticalPosition
        {
            get { return (double)GetValue(VerticalPositionProperty); }
            set { SetValue(VerticalPositionProperty, value); }
        }

        public double LineWidth
        {
            get { return (double)GetValue(LineWidthProperty); }
            set { SetValue(LineWidthProperty, value); }
        }

        public Brush LineBrush
        {
            get { return (Brush)GetValue(LineBrushProperty); }
            set { SetValue(LineBrushProperty, value); }
        }

        #endregion

        #region ** DependencyProperties

        /// <summary>
        /// Each static callback forwards to an instance method with the old value, and the instance
        /// methods do not use it.
        /// </summary>
        private static void OnAlignmentPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is C1LineMarker c1LineMarker)
            {
                c1LineMarker.OnOnAlignmentPropertyChanged((LineMarkerAlignment)e.OldValue);
            }
        }

        private static void OnInteractionPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is C1LineMarker c1LineMarker)
            {
                c1LineMarker.OnInteractionPropertyChanged((LineMarkerInteraction)e.OldValue);
            }
        }

        private static void OnLinesPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is C1LineMarker c1LineMarker)
            {
                c1LineMarker.OnLinesPropertyChanged((LineMarkerLines)e.OldValue);
            }
        }

        private static void OnPositionPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is C1LineMarker c1LineMarker)
            {
                c1LineMarker.OnPositionPropertyChanged((double)e.OldValue);
            }
        }

        /// <summary>
        /// Passing reset = true makes an Auto alignment be resolved again for the current point.
        /// </summary>
        private void OnOnAlignmentPropertyChanged(LineMarkerAlignment oldValue)
        {
            SetContentPosition(_currentPosition, true);
        }

        /// <summary>
        /// Before the template is loaded this does nothing; InitializeUI applies the setting once
        /// the parts exist.
        /// </summary>
        private void OnInteractionPropertyChanged(LineMarkerInteraction oldValue)
        {
            SetIsHitTestVisible();
        }

        private void OnLinesPropertyChanged(LineMarkerLines oldValue)
        {
            // A change made before loading is applied later by OnChartLoaded.
            if (!_isLoaded) return;

            SetLinesVisibility();
        }

        /// <summary>
        /// The current pixel point is re-derived. A NaN fraction keeps that coordinate, and a
        /// number pins it to the plot. The update and the event happen only when the point actually
        /// moves.
        /// </summary>
        private void OnPositionPropertyChanged(double oldValue)
        {
            if (!_isLoaded) return;

            var location = GetActualPosition(_currentPosition);
            if (location != _currentPosition)
            {
                _currentPosition = location;
                OnPositionChanged(true);
            }
        }

        #endregion

        #region ** Private Members

        private FlexChart _parentChart;
        /// <summary>
        /// Holds the plot rectangle from the last time OnChartRendered adjusted the marker; a
        /// different rectangle means the layout changed.
        /// </summary>
        private Rect _plotRect;

        private FlexChart ParentChart
        {
            get { return _parentChart; }
            set
            {
                // The old chart is detached first, which finalizes its drag helper and removes the
                // handlers. A value that is not a FlexChart becomes null and only detaches.
                FlexChart oldChart = _parentChart;
                DetachEvent(oldChart);
                _parentChart = value;
                AttachEvent(_parentChart);
            }
        }

        C1.Chart.IChart IChartLayer.Chart
        {
            get { return ParentChart; }
            set { ParentChart = value as FlexChart; }
        }
        #endregion

        /// <summary>
        /// The event is rised when the intersecton of Marker was changed.
        /// </summary>
        public event EventHandler<PositionChangedArgs> PositionChanged;

        /// <summary>
        /// PositionChanged is raised before _currentDataPoint is updated, so a handler that reads X
        /// or Y during the event sees the previous data point. The method needs ParentChart to be
        /// non-null.
        /// </summary>
        protected void OnPositionChanged(bool reset)
        {
            if (PositionChanged != null)
            {
                PositionChanged(this, new PositionChangedArgs(_currentPosition));
            }

            // Pixel-to-data conversion uses the first series' own axes when it has them, and
            // otherwise the chart axes. OnChartRendered makes the same choice in reverse.
            Series s = ParentChart.Series.Count > 0 ? ParentChart.Series[0] : null;
            Axis axisX = (s != null && s.AxisX != null) ? s.AxisX : ParentChart.AxisX;
            Axis axisY = (s != null && s.AxisY != null) ? s.AxisY : ParentChart.AxisY;
            _currentDataPoint = new Point(axisX.ConvertBack(_currentPosition.X), axisY.ConvertBack(_currentPosition.Y));
            // The content is rebuilt and measured before positioning, because SetContentPosition
            // reads its DesiredSize.
            SetContent();
            SetLinesPosition(_currentPosition);
            SetContentPosition(_currentPosition, reset);
        }

        #region ** Template and Initialization

        /// <summary>
        /// 컨트롤 템플릿 파츠를 초기화합니다. </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Missing parts come back as null through "as". The content events and helper are
            // wired only if the border exists. _isLoaded is set before InitializeUI so hit-test
            // visibility is actually applied.
            _elementHorizontalLine = GetTemplateChild(HorizontalLinesElementName) as Line;
            _elementVerticalLine = GetTemplateChild(VerticalLinesElementName) as Line;
            _elementContent = GetTemplateChild(ContentElementName) as Border;
            if (_elementContent != null)
                InitializeContent();
            _isLoaded = true;
            InitializeUI();
        }
        #endregion

        private void InitializeUI()
        {
            SetIsHitTestVisible();
        }

        /// <summary>
        /// The same three handlers serve both helpers.
        /// </summary>
        private void InitializeDragHelper(C1DragHelper dragHelper)
        {
            dragHelper.DragPreview += OnDragPreview;
            dragHelper.DragDelta += OnDragDelta;
            dragHelper.DragCompleted += OnDragCompleted;
        }

        /// <summary>
        /// Handlers are removed before FinalizeHelper is called. Only the chart-wide helper goes
        /// through this, in DetachEvent.
        /// </summary>
        private void FinializeDragHelper(C1DragHelper dragHelper)
        {
            dragHelper.DragPreview -= OnDragPreview;
            dragHelper.DragDelta -= OnDragDelta;
            dragHelper.DragCompleted -= OnDragCompleted;
            dragHelper.FinalizeHelper();
        }

        /// <summary>
        /// Hovering over the border marks Content as the drag target, and its own helper then
        /// reports the drag deltas.
        /// </summary>
        private void InitializeContent()
        {
            _elementContent.MouseMove += OnElementContentMouseMove;
            _elementContent.MouseLeave += OnElementContentMouseLeave;

            _contentDragHelper = new C1DragHelper(_elementContent, C1DragHelperMode.Both);
            InitializeDragHelper(_contentDragHelper);
        }

        /// <summary>
        /// Each coordinate is replaced by its pinned plot position when the matching fraction is
        /// set. For example, with HorizontalPosition 0.5 and a plot at X 40 and width 400, any X
        /// becomes 240 while Y stays as passed.
        /// </summary>
        private Point GetActualPosition(Point pt)
        {
            return new Point
            {
                Y = double.IsNaN(VerticalPosition) ? pt.Y : FixedVerticalPosition,
                X = double.IsNaN(HorizontalPosition) ? pt.X : FixedHorizontalPosition
            };
        }

        private void SetCursor(FrameworkElement element, System.Windows.Input.Cursor cursor)
        {
            if (element != null)
            {
                element.Cursor = cursor;
            }
        }

        /// <summary>
        /// A string Content is a format pattern filled in by HitTestInfo.Format at the current
        /// point, and a new TextBlock is built on each call. A UIElement is shown as is, and any
        /// other type leaves Child unchanged. If the hit test returns null, the method exits before
        /// measuring, keeping the previous child and size. Measuring is limited to the plot size.
        /// </summary>
        private void SetContent()
        {
            var plotRect = ParentChart.PlotRect;

            if (Content is string)
            {
                var hti = ParentChart.HitTest(_currentPosition);
                if (hti == null) return;

                var text = hti.Format(Content.ToString());

                var textBlock = new TextBlock()
                {
                    Text = text
                };
                _elementContent.Child = textBlock;
            }
            else if (Content is UIElement)
            {
                _elementContent.Child = (UIElement)Content;
            }

            _elementContent.Measure(new Size(plotRect.Width, plotRect.Height));
        }

        /// <summary>
        /// Only the span along each line is set here: the vertical line runs from plot top to
        /// bottom and the horizontal one from left to right. The crossing coordinate comes from
        /// SetLinesPosition.
        /// </summary>
        private void SetLinesSize()
        {
            var plotRect = ParentChart.PlotRect;

            // update _vertical line
            _elementVerticalLine.Y1 = plotRect.Y;
            _elementVerticalLine.Y2 = plotRect.Bottom;

            // update _horizontal line
            _elementHorizontalLine.X1 = plotRect.X;
            _elementHorizontalLine.X2 = plotRect.Right;
        }

        /// <summary>
        /// Both endpoints get the same coordinate, which keeps each line straight. A coordinate
        /// rejected by DataUtils.IsValid leaves that line where it was.
        /// </summary>
        private void SetLinesPosition(Point pt)
        {
            double pos;
            if (C1.Chart.DataUtils.IsValid(pt.X))
            {
                _elementVerticalLine.X2 = _elementVerticalLine.X1 = pos = pt.X;
            }

            if (C1.Chart.DataUtils.IsValid(pt.Y))
            {
                _elementHorizontalLine.Y2 = _elementHorizontalLine.Y1 = pos = pt.Y;
            }
        }

        /// <summary>
        /// The content box is offset from the intersection by half of each line's stroke thickness,
        /// so it sits beside the lines rather than over them.
        /// </summary>
        private void SetContentPosition(Point pt, bool reset)
        {
            if (_elementContent == null) return;

            double cw = _elementContent.DesiredSize.Width;
            double ch = _elementContent.DesiredSize.Height;
            double vw = _elementVerticalLine.StrokeThickness / 2;
            double hh = _elementHorizontalLine.StrokeThickness / 2;
            double x = pt.X;
            double y = pt.Y;

            if (reset)
            {
                // On reset, evaluate the actual alignment
                _actualAlignment = Alignment;
                // Auto chooses Left when the box would cross the plot's right edge, and otherwise
                // Right. It adds Bottom when the box would rise above the plot top, and otherwise
                // Top. For example, with the right edge at 500, pt.X at 450, a box 80 wide and vw
                // 0.5, the box would reach 530.5, which is past 500, so Left is chosen.
                if (_actualAlignment == LineMarkerAlignment.Auto)
                {
                    var p = ParentChart.PlotRect;
                    if (pt.X + cw + vw > p.Right)
                        _actualAlignment = LineMarkerAlignment.Left;
                    else
                        _actualAlignment = LineMarkerAlignment.Right;
                        
                    if (pt.Y - ch - hh < p.Top)
                        _actualAlignment |= LineMarkerAlignment.Bottom;
                    else
                        _actualAlignment |= LineMarkerAlignment.Top;
                }
            }

            // The Right and Bottom cases put the box's top-left corner just past the intersection.
            // A value that matches no case leaves x and y at the point itself.
            switch (_actualAlignment)
            {
                case LineMarkerAlignment.Left:
                    x = pt.X - vw - cw;
                    y = pt.Y + hh;
                    break;
                case LineMarkerAlignment.Top:
                    x = pt.X + vw;
                    y = pt.Y - hh - ch;
                    break;
                case LineMarkerAlignment.Right:
                case LineMarkerAlignment.Bottom:
                    x += vw;
                    y += hh;
                    break;
                // Places the box above and to the left of the intersection.
                case LineMarkerAlignment.Left | LineMarkerAlignment.Top:  // 0x07
                    x = pt.X - vw - cw;
                    y = pt.Y - vw - ch;
                    break;
                case LineMarkerAlignment.Left | LineMarkerAlignment.Bottom: // 0x05
                    x = pt.X - vw - cw;
                    y = pt.Y + hh;
                    break;
            }

            Canvas.SetLeft(_elementContent, x);
            Canvas.SetTop(_elementContent, y);
        }

        /// <summary>
        /// In Drag mode the parts are hit-testable, so the content gets MouseMove and MouseLeave
        /// and can be grabbed. In other modes they ignore the mouse, and the pointer reaches the
        /// chart. Once loaded, all three parts must exist.
        /// </summary>
        private void SetIsHitTestVisible()
        {
            if (_isLoaded)
            {
                if (Interaction == LineMarkerInteraction.Drag)
                {
                    _elementContent.IsHitTestVisible = true;
                    _elementHorizontalLine.IsHitTestVisible = true;
                    _elementVerticalLine.IsHitTestVisible = true;
                }
                else
                {
                    _elementContent.IsHitTestVisible = false;
                    _elementHorizontalLine.IsHitTestVisible = false;
                    _elementVerticalLine.IsHitTestVisible = false;
                }
            }
        }

        private void SetLinesVisibility()
        {
            // Collapsed lines are also skipped by the hover test in OnChartMouseMove, which checks
            // Visibility.
            switch (Lines)
            {
                case LineMarkerLines.None:
                    _elementHorizontalLine.Visibility = Visibility.Collapsed;
                    _elementVerticalLine.Visibility = Visibility.Collapsed;
                    break;
                case LineMarkerLines.Both:
                    _elementHorizontalLine.Visibility = Visibility.Visible;
                    _elementVerticalLine.Visibility = Visibility.Visible;
                    break;
                case LineMarkerLines.Vertical:
                    _elementHorizontalLine.Visibility = Visibility.Collapsed;
                    _elementVerticalLine.Visibility = Visibility.Visible;
                    break;
                case LineMarkerLines.Horizontal:
                    _elementHorizontalLine.Visibility = Visibility.Visible;
                    _elementVerticalLine.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        /// <summary>
        /// Each attach creates a new chart-wide drag helper and subscribes to the chart events.
        /// </summary>
        private void AttachEvent(FlexChart chart)
        {
            if (chart == null)
                return;

            _dragHelper = new C1DragHelper(chart, C1DragHelperMode.Both);
            InitializeDragHelper(_dragHelper);

            chart.MouseMove += OnChartMouseMove;
            chart.Loaded += OnChartLoaded;
            chart.Rendered += OnChartRendered;
        }

        /// <summary>
        /// The chart helper is finalized and cleared before the event handlers are removed.
        /// </summary>
        private void DetachEvent(FlexChart chart)
        {
            if (chart == null)
                return;

            if (_dragHelper != null)
            {
                FinializeDragHelper(_dragHelper);
                _dragHelper = null;
            }
            chart.MouseMove -= OnChartMouseMove;
            chart.Loaded -= OnChartLoaded;
            chart.Rendered -= OnChartRendered;
        }

        private void Move(Point pt, bool reset)
        {
            // Only points whose hit test lands in the chart or plot area, and that differ from the
            // current point, are accepted. Other points leave the marker at its last accepted
            // position.
            HitTestInfo hti = ParentChart.HitTest(pt);
            if ((hti.ChartElement == ChartElement.ChartArea || hti.ChartElement == ChartElement.PlotArea) && _currentPosition != pt)
            {
                // update position
                _currentPosition = pt;

                OnPositionChanged(reset);
            }
        }

        #region ** Event handlers
        /// <summary>
        /// Nothing happens if the template is not applied yet. Otherwise visibility and line spans
        /// are set, and the marker starts at the plot's top-left corner unless fractions pin it
        /// elsewhere.
        /// </summary>
        private void OnChartLoaded(object sender, RoutedEventArgs e)
        {
            if (!_isLoaded)
                return;

            // Lines 설정
            SetLinesVisibility();

            // line 의 size 설정
            SetLinesSize();

            // _currentPosition : line 의 position 상의 좌표
            var location = GetActualPosition(new Point(ParentChart.PlotRect.X, ParentChart.PlotRect.Y));
            if (location != _currentPosition)
            {
                _currentPosition = location;
                OnPositionChanged(true);
            }
        }

        private void OnChartRendered(object sender, EventArgs e)
        {
            if (!_isLoaded)
                return;

            // Work is done only when the plot rectangle changed. The stored data point is
            // converted back to pixels with the same axis choice as OnPositionChanged, so the
            // marker stays on the same data value after a layout change. Neither PositionChanged
            // nor SetContent runs, and reset = false keeps the box on its current side.
            if (_plotRect != ParentChart.PlotRect)
            {
                _plotRect = ParentChart.PlotRect;

                SetLinesSize();
                Series s = ParentChart.Series.Count > 0 ? ParentChart.Series[0] : null;
                Axis axisX = (s != null && s.AxisX != null) ? s.AxisX : ParentChart.AxisX;
                Axis axisY = (s != null && s.AxisY != null) ? s.AxisY : ParentChart.AxisY;
                Point loaction = new Point(axisX.Convert(_currentDataPoint.X), axisY.Convert(_currentDataPoint.Y));
                if (loaction != _currentPosition)
                {
                    _currentPosition = loaction;
                    SetLinesPosition(loaction);
                    SetContentPosition(loaction, false);
                }
            }
        }

        private void OnChartMouseMove(object sender, MouseEventArgs e)
        {
            // Hover and move tracking pause while a drag is running.
            if (_startDrag || !_isLoaded)
                return;
            Point point = e.GetPosition(this);
            if (Interaction == LineMarkerInteraction.Drag)
            {
                // drag-move in LineMarker coordinates
                if (DragLines)
                {
                    // A line counts as hovered within DragThreshold pixels on either side. For a
                    // vertical line at X 200 with the default threshold of 15, a pointer between
                    // 185 and 215 selects Lines.
                    double x1v = _elementVerticalLine.X1, y1h = _elementHorizontalLine.Y1;
                    if ((point.X >= x1v - DragThreshold && point.X <= x1v + DragThreshold && _elementVerticalLine.Visibility == Visibility.Visible) ||
                        (point.Y >= y1h - DragThreshold && point.Y <= y1h + DragThreshold && _elementHorizontalLine.Visibility == Visibility.Visible))
                    {
                        SetCursor(ParentChart, Cursors.Hand);
                        _dragElement = DragElement.Lines;
                        return;
                    }
                }

                // If no line is near, the drag target is cleared and the chart cursor is reset.
                _dragElement = DragElement.None;
                ParentChart.Cursor = Cursors.Arrow;
            }
            else if (Interaction == LineMarkerInteraction.Move)
            {
                point = e.GetPosition(this);
                // In Move mode the marker follows the pointer, and reset = true re-resolves Auto
                // alignment on every move.
                Move(point, true);
            }
        }

        private void OnDragPreview(object sender, C1DragPreviewEventArgs e)
        {
            // A drag starts only when a hover handler picked a target in Drag mode.
            if (DoDrag)
            {
                _startDrag = true;
            }
        }

        private void OnDragDelta(object sender, C1DragDeltaEventArgs e)
        {
            if (DoDrag)
            {
                var pt = new Point();
                // A content drag adds the delta to the current point, while a line drag uses the
                // absolute pointer position on the chart. If only one line is shown, the other
                // axis stays fixed. For example, from (100, 80) a delta of (5, −3) with Lines
                // Vertical gives (105, 80). Pinned fractions still override through
                // GetActualPosition.
                if (_dragElement == DragElement.Content)
                {
                    pt.X = _currentPosition.X + (Lines == LineMarkerLines.Horizontal ? 0 : e.DeltaTranslation.X);
                    pt.Y = _currentPosition.Y + (Lines == LineMarkerLines.Vertical ? 0 : e.DeltaTranslation.Y);
                }
                else
                {
                    pt = e.GetPosition(ParentChart);
                    pt.X = Lines == LineMarkerLines.Horizontal ? _currentPosition.X : pt.X;
                    pt.Y = Lines == LineMarkerLines.Vertical ? _currentPosition.Y : pt.Y;
                }
                // Alignment is re-resolved only for line drags, so a box being dragged does not
                // jump to the other side under the pointer.
                Move(GetActualPosition(pt), _dragElement == DragElement.Lines);
            }
        }

        private void OnDragCompleted(object sender, C1DragCompletedEventArgs e)
        {
            // Ending a drag restores the cursor on whichever element was used, clears the target
            // and re-resolves the alignment at the final point.
            if (DoDrag)
            {
                _startDrag = false;
                if (_dragElement == DragElement.Content)
                    SetCursor(_elementContent, Cursors.Arrow);
                else if (_dragElement == DragElement.Lines)
                    SetCursor(ParentChart, Cursors.Arrow);
                _dragElement = DragElement.None;
                SetContentPosition(_currentPosition, true);
            }
        }

        private void OnElementContentMouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the box clears the Content target, unless a drag is in progress.
            if (!_startDrag && DragContent && Interaction == LineMarkerInteraction.Drag)
            {
                _dragElement = DragElement.None;
                SetCursor(_elementContent, Cursors.Arrow);
            }
        }

        private void OnElementContentMouseMove(object sender, MouseEventArgs e)
        {
            // Hovering over the box marks it as the drag target only when DragContent is set, Drag
            // mode is active and no drag is running.
            if (!_startDrag && DragContent && Interaction == LineMarkerInteraction.Drag)
            {
                _dragElement = DragElement.Content;
                SetCursor(_elementContent, Cursors.Hand);
            }
        }
        #endregion
    }
}
