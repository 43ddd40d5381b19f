/*
 * Draws a break-even chart for one series from its sales price, variable cost and fixed cost, and
 * supplies the nine legend entries that go with it. GetValues builds ten evenly spaced samples of
 * units or revenue. Render derives the break-even point from the same inputs, clips to the plot
 * rectangle and draws three filled triangles and several lines, each only when its named style is
 * present. The legend methods share one index order, 0 to 8, and map to the same named styles that
 * Render uses; the first three are areas.
 */
using C1.Util;
using System;
using System.Text;
using System.Windows;

namespace C1.Chart
{
    internal class BreakEvenHelper
    {
        IBreakEven _series;

        /// <summary>
        /// Initializes a new instance of the <see cref="BreakEvenHelper"/> class.
        /// </summary>
        public BreakEvenHelper(IBreakEven series)
        {
            _series = series;
        }

        /// <summary>
        /// Nine comma-separated names, in the same order as legend indices 0 to 8 in
        /// GetLegendItemStyle.
        /// </summary>
        public static string SeriesName = "Profit Area,Loss Area,Safety Margin,Sales Revenue,Total Cost,Fixed Cost,Variable Cost,Marginal Profit,Break Even";
        public static int ProfitAreaColor = unchecked((int)0xFF008000);
        public static int LossAreaColor = unchecked((int)0x80FF0000);
        public static int SafetyMarginColor = unchecked((int)0xFF90EE90);
        public static int SalesRevenueColor = unchecked((int)0xFF00008B);
        public static int TotalCostColor = unchecked((int)0xFFFF0000);
        public static int FixedCostColor = unchecked((int)0xFF808080);
        public static int VariableCostColor = unchecked((int)0xFFA9A9A9);
        public static int MarginalProfitColor = unchecked((int)0xFF006400);
        public static int BreakEvenColor = unchecked((int)0xFFB0C4DE);

        public double[] GetValues(int dim)
        {
            double contributionMargin = _series.SalesPrice - _series.VariableCost; //Per Unit Contribution Margin
            // A margin of zero or less means revenue never overtakes cost, so there is no
            // break-even point; null is returned and Render then draws nothing.
            if (contributionMargin <= 0)
                return null;
            // FixedCost divided by the per-unit margin is the unit count at which revenue equals
            // fixed plus variable cost. For example, price 10, variable cost 6 and fixed cost 400
            // give margin 4 and 100 units.
            double variance = _series.FixedCost / contributionMargin;
            // The span is 1.3 times that count, and because i runs 0 to 9 the last sample is 0.9 ×
            // 1.3 = 1.17 times it: units 0, 13, …, 117 and revenue 0, 130, …, 1170.
            double interval = variance * 1.3;
            double[] values = new double[10];
            // Any dim other than 0 or 1 leaves all ten values at zero.
            for (int i = 0; i < 10; i++)
            {
                if (dim == 0)
                    values[i] = i * interval / 10 * _series.SalesPrice;  //Sales Revenue
                else if (dim == 1)
                    values[i] = i * interval / 10; //Unit Sold
            }
            return values;
        }


