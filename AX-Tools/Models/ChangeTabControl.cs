/*
 * Keeps one cached instance of each screen control for the ribbon display area and hands them out
 * by slot index or by name, creating each control the first time it is asked for. A list of five
 * slots, filled in the constructor, maps each ribbon index to a control and the name it was
 * resolved from, so InitEditView can rebuild every slot by name after dropping most cached views.
 * The read, write and compare routines share those same view fields. Each one runs ordered checks
 * against App's communication object, then runs the transfer in a modal ProgressBarWindow and
 * pushes the results into the parameter, program and point table views. The SetFileData overloads
 * copy saved file contents into the matching views. The small helpers report or stop running
 * monitors and read or reset each view's change and save flags.
 */
using ValrivelCommLibrary;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using static AX_Tools.Models.TypeConversion;
using static ResourceManager.DriverTypeManager;

namespace AX_Tools.Models
{
    /// <summary>
    /// Use instances from the WPF UI thread. Most paths create UserControls or show a MessageBox or
    /// ProgressBarWindow owned by Application.Current.MainWindow, and WPF only allows that on the
    /// dispatcher thread that owns those objects.
    /// </summary>
    class ChangeTabControl
    {
        /// <summary>
        /// Cached views stay null until a GetChangeControl case, a Get...View accessor, a read or
        /// compare routine or a SetFileData overload creates them. After that the same instance is
        /// reused, so its state survives tab switches. The status and flag helpers test for null
        /// first, so they report false or do nothing for a screen that was never opened.
        /// </summary>
        private UserControl homeView;
        private UserControl languageView;
        private UserControl settingView;
        private UserControl visualProgramView;
        private UserControl paramView;
        private UserControl pointTableView;
        /// <summary>
        /// Stored with its concrete type because the originOffset case calls SetOriginOffset on it.
        /// It is never placed in a ribbon slot and never returned.
        /// </summary>
        private OffsetControl.OriginOffset originOffset;
        private UserControl typeChangeView;
        private UserControl compareAllView;
        /// <summary>
        /// Not a screen itself. It is built on demand around the speed monitor view from
        /// GetSpeedView, and the aiGain and scoreTableShow names also resolve to that speed view.
        /// </summary>
        private AiGainControl.AIGain _aiGainClass;
        private UserControl axTuningShowView;
        private UserControl monitorIoView;
        private UserControl monitorSpeedView;
        private UserControl monitorFFTView;
        private UserControl monitorRchkView;
        private UserControl signalIoView;
        private AXInfoControl.AxInfoControl axInfoView;
        private NetworkStatusControl.NetworkStatus networkStatusView;

        /// <summary>
        /// Ribbon slot table: the index is the tab position, Item1 is the control shown there and
        /// Item2 is the switch key that produced it. Only InitDefaultControl appends, so it holds
        /// exactly five entries and later calls only overwrite entries in place. InitEditView
        /// rebuilds each slot from Item2.
        /// </summary>
        private List<(UserControl, string)> _ribonTabActiveControl = new List<(UserControl, string)>();
        /// <summary>
        /// Index of the slot most recently returned or replaced by either GetChangeControl
        /// overload. It starts at the home slot.
        /// </summary>
        private int _ribbonIdx = 0;

        private ResourceManager.DriverInfo _driverInfo;

        /// <summary>
        /// Caption for every MessageBox shown here. It is looked up once from the language resource
        /// when the object is created and cannot change afterwards.
        /// </summary>
        private readonly string AppName = App.Resource.getLanguage("RES_ID_APPNAME");
        /// <summary>
        /// Selects which unsaved-edit test checkRead runs before a device read. PARAM, PROGRAM and
        /// POINT each test one view; ALL tests all three through GetIsChangeALL.
        /// </summary>
        public enum ChangeMode
        {
            PARAM = 1,
            PROGRAM = 2,
            POINT = 3,
            ALL = 4
        }

        /// <summary>
        /// Builds DriverInfo from the selected type string before creating any view, because every
        /// view created by this instance is constructed with _driverInfo or its DriverType.
        /// </summary>
        public ChangeTabControl(String selectDriverType)
        {
            _driverInfo = new ResourceManager.DriverInfo(selectDriverType);

            InitDefaultControl();
        }

        /// <summary>
        /// Fills the slot table in a fixed order, so ribbon indices 0 to 4 map to home, setting,
        /// axTuningShow, param and monitorSpeed.
        /// </summary>
        private void InitDefaultControl()
        {
            // Slot names must be the same strings the GetChangeControl switch accepts, otherwise
            // InitEditView would resolve them to null and leave the old control in place.
            this.homeView = new HomeControl();
            this._ribonTabActiveControl.Add((this.homeView, "home"));

            this.settingView = new ComSettingInfoControl.ComSettingView(App.Resource, _driverInfo);
            this._ribonTabActiveControl.Add((this.settingView, "setting"));

            this.axTuningShowView = new AxTuningShowControl.AxTuningShowControl(App.Resource, _driverInfo);
            this._ribonTabActiveControl.Add((this.axTuningShowView, "axTuningShow"));

            // The param view gets its driver type immediately after construction. The param case
            // of GetChangeControl repeats this on every request.
            this.paramView = new ParamControl.ParamControl(App.Resource);
            ((ParamControl.ParamControl)this.paramView).SetDriverType(_driverInfo.DriverType);
            this._ribonTabActiveControl.Add((this.paramView, "param"));

            this.monitorSpeedView = new MonitorSpeedControl.MonitorSpeedControl(App.Resource, _driverInfo);
            this._ribonTabActiveControl.Add((this.monitorSpeedView, "monitorSpeed"));
        }

        /// <summary>
        /// Drops most cached views, including the AIGain helper and the compare view, then rebuilds
        /// every ribbon slot from its stored name, which creates fresh instances where a view was
        /// cleared. paramView, visualProgramView, pointTableView and typeChangeView are kept, so
        /// their loaded or edited data carries over. The type change screen receives this method as
        /// a delegate.
        /// </summary>
        private void InitEditView()
        {
            this.homeView = null;
            this.languageView = null;
            this.settingView = null;
            this.originOffset = null;
            this.compareAllView = null;
            this._aiGainClass = null;
            this.axTuningShowView = null;
            this.monitorIoView = null;
            this.monitorSpeedView = null;
            this.monitorFFTView = null;
            this.monitorRchkView = null;
            this.signalIoView = null;
            this.axInfoView = null;
            this.networkStatusView = null;

            // The loop runs over the five slots and passes each slot's own name back in. A slot
            // that was switched to monitorFFT stays on FFT but receives a new FFT instance; slot 3
            // keeps the same param view and gets its driver type applied again.
            for (int i = 0; i < this._ribonTabActiveControl.Count; i++)
            {
                GetChangeControl(i, this._ribonTabActiveControl[i].Item2);
            }
        }

        /// <summary>
        /// リボン画面配置を変更する
        /// </summary>
        /// <param name="ribIndex"></param>
        /// <returns></returns>
        public UserControl GetChangeControl(int ribIndex)
        {
            // Returns null when the index is past the end: with five slots, index 4 passes (5 < 5
            // is false) and index 5 fails (5 < 6). A valid index is only recorded in _ribbonIdx,
            // and the control already in that slot is returned without creating anything.
            if (this._ribonTabActiveControl.Count < ribIndex + 1)
            {
                return null;
            }
            this._ribbonIdx = ribIndex;
            return this._ribonTabActiveControl[ribIndex].Item1;
        }

