/*
 * Keeps rectangular labels from overlapping during a force layout while only ever pushing them
 * away from a fixed center point. Each pass compares every unordered pair of nodes, using
 * positions projected one step ahead by their velocities. When two rectangles, each grown by a
 * padding, overlap on both axes, they are pushed apart along the axis with the larger separation.
 * AdjustVx and AdjustVy then drop any push that would move a node toward _center. The whole pair
 * scan repeats once per iteration.
 */
using System;
using System.Linq;
using C1.D3.Force;
using C1.WPF;
using Math = System.Math;

namespace C1.Chart
{
    internal class CollideRectRadial : BaseForce, IForce
    {
        #region ** fields
        /// <summary>
        /// Reference point for the outward-only rule in AdjustVx and AdjustVy.
        /// </summary>
        _Point _center;
        #endregion

        #region ** initializing
        /// <summary>
        /// Initializes a new instance of <see cref="CollideRectRadial"/> class.
        /// </summary>
        public CollideRectRadial(_Point center)
        {
            // Defaults of two passes and half-strength correction.
            _iterations = 2;
            dc = .5;
            _center = center;
        }
        #endregion

        #region ** implementation
        public override void force(double alpha = 0)
        {
            int l = nodes.Count;
            // Extra gap kept between rectangles on top of their half-extents rx and ry.
            int padding = 4;
            for (int i = 0; i < iterations; i++)
            {
                for (int j = 0; j < l; j++)
                {
                    int k = j + 1;
                    Node a = nodes[j];
                    while (k < l)
                    {
                        Node b = nodes[k];
                        // A pair with a fixed member is skipped entirely, so its free partner is
                        // not moved either.
                        if (a.isFixed || b.isFixed)
                        {
                            k++;
                            continue;
                        }
                        double dx = a.x + a.vx - b.x - b.vx;
                        double dy = a.y + a.vy - b.y - b.vy;
                        double dxp = System.Math.Abs(dx);
                        double dyp = System.Math.Abs(dy);
                        // Overlap limits are the summed half-extents plus padding; two nodes with
                        // rx 5 get an x limit of 14.
                        double vaRadius = a.rx + b.rx + padding;
                        double vbRaduis = a.ry + b.ry + padding;
                        if (dxp < vaRadius && dyp < vbRaduis)
                        {
                            if (dxp > dyp)
                            {
                                // With dx 10, limit 14 and dc 0.5, dxp becomes (10-14)*0.5 = -2,
                                // so a is offered +2 and b -2, pushing them apart; for dx -10 the
                                // signs flip.
                                dxp = (dxp - vaRadius) * (dx < 0 ? -dc : dc);
                                AdjustVx(a, -dxp);
                                AdjustVx(b, dxp);
                            }
                            else
                            {
                                dyp = (dyp - vbRaduis) * (dy < 0 ? -dc : dc);
                                AdjustVy(a, -dyp);
                                AdjustVy(b, dyp);
                            }

                        }
                        k++;
                    }
                }
            }
        }

        void AdjustVx(Node node, double vx)
        {
            //compute its angle to the center, 
            //apply only when vx has the same sign as the node's x offset from the center
            var angle = Math.Atan2(node.y - _center.Y, node.x - _center.X);
            // For a node exactly at the center, Atan2(0,0) is 0 and the cosine is 1, so only a
            // positive push is kept.
            if (vx * Math.Cos(angle) > 0)
                node.vx += vx;
        }

        void AdjustVy(Node node, double vy)
        {
            //compute its angle to the center
            //apply only when vy has the same sign as the node's y offset from the center
            var angle = Math.Atan2(node.y - _center.Y, node.x - _center.X);
            if (vy * Math.Sin(angle) > 0)
                node.vy += vy;
        }
        #endregion
    }
}
