// Stand-in for ComponentOne's C1.WPF.Chart.FlexPie, the pie chart control that C1Sunburst (C1.WPF.Chart)
// derives from. It binds ItemsSource (values by Binding, names by BindingName), holds the pie settings the
// C1.WPF.Chart PieRenderer reads, and draws through its PieRenderer on a PieCanvas built into its template.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using C1.Chart;

namespace C1.WPF.Chart
{
    public class FlexPie : FlexChartBase, IPieChart
    {
        public static readonly DependencyProperty BindingNameProperty =
            DependencyProperty.Register("BindingName", typeof(string), typeof(FlexPie), new PropertyMetadata(string.Empty, DataPropertyChanged));
        public static readonly DependencyProperty InnerRadiusProperty =
            DependencyProperty.Register("InnerRadius", typeof(double), typeof(FlexPie), new PropertyMetadata(0d, PropertyChanged));
        public static readonly DependencyProperty OffsetProperty =
            DependencyProperty.Register("Offset", typeof(double), typeof(FlexPie), new PropertyMetadata(0d, PropertyChanged));
        public static readonly DependencyProperty ReversedProperty =
            DependencyProperty.Register("Reversed", typeof(bool), typeof(FlexPie), new PropertyMetadata(false, PropertyChanged));
        public static readonly DependencyProperty StartAngleProperty =
            DependencyProperty.Register("StartAngle", typeof(double), typeof(FlexPie), new PropertyMetadata(0d, PropertyChanged));
        public static readonly DependencyProperty SelectedItemOffsetProperty =
            DependencyProperty.Register("SelectedItemOffset", typeof(double), typeof(FlexPie), new PropertyMetadata(0d, PropertyChanged));
        public static readonly DependencyProperty SelectedItemPositionProperty =
            DependencyProperty.Register("SelectedItemPosition", typeof(Position), typeof(FlexPie), new PropertyMetadata(Position.None, PropertyChanged));

        private readonly PieRenderer _renderer;
        private PieCanvas _canvas;
        private PieDataLabel _dataLabel;
        private string[] _names;
        private double[] _values;

        public FlexPie()
        {
            _renderer = CreateChartRenderer();
            DataLabel = new PieDataLabel();
            var root = new FrameworkElementFactory(typeof(PieCanvas), "canvas");
            Template = new ControlTemplate(typeof(FlexPie)) { VisualTree = root };
        }

        public string BindingName { get => (string)GetValue(BindingNameProperty); set => SetValue(BindingNameProperty, value); }
        public double InnerRadius { get => (double)GetValue(InnerRadiusProperty); set => SetValue(InnerRadiusProperty, value); }
        public double Offset { get => (double)GetValue(OffsetProperty); set => SetValue(OffsetProperty, value); }
        public bool Reversed { get => (bool)GetValue(ReversedProperty); set => SetValue(ReversedProperty, value); }
        public double StartAngle { get => (double)GetValue(StartAngleProperty); set => SetValue(StartAngleProperty, value); }
        public double SelectedItemOffset { get => (double)GetValue(SelectedItemOffsetProperty); set => SetValue(SelectedItemOffsetProperty, value); }
        public Position SelectedItemPosition { get => (Position)GetValue(SelectedItemPositionProperty); set => SetValue(SelectedItemPositionProperty, value); }

        public PieDataLabel DataLabel
        {
            get { return _dataLabel; }
            set
            {
                _dataLabel = value;
                if (_dataLabel != null)
                    _dataLabel.Chart = this;
                Invalidate();
            }
        }

        internal override Canvas RenderCanvas => _canvas;

        internal virtual PieRenderer CreateChartRenderer()
        {
            return new PieRenderer(this);
        }

        // ItemsSource から値（Binding）と名前（BindingName）を読む
        protected virtual void Bind()
        {
            var items = (ItemsSource as IEnumerable)?.Cast<object>().ToList() ?? new List<object>();
            _values = items.Select(i => DataUtils.ToDouble(DataUtils.GetValue(i, Binding))).ToArray();
            _names = items.Select(i => Convert.ToString(DataUtils.GetValue(i, BindingName))).ToArray();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _canvas = GetTemplateChild("canvas") as PieCanvas;
            if (_canvas != null)
            {
                _canvas.PieRenderer = _renderer;
                _canvas.Chart = this;
            }
            _dataChanged = true;
            Invalidate();
        }

        public override void Invalidate()
        {
            if (_updating == 0 && _canvas != null)
            {
                if (_dataChanged)
                {
                    _dataChanged = false;
                    Bind();
                }
                _canvas.Dirty = true;
                _canvas.InvalidateArrange();
            }
        }

        public override HitTestInfo HitTest(Point pt)
        {
            return _renderer.HitTest(new _Point(pt.X, pt.Y));
        }

        #region IPieChart

        IPieDataLabel IPieChart.DataLabel => _dataLabel;

        string[] IPieChart.GetLegendLabels() => _names;
        double[] IPieChart.GetValues() => _values;
        string[] IPieChart.GetNames() => _names;

        object IPieChart.GetItem(int i)
        {
            var list = ItemsSource as IList;
            return list != null && i >= 0 && i < list.Count ? list[i] : null;
        }

        double IPieChart.GetSum() => _renderer.GetSum();

        bool IPieChart.OnSliceRendering(IRenderEngine engine, double cx, double cy, int index, double radius, double innerRadius, double angle, double sweep) => true;
        void IPieChart.OnSliceRendered(IRenderEngine engine, double cx, double cy, int index, double radius, double innerRadius, double angle, double sweep) { }
        bool IPieChart.OnLabelRendering(IRenderEngine engine, ref string text, double cx, double cy, int index, double radius, double innerRadius, double angle, double sweep) => true;
        void IPieChart.OnLabelRendered(IRenderEngine engine, string text, double cx, double cy, int index, double radius, double innerRadius, double angle, double sweep) { }

        #endregion
    }
}
