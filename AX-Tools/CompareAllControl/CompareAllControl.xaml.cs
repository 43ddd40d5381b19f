/*
 * Compares three kinds of data read from a driver (parameters, programs and point tables) against
 * the data held in the application's edit views, shows them side by side in three C1FlexGrids and
 * copies the checked rows in either direction. The edit views must be handed in through
 * SetParamView, SetProgramView and SetPointTableView before the matching Compare method runs,
 * because each Compare method reads them. Each Compare method builds an "all" row list and a
 * mismatch-only list and binds the mismatch list. The display buttons switch every grid between
 * the two lists. The copy buttons send work through CopyProcessing and then rebuild both lists
 * from its result.
 */
using System;
using System.Data;
using System.Windows;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Controls;
using C1.WPF.FlexGrid;
using ParamControl;
using VisualProgramControl;
using PointTableControl;
using VisualProgramControl.BlockRowItems;
using ResourceManager;
using ResourceManager.XML;
using ValrivelCommLibrary;
using CompareAllControl.GridRowItem;
using CompareAllControl.CellFactorys;

namespace CompareAllControl
{
    /// <summary>
    /// CompareAllControl.xaml の相互作用ロジック
    /// </summary>
    public partial class CompareAllControl : UserControl
    {
        /// <summary>
        /// Column order of paramGrid; IsCopy (3) is the check-box column that SetCheck writes to.
        /// </summary>
        enum paramGridIndex
        {
            ParamName = 0,
            DriverData,
            EditData,
            IsCopy
        }
        /// <summary>
        /// prgGrid has no name column, so its copy column IsCopy is 2 instead of 3.
        /// </summary>
        enum programGridIndex
        {
            DriverData = 0,
            EditData,
            IsCopy
        }
        /// <summary>
        /// Localized application name, used as the caption of the message box in CopyParam.
        /// </summary>
        private readonly string AppName;

        // Resource
        private ResourceManager.ResourceManager _resource;
        /// <summary>
        /// Runs the write checks and the actual writes for all three copy paths; built once in the
        /// constructor with the communication object and driver info.
        /// </summary>
        private CopyProcessing _copyProcessing;

        // 各View
        private ParamControl.ParamControl _paramView;
        /// <summary>
        /// Every parameter row, whether or not it matches; the display-all view binds this list.
        /// </summary>
        private List<ParamItem> _paramItemAllList;
        /// <summary>
        /// Only the rows whose IsMatch is false; the default view binds this list and the copy
        /// paths select from it.
        /// </summary>
        private List<ParamItem> _paramItemList;
        private Program _programView;
        private List<ProgramItem> _programItemAllList;
        private List<ProgramItem> _programItemList;
        private PointTableControl.PointTableControl _pointTableView;
        /// <summary>
        /// Grid row type, distinct from PointTableControl.PointTableItem, which is the source data
        /// each row is built from.
        /// </summary>
        private List<GridRowItem.PointTableItem> _pointItemAllList;
        private List<GridRowItem.PointTableItem> _pointItemList;

        public CompareAllControl(ResourceManager.ResourceManager resource, ValrivelCommLibrary.ValrivelComm valrivelComm, ResourceManager.DriverInfo driverInfo)
        {
            InitializeComponent();
            _resource = resource;
            _copyProcessing = new CopyProcessing(_resource, valrivelComm, driverInfo);
            AppName = _resource.getLanguage("RES_ID_APPNAME");

            // Each toggle stays hidden until its Compare method has run; ComparePointTable returns
            // early on empty driver data, so pointButton can stay hidden.
            paramButton.Visibility =
            prgButton.Visibility =
            pointButton.Visibility = Visibility.Collapsed;
        }