        /// <summary>
        /// Each element is drawn only when its named style exists, and the three areas also need a
        /// Fill. Lines take their stroke and thickness from _setStyle.
        /// </summary>
        public void Render(IRenderEngine eng)
        {
            IChart chart = _series.Chart;

            // get plot rectangle in screen coordinates
            _Rect rc = chart.GetPlotRect();

            // get the axes for this chart
            IAxis ax = chart.AxisX;
            IAxis ay = chart.AxisY;

            double[] valuesUnits = GetValues(1);
            double[] valuesRevenue = GetValues(0);
            // Returning before SetClipRect leaves the engine's clip untouched when there is no
            // break-even point.
            if (valuesUnits == null || valuesRevenue == null)
                return;
            double contributionMargin = _series.SalesPrice - _series.VariableCost; //Per Unit Contribution Margin
            double variance = _series.FixedCost / contributionMargin;
            // This equals FixedCost plus VariableCost times the last unit sample, the total cost
            // at the right edge; with the example, 400 + 1170 − 4 × 117 = 1102.
            double totalCost = _series.FixedCost + valuesRevenue[valuesRevenue.Length - 1] - contributionMargin * valuesUnits[valuesUnits.Length - 1];

            // clip drawing to plot area
            eng.SetClipRect(rc);
            _Style style;

            // Profit Area
            style = ((IStyleProvider)_series).GetStyle(null);
            // Profit triangle between the revenue and total-cost lines, running from the
            // break-even point to the last unit sample.
            if (style != null &&
                    style.Fill != null)
            {
                eng.SetFill(style.Fill);
                eng.DrawPolygon(
                    new double[] { ax.Convert(valuesUnits[valuesUnits.Length - 1]), ax.Convert(variance), ax.Convert(valuesUnits[valuesUnits.Length - 1]) },
                    new double[] { ay.Convert(valuesRevenue[valuesRevenue.Length - 1]), ay.Convert(variance * _series.SalesPrice), ay.Convert(totalCost) });
                eng.SetFill(null);
            }
            // Loss Area
            style = ((IStyleProvider)_series).GetStyle("AltStyle");
            if (style != null &&
                    style.Fill != null)
            {
                eng.SetFill(style.Fill);
                // Loss triangle from zero units (valuesUnits[0] is 0) at levels 0 and FixedCost to
                // the break-even point.
                eng.DrawPolygon(
                    new double[] { ax.Convert(valuesUnits[0]), ax.Convert(variance), ax.Convert(valuesUnits[0]) },
                    new double[] { ay.Convert(0), ay.Convert(variance * _series.SalesPrice), ay.Convert(_series.FixedCost) });
                eng.SetFill(null);
            }
            // Safety Margin
            _Style marginArea = ((IStyleProvider)_series).GetStyle("SafetyMargin");
            if (marginArea != null && marginArea.Fill != null)
            {
                eng.SetFill(marginArea.Fill);
                // Safety-margin triangle between the marginal-profit line and the fixed-cost level
                // beyond break-even. The two meet at the break-even point because variance ×
                // margin equals FixedCost.
                eng.DrawPolygon(
                    new double[] { ax.Convert(valuesUnits[valuesUnits.Length - 1]), ax.Convert(variance), ax.Convert(valuesUnits[valuesUnits.Length - 1]) },
                    new double[] { ay.Convert(valuesUnits[valuesUnits.Length - 1] * (_series.SalesPrice - _series.VariableCost)), ay.Convert(_series.FixedCost), ay.Convert(_series.FixedCost) });
                eng.SetFill(null);
            }
            // Sales Revenue
            _Style salesRevenue = ((IStyleProvider)_series).GetStyle("SalesRevenue");
            if (salesRevenue != null)
            {
                _setStyle(eng, salesRevenue);
                eng.DrawLine(
                    ax.Convert(0),
                    ay.Convert(0),
                    ax.Convert(valuesUnits[valuesUnits.Length - 1]),
                    ay.Convert(valuesRevenue[valuesRevenue.Length - 1]));
            }
            // Total Cost
            _Style totalCostStyle = ((IStyleProvider)_series).GetStyle("TotalCost");
            if (totalCostStyle != null)
            {
                _setStyle(eng, totalCostStyle);
                eng.DrawLine(
                    ax.Convert(valuesUnits[0]),
                    ay.Convert(_series.FixedCost),
                    ax.Convert(valuesUnits[valuesUnits.Length - 1]),
                    ay.Convert(totalCost));
            }
            // Fixed Cost
            _Style fixedCost = ((IStyleProvider)_series).GetStyle("FixedCost");
            if (fixedCost != null)
            {
                _setStyle(eng, fixedCost);
                eng.DrawLine(
                    ax.Convert(valuesUnits[0]),
                    ay.Convert(_series.FixedCost),
                    ax.Convert(valuesUnits[valuesUnits.Length - 1]),
                    ay.Convert(_series.FixedCost));
            }
            // Variable Cost
            _Style variableCost = ((IStyleProvider)_series).GetStyle("VariableCost");
            if (variableCost != null)
            {
                _setStyle(eng, variableCost);
                // Rises from zero by VariableCost per unit, e.g. 117 × 6 = 702 at the right edge.
                eng.DrawLine(
                    ax.Convert(valuesUnits[0]),
                    ay.Convert(0),
                    ax.Convert(valuesUnits[valuesUnits.Length - 1]),
                    ay.Convert(valuesUnits[valuesUnits.Length - 1] * (_series.VariableCost)));
            }
            // Marginal Profit
            _Style marginalProfit = ((IStyleProvider)_series).GetStyle("MarginalProfit");
            if (marginalProfit != null)
            {
                _setStyle(eng, marginalProfit);
                // Rises by the per-unit margin and reaches exactly FixedCost at the break-even
                // unit count.
                eng.DrawLine(
                    ax.Convert(valuesUnits[0]),
                    ay.Convert(0),
                    ax.Convert(valuesUnits[valuesUnits.Length - 1]),
                    ay.Convert(valuesUnits[valuesUnits.Length - 1] * contributionMargin));
            }
            // BreakEven
            _Style breakEven = ((IStyleProvider)_series).GetStyle("BreakEven");
            if (breakEven != null)
            {
                _setStyle(eng, breakEven);
                // Guide lines: a vertical one from the x axis up to the break-even point, then a
                // horizontal one from x = 0 across to it, e.g. at 100 units and revenue 1000.
                eng.DrawLine(
                   ax.Convert(variance),
                   ay.Convert(0),
                   ax.Convert(variance),
                   ay.Convert(variance * _series.SalesPrice));
                eng.DrawLine(
                   ax.Convert(0),
                   ay.Convert(variance * _series.SalesPrice),
                   ax.Convert(variance),
                   ay.Convert(variance * _series.SalesPrice));
            }

            // restore clipping region
            eng.SetClipRect(null);
        }
        /// <summary>
        /// Sets only stroke and thickness, and a thickness of zero or less becomes 3; the stroke
        /// pattern stays whatever the engine already has.
        /// </summary>
        static void _setStyle(IRenderEngine eng, _Style style)
        {
            eng.SetStroke(style.Stroke);
            eng.SetStrokeThickness(style.StrokeThickness > 0 ? style.StrokeThickness : 3);
        }

