/*
 * Pads the classic histogram with an empty bin on each side: the base bins shift one slot right,
 * and zero-count bins one BinWidth below the first and above the last are added.
 */
namespace C1.Chart
{
    using System.Collections.Generic;
    using System.Linq;

    internal class HistogramCalculator : BaseHistogramCalculator
    {
        protected override void ProcessDistributionValues(ref double[] xValues, ref double[] yValues, IOrderedEnumerable<KeyValuePair<double, double>> distributionValues)
        {
            int size = distributionValues.Count();
            int fullSize = size + 2;
            xValues = new double[fullSize];
            yValues = new double[fullSize];
            for (int i = 0; i < size; i++)
            {
                var itemData = distributionValues.ElementAt(i);
                xValues[i + 1] = itemData.Key;
                yValues[i + 1] = itemData.Value;
            }

            // Example: bins at 2 and 4 with BinWidth 2 give x = 0, 2, 4, 6 and y = 0, n1, n2, 0.
            xValues[0] = xValues[1] - BinWidth;
            yValues[0] = 0;
            xValues[fullSize - 1] = xValues[fullSize - 2] + BinWidth;
            yValues[fullSize - 1] = 0;
        }
    }
}
