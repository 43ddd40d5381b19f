/*
 * A document tab that shows one driver's views. It owns a ChangeTabControl built from the driver
 * type and asks it for the control to show when a ribbon index and view name are chosen. It then
 * swaps that control into tabItem after committing any edits still open in the outgoing grid or
 * program view. Nearly every other member forwards reads, writes, comparisons, change and save
 * flags, monitor start and stop, file loading and view lookups to that same ChangeTabControl, so
 * the tab and its controller share one state. The few members with their own logic combine monitor
 * states differently for AXD and other drivers.
 */
using AiFilterControl;
using ResourceManager;
using ResourceManager.XML;
using System;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using AiGainControl.Models;
using PointTableControl;
using VisualProgramControl;

namespace AX_Tools.Views
{
    /// <summary>
    /// DockTabItem.xaml の相互作用ロジック
    /// </summary>
    public partial class DockTabItem
    {
        /// <summary>
        /// Single controller created in the constructor and never replaced; it supplies the views
        /// and holds the data, flags and monitors that the members below report or change.
        /// </summary>
        private readonly Models.ChangeTabControl _changeTabControl;
        /// <summary>
        /// Ribbon index of the view now shown; it stays 0 until the first ChangeControl call that
        /// finds a control, and it is not changed when the lookup returns null.
        /// </summary>
        private int _selectRibonIndex;
        private readonly string _selectDriverType;
        /// <summary>
        /// Localized application name, read from App.Resource once per instance when fields are
        /// initialized.
        /// </summary>
        private readonly string AppName = App.Resource.getLanguage("RES_ID_APPNAME");
        /// <summary>
        /// Held only by this tab and not passed to the controller; it is null until
        /// SetAIFilterClass is called.
        /// </summary>
        private AiFilter _aiFilterClass;

        public string FilePath { get; set; }
        public int selectRibbonIndex => this._selectRibonIndex;

        /// <summary>
        /// The driver type is fixed for the life of the tab, since the field is readonly and the
        /// controller that depends on it is built here; wkHName becomes the tab header text.
        /// </summary>
        public DockTabItem(string wkHName, string selectDriverType)
        {
            InitializeComponent();
            this._selectDriverType = selectDriverType;
            this._changeTabControl = new Models.ChangeTabControl(this._selectDriverType);
            this.tabItem.Header = wkHName;
        }

        #region タブコントロール変更
        /// <summary>
        /// Switches the tab's content to the control the controller resolves for this ribbon index
        /// and view name. The lookup comes first, so an unknown pair leaves the current view, its
        /// open edits and the stored ribbon index unchanged.
        /// </summary>
        public void ChangeControl(int ribIndex, string changeControlName)
        {
            // tabControlをAsisの情報から取得
            UserControl changeControl = this._changeTabControl.GetChangeControl(ribIndex, changeControlName);
            // FlexGridの保存終了
            if (changeControl == null)
            {
                return;
            }
            // Both finish calls inspect tabItem.Content, so they must run before the assignment
            // below; run afterwards, they would act on the new control and the outgoing grid or
            // program would keep its uncommitted edit.
            this.FlexGridEditFinish();
            this.ViewEditFinish();
            this.tabItem.Content = changeControl;
            // Recorded only after the swap succeeds, so selectRibbonIndex reflects the last view
            // actually shown.
            this._selectRibonIndex = ribIndex;
        }

        /// <summary>
        /// Same steps as the overload above, but the controller picks the control from the ribbon
        /// index alone.
        /// </summary>
        public void ChangeControl(int ribIndex)
        {
            // tabControlをAsisの情報から取得
            UserControl changeControl = this._changeTabControl.GetChangeControl(ribIndex);
            // FlexGridの保存終了
            if (changeControl == null)
            {
                return;
            }
            this.FlexGridEditFinish();
            this.ViewEditFinish();
            this.tabItem.Content = changeControl;
            this._selectRibonIndex = ribIndex;
        }

        /// <summary>
        /// Commits a cell edit still open in a point-table or parameter grid shown in this tab; for
        /// any other content, or none, it does nothing.
        /// </summary>
        public void FlexGridEditFinish()
        {
            if (this.tabItem.Content is null)
            {
                return;
            }
            // Only these two grid views have an edit to commit, and matching uses the content's
            // runtime type.
            if (this.tabItem.Content is PointTableControl.PointTableControl pointTableControl)
            {
                pointTableControl.GridFinishEditing();
            }
            else if (this.tabItem.Content is ParamControl.ParamControl paramControl)
            {
                paramControl.GridFinishEditing();
            }
        }

