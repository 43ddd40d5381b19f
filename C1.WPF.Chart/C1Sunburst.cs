/*
 * Draws hierarchical data as a pie-derived chart and, when Drilldown is on, lets the user move
 * between levels with the mouse. Bind passes the items source, the binding paths and
 * ChildItemsPath to the SunburstRenderer made in CreateChartRenderer. That call fills the name,
 * legend-label and value lists, which the IPieChart methods return as arrays. A left click on a
 * slice replaces the renderer's CurrentItems with that slice's children, and a right click steps
 * back toward OriginalItems; each change goes through the CurrentItems setter, which calls
 * Invalidate. _render is assigned only in CreateChartRenderer, so Bind, GetItem and the item
 * properties need that call to have happened first.
 */
using System;
using System.Collections.Generic;
using C1.Chart;
using System.Windows;
using System.Windows.Input;
using System.Linq;

namespace C1.WPF.Chart
{
    public class C1Sunburst : FlexPie, ISunburst
    {
        private SunburstRenderer _render;
        public C1Sunburst()
        {
        }

        /// <summary>
        /// Drilldown defaults to false. The callback removes the handler before adding it, so at
        /// most one Sun_MouseDown subscription exists; setting the property to false only removes
        /// it.
        /// </summary>
        public static readonly DependencyProperty DrilldownProperty =
            DependencyProperty.Register("Drilldown", typeof(bool), typeof(C1Sunburst),
            new PropertyMetadata(false, new PropertyChangedCallback((o, e) =>
            {
                C1Sunburst sun = o as C1Sunburst;
                if (sun != null)
                {
                    if (Convert.ToBoolean(e.NewValue))
                    {
                        sun.MouseDown -= sun.Sun_MouseDown;
                        sun.MouseDown += sun.Sun_MouseDown;
                    }
                    else
                    {
                        sun.MouseDown -= sun.Sun_MouseDown;
                    }
                }
            })));

        /// <summary>Whether can drilldown a level through clicking a slice.</summary>
        public bool Drilldown
        {
            get { return (bool)GetValue(DrilldownProperty); }
            set { SetValue(DrilldownProperty, value); }
        }

        public static readonly DependencyProperty ChildItemsPathProperty =
            DependencyProperty.Register("ChildItemsPath", typeof(string), typeof(C1Sunburst),
            new PropertyMetadata(string.Empty));

        /// <summary>The name of the property that contains child items in a multi-level data source.</summary>
        public string ChildItemsPath
        {
            get { return (string)GetValue(ChildItemsPathProperty); }
            set { SetValue(ChildItemsPathProperty, value); }
        }

        private List<string> _names;
        private List<string> _legendLabels;
        private List<double> _values;
        /// <summary>
        /// Each of the three getters returns a new array copied from its list, or null while Bind
        /// has not yet filled the list.
        /// </summary>
        string[] IPieChart.GetLegendLabels()
        {
            return _legendLabels == null? null: _legendLabels.ToArray();
        }

        double[] IPieChart.GetValues()
        {
            return _values == null ? null : _values.ToArray();
        }

        string[] IPieChart.GetNames()
        {
            return _names == null ? null : _names.ToArray();
        }

        /// <summary>
        /// The renderer resolves index i using the current ChildItemsPath, so it is read at call
        /// time rather than captured at bind time.
        /// </summary>
        object IPieChart.GetItem(int i)
        {
            return _render.GetItem(ChildItemsPath, i);
        }

        internal override PieRenderer CreateChartRenderer()
        {
            _render = new SunburstRenderer(this);
            return _render;
        }

        TreeItem ISunburst.GetTreeItem(int i) => _render.GetTreeItem(i);

        /// <summary>
        /// The three out parameters replace all three lists on every bind, keeping names, labels
        /// and values aligned with the same flattened item order.
        /// </summary>
        protected override void Bind()
        {
            _render.PrepareHierarchicalItems(ItemsSource, Binding, BindingName, ChildItemsPath,
                out _names, out _legendLabels, out _values);
        }

        private void Sun_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Process point related interactions only when SelectionMode is set to None.
            if (SelectionMode != ChartSelectionMode.None) return;


            // A hit-test distance below 2.0 counts as clicking a slice. Clicks farther away, and
            // slices with no children, leave the view unchanged.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var hit = HitTest(e.GetPosition(this));
                if (hit.Distance < 2.0)
                {
                    // Drill down into the children items.
                    var viewItem = GetViewItem(CurrentItems, hit.Item);
                    if (viewItem != null && viewItem.Items.Any())
                    {
                        CurrentItems = viewItem.Items;
                    }
                }
            }
            else if (e.RightButton == MouseButtonState.Pressed)
            {
                // Reach to the root, nothing to roll up.
                if (CurrentItems == OriginalItems) return;


                // Travel up to the parent node.
                var item = CurrentItems.FirstOrDefault();
                // The current items are the children of one parent, so going up one level means
                // showing that parent together with its siblings, which are the grandparent's
                // Items. Example: while viewing the children of B, where B is a child of A, the
                // first item's ParentItem is B, B's ParentItem is A, and A.Items (B and its
                // siblings) becomes current. Without a grandparent with items, the view resets to
                // OriginalItems.
                if (item != null && item.ParentItem != null && item.ParentItem.ParentItem != null &&
                    item.ParentItem.ParentItem.Items.Any())
                {
                    CurrentItems = item.ParentItem.ParentItem.Items;
                }
                else
                {
                    CurrentItems = OriginalItems;
                }
            }
        }

	    /// <summary>
		/// Traveses in the view tree model to find the view item associated 
		/// with the provided data item.
		/// </summary>
        private TreeItem GetViewItem(List<TreeItem> items, object dataItem)
        {
            TreeItem viewItem = null;
			// Compares each node's OriginalItem or OriginalFlatItems with dataItem as object
			// references. A match on the current level wins before any descent. The search is
			// depth-first in list order, so the first match found is returned, and an empty list
			// yields null.
			viewItem = items.Where(p => p.OriginalItem == dataItem ||
				(p.OriginalFlatItems == dataItem))
				.FirstOrDefault();

            if (viewItem == null)
            {
                foreach (var item in items)
                {
                    viewItem = GetViewItem(item.Items, dataItem);
                    if (viewItem != null)
                        break;
                }
            }
            return viewItem;
        }

        /// <summary>
        /// Assigning this property redraws the chart immediately through Invalidate, so mouse
        /// handlers only need to set it.
        /// </summary>
        internal List<TreeItem> CurrentItems
        {
            get
            {
                return _render.CurrentItems;
            }
            set
            {
                _render.CurrentItems = value;
                Invalidate();
            }
        }

        internal List<TreeItem> OriginalItems
        {
            get
            {
                return _render.OriginalItems;
            }
        }
    }
}
