/*
 * Keeps an undo history of DoObj snapshots in a list with a cursor. AddHis drops everything after
 * the cursor, appends the new snapshot and trims the oldest entries beyond the size limit. GetHis
 * hands back the snapshot at the cursor and steps the cursor back. Each DoObj stores the operation
 * kind, the DeepCopy results of the given MainViewModel collection and the trash entries as they
 * stood when it was built, and Clear resets both the list and the cursor.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace VisualProgramControl.ViewModels
{
    public class BlockHis
    {
        private List<DoObj> _doObjList;     // Do操作情報
        public BlockHis()
        {
            _doObjList = new List<DoObj>();
        }

        //ヒストリのデータ数はこの数を超えない。上限を超えたら古い方から削除
        private const int MaxHisSize = 1;

        //ユーザーの現在の作業位置を指す、ないということも取りうる
        private int _hisIndex = -1;

        /// <summary>
        /// ヒストリの追加
        /// 最後に追加したUndo位置はUndo範囲外になっている
        /// </summary>
        /// <param name="doObj"></param>
        public void AddHis(DoObj doObj)
        {
            // Truncating first means a new snapshot added after GetHis replaces the entries that
            // were stepped back over. Example with the limit of 1: after a and b are added the
            // list is [b] with the cursor at 0; GetHis returns b and moves the cursor to -1;
            // adding c then removes b, and the list becomes [c] with the cursor at 0.
            ResetHis();

            _doObjList.Insert(_hisIndex + 1, doObj);

            if (_doObjList.Count > MaxHisSize)
            {
                // Removing index 0 drops the oldest entry; with the limit of 1, the list holds at
                // most one snapshot after this step.
                _doObjList.RemoveAt(0);
            }


            // After an add the cursor always points at the newest entry.
            _hisIndex = _doObjList.Count - 1;
        }

        //戻すオブジェクトを取得
        public DoObj GetHis()
        {
            if (0 <= _hisIndex)
            {
                DoObj doObj = _doObjList[_hisIndex];
                // Once the first entry has been returned the cursor sits at -1, and from then on
                // GetHis returns null and hasHis returns false.
                _hisIndex--;
                return doObj;
            }
            return null;
        }

        /// <summary>
        /// 戻すオブジェクトがあるか
        /// </summary>
        /// <returns></returns>
        public bool hasHis()
        {
            if (0 <= _hisIndex) return true;
            return false;
        }

        /// <summary>
        /// 作業位置より後の履歴を削除する
        /// </summary>
        private void ResetHis()
        {
            // Undo可能な状態から、Doの操作が発生した場合はRedo情報はすべて削除
            if (_hisIndex + 1 == _doObjList.Count) return; // これ以上Doできない状態では次行の削除処理だけ空振り
            int start_index = _hisIndex + 1;
            _doObjList.RemoveRange(start_index, _doObjList.Count - start_index); // hisIndexより後の情報を削る
        }

        /// <summary>
        /// 履歴情報の削除
        /// 新規ファイルが作成されたとき呼ぶ
        /// </summary>
        public void Clear()
        {
            _hisIndex = -1;
            _doObjList.Clear();
        }
    }

    /// <summary>
    /// BlockHisに登録するインスタンス
    /// </summary>
    public class DoObj
    {
        #region データ

        /// <summary>
        /// 最後に実行した操作情報の詳細（UndoもしくはRedoで使用）
        /// </summary>
        public enum DoOpe
        {
            None,       // 初期値
            Delete,     // ブロック削除
            Insert,     // ブロック挿入
            Paste,      // コピー貼り付け
            Duplicate,  // コピー
            Combination,// 合成
            Move,       // 移動
            ChangeValue,// データ変更
            Clear       // 全ブロック削除（新規）
        }
        #endregion

        #region プロパティ
        public List<MainViewModel> UndoObjList { get { return _doObjList; } }
        public List<TrashViewModel> TrashList { get { return _trashList; } }
        public DoOpe Ope { get { return _ope; } set { _ope = value; } }
        #endregion

        #region メンバ変数

        private List<MainViewModel> _doObjList = new List<MainViewModel>();
        private List<TrashViewModel> _trashList = new List<TrashViewModel>();
        private DoOpe _ope;     //実施した操作
        #endregion

        #region メソッド  
        private DoObj() { }
        // 作成時の位置とリストを引数に持つ
        public DoObj(DoOpe ope, ObservableCollection<MainViewModel> doObjList, List<TrashViewModel> trashList)
        {
            _ope = ope;
            // 作って渡されたリストをコピーして保存
            for (int i = 0; i < doObjList.Count; i++)
            {
                // Each view model is stored as the result of DeepCopy(null), while the trash
                // entries below are added as given.
                _doObjList.Add(doObjList[i].DeepCopy(null));
            }
            // ゴミ箱のブロックを保存
            for (int i = 0; i < trashList.Count; i++)
            {
                _trashList.Add(trashList[i]);
            }
        }
        #endregion
    }
}
