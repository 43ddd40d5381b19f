using System.Windows;
using C1.Chart;

namespace C1.WPF.Chart
{
    /// <summary>
    /// Represents a component that draws an error indicators in <see cref="FlexChart"/>.
    /// </summary>
    public class ErrorBar : Series, IErrorBar
    {
        #region Fields

        private ErrorBarHelper _helper;

        #endregion

        #region Ctor

        /// <summary>
        /// Creates a new instance of ErrorBar.
        /// </summary>
        public ErrorBar()
        {
            // The helper keeps a reference to this series and holds the cache that ClearData
            // empties.
            _helper = new ErrorBarHelper(this);
        }
        #endregion

        #region Public property and events

        /// <summary>
        /// Identifies the <see cref="Direction"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DirectionProperty =
            DependencyProperty.Register("Direction", typeof(ErrorBarDirection), typeof(ErrorBar),
            new PropertyMetadata(ErrorBarDirection.Both, OnPropertyChanged));


        /// <summary>
        /// Identifies the <see cref="EndStyle"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty EndStyleProperty =
            DependencyProperty.Register("EndStyle", typeof(ErrorBarEndStyle), typeof(ErrorBar),
            new PropertyMetadata(ErrorBarEndStyle.Cap, OnPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="ErrorAmount"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ErrorAmountProperty =
            DependencyProperty.Register("ErrorAmount", typeof(ErrorAmount), typeof(ErrorBar),
                new PropertyMetadata(ErrorAmount.FixedValue, OnErrorBarPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="CustomPlusErrorValue"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CustomPlusErrorValueProperty =
        DependencyProperty.Register("CustomPlusErrorValue", typeof(double), typeof(ErrorBar), new PropertyMetadata(0.0, OnErrorBarPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="CustomMinusErrorValue"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CustomMinusErrorValueProperty =
            DependencyProperty.Register("CustomMinusErrorValue", typeof(double), typeof(ErrorBar), new PropertyMetadata(0.0, OnErrorBarPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="ErrorValue"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ErrorValueProperty =
            DependencyProperty.Register("ErrorValue", typeof(double), typeof(ErrorBar), new PropertyMetadata(0.0, OnErrorBarPropertyChanged));

        /// <summary>
        /// Gets or sets the direction that the error bar will extend from the data point.
        /// </summary>
        public ErrorBarDirection Direction
        {
            get { return (ErrorBarDirection)GetValue(DirectionProperty); }
            set { SetValue(DirectionProperty, value); }
        }

        /// <summary>
        /// Gets or sets the appearance style type of error indicators
        /// </summary>
        /// <remarks>
        /// Can be either a bar or a cap.
        /// </remarks>
        public ErrorBarEndStyle EndStyle
        {
            get { return (ErrorBarEndStyle)GetValue(EndStyleProperty); }
            set { SetValue(EndStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the error type of error indicators
        /// </summary>
        /// <remarks>
        /// Can be either a fixed amount,percentage or standard deviation.
        /// </remarks>
        public ErrorAmount ErrorAmount
        {
            get { return (ErrorAmount)GetValue(ErrorAmountProperty); }
            set { SetValue(ErrorAmountProperty, value); }
        }
        
        /// <summary>
        /// Gets or sets the positive custom value to use for the ErrorBars element in the series. 
        /// </summary>
        public double CustomPlusErrorValue
        {
            get { return (double)GetValue(CustomPlusErrorValueProperty); }
            set { SetValue(CustomPlusErrorValueProperty, value); }
        }

        /// <summary>
        /// Gets or sets the negative custom value to use for the ErrorBars element in the series. 
        /// </summary>
        public double CustomMinusErrorValue
        {
            get { return (double)GetValue(CustomMinusErrorValueProperty); }
            set { SetValue(CustomMinusErrorValueProperty, value); }
        }


        /// <summary>
        /// Gets or sets the percentage of the calculated error value that should be displayed. 
        /// </summary>
        public double ErrorValue
        {
            get { return (double)GetValue(ErrorValueProperty); }
            set { SetValue(ErrorValueProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="ErrorBarStyle"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ErrorBarStyleProperty =
            DependencyProperty.Register("ErrorBarStyle", typeof(ChartStyle), typeof(ErrorBar), new PropertyMetadata(null, OnPropertyChanged));

        /// <summary>
        /// Gets or sets the appearance of the series representation of error indicators.
        /// </summary>
        public ChartStyle ErrorBarStyle
        {
            get { return (ChartStyle)GetValue(ErrorBarStyleProperty); }
            set { SetValue(ErrorBarStyleProperty, value); }
        }
        #endregion

        #region Events

        /// <summary>
        /// ErrorAmount, the custom plus and minus values and ErrorValue route here, because they
        /// change the computed error amounts. Direction, EndStyle and ErrorBarStyle go straight to
        /// OnPropertyChanged.
        /// </summary>
        private static void OnErrorBarPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var errorbar = (ErrorBar)obj;
            if (errorbar != null)
            {
                // The helper's cache is cleared before the change is propagated, so any work
                // OnPropertyChanged starts does not read error values cached for the old settings.
                errorbar.ClearData();
            }
            OnPropertyChanged(obj, args);
        }

        #endregion

        internal void ClearData()
        {
            _helper.ClearCache();
        }

        #region Override methods

        /// <summary>
        /// Indicates that the series draws a custom symbol.
        /// </summary>
        protected override bool HasCustomSymbol
        {
            // Returning true marks the series as drawing its own symbol. The error bar is drawn
            // from OnSymbolRendered below.
            get { return true; }
        }

        /// <summary>
        /// Overriding GetDataRect to return valid value rect
        /// </summary>
        protected override _Rect? GetDataRect(_Rect currentRect)
        {
            // The data rectangle comes from the helper, which works from the same cached error
            // values that ClearData resets.
            return _helper.GetDataRect(currentRect);
        }

        /// <summary>
        /// Render error bar when rendering symbol.
        /// </summary>
        protected override void OnSymbolRendered(IRenderEngine engine, int i, double x, double y)
        {
            // The base symbol is drawn first, so the error bar for point i is drawn after it, at
            // the same x and y.
            base.OnSymbolRendered(engine, i, x, y);
            _helper.DrawErrorBar(engine, i, x, y);
        }

        /// <summary>
        /// Sets the style of the series.
        /// </summary>
        protected override void SetStyle(_Style style, string name)
        {
            // The ChartStyle is built up front but used only for the "ErrorBar" name. Other names
            // pass the raw _Style to the base class.
            var chartStyle = style != null ? new ChartStyle(style) : null;
            if (name == "ErrorBar")
            {
                ErrorBarStyle = chartStyle;
            } else
            {
                base.SetStyle(style, name);
            }
        }

        /// <summary>
        /// Gets the style of the series.
        /// </summary>
        protected override _Style GetStyle(string name = null)
        {
            if (name == "ErrorBar")
            {
                // There is no fallback to the series style here. When ErrorBarStyle is unset, null
                // is returned.
                return ErrorBarStyle != null ? ErrorBarStyle.ToStyle() : null;
            }
            return base.GetStyle(name);
        }
        #endregion
    }
}
