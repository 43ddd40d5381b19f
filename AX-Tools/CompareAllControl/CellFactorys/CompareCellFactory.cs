/*
 * Builds the cell content of a C1FlexGrid that compares driver values with edit-screen values. Row
 * headers and text cells are drawn red when their row item's IsMatch is false, and cells holding a
 * bool become checkboxes. A click writes the new checkbox state back into the grid and then
 * spreads it to other rows. For a ParamItem whose No is in one of the two grouped number lists,
 * every row of that group gets the same state in that column. For a PointTableItem, the row below
 * gets the same state. A checkbox finds its grid through its Tag and its cell through the parent
 * Border's Grid.Row and Grid.Column values, so CreateCellContent must set both before SetCheck can
 * run.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

using C1.WPF;
using C1.WPF.FlexGrid;

using CompareAllControl.GridRowItem;
using ResourceManager;

namespace CompareAllControl.CellFactorys
{
    /// <summary>
    /// 比較一覧セルファクトリー
    /// </summary>
    public class CompareCellFactory : CellFactory
    {
        /// <summary>
        /// ドライバ種類
        /// </summary>
        string _driverType = null;
        /// <summary>
        /// 振動抑制フィルタを使用しているパラメータNo.
        /// </summary>
        readonly string[] _antiVibrationFilterNo = new string[] { "62", "63", "64", "65", "66", "70", "71" };
        /// <summary>
        /// オートチューニングを使用しているパラメータNo.
        /// </summary>
        readonly string[] _autoTuningNo = new string[] { "80", "81", "82", "83", "87", "88", "89" };

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CompareCellFactory()
        {

        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="driverType">ドライバ種類</param>
        public CompareCellFactory(string driverType)
        {
            // Kept for SetCheck, which passes it to DriverTypeManager.IsAXDDriver. With the
            // parameterless constructor it stays null.
            _driverType = driverType;
        }

        #region オーバーライド処理

        /// <summary>
        /// CreateTopLeftContent        TopLeft用セルコンテンツ生成処理
        /// </summary>
        /// <param name="grid">グリッド</param>
        /// <param name="bdr">作成対象Border</param>
        /// <param name="rng">対象データ範囲</param>
        public override void CreateTopLeftContent(C1FlexGrid grid, Border bdr, CellRange rng)
        {
            // Row headerにNo.と表示する。
            bdr.Child = new TextBlock { Text = "No.", };
        }

        /// <summary>
        /// CreateRowHeaderContent　Row Header用のセルコンテンツを生成する
        /// </summary>
        /// <param name="grid">対象グリッド</param>
        /// <param name="bdr">作成対象Border</param>
        /// <param name="rng">対象データ範囲</param>
        public override void CreateRowHeaderContent(C1FlexGrid grid, Border bdr, CellRange rng)
        {
            // Rows whose data item is not a BaseGridItem get an empty header.
            var rowItem = grid.Rows[rng.Row].DataItem as BaseGridItem;
            if (rowItem == null)
            {
                return;
            }

            TextBlock block = new TextBlock { Text = rowItem.No, VerticalAlignment = VerticalAlignment.Center, };

            // IsMatch is false until CompareData or SetIsMatch sets it, so a row that was never
            // compared is also shown in red.
            if (rowItem.IsMatch == false)
            {
                block.Foreground = new SolidColorBrush(Colors.Red);
            }

            bdr.Child = block;
        }

        /// <summary>
        /// Removes the TextBlock or CheckBox that was put in the Border, so content made for an
        /// earlier range does not stay there. The cast assumes every cell passed in is a Border.
        /// </summary>
        public override void DisposeCell(C1FlexGrid grid, CellType cellType, FrameworkElement cell)
        {
            Border bdr = (Border)cell;

            bdr.Child = null;
        }

        /// <summary>
        /// CreateCellContent               通常セル用コンテンツ生成処理
        /// </summary>
        /// <param name="grid">グリッド</param>
        /// <param name="bdr">作成対象Border</param>
        /// <param name="rng">対象データ範囲</param>
        public override void CreateCellContent(C1FlexGrid grid, Border bdr, CellRange rng)
        {
            var row = grid.Rows[rng.Row].DataItem as PointTableItem;

            if (row != null)
            {
                // Point table rows are shaded in pairs to match the two-row merge in
                // ComparePointMergeManager. For example, rows 2 and 3 (remainder 2 and 3) are
                // shaded and rows 4 and 5 (remainder 0 and 1) are not.
                if (rng.Row % 4 == 3 || rng.Row % 4 == 2)
                {
                    bdr.Background = new SolidColorBrush(Colors.WhiteSmoke);
                }
            }

            // A bool? that holds a value is boxed as bool and gets a checkbox. A null value fails
            // this test and is shown as text instead, with a null Text.
            if (grid.Cells[rng.Row, rng.Column] is bool)
            {
                CheckBox chk = new CheckBox();
                chk.IsChecked = (bool?)grid.Cells[rng.Row, rng.Column];
                chk.VerticalAlignment = VerticalAlignment.Center;
                chk.HorizontalAlignment = HorizontalAlignment.Left;

                bdr.Child = chk;

                // SetCheck reads this back to write the clicked state into the grid.
                chk.Tag = grid;

                chk.AddHandler(
                    ButtonBase.ClickEvent,
                    new RoutedEventHandler(chk_Click));
            }
            else
            {
                // For a bool cell this check is skipped, but for a text cell a row without a
                // BaseGridItem gets no content, keeping only any shading set above.
                var rowItem = grid.Rows[rng.Row].DataItem as BaseGridItem;
                if (rowItem == null)
                {
                    return;
                }

                TextBlock txt = new TextBlock { Text = grid.Cells[rng.Row, rng.Column]?.ToString(), VerticalAlignment = VerticalAlignment.Center, };

                // The column's alignment is applied only when the column sets one; otherwise the
                // TextBlock keeps its default.
                var align = grid.Columns[rng.Column].HorizontalAlignment;
                if (align.HasValue)
                {
                    txt.HorizontalAlignment = align.GetValueOrDefault();
                }

                if (rowItem.IsMatch == false)
                {
                    txt.Foreground = new SolidColorBrush(Colors.Red);
                }

                bdr.Child = txt;

                // Because this is assigned after the row shading, a column background replaces the
                // WhiteSmoke pair shading for cells in that column.
                var columnBackground = grid.Columns[rng.Column].Background;
                if (columnBackground != null)
                {
                    var cellBackground = columnBackground;

                    bdr.Background = cellBackground;
                }
            }
        }

        #endregion

        /// <summary>
        /// チェックボックスを使用した場合に呼出す処理
        /// </summary>
        /// <param name="sender">呼出し元オブジェクト</param>
        /// <param name="e">RoutedEventArgs</param>
        private void chk_Click(object sender, RoutedEventArgs e)
        {
            SetCheck((CheckBox)sender);
        }

        /// <summary>
        /// チェックボックス状態を更新する処理
        /// </summary>
        /// <param name="chk">チェックボックス</param>
        private void SetCheck(CheckBox chk)
        {
            // The parent is the Border set in CreateCellContent. Its Grid.Row and Grid.Column
            // values give the cell whose state is written below.
            var cellBorder = (Border)chk.Parent;

            int rowNum = (int)cellBorder.GetValue(Grid.RowProperty);
            int columnNum = (int)cellBorder.GetValue(Grid.ColumnProperty);

            C1FlexGrid grid = (C1FlexGrid)chk.Tag;
            // The clicked cell is updated first; the group and pair updates below write the same
            // value to other cells.
            grid[rowNum, columnNum] = chk.IsChecked;

            switch (grid.Rows[rowNum].DataItem)
            {
                case ParamItem param:
                    string paramNo = param.No;
                    // For example, if parameter "64" is clicked, the rows numbered 62 to 66, 70
                    // and 71 all receive the same state in this column.
                    if (Array.IndexOf(_antiVibrationFilterNo, paramNo) >= 0)
                    {
                        SetOtherCheck(grid, chk, _antiVibrationFilterNo, columnNum);
                        break;
                    }
                    else if (Array.IndexOf(_autoTuningNo, paramNo) >= 0 && DriverTypeManager.IsAXDDriver(_driverType) == false)
                    {
                        SetOtherCheck(grid, chk, _autoTuningNo, columnNum);
                        break;
                    }

                    break;
                // Copies the state to rowNum + 1, which is the second row of a merged pair when
                // rowNum is even (for example, rows 4 and 5).
                case PointTableItem:
                    grid[rowNum + 1, columnNum] = chk.IsChecked;
                    break;
            }
        }

        /// <summary>
        /// 他のチェックボックスに値をセットする
        /// </summary>
        /// <param name="flex">FlexGrid</param>
        /// <param name="chk">チェックボックス</param>
        /// <param name="paramNo">パラメータNo.配列</param>
        /// <param name="col">列数</param>
        private void SetOtherCheck(C1FlexGrid flex, CheckBox chk, string[] paramNo, int col)
        {
            // Rows whose DataItem is not a ParamItem give a null No, which does not match the
            // number strings. Where is lazy, so ToList below fixes the set of rows before any cell
            // is written.
            var setCheck = flex.Rows.Where(
                x => paramNo.Contains((x.DataItem as ParamItem)?.No));

            foreach (var item in setCheck.ToList())
            {
                // The clicked row is part of its own group, so it is written again with the same
                // value.
                flex[item.Index, col] = chk.IsChecked;
            }
        }
    }
}
