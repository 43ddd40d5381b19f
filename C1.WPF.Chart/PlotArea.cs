/*
 * Describes one plot area of a chart as a dependency object: its grid row and column, a name, and
 * a width and height given as GridLength values that default to Auto. The chart reads it through
 * IPlotArea, which exposes PlotAreaName as Name and a Rect held in a plain property.
 */
namespace C1.WPF.Chart
{
	using System.Windows;
	using C1.Chart;

	public class PlotArea : DependencyObject, C1.Chart.IPlotArea
	{
		#region dependency prorperties

		/// <summary>
		///	Identifies the RowProperty dependency property.
		/// </summary>
		public static readonly DependencyProperty RowProperty =
			DependencyProperty.Register("Row", typeof(int), typeof(PlotArea),
				new PropertyMetadata(0));

		/// <summary>
		///	Identifies the ColumnProperty dependency property.
		/// </summary>
		public static readonly DependencyProperty ColumnProperty =
			DependencyProperty.Register("Column", typeof(int), typeof(PlotArea),
				new PropertyMetadata(0));

		/// <summary>
		///	Identifies the PlotAreaNameProperty dependency property.
		/// </summary>
		public static readonly DependencyProperty PlotAreaNameProperty =
			DependencyProperty.Register("PlotAreaName", typeof(string), typeof(PlotArea),
				new PropertyMetadata(null));

		/// <summary>
		///	Identifies the WidthProperty dependency property.
		/// </summary>
		public static readonly DependencyProperty WidthProperty =
			DependencyProperty.Register("Width", typeof(GridLength), typeof(PlotArea),
				new PropertyMetadata(GridLength.Auto));

		/// <summary>
		///	Identifies the HeightProperty dependency property.
		/// </summary>
		public static readonly DependencyProperty HeightProperty =
			DependencyProperty.Register("Height", typeof(GridLength), typeof(PlotArea),
				new PropertyMetadata(GridLength.Auto));

		#endregion

		#region public

		public int Row
		{
			get { return (int)GetValue(RowProperty); }
			set { SetValue(RowProperty, value); }
		}

		public int Column
		{
			get { return (int)GetValue(ColumnProperty); }
			set { SetValue(ColumnProperty, value); }
		}

		public string PlotAreaName
		{
			get { return (string)GetValue(PlotAreaNameProperty); }
			set { SetValue(PlotAreaNameProperty, value); }
		}

		public GridLength Width
		{
			get { return (GridLength)GetValue(WidthProperty); }
			set { SetValue(WidthProperty, value); }
		}

		public GridLength Height
		{
			get { return (GridLength)GetValue(HeightProperty); }
			set { SetValue(HeightProperty, value); }
		}

		#endregion
		/// <summary>
		/// Kept outside the dependency-property system, so assigning it raises no property change
		/// notification and it cannot be bound or styled.
		/// </summary>
		_Rect IPlotArea.Rect { get; set; }

		/// <summary>
		/// Read-only through the interface; set PlotAreaName to change it.
		/// </summary>
		string IPlotArea.Name
		{
			get { return this.PlotAreaName; }
		}
	}
}
