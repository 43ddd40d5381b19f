/*
 * Builds the pie label simulation with two forces around the origin. A collision force keeps
 * labels apart and only pushes them outward. A radial force pulls them toward a circle _r plus
 * RadialDelta from the center. Both read their settings from the shared PieForceOptions.
 */
using System;
using System.Collections.Generic;
using C1.D3.Force;
using C1.WPF;
using Math = System.Math;

namespace C1.Chart
{
    internal class PieForceHelper : ForceHelper
    {
        double _r;
        public PieForceHelper(double r)
        {
            _r = r;
        }

        protected override Simulation CreateSimulation(List<Node> nodes, List<ILink> links, _Rect rect)
        {
            var pieForceOpts = PieForceOptions.Instance;
            var centerIndex = nodes.Count / 2;

            var simulation = new Simulation(nodes);
            simulation.setVelocityDecay(.2);
            // Strength and iteration settings are applied to the collision force after its
            // constructor runs.
            simulation.setForce("collide", new CollideRectRadial(new _Point(0, 0))
            .setStrength(pieForceOpts.CollideStrength)
            .setIterations(pieForceOpts.Iterations));
            // The radius callback reads RadialDelta each time it runs, not once here.
            simulation.setForce("radial", new RadialForce(0, 0, pieForceOpts.RadialStrength, (n, i, ns) => _r + pieForceOpts.RadialDelta));
            return simulation;
        }
    }

}
