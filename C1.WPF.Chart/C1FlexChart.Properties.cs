using C1.Chart;
using C1.WPF.Chart.Interaction;
using System.Windows;
using System.Windows.Controls;
using Size = System.Windows.Size;
using System.Windows.Markup;

namespace C1.WPF.Chart
{
    /// <summary>
    /// Renders a chart using the visuals/elements supplied in its template. 
    /// </summary>
    public partial class FlexChart
    {
        /// <summary>
        /// Identifies the <see cref="ChartType"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ChartTypeProperty =
            DependencyProperty.Register("ChartType", typeof(ChartType), typeof(FlexChart), new PropertyMetadata(ChartType.Column, PropertyChanged));

        /// <summary>
        /// Identifies the <see cref="Stacking"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty StackingProperty =
            DependencyProperty.Register("Stacking", typeof(Stacking), typeof(FlexChart), new PropertyMetadata(Stacking.None, PropertyChanged));
        /// <summary>
        /// Identifies the <see cref="Rotated "/> dependency property.
        /// </summary>
        public static readonly DependencyProperty RotatedProperty =
            DependencyProperty.Register("Rotated", typeof(bool), typeof(FlexChart), new PropertyMetadata(false, PropertyChanged));

        /// <summary>
        /// Identifies the <see cref="RenderMode "/> dependency property.
        /// </summary>
        public static readonly DependencyProperty RenderModeProperty =
            DependencyProperty.Register("RenderMode", typeof(RenderMode), typeof(FlexChart), new PropertyMetadata(RenderMode.Default, PropertyChanged));

        /// <summary>
        /// Identifies the <see cref="BindingX "/> dependency property.
        /// </summary>
        public static readonly DependencyProperty BindingXProperty =
            DependencyProperty.Register("BindingX", typeof(string), typeof(FlexChart), new PropertyMetadata(string.Empty, PropertyChanged));

        /// <summary>
        /// Identifies the <see cref="PlotMargin"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PlotMarginProperty =
            DependencyProperty.Register("PlotMargin", typeof(Thickness), typeof(FlexChart), new PropertyMetadata(new Thickness(double.NaN, double.NaN, double.NaN, double.NaN), PropertyChanged));

        /// <summary>
        /// Identifies the <see cref="Options"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty OptionsProperty =
            DependencyProperty.Register("Options", typeof(ChartOptions), typeof(FlexChart), new PropertyMetadata(null, OptionsChanged));

        /// <summary>
        /// Identifies the <see cref="SelectedSeries "/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedSeriesProperty =
            DependencyProperty.Register("SelectedSeries", typeof(Series), typeof(FlexChart), new PropertyMetadata(null, FlexChartBase.OnSelectionChanged));

        /// <summary>
        /// Identifies the <see cref="AxesOnTop "/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AxesOnTopProperty =
            DependencyProperty.Register("AxesOnTop", typeof(bool), typeof(FlexChart), new PropertyMetadata(false, PropertyChanged));
    }
}
