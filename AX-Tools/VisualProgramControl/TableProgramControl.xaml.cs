/*
 * Provides a WPF editor for a table program, a list of numbered rows that each pick a command, an
 * operation, up to two values with units, and brake, M-code, wait and next-table settings, and
 * converts that list to and from NC code text. The grid is bound to _tableList, which normally
 * ends with a null placeholder row that stands for a new row to be filled in. Selecting a grid row
 * loads its TableItem into the edit panel through SetEditData. The confirm button rebuilds a
 * TableItem from the panel with GetTableItem and writes it back. ConvertToNcCode formats each row
 * through templates from embedded XML. ConvertToTable parses NC code by driving the same panel
 * controls and snapshotting them row by row, so the selection-changed handlers and their order of
 * firing are part of both paths.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using ResourceManager;
using VisualProgram;
using VisualProgramControl.TableProgram;
using C1.WPF.FlexGrid;
using VisualProgramControl.Models;
using VisualProgramControl.XML;

/// <summary>
/// テーブル作成の機能を提供する画面を表現します
/// </summary>
namespace VisualProgramControl
{
    /// <summary>
    /// TableProgramControl.xaml の相互作用ロジック
    /// </summary>
    public partial class TableProgramControl : UserControl
    {
        /// <summary>
        /// フォーム間の利用データ
        /// </summary>

        public ObservableCollection<TableItem> CopyTableList()
        {
            // Returns the same collection instance the grid is bound to, not a new list, so
            // changes made by the caller show up in the grid.
            return _tableList;
        }


        /// <summary>
        /// Inserts every non-null entry at its own index in front of the existing placeholder. For
        /// example, with _tableList = [null] and input [A, B], AddRow(0, A) gives [A, null] and
        /// AddRow(1, B) gives [A, B, null].
        /// </summary>
        public void SetTableList(ObservableCollection<TableItem> tableList)
        {
            for (int i = 0; i < tableList.Count; i++)
            {
                // Null entries are skipped, so any later entries land at their original index only
                // while all earlier ones were non-null.
                if (tableList[i] == null) continue;

                AddRow(i, tableList[i]);
            }

            // If the load filled more than MaxRowCount rows, the trailing placeholder is dropped.
            // For example, 91 items make Count 92, and 90 < 91 removes the placeholder, leaving no
            // empty row to add into.
            if (MaxRowCount < _tableList.Count - 1) DeleteRow(_tableList.Count - 1);

            grid.SelectedIndex = 0;
        }

        /// <summary>
        /// Used for every localized string lookup. It must be set before any Init* method runs.
        /// </summary>
        private ResourceManager.ResourceManager _resource;
        private readonly ResourceManager.DriverInfo _driverInfo;
        /// <summary>
        /// These three documents are parsed once in the constructor from resources embedded in this
        /// assembly. They hold, in order: the command list, the value-range labels, and the NC code
        /// templates.
        /// </summary>
        private XMLTableProgramInfo _xmlTableProgram;
        private XmlTableProgramValueInfo _xmlTableProgramValue;
        private XmlTableProgramCodeInfo _xmlTableProgramCode;

        /// <summary>
        /// Shorthand for the two Visibility values the visibility helpers assign to combo box
        /// items.
        /// </summary>
        private readonly Visibility Visible = Visibility.Visible;
        private readonly Visibility Collapsed = Visibility.Collapsed;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TableProgramControl()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Chains to the parameterless constructor so that InitializeComponent has created grid and
        /// the other named controls before they are touched here.
        /// </summary>
        public TableProgramControl(ResourceManager.ResourceManager resource, ResourceManager.DriverInfo driverInfo) : this()
        {
            _resource = resource;
            _driverInfo = driverInfo;
            // AppName is used as the caption of every warning message box.
            AppName = _resource.getLanguage("RES_ID_APPNAME");

            var asm = System.Reflection.Assembly.GetExecutingAssembly();
            _xmlTableProgram = FileOperation.LoadXmlFile<XMLTableProgramInfo>(asm.GetManifestResourceStream(@"VisualProgramControl.XMLOrigin.TableProgram.xml"), "UTF-8");
            _xmlTableProgramValue = FileOperation.LoadXmlFile<XmlTableProgramValueInfo>(asm.GetManifestResourceStream(@"VisualProgramControl.XMLOrigin.TableProgramValueInfo.xml"), "UTF-8");
            _xmlTableProgramCode = FileOperation.LoadXmlFile<XmlTableProgramCodeInfo>(asm.GetManifestResourceStream(@"VisualProgramControl.XMLOrigin.TableProgramCode.xml"), "UTF-8");

            // The grid must be bound before InitSetGridData adds the initial placeholder row.
            grid.ItemsSource = _tableList;
            grid.CellFactory = new CustomCellFactory();

            InitSetGridData();
            // InitSetValueRange must run before InitSetCmbItem, because it sets _maxMCode, which
            // decides how many numeric items the three M-code bit combo boxes receive.
            InitSetValueRange();
            InitSetCmbItem();
            InitSetDescription();

            // _cmbItemList was filled by InitSetCmbItem just above. Selecting index 0 fires
            // cmbCommand_SelectionChanged, which cascades through cmbOperation_SelectionChanged to
            // reset the whole edit panel.
            cmbCommand.ItemsSource = _cmbItemList;
            cmbCommand.SelectedIndex = 0;
            // Selects the placeholder row, which is the only row at this point.
            grid.SelectedIndex = _tableList.Count - 1;
        }

        private void InitSetGridData()
        {

            // Column headers come from the language resource, and both unit columns share one
            // resource string.
            headerCommand.Header = _resource.getLanguage("RES_ID_TABLEPROGRAM_COMMAND_SELECT");
            headerOperation.Header = _resource.getLanguage("RES_ID_TABLEPROGRAM_OPERATION_SELECT");
            headerSetting1.Header = _resource.getLanguage("RES_ID_TABLEPROGRAM_SETTING_VALUE_1");
            headerUnit1.Header = _resource.getLanguage("RES_ID_UNIT");
            headerSetting2.Header = _resource.getLanguage("RES_ID_TABLEPROGRAM_SETTING_VALUE_2");
            headerUnit2.Header = _resource.getLanguage("RES_ID_UNIT");
            headerBrake.Header = _resource.getLanguage("RES_ID_TABLEPROGRAM_BRAKE");
            headerMCode.Header = _resource.getLanguage("RES_ID_TABLEPROGRAM_MCODE");
            headerWait.Header = _resource.getLanguage("RES_ID_TABLEPROGRAM_WAIT_INPUT");
            headerNext.Header = _resource.getLanguage("RES_ID_TABLEPROGRAM_NEXT_TABLE");

            headerCommand.Width = new GridLength(100);
            headerOperation.Width = new GridLength(110);
            headerSetting1.Width = new GridLength(80);
            headerUnit1.Width = new GridLength(75);
            // Value 2 and unit 2 copy the widths of value 1 and unit 1, so resizing the first pair
            // also resizes the second.
            headerSetting2.Width = headerSetting1.Width;
            headerUnit2.Width = headerUnit1.Width;
            headerBrake.Width = new GridLength(100);
            headerMCode.Width = new GridLength(100);
            headerWait.Width = new GridLength(100);
            headerNext.Width = new GridLength(100);

            // Appends the initial null placeholder row. AddRow also adds table number 0 to
            // cmbTableNo.
            AddRow(_tableList.Count, null);
        }

        /// <summary>
        /// セグメント、値設定初期値・範囲
        /// </summary>
        private void InitSetValueRange()
        {
            // Each of the three lookups below works the same way. The value-info XML flags one
            // entry per purpose (segment, dwell, M-code) and supplies its label, which is then
            // looked up by No in the driver-specific program XML. An early return leaves every
            // later field at its default; for example, a missing segment entry also leaves
            // _maxMCode at 0.
            if (_xmlTableProgramValue == null) return;

            var segLabel = _xmlTableProgramValue.Values.FirstOrDefault(x => x.IsSegment)?.ValueLabel;

            var seg = XmlNcProgram?.Values.FirstOrDefault(x => x.No == segLabel);
            if (seg == null) return;

            // Both ranges are typed TYPE_INT. Key 1 uses the integer string fields of the entry,
            // while keys 0 and 2–4 use its double string fields. Keys are cmbCommand indexes, as
            // read by cmbOperation_SelectionChanged and TextBox_LostFocus.
            var segValue = new ValueRange(seg.MinValueDoubleStr, seg.MaxValueDoubleStr, string.Empty, seg.InitValueDoubleStr, "TYPE_INT");
            var segNValue = new ValueRange(seg.MinValueIntStr, seg.MaxValueIntStr, string.Empty, seg.InitValueIntStr, "TYPE_INT");
            _segmentsRange = new Dictionary<int, ValueRange>
            {
                { 0, segValue },
                { 1, segNValue },
                { 2, segValue },
                { 3, segValue },
                { 4, segValue },
            };
            // These start with empty minimum and maximum values. SetSegumentRange fills in the
            // bounds from the segment count, and cmbUnit1_SelectionChanged swaps these in as the
            // value 1 range for command 1.
            _segmentAbsRange = new ValueRange(string.Empty, string.Empty, string.Empty, "0", "TYPE_DOUBLE");
            _segmentIncreRange = new ValueRange(string.Empty, string.Empty, string.Empty, "1", "TYPE_DOUBLE");

            var labelDwell = _xmlTableProgramValue.Values.FirstOrDefault(x => x.IsDwell)?.ValueLabel;

            var dwellValue = XmlNcProgram?.Values.FirstOrDefault(x => x.No == labelDwell);
            if (dwellValue == null) return;

            // Besides the dwell operation, this range also validates the timer text box in
            // TextBox_LostFocus.
            _dwellRange = new ValueRange(dwellValue.MinValueDoubleStr, dwellValue.MaxValueDoubleStr, string.Empty, dwellValue.InitValueDoubleStr, "TYPE_DOUBLE");

            var labelMCode = _xmlTableProgramValue.Values.FirstOrDefault(x => x.IsMcode)?.ValueLabel;

            var mcode = XmlNcProgram?.Values.FirstOrDefault(x => x.No == labelMCode);
            if (mcode == null) return;
            // Upper bound for the M-code bit combo boxes. For example, a maximum of 15 gives items
            // 0 through 15.
            _maxMCode = mcode.MaxValueInt;
        }

        private void InitSetCmbItem()
        {
            // The loop bound is inclusive, and the items are boxed ints equal to their own index.
            // That is why SetEditData can restore by SelectedIndex while SetMCode selects by value
            // with SelectedItem.
            for (int i = 0; i <= _maxMCode; i++)
            {
                cmbMcode1.Items.Add(i);
                cmbMcode2.Items.Add(i);
                cmbMcode3.Items.Add(i);
            }

            // Fills the jump-target combo box before any row is loaded, so at this point it holds
            // only the blank first item.
            CreateAssinNo();

            if (_xmlTableProgram == null) return;

            foreach (var tableProg in _xmlTableProgram.TablePrograms)
            {
                var cmdSelect = _resource.getLanguage(tableProg.CommandSelect);
                // The operation resource is a '|' separated list. Its length is passed to
                // ConvertToBool so that the brake flags line up with operation indexes, which
                // cmbOperation_SelectionChanged reads as IsEnabledBrake[opeIndex].
                var opSelect = _resource.getLanguage(tableProg.OperationSelect).Split('|');
                var setting1Unit = tableProg.Setting1Units;
                var change1Unit = tableProg.GetSetting1Unit2();
                var setting2Unit = tableProg.Setting2Units;
                var change2Unit = tableProg.GetSetting2Unit2();
                var isEnabledBrake = tableProg.ConvertToBool(tableProg.IsEnabledBrake, opSelect.Length);
                var mCode = tableProg.MCodes;
                var change3Code = tableProg.GetMCode2();
                var waitIndex = tableProg.InitWaitIndex;

                // Items are added in XML order, and cmbCommand's index is used directly as an
                // index into _cmbItemList, so that order defines what each command index means
                // everywhere in this class.
                _cmbItemList.Add(new TableComboBoxItem(cmdSelect, opSelect, tableProg.LabelInt, setting1Unit, change1Unit, setting2Unit, change2Unit, isEnabledBrake, mCode, change3Code, waitIndex));
            }
        }

        private void InitSetDescription()
        {
            // Loads the help texts shown in the description box. Dictionary keys are the
            // SelectedIndex values that SetCombDesc looks up.
            _tableSelectDescription = _resource.getLanguage("RES_ID_TABLEPROGRAM_DESCRIPTION_TABLE_SELECT");

            for (var i = 0; i < 5; i++) _commandDescription.Add(i, _resource.getLanguage($"RES_ID_TABLEPROGRAM_DESCRIPTION_COMMAND_{i + 1}"));
            _segmentsDescription = _resource.getLanguage($"RES_ID_TABLEPROGRAM_DESCRIPTION_COMMAND_6");

            // Operation descriptions are numbered in one run across commands. SetCombDesc adds an
            // offset to map a per-command operation index into this range.
            for (var i = 0; i < 20; i++) _operationDescription.Add(i, _resource.getLanguage($"RES_ID_TABLEPROGRAM_DESCRIPTION_OPERATION_{i + 1}"));

            _unit1Description = _resource.getLanguage("RES_ID_TABLEPROGRAM_DESCRIPTION_UNIT_1");
            _unit2Description = _resource.getLanguage("RES_ID_TABLEPROGRAM_DESCRIPTION_UNIT_2");

            _brakeDescription.Add(0, _resource.getLanguage($"RES_ID_TABLEPROGRAM_DESCRIPTION_BRAKE_1"));
            _brakeDescription.Add(1, _resource.getLanguage($"RES_ID_TABLEPROGRAM_DESCRIPTION_BRAKE_2"));
            _timerDescription = _resource.getLanguage($"RES_ID_TABLEPROGRAM_DESCRIPTION_BRAKE_3");

            _mcodeDescription.Add(0, _resource.getLanguage($"RES_ID_TABLEPROGRAM_DESCRIPTION_MCOE_1"));
            _mcodeDescription.Add(1, _resource.getLanguage($"RES_ID_TABLEPROGRAM_DESCRIPTION_MCOE_2"));
            _mcodeDescription.Add(2, _resource.getLanguage($"RES_ID_TABLEPROGRAM_DESCRIPTION_MCOE_3"));
            _mcodeOutputDescription = _resource.getLanguage($"RES_ID_TABLEPROGRAM_DESCRIPTION_MCOE_4");

            _waitDescription.Add(0, _resource.getLanguage($"RES_ID_TABLEPROGRAM_DESCRIPTION_WAIT_1"));
            _waitDescription.Add(1, _resource.getLanguage($"RES_ID_TABLEPROGRAM_DESCRIPTION_WAIT_2"));

            _nextDescription.Add(0, _resource.getLanguage($"RES_ID_TABLEPROGRAM_DESCRIPTION_NEXT_1"));
            _nextDescription.Add(1, _resource.getLanguage($"RES_ID_TABLEPROGRAM_DESCRIPTION_NEXT_2"));

            _assingNoDescription = _resource.getLanguage($"RES_ID_TABLEPROGRAM_DESCRIPTION_NEXT_3");
        }

        /// <summary>
        /// Lists the grid columns in the same order as the headers set in InitSetGridData.
        /// </summary>
        enum gridIndex
        {
            CommandSelect,
            OperationSelect,
            Value1,
            Unit1,
            Value2,
            Unit2,
            Brake,
            MCode,
            WaitInput,
            NextTable
        }

        /// <summary>
        /// 値設定取得
        /// </summary>
        private readonly string[] _labels = { "6", "7" };

        /// <summary>
        /// Setting1、Setting2値設定
        /// </summary>
        private Dictionary<int, ValueRange> _valueRange = new Dictionary<int, ValueRange>(2);


        /// <summary>
        /// 表示可能テーブルNo最大数
        /// </summary>
        private readonly int MaxRowCount = 90;

        /// <summary>
        /// 行情報
        /// </summary>
        private ObservableCollection<TableItem> _tableList = new ObservableCollection<TableItem>();

        /// <summary>
        /// Caches one parsed program XML per driver type, so XmlNcProgram loads each resource at
        /// most once.
        /// </summary>
        private Dictionary<global::VisualProgram.DriverType, XmlProgram> _xmlProgramDic = new Dictionary<global::VisualProgram.DriverType, XmlProgram>();
        /// <summary>
        /// Chooses the program XML resource that matches the driver. Drivers that none of the three
        /// checks recognize fall back to Program.xml, cached under DriverType.Other.
        /// </summary>
        private XmlProgram XmlNcProgram
        {
            get
            {
                var driver = _driverInfo.DriverType;
                var resName = @"VisualProgramControl.XMLOrigin.Program.xml";
                global::VisualProgram.DriverType driverType = global::VisualProgram.DriverType.Other;
                if (ResourceManager.DriverTypeManager.IsAXD_NOT_EXP_Driver(driver))
                {
                    driverType = global::VisualProgram.DriverType.AXD_AX4R_TYPE;
                    resName = @"VisualProgramControl.XMLOrigin.Program_AXD_AX4R.xml";
                }
                else if (ResourceManager.DriverTypeManager.IsAXD_EXP_Driver(driver))
                {
                    driverType = global::VisualProgram.DriverType.AXD_AX4R_E_TYPE;
                    resName = @"VisualProgramControl.XMLOrigin.Program_AXD_AX4R_E.xml";
                }
                else if (driver == ResourceManager.ResourceManager.XS_TYPE)
                {
                    driverType = global::VisualProgram.DriverType.XS_TYPE;
                    resName = @"VisualProgramControl.XMLOrigin.Program_XS.xml";
                }

                // Both the cache key and the resource name come from the same branch, so a cached
                // entry always belongs to the resource that was chosen.
                if (_xmlProgramDic.ContainsKey(driverType))
                {
                    return _xmlProgramDic[driverType];
                }

                var newXmlProgram = FileOperation.LoadXmlFile<XmlProgram>(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resName), "UTF-8");
                _xmlProgramDic[driverType] = newXmlProgram; 
                return newXmlProgram;
            }
        }

        /// <summary>
        /// コピー行情報
        /// </summary>
        private List<TableItem> _copyTableList = new List<TableItem>();

        /// <summary>
        /// One entry per command, in cmbCommand order. Each holds the operation names, unit lists,
        /// per-operation unit and M-code overrides, brake flags and the initial wait index.
        /// </summary>
        private List<TableComboBoxItem> _cmbItemList = new List<TableComboBoxItem>();

        /// <summary>
        /// Description texts loaded by InitSetDescription and shown by SetCombDesc,
        /// TextBox_GotFocus and CheckBox_GotFocus.
        /// </summary>
        private string _tableSelectDescription = string.Empty;
        private Dictionary<int, string> _commandDescription = new Dictionary<int, string>();
        private string _segmentsDescription = string.Empty;
        private Dictionary<int, string> _operationDescription = new Dictionary<int, string>();
        private string _unit1Description = string.Empty;
        private string _unit2Description = string.Empty;
        private Dictionary<int, string> _brakeDescription = new Dictionary<int, string>();
        private string _timerDescription = string.Empty;
        private Dictionary<int, string> _mcodeDescription = new Dictionary<int, string>();
        private string _mcodeOutputDescription = string.Empty;
        private Dictionary<int, string> _waitDescription = new Dictionary<int, string>();
        private Dictionary<int, string> _nextDescription = new Dictionary<int, string>();
        private string _assingNoDescription = string.Empty;

        /// <summary>
        /// タイマー初期値
        /// </summary>
        private const String TIM_DEF_VALUE = "0.1";

        /// <summary>
        /// Operation indexes for command 1, compared against cmbOperation.SelectedIndex in
        /// SetSegumentRange, cmbUnit1_SelectionChanged and SetRotateSegData.
        /// </summary>
        enum operationValue
        {
            Abs,
            AbsShort,
            AbsCW,
            AbsCCW,
            Incre,
            IncreRot,
            Con
        }
        /// <summary>
        /// Operation indexes for command 4. These are used by SetOtherData,
        /// cmbUnit1/2_SelectionChanged and the M-code special case in ConvertToNcCode and
        /// ConvertToTable.
        /// </summary>
        enum otherOperationValue
        {
            InputPls,
            ChangeGain,
            ChangeParam,
            Dwell,
            OnlyMove,
            OnlyRelease,
            OnlyMCode,
            OnlySplit
        }

        /// <summary>
        /// Positions of the items in cmbUnit1. SetUnit1Visible matches unit numbers from the XML
        /// against these values.
        /// </summary>
        enum unit1Value
        {
            Deg,
            Pls,
            Rpm,
            Seg,
            Per,
            Sec
        }

        /// <summary>
        /// Positions of the items in cmbUnit2, used by SetUnit2Visible and as fixed units when
        /// parsing home and coordinate rows.
        /// </summary>
        enum unit2Value
        {
            Sec,
            Rpm
        }

        /// <summary>
        /// 前回値
        /// </summary>
        private string _preSegment = string.Empty;
        /// <summary>
        /// Text captured when a box gets focus and restored by TextBox_LostFocus if the new input
        /// fails validation. _preDwell holds the timer box text.
        /// </summary>
        private string _preSetting1 = string.Empty;
        private string _preSetting2 = string.Empty;
        private string _preDwell = string.Empty;

        /// <summary>
        /// 設定範囲
        /// </summary>
        private ValueRange _segmentAbsRange;
        /// <summary>
        /// Swapped in as the value 1 range for incremental operations of command 1. Its initial
        /// value is "1".
        /// </summary>
        private ValueRange _segmentIncreRange;

        /// <summary>
        /// セグメント範囲、各値設定範囲
        /// </summary>
        private Dictionary<int, ValueRange> _segmentsRange;
        /// <summary>
        /// Stays default if no dwell entry is found in InitSetValueRange.
        /// </summary>
        private ValueRange _dwellRange;
        private int _maxMCode;

        /// <summary>
        /// Readonly but assigned in the constructor, which C# allows.
        /// </summary>
        private readonly string AppName = "";

        /// <summary>
        /// セグメント以外の値範囲
        /// </summary>
        struct ValueRange
        {
            /// <summary>
            /// All bounds are kept as strings, as read from the XML. Special is a '|' separated
            /// list using '=' that GetRangeMsg and ShowMessage reformat for display, and a null
            /// ValueType makes TextBox_LostFocus only check that the text parses as a number.
            /// Because this is a struct, a copy read from a dictionary must be written back after a
            /// change, which is what SetValueRange and SetSegumentRange do.
            /// </summary>
            public string Min { get; set; }
            public string Max { get; set; }
            public string Special { get; set; }
            public string Init { get; set; }
            public string ValueType { get; set; }

            public ValueRange(string min, string max, string special, string init, string valueType)
            {
                this.Min = min;
                this.Max = max;
                this.Special = special;
                this.Init = init;
                this.ValueType = valueType;
            }
        }



        /// <summary>
        /// NCコードに変換する
        /// </summary>
        /// <param name="isAddLast">最終コードを付加するか</param>
        public string ConvertToNcCode(bool isAddLast = false)
        {
            // The entry with an empty CommandSelect and IsLastCode false supplies the templates
            // shared by all commands (brake, timer, M-code, wait, next). The entry with IsLastCode
            // true supplies the closing code.
            var headCode = _xmlTableProgramCode.TableCodes.FirstOrDefault(x => x.CommandSelect == string.Empty && x.IsLastCode == false);
            var lastCode = _xmlTableProgramCode.TableCodes.FirstOrDefault(x => x.CommandSelect == string.Empty && x.IsLastCode == true);

            // Without both shared entries nothing is produced, not even the closing code.
            if (headCode == null || lastCode == null) return string.Empty;

            var ncCode = string.Empty;

            // Drops the null placeholder, so i counts only real rows and doubles as the table
            // number written into every code.
            var tableList = _tableList.Where(x => x != null).ToList();

            for (var i = 0; i < tableList.Count; i++)
            {
                var item = tableList[i];
                // A row whose command index has no template entry contributes no code but still
                // uses up a table number.
                var tableCodeInfo = _xmlTableProgramCode.TableCodes.FirstOrDefault(x => x.CommandSelect == item.CommandSelectIndex.ToString());
                if (tableCodeInfo != null)
                {
                    // Leading zeros are trimmed, so table 0 becomes an empty string and table 10
                    // stays "10". The result is placed into each template's {0}.
                    var no = i.ToString().TrimStart('0');
                    var nCodeList = GetNcCode(tableCodeInfo.FixedCode, no);
                    // The operation template does double duty. If its text parses as an int, that
                    // number selects the SettingValues template. Otherwise the text itself is
                    // emitted together with the unit 2 code, and setting1 is left at 0 because
                    // TryParse outputs 0 on failure.
                    var setting2Operate = GetNcCode(tableCodeInfo.OperationSelects, item.OperationSelectIndex, no);
                    int setting1;
                    if (!int.TryParse(setting2Operate, out setting1))
                    {
                        nCodeList += setting2Operate;
                        nCodeList += GetNcCode(tableCodeInfo.Value2Units, item.Unit2Index, no);
                    }

                    // In the array overload of GetNcCode, a non-numeric DispValue1 or DispValue2
                    // blanks the first or second ';' terminated part of the template, so an empty
                    // value leaves out its own part of the code.
                    nCodeList += GetNcCode(tableCodeInfo.SettingValues, setting1, no, item.DispValue1, item.DispValue2);
                    nCodeList += GetNcCode(tableCodeInfo.Value1Units, item.Unit1Index, no, item.Segments);
                    nCodeList += GetNcCode(headCode.Brakes, item.BrakeIndex, no);
                    // A timer code is only emitted when a brake is selected (index other than 0)
                    // and the timer check box is clear.
                    nCodeList += GetNcCode(headCode.Timer, no, item.BrakeIndex, item.IsCheckedTimer, item.Timer);

                    var mCodeList = headCode.MCodes;
                    // Command 4 rows with the OnlyMCode operation, and any row whose operation
                    // index equals OnlySplit, take their M-code templates from the command entry
                    // rather than from the shared entry.
                    if ((item.CommandSelectIndex == 4 && item.OperationSelectIndex == (int)otherOperationValue.OnlyMCode) || (item.OperationSelectIndex == (int)otherOperationValue.OnlySplit))
                    {
                        mCodeList = tableCodeInfo.MCodes;
                    }
                    nCodeList += GetNcCode(mCodeList, item.MCodeIndex, no, item.MCodeBit1Index.ToString());
                    // Bits 2 and 3 go through the three-argument overload. It strips trailing ';'
                    // from everything built so far and appends the formatted bit, so each bit
                    // extends the previous code, and a combo box index of 0 adds nothing.
                    nCodeList = GetNcCode(headCode.MCodeBit, item.MCodeBit2Index, nCodeList);
                    nCodeList = GetNcCode(headCode.MCodeBit, item.MCodeBit3Index, nCodeList);
                    nCodeList += GetNcCode(headCode.WaitInputs, item.WaitInputIndex, no);
                    // Passes whether this is the last real row, so that an unset jump on the final
                    // row emits no next-table code.
                    nCodeList += GetNcCode(headCode.Next, no, item.DispNextTable, i + 1, i + 1 == tableList.Count);
                    // Splits after each ';' while keeping the delimiter, then sorts the pieces as
                    // strings, so a row's codes come out ordered by their text no matter which
                    // order they were built in.
                    var nCodes = Regex.Split(nCodeList, "(?<=;)");
                    Array.Sort(nCodes);
                    ncCode += string.Join("", nCodes);
                }
            }

            // The closing code is only appended on request, which lets a caller join this output
            // with other code before the end.
            if (isAddLast)
            {
                ncCode += lastCode.FixedCode;
            }

            return ncCode;
        }

        /// <summary>
        /// NCコード1桁
        /// N0
        /// </summary>
        private string GetNcCode(string ncCode, string no, string arg1 = null, string arg2 = null)
        {
            // Fills {0} with the table number and {1}, {2} with the optional arguments, which are
            // null when not passed.
            return string.Format(ncCode, no, arg1, arg2);
        }

        /// <summary>
        /// NCコード複数、settingValue以外
        /// N2s、N4s、N1s、N7s
        /// </summary>
        private string GetNcCode(string[] ncCodes, int index, string no, string arg1 = null, string arg2 = null)
        {
            // An index past the end of the template list, including a -1 selection, gives no code.
            if (ncCodes.Length <= index) return string.Empty;

            var nCodeSplit = Regex.Split(ncCodes[index], "(?<=;)");
            double setting1;
            // A non-null argument that does not parse as a double clears the first ';' terminated
            // part of the template. For example, an empty DispValue1 removes the code that would
            // carry value 1.
            if ((arg1 != null) && (!double.TryParse(arg1, out setting1)) && (nCodeSplit.Length > 0)) nCodeSplit[0] = string.Empty;

            double setting2;
            if ((arg2 != null) && (!double.TryParse(arg2, out setting2)) && (nCodeSplit.Length > 1)) nCodeSplit[1] = string.Empty;
            ncCodes[index] = string.Join(string.Empty, nCodeSplit);
            // Formats the template with the table number and the arguments.
            return string.Format(ncCodes[index], no, arg1, arg2);
        }

        /// <summary>
        /// NCコード複数固定値あり
        /// N3s（mcode1,2,3のみ）
        /// </summary>
        private string GetNcCode(string ncCode, int index, string ncCodes)
        {
            // Combo box index k formats the value k − 1, and index 0 means that no bit is set.
            var no = index - 1;
            if (no < 0) return ncCodes;

            // TrimEnd removes every trailing ';' so the bit text joins onto the last code, instead
            // of starting a new one that the later sort would move.
            ncCodes = ncCodes.TrimEnd(';');

            return ncCodes + string.Format(ncCode, no);
        }

        /// <summary>
        /// NCコード複数MCODE(N5のみ)
        /// N5s
        /// </summary>
        private string GetNcCode(string ncCode, string no, int index, bool isChecked, string arg1)
        {
            // Matches the rule in ConvertToNcCode: brake index 0 or a checked timer means no timer
            // code. SetBrake reverses this when parsing.
            if (index == 0 || isChecked) return string.Empty;

            return string.Format(ncCode, no, arg1);
        }

        /// <summary>
        /// NCコード複数Next(N9のみ)
        /// N9s
        /// </summary>
        private string GetNcCode(string ncCode, string no, string nextTable, int nextIndex, bool isLastRow)
        {
            int intNextTable;
            // An explicit numeric next table is written with leading zeros trimmed. For example,
            // "05" becomes "5", and "0" becomes an empty string.
            if (int.TryParse(nextTable, out intNextTable)) return string.Format(ncCode, no, intNextTable.ToString().TrimStart('0'));

            // Without an explicit target, each row jumps to the next sequential table, except the
            // last row, which gets no next code.
            if (isLastRow) return string.Empty;

            return string.Format(ncCode, no, nextIndex);
        }

        /// <summary>
        /// NCコードからテーブルに変換する
        /// </summary>
        /// <param name="ncCode">NC code</param>
        public void ConvertToTable(string ncCode)
        {
            // Uses the same shared and closing entries as ConvertToNcCode, and gives up without
            // changing anything if either is missing.
            var headCode = _xmlTableProgramCode.TableCodes.FirstOrDefault(x => x.CommandSelect == string.Empty && x.IsLastCode == false);
            var lastCode = _xmlTableProgramCode.TableCodes.FirstOrDefault(x => x.CommandSelect == string.Empty && x.IsLastCode == true)?.FixedCode;

            if (headCode == null || lastCode == null) return;

            // Cuts the code into rows after each next-table code (N, digits, 9, J, digits, ';')
            // and at the closing code. The parentheses make Regex.Split keep the closing code as
            // its own piece, which the loop below stops at.
            var rowNcCode = Regex.Split(ncCode, @"((?<=N[0-9]*9J[0-9]+;)|" + lastCode + ")").Where(x => x != string.Empty).ToArray();

            for (int row = 0; row < rowNcCode.Length; row++)
            {
                if (rowNcCode[row] == lastCode) break;

                // One slot for each final code digit 0–9. Each slot holds that code's payload with
                // its N-number prefix removed.
                var convNcCodeList = new string[10];

                for (int i = 0; i < convNcCodeList.Length; i++)
                {
                    // Finds the first ';' piece whose N number ends in digit i and is followed by
                    // a non-digit. For example, for i = 9 the piece "N129J3" matches, and the
                    // Replace leaves "J3".
                    var ncCodeSplit = rowNcCode[row].Split(';').FirstOrDefault(x => Regex.IsMatch(x, $@"N[0-9]*{i}[^0-9].*"));
                    if (ncCodeSplit == null) convNcCodeList[i] = string.Empty;
                    else convNcCodeList[i] = Regex.Replace(ncCodeSplit, $@"N[0-9]*{i}", string.Empty);
                }

                XmlTableProgramCode tableCodeInfo = null;
                foreach (var codeInfo in _xmlTableProgramCode.TableCodes)
                {
                    // Identifies the command by testing slot 0 against each entry's N0 pattern
                    // with '|' trimmed. Entries with CommandSelect "0" also require a non-empty
                    // slot 2, which tells command 0 apart from entries whose N0 pattern it would
                    // otherwise share.
                    if (Regex.IsMatch(convNcCodeList[0], codeInfo.N0.Trim('|')) && !(codeInfo.CommandSelect == "0" && convNcCodeList[2] == string.Empty))
                    {
                        tableCodeInfo = codeInfo;
                        break;
                    }
                }
                if (tableCodeInfo == null) continue;
                // The shared and closing entries have a non-numeric CommandSelect, so a match on
                // them skips the row.
                if (!int.TryParse(tableCodeInfo.CommandSelect, out var command)) continue;
                // Each branch drives the edit panel. Command is set first, then operation, then
                // values, then the common fields, because every selection change resets the fields
                // that come after it. The row is then snapshotted from the controls.
                switch (command)
                {
                    case 0:
                    case 1:
                        SetRotateSegData(convNcCodeList, command, tableCodeInfo);
                        SetCommonData(convNcCodeList, headCode, row);
                        break;
                    case 2:
                        SetHomeData(convNcCodeList, command, tableCodeInfo);
                        SetCommonData(convNcCodeList, headCode, row);
                        break;
                    case 3:
                        SetCoordinateData(convNcCodeList, command, tableCodeInfo);
                        SetCommonData(convNcCodeList, headCode, row);
                        break;
                    case 4:
                        SetOtherData(convNcCodeList, command, tableCodeInfo);
                        // Reads the operation that SetOtherData has just selected. For M-code-only
                        // and split operations, the M-codes came from slot 0, so the common M-code
                        // parsing is skipped.
                        var onlyMCode = ((int)otherOperationValue.OnlyMCode == cmbOperation.SelectedIndex) || ((int)otherOperationValue.OnlySplit == cmbOperation.SelectedIndex);
                        SetCommonData(convNcCodeList, headCode, row, onlyMCode);
                        break;
                    default:
                        break;
                }
                // Inserts at the parsed row position. Existing rows are not cleared first, so the
                // parsed rows go in front of whatever the list already holds.
                AddRow(row, GetTableItem());
            }

            // The table-number choices are rebuilt once after all rows are inserted, because
            // CreateAssinNo depends on the final row count.
            CreateAssinNo();
            // Going through -1 forces grid_SelectionChanged even if row 0 was already selected, so
            // the panel shows the first row.
            grid.SelectedIndex = -1;
            grid.SelectedIndex = 0;
        }

        /// <summary>
        /// 回転、セグメントデータを設定
        /// N0_6_7
        /// </summary>
        /// <param name="ncCodeList">コードリスト</param>
        /// <param name="tableCodeInfo">テーブルコード情報</param>
        private void SetRotateSegData(string[] ncCodeList, int command, XmlTableProgramCode tableCodeInfo)
        {
            // The table number is slot 0 without its command pattern. Text that does not start
            // with a digit falls back to "0". It is shown in the segments box.
            var tableNo = ncCodeList[0].Replace(tableCodeInfo.N0.Trim('|'), string.Empty);
            tableNo = Regex.IsMatch(tableNo, "^[0-9]+") ? tableNo : "0";
            SetCommandSelect(command);
            // Operation indexes for this command follow the order of N2s, matched by GetIndex.
            var operate = GetIndex(tableCodeInfo.N2s, ncCodeList[2]);
            SetOperationSelect(operate, tableNo);
            var setting = new string[2];
            int unit1Index;
            int unit2Index;
            // For the Con operation, value 2 is slot 2 without the operation pattern, and value 1
            // is slot 4 without N4s[1]. The units are fixed at cmbUnit1 index 2 and cmbUnit2 index
            // 0.
            if ((int)operationValue.Con == operate)
            {
                setting[1] = Regex.Replace(ncCodeList[2], tableCodeInfo.N2s[operate], string.Empty);
                setting[0] = Regex.Replace(ncCodeList[4], tableCodeInfo.N4s[1], string.Empty);
                unit1Index = 2;
                unit2Index = 0;
            }
            else
            {
                // Every ']' in the N4s[0] pattern gets "-." inserted before it, so bracketed
                // character classes also cover '-' and '.'. The first two non-empty pieces become
                // values 1 and 2.
                var nCode = Regex.Split(ncCodeList[4], tableCodeInfo.N4s[0].Replace("]", "-.]")).Where(x => x != string.Empty).ToArray();
                if (nCode.Length > 0) setting[0] = nCode[0];
                if (nCode.Length > 1) setting[1] = nCode[1];

                // Unit indexes are recovered by matching slots 0 and 1 against the unit code
                // lists.
                unit1Index = GetIndex(tableCodeInfo.N0s, ncCodeList[0]);
                unit2Index = GetIndex(tableCodeInfo.N1s, ncCodeList[1]);
            }

            // The check boxes are cleared because rotate and segment rows always carry their
            // values.
            SetSettingValue(setting[0], unit1Index, false, setting[1], unit2Index, false);
        }

        /// <summary>
        /// 原点復帰データを設定
        /// N0_1_2
        /// </summary>
        /// <param name="ncCodeList">コードリスト</param>
        /// <param name="tableCodeInfo">テーブルコード情報</param>
        private void SetHomeData(string[] ncCodeList, int command, XmlTableProgramCode tableCodeInfo)
        {
            SetCommandSelect(command);
            // Operation is the exact position of slot 0 in N0s, and -1 when it is absent.
            SetOperationSelect(Array.IndexOf(tableCodeInfo.N0s, ncCodeList[0]));
            var setting1 = ncCodeList[1].Replace(tableCodeInfo.N1, string.Empty);
            var setting2 = ncCodeList[2].Replace(tableCodeInfo.N2, string.Empty);
            // An empty slot means the value was left out, so its check box is set, mirroring the
            // checked state that leaves a value's code out when writing.
            var check1 = ncCodeList[1] == string.Empty;
            var check2 = ncCodeList[2] == string.Empty;
            // Home rows always use cmbUnit1 index Rpm and cmbUnit2 index Sec.
            SetSettingValue(setting1, (int)unit1Value.Rpm, check1, setting2, (int)unit2Value.Sec, check2);
        }

        /// <summary>
        /// 座機、同時、直線操作データを設定
        /// N1_2
        /// </summary>
        /// <param name="ncCodeList">コードリスト</param>
        /// <param name="tableCodeInfo">テーブルコード情報</param>
        private void SetCoordinateData(string[] ncCodeList, int command, XmlTableProgramCode tableCodeInfo)
        {
            SetCommandSelect(command);
            // Slot 1 carries both the operation pattern and value 1, so the pattern found here is
            // then stripped to get the number.
            var operate = GetIndex(tableCodeInfo.N1s, ncCodeList[1]);
            SetOperationSelect(operate);
            var setting1 = ncCodeList[1].Replace(tableCodeInfo.N1s[operate], string.Empty);
            var unit1Index = Array.IndexOf(tableCodeInfo.N0s, ncCodeList[0]);
            // Coordinate rows have no value 2, and unit 2 is fixed at Sec.
            SetSettingValue(setting1, unit1Index, false, string.Empty, (int)unit2Value.Sec, false);
        }

        /// <summary>
        /// その他操作データを設定
        /// N0_4
        /// </summary>
        /// <param name="ncCodeList">コードリスト</param>
        /// <param name="tableCodeInfo">テーブルコード情報</param>
        private void SetOtherData(string[] ncCodeList, int command, XmlTableProgramCode tableCodeInfo)
        {
            SetCommandSelect(command);

            var otherDataRow0 = tableCodeInfo.N0s;

            for (var i = 0; i < tableCodeInfo.N0s.Length && i < tableCodeInfo.N4s.Length; i++)
            {
                otherDataRow0[i] += tableCodeInfo.N4s[i];
            }

            // The operation is found by matching slots 0 and 4 joined together against the joined
            // N0s/N4s patterns.
            var no = GetIndex(otherDataRow0, ncCodeList[0] + ncCodeList[4]);

            SetOperationSelect(no);

            var nCode = ncCodeList[0].Replace(tableCodeInfo.N0s[no], string.Empty);
            // How the rest of slot 0 is read depends on the operation. Gain and dwell take it
            // whole as value 1, and parameter change takes the first two numbers.
            switch (no)
            {
                case (int)otherOperationValue.ChangeGain:
                case (int)otherOperationValue.Dwell:
                    txtSetting1.Text = nCode;
                    break;
                case (int)otherOperationValue.ChangeParam:
                    // Splits on any character other than digits, '|', '.' and '-', so signed and
                    // decimal numbers stay whole.
                    var settingValue = Regex.Split(nCode, "[^0-9|.|-]").Where(x => x != string.Empty).ToArray();
                    if (settingValue.Length > 0) txtSetting1.Text = settingValue[0];
                    if (settingValue.Length > 1) txtSetting2.Text = settingValue[1];
                    break;
                case (int)otherOperationValue.OnlyMCode:
                    // Splits slot 0 on the operation pattern, sets M-code mode 2, and reads up to
                    // three bit values. Missing pieces become -1, which clears the matching combo
                    // box.
                    var nCodes = ncCodeList[0].Split(tableCodeInfo.N0s[no]).Where(x => x != string.Empty).ToArray();
                    SetMCode(2, GetMCode(nCodes, 0), GetMCode(nCodes, 1), GetMCode(nCodes, 2));
                    break;
                case (int)otherOperationValue.OnlySplit:
                    // Split rows select M-code mode 1 with no bit values.
                    SetMCode(1, -1, -1, -1);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// 共通のデータを設定
        /// N6_7_8_9
        /// </summary>
        /// <param name="ncCodeList">コードリスト</param>
        /// <param name="tableCodeInfo">テーブルコード情報</param>
        private void SetCommonData(string[] ncCodeList, XmlTableProgramCode tableCodeInfo, int row, bool isMCodeN0 = false)
        {
            // Brake and timer, M-code, wait and next are read from slots 5–9. These are the fields
            // ConvertToNcCode builds from the shared templates.
            SetBrake(ncCodeList, tableCodeInfo);
            if (!isMCodeN0) //COに対する対応で追加
            {
                // Only mode 2 carries numeric bit values after its pattern. The other modes pass
                // an empty array, so all three bits become -1.
                var mcodeSelect = GetIndex(tableCodeInfo.N7s, ncCodeList[7]);
                var mcodes = mcodeSelect == 2 ? ncCodeList[7].Split(tableCodeInfo.N7s[mcodeSelect]).Where(x => x != string.Empty).ToArray() : new string[0];
                SetMCode(mcodeSelect, GetMCode(mcodes, 0), GetMCode(mcodes, 1), GetMCode(mcodes, 2));
            }
            SetWaitInput(ncCodeList, tableCodeInfo);
            SetNext(ncCodeList, tableCodeInfo, row);
        }

        /// <summary>
        /// 条件に合致したコードのインデックスを返す
        /// </summary>
        private int GetIndex(string[] target, string ncCode)
        {
            // An exact match wins. Otherwise the first non-empty pattern contained in the code is
            // taken, or the first pattern that contains the code; an empty code is contained in
            // every pattern, so it yields index 0.
            var index = Array.IndexOf(target, ncCode);
            if (0 <= index) return index;

            var code = target.FirstOrDefault(x => (x != string.Empty) && ncCode.Contains(x) || x.Contains(ncCode));
            // If nothing matches, the index of an empty pattern is returned if there is one, and
            // -1 otherwise.
            if (code == null) code = string.Empty;
            return Array.IndexOf(target, code);
        }

        /// <summary>
        /// コマンド選択
        /// </summary>
        /// <param name="cmd">指令</param>
        private void SetCommandSelect(int cmd)
        {
            // Setting this fires cmbCommand_SelectionChanged when the index changes, which resets
            // the operation and everything after it.
            cmbCommand.SelectedIndex = cmd;
        }

        /// <summary>
        /// 操作選択
        /// </summary>
        /// <param name="op">操作</param>
        /// <param name="seg">段</param>
        private void SetOperationSelect(int op, string seg = null)
        {
            cmbOperation.SelectedIndex = op;
            // Passing null leaves the segments box untouched, which is what every caller except
            // SetRotateSegData does.
            if (seg != null) txtSegments.Text = seg;
        }

        /// <summary>
        /// 設定値
        /// </summary>
        /// <param name="value1">値1</param>
        /// <param name="unit1">単位1</param>
        /// <param name="check1">チェック1</param>
        /// <param name="value2">値2</param>
        /// <param name="unit2">単位2</param>
        /// <param name="check2">チェック2</param>
        private void SetSettingValue(string value1, int unit1, bool check1, string value2, int unit2, bool check2)
        {
            // Each unit is set before its text, because cmbUnit1/2_SelectionChanged overwrite the
            // text with the range's initial value. An empty value keeps that initial value.
            cmbUnit1.SelectedIndex = unit1;
            if (value1 != string.Empty) txtSetting1.Text = value1;
            ckbSetting1.IsChecked = check1;

            cmbUnit2.SelectedIndex = unit2;
            if (value2 != string.Empty) txtSetting2.Text = value2;
            ckbSetting2.IsChecked = check2;
        }

        /// <summary>
        /// ブレーキ
        /// </summary>
        /// <param name="ncCodeList">コードリスト</param>
        /// <param name="tableCodeInfo">テーブルコード</param>
        private void SetBrake(string[] ncCodeList, XmlTableProgramCode tableCodeInfo)
        {
            // Brake index is the exact position of slot 6 in N6s, or -1.
            var brakeIndex = Array.IndexOf(tableCodeInfo.N6s, ncCodeList[6]);
            cmbBrake.SelectedIndex = brakeIndex;

            if (ncCodeList[5] != string.Empty) txtTimer.Text = ncCodeList[5].Replace(tableCodeInfo.N5, string.Empty);
            // A brake at index 1 with no timer code is read back as a checked timer. This is the
            // reverse of the timer overload of GetNcCode.
            ckTimer.IsChecked = (brakeIndex == 1) && (ncCodeList[5] == string.Empty);
        }

        /// <summary>
        /// Mコード取得
        /// </summary>
        /// <param name="mCodes">Mコードリスト</param>
        /// <param name="index">インデックス</param>
        /// <returns>Mコード（取得できない場合は-1）</returns>
        private int GetMCode(string[] mCodes, int index)
        {
            int mCode;
            // A missing or non-numeric entry gives -1. No bit combo box item equals -1, so the
            // selection clears.
            if ((mCodes.Length <= index) || (!int.TryParse(mCodes[index], out mCode))) return -1;

            return mCode;
        }

        /// <summary>
        /// MGコード
        /// </summary>
        /// <param name="mcode">M軍コード</param>
        /// <param name="mcode1">M軍コード1</param>
        /// <param name="mcode2">M軍コード2</param>
        /// <param name="mcode3">M軍コード3</param>
        private void SetMCode(int mcode, int mcode1, int mcode2, int mcode3)
        {
            // The mode is set first because cmbMcode_SelectionChanged resets bits 1 and 2. Bit 2
            // is set before bit 3 because cmbMcode2_SelectionChanged can reset bit 3.
            cmbMcode.SelectedIndex = mcode;
            cmbMcode1.SelectedItem = mcode1;
            cmbMcode2.SelectedItem = mcode2;
            cmbMcode3.SelectedItem = mcode3;
        }

        /// <summary>
        /// 入力待ち
        /// </summary>
        /// <param name="ncCodeList">コードリスト</param>
        /// <param name="tableCodeInfo">テーブルコード</param>
        private void SetWaitInput(string[] ncCodeList, XmlTableProgramCode tableCodeInfo)
        {
            // Gives -1 when no wait pattern equals slot 8 exactly.
            cmbWaitInput.SelectedIndex = Array.IndexOf(tableCodeInfo.N8s, ncCodeList[8]);
        }

        /// <summary>
        /// 次テーブルNo
        /// </summary>
        /// <param name="ncCodeList">コードリスト</param>
        /// <param name="tableCodeInfo">テーブルコード</param>
        /// <param name="row">行</param>
        private void SetNext(string[] ncCodeList, XmlTableProgramCode tableCodeInfo, int row)
        {
            // No next code means the row simply continues to the next table.
            if (ncCodeList[9] == string.Empty)
            {
                SetNext(0, -1);
            }
            else
            {
                var no = 0;
                // Removes the 'J' and parses the leading digits as the target table number. If
                // parsing fails, no stays 0.
                int.TryParse(ncCodeList[9].Replace("J", string.Empty).Substring(0, ncCodeList[9].Length - "J".Length - 1), out no);
                // A target equal to row + 1 is the sequential default, so it is shown as "next"
                // rather than as an explicit jump.
                if (row + 1 == no)
                {
                    SetNext(0, -1);
                }
                else
                {
                    // The jump-target combo box starts with a blank item, so table number n sits
                    // at index n + 1.
                    SetNext(1, no + 1);
                }
            }
        }

        /// <summary>
        /// 次テーブルにジャンプする
        /// </summary>
        /// <param name="nextIndex">次テーブル選択インデックス</param>
        /// <param name="noIndex">テーブルNoインデックス</param>
        private void SetNext(int nextIndex, int noIndex)
        {
            // cmbNext is set first because its handler moves cmbAssingNo to 1 or -1. The explicit
            // index then overrides that.
            cmbNext.SelectedIndex = nextIndex;
            cmbAssingNo.SelectedIndex = noIndex;
        }

        private void grid_SelectionChanged(object sender, CellRangeEventArgs e)
        {
            int row = e.Row;
            // A negative row means nothing is selected, and the panel keeps its contents.
            if (row < 0) return;

            var maxIndex = _tableList.Count - 1;
            var item = _tableList[row];
            // The placeholder row resets the panel to defaults by forcing a command reselection,
            // which cascades through the operation handler.
            if (item == null)
            {
                cmbCommand.SelectedIndex = -1;
                cmbCommand.SelectedIndex = 0;

                // While the placeholder is selected, its own table number is offered as a jump
                // target, as long as it is not already in the list.
                if ((maxIndex == row) && (!cmbAssingNo.Items.Contains(maxIndex))) cmbAssingNo.Items.Add(maxIndex);
                return;
            }
            // テーブルプログラム新規行でNo=行数番号表示する対応
            if (cmbAssingNo.Items.Contains(maxIndex)) cmbAssingNo.Items.Remove(maxIndex);
            // Real rows drop that extra number before loading their values.
            SetEditData(item);
        }

        private void SetEditData(TableItem item)
        {
            // Command and operation go first because their handlers reset the fields below, which
            // are then overwritten with the stored values. Each unit is set before its text for
            // the same reason.
            cmbCommand.SelectedIndex = item.CommandSelectIndex;

            cmbOperation.SelectedIndex = item.OperationSelectIndex;

            txtSegments.Text = item.Segments;

            cmbUnit1.SelectedIndex = item.Unit1Index;
            ckbSetting1.IsChecked = item.IsCheckedValue1;
            txtSetting1.Text = item.Value1;

            cmbUnit2.SelectedIndex = item.Unit2Index;
            ckbSetting2.IsChecked = item.IsCheckedValue2;
            txtSetting2.Text = item.Value2;

            cmbBrake.SelectedIndex = item.BrakeIndex;

            txtTimer.Text = item.Timer;
            ckTimer.IsChecked = item.IsCheckedTimer;

            cmbMcode.SelectedIndex = item.MCodeIndex;
            cmbMcode1.SelectedIndex = item.MCodeBit1Index;
            cmbMcode2.SelectedIndex = item.MCodeBit2Index;
            cmbMcode3.SelectedIndex = item.MCodeBit3Index;

            cmbWaitInput.SelectedIndex = item.WaitInputIndex;

            cmbNext.SelectedIndex = item.NextOperateIndex;
            cmbAssingNo.SelectedIndex = item.AssingNoIndex;
        }

        private void cmbTableNo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Scrolls the grid to its current selection whenever the table-number combo box
            // changes.
            grid.ScrollIntoView(grid.SelectedIndex, 0);
        }

        private void cmbCommand_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores deselection, such as the -1 step of a forced reselection.
            if (e.AddedItems.Count < 1) return;

            var cmbCommand = e.AddedItems[0] as TableComboBoxItem;
            if (cmbCommand is null) return;

            // Going through -1 guarantees that cmbOperation_SelectionChanged runs even when the
            // operation index stays 0.
            cmbOperation.SelectedIndex = -1;
            cmbOperation.SelectedIndex = 0;
            // Only the command whose KeyIndex is 1 uses the segments box.
            txtSegments.IsEnabled = cmbCommand.KeyIndex == 1;
        }

        private void txtSegments_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any change to the segments count resets value 1 to the initial value of its current
            // range, since the allowed range depends on the count.
            if (_valueRange.Count <= 0) return;

            txtSetting1.Text = _valueRange[0].Init;
        }

        private void cmbOperation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Both a command and an operation must be selected. The forced -1 steps return here
            // without changing anything.
            var comIndex = cmbCommand.SelectedIndex;
            if (comIndex < 0) return;

            var opeIndex = cmbOperation.SelectedIndex;
            if (opeIndex < 0) return;

            // Resets the segments box to the initial value for this command, and its TextChanged
            // handler then resets value 1.
            if (_segmentsRange.ContainsKey(comIndex)) txtSegments.Text = _segmentsRange[comIndex].Init;

            // cmbCommand's index doubles as the index into _cmbItemList.
            var item = _cmbItemList[comIndex];
            SetSettingValue(item);

            // A unit override for this operation index wins over the command's default unit list.
            // The same rule applies to unit 2 and the M-code below.
            var unit1 = item.ChangeUnit1.ContainsKey(opeIndex) ? item.ChangeUnit1[opeIndex] : item.Unit1;
            SetUnit(unit1, cmbUnit1, txtSetting1, ckbSetting1);

            var unit2 = item.ChangeUnit2.ContainsKey(opeIndex) ? item.ChangeUnit2[opeIndex] : item.Unit2;
            SetUnit(unit2, cmbUnit2, txtSetting2, ckbSetting2);


            // Brake availability depends on the operation, and the brake, timer, wait and next
            // fields all go back to their defaults.
            cmbBrake.IsEnabled = item.IsEnabledBrake[opeIndex];
            cmbBrake.SelectedIndex = 0;
            txtTimer.Text = TIM_DEF_VALUE;
            ckTimer.IsChecked = false;

            var mcode = item.ChangeMCode.ContainsKey(opeIndex) ? item.ChangeMCode[opeIndex] : item.MCode;
            SetMCode(mcode);

            cmbWaitInput.SelectedIndex = item.InitWaitIndex;
            cmbNext.SelectedIndex = 0;
        }
        private void SetSettingValue(TableComboBoxItem item)
        {
            // Only the command with KeyIndex 2 starts with both value check boxes set, meaning its
            // values are omitted.
            var isEnabled = item.KeyIndex == 2;
            ckbSetting1.IsChecked = isEnabled;
            ckbSetting2.IsChecked = isEnabled;
            ckbSetting1.Visibility = isEnabled ? Visibility : Collapsed;
            ckbSetting2.Visibility = isEnabled ? Visibility : Collapsed;
        }

        private void SetUnit(int[] units, ComboBox cmbUnit, TextBox txtSetting, CheckBox ckbSetting)
        {
            // An empty unit list leaves the combo box and its visibility unchanged.
            if (units.Length < 1) return;

            // A first unit of -1 means the value has no unit. The text and unit boxes are then
            // disabled, unless a checked box has already disabled them.
            var isEnabled = units[0] > -1;
            if (!(ckbSetting.IsChecked ?? false)) SetSettingValue(isEnabled, txtSetting, cmbUnit);

            // Going through -1 forces cmbUnit1/2_SelectionChanged, which recomputes the range and
            // rewrites the value text.
            cmbUnit.SelectedIndex = -1;
            cmbUnit.SelectedIndex = isEnabled ? units[0] : 0;

            // Compares by reference to decide which combo box's items to show.
            if (txtSetting == txtSetting1)
            {
                SetUnit1Visible(units);
            }
            else
            {
                SetUnit2Visible(units);
            }
        }

        private void SetUnit1Visible(int[] units)
        {
            // Hides all six unit items, then shows each one listed. An item number of -1 matches
            // none of them.
            SetUnit1Collapsed(units.Length > 0);
            foreach (var unit in units)
            {
                if (unit == (int)unit1Value.Deg) cmbItemDeg1.Visibility = Visible;
                if (unit == (int)unit1Value.Pls) cmbItemPls1.Visibility = Visible;
                if (unit == (int)unit1Value.Rpm) cmbItemRpm1.Visibility = Visible;
                if (unit == (int)unit1Value.Seg) cmbItemSeg1.Visibility = Visible;
                if (unit == (int)unit1Value.Per) cmbItemPer1.Visibility = Visible;
                if (unit == (int)unit1Value.Sec) cmbItemSec1.Visibility = Visible;
            }
        }

        private void SetUnit1Collapsed(bool existUnit)
        {
            // Deg is the only item left visible when there is no unit list.
            cmbItemDeg1.Visibility = existUnit ? Collapsed : Visible;
            cmbItemPls1.Visibility = Collapsed;
            cmbItemRpm1.Visibility = Collapsed;
            cmbItemSeg1.Visibility = Collapsed;
            cmbItemPer1.Visibility = Collapsed;
            cmbItemSec1.Visibility = Collapsed;
        }

        private void SetUnit2Visible(int[] units)
        {
            // Same scheme as unit 1, for the two unit 2 items.
            SetUnit2Collapsed(units.Length > 0);
            foreach (var unit in units)
            {
                if (unit == (int)unit2Value.Sec) cmbItemSec2.Visibility = Visible;
                if (unit == (int)unit2Value.Rpm) cmbItemRpm2.Visibility = Visible;
            }
        }

        private void SetUnit2Collapsed(bool existUnit)
        {
            cmbItemSec2.Visibility = existUnit ? Collapsed : Visible;
            cmbItemRpm2.Visibility = Collapsed;
        }

        private void SetMCode(int[] mcodes)
        {
            // Selects the first allowed mode, or mode 0 when the list is empty.
            cmbMcode.SelectedIndex = mcodes.Length > 0 ? mcodes[0] : 0;
            SetMCodeVisible(mcodes);
        }

        private void SetMCodeVisible(int[] mcodes)
        {
            // Shows only the M-code modes whose numbers (0, 1, 2) are listed for this operation.
            SetMCodeCollapsed();
            foreach (var mcode in mcodes)
            {
                if (mcode == 0) cmbItemNone.Visibility = Visible;
                if (mcode == 1) cmbItemOutput.Visibility = Visible;
                if (mcode == 2) cmbItemMCode.Visibility = Visible;
            }
        }

        private void SetMCodeCollapsed()
        {
            cmbItemNone.Visibility = Collapsed;
            cmbItemOutput.Visibility = Collapsed;
            cmbItemMCode.Visibility = Collapsed;
        }

        private void ckbSetting1_Checked(object sender, RoutedEventArgs e)
        {
            // A checked box means the value is omitted, so the value text and unit are disabled.
            // Clearing the box enables them again.
            SetSettingValue(false, txtSetting1, cmbUnit1);
        }

        private void ckbSetting1_Unchecked(object sender, RoutedEventArgs e)
        {
            SetSettingValue(true, txtSetting1, cmbUnit1);
        }

        private void ckbSetting2_Checked(object sender, RoutedEventArgs e)
        {
            SetSettingValue(false, txtSetting2, cmbUnit2);
        }

        private void ckbSetting2_Unchecked(object sender, RoutedEventArgs e)
        {
            SetSettingValue(true, txtSetting2, cmbUnit2);
        }

        private void SetSettingValue(bool isEnabled, TextBox txtSetting, ComboBox cmbUnit)
        {
            txtSetting.IsEnabled = isEnabled;
            cmbUnit.IsEnabled = isEnabled;
        }

        private void cmbMcode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Mode 2 enables bits 1 and 2 starting at 0, and any other mode disables and clears
            // them. Bit 3 is handled by cmbMcode2_SelectionChanged.
            if (cmbMcode.SelectedIndex == 2)
            {
                cmbMcode1.IsEnabled = true;
                cmbMcode1.SelectedIndex = 0;
                cmbMcode2.IsEnabled = true;
                cmbMcode2.SelectedIndex = 0;
            }
            else
            {
                cmbMcode1.IsEnabled = false;
                cmbMcode1.SelectedIndex = -1;
                cmbMcode2.IsEnabled = false;
                cmbMcode2.SelectedIndex = -1;
            }
        }

        private void cmbMcode2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Bit 3 is only available once bit 2 is above 0, and is reset to 0 otherwise. Index 0
            // emits no code in ConvertToNcCode.
            cmbMcode3.IsEnabled = cmbMcode2.SelectedIndex > 0;
            if (!cmbMcode3.IsEnabled) cmbMcode3.SelectedIndex = 0;
        }

        private void cmbNext_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any option past the first means an explicit jump. Index 1 selects table 0, the first
            // item after the blank one.
            cmbAssingNo.IsEnabled = cmbNext.SelectedIndex > 0;
            if (cmbAssingNo.IsEnabled)
            {
                cmbAssingNo.SelectedIndex = 1;
            }
            else
            {
                cmbAssingNo.SelectedIndex = -1;
            }
        }

        private void btnTableCfm_Click(object sender, RoutedEventArgs e)
        {
            description.Text = string.Empty;

            // The blank first item does not parse as an int, so an explicit jump without a chosen
            // table is refused. When no jump is set, the selection is null and the check is
            // skipped.
            var assingNoSelected = cmbAssingNo.SelectedItem;
            int value;

            if (assingNoSelected != null)
            {
                var isValid = int.TryParse(assingNoSelected.ToString(), out value);

                if (!(isValid))
                {
                    ShowMessage("RES_ID_TABLEPROGRAM_NO_INVALID_MESSAGE");
                    return;
                }
            }

            // Ends the edit mode that btnNewAdd_Click started: the grid is enabled again and Add
            // replaces Undo.
            SetIsEnabled(true);
            SetBtnVisibility(Visible, Collapsed);

            var selectIndex = grid.SelectedIndex;

            if (selectIndex < 0) return;

            // Confirming the placeholder row turns it into a real row and appends a new
            // placeholder, unless the list already holds more than MaxRowCount rows. For example,
            // with Count 91, the 91st row is filled and no placeholder follows.
            var isNewRow = (selectIndex == _tableList.Count - 1) && !(_tableList.Count > MaxRowCount);
            var tableItem = GetTableItem();
            // Replacing the element makes the ObservableCollection notify the grid, so the row
            // redraws.
            _tableList[selectIndex] = tableItem;

            if (isNewRow == false) return;
            var maxIndex = _tableList.Count - 1;
            AddRow(maxIndex + 1, null);
            CreateAssinNo();
            // Rebuilds the jump-target numbers for the new row count and moves the selection onto
            // the new placeholder.
            grid.SelectedIndex = -1;
            grid.SelectedIndex = maxIndex + 1;
        }

        private TableItem GetTableItem()
        {
            // Builds a row object from the current state of all edit controls. Both confirming and
            // ConvertToTable rely on the panel holding the intended values when this is called.
            return new TableItem(cmbCommand, txtSegments, cmbOperation, txtSetting1, cmbUnit1, ckbSetting1, txtSetting2, cmbUnit2, ckbSetting2,
                                  cmbBrake, txtTimer, ckTimer, cmbMcode, cmbMcode1, cmbMcode2, cmbMcode3, cmbWaitInput, cmbNext, cmbAssingNo);
        }

        private void btnNewAdd_Click(object sender, RoutedEventArgs e)
        {
            // Inserting is refused once the list, placeholder included, is above MaxRowCount.
            if (MaxRowCount < _tableList.Count)
            {
                ShowMessage("RES_ID_TABLEPROGRAM_MAX_EXCESS_MESSAGE_1");
                return;
            }

            var rowNoList = GetRowNoList();
            if (rowNoList.Count == 0) return;
            // The blank row goes in at the first selected index.
            var index = rowNoList[0];

            //行追加の場合次テーブル遷移は行数を足した値をセット
            foreach (var item in _tableList.Where(x => (x != null) && (index < x.AssingNoIndex)).ToList())
            {
                // Rows jumping to a table at or after the insert point are shifted by one. For
                // example, inserting at 3 shifts a row whose AssingNoIndex is 4 (table 3).
                item.SetNextTable(1);
            }

            AddRow(index, null);

            // Enters edit mode: the grid, table selection and paste are locked, and Undo replaces
            // Add until the row is confirmed or undone.
            SetIsEnabled(false);
            btnCopyAdd.IsEnabled = false;
            menuCopyAdd.IsEnabled = false;
            SetBtnVisibility(Collapsed, Visible);
            CreateAssinNo();
            grid.SelectedIndex = -1;
            grid.SelectedIndex = index;
        }

        private void btnUndo_Click(object sender, RoutedEventArgs e)
        {
            var index = grid.SelectedIndex;

            // Undo works on the selected row, which is the inserted one because the grid stays
            // disabled during edit mode.
            if (index < 0) return;

            //次テーブル遷移は行数を足した値を削除
            foreach (var item in _tableList.Where(x => (x != null) && (index < x.AssingNoIndex)).ToList())
            {
                // Reverses the +1 shift that btnNewAdd_Click applied before the row is removed.
                item.SetNextTable(-1);
            }

            DeleteRow(index);
            SetIsEnabled(true);

            // Paste is enabled again only if something was copied before.
            if (_copyTableList.Count > 0)
            {
                btnCopyAdd.IsEnabled = true;
                menuCopyAdd.IsEnabled = true;
            }

            SetBtnVisibility(Visible, Collapsed);
            CreateAssinNo();
            grid.SelectedIndex = -1;
            grid.SelectedIndex = index;
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // The placeholder cannot be deleted, cut or copied. GetRowNoList would resolve it to
            // an index in the list, since its DataItem is null.
            if (ExistEmptyRow())
            {
                ShowMessage("RES_ID_TABLEPROGRAM_CANNOT_DELETE_MESSAGE");
                return;
            }

            var rowNoList = GetRowNoList();
            // Jump targets are updated while the old row positions still hold.
            UpdateNextTable(rowNoList);

            // Removes from the end of the list backwards, so that for ascending indexes each
            // removal leaves the ones still to remove in place.
            for (int i = rowNoList.Count - 1; i >= 0; i--)
            {
                DeleteRow(rowNoList[i]);
            }

            var maxIndex = _tableList.Count - 1;
            // Restores the trailing placeholder if none is left, for example after deleting from a
            // full table.
            if (_tableList[maxIndex] != null) AddRow(maxIndex + 1, null);
            CreateAssinNo();
            grid.SelectedIndex = -1;
            if (0 < rowNoList.Count) grid.SelectedIndex = rowNoList[0];
        }

        private void UpdateNextTable(List<int> rowNoList)
        {
            //行Noの変更後、移動先を修正
            foreach (var item in _tableList.Where(x => (x != null) && rowNoList.Contains(x.AssingNoIndex - 1)).ToList())
            {
                // Rows whose jump target is one of the removed rows are passed to the
                // parameterless SetNextTable.
                item.SetNextTable();
            }

            //行番号の変更後、削除する行数を減算する
            foreach (var item in _tableList.Where(x => (x != null) && (0 < rowNoList.Count) && (rowNoList[0] < x.AssingNoIndex)).ToList())
            {
                // Rows jumping past the first removed index get minus the removed count. For
                // example, removing rows 2 and 3 passes -2 to every row whose AssingNoIndex
                // exceeds 2.
                item.SetNextTable(-rowNoList.Count);
            }
        }

        private void btnCut_Click(object sender, RoutedEventArgs e)
        {
            if (ExistEmptyRow())
            {
                ShowMessage("RES_ID_TABLEPROGRAM_CANNOT_CUT_MESSAGE");
                return;
            }

            var rowNoList = GetRowNoList();
            UpdateNextTable(rowNoList);
            // Copies the row references before they are removed from the list. Pasting makes deep
            // copies of them.
            CopyRow(rowNoList);

            for (int i = rowNoList.Count - 1; i >= 0; i--)
            {
                DeleteRow(rowNoList[i]);
            }

            var maxIndex = _tableList.Count - 1;
            if (_tableList[maxIndex] != null) AddRow(maxIndex + 1, null);
            btnCopyAdd.IsEnabled = true;
            menuCopyAdd.IsEnabled = true;
            CreateAssinNo();
            grid.SelectedIndex = -1;
            if (0 < rowNoList.Count) grid.SelectedIndex = rowNoList[0];
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            if (ExistEmptyRow())
            {
                ShowMessage("RES_ID_TABLEPROGRAM_CANNOT_COPY_MESSAGE");
                return;
            }

            // Only the clipboard list is replaced, and the table itself is not changed.
            CopyRow(GetRowNoList());
            btnCopyAdd.IsEnabled = true;
            menuCopyAdd.IsEnabled = true;
        }

        private void btnCopyAdd_Click(object sender, RoutedEventArgs e)
        {
            // The -1 leaves the placeholder out of the count. For example, 89 entries plus 3
            // copied rows gives 91 > 90 and is refused, while 2 copied rows gives 90 and is
            // allowed.
            if (MaxRowCount < _tableList.Count + _copyTableList.Count - 1)
            {
                ShowMessage("RES_ID_TABLEPROGRAM_MAX_EXCESS_MESSAGE_1");
                return;
            }

            var rowNoList = GetRowNoList();
            if (rowNoList.Count == 0) return;
            var index = rowNoList[0];

            for (int i = 0; i < _copyTableList.Count; i++)
            {
                // Each paste inserts fresh deep copies in clipboard order, so pasting twice never
                // puts the same object into two rows.
                AddRow(index + i, _copyTableList[i].DeepCopy());
            }

            CreateAssinNo();
            grid.SelectedIndex = -1;
            grid.SelectedIndex = index;
        }

        private void SetBtnVisibility(Visibility add, Visibility undo)
        {
            btnNewAdd.Visibility = add;
            btnUndo.Visibility = undo;
        }

        private void SetIsEnabled(bool isEnabled)
        {
            grid.IsEnabled = isEnabled;
            cmbTableNo.IsEnabled = isEnabled;
        }

        private List<int> GetRowNoList()
        {
            var rowNoList = new List<int>();
            // Maps selected grid rows to positions in _tableList. A null DataItem makes IndexOf
            // find the first null entry, so the placeholder can appear in the result.
            for (int i = 0; i < grid.Rows.Selected.Count; i++)
            {
                var item = grid.Rows.Selected[i].DataItem as TableItem;
                var index = _tableList.IndexOf(item);

                if (index > -1) rowNoList.Add(index);
            }

            return rowNoList;
        }

        private bool ExistEmptyRow()
        {
            return grid.Rows.Selected.FindIndex(x => x.DataItem == null) > -1;
        }

        private void AddRow(int index, TableItem item)
        {
            // cmbTableNo always gets the next number at the end, so its items stay 0..Count-1
            // wherever the row was inserted.
            _tableList.Insert(index, item);
            cmbTableNo.Items.Add(_tableList.Count - 1);
        }

        private void CreateAssinNo()
        {
            // Rebuilds the jump targets as a blank styled item followed by 0..Count-2. For
            // example, 4 entries including the placeholder give [blank, 0, 1, 2], so table n sits
            // at index n + 1.
            cmbAssingNo.Items.Clear();

            var item = new ComboBoxItem() { Style = panelNext.TryFindResource("cmbItemStyle") as Style };
            cmbAssingNo.Items.Add(item);

            for (int i = _tableList.Count - 1, j = 0; j < i; j++)
            {
                cmbAssingNo.Items.Add(j);
            }
        }

        private void DeleteRow(int index)
        {
            _tableList.RemoveAt(index);
            // Drops the last table number, keeping cmbTableNo's item count equal to the row count.
            cmbTableNo.Items.RemoveAt(cmbTableNo.Items.Count - 1);
        }

        private void CopyRow(List<int> rowNoList)
        {
            var editTableList = new List<TableItem>();

            foreach (var index in rowNoList)
            {
                editTableList.Add(_tableList[index]);
            }

            // Replaces the clipboard with references to the selected rows, in selection order.
            _copyTableList = editTableList;
        }

        private void Control_LostFocus(object sender, RoutedEventArgs e)
        {
            // The description text is kept while the mouse is over the description box, and
            // cleared otherwise.
            Point pt = Mouse.GetPosition(description);
            if (VisualTreeHelper.HitTest(description, pt) != null) return;
            description.Text = string.Empty;
        }

        private void ComboBox_GotFocus(object sender, RoutedEventArgs e)
        {
            var cmb = sender as ComboBox;
            if (cmb is null) return;

            SetCombDesc(cmb);
        }

        private void SetCombDesc(ComboBox cmb)
        {
            // Picks the help text for the focused combo box. For most boxes it depends on the
            // current selection index.
            var index = cmb.SelectedIndex;
            var result = string.Empty;

            if (cmb == cmbTableNo)
            {
                result = _tableSelectDescription;
            }
            else if (cmb == cmbCommand)
            {
                if (_commandDescription.ContainsKey(index)) result = _commandDescription[index];
            }
            else if (cmb == cmbOperation)
            {
                // Operation descriptions run in one sequence, so the operation counts of earlier
                // commands are added. Commands 0 and 1 share the start. For example, if
                // _cmbItemList[1].Value has 7 entries, operation 0 of command 2 reads description
                // 7.
                switch (cmbCommand.SelectedIndex)
                {
                    case 2:
                        index += _cmbItemList[1].Value.Length;
                        break;
                    case 3:
                        index += _cmbItemList[1].Value.Length;
                        index += _cmbItemList[2].Value.Length;
                        break;
                    case 4:
                        index += _cmbItemList[1].Value.Length;
                        index += _cmbItemList[2].Value.Length;
                        index += _cmbItemList[3].Value.Length;
                        break;
                    default:
                        break;
                }

                if (_operationDescription.ContainsKey(index)) result = _operationDescription[index];
            }
            else if (cmb == cmbUnit1)
            {
                // The unit name is read from the shown item when it is an XmlAttribute, and is
                // null otherwise. It is then inserted into the template.
                var unit = (cmb.SelectionBoxItem as XmlAttribute)?.Value;
                result = string.Format(_unit1Description, unit);
            }
            else if (cmb == cmbUnit2)
            {
                var unit = (cmb.SelectionBoxItem as XmlAttribute)?.Value;
                result = string.Format(_unit2Description, unit);
            }
            else if (cmb == cmbBrake)
            {
                if (_brakeDescription.ContainsKey(index)) result = _brakeDescription[index];
            }
            else if (cmb == cmbMcode)
            {
                if (_mcodeDescription.ContainsKey(index)) result = _mcodeDescription[index];
            }
            else if ((cmb == cmbMcode1) || (cmb == cmbMcode2) || (cmb == cmbMcode3))
            {
                result = _mcodeOutputDescription;
            }
            else if (cmb == cmbWaitInput)
            {
                if (_waitDescription.ContainsKey(index)) result = _waitDescription[index];
            }
            else if (cmb == cmbNext)
            {
                if (_nextDescription.ContainsKey(index)) result = _nextDescription[index];
            }
            else if (cmb == cmbAssingNo)
            {
                result = _assingNoDescription;
            }

            description.Text = result;
        }

        private void ComboBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var comboBox = sender as ComboBox;
            if (comboBox is null) return;

            // When arrow keys move past hidden items, the description is refreshed for the newly
            // selected item.
            if (KeyDownCollapsedItemSkip(comboBox, e))
            {
                SetCombDesc(comboBox);
            }
        }

        private static bool KeyDownCollapsedItemSkip(ComboBox comboBox, KeyEventArgs e)
        {
            // Only arrow keys on a focused combo box are handled. Everything else keeps its
            // default behaviour.
            if ((e.Key != Key.Up) && (e.Key != Key.Left) && (e.Key != Key.Right) && (e.Key != Key.Down)) return false;
            if (comboBox.IsFocused == false) return false;
            var count = comboBox.Items.Count;
            if (count == 0) return false;
            var index = comboBox.SelectedIndex;
            // Up and Left walk backwards to the nearest item that is not collapsed. The scan stops
            // at once on an item that is not a ComboBoxItem, such as the numeric items.
            if ((e.Key == Key.Up) || (e.Key == Key.Left))
            {
                for (index--; 0 <= index; index--)
                {
                    var item = comboBox.Items[index] as ComboBoxItem;
                    if ((item is null) || (item.Visibility != Visibility.Collapsed)) break;
                }
            }
            else if ((e.Key == Key.Right) || (e.Key == Key.Down))
            {
                for (index++; index < count; index++)
                {
                    var item = comboBox.Items[index] as ComboBoxItem;
                    if ((item is null) || (item.Visibility != Visibility.Collapsed)) break;
                }
            }
            // If no visible item exists in that direction, the selection stays put. The key is
            // marked handled either way, so the built-in navigation can never land on a hidden
            // item.
            if ((0 <= index) && (index < count)) comboBox.SelectedIndex = index;
            e.Handled = true;
            return true;
        }

        private void ComboBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var comboBox = sender as ComboBox;
            if (comboBox is null) return;

            if (MouseWheelCollapsedItemSkip(comboBox, e))
            {
                SetCombDesc(comboBox);
            }
        }

        /// <summary>
        /// Same skipping as KeyDownCollapsedItemSkip, with wheel up (positive Delta) moving
        /// backwards and wheel down moving forwards.
        /// </summary>
        private static bool MouseWheelCollapsedItemSkip(ComboBox comboBox, MouseWheelEventArgs e)
        {
            if (comboBox.IsFocused == false) return false;
            var count = comboBox.Items.Count;
            if (count == 0) return false;
            var index = comboBox.SelectedIndex;
            if (0 < e.Delta)
            {
                for (index--; 0 <= index; index--)
                {
                    var item = comboBox.Items[index] as ComboBoxItem;
                    if ((item is null) || (item.Visibility != Visibility.Collapsed)) break;
                }
            }
            else
            {
                for (index++; index < count; index++)
                {
                    var item = comboBox.Items[index] as ComboBoxItem;
                    if ((item is null) || (item.Visibility != Visibility.Collapsed)) break;
                }
            }
            if ((0 <= index) && (index < count)) comboBox.SelectedIndex = index;
            e.Handled = true;
            return true;
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            var txt = sender as TextBox;

            var result = string.Empty;

            if (txt == txtSegments)
            {
                result = _segmentsDescription;
                // Each box stores its current text so that TextBox_LostFocus can restore it after
                // a failed check.
                _preSegment = txt.Text;
            }
            else if (txt == txtSetting1)
            {
                // Recomputes value 1's range, including the bounds that depend on the segment
                // count, before showing it.
                SetValueRange(0);
                SetSegumentRange(0);

                result = GetRangeMsg(_valueRange[0].Min, _valueRange[0].Max, _valueRange[0].Special);
                _preSetting1 = txt.Text;
            }
            else if (txt == txtSetting2)
            {
                SetValueRange(1);
                result = GetRangeMsg(_valueRange[1].Min, _valueRange[1].Max, _valueRange[1].Special);
                _preSetting2 = txt.Text;
            }
            else if (txt == txtTimer)
            {
                result = _timerDescription;
                _preDwell = txt.Text;
            }

            description.Text = result;
        }

        private string GetRangeMsg(string min, string max, string special)
        {
            if (!string.IsNullOrEmpty(special))
            {
                // A special-value list takes priority over min and max. For example, "1=5|8" is
                // shown as "1～5,8".
                return special.Replace('=', '～').Replace('|', ',');
            }
            else if (min != null)
            {
                // A null minimum means no range is known, and nothing is shown.
                return min + "～" + max;
            }

            return string.Empty;
        }

        private void CheckBox_GotFocus(object sender, RoutedEventArgs e)
        {
            var ckb = sender as CheckBox;

            var result = string.Empty;

            if ((ckb == ckbSetting1) || (ckb == ckbSetting2))
            {
                //一時的に実現できないため表示しない
                result = string.Empty;
            }
            else if (ckb == ckTimer)
            {
                // The timer check box shares its help text with the timer text box.
                result = _timerDescription;
            }

            description.Text = result;
        }

        private void cmbUnit1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Recomputes value 1's range for the new unit, then applies command-specific
            // overrides, then resets the value text to the range's initial value.
            SetValueRange(0);
            SetSegumentRange(0);

            if (!_valueRange.ContainsKey(0)) return;

            if (cmbCommand.SelectedIndex == 4)
            {
                if (cmbOperation.SelectedIndex == (int)otherOperationValue.Dwell)
                {
                    // Dwell uses the dwell range from the program XML.
                    _valueRange[0] = _dwellRange;
                }
                else if (cmbOperation.SelectedIndex == (int)otherOperationValue.ChangeParam)
                {
                    txtSetting1.IsEnabled = true;
                    // Parameter change gets a range with a null ValueType, so TextBox_LostFocus
                    // only checks that the input is numeric.
                    _valueRange[0] = new ValueRange(null, null, null, "1", null);
                }
            }
            else if (cmbCommand.SelectedIndex == 1)
            {
                // For command 1, incremental operations use the increment range and other
                // operations except Con use the absolute range. Con keeps the range from
                // SetValueRange.
                if ((cmbOperation.SelectedIndex == (int)operationValue.Incre) || (cmbOperation.SelectedIndex == (int)operationValue.IncreRot))
                {
                    _valueRange[0] = _segmentIncreRange;
                }
                else if (cmbOperation.SelectedIndex != (int)operationValue.Con)
                {
                    _valueRange[0] = _segmentAbsRange;
                }
            }
            // Overwrites whatever text was there. SetSettingValue relies on this by setting the
            // unit before the text.
            txtSetting1.Text = _valueRange[0].Init;
        }

        private void cmbUnit2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetValueRange(1);

            if (!_valueRange.ContainsKey(1)) return;

            if (cmbCommand.SelectedIndex == 4)
            {
                if (cmbOperation.SelectedIndex == (int)otherOperationValue.ChangeParam)
                {
                    // Parameter change leaves value 2 open to any number, with an initial value of
                    // "1".
                    txtSetting2.Text = string.Empty;
                    txtSetting2.IsEnabled = true;
                    _valueRange[1] = new ValueRange(null, null, null, "1", null);
                }
            }

            txtSetting2.Text = _valueRange[1].Init;
        }

        /// <summary>
        /// 可変範囲
        /// </summary>
        /// <param name="key">鍵</param>
        private void SetValueRange(int key)
        {
            if (_xmlTableProgramValue == null) return;

            // Indexes are compared as text against the value-info entries, which list the
            // commands, operations and units they apply to.
            var command = cmbCommand.SelectedIndex.ToString();
            var operataion = cmbOperation.SelectedIndex.ToString();
            var setting1Unit = cmbUnit1.SelectedIndex.ToString();
            var setting2Unit = cmbUnit2.SelectedIndex.ToString();

            var values = _xmlTableProgramValue.Values.Where(x => x.CommandSelect.Contains(command) && x.OperationSelect.Contains(operataion));

            // Key 0 filters on unit 1 and key 1 on unit 2. Segment entries are excluded in both
            // cases.
            var visualLabel = (key == 0)
                ? values.Where(x => x.Unit1.Contains(setting1Unit) && !x.IsSegment).Select(x => x.ValueLabel).ToList()
                : values.Where(x => x.Unit2.Contains(setting2Unit) && !x.IsSegment).Select(x => x.ValueLabel).ToList();


            var value = XmlNcProgram?.Values.FirstOrDefault(x => (visualLabel.Count > 0) ? x.No == visualLabel[0] : false);

            // With no matching program value, the previous range stays but loses its special list.
            // The struct copy must be stored back for the change to take effect.
            if (value == null)
            {
                var range = _valueRange.ContainsKey(key) ? _valueRange[key] : new ValueRange(null, null, null, null, null);
                range.Special = string.Empty;
                _valueRange[key] = range;
                return;
            }

            _valueRange[key] = GetSettingValueRange(value);
        }

        /// <summary>
        /// 格納値の範囲
        /// </summary>
        /// <param name="setting"> 設定パラメータ</param>
        /// <returns>ValueRange</returns>
        private ValueRange GetSettingValueRange(Program_Setting setting)
        {
            var special = !string.IsNullOrEmpty(setting.InputSpecialValue) ? setting.InputSpecialValue : string.Empty;
            // Double-typed settings take the double string fields. Every other type takes the
            // integer string fields.
            if (setting.ValueType == "TYPE_DOUBLE")
            {
                var min = setting.MinValueDoubleStr;
                var max = setting.MaxValueDoubleStr;
                var init = setting.InitValueDoubleStr;
                return new ValueRange(min, max, special, init, setting.ValueType);
            }

            {
                var min = setting.MinValueIntStr;
                var max = setting.MaxValueIntStr;
                var init = setting.InitValueIntStr;
                return new ValueRange(min, max, special, init, setting.ValueType);
            }
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var txt = sender as TextBox;
            if (txt is null) return;

            var input = txt.Text;

            var preValue = string.Empty;
            ValueRange range = new ValueRange(null, null, null, null, null);

            // Picks the range and the value captured at focus for the box that lost focus. Other
            // text boxes keep an all-null range.
            if (txt == txtSegments)
            {
                var segIndex = cmbCommand.SelectedIndex;
                if (!_segmentsRange.ContainsKey(segIndex)) return;
                range = _segmentsRange[segIndex];
                preValue = _preSegment;
                // A new segment count changes the bounds for value 1, so they are recomputed here.
                SetSegumentRange(0);
            }
            else if (txt == txtSetting1)
            {
                range = _valueRange[0];
                preValue = _preSetting1;

                // A null ValueType range only requires the text to parse as a double. Otherwise
                // the previous text comes back without a message.
                if (range.ValueType == null)
                {
                    double setVal;
                    if (!double.TryParse(input, out setVal)) txt.Text = preValue;
                    return;
                }
            }
            else if (txt == txtSetting2)
            {
                range = _valueRange[1];
                preValue = _preSetting2;

                if (range.ValueType == null)
                {
                    double setVal;
                    if (!double.TryParse(input, out setVal)) txt.Text = preValue;
                    return;
                }
            }
            else if (txt == txtTimer)
            {
                // The timer is checked against the dwell range.
                range = _dwellRange;
                preValue = _preDwell;
            }

            var isInclude = CheckValue.CheckInputValue(range.ValueType, input, range.Min, range.Max, range.Special);
            if (isInclude) return;

            // A rejected input shows either the special list or min～max, then restores the text
            // from when the box got focus.
            ShowMessage(range.Min, range.Max, range.Special);
            txt.Text = preValue;
        }

        private void SetSegumentRange(int key)
        {
            int seg;

            // Only command 1 with an integer segment count has bounds that depend on segments.
            if ((cmbCommand.SelectedIndex != 1) ||
                !int.TryParse(txtSegments.Text, out seg)) return;
            var max = 0;
            var ope = cmbOperation.SelectedIndex;

            switch (ope)
            {
                case (int)operationValue.Abs:
                case (int)operationValue.Incre:
                case (int)operationValue.IncreRot:
                    var range = GetSegRange();
                    // Integer division runs before the multiplication. For example, with
                    // GetSegRange giving (100, 8) and 3 segments, 100 / 8 = 12, and 12 * 3 = 36,
                    // so the range is -36 to 36.
                    max = range.Item1 / range.Item2 * seg;
                    break;
                case (int)operationValue.AbsShort:
                case (int)operationValue.AbsCW:
                case (int)operationValue.AbsCCW:
                    // Short-path and direction-forced absolute moves are bounded by the segment
                    // count itself.
                    max = seg;
                    break;
                case (int)operationValue.Con:
                    // Con ignores the segment count and recomputes the ordinary range.
                    SetValueRange(key);
                    return;
                case -1:
                    return;
            }

            // Reads _valueRange[key], so SetValueRange must already have filled that key. The
            // struct copy is written back with symmetric bounds.
            var ranges = _valueRange[key];
            ranges.Min = (-max).ToString();
            ranges.Max = max.ToString();
            _valueRange[key] = ranges;
        }

        private (int, int) GetSegRange()
        {
            // The two entries come in the program XML's order, not in the order of _labels. With
            // fewer than two, (0, 1) is returned, which makes the maximum 0.
            var list = XmlNcProgram?.Values.Where(x => _labels.Contains(x.No)).ToList();
            return ((list == null) || (list.Count < 2)) ? (0, 1) : (list[0].MaxValueInt, list[1].MaxValueInt);
        }

        private void ShowMessage(string msg)
        {
            // The argument is a resource key, translated before it is shown.
            MessageBox.Show(_resource.getLanguage(msg), AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        private void ShowMessage(string min, string max, string special)
        {
            string msg;
            // A special list is shown reformatted as in GetRangeMsg. Otherwise the min/max
            // template is used.
            if (!string.IsNullOrEmpty(special))
            {
                var sp = special.Replace('=', '～');
                sp = sp.Replace('|', ',');
                msg = string.Format(_resource.getLanguage("RES_ID_MESS_RANGE_ERROR_1"), sp);
            }
            else
            {
                msg = string.Format(_resource.getLanguage("RES_ID_MESS_RANGE_ERROR_2"), min, max);
            }

            MessageBox.Show(msg, AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
        }

        private void MenuItem_Click_1(object sender, RoutedEventArgs e)
        {
        }
    }
}
