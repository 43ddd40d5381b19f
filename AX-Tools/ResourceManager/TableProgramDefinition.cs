namespace ResourceManager
{
    /// <summary>
    /// テーブルプログラムのCOMMAND選択（TableProgram.xmlのlabel順）
    /// </summary>
    public enum TAB_COMMAND
    {
        /// <summary>位置決め</summary>
        ROTATE,
        /// <summary>割出し（SEGMENT指定あり）</summary>
        JUMP,
        /// <summary>原点復帰</summary>
        HOME,
        /// <summary>座標系設定</summary>
        COORDINATE,
        /// <summary>その他</summary>
        OTHER
    }

    /// <summary>
    /// テーブルプログラムのBRAKE選択
    /// </summary>
    public enum TAB_BRAKE_USE
    {
        /// <summary>
        /// The values are positional (NotUse 0, Use 1), so reordering them changes every stored or
        /// bound index.
        /// </summary>
        NotUse,
        Use
    }

    /// <summary>
    /// テーブルプログラムのMCODE選択
    /// </summary>
    public enum TAB_MCODE_DTL
    {
        /// <summary>出力なし</summary>
        None,
        /// <summary>割出し位置出力</summary>
        Output,
        /// <summary>Mコード（ビット指定）</summary>
        Input
    }
}

// using だけが名前を挙げ、何も使われていない名前空間
namespace ControlLIbrary.ViewModels { }
namespace VisualProgramControl.ModalDialog { }
namespace VisualProgramControl.BlockRowItems { }
