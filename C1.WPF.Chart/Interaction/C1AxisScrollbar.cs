/*
 * Turns a range slider into a scrollbar for one chart axis. Moving the selection, whether by a
 * thumb or a scroll button, writes the lower and upper values back to the axis Min and Max, so the
 * selection sets the visible window of the axis. Setting ParentAxis, or loading the control,
 * registers it with the owning FlexChart. Once that chart is loaded, this also resets the slider
 * range to the axis extent and places the control on the canvas beside the axis. While loaded, the
 * control follows the chart's SizeChanged to keep its position, and it drops that handler on
 * unload.
 */
using System;
using C1.WPF.Input;
using C1.Util.Licensing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;

namespace C1.WPF.Chart.Interaction
{
    /// <summary>
    /// Represent a customized RangeSlider scrollbar for a axis.
    /// </summary>
    [TemplatePart(Name = DecreaseButtonElementName, Type = typeof(RepeatButton))]
    [TemplatePart(Name = IncreaseButtonElementName, Type = typeof(RepeatButton))]
    public class C1AxisScrollbar : C1RangeSlider
    {
        /// <summary>
        /// Fraction of the full Minimum..Maximum span moved per scroll button click; with a range
        /// of 0 to 200, each click shifts the window by 10.
        /// </summary>
        const double OffSet = 0.05;

