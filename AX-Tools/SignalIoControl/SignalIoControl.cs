/*
 * A WPF user control that lets the user start and stop periodic monitoring of a connected driver's
 * input and output signals, showing each signal's name and its on/off mark. Starting runs a
 * connection check and a driver-type check, may rewrite one parameter through the comm object, and
 * reads a board value. It then labels the rows and starts both a 200 ms DispatcherTimer and the
 * Control object's polling. Each tick copies the latest states held by Control into text blocks
 * looked up by name, and stopping resets every row to the offline text. The start flag, the AXD
 * flag and the board value are captured at start and reused by later ticks.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ResourceManager;
using ValrivelCommLibrary;

namespace SignalIoControl
{
    public partial class SignalIoControl : UserControl
    {
        /// <summary>
        /// Prefixes for the name and status text blocks. Appending a signal number gives the
        /// element name that FindName looks up, so "SignalNameTbk" + 9 finds SignalNameTbk9, and
        /// the XAML element names must follow this pattern.
        /// </summary>
        private static readonly string SIGNAL_NAME_Tbk = "SignalNameTbk";
        private static readonly string SIGNAL_IO_Tbk = "SignalIoTbk";

        /// <summary>
        /// Signal numbers of the first input and first output row. Array index 0 maps to these, so
        /// input index 4 is signal 9 and output index 13 is signal 46.
        /// </summary>
        private static readonly int InSignalStartNo = 5;
        private static readonly int OutputSignalStartNo = 33;

        private readonly string AppName = string.Empty;

        /// <summary>
        /// The resource manager supplies localized strings, the currently connected driver type and
        /// the comm object used for parameter reads and writes.
        /// </summary>
        private readonly ResourceManager.ResourceManager _resource;
        private readonly ValrivelComm _valrivel;
        private readonly DriverInfo _driverInfo;
        private readonly Control _control;

        /// <summary>
        /// Default off/on marks. The resource constructor replaces them with localized text, so
        /// only the parameterless constructor keeps these values.
        /// </summary>
        private string SIGNAL_IO_OFF = "□";
        private string SIGNAL_IO_ON = "■";

        /// <summary>
        /// Input rows refreshed by default (14, signals 5–18), the full AXD input range (16,
        /// signals 5–20) and output rows (18, signals 33–50). UpdateIOName and SetStopSignalName
        /// always cover all 16 input rows, while UpdateSignal refreshes only the first 14 unless
        /// the board value allows 16.
        /// </summary>
        private readonly int InSignalCount = 14;
        private readonly int InSignalAxdCount = 16;
        private readonly int OutSignalCount = 18;

        /// <summary>
        /// Board value read at start by GetExBoard. It stays empty when the driver is neither
        /// TS/TH/MU/XS nor AXD, or when the read fails, and then every board comparison below is
        /// false.
        /// </summary>
        private string _exBoard = string.Empty;

        /// <summary>
        /// _StartFlg marks an active session and makes a second MonitorStop call return at once.
        /// _IoTimerStartFlg makes ticks that arrive after a stop return without touching the UI.
        /// </summary>
        private bool _StartFlg = false;
        private readonly DispatcherTimer _IoTimer = new();
        private readonly TimeSpan _IoTimeSpan = TimeSpan.FromMilliseconds(200);
        /// <summary>
        /// Localized offline text written into every name row while not monitoring; only the
        /// resource constructor sets it.
        /// </summary>
        private readonly string DEFAULT_STR;

        //信号監視中に接続を切られた時のため
        private bool _isAxdStart = false;

        private bool _IoTimerStartFlg;
        /// <summary>
        /// Only builds the XAML elements; the resource, comm and driver fields stay null, so
        /// methods that use them need the other constructor.
        /// </summary>
        public SignalIoControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor so InitializeComponent runs first, which is
        /// needed because the end of this body touches named elements.
        /// </summary>
        public SignalIoControl(ResourceManager.ResourceManager resource, DriverInfo driverInfo) : this()
        {
            // Resourceマネージャ初期化
            _resource = resource;

            // 通信クラス取得
            _valrivel = _resource.ValrivelComm;

            // ドライバー情報
            _driverInfo = driverInfo;

            // The localized strings must be loaded before SetStopSignalName, because it writes
            // DEFAULT_STR and SIGNAL_IO_OFF into every row.
            AppName = _resource.getLanguage("RES_ID_APPNAME");
            DEFAULT_STR = _resource.getLanguage("RES_ID_OFFLINE_VALUE");
            SIGNAL_IO_OFF = _resource.getLanguage("RES_ID_IOSIGNAL_OFF");
            SIGNAL_IO_ON = _resource.getLanguage("RES_ID_IOSIGNAL_ON");

            // Control does the actual signal polling and holds the latest states and flags that
            // UpdateSignal reads.
            _control = new Control(resource, driverInfo);

            this.StopBtn.IsEnabled = false;
            // The second input group starts collapsed; SetEMG2Visibility shows it once monitoring
            // starts on a TS/TH/MU/XS or AXD driver.
            InputGbx2.Visibility = Visibility.Collapsed;
            this.SetStopSignalName();
        }

        public bool IsStart()
        {
            return this._StartFlg;
        }

        private void StartBtn_Click(object sender, RoutedEventArgs e)
        {
            StartTask();
        }

        /// <summary>
        /// async void so the awaits in PreCheck can run from the click handler. Each failed check
        /// returns before any state changes, so the Start button stays enabled and no timer runs.
        /// </summary>
        private async void StartTask()
        {
            if (!await PreCheck())
            {
                return;
            }

            // スタートを押したらノーカット設定確認
            if (!SetNcNotOut())
            {
                return;
            }

            // CはDOUT無し
            this._isAxdStart = DriverTypeManager.IsAXDDriver(_driverInfo.DriverType);
            short dout = 0;
            if (this._isAxdStart)
            {
                dout = 1;
            }

            // From here the session counts as started: IsStart returns true and MonitorStop will
            // act. The board value is read before UpdateIOName and SetEMG2Visibility because both
            // branch on it.
            _StartFlg = true;
            this.MonitorStatus.Text = _resource.getLanguage("RES_ID_IO_MONITORING");
            this.StopBtn.IsEnabled = true;
            this.StartBtn.IsEnabled = false;

            // ボード名取得
            _exBoard = this.GetExBoard();

            // 監視対象信号にシグナル名を表示
            this.UpdateIOName(_exBoard);

            // EMG2の表示制御
            this.SetEMG2Visibility(_exBoard);

            // DispatcherTimer raises Tick on the dispatcher it was created on, so the text block
            // updates in IoTimerTick run on the UI thread every 200 ms.
            _IoTimer.Interval = _IoTimeSpan;
            _IoTimer.Tick += new EventHandler(this.IoTimerTick);   
            _IoTimer.Start();
            _IoTimerStartFlg = true;

            // IO監視スタート
            this._control.Start(dout);
        }

        /// <summary>
        /// Ends monitoring when Control reports an error status, or when the connected driver type
        /// no longer matches the one this control was built for, such as after reconnecting to a
        /// different driver. Otherwise it redraws the marks.
        /// </summary>
        private void IoTimerTick(object sender, EventArgs e)
        {
            if (_IoTimerStartFlg == false)
            {
                return;
            }

            if (this._control.Status == SignalIoData.RUN_STATUS_TYPE.Err ||
                this._resource.ConnectDriverType != this._driverInfo.DriverType)
            {
                this.MonitorStop();
                return;
            }

            this.UpdateSignal();
        }

        private void Stop_Click(object sender, RoutedEventArgs e)
        {
            MonitorStop();
        }

        /// <summary>
        /// Public so the owner can end monitoring; it does nothing when no session is active.
        /// Control's polling is stopped first, then the timer, and then the rows are reset and the
        /// buttons swapped back.
        /// </summary>
        public void MonitorStop()
        {
            if (_StartFlg == false)
            {
                return;
            }

            //監視終了したか
            _StartFlg = false;

            this._control.Stop();

            this._IoTimerStartFlg = false;
            this._IoTimer.Stop();
            this.MonitorStatus.Text = this._resource.getLanguage("RES_ID_IO_MONITOR_STOP");

            // 監視を止めたら全テキストを「-----」にする
            this.SetStopSignalName();

            this.StartBtn.IsEnabled = true;
            this.StopBtn.IsEnabled = false;
        }

        /// <summary>
        /// Labels each row for the session. It clears all rows, takes each localized name from
        /// column 0 of the name table, and for TS/TH/MU/XS or AXD drivers switches some rows to
        /// column 1 or 2 based on entries of the label parameter array from Control. IsTsThMuXs was
        /// already set by GetExBoard earlier in StartTask.
        /// </summary>
        private void UpdateIOName(string exBoard)
        {
            this.SetStopSignalName();

            var ioLabelParam = this._control.GetIoLabelParam();
            string TYPE_SINGLE_HOGO = "1";
            int ALT_NAME_COL1 = 1;
            int ALT_NAME_COL2 = 2;

            // 制御部IO情報取得
            string[,] inputName = SignalIoData.SignalInputName;
            // AXD drivers use their own input name table; both tables are indexed by row index,
            // and the loop reads 16 rows.
            if (_isAxdStart)
            {
                inputName = SignalIoData.SignalInputNameAxd;
            }

            int signalNo;
            // No5～
            for (int signalArrNo = 0; signalArrNo < InSignalAxdCount; signalArrNo++)
            {
                // 信号名取得
                string name = _resource.getLanguage(inputName[signalArrNo, 0]);
                // Row index plus 5 gives the signal number, so index 0 labels SignalNameTbk5 and
                // index 15 labels SignalNameTbk20.
                signalNo = signalArrNo + InSignalStartNo;
                TextBlock sig = this.FindName(SIGNAL_NAME_Tbk + signalNo) as TextBlock;

                // TS,TU,TH,MU,XS、またはAXDの場合はパラメータで信号名を切り替える
                if (_control.IsTsThMuXs || this._isAxdStart)
                {
                    // For signal 9, the entry at index 36 being "3", "4" or "5" selects column 1,
                    // and any other value keeps column 0. Signal 10 switches only for "4" or "5",
                    // so "3" relabels signal 9 but not 10.
                    string auxType = ioLabelParam[36];
                    if (signalNo == 9)
                    {
                        if (auxType == "3" || auxType == "4" || auxType == "5")
                        {
                            name = _resource.getLanguage(inputName[signalArrNo, ALT_NAME_COL1]);
                        }
                    }
                    else if (signalNo == 10)
                    {
                        if (auxType == "4" || auxType == "5")
                        {
                            name = _resource.getLanguage(inputName[signalArrNo, ALT_NAME_COL1]);
                        }
                    }
                    else if (signalNo == 14)
                    {
                        // Signal 14 has three possible names: "0" picks column 1, "999" picks
                        // column 2, and anything else keeps column 0.
                        string inputType14 = ioLabelParam[52];
                        if (inputType14 == "0")
                        {
                            name = _resource.getLanguage(inputName[signalArrNo, ALT_NAME_COL1]);
                        }
                        else if (inputType14 == "999")
                        {
                            name = _resource.getLanguage(inputName[signalArrNo, ALT_NAME_COL2]);
                        }
                    }
                    else if (signalNo == 15 && this._resource.ConnectDriverType != ResourceManager.ResourceManager.MU_TYPE)
                    {
                        // Signal 15 switches to column 1 unless index 53 equals "1"; the check is
                        // skipped when the connected driver is MU type, which keeps column 0.
                        // Signal 16 switches when index 54 equals "1".
                        if (ioLabelParam[53] != "1")
                        {
                            name = _resource.getLanguage(inputName[signalArrNo, ALT_NAME_COL1]);
                        }
                    }
                    else if (signalNo == 16 && ioLabelParam[54] == "1")
                    {
                        name = _resource.getLanguage(inputName[signalArrNo, ALT_NAME_COL1]);
                    }
                }

                sig.Text = name;
                sig.ToolTip = name;

            }

            // No33～
            for (int signalArrNo = 0; signalArrNo < OutSignalCount; signalArrNo++)
            {
                // 信号名取得
                string name = _resource.getLanguage(SignalIoData.SignalOutputName[signalArrNo, 0]);
                signalNo = signalArrNo + OutputSignalStartNo;
                TextBlock sig = this.FindName(SIGNAL_NAME_Tbk + signalNo) as TextBlock;

                if (_control.IsTsThMuXs || this._isAxdStart)
                {
                    // Rows 46 and 47 switch to column 1 when their entry equals "1". Row 48
                    // switches for every value other than "11", so "10" or an empty string selects
                    // column 1.
                    string outputType46 = ioLabelParam[56];
                    string outputType47 = ioLabelParam[57];
                    string outputType48 = ioLabelParam[58];

                    if (signalNo == 46)
                    {
                        if (outputType46 == TYPE_SINGLE_HOGO)
                        {
                            // 「-COM」脱調HG仕様 w/AUX
                            name = _resource.getLanguage(SignalIoData.SignalOutputName[signalArrNo, ALT_NAME_COL1]);
                        }
                    }
                    else if (signalNo == 47)
                    {
                        if (outputType47 == TYPE_SINGLE_HOGO)
                        {
                            // 「-COM」脱調HG仕様 w/AUX
                            name = _resource.getLanguage(SignalIoData.SignalOutputName[signalArrNo, ALT_NAME_COL1]);
                        }
                    }
                    else if (signalNo == 48 && outputType48 != "11")
                    {
                        name = _resource.getLanguage(SignalIoData.SignalOutputName[signalArrNo, ALT_NAME_COL1]);
                    }
                }

                sig.Text = name;
                sig.ToolTip = name;
            }

            //AxD用の信号表示
            if (this._isAxdStart)
            {
                // AXD-only rows for safety, STO and EMG2 get fixed localized names instead of
                // table entries.
                this.SignalNameSafety1.Text = this._resource.getLanguage("RES_ID_IOSIGNAL_SAFETY1");
                this.SignalNameSafety1.ToolTip = this.SignalNameSafety1.Text;

                this.SignalNameSafety2.Text = this._resource.getLanguage("RES_ID_IOSIGNAL_SAFETY2");
                this.SignalNameSafety2.ToolTip = this.SignalNameSafety2.Text;

                // When the board value is not 2, 5 or 6, rows 19 and 20 are overwritten with "-".
                // This matches UpdateSignal, which refreshes those two status rows only for those
                // boards.
                if (exBoard != "2" && exBoard != "5" && exBoard != "6")
                {
                    //リザーブなので本来は項目名が書かれて来ないが，書かれて来る想定で試験してるので，一応未接続がわかるように残す
                    this.SignalNameTbk19.Text = "-";
                    this.SignalNameTbk19.ToolTip = this.SignalNameTbk19.Text;
                    this.SignalNameTbk20.Text = "-";
                    this.SignalNameTbk20.ToolTip = this.SignalNameTbk20.Text;
                }

                this.SignalNameSto.Text = this._resource.getLanguage("RES_ID_IOSIGNAL_OUTPUT_STO_MONITOR");
                this.SignalNameSto.ToolTip = this.SignalNameSto.Text;

                this.SignalNameEmg2Tbk.Text = this._resource.getLanguage("RES_ID_IOSIGNAL_AXD_19");
                this.SignalNameEmg2Tbk.ToolTip = this.SignalNameEmg2Tbk.Text;
            }
            else
            {
                // Non-AXD drivers use a different resource for the EMG2 row name.
                this.SignalNameEmg2Tbk.Text = this._resource.getLanguage("RES_ID_IOSIGNAL_19");
                this.SignalNameEmg2Tbk.ToolTip = this.SignalNameEmg2Tbk.Text;
            }

        }

        /// <summary>
        /// Recomputes the TS/TH/MU/XS flag on Control and shows the second input group for those
        /// drivers and for AXD. The group is enabled only for board values 2 through 6, so an empty
        /// value from a failed read leaves it visible but disabled.
        /// </summary>
        private void SetEMG2Visibility(string exBoard)
        {
            this._control.IsTsThMuXs = this._control.IsTsThMuXsDriver();
            if (this._control.IsTsThMuXs || this._isAxdStart)
            {
                // AXD追加
                InputGbx2.Visibility = Visibility.Visible;

                if (exBoard == "2" ||
                    exBoard == "3" ||
                    exBoard == "4" ||
                    exBoard == "5" ||
                    exBoard == "6")
                {
                    // AXD追加
                    InputGbx2.IsEnabled = true;
                }
                else
                {
                    InputGbx2.IsEnabled = false;
                }
            }
            else
            {
                // TS,TU,TH,MU,XS以外の場合は非表示にする
                InputGbx2.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Reads parameter 1020 only for TS/TH/MU/XS or AXD drivers; any other driver or a non-OK
        /// result returns an empty string. As a side effect it sets Control.IsTsThMuXs, which
        /// UpdateIOName reads next.
        /// </summary>
        private string GetExBoard()
        {
            string exBoard = string.Empty;

            // TS,TU,TH,MU,XSでは、XSのみAUX信号返却をサポート
            this._control.IsTsThMuXs = this._control.IsTsThMuXsDriver();
            if (this._control.IsTsThMuXs || this._isAxdStart)
            {
                ValrivelCommResult commResult = this._valrivel.L9_ParamDataOut(1020, true);
                if (commResult.Result == CONNECT_RESULT.OK)
                {
                    exBoard = commResult.Value;
                }
            }

            return exBoard;
        }

        /// <summary>
        /// Per-tick work: copies each state from Control into the status text blocks. The input
        /// count is 14, or 16 for an AXD driver with board 2, 5 or 6, and the arrays from Control
        /// must hold at least that many entries.
        /// </summary>
        private void UpdateSignal()
        {
            int inSignalCount = this.InSignalCount;

            // AXDを接続して、オンラインの場合は信号取得数を増やす
            if (this._isAxdStart)
            {
                if (this._exBoard == "2" ||
                    this._exBoard == "5" ||
                    this._exBoard == "6")
                {
                    inSignalCount = this.InSignalAxdCount;
                }

                // AXDの安全情報
                if (this._control.IsSafety1 == true)
                {
                    this.SignalIoSafety1.Text = this.SIGNAL_IO_ON;
                }
                else
                {
                    this.SignalIoSafety1.Text = this.SIGNAL_IO_OFF;
                }

                if (this._control.IsSafety2 == true)
                {
                    this.SignalIoSafety2.Text = this.SIGNAL_IO_ON;
                }
                else
                {
                    this.SignalIoSafety2.Text = this.SIGNAL_IO_OFF;
                }

                // AXDのSTO情報
                if (this._control.IsOutputSto == true)
                {
                    this.SignalIoSto.Text = this.SIGNAL_IO_ON;
                }
                else
                {
                    this.SignalIoSto.Text = this.SIGNAL_IO_OFF;
                }
            }

            int signalNo;

            // 入力信号
            bool[] isOn = this._control.IsInputSgnalOn;

            // With 14 rows, signals 5–18 are refreshed and rows 19–20 keep the off mark that
            // SetStopSignalName wrote.
            for (int signalArrNo = 0; signalArrNo < inSignalCount; signalArrNo++)
            {
                // 信号名取得
                signalNo = signalArrNo + InSignalStartNo;
                TextBlock sig = this.FindName(SIGNAL_IO_Tbk + signalNo) as TextBlock;

                if (isOn[signalArrNo])
                {
                    sig.Text = this.SIGNAL_IO_ON;
                }
                else
                {
                    sig.Text = this.SIGNAL_IO_OFF;
                }
            }

            // 出力信号
            bool[] isOnOut = this._control.IsOutputSgnalOn;
            for (int signalArrNo = 0; signalArrNo < this.OutSignalCount; signalArrNo++)
            {
                signalNo = signalArrNo + OutputSignalStartNo;
                TextBlock sig = this.FindName(SIGNAL_IO_Tbk + signalNo) as TextBlock;

                if (isOnOut[signalArrNo])
                {
                    sig.Text = this.SIGNAL_IO_ON;
                }
                else
                {
                    sig.Text = this.SIGNAL_IO_OFF;
                }
            }

            // The EMG2 mark is refreshed only for drivers whose second input group is shown.
            if (this._control.IsTsThMuXs || this._isAxdStart)
            {
                // AXD追加
                if (this._control.IsEMG2On == true)
                {
                    this.SignalIoEmg2.Text = this.SIGNAL_IO_ON;
                }
                else
                {
                    this.SignalIoEmg2.Text = this.SIGNAL_IO_OFF;
                }
            }
        }

        /// <summary>
        /// Resets every name row to the offline text and every status to off, then adjusts the
        /// layout. Whether the driver is AXD is taken from the driver info, not the live
        /// connection. AXD hides the number columns and shows rows 19–20 and the safety/STO groups;
        /// other drivers hide those rows and groups and collapse the STO columns. It is called from
        /// the constructor, from MonitorStop and at the start of UpdateIOName.
        /// </summary>
        public void SetStopSignalName()
        {
            //AxDは信号数が違う
            bool isAxdStart = DriverTypeManager.IsAXDDriver(this._driverInfo.DriverType);

            // No5～No20 入力信号
            int end = InSignalStartNo + InSignalAxdCount;
            // end is 5 + 16 = 21, so this loop covers signals 5 through 20.
            for (int signalNo = InSignalStartNo; signalNo < end; signalNo++)
            {
                // 信号名をすべて「OFF」に
                TextBlock sig = this.FindName(SIGNAL_NAME_Tbk + signalNo) as TextBlock;
                sig.Text = DEFAULT_STR;
                sig.ToolTip = sig.Text;
                TextBlock status = this.FindName(SIGNAL_IO_Tbk + signalNo) as TextBlock;
                status.Text = SIGNAL_IO_OFF;
            }

            // No33～No50 出力信号
            end = OutputSignalStartNo + OutSignalCount;
            // end is 33 + 18 = 51, so this loop covers signals 33 through 50.
            for (int signalNo = OutputSignalStartNo; signalNo < end; signalNo++)
            {
                // 信号名をすべて「OFF」に
                TextBlock sig = this.FindName(SIGNAL_NAME_Tbk + signalNo) as TextBlock;
                sig.Text = DEFAULT_STR;
                sig.ToolTip = sig.Text;
                TextBlock status = this.FindName(SIGNAL_IO_Tbk + signalNo) as TextBlock;
                status.Text = SIGNAL_IO_OFF;
            }

            this.SignalNameEmg2Tbk.Text = DEFAULT_STR;
            this.SignalNameEmg2Tbk.ToolTip = this.SignalNameEmg2Tbk.Text;
            this.SignalIoEmg2.Text = SIGNAL_IO_OFF;

            // AXD追加
            if (isAxdStart)
            {
                // TS,TU,TH,MU,XS以外の場合は「入力No/出力No」を消す
                this.Input1NoGridCol.Width = new GridLength(0);
                this.Input2NoGridCol.Width = new GridLength(0);
                this.Output1NoGridCol.Width = new GridLength(0);

                SignalNameTbk19.Visibility = Visibility.Visible;
                SignalIoTbk19.Visibility = Visibility.Visible;

                SignalNameTbk20.Visibility = Visibility.Visible;
                SignalIoTbk20.Visibility = Visibility.Visible;

                this.SignalNameSafety1.Text = DEFAULT_STR;
                this.SignalNameSafety1.ToolTip = this.SignalNameSafety1.Text;
                this.SignalIoSafety1.Text = SIGNAL_IO_OFF;

                this.SignalNameSafety2.Text = DEFAULT_STR;
                this.SignalNameSafety2.ToolTip = this.SignalNameSafety2.Text;
                this.SignalIoSafety2.Text = SIGNAL_IO_OFF;

                this.InputGbxSto.Visibility = Visibility.Visible;
                this.InputStoNoGridCol.Width = new GridLength(0);

                this.SignalNameSto.Text = DEFAULT_STR;
                this.SignalNameSto.ToolTip = this.SignalNameSto.Text;
                this.SignalIoSto.Text = SIGNAL_IO_OFF;

                this.OutputGbxSto.Visibility = Visibility.Visible;
                this.OutputStoNoGridCol.Width = new GridLength(0);

                this.DescStoTbk.Visibility = Visibility.Visible;

                this.LeftLegend.Visibility = Visibility.Hidden;
            }
            else
            {
                SignalNameTbk19.Visibility = Visibility.Hidden;
                SignalIoTbk19.Visibility = Visibility.Hidden;

                SignalNameTbk20.Visibility = Visibility.Hidden;
                SignalIoTbk20.Visibility = Visibility.Hidden;

                this.StoGridSpaceCol.Width = new GridLength(0);
                this.StoGridCol.Width = new GridLength(0);

                this.InputGbxSto.Visibility = Visibility.Hidden;
                this.OutputGbxSto.Visibility = Visibility.Hidden;
                this.DescStoTbk.Visibility = Visibility.Hidden;
                this.RightLegend.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Shows a message and returns false when the comm object is not open. Otherwise the
        /// driver-type check decides whether StartTask may continue.
        /// </summary>
        private async Task<bool> PreCheck()
        {
            if (_valrivel.IsOpen() == false)
            {
                MessageBox.Show(
                Application.Current.MainWindow,
                this._resource.getLanguage("RES_ID_NOT_CONNECT_MESSAGE"),
                this.AppName, MessageBoxButton.OK, MessageBoxImage.None);

                return false;
            }

            if (await DriverTypeManager.ChkDriverTypeAsync(this._resource.ConnectDriverType, this._driverInfo.DriverType,
                this._resource, "RES_ID_DRIVER_TYPE_WARNING") == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Skipped (returns true) when the connected driver type contains "EX". Otherwise it reads
        /// parameter 26, or 32 for C or old drivers. If the value is "2", it warns with the
        /// parameter number in the message and writes "1". A value other than "2" is left
        /// untouched. A failed read or write shows an error through ResultErrorCommand and returns
        /// false, which stops StartTask.
        /// </summary>
        public bool SetNcNotOut()
        {
            // Elden末尾に「EX」は、スタンドアローン接続
            if (this._resource.ConnectDriverType.Contains("EX") != true)
            {
                // G26（C仕様は32番目）=2：機能制限解除ファイルとノーカットラインを表示しない
                int TYPE_NC_NOT_OUT = 2;
                int paraNo = 26;

                // S7ドライバはG32番目
                if (this.IsCOldDriver())
                {
                    paraNo = 32;
                }

                ValrivelCommResult commResult = this._valrivel.L9_ParamDataOut(paraNo, false);
                if (commResult.Result == CONNECT_RESULT.OK)
                {
                    if (commResult.Value == TYPE_NC_NOT_OUT.ToString())
                    {
                        // G26が「2:ソフトウェアリミット、メンテナンスモードでのノーカットラインを表示不可」になっていたら
                        MessageBox.Show(Application.Current.MainWindow,
                            string.Format(this._resource.getLanguage("RES_ID_NC_PRG_OUT_MESSAGE"), paraNo.ToString()), this.AppName,
                            MessageBoxButton.OK, MessageBoxImage.Warning);

                        commResult = this._valrivel.L7_ParamDataIn(paraNo, "1", false);
                        if (commResult.Result != CONNECT_RESULT.OK)
                        {
                            this.ResultErrorCommand(commResult);
                            return false;
                        }
                    }
                }
                else
                {
                    this.ResultErrorCommand(commResult);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// True only when the connected driver type equals the C_TYPE or OLD_TYPE constant.
        /// </summary>
        public bool IsCOldDriver()
        {
            if (this._resource.ConnectDriverType == ResourceManager.ResourceManager.C_TYPE)
            {
                return true;
            }
            if (this._resource.ConnectDriverType == ResourceManager.ResourceManager.OLD_TYPE)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// G番号送受信エラー結果
        /// </summary>
        /// <param name="commResult"></param>
        private void ResultErrorCommand(ValrivelCommResult commResult)
        {
            // Maps the failure kind to a message: a receive error gives the timeout message, a
            // send error gives the send message, and any other result gives the generic connection
            // error.
            if (commResult.Result == CONNECT_RESULT.RecErr)
            {
                MessageBox.Show(Application.Current.MainWindow, this._resource.getLanguage("RES_ID_TIMEOUT_ERR_MESSAGE"), this.AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else if (commResult.Result == CONNECT_RESULT.SendErr)
            {
                MessageBox.Show(Application.Current.MainWindow, this._resource.getLanguage("RES_ID_SENDL_ERR_MESSAGE"), this.AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                MessageBox.Show(Application.Current.MainWindow, this._resource.getLanguage("RES_ID_CONNECT_ERR_MESSAGE"), this.AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }
}
