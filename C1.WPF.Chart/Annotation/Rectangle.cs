using System.Windows;

namespace C1.WPF.Chart.Annotation
{
    /// <summary>
    /// Represents a rectangle annotation, which will be added to the annotation layer.
    /// </summary>
    public class Rectangle : Shape, C1.Chart.Annotation.IRectangle
    {
        /// <summary>
        /// Identifies the <see cref="Width"/> dependency property.
        /// </summary>
        /// <returns>The identifier for the <see cref="Width"/> dependency property.</returns>
        public static readonly DependencyProperty WidthProperty =
          DependencyProperty.Register("Width",
          typeof(double), typeof(Rectangle), new PropertyMetadata((double)0));

        /// <summary>
        /// Identifies the <see cref="Height"/> dependency property.
        /// </summary>
        /// <returns>The identifier for the <see cref="Height"/> dependency property.</returns>
        public static readonly DependencyProperty HeightProperty =
          DependencyProperty.Register("Height",
          typeof(double), typeof(Rectangle), new PropertyMetadata((double)0));

        /// <summary>
        /// Initializes a new instance of the <see cref="Rectangle"/> class.
        /// </summary>
        public Rectangle()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Rectangle"/> class.
        /// </summary>
        public Rectangle(string value)
            : base(value)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Rectangle"/> class.
        /// </summary>
        public Rectangle(string value, double width, double height)
            : this(value)
        {
            // Height is set before Width. The two properties are independent, so this order has no
            // effect on the result.
            this.Height = height;
            this.Width = width;
        }

        /// <summary>
        /// Gets or sets the width of the rectangle.
        /// </summary>
        public double Width
        {
            // The cast to double holds because both properties are registered as double with a
            // double default.
            get { return (double)GetValue(WidthProperty); }
            set { SetValue(WidthProperty, value); }
        }

        /// <summary>
        /// Gets or sets the height of the rectangle.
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
            // Width and Height pass through unchanged, so the default of 0 yields an empty
            // rectangle. For example, Width 80 and Height 30 give an 80 by 30 size.
            return new C1.Chart._Size(Width, Height);
        }
    }
}
