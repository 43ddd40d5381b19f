using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using C1.Chart;
using Cc = System.Windows.Controls;
using System.ComponentModel;
using C1.WPF.Chart.Interaction;

namespace C1.WPF.Chart
{
	using Windows = System.Windows;
	/// <summary>
	/// Represents axis of Chart.
	/// </summary>
	public class Axis : Windows.DependencyObject, C1.Chart.IAxis, IStyleProvider
	{
		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="Axis"/> class.
		/// </summary>
		public Axis()
		{
			// IStyleProvider.GetStyle calls Style.ToStyle() directly, so it relies on Style being
			// set here. StyleProperty itself defaults to null.
			Style = new ChartStyle();
			// Major gridlines start with a quarter-unit stroke; minor gridlines start with no
			// settings.
			MajorGridStyle = new ChartStyle { StrokeThickness = 0.25 };
			MinorGridStyle = new ChartStyle();
			// The renderer does layout, conversion and drawing. Most IAxis members below only
			// delegate to it.
			_axrend = new AxisRenderer(this);
			GroupStyle = new ChartStyle();
		}

		#endregion Constructor

		#region Fields

		internal AxisRenderer _axrend;
		/// <summary>
		/// While true, changes to Min and Max leave the cached InitMin and InitMax in place.
		/// </summary>
		internal bool InnerUpdating { get; set; }

		#endregion Fields

		#region Properties

		/// <summary>
		/// NaN means "not cached yet".
		/// </summary>
		private double _initMin = double.NaN, _initMax = double.NaN;

		/// <summary>
		/// Min value if not set, caches the value for optimization.
		/// </summary>
		internal double InitMin
		{
			get
			{
				// Computed on first read and reused until Min is changed outside InnerUpdating. If
				// the computed value is NaN, it is computed again on every read.
				if (double.IsNaN(_initMin))
					_initMin = this.GetMin();
				return _initMin;
			}
		}

		/// <summary>
		/// Max value if not set, caches the value for optimization.
		/// </summary>
		internal double InitMax
		{
			get
			{
				// Same caching rule as InitMin, reset by changes to Max.
				if (double.IsNaN(_initMax))
					_initMax = this.GetMax();
				return _initMax;
			}
		}

		#endregion Properties

		#region DP

		/// <summary>
		/// Defines the <see cref="Title"/> property.
		/// </summary>
		public static readonly Windows.DependencyProperty TitleProperty =
			Windows.DependencyProperty.Register("Title", typeof(string), typeof(Axis), new Windows.PropertyMetadata(null, new System.Windows.PropertyChangedCallback(PropertyChanged)));

		/// <summary>
		/// Defines the <see cref="Labels"/> property.
		/// </summary>
		public static readonly Windows.DependencyProperty LabelsProperty =
			Windows.DependencyProperty.Register("Labels", typeof(bool), typeof(Axis), new Windows.PropertyMetadata(true, new System.Windows.PropertyChangedCallback(PropertyChanged)));

		/// <summary>
		/// Defines the <see cref="Position"/> property.
		/// </summary>
		public static readonly Windows.DependencyProperty PositionProperty =
			Windows.DependencyProperty.Register("Position", typeof(Position), typeof(Axis), new Windows.PropertyMetadata(Position.Auto, new System.Windows.PropertyChangedCallback(PropertyChanged)));

		/// <summary>
		/// Defines the <see cref="Origin"/> property.
		/// </summary>
		public static readonly Windows.DependencyProperty OriginProperty =
			Windows.DependencyProperty.Register("Origin", typeof(double), typeof(Axis), new Windows.PropertyMetadata(double.NaN, new System.Windows.PropertyChangedCallback(PropertyChanged)));

		/// <summary>
		/// Defines the <see cref="Reversed"/> property.
		/// </summary>
		public static readonly Windows.DependencyProperty ReversedProperty =
			Windows.DependencyProperty.Register("Reversed", typeof(bool), typeof(Axis), new Windows.PropertyMetadata(false, new System.Windows.PropertyChangedCallback(PropertyChanged)));

		/// <summary>
		/// Defines the <see cref="LabelAngle"/> property.
		/// </summary>
		public static readonly Windows.DependencyProperty LabelAngleProperty =
			Windows.DependencyProperty.Register("LabelAngle", typeof(double), typeof(Axis), new Windows.PropertyMetadata(0d, new System.Windows.PropertyChangedCallback(PropertyChanged)));

