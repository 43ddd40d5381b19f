/*
 * A WPF user control that reads gain and filter parameters from the connected driver through the
 * shared ValrivelComm object and shows them as text, together with status labels derived from
 * those values. The constructor localizes the labels and chooses which rows are shown from the
 * driver type. Pressing the update button runs UpdateWork, which clears the view, checks the
 * connection and driver type, then fills the gain and filter rows from GetGainSetting and
 * GetFFTSetting. GainSettingValue and FFTSettingValue carry every value as a string: an empty
 * string means nothing was read, and "-" marks a value or driver that can't be shown. The public
 * SetView, SetViewGainSpeed, SetViewFilterSpeed and Get methods let a caller fill the view from
 * values it already holds, using the same status rules.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ValrivelCommLibrary;
using ResourceManager;
using ResourceManager.XML;

namespace AxTuningShowControl
{
    /// <summary>
    /// AxTuningShowControl.xaml の相互作用ロジック
    /// </summary>
    public partial class AxTuningShowControl : UserControl
    {
        /// <summary>
        /// Supplies localized strings through getLanguage, the connected driver type, XML parameter
        /// defaults and the comm object. The constructor calls into it at once, so it must be
        /// non-null.
        /// </summary>
        private readonly ResourceManager.ResourceManager _resource;
        /// <summary>
        /// The driver type this view targets. Every layout decision and every read branches on its
        /// DriverType, which is never reassigned after construction.
        /// </summary>
        private readonly DriverInfo _driverInfo;
        /// <summary>
        /// Taken from _resource once in the constructor. Every parameter read in GetParam goes
        /// through it.
        /// </summary>
        private readonly ValrivelComm _valrivelComm;

        /// <summary>
        /// Caption for every message box. Only the public constructor fills it from resources.
        /// </summary>
        private readonly string APP_NAME = string.Empty;

        /// <summary>
        /// Text that GetFFTSetting shows for a set or cleared bit of PRM(66).
        /// </summary>
        private readonly string STR_ON = "ON";
        private readonly string STR_OFF = "OFF";

        /// <summary>
        /// Put in G2 for the AXD modes that have no G2. SetViewGainSpeed also treats a G1 equal to
        /// this value as "nothing to show" and blanks the row.
        /// </summary>
        private readonly string AXD_DRIVER_DEF_VAL = "-";

        /// <summary>
        /// Only builds the XAML tree. The public constructor chains to it so the named elements
        /// exist before their texts and visibility are set.
        /// </summary>
        private AxTuningShowControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Both arguments are kept for the life of the control, and all later reads and layout
        /// choices depend on them.
        /// </summary>
        public AxTuningShowControl(ResourceManager.ResourceManager resource, DriverInfo driverInfo)
            : this()
        {
            _resource = resource;
            _driverInfo = driverInfo;

            APP_NAME = _resource.getLanguage("RES_ID_APPNAME");

            //通信用オブジェクト
            _valrivelComm = _resource.ValrivelComm;

            //表示文字列
            UpdateBtn.Content = _resource.getLanguage("RES_ID_THUNVIE_UPDATE_BTN");
            gain1Tbk.Text = _resource.getLanguage("RES_ID_THUNVIE_GAIN");
            prm121Tbk.Text = _resource.getLanguage("RES_ID_THUNVIE_GAIN_AXD");
            gainStatusTbk.Text = _resource.getLanguage("RES_ID_THUNVIE_GAIN_STATUS");
            prm87Tbk.Text = _resource.getLanguage("RES_ID_THUNVIE_PRM87");
            filterTbk.Text = _resource.getLanguage("RES_ID_THUNVIE_FILTER");
            fftStatusTbk.Text = _resource.getLanguage("RES_ID_THUNVIE_FILTER_STATUS");
            prm62Tbk.Text = _resource.getLanguage("RES_ID_THUNVIE_FILTER_PRM");

            //ステータス非表示
            gainStatusTbk.Visibility = Visibility.Collapsed;
            gainStatusValTbk.Visibility = Visibility.Collapsed;
            fftStatusTbk.Visibility = Visibility.Collapsed;
            fftStatusValTbk.Visibility = Visibility.Collapsed;

            // The first layout follows the driver type. UpdateWork applies it again on each
            // refresh.
            SetViewVisibility(_driverInfo.DriverType);
        }

        /// <summary>
        /// UpdateWork is async void, so this handler returns at its first await and does not wait
        /// for the refresh to finish.
        /// </summary>
        private void UpdateBtn_Click(object sender, RoutedEventArgs e)
        {
            UpdateWork();
        }

        /// <summary>
        /// 状態更新
        /// </summary>
        private async void UpdateWork()
        {
            // The view is blanked before any check, so a failed pre-check or an unsupported driver
            // never leaves values from an earlier read on screen.
            ClearView();
            SetViewVisibility(_driverInfo.DriverType);

            // PreCheck shows its own message when it fails, so the update just stops here.
            if (!await PreCheck())
            {
                return;
            }

            // For an unsupported driver, both panels are filled with "-" from
            // SetNoTargetDriverVal. Their statuses stay empty, so both status rows collapse, and
            // the update time stays blank.
            if (!IsUseDriver(_driverInfo.DriverType))
            {
                MessageBox.Show(Application.Current.MainWindow,
                    _resource.getLanguage("RES_ID_NOT_AXD_MU_XS_TS_TH_TYPE_MESSAGE"), APP_NAME,
                    MessageBoxButton.OK, MessageBoxImage.None);

                var noTargetGainSetting = new GainSettingValue();
                noTargetGainSetting.SetNoTargetDriverVal();
                SetViewGain(noTargetGainSetting);

                var noTargetFftSetting = new FFTSettingValue();
                noTargetFftSetting.SetNoTargetDriverVal();
                SetViewFFT(noTargetFftSetting);

                return;
            }

            //--表示データの更新--

            //更新時間
            //常にEnglish扱いで固定
            updateTimeTbk.Text = DateTime.Now.ToString(ResourceManager.ResourceManager.TIME_FORMAT_STRING, CultureInfo.CreateSpecificCulture(ResourceManager.ResourceManager.LANG_ENGLISH));

            //ゲイン
            var gainSetting = GetGainSetting(_driverInfo.DriverType);
            // Gain values are read before filter values. Each GetParam call waits for its result
            // on the UI thread.
            SetViewGain(gainSetting);

            //FFT
            var fftSetting = GetFFTSetting(_driverInfo.DriverType);
            SetViewFFT(fftSetting);
        }

        /// <summary>
        /// 表示内容をクリア
        /// </summary>
        public void ClearView()
        {
            // Fresh value objects hold only empty strings, so every value box is blanked and both
            // status rows collapse.
            updateTimeTbk.Text = "";

            SetViewGain(new GainSettingValue());
            SetViewFFT(new FFTSettingValue());
        }

        /// <summary>
        /// 表示内容を非表示
        /// </summary>
        /// <param name="driverType"></param>
        private void SetViewVisibility(string driverType)
        {
            
            // AXD drivers show the PRM121 label in place of the gain1 label, hide the PRM87 label
            // and use a different PRM80 label text. Only these label elements are switched here.
            if(DriverTypeManager.IsAXDDriver(driverType) == true)
            {
                gain1Tbk.Visibility = Visibility.Collapsed;
                prm121Tbk.Visibility = Visibility.Visible;
                prm80Tbk.Text = _resource.getLanguage("RES_ID_THUNVIE_PRM80_AXD");
                prm87Tbk.Visibility = Visibility.Collapsed;     // PRM(87～89) は AXD では表示しない
                return;
            }

            prm121Tbk.Visibility = Visibility.Collapsed;
            gain1Tbk.Visibility = Visibility.Visible;
            prm80Tbk.Text = _resource.getLanguage("RES_ID_THUNVIE_PRM80");
            prm87Tbk.Visibility = Visibility.Visible;
        }

        public void SetHeaderPanelCollapsed()
        {
            // Hides the header panel. Nothing in this class shows it again.
            headerPanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// ゲインの設定値をビューへセットする
        /// </summary>
        /// <param name="gainSetting"></param>
        public void SetViewGain(GainSettingValue gainSetting)
        {
            // The branch follows the control's own driver type, not anything in gainSetting. The
            // set of boxes not chosen keeps its previous text. PRM80 to PRM82 are written for both
            // driver kinds.
            if (DriverTypeManager.IsAXDDriver(_driverInfo.DriverType) == true)
            {
                prm121ValTbk.Text = gainSetting.G1;     // G1
                prm122ValTbk.Text = gainSetting.G2;     // G2
                prm120ValTbk.Text = gainSetting.StrDispPRM120;
                prm123ValTbk.Text = gainSetting.StrPRM123;      // ｴﾝｺｰﾀﾞﾌｨﾙﾀ

            }
            else
            {
                gain1ValTbk.Text = gainSetting.G1;     //G1
                gain2ValTbk.Text = gainSetting.G2;     //G2
                prm87ValTbk.Text = gainSetting.StrPRM87;
                prm88ValTbk.Text = gainSetting.StrPRM88;
                prm89ValTbk.Text = gainSetting.StrPRM89;        // ｴﾝｺｰﾀﾞﾌｨﾙﾀ
            }

            // PRM(80～82) / PRM(87～89)
            prm80ValTbk.Text = gainSetting.StrPRM80;
            prm81ValTbk.Text = gainSetting.StrPRM81;
            prm82ValTbk.Text = gainSetting.StrPRM82;
            
            //ステータス
            if (gainSetting.GainStatus == string.Empty)
            {
                // The status label and its value are hidden together whenever GainStatus is
                // exactly the empty string.
                gainStatusTbk.Visibility = Visibility.Collapsed;
                gainStatusValTbk.Visibility = Visibility.Collapsed;
            }
            else
            {
                gainStatusTbk.Visibility = Visibility.Visible;
                gainStatusValTbk.Visibility = Visibility.Visible;
            }
            gainStatusValTbk.Text = gainSetting.GainStatus;
        }

        /// <summary>
        /// ゲインの設定値をビューへセットする
        /// </summary>
        /// <param name="gainSetting"></param>
        public void SetViewGainSpeed(GainSettingValue gainSetting)
        {
            // Unlike SetViewGain, this recomputes the status from values already in gainSetting
            // without reading the driver, and it changes the object passed in. For AXD with
            // getData false, the caller must already have filled PRM120, PRM83, PRM122 and PRM121,
            // plus StrRamPRM120 for the manual mode.
            if (DriverTypeManager.IsAXDDriver(_driverInfo.DriverType) == true)
            {
                GetGainStatusAXD(gainSetting, false);
                // G1 ends up as "-" when the AXD values could not be decoded, or when PRM121
                // itself held "-". The G1, G2, status and PRM120 fields are then blanked, so the
                // row shows empty boxes rather than dashes.
                if (gainSetting.G1 == AXD_DRIVER_DEF_VAL)
                {
                    gainSetting.GainStatus = string.Empty;
                    gainSetting.G1 = string.Empty;
                    gainSetting.G2 = string.Empty;
                    gainSetting.StrDispPRM120 = string.Empty;
                }
                
                prm121ValTbk.Text = gainSetting.G1;     // G1
                prm122ValTbk.Text = gainSetting.G2;     // G2
                prm120ValTbk.Text = gainSetting.StrDispPRM120;
                prm123ValTbk.Text = gainSetting.StrPRM123;      // ｴﾝｺｰﾀﾞﾌｨﾙﾀ
                
            }
            else
            {
                // Derives the status from the G1, G2 and PRM80 to PRM82 strings the caller already
                // put on the object.
                GetGainStatus(gainSetting);
                gain1ValTbk.Text = gainSetting.G1;     //G1
                gain2ValTbk.Text = gainSetting.G2;     //G2
                prm87ValTbk.Text = gainSetting.StrPRM87;
                prm88ValTbk.Text = gainSetting.StrPRM88;
                prm89ValTbk.Text = gainSetting.StrPRM89;        // ｴﾝｺｰﾀﾞﾌｨﾙﾀ
                
            }

            // PRM(80～82) / PRM(87～89)
            prm80ValTbk.Text = gainSetting.StrPRM80;
            prm81ValTbk.Text = gainSetting.StrPRM81;
            prm82ValTbk.Text = gainSetting.StrPRM82;

            //ステータス
            if (gainSetting.GainStatus == string.Empty)
            {
                gainStatusTbk.Visibility = Visibility.Collapsed;
                gainStatusValTbk.Visibility = Visibility.Collapsed;
            }
            else
            {
                gainStatusTbk.Visibility = Visibility.Visible;
                gainStatusValTbk.Visibility = Visibility.Visible;
            }
            gainStatusValTbk.Text = gainSetting.GainStatus;

        }

        /// <summary>
        /// FFTフィルタもしくはノッチフィルタ設定の設定値をビューへセットする
        /// </summary>
        /// <param name="fftSetting"></param>
        public void SetViewFFT(FFTSettingValue fftSetting)
        {
            //LowPath1
            //LowPath2
            //Notch1
            //Notch2
            lowPath1ValTbk.Text = fftSetting.LowPath1;
            // Copies each field into its box unchanged. No status is derived here, so FFTStatus
            // must already be set, for example by GetFFTSetting.
            lowPath2ValTbk.Text = fftSetting.LowPath2;
            notch1ValTbk.Text = fftSetting.Notch1;
            notch2ValTbk.Text = fftSetting.Notch2;

            //PRM(62～65) / PRM(70・71)
            //PrmTbk62
            prm62ValTbk.Text = fftSetting.StrPRM62;
            //PrmTbk63
            prm63ValTbk.Text = fftSetting.StrPRM63;
            //PrmTbk64
            prm64ValTbk.Text = fftSetting.StrPRM64;
            //PrmTbk65
            prm65ValTbk.Text = fftSetting.StrPRM65;
            //PrmTbk70
            prm70ValTbk.Text = fftSetting.StrPRM70;
            //PrmTbk71
            prm71ValTbk.Text = fftSetting.StrPRM71;

            //ステータス
            if (fftSetting.FFTStatus == string.Empty)
            {
                // The status row is visible only when FFTStatus holds text.
                fftStatusTbk.Visibility = Visibility.Collapsed;
                fftStatusValTbk.Visibility = Visibility.Collapsed;
            }
            else
            {
                fftStatusTbk.Visibility = Visibility.Visible;
                fftStatusValTbk.Visibility = Visibility.Visible;
            }
            fftStatusValTbk.Text = fftSetting.FFTStatus;
        }

        /// <summary>
        /// FFTフィルタもしくはノッチフィルタ設定の設定値をビューへセットする
        /// 速度
        /// </summary>
        /// <param name="fftSetting"></param>
        public void SetViewFilterSpeed(FFTSettingValue fftSetting)
        {
            // The six filter parameters are shown as given. GetFFTSetting below then decodes the
            // caller's StrPRM66 and checks the six values against their defaults, without reading
            // the driver.
            prm62ValTbk.Text = fftSetting.StrPRM62;
            //PrmTbk63
            prm63ValTbk.Text = fftSetting.StrPRM63;
            //PrmTbk64
            prm64ValTbk.Text = fftSetting.StrPRM64;
            //PrmTbk65
            prm65ValTbk.Text = fftSetting.StrPRM65;
            //PrmTbk70
            prm70ValTbk.Text = fftSetting.StrPRM70;
            //PrmTbk71
            prm71ValTbk.Text = fftSetting.StrPRM71;


            // GetFFTSetting changes fftSetting in place, so its return value is not needed here.
            // FFTStatus is set only when all six values match their defaults; otherwise it keeps
            // whatever the caller put in it.
            GetFFTSetting(_driverInfo.DriverType, fftSetting);
            //LowPath1
            //LowPath2
            //Notch1
            //Notch2
            lowPath1ValTbk.Text = fftSetting.LowPath1;
            lowPath2ValTbk.Text = fftSetting.LowPath2;
            notch1ValTbk.Text = fftSetting.Notch1;
            notch2ValTbk.Text = fftSetting.Notch2;

            //ステータス
            if (fftSetting.FFTStatus == string.Empty)
            {
                fftStatusTbk.Visibility = Visibility.Collapsed;
                fftStatusValTbk.Visibility = Visibility.Collapsed;
            }
            else
            {
                fftStatusTbk.Visibility = Visibility.Visible;
                fftStatusValTbk.Visibility = Visibility.Visible;
            }
            fftStatusValTbk.Text = fftSetting.FFTStatus;
        }

        /// <summary>
        /// ゲインの設定値をアンプから取得する
        /// </summary>
        /// <param name="driverType"></param>
        /// <param name="showMessage"></param>
        public GainSettingValue GetGainSetting(string driverType, bool showMessage = true)
        {
            // showMessage only matters for MU drivers in GetG1G2. The AXD path reads and decodes
            // its own parameter set and never shows a gain warning.
            var gainSetting = new  GainSettingValue();

            if (DriverTypeManager.IsAXDDriver(driverType) == true)
            {
                GetGainStatusAXD(gainSetting);
            }
            else
            {
                //442のゲイン値
                GetG1G2(driverType, gainSetting, showMessage);

                //442のその他のゲイン値
                gainSetting.StrPRM80 = GetParam(80);
                gainSetting.StrPRM81 = GetParam(81);
                gainSetting.StrPRM82 = GetParam(82);
                gainSetting.StrPRM87 = GetParam(87);
                gainSetting.StrPRM88 = GetParam(88);
                gainSetting.StrPRM89 = GetParam(89);

                // The status check must come after the reads, because it compares G1, G2 and PRM80
                // to PRM82.
                GetGainStatus(gainSetting);
            }

            return gainSetting;
        }

        /// <summary>
        /// G1 G2
        ///     アンプから値を取得する
        ///     ゲインの値を取得する
        /// </summary>
        /// <param name="driverType"></param>
        /// <param name="showMessage"></param>
        /// <param name="gainSetting"></param>
        private void GetG1G2(string driverType, GainSettingValue gainSetting, bool showMessage)
        {
            // MU drivers read G1 from parameter 101 and G2 from parameter 102 and check each with
            // CheckGainVal. If showMessage is true, an invalid value shows a warning and the field
            // stays empty. For example, "16" shows a warning and leaves G1 as "". If showMessage
            // is false, the value is stored even when invalid.
            if (driverType == ResourceManager.ResourceManager.MU_TYPE)
            {
                string strG1 = GetParam(101);
                var parseResult = CheckGainVal(strG1);
                if (showMessage == true && parseResult == false)
                {
                    MessageBox.Show(Application.Current.MainWindow,
                        _resource.getLanguage("RES_ID_THUNVIE_GAIN_ILLEGAL_MESSAGE"), APP_NAME,
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    gainSetting.G1 = strG1;     //G1
                }

                string strG2 = GetParam(102);
                parseResult = CheckGainVal(strG2);
                if (showMessage == true && parseResult == false)
                {
                    MessageBox.Show(Application.Current.MainWindow,
                        _resource.getLanguage("RES_ID_THUNVIE_GAIN_ILLEGAL_MESSAGE"), APP_NAME,
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    gainSetting.G2 = strG2;     //G2
                }
            }
            else
            {
                // Other drivers pack both gains into parameter 1015, read with memFlg true. The
                // first character becomes G1 and the last becomes G2: "80" gives G1 "8" and G2
                // "0", and "123" gives "1" and "3". A one-character or empty value leaves both
                // fields empty.
                string strPrm1015 = GetParam(1015, memFlg: true);

                //値のチェックはしない

                if (strPrm1015.Length > 1)
                {
                    gainSetting.G1 = strPrm1015.Substring(0, 1);                            //G1
                    gainSetting.G2 = strPrm1015.Substring(strPrm1015.Length - 1, 1);        //G2
                }
            }
        }

        /// <summary>
        /// 04R,STベースで、ゲインステータスをどれか一つ表示
        /// </summary>
        /// <param name="gainSetting"></param>
        private void GetGainStatus(GainSettingValue gainSetting)
        {
            // The rules are tried in order, using string equality, so "08" is not "8". G1 8, G2 0
            // with all three PRMs "0" means no adjustment. Any G1/G2 pair other than (0,0) or
            // (8,0) means manual, including two empty, unread values. (0,0) with any nonzero PRM
            // means automatic. Only (8,0) with a nonzero PRM, or (0,0) with all PRMs "0", falls
            // through to an empty status.
            if (gainSetting.G1 == "8" && gainSetting.G2 == "0" &&
                gainSetting.StrPRM80 == "0" && gainSetting.StrPRM81 == "0" && gainSetting.StrPRM82 == "0")
            {
                //ゲイン 調整なし
                gainSetting.GainStatus = _resource.getLanguage("RES_ID_THUNVIE_GAIN_NOADJ");
            }
            else if (!(gainSetting.G1 == "0" && gainSetting.G2 == "0") && !(gainSetting.G1 == "8" && gainSetting.G2 == "0"))
            {
                //ゲイン 手動調整
                gainSetting.GainStatus = _resource.getLanguage("RES_ID_THUNVIE_GAIN_MANUAL");
            }
            else if (gainSetting.G1 == "0" && gainSetting.G2 == "0" &&
                 (gainSetting.StrPRM80 != "0" || gainSetting.StrPRM81 != "0" || gainSetting.StrPRM82 != "0"))
            {
                //ゲイン 自動調整
                gainSetting.GainStatus = _resource.getLanguage("RES_ID_THUNVIE_GAIN_AUTO");
            }
            else
            {
                gainSetting.GainStatus = string.Empty;
            }
        }

        /// <summary>
        /// GainStatusをAXD用に設定
        /// </summary>
        /// <param name="gainSetting"></param>
        private void GetGainStatusAXD(GainSettingValue gainSetting, bool getData = true)
        {
            // When getData is true, the values are read from the driver. PRM80 to PRM82 are read
            // with memFlg true, and the rest are read without it. When getData is false, the
            // fields already on the object are used, and the branches below skip their own reads
            // too.
            if (getData == true) {
                gainSetting.StrPRM80 = GetParam(80, memFlg: true);      // PRM(80 ON/OFF)
                gainSetting.StrPRM81 = GetParam(81, memFlg: true);      // PRM(81 ON/OFF)
                gainSetting.StrPRM82 = GetParam(82, memFlg: true);      // PRM(82 ON/OFF)
                gainSetting.StrPRM123 = GetParam(123);                  // PRM(123 エンコーダフィルタ)
                gainSetting.StrPRM122 = GetParam(122);                  // PRM(122 ゲインモード, G2)
                gainSetting.StrPRM83 = GetParam(83);                    // PRM(83 センシビリティ)
                gainSetting.StrPRM120 = GetParam(120);                  // PRM(120 ダイレクトスピードゲイン)
            }
            // If any of PRM122 and PRM83 (integers) or PRM120 (double, parsed with the current
            // culture) fails to parse, all four display fields become "-". This includes an empty
            // string left by a failed read.
            if (int.TryParse(gainSetting.StrPRM122, out int pram122) == false
                || int.TryParse(gainSetting.StrPRM83, out int pram83) == false
                || double.TryParse(gainSetting.StrPRM120, out double pram120) == false) {
                gainSetting.GainStatus = "-";
                gainSetting.G1 = "-";
                gainSetting.G2 = "-";
                gainSetting.StrDispPRM120 = "-";
            } else if (pram122 == -1 && pram83 == 0 && pram120 == 0.0)
            {
                // PRM122 = -1, PRM83 = 0 and PRM120 = 0.0 means no adjustment. G1 comes from
                // PRM121, G2 is fixed to "-", and the PRM120 already read is displayed.
                gainSetting.GainStatus = _resource.getLanguage("RES_ID_THUNVIE_GAIN_NOADJ");
                if (getData == true)
                {
                    gainSetting.StrPRM121 = GetParam(121);  // PRM(121 スピードループゲイン, 統合G1)
                }
                gainSetting.G1 = gainSetting.StrPRM121;     // G1 = PRM(121 スピードループゲイン, 統合G1)
                gainSetting.G2 = AXD_DRIVER_DEF_VAL;        // "-"固定
                gainSetting.StrDispPRM120 = gainSetting.StrPRM120;

            }
            else if(0 <= pram122)     // PRM(122 >= 0) 手動調整
            {
                // Any PRM122 of 0 or more counts as manual, whatever PRM83 and PRM120 hold. G2
                // shows the PRM122 text as is, for example "3".
                gainSetting.GainStatus = _resource.getLanguage("RES_ID_THUNVIE_GAIN_MANUAL");
                if (getData == true)
                {
                    gainSetting.StrPRM121 = GetParam(121);  //PRM(121 スピードループゲイン, G1)
                }
                gainSetting.G1 = gainSetting.StrPRM121;     // G1 = PRM(121 スピードループゲイン)
                gainSetting.G2 = gainSetting.StrPRM122;     // G2 = PRM(122 ゲインモード)

                if (getData == true)
                {
                    // Only this mode displays PRM120 read with memFlg true. The other modes
                    // display the PRM120 read without it.
                    gainSetting.StrRamPRM120 = GetParam(120, memFlg: true);
                }
                gainSetting.StrDispPRM120 = gainSetting.StrRamPRM120;
            }
            else if (pram122 == -1 && pram83 != 0)     // PRM(122 == -1) && PRM(83 != 0) 自動調整
            {
                // PRM122 = -1 with any nonzero PRM83 means automatic, whatever the value of
                // PRM120.
                gainSetting.GainStatus = _resource.getLanguage("RES_ID_THUNVIE_GAIN_AUTO");
                if (getData == true)
                {
                    gainSetting.StrPRM121 = GetParam(121);  // PRM(121 スピードループゲイン, G1)
                }
                gainSetting.G1 = gainSetting.StrPRM121;     // G1 = PRM(121 スピードループゲイン, G1)
                gainSetting.G2 = AXD_DRIVER_DEF_VAL;        // G2 = "-"固定 PRM(122 == -1)
                gainSetting.StrDispPRM120 = gainSetting.StrPRM120;
            }
            else if (pram122 == -1 && pram83 == 0 && pram120 != 0.0)   // PRM(122 == -1) && PRM(83 == 0) && PRM(120 != 0) ダイレクトゲイン入力
            {
                // PRM122 = -1, PRM83 = 0 and a nonzero PRM120, for example 1.5, means direct gain
                // input.
                gainSetting.GainStatus = _resource.getLanguage("RES_ID_THUNVIE_GAIN_DIRECT_INPUT");
                if (getData == true)
                {
                    gainSetting.StrPRM121 = GetParam(121);
                }
                gainSetting.G1 = gainSetting.StrPRM121;     // G1 = PRM(121 スピードループゲイン, G1)
                gainSetting.G2 = AXD_DRIVER_DEF_VAL;        // G2 = "-"固定 PRM(122 == -1)
                gainSetting.StrDispPRM120 = gainSetting.StrPRM120;
            }
            else
            {
                // Every PRM83/PRM120 pair with PRM122 = -1 is handled above, as is every PRM122 of
                // 0 or more. So only a PRM122 below -1, such as -2, reaches this branch.
                gainSetting.GainStatus = "-";
                gainSetting.G1 = "-";
                gainSetting.G2 = "-";
                gainSetting.StrDispPRM120 = "-";
            }
        }

        /// <summary>
        /// FFT設定の設定値をアンプから取得する
        /// </summary>
        /// <param name="driverType"></param>
        public FFTSettingValue GetFFTSetting(string driverType, FFTSettingValue fftSetting = null)
        {
            // A null argument means read all seven parameters from the driver. A supplied object
            // is used as is, so the caller must have filled StrPRM66 and the six filter
            // parameters.
            if (fftSetting == null)
            {
                fftSetting = new FFTSettingValue();

                fftSetting.StrPRM66 = GetParam(66);     //PRM(66)

                fftSetting.StrPRM62 = GetParam(62);     //PRM(62)
                fftSetting.StrPRM63 = GetParam(63);     //PRM(63)
                fftSetting.StrPRM64 = GetParam(64);     //PRM(64)
                fftSetting.StrPRM65 = GetParam(65);     //PRM(65)
                fftSetting.StrPRM70 = GetParam(70);     //PRM(70)
                fftSetting.StrPRM71 = GetParam(71);     //PRM(71)
            }

            //--取得したPRM(66)からFFTステータス作成--
            if (fftSetting.StrPRM66 != string.Empty)
            {
                // Bits 0 to 3 of PRM(66) switch LowPath1, LowPath2, Notch1 and Notch2. For
                // example, "5" (binary 0101) gives ON, OFF, ON, OFF. Unparsable text leaves the
                // value 0, so all four read OFF. An empty StrPRM66 skips this block and leaves the
                // four fields unchanged.
                uint iPram66Val;
                uint.TryParse(fftSetting.StrPRM66, out iPram66Val);
                //LowPath1
                if ((iPram66Val & (uint)0x1) == 0x01)
                {
                    fftSetting.LowPath1 = STR_ON;
                }
                else
                {
                    fftSetting.LowPath1 = STR_OFF;
                }
                //LowPath2
                if ((iPram66Val >> 1 & (uint)0x1) == 0x01)
                {
                    fftSetting.LowPath2 = STR_ON;
                }
                else
                {
                    fftSetting.LowPath2 = STR_OFF;
                }
                //Notch1
                if ((iPram66Val >> 2 & (uint)0x1) == 0x01)
                {
                    fftSetting.Notch1 = STR_ON;
                }
                else
                {
                    fftSetting.Notch1 = STR_OFF;
                }
                //Notch2
                if ((iPram66Val >> 3 & (uint)0x1) == 0x01)
                {
                    fftSetting.Notch2 = STR_ON;
                }
                else
                {
                    fftSetting.Notch2 = STR_OFF;
                }
            }

            //--　取得したPRM(62～65),PRM(70・71)からFFTステータス作成 　--

            var defCount = 0;

            // The default values come from the XML info for this driver type. If none is found,
            // GetIsDefaultSame always returns false, so FFTStatus is never set.
            XmlParamInfo xmlParamInfo = _resource.GetXmlParamInfo(driverType);

            //PRM(62)
            if (GetIsDefaultSame(fftSetting.StrPRM62, xmlParamInfo, 62))
            {
                defCount++;
            }

            //PRM(63)
            if (GetIsDefaultSame(fftSetting.StrPRM63, xmlParamInfo, 63))
            {
                defCount++;
            }

            //PRM(64)
            if (GetIsDefaultSame(fftSetting.StrPRM64, xmlParamInfo, 64))
            {
                defCount++;
            }

            //PRM(65)
            if (GetIsDefaultSame(fftSetting.StrPRM65, xmlParamInfo, 65))
            {
                defCount++;
            }

            //PRM(70)
            if (GetIsDefaultSame(fftSetting.StrPRM70, xmlParamInfo, 70))
            {
                defCount++;
            }

            //PRM(71)
            if (GetIsDefaultSame(fftSetting.StrPRM71, xmlParamInfo, 71))
            {
                defCount++;
            }

            //全て出荷時設定値
            if (defCount == 6)
            {
                // The status is set only when all six parameters match their defaults, and it uses
                // the same "no adjustment" text as the gain status. Otherwise FFTStatus keeps its
                // earlier value, which is empty for a fresh object, so the status row collapses.
                fftSetting.FFTStatus = _resource.getLanguage("RES_ID_THUNVIE_GAIN_NOADJ");
            }

            return fftSetting;
        }

        /// <summary>
        /// 出荷値チェックメソッド
        /// </summary>
        /// <param name="prmVal"></param>
        /// <param name="xmlParamInfo"></param>
        /// <param name="prmNo"></param>
        /// <returns></returns>
        private static bool GetIsDefaultSame(string prmVal, XmlParamInfo xmlParamInfo, int prmNo)
        {
            // Without XML info, no value can be compared, so nothing counts as a default.
            if(xmlParamInfo == null)
            {
                return false;
            }

            XmlParam xmlParam = xmlParamInfo.GetParamInfo(prmNo);
            bool isDefaultSame = false;

            // Integer parameters are compared as text, so "10" matches a default of "10" but "010"
            // does not.
            if (xmlParam.ValueType == xmlParamInfo.ValueTypeInt && xmlParam.InitValueIntStr == prmVal)
            {
                isDefaultSame = true;
            }

            // Double parameters are compared numerically. A failed parse leaves 0, so an empty or
            // unread value matches a default of 0.0.
            if (xmlParam.ValueType == xmlParamInfo.ValueTypeDouble)
            {
                double iPrm62Val;
                double.TryParse(prmVal, out iPrm62Val);
                if (xmlParam.InitValueDouble == iPrm62Val)
                {
                    isDefaultSame = true;
                }
            }

            return isDefaultSame;
        }

        /// <summary>
        /// パラメータ取得
        /// </summary>
        /// <param name="prmNum"></param>
        /// <param name="memFlg"></param>
        /// <returns></returns>
        private string GetParam(int prmNum, bool memFlg = false)
        {
            // Returns the reply value only when the result is OK. Any other result gives an empty
            // string, which the callers treat as "not read". memFlg is passed to L9_ParamDataOut
            // unchanged.
            string ret = string.Empty;
            ValrivelCommResult result = _valrivelComm.L9_ParamDataOut(prmNum, memFlg);
            if (result.Result == CONNECT_RESULT.OK)
            {
                ret = result.Value;
            }

            return ret;
        }

        /// <summary>
        /// ゲイン値チェック
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        private static bool CheckGainVal(string val)
        {
            // An empty value, as from a failed read, is accepted, so it causes no warning.
            if (val == string.Empty)
            {
                return true;
            }

            // Only the exact texts "0" to "15" pass. " 7", "07" and "16" are rejected.
            for (var i = 0; i <= 15; i++)
            {
                if (val == i.ToString())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 実行前チェック
        /// </summary>
        /// <returns></returns>
        private async Task<bool> PreCheck()
        {
            // The connection is checked first, and the driver-type check runs only when a
            // connection is open. A false result from either ends the update in UpdateWork.
            if (!_valrivelComm.IsOpen())
            {
                MessageBox.Show(Application.Current.MainWindow,
                    _resource.getLanguage("RES_ID_NOT_CONNECT_MESSAGE"), APP_NAME,
                    MessageBoxButton.OK, MessageBoxImage.None);
                return false;
            }

            if (!await DriverTypeManager.ChkDriverTypeAsync(_resource.ConnectDriverType, _driverInfo.DriverType, _resource, "RES_ID_DRIVER_TYPE_WARNING"))
            {
                return false;
            }

            return true;
        }

        private static bool IsUseDriver(string driverType)
        {
            // TS, TH, XS, MU and every AXD type are supported. Any other type makes UpdateWork
            // show a message and fill the panels with "-".
            if (driverType == ResourceManager.ResourceManager.TS_TYPE ||
                driverType == ResourceManager.ResourceManager.TH_TYPE ||
                driverType == ResourceManager.ResourceManager.XS_TYPE ||
                driverType == ResourceManager.ResourceManager.MU_TYPE ||
                DriverTypeManager.IsAXDDriver(driverType) == true)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }

    /// <summary>
    /// All fields start empty, so a fresh instance blanks every gain box, and its empty GainStatus
    /// collapses the status row.
    /// </summary>
    public class GainSettingValue
    {
        private readonly string NOTARGET_DRIVER_VAL = "-";

        public string G1 { get; set; } = string.Empty;
        public string G2 { get; set; } = string.Empty;
        public string StrPRM80 { get; set; } = string.Empty;
        public string StrPRM81 { get; set; } = string.Empty;
        public string StrPRM82 { get; set; } = string.Empty;
        public string StrPRM87 { get; set; } = string.Empty;
        public string StrPRM88 { get; set; } = string.Empty;
        public string StrPRM89 { get; set; } = string.Empty;
        public string StrDispPRM120 { get; set; } = string.Empty;
        public string StrPRM123 { get; set; } = string.Empty;

        // AXD 用
        public string StrPRM120 { get; set; } = string.Empty;
        /// <summary>
        /// StrRamPRM120 is filled only in the AXD manual branch, and only then shown through
        /// StrDispPRM120. The other AXD fields feed the mode decision in GetGainStatusAXD.
        /// </summary>
        public string StrRamPRM120 { get; set; } = string.Empty;
        public string StrPRM83 { get; set; } = string.Empty;
        public string StrPRM122 { get; set; } = string.Empty;
        public string StrPRM121 { get; set; } = string.Empty;
        public string GainStatus { get; set; } = string.Empty;

        /// <summary>
        /// 対象のドライバが接続されていない場合の表示設定
        /// </summary>
        public void SetNoTargetDriverVal()
        {
            // Every displayed field becomes "-", while GainStatus is left empty so the status row
            // stays hidden. The AXD raw fields PRM120, PRM83, PRM122, PRM121 and StrRamPRM120 are
            // not touched.
            G1 = NOTARGET_DRIVER_VAL;
            G2 = NOTARGET_DRIVER_VAL;
            StrPRM80 = NOTARGET_DRIVER_VAL;
            StrPRM81 = NOTARGET_DRIVER_VAL;
            StrPRM82 = NOTARGET_DRIVER_VAL;
            StrPRM87 = NOTARGET_DRIVER_VAL;
            StrPRM88 = NOTARGET_DRIVER_VAL;
            StrPRM89 = NOTARGET_DRIVER_VAL;
            StrDispPRM120 = NOTARGET_DRIVER_VAL;
            StrPRM123 = NOTARGET_DRIVER_VAL;

            GainStatus = string.Empty;
        }
    }

    /// <summary>
    /// Holds the filter parameters as strings. An empty string means not read, and FFTStatus stays
    /// empty unless all six filter values match their defaults.
    /// </summary>
    public class FFTSettingValue
    {
        private readonly string NOTARGET_DRIVER_VAL = "-";

        //PRM(66)
        public string StrPRM66 { get; set; } = string.Empty;

        /// <summary>
        /// These four are derived from the bits of StrPRM66 by GetFFTSetting. They hold STR_ON,
        /// STR_OFF or "-".
        /// </summary>
        public string LowPath1 { get; set; } = string.Empty;
        public string LowPath2 { get; set; } = string.Empty;
        public string Notch1 { get; set; } = string.Empty;
        public string Notch2 { get; set; } = string.Empty;
        public string StrPRM62 { get; set; } = string.Empty;
        public string StrPRM63 { get; set; } = string.Empty;
        public string StrPRM64 { get; set; } = string.Empty;
        public string StrPRM65 { get; set; } = string.Empty;
        public string StrPRM70 { get; set; } = string.Empty;
        public string StrPRM71 { get; set; } = string.Empty;
        public string FFTStatus { get; set; } = string.Empty;

        /// <summary>
        /// 対象のドライバが接続されていない場合の表示設定
        /// </summary>
        public void SetNoTargetDriverVal()
        {
            // StrPRM66 is left as it is, and FFTStatus is emptied so the status row collapses.
            LowPath1 = NOTARGET_DRIVER_VAL;
            LowPath2 = NOTARGET_DRIVER_VAL;
            Notch1 = NOTARGET_DRIVER_VAL;
            Notch2 = NOTARGET_DRIVER_VAL;
            StrPRM62 = NOTARGET_DRIVER_VAL;
            StrPRM63 = NOTARGET_DRIVER_VAL;
            StrPRM64 = NOTARGET_DRIVER_VAL;
            StrPRM65 = NOTARGET_DRIVER_VAL;
            StrPRM70 = NOTARGET_DRIVER_VAL;
            StrPRM71 = NOTARGET_DRIVER_VAL;
            FFTStatus = string.Empty;
        }
    }
}
