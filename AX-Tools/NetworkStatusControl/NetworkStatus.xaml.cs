/*
 * Drives a WPF control that monitors a connected driver's network state, polling every 500 ms on a
 * DispatcherTimer after the start button passes PreCheck. The mode is fixed at start from the
 * driver type. For drivers that DriverTypeManager.IsAXDDriver accepts, a DataControl instance is
 * started, and each tick copies its signal bits and word values into TextBlocks found by name. For
 * other drivers, each tick reads four parameters over ValrivelComm and shows the area code,
 * occupied count, speed and error text. _StartFlg and _timerStartFlg gate the updates, and
 * MonitorStop clears both, stops the timer and resets the view through SetInitView.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Globalization;
using System;
using System.Threading.Tasks;
using ResourceManager;
using ValrivelCommLibrary;

namespace NetworkStatusControl
{
    public partial class NetworkStatus : UserControl
    {
        private readonly ResourceManager.ResourceManager _resource;
        private readonly DriverInfo _driverInfo;
        /// <summary>
        /// Shared link taken from the resource manager; every parameter read in this control goes
        /// through its L9_ParamDataOut.
        /// </summary>
        private readonly ValrivelComm _valrivelComm;

        /// <summary>
        /// Parameter numbers polled in the non-AXD mode; each update keeps only the last two
        /// characters of the value read.
        /// </summary>
        private const int ERR_INFO_P_NUM = 1103;
        private readonly int AREA_CODE_P_NUM = 1102;
        private const int OCCUPIED_P_NUM = 1110;
        private const int SPEED_P_NUM = 1101;
        /// <summary>
        /// _StartFlg marks a running monitor, so MonitorStop does nothing when it is false;
        /// _timerStartFlg lets a tick or read already in progress return early after a stop.
        /// </summary>
        private bool _StartFlg = false;
        /// <summary>
        /// Offline placeholder loaded from resources in the constructor and shown in the signal
        /// name cells until UpdateIOName fills them.
        /// </summary>
        private readonly string DEFAULT_STR;

        private readonly string APP_NAME = string.Empty;

        /// <summary>
        /// Expansion board codes compared with the raw string from GetExBoard; PreCheck accepts all
        /// three for AXD drivers but only CC_LINK for TS, TH, XS and MU drivers.
        /// </summary>
        private readonly string CC_LINK = "2";
        private readonly string ETHER_CAT = "5";
        private readonly string ETHERNET_IP = "6";

        private bool _timerStartFlg = false;
        /// <summary>
        /// Set on each start from the driver type; it chooses between the DataControl signal path
        /// and the parameter polling path, both for ticks and for stop.
        /// </summary>
        private bool _isAxdStart = false;
        private readonly DataControl _control;
        private readonly DispatcherTimer _timer = new DispatcherTimer();

        private readonly TimeSpan _timeSpan = TimeSpan.FromMilliseconds(500);

        private readonly string INIT_VAL = "-";
        /// <summary>
        /// Offset added to a row index to form a TextBlock name suffix; with 0 the input names run
        /// from SignalInNameTbk0 to SignalInNameTbk12.
        /// </summary>
        private static readonly int StartNo= 0;

        /// <summary>
        /// Row counts for the signal grids; UpdateSignal indexes the DataControl bit arrays up to
        /// these counts, so those arrays need at least 13 and 2 entries.
        /// </summary>
        private readonly int InSignalCount = 13;
        private readonly int OutSignalCount = 2;
        /// <summary>
        /// Name prefixes; a row index is appended and the element is looked up with FindName, so
        /// every prefix-plus-index name must exist in the control's markup.
        /// </summary>
        private static readonly string SIGNAL_IN_NAME_Tbk = "SignalInNameTbk";
        private static readonly string SIGNAL_OUT_NAME_Tbk = "SignalOutNameTbk";
        private static readonly string SIGNAL_IN_IO_Tbk = "SignalInIoTbk";
        private static readonly string SIGNAL_OUT_IO_Tbk = "SignalOutIoTbk";
        private static readonly string IN_WORD_Tbk = "inDataTbk";
        private static readonly string OUT_WORD_Tbk = "outDataTbk";

        /// <summary>
        /// Defaults that the constructor replaces with localized glyphs.
        /// </summary>
        private readonly string SIGNAL_IO_OFF = "□";
        private readonly string SIGNAL_IO_ON = "■";
        private string _exBoard = string.Empty;

        private NetworkStatus()
        {
            // The public constructor chains here, so the named elements exist before SetInitView
            // touches them.
            InitializeComponent();
        }

        public NetworkStatus(ResourceManager.ResourceManager resource, DriverInfo driverInfo) : this()
        {
            _resource = resource;
            _driverInfo = driverInfo;
            _valrivelComm = _resource.ValrivelComm;
            // Readonly fields can still be assigned here, which lets the localized strings
            // override the field initializers.
            APP_NAME = _resource.getLanguage("RES_ID_APPNAME");
            DEFAULT_STR = _resource.getLanguage("RES_ID_OFFLINE_VALUE");
            SIGNAL_IO_OFF = _resource.getLanguage("RES_ID_IOSIGNAL_OFF");
            SIGNAL_IO_ON = _resource.getLanguage("RES_ID_IOSIGNAL_ON");
            // Must come before SetInitView, because its AXD branch reads the InputWord and
            // OutputWord lengths from _control.
            _control = new DataControl(resource);
            SetInitView();
        }

        public bool IsStart()
        {
            // True from a successful start until MonitorStop runs, whether from a button, a tick
            // or an outside caller.
            return _StartFlg;
        }

        private void StartBtn_Click(object sender, RoutedEventArgs e)
        {
            StartTask();
        }

        private void StopBtn_Click(object sender, RoutedEventArgs e)
        {
            MonitorStop();
        }

        private async void StartTask()
        {
            //初期化
            SetInitView();
            // PreCheck shows its own message on failure; on success it has also set _exBoard,
            // which UpdateSignal uses to blank word cells.
            if (!await PreCheck())
            {
                return;
            }
            //軸付きかドライブの場合はAXB/AXCで動作させる。
            _isAxdStart = DriverTypeManager.IsAXDDriver(_driverInfo.DriverType);

            _StartFlg = true;
            MonitorStatus.Text = _resource.getLanguage("RES_ID_IO_MONITORING");
            StopBtn.IsEnabled = true;
            StartBtn.IsEnabled = false;

            _timer.Interval = _timeSpan;
            // Removing the handler before adding it keeps exactly one UpdateStatus subscription
            // when the monitor is started again after a stop.
            _timer.Tick -= UpdateStatus;
            _timer.Tick += UpdateStatus;
            _timer.Start();

            // Ticks run on the UI thread, so none can run before this method has finished setting
            // the flag.
            _timerStartFlg = true;

            //軸付きかドライブは直接AXB/AXCと通信する。
            if (_isAxdStart)
            {
                // Names are written once per start because UpdateIOName reads parameter 36 over
                // the link; ticks only refresh the marks and word values.
                UpdateIOName();
                _control.Start((short)StartNo);
            }

        }

        private void UpdateStatus(object? sender, EventArgs e)
        {
            // Drops a tick that was already queued when MonitorStop ran.
            if (!_timerStartFlg) { return; }
            if (_isAxdStart)
            {
                // DataControl has dropped out on a communication error; MonitorStop also calls
                // _control.Stop and resets the view.
                if (_control.Status == NetworkStatusData.RUN_STATUS_TYPE.Err)
                {
                    // 通信エラーで抜けてきたので
                    MonitorStop();
                    return;
                }
                UpdateSignal();
            }
            else
            {
                //通信していた機器が切り替わっていた場合は停止する。
                if (_resource.ConnectDriverType != _driverInfo.DriverType)
                {
                    MonitorStop();
                    return;
                }
                // Each update reads synchronously; if a read reports disconnection, GetParam stops
                // the monitor and the later updates return early on _timerStartFlg.
                UpdateAreaCode();
                UpdateOccupied();
                UpdateSpeed();
                UpdateErrInfo();
            }
        }

        /// <summary>
        /// Copies DataControl's latest state into the grid: bit arrays become ON or OFF glyphs, and
        /// words are shown either as the hex strings received or converted to decimal.
        /// </summary>
        private void UpdateSignal()
        {
            //入力
            bool[] sigOn = _control.InputSgnalOn;
            for (var i = 0; i < InSignalCount; i++)
            {
                TextBlock tb = FindName(SIGNAL_IN_IO_Tbk + i.ToString()) as TextBlock;
                if (sigOn[i])
                { tb.Text = SIGNAL_IO_ON; }
                else
                { tb.Text = SIGNAL_IO_OFF; }
            }

            //出力
            bool[] sigOutOn = _control.OutputSgnalOn;
            for (var i = 0; i < OutSignalCount; i++)
            {
                TextBlock tb = FindName(SIGNAL_OUT_IO_Tbk + i.ToString()) as TextBlock;
                if (sigOutOn[i])
                { tb.Text = SIGNAL_IO_ON; }
                else
                { tb.Text = SIGNAL_IO_OFF; }
            }

            //Word 入力
            bool hexFlg = hexRadio.IsChecked.Value;  //ON：16進数,OFF:整数
            // Word cells 2 to 4 on CC-Link and 3 to 4 on EtherNet/IP show "-" instead of data;
            // EtherCAT shows every word.
            for (var i = 0; i < _control.InputWord.Length; i++)
            {
                TextBlock tb = FindName(IN_WORD_Tbk + i.ToString()) as TextBlock;
                string val = _control.InputWord[i];

                //CC-Linkの場合は制御信号＋制御命令のアドレスは空文字を設定
                if (_exBoard == CC_LINK)
                {
                    if (i == 2 || i == 3 || i == 4)
                    {
                        tb.Text = INIT_VAL;
                        continue;
                    }
                }
                if (_exBoard == ETHERNET_IP)
                {
                    //EtherNetIPの場合は制御命令のアドレスは空文字を表示にする
                    if (i == 3 || i == 4)
                    {
                        tb.Text = INIT_VAL;
                        continue;
                    }

                }
                if (hexFlg)
                {
                    tb.Text = val;
                }
                else
                {
                    // Example: "00FF" parses as hex to 255; text that fails to parse leaves valint
                    // at 0, so the cell shows 0.
                    int.TryParse(val, NumberStyles.HexNumber, null, out var valint);
                    tb.Text = valint.ToString();
                }
            }

            //Word 出力
            for (var i = 0; i < _control.OutputWord.Length; i++)
            {
                // Same masking and formatting as the input words above, applied to the output
                // array.
                TextBlock tb = FindName(OUT_WORD_Tbk + i.ToString()) as TextBlock;
                string val = _control.OutputWord[i];
                //CC-Linkの場合は制御信号＋制御命令のアドレスは空文字を設定
                if (_exBoard == CC_LINK)
                {
                    if (i == 2 || i == 3 || i == 4)
                    {
                        tb.Text = INIT_VAL;
                        continue;
                    }
                }
                if (_exBoard == ETHERNET_IP)
                {
                    //EtherNetIPの場合は制御命令のアドレスは空文字を表示にする
                    if (i == 3 || i == 4)
                    {
                        tb.Text = INIT_VAL;
                        continue;
                    }

                }

                if (hexFlg)
                {
                    tb.Text = val;
                }
                else
                {
                    int.TryParse(val, NumberStyles.HexNumber, null, out var valint);
                    tb.Text = valint.ToString();
                }
            }
        }

        //public 外部から停止する場合があるため
        public void MonitorStop()
        {
            // Makes repeated calls harmless, since a tick, GetParam and outside callers can all
            // reach this method.
            if (!_StartFlg)
            {
                return;
            }
            _StartFlg = false;

            //軸付きかドライブは直接AXB/AXCと通信する。
            if (_isAxdStart)
            {
                // Only the AXD path started DataControl, so only that path stops it.
                _control.Stop();
            }

            // Cleared before the timer stops so that update methods still running in the current
            // tick see the stop and skip writing over the reset view.
            _timerStartFlg = false;
            _timer.Stop();
            MonitorStatus.Text = _resource.getLanguage("RES_ID_IO_MONITOR_STOP");
            // Also resets names and glyphs to placeholders, so a stopped monitor never shows stale
            // readings.
            SetInitView();
            StartBtn.IsEnabled = true;
            StopBtn.IsEnabled = false;
        }

        /// <summary>
        /// Shows panel2 for AXD drivers and panel1 otherwise, then fills every cell of the visible
        /// panel with a placeholder; it is called by the constructor, at each start and at each
        /// stop.
        /// </summary>
        private void SetInitView()
        {
            if (DriverTypeManager.IsAXDDriver(_driverInfo.DriverType))
            {
                panel2.Visibility = Visibility.Visible;
                panel1.Visibility = Visibility.Collapsed;

                //入力
                for (var i = 0; i < InSignalCount; i++)
                {
                    TextBlock tbn = FindName(SIGNAL_IN_NAME_Tbk + i.ToString()) as TextBlock;
                    tbn.Text = DEFAULT_STR;
                    tbn.ToolTip = DEFAULT_STR;
                    TextBlock tb = FindName(SIGNAL_IN_IO_Tbk + i.ToString()) as TextBlock;
                    tb.Text = SIGNAL_IO_OFF;
                }
                //出力
                for (var i = 0; i < OutSignalCount; i++)
                {
                    TextBlock tbn = FindName(SIGNAL_OUT_NAME_Tbk + i.ToString()) as TextBlock;
                    tbn.Text = DEFAULT_STR;
                    tbn.ToolTip = DEFAULT_STR;
                    TextBlock tb = FindName(SIGNAL_OUT_IO_Tbk + i.ToString()) as TextBlock;
                    tb.Text = SIGNAL_IO_OFF;
                }
                //Word
                for (var i = 0; i < _control.InputWord.Length; i++)
                {
                    TextBlock tb = FindName(IN_WORD_Tbk + i.ToString()) as TextBlock;
                    tb.Text = INIT_VAL;
                }
                for (var i = 0; i < _control.OutputWord.Length; i++)
                {
                    TextBlock tb = FindName(OUT_WORD_Tbk + i.ToString()) as TextBlock;
                    tb.Text = INIT_VAL;
                }
            }
            else
            {
                panel2.Visibility = Visibility.Collapsed;
                panel1.Visibility = Visibility.Visible;

                areaCodeTbk.Text = INIT_VAL;
                occupiedTbk.Text = INIT_VAL;
                speedTbk.Text = INIT_VAL;
                errTbk.Text = INIT_VAL;
            }

        }

        /// <summary>
        /// Labels each input row from column 0 of SignalInputName and switches to column 1 by
        /// parameter 36: row 10 when it reads "3", "4" or "5", row 11 only for "4" or "5". For
        /// example, "4" relabels both rows, "3" only row 10, and a failed read gives "0", which
        /// keeps the defaults.
        /// </summary>
        private void UpdateIOName()
        {
            //ComIおよびレベル２記載（レベル２の場合一部不要がある場合がありそれを削除する）
            string param36 = GetParam36();
            // Column index of the alternate name in SignalInputName.
            int lang = 1;
            //入力信号
            int InNo;
            for (var i = 0; i < InSignalCount; i++)
            {
                InNo = i + StartNo;
                TextBlock tbn = FindName(SIGNAL_IN_NAME_Tbk + InNo.ToString()) as TextBlock;
                string txt = _resource.getLanguage(NetworkStatusData.SignalInputName[i, 0]);
                //未使用でない場合
                if (InNo == 10)
                {
                    //レベル2ならば
                    if (param36 == "3" || param36 == "4" || param36 == "5")
                    {
                        txt = _resource.getLanguage(NetworkStatusData.SignalInputName[i, lang]);
                    }
                }
                else if (InNo == 11)
                {
                    //レベル3ならば
                    if (param36 == "4" || param36 == "5")
                    {
                        txt = _resource.getLanguage(NetworkStatusData.SignalInputName[i, lang]);
                    }
                }
                tbn.Text = txt;
                tbn.ToolTip = txt;
            }
            //出力信号
            for (var i = 0; i < OutSignalCount; i++)
            {
                InNo = i + StartNo;
                TextBlock tbn = FindName(SIGNAL_OUT_NAME_Tbk + InNo.ToString()) as TextBlock;
                string txt = _resource.getLanguage(NetworkStatusData.SignalOutputName[i, 0]);

                tbn.Text = txt;
                tbn.ToolTip = txt;
            }
        }

        /// <summary>
        /// Reads parameter 36 with the flag false, unlike GetParam's default of true, is not gated
        /// by _timerStartFlg, and returns "0" when the read fails.
        /// </summary>
        public string GetParam36()
        {
            string param = "0";
            ValrivelCommResult result = _valrivelComm.L9_ParamDataOut(36, false);
            if (result.Result == CONNECT_RESULT.Success)
            {
                param = result.Value;
            }
            return param;
        }

        /// <summary>
        /// Shows the last two characters of the area code parameter as a decimal number; a failed
        /// read, a short value or non-numeric text shows 0. Example: "0012" becomes "12" and then
        /// 12.
        /// </summary>
        private void UpdateAreaCode()
        {
            string valStr = GetParam(AREA_CODE_P_NUM);
            // GetParam may have stopped the monitor on disconnection, and SetInitView has already
            // reset the cell, so writing now would overwrite the placeholder.
            if (!_timerStartFlg) { return; }

            valStr = GetRightStr(valStr, 2);
            if (!IsInt(valStr))
            {
                valStr = "0";
            }
            int.TryParse(valStr, out var val);

            areaCodeTbk.Text = val.ToString();
        }

        private void UpdateOccupied()
        {
            string valStr = GetParam(OCCUPIED_P_NUM);
            if (!_timerStartFlg) { return; }

            valStr = GetRightStr(valStr, 2);
            if (!IsInt(valStr))
            {
                valStr = "0";
            }
            int.TryParse(valStr, out var val);
            // Shown as one more than the raw value, so a raw "00" displays 1.
            val += 1;

            occupiedTbk.Text = val.ToString();
        }

        private void UpdateSpeed()
        {
            string valStr = GetParam(SPEED_P_NUM);
            if (!_timerStartFlg) { return; }

            valStr = GetRightStr(valStr, 2);
            if (!IsInt(valStr))
            {
                valStr = "0";
            }
            int.TryParse(valStr, out var val);

            string speed;
            // Codes 0 to 4 map to the listed rates, and anything else, such as "-1", shows ERR. A
            // failed read falls back to "0" and so shows 156kbps.
            switch (val)
            {
                case 0:
                    speed = "156kbps";
                    break;
                case 1:
                    speed = "625kbps";
                    break;
                case 2:
                    speed = "2.5Mbps";
                    break;
                case 3:
                    speed = "5Mbps";
                    break;
                case 4:
                    speed = "10Mbps";
                    break;
                default:
                    speed = "ERR";
                    break;
            }
            speedTbk.Text = speed;
        }

        private void UpdateErrInfo()
        {
            string valStr = GetParam(ERR_INFO_P_NUM);
            if (!_timerStartFlg) { return; }
            valStr = GetRightStr(valStr, 2);

            // The last two characters are parsed as hex. Bits 0x01, 0x02, 0x10 and 0x20 each add
            // one localized line. Example: "0021" becomes 0x21, which gives the station switch
            // setting line and the baud rate switch change line. Zero or unparsable text shows the
            // no-alarm text, and a value with only other bits set leaves the cell empty.
            int.TryParse(valStr, NumberStyles.HexNumber, null, out var val);
            string disp = "";
            if (val != 0)
            {
                if ((val & 1) != 0)
                {
                    disp += _resource.getLanguage("RES_ID_NW_STATION_SW_SET_ERR") + "\n";
                }
                if ((val & 2) != 0)
                {
                    disp += _resource.getLanguage("RES_ID_NW_BAUDRATE_SW_SET_ERR") + "\n";
                }
                if ((val & 16) != 0)
                {
                    disp += _resource.getLanguage("RES_ID_NW_STATION_SW_CHG_ERR") + "\n";
                }
                if ((val & 32) != 0)
                {
                    disp += _resource.getLanguage("RES_ID_NW_BAUDRATE_SW_CHG_ERR") + "\n";
                }
            }
            else
            {
                disp += _resource.getLanguage("RES_ID_NW_NO_ALM");
            }
            errTbk.Text = disp;
        }

        /// <summary>
        /// Returns the last len characters, or empty when len is negative, target is null or target
        /// is shorter than len. For example, "0012" with 2 gives "12", and "5" gives "".
        /// </summary>
        private string GetRightStr(string target, int len)
        {
            var ret = string.Empty;
            if (len < 0) { return ret; }
            if (target == null) { return ret; }
            if (target.Length < len) { return ret; }

            ret = target.Substring(target.Length - len, len);
            return ret;
        }

        private bool IsInt(string valStr)
        {
            // Uses the default integer style, so a leading sign such as "-1" counts as an integer.
            if (int.TryParse(valStr, out var _))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// パラメータ読み出し
        /// </summary>
        /// <param name="prmNum"></param>
        /// <param name="memFlg"></param>
        /// <returns>読み出した値（失敗時は空文字）</returns>
        private string GetParam(int prmNum, bool memFlg = true)
        {
            var ret = string.Empty;
            // After a stop, this returns empty without touching the link; callers then see
            // _timerStartFlg false and skip their display update.
            if (!_timerStartFlg) { return ret; }

            ValrivelCommResult result = _valrivelComm.L9_ParamDataOut(prmNum, memFlg);
            if (result.Result == CONNECT_RESULT.Success)
            {
                ret = result.Value;
            }
            // A disconnection stops the monitor as a side effect, and the empty result is still
            // returned to the caller.
            if (result.Result == CONNECT_RESULT.ERR_DISCONNECTED)
            {
                MonitorStop();
            }

            return ret;
        }

        /// <summary>
        /// Checks in order that the link is open, that the connected driver type matches, and that
        /// the board is supported, returning at the first failure.
        /// </summary>
        private async Task<bool> PreCheck()
        {
            //接続状態チェック
            if (_valrivelComm.IsOpen() == false)
            {
                MessageBox.Show(Application.Current.MainWindow, _resource.getLanguage("RES_ID_NOT_CONNECT_MESSAGE"),
                    APP_NAME, MessageBoxButton.OK, MessageBoxImage.None);
                return false;
            }

            // ChkDriverTypeAsync receives the warning resource key; this method shows no message
            // of its own on this path.
            if (!await DriverTypeManager.ChkDriverTypeAsync(_resource.ConnectDriverType, _driverInfo.DriverType, _resource, "RES_ID_DRIVER_TYPE_WARNING"))
            {
                return false;
            }

            //対応している機器でなければ終了
            bool result = false;
            //对象旧机种不显示画面
            if (DriverTypeManager.IsAXDDriver(_driverInfo.DriverType))
            {
                //顶板类型取得
                _exBoard = GetExBoard();
                if (_exBoard == CC_LINK || _exBoard == ETHER_CAT || _exBoard == ETHERNET_IP)
                {
                    result = true;
                }

            }
            // For TS, TH, XS and MU drivers, the result becomes the CC-Link check, which reads
            // _exBoard again; a driver type in neither group stays false and gets the unsupported
            // message.
            if (IsTsThXsMuDriver(_driverInfo.DriverType))
            {
                result = IsCCLink();
            }
            if (!result)
            {
                MessageBox.Show(Application.Current.MainWindow, _resource.getLanguage("RES_ID_UNSUPPORTED_MESSAGE"),
                    APP_NAME, MessageBoxButton.OK, MessageBoxImage.None);
                return false;
            }

            return true;
        }

        /// <summary>
        /// TS・TH・XS・MUドライバのチェック
        /// </summary>
        /// <param name="driverType"></param>
        /// <returns></returns>
        private static bool IsTsThXsMuDriver(string driverType)
        {
            if (driverType == ResourceManager.ResourceManager.TS_TYPE ||
                driverType == ResourceManager.ResourceManager.TH_TYPE ||
                driverType == ResourceManager.ResourceManager.XS_TYPE ||
                driverType == ResourceManager.ResourceManager.MU_TYPE)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// CC-Link搭載機かを判断する
        /// </summary>
        /// <returns></returns>
        private bool IsCCLink()
        {
            _exBoard = GetExBoard();
            if (_exBoard == CC_LINK)
            {
                return true;
            }
            return false;
        }

        private string GetExBoard()
        {
            string RetVal = string.Empty;
            ValrivelCommResult L9Result;
            //顶板类型取得
            L9Result = _valrivelComm.L9_ParamDataOut(1020, true);
            if (L9Result.Result == CONNECT_RESULT.Success)
            {
                RetVal = L9Result.Value;
            }
            return RetVal;
        }

    }
}
