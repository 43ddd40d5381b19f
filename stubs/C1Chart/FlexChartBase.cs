// Stand-in for ComponentOne's C1.WPF.Chart.FlexChartBase: the WPF control that FlexChart and C1TreeMap
// (C1.WPF.Chart) derive from. It holds what the C1.WPF.Chart sources call on it: data source and binding, header and
// footer, palette, legend, selection, tooltip, the Rendering/Rendered events and the chart style that the
// renderers ask for. Its default template is built in code: a RenderCanvas named "canvas" under a Canvas
// named "Layers" (FlexChart) or a RenderCanvasBase (C1TreeMap), the parts their OnApplyTemplate looks for.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using C1.Chart;

namespace C1.WPF.Chart
{
    public abstract class FlexChartBase : Control, IChartBase, IStyleProvider
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(object), typeof(FlexChartBase), new PropertyMetadata(null, OnItemsSourcePropertyChanged));
        public static readonly DependencyProperty BindingProperty =
            DependencyProperty.Register("Binding", typeof(string), typeof(FlexChartBase), new PropertyMetadata(string.Empty, DataPropertyChanged));
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(string), typeof(FlexChartBase), new PropertyMetadata(null, PropertyChanged));
        public static readonly DependencyProperty FooterProperty =
            DependencyProperty.Register("Footer", typeof(string), typeof(FlexChartBase), new PropertyMetadata(null, PropertyChanged));
        public static readonly DependencyProperty PaletteProperty =
            DependencyProperty.Register("Palette", typeof(Palette), typeof(FlexChartBase), new PropertyMetadata(Palette.Standard, PropertyChanged));
        public static readonly DependencyProperty SelectionModeProperty =
            DependencyProperty.Register("SelectionMode", typeof(ChartSelectionMode), typeof(FlexChartBase), new PropertyMetadata(ChartSelectionMode.None, OnSelectionChanged));
        public static readonly DependencyProperty SelectedIndexProperty =
            DependencyProperty.Register("SelectedIndex", typeof(int), typeof(FlexChartBase), new PropertyMetadata(-1, OnSelectionChanged));
        public static readonly DependencyProperty LegendToggleProperty =
            DependencyProperty.Register("LegendToggle", typeof(bool), typeof(FlexChartBase), new PropertyMetadata(false));

        internal Legend _legend;
        internal int _updating;
        internal bool _dataChanged;
        private readonly PaletteHelper _palette = new PaletteHelper();
        private readonly ToolTip _toolTip;

        protected FlexChartBase()
        {
            _palette.Update(Palette.Standard);
            _legend = new Legend(this);
            _toolTip = new ToolTip { PlacementTarget = this, Placement = PlacementMode.Relative };
            Template = CreateDefaultTemplate(this is C1TreeMap);
        }

        // C1.WPF.Chart の OnApplyTemplate が探す部品だけの既定テンプレート
        private static ControlTemplate CreateDefaultTemplate(bool treeMap)
        {
            var root = new FrameworkElementFactory(typeof(Grid));
            var canvas = new FrameworkElementFactory(treeMap ? typeof(RenderCanvasBase) : typeof(RenderCanvas), "canvas");
            root.AppendChild(canvas);
            if (!treeMap)
                root.AppendChild(new FrameworkElementFactory(typeof(Canvas), "Layers"));
            return new ControlTemplate(typeof(FlexChartBase)) { VisualTree = root };
        }

        public object ItemsSource
        {
            get { return GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public string Binding
        {
            get { return (string)GetValue(BindingProperty); }
            set { SetValue(BindingProperty, value); }
        }

        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public string Footer
        {
            get { return (string)GetValue(FooterProperty); }
            set { SetValue(FooterProperty, value); }
        }

        public Palette Palette
        {
            get { return (Palette)GetValue(PaletteProperty); }
            set { SetValue(PaletteProperty, value); }
        }

        public ChartSelectionMode SelectionMode
        {
            get { return (ChartSelectionMode)GetValue(SelectionModeProperty); }
            set { SetValue(SelectionModeProperty, value); }
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public bool LegendToggle
        {
            get { return (bool)GetValue(LegendToggleProperty); }
            set { SetValue(LegendToggleProperty, value); }
        }

        public ChartStyle PlotStyle { get; set; }
        public ChartStyle SelectionStyle { get; set; }
        public ChartStyle HeaderStyle { get; set; }
        public ChartStyle FooterStyle { get; set; }
        public ChartStyle LegendStyle { get; set; }
        public ChartStyle LegendTitleStyle { get; set; }
        public ChartStyle LegendGroupHeaderStyle { get; set; }
        public Style LegendScrollBarStyle { get; set; }

        public new ToolTip ToolTip
        {
            get { return _toolTip; }
        }

        public event EventHandler<RenderEventArgs> Rendering;
        public event EventHandler<RenderEventArgs> Rendered;

        internal bool IsDesignMode
        {
            get { return System.ComponentModel.DesignerProperties.GetIsInDesignMode(this); }
        }

        internal virtual Canvas RenderCanvas
        {
            get { return null; }
        }

        public abstract HitTestInfo HitTest(Point pt);

        public virtual void Invalidate()
        {
            InvalidateArrange();
        }

        // 選択を変える間は描き直さず、終わりに一度描き直す
        internal void BeginSelection()
        {
            _updating++;
        }

        internal void EndSelection()
        {
            if (_updating > 0 && --_updating == 0)
                Invalidate();
        }

        internal LegendRenderer CreateLegendRenderer(ILegend legend)
        {
            return new LegendRenderer(this, legend);
        }

        internal void UpdateTooltipPosition(Point pt)
        {
            _toolTip.HorizontalOffset = pt.X + 12;
            _toolTip.VerticalOffset = pt.Y + 12;
        }

        protected virtual void OnItemsSourceChanged(object oldValue)
        {
            Invalidate();
        }

        protected virtual bool CanShowTooltip
        {
            get { return IsMouseOver && !IsDesignMode; }
        }

        protected virtual string GetContent(HitTestInfo hti, string template)
        {
            return template;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var pt = e.GetPosition(this);
            var hti = CanShowTooltip ? HitTest(pt) : null;
            if (hti != null && hti.Series != null && hti.Distance < 2)
            {
                _toolTip.Content = GetContent(hti, null);
                UpdateTooltipPosition(pt);
                _toolTip.IsOpen = true;
            }
            else if (_toolTip.IsOpen)
                _toolTip.IsOpen = false;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            _toolTip.IsOpen = false;
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            _legend.OnMouseWheel(e.Delta);
        }

        internal static void PropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var chart = (FlexChartBase)obj;
            if (e.Property == PaletteProperty)
                chart._palette.Update((Palette)e.NewValue);
            chart.Invalidate();
        }

        internal static void DataPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var chart = (FlexChartBase)obj;
            chart._dataChanged = true;
            chart.Invalidate();
        }

        internal static void OnSelectionChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ((FlexChartBase)obj).Invalidate();
        }

        private static void OnItemsSourcePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var chart = (FlexChartBase)obj;
            chart._dataChanged = true;
            chart.OnItemsSourceChanged(e.OldValue);
        }

        #region IChartBase

        ILegend IChartBase.Legend
        {
            get { return _legend; }
        }

        object IChartBase.GetColor(int i)
        {
            return _palette.GetColor(i);
        }

        _Margin IChartBase.GetMargin()
        {
            var p = Padding;
            return new _Margin(p.Left, p.Top, p.Right, p.Bottom);
        }

        void IChartBase.OnRendering(IRenderEngine engine, double w, double h)
        {
            Rendering?.Invoke(this, new RenderEventArgs(engine));
        }

        void IChartBase.OnRendered(IRenderEngine engine, double w, double h)
        {
            Rendered?.Invoke(this, new RenderEventArgs(engine));
        }

        #endregion

        #region IStyleProvider

        // 名前ごとのスタイル（null はチャート全体: 文字色 Foreground とフォント）
        _Style IStyleProvider.GetStyle(string name)
        {
            var font = new XamlFont { FontFamily = FontFamily, FontSize = FontSize, FontStyle = FontStyle, FontWeight = FontWeight, FontStretch = FontStretch };
            switch (name)
            {
                case null: return new _Style { Stroke = Foreground, Font = font };
                case "Plot": return PlotStyle?.ToStyle();
                case "Selected": return SelectionStyle?.ToStyle();
                case "Header": return HeaderStyle?.ToStyle();
                case "Footer": return FooterStyle?.ToStyle();
                default: return null;
            }
        }

        void IStyleProvider.SetStyle(_Style style, string name)
        {
            var cs = style == null ? null : new ChartStyle(style);
            switch (name)
            {
                case "Plot": PlotStyle = cs; break;
                case "Selected": SelectionStyle = cs; break;
                case "Header": HeaderStyle = cs; break;
                case "Footer": FooterStyle = cs; break;
            }
            Invalidate();
        }

        #endregion
    }
}
