using System;
using System.Collections.Generic;
using System.Linq;

namespace C1.Chart
{
    /// <summary>
    /// Draws hierarchical data as concentric rings, one ring per tree level, with level 1
    /// innermost. Each item's arc lies within its parent's arc.
    /// </summary>
    internal class SunburstRenderer : PieRenderer
    {
        // level
        private int _level = 1;
        // maximum root index
        private int _rootIndex = 0;
        // used for collecting all the sub-items
        private int _index = 0; 
        // Sum of all items
        private double _sum = 0; 
        // legend labels, if legend position is Top, Left, Bottom, Right, then only render root node
        private List<string> _legendLabels = new List<string>();
        // values, values of all items
        private List<double> _values = new List<double>();
        // names, names of all items
        private List<string> _names = new List<string>();
        // cache parent while updating the level and value.
        private List<TreeItem> _parents = new List<TreeItem>();
        // cache the index and tree item
        private Dictionary<int, TreeItem> _maps = new Dictionary<int, TreeItem>();
        // cache the processed origianl data
        private List<TreeItem> _processedDataCache = new List<TreeItem>();
        // the data which is rendering
        private List<TreeItem> _processedData = new List<TreeItem>();
        // cache the selected slices which are rendering at the end.
        private Dictionary<Slice, TreeItem> _selectedSlices = new Dictionary<Slice, TreeItem>();

        /// <summary>
        /// Initializes a new instance of the <see cref="SunburstRenderer"/> class.
        /// </summary>
        public SunburstRenderer(IPieChart chart) : base(chart) {
            _chart = chart;
        }



        /// <summary>
        /// Build data objects from ItemPath or ChildItemsBinding, if neither is configured, nothing happen.
        /// </summary>
        internal void PrepareHierarchicalItems(
            object itemsSource,
            string binding,
            string bindingName,
            string childItemsPath,
            out List<string> names,
            out List<string> legendLabels,
            out List<double> values)
        {
            // Initial data
            InitialData();
            // After this line both fields hold the same list. Only the CurrentItems setter
            // replaces _processedData, so OriginalItems keeps the full tree while a subtree is
            // shown.
            _processedDataCache = _processedData = HierarchicalUtils.ParseDataToHierarchical(
                itemsSource, 
                binding, 
                bindingName, 
                childItemsPath);
            // Must run after parsing. It fills _names, _values, _legendLabels and _maps,
            // overwrites each item's Value, Index and ParentItem, and returns the sum of the root
            // magnitudes.
            _sum = CalculateValueAndLevel(_processedData, _level);
            // The caller receives these same list instances, and a later InitialData or
            // CurrentItems set clears them in place.
            names = _names;
            legendLabels = _legendLabels;
            values = _values;
        }

        /// <summary>
        /// Get rotation value based on specific Tree item and itemsource.
        /// </summary>
        protected override double GetRotation(int selIdx, double[] vals = null)
        {
            // Throws KeyNotFoundException when selIdx is not an index assigned by
            // CalculateValueAndLevel.
            var treeItem = _maps[selIdx];
            var attach = GetTotal(treeItem);
            // Gives the slice's mid-point in degrees. For example, 60 of magnitude before it, a
            // value of 40 and _sum 100 give 360 * (60 + 20) / 100 = 288.
            return 360D * (attach + Math.Abs(0.5 * treeItem.Value)) / _sum;
        }

        /// <summary>
        /// Get total value of Tree item.
        /// </summary>
        internal override double GetSum(double[] vals = null)
        {
            return _sum;
        }

        protected override void RenderPie(IRenderEngine2 engine, double[] vals, double radius, double innerRadius, double startAngle, double offset, int igr = 0)
        {
            // Selection is rebuilt on every render, so slices from the previous pass are not drawn
            // again.
            _selectedSlices.Clear();
            double sum = GetSum(null);
            RenderHierarchicalSlices(engine, _center.X, _center.Y, _processedData, sum, radius, innerRadius, startAngle, 2 * Math.PI, offset, 1);
            if (_selectedSlices.Count > 0)
            {
                // Selected slices are drawn after all others so they sit on top. Keys are copied
                // first because the loop body changes the dictionary values.
                _selectedSlices.Keys.ToList().ForEach(selSlice =>
                {
                    var tree = _selectedSlices[selSlice];
                    // The colour comes from the root index, so a selected slice keeps the colour
                    // of its root branch.
                    var selectFill = _chart.GetColor(tree.RootIndex);
                    engine.SetFill(selectFill);
                    engine.SetStroke(selectFill);
                    var style = _chart.GetStyle("Selected");
                    if (style != null)
                    {
                        if (style.Fill != null)
                            engine.SetFill(style.Fill);
                        if (style.Stroke != null)
                            engine.SetStroke(style.Stroke);
                        engine.SetStrokeThickness(style.StrokeThickness);
                        if (style.StrokePattern != null)
                            engine.SetStrokePattern(style.StrokePattern);
                    }

                    RenderSelectedSlice(engine, selSlice);
                    _selectedSlices[selSlice].IsSelected = false;
                });
            }
        }

