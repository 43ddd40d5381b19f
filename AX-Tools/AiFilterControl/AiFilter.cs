/*
 * Runs a one-shot automatic vibration-filter tuning on a servo driver through the Valrivel command
 * library. ShowDialog collects the settings and runs the precondition steps: the parameter 26
 * check, an alarm check, reading the serial, an alarm reset, a RAM parameter backup and the
 * initial filter writes. It then opens a status window whose Loaded handler runs the trial loop on
 * a worker thread. Each trial enters MDI mode, issues S8, takes an FFT from the monitor view,
 * turns the 256 gains into dB points around a regression line and picks a peak. A found peak moves
 * the filter-apply parameter 66 one step along a fixed chain and writes LPF or notch values.
 * _stRestoreRamPrm holds the pre-run RAM values used to undo the run, and _stApplyPrm tracks every
 * value written so it can be stored at the end.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ValrivelCommLibrary;
using AiFilterControl.Dialogs;
using MonitorFFTControl;
using ResourceManager;
using ResourceManager.XML;

namespace AiFilterControl
{
    /// <summary>
    /// AIフィルタ機能
    /// </summary>
    public class AiFilter
    {
        /// <summary>
        /// 実行時の実行結果通知
        /// </summary>
        public enum AI_FILTER_RESULT
        {
            /// <summary>
            /// 振動なし
            /// </summary>
            VIB_NONE,
            /// <summary>
            /// 振動あり
            /// </summary>
            VIB_EXIST,
            /// <summary>
            /// 実行異常
            /// </summary>
            ABNORMAL,
            /// <summary>
            /// 条件外のため実行不可
            /// </summary>
            IMPOSSIBLE,
            /// <summary>
            /// 中止
            /// </summary>
            PROC_STOP,
        };

        /// <summary>
        /// フィルタ条件
        /// </summary>
        public enum FILTER_APPLY
        {
            /// <summary>
            /// LPFとノッチ両方
            /// </summary>
            LPF_NTH,
            /// <summary>
            /// LPFのみ
            /// </summary>
            ONLY_LPF,
            /// <summary>
            /// ノッチのみ
            /// </summary>
            ONLY_NTH,
        };
        /// <summary>
        /// フィルタ検出数
        /// </summary>
        public enum FILTER_APPLY_NUM
        {
            /// <summary>
            /// 多く
            /// </summary>
            NUM_MANY,
            /// <summary>
            /// 普通
            /// </summary>
            NUM_NORMAL,
            /// <summary>
            /// 少なく
            /// </summary>
            NUM_LITTLE,
        };
        /// <summary>
        /// LPFの値設定
        /// </summary>
        public enum LPF_SETTING_VAL
        {
            /// <summary>
            /// 安定性重視
            /// </summary>
            VAL_STB,
            /// <summary>
            /// 通常
            /// </summary>
            VAL_NORMAL,
            /// <summary>
            /// 応答性重視
            /// </summary>
            VAL_RESP,
            /// <summary>
            /// 任意
            /// </summary>
            VAL_ARB = 4,
        };
        /// <summary>
        /// ノッチの振動周波数算出条件
        /// </summary>
        public enum NOTCH_CALC
        {
            /// <summary>
            /// 最大ゲイン周波数
            /// </summary>
            CALC_MAX,
            /// <summary>
            /// 振動値(回帰直線と差が最大)
            /// </summary>
            CALC_DIFF,
            /// <summary>
            /// 最大ゲインと最大振動値の優先
            /// </summary>
            CALC_MAX_DIFF,
        };
        /// <summary>
        /// ノッチのQ値設定
        /// </summary>
        public enum NOTCH_Q_SELECT
        {
            /// <summary>
            /// 3dB幅設定
            /// </summary>
            Q_FIX,
            /// <summary>
            /// 解析値
            /// </summary>
            Q_AUTO,
        };
        /** リソース情報 */
        private readonly ResourceManager.ResourceManager _resource;
        /** ドライバ情報 */
        private DriverInfo _driverInfo;
        /** アプリケーション名 */
        private readonly string AppName = string.Empty;
        /** Valrivel通信ライブラリ */
        private readonly ValrivelComm _valrivel;
        /** モニタFFTインスタンス */
        private MonitorFFT _monitorFFTView;
        /** Aiフィルタ設定情報 */
        private AiFilterSetting _filterSetting = new AiFilterSetting();
        /** シリアルNo */
        private string _serial = "";
        /** ゲイン配列最大数 */
        private const int MaxNumGain = 256;
        /** トライアル回 */
        private int _trialNum;
        /** 起動判定 */
        private bool _startFlg;
        /** 起動前のRAMパラ*/
        private readonly AiFilterParam _stRestoreRamPrm;
        /** 実行で使っているパラ */
        private readonly AiFilterParam _stApplyPrm;
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="resource">リソース情報</param>
        /// <param name="monitorFFTView">モニタFFT画面</param>
        public AiFilter(ResourceManager.ResourceManager resource, MonitorFFT monitorFFTView)
        {
            // The communication object is taken from the resource manager rather than created
            // here, so every command in this class goes through it.
            _resource = resource;
            _valrivel = _resource.ValrivelComm;
            _monitorFFTView = monitorFFTView;
            // AppName is the caption of every message box this class shows.
            AppName = _resource.getLanguage("RES_ID_APPNAME");
            // Both parameter holders are created once and reused by every run; BackUpRAMPrm,
            // DeployFilterPrmToApplyData and StoreFilterPrm overwrite their fields each time.
            _stRestoreRamPrm = new AiFilterParam();
            _stApplyPrm = new AiFilterParam();
        }
        /// <summary>
        /// モニタFFT画面の設定
        /// </summary>
        /// <param name="monitorFFTView">モニタFFT画面</param>
        public void SetFftView(MonitorFFT monitorFFTView)
        {
            // Replaces the view used for scope selection, FFT measurement, gain retrieval and
            // servo off in later calls.
            _monitorFFTView = monitorFFTView;
        }
        /// <summary>
        /// 単発AIフィルタ画面の表示
        /// </summary>
        /// <param name="driverInfo">ドライバー情報</param>
        public void ShowDialog(DriverInfo driverInfo)
        {
            // Kept in a field because SetNcNotOut reads its DriverType.
            _driverInfo = driverInfo;
            /** 起動時の設定画面を表示 **/
            AiFilterWindow setting = new AiFilterWindow();
            // Preselects the dialog's scope from the monitor view; the index the user picks is
            // copied back to all three monitor combos below.
            setting.ScopeNoCmb.SelectedIndex = _monitorFFTView.ScopeNoCmb.SelectedIndex;
            // On the first call this passes a default AiFilterSetting; afterwards it passes the
            // values confirmed in the previous run.
            setting.SetSettingVal(_filterSetting);
            setting.Owner = Application.Current.MainWindow;
            setting.ShowDialog();
            // Only an explicit false returns here; a DialogResult left null goes on with the
            // dialog's values.
            if (setting.DialogResult == false) return;  /** キャンセルなら抜ける **/
            // Set before the checks so IsStart reports true while they run; each failing step
            // below clears it again before returning.
            _startFlg = true;
            // Stored before any check, so the next ShowDialog starts from these values even if
            // this run aborts.
            _filterSetting = setting.GetSettingVal();
            // Can show a warning and rewrite parameter 26 before returning true; false means a
            // read or write command failed.
            if (!SetNcNotOut())  /** NCパラメータ＝interfaceで無いなら */
            {
                _startFlg = false;
                return;
            }
            //	アラームありならエラー表示
            if (!AlarmCheck())
            {
                _startFlg = false;
                return;
            }
            //		モニタ画面の選択状態を更新(表示はしない)
            int iScopeNo = setting.ScopeNoCmb.SelectedIndex;
            _monitorFFTView.Scope1NoCmb.SelectedIndex = iScopeNo;
            _monitorFFTView.Scope2NoCmb.SelectedIndex = iScopeNo;
            _monitorFFTView.ScopeNoCmb.SelectedIndex = iScopeNo;
            // Reads the serial, resets alarms, backs up the RAM parameters and writes the initial
            // filter values; on a failure after the backup it has already restored RAM itself.
            if (!PreOnlyOnceAIFilterExec())
            {
                _startFlg = false;
                return;
            }
            //	AiFilterControl		画面表示する人を呼び出す準備
            var sdlg = new AiFilterStatusWindow(_resource);
            // Places the status window so its right edge meets the main window's right edge and
            // its top meets the main window's top.
            sdlg.Left = Application.Current.MainWindow.Left + Application.Current.MainWindow.Width - sdlg.Width;
            sdlg.Top = Application.Current.MainWindow.Top;
            sdlg.Owner = Application.Current.MainWindow;
            // Shows the initial filter values and trial 1, which PreOnlyOnceAIFilterExec has just
            // set.
            sdlg.UpdateFilterVal(_stApplyPrm, _trialNum);
            // Attached before ShowDialog because ShowDialog blocks until the window closes; the
            // tuning run starts from this handler once the window has loaded.
            sdlg.Loaded += Sdlg_LoadedAsync;
            sdlg.ShowDialog();
        }
        /// <summary>
        /// 起動判定
        /// </summary>
        public bool IsStart()
        {
            // True from a confirmed dialog until a precondition fails or the worker in
            // Sdlg_LoadedAsync finishes.
            return _startFlg;
        }
        /// <summary>
        /// AiFilterStatusWindowが起動したら継続実行
        /// ※別スレッドで実行結果が返ってくるまではビジー状態にならないため
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Sdlg_LoadedAsync(object sender, RoutedEventArgs e)
        {
            // The whole trial loop runs on a pool thread so the modal status window keeps
            // responding; any UI work inside goes through sdlg.Dispatcher.Invoke.
            await System.Threading.Tasks.Task.Run(() =>
            {
                AiFilterStatusWindow sdlg = sender as AiFilterStatusWindow;
                // The starting value is always replaced by the result of AIFilterExec on the next
                // line.
                AI_FILTER_RESULT iRet = AI_FILTER_RESULT.VIB_NONE;
                iRet = AIFilterExec(sdlg);  /** AiFilter実行 **/
                switch (iRet)
                {
                    // Vibration gone, filters exhausted or not possible: the window stays open in
                    // the complete state and the values applied so far are kept.
                    case AI_FILTER_RESULT.VIB_NONE:
                    case AI_FILTER_RESULT.VIB_EXIST:
                    case AI_FILTER_RESULT.IMPOSSIBLE:

                        //セットした状態を保存する
                        sdlg.Dispatcher.Invoke((Action)(() => {
                            // Puts parameters 19 and 69 back to their RAM backups and writes the
                            // applied filter parameters with the RAM flag off; it runs on the UI
                            // thread because StorePrmStr may show message boxes.
                            StoreAIFilterAllPrm();
                            sdlg.SetCompleteStatus();
                        }));
                        break;		/** 完了 **/
                    // An error or a user stop undoes every RAM change from the backup and closes
                    // the window.
                    case AI_FILTER_RESULT.ABNORMAL:
                    case AI_FILTER_RESULT.PROC_STOP:
                        sdlg.Dispatcher.Invoke((Action)(() => {
                            RestoreRAMPrm();
                            sdlg.Close();
                        }));
                        break;		/** 異常 **/
                    // Any other value is treated the same as ABNORMAL.
                    default:
                        sdlg.Dispatcher.Invoke((Action)(() => {
                            RestoreRAMPrm();
                            sdlg.Close();
                        }));
                        break;		/** 不明 **/
                }
                // Runs after the Invoke above has returned, because Invoke is synchronous, so
                // IsStart turns false only after the parameters are stored or restored.
                _startFlg = false;

            });

        }

        /// <summary>
        /// AiFilter実行
        /// FFT計測結果からAIFILTERのパラメータ設定を行い再度FFTの結果が所定値以下になるまで
        /// 繰り返す
        /// </summary>
        /// <param name="sdlg">AIフィルタ設定画面</param>
        /// <returns></returns>
        private AI_FILTER_RESULT AIFilterExec(AiFilterStatusWindow sdlg)
        {
            // If the loop ends after five vibrating trials without another result, this returns
            // VIB_EXIST.
            AI_FILTER_RESULT iRet = AI_FILTER_RESULT.VIB_NONE;
            // _trialNum starts at 1 and grows only on VIB_EXIST, so at most five measurements run
            // (trials 1 to 5); after the fifth vibrating trial it is 6 and the loop ends.
            while (_trialNum <= 5)
            {
                //	MDIモード設定
                bool isSetMdi = false;
                // SetMdi runs on the UI thread; the captured local carries its result back to the
                // worker.
                sdlg.Dispatcher.Invoke((Action)(() => {
                    isSetMdi = SetMdi();
                }));
                if (!isSetMdi)
                {
                    iRet = AI_FILTER_RESULT.ABNORMAL;
                    break;
                }
                //	MDI脱出でFFT開始
               
                var stRet = _valrivel.S8_CurrentStepCommand(); //	MDI脱出
                if (stRet.Result != CONNECT_RESULT.NORMAL)
                {
                    sdlg.Dispatcher.Invoke((Action)(() => {
                        // The message names the command "S8" and the failure kind taken from
                        // GetErrorMess.
                        string errMess = GetErrorMess(stRet, "S8");  /** エラー **/
                        MessageBox.Show(Application.Current.MainWindow, errMess, AppName,
                            MessageBoxButton.OK, MessageBoxImage.Warning);
                    }));
                    iRet = AI_FILTER_RESULT.ABNORMAL;
                    break;
                }
                //		2秒間待つ
                System.Threading.Thread.Sleep(2000);

                double[] pGainAry = null;	
                //	FFT計測
                if (!_monitorFFTView.AiFilterFFT(_resource.ConnectDriverType, _serial))
                {
                    iRet = AI_FILTER_RESULT.ABNORMAL;
                    break;
                }
                // CreateVibData reads indexes 0 to 255, so the array must hold at least MaxNumGain
                // entries.
                pGainAry = _monitorFFTView.GetAiFilterGain();
                // Besides judging the spectrum, IsVibrance writes the next filter parameters when
                // it finds a peak; it can return VIB_NONE, VIB_EXIST, IMPOSSIBLE or ABNORMAL.
                iRet = IsVibrance(pGainAry);    /** 振動判定 **/
                if (iRet == AI_FILTER_RESULT.VIB_NONE)   /** 振動なしなら抜ける */
                {
                    break;
                }
                if (iRet == AI_FILTER_RESULT.VIB_EXIST)  /** 振動あり **/
                {
                    // A new filter value has been written, so the trial count goes up and the
                    // status window shows the updated _stApplyPrm.
                    _trialNum++;
                    sdlg.Dispatcher.Invoke((Action)(() => {
                        sdlg.UpdateFilterVal(_stApplyPrm, _trialNum);
                    }));
                    // A 1 ms pause before the stop button is polled.
                    System.Threading.Thread.Sleep(1);
                    // The stop request is only checked after a vibrating trial, so a press during
                    // the MDI switch or FFT takes effect at the end of that trial.
                    if (sdlg.GetAIStopFlg())	/**	停止ボタンチェック	**/
                    {
                        iRet = AI_FILTER_RESULT.PROC_STOP;
                        break;
                    }
                }
                else    /** それ以外なら(振動ありか条件外しかないので条件外) **/
                {
                    // IMPOSSIBLE from ChangeFilterPrm, or ABNORMAL from a failed parameter write,
                    // ends the loop here with that result.
                    break;
                }
            }
            /** FFT終了 **/
            if (!_monitorFFTView.DispatcherServoOff())
            {
                iRet = AI_FILTER_RESULT.ABNORMAL;
            }
            return iRet;

        }
        /// <summary>
        /// MDIモードに移行
        /// </summary>
        /// <returns>成功してるのならTrue</returns>
        private bool SetMdi()
        {
            bool ret = true;
            // L21 returns the current mode; the value "M3" means MDI is already selected, so the
            // M3 command is skipped.
            ValrivelCommResult nowModeInfo = _valrivel.L21_ModeOut();
            if (nowModeInfo.Result == CONNECT_RESULT.NORMAL)
            {
                //	現在のモードを出力し、現在のモードがMDIなら設定しない
                if (nowModeInfo.Value != "M3")
                {
                    ValrivelCommResult commResult = _valrivel.M3_MDIMode();	/** MDIモード実行命令 **/
                    if (commResult.Result != CONNECT_RESULT.NORMAL)
                    {
                        // The M3 error message is shown here; the caller only sees false.
                        ResultError(commResult, "M3");
                        ret = false;
                    }
                }
            }
            else
            {
                // A failed mode read also counts as failure, so no mode change is attempted.
                ResultError(nowModeInfo, "L21");
                ret = false;

            }
            // true when already in MDI or the switch succeeded.
            return ret;
        }
        /// <summary>
        /// NCパラメータ27番目がInterfaceでない時に0にして登録する
        /// </summary>
        /// <returns>成功してるのならTrue</returns>
        private bool SetNcNotOut()
        {
            // Driver types whose name contains "EX" skip the whole check and always return true.
            if (!(_driverInfo.DriverType.Contains("EX")))  /** EXドライバ以外の場合は抜ける **/
            {
                int iPrmNo = 26;
                // The false flag reads the parameter the same way the false flag writes it in
                // StorePrmStr, unlike GetRAMPrm which passes true.
                ValrivelCommResult commResult = _valrivel.L9_ParamDataOut(iPrmNo, false);
                if (commResult.Result == CONNECT_RESULT.NORMAL)
                {
                    // Only the value "2" triggers the warning and the write of "1"; any other
                    // value passes unchanged.
                    if (commResult.Value == "2")
                    {
                        MessageBox.Show(Application.Current.MainWindow, string.Format(
                            _resource.getLanguage("RES_ID_NC_PRG_OUT_MESSAGE"), iPrmNo.ToString()),
                            AppName, MessageBoxButton.OK, MessageBoxImage.Warning);  /** メッセージ **/
                        // Written with the RAM flag off and not part of the backup, so this change
                        // is not undone by RestoreRAMPrm.
                        if (!StorePrmStr(26, "1", false))
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    // A failed read stops the start; the message is labelled "L9 26".
                    ResultError(commResult, "L9 " + iPrmNo.ToString());
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// エラーメッセージ表示
        /// </summary>
        /// <param name="commResult">Valrivel通信結果</param> 
        /// <param name="cmd">出力元項目</param>
        private void ResultError(ValrivelCommResult commResult, string cmd)
        {
            // Can be called from the worker thread: the text is built first and only the message
            // box is sent to the UI dispatcher, which blocks until it is dismissed.
            string errMess = GetErrorMess(commResult, cmd);		/** エラーメッセージ取得 **/
            Application.Current.Dispatcher.Invoke((Action)(() => {
                MessageBox.Show(Application.Current.MainWindow, errMess, AppName,
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }));
        }
        /// <summary>
        /// エラーメッセージ取得
        /// </summary>
        /// <param name="commResult">Valrivel通信結果</param> 
        /// <param name="cmd">出力元項目</param>
        /// <returns></returns>
        private string GetErrorMess(ValrivelCommResult commResult, string cmd)
        {
            // The message is the localized command error text with cmd inserted, followed by one
            // reason. For example, cmd "L1" with TIMEOUT gives the command text plus the timeout
            // text; any result other than TIMEOUT or ABNORMAL gets the generic failure text.
            string errMess = string.Format(_resource.getLanguage("RES_ID_COMMAND_ERR_MESS"), cmd);  /** メッセージ **/
            if (commResult.Result == CONNECT_RESULT.TIMEOUT)
            {
                errMess += _resource.getLanguage("RES_ID_CONNECT_TIMEOUT");
            }
            else
                if (commResult.Result == CONNECT_RESULT.ABNORMAL)
            {
                errMess += _resource.getLanguage("RES_ID_CONNECT_ABNORMAL");
            }
            else
            {
                errMess += _resource.getLanguage("RES_ID_CONNECT_FAIL_ERR");
            }
            return errMess;
        }
        /// <summary>
        /// アラームチェック
        /// </summary>
        /// <returns>成功してるのならTrue</returns>
        private bool AlarmCheck()
        {
            // Run before the start: any alarm code other than MonitorFFT.NO_ALARM refuses to start
            // instead of resetting it.
            ValrivelCommResult alarmResult = _valrivel.L1_AlarmNumOut();		/** アラーム番号出力 **/
            if (alarmResult.Result != CONNECT_RESULT.NORMAL)
            {
                ResultError(alarmResult, "L1");
                return false;
            }
            else
            {
                if (alarmResult.Value != MonitorFFT.NO_ALARM)	/** アラームが発生している場合はエラー **/
                {
                    MessageBox.Show(Application.Current.MainWindow, _resource.getLanguage("RES_ID_ALARM_ERR_MESSAGE"), AppName,
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// 単発AIフィルタ の実行
        /// </summary>
        /// <returns>成功してるのならTrue</returns>
        private bool PreOnlyOnceAIFilterExec()
        {
            // L89 supplies the serial that every FFT measurement in AIFilterExec receives; it is
            // cleared on failure.
            ValrivelCommResult modeResult = _valrivel.L89_ModeOut();		/** シリアル情報出力 **/
            if (modeResult.Result != CONNECT_RESULT.NORMAL)
            {
                _serial = "";
                ResultError(modeResult, "L89");
                return false;
            }
            // Nothing has been written yet, so the early failures above need no restore.
            _serial = modeResult.Value;	//	シリアルNo

            //	アラームリセット処理(部分関数)
            if (!AlarmReset()) return false;
            // Reset here so every run counts its trials from 1.
            _trialNum = 1;
            //		強制停止のために以下RAMパラ保存する	02/26
            //		以下RAMパラ保存する	02/26
            if (!BackUpRAMPrm()) return false;
            //	転送するパラサーマット値を設定する
            DeployFilterPrmToApplyData();
            //	初期フィルタパラ設定
            if (!StorePrmStr(69, "500", true))
            {
                RestoreRAMPrm();
                return false;
            }

            string strPrmVal = "";
            // Takes the maximum allowed value of the location deviation parameter from the XML
            // parameter definition for the connected driver type.
            XmlParamInfo pInfo = _resource.GetXmlParamInfo(_resource.ConnectDriverType);
            if (pInfo != null)
            {
                strPrmVal = pInfo.GetParamInfo(MonitorFFT.ParamNoLocationDeviation).MaxValueInt.ToString();
            }

            // This RAM write has failed or succeeded before InitFilter runs; any failure from here
            // on restores all backed-up parameters.
            if (!StorePrmStr(MonitorFFT.ParamNoLocationDeviation, strPrmVal, true))
            {
                RestoreRAMPrm();
                return false;
            }
            //		フィルタ初期化
            if (!InitFilter())
            {
                RestoreRAMPrm();
                return false;
            }
            return true;
        }
        /// <summary>
        /// フィルタ初期化
        /// </summary>
        /// <returns>成功してるのならTrue</returns>
        private bool InitFilter()
        {
            int iPrmVal = 0;
            // The filter-apply choice sets the starting value of parameter 66, which
            // ChangeFilterPrm uses as its state.
            switch (GetFilterApply())
            {
                case FILTER_APPLY.LPF_NTH:
                case FILTER_APPLY.ONLY_LPF:
                    // Parameter 66 = 1 marks the LPF as active, and the LPF cutoff is written
                    // first. For example, VAL_NORMAL writes 200 to parameter 62 and then 1 to
                    // parameter 66.
                    iPrmVal = 1;
                    if (!StoreFilterPrm(62, GetLPSetFreq())) return false;
                    break;
                case FILTER_APPLY.ONLY_NTH:
                    // With notch only, parameter 66 starts at 0 so the first peak goes straight to
                    // notch 1 in ChangeFilterPrm.
                    iPrmVal = 0;
                    break;
            }
            // All three cases end by writing parameter 66 to RAM.
            if (!StoreFilterPrm(66, iPrmVal)) return false;
            return true;
        }
        /// <summary>
        /// アラームリセット
        /// </summary>
        /// <returns>成功してるのならTrue</returns>
        private bool AlarmReset()
        {
            // Unlike AlarmCheck, an active alarm here is cleared with S7 instead of stopping the
            // run.
            ValrivelCommResult stRet = _valrivel.L1_AlarmNumOut();		/** アラーム番号出力 **/
            if (stRet.Result == CONNECT_RESULT.NORMAL)
            {
                if (stRet.Value != MonitorFFT.NO_ALARM)	/** アラームが発生している場合は **/
                {
                    ValrivelCommResult cmdRet = _valrivel.S7_AlarmReset();	/** アラームリセット **/
                    if (cmdRet.Result != CONNECT_RESULT.NORMAL)
                    {
                        // A failed reset shows its own text rather than the command error text.
                        MessageBox.Show(Application.Current.MainWindow, _resource.getLanguage("RES_ID_AIFILTER_ALARM_RESET_ERR"), AppName,
                            MessageBoxButton.OK, MessageBoxImage.Warning);
                        return false;
                    }
                }
            }
            else
            {
                // A failed alarm read aborts the start with an "L1" error.
                ResultError(stRet, "L1");
                return false;
            }
            return true;
        }
        /// <summary>
        /// AIフィルタ時に変更したRAMパラメータを戻す
        /// </summary>
        /// <returns>成功してるのならTrue</returns>
        private bool StoreAIFilterAllPrm()
        {
            //	PRM19
            if (!StorePrmStr(19, _stRestoreRamPrm.Prm19, true)) return false;
            //	PRM69
            if (!StorePrmStr(69, _stRestoreRamPrm.Prm69, true)) return false;
            //	PRM66
            if (!StorePrmStr(66, _stApplyPrm.Prm66, false)) return false;		//	ROM取って来る
            // Parameter 66 is read as a bit mask: bit 0 keeps 62, bit 1 keeps 63, bit 2 keeps
            // notch 1 (64, 70), bit 3 keeps notch 2 (65, 71). For example, 7 stores 62, 63, 64 and
            // 70 but not 65 or 71. Parameters 19 and 69 above go back to RAM first, and 66 is
            // written with the RAM flag off.
            if (!uint.TryParse(_stApplyPrm.Prm66, out uint uiFilter)) return false;		//	フィルタ設定値取得不能
            // The mask bit is shifted left once before each following group: 1, 2, 4, 8.
            uint uiBitCheck = 1;
            //	PRM62
            if ((uiFilter & uiBitCheck) != 0)
            {
                if (!StorePrmStr(62, _stApplyPrm.Prm62, false)) return false;	//	ROM取って来る

            }
            //	PRM63
            uiBitCheck <<= 1;
            // Bit 1, value 2: the second low-pass cutoff, parameter 63.
            if ((uiFilter & uiBitCheck) != 0)
            {
                if (!StorePrmStr(63, _stApplyPrm.Prm63, false)) return false;	//	ROM取って来る

            }
            //	Prm64,70
            uiBitCheck <<= 1;
            // Bit 2, value 4: notch 1 centre frequency and width.
            if ((uiFilter & uiBitCheck) != 0)
            {
                if (!StorePrmStr(64, _stApplyPrm.Prm64, false)) return false;	//	ROM取って来る
                if (!StorePrmStr(70, _stApplyPrm.Prm70, false)) return false;	//	ROM取って来る

            }
            //	Prm65,71
            uiBitCheck <<= 1;
            // Bit 3, value 8: notch 2 centre frequency and width.
            if ((uiFilter & uiBitCheck) != 0)
            {
                if (!StorePrmStr(65, _stApplyPrm.Prm65, false)) return false;	//	ROM取って来る
                if (!StorePrmStr(71, _stApplyPrm.Prm71, false)) return false;	//	ROM取って来る

            }
            // Stops at the first failed write; groups after it are not written.
            return true;
        }
        /// <summary>
        /// 転送するパラサーマット値を設定する
        /// </summary>
        private void DeployFilterPrmToApplyData()
        {
            // Each value is copied as a new string from the backup; parameters 19 and 69 are not
            // part of the apply set.
            _stApplyPrm.Prm62 = new string(_stRestoreRamPrm.Prm62.ToCharArray());	//	LPFカットオフ周波数設定(rad/s)
            _stApplyPrm.Prm63 = new string(_stRestoreRamPrm.Prm63.ToCharArray());	//	NSFカットオフ周波数設定(Hz)
            _stApplyPrm.Prm64 = new string(_stRestoreRamPrm.Prm64.ToCharArray());	//	ノッチフィルタ1中心周波数設定(Hz)
            _stApplyPrm.Prm65 = new string(_stRestoreRamPrm.Prm65.ToCharArray());	//	ノッチフィルタ2中心周波数設定(Hz)
            _stApplyPrm.Prm66 = new string(_stRestoreRamPrm.Prm66.ToCharArray());	//	フィルタ適用条件設定
            _stApplyPrm.Prm70 = new string(_stRestoreRamPrm.Prm70.ToCharArray());	//	ノッチフィルタ1幅指定
            _stApplyPrm.Prm71 = new string(_stRestoreRamPrm.Prm71.ToCharArray());	//	ノッチフィルタ2幅指定
        }
        /// <summary>
        /// 現在のRAMパラメータを取得してバックアップをとる
        /// </summary>
        /// <returns>成功してるのならTrue</returns>
        private bool BackUpRAMPrm()
        {
            ValrivelCommResult stRet;
            // Reads the nine parameters in a fixed order and stops at the first failed read; the
            // fields not yet read keep their previous values, and GetRAMPrm has already shown the
            // error.
            stRet = GetRAMPrm(19);
            if (stRet.Result != CONNECT_RESULT.NORMAL) return false;
            _stRestoreRamPrm.Prm19 = stRet.Value;
            stRet = GetRAMPrm(62);
            if (stRet.Result != CONNECT_RESULT.NORMAL) return false;
            _stRestoreRamPrm.Prm62 = stRet.Value;
            stRet = GetRAMPrm(63);
            if (stRet.Result != CONNECT_RESULT.NORMAL) return false;
            _stRestoreRamPrm.Prm63 = stRet.Value;
            stRet = GetRAMPrm(64);
            if (stRet.Result != CONNECT_RESULT.NORMAL) return false;
            _stRestoreRamPrm.Prm64 = stRet.Value;
            stRet = GetRAMPrm(65);
            if (stRet.Result != CONNECT_RESULT.NORMAL) return false;
            _stRestoreRamPrm.Prm65 = stRet.Value;
            stRet = GetRAMPrm(66);
            if (stRet.Result != CONNECT_RESULT.NORMAL) return false;
            _stRestoreRamPrm.Prm66 = stRet.Value;
            stRet = GetRAMPrm(69);
            if (stRet.Result != CONNECT_RESULT.NORMAL) return false;
            _stRestoreRamPrm.Prm69 = stRet.Value;
            stRet = GetRAMPrm(70);
            if (stRet.Result != CONNECT_RESULT.NORMAL) return false;
            _stRestoreRamPrm.Prm70 = stRet.Value;
            stRet = GetRAMPrm(71);
            if (stRet.Result != CONNECT_RESULT.NORMAL) return false;
            _stRestoreRamPrm.Prm71 = stRet.Value;
            return true;
        }
        /// <summary>
        /// 現在のRAMパラメータをバックアップを使って戻す
        /// </summary>
        /// <returns>成功してるのならTrue</returns>
        private bool RestoreRAMPrm()
        {
            // Writes all nine backed-up values to RAM in the same order as the backup; the first
            // failed write stops it, so later parameters keep their changed values.
            if (!StorePrmStr(19, _stRestoreRamPrm.Prm19, true)) return false;
            if (!StorePrmStr(69, _stRestoreRamPrm.Prm69, true)) return false;
            if (!StorePrmStr(62, _stRestoreRamPrm.Prm62, true)) return false;
            if (!StorePrmStr(63, _stRestoreRamPrm.Prm63, true)) return false;
            if (!StorePrmStr(64, _stRestoreRamPrm.Prm64, true)) return false;
            if (!StorePrmStr(65, _stRestoreRamPrm.Prm65, true)) return false;
            if (!StorePrmStr(66, _stRestoreRamPrm.Prm66, true)) return false;
            if (!StorePrmStr(70, _stRestoreRamPrm.Prm70, true)) return false;
            if (!StorePrmStr(71, _stRestoreRamPrm.Prm71, true)) return false;
            return true;
        }
        /// <summary>
        /// 現在のRAMパラメータを取得する
        /// </summary>
        /// <returns>通信結果</returns>
        private ValrivelCommResult GetRAMPrm(int paramNo)
        {
            ValrivelCommResult commResult;
            // The true flag selects the RAM copy; errors are labelled "L9M" with the parameter
            // number.
            commResult = _valrivel.L9_ParamDataOut(paramNo, true);	        /** RAMパラメータを出力する **/
            if (commResult.Result != CONNECT_RESULT.NORMAL)
            {
                ResultError(commResult, "L9M " + paramNo.ToString());
            }
            return commResult;
        }
        /// <summary>
        /// 振動判定
        /// </summary>
        /// <param name="pGainAry">Gain配列</param>        
        /// <returns>実行判定値</returns>
        private AI_FILTER_RESULT IsVibrance(double[] pGainAry)
        {
            /** 配列生成 **/
            List<AiFilterVibData> stVibDataAry
                = new List<AiFilterVibData>(MaxNumGain);
            // Filled by SerchVib with the chosen peak frequency, its index and the count of points
            // above the threshold.
            StPeekFreq stPeekFreq = new StPeekFreq();
            //	ゲイン、変換、回帰直線とか付ける処理
            CreateVibData(pGainAry, stVibDataAry);

            //	上記を視行して解決
            if (SerchVib(stVibDataAry, stPeekFreq))
            {
                //	ピークデータからフィルタに入力する値を決定し
                //	ROMに入力して、RAMに入力
                return ChangeFilterPrm(stVibDataAry, stPeekFreq);
            }
            else
            {
                // No usable point in the detection range means no vibration, and no parameter is
                // written.
                return AI_FILTER_RESULT.VIB_NONE;
            }


        }
        /// <summary>
        /// フィルタパラメータ入力値を決定
        /// </summary>
        /// <param name="stVibDataAry">振動データ</param>     
        /// <param name="stPeekFreq">ピーク値</param>     
        /// <returns>実行判定値</returns>
        private AI_FILTER_RESULT ChangeFilterPrm(List<AiFilterVibData> stVibDataAry,
            StPeekFreq stPeekFreq)
        {
            //	フィルタ判定のフィルタを何加えるか判定する設定
            if ("0".CompareTo(_stApplyPrm.Prm66) == 0)
            {//	フィルタ適用条件←1
                // From state 0, notch only jumps to 4 (notch 1) and fills the notch from this
                // peak; the other choices go to 1 and write the LPF cutoff.
                if (FILTER_APPLY.ONLY_NTH == GetFilterApply())
                {//	フィルタ適用条件←4
                    // 66 is written before the notch values, so a failure in SetNotchPrm leaves 66
                    // already changed in RAM.
                    if (!(StoreFilterPrm(66, 4))) return AI_FILTER_RESULT.ABNORMAL;
                    return SetNotchPrm(stVibDataAry, stPeekFreq, true);
                }
                else
                {
                    // State 1 sets only the LPF; the peak itself is not used here, and the result
                    // is VIB_EXIST at the end of the method.
                    if (!(StoreFilterPrm(66, 1))) return AI_FILTER_RESULT.ABNORMAL;
                    if (!(StoreFilterPrm(62, GetLPSetFreq()))) return AI_FILTER_RESULT.ABNORMAL;
                }
            }
            else if ("1".CompareTo(_stApplyPrm.Prm66) == 0)
            {//	フィルタ適用条件←3
                // From state 1 the second cutoff is added: 66 becomes 3 (bits 0 and 1), whatever
                // the filter-apply choice.
                if (!(StoreFilterPrm(66, 3))) return AI_FILTER_RESULT.ABNORMAL;
                // Parameter 63 gets the current LPF cutoff value; a non-numeric value gives
                // ABNORMAL, and the value is clamped to 10 to 1000 in StoreFilterPrm.
                if (!(int.TryParse(_stApplyPrm.Prm62, out int iPrmVal))) return AI_FILTER_RESULT.ABNORMAL;
                if (!(StoreFilterPrm(63, iPrmVal))) return AI_FILTER_RESULT.ABNORMAL;
            }
            else if ("3".CompareTo(_stApplyPrm.Prm66) == 0)
            {	//	フィルタ適用条件←7
                // With LPF only, no notch may be added, so tuning ends as IMPOSSIBLE with nothing
                // written.
                if (FILTER_APPLY.ONLY_LPF == GetFilterApply())
                {
                    return AI_FILTER_RESULT.IMPOSSIBLE;
                }
                // 3 plus the notch 1 bit (4) gives 7.
                if (!(StoreFilterPrm(66, 7))) return AI_FILTER_RESULT.ABNORMAL;
                return SetNotchPrm(stVibDataAry, stPeekFreq, true);
            }
            else if ("4".CompareTo(_stApplyPrm.Prm66) == 0)
            {	//	フィルタ適用条件←12
                // 4 plus the notch 2 bit (8) gives 12; the peak sets notch 2.
                if (!(StoreFilterPrm(66, 12))) return AI_FILTER_RESULT.ABNORMAL;
                return SetNotchPrm(stVibDataAry, stPeekFreq, false);
            }
            else if ("7".CompareTo(_stApplyPrm.Prm66) == 0)
            {//	フィルタ適用条件←15
                // 7 plus the notch 2 bit gives 15, all four bits.
                if (!(StoreFilterPrm(66, 15))) return AI_FILTER_RESULT.ABNORMAL;
                return SetNotchPrm(stVibDataAry, stPeekFreq, false);
            }
            else if ("12".CompareTo(_stApplyPrm.Prm66) == 0 ||
                "15".CompareTo(_stApplyPrm.Prm66) == 0)
            {	//	NTH2前に作成済みはあり得ないので条件外
                // Both notches are already in use, so no further filter can be added.
                return AI_FILTER_RESULT.IMPOSSIBLE;
            }
            else
            {
                // Any value of 66 outside the chain 0, 1, 3, 4, 7, 12, 15 is treated as an error.
                return AI_FILTER_RESULT.ABNORMAL;
            }
            // Reached only from states 0 and 1 on the LPF path.
            return AI_FILTER_RESULT.VIB_EXIST;

        }
        /// <summary>
        /// フィルタptrメーター書き込み
        /// </summary>
        /// <param name="iPrm">Ptr番号</param>     
        /// <param name="iPrmVal">値</param>     
        /// <returns>成功失敗</returns>
        private bool StoreFilterPrm(int iPrm, int iPrmVal)
        {
            // Frequencies 62 to 65 are clamped to 10 to 1000; for example, 5 becomes 10 and 1500
            // becomes 1000. Parameter 66 is not clamped.
            switch (iPrm)
            {
                case 62:	//	LPFカットオフ周波数設定(rad/s)
                case 63:	//	NSFカットオフ周波数設定(Hz)
                case 64:	//	ノッチフィルタ1中心周波数設定(Hz)
                case 65:	//	ノッチフィルタ2中心周波数設定(Hz)
                    if (10 > iPrmVal)
                    {
                        iPrmVal = 10;
                    }
                    else
                         if (1000 < iPrmVal)
                    {
                        iPrmVal = 1000;
                    }
                    break;
            }
            string strPrm = iPrmVal.ToString();
            // The apply copy is updated before the write, so ChangeFilterPrm and
            // StoreAIFilterAllPrm see the clamped value even if the write then fails.
            switch (iPrm)
            {
                case 62:	//	LPFカットオフ周波数設定(rad/s)
                    _stApplyPrm.Prm62 = strPrm; break;
                case 63:	//	NSFカットオフ周波数設定(Hz)
                    _stApplyPrm.Prm63 = strPrm; break;
                case 64:	//	ノッチフィルタ1中心周波数設定(Hz)
                    _stApplyPrm.Prm64 = strPrm; break;
                case 65:	//	ノッチフィルタ2中心周波数設定(Hz)
                    _stApplyPrm.Prm65 = strPrm; break;
                case 66:	//	フィルタ適用条件設定
                    _stApplyPrm.Prm66 = strPrm; break;
                // Any other parameter number returns true without writing anything.
                default:
                    return true;
            }
            // All values written here go to RAM.
            return StorePrmStr(iPrm, strPrm, true);

        }
        /// <summary>
        /// フィルタptrメーター書き込み
        /// </summary>
        /// <param name="paramNo">Ptr番号</param>     
        /// <param name="dPrmVal">値</param>     
        /// <returns>成功失敗</returns>
        private bool StoreFilterPrm(int paramNo, double dPrmVal)
        {
            switch (paramNo)
            {
                case 70:	//	ノッチフィルタ1幅指定
                case 71:	//	ノッチフィルタ2幅指定
                    // Notch widths 70 and 71 are clamped to 0.1 to 9.9.
                    if (0.1 > dPrmVal)
                    {
                        dPrmVal = 0.1;
                    }
                    else
                         if (9.9 < dPrmVal)
                    {
                        dPrmVal = 9.9;
                    }
                    break;
            }
            // One decimal place: for example, 12.34 is written as "9.9" and 0.46 as "0.5".
            string strPrm = dPrmVal.ToString("F1");
            switch (paramNo)
            {
                case 70:	//	ノッチフィルタ1幅指定
                    _stApplyPrm.Prm70 = strPrm;
                    break;
                case 71:	//	ノッチフィルタ2幅指定
                    _stApplyPrm.Prm71 = strPrm;
                    break;
                // Any other parameter number returns true without writing anything.
                default:
                    return true;
            }
            return StorePrmStr(paramNo, strPrm, true);
        }
        /// <summary>
        /// 入力ポインタ
        /// </summary>
        /// <param name="paramNo">Ptr番号</param>     
        /// <param name="sVal">Ptr文字値</param>     
        /// <param name="isRAM">RAM判定</param>     
        /// <returns>成功失敗</returns>
        private bool StorePrmStr(int paramNo, string sVal, bool isRAM)
        {

            // The command label in any error shows the target and the value, for example "L7M 64
            // 195" for RAM or "L7 66 3" otherwise.
            var commResult = _valrivel.L7_ParamDataIn(paramNo, sVal, isRAM);	/** パラメータ入力実行 **/
            if (commResult.Result != CONNECT_RESULT.NORMAL)
            {
                ResultError(commResult, (isRAM ? "L7M " : "L7 ") + paramNo + " " + sVal);
                return false;
            }
            return true;
        }

        /// <summary>
        /// ノッチフィルタ設定入力処理
        /// </summary>
        /// <param name="stVibDataAry">振動データ</param>     
        /// <param name="stPeekFreq">ピーク値</param>     
        /// <param name="isNotch1">ノッチ1判定</param>     
        /// <returns>決定結果</returns>
        private AI_FILTER_RESULT SetNotchPrm(List<AiFilterVibData> stVibDataAry,
            StPeekFreq stPeekFreq, bool isNotch1)
        {
            int iPrmFreq;
            int iPrmQuality;
            // true selects notch 1 (64, 70), false notch 2 (65, 71); ChangeFilterPrm passes false
            // only from states 4 and 7.
            if (isNotch1)
            {
                iPrmFreq = 64;	//	ノッチフィルタ1中心周波数設定(Hz)
                iPrmQuality = 70;   //	ノッチフィルタ1幅指定
            }
            else
            {
                iPrmFreq = 65;	//	ノッチフィルタ2中心周波数設定(Hz)
                iPrmQuality = 71;	//	ノッチフィルタ2幅指定
            }
            //	ノッチフィルタnN(n=1,2)中心周波数←四捨五入（ピーク判定点）(Hz)
            if (!(StoreFilterPrm(iPrmFreq, RoundDecimalInt(stPeekFreq.dPeekFreq)))) return AI_FILTER_RESULT.ABNORMAL;

            //	ノッチフィルタnN(n=1,2)幅指定←ピーク判定点、回帰直線値からQ値求める
            if (!(StoreFilterPrm(iPrmQuality, CalcQ(stVibDataAry, stPeekFreq)))) return AI_FILTER_RESULT.ABNORMAL;

            // The width is written after the centre frequency; VIB_EXIST tells AIFilterExec to
            // measure again.
            return AI_FILTER_RESULT.VIB_EXIST;
        }

        /// <summary>
        /// Q値算出
        /// </summary>
        /// <param name="stVibDataAry">振動データ</param>     
        /// <param name="stPeekFreq">ピーク値</param>     
        /// <returns>Q値</returns>
        private double CalcQ(List<AiFilterVibData> stVibDataAry, StPeekFreq stPeekFreq)
        {
            // Q_FIX returns the user's value unchanged; it is clamped to 0.1 to 9.9 only when
            // written.
            if (NOTCH_Q_SELECT.Q_FIX == GetQValSel())
            {
                return GetQVal();
            }
            else
            {
                double dCrossFreq = 0.0;
                bool isFind = false;
                // If the peak is not above the threshold line, the scan looks for where gain rises
                // through 0 dB; otherwise it looks for the first point under the regression line.
                if (stVibDataAry[stPeekFreq.iPeekIndex].ddB < stVibDataAry[stPeekFreq.iPeekIndex].dRegLineUp)
                {
                    //  ピーク位置から下に向かって走査、ゲインと回帰直線のクロス箇所を決めて
                    //	ピーク地点割るピーク地点クロス地点を2倍する	
                    for (int iStart = stPeekFreq.iPeekIndex; iStart >= 0; iStart--)
                    {
                        // Starting at the peak, finds the first point going down where dB is
                        // negative and the next point up is at or above 0 dB.
                        if (0.0 > stVibDataAry[iStart].ddB && 0.0 <= stVibDataAry[iStart + 1].ddB)
                        {
                            dCrossFreq = stVibDataAry[iStart].dFreq;
                            isFind = true;
                            break;
                        }
                    }
                }
                else
                {
                    // Starts one point below the peak and takes the first point whose gain is
                    // under the regression line.
                    for (int iStart = stPeekFreq.iPeekIndex - 1; iStart >= 0; iStart--)
                    {
                        if (stVibDataAry[iStart].ddB < stVibDataAry[iStart].dRegLine)
                        {
                            dCrossFreq = stVibDataAry[iStart].dFreq;
                            isFind = true;
                            break;
                        }
                    }
                }
                // With no crossing found, the width defaults to 1.0.
                if (!isFind) return 1.0;
                // Q = floor(peak / ((peak − cross) × 10) × 10) / 10. For example, with peak
                // 195.3125 Hz and cross 187.5 Hz: 195.3125 / 78.125 = 2.5, so Q is 2.5. With cross
                // 175.78125 Hz, Q is 1.0.
                double dQVal = Math.Floor(stPeekFreq.dPeekFreq / ((stPeekFreq.dPeekFreq - dCrossFreq) * 2 * 5.0) * 10.0) / 10.0;
                return dQVal;

            }
        }

        /// <summary>
        /// 小数値繰り上げ
        /// </summary>
        /// <param name="dVal">小数値</param>
        /// <returns>繰り上げ値</returns>
        private static int RoundDecimalInt(double dVal)
        {
            int iRet;
            // Rounds half away from zero: 2.5 gives 3, 2.4 gives 2, −2.5 gives −3; 0 goes to the
            // else branch and gives 0.
            if (dVal > 0)
            {
                iRet = (int)Math.Floor(dVal + 0.5);
            }
            else
            {
                iRet = (int)(-1.0 * Math.Floor(Math.Abs(dVal) + 0.5));
            }
            return iRet;
        }
        /// <summary>
        /// 振動判定
        /// </summary>
        /// <param name="stVibDataAry">振動データ</param>     
        /// <param name="stPeekFreq">ピークデータ</param>     
        /// <returns>成功失敗</returns>
        private bool SerchVib(List<AiFilterVibData> stVibDataAry, StPeekFreq stPeekFreq)
        {
            //	判定範囲取得
            int iUpper = GetUpperFreq();    /** 上限値取得 **/
            // Points count when LowerFreq <= frequency < UpperFreq, so a lower bound at or above
            // the upper bound selects nothing.
            int iLower = GetLowerFreq();    /** 下限値取得 **/
            // Counts points above the regression line plus the sigma margin.
            int iVibCnt = 0;        //  判定点比較点(回帰直線よりプラス側)
            int iMaxGainPointCnt = 0;	/**  単にゲインがプラスであるカウン **/
            double drTmpDiffDb = 0.0;
            int iMaxDiffDBPoint = 0;
            double drTmpMaxDb = 0.0;
            int iMaxDbPoint = 0;
            bool isInitDiff = true;
            bool isInitMaxDb = true;
            for (int i = 0; i < stVibDataAry.Count; i++)
            {
                // All tracking below applies only to points inside the range.
                if (iLower <= stVibDataAry[i].dFreq &&
                    iUpper > stVibDataAry[i].dFreq) /** 範囲内なら **/
                {
                    //  	判定点数を求める
                    if (0.0 < stVibDataAry[i].ddB)
                    {
                        // Counts points with positive dB; this alone is enough for SerchVib to
                        // report a peak.
                        iMaxGainPointCnt++;
                    }
                    //	最大ゲインと記憶しているゲインより(75-77)
                    if (isInitMaxDb)
                    {
                        // The first in-range point seeds the maximum so negative gains can still
                        // be compared.
                        drTmpMaxDb = stVibDataAry[i].ddB;
                        iMaxDbPoint = i;
                        isInitMaxDb = false;
                    }
                    else
                    {
                        if (stVibDataAry[i].ddB > drTmpMaxDb)
                        {
                            drTmpMaxDb = stVibDataAry[i].ddB;
                            iMaxDbPoint = i;
                        }
                    }

                    // Only points on or above the regression line can become the largest
                    // deviation.
                    if (stVibDataAry[i].ddB >= stVibDataAry[i].dRegLine)
                    {
                        double dDiff = Math.Abs(stVibDataAry[i].dRegLine - stVibDataAry[i].ddB);
                        if (isInitDiff)
                        {
                            drTmpDiffDb = dDiff;
                            iMaxDiffDBPoint = i;
                            isInitDiff = false;
                        }
                        else
                        {
                            if (dDiff > drTmpDiffDb)
                            {
                                drTmpDiffDb = dDiff;
                                iMaxDiffDBPoint = i;
                            }
                        }
                    }
                    if (stVibDataAry[i].ddB > stVibDataAry[i].dRegLineUp)
                    {//	ゲインが回帰直線+標準偏差より大きいなら振動判定カウンタ加算
                        // This count goes into stPeekFreq.iVibCnt.
                        iVibCnt++;
                    }
                }
            }
            // False only when no in-range point has positive gain and none exceeds the threshold;
            // an empty range also gives false.
            if (0 == iMaxGainPointCnt && 0 == iVibCnt)
            {//		＃＃＃範囲内に一度も該当データがない場合（上下逆設定によるため追加）＃＃＃
                return false;
            }
            else
            {

                stPeekFreq.iVibCnt = iVibCnt;
                NOTCH_CALC notchCalc = GetNotchFreqSel();
                // CALC_MAX uses the largest gain; CALC_MAX_DIFF uses it only when some point had
                // positive gain, otherwise the largest deviation; CALC_DIFF always uses the
                // largest deviation.
                if (NOTCH_CALC.CALC_MAX == notchCalc ||
                    (NOTCH_CALC.CALC_MAX_DIFF == notchCalc && 0 < iMaxGainPointCnt))
                {
                    stPeekFreq.dPeekFreq = stVibDataAry[iMaxDbPoint].dFreq;
                    stPeekFreq.iPeekIndex = iMaxDbPoint;
                }
                else
                {
                    // If no in-range point reached the regression line, iMaxDiffDBPoint is still
                    // 0, so index 0 (3.90625 Hz) is chosen.
                    stPeekFreq.dPeekFreq = stVibDataAry[iMaxDiffDBPoint].dFreq;
                    stPeekFreq.iPeekIndex = iMaxDiffDBPoint;
                }

                return true;
            }
        }

        /// <summary>
        /// LPFの設定値取得
        /// </summary>
        public int GetLPSetFreq()
        {
            int iFreq;
            // Preset choices map to 100, 200 and 300; VAL_ARB and any other value use the user's
            // custom value. For example, VAL_RESP gives 300. StoreFilterPrm clamps the result to
            // 10 to 1000 when writing.
            switch (GetLPSetSel())
            {
                case LPF_SETTING_VAL.VAL_STB:
                    iFreq = 100; break;
                case LPF_SETTING_VAL.VAL_NORMAL:
                    iFreq = 200; break;
                case LPF_SETTING_VAL.VAL_RESP:
                    iFreq = 300; break;
                default:
                    iFreq = GetLPSetFreqVal(); break;
            }
            return iFreq;
        }

        /// <summary>
        /// フィルタ条件設定
        /// </summary>
        /// <returns>フィルタ条件設定</returns>
        private FILTER_APPLY GetFilterApply() { return _filterSetting.FilterApply; }
        /// <summary>
        /// ノッチの周検出数設定取得
        /// </summary>
        /// <returns>ノッチの周検出数設定</returns>
        private NOTCH_CALC GetNotchFreqSel() { return _filterSetting.DetailSetting.NotchFreq; }
        /// <summary>
        /// ノッチ周波数判定範囲の下限値
        /// </summary>
        /// <returns>判定範囲の下限値</returns>
        private int GetLowerFreq() { return _filterSetting.DetailSetting.LowerFreq; }
        /// <summary>
        /// ノッチ周波数判定範囲の上限値
        /// </summary>
        /// <returns>判定範囲の上限値</returns>
        private int GetUpperFreq() { return _filterSetting.DetailSetting.UpperFreq; }
        /// <summary>
        /// フィルタ検出数設定取得
        /// </summary>
        /// <returns>フィルタ検出数設定</returns>
        private FILTER_APPLY_NUM GetSigma() { return _filterSetting.DetailSetting.Sigma; }
        /// <summary>
        /// 単発AIフィルタ画面画面のノッチのQ値選択取得
        /// </summary>
        /// <returns>ノッチのQ値選択</returns>
        private NOTCH_Q_SELECT GetQValSel() { return _filterSetting.DetailSetting.QSelect; }
        /// <summary>
        /// 単発AIフィルタ画面画面のノッチのQ値取得
        /// </summary>
        /// <returns>ノッチのQ値</returns>
        private double GetQVal() { return _filterSetting.DetailSetting.QVal; }
        /// <summary>
        /// LPFの設定値
        /// </summary>
        /// <returns>LPFの設定値</returns>
        private LPF_SETTING_VAL GetLPSetSel() { return _filterSetting.DetailSetting.LPSet; }
        /// <summary>
        /// LPFの任意設定ラジオボタンチェック値
        /// </summary>
        /// <returns>LPFの任意設定ラジオボタンチェック値の取得</returns>
        private int GetLPSetFreqVal() { return _filterSetting.DetailSetting.LPSetVal; }
        /// <summary>
        /// 振動データ作成
        /// </summary>
        /// <param name="pGainAry">Gain配列</param>        
        /// <param name="stVibDataAry">Gain配列</param>        
        private void CreateVibData(double[] pGainAry,
            List<AiFilterVibData> stVibDataAry)
        {
            // Holds the running sums for the least-squares line and the standard deviation.
            ReglineCorreCoeff stReglineCorreCoeff = new ReglineCorreCoeff();
            // Appends exactly 256 points, so the list must be empty on entry; IsVibrance always
            // passes a new one.
            for (int i = 0; i < MaxNumGain; i++)
            {
                stVibDataAry.Add(new AiFilterVibData()); //変数作られてないので作る
                // x runs 1 to 256, giving frequencies 1 / 0.256 = 3.90625 Hz up to 256 / 0.256 =
                // 1000 Hz.
                stVibDataAry[i].dTime = i + 1;      //  配列数を作る
                stVibDataAry[i].dFreq = ConvTimeToFreq(stVibDataAry[i].dTime);  //  周波数= 配列数(0.256)
                stVibDataAry[i].ddB = ConvGainTodB(pGainAry[i]);    //  GAINをdB化

                //変数を足したりして計算する処理
                stReglineCorreCoeff.dSumTime += stVibDataAry[i].dTime;
                // Σx, Σx², Σxy, Σy and Σy² with x = dTime and y = dB, used for the fit and the
                // deviation below.
                stReglineCorreCoeff.dSumTimePow2 += Math.Pow(stVibDataAry[i].dTime, 2);
                stReglineCorreCoeff.dSumTimeXdB += stVibDataAry[i].dTime * stVibDataAry[i].ddB;
                stReglineCorreCoeff.dSumdB += stVibDataAry[i].ddB;
                stReglineCorreCoeff.dSumdBPow2 += Math.Pow(stVibDataAry[i].ddB, 2);
            }
            //		回帰直線の傾きと切片
            stReglineCorreCoeff.ddBRegLineSlope = (256 * stReglineCorreCoeff.dSumTimeXdB - stReglineCorreCoeff.dSumTime * stReglineCorreCoeff.dSumdB) /
                (256 * stReglineCorreCoeff.dSumTimePow2 - Math.Pow(stReglineCorreCoeff.dSumTime, 2));
            // The slope and intercept use least squares with n = 256: slope = (nΣxy − ΣxΣy) /
            // (nΣx² − (Σx)²) and intercept = (Σx²Σy − ΣxyΣx) / the same denominator. x is the
            // index step, not Hz.
            stReglineCorreCoeff.ddBRegLineIntcep = (stReglineCorreCoeff.dSumTimePow2 * stReglineCorreCoeff.dSumdB - stReglineCorreCoeff.dSumTimeXdB * stReglineCorreCoeff.dSumTime) /
                (256 * stReglineCorreCoeff.dSumTimePow2 - Math.Pow(stReglineCorreCoeff.dSumTime, 2));

            // Average dB over all 256 points, not just the detection range.
            stReglineCorreCoeff.dAvgdB = stReglineCorreCoeff.dSumdB / 256;		//	Gain算出平均
            // Population standard deviation, sqrt(mean of y² − mean²).
            stReglineCorreCoeff.ddBStdDev = Math.Sqrt(stReglineCorreCoeff.dSumdBPow2 / 256 - stReglineCorreCoeff.dAvgdB * stReglineCorreCoeff.dAvgdB);		//	標準偏差

            //		較差から回帰直線との較差が何発生しているか検索
            if (FILTER_APPLY_NUM.NUM_NORMAL == GetSigma())
            {
                // NUM_MANY keeps 1σ, NUM_NORMAL uses 2σ and NUM_LITTLE uses 3σ; a larger
                // multiplier raises the threshold so fewer points count as vibration.
                stReglineCorreCoeff.ddBStdDev *= 2;
            }
            else if (FILTER_APPLY_NUM.NUM_LITTLE == GetSigma())
            {
                stReglineCorreCoeff.ddBStdDev *= 3;
            }

            for (int i = 0; i < MaxNumGain; i++)
            {
                // The fitted line is evaluated at each point's x; dRegLineUp adds the scaled sigma
                // and is the threshold used by SerchVib and CalcQ.
                stVibDataAry[i].dRegLine = stReglineCorreCoeff.ddBRegLineSlope * stVibDataAry[i].dTime +
                    stReglineCorreCoeff.ddBRegLineIntcep;
                stVibDataAry[i].dRegLineUp = stVibDataAry[i].dRegLine + stReglineCorreCoeff.ddBStdDev;
            }
        }
        /// <summary>
        /// ゲインをdb化
        /// </summary>
        /// <param name="dGain">Gain値</param>        
        /// <returns>db</returns>
        private static double ConvGainTodB(double dGain)
        {
            // Any nonzero gain becomes 20·log10(gain); for example, 0.1 gives −20, 1 gives 0 and
            // 10 gives 20.
            if ((0.0 < dGain) || (0.0 > dGain))
            {
                return (Math.Log10(dGain) * 20.0);
            }
            // Zero gain becomes a fixed −100 dB, which still enters the sums and the regression.
            return -100.0;
        }
        /// <summary>
        /// 時間を振動に変換
        /// </summary>
        /// <param name="dTime">時間</param>        
        /// <returns>周波数</returns>
        private static double ConvTimeToFreq(double dTime)
        {
            // Divides by 0.256, so each index step is 3.90625 Hz.
            return dTime / 0.256;
        }

        /// <summary>
        /// ドライバ判定
        /// 単発AIフィルタ設定処理判定
        /// </summary>
        /// <param name="driverType">ドライバ種類</param>
        /// <returns>判定結果</returns>
        public static bool ChkDriver(String driverType)
        {
            // Exact string comparison: only these four driver types allow the one-shot filter.
            if (driverType == ResourceManager.ResourceManager.TS_TYPE ||
                driverType == ResourceManager.ResourceManager.TH_TYPE ||
                driverType == ResourceManager.ResourceManager.MU_TYPE ||
                driverType == ResourceManager.ResourceManager.XS_TYPE)
            {
                return true;
            }
            return false;
        }
    }
}