        /// <summary>
        /// Always nine entries, whatever the series name holds.
        /// </summary>
        public int GetLegendItemLength()
        {
            return 9;
        }

        /// <summary>
        /// A comma-separated name is split by index, so "A, B" gives "A" for 0, "B" for 1 and null
        /// for 2–8. A name without commas is returned for every index, and a null or empty name
        /// gives null.
        /// </summary>
        public string GetLegendItemName(int i)
        {
            string name = null;
            if (!string.IsNullOrEmpty(_series.Name))
            {
                if (_series.Name.IndexOf(",") >= 0)
                {
                    string[] arr = _series.Name.Split(',');
                    if (arr != null && arr.Length > i)
                        name = arr[i].Trim();
                }
                else
                    name = _series.Name;
            }
            return name;
        }

        /// <summary>
        /// Indices follow the drawing order in Render: 0 is the series' default style used for the
        /// profit area and 1 is AltStyle used for the loss area. Any other index returns null.
        /// </summary>
        public _Style GetLegendItemStyle(int index)
        {
            switch (index)
            {
                case 0:
                    return ((IStyleProvider)_series).GetStyle(null);
                case 1:
                    return ((IStyleProvider)_series).GetStyle("AltStyle");
                case 2:
                    return ((IStyleProvider)_series).GetStyle("SafetyMargin");
                case 3:
                    return ((IStyleProvider)_series).GetStyle("SalesRevenue");
                case 4:
                    return ((IStyleProvider)_series).GetStyle("TotalCost");
                case 5:
                    return ((IStyleProvider)_series).GetStyle("FixedCost");
                case 6:
                    return ((IStyleProvider)_series).GetStyle("VariableCost");
                case 7:
                    return ((IStyleProvider)_series).GetStyle("MarginalProfit");
                case 8:
                    return ((IStyleProvider)_series).GetStyle("BreakEven");
                default:
                    return null;
            }
        }

        /// <summary>
        /// Indices below 3, the filled triangles, report Area; the line entries report Scatter.
        /// </summary>
        public ChartType GetLegendItemChartType(int index)
        {
            if (index < 3)
                return ChartType.Area;
            return ChartType.Scatter;
        }
    }
}
