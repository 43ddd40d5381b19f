namespace AiGainControl.Models
{
    /// <summary>
    /// Cell value used while the score table is in area selection mode.
    /// </summary>
    public class AreaSelectCellData
    {
        // プロパティは必須
        /// <summary> ダミー文字列 </summary>
        public string DispValue { get; set; }
        /// <summary> 選択済みフラグ </summary>
        public bool IsSelect { get; set; }
        /// <summary>
        /// 選択データのクラス
        /// </summary>
        /// <param name="value">-</param>
        /// <param name="isSelect">初期状態の選択フラグ falseは非選択 </param>
        public AreaSelectCellData(string value, bool isSelect = false) 
        {
            DispValue = value;
            IsSelect = isSelect;
        }
    }
}
