/*
 * Moves each unpinned node toward a circle around (_x, _y) and turns it toward the angle of its
 * pie segment. initialize must run before force, because it fills the per-node radius and strength
 * arrays from the radius callback. force then adds two terms to each node's velocity. The first is
 * a radial term scaled by alpha, and the second is a tangential term that pulls the node's polar
 * angle toward its segment's Angle.
 */
using System;
using System.Collections.Generic;
using C1.D3.Force;
using C1.WPF;
using Math = System.Math;

namespace C1.Chart
{
    internal class RadialForce : BaseForce
    {
        #region ** fields
        double _x;
        double _y;
        double[] _radiuses;
        double[] _strengths;
        Func<Node, int, IList<Node>, double> _radius;
        #endregion

        #region ** initializing
        /// <summary>
        /// Initializes a new instance of the <see cref="RadialForce"/> class.
        /// </summary>
        /// <param name="x">The determines the <b>x</b> attracion.</param>
        /// <param name="y">The determines the <b>y</b> attraction.</param>
        /// <param name="strength">The determines the link strength.</param>
        public RadialForce(double x, double y, double strength, Func<Node, int, IList<Node>, double> r = null)
        {
            _x = x;
            _y = y;
            _radius = r;
            // The base class field dc holds the radial strength here.
            dc = strength;

        }
        #endregion

        #region ** implementation
        /// <summary>
        /// Algorithm implemented the <see cref="RadialForce"/>.
        /// </summary>
        /// <param name="alpha">The alpha vector.</param>
        public override void force(double alpha = 0)
        {
            for (int i = 0, n = nodes.Count; i < n; i++)
            {
                Node node = nodes[i];
                // Only nodes pinned on neither axis are moved.
                if (Double.IsNaN(node.fx) && Double.IsNaN(node.fy))
                {
                    var p = Distance(node);
                    // A zero offset is replaced by 1e-6 so the distance r below is never zero.
                    var dx = p.X - _x == 0 ? 0.000001 : (p.X - _x);
                    var dy = p.Y - _y == 0 ? 0.000001 : (p.Y - _y);
                    var r = Math.Sqrt(dx * dx + dy * dy);
                    // With target radius 100, r 80, strength 5 and alpha 1, k = 20*5/80 = 1.25,
                    // cut to 0.125 below; at r 120 k is about -0.83 and is kept whole, so outward
                    // pushes are damped to a tenth while inward pulls are not.
                    var k = (_radiuses[i] - r) * _strengths[i] * alpha / r; // positive or negative
                    if (k > 0)
                        k *= .1;
                    node.vx += dx * k;
                    node.vy += dy * k;

                    // Assumes node.data is a PieSegment whose Angle is in degrees.
                    var pangle = ((PieSegment)node.data).Angle * (Math.PI / 180);
                    var nangle = Math.Atan2(p.Y, p.X);
                    var tforce = -(nangle - pangle) * r * .9;
                    // cos(pi/2 - nangle) is sin(nangle), so the velocity change is tforce times
                    // (-sin, cos), the direction of growing angle; a node past its segment angle
                    // gets a negative tforce and turns back.
                    node.vx += -tforce * Math.Cos(0 - nangle + Math.PI / 2);
                    node.vy += tforce * Math.Sin(0 - nangle + Math.PI / 2);
                }
            }
        }

        /// <summary>
        /// Shifts the node position toward the origin by sqrt(2) times its half-extents along the
        /// node's direction, so the rectangle's inner corner region, not its center, is measured.
        /// </summary>
        _Point Distance(Node node)
        {
            var rx = node.rx;
            var ry = node.ry;
            var angle = -Math.Atan2(node.y, node.x);
            var dx = node.x - Math.Sqrt(2) * node.rx * Math.Cos(angle);
            var dy = node.y + Math.Sqrt(2) * node.ry * Math.Sin(angle);
            return new _Point(dx, dy);
        }
        


        /// <summary>
        /// Initializes elements needed for calculation: nodes with their locations and index.
        /// </summary>
        /// <param name="nodes">List of nodes.</param>
        public override void initialize(IList<Node> nodes)
        {
            base.initialize(nodes);
            // On null or empty input the arrays are left unassigned.
            if (nodes == null || nodes.Count == 0)
                return;
            var n = nodes.Count;
            _strengths = new double[n];
            _radiuses = new double[n];

            for (var i = 0; i < n; i++)
            {
                // Without a callback every radius is 0; a NaN radius gets strength 0.
                _radiuses[i] = _radius != null ? _radius(nodes[i], i, nodes) : 0;
                _strengths[i] = Double.IsNaN(_radiuses[i]) ? 0 : dc;
            }
        }
        #endregion
    }
}
