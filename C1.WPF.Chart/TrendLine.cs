/*
 * Plots a fitted curve in place of the raw data of a series, leaving the math to a
 * TrendLineCalculator. Each dependency property's change callback copies the new value into the
 * calculator. The calculator's PropertyChanged event calls Invalidate so the chart redraws.
 * GetValues reruns Calculate on the base series' data every time and returns the calculator's
 * computed values in place of the raw ones. ISeries.ChartType always reports Line, and a new items
 * source clears the calculator's cache first.
 */
using C1.Chart;
using System.Windows;

namespace C1.WPF.Chart
{
    public class TrendLine : Series, ISeries
    {
        TrendLineCalculator _calc;
        public TrendLine() : base()
        {
            _calc = new TrendLineCalculator();
            // Any calculator property change, including those pushed by the dependency-property
            // callbacks below, invalidates the series.
            _calc.PropertyChanged += (s, e) => Invalidate();
        }

        public FitType FitType
        {
            get { return (FitType)GetValue(FitTypeProperty); }
            set { SetValue(FitTypeProperty, value); }
        }
        public static readonly DependencyProperty FitTypeProperty =
            DependencyProperty.Register("FitType", typeof(FitType), typeof(TrendLine),
                new PropertyMetadata(FitType.Linear, new PropertyChangedCallback(OnFitTypeChanged)));

        public int Order
        {
            get { return (int)GetValue(OrderProperty); }
            set { SetValue(OrderProperty, value); }
        }
        public static readonly DependencyProperty OrderProperty =
            DependencyProperty.Register("Order", typeof(int), typeof(TrendLine),
                new PropertyMetadata(2, new PropertyChangedCallback(OnOrderChanged)));

        public int SampleCount
        {
            get { return (int)GetValue(SampleCountProperty); }
            set { SetValue(SampleCountProperty, value); }
        }
        public static readonly DependencyProperty SampleCountProperty =
            DependencyProperty.Register("SampleCount", typeof(int), typeof(TrendLine),
                new PropertyMetadata(200, new PropertyChangedCallback(OnSampleCountChanged)));

        public double MinX
        {
            get { return (double)GetValue(MinXProperty); }
            set { SetValue(MinXProperty, value); }
        }
        /// <summary>
        /// MinX and MaxX default to NaN and are passed to the calculator unchanged, NaN included.
        /// </summary>
        public static readonly DependencyProperty MinXProperty =
            DependencyProperty.Register("MinX", typeof(double), typeof(TrendLine),
                new PropertyMetadata(double.NaN, new PropertyChangedCallback(OnMinXChanged)));

        public double MaxX
        {
            get { return (double)GetValue(MaxXProperty); }
            set { SetValue(MaxXProperty, value); }
        }
        public static readonly DependencyProperty MaxXProperty =
            DependencyProperty.Register("MaxX", typeof(double), typeof(TrendLine),
                new PropertyMetadata(double.NaN, new PropertyChangedCallback(OnMaxXChanged)));

        /// <summary>
        /// Returns the calculator's Coeffs as they are. Reading it does not run Calculate, so it
        /// reflects the most recent GetValues call.
        /// </summary>
        public double[] Coefficients
        {
            get { return _calc.Coeffs; }
        }

        public override double[] GetValues(int dim)
        {
            // The base series' dimension 1 values go in as the first argument and dimension 0 as
            // the second. The result maps back as dimension 0 to YVals and dimension 1 to XVals.
            // Any other dimension returns null.
            _calc.Calculate(base.GetValues(1), base.GetValues(0));
            if (dim == 0) return _calc.YVals;
            else if (dim == 1) return _calc.XVals;
            else return null;
        }

        /// <summary>
        /// Always reports Line; assigned values are ignored.
        /// </summary>
        ChartType? ISeries.ChartType
        {
            get
            {
                return ChartType.Line;
            }
            set { }
        }

        protected override void OnItemsSourceChanged()
        {
            // The cache is cleared before the base class processes the new source.
            _calc.ClearCache();
            base.OnItemsSourceChanged();
        }

        /// <summary>
        /// Each callback reads the value back through the property instead of from e.NewValue. The
        /// cast to TrendLine holds because these properties are registered with TrendLine as owner.
        /// </summary>
        private static void OnFitTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TrendLine)d)._calc.FitType = ((TrendLine)d).FitType;
        }

        private static void OnOrderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TrendLine)d)._calc.Order = ((TrendLine)d).Order;
        }

        private static void OnSampleCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TrendLine)d)._calc.SampleCount = ((TrendLine)d).SampleCount;
        }

        private static void OnMinXChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TrendLine)d)._calc.MinX = ((TrendLine)d).MinX;
        }

        private static void OnMaxXChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TrendLine)d)._calc.MaxX = ((TrendLine)d).MaxX;
        }
    }
}
