using System.Windows;
using System.Collections.Generic;

namespace C1.Chart
{
	/// <summary>
	/// Calculates the sizes of plot area rows and columns.
	/// </summary>
	internal class PlotAreaHelper
	{
        // get column width from areas (or default one)
        private static GridLength GetWidth(int column, IList<IPlotArea> areas)
        {
            GridLength width = new GridLength(1, GridUnitType.Star);
			for (int i = 0; i < areas.Count; i++)
			{
				IPlotArea area = areas[i];
				// Only the area in row 0 decides a column's width; areas in other rows are
				// ignored, and the first match wins.
				if (area.Column == column && area.Row == 0)
				{
					return area.Width;
				}
			}
            return width;
		}
        // get row height from areas (or default one)
		private static GridLength GetHeight(int row, IList<IPlotArea> areas)
		{
            GridLength height = new GridLength(1, GridUnitType.Star);
			for (int i = 0; i < areas.Count; i++)
			{
				IPlotArea area = areas[i];
                // Only the area in column 0 decides a row's height; the first match wins.
                if (area.Row == row && area.Column == 0)
                {
                    return area.Height;
                }
			}
            return height;
		}

		//
		// This function returns an array containing the widths of the columns
		// for the given total width and the areas' grid lengths.
		// The function can handle Absolute, Auto and Star Width
		// width - available width
		// ncols - number of columns
		//
		public static double[] CalculateWidths(double width, int ncols, IList<IPlotArea> areas)
		{
			if (!(ncols > 0)) throw new System.ArgumentException("ncols");

			GridLength[] widths = new GridLength[ncols];
			for (int i = 0; i < ncols; i++)
			{
				GridLength ColumnWidth = GetWidth(i, areas);
                widths[i] = ColumnWidth;
			}
			return CalculateLengths(width, ncols, widths);
		}

		// This function returns an array containing the heights of the rows
		// for the given total height and the areas' grid lengths.
		// The function can handle Absolute, Auto and Star Heights
		// height - available height
		// nrows - number of rows
		public static double[] CalculateHeights(double height, int nrows, IList<IPlotArea> areas)
		{
			if (!(nrows > 0)) throw new System.ArgumentException("nrows");

			GridLength[] heights = new GridLength[nrows];
			for (int i = 0; i < nrows; i++)
			{
                GridLength rowHeight = GetHeight(i, areas);
                heights[i] = rowHeight;
			}
            return CalculateLengths(height, nrows, heights);
		}

		// Core implementation used by CalculateWidths and CalculateHeights:
		// width - available space
		private static double[] CalculateLengths(double width, int ncols, GridLength[] glens)
		{
			double[] lens = new double[ncols];

			double AbsoluteTotal = 0;
			// let's estimate the star coefficients
			double StarTotal = 0;
			for (int i = 0; i < ncols; i++)
			{
                if (glens[i].IsAbsolute)
                {
                    lens[i] = (double)glens[i].Value;
                    AbsoluteTotal += lens[i];
                }
				else if (glens[i].IsStar)
                    StarTotal += (double)glens[i].Value;   // star
				else if (glens[i].IsAuto)
                    StarTotal += 1; // auto (just treat it as Star 1)
			}
			// Example: width 300 with Absolute 100, Star 2 and Auto gives StarTotal 3, StarAvail
			// 200, and lengths 100, 133.3, 66.7.
			double StarAvail = width - AbsoluteTotal;
			// With only Absolute lengths StarTotal is 0; the quotient is then unused, since only
			// Star and Auto entries read it.
			double CoefficientPerGridLength = StarAvail / StarTotal;
			for (int i = 0; i < ncols; i++)
			{
                if (glens[i].IsStar)
                    lens[i] = CoefficientPerGridLength * (double)glens[i].Value;
                else if (glens[i].IsAuto)   // auto is estimated as Star 1
                    lens[i] = CoefficientPerGridLength;

                // When the absolute lengths exceed the available space, StarAvail is negative;
                // star and auto lengths clamp to 0 while absolute ones stay, so the sum can exceed
                // width.
                if (lens[i] < 0)
                    lens[i] = 0;
			}
			return lens;
		}
    }
}