        public void SetParamView(ParamControl.ParamControl paramView)
        {
            _paramView = paramView;
        }
        public void SetProgramView(Program programView)
        {
            _programView = programView;
        }
        public void SetPointTableView(PointTableControl.PointTableControl pointTableView)
        {
            _pointTableView = pointTableView;
        }
        private void SetDriverParam(XmlParamInfo driverParam)
        {
            _paramItemAllList = new List<ParamItem>();
            foreach (var param in driverParam.Parameters)
            {
                // Only parameters that are both shown and writable become rows; the driver value
                // is taken from TempValue.
                if (param.Show == false || param.Write == false) continue;
                var item = new ParamItem(_resource, param);
                item.SetDriverData(param.TempValue);
                _paramItemAllList.Add(item);
            }
        }

        public void CompareParam(XmlParamInfo driverParam, bool isChecked, DriverInfo driverInfo)
        {
            SetDriverParam(driverParam);
            XmlParamInfo editParam = null;
            // The edit side is used only when the parameter view reports changes; otherwise
            // editParam stays null and every row gets null edit data.
            if (_paramView.GetIsChangeData())
            {
                editParam = _paramView.GetParam();
            }

            foreach (var item in _paramItemAllList)
            {
                // Rows are paired by ParameterNo; a number missing from the edit data gives null
                // edit data for that row.
                var param = editParam?.Parameters.FirstOrDefault(x => x.ParameterNo == item.No);
                item.SetEditData(param?.TempValue);
                item.CompareParam();
            }
            _paramItemList = _paramItemAllList.Where(x => x.IsMatch == false).ToList();

            paramButton.Visibility = Visibility.Visible;
            paramButton.IsChecked = isChecked;

            // ヘッダー
            paramHeaderName.Header = _resource.getLanguage("RES_ID_ITEM_NAME");
            paramHeaderDriver.Header = _resource.getLanguage("RES_ID_DRIVER");
            paramHeaderData.Header = _resource.getLanguage("RES_ID_EDIT_DATA");
            paramHeaderCopy.Header = _resource.getLanguage("RES_ID_COPY_TARGET");
            // Only the parameter grid's cell factory receives the driver type.
            paramGrid.CellFactory = new CompareCellFactory(driverInfo.DriverType);
            SetParamGrid(_paramItemList);
        }

        public void CompareProgram(Dictionary<int, (string, Control, string)> driverPrg, bool isChecked)
        {
            // The edit dictionary is read now, while the row building below runs later on the
            // dispatcher.
            Dictionary<int, (string type, Control control, string code)> editPrg = _programView.ProgramDictionary;
            // Row building is queued at Background priority, so the program lists are assigned
            // only after this method has returned; the headers and the toggle below are set at
            // once.
            Dispatcher.BeginInvoke((Action)(() => {

                _programItemAllList = new List<ProgramItem>();
                // Program numbers 0 through 999 are scanned, and a row is made when either side
                // has that number. For example, if the driver has 5 and the edit data does not,
                // row "5" carries only driver data. driverPrg may be null; editPrg is not checked.
                for (int no = 0; no <= 999; no++)
                {
                    bool containsDriverPrg = driverPrg != null && driverPrg.ContainsKey(no);
                    bool containsEditPrg = editPrg.ContainsKey(no);
                    if (containsDriverPrg || containsEditPrg)
                    {
                        var item = new ProgramItem(_resource, no.ToString());
                        if (containsDriverPrg)
                        {
                            // Item2 is the control and Item3 the code; the type string in Item1 is
                            // not passed.
                            item.SetDriverData(driverPrg[no].Item2, driverPrg[no].Item3);
                        }
                        if (containsEditPrg)
                        {
                            item.SetEditData(editPrg[no].control, editPrg[no].code);
                        }
                        item.CompareProgram();
                        _programItemAllList.Add(item);
                    }
                }
                _programItemList = _programItemAllList.Where(x => x.IsMatch == false).ToList();

                SetProgramGrid(_programItemList);

            }), System.Windows.Threading.DispatcherPriority.Background);
            prgButton.Visibility = Visibility.Visible;
            prgButton.IsChecked = isChecked;

            // ヘッダー
            prgHeaderDriver.Header = _resource.getLanguage("RES_ID_DRIVER");
            prgHeaderData.Header = _resource.getLanguage("RES_ID_EDIT_DATA");
            prgHeaderCopy.Header = _resource.getLanguage("RES_ID_COPY_TARGET");
            prgGrid.CellFactory = new CompareCellFactory();
        }

