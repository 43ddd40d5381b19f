/*
 * Reads parameter 61 as eight hex digits. The upper four hold an on/off setting and the lower four
 * hold a device ID from 0 to 65535. The constructor sets the ID range and defaults, then
 * SetInitValue loads the device value when it can be read and parsed. Changing the ID or the
 * on/off buttons calls UpdateRegistValue, which rebuilds the hex text and RegistDecText.
 * OKBtn_Click passes "5" to CheckNetworkMethod and sends RegistDecText to the device only if that
 * call returns true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AX_Tools.Dialogs
{
    /// <summary>
    /// NEtherCATWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class NEtherCATWindow : Window
    {
        // ValrivelComm
        private readonly ValrivelCommLibrary.ValrivelComm ValrivelComm = App.Resource.ValrivelComm;

        // アプリ名
        private readonly string AppName = App.Resource.getLanguage("RES_ID_APPNAME");

        /// <summary>
        /// OKBtn_Click invokes this with the network code and this window and aborts on false; it
        /// must be assigned before OK is clicked.
        /// </summary>
        public Func<string, Window, bool> CheckNetworkMethod;

        /// <summary>
        /// 初期化処理
        /// </summary>
        public NEtherCATWindow()
        {
            InitializeComponent();
            DeviceIDValue.Minimum = 0;
            // 65535 is the largest value that fits the four low hex digits ("FFFF").
            DeviceIDValue.Maximum = 65535;
            DeviceIDValue.Value = 0;
            // On is the default, and it also stays when the device's setting field is neither 0
            // nor 1.
            SettingOnBtn.IsChecked = true;

            SetInitValue();
        }

        /// <summary>
        /// ウィンドウのマウスボタン押下イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BaseGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            BaseGrid.Focus();
        }

        /// <summary>
        /// デバイス識別子入力コントロールテキスト入力前イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeviceIDValue_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // A character that is not a digit is rejected, but the length check below still runs.
            if (!Regex.IsMatch(e.Text, @"[0-9]"))
            {
                e.Handled = true;
            }

            // 入力可能か判定
            var maxLength = DeviceIDValue.Maximum.ToString().Length;
            // With Maximum 65535 the limit is five digits, so a value such as 12345 blocks input
            // unless part of it is selected.
            var cursorLeftLength = DeviceIDValue.Value.ToString().Length;
            if (maxLength <= cursorLeftLength && maxLength <= (cursorLeftLength - DeviceIDValue.SelectionLength))
            {
                // 入力不可
                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// デバイス識別子入力コントロールキー押下イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeviceIDValue_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Enter acts; it moves focus to BaseGrid.
            if (e.Key != Key.Enter)
            {
                return;
            }

            // ウィンドウにフォーカスを移動
            BaseGrid.Focus();
            return;
        }

        /// <summary>
        /// デバイス識別子入力コントロール変更イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeviceIDValue_ValueChanged(object sender, C1.WPF.PropertyChangedEventArgs<double> e)
        {
            // 入力値更新
            UpdateRegistValue();
        }

        /// <summary>
        /// 使用可否選択変更イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SettingBtn_Checked(object sender, RoutedEventArgs e)
        {
            // 入力値更新
            UpdateRegistValue();
        }

        /// <summary>
        /// OKボタンクリックイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OKBtn_Click(object sender, RoutedEventArgs e)
        {
            // "5" is the network code this dialog passes to the check.
            bool ret = CheckNetworkMethod.Invoke(5.ToString(), this);
            if (ret == false)
            {
                return;
            }

            // シリアルにデータを送信
            DialogResult = true;
            // DialogResult is already true, so the caller sees true whether or not this write
            // succeeds.
            ValrivelCommLibrary.ValrivelCommResult result = ValrivelComm.L7_ParamDataIn(61, RegistDecText.Text, false);
            // Blocks the UI thread for 1.5 seconds before the result message appears.
            System.Threading.Thread.Sleep(1500);
            if (result.Result != 0)
            {
                ShowMessageOK(App.Resource.getLanguage("RES_ID_ETHER_CAT_REG_FAIL"));
                return;
            }
            else
            {
                ShowMessageOK(App.Resource.getLanguage("RES_ID_ETHER_CAT_REG_CMP"));
                return;
            }
        }

        /// <summary>
        /// 初期値設定
        /// </summary>
        private void SetInitValue()
        {
            // 現在値取得
            string value = null;
            // A non-zero Result leaves value null, so parsing fails and the defaults are kept
            // without a message.
            ValrivelCommLibrary.ValrivelCommResult result = ValrivelComm.L9_ParamDataOut(61, false);
            if (result.Result == 0)
            {
                value = result.Value;
            }

            // 現在値を10進数⇒16進数に変換
            if (int.TryParse(value, out int decValue) == false)
            {
                return;
            }
            // "X8" gives eight hex digits; for example, 65546 becomes "0001000A".
            string hexValue = decValue.ToString("X8");

            // デバイス識別子
            var enableStr = hexValue.Substring(4);
            // The lower four hex digits are the device ID, so "000A" gives 10.
            int.TryParse(enableStr, System.Globalization.NumberStyles.HexNumber, null, out int enable);
            if (DeviceIDValue.Minimum <= enable && enable <= DeviceIDValue.Maximum)
            {
                DeviceIDValue.Value = enable;
            }
            else
            {
                ShowMessageOK(string.Format(App.Resource.getLanguage("RES_ID_DEVICE_ID_RANGE_OVER"), DeviceIDValue.Minimum, DeviceIDValue.Maximum));
            }

            // 使用可否
            var settingStr = hexValue.Substring(0, 4);
            // The upper four digits are parsed as hex. 0 selects Off and 1 selects On; any other
            // value leaves the buttons unchanged.
            int.TryParse(settingStr, System.Globalization.NumberStyles.HexNumber, null, out int setting);
            if (setting == (int)SASettingValue.SETTING_OFF)
            {
                // 使用不可
                SettingOffBtn.IsChecked = true;
            }
            else if (setting == (int)SASettingValue.SETTING_ON)
            {
                // 使用可
                SettingOnBtn.IsChecked = true;
            }
        }

        /// <summary>
        /// 入力欄DEC値HEX値更新処理
        /// </summary>
        private void UpdateRegistValue()
        {
            int deviceId = (int)DeviceIDValue.Value;
            // Anything other than a checked Off button, including a null state, is treated as On.
            int settingCheck = (!SettingOffBtn.IsChecked.GetValueOrDefault()) ? (int)SASettingValue.SETTING_ON : (int)SASettingValue.SETTING_OFF;

            // 16進数
            StringBuilder sb = new StringBuilder();
            // The setting is written with "D4", but for 0 and 1 the decimal and hex forms match.
            // For example, On with ID 10 gives "0001000A".
            sb.Append(settingCheck.ToString("D4")).Append(deviceId.ToString("X4"));
            RegistHexText.Text = sb.ToString();

            // 10進数
            Int32.TryParse(RegistHexText.Text, System.Globalization.NumberStyles.HexNumber, null, out int value);
            // For "0001000A", 0x0001000A becomes 65546, and that decimal text is what OKBtn_Click
            // sends.
            RegistDecText.Text = value.ToString();
        }

        /// <summary>
        /// SA設定値
        /// </summary>
        private enum SASettingValue
        {
            /// <summary>
            /// These are the numbers stored in the upper four hex digits of the register.
            /// </summary>
            SETTING_OFF = 0,
            SETTING_ON = 1,
        }

        /// <summary>
        /// メッセージウィンドウ（OK）表示処理
        /// </summary>
        private void ShowMessageOK(string msg)
        {
            // The message box is owned by this window and titled with the application name.
            System.Windows.MessageBox.Show(this, msg, AppName, MessageBoxButton.OK, MessageBoxImage.None);
        }
    }
}
