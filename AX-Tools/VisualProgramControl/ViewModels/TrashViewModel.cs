/*
 * Holds one trash-history entry built by TrashManager: the rebuilt view, copies of the deleted
 * blocks, whether a loop was among them, their total height and the selection's block count.
 */
using System.Collections.Generic;

namespace VisualProgramControl.ViewModels
{
    /// <summary>
    /// ゴミ箱用のViewModelクラス
    /// </summary>
    public class TrashViewModel : BindableBase
    {
        private object _contentView;
        private List<MainViewModel> _blockViewModelList;

        public TrashViewModel()
        {
            // Starts with an empty list, so blocks can be added right away.
            BlockViewModelList = new List<MainViewModel>();
            HasLoop = false;
            BlockCount = 0;
        }

        /// <summary> 表示 </summary>
        public object ContentView { get => _contentView; set => SetProperty(ref _contentView, value); }

        /// <summary> ブロックViewModelリスト </summary>
        public List<MainViewModel> BlockViewModelList { get => _blockViewModelList; set => SetProperty(ref _blockViewModelList, value); }

        /// <summary> ループブロック含む </summary>
        public bool HasLoop { get; set; }

        /// <summary> 高さ </summary>
        public double ViewHeight { get; set; }

        /// <summary> ブロック数 </summary>
        public int BlockCount { get; set; }
    }
}
