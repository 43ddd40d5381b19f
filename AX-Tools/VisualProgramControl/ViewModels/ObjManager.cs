/*
 * Keeps the ordered list of blocks shown in a placement area, together with the loop blocks (each
 * holding a MoveList of the blocks inside it), the current selection, a copy buffer, drag copies
 * and an undo history. Selection methods fill _targetObjList, and the insert methods put the
 * selected blocks into ObjSetAreaList at an index taken from their Y position, joining each
 * non-loop block to the loops whose vertical span covers it. While dragging, SetTempList takes a
 * snapshot of the area list, and UpdatePositionY and UpdateTempPosition shift Y values in that
 * snapshot to preview where blocks will land. UpdateObjPosition then stacks every block from
 * FirstObjTop, and UpdateBlockNum renumbers them with each loop counted as its end marker. The
 * check methods and OpacityConverter use limits of 100 and 90 on those numbers.
 */
using ControlLIbrary.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using VisualProgramControl.Views;

namespace VisualProgramControl.ViewModels
{
    /// <summary>
    /// ObjSetAreaList order is display order, and each loop block sits both in ObjSetAreaList and
    /// in _loopObjList; its contained blocks are also ordinary entries of ObjSetAreaList.
    /// </summary>
    public class ObjManager
    {
        /// <summary>
        /// Y given to the first block by UpdateObjPosition; every later block is stacked below it.
        /// </summary>
        public double FirstObjTop { get; set; }
        /// <summary>
        /// X given to every block by UpdateObjPosition, and added to the widest block width in
        /// GetMaxPointX.
        /// </summary>
        public double ObjLeftMargin { get; set; }
        private const int TOP_MARGIN = 0;

        /// <summary>
        /// キャンバスに登録したドラッグ中のドラッグオブジェクト
        /// </summary>
        private MainViewModel _dummyObj;

        /// <summary>
        /// 個別ブロックのドラッグ オブジェクト（ゴミ箱のVMを複数格納）
        /// </summary>
        private List<MainViewModel> _dummyTrashList;

        /// <summary>
        /// 操作履歴用の一時オブジェクト
        /// </summary>
        private DoObj _tempUndoObj;

        /// <summary>
        /// 1つ目の選択インデックス数
        /// </summary>
        private int _firstSelectIndex;

        /// <summary>
        /// ブロック配置エリアのオブジェクト群
        /// </summary>
        public ObservableCollection<MainViewModel> ObjSetAreaList { get; set; }

        /// <summary>
        /// コピー用リスト
        /// </summary>
        private List<MainViewModel> _copyList = new List<MainViewModel>();

        /// <summary>
        /// ループオブジェクトのリスト
        /// </summary>
        private List<MainViewModel> _loopObjList = new List<MainViewModel>();

        /// <summary>
        /// ブロック配置エリアで選択されたオブジェクト群
        /// </summary>
        private List<MainViewModel> _targetObjList = new List<MainViewModel>();
        /// <summary>
        /// Returns the live list, not a copy. SetTargetObjList replaces the field with a new list,
        /// so a reference taken before that call no longer follows the selection.
        /// </summary>
        public List<MainViewModel> TargetObjList { get { return _targetObjList; } }

        /// <summary>
        /// ドラッグ中に使用する一時リスト
        /// </summary>
        private List<MainViewModel> _tempList = new List<MainViewModel>();

        /// <summary>
        /// hisを管理するクラス
        /// </summary>
        private BlockHis _blockHis = new BlockHis();

        /// <summary>
        /// Only the area list is created here; _dummyObj and _dummyTrashList stay null until
        /// CreateDummy or CreateTrashDummy runs.
        /// </summary>
        public ObjManager()
        {
            ObjSetAreaList = new ObservableCollection<MainViewModel>();
        }

        /// <summary>
        /// 全部のリストクリア
        /// </summary>
        public void Clear()
        {
            ObjSetAreaList.Clear();

            // Each loop's MoveList is emptied before the loop list is dropped, so a loop view
            // model still referenced elsewhere does not keep its old contents. The copy buffer,
            // temp list and history are left as they are.
            foreach (var item in LoopObjList)
            {
                item.MoveList.Clear();
            }
            LoopObjList.Clear();

            ClearTargetObjList();
        }

        /// <summary>
        /// Null before CreateDummy and after DeleteDummy.
        /// </summary>
        public MainViewModel DummyObj { get { return _dummyObj; } }

        /// <summary>
        /// Hisのあるクラス
        /// </summary>
        public BlockHis BlockHis { get { return _blockHis; } }

        /// <summary>
        /// ループオブジェクトのリスト（パブリック、参照渡しのためメモリの膨張を防ぐ）
        /// </summary>
        public List<MainViewModel> LoopObjList { get { return _loopObjList; } }
        /// <summary>
        /// Null before CreateTrashDummy and after DeleteTrashDummy; it holds each top-level trash
        /// copy followed by copies of its contained blocks.
        /// </summary>
        public List<MainViewModel> DummyTrashList { get { return _dummyTrashList; } }

        /// <summary>
        /// ブロック配置エリアで選択されたオブジェクト群をクリアにする
        /// </summary>
        public void ClearTargetObjList()
        {
            _targetObjList.Clear();
        }

        /// <summary>
        /// コピー
        /// </summary>
        public void Copy()
        {
            // ToList fixes which blocks are in the buffer at this moment, so later selection
            // changes do not alter it; the view models themselves are copied only when pasted.
            _copyList = _targetObjList.ToList();
        }

