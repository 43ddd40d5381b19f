/*
 * Series that plots a ranged histogram computed from its bound data rather than from the raw
 * points. A BaseHistogramCalculator holds the binning settings and results; the binning properties
 * forward to it, and its PropertyChanged event invalidates the series. GetValues and GetXLabels
 * both rerun Calculate on the raw x and y values before reading the calculator, and a new items
 * source clears the calculator's cache first. When an X binding is set, Calculate also gathers
 * each item's X value as a string for the calculator.
 */
namespace C1.WPF.Chart
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using C1.Chart;
    using System.Runtime;
    using System.Reflection;
    using System.ComponentModel;
    using _Colors = System.Windows.Media.Colors;
    using _Brush = System.Windows.Media.Brush;
    using SysVer = System.Environment;
    using _SysIO = System.IO;
    using System.Windows.Media;

    public class RangedHistogram : Series, ISeries, IStyleProvider, IRangedHistogramSeries, IDistributionSeries
    {
        private BaseHistogramCalculator _calc;

        public RangedHistogram()
            : base()
        {
            _calc = new BaseHistogramCalculator();
            // Any calculator property change, including the binning setters below, triggers a
            // redraw.
            _calc.PropertyChanged += (s, e) => Invalidate();
        }

        public override double[] GetValues(int dim)
        {
            // Dimension 1 holds raw X and dimension 0 raw Y. The returned arrays are the
            // calculator's bins, not the raw data, and any other dimension gives null.
            var xs = base.GetValues(1);
            var ys = base.GetValues(0);
            this.Calculate(xs, ys);

            if (dim == 0)
                return _calc.YVals;
            else if (dim == 1)
                return _calc.XVals;
            else
                return null;
        }

        private void Calculate(double[] xs, double[] ys)
        {
            if (!string.IsNullOrEmpty(this.ActualBindingX))
            {
                List<string> bindingValues = null;

                // bindingValues stays null when there is no items source, so the calculator then
                // gets the same null as in the unbound branch.
                if (this.ActualItemsSource != null && !string.IsNullOrEmpty(this.ActualBindingX))
                {
                    bindingValues = new List<string>();
                    var ie = this.ActualItemsSource as IEnumerable;

                    // Items sources such as a DataTable expose their rows through IListSource
                    // rather than IEnumerable.
                    if (ie == null && this.ActualItemsSource is IListSource)
                        ie = ((IListSource)this.ActualItemsSource).GetList();

                    if (ie != null)
                    {
                        foreach (var item in ie)
                        {
                            object bindingVal = null;
                            var drv = item as DataRowView;

                            if (drv != null)
                            {
                                try
                                {
                                    // A missing column throws; the value is treated as null and
                                    // becomes an empty string.
                                    bindingVal = drv[this.ActualBindingX];
                                }
                                catch
                                {
                                    bindingVal = null;
                                }
                            }
                            else
                            {
                                // Lookup by property name through reflection; an item without that
                                // property contributes an empty string.
                                var pi = item.GetType().GetProperty(this.ActualBindingX);
                                if (pi != null)
                                    bindingVal = pi.GetValue(item, null);
                            }

                            // Converting to double first gives these types the same text as
                            // doubles: decimal 2.50 becomes "2.5" rather than "2.50". Other types
                            // such as long keep their own ToString.
                            if (bindingVal is int || bindingVal is float || bindingVal is decimal)
                                bindingVal = Convert.ToDouble(bindingVal);

                            // One entry per item, in source order, including empty strings for
                            // nulls.
                            bindingValues.Add(bindingVal == null ? "" : bindingVal.ToString());
                        }
                    }
                }

                _calc.Calculate(xs, ys, C1.Chart.ChartType.RangedHistogram, bindingValues);
            }
            else
            {
                _calc.Calculate(xs, ys, C1.Chart.ChartType.RangedHistogram, null);
            }
        }

        protected override void OnItemsSourceChanged()
        {
            // clear cache to force recalculation
            _calc.ClearCache();
            base.OnItemsSourceChanged();
        }

        #region ** IDistributionSeries
        ChartType? ISeries.ChartType
        {
            get
            {
                // The type is fixed; the setter ignores assignments.
                return C1.Chart.ChartType.RangedHistogram;
            }
            set
            {
            }
        }

        string[] IRangedHistogramSeries.GetXLabels()
        {
            // Recalculated here so the labels match the current data even if GetValues has not
            // run.
            Calculate(base.GetValues(1), base.GetValues(0));
            return _calc.XLabels();
        }

        public HistogramBinning BinMode
        {
            get
            {
                return _calc.BinningMode;
            }
            set
            {
                _calc.BinningMode = value;
            }
        }

        public double BinWidth
        {
            get
            {
                return _calc.BinWidth;
            }
            set
            {
                _calc.BinWidth = value;
            }
        }

        public double OverflowBin
        {
            get
            {
                return _calc.OverflowBin;
            }
            set
            {
                _calc.OverflowBin = value;
            }
        }

        public double UnderflowBin
        {
            get
            {
                return _calc.UnderflowBin;
            }
            set
            {
                _calc.UnderflowBin = value;
            }
        }

        public int NumberOfBins
        {
            get
            {
                return _calc.NumberOfBins;
            }
            set
            {
                _calc.NumberOfBins = value;
            }
        }

        public bool ShowOverflowBin
        {
            get
            {
                return _calc.ShowOverflowBin;
            }
            set
            {
                _calc.ShowOverflowBin = value;
            }
        }

        public bool ShowUnderflowBin
        {
            get
            {
                return _calc.ShowUnderflowBin;
            }
            set
            {
                _calc.ShowUnderflowBin = value;
            }
        }

        public bool SortDescending
        {
            get
            {
                return _calc.SortDescending;
            }
            set
            {
                _calc.SortDescending = value;
            }
        }
        #endregion
    }
}
