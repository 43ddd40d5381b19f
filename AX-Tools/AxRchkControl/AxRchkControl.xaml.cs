/*
 * Runs a static-angle resolver check from a WPF panel and shows its results. The start click first
 * validates the connection and driver, may switch an NC output parameter, and reads the serial
 * number. It then moves to the start angle on a pool thread and starts the measurement on another
 * pool thread. Two 500 ms dispatcher timers poll the RchckData object shared with Control, copy
 * its values to the screen, and react when the status leaves Start. After a normal stop the bin
 * counts are saved as text and judged. SetFileData loads a saved result into the same screen.
 */
using ValrivelCommLibrary;
using AxRchkControl.Dialogs;
using ResourceManager;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using static ResourceManager.DriverTypeManager;

namespace AxRchkControl
{
    /// <summary>
    /// Interaction logic for AxRchkControl.xaml
    /// </summary>
    public partial class AxRchkControl : UserControl
    {
        /// <summary>
        /// Three decimals, so 0.5 is shown and stored as "0.500".
        /// </summary>
        private static readonly string FORMAT = "{0:F3}";  // float formatter
        private static readonly string ALARM_DEF_VAL = "ALARM";
        /// <summary>
        /// Bin TextBlocks are found by name as prefix + index + suffix, e.g. "Three2RData15Tbk".
        /// The XAML must define one for every array index. Otherwise FindName gives null and the
        /// following .Text access throws.
        /// </summary>
        private static readonly string TBlockSfx = "Tbk";  // textblock name suffix
        private static readonly string TWO_RData = "TwoRData";
        private static readonly string THREE1_RData = "Three1RData";
        private static readonly string THREE2_RData = "Three2RData";

        private readonly ResourceManager.ResourceManager _resource;
        private readonly DriverInfo _driverInfo;
        private readonly ValrivelComm _valrivel;

        private readonly string AppName = string.Empty;

        private readonly Control _control;
        /// <summary>
        /// The same instance is handed to Control, which fills in status and measured values while
        /// the timers read them. SetFileData replaces it and passes the new one back to Control.
        /// </summary>
        private RchckData _rchkData;
        /// <summary>
        /// A DispatcherTimer raises Tick on the dispatcher it was created with; here that is the UI
        /// thread that builds this control.
        /// </summary>
        private readonly DispatcherTimer _RchkTimer = new DispatcherTimer();
        private readonly TimeSpan _RchkTimeSpan = TimeSpan.FromMilliseconds(500);
        /// <summary>
        /// True from a successful start until Stop, an error or a cancel. Stop() does nothing while
        /// it is false.
        /// </summary>
        private bool _StartFlg;
        /// <summary>
        /// Set only once the measurement phase has started. Stop uses it to tell the move-to-start
        /// phase apart from measurement.
        /// </summary>
        private bool _RchkTimerStartFlg;
        private readonly DispatcherTimer _StartMoveTimer = new DispatcherTimer();
        private readonly TimeSpan _StartMoveTimeSpan = TimeSpan.FromMilliseconds(500);
        private bool _StartMoveTimerStartFlg;

        private readonly string CRLF = "\r\n";

        /// <summary>
        /// Comes from the resource at construction; a loaded file overwrites it.
        /// </summary>
        private string _romVer;
        /// <summary>
        /// True from the start click until Control's move-to-start call returns. The simulator
        /// reads it through IsStartMove.
        /// </summary>
        private bool _StartMoveFlg;

        /// <summary>
        /// Inclusive bounds for the move wait field, checked in MoveWaitValueTbk_LostFocus.
        /// </summary>
        private int WAIT_MIN = 100;
        private int WAIT_MAX = 1000;
        /// <summary>
        /// Last wait value that passed the range check. An out-of-range entry reverts to it.
        /// </summary>
        private string _waitValue = "100";

        /// <summary>
        /// Only builds the XAML tree; the public constructor chains to it so the named elements
        /// exist before they are used.
        /// </summary>
        private AxRchkControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Control receives the same _rchkData reference, so both sides work on one object. Stop
        /// stays disabled until the first measurement tick enables it.
        /// </summary>
        public AxRchkControl(ResourceManager.ResourceManager resource, DriverInfo driverInfo) : this()
        {
            _resource = resource;
            _driverInfo = driverInfo;
            AppName = _resource.getLanguage("RES_ID_APPNAME");
            _valrivel = _resource.ValrivelComm;
            _rchkData = new RchckData();
            _control = new Control(resource, driverInfo, _rchkData);
            // The localized default alarm text is used here, while ResetViewValue later writes the
            // ALARM_DEF_VAL constant instead.
            AlarmTbk.Text = _resource.getLanguage("RES_ID_RCHK_ALARM_DEF_VAL");
            ModelTypeTbk.Text = _resource.getLanguage("RES_ID_RCHK_SERIES_DEF_VAL");
            _romVer = _resource.RomVer;
            StopBtn.IsEnabled = false;
        }
        #region シミュレータ用パブリックメソッド
        /*
         * シミュレータがアクセスするパブリックメソッド群
         */
        public bool IsStart()
        {
            // Used by the simulator to see whether a check is running.
            return _StartFlg;
        }
        public bool IsStartMove()
        {
            return _StartMoveFlg;
        }
        #endregion シミュレータ用パブリックメソッド

