/*
 * Places a range slider over a chart's plot area and keeps it synchronized with one axis.
 * Assigning a chart through IChartLayer.Chart subscribes to that chart's Rendering event, and each
 * rendering pass calls InitializeRangeSlider. That method copies the axis bounds into Minimum and
 * Maximum and fills in default thumb values. It then sizes and moves the slider so the thumb
 * centers line up with the plot edges.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using C1.Chart;
using System.Diagnostics.CodeAnalysis;

namespace C1.WPF.Chart.Interaction
{
    public class C1RangeSelector : C1.WPF.Input.C1RangeSlider, IChartLayer
    {
        /// <summary>
        /// SelectedArea 의 Background 속성을 나타내는 Dependency Property 입니다.
        /// </summary>
        public static readonly DependencyProperty SelectedAreaBrushProperty =
            DependencyProperty.Register("SelectedAreaBrush", typeof(Brush), typeof(C1RangeSelector), new PropertyMetadata(null));

        /// <summary>
        /// 기본 Style Key를 C1RangeSelector로 덮어씁니다.
        /// </summary>
        static C1RangeSelector()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(C1RangeSelector), new FrameworkPropertyMetadata(typeof(C1RangeSelector)));
        }

        /// <summary>
        /// 새로운 <see cref="C1RangeSelector"/> 인스턴스를 만듭니다.
        /// </summary>
        public C1RangeSelector()
        {
            C1.Util.Licensing.LicenseHelper.Validate(typeof(C1RangeSelector), this);
        }

        #region -- Properties --

        private bool IsVertical
        {
            get { return Orientation == System.Windows.Controls.Orientation.Vertical; }
        }

        /// <summary>
        /// SelectedArea 컨트롤의 Background를 나타냅니다.
        /// </summary>
        public Brush SelectedAreaBrush
        {
            get { return (Brush)GetValue(SelectedAreaBrushProperty); }
            set { SetValue(SelectedAreaBrushProperty, value); }
        }

        #endregion

        #region -- Parent Chart 처리 --

        /// <summary>
        /// The backing chart is read through ParentChart, which owns the Rendering subscription.
        /// </summary>
        private FlexChart _parentChart;

        private FlexChart ParentChart
        {
            get { return _parentChart; }
            // The handler is removed from the old chart before the new one is stored, so a
            // replaced chart stops driving this slider. A null value, or one that is not a
            // FlexChart, leaves no subscription.
            set
            {
                if (_parentChart != null)
                {
                    _parentChart.Rendering -= OnParentChartRendering;
                }
                _parentChart = value;
                if (_parentChart != null)
                {
                    _parentChart.Rendering += OnParentChartRendering;
                }
            }
        }

        C1.Chart.IChart IChartLayer.Chart
        {
            get { return ParentChart; }
            set { ParentChart = value as FlexChart; }
        }
        #endregion

        #region -- Initialize UI

        private void InitializeRangeSlider()
        {
			// w and h are half-thumb padding along the slider's axis only; the other direction
			// stays 0. For example, thumbs 10 and 14 wide give w = 12.
			double w = 0d;
			double h = 0d;
            if (!IsVertical)
            {
                var lowerThumbWidth = _elementLowerThumb.DesiredSize;
                var upperThumbWidth = _elementUpperThumb.DesiredSize;
				VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                w = (lowerThumbWidth.Width + upperThumbWidth.Width) / 2;
            }
            else
            {
                var lowerThumbHeight = _elementLowerThumb.DesiredSize;
                var upperThumbHeight = _elementUpperThumb.DesiredSize;
				HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                h = (lowerThumbHeight.Height + upperThumbHeight.Height) / 2;
            }

            if(ParentChart != null)
            { 
                // A vertical slider follows the Y axis and a horizontal one follows the X axis.
                var axis = IsVertical ? ParentChart.AxisY : ParentChart.AxisX;

                // Maximum Minimum, Upper, Lower 셋팅
                var max = axis.GetMax();
                var min = axis.GetMin();
                // If UpperValue or LowerValue was never set locally, the thumb goes to the axis
                // bound, so the initial selection spans the whole axis. A locally set value is
                // kept across renders.
                var upperValue = ReadLocalValue(UpperValueProperty) == DependencyProperty.UnsetValue ? max : UpperValue;
                var lowerValue = ReadLocalValue(LowerValueProperty) == DependencyProperty.UnsetValue ? min : LowerValue;

                // NaN bounds or values are skipped, so the slider keeps whatever it had before.
                if (!double.IsNaN(max)) Maximum = max;
                if (!double.IsNaN(min)) Minimum = min;

                if (!double.IsNaN(upperValue)) UpperValue = upperValue;
                if (!double.IsNaN(lowerValue)) LowerValue = lowerValue;

                // With w = 12 and a plot rectangle at X = 50 and width 300, the slider is 312 wide
                // and placed at left 44, so each thumb center sits on a plot edge.
                Width = ParentChart.PlotRect.Width + w;
                Height = ParentChart.PlotRect.Height + h;

                var left = ParentChart.PlotRect.X - w / 2;
                var top = ParentChart.PlotRect.Y - h / 2;

                SetValue(Canvas.LeftProperty, left);
                SetValue(Canvas.TopProperty, top);
                // Arrange is called directly, so the new rectangle applies during this rendering
                // pass.
                Arrange(new Rect(left, top, Width, Height));
            }
        }

        #endregion

        #region -- Event handler --

        private void OnParentChartRendering(object sender, RenderEventArgs e)
        {
            InitializeRangeSlider();
        }

        #endregion
    }
}
