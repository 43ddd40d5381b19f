using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using C1.WPF.FlexGrid;
using ResourceManager;
using VisualProgramControl.Models;
using VisualProgramControl.XML;
using VisualProgramControl.ViewModels;
using VisualProgramControl.ModalDialog;

namespace VisualProgramControl.TableProgram {
    //行ヘッダ、列ヘッダに数値を表示するセル
    public class CustomCellFactory : CellFactory {
        /// <summary>
        /// This shows the grid's own row index as is, with no offset added.
        /// </summary>
        public override void CreateRowHeaderContent(C1FlexGrid grid, System.Windows.Controls.Border bdr, CellRange rng) {
            bdr.Child = new TextBlock { Text = rng.Row.ToString() };
        }

        public override void CreateTopLeftContent(C1FlexGrid grid, System.Windows.Controls.Border bdr, CellRange rng) {
            bdr.Child = new TextBlock { Text = "No." };
        }
    }

    /// <summary>
    /// コンボボックスの表示項目
    /// </summary>
    public class TableComboBoxItem {
        public string Key { get; set; } //キー
        public string[] Value { get; set; } //値
        public int KeyIndex { get; set; } //キーに対するindex
        //Unit1に対する値
        public int[] Unit1 { get; set; }
        //Unit1が変化時の値
        public Dictionary<int, int[]> ChangeUnit1 { get; set; }
        //Unit2に対する値
        public int[] Unit2 { get; set; }
        //Unit2が変化時の値
        public Dictionary<int, int[]> ChangeUnit2 { get; set; }
        //駆動用ブレーキ使用時 / 使用しない時 の値
        public bool[] IsEnabledBrake { get; set; }
        //MCodeが変更不可時の値
        public int[] MCode { get; set; }
        //MCodeが変更時の値
        public Dictionary<int, int[]> ChangeMCode { get; set; }
        //テーブル動作状態のindex差分
        public int InitWaitIndex { get; set; }


        /// <summary>
        /// The label argument is stored as KeyIndex. The arrays and dictionaries are kept as
        /// passed, not copied.
        /// </summary>
        public TableComboBoxItem(string key, string[] value, int label, int[] unit1, Dictionary<int, int[]> chgUnit1, int[] unit2,
                            Dictionary<int, int[]> chgUnit2, bool[] isEnabledBrake, int[] mCode, Dictionary<int, int[]> chgMCode,
                            int initIndex) {
            this.Key = key;
            this.Value = value;
            this.KeyIndex = label;
            this.Unit1 = unit1;
            this.ChangeUnit1 = chgUnit1;
            this.Unit2 = unit2;
            this.ChangeUnit2 = chgUnit2;
            this.IsEnabledBrake = isEnabledBrake;
            this.MCode = mCode;
            this.ChangeMCode = chgMCode;
            this.InitWaitIndex = initIndex;
        }
    }