		/// <summary>
		/// Defines the <see cref="LabelMin"/> property.
		/// </summary>
		public static readonly Windows.DependencyProperty LabelMinProperty =
			Windows.DependencyProperty.Register("LabelMin", typeof(bool), typeof(Axis), new Windows.PropertyMetadata(false, new System.Windows.PropertyChangedCallback(PropertyChanged)));

		/// <summary>
		/// Defines the <see cref="LabelMax"/> property.
		/// </summary>
		public static readonly Windows.DependencyProperty LabelMaxProperty =
			Windows.DependencyProperty.Register("LabelMax", typeof(bool), typeof(Axis), new Windows.PropertyMetadata(false, new System.Windows.PropertyChangedCallback(PropertyChanged)));

		/// <summary>
		/// Defines the <see cref="Format"/> property.
		/// </summary>
		public static readonly Windows.DependencyProperty FormatProperty =
			Windows.DependencyProperty.Register("Format", typeof(string), typeof(Axis), new Windows.PropertyMetadata("", new System.Windows.PropertyChangedCallback(PropertyChanged)));

		/// <summary>
		/// Defines the <see cref="MajorTickMarks"/> property.
		/// </summary>
		public static readonly Windows.DependencyProperty MajorTickMarksProperty =
			Windows.DependencyProperty.Register("MajorTickMarks", typeof(C1.Chart.TickMark), typeof(Axis), new Windows.PropertyMetadata(C1.Chart.TickMark.Outside, new System.Windows.PropertyChangedCallback(PropertyChanged)));

		/// <summary>
		/// Defines the <see cref="MajorGrid"/> property.
		/// </summary>
		public static readonly Windows.DependencyProperty MajorGridProperty =
			Windows.DependencyProperty.Register("MajorGrid", typeof(bool), typeof(Axis), new Windows.PropertyMetadata(false, new System.Windows.PropertyChangedCallback(PropertyChanged)));

		/// <summary>
		/// Defines the <see cref="MajorUnit"/> property.
		/// </summary>
		public static readonly Windows.DependencyProperty MajorUnitProperty =
			Windows.DependencyProperty.Register("MajorUnit", typeof(double), typeof(Axis), new Windows.PropertyMetadata(double.NaN, new System.Windows.PropertyChangedCallback(PropertyChanged)));

		/// <summary>
		/// Defines the <see cref="MinorTickMarks"/> property.
		/// </summary>
		public static readonly Windows.DependencyProperty MinorTickMarksProperty =
			Windows.DependencyProperty.Register("MinorTickMarks", typeof(C1.Chart.TickMark), typeof(Axis), new Windows.PropertyMetadata(C1.Chart.TickMark.None, new System.Windows.PropertyChangedCallback(PropertyChanged)));

		/// <summary>
		/// Defines the <see cref="MinorGrid"/> property.
		/// </summary>
		public static readonly Windows.DependencyProperty MinorGridProperty =
			Windows.DependencyProperty.Register("MinorGrid", typeof(bool), typeof(Axis), new Windows.PropertyMetadata(false, new System.Windows.PropertyChangedCallback(PropertyChanged)));

		/// <summary>
		/// Defines the <see cref="MinorUnit"/> property.
		/// </summary>
		public static readonly Windows.DependencyProperty MinorUnitProperty =
			Windows.DependencyProperty.Register("MinorUnit", typeof(double), typeof(Axis), new Windows.PropertyMetadata(double.NaN, new System.Windows.PropertyChangedCallback(PropertyChanged)));

		/// <summary>
		/// Defines the <see cref="AxisLine"/> property.
		/// </summary>
		public static readonly Windows.DependencyProperty AxisLineProperty =
			Windows.DependencyProperty.Register("AxisLine", typeof(bool), typeof(Axis), new Windows.PropertyMetadata(true, new System.Windows.PropertyChangedCallback(PropertyChanged)));

		/// <summary>
		/// Defines the <see cref="Min"/> property.
		/// </summary>
		public static readonly Windows.DependencyProperty MinProperty =
			Windows.DependencyProperty.Register("Min", typeof(double), typeof(Axis), new Windows.PropertyMetadata(double.NaN, new System.Windows.PropertyChangedCallback(PropertyChanged)));

