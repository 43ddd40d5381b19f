/*
 * Shows the AI gain adjustment dialog, which collects move time, move angle, program number, area
 * mode and graph number into an AIGainValue and lets the user open score-table and settings
 * sub-dialogs. The window is hidden instead of closed, so one instance is reused. Each time it
 * becomes visible, it repopulates its controls from the held values. Those values are rewritten
 * only at construction and on a successful OK. Only an accepted OK keeps the settings dialog
 * between showings and saves its settings to _fileName.
 */
using ResourceManager;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ResourceManager.XML;
using ValrivelCommLibrary;
using AiGainControl.Models;

namespace AiGainControl.Dialogs
{
    /// <summary>  
    /// AIゲイン調整画面メインダイアログ  
    /// </summary>  
    public partial class AIGainDialog : Window
    {
        /// <summary> 公共データー倉庫 </summary>
        private ResourceManager.ResourceManager _resource = null;
        /// <summary>
        /// Driver model information, handed to the settings dialog whenever that dialog is created.
        /// </summary>
        private readonly DriverInfo _driverInfo;
        /// <summary> アプリケーション名 </summary>
        private readonly string AppName;

        /// <summary> 得点テーブル設定画面 </summary>
        private AreaSelectDialog _scoreDlg = null;
        ///<summary> 設定画面ウインドウ </summary>
        private AIGainSettingDialog _settingDlg = null;

        /// <summary> 「OK」押下判定 </summary>
        public bool IsOKPress { get; private set; }

        /// <summary> 値格納クラス </summary>
        private AIGainValue _aiGainData = new AIGainValue();

        /// <summary> ファイル名 <summary>
        private string _fileName;

        #region プロパティ

        /// <summary> AIゲイン調整データ <summary>
        public AIGainValue AIGainValues
        {
            // Holds the values captured by HoldValue, so it reflects only the constructor defaults
            // or the last accepted OK, not unconfirmed edits.
            get { return _aiGainData; }
        }

        /// <summary> 得点テーブルデータ <summary>
        public AreaSelectCellData[,] ScoreTables
        {
            // _scoreDlg is created only when the window first becomes visible, so this property
            // needs the dialog to have been shown at least once.
            get { return _scoreDlg.GetScoreTables(); }
        }

        /// <summary> AIゲイン調整設定値データ <summary>
        public XmlAIGainSettings AIGainSettings
        {
            // _settingDlg is created on showing and cleared by any close that is not an accepted
            // OK, so reading this needs the dialog to be open or to have been accepted.
            get { return _settingDlg.Settings; }
        }
        #endregion

        /// <summary> 初期化 </summary>
        /// <param name="resource"></param>
        /// <param name="driverInfo">編集中ドライバにある型番情報</param>
        /// <param name="fileName">ファイル名</param>
        public AIGainDialog(ResourceManager.ResourceManager resource, DriverInfo driverInfo, string fileName)
        {
            InitializeComponent();

            //クラスの初期化
            _resource = resource;
            _driverInfo = driverInfo;
            _fileName = fileName;

            AppName = _resource.getLanguage("RES_ID_APPNAME");

            //各設定値の初期化
            InitSetting();
            // Fills the controls with defaults (1 sec, 90°, program 998, no area), so that
            // HoldValue captures a complete first set of values.
            SetInitValue();

            //表示値の取込
            HoldValue();
        }

        /// <summary> ウインドウを開いた時の初期化 </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hiding also raises this event, and nothing here should run then.
            if (Visibility != Visibility.Visible)
            {
                return;
            }

            // Clears the result flag for this showing, so a hide by Cancel or the title bar reads
            // as not accepted.
            IsOKPress = false;
            // A settings dialog dropped by a non-OK close is rebuilt here, which discards the
            // settings edited in that showing.
            if (_settingDlg == null)
            {
                //設定ウインドウ
                _settingDlg = new AIGainSettingDialog(_resource, _driverInfo, _fileName);
            }
            // Both sub-dialogs are owned by the application's main window, not by this dialog.
            _settingDlg.Owner = Application.Current.MainWindow;

            if (_scoreDlg == null)
            {
                //得点テーブルウインドウ
                _scoreDlg = new AreaSelectDialog();
            }
            // Restores the controls from _aiGainData, so edits left by a cancelled showing do not
            // persist.
            _scoreDlg.Owner = Application.Current.MainWindow;

            //値の設定
            SetValue();
        }

        /// <summary> 得点テーブル設定ダイアログ </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AreaSelectBtn_Click(object sender, RoutedEventArgs e)
        {
            _scoreDlg.ShowDialog();
        }

        /// <summary> 設定ボタン押下時の処理 </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SettingBtn_Click(object sender, RoutedEventArgs e)
        {
            _settingDlg.ShowDialog();
        }

