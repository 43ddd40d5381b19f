/*
 * Keeps ten scopes of recorded speed waveforms, keyed 1 to 10, and charts the selected one. Each
 * channel's series sits on the left or right Y axis chosen in ChSetting and is scaled by
 * ScaleSetting. The start button loops on a worker thread, waiting for a trigger with a timeout
 * and reading each triggered waveform into the selected scope; manual trigger reads once.
 * ShowScope is the single place that sets the displayed data, the header texts, the series and the
 * gain window. ViewChart routes through the scope combo so the selection and the display stay in
 * step.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using C1.Chart;
using C1.WPF.Chart;
using MonitorSpeedChControl;
using ResourceManager;
using ValrivelCommLibrary;
using static MonitorSpeedControl.WaveTypeData;

namespace MonitorSpeedControl
{
    /// <summary>
    /// 速度モニタ（MonitorSpeedControl.xaml の相互作用ロジック）
    /// 10 スコープ分の計測データを持ち、選択中のスコープの波形を ChSettingCtl / ScaleSettingCtl の設定で表示する。
    /// 計測そのものは SpeedWaveMeasure。AIゲイン（AiGainControl）とファイル（FileAXS）からも使われる。
    /// </summary>
    public partial class MonitorSpeedControl : UserControl
    {
        /// <summary>
        /// Scope numbers run from 1 to SCOPE_NUM. TRIGGER_TIMEOUT is passed to WaitTrigger, so a
        /// stop request is noticed after at most one timeout.
        /// </summary>
        private const int SCOPE_NUM = 10;
        private const ushort TRIGGER_TIMEOUT = 1000;
        /// <summary>
        /// Stored on each AxisSeriesItem to mark whether its series belongs to the left or the
        /// right Y scroll bar.
        /// </summary>
        private const string SCROLL_LEFT = "LeftScroll";
        private const string SCROLL_RIGHT = "RightScroll";
        /// <summary>
        /// Zoom factors offered in every scale combo and shown as x1, x2, x5 and x10. UpdateYAxis
        /// divides the visible Y span by the chosen factor.
        /// </summary>
        private static readonly int[] ScaleValues = { 1, 2, 5, 10 };

        private readonly ResourceManager.ResourceManager _resource;
        private readonly DriverInfo _driverInfo;
        private readonly string APP_NAME;
        private readonly bool _isAxd;
        private readonly WaveTypeData _waveTypeData;
        /// <summary>
        /// The constructor fills an empty scope for each number 1 to 10. SetChartData replaces
        /// entries and never removes them.
        /// </summary>
        private readonly Dictionary<int, ScopeData> _scopeDic = new Dictionary<int, ScopeData>();
        /// <summary>
        /// One entry per channel row, in ChSetting order, pairing each chart series with the axis
        /// it currently uses.
        /// </summary>
        private readonly List<AxisSeriesItem> _axisSeriesList = new List<AxisSeriesItem>();

        private Axis _axisYRight;
        private AxisScrollBar _leftScrollBar;
        private AxisScrollBar _rightScrollBar;
        private AxisScrollBar _xScrollBar;
        /// <summary>
        /// Non-null only while the window is open. Its Closed handler clears this field and
        /// detaches _tuningShow.
        /// </summary>
        private Window _gainParamWindow;
        /// <summary>
        /// Created once. It supplies gain and filter settings to each measurement and is the
        /// content of the gain window.
        /// </summary>
        private AxTuningShowControl.AxTuningShowControl _tuningShow;

        /// <summary>表示中のデータ（null は表示なし）</summary>
        private ScopeData _viewScope;
        /// <summary>
        /// False until the constructor has built the chart. UpdateChart, UpdateAxes and the scope
        /// combo handler do nothing before that.
        /// </summary>
        private bool _isInit;
        /// <summary>
        /// Guards ChChecked against re-entry while it unchecks other boxes, which raise the same
        /// events.
        /// </summary>
        private bool _isChUpdating;
        /// <summary>
        /// _isStart is true during the trigger loop and _isManualTrigger during a single manual
        /// read. SetStartView derives the button states from both.
        /// </summary>
        private bool _isStart;
        private bool _isManualTrigger;
        private bool _isChange;

        public MonitorSpeedControl(ResourceManager.ResourceManager resource, DriverInfo driverInfo)
        {
            InitializeComponent();
            _resource = resource;
            _driverInfo = driverInfo;
            APP_NAME = _resource.getLanguage("RES_ID_APPNAME");
            _isAxd = DriverTypeManager.IsAXDDriver(_driverInfo.DriverType);
            _waveTypeData = new WaveTypeData(_isAxd);
            _tuningShow = new AxTuningShowControl.AxTuningShowControl(_resource, _driverInfo);
            _tuningShow.SetHeaderPanelCollapsed();

            SetText();
            for (int no = 1; no <= SCOPE_NUM; no++)
            {
                _scopeDic[no] = SpeedWaveMeasure.CreateEmptyScope(no);
            }
            ScopeNoCmb.ItemsSource = _scopeDic.Keys.ToList();
            ScopeNoCmb.SelectedIndex = 0;

            // Ch と目盛りの設定
            ChSetting.SetInitValue(_waveTypeData);
            ChSetting.ClearChName(_waveTypeData);
            // Only the channels this driver type provides get names. Further rows keep the cleared
            // name and show no data.
            SpeedWaveMeasure.ChWave[] waves = SpeedWaveMeasure.GetChWaves(_driverInfo.DriverType);
            for (int ch = 0; ch < waves.Length; ch++)
            {
                ChSetting.SetChName(_waveTypeData, ch, _resource.getLanguage(waves[ch].NameId), waves[ch].WaveType);
            }
            ScaleSetting.SetInitMaxCmb(_waveTypeData);
            ScaleSetting.SetStyle(_resource.AppLang);
            ScaleSetting.SetWaveName(_resource);
            foreach (WaveScaleSettingItem scale in ScaleSetting.GetScaleDataList())
            {
                scale.ScaleCmb.ItemsSource = ScaleValues;
                scale.ScaleCmb.ItemStringFormat = "x{0}";
                scale.ScaleCmb.SelectedIndex = 0;
            }
            // Must follow the ChSetting setup, because it creates one series per channel row.
            InitChart();

            // The left and right checkboxes share ChChecked, with a flag for the side.
            ChSetting.OnChLeftChecked += (sender, e) => ChChecked((CheckBox)sender, true);
            ChSetting.OnChChecked += (sender, e) => ChChecked((CheckBox)sender, false);
            ScaleSetting.OnScaleCmb_SelectionChanged += ScaleSetting_OnScaleCmb_SelectionChanged;
            ScaleSetting.OnChMax_TextChanged += ScaleSetting_OnChMax_TextChanged;

            // 指令を左、速度を右の目盛りで表示
            _isInit = true;
            // The handlers are attached and _isInit is set, so these two assignments run ChChecked
            // and UpdateChart. ViewChart(1) then shows scope 1.
            ChSetting.GetChSettingItem(0).ViewCheckBox1.IsChecked = true;
            ChSetting.GetChSettingItem(1).ViewCheckBox2.IsChecked = true;
            SetStartView();
            ViewChart(1);
        }

        #region 表示文字列・チャート初期化
        private void SetText()
        {
            StartBtnTbk.Text = _resource.getLanguage("RES_ID_SPEED_MONITOR_START");
            ManualTriggerBtnTbk.Text = _resource.getLanguage("RES_ID_SPEED_MONITOR_MANUAL_TRIGGER");
            ScopeNoLbl.Text = _resource.getLanguage("RES_ID_SPEED_MONITOR_SCOPE");
            GainParamBtnTbk.Text = _resource.getLanguage("RES_ID_SPEED_MONITOR_GAIN_PARAM");
            TimeLbl.Text = _resource.getLanguage("RES_ID_SPEED_MONITOR_TIME");
            SamplingLbl.Text = _resource.getLanguage("RES_ID_SPEED_MONITOR_SAMPLING");
            SerialNoLbl.Text = _resource.getLanguage("RES_ID_SPEED_MONITOR_SERIAL");
            // The gain parameter button is shown only for AXD drivers.
            GainParamBtn.Visibility = _isAxd ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// チャート: Ch ごとの系列、左右の Y 軸と X 軸のスクロールバー
        /// </summary>
        private void InitChart()
        {
            SpeedChart.AxisX.Title = _resource.getLanguage("RES_ID_SPEED_MONITOR_TIME_AXIS");
            _axisYRight = new Axis { Position = Position.Right };
            foreach (WaveViewSettingItem item in ChSetting.GetChDataList())
            {
                // Series bind to WavePoint X and Y and start hidden. UpdateChart later sets their
                // data, axis and visibility.
                var series = new Series
                {
                    BindingX = nameof(SpeedWaveMeasure.WavePoint.X),
                    Binding = nameof(SpeedWaveMeasure.WavePoint.Y),
                    Style = new ChartStyle { Stroke = item.StrokeColorBrush },
                    Visibility = SeriesVisibility.Hidden,
                };
                SpeedChart.Series.Add(series);
                // Every series starts on the chart's primary (left) Y axis.
                _axisSeriesList.Add(new AxisSeriesItem(SpeedChart.AxisY, series, item.ChNo, SCROLL_LEFT, Position.Left));
            }

            // Each scroll bar drives one axis: left Y, right Y and X.
            _leftScrollBar = CreateScrollBar(SpeedChart.AxisY, false);
            _leftScrollBar.SetLeftFormat();
            LeftScrollHost.Child = _leftScrollBar;
            _rightScrollBar = CreateScrollBar(_axisYRight, false);
            _rightScrollBar.SetRightFormat();
            RightScrollHost.Child = _rightScrollBar;
            _xScrollBar = CreateScrollBar(SpeedChart.AxisX, true);
            XScrollHost.Child = _xScrollBar;
        }

        private AxisScrollBar CreateScrollBar(Axis axis, bool isX)
        {
            // 軸の Min/Max が未設定(NaN)のままだとスクロールバーの値にできない
            axis.Min = 0;
            axis.Max = 1;
            var bar = new AxisScrollBar(SpeedChart, isX) { Orientation = isX ? System.Windows.Controls.Orientation.Horizontal : System.Windows.Controls.Orientation.Vertical };
            bar.Axis = axis;
            return bar;
        }
        #endregion

        #region 計測
        /// <summary>計測中（トリガ待ちを繰り返す）</summary>
        public bool IsStart()
        {
            return _isStart;
        }

        /// <summary>手動トリガで波形を読んでいる</summary>
        public bool IsStartManualTrigger()
        {
            return _isManualTrigger;
        }

        private async void StartBtn_Click(object sender, RoutedEventArgs e)
        {
            // A second click disables the button, which stays disabled until the loop exits and
            // SetStartView re-enables it. This blocks a new start while the old loop is still
            // waiting.
            if (_isStart)
            {
                _isStart = false;   // 待ち中の L23 がタイムアウトしたところで止まる
                StartBtn.IsEnabled = false;
                return;
            }
            if (!await PreCheck())
            {
                return;
            }
            _isStart = true;
            SetStartView();
            // One measure object serves the whole loop.
            SpeedWaveMeasure measure = CreateMeasure();
            while (_isStart)
            {
                // WaitTrigger blocks, so it runs on a worker thread. The UI stays responsive and
                // can clear _isStart meanwhile.
                CONNECT_RESULT trigger = await Task.Run(() => measure.WaitTrigger(TRIGGER_TIMEOUT));
                // Checked right after the wait, so a trigger that arrives together with a stop
                // request is not read.
                if (!_isStart)
                {
                    break;
                }
                // A timeout only means there is no trigger yet, so the loop waits again.
                if (trigger == CONNECT_RESULT.TIMEOUT_ERR)
                {
                    continue;
                }
                // Any other trigger result, or a failed read, shows the error once and ends the
                // loop.
                if (trigger != CONNECT_RESULT.SUCCESS || !await MeasureScope(measure))
                {
                    ShowMeasureError();
                    break;
                }
            }
            _isStart = false;
            // Reached after both a stop and an error. The buffer is cleared and the buttons return
            // to the idle state.
            _resource.ValrivelComm.ClearBuffer();
            SetStartView();
        }

        private async void ManualTriggerBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!await PreCheck())
            {
                return;
            }
            // Skips WaitTrigger and reads once. The start button is disabled meanwhile.
            _isManualTrigger = true;
            SetStartView();
            if (!await MeasureScope(CreateMeasure()))
            {
                ShowMeasureError();
            }
            _isManualTrigger = false;
            SetStartView();
        }

        private SpeedWaveMeasure CreateMeasure()
        {
            string driverType = _driverInfo.DriverType;
            // Gain and filter settings are passed as callbacks, so SpeedWaveMeasure fetches them
            // from _tuningShow when it calls them. driverType is captured once.
            return new SpeedWaveMeasure(_resource.ValrivelComm, _driverInfo)
            {
                ModelName = _resource.ModelName,
                GetGainSetting = () => _tuningShow.GetGainSetting(driverType, false),
                GetFilterSetting = () => _tuningShow.GetFFTSetting(driverType),
            };
        }

        /// <summary>
        /// 記録された波形を読んで選択中のスコープに入れて表示する
        /// </summary>
        private async Task<bool> MeasureScope(SpeedWaveMeasure measure)
        {
            StatusTbk.Text = _resource.getLanguage("RES_ID_SPEED_MONITOR_MEASURING");
            // Reads into a fresh object, so a failed read leaves every stored scope unchanged.
            var scope = new ScopeData();
            CONNECT_RESULT result = await Task.Run(() => measure.Read(scope));
            // Replaces the measuring text with the trigger-wait text or an empty one, depending on
            // _isStart.
            SetStartView();
            if (result != CONNECT_RESULT.SUCCESS)
            {
                return false;
            }
            // The scope selected when the read finishes gets the data, so changing the combo
            // during a read changes the target.
            int no = GetScopeNo();
            SetChartData(scope, no);
            _isChange = true;
            ViewChart(no);
            return true;
        }

        private void ShowMeasureError()
        {
            MessageBox.Show(Application.Current.MainWindow, _resource.getLanguage("RES_ID_SPEED_MONITOR_ERR_MESSAGE"), APP_NAME,
                MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        private void SetStartView()
        {
            // While running, the start button shows the stop text. It is disabled only during a
            // manual read. Manual trigger is enabled only when neither mode runs.
            StartBtnTbk.Text = _resource.getLanguage(_isStart ? "RES_ID_SPEED_MONITOR_STOP" : "RES_ID_SPEED_MONITOR_START");
            StartBtn.IsEnabled = !_isManualTrigger;
            ManualTriggerBtn.IsEnabled = !_isStart && !_isManualTrigger;
            StatusTbk.Text = _isStart ? _resource.getLanguage("RES_ID_SPEED_MONITOR_TRIGGER_WAIT") : string.Empty;
        }

        /// <summary>
        /// 実行前チェック（接続とドライバ種別）
        /// </summary>
        private async Task<bool> PreCheck()
        {
            if (!_resource.ValrivelComm.IsOpen())
            {
                MessageBox.Show(Application.Current.MainWindow, _resource.getLanguage("RES_ID_NOT_CONNECT_MESSAGE"), APP_NAME,
                    MessageBoxButton.OK, MessageBoxImage.None);
                return false;
            }
            // Returns the driver-type check's result. It is false when that check rejects the
            // connected driver.
            return await DriverTypeManager.ChkDriverTypeAsync(_resource.ConnectDriverType, _driverInfo.DriverType, _resource, "RES_ID_DRIVER_TYPE_WARNING");
        }
        #endregion

        #region スコープのデータ
        /// <summary>
        /// スコープにデータを入れる（表示は ViewChart）
        /// </summary>
        /// <param name="scopeData">データ</param>
        /// <param name="no">スコープ番号（1～10）</param>
        public void SetChartData(ScopeData scopeData, int no)
        {
            // Changes the passed object itself (number, null Time to empty, FillEmptyWaves) and
            // stores that same instance.
            scopeData.No = no;
            scopeData.Time ??= string.Empty;
            SpeedWaveMeasure.FillEmptyWaves(scopeData);
            _scopeDic[no] = scopeData;
        }

        /// <summary>
        /// 全スコープのデータ（キーはスコープ番号 1～10）
        /// </summary>
        public Dictionary<int, ScopeData> GetChartData()
        {
            // A new dictionary, so the caller can iterate it while scopes change. The ScopeData
            // objects inside are shared.
            return new Dictionary<int, ScopeData>(_scopeDic);
        }

        /// <summary>
        /// 選択中のスコープ番号
        /// </summary>
        public int GetScopeNo()
        {
            // Falls back to 1 when nothing is selected.
            return ScopeNoCmb.SelectedValue is int no ? no : 1;
        }

        /// <summary>
        /// スコープを選んで表示する
        /// </summary>
        public void ViewChart(int no)
        {
            // When another scope is selected, only the combo changes. Its SelectionChanged handler
            // calls back with the new number, which then matches and reaches ShowScope.
            if (GetScopeNo() != no)
            {
                ScopeNoCmb.SelectedValue = no;  // SelectionChanged でここに戻る
                return;
            }
            // no must be a key in _scopeDic, or the indexer throws.
            ShowScope(_scopeDic[no]);
        }

        /// <summary>
        /// スコープに入れずにデータを表示する（AIゲインの計測波形、スコア表のセル）
        /// </summary>
        public void ViewChart(ScopeData scopeData)
        {
            // The data is shown without being stored. Selecting another scope in the combo
            // replaces it.
            ShowScope(scopeData);
        }

        /// <summary>
        /// 表示を更新する
        /// </summary>
        /// <param name="isClear">true: 波形を消す、false: 選択中のスコープを表示し直す</param>
        public void UpdateScope(bool isClear)
        {
            if (isClear)
            {
                // Sets the shown data to null, which hides every series and empties the header
                // texts. The stored scopes remain.
                ShowScope(null);
                return;
            }
            ViewChart(GetScopeNo());
        }

        /// <summary>計測して未保存のデータがある</summary>
        public bool GetIsChange()
        {
            return _isChange;
        }

        public void ResetIsChange()
        {
            _isChange = false;
        }

        private void ScopeNoCmb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored while the constructor sets SelectedIndex, before _isInit is set.
            if (_isInit)
            {
                ViewChart(GetScopeNo());
            }
        }
        #endregion

        #region AIゲイン・操作の可否
        /// <summary>操作部の有効・無効</summary>
        public void SetEnabled(bool isEnabled)
        {
            HeaderPanel.IsEnabled = isEnabled;
        }

        /// <summary>AIゲインが波形を表示するスコープを選ぶ</summary>
        public void SetAIGainScope(int no)
        {
            ViewChart(no);
        }

        /// <summary>AIゲインの波形取得中の表示</summary>
        public void SetAIGainProgress(bool isProgress)
        {
            // Same enable rules as SetStartView, with the progress flag added. Passing false
            // restores them.
            StatusTbk.Text = isProgress ? _resource.getLanguage("RES_ID_AIGAIN_PROGRESS") : string.Empty;
            StartBtn.IsEnabled = !isProgress && !_isManualTrigger;
            ManualTriggerBtn.IsEnabled = !isProgress && !_isStart && !_isManualTrigger;
        }

        /// <summary>
        /// 表示中の波形のゲイン（G1,G2 と PID）とモニタ時間を表示する
        /// </summary>
        public void SetPIDDispValue(int g1, int g2, string pGain, string iGain, string dGain, double monitorTime)
        {
            // G1 and G2 are shown in hex. The invariant culture keeps a period as the decimal
            // point of monitorTime.
            PIDTbk.Text = string.Format(CultureInfo.InvariantCulture, "G1:{0:X} G2:{1:X}  P:{2} I:{3} D:{4}  {5} ms",
                g1, g2, pGain, iGain, dGain, monitorTime);
            PIDTbk.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// ゲインの表示をやめて通常のモニタ表示に戻す
        /// </summary>
        public void SetPIDValueVisibility()
        {
            PIDTbk.Visibility = Visibility.Collapsed;
        }
        #endregion

        #region ゲインパラメータウィンドウ（計測時の調整状態）
        private void GainParamBtn_Click(object sender, RoutedEventArgs e)
        {
            // Only one window exists. Later clicks refill it and bring it to the front.
            if (_gainParamWindow == null)
            {
                _gainParamWindow = new Window
                {
                    Title = APP_NAME,
                    Content = _tuningShow,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    Owner = Application.Current.MainWindow,
                };
                _gainParamWindow.Closed += (s, args) =>
                {
                    // A WPF element can have only one logical parent, so clearing Content lets
                    // _tuningShow be placed in a new window later.
                    _gainParamWindow.Content = null;
                    _gainParamWindow = null;
                };
                _gainParamWindow.Show();
            }
            SetGainParamView();
            _gainParamWindow.Activate();
        }

        private void SetGainParamView()
        {
            if (_gainParamWindow == null)
            {
                return;
            }
            // Cleared first, so values from the previous data don't remain when the new data lacks
            // gain or filter values.
            _tuningShow.ClearView();
            if (_viewScope?.GainParamValue != null)
            {
                _tuningShow.SetViewGainSpeed(_viewScope.GainParamValue);
            }
            if (_viewScope?.FilterParamValue != null)
            {
                _tuningShow.SetViewFilterSpeed(_viewScope.FilterParamValue);
            }
        }

        /// <summary>ゲインパラメータウィンドウを閉じる</summary>
        public void CloseGainParamWindow()
        {
            _gainParamWindow?.Close();
        }
        #endregion

        #region チャート表示
        private void ShowScope(ScopeData scopeData)
        {
            // The only place _viewScope is assigned.
            _viewScope = scopeData;
            TimeTbk.Text = scopeData?.Time ?? string.Empty;
            // The sampling time is shown only when Time is non-empty, so a scope without a
            // recording shows no sampling text.
            SamplingTbk.Text = scopeData == null || string.IsNullOrEmpty(scopeData.Time) ? string.Empty : scopeData.SamplingTime + " ms";
            SerialNoTbk.Text = scopeData?.SerialNo ?? string.Empty;
            UpdateChart();
            SetGainParamView();
        }

        /// <summary>
        /// Ch のチェック: 同じ Ch の反対側と、同じ側で目盛りの違う Ch を外す
        /// </summary>
        private void ChChecked(CheckBox checkBox, bool isLeft)
        {
            if (_isChUpdating)
            {
                return;
            }
            _isChUpdating = true;
            WaveViewSettingItem item = ChSetting.GetChSettingItem(checkBox);
            // Only checking triggers exclusions; unchecking just redraws. A row can't be on both
            // sides. On one side, every checked channel must use the same scale item, because an
            // axis has one scale.
            if (checkBox.IsChecked == true)
            {
                (isLeft ? item.ViewCheckBox2 : item.ViewCheckBox1).IsChecked = false;
                WaveScaleSettingItem scale = ScaleSetting.GetWaveTypeSettingItem(item.WaveTypeNo);
                foreach (int otherNo in ChSetting.GetSelectOtherChNo(item.ChNo, isLeft))
                {
                    WaveViewSettingItem other = ChSetting.GetChSettingItem(otherNo);
                    if (ScaleSetting.GetWaveTypeSettingItem(other.WaveTypeNo) != scale)
                    {
                        (isLeft ? other.ViewCheckBox1 : other.ViewCheckBox2).IsChecked = false;
                    }
                }
            }
            // Cleared before the redraw. Nested events raised by the unchecking returned early, so
            // the chart is rebuilt only once.
            _isChUpdating = false;
            UpdateChart();
        }

        private void ScaleSetting_OnScaleCmb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateAxes();
        }

        private void ScaleSetting_OnChMax_TextChanged(object sender, RoutedEventArgs e)
        {
            var comboBox = (ComboBox)sender;
            // Prefers the text of the TextBox that raised the event and falls back to the combo
            // text.
            string text = (e.OriginalSource as TextBox)?.Text ?? comboBox.Text;
            WaveScaleSettingItem scale = ScaleSetting.GetWaveTypeSettingItem(comboBox);
            // Accepted only if it parses in the current culture and ShowMin < max ≤ ShowMax.
            // Otherwise the previous MaxValue stays.
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out double max)
                && scale.ShowMin < max && max <= scale.ShowMax)
            {
                scale.MaxValue = max;
                UpdateAxes();
            }
        }

        /// <summary>
        /// 表示中のデータとチェック状態で系列を作り直す
        /// </summary>
        private void UpdateChart()
        {
            if (!_isInit)
            {
                return;
            }
            // A missing or non-positive sampling time falls back to 1.
            int samplingTime = _viewScope != null && _viewScope.SamplingTime > 0 ? _viewScope.SamplingTime : 1;
            SpeedWaveMeasure.ChWave[] waves = SpeedWaveMeasure.GetChWaves(_driverInfo.DriverType);
            foreach (AxisSeriesItem axisSeries in _axisSeriesList)
            {
                WaveViewSettingItem item = ChSetting.GetChSettingItem(axisSeries.SeriesIndex);
                // If the right box is checked, the series goes on the right axis. Otherwise it
                // stays on the left, hidden if neither box is checked.
                bool isLeft = item.ViewCheckBox1.IsChecked == true;
                bool isRight = item.ViewCheckBox2.IsChecked == true;
                // Rows beyond the driver's channel list, or no data on show, give null values,
                // which clears and hides the series.
                int[] values = _viewScope != null && axisSeries.SeriesIndex < waves.Length ? waves[axisSeries.SeriesIndex].Get(_viewScope) : null;

                axisSeries.Axis = isRight ? _axisYRight : SpeedChart.AxisY;
                axisSeries.ScrollbarName = isRight ? SCROLL_RIGHT : SCROLL_LEFT;
                axisSeries.Position = isRight ? Position.Right : Position.Left;
                // Null leaves the series on the chart's own Y axis. Only right-side series get an
                // explicit axis.
                axisSeries.Series.AxisY = isRight ? _axisYRight : null;
                axisSeries.Series.SeriesName = item.Title;
                axisSeries.Series.ItemsSource = values == null ? null : SpeedWaveMeasure.ToPoints(values, samplingTime);
                axisSeries.Series.Visibility = (isLeft || isRight) && values != null ? SeriesVisibility.Visible : SeriesVisibility.Hidden;
            }
            UpdateAxes();
        }

        /// <summary>
        /// 軸の範囲: Y は左右それぞれ最初にチェックされた Ch の目盛り設定（±最大値、拡大で表示幅を狭めてスクロール）、X は計測時間
        /// </summary>
        private void UpdateAxes()
        {
            if (!_isInit)
            {
                return;
            }
            UpdateYAxis(_leftScrollBar, true);
            UpdateYAxis(_rightScrollBar, false);
            int samplingTime = _viewScope != null && _viewScope.SamplingTime > 0 ? _viewScope.SamplingTime : 1;
            // X covers WAVE_NUM − 1 sampling steps. With an interval equal to the full range and a
            // start of 0, the X axis is never zoomed. For example, 1001 points at 2 ms would span
            // 0 to 2000.
            double xMax = (double)(SpeedWaveMeasure.WAVE_NUM - 1) * samplingTime;
            SetScrollRange(_xScrollBar, 0, xMax, xMax, 0);
            SpeedChart.Invalidate();
        }

        private void UpdateYAxis(AxisScrollBar bar, bool isLeft)
        {
            // The first checked row on this side sets the axis title and scale. With no checked
            // row, the OTHER scale is used and the bar is hidden.
            WaveViewSettingItem first = ChSetting.GetChDataList()
                .FirstOrDefault(item => (isLeft ? item.ViewCheckBox1 : item.ViewCheckBox2).IsChecked == true);
            WaveScaleSettingItem scale = ScaleSetting.GetWaveTypeSettingItem(first?.WaveTypeNo ?? WaveTypeKeyVal.OTHER);
            int zoom = scale.ScaleCmb.SelectedItem is int value ? value : 1;
            // The visible span is the ±MaxValue range divided by the zoom, centred on 0. For
            // example, MaxValue 3000 at x2 gives an interval of 3000, showing −1500 to 1500 within
            // a scroll range of −3000 to 3000.
            double interval = 2 * scale.MaxValue / zoom;
            bar.Axis.Title = first?.Title ?? string.Empty;
            bar.Visibility = first == null ? Visibility.Hidden : Visibility.Visible;
            SetScrollRange(bar, -scale.MaxValue, scale.MaxValue, interval, -interval / 2);
        }

        private static void SetScrollRange(AxisScrollBar bar, double min, double max, double interval, double start)
        {
            // Range, position and axis window are set together, so the axis shows start to start +
            // interval, matching the scroll bar.
            bar.ScrollInterval = interval;
            bar.UpdateInitMinMax(min, max);
            bar.Value = start;
            bar.Axis.Min = start;
            bar.Axis.Max = start + interval;
        }
        #endregion
    }
}
