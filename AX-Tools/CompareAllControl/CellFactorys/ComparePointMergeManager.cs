/*
 * Tells the FlexGrid which cells of the point table to merge. Row headers, and cells in the IsCopy
 * column, span two consecutive rows that start on an even row. Every other cell, and every other
 * cell type, keeps its own single range.
 */
using C1.WPF.FlexGrid;

namespace CompareAllControl.CellFactorys
{
    /// <summary>
    /// ポイントの結合セルの保持・定義を行うMergeManager
    /// </summary>
    public class ComparePointMergeManager : IMergeManager
    {
        /// <summary>
        /// ComparePointMergeManager生成
        /// </summary>
        public ComparePointMergeManager() { }

        /// <summary>
        /// 引数cellRangeで指定している位置にある結合セルのCellRangeを取得
        /// </summary>
        /// <param name="grid">対象FlexGrid</param>
        /// <param name="cellType">対象セルタイプ(ROW HEADER or 通常)</param>
        /// <param name="rng">対象セルの範囲</param>
        /// <returns>結合セルのCellRange</returns>
        public CellRange GetMergedRange(C1FlexGrid grid, CellType cellType, CellRange rng)
        {
            if (cellType == CellType.RowHeader)
            {
                // Row headers are always paired, whatever their column.
                return GetCellRange(rng);
            }
            else if (cellType == CellType.Cell)
            {
                // Only the IsCopy column (the last member of pointGridIndex) is merged; all other
                // data columns stay one row high.
                if (rng.Column != (int)pointGridIndex.IsCopy)
                {
                    return rng;
                }
                else
                {
                    return GetCellRange(rng);
                }
            }
            else
            {
                return rng;
            }
        }

        /// <summary>
        /// 結合するセルの指定
        /// </summary>
        /// <param name="rng">対象セルの範囲</param>
        /// <returns>対象セルの範囲</returns>
        private CellRange GetCellRange(CellRange rng)
        {
            int row = rng.Row;
            // Both rows of a pair resolve to the same range, so the grid treats them as one cell.
            // For example, row 4 gives rows 4 to 5, and row 5 also gives rows 4 to 5.
            if (row % 2 == 0)
            {
                rng.Row = row;
                rng.Row2 = row + 1;
            }
            else
            {
                rng.Row = row - 1;
                rng.Row2 = row;
            }

            return rng;
        }
    }
}