        /// <summary> OKボタン押下時の処理 </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OKBtn_Click(object sender, RoutedEventArgs e)
        {
            //テーブル選択エラーチェック
            if (SpecifyArea.IsChecked == true && !_scoreDlg.CheckSelectAreaCount())
            {
                // With the specified-area option chosen, at least the area count the score dialog
                // checks must be selected before the adjustment can start.
                ShowMessage(_resource.getLanguage("RES_ID_AIGAIN_NO_SELECT_AREA_MESS"));
                return;
            }

            //ゲイン調整実行確認ダイアログ
            if (ShowOKCancelMessage(_resource.getLanguage("RES_ID_AIGAIN_START_MESS")) != MessageBoxResult.OK)
            {
                return;
            }

            //サーボオン確認
            ValrivelCommResult resServo = _resource.ValrivelComm.L1_AlarmNumOut();
            // A communication failure aborts without any message.
            if (resServo.Result != CONNECT_RESULT.NO_ERROR)
            {
                return;
            }
            else if (resServo.Value != "NO ALARM")
            {
                // Any alarm text other than "NO ALARM" blocks the start.
                ShowMessage(_resource.getLanguage("RES_ID_ALARM_ERR_MESS"));
                return;
            }

            // Set before Close so that Window_Closing keeps the settings dialog rather than
            // discarding it.
            IsOKPress = true;

            //データの取り込み保存
            HoldValue();
            //設定ファイル保存
            FileOperation.SaveFile<XmlAIGainSettings>(_fileName, _settingDlg.Settings, "UTF-8");

            // Close is routed to Window_Closing, which hides the window instead of destroying it.
            Close();
        }

        /// <summary> キャンセルボタン押下時の処理 </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary> ウインドウを閉じる時の処理 </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            //Close非表示
            e.Cancel = true;
            // Cancelling the close keeps the instance and its sub-dialogs alive for the next
            // showing.
            this.Hide();

            if (!IsOKPress)
            {
                //OK以外の終了時はNullを代入する
                _settingDlg = null;
            }
        }

        #region 各設定の初期化等
        /// <summary> 各設定の初期化 </summary>
        private void InitSetting()
        {
            MoveTimeValue.Minimum = 0.01;
            MoveTimeValue.Maximum = 9;
            // The format comes from the box itself, so the range label and entered values use the
            // same precision.
            MoveTimeValue.Format = MathClass.GetFormat(MoveTimeValue);
            // The label is built from the min and max formatted with Format, joined by "～", with
            // the unit text in parentheses.
            MoveTimeRange.Text = $"({GetRangeValue(MoveTimeValue)} {MoveTimeUnit.Text})";
            
            MoveAngleValue.Minimum = 1;
            MoveAngleValue.Maximum = 360;
            MoveAngleValue.Format = MathClass.GetFormat(MoveAngleValue);
            MoveAngleRange.Text = $"({GetRangeValue(MoveAngleValue)} {MoveAngleUnit.Text})";

            PrgNoValue.Minimum = 0;
            PrgNoValue.Maximum = 998; //Motion機能で使用可能な最大値とする
            PrgNoValue.Format = MathClass.GetFormat(PrgNoValue);

            //グラフ番号一覧を作成する（1～10）
            for (int i = 0; i < 10; i++)
            {
                // The items are ints 1 to 10, so SetGraphNo and HoldValue's int cast both work on
                // these values.
                GraphNoCmb.Items.Add((i + 1));
            }
        }

        /// <summary> C1数値入力ボックスの範囲取得 </summary>
        /// <param name="target">対象の数値入力ボックス</param>
        /// <returns>範囲(最小～最大)</returns>
        private string GetRangeValue(C1.WPF.C1NumericBox target)
        {
            string min = target.Minimum.ToString(target.Format);
            string max = target.Maximum.ToString(target.Format);
            // For example, with bounds 1 and 360 under a whole-number format, the result is
            // "1～360".
            return min + "～" + max;
        }

        /// <summary> 初期値設定 </summary>
        private void SetInitValue()
        {
            MoveTimeValue.Value = 1; //[sec]
            MoveAngleValue.Value = 90; //[°]
            // The same value as the maximum set in InitSetting.
            PrgNoValue.Value = 998;
            NoSpecifyArea.IsChecked = true;
        }

        /// <summary> 値の設定 </summary>
        private void SetValue()
        {
            // Mirrors HoldValue in reverse. GraphNo is not restored here, so the combo box keeps
            // its current selection.
            MoveTimeValue.Value = _aiGainData.MoveTime;
            MoveAngleValue.Value = _aiGainData.MoveAngle;
            PrgNoValue.Value = _aiGainData.PrgNo;
            if (_aiGainData.IsSpecifyArea)
            {
                SpecifyArea.IsChecked = true;
            }
            else
            {
                NoSpecifyArea.IsChecked = true;
            }
        }

        /// <summary> 得点テーブル選択時のグラフ番号の反映 </summary>
        /// <param name="no">グラフ番号</param>
        public void SetGraphNo(int no)
        {
            // Selects the combo item equal to no, which can match only the values 1 to 10.
            GraphNoCmb.SelectedValue = no; 
        }

        /// <summary> 各プロパティに値を格納する </summary>
        private void HoldValue()
        {
            _aiGainData.MoveTime = MoveTimeValue.Value;
            // The cast truncates, so for example 90.7 is stored as 90.
            _aiGainData.MoveAngle = (int)MoveAngleValue.Value;
            _aiGainData.PrgNo = (int)PrgNoValue.Value;
            _aiGainData.IsSpecifyArea = SpecifyArea.IsChecked == true;
            _aiGainData.GraphNo = (int)GraphNoCmb.SelectedValue;
        }
        #endregion

        #region メッセージ
        /// <summary> メッセージ表示 </summary>
        /// <param name="msg">メッセージ</param>
        private void ShowMessage(string msg)
        {
            // The message is owned by this window and titled with the application name loaded in
            // the constructor.
            MessageBox.Show(this, msg, AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary> メッセージ表示（確認用） </summary>
        /// <param name="msg">メッセージ</param>
        /// <returns>ボタン押下結果</returns>
        private MessageBoxResult ShowOKCancelMessage(string msg)
        {
            return MessageBox.Show(this, msg, AppName, MessageBoxButton.OKCancel, MessageBoxImage.Question);
        }
        #endregion
    }
}
