/*
 * Shows the AI gain results as a grid indexed by G1 and G2, with one table per pair of Prm67/Prm72
 * combo values. The user can inspect the gains and waveform of a cell, request re-acquisition
 * through a callback, or write a cell's gains to the drive. The constructor fills the combos from
 * AIGainExecData. Selection changes in the grid or the combos all end in SetScoreTableWave and
 * SetReflectBtn, which update the text fields, the speed-monitor chart and the Reflect button.
 * Closing is cancelled and the window is hidden, so the owner reuses one instance: it sets up
 * state through the public setters before showing, and reads GetIsShowWave and GetIsAIGainFin
 * afterwards. A successful Reflect writes five parameters in turn, then calls the
 * restore-normal-end step and the delete-program delegate.
 */
using AiGainControl.CellFactorys;
using AiGainControl.Models;
using AiGainControl.Views;
using C1.WPF.FlexGrid;
using ComboBox = System.Windows.Controls.ComboBox;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ValrivelCommLibrary;
using MonitorSpeedControl;
using ResourceManager;
using Button = System.Windows.Controls.Button;
using MessageBox = System.Windows.MessageBox;

namespace AiGainControl.Dialogs
{
    public partial class ScoreTableDialog : Window
    {
        #region フィールド
        private ResourceManager.ResourceManager _resource;
        private ValrivelComm _valrivelComm;
        private DriverInfo _driverInfo;
        private readonly string AppName = string.Empty;
        /// <summary>
        /// One grid control is created per dialog and hosted in `control`; every handler reads its
        /// scoreGrid.
        /// </summary>
        private readonly ScoreTableControl _scoreTable = new ScoreTableControl(false);
        /// <summary>
        /// Most handlers dereference this with the null-forgiving operator, so a monitor must be
        /// supplied for them to run.
        /// </summary>
        private MonitorSpeedControl.MonitorSpeedControl? _speedView;
        AIGainExecData _aiGainData;
        RestoreParamManager _restoreParam;
        /// <summary>
        /// These hold the combo selections captured when the window becomes visible; Window_Closing
        /// writes them back on a close that is not a successful Reflect.
        /// </summary>
        object? _param67;
        object? _param72;
        /// <summary>
        /// Cleared on every show and every close, and set only by the Show button; the owner reads
        /// it through GetIsShowWave.
        /// </summary>
        private bool _isShowWave;
        /// <summary>
        /// Gates the Reflect button and decides whether a cancelled close restores parameters and
        /// deletes the program.
        /// </summary>
        private bool _isAIGainFin;
        /// <summary>
        /// Stored by UpdateScoreTable or SetIsProcCmp and handed on unchanged to the re-acquire
        /// callback.
        /// </summary>
        private bool _isProcCmp;
        /// <summary>
        /// Set only after a successful Reflect, so that the following close skips the rollback
        /// steps; each show clears it.
        /// </summary>
        private bool _isNotCanceled;
        #endregion

        /// <summary>
        /// Supplied by the owner. A false result fails WriteData, while the cancel path in
        /// Window_Closing ignores the result.
        /// </summary>
        public Func<bool>? DeleteProgramMethod;
        /// <summary>
        /// The re-acquire callback, called with the selected cell's G1, G2 and the current
        /// _isProcCmp.
        /// </summary>
        public Action<int, int, bool>? AIGainScoreMatDlgGetWaveCtrl;

