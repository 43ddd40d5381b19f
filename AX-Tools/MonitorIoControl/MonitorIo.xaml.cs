/*
 * Polls the driver's I/O monitor through a Control helper on a 500 ms dispatcher timer and draws
 * the collected signals as a step-waveform time chart on a canvas. Starting runs PreCheck, reads
 * the signal-name switch parameters, starts the monitor and then the timer. Each tick collects new
 * samples, marks the data unsaved, redraws unless a file update is in progress, and stops the
 * monitor on a communication error or a closed connection. The host reads and replaces the chart
 * data, the parameters and the unsaved flag through the public getters and setters. The signals
 * drawn are the user's IoNameSelect choice, or the dialog's initial selection when no choice
 * matches the data's driver kind.
 */
using MonitorIoControl.Dialogs;
using ResourceManager;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using ValrivelCommLibrary;

namespace MonitorIoControl
{
    /// <summary>
    /// I/Oモニタ: ドライバの I/O モニタで入出力信号を取得し、選択した信号をタイムチャートで表示する
    /// </summary>
    public partial class MonitorIo : UserControl
    {
        /// <summary>
        /// Layout in device-independent units: the left column for signal names, the height of each
        /// signal row and the height of the bottom axis strip. AxisDivision 5 gives six tick lines,
        /// counting both ends.
        /// </summary>
        private static readonly double NameWidth = 220;
        private static readonly double RowHeight = 26;
        private static readonly double AxisHeight = 24;
        private static readonly int AxisDivision = 5;

        private readonly string AppName = string.Empty;

        private readonly ResourceManager.ResourceManager _resource;
        private readonly ValrivelComm _valrivel;
        private readonly DriverInfo _driverInfo;
        private readonly Control _control;

        /// <summary>
        /// A DispatcherTimer raises Tick on the UI thread, so IoTimerTick can touch controls and
        /// _control directly. The interval is set in the constructor.
        /// </summary>
        private readonly DispatcherTimer _IoTimer = new DispatcherTimer();
        private readonly TimeSpan _IoTimeSpan = TimeSpan.FromMilliseconds(500);

        /// <summary>
        /// True from a successful Start until MonitorStop. Both the tick handler and MonitorStop
        /// check it, so a late tick or a second stop does nothing.
        /// </summary>
        private bool _StartFlg;
        // モニタで新しいデータを取得した（未保存）
        private bool _isChange;
        // 更新（ファイル読込）終了フラグ: false の間はモニタ中の周期描画を行わない
        private bool _updateFinFlg = true;
        // 信号名切替パラメータ（36,52,53,54,56,57,58）
        private short[] _ioParam;
        // 表示する信号の選択（未選択なら IoNameSelect の初期選択）
        private IoNameSelectInfo _selectInfo;
        // 未選択時の表示信号（IoNameSelect の初期選択と信号名）と、それを作ったドライバ種別・信号名切替パラメータ
        private IoNameSelectInfo _defaultInfo;
        /// <summary>
        /// Cache keys for _defaultInfo. GetViewSignals rebuilds it when the driver type changes or
        /// _ioParam is a different array.
        /// </summary>
        private string _defaultType;
        private short[] _defaultParam;

        private MonitorIo()
        {
            // The public constructor chains here, so the XAML controls exist before their texts
            // are set.
            InitializeComponent();
        }

        public MonitorIo(ResourceManager.ResourceManager resource, DriverInfo driverInfo) : this()
        {
            _resource = resource;
            _driverInfo = driverInfo;
            _valrivel = _resource.ValrivelComm;
            AppName = _resource.getLanguage("RES_ID_APPNAME");
            // Control issues the monitor commands and holds the ScopeData that is drawn.
            _control = new Control(_valrivel, _driverInfo);

            StartBtnTbk.Text = _resource.getLanguage("RES_ID_IO_MONITOR_LABEL");
            StopBtnTbk.Text = _resource.getLanguage("RES_ID_IO_MONITOR_STOP_BTN");
            SelectBtnTbk.Text = _resource.getLanguage("RES_ID_IO_SELECT_BTN");
            MonitorStatus.Text = _resource.getLanguage("RES_ID_IO_MONITOR_STOP");
            StartTimeLbl.Text = _resource.getLanguage("RES_ID_IO_TIME_START");
            StopTimeLbl.Text = _resource.getLanguage("RES_ID_IO_TIME_STOP");
            SerialNoLbl.Text = _resource.getLanguage("RES_ID_IO_SERIAL_NO");
            StopBtn.IsEnabled = false;

            _IoTimer.Interval = _IoTimeSpan;
            _IoTimer.Tick += IoTimerTick;
        }