        /// <summary>
        /// 貼り付け
        /// </summary>
        public void Paste()
        {
            // Each paste deep-copies the buffer again, so repeated pastes give separate objects.
            // They are appended at the end of the area, and loop blocks are left out.
            AddObjSetAreaList(_copyList);
        }

        /// <summary>
        /// 複製
        /// </summary>
        public void Duplicate()
        {
            // Same as Paste, but it works from the current selection instead of the copy buffer.
            AddObjSetAreaList(_targetObjList);
        }

        public void SaveDoObj(DoObj.DoOpe ope, List<TrashViewModel> trashList)
        {
            // Records the operation into history immediately, unlike the CreateTempDoObj /
            // SaveTmpObj pair.
            DoObj obj = new DoObj(ope, ObjSetAreaList, trashList);
            _blockHis.AddHis(obj);
        }

        /// <summary>
        /// DoObjの一時保存をするメソッド
        /// </summary>
        /// <param name="ope"></param>
        public void CreateTempDoObj(DoObj.DoOpe ope, List<TrashViewModel> trashList)
        {
            // Builds the record from the area and trash lists as they are before an operation;
            // SaveTmpObj later commits it, or ClearTempDoObj discards it.
            _tempUndoObj = new DoObj(ope, ObjSetAreaList, trashList);
        }

        /// <summary>
        /// Undo spaceの保存用リスト_tempUndoObjに保存
        /// </summary>
        /// <param name="ope"></param>
        public void SaveTmpObj(DoObj.DoOpe ope = DoObj.DoOpe.Move)
        {
            // Without a prior CreateTempDoObj there is nothing to commit.
            if (_tempUndoObj == null)
            {
                return;
            }
            // The operation given here overrides the one passed to CreateTempDoObj; it defaults to
            // Move.
            _tempUndoObj.Ope = ope;
            _blockHis.AddHis(_tempUndoObj);
        }

        /// <summary>
        /// DoObjの一時保存をクリアするメソッド
        /// </summary>
        public void ClearTempDoObj()
        {
            _tempUndoObj = null;
        }

        public bool CheckBlockNum(bool isSelectArea = false)
        {
            // The limit is 100 blocks. For the select area, true already at 100 (no room for one
            // more); otherwise only above 100. Example: with 100 blocks it returns true for the
            // select area and false otherwise.
            if (isSelectArea)
                return 100 <= ObjSetAreaList.Count;
            else
                return 100 < ObjSetAreaList.Count;
        }

        public bool CheckTrashAddNum(TrashViewModel trashViewModel)
        {
            if (trashViewModel == null) { return false; }
            // True when adding the trash group would pass 100: 95 blocks plus 6 gives 101, so
            // true; 95 plus 5 gives 100, so false. A null group is never over.
            return 100 < ObjSetAreaList.Count + trashViewModel.BlockCount;
        }

        /// <summary>
        /// 100ブロック以上削除するメソッド
        /// </summary>
        public void DeleteBlockOver(List<MainViewModel> overList = null)
        {
            if (overList == null)
            {
                // Without a list, the blocks numbered above 100 by the last UpdateBlockNum are
                // removed.
                overList = GetBlockOverList(100);
            }
            for (int i = 0; i < overList.Count; i++)
            {
                // It walks a separate list, so removing entries from ObjSetAreaList does not
                // disturb the loop; RemoveList also detaches each block from any loop.
                DeleteObj(overList[i]);
            }
        }

        /// <summary>
        /// ブロック置き場のオブジェクト群にオブジェクトを追加
        /// </summary>
        /// <param name="list"></param>
        private void AddObjSetAreaList(List<MainViewModel> list)
        {
            // Appends deep copies at the end of the area. Loop copies are dropped, and the copied
            // blocks are not joined to any loop's MoveList.
            for (int i = 0; i < list.Count; i++)
            {
                // The cast selects the DeepCopy overload that takes an Action, passing no
                // callback.
                var addObj = list[i].DeepCopy((Action)null);
                if (!addObj.IsLoop)
                {
                    ObjSetAreaList.Add(addObj);
                }
            }
        }

        /// <summary>
        /// ブロック置き場のオブジェクトに新たに配置する
        /// </summary>
        public void AddObjSetAreaList(bool isSample = false)
        {
            // An empty selection inserts nothing.
            if (_targetObjList.Count == 0)
            {
                return;
            }
            // The whole selection goes in before the first block whose Y is at or below the first
            // selected block's Y.
            int addIndex = GetAddIndex(_targetObjList[0].PointY);
            AddObjSetAreaList(isSample, addIndex, _targetObjList);
        }

        /// <summary>
        /// ブロック置き場のオブジェクトに新たに配置する
        /// </summary>
        private void AddObjSetAreaList(bool isSample, int addIndex, List<MainViewModel> addObjList)
        {
            // Inserts the blocks one after another from addIndex, keeping their order. A loop
            // block in the group is put in _loopObjList before later blocks are tested, so those
            // later blocks can join it, while earlier ones cannot.
            for (int i = 0; i < addObjList.Count; i++)
            {
                var addObj = addObjList[i];
                ObjSetAreaList.Insert(addIndex + i, addObj);
                if (addObj.IsLoop)
                {
                    _loopObjList.Add(addObj);
                }
                else
                {
                    // In sample mode, each block is tested against loops at its own Y.
                    var pointY = addObjList[i].PointY;
                    if (!isSample)
                    {
                        // A group with no loop is tested at its first block's Y, so the whole
                        // group joins the same loops. Example: blocks at Y 200, 240 and 280 are
                        // all tested at 200.
                        if (addObjList.Any(x => x.IsLoop) == false)
                        {
                            pointY = addObjList[0].PointY;
                        }
                    }
                    AddObjMoveList(addObj, pointY, isSample);
                }
            }
        }

