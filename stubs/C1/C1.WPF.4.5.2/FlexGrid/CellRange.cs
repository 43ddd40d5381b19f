// Stand-in for ComponentOne C1.WPF.FlexGrid (C1.WPF.4.5.2): CellRange, CellType, AllowMerging, SelectionMode,
// CellRangeEventArgs, CellEditEventArgs and HitTestInfo, with the members the project uses.
using System;
using System.Windows;

namespace C1.WPF.FlexGrid
{
    /// <summary>セルの種類(どのパネルのセルか)</summary>
    public enum CellType
    {
        None,
        Cell,
        ColumnHeader,
        RowHeader,
        TopLeft,
    }

    /// <summary>どのパネルのセルを結合するか</summary>
    [Flags]
    public enum AllowMerging
    {
        None = 0,
        Cells = 1,
        ColumnHeaders = 2,
        RowHeaders = 4,
        AllHeaders = ColumnHeaders | RowHeaders,
    }

    /// <summary>選択の単位: セル1つ、セル範囲、行1つ、行を個別に(Ctrl/Shift)複数</summary>
    public enum SelectionMode
    {
        Cell,
        CellRange,
        Row,
        ListBox,
    }

    /// <summary>
    /// A range of cells: (Row, Column) is the cell the range starts from (the cursor), (Row2, Column2) the other corner.
    /// </summary>
    public struct CellRange : IEquatable<CellRange>
    {
        public CellRange(int row, int column) : this(row, column, row, column)
        {
        }

        public CellRange(int row, int column, int row2, int column2)
        {
            Row = row;
            Column = column;
            Row2 = row2;
            Column2 = column2;
        }

        public int Row { get; set; }

        public int Column { get; set; }

        public int Row2 { get; set; }

        public int Column2 { get; set; }

        public int TopRow => Math.Min(Row, Row2);

        public int BottomRow => Math.Max(Row, Row2);

        public int LeftColumn => Math.Min(Column, Column2);

        public int RightColumn => Math.Max(Column, Column2);

        public int RowCount => IsValid ? BottomRow - TopRow + 1 : 0;

        public int ColumnCount => IsValid ? RightColumn - LeftColumn + 1 : 0;

        public bool IsValid => Row > -1 && Column > -1 && Row2 > -1 && Column2 > -1;

        /// <summary>
        /// This stub makes Contains internal, while ComponentOne's CellRange offers it publicly.
        /// </summary>
        internal bool Contains(int row, int column)
        {
            return IsValid && row >= TopRow && row <= BottomRow && column >= LeftColumn && column <= RightColumn;
        }

        public bool Equals(CellRange other)
        {
            return Row == other.Row && Column == other.Column && Row2 == other.Row2 && Column2 == other.Column2;
        }

        public override bool Equals(object obj) => obj is CellRange other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(Row, Column, Row2, Column2);

        public override string ToString() => $"({Row},{Column})-({Row2},{Column2})";
    }

    /// <summary>セル範囲についてのイベント(SelectionChanged)の引数</summary>
    public class CellRangeEventArgs : EventArgs
    {
        internal CellRangeEventArgs(GridPanel panel, CellRange rng)
        {
            Panel = panel;
            CellRange = rng;
        }

        /// <summary>
        /// This stub makes Panel internal, while ComponentOne's CellRangeEventArgs exposes it
        /// publicly.
        /// </summary>
        internal GridPanel Panel { get; }

        public CellRange CellRange { get; }

        public int Row => CellRange.Row;

        public int Column => CellRange.Column;

        public CellType CellType => Panel?.CellType ?? CellType.None;

        public bool Cancel { get; set; }
    }

    /// <summary>セル編集イベント(BeginningEdit, PrepareCellForEdit, CellEditEnding, CellEditEnded)の引数</summary>
    public class CellEditEventArgs : CellRangeEventArgs
    {
        internal CellEditEventArgs(GridPanel panel, CellRange rng) : base(panel, rng)
        {
        }

        /// <summary>The editor in the cell (TextBox or ComboBox), once there is one.</summary>
        internal FrameworkElement Editor { get; set; }
    }

    /// <summary>HitTest の結果: マウス位置のパネルとセル</summary>
    public class HitTestInfo
    {
        internal HitTestInfo(GridPanel panel, int row, int column)
        {
            Panel = panel;
            Row = row;
            Column = column;
        }

        internal GridPanel Panel { get; }

        public int Row { get; }

        public int Column { get; }

        public CellType CellType => Panel?.CellType ?? CellType.None;
    }
}
