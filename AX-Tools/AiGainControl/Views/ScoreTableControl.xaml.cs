/*
 * Shows the 16 by 16 score table as a FlexGrid, with G1 down the rows and G2 across the columns,
 * both labelled 0 to F. The constructor builds the grid and, in area-select mode, fills every cell
 * with placeholder AreaSelectCellData. SetScoreTable then either loads a ScoreTableCellData array,
 * writing each cell's display text first, or resets all cells to blank score cells. SetMaxScore
 * flags and selects the best cell, and Copy produces a second control that holds the same cell
 * values.
 */
using AiGainControl.CellFactorys;
using AiGainControl.Models;
using System.Windows.Controls;
using C1.WPF.FlexGrid;


namespace AiGainControl.Views
{
    /// <summary>
    /// ScoreTableControl.xaml の相互作用ロジック
    /// </summary>
    public partial class ScoreTableControl : UserControl
    {
        public ScoreTableControl(bool isSelectArea)
        {
            InitializeComponent();

            InitSetting(isSelectArea);

            this.scoreGrid.CellFactory = new ScoreTableCellFactory();

        }

        #region イニシャライズ


        /// <summary>
        ///  各種設定
        /// </summary>
        private void InitSetting(bool isSelectArea)
        {
            // 行数（G1）の設定
            for (int i = 0; i <= ConstDefinition.G1_MAX; i++)
            {
                this.scoreGrid.Rows.Add(new C1.WPF.FlexGrid.Row());
            }
            // 列数（G2）の設定
            for (int i = 0; i <= ConstDefinition.G2_MAX; i++)
            {
                this.scoreGrid.Columns.Add(new C1.WPF.FlexGrid.Column());
            }
            // 行ヘッダの設定（フォームの設定、一行分しか変わらない）
            this.scoreGrid.RowHeaders.Columns.Add(new Column());

            // 列ヘッダの設定（フォームの設定、一行分しか変わらない）
            this.scoreGrid.ColumnHeaders.Rows.Add(new Row());

            //スコアテーブルの結合(行・列ヘッダ)
            this.scoreGrid.AllowMerging = AllowMerging.AllHeaders;

            //スコアテーブルの結合設定(行項目を纏める)
            this.scoreGrid.RowHeaders.Columns[0].AllowMerging = true;

            //スコアテーブルの結合設定(列項目を纏める)
            this.scoreGrid.ColumnHeaders.Rows[0].AllowMerging = true;

            // Each header row gets the name "G1" in the first header column, where equal
            // neighbouring cells merge, and its index in hexadecimal in the second column; row 10,
            // for example, shows "A".
            for (int row = 0; row < this.scoreGrid.RowHeaders.Rows.Count; row++)
            {
                //行名
                this.scoreGrid.RowHeaders[row, 0] = "G1";
                //値0～Ｆ(１６進数) 
                this.scoreGrid.RowHeaders[row, 1] = row.ToString("X");
            }

            // The column headers follow the same pattern: "G2" across the first header row and the
            // hexadecimal index, 0 to F, in the second.
            for (int col = 0; col < this.scoreGrid.ColumnHeaders.Columns.Count; col++)
            {
                //項目名
                this.scoreGrid.ColumnHeaders[0, col] = "G2";
                //値0～Ｆ(１６進数) 
                this.scoreGrid.ColumnHeaders[1, col] = col.ToString("X");
            }

            //行サイズ自動調整
            scoreGrid.AutoSizeRows(0, scoreGrid.Rows.Count - 1, 0, true);
            //列サイズ自動調整
            scoreGrid.AutoSizeColumns(0, scoreGrid.Columns.Count - 1, 15, true, true);

            // Area-select mode replaces the empty cells with placeholders, so the grid shows "-"
            // before any score exists.
            if (isSelectArea)
            {
                SetAreaSelect();
            }
        }