        /// <summary>
        /// Undo/Redo時に実施
        /// </summary>
        /// <param name="undoObjList"></param>
        public void UndoObjSetAreaList(List<MainViewModel> undoObjList)
        {
            // Clear empties the area, loops and selection first. The blocks are then put back from
            // index 0, and loop membership is rebuilt from their Y positions.
            Clear();
            AddObjSetAreaList(false, 0, undoObjList);
        }

        /// <summary>
        /// リストのあらたに作成する
        /// </summary>
        /// <param name="frame"></param>
        public void SetTargetObjList(Rect frame)
        {
            // Picks the blocks whose (PointX, PointY) point lies in the rectangle, in area order.
            List<MainViewModel> targetObjList = ObjSetAreaList.Where(i => frame.Contains(i.PointX, i.PointY)).ToList();
            if (targetObjList.Count < 1)
            {
                ClearTargetObjList();
                return;
            }
            // If the picked range starts inside a loop but ends outside it, the loop block and its
            // whole contents are put in front so the loop is not split. Only the first such loop
            // is handled.
            foreach (var loop in _loopObjList)
            {
                var containsStart = loop.MoveList.Contains(targetObjList[0]);
                var containsEnd = loop.MoveList.Contains(targetObjList[targetObjList.Count - 1]);
                if (containsStart && !containsEnd)
                {
                    targetObjList.Insert(0, loop);
                    targetObjList.InsertRange(1, loop.MoveList);
                    break;
                }
            }
            // If any loop is in the selection, the first one's contents are added so it moves as a
            // unit.
            var endLoop = targetObjList.FirstOrDefault(i => i.IsLoop)?.MoveList;
            if (endLoop != null)
            {
                targetObjList.AddRange(endLoop);
            }
            // Distinct removes repeats and keeps first-seen order. Example: area [A, L, B, C, D]
            // with L holding B and C, and the rectangle covering C and D: [C, D] becomes [L, B, C,
            // C, D], then [L, B, C, C, D, B, C], and finally [L, B, C, D].
            _targetObjList = targetObjList.Distinct().ToList();
        }

        /// <summary>
        /// ブロック配置エリアで選択されたオブジェクト群に、選択されたオブジェクトを登録する
        /// </summary>
        /// <param name="obj"></param>
        public void AddTargetObjList(MainViewModel obj)
        {
            // A block already selected is not added twice.
            if (_targetObjList.Contains(obj))
            {
                return;
            }
            _targetObjList.Add(obj);
        }

        /// <summary>
        /// ブロック配置エリアで選択されたオブジェクト群に、選択されたオブジェクトを登録する
        /// </summary>
        /// <param name="obj"></param>
        public void AddTargetObjList(MainViewModel obj, int addIndex)
        {
            if (_targetObjList.Contains(obj))
            {
                return;
            }
            // A block already selected is skipped; otherwise addIndex must lie from 0 to the
            // list's Count.
            _targetObjList.Insert(addIndex, obj);
        }

        /// <summary>
        /// リストのあらたに作成する
        /// </summary>
        /// <param name="selectObjMoveList"></param>
        public void AddTargetObjList(List<MainViewModel> selectObjMoveList)
        {
            // Adds in the given order, skipping blocks already selected.
            for (int i = 0; i < selectObjMoveList.Count; i++)
            {
                AddTargetObjList(selectObjMoveList[i]);
            }
        }

        /// <summary>
        /// ブロック配置エリアで選択されたオブジェクト群にダミーオブジェクトを登録する
        /// </summary>
        public void AddTargetObjList()
        {
            // Selects the drag copy made by CreateDummy.
            AddTargetObjList(_dummyObj);
        }

        /// <summary>
        /// ドラッグ オブジェクトを作成するメソッド
        /// </summary>
        /// <param name="obj"></param>
        public MainViewModel CreateObj(MainViewModel obj, IBlock block, int n, Action SaveChangeMethod)
        {
            // Returns a new copy without adding it to any list.
            return obj.DeepCopy(block, n, SaveChangeMethod);
        }

        /// <summary>
        /// ドラッグ オブジェクトを作成するメソッド
        /// </summary>
        /// <param name="obj"></param>
        public void CreateDummy(Size size, Point mousePt, MainViewModel obj, Action SaveChangeMethod)
        {
            //オブジェクト群のサイズを計算 
            Size objSize = obj.GetSize(size);

            //ドラッグ オブジェクトの初期化
            _dummyObj = obj.DeepCopy(objSize, mousePt, SaveChangeMethod, 0);
        }

        /// <summary>
        /// ドラッグ オブジェクトを削除するメソッド
        /// </summary>
        public void DeleteDummy()
        {
            // UpdateDummy and UpdatePositionY read this field's members, so they need CreateDummy
            // to run again before use.
            _dummyObj = null;
        }

        /// <summary>
        /// ドラッグ オブジェクトを更新するメソッド
        /// </summary>
        /// <param name="mousePt"></param>
        public void UpdateDummy(Point mousePt)
        {
            // Only the vertical position follows the mouse; X is kept.
            _dummyObj.PointY = mousePt.Y;
        }

