/*
 * Shows a drive's parameter list in a FlexGrid with name, write-checkbox, value and unit columns,
 * validates and undoes value edits, and copies data between the grid and an XmlParamInfo. The
 * public constructor sets the headers. The first SetDriverType call loads the parameter
 * definitions and adds one row per parameter, and from then on the code addresses a row as
 * parameter number minus one. Editing follows a fixed path: a snapshot is taken at BeginningEdit
 * or CellEditEnding, then CellEditEnded validates the value and either commits it or restores the
 * snapshot. GetParam and GetParamView copy the grid into each parameter's Temp fields, and the
 * SetParamData overloads copy values back; all of them share _xmlParamInfo, the single-step
 * history fields and the two change flags.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using C1.WPF.FlexGrid;
using System.Windows.Input;
using System.Text.RegularExpressions;
using ResourceManager;
using ResourceManager.XML;

namespace ParamControl
{
    public partial class ParamControl : UserControl
    {
        /// <summary>
        /// Each value is used directly as a paramGrid column index through an int cast.
        /// </summary>
        private enum gridIndex
        {
            ParamName,      // 0
            WriteParam,     // 1
            ParamValue,     // 2
            ParamUnit,      // 3
            ParamGroup,     // 4
            ParamNo,        // 5
        }

        /// <summary>
        /// Text for the fixed top-left cell, above the row headers that show each ParameterNo.
        /// </summary>
        private readonly string TopLeftCell   = "No.";
        private readonly SolidColorBrush m_color = new SolidColorBrush(Colors.LightGoldenrodYellow);  // 選択ハイライト色

        /// <summary>
        /// Parameter numbers, not row indexes, of the three checkbox groups that are enabled,
        /// disabled and synchronised together; a row matches when its index plus one is in the
        /// array.
        /// </summary>
        private readonly int[]       _antiVibrationFilterNo = { 62, 63, 64, 65, 66, 70, 71 };
        private readonly int[]       _autoTuningNo = { 80, 81, 82, 83, 87, 88, 89 };
        private readonly int[]       _gainNo = { 101, 102 };
        /// <summary>
        /// Single-slot edit history: the cell last edited or snapshotted, shared by Undo, Redo,
        /// CellEditEnded and InitPart_Click.
        /// </summary>
        private int                  _hisRow;
        private int                  _hisCol;
        /// <summary>
        /// Value held before the current edit; restored by Undo and by a failed validation.
        /// </summary>
        private object               _beforeValue { get; set; }
        /// <summary>
        /// Committed value after the last accepted edit; reapplied by Redo.
        /// </summary>
        private object               _lastValue { get; set; }
        /// <summary>
        /// Set by every edit, check click and load; GetIsChangeData returns it, and no shown method
        /// sets it back to false.
        /// </summary>
        private bool                 _isChange { get; set; }
        /// <summary>
        /// Pending-save flag; cleared by ResetIsChange and by loading through SetParamData with
        /// readFile true.
        /// </summary>
        private bool                 _isSaveFlg { get; set; }
        private string               AppName = "";
        private string               RangeString = "to";
        private char                 CmbSplitValue = '|';    // 85|86|88 → 85,86,88
        private string               RangeSplitValue = "=";  // 85=86=88 → 85～86～88
        /// <summary>
        /// Source of localized strings and of the per-driver XmlParamInfo.
        /// </summary>
        private ResourceManager.ResourceManager _resource;
        private string               _selectDriverType;
        /// <summary>
        /// Definitions for the current driver; Parameters[i] always pairs with grid row i.
        /// </summary>
        private XmlParamInfo         _xmlParamInfo;

        //--------------------------------------------------------------

        private ParamControl()
        {
            // Only builds the XAML tree; the public constructor chains here before using the named
            // header elements.
            InitializeComponent();
        }

        //--------------------------------------------------------------

        public ParamControl(ResourceManager.ResourceManager resource) : this()
        {
            // The resource must be stored first because every following line and most methods read
            // localized text through it.
            _resource = resource;

            // AppName is the caption of every warning box; RangeString joins bounds, e.g. min 0
            // and max 100 display as "0" + RangeString + "100".
            AppName = _resource.getLanguage("RES_ID_APPNAME");
            RangeString = _resource.getLanguage("RES_ID_RANGE_STRING");

            // ヘッダー設定(表示名)
            headerName.Header = _resource.getLanguage("RES_ID_ITEM_NAME");    // "表示名"
            headerWrite.Header = _resource.getLanguage("RES_ID_STORE");       // "書込"
            headerValue.Header = _resource.getLanguage("RES_ID_SETTING_VALUE"); // "設定値"
            headerUnit.Header = _resource.getLanguage("RES_ID_UNIT");        // "単位"
        }

//--------------------------------------------------------------

        //コンストラクタに書きたかったが、IO40時にR7CPDを読み込んでから、この部品が作られているのでここで作る
        public void SetDriverType(string selectDriverType)
        {
            // Only the first call builds rows; later calls skip to the assignment below, so rows
            // for a new driver are rebuilt through UpdateType, UpdateView and ClearParamData
            // instead.
            if (_selectDriverType == null)
            {
                _selectDriverType = selectDriverType;
                // If this yields null, SetParamList adds no rows and later methods that index
                // _xmlParamInfo are not usable.
                _xmlParamInfo = _resource.GetXmlParamInfo(selectDriverType);

                // 左上に編集不可テキスト設定
                paramGrid.TopLeftCells[0, 0] = TopLeftCell;
                DefaultButtonSetting();

                // 初期パラメータ登録
                SetParamList();

                // Selects the basic category; UpdateShowParam later reads which radio is checked
                // to reapply the row filter.
                radioBasic.IsChecked = true;

                paramGrid.CellFactory = new ParamCellFactory();
            }
            // Runs on every call, so IsAXDDriver checks in ReadCheckBoxUpdate and chk_Click see
            // the latest type even after the first build.
            _selectDriverType = selectDriverType;   // 機種変更後の種別もAXDの判定に使う
        }

        //--------------------------------------------------------------

        // 初期パラメータ登録
        private void SetParamList()
        {
            if (_xmlParamInfo == null)
            {
                return;
            }

            // Adds exactly one row per parameter, which creates the row index = Parameters index
            // pairing used everywhere else.
            for (int i = 0; i < _xmlParamInfo.Parameters.Count; i++)
            {
                paramGrid.Rows.Add(new Row());

                SetInitParamItem(i);
            }
            SetRowHeadersSize();
            // Starts the anti-vibration, gain and auto-tuning checkboxes disabled and unchecked,
            // whatever their InitInput says.
            ReadCheckBoxUpdate(false);
        }

        //--------------------------------------------------------------

        // 行ヘッダーの幅設定(3桁のNo.を表示できる幅)
        public void SetRowHeadersSize()
        {
            // 35 pixels fits a three-digit parameter number in the row header.
            int width = 35;
            paramGrid.RowHeaders.Columns[0].Width = new GridLength(width);
            paramGrid.RowHeaders.Columns[0].MinWidth = width;
        }

        //--------------------------------------------------------------

        /// <summary>
        /// パラメータ項目設定
        /// </summary>
        private void SetInitParamItem(int i)
        {
            // 左端の行ヘッダー
            paramGrid.RowHeaders[i, 0] = _xmlParamInfo.Parameters[i].ParameterNo;

            // 名称列
            paramGrid[i, (int)gridIndex.ParamName] = _resource.getLanguage(_xmlParamInfo.Parameters[i].Name);
            
            // 単位列
            if (_xmlParamInfo.Parameters[i].Unit != string.Empty)   // 2025/04/15
            {
                // An empty Unit leaves the unit cell empty instead of looking up an empty resource
                // id.
                paramGrid[i, (int)gridIndex.ParamUnit] = _resource.getLanguage(_xmlParamInfo.Parameters[i].Unit);
            }

            // 書き込むCheckBox
            if (_xmlParamInfo.Parameters[i].ChkShow)
            {
                // Rows with ChkShow false get no checkbox, and their WriteParam cell stays null.
                AddCheckBox(i);
            }

            // デフォルト値設定
            SetDefaltValue(i, _xmlParamInfo);

            // 入力不可の場合は背景が白だと気持ち悪いかと思ったので色をつけた
            SetNotEnableColor(i);

            // 設定値列以外は編集不可
            ((RowCol)paramGrid.Rows[i]).IsReadOnly = true;

            // 表示、非表示
            ((RowCol)paramGrid.Rows[i]).Visible = _xmlParamInfo.Parameters[i].Show;
        }
        //--------------------------
        public void SetNotEnableColor(int gridRow)
        {
            // 入力不可の場合は背景が白だと気持ち悪いかと思ったので色をつけた
            if (!_xmlParamInfo.Parameters[gridRow].ValueEnable)
            {
                ((RowCol)paramGrid.Rows[gridRow]).Background = Brushes.WhiteSmoke;

            }
            else
            {
                ((RowCol)paramGrid.Rows[gridRow]).Background = Brushes.White;
            }
        }

        //--------------------------------------------------------------

        public void SetParamNameLabel(int gridRow, string name)
        {
            // Column 0 is the ParamName column.
            paramGrid[gridRow, 0] = name;
        }

        //--------------------------------------------------------------

        private CheckBox AddCheckBox(int gridRow)
        {
            // Built per row with InitInput as the initial check and ChkEnable as enabled state;
            // returned so UpdateCheckBox can set its state directly.
            CheckBox chk = new CheckBox();

            chk.VerticalAlignment   = VerticalAlignment.Center;
            chk.HorizontalAlignment = HorizontalAlignment.Center;

            chk.IsChecked = _xmlParamInfo.Parameters[gridRow].InitInput;

            // Button.ClickEvent is the ButtonBase click routed event, which CheckBox also raises,
            // so clicks reach chk_Click.
            chk.AddHandler(Button.ClickEvent, new RoutedEventHandler(chk_Click));
            chk.IsEnabled = _xmlParamInfo.Parameters[gridRow].ChkEnable;
            
            // The control object itself is the cell content, so readers fetch it back with 'as
            // CheckBox'.
            paramGrid[gridRow, (int)gridIndex.WriteParam] = chk;

            return chk;

        }

        //--------------------------------------------------------------
        // 読取専用時のチェックボックス更新処理
        // △リセットボタン時は循環型フィルタを励振有に変更は処理なし
        // △NC機能系入力補助時は循環型フィルタの変更は処理なし

        public void ReadCheckBoxUpdate(bool read)
        {
            //反共振フィルタの全部は即時書込みチェック不可
            foreach (int item in _antiVibrationFilterNo)
            {
                // read true enables these boxes and false disables them; SetEnableCheckBox also
                // unchecks any box it disables.
                SetEnableCheckBox(item, read);
            }

            //ゲイン
            foreach (int item in _gainNo)
            {
                SetEnableCheckBox(item, read);
            }

            // ゲインチューニング種類
            // 0:補正なし
            // 1:調整モード1(機械剛性設定:1～15)
            // 2:調整モード2(機械剛性設定:1～31)
            // 3:自動調整
            // 4:（非対応）
            // 5:直接位相パラメータ設定モード

            int _gainParamNo = 83;  // 過渡特性優先度NN
            // Parameter No. 83 is row 82; Convert.ToString turns an empty cell into "" so the
            // comparison below never throws.
            var selectValue = Convert.ToString(paramGrid[_gainParamNo - 1, (int)gridIndex.ParamValue]);
            
            // ECD以外は、オートチューニングは常に出力可能
            // 2024/09/12 量産AXDにキースイッチをつける
            // チューニングレス有効時は、オートチューニングは常に出力可能
            if (read && selectValue == "0" && !DriverTypeManager.IsAXDDriver(_selectDriverType))
            {
                // Example: read true, value "0", non-AXD driver gives read false, so the
                // auto-tuning boxes end up disabled and unchecked while the filter and gain boxes
                // stay enabled.
                read = false;
            }

            //オートチューニング
            foreach (int item in _autoTuningNo)
            {
                SetEnableCheckBox(item, read);
            }
        }

        //--------------------------------------------------------------

        private void chk_Click(object sender, EventArgs e)
        {
            // チェックボックスにクリックされたイベントハンドラーを追加

            _isChange = true;
            _isSaveFlg = true;

            // The checkbox sits in a Border whose Grid.Row is zero-based; adding one gives the
            // parameter number used by the arrays, e.g. Grid.Row 61 gives 62, the first
            // anti-vibration number.
            CheckBox chk = sender as CheckBox;

            // チェックボックスの行取得
            int row = (int)((sender as CheckBox).Parent as Border).GetValue(Grid.RowProperty) + 1; 

            // 反共振フィルタ全て同期
            if (Array.IndexOf(_antiVibrationFilterNo, row) >= 0)
            {
                // A click on any anti-vibration box copies its state to all seven, for every
                // driver type.
                SetOtherCheck(chk, _antiVibrationFilterNo);
            }
            else
            {
                // △ECD以外はLCP-M13の関係上全てONにして欲しい
                // 2024/09/12 量産AXDにキースイッチをつける
                // チューニングレス有効時は、オートチューニングは常に出力可能

                if (DriverTypeManager.IsAXDDriver(_selectDriverType))
                {
                    // For AXD drivers the auto-tuning and gain boxes toggle one by one with no
                    // synchronisation.
                    return;
                }

                // オートチューニングNoの場合は、表もON、OFFにする処理
                if (Array.IndexOf(_autoTuningNo, row) >= 0)
                {
                    // One auto-tuning click sets all auto-tuning boxes to the same state.
                    SetOtherCheck(chk, _autoTuningNo);
                }

                // ゲインの場合は、NOT、推力もON、OFFにする処理
                else if (Array.IndexOf(_gainNo, row) >= 0)
                {
                    // Keeps both gain parameters checked or unchecked together.
                    SetOtherCheck(chk, _gainNo);
                }
            }
        }

        //--------------------------------------------------------------

        /// <summary>
        /// 指定された項目と同期して循環型フィルタのチェック状態を変更する
        /// </summary>
        /// <param name="chk">フィルタOnOffの項目(CheckBox型)</param>
        /// <param name="paramNo">No.配列</param>
        private void SetOtherCheck(CheckBox chk, int[] paramNo)
        {
            // Each listed parameter must already hold a CheckBox in its WriteParam cell for this
            // cast to work.
            foreach (var item in paramNo)
            {
                (paramGrid[item - 1, (int)gridIndex.WriteParam] as CheckBox).IsChecked = chk.IsChecked;
            }
        }

        //--------------------------------------------------------------

        private void SetEnableCheckBox(int paramNo, bool isEnable)
        {
            // Rows without a checkbox are skipped silently.
            CheckBox chk =
                paramGrid[paramNo - 1, (int)gridIndex.WriteParam] as CheckBox;

            if (chk != null)
            {
                chk.IsEnabled = isEnable;
            }

            // オートチューニング用書込み可能フラグ
            // 即時書込み有効=falseの場合オートチューニングは設定できないように
            if (chk?.IsEnabled == false)
            {
                // A disabled box is always left unchecked, so GetParam reports TempIsCheck false
                // for it.
                chk.IsChecked = false;
            }
        }

        //--------------------------------------------------------------

        // 各パラメータの初期値をEdigenから持ってきて表示する。
        // 初期値をデフォルトにしているが、ドライバの型が違うとあるパラメータが無いとか、初期値が変わってるとかありそうなので。
        public void SetDefaltValue(int row, XmlParamInfo xmlParamInfo)
        {
            // Must run first: for combo rows SetColumnType builds CmbDictionary, which the combo
            // branch below reads.
            SetColumnType(row);

            // The value cell of every checkbox-group row is cleared instead of being given the XML
            // default.
            if (Array.IndexOf(_antiVibrationFilterNo, row + 1) >= 0
                || Array.IndexOf(_autoTuningNo, row + 1) >= 0
                || Array.IndexOf(_gainNo, row + 1) >= 0)
            {
                paramGrid[row, (int)gridIndex.ParamValue] = "";
                return;
            }
            else if (xmlParamInfo.Parameters[row].CmbDictionary != null)
            {
                // Shows the label for key InitValueInt, e.g. key 1 with {0:"A",1:"B"} shows "B";
                // InitValueInt has to be a key of the dictionary.
                paramGrid[row, (int)gridIndex.ParamValue] = xmlParamInfo.Parameters[row].CmbDictionary[xmlParamInfo.Parameters[row].InitValueInt];
                return;
            }
            else if (xmlParamInfo.Parameters[row].ValueType == xmlParamInfo.ValueTypeInt)
            {
                // Int and double defaults are stored as their preformatted strings, matching the
                // string DataType of the column.
                paramGrid[row, (int)gridIndex.ParamValue] = xmlParamInfo.Parameters[row].InitValueIntStr;

            }
            else if (xmlParamInfo.Parameters[row].ValueType == xmlParamInfo.ValueTypeDouble)
            {
                paramGrid[row, (int)gridIndex.ParamValue] = xmlParamInfo.Parameters[row].InitValueDoubleStr;
            }
        }

        //--------------------------------------------------------------

        private void SetColumnType(int row)
        {
            string cmbSelectLabel;  // コンボの画面表示用文字列
            string cmbSelectValue;  // コンボの画面表示用文字を数値に変換する用

            // DataType and ValueConverter belong to the whole ParamValue column, so they are
            // switched to suit whichever row is about to be edited or written.
            if (IsComb(row, out cmbSelectLabel, out cmbSelectValue))
            {
                // The dictionary is built once and cached on the parameter object; later calls
                // reuse it.
                if (_xmlParamInfo.Parameters[row].CmbDictionary == null)
                {
                    MakeCmbDictionary(row, cmbSelectLabel, cmbSelectValue);
                }
                paramGrid.Columns[(int)gridIndex.ParamValue].DataType = typeof(string);
                // The converter gets this row's key-to-label dictionary.
                paramGrid.Columns[(int)gridIndex.ParamValue].ValueConverter = new ColumnValueConverter(_xmlParamInfo.Parameters[row].CmbDictionary);
            }
            else if (_xmlParamInfo.Parameters[row].ValueType == _xmlParamInfo.ValueTypeInt)
            {
                // Int and double rows use plain strings with no converter; a row of any other type
                // leaves whatever the previous row set.
                paramGrid.Columns[(int)gridIndex.ParamValue].DataType = typeof(string);
                paramGrid.Columns[(int)gridIndex.ParamValue].ValueConverter = null;
            }
            else if (_xmlParamInfo.Parameters[row].ValueType == _xmlParamInfo.ValueTypeDouble)
            {
                paramGrid.Columns[(int)gridIndex.ParamValue].DataType = typeof(string);
                paramGrid.Columns[(int)gridIndex.ParamValue].ValueConverter = null;
            }
        }

        //--------------------------------------------------------------

        private bool IsComb(int row, out string cmbSelectLabel, out string cmbSelectValue)
        {
            // Looks up the localized label list on every call.
            cmbSelectLabel = _resource.getLanguage(_xmlParamInfo.Parameters[row].CmbSelectLabelId);
            // Side effect: the localized list is cached on the parameter.
            _xmlParamInfo.Parameters[row].CmbSelectLabel = cmbSelectLabel;
            cmbSelectValue = _xmlParamInfo.Parameters[row].CmbSelectValue;
            // "-1" in either list means no combo, and hidden rows are never combos, so they keep
            // raw values.
            if (cmbSelectLabel != "-1" && cmbSelectValue != "-1" && _xmlParamInfo.Parameters[row].Show)
            {
                return true;
            }

            return false;
        }
        //--------------------------
        private void MakeCmbDictionary(int row, string cmbSelectLabel, string cmbSelectValue)
        {
            // Keys come from the value list and labels from the label list by position, e.g. "0|1"
            // and "A|B" give {0:"A",1:"B"}.
            Dictionary<int, string> Dictionary = new Dictionary<int, string>();
            var cmbValue = cmbSelectValue.Split(CmbSplitValue);     // 画面表示用値
            var cmbLabel = cmbSelectLabel.Split(CmbSplitValue);     // 列挙値(EditValueに格納させる値)

            for (int index = 0; index < cmbValue.Length; index++)
            {
                // int.Parse throws on a non-numeric entry, and the label list needs at least as
                // many entries as the value list.
                int keyInt = int.Parse(cmbValue[index]);
                // A repeated key keeps the label of its last occurrence.
                Dictionary[keyInt] = cmbLabel[index];
            }
            _xmlParamInfo.Parameters[row].CmbDictionary = Dictionary;
        }

        //--------------------------------------------------------------

        private void paramGrid_SelectionChanged(object sender, CellRangeEventArgs e)
        {
            // Nothing happens while there is no selection, e.g. after ClearSelect.
            if (!paramGrid.Selection.IsValid)
            {
                return;
            }

            var column = paramGrid.Selection.Column;
            var row = paramGrid.Selection.Row;

            // すべて読み取り専用に設定
            foreach (var r in paramGrid.Rows)
            {
                // All rows are locked again first, so at most the row selected below can be
                // edited.
                r.IsReadOnly = true;
            }

            // 設定値列のみ編集可能、書込み許可周波数設定はさせない。
            if (column == (int)gridIndex.ParamValue && _xmlParamInfo.Parameters[row].ValueEnable)
            {
                ((RowCol)paramGrid.Rows[row]).IsReadOnly = false;
            }
            // The column type must match this row before its editor opens.
            if (column == (int)gridIndex.ParamValue)
            {
                SetColumnType(row);
            }

            // 説明設定
            SetDescription(row);

            // デフォルトに戻すボタン制御
            if (column == (int)gridIndex.ParamValue)
            {
                // 表示、書込み可能ならボタンを有効
                initPart.IsEnabled = true;
            }
            else
            {
                // The default button is available only while a value cell is selected.
                initPart.IsEnabled = false;
            }
        }
        //--------------------------
        private void SetDescription(int row)
        {
            itemName.Text = Convert.ToString(paramGrid[row, (int)gridIndex.ParamName]);

            // For combos the range text lists every label, e.g. "A,B"; the initial value shows the
            // numeric key, not its label.
            if (_xmlParamInfo.Parameters[row].CmbDictionary != null)
            {
                initValue.Text = _xmlParamInfo.Parameters[row].InitValueIntStr;
                string rangeText = "";
                foreach (var Dictionary in _xmlParamInfo.Parameters[row].CmbDictionary)
                {
                    rangeText += Dictionary.Value + ",";
                }
                setRange.Text = rangeText.TrimEnd(',');
            }
            else if (_xmlParamInfo.Parameters[row].InputSpecialValue != string.Empty)
            {
                initValue.Text = _xmlParamInfo.Parameters[row].InitValueIntStr;
                // Example: "0|10=20" with RangeString "to" becomes "0|10to20" and then "0,10to20".
                string range = _xmlParamInfo.Parameters[row].InputSpecialValue.Replace(RangeSplitValue, RangeString);
                setRange.Text = range.Replace(CmbSplitValue, ',');
            }
            else if (_xmlParamInfo.Parameters[row].ValueType == _xmlParamInfo.ValueTypeInt)
            {
                initValue.Text = _xmlParamInfo.Parameters[row].InitValueIntStr;
                // Int range text is the bounds joined by RangeString, e.g. "1to99".
                setRange.Text = _xmlParamInfo.Parameters[row].MinValueInt + RangeString +
                                _xmlParamInfo.Parameters[row].MaxValueInt;
            }
            else if (_xmlParamInfo.Parameters[row].ValueType == _xmlParamInfo.ValueTypeDouble)
            {
                initValue.Text = _xmlParamInfo.Parameters[row].InitValueDoubleStr;
                setRange.Text = _xmlParamInfo.Parameters[row].MinValueDoubleStr + RangeString +
                       _xmlParamInfo.Parameters[row].MaxValueDoubleStr;
            }
            // Description uses the lookup variant that returns blank when no text exists.
            description.Text = _resource.getLanguageNoValueBlank(_xmlParamInfo.Parameters[row].Description);
        }

        //--------------------------------------------------------------

        private bool InputCheck(int row, int col, string input)
        {
            // Combo values are accepted unchecked; for other rows a special-value list takes
            // priority over the type's range.
            if (_xmlParamInfo.Parameters[row].CmbDictionary != null)
            {
                return true;
            }
            else if (_xmlParamInfo.Parameters[row].InputSpecialValue != string.Empty)
            {
                return InputCheckSpecial(row, input);
            }
            else if (_xmlParamInfo.Parameters[row].ValueType == _xmlParamInfo.ValueTypeInt)
            {
                return InputCheckInt(row, col, input);
            }
            else if (_xmlParamInfo.Parameters[row].ValueType == _xmlParamInfo.ValueTypeDouble)
            {
                return InputCheckDouble(row, col, input);
            }
            // A row that is neither combo, special, int nor double always fails.
            return false;
        }

        //--------------------------------------------------------------

        private void DefaultButtonSetting()
        {
            // History fields stay as they are, but with both buttons off they cannot be used.
            undo.IsEnabled = false;
            redo.IsEnabled = false;
        }

        //--------------------------------------------------------------

        private void paramGrid_CellEditEnding(object sender, CellEditEventArgs e)
        {
            if (!paramGrid.Selection.IsValid)
            {
                return;
            }

            var row = paramGrid.Selection.Row;

            // Non-combo rows take their snapshot here; combo rows take it at BeginningEdit, so
            // each edit records exactly one before-value.
            if (_xmlParamInfo.Parameters[row].CmbDictionary == null)
            {
                SaveBeforeValue();
            }
        }

        //--------------------------------------------------------------

        private void paramGrid_BeginningEdit(object sender, C1.WPF.FlexGrid.CellEditEventArgs e)
        {
            if (!paramGrid.Selection.IsValid)
            {
                return;
            }

            var row = paramGrid.Selection.Row;

            // Combo rows take their snapshot when editing begins.
            if (_xmlParamInfo.Parameters[row].CmbDictionary != null)
            {
                SaveBeforeValue();
            }
        }

        //--------------------------------------------------------------

        private void paramGrid_CellEditEnded(object sender, CellEditEventArgs e)
        {
            if (!paramGrid.Selection.IsValid)
            {
                return;
            }

            // 新規プロジェクト時の不具合対応
            Window window = Window.GetWindow(this);
            // With no host window, the edit is left unvalidated and uncommitted.
            if (window == null)
            {
                return;
            }

            // With no definitions, a range warning with empty bounds is shown and nothing is
            // committed.
            if (_xmlParamInfo == null)
            {
                MessageBox.Show(window, string.Format(_resource.getLanguage("RES_ID_MESS_RANGE_ERROR_2"), "", ""), AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var row = paramGrid.Selection.Row;
            var col = paramGrid.Selection.Column;

            string input = Convert.ToString(paramGrid[row, col]);

            // Only value-column edits are validated; edits elsewhere do nothing here.
            if (col == (int)gridIndex.ParamValue)
            {
                if (InputCheck(row, col, input))
                {
                    // Accepted: records the edit for Undo and marks the data changed.
                    CellEditEnd(row, col);
                    return;
                }
                else
                {
                    // Warning text follows InputCheck's priority order; combos never reach here
                    // because InputCheck accepts them.
                    if (_xmlParamInfo.Parameters[row].InputSpecialValue != string.Empty)
                    {
                        string range = _xmlParamInfo.Parameters[row].InputSpecialValue.Replace(RangeSplitValue, RangeString);
                        range = range.Replace(CmbSplitValue, ',');
                        MessageBox.Show(window, string.Format(_resource.getLanguage("RES_ID_MESS_RANGE_ERROR_1"), range), AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    else if (_xmlParamInfo.Parameters[row].ValueType == _xmlParamInfo.ValueTypeInt)
                    {
                        MessageBox.Show(window, string.Format(_resource.getLanguage("RES_ID_MESS_RANGE_ERROR_2"), _xmlParamInfo.Parameters[row].MinValueInt, _xmlParamInfo.Parameters[row].MaxValueInt), AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    else if (_xmlParamInfo.Parameters[row].ValueType == _xmlParamInfo.ValueTypeDouble)
                    {
                        MessageBox.Show(window, string.Format(_resource.getLanguage("RES_ID_MESS_RANGE_ERROR_2"), _xmlParamInfo.Parameters[row].MinValueDoubleStr, _xmlParamInfo.Parameters[row].MaxValueDoubleStr), AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
                // Rejected: the snapshot cell is reselected and gets its pre-edit value back.
                paramGrid.Select(_hisRow, _hisCol);
                paramGrid[_hisRow, _hisCol] = _beforeValue;
                // Both history buttons are turned off, so the rejected edit cannot be redone.
                undo.IsEnabled = false;
                redo.IsEnabled = false;
                _lastValue = _beforeValue;
            }
        }
        //--------------------------
        private void CellEditEnd(int row, int col)
        {
            // Records the target cell and its committed value; Undo then swaps back to
            // _beforeValue.
            _hisRow = row;
            _hisCol = col;
            _lastValue = paramGrid[row, col];
            undo.IsEnabled = true;
            _isChange = true;
            _isSaveFlg = true;
        }

        //存在する指定値かチェック
        private bool InputCheckSpecial(int row, string input)
        {
            // Entries are split on '|'; an entry without '=' is an exact value and one with '=' is
            // an inclusive range.
            foreach (var item in _xmlParamInfo.Parameters[row].InputSpecialValue.Split(CmbSplitValue))
            {
                int index = item.IndexOf(RangeSplitValue);     // 範囲指定のイコールの場所
                if (index < 0)
                {
                    // Exact matches compare strings, so entry "0" accepts "0" but not "00".
                    if (item == input)
                    {
                        return true;
                    }
                }
                else
                {
                    // Example: entry "10=20" gives bounds "10" and "20"; input "15" passes and
                    // "21" falls through to the next entry.
                    var str1 = item.Substring(0, index);        // イコールの左の文字列
                    var str2 = item.Substring(index + 1);       // イコールの右の文字列
                    int iInput, iStr1, iStr2;

                    // 数値に変換できるか
                    if (_xmlParamInfo.Parameters[row].ValueType == _xmlParamInfo.ValueTypeInt
                        && int.TryParse(input, out iInput)
                        && int.TryParse(str1, out iStr1)
                        && int.TryParse(str2, out iStr2))
                    {
                        // If a bound or the input fails to parse, this entry is skipped and the
                        // next one is tried.
                        if ( iStr1 <= iInput && iInput <= iStr2)
                        {
                            return true;
                        }
                    }
                    else if (_xmlParamInfo.Parameters[row].ValueType == _xmlParamInfo.ValueTypeDouble
                        && double.TryParse(input, out double dInput) 
                        && double.TryParse(str1, out double dStr1) 
                        && double.TryParse(str2, out double dStr2))
                    {
                        if (dStr1 <= dInput && dInput <= dStr2)
                        {
                            return true;
                        }
                    }
                }
            }
            // No entry matched.
            return false;
        }

        //--------------------------------------------------------------

        /// <summary>
        /// 範囲内かの確認(doule)
        /// </summary>
        private bool InputCheckDouble(int row, int col, string input)
        {

            // 範囲の小数点桁数を取得
            double min = _xmlParamInfo.Parameters[row].MinValueDouble;
            double max = _xmlParamInfo.Parameters[row].MaxValueDouble;
            // Decimal places are counted on the range strings, untrimmed.
            int minDpCount = GetDecimalPlaces(_xmlParamInfo.Parameters[row].MinValueDoubleStr, false);
            int maxDpCount = GetDecimalPlaces(_xmlParamInfo.Parameters[row].MaxValueDoubleStr, false);
            // The larger of the two counts is used, e.g. min "0.0" and max "100.00" allow two
            // places.
            int dpCount = minDpCount;
            if (minDpCount < maxDpCount)
            {
                dpCount = maxDpCount;
            }

            // roundしたとき、範囲を超えるのでこれで切捨てる
            int inputDpCount = GetDecimalPlaces(input, false);

            // 範囲内に入っているか
            if (double.TryParse(input, out double inputValue) && min <= inputValue && inputValue <= max && inputDpCount <= dpCount)
            {
                // Accepted input is rewritten with exactly dpCount places, e.g. "5.1" becomes
                // "5.10"; because inputDpCount ≤ dpCount, truncation never drops a digit here.
                paramGrid[row, col] = GetRoundedString(inputValue, dpCount);
                return true;
            }
            return false;
        }

        //--------------------------------------------------------------

        public static string GetRoundedString(double value, int placesOfDecimals)
        {
            // 例：小数点3桁まで持ってるものを2位置で切捨て
            // 124.578→12457→124.57
            // -124.578→-12457→-124.57
            decimal temp = (decimal)value;
            // Decimal keeps the digits exact; the cast throws OverflowException for values outside
            // decimal's range.
            temp *= (decimal)Math.Pow(10.0, placesOfDecimals);
            // Floor for positive and Ceiling for negative values truncate toward zero, e.g.
            // 12457.8 gives 12457 and -12457.8 gives -12457.
            if (temp >= Decimal.Zero)
            {
                temp = Math.Floor(temp);
            }
            else
            {
                temp = Math.Ceiling(temp);
            }
            temp /= (decimal)Math.Pow(10.0, placesOfDecimals);
            // "F" pads with zeros, e.g. 5.1 with 2 places gives "5.10".
            return temp.ToString("F" + placesOfDecimals.ToString());
        }

        //--------------------------------------------------------------

        private bool InputCheckInt(int row, int col, string input)
        {
            int min = _xmlParamInfo.Parameters[row].MinValueInt;
            int max = _xmlParamInfo.Parameters[row].MaxValueInt;
            
            // Bounds are inclusive, and text such as "1.0" fails int parsing and is rejected.
            if (int.TryParse(input, out int inputValue) && min <= inputValue && inputValue <= max)
            {
                return true;
            }
            return false;
        }

        //--------------------------------------------------------------

        /// <summary>
        /// 小数点以下が何桁あるかを取得
        /// </summary>
        public static int GetDecimalPlaces(string target, bool trimEndZeroFlg)
        {
            // Null counts as zero places.
            if (target == null)
            {
                return 0;
            }

            // Example: "1.250" counts 2 with trimming and 3 without; "10.0" trimmed becomes "10."
            // and counts 0.
            if (trimEndZeroFlg)
            {
                target = target.TrimEnd('0');
            }

            // Only '.' counts as the separator; text with no '.' has zero places.
            int index = target.IndexOf('.');
            if (index < 0)
            {
                return 0;
            }
            return target.Substring(index + 1).Length;
        }

        //--------------------------------------------------------------
        #region ボタンクリックイベント
        private void Undo_Click(object sender, RoutedEventArgs e)
        {
            Undo();
        }

        private void Redo_Click(object sender, RoutedEventArgs e)
        {
            Redo();
        }
        #endregion
        //--------------------------------------------------------------
        #region Undo,Redo
        private void Undo()
        {
            // Sets the column type for the history row first, so the restored value passes through
            // that row's converter.
            SetColumnType(_hisRow);
            paramGrid.Select(_hisRow, _hisCol);
            paramGrid[_hisRow, _hisCol] = _beforeValue;
            undo.IsEnabled = false;
            redo.IsEnabled = true;
        }

        private void Redo()
        {
            // Same order as Undo, but reapplies the committed value and turns Redo off.
            SetColumnType(_hisRow);
            paramGrid.Select(_hisRow, _hisCol);
            paramGrid[_hisRow, _hisCol] = _lastValue;
            redo.IsEnabled = false;
            undo.IsEnabled = true;
        }
        //--------------------------
        private void SaveBeforeValue()
        {
            // Snapshot of the selected anchor cell, taken before the edit is committed.
            _hisRow = paramGrid.Selection.Row;
            _hisCol = paramGrid.Selection.Column;
            _beforeValue = paramGrid[_hisRow, _hisCol];
        }
        //--------------------------
        private void SaveBeforeValue(int row, int column)
        {
            // Snapshot of an explicit cell, used when cells are reset without a selection.
            _hisRow = row;
            _hisCol = column;
            _beforeValue = paramGrid[_hisRow, _hisCol];
        }

        //--------------------------
        private void SaveBeforeValue(int row, int column, int text)
        {
            // Stores the int itself as the before-value instead of reading the cell.
            _hisRow = row;
            _hisCol = column;
            _beforeValue = text;
        }
        #endregion
        //--------------------------------------------------------------

        /// <summary>
        /// Part単位初期化ボタン
        /// </summary>
        private void InitPart_Click(object sender, RoutedEventArgs e)
        {
            if (!paramGrid.Selection.IsValid)
            {
                return;
            }

            // Both flags are set before the column check below, so they are set even when nothing
            // is reset.
            _isChange = true;
            _isSaveFlg = true;

            var left = paramGrid.Selection.LeftColumn;
            var right = paramGrid.Selection.RightColumn;
            // The selected range must include the value column.
            if (left > (int)gridIndex.ParamValue || right < (int)gridIndex.ParamValue)
            {
                return;
            }

            var top = paramGrid.Selection.TopRow;
            var bottom = paramGrid.Selection.BottomRow;

            // 行数分繰り返す
            for (int row = top; row <= bottom; row++)
            {
                // 表示してないものは対象外
                if (((RowCol)paramGrid.Rows[row]).Visible)
                {
                    // 入力不可パラメータはデフォルトにしない
                    if (!_xmlParamInfo.Parameters[row].ValueEnable)
                    {
                        continue;
                    }

                    // Each row overwrites the single history slot, so after a multi-row reset Undo
                    // reverts only the last row.
                    SaveBeforeValue(row, (int)gridIndex.ParamValue);
                    // Restores the XML default, or an empty value for checkbox-group rows.
                    SetDefaltValue(row, _xmlParamInfo);
                    CellEditEnd(row, (int)gridIndex.ParamValue);
                }
            }
        }

        //--------------------------------------------------------------

        // 種類切替
        private void Basic_Checked(object sender, RoutedEventArgs e)
        {
            // Rows with Show false are always hidden; otherwise the row is visible only if its
            // BasicGroup flag is set.
            for (int i = 0; i < paramGrid.Rows.Count; i++)
            {
                // 登録不要(ECDに適用しないパラメータなど(もしくは名前のみ) ※←ECD専用)
                if (!_xmlParamInfo.Parameters[i].Show)
                {
                    ((RowCol)paramGrid.Rows[i]).Visible = false;
                }
                else if (_xmlParamInfo.Parameters[i].BasicGroup)
                {
                    ((RowCol)paramGrid.Rows[i]).Visible = true;
                }
                else
                {
                    ((RowCol)paramGrid.Rows[i]).Visible = false;
                }
            }
            // Clears the selection and the description panel, because the selected row may now be
            // hidden.
            ClearSelect();
            // Turns off Undo and Redo, so history from another category cannot be applied.
            DefaultButtonSetting();
            // Recomputes heights for the rows now visible.
            paramGrid.AutoSizeRows(0, paramGrid.Rows.Count - 1, 0, true);
        }
        
        /// <summary>
        /// Same filter as Basic_Checked, using MotorGroup.
        /// </summary>
        private void Motor_Checked(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < paramGrid.Rows.Count; i++)
            {
                // 登録不要(ECDに適用しないパラメータなど(もしくは名前のみ))
                if (!_xmlParamInfo.Parameters[i].Show)
                {
                    ((RowCol)paramGrid.Rows[i]).Visible = false;
                }
                else if (_xmlParamInfo.Parameters[i].MotorGroup)
                {
                    ((RowCol)paramGrid.Rows[i]).Visible = true;
                }
                else
                {
                    ((RowCol)paramGrid.Rows[i]).Visible = false;
                }
            }
            ClearSelect();
            DefaultButtonSetting();
            paramGrid.AutoSizeRows(0, paramGrid.Rows.Count - 1, 0, true);
        }
        
        /// <summary>
        /// Same filter as Basic_Checked, using CoordinateGroup.
        /// </summary>
        private void Coordinate_Checked(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < paramGrid.Rows.Count; i++)
            {
                // 登録不要(ECDに適用しないパラメータなど(もしくは名前のみ))
                if (!_xmlParamInfo.Parameters[i].Show)
                {
                    ((RowCol)paramGrid.Rows[i]).Visible = false;
                }

                else if (_xmlParamInfo.Parameters[i].CoordinateGroup)
                {
                    ((RowCol)paramGrid.Rows[i]).Visible = true;
                }
                else
                {
                    ((RowCol)paramGrid.Rows[i]).Visible = false;
                }
            }
            ClearSelect();
            DefaultButtonSetting();
            paramGrid.AutoSizeRows(0, paramGrid.Rows.Count - 1, 0, true);
        }

        /// <summary>
        /// Same filter as Basic_Checked, using IoFunctionGroup.
        /// </summary>
        private void IoFunction_Checked(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < paramGrid.Rows.Count; i++)
            {
                // 登録不要(ECDに適用しないパラメータなど(もしくは名前のみ))
                if (!_xmlParamInfo.Parameters[i].Show)
                {
                    ((RowCol)paramGrid.Rows[i]).Visible = false;
                }

                else if (_xmlParamInfo.Parameters[i].IoFunctionGroup)
                {
                    ((RowCol)paramGrid.Rows[i]).Visible = true;
                }
                else
                {
                    ((RowCol)paramGrid.Rows[i]).Visible = false;
                }
            }
            ClearSelect();
            DefaultButtonSetting();
            paramGrid.AutoSizeRows(0, paramGrid.Rows.Count - 1, 0, true);
        }
        
        /// <summary>
        /// Same filter as Basic_Checked, using IoSignalGroup.
        /// </summary>
        private void IoSignal_Checked(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < paramGrid.Rows.Count; i++)
            {
                // 登録不要(ECDに適用しないパラメータなど(もしくは名前のみ))
                if (!_xmlParamInfo.Parameters[i].Show)
                {
                    ((RowCol)paramGrid.Rows[i]).Visible = false;
                }

                else if (_xmlParamInfo.Parameters[i].IoSignalGroup)
                {
                    ((RowCol)paramGrid.Rows[i]).Visible = true;
                }
                else
                {
                    ((RowCol)paramGrid.Rows[i]).Visible = false;
                }
            }
            ClearSelect();
            DefaultButtonSetting();
            paramGrid.AutoSizeRows(0, paramGrid.Rows.Count - 1, 0, true);
        }
        
        /// <summary>
        /// Same filter as Basic_Checked, using OtherGroup.
        /// </summary>
        private void Other_Checked(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < paramGrid.Rows.Count; i++)
            {
                // 登録不要(ECDに適用しないパラメータなど(もしくは名前のみ))
                if (!_xmlParamInfo.Parameters[i].Show)
                {
                    ((RowCol)paramGrid.Rows[i]).Visible = false;
                }

                else if (_xmlParamInfo.Parameters[i].OtherGroup)
                {
                    ((RowCol)paramGrid.Rows[i]).Visible = true;
                }
                else
                {
                    ((RowCol)paramGrid.Rows[i]).Visible = false;
                }
            }
            ClearSelect();
            DefaultButtonSetting();
            paramGrid.AutoSizeRows(0, paramGrid.Rows.Count - 1, 0, true);
        }
        
        /// <summary>
        /// Shows every row whose Show flag is set, ignoring the group flags.
        /// </summary>
        private void All_Checked(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < paramGrid.Rows.Count; i++)
            {
                // 登録不要(ECDに適用しないパラメータなど(もしくは名前のみ))
                if (!_xmlParamInfo.Parameters[i].Show)
                {
                    ((RowCol)paramGrid.Rows[i]).Visible = false;
                }
                else
                {
                    ((RowCol)paramGrid.Rows[i]).Visible = true;
                }
            }

            ClearSelect();
            DefaultButtonSetting();
            paramGrid.AutoSizeRows(0, paramGrid.Rows.Count - 1, 0, true);
        }

        //--------------------------------------------------------------

        // 既存プロジェクトが存在しない場合のDriveタイプ変更時
        // 画面クリア後に再表示
        public void ClearParamData()
        {
            _isChange = true;
            _isSaveFlg = true;

            // Closes any open editor before the cells are rewritten.
            paramGrid.FinishEditing();
            
            // Needs at least Parameters.Count grid rows, since row i is reinitialized from
            // Parameters[i].
            for (int i = 0; i < _xmlParamInfo.Parameters.Count; i++)
            {
                SetInitParamItem(i);
            }

            ReadCheckBoxUpdate(false);  // ここでReadにするなら、UpdateShowParamの前にしないと駄目
            // Reapplies the filter of the checked category radio to the reset rows.
            UpdateShowParam();
        }

        //--------------------------------------------------------------

        private void ClearSelect()
        {
            // Locks the previously selected row again, since only SelectionChanged unlocks rows.
            if (paramGrid.Selection.IsValid)
            {
                int row = paramGrid.Selection.Row;                                          // 前回選択した場所をNoEditableにする
                int column = paramGrid.Selection.Column;

                ((RowCol)paramGrid.Rows[row]).IsReadOnly = true;
            }

            // Selecting -1,-1 leaves no valid selection, which SelectionChanged ignores.
            paramGrid.Select(-1, -1);
            itemName.Text = "";
            initValue.Text = "";
            setRange.Text = "";
            description.Text = "";
        }

        //--------------------------------------------------------------

        // チェックボックス以外の任意のパラメータの値を取ってくる
        public object GetParamValue(int paramNo)
        {
            // Returns the displayed cell object, so combo rows give their label, not their key.
            return paramGrid[paramNo - 1, (int)gridIndex.ParamValue];            
        }

        //--------------------------------------------------------------

        // チェックボックスのチェック変更
        public void UpdateCheckBox(int paramNo, bool wirteFlg)
        {
            // Parameter number to row index.
            int index = paramNo - 1;
            CheckBox chk = paramGrid[index, (int)gridIndex.WriteParam] as CheckBox;      // 書き込みチェックボックス

            // ChkShow false removes any existing checkbox and ignores wirteFlg.
            if (!_xmlParamInfo.Parameters[index].ChkShow)
            {
                if (chk != null)
                {
                    paramGrid[index, (int)gridIndex.WriteParam] = null;   // cilpを使用していないのでnullにする予定
                }
                return;
            }

            // nullなら作る
            if (chk == null)
            {
                // A missing box is created and gets ChkEnable and InitInput, which the line below
                // then overrides.
                chk = AddCheckBox(index);
            }
            else
            {
                chk.IsEnabled = _xmlParamInfo.Parameters[index].ChkEnable;
            }
            // wirteFlg is applied even if the box is disabled.
            chk.IsChecked = wirteFlg;
        }

        //--------------------------------------------------------------
        // チェックボックスは特殊なので、メンバ関数を使用
        public void UpdateShowParam()
        {
            // Reapplies the filter of whichever radio is checked; with none checked, visibility
            // stays as it is.
            if (radioBasic.IsChecked == true)
            {
                Basic_Checked(null, null);                                                   // 基本

            }
            else if (radioMotor.IsChecked == true)
            {
                Motor_Checked(null, null);                                                   // モータ

            }
            else if (radioCoordinate.IsChecked == true)
            {
                Coordinate_Checked(null, null);                                              // 座標系条件

            }
            else if (radioIoFunction.IsChecked == true)
            {
                IoFunction_Checked(null, null);                                              // I/O機能

            }
            else if (radioIoSignal.IsChecked == true)
            {
                IoSignal_Checked(null, null);                                                // I/O信号

            }
            else if (radioOther.IsChecked == true)
            {
                Other_Checked(null, null);                                                   // その他

            }
            else if (radioAll.IsChecked == true)
            {
                All_Checked(null, null);
            }// 全て
        }

        //--------------------------------------------------------------
        // エクセルファイル連携時にパラメータ情報のTempValueを更新
        public void UpdateType(XmlParamInfo afterParamInfo)
        {
            // Only swaps the definitions; rows are rebuilt by UpdateView and ClearParamData.
            _xmlParamInfo = afterParamInfo;
        }

        //--------------------------------------------------------------
        // ドライバ選択で画面制御を行う。
        public void UpdateView(int afterNum, int beforeNum)
        {
            if (afterNum == beforeNum)
            {
                return;
            }

            // パラメータテーブルのほうが多い場合
            if (afterNum < beforeNum)
            {
                // Example: beforeNum 100 and afterNum 90 remove ten rows at index 90, leaving rows
                // 0 to 89.
                int count = beforeNum - afterNum;
                int index = afterNum;
                for (int i = 0; i < count; i++)
                {
                    paramGrid.Rows.RemoveAt(index);
                }
                // Rows are removed without a row-height resize.
                return;
            }

            // パラメータテーブルのほうが少ない場合
            else
            {
                // New rows run to the new Parameters.Count, not to afterNum, and are initialized
                // from the new definitions.
                for (int i = beforeNum; i < _xmlParamInfo.Parameters.Count; i++)
                {
                    paramGrid.Rows.Add(new Row());
                    SetInitParamItem(i);
                }
            }
            paramGrid.AutoSizeRows(0, paramGrid.Rows.Count - 1, 0, true);
        }
        
        //--------------------------------------------------------------

        // 種類切り替え時の入力チェック
        public bool UpdateTypeInputCheck(int paramNo, string input)
        {
            bool isInputCheck = false;

            int row = paramNo - 1;

            // コンボ判定
            string cmbSelectLabel;  // コンボの画面表示用文字列
            string cmbSelectValue;  // コンボの画面表示用文字を数値に変換する用
            // Combo input must equal a label exactly, e.g. "B" passes but its key "1" does not.
            if (IsComb(row, out cmbSelectLabel, out cmbSelectValue))
            {
                if (_xmlParamInfo.Parameters[row].CmbDictionary == null)
                {
                    MakeCmbDictionary(row, cmbSelectLabel, cmbSelectValue);
                }

                // コンボ区分の表示名か確認
                foreach (var Dictionary in _xmlParamInfo.Parameters[row].CmbDictionary)
                {
                    if (input == Dictionary.Value)
                    {
                        return true;
                    }
                }
            }

            //  非コンボ
            else
            {
                // For double rows a passing input is also written, truncated, into that row's
                // value cell by InputCheckDouble.
                isInputCheck = InputCheck(row, (int)gridIndex.ParamValue, input);
            }
            return isInputCheck;
        }

        //--------------------------------------------------------------

        public bool GetIsChangeData()
        {
            // Stays true once any edit or load has happened.
            return _isChange;
        }

        //--------------------------------------------------------------

        public bool GetIsSaveFlg()
        {
            return _isSaveFlg;
        }

        //--------------------------------------------------------------

        public void ResetIsChange()
        {
            // Clears only the save flag; _isChange is left as it is.
            _isSaveFlg = false;
        }

        //--------------------------------------------------------------

        // パラメータ情報を画面から拾ってくる(ファイル保存用)
        public XmlParamInfo GetParam()
        {
            // Commits any open editor so its text is included.
            paramGrid.FinishEditing();

            for (int i = 0; i < paramGrid.Rows.Count; i++)
            {
                // Temps are reset first, so rows without a checkbox report false and rows with
                // non-string cells report null.
                _xmlParamInfo.Parameters[i].TempValue = string.Empty;
                _xmlParamInfo.Parameters[i].TempIsCheck = false;

                // Non-string cell content gives null.
                string value = paramGrid[i, (int)gridIndex.ParamValue] as string;

                // コンボ判定
                string cmbSelectLabel;  // コンボの画面表示用文字列
                string cmbSelectValue;  // コンボの画面表示用文字を数値に変換する用
                // Combo labels are turned back into key strings, e.g. "B" becomes "1"; a label
                // that is not found stays as the label.
                if (IsComb(i, out cmbSelectLabel, out cmbSelectValue))
                {
                    if (_xmlParamInfo.Parameters[i].CmbDictionary == null)
                    {
                        MakeCmbDictionary(i, cmbSelectLabel, cmbSelectValue);
                    }
                    foreach (var Dictionary in _xmlParamInfo.Parameters[i].CmbDictionary)
                    {
                        if (value == Dictionary.Value)
                        {
                            value = Dictionary.Key.ToString();
                            break;
                        }
                    }
                }

                if (_xmlParamInfo.Parameters[i].ChkShow)
                {
                    CheckBox chk = paramGrid[i, (int)gridIndex.WriteParam] as CheckBox;

                    if (chk != null)
                    {
                        if (chk.IsChecked.HasValue)
                        {
                            // An indeterminate (null) check state leaves TempIsCheck false.
                            _xmlParamInfo.Parameters[i].TempIsCheck = chk.IsChecked.Value;

                            // ジッタ抑制の設定有効プラス側と、マイナス側フィルタの設定有効を一緒にする
                           if (i == 79)
                            {
                                // Row index 79 (parameter No. 80) also copies its state to row 78.
                                _xmlParamInfo.Parameters[i - 1].TempIsCheck = _xmlParamInfo.Parameters[i].TempIsCheck;
                            }
                        }
                    }
                }
                _xmlParamInfo.Parameters[i].TempValue = value;
            }
            // Returns the control's own _xmlParamInfo instance with its Temp fields filled.
            return _xmlParamInfo;
        }

        //--------------------------------------------------------------

        // パラメータ情報を画面に反映させる(ファイル読み込み用)
        public void SetParamData(XmlParamInfo setParamInfo, bool readFile)
        {
            // Closes any open editor so loaded values are not overwritten by pending text.
            paramGrid.FinishEditing();

            for (int i = 0; i < paramGrid.Rows.Count; i++)
            {
                    // コンボ判定
                    string cmbSelectLabel;  // コンボの画面表示用文字列
                    string cmbSelectValue;  // コンボの画面表示用文字を数値に変換する用
                    // Rows not marked Read, or with an empty TempValue, keep their current grid
                    // value; setParamInfo needs at least as many parameters as there are grid
                    // rows.
                    if (setParamInfo.Parameters[i].Read && !string.IsNullOrEmpty(setParamInfo.Parameters[i].TempValue))
                    {
                        if (IsComb(i, out cmbSelectLabel, out cmbSelectValue))
                        {
                            string value = setParamInfo.Parameters[i].TempValue;

                            if (_xmlParamInfo.Parameters[i].CmbDictionary == null)
                            {
                                // 連携後はxmlを更新しないため、毎回作成しなければいけない
                                MakeCmbDictionary(i, cmbSelectLabel, cmbSelectValue);
                            }
                            foreach (var Dictionary in _xmlParamInfo.Parameters[i].CmbDictionary)
                            {
                                // The stored combo value must be numeric or Convert.ToInt32
                                // throws; a key that is not found leaves the cell unchanged.
                                if (Convert.ToInt32(value) == Dictionary.Key)
                                {
                                    paramGrid[i, (int)gridIndex.ParamValue] = Dictionary.Value;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            paramGrid[i, (int)gridIndex.ParamValue] = setParamInfo.Parameters[i].TempValue;
                            // The result is ignored: out-of-range values stay displayed, while
                            // valid double values are reformatted to the range's decimal places.
                            InputCheck(i, (int)gridIndex.ParamValue, setParamInfo.Parameters[i].TempValue);
                        }
                    }
            }
            // Enables the three checkbox groups; auto-tuning still follows the parameter No. 83
            // rule.
            ReadCheckBoxUpdate(true);

            _isChange = true;

            if (readFile)
            {
                // Freshly loaded data matches the file, so nothing is pending to save.
                _isSaveFlg = false;
                // 反共振実装前のファイルだったら %HZ もチェック入れないと駄目
                if (_antiVibrationFilterNo.Length != 0 && _xmlParamInfo.Parameters[_antiVibrationFilterNo[0]-1].TempValue == string.Empty)
                {
                    // Checks the first anti-vibration parameter in _xmlParamInfo; an empty
                    // TempValue disables and unchecks the groups again.
                    ReadCheckBoxUpdate(false);
                    return;
                }
            }
            else
            {
                // Data from any other source counts as unsaved.
                _isSaveFlg = true;
            }
        }

        //--------------------------------------------------------------

        // パラメータ情報を画面に反映させる(読み込み用2)
        public void SetParamData(List<(string, string)> paramData)
        {
            for (int i = 0; i < paramData.Count; i++)
            {
                int check;
                // Item1 is the parameter number and Item2 the value; entries whose number does not
                // parse are skipped.
                if (int.TryParse(paramData[i].Item1, out check))
                {
                    int row = check - 1;
                    // コンボ判定
                    string cmbSelectLabel;  // コンボの画面表示用文字列
                    string cmbSelectValue;  // コンボの画面表示用文字を数値に変換する用
                    if (IsComb(row, out cmbSelectLabel, out cmbSelectValue))
                    {
                        string value = paramData[i].Item2;
                        if (_xmlParamInfo.Parameters[row].CmbDictionary == null)
                        {
                            // 連携後はxmlを更新しないため、毎回作成しなければいけない
                            MakeCmbDictionary(row, cmbSelectLabel, cmbSelectValue);
                        }
                        foreach (var Dictionary in _xmlParamInfo.Parameters[row].CmbDictionary)
                        {
                            // Combo values arrive as numeric keys and are shown as their labels.
                            if (Convert.ToInt32(value) == Dictionary.Key)
                            {
                                paramGrid[row, (int)gridIndex.ParamValue] = Dictionary.Value;
                                break;
                            }
                        }
                    }
                    else
                    {
                        paramGrid[row, (int)gridIndex.ParamValue] = paramData[i].Item2;
                        // Same use of InputCheck as the first overload: the result is ignored and
                        // doubles are reformatted.
                        InputCheck(row, (int)gridIndex.ParamValue, paramData[i].Item2);
                    }
                }
            }
            // Checkbox states and _isSaveFlg are left unchanged.
            _isChange = true;
        }

        //--------------------------------------------------------------

        // パラメータ情報を画面に反映させる(eco-mini読み込み用)
        public void SetParamData(string[] paramData, string[] paramCheck)
        {
            // Array index equals row index; null entries keep the previous TempValue.
            for (int i = 0; i < paramData.Length; i++)
            {
                if (paramData[i] != null)
                {
                    // Full-width text is narrowed, then split on a space or colon and the first
                    // token kept, e.g. "１２．５ mm" becomes "12.5 mm" and then "12.5".
                    string value = Regex.Split(ConvertToNarrowUsingRegex(paramData[i]), " |:")[0];
                    _xmlParamInfo.Parameters[i].TempValue = value;
                }
            }
            // Reuses the main loader with readFile true, so _isSaveFlg ends false and the checkbox
            // groups are enabled or disabled there.
            SetParamData(_xmlParamInfo, true);

            if (paramCheck == null)
            {
                return;
            }

            for (int i = 0; i < paramCheck.Length; i++)
            {
                // Check states are applied after that pass, so they are not reset by it; the
                // direct cast needs each cell to be null or a CheckBox.
                CheckBox chk = (CheckBox)paramGrid[i, (int)gridIndex.WriteParam];
                if (chk != null && paramCheck[i] != null)
                {
                    // Only "1" checks a box; any other non-null string unchecks it.
                    chk.IsChecked = paramCheck[i] == "1";
                }
            }
        }

        //--------------------------------------------------------------

        public void GridFinishEditing()
        {
            // Guards calls made before the XAML fields exist.
            if (paramGrid == null)
            {
                return;
            }

            paramGrid.FinishEditing();
        }

        //--------------------------------------------------------------

        // パラメータ情報を画面から拾ってくる(画面表示用)
        public XmlParamInfo GetParamView()
        {
            paramGrid.FinishEditing();

            for (int i = 0; i < paramGrid.Rows.Count; i++)
            {
                _xmlParamInfo.Parameters[i].TempValue = string.Empty;
                _xmlParamInfo.Parameters[i].TempIsCheck = false;

                // Unlike GetParam, combo rows keep their displayed label instead of the numeric
                // key.
                string value = paramGrid[i, (int)gridIndex.ParamValue] as string;

                if (_xmlParamInfo.Parameters[i].ChkShow)
                {
                    CheckBox chk = paramGrid[i, (int)gridIndex.WriteParam] as CheckBox;

                    if (chk != null)
                    {
                        if (chk.IsChecked.HasValue)
                        {
                            _xmlParamInfo.Parameters[i].TempIsCheck = chk.IsChecked.Value;

                            // ジッタ抑制の設定有効プラス側と、マイナス側フィルタの設定有効を一緒にする
                            if (i == 79)
                            {
                                // Same row 79 to row 78 copy as in GetParam.
                                _xmlParamInfo.Parameters[i - 1].TempIsCheck = _xmlParamInfo.Parameters[i].TempIsCheck;
                            }
                        }
                    }
                }
                _xmlParamInfo.Parameters[i].TempValue = value;
            }
            return _xmlParamInfo;
        }

        //--------------------------------------------------------------

        private string ConvertToNarrowUsingRegex(string input)
        {
            // Characters U+FF01 to U+FF5E are the full-width forms of ASCII U+0021 to U+007E,
            // offset by 0xFEE0, e.g. '１' (U+FF11) becomes '1' (U+0031); other characters,
            // including the full-width space, are kept.
            return Regex.Replace(input, "[！-～]",
                m => ((char)(m.Value[0] - 0xFEE0)).ToString());
        }
    }
}
