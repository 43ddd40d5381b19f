/*
 * Holds one point table row for either the driver side or the edit side (IsDriver). It keeps the
 * raw PointTableControl.PointTableItem and display strings formatted by the PointTableControl
 * view. SetCommonData uses the view's common formatting methods and marks the row IsCommon;
 * SetData uses the per-point ones. A comparison is called on one item with its counterpart and
 * writes the same IsMatch into both items. The common-data comparison checks the command and both
 * units, while the point comparison also checks the two values.
 */
using PointTableControl;

namespace CompareAllControl.GridRowItem
{
    /// <summary>
    /// ポイントテーブル情報項目クラス
    /// </summary>
    public class PointTableItem : BaseGridItem
    {
        readonly PointTableControl.PointTableControl _pointTableView;

        /// <summary>
        /// 格納先
        /// </summary>
        public string StorageDestination { get; private set; }
        /// <summary>
        /// ポイントテーブルの値
        /// </summary>
        public PointTableControl.PointTableItem? PointValue { get; private set; }
        /// <summary>
        /// 表示用指令値
        /// </summary>
        public string? DispCommand { get; private set; }
        /// <summary>
        /// 表示用単位1
        /// </summary>
        public string? DispUnit1 { get; private set; }
        /// <summary>
        /// 表示用単位2
        /// </summary>
        public string? DispUnit2 { get; private set; }
        /// <summary>
        /// チェックボックス状態
        /// </summary>
        public bool? IsCopyTarget { get; set; }

        /// <summary>
        /// 共通情報か
        /// </summary>
        public bool IsCommon { get; private set; }

        /// <summary>
        /// ドライバか
        /// </summary>
        public bool IsDriver { get; private set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="no">No.</param>
        /// <param name="store">文字列情報</param>
        /// <param name="view">ポイントテーブルコントロール</param>
        /// <param name="isDriver">ドライバか</param>
        public PointTableItem(string no, string store, PointTableControl.PointTableControl view, bool isDriver) : base(no)
        {
            _pointTableView = view;
            StorageDestination = store;
            IsCopyTarget = false;
            IsDriver = isDriver;
        }

        /// <summary>
        /// 共通情報のポイントテーブル情報を設定する処理
        /// </summary>
        /// <param name="item">ポイントテーブル情報</param>
        public void SetCommonData(PointTableControl.PointTableItem item)
        {
            IsCommon = true;
            PointValue = item;
            // When item is null, null is passed to each view method and PointValue becomes null.
            DispCommand = _pointTableView.GetCommonCommand(item?.CommandValue);
            DispUnit1 = _pointTableView.GetCommonUnit1(item?.Unit1Value);
            DispUnit2 = _pointTableView.GetCommonUnit2(item?.Unit2Value);
        }

        /// <summary>
        /// ポイントテーブル情報を設定する処理
        /// </summary>
        /// <param name="item">ポイントテーブル情報</param>
        public void SetData(PointTableControl.PointTableItem item)
        {
            IsCommon = false;
            PointValue = item;
            DispCommand = _pointTableView.GetCommand(item?.CommandValue);
            DispUnit1 = _pointTableView.GetUnit1(item?.Unit1Value);
            DispUnit2 = _pointTableView.GetUnit2(item?.Unit2Value);
        }

        /// <summary>
        /// 共通情報のポイントテーブルを比較し一致するかのフラグを設定する処理
        /// </summary>
        /// <param name="data">ドライバまたは編集画面の共通情報ポイントテーブル</param>
        public void CompareCommonPoint(PointTableItem data)
        {
            // A counterpart without a point value is always a mismatch.
            if (data.PointValue == null)
            {
                SetIsMatch(false);
            }
            else if (PointValue!.CommandValue != data.PointValue.CommandValue ||
                PointValue.Unit1Value != data.PointValue.Unit1Value ||
                PointValue.Unit2Value != data.PointValue.Unit2Value)
            {
                SetIsMatch(false);
            }
            else
            {
                SetIsMatch(true);
            }

            // The counterpart gets the same flag, so one call marks both rows.
            data.SetIsMatch(IsMatch);
        }

        /// <summary>
        /// ポイントテーブルを比較し一致するかのフラグを設定する処理
        /// </summary>
        /// <param name="data">ドライバまたは編集画面のポイントテーブル</param>
        public void ComparePoint(PointTableItem data)
        {
            // A counterpart without a point value is always a mismatch; otherwise all five fields
            // must be equal.
            if (data.PointValue == null)
            {
                SetIsMatch(false);
            }
            else if (PointValue!.CommandValue != data.PointValue.CommandValue ||
                PointValue.Value1Value != data.PointValue.Value1Value ||
                PointValue.Unit1Value != data.PointValue.Unit1Value ||
                PointValue.Value2Value != data.PointValue.Value2Value ||
                PointValue.Unit2Value != data.PointValue.Unit2Value)
            {
                SetIsMatch(false);
            }
            else
            {
                SetIsMatch(true);
            }

            // The counterpart gets the same flag, so one call marks both rows.
            data.SetIsMatch(IsMatch);
        }
    }
}
