// Stand-in for the enums of ComponentOne's chart core (C1.Chart, C1.Chart.Annotation, C1.Chart.Plotters)
// that the C1.WPF.Chart sources use; only the values they name.
using System;

namespace C1.Chart
{
    public enum ChartType
    {
        Column, Bar, Line, Scatter, LineSymbols, Area, Bubble, Candlestick, HighLowOpenClose,
        Spline, SplineSymbols, SplineArea, Funnel, Step, StepSymbols, StepArea, Histogram, RangedHistogram
    }

    public enum Position { None, Left, Top, Right, Bottom, Auto, All }

    public enum AxisType { X, Y }

    public enum Stacking { None, Stacked, Stacked100pc }

    public enum TickMark { None, Outside, Inside, Cross }

    public enum AxisLabelAlignment { Center, Left, Right, Top, Bottom }

    public enum OverlappingLabels { Auto, Show, Trim, WordWrap }

    public enum AxisGroupSeparator { None, Grid, Horizontal, Vertical }

    public enum TimeUnits { None, Day, Week, Month, Quarter, Year }

    public enum DataType { Number, Date }

    public enum SeriesVisibility { Visible, Plot, Legend, Hidden }

    public enum SymbolMarker { Dot, Box, Circle, Square, OpenDiamond, OpenTri, OpenInvertedTri }

    public enum ChartElement { None, PlotArea, AxisX, AxisY, ChartArea, Legend, Header, Footer, SeriesSymbol }

    public enum ChartSelectionMode { None, Series, Point }

    public enum RenderMode { Default, Direct2D }

    public enum ImageFormat { Png, Bmp, Svg }

    public enum Palette
    {
        Standard, Cocoa, Coral, Dark, Highcontrast, Light, Midnight, Modern, Organic, Slate, Zen,
        Cyborg, Superhero, Flatly, Darkly, Cerulean
    }

    public enum LabelPosition { None, Left, Top, Right, Bottom, Center, Auto }

    // 既定は Show（Hide だけが名指しされる）
    public enum LabelOverlapping { Show, Hide }

    [Flags]
    public enum LabelOverlappingOptions
    {
        OutsidePlotArea = 1, OverlapDataPoints = 2, OverlapDataLabels = 4, InsetDataLabels = 8,
        NoMovements = 16, NoOutsidePlotArea = 32
    }

    public enum PieLabelPosition { None, Inside, Center, Outside, Radial, Circular, Auto }

    public enum PieLabelOverlapping { Default, Hide, Trim }

    public enum Orientation { Auto, Vertical, Horizontal }

    public enum TextWrapping { None, Wrap, Truncate, NoWrap }

    public enum LegendScrollBars { None, Vertical }

    public enum FitType
    {
        Linear, Exponent, Logarithmic, Power, Fourier, Polynom,
        MinX, MinY, MaxX, MaxY, AverageX, AverageY
    }

    public enum MovingAverageType { Simple, Weighted, Exponential, Triangular }

    public enum HistogramBinning { Automatic, NumberOfBins, BinWidth }

    public enum QuartileCalculation { InclusiveMedian, ExclusiveMedian }

    public enum ErrorAmount { FixedValue, Percentage, StandardDeviation, StandardError, Custom }

    public enum ErrorBarDirection { Both, Minus, Plus }

    public enum ErrorBarEndStyle { Cap, NoCap }

    public enum ErrorValueType { Plus, Minus }

    public enum ElementSizeType { Pixel, Percentage }

    public enum TreeMapType { Squarified, Horizontal }

    public enum RadarChartType { Area, Line, LineSymbols, Scatter }

    public enum FunnelChartType { Default, Rectangle }

    public enum MeasureOption { X, Y, XY }

    public enum AnimationSettings { None, Load, Update, All }

    // 組み合わせ（Left | Top = 7, Left | Bottom = 5）も使われる
    public enum LineMarkerAlignment { Right = 0, Left = 1, Auto = 2, Bottom = 4, Top = 6 }

    public enum LineMarkerLines { None, Vertical, Horizontal, Both }

    public enum LineMarkerInteraction { Move, Drag }

    public enum DragElement { None, Lines, Content }

    [Flags]
    public enum HistogramAppearance { Histogram = 1, FrequencyPolygon = 2 }

    // 系列の値の次元（0 は Y, 1 は X）
    public enum ChartSeriesDescriptorIndex { HighValues = 2 }

    [Flags]
    public enum ContentOptions { None = 0, WordWrap = 1, Trim = 2 }
}

namespace C1.Chart.Plotters
{
    [Flags]
    internal enum PlotterFlags
    {
        None = 0, Lines = 1, Symbols = 2, Splines = 4, Step = 8, Bar = 16,
        // ローソク足は FinancialPlotter が Bar ビットで見分ける
        Candle = Bar
    }
}

namespace C1.WPF.Chart.Interaction
{
    public enum GestureMode { None, X, Y, XY }
}

namespace C1.Chart.Annotation
{
    public enum AnnotationAttachment { Absolute, Relative, DataCoordinate, DataIndex }

    public enum AnnotationPosition { Center, Top, Bottom, Left, Right }
}