        #region コンストラクタ
        public ScoreTableDialog(ResourceManager.ResourceManager resource, DriverInfo driverInfo,
                                MonitorSpeedControl.MonitorSpeedControl? speedView, RestoreParamManager restoreParam,
                                AIGainExecData data)
        {
            this.InitializeComponent();
            this._aiGainData = data;
            this._resource = resource;
            // Taken with the null-forgiving operator, so the resource must already carry a comm
            // instance.
            this._valrivelComm = this._resource.ValrivelComm!;
            this._driverInfo = driverInfo;
            this._speedView = speedView;
            this._restoreParam = restoreParam;
            this.AppName = this._resource.getLanguage("RES_ID_APPNAME");

            // Single-cell selection starts on row 0, column 1. The PreviewMouseDown handler
            // swallows presses on row 0, column 0.
            _scoreTable.scoreGrid.SelectionMode = C1.WPF.FlexGrid.SelectionMode.Cell;
            _scoreTable.scoreGrid.Select(0, 1);
            _scoreTable.scoreGrid.CursorBackground = new SolidColorBrush(Color.FromRgb(0, 120, 215));
            _scoreTable.scoreGrid.CursorForeground = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            _scoreTable.scoreGrid.SelectionChanged += ScoreGrid_SelectionChanged;
            this._scoreTable.scoreGrid.PreviewMouseDown += ScoreGrid_PreviewMouseDown;
            this.control.Content = _scoreTable;

            // The graph-number combo holds the boxed ints 1 to 10, which Reflect casts back with
            // (int).
            for (int i = 0; i < 10; i++)
            {
                this.GraphNoCmb.Items.Add(i + 1);
            }

            // If either list is null, both parameter combos stay empty, even when only one list is
            // missing.
            if (this._aiGainData.Param67 == null || this._aiGainData.Param72 == null)
            {
                return;
            }

            foreach(string item in this._aiGainData.Param67)
            {
                Prm67Cmb.Items.Add(item);
            }

            foreach(string item in this._aiGainData.Param72)
            {
                Prm72Cmb.Items.Add(item);
            }
        }
        #endregion

        #region 画面イベント
        //******************************************************************
        // Overview : 画面表示時処理
        // Argument : object sender      - イベントオブザーバ
        //          : DependencyPropertyChangedEventArgs e - イベント変更時のプロパティ情報
        // Return   : None
        // Create   : 2022.09.30
        // Update   :
        // Comment  :
        //******************************************************************
        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // This fires on both show and hide; only the change to visible goes on.
            if(Visibility != Visibility.Visible)
            {
                return;
            }

            _isShowWave = false;
            _isNotCanceled = false;

            // Snapshot the combo choices so that a cancelled close can put them back.
            _param67 = Prm67Cmb.SelectedValue;
            _param72 = Prm72Cmb.SelectedValue;
            CellRange cell = _scoreTable.scoreGrid.Selection;
            // A negative row or column means no cell is selected, so the display is left as it is.
            if(cell.Row < 0 || cell.Column < 0)
            {
                return;
            }
            // The as-cast gives null for a non-score cell. SetScoreTableWave then does nothing,
            // and SetReflectBtn enables Reflect whenever AI gain has finished.
            var data = _scoreTable.scoreGrid[cell.Row, cell.Column] as ScoreTableCellData;
            SetScoreTableWave(data);
            SetReflectBtn(data);
        }

        //******************************************************************
        // Overview : PRMコンボボックス選択変更時
        // Argument : object sender      - イベントオブザーバ
        //          : SelectionChangedEventArgs e - 変更引数
        // Return   : None
        // Create   : 2022.09.30
        // Update   :
        // Comment  :
        //******************************************************************
        private void PrmCmb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The table is looked up by the (Prm67, Prm72) string tuple. With nothing selected,
            // the key is (null, null), which simply matches nothing.
            var param67 = Prm67Cmb.SelectedValue?.ToString();
            var param72 = Prm72Cmb.SelectedValue?.ToString();
            if(this._aiGainData.ScoreTableDataDic.ContainsKey((param67!, param72!)))
            {
                this._scoreTable.SetScoreTable(this._aiGainData.ScoreTableDataDic[(param67!, param72!)]);
            }
            else
            {
                // With no stored results for this pair, the grid is reset through the
                // parameterless overload.
                this._scoreTable.SetScoreTable();
            }

