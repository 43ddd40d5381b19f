using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace C1.WPF.Chart.Annotation
{
    /// <summary>
    /// Represents an image annotation, which will be added to the annotation layer.
    /// </summary>
    public class Image : AnnotationBase, C1.Chart.Annotation.IImage
    {
        /// <summary>
        /// Identifies the <see cref="Source"/> dependency property.
        /// </summary>
        /// <returns>The identifier for the <see cref="Source"/> dependency property.</returns>
        public static readonly DependencyProperty SourceProperty =
          DependencyProperty.Register("Source",
            typeof(ImageSource), typeof(Image), new PropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// Identifies the <see cref="Width"/> dependency property.
        /// </summary>
        /// <returns>The identifier for the <see cref="Width"/> dependency property.</returns>
        public static readonly DependencyProperty WidthProperty =
          DependencyProperty.Register("Width",
          typeof(double), typeof(Image), new PropertyMetadata((double)0));

        /// <summary>
        /// Identifies the <see cref="Height"/> dependency property.
        /// </summary>
        /// <returns>The identifier for the <see cref="Height"/> dependency property.</returns>
        public static readonly DependencyProperty HeightProperty =
          DependencyProperty.Register("Height",
          typeof(double), typeof(Image), new PropertyMetadata((double)0));

        /// <summary>
        /// Initializes a new instance of the <see cref="Image"/> class.
        /// </summary>
        public Image()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Image"/> class.
        /// </summary>
        public Image(string path)
        {
            ImageSourceConverter converter = new ImageSourceConverter();
            // ImageSourceConverter turns the path string into an image source. If the result is
            // not an ImageSource, Source stays null and GetSize reports a zero size.
            Source = converter.ConvertFromString(path) as ImageSource;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Image"/> class.
        /// </summary>
        public Image(string path, double width, double height)
            : this(path)
        {
            // These are applied after the path constructor, so they override only the size and are
            // kept even when the path produced no image.
            this.Width = width;
            this.Height = height;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Image"/> class.
        /// </summary>
        public Image(ImageSource value)
        {
            Source = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Image"/> class.
        /// </summary>
        public Image(ImageSource value, double width, double height)
            : this(value)
        {
            this.Width = width;
            this.Height = height;
        }

        /// <summary>
        /// Gets or sets the <see cref="ImageSource"/> of the image. Width and height of the image can be set in the theme file.
        /// </summary>
        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        /// <summary>
        /// Gets or sets the width of the image.
        /// </summary>
        public double Width
        {
            get { return (double)GetValue(WidthProperty); }
            set { SetValue(WidthProperty, value); }
        }

        /// <summary>
        /// Gets or sets the height of the image.
        /// </summary>
        public double Height
        {
            get { return (double)GetValue(HeightProperty); }
            set { SetValue(HeightProperty, value); }
        }


        object C1.Chart.Annotation.IImage.SourceImage
        {
            get
            {
                // Returns the same object as Source, which may be null.
                return Source;
            }
            set
            {
                // A value that is not an ImageSource is stored as null rather than rejected, which
                // clears the image.
                Source = value as ImageSource;
            }
        }

        /// <summary>
        /// Calculates the size of the annotation.
        /// </summary>
        /// <returns>The size.</returns>
        protected override C1.Chart._Size GetSize()
        {
            // Without a source there is nothing to draw, so the size is zero whatever Width and
            // Height hold.
            if (Source == null)
                return new C1.Chart._Size(0, 0);

            // Start from the image's own size in device-independent units. Width and Height
            // replace an axis only when they are nonzero, so 0 means the natural size is kept. For
            // example, a 200 by 100 source with Width 50 and Height 0 gives 50 by 100.
            C1.Chart._Size size = new C1.Chart._Size(Source.Width, Source.Height);
            if (Width != 0)
                size.Width = Width;
            if (Height != 0)
                size.Height = Height;
            return size;
        }
    }
}
