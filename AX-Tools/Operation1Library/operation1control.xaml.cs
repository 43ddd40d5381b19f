/*
 * Drives a WPF panel that sends operation commands to a connected driver through the shared
 * ValrivelComm link and shows its live status. Most button handlers follow one chain. PreCheck
 * confirms the link is open and the I/O monitor is idle, L21_ModeOut reads the current mode, and
 * mode guards or an offered mode switch follow. AlarmCheck runs before a motion command, the
 * command is sent, and any failed reply goes to ResultErrorLCommand for a message box. The JOG
 * buttons keep per-direction flags and stopwatches between press and release, and a thread-pool
 * timer re-enables them later. UpdateInfo fills the display from a DriverStatusClass snapshot and
 * falls back to SetOffLineImage.
 */
using System;
using System.Numerics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Diagnostics;
using ResourceManager;
using ValrivelCommLibrary;
using Operation1Library.Dialogs;

namespace Operation1Library
{
    /// <summary>
    /// Operation1Control.xaml の相互作用ロジック
    /// </summary>
    public partial class Operation1Control : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// リソース管理クラス
        /// </summary>
        private ResourceManager.ResourceManager _resource;
        /// <summary>
        /// アプリケーション名称
        /// </summary>
        private readonly string APP_NAME;
        /// <summary>
        /// アブソデックス通信ライブラリ
        /// </summary>
        private ValrivelComm _valrivel;

        /// <summary>
        /// 運転速度とのシンクロモード ブレーキ解除 
        /// </summary>
        private readonly string BRAKE_RELEASE = "M69";

        /// <summary>
        /// 運転速度とのシンクロモード ブレーキON 
        /// </summary>
        private readonly string BRAKE_ON = "M68";
        /// <summary>
        /// 運転モード:自動モード"M1"
        /// </summary>
        public const string MODE_M1 = "M1";
        /// <summary>
        /// 運転モード:シングルブロックモード"M2"
        /// </summary>
        public const string MODE_M2 = "M2";
        /// <summary>
        /// 運転モード:MDIモード"M3"
        /// </summary>
        public const string MODE_M3 = "M3";
        /// <summary>
        /// 運転モード:JOGモード(押してる間連続回転)"M4"
        /// </summary>
        public const string MODE_M4 = "M4";
        /// <summary>
        /// 運転モード:JOGモード(手動)"M5"
        /// </summary>
        public const string MODE_M5 = "M5";
        /// <summary>
        /// 運転モード:パルス列入力モード(C6機種のみ)"M6"
        /// </summary>
        public const string MODE_M6 = "M6";
        /// <summary>
        /// 運転モード:ネットワーク運転モード"M7"
        /// </summary>
        public const string MODE_M7 = "M7";
        /// <summary>
        /// アラームなし
        /// </summary>
        private readonly string NO_ALARM = "NO ALARM";

        /// <summary>
        /// デフォルト値"---"
        /// </summary>
        private readonly string DEFAULT_STR;

        #region JOG用変数
        /// <summary>
        /// JOG正回転ボタン押下フラグ
        /// </summary>
        private bool _jogCwDownFlg;
        /// <summary>
        /// JOG正回転経過秒数
        /// </summary>
        private Stopwatch _jogCwSw;

        /// <summary>
        /// JOG逆回転ボタン押下フラグ
        /// </summary>
        private bool _jogCcwDownFlg;
        /// <summary>
        /// JOG逆回転経過秒数
        /// </summary>
        private Stopwatch _jogCcwSw;

        /// <summary>
        /// 加速時間
        /// </summary>
        private double _jogAccTime;

        /// <summary>
        /// JOGボタン再有効化タイマー
        /// </summary>
        private System.Threading.Timer _jogTimer;
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="resource">リソース管理クラス</param>
        public Operation1Control(ResourceManager.ResourceManager resource)
        {
            // InitializeComponent must run first because every later step, SetOffLineImage
            // included, touches named controls such as PositionDeg and OperationGrid that exist
            // only after the XAML is loaded.
            InitializeComponent();
            _resource = resource;
            APP_NAME = _resource.getLanguage("RES_ID_APPNAME");
            // The communication object comes from the resource manager rather than being created
            // here, so every command in this control goes through the same ValrivelComm instance
            // that the manager holds.
            _valrivel = _resource.ValrivelComm;
            // DEFAULT_STR has to be assigned before SetOffLineImage, which writes it into every
            // display field; the placeholder text comes from the language resources.
            DEFAULT_STR = _resource.getLanguage("RES_ID_OFFLINE_VALUE");
            // The control starts offline: all fields show the placeholder and OperationGrid stays
            // disabled until UpdateInfo receives a connected status.
            SetOffLineImage();
        }

        /// <summary>
        /// 実行前チェック
        /// </summary>
        /// <returns>trueならOK</returns>
        private bool PreCheck()
        {
            // 通信の有無チェック
            if (!_valrivel.IsOpen())
            {
                // The two gates are checked in order, and the first failure shows its own message
                // and returns false. A closed link is reported before the I/O monitor is queried.
                // Every caller treats false as an abort without further messages, since the user
                // has already been told why.
                System.Windows.MessageBox.Show(Application.Current.MainWindow, _resource.getLanguage("RES_ID_NOT_CONNECT_MESSAGE"), APP_NAME,
                    MessageBoxButton.OK, MessageBoxImage.None);
                return false;
            }

            // I/Oモニタ動作チェック
            if (_valrivel.IsIoMonitorWork())
            {
                // A running I/O monitor blocks every command that goes through PreCheck, even
                // though the link itself is open.
                System.Windows.MessageBox.Show(Application.Current.MainWindow, _resource.getLanguage("RES_ID_IO_RUNNING_ERR"), APP_NAME,
                    MessageBoxButton.OK, MessageBoxImage.None);
                return false;
            }

            return true;
        }

