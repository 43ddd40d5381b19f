/*
 * Builds the summary statistics of one category for a box-and-whisker series. The constructor does
 * all the work at once. It drops invalid values, sorts the rest and takes quartiles with one of
 * two interpolation schemes. It then splits the points at the 1.5×IQR fences into inner points and
 * outliers, and fills in the mean and the whisker ends. Values packs the results into a nine-slot
 * array whose length matches ValueCount.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace C1.Chart
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal class BoxData
    {
        #region fields

        private QuartileCalculation _quartileCalculation;
        
        /// <summary>
        /// Length of the array returned by Values; the two must change together.
        /// </summary>
        public const int ValueCount = 9;

        #endregion

        #region properties

        /// <summary>
        /// Lower whisker end: the smallest non-outlier value. It is 0 when there are no inner
        /// points, because it comes from FirstOrDefault.
        /// </summary>
        public double Min
        {
            get;
            set;
        }

        public double Max
        {
            get;
            set;
        }

        public double Mean
        {
            get;
            set;
        }

        public double FirstQuartile
        {
            get;
            set;
        }

        public double ThirdQuartile
        {
            get;
            set;
        }

        public double Median
        {
            get;
            set;
        }

        /// <summary>
        /// Inner points and outliers stay in ascending order because they are filled from the
        /// already sorted Data.
        /// </summary>
        public List<double> InnerPoints
        {
            get;
            set;
        }

        public List<double> OutlierPoints
        {
            get;
            set;
        }

        public object Categroy
        {
            get;
            set;
        }

        public List<double> Data
        {
            get;
            set;
        }

        /// <summary>
        /// ValMin and ValMax span all valid data, outliers included, and are NaN when no valid
        /// value remains.
        /// </summary>
        public double ValMin
        {
            get;
            set;
        }

        public double ValMax
        {
            get;
            set;
        }

        #endregion

        #region constructor

        /// <summary>
        /// Input order does not matter: the valid values are copied into a new list and sorted
        /// before any quartile is taken.
        /// </summary>
        public BoxData(object category, List<double> data, QuartileCalculation calculation, bool showOutliers)
        {
            // Warning : This function assume the data is NOT sorted by default.

            Categroy = category;
            _quartileCalculation = calculation;
            InnerPoints = new List<double>();
            OutlierPoints = new List<double>();

            // remove inf and NaN
            Data = data.Where(i => DataUtils.IsValid(i)).ToList();

            // sort the data
            Data.Sort();

            if (Data.Count > 0)
            {
                ValMin = Data.First();
                ValMax = Data.Last();
            }
            else
            {
                ValMin = double.NaN;
                ValMax = double.NaN;
            }

            // With too few values the quartiles are NaN: fewer than 2 values for the inclusive
            // scheme, fewer than 3 for the exclusive one.
            if (calculation == QuartileCalculation.ExclusiveMedian)
            {
                FirstQuartile = QuartileEXC(Data, 0.25);
                Median = QuartileEXC(Data, 0.5);
                ThirdQuartile = QuartileEXC(Data, 0.75);
            }
            else
            {
                FirstQuartile = QuartileINC(Data, 0.25);
                Median = QuartileINC(Data, 0.5);
                ThirdQuartile = QuartileINC(Data, 0.75);
            }

            var iqr = Math.Abs(FirstQuartile - ThirdQuartile); // interquartile range

            // Example: Q1 = 2 and Q3 = 4 give iqr = 2 and fences -1 and 7, so a value of 8 goes to
            // OutlierPoints. A value equal to a fence stays inner.
            var min = FirstQuartile - 1.5 * iqr; // minimum fence
            var max = ThirdQuartile + 1.5 * iqr; // maximum fence
            foreach (var d in Data)
            {
                if (d < min || d > max)
                {
                    OutlierPoints.Add(d);
                }
                else
                {
                    InnerPoints.Add(d);
                }
            }

            Min = InnerPoints.FirstOrDefault();
            Max = InnerPoints.LastOrDefault();
            Mean = Data.Count > 0 ? Data.Average() : double.NaN;
        }
        
        #endregion

        #region quartiles

        /// <summary>
        /// Linear interpolation at the 1-based rank (n-1)·percent+1. Example: data {1,2,3,4} at
        /// 0.25 gives p = 1.75 and pi = 1, so the result is 1 + (2-1)·0.75 = 1.75. Expects sorted
        /// data and percent below 1, so that data[pi] stays in range.
        /// </summary>
        private double QuartileINC(IList<double> data, double percent)
        {
            var n = data.Count;
            // Check examples in https://support.microsoft.com/en-us/office/quartile-inc-function-1bbacc80-5075-42f1-aed6-47d735c4819d
            if (n < 2) return double.NaN;
            double p = (n - 1) * percent + 1; // 1-based
            int pi = (int)Math.Floor(p); // integer part
            double pf = data[pi - 1];
            double pr = p - pi; // remainder part
            return pf + (data[pi] - pf) * pr;
        }

        /// <summary>
        /// Interpolates at the rank (n+1)·percent. Example: data {1,2,3,4} at 0.25 gives p = 1.25,
        /// so the result is 1 + (2-1)·0.25 = 1.25.
        /// </summary>
        private double QuartileEXC(IList<double> data, double percent)
        {
            var n = data.Count;
            // Check examples in https://support.microsoft.com/en-us/office/quartile-exc-function-5a355b7a-840b-4a01-b0f1-f538c2984de3
            if (n < 3) return double.NaN;
            // When n+1 is a multiple of 4, every quartile rank is a whole number, so the element
            // is read directly. For n = 7 at 0.25 the rank is 2, so data[1] is returned.
            if ((n + 1) % 4 == 0)
            {
                return data[(int)((n + 1) * percent) - 1];
            }
            else
            {
                double p = (n + 1) * percent; // 1-based
                int pi = (int)Math.Floor(p); // integer part
                double pf = data[pi - 1];
                double pr = p - pi;  // remainder part
                return pf + (data[pi] - pf) * pr;
            }
        }
        #endregion

        /// <summary>
        /// ValMin and ValMax are not part of this check.
        /// </summary>
        public bool IsValid()
        {
            return DataUtils.IsValid(Min)
                && DataUtils.IsValid(Max)
                && DataUtils.IsValid(FirstQuartile)
                && DataUtils.IsValid(ThirdQuartile)
                && DataUtils.IsValid(Median)
                && DataUtils.IsValid(Mean);
        }

        /// <summary>
        /// Slot 0 is always NaN and the rest follow in the order shown. A new array is allocated on
        /// each read.
        /// </summary>
        public double[] Values
        {
            get
            {
                return new double[]
                {
                    double.NaN,
                    Min,
                    Max,
                    FirstQuartile,
                    ThirdQuartile,
                    Mean,
                    Median,
                    ValMin,
                    ValMax
                };
            }
        }
    }
}