        /// <summary>
        ///  スコアテーブルをダミーので埋める。
        /// </summary>
        private void SetAreaSelect()
        {
            for (int row = 0; row < this.scoreGrid.Rows.Count; row++)
            {
                for (int col = 0; col < this.scoreGrid.Columns.Count; col++)
                {
                    this.scoreGrid[row, col] = new AreaSelectCellData("-", false);
                }
            }

            return;
        }

        /// <summary>
        /// スコアテーブルを設定する
        /// </summary>
        /// <param name="data">点数データ配列</param>
        public void SetScoreTable(ScoreTableCellData[,] data)
        {
            for (int row = 0; row < this.scoreGrid.Rows.Count; row++)
            {
                for (int col = 0; col < this.scoreGrid.Columns.Count; col++)
                {
                    // Display text is written into the caller's cell objects, so the data array is
                    // changed as well as shown. The array must be at least as large as the grid,
                    // which is 16 by 16.
                    data[row, col].DispValue = GetScoreTableDispValue(data[row, col]);
                    this.scoreGrid[row, col] = data[row, col];
                }
            }

            return;
        }
        public string GetScoreTableDispValue(ScoreTableCellData data)
        {
            // Order matters: a missing waveform or an out-of-range PID gain shows "-" even when an
            // alarm was recorded. Only a cell that passes both checks shows "ALM" for an alarm or,
            // otherwise, its score; a score of 85 becomes "85".
            if (!data.IsGetWave || !data.IsPIDRangeIn)
            {
                return ConstDefinition.DISP_VALUE_DEFAULT;
            }

            if (data.AlarmCode != ConstDefinition.NO_ALARM)
            {
                return ConstDefinition.DISP_VALUE_ALARM;
            }

            return data.Score.ToString();
        }


        /// <summary>
        /// スコアテーブルを初期化
        /// </summary>
        public void SetScoreTable()
        {
            for (int row = 0; row < this.scoreGrid.Rows.Count; row++)
            {
                for (int col = 0; col < this.scoreGrid.Columns.Count; col++)
                {
                    // Each blank cell still carries its row as G1 and its column as G2.
                    var cellData = new ScoreTableCellData();
                    cellData.SetG1G2(row, col);
                    cellData.DispValue = ConstDefinition.DISP_VALUE_DEFAULT;
                    this.scoreGrid[row, col] = cellData;
                }
            }

            return;
        }

        /// <summary>
        /// 最大点数を設定する
        /// </summary>
        /// <param name="row">行</param>
        /// <param name="col">列</param>
        public void SetMaxScore(int row, int col)
        {
            // Cells holding anything other than ScoreTableCellData, such as area-select
            // placeholders, are skipped.
            ScoreTableCellData data = this.scoreGrid[row, col] as ScoreTableCellData;
            if (data == null)
            {
                return;
            }

            // 既に最大点数に設定されている場合処理しない
            if (data.IsMaxScore)
            {
                // Repeated calls for the same cell change neither the flag nor the selection.
                return;
            }
            data.IsMaxScore = true;

            this.scoreGrid.Select(row, col);

            return;
        }
        #endregion イニシャライズ

        #region ユーザーメソッド
        /// <summary>
        ///  スコアテーブルのコピーを行う
        /// </summary>
        /// <returns>点数テーブルを複製したオブジェクト</returns>
        public ScoreTableControl Copy()
        {
            // 画面を作成
            ScoreTableControl form = new ScoreTableControl(true);
            // 情報をコピー
            // 行数
            for (int row = 0; row < this.scoreGrid.Rows.Count; row++)
            {
                // 列数
                for (int col = 0; col < this.scoreGrid.Columns.Count; col++)
                {
                    // The copy starts in area-select mode, and then every cell is overwritten with
                    // this grid's value object as it is, without creating new cell data.
                    form.scoreGrid[row, col] = this.scoreGrid[row, col];
                }
            }
            return form;

        }
        #endregion ユーザーメソッド
    }
}