        public void ComparePointTable(List<PointTableControl.PointTableItem> driverPoint, bool isChecked)
        {
            // Returns before any state changes, so the earlier point lists and the hidden toggle
            // are kept.
            if (driverPoint == null || driverPoint.Count == 0) return;

            var common = _resource.getLanguage("RES_ID_POINT_COMMON");
            var driver = _resource.getLanguage("RES_ID_DRIVER");
            var edit = _resource.getLanguage("RES_ID_EDIT_DATA");

            List<PointTableControl.PointTableItem> editPoint = null;
            // The edit side is used only when the point table view reports changes; otherwise null
            // rows are passed for the edit side.
            if (_pointTableView.GetIsChangeData())
            {
                editPoint = _pointTableView.GetPointTableData();
            }
            // Entry 0 of the source list holds the common settings and becomes a driver/edit pair
            // of rows labelled with the common text.
            var commonDriver = GetCommonPointItem(common, driver, driverPoint[0], true);
            var commonEdit = GetCommonPointItem(common, edit, editPoint?[0], false);
            commonDriver.CompareCommonPoint(commonEdit);
            _pointItemAllList = new List<GridRowItem.PointTableItem>();
            _pointItemAllList.Add(commonDriver);
            _pointItemAllList.Add(commonEdit);

            // The remaining entries are points, numbered from 0: driverPoint[1] is shown as "0".
            // Each point adds a driver row and then an edit row. A non-null editPoint is indexed
            // with the same i, so it needs at least driverPoint.Count entries.
            for (int i = 1; i < driverPoint.Count; i++)
            {
                var no = (i - 1).ToString();
                var itemDriver = GetPointItem(no, driver, driverPoint[i], true);
                var itemEdit = GetPointItem(no, edit, editPoint?[i], false);
                itemDriver.ComparePoint(itemEdit);
                _pointItemAllList.Add(itemDriver);
                _pointItemAllList.Add(itemEdit);
            }
            _pointItemList = _pointItemAllList.Where(x => x.IsMatch == false).ToList();

            pointButton.Visibility = Visibility.Visible;
            pointButton.IsChecked = isChecked;

            // ヘッダー
            pointHeaderStore.Header = _resource.getLanguage("RES_ID_EDIT_DATA_STORE");
            pointHeaderCommand.Header = _resource.getLanguage("RES_ID_COMPARE_HEADER_COMMAND");
            pointHeaderValue1.Header = _resource.getLanguage("RES_ID_TABLEPROGRAM_SETTING_VALUE_1");
            pointHeaderUnit1.Header = _resource.getLanguage("RES_ID_POINT_HEADER_UNIT") + "1";
            pointHeaderValue2.Header = _resource.getLanguage("RES_ID_TABLEPROGRAM_SETTING_VALUE_2");
            pointHeaderUnit2.Header = _resource.getLanguage("RES_ID_POINT_HEADER_UNIT") + "2";
            pointHeaderCopy.Header = _resource.getLanguage("RES_ID_COPY_TARGET");
            pointGrid.CellFactory = new CompareCellFactory();
            // The merge manager decides how cells and row headers of the paired driver/edit rows
            // merge.
            pointGrid.AllowMerging = AllowMerging.Cells | AllowMerging.RowHeaders;
            pointGrid.MergeManager = new ComparePointMergeManager();
            SetPointGrid(_pointItemList);
        }
        /// <summary>
        /// Common rows are filled through SetCommonData, point rows through SetData; both keep a
        /// reference to _pointTableView.
        /// </summary>
        private GridRowItem.PointTableItem GetCommonPointItem(string no, string store, PointTableControl.PointTableItem pointItem, bool isDriver)
        {
            var item = new GridRowItem.PointTableItem(no, store, _pointTableView, isDriver);
            item.SetCommonData(pointItem);
            return item;
        }
        private GridRowItem.PointTableItem GetPointItem(string no, string store, PointTableControl.PointTableItem pointItem, bool isDriver)
        {
            var item = new GridRowItem.PointTableItem(no, store, _pointTableView, isDriver);
            item.SetData(pointItem);
            return item;
        }

