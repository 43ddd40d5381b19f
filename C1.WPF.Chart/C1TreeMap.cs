/*
 * Draws hierarchical data as nested rectangles by means of a TreeMapRenderer. The constructor
 * creates the renderer, and OnApplyTemplate hands it to the "canvas" template part. Data and
 * property changes reach FlexChartBase callbacks. Collection changes arrive through a
 * CollectionHelper whose handler sets _dataChanged and calls Invalidate; Invalidate marks the
 * canvas dirty and requests an arrange pass while no update is pending. Mouse input serves two
 * paths: Point selection mode sets SelectedItem from a hit test, and a nonzero MaxDepth attaches a
 * handler that drills down or up by replacing the renderer's CurrentItems. SaveImage renders
 * through the same renderer into an SVG or Direct2D engine. The ITreeMap node callbacks raise
 * NodeRendering and NodeRendered with each node's bounds and depth.
 */
using C1.Chart;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using System.Text;

namespace C1.WPF.Chart
{
    [TemplatePart(Name = CanvasElementName, Type = typeof(RenderCanvas))]
    public class C1TreeMap : FlexChartBase, ITreeMap
    {
        /// <summary>
        /// Stays null until OnApplyTemplate finds the template part, so Invalidate does nothing
        /// before the template is applied.
        /// </summary>
        private RenderCanvasBase _canvas;
        internal const string CanvasElementName = "canvas";
        private TreeMapRenderer _renderer;
        private DataLabel _dataLabel;
        static C1TreeMap()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(C1TreeMap), new FrameworkPropertyMetadata(typeof(C1TreeMap)));
        }

        /// <summary>
        /// The renderer exists from construction on, so HitTest, GetContent and legend labels can
        /// be called before the template is applied. The default DataLabel is pointed back at this
        /// chart.
        /// </summary>
        public C1TreeMap()
        {
            _renderer = new TreeMapRenderer(this);
            _dataLabel = new DataLabel();
            _dataLabel.Chart = this;
        }

        /// <summary>
        /// BindingName and ChildItemsPath use DataPropertyChanged because they change which data is
        /// read. ChartType and MaxDepth go through PropertyChanged instead.
        /// </summary>
        public static readonly DependencyProperty BindingNameProperty =
            DependencyProperty.Register("BindingName", typeof(string), typeof(C1TreeMap),
            new PropertyMetadata("", new PropertyChangedCallback(FlexChartBase.DataPropertyChanged)));

        public string BindingName
        {
            get
            {
                return (string)GetValue(BindingNameProperty);
            }
            set
            {
                SetValue(BindingNameProperty, value);
            }
        }

        public static readonly DependencyProperty ChartTypeProperty =
            DependencyProperty.Register("ChartType", typeof(TreeMapType), typeof(C1TreeMap),
            new PropertyMetadata(TreeMapType.Squarified, new PropertyChangedCallback(FlexChartBase.PropertyChanged)));

        public TreeMapType ChartType
        {
            get
            {
                return (TreeMapType)GetValue(ChartTypeProperty);
            }
            set
            {
                SetValue(ChartTypeProperty, value);
            }
        }

        public static readonly DependencyProperty ChildItemsPathProperty =
            DependencyProperty.Register("ChildItemsPath", typeof(string), typeof(C1TreeMap),
                new PropertyMetadata(null, new PropertyChangedCallback(FlexChartBase.DataPropertyChanged)));

        public string ChildItemsPath
        {
            get
            {
                return (string)GetValue(ChildItemsPathProperty);
            }
            set
            {
                SetValue(ChildItemsPathProperty, value);
            }
        }

        /// <summary>
        /// The default 0 leaves mouse drill-down detached; any nonzero value attaches it (see
        /// MaxDepthPropertyChanged).
        /// </summary>
        public static readonly DependencyProperty MaxDepthProperty =
            DependencyProperty.Register("MaxDepth", typeof(int), typeof(C1TreeMap),
            new PropertyMetadata(0, new PropertyChangedCallback(MaxDepthPropertyChanged)));

        public int MaxDepth
        {
            get
            {
                return (int)GetValue(MaxDepthProperty);
            }
            set
            {
                SetValue(MaxDepthProperty, value);
            }
        }

        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(C1TreeMap),
            new PropertyMetadata(null, new PropertyChangedCallback(OnSelectionChanged)));

        public object SelectedItem
        {
            get
            {
                return GetValue(SelectedItemProperty);
            }
            set
            {
                SetValue(SelectedItemProperty, value);
            }
        }

        /// <summary>
        /// The setter rebinds and redraws only when a different instance is assigned. Null is
        /// accepted and stored without being given a chart.
        /// </summary>
        public DataLabel DataLabel
        {
            get
            {
                return _dataLabel;
            }
            set
            {
                if (_dataLabel != value)
                {
                    _dataLabel = value;
                    if (_dataLabel != null)
                        _dataLabel.Chart = this;
                    Invalidate();
                }
            }
        }

        public event EventHandler<RenderNodeEventArgs> NodeRendering;
        public event EventHandler<RenderNodeEventArgs> NodeRendered;

        /// <summary>
        /// Converts the WPF Point into the renderer's _Point type. Drill-down and selection both
        /// measure clicks through this method.
        /// </summary>
        public override HitTestInfo HitTest(Point pt)
        {
            return _renderer.HitTest(new _Point(pt.X, pt.Y));
        }

        IDataLabel ITreeMap.DataLabel
        {
            get { return _dataLabel; }
        }

        IEnumerable ITreeMap.Items
        {
            get
            {
                return ItemsSource as IEnumerable;
            }
        }

        bool ITreeMap.OnLabelRendering(IRenderEngine engine, ref string text, object item, _Point pt)
        {
            return true;
        }

        void ITreeMap.OnLabelRendered(IRenderEngine engine, string text, object item, _Point pt)
        {
        }

        string[] ITreeMap.GetLegendLabels()
        {
            return _renderer.GetLegendLabels();
        }


        internal override Canvas RenderCanvas
        {
            get
            {
                return _canvas;
            }
        }

        /// <summary>
        /// The control needs the "canvas" part. A template without a RenderCanvasBase under that
        /// name raises an exception here instead of failing silently later.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _canvas = GetTemplateChild(CanvasElementName) as RenderCanvasBase;
            if (_canvas != null)
            {
                _canvas.Renderer = _renderer;

                Invalidate();
            }
            else throw new Exception("Can't find render canvas");
        }

        /// <summary>
        /// _updating is a counter kept by the base class. While it is nonzero, redraw requests are
        /// dropped. When it is zero and the canvas exists, _dataChanged is cleared, the canvas is
        /// flagged Dirty and a new arrange pass is requested.
        /// </summary>
        public override void Invalidate()
        {
            if (_updating == 0 && _canvas != null)
            {
                if (_dataChanged)
                {
                    _dataChanged = false;
                }
                _canvas.Dirty = true;
                _canvas.InvalidateArrange();

            }
        }
        private CollectionHelper _collectionHelper;
        protected override void OnItemsSourceChanged(object oldValue)
        {
            // On later source changes the same helper is disposed and given the new source. Its
            // CollectionChanged subscription stays in place, so HandleCollectionChanged is not
            // attached twice.
            if (_collectionHelper != null)
            {
                _collectionHelper.Dispose();
                _collectionHelper.ItemsSource = ItemsSource;
            }
            else
            {
                _collectionHelper = new CollectionHelper(ItemsSource);
                _collectionHelper.CollectionChanged += HandleCollectionChanged;
            }
            // Items get property-change tracking only when the source as a whole converts to
            // IEnumerable<INotifyPropertyChanged>, for example a List of a reference type that
            // implements the interface. Any other source skips this step.
            NotifyPropertyChanged(ItemsSource);
            base.OnItemsSourceChanged(oldValue);
        }

        private void NotifyPropertyChanged(object obj)
        {
            if (obj is IEnumerable<INotifyPropertyChanged> list)
            {
                NotifyPropertyChanged(list);
            }
        }
        private void NotifyPropertyChanged(IEnumerable<INotifyPropertyChanged> ipcs)
        {
            foreach (var item in ipcs)
            {
                _collectionHelper.AttachPropertyChangedEvent(item);
            }
        }

        /// <summary>
        /// Any change reported by the helper counts as a data change and triggers a redraw.
        /// </summary>
        private void HandleCollectionChanged(object sender, EventArgs e)
        {
            _dataChanged = true;
            Invalidate();
        }

        protected override string GetContent(HitTestInfo hti, string template)
        {
            return _renderer.GetContent(hti, template);
        }

        /// <summary>
        /// The base handler runs first. Selection happens only in Point mode, and Tree_MouseDown,
        /// when attached, handles the same click as well.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            if(SelectionMode == ChartSelectionMode.Point)
            {
                Point pt = e.GetPosition(this);
                HandleSelection(pt);
            }
        }

        /// <summary>
        /// Only a hit on an item with distance below 2.0 selects it. A click anywhere else, such as
        /// empty space, sets SelectedItem to null.
        /// </summary>
        private void HandleSelection(Point pt)
        {
            var hit = HitTest(pt);
            if (hit.Item != null && hit.Distance < 2.0)
                SelectedItem = hit.Item;
            else
                SelectedItem = null;
        }

        /// <summary>
        /// A w or h of 0 falls back to ActualWidth or ActualHeight, truncated to int. The
        /// background is chosen in this order: backColor; this control's Background; the canvas
        /// background if it is a non-transparent solid color; the parent's Background when the
        /// parent is a Control or Panel; otherwise white. The stream must support Seek, because it
        /// is rewound to the start after writing.
        /// </summary>
        public void SaveImage(System.IO.Stream stream, ImageFormat fmt, int w = 0, int h = 0, System.Windows.Media.Color? backColor = null)
        {
            if (_renderer != null)
            {
                int graphW = (w == 0) ? (int)ActualWidth : w;
                int graphH = (h == 0) ? (int)ActualHeight : h;


                System.Windows.Media.Brush backBrush = new System.Windows.Media.SolidColorBrush() { Color = System.Windows.Media.Colors.White };
                // Only a SolidColorBrush yields a color here. Any other brush type leaves ccbcolor
                // Transparent, so the canvas branch below is skipped for it.
                System.Windows.Media.Brush ccb = _canvas?.Background;
                System.Windows.Media.Color ccbcolor = System.Windows.Media.Colors.Transparent;
                if (ccb is System.Windows.Media.SolidColorBrush)
                {
                    ccbcolor = (ccb as System.Windows.Media.SolidColorBrush).Color;
                }

                if (backColor != null)
                {
                    backBrush = new System.Windows.Media.SolidColorBrush() { Color = backColor.Value };
                }
                else if (Background != null)
                {
                    backBrush = Background;
                }
                else if (_canvas != null && ccb != null && ccbcolor != System.Windows.Media.Colors.Transparent)
                {
                    backBrush = _canvas.Background;
                }
                else
                {
                    System.Windows.Controls.Control panel = Parent as System.Windows.Controls.Control;
                    if (panel != null && panel.Background != null)
                        backBrush = panel.Background;
                    else
                    {
                        System.Windows.Controls.Panel phost = Parent as System.Windows.Controls.Panel;
                        if (phost != null && phost.Background != null)
                            backBrush = phost.Background;
                    }
                }

                // For SVG the background is drawn as a full-size rectangle, and the fill is reset
                // to null before the renderer draws. The markup from engine.ToString() is then
                // written as UTF-8 bytes.
                if (fmt == ImageFormat.Svg)
                {
                    var engine = new SvgRenderEngine(graphW, graphH);
                    engine.SetFill(backBrush);
                    engine.DrawRect(0, 0, graphW, graphH);
                    engine.SetFill(null);

                    _renderer.Render(engine, graphW, graphH);
                    var result = Encoding.UTF8.GetBytes(engine.ToString());
                    if (result != null && result.Length > 0)
                    {
                        stream.Write(result, 0, result.Length);
                    }
                    stream.Seek(0, System.IO.SeekOrigin.Begin);
                }
                else
                {
                    // Other formats draw on a Direct2D engine over a new canvas of the target
                    // size, with the background passed to BeginDraw. EndDraw must come before
                    // SaveImage writes the result, and the engine is disposed afterward.
                    var engine = new Direct2DRenderEngine(true);
                    engine.SetCanvas(new Canvas() { Width = graphW, Height = graphH });
                    engine.BeginDraw(true, backBrush, new Size(graphW, graphH));

                    _renderer.Render(engine, graphW, graphH);

                    engine.EndDraw();
                    engine.SaveImage(stream, fmt, graphW, graphH);
                    engine.Dispose();
                    engine = null;
                }
                stream.Seek(0, System.IO.SeekOrigin.Begin);
            }
        }

        /// <summary>
        /// Convert.ToBoolean on the int maps 0 to false and any other value, negative ones
        /// included, to true. So MaxDepth 0 detaches Tree_MouseDown, while 1 or 3 attaches exactly
        /// one copy. The base PropertyChanged then runs for every change.
        /// </summary>
        protected static void MaxDepthPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            C1TreeMap tree = obj as C1TreeMap;
            if (tree != null)
            {
                if (Convert.ToBoolean(e.NewValue))
                {
                    tree.MouseDown -= tree.Tree_MouseDown;
                    tree.MouseDown += tree.Tree_MouseDown;
                }
                else
                {
                    tree.MouseDown -= tree.Tree_MouseDown;
                }
            }
            FlexChartBase.PropertyChanged(obj, e);
        }

        /// <summary>
        /// Unlike point selection, this handler does not check SelectionMode. It searches
        /// ProcessedItems, the whole processed tree, so a clicked node is found at any depth.
        /// </summary>
        private void Tree_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var hit = HitTest(e.GetPosition(this));
                if (hit.Distance < 2.0)
                {
                    // Drill down into the children items.
                    var viewItem = GetViewItem(ProcessedItems, hit.Item);
                    if (viewItem != null && viewItem.Items.Any())
                    {
                        List<TreeItem> treeItems = new List<TreeItem>();

                        // Show the child items when the parent is clicked and MaxDepth is less than 2
                        if (MaxDepth < 2 && viewItem.Items != null && viewItem.Items.Any())
                        {
                            treeItems.AddRange(viewItem.Items);
                        }
                        // Show just another group when Maxdepth is greater than 1
                        else
                        {
                            treeItems.Add(viewItem);
                        } 

                        CurrentItems = treeItems;
                    }
                }
            }
            else if (e.RightButton == MouseButtonState.Pressed)
            {
                // A null CurrentItems has no node to climb from, so the click is ignored.
                if (CurrentItems == null)
                    return;

                // Travel up to the parent node.
                var item = CurrentItems.FirstOrDefault();
                // With MaxDepth below 2, the list shown is the grandparent's Items, that is, the
                // parent and its siblings. If no grandparent with items exists, the list stays
                // empty when assigned. With MaxDepth 2 or more, the parent alone becomes the root:
                // viewing [A1] whose parent is A gives [A]. When the first item has no parent,
                // CurrentItems is set back to null.
                if (item != null && item.ParentItem != null)
                {
                    List<TreeItem> treeItems = new List<TreeItem>();

                    if (MaxDepth < 2)
                    {
                        if (item.ParentItem.ParentItem != null && item.ParentItem.ParentItem.Items.Any())
                        {
                            treeItems.AddRange(item.ParentItem.ParentItem.Items);
                        }
                    }
                    else
                    {
                        treeItems.Add(item.ParentItem);
                    }

                    CurrentItems = treeItems;
                }
                else
                {
                    CurrentItems = null;
                }
            }
        }

        /// <summary>
        /// This search matches the one in C1Sunburst. It compares object references on OriginalItem
        /// or OriginalFlatItems, checks each level before descending, and returns the first match
        /// depth-first, or null.
        /// </summary>
        private TreeItem GetViewItem(List<TreeItem> items, object dataItem)
        {
            TreeItem viewItem = null;
            viewItem = items.Where(p => p.OriginalItem == dataItem || p.OriginalFlatItems == dataItem).FirstOrDefault();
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
        /// A new args object is built for each node even without subscribers. Handlers receive the
        /// render engine, so they can draw into the node's rectangle.
        /// </summary>
        void ITreeMap.OnNodeRendering(IRenderEngine engine, object item, double x, double y, double width, double height, int depth, bool isTitle)
        {
            RenderNodeEventArgs ev = new RenderNodeEventArgs(engine, item, x, y, width, height, depth, isTitle);
            if (NodeRendering != null)
            {
                NodeRendering(this, ev);
            }
        }

        void ITreeMap.OnNodeRendered(IRenderEngine engine, object item, double x, double y, double width, double height, int depth, bool isTitle)
        {
            RenderNodeEventArgs ev = new RenderNodeEventArgs(engine, item, x, y, width, height, depth, isTitle);
            if (NodeRendered != null)
            {
                NodeRendered(this, ev);
            }
        }
        /// <summary>
        /// The renderer's full processed tree. It is used only as the search root for drill-down
        /// and never assigned here.
        /// </summary>
        internal List<TreeItem> ProcessedItems
        {
            get
            {
                return _renderer.ProcessedItems;
            }
        }
        /// <summary>
        /// Setting this changes which part of the tree the renderer draws and redraws at once.
        /// </summary>
        internal List<TreeItem> CurrentItems
        {
            get
            {
                return _renderer.CurrentItems;
            }
            set
            {
                _renderer.CurrentItems = value;
                Invalidate();
            }
        }
    }

    /// <summary>
    /// Carries one node's item, bounds, depth and title flag. The constructor is internal and the
    /// setters are private, so handlers can only read the values.
    /// </summary>
    public class RenderNodeEventArgs : BaseRenderEventArgs
    {
        internal RenderNodeEventArgs(IRenderEngine engine, object item, double x, double y, double width, double height, int depth, bool isTitle)
        :base(engine)
        {
            Item = item;
            X = x;
            Y = y;
            Width = width;
            Height = height;
            Depth = depth;
            IsTitle = isTitle;
        }

        public double X { get; private set; }
        public double Y { get; private set; }
        public double Width { get; private set; }
        public double Height { get; private set; }
        public object Item { get; private set; }
        public int Depth { get; private set; }
        public bool IsTitle { get; private set; }
    }
}