        /// <summary>
        /// Ends editing in the visual program view when it is the current content; other content is
        /// ignored.
        /// </summary>
        private void ViewEditFinish()
        {
            if (this.tabItem.Content is null)
            {
                return;
            }
            if (this.tabItem.Content is Program program)
            {
                program.FinishEditing();
            }
        }
        /// <summary>
        /// Returns null when there is no content or the content is not a UserControl.
        /// </summary>
        public UserControl GetTabControl()
        {
            return this.tabItem.Content as UserControl;
        }

        #endregion
        #region driveInfo
        /// <summary>
        /// ドライバ情報を取得
        /// </summary>
        /// <returns></returns>
        public DriverInfo GetDriverInfo()
        {
            return this._changeTabControl.GetDriverInfo();
        }
        #endregion
        #region Accesser
        /// <summary>
        /// 全てのデータを読み込み
        /// </summary>
        public void ReadAllData()
        {
            this._changeTabControl.ReadAllData();
        }
        /// <summary>
        /// 全てのデータを書き込み
        /// </summary>
        public void WriteAllData()
        {
            this._changeTabControl.WriteAllData();
        }
        /// <summary>
        /// Awaits the controller's read and passes its XmlParamInfo result through; the other read
        /// and write calls return no result.
        /// </summary>
        public async Task<XmlParamInfo> ReadParam()
        {
            return await _changeTabControl.ReadParam();
        }

        public void ReadProgram()
        {
            this._changeTabControl.ReadProgram();
        }

        public void ReadPointTable()
        {
            this._changeTabControl.ReadPointTable();
        }

        public void WriteParam()
        {
            this._changeTabControl.WriteParam();
        }
        public void WritePointTable()
        {
            this._changeTabControl.WritePointTable();
        }
        public void WriteProgram()
        {
            this._changeTabControl.WriteProgram();
        }
        #endregion
        #region 比較
        /// <summary>
        /// 全てのデータを比較 比較結果の戻り値を返します。
        /// </summary>
        public async Task<bool> CompareAllData()
        {
            // Passes through the controller's comparison result; the other three compare methods
            // do the same for one data kind each.
            return await this._changeTabControl.CompareAllData();
        }
        /// <summary>
        /// Paramの比較 比較結果の戻り値を返します。
        /// </summary>
        public async Task<bool> CompareParam()
        {
            return await this._changeTabControl.CompareParam();
        }
        /// <summary>
        /// プログラムの比較 比較結果の戻り値を返します。
        /// </summary>
        public async Task<bool> CompareProgram()
        {
            return await this._changeTabControl.CompareProgram();
        }
        /// <summary>
        /// ポイントテーブルの比較 比較結果の戻り値を返します。
        /// </summary>
        public async Task<bool> ComparePointTable()
        {
            return await this._changeTabControl.ComparePointTable();
        }
        #endregion
        #region Function
        /// <summary>
        /// パラメーターの変更状態を取得
        /// </summary>
        /// <returns></returns>
        public bool GetIsSaveFlgPara()
        {
            // The change and save flags below live in the controller and this tab keeps no copy,
            // so a Reset call here is seen by every later Get call on the same tab.
            return this._changeTabControl.GetIsSaveFlgPara();
        }
        /// <summary>
        /// パラメーターの更新フラグ状態を戻す
        /// </summary>
        public void ResetChangePara()
        {
            this._changeTabControl.ResetChangePara();
        }
        /// <summary>
        /// ポイントテーブルの変更状態を取得
        /// </summary>
        /// <returns></returns>
        public bool GetIsChangePointTable()
        {
            return this._changeTabControl.GetIsChangePointTable();
        }
        /// <summary>
        /// ポイントテーブルの保存状態を取得
        /// </summary>
        /// <returns></returns>
        public bool GetIsSaveFlgPointTable()
        {
            return this._changeTabControl.GetIsSaveFlgPointTable();
        }

