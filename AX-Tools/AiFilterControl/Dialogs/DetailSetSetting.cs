/*
 * Default detail settings are an LPF value of 100, a notch search band of 100 to 500, Q of 1.0 and
 * normal Sigma; the other enum fields start at their zero value.
 */
namespace AiFilterControl.Dialogs
{
    /// <summary>
    /// 詳細設定値クラス
    /// </summary>
    public class AiFilterDetailSetting
    {
        public AiFilter.LPF_SETTING_VAL LPSet;
        public int LPSetVal = 100;
        public int UpperFreq = 500;
        public int LowerFreq = 100;
        public AiFilter.NOTCH_Q_SELECT QSelect;
        public double QVal = 1.0;
        public AiFilter.FILTER_APPLY_NUM Sigma = AiFilter.FILTER_APPLY_NUM.NUM_NORMAL;
        public AiFilter.NOTCH_CALC NotchFreq;
    }
}