        /// <summary>
        /// アラームチェック
        /// </summary>
        /// <returns>trueならOK</returns>
        private bool AlarmCheck()
        {
            // The alarm state is read fresh from the driver on each call. A failed read is
            // reported through ResultErrorLCommand and counts as not OK, so the calling command is
            // not sent.
            ValrivelCommResult commResult = _valrivel.L1_AlarmNumOut();
            if (commResult.Result != CONNECT_RESULT.OK)
            {
                ResultErrorLCommand(commResult);
                return false;
            }

            // Only the exact text held in NO_ALARM passes. Any other reply, such as an empty
            // string or an alarm number, blocks the caller with a warning. The comparison is
            // ordinal and case-sensitive.
            if (commResult.Value != NO_ALARM)
            {
                System.Windows.MessageBox.Show(Application.Current.MainWindow, _resource.getLanguage("RES_ID_ALARM_ERR_MESSAGE"), APP_NAME,
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            return true;
        }

        /// <summary>
        /// 「運転モード」ボタン押下時の動作
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベント情報</param>
        private void RunModeBtn_Click(object sender, RoutedEventArgs e)
        {
            // 運転モード選択画面を表示
            RunModeSelectWindow dialog = new RunModeSelectWindow(_resource);
            // The mode dialog is shown before PreCheck, so cancelling it ends the handler without
            // any driver traffic.
            dialog.Owner = Application.Current.MainWindow;
            dialog.ShowDialog();
            if (dialog.DialogResult == false)
            {
                return;
            }

            // 実行前チェック
            if (!PreCheck())
            {
                return;
            }
            
            // The current mode is read only to confirm that the driver answers. Its value is never
            // compared, so re-selecting the present mode sends that mode command again.
            ValrivelCommResult commResult = _valrivel.L21_ModeOut();
            if (commResult.Result == CONNECT_RESULT.OK)
            {
                // The dialog index is zero-based while the switch uses mode numbers. Index 0 maps
                // to case 1 (M1_AutomaticOperationMode) and index 6 to case 7
                // (M7_NetworkOperationMode). An index outside 0..6 hits the default and returns
                // without sending anything or showing a message.
                int selectModeIndex = dialog.GetSelectModeIndex() + 1;
                ValrivelCommResult commModeResult = null;
                switch (selectModeIndex)
                {
                    case 1:
                        commModeResult = _valrivel.M1_AutomaticOperationMode();
                        break;
                    case 2:
                        commModeResult = _valrivel.M2_SingleBlockMode();
                        break;
                    case 3:
                        commModeResult = _valrivel.M3_MDIMode();
                        break;
                    case 4:
                        commModeResult = _valrivel.M4_JogMode();
                        break;
                    case 5:
                        commModeResult = _valrivel.M5_JogMode();
                        break;
                    case 6:
                        commModeResult = _valrivel.M6_PulseTrainInputMode();
                        break;
                    case 7:
                        commModeResult = _valrivel.M7_NetworkOperationMode();
                        break;
                    default:
                        return;
                }

                // Only a failed mode command is reported. Success is silent, and the new mode
                // appears on the display at the next UpdateInfo call.
                if (commModeResult != null && commModeResult.Result != CONNECT_RESULT.OK)
                {
                    ResultErrorLCommand(commModeResult);
                    return;
                }
            }
            else
            {
                // A failed mode read stops here, before any mode command is sent.
                ResultErrorLCommand(commResult);
                return;
            }
        }

        /// <summary>
        /// 「原点復帰」ボタン押下時の動作
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベント情報</param>
        private void ReturnToOrigin_Click(object sender, RoutedEventArgs e)
        {
            // 実行前チェック
            if (!PreCheck())
            {
                return;
            }

            // Origin return is refused in M5 but allowed from any other mode. Unlike Start and
            // Stop, it does not require M1 or offer a switch to it.
            ValrivelCommResult commResult = _valrivel.L21_ModeOut();
            if (commResult.Result == CONNECT_RESULT.OK)
            {
                // Mode出力
                if (commResult.Value == MODE_M5)
                {
                    // 手動操作モード(サーボオン)では使用できません
                    System.Windows.MessageBox.Show(Application.Current.MainWindow, _resource.getLanguage("RES_ID_SERVO_OFF_ERR_MESS_1"), 
                        APP_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // アラームチェック
                if (!AlarmCheck())
                {
                    return;
                }

                // 原点復帰
                ValrivelCommResult commStartResult = _valrivel.S4_ReturnToOrigin();
                // The alarm check comes after the mode guard, so a driver in M5 gets the servo
                // message without an alarm query. S4_ReturnToOrigin is sent only when the alarm
                // reply is exactly NO_ALARM.
                if (commStartResult.Result != CONNECT_RESULT.OK)
                {
                    ResultErrorLCommand(commStartResult);
                    return;
                }
            }
            else
            {
                ResultErrorLCommand(commResult);
            }
        }

        /// <summary>
        /// 「プログラム選択」ボタン押下時の動作
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベント情報</param>
        private void SelectProgramBtn_Click(object sender, RoutedEventArgs e)
        {
            // プログラム選択画面を表示
            ProgramSelectWindow dialog = new ProgramSelectWindow();
            // The program number is chosen first; cancelling the dialog skips PreCheck and all
            // driver queries.
            dialog.Owner = Application.Current.MainWindow;
            dialog.ShowDialog();
            if (dialog.DialogResult == false)
            {
                return;
            }

            // 実行前チェック
            if (!PreCheck())
            {
                return;
            }

            ValrivelCommResult commResult = _valrivel.L21_ModeOut();
            if (commResult.Result == CONNECT_RESULT.OK)
            {
                // Mode出力
                if (commResult.Value == MODE_M5)
                {
                    // 手動操作モード(サーボオン)では使用できません
                    System.Windows.MessageBox.Show(Application.Current.MainWindow, _resource.getLanguage("RES_ID_SERVO_OFF_ERR_MESS_1"), 
                        APP_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Program selection needs M1. In any other mode except M5, which was rejected
                // above, SetM1Mode offers the switch. After a confirmed and successful switch, the
                // handler goes on in the same click and sends the program number. Cancel or a
                // failed switch ends it.
                if (commResult.Value != MODE_M1)
                {
                    if (!SetM1Mode(commResult))
                    {
                        return;
                    }
                }

                // プログラム選択
                ValrivelCommResult commStopResult = _valrivel.L16_NcProgOut(dialog.GetSelectPrgNum());
                // No alarm check is made before selecting a program. The number from
                // GetSelectPrgNum is passed straight to L16_NcProgOut.
                if (commStopResult.Result != CONNECT_RESULT.OK)
                {
                    ResultErrorLCommand(commStopResult);
                    return;
                }
            }
            else
            {
                ResultErrorLCommand(commResult);
            }
        }
        
        /// <summary>
        /// コマンド送信のエラーメッセージ出力
        /// </summary>
        /// <param name="commResult">アブソデックス通信結果情報</param>
        private void ResultErrorLCommand(ValrivelCommResult commResult)
        {
            // Maps a failed reply to one of three messages. TIMEOUT_NG and SENDL_NG get their own
            // texts, and every other Result value falls to the message about choosing the correct
            // driver type. Value is never inspected, and each call shows exactly one message box.
            if (commResult.Result == CONNECT_RESULT.TIMEOUT_NG)
            {
                // タイムアウトが発生しました。
                System.Windows.MessageBox.Show(Application.Current.MainWindow, _resource.getLanguage("RES_ID_TIMEOUT_ERR_MESSAGE"),
                    APP_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else if (commResult.Result == CONNECT_RESULT.SENDL_NG)
            {
                // 送信に失敗しました
                System.Windows.MessageBox.Show(Application.Current.MainWindow, _resource.getLanguage("RES_ID_SENDL_ERR_MESSAGE"),
                    APP_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                // 正しいドライバ種類を選択してください
                System.Windows.MessageBox.Show(Application.Current.MainWindow, _resource.getLanguage("RES_ID_CONNECT_ERR_MESSAGE"),
                    APP_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// 「運転」ボタン押下時の動作
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベント情報</param>
        private void StartBtn_Click(object sender, RoutedEventArgs e)
        {
            // 実行前チェック
            if (!PreCheck())
            {
                return;
            }

            // Start follows the shared pattern: it refuses M5, requires M1, checks alarms, and
            // only then sends S1_StartUp.
            ValrivelCommResult commResult = _valrivel.L21_ModeOut();
            if (commResult.Result == CONNECT_RESULT.OK)
            {
                // Mode出力
                if (commResult.Value == MODE_M5)
                {
                    // 手動操作モード(サーボオン)では使用できません
                    System.Windows.MessageBox.Show(Application.Current.MainWindow, _resource.getLanguage("RES_ID_SERVO_OFF_ERR_MESS_1"), 
                        APP_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Outside M1, a switch to M1 is offered, but the handler returns either way, so
                // even a successful switch does not start motion. The user has to press Start
                // again, and that press passes this test. The boolean from SetM1Mode is not used
                // here.
                if (commResult.Value != MODE_M1)
                {
                    SetM1Mode(commResult);
                    return;
                }

                // アラームチェック
                if (!AlarmCheck())
                {
                    return;
                }

                // 運転
                ValrivelCommResult commStartResult = _valrivel.S1_StartUp();
                // Only a failed start is reported; success gives no message.
                if (commStartResult.Result != CONNECT_RESULT.OK)
                {
                    ResultErrorLCommand(commStartResult);
                    return;
                }
            }
            else
            {
                ResultErrorLCommand(commResult);
            }
        }

        /// <summary>
        /// 自動運転モードへの変更
        /// </summary>
        /// <param name="commResult">現在のモード</param>
        /// <returns>true：正常終了、false：異常終了</returns>
        private bool SetM1Mode(ValrivelCommResult commResult)
        {
            // The confirmation text is built from the localized names of the current and target
            // modes. For a driver in M2, the change-mode message gets M2's name in slot {0} and
            // M1's name in slot {1}. A mode code that GetModeName does not know leaves a blank
            // name in the message.
            string modeM1Name = GetModeName(MODE_M1);
            string modeCommName = GetModeName(commResult.Value);
            string message = string.Format(_resource.getLanguage("RES_ID_CHANGE_MODE_MESS"), modeCommName, modeM1Name);
            // Cancel returns false without sending anything, and OK sends
            // M1_AutomaticOperationMode. A failed switch shows the M1-specific message instead of
            // going through ResultErrorLCommand, so timeouts and send errors are not told apart
            // here.
            if (System.Windows.MessageBox.Show(Application.Current.MainWindow, message, APP_NAME, 
                MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.Cancel)
            {
                return false;
            }
            
            if (_valrivel.M1_AutomaticOperationMode().Result != CONNECT_RESULT.OK)
            {
                System.Windows.MessageBox.Show(Application.Current.MainWindow, _resource.getLanguage("RES_ID_CHG_M1_ERROR_MESS"), APP_NAME,
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            // True means the driver accepted the change, which makes the caller's earlier mode
            // reading stale.
            return true;
        }

        /// <summary>
        /// 「停止」ボタン押下時の動作
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベント情報</param>
        private void StopBtn_Click(object sender, RoutedEventArgs e)
        {
            // 実行前チェック
            if (!PreCheck())
            {
                return;
            }

            // Stop uses the same gating as Start. M5 is refused, a non-M1 mode gets only a switch
            // offer before the handler ends, and any alarm reply other than NO_ALARM prevents
            // S2_ProgramStop.
            ValrivelCommResult commResult = _valrivel.L21_ModeOut();
            if (commResult.Result == CONNECT_RESULT.OK)
            {
                // Mode出力
                if (commResult.Value == MODE_M5)
                {
                    // 手動操作モード(サーボオン)では使用できません
                    System.Windows.MessageBox.Show(Application.Current.MainWindow, _resource.getLanguage("RES_ID_SERVO_OFF_ERR_MESS_1"), 
                        APP_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (commResult.Value != MODE_M1)
                {
                    SetM1Mode(commResult);
                    return;
                }

                // アラームチェック
                if (!AlarmCheck())
                {
                    return;
                }

                // プログラム停止
                ValrivelCommResult commStopResult = _valrivel.S2_ProgramStop();
                if (commStopResult.Result != CONNECT_RESULT.OK)
                {
                    ResultErrorLCommand(commStopResult);
                    return;
                }
            }
            else
            {
                ResultErrorLCommand(commResult);
            }
        }

        /// <summary>
        /// 「速度/加速時間設定」ボタン押下時の動作
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベント情報</param>
        private void SpeedAccSetBtn_Click(object sender, RoutedEventArgs e)
        {
            // 実行前チェック
            if (!PreCheck())
            {
                return;
            }

            // The dialog is seeded with the driver's current values, so both parameter reads must
            // succeed before it opens. Either failure ends the handler and no dialog appears.
            SpeedAccData data = new SpeedAccData();

            // 速度
            ValrivelCommResult commResult = _valrivel.L9_ParamDataOut(DriverStatusClass.SPEED_PRM, true);
            // Values travel as the reply strings, unchanged; this handler does no parsing or range
            // check in either direction.
            if (commResult.Result != CONNECT_RESULT.OK)
            {
                ResultErrorLCommand(commResult);
                return;
            }
            data.Speed = commResult.Value;

            // 加速時間
            commResult = _valrivel.L9_ParamDataOut(DriverStatusClass.ACC_TIME_PRM, true);
            if (commResult.Result != CONNECT_RESULT.OK)
            {
                ResultErrorLCommand(commResult);
                return;
            }
            data.AccTime = commResult.Value;

            // 速度/加速時間設定画面を表示
            SpeedAccSetWindow dialog = new SpeedAccSetWindow(_resource, data);
            dialog.Owner = Application.Current.MainWindow;
            dialog.ShowDialog();
            // Cancelling the dialog leaves both parameters as they were on the driver.
            if (dialog.DialogResult == false)
            {
                return;
            }

            // The two writes are sequential and independent. If the speed write succeeds and the
            // acceleration write fails, the driver keeps the new speed together with the old
            // acceleration time.
            SpeedAccData rtnData = dialog.GetData();
            // 速度設定
            ValrivelCommResult commParamSpeedInResult = _valrivel.L7_ParamDataIn(DriverStatusClass.SPEED_PRM, rtnData.Speed, true);
            if (commParamSpeedInResult.Result != CONNECT_RESULT.OK)
            {
                ResultErrorLCommand(commParamSpeedInResult);
                return;
            }

            // 加速時間設定
            commParamSpeedInResult = _valrivel.L7_ParamDataIn(DriverStatusClass.ACC_TIME_PRM, rtnData.AccTime, true);
            if (commParamSpeedInResult.Result != CONNECT_RESULT.OK)
            {
                ResultErrorLCommand(commParamSpeedInResult);
                return;
            }
        }

        /// <summary>
        /// 「試験運転設定」ボタン押下時の動作
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベント情報</param>
        private void TestRunBtn_Click(object sender, RoutedEventArgs e)
        {
            // The button only forwards to SettingTestRun.
            SettingTestRun();
        }

        /// <summary>
        /// 試験運転設定
        /// </summary>
        private void SettingTestRun()
        {
            // A null driver type is reported with the same not-connected message PreCheck uses,
            // before the dialog opens. The type is needed up front because the dialog and the
            // later error texts both depend on whether it is an AXD driver.
            string driverType = _resource.ConnectDriverType;
            if (driverType == null)
            {
                // 通信に失敗しました。
                System.Windows.MessageBox.Show(Application.Current.MainWindow, _resource.getLanguage("RES_ID_NOT_CONNECT_MESSAGE"),
                    APP_NAME, MessageBoxButton.OK, MessageBoxImage.None);
                return;
            }

            bool isAxdDriver = DriverTypeManager.IsAXDDriver(driverType);

            // PreCheck runs only after the user confirms the dialog, so the link state is checked
            // after the dialog closes.
            TestRunSelectWindow dialog = new TestRunSelectWindow(_resource, isAxdDriver);
            dialog.Owner = Application.Current.MainWindow;
            dialog.ShowDialog();
            if (dialog.DialogResult == false)
            {
                return;
            }

            // 実行前チェック
            if (!PreCheck())
            {
                return;
            }

            // The dialog's temporary-setting choice picks between the two paths. Both paths use
            // the AXD flag only to choose the error text.
            if (dialog.GetIsTempCheck())
            {
                SettingTempTestRun(isAxdDriver);
            }
            else
            {
                SettingPermanentTestRun(isAxdDriver);
            }
        }

        /// <summary>
        /// 【一時設定】試験運転設定
        /// </summary>
        /// <param name="isAxd">AXDならtrue</param>
        private void SettingTempTestRun(bool isAxd)
        {
            // 操作確認：サーボオン
            bool isServoOn = System.Windows.MessageBox.Show(Application.Current.MainWindow, _resource.getLanguage("RES_ID_SERVO_ON_QUESTION_MESS"), APP_NAME,
                                                         MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;

            // The servo question is asked before the setting object is created. Its answer goes to
            // SetTempInvalidEmergencyStop together with MODE_M5, and answering No still proceeds,
            // passing false.
            SettingTestRun setting = new SettingTestRun(_valrivel);
            OPERATION_RESULT result = setting.SetTempInvalidEmergencyStop(MODE_M5, isServoOn);
            // エラーメッセージを表示
            if (result != OPERATION_RESULT.OK)
            {
                // Any result other than OK is turned into text by ErrorMessage according to the
                // driver family and shown as a warning, and the success message is skipped.
                ErrorMessage em = new ErrorMessage(_resource);
                string errorMessage = em.GetMessage(result, isAxd);
                System.Windows.MessageBox.Show(Application.Current.MainWindow, errorMessage, APP_NAME,
                                  MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // 正常メッセージを表示
            System.Windows.MessageBox.Show(Application.Current.MainWindow, _resource.getLanguage("RES_ID_TEST_RUN_SET_MESS"), APP_NAME,
                                                         MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// 【常時設定】試験運転設定
        /// </summary>
        private void SettingPermanentTestRun(bool isAxd)
        {
            // The permanent path asks no servo question and passes no mode. On success it shows
            // the restart message rather than the test-run-set message that the temporary path
            // uses.
            SettingTestRun setting = new SettingTestRun(_valrivel);
            OPERATION_RESULT result = setting.SetInvalidEmergencyStop();
            // エラーメッセージを表示
            if (result != OPERATION_RESULT.OK)
            {
                ErrorMessage em = new ErrorMessage(_resource);
                string errorMessage = em.GetMessage(result, isAxd);
                System.Windows.MessageBox.Show(Application.Current.MainWindow, errorMessage, APP_NAME,
                                  MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // 正常メッセージを表示
            System.Windows.MessageBox.Show(Application.Current.MainWindow, _resource.getLanguage("RES_ID_RESTART_MESS"), APP_NAME,
                                                         MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// 「サーボON/OFF切り替え」ボタン押下時の動作
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベント情報</param>
        private void ServoSwitch_Click(object sender, RoutedEventArgs e)
        {
            // 実行前チェック
            if (!PreCheck())
            {
                return;
            }

            // The current mode decides the direction. In M5, the handler leaves M5 by restoring an
            // earlier mode; in any other mode, it enters M5.
            ValrivelCommResult commResult = _valrivel.L21_ModeOut();
            if (commResult.Result == CONNECT_RESULT.OK)
            {
                // 手動モード
                if (commResult.Value == MODE_M5)
                {
                    // Cancelling this first confirmation ends the handler before any parameter is
                    // read.
                    if (System.Windows.MessageBox.Show(Application.Current.MainWindow, _resource.getLanguage("RES_ID_SERVO_ON_QUESTION_MESS"), APP_NAME,
                                                         MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.Cancel)
                    {
                        return;
                    }
                    // サーボOFF前に出力しているModeを取得
                    ValrivelCommResult addresCommResult = _valrivel.L9_ParamDataOut(29, false);
                    // Parameter 29 is read with the second argument false, unlike the speed and
                    // acceleration reads. Its reply text is used twice: prefixed with M for the
                    // message (a reply of 2 becomes M2) and matched to choose the mode command.
                    if (addresCommResult.Result != CONNECT_RESULT.OK)
                    {
                        ResultErrorLCommand(addresCommResult);
                        return;
                    }
                    string messageMode = string.Format(_resource.getLanguage("RES_ID_MODE_CHANGE_QUESTION_MESS"), "M" + addresCommResult.Value);
                    ValrivelCommResult modeCommResult = null;
                    // Only the replies 1, 2, 6 and 7 lead to a second confirmation and a mode
                    // command. Any other reply, such as 3, 4 or 5, leaves modeCommResult null, so
                    // nothing is sent, no message appears and the driver stays in M5.
                    if (addresCommResult.Value == "1")
                    {
                        if (System.Windows.MessageBox.Show(Application.Current.MainWindow, messageMode, APP_NAME,
                            MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.Cancel)
                        {
                            return;
                        }
                        modeCommResult = _valrivel.M1_AutomaticOperationMode();
                    }
                    else if (addresCommResult.Value == "2")
                    {
                        if (System.Windows.MessageBox.Show(Application.Current.MainWindow, messageMode, APP_NAME,
                            MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.Cancel)
                        {
                            return;
                        }
                        modeCommResult = _valrivel.M2_SingleBlockMode();
                    }
                    else if (addresCommResult.Value == "6")
                    {
                        if (System.Windows.MessageBox.Show(Application.Current.MainWindow, messageMode, APP_NAME,
                            MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.Cancel)
                        {
                            return;
                        }
                        modeCommResult = _valrivel.M6_PulseTrainInputMode();
                    }
                    else if (addresCommResult.Value == "7")
                    {
                        if (System.Windows.MessageBox.Show(Application.Current.MainWindow, messageMode, APP_NAME,
                            MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.Cancel)
                        {
                            return;
                        }
                        modeCommResult = _valrivel.M7_NetworkOperationMode();
                    }
                    // The null test lets unmatched replies skip the report, while a command that
                    // was sent and failed is shown.
                    if (modeCommResult != null && modeCommResult.Result != CONNECT_RESULT.OK)
                    {
                        ResultErrorLCommand(modeCommResult);
                        return;
                    }
                }
                // 手動モード以外
                else
                {
                    // Every mode other than M5 lands here, M3 and M4 included. After confirmation,
                    // M5_JogMode is sent, and only a failure produces a message.
                    if (System.Windows.MessageBox.Show(Application.Current.MainWindow, _resource.getLanguage("RES_ID_SERVO_OFF_QUESTION_MESS"), APP_NAME,
                                                         MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.Cancel)
                    {
                        return;
                    }
                    // サーボON前モードJOG(手動)へ変更
                    ValrivelCommResult beforeOnCommResult = _valrivel.M5_JogMode();
                    if (beforeOnCommResult.Result != CONNECT_RESULT.OK)
                    {
                        ResultErrorLCommand(beforeOnCommResult);
                        return;
                    }
                }
            }
            else
            {
                ResultErrorLCommand(commResult);
            }
        }

        /// <summary>
        /// 「ブレーキ開放/ON切り替え」ボタン押下時の動作
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベント情報</param>
        private void BrakeSwitch_Click(object sender, RoutedEventArgs e)
        {
            // 実行前チェック
            if (!PreCheck())
            {
                return;
            }

            // Mode出力
            ValrivelCommResult commResult1 = _valrivel.L21_ModeOut();
            // M5 is refused, as in the other handlers. Any other mode may proceed, because the
            // handler switches to M3 itself further down.
            if (commResult1.Result == CONNECT_RESULT.OK)
            {
                // Mode出力
                if (commResult1.Value == MODE_M5)
                {
                    // 手動操作モード(サーボオン)では使用できません
                    System.Windows.MessageBox.Show(Application.Current.MainWindow, _resource.getLanguage("RES_ID_SERVO_OFF_ERR_MESS_1"), 
                        APP_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // ブレーキ状態を問い合わせる。
                bool isBreakedSelect = false;
                // The current brake selection is read in one of two ways, chosen by
                // OpertionTabModel.IsAxdDriver. This reading only preselects the dialog; the
                // user's choice decides the command.
                if (OpertionTabModel.IsAxdDriver())
                {
                    // AXDはパラメータの値のビット0を判定する
                    ValrivelCommResult axdCommRusult = _valrivel.L9_ParamDataOut(1024, true);
                    // A reply shorter than four characters is handled like a communication
                    // failure. When Result is OK in that case, ResultErrorLCommand falls to its
                    // generic driver-type message.
                    if(axdCommRusult.Result != CONNECT_RESULT.OK || axdCommRusult.Value.Length < 4)
                    {
                        ResultErrorLCommand(axdCommRusult);
                        return;
                    }
                    int brakeBit = 0;
                    // Characters 2 and 3 of the reply are parsed as one hexadecimal byte, and
                    // DriverStatusClass.Bits tests bit 0 of it. For a reply of 0001, the substring
                    // 01 parses to 1, and Bits examines bit 0 of that value. Text that is not
                    // hexadecimal sets isBreakedSelect to true.
                    if (!Int32.TryParse(axdCommRusult.Value.Substring(2, 2), System.Globalization.NumberStyles.HexNumber, null, out brakeBit))
                    {
                        isBreakedSelect = true;
                    }
                    else
                    {
                        isBreakedSelect = DriverStatusClass.Bits(brakeBit, 0) == 1;
                    }
                }
                else
                {
                    // Non-AXD drivers are queried with a status command. OldDriver switches to the
                    // older command string for the C and old driver types.
                    string commCommand = DriverStatusClass.GET_BRAKE_CMD;
                    if (OldDriver(_resource.ConnectDriverType))
                    {
                        commCommand = DriverStatusClass.GET_BRAKE_OLD_CMD;
                    }
                    ValrivelCommResult commResult2 = _valrivel.L2_BrakeStatusOut(commCommand);
                    if (commResult2.Result != CONNECT_RESULT.OK)
                    {
                        ResultErrorLCommand(commResult2);
                        return;
                    }
                    // Bit 3 of the first reply character, as taken by DriverStatusClass.Bits, sets
                    // the preselection; any other result leaves isBreakedSelect false.
                    if (DriverStatusClass.Bits(commResult2.Value[0], 3) == 1)
                    {
                        isBreakedSelect = true;
                    }
                }

                // The dialog receives the preselection before it is shown. Cancelling ends the
                // handler with the driver mode unchanged.
                BrakeSelectWindow dialog = new BrakeSelectWindow();
                dialog.SetIsBreakSelect(isBreakedSelect);
                dialog.Owner = Application.Current.MainWindow;
                dialog.ShowDialog();
                if (dialog.DialogResult == false)
                {
                    return;
                }
                // 選択値の取得
                bool isRelease = dialog.GetIsRelease();

                // モード変更
                ValrivelCommResult commResult2_1 = _valrivel.M3_MDIMode();
                // The driver is switched to M3 before the alarm check and before the brake code,
                // because the brake codes are sent as MDI data through S3_MDIdataInputAndExec. If
                // the alarm check then fails, the driver remains in M3.
                if (commResult2_1.Result != CONNECT_RESULT.OK)
                {
                    ResultErrorLCommand(commResult2_1);
                    return;
                }

                // アラームチェック
                if (!AlarmCheck())
                {
                    return;
                }

                // シンクロモード実行
                if (isRelease)
                {
                    // The dialog's choice picks BRAKE_RELEASE or BRAKE_ON. The reply is stored
                    // back into commResult1, which no longer holds the mode reading after this
                    // point.
                    commResult1 = _valrivel.S3_MDIdataInputAndExec(BRAKE_RELEASE);
                }
                else
                {
                    commResult1 = _valrivel.S3_MDIdataInputAndExec(BRAKE_ON);
                }
                if (commResult1.Result != CONNECT_RESULT.OK)
                {
                    ResultErrorLCommand(commResult1);
                    return;
                }
            }
            else
            {
                ResultErrorLCommand(commResult1);
            }
        }

        /// <summary>
        /// ドライバーが古いドライバーかをチェックします
        /// </summary>
        /// <param name="driverType">ドライバーの種類</param>
        /// <returns>true：古い、false：新しい</returns>
        private bool OldDriver(string driverType)
        {
            // Only the two listed type constants count as old. Every other value, null included,
            // returns false and so selects the newer brake command.
            if (driverType == ResourceManager.ResourceManager.C_TYPE
                || driverType == ResourceManager.ResourceManager.OLD_TYPE)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 「アラームリセット」ボタン押下時の動作
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベント情報</param>
        private void AlarmReset_Click(object sender, RoutedEventArgs e)
        {
            // 実行前チェック
            if (!PreCheck())
            {
                return;
            }

            // アラームリセット
            ValrivelCommResult commResult2_2 = _valrivel.S7_AlarmReset();
            // Alarm reset needs only PreCheck. It runs in any mode, M5 included, and does not read
            // the alarm state first.
            if (commResult2_2.Result != CONNECT_RESULT.OK)
            {
                ResultErrorLCommand(commResult2_2);
                return;
            }
        }

        /// <summary>
        /// 「JOG(CW)」ボタン押下時の動作
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベント情報</param>
        private void jogCwBtn_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // 実行前チェック
            if (!JogPreprocess())
            {
                return;
            }

            // 加速時間取得
            ValrivelCommResult commResult = _valrivel.L9_ParamDataOut(DriverStatusClass.ACC_TIME_PRM, true);
            // JogPreprocess has already confirmed the link, the absence of alarms and M4. The
            // acceleration time is re-read on every press because the release handler sizes its
            // lockout from it.
            if (commResult.Result != CONNECT_RESULT.OK)
            {
                ResultErrorLCommand(commResult);
                return;
            }
            // The value is treated as seconds, since the release handler multiplies it by 1000. If
            // it does not parse, TryParse stores 0 in _jogAccTime, which later gives a zero wait.
            double.TryParse(commResult.Value, out _jogAccTime);

            // JOG(CW)指示
            ValrivelCommResult commStopResult = _valrivel.S5_JogCW();
            if (commStopResult.Result != CONNECT_RESULT.OK)
            {
                ResultErrorLCommand(commStopResult);
                return;
            }

            // The stopwatch starts only after S5_JogCW succeeds, and the flag is set last. A
            // failed press therefore leaves _jogCwDownFlg false, and the matching mouse-up does
            // nothing. A new Stopwatch per press means each release measures from its own start.
            _jogCwSw = new Stopwatch();
            _jogCwSw.Start();

            _jogCwDownFlg = true;
        }

        /// <summary>
        /// JOGボタン押下時の事前チェックを行う
        /// </summary>
        /// <returns>trueならOK</returns>
        private bool JogPreprocess()
        {
            // 実行前チェック
            if (!PreCheck())
            {
                return false;
            }

            // アラームチェック
            if (!AlarmCheck())
            {
                return false;
            }

            // PreCheck and AlarmCheck run before the mode is read, so a closed link or an alarm
            // stops a JOG press before any mode prompt. The method returns true only when the
            // driver is already in M4.
            ValrivelCommResult commResult = _valrivel.L21_ModeOut();
            if (commResult.Result == CONNECT_RESULT.OK)
            {
                // Mode出力
                if (commResult.Value == MODE_M5)
                {
                    // 手動操作モード(サーボオン)では使用できません
                    System.Windows.MessageBox.Show(Application.Current.MainWindow, _resource.getLanguage("RES_ID_SERVO_OFF_ERR_MESS_1"), 
                        APP_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }

                // In any mode other than M4 and M5, the user is offered a switch to M4. Even a
                // successful switch returns false, so that press sends no JOG command, and the
                // next press starts motion.
                if (commResult.Value != MODE_M4)
                {
                    // {0}から{1}へ変更しますか？
                    string modeM4Name = GetModeName(MODE_M4);
                    string modeCommName = GetModeName(commResult.Value);
                    string message = string.Format(_resource.getLanguage("RES_ID_CHANGE_MODE_MESS"), modeCommName, modeM4Name);
                    if (System.Windows.MessageBox.Show(Application.Current.MainWindow, message, APP_NAME,
                        MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.Cancel)
                    {
                        return false;
                    }

                    // A failed switch shows the M4-specific message instead of going through
                    // ResultErrorLCommand.
                    if (_valrivel.M4_JogMode().Result != CONNECT_RESULT.OK)
                    {
                        System.Windows.MessageBox.Show(Application.Current.MainWindow, _resource.getLanguage("RES_ID_CHG_M4_ERROR_MESS"), APP_NAME,
                            MessageBoxButton.OK, MessageBoxImage.Warning);
                        return false;
                    }

                    return false;
                }
            }
            else
            {
                ResultErrorLCommand(commResult);
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// 「JOG(CW)」ボタン離し時の動作
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベント情報</param>
        private void jogCwBtn_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // ボタン未押下状態ならすぐ抜ける
            if (!_jogCwDownFlg)
            {
                return;
            }
            // The flag is cleared first, so a second mouse-up for the same press returns at the
            // check above and cannot stop the axis or lock the buttons twice.
            _jogCwDownFlg = false;

            // 待ち時間が経つまでボタンを押せないようにする
            jogCwBtn.IsEnabled = false;
            // Both directions are locked, not only the released one, so the opposite direction
            // cannot start during the wait. The lock is set before JogStop, so the buttons stay
            // disabled even if JogStop's PreCheck fails and no stop is sent.
            jogCcwBtn.IsEnabled = false;

            // JOG停止発行
            JogStop();

            // 経過時間の計算、加速時間に足りなかったら足りない分を足す
            long elapsed = _jogCwSw.ElapsedMilliseconds;
            // The wait is worked out in milliseconds from the acceleration time in seconds. A
            // release before accTimeMs has passed waits twice accTimeMs minus the elapsed time; a
            // later release waits accTimeMs. With 0.5 s, releasing after 200 ms gives 500 - 200 +
            // 500 = 800 ms, and releasing after 700 ms gives 500 ms.
            long accTimeMs = Convert.ToInt64(_jogAccTime * 1000);
            long waitTimeMs = 0;
            if (elapsed < accTimeMs)
            {
                waitTimeMs = accTimeMs - elapsed + accTimeMs;
            }
            else
            {
                waitTimeMs = accTimeMs;
            }

            // The wait can be negative only when _jogAccTime is negative. In that case no timer is
            // created and the buttons keep their disabled state.
            if (waitTimeMs < 0)
            {
                return;
            }

            // タイマー設定
            System.Threading.Timer timer = new System.Threading.Timer(JogTimer);
            // The timer fires once after waitTimeMs (a period of -1 turns off repeats) on a
            // thread-pool thread. Keeping it in _jogTimer holds a reference so it is not collected
            // before it fires; a later release replaces that reference.
            timer.Change(waitTimeMs, -1);
            _jogTimer = timer;
        }

        /// <summary>
        /// JOGボタン離し後に定時間ボタンを押せなくするためのタイマー
        /// </summary>
        /// <param name="o">受け渡しデータ</param>
        private void JogTimer(object o)
        {
            // The callback runs off the UI thread, so the buttons are re-enabled through
            // Dispatcher.Invoke; touching them directly from the timer thread would throw. Both
            // buttons come back together, matching the lock set on release.
            Dispatcher.Invoke(new Action(() =>
            {
                jogCwBtn.IsEnabled = true;
                jogCcwBtn.IsEnabled = true;
            }));
        }

        /// <summary>
        /// 「JOG(CCW)」ボタン押下時の動作
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベント情報</param>
        private void jogCcwBtn_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // 実行前チェック
            if (!JogPreprocess())
            {
                return;
            }

            // Same sequence as the CW press, with S6_JogCCW as the command. The acceleration time
            // goes into the shared _jogAccTime field, so the last pressed direction sets the wait
            // used on its release.
            ValrivelCommResult commResult = _valrivel.L9_ParamDataOut(DriverStatusClass.ACC_TIME_PRM, true);
            if (commResult.Result != CONNECT_RESULT.OK)
            {
                ResultErrorLCommand(commResult);
                return;
            }
            double.TryParse(commResult.Value, out _jogAccTime);

            //JOG(CCW)指示
            ValrivelCommResult commStopResult = _valrivel.S6_JogCCW();
            if (commStopResult.Result != CONNECT_RESULT.OK)
            {
                ResultErrorLCommand(commStopResult);
                return;
            }

            // CCW keeps its own stopwatch and flag, so its release never reads the CW state.
            _jogCcwSw = new Stopwatch();
            _jogCcwSw.Start();
            _jogCcwDownFlg = true;
        }

        /// <summary>
        /// 「JOG(CCW)」ボタン離し時の動作
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベント情報</param>
        private void jogCcwBtn_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // ボタン未押下状態ならすぐ抜ける
            if (!_jogCcwDownFlg)
            {
                return;
            }
            // Mirrors the CW release: the flag is cleared first, both buttons are locked, the stop
            // is sent, and the same wait formula is applied to _jogCcwSw.
            _jogCcwDownFlg = false;

            //待ち時間が経つまでボタンを押せないようにする
            jogCcwBtn.IsEnabled = false;
            jogCwBtn.IsEnabled = false;

            //JOG停止発行
            JogStop();

            //経過時間の計算、加速時間に足りなかったら足りない分を足す
            long elapsed = _jogCcwSw.ElapsedMilliseconds;
            // For a 1.2 s acceleration time, accTimeMs is 1200. A release after 300 ms waits 1200
            // - 300 + 1200 = 2100 ms, and a release after 1500 ms waits 1200 ms. An unparsed time
            // of 0 gives a 0 ms wait.
            long accTimeMs = Convert.ToInt64(_jogAccTime * 1000);
            long waitTimeMs = 0;
            if (elapsed < accTimeMs)
            {
                waitTimeMs = accTimeMs - elapsed + accTimeMs;
            }
            else
            {
                waitTimeMs = accTimeMs;
            }

            if (waitTimeMs < 0)
            {
                return;
            }

            // タイマー設定
            System.Threading.Timer timer = new System.Threading.Timer(JogTimer);
            timer.Change(waitTimeMs, -1);
            _jogTimer = timer;
        }

        /// <summary>
        /// JOG停止
        /// </summary>
        private void JogStop()
        {
            // 実行前チェック
            if (!PreCheck())
            {
                return;
            }

            // The stop goes through PreCheck like any other command. If the link closed or the I/O
            // monitor started during the press, the check shows its message and
            // S20_ContinuousRotationStop is not sent. The method returns nothing, so callers do
            // not learn the outcome.
            ValrivelCommResult commResult = _valrivel.S20_ContinuousRotationStop();
            if (commResult.Result != CONNECT_RESULT.OK)
            {
                ResultErrorLCommand(commResult);
                return;
            }
        }

        /// <summary>
        /// 表示データを更新
        /// </summary>
        /// <param name="driverStatusClass">ドライバ情報</param>
        public void UpdateInfo(DriverStatusClass driverStatusClass)
        {
            // A disconnected status resets every field and disables the operation area. The
            // connected path re-enables the area before filling the fields.
            if (!driverStatusClass.IsConnect)
            {
                SetOffLineImage();
                return;
            }

            // オフライン用画像の解除
            OperationGrid.IsEnabled = true;

            // 現在位置(deg)
            ValrivelCommResult displayValue = driverStatusClass.CurrentPosUserDegResult;
            // All six results are handled the same way. A null result resets the whole display to
            // offline and later fields are not read, while a non-OK result replaces only that one
            // field with the placeholder. Because of this order, a null speed result also blanks
            // the position and mode values written just before it.
            if(displayValue == null)
            {
                SetOffLineImage();
                return;
            }
            if (displayValue.Result == CONNECT_RESULT.OK)
            {
                PositionDeg.Text = displayValue.Value;
            }
            else
            {
                PositionDeg.Text = DEFAULT_STR;
            }

            // 現在位置(pls)
            displayValue = driverStatusClass.CurrentPosUserPlsResult;
            if (displayValue == null)
            {
                SetOffLineImage();
                return;
            }
            if (displayValue.Result == CONNECT_RESULT.OK)
            {
                PositionPls.Text = displayValue.Value;
            }
            else
            {
                PositionPls.Text = DEFAULT_STR;
            }

            // 運転モード
            displayValue = driverStatusClass.RunModeResult;
            if (displayValue == null)
            {
                SetOffLineImage();
                return;
            }
            if (displayValue.Result == CONNECT_RESULT.OK)
            {
                // The raw mode code is shown as its localized name, using the
                // RES_ID_SELECT_TEST_MODE_* keys, and painted blue. An unknown code leaves the
                // text empty but still blue. On a failed read, ClearValue drops the local blue so
                // the styled or inherited colour applies again.
                string mode = displayValue.Value;
                string rtnMode = "";
                switch (mode)
                {
                    case MODE_M1:
                        rtnMode = _resource.getLanguage("RES_ID_SELECT_TEST_MODE_M1");
                        break;
                    case MODE_M2:
                        rtnMode = _resource.getLanguage("RES_ID_SELECT_TEST_MODE_M2");
                        break;
                    case MODE_M3:
                        rtnMode = _resource.getLanguage("RES_ID_SELECT_TEST_MODE_M3");
                        break;
                    case MODE_M4:
                        rtnMode = _resource.getLanguage("RES_ID_SELECT_TEST_MODE_M4");
                        break;
                    case MODE_M5:
                        rtnMode = _resource.getLanguage("RES_ID_SELECT_TEST_MODE_M5");
                        break;
                    case MODE_M6:
                        rtnMode = _resource.getLanguage("RES_ID_SELECT_TEST_MODE_M6");
                        break;
                    case MODE_M7:
                        rtnMode = _resource.getLanguage("RES_ID_SELECT_TEST_MODE_M7");
                        break;
                }
                RunMode.Text = rtnMode;
                RunMode.Foreground = Brushes.Blue;
            }
            else
            {
                RunMode.Text = DEFAULT_STR;
                RunMode.ClearValue(TextBlock.ForegroundProperty);
            }

            // プログラムNO
            displayValue = driverStatusClass.ProgramNoResult;
            if (displayValue == null)
            {
                SetOffLineImage();
                return;
            }
            if (displayValue.Result == CONNECT_RESULT.OK)
            {
                ProgramNo.Text = displayValue.Value;
            }
            else
            {
                ProgramNo.Text = DEFAULT_STR;
            }

            // 速度
            displayValue = driverStatusClass.SpeedResult;
            if (displayValue == null)
            {
                SetOffLineImage();
                return;
            }
            if (displayValue.Result == CONNECT_RESULT.OK)
            {
                Speed.Text = displayValue.Value;
            }
            else
            {
                Speed.Text = DEFAULT_STR;
            }

            // 加速時間
            displayValue = driverStatusClass.AccTimeResult;
            if (displayValue == null)
            {
                SetOffLineImage();
                return;
            }
            if (displayValue.Result == CONNECT_RESULT.OK)
            {
                Acc.Text = displayValue.Value;
            }
            else
            {
                Acc.Text = DEFAULT_STR;
            }
        }

        /// <summary>
        /// 表示をオフライン時の状態にする
        /// </summary>
        public void SetOffLineImage()
        {
            // Resets all six display fields and the run-mode colour, so it can be called at any
            // point in UpdateInfo without leaving old values behind. Disabling OperationGrid marks
            // the panel offline until UpdateInfo turns it back on.
            PositionDeg.Text = DEFAULT_STR;
            PositionPls.Text = DEFAULT_STR;
            RunMode.Text = DEFAULT_STR;
            RunMode.ClearValue(TextBlock.ForegroundProperty);
            ProgramNo.Text = DEFAULT_STR;
            Speed.Text = DEFAULT_STR;
            Acc.Text = DEFAULT_STR;

            // 操作領域を無効化
            OperationGrid.IsEnabled = false;
        }

        /// <summary>
        /// 運転モードを表す文字列を取得する
        /// </summary>
        /// <param name="mode">モード文字列</param>
        /// <returns>運転モードを表す文字列</returns>
        private string GetModeName(string mode)
        {
            // Returns the localized name for M1 to M7 from the RES_ID_MODE_* keys, which differ
            // from the keys used in the status display. Any other text, null included, returns the
            // empty string, so the caller's message then shows a blank mode name.
            string modeStr = "";
            switch (mode)
            {
                case MODE_M1:
                    modeStr = _resource.getLanguage("RES_ID_MODE_M1");
                    break;
                case MODE_M2:
                    modeStr = _resource.getLanguage("RES_ID_MODE_M2");
                    break;
                case MODE_M3:
                    modeStr = _resource.getLanguage("RES_ID_MODE_M3");
                    break;
                case MODE_M4:
                    modeStr = _resource.getLanguage("RES_ID_MODE_M4");
                    break;
                case MODE_M5:
                    modeStr = _resource.getLanguage("RES_ID_MODE_M5");
                    break;
                case MODE_M6:
                    modeStr = _resource.getLanguage("RES_ID_MODE_M6");
                    break;
                case MODE_M7:
                    modeStr = _resource.getLanguage("RES_ID_MODE_M7");
                    break;
            }

            return modeStr;
        }
    }
}
