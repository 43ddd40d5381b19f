/*
 * Runs the FFT monitor screen. It keeps MaxScopeNum slots of ScopeData, measures into the slot
 * chosen in ScopeNoCmb and overlays the slots chosen as display 1 and 2 on the gain and phase
 * charts. The start button checks connection, driver type and alarms, then runs FftMeasurement.Run
 * on a worker thread behind a progress window. The AI filter calls AiFilterFFT and
 * DispatcherServoOff from its own thread, and these hand all UI work to Dispatcher.Invoke. Each
 * measurement stored by this control sets _isChange, which callers read with GetIsChange and clear
 * with ResetIsChange.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using AiFilterControl;
using C1.WPF.Chart;
using MonitorFFTControl.Dialogs;
using ProgressWindow = AxRchkControl.Dialogs.ProgressWindow;
using ResourceManager;
using ValrivelCommLibrary;

namespace MonitorFFTControl
{
    /// <summary>
    /// FFTモニタ画面
    /// 速度波形を計測してFFTし、ゲインと位相をスコープ毎に保持して2つまで重ねて表示する。
    /// AIフィルタ(AiFilter)はこの画面で計測する。
    /// </summary>
    public partial class MonitorFFT : UserControl
    {
        /** スコープ数 */
        public static readonly int MaxScopeNum = 10;
        /** アラームなしの応答(L1) */
        public static readonly string NO_ALARM = DriverStatusClass.NO_ALARM;
        /** 位置偏差オーバーフロー検出レベルのパラメータ番号 */
        public const int ParamNoLocationDeviation = 19;

        /** リソース情報 */
        private readonly ResourceManager.ResourceManager _resource;
        /** ドライバ情報 */
        private readonly DriverInfo _driverInfo;
        /** Valrivel通信ライブラリ */
        private readonly ValrivelComm _valrivel;
        /** 計測 */
        private readonly FftMeasurement _measurement;
        /** アプリケーション名 */
        private readonly string AppName;
        /** スコープ毎の計測データ(1～MaxScopeNum) */
        private readonly Dictionary<int, ScopeData> _scopeData = new Dictionary<int, ScopeData>();
        /** AIフィルタ */
        private AiFilter _aiFilter;
        /** AIフィルタ用の最後の計測ゲイン */
        private double[] _aiFilterGain;
        /** 計測中 */
        private bool _isStart;
        /** 計測データ更新あり */
        private bool _isChange;

        public MonitorFFT(ResourceManager.ResourceManager resource, DriverInfo driverInfo)
        {
            InitializeComponent();
            _resource = resource;
            _driverInfo = driverInfo;
            _valrivel = resource.ValrivelComm;
            _measurement = new FftMeasurement(_valrivel);
            AppName = _resource.getLanguage("RES_ID_APPNAME");

            StartBtnTbk.Text = _resource.getLanguage("RES_ID_FFT_START_BTN");
            FilterBtnTbk.Text = _resource.getLanguage("RES_ID_FFT_FILTER_BTN");
            ScopeNoLbl.Text = _resource.getLanguage("RES_ID_FFT_SCOPE_NO");
            Scope1NoLbl.Text = _resource.getLanguage("RES_ID_FFT_SCOPE1_NO");
            Scope2NoLbl.Text = _resource.getLanguage("RES_ID_FFT_SCOPE2_NO");
            GainChart.AxisX.Title = _resource.getLanguage("RES_ID_FFT_AXIS_FREQ");
            GainChart.AxisY.Title = _resource.getLanguage("RES_ID_FFT_AXIS_GAIN");
            PhaseChart.AxisX.Title = _resource.getLanguage("RES_ID_FFT_AXIS_FREQ");
            PhaseChart.AxisY.Title = _resource.getLanguage("RES_ID_FFT_AXIS_PHASE");

            var scopeDic = new Dictionary<int, string>();
            for (int scopeNo = 1; scopeNo <= MaxScopeNum; scopeNo++)
            {
                scopeDic.Add(scopeNo, scopeNo.ToString());
                // Every slot starts as an empty ScopeData whose Time is empty. GetChartData
                // therefore always holds keys 1 to MaxScopeNum, and ViewScope shows no info text
                // for slots never measured.
                _scopeData[scopeNo] = new ScopeData { No = scopeNo.ToString() };
            }
            // The three combo boxes share one list of slot numbers. Elsewhere the slot is taken as
            // SelectedIndex + 1, which relies on the items being listed from 1 to MaxScopeNum in
            // order.
            foreach (var cmb in new[] { ScopeNoCmb, Scope1NoCmb, Scope2NoCmb })
            {
                cmb.ItemsSource = scopeDic;
                cmb.SelectedValuePath = "Key";
                cmb.DisplayMemberPath = "Value";
            }
            // Measurement targets slot 1 at first, while displays 1 and 2 show slots 1 and 2.
            ScopeNoCmb.SelectedIndex = 0;
            Scope1NoCmb.SelectedIndex = 0;
            Scope2NoCmb.SelectedIndex = 1;
        }

        #region 状態
        /// <summary>
        /// 計測中(AIフィルタ実行中を含む)か
        /// </summary>
        public bool IsStart()
        {
            // A running AI filter also counts as busy, so the start and filter buttons and
            // CheckAIFilter refuse to act while it executes.
            return _isStart || (_aiFilter != null && _aiFilter.IsStart());
        }

        /// <summary>
        /// 計測データが更新されたか
        /// </summary>
        public bool GetIsChange()
        {
            return _isChange;
        }

        /// <summary>
        /// 計測データ更新フラグを戻す
        /// </summary>
        public void ResetIsChange()
        {
            _isChange = false;
        }
        #endregion

        #region データ・表示
        /// <summary>
        /// スコープに計測データを設定する
        /// </summary>
        /// <param name="data">計測データ</param>
        /// <param name="no">スコープNo(1～MaxScopeNum)</param>
        public void SetChartData(ScopeData data, int no)
        {
            // Replaces the slot outright and neither redraws nor sets _isChange. The callers in
            // this control do both themselves.
            _scopeData[no] = data;
        }

        /// <summary>
        /// 全スコープの計測データ(キーはスコープNo、未計測のスコープは Time が空)
        /// </summary>
        public Dictionary<int, ScopeData> GetChartData()
        {
            // Returns the live dictionary, so any change the caller makes shows up in the next
            // ViewChart.
            return _scopeData;
        }

        /// <summary>
        /// 表示1・表示2で選んだスコープのゲインと位相を表示する
        /// </summary>
        public void ViewChart()
        {
            ViewScope(Scope1NoCmb, GainSeries1, PhaseSeries1, Scope1InfoTbk);
            ViewScope(Scope2NoCmb, GainSeries2, PhaseSeries2, Scope2InfoTbk);
        }

        private void ViewScope(ComboBox cmb, Series gainSeries, Series phaseSeries, TextBlock info)
        {
            int no = cmb.SelectedIndex + 1;
            // A slot missing from the dictionary leaves data null. GetChartPoints turns null into
            // an empty list, which clears that series.
            _scopeData.TryGetValue(no, out var data);
            var points = FftMeasurement.GetChartPoints(data);
            // One FftPoint list feeds both the gain and the phase series, and the legend names the
            // slot, for example "No.3".
            gainSeries.SeriesName = phaseSeries.SeriesName = "No." + no;
            gainSeries.ItemsSource = points;
            phaseSeries.ItemsSource = points;
            // Slots never measured have an empty Time, so their info text is blanked instead of
            // formatted.
            info.Text = data == null || string.IsNullOrEmpty(data.Time) ? string.Empty
                : string.Format(_resource.getLanguage("RES_ID_FFT_SCOPE_INFO"), no, data.Time, data.SerialNo);
        }

        private void ScopeCmb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ViewChart();
        }
        #endregion

        #region 計測
        /// <summary>
        /// 計測開始：モード(テスト/通常)を選んで計測し、計測先のスコープに入れて表示する
        /// </summary>
        private async void StartBtn_Click(object sender, RoutedEventArgs e)
        {
            // The busy check comes first, so a second click while a measurement is awaited does
            // nothing.
            if (IsStart() || !await PreCheckAsync()) return;
            var modeDlg = new ModeSetWindow { Owner = Application.Current.MainWindow };
            if (modeDlg.ShowDialog() != true) return;
            bool isTestMode = modeDlg.GetMode();

            // A communication failure on L1 and an active alarm get different messages.
            // Measurement goes ahead only when L1 returns NO_ALARM.
            var alarm = _valrivel.L1_AlarmNumOut();
            if (alarm.Result != CONNECT_RESULT.NORMAL)
            {
                ShowCommError("L1", alarm);
                return;
            }
            if (alarm.Value != NO_ALARM)
            {
                ShowMessage("RES_ID_ALARM_ERR_MESSAGE");
                return;
            }

            // The target slot and driver type are captured before the await, so changing the combo
            // box during measurement does not redirect the result.
            int no = ScopeNoCmb.SelectedIndex + 1;
            string driverType = _driverInfo.DriverType;
            // Setting _isStart and disabling the control stop the user from starting another
            // measurement or filter edit while the worker runs.
            _isStart = true;
            IsEnabled = false;
            var progress = new ProgressWindow(_resource.getLanguage("RES_ID_FFT_PROGRESS"))
            {
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                Title = AppName,
            };
            progress.Show();
            // Run blocks on driver commands, the trigger wait and the 2 s test-mode sleep, so it
            // runs on a pool thread. After the await, execution is back on the UI thread.
            ScopeData data = await Task.Run(() => _measurement.Run(isTestMode, driverType));
            progress.Close();
            IsEnabled = true;
            _isStart = false;
            // Run returns null after any failed command. The measurement object recorded which one
            // failed, and that command and result are shown.
            if (data == null)
            {
                ShowCommError(_measurement.ErrorCommand, _measurement.ErrorResult);
                return;
            }
            data.No = no.ToString();
            SetChartData(data, no);
            _isChange = true;
            // Display 1 is switched to the measured slot so the new result is visible at once, and
            // ViewChart then redraws both displays.
            Scope1NoCmb.SelectedIndex = no - 1;
            ViewChart();
        }

        /// <summary>
        /// フィルタ設定：ドライバのフィルタ値を読んで設定画面を開き、OKなら書き込む
        /// </summary>
        private async void FilterBtn_Click(object sender, RoutedEventArgs e)
        {
            if (IsStart() || !await PreCheckAsync()) return;
            // The filter read runs synchronously on the UI thread. A failure in any of the eight
            // reads stops before the dialog opens.
            var filterData = _measurement.ReadFilter();
            if (filterData == null)
            {
                ShowCommError(_measurement.ErrorCommand, _measurement.ErrorResult);
                return;
            }
            var dlg = new FilterSettingWindow(_driverInfo.DriverType, filterData, _resource) { Owner = Application.Current.MainWindow };
            if (dlg.ShowDialog() != true) return;
            // Values are written only when the dialog returns OK, and they come from its
            // GetSetData. A failed write is reported with the failing command, and parameters
            // written before it stay written.
            if (!_measurement.WriteFilter(dlg.GetSetData()))
            {
                ShowCommError(_measurement.ErrorCommand, _measurement.ErrorResult);
            }
        }

        /// <summary>
        /// ドライバ接続と接続ドライバ種別の確認
        /// </summary>
        private async Task<bool> PreCheckAsync()
        {
            // Connection is checked first, so the driver-type check is reached only with an open
            // link.
            if (!_valrivel.IsOpen())
            {
                ShowMessage("RES_ID_NOT_CONNECT_MESSAGE");
                return false;
            }
            return await DriverTypeManager.ChkDriverTypeAsync(_resource.ConnectDriverType,
                _driverInfo.DriverType, _resource, "RES_ID_DRIVER_TYPE_WARNING");
        }
        #endregion

        #region AIフィルタ
        /// <summary>
        /// AIフィルタの確認と実行（単発AIフィルタ画面を表示する）
        /// </summary>
        /// <returns>実行したらtrue</returns>
        public async Task<bool> CheckAIFilter()
        {
            // Uses the same busy and connection checks as the buttons, and the configured driver
            // type must also pass AiFilter.ChkDriver.
            if (IsStart() || !await PreCheckAsync()) return false;
            if (!AiFilter.ChkDriver(_driverInfo.DriverType))
            {
                ShowMessage("RES_ID_NOT_TS_TH_MU_XS_TYPE_MESSAGE");
                return false;
            }
            // A single AiFilter is created on first use, with this control passed in, and is
            // reused for later runs.
            if (_aiFilter == null)
            {
                _aiFilter = new AiFilter(_resource, this);
            }
            _aiFilter.ShowDialog(_driverInfo);
            // Returns true once the dialog has been shown, whatever happened inside it.
            return true;
        }

        /// <summary>
        /// AIフィルタのFFT計測（AIフィルタの実行スレッドから呼ばれる）
        /// 計測先スコープに入れて表示し、AIフィルタ用ゲインを保持する
        /// </summary>
        /// <param name="driverType">ドライバ種別</param>
        /// <param name="serialNo">シリアルNo</param>
        /// <returns>成功ならtrue</returns>
        public bool AiFilterFFT(string driverType, string serialNo)
        {
            // Calls Measure directly on the caller's thread with the serial number the caller
            // supplies. Unlike Run, there is no test-mode start and no servo off here.
            var data = _measurement.Measure(driverType, serialNo);
            if (data == null)
            {
                // The message box has to be shown on the UI thread. Invoke waits, so the error has
                // been shown before false is returned.
                Dispatcher.Invoke(() => ShowCommError(_measurement.ErrorCommand, _measurement.ErrorResult));
                return false;
            }
            // The AI filter gain is stored on the calling thread, so GetAiFilterGain returns it by
            // the time this method returns true.
            _aiFilterGain = FftMeasurement.GetAiFilterGain(data);
            Dispatcher.Invoke(() =>
            {
                // The target slot is read inside Invoke because the combo box belongs to the UI
                // thread. Unlike the start button, this path does not switch display 1 to the
                // slot.
                int no = ScopeNoCmb.SelectedIndex + 1;
                data.No = no.ToString();
                SetChartData(data, no);
                _isChange = true;
                ViewChart();
            });
            return true;
        }

        /// <summary>
        /// AIフィルタ用ゲイン（要素 i = 周波数 (i+1) / 0.256 Hz）
        /// </summary>
        public double[] GetAiFilterGain()
        {
            return _aiFilterGain;
        }

        /// <summary>
        /// FFT終了のサーボオフ（AIフィルタの実行スレッドから呼ばれる）
        /// </summary>
        /// <returns>成功ならtrue</returns>
        public bool DispatcherServoOff()
        {
            bool ret = false;
            // ServoOff and any error box run on the UI thread. Invoke is synchronous, so ret holds
            // the result by the time it is returned.
            Dispatcher.Invoke(() =>
            {
                ret = _measurement.ServoOff();
                if (!ret)
                {
                    ShowCommError(_measurement.ErrorCommand, _measurement.ErrorResult);
                }
            });
            return ret;
        }
        #endregion

        #region メッセージ
        private void ShowMessage(string resId)
        {
            MessageBox.Show(Application.Current.MainWindow, _resource.getLanguage(resId), AppName,
                MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        private void ShowCommError(string command, ValrivelCommResult result)
        {
            string errMess = string.Format(_resource.getLanguage("RES_ID_COMMAND_ERR_MESS"), command);
            // The failing command name is formatted into the base message, and then one reason is
            // appended: timeout, abnormal response, or a general failure for any other result.
            if (result.Result == CONNECT_RESULT.TIMEOUT)
            {
                errMess += _resource.getLanguage("RES_ID_CONNECT_TIMEOUT");
            }
            else if (result.Result == CONNECT_RESULT.ABNORMAL)
            {
                errMess += _resource.getLanguage("RES_ID_CONNECT_ABNORMAL");
            }
            else
            {
                errMess += _resource.getLanguage("RES_ID_CONNECT_FAIL_ERR");
            }
            MessageBox.Show(Application.Current.MainWindow, errMess, AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
        }
        #endregion
    }
}