        /// <summary>
        /// ポイントテーブルの更新フラグ状態を戻す
        /// </summary>
        public void ResetChangePointTable()
        {
            this._changeTabControl.ResetChangePointTable();
        }
        /// <summary>
        /// プログラムの変更状態を取得
        /// </summary>
        /// <returns></returns>
        public bool GetIsChangeProgram()
        {
            return this._changeTabControl.GetIsChangeProgram();
        }
        /// <summary>
        /// プログラムの保存状態を取得
        /// </summary>
        /// <returns></returns>
        public bool GetIsSaveFlgProgram()
        {
            return this._changeTabControl.GetIsSaveFlgProgram();
        }
        /// <summary>
        /// Flag read and reset for a driver-type change, held in the controller like the other
        /// flags.
        /// </summary>
        public bool GetIsChangeDriverTypeChange()
        {
            return this._changeTabControl.GetIsChangeDriverTypeChange();
        }

        public void ResetChangeDriverTypeChange()
        {
            this._changeTabControl.ResetChangeDriverTypeChange();
        }
        /// <summary>
        /// 速度モニタの変更状態を取得
        /// </summary>
        /// <returns></returns>
        public bool GetIsChangeSpeed()
        {
            return this._changeTabControl.GetIsChangeSpeed();
        }

        /// <summary>
        /// 速度モニタの更新フラグ状態を戻す
        /// </summary>
        public void ResetChangeSpeed()
        {
            this._changeTabControl.ResetChangeSpeed();
        }
        /// <summary>
        /// FFTモニタの変更状態を取得
        /// </summary>
        /// <returns></returns>
        public bool GetIsChangeFFT()
        {
            return this._changeTabControl.GetIsChangeFFT();
        }
        /// <summary>
        /// FFTモニタの更新フラグ状態を戻す
        /// </summary>
        public void ResetChangeFFT()
        {
            this._changeTabControl.ResetChangeFFT();
        }
        /// <summary>
        /// I/Oモニタの変更状態を取得
        /// </summary>
        /// <returns></returns>
        public bool GetIsChangeAxIO()
        {
            return this._changeTabControl.GetIsChangeAxIO();
        }
        /// <summary>
        /// I/Oモニタの更新フラグ状態を戻す
        /// </summary>
        public void ResetChangeAxIO()
        {
            this._changeTabControl.ResetChangeAxIO();
        }
        /// <summary>
        /// Axdドライバかどうか判定
        /// </summary>
        /// <returns></returns>
        private bool IsAxd()
        {
            // Looks the driver info up again on each call, so the answer follows the controller's
            // current driver type.
            return DriverTypeManager.IsAXDDriver(this.GetDriverInfo().DriverType);
        }
        /// <summary>
        /// モニター起動中かどうかを判定
        /// </summary>
        /// <returns></returns>
        public bool IsMonitorStart()
        {
            // True when FFT is running, when a manual trigger or a non-AXD speed monitor is
            // running, or when the I/O monitor runs on a non-AXD driver. For an AXD driver with
            // only the I/O monitor running, this is false and IsSpeedIoStartAxd reports it
            // instead.
            return this._changeTabControl.IsFftStart() || IsAxSpeedStopPanel() || (this._changeTabControl.IsIoMonitorStart() && !IsAxd());
        }
        /// <summary>
        /// 速度、IO、が起動中かどうかを判定
        /// </summary>
        /// <returns></returns>
        public bool IsSpeedIoStartAxd()
        {
            // Counterpart of IsMonitorStart for AXD drivers: true only when the driver is AXD and
            // the speed or I/O monitor is running. For example, a non-AXD driver with the speed
            // monitor running gives false here and true from IsMonitorStart.
            return (this._changeTabControl.IsSpeedStart() && IsAxd()) || (this._changeTabControl.IsIoMonitorStart() && IsAxd());
        }

        /// <summary>
        /// 更新後に終了しているかどうかのフラグをセットする
        /// </summary>
        /// <param name="flg"></param>
        public void SetUpdateFinFlg(bool flg)
        {
            this._changeTabControl.SetUpdateFinFlg(flg);
        }