		/// <summary>
		/// Defines the <see cref="Max"/> property.
		/// </summary>
		public static readonly Windows.DependencyProperty MaxProperty =
			Windows.DependencyProperty.Register("Max", typeof(double), typeof(Axis), new Windows.PropertyMetadata(double.NaN, new System.Windows.PropertyChangedCallback(PropertyChanged)));

		/// <summary>
		/// Defines the <see cref="LogBase"/> property.
		/// </summary>
		public static readonly Windows.DependencyProperty LogBaseProperty =
			Windows.DependencyProperty.Register("LogBase", typeof(double), typeof(Axis), new Windows.PropertyMetadata(double.NaN, new System.Windows.PropertyChangedCallback(PropertyChanged)));

		/// <summary>
		/// Defines the <see cref="LabelAlignment"/> property.
		/// </summary>
		public static readonly Windows.DependencyProperty LabelAlignmentProperty =
			Windows.DependencyProperty.Register("LabelAlignment", typeof(AxisLabelAlignment), typeof(Axis), new Windows.PropertyMetadata(AxisLabelAlignment.Center, new System.Windows.PropertyChangedCallback(PropertyChanged)));

		/// <summary>
		/// Defines the <see cref="Style"/> property.
		/// </summary>
		public static readonly Windows.DependencyProperty StyleProperty =
			Windows.DependencyProperty.Register("Style", typeof(ChartStyle), typeof(Axis), new Windows.PropertyMetadata(null));

		/// <summary>
		/// Defines the <see cref="GroupStyle"/> property.
		/// </summary>
		public static readonly Windows.DependencyProperty GroupStyleProperty =
			Windows.DependencyProperty.Register("GroupStyle", typeof(ChartStyle), typeof(Axis), new Windows.PropertyMetadata(null));

		/// <summary>
		/// Defines the <see cref="TitleStyle"/> property.
		/// </summary>
		public static readonly Windows.DependencyProperty TitleStyleProperty =
			Windows.DependencyProperty.Register("TitleStyle", typeof(ChartStyle), typeof(Axis), new Windows.PropertyMetadata(null, new System.Windows.PropertyChangedCallback(PropertyChanged)));

		/// <summary>
		/// Defines the <see cref="MajorGridStyle"/> property.
		/// </summary>
		public static readonly Windows.DependencyProperty MajorGridStyleProperty =
			Windows.DependencyProperty.Register("MajorGridStyle", typeof(ChartStyle), typeof(Axis), new Windows.PropertyMetadata(null));

		/// <summary>
		/// Defines the <see cref="MinorGridStyle"/> property.
		/// </summary>
		public static readonly Windows.DependencyProperty MinorGridStyleProperty =
			Windows.DependencyProperty.Register("MinorGridStyle", typeof(ChartStyle), typeof(Axis), new Windows.PropertyMetadata(null));

		/// <summary>
		/// Defines the <see cref="OverlappingLabels"/> property.
		/// </summary>
		public static readonly Windows.DependencyProperty OverlappingLabelsProperty =
			Windows.DependencyProperty.Register("OverlappingLabels", typeof(OverlappingLabels), typeof(Axis), new Windows.PropertyMetadata(OverlappingLabels.Auto, new System.Windows.PropertyChangedCallback(PropertyChanged)));

		/// <summary>
		/// Defines the <see cref="Scrollbar"/> property.
		/// </summary>
		public static readonly Windows.DependencyProperty ScrollbarProperty =
			Windows.DependencyProperty.Register("Scrollbar", typeof(C1AxisScrollbar), typeof(Axis), new Windows.PropertyMetadata(null, new System.Windows.PropertyChangedCallback(PropertyChanged)));

		/// <summary>
		/// Defines the <see cref="ItemsSource"/> property.
		/// </summary>
		public static readonly Windows.DependencyProperty ItemsSourceProperty =
		  Windows.DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(Axis), new Windows.PropertyMetadata(null, new System.Windows.PropertyChangedCallback(PropertyChanged)));

		/// <summary>
		/// Defines the <see cref="Binding"/> property.
		/// </summary>
		public static readonly Windows.DependencyProperty BindingProperty =
		  Windows.DependencyProperty.Register("Binding", typeof(string), typeof(Axis), new Windows.PropertyMetadata("Value,Text", new System.Windows.PropertyChangedCallback(PropertyChanged)));

		/// <summary>
		/// Defines the <see cref="PlotAreaName"/> property.
		/// </summary>
		public static readonly Windows.DependencyProperty PlotAreaNameProperty =
		  Windows.DependencyProperty.Register("PlotAreaName", typeof(string), typeof(Axis), new Windows.PropertyMetadata(null, new System.Windows.PropertyChangedCallback(PropertyChanged)));

