using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;

namespace C1.WPF.Chart
{
    /// <summary>
    /// Defines some common properties for series in chart.
    /// </summary>
    public class Series : DependencyObject, C1.Chart.ISeries, C1.Chart.IStyleProvider, IDisposable
    {
        #region ** inner types
        // object that holds axis grouping information for the series
        // so that we don't have to compute it again and again
        internal class AxisGroupInfo
        {
            // base source before grouping
            public object OriginalSource { get; set; }
            // binding
            public string Binding { get; set; }
            // group path
            public string GroupNames { get; set; }
            // group item path
            public string ItemsPath { get; set; }

            // the grouped items
            public object Data { get; set; }

            // additional: the grouped labels
            internal List<IEnumerable<C1.Chart.DoubleRange>> AxisGroupedLabels { get; set; }
        }
        #endregion

        #region ** fields

        /// <summary>
        /// Created lazily by the first GetValues call with a usable source, and released by
        /// Dispose.
        /// </summary>
        private BoundSeriesArrays _boundSeriesArray = null;

        #endregion

        #region ** dependency objects

        /// <summary>
        /// Identifies the <see cref="Series.BindingX"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty BindingXProperty =
            DependencyProperty.Register(
                "BindingX", typeof(string), typeof(Series), new PropertyMetadata(string.Empty, OnPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="Series.Binding"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty BindingProperty =
            DependencyProperty.Register(
                "Binding", typeof(string), typeof(Series), new PropertyMetadata(string.Empty, OnPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="Series.ItemsSource"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(
                "ItemsSource", typeof(object), typeof(Series), new PropertyMetadata(null, OnPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="Series.Style"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty StyleProperty =
            DependencyProperty.Register(
                "Style", typeof(ChartStyle), typeof(Series), new PropertyMetadata(null, OnPropertyChanged));
        
        /// <summary>
        /// Identifies the <see cref="Series.AltStyle"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AltStyleProperty =
            DependencyProperty.Register(
                "AltStyle", typeof(ChartStyle), typeof(Series), new PropertyMetadata(null, OnPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="Series.SymbolStyle"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SymbolStyleProperty =
            DependencyProperty.Register(
                "SymbolStyle", typeof(ChartStyle), typeof(Series), new PropertyMetadata(null, OnPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="Series.DataLabel"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DataLabelProperty =
            DependencyProperty.Register(
                "DataLabel", typeof(DataLabel), typeof(Series), new PropertyMetadata(null, OnDataLabelChanged));

        /// <summary>
        /// Identifies the <see cref="Series.ChartType"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ChartTypeProperty =
            DependencyProperty.Register(
                "ChartType", typeof(C1.Chart.ChartType), typeof(Series), new PropertyMetadata(C1.Chart.ChartType.Column, OnPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="Series.Visibility"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty VisibilityProperty =
            DependencyProperty.Register(
                "Visibility", typeof(C1.Chart.SeriesVisibility), typeof(Series), new PropertyMetadata(C1.Chart.SeriesVisibility.Visible, OnVisiblityChanged));

        /// <summary>
        /// Identifies the <see cref="Series.SymbolMarker"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SymbolMarkerProperty =
            DependencyProperty.Register(
                "SymbolMarker", typeof(C1.Chart.SymbolMarker), typeof(Series), new PropertyMetadata(C1.Chart.SymbolMarker.Dot, OnPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="Series.SymbolSize"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SymbolSizeProperty =
            DependencyProperty.Register(
                "SymbolSize", typeof(int), typeof(Series), new PropertyMetadata(10, OnPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="Series.StackingGroup"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty StackingGroupProperty =
            DependencyProperty.Register(
                "StackingGroup", typeof(int), typeof(Series), new PropertyMetadata(-1, OnPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="Series.LegendGroup"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty LegendGroupProperty =
            DependencyProperty.Register(
                "LegendGroup", typeof(string), typeof(Series), new PropertyMetadata("", OnPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="Series.Tooltip"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TooltipProperty =
            DependencyProperty.Register(
                "Tooltip", typeof(string), typeof(Series), new PropertyMetadata(null));

        #endregion

        #region ** private fields

        private string _seriesName;
        private Axis _ax;
        private Axis _ay;
        private C1.Chart.IChart _chart;
        // grouping support
        AxisGroupInfo _groupInfo = null;

        /// <summary>
        /// Only replacing the whole object invalidates the chart. Changing its members, as the
        /// grouping callback does, does not.
        /// </summary>
        internal AxisGroupInfo GroupInfo 
        {
            get { return _groupInfo; }
            private set
            {
                _groupInfo = value;
                var baseChart = this.Chart as FlexChartBase;
                if (baseChart != null)
                    baseChart.Invalidate();
            }
        }

        #endregion

        #region ** internal methods

        internal Axis CategoryAxis
        {
            get
            {
                // The category axis is Y when the chart type is Bar or the chart is rotated, and X
                // otherwise. The series' own axis is preferred, then the chart's axis. Chart must
                // be set before this is read.
                Axis axis = (!(ChartType != C1.Chart.ChartType.Bar && !this.Chart.IsRotated()) ? AxisY : AxisX) as Axis;
                if (axis == null)
                    axis = (!(this.Chart.ChartType != C1.Chart.ChartType.Bar && !this.Chart.IsRotated()) ? this.Chart.AxisY : this.Chart.AxisX) as Axis;

                return axis;
            }
        }

        #endregion

        #region ** public members

        /// <summary>
        /// Returns null when there are no member paths or no items source. dim indexes MemberPaths,
        /// so 0 is the first Binding member and 1 is BindingX.
        /// </summary>
        public virtual double[] GetValues(int dim)
        {
            double[] values = null;

            // get actual itemssource (take grouping into account)
            object itemsSource = this.ActualItemsSource;

            // hierarchical grouping - we need to modify the ItemsSource(and hence the underlying collection of data points), create grouping rows etc.)
            if ((CategoryAxis != null) && (!String.IsNullOrEmpty(CategoryAxis.GroupNames)))
            {
                // collect grouping info
                if (GroupInfo != null
                    && GroupInfo.OriginalSource == this.ActualItemsSource
                    && GroupInfo.Binding == this.ActualBinding
                    && GroupInfo.GroupNames == CategoryAxis.GroupNames
                    && GroupInfo.ItemsPath == CategoryAxis.GroupItemsPath)
                {
                    // Cached object still remain 
                    itemsSource = GroupInfo.Data;
                }
                else
                {
                    // The grouped source and labels are cached under the source reference,
                    // Binding, GroupNames and GroupItemsPath; BindingX is not part of the key.
                    // itemsSource is replaced only if the callback runs before this call returns.
                    C1.Chart.AxisGroupingUtil.PrepareHierarchicalItems(
                            this.ActualItemsSource,
                            this.ActualBindingX,
                            this.ActualBinding,
                            CategoryAxis.GroupNames,
                            CategoryAxis.GroupItemsPath,
                    (System.Object src, List<IEnumerable<C1.Chart.DoubleRange>> labelGroups) =>
                        {
                            if (this.GroupInfo == null)
                                this.GroupInfo = new Series.AxisGroupInfo();

                            // Records the key that the check above compares, so later calls reuse
                            // Data instead of regrouping.
                            this.GroupInfo.OriginalSource = this.ActualItemsSource;
                            this.GroupInfo.Binding = this.ActualBinding;
                            this.GroupInfo.GroupNames = CategoryAxis.GroupNames;
                            this.GroupInfo.ItemsPath = CategoryAxis.GroupItemsPath;
                            // The labels go to the category axis as well, which draws the group
                            // headers from them.
                            itemsSource = this.GroupInfo.Data = src;
                            this.GroupInfo.AxisGroupedLabels = labelGroups;
                            
                            if(CategoryAxis!=null)
                             CategoryAxis.AxisGroupedLabels = labelGroups;
                        });
                }
            }

            // When the source changes, the bound arrays are reused rather than recreated, so their
            // change callback stays attached.
            if (MemberPaths != null && itemsSource != null)
            {
                if (_boundSeriesArray == null)
                {
                    // Whatever BoundSeriesArrays reports through this callback is handled like an
                    // ItemsSource change.
                    _boundSeriesArray = new BoundSeriesArrays(MemberPaths, itemsSource, () => {
                        HandleItemsSourceChanged();
                    });
                }
                else
                {
                    // A new source reference, a changed collection or a different path count
                    // resets every dimension.
                    if (_boundSeriesArray.ItemsSource != itemsSource || _boundSeriesArray.IsCollectionChanged
                        || _boundSeriesArray.MemberPaths.Length != MemberPaths.Length)
                    {
                        _boundSeriesArray.ResetAll();
                        _boundSeriesArray.MemberPaths = MemberPaths;
                        _boundSeriesArray.ItemsSource = itemsSource;
                    }
                    else
                    {
                        // Lengths are equal here, so an index-wise compare is valid. Only
                        // dimensions whose path changed lose their cached values.
                        for (int i = 0; i < _boundSeriesArray.MemberPaths.Length; i++)
                        {
                            if (_boundSeriesArray.MemberPaths[i] != MemberPaths[i])
                            {
                                _boundSeriesArray.ClearCache(i);
                                _boundSeriesArray.MemberPaths[i] = MemberPaths[i];
                            }
                        }
                    }
                }

                values = _boundSeriesArray.GetValus(dim);
            }

            return values;
        }

        /// <summary>
		/// Gets the data type of the specified dimension.
		/// </summary>
		/// <param name="dim">The dimension index, starting at 0 which addresses the X dimension.</param>
		/// <returns>The data type of the specified dimension.</returns>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public virtual C1.Chart.DataType GetDataType(int dim)
        {
            // Only an exact DateTime member is treated as Date. Before the first GetValues there
            // are no bound arrays, so every dimension reports Number.
            if (_boundSeriesArray != null && _boundSeriesArray.GetDataType(dim) == typeof(DateTime))
                return C1.Chart.DataType.Date;
            else
                return C1.Chart.DataType.Number;
        }

        /// <summary>
        /// Returns the series name.
        /// </summary>
        public override string ToString()
        {
            // Can be null, since SeriesName is not initialised.
            return SeriesName;
        }

        #endregion

        #region ** object model
        /// <summary>
        /// Determines whether the series is hit at the specified point.
        /// </summary>
        /// <param name="point">Point to test.</param>
        /// <param name="testLines">Indicates whether only the points near lines or areas should be hit tested.</param>
        /// <returns>
        /// If the series is hit, the function returns an object that implements the <see cref="C1.Chart.HitTestInfo"/> interface; otherwise, it returns null.
        /// </returns>
        public virtual C1.Chart.HitTestInfo HitTest(System.Windows.Point point, bool testLines = false)
        {
            C1.Chart.HitTestInfo ht = null;
            var c = this.Chart as FlexChart;
            if (c != null)
            {
                // The renderer addresses series by position, so a series that is not in a
                // FlexChart's Series collection gets null.
                int i = c.Series.IndexOf(this);
                if (i >= 0)
                    ht = c.Renderer.HitTest(new C1.Chart._Point(point.X, point.Y), i, testLines);
            }
            return ht;
        }

        #endregion
        
        #region ** public properties
        /// <summary>
        /// Gets or sets the name of a member of the item source that contains the X values of the data points.
        /// </summary>
        public string BindingX
        {
            get { return (string)GetValue(BindingXProperty); }
            set { SetValue(BindingXProperty, value); }
        }

        /// <summary>
        /// Gets or sets the name of a member of the item source that will be used to create the data points.
        /// </summary>
        public string Binding
        {
            get { return (string)GetValue(BindingProperty); }
            set { SetValue(BindingProperty, value); }
        }
        /// <summary>
        /// Gets or sets the item source.
        /// </summary>
        public object ItemsSource
        {
            get { return GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Gets or sets the pen and brush of the series.
        /// </summary>
        public ChartStyle Style 
        {
            get { return (ChartStyle)GetValue(StyleProperty); }
            set { SetValue(StyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the alternative pen and brush of the series.
        /// </summary>
        public ChartStyle AltStyle
        {
            get { return (ChartStyle)GetValue(AltStyleProperty); }
            set { SetValue(AltStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the pen and brush used to draw the symbols on line and scatter charts.
        /// </summary>
        public ChartStyle SymbolStyle
        {
            get { return (ChartStyle)GetValue(SymbolStyleProperty); }
            set { SetValue(SymbolStyleProperty, value); }
        }

        /// <summary>
        /// Gets an object used to display data values for individual elements in the chart.
        /// </summary>
        public DataLabel DataLabel
        {
            get { return (DataLabel)GetValue(DataLabelProperty); }
            set { SetValue(DataLabelProperty, value); }
        }

        /// <summary>
        /// Occurs when the series symbol is about to be rendered.
        /// </summary>
        public event EventHandler<RenderSymbolEventArgs> SymbolRendering;

        /// <summary>
        /// Occurs after the series symbol has been rendered.
        /// </summary>
        public event EventHandler<RenderSymbolEventArgs> SymbolRendered;

        /// <summary>
        /// Gets or sets the chart type for drawing this series.
        /// </summary>
        public C1.Chart.ChartType ChartType
        {
            get { return (C1.Chart.ChartType)GetValue(ChartTypeProperty); }
            set { SetValue(ChartTypeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the series's visibility in the chart.
        /// </summary>
        public C1.Chart.SeriesVisibility Visibility
        {
            get { return (C1.Chart.SeriesVisibility)GetValue(VisibilityProperty); }
            set { SetValue(VisibilityProperty, value); }
        }

        /// <summary>
        /// Gets or sets the symbol type used to draw the series symbols.
        /// </summary>
        public C1.Chart.SymbolMarker SymbolMarker
        {
            get { return (C1.Chart.SymbolMarker)GetValue(SymbolMarkerProperty); }
            set { SetValue(SymbolMarkerProperty, value); }
        }

        /// <summary>
        /// Gets or sets the size of the symbols.
        /// </summary>
        public int SymbolSize
        {
            get { return (int)GetValue(SymbolSizeProperty); }
            set { SetValue(SymbolSizeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the series name.
        /// </summary>
        public string SeriesName
        {
            get { return _seriesName; }
            set { if (_seriesName != value) { _seriesName = value; Invalidate(); } }
        }

        /// <summary>
        /// Gets or sets the binding to <see cref="C1.WPF.Chart.Axis"/> X of <see cref="C1.WPF.Chart.FlexChart"/>.
        /// </summary>
        [DefaultValue(null)]
        public Axis AxisX
        {
            // The series' current ChartType is copied to the axis only here, and AxisType is
            // forced to X. Changing ChartType later only invalidates.
            get { return _ax; }
            set
            {
                if (_ax != value)
                {
                    _ax = value;
                    if (value != null) value.ChartType = ChartType;
                    if(_ax != null)_ax.AxisType = C1.Chart.AxisType.X;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the binding to <see cref="C1.WPF.Chart.Axis"/> Y of <see cref="C1.WPF.Chart.FlexChart"/>.
        /// </summary>
        [DefaultValue(null)]
        public Axis AxisY
        {
            // Same as AxisX, with AxisType forced to Y.
            get { return _ay; }
            set
            {
                if (_ay != value)
                {
                    _ay = value;
                    if (value != null) value.ChartType = ChartType;
                    if (_ay != null) _ay.AxisType = C1.Chart.AxisType.Y;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets an <see cref="C1.WPF.Chart.FlexChart"/> object that instantiate this instance.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DefaultValue(null)]
        public C1.Chart.IChart Chart
        {
            get { return _chart; }
            set
            {
                if (_chart != value)
                {
                    // Covers a DataLabel that was set before the chart. OnDataLabelChanged covers
                    // the opposite order.
                    _chart = value;
                    if (this.DataLabel != null)
                        this.DataLabel.Chart = _chart as FlexChartBase;
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the index of the stacking group to which this series belongs.
        /// </summary>
        [DefaultValue(0)]
        public int StackingGroup 
        { 
            // The registered default is -1, not 0.
            get { return (int)GetValue(StackingGroupProperty); } 
            set { SetValue(StackingGroupProperty, value); } 
        }

        /// <summary>
        /// Gets or sets the group name of the legend item.
        /// </summary>
        [DefaultValue("")]
        public string LegendGroup 
        { 
            get { return (string)GetValue(LegendGroupProperty); } 
            set { SetValue(LegendGroupProperty, value); } 
        }

        /// <summary>
        /// Gets or sets the tooltip for the series.
        /// </summary>
        /// <remarks>Active when <see cref="C1.WPF.Chart.FlexChart.ToolTipContent"/> is not set.</remarks>
        public string Tooltip 
        { 
            get { return (string)GetValue(TooltipProperty); } 
            set { SetValue(TooltipProperty, value); } 
        }

        #endregion

        #region ** events

        /// <summary>
        /// ItemsSource and Binding changes also close the tooltip and can detach the bound arrays.
        /// BindingX and all other properties only invalidate.
        /// </summary>
        protected static void OnPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            Series s = obj as Series;

            if(args.Property == ItemsSourceProperty || args.Property == BindingProperty)
            {
                s.HandleItemsSourceChanged();
            }
            else
                s.Invalidate();
        }

        /// <summary>
        /// Hands the new label the current chart, which may still be null.
        /// </summary>
        protected static void OnDataLabelChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            Series s = obj as Series;
            if (s.DataLabel != null)
                s.DataLabel.Chart = s.Chart as FlexChartBase;
            s.Invalidate();
        }

        protected static void OnVisiblityChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            Series s = obj as Series;
            // The chart is told before the redraw, so its own visibility handling is applied
            // before the series is drawn.
            var c = s.Chart as FlexChart;
            if(c != null)
                c.OnSeriesVisiblityChanged(s);
            s.Invalidate();
        }
        #endregion

        #region ** protected members

        C1.Chart.IAxis C1.Chart.ISeries.AxisX { get { return _ax; } }
        C1.Chart.IAxis C1.Chart.ISeries.AxisY { get { return _ay; } }

        /// <summary>
        /// Null when ChartType has no local value, so the chart's type applies. Assigning null is
        /// ignored.
        /// </summary>
        C1.Chart.ChartType? C1.Chart.ISeries.ChartType { get { return GetChartType(); } set { if (value.HasValue) ChartType = value.Value; } }
        string C1.Chart.ISeries.Name { get { return SeriesName; } set { SeriesName = value; } }
        object C1.Chart.ISeries.DataSource { get { return ItemsSource; } set { ItemsSource = value; } }
        /// <summary>
        /// One legend entry per series; the index argument is ignored by every legend member here.
        /// </summary>
        int C1.Chart.ISeries.GetLegendItemLength() { return 1; }
        string C1.Chart.ISeries.GetLegendItemName(int index) { return SeriesName; }
        string C1.Chart.ISeries.GetLegendItemGroup(int index) { return LegendGroup; }
        object C1.Chart.ISeries.GetLegendItemImageSource(int index, ref C1.Chart._Size imageSize) { return null; }        
        C1.Chart._Style C1.Chart.ISeries.GetLegendItemStyle(int index) { return GetStyle(); }
        C1.Chart._Style C1.Chart.IStyleProvider.GetStyle(string name) { return GetStyle(name); }
        void C1.Chart.IStyleProvider.SetStyle(C1.Chart._Style style, string name) { SetStyle(style, name); }
        object C1.Chart.ISeries.GetItem(int i) { return GetItem(i); }
        bool C1.Chart.ISeries.HasCustomSymbol { get { return HasCustomSymbol; } }
        bool C1.Chart.ISeries.OnSymbolRendering(C1.Chart.IRenderEngine engine, int i, double x, double y) { return OnSymbolRendering(engine, i, x, y); }
        void C1.Chart.ISeries.OnSymbolRendered(C1.Chart.IRenderEngine engine, int i, double x, double y) { OnSymbolRendered(engine, i, x, y); }

        /// <summary>
        /// Called after the series symbol has been rendered.
        /// </summary>
        /// <param name="engine">Render engine to render the series symbol.</param>
        /// <param name="i">Index of the item.</param>
        /// <param name="x">X coordinate of the symbol.</param>
        /// <param name="y">Y coordinate of the symbol.</param>
        protected virtual void OnSymbolRendered(C1.Chart.IRenderEngine engine, int i, double x, double y)
        {
            if (SymbolRendered != null)
            {
                RenderSymbolEventArgs e = new RenderSymbolEventArgs(engine, this, i, new Point(x, y));
                SymbolRendered(this, e);
            }
        }
        
        /// <summary>
        /// Called when the series symbol is about to be rendered.
        /// </summary>
        /// <param name="engine">Render engine to render the series symbol.</param>
        /// <param name="i">Index of the item.</param>
        /// <param name="x">X coordinate of the symbol.</param>
        /// <param name="y">Y coordinate of the symbol.</param>
        protected virtual bool OnSymbolRendering(C1.Chart.IRenderEngine engine, int i, double x, double y)
        {
            if (SymbolRendering != null)
            {
                RenderSymbolEventArgs e = new RenderSymbolEventArgs(engine, this, i, new Point(x, y));
                SymbolRendering(this, e);
                return !e.Cancel;
            }
            else
                return true;
        }

        /// <summary>
        /// Called when the series element is about to be rendered.
        /// </summary>
        /// <param name="engine">Render engine to render the series element.</param>
        protected virtual bool OnRendering(C1.Chart.IRenderEngine engine)
        {
            return true;
        }

        /// <summary>
        /// Called after the series element has been rendered.
        /// </summary>
        /// <param name="engine">Render engine to render the series element.</param>
        protected virtual void OnRendered(C1.Chart.IRenderEngine engine)
        {
        }

        bool C1.Chart.ISeries.OnRendering(C1.Chart.IRenderEngine engine) { return OnRendering(engine); }
        void C1.Chart.ISeries.OnRendered(C1.Chart.IRenderEngine engine) { OnRendered(engine); }
        
        // returns the data rectangle in logical units, or null if it hasn't been calculated yet.
        C1.Chart._Rect? C1.Chart.ISeries.GetDataRect(C1.Chart._Rect currentRect) { return GetDataRect(currentRect); }
        C1.Chart.IDataLabel C1.Chart.ISeries.DataLabel { get { return this.DataLabel; } }

        /// <summary>
        /// When overridden in a derived class, returns the data rectangle in logical units, or null if it hasn't been calculated yet.
        /// </summary>
        /// <param name="currentRect"></param>
        /// <returns></returns>
        protected virtual C1.Chart._Rect? GetDataRect(C1.Chart._Rect currentRect)
        {
            return null;
        }

        /// <summary>
        /// Gets a value indicating whether the series need to render the symbols by custom.
        /// </summary>
        protected virtual bool HasCustomSymbol
        {
            get { return SymbolRendering != null || SymbolRendered != null; }
        }

        /// <summary>
        /// Computed afresh on each read. Series is a DependencyObject with no DataContext of its
        /// own.
        /// </summary>
        private object GetActualItemsSource()
        {
            if (this.ItemsSource == null)
            {
                // A local binding that produced null is evaluated again against the chart's
                // DataContext through a new proxy each time.
                var b = ReadLocalValue(ItemsSourceProperty) as System.Windows.Data.BindingExpression;
                if (b != null)
                {
                    // Get series DataContext by element path
                    var dcontext = ActualChart != null ? ActualChart.DataContext : null;
                    DataBindingProxy dummy = new DataBindingProxy();
                    dummy.DataContext = dcontext;
                    return dummy.GetValue(b.ParentBinding);
                }
                else
                {
                    if (this.ActualChart == null)
                        return null;
                    // Without a local binding, the chart's ItemsSource is used, then the chart's
                    // DataContext.
                    return this.ActualChart.ItemsSource != null ? this.ActualChart.ItemsSource : this.ActualChart.DataContext;
                }
            }
            else
            {
                return this.ItemsSource;
            }
        }
        /// <summary>
        /// When overridden in a derived class, returns the item at the specified index.
        /// </summary>
        /// <param name="index">Item index.</param>
        /// <returns></returns>
        protected virtual object GetItem(int index)
        {
            //hierarchical data handling
            object itemsSrc = (this.GroupInfo != null && this.GroupInfo.Data != null) ?  this.GroupInfo.Data : this.ActualItemsSource; 
            // Uses the grouped data when grouping ran. Only IList sources can be indexed; any
            // other source, or an index at or past Count, yields null.
            System.Collections.IList l = itemsSrc as System.Collections.IList;
            if (l != null && index < l.Count)//l is null for ItemsSource types like List<ChartTestData>() type
                return l[index];
            else
                return null;
        }

        /// <summary>
        /// When overridden in a derived class, returns the chart type of this series.
        /// </summary>
        /// <returns></returns>
        protected virtual C1.Chart.ChartType? GetChartType()
        {
            // ReadLocalValue returns a BindingExpression for a bound value, so a bound ChartType
            // counts as set; only the registered default yields null.
            if (ReadLocalValue(ChartTypeProperty) == DependencyProperty.UnsetValue)
                return null;
            return ChartType;
        }

        /// <summary>
        /// Called when setting the style with the given style name.
        /// </summary>
        /// <param name="style">Styles to apply.</param>
        /// <param name="name">Style name.</param>
        protected virtual void SetStyle(C1.Chart._Style style, string name)
        {
            // A null style clears the target. Any name other than "AltStyle" or "Symbol",
            // including null, sets the primary Style.
            ChartStyle s = style != null ? new ChartStyle(style) : null;
            if (name == "AltStyle")
                this.AltStyle = s;
            else if (name == "Symbol")
                this.SymbolStyle = s;
            else
                this.Style = s;
        }

        /// <summary>
        /// When overridden in a derived class, returns the style with the given name.
        /// </summary>
        /// <param name="name">
        /// Style name.
        /// Null can be specified to the primary style.
        /// "AltStyle" can be specified to the alternative style.
        /// "Symbol" can be specified to the symbol style.
        /// </param>
        /// <returns></returns>
        protected virtual C1.Chart._Style GetStyle(string name = null)
        {
            // A missing AltStyle yields null, and the caller decides the fallback.
            if (name == "AltStyle")
            {
                return this.AltStyle != null ? this.AltStyle.ToStyle() : null;

            }
            else if (name == "Symbol" && this.SymbolStyle != null)
            {
                return this.SymbolStyle.ToStyle();
            }
            else
            {
                // Without a Style, the primary style defaults to a stroke thickness of 1.
                return this.Style != null ? this.Style.ToStyle() : new C1.Chart._Style { StrokeThickness = 1d };
            }
        }
        
        /// <summary>
        /// This method is called when the <see cref="ItemsSource"/> property is changed. When overridden in a derived class, it can preprocess the item source before drawing the chart and caching.
        /// </summary>
        protected virtual void OnItemsSourceChanged()
        {
            // ToolTip will have stale content
            // especially a problem in default tooltip
            if (ActualChart != null && ActualChart.ToolTip != null)
            {
                // close the tooltip
                ActualChart.ToolTip.IsOpen = false;
            }
            Invalidate();
        }

        #endregion
        #region ** BoundSeriesArrays private definition

        /// <summary>
        /// The bound arrays are detached only when no source remains. GetValues skips them while
        /// the source is null, so they would otherwise keep the old one.
        /// </summary>
        internal void HandleItemsSourceChanged()
        {
            if (_boundSeriesArray != null && ActualItemsSource == null)
                _boundSeriesArray.ItemsSource = null;
            OnItemsSourceChanged();
        }

        /// <summary>
        /// Releases only the bound arrays. A second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_boundSeriesArray != null)
            {
                _boundSeriesArray.Dispose();
                _boundSeriesArray = null;
            }
        }
        
        /// <summary>
        /// Does nothing until the series belongs to a FlexChart.
        /// </summary>
        protected void Invalidate()
        {
            if(ActualChart != null)
                ActualChart.Invalidate();
        }

        /// <summary>
        /// The series' Binding wins, then the chart's, then an empty string when there is no chart.
        /// </summary>
        protected string ActualBinding
        {
            get { return !string.IsNullOrEmpty(Binding) ? Binding : this.ActualChart == null ? string.Empty : this.ActualChart.Binding; }
        }

        protected string ActualBindingX
        {
            get { return !string.IsNullOrEmpty(BindingX) ? BindingX : this.ActualChart == null ? string.Empty : this.ActualChart.BindingX; }
        }
        
        protected object ActualItemsSource
        {
            get
            {
                return GetActualItemsSource();
            }
        }

        /// <summary>
        /// Null when Chart is another IChart implementation, which turns chart-dependent lookups
        /// into no-ops.
        /// </summary>
        protected FlexChart ActualChart
        {
            get { return this.Chart as FlexChart; }
        }

        /// <summary>
        /// Returns null when no Binding is available. A series that is not set to Histogram gets no
        /// data.
        /// </summary>
        protected virtual string[] MemberPaths
        {
            get
            {
                string b = ActualBinding;
                string x = ActualBindingX;
                // Only a Histogram set on this series borrows BindingX. For BindingX "Age" this
                // gives ["Age", "Age"].
                if (string.IsNullOrEmpty(b) && GetChartType() == C1.Chart.ChartType.Histogram)
                {
                    b = x;
                }
                if (string.IsNullOrEmpty(b))
                    return null;
                // The joined string always contains a comma, so Split returns at least two
                // entries. An empty BindingX gives an empty X path.
                string all = (string.IsNullOrEmpty(x) ? string.Empty : x) + "," + (string.IsNullOrEmpty(b) ? string.Empty : b);
                string[] mp = all.Split(',');
                if (mp.Length < 2)
                    return null;
                // Moves the first Binding member to index 0 and X to index 1. BindingX "Date" with
                // Binding "High,Low" gives ["High", "Date", "Low"].
                string tmp = mp[0];
                mp[0] = mp[1];
                mp[1] = tmp;
                return mp;
            }
        }
        
        #endregion
    }
}
