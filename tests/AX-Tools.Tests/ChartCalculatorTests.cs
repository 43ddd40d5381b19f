/*
 * Unit tests for the chart math: least-squares fits, trend lines, moving averages, histogram
 * binning, box-plot quartiles, waterfall totals, error bars, break-even series and time ranges.
 * Helpers that need a series interface get a Fake proxy, which answers each call from a
 * dictionary. Near compares double arrays to 9 decimal places. Each test builds its own inputs, so
 * the tests can run in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using C1.Chart;
using Xunit;

namespace AX_Tools.Tests
{
    public class ChartCalculatorTests
    {
        // 系列インタフェースの代役: 名前（get_ を除く）で値か関数を返す
        public class Fake : DispatchProxy
        {
            /// <summary>
            /// Set by Of right after the proxy is created and read on every call, so later edits to
            /// the dictionary are seen by the proxy. The BreakEven test relies on this.
            /// </summary>
            private Dictionary<string, object> _values;

            /// <summary>
            /// Create&lt;T, Fake&gt; returns a T whose every member call is routed to Invoke. The
            /// cast goes through object because T has no static relation to Fake.
            /// </summary>
            public static T Of<T>(Dictionary<string, object> values)
            {
                var proxy = Create<T, Fake>();
                ((Fake)(object)proxy)._values = values;
                return proxy;
            }

            protected override object Invoke(MethodInfo method, object[] args)
            {
                // Property getters map to the bare property name. Setters keep their "set_"
                // prefix, so they only match if keyed that way.
                var name = method.Name.StartsWith("get_") ? method.Name.Substring(4) : method.Name;
                // A delegate entry is invoked with the call's own arguments, as for GetValues(dim)
                // in the error-bar test.
                if (_values.TryGetValue(name, out var value))
                    return value is Delegate d ? d.DynamicInvoke(args) : value;
                // Unkeyed members return a zeroed struct for value types, and null for reference
                // types and void.
                return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
            }
        }

        /// <summary>
        /// Lengths must match exactly. Elements must agree to 9 decimal places.
        /// </summary>
        private static void Near(double[] expected, double[] actual)
        {
            Assert.Equal(expected.Length, actual.Length);
            for (int i = 0; i < expected.Length; i++)
                Assert.Equal(expected[i], actual[i], 9);
        }

        [Fact]
        public void LeastSquares_LinearExponentPowerAndPolynomialFits()
        {
            double sd = 0, variance = 0;
            var linear = new double[2];
            // The points lie exactly on y = 1 + 2x, so the coefficients come back as intercept 1
            // and slope 2.
            Assert.True(LeastSquaresMethod.SolveLeastSquares(3, new double[] { 1, 2, 3 }, new double[] { 3, 5, 7 }, 2, linear, FitType.Linear, null, null, ref sd, ref variance, false, false));
            Near(new double[] { 1, 2 }, linear);

            // y = 2e^(0.5x)
            var expo = new double[2];
            double[] ex = { 0, 1, 2 };
            // The exponent fit returns {a, b} of a·e^(bx), and Aproximate evaluates that curve at
            // x = 3.
            LeastSquaresMethod.SolveLeastSquares(3, ex, ex.Select(x => 2 * Math.Exp(0.5 * x)).ToArray(), 2, expo, FitType.Exponent, null, null, ref sd, ref variance, false, false);
            Near(new double[] { 2, 0.5 }, expo);
            Assert.Equal(2 * Math.Exp(1.5), LeastSquaresMethod.Aproximate(FitType.Exponent, expo, 3), 9);

            // y = 3x^2
            var power = new double[2];
            double[] px = { 1, 2, 4 };
            // The power fit returns {a, b} of a·x^b.
            LeastSquaresMethod.SolveLeastSquares(3, px, px.Select(x => 3 * x * x).ToArray(), 2, power, FitType.Power, null, null, ref sd, ref variance, false, false);
            Near(new double[] { 3, 2 }, power);

            // y = 1 + 2x + 3x^2
            var poly = new double[3];
            double[] qx = { 0, 1, 2, 3 };
            // Polynomial coefficients come back in ascending power order.
            LeastSquaresMethod.SolveLeastSquares(4, qx, qx.Select(x => 1 + 2 * x + 3 * x * x).ToArray(), 3, poly, FitType.Polynom, null, null, ref sd, ref variance, false, false);
            Near(new double[] { 1, 2, 3 }, poly);
        }

        [Fact]
        public void LeastSquares_PowerFitRefusesNonPositiveX()
        {
            double sd = 0, variance = 0;
            // The power fit with x = 0 throws a plain Exception whose message is the XNegative
            // resource string.
            var ex = Assert.Throws<Exception>(() => LeastSquaresMethod.SolveLeastSquares(2, new double[] { 0, 1 }, new double[] { 1, 2 }, 2, new double[2], FitType.Power, null, null, ref sd, ref variance, false, false));
            Assert.Equal(C1.WPF.Chart.Resources.C1_WPF_FlexChart.MathUtilsExceptions.XNegative, ex.Message);
            // 7 引数の形は例外を捕まえて false を返す
            Assert.False(LeastSquaresMethod.SolveLeastSquares(2, new double[] { 0, 1 }, new double[] { 1, 2 }, 2, new double[2], FitType.Power, false));
        }

        [Fact]
        public void TrendLine_LinearFitSpansTheData()
        {
            var calc = new TrendLineCalculator { FitType = FitType.Linear };
            Assert.True(calc.Calculate(new double[] { 1, 2, 3 }, new double[] { 3, 5, 7 }));
            // A linear fit still fills a three-slot Coeffs, with the last slot left at 0.
            Near(new double[] { 1, 2, 0 }, calc.Coeffs);
            // The curve is sampled at 199 points from the smallest to the largest x.
            Assert.Equal(199, calc.XVals.Length);
            Assert.Equal(1, calc.XVals.First(), 9);
            Assert.Equal(3, calc.XVals.Last(), 9);
            Assert.Equal(3, calc.YVals.First(), 9);
            Assert.Equal(7, calc.YVals.Last(), 9);
        }

        [Fact]
        public void MovingAverage_SimpleWeightedExponentialTriangular()
        {
            double[] y = { 1, 2, 3, 4, 5 };
            // Period 3 over five values yields three outputs, one per full window.
            var calc = new MovingAverageCalculator { Period = 3 };
            calc.Calculate(null, y);
            Near(new double[] { 2, 3, 4 }, calc.YVals);
            Near(new double[] { 2, 3, 4 }, calc.XVals);

            calc.Type = MovingAverageType.Weighted;
            calc.Calculate(null, y);
            // Weights 1, 2, 3 go from oldest to newest in each window, e.g. (1·1 + 2·2 + 3·3) / 6
            // = 14/6.
            Near(new double[] { 14 / 6.0, 20 / 6.0, 26 / 6.0 }, calc.YVals);

            calc.Type = MovingAverageType.Exponential;
            calc.Calculate(null, y);
            // The expected values match alpha 0.5 seeded with the first value: 1, 1.5, 2.25,
            // 3.125, 4.0625. Only the last three are kept.
            Near(new double[] { 2.25, 3.125, 4.0625 }, calc.YVals);

            calc.Type = MovingAverageType.Triangular;
            calc.Calculate(null, y);
            // The expected values equal period-3 means of the running averages 1, 1.5, 2, 3, 4,
            // e.g. (1.5 + 2 + 3) / 3 = 13/6.
            Near(new double[] { 1.5, 13 / 6.0, 3 }, calc.YVals);
        }

        [Fact]
        public void Histogram_BinsWithEmptyEndsAndCumulative()
        {
            double[] data = { 1, 5, 12, 18, 19, 25 };
            var calc = new HistogramCalculator { BinWidth = 10, CumulativeMode = true };
            // The same array is passed as both x and y.
            calc.Calculate(data, data, ChartType.Histogram);
            // XVals are bin lower edges. [0,10) holds 1 and 5, [10,20) holds 12, 18 and 19, and
            // [20,30) holds 25. An empty bin is added at each end.
            Near(new double[] { -10, 0, 10, 20, 30 }, calc.XVals);
            Near(new double[] { 0, 2, 3, 1, 0 }, calc.YVals);
            Near(new double[] { 0, 2, 5, 6, 6 }, calc.CumulativeValues);

            // 幅の自動: 値がみな同じ（標準偏差 0）でも、幅 1 の 1 つのビンに入る
            var same = new HistogramCalculator();
            same.Calculate(new double[] { 3, 3, 3 }, new double[] { 3, 3, 3 }, ChartType.Histogram);
            // All three values land in the bin starting at 3, with an empty bin on either side.
            Near(new double[] { 2, 3, 4 }, same.XVals);
            Near(new double[] { 0, 3, 0 }, same.YVals);
        }

        [Fact]
        public void BoxData_QuartilesInclusiveExclusiveAndOutlier()
        {
            var data = new List<double> { 10, 3, 1, 8, 2, 9, 4, 7, 5, 6 };
            var inc = new BoxData("a", data, QuartileCalculation.InclusiveMedian, true);
            // Sorted data is 1..10. Inclusive takes position (n−1)/4 = 2.25, giving 3.25.
            // Exclusive takes (n+1)/4 = 2.75, giving 2.75.
            Assert.Equal(new[] { 3.25, 5.5, 7.75 }, new[] { inc.FirstQuartile, inc.Median, inc.ThirdQuartile });
            var exc = new BoxData("a", data, QuartileCalculation.ExclusiveMedian, true);
            Assert.Equal(new[] { 2.75, 5.5, 8.25 }, new[] { exc.FirstQuartile, exc.Median, exc.ThirdQuartile });

            // The NaN is dropped, leaving 11 values, so the exclusive positions 3, 6 and 9 give
            // exactly 3, 6 and 9. The value 100 is reported as an outlier. Max is the largest
            // remaining value, 10, yet Mean still counts 100: 155 / 11.
            var outlier = new BoxData("a", data.Concat(new double[] { 100, double.NaN }).ToList(), QuartileCalculation.ExclusiveMedian, true);
            Assert.Equal(new[] { 3.0, 6, 9 }, new[] { outlier.FirstQuartile, outlier.Median, outlier.ThirdQuartile });
            Assert.Equal(new[] { 100.0 }, outlier.OutlierPoints);
            Assert.Equal(10, outlier.Max);
            Assert.Equal(155 / 11.0, outlier.Mean, 9);
        }

        [Fact]
        public void Waterfall_RunningTotalsWithIntermediateAndTotal()
        {
            // Relative deltas, with one intermediate total after the second item and a grand total
            // at the end.
            var wf = Fake.Of<IWaterfall>(new Dictionary<string, object>
            {
                ["RelativeData"] = true, ["ShowTotal"] = true, ["TotalLabel"] = "Total",
                ["ShowIntermediateTotal"] = true, ["IntermediateTotalPositions"] = new List<int> { 2 }, ["IntermediateTotalLabels"] = "Sub",
            });
            var helper = new WaterfallHelper(wf);
            // Running sums are 10, 7, 12, 14. The subtotal 7 is inserted at index 2 and the total
            // 14 is appended, so index 5 is the grand total, not an intermediate one.
            Assert.Equal(new double[] { 10, 7, 7, 12, 14, 14 }, helper.GetValues(new double[] { 10, -3, 5, 2 }, 0));
            Assert.True(helper.IsIntermediateTotal(2));
            Assert.False(helper.IsIntermediateTotal(5));

            var items = new List<object> { "a", "b", "c", "d" };
            // The list is changed in place, with labels inserted at the same positions as the
            // totals.
            helper.UpdateXItems(items);
            Assert.Equal(new object[] { "a", "b", "Sub", "c", "d", "Total" }, items);
        }

        [Fact]
        public void ErrorBar_FixedPercentageStandardDeviationStandardError()
        {
            // Every bar built here reads the values 2, 4, 6.
            ErrorBarHelper Helper(ErrorAmount amount, double value) => new ErrorBarHelper(Fake.Of<IErrorBar>(new Dictionary<string, object>
            {
                ["ErrorAmount"] = amount, ["ErrorValue"] = value, ["Direction"] = ErrorBarDirection.Both,
                ["GetValues"] = (Func<int, double[]>)(dim => new double[] { 2, 4, 6 }),
            }));

            var fixedBar = Helper(ErrorAmount.FixedValue, 1);
            Assert.Equal(new double[] { 3, 5, 7 }, fixedBar.GetErrorValues(ErrorValueType.Plus));
            Assert.Equal(new double[] { 1, 3, 5 }, fixedBar.GetErrorValues(ErrorValueType.Minus));
            // The rectangle spans from the lowest minus bound (1) to the highest plus bound (7),
            // so Top is 1 and Height is 6.
            var rect = fixedBar.GetDataRect(new _Rect(0, 0, 3, 0)).Value;
            Assert.Equal(new[] { 1.0, 6 }, new[] { rect.Top, rect.Height });

            Near(new double[] { 2.2, 4.4, 6.6 }, Helper(ErrorAmount.Percentage, 0.1).GetErrorValues(ErrorValueType.Plus));
            // Mean 4 and sample deviation √(8/2) = 2 put every minus bound at 4 − 2 = 2.
            Assert.Equal(new double[] { 2, 2, 2 }, Helper(ErrorAmount.StandardDeviation, 0).GetErrorValues(ErrorValueType.Minus));
            var se = 2 / Math.Sqrt(3);
            // Standard error is the sample deviation over √n, 2/√3, added to each value.
            Near(new[] { 2 + se, 4 + se, 6 + se }, Helper(ErrorAmount.StandardError, 0).GetErrorValues(ErrorValueType.Plus));
        }

        [Fact]
        public void BreakEven_RevenueUpToThirtyPercentPastTheBreakEvenPoint()
        {
            var values = new Dictionary<string, object> { ["SalesPrice"] = 10.0, ["VariableCost"] = 6.0, ["FixedCost"] = 400.0, ["Name"] = "Profit, Loss" };
            var helper = new BreakEvenHelper(Fake.Of<IBreakEven>(values));
            // 損益分岐点 400 / (10 - 6) = 100 個、その 1.3 倍を 10 等分
            Assert.Equal(Enumerable.Range(0, 10).Select(i => i * 13.0), helper.GetValues(1));
            // Break-even is 400 / (10 − 6) = 100 units, and the x steps are 13 units. Dimension 0
            // gives revenue at price 10, i.e. 0, 130, …, 1170.
            Assert.Equal(Enumerable.Range(0, 10).Select(i => i * 130.0), helper.GetValues(0));
            // Name is split at the comma and trimmed, and index 1 is the loss series.
            Assert.Equal("Loss", helper.GetLegendItemName(1));

            // With no margin there is no break-even point, so no series is produced. The change is
            // seen because the Fake reads the dictionary live.
            values["VariableCost"] = 10.0;
            Assert.Null(helper.GetValues(0));
        }

        [Fact]
        public void TimeRange_KeepsDatesAsOleDays()
        {
            // Min and Max hold OLE Automation day numbers, so noon adds 0.5 to the day.
            var range = new TimeRange("t", new DateTime(2020, 1, 1), new DateTime(2020, 1, 2, 12, 0, 0));
            Assert.Equal(43831, range.Min);
            Assert.Equal(43832.5, range.Max);
            // Setting Max as a day number is reflected back in TimeMax as a DateTime.
            range.Max = 43833;
            Assert.Equal(new DateTime(2020, 1, 3), range.TimeMax);
        }
    }
}
