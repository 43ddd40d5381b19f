/*
 * Keeps the visual-program trash. Each deletion of a block selection becomes a Thumb whose
 * DataContext is a TrashViewModel, holding deep copies of the deleted blocks and a StackPanel of
 * freshly built controls that show them. Controls are rebuilt through delegates supplied by the
 * owner, which style the single, combination and loop block visuals. The history is kept newest
 * first and capped at TrashHisSize. AddTrashHis trims the caller's trash StackPanel at the same
 * index as the list, so the panel's children must be ordered like the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using VisualProgramControl.Models;
using VisualProgramControl.Views.Blocks;
using VisualProgramControl.XML;

namespace VisualProgramControl.ViewModels
{
    /// <summary>
    /// ゴミ箱に関するクラス
    /// </summary>
    public class TrashManager
    {
        /// <summary>
        /// ビジュアルプログラムのゴミ箱履歴の最大サイズ
        /// </summary>
        private const int TrashHisSize = 10;

        /// <summary>
        /// ビジュアルプログラムエリア操作用ドラッグ時イベント
        /// </summary>
        private readonly MouseEventHandler _Thumb_MouseEnter = null;
        /// <summary>
        /// ビジュアルプログラム設定ファイル情報
        /// </summary>
        private readonly XMLVisualProgramInfo _XmlBlockInfo;
        /// <summary>
        /// シングルブロック設定
        /// </summary>
        private readonly Action<SingleControl, int> _SetSingleBlock = null;
        /// <summary>
        /// 合成ブロック設定
        /// </summary>
        private readonly Action<CombinationControl, int> _SetComboBlock = null;
        /// <summary>
        /// ブロック番号を複数指定している場合に該当する複数のデータを取得
        /// </summary>
        private readonly Func<string[], List<XmlVisualProgram>> _GetSingleBlockXmlList = null;
        /// <summary>
        /// シングルブロックリスト作成
        /// </summary>
        private readonly Func<List<XmlVisualProgram>, List<UserControl>> _CreateSingleBlockList = null;

        /// <summary> ゴミ箱リスト </summary>
        public List<TrashViewModel> TrashList { get => _trashList; set => _trashList = value; }
        /// <summary> ゴミ箱リスト </summary>
        private List<TrashViewModel> _trashList = new List<TrashViewModel>();

        #region Publicメソッド

        /// <summary>
        /// 引数で指定した情報を設定して、TrashManagerオブジェクトを生成する。
        /// </summary>
        /// <param name="thumb_MouseEnter">ビジュアルプログラムエリア操作用ドラッグ時イベント</param>
        /// <param name="xmlBlockInfo">ビジュアルプログラム設定ファイル情報</param>
        /// <param name="setSingleBlock">シングルブロック設定</param>
        /// <param name="setComboBlock">合成ブロック設定</param>
        /// <param name="getSingleBlockXmlList">ブロック番号を複数指定している場合に該当する複数のデータを取得</param>
        /// <param name="createSingleBlockList">シングルブロックリスト作成</param>
        public TrashManager(MouseEventHandler thumb_MouseEnter, XMLVisualProgramInfo xmlBlockInfo, Action<SingleControl, int> setSingleBlock,
            Action<CombinationControl, int> setComboBlock, Func<string[], List<XmlVisualProgram>> getSingleBlockXmlList, Func<List<XmlVisualProgram>, List<UserControl>> createSingleBlockList)
        {
            // The stored delegates are only invoked later, while trash controls are being built.
            // The mouse handler is passed to every rebuilt block control.
            _Thumb_MouseEnter = thumb_MouseEnter;
            _XmlBlockInfo = xmlBlockInfo;
            _SetSingleBlock = setSingleBlock;
            _SetComboBlock = setComboBlock;
            _GetSingleBlockXmlList = getSingleBlockXmlList;
            _CreateSingleBlockList = createSingleBlockList;
        }

        /// <summary>
        /// ブロック選択範囲削除時にゴミ箱に移すコントロールを作成する
        /// </summary>
        /// <param name="list">ブロック配置エリアビューモデルリスト</param>
        /// <returns>選択範囲コントロール</returns>
        public Thumb MakeTrashBlockSelectArea(List<MainViewModel> list)
        {
            // Example: a list of loop L (holding A and B), then A, B and C, yields a panel with
            // L's grid and C, two copied view models, a height of L plus C, and a BlockCount of 4.
            var stackPanel = new StackPanel();

            var block = new TrashViewModel();
            var moveList = new List<MainViewModel>();
            double height = 0;

            for (int i = 0; i < list.Count; i++)
            {
                var original = list[i];
                // Originals are only read; everything put into the trash entry is a copy.
                var copy = original.DeepCopy();

                // Copyしたブロックのメソッドを削除
                copy.ClearSaveChangeMethod();

                // ループブロック
                if (original.IsLoop)
                {
                    // Only the most recent loop's members are remembered. A later block that is
                    // one of them is skipped, because the loop grid already draws it.
                    moveList = original.MoveList;
                    block.HasLoop = true;
                    var g = MakeInTrashLoopGrid(original, copy);
                    stackPanel.Children.Add(g);
                    block.BlockViewModelList.Add(copy);
                }
                else
                {
                    // ループブロックの中のブロックの時はスルー
                    if (moveList?.Contains(original) == true) continue;

                    AddInTrashBlock(stackPanel, copy);
                    block.BlockViewModelList.Add(copy);
                }

                // Skipped loop members never reach this line and add no height.
                height += copy.ObjSize.Height;
            }

            // Counts every selected block, including loop members that got no entry in
            // BlockViewModelList.
            block.BlockCount = list.Count;
            block.ContentView = stackPanel;
            block.ViewHeight = height;
            var t = new Thumb();
            t.DataContext = block;

            return t;
        }

        /// <summary>
        /// ゴミ箱履歴に追加する。
        /// </summary>
        /// <param name="addThumb">追加対象コントロール</param>
        /// <param name="TrashStackPanel">ビジュアルプログラムエリアゴミ箱StackPanel</param>
        public void AddTrashHis(Thumb addThumb, StackPanel TrashStackPanel)
        {
            var tdc = addThumb.DataContext as TrashViewModel;
            // The newest entry goes to index 0. When the count exceeds 10, the entry at index 10
            // (the oldest) is dropped from both the list and the panel.
            _trashList.Insert(0, tdc);
            if (_trashList.Count > TrashHisSize)
            {
                _trashList.RemoveAt(TrashHisSize);
                TrashStackPanel.Children?.RemoveAt(TrashHisSize);
            }
        }

        /// <summary>
        /// ゴミ箱エリアから該当ブロックを削除する。
        /// </summary>
        /// <param name="TrashStackPanel">ビジュアルプログラムエリアゴミ箱StackPanel</param>
        /// <param name="trashDragThumb">マウス操作Thumbコンポーネント</param>
        public void DeleteTrashBlockSelectArea(StackPanel TrashStackPanel, Thumb trashDragThumb)
        {
            TrashStackPanel.Children?.Remove(trashDragThumb);
            // The panel removal happens first, so a thumb without a TrashViewModel still
            // disappears from view while the list is left untouched.
            if (trashDragThumb.DataContext is not TrashViewModel tdc) return;
            _trashList?.Remove(tdc);
        }

        /// <summary>
        /// ゴミ箱履歴をクリアする
        /// </summary>
        /// <param name="TrashStackPanel">ビジュアルプログラムエリアゴミ箱StackPanel</param>
        public void ClearTrashBlock(StackPanel TrashStackPanel)
        {
            // The list is cleared even when no panel is passed.
            _trashList?.Clear();

            if (null == TrashStackPanel) return;
            TrashStackPanel.Children?.Clear();
        }

        #endregion

        #region Privateメソッド

        /// <summary>
        /// ループブロックのグリッドを作成
        /// </summary>
        /// <param name="baseVm">ループブロックのViewModel</param>
        /// <param name="copyVm">ループブロックのViewModelのコピー</param>
        private Grid MakeInTrashLoopGrid(MainViewModel baseVm, MainViewModel copyVm)
        {

            LoopControl viewItem = new LoopControl(_Thumb_MouseEnter)
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                DataContext = copyVm
            };

            var gridLoop = new Grid();
            gridLoop.Children.Add(viewItem);

            // A loop with no members shows only its loop control. Returning here also keeps
            // Children[0] below from being read on an empty panel.
            if (baseVm.MoveList == null || baseVm.MoveList.Count == 0) return gridLoop;

            // ループブロック内のブロックを配置するスタックパネルを作成
            var stackLoopList = new StackPanel();

            for (int i = 0; i < baseVm.MoveList.Count; i++)
            {
                var original = baseVm.MoveList[i];
                // Each member copy is appended to the loop copy's MoveList, so the copied loop
                // refers to the copies that the trash displays.
                var copy = original.DeepCopy();

                // Copyしたブロックのメソッドを削除
                copyVm.MoveList.Add(copy);
                copy.ClearSaveChangeMethod();

                AddInTrashBlock(stackLoopList, copy);
            }

            // ループの高さを元に戻す。
            double value = (((UserControl)stackLoopList.Children[0]).DataContext as MainViewModel).PointY
                           - baseVm.PointY;
            // The offset is the first member's PointY minus the loop's PointY. For example, 40 and
            // 10 give a top margin of 30, keeping the members at their original vertical distance
            // from the loop.
            stackLoopList.Margin = new System.Windows.Thickness(0, value, 0, 0);

            gridLoop.Children.Add(stackLoopList);

            return gridLoop;
        }

        /// <summary>
        /// ゴミ箱ブロックエリアに配置
        /// </summary>
        /// <param name="sp">配置するスタックパネル</param>
        /// <param name="Vm">配置するブロックのデータ</param>
        private void AddInTrashBlock(StackPanel sp, MainViewModel Vm)
        {
            // シングルブロックの設定
            var single = MakeInTrashSingleBlock(Vm);

            // ContentView is checked against both control types. A block of neither type, or a
            // single block whose number is not found in the XML, adds nothing.
            if (null != single)
                sp.Children.Add(single);

            // 合成ブロックの設定
            var combination = MakeInTrashCombinationBlock(Vm);

            if (null != combination)
                sp.Children.Add(combination);
        }

        /// <summary>
        /// ゴミ箱ブロックのシングルブロックを作成
        /// </summary>
        /// <param name="Vm">配置するブロックのデータ</param>
        private SingleControl MakeInTrashSingleBlock(MainViewModel Vm)
        {
            var view = Vm.ContentView as SingleControl;

            if (null == view)
                return null;

            // ブロック番号から該当するブロックをXmlの情報から検索
            XmlVisualProgram visualXmlData = _XmlBlockInfo.Blocks.FirstOrDefault(x => x.BlockNo == Vm.SingleBlockNo);

            // Blocks whose number is missing from the XML settings get no trash control.
            if (null == visualXmlData)
                return null;

            // The new control is built from the live view, then styled by the owner's delegate
            // using the view's classification.
            var item = new SingleControl(view, _Thumb_MouseEnter);
            _SetSingleBlock(item, (int)view.ClassificationName);
            item.DataContext = Vm;

            return item;
        }

        /// <summary>
        /// ゴミ箱ブロックの合成ブロックを作成
        /// </summary>
        /// <param name="Vm">配置するブロックのデータ</param>
        private CombinationControl MakeInTrashCombinationBlock(MainViewModel Vm)
        {
            var view = Vm.ContentView as CombinationControl;

            if (null == view)
                return null;

            var item = new CombinationControl(view, _Thumb_MouseEnter);
            _SetComboBlock(item, (int)view.ClassificationName);

            // 表示するブロックを設定する
            var blockNoSplit = Vm.SingleBlockNo.Split('|');
            // SingleBlockNo lists block numbers separated by '|'. Each one is looked up and turned
            // into a child control shown inside the combination block.
            var singleList = _GetSingleBlockXmlList(blockNoSplit);
            item.SingleBlockList = _CreateSingleBlockList(singleList);
            item.DataContext = Vm;

            return item;
        }

        #endregion
    }
}
