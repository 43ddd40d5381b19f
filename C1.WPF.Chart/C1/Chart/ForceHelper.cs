/*
 * Lays out automatic data labels with a force-directed simulation. Arrange builds two nodes per
 * label: an anchor with fixed coordinates at the data point, and a label node that starts there.
 * It links each pair, runs the simulation built by CreateSimulation, and writes each label node's
 * final position back as the label's rectangle and connector end. During the simulation,
 * coordinates are shifted so that the centre of the plot rect is the origin.
 */
using System.Collections.Generic;
using C1.D3.Force;

namespace C1.Chart
{
    internal class ForceHelper
    {
        protected ForceOptions _options = new ForceOptions();

        public void Arrange(IRenderEngine engine, List<Lbl> lbls, _Rect rect, int maxLabels = 100)
        {
            var options = _options;
            // Stores the limit in the shared options field, so it stays on this instance for later
            // calls.
            options.MaxLabels = maxLabels;

            var npts = System.Math.Min(lbls.Count, _options.MaxLabels);
            var c0 = new _Point(rect.Left + 0.5 * rect.Width, rect.Top + 0.5 * rect.Height);
            var nodes = new List<Node>();

            for (var i = 0; i < npts; i++)
            {
                var p = lbls[i].Point0;
                p.X -= c0.X;
                p.Y -= c0.Y;
                // Anchor nodes take indices 0..npts-1. Label node i is stored at index i + npts,
                // and the later loops rely on that pairing.
                nodes.Add(new Node() { r = 6, rx = 6, ry = 6, index = i, fx = p.X, fy = p.Y });
            }

            for (var i = 0; i < npts; i++)
            {
                var p = lbls[i].Point0;
                p.X -= c0.X;
                p.Y -= c0.Y;
                var n = new Node() { r = options.CollideRadius, index = i + npts, x = p.X, y = p.Y, fx = double.NaN, fy = double.NaN, data = lbls[i].Data };
                var sz = lbls[i].Rect.Value;
                // Example: a 40×20 label gives rx ≈ 18.4 and ry ≈ 7.1, so r ≈ 18.4, the larger of
                // the two.
                n.rx = 1.3 * sz.Width * System.Math.Sqrt(2) / 4;
                n.ry = sz.Height * System.Math.Sqrt(2) / 4;
                n.r = System.Math.Max(n.rx, n.ry);
                nodes.Add(n);
            }

            var links = new List<ILink>();
            for (var i = 0; i < npts; i++)
            {
                var l = new Link() { source = nodes[i + npts], target = nodes[i] };
                links.Add(l);
            }

            var simulation = CreateSimulation(nodes, links, rect);
            simulation.restart();

            for (var i = 0; i < npts; i++)
            {
                var n = nodes[i + npts];
                var p = new _Point(n.x + c0.X, n.y + c0.Y);
                var r = lbls[i].Rect.Value;
                var w3 = 0.5 * r.Width;
                var h3 = 0.5 * r.Height;
                lbls[i].Rect = new _Rect(p.X - w3, p.Y - h3, r.Width, r.Height);

                // Moves the connector end from the label centre back toward the anchor, by half
                // the label width and height along the anchor-to-centre angle.
                var angle = System.Math.Atan2(p.Y - lbls[i].Point0.Y, p.X - lbls[i].Point0.X);
                p.X -= w3 * System.Math.Cos(angle);
                p.Y -= h3 * System.Math.Sin(angle);
                lbls[i].Point1 = p;
            }

            // Labels past the limit get a null Rect, which makes RenderLabels skip them.
            if (lbls.Count > npts)
            {
                for (var i = npts; i < lbls.Count; i++)
                {
                    lbls[i].Rect = null;
                }
            }
        }

        protected virtual Simulation CreateSimulation(List<Node> nodes, List<ILink> links, _Rect rect)
        {
            var npts = nodes.Count / 2;
            var simulation = new Simulation(nodes);
            simulation.setForce("link", new forceLink(links).setDistance((ILink l, int i, IList<ILink> ls) => _options.LinkDistance).setStrength((l, i, ls) => _options.LinkStrength))
                        .setVelocityDecay(0.2)
                        .setForce("collide", new CollideRect().setStrength(_options.CollideStrength).setIterations(_options.CollideIterations));

            // The x force is skipped when XForce is 0. For node indices above npts, the target is
            // the paired anchor's fx minus half the plot width; other nodes get 0.
            if (_options.XForce != 0)
                simulation.setForce("x", new forceX().strength((l, i, ls) => -50 * _options.XForce / rect.Width).x((l, i, ls) => i > npts ? nodes[i - npts].fx - 0.5 * rect.Width : 0));

            if (_options.YForce != 0)
                simulation.setForce("y", new forceY().strength((l, i, ls) => -50 * _options.YForce / rect.Height).y((l, i, ls) => i > npts ? nodes[i - npts].fy - 0.5 * rect.Height : 0));

            return simulation;
        }
    }
}
