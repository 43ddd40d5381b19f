using System.Windows;
using System.Windows.Media.Animation;
using C1.Chart.Annotation;

namespace C1.WPF.Chart.Annotation
{
    /// <summary>
    /// Represents a circle annotation, which will be added to the annotation layer.
    /// </summary>
    public class Circle : Shape, C1.Chart.Annotation.ICircle
    {
        /// <summary>
        /// Identifies the <see cref="Radius"/> dependency property.
        /// </summary>
        /// <returns>The identifier for the <see cref="Radius"/> dependency property.</returns>
        public static readonly DependencyProperty RadiusProperty =
          DependencyProperty.Register("Radius",
            typeof(double), typeof(Circle), new PropertyMetadata((double)0));

        /// <summary>
        /// Initializes a new instance of the <see cref="Circle"/> class.
        /// </summary>
        public Circle()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Circle"/> class.
        /// </summary>
        public Circle(string value)
            : base(value)
        {
        }

        /// <summary> 
        /// Initializes a new instance of the <see cref="Circle"/> class.
        /// </summary>
        public Circle(string value, int radius)
            : this(value)
        {
            // The int argument widens to double without loss before it is stored in the
            // double-typed dependency property.
            this.Radius = radius;
        }

        /// <summary>
        /// Gets or sets the size of the circle.
        /// </summary>
        public double Radius
        {
            // The cast to double holds because the property is registered with type double and a
            // double default.
            get { return (double)GetValue(RadiusProperty); }
            set { SetValue(RadiusProperty, value); }
        }

        /// <summary>
        /// Calculates the size of the annotation.
        /// </summary>
        /// <returns>The size.</returns>
        protected override C1.Chart._Size GetSize()
        {
            // The size is the diameter on both axes: a radius of 5 gives a 10 by 10 size, and the
            // default radius of 0 gives a zero size.
            return new C1.Chart._Size(Radius * 2, Radius * 2);
        }
    }
}
