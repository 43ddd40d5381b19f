/*
 * Driver families that select which block-value definition file applies.
 */
namespace VisualProgram
{
    /// <summary>
    /// プログラム定義ファイル（XMLOrigin）を切り替えるドライバの種類
    /// </summary>
    public enum DriverType
    {
        Other,
        AXD_AX4R_TYPE,
        AXD_AX4R_E_TYPE,
        XS_TYPE
    }
}
