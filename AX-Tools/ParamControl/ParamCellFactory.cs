/*
 * Places CheckBox and ComboBox objects stored as cell values straight into the cell's border and
 * renders other values the default way. DisposeCell detaches them so they can be placed again.
 */
using System.Windows;
using System.Windows.Controls;
using C1.WPF.FlexGrid;

namespace ParamControl
{
    class ParamCellFactory : CellFactory
    {
        public override void CreateCellContent(C1FlexGrid grid, Border bdr, CellRange rng)
        {
            if (grid.Cells[rng.Row, rng.Column] is CheckBox)
            {
                // A WPF element can have only one parent, so the control is attached only when it
                // is not already hosted.
                if (((CheckBox)grid.Cells[rng.Row, rng.Column]).Parent == null)
                {
                    bdr.Child = (CheckBox)grid.Cells[rng.Row, rng.Column];
                    return;
                }
            }
            else if (grid.Cells[rng.Row, rng.Column] is ComboBox)
            {
                if (((ComboBox)grid.Cells[rng.Row, rng.Column]).Parent == null)
                {
                    bdr.Child = (ComboBox)grid.Cells[rng.Row, rng.Column];
                    return;
                }
            }
            else
            {
                base.CreateCellContent(grid, bdr, rng);
            }
        }

        public override void DisposeCell(C1FlexGrid grid, CellType cellType, FrameworkElement cell)
        {
            ((Border)cell).Child = null;
        }
    }
}
