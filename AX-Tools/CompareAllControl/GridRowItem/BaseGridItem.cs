namespace CompareAllControl.GridRowItem
{
    /// <summary>
    /// 一覧基底クラス
    /// </summary>
    public class BaseGridItem
    {
        /// <summary>
        /// No.プロパティ
        /// </summary>
        public string No { get; private set; }
        /// <summary>
        /// 値が一致するかのフラグプロパティ
        /// </summary>
        public bool IsMatch { get; private set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="no">No.</param>
        public BaseGridItem(string no)
        {
            // IsMatch starts false, so an item shows as mismatched until CompareData or SetIsMatch
            // is called.
            No = no;
        }

        /// <summary>
        /// ドライバの値と編集画面の値が一致するかを比較する処理
        /// </summary>
        /// <param name="driverData">ドライバの値</param>
        /// <param name="editData">編集画面の値</param>
        public void CompareData(string driverData, string editData)
        {
            // This is an ordinal string comparison. Two nulls match, but null and an empty string
            // do not.
            IsMatch = driverData == editData;
        }

        /// <summary>
        /// 一致するかのフラグを設定する処理
        /// </summary>
        /// <param name="isMatch">一致フラグ</param>
        public void SetIsMatch(bool isMatch)
        {
            IsMatch = isMatch;
        }
    }
}
