// Stand-in for smaller ComponentOne C1.WPF.Chart types that FlexChart and Series (C1.WPF.Chart) use:
// the render event arguments, ChartOptions (the values FlexChart hands to its plotters through
// GetOption) and the animation helper with its option classes. Animation is a renderer feature, so
// AnimationHelper only keeps the state FlexChart asks for: it animates when AnimationSettings asks it to,
// growing the Y values from 0 to their size in steps of AnimationOptions.Interval.
using System;
using System.Linq;
using System.Windows;
using C1.Chart;

namespace C1.WPF.Chart
{
    public class RenderEventArgs : BaseRenderEventArgs
    {
        internal RenderEventArgs(IRenderEngine engine) : base(engine)
        {
        }
    }

    public class RenderSymbolEventArgs : BaseRenderEventArgs
    {
        internal RenderSymbolEventArgs(IRenderEngine engine, Series series, int index, Point point) : base(engine)
        {
            Series = series;
            Index = index;
            Point = point;
        }

        public Series Series { get; }
        public int Index { get; }
        public Point Point { get; }
    }

    public class RenderDataLabelEventArgs : BaseRenderEventArgs
    {
        internal RenderDataLabelEventArgs(IRenderEngine engine, string text, ISeries series, int index, Point point) : base(engine)
        {
            Text = text;
            Series = series;
            Index = index;
            Point = point;
        }

        public string Text { get; set; }
        public ISeries Series { get; }
        public int Index { get; }
        public Point Point { get; set; }
    }

    public class AnimationTransformEventArgs : EventArgs
    {
        internal AnimationTransformEventArgs(double position)
        {
            Position = position;
        }

        public double Position { get; }
    }

    public class ChartOptions
    {
        private ElementSize _clusterSize = new ElementSize { SizeType = ElementSizeType.Percentage, Value = 70 };
        private bool _interpolateNulls;
        private double _bubbleMinSize = 5, _bubbleMaxSize = 30, _funnelNeckWidth = 0.2, _funnelNeckHeight;
        private FunnelChartType _funnelType = FunnelChartType.Default;

        internal FlexChart Chart { get; set; }

        public ElementSize ClusterSize { get => _clusterSize; set { _clusterSize = value; Chart?.Invalidate(); } }
        public bool InterpolateNulls { get => _interpolateNulls; set { _interpolateNulls = value; Chart?.Invalidate(); } }
        public double BubbleMinSize { get => _bubbleMinSize; set { _bubbleMinSize = value; Chart?.Invalidate(); } }
        public double BubbleMaxSize { get => _bubbleMaxSize; set { _bubbleMaxSize = value; Chart?.Invalidate(); } }
        public double FunnelNeckWidth { get => _funnelNeckWidth; set { _funnelNeckWidth = value; Chart?.Invalidate(); } }
        public double FunnelNeckHeight { get => _funnelNeckHeight; set { _funnelNeckHeight = value; Chart?.Invalidate(); } }
        public FunnelChartType FunnelType { get => _funnelType; set { _funnelType = value; Chart?.Invalidate(); } }
    }

    public class AnimationOptions
    {
        // タイマーの間隔 (ms)
        public const int Interval = 40;

        public int Duration { get; set; } = 400;
    }

    public class AnimationLoadOptions : AnimationOptions
    {
    }

    internal class AnimationHelper
    {
        private readonly FlexChart _chart;
        private double _position = 1;
        private bool _loaded;

        public AnimationHelper(FlexChart chart)
        {
            _chart = chart;
        }

        public AnimationLoadOptions LoadOptions { get; } = new AnimationLoadOptions();
        public AnimationOptions UpdateOptions { get; } = new AnimationOptions();
        public AnimationSettings Settings { get; set; } = AnimationSettings.None;

        public event EventHandler<AnimationTransformEventArgs> AnimationTransform;

        // 0 から 1 へ進む（1 は止まっている）
        public double Position => _position;

        public bool Enabled => _loaded ? (Settings == AnimationSettings.Update || Settings == AnimationSettings.All)
                                       : (Settings == AnimationSettings.Load || Settings == AnimationSettings.All);

        public bool AnimateAxes => false;

        public void StartAnimation()
        {
            _position = 0;
        }

        public void StopAnimation()
        {
            _position = 1;
            _loaded = true;
        }

        public bool Tick()
        {
            var options = _loaded ? UpdateOptions : LoadOptions;
            _position = Math.Min(1, _position + (double)AnimationOptions.Interval / Math.Max(AnimationOptions.Interval, options.Duration));
            AnimationTransform?.Invoke(_chart, new AnimationTransformEventArgs(_position));
            return _position < 1;
        }

        public double[] TransformValues(double[] values, AxisType atype, ISeries ser)
        {
            if (values == null || atype == AxisType.X || _position >= 1)
                return values;
            return values.Select(v => v * _position).ToArray();
        }

        public ISeries[] GetSeries()
        {
            return ((IChart)_chart).Series.ToArray();
        }

        public bool IsVisible(ISeries ser)
        {
            return ser.Visibility != SeriesVisibility.Hidden;
        }
    }
}