        static C1AxisScrollbar()
        {
            // Makes the control look up its default template keyed by this type rather than by
            // C1RangeSlider.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(C1AxisScrollbar), new FrameworkPropertyMetadata(typeof(C1AxisScrollbar)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="C1AxisScrollbar"/> class.
        /// </summary>
        public C1AxisScrollbar()
        {
            Loaded += OnAxisScrollbarLoaded;
            Unloaded += OnAxisScrollbarUnloaded;
            LicenseHelper.Validate(typeof(C1AxisScrollbar), this);
        }

        /// <summary>
        /// Null until an axis is assigned, and also null when the axis belongs to a chart that is
        /// not a FlexChart; initialization and sizing then do nothing.
        /// </summary>
        FlexChart ParentChart
        {
            get
            {
                if (ParentAxis == null)
                    return null;
                else return ParentAxis.Chart as FlexChart;
            }
        }

        Axis _parentAxis;
        internal Axis ParentAxis
        {
            get
            {
                return _parentAxis;
            }
            set
            {
                // Before the field changes, ParentChart still resolves through the old axis, so
                // the scrollbar is removed from the old chart first; assigning the same axis again
                // does nothing.
                if (_parentAxis != value)
                {
                    if (ParentChart != null)
                    {
                        ParentChart.RemoveScrollbar(this);
                    }
                    _parentAxis = value;
                    InitializeAxisScrollbar();
                }
            }
        }

        /// <summary>
        /// Identifies the SetScrollButtonsVisibilityProperty Dependency Property.
        /// </summary>
        public static readonly DependencyProperty ScrollButtonsVisibleProperty =
            DependencyProperty.Register("ScrollButtonsVisible",
            typeof(bool), typeof(C1AxisScrollbar),
            new PropertyMetadata(true));

        /// <summary>
        /// Gets or sets a Boolean value that shows or hides scroll buttons.
        /// </summary>
        public bool ScrollButtonsVisible
        {
            get
            {
                return (bool)GetValue(ScrollButtonsVisibleProperty);
            }
            set
            {
                SetValue(ScrollButtonsVisibleProperty, value);
            }
        }

        /// <summary>
        /// Identifies the SelectedAreaBrushProperty Dependency Property.
        /// </summary>
        public static readonly DependencyProperty SelectedAreaBrushProperty =
            DependencyProperty.Register("SelectedAreaBrush",
            typeof(Brush), typeof(C1AxisScrollbar),
            new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the Brush that shows the selected area in a
        /// <see cref="C1AxisScrollbar"/> control.
        /// </summary>
        public Brush SelectedAreaBrush
        {
            get { return (Brush)GetValue(SelectedAreaBrushProperty); }
            set { SetValue(SelectedAreaBrushProperty, value); }
        }
        /// <summary>
        /// Filled in OnApplyTemplate; either stays null when the template lacks the named part, and
        /// that button then has no effect.
        /// </summary>
        internal RepeatButton _elementDecreaseButton;
        internal const string DecreaseButtonElementName = "DecreaseButton";

        internal RepeatButton _elementIncreaseButton;
        internal const string IncreaseButtonElementName = "IncreaseButton";

        /// <summary>
        /// Registers with the chart on every call, but resets the range and selection only once the
        /// chart is loaded, so a call made earlier leaves the slider values untouched.
        /// </summary>
        void InitializeAxisScrollbar()
        {
            if (ParentChart == null)
                return;

            ParentChart.AddScrollbar(this);
            if (ParentAxis != null && ParentChart.IsLoaded)
            {
                // Only X axes get a horizontal slider; every other axis type gets a vertical one.
                Orientation = ParentAxis.AxisType == C1.Chart.AxisType.X ? Orientation.Horizontal : Orientation.Vertical;
                var min = GetMinimumValue();
                // The chain sets LowerValue, UpperValue, Minimum and Maximum to the axis maximum,
                // then Minimum and LowerValue drop to the axis minimum, so the selection starts as
                // the full range: axis 0..100 gives LowerValue 0 and UpperValue 100.
                Maximum = Minimum = UpperValue = LowerValue = GetMaximumValue();
                Minimum = min;
                LowerValue = Minimum;
                // Selection width, 100 in the example above.
                ValueChange = UpperValue - LowerValue;
                SetAxisScrollbarSize();
            }
            // To avoid Attaching multiple Event Handlers.
            ValueChanged -= OnAxisScrollbarValueChanged;
            ValueChanged += OnAxisScrollbarValueChanged;
        }

        /// <summary>
        /// Positions the control on the chart canvas inside the axis rectangle, inset by the axis
        /// title height; it reads DesiredSize, so it relies on the control having been measured.
        /// </summary>
        void SetAxisScrollbarSize()
        {
            var position = ParentAxis.Position;
            var renderer = ParentAxis._axrend;
            if (Orientation == Orientation.Vertical)
            {
                // Auto is placed like Left.
                if (position == C1.Chart.Position.Auto) position = C1.Chart.Position.Left;
                if (position == C1.Chart.Position.Left)
                {
                    //Left
                    double left = renderer.AxisRect.Left + renderer.TitleSize.Height;
                    Canvas.SetLeft(this, left);
                }
                else if (position == C1.Chart.Position.Right)
                {
                    //Right
                    double left = renderer.AxisRect.Right - renderer.TitleSize.Height - DesiredSize.Width;
                    Canvas.SetLeft(this, left);
                }

                var _ = ParentAxis._axrend.AxisRect;
                // The vertical bar spans the full height of the axis rectangle.
                Height = ParentAxis._axrend.AxisRect.Height;
            }
            else
            {
                // Auto is placed like Bottom.
                if (position == C1.Chart.Position.Auto) position = C1.Chart.Position.Bottom;
                // Horizontal layout waits until the chart has a nonzero height; width and left
                // edge follow PlotRect so the bar lines up with the plot area.
                if (ParentChart.ActualHeight != 0)
                {
                    Width = ParentChart.PlotRect.Width;
                    Canvas.SetLeft(this, ParentChart.PlotRect.X);
                    if (position == C1.Chart.Position.Bottom)
                    {
                        // For example, AxisRect.Bottom 400, title height 20 and desired height 16
                        // give top 364, just above the title.
                        double top = renderer.AxisRect.Bottom - renderer.TitleSize.Height - DesiredSize.Height;
                        Canvas.SetTop(this, top);
                        Arrange(new Rect(ParentChart.PlotRect.X, top, Width, DesiredSize.Height));
                    }
                    else if (position == C1.Chart.Position.Top)
                    {
                        double top = renderer.AxisRect.Top + renderer.TitleSize.Height;
                        Canvas.SetTop(this, top);
                        Arrange(new Rect(ParentChart.PlotRect.X, top, Width, DesiredSize.Height));

                    }
                }
            }
        }

        /// <summary>
        /// Takes the axis minimum when Minimum has no local value or a local NaN; if the result
        /// fails DataUtils.IsValid, the current Minimum is kept.
        /// </summary>
        double GetMinimumValue()
        {
            var value = AutoCalculate(C1RangeSlider.MinimumProperty) ? ParentAxis.GetMin() : Minimum;
            return C1.Chart.DataUtils.IsValid(value) ? value : Minimum;
        }

        /// <summary>
        /// Same rule as GetMinimumValue, applied to Maximum and the axis maximum.
        /// </summary>
        double GetMaximumValue()
        {
            var value = AutoCalculate(C1RangeSlider.MaximumProperty) ? ParentAxis.GetMax() : Maximum;
            return C1.Chart.DataUtils.IsValid(value) ? value : Maximum;
        }

        bool AutoCalculate(DependencyProperty property)
        {
            // A property counts as automatic when it has no local value or its local value is NaN;
            // the cast expects any local value to be a double.
            return ReadLocalValue(property) == DependencyProperty.UnsetValue || double.IsNaN((double)ReadLocalValue(property));
        }

        /// <summary>
        /// Called when the template is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Click handlers are attached to whatever parts the current template supplies.
            _elementDecreaseButton = GetTemplateChild(DecreaseButtonElementName) as RepeatButton;
            if (_elementDecreaseButton != null)
                _elementDecreaseButton.Click += OnElementDecreaseButtonClick;
            _elementIncreaseButton = GetTemplateChild(IncreaseButtonElementName) as RepeatButton;
            if (_elementIncreaseButton != null)
                _elementIncreaseButton.Click += OnElementIncreaseButtonClick;
            base.OnApplyTemplate();
        }

        protected override void OnValueChanged(EventArgs e)
        {
            // Keeps ValueChange equal to the current selection width before the base handling
            // runs.
            ValueChange = UpperValue - LowerValue;
            base.OnValueChanged(e);
        }

        /// <summary>
        /// For a reversed axis the selection is mirrored inside Minimum..Maximum: with range 0..100
        /// and selection 20..30, the axis gets Min 70 and Max 80.
        /// </summary>
        void OnAxisScrollbarValueChanged(object sender, EventArgs e)
        {
            if (ParentAxis.Reversed)
            {
                ParentAxis.Max = Maximum - LowerValue + Minimum;
                ParentAxis.Min = Maximum - UpperValue + Minimum;
            }
            else
            {
                ParentAxis.Max = UpperValue;
                ParentAxis.Min = LowerValue;
            }

        }

        /// <summary>
        /// The SizeChanged handler is added only when the chart is already known at load time;
        /// assigning ParentAxis later goes through InitializeAxisScrollbar alone.
        /// </summary>
        void OnAxisScrollbarLoaded(object sender, RoutedEventArgs e)
        {
            if (ParentChart != null)
            {
                ParentChart.SizeChanged += OnParentChartSizeChanged;
            }
            InitializeAxisScrollbar();
        }

        void OnAxisScrollbarUnloaded(object sender, RoutedEventArgs e)
        {
            if (ParentChart != null)
                ParentChart.SizeChanged -= OnParentChartSizeChanged;
        }

        void OnParentChartSizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetAxisScrollbarSize();
        }

        /// <summary>
        /// Shifts the window down by OffSet of the full range while keeping its width. UpperValue
        /// follows the change read back from LowerValue, not the computed step. With range 0..100,
        /// a selection of 30..60 becomes 25..55.
        /// </summary>
        private void OnElementDecreaseButtonClick(object sender, RoutedEventArgs e)
        {
            double Lower = LowerValue;
            LowerValue -= OffSet * (Maximum - Minimum);
            UpperValue -= Lower - LowerValue;
        }

        /// <summary>
        /// Mirror of the decrease click: UpperValue moves up first and LowerValue follows by the
        /// change read back from UpperValue, so 30..60 in 0..100 becomes 35..65.
        /// </summary>
        private void OnElementIncreaseButtonClick(object sender, RoutedEventArgs e)
        {
            double Upper = UpperValue;
            UpperValue += OffSet * (Maximum - Minimum);
            LowerValue += UpperValue - Upper;
        }
    }
}
