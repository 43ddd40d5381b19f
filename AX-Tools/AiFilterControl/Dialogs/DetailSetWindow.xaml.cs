/*
 * Dialog that edits one AiFilterDetailSetting through radio groups and numeric inputs.
 * SetDetalValue copies the object into the controls and keeps its reference. BtnOK_Click reads
 * every control back into that same object, and GetSetDetailVal returns it. So with a
 * caller-supplied object, OK edits it in place and cancel leaves it untouched. Each enum has a Get
 * and Set pair that maps its radio group, and the Checked and Unchecked handlers make the LPF
 * value and Q inputs editable only while their radios are selected.
 */
using System.Windows;
using System.Windows.Controls;

namespace AiFilterControl.Dialogs
{
    /// <summary>
    /// DetailSetWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class DetailSetWindow : Window
    {
        /// <summary>
        /// Default target, so OK still has an object to fill if SetDetalValue was never called.
        /// </summary>
        private AiFilterDetailSetting _aiFilterDetail = new AiFilterDetailSetting();
        public DetailSetWindow()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Every field is overwritten from the controls, including the LPF value and Q even when
        /// their inputs are disabled.
        /// </summary>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            //LPFタイプ
            _aiFilterDetail.LPSet = GetLpfSelect();

            //LPF値
            _aiFilterDetail.LPSetVal = (int)lpInputVal.Value;

            //ノッチ検出上限値
            _aiFilterDetail.UpperFreq = (int)UpperFreqVal.Value;

            //ノッチ検出下限値
            _aiFilterDetail.LowerFreq = (int)LowerFreqVal.Value;

            //QSelect
            _aiFilterDetail.QSelect = GetQSelect();

            //Qの値
            _aiFilterDetail.QVal = (double)QInputVal.Value;

            //シグマ
            _aiFilterDetail.Sigma = GetApplyNum();

            //つまり増加度の算出方法
            _aiFilterDetail.NotchFreq = GetNotchCalc();

            // Closing with true is what AiFilterWindow.DetailSet_Click checks before taking the
            // result.
            DialogResult = true;
        }

        /// <summary>
        /// 詳細設定値取得
        /// </summary>
        public AiFilterDetailSetting GetSetDetailVal()
        {
            return _aiFilterDetail;
        }

        /// <summary>
        /// 詳細設定値設定
        /// </summary>
        public void SetDetalValue(AiFilterDetailSetting aiFilterDetail)
        {
            //LPF
            SetLpfSelect(aiFilterDetail.LPSet);
            lpInputVal.Value = aiFilterDetail.LPSetVal;

            //NOTCH
            UpperFreqVal.Value = aiFilterDetail.UpperFreq;
            LowerFreqVal.Value = aiFilterDetail.LowerFreq;

            //Q値
            SetQSelect(aiFilterDetail.QSelect);
            QInputVal.Value = aiFilterDetail.QVal;

            //適用数
            SetApplyNum(aiFilterDetail.Sigma);

            //つまり増加度
            SetNotchCalc(aiFilterDetail.NotchFreq);
            // Keeping the reference rather than a copy is what lets BtnOK_Click write straight
            // into the caller's object.
            _aiFilterDetail = aiFilterDetail;
        }

        /// <summary>
        /// 選択したLPF値をEnumにして返却
        /// </summary>
        /// <returns></returns>
        public AiFilter.LPF_SETTING_VAL GetLpfSelect()
        {
            // With none of the four checked, this falls back to VAL_STB.
            if (lpfSafty.IsChecked == true)
            {
                return AiFilter.LPF_SETTING_VAL.VAL_STB;
            }
            else if (lpfNomal.IsChecked == true)
            {
                return AiFilter.LPF_SETTING_VAL.VAL_NORMAL;
            }
            else if (lpfResponse.IsChecked == true)
            {
                return AiFilter.LPF_SETTING_VAL.VAL_RESP;
            }
            else if (lpfSetting.IsChecked == true)
            {
                return AiFilter.LPF_SETTING_VAL.VAL_ARB;
            }
            else
            {
                return AiFilter.LPF_SETTING_VAL.VAL_STB;
            }
        }

        /// <summary>
        /// 選択したLPFをラジオボタンに設定
        /// </summary>
        public void SetLpfSelect(AiFilter.LPF_SETTING_VAL lPF)
        {
            // A value outside the four leaves the radios as they were.
            if (lPF == AiFilter.LPF_SETTING_VAL.VAL_STB)
            {
                lpfSafty.IsChecked = true;
            }
            else if (lPF == AiFilter.LPF_SETTING_VAL.VAL_NORMAL)
            {
                lpfNomal.IsChecked = true;
            }
            else if (lPF == AiFilter.LPF_SETTING_VAL.VAL_RESP)
            {
                lpfResponse.IsChecked = true;
            }
            else if (lPF == AiFilter.LPF_SETTING_VAL.VAL_ARB)
            {
                lpfSetting.IsChecked = true;
            }
        }

        /// <summary>
        /// Checked can fire while InitializeComponent is still building the window, before
        /// lpInputVal is assigned; the null check skips that early call.
        /// </summary>
        private void LpfSettingRadio_Checked(object sender, RoutedEventArgs e)
        {
            if (lpInputVal == null)
                return;
            // The LPF value input is editable only while this radio is checked.
            lpInputVal.IsEnabled = true;
        }

