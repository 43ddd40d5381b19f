/*
 * Holds one parameter row: a localized name, the driver value and the edit-screen value, and their
 * display text. Callers set both values through SetDriverData and SetEditData, which trim trailing
 * decimal zeros, and then call CompareParam. CompareParam sets IsMatch on the trimmed strings and
 * fills DispDriverData and DispEditData, which stay null until then. A value is shown through
 * combo labels when the XmlParam defines them; otherwise it is shown with its unit.
 */
using System;

using ResourceManager;
using ResourceManager.XML;

namespace CompareAllControl.GridRowItem
{
    /// <summary>
    /// パラメータ情報項目クラス
    /// </summary>
    public class ParamItem : BaseGridItem
    {
        readonly ResourceManager.ResourceManager _resource;
        readonly XmlParam _param;

        /// <summary>
        /// パラメータ名
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// 表示用ドライバ値
        /// </summary>
        public string? DispDriverData { get; private set; }
        /// <summary>
        /// ドライバ値
        /// </summary>
        public string? DriverData { get; private set; }
        /// <summary>
        /// 表示用編集画面の値
        /// </summary>
        public string? DispEditData { get; private set; }
        /// <summary>
        /// 編集画面の値
        /// </summary>
        public string? EditData { get; private set; }
        /// <summary>
        /// チェックボックス状態
        /// </summary>
        public bool? IsCopyTarget { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="resource">ResourceManagerクラス</param>
        /// <param name="param">パラメータ情報</param>
        public ParamItem(ResourceManager.ResourceManager resource, XmlParam param) : base(param.ParameterNo)
        {
            _resource = resource;
            _param = param;
            // The copy checkbox starts unchecked.
            IsCopyTarget = false;
            Name = resource.getLanguage(_param.Name);
        }

        /// <summary>
        /// ドライバ値を設定する処理
        /// </summary>
        /// <param name="data">ドライバ値</param>
        public void SetDriverData(string? data)
        {
            // A null value is stored as an empty string, so a missing value is compared and
            // displayed as empty.
            DriverData = GetZeroCut(data);
        }

        /// <summary>
        /// 編集画面の値を設定する処理
        /// </summary>
        /// <param name="data">編集画面の値</param>
        public void SetEditData(string? data)
        {
            EditData = GetZeroCut(data);
        }

        /// <summary>
        /// パラメータを比較する処理
        /// </summary>
        public void CompareParam()
        {
            // Because both values were trimmed, "1.50" and "1.5" count as a match. If a setter has
            // not run, its value is still null.
            CompareData(DriverData!, EditData!);
            SetDispValue();
        }

        /// <summary>
        /// ドライバ値または編集画面の値の余分な0を削除する処理
        /// </summary>
        /// <param name="data">ドライバ値または編集画面の値</param>
        /// <returns>0削除後のドライバ値または編集画面の値</returns>
        private string GetZeroCut(string? data)
        {
            if (data == null)
            {
                return string.Empty;
            }
            // Values without a decimal point are returned unchanged, so "100" keeps its zeros.
            if (data.IndexOf(".") < 0)
            {
                return data;
            }

            // For example, "1.500" becomes "1.5", "2.000" becomes "2." and then "2", and "0.0"
            // becomes "0".
            return data.TrimEnd('0').TrimEnd('.');
        }

        /// <summary>
        /// 表示用の値を設定する処理
        /// </summary>
        private void SetDispValue()
        {
            // "-1" in either the label id or the value list means the parameter has no combo
            // choices.
            if (_param.CmbSelectLabelId != "-1" && _param.CmbSelectValue != "-1")
            {
                // Labels and values are split on '|' and paired by position, so the value at index
                // 1 is shown with the label at index 1.
                string[] cmbSelectLabels = _resource.getLanguage(_param.CmbSelectLabelId).Split('|');
                string[] cmbSelectValues = _param.CmbSelectValue.Split('|');

                DispDriverData = GetCmbDispValue(cmbSelectLabels, cmbSelectValues, DriverData!);
                DispEditData = GetCmbDispValue(cmbSelectLabels, cmbSelectValues, EditData!);
            }
            else
            {
                // The unit is looked up only when XmlParam.Unit is not empty.
                string unit = _param.Unit != string.Empty ? _resource.getLanguage(_param.Unit) : string.Empty;
                DispDriverData = GetDispValue(DriverData!, unit);
                DispEditData = GetDispValue(EditData!, unit);
            }
        }

        /// <summary>
        /// コンボボックス選択型の表示用の値を取得する処理
        /// </summary>
        /// <param name="selectLabels">選択肢表示文言</param>
        /// <param name="selectValues">選択肢値</param>
        /// <param name="data">値</param>
        /// <returns>コンボボックス選択型の表示用の値</returns>
        private string GetCmbDispValue(string[] selectLabels, string[] selectValues, string data)
        {
            if (data == string.Empty)
            {
                return data;
            }

            // A value that is not among the choices is shown as it is.
            int index = Array.IndexOf(selectValues, data);
            if (index < 0)
            {
                return data;
            }

            return selectLabels[index];
        }

        /// <summary>
        /// 入力型の表示用の値を取得する処理
        /// </summary>
        /// <param name="data">値</param>
        /// <param name="unit">単位</param>
        /// <returns>入力型の表示用の値</returns>
        private string GetDispValue(string data, string unit)
        {
            if (data == string.Empty)
            {
                return data;
            }

            // For example, "1.5" with unit "mm" gives "1.5 mm". With an empty unit the result ends
            // with a space.
            return $"{data} {unit}";
        }
    }
}
