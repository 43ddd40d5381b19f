/*
 * Reads parameter 61 from the device and splits its four hex digits into an IO size code, a baud
 * rate code and a station number. It lets the user edit these three values and writes the
 * recombined value back when OK is pressed. The constructor sets ranges, combo items and defaults,
 * then SetInitValue overwrites each field that decodes in range and shows a range message for each
 * field that does not. Changes to the station number or baud rate call UpdateRegistValue, which
 * rebuilds the hex text and RegistDecText. OKBtn_Click passes "4" to CheckNetworkMethod and sends
 * RegistDecText to the device only if that call returns true.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AX_Tools.Dialogs
{
    /// <summary>
    /// NDeviceNetWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class NDeviceNetWindow : Window
    {
        // ValrivelComm
        private readonly ValrivelCommLibrary.ValrivelComm ValrivelComm = App.Resource.ValrivelComm;

        // アプリ名
        private readonly string AppName = App.Resource.getLanguage("RES_ID_APPNAME");

        /// <summary>
        /// OKBtn_Click invokes this with the network code and this window and stops on false; it
        /// must be assigned before OK is clicked.
        /// </summary>
        public Func<string, Window, bool> CheckNetworkMethod;

        /// <summary>
        /// 初期化処理
        /// </summary>
        public NDeviceNetWindow()
        {
            InitializeComponent();
            // The station number fills the low two hex digits, so 0 to 63 fits (63 is "3F").
            StationNoValue.Minimum = 0;
            StationNoValue.Maximum = 63;
            BaudRateCmb.SelectedValuePath = "Key";
            BaudRateCmb.DisplayMemberPath = "Value";
            // Keys are the baud codes written to the second hex digit; values are display text.
            BaudRateCmb.ItemsSource = new Dictionary<int, string>
            {
                { 0, "0 : 125kbps" },
                { 1, "1 : 250kbps" },
                { 2, "2 : 500kbps" }
            };
            IOSizeCmb.SelectedValuePath = "Key";
            IOSizeCmb.DisplayMemberPath = "Value";
            // Keys are the IO size codes written to the first hex digit.
            IOSizeCmb.ItemsSource = new Dictionary<int, string>
            {
                { 0, "0 : 8byte" },
                { 1, "1 : 3byte" }
            };

            // These defaults (station 63, 500kbps, 8 bytes) remain if the device read fails or
            // does not parse.
            StationNoValue.Value = 63;
            BaudRateCmb.SelectedValue = 2;
            IOSizeCmb.SelectedValue = 0;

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
        /// ステーション番号入力コントロールテキスト入力前イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StationNoValue_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // A character that is not a digit is rejected, but the length check below still runs.
            if (!Regex.IsMatch(e.Text, @"[0-9]"))
            {
                e.Handled = true;
            }

            // 入力可能か判定
            var maxLength = StationNoValue.Maximum.ToString().Length;
            // With Maximum 63, input is blocked once the value has two digits and no selection
            // frees room.
            var cursorLeftLength = StationNoValue.Value.ToString().Length;
            if (maxLength <= cursorLeftLength && maxLength <= (cursorLeftLength - StationNoValue.SelectionLength))
            {
                // 入力不可
                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// ステーション番号入力コントロールキー押下イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StationNoValue_KeyDown(object sender, KeyEventArgs e)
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
        /// ステーション番号入力コントロール変更イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StationNoValue_ValueChanged(object sender, C1.WPF.PropertyChangedEventArgs<double> e)
        {
            // 入力値更新
            UpdateRegistValue();
        }

        /// <summary>
        /// 通信速度選択コントロール選択変更イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BaudRateCmb_SelectionChanged(object sender, SelectionChangedEventArgs e)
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
            // "4" is the network code this dialog passes to the check.
            bool ret = CheckNetworkMethod.Invoke(4.ToString(), this);
            if (ret == false)
            {
                return;
            }

            // シリアルにデータを送信
            DialogResult = true;
            // DialogResult is already true, so the caller sees true whether or not this write
            // succeeds.
            var result = ValrivelComm.L7_ParamDataIn(61, RegistDecText.Text, false);
            // Blocks the UI thread for 1.5 seconds before the result message appears.
            System.Threading.Thread.Sleep(1500);
            if (result.Result != 0)
            {
                ShowMessageOK(App.Resource.getLanguage("RES_ID_DEVICENET_REG_FAIL"));
                return;
            }
            else
            {
                ShowMessageOK(App.Resource.getLanguage("RES_ID_DEVICENET_REG_CMP"));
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
            // A non-zero Result leaves value null, so parsing fails and the method returns with
            // the defaults kept.
            ValrivelCommLibrary.ValrivelCommResult result = ValrivelComm.L9_ParamDataOut(61, false);
            if (result.Result == 0)
            {
                value = result.Value;
            }

            // 現在値を10進数⇒16進数に変換
            if (Int32.TryParse(value, out int decValue) == false)
            {
                return;
            }
            // For example, decimal 4671 becomes "123F": IO size 1, baud code 2, station 0x3F.
            string hexValue = decValue.ToString("X4");

            // ステーション番号
            var stationNoStr = hexValue.Substring(2);
            // Here the station number is parsed as hex, so "3F" gives 63.
            Int32.TryParse(stationNoStr, System.Globalization.NumberStyles.HexNumber, null, out int stationNo);
            // Out-of-range values show the message and keep the current station number.
            if (StationNoValue.Minimum <= stationNo && stationNo <= StationNoValue.Maximum)
            {
                StationNoValue.Value = stationNo;
            }
            else
            {
                ShowMessageOK(string.Format(App.Resource.getLanguage("RES_ID_STATION_NUM_RANGE_OVER"), StationNoValue.Minimum, StationNoValue.Maximum));
            }

            // 通信速度
            string baudRateStr = hexValue.Substring(1, 1);
            // The baud code is the second digit, parsed as decimal; A–F makes TryParse yield 0,
            // and the regex test routes that case to the range message.
            Int32.TryParse(baudRateStr, out int baudRate);
            // The upper bound is Items.Count - 1, which is 2 for the three codes.
            if (!Regex.IsMatch(baudRateStr, @"[A-F]") && 0 <= baudRate && baudRate <= BaudRateCmb.Items.Count - 1)
            {
                BaudRateCmb.SelectedValue = baudRate;
            }
            else
            {
                ShowMessageOK(string.Format(App.Resource.getLanguage("RES_ID_BAURATE_RANGE_OVER"), 0, BaudRateCmb.Items.Count - 1));
            }

            // IOサイズ
            string ioSizeStr = hexValue.Substring(0, 1);
            // The IO size is the first hex digit; only 0 and 1 are accepted, so "2" through "F"
            // show the range message.
            Int32.TryParse(ioSizeStr, out int ioSize);
            if (!Regex.IsMatch(ioSizeStr, @"[A-F]") && 0 <= ioSize && ioSize <= IOSizeCmb.Items.Count - 1)
            {
                IOSizeCmb.SelectedValue = ioSize;
            }
            else
            {
                ShowMessageOK(string.Format(App.Resource.getLanguage("RES_ID_IO_SIZE_RANGE_OVER"), 0, IOSizeCmb.Items.Count - 1));
            }
        }

        /// <summary>
        /// 入力欄DEC値HEX値更新処理
        /// </summary>
        private void UpdateRegistValue()
        {
            // The casts truncate the station value. The text is IO digit, baud digit, then two hex
            // digits of the station; for example, IO 1, baud 2 and station 63 give "123F".
            int stationNo = (int)StationNoValue.Value;
            var badurate = BaudRateCmb.SelectedValue;
            var ioSize = IOSizeCmb.SelectedValue;

            // 16進数
            RegistHexText.Text = $"{ioSize}{badurate}{stationNo.ToString("X2")}";

            // 10進数
            Int32.TryParse(RegistHexText.Text, System.Globalization.NumberStyles.HexNumber, null, out int value);
            // The decimal form is what OKBtn_Click sends; "123F" gives 4671, and a failed parse
            // gives 0.
            RegistDecText.Text = value.ToString();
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
