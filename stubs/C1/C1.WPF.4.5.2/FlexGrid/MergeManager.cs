// Stand-in for ComponentOne C1.WPF.FlexGrid.IMergeManager (C1.WPF.4.5.2) and the grid's default merge manager:
// a merge manager tells which range of cells is drawn as one cell.
using System;

namespace C1.WPF.FlexGrid
{
    public interface IMergeManager
    {
        /// <summary>The merged range that holds the cell rng, or rng itself.</summary>
        CellRange GetMergedRange(C1FlexGrid grid, CellType cellType, CellRange rng);
    }

    /// <summary>
    /// The default: neighbouring cells with the same non-empty text are merged, down a column whose AllowMerging
    /// is set and across a row whose AllowMerging is set.
    /// </summary>
    internal class DefaultMergeManager : IMergeManager
    {
        public CellRange GetMergedRange(C1FlexGrid grid, CellType cellType, CellRange rng)
        {
            GridPanel panel = grid.GetPanel(cellType);
            if (panel == null || !rng.IsValid)
            {
                return rng;
            }
            int row = rng.Row;
            int col = rng.Column;
            string text = Text(panel, row, col);
            if (string.IsNullOrEmpty(text))
            {
                return rng;
            }

            if (panel.Columns[col].AllowMerging)
            {
                int top = row;
                int bottom = row;
                while (top > 0 && Text(panel, top - 1, col) == text) top--;
                while (bottom < panel.Rows.Count - 1 && Text(panel, bottom + 1, col) == text) bottom++;
                if (top != bottom)
                {
                    return new CellRange(top, col, bottom, col);
                }
            }
            if (panel.Rows[row].AllowMerging)
            {
                int left = col;
                int right = col;
                while (left > 0 && Text(panel, row, left - 1) == text) left--;
                while (right < panel.Columns.Count - 1 && Text(panel, row, right + 1) == text) right++;
                return new CellRange(row, left, row, right);
            }
            return rng;
        }

        private static string Text(GridPanel panel, int row, int col)
        {
            return Convert.ToString(panel[row, col]);
        }
    }
}
