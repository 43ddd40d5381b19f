/*
 * Turns raw x/y series into histogram bins for charting. Calculate first drops positions holding
 * NaN, then takes one of two paths. The classic path counts x values into equal-width numeric
 * ranges in CalculateClassicHistogram, which hands the sorted ranges to ProcessDistributionValues.
 * The category path, CalculateExcelHistogram, builds labelled bins from y values, or sums y values
 * per name. XVals, YVals and CumulativeValues stay cached until ClearCache empties them, and every
 * setting property calls ClearCache and raises PropertyChanged when its value changes, so the next
 * Calculate recomputes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace C1.Chart
{
    internal class BaseHistogramCalculator : INotifyPropertyChanged
    {
        private double[] _xvals = null;
        private double[] _yvals = null;
        private string[] _xLabels = null;
        private bool _showOverflowBin;
        private bool _showUnderflowBin;
        /// <summary>
        /// NaN means the bound is computed from the data (mean plus three standard deviations) the
        /// first time an overflow bin is needed, and the computed value is then kept.
        /// </summary>
        private double _overflowBin = double.NaN;
        /// <summary>
        /// NaN means the bound is computed as mean minus three standard deviations when first
        /// needed, and the computed value is then kept.
        /// </summary>
        private double _underflowBin = double.NaN;
        private int _numberOfBins;
        private HistogramBinning _mode = HistogramBinning.Automatic;
        /// <summary>
        /// NaN means no width has been chosen yet; the classic histogram and BinWidth mode fill it
        /// with an automatic width and keep it.
        /// </summary>
        private double _binWidth = double.NaN;
        private bool _sortDescending = false;
        private bool _cumulativeMode = false;
        /// <summary>
        /// The names list reference last used by the category path; passing a different reference
        /// forces a recompute even when results are cached.
        /// </summary>
        private List<string> _cachedNames = null;
        /// <summary>
        /// Bin labels format their bounds with this pattern, which shows whole numbers only, so 1.4
        /// appears as 1.
        /// </summary>
        private const string NumberFormat = "0";
        /// <summary>
        /// Running totals of YVals, filled only by the classic path when CumulativeMode is on.
        /// </summary>
        protected Double[] _cumulaiveVals;

        // computes histogram of distribution of values of source property of data collection.
        public BaseHistogramCalculator()
        {
        }

        public bool SortDescending
        {
            get { return _sortDescending; }
            set
            {
                if (_sortDescending != value)
                {
                    _sortDescending = value;
                    ClearCache();
                    OnPropertyChanged("SortDescending");
                }
            }
        }

        public double[] CumulativeValues
        {
            get { return _cumulaiveVals; }

        }
        public bool CumulativeMode
        {
            get { return _cumulativeMode; }
            set
            {
                if (_cumulativeMode != value)
                {
                    _cumulativeMode = value;
                    ClearCache();
                    OnPropertyChanged("CalculationMode");
                }
            }
        }

        public HistogramBinning BinningMode
        {
            get { return _mode; }
            set
            {
                if (_mode != value)
                {
                    _mode = value;
                    ClearCache();
                    OnPropertyChanged("BinningMode");
                }
            }
        }

        public double BinWidth
        {
            get { return _binWidth; }
            set
            {
                // Zero, negative and NaN widths are ignored, since NaN > 0 is false.
                if (_binWidth != value && value > 0)
                {
                    _binWidth = value;
                    ClearCache();
                    OnPropertyChanged("BinWidth");
                }
            }
        }

        public double OverflowBin
        {
            get { return _overflowBin; }
            set
            {
                // Assigning NaN returns the bound to automatic computation on the next category
                // calculation.
                if (_overflowBin != value)
                {
                    _overflowBin = value;
                    ClearCache();
                    OnPropertyChanged("OverflowBin");
                }
            }
        }

        public double UnderflowBin
        {
            get { return _underflowBin; }
            set
            {
                if (_underflowBin != value)
                {
                    _underflowBin = value;
                    ClearCache();
                    OnPropertyChanged("UnderflowBin");
                }
            }
        }

        public int NumberOfBins
        {
            get { return _numberOfBins; }
            set
            {
                // Counts of zero or below are ignored.
                if (_numberOfBins != value && value > 0)
                {
                    _numberOfBins = value;
                    ClearCache();
                    OnPropertyChanged("NumberOfBins");
                }
            }
        }

        public bool ShowOverflowBin
        {
            get { return _showOverflowBin; }
            set
            {
                if (_showOverflowBin != value)
                {
                    _showOverflowBin = value;
                    ClearCache();
                    OnPropertyChanged("ShowOverflowBin");
                }
            }
        }

        public bool ShowUnderflowBin
        {
            get { return _showUnderflowBin; }
            set
            {
                if (_showUnderflowBin != value)
                {
                    _showUnderflowBin = value;
                    ClearCache();
                    OnPropertyChanged("ShowUnderflowBin");
                }
            }
        }

        public Double[] XVals
        {
            get { return _xvals; }
        }
        public String[] XLabels()
        {
            return _xLabels;
        }

        public Double[] YVals
        {
            get { return _yvals; }
        }


        /// <summary>
        /// Resets only the computed series; settings and any automatically stored bin width or
        /// bounds stay as they are.
        /// </summary>
        public void ClearCache()
        {
            _xvals = null;
            _yvals = null;
            _cumulaiveVals = null;
        }

        //Excel's Histogram Chart Calculate Rules :
        //https://dc-services.microsoft.com/content/dam/microsoftdocs/office/support/high-level-content-files/HA102809765.docx?manual=1
        private double STDEV(double[] values)
        {
            //calculate average of values
            double avg = values.Average();

            // Sample standard deviation, dividing by n - 1: for [2, 4, 6] the mean is 4, the
            // squares sum to 8, 8 / 2 = 4, and the result is 2. A single value divides zero by
            // zero and gives NaN.
            double stdev = Math.Sqrt(values.Sum(v => ((v - avg) * (v - avg))) / (values.Length - 1));

            return stdev;
        }

        private double AutoUnderflowValue(double[] values)
        {
            //calculate average of values
            double avg = values.Average();
            double stdev = STDEV(values);

            // Example: a mean of 50 and a standard deviation of 10 give an underflow bound of 20;
            // AutoOverflowValue gives 80 for the same data.
            double underflow = (avg - stdev * 3);

            return underflow;
        }

        private double AutoOverflowValue(double[] values)
        {
            //calculate average of values
            double avg = values.Average();
            double stdev = STDEV(values);

            double overflow = (avg + stdev * 3);
            return overflow;
        }

        private double AutoBinWidth(double[] values)
        {
            double stdev = STDEV(values);

            // The width is 3.5 standard deviations divided by the cube root of the count; 8 values
            // with a standard deviation of 2 give 3.5 * 2 / 2 = 3.5.
            double binWidth = 3.5 * stdev / Math.Pow(values.Length, 1.0f / 3.0f);

            // A NaN or zero spread, from a single value or from all values equal, falls back to a
            // width of 1.
            return binWidth > 0 ? binWidth : 1;
        }

        //remove isNaN items;
        public void Calculate(Double[] xvals, Double[] yvals, ChartType? type, List<string> names = null)
        {
            // With no x series, positions 0, 1, 2 and so on are used as x.
            if (xvals == null && yvals != null)
            {
                int len = yvals.Length;
                xvals = new double[len];
                for (int i = 0; i < len; i++)
                    xvals[i] = i;
            }
            if (xvals != null && yvals != null)
            {
                // drop NaN items by position, so that x, y and names stay paired
                int count = Math.Max(xvals.Length, yvals.Length);
                // Example: x [1, NaN, 3] and y [5, 6, 7] keep indices [0, 2], giving x [1, 3] and
                // y [5, 7]. Past the end of the shorter array, only the longer one is checked.
                var keep = Enumerable.Range(0, count)
                    .Where(i => (i >= xvals.Length || !double.IsNaN(xvals[i])) && (i >= yvals.Length || !double.IsNaN(yvals[i])))
                    .ToArray();
                xvals = keep.Where(i => i < xvals.Length).Select(i => xvals[i]).ToArray();
                yvals = keep.Where(i => i < yvals.Length).Select(i => yvals[i]).ToArray();
                // Names are rebuilt only when something was dropped. Otherwise the caller's list
                // passes on unchanged, so its reference can still match the cached one in
                // CalculateExcelHistogram.
                if (names != null && keep.Length < count)
                {
                    names = keep.Where(i => i < names.Count).Select(i => names[i]).ToList();
                }
                // A null type is treated as the classic numeric histogram.
                if (type == null || RenderUtils.IsHistogram(type))
                {
                    CalculateClassicHistogram(xvals, yvals);
                    // Running sum of bin counts, e.g. counts [2, 3, 1] give [2, 5, 6]; skipped
                    // when a cached cumulative array already exists.
                    if(_cumulativeMode && _cumulaiveVals == null && YVals != null && YVals.Length > 0)
                    {
                        _cumulaiveVals = new double[YVals.Length];
                        _cumulaiveVals[0] = YVals[0];
                        for (int i = 1; i < YVals.Length; i++)
                        {
                            _cumulaiveVals[i] = YVals[i] + _cumulaiveVals[i - 1];
                        }
                    }
                }
                else
                {
                    CalculateExcelHistogram(xvals, yvals, names);
                }
            }
        }

        internal void CalculateClassicHistogram(double[] xvals, double[] yvals)
        {
            // Cached results are reused until ClearCache runs; the incoming data is not compared.
            if (_xvals != null && _yvals != null)
                return;

            // Only the first size x values are counted, and y values are used only for their
            // length.
            var size = Math.Min(xvals.Length, yvals.Length);
            if (size == 0)
            {
                return;
            }
            var min = xvals.Min();

            if (double.IsNaN(_binWidth) || _binWidth <= 0)
            {
                // The automatic width is stored, so later calculations keep it until BinWidth is
                // assigned.
                _binWidth = AutoBinWidth(xvals);
            }

            var itemsWithRanges = new Dictionary<double, double>();
            // Aligns bins to multiples of the width: with a min of 3 and a width of 2, bins start
            // at 2.
            double startRangeValue = Math.Floor(min / _binWidth) * _binWidth;
            for (var i = 0; i < size; i++)
            {
                // Each value falls into the bin whose start is at or below it: with a start of 2
                // and a width of 2, x = 5 gives floor(1.5) = 1 and a bin start of 4. Rounding the
                // quotient to 14 decimals keeps a value whose quotient lands a hair below a whole
                // number from slipping into the lower bin. Rounding the start lets equal bins
                // share one dictionary key.
                double rangeStart = startRangeValue + Math.Floor(Math.Round((xvals[i] - startRangeValue) / _binWidth, 14)) * _binWidth;
                rangeStart = Math.Round(rangeStart, 14);
                if (!itemsWithRanges.ContainsKey(rangeStart))
                {
                    itemsWithRanges.Add(rangeStart, 0);
                }
                itemsWithRanges[rangeStart]++;
            }

            // Bins that no value falls into are never added, so gaps in the data leave gaps in
            // XVals.
            var listData = itemsWithRanges.OrderBy(p => p.Key);

            ProcessDistributionValues(ref _xvals, ref _yvals, listData);
        }

        /// <summary>
        /// Copies the ordered ranges into parallel arrays, with the bin start as x and the count as
        /// y; subclasses may override this to reshape the series.
        /// </summary>
        protected virtual void ProcessDistributionValues(ref Double[] xValues, ref Double[] yValues, IOrderedEnumerable<KeyValuePair<double, double>> distributionValues)
        {
            int size = distributionValues.Count();
            xValues = new Double[size];
            yValues = new Double[size];
            for(int i = 0; i < size; i++)
            {
                var itemData = distributionValues.ElementAt(i);
                xValues[i] = itemData.Key;
                yValues[i] = itemData.Value;
            }
        }

        //Excel Calulate Rule : https://support.office.com/en-us/article/create-a-histogram-in-excel-c9156b04-d679-4c15-9bbd-705462894618
        private void CalculateExcelHistogram(Double[] xvals, Double[] yvals, List<string> names = null)
        {
            // Cached results are reused only when the same names list reference is passed again.
            if (_xvals != null && _yvals != null && names == _cachedNames)
                return;
            _cachedNames = names;

            Dictionary<string, double> itemsCountMap = new Dictionary<string, double>();
            if (names != null)
            {
                if (names.Count > 0)
                {
                    List<KeyValuePair<string, double>> dataMap = new List<KeyValuePair<string, double>>();
                    // Pairs each y value with the name at the same index, so names must have at
                    // least as many items as yvals.
                    for (int i = 0; i < yvals.Length; i++)
                    {
                        dataMap.Add(new KeyValuePair<string, double>(names.ElementAt(i), yvals[i]));
                    }

                    // Duplicate names become one category whose height is the sum of their y
                    // values, e.g. A:2, B:1, A:3 gives A = 5 and B = 1.
                    var records = dataMap.GroupBy(p => p.Key)
                        .Select(g => new { Sum = g.Sum(p=>p.Value), Name = g.Key });
                    foreach (var r in records)
                    {
                        itemsCountMap.Add(r.Name, r.Sum);
                    }
                }
            }
            else
            { 
                List<double> overflowItemsCollection = new List<double>();
                List<double> underflowItemsCollection = new List<double>();
                var toProcessValues = yvals;

                if (yvals.Length == 0)
                    return;

                var min = yvals.Min();
                var max = yvals.Max();

                int extraBinsCount = 0;
                if (_showOverflowBin)
                {
                    if (double.IsNaN(_overflowBin))
                    {
                        _overflowBin = AutoOverflowValue(yvals);
                    }

                    // Values strictly above the bound go to the overflow bin; when any do, the
                    // regular bins stop at the bound and one extra bin is counted.
                    overflowItemsCollection = toProcessValues.Where(v => v > _overflowBin).ToList();
                    toProcessValues = toProcessValues.Where(v => v <= _overflowBin).ToArray();
                    if (overflowItemsCollection.Count > 0)
                    {
                        max = _overflowBin;
                        extraBinsCount++;
                    }
                }

                if (_showUnderflowBin)
                {
                    if (double.IsNaN(_underflowBin))
                    {
                        _underflowBin = AutoUnderflowValue(yvals);
                    }

                    // Values at or below the bound go to the underflow bin, chosen from what the
                    // overflow step left.
                    underflowItemsCollection = toProcessValues.Where(v => v <= _underflowBin).ToList();
                    toProcessValues = toProcessValues.Where(v => v > _underflowBin).ToArray();
                    if (underflowItemsCollection.Count > 0)
                    {
                        min = _underflowBin;
                        extraBinsCount++;
                    }
                }

                if (_mode == HistogramBinning.Automatic)
                {
                    _binWidth = AutoBinWidth(yvals);
                    // Example: a min of 0, a max of 10 and a width of 3 give ceil(3.33) = 4
                    // regular bins, plus any overflow or underflow bin.
                    _numberOfBins = (int)Math.Ceiling((max - min) / _binWidth) + extraBinsCount;
                }
                else if (_mode == HistogramBinning.NumberOfBins)
                {
                    // Overflow and underflow bins come out of the requested count; if they use it
                    // all, the width becomes NaN and no regular bins are produced.
                    int actualNumberOfBins = _numberOfBins - extraBinsCount;
                    _binWidth = actualNumberOfBins > 0 ? ((max - min) / (actualNumberOfBins)) : double.NaN;
                }
                else if (_mode == HistogramBinning.BinWidth)
                {
                    if (double.IsNaN(_binWidth) || _binWidth <= 0)
                    {
                        _binWidth = AutoBinWidth(yvals);
                    }
                    _numberOfBins = (int)Math.Ceiling((max - min) / _binWidth) + extraBinsCount;
                }

                if (_showUnderflowBin && underflowItemsCollection.Count > 0)
                {
                    // The label uses the underflow bound, which min now holds.
                    itemsCountMap.Add(string.Format("≤ {0}", min.ToString(NumberFormat)), underflowItemsCollection.Count);
                }

                //add bin
                if (!double.IsNaN(_binWidth))
                {
                    double rangeMin = 0;
                    // Example: a min of 0, a max of 10 and a width of 4 give ranges 0-4, 4-8 and
                    // 8-12; when an overflow bin holds items, the last range is clipped to 8-10.
                    for (rangeMin = min; rangeMin < max; rangeMin += _binWidth)
                    {
                        double rangeMax = rangeMin + _binWidth;
                        if (rangeMax > max && _showOverflowBin && overflowItemsCollection.Count > 0)
                        {
                            rangeMax = max;
                        }

                        // Only the very first entry is closed at both ends, so the minimum value
                        // is counted. Later bins exclude their lower edge so a value on a shared
                        // edge is counted once. After an underflow bin, the first regular bin is
                        // half-open, since the underflow bin already holds values at its bound.
                        if (itemsCountMap.Count == 0)
                        {
                            itemsCountMap.Add(string.Format("[{0}-{1}]", rangeMin.ToString(NumberFormat), (rangeMax).ToString(NumberFormat)),
                            toProcessValues.Count(d => d <= rangeMax && d >= rangeMin));
                        }
                        else
                        {
                            string rk = string.Format("({0}-{1}]", rangeMin.ToString(NumberFormat), rangeMax.ToString(NumberFormat));
                            if(!itemsCountMap.ContainsKey(rk))
                                itemsCountMap.Add(rk, toProcessValues.Count(d => d <= rangeMax && d > rangeMin));
                        }
                    }
                }

                // The overflow bin is appended only while there are fewer entries than
                // _numberOfBins.
                if (_showOverflowBin && overflowItemsCollection.Count > 0 && itemsCountMap.Count < _numberOfBins)
                {
                    itemsCountMap.Add(string.Format("> {0}", max.ToString(NumberFormat)), overflowItemsCollection.Count);
                }
            }

            if (itemsCountMap.Count > 0)
            {
                // With SortDescending, categories are ordered by height, largest first.
                var sortedItemsCollection = _sortDescending ? itemsCountMap.OrderByDescending(p => p.Value).ToList() : itemsCountMap.ToList();
                _yvals = sortedItemsCollection.Select(p => p.Value).ToArray();

                // X positions are simply 0 to n - 1; XLabels carries each bin's text.
                _xvals = new double[_yvals.Length];
                for (int i = 0; i < _xvals.Length; i++)
                {
                    _xvals[i] = (i);
                }

                _xLabels = sortedItemsCollection.Select(p => p.Key).ToArray();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name when any handler is attached.
        /// </summary>
        internal void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
