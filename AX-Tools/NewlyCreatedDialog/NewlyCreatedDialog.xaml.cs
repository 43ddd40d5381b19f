/*
 * Builds a WPF modal dialog for choosing how a new session starts: offline, by picking a driver
 * type and optional actuator from the resource type file, or online, by opening the selected COM
 * port and asking the device for model information. The public constructor stores the caller's
 * port list, index, online flag, resource manager and comm object, then InitSetting fills both
 * combos. A successful OK exposes the choice through SelectDriverType, RomVer, ModelName,
 * OnlineIsChecked and CmbPortSelectedIndex and sets DialogResult to true. The caller must assign
 * portUpdateMethod and OpenFileMethod first, because both are invoked without a null check.
 */
using Microsoft.Win32;
using ResourceManager;

using System;
using System.Windows;
using System.Windows.Controls;
using ValrivelCommLibrary;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using ResourceManager.XML;
using ResourceManager.Log.Utility;
using System.Windows.Input;

namespace NewlyCreatedDialog
{
    /// <summary>
    /// NewlyCreatedDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class NewlyCreatedDialog : Window
    {
        /// <summary>
        /// When true at construction, the port combo and the port refresh button are disabled.
        /// </summary>
        private bool _isOnline;
        private ItemCollection _portItems;
        private int _portIndex;
        private ResourceManager.ResourceManager _resource;

        /// <summary>
        /// Placeholder port entry; while it is selected the OK button is disabled.
        /// </summary>
        private readonly string DEFAULT_PORT = "-";

        //Combobox value、display member string
        private readonly string ComboSelected = "Key";
        /// <summary>
        /// Property names of KeyValuePair, used because the driver type combo is bound directly to
        /// a dictionary.
        /// </summary>
        private readonly string ComboDisplay = "Value";
        /// <summary>
        /// Called by the refresh button, which then selects the first port.
        /// </summary>
        public Action portUpdateMethod;

        public int CmbPortSelectedIndex { get; private set; }
        /// <summary>
        /// CmbPort_SelectionChanged also writes this, so it holds the online choice only after OK;
        /// a failed connection resets it to false.
        /// </summary>
        public bool OnlineIsChecked { get; private set; }

        /// <summary>
        /// A driver type key, with the actuator appended after DRIVER_ACT_SPLIT_VALUE when the
        /// actuator panel is shown; OK closes only if GetXmlParamInfo finds it.
        /// </summary>
        public string SelectDriverType { get; private set; }
        public string RomVer { get; private set; } = string.Empty;
        /// <summary>
        /// Stays DEFAULT_MODELNAME offline and whenever the ROM version cannot be parsed.
        /// </summary>
        public string ModelName { get; private set; } = string.Empty;

        private ValrivelComm _valrivelComm;
        /// <summary>
        /// If it returns true, the dialog closes without setting DialogResult.
        /// </summary>
        public Func<bool> OpenFileMethod;

        /// <summary>
        /// Caption for every message box, read from RES_ID_APPNAME in the constructor.
        /// </summary>
        private readonly string AppName = "";
        /// <summary>
        /// Key and value are both the driver type, so the combo's selected value and displayed text
        /// are the same string.
        /// </summary>
        private Dictionary<string, string> _driverTypeDctionary;
        /// <summary>
        /// Actuator names per driver type; an empty list hides the actuator panel.
        /// </summary>
        private Dictionary<string, List<string>> _actuatorDctionary;

        /// <summary>
        /// The public constructor chains here, so the XAML controls exist before InitSetting
        /// touches them.
        /// </summary>
        private NewlyCreatedDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="items">COMポート一覧</param>
        /// <param name="selectedIndex">初期選択COMポート位置</param>
        public NewlyCreatedDialog(ResourceManager.ResourceManager resource, ItemCollection items, int selectedIndex, bool isOnline, ValrivelComm valrivelComm) : this()
        {
            _portItems = items;
            _portIndex = selectedIndex;
            _isOnline = isOnline;
            _resource = resource;
            AppName = _resource.getLanguage("RES_ID_APPNAME");
            _valrivelComm = valrivelComm;
            
            ModelName = ResourceManager.ResourceManager.DEFAULT_MODELNAME;

            // Must follow the field assignments above, since it reads _portItems, _portIndex,
            // _isOnline and _resource.
            InitSetting();
        }

        private void InitSetting()
        {
            this.cmbPort.ItemsSource = _portItems;
            this.cmbPort.SelectedIndex = _portIndex;
            // The dialog always opens in offline mode with the online panel disabled.
            this.radioOffline.IsChecked = true;
            panelOnline.IsEnabled = false;
            if (_isOnline)
            {
                cmbPort.IsEnabled = false;
                portUpdate.IsEnabled = false;
            }
            SetDispDriverType();
        }

        /// <summary>
        /// ドライバータイプの表示項目、取得項目を保持する
        /// </summary>
        private void SetDispDriverType()
        {
            // Without a type file the combo is emptied and both dictionaries stay unset.
            if (_resource.TypeFile == null || _resource.TypeFile.Drivers == null)
            {
                this.cmbDriverType.ItemsSource = null;
                return;
            }

            //表示コンボリスト
            _driverTypeDctionary = new Dictionary<string, string>();
            //ドライバータイプ毎の使用アクチュエータ一覧
            _actuatorDctionary = new Dictionary<string, List<string>>();

            foreach (XmlTypeFile_Driver driver in _resource.TypeFile.Drivers)
            {
                // Only drivers flagged OfflineSelect are offered. Example: entries (A,x), (A,y),
                // (B,empty) give combo items A and B, with A mapped to [x,y] and B to an empty
                // list.
                if (driver.OfflineSelect)
                {
                    //同一ドライバータイプのアクチュエータを追加
                    if (_driverTypeDctionary.ContainsKey(driver.Type))
                    {
                        _actuatorDctionary[driver.Type].Add(driver.Actuator);
                    }
                    else
                    {
                        _driverTypeDctionary.Add(driver.Type, driver.Type);
                        _actuatorDctionary.Add(driver.Type, new List<string>());

                        if (!string.IsNullOrEmpty(driver.Actuator))
                        {
                            _actuatorDctionary[driver.Type].Add(driver.Actuator);
                        }
                    }
                }
            }

            //コンボボックスに一覧を設定
            this.cmbDriverType.ItemsSource = _driverTypeDctionary;
            //valueのメンバ名称を設定
            this.cmbDriverType.SelectedValuePath = this.ComboSelected;
            //表示のメンバ名称を設定。
            this.cmbDriverType.DisplayMemberPath = this.ComboDisplay;

            // Selecting the first type raises cmbDriverType_SelectionChanged, which fills the
            // actuator combo.
            this.cmbDriverType.SelectedIndex = 0;
        }

        /// <summary>
        /// [OK]ボタンクリック時
        /// </summary>
        /// <param name="sender">使わないので無視</param>
        /// <param name="e">使わないので無視</param>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            //COMポートインデックス(コンボの選択を避難)
            this.CmbPortSelectedIndex = this.cmbPort.SelectedIndex;

            //オンラインチェック(オフラインの時は"False")
            this.OnlineIsChecked = radioOnline.IsChecked.Value;

            if (OnlineIsChecked)
            {
                // An already open connection is reused; otherwise the selected port name is used
                // to connect, and a failure keeps the dialog open.
                if (!_valrivelComm.IsOpen())
                {
                    _valrivelComm.Connection(cmbPort.SelectedItem as string);

                    if (!_valrivelComm.IsOpen())
                    {
                        MessageBox.Show(Window.GetWindow(this), _resource.getLanguage("RES_ID_PORT_CLOSE_MESSAGE"), AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
                        OnlineIsChecked = false;
                        return;
                    }
                }

                // The returned value is both the ROM version string and the input for resolving
                // the driver type.
                ValrivelCommResult result = _valrivelComm.L88_ModelInformation();

                if (result.Result == CONNECT_RESULT.OK)
                {
                    SelectDriverType = DriverTypeManager.GetType(result.Value, _valrivelComm);

                    RomVer = result.Value;
                    double ver;

                    // The model name is resolved only when a numeric version can be parsed from
                    // RomVer.
                    if (DriverTypeManager.GetVer(RomVer, out ver))
                    {
                        ModelName = DriverTypeManager.GetModelName(SelectDriverType, RomVer, ver, _valrivelComm);
                    }
                }

                // Covers both a failed query and a reply whose driver type could not be resolved.
                if (string.IsNullOrEmpty(SelectDriverType))
                {
                    MessageBox.Show(Window.GetWindow(this), _resource.getLanguage("RES_ID_PORT_CLOSE_MESSAGE"), AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
                    OnlineIsChecked = false;
                    return;
                }
            }
            else
            {
                SelectDriverType = this.cmbDriverType.SelectedValue as string;

                // The OTHER_TYPE entry is treated as S_TYPE.
                if (SelectDriverType == ResourceManager.ResourceManager.OTHER_TYPE)
                {
                    SelectDriverType = ResourceManager.ResourceManager.S_TYPE;
                }

                if(panelActuator.Visibility == Visibility.Visible)
                {
                    // Example: type "A" with actuator "x" gives "A", then the split value, then
                    // "x".
                    SelectDriverType = SelectDriverType + $"{ResourceManager.ResourceManager.DRIVER_ACT_SPLIT_VALUE}{this.cmbActuator.SelectedValue}";
                }
            }

            // Both paths are checked here; on failure the dialog stays open for another choice.
            if(_resource.GetXmlParamInfo(SelectDriverType) == null)
            {
                MessageBox.Show(Window.GetWindow(this), _resource.getLanguage("RES_ID_MESS_PARAM_XML_ERROR"), AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            //ダイアログクローズ
            this.DialogResult = true;
        }

        

        /// <summary>
        /// [キャンセル]ボタンクリック時
        /// </summary>
        /// <param name="sender">使わないので無視</param>
        /// <param name="e">使わないので無視</param>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing without setting DialogResult makes ShowDialog return false.
            this.Close();
        }



        /// <summary>
        /// [Offline操作]領域
        /// </summary>
        /// <param name="sender">使わないので無視</param>
        /// <param name="e">使わないので無視</param>
        private void RadioOffline_Checked(object sender, RoutedEventArgs e)
        {
            this.panelOffline.IsEnabled = true;
            this.panelOnline.IsEnabled = false;
            // Re-enables OK, which online mode may have disabled for the placeholder port.
            this.btnOK.IsEnabled = true;
        }

        /// <summary>
        /// [Online操作]領域
        /// </summary>
        /// <param name="sender">使わないので無視</param>
        /// <param name="e">使わないので無視</param>
        private void RadioOnline_Checked(object sender, RoutedEventArgs e)
        {
            this.panelOnline.IsEnabled = true;
            this.panelOffline.IsEnabled = false;

            if (this.cmbPort.SelectedItem != null)
            {
                // OK is only disabled here, never re-enabled; a later port selection does that.
                if (this.cmbPort.SelectedItem.ToString() == DEFAULT_PORT)
                {
                    this.btnOK.IsEnabled = false;
                }
            }
        }

        private void BtnOpenfile_Click(object sender, RoutedEventArgs e)
        {
            if (OpenFileMethod.Invoke())
            {
                this.Close();
            }
        }

        private void PortUpdate_Click(object sender, RoutedEventArgs e)
        {
            portUpdateMethod();

            // Selects the first entry of the refreshed list, which raises
            // CmbPort_SelectionChanged.
            this.cmbPort.SelectedIndex = 0;
        }

        private void CmbPort_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // True here means the placeholder port is selected, not that online mode is chosen.
            OnlineIsChecked = this.cmbPort.SelectedItem != null && this.cmbPort.SelectedItem.ToString() == DEFAULT_PORT;
            btnOK.IsEnabled = !OnlineIsChecked;
        }

        private void cmbDriverType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string selectItem = this.cmbDriverType.SelectedValue.ToString();

            if (_actuatorDctionary.ContainsKey(selectItem))
            {
                this.cmbActuator.ItemsSource = _actuatorDctionary[selectItem];
                this.cmbActuator.SelectedIndex = 0;
            }
            // With no actuators for the type the panel collapses, so BtnOK_Click appends no
            // actuator suffix.
            this.panelActuator.Visibility = this.cmbActuator.Items.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