        /// <summary>
        /// リボンタブと表示エリアの関係を変更し、返却する
        /// </summary>
        /// <param name="ribIndex"></param>
        /// <param name="changeControlName"></param>
        /// <returns></returns>
        public UserControl GetChangeControl(int ribIndex, String changeControlName)
        {
            // Stays null for the originOffset case and for any unknown name. The method then
            // returns null and leaves the slot table untouched.
            System.Windows.Controls.UserControl changeControl = null;
            // Names match exactly and case-sensitively. Several names share one instance: the four
            // compare names share the compare view, aiGain and scoreTableShow share the speed
            // monitor, and aiFilter and filterManual share the FFT monitor.
            switch (changeControlName)
            {
                //ファイル
                //ホーム(ホーム画面)
                case "home":
                    if (this.homeView == null)
                    {
                        this.homeView = new HomeControl();
                    }
                    changeControl = this.homeView;
                    break;
                //言語(言語設定画面)
                case "language":
                    if (this.languageView == null)
                    {
                        // The language screen receives _userSettings.SetLanguage from the running
                        // application. The cast requires Application.Current to be an App when
                        // this name is first resolved.
                        this.languageView = new LanguageControl.LanguageView(App.Resource, ((App)Application.Current)._userSettings.SetLanguage);
                    }
                    changeControl = this.languageView;
                    break;
                //通信設定
                case "setting":
                    if (this.settingView == null)
                    {
                        this.settingView = new ComSettingInfoControl.ComSettingView(App.Resource, _driverInfo);
                    }
                    changeControl = this.settingView;
                    break;
                case "visualProgram":
                    if(this.visualProgramView == null)
                    {
                        // The program screen is not one of the default slots. It first exists when
                        // this name is resolved or when a read, compare, file load or
                        // GetProgramView creates it.
                        this.visualProgramView = new VisualProgramControl.Program(App.Resource, this._driverInfo);
                    }
                    changeControl = this.visualProgramView;
                    break;
                //パラメータ(調整)
                case "param":
                    // The driver type is applied on every request, not only on creation, so the
                    // param screen follows _driverInfo.DriverType whichever path created it.
                    if (this.paramView == null)
                    {
                        this.paramView = new ParamControl.ParamControl(App.Resource);
                    }
                    ((ParamControl.ParamControl)this.paramView).SetDriverType(_driverInfo.DriverType);
                    changeControl = this.paramView;
                    break;
                //ポイントテーブル(調整)
                case "pointTable":
                    if (this.pointTableView == null)
                    {
                        // Like the program view, the point table view is not cleared by
                        // InitEditView, so rows loaded from the device or a file stay in place
                        // after a rebuild.
                        this.pointTableView = new PointTableControl.PointTableControl(App.Resource, _driverInfo);
                    }
                    changeControl = this.pointTableView;
                    break;
                //原点(調整)
                case "originOffset":
                    // 原点画面初期化
                    if (this.originOffset == null)
                    {
                        // Built with the shared communication object instead of _driverInfo. The
                        // driver type is applied on each request, and because changeControl stays
                        // null, this case returns null and never replaces a ribbon slot.
                        this.originOffset = new OffsetControl.OriginOffset(App.Resource, App.ValrivelComm);
                    }
                    this.originOffset.SetOriginOffset(this._driverInfo.DriverType);
                    break;
                //機種変更
                case "typeChange":
                    if (this.typeChangeView == null)
                    {
                        // Receives the current param view and InitEditView as a delegate.
                        // paramView is set in the constructor and never cleared, so this is always
                        // that constructor instance. Later requests reuse the same type change
                        // view.
                        this.typeChangeView = new TypeChangeControl.TypeChangeControl(App.Resource, this._driverInfo, (ParamControl.ParamControl)this.paramView, InitEditView);
                    }
                    changeControl = this.typeChangeView;
                    break;

                //比較(調整)
                case "compareAll":
                case "compareParam":
                case "comparePoint":
                case "compareProgram":
                    // Reuses the existing compare view. After CompareAllData, CompareParam,
                    // CompareProgram or ComparePointTable, that is the fresh instance those
                    // methods built and filled.
                    if (this.compareAllView == null)
                    {
                        this.compareAllView = new CompareAllControl.CompareAllControl(App.Resource, App.ValrivelComm, this._driverInfo);
                    }
                    changeControl = this.compareAllView;
                    break;

                //AIゲイン(調整)　AIゲインは速度のタブに入っている
                case "aiGain":
                    // aiGain shows the speed monitor. The AIGain helper is created separately by
                    // CheckAIGain, ShowScoreTable, GetScoreTableData or SetFileData for a speed
                    // file.
                    if (this.monitorSpeedView == null)
                    {
                        this.monitorSpeedView = new MonitorSpeedControl.MonitorSpeedControl(App.Resource, _driverInfo);
                    }
                    changeControl = this.monitorSpeedView;
                    break;

                //AIゲイン結果(調整)　AIゲイン結果は速度のタブに入っている
                case "scoreTableShow":
                    if (this.monitorSpeedView == null)
                    {
                        this.monitorSpeedView = new MonitorSpeedControl.MonitorSpeedControl(App.Resource, this._driverInfo);
                    }
                    changeControl = this.monitorSpeedView;
                    break;

                //AIフィルタ(調整)　AIフィルタはFFTのタブに入っている
                case "aiFilter":
                    // AI filter requests show the FFT monitor, and CheckAIFilter later runs
                    // against this same instance.
                    if (this.monitorFFTView == null)
                    {
                        this.monitorFFTView = new MonitorFFTControl.MonitorFFT(App.Resource, this._driverInfo);
                    }
                    changeControl = this.monitorFFTView;
                    break;
                //FFTマニュアル(調整)　FFTマニュアルはFFTのタブに入っている
                case "filterManual":
                    if (this.monitorFFTView == null)
                    {
                        this.monitorFFTView = new MonitorFFTControl.MonitorFFT(App.Resource, this._driverInfo);
                    }
                    changeControl = this.monitorFFTView;
                    break;

                //モニター
                //ゲインモニタ(調整)
                case "axTuningShow":
                    if (this.axTuningShowView == null)
                    {
                        this.axTuningShowView = new AxTuningShowControl.AxTuningShowControl(App.Resource, this._driverInfo);
                    }
                    changeControl = this.axTuningShowView;
                    break;
                //IOモニタ(調整)
                case "monitorIo":
                    if (this.monitorIoView == null)
                    {
                        this.monitorIoView = new MonitorIoControl.MonitorIo(App.Resource, this._driverInfo);
                    }
                    changeControl = this.monitorIoView;
                    break;
                //速度モニタ(調整)
                case "monitorSpeed":
                    if (this.monitorSpeedView == null)
                    {
                        this.monitorSpeedView = new MonitorSpeedControl.MonitorSpeedControl(App.Resource, this._driverInfo);
                    }
                    changeControl = this.monitorSpeedView;
                    break;
                //FFT(FFTモニタ)(調整)
                case "monitorFFT":
                    if (this.monitorFFTView == null)
                    {
                        this.monitorFFTView = new MonitorFFTControl.MonitorFFT(App.Resource, this._driverInfo);
                    }
                    changeControl = this.monitorFFTView;
                    break;
                //十字動作(調整)
                case "monitorRchk":
                    if (this.monitorRchkView == null)
                    {
                        this.monitorRchkView = new AxRchkControl.AxRchkControl(App.Resource, this._driverInfo);
                    }
                    changeControl = this.monitorRchkView;
                    break;
                //信号I/O(調整)
                case "signalIo":
                    if(this.signalIoView == null)
                    {
                        this.signalIoView = new SignalIoControl.SignalIoControl(App.Resource, this._driverInfo);
                    }
                    changeControl = this.signalIoView;
                    break;

                // AXIS情報
                case "ValrivelInfo":
                    if (this.axInfoView == null)
                    {
                        this.axInfoView = new AXInfoControl.AxInfoControl(App.Resource, this._driverInfo);
                    }
                    changeControl = this.axInfoView;
                    break;
                //通信状態
                case "networkStatus":
                    if (this.networkStatusView == null)
                    {
                        this.networkStatusView = new NetworkStatusControl.NetworkStatus(App.Resource, this._driverInfo);
                    }
                    changeControl = this.networkStatusView;
                    break;
                default:
                    break;
            }
            // A slot is replaced only for an in-range index and a resolved control.
            // GetChangeControl(2, "monitorIo") stores the IO view under the name monitorIo in slot
            // 2 and makes 2 current. GetChangeControl(7, "monitorIo") still creates and returns
            // the view but records nothing.
            if(this._ribonTabActiveControl.Count >= ribIndex + 1 && changeControl != null)
            {
                this._ribonTabActiveControl[ribIndex] = (changeControl, changeControlName);
                _ribbonIdx = ribIndex;
            }
            return changeControl;
        }

        /// <summary>
        /// The check and transfer routines read the selected DriverType through this accessor.
        /// </summary>
        public ResourceManager.DriverInfo GetDriverInfo()
        {
            return this._driverInfo;
        }

        // 計測開始チェック（速度）
        public bool IsSpeedStart()
        {
            // False while no speed view exists, so asking never creates one. The other
            // running-state helpers follow the same rule.
            return this.monitorSpeedView != null && ((MonitorSpeedControl.MonitorSpeedControl)this.monitorSpeedView).IsStart();
        }
        public bool IsStartManualTrigger()
        {
            // Reports the speed view's manual trigger state, or false when there is no speed view.
            return this.monitorSpeedView != null && ((MonitorSpeedControl.MonitorSpeedControl)this.monitorSpeedView).IsStartManualTrigger();
        }
        // 計測開始チェック（FFT）
        public bool IsFftStart()
        {
            return this.monitorFFTView != null && ((MonitorFFTControl.MonitorFFT)this.monitorFFTView).IsStart();
        }
        // 計測開始チェック（IO）
        public bool IsIoMonitorStart()
        {
            return this.monitorIoView != null && ((MonitorIoControl.MonitorIo)this.monitorIoView).IsStart();
        }
        // ファイル読込終了フラグ更新
        public void SetUpdateFinFlg(bool flg)
        {
            // The file-load flag is forwarded only to an existing IO view. With no IO view the
            // flag is dropped, not stored for one created later.
            if (this.monitorIoView != null)
            {
                ((MonitorIoControl.MonitorIo)this.monitorIoView).SetUpdateFinFlg(flg);
            }
        }
        // 移動開始チェック（十字動作）
        public bool IsRchkStartMove()
        {
            return this.monitorRchkView != null && ((AxRchkControl.AxRchkControl)this.monitorRchkView).IsStartMove();
        }
        // 計測開始チェック（十字動作）
        public bool IsRchkMonitorStart()
        {
            return this.monitorRchkView != null && ((AxRchkControl.AxRchkControl)this.monitorRchkView).IsStart();
        }
        // 計測停止（十字動作）
        public void RchkMonitorStop()
        {
            // Stop is sent only while the monitorRchk view reports that measurement is running, so
            // calling this with no view or an idle view has no effect.
            if (IsRchkMonitorStart())
            {
                ((AxRchkControl.AxRchkControl)this.monitorRchkView).Stop();
            }
        }
        // 計測停止（IOモニタ）
        public void MonitorStop()
        {
            // Same guard for the IO monitor: MonitorStop reaches the view only while
            // IsIoMonitorStart is true.
            if (IsIoMonitorStart())
            {
                ((MonitorIoControl.MonitorIo)this.monitorIoView).MonitorStop();
            }
        }

        // 速度モニタに表示されているゲインパラメータウィンドウを閉じる
        public void CloseGainPrmWindow()
        {
            // No speed view means no gain parameter window can be open from it, so nothing is
            // created just to close it.
            if (this.monitorSpeedView == null)
            {
                return;
            }
            ((MonitorSpeedControl.MonitorSpeedControl)this.monitorSpeedView).CloseGainParamWindow();
        }

        // Signal I/O 画面起動状況アクセッサ
        public bool IsSignalIoStart()
        {
            return this.signalIoView != null && ((SignalIoControl.SignalIoControl)this.signalIoView).IsStart();
        }
        // Signal I/O 監視停止
        public void SignalIoStop()
        {
            // MonitorStop is sent only while the signal I/O view exists and reports started.
            if (IsSignalIoStart())
            {
                ((SignalIoControl.SignalIoControl)this.signalIoView).MonitorStop();
            }
        }
        // 通信Status 起動状態取得
        public bool NetworkStatusStart()
        {
            // The network status view is stored with its concrete type, so these two helpers call
            // it without a cast.
            return this.networkStatusView != null && this.networkStatusView.IsStart();
        }

