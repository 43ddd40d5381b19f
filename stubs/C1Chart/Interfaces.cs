// Stand-in for the interfaces of ComponentOne's chart core (C1.Chart) that the C1.WPF.Chart sources
// implement and call. Each interface holds the members read off the C1.WPF.Chart classes that implement it
// (Axis -> IAxis, Series -> ISeries, CanvasRenderEngine -> IRenderEngine, BasePlotter -> IPlotter,
// Legend -> ILegend, FlexChart -> IChart, DataLabel -> IDataLabel ...) and only those that are called.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using C1.Chart.Plotters;

namespace C1.Chart
{
    public interface IRenderEngine
    {
        void SetFill(object brush);
        void SetStroke(object brush);
        void SetStrokeThickness(double thickness);
        void SetStrokePattern(double[] pattern);
        void SetFont(object font);
        object SetOpacity(object brush, double opacity);
        void SetClipRect(_Rect? clipRect);
        _Size MeasureString(string s);
        _Size MeasureString(string s, _Size layoutSize);
        void DrawLine(double x1, double y1, double x2, double y2);
        void DrawLines(double[] xs, double[] ys);
        void DrawPolygon(double[] xs, double[] ys);
        void DrawRect(double x, double y, double w, double h);
        void DrawEllipse(double cx, double cy, double rx, double ry);
        void DrawImage(object source, double x, double y, double w, double h);
        void DrawString(string s, _Point pos);
        void DrawStringRotated(string s, _Point pos, _Point center, double angle);
    }

    public interface IRenderEngine2 : IRenderEngine
    {
        void DrawString(string s, _Rect area, TextWrapping textWrapping = TextWrapping.None);
        void DrawPieSegment(double cx, double cy, double radius, double angle, double sweep);
        void DrawDonutSegment(double cx, double cy, double radius, double innerRadius, double angle, double sweep);
    }

    public interface IStyleProvider
    {
        _Style GetStyle(string name = null);
        void SetStyle(_Style style, string name);
    }

    public interface IRange
    {
        string Name { get; set; }
        double Min { get; set; }
        double Max { get; set; }
    }

    public interface IAxis
    {
        AxisType AxisType { get; }
        Position Position { get; }
        double Origin { get; }
        bool Reversed { get; }
        double LogBase { get; }
        string GroupNames { get; }
        IChart Chart { get; }
        string Title { get; }
        string Format { get; }
        bool Labels { get; }
        bool AxisLine { get; }
        double Min { get; }
        double Max { get; }
        double MajorUnit { get; }
        double MinorUnit { get; }
        bool MajorGrid { get; }
        bool MinorGrid { get; }
        TickMark MajorTickMarks { get; }
        TickMark MinorTickMarks { get; }
        double LabelAngle { get; }
        bool LabelMin { get; }
        bool LabelMax { get; }
        AxisLabelAlignment LabelAlignment { get; }
        OverlappingLabels OverlappingLabels { get; }
        int StaggeredLines { get; }
        int TickLength { get; }
        TimeUnits TimeUnit { get; }
        IEnumerable ItemsSource { get; }
        string Binding { get; }
        string PlotAreaName { get; }
        AxisGroupSeparator GroupSeparator { get; }
        IAxisGroupProvider GroupProvider { get; }
        AxisLabelAlignment GroupTitleAlignment { get; }
        int GroupVisibilityLevel { get; }
        bool HasOrigin { get; set; }
        _Size DesiredSize { get; set; }
        _Size AnnoSize { get; set; }
        _Rect Rect { get; }
        Dictionary<double, string> CustomLabels { get; set; }
        double GetMin();
        double GetMax();
        double GetHeight(IRenderEngine engine, double maxWidth);
        void Layout(_Rect axisRect, _Rect plotRect);
        void Render(IRenderEngine engine);
        void UpdateActualLimits(DataType? dataType, double dataMin, double dataMax, List<string> labels, List<double> values);
        double Convert(double val);
        double ConvertBack(double val);
        string FormatValue(double value);
        void SetCustomConversion(Func<double, double, double, double> convert, Func<double, double, double, double> convertBack);
        void RenderPolar(IRenderEngine engine, IRadarChart radarChart);
        List<double> GetValues();
        void SetChartType(ChartType? type);
        _Style GetGroupStyle();
        void SetGroupStyle(_Style style);
    }

    public interface ISeries : IStyleProvider
    {
        IChart Chart { get; }
        string Binding { get; }
        string BindingX { get; }
        SeriesVisibility Visibility { get; }
        SymbolMarker SymbolMarker { get; }
        int SymbolSize { get; }
        int StackingGroup { get; }
        IAxis AxisX { get; }
        IAxis AxisY { get; }
        ChartType? ChartType { get; set; }
        string Name { get; set; }
        object DataSource { get; set; }
        IDataLabel DataLabel { get; }
        bool HasCustomSymbol { get; }
        int GetLegendItemLength();
        string GetLegendItemName(int index);
        string GetLegendItemGroup(int index);
        object GetLegendItemImageSource(int index, ref _Size imageSize);
        _Style GetLegendItemStyle(int index);
        object GetItem(int i);
        bool OnSymbolRendering(IRenderEngine engine, int i, double x, double y);
        void OnSymbolRendered(IRenderEngine engine, int i, double x, double y);
        bool OnRendering(IRenderEngine engine);
        void OnRendered(IRenderEngine engine);
        _Rect? GetDataRect(_Rect currentRect);
        double[] GetValues(int dim);
        DataType GetDataType(int dim);
    }