        /// <summary>
        /// ゴミ箱のドラッグ オブジェクトを更新するメソッド
        /// </summary>
        /// <param name="mousePt"></param>
        public void UpdateTrashDummy(Point mousePt)
        {
            // Restacks the trash copies under the mouse. After a loop, Y also gets the loop's
            // extra height, and i skips its contained copies, which stay where CreateTrashDummy
            // put them. Example: mouse at 100 and [A h30, L h40 Y60 with 2 contents, m1, m2, B]: A
            // goes to 100, L to 130, B to 230.
            double Y = 0;
            for (int i = 0; i < _dummyTrashList.Count; i++)
            {
                _dummyTrashList[i].PointY = mousePt.Y + Y;
                Y += _dummyTrashList[i].ObjSize.Height;
                if (_dummyTrashList[i].IsLoop)
                {
                    Y += _dummyTrashList[i].Y;
                    i += _dummyTrashList[i].MoveList.Count;
                }
            }
        }

        /// <summary>
        /// ゴミ箱のオブジェクトのドラッグ オブジェクトを作成するメソッド
        /// </summary>
        /// <param name="trashViewModel"></param>
        /// <param name="mousePt"></param>
        public void CreateTrashDummy(TrashViewModel trashViewModel, Point mousePt, Action SaveChangeMethod)
        {
            // Y stacks only the top-level copies; contained copies add nothing to it.
            double Y = 0;
            _dummyTrashList = new List<MainViewModel>();
            for (int i = 0; i < trashViewModel.BlockViewModelList.Count; i++)
            {
                var vm = trashViewModel.BlockViewModelList[i];
                var blockDummy = vm.DeepCopy(SaveChangeMethod);
                blockDummy.PointY = mousePt.Y + Y;
                _dummyTrashList.Add(blockDummy);
                Y += blockDummy.ObjSize.Height;

                List<MainViewModel> dummyMoveList = new List<MainViewModel>();
                if (vm.MoveList != null)
                {
                    for (int j = 0; j < vm.MoveList.Count; j++)
                    {
                        MainViewModel item = vm.MoveList[j];
                        var itemDummy = item.DeepCopy(SaveChangeMethod);
                        // Every contained copy gets the same Y, worked out from the source block
                        // rather than the mouse. Example: PointY 50, height 40, Y 60 and item
                        // height 30 give 50 + 20 + 60 - 30 = 100.
                        itemDummy.PointY = vm.PointY + vm.ObjSize.Height / 2 + vm.Y - itemDummy.ObjSize.Height;
                        dummyMoveList.Add(itemDummy);
                        _dummyTrashList.Add(itemDummy);
                    }
                    // The copied loop gets a MoveList of the new copies, so it does not share
                    // contents with the trash source.
                    blockDummy.MoveList = dummyMoveList;
                }
            }
        }


        public void AddTargetTrashObjList()
        {
            // Appends all trash copies in their flat order without a duplicate check;
            // CreateTrashDummy must have run.
            _targetObjList.AddRange(_dummyTrashList);
        }

        /// <summary>
        /// ドラッグ オブジェクトを削除するメソッド
        /// </summary>
        public void DeleteTrashDummy()
        {
            // After this, the trash drag methods need CreateTrashDummy again.
            _dummyTrashList = null;
        }

        private int GetTempListAddIndex()
        {
            // The index comes from ObjSetAreaList positions, which SetTempList copied into
            // _tempList in the same order.
            int addIndex = GetAddIndex(_dummyObj.PointY);
            _tempList.Insert(addIndex, _dummyObj);
            return addIndex;
        }

        private int TrashTempListAddIndex()
        {
            // All trash copies go in at consecutive positions, starting at the index found from
            // the first copy's Y.
            int addIndex = GetAddIndex(_dummyTrashList[0].PointY);
            for (int i = 0; i < _dummyTrashList.Count; i++)
            {
                _tempList.Insert(addIndex + i, _dummyTrashList[i]);
            }
            // Returns the index of the last inserted copy: with addIndex 3 and 4 copies, they take
            // 3 to 6 and 6 is returned.
            return (addIndex + _dummyTrashList.Count - 1);
        }

        /// <summary>
        /// 仮のリストのポジションを更新するメソッド
        /// </summary>
        public void UpdatePositionY()
        {
            int addIndex = GetTempListAddIndex();
            // Blocks after the inserted drag copy are pushed down by its height.
            UpdatePositionY(addIndex, _dummyObj.ObjSize.Height);
        }

        public void UpdateTrashPositionY()
        {
            // The height sums every trash copy, contained ones included.
            double height = 0.0;
            for (int i = 0; i < _dummyTrashList.Count; i++)
            {
                height += _dummyTrashList[i].ObjSize.Height;
            }
            int addIndex = TrashTempListAddIndex();
            UpdatePositionY(addIndex, height);
        }

        private void UpdatePositionY(int addIndex, double height)
        {
            // Only entries after addIndex move. Example: with addIndex 2 and height 40, entries
            // from 3 onward go down by 40.
            for (int i = (addIndex + 1); i < _tempList.Count; i++)
            {
                _tempList[i].PointY += height;
            }
        }

        /// <summary>
        /// 仮のリストを作成するメソッド
        /// </summary>
        public void SetTempList()
        {

            // The snapshot holds the same view model objects, so Y changes made through _tempList
            // move the blocks on screen; only the order is separate.
            _tempList = ObjSetAreaList.ToList();
        }

