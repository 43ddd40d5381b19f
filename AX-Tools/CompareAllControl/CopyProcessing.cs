/*
 * Copies parameters, NC programs and point-table entries between the connected driver and the
 * on-screen edit data, in either direction, and then refreshes the comparison grids. A caller
 * records edit state through the SetEditStatus overloads, gates the copy with CheckWrite, runs
 * WriteParam, WriteProgram or WritePoint, and passes the list each one returns to the matching
 * Get…ItemList method, which re-reads or copies values and re-runs the row comparison. Each Write
 * method dispatches on direction to a WriteToEditData or WriteToDriver overload that returns a
 * copyStatus, and CheckAfterWrite turns that status into message boxes. The driver-bound overloads
 * replace the ref list with only the rows actually written, so the later refresh touches only
 * those rows. The three edit flags and the parameter 83 result are instance state shared by these
 * calls.
 */
using ValrivelCommLibrary;
using C1.WPF.FlexGrid;
using ParamControl;
using PointTableControl;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using VisualProgramControl;

namespace CompareAllControl
{
    /// <summary>
    /// コピー処理連続
    /// </summary>
    public class CopyProcessing
    {
        /// <summary>コピー結果ステータス</summary>
        private enum copyStatus
        {
            /// <summary>成功</summary>
            Success = 0,
            /// <summary>情報が空のデータがある</summary>
            HasEmpty,
            /// <summary>情報が空のデータがある＆書き込みエラー</summary>
            HasEmptyFailure,
            /// <summary>書き込みエラー</summary>
            Failure,
        }

        /// <summary>83パラメータ書き込み結果</summary>
        private enum storePrm83Result
        {
            /// <summary>未実施</summary>
            Empty = 0,
            /// <summary>成功</summary>
            Store,
            /// <summary>失敗</summary>
            NotStore,
        }

        /// <summary>``AppName``</summary>
        private readonly string AppName;
        /// <summary>画面文字リソース</summary>
        private ResourceManager.ResourceManager _resource;
        /// <summary>ドライバー通信</summary>
        private ValrivelComm _valrivelComm;
        /// <summary>ドライバー情報</summary>
        private ResourceManager.DriverInfo _driverInfo;
        /// <summary>パラメータ編集データがあるか</summary>
        private bool _hasEditParam = false;
        /// <summary>プログラム編集データがあるか</summary>
        private bool _hasEditPrg = false;
        /// <summary>指定点テーブル編集データがあるか</summary>
        private bool _hasEditPoint = false;

        /// <summary>83パラメータ最終値</summary>
        private storePrm83Result _prm83Result;
        /// <summary>モード5</summary>
        private readonly string Mode5 = "M5";
        /// <summary>指定点テーブル開始パラメータNo.</summary>
        private readonly int startParamNo = 197;

        /// <summary>
        /// Leaves every reference field null and AppName unset, so any member that shows a message
        /// or talks to the driver relies on the three-argument constructor instead.
        /// </summary>
        public CopyProcessing() { }

        /// <param name="resource">リソースファイル読込みクラス</param>
        /// <param name="valrivelComm">通信クラス</param>
        /// <param name="driverInfo">ドライバー情報</param>
        public CopyProcessing(ResourceManager.ResourceManager resource, ValrivelComm valrivelComm, ResourceManager.DriverInfo driverInfo)
        {
            // The resource manager, communication object and driver info are kept for the life of
            // the instance and used by every later call.
            _resource = resource;
            _valrivelComm = valrivelComm;
            _driverInfo = driverInfo;

            // Read once here and used as the caption of every message box that ShowMessage and
            // GetShowMessage open.
            AppName = _resource.getLanguage("RES_ID_APPNAME");
        }

        /// <summary>
        /// 編集データ有無取得
        /// </summary>
        /// <param name="paramView">パラメータ編集クラス</param>
        public void SetEditStatus(ParamControl.ParamControl paramView)
        {
            // Records whether the parameter editor holds unsaved changes; CheckWrite uses it to
            // decide whether to warn, and WriteParam uses it to choose between copying the
            // selection and copying every displayed row.
            _hasEditParam = paramView.GetIsChangeData();
        }

        /// <summary>
        /// 編集データ有無取得
        /// </summary>
        /// <param name="programView">プログラム編集クラス</param>
        public void SetEditStatus(VisualProgramControl.Program programView)
        {
            // Program edit state is not a change flag: any entry in ProgramDictionary counts as
            // edit data, and only an empty dictionary means there is nothing to lose.
            _hasEditPrg = programView.ProgramDictionary.Count > 0;
        }

        /// <summary>
        /// 編集データ有無取得
        /// </summary>
        /// <param name="pointView">指定点編集クラス</param>
        public void SetEditStatus(PointTableControl.PointTableControl pointView)
        {
            // Records whether the point-table editor holds unsaved changes; WritePoint, the
            // point-table WriteToDriver and GetPointItemList all branch on it.
            _hasEditPoint = pointView.GetIsChangeData();
        }

