/*
 * Bundles the filter-apply choice with a detail-settings object; DetailSetting starts with
 * defaults, so it is non-null until replaced.
 */
namespace AiFilterControl.Dialogs
{
    /// <summary>
    /// AiFilterWindow設定値クラス
    /// </summary>
    public class AiFilterSetting
    {
        public AiFilter.FILTER_APPLY FilterApply;
        public AiFilterDetailSetting DetailSetting = new AiFilterDetailSetting();
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public AiFilterSetting()
        {

        }
    }
}