        /// <summary>
        /// Helper for IsMonitorStart: a running manual trigger counts regardless of driver, while
        /// the speed monitor counts only for non-AXD drivers.
        /// </summary>
        private bool IsAxSpeedStopPanel()
        {
            // Checked first, so a manual trigger counts even when the driver is AXD.
            if (this._changeTabControl.IsStartManualTrigger())
            {
                return true;
            }
            if (this._changeTabControl.IsSpeedStart() && !IsAxd())
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// IOモニターが起動中かどうかを判定
        /// </summary>
        /// <returns></returns>
        public bool IsIoMonitorStart()
        {
            return this._changeTabControl.IsIoMonitorStart();
        }

        /// <summary>
        /// Returns the controller's Rchk monitor state, which is not part of IsMonitorStart or
        /// IsSpeedIoStartAxd.
        /// </summary>
        public bool IsRchkMonitorStart()
        {
            return this._changeTabControl.IsRchkMonitorStart();
        }
        /// <summary>
        /// 信号モニターが起動中かどうかを判定
        /// </summary>
        /// <returns></returns>
        public bool IsSignalIoStart()
        {
            return this._changeTabControl.IsSignalIoStart();
        }
        /// <summary>
        /// ネットワークSTATUSモニターが起動中かどうかを判定
        /// </summary>
        /// <returns></returns>
        public bool NetworkStatusStart()
        {
            return this._changeTabControl.NetworkStatusStart();
        }
    public bool IsRchkStartMove()
    {
        return this._changeTabControl.IsRchkStartMove();
    }
    /// <summary>
        /// ゲイン比較ウィンドウ削除イベント
    /// </summary>
    public void CloseGainPrmWindow()
        {
            this._changeTabControl.CloseGainPrmWindow();
        }
        /// <summary>
        /// モニタ停止
        /// </summary>
        public void MonitorStop() 
        {
            // Stops the I/O, signal, network status and Rchk monitors in that order; speed and FFT
            // monitors are not stopped here.
            this.IOMonitorStop();
            this.SignalIoStop();
            this.NetworkStatusStop();
            this.RchkMonitorStop();
        }
        /// <summary>
        /// i/oモニタ停止
        /// </summary>
        public void IOMonitorStop()
        {
            // Forwards to the controller's MonitorStop, which this class uses for the I/O monitor
            // alone.
            this._changeTabControl.MonitorStop();
        }
        /// <summary>
        /// 信号 モニタ停止
        /// </summary>
        public void SignalIoStop()
        {
            this._changeTabControl.SignalIoStop();
        }
        /// <summary>
        /// ネットワークモニタ停止
        /// </summary>
        public void NetworkStatusStop()
        {
            this._changeTabControl.NetworkStatusStop();
        }
        /// <summary>
        /// Rchkモニタ停止
        /// </summary>
        public void RchkMonitorStop()
        {
            this._changeTabControl.RchkMonitorStop();
        }
        #endregion
        #region ファイル読み込み時のデータセット
        /// <summary>
        /// One overload per file type; the compiler picks the overload from the argument type, and
        /// each one hands the file to the matching controller overload.
        /// </summary>
        public void SetFileData(FileInfos.FileAXW file)
        {
            this._changeTabControl.SetFileData(file);
        }
        public void SetFileData(FileInfos.FileAXS file)
        {
            this._changeTabControl.SetFileData(file);
        }
        public void SetFileData(FileInfos.FileAXF file)
        {
            this._changeTabControl.SetFileData(file);
        }
        public void SetFileData(FileInfos.FileAXI file)
        {
            this._changeTabControl.SetFileData(file);
        }
        public void SetFileData(FileInfos.FileAXR file)
        {
            this._changeTabControl.SetFileData(file);
        }
        public void SetFileData(FileInfos.FileVALRIVEL file)
        {
            this._changeTabControl.SetFileData(file);
        }
        public void SetFileData(FileInfos.NCProgram program)
        {
            this._changeTabControl.SetFileData(program);
        }
        #endregion

        #region コントロール変数取得
        /// <summary>
        /// プログラム取得
        /// </summary>
        /// <returns></returns>
        public Program? GetProgramView()
        {
            // The view getters come from the controller and may return null, as their nullable
            // return types allow.
            return this._changeTabControl.GetProgramView();
        }
        /// <summary>
        /// パラメーターのビュー取得
        /// </summary>
        /// <returns></returns>
        public ParamControl.ParamControl? GetParamView()
        {
            return this._changeTabControl.GetParamView();
        }
        /// <summary>
        /// ポイントテーブルのビュートデータ取得
        /// </summary>
        /// <returns></returns>
        public PointTableControl.PointTableControl? GetPointTableView()
        {
            return this._changeTabControl.GetPointTableView();
        }
        /// <summary>
        /// ゲインスコアテーブルデータ取得
        /// </summary>
        /// <returns></returns>
        public AIGainExecData GetScoreTableData()
        {
            // Returns AIGainExecData as a non-nullable type, unlike the view getters around it.
            return this._changeTabControl.GetScoreTableData();
        }
        /// <summary>
        /// 速度モニタの取得
        /// </summary>
        /// <returns></returns>
        public MonitorSpeedControl.MonitorSpeedControl? GetSpeedView()
        {
            return this._changeTabControl.GetSpeedView();
        }
        /// <summary>
        /// FTTモニタの取得
        /// </summary>
        /// <returns></returns>
        public MonitorFFTControl.MonitorFFT? GetFFTView()
        {
            return this._changeTabControl.GetFFTView();
        }
        /// <summary>
        /// IOモニタの取得
        /// </summary>
        public MonitorIoControl.MonitorIo? GetIOView()
        {
            return this._changeTabControl.GetIOView();
        }
        /// <summary>
        /// RS情報モニタの取得
        /// </summary>
        public AxRchkControl.AxRchkControl? GetRChkView()
        {
            return this._changeTabControl.GetRChkView();
        }
        /// <summary>
        /// Valrivel情報モニタの取得
        /// </summary>
        /// <returns></returns>
        public AXInfoControl.AxInfoControl? GetValrivelInfoView()
        {
            return this._changeTabControl.GetValrivelInfoView();
        }
        #endregion
        /// <summary>
        /// ビジュアル内のプログラム構文エラーチェック
        /// </summary>
        /// <returns>false エラーあり</returns>
        public bool CheckVisualProgram()
        {
            // The result comes straight from the controller; this tab adds no check of its own.
            return this._changeTabControl.CheckVisualProgram();
        }
        #region AIゲイン
        /// <summary>
        /// AIゲインタブが起動中かどうかを判定
        /// </summary>
        /// <returns></returns>
        public bool IsAIGainStart()
        {
            return this._changeTabControl.IsAIGainStart();
        }

        /// <summary>
        /// 学習ファイルの確認
        /// </summary>
        /// <returns></returns>
        public async Task<bool> CheckAIGain()
        {
            return await this._changeTabControl.CheckAIGain();
        }
        /// <summary>
        /// 学習ファイルダイアログ表示
        /// </summary>
        /// <param name="fileName"></param>
        public void ShowAIGainDialog(string fileName)
        {
            this._changeTabControl.ShowAIGainDialog(fileName);
        }
        /// <summary>
        /// スコアテーブル表示
        /// </summary>
        public void ShowScoreTable()
        {
            this._changeTabControl.ShowScoreTable();
        }
        /// <summary>
        /// スコアテーブルが表示されているかどうかを確認
        /// </summary>
        public bool IsShowScoreTable()
        {
            return this._changeTabControl.IsShowScoreTable();
        }
        /// <summary>
        /// ユーザー設定変更前学習状況確認画面を表示
        /// </summary>
        /// <returns></returns>
        public bool IsScoreTableShowWave()
        {
            return this._changeTabControl.IsScoreTableShowWave();
        }
        /// <summary>
        /// AIフィルタの確認
        /// </summary>
        /// <returns></returns>
        public async Task<bool> CheckAIFilter()
        {
            return await this._changeTabControl.CheckAIFilter();
        }
        /// <summary>
        /// AIフィルタークラスの取得
        /// </summary>
        /// <returns></returns>
        public AiFilter GetAIFilterClass()
        {
            // Returns whatever SetAIFilterClass stored last, or null if it was never called on
            // this tab.
            return this._aiFilterClass;
        }
        /// <summary>
        /// AIフィルタークラスの設定
        /// </summary>
        public void SetAIFilterClass(AiFilter aiFilterClass)
        {
            this._aiFilterClass = aiFilterClass;
        }
        #endregion
        /// <summary>
        /// 速度モニター画面のenableの設定
        /// </summary>
        /// <param name="isEnabled"></param>
        public void SetSpeedViewEnabled(bool isEnabled)
        {
            // The enabled state is applied by the controller, not by this tab.
            this._changeTabControl.SetSpeedViewEnabled(isEnabled);
        }
        /// <summary>
        /// パラメーター情報をクリアする
        /// </summary>
        public void CrearParam()
        {
            // The three Crear methods each clear one kind of data held by the controller
            // (parameters, program or point table); this tab's content and ribbon index are left
            // as they are.
            this._changeTabControl.CrearParam();
        }
        /// <summary>
        /// プログラム情報をクリアする
        /// </summary>
        public void CrearProgram()
        {
            this._changeTabControl.CrearProgram();
        }
        /// <summary>
        /// ポイントテーブル情報をクリアする
        /// </summary>
        public void CrearPointTable()
        {
            this._changeTabControl.CrearPointTable();
        }

    }
}
