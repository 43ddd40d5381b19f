/*
 * A dialog that edits the speed and acceleration time as text, starting from the values passed in.
 * OK checks both values against their ranges with two decimals. If a value is out of range, a
 * warning is shown and the dialog stays open. GetData returns the trimmed text, which the caller
 * reads after DialogResult is true.
 */
using System.Windows;

namespace Operation1Library.Dialogs
{
    /// <summary>
    /// 速度/加減速時間設定画面
    /// </summary>
    public partial class SpeedAccSetWindow : Window
    {
        /// <summary>
        /// 速度(PRM14)の範囲[rpm]
        /// </summary>
        private const double SPEED_MIN = 0.01;
        /// <summary>
        /// Speed is allowed from 0.01 to 300.00 and acceleration time from 0.01 to 50.00, both with
        /// DECIMAL_LEN decimals.
        /// </summary>
        private const double SPEED_MAX = 300.00;

        /// <summary>
        /// 加減速時間(PRM15)の範囲[秒]
        /// </summary>
        private const double ACC_TIME_MIN = 0.01;
        private const double ACC_TIME_MAX = 50.00;

        /// <summary>
        /// 小数桁数
        /// </summary>
        private const int DECIMAL_LEN = 2;

        private readonly ResourceManager.ResourceManager _resource;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="resource">リソース管理クラス</param>
        /// <param name="data">ドライバから読んだ現在の速度と加減速時間</param>
        public SpeedAccSetWindow(ResourceManager.ResourceManager resource, SpeedAccData data)
        {
            InitializeComponent();
            _resource = resource;
            Title = _resource.getLanguage("RES_ID_SPEED_ACC_SET_TITLE");
            speedLabel.Text = _resource.getLanguage("RES_ID_PARAM_NAME_14");
            speedUnit.Text = _resource.getLanguage("RES_ID_DISP_UNIT_RPM");
            accTimeLabel.Text = _resource.getLanguage("RES_ID_PARAM_NAME_15");
            accTimeUnit.Text = _resource.getLanguage("RES_ID_DISP_UNIT_SEC");
            speed.Text = data.Speed;
            accTime.Text = data.AccTime;
        }

        /// <summary>
        /// 入力した速度と加減速時間を取得する
        /// </summary>
        /// <returns>速度と加減速時間</returns>
        public SpeedAccData GetData()
        {
            // Returns the trimmed text exactly as it was checked. Nothing is parsed here.
            return new SpeedAccData { Speed = speed.Text.Trim(), AccTime = accTime.Text.Trim() };
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // Speed is checked first. If it fails, only its message appears and the acceleration
            // time is not checked.
            if (!CheckRange(speed.Text.Trim(), SPEED_MIN, SPEED_MAX) || !CheckRange(accTime.Text.Trim(), ACC_TIME_MIN, ACC_TIME_MAX))
            {
                return;
            }
            DialogResult = true;
        }

        /// <summary>
        /// 範囲外なら範囲を示すメッセージを出す
        /// </summary>
        /// <returns>範囲内ならtrue</returns>
        private bool CheckRange(string value, double min, double max)
        {
            if (OpertionTabModel.RangeDoubleCheck(min, max, value, DECIMAL_LEN))
            {
                return true;
            }
            // "F2" formats the bounds with two decimals. For example, 300 shows as "300.00" and
            // 0.01 as "0.01".
            string format = "F" + DECIMAL_LEN;
            MessageBox.Show(this, string.Format(_resource.getLanguage("RES_ID_MESS_RANGE_ERROR_2"), min.ToString(format), max.ToString(format)),
                _resource.getLanguage("RES_ID_APPNAME"), MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }
    }
}
