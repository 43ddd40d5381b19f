using ValrivelCommLibrary;
using AiGainControl.Dialogs;
using AiGainControl.Models;
using MonitorSpeedControl;
using ResourceManager;
using ResourceManager.XML;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace AiGainControl
{
    public class AIGain
    {
        private ResourceManager.ResourceManager _resource;
        /// <summary>
        /// Taken from the resource manager in the constructor and never replaced. Every driver
        /// command in this class, from the pre-checks to program deletion, goes through this one
        /// connection.
        /// </summary>
        private ValrivelComm _valrivelComm;
        private readonly DriverInfo _driverInfo;
        /// <summary>
        /// Caption used by every message box this class shows. It is resolved once, so a later
        /// language change does not reach it.
        /// </summary>
        private readonly string AppName;
        /// <summary>
        /// Created once per instance. CheckAIGain and ShowScoreTable call BackUpParam on it, and
        /// the same object is handed to AIGainExceptionManager and ScoreTableDialog, so all three
        /// work on one set of saved parameters.
        /// </summary>
        private RestoreParamManager _restoreParam;
        /// <summary>
        /// Created on the first ShowAIGainDialog call and then reused. Later calls show the same
        /// dialog instance, so the file name given on later calls is not passed to it again.
        /// </summary>
        private AIGainDialog _dlg;
        private ScoreTableDialog _scoreTableDlg;
        /// <summary>
        /// Replaced on every ShowAIGainDialog call. The constructor value is only used if
        /// ShowScoreTable runs before any dialog has been shown.
        /// </summary>
        private MonitorSpeedControl.MonitorSpeedControl _speedView;
        /// <summary>
        /// Copied from the initial dialog after OK. PreMotorOnlyOnceToVALRIVELExec later writes
        /// Resolution into it, and CalcAIGainScore depends on that write having happened first.
        /// </summary>
        private AIGainValue _aiGainValues;
        /// <summary>
        /// Selection grid from the initial dialog, indexed [G1, G2]. AIGainAreaCtrl reads indices 0
        /// to 15 in both directions.
        /// </summary>
        private AreaSelectCellData[,] _scoreTables;
        private XmlAIGainSettings _settingValues;
        /// <summary>
        /// Set for each run and for each waveform reget, and never cleared. Once a run has
        /// happened, WriteParam reports errors through its dispatcher even when called from the UI
        /// thread.
        /// </summary>
        private ProgressDialog _progressDlg;
        /// <summary>
        /// Holds the score table, the search and maximum cells, and the current Prm67 and Prm72
        /// strings. InitAIGainExecInfo replaces it at the start of every run, so earlier scores are
        /// dropped unless the score table has kept them.
        /// </summary>
        private AIGainExecData _aiGainData;
        /// <summary>
        /// Loaded per run for the connected driver type. A null table ends ShowAIGainDialog before
        /// any measurement. GetAutoTuningG2, IsPIDRangeIn and the range-over marking all read it.
        /// </summary>
        private AIGainTableInfo _gainTable;
        /// <summary>
        /// The cell currently being evaluated. Many methods read it implicitly, and AIGainGetWave,
        /// the alarm path and the range-over handlers store it into _aiGainData and then replace it
        /// with an empty cell. Any G1/G2 needed afterwards must therefore be captured before those
        /// calls.
        /// </summary>
        private ScoreTableCellData _scoreData;
        /// <summary>
        /// Recreated for every run after the initial dialog's OK. Failure paths store an exception
        /// code here, and the Loaded handler later asks it to run the abnormal-end routine and
        /// whether the score table should still appear.
        /// </summary>
        private AIGainExceptionManager _expManager;
        /// <summary>
        /// True while either progress dialog's Loaded handler is running, including the work after
        /// the worker thread finishes. It is exposed through IsStart.
        /// </summary>
        private bool _startFlg;

        /// <summary>実行用プログラム</summary>
        private readonly string _prgForRun = "N1G105;N2G92.1A0;N3G11;N4G91.1;N5A-{0}F{1};N6G4P{2};N7A{3}F{4};N8M30;";
        /// <summary>Alarm検出用プログラム</summary>
        private readonly string _prgForAlm = "N1G105;N2G92.1A0;N3G11;N4G91.1;N5A{0}F{1};N6A-{2}F{3};N7M30;";

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="resource">共通リソース</param>
        /// <param name="driverInfo">接続ドライバ情報</param>
        /// <param name="speedView">表示速度チャートViewボードエリア</param>
        public AIGain(ResourceManager.ResourceManager resource, DriverInfo driverInfo, MonitorSpeedControl.MonitorSpeedControl speedView)
        {
            _resource = resource;
            _driverInfo = driverInfo;
            AppName = _resource.getLanguage("RES_ID_APPNAME");
            _valrivelComm = resource.ValrivelComm;
            // Built here rather than per run, so a backup taken in CheckAIGain is still available
            // to the run that follows and to the score table dialog.
            _restoreParam = new RestoreParamManager(_resource);
            _speedView = speedView;
        }

        /// <summary>
        /// 自動ゲイン調整前処理
        /// </summary>
        /// <returns></returns>
        public async Task<bool> CheckAIGain()
        {
            // ドライバ接続＆接続ドライバ機種判定処理
            if (!await PreCheck()) return false;

            // 接続ドライバ機種判定(詳細)
            CheckType();

            // ドライバ機種判定
            if (!CheckDriver()) return false;

            // G1G2判定
            if (!IsG1G200()) return false;

            // サーボオフ処理(手動調整モード(M5))
            if (!CheckServoOff()) return false;

            // 発生中のアラームの有無の判定
            if (!PreCheckAlarm()) return false;

            // パラメータ退避
            if (!_restoreParam.BackUpParam()) return false;

            // The steps are ordered so that the parameter backup happens only after the
            // connection, model, G1G200 mode, servo-off and alarm state have all been accepted.
            // Any earlier failure returns false without saving anything. CheckType runs between
            // the checks, but its outcome does not affect the result.
            return true;
        }

        #region 自動調整前処理
        /// <summary>
        /// ドライバ接続＆接続ドライバ機種判定処理
        /// </summary>
        /// <returns></returns>
        private async Task<bool> PreCheck()
        {
            // ドライバとの接続判定
            if (!_valrivelComm.IsOpen())
            {
                // These checks run on the UI thread before any progress dialog exists, so they use
                // ShowMessage directly rather than ShowMessageInvoke.
                ShowMessage(_resource.getLanguage("RES_ID_NOT_CONNECT_MESSAGE"));
                return false;
            }

            // 接続ドライバ機種判定
            if (!await DriverTypeManager.ChkDriverTypeAsync(_resource.ConnectDriverType,
                _driverInfo.DriverType, _resource, "RES_ID_DRIVER_TYPE_WARNING"))
                return false;

            return true;
        }

        /// <summary>
        /// ドライバ機種判定
        /// </summary>
        /// <returns></returns>
        private bool CheckDriver()
        {
            // The case guards compare against ResourceManager constants one by one, which works
            // like an if-chain. Only the MU, TS, TH and XS types pass; any other type gets the
            // warning message and stops CheckAIGain.
            switch (_driverInfo.DriverType)
            {
                case var _ when _driverInfo.DriverType == ResourceManager.ResourceManager.MU_TYPE:
                case var _ when _driverInfo.DriverType == ResourceManager.ResourceManager.TS_TYPE:
                case var _ when _driverInfo.DriverType == ResourceManager.ResourceManager.TH_TYPE:
                case var _ when _driverInfo.DriverType == ResourceManager.ResourceManager.XS_TYPE:
                    return true;
                default:
                    ShowMessage(_resource.getLanguage("RES_ID_NOT_TS_TH_MU_XS_TYPE_MESSAGE"));
                    return false;
            }
        }

        /// <summary>
        /// 接続ドライバ機種判定(詳細)
        /// </summary>
        /// <returns></returns>
        private void CheckType()
        {
            // ドライバ機種がアドバンスでない場合
            if (_driverInfo.DriverType.IndexOf("EX") == -1)
            {
                //NCプログラム実行スイッチを取得
                var prgNo = GetParamNo();
                // Applies only when the driver type string has no "EX" in it. The parameter read
                // is 32 for C_TYPE and 26 for every other type, as chosen by GetParamNo.
                var result = _valrivelComm.L9_ParamDataOut(prgNo);
                // When the read succeeds and the value is exactly "2", the user is warned and "1"
                // is written to the same parameter. A failed read, or any other value, leaves the
                // parameter untouched. The method returns nothing, so CheckAIGain continues either
                // way.
                if (result.Result == CONNECT_RESULT.RESULT_OK && result.Value == "2")
                {
                    //NC起動スイッチを有効に変更
                    MessageBox.Show(Application.Current.MainWindow, string.Format(_resource.getLanguage("RES_ID_NC_PRG_OUT_MESSAGE"), prgNo.ToString()), AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
                    var res = _valrivelComm.L7_ParamDataIn(prgNo, "1", false);
                    return;
                }
            }
        }

        /// <summary>
        /// パラメータ番号取得
        /// </summary>
        /// <returns></returns>
        private int GetParamNo()
        {
            //Cタイプは32
            if (_driverInfo.DriverType == ResourceManager.ResourceManager.C_TYPE) return 32;

            // Any type that is not C_TYPE, including types CheckDriver later rejects, gets 26.
            return 26;  //それ以外は26
        }

        /// <summary>
        /// G1G200の判定
        /// 自動調整に使うパラメータが機種により使用情報が異なるのと、動作方法が異なるため
        /// MUタイプ以外はG1G200の設定にて判定可能だが、MUタイプの場合はパラメータ番号が設定できないので各パラメータを読み込mu形式
        /// </summary>
        /// <returns></returns>
        private bool IsG1G200()
        {
            // MU形式の場合
            if (IsMuType())
            {
                // A failed read of either 101 or 102 returns false without a message, unlike a
                // failed write, which shows RES_ID_G1G200_ERR_MESSAGE.
                var prm101Out = _valrivelComm.L9_ParamDataOut(101);
                if (prm101Out.Result != CONNECT_RESULT.RESULT_OK) return false;
                var prm102Out = _valrivelComm.L9_ParamDataOut(102);
                if (prm102Out.Result != CONNECT_RESULT.RESULT_OK) return false;

                //101の0は単独軸制御
                if (prm101Out.Value == "0" && prm102Out.Value == "0") return true;

                //基本軸に対しG1G200を単独軸制御に書く込む
                if (WriteG1G200()) return true;

                // Reached only when 101 or 102 was not "0" and rewriting both to "0" failed.
                ShowMessage(_resource.getLanguage("RES_ID_G1G200_ERR_MESSAGE"));
                return false;
            }

            //MU形式以外の場合
            var prm1015Out = _valrivelComm.L9_ParamDataOut(1015, true);
            //G1G200区分をOTAセッティングにて確認
            if (!int.TryParse(prm1015Out.Result != CONNECT_RESULT.RESULT_OK ? "FF" : prm1015Out.Value,
                System.Globalization.NumberStyles.HexNumber, null, out int prm1015Value)) return false;

            // bit1〜bit7、bit10
            if ((prm1015Value & 0x4FE) != 0x000)
            {
                // NG
                ShowMessage(_resource.getLanguage("RES_ID_NOT_G1G200_MESSAGE"));
                // A failed read is parsed as "FF", so it still reaches the mask test: 0xFF & 0x4FE
                // = 0xFE, which is not zero, so the user sees the NG message. An unparsable
                // success value returns false silently. A read of "2" gives 2 & 0x4FE = 2 and is
                // also rejected.
                return false;
            }
            // Only a hex value with all masked bits clear, such as "0", "1" or "300", passes.
            return true;
        }

        /// <summary>
        /// ドライバ機種がMU形式か？
        /// MUの際、パラメータ番号が設定できないのでこの判定を用いる
        /// </summary>
        /// <returns></returns>
        private bool IsMuType()
        {
            return _driverInfo.DriverType == ResourceManager.ResourceManager.MU_TYPE;
        }

        /// <summary>
        /// 基本軸に対しG1G200を単独軸制御に書く込む
        /// ※単独軸制御で通信に渡す場合
        /// </summary>
        private bool WriteG1G200()
        {
            //パラメータ書き込み
            var prm101In = _valrivelComm.L7_ParamDataIn(101, "0", false);
            // Parameter 101 is written before 102. If 101 fails, 102 is not attempted; if 102
            // fails, 101 has already been changed to "0".
            if (prm101In.Result != CONNECT_RESULT.RESULT_OK) return false;
            var prm102In = _valrivelComm.L7_ParamDataIn(102, "0", false);
            if (prm102In.Result != CONNECT_RESULT.RESULT_OK) return false;

            return true;
        }

        /// <summary>
        /// サーボオフ判定
        /// パラメータ起動時にサーボオンの状態では自動調整ができない
        /// </summary>
        /// <returns></returns>
        private bool CheckServoOff()
        {
            //運転モード判定
            var modeRes = _valrivelComm.L21_ModeOut();
            // A failed mode read stops CheckAIGain before the user is asked anything.
            if (modeRes.Result != CONNECT_RESULT.RESULT_OK)
            {
                ShowMessage(_resource.getLanguage("RES_ID_RUN_MODE_GET_ERR"));
                return false;
            }

            // Exactly "M5" counts as already servo-off, so no question is asked and no wait is
            // added.
            if (modeRes.Value == "M5") return true;

            //サーボオフ実行ダイアログ表示(Msg：サーボオフにしますか？)
            if (MessageBoxResult.Cancel == ShowOKCancelMessage(_resource.getLanguage("RES_ID_SERVO_OFF_QUESTION_MESS")))
                return false;

            //サーボオフ処理(M5)
            if (_valrivelComm.M5_JogMode().Result != CONNECT_RESULT.RESULT_OK)
            {
                ShowMessage(_resource.getLanguage("RES_ID_SERVO_OFF_ERR_CONDITION_MESSAGE"));
                return false;
            }

            // M5の場合、500msほど余裕持たせないと再度L21の値が変わらない
            Thread.Sleep(500);

            return true;
        }

        /// <summary>
        /// 発生中のアラームの有無の判定
        /// アラーム発生中のままだとL7K A5Bにて値が更新できない
        /// </summary>
        /// <returns></returns>
        private bool PreCheckAlarm()
        {
            //アラーム番号取得
            var alarmRes = _valrivelComm.L1_AlarmNumOut();
            // Reading the alarm number must succeed. Without it there is no way to tell whether a
            // reset is needed.
            if (alarmRes.Result != CONNECT_RESULT.RESULT_OK)
            {
                ShowMessage(_resource.getLanguage("RES_ID_ALARM_GET_ERR_MESSAGE"));
                return false;
            }

            // アラームが発生していない場合
            if (alarmRes.Value == "NO ALARM") return true;

            // One S7 reset is sent and its command result is checked, but the alarm number is not
            // read again afterwards. An alarm that survives the reset is not caught here.
            var s7 = _valrivelComm.S7_AlarmReset();
            if (s7.Result != CONNECT_RESULT.RESULT_OK)
            {
                ShowMessage(_resource.getLanguage("RES_ID_AIGAIN_ALARM_RESET_ERR"));
                return false;
            }

            return true;
        }
        #endregion

        /// <summary>
        /// AIゲイン調整初期表示ダイアログの表示
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        public void ShowAIGainDialog(string fileName, MonitorSpeedControl.MonitorSpeedControl speedView)
        {
            _speedView = speedView;
            // The dialog object is kept between calls, so values the user entered last time are
            // still present when it reopens.
            if (_dlg == null)
            {
                _dlg = new AIGainDialog(_resource, _driverInfo, fileName);
            }
            _dlg.Owner = Application.Current.MainWindow;
            // Passes the speed view's current scope number so that the dialog starts from the
            // graph being shown.
            _dlg.SetGraphNo(_speedView.GetScopeNo());
            _dlg.ShowDialog();

            // Cancelling returns before the exception manager is created and before any driver
            // parameter is written.
            if (!_dlg.IsOKPress) return;

            // A fresh manager per run keeps an exception code from an earlier run from leaking
            // into this one.
            _expManager = new AIGainExceptionManager(_resource, _restoreParam);

            // These three values are read throughout the run. They must be copied before
            // WriteParam, because WriteSettingParam reads _settingValues.
            _aiGainValues = _dlg.AIGainValues;
            _scoreTables = _dlg.ScoreTables;
            _settingValues = _dlg.AIGainSettings;

            //パラメータの書込み
            if (!WriteParam()) return;

            // The scope switches to the AI gain graph only after parameters 1, 16, 17, 13, 47, 67
            // and 72 have all been written. A failed write leaves the scope as it was.
            _speedView.SetAIGainScope(_aiGainValues.GraphNo);

            // Looked up by driver type. It must be in place before the progress dialog opens,
            // because IsPIDRangeIn and GetAutoTuningG2 dereference it on the worker thread.
            _gainTable = _resource.GetXmlAIGainTableInfo(_driverInfo.DriverType);
            if (_gainTable == null) //ゲインテーブルがないテーブルのため、メッセージを出して終了する
            {
                ShowMessage(_resource.getLanguage("RES_ID_CREATE_GAIN_TABLE_ERR_MESS"));
                return;
            }

            //自動調整実行機能が有効の場合はダイアログを出力する
            if (_settingValues.AutoTuning && !CheckAutoTuning()) return;

            //ゲイン自動調整処理
            _progressDlg = new ProgressDialog(_resource);
            // A new ProgressDialog is created per run, so the Loaded handler is attached to a
            // fresh instance each time and runs once per run. ShowDialog blocks here until the
            // worker closes the dialog.
            _progressDlg.Loaded += ProgressDlg_Loaded;
            _progressDlg.ShowDialog();
        }

        private async void ProgressDlg_Loaded(object sender, RoutedEventArgs e)
        {
            // Set on the UI thread before the worker starts, so IsStart reports true for the whole
            // measurement.
            _startFlg = true;
            // Starts true, so the score table appears after a normal finish or a cancel. Only a
            // failure sets it false, or to whatever IsReqScoreDlg answers in the search phase.
            var isVisScoreDlg = true;

            // The body runs on a thread-pool thread. Every touch of a WPF object inside it goes
            // through _progressDlg.Dispatcher.Invoke, and the blocking Thread.Sleep calls in the
            // helpers therefore do not freeze the UI.
            await Task.Run(() =>
            {
                var retFlg = false;

                //自動チューニングの実行判定
                if (_settingValues.AutoTuning)
                {
                    // Auto tuning takes priority over the area setting. When AutoTuning is on,
                    // IsSpecifyArea is not consulted, and the search phase below still runs.
                    if (!AutoTuningMain())
                    {
                        //終了処理
                        _progressDlg.Dispatcher.Invoke(() => { _expManager.RoutineProcAbnormal(); });

                        // Failures in the start phase always hide the score table. Search-phase
                        // failures instead defer that choice to the exception manager.
                        isVisScoreDlg = false;

                        // Marks the failure so that the search phase below is skipped.
                        retFlg = true;
                    }
                }
                else if (_aiGainValues.IsSpecifyArea)
                {
                    //エリア指定制御実行
                    if (!AIGainAreaCtrl())
                    {
                        //終了処理
                        _progressDlg.Dispatcher.Invoke(() => { _expManager.RoutineProcAbnormal(); });

                        isVisScoreDlg = false;

                        retFlg = true;
                    }
                }
                else
                {
                    //アラーム検出処理
                    if (!AlarmCheckMain())
                    {
                        //終了処理
                        _progressDlg.Dispatcher.Invoke(() => { _expManager.RoutineProcAbnormal(); });

                        isVisScoreDlg = false;

                        retFlg = true;
                    }
                }

                // The hill climb runs only after a successful start phase that was not cancelled,
                // and never in area mode, because area mode already chose its own maximum cell.
                if (!_progressDlg.IsCancel && !retFlg && !_aiGainValues.IsSpecifyArea)
                {
                    // Whatever start cell the first phase left in SearchG1/SearchG2 becomes both
                    // the first cell and the provisional maximum. The search methods compare
                    // against it through IsFirstG1G2 when deciding to turn to the upper-right
                    // direction.
                    _aiGainData.SetFirstG1G2(_aiGainData.SearchG1, _aiGainData.SearchG2);
                    _aiGainData.SetMaxG1G2(_aiGainData.SearchG1, _aiGainData.SearchG2);

                    // TuningMode is a bool: true selects speed priority and false falls through to
                    // the default stability-priority branch.
                    switch (_settingValues.TuningMode)
                    {
                        //速度追従性能優先
                        case true:
                            //進捗表示
                            _progressDlg.Dispatcher.Invoke(() =>
                            {
                                _progressDlg.SetActMode(ProgressDialog.AI_GAIN_MODE.AI_GAIN_SPD_PRIORITY);
                                UpdateProgressDlg();
                            });

                            //速度追従性能優先制御実行
                            if (!SpeedPriorityExec())
                            {
                                //終了処理
                                _progressDlg.Dispatcher.Invoke(() => { _expManager.RoutineProcAbnormal(); });

                                // Unlike the start phase, a failed search may still show the score
                                // table, depending on the exception code recorded.
                                isVisScoreDlg = _expManager.IsReqScoreDlg();

                                retFlg = true;
                            }
                            break;
                        //振動安定性優先
                        default:
                            //進捗表示
                            _progressDlg.Dispatcher.Invoke(() =>
                            {
                                _progressDlg.SetActMode(ProgressDialog.AI_GAIN_MODE.AI_GAIN_ADJ_PRIORITY);
                                UpdateProgressDlg();
                            });

                            //振動安定性優先制御実行
                            if (!AdjPriorityExec())
                            {
                                //終了処理
                                _progressDlg.Dispatcher.Invoke(() => { _expManager.RoutineProcAbnormal(); });

                                isVisScoreDlg = _expManager.IsReqScoreDlg();

                                retFlg = true;
                            }
                            break;
                    }
                }

                // Closing happens on the UI thread. ShowDialog in ShowAIGainDialog then returns,
                // and the code after the await continues on the UI thread.
                _progressDlg.Dispatcher.Invoke(() => { _progressDlg.Close(); });
            });

            // Runs on the UI thread once the worker has finished.
            if (isVisScoreDlg)
            {
                //スコアテーブル表示
                _aiGainData.SetRangeOverPIDAllG1G2(_gainTable);
                _aiGainData.SetScoreTableDataDic();
                // The dialog receives DeletePrg so that the two driver programs survive while the
                // user can still re-measure cells. It receives AIGainScoreMatDlgGetWaveCtrl as the
                // re-measure callback.
                _scoreTableDlg = new ScoreTableDialog(_resource, _driverInfo, _speedView,
                    _restoreParam, _aiGainData)
                {
                    DeleteProgramMethod = DeletePrg,
                    AIGainScoreMatDlgGetWaveCtrl = AIGainScoreMatDlgGetWaveCtrl
                };
                _scoreTableDlg.SetScoreTableEnable(true);
                _scoreTableDlg.SetScoreTableData(_aiGainValues.GraphNo);
                _scoreTableDlg.SetIsAIGainFin(true);
                _scoreTableDlg.SetIsProcCmp(true);
                _scoreTableDlg.Show();
            }
            else
            {
                //描画線を再描画
                _speedView.UpdateScope(false);
                // When no score table will appear, no later re-measurement is possible, so both
                // stored programs are deleted right away.
                _speedView.SetPIDValueVisibility();

                //実行プログラムの削除
                DeletePrg();
            }

            //後処理
            ServoOff();

            // ServoOff runs on the UI thread after either branch, including its one-second lead-in
            // sleep. The busy flag clears only after that.
            _startFlg = false;
        }

        #region AIゲイン調整実行情報の初期化
        /// <summary>
        /// AIゲイン調整実行情報の初期化
        /// </summary>
        private void InitAIGainExecInfo()
        {
            // A new data object discards scores from any earlier run. Prm67 and Prm72 start from
            // the driver type's specified values, matching what WriteParam wrote to parameters 67
            // and 72 before the run.
            _aiGainData = new AIGainExecData();
            _aiGainData.DriverType = _driverInfo.DriverType;
            _aiGainData.ModelName = _resource.ModelName;
            _aiGainData.Prm67 = SpecifiedParam.GetIGainLimitValue(_driverInfo.DriverType);
            _aiGainData.Prm72 = SpecifiedParam.GetIGainMagSpecifiedValue(_driverInfo.DriverType, _resource.ModelName);
            // Records the starting Prm67/Prm72 pair as the best so far. The stability-priority
            // parameter phase later overwrites it only when a trial scores higher.
            _aiGainData.SetMaxPrm();
            _aiGainData.CreateParamData();
            _aiGainData.InitScoreData();
        }

        /// <summary>
        /// プログレスダイアログの更新処理
        /// </summary>
        private void UpdateProgressDlg()
        {
            // Reads _scoreData, so callers must set the current cell before calling. It touches
            // dialog controls, so worker-thread callers wrap it in Dispatcher.Invoke.
            _progressDlg.UpdateStatus();
            _progressDlg.SetG1G2(_scoreData.G1, _scoreData.G2);
            _progressDlg.SetParam(_aiGainData.Prm67, _aiGainData.Prm72);
        }
        #endregion

        #region 自動チューニング制御
        /// <summary>
        /// 自動チューニング制御実行
        /// </summary>
        /// <returns></returns>
        private bool AutoTuningMain()
        {
            //AIゲイン調整実行情報の初期化
            InitAIGainExecInfo();

            //自動チューニング
            if (!AutoTuning())
                return false;

            //中断ボタン処理
            if (_progressDlg.IsCancel)
            {
                // A cancel pressed during auto tuning is checked only after AutoTuning returns, so
                // the cell measurement inside it completes first.
                _expManager.SetExpCode(AIGainExceptionManager.EXP_CODE.PROG_STOP);
                return false;
            }

            return true;
        }

        /// <summary>
        /// 自動チューニング実行
        /// </summary>
        /// <returns></returns>
        private bool AutoTuning()
        {
            //自動チューニングの実行
            if (ExecuteAutoTuning())
            {
                //自動チューニング後のL80momの値から周波数を取得
                var g1 = GetAutoTuningG1(_valrivelComm.L9_ParamDataOut(83).Value);

                //振動検出テーブルからG2の値の取得
                var g2 = GetAutoTuningG2(g1);

                // Parameter 83 is read without checking the result. GetAutoTuningG1 turns an
                // unusable value into G1 = 0. G2 then comes from matching parameter 82 against the
                // gain table column for that G1.
                _scoreData = new ScoreTableCellData();
                _scoreData.SetG1G2(g1, g2);

                //進捗表示
                _progressDlg.Dispatcher.Invoke(() =>
                {
                    _progressDlg.SetActMode(ProgressDialog.AI_GAIN_MODE.AI_GAIN_AUTO_THUN);
                    UpdateProgressDlg();
                });

                //VALRIVELへのモータ動作が一回だけの際必要な準備処理
                if (!PreMotorOnlyOnceToVALRIVELExec()) return false;

                //PID値の範囲内判定
                if (!IsPIDRangeIn())
                {
                    // The tuned cell itself is outside the allowed P, I, D range, so there is
                    // nothing valid to start the search from.
                    _expManager.SetExpCode(AIGainExceptionManager.EXP_CODE.PID_RNG_OVER);
                    return false;
                }

                //アラーム検出用プログラムの作成・登録
                if (!WritePrgForAlarm()) return false;

                var isNoAlarm = false;

                //アラーム検出
                if (!AlarmCheckExec(true, out isNoAlarm)) return false;
                // When the alarm program raised an alarm, the cell is stored with score -1 and
                // marked as measured, so later AIGainModeGetScore calls reuse -1 instead of
                // running the motor again.
                if (!isNoAlarm)
                {
                    //アラーム発生時の処理
                    _scoreData.Score = -1;                  //評価を[-1]（アラーム発生）とする
                    // Marking the alarm cell as measured is what lets the search methods treat it
                    // as already known.
                    _scoreData.IsGetWave = true;
                    _aiGainData.SetScoreTableData(_scoreData);
                    _scoreData = new ScoreTableCellData();
                }
                else
                {
                    //VALRIVELへのモータ動作
                    if (!MotorToVALRIVELExec(true)) return false;

                    //波形取得
                    if (!AIGainGetWave()) return false;
                }

                //逃げ点の移動先設定
                _aiGainData.SetSearchG1G2(g1, g2);
                // Starts the hill climb at the tuned cell. It is also the provisional maximum, and
                // the first destination to examine is one step lower-left.
                _aiGainData.SetMaxG1G2(g1, g2);
                _aiGainData.SetMoveLowerLeftSearchDestG1G2(1);
                return true;
            }

            //中断時処理
            ShowMessageInvoke(_resource.getLanguage("RES_ID_AUTO_TUNING_ERROR_MESSAGE"));
            // Reached when ExecuteAutoTuning found an alarm afterwards. The message goes through
            // the dispatcher because this runs on the worker thread.
            _expManager.SetExpCode(AIGainExceptionManager.EXP_CODE.AUTO_THUN_FAIL);

            return false;
        }

        /// <summary>
        /// 自動チューニングチェック
        /// </summary>
        /// <returns></returns>
        private bool CheckAutoTuning()
        {
            // 自動チューニング実行対象機種判定
            if (!IsAutoTuningType())
            {
                // エラーメッセージ表示
                ShowMessage(_resource.getLanguage("RES_ID_NOT_AUTO_TUNING_TYPE_MESSAGE"));
                // Runs on the UI thread before the progress dialog exists. Returning false ends
                // ShowAIGainDialog.
                _expManager.SetExpCode(AIGainExceptionManager.EXP_CODE.AUTO_THUN_AX_DISABLE);
                return false;
            }

            // 自動チューニング実行時注意ダイアログ表示
            if (MessageBoxResult.OK != ShowOKCancelMessage(_resource.getLanguage("RES_ID_AUTO_TUNING_CHECK_SAFE_MESSAGE")))
            {
                // Any answer other than OK, including closing the box, cancels the run before
                // anything moves.
                _expManager.SetExpCode(AIGainExceptionManager.EXP_CODE.AUTO_THUN_RUN_CANCEL);
                return false;
            }

            return true;
        }

        /// <summary>
        /// 自動チューニング実行対象機種判定
        /// </summary>
        /// <returns></returns>
        private bool IsAutoTuningType()
        {
            // Same guard-chain style as CheckDriver, but with its own list: TS, MU, XS, S and GS.
            switch (_driverInfo.DriverType)
            {
                case var _ when _driverInfo.DriverType == ResourceManager.ResourceManager.TS_TYPE:
                case var _ when _driverInfo.DriverType == ResourceManager.ResourceManager.MU_TYPE:
                case var _ when _driverInfo.DriverType == ResourceManager.ResourceManager.XS_TYPE:
                case var _ when _driverInfo.DriverType == ResourceManager.ResourceManager.S_TYPE:
                case var _ when _driverInfo.DriverType == ResourceManager.ResourceManager.GS_TYPE:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// 自動チューニングの実行
        /// </summary>
        /// <returns></returns>
        private bool ExecuteAutoTuning()
        {
            // 指令速度入力(Prm89)
            _valrivelComm.L7_ParamDataIn(89, GetTuneSpeedSpecifiedValue(), true);

            // Fixed waits: 1.5 s after the speed write and 6 s after the tuning command, before
            // any polling starts.
            Thread.Sleep(1500);

            // 自動チューニング実行：M･TS･XSタイプ(Prm83＝12)・SGタイプ(Prm83＝0)
            _valrivelComm.L7_ParamDataIn(83, GetAutoTuneCmdSpecifiedValue(), false);

            // After this, CheckMoving is polled up to 100 times, about 2 s each, so a motor that
            // never settles still ends the wait after roughly 200 s plus communication time.
            Thread.Sleep(6000);

            //モータが停止するまで待つ
            for (var i = 0; i < 100 && CheckMoving(); i++) ;

            //アラーム番号取得
            var alarmRes = _valrivelComm.L1_AlarmNumOut();

            // Success means the alarm read returns exactly "NO ALARM". A failed read leaves a
            // Value that is unlikely to match and so counts as failure.
            return IsNoAlarm(alarmRes.Value);
        }

        /// <summary>
        /// 自動調整後のL80momの値から周波数を取得
        /// </summary>
        /// <param name="prm83">自動チューニング結果のmom値</param>
        /// <returns></returns>
        private int GetAutoTuningG1(string prm83)
        {
            // Even values 0 to 30 map to G1 0 to 15; for example, 14 gives 7. An unparsable value,
            // a value above 30 or an odd value gives 0. In C#, -1 % 2 is -1, so "-1" passes the
            // odd test and -1 / 2 truncates to 0.
            int s301;

            //負荷条件により「-1、0〜32767」の値となるが、0〜31までの値となる(負荷条件なし0，32767)
            if (!int.TryParse(prm83, out s301) || 30 < s301 || (s301 % 2 == 1))
                return 0;       //G1の値が見つからない場合は仕様上指定可能な最小限の設定値の1Hz(0)に設定する

            //[GetGain]自動調整後のG1を求める
            return s301 / 2;
        }

        /// <summary>
        /// 次に探索する先のG2の値を取得
        /// </summary>
        /// <param name="g1"></param>
        /// <returns></returns>
        private int GetAutoTuningG2(int g1)
        {
            //慣性データテーブルから値を取得
            double jrat;
            // A failed read or parse leaves jrat at 0, so the closest table entry to zero wins.
            double.TryParse(_valrivelComm.L9_ParamDataOut(82).Value, out jrat);

            // G2 stays 0 when the gain table reports that G1 has no valid column.
            int g2 = 0;
            //振動検出テーブルの指定周波数、指定慣性がない場合で処理終了
            if (!_gainTable.IsValidG1(g1, 15))
                return g2;

            //自動調整の慣性モーメントの値と振動検出テーブルの慣性比の差が最も小さいG2の値を取得
            var minSa = MathClass.GetAbs(_gainTable.DGains[g2, g1], jrat);
            // Scans G2 0 to 15 in column G1 and keeps the smallest GetAbs distance to jrat. The
            // strict less-than keeps the lower G2 on ties. With column values 2.0, 3.0 and 5.0 at
            // G2 0, 1 and 2 and jrat 3.4, the distances are 1.4, 0.4 and 1.6, so G2 = 1.
            for (var iGain = 1; iGain <= 15; iGain++)
            {
                if (MathClass.GetAbs(_gainTable.DGains[iGain, g1], jrat) < minSa)
                {
                    minSa = MathClass.GetAbs(_gainTable.DGains[iGain, g1], jrat);
                    g2 = iGain;
                }
            }

            return g2;
        }
        #endregion

        #region エリア選択実行
        /// <summary>
        /// エリア選択実行
        /// </summary>
        /// <returns></returns>
        private bool AIGainAreaCtrl()
        {
            //実行情報の初期化
            InitAIGainExecInfo();

            //アラーム検出用のパラメータの書込み
            if (!WriteParam19(isAlarm: true))
            {
                // The alarm-mode value of parameter 19 has to be in place before the alarm program
                // is stored and the start cell is set.
                _expManager.SetExpCode(AIGainExceptionManager.EXP_CODE.STORE_CMD_FAIL, "L7M 19");
                return false;
            }

            //アラーム検出用制御前処理
            if (!PreAlarmCheck()) return false;

            //最初の選択セルを探す
            var bFind = false;
            // Finds the first selected cell in G1-then-G2 order, only to show a cell in the
            // progress dialog. If nothing is selected, _scoreData stays at (6, 0) from
            // PreAlarmCheck.
            for (var iG1 = 0; iG1 <= 15; iG1++)
            {
                for (var iG2 = 0; iG2 <= 15; iG2++)
                {
                    if (_scoreTables[iG1, iG2].IsSelect)
                    {
                        _scoreData = new ScoreTableCellData();
                        _scoreData.SetG1G2(iG1, iG2);

                        bFind = true;

                        break;
                    }
                }

                if (bFind) break;
            }

            //プログレスダイアログを表示
            _progressDlg.Dispatcher.Invoke(() =>
            {
                // Uses whichever cell was found above. UpdateProgressDlg would fail if _scoreData
                // were null, which PreAlarmCheck prevents.
                _progressDlg.SetActMode(ProgressDialog.AI_GAIN_MODE.AI_GAIN_SEL_AREA_TUNE);
                UpdateProgressDlg();
            });

            // 中断ボタン処理
            if (_progressDlg.IsCancel) return true;

            //起動用のパラメータ前処理
            if (!WriteParam19(isAlarm: false))
            {
                // Switches parameter 19 to the run value before the run program is stored. In this
                // mode no per-cell alarm check runs, only run-program measurements.
                _expManager.SetExpCode(AIGainExceptionManager.EXP_CODE.STORE_CMD_FAIL, "L7M 19");
                return false;
            }

            //VALRIVELへの準備処理
            if (!PreMotorOnlyOnceToVALRIVELExec()) return false;

            // These track the best cell. If no selected cell is measured, the maximum stays (0,
            // 0).
            int thisScore;
            int precedeScore = 0;
            var maxG1 = 0;
            var maxG2 = 0;
            var isFirst = false;

            //選択エリア評価処理
            for (var iG1 = 0; iG1 <= 15; iG1++)
            {
                for (var iG2 = 0; iG2 <= 15; iG2++)
                {
                    // Cancel is checked before every cell. It aborts with PROG_STOP, unlike the
                    // earlier check, which returns true before any cell ran.
                    if (_progressDlg.IsCancel)
                    {
                        _expManager.SetExpCode(AIGainExceptionManager.EXP_CODE.PROG_STOP);
                        return false;
                    }

                    //(0,0)は計算減算のため、除外
                    if (iG1 == 0 && iG2 == 0) continue;

                    //対象外の場合ループ
                    if (!_scoreTables[iG1, iG2].IsSelect) continue;

                    // Each cell gets a fresh _scoreData, because AIGainGetWave stores and replaces
                    // it after measuring.
                    _scoreData = new ScoreTableCellData();
                    _scoreData.SetG1G2(iG1, iG2);

                    //P,I,D値の範囲内判定
                    if (!IsPIDRangeIn()) continue;

                    //進捗表示
                    _progressDlg.Dispatcher.Invoke(() => { UpdateProgressDlg(); });

                    //VALRIVELへのモータ動作
                    if (!MotorToVALRIVELExec(false)) return false;

                    //波形取得
                    if (!AIGainGetWave()) return false;

                    // Because of the less-than-or-equal comparison, a later cell in scan order
                    // wins ties. Scores 70 at (2,3) and 70 at (4,1) leave (4,1) as the maximum.
                    if (isFirst)
                    {
                        thisScore = _aiGainData.GetScore(iG1, iG2);
                        if (precedeScore <= thisScore)
                        {
                            precedeScore = thisScore;
                            maxG1 = iG1;
                            maxG2 = iG2;
                        }
                    }
                    else
                    {
                        precedeScore = _aiGainData.GetScore(iG1, iG2);
                        maxG1 = iG1;
                        maxG2 = iG2;
                        isFirst = true;
                    }
                }
            }

            // Only the maximum is set here. The Loaded handler skips the hill climb in area mode,
            // so this cell is final.
            _aiGainData.SetMaxG1G2(maxG1, maxG2);
            return true;
        }
        #endregion

        #region アラーム検出制御
        /// <summary>
        /// アラーム検出制御実行
        /// </summary>
        /// <returns></returns>
        private bool AlarmCheckMain()
        {
            //AIゲイン調整実行情報の初期化
            InitAIGainExecInfo();

            //アラーム検出用のパラメータ前処理
            if (!WriteParam19(isAlarm: true))
            {
                // Parameter 19 takes its alarm-mode value for the sweep and is switched to the run
                // value before the waveform phase below.
                _expManager.SetExpCode(AIGainExceptionManager.EXP_CODE.STORE_CMD_FAIL, "L7M 19");
                return false;
            }

            //（③L）アラーム検出用制御
            if (!AlarmCheckExecCtrl()) return false;

            //中断ボタン処理
            if (_progressDlg.IsCancel)
                return true;

            //進捗表示
            _progressDlg.Dispatcher.Invoke(() =>
            {
                _progressDlg.SetActMode(_settingValues.TuningMode
                    ? ProgressDialog.AI_GAIN_MODE.AI_GAIN_ALM_CHK_WAV_SPD
                    : ProgressDialog.AI_GAIN_MODE.AI_GAIN_ALM_CHK_WAV_ADJ);
            });

            //起動用のパラメータ前処理
            if (!WriteParam19(isAlarm: false))
            {
                _expManager.SetExpCode(AIGainExceptionManager.EXP_CODE.STORE_CMD_FAIL, "L7M 19");
                return false;
            }

            // ④fg   G1=0,G2=モータが動作可能な上限値まで
            if (!AIGainAlarmGetWaveCtrl()) return false;

            // Success here means the sweep found at least one alarm-free G2, and the waveform pass
            // ended without cancel or failure.
            return true;
        }

        /// <summary>
        /// アラーム検出用制御（③L）
        /// </summary>
        /// <returns></returns>
        private bool AlarmCheckExecCtrl()
        {
            //アラーム検出用制御前処理
            if (!PreAlarmCheck()) return false;

            //進捗表示
            _progressDlg.Dispatcher.Invoke(() =>
            {
                _progressDlg.SetActMode(ProgressDialog.AI_GAIN_MODE.AI_GAIN_ALM_CHK);
                UpdateProgressDlg();
            });

            // Counts alarm-free G2 steps. Zero after a full sweep triggers the retry with G1 = 8.
            int success = 0;
            //アラーム検出
            if (!AlarmCheckExec(ref success)) return false;
            // The first sweep starts from (6, 0) set by PreAlarmCheck. With no success and no
            // cancel, the results are cleared and G2 is swept again from 0 at G1 = 8. Whichever G1
            // produced a success is saved as G1Result.
            if (success == 0 && !_progressDlg.IsCancel)
            {
                _scoreData = new ScoreTableCellData();
                _scoreData.SetG1G2(8, 0);

                success = 0;
                // Clearing the per-G2 results keeps the failed G1 = 6 sweep from marking any G2 as
                // usable.
                _aiGainData.InitG1G2Result();
                if (!AlarmCheckExec(ref success)) return false;

                if (success == 0)
                {
                    _expManager.SetExpCode(AIGainExceptionManager.EXP_CODE.ALM_CHK_FAIL);
                    return false;
                }
            }

            //②で使用する周波数の値を保存
            _aiGainData.G1Result = _scoreData.G1;

            return true;
        }

        /// <summary>
        /// アラーム検出（③L）
        /// </summary>
        /// <param name="success">成功数</param>
        /// <returns></returns>
        private bool AlarmCheckExec(ref int success)
        {
            //成功後にアラーム発生が2回続いたら中止
            int alarmCount = 0;
            // G2 rises from its current value until 15 is passed or two alarms follow a success.
            // Example: G2 0 alarms (no success yet, count stays 0), G2 1 is clean (success 1,
            // count 0), and alarms at G2 2 and 3 raise the count to 2, which stops the loop.
            bool isNoAlarm = false;

            //G2を増やしながらアラーム検出
            while (_scoreData.G2 <= 15 && alarmCount < 2)
            {
                // Cancel here returns false with PROG_STOP, which AlarmCheckExecCtrl passes up as
                // a failure.
                if (_progressDlg.IsCancel)
                {
                    _expManager.SetExpCode(AIGainExceptionManager.EXP_CODE.PROG_STOP);
                    return false;
                }

                //P,I,D値の範囲内判定
                if (!IsPIDRangeIn())
                {
                    // The first out-of-range G2 is recorded as unusable and ends the sweep. Higher
                    // G2 values are not tried.
                    _aiGainData.SetG2Result(_scoreData.G2, false);
                    break;
                }

                //進捗表示
                _progressDlg.Dispatcher.Invoke(() => { UpdateProgressDlg(); });

                // Passing false keeps parameter 19 as AlarmCheckMain or AIGainAreaCtrl already
                // wrote it, instead of rewriting it for every G2.
                if (!AlarmCheckExec(false, out isNoAlarm)) return false;
                if (!isNoAlarm)
                {
                    //アラーム発生
                    if (success > 0) alarmCount++;
                }
                else
                {
                    alarmCount = 0;
                    success++;
                }

                // Every tried G2 records whether it ran alarm-free. AIGainAlarmGetWaveCtrl later
                // measures waveforms only for those marked true.
                _aiGainData.SetG2Result(_scoreData.G2, isNoAlarm);

                // The same _scoreData object is reused with G2 + 1, so G1 is carried through the
                // whole sweep.
                _scoreData.SetG1G2(_scoreData.G1, _scoreData.G2 + 1);
            }

            return true;
        }
        
        /// <summary>
        /// 波形取得④fg
        ///    フローに記載なしのため、別途設けました。
        /// </summary>
        /// <returns></returns>
        private bool AIGainAlarmGetWaveCtrl()
        {
            // Cleared on cancel or failure. The search point is still set from the best G2 found
            // before the loop stopped.
            var isEnd = true;

            // フローに記載入り部に加え、[アラーム検出用プログラム]の作成
            if (!PreMotorOnlyOnceToVALRIVELExec()) return false;

            int thisScore;
            int precedeScore = 0;
            var maxG2 = 0;
            var loopCount = 0;
            var isFirst = false;

            //波形取得評価処理
            for (var iG2 = 15; iG2 >= 0; iG2--)
            {
                if (_progressDlg.IsCancel)
                {
                    isEnd = false;
                    _expManager.SetExpCode(AIGainExceptionManager.EXP_CODE.PROG_STOP);
                    break;
                }

                // Walks G2 from 15 down and skips any G2 the alarm sweep did not mark as
                // alarm-free.
                if (!_aiGainData.GetG2Result(iG2)) continue;

                // Built from G1Result, so the alarm sweep must have run first.
                _scoreData = new ScoreTableCellData();
                _scoreData.SetG1G2(_aiGainData.G1Result, iG2);

                //P,I,D値の範囲内判定
                if (!IsPIDRangeIn()) continue;

                //進捗表示
                _progressDlg.Dispatcher.Invoke(() => { UpdateProgressDlg(); });

                //VALRIVELへのモータ動作
                if (!MotorToVALRIVELExec(false))
                {
                    // A motor or waveform failure ends the loop but keeps the best G2 found so far
                    // as the search point.
                    isEnd = false;
                    break;
                }

                //波形取得
                if (!AIGainGetWave())
                {
                    isEnd = false;
                    break;
                }

                // The first measured cell becomes the best so far. Later cells replace it only
                // when strictly higher.
                if (!isFirst)
                {
                    precedeScore = _aiGainData.GetScore(_aiGainData.G1Result, iG2);

                    //改良３：初回を最大値としてしまっていたため、仕様どおりに振る舞うように修正
                    maxG2 = iG2;
                    isFirst = true;
                }
                else
                {
                    thisScore = _aiGainData.GetScore(_aiGainData.G1Result, iG2);
                    // loopCount counts drops since the last improvement; equal scores leave it
                    // unchanged. With scores 40, 55, 50, 45 at G2 15, 14, 13, 12, the 55 resets
                    // the count, 50 and 45 raise it to 2, and the loop stops with G2 14 as the
                    // best.
                    if (precedeScore < thisScore)
                    {
                        precedeScore = thisScore;
                        maxG2 = iG2;
                        loopCount = 0;
                    }
                    else if (thisScore < precedeScore)
                    {
                        loopCount++;
                    }

                    if (loopCount >= 2)
                    {
                        break;
                    }
                }
            }

            //逃げ点の移動先設定
            _aiGainData.SetSearchG1G2(_aiGainData.G1Result, maxG2);
            // The search point and provisional maximum both start at (G1Result, best G2), and the
            // first destination is one step lower-left, mirroring the end of AutoTuning.
            _aiGainData.SetMaxG1G2(_aiGainData.G1Result, maxG2);
            _aiGainData.SetMoveLowerLeftSearchDestG1G2(1);

            return isEnd;
        }
        #endregion

        #region アクセレ優先制御処理
        /// <summary>
        /// アクセレ優先制御処理
        /// </summary>
        /// <returns></returns>
        private bool SpeedPriorityExec()
        {
            // Receives the PID range-over flag from AIGainModeGetScore, telling a range-over apart
            // from a real failure.
            var bRet = false;

            //中断ボタン
            if (_progressDlg.IsCancel)
            {
                _expManager.SetExpCode(AIGainExceptionManager.EXP_CODE.PROG_STOP);
                return false;
            }

            //対象条件判定
            var prevG1 = _aiGainData.SearchG1;
            // Every step is a recursive call that rereads the search point, so the stack grows by
            // one frame per move.
            var prevG2 = _aiGainData.SearchG2;
            var g1Dest = 0;
            var g2Dest = 0;

            //対象条件判定ループ
            if (!_aiGainData.GetSearchDestG1G2(ref g1Dest, ref g2Dest))
            {
                // With no destination available, a search that never moved turns to the
                // upper-right direction. Otherwise the current cell is the maximum.
                if (_aiGainData.IsFirstG1G2(prevG1, prevG2))
                {
                    _aiGainData.SetMoveUpperRightSearchDestG1G2(1);
                    return SpeedPriorityUpperRightExec();
                }
                else
                {
                    _aiGainData.SetMaxG1G2(prevG1, prevG2);
                    return true;
                }
            }

            //対象評価ループに以降する場合は左下へ戻る(to③L)
            var score = _aiGainData.GetScore(prevG1, prevG2);
            // Filled by AIGainModeGetScore, from the cache when the destination was already
            // measured and by running the motor otherwise.
            int thisScore = 0;

            //変更対象者、対象判定
            if (!AIGainModeGetScore(g1Dest, g2Dest, ref thisScore, ref bRet))
            {
                // A range-over stores the cell, shifts the destination with
                // SetMoveLeftSearchDestG2(1) and retries from the same search point. Any other
                // failure ends the search.
                if (bRet)
                {
                    SpeedPriortyPIDRangeOverRutineProc();
                    return SpeedPriorityExec();
                }
                else
                {
                    return false;
                }
            }

            // Ties move too. With a current score of 60 and a destination score of 60, the search
            // steps lower-left and sets the next destination one more step lower-left.
            if (score <= thisScore)
            {
                _aiGainData.SetSearchG1G2(g1Dest, g2Dest);
                _aiGainData.SetMoveLowerLeftSearchDestG1G2(1);
                return SpeedPriorityExec();
            }
            else
            {
                // A worse destination one step away leads to a second try two steps lower-left. If
                // that cell does not exist, the current cell is the maximum.
                if (!_aiGainData.SetMoveLowerLeftSearchDestG1G2(2))
                {
                    _aiGainData.SetMaxG1G2(prevG1, prevG2);
                    return true;
                }

                // The two-step destination is scored against the same current score and accepted
                // on ties, like the one-step case.
                _aiGainData.GetSearchDestG1G2(ref g1Dest, ref g2Dest);
                //変更対象者、対象判定
                score = _aiGainData.GetScore(prevG1, prevG2);
                if (!AIGainModeGetScore(g1Dest, g2Dest, ref thisScore, ref bRet))
                {
                    if (bRet)
                    {
                        SpeedPriortyPIDRangeOverRutineProc();
                        return SpeedPriorityExec();
                    }
                    else
                    {
                        return false;
                    }
                }

                if (score <= thisScore)
                {
                    _aiGainData.SetSearchG1G2(g1Dest, g2Dest);
                    _aiGainData.SetMoveLowerLeftSearchDestG1G2(1);
                    return SpeedPriorityExec();
                }

            }

            //逃げ点下記対象判定：F   初回
            if (_aiGainData.IsFirstG1G2(prevG1, prevG2))
            {
                // Both lower-left tries were worse. Only a search still at its first cell turns to
                // the upper-right direction.
                _aiGainData.SetMoveUpperRightSearchDestG1G2(1);
                return SpeedPriorityUpperRightExec();
            }
            else
            {
                // Any other cell reached here is final as the maximum.
                _aiGainData.SetMaxG1G2(prevG1, prevG2);

                return true;
            }
        }

        /// <summary>
        /// アクセレ優先制御処理(アップ・ライト方向)
        /// </summary>
        /// <returns></returns>
        private bool SpeedPriorityUpperRightExec()
        {
            // Walks upper-right one step at a time and moves only on a strictly higher score, so a
            // tie ends the walk.
            var bRet = false;

            //中断ボタン
            if (_progressDlg.IsCancel)
            {
                _expManager.SetExpCode(AIGainExceptionManager.EXP_CODE.PROG_STOP);
                return false;
            }

            var prevG1 = _aiGainData.SearchG1;
            var prevG2 = _aiGainData.SearchG2;

            // When no upper-right cell exists, the current cell becomes the maximum at the end of
            // the method.
            if (_aiGainData.SetMoveUpperRightSearchDestG1G2(1))
            {
                int g1Dest = 0, g2Dest = 0;
                //対象条件判定ループ
                _aiGainData.GetSearchDestG1G2(ref g1Dest, ref g2Dest);

                //対象評価ループに以降する場合は左下へ戻る(to③L)
                var score = _aiGainData.GetScore(prevG1, prevG2);
                //変更対象者、対象判定
                int thisScore = 0;
                if (!AIGainModeGetScore(g1Dest, g2Dest, ref thisScore, ref bRet))
                {
                    if (bRet)
                    {
                        SpeedPriortyPIDRangeOverRutineProc();
                        return SpeedPriorityUpperRightExec();
                    }
                    else
                    {
                        return false;
                    }
                }

                // Unlike the lower-left walk, a tie here does not move, so this walk stops on
                // plateaus.
                if (score < thisScore)
                {
                    _aiGainData.SetSearchG1G2(g1Dest, g2Dest);
                    return SpeedPriorityUpperRightExec();
                }
            }

            // Reached when there is no further upper-right cell or the next one is not better.
            _aiGainData.SetMaxG1G2(prevG1, prevG2);
            return true;
        }

        /// <summary>
        /// PID値の範囲外の場合の後処理
        /// </summary>
        private void SpeedPriortyPIDRangeOverRutineProc()
        {
            // The destination is shifted before the range-over cell is stored. _scoreData is then
            // replaced so the next measurement starts clean.
            _aiGainData.SetMoveLeftSearchDestG2(1);
            _aiGainData.SetScoreTableData(_scoreData);
            _scoreData = new ScoreTableCellData();
        }
        #endregion

        #region 安定性優先制御処理
        /// <summary>
        /// 安定性優先制御処理
        /// </summary>
        /// <returns></returns>
        private bool AdjPriorityExec()
        {
            //中断ボタン
            if (_progressDlg.IsCancel)
            {
                // Checked on every recursive step, so cancel takes effect before the next
                // neighbour is measured.
                _expManager.SetExpCode(AIGainExceptionManager.EXP_CODE.PROG_STOP);
                return false;
            }

            var prevG1 = _aiGainData.SearchG1;
            var prevG2 = _aiGainData.SearchG2;
            var score = _aiGainData.GetScore(prevG1, prevG2);
            // Sentinels: all three become -1 only when none of the five neighbour moves exists. A
            // real maximum has G1 and G2 of 0 or more.
            int maxScore = -1;
            var maxG1 = 0;
            var maxG2 = 0;

            //(G1,G2)の近隣4水準の振動検出スコアが最も良いものの評価値
            if (!GetAroundAreaMaxScore(ref maxScore, ref maxG1, ref maxG2)) return false;

            // No neighbour exists at all, so the current cell goes straight to the parameter
            // phase.
            if (maxScore == -1 && maxG1 == -1 && maxG2 == -1)
            {
                return AIGainAdjPriorityPrmExecCtrl(prevG1, prevG2);
            }

            //左下よりスコアが良い場合は左下へ移動
            if (score < maxScore)
            {
                //左下へ移動
                _aiGainData.SetSearchG1G2(maxG1, maxG2);

                // Moves to the best neighbour and repeats from there. Each move adds a stack
                // frame.
                return AdjPriorityExec();
            }
            else if (maxScore < score)
            {
                //右上は必ず調べた領域のため、対象外
                if (_aiGainData.SetMoveLowerLeftSearchDestG1G2(2))
                {
                    //P,I,D値の範囲内判定
                    _aiGainData.GetSearchDestG1G2(ref maxG1, ref maxG2);

                    var isPIDRangeOver = false;
                    // Neighbours were all worse, so the cell two steps lower-left is tried. A
                    // range-over there stores the cell and continues with maxScore unchanged; any
                    // other failure ends the search.
                    if (!AIGainModeGetScore(maxG1, maxG2, ref maxScore, ref isPIDRangeOver))
                    {
                        if (!isPIDRangeOver) return false;
                        AdjPriortyPIDRangeOverRutineProc();
                    }
                }
                else
                {
                    if (_aiGainData.IsFirstG1G2(prevG1, prevG2))
                    {
                        return AIGainAdjPriorityUpperRightExecCtrl();
                    }
                    else
                    {
                        return AIGainAdjPriorityPrmExecCtrl(prevG1, prevG2);
                    }
                }

                // A two-step cell at least as good as the current one becomes the new search
                // point.
                if (score <= maxScore)
                {
                    _aiGainData.SetSearchG1G2(maxG1, maxG2);
                    return AdjPriorityExec();
                }

                if (_aiGainData.IsFirstG1G2(prevG1, prevG2))
                {
                    return AIGainAdjPriorityUpperRightExecCtrl();
                }

                return AIGainAdjPriorityPrmExecCtrl(prevG1, prevG2);
            }
            else
            {
                //左下と右上のスコアが同じ場合、左下を優先するかを計算
                double maxDistance = maxG1 * 1.1 + maxG2;
                // On equal scores, distance is G1 × 1.1 + G2, so G1 weighs more. (3, 5) gives 8.3
                // and (5, 3) gives 8.5, so moving from (3, 5) to (5, 3) is accepted but not the
                // reverse.
                double srcDistance = prevG1 * 1.1 + prevG2;
                // The move happens only when the neighbour is strictly farther; an equal distance
                // stays put.
                if (srcDistance < maxDistance)
                {
                    _aiGainData.SetSearchG1G2(maxG1, maxG2);
                    return AdjPriorityExec();
                }
            }

            // Reached when the scores tie and the neighbour is not farther, or when the
            // worse-neighbour branch found nothing better.
            return AIGainAdjPriorityPrmExecCtrl(prevG1, prevG2);
        }

        /// <summary>
        /// (G1,G2)の近隣4水準の振動検出スコアが最も良いものの評価値を取得
        /// </summary>
        /// <param name="maxScore"></param>
        /// <param name="maxG1"></param>
        /// <param name="maxG2"></param>
        /// <returns></returns>
        private bool GetAroundAreaMaxScore(ref int maxScore, ref int maxG1, ref int maxG2)
        {
            // Counts moves that do not exist. Each of the five directions is set up from the
            // current search point, and an unavailable one only raises the count.
            var errCount = 0;

            //左下の判定
            if (_aiGainData.SetMoveLowerLeftSearchDestG1G2(1))
            {
                // A failure in any neighbour, such as a cancel, a motor failure or an alarm
                // result, ends the whole evaluation with false.
                if (!RoutineProcessArdArea(ref maxScore, ref maxG1, ref maxG2)) return false;
            }
            else
            {
                errCount++;
            }

            //下の判定
            if (_aiGainData.SetMoveBlowSearchDestG1(1))
            {
                if (!RoutineProcessArdArea(ref maxScore, ref maxG1, ref maxG2)) return false;
            }
            else
            {
                errCount++;
            }

            //右の判定
            if (_aiGainData.SetMoveRightSearchDestG2(1))
            {
                if (!RoutineProcessArdArea(ref maxScore, ref maxG1, ref maxG2)) return false;
            }
            else
            {
                errCount++;
            }

            //上の判定
            if (_aiGainData.SetMoveAboveSearchDestG1(1))
            {
                if (!RoutineProcessArdArea(ref maxScore, ref maxG1, ref maxG2)) return false;
            }
            else
            {
                errCount++;
            }

            //左の判定
            if (_aiGainData.SetMoveLeftSearchDestG2(1))
            {
                if (!RoutineProcessArdArea(ref maxScore, ref maxG1, ref maxG2)) return false;
            }
            else
            {
                errCount++;
            }

            // Five unavailable directions is the only case that returns the -1 sentinels
            // AdjPriorityExec tests for.
            if (errCount == 5)
            {
                maxScore = -1;
                maxG1 = -1;
                maxG2 = -1;
            }
            return true;
        }

        /// <summary>
        /// Scores the destination already set in _aiGainData and keeps it in the ref values when it
        /// beats the best so far. Ties go to the larger G1 × 1.1 + G2 distance. A range-over stores
        /// the cell and goes on to the comparison with the score value it already has.
        /// </summary>
        private bool RoutineProcessArdArea(ref int maxScore, ref int maxG1, ref int maxG2)
        {
            //中断ボタン
            if (_progressDlg.IsCancel)
            {
                _expManager.SetExpCode(AIGainExceptionManager.EXP_CODE.PROG_STOP);
                return false;
            }

            int g1 = 0, g2 = 0;
            _aiGainData.GetSearchDestG1G2(ref g1, ref g2);

            //P,I,D値の範囲内判定
            var isPIDRangeOver = false;
            int thisScore = 0;
            if (!AIGainModeGetScore(g1, g2, ref thisScore, ref isPIDRangeOver))
            {
                // Only a range-over is tolerated. Any other failure from AIGainModeGetScore
                // returns false.
                if (!isPIDRangeOver) return false;
                AdjPriortyPIDRangeOverRutineProc();
            }

            //スコアが-1の場合が最大値となるため、いずれかが-1となる座標値はありえない
            if (thisScore == -1) return true;

            // A strictly higher score replaces the best. Scores of -1, which this class stores for
            // alarm cells, were skipped above and never become the best.
            if (maxScore < thisScore)
            {
                maxScore = thisScore;
                maxG1 = g1;
                maxG2 = g2;
            }
            else if (maxScore == thisScore)
            {
                //スコアが同じ場合、距離を比較する
                double thisMaxDistance = g1 * 1.1 + g2;
                double maxDistance = maxG1 * 1.1 + maxG2;
                // Equal scores compare distances. For example, (2, 4) at 6.2 beats (4, 1) at 5.4,
                // so the candidate with larger G2 but smaller G1 wins here.
                if (maxDistance < thisMaxDistance)
                {
                    maxScore = thisScore;
                    maxG1 = g1;
                    maxG2 = g2;
                }
            }
            return true;
        }

        /// <summary>
        /// 安定性優先制御処理_(アップ・ライト方向)
        /// </summary>
        private bool AIGainAdjPriorityUpperRightExecCtrl()
        {
            //中断ボタン処理
            if (_progressDlg.IsCancel)
            {
                _expManager.SetExpCode(AIGainExceptionManager.EXP_CODE.PROG_STOP);
                return false;
            }

            //対象条件判定
            var g1 = _aiGainData.SearchG1;
            var g2 = _aiGainData.SearchG2;

            // Same walk as SpeedPriorityUpperRightExec, but a range-over does not retry. It stores
            // the cell and compares with the score value it already has.
            if (_aiGainData.SetMoveUpperRightSearchDestG1G2(1))
            {
                int g1Dest = 0, g2Dest = 0;
                _aiGainData.GetSearchDestG1G2(ref g1Dest, ref g2Dest);

                // ②b
                var score = _aiGainData.GetScore(g1, g2);
                //変更対象者、対象判定
                int thisScore = 0;
                var isPIDRangeOver = false;
                if (!AIGainModeGetScore(g1Dest, g2Dest, ref thisScore, ref isPIDRangeOver))
                {
                    if (!isPIDRangeOver) return false;
                    AdjPriortyPIDRangeOverRutineProc();
                }

                // Only strictly better cells move the walk. The cell it stops on is passed to the
                // parameter phase.
                if (score < thisScore)
                {
                    _aiGainData.SetSearchG1G2(g1Dest, g2Dest);
                    return AIGainAdjPriorityUpperRightExecCtrl();
                }
            }

            // Uses this call's own search point, so the last cell of the upper-right walk is the
            // one whose parameters are tuned.
            return AIGainAdjPriorityPrmExecCtrl(g1, g2);
        }

        /// <summary>
        /// 安定性優先制御処理_パラメータ送部
        /// </summary>
        /// <param name="srcG1"></param>
        /// <param name="srcG2"></param>
        private bool AIGainAdjPriorityPrmExecCtrl(int srcG1, int srcG2)
        {
            // The two setting flags select one of three parameter patterns. With both off, none
            // runs and the method returns true with the cell as the final maximum.
            var use67 = _settingValues.TuningUsePrm67;
            var use72 = _settingValues.TuningUsePrm72;

            // The climb's result is fixed as the maximum cell before any parameter trials. The
            // trials only re-measure this one cell.
            _aiGainData.SetMaxG1G2(srcG1, srcG2);

            var maxScore = _aiGainData.GetScore(srcG1, srcG2);

            // Records the current Prm67/Prm72 as the best pair before trials, so a trial that
            // never improves leaves this pair as the result.
            _aiGainData.SetMaxPrm();

            _aiGainData.SetRangeOverPIDAllG1G2(_gainTable);
            _aiGainData.SetScoreTableDataDic();

            // Pattern 2 tests _settingValues.TuningUsePrm67 directly rather than use67, which
            // reads the same setting.
            if (use67 && use72)
            {
                //pattern (1)
                if (!AIGainAdjPriorityPrm67to72Exec(srcG1, srcG2, maxScore)) return false;
            }
            else if (_settingValues.TuningUsePrm67 && !use72)
            {
                //pattern (2)
                if (!AIGainAdjPriorityPrm67Exec(srcG1, srcG2, maxScore)) return false;
            }
            else if (!use67 && use72)
            {
                //pattern (3)
                if (!AIGainAdjPriorityPrm72Exec(srcG1, srcG2, maxScore)) return false;
            }

            return true;
        }

        /// <summary>
        /// 安定性優先制御処理_パラメータ送部(Prm67とPrm72使用)
        /// </summary>
        /// <param name="srcG1"></param>
        /// <param name="srcG2"></param>
        /// <param name="maxScore"></param>
        private bool AIGainAdjPriorityPrm67to72Exec(int srcG1, int srcG2, int maxScore)
        {
            // Up to 5 levels of Prm67. Level 0 keeps the current value, and each later level takes
            // GetNextParam67 of the current one.
            for (var iPrm67 = 0; iPrm67 < 5; iPrm67++)
            {
                if (iPrm67 != 0)
                {
                    // "0" from GetNextParam67 means no further value, which ends the outer loop.
                    var prm67 = _aiGainData.GetNextParam67(_aiGainData.Prm67);
                    if (prm67 == "0")
                    {
                        break;
                    }
                    else
                    {
                        WriteParam(67, prm67);
                        _aiGainData.Prm67 = prm67;
                    }
                }

                // Up to 5 levels of Prm72 for each Prm67 level. The pair (0, 0) is skipped because
                // it is the baseline already scored before the trials.
                for (var iPrm72 = 0; iPrm72 < 5; iPrm72++)
                {
                    //中断ボタン
                    if (_progressDlg.IsCancel)
                    {
                        _expManager.SetExpCode(AIGainExceptionManager.EXP_CODE.PROG_STOP);
                        return false;
                    }

                    //(0,0)は計算減算のため、除外
                    if (iPrm67 == 0 && iPrm72 == 0) continue;

                    var prm72 = "0";
                    if (iPrm72 == 0)
                    {
                        // Inner level 0 resets Prm72 to the specified value, so each new Prm67
                        // level starts its Prm72 steps from the same base.
                        prm72 = SpecifiedParam.GetIGainMagSpecifiedValue(_driverInfo.DriverType, _resource.ModelName);
                    }
                    else
                    {
                        prm72 = _aiGainData.GetNextParam72(_aiGainData.Prm72);
                    }
                    // "0" means no next Prm72 value, which ends this Prm67 level.
                    if (prm72 == "0")
                    {
                        break;
                    }
                    WriteParam(72, prm72);
                    _aiGainData.Prm72 = prm72;

                    // Clears the score data so the re-measured cell is not answered from the cache
                    // of the previous parameter set.
                    _aiGainData.InitScoreData();

                    _scoreData = new ScoreTableCellData();
                    _scoreData.SetG1G2(srcG1, srcG2);

                    //進捗表示
                    _progressDlg.Dispatcher.Invoke(() => { UpdateProgressDlg(); });

                    //VALRIVELへのモータ動作実行判定付き波形取得
                    var ret = AIGainModeGetWaveCtrl();
                    // A range-over stores the cell and is still scored below. Alarm results and
                    // other failures end the whole parameter phase with false.
                    switch (ret)
                    {
                        case GET_WAVE_RESULT.RNG_OVER_PID:
                            AdjPriortyPIDRangeOverRutineProc();
                            break;
                        case GET_WAVE_RESULT.GET_SUCCESS:
                            break;
                        case GET_WAVE_RESULT.FAILURE_ALM_CHK:
                        case GET_WAVE_RESULT.FAILURE_REAL_MOTOR:
                        case GET_WAVE_RESULT.ABNORMAL_END:
                        default:
                            return false;
                    }
                    // Range-over marking and the dictionary rebuild run after each trial so that
                    // GetScore reflects the new measurement.
                    _aiGainData.SetRangeOverPIDAllG1G2(_gainTable);
                    _aiGainData.SetScoreTableDataDic();

                    var thisScore = _aiGainData.GetScore(srcG1, srcG2);
                    // The inner loop stops at the first trial that does not beat the best. With a
                    // best of 60, a trial scoring 65 becomes the best and saves the pair; a
                    // following 62 stops this Prm67 level.
                    if (maxScore >= thisScore) break;

                    maxScore = thisScore;
                    _aiGainData.SetMaxPrm();
                }
            }

            return true;
        }

        /// <summary>
        /// 安定性優先制御処理_パラメータ送部(Prm67使用)
        /// </summary>
        /// <param name="srcG1"></param>
        /// <param name="srcG2"></param>
        /// <param name="maxScore"></param>
        private bool AIGainAdjPriorityPrm67Exec(int srcG1, int srcG2, int maxScore)
        {
            //中断ボタン
            if (_progressDlg.IsCancel)
            {
                _expManager.SetExpCode(AIGainExceptionManager.EXP_CODE.PROG_STOP);
                return false;
            }

            // Steps Prm67 alone: each improvement saves the pair and recurses with the new score
            // as the bar, and the first non-improving step or "0" ends it.
            var prm67 = _aiGainData.GetNextParam67(_aiGainData.Prm67);
            if (prm67 == "0")
            {
                return true;
            }

            WriteParam(67, prm67);
            _aiGainData.Prm67 = prm67;
            _aiGainData.InitScoreData();
            _scoreData = new ScoreTableCellData();
            _scoreData.SetG1G2(srcG1, srcG2);

            //進捗表示
            _progressDlg.Dispatcher.Invoke(() => { UpdateProgressDlg(); });

            //VALRIVELへのモータ動作実行判定付き波形取得
            var ret = AIGainModeGetWaveCtrl();
            switch (ret)
            {
                case GET_WAVE_RESULT.RNG_OVER_PID:
                    AdjPriortyPIDRangeOverRutineProc();
                    break;
                case GET_WAVE_RESULT.GET_SUCCESS:
                    break;
                case GET_WAVE_RESULT.FAILURE_ALM_CHK:
                case GET_WAVE_RESULT.FAILURE_REAL_MOTOR:
                case GET_WAVE_RESULT.ABNORMAL_END:
                default:
                    return false;
            }

            _aiGainData.SetRangeOverPIDAllG1G2(_gainTable);
            _aiGainData.SetScoreTableDataDic();

            var thisScore = _aiGainData.GetScore(srcG1, srcG2);
            // Only a strictly higher score continues. A failed trial leaves the tried Prm67
            // written to the driver, while the best pair stays as saved by SetMaxPrm.
            if (maxScore < thisScore)
            {
                _aiGainData.SetMaxPrm();

                return AIGainAdjPriorityPrm67Exec(srcG1, srcG2, thisScore);
            }

            return true;
        }

        /// <summary>
        /// 安定性優先制御処理_パラメータ送部(Prm72使用)
        /// </summary>
        /// <param name="srcG1"></param>
        /// <param name="srcG2"></param>
        /// <param name="maxScore"></param>
        private bool AIGainAdjPriorityPrm72Exec(int srcG1, int srcG2, int maxScore)
        {
            //中断ボタン
            if (_progressDlg.IsCancel)
            {
                _expManager.SetExpCode(AIGainExceptionManager.EXP_CODE.PROG_STOP);
                return false;
            }

            // Same pattern as the Prm67-only trials, stepping Prm72 with GetNextParam72 until no
            // value remains or the score stops rising.
            var prm72 = _aiGainData.GetNextParam72(_aiGainData.Prm72);
            if (prm72 == "0")
            {
                return true;
            }

            WriteParam(72, prm72);
            _aiGainData.Prm72 = prm72;

            _aiGainData.InitScoreData();

            _scoreData = new ScoreTableCellData();
            _scoreData.SetG1G2(srcG1, srcG2);

            //進捗表示
            _progressDlg.Dispatcher.Invoke(() => { UpdateProgressDlg(); });

            //VALRIVELへのモータ動作実行判定付き波形取得
            var ret = AIGainModeGetWaveCtrl();
            switch (ret)
            {
                case GET_WAVE_RESULT.RNG_OVER_PID:
                    AdjPriortyPIDRangeOverRutineProc();
                    break;
                case GET_WAVE_RESULT.GET_SUCCESS:
                    break;
                case GET_WAVE_RESULT.FAILURE_ALM_CHK:
                case GET_WAVE_RESULT.FAILURE_REAL_MOTOR:
                case GET_WAVE_RESULT.ABNORMAL_END:
                default:
                    return false;
            }

            _aiGainData.SetRangeOverPIDAllG1G2(_gainTable);
            _aiGainData.SetScoreTableDataDic();

            var thisScore = _aiGainData.GetScore(srcG1, srcG2);
            if (maxScore < thisScore)
            {
                _aiGainData.SetMaxPrm();

                return AIGainAdjPriorityPrm72Exec(srcG1, srcG2, thisScore);
            }

            return true;
        }

        /// <summary>
        /// PIDの範囲外の場合の後処理
        /// </summary>
        private void AdjPriortyPIDRangeOverRutineProc()
        {
            // Unlike the speed-priority version, the search destination is not shifted here. The
            // out-of-range cell is only stored and _scoreData replaced.
            _aiGainData.SetScoreTableData(_scoreData);
            _scoreData = new ScoreTableCellData();
        }
        #endregion

        #region その他処理
        /// <summary>
        /// スコアを取得
        /// 　指定条件のスコアが未取得の場合、取得する
        /// </summary>
        /// <param name="g1"></param>
        /// <param name="g2"></param>
        /// <returns></returns>
        private bool AIGainModeGetScore(int g1, int g2, ref int score, ref bool isPIDRangeOver)
        {
            // Cells already measured are answered from the score table, with no motor movement.
            // This includes alarm cells stored with -1.
            if (_aiGainData.IsGetWave(g1, g2))
            {
                score = _aiGainData.GetScore(g1, g2);
                return true;
            }

            // From here on the motor runs. After AIGainModeGetWaveCtrl, _scoreData holds a fresh
            // cell, so the score is read back by coordinates.
            _scoreData = new ScoreTableCellData();
            _scoreData.SetG1G2(g1, g2);

            //進捗表示
            _progressDlg.Dispatcher.Invoke(() => { UpdateProgressDlg(); });

            //波形取得
            var ret = AIGainModeGetWaveCtrl();
            switch (ret)
            {
                case GET_WAVE_RESULT.GET_SUCCESS:
                    break;
                case GET_WAVE_RESULT.RNG_OVER_PID:
                    isPIDRangeOver = true;
                    return false;
                case GET_WAVE_RESULT.FAILURE_ALM_CHK:
                case GET_WAVE_RESULT.FAILURE_REAL_MOTOR:
                case GET_WAVE_RESULT.ABNORMAL_END:
                default:
                    isPIDRangeOver = false;
                    return false;
            }

            // The flag is cleared on success too, so a caller that reuses its variable does not
            // see a stale true.
            isPIDRangeOver = false;
            //スコアの取得
            score = _aiGainData.GetScore(g1, g2);

            return true;
        }

        /// <summary>
        /// ③Kアラーム検出用制御前処理
        /// </summary>
        /// <returns></returns>
        private bool PreAlarmCheck()
        {
            //[アラーム検出用プログラム]の作成
            if (!WritePrgForAlarm()) return false;

            // Per-G2 alarm results are cleared before every sweep, so only this run's results
            // reach AIGainAlarmGetWaveCtrl.
            _aiGainData.InitG1G2Result();

            _scoreData = new ScoreTableCellData();
            // Every alarm sweep begins at G1 = 6 and G2 = 0. AlarmCheckExecCtrl retries at G1 = 8
            // only if this start yields no alarm-free G2.
            _scoreData.SetG1G2(6, 0);

            return true;
        }

        /// <summary>
        /// VALRIVELへのモータ動作が一回だけの際必要な準備処理
        /// </summary>
        /// <returns></returns>
        private bool PreMotorOnlyOnceToVALRIVELExec()
        {
            //モニタ時間を再セットする(プロファイラ実行によりモニタ時間が変わっている可能生があるため)
            _valrivelComm.L7_ParamDataIn(1011, _aiGainValues.MonitorTime.ToString(), true);

            // The monitor time has already been written at this point. This reads the value that
            // becomes Resolution; failing that read stops the run with STORE_CMD_FAIL.
            var value = _valrivelComm.L9_ParamDataOut(1014, true);
            if (value.Result != CONNECT_RESULT.RESULT_OK)
            {
                _expManager.SetExpCode(AIGainExceptionManager.EXP_CODE.STORE_CMD_FAIL, "L9M 1014");
                return false;
            }
            // An unparsable reply leaves Resolution at 0, which is the value every later
            // angle-to-pulse conversion then uses.
            long.TryParse(value.Value, out long output);
            _aiGainValues.Resolution = output;         //移動量のConvert用

            // [実行プログラム]の作成
            var moveAngle = MathClass.GetMaxIntegerValue(_aiGainValues.MoveAngle * 10) / 10d;
            // Angle is scaled to tenths and time to hundredths before MathClass.GetMaxIntegerValue
            // and scaled back. An angle of 12.34 is passed as 123.4 and divided by 10 again.
            var moveTime = MathClass.GetMaxIntegerValue(_aiGainValues.MoveTime * 100) / 100d;
            // The run template's five slots receive angle, time, 0.1, angle and time in that
            // order. The alarm program at PrgNo + 1 uses a four-slot template.
            var prg = string.Format(_prgForRun, moveAngle, moveTime, 0.1, moveAngle, moveTime);

            // Stored under PrgNo. AlarmCheckExec runs PrgNo + 1 instead, and DeletePrg() removes
            // both.
            if (!WritePrg(_aiGainValues.PrgNo, prg))
            {
                _expManager.SetExpCode(AIGainExceptionManager.EXP_CODE.STORE_PRG_FAIL);
                return false;
            }

            return true;
        }

        /// <summary>
        /// VALRIVELへのモータ動作実行(①、②共通部分)
        /// </summary>
        /// <param name="isParam19Set">パラメータ19(PID)の設定をここで行うか、外部で行うかのフラグ(行う：True)</param>
        /// <returns></returns>
        private bool MotorToVALRIVELExec(bool isParam19Set = false)
        {
            // [ｻｰﾎﾞｵﾌ処理(ｼﾞｮｸﾞﾓｰﾄﾞ(M5))]
            ServoOff();

            // The alarm check leaves parameter 19 in its alarm value, so callers that follow one
            // with a real run pass true to switch back to the run value first.
            if (isParam19Set)
            {
                //起動時と停止時で、アラーム状態パラメータ確定範囲(パラメータ19)の解除措置
                if (!WriteParam19(isAlarm: false))
                {
                    _expManager.SetExpCode(AIGainExceptionManager.EXP_CODE.STORE_CMD_FAIL, "L7M 19");
                    return false;
                }
            }

            // PID values must be written while in M5, before ServoOn, which is why ServoOff comes
            // first in this method.
            if (!WritePID())
            {
                _expManager.SetExpCode(AIGainExceptionManager.EXP_CODE.STORE_PID_FAIL);
                return false;
            }

            //サーボオン処理
            ServoOn();

            // [プログラムの実行]
            SpecifyPrgNo(_aiGainValues.PrgNo);

            // [モータの動作]
            _valrivelComm.S1_StartUp();

            //モータ動作時間+使用者指定の余裕時間待つ
            Thread.Sleep((int)((MathClass.GetMonitorTime(_aiGainValues.MoveTime) + _aiGainValues.MoveTime + 0.1) * 1000));

            // アラームの検出→次スコアの取得
            switch (CheckAlarm())
            {
                // Before this switch the thread has slept for (GetMonitorTime(MoveTime) + MoveTime
                // + 0.1) × 1000 ms; for example, if GetMonitorTime returned 1.0 for a MoveTime of
                // 0.5, that is 1600 ms. The 0.1 matches the value placed in the run program's
                // third slot. An alarm that was reset still counts as success here, and the
                // waveform is read next.
                case ALARM_CHECK_L22_RESULT.NO_ALM:                 // ⑤AがYES
                case ALARM_CHECK_L22_RESULT.ALM_RESET_SUCCESS:      // ⑦アラーム解除が解除できなくなるまで繰り返して、解除成功
                    // [モータを止めているためサーボオフ処理(ジョグモード(M5))]
                    ServoOff();

                    //次アクション(②)
                    return true;
                // CheckAlarm has already set the exception code for every failure result, so these
                // branches only return false.
                case ALARM_CHECK_L22_RESULT.L22_FAIL:
                    return false;
                case ALARM_CHECK_L22_RESULT.MOTOR_STOP_FAIL:
                case ALARM_CHECK_L22_RESULT.L22_FAIL_AFTER_ALM_RESET:
                case ALARM_CHECK_L22_RESULT.ALM_RESET_IMPOSSIBLE:
                case ALARM_CHECK_L22_RESULT.ALM_RESET_FAIL:
                    return false;
            }

            // Reached only for a result not listed above, such as NON_NO_ALM, which CheckAlarm
            // itself never returns.
            return false;
        }

        /// <summary>
        /// 実モータを使った波形取得判定（波形取得判定と振動検出処理は異なる）
        ///  パラメータを省くと引用元のロジックに比較的近い範囲となるが、波形取得判定に含むと楽であったので
        /// </summary>
        /// <returns></returns>
        private GET_WAVE_RESULT AIGainModeGetWaveCtrl()
        {
            //発生トルク設定減チェック、モータ範囲入力数値チェック
            if (!IsPIDRangeIn())
            {
                // PID範囲外
                return GET_WAVE_RESULT.RNG_OVER_PID;
            }

            //アラームチェック用処理
            var isNoAlarm = false;
            // Passing true writes the alarm value of parameter 19 before the alarm program runs.
            // MotorToVALRIVELExec(true) below switches it back for the real run.
            if (!AlarmCheckExec(true, out isNoAlarm))
                return GET_WAVE_RESULT.ABNORMAL_END;

            // An alarm, even one that was successfully reset, ends the measurement of this cell
            // with score -1.
            if (!isNoAlarm)
            {
                //アラーム時の処理
                _scoreData.Score = -1;                  //評価を[-1]（アラーム発生）とする

                // Storing the alarm cell as measured makes AIGainModeGetScore return its -1 from
                // the cache on later visits.
                _scoreData.IsGetWave = true;
                _aiGainData.SetScoreTableData(_scoreData);

                _scoreData = new ScoreTableCellData();

                //正常実行(失敗)
                return GET_WAVE_RESULT.FAILURE_ALM_CHK;
            }

            //VALRIVELへのモータ動作実行(②)
            if (!MotorToVALRIVELExec(true))
                return GET_WAVE_RESULT.ABNORMAL_END;

            //（波形取得用）プログラムの実行
            if (!AIGainGetWave())
                return GET_WAVE_RESULT.ABNORMAL_END;

            //正常実行
            return GET_WAVE_RESULT.GET_SUCCESS;
        }
        #endregion

        #region 波形データ取得
        /// <summary>
        /// 波形データ取得
        /// </summary>
        /// <returns></returns>
        private bool AIGainGetWave()
        {
            // 計測時刻取得
            _scoreData.ScopeData.Time = DateTime.Now.ToString();
            // ドライババージョン取得
            _scoreData.ScopeData.DriverType = _driverInfo.DriverType;
            // シリアルNo.取得
            var serNo = _valrivelComm.L89_ModeOut();
            // The serial number reply is stored without checking its result.
            _scoreData.ScopeData.SerialNo = serNo.Value;
            // ユーザモニタスタート
            _progressDlg.Dispatcher.Invoke(() => { _speedView.SetAIGainProgress(true); });

            // 位置偏差波形生データ読込
            var posRes = _valrivelComm.L80_66_SpeedWaveformMeasuredValue();
            // The position-deviation and speed waveforms are read between the two
            // SetAIGainProgress calls, so the view's progress state is on only while the raw data
            // is fetched.
            _scoreData.ScopeData.OrderValueInt = posRes.ArrayValueInt;

            // 速度波形生データ読込
            var speedRes = _valrivelComm.L80_67_SpeedWaveformMeasuredValue();
            _scoreData.ScopeData.SpeedValueInt = speedRes.ArrayValueInt;

            // ユーザモニタストップ
            //判定処理が重そうだったので、先にストップを入れる
            _progressDlg.Dispatcher.Invoke(() => { _speedView.SetAIGainProgress(false); });

            //スコアの計算
            CalcAIGainScore();
            // Marks the cell as measured once it is scored, even if the score was forced to -1 by
            // an alarm code.
            _scoreData.IsGetWave = true;

            //波形とPID表示
            _progressDlg.Dispatcher.Invoke(() =>
            {
                // Sampling time and graph number are filled in on the UI thread, just before the
                // chart draws this cell.
                _scoreData.ScopeData.SamplingTime = (int)_aiGainValues.MonitorTime;
                _scoreData.ScopeData.No = _aiGainValues.GraphNo;
                _speedView.ViewChart(_scoreData.ScopeData);

                _speedView.SetPIDDispValue(_scoreData.G1, _scoreData.G2, _scoreData.PGainStr, _scoreData.IGainStr, _scoreData.DGainStr, _aiGainValues.MonitorTime);
            });

            // Only the first measured cell of the data object sets SerialNo.
            if (_aiGainData.SerialNo == null) _aiGainData.SerialNo = _scoreData.ScopeData.SerialNo;

            // The scored cell goes into the score table, and _scoreData becomes an empty cell.
            // That is why callers capture G1 and G2 beforehand or read results back by
            // coordinates.
            _aiGainData.SetScoreTableData(_scoreData);
            _scoreData = new ScoreTableCellData();

            return true;
        }

        /// <summary>
        /// スコアの計算
        /// </summary>
        private void CalcAIGainScore()
        {
            //アラーム時の処理
            if (!IsNoAlarm(_scoreData.AlarmCode))
            {
                // AlarmCode comes from CheckAlarm. Any value other than exactly "NO ALARM",
                // including an empty string after a failed L22 read, gives -1 and skips the rest
                // of the scoring.
                _scoreData.Score = -1;                  //評価を[-1]（アラーム発生）とする
                return;
            }

            // 評価開始点位置取得
            var startIndex = _scoreData.GetStartEvalutionPos();
            // サンプリング点数取得
            var smpPoints = _scoreData.GetSamplingPoints(_aiGainValues.MonitorCycle);

            // 指定モニタ時間内の位置偏差データの評価
            //改良２：DispWaveの算出は、位置偏差波形生データ読込の箇所に移動するように改良
            _scoreData.ConvertWaveToDisplacement();

            //条件減算点の算出
            var conditions = new ConditionScore[10];
            // Ten optional conditions, numbered 1 to 10 in the settings. Each enabled one gets its
            // amplitude converted with Resolution, so PreMotorOnlyOnceToVALRIVELExec must have run
            // first.
            for (var i = 0; i < conditions.Length; i++)
            {
                conditions[i] = new ConditionScore();
                conditions[i].IsUse = _settingValues.IsConditionCheck(i + 1);

                if (!conditions[i].IsUse) continue;
                //モータのエンコーダ1回転あたりの角度量と速度波形データから、モータ変位量Setに変換する
                conditions[i].ConvertCondAngleSecToPulse(_settingValues.GetConditionAmp(i + 1), _aiGainValues.Resolution);
            }
            // Scans samples from startIndex for smpPoints samples and stops early at the end of
            // DispWave.
            for (var i = startIndex; i < startIndex + smpPoints && i < _scoreData.DispWave.Length; i++)
            {
                for (var iCond = 0; iCond < conditions.Length; iCond++)
                {
                    if (!conditions[iCond].IsUse) continue;

                    //範囲内に初めて見つかった場合、範囲外に一度出た後範囲内に入った場合の処理
                    if (i > startIndex)
                    {
                        if (_scoreData.DispWave[i] <= conditions[iCond].AmpPulse
                            && conditions[iCond].AmpPulse * -1 <= _scoreData.DispWave[i])
                        {
                            // States: 1 below -AmpPulse, 2 inside the band, 3 above +AmpPulse.
                            // RangeOutCount rises only on entering 1 or 3 from another state. With
                            // an amplitude of 5 and samples 0, 7, 8, -6, 2, the count ends at 2.
                            conditions[iCond].RangeIn = 2;
                        }
                        else if (conditions[iCond].AmpPulse < _scoreData.DispWave[i])
                        {
                            if (conditions[iCond].RangeIn != 3) conditions[iCond].RangeOutCount++;
                            conditions[iCond].RangeIn = 3;
                        }
                        else if (_scoreData.DispWave[i] < conditions[iCond].AmpPulse * -1)
                        {
                            if (conditions[iCond].RangeIn != 1) conditions[iCond].RangeOutCount++;
                            conditions[iCond].RangeIn = 1;
                        }
                    }
                    else if (i == startIndex)
                    {
                        // The first sample only sets the starting state. Starting outside the band
                        // does not count as an exit.
                        if (_scoreData.DispWave[i] <= conditions[iCond].AmpPulse
                            && conditions[iCond].AmpPulse * -1 <= _scoreData.DispWave[i])
                        {
                            conditions[iCond].RangeIn = 2;
                        }
                        else if (conditions[iCond].AmpPulse < _scoreData.DispWave[i])
                        {
                            conditions[iCond].RangeIn = 3;
                        }
                        else if (_scoreData.DispWave[i] < conditions[iCond].AmpPulse * -1)
                        {
                            conditions[iCond].RangeIn = 1;
                        }
                    }
                }
            }

            for (var i = 0; i < conditions.Length; i++)
            {
                conditions[i].MinusScore = 0;
                // A condition subtracts its configured points only when the number of exits
                // reaches its time setting. With a setting of 3 and a count of 2, nothing is
                // subtracted.
                if (!conditions[i].IsUse || _settingValues.GetConditionTime(i + 1) > conditions[i].RangeOutCount) continue;
                conditions[i].MinusScore = _settingValues.GetConditionMinus(i + 1);
            }

            //100からスコアを減算する
            int retScore = 100;

            //安定時間減算が有効かを判定し、減算する
            int stab1Minus;
            int stab2Minus;
            // Two settling penalties, computed from the last point where the wave leaves each
            // band, come off the 100 before the condition penalties.
            SetStabMinusPoint(_scoreData.DispWave, startIndex, smpPoints, out stab1Minus, out stab2Minus);

            retScore = retScore - stab1Minus - stab2Minus;

            //信号発生時に条件減算し ※複数の条件により減算される可能性もある
            for (var i = 0; i < conditions.Length; i++)
            {
                if (!conditions[i].IsUse) continue;
                retScore -= conditions[i].MinusScore;
            }

            // Penalties may add up past 100, so the score is clamped to the range 0 to 100.
            if (retScore < 0) retScore = 0;
            _scoreData.Score = retScore;
        }

        /// <summary>
        /// 安定時間の設定点を更新
        /// </summary>
        /// <param name="pulseWave"></param>
        /// <param name="startIndex">評価開始点の位置</param>
        /// <param name="smpPoints">サンプリング点数</param>
        private void SetStabMinusPoint(double[] pulseWave, int startIndex, int smpPoints, out int stabMinus1, out int stabMinus2)
        {
            // Both band widths are converted with Resolution, like the condition amplitudes.
            var amp1 = MathClass.ConvertCondAngleSecToPulse(_settingValues.Stab1Amplitude, _aiGainValues.Resolution);
            var amp2 = MathClass.ConvertCondAngleSecToPulse(_settingValues.Stab2Amplitude, _aiGainValues.Resolution);

            var findMinus1 = false;
            var findMinus2 = false;
            //改良１：事前に取得済みのポイント位置から逆算するように修正
            var stabMinusPointIndex1 = -1;
            var stabMinusPointIndex2 = -1;

            var lastIndex = startIndex + smpPoints;
            // Covers startIndex to startIndex + smpPoints inclusive, clamped to the last sample
            // when the wave is shorter.
            if (pulseWave.Length <= lastIndex) lastIndex = pulseWave.Length - 1;

            // Scanning backwards means the first out-of-band sample found is the last excursion,
            // the point after which the wave stays inside the band.
            for (var iPos = lastIndex; iPos >= startIndex; iPos--)
            {
                if (!findMinus1)
                {
                    if (amp1 < pulseWave[iPos] || pulseWave[iPos] < amp1 * -1)
                    {
                        findMinus1 = true;
                        stabMinusPointIndex1 = iPos;
                    }
                }
                if (!findMinus2)
                {
                    if (amp2 < pulseWave[iPos] || pulseWave[iPos] < amp2 * -1)
                    {
                        findMinus2 = true;
                        stabMinusPointIndex2 = iPos;
                    }
                }
                // Stops once both bands have their last excursion. If one band is never exceeded,
                // its index stays -1 and its penalty is 0.
                if (findMinus1 && findMinus2) break;
            }

            // Each penalty grows with the time from the evaluation start to that last excursion,
            // so later settling costs more.
            stabMinus1 = GetStabMinusPoint(startIndex, smpPoints, stabMinusPointIndex1, _settingValues.Stab1Weight, _aiGainValues.MonitorCycle);
            stabMinus2 = GetStabMinusPoint(startIndex, smpPoints, stabMinusPointIndex2, _settingValues.Stab2Weight, _aiGainValues.MonitorCycle);

            return;
        }

        /// <summary>
        /// 安定時間の設定点を取得
        /// </summary>
        /// <param name="startIndex"></param>
        /// <param name="smpPoints"></param>
        /// <param name="stabPos"></param>
        /// <param name="weight"></param>
        /// <param name="monitorCycle"></param>
        private int GetStabMinusPoint(int startIndex, int smpPoints, int stabPos, double weight, double monitorCycle)
        {
            if (stabPos < 0) return 0;

            // For example, stabPos 120, startIndex 100 and monitorCycle 0.001 give 20 × 1 = 20. A
            // weight of 0.5 makes 10 before MathClass.GetRoundDecimal.
            var stabWaitTime = (stabPos - startIndex) * (monitorCycle * 1000);
            //小数点以下切り捨てに修正
            return (int)MathClass.GetRoundDecimal(stabWaitTime * weight);
        }
        #endregion

        #region 共通処理部(実行前処理～実行後処理～再計算処理)
        /// <summary>
        /// 【アラーム検出用制御】
        ///     事前準備をした後、アラーム検出用プログラムを実行する
        /// </summary>
        /// <param name="isParam19Set">パラメータ19のセット有無</param>
        /// <param name="isNoAlarm">アラームかどうかを取得</param>
        /// <returns></returns>
        private bool AlarmCheckExec(bool isParam19Set, out bool isNoAlarm)
        {
            // Starts false so that every early return reports an alarm state alongside the
            // failure.
            isNoAlarm = false;

            //ゲイン調整実行前処理
            ServoOff();

            // False is passed by sweeps whose caller already wrote parameter 19. True is passed by
            // single-cell checks that follow a run-value write.
            if (isParam19Set)
            {
                // 改良４：設定値が間違っていたので、修正
                //起動時と停止時で、アラーム状態パラメータ確定範囲(パラメータ19)の解除措置
                if (!WriteParam19(isAlarm: true))
                {
                    _expManager.SetExpCode(AIGainExceptionManager.EXP_CODE.STORE_CMD_FAIL, "L7M 19");
                    return false;
                }
            }

            // The cell's PID values go in while in M5. ServoOn follows, then the alarm program at
            // PrgNo + 1 is selected and started.
            if (!WritePID())
            {
                _expManager.SetExpCode(AIGainExceptionManager.EXP_CODE.STORE_PID_FAIL);
                return false;
            }

            //サーボオン処理
            ServoOn();

            // [プログラムの実行]
            SpecifyPrgNo(_aiGainValues.PrgNo + 1);

            //モータの動作開始
            _valrivelComm.S1_StartUp();

            // アラームリセット待ち時間分待機する
            Thread.Sleep(MathClass.GetWaitTime(_settingValues.Time) * 1000);

            // The wait comes from MathClass.GetWaitTime on the time setting, multiplied by 1000
            // for Thread.Sleep's milliseconds, before the alarm state is read.
            switch (CheckAlarm())
            {
                //⑤AがYESの時
                case ALARM_CHECK_L22_RESULT.NO_ALM:                 // アラームが発生していない

                    isNoAlarm = true;
                    break;
                //②a  L22に失敗した時
                case ALARM_CHECK_L22_RESULT.L22_FAIL:
                    return false;
                //⑦アラーム解除が解除できなくなるまで繰り返して、解除成功
                case ALARM_CHECK_L22_RESULT.ALM_RESET_SUCCESS:       // アラームが発生していたが、発生中のアラームがすべて解除できた。
                    // The alarm occurred but was cleared, so this returns true with isNoAlarm
                    // false. The caller records an alarm cell and the run goes on.
                    isNoAlarm = false;
                    break;
                //モータを制御できなかった場合はこちらへ移動されています
                case ALARM_CHECK_L22_RESULT.MOTOR_STOP_FAIL:
                case ALARM_CHECK_L22_RESULT.L22_FAIL_AFTER_ALM_RESET:
                case ALARM_CHECK_L22_RESULT.ALM_RESET_IMPOSSIBLE:
                case ALARM_CHECK_L22_RESULT.ALM_RESET_FAIL:
                    // Failures that leave the driver in an unknown state return false; CheckAlarm
                    // has already stored the exception code.
                    isNoAlarm = false;
                    return false;
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// 各種アラームの判定（実モータで判定）
        /// </summary>
        /// <returns></returns>
        private ALARM_CHECK_L22_RESULT CheckAlarm()
        {
            var value = string.Empty;
            var ret = ALARM_CHECK_L22_RESULT.NO_ALM;
            //発生中のアラーム番号取得
            ret = IsNoAlarmL22(ref value);
            // The first L22 reading is kept as the cell's AlarmCode. On a failed read it stays an
            // empty string, which CalcAIGainScore treats as an alarm.
            _scoreData.AlarmCode = value;

            switch (ret)
            {
                // Only NO_ALM returns without touching the motor. NON_NO_ALM falls through to the
                // stop-and-reset sequence.
                case ALARM_CHECK_L22_RESULT.NO_ALM:           // ⑤AがYES
                    return ret;
                case ALARM_CHECK_L22_RESULT.L22_FAIL:
                    _expManager.SetExpCode(AIGainExceptionManager.EXP_CODE.STORE_CMD_FAIL, "L22");
                    return ret;
                case ALARM_CHECK_L22_RESULT.NON_NO_ALM:             // ⑤AがNO
                    break;
            }

            //モータが止まるまで待つ
            if (!CheckMotorFreeRun())
            {
                // The reset is attempted only after the position stops changing, since
                // CheckMotorFreeRun is waited on first.
                _expManager.SetExpCode(AIGainExceptionManager.EXP_CODE.MOTOR_STOP_FAIL);
                return ALARM_CHECK_L22_RESULT.MOTOR_STOP_FAIL;
            }

            //サーボオフしてアラームを解除する
            ServoOff();

            // ServoOff before S7 puts the driver in M5 before the reset is sent.
            var res = _valrivelComm.S7_AlarmReset();
            if (res.Result != CONNECT_RESULT.RESULT_OK)
            {
                _expManager.SetExpCode(AIGainExceptionManager.EXP_CODE.STORE_CMD_FAIL, "S7");
                return ALARM_CHECK_L22_RESULT.ALM_RESET_FAIL;
            }

            //発生中のアラーム番号取得
            ret = IsNoAlarmL22(ref value);

            switch (ret)
            {
                case ALARM_CHECK_L22_RESULT.NO_ALM:               // ⑦アラーム解除が解除できなくなるまで繰り返して、解除成功
                    // The second L22 read decides the outcome. Its value is used only in the
                    // S7_FAIL code and does not replace the AlarmCode stored above.
                    return ALARM_CHECK_L22_RESULT.ALM_RESET_SUCCESS;
                case ALARM_CHECK_L22_RESULT.L22_FAIL:
                    _expManager.SetExpCode(AIGainExceptionManager.EXP_CODE.STORE_CMD_FAIL, "L22");
                    return ALARM_CHECK_L22_RESULT.L22_FAIL_AFTER_ALM_RESET;
                case ALARM_CHECK_L22_RESULT.NON_NO_ALM:          // まだアラーム発生中
                    _expManager.SetExpCode(AIGainExceptionManager.EXP_CODE.S7_FAIL, value);
                    return ALARM_CHECK_L22_RESULT.ALM_RESET_IMPOSSIBLE;
            }

            //ここに来ることはない
            return ALARM_CHECK_L22_RESULT.ALM_RESET_FAIL;
        }

        /// <summary>
        ///     顕在化しているアラームコードを参照
        /// </summary>
        /// <returns>ALM_CHECK_L22_RESULT</returns>
        private ALARM_CHECK_L22_RESULT IsNoAlarmL22(ref string value)
        {
            //発生中のアラーム番号取得
            var res = _valrivelComm.L22_AlarmNumOut();
            // value is written only on a successful read, so the caller's string keeps its old
            // content when L22 fails.
            if (res.Result != CONNECT_RESULT.RESULT_OK)
            {
                return ALARM_CHECK_L22_RESULT.L22_FAIL;
            }

            value = res.Value;
            if (IsNoAlarm(value))
            {
                return ALARM_CHECK_L22_RESULT.NO_ALM;       // アラームが発生していない
            }
            return ALARM_CHECK_L22_RESULT.NON_NO_ALM;       // まだアラーム発生中
        }

        /// <summary>
        /// 指定した値がNO ALARMかどうか
        /// </summary>
        /// <param name="value">アラーム番号</param>
        /// <returns></returns>
        private bool IsNoAlarm(string value)
        {
            // Exact, case-sensitive comparison. Extra spaces or other text count as an alarm.
            return value == "NO ALARM";
        }

        /// <summary>
        /// モータが完全に止まっているか（ラグ考慮50msまでOK）
        /// </summary>
        /// <returns></returns>
        private bool CheckMotorFreeRun()
        {
            var roopCount = 0;

            do
            {
                // Each try waits 500 ms, reads the position, waits 500 ms and reads again, so 300
                // tries take at least 300 s. A change under 0.05 counts as stopped.
                Thread.Sleep(500);

                //現在位置を取得
                var posBefore = _valrivelComm.L6_CurrentPosOut_Degree_G92().Value;

                //500m秒待つ
                Thread.Sleep(500);

                //もう一度現在位置を取得
                var posAfter = _valrivelComm.L6_CurrentPosOut_Degree_G92().Value;

                //2つの値を比較
                double.TryParse(posBefore, out var sourceValue);
                double.TryParse(posAfter, out var newValue);
                // Unparsable replies parse as 0. Two failed reads therefore look like a stopped
                // motor.
                if (MathClass.GetAbs(sourceValue, newValue) < 0.05)
                    return true;

                roopCount++;

                //5分以上待ってもとまらなければ警告
            } while (roopCount < 300);

            return false;
        }

        /// <summary>
        /// モータが動作しているか
        /// </summary>
        /// <returns></returns>
        private bool CheckMoving()
        {
            // L6：現在位置系3
            // degree表示
            Thread.Sleep(1000);
            var posBefore = _valrivelComm.L6_CurrentPosOut_Degree_G92().Value;

            //1秒待つ
            Thread.Sleep(1000);

            //もう一度現在位置を取得
            var posAfter = _valrivelComm.L6_CurrentPosOut_Degree_G92().Value;

            //2つの値を比較
            double.TryParse(posBefore, out var srcValue);
            double.TryParse(posAfter, out var newValue);

            // About 2 s per call. A change above 0.01 between the two reads counts as moving, and
            // unparsable reads become 0.
            return Math.Abs(srcValue - newValue) > 0.01;
        }

        /// <summary>
        /// パラメータ81,80,82の設定
        /// </summary>
        /// <returns></returns>
        private bool WritePID()
        {
            // All three writes are sent even if an earlier one fails, and the result is true only
            // when all three succeed.
            var resGain = _valrivelComm.L7_ParamDataIn(81, _scoreData.PGainStr, true);
            var resIntegGain = _valrivelComm.L7_ParamDataIn(80, _scoreData.IGainStr, true);
            var resDiffGain = _valrivelComm.L7_ParamDataIn(82, _scoreData.DGainStr, true);

            //ドライバが書き込みを許可しなかったり、値の変更に失敗した場合はFalse
            return
                resGain.Result == CONNECT_RESULT.RESULT_OK &&
                resIntegGain.Result == CONNECT_RESULT.RESULT_OK &&
                resDiffGain.Result == CONNECT_RESULT.RESULT_OK;
        }

        /// <summary>
        ///  発生トルク設定減チェック、モータ範囲入力数値チェック
        /// </summary>
        /// <returns></returns>
        private bool IsPIDRangeIn()
        {
            //PID算出条件
            var g1 = _scoreData.G1;
            var g2 = _scoreData.G2;
            _scoreData.PGain = _gainTable.GetPGain(g1, g2);
            _scoreData.IGainOrigin = _gainTable.GetIGain(g1, g2);
            _scoreData.DGain = _gainTable.GetDGain(g1, g2);

            //計算
            double.TryParse(_aiGainData.Prm72, out var dLvcHz);
            //位置ループ積分ゲイン
            _scoreData.IGain = MathClass.GetRoundPoint(_scoreData.IGainOrigin * dLvcHz, 4);

            //各PID値が最大値をオーバしているか判定
            if (!CheckRangeInPID(_scoreData.PGain, _scoreData.IGain, _scoreData.DGain, _scoreData.IGainOrigin))
            {
                // An out-of-range cell gets score 0 and IsPIDRangeIn false. The range-over
                // handlers then store it without running the motor.
                _scoreData.IsPIDRangeIn = false;
                _scoreData.Score = 0;
                return false;
            }

            _scoreData.IsPIDRangeIn = true;
            return true;
        }

        /// <summary>
        /// PIDチェック
        /// </summary>
        /// <param name="pGain"></param>
        /// <param name="iGain"></param>
        /// <param name="dGain"></param>
        /// <returns></returns>
        private bool CheckRangeInPID(double pGain, double iGain, double dGain, double iGainOrigin)
        {
            XmlParamInfo paramInfo = null;

            //対象機種のパラメータ情報を取得する
            switch (_driverInfo.DriverType)
            {
                // Parameter limits are looked up only for TS, TH, MU and XS. For any other type
                // paramInfo stays null and every cell counts as out of range.
                case var _ when _driverInfo.DriverType == ResourceManager.ResourceManager.TS_TYPE:
                case var _ when _driverInfo.DriverType == ResourceManager.ResourceManager.TH_TYPE:
                case var _ when _driverInfo.DriverType == ResourceManager.ResourceManager.MU_TYPE:
                case var _ when _driverInfo.DriverType == ResourceManager.ResourceManager.XS_TYPE:
                    paramInfo = _resource.GetXmlParamInfo(_driverInfo.DriverType);
                    break;
            }

            if (paramInfo == null)
                return false;

            _aiGainData.SetParamInfo(paramInfo);
            return _aiGainData.CheckPIDValue(iGain, iGainOrigin, pGain, dGain);
        }

        /// <summary>
        /// 実行プログラム番号指定
        /// </summary>
        /// <param name="prgNo">プログラムNo</param>
        /// <returns></returns>
        private bool SpecifyPrgNo(int prgNo)
        {
            // Selects which stored program S1_StartUp will run. The callers here do not check the
            // result.
            var res = _valrivelComm.L16_NcProgOut(prgNo);
            return res.Result == CONNECT_RESULT.RESULT_OK;
        }
        #endregion

        #region プログラム
        /// <summary>
        /// (@Normal)Alarm検出用プログラム
        /// </summary>
        /// <returns></returns>
        private bool WritePrgForAlarm()
        {
            //プログラム作成
            var moveAngle = MathClass.GetMaxIntegerValue(_aiGainValues.MoveAngle * 10) / 10d;
            var moveTime = MathClass.GetMaxIntegerValue(_aiGainValues.MoveTime * 100) / 100d;

            // The four alarm-program slots receive angle, time, angle and time, using the same
            // rounding as the run program.
            var prg = string.Format(_prgForAlm, moveAngle, moveTime, moveAngle, moveTime);

            // Stored at PrgNo + 1, the number AlarmCheckExec selects, so it never overwrites the
            // run program at PrgNo.
            if (!WritePrg(_aiGainValues.PrgNo + 1, prg))
            {
                _expManager.SetExpCode(AIGainExceptionManager.EXP_CODE.STORE_PRG_FAIL);
                return false;
            }

            return true;
        }

        /// <summary>
        /// プログラム格納
        /// </summary>
        /// <param name="prgNo"></param>
        /// <param name="prg"></param>
        /// <returns></returns>
        private bool WritePrg(int prgNo, string prg)
        {
            //同一プログラム番号削除
            if (!DeletePrg(prgNo)) return false;

            // "0"番目が値が入りません（@05）
            if (CONNECT_RESULT.RESULT_OK != _valrivelComm.L11_NcProgIn($"O{prgNo};{prg}").Result)
            {
                // The program text is sent as "O" followed by the number and a semicolon, then the
                // program body. For PrgNo 10 that is "O10;" followed by the run template.
                ShowMessageInvoke(_resource.getLanguage("RES_ID_STORE_PROGRAM_ERR_MESSAGE"));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Progressのプログラムを削除
        /// 　使っているプログラム番号のみ削除する
        /// </summary>
        private bool DeletePrg()
        {
            // With no open connection there is nothing to delete, and this reports success, so
            // closing the score table still works after a disconnect.
            if (_valrivelComm == null || !_valrivelComm.IsOpen()) return true;

            // Both programs are derived from the same PrgNo: the run program at PrgNo and the
            // alarm program at PrgNo + 1.
            var prgNo = _aiGainValues.PrgNo;

            //実行していたプログラムの削除
            if (!DeletePrg(prgNo)) return false;

            //アラーム再現プログラムの削除
            if (!DeletePrg(prgNo + 1)) return false;

            return true;
        }

        /// <summary>
        /// プログラム削除
        /// </summary>
        /// <param name="prgNo"></param>
        /// <returns></returns>
        private bool DeletePrg(int prgNo)
        {
            var existPrg = false;
            if (!ExistPrgNo(prgNo, ref existPrg)) return false;

            // Deleting is skipped when the number is not listed, so a missing program is not an
            // error.
            if (existPrg && (_valrivelComm.L17_NcProgDel(prgNo).Result != CONNECT_RESULT.RESULT_OK))
            {
                ShowMessageInvoke(_resource.getLanguage("RES_ID_DELETE_PROGRAM_ERR_MESSAGE"));
                return false;
            }

            return true;
        }

        /// <summary>
        /// プログラム番号の存在判定
        /// </summary>
        /// <param name="prgNo"></param>
        /// <returns></returns>
        private bool ExistPrgNo(int prgNo, ref bool existPrg)
        {
            //プログラムリスト取得
            var prgRes = _valrivelComm.L13_NcProgNumDirectoryOut();
            if (prgRes.Result != CONNECT_RESULT.RESULT_OK)
            {
                ShowMessageInvoke(_resource.getLanguage("RES_ID_READ_PROGRAM_LIST_ERR_MESSAGE"));
                return false;
            }

            // A reply of 5 characters or fewer is treated as an empty list.
            if (prgRes.Value.Length <= 5)
            {
                existPrg = false;
                return true;
            }

            //先頭に項目名が入っているので除外
            var prgNoList = prgRes.Value
                .TrimEnd().Split(" ")
                .Skip(1)
                .ToArray();

            // After the first token, which is skipped as the header, numbers are compared as exact
            // strings. A reply listing 10 and 11 after the header means PrgNo 10 and its alarm
            // program both exist.
            existPrg = prgNoList.Contains(prgNo.ToString());
            return true;
        }
        #endregion

        #region パラメータ
        /// <summary>
        /// パラメータ(1,16,17,13,47,67,72)の書込み
        /// </summary>
        /// <returns></returns>
        private bool WriteParam()
        {
            // Setting parameters are written first, then 67 and 72 at the driver type's specified
            // values. These are the same values InitAIGainExecInfo records as the starting Prm67
            // and Prm72.
            if (!WriteSettingParam()) return false;

            // [パラメータ設定(67)]
            if (!WriteParam(67, SpecifiedParam.GetIGainLimitValue(_driverInfo.DriverType))) return false;

            // [パラメータ設定(72)]
            if (!WriteParam(72, SpecifiedParam.GetIGainMagSpecifiedValue(_driverInfo.DriverType, _resource.ModelName))) return false;

            return true;
        }

        /// <summary>
        /// 「自動ゲイン初期値ダイアログ」にて設定する対象のパラメータの書込み
        /// </summary>
        /// <returns></returns>
        private bool WriteSettingParam()
        {
            //設定した値を書き込む
            // [パラメータ設定(1)]
            if (!WriteParam(1, _settingValues.CamCurvePrm1.ToString())) return false;

            // [パラメータ設定(16)]
            if (!WriteParam(16, _settingValues.MovePrm16.ToString())) return false;

            // [パラメータ設定(17)]
            if (!WriteParam(17, _settingValues.MovePrm17.ToString())) return false;

            // [パラメータ設定(13)]
            if (!WriteParam(13, "2")) return false;//動作型は加減速で固定

            //改良５：Progress処理が含まれている部分の見落とし
            // [パラメータ設定(47)※毎回セット]
            if (!WriteParam(47, "0")) return false;

            // Parameters 1, 16, 17, 13 and 47 are written in order, and the first failure stops
            // the rest. The reget path calls this again, so a re-measurement uses the current
            // dialog settings.
            return true;
        }

        /// <summary>
        /// パラメータの値を書き込む
        /// </summary>
        /// <param name="prmNo"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool WriteParam(int prmNo, string value)
        {
            //L7：パラメータ値書込
            var res = _valrivelComm.L7_ParamDataIn(prmNo, value, true);

            // Failures are reported directly when no progress dialog exists yet, and otherwise
            // through its dispatcher, which lets this run both from ShowAIGainDialog and from the
            // worker thread.
            if (res.Result == CONNECT_RESULT.RESULT_OK)
                return true;

            //パラメータ格納エラーダイアログ表示(Msg1：パラメータ書込みエラー)
            if (_progressDlg == null)
                ShowMessage(string.Format(_resource.getLanguage("RES_ID_PARAM_STORE_ERR_MESSAGE"), prmNo));
            else
                ShowMessageInvoke(string.Format(_resource.getLanguage("RES_ID_PARAM_STORE_ERR_MESSAGE"), prmNo));

            return false;
        }

        /// <summary>
        /// パラメータ19（アラーム状態で保持するかどうか）の書込み
        /// </summary>
        /// <param name="isAlarm"></param>
        /// <returns></returns>
        private bool WriteParam19(bool isAlarm)
        {
            // true selects Prm19, used while alarm programs run; false selects MovePrm19, used for
            // measuring runs.
            var value = isAlarm ? _settingValues.Prm19 : _settingValues.MovePrm19;
            // [パラメータ設定A(19)]
            if (_valrivelComm.L7_ParamDataIn(19, value.ToString(), true).Result != CONNECT_RESULT.RESULT_OK)
            {
                //パラメータ格納エラーダイアログ表示(Msg1：パラメータ格納エラー)
                ShowMessageInvoke(string.Format(_resource.getLanguage("RES_ID_PARAM_STORE_ERR_MESSAGE"), 19));
                // Always reports through ShowMessageInvoke, so it relies on _progressDlg having
                // been created. Every caller here runs under a progress dialog.
                return false;
            }

            return true;
        }
        #endregion

        #region サーボ処理
        /// <summary>
        /// ServoOff処理
        /// </summary>
        /// <param name="isMes"></param>
        /// <returns></returns>
        private bool ServoOff(bool isMes = false)
        {
            //反映の間隔にラグがある為、待ちを入れる
            Thread.Sleep(1000);

            //L21：運転モード出力
            var res = _valrivelComm.L21_ModeOut();
            // The one-second wait comes before the mode read. Every ServoOff call therefore costs
            // at least a second, even when the driver is already in M5.
            if (res.Result != CONNECT_RESULT.RESULT_OK)
            {
                //「運転モード取得エラー」ダイアログ表示
                if (isMes) ShowMessageInvoke(_resource.getLanguage("RES_ID_RUN_MODE_GET_ERR"));
                return false;
            }

            // [ﾁｪｯｸ ｻｰﾎﾞｵﾝ]
            if (res.Value == "M5")
                return true;

            //M5：ジョグモード(サーボオフ)
            if (_valrivelComm.M5_JogMode().Result != CONNECT_RESULT.RESULT_OK)
            {
                if (isMes) ShowMessageInvoke(_resource.getLanguage("RES_ID_SERVO_OFF_ERR_2"));
                return false;
            }

            // The 500 ms wait follows only an actual switch to M5.
            Thread.Sleep(500);

            return true;
        }

        /// <summary>
        /// ServoOn処理
        /// </summary>
        /// <param name="isMes"></param>
        /// <returns></returns>
        private bool ServoOn(bool isMes = false)
        {
            //L21：運転モード出力
            var res = _valrivelComm.L21_ModeOut();
            // Exactly "M1" counts as servo on. Any other mode is switched with the M1 command.
            if (res.Result != CONNECT_RESULT.RESULT_OK)
            {
                //「運転モード取得エラー」ダイアログ表示
                if (isMes) ShowMessageInvoke(_resource.getLanguage("RES_ID_RUN_MODE_GET_ERR"));
                return false;
            }

            // [ﾁｪｯｸ ｻｰﾎﾞｵﾝ]
            if (res.Value == "M1")
                return true;

            //M1：自動操作モード(サーボオン)
            if (_valrivelComm.M1_AutomaticOperationMode().Result != CONNECT_RESULT.RESULT_OK)
            {
                if (isMes) ShowMessageInvoke(_resource.getLanguage("RES_ID_SERVO_ON_ERR_MESS"));
                return false;
            }

            // As in ServoOff, the 500 ms settle follows only an actual mode change.
            Thread.Sleep(500);

            return true;
        }
        #endregion

        #region 指令速度
        /// <summary>
        /// 指令速度
        /// </summary>
        /// <returns></returns>
        private string GetTuneSpeedSpecifiedValue()
        {
            // Written to parameter 89 before tuning. Types other than TS, XS and MU get "0".
            switch (_driverInfo.DriverType)
            {
                case var _ when _driverInfo.DriverType == ResourceManager.ResourceManager.TS_TYPE:
                case var _ when _driverInfo.DriverType == ResourceManager.ResourceManager.XS_TYPE:
                    return "700";
                case var _ when _driverInfo.DriverType == ResourceManager.ResourceManager.MU_TYPE:
                    return "1500";
                default:
                    return "0";
            }
        }

        /// <summary>
        /// 自動チューニング実行
        /// </summary>
        /// <returns></returns>
        private string GetAutoTuneCmdSpecifiedValue()
        {
            // Written to parameter 83 to start tuning: "12" for MU, TS and XS, and "0" for every
            // other type.
            switch (_driverInfo.DriverType)
            {
                case var _ when _driverInfo.DriverType == ResourceManager.ResourceManager.MU_TYPE:
                case var _ when _driverInfo.DriverType == ResourceManager.ResourceManager.TS_TYPE:
                case var _ when _driverInfo.DriverType == ResourceManager.ResourceManager.XS_TYPE:   // 12：ﾁｭｰﾆﾝｸﾞ＋初回のみ、負荷ｲﾝﾗｲ2倍実施
                    return "12";
                default:    // SGタイプ/GSタイプは「0」
                    return "0";
            }
        }
        #endregion

        #region AIGainScoreMatのメソッド化(波形を再取得する際の示唆すゲイン表示値で、縮退したテーブル表示をすと困る)
        /// <summary>
        /// AIGainScoreMatのメソッド化
        /// 　指定したp,i,d値のグラフを再取得する。
        /// 　指定したポジションでアラームを検出したらプログレスバーを表示して完了報告をする。
        /// </summary>
        /// <param name="g1"></param>
        /// <param name="g2"></param>
        /// <param name="isProcCmp"></param>
        private void AIGainScoreMatDlgGetWaveCtrl(int g1, int g2, bool isProcCmp)
        {
            //パラメータ設定
            WriteParam(67, _aiGainData.Prm67);
            // Rewrites the Prm67 and Prm72 held in _aiGainData, so the re-measurement uses the
            // pair the results were kept with.
            WriteParam(72, _aiGainData.Prm72);

            // Clearing the score data here means AIGainModeGetWaveCtrl measures the cell again
            // instead of reusing a cached result.
            _aiGainData.InitScoreData();
            _scoreData = new ScoreTableCellData();
            _scoreData.SetG1G2(g1, g2);

            // isProcCmp is passed in by the score table. AIGainScoreMatDlgGetWaveCtrl() reads it
            // back as IsProcCmp to decide whether parameters and programs must be written again
            // first.
            _progressDlg = new ProgressDialog(_resource, isProcCmp);
            // Called directly, not through Invoke, because this method runs on the UI thread as a
            // score table callback.
            UpdateProgressDlg();

            //ゲイン自動調整処理
            _progressDlg.Loaded += RegetProgressDlg_Loaded;
            // Blocks until the reget worker closes the dialog. Meanwhile the Loaded handler below
            // does the measurement.
            _progressDlg.ShowDialog();
        }

        private async void RegetProgressDlg_Loaded(object sender, RoutedEventArgs e)
        {
            // The same busy flag as a full run, so IsStart is also true during a single-cell
            // reget.
            _startFlg = true;

            await Task.Run(() =>
            {
                // Captured before measuring, because AIGainGetWave and the alarm path replace
                // _scoreData with an empty cell.
                var g1 = _scoreData.G1;
                var g2 = _scoreData.G2;
                // The cell object is fetched before measuring and handed to the score table once
                // the measurement is done.
                var data = _aiGainData.GetScoreTableCellData(g1, g2);

                // Success and alarm each show a message and mark the process as complete.
                // ABNORMAL_END leaves IsProcCmp as it was, and any other result marks it complete
                // without a message.
                switch (AIGainScoreMatDlgGetWaveCtrl())
                {
                    case GET_WAVE_RESULT.GET_SUCCESS:
                        ShowMessageInvoke(_resource.getLanguage("RES_ID_AIGAIN_REGET_SUCCESS_MESS"));
                        _progressDlg.IsProcCmp = true;
                        break;

                    //アラーム発生をメッセージで知らせ、処理完了とする
                    case GET_WAVE_RESULT.FAILURE_ALM_CHK:
                        ShowMessageInvoke(_resource.getLanguage("RES_ID_AIGAIN_ALARM_ERR_MESS"));
                        _progressDlg.IsProcCmp = true;
                        break;

                    //終了処理
                    case GET_WAVE_RESULT.ABNORMAL_END:
                        break;
                    default:
                        _progressDlg.IsProcCmp = true;
                        break;
                }

                //スコアテーブルの更新
                _aiGainData.SetScoreTableDataDic(g1, g2);

                // The score table is updated, brought forward and the progress dialog closed in
                // one UI-thread call, after the dictionary was refreshed for this cell.
                _progressDlg.Dispatcher.Invoke(() =>
                {
                    _scoreTableDlg.UpdateScoreTable(data, _progressDlg.IsProcCmp);
                    _scoreTableDlg.Activate();
                    _progressDlg.Close();
                });
            });

            // Runs after the worker finishes, back on the UI thread.
            _startFlg = false;
        }

        /// <summary>
        /// AIGainScoreMatのメソッド化
        /// </summary>
        /// <returns></returns>
        private GET_WAVE_RESULT AIGainScoreMatDlgGetWaveCtrl()
        {
            var ret = GET_WAVE_RESULT.ABNORMAL_END;
            // Setup runs only while IsProcCmp is false: setting parameters, Resolution and the run
            // program, then the alarm program. When it is true, the programs already stored on the
            // driver are used as they are.
            if (!_progressDlg.IsProcCmp)
            {
                //パラメータ設定
                if (!WriteSettingParam()) return ret;

                //VALRIVELへのモータ動作が一回だけの際必要な準備処理
                if (!PreMotorOnlyOnceToVALRIVELExec()) return ret;

                //アラーム検出用のプログラム前処理
                if (!WritePrgForAlarm()) return ret;
            }

            //VALRIVELへのモータ動作実行判定付き波形取得
            return AIGainModeGetWaveCtrl();
        }
        #endregion

        #region スコアを再確認
        /// <summary>
        /// スコアテーブル表示
        /// </summary>
        public void ShowScoreTable()
        {
            //実行情報が未作成の場合は作成する
            if (_aiGainData == null)
            {
                // Built without SetMaxPrm or InitScoreData, unlike InitAIGainExecInfo. It only
                // needs to carry the driver type, model and specified parameters for an empty
                // table.
                _aiGainData = new AIGainExecData();
                _aiGainData.DriverType = _driverInfo.DriverType;
                _aiGainData.ModelName = _resource.ModelName;
                _aiGainData.Prm67 = SpecifiedParam.GetIGainLimitValue(_driverInfo.DriverType);
                _aiGainData.Prm72 = SpecifiedParam.GetIGainMagSpecifiedValue(_driverInfo.DriverType, _resource.ModelName);
                _aiGainData.CreateParamData();
            }

            // The dialog is created once and reused, keeping whatever results it already shows.
            if (_scoreTableDlg == null)
            {
                _scoreTableDlg = new ScoreTableDialog(_resource, _driverInfo, _speedView,
                    _restoreParam, _aiGainData);
            }

            // ダイアログが表示されているかどうか判定
            if (_scoreTableDlg.IsVisible)
            {
                // An open table is only brought forward. No backup runs and no data is reloaded.
                _scoreTableDlg.Activate();
                return;
            }

            //一度処理を実行していたらパラメータを退避(IsAIGainFinがtrueならダイアログが一度は開かれている＝パラメータが退避されている)
            if (_scoreTableDlg.GetIsAIGainFin() && !_restoreParam.BackUpParam()) return;

            //スコアテーブルを表示するときにスコープを戻す
            _speedView.SetAIGainScope(_speedView.GetScopeNo());

            // Which dialog setup follows depends on whether a run has finished: only a table with
            // no finished run is put in its not-executed state.
            if (!_scoreTableDlg.GetIsAIGainFin())
                _scoreTableDlg.SetAIGainNotExec();

            // Data is loaded after Show, for the scope currently selected in the speed view. The
            // process-complete flag starts false, so a later reget will rewrite parameters and
            // programs first.
            _scoreTableDlg.Show();
            _scoreTableDlg.SetScoreTableData(_speedView.GetScopeNo());
            _scoreTableDlg.SetIsProcCmp(false);
        }

        /// <summary>
        /// スコアテーブルデータの取得
        /// </summary>
        public AIGainExecData GetScoreTableData()
        {
            //(自動ゲイン調整対象機種でない場合)折衷案蹴を出すだけだとinstが作れていないので
            if (_aiGainData == null) _aiGainData = new AIGainExecData();

            // Never returns null. When no run has happened, an empty data object is created and
            // kept.
            return _aiGainData;
        }

        /// <summary>
        /// スコアテーブルデータの設定
        /// </summary>
        public void SetScoreTableData(AIGainExecData scoreTableData)
        {
            // The object passed in replaces the current results. CreateParamData runs on it so
            // that it can be used like data built by a run.
            _aiGainData = scoreTableData;
            _aiGainData.CreateParamData();
        }
        #endregion

        #region 外部へ公開
        /// <summary>
        /// AIゲイン実行中判定
        /// </summary>
        /// <returns></returns>
        public bool IsStart()
        {
            // True from the start of a Loaded handler until its last step, for both full runs and
            // single-cell regets.
            return _startFlg;
        }

        /// <summary>
        /// スコアテーブル表示判定
        /// </summary>
        /// <returns></returns>
        public bool IsShowScoreTable()
        {
            // スコアテーブルダイアログが表示されていないか判定
            if (_scoreTableDlg == null || IsScoreTableShowWave() || _scoreTableDlg.Visibility != Visibility.Visible)
                return false;

            //既に開かれている判定し、処理を止める
            _scoreTableDlg.Activate();
            return true;
        }

        /// <summary>
        /// スコアテーブルの波形取得フラグ取得
        /// </summary>
        /// <returns></returns>
        public bool IsScoreTableShowWave()
        {
            // No dialog means no waveform view, so this reports false.
            if (_scoreTableDlg == null) return false;

            return _scoreTableDlg.GetIsShowWave();
        }
        #endregion

        #region ダイアログ表示
        /// <summary>
        /// メッセージダイアログの表示
        /// </summary>
        /// <param name="msg"></param>
        private void ShowMessage(string msg)
        {
            // Must run on the UI thread. Worker-thread code uses ShowMessageInvoke instead.
            MessageBox.Show(Application.Current.MainWindow, msg, AppName, MessageBoxButton.OK, MessageBoxImage.None);
        }

        /// <summary>
        /// OK・キャンセルダイアログの表示
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        private MessageBoxResult ShowOKCancelMessage(string msg)
        {
            return MessageBox.Show(Application.Current.MainWindow, msg, AppName, MessageBoxButton.OKCancel, MessageBoxImage.Question);
        }

        /// <summary>
        /// プログレスバー上でメッセージダイアログの表示
        /// </summary>
        /// <param name="msg"></param>
        private void ShowMessageInvoke(string msg)
        {
            // Marshals the box onto the progress dialog's thread and waits for it to close, so the
            // worker pauses until the user answers. It needs _progressDlg to be set.
            _progressDlg.Dispatcher.Invoke(() =>
            {
                MessageBox.Show(Application.Current.MainWindow, msg, AppName, MessageBoxButton.OK, MessageBoxImage.None);
            });
        }
        #endregion

        #region 定数
        /// <summary>
        /// Results of one cell measurement. GET_SUCCESS and RNG_OVER_PID let the searches continue;
        /// an alarm or ABNORMAL_END stops them.
        /// </summary>
        public enum GET_WAVE_RESULT
        {
            /// <summary>正常に波形が取得できた</summary>
            GET_SUCCESS,
            /// <summary>PID範囲外だった</summary>
            RNG_OVER_PID,
            /// <summary>アラームで波形が取得できなかった</summary>
            FAILURE_ALM_CHK,
            FAILURE_REAL_MOTOR,
            /// <summary>処理に失敗していた</summary>
            ABNORMAL_END
        }

        /// <summary>
        /// Outcomes of reading and, if needed, clearing the alarm after a program run. The first
        /// three come from IsNoAlarmL22; the rest are produced by CheckAlarm.
        /// </summary>
        private enum ALARM_CHECK_L22_RESULT
        {
            /// <summary>
            /// L22 reported exactly "NO ALARM".
            /// </summary>
            NO_ALM,
            /// <summary>
            /// The L22 read itself failed before any reset was tried.
            /// </summary>
            L22_FAIL,
            /// <summary>
            /// An alarm is active. Inside CheckAlarm this starts the stop, servo-off and reset
            /// sequence.
            /// </summary>
            NON_NO_ALM,
            /// <summary>
            /// The position kept changing through all 300 checks of CheckMotorFreeRun.
            /// </summary>
            MOTOR_STOP_FAIL,
            /// <summary>
            /// An alarm occurred, and after the S7 reset L22 read "NO ALARM".
            /// </summary>
            ALM_RESET_SUCCESS,
            /// <summary>
            /// The S7 reset was accepted, but the L22 read that followed it failed.
            /// </summary>
            L22_FAIL_AFTER_ALM_RESET,
            /// <summary>
            /// The S7 reset was accepted, but L22 still reports an alarm.
            /// </summary>
            ALM_RESET_IMPOSSIBLE,
            /// <summary>
            /// The S7 reset command itself failed. It is also the fallback result at the end of
            /// CheckAlarm.
            /// </summary>
            ALM_RESET_FAIL,
        }
        #endregion
    }
}