        public bool IsStart()
        {
            return _StartFlg;
        }

        private async void StartBtn_Click(object sender, RoutedEventArgs e)
        {
            // PreCheck shows its own message when it fails, so this method shows nothing more.
            if (!await PreCheck())
            {
                return;
            }

            // モニタ中はコマンドを送れないので、信号名切替パラメータは開始前に読む
            _ioParam = _control.ReadIoParam();

            // On failure _StartFlg stays false and the buttons are unchanged, so the user can
            // retry. _ioParam keeps the values just read.
            var result = _control.Start();
            if (result.Result != CONNECT_RESULT.SUCCESS)
            {
                MessageBox.Show(Application.Current.MainWindow, _resource.getLanguage("RES_ID_CONNECT_ABNORMAL"),
                    AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            _StartFlg = true;
            MonitorStatus.Text = _resource.getLanguage("RES_ID_IO_MONITORING");
            StartBtn.IsEnabled = false;
            StopBtn.IsEnabled = true;
            // Refreshes the time and serial labels and the chart from _control.Data before the
            // first tick arrives 500 ms later.
            ViewChart();
            _IoTimer.Start();
        }

        private void IoTimerTick(object sender, EventArgs e)
        {
            if (!_StartFlg)
            {
                return;
            }

            // Only a positive result marks the data unsaved and redraws. While _updateFinFlg is
            // false, samples are still collected but not drawn.
            if (_control.Collect() > 0)
            {
                _isChange = true;
                if (_updateFinFlg)
                {
                    DrawChart();
                }
            }

            // Checked after collecting, so samples already received are kept. MonitorStop runs
            // before the modal box, so the timer is already stopped while the box is open.
            if (_control.IsComErr || !_valrivel.IsOpen())
            {
                MonitorStop();
                MessageBox.Show(Application.Current.MainWindow, _resource.getLanguage("RES_ID_CONNECT_ABNORMAL"),
                    AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void StopBtn_Click(object sender, RoutedEventArgs e)
        {
            MonitorStop();
        }

        public void MonitorStop()
        {
            // Returns early when not monitoring, so the host can call this at any time.
            if (!_StartFlg)
            {
                return;
            }
            _StartFlg = false;
            _IoTimer.Stop();

            _control.Stop();
            // Any collected sample leaves the data marked unsaved after a stop.
            if (_control.Data.TimeData.Count > 0)
            {
                _isChange = true;
            }

            MonitorStatus.Text = _resource.getLanguage("RES_ID_IO_MONITOR_STOP");
            StartBtn.IsEnabled = true;
            StopBtn.IsEnabled = false;
            ViewChart();
        }

        /// <summary>
        /// While this is false, ticks keep collecting samples but skip DrawChart.
        /// </summary>
        public void SetUpdateFinFlg(bool flg)
        {
            _updateFinFlg = flg;
        }

        public bool GetIsChange()
        {
            return _isChange;
        }

        public void ResetIsChange()
        {
            _isChange = false;
        }

        public void SetChartData(ScopeData data)
        {
            // A null argument becomes an empty ScopeData, so the drawing code can read its lists
            // and strings without null checks.
            _control.Data = data ?? new ScopeData();
        }

        public ScopeData GetChartData()
        {
            return _control.Data;
        }

        public void SetIOParam(short[] param)
        {
            _ioParam = param;
        }

        public short[] GetIOParam()
        {
            // If no parameters were read or set, this returns a zero-filled array of length
            // Control.IoParamNo.Length rather than null.
            return _ioParam ?? new short[Control.IoParamNo.Length];
        }

        /// <summary>
        /// 時刻・シリアルとチャートを表示する
        /// </summary>
        public void ViewChart()
        {
            var data = _control.Data;
            StartTimeTbk.Text = data.StartTime ?? string.Empty;
            StopTimeTbk.Text = data.EndTime ?? string.Empty;
            SerialNoTbk.Text = data.SerialNo ?? string.Empty;
            DrawChart();
        }

        private void SelectBtn_Click(object sender, RoutedEventArgs e)
        {
            // Uses the driver type stored in the data, so data loaded from another driver kind
            // opens the dialog for that kind.
            string dType = ChartDriverType();
            bool isAxd = DriverTypeManager.IsAXDDriver(dType);
            var labelParam = _ioParam != null ? Control.ToLabelParam(_ioParam) : null;

            IoNameSelect dlg;
            // A previous choice is reused only if it was made for the same AXD or non-AXD kind.
            // Otherwise the dialog starts from its own initial selection.
            if (_selectInfo != null && _selectInfo.IsAxd == isAxd)
            {
                dlg = new IoNameSelect(dType, _resource, labelParam, _selectInfo);
            }
            else
            {
                dlg = new IoNameSelect(dType, _resource, labelParam);
            }
            dlg.Owner = Application.Current.MainWindow;
            // Cancelling leaves _selectInfo and the chart unchanged.
            if (dlg.ShowDialog() != true)
            {
                return;
            }
            _selectInfo = dlg.GetIoNameSelectInfo();
            DrawChart();
        }

        private void ChartScroll_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The plot width follows the viewport, so every resize redraws the whole canvas.
            DrawChart();
        }

        // 表示データのドライバ種別（ファイルに無ければこのタブのドライバ）
        private string ChartDriverType()
        {
            string dType = _control.Data.DriverType;
            return string.IsNullOrEmpty(dType) ? _driverInfo.DriverType : dType;
        }

        // 表示する信号: 選択済みならその信号、未選択なら IoNameSelect の初期選択
        // （信号名はダイアログと同じく、パラメータ 36,52～58 で切り替わる）
        private List<Signal> GetViewSignals(bool isAxd)
        {
            if (_selectInfo != null && _selectInfo.IsAxd == isAxd)
            {
                return new List<Signal>(_selectInfo.SelectSignal);
            }
            string dType = ChartDriverType();
            // The dialog is created without being shown, only to read its initial selection. The
            // result is cached and rebuilt when the driver type changes or when _ioParam refers to
            // a different array. The check compares references, so a newly read array with equal
            // values also causes a rebuild.
            if (_defaultInfo == null || _defaultType != dType || _defaultParam != _ioParam)
            {
                var dlg = new IoNameSelect(dType, _resource, _ioParam != null ? Control.ToLabelParam(_ioParam) : null);
                _defaultInfo = dlg.GetIoNameSelectInfo();
                _defaultType = dType;
                _defaultParam = _ioParam;
                dlg.Close();
            }
            return new List<Signal>(_defaultInfo.SelectSignal);
        }

        // 信号ごとに 1 行、ON を上・OFF を下にした階段波形で描く
        private void DrawChart()
        {
            ChartCanvas.Children.Clear();

            var data = _control.Data;
            bool isAxd = DriverTypeManager.IsAXDDriver(ChartDriverType());
            // With no selection, the chart uses the normal axis. IsNomal picks sample numbers
            // (true) or elapsed ms (false), as the axis label below shows.
            bool isNomal = _selectInfo == null || _selectInfo.IsNomal;
            var signals = GetViewSignals(isAxd);
            int count = Control.GetCount(data, isAxd);

            // ViewportWidth is 0 before layout, so ActualWidth is used then. The width is at least
            // NameWidth + 200 = 420, which leaves a plot width of at least 200 after the name
            // column and the 20-unit right margin.
            double viewWidth = ChartScroll.ViewportWidth > 0 ? ChartScroll.ViewportWidth : ChartScroll.ActualWidth;
            double width = Math.Max(viewWidth, NameWidth + 200);
            double plotWidth = width - NameWidth - 20;
            double axisTop = signals.Count * RowHeight;
            ChartCanvas.Width = width;
            ChartCanvas.Height = axisTop + AxisHeight;

            // xMax is the x of the last sample, but at least 1, so scale never divides by zero.
            // For example, a last x of 100 with plotWidth 500 gives a scale of 5 units per x.
            double xMax = count > 0 ? Math.Max(Control.GetX(data, count - 1, isNomal), 1) : 1;
            double scale = plotWidth / xMax;

            for (int row = 0; row < signals.Count; row++)
            {
                double top = row * RowHeight;
                var name = new TextBlock
                {
                    Text = signals[row].Name,
                    ToolTip = signals[row].Name,
                    Width = NameWidth - 10,
                    TextTrimming = TextTrimming.CharacterEllipsis,
                };
                Canvas.SetLeft(name, 5);
                Canvas.SetTop(name, top + 5);
                ChartCanvas.Children.Add(name);
                ChartCanvas.Children.Add(new Line
                {
                    X1 = 0, X2 = width, Y1 = top + RowHeight, Y2 = top + RowHeight,
                    Stroke = Brushes.LightGray, StrokeThickness = 1,
                });

                // With no samples, only the names and row separators are drawn.
                if (count == 0)
                {
                    continue;
                }
                double yOn = top + 5;
                double yOff = top + RowHeight - 5;
                // Starts at the OFF level, so the first edge adds a single point with no vertical
                // step before it.
                double y = yOff;
                var wave = new Polyline { Stroke = Brushes.Blue, StrokeThickness = 1.5 };
                foreach (var (x, on) in Control.GetEdges(data, isAxd, signals[row].Id, isNomal))
                {
                    double px = NameWidth + x * scale;
                    // Before the new level, a point at the same x with the old level is added, so
                    // each edge becomes a vertical step. For example, edges (0, off) and (10, on)
                    // at scale 2 give points (220, off), (240, off) and (240, on).
                    if (wave.Points.Count > 0)
                    {
                        wave.Points.Add(new Point(px, y));
                    }
                    y = on ? yOn : yOff;
                    wave.Points.Add(new Point(px, y));
                }
                // Extends the last level to the right end of the plot.
                wave.Points.Add(new Point(NameWidth + plotWidth, y));
                ChartCanvas.Children.Add(wave);
            }

            // 横軸（通常表示: サンプル番号、実時間表示: 経過時間[ms]）
            var axisName = new TextBlock { Text = _resource.getLanguage(isNomal ? "RES_ID_IO_AXIS_SAMPLE" : "RES_ID_IO_AXIS_TIME") };
            Canvas.SetLeft(axisName, 5);
            Canvas.SetTop(axisName, axisTop + 4);
            ChartCanvas.Children.Add(axisName);
            // Six dashed verticals at i/5 of the plot width. The labels are xMax·i/5 rounded, so
            // xMax 100 gives 0, 20, 40, 60, 80 and 100.
            for (int i = 0; i <= AxisDivision; i++)
            {
                double px = NameWidth + plotWidth * i / AxisDivision;
                ChartCanvas.Children.Add(new Line
                {
                    X1 = px, X2 = px, Y1 = 0, Y2 = axisTop,
                    Stroke = Brushes.LightGray, StrokeThickness = 1, StrokeDashArray = new DoubleCollection { 2, 2 },
                });
                var label = new TextBlock { Text = (xMax * i / AxisDivision).ToString("0", CultureInfo.CurrentCulture) };
                Canvas.SetLeft(label, px - 10);
                Canvas.SetTop(label, axisTop + 4);
                ChartCanvas.Children.Add(label);
            }
        }

        private async Task<bool> PreCheck()
        {
            // Returns false after showing a not-connected message, or when the async driver-type
            // check returns false. Only a true result lets StartBtn_Click continue.
            if (_valrivel.IsOpen() == false)
            {
                MessageBox.Show(Application.Current.MainWindow, _resource.getLanguage("RES_ID_NOT_CONNECT_MESSAGE"),
                    AppName, MessageBoxButton.OK, MessageBoxImage.None);
                return false;
            }
            if (await DriverTypeManager.ChkDriverTypeAsync(_resource.ConnectDriverType, _driverInfo.DriverType,
                _resource, "RES_ID_DRIVER_TYPE_WARNING") == false)
            {
                return false;
            }
            return true;
        }
    }
}
