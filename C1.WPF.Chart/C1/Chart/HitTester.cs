/*
 * Hit-testing for chart elements. Each element registers a shape implementing IHitArea (rectangle,
 * circle, polyline, pie or donut slice, funnel segment), and HitTester stores these in lists keyed
 * by series index. A hit test asks each area for its distance to a point, where 0 means inside,
 * and keeps the nearest, stopping at the first 0. Series and areas are scanned from last to first,
 * so on equal distances the later-added area wins. RectArea and CircleArea treat a NaN coordinate
 * in the query point as "ignore this axis". The Tag on each area carries a DataPoint that
 * identifies the hit element.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace C1.Chart
{
    // DataPoint of a hit area
    [SmartAssembly.Attributes.DoNotObfuscateType]
    internal class DataPoint
    {
        private int _seriesIndex;
        private int _pointIndex;
        private double _dataX;
        private double _dataY;

        /// <summary>
        /// The data coordinates default to NaN when not given. HitTester.Add uses point index -1
        /// for areas added without a tag.
        /// </summary>
        public DataPoint(int seriesIndex, int pointIndex, double dataX = double.NaN, double dataY = double.NaN)
        {
            _seriesIndex = seriesIndex;
            _pointIndex = pointIndex;
            _dataX = dataX;
            _dataY = dataY;
        }

        public int SeriesIndex
        {
            get
            {
                return _seriesIndex;
            }
        }

        public int PointIndex
        {
            get
            {
                return _pointIndex;
            }
        }

        public double DataX
        {
            get
            {
                return _dataX;
            }
        }

        public double DataY
        {
            get
            {
                return _dataY;
            }
        }
    }// class DataPoint

    // Rectangular area
    [SmartAssembly.Attributes.DoNotObfuscateType]
    internal class RectArea : IHitArea
    {
        private _Rect _rect;

        public RectArea(_Rect rect)
        {
            _rect = rect;
        }

        public _Rect Rect
        {
            get { return _rect; }
        }

        // user tag
        public object Tag { get; set; }

        // area containing the given point?
        public bool Contains(_Point pt)
        {
            // Edges are inclusive, so a point on the border counts as inside.
            var rc = _rect;
            return pt.X >= rc.Left && pt.X <= rc.Right &&
                pt.Y >= rc.Top && pt.Y <= rc.Bottom;
        }

        // distance from the area to the point
        private double PointDistance(_Point pt1, _Point pt2, MeasureOption option)
        {
            // Uses only the X gap, only the Y gap, or the straight-line distance, depending on
            // option.
            double dx = pt2.X - pt1.X;
            double dy = pt2.Y - pt1.Y;
            if (option == MeasureOption.X)
            {
                return Math.Abs(dx);
            }
            else if (option == MeasureOption.Y)
            {
                return Math.Abs(dy);
            }
            else
            {
                return Math.Sqrt(dx * dx + dy * dy);
            }
        }

        /// <summary>
        /// Returns 0 inside or on the rectangle; otherwise returns the gap to the nearest edge or
        /// corner. A NaN X measures along Y only, and a NaN Y along X only.
        /// </summary>
        public double Distance(_Point pt)
        {
            MeasureOption option = MeasureOption.XY;
            if (double.IsNaN(pt.X))
                option = MeasureOption.Y;
            else if (double.IsNaN(pt.Y))
                option = MeasureOption.X;

            _Rect rc = _rect;
            // Comparisons with NaN are false, so a NaN X always falls into the middle column and a
            // NaN Y into the middle row, where only the gap on the measured axis is returned.
            // Example: a rect spanning 0..10 on both axes and the point (13, 14) lie past the
            // bottom-right corner; gaps 3 and 4 give 5.
            if (pt.X < rc.Left)
            {
                if (pt.Y < rc.Top)
                    return PointDistance(pt, new _Point(rc.Left, rc.Top), option);
                else if (pt.Y > rc.Bottom)
                    return PointDistance(pt, new _Point(rc.Left, rc.Bottom), option);
                else
                {
                    if (option == MeasureOption.Y)
                        return 0;
                    return rc.Left - pt.X;
                }
            }
            else if (pt.X > rc.Right)
            {
                if (pt.Y < rc.Top)
                    return PointDistance(pt, new _Point(rc.Right, rc.Top), option);
                else if (pt.Y > rc.Bottom)
                    return PointDistance(pt, new _Point(rc.Right, rc.Bottom), option);
                else
                {
                    if (option == MeasureOption.Y)
                        return 0;
                    return pt.X - rc.Right;
                }
            }
            else
            {
                if (option == MeasureOption.X)
                    return 0;
                else if (pt.Y < rc.Top)
                    return rc.Top - pt.Y;
                else if (pt.Y > rc.Bottom)
                    return pt.Y - rc.Bottom;
                else
                    return 0;
            }
        }
    }

    // Circle
    [SmartAssembly.Attributes.DoNotObfuscateType]
    internal class CircleArea : IHitArea
    {
        /// <summary>
        /// Centre and radius are held in single precision, so coordinates are rounded when stored.
        /// </summary>
        private float _cx;
        private float _cy;
        private float _rad;

        public CircleArea(_Point center, double radius)
        {
            // float to reduce memory consumption.
            _cx = (float)center.X;
            _cy = (float)center.Y;
            _rad = (float)radius;
        }

        // user tag
        public object Tag { get; set; }

        private _Point Center
        {
            get
            {
                return new _Point(_cx, _cy);
            }
        }

        /// <summary>
        /// Compares squared distances, so no square root is needed; the rim counts as inside.
        /// </summary>
        public bool Contains(_Point pt)
        {
            double dx = _cx - pt.X;
            double dy = _cy - pt.Y;
            return dx * dx + dy * dy <= _rad * _rad;
        }

        /// <summary>
        /// A NaN coordinate adds no offset on its axis, so only the other axis is measured. Returns
        /// 0 inside the circle; otherwise returns the gap to the rim. Example: radius 5 and a point
        /// 13 away give 8.
        /// </summary>
        public double Distance(_Point pt)
        {
            double dx = !double.IsNaN(pt.X) ? _cx - pt.X : 0;
            double dy = !double.IsNaN(pt.Y) ? _cy - pt.Y : 0;

            double dist2 = dx * dx + dy * dy;
            if (dist2 <= _rad * _rad)
                return 0;
            else
                return Math.Sqrt(dist2) - _rad;
        }
    }

    // Lines
    [SmartAssembly.Attributes.DoNotObfuscateType]
    internal class LinesArea : IHitArea
    {
        /// <summary>
        /// Parallel vertex coordinate lists, held by reference; _y needs at least as many entries
        /// as _x.
        /// </summary>
        private List<double> _x;
        private List<double> _y;

        public LinesArea(List<double> x, List<double> y)
        {
            _x = x;
            _y = y;
        }

        // user tag
        public object Tag { get; set; }

        /// <summary>
        /// A polyline has no interior, so it is hit only through Distance, and HitTester skips it
        /// unless testLines is set.
        /// </summary>
        public bool Contains(_Point pt)
        {
            return false;
        }

        /// <summary>
        /// Smallest distance from the point to each consecutive segment. With fewer than two
        /// vertices no segment exists and NaN is returned; because a NaN distance never compares as
        /// smaller, such an area never wins a hit test.
        /// </summary>
        public double Distance(_Point pt)
        {
            double dist = double.NaN;
            int n = _x.Count - 1;
            for (int k = 0; k < n; k++)
            {
                double d = MathUtils.DistanceToSegement(pt.X, pt.Y, _x[k], _y[k], _x[k + 1], _y[k + 1]);
                if (double.IsNaN(dist) || d < dist)
                    dist = d;
            }

            return dist;
        }
    }

    // Pie (arc?) segment
    internal class PieSegment : IHitArea
    {
        protected _Point _center;
        protected double _angle;
        protected double _sweep;
        protected double _radius;
        protected double _radius2;
        protected bool _isFull;

        /// <summary>
        /// Angles arrive in radians and are stored in degrees. _sweep keeps half the sweep, and
        /// _angle keeps the slice bisector (start plus half sweep) passed through ClampAngle.
        /// Example: start 0 and sweep PI/2 give _sweep 45 and _angle 45. A sweep of a full turn or
        /// more marks the slice as full, and the angle check is then skipped.
        /// </summary>
        public PieSegment(_Point center, double radius, double angle, double sweep)
        {
            _center = center;
            _radius = radius;
            if (sweep >= 2 * Math.PI) _isFull = true;
            _sweep = 0.5 * sweep * 180 / Math.PI;
            _angle = MathUtils.ClampAngle(angle * 180 / Math.PI + _sweep);
            _radius2 = radius * radius;
        }

        /// <summary>
        /// Inside means within the radius and within half the sweep of the bisector, with the
        /// angular difference passed through ClampAngle first.
        /// </summary>
        public virtual bool Contains(_Point pt)
        {
            double dx = pt.X - _center.X;
            double dy = pt.Y - _center.Y;
            double dist2 = dx * dx + dy * dy;
            if (dist2 <= _radius2)
            {
                double angle = Math.Atan2(dy, dx) * 180 / Math.PI;
                double diff = MathUtils.ClampAngle(_angle - angle);
                if (_isFull || Math.Abs(diff) <= _sweep)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns 0 inside. When the point lies within the slice's angles, the distance is radial
        /// (distance minus radius). Otherwise it is the smaller distance to the two straight edges
        /// running from the centre to the rim.
        /// </summary>
        public virtual double Distance(_Point pt)
        {
            if (Contains(pt))
                return 0;

            double dx = pt.X - _center.X;
            double dy = pt.Y - _center.Y;
            double dist2 = dx * dx + dy * dy;
            double angle = Math.Atan2(dy, dx) * 180 / Math.PI;
            double diff = MathUtils.ClampAngle(_angle - angle);
            if (_isFull || Math.Abs(diff) <= _sweep)
                return Math.Sqrt(dist2) - _radius;

            // The edges lie at bisector minus and plus half the sweep, converted back to radians.
            double ang = _angle * (Math.PI / 180);
            double swp = _sweep * (Math.PI / 180);
            _Point center = _center;
            _Point pt1 = new _Point(
                _center.X + Math.Cos(ang - swp) * _radius,
                _center.Y + Math.Sin(ang - swp) * _radius);
            _Point pt2 = new _Point(
                _center.X + Math.Cos(ang + swp) * _radius,
                _center.Y + Math.Sin(ang + swp) * _radius);
            double d1 = MathUtils.DistanceToSegement(pt.X, pt.Y, center.X, center.Y, pt1.X, pt1.Y);
            double d2 = MathUtils.DistanceToSegement(pt.X, pt.Y, center.X, center.Y, pt2.X, pt2.Y);
            return Math.Min(d1, d2);
        }

        public _Point Center
        {
            get
            {
                return _center;
            }
        }

        public double Radius
        {
            get
            {
                return _radius;
            }
        }

        public double Angle
        {
            get
            {
                return _angle;
            }
        }

        /// <summary>
        /// Returns half of the sweep, in degrees, not the sweep given to the constructor.
        /// </summary>
        public double Sweep
        {
            get
            {
                return _sweep;
            }
        }

        // user tag
        public object Tag { get; set; }
    }

    // Donut segment
    internal class DonutSegment : PieSegment
    {
        private double _iradius;
        private double _iradius2;

        /// <summary>
        /// Adds an inner radius, so the hit region is the ring between the two radii within the
        /// slice's angles.
        /// </summary>
        public DonutSegment(_Point center, double radius, double innerRadius, double angle, double sweep)
            : base(center, radius, angle, sweep)
        {
            _iradius = innerRadius;
            _iradius2 = innerRadius * innerRadius;
        }

        public override bool Contains(_Point pt)
        {
            double dx = pt.X - _center.X;
            double dy = pt.Y - _center.Y;
            double dist2 = dx * dx + dy * dy;
            // Both radii are inclusive.
            if (dist2 >= _iradius2 && dist2 <= _radius2)
            {
                double angle = Math.Atan2(dy, dx) * 180 / Math.PI;
                double diff = MathUtils.ClampAngle(_angle - angle);
                if (_isFull || Math.Abs(diff) <= _sweep)
                {
                    return true;
                }
            }

            return false;
        }

        public override double Distance(_Point pt)
        {
            if (Contains(pt))
                return 0;

            double dx = pt.X - _center.X;
            double dy = pt.Y - _center.Y;
            double dist2 = dx * dx + dy * dy;
            double angle = Math.Atan2(dy, dx) * 180 / Math.PI;
            double diff = MathUtils.ClampAngle(_angle - angle);
            // Within the slice's angles the gap is radial, to whichever ring boundary the point
            // lies beyond. Example: radii 20 and 50 and a point 10 from the centre give 10.
            if (_isFull || Math.Abs(diff) <= _sweep)
            {
                double dist = Math.Sqrt(dist2);
                if (dist > _radius)
                    return dist - _radius;
                else if (dist < _iradius)
                    return _iradius - dist;
            }

            // Outside the slice's angles the distance is to the nearer of the two side edges, each
            // running from the inner radius to the outer one.
            double ang = _angle * (Math.PI / 180);
            double swp = _sweep * (Math.PI / 180);
            _Point pt1 = new _Point(
                _center.X + Math.Cos(ang - swp) * _iradius,
                _center.Y + Math.Sin(ang - swp) * _iradius);
            _Point pt2 = new _Point(
                _center.X + Math.Cos(ang - swp) * _radius,
                _center.Y + Math.Sin(ang - swp) * _radius);

            _Point pt3 = new _Point(
                _center.X + Math.Cos(ang + swp) * _iradius,
                _center.Y + Math.Sin(ang + swp) * _iradius);
            _Point pt4 = new _Point(
                _center.X + Math.Cos(ang + swp) * _radius,
                _center.Y + Math.Sin(ang + swp) * _radius);

            double d1 = MathUtils.DistanceToSegement(pt.X, pt.Y, pt1.X, pt1.Y, pt2.X, pt2.Y);
            double d2 = MathUtils.DistanceToSegement(pt.X, pt.Y, pt3.X, pt3.Y, pt4.X, pt4.Y);
            return Math.Min(d1, d2);
        }

        public double InnerRadius
        {
            get
            {
                return _iradius;
            }
        }
    }

    // Funnel segment area
    internal class FunnelSegment : IHitArea
    {
        private _Point _center;
        private _Point _startPoint; // left corner of bounding box
        private double _width; // bounding box
        private double _height; // bounding box
        private double _neckWidth; // funnel neck
        private double _neckHeight; // funnel neck
        private double _offsetX; // offset of the shape from bounding box
        private double _offsetY; // offset of the shape from bounding box

        /// <summary>
        /// The bounding box starts at startPoint. The shape is a sloped part on top that narrows to
        /// a centred neck of neckWidth by neckHeight at the larger-Y end. _offsetX is the neck's
        /// inset from each side and _offsetY is the height of the sloped part. Example: width 100,
        /// height 60 and a neck of 40 by 20 give offsets 30 and 40.
        /// </summary>
        public FunnelSegment(_Point startPoint, double width, double height, double neckWidth, double neckHeight)
        {
            _startPoint = startPoint;
            _width = width;
            _height = height;
            _neckWidth = neckWidth;
            _neckHeight = neckHeight;
            _center = new _Point(_startPoint.X + width / 2, _startPoint.Y + height / 2);
            _offsetX = (width - neckWidth) / 2;
            _offsetY = height - neckHeight;
        }

        // user tag
        public object Tag { get; set; }

        public bool Contains(_Point pt)
        {
            var p = _startPoint;
            double offsetX = _offsetX;
            double offsetY = _offsetY;
            if (pt.X >= p.X && pt.X <= p.X + _width && pt.Y >= p.Y && pt.Y <= p.Y + _height)
            {
                // Any point in the neck's horizontal band inside the box is inside, for the full
                // height.
                if (pt.X >= p.X + offsetX && pt.X <= p.X + _width - offsetX)
                {
                    return true; // simply point is in neck
                }

                // Below the sloped part, only the neck counts.
                if (pt.Y > p.Y + offsetY)
                {
                    return false;
                }

                // Compares the slope from the top corner to the point with the slope of the side
                // edge; a smaller slope puts the point above the edge, which is inside. Example
                // with offsets 30 and 40: a point 10 right of and 10 below the corner gives 1 <
                // 1.33, so it is inside.
                if (pt.X < _center.X)
                {
                    // position relatively to left slanted line
                    return (pt.Y - p.Y) / (pt.X - p.X) < offsetY/offsetX;
                }
                else if (pt.X > _center.X)
                {
                    // position relatively to right slanted line
                    return (pt.Y - p.Y) / (p.X + _width - pt.X) < offsetY / offsetX;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns 0 inside. Outside the bounding box it is the distance to the box's nearest
        /// corner or edge, ignoring the slant. Beside the neck it is the horizontal gap to the
        /// neck. Beside a sloped edge it is the smallest distance to three points on that edge: its
        /// top end, its midpoint and its bottom end.
        /// </summary>
        public double Distance(_Point pt)
        {
            if (Contains(pt))
            {
                return 0;
            }

            var p = _startPoint;
            double width = _width;
            double height = _height;
            double offsetX = _offsetX;
            double offsetY = _offsetY;

            if (pt.Y < p.Y) // above
            {
                if (pt.X < p.X) // left
                {
                    return Math.Sqrt(Math.Pow(p.X - pt.X, 2) + Math.Pow(p.Y - pt.Y, 2));
                }
                else if (pt.X > p.X + width) // right
                {
                    return Math.Sqrt(Math.Pow(pt.X - p.X - width, 2) + Math.Pow(p.Y - pt.Y, 2));
                }
                else
                {
                    return p.Y - pt.Y;
                }
            }
            else if (pt.Y > p.Y + height) // below
            {
                if (pt.X < p.X) // left
                {
                    return Math.Sqrt(Math.Pow(p.X - pt.X, 2) + Math.Pow(pt.Y - p.Y - height, 2));
                }
                else if (pt.X > p.X + width) // right
                {
                    return Math.Sqrt(Math.Pow(pt.X - p.X - width, 2) + Math.Pow(pt.Y - p.Y - height, 2));
                }
                else
                {
                    return pt.Y - p.Y - height;
                }
            }
            else
            {
                if (pt.Y > p.Y + offsetY)
                {
                    if (pt.X < p.X + offsetX)
                    {
                        return p.X + offsetX - pt.X;
                    }
                    else if(pt.X > p.X + width - offsetX)
                    {
                        return pt.X - p.X - width + offsetX;
                    }
                }
                else
                {
                    if (pt.X < p.X + offsetX)
                    {
                        return Math.Min(
                                Math.Min(Math.Sqrt(Math.Pow(p.X - pt.X, 2) + Math.Pow(pt.Y - p.Y, 2)),
                                Math.Sqrt(Math.Pow(pt.X - offsetX / 2 - p.X, 2) + Math.Pow(pt.Y - offsetY / 2 - p.Y, 2))),
                                Math.Sqrt(Math.Pow(pt.X - offsetX - p.X, 2) + Math.Pow(pt.Y - offsetY - p.Y, 2)));
                    }
                    else
                    {
                        return Math.Min(
                                Math.Min(Math.Sqrt(Math.Pow(pt.X - width - p.X, 2) + Math.Pow(pt.Y - p.Y, 2)),
                                Math.Sqrt(Math.Pow(pt.X - width + offsetX / 2 - p.X, 2) + Math.Pow(pt.Y - offsetY / 2 - p.Y, 2))),
                                Math.Sqrt(Math.Pow(pt.X - width + offsetX - p.X, 2) + Math.Pow(pt.Y - offsetY - p.Y, 2)));
                    }
                }
            }
            
            return double.NaN;
        }

        public _Point Center
        {
            get 
            {
                return _center;
            }
        }
    }

    // Hit test result
    internal class HitResult
    {
        /// <summary>
        /// The nearest area found; a Distance of 0 means the point lies inside it.
        /// </summary>
        public IHitArea Area
        {
            get;
            set;
        }

        public double Distance
        {
            get;
            set;
        }
    }

    // Collection of areas and performing hit-test.
    [SmartAssembly.Attributes.DoNotObfuscateType]
    internal class HitTester
    {
        private IChart _chart;
        /// <summary>
        /// Areas per series index, in the order they were added; hit tests scan each list from the
        /// end.
        /// </summary>
        private Dictionary<int, List<IHitArea>> _map = new Dictionary<int, List<IHitArea>>();

        public HitTester(IChart chart)
        {
            _chart = chart;
        }

        // Add an area associated with a specific series.
        public void Add(IHitArea area, int seriesIndex)
        {
            List<IHitArea> list;
            if (!_map.TryGetValue(seriesIndex, out list))
                _map[seriesIndex] = list = new List<IHitArea>();

            // Untagged areas get a DataPoint with point index -1, so every stored area reports its
            // series.
            if (area.Tag == null)
                area.Tag = new DataPoint(seriesIndex, -1);

            list.Add(area);
        }

        // Clear the hit-test map.
        public void Clear()
        {
            // Removes every area; without this, Add keeps appending to the existing lists.
            _map.Clear();
        }

        // Perform a hit test on a point.
        public HitResult HitTest(_Point pt, bool testLines = false)
        {
            IHitArea hitArea = null;
            // Starting at MaxValue lets any finite distance win, while a NaN distance never does.
            double hitDist = double.MaxValue;
            var list = _chart.Series;
            var n = list.Count;
            // Only series indices below the chart's current series count are scanned; lists stored
            // under other keys are ignored. The best area is replaced only on a strictly smaller
            // distance, so on a tie the area found first in this backward scan is kept.
            for (int i = n - 1; i >= 0; i--)
            {
                List<IHitArea> areas;
                if (_map.TryGetValue(i, out areas))
                {
                    int k = areas.Count;
                    for (int j = k - 1; j >= 0; j--)
                    {
                        var area = areas[j];
                        // Polyline areas take part only when testLines is true.
                        if (area is LinesArea && !testLines)
                            continue;
                        var dist = area.Distance(pt);
                        if (dist < hitDist)
                        {
                            hitDist = dist;
                            hitArea = area;
                            // A distance of 0 is an exact hit: the inner break ends this series,
                            // and the check after the loop ends the remaining series.
                            if (hitDist == 0)
                                break;
                        }
                    }
                    if (hitDist == 0)
                        break;
                }
            }

            // Returns null when no area produced a distance below MaxValue.
            if (hitArea != null)
            {
                HitResult hitResult = new HitResult() {
                    Area = hitArea,
                    Distance = hitDist
                };

                return hitResult;
            }

            return null;
        }

        // Perform a hit test on a point to test the given series.
        public HitResult HitTestSeries(_Point pt, int seriesIndex, bool testLines = false)
        {
            // Runs the same backward scan as HitTest but over a single series' list, whatever the
            // chart's series count.
            IHitArea hitArea = null;
            double hitDist = double.MaxValue;
            List<IHitArea> areas;
            if (_map.TryGetValue(seriesIndex, out areas))
            {
                int k = areas.Count;
                for (int j = k - 1; j >= 0; j--)
                {
                    var area = areas[j];
                    if (area is LinesArea && !testLines)
                        continue;
                    var dist = area.Distance(pt);
                    if (dist < hitDist)
                    {
                        hitDist = dist;
                        hitArea = area;
                        if (hitDist == 0)
                            break;
                    }
                }
            }

            if (hitArea != null)
            {
                HitResult hitResult = new HitResult()
                {
                    Area = hitArea,
                    Distance = hitDist
                };

                return hitResult;
            }

            return null;
        }

        public List<IHitArea> GetArea(int i)
        {
            // Returns the stored list itself, or null when nothing was added for series i; changes
            // to the returned list affect later hit tests.
            if (_map == null || !_map.ContainsKey(i)) return null;
            return _map[i];
        }
    }// class HitTester

}// namespace C1.Chart