            // The max-score cell is marked only when both combo strings equal the stored max pair.
            if (param67 == this._aiGainData.Prm67Max && param72 == this._aiGainData.Prm72Max)
            {
                this._scoreTable.SetMaxScore(this._aiGainData.MaxG1, this._aiGainData.MaxG2);
            }

            // The selected position is kept across the refill, so the same G1/G2 cell now shows
            // the data for the new pair.
            var cell = _scoreTable.scoreGrid.Selection;
            var data = _scoreTable.scoreGrid[cell.Row, cell.Column] as ScoreTableCellData;
            SetScoreTableWave(data);
            SetReflectBtn(data);
        }

        //******************************************************************
        // Overview : 波形表示ボタン選択時処理
        // Argument : object sender    - イベントオブザーバ
        //          : RoutedEventArgs e- イベント変更引数
        // Return   : None
        // Create   : 2022.09.30
        // Update   :
        // Comment  :
        //******************************************************************
        private void ShowBtn_Click(object sender, RoutedEventArgs e)
        {
            // The owner sees the flag through GetIsShowWave. The speed view stays disabled until
            // Window_Closing enables it again.
            this._isShowWave = true;
            Application.Current.MainWindow.Activate();
            this._speedView!.SetEnabled(false);
        }

        //******************************************************************
        // Overview : 再取得ボタン選択時処理
        // Argument : object sender    - イベントオブザーバ
        //          : RoutedEventArgs e- イベント変更引数
        // Return   : None
        // Create   : 2022.09.30
        // Update   :
        // Comment  :
        //******************************************************************
        private void ReGetBtn_Click(object sender, RoutedEventArgs e)
        {
            // The checks run in order: confirmation, PID range, connection, then driver and model
            // match. Each failure shows a message and returns before any data is changed.
            if(this.ShowMessageYesNo(this._resource.getLanguage("RES_ID_AIGAIN_REGET_MESS")) != MessageBoxResult.Yes)
            {
                return;
            }
            var cell = this._scoreTable.scoreGrid.Selection;
            var data = this._scoreTable.scoreGrid[cell.Row, cell.Column] as ScoreTableCellData;
            // The selection must be on a score cell here, because data is dereferenced without a
            // null check.
            if (!data!.IsPIDRangeIn)
            {
                this.ShowMessageOK(this._resource.getLanguage("RES_ID_AIGAIN_PID_ERR_MESS"));
                return;
            }
            if (!this._valrivelComm.IsOpen())
            {
                this.ShowMessageOK(this._resource.getLanguage("RES_ID_NOT_CONNECT_MESSAGE"));
                return;
            }
            // The labels set by SetScoreTableData from the AI gain data must match the current
            // driver type and the resource's model name.
            if (DriverText.Text != _driverInfo.DriverType || ModelText.Text != this._resource.ModelName)
            {
                this.ShowMessageOK(this._resource.getLanguage("RES_ID_AIGAIN_MODEL_ERR_MESS"));
                return;
            }
            // The current combo choices are stored in the AI gain data before the callback starts
            // re-acquisition.
            this._aiGainData.Prm67 = Prm67Cmb.SelectedValue.ToString();
            this._aiGainData.Prm72 = Prm72Cmb.SelectedValue.ToString();
            this.AIGainScoreMatDlgGetWaveCtrl!(data.G1, data.G2, this._isProcCmp);
        }
        
        //******************************************************************
        // Overview : 反映ボタン選択時処理
        // Argument : object sender    - イベントオブザーバ
        //          : RoutedEventArgs e- イベント変更引数
        // Return   : None
        // Create   : 2022.09.30
        // Update   :
        // Comment  :
        //******************************************************************
        private void ReflectBtn_Click(object sender, RoutedEventArgs e)
        {
            if(this.ShowMessageYesNo(this._resource.getLanguage("RES_ID_AIGAIN_SCORE_TABLE_REFLECT_MESS")) != MessageBoxResult.Yes)
            {
                return;
            }
            var cell = this._scoreTable.scoreGrid.Selection;
            var data = this._scoreTable.scoreGrid[cell.Row, cell.Column] as ScoreTableCellData;
            // A G1 or G2 outside 0x0 to 0xF stops the Reflect silently, without a message.
            if(!IsValidG1G2(data!.G1, data!.G2))
            {
                return;
            }

            // The chart gets a copy renumbered to the chosen graph. The chart update happens
            // before the connection check, so the monitor shows it even if nothing is written.
            var copy = data.ScopeData.ShallowCopy();
            copy.No = (int)this.GraphNoCmb.SelectedValue;
            this._speedView!.SetChartData(copy, (int)this.GraphNoCmb.SelectedValue);
            this._speedView!.ScopeNoCmb.SelectedValue = this.GraphNoCmb.SelectedValue;
            this._speedView!.ViewChart((int)this.GraphNoCmb.SelectedValue);
            this._speedView!.SetPIDValueVisibility();
            if (!this._valrivelComm.IsOpen())
            {
                this.ShowMessageOK(this._resource.getLanguage("RES_ID_NOT_CONNECT_MESSAGE"));
                return;
            }
            // WriteData has already shown its own error message; the dialog stays open.
            if(!WriteData(data))
            {
                return;
            }
            var message = string.Format(this._resource.getLanguage("RES_ID_AIGAIN_FINISH_MESS"),
                                        data.G1,
                                        data.G2,
                                        data.PGainStr,
                                        data.IGainOriginStr,
                                        data.DGainStr,
                                        Prm67Cmb.SelectedValue,
                                        Prm72Cmb.SelectedValue);
            this.ShowMessageOKInfo(message);
            // Marks success so that the Closing handler leaves the written values and the program
            // alone.
            this._isNotCanceled = true;
            this.Close();
        }

        //******************************************************************
        // Overview : 取消ボタン選択時処理
        // Argument : object sender    - イベントオブザーバ
        //          : RoutedEventArgs e- イベント変更引数
        // Return   : None
        // Create   : 2022.09.30
        // Update   :
        // Comment  :
        //******************************************************************
        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            // Close goes through Window_Closing, which hides the window instead of destroying it.
            this.Close();
        }

        //******************************************************************
        // Overview : 画面終了時処理
        // Argument : object sender      - イベントオブザーバ
        //          : CancelEventArgs e - キャンセルイベント情報
        // Return   : None
        // Create   : 2022.09.30
        // Update   :
        // Comment  :
        //******************************************************************
        private void Window_Closing(object? sender, CancelEventArgs e)
        {
            this._isShowWave = false;
            // Cancelling the close keeps this instance alive for the owner to show again.
            e.Cancel = true;
            this.Hide();
            // Re-enables the speed view that the Show button disabled.
            this._speedView!.SetEnabled(true);

            // After a successful Reflect, nothing is rolled back.
            if(_isNotCanceled)
            {
                return;
            }

            // A cancel after AI gain has run restores the parameters and then calls the delete
            // delegate. Its return value is ignored here.
            if(this._isAIGainFin)
            {
                this._restoreParam.RestoreParam();
                this.DeleteProgramMethod!();
            }
            // The combos go back to their values from the last show.
            this.Prm67Cmb.SelectedValue = this._param67;
            this.Prm72Cmb.SelectedValue = this._param72;
            this._speedView!.UpdateScope(false);
            this._speedView!.SetPIDValueVisibility();
            return;
        }

        //******************************************************************
        // Overview : グリッド内マウスダウン
        // Argument : object sender      - イベントオブザーバ
        //          : MouseButtonEventArgs e - イベント変更情報
        // Return   : None
        // Create   : 2022.09.30
        // Update   :
        // Comment  :
        //******************************************************************
        private void ScoreGrid_PreviewMouseDown(object? sender, MouseButtonEventArgs e)
        {
            var hit = this._scoreTable.scoreGrid.HitTest(e);
            // A press on row 0, column 0 is marked handled, so the grid takes no action on it.
            if(hit.Row == 0 && hit.Column == 0)
            {
                e.Handled = true;
            }
        }

        //******************************************************************
        // Overview : グリッド内選択変更時
        // Argument : object sender      - イベントオブザーバ
        //          : CellRangeEventArgs e - 選択セル情報
        // Return   : None
        // Create   : 2022.09.30
        // Update   :
        // Comment  :
        //******************************************************************
        private void ScoreGrid_SelectionChanged(object? sender, C1.WPF.FlexGrid.CellRangeEventArgs e)
        {
            // Only body cells are processed; header selections and negative indices are ignored.
            if(e.CellType != CellType.Cell)
            {
                return;
            }
            if(e.Row < 0 || e.Column < 0)
            {
                return;
            }
            var data = this._scoreTable.scoreGrid[e.Row, e.Column] as ScoreTableCellData;
            SetScoreTableWave(data);
            SetReflectBtn(data);
        }
        #endregion

        #region 外部アクセスメソッド
        //******************************************************************
        // Overview : スコア表更新
        // Argument : ScoreTableCellData data - セルデータ
        //          : bool isProcCmp          - 終了確認要否
        // Return   : None
        // Create   : 2022.09.30
        // Update   :
        // Comment  :
        //******************************************************************
        public void UpdateScoreTable(ScoreTableCellData data, bool isProcCmp)
        {
            // The cell is rebuilt from the AI gain data for this G1/G2, and its display text is
            // recomputed. Only IsMaxScore is taken from the incoming data.
            var cellData = this._aiGainData.GetScoreTableCellData(data.G1, data.G2);
            cellData.DispValue = this._scoreTable.GetScoreTableDispValue(cellData);
            cellData.IsMaxScore = data.IsMaxScore;
            // The grid is indexed as [G1, G2], so G1 is the row and G2 is the column.
            this._scoreTable.scoreGrid[data.G1, data.G2] = cellData;
            // Kept for the next re-acquire request.
            this._isProcCmp = isProcCmp;
            SetScoreTableWave(cellData);
            SetReflectBtn(cellData);
        }

        //******************************************************************
        // Overview : スコア表波形データ更新
        // Argument : ScoreTableCellData data - セルデータ
        // Return   : None
        // Create   : 2022.09.30
        // Update   :
        // Comment  :
        //******************************************************************
        private void SetScoreTableWave(ScoreTableCellData data)
        {
            // A null here comes from a selection on a cell that holds no score data.
            if(data == null)
            {
                return;
            }
            // Shown in hex: for example, G1 = 10 displays "A" and G1 = 15 displays "F".
            this.G1Text.Text = data.G1.ToString("X");
            this.G2Text.Text = data.G2.ToString("X");
            // The three gain fields are filled only for cells whose waveform has been acquired,
            // but the monitor receives the PID values either way.
            if (data.IsGetWave)
            {
                this.Prm81Text.Text = data.PGainStr;
                this.Prm80Text.Text = data.IGainOriginStr;
                this.Prm82Text.Text = data.DGainStr;
            }
            else
            {
                this.Prm81Text.Text = string.Empty;
                this.Prm80Text.Text = string.Empty;
                this.Prm82Text.Text = string.Empty;
            }
            this._speedView!.SetPIDDispValue(data.G1,
                                             data.G2,
                                             data.PGainStr,
                                             data.IGainStr,
                                             data.DGainStr,
                                             data.ScopeData.SamplingTime);
            // A non-empty Time string means waveform data is available to chart; otherwise the
            // scope is refreshed with true instead.
            if(!string.IsNullOrEmpty(data.ScopeData.Time))
            {
                this._speedView.ViewChart(data.ScopeData);
            }
            else
            {
                this._speedView.UpdateScope(true);
            }
        }
        #endregion

        #region 画面外部アクセス
        //******************************************************************
        // Overview : スコア表画面データ設定
        // Argument : int no - グラフ番号
        // Return   : None
        // Create   : 2022.09.30
        // Update   :
        // Comment  :
        //******************************************************************
        public void SetScoreTableData(int no)
        {
            // The max pair is preselected when it is known; otherwise the combos keep their
            // current selection.
            if(!string.IsNullOrEmpty(this._aiGainData.Prm67Max))
            {
                this.Prm67Cmb.SelectedValue = this._aiGainData.Prm67Max;
            }
            if(!string.IsNullOrEmpty(this._aiGainData.Prm72Max))
            {
                this.Prm72Cmb.SelectedValue = this._aiGainData.Prm72Max;
            }
            // The items are the ints 1 to 10, so any other value matches no item.
            this.GraphNoCmb.SelectedValue = no;
            // These labels are what ReGetBtn_Click compares against the connected driver and
            // model.
            this.DriverText.Text = this._aiGainData.DriverType;
            this.ModelText.Text = this._aiGainData.ModelName;
            this.SerialNoText.Text = this._aiGainData.SerialNo;
        }
        
        //******************************************************************
        // Overview : スコア表画面AIゲイン未実施判定
        // Argument : None
        // Return   : None
        // Create   : 2022.09.30
        // Update   :
        // Comment  :
        //******************************************************************
        public void SetAIGainNotExec()
        {
            // With no results at all, the whole table is disabled. Otherwise only the action items
            // are disabled, which leaves the combos and the Show button usable.
            if(this._aiGainData.ScoreTableDataDic.Count == 0)
            {
                this.SetScoreTableEnable(false);
            }
            else
            {
                this.SetScoreTableItemEnable(false);
            }

            // Moves both combos to their first entries.
            this.Prm67Cmb.SelectedIndex = 0;
            this.Prm72Cmb.SelectedIndex = 0;
        }
        
        //******************************************************************
        // Overview : AIゲイン実施有無設定
        // Argument : bool isFin - AIゲイン実施有無フラグ
        // Return   : None
        // Create   : 2022.09.30
        // Update   :
        // Comment  :
        //******************************************************************
        public void SetIsAIGainFin(bool isFin)
        {
            this._isAIGainFin = isFin;
        }
        
        //******************************************************************
        // Overview : AIゲイン実施有無取得
        // Argument : None
        // Return   : bool - AIゲイン実施有無フラグ
        // Create   : 2022.09.30
        // Update   :
        // Comment  :
        //******************************************************************
        public bool GetIsAIGainFin()
        {
            return this._isAIGainFin;
        }
        
        //******************************************************************
        // Overview : 終了確認要否設定
        // Argument : bool isCmp - 終了確認要否
        // Return   : None
        // Create   : 2022.09.30
        // Update   :
        // Comment  :
        //******************************************************************
        public void SetIsProcCmp(bool isCmp)
        {
            this._isProcCmp = isCmp;
        }
        
        //******************************************************************
        // Overview : 反映ボタン活性設定
        // Argument : ScoreTableCellData data - セルデータ
        // Return   : None
        // Create   : 2022.09.30
        // Update   :
        // Comment  :
        //******************************************************************
        public void SetReflectBtn(ScoreTableCellData data)
        {
            // For example, with AI gain finished and null data, null?.DispValue is null rather
            // than "-", so the button is enabled.
            if(this._isAIGainFin == false || data?.DispValue == "-")
            {
                this.ReflectBtn.IsEnabled = false;
            }
            else
            {
                this.ReflectBtn.IsEnabled = true;
            }
        }
        #endregion

        #region その他
        //******************************************************************
        // Overview : スコア表アイテム活性化設定
        // Argument : bool isEnabled - 活性フラグ
        // Return   : None
        // Create   : 2022.09.30
        // Update   :
        // Comment  :
        //******************************************************************
        private void SetScoreTableItemEnable(bool isEnabled)
        {
            // Unlike SetScoreTableEnable, this leaves the Show button, the combos and the labels
            // as they are.
            this.ReGetBtn.IsEnabled = isEnabled;
            this.GraphNoCmb.IsEnabled = isEnabled;
            this.ReflectBtn.IsEnabled = isEnabled;

            if(isEnabled)
            {
                this.CancelBtn.Visibility = Visibility.Visible;
            }
            else
            {
                this.CancelBtn.Visibility = Visibility.Collapsed;
            }
            
            // Cancel and Close are shown as alternatives: enabled mode shows Cancel, disabled mode
            // shows an enabled Close.
            this.CloseBtn.IsEnabled = !isEnabled;
            if(isEnabled)
            {
                this.CloseBtn.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.CloseBtn.Visibility = Visibility.Visible;
            }

            // DescText1 and DescText2 also alternate, one visible for each mode.
            if(isEnabled)
            {
                this.DescText1.Visibility = Visibility.Visible;
            }
            else
            {
                this.DescText1.Visibility = Visibility.Hidden;
            }
            if(isEnabled)
            {
                this.DescText2.Visibility = Visibility.Hidden;
            }
            else
            {
                this.DescText2.Visibility = Visibility.Visible;
            }
        }
        
        //******************************************************************
        // Overview : スコア表アイテム活性化設定
        // Argument : bool isEnabled - 活性フラグ
        // Return   : None
        // Create   : 2022.09.30
        // Update   :
        // Comment  :
        //******************************************************************
        public void SetScoreTableEnable(bool isEnabled)
        {
            // This is the full variant: it also covers the Show button, both combos, the driver
            // label and the G1/G2 labels.
            this.ReGetBtn.IsEnabled = isEnabled;
            this.GraphNoCmb.IsEnabled = isEnabled;
            this.ShowBtn.IsEnabled = isEnabled;
            this.ReflectBtn.IsEnabled = isEnabled;
            this.Prm67Cmb.IsEnabled = isEnabled;
            this.Prm72Cmb.IsEnabled = isEnabled;

            if(isEnabled)
            {
                this.CancelBtn.Visibility = Visibility.Visible;
            }
            else
            {
                this.CancelBtn.Visibility = Visibility.Collapsed;
            }
            
            this.CloseBtn.IsEnabled = !isEnabled;
            if(isEnabled)
            {
                this.CloseBtn.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.CloseBtn.Visibility = Visibility.Visible;
            }

            if(isEnabled)
            {
                this.DriverText.Visibility = Visibility.Visible;
            }
            else
            {
                this.DriverText.Visibility = Visibility.Hidden;
            }
            if(isEnabled)
            {
                this.G1Text.Visibility = Visibility.Visible;
                this.G2Text.Visibility = Visibility.Visible;
            }
            else
            {
                this.G1Text.Visibility = Visibility.Hidden;
                this.G2Text.Visibility = Visibility.Hidden;
            }

            if(isEnabled)
            {
                this.DescText1.Visibility = Visibility.Visible;
            }
            else
            {
                this.DescText1.Visibility = Visibility.Hidden;
            }
            // DescText2 is hidden in both modes.
            this.DescText2.Visibility = Visibility.Hidden;
        }
        
        //******************************************************************
        // Overview : G1G2ペア妥当性確認
        // Argument : int g1 - ゲイン1
        //          : int g2 - ゲイン2
        // Return   : bool true : 妥当
        //                 false: 妥当ではない
        // Create   : 2022.09.30
        // Update   :
        // Comment  :
        //******************************************************************
        private bool IsValidG1G2(int g1, int g2)
        {
            // For example, g1 = 0xF (15) passes, while g1 = 0x10 (16) or g2 = -1 fails.
            if(g1 < 0 || 0xF < g1 || g2 < 0 || 0xF < g2)
            {
                return false;
            }
            return true;
        }

        //******************************************************************
        // Overview : 反映
        // Argument : ScoreTableCellData data - セルデータ
        // Return   : bool - 反映結果
        // Create   : 2022.10.01
        // Update   :
        // Comment  :
        //******************************************************************
        private bool WriteData(ScoreTableCellData data)
        {
            // The parameters are written in the order 67, 72, 81, 80, 82. The first failure stops
            // the sequence, and parameters already written stay written.
            if(!this.WriteParamRom(67, this.Prm67Cmb.SelectedValue.ToString()))
            {
                return false;
            }
            if(!this.WriteParamRom(72, this.Prm72Cmb.SelectedValue.ToString()))
            {
                return false;
            }
            if(!this.WriteParamRom(81, data.PGainStr))
            {
                return false;
            }
            if(!this.WriteParamRom(80, data.IGainOriginStr))
            {
                return false;
            }
            if(!this.WriteParamRom(82, data.DGainStr))
            {
                return false;
            }
            // Only after all five writes come the restore-normal-end step and then the delete
            // delegate; a false result from either fails the Reflect.
            if(!this._restoreParam.RestoreParamNormalEnd())
            {
                return false;
            }
            if(!this.DeleteProgramMethod!())
            {
                return false;
            }
            return true;
        }
        
        //******************************************************************
        // Overview : ROMパラメータ書込み
        // Argument : int prmNo   - パラメータ番号
        //          : string value- 設定値
        // Return   : bool - 書込み結果
        // Create   : 2022.10.01
        // Update   :
        // Comment  :
        //******************************************************************
        private bool WriteParamRom(int prmNo, string value)
        {
            // .Result blocks the calling UI thread until the write task completes.
            var res = this._valrivelComm.L7_ParamDataIn(prmNo, value, false).Result;
            if(res != CONNECT_RESULT.CONNECT_NORMAL)
            {
                // The error message includes the number of the parameter that failed.
                this.ShowMessageOK(string.Format(this._resource.getLanguage("RES_ID_PARAM_STORE_ERR_MESSAGE"), prmNo));
                return false;
            }

            return true;
        }

        //******************************************************************
        // Overview : 波形表示状況取得
        // Argument : None
        // Return   : bool - 波形表示状況
        // Create   : 2022.09.05
        // Update   :
        // Comment  :
        //******************************************************************
        public bool GetIsShowWave()
        {
            return this._isShowWave;
        }

        //******************************************************************
        // Overview : メッセージボックス（選択付き）表示
        // Argument : string msg - メッセージ文字列
        // Return   : MessageBoxResult - 選択結果
        // Create   : 2022.09.05
        // Update   :
        // Comment  :
        //******************************************************************
        private MessageBoxResult ShowMessageYesNo(string msg)
        {
            // Owned by this dialog, titled with the application name, and returns the user's
            // Yes/No choice.
            return MessageBox.Show(this, msg, AppName, MessageBoxButton.YesNo, MessageBoxImage.Question);
        }

        //******************************************************************
        // Overview : メッセージボックス（OK)表示
        // Argument : string msg - メッセージ文字列
        // Return   : None
        // Create   : 2022.10.01
        // Update   :
        // Comment  :
        //******************************************************************
        private void ShowMessageOK(string msg)
        {
            MessageBox.Show(this, msg, AppName, MessageBoxButton.OK, MessageBoxImage.None);
        }
        
        //******************************************************************
        // Overview : メッセージボックス（OK・情報)表示
        // Argument : string msg - メッセージ文字列
        // Return   : None
        // Create   : 2022.10.01
        // Update   :
        // Comment  :
        //******************************************************************
        private void ShowMessageOKInfo(string msg)
        {
            MessageBox.Show(this, msg, AppName, MessageBoxButton.OK, MessageBoxImage.Information);
        }
        #endregion
    }
}
