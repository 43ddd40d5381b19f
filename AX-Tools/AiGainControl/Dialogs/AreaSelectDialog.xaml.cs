/*
 * Lets the user pick score-table cells as a selected area in a dialog that is hidden rather than
 * closed, so one instance keeps its choice across showings. Edits happen on a working table shown
 * in the dialog, while a committed table holds the last accepted result: OK copies working into
 * committed, and Cancel copies committed back into working. Mouse and selection events on the
 * working grid rewrite cells as new AreaSelectCellData values with a selected flag. Callers read
 * only the committed table, through CheckSelectAreaCount and GetScoreTables.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using C1.WPF.FlexGrid;
using AiGainControl.Views;
using AiGainControl.Models;
using System.ComponentModel;

namespace AiGainControl.Dialogs;

/// <summary>
/// AreaSelectDialog.xaml の相互作用ロジック
/// </summary>
public partial class AreaSelectDialog : Window
{
    /// <summary>
    /// Working table: the one put into the dialog and edited by the grid handlers, so SetInitGrid
    /// must wire any instance assigned here.
    /// </summary>
    private ScoreTableControl _scoreTableTmp = new ScoreTableControl(true);
    /// <summary>
    /// Committed table: only OK writes it, and CheckSelectAreaCount and GetScoreTables read only
    /// it.
    /// </summary>
    private ScoreTableControl _scoreTable = new ScoreTableControl(true);

    public AreaSelectDialog()
    {
        InitializeComponent();
        this.SetInitGrid();
    }

    private void OKBtn_Click(object sender, RoutedEventArgs e)
    {
        _scoreTable = _scoreTableTmp.Copy();
        this.Close();
    }

    private void CancelBtn_Click(object sender, RoutedEventArgs e)
    {
        // Discards edits by taking a copy of the committed table as the working one, then wires
        // the handlers again to the grid now held in the working field.
        _scoreTableTmp = _scoreTable.Copy();
        SetInitGrid();
        this.Close();
    }

    private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (this.Visibility != Visibility.Visible)
        {
            return;
        }
        // Each showing puts the working table into the content and enables OK from the committed
        // table's selection.
        this.control.Content = this._scoreTableTmp;
        this.OKBtn.IsEnabled = CheckSelectAreaCount();
    }

    private void Window_Closing(object sender, CancelEventArgs e)
    {
        // Closing is cancelled and the window hidden, so the instance and both tables survive for
        // the next Show.
        e.Cancel = true;
        this.Hide();
    }

    /// <summary>セル以外が押された場合は操作を無効にする。</summary>
    private void ScoreGrid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        var ht = this._scoreTableTmp.scoreGrid.HitTest(e);
        if (ht.CellType != CellType.Cell)
        {
            e.Handled = true;
        }
    }

    private void ScoreGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        var ht = this._scoreTableTmp.scoreGrid.HitTest(e);
        if (ht.CellType != CellType.Cell)
        {
            return;
        }
        // With Ctrl held, the earlier marks are kept so the release can add or toggle cells;
        // without it, every cell is cleared first.
        if(IsCtrlKeyDown())
        {
            return;
        }
        this.CaptureMouse();
        SetIsSelect();
        this.ReleaseMouseCapture();
    }

    private void ScoreGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        var ht = this._scoreTableTmp.scoreGrid.HitTest(e);
        if (ht.CellType != CellType.Cell)
        {
            return;
        }
        // On release, the grid's current selection range is marked; with Ctrl held, cells in it
        // that are already selected are turned off instead.
        this.SetIsSelect(_scoreTableTmp.scoreGrid.Selection, true, IsCtrlKeyDown());
    }

    private void ScoreGrid_SelectionChanged(object sender, CellRangeEventArgs e)
    {
        // OK is enabled unless the new range is only the top-left cell (0,0), which holds no
        // score; e.g. a 1x1 range at row 2, column 3 enables it.
        if (1 < e.CellRange.RowCount || 1 < e.CellRange.ColumnCount || e.Row != 0 || e.Column != 0)
        {
            this.OKBtn.IsEnabled = true;
        }
        else
        {
            this.OKBtn.IsEnabled = false;
        }
        
        // While the left button is down, the mouse handlers do the marking; otherwise, as for
        // keyboard moves, the whole grid is cleared and the new range marked.
        if (Mouse.LeftButton == MouseButtonState.Pressed)
        {
            return;
        }
        SetIsSelect();
        SetIsSelect(e.CellRange, true);
    }

    // 初期表示設定
    private void SetInitGrid()
    {
        this._scoreTableTmp.scoreGrid.SelectionMode = C1.WPF.FlexGrid.SelectionMode.Cell; // 選択はセル単位
        // ドラッグ開始を制御
        this._scoreTableTmp.scoreGrid.PreviewMouseDown += ScoreGrid_PreviewMouseDown;
        // 単一選択を制御
        this._scoreTableTmp.scoreGrid.MouseLeftButtonDown += ScoreGrid_MouseLeftButtonDown;
        this._scoreTableTmp.scoreGrid.MouseLeftButtonUp += ScoreGrid_MouseLeftButtonUp;

        this._scoreTableTmp.scoreGrid.SelectionChanged += ScoreGrid_SelectionChanged;
    }

    private bool IsCtrlKeyDown()
    {
        return (Convert.ToBoolean(Keyboard.GetKeyStates(Key.LeftCtrl) & KeyStates.Down) ||
            Convert.ToBoolean(Keyboard.GetKeyStates(Key.RightCtrl) & KeyStates.Down));
    }

    /// <summary>
    /// 全域の選択を解除する
    /// </summary>
    private void SetIsSelect()
    {
        var cellRange = new CellRange
        {
            Row = 0,
            Column = 0,
        };
        // Covers the whole grid, header row and column included; cells that are not
        // AreaSelectCellData are skipped in the loop.
        cellRange.Row2 = _scoreTableTmp.scoreGrid.Rows.Count - 1;
        cellRange.Column2 = _scoreTableTmp.scoreGrid.Columns.Count - 1;
        SetIsSelect(cellRange, false);
    }

    private void SetIsSelect(CellRange cellRange, bool isSelect, bool isCtrlKeyDown = false)
    {
        bool flgIsSelect = isSelect;
        // Row and Row2 may come in either order; e.g. Row 5 and Row2 2 give rows 2 to 5.
        int min_row = MathClass.GetMinValue(cellRange.Row, cellRange.Row2);
        int max_row = MathClass.GetMaxValue(cellRange.Row, cellRange.Row2);
        int min_col = MathClass.GetMinValue(cellRange.Column, cellRange.Column2);
        int max_col = MathClass.GetMaxValue(cellRange.Column, cellRange.Column2);
        // The 0 <= check ends the loop at once when the lower bound is negative, so a range
        // starting at -1 marks nothing.
        for (int row = min_row; row <= max_row && 0 <= row; row++)
        {
            for (int col = min_col; col <= max_col && 0 <= col; col++)
            {
                if (!(this._scoreTableTmp.scoreGrid[row, col] is AreaSelectCellData scoreData))
                {
                    continue;
                }
                if (scoreData.IsSelect && isCtrlKeyDown) // ctrlキー押下状態で、選択済みの場合、選択解除する
                {
                    isSelect = false;
                }
                // The cell value is replaced, not changed in place, and isSelect is reset after
                // each cell so a Ctrl toggle affects only that one cell.
                this._scoreTableTmp.scoreGrid[row, col] = new AreaSelectCellData(scoreData.DispValue, isSelect);
                isSelect = flgIsSelect;
            }
        }
    }

    /// <summary>
    /// 選択済みのセルが1つでもあるかを確認する。
    /// </summary>
    public bool CheckSelectAreaCount()
    {
        // Scans the committed table, not the working one, so unconfirmed edits don't count; cells
        // that are not AreaSelectCellData count as unselected.
        for (int row = 0; row < _scoreTable.scoreGrid.Rows.Count; row++)
        {
            for (int column = 0; column < _scoreTable.scoreGrid.Columns.Count; column++)
            {
                if (row == 0 && column == 0)
                {
                    continue; // 左上はスコアを表示しない
                }
                if ((_scoreTable.scoreGrid[row, column] as AreaSelectCellData)?.IsSelect ?? false)
                {
                    return true;
                }
            }
        }
        return false;
    }

    // 選択した領域を返却する
    public AreaSelectCellData?[,] GetScoreTables()
    {
        var flexGrid = this._scoreTable.scoreGrid;
        // Sized to the committed grid, header row and column included; no entry stays null,
        // because cells that are not AreaSelectCellData become an unselected "-" placeholder.
        var scoreTable = new AreaSelectCellData?[flexGrid.Rows.Count, flexGrid.Columns.Count];
        for (var row = 0; row < (this._scoreTable.scoreGrid).Rows.Count; row++)
        {
            for (var col = 0; col < (this._scoreTable.scoreGrid).Columns.Count; col++)
            {
                var scoreData = this._scoreTable.scoreGrid[row, col] as AreaSelectCellData;
                if (scoreData == null)
                {
                    scoreData = new AreaSelectCellData("-", false);
                }
                scoreTable[row, col] = scoreData;
            }
        }
        return scoreTable;
    }
}