    public interface IChartBase : IStyleProvider
    {
        ILegend Legend { get; }
        string Header { get; }
        string Footer { get; }
        ChartSelectionMode SelectionMode { get; }
        int SelectedIndex { get; }
        object GetColor(int i);
        _Margin GetMargin();
        void OnRendering(IRenderEngine engine, double w, double h);
        void OnRendered(IRenderEngine engine, double w, double h);
    }

    public interface IChart : IChartBase
    {
        ChartType ChartType { get; }
        Stacking Stacking { get; }
        IAxis AxisX { get; }
        IAxis AxisY { get; }
        IDataLabel DataLabel { get; }
        IList<ISeries> Series { get; set; }
        ISeries SelectedSeries { get; }
        bool IsRotated();
        List<IAxis> GetAxes();
        _Rect GetPlotRect();
        _Margin GetPlotMargin();
        List<object> GetXItems();
        object GetOption(string name);
        ISeries CreateSeries();
        void OnRenderingData(IRenderEngine engine);
        IList<IPlotArea> GetPlotAreas();
        bool OnLabelRendering(IRenderEngine engine, ref string text, ISeries series, int index, ref double x, ref double y);
        void OnLabelRendered(IRenderEngine engine, string text, ISeries series, int index, double x, double y);
    }

    public interface IPlotArea
    {
        int Row { get; }
        int Column { get; }
        GridLength Width { get; }
        GridLength Height { get; }
        _Rect Rect { get; set; }
        string Name { get; }
    }

    public interface IDataLabel : IStyleProvider
    {
        string Content { get; }
        bool Border { get; }
        bool ConnectingLine { get; }
        int Offset { get; }
        LabelPosition Position { get; }
        LabelOverlapping Overlapping { get; }
        LabelOverlappingOptions OverlappingOptions { get; }
        ContentOptions ContentOptions { get; }
        int Angle { get; }
        int MaxWidth { get; }
        int MaxLines { get; }
        int MaxAutoLabels { get; }
    }

    public interface ILegend : IStyleProvider
    {
        Position Position { get; }
        string Title { get; }
        Orientation Orientation { get; }
        bool Reversed { get; }
        int ItemMaxWidth { get; }
        TextWrapping TextWrapping { get; }
        Position GetPosition(double w, double h);
        _Size GetDesiredSize(IRenderEngine engine, double w, double h);
        void Render(IRenderEngine engine, Position pos, _Rect rect);
        int HitTest(double x, double y);
    }

    public interface IScrollableLegend
    {
        LegendScrollBars ScrollBars { get; }
        void ShowScrollBar(_Rect rect, int min, int max, int largeChange);
        void HideScrollBar();
        int ScrollPosition { get; set; }
        _Size ScrollBarSize { get; }
    }

    public interface IPieChart : IChartBase
    {
        IPieDataLabel DataLabel { get; }
        double InnerRadius { get; }
        double Offset { get; }
        bool Reversed { get; }
        double StartAngle { get; }
        double SelectedItemOffset { get; }
        Position SelectedItemPosition { get; }
        bool OnSliceRendering(IRenderEngine engine, double cx, double cy, int index, double radius, double innerRadius, double angle, double sweep);
        void OnSliceRendered(IRenderEngine engine, double cx, double cy, int index, double radius, double innerRadius, double angle, double sweep);
        bool OnLabelRendering(IRenderEngine engine, ref string text, double cx, double cy, int index, double radius, double innerRadius, double angle, double sweep);
        void OnLabelRendered(IRenderEngine engine, string text, double cx, double cy, int index, double radius, double innerRadius, double angle, double sweep);
        string[] GetLegendLabels();
        double[] GetValues();
        string[] GetNames();
        object GetItem(int i);
        double GetSum();
    }

    internal interface ISunburst : IPieChart
    {
        TreeItem GetTreeItem(int i);
    }

    public interface ITreeMap : IChartBase
    {
        IDataLabel DataLabel { get; }
        IEnumerable Items { get; }
        bool OnLabelRendering(IRenderEngine engine, ref string text, object item, _Point pt);
        void OnLabelRendered(IRenderEngine engine, string text, object item, _Point pt);
        string[] GetLegendLabels();
        void OnNodeRendering(IRenderEngine engine, object item, double x, double y, double width, double height, int depth, bool isTitle);
        void OnNodeRendered(IRenderEngine engine, object item, double x, double y, double width, double height, int depth, bool isTitle);
    }

