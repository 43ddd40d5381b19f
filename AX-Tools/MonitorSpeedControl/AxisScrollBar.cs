/*
 * Links a WPF scroll bar to a FlexChart axis so that the thumb position sets a visible window of
 * width ScrollInterval on that axis. When Axis is assigned, the scroll range is taken once from
 * the axis's current min and max, the axis is moved to the start, and a chart redraw is queued on
 * the dispatcher. Moving the bar shifts Axis.Min and Axis.Max together, rounded to whole numbers
 * when the bar is built as an X bar. UpdateInitMinMax resets the range from outside, and the two
 * Format helpers pad axis labels for left or right placement.
 */
using C1.Chart;
using C1.WPF.Chart;
using System;
using System.Runtime.Versioning;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Media.Animation;

namespace MonitorSpeedControl
{
    /// <summary>
    /// チャート GraphAxis のスクロールバーの設定を受け持たせるクラス.
    /// </summary>
    public class AxisScrollBar : ScrollBar
    {
        // 依存プロパティ
        public static readonly DependencyProperty AxisProperty =
            DependencyProperty.Register("Axis", typeof(Axis), typeof(AxisScrollBar),
                 new PropertyMetadata(null, new PropertyChangedCallback(OnAxisChanged)));

        // FlexChart
        private FlexChart _chart;
        // Chartの可視化領域の初期値
        private double? _initMin = null;
        // Chartの可視化領域の初期値
        private double? _initMax = null;
        // ScrollInterval
        private double _scrollInterval = 0;

        /// <summary>
        /// Set only through the two-argument constructor; when true, scroll values are rounded to
        /// whole numbers.
        /// </summary>
        private bool _isX = false;

        /// <summary>
        /// ScrollInterval プロパティ;横スクロールバーによるスクロール域サイズ.
        /// </summary>
        public double ScrollInterval
        {
            get { return _scrollInterval; }
            set
            {
                // An equal value returns early, so setting the same interval again does not reset
                // the scroll position.
                if (_scrollInterval == value)
                {
                    return;
                }

                _scrollInterval = value;

                if (Axis == null)
                {
                    return;
                }

                // Jumps back to the start; Axis.Max is set directly because the ValueChanged
                // handler fires only if Value actually changes.
                this.Value = this.Minimum;
                Axis.Max = Axis.Min + this.ScrollInterval;
                this.ViewportSize = _scrollInterval;

                // Maximum is the highest allowed Axis.Min, so the window's right edge stops at the
                // initial max; for example, an initial max of 10 and an interval of 4 give Maximum
                // 6.
                if (_initMax.HasValue)
                {
                    this.Maximum = _initMax.Value - this.ScrollInterval;
                }
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="chart">FlexChart</param>
        public AxisScrollBar(FlexChart chart) : this()
        {
            // Chains to the parameterless constructor so ValueChanged is hooked before use.
            _chart = chart;
        }

        /// <summary>
        ///  コンストラクタ
        /// </summary>
        /// <param name="chart">FlexChart</param>
        /// <param name="isX">IsX</param>
        public AxisScrollBar(FlexChart chart, bool isX) : this()
        {
            _chart = chart;
            _isX = isX;
        }

        /// <summary>
        /// Axis プロパティ.
        /// </summary>
        public Axis Axis
        {
            get { return (Axis)GetValue(AxisProperty); }
            set { SetValue(AxisProperty, value); }
        }

        /// <summary>
        /// AxisScrollBarのインスタンスの新しい値を初期化します.
        /// </summary>
        public AxisScrollBar()
        {
            // 値変更通知イベントハンドラをフック
            this.ValueChanged += AxisScrollBar_ValueChanged;
        }

        /// <summary>
        /// ScrollBarの値が変更された.
        /// </summary>
        private void AxisScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // For example, on an X bar a value of 2.6 becomes 3, so the axis shows 3 to 3 plus the
            // interval.
            double val = e.NewValue;
            // X軸は小数も持っているので、整数のみ表示可能にしているため表示場所をずらさないために一番近い整数に丸める
            if(_isX)
            {
                val = Math.Round(e.NewValue);
            }
            this.Axis.Min = val;
            Axis.Max = val + this.ScrollInterval;
        }

        /// <summary>
        /// AxisScrollBarのAxisが変更された.
        /// </summary>
        private static void OnAxisChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Runs on every Axis assignment; UpdateScrollbar captures the range only the first
            // time, and after that the axis is placed at the bar's Minimum.
            AxisScrollBar bar = d as AxisScrollBar;

            // GraphAxis
            Axis axis = bar.Axis;
            // GraphAxisの情報を使用して、ScrollBarを設定する
            bar.UpdateScrollbar();

            // Overwrites whatever range the new axis had, so it always starts at the low end of
            // the scroll range.
            axis.Min = bar.Minimum;
            axis.Max = bar.Minimum + bar.ScrollInterval;

            // チャートを更新する
            bar.InvalidateChart();
        }

        /// <summary>
        /// ScrollBarを GraphAxisの値に基づいて初期化/更新する.
        /// </summary>
        private void UpdateScrollbar()
        {
            // Chartの可視化領域を取得
            double chartMin = ((IAxis)Axis).GetMin();
            double chartMax = ((IAxis)Axis).GetMax();
            // The range is captured only while both initial values are null; later calls just sync
            // Value to Axis.Min.
            if (_initMax == null && _initMin == null)
            {
                _initMin = chartMin;
                _initMax = chartMax;

                // For the X axis, a negative chart minimum is clamped to 0 (for example, -1.5
                // gives 0), while 12.0 stays 12.0.
                if (Axis.AxisType == AxisType.X)
                {
                    // 全部の波形の最小値が100以上の場合、2,4,5秒が表示されない問題を修正
                    this.Minimum = chartMin < 0 ? 0 : chartMin;
                }
                else
                {
                    this.Minimum = chartMin;
                }
                // 以下雛形にはコメントで残っているが、
                // minimum最大値時に値を取得できないような状態になるので
                // 本番実装では修正する。
                this.Maximum = chartMax - ScrollInterval;

            }
            // ScrollBarの位置を更新する
            this.Value = Axis.Min;
        }

        /// <summary>
        /// y軸 minmaxが変更された.
        /// </summary>
        /// <param name="min">値</param>
        /// <param name="max">値</param>
        public void UpdateInitMinMax(double min, double max)
        {
            // Replaces the captured range; for example, min 0, max 20 and an interval of 5 give
            // Maximum 15.
            this.Minimum = min;
            this.Maximum = max - ScrollInterval;
            _initMin = min;
            _initMax = max;
            // Moves to the start; the axis follows through ValueChanged only if Value changes.
            this.Value = this.Minimum;
        }

        /// <summary>
        /// 右軸にフォーマットを切り替える.
        /// </summary>
        public void SetRightFormat()
        {
            //指定桁数+2ずらす
            this.Axis.Format = "0.00    ;-0.00   ;0.00     ";
        }

        /// <summary>
        /// 左軸にフォーマットを切り替える.
        /// </summary>
        public void SetLeftFormat()
        {
            //指定桁数+4ずらす
            this.Axis.Format = "    0.00;   -0.00;    0.00";
        }

        /// <summary>
        /// チャートを更新する.
        /// </summary>
        private void InvalidateChart()
        {
            // チャートを更新
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Queued with BeginInvoke so the redraw runs on the UI dispatcher after the
                // current property change has finished.
                this._chart.Invalidate();
            }));
        }
    }
}
