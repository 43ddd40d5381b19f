using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;


namespace C1.WPF.Chart.Annotation
{
    /// <summary>
    /// Represents a polygon annotation, which will be added to the annotation layer.
    /// </summary>
    [ContentProperty("Points")]
    public class Polygon : Shape, C1.Chart.Annotation.IPolygon
    {
        /// <summary>
        /// Identifies the <see cref="Points"/> dependency property.
        /// </summary>
        /// <returns>The identifier for the <see cref="Points"/> dependency property.</returns>
        public static readonly DependencyProperty PointsProperty =
        DependencyProperty.Register("Points",
          typeof(PointCollection),
          typeof(Polygon),
          new PropertyMetadata((PropertyChangedCallback)null));


        /// <summary>
        /// Identifies the <see cref="ContentCenter"/> dependency property.
        /// </summary>
        /// <returns>The identifier for the <see cref="ContentCenter"/> dependency property.</returns>
        public static readonly DependencyProperty ContentCenterProperty =
          DependencyProperty.Register("ContentCenter",
          typeof(Point?),
          typeof(Polygon),
          new PropertyMetadata((PropertyChangedCallback)null));


        /// <summary>
        /// Initializes a new instance of the <see cref="Polygon"/> class.
        /// </summary>
        public Polygon()
        {
            // Each instance gets its own collection, because a reference default in metadata would
            // be shared by all polygons.
            Points = new PointCollection();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Polygon"/> class.
        /// </summary>
        public Polygon(string value)
            : base(value)
        {
            Points = new PointCollection();
        }

        /// <summary>
        /// Gets or sets a collection of type <see cref="Point"/>. Individual points represent the various corners of the polygon.
        /// </summary>
        public PointCollection Points
        {
            get { return (PointCollection)GetValue(PointsProperty); }
            set { SetValue(PointsProperty, value); }
        }

        /// <summary>
        /// Gets or sets a collection of polygon points.
        /// </summary>
        List<C1.Chart._Point> C1.Chart.Annotation.IPolygon.Points
        {
            get
            {
                // A new list is built on every read, so changes to it never reach Points.
                List<C1.Chart._Point> points = new List<C1.Chart._Point>();
                foreach (var point in Points)
                {
                    points.Add(new C1.Chart._Point(point.X, point.Y));
                }
                return points;
            }
        }

        /// <summary>
        /// Gets or sets the position of the text content in the center of the polygon.
        /// </summary>
        public Point? ContentCenter
        {
            get { return (Point?)GetValue(ContentCenterProperty); }
            set { SetValue(ContentCenterProperty, value); }
        }

        /// <summary>
        /// Gets or sets the position of the text content in the center of the polygon.
        /// </summary>
        C1.Chart._Point? C1.Chart.Annotation.IPolygon.ContentCenter
        {
            get
            {
                // Null means no center was set, and null passes through unchanged in both
                // directions.
                if (ContentCenter != null)
                {
                    return new C1.Chart._Point(ContentCenter.Value.X, ContentCenter.Value.Y);
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (value != null)
                {
                    ContentCenter = new Point(value.Value.X, value.Value.Y);
                }
                else
                {
                    ContentCenter = null;
                }
            }
        }


        /// <summary>
        /// Calculates the size of the annotation.
        /// </summary>
        /// <returns>The size.</returns>
        protected override C1.Chart._Size GetSize()
        {
            // NaN marks "no point seen yet", so the first point seeds all four bounds. With no
            // points all four stay NaN and both size parts are NaN.
            double ymin = double.NaN, xmin = double.NaN, xmax = double.NaN, ymax = double.NaN;
            var points = this.Points.Select(x => CalculatePosition(x));
            foreach (var i in points)
            {
                xmin = double.IsNaN(xmin) ? i.X : Math.Min(xmin, i.X);
                ymin = double.IsNaN(ymin) ? i.Y : Math.Min(ymin, i.Y);
                xmax = double.IsNaN(xmax) ? i.X : Math.Max(xmax, i.X);
                ymax = double.IsNaN(ymax) ? i.Y : Math.Max(ymax, i.Y);
            }
            // Bounding box of the converted points. Example: (10,20), (50,5), (30,40) gives 40 ×
            // 35.
            C1.Chart._Size size = new C1.Chart._Size(xmax - xmin, ymax - ymin);
            return size;
        }

        internal C1.Chart._Point CalculatePosition(Point calcPoint)
        {
            // Stays NaN when the attachment cannot be resolved: no matching series, a missing
            // axis, or a point index past the data.
            C1.Chart._Point point = new C1.Chart._Point(double.NaN, double.NaN);
            C1.Chart._Point calPoint = new C1.Chart._Point(calcPoint.X, calcPoint.Y);
            var seriesIndex = SeriesIndex;
            var chart = (FlexChart)this.Chart;

            // A SeriesIndex past the last series leaves series null. A series without its own axes
            // uses the chart's.
            var series = chart.Series != null && seriesIndex <= chart.Series.Count - 1 ? chart.Series[seriesIndex] : null;
            var axisX = series == null ? null : series.AxisX == null ? chart.AxisX : series.AxisX;
            var axisY = series == null ? null : series.AxisY == null ? chart.AxisY : series.AxisY;

            switch (this.Attachment)
            {
                case C1.Chart.Annotation.AnnotationAttachment.Absolute:
                    point = calPoint;
                    break;
                case C1.Chart.Annotation.AnnotationAttachment.DataIndex:
                    if (series != null && axisX != null && axisY != null)
                    {
                        int pointIndex = PointIndex;
                        // GetValues(1) is taken as X and GetValues(0) as Y. With no X values, the
                        // point index itself is converted on the X axis.
                        var x = series.GetValues(1);
                        var y = series.GetValues(0);
                        if ((x == null || pointIndex <= x.Length - 1) &&
                            (y != null && pointIndex <= y.Length - 1))
                        {
                            var p = new C1.Chart._Point(x == null ? axisX.Convert(pointIndex) : axisX.Convert(x[pointIndex]), axisY.Convert(y[pointIndex]));

                            // The given point acts as an offset from the converted data point.
                            point.X = p.X + calcPoint.X;
                            point.Y = p.Y + calcPoint.Y;
                        }
                    }
                    break;
                case C1.Chart.Annotation.AnnotationAttachment.DataCoordinate:

                    // A resolved series is required here even though only the axes are used.
                    if (series != null && axisX != null && axisY != null)
                    {
                        point.X = axisX.Convert(calPoint.X);
                        point.Y = axisY.Convert(calPoint.Y);
                    }
                    break;
                case C1.Chart.Annotation.AnnotationAttachment.Relative:
                    // Uses the chart's main axes regardless of series; the point scales the
                    // converted axis span. Example: X limits converting to 50 and 450 give lengthX
                    // 400, so X = 0.25 maps to 100.
                    var xMax = chart.AxisX.Convert(chart.AxisX.GetMax());
                    var xMin = chart.AxisX.Convert(chart.AxisX.GetMin());

                    var yMax = chart.AxisY.Convert(chart.AxisY.GetMax());
                    var yMin = chart.AxisY.Convert(chart.AxisY.GetMin());

                    var lengthX = xMax - xMin;
                    // Subtracted in this order so the span is positive when converted Y values
                    // decrease as data values grow.
                    var lengthY = yMin - yMax;

                    point.X = lengthX * calPoint.X;
                    point.Y = lengthY * calPoint.Y;
                    break;
            }
            return point;
        }
    }
}