        // 通信Status 画面監視停止
        public void NetworkStatusStop()
        {
            // Stops monitoring only when NetworkStatusStart is true, which also covers the case
            // where the view was never created.
            if (NetworkStatusStart())
            {
                this.networkStatusView.MonitorStop();
            }
        }

        // 全データか比較
        public bool GetIsChangeALL()
        {
            // Checks parameters, then the point table, then programs, and returns at the first
            // true, so later sections are not queried once one reports edits.
            bool isChange = false;
            isChange = GetIsChangePara();
            if (isChange) return isChange;
            isChange = GetIsChangePointTable();
            if (isChange) return isChange;
            isChange = GetIsChangeProgram();
            return isChange;
        }
        // パラメータとの比較
        public bool GetIsChangePara()
        {
            bool isChange = false;
            if (this.paramView != null)
            {
                isChange = ((ParamControl.ParamControl)this.paramView).GetIsChangeData();
            }
            return isChange;
        }
        // パラメータ書込み済みチェック
        public bool GetIsSaveFlgPara()
        {
            // The save-flag getters and the reset helpers below follow the same null rule: false
            // or no action while the view does not exist.
            bool isSave = false;
            if (this.paramView != null)
            {
                isSave = ((ParamControl.ParamControl)this.paramView).GetIsSaveFlg();
            }
            return isSave;
        }
        // パラメータ差分フラグリセット
        public void ResetChangePara()
        {
            if (this.paramView != null)
            {
                ((ParamControl.ParamControl)this.paramView).ResetIsChange();
            }
        }
        // ポイントテーブルとの比較
        public bool GetIsChangePointTable()
        {
            // Point table edits come from the point table view's own GetIsChangeData, and the
            // result is false when the view was never created.
            bool isChange = false;
            if (this.pointTableView != null)
            {
                isChange = ((PointTableControl.PointTableControl)this.pointTableView).GetIsChangeData();
            }
            return isChange;
        }
        // ポイントテーブル書込み済みチェック
        public bool GetIsSaveFlgPointTable()
        {
            bool isSave = false;
            if (this.pointTableView != null)
            {
                isSave = ((PointTableControl.PointTableControl)this.pointTableView).GetIsSaveFlg();
            }
            return isSave;
        }
        // ポイントテーブル差分フラグリセット
        public void ResetChangePointTable()
        {
            if (this.pointTableView != null)
            {
                ((PointTableControl.PointTableControl)this.pointTableView).ResetIsChange();
            }
        }
        // プログラムとの比較
        public bool GetIsChangeProgram()
        {
            bool isChange = false;
            // This does not ask the view for a difference. Any non-empty program dictionary counts
            // as edited data, so a program view holding even one entry makes checkRead with
            // PROGRAM or ALL ask before continuing.
            if (this.visualProgramView != null && ((VisualProgramControl.Program)this.visualProgramView).ProgramDictionary.Count > 0)
            {
                isChange = true;
            }
            return isChange;
        }
        // プログラム書込み済みチェック
        public bool GetIsSaveFlgProgram()
        {
            // Asks the program view whether its data has been written, and returns false while no
            // program view exists.
            bool isSave = false;
            if (this.visualProgramView != null)
            {
                isSave = ((VisualProgramControl.Program)this.visualProgramView).GetIsSaveFlgProgram();
            }
            return isSave;
        }

        // ドライバ変換との比較
        public bool GetIsChangeDriverTypeChange()
        {
            // Type change state comes from the type change view, so it is false until that screen
            // has been opened once.
            bool isChange = false;
            if (this.typeChangeView != null)
            {
                isChange = ((TypeChangeControl.TypeChangeControl)this.typeChangeView).GetIsChange();
            }
            return isChange;
        }
        // ドライバ変換書込み済みフラグリセット
        public void ResetChangeDriverTypeChange()
        {
            if (this.typeChangeView != null)
            {
                ((TypeChangeControl.TypeChangeControl)this.typeChangeView).ResetIsChange();
            }
        }
        // 速度モニタとの比較
        public bool GetIsChangeSpeed()
        {
            // Reports whether the speed monitor holds new acquired data. False when no speed view
            // exists.
            bool isChange = false;
            if (this.monitorSpeedView != null)
            {
                isChange = ((MonitorSpeedControl.MonitorSpeedControl)this.monitorSpeedView).GetIsChange();
            }
            return isChange;
        }
        // 速度モニタ取得済みフラグリセット
        public void ResetChangeSpeed()
        {
            if (this.monitorSpeedView != null)
            {
                ((MonitorSpeedControl.MonitorSpeedControl)this.monitorSpeedView).ResetIsChange();
            }
        }

        // FFTモニタとの比較
        public bool GetIsChangeFFT()
        {
            // Same pattern for the FFT monitor: false without a view, otherwise its own
            // GetIsChange.
            bool isChange = false;
            if (this.monitorFFTView != null)
            {
                isChange = ((MonitorFFTControl.MonitorFFT)this.monitorFFTView).GetIsChange();
            }
            return isChange;
        }
        // FFTモニタ取得済みフラグリセット
        public void ResetChangeFFT()
        {
            if (this.monitorFFTView != null)
            {
                ((MonitorFFTControl.MonitorFFT)this.monitorFFTView).ResetIsChange();
            }
        }

        // IOモニタとの比較
        public bool GetIsChangeAxIO()
        {
            // IO monitor change flag. ResetChangeAxIO below only clears it on an existing view.
            bool isChange = false;
            if (this.monitorIoView != null)
            {
                isChange = ((MonitorIoControl.MonitorIo)this.monitorIoView).GetIsChange();
            }
            return isChange;
        }
        // IOモニタ取得済みフラグリセット
        public void ResetChangeAxIO()
        {
            if (this.monitorIoView != null)
            {
                ((MonitorIoControl.MonitorIo)this.monitorIoView).ResetIsChange();
            }
        }

