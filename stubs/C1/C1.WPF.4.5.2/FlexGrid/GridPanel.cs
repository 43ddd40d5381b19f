// Stand-in for ComponentOne C1.WPF.FlexGrid.GridPanel (C1.WPF.4.5.2): one of the grid's four panels
// (Cells, ColumnHeaders, RowHeaders, TopLeftCells). It gives its cells' values by [row, column] and lays its
// cells out as a WPF Grid: one Border per (merged) cell with Grid.Row/Grid.Column (and spans) set; the cells of
// the frozen rows are moved down by the scroll offset so that they stay at the top.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace C1.WPF.FlexGrid
{
    public class GridPanel : Grid
    {
        private readonly C1FlexGrid _grid;
        private Border[,] _cover = new Border[0, 0];
        private readonly Dictionary<Border, CellRange> _ranges = new Dictionary<Border, CellRange>();
        private double _frozenShift;

        internal GridPanel(C1FlexGrid grid, CellType cellType, RowCollection rows, ColumnCollection columns)
        {
            _grid = grid;
            CellType = cellType;
            Rows = rows;
            Columns = columns;
            Background = Brushes.Transparent;
            HorizontalAlignment = HorizontalAlignment.Left;
            VerticalAlignment = VerticalAlignment.Top;
        }

        internal CellType CellType { get; }

        public RowCollection Rows { get; }

        public ColumnCollection Columns { get; }

        public object this[int row, int column]
        {
            get { return _grid.GetCellValue(this, row, column); }
            set { _grid.SetCellValue(this, row, column, value, true); }
        }

        /// <summary>Width that shows every cell of the column whole (plus extraSpace); the column is left as it is.</summary>
        public double AutoSizeColumn(int column, double extraSpace, bool ignoreHidden)
        {
            double width = 0;
            for (int row = 0; row < Rows.Count; row++)
            {
                if (ignoreHidden && !Rows[row].Visible) continue;
                width = Math.Max(width, _grid.MeasureCell(this, row, column, double.PositiveInfinity).Width);
            }
            // 行見出しの列は左上セルも同じ幅で並ぶ
            GridPanel above = CellType == CellType.RowHeader ? _grid.TopLeftCells : CellType == CellType.Cell ? _grid.ColumnHeaders : null;
            if (above != null)
            {
                for (int row = 0; row < above.Rows.Count; row++)
                {
                    width = Math.Max(width, _grid.MeasureCell(above, row, column, double.PositiveInfinity).Width);
                }
            }
            return width + extraSpace;
        }

        /// <summary>Throws the cells away and makes them again from the rows, columns and values.</summary>
        internal void Rebuild()
        {
            DisposeCells();
            RowDefinitions.Clear();
            ColumnDefinitions.Clear();
            foreach (Row row in Rows)
            {
                RowDefinitions.Add(new RowDefinition { Height = new GridLength(_grid.GetRowHeight(this, row)) });
            }
            foreach (Column column in Columns)
            {
                ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(column.Visible ? column.ActualWidth : 0) });
            }
            _cover = new Border[Rows.Count, Columns.Count];
            for (int r = 0; r < Rows.Count; r++)
            {
                if (!Rows[r].Visible) continue;
                for (int c = 0; c < Columns.Count; c++)
                {
                    if (!Columns[c].Visible || _cover[r, c] != null) continue;
                    CellRange rng = _grid.GetMergedRange(this, r, c);
                    AddCell(IsFree(rng) ? rng : new CellRange(r, c));
                }
            }
        }

        /// <summary>Makes the cell that holds (row, column) again, after its value changed.</summary>
        internal void RefreshCell(int row, int column)
        {
            Border old = GetCell(row, column);
            if (old == null) return;
            CellRange rng = _ranges[old];
            RemoveCell(old);
            AddCell(rng);
        }

        /// <summary>Draws the selection again on every cell.</summary>
        internal void ApplyStyles()
        {
            foreach (KeyValuePair<Border, CellRange> cell in _ranges)
            {
                _grid.CellFactory.ApplyCellStyles(_grid, CellType, cell.Value, cell.Key);
            }
        }

        internal Border GetCell(int row, int column)
        {
            if (row < 0 || column < 0 || row >= _cover.GetLength(0) || column >= _cover.GetLength(1)) return null;
            return _cover[row, column];
        }

        /// <summary>Row and column under a point of this panel, or (-1, -1).</summary>
        internal (int row, int column) CellAt(Point point)
        {
            // 固定行はスクロール量だけ下にずらして描いている
            double frozenHeight = Offset(Math.Min(Rows.Frozen, Rows.Count), true);
            if (point.Y >= _frozenShift && point.Y < _frozenShift + frozenHeight)
            {
                point.Y -= _frozenShift;
            }
            int row = IndexAt(point.Y, RowDefinitions.Count, i => RowDefinitions[i].ActualHeight);
            int column = IndexAt(point.X, ColumnDefinitions.Count, i => ColumnDefinitions[i].ActualWidth);
            return row < 0 || column < 0 ? (-1, -1) : (row, column);
        }

        /// <summary>Vertical scroll offset of the panel: the frozen rows (Rows.Frozen) are drawn moved down by it,
        /// above the rows that scroll under them.</summary>
        internal void ShiftFrozenRows(double offset)
        {
            _frozenShift = offset;
            foreach (KeyValuePair<Border, CellRange> cell in _ranges)
            {
                PlaceFrozen(cell.Key, cell.Value);
            }
        }

        /// <summary>Top (or left) edge of a row (or column), from the sizes the grid gives them.</summary>
        internal double Offset(int index, bool isRow)
        {
            double offset = 0;
            for (int i = 0; i < index; i++)
            {
                offset += isRow ? (Rows[i].Visible ? _grid.GetRowHeight(this, Rows[i]) : 0)
                                : (Columns[i].Visible ? Columns[i].ActualWidth : 0);
            }
            return offset;
        }

        private static int IndexAt(double position, int count, Func<int, double> size)
        {
            if (position < 0) return -1;
            double edge = 0;
            for (int i = 0; i < count; i++)
            {
                edge += size(i);
                if (position < edge) return i;
            }
            return -1;
        }

        private bool IsFree(CellRange rng)
        {
            for (int r = rng.TopRow; r <= rng.BottomRow; r++)
            {
                for (int c = rng.LeftColumn; c <= rng.RightColumn; c++)
                {
                    if (_cover[r, c] != null) return false;
                }
            }
            return true;
        }

        private void AddCell(CellRange rng)
        {
            Border bdr = _grid.CellFactory.CreateCell(_grid, CellType, rng);
            SetRow(bdr, rng.TopRow);
            SetColumn(bdr, rng.LeftColumn);
            SetRowSpan(bdr, rng.RowCount);
            SetColumnSpan(bdr, rng.ColumnCount);
            Children.Add(bdr);
            _ranges[bdr] = rng;
            PlaceFrozen(bdr, rng);
            for (int r = rng.TopRow; r <= rng.BottomRow; r++)
            {
                for (int c = rng.LeftColumn; c <= rng.RightColumn; c++)
                {
                    _cover[r, c] = bdr;
                }
            }
        }

        private void PlaceFrozen(Border bdr, CellRange rng)
        {
            if (rng.TopRow < Rows.Frozen)
            {
                bdr.RenderTransform = new TranslateTransform(0, _frozenShift);
                SetZIndex(bdr, 1);
            }
        }

        private void RemoveCell(Border bdr)
        {
            CellRange rng = _ranges[bdr];
            _grid.CellFactory.DisposeCell(_grid, CellType, bdr);
            Children.Remove(bdr);
            _ranges.Remove(bdr);
            for (int r = rng.TopRow; r <= rng.BottomRow; r++)
            {
                for (int c = rng.LeftColumn; c <= rng.RightColumn; c++)
                {
                    _cover[r, c] = null;
                }
            }
        }

        private void DisposeCells()
        {
            foreach (Border bdr in _ranges.Keys)
            {
                _grid.CellFactory.DisposeCell(_grid, CellType, bdr);
            }
            _ranges.Clear();
            Children.Clear();
        }
    }
}
