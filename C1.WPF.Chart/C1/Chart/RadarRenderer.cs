/*
 * Lays out radar and polar charts and maps data points to screen coordinates. Layout runs first:
 * it picks polar mode when the first X item is a double, centers a circle in the space left by the
 * legend, and shrinks its radius for axis annotations. Convert then maps Y linearly from the axis
 * range to the distance from the center, and maps X to an angle through ConvertAngle.
 */
using C1.Chart.Data;
using C1.Chart.Interaction;
using System;

namespace C1.Chart
{
    internal class RadarRenderer : ChartRenderer
    {
        private _Point _center;
        private double _radius;
        private bool _isPolar;

        public RadarRenderer(IChart chart)
            : base(chart)
        {
        }

        public _Point Center
        {
            get { return _center; }
        }

        public double Radius
        {
            get { return _radius; }
        }

        public bool IsPolar
        {
            get
            {
                return _isPolar;
            }
        }

        /// <summary>
        /// For a 400x300 area, the radius starts at 150; with 12-pixel annotations, th is 20 and
        /// the radius becomes 130. The radius is reduced only when it is larger than th.
        /// </summary>
        internal override void Layout(IRenderEngine engine, _Rect rect, _Size size)
        {
            var xs = _chart.GetXItems();
            _isPolar = xs != null && xs.Count > 0 && xs[0] is double;

            // available area for radar:
            if (_chart.Legend.Position != Position.None)
                rect = MeasureLegend(engine, _chart.Legend, rect);
            _center = new _Point(rect.Left + 0.5 * rect.Width, rect.Top + 0.5 * rect.Height);
            _radius = 0.5 * Math.Min(rect.Width, rect.Height);

            // account for axis annotations:
            var h = _chart.AxisY.GetHeight(engine, _radius);
            var h2 = _chart.AxisX.GetHeight(engine, _radius);
            var th = Math.Max(_chart.AxisX.AnnoSize.Height, _chart.AxisY.AnnoSize.Height) + 8;
            if (_radius > th)
                _radius -= th; // for radar plot

            // measure the axis and translate it:
            // we'll need to shift it by the height we'll get during the measure pass.
            _chart.AxisY.Layout(new _Rect(_center.X - h, _center.Y - _radius, _radius, h), new _Rect(_center.X, _center.Y - _radius, _radius, _radius));
        }

        internal override void RenderAxes(IRenderEngine engine, System.Collections.Generic.IList<IAxis> axes)
        {
            // The direct cast throws InvalidCastException if the chart is not an IRadarChart.
            _chart.AxisX.RenderPolar(engine, (IRadarChart)_chart);
            _chart.AxisY.RenderPolar(engine, (IRadarChart)_chart);
        }

        /// <summary>
        /// With a Y axis from 0 to 100 and a radius of 130, Y=50 lands 65 pixels from the center.
        /// </summary>
        public override _Point Convert(_Point pt, IAxis ax, IAxis ay)
        {
            // polar:
            var ry = Radius * (pt.Y - ay.GetMin()) / (ay.GetMax() - ay.GetMin());
            var angle = ConvertAngle(pt.X);

            // result:
            return new _Point(
                Center.X + ry * Math.Cos(angle),
                Center.Y + ry * Math.Sin(angle));
        }

        /// <summary>
        /// Polar X values are in degrees. Category X values divide the circle by (max - min + 1),
        /// so the last category does not land on the first: for categories 0..4, each step is 2π/5.
        /// After an optional negation for Reversed, the angle is shifted by StartAngle-π/2, so with
        /// StartAngle 0 the value 0 points straight up.
        /// </summary>
        public double ConvertAngle(double value)
        {
            var rc = RadarChart;
            var ax = rc.AxisX;
            var angle = IsPolar
                ? value * Math.PI / 180D // degrees
                : 2 * Math.PI * (value - ax.GetMin()) / (ax.GetMax() - ax.GetMin() + 1);
            if (rc.Reversed)
                angle = -angle;
            angle -= Math.PI / 2 - rc.StartAngle * Math.PI / 180D;
            return angle;
        }

        protected override C1.Chart.Plotters.IPlotter GetPlotter(ISeries series = null)
        {
            // The series chart type is used when a series is given; otherwise the chart's own type
            // is used.
            var ct = series?.ChartType ?? RadarChart.ChartType;
            return GetPlotter(ct);
        }

        protected IRadarChart RadarChart
        {
            // Null when the chart is not an IRadarChart.
            get { return _chart as IRadarChart; }
        }
    }
}