        //Valrivel通信チェック（読込み）
        public async Task<bool> checkRead(ChangeMode mode)
        {
            // The checks run in a fixed order and return false at the first failure. They are:
            // parameter-type support of the selected type, an open connection with a known
            // connected type, the awaited type match, and then the unsaved-edit prompt.
            if (!ResourceManager.DriverTypeManager.CheckParamType(GetDriverInfo().DriverType))
            {
                // This first check uses only the selected driver type string, so it fails before
                // any communication is attempted.
                MessageBox.Show(Application.Current.MainWindow, App.Resource.getLanguage("RES_ID_NOT_H_TYPE_MESSAGE"), AppName, MessageBoxButton.OK, MessageBoxImage.None);
                return false;
            }
            //通信状態未接続　または　接続機種未取得の場合
            if (App.ValrivelComm.IsOpen() == false || App.Resource.ConnectDriverType == null)
            {
                MessageBox.Show(Application.Current.MainWindow, App.Resource.getLanguage("RES_ID_NOT_CONNECT_MESSAGE"), AppName, MessageBoxButton.OK, MessageBoxImage.None);
                return false;
            }
            // 機種チェック
            if (!await ResourceManager.DriverTypeManager.ChkDriverTypeAsync(GetDriverInfo().DriverType, App.Resource, "RES_ID_DRIVER_TYPE_WARNING"))
            {
                // No MessageBox is shown on this branch; the outcome comes entirely from
                // ChkDriverTypeAsync with the warning key passed in.
                return false;
            }
            // 編集中データの有無
            bool isChange = false;
            // The mode picks one unsaved-edit test. PROGRAM looks only at the program view, so
            // pending parameter edits do not trigger the prompt for a program read.
            if (mode == ChangeMode.ALL)
            {
                isChange = GetIsChangeALL();
            }
            else if (mode == ChangeMode.PARAM)
            {
                isChange = GetIsChangePara();
            }
            else if (mode == ChangeMode.PROGRAM)
            {
                isChange = GetIsChangeProgram();
            }
            else if (mode == ChangeMode.POINT)
            {
                isChange = GetIsChangePointTable();
            }
            // The prompt appears only when edits exist. Cancel returns false; OK continues to the
            // read.
            if (isChange && MessageBox.Show(Application.Current.MainWindow, App.Resource.getLanguage("RES_ID_EDIT_DATA_LOST_MESSAGE"), AppName, MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.Cancel)
            {
                return false;
            }
            // NCプログラム出力パラメータのチェック
            if (GetDriverInfo().DriverType.IndexOf("EX") == -1)
            {
                // Types whose name contains "EX" skip this block. For other types the parameter
                // number is 26, or 32 when the type equals C_TYPE.
                int prmNo = 26;
                if (GetDriverInfo().DriverType == ResourceManager.ResourceManager.C_TYPE)
                {
                    prmNo = 32;
                }
                // If the device reports that parameter as "2", the user is warned with the number
                // inserted into the message and the value is written back as "1". The method still
                // returns true afterwards.
                if (App.ValrivelComm.L9_ParamDataOut(prmNo, false).Value == "2")
                {
                    MessageBox.Show(Application.Current.MainWindow, string.Format(App.Resource.getLanguage("RES_ID_NC_PRG_OUT_MESSAGE"), prmNo.ToString()), AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
                    App.ValrivelComm.L7_ParamDataIn(prmNo, "1", false);
                }
            }
            return true;
        }

        //Valrivel通信チェック（書込み）
        public async Task<bool> checkWrite()
        {
            // Same gates and parameter adjustment as checkRead, but with no unsaved-edit prompt. A
            // final device mode query runs after the parameter adjustment.
            if (!ResourceManager.DriverTypeManager.CheckParamType(GetDriverInfo().DriverType))
            {
                MessageBox.Show(Application.Current.MainWindow, App.Resource.getLanguage("RES_ID_NOT_H_TYPE_MESSAGE"), AppName, MessageBoxButton.OK, MessageBoxImage.None);
                return false;
            }
            //通信状態未接続　または　接続機種未取得の場合
            if (App.ValrivelComm.IsOpen() == false || App.Resource.ConnectDriverType == null)
            {
                MessageBox.Show(Application.Current.MainWindow, App.Resource.getLanguage("RES_ID_NOT_CONNECT_MESSAGE"), AppName, MessageBoxButton.OK, MessageBoxImage.None);
                return false;
            }
            // 機種チェック
            if (!await ResourceManager.DriverTypeManager.ChkDriverTypeAsync(GetDriverInfo().DriverType, App.Resource, "RES_ID_DRIVER_TYPE_WARNING"))
            {
                return false;
            }
            // NCプログラム出力パラメータのチェック
            if (GetDriverInfo().DriverType.IndexOf("EX") == -1)
            {
                int prmNo = 26;
                if (GetDriverInfo().DriverType == ResourceManager.ResourceManager.C_TYPE)
                {
                    prmNo = 32;
                }
                // Same adjustment as in checkRead. It runs before the mode query, so a write that
                // is refused in mode M6 may still have changed this parameter to "1".
                if (App.ValrivelComm.L9_ParamDataOut(prmNo, false).Value == "2")
                {
                    MessageBox.Show(Application.Current.MainWindow, string.Format(App.Resource.getLanguage("RES_ID_NC_PRG_OUT_MESSAGE"), prmNo.ToString()), AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
                    App.ValrivelComm.L7_ParamDataIn(prmNo, "1", false);
                }
            }
            // パルス列入力モードでは書込み不可
            if (App.ValrivelComm.L21_ModeOut().Value == "M6")
            {
                MessageBox.Show(Application.Current.MainWindow, App.Resource.getLanguage("RES_ID_PULSE_NOT_SAVE_MESSAGE"), AppName, MessageBoxButton.OK, MessageBoxImage.None);
                return false;
            }
            return true;
        }

        // 全データ読込み
        public async void ReadAllData()
        {
            // async void, so callers cannot await completion or catch its exceptions, and all
            // feedback goes through dialogs. ALL mode prompts if any of the three sections holds
            // edits.
            if (!await checkRead(ChangeMode.ALL))
            {
                return;
            }
            // The title order must follow the section order of TaskReadAll: parameter, program,
            // point table. paramInfo is a fresh template for the selected type that is passed to
            // the task and afterwards to the param view.
            String[] titles = new String[] { App.Resource.getLanguage("RES_ID_PARAMETER"), App.Resource.getLanguage("RES_ID_PROGRAM_NCPROGRAM"), App.Resource.getLanguage("RES_ID_POINT_TABLE") };
            ResourceManager.XML.XmlParamInfo paramInfo = App.Resource.GetXmlParamInfo(GetDriverInfo().DriverType);
            // ShowDialog is modal and returns only after the progress window closes, so every
            // GetResult call below sees the finished transfer.
            ProgressBarWindow progressBar = new ProgressBarWindow(App.ValrivelComm);
            progressBar.TaskReadAll(titles, paramInfo, GetDriverInfo(), PointTableControl.PointTableControl.MaxRowNo);
            progressBar.Owner = Application.Current.MainWindow;
            progressBar.ShowDialog();
            // Parameters are applied as soon as their own read succeeded, whatever happened to the
            // other sections.
            if (progressBar.GetResultReadParam())
            {
                ((ParamControl.ParamControl)this.paramView).SetParamData(paramInfo, false);
            }
            if (progressBar.GetResultReadProgram())
            {
                // The program view is created only when the read returned a dictionary or a
                // program view already exists.
                Dictionary<int, (string, Control, string)> programDic = progressBar.getProgramDictionary();
                if (programDic != null || this.visualProgramView != null)
                {
                    if (this.visualProgramView == null)
                    {
                        this.visualProgramView = new VisualProgramControl.Program(App.Resource, this._driverInfo);
                    }
                    ((VisualProgramControl.Program)this.visualProgramView).SetProgramData(programDic);
                }
                // Point rows are applied only when their read succeeded and the list is not null.
                // The point table view is created on demand to receive them.
                List<PointTableControl.PointTableItem> pointList = progressBar.getPointTableList();
                if (progressBar.GetResultReadPoint() && pointList != null)
                {
                    if (this.pointTableView == null)
                    {
                        this.pointTableView = new PointTableControl.PointTableControl(App.Resource, this._driverInfo);
                    }
                    ((PointTableControl.PointTableControl)this.pointTableView).SetPointTableData(pointList, false);
                }
            }
            // The overall result only chooses the closing message. Sections already applied above
            // stay in their views even when this reports an error.
            if (!progressBar.GetResultReadAll())
            {
                MessageBox.Show(Application.Current.MainWindow, App.Resource.getLanguage("RES_ID_READ_ERR_MESSAGE"), AppName, MessageBoxButton.OK, MessageBoxImage.None);
                return;
            }
            MessageBox.Show(Application.Current.MainWindow, App.Resource.getLanguage("RES_ID_READ_CMP_MESSAGE"), AppName, MessageBoxButton.OK, MessageBoxImage.None);
        }

        // パラメータ読込み
        public async Task<ResourceManager.XML.XmlParamInfo> ReadParam()
        {
            // Returns the filled parameter info on success, and null on any failed gate or read
            // error. A non-null result therefore means the param view was updated.
            if (!await checkRead(ChangeMode.PARAM))
            {
                return null;
            }
            ProgressBarWindow progressBar = new ProgressBarWindow(App.ValrivelComm);
            ResourceManager.XML.XmlParamInfo paramInfo = App.Resource.GetXmlParamInfo(GetDriverInfo().DriverType);
            // The same paramInfo object is handed to the param view once the dialog reports
            // success.
            progressBar.TaskReadParam(paramInfo, GetDriverInfo(), App.Resource.getLanguage("RES_ID_PARAMETER"));
            progressBar.Owner = Application.Current.MainWindow;
            progressBar.ShowDialog();
            // On failure the param view is left untouched and the error message replaces the
            // completion message.
            if (!progressBar.GetResultReadParam())
            {
                MessageBox.Show(Application.Current.MainWindow, App.Resource.getLanguage("RES_ID_READ_ERR_MESSAGE"), AppName, MessageBoxButton.OK, MessageBoxImage.None);
                return null;
            }
            ((ParamControl.ParamControl)this.paramView).SetParamData(paramInfo, false);
            MessageBox.Show(Application.Current.MainWindow, App.Resource.getLanguage("RES_ID_READ_CMP_MESSAGE"), AppName, MessageBoxButton.OK, MessageBoxImage.None);
            return paramInfo;
        }

        // プログラム読込み
        public async void ReadProgram()
        {
            if (!await checkRead(ChangeMode.PROGRAM))
            {
                return;
            }
            ProgressBarWindow progressBar = new ProgressBarWindow(App.ValrivelComm);
            progressBar.TaskReadProgram(GetDriverInfo(), App.Resource.getLanguage("RES_ID_PROGRAM_NCPROGRAM"));
            progressBar.Owner = Application.Current.MainWindow;
            progressBar.ShowDialog();
            // A failed program read returns before the program view is touched.
            if (!progressBar.GetResultReadProgram())
            {
                MessageBox.Show(Application.Current.MainWindow, App.Resource.getLanguage("RES_ID_READ_ERR_MESSAGE"), AppName, MessageBoxButton.OK, MessageBoxImage.None);
                return;
            }
            // The dictionary maps a program number key to a tuple of strings and a WPF Control. It
            // is handed unchanged to the program view.
            Dictionary<int, (string, Control, string)> programDic = progressBar.getProgramDictionary();
            if (programDic != null || this.visualProgramView != null)
            {
                if (this.visualProgramView == null)
                {
                    this.visualProgramView = new VisualProgramControl.Program(App.Resource, this._driverInfo);
                }
                ((VisualProgramControl.Program)this.visualProgramView).SetProgramData(programDic);
            }
            MessageBox.Show(Application.Current.MainWindow, App.Resource.getLanguage("RES_ID_READ_CMP_MESSAGE"), AppName, MessageBoxButton.OK, MessageBoxImage.None);
        }

        // 登録済みプログラム番号の取得
        private String[] GetProgramNo(ref ValrivelCommResult commResult)
        {
            // Queries the device's program-number directory and stores the raw reply in commResult
            // for the caller, even when null is returned. Replies of five characters or fewer give
            // null.
            commResult = App.ValrivelComm.L13_NcProgNumDirectoryOut();
            if (commResult.Value.Length <= 5)
            {
                return null;
            }
            // Removes trailing whitespace, splits on single spaces and drops the first token:
            // "HEAD 1 5 " becomes ["1","5"]. Because StringSplitOptions.None is used, adjacent
            // spaces would produce empty entries.
            return commResult.Value.TrimEnd().Split(" ", StringSplitOptions.None).Skip(1).ToArray();
        }

        // ポイントテーブル読込み
        public async void ReadPointTable()
        {
            // Beyond the common read gates, the model information must be readable, and the point
            // table version check and the network-spec check must both pass before any transfer.
            if (!await checkRead(ChangeMode.POINT))
            {
                return;
            }
            ValrivelCommResult modelInfo = App.ValrivelComm.L88_ModelInformation();
            // A failed model information query returns without any message.
            if (modelInfo.Result != CONNECT_RESULT.OK)
            {
                return;
            }
            if (!ResourceManager.DriverTypeManager.CheckPointTableVersion(modelInfo.Value, this._driverInfo.DriverType) || !ResourceManager.DriverTypeManager.ChkXSNetworkSpecDriver(this._driverInfo.DriverType, App.ValrivelComm))
            {
                MessageBox.Show(Application.Current.MainWindow, App.Resource.getLanguage("RES_ID_READ_POINT_NOT_MESSAGE"), AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            ProgressBarWindow progressBar = new ProgressBarWindow(App.ValrivelComm);
            // The point table view is created before the transfer so the rows have a target when
            // the dialog closes. It remains created even if the read fails.
            if (this.pointTableView == null)
            {
                this.pointTableView = new PointTableControl.PointTableControl(App.Resource, this._driverInfo);
            }
            // MaxRowNo from the point table control sets how many rows the progress window
            // requests.
            progressBar.TaskReadPoint(PointTableControl.PointTableControl.MaxRowNo, GetDriverInfo(), App.Resource.getLanguage("RES_ID_POINT_TABLE"));
            progressBar.Owner = Application.Current.MainWindow;
            progressBar.ShowDialog();
            // On a failed read the view keeps its previous rows and only the error message is
            // shown.
            if (!progressBar.GetResultReadPoint())
            {
                MessageBox.Show(Application.Current.MainWindow, App.Resource.getLanguage("RES_ID_READ_ERR_MESSAGE"), AppName, MessageBoxButton.OK, MessageBoxImage.None);
                return;
            }
            ((PointTableControl.PointTableControl)this.pointTableView).SetPointTableData(progressBar.getPointTableList(), false);
            MessageBox.Show(Application.Current.MainWindow, App.Resource.getLanguage("RES_ID_READ_CMP_MESSAGE"), AppName, MessageBoxButton.OK, MessageBoxImage.None);
        }

        // 全データ書込み
        public async void WriteAllData()
        {
            // Writes use checkWrite and then a second confirmation that the device's current data
            // will be replaced. Cancel at either stage leaves both device and views untouched.
            if (!await checkWrite())
            {
                return;
            }
            // The confirmation comes before any data is gathered, so cancelling here sends
            // nothing.
            if (MessageBox.Show(Application.Current.MainWindow, App.Resource.getLanguage("RES_ID_LOST_VALRIVEL_DATA_MESSAGE"), AppName, MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.Cancel)
            {
                return;
            }
            String[] titles = new String[] { App.Resource.getLanguage("RES_ID_PARAMETER"), App.Resource.getLanguage("RES_ID_PROGRAM_NCPROGRAM"), App.Resource.getLanguage("RES_ID_POINT_TABLE") };
            // Parameters always come from the param view, which exists from construction onward.
            // Program and point data are passed as null when their views were never created.
            ResourceManager.XML.XmlParamInfo paramInfo = ((ParamControl.ParamControl)this.paramView).GetParam();
            Dictionary<int, (string, Control, string)> programDic = null;
            if (this.visualProgramView != null)
            {
                programDic = ((VisualProgramControl.Program)this.visualProgramView).ProgramDictionary;
            }
            ValrivelCommResult commResult = new ValrivelCommResult(CONNECT_RESULT.OK, "");
            String[] programNo = GetProgramNo(ref commResult);
            // A failed directory query stops before any data is written. A successful but short
            // reply continues with a null programNo array.
            if (commResult.Result != CONNECT_RESULT.OK)
            {
                MessageBox.Show(Application.Current.MainWindow, App.Resource.getLanguage("RES_ID_SAVE_ERR_MESSAGE"), AppName, MessageBoxButton.OK, MessageBoxImage.None);
                return;
            }
            List<PointTableControl.PointTableItem> pointList = null;
            if (this.pointTableView != null)
            {
                pointList = ((PointTableControl.PointTableControl)this.pointTableView).GetPointTableData();
            }
            ProgressBarWindow progressBar = new ProgressBarWindow(App.ValrivelComm);
            // The existing device program numbers travel with the data so TaskWriteAll can use
            // them during the transfer.
            progressBar.TaskWriteAll(titles, paramInfo, pointList, GetDriverInfo(), programDic, programNo);
            progressBar.Owner = Application.Current.MainWindow;
            progressBar.ShowDialog();
            // On success, the RES_ID_SERVO_OFF_PRM83_WRITE_MESS warning comes first when
            // GetIsWrite83Param is false. The completion message follows, and the main window's
            // adjustment display is refreshed when it is a Views.MainWindow.
            if (progressBar.GetResultWriteAll())
            {
                if (!progressBar.GetIsWrite83Param())
                {
                    MessageBox.Show(Application.Current.MainWindow, App.Resource.getLanguage("RES_ID_SERVO_OFF_PRM83_WRITE_MESS"), AppName, MessageBoxButton.OK, MessageBoxImage.None);
                }
                MessageBox.Show(Application.Current.MainWindow, App.Resource.getLanguage("RES_ID_SAVE_CMP_MESSAGE"), AppName, MessageBoxButton.OK, MessageBoxImage.None);
                (Application.Current.MainWindow as Views.MainWindow)?.UpdateAdjustment();
            }
            else
            {
                MessageBox.Show(Application.Current.MainWindow, App.Resource.getLanguage("RES_ID_SAVE_ERR_MESSAGE"), AppName, MessageBoxButton.OK, MessageBoxImage.None);
            }
        }

        // パラメータ書込み
        public async void WriteParam()
        {
            if (!await checkWrite())
            {
                return;
            }
            if (MessageBox.Show(Application.Current.MainWindow, App.Resource.getLanguage("RES_ID_LOST_VALRIVEL_DATA_MESSAGE"), AppName, MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.Cancel)
            {
                return;
            }
            ResourceManager.XML.XmlParamInfo paramInfo = ((ParamControl.ParamControl)this.paramView).GetParam();
            ProgressBarWindow progressBar = new ProgressBarWindow(App.ValrivelComm);
            progressBar.TaskWriteParam(paramInfo, App.Resource.getLanguage("RES_ID_PARAMETER"));
            progressBar.Owner = Application.Current.MainWindow;
            progressBar.ShowDialog();
            // The result is read before the cancel check, but a cancelled write returns silently.
            // Otherwise the parameter 83 warning appears whenever GetIsWrite83Param is false,
            // whether the write succeeded or failed.
            bool result = progressBar.GetResultWriteParam();
            if (progressBar.GetIsCancelWriteParam())
            {
                return;
            }
            // Only successful parameter writes go on to refresh the main window's adjustment
            // display.
            if (!progressBar.GetIsWrite83Param())
            {
                MessageBox.Show(Application.Current.MainWindow, App.Resource.getLanguage("RES_ID_SERVO_OFF_PRM83_WRITE_MESS"), AppName, MessageBoxButton.OK, MessageBoxImage.None);
            }
            if (result)
            {
                MessageBox.Show(Application.Current.MainWindow, App.Resource.getLanguage("RES_ID_SAVE_CMP_MESSAGE"), AppName, MessageBoxButton.OK, MessageBoxImage.None);
                (Application.Current.MainWindow as Views.MainWindow)?.UpdateAdjustment();
            }
            else
            {
                MessageBox.Show(Application.Current.MainWindow, App.Resource.getLanguage("RES_ID_SAVE_ERR_MESSAGE"), AppName, MessageBoxButton.OK, MessageBoxImage.None);
            }
        }

        // プログラム書込み
        public async void WriteProgram()
        {
            // GetProgramView creates an empty program view if none exists. An empty dictionary
            // ends the method before any connection check, with no message.
            Dictionary<int, (string, Control, string)> programDictionary = GetProgramView().ProgramDictionary;
            if (programDictionary.Count == 0)
            {
                return;
            }
            if (!await checkWrite())
            {
                return;
            }
            if (MessageBox.Show(Application.Current.MainWindow, App.Resource.getLanguage("RES_ID_LOST_VALRIVEL_DATA_MESSAGE"), AppName, MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.Cancel)
            {
                return;
            }
            ValrivelCommResult commResult = new ValrivelCommResult(CONNECT_RESULT.OK, "");
            // The program number query follows the same rule as in WriteAllData: only a failed
            // reply aborts.
            String[] programNo = GetProgramNo(ref commResult);
            if (commResult.Result != CONNECT_RESULT.OK)
            {
                MessageBox.Show(Application.Current.MainWindow, App.Resource.getLanguage("RES_ID_SAVE_ERR_MESSAGE"), AppName, MessageBoxButton.OK, MessageBoxImage.None);
                return;
            }
            ProgressBarWindow progressBar = new ProgressBarWindow(App.ValrivelComm);
            // The current device program numbers are passed with the dictionary to the progress
            // window task.
            progressBar.TaskWriteProgram(programDictionary, programNo, App.Resource.getLanguage("RES_ID_PROGRAM_NCPROGRAM"));
            progressBar.Owner = Application.Current.MainWindow;
            progressBar.ShowDialog();
            bool result = progressBar.GetResultWriteProgram();
            // A cancelled write returns without a message. A successful program write shows
            // completion but, unlike the parameter writes, does not refresh the main window's
            // adjustment display.
            if (progressBar.GetIsCancelWriteProgram())
            {
                return;
            }
            if (result)
            {
                MessageBox.Show(Application.Current.MainWindow, App.Resource.getLanguage("RES_ID_SAVE_CMP_MESSAGE"), AppName, MessageBoxButton.OK, MessageBoxImage.None);
            }
            else
            {
                MessageBox.Show(Application.Current.MainWindow, App.Resource.getLanguage("RES_ID_SAVE_ERR_MESSAGE"), AppName, MessageBoxButton.OK, MessageBoxImage.None);
            }
        }

        // ポイントテーブル書込み
        public async void WritePointTable()
        {
            // || short-circuits, so with no point table view nothing is checked or shown, and
            // checkWrite runs only when there are rows to send.
            if (this.pointTableView == null || !await checkWrite())
            {
                return;
            }
            if (MessageBox.Show(Application.Current.MainWindow, App.Resource.getLanguage("RES_ID_LOST_VALRIVEL_DATA_MESSAGE"), AppName, MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.Cancel)
            {
                return;
            }
            // Model information is queried after the user has confirmed. A failed query returns
            // silently, while an unsupported version or network spec shows the save-not-possible
            // warning.
            ValrivelCommResult modelInfo = App.ValrivelComm.L88_ModelInformation();
            if (modelInfo.Result != CONNECT_RESULT.OK)
            {
                return;
            }
            if (!ResourceManager.DriverTypeManager.CheckPointTableVersion(modelInfo.Value, this._driverInfo.DriverType) || !ResourceManager.DriverTypeManager.ChkXSNetworkSpecDriver(this._driverInfo.DriverType, App.ValrivelComm))
            {
                MessageBox.Show(Application.Current.MainWindow, App.Resource.getLanguage("RES_ID_SAVE_POINT_NOT_MESSAGE"), AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            ProgressBarWindow progressBar = new ProgressBarWindow(App.ValrivelComm);
            // Rows are taken from the view only now, after every check has passed.
            List<PointTableControl.PointTableItem> pointList = ((PointTableControl.PointTableControl)this.pointTableView).GetPointTableData();
            progressBar.TaskWritePoint(pointList, App.Resource.getLanguage("RES_ID_POINT_TABLE"));
            progressBar.Owner = Application.Current.MainWindow;
            progressBar.ShowDialog();
            if (progressBar.GetResultWritePoint())
            {
                MessageBox.Show(Application.Current.MainWindow, App.Resource.getLanguage("RES_ID_SAVE_CMP_MESSAGE"), AppName, MessageBoxButton.OK, MessageBoxImage.None);
            }
            else
            {
                MessageBox.Show(Application.Current.MainWindow, App.Resource.getLanguage("RES_ID_SAVE_ERR_MESSAGE"), AppName, MessageBoxButton.OK, MessageBoxImage.None);
            }
        }

        // 比較前チェック
        public async Task<bool> checkCompare()
        {
            // The order differs from checkRead and checkWrite: the connection check comes first,
            // then the type comparison with the compare-specific message key, and the
            // compare-support check for the selected type last.
            if (App.ValrivelComm.IsOpen() == false || App.Resource.ConnectDriverType == null)
            {
                MessageBox.Show(Application.Current.MainWindow, App.Resource.getLanguage("RES_ID_NOT_CONNECT_MESSAGE"), AppName, MessageBoxButton.OK, MessageBoxImage.None);
                return false;
            }
            // RES_ID_COMPARE_UNMATCH_MESSAGE is passed in place of the read/write warning key.
            if (!await ResourceManager.DriverTypeManager.ChkDriverTypeAsync(GetDriverInfo().DriverType, App.Resource, "RES_ID_COMPARE_UNMATCH_MESSAGE"))
            {
                return false;
            }
            // Compare support depends only on the selected type string.
            if (!ResourceManager.DriverTypeManager.CheckCompareType(GetDriverInfo().DriverType))
            {
                MessageBox.Show(Application.Current.MainWindow, App.Resource.getLanguage("RES_ID_UNSUPPORTED_MESSAGE"), AppName, MessageBoxButton.OK, MessageBoxImage.None);
                return false;
            }
            return true;
        }

        // 全データ比較
        public async Task<bool> CompareAllData()
        {
            if (!await checkCompare())
            {
                return false;
            }
            ValrivelCommResult modelInfo = App.ValrivelComm.L88_ModelInformation();
            // Only a successful model information reply can mark the point table as unsupported.
            // If the query fails, the flag stays false and the point section is judged by its read
            // result. A reply of OK with a failing version check sets the flag to true.
            bool isPointNotSupported = modelInfo.Result == CONNECT_RESULT.OK && (!ResourceManager.DriverTypeManager.CheckPointTableVersion(modelInfo.Value, this._driverInfo.DriverType) || !ResourceManager.DriverTypeManager.ChkXSNetworkSpecDriver(this._driverInfo.DriverType, App.ValrivelComm));
            String[] titles = new String[] { App.Resource.getLanguage("RES_ID_PARAMETER"), App.Resource.getLanguage("RES_ID_PROGRAM_NCPROGRAM"), App.Resource.getLanguage("RES_ID_POINT_TABLE") };
            ResourceManager.XML.XmlParamInfo paramInfo = App.Resource.GetXmlParamInfo(GetDriverInfo().DriverType);
            ProgressBarWindow progressBar = new ProgressBarWindow(App.ValrivelComm);
            // All three sections are read even when the point table is already known to be
            // unsupported; that read result is overridden below.
            progressBar.TaskReadAll(titles, paramInfo, GetDriverInfo(), PointTableControl.PointTableControl.MaxRowNo);
            progressBar.Owner = Application.Current.MainWindow;
            progressBar.ShowDialog();
            // A new compare view replaces the earlier one on every run, so results never
            // accumulate across runs. A ribbon slot still holding the previous compare view keeps
            // it until a compare name is resolved again through GetChangeControl.
            this.compareAllView = new CompareAllControl.CompareAllControl(App.Resource, App.ValrivelComm, this._driverInfo);
            CompareAllControl.CompareAllControl compareView = (CompareAllControl.CompareAllControl)this.compareAllView;
            // Each section is compared only after its own read succeeded, and a failed section
            // shows its own error message and lets the next section continue.
            bool isReadParam = progressBar.GetResultReadParam();
            if (isReadParam)
            {
                compareView.SetParamView((ParamControl.ParamControl)this.paramView);
                compareView.CompareParam(paramInfo, true, this._driverInfo);
            }
            else
            {
                MessageBox.Show(Application.Current.MainWindow, App.Resource.getLanguage("RES_ID_READ_PARAM_ERR_MESSAGE"), AppName, MessageBoxButton.OK, MessageBoxImage.None);
            }
            bool isReadProgram = progressBar.GetResultReadProgram();
            bool isReadPoint;
            // The program view is created on demand so the compare view always has a program view
            // to attach.
            if (isReadProgram)
            {
                if (this.visualProgramView == null)
                {
                    this.visualProgramView = new VisualProgramControl.Program(App.Resource, this._driverInfo);
                }
                VisualProgramControl.Program programView = (VisualProgramControl.Program)this.visualProgramView;
                compareView.SetProgramView(programView);
                // The flag is true only when the parameter section was not compared, so it is true
                // for the first section compared into this view. The single-section compare
                // methods always pass true.
                compareView.CompareProgram(progressBar.getProgramDictionary(), !isReadParam);
            }
            else
            {
                MessageBox.Show(Application.Current.MainWindow, App.Resource.getLanguage("RES_ID_READ_PROGRAM_ERR_MESSAGE"), AppName, MessageBoxButton.OK, MessageBoxImage.None);
            }
            isReadPoint = progressBar.GetResultReadPoint();
            // Unsupported point tables set isReadPoint to false after a warning, so the return
            // value counts only sections that were actually compared.
            if (isPointNotSupported)
            {
                MessageBox.Show(Application.Current.MainWindow, App.Resource.getLanguage("RES_ID_READ_POINT_NOT_MESSAGE"), AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
                isReadPoint = false;
            }
            else if (isReadPoint)
            {
                if (this.pointTableView == null)
                {
                    this.pointTableView = new PointTableControl.PointTableControl(App.Resource, this._driverInfo);
                }
                PointTableControl.PointTableControl pointView = (PointTableControl.PointTableControl)this.pointTableView;
                compareView.SetPointTableView(pointView);
                // !isReadParam && !isReadProgram is true only when the point table is the first
                // section compared in this run.
                compareView.ComparePointTable(progressBar.getPointTableList(), !isReadParam && !isReadProgram);
            }
            else
            {
                MessageBox.Show(Application.Current.MainWindow, App.Resource.getLanguage("RES_ID_READ_POINT_ERR_MESSAGE"), AppName, MessageBoxButton.OK, MessageBoxImage.None);
            }
            // Uses the non-short-circuit | on bools. The result is true when at least one section
            // was read and compared, so a failed parameter read with a successful program read
            // still returns true after the parameter error message.
            return isReadParam | isReadProgram | isReadPoint;
        }

        // パラメータ比較
        public async Task<bool> CompareParam()
        {
            if (!await checkCompare())
            {
                return false;
            }
            ProgressBarWindow progressBar = new ProgressBarWindow(App.ValrivelComm);
            ResourceManager.XML.XmlParamInfo paramInfo = App.Resource.GetXmlParamInfo(GetDriverInfo().DriverType);
            progressBar.TaskReadParam(paramInfo, GetDriverInfo(), App.Resource.getLanguage("RES_ID_PARAMETER"));
            progressBar.Owner = Application.Current.MainWindow;
            progressBar.ShowDialog();
            // A failed read returns before a new compare view is built, so the previous comparison
            // stays available.
            if (!progressBar.GetResultReadParam())
            {
                MessageBox.Show(Application.Current.MainWindow, App.Resource.getLanguage("RES_ID_READ_PARAM_ERR_MESSAGE"), AppName, MessageBoxButton.OK, MessageBoxImage.None);
                return false;
            }
            // The compare view is linked to the constructor-built param view and then given the
            // freshly read data.
            this.compareAllView = new CompareAllControl.CompareAllControl(App.Resource, App.ValrivelComm, this._driverInfo);
            CompareAllControl.CompareAllControl compareView = (CompareAllControl.CompareAllControl)this.compareAllView;
            compareView.SetParamView((ParamControl.ParamControl)this.paramView);
            compareView.CompareParam(paramInfo, true, this._driverInfo);
            return true;
        }

        // プログラム比較
        public async Task<bool> CompareProgram()
        {
            if (!await checkCompare())
            {
                return false;
            }
            ProgressBarWindow progressBar = new ProgressBarWindow(App.ValrivelComm);
            progressBar.TaskReadProgram(GetDriverInfo(), App.Resource.getLanguage("RES_ID_PROGRAM_NCPROGRAM"));
            progressBar.Owner = Application.Current.MainWindow;
            progressBar.ShowDialog();
            // As with parameters, a failed program read leaves the existing compare view in place.
            if (!progressBar.GetResultReadProgram())
            {
                MessageBox.Show(Application.Current.MainWindow, App.Resource.getLanguage("RES_ID_READ_PROGRAM_ERR_MESSAGE"), AppName, MessageBoxButton.OK, MessageBoxImage.None);
                return false;
            }
            this.compareAllView = new CompareAllControl.CompareAllControl(App.Resource, App.ValrivelComm, this._driverInfo);
            CompareAllControl.CompareAllControl compareView = (CompareAllControl.CompareAllControl)this.compareAllView;
            // A program view is created if needed, because the compare view needs one to show the
            // result.
            if (this.visualProgramView == null)
            {
                this.visualProgramView = new VisualProgramControl.Program(App.Resource, this._driverInfo);
            }
            VisualProgramControl.Program programView = (VisualProgramControl.Program)this.visualProgramView;
            compareView.SetProgramView(programView);
            compareView.CompareProgram(progressBar.getProgramDictionary(), true);
            return true;
        }

        // ポイントテーブル比較
        public async Task<bool> ComparePointTable()
        {
            if (!await checkCompare())
            {
                return false;
            }
            // Unlike CompareAllData, a failed model information query here aborts the comparison
            // and returns false without a message.
            ValrivelCommResult modelInfo = App.ValrivelComm.L88_ModelInformation();
            if (modelInfo.Result != CONNECT_RESULT.OK)
            {
                return false;
            }
            if (!ResourceManager.DriverTypeManager.CheckPointTableVersion(modelInfo.Value, this._driverInfo.DriverType) || !ResourceManager.DriverTypeManager.ChkXSNetworkSpecDriver(this._driverInfo.DriverType, App.ValrivelComm))
            {
                MessageBox.Show(Application.Current.MainWindow, App.Resource.getLanguage("RES_ID_READ_POINT_NOT_MESSAGE"), AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            ProgressBarWindow progressBar = new ProgressBarWindow(App.ValrivelComm);
            progressBar.TaskReadPoint(PointTableControl.PointTableControl.MaxRowNo, GetDriverInfo(), App.Resource.getLanguage("RES_ID_POINT_TABLE"));
            progressBar.Owner = Application.Current.MainWindow;
            progressBar.ShowDialog();
            // A failed point read returns false before the compare view or point table view is
            // changed.
            if (!progressBar.GetResultReadPoint())
            {
                MessageBox.Show(Application.Current.MainWindow, App.Resource.getLanguage("RES_ID_READ_POINT_ERR_MESSAGE"), AppName, MessageBoxButton.OK, MessageBoxImage.None);
                return false;
            }
            this.compareAllView = new CompareAllControl.CompareAllControl(App.Resource, App.ValrivelComm, this._driverInfo);
            CompareAllControl.CompareAllControl compareView = (CompareAllControl.CompareAllControl)this.compareAllView;
            // The point table view is created on demand so SetPointTableView always receives a
            // non-null view.
            if (this.pointTableView == null)
            {
                this.pointTableView = new PointTableControl.PointTableControl(App.Resource, this._driverInfo);
            }
            PointTableControl.PointTableControl pointView = (PointTableControl.PointTableControl)this.pointTableView;
            compareView.SetPointTableView(pointView);
            compareView.ComparePointTable(progressBar.getPointTableList(), true);
            return true;
        }

        // AXWファイルのデータを反映
        public void SetFileData(FileInfos.FileAXW file)
        {
            // Loads a combined file into three views in order: programs, then parameters with the
            // driver type applied before the data, then the point table.
            if (this.visualProgramView == null)
            {
                this.visualProgramView = new VisualProgramControl.Program(App.Resource, this._driverInfo);
            }
            ((VisualProgramControl.Program)this.visualProgramView).SetProgramData(file.PrgDic);
            // paramView already exists from the constructor, so this branch only matters if that
            // invariant changes.
            if (this.paramView == null)
            {
                this.paramView = new ParamControl.ParamControl(App.Resource);
            }
            ((ParamControl.ParamControl)this.paramView).SetDriverType(this._driverInfo.DriverType);
            ((ParamControl.ParamControl)this.paramView).SetParamData(file.Param, file.ParamCheck);
            // Without a point table in the file, the existing point table view keeps its rows.
            // Passing true to SetPointTableData differs from the false used for device reads.
            if (!file.ExistPointTable)
            {
                return;
            }
            if (this.pointTableView == null)
            {
                this.pointTableView = new PointTableControl.PointTableControl(App.Resource, this._driverInfo);
            }
            ((PointTableControl.PointTableControl)this.pointTableView).SetPointTableData(file.PointTable.ToList(), true);
        }

        // AXSファイル（速度モニタ）のデータを反映
        public void SetFileData(FileInfos.FileAXS file)
        {
            // Creates the speed view if needed and fills one chart entry per saved measurement.
            if (this.monitorSpeedView == null)
            {
                this.monitorSpeedView = new MonitorSpeedControl.MonitorSpeedControl(App.Resource, this._driverInfo);
            }
            MonitorSpeedControl.MonitorSpeedControl speedView = (MonitorSpeedControl.MonitorSpeedControl)this.monitorSpeedView;
            // One chart entry per OrderWave element, numbered from 1. Optional arrays fall back to
            // defaults: a missing sampling time gives 0, a missing date an empty string and a
            // missing Prm49 the value 1. With three waves and two sampling times, entry 3 gets
            // SamplingTime 0.
            for (int i = 0; i < file.OrderWave.Length; i++)
            {
                MonitorSpeedControl.ScopeData scopeData = new MonitorSpeedControl.ScopeData();
                scopeData.No = i + 1;
                scopeData.SamplingTime = ExistArray(file.SmpTime, i) ? TypeConversion.ConvertToInt(file.SmpTime[i]) : 0;
                scopeData.Time = ExistArray(file.Date, i) ? file.Date[i] : string.Empty;
                scopeData.SerialNo = file.Serial;
                // Speed and order waves are copied only when ActualWave exists. A single Ch1Wave
                // null check guards all five channel arrays, so Ch2Wave to Ch5Wave must also have
                // an element at every index.
                if (file.ActualWave != null)
                {
                    scopeData.SpeedValueInt = TypeConversion.ConvertToIntArray(file.ActualWave[i]);
                    scopeData.OrderValueInt = TypeConversion.ConvertToIntArray(file.OrderWave[i]);
                }
                if (file.Ch1Wave != null)
                {
                    scopeData.Ch1ValueInt = TypeConversion.ConvertToIntArray(file.Ch1Wave[i]);
                    scopeData.Ch2ValueInt = TypeConversion.ConvertToIntArray(file.Ch2Wave[i]);
                    scopeData.Ch3ValueInt = TypeConversion.ConvertToIntArray(file.Ch3Wave[i]);
                    scopeData.Ch4ValueInt = TypeConversion.ConvertToIntArray(file.Ch4Wave[i]);
                    scopeData.Ch5ValueInt = TypeConversion.ConvertToIntArray(file.Ch5Wave[i]);
                }
                scopeData.DriverType = file.DriverType;
                // ModelNames guards four per-entry identification arrays, and each of them needs
                // an element at index i whenever ModelNames is set.
                if (file.ModelNames != null)
                {
                    scopeData.DriverTypeOnly = file.DriverTypeOnlys[i];
                    scopeData.DriverSerialNo = file.DriverSerials[i];
                    scopeData.ModelName = file.ModelNames[i];
                    scopeData.MotorSerialNo = file.MotorSerials[i];
                }
                scopeData.Prm49 = ExistArray(file.Prm49, i) ? file.Prm49[i] : 1;
                // Gain and filter settings use an explicit null and length check and are set to
                // null when absent, so no value from a previous file is kept for that entry.
                if (file.GainSettingValue != null && i < file.GainSettingValue.Length)
                {
                    scopeData.GainParamValue = file.GainSettingValue[i];
                }
                else
                {
                    scopeData.GainParamValue = null;
                }
                if (file.FilterSettingValue != null && i < file.FilterSettingValue.Length)
                {
                    scopeData.FilterParamValue = file.FilterSettingValue[i];
                }
                else
                {
                    scopeData.FilterParamValue = null;
                }
                // Slot numbers are 1-based, matching scopeData.No.
                speedView.SetChartData(scopeData, i + 1);
            }
            // After all entries are loaded, the first one is displayed.
            speedView.ViewChart(1);
            // The AIGain helper is created around the speed view if needed and then receives the
            // file's score table data.
            if (this._aiGainClass == null)
            {
                this._aiGainClass = new AiGainControl.AIGain(App.Resource, this._driverInfo, GetSpeedView());
            }
            this._aiGainClass.SetScoreTableData(file.ScoreTableData);
        }

        /// <summary>
        /// Checks only the upper bound. Callers pass a loop counter starting at 0, so i &lt; Length
        /// means the element exists. The three overloads cover the element types used in the speed
        /// file.
        /// </summary>
        private bool ExistArray(double[] values, int i)
        {
            return i < values.Length;
        }
        private bool ExistArray(string[] values, int i)
        {
            return i < values.Length;
        }
        private bool ExistArray(int[] values, int i)
        {
            return i < values.Length;
        }

        // AXFファイル（FFTモニタ）のデータを反映
        public void SetFileData(FileInfos.FileAXF file)
        {
            if (this.monitorFFTView == null)
            {
                this.monitorFFTView = new MonitorFFTControl.MonitorFFT(App.Resource, this._driverInfo);
            }
            MonitorFFTControl.MonitorFFT fftView = (MonitorFFTControl.MonitorFFT)this.monitorFFTView;
            // No per-array checks here: Date, Gain and Phase are indexed for every element of
            // Wave, so they must be at least as long as Wave. No is stored as text, "1" for the
            // first wave.
            for (int i = 0; i < file.Wave.Length; i++)
            {
                MonitorFFTControl.ScopeData scopeData = new MonitorFFTControl.ScopeData();
                scopeData.No = (i + 1).ToString();
                scopeData.Time = file.Date[i];
                scopeData.SerialNo = file.Serial;
                scopeData.SpeedValueInt = TypeConversion.ConvertToIntArray(file.Wave[i]);
                scopeData.Gain = file.Gain[i];
                scopeData.Phase = file.Phase[i];
                scopeData.DriverType = file.DriverType;
                fftView.SetChartData(scopeData, i + 1);
            }
            // The chart is drawn once, after every entry has been set.
            fftView.ViewChart();
        }

        // AXIファイル（IOモニタ）のデータを反映
        public void SetFileData(FileInfos.FileAXI file)
        {
            if (this.monitorIoView == null)
            {
                this.monitorIoView = new MonitorIoControl.MonitorIo(App.Resource, this._driverInfo);
            }
            MonitorIoControl.MonitorIo ioView = (MonitorIoControl.MonitorIo)this.monitorIoView;
            MonitorIoControl.ScopeData scopeData = new MonitorIoControl.ScopeData();
            // A single ScopeData holds the whole IO recording, unlike the per-wave entries of the
            // speed and FFT loaders.
            scopeData.StartTime = file.StartDate;
            scopeData.EndTime = file.StopDate;
            scopeData.SerialNo = file.Serial;
            // GetRange(0, IoOutCnt) keeps the first IoOutCnt samples, so each copied array must
            // hold at least that many elements or GetRange throws. With IoOutCnt 100 and 1000
            // stored entries, entries 0 to 99 are kept.
            scopeData.ReadIoData = file.IOData.ToList().GetRange(0, file.IoOutCnt);
            scopeData.TimeData = file.Time.ToList().GetRange(0, file.IoOutCnt);
            scopeData.PlsData = file.Pls.ToList().GetRange(0, file.IoOutCnt);
            scopeData.DriverType = file.DriverType;
            // InData, OutData and IODataAxd are optional and are left unset on the ScopeData when
            // the file has none.
            if (file.InData != null)
            {
                scopeData.InData = file.InData.ToList().GetRange(0, file.IoOutCnt);
            }
            if (file.OutData != null)
            {
                scopeData.OutData = file.OutData.ToList().GetRange(0, file.IoOutCnt);
            }
            if (file.IODataAxd != null)
            {
                scopeData.ReadAxdIoData = file.IODataAxd.ToList().GetRange(0, file.IoOutCnt);
            }
            // The data is set before the IO parameters, and ViewChart runs last so it draws with
            // both in place.
            ioView.SetChartData(scopeData);
            ioView.SetIOParam(file.Param);
            ioView.ViewChart();
        }

        // AXRファイル（十字動作）のデータを反映
        public void SetFileData(FileInfos.FileAXR file)
        {
            // Forwards the monitorRchk data with its serial, type, model and version fields.
            // GetRChkView creates that view if needed.
            GetRChkView().SetFileData(file.RchkData, file.Serial, file.DriverType, file.ModelName, file.RomVer);
        }

        // VALRIVEL情報ファイルのデータを反映
        public void SetFileData(FileInfos.FileVALRIVEL file)
        {
            // The value is stored first, and SetDispValue then refreshes the display from it.
            AXInfoControl.AxInfoControl infoView = GetValrivelInfoView();
            infoView.SetAXInfoValue(file.AXInfoValue);
            infoView.SetDispValue();
        }

        // NCプログラムのデータを反映
        public void SetFileData(FileInfos.NCProgram program)
        {
            // NC program files only touch the program view, and the view is created if needed.
            if (this.visualProgramView == null)
            {
                this.visualProgramView = new VisualProgramControl.Program(App.Resource, this._driverInfo);
            }
            ((VisualProgramControl.Program)this.visualProgramView).SetProgramData(program.PrgDic);
        }

        /// <summary>
        /// The lazy getters below create and cache their view on first use and never return null.
        /// GetParamView instead returns the constructor-built param view as it is.
        /// </summary>
        public VisualProgramControl.Program GetProgramView()
        {
            if (this.visualProgramView == null)
            {
                this.visualProgramView = new VisualProgramControl.Program(App.Resource, this._driverInfo);
            }
            return (VisualProgramControl.Program)this.visualProgramView;
        }

        public ParamControl.ParamControl GetParamView()
        {
            return (ParamControl.ParamControl)this.paramView;
        }

        /// <summary>
        /// Read and compare routines create the same point table view on demand, so this getter and
        /// those paths always share one instance.
        /// </summary>
        public PointTableControl.PointTableControl GetPointTableView()
        {
            if (this.pointTableView == null)
            {
                this.pointTableView = new PointTableControl.PointTableControl(App.Resource, this._driverInfo);
            }
            return (PointTableControl.PointTableControl)this.pointTableView;
        }

        /// <summary>
        /// Creating the AIGain helper here also creates the speed view through GetSpeedView.
        /// </summary>
        public AiGainControl.Models.AIGainExecData GetScoreTableData()
        {
            if (this._aiGainClass == null)
            {
                this._aiGainClass = new AiGainControl.AIGain(App.Resource, this._driverInfo, GetSpeedView());
            }
            return this._aiGainClass.GetScoreTableData();
        }

        /// <summary>
        /// The AIGain helper, SetSpeedViewEnabled and ShowAIGainDialog all go through this getter,
        /// so they always work on the view the ribbon shows for monitorSpeed.
        /// </summary>
        public MonitorSpeedControl.MonitorSpeedControl GetSpeedView()
        {
            if (this.monitorSpeedView == null)
            {
                this.monitorSpeedView = new MonitorSpeedControl.MonitorSpeedControl(App.Resource, this._driverInfo);
            }
            return (MonitorSpeedControl.MonitorSpeedControl)this.monitorSpeedView;
        }

        public MonitorFFTControl.MonitorFFT GetFFTView()
        {
            if (this.monitorFFTView == null)
            {
                this.monitorFFTView = new MonitorFFTControl.MonitorFFT(App.Resource, this._driverInfo);
            }
            return (MonitorFFTControl.MonitorFFT)this.monitorFFTView;
        }

        public MonitorIoControl.MonitorIo GetIOView()
        {
            if (this.monitorIoView == null)
            {
                this.monitorIoView = new MonitorIoControl.MonitorIo(App.Resource, this._driverInfo);
            }
            return (MonitorIoControl.MonitorIo)this.monitorIoView;
        }

        /// <summary>
        /// The monitorRchk view obtained here is the same one the Rchk status and stop helpers
        /// check.
        /// </summary>
        public AxRchkControl.AxRchkControl GetRChkView()
        {
            if (this.monitorRchkView == null)
            {
                this.monitorRchkView = new AxRchkControl.AxRchkControl(App.Resource, this._driverInfo);
            }
            return (AxRchkControl.AxRchkControl)this.monitorRchkView;
        }

        /// <summary>
        /// Stored with its concrete type, so no cast is needed on return.
        /// </summary>
        public AXInfoControl.AxInfoControl GetValrivelInfoView()
        {
            if (this.axInfoView == null)
            {
                this.axInfoView = new AXInfoControl.AxInfoControl(App.Resource, this._driverInfo);
            }
            return this.axInfoView;
        }

        // プログラム画面のブロック削除キャンセル確認
        public bool CheckVisualProgram()
        {
            // True means the caller may go on: either no program view exists or its
            // IsCancelDeleteBlock reports false.
            if (this.visualProgramView == null)
            {
                return true;
            }
            if (((VisualProgramControl.Program)this.visualProgramView).IsCancelDeleteBlock())
            {
                return false;
            }
            return true;
        }

        // AIゲイン実行中チェック
        public bool IsAIGainStart()
        {
            // False while no AIGain helper exists, so status polling never creates one.
            if (this._aiGainClass == null)
            {
                return false;
            }
            return this._aiGainClass.IsStart();
        }

        /// <summary>
        /// Builds the AIGain helper if needed before awaiting its check, so this call also prepares
        /// _aiGainClass for ShowAIGainDialog.
        /// </summary>
        public async Task<bool> CheckAIGain()
        {
            if (this._aiGainClass == null)
            {
                this._aiGainClass = new AiGainControl.AIGain(App.Resource, this._driverInfo, GetSpeedView());
            }
            return await this._aiGainClass.CheckAIGain();
        }

        /// <summary>
        /// Requires _aiGainClass to exist already, created by CheckAIGain, ShowScoreTable,
        /// GetScoreTableData or loading a speed file. The current speed view is passed on every
        /// call.
        /// </summary>
        public void ShowAIGainDialog(String fileName)
        {
            this._aiGainClass.ShowAIGainDialog(fileName, GetSpeedView());
        }

        public void ShowScoreTable()
        {
            // Opening the score table creates the helper on demand, around the current speed view.
            if (this._aiGainClass == null)
            {
                this._aiGainClass = new AiGainControl.AIGain(App.Resource, this._driverInfo, GetSpeedView());
            }
            this._aiGainClass.ShowScoreTable();
        }

        /// <summary>
        /// Reports false without creating the helper when it does not exist. IsScoreTableShowWave
        /// behaves the same way.
        /// </summary>
        public bool IsShowScoreTable()
        {
            if (this._aiGainClass == null)
            {
                return false;
            }
            return this._aiGainClass.IsShowScoreTable();
        }

        public bool IsScoreTableShowWave()
        {
            if (this._aiGainClass == null)
            {
                return false;
            }
            return this._aiGainClass.IsScoreTableShowWave();
        }

        /// <summary>
        /// Awaits the FFT view's own AI filter check, creating the FFT view first if needed.
        /// </summary>
        public async Task<bool> CheckAIFilter()
        {
            if (this.monitorFFTView == null)
            {
                this.monitorFFTView = new MonitorFFTControl.MonitorFFT(App.Resource, this._driverInfo);
            }
            return await ((MonitorFFTControl.MonitorFFT)this.monitorFFTView).CheckAIFilter();
        }

        /// <summary>
        /// GetSpeedView creates the speed view if it is missing, so enabling or disabling always
        /// applies to the instance that is later shown.
        /// </summary>
        public void SetSpeedViewEnabled(bool isEnabled)
        {
            GetSpeedView().SetEnabled(isEnabled);
        }

        // パラメータクリア
        public void CrearParam()
        {
            // The three clear helpers act only on views that exist; nothing is created just to be
            // cleared.
            if (this.paramView == null)
            {
                return;
            }
            ((ParamControl.ParamControl)this.paramView).ClearParamData();
        }

        // プログラムクリア
        public void CrearProgram()
        {
            // Clears the program view's data in place. The instance stays cached and keeps its
            // ribbon slot.
            if (this.visualProgramView == null)
            {
                return;
            }
            ((VisualProgramControl.Program)this.visualProgramView).ClearProgramData();
        }

        // ポイントテーブルクリア
        public void CrearPointTable()
        {
            if (this.pointTableView == null)
            {
                return;
            }
            ((PointTableControl.PointTableControl)this.pointTableView).ClearPointTable();
        }
    }
}