        /// <summary>
        /// 仮のリストをクリアするメソッド
        /// </summary>
        public void ClearTempList()
        {
            // Drops the preview order; it does not touch the area list.
            _tempList.Clear();
        }

        /// <summary>
        /// 1つ目の選択インデックスをセットするメソッド
        /// </summary>
        public void SetSelectIndex()
        {
            // With nothing selected, the range anchor is -1, so the next SelectRange uses the
            // clicked block as the anchor.
            if (_targetObjList.Count == 0)
            {
                _firstSelectIndex = -1;
                return;
            }

            // Gives -1 if the first selected block is not in the area.
            _firstSelectIndex = ObjSetAreaList.IndexOf(_targetObjList[0]);
        }

        /// <summary>
        /// 1つ目の選択インデックスをセットするメソッド
        /// </summary>
        public void SetSelectIndex(MainViewModel selectObj)
        {
            // Gives -1 if the block is not in the area.
            _firstSelectIndex = ObjSetAreaList.IndexOf(selectObj);
        }

        /// <summary>
        /// 範囲選択のリストをセットするメソッド
        /// </summary>
        public void SelectRange(MainViewModel selectObj)
        {
            // Selects from the anchor set by SetSelectIndex to the clicked block.
            int selectIndex = ObjSetAreaList.IndexOf(selectObj);
            AddSelectRangeObj(selectIndex);
        }

        private void AddSelectRangeObj(int selectIndex)
        {
            // A block outside the area selects nothing.
            if (selectIndex == -1) { return; }
            // Without an anchor, the clicked block becomes one.
            if (_firstSelectIndex == -1)
            {
                _firstSelectIndex = selectIndex;
            }
            // Pulls in a whole loop when the range crosses its boundary in a direction that would
            // split it.
            foreach (var loop in _loopObjList)
            {
                var contains = loop.MoveList.Contains(ObjSetAreaList[_firstSelectIndex]);
                var selectContains = loop.MoveList.Contains(ObjSetAreaList[selectIndex]);
                // True when both ends are inside this loop or both are outside it; the range does
                // not cross it, and checking stops for all remaining loops.
                if (contains ^ !selectContains)
                {
                    break;
                }
                // Anchor inside the loop and clicked block below it: the loop and all its contents
                // are added.
                if (contains && _firstSelectIndex < selectIndex)
                {
                    AddTargetObjList(loop);
                    AddTargetObjList(loop.MoveList);
                }
                else if (selectContains && selectIndex < _firstSelectIndex)
                {
                    AddTargetObjList(loop);
                    AddTargetObjList(loop.MoveList);
                }
            }
            // Adds both ends and everything between, in area order; for example, anchor 2 and
            // click 5 give indices 2 to 5. Existing selection entries are kept.
            if (_firstSelectIndex < selectIndex)
            {
                for (int i = _firstSelectIndex; i <= selectIndex; i++)
                {
                    AddTargetObjList(ObjSetAreaList[i]);
                }
            }
            else
            {
                for (int i = selectIndex; i <= _firstSelectIndex; i++)
                {
                    AddTargetObjList(ObjSetAreaList[i]);
                }
            }
            //ループ文を含む場合、ループ文のオブジェクトを返す
            var containsTargetObj = TargetObjList.FirstOrDefault(x => x.IsLoop);
            // The first selected loop also brings in its contents, even those outside the range.
            if (containsTargetObj == null) { return; }
            AddTargetObjList(containsTargetObj.MoveList);
        }

        /// <summary>
        /// 単独選択＆ドラッグのリストをセットするメソッド
        /// </summary>
        public void Select(MainViewModel selectObj)
        {
            //既に選択リストに含まれている場合
            if (_targetObjList.Contains(selectObj))
            {
                // Clicking a block that is already selected keeps the whole selection, so a group
                // can be dragged by any of its members.
                return;
            }
            // Otherwise the selection is replaced by this single block.
            ClearTargetObjList();
            AddTargetObjList(selectObj);
        }

        /// <summary>
        /// 移動処理をするメソッド
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="isFrontSet"></param>
        public void MoveObj(Point pt, bool isFrontSet)
        {
            // pt is an offset, added to each selected block's position.
            for (int i = 0; i < _targetObjList.Count; i++)
            {
                _targetObjList[i].PointX += pt.X;
                _targetObjList[i].PointY += pt.Y;
                if (isFrontSet)
                {
                    // Raises the dragged blocks above the others; UpdateObjPosition sets it back
                    // to 0.
                    _targetObjList[i].ZIndex = 1;
                }
            }
        }

        /// <summary>
        /// 追加位置のインデックスを取得する
        /// </summary>
        /// <param name="pointY"></param>
        /// <returns></returns>
        private int GetAddIndex(double pointY)
        {
            // Scans in list order and takes the first block at or below pointY, so it relies on Y
            // rising along the list, as UpdateObjPosition lays it out. Example: Ys [0, 40, 80]
            // give index 2 for 50, index 1 for 40 and index 3 for 100.
            MainViewModel first = ObjSetAreaList.FirstOrDefault(i => i.PointY >= pointY);
            if (first != null)
            {
                return ObjSetAreaList.IndexOf(first);
            }
            return ObjSetAreaList.Count;
        }

