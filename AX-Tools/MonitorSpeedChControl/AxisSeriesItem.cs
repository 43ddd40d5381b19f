/*
 * Bundles one C1Chart axis with one series, plus the series number, a scrollbar name and a chart
 * position, so that these values can be passed around together as one record.
 */
namespace MonitorSpeedChControl
{
    /// <summary>
    /// C1Chart用の軸と系列の組み合わせのクラス
    /// </summary>
    public class AxisSeriesItem
    {
        /// <summary>軸</summary>
        public C1.WPF.Chart.Axis Axis { get; set; }

        /// <summary>系列</summary>
        public C1.WPF.Chart.Series Series { get; set; }

        /// <summary>系列番号</summary>
        public int SeriesIndex { get; set; }

        /// <summary>スクロールバー名称</summary>
        public string ScrollbarName { get; set; }

        /// <summary>ポジション</summary>
        public C1.Chart.Position Position { get; set; }

        /// <summary>
        /// コンストラクター
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="series"></param>
        /// <param name="seriesIndex"></param>
        /// <param name="scrollbarName"></param>
        /// <param name="position"></param>
        public AxisSeriesItem(C1.WPF.Chart.Axis axis, C1.WPF.Chart.Series series, int seriesIndex, string scrollbarName, C1.Chart.Position position)
        {
            // The constructor checks none of its arguments and only stores them, so a null axis,
            // series or name is kept as given.
            Axis = axis;
            Series = series;
            SeriesIndex = seriesIndex;
            ScrollbarName = scrollbarName;
            Position = position;
        }
    }
}