		/// <summary>
		/// Defines the <see cref="StaggeredLines"/> property.
		/// </summary>
		public static readonly Windows.DependencyProperty StaggeredLinesProperty =
			Windows.DependencyProperty.Register("StaggeredLines", typeof(int), typeof(Axis), new Windows.PropertyMetadata(1, new System.Windows.PropertyChangedCallback(PropertyChanged)));

		/// <summary>
		/// Defines the <see cref="TickLength"/> property.
		/// </summary>
		public static readonly Windows.DependencyProperty TickLengthProperty =
			Windows.DependencyProperty.Register("TickLength", typeof(int), typeof(Axis), new Windows.PropertyMetadata(4));

		/// <summary>
		/// Defines the <see cref="TimeUnit"/> property.
		/// </summary>
		public static readonly Windows.DependencyProperty TimeUnitProperty =
			Windows.DependencyProperty.Register("TimeUnit", typeof(C1.Chart.TimeUnits), typeof(Axis), new Windows.PropertyMetadata(C1.Chart.TimeUnits.Day, new System.Windows.PropertyChangedCallback(PropertyChanged)));

		#region GroupingProperties

		/// <summary>
		/// Gets the <see cref="GroupNames"/> used to create grouped axis labels.
		/// GroupNames = String in form "level0name1,level1name;level0name2"
		/// </summary>
		public static readonly Windows.DependencyProperty GroupNamesProperty =
			Windows.DependencyProperty.Register("GroupNames", typeof(string), typeof(Axis), new Windows.PropertyMetadata(null, PropertyChanged));

		/// <summary>
		/// Gets the <see cref="GroupItemsPath"/> used to create grouped axis labels.
		/// GroupItemsPath = String in form "NodeName.NestedNodeName,NodeName"
		/// </summary>
		public static readonly Windows.DependencyProperty GroupItemsPathProperty =
		   Windows.DependencyProperty.Register("GroupItemsPath", typeof(string), typeof(Axis), new Windows.PropertyMetadata(null, PropertyChanged));

		/// <summary>
		/// Gets the <see cref="AxisGroupSeparator"/> used to draw separator lines between groups.
		/// </summary>
		public static readonly Windows.DependencyProperty GroupSeparatorProperty =
			Windows.DependencyProperty.Register("GroupSeparator", typeof(AxisGroupSeparator), typeof(Axis), new Windows.PropertyMetadata(AxisGroupSeparator.None, PropertyChanged));
		
		/// <summary>
		/// Gets the <see cref="IAxisGroupProvider"/> used to provide grouped axis labels.
		/// </summary>
		public static readonly Windows.DependencyProperty GroupProviderProperty =
		  Windows.DependencyProperty.Register("GroupProvider", typeof(IAxisGroupProvider), typeof(Axis), new Windows.PropertyMetadata(null, PropertyChanged));

		/// <summary>
		/// Gets the <see cref="GroupTitleAlignment"/> property.
		/// </summary>
		public static readonly Windows.DependencyProperty GroupTitleAlignmentProperty =
		  Windows.DependencyProperty.Register("GroupTitleAlignment", typeof(AxisLabelAlignment), typeof(Axis), new Windows.PropertyMetadata(AxisLabelAlignment.Center, PropertyChanged));

		/// <summary>
		/// Gets the <see cref="GroupVisibilityLevel"/> property.
		/// </summary>
		public static readonly Windows.DependencyProperty GroupVisibilityLevelProperty =
			Windows.DependencyProperty.Register("GroupVisibilityLevel", typeof(int), typeof(Axis), new Windows.PropertyMetadata(0, PropertyChanged));

		#endregion GroupingProperties

