/*
 * Draws bubble series as symbols of the line plotter whose size follows value array 2 of each
 * series. AdjustLimits finds the smallest and largest valid size across bubble series, then widens
 * the axis range so a bubble of the largest pixel size fits at the plot edge. The GetSymbolSize
 * override maps each size value onto the BubbleMinSize to BubbleMaxSize pixel range. When the
 * chart's own type is not Bubble, PlotSeries computes the size range from the single series and
 * clears it afterwards.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace C1.Chart.Plotters
{
    internal class BubblePlotter : LinePlotter
    {
        private double _minSize, _maxSize;
        private double _minValue, _maxValue;
        /// <summary>
        /// Default pixel sizes, used when the chart options are missing or are not doubles.
        /// </summary>
        private double _MIN_SIZE = 5, _MAX_SIZE = 30;

        public BubblePlotter(IChart chart, DataInfo dataInfo) : base(chart, dataInfo)
        {
            Flags = PlotterFlags.Symbols;
        }

        public override _Rect AdjustLimits(_Rect plotRect)
        {
            var opt = Chart.GetOption("BubbleMinSize");
            _minSize = opt is double ? (double)opt : _MIN_SIZE;
            opt = Chart.GetOption("BubbleMaxSize");
            _maxSize = opt is double ? (double)opt : _MAX_SIZE;
            var sers = Chart.Series;
            var n = sers.Count;
            var sz_min = double.NaN;
            var sz_max = double.NaN;
            for (int i = 0; i < n; i++)
            {
                var ser = sers[i];
                // Includes series with no chart type of their own as well as those set to Bubble.
                if (!ser.ChartType.HasValue || ser.ChartType.Value == ChartType.Bubble)
                {
                    var szs = ser.GetValues(2);
                    if (szs == null) continue;
                    var len = szs.Length;
                    for (int j = 0; j < len; j++)
                    {
                        if (!DataUtils.IsValid(szs[j])) continue;
                        if (double.IsNaN(sz_min) || szs[j] < sz_min) sz_min = szs[j];
                        if (double.IsNaN(sz_max) || szs[j] > sz_max) sz_max = szs[j];
                    }
                }
            }
            _minValue = sz_min;
            _maxValue = sz_max;
            var rc = base.AdjustLimits(plotRect);
            var axX = Chart.AxisX;
            var axY = Chart.AxisY;

            // On a linear axis the range is padded by half a maximum bubble on each side: plot
            // width 330, max size 30 and data width 10 give a scale of 30 px per unit, so left
            // moves by 0.5 and width grows by 1, which leaves 15 px margins.
            if (axX.LogBase <= 0)
            {
                var wdt = plotRect.Width - _maxSize;
                var scaleX = wdt / rc.Width;
                rc.Left -= _maxSize * 0.5 / scaleX;
                rc.Width += _maxSize / scaleX;
            }
            if (axY.LogBase <= 0)
            {
                var hgt = plotRect.Height - _maxSize;
                var scaleY = hgt / rc.Height;
                rc.Top -= _maxSize*0.5/scaleY;
                rc.Height += _maxSize / scaleY;
            }
            return rc;
        }

        public override void Clear()
        {
            base.Clear();
            // NaN bounds make GetSymbolSize return 0 until the range is computed again.
            _minValue = _maxValue = double.NaN;
        }

        public override void PlotSeries(IRenderEngine engine, ISeries series)
        {
            // Computes the size range from this series alone, because AdjustLimits only collects
            // it for Bubble-type series.
            if (_chart.ChartType != ChartType.Bubble)
            //hack: plot custom bubble with other chart type not just with ChartType=Bubble
            {
                var opt = Chart.GetOption("BubbleMinSize");
                _minSize = opt is double ? (double)opt : _MIN_SIZE;
                opt = Chart.GetOption("BubbleMaxSize");
                _maxSize = opt is double ? (double)opt : _MAX_SIZE;

                var sz_min = double.NaN;
                var sz_max = double.NaN;
                var szs = series.GetValues(2);
                if (szs != null)
                {
                    var len = szs.Length;
                    for (int i = 0; i < len; i++)
                    {
                        if (!DataUtils.IsValid(szs[i])) continue;
                        if (double.IsNaN(sz_min) || szs[i] < sz_min) sz_min = szs[i];
                        if (double.IsNaN(sz_max) || szs[i] > sz_max) sz_max = szs[i];
                    }
                }
                _minValue = sz_min;
                _maxValue = sz_max;
            }

            base.PlotSeries(engine, series);

            // Clears the per-series range so the next series does not reuse it.
            if (_chart.ChartType != ChartType.Bubble)
            {
                _minValue = _maxValue = double.NaN;
            }
        }

        protected override double GetSymbolSize(ISeries series, int i)
        {
            double sz = 0;
            var szs = series.GetValues(2);
            if (szs != null && i < szs.Length && !double.IsNaN(_minValue) && !double.IsNaN(_maxValue))
            {
                sz = szs[i];
                if (DataUtils.IsValid(sz))
                {
                    // Square-root scaling keeps bubble area proportional to value: range 10 to 50
                    // and value 20 give √0.25 = 0.5, so the size is 5 + 25 × 0.5 = 17.5 px. Equal
                    // bounds give the maximum size.
                    double relSize = _minValue == _maxValue ? 1 : Math.Sqrt((sz - _minValue) / (_maxValue - _minValue));
                    sz = _minSize + (_maxSize - _minSize)*relSize;
                }
                else
                    sz = double.NaN;
            }
            // Returns 0 when there are no sizes, the index is out of range, or no range is known,
            // and NaN for an invalid size value.
            return sz;
        }
    }
}