        /// <summary>
        /// レゾルバ計測を開始する
        /// </summary>
        async private void StartBtn_Click(object sender, RoutedEventArgs e)
        {
            // 事前チェック
            if ((await PreCheck()) == false)
            {
                // PreCheck has already shown its own message on failure, so the handler just
                // returns.
                return;
            }
            // 型式表示更新
            ModelTypeTbk.Text = _control.GetModelType(_driverInfo.DriverType);

            // ＮＣ設定出力
            if (SetNcNotOut() == false)
            {
                // SetNcNotOut reports a failed read itself. A failed write returns false here
                // without a further message.
                return;
            }

            // レゾルバパラメータチェック
            string msg = _control.ResolvTypeChk();
            // An empty result means the resolver parameters are acceptable; any other text is the
            // warning to show.
            if (msg != string.Empty)
            {
                MessageBox.Show(Application.Current.MainWindow, msg, AppName,
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // 静止角開始
            _rchkData.StartAngleValue = StartAngleNbx.Value;
            _rchkData.StepAngleValue = StepNbx.Value;
            _rchkData.StopAngleValue = StopAngleNbx.Value;
            _rchkData.MoveWaitValue = MoveWaitValueTbk.Text;
            // 表示更新データリセット
            ResetViewValue();
            // スタート
            StartTime.Text = _control.GetDateTimeNow();
            _rchkData.StartTime = StartTime.Text;
            // The stop time is cleared both on screen and in the data, so a value from the
            // previous run is not shown by UpdateRdataView.
            StopTime.Text = "";
            _rchkData.StopTime = StopTime.Text;

            // シリアル番号表示
            if (SetSerialNo() == false)
            {
                // The UI has not yet been switched to the running state, so a failure here leaves
                // nothing to undo.
                return;
            }

            MonitorStatus.Text = _resource.getLanguage("RES_ID_IO_MONITORING");
            // ボタンの有効・無効切替
            SetStartUpdateAria();
            // Both flags are raised before the move starts, so the simulator sees a running,
            // moving check from here on.
            _StartFlg = true;
            _StartMoveFlg = true;

            ProgressWindow prog = new ProgressWindow(_resource.getLanguage("RES_ID_RCHK_STARTPOG_MOVING"))
            {
                Owner = Application.Current.MainWindow
            };
            prog.Show();
            // The main window is disabled while the move runs on a pool thread, leaving only the
            // progress window visible. It is re-enabled once the awaited task ends, whatever the
            // result.
            Application.Current.MainWindow.IsEnabled = false;
            await Task.Run(() =>
            {
                StartMoveStartAng();
            });
            prog.Close();
            Application.Current.MainWindow.IsEnabled = true;

            if (_rchkData.MoveStartAngResult == RchckData.STATUS_TYPE.Err
                || _rchkData.MoveStartAngResult == RchckData.STATUS_TYPE.Cancel)
            {
                // Only Cancel restores the stopped state here. For Err, StartMoveTimerTick resets
                // the screen and shows the error message on its tick.
                if (_rchkData.MoveStartAngResult == RchckData.STATUS_TYPE.Cancel)
                {
                    _StartFlg = false;
                    MonitorStatus.Text = _resource.getLanguage("RES_ID_IO_MONITOR_STOP");
                    SetStopUpdateAria();
                }
                return;
            }

            // Not awaited: the handler returns at once, and RchkTimerTick reports progress and the
            // end of the measurement.
            Task.Run(() =>
            {
                StartRchk();
            });
        }
        /// <summary>
        /// 計測開始角への移動を開始
        /// </summary>
        private void StartMoveStartAng()
        {
            // The flag is raised before the timer starts, so the first tick is not ignored.
            _StartMoveTimerStartFlg = true;
            _StartMoveTimer.Interval = _StartMoveTimeSpan;
            _StartMoveTimer.Tick += StartMoveTimerTick;
            _StartMoveTimer.Start();
            _control.StartMoveStartAng();
            // Cleared only after Control's move call returns, so IsStartMove reports true for the
            // whole call.
            _StartMoveFlg = false;
        }
        /// <summary>
        /// 静止角レゾルバ計測開始
        /// </summary>
        private void StartRchk()
        {
            // The polling timer is running before the counts are reset and the measurement is
            // started.
            _RchkTimer.Interval = _RchkTimeSpan;
            _RchkTimer.Tick += RchkTimerTick;
            _RchkTimer.Start();
            _RchkTimerStartFlg = true;

            _control.StartRdataReset();
            _control.Start();
        }
        /// <summary>
        /// 停止
        /// </summary>
        private void Stop_Click(object sender, RoutedEventArgs e)
        {
            // The button click and the public Stop used by other callers share one path.
            Stop();
        }
        /// <summary>
        /// 停止 パブリックメソッド
        /// </summary>
        public void Stop()
        {
            // スタートになっていなければ終了
            if (_StartFlg == false)
            {
                return;
            }
            _StartFlg = false;
            MonitorStatus.Text = _resource.getLanguage("RES_ID_IO_MONITOR_STOP");
            // The UI returns to its stopped state at once, even if the move to the start angle is
            // still running.
            SetStopUpdateAria();

            // ソフトタイマ開始されていなければここで終了
            if (_RchkTimerStartFlg == false)
            {
                // During the move phase the measurement timer has not started, so no stop is sent
                // to Control and nothing is saved or judged.
                return;
            }

            // 停止指示
            _control.Stop();

            // ソフトタイマを停止する
            _RchkTimerStartFlg = false;
            // The flag is cleared before the timer stops, so any tick still queued returns without
            // acting.
            _RchkTimer.Stop();

            _StartFlg = false;
            MonitorStatus.Text = _resource.getLanguage("RES_ID_IO_MONITOR_STOP");
            StopTime.Text = _rchkData.StopTime;
            // SaveDosu and JudgeResolvChk both read the bin TextBlocks. They therefore use the
            // counts the last tick put on screen.
            SetStopUpdateAria();

            // 度数保存
            SaveDosu();

            // 判定実行
            JudgeResolvChk();
        }
        /// <summary>
        /// 開始角移動中のソフトタイマメソッド
        /// ※アプリケーションスレッドで動作
        /// </summary>
        private void StartMoveTimerTick(object sender, EventArgs e)
        {
            // ソフトタイマ開始されていなければここで終了
            if (_StartMoveTimerStartFlg == false)
            {
                // Ticks that arrive after the move is finished are ignored.
                return;
            }
            // 表示に必要な計測結果取得
            UpdateRdataView();

            // 停止していなければここで終了
            if (_rchkData.MoveStartAngResult == RchckData.STATUS_TYPE.Start)
            {
                // While the move is still in Start status the tick only refreshes the screen and
                // waits for the next one.
                return;
            }

            // ソフトタイマを停止する
            _StartMoveTimerStartFlg = false;
            // Any status other than Start ends polling; only Err gets extra handling below.
            _StartMoveTimer.Stop();

            // エラーならここで終了
            if (_rchkData.MoveStartAngResult == RchckData.STATUS_TYPE.Err)
            {
                // On a move error the UI is restored and a warning is shown. No measurement is
                // started, because StartBtn_Click returns on Err.
                _StartFlg = false;
                MonitorStatus.Text = _resource.getLanguage("RES_ID_IO_MONITOR_STOP");
                SetStopUpdateAria();
                MessageBox.Show(Application.Current.MainWindow,
                    _resource.getLanguage("RES_ID_RCHK_ERROR_MESS"), AppName,
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
        }
        /// <summary>
        /// 計測中のソフトタイマメソッド
        /// ※アプリケーションスレッドで動作
        /// </summary>
        private void RchkTimerTick(object sender, EventArgs e)
        {
            // ソフトタイマ開始されていなければここで終了
            if (_RchkTimerStartFlg == false)
            {
                return;
            }

            //シミュレータがstopするためにここで処理
            StopBtn.IsEnabled = true;

            // 表示に必要な計測結果取得
            UpdateRdataView();

            // 停止していなければここで終了
            if (_rchkData.RchckStatus == RchckData.STATUS_TYPE.Start)
            {
                // Still measuring: the screen was refreshed above; nothing else to do until the
                // status changes.
                return;
            }

            // ソフトタイマを停止する
            _RchkTimerStartFlg = false;
            // Polling ends for any non-Start status. A status that is neither Err nor Stop just
            // stops the timer and leaves the UI unchanged.
            _RchkTimer.Stop();

            // エラーならここで終了
            if (_rchkData.RchckStatus == RchckData.STATUS_TYPE.Err)
            {
                // On error the counts gathered so far are still saved, but no judgement is made.
                _StartFlg = false;
                MonitorStatus.Text = _resource.getLanguage("RES_ID_IO_MONITOR_STOP");
                SetStopUpdateAria();

                // 度数保存
                SaveDosu();

                MessageBox.Show(Application.Current.MainWindow,
                    _resource.getLanguage("RES_ID_RCHK_ERROR_MESS"), AppName,
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // 停止していれば判定開始
            if (_rchkData.RchckStatus == RchckData.STATUS_TYPE.Stop) 
            {
                // A normal end: restore the UI, save the counts and judge them, the same final
                // steps as a manual Stop.
                _StartFlg = false;
                MonitorStatus.Text = _resource.getLanguage("RES_ID_IO_MONITOR_STOP");
                SetStopUpdateAria();

                // 度数保存
                SaveDosu();

                // 判定実行
                JudgeResolvChk();
                
                return;
            }
        }
        /// <summary>
        /// レゾルバ試験度数文字列をファイル保存用に作成
        /// </summary>
        private void SaveDosu()
        {
            // Builds one line of counts separated by two spaces, e.g. "0  3  5". For three-way
            // data a "\n" separates the two groups. Any other resolver type leaves the string
            // empty.
            _rchkData.Dosu = "";
            if (_rchkData.ResType == RchckData.RES_TYPE.Res2Way)
            {
                for (var i = 0; i < _rchkData.TwoRData.Length; i++)
                {
                    TextBlock tbk = FindName(TWO_RData + i + TBlockSfx) as TextBlock;
                    _rchkData.Dosu += tbk.Text;
                    if ((i + 1) != _rchkData.TwoRData.Length)
                    {
                        _rchkData.Dosu += "  ";
                    }
                }
            }
            else if (_rchkData.ResType == RchckData.RES_TYPE.Res3Way)
            {
                for (var i = 0; i < _rchkData.Three1RData.Length; i++)
                {
                    TextBlock tbk = FindName(THREE1_RData + i + TBlockSfx) as TextBlock;
                    _rchkData.Dosu += tbk.Text;
                    if ((i + 1) != _rchkData.Three1RData.Length)
                    {
                        _rchkData.Dosu += "  ";
                    }
                }
                _rchkData.Dosu += "\n";
                for (var i = 0; i < _rchkData.Three2RData.Length; i++)
                {
                    TextBlock tbk = FindName(THREE2_RData + i + TBlockSfx) as TextBlock;
                    _rchkData.Dosu += tbk.Text;
                    if ((i + 1) != _rchkData.Three2RData.Length)
                    {
                        _rchkData.Dosu += "  ";
                    }
                }
            }
        }
        #region レゾルバ判定
        /// <summary>
        /// 計測終了後のレゾルバ試験判定
        /// 終了後のみコール
        /// </summary>
        private void JudgeResolvChk()
        {
            // 判定
            int judgeNG = 0;
            // Each judge returns a bit set of failures, and 0 means pass. A resolver type that is
            // neither two- nor three-way leaves 0 and is reported as good.
            if (_rchkData.ResType == RchckData.RES_TYPE.Res2Way)
            {
                judgeNG = Res2WayJudge();
            }
            else if (_rchkData.ResType == RchckData.RES_TYPE.Res3Way)
            {
                judgeNG = Res3WayJudge();
            }

            // 結果メッセージ作成
            string judgMsg;
            if (judgeNG == 0)
            {
                judgMsg = _resource.getLanguage("RES_ID_RCHK_GOOD_MESS");
                MessageBox.Show(Application.Current.MainWindow,
                    judgMsg, AppName,
                    MessageBoxButton.OK, MessageBoxImage.Information);
                _rchkData.Judge = judgMsg;
            }
            else
            {
                judgMsg = _resource.getLanguage("RES_ID_RCHK_NG_MESS");
                // Each set bit adds one line to the NG message. For example, judgeNG 0x05 gives
                // the NG header, then the degree-exceeded line, then the alarm line.
                if ((judgeNG & 0x01) != 0)
                {
                    judgMsg = judgMsg + CRLF + _resource.getLanguage("RES_ID_RCHK_DEG_EXCEEDED");
                }
                if ((judgeNG & 0x02) != 0)
                {
                    judgMsg = judgMsg + CRLF + _resource.getLanguage("RES_ID_RCHK_OFFSET_ONE");
                }
                if ((judgeNG & 0x04) != 0)
                {
                    judgMsg = judgMsg + CRLF + _resource.getLanguage("RES_ID_RCHK_ALARM_STR");
                }
                if ((judgeNG & 0x08) != 0)
                {
                    judgMsg = judgMsg + CRLF + _resource.getLanguage("RES_ID_SERVO_OFF_MOVE_VALUE");
                }
                MessageBox.Show(Application.Current.MainWindow,
                    judgMsg, AppName,
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                // The full message, header plus reason lines, is stored for the saved file.
                _rchkData.Judge = judgMsg;
            }
        }
        /// <summary>
        /// レゾルバ３線式試験判定
        /// 検出度数、原点オフセット、ｺﾞｰﾙﾄﾞｺｰﾄﾞｱﾗｰﾑﾋﾞｯﾄ
        /// </summary>
        private int Res3WayJudge()
        {
            // Bit 0x01 means counts in the edge bins, 0x02 a non-zero gear offset, and 0x04 a
            // non-zero alarm count. Bit 0x08 is never set here.
            int judgeNG = 0;
            // サイン信号度数
            int _dataRsz = 16;
            int[] u1Dosu = new int[_dataRsz];
            int[] u2Dosu = new int[_dataRsz];

            // サイン信号度数判定15度となし
            int u1Sum = 0;
            double u1ave_A = 0;
            double u1ave_B = 0;
            int u2Sum = 0;
            double u2ave_A = 0;
            double u2ave_B = 0;
            // Counts are read back from the on-screen TextBlocks, and text that does not parse
            // counts as 0. Bin i sits at position i-8, so bins 0..15 span -8..7. Example: bin 7 =
            // 2 and bin 8 = 2 give sum 4 and mean (2*-1 + 2*0)/4 = -0.5.
            for (int i = 0; i < _dataRsz; i++)
            {
                TextBlock tbk = FindName(THREE1_RData + i + TBlockSfx) as TextBlock;
                int.TryParse(tbk.Text, out u1Dosu[i]);
                u1Sum += u1Dosu[i];
                u1ave_A = u1Dosu[i] * (i - 8) + u1ave_A;
                TextBlock tbk2 = FindName(THREE2_RData + i + TBlockSfx) as TextBlock;
                int.TryParse(tbk2.Text, out u2Dosu[i]);
                u2Sum += u2Dosu[i];
                u2ave_A = u2Dosu[i] * (i - 8) + u2ave_A;
            }
            // With no counts the mean is forced to 0 instead of dividing by zero.
            if (u1Sum == 0)
            { u1ave_A = 0; }
            else
            { u1ave_A = u1ave_A / u1Sum; }

            if (u2Sum == 0)
            { u2ave_A = 0; }
            else
            { u2ave_A = u2ave_A / u2Sum; }

            _rchkData.Avg[0] = string.Format(FORMAT, u1ave_A);
            _rchkData.Avg[1] = string.Format(FORMAT, u2ave_A);
            Ave1Tbk.Text = _rchkData.Avg[0];
            Ave2Tbk.Text = _rchkData.Avg[1];

            // Weighted sum of squared distances from the mean. In the example, 2*(0.5)^2 +
            // 2*(0.5)^2 = 1.0.
            for (int i = 0; i < _dataRsz; i++)
            {
                // The difference is cast to float before squaring, so the squares are computed
                // from single-precision values.
                u1ave_B = u1ave_B + u1Dosu[i] * System.Math.Pow((float)(i - 8 - u1ave_A), 2.0d);
                u2ave_B = u2ave_B + u2Dosu[i] * System.Math.Pow((float)(i - 8 - u2ave_A), 2.0d);
            }

            double u1ave_C = 0;
            if (u1Sum != 0)
            {
                // The standard deviation is sqrt(sum/count); the example gives sqrt(1.0/4) = 0.5,
                // shown as "0.500". With no counts it stays 0.
                u1ave_C = System.Math.Sqrt(u1ave_B / u1Sum);
            }
            double u2ave_C = 0;
            if (u2Sum != 0)
            {
                u2ave_C = System.Math.Sqrt(u2ave_B / u2Sum);
            }
            _rchkData.Sigma[0] = string.Format(FORMAT, u1ave_C);
            _rchkData.Sigma[1] = string.Format(FORMAT, u2ave_C);
            Sigma1Tbk.Text = _rchkData.Sigma[0];
            Sigma2Tbk.Text = _rchkData.Sigma[1];

            // 数値判定 0度データ,15度データ,30度データ,180度データ,195度データ,210度データ,345度データ
            int u1SumA = u1Dosu[0] + u1Dosu[1] + u1Dosu[2] + u1Dosu[3] + u1Dosu[13] + u1Dosu[14] + u1Dosu[15];
            int u2SumA = u2Dosu[0] + u2Dosu[1] + u2Dosu[2] + u2Dosu[3] + u2Dosu[13] + u2Dosu[14] + u2Dosu[15];
            // Any count in bins 0-3 or 13-15 on either channel sets bit 0x01.
            if (u1SumA != 0 || u2SumA != 0)
            {
                judgeNG = judgeNG + 0x01;
            }
            // 原点オフセット判定
            int gsetvalue;
            // The gear offset comes from the screen text, and unparsable text counts as 0.
            int.TryParse(GearTbk.Text, out gsetvalue);
            if (gsetvalue != 0)
            {
                judgeNG = judgeNG + 0x02;
            }
            // ゴールドコードビット判定
            if (_rchkData.AlarmCnt != 0)
            {
                // Any alarm counted during the run sets bit 0x04.
                judgeNG = judgeNG + 0x04;
            }
            return judgeNG;
        }
        /// <summary>
        /// レゾルバ２線式試験判定
        /// 検出度数、原点オフセット、ｺﾞｰﾙﾄﾞｺｰﾄﾞｱﾗｰﾑﾋﾞｯﾄ
        /// </summary>
        private int Res2WayJudge()
        {
            // Two-way version: 8 bins centred on position i-3, with edge bins 0, 6 and 7. It can
            // also set 0x08 for servo-off movement.
            int judgeNG = 0;
            // サイン信号度数
            int _dataRsz = 8;
            int[] u1Dosu = new int[_dataRsz];

            // サイン信号度数変換
            int u1Sum = 0;
            double u1ave_A = 0;
            // Example: bin 3 = 4 and bin 4 = 4 give sum 8 and mean (4*0 + 4*1)/8 = 0.5. The
            // standard deviation is then sqrt((4*0.25 + 4*0.25)/8) = 0.5.
            for (int i = 0; i < _dataRsz; i++)
            {
                TextBlock tbk = FindName(TWO_RData + i + TBlockSfx) as TextBlock;
                int.TryParse(tbk.Text, out u1Dosu[i]);
                u1Sum += u1Dosu[i];
                u1ave_A = u1Dosu[i] * (i - 3) + u1ave_A;
            }
            if (u1Sum == 0)
            { u1ave_A = 0; }
            else
            { u1ave_A = u1ave_A / u1Sum; }

            _rchkData.Avg[0] = string.Format(FORMAT, u1ave_A);
            Ave1Tbk.Text = _rchkData.Avg[0];

            double u1ave_B = 0;
            for (int i = 0; i < _dataRsz; i++)
            {
                u1ave_B = u1ave_B + u1Dosu[i] * System.Math.Pow((float)(i - 3 - u1ave_A), 2.0d);
            }
            double u1ave_C = 0;
            if (u1Sum != 0)
            {
                u1ave_C = System.Math.Sqrt(u1ave_B / u1Sum);
            }
            _rchkData.Sigma[0] = string.Format(FORMAT, u1ave_C);
            Sigma1Tbk.Text = _rchkData.Sigma[0];

            // 数値判定 0度データ,15度データ,30度データ,060度データ
            int u1SumA = u1Dosu[0] + u1Dosu[6] + u1Dosu[7];
            // judgeNG is still 0 here, so the increment below sets exactly bit 0x01.
            if (u1SumA != 0)
            {
                // 自動調整機能付きドライバ時の調整実施判定
                // 調整機能付きドライバで記録して計測時に未調整ドライバで計測した場合
                // サーボオフ時検出度数番地(0015)が"0"でも判定で"0"としない
                if ((_control.IsMuDriver() && u1Dosu[7] == 0) == false)
                {
                    // On a driver for which IsMuDriver is true, a zero bin 7 suppresses the bit
                    // even if bin 0 or 6 has counts. On any other driver, counts in bin 0, 6 or 7
                    // always set it.
                    judgeNG++;
                }
            }
            // 原点オフセット判定
            int gsetvalue;
            int.TryParse(GearTbk.Text, out gsetvalue);
            if (gsetvalue != 0)
            {
                judgeNG = judgeNG + 0x02;
            }
            // ゴールドコードビット判定
            if (_rchkData.AlarmCnt != 0)
            {
                judgeNG = judgeNG + 0x04;
            }
            // サーボオフ計測
            // シリアル番号が指定の文字で
            // さらにGS1に限定ではないので装置に合わせて計算する
            bool chk = false;
            // The third character of the model name must be "2". Names of three characters or
            // fewer never qualify.
            if (2 < _resource.ModelName.Length && _resource.ModelName.Substring(2, 1) == "2")
            {
                chk = true;
            }
            bool isAxd = ResourceManager.DriverTypeManager.IsAXDDriver(_resource.ConnectDriverType);
            // Bit 0x08 is set only for GS, TS or AXD connections with that model name and a CogMax
            // of 1.0 or more.
            if (_resource.ConnectDriverType == ResourceManager.ResourceManager.GS_TYPE
                || _resource.ConnectDriverType == ResourceManager.ResourceManager.TS_TYPE
                || isAxd)
            {
                if (chk && 1.0f <= _rchkData.CogMax)
                {
                    judgeNG = judgeNG + 0x08;
                }
            }
            return judgeNG;
        }
        #endregion

        /// <summary>
        /// UIを停止状態に更新する
        /// </summary>
        private void SetStopUpdateAria()
        {
            // Diff fields are hidden on every stop; only the settings dialog shows them again.
            StartBtn.IsEnabled = true;
            ShowItemSelectBtn.IsEnabled = true;
            StartAngleNbx.IsEnabled = true;
            StopAngleNbx.IsEnabled = true;
            StepNbx.IsEnabled = true;
            MoveWaitValueTbk.IsEnabled = true;
            StopBtn.IsEnabled = false;
            DiffLabel.Visibility = Visibility.Hidden;
            DiffTbk.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// UIを動作状態に更新する
        /// </summary>
        private void SetStartUpdateAria()
        {
            // Stop is disabled as well; RchkTimerTick enables it once measurement polling begins,
            // so it cannot be clicked during the move to the start angle.
            StartBtn.IsEnabled = false;
            ShowItemSelectBtn.IsEnabled = false;
            StartAngleNbx.IsEnabled = false;
            StopAngleNbx.IsEnabled = false;
            StepNbx.IsEnabled = false;
            MoveWaitValueTbk.IsEnabled = false;
            StopBtn.IsEnabled = false;
        }
        /// <summary>
        /// サーボオフ移動画面表示選択
        /// 型式の一部が指定の文字列で
        /// さらに回転２線式レゾルバのみ表示
        /// </summary>
        private bool ShowServoOffGroup()
        {
            // ２線式のみか判定
            if (2 < _resource.ModelName.Length && _resource.ModelName.Substring(2, 1) != "2")
            {
                // A model name of two characters or fewer skips this check and goes on to the G/T
                // test.
                return false;
            }
            // 回転シリーズのみか判定
            if (_resource.ModelName.Contains("G") == false && _resource.ModelName.Contains("T") == false)
            {
                // The name must contain "G" or "T" somewhere for the servo-off group to be shown.
                return false;
            }
            return true;
        }
        /// <summary>
        /// シリアル番号取得
        /// </summary> 
        private bool SetSerialNo()
        {
            // ドライバシリアル番号表示
            ValrivelCommResult result = _valrivel.L89_ModeOut();
            // On failure the communication error is shown and the start is abandoned. On success
            // the serial number is taken from the result value.
            if (result.Result != CONNECT_RESULT.SUCCESS)
            {
                ResultErrorCommand(result);
                return false;
            }
            SerialNo.Text = result.Value;

            return true;
        }
        /// <summary>
        /// 計測開始前チェック
        /// </summary>
        private async Task<bool> PreCheck()
        {
            // The checks run in order: connection open, driver type confirmed, then XS rejected.
            // The first failure shows its message and stops the start.
            if (_valrivel.IsOpen() == false)
            {
                MessageBox.Show(Application.Current.MainWindow,
                    _resource.getLanguage("RES_ID_NOT_CONNECT_MESSAGE"), AppName,
                    MessageBoxButton.OK, MessageBoxImage.None);
                return false;
            }

            // 警告ダイアログあり
            if ((await ChkDriverTypeAsync(_resource.ConnectDriverType, _driverInfo.DriverType, _resource, "RES_ID_DRIVER_TYPE_WARNING")) == false)
            {
                // The driver type check may show a warning dialog; false means the start should
                // not go on.
                return false;
            }

            // 通信ドライバがXSはエラー
            if (IsXsDriver())
            {
                MessageBox.Show(Application.Current.MainWindow,
                    _resource.getLanguage("RES_ID_XS_TYPE_ERR"), AppName,
                    MessageBoxButton.OK, MessageBoxImage.None);
                return false;
            }

            return true;
        }
        public bool IsXsDriver()
        {
            // The connected driver type is compared with the XS constant.
            if (_resource.ConnectDriverType == ResourceManager.ResourceManager.XS_TYPE)
            {
                return true;
            }
            return false;
        }
        public bool IsCOldDriver()
        {
            // True for the C and OLD driver types, which use a different parameter number in
            // SetNcNotOut.
            if (_resource.ConnectDriverType == ResourceManager.ResourceManager.C_TYPE
                || _resource.ConnectDriverType == ResourceManager.ResourceManager.OLD_TYPE)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 計測に必要なシャフト出力無に出力変更
        /// </summary>
        public bool SetNcNotOut()
        {
            // Connections whose type contains "EX" skip the parameter check entirely and count as
            // success.
            if (_resource.ConnectDriverType.Contains("EX") == false)
            {
                // パラメータ番号
                int paramOut = 26;
                // 古いRA型式はパラメータ番号が違うので変更
                if (IsCOldDriver())
                {
                    // Example: a C or OLD driver checks parameter 32, and every other checked
                    // driver checks 26.
                    paramOut = 32;
                }

                ValrivelCommResult result;
                // パラメータ読込
                result = _valrivel.L9_ParamDataOut(paramOut, false);
                // A failed read shows the communication error and aborts. A successful read with
                // any value other than "2" leaves the parameter untouched.
                if (result.Result == CONNECT_RESULT.SUCCESS)
                {
                    // Value "2" blocks the measurement, so the user is warned with the parameter
                    // number and the value is rewritten to "1".
                    if (result.Value == "2")
                    {
                        // 出力無しでないとレゾルバの計測が出来ないので出力無に変更
                        string Msg = string.Format(_resource.getLanguage("RES_ID_NC_PRG_OUT_MESSAGE"), paramOut.ToString());
                        MessageBox.Show(Application.Current.MainWindow, Msg, AppName,
                            MessageBoxButton.OK, MessageBoxImage.Warning);
                        // 出力無
                        result = _valrivel.L7_ParamDataIn(paramOut, "1", false);
                        if (result.Result != CONNECT_RESULT.SUCCESS)
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    ResultErrorCommand(result);
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// 通信エラー時のメッセージ表示
        /// </summary>
        private void ResultErrorCommand(ValrivelCommResult commResult)
        {
            // TIMEOUT and SENDL_ERR get their own messages; every other result shows the general
            // connection error.
            if (commResult.Result == CONNECT_RESULT.TIMEOUT)
            {
                MessageBox.Show(Application.Current.MainWindow,
                    _resource.getLanguage("RES_ID_TIMEOUT_ERR_MESSAGE"), AppName,
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (commResult.Result == CONNECT_RESULT.SENDL_ERR)
            {
                MessageBox.Show(Application.Current.MainWindow,
                    _resource.getLanguage("RES_ID_SENDL_ERR_MESSAGE"), AppName,
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            MessageBox.Show(Application.Current.MainWindow,
                _resource.getLanguage("RES_ID_CONNECT_ERR_MESSAGE"), AppName,
                MessageBoxButton.OK, MessageBoxImage.Warning);
        }
        /// <summary>
        /// 表示初期化
        /// </summary>
        private void ResetViewValue()
        {
            // Which bin group is visible follows the type Control reports for display. The second
            // mean and sigma fields are only shown for three-way.
            RchckData.RES_TYPE SelectType = _control.GetViewResolvType();
            if (SelectType == RchckData.RES_TYPE.Res2Way)
            {
                TwoStepGroup.Visibility = Visibility.Visible;
                ThreeStepGroup.Visibility = Visibility.Hidden;
                Ave2Tbk.Visibility = Visibility.Hidden;
                Sigma2Tbk.Visibility = Visibility.Hidden;
            }
            else if (SelectType == RchckData.RES_TYPE.Res3Way)
            {
                ThreeStepGroup.Visibility = Visibility.Visible;
                TwoStepGroup.Visibility = Visibility.Hidden;
                Ave2Tbk.Visibility = Visibility.Visible;
                Sigma2Tbk.Visibility = Visibility.Visible;
            }
            // 回転方式のシリーズのみサーボオフ移動の結果を出力する
            // さらに初期表示はさせないのでここにいれる
            if (ShowServoOffGroup())
            {
                // The servo-off group is set on every reset, overriding a choice made earlier in
                // the settings dialog.
                ServoOffMoveGroup.Visibility = Visibility.Visible;
            }
            else
            {
                ServoOffMoveGroup.Visibility = Visibility.Hidden;
            }

            // Screen fields and their copies in the shared data are zeroed together, so a saved
            // file never mixes old and new values.
            Ave1Tbk.Text = "0";
            Ave2Tbk.Text = "0";
            _rchkData.Avg[0] = "0";
            _rchkData.Avg[1] = "0";
            Sigma1Tbk.Text = "0";
            Sigma2Tbk.Text = "0";
            _rchkData.Sigma[0] = "0";
            _rchkData.Sigma[1] = "0";

            GearTbk.Text = "0";
            _rchkData.GearInt = 0;
            AlarmCntTbk.Text = "0";
            _rchkData.AlarmCnt = 0;
            X1Tbk.Text = "0";
            _rchkData.X1 = "0";
            X132Tbk.Text = "0";
            _rchkData.X132 = "0";
            DiffTbk.Text = "0";
            _rchkData.Diff = "0";
            MaxDiffTbk.Text = "0";
            _rchkData.MaxDiff = "0";
            // Unlike the constructor, the reset writes the fixed "ALARM" constant rather than the
            // localized default.
            AlarmTbk.Text = ALARM_DEF_VAL;

            // All three bin groups are zeroed whatever the resolver type, since the visible group
            // can change between runs.
            for (var i = 0; i < _rchkData.TwoRData.Length; i++)
            {
                TextBlock tbk = FindName(TWO_RData + i + TBlockSfx) as TextBlock;
                tbk.Text = "0";
            }
            for (var i = 0; i < _rchkData.Three1RData.Length; i++)
            {
                TextBlock tbk = FindName(THREE1_RData + i + TBlockSfx) as TextBlock;
                tbk.Text = "0";
            }
            for (var i = 0; i < _rchkData.Three2RData.Length; i++)
            {
                TextBlock tbk = FindName(THREE2_RData + i + TBlockSfx) as TextBlock;
                tbk.Text = "0";
            }
        }
        /// <summary>
        /// UIを更新する
        /// </summary>
        private void UpdateRdataView()
        {
            // Copies the shared data to the screen. It is called on the UI thread from both timer
            // ticks and from SetFileData.
            NowAngleTbk.Text = _rchkData.NowAngle;
            MoveAngleTbk.Text = _rchkData.MoveAngle;
            GearTbk.Text = _rchkData.GearInt.ToString();
            AlarmCntTbk.Text = _rchkData.AlarmCnt.ToString();
            X1Tbk.Text = _rchkData.X1;
            X132Tbk.Text = _rchkData.X132;
            DiffTbk.Text = _rchkData.Diff;
            MaxDiffTbk.Text = _rchkData.MaxDiff;
            AlarmTbk.Text = _rchkData.AlarmStr;
            StopTime.Text = _rchkData.StopTime;

            // Every bin TextBlock is refreshed from the arrays. This is where SaveDosu and the
            // judges later read their counts.
            for (var i = 0; i < _rchkData.TwoRData.Length; i++)
            {
                TextBlock tbk = FindName(TWO_RData + i + TBlockSfx) as TextBlock;
                tbk.Text = _rchkData.TwoRData[i].ToString();
            }
            for (var i = 0; i < _rchkData.Three1RData.Length; i++)
            {
                TextBlock tbk = FindName(THREE1_RData + i + TBlockSfx) as TextBlock;
                tbk.Text = _rchkData.Three1RData[i].ToString();
            }
            for (var i = 0; i < _rchkData.Three2RData.Length; i++)
            {
                TextBlock tbk = FindName(THREE2_RData + i + TBlockSfx) as TextBlock;
                tbk.Text = _rchkData.Three2RData[i].ToString();
            }
        }
        #region リソース
        /// <summary>
        /// 表示する項目を選択
        /// </summary>
        private void ShowItemSelectButton_Click(object sender, RoutedEventArgs e)
        {
            // The dialog is prefilled from what is visible now, and its choices are applied only
            // when it closes with OK.
            SettingWindow dlg = new SettingWindow()
            {
                Owner = Application.Current.MainWindow
            };
            SetSettingWindowData(dlg);
            dlg.ShowDialog();
            // DialogResult false means the dialog was cancelled, so the panel layout is left as it
            // was.
            if (dlg.DialogResult == false)
            {
                return;
            }

            SetViewDlgSetting(dlg);
        }
        private void SetViewDlgSetting(SettingWindow dlg)
        {
            // Checking servo-off also shows the Diff fields. Unchecking hides only the group and
            // leaves their visibility alone.
            if (dlg.ServoOffMoveChk.IsChecked.Value)
            {
                ServoOffMoveGroup.Visibility = Visibility.Visible;
                DiffLabel.Visibility = Visibility.Visible;
                DiffTbk.Visibility = Visibility.Visible;
            }
            else
            {
                ServoOffMoveGroup.Visibility = Visibility.Hidden;
            }
            if (dlg.MoveWaitChk.IsChecked.Value)
            {
                MoveWaitGroup.Visibility = Visibility.Visible;
            }
            else
            {
                MoveWaitGroup.Visibility = Visibility.Hidden;
            }
        }
        private void SetSettingWindowData(SettingWindow dlg)
        {
            // Each checkbox mirrors whether its group is visible at the moment.
            if (ServoOffMoveGroup.Visibility == Visibility.Visible)
            {
                dlg.ServoOffMoveChk.IsChecked = true;
            }
            else
            {
                dlg.ServoOffMoveChk.IsChecked = false;
            }
            if (MoveWaitGroup.Visibility == Visibility.Visible)
            {
                dlg.MoveWaitChk.IsChecked = true;
            }
            else
            {
                dlg.MoveWaitChk.IsChecked = false;
            }

        }
        /// <summary>
        /// 移動待ち時間の範囲チェック
        /// </summary>
        private void MoveWaitValueTbk_LostFocus(object sender, RoutedEventArgs e)
        {
            // 範囲チェック
            int min = WAIT_MIN;
            int max = WAIT_MAX;
            // Starts as an error; RangeIntCheck clears it only for an integer within the bounds.
            bool rangeError = true;
            RangeIntCheck(MoveWaitValueTbk.Text, min, max, ref rangeError);
            // Example: "50" or "abc" fails the 100..1000 range check, shows the range message, and
            // restores the last accepted value, at first "100".
            if (rangeError)
            {
                // 範囲エラーの場合入力前の値に戻す
                string msg = string.Format(
                    _resource.getLanguage("RES_ID_MESS_RANGE_ERROR_2"), min, max);
                MessageBox.Show(Window.GetWindow(this), msg, AppName,
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                MoveWaitValueTbk.Text = _waitValue.ToString();
                return;
            }
            // 入力後の値を保存
            _waitValue = MoveWaitValueTbk.Text;
        }
        /// <summary>
        /// キー押下
        /// 入力時のエンターのみ処理
        /// </summary>
        private void MoveWaitValueTbk_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter runs the same validation as leaving the field, so a typed value is checked
            // without moving focus.
            if (e.Key == Key.Enter)
            {
                MoveWaitValueTbk_LostFocus(sender, e);
            }
        }
        private static int RangeIntCheck(string target, int min, int max, ref bool error)
        {
            int input;
            // The error flag is only ever cleared here, never set, so the caller must pass it in
            // as true. The parsed value, 0 if parsing fails, is returned but the caller ignores
            // it.
            if (int.TryParse(target, out input))
            {
                if (min <= input && input <= max)
                {
                    error = false;
                }
            }
            return input;
        }
        #endregion

        #region ファイル保存

        public RchckData GetRchkData()
        {
            // Returns the live shared object, not a copy, for the file-saving code.
            return _rchkData;
        }

        public string GetSerialNo()
        {
            return SerialNo.Text;
        }
        public string GetRomVer()
        {
            return _romVer;
        }
        /// <summary>
        /// ファイルから読み込んだデータを反映
        /// </summary>
        public void SetFileData(RchckData rchkData, string serialNo, string driverType, string modelName, string romVer)
        {
            // These values are shown as loaded and replace those of the connected driver.
            _romVer = romVer;
            SerialNo.Text = serialNo;
            // The model type is rebuilt from the file values, e.g. "ABC" and "GS" give "ABC[GS]".
            rchkData.ModelType = modelName + '[' + driverType + ']';
            ModelTypeTbk.Text = rchkData.ModelType;
            StartTime.Text = rchkData.StartTime;
            Ave1Tbk.Text = rchkData.Avg[0];
            Sigma1Tbk.Text = rchkData.Sigma[0];
            if (rchkData.ResType == RchckData.RES_TYPE.Res3Way)
            {
                Ave2Tbk.Text = rchkData.Avg[1];
                Sigma2Tbk.Text = rchkData.Sigma[1];
            }
            // 改行は無視して数値に変換後に制限されているデータ数のみを画面に割当
            int[] _dosu = Array.ConvertAll<string, int>(rchkData.Dosu.Replace("\n", string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries), s => int.Parse(s));
            if (rchkData.ResType == RchckData.RES_TYPE.Res2Way)
            {
                // The arrays are filled only if enough values were parsed; otherwise they keep
                // whatever the loaded object already held.
                if (_dosu.Length >= rchkData.TwoRData.Length)
                {
                    Array.Copy(_dosu, rchkData.TwoRData, rchkData.TwoRData.Length);
                }
            }
            else if (rchkData.ResType == RchckData.RES_TYPE.Res3Way)
            {
                if (_dosu.Length >= (rchkData.Three1RData.Length + rchkData.Three2RData.Length))
                {
                    Array.Copy(_dosu, rchkData.Three1RData, rchkData.Three1RData.Length);
                    // The second group is taken from the values right after the first, e.g. with
                    // 16 + 16 bins, values 16..31.
                    Array.Copy(_dosu, rchkData.Three1RData.Length, rchkData.Three2RData, 0, rchkData.Three2RData.Length);
                }
            }
            // 計測数が記録されている場合は計測数のデータを表示に割当
            if (0 < rchkData.DataCnt && rchkData.DataCnt <= rchkData.Alm.Length)
            {
                // When DataCnt is within 1..Alm.Length, the last recorded sample (index DataCnt-1)
                // supplies the X1, X132 and alarm display values.
                rchkData.X1 = rchkData.X1Data[(rchkData.DataCnt
                    - 1)].ToString();
                rchkData.X132 = rchkData.X132Data[rchkData.DataCnt
                    - 1].ToString();
                rchkData.AlarmStr = rchkData.Alm[rchkData.DataCnt
                    - 1];
            }
            // その他データを表示に割当
            rchkData.NowAngle = NowAngleTbk.Text;
            // These fields are taken from what the screen already shows, so UpdateRdataView writes
            // them back unchanged.
            rchkData.MoveAngle = MoveAngleTbk.Text;
            rchkData.Diff = DiffTbk.Text;
            rchkData.MaxDiff = MaxDiffTbk.Text;

            // 割り当てたデータをコントローラクラスにセット
            _rchkData = rchkData;
            // Control is pointed at the loaded object so both sides keep sharing one instance.
            _control.SetRchckData(_rchkData);

            // The screen is refreshed from the loaded data; means and sigmas were set directly
            // above.
            UpdateRdataView();
        }
        #endregion
    }
}
