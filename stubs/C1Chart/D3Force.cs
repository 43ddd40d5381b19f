// Stand-in for ComponentOne's C1.D3.Force (a port of d3-force) as the C1.WPF.Chart label layout uses it:
// nodes, links, a simulation that runs its forces until it cools down, a link force, a rectangle
// collision force and x/y position forces. Only the members C1.WPF.Chart calls.
using System;
using System.Collections.Generic;

namespace C1.D3.Force
{
    internal class Node
    {
        public int index;
        public double x, y, vx, vy;
        public double fx = double.NaN, fy = double.NaN;
        public double r, rx, ry;
        public object data;

        // fx, fy が決まっている節点は動かない
        public bool isFixed
        {
            get { return !double.IsNaN(fx) && !double.IsNaN(fy); }
        }
    }

    internal interface ILink
    {
        Node source { get; set; }
        Node target { get; set; }
    }

    internal class Link : ILink
    {
        public Node source { get; set; }
        public Node target { get; set; }
    }

    internal interface IForce
    {
        void initialize(IList<Node> nodes);
        void force(double alpha = 0);
    }

    internal abstract class BaseForce : IForce
    {
        protected IList<Node> nodes = new List<Node>();
        protected int _iterations = 1;
        protected double dc = 1;

        protected int iterations
        {
            get { return _iterations; }
        }

        public BaseForce setStrength(double strength)
        {
            dc = strength;
            return this;
        }

        public BaseForce setIterations(int count)
        {
            _iterations = count;
            return this;
        }

        public virtual void initialize(IList<Node> nodes)
        {
            this.nodes = nodes ?? new List<Node>();
        }

        public abstract void force(double alpha = 0);
    }

    // 矩形（半幅 rx, 半高 ry）どうしの重なりを押し離す
    internal class CollideRect : BaseForce
    {
        public override void force(double alpha = 0)
        {
            const double padding = 4;
            for (int it = 0; it < iterations; it++)
                for (int j = 0; j < nodes.Count; j++)
                    for (int k = j + 1; k < nodes.Count; k++)
                    {
                        Node a = nodes[j], b = nodes[k];
                        if (a.isFixed || b.isFixed)
                            continue;
                        double dx = a.x + a.vx - b.x - b.vx, dy = a.y + a.vy - b.y - b.vy;
                        double ox = a.rx + b.rx + padding - Math.Abs(dx), oy = a.ry + b.ry + padding - Math.Abs(dy);
                        if (ox <= 0 || oy <= 0)
                            continue;
                        if (ox < oy)
                        {
                            double m = ox * dc * (dx < 0 ? -1 : 1);
                            a.vx += m;
                            b.vx -= m;
                        }
                        else
                        {
                            double m = oy * dc * (dy < 0 ? -1 : 1);
                            a.vy += m;
                            b.vy -= m;
                        }
                    }
        }
    }

    // 結んだ節点の間を distance に近づける（d3.forceLink）
    internal class forceLink : BaseForce
    {
        private readonly List<ILink> _links;
        private Func<ILink, int, IList<ILink>, double> _distance = (l, i, ls) => 30;
        private Func<ILink, int, IList<ILink>, double> _strength;
        private readonly Dictionary<Node, int> _count = new Dictionary<Node, int>();

        public forceLink(List<ILink> links)
        {
            _links = links ?? new List<ILink>();
        }

        public forceLink setDistance(Func<ILink, int, IList<ILink>, double> distance)
        {
            _distance = distance;
            return this;
        }

        public forceLink setStrength(Func<ILink, int, IList<ILink>, double> strength)
        {
            _strength = strength;
            return this;
        }

        public override void initialize(IList<Node> nodes)
        {
            base.initialize(nodes);
            _count.Clear();
            foreach (var l in _links)
            {
                _count[l.source] = (_count.TryGetValue(l.source, out var s) ? s : 0) + 1;
                _count[l.target] = (_count.TryGetValue(l.target, out var t) ? t : 0) + 1;
            }
        }