        #region 表示
        /// <summary>
        /// Rebinds all three grids to their mismatch-only lists.
        /// </summary>
        private void DispButton_Click(object sender, RoutedEventArgs e)
        {
            SetParamGrid(_paramItemList);
            SetProgramGrid(_programItemList);
            SetPointGrid(_pointItemList);
        }
        /// <summary>
        /// Rebinds all three grids to their full lists.
        /// </summary>
        private void DispAllButton_Click(object sender, RoutedEventArgs e)
        {
            SetParamGrid(_paramItemAllList);
            SetProgramGrid(_programItemAllList);
            SetPointGrid(_pointItemAllList);
        }
        /// <summary>
        /// Setting ItemsSource to null first forces a rebind even when the same list instance is
        /// passed again. Every rebind clears the copy check boxes.
        /// </summary>
        private void SetParamGrid(List<ParamItem> item)
        {
            //設定値
            paramGrid.ItemsSource = null;
            paramGrid.ItemsSource = item;
            AutoSizeRows(paramGrid);
            AutoSizeColumns(paramGrid);
            SetCheck(paramGrid, (int)paramGridIndex.IsCopy, false);
        }
        private void SetProgramGrid(List<ProgramItem> item)
        {
            // The selection is cleared before rebinding because the row index means something else
            // in the new list.
            prgGrid.SelectedIndex = -1;
            prgGrid.ItemsSource = null;
            prgGrid.ItemsSource = item;
            AutoSizeRows(prgGrid);
            AutoSizeColumns(prgGrid);
            SetCheck(prgGrid, (int)programGridIndex.IsCopy, false);
        }
        private void SetPointGrid(List<GridRowItem.PointTableItem> item)
        {
            //テーブル・プログラム設定
            pointGrid.ItemsSource = null;
            pointGrid.ItemsSource = item;
            AutoSizeRows(pointGrid);
            AutoSizeColumns(pointGrid);
            // 6 is the copy column of pointGrid: Store, Command, Value1, Unit1, Value2, Unit2,
            // Copy gives index 6.
            SetCheck(pointGrid, 6, false);
        }

