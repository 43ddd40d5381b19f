/*
 * Draws each cell of the score-table FlexGrid. The corner and header cells get the grid's
 * header-line brush, and body cells are handled according to the runtime type of the value bound
 * to them. For an area-select value, centred text is drawn on either the selection background or
 * the row background. For a score value, centred text is drawn on a brush picked by a fixed
 * priority chain of flags and display text, then by numeric bands. Any other value is drawn by the
 * base factory.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AiGainControl.Models;
using C1.WPF.FlexGrid;

namespace AiGainControl.CellFactorys;

public class ScoreTableCellFactory : CellFactory
{
    /// <summary>
    /// Each brush is built once per factory instance and reused for every cell it draws.
    /// </summary>
    private readonly Brush NOT_GET_WAVE_COLOR = new SolidColorBrush(Color.FromRgb(255, 255, 255));
    private readonly Brush PID_RANGE_OVER_COLOR = new SolidColorBrush(Color.FromRgb(60, 60, 60));
    private readonly Brush ALARM_COLOR = new SolidColorBrush(Color.FromRgb(255, 0, 0));
    private readonly Brush SCORE_49_COLOR = new SolidColorBrush(Color.FromRgb(255, 153, 153));
    private readonly Brush SCORE_70_COLOR = new SolidColorBrush(Color.FromRgb(255, 255, 0));
    private readonly Brush SCORE_89_COLOR = new SolidColorBrush(Color.FromRgb(200, 200, 200));
    private readonly Brush SCORE_100_COLOR = new SolidColorBrush(Color.FromRgb(141, 180, 226));
    private readonly Brush SCORE_MAX_COLOR = new SolidColorBrush(Color.FromRgb(0, 121, 255));
    private readonly Brush G1G200_COLOR = new SolidColorBrush(Color.FromRgb(166, 166, 166));

    /// <summary>
    /// 左上のセルの内容
    /// 左上セル背景色：クリック不可
    /// </summary>
    public override void CreateTopLeftContent(C1FlexGrid grid, Border bdr, CellRange rng)
    {
        // The corner cell gets only a background and no child content.
        bdr.Background = grid.HeaderGridLinesBrush;
    }

    /// <summary>
    /// 行ヘッダのセルの内容
    /// 行ヘッダ背景色：クリック可
    /// </summary>
    public override void CreateRowHeaderContent(C1FlexGrid grid, Border bdr, CellRange rng)
    {
        // The base call builds the default row-header content first; only its background is
        // replaced afterwards.
        base.CreateRowHeaderContent(grid, bdr, rng);
        bdr.Background = grid.HeaderGridLinesBrush;
    }

    /// <summary>
    /// 列ヘッダのセルの内容
    /// 列ヘッダ背景色：クリック可
    /// </summary>
    public override void CreateColumnHeaderContent(C1FlexGrid grid, Border bdr, CellRange rng)
    {
        // The caption comes from the ColumnHeaders cell at the same row and column as the range,
        // and ToString is called on it directly, so that header cell must hold a value.
        bdr.Child = new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            Text = grid.ColumnHeaders[rng.Row, rng.Column].ToString()
        };
        bdr.Background = grid.HeaderGridLinesBrush;
    }

    /// <summary>
    /// セルの内容
    /// </summary>
    public override void CreateCellContent(C1FlexGrid grid, Border bdr, CellRange rng)
    {
        // This is a type-pattern switch on the bound value. A null value matches neither typed
        // case and falls to the base drawing.
        switch (grid[rng.Row, rng.Column])
        {
            case AreaSelectCellData areaSelect:
                SetAreaSelectCell(areaSelect, grid, bdr);
                break;
            case ScoreTableCellData scoreTable:
                SetScoreTableCell(scoreTable, grid, bdr);
                break;
            default:
                base.CreateCellContent(grid, bdr, rng);
                break;
        }
    }

    /// <summary>
    /// 範囲選択セル描画
    /// </summary>
    private void SetAreaSelectCell(AreaSelectCellData areaSelect, C1FlexGrid grid, Border bdr)
    {
        bdr.Child = new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            Text = areaSelect.DispValue
        };
        if (areaSelect.IsSelect)
        {
            bdr.Background = grid.SelectionBackground;
        }
        else
        {
            bdr.Background = grid.RowBackground;
        }
    }

    /// <summary>
    /// スコアセル描画
    /// </summary>
    private void SetScoreTableCell(ScoreTableCellData scoreTable, C1FlexGrid grid, Border bdr)
    {
        bdr.Child = new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            Text = scoreTable.DispValue
        };
        // The first matching branch wins. For example, a cell with G1 = 0 and G2 = 0 gets the
        // G1G200 brush even when it is the max score or shows "ALM". The max-score flag in turn
        // outranks "ALM", the PID-range flag and the numeric bands.
        if (scoreTable is { G1: 0, G2: 0 })
        {
            bdr.Background = G1G200_COLOR;
        }
        else if (scoreTable.IsMaxScore)
        {
            bdr.Background = SCORE_MAX_COLOR;
        }
        else if (scoreTable.DispValue == "ALM")
        {
            bdr.Background = ALARM_COLOR;
        }
        else if (!scoreTable.IsPIDRangeIn)
        {
            bdr.Background = PID_RANGE_OVER_COLOR;
        }
        else if (scoreTable.DispValue == "-")
        {
            bdr.Background = NOT_GET_WAVE_COLOR;
        }
        else if (int.TryParse(scoreTable.DispValue, out var score))
        {
            // The bands are checked top-down. 95 and 90 take SCORE_100; 80 and 71 take SCORE_89;
            // 70 is not above 70, so like 50 it takes SCORE_70; 49 and any negative number take
            // SCORE_49.
            if (score >= 90)
            {
                bdr.Background = SCORE_100_COLOR;
            }
            else if (score > 70)
            {
                bdr.Background = SCORE_89_COLOR;
            }
            else if (score >= 50)
            {
                bdr.Background = SCORE_70_COLOR;
            }
            else
            {
                bdr.Background = SCORE_49_COLOR;
            }
        }
    }
}
