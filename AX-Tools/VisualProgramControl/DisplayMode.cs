/*
 * Block categories. MODE1 to MODE5 have the values 1 to 5, and the editor reaches the combination
 * modes by adding five to those values.
 */
namespace VisualProgramControl
{
    /// <summary>
    /// ブロックの分類（表示モード）
    /// </summary>
    /// <remarks>
    /// MODE1～MODE5：単一ブロックの分類、MODE6～MODE10：分類1～5の合成ブロック、
    /// NO_SELECT：分類の未選択（ループブロックの分類もこれ）、TRASH：ゴミ箱の表示
    /// </remarks>
    public enum DisplayMode
    {
        NO_SELECT,
        MODE1,
        MODE2,
        MODE3,
        MODE4,
        MODE5,
        MODE6,
        MODE7,
        MODE8,
        MODE9,
        MODE10,
        TRASH
    }
}