        /// <summary>
        /// 書き込み前チェック
        /// </summary>
        /// <param name="target">書き込み対象</param>
        /// <param name="direction">書込方向</param>
        /// <returns>書き込めるか</returns>
        public async Task<bool> CheckWrite(copyTarget target, copyDirection direction)
        {
            // Checks run in a fixed order (connection, driver mode, user confirmation, driver
            // type), and the first one that fails shows its message and returns false, so later
            // checks never run.
            if (!_valrivelComm.IsOpen())
            {
                ShowMessage("RES_ID_NOT_CONNECT_MESSAGE");
                return false;
            }

            // The mode read back from the driver is compared as an exact string; when it equals
            // "M6" the copy is refused for every target and direction.
            if (_valrivelComm.L21_ModeOut().Value == "M6")
            {
                ShowMessage("RES_ID_PULSE_NOT_SAVE_MESSAGE");
                return false;
            }

            // Writing into the driver always asks for confirmation, because it overwrites what the
            // driver holds; Cancel shows a cancel notice and aborts.
            if (direction == copyDirection.DriverFromEditData)
            {
                if (GetShowMessage("RES_ID_LOST_VALRIVEL_DATA_MESSAGE") == MessageBoxResult.Cancel)
                {
                    ShowMessage("RES_ID_COPY_CANCEL_MESSAGE");
                    return false;
                }
            }
            else
            {
                // In the edit-data direction the user is warned if any of the three editors has
                // edits, whatever the target is, so a parameter copy can still warn about program
                // edits.
                if (_hasEditParam || _hasEditPrg || _hasEditPoint)
                {
                    // コピーするデータによって変わるか分からないため
                    if (GetShowMessage("RES_ID_EDIT_DATA_LOST_MESSAGE") == MessageBoxResult.Cancel)
                    {
                        ShowMessage("RES_ID_COPY_CANCEL_MESSAGE");
                        return false;
                    }
                }
            }

            // Program copies return true here, after the confirmations above, without the
            // driver-type check.
            if (target == copyTarget.Program)
            {
                // プログラムに機種チェックは行わない
                return true;
            }

            // Only parameter and point-table targets reach the driver-type check; a false result
            // aborts the copy.
            if (!await ResourceManager.DriverTypeManager.ChkDriverTypeAsync(_driverInfo.DriverType
                , _resource, "RES_ID_DRIVER_TYPE_WARNING"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 83パラメータの保存許可を取る
        /// </summary>
        /// <returns></returns>
        public bool GetIsWrite83Param()
        {
            // _prm83Result starts as Empty and is assigned only inside WriteParamToDriver, so this
            // returns true until an attempt on parameter 83 has been refused, and it reflects the
            // latest such attempt on this instance.
            if (_prm83Result == storePrm83Result.NotStore)
            {
                // モード5は保存させない
                return false;
            }

            // Both Empty (no attempt yet) and Store allow parameter 83 to be saved.
            return true;
        }

        /// <summary>
        /// パラメータコピー
        /// </summary>
        /// <param name="direction">書込方向</param>
        /// <param name="itemList">表示ITEMリスト</param>
        /// <param name="copyList">書き込み対象ITEMリスト</param>
        /// <param name="paramView">パラメータ編集のコントローラー</param>
        public List<GridRowItem.ParamItem> WriteParam(copyDirection direction, List<GridRowItem.ParamItem> itemList, List<GridRowItem.ParamItem> copyList, ParamControl.ParamControl paramView)
        {
            // With no parameter edits, the caller's selection is discarded and every displayed row
            // is copied, which is also what triggers the "copied all" message below.
            if (!_hasEditParam)
            {
                // 編集データなければ書上
                copyList = itemList;
            }

            // Failure is the starting value, so a direction matching neither case reports a write
            // error through CheckAfterWrite.
            copyStatus result = copyStatus.Failure;
            switch (direction)
            {
                case copyDirection.EditDataFromDriver:
                    // Copying into the edit data always reports Success and leaves copyList as it
                    // is.
                    result = WriteToEditData(paramView, copyList);
                    break;
                case copyDirection.DriverFromEditData:
                    // Copying into the driver replaces copyList with only the rows written
                    // successfully, and that shorter list is returned for the refresh step.
                    result = WriteToDriver(ref copyList);
                    break;
            }

            // Shows the message that matches the status; Success shows nothing here.
            CheckAfterWrite(result);

            // The "copied all" notice appears only when the whole list was copied and nothing was
            // empty or failed.
            if (!_hasEditParam && result == copyStatus.Success)
            {
                // Example: with no edits and three parameters all written, the caller sees this
                // notice after CheckAfterWrite has shown nothing.
                ShowMessage("RES_ID_COPY_ALL_MESSAGE");
            }

            // 書込み後に比較を行うため戻り値を返す
            return copyList;
        }

        /// <summary>
        /// プログラムコピー
        /// </summary>
        /// <param name="direction">書込方向</param>
        /// <param name="itemList">表示ITEMリスト</param>
        /// <param name="copyList">書き込み対象ITEMリスト</param>
        /// <param name="programView">プログラム編集のコントローラー</param>
        public List<GridRowItem.ProgramItem> WriteProgram(copyDirection direction, List<GridRowItem.ProgramItem> itemList, List<GridRowItem.ProgramItem> copyList, Program programView)
        {
            // Unlike WriteParam and WritePoint, no edit flag is consulted here, so copyList is
            // always used exactly as the caller passed it.
            copyStatus result = copyStatus.Failure;
            switch (direction)
            {
                case copyDirection.EditDataFromDriver:
                    // Rows with an empty driver program are dropped from copyList, and the status
                    // becomes HasEmpty.
                    result = WriteToEditData(programView, ref copyList);
                    break;
                case copyDirection.DriverFromEditData:
                    // Collects rows whose programs were deleted from the driver because the edit
                    // side had none.
                    List<GridRowItem.ProgramItem> emptyList = new();
                    result = WriteToDriver(ref copyList, ref emptyList);

                    // ドライバから削除されたものは画面からも削除
                    foreach(var empty in emptyList)
                    {
                        // Removes deleted rows by reference from the caller's displayed list, so
                        // the caller's own list no longer shows them after this returns.
                        itemList.Remove(empty);
                    }
                    break;
            }

            // Deleted rows are not in the returned copyList, so the refresh step never re-reads
            // them.
            CheckAfterWrite(result);

            // 書込み後に比較を行うため戻り値を返す
            return copyList;
        }

        /// <summary>
        /// 指定点テーブルコピー
        /// </summary>
        /// <param name="direction">書込方向</param>
        /// <param name="itemList">表示ITEMリスト</param>
        /// <param name="copyList">書き込み対象ITEMリスト</param>
        /// <param name="pointView">指定点テーブル編集のコントローラー</param>
        public List<GridRowItem.PointTableItem> WritePoint(copyDirection direction, List<GridRowItem.PointTableItem> itemList, List<GridRowItem.PointTableItem> copyList, List<GridRowItem.PointTableItem> commonList, PointTableControl.PointTableControl pointView)
        {
            // Failure is the starting value, so a direction matching neither case shows the
            // write-error message.
            copyStatus result = copyStatus.Failure;
            switch (direction)
            {
                case copyDirection.EditDataFromDriver:
                    // In the edit-data direction only driver-side rows (IsDriver true) are
                    // sources; without edits every displayed driver row is taken, otherwise only
                    // the driver rows in the selection.
                    if (!_hasEditPoint)
                    {
                        // 編集データなければ書上
                        copyList = itemList.Where(x => x.IsDriver).ToList();
                    }
                    else
                    {
                        // 編集ありは点Noから取り直し
                        copyList = copyList.Where(x => x.IsDriver).ToList();
                    }

                    // 範囲チェックをしながら編集へコピー
                    GridRowItem.PointTableItem? common = copyList.FirstOrDefault(x => x.IsDriver && x.IsCommon)
                                                         ?? commonList.FirstOrDefault(x=>!x.IsDriver);
                    // The unit settings for range checks come from the first driver-side common
                    // row in copyList, or else from the first non-driver row of commonList;
                    // CheckRangePoint then drops out-of-range rows from copyList.
                    if (!CheckRangePoint(ref copyList, common, pointView))
                    {
                        // The skipped rows are already gone from copyList; the notice is
                        // informational and the copy continues with the rows that passed.
                        ShowMessage("RES_ID_COPY_SKIP_MESSAGE");
                    }

                    // Always reports Success, so after a skip the user sees the skip notice but no
                    // error.
                    result = WriteToEditData(pointView, copyList);
                    break;
                case copyDirection.DriverFromEditData:
                    // In the driver direction the sources are the edit-side rows (IsDriver false),
                    // chosen from all displayed rows or from the selection by the same edit flag.
                    if (!_hasEditPoint)
                    {
                        // 編集データなければ書上
                        copyList = itemList.Where(x => !x.IsDriver).ToList();
                    }
                    else
                    {
                        // 編集ありは点Noから取り直し
                        copyList = copyList.Where(x => !x.IsDriver).ToList();
                    }

                    // 範囲チェックをしながらドライバへコピー
                    GridRowItem.PointTableItem? remote = copyList.FirstOrDefault(x => !x.IsDriver && x.IsCommon)
                                                         ?? commonList.FirstOrDefault(x => x.IsDriver);
                    // remote is the first edit-side common row in copyList, or else the first
                    // driver row of commonList; it feeds both the range check and the mm
                    // conversion rule inside WritePointToDriver.
                    if (!CheckRangePoint(ref copyList, remote, pointView))
                    {
                        ShowMessage("RES_ID_COPY_SKIP_MESSAGE");
                    }

                    // Without point edits this returns HasEmpty at once and writes nothing, so the
                    // "copied all" notice below cannot appear in this direction.
                    result = WriteToDriver(ref copyList, remote);
                    break;
            }

            CheckAfterWrite(result);

            // Only reached with Success, which the edit-data direction always returns and the
            // driver direction returns only when edits exist and every write succeeded.
            if (!_hasEditPoint && result == copyStatus.Success)
            {
                ShowMessage("RES_ID_COPY_ALL_MESSAGE");
            }

            // 書込み後に比較を行うため戻り値を返す
            return copyList;
        }

        /// <summary>
        /// ドライババラメータ範囲チェック
        /// </summary>
        /// <param name="copyList">コピー予定一覧</param>
        /// <param name="common">共通設定</param>
        /// <param name="pointView">指定点編集コントローラー</param>
        private bool CheckRangePoint(ref List<GridRowItem.PointTableItem> copyList
            , GridRowItem.PointTableItem common, PointTableControl.PointTableControl pointView)
        {
            // With 65 or more rows every row is accepted unchecked and copyList is left as the
            // same list object.
            if (copyList.Count >= 65)
            {
                return true;
            }

            // Precondition: common is non-null, because its PointValue is read directly; a unit
            // value that is not an integer leaves 0 as the common unit passed to the range checks.
            int.TryParse(common.PointValue.Unit1Value, out int unit1);
            int.TryParse(common.PointValue.Unit2Value, out int unit2);

            // A new list is built, so a rejected row is simply never added; nothing is removed
            // from the caller's original list object.
            List<GridRowItem.PointTableItem> resultList = new List<GridRowItem.PointTableItem>();
            foreach (GridRowItem.PointTableItem item in copyList)
            {
                // Common rows skip every check, whatever their command value.
                if (item.IsCommon)
                {
                    // 共通設定は無条件で書込む
                    resultList.Add(item);
                    continue;
                }

                // A row whose CommandValue is not an integer never reaches resultList, so it is
                // silently dropped.
                if (int.TryParse(item.PointValue.CommandValue, out int command))
                {
                    string value1 = item.PointValue.Value1Value;
                    string value2 = item.PointValue.Value2Value;
                    // Inside this switch, continue moves on to the next row without adding the
                    // current one, while break leaves the switch and adds the row below.
                    switch (command)
                    {
                        case 0:     // OFF
                        case 1:     // 正転POS
                        case 2:     // 正転位置
                        case 3:     // 正転速度
                        case 4:     // 逆転POS
                        case 5:     // 逆転位置
                        case 6:     // 逆転速度
                            // 位置決め動作
                            if (!int.TryParse(item.PointValue.Unit1Value, out int unit1Value)
                                || !int.TryParse(item.PointValue.Unit2Value, out int unit2Value))
                            {
                                // A positioning row whose own unit values are not integers is
                                // dropped before any range check.
                                continue;
                            }

                            // Value1 is validated against the row's own unit plus the common unit,
                            // so the same text can pass or fail depending on the common row.
                            if (!pointView.CheckValue1Range(unit1Value, value1, unit1))
                            {
                                continue;
                            }
                            // Value2 is checked the same way with the second unit pair.
                            if (!pointView.CheckValue2Range(unit2Value, value2, unit2))
                            {
                                continue;
                            }
                            // Both range checks passed, so the row is added.
                            break;
                        case 7: // 停止
                            // Stop commands carry no values to check and are always kept.
                            break;
                        case 8: // 割出し
                            // Indexing rows are kept only when Value1 passes the segments range
                            // check.
                            if (!pointView.CheckSegmentsRange(value1))
                            {
                                continue;
                            }
                            break;
                        case 9: // 回転送り
                            // Rotation-feed rows are kept only when Value1 passes the gain range
                            // check.
                            if (!pointView.CheckGainRange(value1))
                            {
                                continue;
                            }
                            break;
                        case 10: // 原点復帰
                            // Commands 10 and 11 are kept without checks.
                            break;
                        case 11: // 外部入力点
                            break;
                        default:
                            // Any command outside 0–11 drops the row.
                            continue;
                    }
                    // Reached only for common rows (which continue earlier) or through a break in
                    // the switch.
                    resultList.Add(item);
                }
            }

            // リストが変わっていたらスキップ発生
            bool result = resultList.Count == copyList.Count;
            // Example: five rows come in and one has command 12, so resultList holds four rows,
            // false is returned and the caller's list now holds those four.
            copyList = resultList;

            return result;
        }

        /// <summary>
        /// パラメータを編集データへコピー
        /// </summary>
        /// <param name="targetView">パラメータ編集のコントローラー</param>
        /// <param name="copyList">書き込み対象ITEMリスト</param>
        private copyStatus WriteToEditData(ParamControl.ParamControl targetView, List<GridRowItem.ParamItem> copyList)
        {
            // Each parameter number is paired with its driver-side value; empty values are not
            // filtered here, so an empty driver value is passed to the editor as it is.
            List<(string, string)> inputTupple = copyList.Select(x => (x.No, x.DriverData)).ToList();
            targetView.SetParamData(inputTupple);

            // Success is always returned, so the edit-data direction for parameters never shows an
            // empty or error message.
            return copyStatus.Success;
        }

        /// <summary>
        /// プログラムを編集データへコピー
        /// </summary>
        /// <param name="targetView">プログラム編集のコントローラー</param>
        /// <param name="copyList">書き込み対象リスト</param>
        /// <returns></returns>
        private copyStatus WriteToEditData(Program targetView, ref List<GridRowItem.ProgramItem> copyList)
        {
            copyStatus status = copyStatus.Success;
            // Rows whose driver program is empty are removed through the ref parameter, so the
            // caller's list and the later refresh skip them, and the status becomes HasEmpty.
            if (copyList.Any(x => x.DriverCode == string.Empty))
            {
                // ドライバ情報が空のものは除去して進める
                copyList = copyList.Where(x => x.DriverCode != string.Empty).ToList();
                status = copyStatus.HasEmpty;
            }
            // Each program number is paired with the driver-side tuple (code text, display
            // control, and third item) handed to the program editor.
            List<(string, (string, Control?, string))> copyProgram = copyList.Select(x => (x.No, x.DriverProgramTupple)).ToList();
            targetView.SetProgramData(copyProgram);

            // Either Success or HasEmpty; this path has no failure case.
            return status;
        }

        /// <summary>
        /// 指定点テーブルを編集データへコピー
        /// </summary>
        /// <param name="targetView">指定点テーブル編集のコントローラー</param>
        /// <param name="copyList">書き込み対象リスト</param>
        /// <returns></returns>
        private copyStatus WriteToEditData(PointTableControl.PointTableControl targetView, List<GridRowItem.PointTableItem> copyList)
        {
            // Each point number is paired with the driver row's PointValue object and passed to
            // the point editor.
            List<(string, PointTableItem)> copyPoint = copyList.Select(x => (x.No, x.PointValue)).ToList();
            targetView.SetPointTableData(copyPoint);

            return copyStatus.Success;
        }

        /// <summary>
        /// パラメータをドライバへコピー
        /// </summary>
        /// <param name="copyList">書き込み対象ITEMリスト</param>
        private copyStatus WriteToDriver(ref List<GridRowItem.ParamItem> copyList)
        {
            // Despite its name, this list gathers the parameters written successfully, and it
            // becomes copyList when the method exits.
            List<GridRowItem.ParamItem> emptyList = new();
            bool failure = false;
            copyStatus status = copyStatus.Success;

            // The finally block replaces copyList on every exit, including an exception thrown
            // from a driver call, so the caller never sees rows that were not written.
            try
            {
                foreach (GridRowItem.ParamItem item in copyList)
                {
                    // A row whose number is not an integer is skipped without changing the status.
                    if (!int.TryParse(item.No, out int no))
                    {
                        continue;
                    }

                    // 空は書込まず一覧から除去して書込み
                    if (item.EditData == string.Empty)
                    {
                        // An empty edit value is neither written nor kept in the written list, and
                        // it marks the status as HasEmpty.
                        status = copyStatus.HasEmpty;
                        continue;
                    }

                    // The result has three states: true means written, false means a write error,
                    // and null means parameter 83 was deliberately not written.
                    bool? written = WriteParamToDriver(no, item.EditData);
                    if (written == false)
                    {
                        // A failed write does not stop the loop; the remaining parameters are
                        // still attempted.
                        failure = true;
                        continue;
                    }
                    if (written == null)
                    {
                        // A refused parameter 83 counts as neither failure nor success, so it
                        // leaves the status alone and is left out of the written list.
                        continue;
                    }

                    // Only rows reported as written reach the list that the refresh step will
                    // re-read from the driver.
                    emptyList.Add(item);
                }

                // Example: one empty row and one failed write give HasEmptyFailure; only empty
                // rows give HasEmpty; only failures give Failure.
                if (!failure)
                {
                    // 成功
                    return status;
                }

                if (status == copyStatus.HasEmpty)
                {
                    // 情報が空のデータがある＆書き込みエラー
                    return copyStatus.HasEmptyFailure;
                }

                // 書き込みエラー
                return copyStatus.Failure;
            }
            finally
            {
                // 書込実施一覧に設定
                copyList = emptyList;
            }
        }

        /// <summary>
        /// パラメータ1件をドライバへ書込む（83はサーボオフ・アラーム中は書込まない）
        /// </summary>
        /// <param name="no">パラメータNo.</param>
        /// <param name="value">書込む値</param>
        /// <returns>書込んだ:true 書込みエラー:false 書込まなかった:null</returns>
        public bool? WriteParamToDriver(int no, string value)
        {
            // Only parameter 83 goes through the mode gate; every other number goes straight to
            // the write.
            if (no == 83)
            {
                // The driver mode is read back before writing parameter 83.
                ValrivelCommResult modeResult = _valrivelComm.L21_ModeOut();
                // A mode readout that fails with anything other than an alarm returns null without
                // touching _prm83Result.
                if(modeResult.Result != CONNECT_RESULT.Success
                    && modeResult.Result != CONNECT_RESULT.OccurAlarm)
                {
                    return null;
                }

                // Mode "M5" or an alarm both mark parameter 83 as refused, which later makes
                // GetIsWrite83Param return false.
                if(modeResult.Value == Mode5
                    || modeResult.Result == CONNECT_RESULT.OccurAlarm)
                {
                    _prm83Result = storePrm83Result.NotStore;
                    return null;
                }

                // Set before the write is attempted, so Store stands even if the write below
                // fails.
                _prm83Result = storePrm83Result.Store;
            }

            // ドライバへ書込
            ValrivelCommResult result = _valrivelComm.L7_ParamDataIn(no, value, false);
            // An alarm reply counts as a successful write; any other non-success result returns
            // false.
            if (result.Result != CONNECT_RESULT.Success
                && result.Result != CONNECT_RESULT.OccurAlarm)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// パラメータ1件をドライバから読出す（20・27・87はRAMの値）
        /// </summary>
        /// <param name="no">パラメータNo.</param>
        /// <returns>読出し結果</returns>
        public ValrivelCommResult ReadParamFromDriver(int no)
        {
            // Used by GetParamItemList to read back values after a driver write.
            switch (no)
            {
                case 20:
                case 27:
                case 87:
                    // Parameters 20, 27 and 87 are read with the second argument set to true; all
                    // others use false.
                    return _valrivelComm.L9_ParamDataOut(no, true);
                default:
                    return _valrivelComm.L9_ParamDataOut(no, false);
            }
        }

        /// <summary>
        /// プログラムをドライバへコピー
        /// </summary>
        /// <param name="copyList">書き込み対象リスト</param>
        /// <param name="emptyList">ドライバから削除された用の返却リスト</param>
        private copyStatus WriteToDriver(ref List<GridRowItem.ProgramItem> copyList, ref List<GridRowItem.ProgramItem> emptyList)
        {
            // Gathers programs written successfully; deleted programs go to emptyList instead, and
            // the finally block assigns this list to copyList on every exit.
            List<GridRowItem.ProgramItem> targetList = new();
            bool failure = false;
            copyStatus status = copyStatus.Success;

            try
            {
                foreach (GridRowItem.ProgramItem item in copyList)
                {
                    // A row whose number is not an integer is skipped without being counted as a
                    // failure.
                    if (!int.TryParse(item.No, out int no))
                    {
                        continue;
                    }

                    // An empty edit program for a listed number means the driver's program is
                    // deleted.
                    if (item.EditCode == string.Empty)
                    {
                        // 画面未登録はドライバ削除
                        ValrivelCommResult emptyResult = _valrivelComm.L17_NcProgDel(no);
                        // For a deletion only Success counts; an alarm reply here counts as a
                        // failure, unlike the other driver calls in this class.
                        if (emptyResult.Result != CONNECT_RESULT.Success)
                        {
                            failure = true;
                            continue;
                        }
                        // A deleted row goes to emptyList, which WriteProgram uses to remove it
                        // from the display; it is not added to the written list.
                        emptyList.Add(item);
                        continue;
                    }

                    // 書込み対象プログラムが既に登録されているか
                    ValrivelCommResult registered = _valrivelComm.L13_NcProgNumDirectoryOut();
                    // The directory is read again for each program, so numbers deleted or written
                    // earlier in the same loop are reflected.
                    string[]? resisteredList = null;
                    // Replies of five characters or fewer leave the list null. Otherwise trailing
                    // whitespace is trimmed, the text is split on single spaces and the first
                    // token is dropped; for example "A B C " becomes B and C.
                    if (registered.Value.Length > 5)
                    {
                        resisteredList = registered.Value.TrimEnd().Split(" ").Skip(1).ToArray();
                    }

                    // プログラム一覧が取得できない or 更新エラーの場合は次のプログラムへ行く
                    if (registered.Result != CONNECT_RESULT.Success)
                    {
                        // A failed directory read counts as a failure and moves on to the next
                        // program; anything parsed from that reply is discarded.
                        failure = true;
                        continue;
                    }

                    // Pre-deletion and the write happen together in WriteProgramToDriver, and
                    // either one failing marks this row as failed.
                    if (!WriteProgramToDriver(no, item.EditCode, resisteredList))
                    {
                        failure = true;
                        continue;
                    }

                    // Only programs written successfully are re-read by GetProgramItemList.
                    targetList.Add(item);
                }

                if (!failure)
                {
                    // 成功
                    return status;
                }

                if (status == copyStatus.HasEmpty)
                {
                    // 情報が空のデータがある＆書き込みエラー
                    return copyStatus.HasEmptyFailure;
                }

                // 書き込みエラー
                return copyStatus.Failure;
            }
            finally
            {
                // 書込済一覧に設定
                copyList = targetList;
            }
        }

        /// <summary>
        /// プログラム1件をドライバへ書込む（登録済みの番号は削除してから書込む）
        /// </summary>
        /// <param name="no">プログラムNo.</param>
        /// <param name="ncCode">NCプログラム（"O番号;"から）</param>
        /// <param name="resisteredList">ドライバに登録済みのプログラムNo.</param>
        /// <returns>書込めたか</returns>
        public bool WriteProgramToDriver(int no, string ncCode, string[]? resisteredList)
        {
            // With a null list the program is written without first being deleted.
            if (resisteredList != null)
            {
                // The number is matched as its plain decimal text, so 5 matches the token "5" but
                // not "05".
                if (resisteredList.Contains(no.ToString()))
                {
                    // 削除２重コール対応
                    ValrivelCommResult r = _valrivelComm.L17_NcProgDel(no);
                    // A delete that replies with an alarm still counts as done and the write goes
                    // ahead.
                    if (r.Result != CONNECT_RESULT.Success
                        && r.Result != CONNECT_RESULT.OccurAlarm)
                    {
                        return false;
                    }
                }
            }

            // ドライバへ書込
            var result = _valrivelComm.L11_NcProgIn(ncCode);
            // The && binds tighter than ||, so the write fails when the result is neither Success
            // nor an alarm, or when the reply value is anything but "0", even on Success.
            if (result.Result != CONNECT_RESULT.Success && result.Result != CONNECT_RESULT.OccurAlarm || result.Value != "0")
            {
                return false;
            }

            // True only when the driver replied "0" to the program write.
            return true;
        }

        /// <summary>
        /// 指定点テーブルをドライバへコピー
        /// </summary>
        /// <param name="copyList">書き込み対象リスト</param>
        /// <param name="common">共通設定</param>
        private copyStatus WriteToDriver(ref List<GridRowItem.PointTableItem> copyList, GridRowItem.PointTableItem? common)
        {
            // Without point-table edits nothing is written and copyList is left unchanged;
            // HasEmpty makes CheckAfterWrite show the empty-data message.
            if (!_hasEditPoint)
            {
                return copyStatus.HasEmpty;
            }

            // Rows are added only after a successful write, and the finally block assigns this
            // list to copyList on every exit.
            List<GridRowItem.PointTableItem> targetList = new();
            bool failure = false;
            copyStatus status = copyStatus.Success;

            try
            {
                foreach (GridRowItem.PointTableItem item in copyList)
                {
                    // A number that does not parse leaves no as 0, so such a row is written to the
                    // parameters of point 0.
                    int.TryParse(item.No, out int no);
                    PointTableItem pointTableItem = item.PointValue;

                    if (item.IsCommon)
                    {
                        // A failed common write ends the whole loop (break), unlike the parameter
                        // and program loops, which carry on with later rows.
                        if (!WriteCommonPointToDriver(pointTableItem))
                        {
                            failure = true;
                            break;
                        }
                        targetList.Add(item);
                        continue;
                    }

                    // The common row's Unit1Value decides the mm conversion; a null common passes
                    // null, so only the row's own unit can trigger scaling.
                    if (!WritePointToDriver(no, pointTableItem, common?.PointValue?.Unit1Value))
                    {
                        failure = true;
                        // Rows after the failing point are not attempted, and rows already written
                        // stay written on the driver.
                        break;
                    }

                    targetList.Add(item);
                }

                // status is never changed in this loop, so the return is Success or Failure.
                if (!failure)
                {
                    // 成功
                    return status;
                }

                if (status == copyStatus.HasEmpty)
                {
                    // 情報が空のデータがある＆書き込みエラー
                    return copyStatus.HasEmptyFailure;
                }

                // 書き込みエラー
                return copyStatus.Failure;

            }
            finally
            {
                // 書込済一覧に設定
                copyList = targetList;
            }
        }

        /// <summary>
        /// 指定点テーブルの共通設定をドライバへ書込む（パラメータ197～199）
        /// </summary>
        /// <param name="pointTableItem">共通設定</param>
        /// <returns>書込めたか</returns>
        public bool WriteCommonPointToDriver(PointTableItem pointTableItem)
        {
            // Writes parameters 197, 198 and 199 in that order; any failure stops at once, and the
            // earlier writes remain on the driver.
            int nextPrm = startParamNo;
            ValrivelCommResult result;
            // 起動開始・（ブレーキ出力などでも使ってる）
            result = _valrivelComm.L7_ParamDataIn(nextPrm, pointTableItem.CommandValue, false);
            // An alarm reply counts as success here as well.
            if (result.Result != CONNECT_RESULT.Success
                && result.Result != CONNECT_RESULT.OccurAlarm)
            {
                return false;
            }

            // 短信・（ブレーキ出力などでも使ってる）
            nextPrm++;
            // Parameter 198 receives the common row's Unit1Value.
            result = _valrivelComm.L7_ParamDataIn(nextPrm, pointTableItem.Unit1Value, false);
            if (result.Result != CONNECT_RESULT.Success
                && result.Result != CONNECT_RESULT.OccurAlarm)
            {
                return false;
            }

            // ストローク量
            nextPrm++;
            // Parameter 199 receives Unit2Value.
            result = _valrivelComm.L7_ParamDataIn(nextPrm, pointTableItem.Unit2Value, false);
            if (result.Result != CONNECT_RESULT.Success
                && result.Result != CONNECT_RESULT.OccurAlarm)
            {
                return false;
            }
            // True only after all three parameters have been accepted.
            return true;
        }

        /// <summary>
        /// 指定点1件をドライバへ書込む（パラメータ200+5n～204+5n、mm・degは1000倍して書込む）
        /// </summary>
        /// <param name="no">点No.</param>
        /// <param name="pointTableItem">指定点</param>
        /// <param name="commonUnit1">共通設定の単位1</param>
        /// <returns>書込めたか</returns>
        public bool WritePointToDriver(int no, PointTableItem pointTableItem, string? commonUnit1)
        {
            ValrivelCommResult result;
            //　パラメータNO
            int nextPrm = startParamNo + 3;
            // Each point takes five consecutive parameters starting at 200 + 5 × no; for example
            // point 3 uses 215 (command), 216 (unit 1), 217 (unit 2), 218 (value 1) and 219 (value
            // 2).
            int pointPrm = nextPrm + (no * 5);
            // The command is written first for every command value, and a failure returns before
            // any other parameter is touched.
            result = _valrivelComm.L7_ParamDataIn(pointPrm, pointTableItem.CommandValue, false);
            if (result.Result != CONNECT_RESULT.Success
                && result.Result != CONNECT_RESULT.OccurAlarm)
            {
                return false;
            }

            // The match is on the command text, so " 1" or "01" fall into the default branch and
            // only the command is written.
            switch (pointTableItem.CommandValue)
            {
                // 割出し以外は全て書込
                case "0": // OFF 
                case "1": // 正転POS
                case "2": // 正転位置
                case "3": // 正転速度
                case "4": // 逆転POS
                case "5": // 逆転位置
                case "6": // 逆転速度
                    // Unit1
                    pointPrm++;
                    // Unit 1 goes to the second parameter of the point's block.
                    result = _valrivelComm.L7_ParamDataIn(pointPrm, pointTableItem.Unit1Value, false);
                    if (result.Result != CONNECT_RESULT.Success
                        && result.Result != CONNECT_RESULT.OccurAlarm)
                    {
                        return false;
                    }

                    // Unit2
                    pointPrm++;
                    // Unit 2 goes to the third parameter of the block.
                    result = _valrivelComm.L7_ParamDataIn(pointPrm, pointTableItem.Unit2Value, false);
                    if (result.Result != CONNECT_RESULT.Success
                        && result.Result != CONNECT_RESULT.OccurAlarm)
                    {
                        return false;
                    }

                    // Value 1 goes to the fourth parameter of the block.
                    pointPrm++;
                    // mm→μmの変換
                    string writeValue1 = pointTableItem.Value1Value;
                    // The && binds tighter than ||, so scaling applies when the row's unit 1 is
                    // "1", or when it is "0" and the common unit 1 is "1". Example: "2.5" becomes
                    // 2500 and is written as "2500", and "1.0004" is rounded by F0 to "1000".
                    if (pointTableItem.Unit1Value == "1"
                        || pointTableItem.Unit1Value == "0" && commonUnit1 == "1")
                    {
                        // Text that is not a number is written exactly as entered.
                        if (double.TryParse(pointTableItem.Value1Value, out double value1))
                        {
                            writeValue1 = (value1 * 1000).ToString("F0");
                        }
                    }

                    // Value1
                    result = _valrivelComm.L7_ParamDataIn(pointPrm, writeValue1, false);
                    if (result.Result != CONNECT_RESULT.Success
                        && result.Result != CONNECT_RESULT.OccurAlarm)
                    {
                        return false;
                    }

                    // mm→μmの変換
                    pointPrm++;
                    // Value 2 is multiplied by 1000 whenever it parses, whatever the units; for
                    // example "0.5" is written as "500".
                    string writeValue2 = pointTableItem.Value2Value;
                    if (double.TryParse(pointTableItem.Value2Value, out double value2))
                    {
                        writeValue2 = (value2 * 1000).ToString("F0");
                    }

                    // Value2
                    result = _valrivelComm.L7_ParamDataIn(pointPrm, writeValue2, false);
                    if (result.Result != CONNECT_RESULT.Success
                        && result.Result != CONNECT_RESULT.OccurAlarm)
                    {
                        return false;
                    }
                    break;

                // 割出し
                case "8":
                // 回転送り
                case "9":
                    // 次のパラメータNo.へ飛ばす
                    pointPrm += 3;
                    // Value1
                    result = _valrivelComm.L7_ParamDataIn(pointPrm, pointTableItem.Value1Value, false);
                    if (result.Result != CONNECT_RESULT.Success
                        && result.Result != CONNECT_RESULT.OccurAlarm)
                    {
                        return false;
                    }
                    break;
                default:
                    // Commands 7, 10, 11 and any other value write only the command parameter.
                    break;
            }

            return true;
        }

        /// <summary>
        /// パラメータコピー後の処理
        /// </summary>
        /// <param name="direction">書込方向</param>
        /// <param name="itemList">表示ITEMリスト</param>
        /// <param name="copyList">書き込み対象ITEMリスト</param>
        public List<GridRowItem.ParamItem> GetParamItemList(List<GridRowItem.ParamItem> itemList, List<GridRowItem.ParamItem> copyList, C1.WPF.FlexGrid.C1FlexGrid grid, copyDirection direction)
        {
            // In the driver direction the calling thread is blocked for one second before values
            // are read back.
            if (direction == copyDirection.DriverFromEditData)
            {
                // ドライバ書込み後は少し待つ
                System.Threading.Thread.Sleep(1000);
            }

            // The grid is re-bound to itemList before the loop, so the row lookups below search
            // rows that belong to this list.
            grid.ItemsSource = itemList;
            foreach (GridRowItem.ParamItem item in copyList)
            {
                // Rows are matched by number, and the first displayed row with that number is
                // updated.
                GridRowItem.ParamItem? targetItem = itemList.FirstOrDefault(x => x.No == item.No);
                if (targetItem == null)
                {
                    continue;
                }

                if (direction == copyDirection.DriverFromEditData)
                {
                    // A number that does not parse skips the read-back, so that row is left
                    // uncompared.
                    if (!int.TryParse(item.No, out int no))
                    {
                        continue;
                    }
                    // ドライバは設定の再取得を行う
                    ValrivelCommResult reseltData = ReadParamFromDriver(no);

                    // A failed read-back leaves the driver column unchanged and skips the
                    // comparison for that row.
                    if (reseltData.Result != CONNECT_RESULT.Success)
                    {
                        continue;
                    }

                    // The driver column shows what the driver reports after the write, not the
                    // value that was sent.
                    targetItem.SetDriverData(reseltData.Value);
                }
                else
                {
                    // In the edit-data direction no driver I/O happens; the driver value is copied
                    // into the edit column.
                    targetItem.SetEditData(item.DriverData);
                }

                // The row is compared again, so its highlight reflects the new values.
                targetItem.CompareParam();

                // リストを登録し直す
                Row? row = grid.Rows.FirstOrDefault(x => x.DataItem == targetItem);
                // The grid's row index is used as the index into itemList, which relies on the
                // grid showing itemList in its own order.
                if (row != null)
                {
                    itemList[row.Index] = targetItem;
                }
            }

            // The same list object passed in is returned, with its rows updated in place.
            return itemList;
        }

        /// <summary>
        /// プログラムコピー後の処理
        /// </summary>
        /// <param name="direction">書込方向</param>
        /// <param name="itemList">表示ITEMリスト</param>
        /// <param name="copyList">書き込み対象ITEMリスト</param>
        public List<GridRowItem.ProgramItem> GetProgramItemList(List<GridRowItem.ProgramItem> itemList, List<GridRowItem.ProgramItem> copyList, C1.WPF.FlexGrid.C1FlexGrid grid, copyDirection direction)
        {
            // Same one-second wait as the parameter refresh, and only for the driver direction.
            if (direction == copyDirection.DriverFromEditData)
            {
                // ドライバ書込み後は少し待つ
                System.Threading.Thread.Sleep(1000);
            }

            // The grid is re-bound to itemList so the row lookups below match this list.
            grid.ItemsSource = itemList;
            foreach (GridRowItem.ProgramItem item in copyList)
            {
                GridRowItem.ProgramItem? targetItem = itemList.FirstOrDefault(x => x.No == item.No);
                if (targetItem == null)
                {
                    continue;
                }

                if (direction == copyDirection.DriverFromEditData)
                {
                    if (!int.TryParse(item.No, out int no))
                    {
                        continue;
                    }
                    // ドライバは設定の再取得を行う
                    ValrivelCommResult reseltData = _valrivelComm.L12_NcProgOut(no);
                    // The program is read back and accepted only when it exactly equals the code
                    // that was written; otherwise the row keeps its old driver column and is not
                    // compared again.
                    if (reseltData.Result != CONNECT_RESULT.Success
                        || item.EditCode != reseltData.Value)
                    {
                        continue;
                    }

                    // On a match, the driver column is filled from the edit tuple's second and
                    // third items rather than from the text read back.
                    targetItem.SetDriverData(item.EditProgramTupple.Item2, item.EditProgramTupple.Item3);
                }
                else
                {
                    // In the edit-data direction the edit column takes the driver tuple's second
                    // and third items.
                    targetItem.SetEditData(item.DriverProgramTupple.Item2, item.DriverProgramTupple.Item3);
                }
                // Runs only for rows that got through the checks above.
                targetItem.CompareProgram();

                // リストを登録し直す
                Row? row = grid.Rows.FirstOrDefault(x => x.DataItem == targetItem);
                if (row != null)
                {
                    itemList[row.Index] = targetItem;
                }
            }

            return itemList;
        }

        /// <summary>
        /// 指定点テーブルコピー後の処理
        /// </summary>
        /// <param name="direction">書込方向</param>
        /// <param name="itemList">表示ITEMリスト</param>
        /// <param name="copyList">書き込み対象ITEMリスト</param>
        public List<GridRowItem.PointTableItem> GetPointItemList(List<GridRowItem.PointTableItem> itemList, List<GridRowItem.PointTableItem> copyList, C1.WPF.FlexGrid.C1FlexGrid grid, copyDirection direction)
        {
            if (direction == copyDirection.DriverFromEditData)
            {
                // ドライバ書込み後は少し待つ
                System.Threading.Thread.Sleep(1000);
            }

            grid.ItemsSource = itemList;
            foreach (GridRowItem.PointTableItem item in copyList)
            {
                // Each point number has a driver row and an edit row, and both must be present for
                // the number to be refreshed.
                GridRowItem.PointTableItem? driverItem = itemList.FirstOrDefault(x => x.No == item.No && x.IsDriver);
                GridRowItem.PointTableItem? inputItem = itemList.FirstOrDefault(x => x.No == item.No && !x.IsDriver);
                if (driverItem == null || inputItem == null)
                {
                    continue;
                }

                // By default the driver row's values are copied into the edit row, which is the
                // edit-data direction.
                PointTableItem? reseltData = driverItem.PointValue;
                GridRowItem.PointTableItem targetItem = inputItem;
                // The common row is handled apart from ordinary points because its values live in
                // parameters 197 to 199.
                if (driverItem.IsCommon)
                {
                    if (direction == copyDirection.DriverFromEditData)
                    {
                        // Without point edits the method returns at once, and any later rows in
                        // copyList are not refreshed; the driver write wrote nothing in that case
                        // either.
                        if (!_hasEditPoint)
                        {
                            return itemList;
                        }
                        targetItem = driverItem;

                        // In the driver direction the common settings are read back into a fresh
                        // object and shown on the driver row; a failed read skips the row.
                        reseltData = ReadCommonPointTable(new PointTableItem());
                        if (reseltData == null)
                        {
                            continue;
                        }
                    }

                    targetItem.SetCommonData(reseltData);
                    // The comparison always runs from the driver row against the edit row,
                    // whichever row was updated.
                    driverItem.CompareCommonPoint(inputItem);

                }
                else
                {
                    // In the driver direction the driver row becomes the target and its values are
                    // re-read from the driver.
                    if (direction == copyDirection.DriverFromEditData)
                    {
                        targetItem = driverItem;
                        // A number that does not parse skips this row.
                        if (!int.TryParse(item.No, out int no))
                        {
                            continue;
                        }

                        // 短信選択方式
                        // ドライバは設定の再取得を行う
                        string? commonUnit1 = itemList.FirstOrDefault(x => x.IsCommon && x.IsDriver)?.PointValue?.Unit1Value;

                        // ドライバは設定の再取得を行う
                        reseltData = ReadPointTable(new PointTableItem(), no, commonUnit1);
                        // A null result means one of the point's reads failed, and the row is left
                        // as it was.
                        if (reseltData == null)
                        {
                            continue;
                        }
                    }

                    // 表の内容を更新
                    targetItem.SetData(reseltData);

                    // The driver row is compared against the edit row in both directions.
                    driverItem.ComparePoint(inputItem);
                }

                // リストを登録し直す
                Row? row = grid.Rows.FirstOrDefault(x => x.DataItem == targetItem);
                // The grid's row index is used as the list index, as in the other refresh methods.
                if (row != null)
                {
                    itemList[row.Index] = targetItem;
                }
            }

            // The same list object passed in is returned, updated in place.
            return itemList;
        }

        /// <summary>
        /// 指定点テーブル 共通設定からドライバデータ読出し
        /// </summary>
        /// <param name="pointData">読出し結果格納用</param>
        /// <returns>共通設定内容</returns>
        public PointTableItem? ReadCommonPointTable(PointTableItem pointData)
        {
            // 起動開始
            int prm = startParamNo;
            // Reads parameters 197, 198 and 199 in order; only Success counts here, so an alarm
            // reply returns null, unlike the writes, which accept alarms.
            ValrivelCommResult result = _valrivelComm.L9_ParamDataOut(prm, false);
            if (result.Result != CONNECT_RESULT.Success)
            {
                return null;
            }

            // pointData is filled step by step; on a later failure the partly filled object is
            // dropped because null is returned.
            pointData.CommandValue = result.Value;

            // 短信 ・ブレーキ出力
            prm++;
            // Parameter 198 fills Unit1Value.
            result = _valrivelComm.L9_ParamDataOut(prm, false);
            if (result.Result != CONNECT_RESULT.Success)
            {
                return null;
            }

            pointData.Unit1Value = result.Value;

            // ストローク量
            prm++;
            // Parameter 199 fills Unit2Value.
            result = _valrivelComm.L9_ParamDataOut(prm, false);
            if (result.Result != CONNECT_RESULT.Success)
            {
                return null;
            }

            // Value1Value and Value2Value of pointData are not touched by this method.
            pointData.Unit2Value = result.Value;

            // 取得結果を返す
            return pointData;
        }

        /// <summary>
        /// 指定点テーブル ドライバデータ読出し
        /// </summary>
        /// <param name="pointData">読出し結果格納用</param>
        /// <param name="pointNo">点No.</param>
        /// <param name="commonUnit1">共通設定Unit1</param>
        /// <returns>指定点テーブル内容</returns>
        public PointTableItem? ReadPointTable(PointTableItem pointData, int pointNo, string? commonUnit1)
        {
            // パラメータNO
            int prm = startParamNo + 3 + (5 * pointNo);
            // The block address matches WritePointToDriver, for example point 2 starts at 197 + 3
            // + 10 = 210.
            ValrivelCommResult result = _valrivelComm.L9_ParamDataOut(prm, false);
            if (result.Result == CONNECT_RESULT.Success)
            {
                pointData.CommandValue = result.Value;
            }
            // Any read that is not Success, including an alarm, ends the read with null.
            if (result.Result != CONNECT_RESULT.Success)
            {
                return null;
            }

            // The command just read chooses which of the block's parameters are read next.
            switch (pointData.CommandValue)
            {
                // 割出し以外は全て書込
                case "0": // OFF 
                case "1": // 正転POS
                case "2": // 正転位置
                case "3": // 正転速度
                case "4": // 逆転POS
                case "5": // 逆転位置
                case "6": // 逆転速度
                    // Unit1
                    prm++;
                    // Unit 1 is read from the second parameter of the block.
                    result = _valrivelComm.L9_ParamDataOut(prm, false);
                    if (result.Result == CONNECT_RESULT.Success)
                    {
                        pointData.Unit1Value = result.Value;
                    }
                    if (result.Result != CONNECT_RESULT.Success)
                    {
                        return null;
                    }

                    // Unit2
                    prm++;
                    // Unit 2 is read from the third parameter of the block.
                    result = _valrivelComm.L9_ParamDataOut(prm, false);
                    if (result.Result == CONNECT_RESULT.Success)
                    {
                        pointData.Unit2Value = result.Value;
                    }
                    if (result.Result != CONNECT_RESULT.Success)
                    {
                        return null;
                    }

                    // Value1
                    prm++;
                    result = _valrivelComm.L9_ParamDataOut(prm, false);
                    if (result.Result == CONNECT_RESULT.Success)
                    {
                        // The same unit rule as the write decides whether Value 1 is divided by
                        // 1000; for example 2500 becomes "2.5" and 1234 becomes "1.234" with the
                        // 0.### format.
                        if (pointData.Unit1Value == "1"
                            || pointData.Unit1Value == "0" && commonUnit1 == "1")
                        {
                            // When the raw value does not parse in the scaled case, Value1Value is
                            // left unchanged.
                            if (double.TryParse(result.Value, out double value1))
                            {
                                pointData.Value1Value = (value1 / 1000).ToString("0.###");
                            }
                        }
                        else
                        {
                            // In the unscaled case the raw text is stored as read.
                            pointData.Value1Value = result.Value;
                        }
                    }
                    if (result.Result != CONNECT_RESULT.Success)
                    {
                        return null;
                    }

                    // Value2
                    prm++;
                    result = _valrivelComm.L9_ParamDataOut(prm, false);
                    // Value 2 is always divided by 1000 when it parses and keeps at most two
                    // decimals, so 1234 is shown as "1.23"; raw text that does not parse leaves
                    // Value2Value unchanged.
                    if (result.Result == CONNECT_RESULT.Success && double.TryParse(result.Value, out double value2))
                    {
                        pointData.Value2Value = (value2 / 1000).ToString("0.##");
                    }
                    if (result.Result != CONNECT_RESULT.Success)
                    {
                        return null;
                    }
                    break;
                case "8":
                case "9":
                    // 割出し
                    // 回転送り
                    // 次のパラメータNo.へ飛ばす
                    prm += 3;
                    // Indexing and rotation-feed points read only the fourth parameter of the
                    // block, unscaled, into Value1Value.
                    result = _valrivelComm.L9_ParamDataOut(prm, false);
                    if (result.Result == CONNECT_RESULT.Success)
                    {
                        pointData.Value1Value = result.Value;
                    }
                    if (result.Result != CONNECT_RESULT.Success)
                    {
                        return null;
                    }
                    break;
                default:
                    // Other commands read nothing beyond the command itself.
                    break;
            }

            // Returns the same object passed in, now filled.
            return pointData;
        }

        /// <summary>
        /// コピー後の処理
        /// </summary>
        /// <param name="status">処理ステータス</param>
        private void CheckAfterWrite(copyStatus status)
        {
            // Success shows nothing; HasEmptyFailure shows the save-error box first and the
            // empty-data box second.
            switch (status)
            {
                case copyStatus.HasEmpty:
                    ShowMessage("RES_ID_NOT_COPY_EMPTY_MESSAGE");
                    break;
                case copyStatus.Failure:
                    ShowMessage("RES_ID_SAVE_ERR_MESSAGE");
                    break;
                case copyStatus.HasEmptyFailure:
                    ShowMessage("RES_ID_SAVE_ERR_MESSAGE");
                    ShowMessage("RES_ID_NOT_COPY_EMPTY_MESSAGE");
                    break;
            }
        }

        /// <summary>
        /// メッセージを表示
        /// </summary>
        /// <param name="msg">表示メッセージ</param>
        private void ShowMessage(string msg)
        {
            // Modal box owned by the main window; the key is translated through the resource
            // manager, and the call blocks until the user closes it.
            MessageBox.Show(Application.Current.MainWindow, _resource.getLanguage(msg), AppName);
        }

        /// <summary>
        /// 確認メッセージを表示
        /// </summary>
        /// <param name="msg">表示メッセージ</param>
        private MessageBoxResult GetShowMessage(string msg)
        {
            // OK/Cancel warning box; callers test only for Cancel, so any other result lets the
            // operation continue.
            return MessageBox.Show(Application.Current.MainWindow, _resource.getLanguage(msg)
                                    , AppName, MessageBoxButton.OKCancel, MessageBoxImage.Warning);
        }
    }
}