        /// <summary>
        /// ループリストに該当するか判定し、ループリストに登録する
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="ptY"></param>
        private void AddObjMoveList(MainViewModel obj, double ptY, bool isSample = false)
        {
            //フォーイーチ内では削除も追加も行えない
            foreach (var loop in _loopObjList)
            {
                // A loop that already holds the block is not added to again.
                if (loop.MoveList.Contains(obj))
                {
                    continue;
                }
                // A block can join more than one loop if their spans overlap.
                if (IsInLoop(loop, ptY, isSample))
                {
                    loop.AddMoveList(obj);
                }
            }
        }

        /// <summary>
        /// ループリストに該当するか判定するメソッド
        /// </summary>
        /// <param name="loop"></param>
        /// <param name="ptY"></param>
        /// <returns></returns>
        private bool IsInLoop(MainViewModel loop, double ptY, bool isSample = false)
        {
            // Sample mode counts any point below the loop's top, with no lower bound.
            if (isSample)
            {
                return loop.PointY < ptY;
            }
            //最初のif文は上部分
            if (loop.PointY < ptY)
            {
                // Otherwise the point must lie strictly between the loop's top and top plus Y plus
                // three quarters of its height. Example: a loop at 100 with height 40 and Y 60
                // gives a limit of 190, so 150 is inside, but 100 and 190 are not.
                return ptY < (loop.PointY + loop.Y + ((loop.ObjSize.Height * 3) / 4));
            }
            return false;
        }

        /// <summary>
        /// リスト削除メソッド
        /// </summary>
        public void DeleteObj()
        {
            // The selection list itself is kept, so ReplaceObj can insert the same blocks again.
            for (int i = 0; i < _targetObjList.Count; i++)
            {
                RemoveList(_targetObjList[i]);
            }
        }

        /// <summary>
        /// リスト削除してすぐに追加するメソッド
        /// </summary>
        public bool ReplaceObj()
        {
            // With nothing selected there is nothing to move, and it reports no change.
            if (_targetObjList.Count == 0) { return false; }

            //削除前のブロック番号
            var num = _targetObjList[0].BlkNum;
            // !! 削除前のループの位置を記録 !!
            var loopNo = _loopObjList.FindIndex(item => item.MoveList.Contains(_targetObjList[0]));

            // Removing first lets GetAddIndex look among the remaining blocks, and leaves the
            // blocks out of every loop before AddObjMoveList rejoins them by their new Y.
            DeleteObj();
            AddObjSetAreaList(false);

            // !! オブジェクトの番号を取得 !!
            int blkNum = GetBlkNum(_targetObjList[0]);
            // !! 追加後のループの位置を取得 !!
            var loopNo2 = _loopObjList.FindIndex(item => item.MoveList.Contains(_targetObjList[0]));

            //比較
            if (num != blkNum)
            {
                // The old number comes from the last UpdateBlockNum, and the new one from
                // GetBlkNum, which follows the same counting.
                return true;
            }

            //比較
            if (loopNo != loopNo2)
            {
                // The first block entered or left a loop, or moved to another one; -1 means no
                // loop.
                return true;
            }

            // Neither the block number nor the loop changed.
            return false;
        }

        private int GetBlkNum(MainViewModel obj)
        {
            // 1-based position in the area, adjusted below to match UpdateBlockNum.
            int num = ObjSetAreaList.IndexOf(obj) + 1;
            // Only the first loop in the area is considered.
            var loopList = ObjSetAreaList.FirstOrDefault(i => i.IsLoop)?.MoveList;
            if (loopList == null)
            {
                return num;
            }
            if (obj.IsLoop)
            {
                //もし、オブジェクトがループ文だったら
                return (num + loopList.Count);
            }
            int index = loopList.IndexOf(obj);
            if (0 <= index)
            {
                // Contained blocks sit one lower because the loop's start takes no number: B at
                // position 3 gets 2.
                return num - 1;
            }
            return num;
        }

        /// <summary>
        /// リスト削除メソッド
        /// </summary>
        /// <param name="obj"></param>
        public void DeleteObj(MainViewModel obj)
        {
            // Public entry for single-block removal; also used by DeleteBlockOver.
            RemoveList(obj);
        }

        /// <summary>
        /// リスト削除メソッド
        /// </summary>
        /// <param name="obj"></param>
        private void RemoveList(MainViewModel obj)
        {
            //ブロック置き場のオブジェクトから削除
            ObjSetAreaList.Remove(obj);

            //ループリストからも削除
            foreach (var loop in _loopObjList)
            {
                // The block is detached from every loop that holds it.
                if (loop.MoveList.Contains(obj))
                {
                    loop.RemoveMoveList(obj);
                }
            }
            // Deleting a loop only detaches its contents; they stay in the area unless they are
            // removed too.
            if (obj.IsLoop)
            {
                obj.MoveList.Clear();
                _loopObjList.Remove(obj);
            }
        }