		/// <summary>
		/// Defines the <see cref="ChartType"/> property.
		/// </summary>
		public static readonly Windows.DependencyProperty ChartTypeProperty =
			Windows.DependencyProperty.Register("ChartType", typeof(ChartType?), typeof(Axis), new Windows.PropertyMetadata(null, PropertyChanged));

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets the name of the axis.
		/// </summary>
		public string Title
		{
			get { return (string)GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value that indicates whether to show the labels of the axis.
		/// </summary>
		public bool Labels
		{
			get { return (bool)GetValue(LabelsProperty); }
			set { SetValue(LabelsProperty, value); }
		}

		/// <summary>
		/// Gets or sets the position of the axis.
		/// </summary>
		public C1.Chart.Position Position
		{
			get { return (C1.Chart.Position)GetValue(PositionProperty); }
			set { SetValue(PositionProperty, value); }
		}

		/// <summary>
		/// Gets or sets the origin of the axis, the position from which bars/areas go up or down.
		/// </summary>
		public double Origin
		{
			get { return (double)GetValue(OriginProperty); }
			set { SetValue(OriginProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value that indicates whether the axis has a reverse
		/// direction of the values (top-bottom, right-left).
		/// </summary>
		public bool Reversed
		{
			get { return (bool)GetValue(ReversedProperty); }
			set { SetValue(ReversedProperty, value); }
		}

		/// <summary>
		/// Gets or sets the angle of the line of labels from zero to 360.
		/// </summary>
		public double LabelAngle
		{
			get { return (double)GetValue(LabelAngleProperty); }
			set { SetValue(LabelAngleProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value that indicates whether to show the min value of the axes.
		/// </summary>
		public bool LabelMin
		{
			get { return (bool)GetValue(LabelMinProperty); }
			set { SetValue(LabelMinProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value that indicates whether to show the max value of the axes.
		/// </summary>
		public bool LabelMax
		{
			get { return (bool)GetValue(LabelMaxProperty); }
			set { SetValue(LabelMaxProperty, value); }
		}

		/// <summary>
		/// Gets or sets the format of the labels.
		/// </summary>
		public string Format
		{
			get { return (string)GetValue(FormatProperty); }
			set { SetValue(FormatProperty, value); }
		}

		/// <summary>
		/// Gets or sets tick marks for major units.
		/// </summary>
		public C1.Chart.TickMark MajorTickMarks
		{
			get { return (C1.Chart.TickMark)GetValue(MajorTickMarksProperty); }
			set { SetValue(MajorTickMarksProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value that indicates whether show gridlines for major units.
		/// </summary>
		public bool MajorGrid
		{
			get { return (bool)GetValue(MajorGridProperty); }
			set { SetValue(MajorGridProperty, value); }
		}

		/// <summary>
		/// Gets or sets the size of major unit (value between ticks on axis).
		/// </summary>
		public double MajorUnit
		{
			get { return (double)GetValue(MajorUnitProperty); }
			set { SetValue(MajorUnitProperty, value); }
		}

		/// <summary>
		/// Gets or sets tick marks for minor units.
		/// </summary>
		public C1.Chart.TickMark MinorTickMarks
		{
			get { return (C1.Chart.TickMark)GetValue(MinorTickMarksProperty); }
			set { SetValue(MinorTickMarksProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value that indicates whether show gridlines for minor units.
		/// </summary>
		public bool MinorGrid
		{
			get { return (bool)GetValue(MinorGridProperty); }
			set { SetValue(MinorGridProperty, value); }
		}

		/// <summary>
		/// Gets or sets the size of minor unit (value between ticks on axis).
		/// </summary>
		public double MinorUnit
		{
			get { return (double)GetValue(MinorUnitProperty); }
			set { SetValue(MinorUnitProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value that indicates whether to draw an axis line along with the ticks.
		/// </summary>
		public bool AxisLine
		{
			get { return (bool)GetValue(AxisLineProperty); }
			set { SetValue(AxisLineProperty, value); }
		}

		/// <summary>
		/// Gets or sets the minimum possible value of the axis.
		/// </summary>
		public double Min
		{
			get { return (double)GetValue(MinProperty); }
			set { SetValue(MinProperty, value); }
		}

		/// <summary>
		/// Gets or sets the maximum possible value of the axis.
		/// </summary>
		public double Max
		{
			get { return (double)GetValue(MaxProperty); }
			set { SetValue(MaxProperty, value); }
		}

		/// <summary>
		/// Gets or sets the log base for a logarithmic y-axis.
		/// </summary>
		public double LogBase
		{
			get { return (double)GetValue(LogBaseProperty); }
			set { SetValue(LogBaseProperty, value); }
		}

		/// <summary>
		/// Gets or sets the labels alignment relative to the ticks on the axis.
		/// </summary>
		public AxisLabelAlignment LabelAlignment
		{
			get { return (AxisLabelAlignment)GetValue(LabelAlignmentProperty); }
			set { SetValue(LabelAlignmentProperty, value); }
		}

		/// <summary>
		/// Gets or sets the <see cref="ChartStyle"/> used to customize the elements of this axis elements.
		/// </summary>
		public ChartStyle Style
		{
			get { return (ChartStyle)GetValue(StyleProperty); }
			set { SetValue(StyleProperty, value); }
		}

		/// <summary>
		/// Gets or sets the <see cref="ChartStyle"/> used to customize the elements of this axis group labels.
		/// </summary>
		public ChartStyle GroupStyle
		{
			get { return (ChartStyle)GetValue(GroupStyleProperty); }
			set { SetValue(GroupStyleProperty, value); }
		}

		/// <summary>
		/// Gets or sets the <see cref="ChartStyle"/> used to customize the title of the labels in this axis group.
		/// </summary>
		public ChartStyle TitleStyle
		{
			get { return (ChartStyle)GetValue(TitleStyleProperty); }
			set { SetValue(TitleStyleProperty, value); }
		}
		
		/// <summary>
		/// Gets or sets the <see cref="ChartStyle"/> used to customize the gridlines appearance for major units.
		/// </summary>
		public ChartStyle MajorGridStyle
		{
			get { return (ChartStyle)GetValue(MajorGridStyleProperty); }
			set { SetValue(MajorGridStyleProperty, value); }
		}

		/// <summary>
		/// Gets or sets the <see cref="ChartStyle"/> used to customize the gridlines appearance for minor units.
		/// </summary>
		public ChartStyle MinorGridStyle
		{
			get { return (ChartStyle)GetValue(MinorGridStyleProperty); }
			set { SetValue(MinorGridStyleProperty, value); }
		}

		public OverlappingLabels OverlappingLabels
		{
			get { return (OverlappingLabels)GetValue(OverlappingLabelsProperty); }
			set { SetValue(OverlappingLabelsProperty, value); }
		}

		/// <summary>
		/// Gets or sets the associated <see cref="C1AxisScrollbar"/>.
		/// </summary>
		public C1AxisScrollbar Scrollbar
		{
			get { return (C1AxisScrollbar)GetValue(ScrollbarProperty); }
			set { SetValue(ScrollbarProperty, value); }
		}

		/// <summary>
		/// Gets or sets the ItemsSource property. This dependency property indicates the list of items applicable for a Axis
		/// </summary>
		public System.Collections.IEnumerable ItemsSource
		{
			get { return (System.Collections.IEnumerable)GetValue(ItemsSourceProperty); }
			set { SetValue(ItemsSourceProperty, value); }
		}

		/// <summary>
		/// Gets or sets the Binding which is the pattern used to extract information from ItemsSource.
		/// </summary>
		public string Binding
		{
			get
			{
				return (string)GetValue(BindingProperty);
			}
			set
			{
				SetValue(BindingProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the name of PlotArea that will use this axis.
		/// </summary>
		public string PlotAreaName
		{
			get { return (string)GetValue(PlotAreaNameProperty); }
			set { SetValue(PlotAreaNameProperty, value); }
		}

		/// <summary>
		/// Gets or sets the number of lines to use for laying out the tick labels.
		/// </summary>
		public int StaggeredLines
		{
			get
			{
				return (int)GetValue(StaggeredLinesProperty);
			}

			set
			{
				SetValue(StaggeredLinesProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the tick length.
		/// </summary>
		public int TickLength
		{
			get
			{
				return (int)GetValue(TickLengthProperty);
			}
			set
			{
				SetValue(TickLengthProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the time units.
		/// </summary>
		public C1.Chart.TimeUnits TimeUnit
		{
			get
			{
				return (C1.Chart.TimeUnits)GetValue(TimeUnitProperty);
			}
			set
			{
				SetValue(TimeUnitProperty, value);
			}
		}

		/// <summary>
		/// Get the double value corresponding to axis value.
		/// </summary>
		/// <param name="val">Axis value.</param>
		/// <returns>Double value corresponding to axis value.</returns>
		public double Convert(double val)
		{
			// Delegates to the renderer, so the result follows the renderer's current limits and
			// any conversion given through SetCustomConversion.
			return _axrend.Convert(val);
		}

		/// <summary>
		/// Gets the axis value corresponding to double value.
		/// </summary>
		/// <param name="val">Double value on the axis.</param>
		/// <returns>Axis value corresponding to double value.</returns>
		public double ConvertBack(double val)
		{
			return _axrend.ConvertBack(val);
		}

		/// <summary>
		/// Gets the axis type.
		/// </summary>
		public virtual AxisType AxisType
		{
			get;
			internal set;
		}

		#endregion

		#region Internal Properties

		/// <summary>
		/// Gets or sets the <see cref="IChart"/> to wich the axis belongs.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public IChart Chart
		{
			get;
			set;
		}

		#endregion

		#region Private Methods

		private static void PropertyChanged(Windows.DependencyObject obj, Windows.DependencyPropertyChangedEventArgs args)
		{
			Axis a = (Axis)obj;
			// Only changes made outside InnerUpdating drop the cached limits.
			if (args.Property == MinProperty && !a.InnerUpdating)
				a._initMin = double.NaN;
			if (args.Property == MaxProperty && !a.InnerUpdating)
				a._initMax = double.NaN;

			FlexChart fc = a.Chart as FlexChart;
			if (args.Property == ScrollbarProperty)
			{
				if (a.Scrollbar != null)
				{
					// The new scrollbar is linked back to this axis.
					a.Scrollbar.ParentAxis = a;
				}
				// The replaced scrollbar is taken off the chart. This needs the axis to belong to
				// a FlexChart.
				if (args.OldValue is C1AxisScrollbar oldValue && fc != null)
				{
					fc.RemoveScrollbar(oldValue);
				}
			}
			// Every property registered with this callback redraws the chart. Style, GroupStyle,
			// MajorGridStyle, MinorGridStyle and TickLength are registered without it, so changing
			// only those does not invalidate.
			if (fc != null) fc.Invalidate();
		}
		#endregion

		#region IAxis Members

		bool IAxis.HasOrigin
		{
			// Stored here for callers through IAxis; nothing in this class reads it.
			get;
			set;
		}

		_Size IAxis.DesiredSize
		{
			get;
			set;
		}

		double IAxis.GetMin()
		{
			// Returns the renderer's actual limits, not Min and Max, which may be NaN.
			return _axrend.ActualMin;
		}

		double IAxis.GetMax()
		{
			return _axrend.ActualMax;
		}

		protected virtual double GetHeight(IRenderEngine engine, double maxWidth)
		{
			// Adds the scrollbar's thickness across the axis: height for the X axis, width for a
			// vertical Y scrollbar. Example: axis height 30 plus scrollbar 16 gives 46.
			double scrollbarHeight = Scrollbar == null ? 0 :
				AxisType == AxisType.X ? Scrollbar.DesiredSize.Height : Scrollbar.DesiredSize.Width;
			return _axrend.GetHeight(engine, maxWidth) + scrollbarHeight;
		}

		double IAxis.GetHeight(IRenderEngine engine, double maxWidth)
		{
			return GetHeight(engine, maxWidth);
		}

		/// <summary>
		/// Gets or sets the size of ananotation on the axis.
		/// </summary>
		_Size IAxis.AnnoSize 
		{
			get { return _axrend.AnnoSize; }
			set { _axrend.AnnoSize = value; }
		}

		void IAxis.Layout(_Rect axisRect, _Rect plotRect)
		{
			// Only a Y-axis scrollbar is moved here, aligned with the top of the axis rectangle.
			_axrend.Layout(axisRect, plotRect);
			//Position scrollbar
			if (Scrollbar != null && AxisType == AxisType.Y)
				Cc.Canvas.SetTop(Scrollbar, axisRect.Top);
		}

		void IAxis.Render(IRenderEngine engine)
		{
			_axrend.Render(engine);
		}

		void IAxis.UpdateActualLimits(DataType? dataType, double dataMin, double dataMax, List<string> labels, List<double> values)
		{
			_axrend.UpdateActualLimits(dataType, dataMin, dataMax, labels, values);
		}

		Dictionary<double, string> IAxis.CustomLabels
		{
			get
			{
				return _axrend.CustomLabels;
			}
			set
			{
				_axrend.CustomLabels = value;
			}
		}

		_Rect IAxis.Rect
		{
			get
			{
				return _axrend.AxisRect;
			}
		}

		internal List<IEnumerable<DoubleRange>> AxisGroupedLabels 
		{ 
			get
			{ 
				return _axrend == null ? null : _axrend.AxisGroupedLabels;
			} 
			set 
			{ 
				if (_axrend != null)
				{
					// Assigns only when a different list is given.
					if (_axrend.AxisGroupedLabels != value)
						_axrend.AxisGroupedLabels = value;
				}
			} 
		}

		#endregion

		#region Group properties

		public string GroupNames
		{
			get { return (string)GetValue(GroupNamesProperty); }
			set { SetValue(GroupNamesProperty, value); }
		}

		public string GroupItemsPath
		{
			get { return (string)GetValue(GroupItemsPathProperty); }
			set { SetValue(GroupItemsPathProperty, value); }
		}

		public AxisGroupSeparator GroupSeparator
		{
			get { return (AxisGroupSeparator)GetValue(GroupSeparatorProperty); }
			set { SetValue(GroupSeparatorProperty, value); }
		}

		public IAxisGroupProvider GroupProvider
		{
			get { return (IAxisGroupProvider)GetValue(GroupProviderProperty); }
			set { SetValue(GroupProviderProperty, value); }
		}

		public AxisLabelAlignment GroupTitleAlignment
		{
			get { return (AxisLabelAlignment)GetValue(GroupTitleAlignmentProperty); }
			set { SetValue(GroupTitleAlignmentProperty, value); }
		}

		public int GroupVisibilityLevel
		{
			get { return (int)GetValue(GroupVisibilityLevelProperty); }
			set { SetValue(GroupVisibilityLevelProperty, value); }
		}

		#endregion

		#region Chart type

		/// <summary>
		/// Gets or sets the <see cref="ChartType"/>.
		/// </summary>
		public ChartType? ChartType
		{
			get { return (ChartType?)GetValue(ChartTypeProperty); }
			set { SetValue(ChartTypeProperty, value); }
		}

		#endregion

		#region IAxis - additional methods

		string IAxis.FormatValue(double value)
		{
			return _axrend.FormatValue(value);
		}

		void IAxis.SetCustomConversion(Func<double, double, double, double> convert, Func<double, double, double, double> convertBack)
		{
			// The functions are handed to the renderer that backs Convert and ConvertBack.
			_axrend.SetCustomConversion(convert, convertBack);
		}

		void IAxis.RenderPolar(IRenderEngine engine, IRadarChart radarChart)
		{
			_axrend.RenderPolar(engine, radarChart);
		}

		List<double> IAxis.GetValues()
		{
			return _axrend.GetValues();
		}

		#endregion

		#region IStyleProvider

		_Style IStyleProvider.GetStyle(string name)
		{
			// The named style is combined with the axis Style, and then with the chart's style.
			// This order places the axis style between the two, and it requires Chart to be an
			// IStyleProvider.
			_Style style = Style.ToStyle();
			if (name == "MajorGrid")
			{
				_Style style2 = MajorGridStyle != null ? MajorGridStyle.ToStyle().Combine(style) : style;
				return style2.Combine(((IStyleProvider)Chart).GetStyle(null));
			}
			else if (name == "MinorGrid")
			{
				_Style style2 = MinorGridStyle != null ? MinorGridStyle.ToStyle().Combine(style) : style;
				return style2.Combine(((IStyleProvider)Chart).GetStyle(null));
			}
			else if (name == "Title")
			{
				_Style style2 = TitleStyle != null ? TitleStyle.ToStyle().Combine(style) : style;
				return style2.Combine(((IStyleProvider)Chart).GetStyle(null));
			}
			else
				return ChartStyle.Combine(style, ((IStyleProvider)Chart).GetStyle(null));
		}

		void IStyleProvider.SetStyle(_Style style, string name)
		{
			// A null style clears the named style, so GetStyle then uses the axis style alone for
			// that name. Any unrecognized name sets Style.
			ChartStyle cstyle = style != null ? new ChartStyle(style) : null;
			if (name == "MajorGrid")
				MajorGridStyle = cstyle;
			else if (name == "MinorGrid")
				MinorGridStyle = cstyle;
			else if (name == "Title")
				TitleStyle = cstyle;
			else
				Style = cstyle;
		}

		#endregion

		#region IAxis - interface extension

		void IAxis.SetChartType(ChartType? type)
		{
			if (_axrend != null)
			{
				_axrend.ChartType = type;
			}
		}

		_Style IAxis.GetGroupStyle()
		{
			// Returns null once the group style has been cleared.
			return GroupStyle == null ? null : GroupStyle.ToStyle();
		}

		void IAxis.SetGroupStyle(_Style style)
		{
			GroupStyle = new ChartStyle(style);
		}

		#endregion
	}
}