    public interface IRadarChart : IChart
    {
        _Point Center { get; }
        double Radius { get; }
        bool IsPolar { get; }
        bool Reversed { get; }
        double StartAngle { get; }
        double ConvertAngle(double value);
        _Point Convert(_Point pt);
    }

    public interface IAnimatedChart
    {
        bool IsAnimating { get; }
        double T { get; }
        double[] TransformValues(double[] values, AxisType atype, ISeries ser);
        ISeries[] GetSeries();
        bool IsVisible(ISeries ser);
        object DataSource { get; }
        bool AnimateAxes { get; }
    }

    public interface IHitTester
    {
        void Add(_Rect rect, int si, int pi, double datax, double datay);
    }

    internal interface IHitArea
    {
        object Tag { get; set; }
        bool Contains(_Point pt);
        double Distance(_Point pt);
    }

    public interface ISupportCustomRenderEngine
    {
        void Attach(ICustomRenderEngine engine);
        void Render(IRenderEngine engine, int w, int h);
        void Detach();
    }

    public interface ICustomRenderEngine
    {
    }

    public interface IRenderer
    {
        void Render(IRenderEngine engine, int w, int h);
    }

    public interface IAxesProvider
    {
        IEnumerable<IAxis> GetAxes();
    }

    public interface IAxisGroupProvider
    {
        int GetLevels(IRange range);
        IList<IRange> GetRanges(IRange range, int level);
    }

    internal interface IPalette
    {
        void Update(Palette palette);
        object GetColor(int i);
    }

    public interface IErrorBar : ISeries
    {
        ErrorBarDirection Direction { get; }
        ErrorBarEndStyle EndStyle { get; }
        ErrorAmount ErrorAmount { get; }
        double ErrorValue { get; }
        double CustomPlusErrorValue { get; }
        double CustomMinusErrorValue { get; }
    }

    internal interface IBoxWhisker : ISeries
    {
        QuartileCalculation QuartileCalculation { get; }
        bool ShowOutliers { get; }
        bool ShowInnerPoints { get; }
        bool ShowMeanLine { get; }
        bool ShowMeanMarks { get; }
        double GapWidth { get; }
        double GroupWidth { get; }
        List<BoxData> GetBoxData();
        List<object> UpdateXItems(List<object> items);
        int GetXItemCount();
    }

    public interface IWaterfall : ISeries
    {
        bool RelativeData { get; }
        double? Start { get; }
        string StartLabel { get; }
        bool ShowTotal { get; }
        string TotalLabel { get; }
        bool ShowIntermediateTotal { get; }
        List<int> IntermediateTotalPositions { get; }
        object IntermediateTotalLabels { get; }
        bool ConnectorLines { get; }
        double[] GetYValues();
        bool IsIntermediateTotal(int index);
        void UpdateXItems(List<object> items);
    }

    public interface IBreakEven : ISeries
    {
        double FixedCost { get; }
        double SalesPrice { get; }
        double VariableCost { get; }
    }

    public interface IDistributionSeries : ISeries
    {
        double BinWidth { get; }
    }

    public interface IHistogramSeries : IDistributionSeries
    {
        HistogramAppearance HistogramAppearance { get; }
    }

    // 以下は C1.WPF.Chart が「実装していれば使う」と問い合わせるだけの任意の機能
    public interface ICustomRendering
    {
        bool OnRendering(IRenderEngine engine);
        void OnRendered(IRenderEngine engine);
    }

    public interface IStyleConverter
    {
        void Convert(object element, _Style style, string name);
    }

    public interface IMetricProvider
    {
        void SetMetric(string name, double value);
        double GetMetric(string name);
    }

    internal interface IDataLabelProvider
    {
        bool IsDataLabel(DataPoint dp);
    }

    internal interface IAnimatedPieChart
    {
        double[] TransformValues(double[] values);
        void Transform(PieSlice slice);
    }

    public interface ILegendItemsProvider
    {
        ChartType GetChartType(int index);
    }

    public interface IRangedHistogramSeries
    {
        string[] GetXLabels();
    }

    public interface IPieDataLabel : IStyleProvider
    {
        string Content { get; }
        bool Border { get; }
        bool ConnectingLine { get; }
        int Offset { get; }
        PieLabelPosition Position { get; }
        PieLabelOverlapping Overlapping { get; }
    }
}

namespace C1.Chart.Plotters
{
    internal interface IPlotter
    {
        HitTester HitTester { get; set; }
        _Rect AdjustLimits(_Rect plotRect);
        void AdjustLayout();
        void PlotSeries(IRenderEngine engine, ISeries series);
    }
}

namespace C1.WPF.Chart
{
    public interface IChartLayer
    {
        C1.Chart.IChart Chart { get; set; }
    }
}

namespace C1.WPF.Chart.Interaction
{
    public interface IBehavior
    {
        C1.Chart.IChart Chart { get; set; }
        void OnAttach();
        void OnDetach();
    }
}
