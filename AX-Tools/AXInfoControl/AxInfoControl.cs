/*
 * Shows one axis's configuration and alarm state, read from a connected VALRIVEL, in a WPF
 * control. The constructor stores the resource manager, its comm object and the driver info,
 * builds a map from alarm code to message id, then shows placeholder values and sets which fields
 * are visible for the driver type. On the read button the control checks the connection and the
 * driver type. It then fills a fresh AXInfoValue through ReadVALRIVELInfo, and SetDispValue
 * formats the alarm strings before copying every field into the text boxes. _axInfoValue is shared
 * by all of these and can also be fetched or replaced from outside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using ValrivelCommLibrary;
using ResourceManager;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using UserControl = System.Windows.Controls.UserControl;

namespace AXInfoControl
{
    public partial class AxInfoControl : UserControl
    {
        private ResourceManager.ResourceManager _resource;
        private ValrivelComm _valrivelComm;
        private readonly string AppName;
        private DriverInfo _driverInfo;
        private AXInfoValue _axInfoValue;
        /// <summary>
        /// Placeholder text that a fresh AXInfoValue puts in every field except the four alarm
        /// fields, which start empty.
        /// </summary>
        private readonly string INIT_VALUE;
        /// <summary>
        /// Alarm code of two or three characters mapped to a message id, loaded for the current
        /// driver type.
        /// </summary>
        private Dictionary<string, string> _almCodeDic;
        /// <summary>
        /// Set before each optional read and kept when that read fails or does not apply;
        /// ConvertAlmDispValue compares against it to skip formatting.
        /// </summary>
        private readonly string NA_ERR = "N/A";

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public AxInfoControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// コンストラクタ(その他)
        /// </summary>
        /// <param name="resource"></param>
        /// <param name="driverInfo"></param>
        public AxInfoControl(ResourceManager.ResourceManager resource, DriverInfo driverInfo)
            : this()
        {
            _resource = resource;
            _valrivelComm = _resource.ValrivelComm;
            _driverInfo = driverInfo;

            AppName = _resource.getLanguage("RES_ID_APPNAME");
            INIT_VALUE = _resource.getLanguage("RES_ID_AXINFO_DEFAULT_VALUE");
            SetAlmCodeDic();

            // SetAxInfoValue reads _axInfoValue, so the placeholder object has to exist before the
            // controls are filled.
            _axInfoValue = new AXInfoValue(INIT_VALUE);
            SetAxInfoValue();
            SetVisibility();
        }

        /// <summary>
        /// 警報コード辞書
        /// </summary>
        private void SetAlmCodeDic()
        {
            // Rebuilt from scratch on each call so codes from another driver type do not linger;
            // with no XML info the map stays empty, and GetAlmInfo then appends no messages.
            _almCodeDic = new Dictionary<string, string>();
            var xmlValrivelInfArm = _resource.GetXmlVALRIVELInfo(_driverInfo.DriverType);
            if (xmlValrivelInfArm == null)
            {
                return;
            }
            foreach (var infoArm in xmlValrivelInfArm.AlmInfos)
            {
                // A repeated code replaces the earlier entry instead of throwing.
                _almCodeDic[infoArm.AlmCode] = infoArm.MsgId;
            }
        }

        private void SetVisibility()
        {
            // AXD drivers show the driver serial and hide gain and resolver version, and other
            // drivers do the reverse, matching which of DriverSerial and ResolvSoftVer
            // ReadVALRIVELInfo actually reads.
            if (DriverTypeManager.IsAXDDriver(_driverInfo.DriverType))
            {
                GainGroup.Visibility = System.Windows.Visibility.Collapsed;
                ResolvVerText.Visibility = System.Windows.Visibility.Collapsed;
                DriverSerialText.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                GainGroup.Visibility = System.Windows.Visibility.Visible;
                ResolvVerText.Visibility = System.Windows.Visibility.Visible;
                DriverSerialText.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 読込みボタン 押下時イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void ReadBtn_Click(object sender, RoutedEventArgs e)
        {
            // Redone on every click so the map and layout follow the current
            // _driverInfo.DriverType.
            SetAlmCodeDic();
            SetVisibility();

            // VALRIVELが繋がっているか
            if (_valrivelComm.IsOpen() == false)
            {
                MessageBox.Show(Application.Current.MainWindow, _resource.getLanguage("RES_ID_NOT_CONNECT_MESSAGE"), AppName, MessageBoxButton.OK, MessageBoxImage.None);
                return;
            }

            // ドライバ判定
            if (!await DriverTypeManager.ChkDriverTypeAsync(_resource.ConnectDriverType, _driverInfo.DriverType, _resource, "RES_ID_DRIVER_TYPE_WARNING"))
            {
                // If the driver type check fails, nothing is read and the display keeps its
                // previous values.
                return;
            }

            ReadVALRIVELInfo();
            SetDispValue();
        }

        /// <summary>
        /// VALRIVELからデータを取得する
        /// </summary>
        private void ReadVALRIVELInfo()
        {
            // A fresh object means no value from an earlier read survives; any field not assigned
            // below keeps the placeholder.
            _axInfoValue = new AXInfoValue(INIT_VALUE);

            // ModelName
            _axInfoValue.ModelName = _resource.ModelName;

            // MotorSerial
            _axInfoValue.MotorSerial = _valrivelComm.L9_ParamDataOut(1005, true).Value;

            // DriverSerialNo
            _axInfoValue.DriverSerialNo = _valrivelComm.L9_ParamDataOut(1004, true).Value;

            // MotorSoftVer
            _axInfoValue.MotorSoftVer = _valrivelComm.L9_ParamDataOut(1003, true).Value;

            // CurOffset
            _axInfoValue.CurOffset = _valrivelComm.L9_ParamDataOut(1007, true).Value;

            // OriginOffset
            _axInfoValue.OriginOffset = _valrivelComm.L9_ParamDataOut(1008, true).Value;

            // DriverType
            _axInfoValue.DriverType = _driverInfo.DriverType;

            // DriverVer
            _axInfoValue.DriverSoftVer = _valrivelComm.L9_ParamDataOut(1001, true).Value;

            // ResolvSoftVer
            _axInfoValue.ResolvSoftVer = NA_ERR;

            // DriverSerialL9
            _axInfoValue.DriverSerial = NA_ERR;
            // Only one of these two fields is read per driver type; the other stays N/A.
            if (DriverTypeManager.IsAXDDriver(_driverInfo.DriverType))
            {
                _axInfoValue.DriverSerial = _valrivelComm.L9_ParamDataOut(1023, true).Value;
            }
            else
            {
                _axInfoValue.ResolvSoftVer = _valrivelComm.L9_ParamDataOut(1002, true).Value;
            }

            // NcPrgDir
            _axInfoValue.NcPrgDir = _valrivelComm.L13_NcProgNumDirectoryOut().Value;

            // GainSW
            _axInfoValue.GainSW = NA_ERR;
            // Gain is only read for TS/TH/MU/XS drivers and stays N/A for all others.
            if (IsTargetDriver())
            {
                var res = _valrivelComm.L9_ParamDataOut(1015, true);
                if (res.Result == CONNECT_RESULT.SUCCESS)
                {
                    // A hyphen goes after the first character, so a value of "12" is shown as
                    // "1-2".
                    _axInfoValue.GainSW = res.Value.Insert(1, "-");
                }
            }

            // AlmInfo
            _axInfoValue.AlmInfoL22 = NA_ERR;
            // An unsuccessful alarm read leaves N/A, which ConvertAlmDispValue then shows
            // unchanged.
            ValrivelCommResult resAlmInfo = _valrivelComm.L22_AlarmNumOut();
            if (resAlmInfo.Result == CONNECT_RESULT.SUCCESS)
            {
                _axInfoValue.AlmInfoL22 = resAlmInfo.Value;
            }

            // AlmHis
            _axInfoValue.AlmHis = NA_ERR;
            ValrivelCommResult resAlmHis = _valrivelComm.L91_AlarmHistoryOut();
            if (resAlmHis.Result == CONNECT_RESULT.SUCCESS)
            {
                _axInfoValue.AlmHis = resAlmHis.Value;
            }
        }

        /// <summary>
        /// 表示データのコントロール設定
        /// </summary>
        public void SetDispValue()
        {
            // 警報情報の変換
            ConvertAlmDispValue();

            // 表示値設定
            SetAxInfoValue();
        }

        /// <summary>
        /// AX構成情報コントロールへ値を設定
        /// </summary>
        private void SetAxInfoValue()
        {
            // MODEL
            ModelText.Text = _axInfoValue.ModelName;

            // MOT.S/NO
            MotorSerText.Text = _axInfoValue.MotorSerial;

            // DRV.S/NO
            DriverSerText.Text = _axInfoValue.DriverSerialNo;

            // MOT.VER.
            MotorVerText.Text = _axInfoValue.MotorSoftVer;

            // CUR.OFFSET
            CurOffsetText.Text = _axInfoValue.CurOffset;

            // ORG.OFFSET
            OriginOffsetText.Text = _axInfoValue.OriginOffset;

            // DRIVER
            DriverText.Text = _axInfoValue.DriverType;

            // DRV.S/NO
            DriverSerialText.Text = _axInfoValue.DriverSerial;

            // DRV.VER
            DriverVerText.Text = _axInfoValue.DriverSoftVer;

            // RES.VER
            ResolvVerText.Text = _axInfoValue.ResolvSoftVer;

            // PRG.DIR
            PrgDicText.Text = _axInfoValue.NcPrgDir;

            // GAIN
            GainText.Text = _axInfoValue.GainSW;

            // ALARM
            AlmInfoText.Text = _axInfoValue.DispAlmInfoL22;

            // ALARM HISTORY
            AlmHistext.Text = _axInfoValue.DispAlmHis;
        }

        /// <summary>
        /// 警報情報の変換
        /// </summary>
        private void ConvertAlmDispValue()
        {
            // The raw value is copied first so that N/A is displayed as it is.
            _axInfoValue.DispAlmInfoL22 = _axInfoValue.AlmInfoL22;
            if (_axInfoValue.AlmInfoL22 != NA_ERR)
            {
                // Target and AXD drivers get a message id per code; for other drivers each space
                // only gains a line break, so "A1 B2 " becomes "A1 \r\nB2 \r\n".
                if (IsTargetDriver() ||
                    ResourceManager.DriverTypeManager.IsAXDDriver(_driverInfo.DriverType))
                {
                    _axInfoValue.DispAlmInfoL22 = GetAlmInfo(_axInfoValue.AlmInfoL22);
                }
                else
                {
                    _axInfoValue.DispAlmInfoL22 = _axInfoValue.AlmInfoL22.Replace(" ", " \r\n");
                }
            }

            _axInfoValue.DispAlmHis = _axInfoValue.AlmHis;
            if (_axInfoValue.AlmHis != NA_ERR)
            {
                // Keeps the first two characters of each entry and skips any further characters up
                // to the next space. For example, "12x 34 " builds cd "12", skips 'x', emits "12
                // \r\n" at the space, then emits "34 \r\n". An entry with no trailing space is
                // dropped.
                var val = string.Empty;
                var cd = string.Empty;
                var his = _axInfoValue.AlmHis;
                for (int i = 0; i < his.Length; i++)
                {
                    char c = his[i];
                    if (cd.Length < 2)
                    {
                        cd += c.ToString();
                    }
                    else
                    {
                        if (c == ' ')
                        {
                            val += cd + c + "\r\n";
                            cd = string.Empty;
                        }
                    }
                }
                _axInfoValue.DispAlmHis = val;
            }
        }

        /// <summary>
        /// 警報情報の取得
        /// </summary>
        private string GetAlmInfo(string almInfo)
        {
            var inf = string.Empty;

            // The lookbehind split keeps the trailing space on each piece, so "A12 B3 " yields
            // "A12 " and "B3 ", and the empty tail is filtered out. A last piece without a space
            // fails the Contains check and is dropped.
            foreach (var item in Regex.Split(almInfo, @"(?<= )").Where(x => x != string.Empty).ToArray())
            {
                if (item.Contains(" "))
                {
                    inf += item;
                    // The three-character prefix still includes the space for a two-character
                    // code. For "B3 ", code3 is "B3 " and misses, so code2 "B3" is tried next. For
                    // "A12 ", code3 "A12" is tried first.
                    string code3 = 3 <= item.Length ? item.Substring(0, 3) : string.Empty;
                    string code2 = 2 <= item.Length ? item.Substring(0, 2) : string.Empty;
                    if (_almCodeDic.ContainsKey(code3))
                    {
                        inf += ":" + _almCodeDic[code3];
                    }
                    else if (_almCodeDic.ContainsKey(code2))
                    {
                        inf += ":" + _almCodeDic[code2];
                    }
                    else if (_almCodeDic.ContainsKey(string.Empty)) // 条件を満たす警報コードが存在しない場合
                    {
                        // An entry under the empty key, if the XML defines one, acts as the
                        // message for codes that match nothing else.
                        inf += ":" + _almCodeDic[string.Empty];
                    }
                    // Every entry ends its own line, whether or not a message was found.
                    inf += "\r\n";
                }
            }

            return inf;
        }

        /// <summary>
        /// 対象ドライバ(TS/TH/MU/XS)かどうか
        /// </summary>
        /// <returns></returns>
        private bool IsTargetDriver()
        {
            // Exact string comparison against the four type constants.
            return _driverInfo.DriverType == ResourceManager.ResourceManager.TS_TYPE ||
                   _driverInfo.DriverType == ResourceManager.ResourceManager.TH_TYPE ||
                   _driverInfo.DriverType == ResourceManager.ResourceManager.MU_TYPE ||
                   _driverInfo.DriverType == ResourceManager.ResourceManager.XS_TYPE;
        }

        /// <summary>
        /// AX構成情報取得
        /// </summary>
        /// <returns></returns>
        public AXInfoValue GetAXInfoValue()
        {
            // This only happens after the parameterless constructor. In that case INIT_VALUE was
            // never assigned either, so the placeholder fields come out null.
            if (_axInfoValue == null)
            {
                _axInfoValue = new AXInfoValue(INIT_VALUE);
            }

            return _axInfoValue;
        }

        /// <summary>
        /// AX構成情報設定
        /// </summary>
        /// <param name="value"></param>
        public void SetAXInfoValue(AXInfoValue value)
        {
            // Stores the reference without touching the controls. SetDispValue must run to show
            // it, and that call also recomputes the display alarm fields from AlmInfoL22 and
            // AlmHis.
            _axInfoValue = value;
        }
    }
}
