/*
 * Hosts an editable grid of motion points: row 0 holds shared default command and units, and rows
 * 1 to 64 each hold a command, two values and two units, all stored in the grid as localized text.
 * The constructor builds code-to-label dictionaries, then per-row definitions, then fills the
 * grid, and that order matters because grid filling reads the definitions. Grid edit events
 * snapshot a cell and its row before an edit, update dependent cells after it, check numeric
 * values against range strings chosen by command, unit and driver type, and keep one step of undo
 * and redo. Public methods convert between grid text and integer codes for loading and saving,
 * validate values passed in from outside, and report change flags.
 */
namespace PointTableControl
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using ResourceManager;

    /// <summary>
    /// PointTableControl.xaml の相互作用ロジック
    /// </summary>
    public partial class PointTableControl : UserControl
    {
        /// <summary>
        /// Source of every localized label, description and message. It must be assigned before any
        /// dictionary is built, which the constructor does first.
        /// </summary>
        private global::ResourceManager.ResourceManager _resource = null;
        /// <summary>
        /// Its DriverType alone decides which pulse and rpm bounds GetPulseRange and GetRpmRange
        /// return.
        /// </summary>
        private DriverInfo _driverInfo = null;
        /// <summary>
        /// Grid index of the shared-defaults row. It is the frozen top row, its value cells cannot
        /// be edited, and undo, copy and paste all skip it.
        /// </summary>
        private readonly int _commonRow = 0;
        /// <summary>
        /// One definition per grid row: index 0 for the common row, 1 to MaxRowNo for data rows.
        /// Each holds that row's combo dictionaries and initial values.
        /// </summary>
        private List<PointTableItemDef> _pointTableItemDefs = null;
        /// <summary>
        /// Cell of the latest snapshot or committed edit. Undo, redo and the range-error restore
        /// all write back to this cell or its row.
        /// </summary>
        private int _hisRow = 0;
        private int _hisCol = 0;
        /// <summary>
        /// Common-row dictionaries are keyed from 1 and have no Common entry, so FoundKey on them
        /// returns 0 for any unlisted text, including the Common label, and 0 then reads as
        /// unit1Value.Common.
        /// </summary>
        private Dictionary<int, string> _cCommandDictionary = null;
        private Dictionary<int, string> _cUnit1Dictionary = null;
        private Dictionary<int, string> _cUnit2Dictionary = null;
        /// <summary>
        /// Data-row dictionaries are keyed from 0, with key 0 as the Common label. Their keys equal
        /// the numbers in commandValue, unit1Value and unit2Value.
        /// </summary>
        private Dictionary<int, string> _commandDictionary = null;
        private Dictionary<int, string> _unit1Dictionary = null;
        private Dictionary<int, string> _unit2Dictionary = null;
        /// <summary>
        /// Help texts shown in the description box, keyed the same way as the data-row
        /// dictionaries.
        /// </summary>
        private Dictionary<int, string> _commandDescription = null;
        private Dictionary<int, string> _unit1Description = null;
        private Dictionary<int, string> _unit2Description = null;
        /// <summary>
        /// Cell value captured before an edit. Edit-end handling compares it with the new text to
        /// skip unchanged combo picks, and writes it back when a value fails its range check.
        /// </summary>
        private object _beforeValue
        {
            get;
            set;
        }

        /// <summary>
        /// Value of the cell after the last committed edit. A rejected value resets it to the
        /// before-value.
        /// </summary>
        private object _lastValue
        {
            get;
            set;
        }

        /// <summary>
        /// Set by every edit, clear, reset and load. ResetIsChange leaves it set.
        /// </summary>
        private bool _isChange
        {
            get;
            set;
        }

        /// <summary>
        /// Set by edits and clears. It is cleared by ResetIsChange and by SetPointTableData when
        /// readFile is true.
        /// </summary>
        private bool _isSaveFlg
        {
            get;
            set;
        }

#region 定数
        /// <summary>
        /// Number of data rows. Because the common row sits at index 0, this is also the grid index
        /// of the last data row, so loops from 0 to MaxRowNo inclusive visit all 65 rows.
        /// </summary>
        public static readonly int MaxRowNo = 64;

        /// <summary>
        /// Replaced in the constructor with the localized application name and used as the message
        /// box title.
        /// </summary>
        private readonly string AppName = "";
        private readonly SolidColorBrush _color = new SolidColorBrush(Colors.LightGoldenrodYellow);
        /// <summary>
        /// Whole-row text snapshots of the edited row: the before-copy is written back by undo and
        /// the after-copy by redo. Only the most recent edit is kept.
        /// </summary>
        private PointTableItem _beforeRowValue = new PointTableItem();
        private PointTableItem _lastRowValue = new PointTableItem();
        /// <summary>
        /// Grammar of range strings: alternatives separated by '|', each either an exact literal or
        /// "min=max". For display, '=' becomes RangeString and '|' becomes ','.
        /// </summary>
        private readonly char SplitValue = '|';
        private readonly char SplitReplaceValue = ',';
        private readonly string RangeSplitValue = "=";
        /// <summary>
        /// Default that the constructor overwrites with localized text.
        /// </summary>
        private readonly string RangeString = "to";
        private readonly string TopLeftCell = "No.";
        /// <summary>
        /// Pulse and rpm bounds for each driver family. GetPulseRange and GetRpmRange pick one
        /// pair.
        /// </summary>
        private readonly string _pulseRangeAXD_AX4R = "-540672=540672";
        private readonly string _rpmRangeAXD_AX4R = "0.01=300.00";
        private readonly string _pulseRangeAXD_AX4R_E = "-2097152=2097152";
        private readonly string _rpmRangeAXD_AX4R_E = "0.01=140.00";
        private readonly string _pulseRangeXS = "-4194304=4194304";
        private readonly string _rpmRangeXS = "0.11=240.00";
        private readonly string _pulseRangeNotXS = "-540672=540672";
        private readonly string _rpmRangeNotXS = "0.11=300.00";
        /// <summary>
        /// The three decimals on the bounds allow inputs with up to three decimal places, because
        /// InputCheck takes the allowed decimal count from the bounds.
        /// </summary>
        private readonly string _degRange = "-360.000=360.000";
        /// <summary>
        /// Integer bounds, so any input containing a decimal point is rejected.
        /// </summary>
        private readonly string _segmentRange = "1=255";
        /// <summary>
        /// Accepts exactly "0", or a whole number from 50 to 200. For example, "49" and "50.5" both
        /// fail.
        /// </summary>
        private readonly string _gainRange = "0|50=200";
        /// <summary>
        /// Bounds have two decimals, so "0.015" is rejected even though it is numerically in range.
        /// </summary>
        private readonly string _secRange = "0.01=100.00";
        /// <summary>
        /// Value put into Value1 whenever a segment command or segment unit applies. It lies at the
        /// low end of _segmentRange.
        /// </summary>
        private readonly int _unitDivisionNumber = 1;
        /// <summary>
        /// Numbers equal the keys of _commandDictionary and _commandDescription. The code treats
        /// Home through ReleaseBreak as one contiguous span, so reordering members changes which
        /// commands lose their values and units.
        /// </summary>
        public enum commandValue
        {
            Common = 0,
            Absolute = 1,
            AbsoluteSR = 2,
            AbsoluteCW = 3,
            AbsoluteCCW = 4,
            Incremental = 5,
            IncrementalRotaion = 6,
            Home = 7,
            Segments = 8,
            Gain = 9,
            ActivateBreak = 10,
            ReleaseBreak = 11,
        }

        /// <summary>
        /// Column positions used to index grid cells.
        /// </summary>
        private enum gridIndex
        {
            CommandSelect = 0,
            Value1 = 1,
            Unit1 = 2,
            Value2 = 3,
            Unit2 = 4
        }

        /// <summary>
        /// Numbers equal the keys of _unit1Dictionary and _unit1Description, and match the 1-based
        /// common-row dictionary for Deg, Pulse and Segment.
        /// </summary>
        public enum unit1Value
        {
            Common = 0,
            Deg = 1,
            Pulse = 2,
            Segment = 3
        }

        /// <summary>
        /// Numbers equal the keys of _unit2Dictionary and _unit2Description, and match the
        /// common-row dictionary for Rpm and Sec.
        /// </summary>
        private enum unit2Value
        {
            Common = 0,
            Rpm = 1,
            Sec = 2
        }
#endregion

        /// <summary>
        /// Row snapshots filled by copy and written back by paste. They hold display text, not
        /// codes.
        /// </summary>
        private List<PointTableItem> _copyData = new List<PointTableItem>();

        /// <summary>
        /// Loads the XAML layout. It is reachable only through the public constructor's chaining.
        /// </summary>
        private PointTableControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Sets localized captions, then runs DefaultButtonSetting, MakeDefinition and
        /// InitSetGridData in that order. Grid filling indexes _pointTableItemDefs, so it cannot
        /// run before MakeDefinition.
        /// </summary>
        public PointTableControl(global::ResourceManager.ResourceManager resource, DriverInfo driverInfo)
            : this()
        {
            this._resource = resource;
            _driverInfo = driverInfo;

            // Readonly fields can be assigned here because this is a constructor.
            AppName = _resource.getLanguage("RES_ID_APPNAME");
            RangeString = _resource.getLanguage("RES_ID_RANGE_STRING");

            headerCommandSelect.Header = _resource.getLanguage("RES_ID_POINT_HEADER_COMMAND_SELECT");
            headerValue1.Header = _resource.getLanguage("RES_ID_POINT_HEADER_VALUE1");
            headerUnit1.Header = _resource.getLanguage("RES_ID_POINT_HEADER_UNIT");
            headerValue2.Header = _resource.getLanguage("RES_ID_POINT_HEADER_VALUE2");
            headerUnit2.Header = _resource.getLanguage("RES_ID_POINT_HEADER_UNIT");
            grid.TopLeftCells[0, 0] = TopLeftCell;

            DefaultButtonSetting();
            MakeDefinition();
            InitSetGridData();
        }

        /// <summary>
        /// XS is tested first, then AXD without EXP, then AXD with EXP. Any other driver type gets
        /// the default pair.
        /// </summary>
        private string GetRpmRange()
        {

            string value = "";
            if (_driverInfo.DriverType == global::ResourceManager.ResourceManager.XS_TYPE)
            {
                value= _rpmRangeXS;
            }
            else if (DriverTypeManager.IsAXD_NOT_EXP_Driver(_driverInfo.DriverType))
            {
                value = _rpmRangeAXD_AX4R;
            }
            else if (DriverTypeManager.IsAXD_EXP_Driver(_driverInfo.DriverType))
            {
                value = _rpmRangeAXD_AX4R_E;
            }
            else
            {
                value = _rpmRangeNotXS;
            }
            return value;
        }

        /// <summary>
        /// Uses the same driver-type order as GetRpmRange, so each driver type gets matching pulse
        /// and rpm ranges.
        /// </summary>
        private string GetPulseRange()
        {
            string value = "";
            if (_driverInfo.DriverType == global::ResourceManager.ResourceManager.XS_TYPE)
            {
                value = _pulseRangeXS;
            }
            else if (DriverTypeManager.IsAXD_NOT_EXP_Driver(_driverInfo.DriverType))
            {
                value = _pulseRangeAXD_AX4R;
            }
            else if (DriverTypeManager.IsAXD_EXP_Driver(_driverInfo.DriverType))
            {
                value = _pulseRangeAXD_AX4R_E;
            }
            else
            {
                value = _pulseRangeNotXS;
            }
            return value;
        }

        /// <summary>
        /// Undo, redo, copy and paste start disabled. Edits, selection and copy enable them later.
        /// </summary>
        private void DefaultButtonSetting()
        {
            undo.IsEnabled = false;
            redo.IsEnabled = false;
            copyRow.IsEnabled = false;
            pasteRow.IsEnabled = false;
        }

        /// <summary>
        /// Builds the dictionaries, then 65 definitions. The common row uses the 1-based
        /// dictionaries with Absolute, Deg and Rpm as defaults. Every data row shares the same
        /// 0-based dictionary instances, with Common for all three combos, Value1 0 and Value2 2.
        /// Calling it again replaces all dictionaries and the list.
        /// </summary>
        private void MakeDefinition()
        {
            MakeCommonRowDictionary();
            MakeRowDictionary();
            MakeDescription();

            _pointTableItemDefs = new List<PointTableItemDef>();

            // The common definition never sets Value1Init or Value2Init, because the common row's
            // value cells are never edited.
            PointTableItemDef itemDef = new PointTableItemDef();
            itemDef.CmbCommandDictionary = _cCommandDictionary;
            itemDef.CmbUnit1Dictionary = _cUnit1Dictionary;
            itemDef.CmbUnit2Dictionary = _cUnit2Dictionary;
            itemDef.CommandInit = (int)commandValue.Absolute;
            itemDef.Unit1Init = (int)unit1Value.Deg;
            itemDef.Unit2Init = (int)unit2Value.Rpm;
            _pointTableItemDefs.Add(itemDef);

            for (int i = 0; i < MaxRowNo; i++)
            {
                itemDef = new PointTableItemDef();
                itemDef.CmbCommandDictionary = _commandDictionary;
                itemDef.CmbUnit1Dictionary = _unit1Dictionary;
                itemDef.CmbUnit2Dictionary = _unit2Dictionary;
                itemDef.CommandInit = (int)commandValue.Common;
                itemDef.Unit1Init = (int)unit1Value.Common;
                itemDef.Unit2Init = (int)unit2Value.Common;
                itemDef.Value1Init = 0;
                itemDef.Value2Init = 2;
                _pointTableItemDefs.Add(itemDef);
            }
        }

        /// <summary>
        /// Adds the common row, then MaxRowNo data rows, writing each row's initial labels and
        /// values from its definition.
        /// </summary>
        private void InitSetGridData()
        {
            //common row
            grid.Rows.Add(new C1.WPF.FlexGrid.Row());
            // The header reads as the Common label, and the common row's value cells are left
            // unset.
            grid.RowHeaders[_commonRow, (int)gridIndex.CommandSelect] = _resource.getLanguage("RES_ID_POINT_COMMON");
            grid[_commonRow, (int)gridIndex.CommandSelect] = _pointTableItemDefs[_commonRow].CmbCommandDictionary[_pointTableItemDefs[_commonRow].CommandInit];
            grid[_commonRow, (int)gridIndex.Unit1] = _pointTableItemDefs[_commonRow].CmbUnit1Dictionary[_pointTableItemDefs[_commonRow].Unit1Init];
            grid[_commonRow, (int)gridIndex.Unit2] = _pointTableItemDefs[_commonRow].CmbUnit2Dictionary[_pointTableItemDefs[_commonRow].Unit2Init];
            // Rows start read-only. grid_SelectionChanged unlocks only the selected row.
            grid.Rows[_commonRow].IsReadOnly = true;

            // Sizes the header column to the widest header, the localized common label included,
            // and uses that width as the minimum.
            double width = grid.RowHeaders.AutoSizeColumn(0, 5, true);
            grid.RowHeaders.Columns[0].Width = new System.Windows.GridLength(width);
            grid.RowHeaders.Columns[0].MinWidth = width;

            // Keeps the common row visible while data rows scroll.
            grid.Rows.Frozen = 1;

            //data row
            int rowStart = grid.Rows.Count;
            for (int i = 0; i < MaxRowNo; i++)
            {
                grid.Rows.Add(new C1.WPF.FlexGrid.Row());
                int row = i + rowStart;
                // Headers are numbered from 0, so grid row 1 shows "0" and grid row 64 shows "63".
                grid.RowHeaders[row, (int)gridIndex.CommandSelect] = i.ToString();
                grid.Rows[row].IsReadOnly = true;
                grid[row, (int)gridIndex.CommandSelect] = _pointTableItemDefs[row].CmbCommandDictionary[_pointTableItemDefs[row].CommandInit];
                grid[row, (int)gridIndex.Unit1] = _pointTableItemDefs[row].CmbUnit1Dictionary[_pointTableItemDefs[row].Unit1Init];
                grid[row, (int)gridIndex.Unit2] = _pointTableItemDefs[row].CmbUnit2Dictionary[_pointTableItemDefs[row].Unit2Init];
                grid[row, (int)gridIndex.Value1] = _pointTableItemDefs[row].Value1Init;
                grid[row, (int)gridIndex.Value2] = _pointTableItemDefs[row].Value2Init;
            }

            //set default grid
            grid.Select(0, 0, true);
        }

        /// <summary>
        /// Keys start at 1 so that Absolute lands on 1, the same number as commandValue.Absolute,
        /// and Deg and Rpm likewise match their enum values.
        /// </summary>
        private void MakeCommonRowDictionary()
        {
            //command cmb data
            _cCommandDictionary = new Dictionary<int, string>();
            string[] commonCommandArray = new string[] {
                _resource.getLanguage("RES_ID_ABSOLUTE"),
                _resource.getLanguage("RES_ID_ABSOLUTE_SR"),
                _resource.getLanguage("RES_ID_ABSOLUTE_CW"),
                _resource.getLanguage("RES_ID_ABSOLUTE_CCW"),
                _resource.getLanguage("RES_ID_INCREMENTAL"),
                _resource.getLanguage("RES_ID_INCREMENTAL_ROTAION")
            };

            for (int i = 0; i < commonCommandArray.Length; i++)
            {
                int key = i + 1;
                _cCommandDictionary[key] = commonCommandArray[i];
            }

            //unit1 cmb data
            _cUnit1Dictionary = new Dictionary<int, string>();
            string[] unit1Array = new string[] {
                _resource.getLanguage("RES_ID_DISP_UNIT_DEG"),
                _resource.getLanguage("RES_ID_DISP_UNIT_PLS"),
                _resource.getLanguage("RES_ID_DISP_UNIT_SEGMENTS")
            };

            for (int i = 0; i < unit1Array.Length; i++)
            {
                int key = i + 1;
                _cUnit1Dictionary[key] = unit1Array[i];
            }

            //unit2 cmb data
            _cUnit2Dictionary = new Dictionary<int, string>();
            string[] unit2Array = new string[] {
                _resource.getLanguage("RES_ID_DISP_UNIT_RPM"),
                _resource.getLanguage("RES_ID_DISP_UNIT_SEC")
            };

            for (int i = 0; i < unit2Array.Length; i++)
            {
                int key = i + 1;
                _cUnit2Dictionary[key] = unit2Array[i];
            }
        }

        /// <summary>
        /// Keys start at 0 with the Common label first, so each key equals the matching enum value.
        /// For example, key 7 is the Home label and key 9 the Gain label.
        /// </summary>
        private void MakeRowDictionary()
        {
            //command cmb data
            _commandDictionary = new Dictionary<int, string>();
            string[] commandArray = new string[] {
                _resource.getLanguage("RES_ID_POINT_COMMON"),
                _resource.getLanguage("RES_ID_ABSOLUTE"),
                _resource.getLanguage("RES_ID_ABSOLUTE_SR"),
                _resource.getLanguage("RES_ID_ABSOLUTE_CW"),
                _resource.getLanguage("RES_ID_ABSOLUTE_CCW"),
                _resource.getLanguage("RES_ID_INCREMENTAL"),
                _resource.getLanguage("RES_ID_INCREMENTAL_ROTAION"),
                _resource.getLanguage("RES_ID_POINT_HOME"),
                _resource.getLanguage("RES_ID_SEGMENTS"),
                _resource.getLanguage("RES_ID_GAIN"),
                _resource.getLanguage("RES_ID_ACTIVATE_BREAK"),
                _resource.getLanguage("RES_ID_RELEASE_BREAK")
            };

            for (int i = 0; i < commandArray.Length; i++)
            {
                _commandDictionary[i] = commandArray[i];
            }

            //unit1 cmb data
            _unit1Dictionary = new Dictionary<int, string>();
            string[] unit1Array = new string[] {
                _resource.getLanguage("RES_ID_POINT_COMMON"),
                _resource.getLanguage("RES_ID_DISP_UNIT_DEG"),
                _resource.getLanguage("RES_ID_DISP_UNIT_PLS"),
                _resource.getLanguage("RES_ID_DISP_UNIT_SEGMENTS")
            };

            for (int i = 0; i < unit1Array.Length; i++)
            {
                _unit1Dictionary[i] = unit1Array[i];
            }

            //unit2 cmb data
            _unit2Dictionary = new Dictionary<int, string>();
            string[] unit2Array = new string[] {
                _resource.getLanguage("RES_ID_POINT_COMMON"),
                _resource.getLanguage("RES_ID_DISP_UNIT_RPM"),
                _resource.getLanguage("RES_ID_DISP_UNIT_SEC")
            };

            for (int i = 0; i < unit2Array.Length; i++)
            {
                _unit2Dictionary[i] = unit2Array[i];
            }
        }

        /// <summary>
        /// Key 0 of each map holds the common description, so unmatched text, which FoundKey maps
        /// to 0, also shows that text.
        /// </summary>
        private void MakeDescription()
        {
            //command description
            _commandDescription = new Dictionary<int, string>();
            string[] commandLabels = new string[] {
                _resource.getLanguage("RES_ID_POINT_COMMON_DESCRIPTION"),
                _resource.getLanguage("RES_ID_ABSOLUTE_POINT_DESCRIPTION"),
                _resource.getLanguage("RES_ID_ABSOLUTE_SR_POINT_DESCRIPTION"),
                _resource.getLanguage("RES_ID_ABSOLUTE_CW_POINT_DESCRIPTION"),
                _resource.getLanguage("RES_ID_ABSOLUTE_CCW_POINT_DESCRIPTION"),
                _resource.getLanguage("RES_ID_INCREMENTAL_POINT_DESCRIPTION"),
                _resource.getLanguage("RES_ID_INCREMENTAL_ROTAION_POINT_DESCRIPTION"),
                _resource.getLanguage("RES_ID_HOME_POINT_DESCRIPTION"),
                _resource.getLanguage("RES_ID_SEGMENTS_POINT_DESCRIPTION"),
                _resource.getLanguage("RES_ID_GAIN_POINT_DESCRIPTION"),
                _resource.getLanguage("RES_ID_ACTIVATE_BREAK_POINT_DESCRIPTION"),
                _resource.getLanguage("RES_ID_RELEASE_BREAK_POINT_DESCRIPTION")
            };

            for (int i = 0; i < commandLabels.Length; i++)
            {
                _commandDescription[i] = commandLabels[i];
            }

            //unit1 description
            _unit1Description = new Dictionary<int, string>();
            string[] unit1Texts = new string[] {
                _resource.getLanguage("RES_ID_POINT_UINIT_COMMON_DESCRIPTION"),
                _resource.getLanguage("RES_ID_POINT_UINIT1_DEG_DESCRIPTION"),
                _resource.getLanguage("RES_ID_POINT_UINIT1_PULSE_DESCRIPTION"),
                _resource.getLanguage("RES_ID_POINT_UINIT1_SEGMENT_DESCRIPTION")
            };

            for (int i = 0; i < unit1Texts.Length; i++)
            {
                _unit1Description[i] = unit1Texts[i];
            }

            //unit2 description
            _unit2Description = new Dictionary<int, string>();
            string[] unit2Texts = new string[] {
                _resource.getLanguage("RES_ID_POINT_UINIT_COMMON_DESCRIPTION"),
                _resource.getLanguage("RES_ID_POINT_UINIT2_RPM_DESCRIPTION"),
                _resource.getLanguage("RES_ID_POINT_UINIT2_SEC_DESCRIPTION")
            };

            for (int i = 0; i < unit2Texts.Length; i++)
            {
                _unit2Description[i] = unit2Texts[i];
            }
        }

        /// <summary>
        /// Runs after a cell edit is committed. On the common row, a unit change is pushed to rows
        /// that follow the common unit. On data rows, a command or unit change resets dependent
        /// cells, and value edits are range-checked. Only accepted edits reach CellEditEnd and
        /// update undo state.
        /// </summary>
        private void grid_CellEditEnded(object sender, C1.WPF.FlexGrid.CellEditEventArgs e)
        {
            if ( !grid.Selection.IsValid )
            {
                return;
            }

            // Uses the current selection rather than the event's cell, because the selection still
            // points at the edited cell.
            int row = grid.Selection.Row;
            int col = grid.Selection.Column;
            string value = Convert.ToString(grid[row, col]);

            if (row == _commonRow)
            {
                // Should not occur, because grid_BeginningEdit cancels these edits. This guard
                // returns without recording history.
                if ( (col == (int)gridIndex.Value1) || (col == (int)gridIndex.Value2) )
                {
                    return;
                }
                else if(col == (int)gridIndex.Unit1)
                {
                    // A combo pick equal to the snapshot from grid_BeginningEdit is ignored, so no
                    // propagation or history happens.
                    if ( (string)_beforeValue == value )
                    {
                        return;
                    }
                    ChangeCommonUnit1();
                }
                else if(col == (int)gridIndex.Unit2)
                {
                    if ( (string)_beforeValue == value )
                    {
                        return;
                    }
                    ChangeCommonUnit2();
                }

                // Also reached for the common command column, which has no unchanged check.
                CellEditEnd(row, col);
            }
            else
            {
                if (col == (int)gridIndex.CommandSelect)
                {
                    if ( (string)_beforeValue == value )
                    {
                        return;
                    }

                    // A new command resets both units to the row's initial label (Common), so
                    // units picked for the old command do not carry over.
                    string initUnit1 = _pointTableItemDefs[row].CmbUnit1Dictionary[_pointTableItemDefs[row].Unit1Init];
                    if (grid[row, (int)gridIndex.Unit1].ToString() != initUnit1)
                    {
                        grid[row, (int)gridIndex.Unit1] = initUnit1;
                    }

                    string initUnit2 = _pointTableItemDefs[row].CmbUnit2Dictionary[_pointTableItemDefs[row].Unit2Init];
                    if (grid[row, (int)gridIndex.Unit2].ToString() != initUnit2)
                    {
                        grid[row, (int)gridIndex.Unit2] = initUnit2;
                    }
                    string command = grid[row, (int)gridIndex.CommandSelect].ToString();
                    int index = FoundKey(command, _commandDictionary);
                    // These commands take no Value1, so it is blanked. Segments gets
                    // _unitDivisionNumber, and every other command gets a unit-dependent default
                    // through ResetValue1.
                    if ((index == (int)commandValue.Home) || (index == (int)commandValue.ActivateBreak) || (index == (int)commandValue.ReleaseBreak))
                    {
                        grid[row, (int)gridIndex.Value1] = "";
                    }
                    else if( index == (int)commandValue.Segments)
                    {
                        grid[row, (int)gridIndex.Value1] = _unitDivisionNumber;
                    }
                    else
                    {
                        ResetValue1( row );
                    }

                    // The span Home to ReleaseBreak also covers Segments and Gain. Those rows keep
                    // the Value1 set above but lose Value2 and both units.
                    if ((commandValue.Home <= (commandValue)index) && ((commandValue)index <= commandValue.ReleaseBreak))
                    {
                        grid[row, (int)gridIndex.Value2] = "";
                        grid[row, (int)gridIndex.Unit1] = "";
                        grid[row, (int)gridIndex.Unit2] = "";
                    }
                    else
                    {
                        // Motion commands get Value2 back to the row's initial value, so a value
                        // left from a timing-less command is not reused.
                        grid[row, (int)gridIndex.Value2] = _pointTableItemDefs[row].Value2Init;
                    }

                }

                // Changing Unit1 resets Value1, because the old number may be outside the new
                // unit's range. For example, 500 is valid as pulses but not as degrees.
                if (col == (int)gridIndex.Unit1)
                {
                    if ((string)_beforeValue == value)
                    {
                        return;
                    }

                    ResetValue1( row );
                }

                if (col == (int)gridIndex.Unit2)
                {
                    if ( (string)_beforeValue == value )
                    {
                        return;
                    }

                    // Changing Unit2 resets Value2 to the row's initial value for the same reason.
                    grid[row, (int)gridIndex.Value2] = _pointTableItemDefs[row].Value2Init;
                }

                if ((col == (int)gridIndex.Value1) || (col == (int)gridIndex.Value2))
                {
                    // Range depends on command, unit and, for Common units, the common row's unit,
                    // so it is recomputed on every edit.
                    string range = GetRange(row, col);
                    if (InputCheck(value, range))
                    {
                        CellEditEnd(row, col);
                    }
                    else
                    {
                        // Without a host window, the method returns before the message and the
                        // restore, so the entered value stays in the cell.
                        Window instance = Window.GetWindow(this);
                        if (instance == null)
                        {
                            return;
                        }
                        // For "0|50=200", the message shows "0,50", then the localized range text,
                        // then "200".
                        string rangeValue = range.Replace(RangeSplitValue, RangeString);
                        rangeValue = rangeValue.Replace(SplitValue, SplitReplaceValue);
                        MessageBox.Show(instance, String.Format(_resource.getLanguage("RES_ID_MESS_RANGE_ERROR_1"),rangeValue) , AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
                        // Puts the pre-edit value back into the snapshotted cell and disables both
                        // history buttons. Undo snapshots may no longer match, because the
                        // rejected edit never reached CellEditEnd.
                        grid.Select(_hisRow, _hisCol);
                        grid[_hisRow, _hisCol] = _beforeValue;
                        undo.IsEnabled = false;
                        redo.IsEnabled = false;
                        _lastValue = _beforeValue;
                    }
                }
                else
                {
                    // Command and unit edits on data rows are recorded without a range check.
                    CellEditEnd(row, col);
                }
            }
        }

        /// <summary>
        /// FoundKey on the 1-based common dictionary returns 0 for the Common label. In that case
        /// the default follows the common row's unit: if the common row uses Segment, Value1
        /// becomes 1. Otherwise the row's own unit decides.
        /// </summary>
        private void ResetValue1( int row )
        {
            string unit1value = grid[row, (int)gridIndex.Unit1].ToString();
            if ( FoundKey( unit1value, _cUnit1Dictionary ) == (int)unit1Value.Common )
            {
                grid[row, (int)gridIndex.Value1] = GetValue1Init(_commonRow);
            }
            else
            {
                grid[row, (int)gridIndex.Value1] = GetValue1Init(row);
            }
        }

        /// <summary>
        /// comandUnitが変更になった時に、comand行のもろもろを変える関数。
        /// </summary>
        private void ChangeCommonUnit1()
        {
            // Computed once from the common row's new unit and then applied to each data row still
            // on Common.
            int value1init = GetValue1Init(_commonRow);

            for( int i = _commonRow + 1; i < grid.Rows.Count; i++ )
            {
                string command = grid[i, (int)gridIndex.CommandSelect].ToString();
                int index = FoundKey(command, _commandDictionary);
                
                // Home through ReleaseBreak rows have blank unit cells and no unit-driven values,
                // so they are left alone.
                if ((int)commandValue.Home <= index && index <= (int)commandValue.ReleaseBreak)
                {
                    continue;
                }

                string unit1 = grid[i, (int)gridIndex.Unit1].ToString();
                // Rows with an explicit unit keep their value. Only rows that follow the common
                // unit are reset.
                if ( unit1 == _unit1Dictionary[(int)unit1Value.Common])
                {
                    grid[i, (int)gridIndex.Value1] = value1init;
                }
            }
        }

        /// <summary>
        /// Reads the row's Unit1 text against the common dictionary: Segment gives
        /// _unitDivisionNumber, and any other or unmatched text gives the definition's Value1Init.
        /// </summary>
        private int GetValue1Init(int row)
        {
            string unit1 = Convert.ToString(grid[row, (int)gridIndex.Unit1]);
            int value1init = _pointTableItemDefs[row].Value1Init;
            if (FoundKey(unit1, _cUnit1Dictionary) == (int)unit1Value.Segment)
            {
                value1init = _unitDivisionNumber;
            }
            return value1init;
        }

        /// <summary>
        /// Resets Value2 to each row's initial value for rows whose Unit2 is Common, skipping Home
        /// through ReleaseBreak.
        /// </summary>
        private void ChangeCommonUnit2()
        {
            for (int i = _commonRow + 1; i < grid.Rows.Count; i++)
            {

                string command = grid[i, (int)gridIndex.CommandSelect].ToString();
                int index = FoundKey(command, _commandDictionary);

                if ((int)commandValue.Home <= index && index <= (int)commandValue.ReleaseBreak)
                {
                    continue;
                }

                string unit2 = grid[i, (int)gridIndex.Unit2].ToString();
                if (unit2 == _unit2Dictionary[(int)unit2Value.Common])
                {
                    grid[i, (int)gridIndex.Value2] = _pointTableItemDefs[i].Value2Init;
                }
            }
        }

        /// <summary>
        /// Returns true on the first matching alternative and false if none match. A null range
        /// accepts anything. An empty range yields one empty alternative with no '=', so only empty
        /// input passes.
        /// </summary>
        private bool InputCheck(string input, string range)
        {
            if (range == null)
            {
                return true;
            }
            string[] ranges = range.Split(SplitValue);
            foreach (string str in ranges)
            {
                int index = str.IndexOf(RangeSplitValue);
                if (index < 0)
                {
                    if (str == input)
                    {
                        return true;
                    }
                    continue;
                }
                // Text before the first '=' is the minimum and text after it the maximum. Leading
                // minus signs stay with their number, for example "-360.000" and "360.000".
                String minString = str.Substring(0, index);
                String maxString = str.Substring(index + 1);

                int minDecimalPlaces = GetDecimalPlaces(minString);
                int maxDecimalPlaces = GetDecimalPlaces(maxString);
                // The allowed decimal count is the larger of the two bounds' counts. For
                // "0.11=300.00" it is 2, so "1.5" passes, "1.555" fails, and "0.1" fails because
                // 0.1 is below 0.11.
                int decimalPlaces = minDecimalPlaces;
                if (minDecimalPlaces < maxDecimalPlaces) decimalPlaces = maxDecimalPlaces;
                int inputDecimalPlaces = GetDecimalPlaces(input);

                double min, max;
                if (double.TryParse(minString, out min) && double.TryParse(maxString, out max))
                {
                    double value;
                    if (double.TryParse(input, out value))
                    {
                        //small number
                        if (min <= value && value <= max && inputDecimalPlaces <= decimalPlaces)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        //huge number
                        int intValue;
                        // If the input does not parse as a double, an int parse is tried against
                        // the same bounds.
                        if (int.TryParse(input, out intValue)
                            && (min <= intValue) && (intValue <= max) && (inputDecimalPlaces <= decimalPlaces))
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    // Used when a bound does not parse as a double. Then all three strings must
                    // parse as int.
                    int intValue, minIntValue, maxIntValue;
                    if (int.TryParse(input, out intValue) && int.TryParse(minString, out minIntValue) && int.TryParse(maxString, out maxIntValue))
                    {
                        if ((minIntValue <= intValue) && (intValue <= maxIntValue) && (inputDecimalPlaces <= decimalPlaces))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// 少数部分最大桁数を返却する
        /// </summary>
        /// <param name="target">対象</param>
        /// <returns>少数部分最大桁数</returns>
        public static int GetDecimalPlaces(String target)
        {
            if (target == null)
            {
                return 0;
            }
            int sPoint = target.IndexOf('.');
            if (sPoint < 0)
            {
                return 0;
            }
            return target.Substring(sPoint + 1).Length;
        }

        /// <summary>
        /// The common row and commands that take no value get an empty string, which InputCheck
        /// treats as accepting only empty input. Unit-driven ranges use the common row's unit when
        /// the row's unit is Common.
        /// </summary>
        private string GetRange(int row, int col)
        {
            if (row == _commonRow)
            {
                return "";
            }

            // A non-string or null cell becomes null, and FoundKey maps it to 0 (Common).
            string command = grid[row, (int)gridIndex.CommandSelect] as string;
            int commandIndex = FoundKey(command, _commandDictionary);

            if ( col == (int)gridIndex.Value1 )
            {
                // Gain and Segments fix Value1's range whatever the units.
                if (commandIndex == (int)commandValue.Gain)
                {
                    return _gainRange;
                }
                else if (commandIndex == (int)commandValue.Segments)
                {
                    return _segmentRange;
                }
                else if ((commandIndex == (int)commandValue.Home)
                        || (commandIndex == (int)commandValue.ActivateBreak)
                        || (commandIndex == (int)commandValue.ReleaseBreak))
                {
                    return "";
                }

                // A blank unit cell matches no key and gives 0, so it falls through to the common
                // row's unit.
                string unit = grid[row, (int)gridIndex.Unit1] as string;
                int index = FoundKey(unit, _unit1Dictionary);
                if (index == (int)unit1Value.Common)
                {
                    string commonunit = grid[_commonRow, (int)gridIndex.Unit1] as string;
                    index = FoundKey(commonunit, _cUnit1Dictionary);
                }

                if (index == (int)unit1Value.Deg)
                {
                    return _degRange;
                }
                else if (index == (int)unit1Value.Pulse)
                {
                    return GetPulseRange();
                }
                else if (index == (int)unit1Value.Segment)
                {
                    return _segmentRange;
                }
            }
            else if (col == (int)gridIndex.Value2)
            {
                // These commands take no Value2, so its range is empty.
                if ((commandIndex == (int)commandValue.Home)
                        || (commandIndex == (int)commandValue.ActivateBreak)
                        || (commandIndex == (int)commandValue.ReleaseBreak)
                        || (commandIndex == (int)commandValue.Segments)
                        || (commandIndex == (int)commandValue.Gain))
                {
                    return "";
                }

                string unit = grid[row, (int)gridIndex.Unit2] as string;
                int index = FoundKey(unit, _unit2Dictionary);
                if (index == (int)unit2Value.Common)
                {
                    string commonunit = grid[_commonRow, (int)gridIndex.Unit2] as string;
                    index = FoundKey(commonunit, _cUnit2Dictionary);
                }
                if (index == (int)unit2Value.Rpm)
                {
                    return GetRpmRange();
                }
                else if (index == (int)unit2Value.Sec)
                {
                    return _secRange;
                }
            }

            // Reached when no unit matches, for example a blank common-row unit.
            return "";
        }

        /// <summary>
        /// Records the committed cell as history position, snapshots the whole row for redo, and
        /// raises both change flags.
        /// </summary>
        private void CellEditEnd(int row, int col)
        {
            _hisRow = row;
            _hisCol = col;
            _lastValue = grid[row, col];

            SaveRowValue(_lastRowValue, row);

            // Undo works only for data rows. A common-row edit disables both buttons, since Undo
            // and Redo return early on that row.
            if (row != _commonRow)
            {
                undo.IsEnabled = true;
            }
            else
            {
                undo.IsEnabled = false;
                redo.IsEnabled = false;
            }

            _isChange = true;
            _isSaveFlg = true;
        }

        /// <summary>
        /// Cancels edits that the command forbids, then snapshots combo cells before they open.
        /// Value cells are snapshotted later, in grid_CellEditEnding.
        /// </summary>
        private void grid_BeginningEdit(object sender, C1.WPF.FlexGrid.CellEditEventArgs e)
        {
            if (e.CellRange.Row == _commonRow)
            {
                if ((e.CellRange.Column == (int)gridIndex.Value1) || (e.CellRange.Column == (int)gridIndex.Value2))
                {
                    e.Cancel = true;
                    return;
                }
            }

            if (e.CellRange.Row > _commonRow)
            {
                string command = grid[e.CellRange.Row, (int)gridIndex.CommandSelect] as string;
                int index = FoundKey(command, _commandDictionary);

                // Home and brake commands have no value or unit, so only the command combo stays
                // editable.
                if ((index == (int)commandValue.Home) || (index == (int)commandValue.ActivateBreak) || (index == (int)commandValue.ReleaseBreak))
                {
                    if ((e.CellRange.Column == (int)gridIndex.Value1) || (e.CellRange.Column == (int)gridIndex.Unit1) ||
                        (e.CellRange.Column == (int)gridIndex.Value2) || (e.CellRange.Column == (int)gridIndex.Unit2))
                    {
                        e.Cancel = true;
                        return;
                    }
                }
                else if(index == (int)commandValue.Segments)
                {

                    if ((e.CellRange.Column == (int)gridIndex.Unit1) ||
                        (e.CellRange.Column == (int)gridIndex.Value2) || (e.CellRange.Column == (int)gridIndex.Unit2))
                    {
                        e.Cancel = true;
                        return;
                    }
                }
                else if (index == (int)commandValue.Gain)
                {

                    if ((e.CellRange.Column == (int)gridIndex.Unit1) ||
                        (e.CellRange.Column == (int)gridIndex.Value2) || (e.CellRange.Column == (int)gridIndex.Unit2))
                    {
                        e.Cancel = true;
                        return;
                    }
                }
            }

            // Snapshot happens when the combo opens, so grid_CellEditEnded can tell whether the
            // pick changed anything.
            if ( (e.CellRange.Column == (int)gridIndex.CommandSelect) ||
                (e.CellRange.Column == (int)gridIndex.Unit1) ||
                (e.CellRange.Column == (int)gridIndex.Unit2) )
            {
                SaveBeforeValue();
            }
        }

        private void grid_PrepareCellForEdit(object sender, C1.WPF.FlexGrid.CellEditEventArgs e)
        {
            // 編集するセルの説明を表示する
            SetDescription(e.Column, e.Row);
        }

        /// <summary>
        /// Takes the value-cell snapshot that grid_CellEditEnded compares against and restores
        /// after a range error. The common row is skipped, because its value edits are cancelled.
        /// </summary>
        private void grid_CellEditEnding(object sender, C1.WPF.FlexGrid.CellEditEventArgs e)
        {

            if ( !grid.Selection.IsValid)
            {
                return;
            }

            if (e.CellRange.Row == _commonRow)
            {
                return;
            }

            if ((e.CellRange.Column == (int)gridIndex.Value1) || (e.CellRange.Column == (int)gridIndex.Value2))
            {
                SaveBeforeValue();
            }
        }

        /// <summary>
        /// Captures the selected cell and its whole row. The single-cell value serves the
        /// range-error restore, and the row serves undo.
        /// </summary>
        private void SaveBeforeValue()
        {
            _hisRow = grid.Selection.Row;
            _hisCol = grid.Selection.Column;
            _beforeValue = grid[_hisRow, _hisCol];

            SaveRowValue(_beforeRowValue, _hisRow);
        }

        /// <summary>
        /// Each null cell becomes "" and every other cell its ToString text, so the snapshot always
        /// holds display text.
        /// </summary>
        private void SaveRowValue(PointTableItem rowValue, int row)
        {
            if (grid[row, (int)gridIndex.CommandSelect] == null)
            {
                rowValue.CommandValue = "";
            }
            else
            {
                rowValue.CommandValue = grid[row, (int)gridIndex.CommandSelect].ToString();
            }

            if (grid[row, (int)gridIndex.Unit1] == null)
            {
                rowValue.Unit1Value = "";
            }
            else
            {
                rowValue.Unit1Value = grid[row, (int)gridIndex.Unit1].ToString();
            }

            if (grid[row, (int)gridIndex.Unit2] == null)
            {
                rowValue.Unit2Value = "";
            }
            else
            {
                rowValue.Unit2Value = grid[row, (int)gridIndex.Unit2].ToString();
            }

            if (grid[row, (int)gridIndex.Value1] == null)
            {
                rowValue.Value1Value = "";
            }
            else
            {
                rowValue.Value1Value = grid[row, (int)gridIndex.Value1].ToString();
            }

            if (grid[row, (int)gridIndex.Value2] == null)
            {
                rowValue.Value2Value = "";
            }
            else
            {
                rowValue.Value2Value = grid[row, (int)gridIndex.Value2].ToString();
            }
        }

        /// <summary>
        /// Moves the highlight, enables copy and paste outside the common row, unlocks only the
        /// selected row, and points the combo columns at that row's dictionaries before showing
        /// help text.
        /// </summary>
        private void grid_SelectionChanged(object sender, C1.WPF.FlexGrid.CellRangeEventArgs e)
        {
            if ( !grid.Selection.IsValid)
            {
                return;
            }

            SetSelectColor(e.Row, e.Column);

            // Based on TopRow, so any selection starting at the common row disables copy and
            // paste, even if it extends into data rows.
            if (e.CellRange.TopRow == _commonRow)
            {
                copyRow.IsEnabled = false;
                pasteRow.IsEnabled = false;
            }
            else
            {
                copyRow.IsEnabled = true;
                // Paste is enabled only once the copy buffer has rows.
                if (_copyData.Count > 0)
                {
                    pasteRow.IsEnabled = true;
                }
            }

            // Every row is locked and then only the selected row unlocked, so edits can only
            // happen on the row that holds the cursor.
            foreach (C1.WPF.FlexGrid.Row row in grid.Rows)
            {
                row.IsReadOnly = true;
            }
            grid.Rows[e.Row].IsReadOnly = false;

            SetColumnType(e.Column, e.Row);
            SetDescription(e.Column, e.Row);
        }

        /// <summary>
        /// Value columns show their allowed range in display form. Combo columns show the help text
        /// for the cell's current label.
        /// </summary>
        private void SetDescription(int colNo, int rowNo)
        {
            if ((colNo == (int)gridIndex.Value1) || (colNo == (int)gridIndex.Value2))
            {
                string range = GetRange(rowNo, colNo);
                if (range == null)
                {
                    description.Text = "";
                }
                else
                {
                    string rangeValue = range.Replace(RangeSplitValue, RangeString);
                    description.Text = rangeValue.Replace(SplitValue, SplitReplaceValue);
                }
                return;
            }

            if (colNo == (int)gridIndex.CommandSelect)
            {
                string value = grid[rowNo, colNo] as string;
                int index = FoundKey(value, _commandDictionary);
                // Unmatched command text maps to key 0 and so shows the common description.
                if (_commandDescription.ContainsKey(index))
                {
                    description.Text = _commandDescription[index];
                    return;
                }
                description.Text = "";
                return;
            }

            if (colNo == (int)gridIndex.Unit1)
            {
                string value = grid[rowNo, colNo] as string;
                SetUnitDiscription(value, _unit1Dictionary, _unit1Description);
                return;
            }

            if (colNo == (int)gridIndex.Unit2)
            {
                string value = grid[rowNo, colNo] as string;
                SetUnitDiscription(value, _unit2Dictionary, _unit2Description);
                return;
            }
        }

        /// <summary>
        /// A blank unit cell, such as on a Home row, clears the help text instead of showing the
        /// common description.
        /// </summary>
        private void SetUnitDiscription(string value, Dictionary<int, string> unitDictionary, Dictionary<int, string> unitDescription)
        {
            if (string.IsNullOrEmpty(value))
            {
                description.Text = "";
                return;
            }
            int index = FoundKey(value, unitDictionary);
            if (unitDescription.ContainsKey(index))
            {
                description.Text = unitDescription[index];
                return;
            }
            description.Text = "";
        }


        /// <summary>
        /// Same lookup as the row-based overload, but starts from a given label rather than reading
        /// a cell, and covers only combo columns.
        /// </summary>
        private void SetDescription(int colNo, string label)
        {
            if (colNo == (int)gridIndex.CommandSelect)
            {
                int index = FoundKey(label, _commandDictionary);
                if (_commandDescription.ContainsKey(index))
                {
                    description.Text = _commandDescription[index];
                    return;
                }
                description.Text = "";
                return;
            }

            if (colNo == (int)gridIndex.Unit1)
            {
                int index = FoundKey(label, _unit1Dictionary);
                if (_unit1Description.ContainsKey(index))
                {
                    description.Text = _unit1Description[index];
                    return;
                }
                description.Text = "";
                return;
            }

            if (colNo == (int)gridIndex.Unit2)
            {
                int index = FoundKey(label, _unit2Dictionary);
                if (_unit2Description.ContainsKey(index))
                {
                    description.Text = _unit2Description[index];
                    return;
                }
                description.Text = "";
                return;
            }
        }

        /// <summary>
        /// The value converter belongs to the column and is shared by all rows, so it is reassigned
        /// on each selection. The common row gets the 1-based lists without a Common choice, while
        /// data rows get the full lists.
        /// </summary>
        private void SetColumnType(int colNo, int rowNo)
        {
            if (colNo == (int)gridIndex.CommandSelect)
            {
                grid.Columns[(int)gridIndex.CommandSelect].ValueConverter = new C1.WPF.FlexGrid.ColumnValueConverter(_pointTableItemDefs[rowNo].CmbCommandDictionary);
            }

            if (colNo == (int)gridIndex.Unit1)
            {
                grid.Columns[(int)gridIndex.Unit1].ValueConverter = new C1.WPF.FlexGrid.ColumnValueConverter(_pointTableItemDefs[rowNo].CmbUnit1Dictionary);
            }

            if (colNo == (int)gridIndex.Unit2)
            {
                grid.Columns[(int)gridIndex.Unit2].ValueConverter = new C1.WPF.FlexGrid.ColumnValueConverter(_pointTableItemDefs[rowNo].CmbUnit2Dictionary);
            }
        }

        /// <summary>
        /// Linear scan that returns the first key whose label equals the text. Null or unmatched
        /// text gives 0, which in the data-row maps means Common.
        /// </summary>
        private int FoundKey(string value, Dictionary<int, string> dicrionary)
        {
            int key = 0;
            foreach (KeyValuePair<int, string> kvp in dicrionary)
            {
                if (kvp.Value == value)
                {
                    key = kvp.Key;
                    break;
                }
            }
            return key;
        }

        private void Undo_Click(object sender, RoutedEventArgs e)
        {
            Undo();
        }

        private void Redo_Click(object sender, RoutedEventArgs e)
        {
            Redo();
        }

        /// <summary>
        /// One step of undo: writes the before-edit row snapshot back into the last edited row as
        /// text, reselects the cell, and swaps button states so only redo is available.
        /// </summary>
        private void Undo()
        {
            SetColumnType(_hisRow, _hisCol);

            if (_hisRow == _commonRow)
            {
                return;
            }

            grid[_hisRow, (int)gridIndex.CommandSelect] = _beforeRowValue.CommandValue;
            grid[_hisRow, (int)gridIndex.Unit1] = _beforeRowValue.Unit1Value;
            grid[_hisRow, (int)gridIndex.Unit2] = _beforeRowValue.Unit2Value;
            grid[_hisRow, (int)gridIndex.Value1] = _beforeRowValue.Value1Value;
            grid[_hisRow, (int)gridIndex.Value2] = _beforeRowValue.Value2Value;
            grid.Select(_hisRow, _hisCol);

            undo.IsEnabled = false;
            redo.IsEnabled = true;
        }

        /// <summary>
        /// Writes the after-edit row snapshot from CellEditEnd back into the same row, then makes
        /// only undo available.
        /// </summary>
        private void Redo()
        {
            SetColumnType(_hisRow, _hisCol);

            if (_hisRow == _commonRow)
            {
                return;
            }

            grid[_hisRow, (int)gridIndex.CommandSelect] = _lastRowValue.CommandValue;
            grid[_hisRow, (int)gridIndex.Unit1] = _lastRowValue.Unit1Value;
            grid[_hisRow, (int)gridIndex.Unit2] = _lastRowValue.Unit2Value;
            grid[_hisRow, (int)gridIndex.Value1] = _lastRowValue.Value1Value;
            grid[_hisRow, (int)gridIndex.Value2] = _lastRowValue.Value2Value;
            grid.Select(_hisRow, _hisCol);

            redo.IsEnabled = false;
            undo.IsEnabled = true;
        }

        /// <summary>
        /// Clears every row and column background, then tints the selected row and column so they
        /// cross at the cursor. Negative indexes, such as no selection, leave colors unchanged.
        /// </summary>
        private void SetSelectColor(int rowNo, int colNo)
        {
            if ((rowNo > -1) && (colNo > -1))
            {
                for (int i = 0; i < grid.Rows.Count; i++)
                {
                    grid.Rows[i].Background = null;
                }

                for (int i = 0; i < grid.Columns.Count; i++)
                {
                    grid.Columns[i].Background = null;
                }

                grid.Rows[rowNo].Background = _color;
                grid.Columns[colNo].Background = _color;
            }
        }

        private void InitRow_Click(object sender, RoutedEventArgs e)
        {
            int topRow = grid.Selection.TopRow;
            int bottomRow = grid.Selection.BottomRow;
            SetInitData(topRow, bottomRow);
        }

        /// <summary>
        /// Resets every row from topRow to bottomRow to its defaults. If the range starts at the
        /// common row, that row is reset first and its units pushed out, so the data rows' Value1
        /// default below comes from the new common unit.
        /// </summary>
        private void SetInitData(int topRow, int bottomRow)
        {
            _isChange = true;
            _isSaveFlg = true;
            if (topRow == _commonRow)
            {
                grid[_commonRow, (int)gridIndex.CommandSelect] = _pointTableItemDefs[_commonRow].CmbCommandDictionary[_pointTableItemDefs[_commonRow].CommandInit];
                grid[_commonRow, (int)gridIndex.Unit1] = _pointTableItemDefs[_commonRow].CmbUnit1Dictionary[_pointTableItemDefs[_commonRow].Unit1Init];
                grid[_commonRow, (int)gridIndex.Unit2] = _pointTableItemDefs[_commonRow].CmbUnit2Dictionary[_pointTableItemDefs[_commonRow].Unit2Init];
                ChangeCommonUnit1();
                ChangeCommonUnit2();

                if (bottomRow == _commonRow)
                {
                    return;
                }

                // The common row is already handled, so the data-row loop starts one row down.
                topRow++;
            }

            // Data rows are reset to Common units, so their Value1 follows the common unit. A
            // common Segment unit gives 1 here.
            int value1init = GetValue1Init( _commonRow );
            for (int i = topRow; i <= bottomRow; i++)
            {
                grid[i, (int)gridIndex.CommandSelect] = _pointTableItemDefs[i].CmbCommandDictionary[_pointTableItemDefs[i].CommandInit];
                grid[i, (int)gridIndex.Unit1] = _pointTableItemDefs[i].CmbUnit1Dictionary[_pointTableItemDefs[i].Unit1Init];
                grid[i, (int)gridIndex.Unit2] = _pointTableItemDefs[i].CmbUnit2Dictionary[_pointTableItemDefs[i].Unit2Init];
                grid[i, (int)gridIndex.Value1] = value1init;
                grid[i, (int)gridIndex.Value2] = _pointTableItemDefs[i].Value2Init;
            }
        }

        /// <summary>
        /// Writes copied rows downward from the top selected row and stops at the last data row.
        /// For example, 3 copied rows pasted at row 63 give a last row of 65, clamped to 64, so
        /// only the first two copied rows are written.
        /// </summary>
        private void PasteRow_Click(object sender, RoutedEventArgs e)
        {
            int selectRow = grid.Selection.TopRow;
            if (selectRow == _commonRow)
            {
                return;
            }

            int pasteRow = selectRow + _copyData.Count - 1;
            if (pasteRow > MaxRowNo)
            {
                pasteRow = MaxRowNo;
            }

            int copyRow = 0;
            for (int i = selectRow; i <= pasteRow; i++)
            {
                PointTableItem rowValue = _copyData[copyRow];
                grid[i, (int)gridIndex.CommandSelect] = rowValue.CommandValue;
                grid[i, (int)gridIndex.Unit1] = rowValue.Unit1Value;
                grid[i, (int)gridIndex.Unit2] = rowValue.Unit2Value;
                grid[i, (int)gridIndex.Value1] = rowValue.Value1Value;
                grid[i, (int)gridIndex.Value2]  = rowValue.Value2Value;
                copyRow++;
            }
        }

        /// <summary>
        /// Rebuilds the buffer from the selected rows, skipping the common row. A selection of only
        /// the common row leaves the buffer empty, and the paste button state is then left as it
        /// was.
        /// </summary>
        private void CopyRow_Click(object sender, RoutedEventArgs e)
        {
            int topRow = grid.Selection.TopRow;
            _copyData.Clear();
            int bottomRow = grid.Selection.BottomRow;
            for (int i = topRow; i <= bottomRow; i++)
            {
                if (i == _commonRow)
                {
                    continue;
                }

                PointTableItem rowValue = new PointTableItem();
                SaveRowValue(rowValue, i);
                _copyData.Add(rowValue);
            }

            if (_copyData.Count > 0)
            {
                pasteRow.IsEnabled = true;
            }
        }

        /// <summary>
        /// True once any edit, clear, reset or load has happened.
        /// </summary>
        public bool GetIsChangeData()
        {
            return _isChange;
        }

        public bool GetIsSaveFlg()
        {
            return _isSaveFlg;
        }

        /// <summary>
        /// Clears only the save flag. The change flag stays set.
        /// </summary>
        public void ResetIsChange()
        {
            _isSaveFlg = false;
        }

        /// <summary>
        /// FinishEditing closes any open editor before rows are rewritten. SetInitData(0, MaxRowNo)
        /// then resets the common row and all data rows, and history is disabled because the
        /// snapshots no longer match.
        /// </summary>
        public void ClearPointTable()
        {
             _isChange = true;
            _isSaveFlg = true;
            grid.FinishEditing();
            SetInitData(0, MaxRowNo);
            redo.IsEnabled = false;
            undo.IsEnabled = false;
        }

        /// <summary>
        /// Returns 65 items, the common row first, with command and units as integer code strings
        /// and values as cell text.
        /// </summary>
        public List<PointTableItem> GetPointTableData()
        {
            grid.FinishEditing();
            List<PointTableItem> pointTableData = new List<PointTableItem>();
            for (int i = 0; i <= MaxRowNo; i++)
            {
                PointTableItem item = new PointTableItem();

                // Command text is turned back into its code. Unmatched or blank text gives "0".
                string commandValue = grid[i, (int)gridIndex.CommandSelect] as string;
                int index = FoundKey(commandValue, _commandDictionary);
                item.CommandValue = index.ToString();

                string unitValue = grid[i, (int)gridIndex.Unit1] as string;
                int unitIndex = FoundKey(unitValue, _unit1Dictionary);
                // A blank unit cell stays "" rather than becoming "0", so the Common unit and no
                // unit remain distinguishable.
                if ( string.IsNullOrEmpty(unitValue) )
                {
                    item.Unit1Value = "";
                }
                else
                {
                    item.Unit1Value = unitIndex.ToString();
                }

                string unit2Value = grid[i, (int)gridIndex.Unit2] as string;
                int unit2Index = FoundKey(unit2Value, _unit2Dictionary);
                if ( string.IsNullOrEmpty(unit2Value) )
                {
                    item.Unit2Value = "";
                }
                else
                {
                    item.Unit2Value = unit2Index.ToString();
                }

                if (grid[i, (int)gridIndex.Value1] == null)
                {
                    item.Value1Value = "";
                }
                else
                {
                    item.Value1Value = grid[i, (int)gridIndex.Value1].ToString();
                }

                if (grid[i, (int)gridIndex.Value2] == null)
                {
                    item.Value2Value = "";
                }
                else
                {
                    item.Value2Value = grid[i, (int)gridIndex.Value2].ToString();
                }

                pointTableData.Add(item);
            }
            return pointTableData;
        }

        /// <summary>
        /// Expects at least MaxRowNo + 1 items, one per grid row starting with the common row.
        /// Convert.ToInt32 throws on non-numeric codes. An unknown command code falls back to the
        /// row's initial command, and an unknown unit code leaves the cell blank.
        /// </summary>
        public void SetPointTableData(List<PointTableItem> pointTableData, bool readFile )
        {
            grid.FinishEditing();

            for (int i = 0; i <= MaxRowNo; i++)
            {
                int index = Convert.ToInt32(pointTableData[i].CommandValue);
                if (_pointTableItemDefs[i].CmbCommandDictionary.ContainsKey(index))
                {
                    grid[i, (int)gridIndex.CommandSelect] = _pointTableItemDefs[i].CmbCommandDictionary[index];
                }
                else
                {
                    grid[i, (int)gridIndex.CommandSelect] = _pointTableItemDefs[i].CmbCommandDictionary[_pointTableItemDefs[i].CommandInit];
                }

                if (string.IsNullOrEmpty(pointTableData[i].Unit1Value))
                {
                    grid[i, (int)gridIndex.Unit1] = "";
                }
                else
                {
                    int unitIndex = Convert.ToInt32(pointTableData[i].Unit1Value);
                    if (_pointTableItemDefs[i].CmbUnit1Dictionary.ContainsKey(unitIndex))
                    {
                        grid[i, (int)gridIndex.Unit1] = _pointTableItemDefs[i].CmbUnit1Dictionary[unitIndex];
                    }
                    else
                    {
                        grid[i, (int)gridIndex.Unit1] = "";
                    }
                }

                if (string.IsNullOrEmpty(pointTableData[i].Unit2Value))
                {
                    grid[i, (int)gridIndex.Unit2] = "";
                }
                else
                {
                    int unit2Index = Convert.ToInt32(pointTableData[i].Unit2Value);
                    if (_pointTableItemDefs[i].CmbUnit2Dictionary.ContainsKey(unit2Index))
                    {
                        grid[i, (int)gridIndex.Unit2] = _pointTableItemDefs[i].CmbUnit2Dictionary[unit2Index];
                    }
                    else
                    {
                        grid[i, (int)gridIndex.Unit2] = "";
                    }
                }

                // Values are written as given, without a range check.
                grid[i, (int)gridIndex.Value1] = pointTableData[i].Value1Value;
                grid[i, (int)gridIndex.Value2] = pointTableData[i].Value2Value;

            }

            _isChange = true;
            // A load from file counts as saved, so the save flag is cleared. Other loads leave the
            // table unsaved.
            if (  readFile )
            {
                _isSaveFlg = false;
            }
            else
            {
                _isSaveFlg = true;
            }
        }

        /// <summary>
        /// Applies only the listed rows, each tagged with its data-row number. The tag is 0-based,
        /// so "0" goes to grid row 1, and a non-numeric tag targets the common row.
        /// </summary>
        public void SetPointTableData(List<(string, PointTableItem)> pointTableData)
        {
            grid.FinishEditing();
            for (int i = 0; i < pointTableData.Count; i++)
            {
                int index;
                if ( int.TryParse(pointTableData[i].Item1, out index ) )
                {
                    index++;
                }
                else
                {
                    index = 0;
                }

                PointTableItem item = pointTableData[i].Item2;
                // Codes are used as direct dictionary keys, so a code missing from that row's
                // dictionary throws instead of falling back.
                grid[index, (int)gridIndex.CommandSelect] = _pointTableItemDefs[index].CmbCommandDictionary[Convert.ToInt32(item.CommandValue)];
                if (string.IsNullOrEmpty(item.Unit1Value))
                {
                    grid[index, (int)gridIndex.Unit1] = "";
                }
                else
                {
                    grid[index, (int)gridIndex.Unit1] = _pointTableItemDefs[index].CmbUnit1Dictionary[Convert.ToInt32(item.Unit1Value)];
                }
                
                if (string.IsNullOrEmpty(item.Unit2Value))
                {
                    grid[index, (int)gridIndex.Unit2] = "";
                }
                else
                {
                    grid[index, (int)gridIndex.Unit2] = _pointTableItemDefs[index].CmbUnit2Dictionary[Convert.ToInt32(item.Unit2Value)];
                }

                grid[index, (int)gridIndex.Value1] = item.Value1Value;
                grid[index, (int)gridIndex.Value2] = item.Value2Value;
            }

            // Only the change flag is set here. The save flag is left untouched.
            _isChange = true;
        }

        /// <summary>
        /// The Get... label helpers turn a code string into its label. The common versions use the
        /// 1-based lists and the others the 0-based lists.
        /// </summary>
        public string GetCommonCommand(string value)
        {
            return GetDictionaryValue(value, _cCommandDictionary);
        }

        public string GetCommonUnit1(string value)
        {
            return GetDictionaryValue(value, _cUnit1Dictionary);
        }

        public string GetCommonUnit2(string value)
        {
            return GetDictionaryValue(value, _cUnit2Dictionary);
        }


        public string GetCommand(string value)
        {
            return GetDictionaryValue(value, _commandDictionary);
        }

        public string GetUnit1(string value)
        {
            return GetDictionaryValue(value, _unit1Dictionary);
        }

        public string GetUnit2(string value)
        {
            return GetDictionaryValue(value, _unit2Dictionary);
        }

        /// <summary>
        /// Returns the label for a numeric key and otherwise returns the input unchanged. With the
        /// row command map, "7" gives the Home label, and "abc" or "99" come back as is.
        /// </summary>
        private string GetDictionaryValue(string value, Dictionary<int, string> dic)
        {
            int index;
            if ( ! int.TryParse(value, out index ) )
            {
                return value;
            }
            else if ( ! dic.ContainsKey(index) )
            {
                return value;
            }

            return dic[index];
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so each test reads: explicit unit, or Common with the
        /// common row's unit. For example, unitValue 0 with commonUnit 2 is checked against the
        /// pulse range.
        /// </summary>
        public bool CheckValue1Range(int unitValue, string value, int commonUnit )
        {
            if (unitValue == (int)unit1Value.Deg ||
                unitValue == (int)unit1Value.Common && commonUnit == (int)unit1Value.Deg)
            {
                return InputCheck(value, _degRange);
            }
            else if (unitValue == (int)unit1Value.Pulse ||
                     unitValue == (int)unit1Value.Common && commonUnit == (int)unit1Value.Pulse)
            {
                return InputCheck(value, GetPulseRange() );
            }
            else if (unitValue == (int)unit1Value.Segment ||
                     unitValue == (int)unit1Value.Common && commonUnit == (int)unit1Value.Segment)
            {
                return InputCheck(value, _segmentRange);
            }
            // Returns false when neither the row's unit nor the resolved common unit matches,
            // including unitValue 0 with commonUnit 0.
            return false;
        }

        /// <summary>
        /// Same resolution as CheckValue1Range, using rpm and seconds. An unresolved unit returns
        /// false.
        /// </summary>
        public bool CheckValue2Range(int unitValue, string value, int commonUnit)
        {
            if (unitValue == (int)unit2Value.Rpm ||
                unitValue == (int)unit2Value.Common && commonUnit == (int)unit2Value.Rpm)
            {
                return InputCheck(value, GetRpmRange() );
            }
            else if (unitValue == (int)unit2Value.Sec ||
                unitValue == (int)unit2Value.Common && commonUnit == (int)unit2Value.Sec)
            {
                return InputCheck(value, _secRange);
            }
            return false;
        }

        /// <summary>
        /// Exposes the grid's own segment and gain checks so callers can validate values outside
        /// the grid.
        /// </summary>
        public bool CheckSegmentsRange(string value)
        {
            return InputCheck(value, _segmentRange);
        }

        public bool CheckGainRange(string value)
        {
            return InputCheck(value, _gainRange);
        }

        /// <summary>
        /// Commits any open cell editor before a caller reads the grid.
        /// </summary>
        public void GridFinishEditing()
        {
            if ( grid == null )
            {
                return;
            }
            grid.FinishEditing();
        }

        /// <summary>
        /// Rebuilds the definitions and dictionaries, reads the grid as codes, appends the items to
        /// the given list, and replaces the codes with row-dictionary labels for display. Empty
        /// unit codes stay empty.
        /// </summary>
        public List<PointTableItem> GetPointTableDataView(List<PointTableItem> pointTableData)
        {
            List<PointTableItem> pointTableData1 = new List<PointTableItem>();
            this.MakeDefinition();

            pointTableData1 = GetPointTableData();

            for (int i = 0; i < pointTableData1.Count; i++)
            {
                pointTableData.Add(pointTableData1[i]);
                if (pointTableData1[i].CommandValue.Equals(string.Empty))
                {
                    pointTableData[i].CommandValue = string.Empty;
                }
                else
                {
                    pointTableData[i].CommandValue = _commandDictionary[System.Convert.ToInt32(pointTableData1[i].CommandValue)];
                }
                pointTableData[i].Value1Value = pointTableData1[i].Value1Value;
                if (pointTableData1[i].Unit1Value.Equals(string.Empty))
                {
                    pointTableData[i].Unit1Value = string.Empty;
                }
                else
                {
                    pointTableData[i].Unit1Value = _unit1Dictionary[System.Convert.ToInt32(pointTableData1[i].Unit1Value)];
                }
                pointTableData[i].Value2Value = pointTableData1[i].Value2Value;
                if (pointTableData1[i].Unit2Value.Equals(string.Empty))
                {
                    pointTableData[i].Unit2Value = string.Empty;
                }
                else
                {
                    pointTableData[i].Unit2Value = _unit2Dictionary[System.Convert.ToInt32(pointTableData1[i].Unit2Value)];
                }
            }

            return pointTableData;
        }
    }
}