        /// <summary>
        /// Selecting any other LPF radio unchecks this one and disables the input again.
        /// </summary>
        private void LpfSettingRadio_Unchecked(object sender, RoutedEventArgs e)
        {
            if (lpInputVal == null)
                return;
            lpInputVal.IsEnabled = false;
        }

        /// <summary>
        /// 選択したQFactorをEnumにして返却
        /// </summary>
        /// <returns></returns>
        public AiFilter.NOTCH_Q_SELECT GetQSelect()
        {
            // Falls back to Q_FIX when neither radio is checked.
            if (QFix.IsChecked == true)
            {
                return AiFilter.NOTCH_Q_SELECT.Q_FIX;
            }
            else if (QAuto.IsChecked == true)
            {
                return AiFilter.NOTCH_Q_SELECT.Q_AUTO;
            }
            else
            {
                return AiFilter.NOTCH_Q_SELECT.Q_FIX;
            }
        }
        /// <summary>
        /// Enumに基づき選択したQFactorをラジオボタンに設定
        /// </summary>
        public void SetQSelect(AiFilter.NOTCH_Q_SELECT qSelect)
        {
            if (qSelect == AiFilter.NOTCH_Q_SELECT.Q_FIX)
            {
                QFix.IsChecked = true;
            }
            else if (qSelect == AiFilter.NOTCH_Q_SELECT.Q_AUTO)
            {
                QAuto.IsChecked = true;
            }
        }
        /// <summary>
        /// Uses the same early-call guard as the LPF handlers; the Q input is editable only while
        /// QFix is checked.
        /// </summary>
        private void QFix_Checked(object sender, RoutedEventArgs e)
        {
            if (QInputVal == null)
                return;
            QInputVal.IsEnabled = true;
        }

        private void QFix_Unchecked(object sender, RoutedEventArgs e)
        {
            if (QInputVal == null)
                return;
            QInputVal.IsEnabled = false;
        }

        /// <summary>
        /// 選択したシグマの適用数をEnumにして返却
        /// </summary>
        /// <returns></returns>
        public AiFilter.FILTER_APPLY_NUM GetApplyNum()
        {
            // Falls back to NUM_NORMAL, the same value AiFilterDetailSetting starts with.
            if (NumMany.IsChecked == true)
            {
                return AiFilter.FILTER_APPLY_NUM.NUM_MANY;
            }
            else if (NumNomal.IsChecked == true)
            {
                return AiFilter.FILTER_APPLY_NUM.NUM_NORMAL;
            }
            else if (NumLittle.IsChecked == true)
            {
                return AiFilter.FILTER_APPLY_NUM.NUM_LITTLE;
            }
            else
            {
                return AiFilter.FILTER_APPLY_NUM.NUM_NORMAL;
            }
        }

        /// <summary>
        /// 適用数をラジオボタンに設定
        /// </summary>
        public void SetApplyNum(AiFilter.FILTER_APPLY_NUM filterApplyNum)
        {
            // A value outside the three leaves the radios unchanged.
            if (filterApplyNum == AiFilter.FILTER_APPLY_NUM.NUM_MANY)
            {
                NumMany.IsChecked = true;
            }
            else if (filterApplyNum == AiFilter.FILTER_APPLY_NUM.NUM_NORMAL)
            {
                NumNomal.IsChecked = true;
            }
            else if (filterApplyNum == AiFilter.FILTER_APPLY_NUM.NUM_LITTLE)
            {
                NumLittle.IsChecked = true;
            }
        }

        /// <summary>
        /// 選択したつまり増加度の算出方法をEnumにして返却
        /// </summary>
        /// <returns></returns>
        public AiFilter.NOTCH_CALC GetNotchCalc()
        {
            // Falls back to CALC_MAX when no radio is checked.
            if (NotchCalcMax.IsChecked == true)
            {
                return AiFilter.NOTCH_CALC.CALC_MAX;
            }
            else if (NotchDiff.IsChecked == true)
            {
                return AiFilter.NOTCH_CALC.CALC_DIFF;
            }
            else if (NotchMaxDiff.IsChecked == true)
            {
                return AiFilter.NOTCH_CALC.CALC_MAX_DIFF;
            }
            else
            {
                return AiFilter.NOTCH_CALC.CALC_MAX;
            }
        }

        /// <summary>
        /// つまり増加度の算出方法をラジオボタンに設定
        /// </summary>
        public void SetNotchCalc(AiFilter.NOTCH_CALC notchCalc)
        {
            // A value outside the three leaves the radios unchanged.
            if (notchCalc == AiFilter.NOTCH_CALC.CALC_MAX)
            {
                NotchCalcMax.IsChecked = true;
            }
            else if (notchCalc == AiFilter.NOTCH_CALC.CALC_DIFF)
            {
                NotchDiff.IsChecked = true;
            }
            else if (notchCalc == AiFilter.NOTCH_CALC.CALC_MAX_DIFF)
            {
                NotchMaxDiff.IsChecked = true;
            }
        }
    }
}
