/*
 * Series for radar charts whose ChartType property maps RadarChartType values onto the shared
 * chart type enumeration.
 */
namespace C1.WPF.Chart
{
	using System.Windows;
	using C1.Chart;

	public class RadarSeries : Series
	{
		#region dependency properties

		/// <summary>
		///	Identifies the ChartTypeProperty dependency property.
		/// </summary>
		public static readonly DependencyProperty ChartTypeProperty =
			DependencyProperty.Register("ChartType", typeof(RadarChartType), typeof(RadarSeries), new PropertyMetadata(RadarChartType.Line, OnPropertyChanged));

		#endregion

		#region public

		public RadarChartType ChartType
		{
			get { return (RadarChartType)GetValue(ChartTypeProperty); }
			set { SetValue(ChartTypeProperty, value); }
		}

		#endregion

		protected override ChartType? GetChartType()
		{
			// Only a locally set value counts. A value from a style or the default Line makes this
			// return null, as does any value the switch does not list.
			object locChartType = this.ReadLocalValue(ChartTypeProperty);
			if (locChartType == DependencyProperty.UnsetValue)
				return null;

			switch (this.ChartType)
			{
				case RadarChartType.Area:
					return C1.Chart.ChartType.Area;

				case RadarChartType.Line:
					return C1.Chart.ChartType.Line;

				case RadarChartType.LineSymbols:
					return C1.Chart.ChartType.LineSymbols;

				case RadarChartType.Scatter:
					return C1.Chart.ChartType.Scatter;
			}
			return null;
		}
	}
}