        public override void force(double alpha = 0)
        {
            // The iterations setting is not used here, whereas d3-force's link force repeats this
            // pass once per iteration.
            for (int i = 0; i < _links.Count; i++)
            {
                var l = _links[i];
                Node s = l.source, t = l.target;
                double dx = t.x + t.vx - s.x - s.vx, dy = t.y + t.vy - s.y - s.vy;
                double len = Math.Sqrt(dx * dx + dy * dy);
                // Only a zero length gets this fixed offset, whereas d3-force jiggles each zero
                // component by a small random amount.
                if (len == 0)
                {
                    dx = dy = 1e-6;
                    len = Math.Sqrt(2) * 1e-6;
                }
                int cs = _count[s], ct = _count[t];
                // Both the strength and distance accessors run on every pass, whereas d3-force
                // evaluates them once when the force is initialized.
                double strength = _strength != null ? _strength(l, i, _links) : 1.0 / Math.Min(cs, ct);
                double k = (len - _distance(l, i, _links)) / len * alpha * strength;
                dx *= k;
                dy *= k;
                double bias = (double)cs / (cs + ct);
                t.vx -= dx * bias;
                t.vy -= dy * bias;
                s.vx += dx * (1 - bias);
                s.vy += dy * (1 - bias);
            }
        }
    }

    // 各節点を x(i) へ引く（d3.forceX）
    internal class forceX : BaseForce
    {
        private Func<Node, int, IList<Node>, double> _strength = (n, i, ns) => 0.1;
        private Func<Node, int, IList<Node>, double> _x = (n, i, ns) => 0;

        public forceX strength(Func<Node, int, IList<Node>, double> value)
        {
            _strength = value;
            return this;
        }

        public forceX x(Func<Node, int, IList<Node>, double> value)
        {
            _x = value;
            return this;
        }

        public override void force(double alpha = 0)
        {
            // The accessors run on every tick, and a NaN target does not get zero strength here;
            // d3-force computes both once in initialize and zeroes the strength of a NaN target.
            for (int i = 0; i < nodes.Count; i++)
                nodes[i].vx += (_x(nodes[i], i, nodes) - nodes[i].x) * _strength(nodes[i], i, nodes) * alpha;
        }
    }

    // 各節点を y(i) へ引く（d3.forceY）
    internal class forceY : BaseForce
    {
        private Func<Node, int, IList<Node>, double> _strength = (n, i, ns) => 0.1;
        private Func<Node, int, IList<Node>, double> _y = (n, i, ns) => 0;

        public forceY strength(Func<Node, int, IList<Node>, double> value)
        {
            _strength = value;
            return this;
        }

        public forceY y(Func<Node, int, IList<Node>, double> value)
        {
            _y = value;
            return this;
        }

        public override void force(double alpha = 0)
        {
            for (int i = 0; i < nodes.Count; i++)
                nodes[i].vy += (_y(nodes[i], i, nodes) - nodes[i].y) * _strength(nodes[i], i, nodes) * alpha;
        }
    }

    // d3.forceSimulation: alpha が alphaMin を下回るまで力を掛けて節点を動かす
    internal class Simulation
    {
        private readonly List<Node> _nodes;
        private readonly Dictionary<string, IForce> _forces = new Dictionary<string, IForce>();
        private double _velocityDecay = 0.6;
        private const double AlphaMin = 0.001;
        private static readonly double AlphaDecay = 1 - Math.Pow(AlphaMin, 1.0 / 300);

        public Simulation(List<Node> nodes)
        {
            _nodes = nodes ?? new List<Node>();
            // Only the index is set here, whereas d3-force also places nodes with NaN positions on
            // a spiral and zeroes NaN velocities.
            for (int i = 0; i < _nodes.Count; i++)
                _nodes[i].index = i;
        }

        public Simulation setVelocityDecay(double decay)
        {
            _velocityDecay = 1 - decay;
            return this;
        }

        public Simulation setForce(string name, IForce force)
        {
            if (force == null)
                _forces.Remove(name);
            else
            {
                force.initialize(_nodes);
                _forces[name] = force;
            }
            return this;
        }

        public Simulation restart()
        {
            // Every tick runs inside this call until alpha drops below AlphaMin, about 300 ticks
            // from 1, whereas d3-force's restart only restarts a timer that ticks asynchronously.
            for (double alpha = 1; alpha >= AlphaMin; )
            {
                alpha += (0 - alpha) * AlphaDecay;
                foreach (var f in _forces.Values)
                    f.force(alpha);
                foreach (var n in _nodes)
                {
                    if (double.IsNaN(n.fx)) n.x += n.vx *= _velocityDecay;
                    else { n.x = n.fx; n.vx = 0; }
                    if (double.IsNaN(n.fy)) n.y += n.vy *= _velocityDecay;
                    else { n.y = n.fy; n.vy = 0; }
                }
            }
            return this;
        }
    }
}
