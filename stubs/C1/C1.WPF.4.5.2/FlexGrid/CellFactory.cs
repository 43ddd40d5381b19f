// Stand-in for ComponentOne C1.WPF.FlexGrid.CellFactory (C1.WPF.4.5.2): makes each cell of the grid as a Border
// (placed by the panel with Grid.Row/Grid.Column), fills it through the Create…Content methods that the screens
// override, styles it (selection) through ApplyCellStyles, and lets it go through DisposeCell.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace C1.WPF.FlexGrid
{
    public class CellFactory
    {
        /// <summary>Background a cell has before the selection is drawn on it (ApplyCellStyles goes back to it).</summary>
        private static readonly DependencyProperty BaseBackgroundProperty = DependencyProperty.RegisterAttached(
            "BaseBackground", typeof(Brush), typeof(CellFactory), new PropertyMetadata(null));

        /// <summary>Makes the cell rng of a panel: border and background, content, styles.</summary>
        internal Border CreateCell(C1FlexGrid grid, CellType cellType, CellRange rng)
        {
            var bdr = new Border
            {
                BorderBrush = cellType == CellType.Cell ? grid.GridLinesBrush : grid.HeaderGridLinesBrush,
                BorderThickness = new Thickness(0, 0, 1, 1),
                Background = grid.GetCellBackground(cellType, rng),
            };
            switch (cellType)
            {
                case CellType.Cell:
                    CreateCellContent(grid, bdr, rng);
                    break;
                case CellType.ColumnHeader:
                    CreateColumnHeaderContent(grid, bdr, rng);
                    break;
                case CellType.RowHeader:
                    CreateRowHeaderContent(grid, bdr, rng);
                    break;
                case CellType.TopLeft:
                    CreateTopLeftContent(grid, bdr, rng);
                    break;
            }
            bdr.SetValue(BaseBackgroundProperty, bdr.Background);
            ApplyCellStyles(grid, cellType, rng, bdr);
            return bdr;
        }

        /// <summary>Shows the cell's value: a check box for a bool, else its text (through the column's ValueConverter).</summary>
        public virtual void CreateCellContent(C1FlexGrid grid, Border bdr, CellRange rng)
        {
            object value = grid.Cells[rng.Row, rng.Column];
            Column column = grid.Columns[rng.Column];
            if (value is bool isChecked)
            {
                var chk = new CheckBox
                {
                    IsChecked = isChecked,
                    IsEnabled = grid.CanEdit(rng.Row, rng.Column),
                    HorizontalAlignment = column.HorizontalAlignment ?? HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                };
                chk.Click += (s, e) => grid.SetCellValue(grid.Cells, rng.Row, rng.Column, chk.IsChecked == true, false);
                bdr.Child = chk;
                return;
            }
            if (column.ValueConverter != null)
            {
                value = column.ValueConverter.Convert(value, typeof(string), null, CultureInfo.CurrentCulture);
            }
            bdr.Child = CreateText(value, column.HorizontalAlignment ?? HorizontalAlignment.Left);
        }

        public virtual void CreateColumnHeaderContent(C1FlexGrid grid, Border bdr, CellRange rng)
        {
            bdr.Child = CreateText(grid.ColumnHeaders[rng.Row, rng.Column], HorizontalAlignment.Center);
        }

        public virtual void CreateRowHeaderContent(C1FlexGrid grid, Border bdr, CellRange rng)
        {
            bdr.Child = CreateText(grid.RowHeaders[rng.Row, rng.Column], HorizontalAlignment.Left);
        }

        public virtual void CreateTopLeftContent(C1FlexGrid grid, Border bdr, CellRange rng)
        {
            bdr.Child = CreateText(grid.TopLeftCells[rng.Row, rng.Column], HorizontalAlignment.Left);
        }

        /// <summary>Called before a cell is thrown away (content that lives on elsewhere is taken out here).</summary>
        public virtual void DisposeCell(C1FlexGrid grid, CellType cellType, FrameworkElement cell)
        {
        }

        /// <summary>Draws the selection: selected cells get the selection (cursor) brushes, the others their own background.</summary>
        public virtual void ApplyCellStyles(C1FlexGrid grid, CellType cellType, CellRange rng, Border bdr)
        {
            bdr.Background = (Brush)bdr.GetValue(BaseBackgroundProperty);
            bdr.ClearValue(TextElement.ForegroundProperty);
            if (cellType != CellType.Cell || !grid.IsSelected(rng))
            {
                return;
            }
            bool isCursor = rng.Contains(grid.Selection.Row, grid.Selection.Column);
            Brush background = isCursor && grid.CursorBackground != null ? grid.CursorBackground : grid.SelectionBackground;
            if (background != null)
            {
                bdr.Background = background;
            }
            if (isCursor && grid.CursorForeground != null)
            {
                bdr.SetValue(TextElement.ForegroundProperty, grid.CursorForeground);
            }
        }

        private static TextBlock CreateText(object value, HorizontalAlignment alignment)
        {
            return new TextBlock
            {
                Text = Convert.ToString(value, CultureInfo.CurrentCulture),
                HorizontalAlignment = alignment,
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis,
                Margin = new Thickness(4, 2, 4, 2),
            };
        }
    }
}
