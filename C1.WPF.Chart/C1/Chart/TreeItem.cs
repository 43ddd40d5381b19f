/*
 * A node of the hierarchy built by HierarchicalUtils, holding a name, numeric value, children,
 * parent link and the source records it came from. FinItem below is a plain holder of an x
 * position with open, close, high and low values.
 */
using System.Collections.Generic;
using System.Linq;

namespace C1.Chart
{
    class TreeItem
    {
        public TreeItem()
        {
            this.Items = new List<TreeItem>();
            OriginalFlatItems = new List<object>();
        }

        public string Name { get; set; }

        public double Value { get; set; }

        public List<TreeItem> Items { get; set; }

        public string NameField { get; set; }

        public TreeItem ParentItem { get; set; }

        int _rootIndex = 0;

        public int RootIndex
        {
            get { return _rootIndex; }
            // Setting the index reaches the whole subtree, because each child's setter repeats
            // this step for its own children.
            set
            {
                _rootIndex = value;
                this.Items.ForEach(val => val.RootIndex = _rootIndex);
            }
        }

        public int Index { get; set; }

        bool _isSelected = false;

        public bool IsSelected
        {
            get { return _isSelected; }
            // Selecting cascades to all descendants, but clearing does not: children keep their
            // selection when this is set to false.
            set
            {
                _isSelected = value;
                if (_isSelected)
                {
                    this.Items.ForEach(val => val.IsSelected = true);
                }
            }
        }


        public bool HasItems
        {
            get { return this.Items.Any(); }
        }

        public object OriginalItem { get; set; }

        public List<object> OriginalFlatItems { get; set; }
    }
}

namespace C1.Chart
{
    [SmartAssembly.Attributes.DoNotObfuscateType]
    class FinItem
    {
        public double X
        {
            get;
            set;
        }

        public double Open
        {
            get;
            set;
        }

        public double Close
        {
            get;
            set;
        }

        public double High
        {
            get;
            set;
        }

        public double Low
        {
            get;
            set;
        }
    }
}
