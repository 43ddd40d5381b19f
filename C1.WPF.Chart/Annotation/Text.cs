using System.Windows;

namespace C1.WPF.Chart.Annotation
{
    /// <summary>
    /// Represents a text annotation, which will be added to the annotation layer.
    /// </summary>
    public class Text : AnnotationBase, C1.Chart.Annotation.IText
    {
        /// <summary>
        /// Identifies the <see cref="Content"/> dependency property.
        /// </summary>
        /// <returns>The identifier for the <see cref="Content"/> dependency property.</returns>
        public static readonly DependencyProperty ContentProperty =
          DependencyProperty.Register("Content",
          typeof(string), typeof(Text), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Initializes a new instance of the <see cref="Text"/> class.
        /// </summary>
        public Text()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Text"/> class.
        /// </summary>
        public Text(string value)
        {
            // The value is stored as given. The default is string.Empty.
            Content = value;
        }

        /// <summary>
        /// Gets or sets the text content.
        /// </summary>
        public string Content
        {
            // The cast to string holds because Content is registered with type string and a string
            // default.
            get { return (string)GetValue(ContentProperty); }
            // Text has no size override here, so its size comes from AnnotationBase.
            set { SetValue(ContentProperty, value); }
        }
    }
}
