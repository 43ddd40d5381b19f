// Stand-in for ComponentOne's C1.Chart.TreeMapRenderer (the treemap layout and drawing behind C1TreeMap).
// A renderer is not rebuilt: this plain stand-in lets C1TreeMap run; it draws only the header/footer and
// reports every point as the chart area.
using System.Collections.Generic;

namespace C1.Chart
{
    internal class TreeMapRenderer : ChartRendererBase, IRenderer
    {
        private readonly ITreeMap _treeMap;

        public TreeMapRenderer(ITreeMap treeMap)
        {
            _chartBase = _treeMap = treeMap;
        }

        // 表示中の段と、データを木にしたもの（描画しないので表示中のものと同じ）
        public List<TreeItem> CurrentItems { get; set; }

        public List<TreeItem> ProcessedItems
        {
            get { return CurrentItems ?? new List<TreeItem>(); }
        }

        public void Render(IRenderEngine engine, int w, int h)
        {
            var rect = new _Rect(0, 0, w, h);
            rect = DrawTitle(engine, rect, _treeMap.Header, false);
            DrawTitle(engine, rect, _treeMap.Footer, true);
        }

        public HitTestInfo HitTest(_Point pt)
        {
            return new HitTestInfo(_treeMap, pt, ChartElement.ChartArea);
        }

        public string[] GetLegendLabels()
        {
            return new string[0];
        }

        /// <summary>
        /// Returns the template as given; the real renderer replaces placeholders such as {value}
        /// in it.
        /// </summary>
        public string GetContent(HitTestInfo hti, string template)
        {
            return template;
        }
    }
}
