/*
 * Edits a set of filter parameters in a modal dialog: a gain, two low-pass values, two notch
 * values with their Q factors, and a bit mask of enabled filters. The constructor copies a
 * NotchFilterData into the text boxes and checkboxes, then picks the low-pass and notch range from
 * the driver type and the user account. Each box is checked when it loses focus or when Enter is
 * pressed, and a rejected entry is replaced by the last accepted text held in the matching field.
 * OK writes the boxes and a rebuilt switch mask back into the same NotchFilterData object, which
 * the caller reads through GetSetData once DialogResult is true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ResourceManager;

namespace MonitorFFTControl.Dialogs
{
	/// <summary>
	/// FilterSettingWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class FilterSettingWindow : Window
	{
		/// <summary>
		/// Supplies the localized strings for messages and the window title, and the current user
		/// account kind.
		/// </summary>
		private ResourceManager.ResourceManager _resource;

		/// <summary>
		/// Driver type passed in by the caller; through ChkDriver it decides the low-pass and notch
		/// range in the constructor.
		/// </summary>
		private string _dType;

		private readonly string AppName = string.Empty;
		/// <summary>
		/// Values applied by InitValue_Click; they are strings because both the boxes and
		/// NotchFilterData hold text.
		/// </summary>
		private readonly string initGain ="500";
		private readonly string initLowPass1 = "200";
		private readonly string initLowPass2 = "500";
		private readonly string initNotch1 = "500";
		private readonly string initNotch2 = "500";
		private readonly string initQ1 = "1";
		private readonly string initQ2 = "1";

		/// <summary>
		/// Last text accepted for each box. A failed range check restores the box from here, so
		/// these must be updated whenever a box is set in code.
		/// </summary>
		private string _gainValue = "500";
		private string _lowPass1Value = "200";
		private string _lowPass2Value = "500";
		private string _notch1Value = "500";
		private string _notch2Value = "500";
		private string _q1Value = "1";
		private string _q2Value = "1";

		/// <summary>
		/// Gain range, inclusive on both ends.
		/// </summary>
		private readonly int GainMin = 1;
		private readonly int GainMax = 2000;
		/// <summary>
		/// Low-pass and notch range used for driver types matched by ChkDriver.
		/// </summary>
		private readonly int FilterMin = 10;
		private readonly int FilterMax = 1000;
		/// <summary>
		/// Range for all other driver types; OtherFilterMin is also the threshold for the warning
		/// shown on OK.
		/// </summary>
		private readonly int OtherFilterMin = 100;
		/// <summary>
		/// Lower bound used instead of OtherFilterMin when the account is MEISTER and the driver
		/// type is not matched by ChkDriver.
		/// </summary>
		private readonly int OtherFilterMinFSpec;
		private readonly int OtherFilterMax = 500;
		/// <summary>
		/// Q range; RangeDoubleCheck also limits Q to one decimal place.
		/// </summary>
		private readonly double QMin = 0.1;
		private readonly double QMax = 9.9;

		/// <summary>
		/// Range applied to the four low-pass and notch boxes, fixed once in the constructor.
		/// </summary>
		private int _checkFilterMinValue;
		private int _checkFilterMaxValue;

		/// <summary>
		/// Refers to the caller's own object after construction, so the values written on OK are
		/// also visible through the caller's reference.
		/// </summary>
		private NotchFilterData _notchFilterData = new NotchFilterData();

		public FilterSettingWindow(string dType, NotchFilterData setData, ResourceManager.ResourceManager resource)
		{
			InitializeComponent();
			_resource = resource;

			_dType = dType;
			_notchFilterData = setData;
			// Fills the boxes and cache fields without any range check, so incoming values are
			// shown as they are even if out of range.
			SetNotchFilterData(setData);

			// AppName is the title of every message box this dialog shows.
			AppName = _resource.getLanguage("RES_ID_APPNAME");
			// Example: a type matched by ChkDriver gets 10 to 1000; any other type gets a maximum
			// of 500, with a minimum of 100 or, for MEISTER, OtherFilterMinFSpec.
			if (ChkDriver(dType))
			{
				_checkFilterMinValue = FilterMin;
				_checkFilterMaxValue = FilterMax;
			}
			else
			{
				if (_resource.UserAccount == ResourceManager.ResourceManager.USER_KIND.MEISTER)
				{
					_checkFilterMinValue = OtherFilterMinFSpec;
				}
				else
				{
					_checkFilterMinValue = OtherFilterMin;
				}

				_checkFilterMaxValue = OtherFilterMax;
			}
		}

		/// <summary>
		/// Copies each value into both the box and its cache field, so a later failed check reverts
		/// to the incoming value, then decodes FilterSwitch into the four checkboxes.
		/// </summary>
		private void SetNotchFilterData(NotchFilterData setData)
		{
			this.gain.Text = setData.Gain;
			this._gainValue = setData.Gain;
			this.lowPass1.Text = setData.LowPass1;
			this._lowPass1Value = setData.LowPass1;
			this.lowPass2.Text = setData.LowPass2;
			this._lowPass2Value = setData.LowPass2;
			this.notch1.Text = setData.Notch1;
			this._notch1Value = setData.Notch1;
			this.notch2.Text = setData.Notch2;
			this._notch2Value= setData.Notch2;
			this.q1.Text = setData.Q1;
			this._q1Value = setData.Q1;
			this.q2.Text = setData.Q2;
			this._q2Value= setData.Q2;

			uint val = 0x01;
			// FilterSwitch is parsed as a decimal number. Bit 0 is low-pass 1, bit 1 low-pass 2,
			// bit 2 notch 1 and bit 3 notch 2. Example: "5" (binary 0101) turns on low-pass 1 and
			// notch 1 only.
			uint filterSw = Convert.ToUInt32(setData.FilterSwitch);
			if ((filterSw & val) != 0)
			{
				this.lowPass1Chk.IsChecked = true;
			}
			else
			{
				this.lowPass1Chk.IsChecked = false;
			}
			// The box of a disabled filter is greyed out; for the notches the Q box follows the
			// same checkbox.
			this.lowPass1.IsEnabled = this.lowPass1Chk.IsChecked.Value;

			val <<= 1;
			if ((filterSw & val) != 0)
			{
				this.lowPass2Chk.IsChecked = true;
			}
			else
			{
				this.lowPass2Chk.IsChecked = false;
			}
			this.lowPass2.IsEnabled = this.lowPass2Chk.IsChecked.Value;

			val <<= 1;
			if ((filterSw & val) != 0)
			{
				this.notch1Chk.IsChecked = true;
			}
			else
			{
				this.notch1Chk.IsChecked = false;
			}
			this.notch1.IsEnabled = this.notch1Chk.IsChecked.Value;
			this.q1.IsEnabled = this.notch1Chk.IsChecked.Value;

			val <<= 1;
			if ((filterSw & val) != 0)
			{
				this.notch2Chk.IsChecked = true;
			}
			else
			{
				this.notch2Chk.IsChecked = false;
			}
			this.notch2.IsEnabled = this.notch2Chk.IsChecked.Value;
			this.q2.IsEnabled = this.notch2Chk.IsChecked.Value;

		}

		#region 全データ初期値
		/// <summary>
		/// Restores the fixed defaults to every box and cache field and leaves only low-pass 1
		/// switched on.
		/// </summary>
		private void InitValue_Click(object sender, RoutedEventArgs e)
		{
			this.gain.Text = this.initGain;
			this._gainValue = this.initGain;
			this.lowPass1.Text = this.initLowPass1;
			this._lowPass1Value = this.initLowPass1;
			this.lowPass2.Text = this.initLowPass2;
			this._lowPass2Value = this.initLowPass2;
			this.notch1.Text = this.initNotch1;
			this._notch1Value = this.initNotch1; 
			this.notch2.Text = this.initNotch2;
			this._notch2Value = this.initNotch2;
			this.q1.Text = this.initQ1;
			this._q1Value = this.initQ1;
			this.q2.Text = this.initQ2;
			this._q2Value= this.initQ2;

			// Only the checkboxes are set here; the enabled state of the boxes is not changed
			// directly.
			this.lowPass1Chk.IsChecked = true;
			this.lowPass2Chk.IsChecked = false;
			this.notch1Chk.IsChecked = false;
			this.notch2Chk.IsChecked = false;
		}
		#endregion

		#region ＯＫ処理
		private void OkBtn_Click(object sender, RoutedEventArgs e)
		{

			//メッセージ表示
			int val1 = Convert.ToInt32(this.lowPass1.Text);
			int val2 = Convert.ToInt32(this.lowPass2.Text);
			int val3 = Convert.ToInt32(this.notch1.Text);
			int val4 = Convert.ToInt32(this.notch2.Text);
			// The warning uses OtherFilterMin for every driver type, so a value of 50, accepted
			// under the 10-to-1000 range, still triggers it. The save continues after the message
			// either way.
			if ((val1 < this.OtherFilterMin) || (val2 < this.OtherFilterMin) || (val3 < this.OtherFilterMin) || (val4 < this.OtherFilterMin))
			{
				MessageBox.Show(Window.GetWindow(this), _resource.getLanguage("RES_ID_FFT_FILTER_MESS"), this.AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
			}

			// The text of disabled filters is stored too, so their values survive being switched
			// off.
			_notchFilterData.Gain = this.gain.Text;
			_notchFilterData.LowPass1 = this.lowPass1.Text;
			_notchFilterData.LowPass2 = this.lowPass2.Text;
			_notchFilterData.Notch1 = this.notch1.Text;
			_notchFilterData.Notch2 = this.notch2.Text;
			_notchFilterData.Q1 = this.q1.Text;
			_notchFilterData.Q2 = this.q2.Text;

			// Rebuilds the mask in the same bit order that SetNotchFilterData decodes. Example:
			// with low-pass 1 and notch 2 checked the mask is 1 | 8 = 9, stored as "9".
			int val = 0x01;
			int filterSw = 0;
			if (this.lowPass1Chk.IsChecked.Value)
			{
				filterSw |= val;
			}

			val <<= 1;
			if (this.lowPass2Chk.IsChecked.Value)
			{
				filterSw |= val;
			}

			val <<= 1;
			if (this.notch1Chk.IsChecked.Value)
			{
				filterSw |= val;
			}

			val <<= 1;
			if (this.notch2Chk.IsChecked.Value)
			{
				filterSw |= val;
			}

			_notchFilterData.FilterSwitch = filterSw.ToString();
			
			// Setting DialogResult closes a window opened with ShowDialog, and that call then
			// returns true.
			this.DialogResult = true;
		}

		/// <summary>
		/// Returns the object filled by OkBtn_Click; before OK it still holds the caller's values.
		/// </summary>
		public NotchFilterData GetSetData()
		{
			return _notchFilterData;
		}
		#endregion

		#region 個別 filter change
		/// <summary>
		/// Keeps each value box enabled only while its filter checkbox is checked.
		/// </summary>
		private void LowPass1Chk_Change(object sender, RoutedEventArgs e)
		{
			this.lowPass1.IsEnabled = this.lowPass1Chk.IsChecked.Value;
		}
		private void LowPass2Chk_Change(object sender, RoutedEventArgs e)
		{
			this.lowPass2.IsEnabled = this.lowPass2Chk.IsChecked.Value;
		}
		/// <summary>
		/// A notch checkbox controls both its frequency box and its Q box.
		/// </summary>
		private void Notch1Chk_Change(object sender, RoutedEventArgs e)
		{
			bool enable = this.notch1Chk.IsChecked.Value;
			this.notch1.IsEnabled = enable;
			this.q1.IsEnabled = enable;
		}
		private void Notch2Chk_Change(object sender, RoutedEventArgs e)
		{
			bool enable = this.notch2Chk.IsChecked.Value;
			this.notch2.IsEnabled = enable;
			this.q2.IsEnabled = enable;

		}
		#endregion

		#region 個別 filter change エンタキーを押下
		/// <summary>
		/// エンター押下処理
		/// </summary>
		private void TextBox_KeyDown(object sender, KeyEventArgs e)
		{
			// Enter runs the same check as leaving the box, so a value can be confirmed without
			// moving focus; other keys are ignored here.
			if (e.Key == Key.Enter)
			{
				if (sender == gain)
				{
					gain_LostFocus(sender, e);
				}
				else if (sender == lowPass1)
				{
					lowPass1_LostFocus(sender, e);
				}
				else if (sender == lowPass2)
				{
					lowPass2_LostFocus(sender, e);
				}
				else if (sender == notch1)
				{
					notch1_LostFocus(sender, e);
				}
				else if (sender == notch2)
				{
					notch2_LostFocus(sender, e);
				}
				else if (sender == q1)
				{
					q1_LostFocus(sender, e);
				}
				else if (sender == q2)
				{
					q2_LostFocus(sender, e);
				}
			}
		}
		#endregion

		#region データチェック
		/// <summary>
		/// データチェック ゲイン
		/// </summary>
		private void gain_LostFocus(object sender, RoutedEventArgs e)
		{
			// Text that is not an integer from 1 to 2000 shows the range message and restores the
			// last accepted gain; otherwise the new text becomes the accepted value.
			int min = this.GainMin;
			int max = this.GainMax;
			// Starts as true because RangeIntCheck only ever clears it.
			bool error = true;
			RangeIntCheck(gain.Text, min, max, ref error);
			if (error)
			{
				ShowRangeErrorMessage(min.ToString(), max.ToString());
				gain.Text = this._gainValue.ToString();
			}
			else
			{
				this._gainValue = gain.Text;
			}
		}

		/// <summary>
		/// データチェック ローパス
		/// </summary>
		private void lowPass1_LostFocus(object sender, RoutedEventArgs e)
		{
			// Same pattern as the gain check, using the range chosen in the constructor. Example
			// with 10 to 1000: "1500" fails and the box reverts, while "800" is accepted.
			int min = this._checkFilterMinValue;
			int max = this._checkFilterMaxValue;
			bool error = true;
			RangeIntCheck(lowPass1.Text, min, max, ref error);
			if (error)
			{
				ShowRangeErrorMessage(min.ToString(), max.ToString());
				lowPass1.Text = this._lowPass1Value.ToString();
			}
			else
			{
				this._lowPass1Value = lowPass1.Text;
			}
		}
		/// <summary>
		/// データチェック ローパス
		/// </summary>
		private void lowPass2_LostFocus(object sender, RoutedEventArgs e)
		{
			int min = this._checkFilterMinValue;
			int max = this._checkFilterMaxValue;
			bool error = true;
			RangeIntCheck(lowPass2.Text, min, max, ref error);
			if (error)
			{
				ShowRangeErrorMessage(min.ToString(), max.ToString());
				lowPass2.Text = this._lowPass2Value.ToString();
			}
			else
			{
				this._lowPass2Value = lowPass2.Text;
			}
		}
		/// <summary>
		/// データチェック NOTCH
		/// </summary>
		private void notch1_LostFocus(object sender, RoutedEventArgs e)
		{
			int min = this._checkFilterMinValue;
			int max = this._checkFilterMaxValue;
			bool error = true;
			RangeIntCheck(notch1.Text, min, max, ref error);
			if (error)
			{
				ShowRangeErrorMessage(min.ToString(), max.ToString());
				notch1.Text = this._notch1Value.ToString();
			}
			else
			{
				this._notch1Value = notch1.Text;
			}
		}
		/// <summary>
		/// データチェック NOTCH
		/// </summary>
		private void notch2_LostFocus(object sender, RoutedEventArgs e)
		{
			int min = this._checkFilterMinValue;
			int max = this._checkFilterMaxValue;
			bool error = true;
			RangeIntCheck(notch2.Text, min, max, ref error);
			if (error)
			{
				ShowRangeErrorMessage(min.ToString(), max.ToString());
				notch2.Text = this._notch2Value.ToString();
			}
			else
			{
				this._notch2Value = notch2.Text;
			}
		}

		/// <summary>
		/// データチェック Q
		/// </summary>
		private void q1_LostFocus(object sender, RoutedEventArgs e)
		{
			// Q must parse as a number from 0.1 to 9.9 with at most one decimal place; "2.5"
			// passes, and "2.55" fails on the decimal count.
			if (!RangeDoubleCheck(this.QMin, this.QMax, q1.Text, 1))
			{
				ShowRangeErrorMessage(this.QMin.ToString(), this.QMax.ToString());
				q1.Text = this._q1Value.ToString();
			}
			else
			{
				this._q1Value = q1.Text;
			}

		}
		/// <summary>
		/// データチェック Q
		/// </summary>
		private void q2_LostFocus(object sender, RoutedEventArgs e)
		{
			if (!RangeDoubleCheck(this.QMin, this.QMax, q2.Text, 1))
			{
				ShowRangeErrorMessage(this.QMin.ToString(), this.QMax.ToString());
				q2.Text = this._q2Value.ToString();
			}
			else
			{
				this._q2Value = q2.Text;
			}
		}

		/// <summary>
		/// 入力値の整数範囲チェック
		/// </summary>
		/// <param name="target">チェック対象の値</param>
		/// <param name="min">範囲の最小値</param>
		/// <param name="max">範囲の最大値</param>
		/// <param name="error">範囲内の整数ならfalseに設定される</param>
		/// <returns>入力された値</returns>
		private int RangeIntCheck(string target, int min, int max, ref bool error)
		{
			int value;

			// Clears error only when the text parses as an integer within min and max inclusive;
			// it never sets error to true, so callers must pass true.
			if (int.TryParse(target, out value) && min <= value && value <= max)
			{
				error = false;
			}

			// The parsed value is returned, and it is 0 when parsing fails.
			return value;
		}

		/// <summary>
		/// 	実数の範囲チェック
		/// </summary>
		private static bool RangeDoubleCheck(double min, double max, string value, int defLen)
		{
			//double型に変換できるかチェック
			double d;
			// Text that is not a number fails before the decimal places are counted.
			if (!double.TryParse(value, out d))
				return false;

			//小数点以下桁数チェック
			int scale = GetDecimalPlaces(value, false);
			// Both bounds are inclusive, so 0.1 and 9.9 themselves pass.
			if ((min <= d) && (d <= max) && (scale <= defLen))
				return true;

			return false;
		}

		/// <summary>
		/// 小数点以下桁数の取得
		/// </summary>
		/// <param name="target">チェック対象の値</param>
		/// <param name="trimEndZeroFlg">末尾の０を除去するか否か</param>
		/// <returns>(int)チェック対象の小数点以下桁数</returns>
		private static int GetDecimalPlaces(string target, bool trimEndZeroFlg)
		{
			// Null or empty text counts as having no decimal places.
			if (string.IsNullOrEmpty(target))
			{
				return 0;
			}

			if (trimEndZeroFlg)
			{
				target = target.TrimEnd('0');
			}

			// Counts the characters after the first '.': "1.50" gives 2 without trimming and 1
			// with trimEndZeroFlg, and text without a point gives 0.
			int indexOfPoint = target.IndexOf('.');
			return indexOfPoint < 0 ? 0 : target.Substring(indexOfPoint + 1).Length;
		}

		/// <summary>
		/// The localized message is a format string filled with min and max, so both bounds appear
		/// in the warning.
		/// </summary>
		private void ShowRangeErrorMessage(string min, string max)
		{
			MessageBox.Show(Window.GetWindow(this), string.Format(_resource.getLanguage("RES_ID_MESS_RANGE_ERROR_2"), min, max), AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
		}

		#endregion

		/// <summary>
		/// これらドライバータイプで挙動を変えるなら、
		/// 別でリソースに対象のドライバータイプを設定してください。
		/// </summary>
		/// <param name="driverType">対象の駆動装置のタイプ</param>
		/// <returns>true:対象のタイプだった</returns>
		private static bool ChkDriver(string driverType)
		{
			// MUドライバタイプ対応
			if ((driverType == ResourceManager.ResourceManager.TS_TYPE)
				|| (driverType == ResourceManager.ResourceManager.TH_TYPE)
				|| (driverType == ResourceManager.ResourceManager.MU_TYPE)
				|| (driverType == ResourceManager.ResourceManager.XS_TYPE)
				|| ResourceManager.DriverTypeManager.IsAXDDriver(driverType))
			{
				// Matched types get the wider FilterMin to FilterMax range in the constructor.
				return true;
			}

			return false;
		}

	}

	/// <summary>
	/// Carries every dialog value as a string in both directions; FilterSwitch holds the decimal
	/// text of the four-bit enable mask.
	/// </summary>
	public class NotchFilterData
	{
		public string Gain { get; set; }

		public string LowPass1 { get; set; }

		public string LowPass2 { get; set; }

		public string Notch1 { get; set; }

		public string Notch2 { get; set; }

		public string Q1 { get; set; }

		public string Q2 { get; set; }

		public string FilterSwitch { get; set; }
	}
}
