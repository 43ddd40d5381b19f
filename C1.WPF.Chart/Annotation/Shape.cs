using System.Windows;

namespace C1.WPF.Chart.Annotation
{
    /// <summary>
    /// Represents a shape annotation containing the element style.
    /// </summary>
    public abstract class Shape : AnnotationBase, C1.Chart.Annotation.IShape, C1.Chart.IStyleProvider
    {
        /// <summary>
        /// Identifies the <see cref="Content"/> dependency property.
        /// </summary>
        /// <returns>The identifier for the <see cref="Content"/> dependency property.</returns>
        public static readonly DependencyProperty ContentProperty =
          DependencyProperty.Register("Content",
            typeof(string), typeof(Shape), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Style for the text Content, kept apart from the shape's own Style. When it is null, only
        /// the chart-wide style is combined in.
        /// </summary>
        public static readonly DependencyProperty ContentStyleProperty =
         DependencyProperty.Register("ContentStyle",
         typeof(ChartStyle), typeof(Shape), new PropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// Initializes a new instance of the <see cref="Shape"/> class.
        /// </summary>
        public Shape()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Shape"/> class.
        /// </summary>
        public Shape(string value)
        {
            // The value is stored as given. The default is string.Empty, which hides the text.
            Content = value;
        }

        /// <summary>
        /// Gets or sets the text content in <see cref="Shape"/>.
        /// If set to <see cref="string"/>.Empty the text will not be shown.
        /// </summary>
        public string Content
        {
            get { return (string)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public ChartStyle ContentStyle
        {
            get { return (ChartStyle)GetValue(ContentStyleProperty); }
            set { SetValue(ContentStyleProperty, value); }
        }

        /// <summary>
        /// The name "Content" selects the text style. Any other name, including null, selects the
        /// shape's own style.
        /// </summary>
        C1.Chart._Style C1.Chart.IStyleProvider.GetStyle(string name)
        {
            if (name == "Content")
            {
                C1.Chart._Style content = new C1.Chart._Style();
                if (ContentStyle != null)
                    content = ContentStyle.ToStyle();
                // The per-annotation style is combined with the chart-wide style, which is read by
                // passing a null name.
                return content.Combine(((C1.Chart.IStyleProvider)Chart).GetStyle(null));
            }
            else
            {
                // A stroke thickness of 1 is the default only when no Style is set. A set Style
                // replaces this object entirely, so its own thickness is used.
                C1.Chart._Style style = new C1.Chart._Style() { StrokeThickness = 1 };
                if (Style != null)
                {
                    style = Style.ToStyle();
                }
                return style.Combine(((C1.Chart.IStyleProvider)Chart).GetStyle(null));
            }

        }

        void C1.Chart.IStyleProvider.SetStyle(C1.Chart._Style style, string name)
        {
            // A null style clears the matching property instead of producing an empty ChartStyle.
            var shapeStyle = style != null ? new ChartStyle(style) : null;
            // Uses the same name rule as GetStyle, so a style written under a name is read back
            // from the same property.
            if (name == "Content")
            {
                ContentStyle = shapeStyle;
            }
            else
            {
                this.Style = shapeStyle;
            }
        }
    }
}
