using C1.Chart;
using System.Windows;

namespace C1.WPF.Chart
{
    /// <summary>
    /// Defines base class for data labels associated with a <see cref="FlexChartBase"/> control.
    /// </summary>
    /// <remarks>
    /// Data labels are small captions that annotate points in a chart.
    /// They are normally positioned relative to the points, using one of the
    /// <see cref="LabelPosition"/> values.
    /// </remarks>
    public abstract class DataLabelBase : DependencyObject, IStyleProvider
    {
        /// <summary>
        /// Identifies the <see cref="Style"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty StyleProperty =
        DependencyProperty.Register("Style", typeof(ChartStyle), typeof(DataLabel), new PropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="BorderStyle"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty BorderStyleProperty =
        DependencyProperty.Register("BorderStyle", typeof(ChartStyle), typeof(DataLabel), new PropertyMetadata(null));

        /// <summary>
        /// These are plain fields rather than dependency properties. Each setter redraws the
        /// hosting chart only when the value actually changes.
        /// </summary>
        private string _content;
        private bool _border;
        private bool _connectingLine;
        private int _offset;
        private FlexChartBase _chart;
        /// <summary>
        /// Initializes a new instance of DataLabelBase class.
        /// </summary>
        protected DataLabelBase()
        {
            // Style starts as an empty ChartStyle, so GetStyle sees a non-null Style unless it is
            // later set to null.
            Style = new ChartStyle();
        }

        /// <summary>
        /// Gets or sets a title format to format the content of the label
        /// </summary>
        public string Content
        {
            get
            {
                return _content;
            }
            set
            {
                // String inequality compares content, so assigning an equal string does not
                // trigger a redraw.
                if (_content != value)
                {
                    _content = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Determines whether Border for the label needs to be shown.
        /// </summary>
        public bool Border
        {
            get
            {
                return _border;
            }
            set
            {
                if (_border != value)
                {
                    _border = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Determines whether connecting line needs to be shown if the position of the label is moved away from point.
        /// </summary>
        public bool ConnectingLine
        {
            get
            {
                return _connectingLine;
            }
            set
            {
                if (_connectingLine != value)
                {
                    _connectingLine = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets an offset in pixels to apply to the position of a data label.
        /// Positive values always move the label farther from the point.
        /// </summary>
        public int Offset
        {
            get
            {
                return _offset;
            }
            set
            {
                if (_offset != value)
                {
                    _offset = value;
                    Invalidate();
                }
            }
        }


        /// <summary>
        /// Gets or sets the appearance of the data labels.
        /// </summary>
        public ChartStyle Style
        {
            // Style is a dependency property registered without a change callback, so assigning it
            // does not call Invalidate the way the plain-field properties do.
            get { return (ChartStyle)GetValue(StyleProperty); }
            set { SetValue(StyleProperty, value); }
        }
        
       
        /// <summary>
        /// Gets or sets the appearance of the border of the data labels.
        /// </summary>
        public ChartStyle BorderStyle
        {
            get { return (ChartStyle)GetValue(BorderStyleProperty); }
            set { SetValue(BorderStyleProperty, value); }
        }

        /// <summary>
        /// Gets hosting <see cref="FlexChartBase"/>
        /// </summary>
        internal FlexChartBase Chart
        {
            get
            {
                return _chart;
            }
            set
            {
                // The hosting chart assigns this. Assigning it does not itself trigger a redraw.
                _chart = value;
            }
        }

        /// <summary>
        /// Call Invalidate method to refresh the chart.
        /// </summary>
        protected void Invalidate()
        {
            // Invalidate does nothing until a chart is attached, so properties can be set before
            // the label is hosted.
            if (Chart != null)
                Chart.Invalidate();
        }

        /// <summary>
        /// Resolves a style by name. "Border" merges BorderStyle, then Style, then the chart's
        /// default style, in that order. Any other name, including null, uses Style and then the
        /// chart's default style.
        /// </summary>
        _Style IStyleProvider.GetStyle(string name)
        {
            if(name == "Border")
            {
                var ret1 = new _Style();
                if (BorderStyle != null)
                    ret1 = BorderStyle.ToStyle();
                if (Style != null)
                {
                    ret1.Combine(Style.ToStyle());
                    // Combining with Style may still leave no border thickness, so Style's own
                    // StrokeThickness is copied in directly.
                    if (ret1.StrokeThickness == 0) ret1.StrokeThickness = Style.StrokeThickness;
                }
                // A zero thickness falls back to 1, so the border keeps a visible stroke when
                // neither style sets one.
                if (ret1.StrokeThickness == 0) ret1.StrokeThickness = 1;
                // Without a hosting chart the label style is returned without the chart-level
                // defaults.
                return Chart == null ? ret1 : ret1.Combine(((IStyleProvider)Chart).GetStyle(null));
            }
            // The thickness of 1 survives only when Style is null; otherwise Style.ToStyle()
            // replaces this object entirely.
            var ret = new _Style { StrokeThickness = 1 };
            if (Style != null)
                ret = Style.ToStyle();
            return Chart == null ? ret : ret.Combine(((IStyleProvider)Chart).GetStyle(null));
        }

        /// <summary>
        /// A null style clears the target property. Any name other than "Border", including null,
        /// writes Style.
        /// </summary>
        void IStyleProvider.SetStyle(_Style style, string name)
        {
            var componentStyle = style != null ? new ChartStyle(style) : null;
            if (name == "Border")
                BorderStyle = componentStyle;
            else
                Style = componentStyle;
        }
    }

    /// <summary>
    /// Defines a data labels associated with a <see cref="FlexChartBase"/> control.
    /// </summary>
    /// <remarks>
    /// Data labels are small captions that annotate points in a chart.
    /// They are normally positioned relative to the points, using one of the
    /// <see cref="LabelPosition"/> values.
    /// </remarks>
    public class DataLabel : DataLabelBase, IDataLabel
    {
        private LabelPosition _position;
        private LabelOverlapping _overlapping;
        /// <summary>
        /// Non-zero defaults are OutsidePlotArea, WordWrap and 100 auto labels. The other fields
        /// start at zero or at the enum's zero value.
        /// </summary>
        private LabelOverlappingOptions _overlappingOptions = LabelOverlappingOptions.OutsidePlotArea;
        private ContentOptions _contentOptions = ContentOptions.WordWrap;
        private int _angle;
        private int _maxWidth;
        private int _maxLines;
        /// <summary>
        /// Setting the same value again is ignored, so no redraw happens.
        /// </summary>
        private int _maxAutoLabels = 100;

        /// <summary>
        /// Initializes a new instance of DataLabel class.
        /// </summary>
        public DataLabel() { }

        /// <summary>
        /// Gets or sets the position of the data labels relative to their points.
        /// </summary>
        public LabelPosition Position
        {
            get
            {
                return _position;
            }
            set
            {
                if (_position != value)
                {
                    _position = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the way data labels are rendered when there is not enough room in the chart to show all of them.
        /// </summary>
        public LabelOverlapping Overlapping
        {
            get
            {
                return _overlapping;
            }
            set
            {
                if (_overlapping != value)
                {
                    _overlapping = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value which indicates where the label should be forced after the Overlapping option is taken into account. The default value is OutsidePlotArea.
        /// </summary>
        public LabelOverlappingOptions OverlappingOptions
        {
            get
            {
                return _overlappingOptions;
            }
            set
            {
                if (_overlappingOptions != value)
                {
                    _overlappingOptions = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the value which specifies if the display content is to be wordwrapped or trimmed.
        /// </summary>
        public ContentOptions ContentOptions
        {
            get
            {
                return _contentOptions;
            }
            set
            {
                if (_contentOptions != value)
                {
                    _contentOptions = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets a rotation angle (in degrees) to apply to all data labels.
        /// </summary>
        public int Angle
        {
            get
            {
                return _angle;
            }
            set
            {
                if (_angle != value)
                {
                    _angle = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets a maximum width of the label in pixels.
        /// </summary>
        public int MaxWidth
        {
            get
            {
                return _maxWidth;
            }
            set
            {
                if (_maxWidth != value)
                {
                    _maxWidth = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets a maximum number of lines for data label.
        /// </summary>
        public int MaxLines
        {
            get
            {
                return _maxLines;
            }
            set
            {
                if (_maxLines != value)
                {
                    _maxLines = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets a maximum number of labels to show in all labels.
        /// </summary>
        public int MaxAutoLabels
        {
            get
            {
                return _maxAutoLabels;
            }
            set
            {
                if (_maxAutoLabels != value)
                {
                    _maxAutoLabels = value;
                    Invalidate();
                }
            }
        }
    }

    /// <summary>
    /// Defines a data labels associated <see cref="PieSeries"/> <see cref="FunnelSeries"/> .
    /// </summary>
    /// <remarks>
    /// Data labels are small captions that annotate points in a chart.
    /// They are normally positioned relative to the points, using one of the
    /// <see cref="PieLabelPosition"/> values.
    /// </remarks>
    public class PieDataLabel : DataLabelBase, IPieDataLabel
    {
        /// <summary>
        /// Both fields start at the zero value of their enum until set.
        /// </summary>
        private PieLabelPosition _position;
        private PieLabelOverlapping _overlapping;

        /// <summary>
        /// Initializes a new instance of PieDataLabel class.
        /// </summary>
        public PieDataLabel() { }

        /// <summary>
        /// Gets or sets the position of the data labels relative to their points.
        /// </summary>
        public PieLabelPosition Position
        {
            get
            {
                return _position;
            }
            set
            {
                if (_position != value)
                {
                    _position = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the way PieDataLabels are rendered for <see cref="PieSeries"/> <see cref="FunnelSeries"/> when there is not enough room in the chart to show all of them.
        /// </summary>
        public PieLabelOverlapping Overlapping
        {
            get
            {
                return _overlapping;
            }
            set
            {
                if (_overlapping != value)
                {
                    _overlapping = value;
                    Invalidate();
                }
            }
        }
    }
}