        /// <summary>
        /// Render Pie by levels, if it has subItems in current level then go deep into sub-level to render.
        /// </summary>
        private void RenderHierarchicalSlices(IRenderEngine2 engine, double cx, double cy, List<TreeItem> values, double sum, double radius, double innerRadius, double startAngle, double totalSweep, double offset, double level)
        {
            double cr, ir, x, y, r1;
            TreeItem treeItem;
            var selItemOffset = _chart.SelectedItemOffset;
            bool reversed = _chart.Reversed;
            int n = values.Count;
            double angle = startAngle;
            // For example, radius 100, innerRadius 20 and three levels give a ring width of 80 /
            // 3. Level 1 then spans 20 to about 46.7, level 2 about 46.7 to 73.3 and level 3 about
            // 73.3 to 100.
            double perLevel = (radius - innerRadius) / _level;
            cr = radius - (_level - level) * perLevel;
            ir = innerRadius + (level - 1) * perLevel;
            for (int i = 0; i < n; i++)
            {
                x = cx;
                y = cy;
                // Deeper levels never set a fill, so they draw with the colours set here for their
                // root.
                if (level == 1)
                {
                    object fill = _chartBase.GetColor(i);
                    engine.SetStroke(fill);
                    engine.SetStrokePattern(null);
                    engine.SetStrokeThickness(1.0);
                    fill = AddTransparency(fill);
                    engine.SetFill(fill);
                }

                treeItem = values[i];
                r1 = Math.Abs(treeItem.Value);
                // When an item equals the whole sum, it takes the exact parent sweep so that a
                // single child closes the arc without rounding. A zero value under a zero sum also
                // lands here instead of dividing by zero.
                var sweep = Math.Abs(r1 - sum) < 1e-10 ? totalSweep : totalSweep * r1  / sum;
                bool isSelected = _chart.SelectionMode == ChartSelectionMode.Point && treeItem.Index == _chart.SelectedIndex;
                if (isSelected)
                    treeItem.IsSelected = isSelected;
                isSelected = treeItem.IsSelected;
                // Only the topmost selected item is pushed out, by a fraction of its outer radius.
                // Its descendants follow because they receive its moved centre with an offset of
                // 0.
                var sliceOffset = isSelected && (treeItem.ParentItem == null || !treeItem.ParentItem.IsSelected) ? selItemOffset * cr : offset;
                var midAngle = reversed ? angle - 0.5 * sweep : angle + 0.5 * sweep;
                if (sliceOffset > 0)
                {
                    x += sliceOffset * Math.Cos(midAngle);
                    y += sliceOffset * Math.Sin(midAngle);
                }
                // A full circle has no direction to move in, so it stays centred.
                if (sweep >= 2 * Math.PI)
                {
                    x = cx;
                    y = cy;
                }
                if (treeItem.HasItems)
                {
                    // Children share the parent's start angle and sweep, and r1 is their sum, so
                    // together they fill exactly the parent's arc.
                    RenderHierarchicalSlices(engine, x, y, treeItem.Items, r1, radius, innerRadius, angle, sweep, 0d, level + 1);
                }
                if (isSelected)
                {
                    var selSlice = new Slice() { I = treeItem.Index, CX = x, CY = y, R = cr, RI = ir, Angle = angle, Sweep = sweep };
                    _selectedSlices.Add(selSlice, treeItem);
                }
                else
                {
                    RenderSlice(engine, x, y, midAngle, treeItem.Index, cr, ir, angle, sweep, treeItem.IsSelected);
                }
                if (reversed)
                {
                    angle -= sweep;
                }
                else
                {
                    angle += sweep;
                }
            }
        }

        /// <summary>
        /// Clear all the cache for initializing data
        /// </summary>
        private void InitialData()
        {
            _rootIndex = 0;
            _index = 0; 
            _sum = 0; 
            _level = 1;
            _values.Clear();
            _names.Clear();
            _legendLabels.Clear();
            _maps.Clear();
            _parents.Clear();
            _processedData.Clear();
            _selectedSlices.Clear();
        }

