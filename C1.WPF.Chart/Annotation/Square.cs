using System.Windows;
using C1.Chart.Annotation;

namespace C1.WPF.Chart.Annotation
{
    /// <summary>
    /// Represents a square annotation, which will be added to the annotation layer.
    /// </summary>
    public class Square : Shape, C1.Chart.Annotation.ISquare
    {
        /// <summary>
        /// Identifies the <see cref="Length"/> dependency property.
        /// </summary>
        /// <returns>The identifier for the <see cref="Length"/> dependency property.</returns>
        public static readonly DependencyProperty LengthProperty =
          DependencyProperty.Register("Length",
          typeof(double), typeof(Square), new PropertyMetadata((double)0));

        /// <summary>
        /// Initializes a new instance of the <see cref="Square"/> class.
        /// </summary>
        public Square()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Square"/> class.
        /// </summary>
        public Square(string value)
            : base(value)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Square"/> class.
        /// </summary>
        public Square(string value, int length)
            : this(value)
        {
            // The int argument widens to double before it is stored in the double-typed dependency
            // property.
            this.Length = length;
        }

        /// <summary>
        /// Gets or sets the size of the square.
        /// </summary>
        public double Length
        {
            // The cast to double holds because Length is registered as double with a double
            // default.
            get { return (double)GetValue(LengthProperty); }
            set { SetValue(LengthProperty, value); }
        }

        /// <summary>
        /// Calculates the size of the annotation.
        /// </summary>
        /// <returns>The size.</returns>
        protected override C1.Chart._Size GetSize()
        {
            // Length sets both axes, so Length 12 gives a 12 by 12 size and the default of 0 gives
            // a zero size.
            return new C1.Chart._Size(Length, Length);
        }
    }
}
