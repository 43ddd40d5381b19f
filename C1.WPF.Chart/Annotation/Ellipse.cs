using System.Windows;
using System.Windows.Media.Animation;

namespace C1.WPF.Chart.Annotation
{
    /// <summary>
    /// Represents a ellipse annotation, which will be added to the annotation layer.
    /// </summary>
    public class Ellipse : Shape, C1.Chart.Annotation.IEllipse
    {
        /// <summary>
        /// Identifies the <see cref="Width"/> dependency property.
        /// </summary>
        /// <returns>The identifier for the <see cref="Width"/> dependency property.</returns>
        public static readonly DependencyProperty WidthProperty =
          DependencyProperty.Register("Width",
            typeof(double), typeof(Ellipse), new PropertyMetadata((double)0));

        /// <summary>
        /// Identifies the <see cref="Height"/> dependency property.
        /// </summary>
        /// <returns>The identifier for the <see cref="Height"/> dependency property.</returns>
        public static readonly DependencyProperty HeightProperty =
          DependencyProperty.Register("Height",
            typeof(double),
            typeof(Ellipse),
            new PropertyMetadata((double)0));

        /// <summary>
        /// Initializes a new instance of the <see cref="Ellipse"/> class.
        /// </summary>
        public Ellipse()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Ellipse"/> class.
        /// </summary>
        /// <param name="value">The text.</param>
        public Ellipse(string value)
            : base(value)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Ellipse"/> class.
        /// </summary>
        /// <param name="value">The text.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        public Ellipse(string value, int width, int height)
            : this(value)
        {
            // The int arguments widen to double. They are applied after base(value), so Content is
            // already set, and the two setters do not depend on each other.
            this.Width = width;
            this.Height = height;
        }

        /// <summary>
        /// Gets or sets the width of the ellipse.
        /// </summary>
        public double Width
        {
            // The cast to double holds because Width and Height are registered with type double
            // and a double default.
            get { return (double)GetValue(WidthProperty); }
            set { SetValue(WidthProperty, value); }
        }

        /// <summary>
        /// Gets or sets the height of the ellipse.
        /// </summary>
        public double Height
        {
            get { return (double)GetValue(HeightProperty); }
            set { SetValue(HeightProperty, value); }
        }

        /// <summary>
        /// Calculates the size of the annotation.
        /// </summary>
        /// <returns>The size.</returns>
        protected override C1.Chart._Size GetSize()
        {
            // Width and Height are used as given with no fallback, so an axis left at the default
            // of 0 has no extent. For example, Width 40 and Height 20 give a 40 by 20 size.
            return new C1.Chart._Size(this.Width, this.Height);
        }
    }
}