        /// <summary>
        /// Get previous items value in same level, it is be used to calculate rotation degree.
        /// </summary>
        private double GetTotal(TreeItem item)
        {
            double value = 0;
            // After navigation through CurrentItems, the shown roots still keep their ParentItem
            // from the full tree. Membership in _processedData therefore decides where the walk
            // stops.
            var parentItem = _processedData.Contains(item) ? null : item.ParentItem;
            if (parentItem != null)
            {
                foreach (var v in parentItem.Items)
                {
                    if (v == item)
                        break;
                    value += Math.Abs(v.Value);
                }
                // Adds the parent's own start. For example, roots A=40 and B=60, where B has
                // children B1=20 and B2=40, give 20 + 40 = 60 for B2.
                value += GetTotal(parentItem);
            } else
            {
                foreach (var v in _processedData)
                {
                    if (v == item)
                        break;
                    value += Math.Abs(v.Value);
                }
            }
            return value;

        }

        /// <summary>
        /// Calculate each item value including parent -> the sum of all sub-items
        ///                  level   -> depends on how many parents in hierarchical data.
        ///                  index   -> For example, root is 0, and there are two items (children items of sub-level: root).
        ///                                      Root<br/>
        ///                                      /    \<br/>
        ///                                    1       2<br/>
        ///                  item 1 belongs to sub level 1, and index is 1.
        ///                  item 2 belongs to sub level 1, and index is 2.
        /// </summary>
        private double CalculateValueAndLevel(List<TreeItem> arr, int level)
        {
            var sum = 0D;
            // _level ends as the deepest level reached, and it sets the ring count.
            if (_level < level)
            {
                _level = level;
            }
            arr.ForEach(v =>
            {
                double all;
                if (level == 1)
                {
                    v.RootIndex = _rootIndex++;
                    // Only root items get a legend label.
                    _legendLabels.Add(v.Name);
                }
                if (v.HasItems)
                {
                    // Parent index
                    _parents.Add(v);
                    all = CalculateValueAndLevel(v.Items, level + 1);
                }
                else
                {
                    // A parent's own value is replaced by the sum of its children's magnitudes. A
                    // leaf keeps its sign, but it counts by magnitude.
                    all = v.Value;
                }
                if (_parents.Count != 0)
                {
                    v.ParentItem = _parents[_parents.Count - 1];
                }
                v.Value = all;
                // Indices are assigned after the children, so a root A with children A1 and A2
                // gives A1=0, A2=1 and A=2.
                v.Index = _index;
                _values.Add(all);
                _names.Add(v.Name);
                // _index is reset before every full pass, so keys do not repeat within one pass.
                _maps.Add(_index++, v);
                sum += Math.Abs(all);
            });
            if (_parents.Count != 0)
            {
                _parents.RemoveAt(_parents.Count - 1);
            }
            return sum;
        }

        /// <summary>
        /// Return maps
        /// </summary>
        private Dictionary<int, TreeItem> Maps
        {
            get
            {
                return _maps;
            }
        }

        /// <summary>
        /// Get item
        /// </summary>
        internal TreeItem GetTreeItem(int i)
        {
            if (Maps != null && Maps.ContainsKey(i)) return Maps[i];
            return null;
        }

        /// <summary>
        /// Return original data object, please notice if binding is ItemsPath, it will return all the original items
        /// because sub-level items are builded from root node - items.
        /// </summary>
        internal object GetItem( string childItemsPath, int i)
        {
            var treeItem = GetTreeItem(i);
            // With no childItemsPath, the flat source items are returned instead of the single
            // original object.
            return treeItem != null ?   string.IsNullOrEmpty(childItemsPath) ? treeItem.OriginalFlatItems : treeItem.OriginalItem : null;
        }

        /// <summary>
        /// It is used for navigate Hierarchical data.
        /// </summary>
        internal List<TreeItem> CurrentItems
        {
            get { return _processedData;  }
            // _processedDataCache is left untouched so that OriginalItems still returns the full
            // tree. _parents is already empty after every completed pass.
            set {
                _processedData = value;
                _rootIndex = 0;
                _index = 0;
                _level = 1;
                _values.Clear();
                _names.Clear();
                _maps.Clear();
                _legendLabels.Clear();
                // Recomputes Value and Index on the shared TreeItem objects, so the numbers shown
                // match the new root set.
                _sum = CalculateValueAndLevel(_processedData, 1);
            }
        }

        /// <summary>
        /// Return original data which has been processed from ChildItemsBinding or ItemsPath.
        /// </summary>
        internal List<TreeItem> OriginalItems
        {
            get { return _processedDataCache; }
        }
    }

}
