// Stand-in for ComponentOne C1.WPF.FlexGrid RowCol, Row, Column, RowCollection and ColumnCollection
// (C1.WPF.4.5.2). A Row keeps its unbound cell values (per Column) and, when the grid is bound, its DataItem;
// a Column says how its cells are read and written (Binding, DataType, ValueConverter) and shown.
// Any change redraws the grid that owns them.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace C1.WPF.FlexGrid
{
    /// <summary>行と列に共通の設定</summary>
    public abstract class RowCol : DependencyObject
    {
        private bool _visible = true;
        private bool _isReadOnly;
        private bool _allowMerging;
        private Brush _background;

        internal IList<RowCol> Owner { get; set; }

        internal C1FlexGrid Grid { get; set; }

        public int Index => Owner?.IndexOf(this) ?? -1;

        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; Changed(); }
        }

        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set { _isReadOnly = value; Changed(); }
        }

        public bool AllowMerging
        {
            get { return _allowMerging; }
            set { _allowMerging = value; Changed(); }
        }

        /// <summary>Background of the cells of this row or column (null: the grid's).</summary>
        public Brush Background
        {
            get { return _background; }
            set { _background = value; Changed(); }
        }

        private protected void Changed()
        {
            Grid?.Invalidate();
        }
    }

    public class Row : RowCol
    {
        public Row()
        {
        }

        internal Row(object dataItem)
        {
            DataItem = dataItem;
        }

        /// <summary>The bound item shown in this row (null for unbound rows).</summary>
        public object DataItem { get; }

        /// <summary>Unbound cell values of this row, per column.</summary>
        internal Dictionary<Column, object> Values { get; } = new Dictionary<Column, object>();

        /// <summary>Height set by AutoSizeRows; below zero: the grid's default height.</summary>
        internal double Height { get; set; } = -1;

        /// <summary>Selected in SelectionMode.ListBox.</summary>
        internal bool Selected { get; set; }
    }

    public class Column : RowCol
    {
        private object _header;
        private Binding _binding;
        private Type _dataType;
        private System.Windows.Data.IValueConverter _valueConverter;
        private GridLength _width = GridLength.Auto;
        private double _minWidth;
        private HorizontalAlignment? _horizontalAlignment;

        public object Header
        {
            get { return _header; }
            set { _header = value; Changed(); }
        }

        /// <summary>Path of the bound item's property that the cells of this column show and set.</summary>
        public Binding Binding
        {
            get { return _binding; }
            set { _binding = value; Changed(); }
        }

        /// <summary>Type the values set into this column are converted to.</summary>
        public Type DataType
        {
            get { return _dataType; }
            set { _dataType = value; }
        }

        /// <summary>Converts the stored value to the shown one; a ColumnValueConverter also gives the editor its list.</summary>
        public System.Windows.Data.IValueConverter ValueConverter
        {
            get { return _valueConverter; }
            set { _valueConverter = value; Changed(); }
        }

        /// <summary>Pixels, "*" (share of the room left) or Auto (the grid's default width).</summary>
        public GridLength Width
        {
            get { return _width; }
            set { _width = value; Changed(); }
        }

        public double MinWidth
        {
            get { return _minWidth; }
            set { _minWidth = value; Changed(); }
        }

        /// <summary>The width the column is drawn with.</summary>
        public double ActualWidth { get; internal set; }

        public HorizontalAlignment? HorizontalAlignment
        {
            get { return _horizontalAlignment; }
            set { _horizontalAlignment = value; Changed(); }
        }
    }

    /// <summary>行または列のコレクション: 追加・削除でグリッドを再描画する</summary>
    public abstract class RowColCollection<T> : Collection<T> where T : RowCol
    {
        private readonly List<RowCol> _index = new List<RowCol>();

        internal RowColCollection(C1FlexGrid grid)
        {
            Grid = grid;
        }

        internal C1FlexGrid Grid { get; }

        protected override void InsertItem(int index, T item)
        {
            Attach(item);
            base.InsertItem(index, item);
            _index.Insert(index, item);
            Grid.OnRowColCollectionChanged();
        }

        protected override void SetItem(int index, T item)
        {
            Detach(this[index]);
            Attach(item);
            base.SetItem(index, item);
            _index[index] = item;
            Grid.OnRowColCollectionChanged();
        }

        protected override void RemoveItem(int index)
        {
            Detach(this[index]);
            base.RemoveItem(index);
            _index.RemoveAt(index);
            Grid.OnRowColCollectionChanged();
        }

        protected override void ClearItems()
        {
            foreach (T item in this)
            {
                Detach(item);
            }
            base.ClearItems();
            _index.Clear();
            Grid.OnRowColCollectionChanged();
        }

        private void Attach(T item)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));
            if (item.Owner != null) throw new InvalidOperationException("The row or column already belongs to a grid.");
            item.Owner = _index;
            item.Grid = Grid;
        }

        private static void Detach(T item)
        {
            item.Owner = null;
            item.Grid = null;
        }
    }

    public class RowCollection : RowColCollection<Row>
    {
        private int _frozen;

        internal RowCollection(C1FlexGrid grid) : base(grid)
        {
        }

        /// <summary>Number of rows at the top that stay in view while the others scroll under them.</summary>
        public int Frozen
        {
            get { return _frozen; }
            set { _frozen = Math.Max(0, value); Grid.Invalidate(); }
        }

        /// <summary>The selected rows, top to bottom.</summary>
        public List<Row> Selected
        {
            get
            {
                var list = new List<Row>();
                for (int i = 0; i < Count; i++)
                {
                    if (Grid.IsRowSelected(i))
                    {
                        list.Add(this[i]);
                    }
                }
                return list;
            }
        }
    }

    public class ColumnCollection : RowColCollection<Column>
    {
        internal ColumnCollection(C1FlexGrid grid) : base(grid)
        {
        }
    }
}
