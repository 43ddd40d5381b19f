/*
 * Main window. It builds the ribbon buttons in code, holds one DockTabItem per driver session, and
 * drives the side operation panel. Sessions come from the new-session dialog or from opening a
 * file; the tab stored in _onlineTab is the one that talks to the connected driver. A one-second
 * timer refreshes DriverStatusClass for that tab on a worker thread while no monitor, measurement
 * or ProgressBarWindow uses the link. Most buttons call ChangeView, which selects a ribbon page
 * and switches the active tab's control, or forward to the active tab's read, write, compare and
 * clear methods. Closing a tab or the window refuses during measurements, asks about unsaved
 * edits, stops monitors and disconnects.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Win32;
using Operation1Library;
using ResourceManager;
using ValrivelCommLibrary;

namespace AX_Tools.Views
{
    /// <summary>
    /// メイン画面：リボン(0:ホーム 1:設定 2:調整 3:編集 4:運転)、ドライバ毎のタブ(DockTabItem)、サイドパネル(運転・調整・ターミナル)
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Ribbon page indices, passed to DockTabItem.ChangeControl along with the view names used
        /// by ChangeView.
        /// </summary>
        public const int RIB_HOME = 0;
        public const int RIB_SETTING = 1;
        public const int RIB_ADJUST = 2;
        public const int RIB_EDIT = 3;
        public const int RIB_OPERATION = 4;

        /// <summary>
        /// Placeholder entry that UpdatePortList always puts before the real COM port names.
        /// </summary>
        private const string DEFAULT_PORT = "-";
        private const string OPEN_FILTER = "AX-Tools (*.axa;*.axar;*.axw;*.axs;*.axf;*.axi)|*.axa;*.axar;*.axw;*.axs;*.axf;*.axi|NC (*.txt)|*.txt";
        private const string SAVE_FILTER = "AX-Tools (*.axa;*.axw;*.axs;*.axf;*.axi;*.axr)|*.axa;*.axw;*.axs;*.axf;*.axi;*.axr|NC (*.txt)|*.txt|CSV (*.csv)|*.csv";
        /// <summary>
        /// The AXD filter offers fewer formats; SaveFile picks between the two by the tab's driver
        /// type.
        /// </summary>
        private const string SAVE_FILTER_AXD = "AX-Tools (*.axar;*.axf;*.axr)|*.axar;*.axf;*.axr|NC (*.txt)|*.txt|CSV (*.csv)|*.csv";

        private readonly string _commandLineArg;
        private readonly ResourceManager.ResourceManager _resource = App.Resource;
        private readonly string AppName = App.Resource.getLanguage("RES_ID_APPNAME");
        private readonly OpertionTabControl _operationPanel;
        private readonly ComboBox _portList = new ComboBox();
        /// <summary>
        /// Drives Timer_Tick once a second. Started when an online session is created; stopped on
        /// disconnect, on closing the online tab and on window close.
        /// </summary>
        private readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        /// <summary>
        /// Set while a status update is awaited, so a tick that arrives meanwhile returns instead
        /// of starting a second update.
        /// </summary>
        private bool _isUpdating;

        /// <summary>オンラインで作ったタブ(ドライバと通信するタブ)</summary>
        private DockTabItem _onlineTab;

        public MainWindow(string commandLineArg)
        {
            InitializeComponent();
            this._commandLineArg = commandLineArg;

            this.Title = AppName;
            this.ribHome.Header = _resource.getLanguage("RES_ID_RIBBON_HOME");
            this.ribSetting.Header = _resource.getLanguage("RES_ID_RIBBON_SETTING");
            this.ribAdjust.Header = _resource.getLanguage("RES_ID_RIBBON_ADJUST");
            this.ribEdit.Header = _resource.getLanguage("RES_ID_RIBBON_EDIT");
            this.ribOperation.Header = _resource.getLanguage("RES_ID_RIBBON_OPERATION");

            // ホーム
            AddButton(ribbonHome, "RES_ID_RIBBON_NEW", NewSession);
            AddButton(ribbonHome, "RES_ID_RIBBON_OPEN", () => OpenFile());
            AddButton(ribbonHome, "RES_ID_RIBBON_SAVE", SaveFile);
            AddButton(ribbonHome, "RES_ID_RIBBON_CLOSE", () => CloseTab(ActiveTab));
            AddButton(ribbonHome, "RES_ID_RIBBON_HOME_VIEW", () => ChangeView(RIB_HOME, "home"));
            AddButton(ribbonHome, "RES_ID_RIBBON_LANGUAGE", () => ChangeView(RIB_HOME, "language"));
            AddButton(ribbonHome, "RES_ID_RIBBON_DRIVER_INFO", () => ChangeView(RIB_HOME, "ValrivelInfo"));
            // 設定
            AddButton(ribbonSetting, "RES_ID_RIBBON_COM_SETTING", () => ChangeView(RIB_SETTING, "setting"));
            AddButton(ribbonSetting, "RES_ID_RIBBON_NETWORK_STATUS", () => ChangeView(RIB_SETTING, "networkStatus"));
            // Each fieldbus dialog gets CheckNetwork as its check callback. ShowNetworkDialog
            // itself only checks that the port is open.
            AddButton(ribbonSetting, "RES_ID_CCLINK", () => ShowNetworkDialog(new Dialogs.NCCLinkWindow { CheckNetworkMethod = CheckNetwork }));
            AddButton(ribbonSetting, "RES_ID_DEVICENET", () => ShowNetworkDialog(new Dialogs.NDeviceNetWindow { CheckNetworkMethod = CheckNetwork }));
            AddButton(ribbonSetting, "RES_ID_ETHERCAT", () => ShowNetworkDialog(new Dialogs.NEtherCATWindow { CheckNetworkMethod = CheckNetwork }));
            // 調整
            AddButton(ribbonAdjust, "RES_ID_RIBBON_AI_GAIN", StartAIGain);
            AddButton(ribbonAdjust, "RES_ID_RIBBON_SCORE_TABLE", ShowScoreTable);
            AddButton(ribbonAdjust, "RES_ID_RIBBON_AI_FILTER", StartAIFilter);
            AddButton(ribbonAdjust, "RES_ID_RIBBON_FILTER_MANUAL", () => ChangeView(RIB_ADJUST, "filterManual"));
            AddButton(ribbonAdjust, "RES_ID_RIBBON_FFT", () => ChangeView(RIB_ADJUST, "monitorFFT"));
            AddButton(ribbonAdjust, "RES_ID_RIBBON_TUNING_SHOW", () => ChangeView(RIB_ADJUST, "axTuningShow"));
            AddButton(ribbonAdjust, "RES_ID_RIBBON_RCHK", () => ChangeView(RIB_ADJUST, "monitorRchk"));
            AddButton(ribbonAdjust, "RES_ID_RIBBON_ORIGIN_OFFSET", () => ChangeView(RIB_ADJUST, "originOffset"));
            // 編集
            AddButton(ribbonEdit, "RES_ID_RIBBON_PROGRAM", () => ChangeView(RIB_EDIT, "visualProgram"));
            AddButton(ribbonEdit, "RES_ID_RIBBON_PARAM", () => ChangeView(RIB_EDIT, "param"));
            AddButton(ribbonEdit, "RES_ID_RIBBON_POINT_TABLE", () => ChangeView(RIB_EDIT, "pointTable"));
            AddButton(ribbonEdit, "RES_ID_RIBBON_TYPE_CHANGE", () => ChangeView(RIB_EDIT, "typeChange"));
            AddButton(ribbonEdit, "RES_ID_RIBBON_READ_ALL", () => ActiveTab?.ReadAllData());
            // Read Param is the one button whose tab method is awaited; the other read, write and
            // clear buttons call their methods directly.
            AddButton(ribbonEdit, "RES_ID_RIBBON_READ_PARAM", async () => { if (ActiveTab != null) await ActiveTab.ReadParam(); });
            AddButton(ribbonEdit, "RES_ID_RIBBON_READ_PROGRAM", () => ActiveTab?.ReadProgram());
            AddButton(ribbonEdit, "RES_ID_RIBBON_READ_POINT", () => ActiveTab?.ReadPointTable());
            AddButton(ribbonEdit, "RES_ID_RIBBON_WRITE_ALL", () => ActiveTab?.WriteAllData());
            AddButton(ribbonEdit, "RES_ID_RIBBON_WRITE_PARAM", () => ActiveTab?.WriteParam());
            AddButton(ribbonEdit, "RES_ID_RIBBON_WRITE_PROGRAM", () => ActiveTab?.WriteProgram());
            AddButton(ribbonEdit, "RES_ID_RIBBON_WRITE_POINT", () => ActiveTab?.WritePointTable());
            AddButton(ribbonEdit, "RES_ID_RIBBON_COMPARE_ALL", () => Compare("compareAll", tab => tab.CompareAllData()));
            AddButton(ribbonEdit, "RES_ID_RIBBON_COMPARE_PARAM", () => Compare("compareParam", tab => tab.CompareParam()));
            AddButton(ribbonEdit, "RES_ID_RIBBON_COMPARE_PROGRAM", () => Compare("compareProgram", tab => tab.CompareProgram()));
            AddButton(ribbonEdit, "RES_ID_RIBBON_COMPARE_POINT", () => Compare("comparePoint", tab => tab.ComparePointTable()));
            // Clear All calls the three clears in order: parameters, programs, point table.
            AddButton(ribbonEdit, "RES_ID_RIBBON_CLEAR_ALL", () => { ActiveTab?.CrearParam(); ActiveTab?.CrearProgram(); ActiveTab?.CrearPointTable(); });
            AddButton(ribbonEdit, "RES_ID_RIBBON_CLEAR_PARAM", () => ActiveTab?.CrearParam());
            AddButton(ribbonEdit, "RES_ID_RIBBON_CLEAR_PROGRAM", () => ActiveTab?.CrearProgram());
            AddButton(ribbonEdit, "RES_ID_RIBBON_CLEAR_POINT", () => ActiveTab?.CrearPointTable());
            // 運転
            AddButton(ribbonOperation, "RES_ID_RIBBON_SPEED", () => ChangeView(RIB_OPERATION, "monitorSpeed"));
            AddButton(ribbonOperation, "RES_ID_RIBBON_IO", () => ChangeView(RIB_OPERATION, "monitorIo"));
            AddButton(ribbonOperation, "RES_ID_RIBBON_SIGNAL_IO", () => ChangeView(RIB_OPERATION, "signalIo"));

            // サイドパネル(運転・調整・ターミナル)
            this._operationPanel = new OpertionTabControl(_resource, () => ChangeView(RIB_OPERATION, "monitorSpeed"), () => ActiveTab?.GetDriverInfo());
            this.sidePanel.Content = this._operationPanel;
            // A null driver type gives the panel's generic offline image until a tab exists.
            this._operationPanel.SetOffLineImage(null);

            // Fills the port list before the start-up new-session dialog reads it.
            UpdatePortList();
            this._timer.Tick += Timer_Tick;
            this.Loaded += MainWindow_Loaded;
            this.Closing += MainWindow_Closing;
        }

        /// <summary>選択中のタブ</summary>
        public DockTabItem ActiveTab => this.dockTabs?.SelectedItem as DockTabItem;

        /// <summary>サイドパネル</summary>
        public OpertionTabControl OperationPanel => this._operationPanel;

        private void AddButton(Panel panel, string key, Action action)
        {
            var button = new Button { Content = _resource.getLanguage(key), MinWidth = 72, Margin = new Thickness(2), Padding = new Thickness(6, 2, 6, 2) };
            // Buttons are appended to the panel in call order, so the order of AddButton calls
            // sets their order in each ribbon page.
            button.Click += (s, e) => action();
            panel.Children.Add(button);
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // A command-line path opens that file; otherwise the new-session dialog appears at
            // start-up.
            if (!string.IsNullOrEmpty(this._commandLineArg))
            {
                OpenFile(this._commandLineArg);
            }
            else
            {
                NewSession();
            }
        }

        #region リボン・画面切替
        /// <summary>
        /// リボンを選び、アクティブなタブの画面を切り替える(タブがなければ先に新規作成ダイアログを開く)
        /// </summary>
        public void ChangeView(int ribIndex, string name)
        {
            // When the index actually changes, Ribbon_SelectionChanged first switches the active
            // tab by page index alone. The named control is chosen by the ChangeControl call
            // below.
            this.ribbon.SelectedIndex = ribIndex;
            if (ActiveTab == null)
            {
                // If the dialog is cancelled there is still no tab, and the null-conditional call
                // below does nothing.
                NewSession();
            }
            ActiveTab?.ChangeControl(ribIndex, name);
        }

        private void Ribbon_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from nested selectors such as combo boxes, so only the
            // ribbon's own event is handled.
            if (e.Source == this.ribbon)
            {
                ActiveTab?.ChangeControl(this.ribbon.SelectedIndex);
            }
        }

        private void DockTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same filter as for the ribbon: bubbled events from selectors inside a tab's content
            // are ignored.
            if (e.Source != this.dockTabs)
            {
                return;
            }
            DockTabItem tab = ActiveTab;
            if (tab == null)
            {
                this._operationPanel.SetOffLineImage(null);
                return;
            }
            tab.ChangeControl(this.ribbon.SelectedIndex);
            // Every tab is expected to return driver info; no null check is made here.
            string driverType = tab.GetDriverInfo().DriverType;
            // The panel goes live only for the online tab, with the port open, a status object
            // present and no monitor using the link. Every other case shows the offline image for
            // the tab's driver type.
            if (tab == this._onlineTab && App.ValrivelComm.IsOpen() && _resource.DriverStatusClass != null && !IsMonitorWorking(tab))
            {
                // オンラインのタブ：ドライバの状態を表示して操作可能にする
                this._operationPanel.SetAdjustmentDriverType(driverType);
                this._operationPanel.UpdateInfo(_resource.DriverStatusClass);
                this._operationPanel.SetEnabled(true);
            }
            else
            {
                this._operationPanel.SetOffLineImage(driverType);
            }
            UpdateStatus();
        }
        #endregion

        #region 新規作成・接続
        /// <summary>
        /// 新規作成ダイアログ(オフライン/オンライン)からタブを作る
        /// </summary>
        private void NewSession()
        {
            // Passed to the dialog so it knows whether a port is already open.
            bool isOnline = App.ValrivelComm.IsOpen();
            // The dialog gets the port list, the index of the currently open port, the
            // communication object, and callbacks to open a file or refresh the ports.
            var dlg = new NewlyCreatedDialog.NewlyCreatedDialog(_resource, this._portList.Items, Models.OnlinePort.GetPortIndex(this._portList.Items, App.ValrivelComm), isOnline, App.ValrivelComm)
            {
                Owner = this,
                OpenFileMethod = () => OpenFile(),
                portUpdateMethod = UpdatePortList,
            };
            if (dlg.ShowDialog() != true)
            {
                return;
            }

            string header = dlg.SelectDriverType;
            if (dlg.OnlineIsChecked)
            {
                // For an online session the resource manager records the driver type, ROM version
                // and model. A new DriverStatusClass replaces any previous one for Timer_Tick to
                // update.
                _resource.ConnectDriverType = dlg.SelectDriverType;
                _resource.RomVer = dlg.RomVer;
                _resource.ModelName = dlg.ModelName;
                _resource.DriverStatusClass = new DriverStatusClass(App.ValrivelComm);
                // Online headers are prefixed with the port name, for example "COM3 : " followed
                // by the driver type.
                header = App.ValrivelComm.GetPortName() + " : " + header;
            }
            DockTabItem tab = AddTab(header, dlg.SelectDriverType);
            if (dlg.OnlineIsChecked)
            {
                // Replaces any earlier online tab. The earlier tab stays open but is no longer
                // polled.
                this._onlineTab = tab;
                this._operationPanel.SetEnabled(true);
                this._timer.Start();
            }
            UpdateStatus();
        }

        private DockTabItem AddTab(string header, string driverType)
        {
            var tab = new DockTabItem(header, driverType);
            this.dockTabs.Items.Add(tab);
            // When DockTabs_SelectionChanged runs for this selection, a new online tab is not yet
            // _onlineTab, because NewSession assigns it after AddTab returns. The panel therefore
            // gets the offline image first, and NewSession enables it afterwards.
            this.dockTabs.SelectedItem = tab;
            tab.ChangeControl(this.ribbon.SelectedIndex);
            return tab;
        }

        /// <summary>COMポート一覧("-"が先頭)を更新する</summary>
        private void UpdatePortList()
        {
            this._portList.Items.Clear();
            this._portList.Items.Add(DEFAULT_PORT);
            // The list is rebuilt from scratch each call, so ports that have disappeared drop out.
            foreach (string port in ValrivelComm.GetPortNames())
            {
                this._portList.Items.Add(port);
            }
        }

        /// <summary>
        /// フィールドバス登録前のチェック：接続中で、ドライバのI/F(パラメータ1020)が指定の方式であること
        /// </summary>
        private bool CheckNetwork(string ifCode, Window owner)
        {
            // Refuses while disconnected or while a monitor on the online tab uses the link. A
            // null online tab is allowed: IsMonitorWorking handles null.
            if (!App.ValrivelComm.IsOpen() || IsMonitorWorking(this._onlineTab))
            {
                MessageBox.Show(owner, _resource.getLanguage("RES_ID_NOT_CONNECT_MESSAGE"), AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            // Reads parameter 1020. The check passes only on a successful read whose value text
            // equals ifCode exactly.
            ValrivelCommResult result = App.ValrivelComm.L9_ParamDataOut(1020, true);
            if (result.Result != CONNECT_RESULT.SUCCESS || result.Value != ifCode)
            {
                MessageBox.Show(owner, _resource.getLanguage("RES_ID_NETWORK_UNMATCH_MESSAGE"), AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            return true;
        }

        private void ShowNetworkDialog(Window dialog)
        {
            // Only the connection is checked here. The interface match is left to the dialog's own
            // CheckNetworkMethod call.
            if (!App.ValrivelComm.IsOpen())
            {
                MessageBox.Show(this, _resource.getLanguage("RES_ID_NOT_CONNECT_MESSAGE"), AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            dialog.Owner = this;
            dialog.ShowDialog();
        }
        #endregion

        #region ファイル
        private bool OpenFile()
        {
            var dlg = new OpenFileDialog { Filter = OPEN_FILTER };
            // OpenFile(path) runs only if the user picks a file; cancelling returns false.
            return dlg.ShowDialog(this) == true && OpenFile(dlg.FileName);
        }

        /// <summary>
        /// ファイルを開き、読み込んだ内容を新しいタブに反映する
        /// </summary>
        public bool OpenFile(string path)
        {
            var fileAccess = new FileAccess();
            FileAccess.OpenFileResult result;
            try
            {
                // Any exception while reading is handled like a plain failure.
                result = fileAccess.OpenFile(path);
            }
            catch (Exception)
            {
                // Only FAIL_FILE_VER gets the version message. Every other failure, including
                // exceptions, gets the general open-error text.
                result = FileAccess.OpenFileResult.FAIL;
            }
            if (result != FileAccess.OpenFileResult.SUCCESS)
            {
                string key = result == FileAccess.OpenFileResult.FAIL_FILE_VER ? "RES_ID_FILE_OPEN_VER_ERR" : "RES_ID_FILE_OPEN_ERR";
                MessageBox.Show(this, _resource.getLanguage(key), AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            // The header is the bare file name. The driver type is the one FileAccess found in the
            // file.
            DockTabItem tab = AddTab(Path.GetFileName(path), fileAccess.DriverType);
            tab.FilePath = path;
            // The update-finished flag is false while the loaded parts are applied and set back to
            // true after the last SetFileData.
            tab.SetUpdateFinFlg(false);
            // Each part the file contained is applied in this fixed order. Parts absent from the
            // file are null and skipped.
            if (fileAccess.FileAxw != null) tab.SetFileData(fileAccess.FileAxw);
            if (fileAccess.FileAxs != null) tab.SetFileData(fileAccess.FileAxs);
            if (fileAccess.FileAxf != null) tab.SetFileData(fileAccess.FileAxf);
            if (fileAccess.FileAxi != null) tab.SetFileData(fileAccess.FileAxi);
            if (fileAccess.FileAxr != null) tab.SetFileData(fileAccess.FileAxr);
            if (fileAccess.FileABS != null) tab.SetFileData(fileAccess.FileABS);
            if (fileAccess.NCProgram != null) tab.SetFileData(fileAccess.NCProgram);
            tab.SetUpdateFinFlg(true);
            return true;
        }

        private void SaveFile()
        {
            DockTabItem tab = ActiveTab;
            if (tab == null)
            {
                return;
            }
            // AXD tabs get the reduced save filter.
            string filter = DriverTypeManager.IsAXDDriver(tab.GetDriverInfo().DriverType) ? SAVE_FILTER_AXD : SAVE_FILTER;
            // A tab that was never saved or opened has a null FilePath, which gives an empty
            // suggested name.
            var dlg = new SaveFileDialog { Filter = filter, FileName = Path.GetFileName(tab.FilePath ?? string.Empty) };
            if (dlg.ShowDialog(this) != true)
            {
                return;
            }
            // モニタ(速度・FFT)のテキスト保存は FileAccess が運転リボン(4)の画面として扱う
            int index = tab.GetTabControl() is MonitorSpeedControl.MonitorSpeedControl or MonitorFFTControl.MonitorFFT ? RIB_OPERATION : tab.selectRibbonIndex;
            if (new FileAccess().Save(tab, dlg.FileName, index))
            {
                tab.FilePath = dlg.FileName;
                // パラメータ・ポイントテーブルを持つ形式なら、それらは保存済み(プログラムは保存時に FileAccess が記録する)
                if (new[] { ".axa", ".axar", ".axw" }.Contains(Path.GetExtension(dlg.FileName)))
                {
                    // Other formats (.axs, .axf, .axi, .axr, .txt, .csv) leave the parameter and
                    // point-table change flags as they were.
                    tab.ResetChangePara();
                    tab.ResetChangePointTable();
                }
            }
            else
            {
                MessageBox.Show(this, _resource.getLanguage("RES_ID_FILE_SAVE_INFO_ERR"), AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        #endregion

        #region 調整・比較
        private async void StartAIGain()
        {
            // ChangeView runs first, so the new-session dialog appears when no tab exists. If that
            // dialog is cancelled, ActiveTab is null and the method ends.
            ChangeView(RIB_ADJUST, "aiGain");
            DockTabItem tab = ActiveTab;
            if (tab == null)
            {
                return;
            }
            if (await tab.CheckAIGain())
            {
                // The AI gain settings file sits in the same folder as the application settings
                // file.
                string settingFile = Path.Combine(Path.GetDirectoryName(Models.XMLSerializer.SettingsFilePath), "AIGainSettings.xml");
                tab.ShowAIGainDialog(settingFile);
            }
        }

        private void ShowScoreTable()
        {
            ChangeView(RIB_ADJUST, "scoreTableShow");
            ActiveTab?.ShowScoreTable();
        }

        private async void StartAIFilter()
        {
            ChangeView(RIB_ADJUST, "aiFilter");
            DockTabItem tab = ActiveTab;
            if (tab == null)
            {
                return;
            }
            await tab.CheckAIFilter();
        }

        private async void Compare(string name, Func<DockTabItem, Task<bool>> compare)
        {
            DockTabItem tab = ActiveTab;
            // The compare view is shown only when the tab's compare returns true. On false the
            // current view stays.
            if (tab != null && await compare(tab))
            {
                ChangeView(RIB_EDIT, name);
            }
        }
        #endregion

        #region 状態更新・終了
        /// <summary>
        /// モニタ・計測が通信を使っている間(サイドパネルを操作させず、フィールドバス登録のチェックも断る)
        /// </summary>
        private static bool IsMonitorWorking(DockTabItem tab)
        {
            // Adds R-check monitoring on top of IsPollStopMonitor. With a null tab only the
            // communication object's own I/O monitor flag counts.
            return IsPollStopMonitor(tab) || (tab != null && tab.IsRchkMonitorStart());
        }

        /// <summary>
        /// 定周期の状態取得を止めるモニタ・計測。R-check は止めない(移動と待ちの位置を DriverStatusClass から読む。SerialCom はコマンド毎にロックする)
        /// </summary>
        private static bool IsPollStopMonitor(DockTabItem tab)
        {
            // The communication object's I/O monitor flag is checked even when tab is null.
            return App.ValrivelComm.IsIoMonitorWork() || (tab != null && (tab.IsMonitorStart() || tab.IsSpeedIoStartAxd()
                || tab.IsSignalIoStart() || tab.NetworkStatusStart() || tab.IsAIGainStart()));
        }

        private async void Timer_Tick(object sender, EventArgs e)
        {
            // Only the online tab is polled, whichever tab is currently active.
            DockTabItem tab = this._onlineTab;
            if (this._isUpdating || tab == null || _resource.DriverStatusClass == null)
            {
                return;
            }
            bool isConnect = App.ValrivelComm.IsOpen();
            string driverType = tab.GetDriverInfo().DriverType;
            bool isMonitor = isConnect && IsMonitorWorking(tab);
            // The monitoring image is shown only when the online tab is the one on screen.
            if (isMonitor && ActiveTab == tab)
            {
                this._operationPanel.SetMoniteringImage(driverType);
            }
            // モニタ・計測や読込み・書込み(ProgressBarWindow)が通信を使っている間は止める
            if (isConnect && (IsPollStopMonitor(tab) || this.OwnedWindows.OfType<ProgressBarWindow>().Any()))
            {
                return;
            }
            // Set before the await, so a tick arriving during the update returns at once.
            this._isUpdating = true;
            DriverStatusClass status = _resource.DriverStatusClass;
            bool isAxd = DriverTypeManager.IsAXDDriver(driverType);
            // Driver-type groups are passed to UpdateDriverInfo as flags. "EX" anywhere in the
            // type name sets the fourth flag.
            bool isOldBrake = driverType == ResourceManager.ResourceManager.C_TYPE || driverType == ResourceManager.ResourceManager.H_TYPE
                || driverType == ResourceManager.ResourceManager.GH_TYPE || driverType == ResourceManager.ResourceManager.OLD_TYPE;
            bool isServoNew = driverType == ResourceManager.ResourceManager.TS_TYPE || driverType == ResourceManager.ResourceManager.TH_TYPE
                || driverType == ResourceManager.ResourceManager.MU_TYPE || driverType == ResourceManager.ResourceManager.XS_TYPE;
            // The status object was captured before the await, so the update and the panel refresh
            // below use the same instance even if NewSession replaces it meanwhile.
            await Task.Run(() => status.UpdateDriverInfo(isConnect, isOldBrake, isServoNew, driverType.Contains("EX"), isAxd));
            this._isUpdating = false;

            // Panel figures refresh only for the visible online tab, and not while a monitor uses
            // the link.
            if (ActiveTab == tab && !isMonitor)
            {
                this._operationPanel.UpdateTickInfo(status, driverType);
            }
            // A lost connection stops polling and shows the offline image, but the tab stays in
            // _onlineTab.
            if (!isConnect)
            {
                this._timer.Stop();
                this._operationPanel.SetOffLineImage(driverType);
            }
            UpdateStatus();
        }

        /// <summary>
        /// パラメータを書き込めた後(ChangeTabControl から)：オンラインのタブならサイドパネルの調整のゲイン値を読み直す
        /// </summary>
        public void UpdateAdjustment()
        {
            // Skipped while a monitor uses the link, and for any tab other than the online one.
            if (ActiveTab != null && ActiveTab == this._onlineTab && !IsMonitorWorking(ActiveTab))
            {
                this._operationPanel.UpdateAdjustment();
            }
        }

        /// <summary>ステータスバー：接続状態</summary>
        private void UpdateStatus()
        {
            // The resource text receives the port name as argument 0 and the connected driver type
            // as argument 1.
            string state = App.ValrivelComm.IsOpen() ? "RES_ID_STATUS_ONLINE" : "RES_ID_STATUS_OFFLINE";
            this.statusText.Text = string.Format(_resource.getLanguage(state), App.ValrivelComm.GetPortName(), _resource.ConnectDriverType);
        }

        /// <summary>
        /// タブを閉じる(動作中のモニタは止める。オンラインのタブなら切断する)
        /// </summary>
        private void CloseTab(DockTabItem tab)
        {
            // A running measurement blocks first, with its own message. Only after that is the
            // user asked about unsaved edits.
            if (tab == null || IsMeasuring(tab) || !ConfirmEditDataLost(tab))
            {
                return;
            }
            StopMonitors(tab);
            this.dockTabs.Items.Remove(tab);
            // Closing the online tab disconnects the driver and stops polling; closing any other
            // tab leaves the connection alone.
            if (tab == this._onlineTab)
            {
                this._onlineTab = null;
                this._timer.Stop();
                App.ValrivelComm.Discconnect();
                this._operationPanel.SetOffLineImage(null);
                UpdateStatus();
            }
        }

        /// <summary>
        /// 保存していない編集(パラメータ・ポイントテーブル・プログラム)があれば、失われてよいか確かめる
        /// </summary>
        private bool ConfirmEditDataLost(params DockTabItem[] tabs)
        {
            // With no unsaved edits in any given tab, or no tabs at all, no prompt appears.
            // Otherwise one prompt covers all tabs, and only OK allows losing the edits.
            if (!tabs.Any(tab => tab.GetIsSaveFlgPara() || tab.GetIsSaveFlgPointTable() || tab.GetIsSaveFlgProgram()))
            {
                return true;
            }
            return MessageBox.Show(this, _resource.getLanguage("RES_ID_EDIT_DATA_LOST_MESSAGE"), AppName, MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK;
        }

        /// <summary>
        /// 計測・調整の実行中は閉じられない(メッセージを出す)
        /// </summary>
        private bool IsMeasuring(DockTabItem tab)
        {
            if (tab.IsMonitorStart() || tab.IsSpeedIoStartAxd() || tab.IsRchkStartMove() || tab.IsAIGainStart())
            {
                MessageBox.Show(this, _resource.getLanguage("RES_ID_MONITOR_RUNNING_MESSAGE"), AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
                return true;
            }
            return false;
        }

        private static void StopMonitors(DockTabItem tab)
        {
            // The gain parameter window is closed for every tab. MonitorStop is called only when
            // one of the listed monitors is running.
            tab.CloseGainPrmWindow();
            if (tab.IsIoMonitorStart() || tab.IsSignalIoStart() || tab.NetworkStatusStart() || tab.IsRchkMonitorStart())
            {
                tab.MonitorStop();
            }
        }

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            foreach (object item in this.dockTabs.Items)
            {
                // Any tab still measuring cancels the whole close; IsMeasuring has already shown
                // its message.
                if (item is DockTabItem tab && IsMeasuring(tab))
                {
                    e.Cancel = true;
                    return;
                }
            }
            if (!ConfirmEditDataLost(this.dockTabs.Items.OfType<DockTabItem>().ToArray()))
            {
                e.Cancel = true;
                return;
            }
            // Polling stops before monitors are stopped and the link is closed.
            this._timer.Stop();
            foreach (object item in this.dockTabs.Items)
            {
                // The cast relies on every item in dockTabs being a DockTabItem, as AddTab adds
                // them.
                StopMonitors((DockTabItem)item);
            }
            // Runs on every accepted close, whether or not a session was online.
            App.ValrivelComm.Discconnect();
        }
        #endregion
    }
}