        private void AutoSizeRows(C1FlexGrid grid)
        {
            // An empty grid is skipped because the range 0..Count-1 would be 0..-1. Column 0 is
            // auto-fitted too.
            if (grid.Rows.Count <= 0) return;
            grid.AutoSizeRows(0, grid.Rows.Count - 1);
            grid.AutoSizeColumns(0, 0, 5, true, true);
        }
        /// <summary>
        /// The row-header width only grows. With a current width of 40, an auto width of 30 leaves
        /// it at 40, and an auto width of 55 sets it to 55.
        /// </summary>
        private void AutoSizeColumns(C1FlexGrid grid)
        {
            double autoWidth = grid.RowHeaders.AutoSizeColumn(0, 10, true);
            if (autoWidth < grid.RowHeaders.Columns[0].ActualWidth) return;
            grid.RowHeaders.Columns[0].Width = new GridLength(autoWidth);
        }
        /// <summary>
        /// Shared Loaded handler for the grids; it ignores senders that are not a C1FlexGrid.
        /// </summary>
        private void C1FlexGrid_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender == null) return;
            if (sender is C1FlexGrid == false) return;
            C1FlexGrid grid = (C1FlexGrid)sender;
            AutoSizeRows(grid);
        }
        #endregion 表示

        #region 選択
        private void CheckAllButton_Click(object sender, RoutedEventArgs e)
        {
            // Acts only on the grid whose toggle is selected, as decided by GetTarget.
            switch (GetTarget())
            {
                case copyTarget.Param:
                    SetCheck(paramGrid, (int)paramGridIndex.IsCopy, true);
                    break;

                case copyTarget.Program:
                    SetCheck(prgGrid, (int)programGridIndex.IsCopy, true);
                    break;

                case copyTarget.PointTable:
                    SetCheck(pointGrid, 6, true);
                    break;
            }
        }
        private void UnCheckAllButton_Click(object sender, RoutedEventArgs e)
        {
            switch (GetTarget())
            {
                case copyTarget.Param:
                    SetCheck(paramGrid, (int)paramGridIndex.IsCopy, false);
                    break;

                case copyTarget.Program:
                    SetCheck(prgGrid, (int)programGridIndex.IsCopy, false);
                    break;

                case copyTarget.PointTable:
                    SetCheck(pointGrid, 6, false);
                    break;
            }
        }
        /// <summary>
        /// Writes the value into the given column of every row through the grid indexer; a grid
        /// with no rows is left unchanged.
        /// </summary>
        private void SetCheck(C1FlexGrid grid, int col, bool isChecked)
        {
            for (int i = 0; i < grid.Rows.Count; i++)
            {
                grid[i, col] = isChecked;
            }
        }

        private void prgGrid_SelectionChanged(object sender, CellRangeEventArgs e)
        {
            // A negative row means nothing is selected, so all four detail boxes are cleared.
            if (e.Row < 0)
            {
                driverPrgTypeTxt.Text =
                driverPrgTxt.Text =
                editPrgTypeTxt.Text =
                editPrgTxt.Text = string.Empty;
                return;
            }
            // The row index is mapped into the list the grid currently shows, which is chosen by
            // the display-all toggle; the two must agree or the details belong to a different row.
            var item = DispAllButton.IsChecked.GetValueOrDefault() ? _programItemAllList[e.Row] : _programItemList[e.Row];
            driverPrgTypeTxt.Text = item.DriverPrgType;
            // The code is broken after each ';' for reading, so "A;B" becomes "A;" and "B" on
            // separate lines.
            driverPrgTxt.Text = item.DriverCode.Replace(";", ";\r\n");
            editPrgTypeTxt.Text = item.EditPrgType;
            editPrgTxt.Text = item.EditCode.Replace(";", ";\r\n");
        }
        #endregion 選択

        #region コピー
        private void CopyButton_Click(object sender, RoutedEventArgs e)
        {
            // The target and direction are read from the toggles at click time.
            var target = GetTarget();
            var direction = GetDirection();
            switch (target)
            {
                case copyTarget.Param:
                    CopyParam(target, direction);
                    break;
                case copyTarget.Program:
                    CopyProgram(target, direction);
                    break;
                case copyTarget.PointTable:
                    CopyPoint(target, direction);
                    break;
            }
        }

        private copyTarget GetTarget()
        {
            // Order of precedence: parameters first, then programs; point table is returned
            // whenever neither of the first two is checked.
            if (paramButton.IsChecked == true)
            {
                return copyTarget.Param;
            }
            else if (prgButton.IsChecked == true)
            {
                return copyTarget.Program;
            }
            else
            {
                return copyTarget.PointTable;
            }
        }
        private copyDirection GetDirection()
        {
            // With DriverFromEdit checked, data goes from the edit side to the driver; otherwise
            // from the driver to the edit side.
            if (DriverFromEdit.IsChecked == true)
            {
                return copyDirection.DriverFromEditData;
            }
            else
            {
                return copyDirection.EditDataFromDriver;
            }
        }

        private async void CopyParam(copyTarget target, copyDirection direction)
        {
            // Candidates come from the mismatch list only, so a row checked while the display-all
            // view shows a matching row is not copied. Nothing happens when no row is checked.
            var copyList = _paramItemList.Where(x => x.IsCopyTarget == true).ToList();
            if (copyList.Count == 0) return;

            //シリアルかつ通信中
            _copyProcessing.SetEditStatus(_paramView);
            // CheckWrite can cancel the copy after the edit status is set; in that case the lists
            // and the grid are left as they were.
            if (await _copyProcessing.CheckWrite(target, direction) == false) return;

            // The returned list replaces copyList and is what the row rebuild below works from.
            copyList = _copyProcessing.WriteParam(direction, _paramItemList, copyList, _paramView);

            //83のチェック
            if (_copyProcessing.GetIsWrite83Param() == false)
            {
                MessageBox.Show(Application.Current.MainWindow, _resource.getLanguage("RES_ID_SERVO_OFF_PRM83_WRITE_MESS"), AppName, MessageBoxButton.OK, MessageBoxImage.None);
            }

            // Both lists are rebuilt from the write result and the grid is rebound in the view
            // mode currently selected.
            _paramItemAllList = _copyProcessing.GetParamItemList(_paramItemAllList, copyList, paramGrid, direction);
            _paramItemList = _paramItemAllList.Where(x => x.IsMatch == false).ToList();
            if (DispAllButton.IsChecked.GetValueOrDefault())
            {
                SetParamGrid(_paramItemAllList);
            }
            else
            {
                SetParamGrid(_paramItemList);
            }
        }

        private async void CopyProgram(copyTarget target, copyDirection direction)
        {
            var copyList = _programItemList.Where(x => x.IsCopyTarget == true).ToList();
            if (copyList.Count == 0) return;

            _copyProcessing.SetEditStatus(_programView);
            if (await _copyProcessing.CheckWrite(target, direction) == false) return;

            // Unlike the parameter path, the full program list is passed to the writer here.
            copyList = _copyProcessing.WriteProgram(direction, _programItemAllList, copyList, _programView);

            _programItemAllList = _copyProcessing.GetProgramItemList(_programItemAllList, copyList, prgGrid, direction);
            _programItemList = _programItemAllList.Where(x => x.IsMatch == false).ToList();
            if (DispAllButton.IsChecked.GetValueOrDefault())
            {
                SetProgramGrid(_programItemAllList);
            }
            else
            {
                SetProgramGrid(_programItemList);
            }
            // After rebinding, either the detail boxes are cleared or the same index is set again
            // after -1, so SelectionChanged runs and refreshes the details from the rebuilt list.
            if (prgGrid.SelectedIndex < 0)
            {
                driverPrgTypeTxt.Text =
                driverPrgTxt.Text =
                editPrgTypeTxt.Text =
                editPrgTxt.Text = string.Empty;
            }
            else
            {
                int index = prgGrid.SelectedIndex;
                prgGrid.SelectedIndex = -1;
                prgGrid.SelectedIndex = index;
            }
        }

        private async void CopyPoint(copyTarget target, copyDirection direction)
        {
            var copyList = _pointItemList.Where(x => x.IsCopyTarget == true).ToList();
            if (copyList.Count == 0) return;
            // The common rows are taken from the full list because the writer needs them even when
            // they match. The copy stops when there are none.
            var commonList = _pointItemAllList.Where(x => x.IsCommon == true).ToList();
            if (commonList.Count == 0) return;

            _copyProcessing.SetEditStatus(_pointTableView);
            if (await _copyProcessing.CheckWrite(target, direction) == false) return;

            copyList = _copyProcessing.WritePoint(direction, _pointItemList, copyList, commonList, _pointTableView);

            _pointItemAllList = _copyProcessing.GetPointItemList(_pointItemAllList, copyList, pointGrid, direction);
            _pointItemList = _pointItemAllList.Where(x => x.IsMatch == false).ToList();
            if (DispAllButton.IsChecked.GetValueOrDefault())
            {
                //設定値
                SetPointGrid(_pointItemAllList);
            }
            else
            {
                //設定値
                SetPointGrid(_pointItemList);
            }
        }
        #endregion コピー
    }
}