    /// <summary>
    /// テーブル編集画面の１行分の情報
    /// </summary>
    public class TableItem {
        // COMMANDの表示値
        // SEGMENT選択入力値があれば COMMAND(SEGMENT選択入力値) を
        // SEGMENT選択入力値が無ければ COMMAND を返す
        public string DispCommandSelect { get; private set; }
        // OPERATION選択の表示値
        public string DispOperationSelect { get; private set; }
        // SETTING1の表示値
        public string DispValue1 { get; private set; }
        // UNIT1の表示値
        public string DispUnit1 { get; private set; }
        // SETTING2の表示値
        public string DispValue2 { get; private set; }
        // UNIT2の表示値
        public string DispUnit2 { get; private set; }
        // BRAKEの表示値
        public string DispBrake { get; private set; }
        // MCODEの表示値
        public string DispMCode { get; private set; }
        // WAIT_INPUTの表示値
        public string DispWaitInput { get; private set; }
        // NEXT TABLEの表示値
        public string DispNextTable { get; private set; }
        // COMMAND選択 enum index
        public int CommandSelectIndex { get; private set; }
        // SEGMENT選択入力値
        public string Segments { get; private set; }
        // OPERATION選択 enum index
        public int OperationSelectIndex { get; private set; }
        // SETTING1入力値
        public string Value1 { get; private set; }
        // UNIT1 enum index
        public int Unit1Index { get; private set; }
        // SETTING1 フラグ値
        public bool IsCheckedValue1 { get; private set; }
        // SETTING2入力値
        public string Value2 { get; private set; }
        // UNIT2 enum index
        public int Unit2Index { get; private set; }
        // SETTING2 フラグ値
        public bool IsCheckedValue2 { get; private set; }
        // BRAKE enum index
        public int BrakeIndex { get; private set; }
        // TIMER入力値
        public string Timer { get; private set; }
        // TIMER フラグ値
        public bool IsCheckedTimer { get; private set; }
        // MCODE enum index
        public int MCodeIndex { get; private set; }
        // MCODE2 enum index
        public int MCodeBit1Index { get; private set; }
        // MCODE3 enum index
        public int MCodeBit2Index { get; private set; }
        // MCODE4 enum index
        public int MCodeBit3Index { get; private set; }
        // WAIT_INPUT enum index
        public int WaitInputIndex { get; private set; }
        // NEXT TABLE enum index
        public int NextOperateIndex { get; private set; }
        // NEXT TABLE_NO enum index
        public int AssingNoIndex { get; private set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <remarks>
        /// canvas画像の情報をクリップボード保存するための情報を作成する用
        /// </remarks>
        public TableItem()
        {

        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="cmbCommand">cmbCommand</param>
        /// <param name="txtSegments">txtSegments</param>
        /// <param name="cmbOperation">cmbOperation</param>
        /// <param name="txtSetting1">txtSetting1</param>
        /// <param name="cmbUnit1">cmbUnit1</param>
        /// <param name="ckbSetting1">ckbSetting1</param>
        /// <param name="txtSetting2">txtSetting2</param>
        /// <param name="cmbUnit2">cmbUnit2</param>
        /// <param name="ckbSetting2">ckbSetting2</param>
        /// <param name="cmbBrake">cmbBrake</param>
        /// <param name="txtTimer">txtTimer</param>
        /// <param name="ckTimer">ckTimer</param>
        /// <param name="cmbMcode">cmbMcode</param>
        /// <param name="cmbMcode1">cmbMcode1</param>
        /// <param name="cmbMcode2">cmbMcode2</param>
        /// <param name="cmbMcode3">cmbMcode3</param>
        /// <param name="cmbWaitInput">cmbWaitInput</param>
        /// <param name="cmbNext">cmbNext</param>
        /// <param name="cmbAssingNo">cmbAssingNo</param>
        public TableItem(ComboBox cmbCommand, TextBox txtSegments, ComboBox cmbOperation, TextBox txtSetting1, ComboBox cmbUnit1,
            CheckBox ckbSetting1, TextBox txtSetting2, ComboBox cmbUnit2, CheckBox ckbSetting2, ComboBox cmbBrake, TextBox txtTimer,
            CheckBox ckTimer, ComboBox cmbMcode, ComboBox cmbMcode1, ComboBox cmbMcode2, ComboBox cmbMcode3, 
            ComboBox cmbWaitInput, ComboBox cmbNext, ComboBox cmbAssingNo ) {

            // COMMAND選択 enum index
            CommandSelectIndex = cmbCommand.SelectedIndex;
            // SEGMENT選択入力値
            Segments = txtSegments.Text;
            // COMMANDの表示値
            DispCommandSelect = GetDispCommand(cmbCommand.Text);
            // OPERATION選択 enum index
            OperationSelectIndex = cmbOperation.SelectedIndex;
            // OPERATION選択の表示
            DispOperationSelect = cmbOperation.SelectedItem.ToString();
            // SETTING1入力値
            Value1 = txtSetting1.Text;
            // UNIT1 enum index
            Unit1Index = cmbUnit1.SelectedIndex;
            // SETTING1 フラグ値
            IsCheckedValue1 = ckbSetting1.IsChecked.GetValueOrDefault();
            // SETTING2入力値
            Value2 = txtSetting2.Text;
            // UNIT2 enum index
            Unit2Index = cmbUnit2.SelectedIndex;
            // SETTING2 フラグ値
            IsCheckedValue2 = ckbSetting2.IsChecked.GetValueOrDefault();
            // SETTING1 出力値
            DispValue1 = GetDispValue(txtSetting1);
            // UNIT1 出力値
            DispUnit1 = GetDispValue(cmbUnit1);
            // SETTING2 出力値
            DispValue2 = GetDispValue(txtSetting2);
            // UNIT2 出力値
            DispUnit2 = GetDispValue(cmbUnit2);
            // BRAKE enum index
            BrakeIndex = cmbBrake.SelectedIndex;
            // TIMER入力値
            Timer = txtTimer.Text;
            // TIMER フラグ値
            IsCheckedTimer = ckTimer.IsChecked.GetValueOrDefault();
            // BRAKEの表示値
            DispBrake = GetDispBrakeValue(cmbBrake, txtTimer, IsCheckedTimer);
            // MCODE enum index
            MCodeIndex = cmbMcode.SelectedIndex;
            // MCODE2 enum index
            MCodeBit1Index = cmbMcode1.SelectedIndex;
            // MCODE3 enum index
            MCodeBit2Index = cmbMcode2.SelectedIndex;
            // MCODE4 enum index
            MCodeBit3Index = cmbMcode3.SelectedIndex;
            // MCODEの表示値
            DispMCode = GetDispMCodeValue(cmbMcode, cmbMcode1, cmbMcode2, cmbMcode3);
            // WAIT_INPUT enum index
            WaitInputIndex = cmbWaitInput.SelectedIndex;
            // WAIT_INPUTの表示値
            DispWaitInput = GetDispCmbValue(cmbWaitInput);
            // NEXT TABLE enum index
            NextOperateIndex = cmbNext.SelectedIndex;
            // NEXT TABLE_NO enum index
            AssingNoIndex = cmbAssingNo.SelectedIndex;
            // NEXT_OPERATEの出力値
            DispNextTable = GetDispNextTableValue(cmbAssingNo, cmbNext);
        }

        /// <summary>
        /// COMMANDの表示値を取得する
        /// </summary>
        private string GetDispCommand(string command) {

            // This reads CommandSelectIndex and Segments, so the constructor must assign both
            // before calling it.
            string dispCommand = command;

            if ((int)ResourceManager.TAB_COMMAND.JUMP == CommandSelectIndex) {
                // For example, command text "X" with Segments "3" gives "X(3)". Other commands
                // show the combo text alone.
                dispCommand = dispCommand + "(" + Segments + ")";
            }

            return dispCommand;
        }

        /// <summary>
        /// BRAKEの表示値を取得する
        /// </summary>
        /// <param name="cmbBrake">cmbBrake</param>
        /// <param name="txtTimer">txtTimer</param>
        /// <param name="isCheckedTimer">ckbTimer</param>
        /// <returns>BRAKEの表示値</returns>
        private string GetDispBrakeValue(ComboBox cmbBrake, TextBox txtTimer, bool isCheckedTimer) {

            string dispBrake = GetDispValue(cmbBrake);

            // This reads BrakeIndex, which the constructor sets just before. When brake use is
            // selected, the timer text is appended in brackets, or "-" if the timer checkbox is
            // checked.
            if ((int)ResourceManager.TAB_BRAKE_USE.Use == BrakeIndex) {
                dispBrake = dispBrake + "(" + GetDispValue(txtTimer, isCheckedTimer) + ")";
            }

            return dispBrake;
        }

        /// <summary>
        /// MCODEの表示値を取得する
        /// </summary>
        /// <param name="cmbMcode">cmbMcode</param>
        /// <param name="cmbMcode1">cmbMcode1</param>
        /// <param name="cmbMcode2">cmbMcode2</param>
        /// <param name="cmbMcode3">cmbMcode3</param>
        /// <returns>MCODEの表示値</returns>
        private string GetDispMCodeValue(ComboBox cmbMcode, ComboBox cmbMcode1, ComboBox cmbMcode2, ComboBox cmbMcode3) {

            string dispMcode = GetDispCmbValue(cmbMcode);

            // 入力設定の場合のみビットの値を取得
            if ((int)ResourceManager.TAB_MCODE_DTL.Input == MCodeIndex) {
                // This reads MCodeIndex, so it must be assigned first. The three bit combos are
                // shown as "(a,b,c)" and are not replaced by "-" when disabled.
                dispMcode +=
                    $"({GetDispCmbValue(cmbMcode1)},{GetDispCmbValue(cmbMcode2)},{GetDispCmbValue(cmbMcode3)})";
            }

            return dispMcode;
        }

        /// <summary>
        /// NEXT_OPERATEの表示値を取得する
        /// </summary>
        /// <param name="cmb">cmbAssingNo</param>
        /// <param name="cmb2">cmbNext</param>
        /// <returns>NEXT_OPERATEの表示値</returns>
        private string GetDispNextTableValue(ComboBox cmb, ComboBox cmb2) {

            // NEXT_OPERATEが「指定なし(STOP)」の場合はNEXT_TABLEを表示しない
            if (!cmb.IsEnabled) {
                // While the table-number combo is disabled, the next-operation combo's text is
                // shown in its place.
                return GetDispCmbValue(cmb2);
            }
            return GetDispCmbValue(cmb);
        }

        /// <summary>
        /// SETTING1 出力値を取得する
        /// </summary>
        /// <param name="txb">SETTING1入力値</param>
        /// <returns>SETTING1 出力値</returns>
        private string GetDispValue(TextBox txb) {

            // 入力不可設定の場合
            if (!txb.IsEnabled) {
                // A disabled text box is shown as "-" whatever text it holds.
                return "-";
            }

            return txb.Text;
        }

        /// <summary>
        /// SETTING1 出力値を取得する
        /// </summary>
        /// <param name="txb">SETTING1入力値</param>
        /// <param name="isChecked">SETTING1 フラグ値</param>
        /// <returns>SETTING1 出力値</returns>
        private string GetDispValue(TextBox txb, bool isChecked) {

            // 入力不可設定の場合
            if (isChecked) {
                // Here a checked flag, not IsEnabled, is what turns the text into "-".
                return "-";
            }

            return txb.Text;
        }

        /// <summary>
        /// SETTING1 出力値を取得する
        /// </summary>
        /// <param name="cmb">SETTING1 enum index</param>
        /// <returns>SETTING1 出力値</returns>
        private string GetDispValue(ComboBox cmb) {

            // 入力不可設定の場合の対応 [enableがfalseの時に "-" で格納しておきたいが、バインドで位置するためここで処理]
            if (!cmb.IsEnabled) {
                // A disabled combo is shown as "-" regardless of its selection.
                return "-";
            }
            return GetDispCmbValue(cmb);
        }

        /// <summary>
        /// コンボボックスの値を取得する
        /// </summary>
        /// <param name="cmb">cmb</param>
        /// <returns>コンボボックスの値</returns>
        private string GetDispCmbValue(ComboBox cmb) {

            var attr = cmb.SelectionBoxItem as XmlAttribute;
            if (null != attr) {
                // Items bound from XML are XmlAttribute nodes. Their Value is the display text,
                // which ToString would not give.
                return attr.Value;
            }
            return cmb.SelectionBoxItem.ToString();
        }

        /// <summary>
        /// 自身のディープコピーを行う
        /// </summary>
        /// <returns>TableItem</returns>
        public TableItem DeepCopy() {

            // MemberwiseClone is enough here, because every member is a string, int or bool.
            var copy = (TableItem)this.MemberwiseClone();
            // Any positive link index becomes 0, so the copy shows "#REF!" until SetNextTable(int)
            // applies a row offset.
            copy.AssingNoIndex = 0 < AssingNoIndex ? 0 : AssingNoIndex;
            copy.DispNextTable = copy.AssingNoIndex == 0 ? "#REF!" : DispNextTable;
            return copy;
        }

        /// <summary>
        /// コピー時に表示値を再設定する
        /// </summary>
        /// <param name="row">行番号</param>
        public void SetNextTable(int row) {
            // The offset is added to the current index, and the display is index minus one. For
            // example, 0 plus row 4 stores 4 and shows "3".
            AssingNoIndex += row;
            DispNextTable = (AssingNoIndex - 1).ToString();
        }

        /// <summary>
        /// コピー時の、範囲外を示す表示値を設定する
        /// </summary>
        public void SetNextTable() {
            // Index 0 is paired with "#REF!", the same pair DeepCopy produces.
            DispNextTable = "#REF!";
            AssingNoIndex = 0;
        }

    }
}
