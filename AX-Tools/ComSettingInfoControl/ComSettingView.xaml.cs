/*
 * Shows the communication status and identity of a connected driver: connection state, port,
 * driver type, model name, serial number and interface type. The ResourceManager passed to the
 * constructor supplies the shared communication object and the localized text. Every label starts
 * at a placeholder, and values are read only when the update button is clicked. A refresh first
 * checks that the port is open and that the driver type matches. It then sends commands in order
 * and stops at the first result other than NONE, so later labels keep the placeholder.
 */
using ValrivelCommLibrary;
using ResourceManager;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace ComSettingInfoControl
{
    /// <summary>
    /// ComSettingView.xaml の相互作用ロジック
    /// </summary>
    public partial class ComSettingView : UserControl
    {
        private readonly ResourceManager.ResourceManager _resource;
        private readonly DriverInfo _driverInfo;
        private readonly ValrivelComm _valrivelComm;
        /// <summary>
        /// Placeholder shown in every label until a refresh fills it in.
        /// </summary>
        private readonly string INIT_VAL = "-";
        private readonly string APP_NAME = String.Empty;
        #region コンストラクタ
        /// <summary>
        /// Only builds the XAML tree. The public constructor chains to it, so InitializeComponent
        /// runs before SetInitView touches the labels.
        /// </summary>
        private ComSettingView()
        {
            InitializeComponent();

        }

        public ComSettingView(ResourceManager.ResourceManager resource, DriverInfo driverInfo) : this()
        {
            this._resource = resource;
            this._driverInfo = driverInfo;
            // Used as the message box title. It can be reassigned here because readonly fields may
            // be set in a constructor.
            this.APP_NAME = _resource.getLanguage("RES_ID_APPNAME");
            this._valrivelComm = _resource.ValrivelComm;
            SetInitView();
        }
        #endregion

        /// <summary>
        /// テキストの初期化
        /// </summary>
        private void SetInitView()
        {
            txtDateTime.Text = "";
            ConnectCheck.Content = INIT_VAL;
            ComPort.Content = INIT_VAL;
            DriverType.Content = INIT_VAL;
            ModelName.Content = INIT_VAL;
            SerialNo.Content = INIT_VAL;
            IFSpec.Content = INIT_VAL;
        }

        /// <summary>
        /// Returns false after showing a message if the port is not open. Otherwise it passes the
        /// connected driver type and the type this view was built for to DriverTypeManager, with a
        /// warning resource key. The result is true only when both checks pass.
        /// </summary>
        private async Task<bool> PreCheckAsync()
        {
            if (!_valrivelComm.IsOpen())
            {
                MessageBox.Show(Application.Current.MainWindow,
                            _resource.getLanguage("RES_ID_NOT_CONNECT_MESSAGE"),
                            APP_NAME, MessageBoxButton.OK, MessageBoxImage.None);
                return false;
            }

            if (!await DriverTypeManager.ChkDriverTypeAsync(_resource.ConnectDriverType, _driverInfo.DriverType, _resource,
                "RES_ID_DRIVER_TYPE_WARNING"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// [更新] ボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Update_Click(object sender, RoutedEventArgs e)
        {
            await UpdateWorkAsync();
        }

        async Task UpdateWorkAsync()
        {
            // Resets the labels first, so a failed or partial refresh never leaves values from an
            // earlier run on screen.
            SetInitView();
            if (!await PreCheckAsync())
            {
                // 事前チェックエラー
                return;
            }

            // 更新日時設定
            txtDateTime.Text = DateTime.Now.ToString(ResourceManager.ResourceManager.TIME_FORMAT_STRING,
                                                        System.Globalization.CultureInfo.CreateSpecificCulture(ResourceManager.ResourceManager.LANG_ENGLISH));

            ConnectCheck.Content = "OK";
            ComPort.Content = _valrivelComm.GetPortName();

            ValrivelCommResult valrivelCommResult;
            string strCmd;

            valrivelCommResult = _valrivelComm.L88_ModelInformation();
            // Any result other than NONE ends the refresh here, leaving the remaining labels at
            // "-".
            if (valrivelCommResult.Result != ValrivelCommLibrary.CONNECT_RESULT.NONE)
            {
                // 処理中止
                return;
            }

            DriverType.Content = DriverTypeManager.GetType(valrivelCommResult.Value, _valrivelComm);

            strCmd = valrivelCommResult.Value;
            // The model name stays at the default when no version can be parsed from the model
            // information reply.
            string modelName = ResourceManager.ResourceManager.DEFAULT_MODELNAME;
            double dVer = 0.0;
            if (DriverTypeManager.GetVer(strCmd, out dVer))
            {
                modelName = DriverTypeManager.GetModelName(_resource.ConnectDriverType, strCmd, dVer, _valrivelComm);
            }

            ModelName.Content = modelName;

            // The reply to this command is shown as the serial number.
            valrivelCommResult = _valrivelComm.L89_ModeOut();
            if (valrivelCommResult.Result != ValrivelCommLibrary.CONNECT_RESULT.NONE)
            {
                // 処理中止
                return;
            }

            SerialNo.Content = valrivelCommResult.Value;

            // The interface type is queried only for the driver types accepted by IsIFDriver. For
            // other drivers, IFSpec stays "-".
            if (!IsIFDriver(_driverInfo.DriverType))
            {
                // IF方式取得処理実施不可
                return;
            }

            // Reads parameter 1020. SetIFSpec maps its reply string to an interface name.
            valrivelCommResult = _valrivelComm.L9_ParamDataOut(1020, true);
            if (valrivelCommResult.Result != ValrivelCommLibrary.CONNECT_RESULT.NONE)
            {
                // 処理中止
                return;
            }

            SetIFSpec(valrivelCommResult.Value);
        }

        /// <summary>
        /// Maps reply codes "0" through "6" to localized interface names, and any other reply to
        /// "N/A". For "0", the wording depends on whether the connected driver type, not the view's
        /// own type, is an AXD driver.
        /// </summary>
        private void SetIFSpec(string strCmd)
        {
            string ifType;

            if ("0" == strCmd)
            {
                if (DriverTypeManager.IsAXDDriver(_resource.ConnectDriverType))
                {
                    ifType = _resource.getLanguage("RES_ID_PARALLEL_IO");
                }
                else
                {
                    ifType = _resource.getLanguage("RES_ID_PARALLEL_NPN");
                }
            }
            else if ("1" == strCmd)
            {
                ifType = _resource.getLanguage("RES_ID_PARALLEL_PNP");
            }
            else if ("2" == strCmd)
            {
                ifType = _resource.getLanguage("RES_ID_CCLINK");
            }
            else if ("3" == strCmd)
            {
                ifType = _resource.getLanguage("RES_ID_PROFIBUS");
            }
            else if ("4" == strCmd)
            {
                ifType = _resource.getLanguage("RES_ID_DEVICENET");
            }
            else if ("5" == strCmd)
            {
                ifType = _resource.getLanguage("RES_ID_ETHERCAT");
            }
            else if ("6" == strCmd)
            {
                ifType = _resource.getLanguage("RES_ID_ETHERNETIP");
            }
            else
            {
                ifType = "N/A";
            }

            IFSpec.Content = ifType;
        }

        /// <summary>
        /// True for the TS, TH, XS and MU type constants, or for any type that DriverTypeManager
        /// treats as AXD.
        /// </summary>
        private static bool IsIFDriver(string driverType)
        {
            return (driverType == ResourceManager.ResourceManager.TS_TYPE
                || driverType == ResourceManager.ResourceManager.TH_TYPE
                || driverType == ResourceManager.ResourceManager.XS_TYPE
                || driverType == ResourceManager.ResourceManager.MU_TYPE
                || DriverTypeManager.IsAXDDriver(driverType));
        }
    }
}
