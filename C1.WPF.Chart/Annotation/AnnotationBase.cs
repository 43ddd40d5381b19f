using System.Windows;
using System.Windows.Media;

namespace C1.WPF.Chart.Annotation
{
    /// <summary>
    /// Base class for the annotation.
    /// </summary>
    public abstract partial class AnnotationBase : DependencyObject, C1.Chart.Annotation.IAnnotationBase, C1.Chart.IStyleProvider
    {
        /// <summary>
        /// Identifies the <see cref="Attachment"/> dependency property.
        /// </summary>
        /// <returns>The identifier for the <see cref="Attachment"/> dependency property.</returns>
        public static readonly DependencyProperty AttachmentProperty =
          DependencyProperty.Register("Attachment",
            typeof(C1.Chart.Annotation.AnnotationAttachment), typeof(AnnotationBase), new PropertyMetadata(C1.Chart.Annotation.AnnotationAttachment.Absolute));

        /// <summary>
        /// Identifies the <see cref="Location"/> dependency property.
        /// </summary>
        /// <returns>The identifier for the <see cref="Location"/> dependency property.</returns>
        public static readonly DependencyProperty LocationProperty =
          DependencyProperty.Register("Location",
          typeof(Point), typeof(AnnotationBase), new PropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// Identifies the <see cref="PointIndex"/> dependency property.
        /// </summary>
        /// <returns>The identifier for the <see cref="PointIndex"/> dependency property.</returns>
        public static readonly DependencyProperty PointIndexProperty =
          DependencyProperty.Register("PointIndex",
            typeof(int), typeof(AnnotationBase), new PropertyMetadata(0));

        /// <summary>
        /// Identifies the <see cref="Position"/> dependency property.
        /// </summary>
        /// <returns>The identifier for the <see cref="Position"/> dependency property.</returns>
        public static readonly DependencyProperty PositionProperty =
          DependencyProperty.Register("Position",
          typeof(C1.Chart.Annotation.AnnotationPosition), typeof(AnnotationBase), new PropertyMetadata(C1.Chart.Annotation.AnnotationPosition.Center));

        /// <summary>
        /// Identifies the <see cref="SeriesIndex "/> dependency property.
        /// </summary>
        /// <returns>The identifier for the <see cref="SeriesIndex "/> dependency property.</returns>
        public static readonly DependencyProperty SeriesIndexProperty =
          DependencyProperty.Register("SeriesIndex",
          typeof(int), typeof(AnnotationBase), new PropertyMetadata(0));

        /// <summary>
        /// Identifies the <see cref="TooltipText"/> dependency property.
        /// </summary>
        /// <returns>The identifier for the <see cref="TooltipText"/> dependency property.</returns>
        public static readonly DependencyProperty TooltipTextProperty =
          DependencyProperty.Register("TooltipText",
          typeof(string), typeof(AnnotationBase), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Identifies the <see cref="Style "/> dependency property.
        /// </summary>
        /// <returns>The identifier for the <see cref="Style "/> dependency property.</returns>
        public static readonly DependencyProperty StyleProperty =
          DependencyProperty.Register("Style",
          typeof(ChartStyle), typeof(AnnotationBase), new PropertyMetadata((PropertyChangedCallback)null));


        /// <summary>
        /// Set by AnnotationLayer when the annotation is in a layer that has a chart. GetStyle
        /// reads the chart's style through this field, so it must be set before styles are
        /// resolved.
        /// </summary>
        private FlexChartBase _chart;

        /// <summary>
        /// Initializes a new instance of the <see cref="AnnotationBase"/> class.
        /// </summary>
        public AnnotationBase()
        {
            Location = new Point(0, 0);
            // Set per instance rather than as the metadata default, because a reference-type
            // default in PropertyMetadata would be one ChartStyle shared by every annotation.
            Style = new ChartStyle() { Fill = new SolidColorBrush(Colors.Black) };
        }

        /// <summary>
        /// Gets or sets the attachment value to determine how <see cref="C1.Chart.Annotation.AnnotationBase.Location"/>
        /// property should be positioned within the plot area.
        /// </summary>
        public C1.Chart.Annotation.AnnotationAttachment Attachment
        {
            get { return (C1.Chart.Annotation.AnnotationAttachment)GetValue(AttachmentProperty); }
            set { SetValue(AttachmentProperty, value); }
        }

        /// <summary>
        /// Gets or sets the location of the annotation.
        /// </summary>
        public Point Location
        {
            get { return (Point)GetValue(LocationProperty); }
            set { SetValue(LocationProperty, value); }
        }

        /// <summary>
        /// Gets or sets the data point index of the line.
        /// </summary>
        /// <remarks>
        /// Applies only to annotation which is attached to the chart's data point.
        /// </remarks>
        public int PointIndex
        {
            get { return (int)GetValue(PointIndexProperty); }
            set { SetValue(PointIndexProperty, value); }
        }

        /// <summary>
        /// Gets or sets the position of the annotation 
        /// relative to the attachment point that is defined by <see cref="C1.Chart.Annotation.AnnotationBase.Location"/> property.
        /// </summary>
        public C1.Chart.Annotation.AnnotationPosition Position
        {
            get { return (C1.Chart.Annotation.AnnotationPosition)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        /// <summary>
        /// Gets or sets the bound series index of <see cref="FlexChart"/>. 
        /// </summary>
        public int SeriesIndex
        {
            get { return (int)GetValue(SeriesIndexProperty); }
            set { SetValue(SeriesIndexProperty, value); }
        }

        /// <summary>
        /// Gets or sets the text which is going to be displayed in a tooltip when hovering over the annotation.
        /// </summary>
        public string TooltipText
        {
            get { return (string)GetValue(TooltipTextProperty); }
            set { SetValue(TooltipTextProperty, value); }
        }

        /// <summary>
        /// Gets or sets the chart element style.
        /// </summary>
        public ChartStyle Style
        {
            get { return (ChartStyle)GetValue(StyleProperty); }
            set { SetValue(StyleProperty, value); }
        }

        internal FlexChartBase Chart
        {
            get { return _chart; }
            set { _chart = value; }
        }

        // 最後に描いた位置と大きさ（AnnotationRenderer が記録する）
        internal C1.Chart._Rect Bounds { get; set; }

        /// <summary>
        /// Measures from the rectangle last stored in Bounds. Before any render, Bounds still holds
        /// its initial value.
        /// </summary>
        internal double Distance(double x, double y)
        {
            return C1.Chart.MathUtils.Distance(Bounds, new C1.Chart._Point(x, y));
        }

        #region IAnnotationBase implementation

        /// <summary>
        /// Converts between the platform-neutral point and the WPF Point. The setter goes through
        /// the dependency property, so bindings and change notification still apply.
        /// </summary>
        C1.Chart._Point C1.Chart.Annotation.IAnnotationBase.Location
        {
            get { return new C1.Chart._Point(Location.X, Location.Y); }
            set { Location = new Point(value.X, value.Y); }
        }

        C1.Chart._Style C1.Chart.IStyleProvider.GetStyle(string name)
        {
            // Fallback for when Style has been cleared: a one-unit stroke with nothing else set.
            C1.Chart._Style style = new C1.Chart._Style() { StrokeThickness = 1 };
            if (Style != null)
            {
                style = Style.ToStyle();
            }
            // The annotation's own settings are combined with the chart's style as the base. This
            // requires Chart to be set.
            return style.Combine(((C1.Chart.IStyleProvider)_chart).GetStyle(null));
        }

        void C1.Chart.IStyleProvider.SetStyle(C1.Chart._Style style, string name)
        {
            // A null style clears Style, so GetStyle then falls back to the one-unit stroke.
            var st = style != null ? new ChartStyle(style) : null;
            Style = st;
        }

        C1.Chart._Size C1.Chart.Annotation.IAnnotationBase.GetSize()
        {
            // Routes the interface call to the virtual method, so subclass overrides such as
            // Polygon's are the ones the renderer gets.
            return this.GetSize();
        }

        /// <summary>
        /// Calculates the size of the annotation.
        /// </summary>
        /// <returns>The size.</returns>
        protected virtual C1.Chart._Size GetSize()
        {
            // The base annotation reports an empty size. Annotations with an extent override this.
            return new C1.Chart._Size();
        }

        C1.Chart._Rect C1.Chart.Annotation.IAnnotationBase.Bounds
        {
            get { return this.Bounds; }
        }

        double C1.Chart.Annotation.IAnnotationBase.Distance(double x, double y)
        {
            return this.Distance(x, y);
        }

        #endregion
    }
}
