/*
 * The adjustment tab hosts an AutoTuning view chosen by driver type and shows one gain value read
 * from the driver. SetOffLineImage returns the tab to its disabled offline state. UpdateTickInfo
 * runs on each timer tick and moves between offline and online from the driver status, reading the
 * gain once when the tab goes online. UpdateInfo resets the state and reads the gain again after
 * connection, driver type or parameter changes. _driverType and _isOnline carry the state between
 * these calls.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using ResourceManager;
using ValrivelCommLibrary;

namespace Operation1Library
{
    /// <summary>
    /// Adjustment.xaml の相互作用ロジック
    /// 調整タブ：オートチューニング（負荷推定・ゲイン変更）と、速度波形での試運転確認
    /// </summary>
    public partial class Adjustment : UserControl
    {
        /// <summary>
        /// リソース管理クラス
        /// </summary>
        private readonly ResourceManager.ResourceManager _resource;
        /// <summary>
        /// 速度波形モニタで試運転を確認する（メイン画面の処理）
        /// </summary>
        private readonly Action _testRunAxSpeed;
        /// <summary>
        /// アクティブなタブのドライバ情報を取得する（メイン画面の処理）
        /// </summary>
        private readonly Func<DriverInfo> _getDriverInfo;
        /// <summary>
        /// デフォルト値"-"
        /// </summary>
        private readonly string DEFAULT_STR;
        /// <summary>
        /// オートチューニング画面（表示種別はドライバ種別で決まる）
        /// </summary>
        private AutoTuning _autoTuning;
        /// <summary>
        /// 表示中のドライバ種別
        /// </summary>
        private string _driverType;
        /// <summary>
        /// オンライン表示中（ゲイン値を読み込み済み）
        /// </summary>
        private bool _isOnline;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="resource">リソース管理クラス</param>
        /// <param name="testRunAxSpeed">速度波形での試運転確認</param>
        /// <param name="getDriverInfo">アクティブなタブのドライバ情報の取得</param>
        public Adjustment(ResourceManager.ResourceManager resource, Action testRunAxSpeed, Func<DriverInfo> getDriverInfo)
        {
            InitializeComponent();
            _resource = resource;
            _testRunAxSpeed = testRunAxSpeed;
            _getDriverInfo = getDriverInfo;
            // DEFAULT_STR must be set before SetOffLineImage, because that method writes it into
            // the inertia box.
            DEFAULT_STR = _resource.getLanguage("RES_ID_OFFLINE_VALUE");
            SetOffLineImage(null);
        }

        /// <summary>
        /// 表示をオフライン時の状態にする（ドライバ種別に合わせてオートチューニングの表示を切り替える）
        /// </summary>
        /// <param name="driverType">アクティブなタブのドライバ種別</param>
        public void SetOffLineImage(string driverType)
        {
            _driverType = driverType;
            AutoTuning.ViewType viewType = GetViewType(driverType);
            // Switching between two driver types that share a view type keeps the existing control
            // and its values.
            if (_autoTuning == null || _autoTuning.SetViewType != viewType)
            {
                // AutoTuning は最初の表示時に表示種別を反映するため、種別が変わったら作り直す
                _autoTuning = new AutoTuning { SetViewType = viewType };
                AutoTuningArea.Content = _autoTuning;
            }
            // Only the inertia text is reset. ServoGainVal keeps the last value that was shown.
            _autoTuning.inertiaRom.Text = DEFAULT_STR;
            _isOnline = false;

            // 操作領域を無効化
            AdjustmentGrid.IsEnabled = false;
        }

        /// <summary>
        /// 定周期の更新（ドライバ状態は OpertionTabControl.Model に設定済み）
        /// </summary>
        /// <param name="driverType">アクティブなタブのドライバ種別</param>
        public void UpdateTickInfo(string driverType)
        {
            // A driver type change resets the tab to offline first. _isOnline becomes false, so
            // the next connected tick reads the gain again for the new type.
            if (driverType != _driverType)
            {
                SetOffLineImage(driverType);
            }

            DriverStatusClass driverStatus = OpertionTabControl.Model.GetDriverStatus();
            if (driverStatus == null || !driverStatus.IsConnect)
            {
                // The reset happens only on the online to offline change. Later disconnected ticks
                // do nothing.
                if (_isOnline)
                {
                    SetOffLineImage(driverType);
                }
                return;
            }

            AdjustmentGrid.IsEnabled = true;
            if (!_isOnline)
            {
                // オンラインになったときに一度だけゲイン値を読む
                _isOnline = true;
                UpdateGainValue();
            }
        }

        /// <summary>
        /// 表示データを更新（接続・ドライバ種別の変更後、パラメータの書き込み後）
        /// </summary>
        public void UpdateInfo()
        {
            string driverType = _getDriverInfo()?.DriverType;
            // A closed port resets the tab and stops. A changed type with an open port resets the
            // tab and then reads the gain straight away.
            if (driverType != _driverType || !_resource.ValrivelComm.IsOpen())
            {
                SetOffLineImage(driverType);
                if (!_resource.ValrivelComm.IsOpen())
                {
                    return;
                }
            }

            AdjustmentGrid.IsEnabled = true;
            _isOnline = true;
            UpdateGainValue();
        }

        /// <summary>
        /// ドライバからゲイン値を読み込んで表示する
        /// AXD：イナーシャ(PRM120)、その他：サーボゲイン(PRM83)
        /// </summary>
        public void UpdateGainValue()
        {
            ValrivelComm valrivel = _resource.ValrivelComm;
            // Reading is skipped while the port is closed or IsIoMonitorWork is true, and the
            // displayed values stay as they are.
            if (!valrivel.IsOpen() || valrivel.IsIoMonitorWork())
            {
                return;
            }

            // Uses the connected driver type from _resource, not _driverType.
            if (DriverTypeManager.IsAXDDriver(_resource.ConnectDriverType))
            {
                ValrivelCommResult inertia = valrivel.L9_ParamDataOut(OpertionTabModel.AXD_INERTIA_PARAM, false);
                // A failed read shows the default string. On success the raw value text is shown.
                _autoTuning.inertiaRom.Text = inertia.Result == CONNECT_RESULT.SUCCESS ? inertia.Value : DEFAULT_STR;
                return;
            }

            ValrivelCommResult servoGain = valrivel.L9_ParamDataOut(OpertionTabModel.SERVO_PARAM, false);
            // The gain is updated only when the read succeeds and the text parses. Otherwise the
            // previous value stays.
            if (servoGain.Result == CONNECT_RESULT.SUCCESS
                && double.TryParse(servoGain.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double gain))
            {
                _autoTuning.ServoGainVal.Value = gain;
            }
        }

        /// <summary>
        /// ドライバ種別からオートチューニングの表示種別を決める
        /// </summary>
        private static AutoTuning.ViewType GetViewType(string driverType)
        {
            // The AXD check comes first. MU gets its own view, and every other type gets Other.
            if (DriverTypeManager.IsAXDDriver(driverType))
            {
                return AutoTuning.ViewType.Axd;
            }
            if (driverType == ResourceManager.ResourceManager.MU_TYPE)
            {
                return AutoTuning.ViewType.Mu;
            }
            return AutoTuning.ViewType.Other;
        }

        /// <summary>
        /// 「速度波形で確認」ボタン押下時の動作
        /// </summary>
        private void TestRunAxSpeedBtn_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing if no delegate was given.
            _testRunAxSpeed?.Invoke();
        }
    }
}
