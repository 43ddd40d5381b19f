// Stand-in for ComponentOne's chart style types: C1.Chart._Style (the renderer-neutral style),
// C1.WPF.Chart.ChartStyle (the WPF style object set on axes, series, legend...) and
// C1.WPF.Chart.XamlFont (the font handed to the render engines). Only the members C1.WPF.Chart uses.
using System.Windows;
using System.Windows.Media;

namespace C1.Chart
{
    public class _Style
    {
        public object Fill { get; set; }
        public object Stroke { get; set; }
        public double StrokeThickness { get; set; } = 1;
        public double[] StrokePattern { get; set; }
        public object Font { get; set; }
        // 0 左, 1 中央, 2 右
        public int HAlign { get; set; } = 1;

        // 線の色・太さ・破線を描画エンジンへ
        public void SetStroke(IRenderEngine engine)
        {
            engine.SetStroke(Stroke);
            engine.SetStrokeThickness(StrokeThickness);
            engine.SetStrokePattern(StrokePattern);
        }

        // 自分で決めていない値（null）を other から補う
        public _Style Combine(_Style other)
        {
            if (other == null)
                return this;
            return new _Style
            {
                Fill = Fill ?? other.Fill,
                Stroke = Stroke ?? other.Stroke,
                StrokeThickness = StrokeThickness,
                StrokePattern = StrokePattern ?? other.StrokePattern,
                Font = Font ?? other.Font,
                HAlign = HAlign
            };
        }
    }
}

namespace C1.WPF.Chart
{
    public class XamlFont
    {
        public FontFamily FontFamily { get; set; }
        public double FontSize { get; set; }
        public FontStyle FontStyle { get; set; } = FontStyles.Normal;
        public FontWeight FontWeight { get; set; } = FontWeights.Normal;
        public FontStretch FontStretch { get; set; } = FontStretches.Normal;
    }

    public class ChartStyle : DependencyObject
    {
        public static readonly DependencyProperty FillProperty = DependencyProperty.Register("Fill", typeof(Brush), typeof(ChartStyle));
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register("Stroke", typeof(Brush), typeof(ChartStyle));
        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register("StrokeThickness", typeof(double), typeof(ChartStyle), new PropertyMetadata(1d));
        public static readonly DependencyProperty StrokeDashArrayProperty = DependencyProperty.Register("StrokeDashArray", typeof(DoubleCollection), typeof(ChartStyle));
        public static readonly DependencyProperty FontFamilyProperty = DependencyProperty.Register("FontFamily", typeof(FontFamily), typeof(ChartStyle));
        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register("FontSize", typeof(double), typeof(ChartStyle), new PropertyMetadata(0d));
        public static readonly DependencyProperty FontStyleProperty = DependencyProperty.Register("FontStyle", typeof(FontStyle), typeof(ChartStyle), new PropertyMetadata(FontStyles.Normal));
        public static readonly DependencyProperty FontWeightProperty = DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(ChartStyle), new PropertyMetadata(FontWeights.Normal));

        public ChartStyle()
        {
        }

        public ChartStyle(C1.Chart._Style style)
        {
            Fill = style.Fill as Brush ?? (style.Fill is int f ? new SolidColorBrush(f.FromArgb()) : null);
            Stroke = style.Stroke as Brush ?? (style.Stroke is int s ? new SolidColorBrush(s.FromArgb()) : null);
            StrokeThickness = style.StrokeThickness;
            if (style.StrokePattern != null)
                StrokeDashArray = new DoubleCollection(style.StrokePattern);
            var font = style.Font as XamlFont;
            if (font != null)
            {
                FontFamily = font.FontFamily;
                FontSize = font.FontSize;
                FontStyle = font.FontStyle;
                FontWeight = font.FontWeight;
            }
        }

        public Brush Fill { get => (Brush)GetValue(FillProperty); set => SetValue(FillProperty, value); }
        public Brush Stroke { get => (Brush)GetValue(StrokeProperty); set => SetValue(StrokeProperty, value); }
        public double StrokeThickness { get => (double)GetValue(StrokeThicknessProperty); set => SetValue(StrokeThicknessProperty, value); }
        public DoubleCollection StrokeDashArray { get => (DoubleCollection)GetValue(StrokeDashArrayProperty); set => SetValue(StrokeDashArrayProperty, value); }
        public FontFamily FontFamily { get => (FontFamily)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontStyle FontStyle { get => (FontStyle)GetValue(FontStyleProperty); set => SetValue(FontStyleProperty, value); }
        public FontWeight FontWeight { get => (FontWeight)GetValue(FontWeightProperty); set => SetValue(FontWeightProperty, value); }

        public C1.Chart._Style ToStyle()
        {
            var style = new C1.Chart._Style
            {
                Fill = Fill,
                Stroke = Stroke,
                StrokeThickness = StrokeThickness,
                StrokePattern = StrokeDashArray == null ? null : new System.Collections.Generic.List<double>(StrokeDashArray).ToArray()
            };
            if (FontFamily != null || FontSize > 0 || ReadLocalValue(FontStyleProperty) != DependencyProperty.UnsetValue || ReadLocalValue(FontWeightProperty) != DependencyProperty.UnsetValue)
                style.Font = new XamlFont { FontFamily = FontFamily, FontSize = FontSize, FontStyle = FontStyle, FontWeight = FontWeight };
            return style;
        }

        public static C1.Chart._Style Combine(C1.Chart._Style style, C1.Chart._Style other)
        {
            return style == null ? other : style.Combine(other);
        }
    }
}