        /// <summary>
        /// 仮のポジションを更新するメソッド
        /// </summary>
        public void UpdateTempPosition()
        {
            //Countは要素の数
            if (_tempList.Count <= 1 || _targetObjList.Count == 0)
            {
                // Needs at least two preview entries and a selection.
                return;
            }
            // First and last selected blocks in the preview list; -1 if a block is missing.
            int index = _tempList.IndexOf(_targetObjList[0]);
            int lastIndex = _tempList.IndexOf(_targetObjList[_targetObjList.Count - 1]);

            // The dragged group's top Y decides which neighbour swaps with it and which loop it is
            // over.
            double ptY = _targetObjList[0].PointY;
            //targetObjListの要素の高さを合計する
            double height = _targetObjList.Sum(i => i.ObjSize.Height);

            // The block just after the group is now above the group's top, so it moves up by the
            // group's height and goes in front of the group. One neighbour moves per call.
            if (lastIndex < (_tempList.Count - 1) && _tempList[lastIndex + 1].PointY < ptY)
            {
                //ポジション下部分
                SlideUp(height, lastIndex, index);
            }
            else if (0 < index && _tempList[index - 1].PointY >= ptY)
            {
                //ポジション上部分
                SlideDown(height, index, lastIndex);
            }

            // Adjusts the extra height of loops other than the dragged block, so each can open
            // room for the group or close it.
            foreach (var loop in _loopObjList)
            {
                if (loop != _targetObjList[0])
                {
                    // A loop the group is over grows by the group's height; any other loop goes
                    // back to 0.
                    var inLoop = IsInLoop(loop, ptY);
                    //ループ内にある場合
                    if (inLoop)
                    {
                        loop.Y = height;
                    }
                    else
                    {
                        loop.Y = 0;
                    }
                    // For the loop that holds the group's first block, leaving it shrinks it by
                    // the height, and staying inside adds nothing.
                    if (loop.MoveList.Contains(_targetObjList[0]))
                    {
                        if (inLoop == false)
                        {
                            loop.Y = -height;
                        }
                        else
                        {
                            loop.Y = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 仮のポジションを更新するメソッド（下部分）
        /// </summary>
        private void SlideUp(double height, int index, int addIndex)
        {
            // A missing group (index -1) means no move.
            if (addIndex < 0)
            {
                return;
            }
            _tempList[index + 1].PointY -= height;
            // !! 暫定対処（ドラッグ中にブロックがあがる）!! 
            var mainVM = _tempList[index + 1];
            _tempList.Remove(mainVM);
            // Removing the block after the group shifts nothing before it, so inserting at the
            // group's first index puts the block just ahead of the group.
            _tempList.Insert(addIndex, mainVM);
            if (_tempList[addIndex].IsLoop)
            {
                // A loop that moves above the group takes the group's height as its extra height.
                _tempList[addIndex].Y = height;
            }
        }

        /// <summary>
        /// 仮のポジションを更新するメソッド（上部分）
        /// </summary>
        private void SlideDown(double height, int index, int addIndex)
        {
            if (addIndex < 0)
            {
                return;
            }
            _tempList[index - 1].PointY += height;
            // !! 暫定対処（ドラッグ中にブロックがあがる）!! 
            var mainVM = _tempList[index - 1];
            _tempList.Remove(mainVM);
            // Removing the block before the group shifts the group one place up, so inserting at
            // the old last index puts the block right after the group.
            _tempList.Insert(addIndex, mainVM);
        }

        /// <summary>
        /// ブロック配置エリアのオブジェクトのポジションを更新するメソッド
        /// </summary>
        public void UpdateObjPosition()
        {
            // An empty area has nothing to lay out.
            if (ObjSetAreaList.Count == 0)
            {
                return;
            }
            // Resets the extra height and Z order and lines every block up at the left margin;
            // each block goes under the one before it.
            ObjSetAreaList[0].Y = 0;
            ObjSetAreaList[0].PointX = ObjLeftMargin;
            ObjSetAreaList[0].PointY = FirstObjTop;
            ObjSetAreaList[0].ZIndex = 0;
            for (int i = 1; i < ObjSetAreaList.Count; i++)
            {
                ObjSetAreaList[i].Y = 0;
                ObjSetAreaList[i].PointX = ObjLeftMargin;
                ObjSetAreaList[i].PointY = (ObjSetAreaList[i - 1].PointY + ObjSetAreaList[i - 1].ObjSize.Height);
                ObjSetAreaList[i].ZIndex = 0;
                // Loop blocks always go directly under the previous block; only non-loop blocks
                // get the adjustments below.
                if (ObjSetAreaList[i].IsLoop == false)
                {
                    //ループ対象かどうか
                    if (_loopObjList.FindIndex(item => item.MoveList.Contains(ObjSetAreaList[i])) > -1)
                    {
                        //もし自分の1つ上がループだったら
                        if (ObjSetAreaList[i - 1].IsLoop)
                        {
                            //ループオブジェクトの高さの半分を足す
                            ObjSetAreaList[i].PointY = ObjSetAreaList[i - 1].PointY + ObjSetAreaList[i - 1].ObjSize.Height / 2;
                        }
                    }
                    else if (ObjSetAreaList[i - 1].IsLoop)
                    {
                        //もし1つ上がループだったら
                        ObjSetAreaList[i].PointY = ObjSetAreaList[i - 1].PointY + ObjSetAreaList[i - 1].ObjSize.Height + ObjSetAreaList[i - 1].Y;
                    }
                    else
                    {
                        //もし自分の1つ上のオブジェクトがループ内に登録されている場合
                        int index = _loopObjList.FindIndex(item => item.MoveList.Contains(ObjSetAreaList[i - 1]));
                        // The first block after a loop's last content is placed below that loop
                        // block rather than below the content.
                        if (index != -1)
                        {
                            // 上にループオブジェクトある場合、ループオブジェクトを参考に位置を決定する
                            ObjSetAreaList[i].PointY = _loopObjList[index].PointY + _loopObjList[index].ObjSize.Height + _loopObjList[index].Y;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ブロックの番号を更新するメソッド
        /// </summary>
        public void UpdateBlockNum()
        {
            // num is the next number to give out; loopEndNum is the current loop's end-marker
            // number, -1 before any loop.
            int num = 1;
            int loopEndNum = -1;
            for (int i = 0; i < ObjSetAreaList.Count; i++)
            {
                if (ObjSetAreaList[i].IsLoop)
                {
                    // 終了するブロック数 = ループオブジェクトの行番号 + 1（終了ブロック） + MoveList.Count
                    loopEndNum = i + 1 + ObjSetAreaList[i].MoveList.Count;
                    // The loop takes its end number, and JumpBlkNo points at the number of its
                    // first content. Example: [A, L holding B and C, D] gives A 1, L 4, jump 2, B
                    // 2, C 3, D 5.
                    ObjSetAreaList[i].BlkNum = loopEndNum;
                    ObjSetAreaList[i].JumpBlkNo = num;
                }
                else
                {
                    // The block just after the loop's contents skips a number, leaving room for
                    // the loop's end marker.
                    if (loopEndNum == i)
                    {
                        num++;
                    }
                    ObjSetAreaList[i].BlkNum = num;
                    num++;
                    ObjSetAreaList[i].IsUnderLoop = false;

                    //ループ中
                    ObjSetAreaList[i].IsUnderLoop = loopEndNum != -1 && loopEndNum < num;
                }
            }
        }

        /// <summary>
        /// 最後のブロックを取得して、その地点のY座標を返す
        /// </summary>
        /// <returns></returns>
        public double GetMaxPointY()
        {
            if (ObjSetAreaList.Count == 0)
            {
                // NaN for an empty area, so callers must check before using the value as a size.
                return Double.NaN;
            }
            var obj = GetBottomObj();
            // Bottom edge, including any extra height the block has.
            return obj.PointY + obj.ObjSize.Height + obj.Y;
        }

        /// <summary>
        /// 最後のブロックを取得する
        /// </summary>
        /// <returns></returns>
        private MainViewModel GetBottomObj()
        {
            var endObj = ObjSetAreaList[ObjSetAreaList.Count - 1];
            // A loop whose bottom (including its extra height) reaches below the last block's top
            // counts as the bottom block instead; the last such loop in the list wins.
            var loop = ObjSetAreaList.LastOrDefault(i => i.IsLoop && (i.PointY + i.Y + i.ObjSize.Height) > endObj.PointY);
            if (loop != null)
            {
                endObj = loop;
            }
            return endObj;
        }

        /// <summary>
        /// 最大幅のブロックの地点の横軸を返す
        /// </summary>
        /// <returns></returns>
        public double GetMaxPointX()
        {
            if (ObjSetAreaList.Count == 0)
            {
                return Double.NaN;
            }
            // Uses block width, not position, since every block starts at the left margin.
            return ObjSetAreaList.Max(i => i.ObjSize.Width) + ObjLeftMargin;
        }

        /// <summary>
        /// ブロック番号90以下のブロックをブロック置き場にコピーする
        /// </summary>
        public void CopyBlockToNewProgram(ObservableCollection<MainViewModel> objList, Action SaveChangeMethod)
        {
            // Numbers come from the source list's last UpdateBlockNum. The copies are added to the
            // current selection, then inserted together at the index found from the first copy's
            // Y.
            var list = GetBlockUnderList(objList);
            for (int i = 0; i < list.Count; i++)
            {
                var obj = list[i].DeepCopy(SaveChangeMethod);
                AddTargetObjList(obj);
            }
            AddObjSetAreaList(false);
            // The inserted copies do not stay selected.
            ClearTargetObjList();
        }

        /// <summary>
        /// ブロック番号90以下を探索するメソッド
        /// </summary>
        /// <param name="objList"></param>
        /// <returns></returns>
        private List<MainViewModel> GetBlockUnderList(ObservableCollection<MainViewModel> objList)
        {
            // 90 itself is included.
            return objList.Where(i => i.BlkNum <= 90).ToList();
        }

        /// <summary>
        /// ブロック番号がmaxNoより大きいブロックを探索するメソッド
        /// </summary>
        /// <param name="maxNo"></param>
        /// <returns></returns>
        public List<MainViewModel> GetBlockOverList(int maxNo)
        {
            // Strictly above maxNo; DeleteBlockOver uses 100.
            return ObjSetAreaList.Where(i => maxNo < i.BlkNum).ToList();
        }

        /// <summary>
        /// Hisがあるかどうか判定するメソッド
        /// </summary>
        /// <returns></returns>
        public bool GetHasHis()
        {
            // Tells whether the history has any entries.
            return _blockHis.hasHis();
        }

        /// <summary>
        /// Hisをクリアするメソッド
        /// </summary>
        public void ClearHis()
        {
            // Drops all undo history.
            _blockHis.Clear();
        }
    }

    /// <summary>
    /// Turns a block number into an opacity, so blocks past 90 are shown dimmed.
    /// </summary>
    internal class OpacityConverter : IValueConverter
    {
        //xamlのBindngで使う
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value's text must parse as an integer of 90 or less for full opacity; "91" or
            // text that is not a number gives 0.5.
            if (int.TryParse(value.ToString(), out int result) && result <= 90)
            {
                return 1;
            }
            else
            {
                return 0.5;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The binding is one-way only.
            throw new NotImplementedException();
        }
    }
}
