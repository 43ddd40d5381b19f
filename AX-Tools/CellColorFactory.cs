/*
 * Cell factory that applies the standard FlexGrid styling, then draws the text of data row index
 * 2, the third row, in red; header cells are left unchanged.
 */
using C1.WPF.FlexGrid;
using ResourceManager.XML;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AX_Tools
{
    public class CellColorFactory : CellFactory
    {
        public override void ApplyCellStyles(C1FlexGrid grid, CellType cellType, CellRange rng, Border bdr)
        {
            base.ApplyCellStyles(grid, cellType, rng, bdr);

            //対象行のセルを判定
            if (cellType == CellType.Cell && rng.Row == 2)
            {
                //文字色を切り替える
                if (bdr.Child is TextBlock txt)
                {
                    txt.Foreground = new SolidColorBrush(Colors.Red);
                }
            }
        }
    }
}
