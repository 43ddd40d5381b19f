/*
 * Keeps a collection of annotations tied to a FlexChart, draws them after each chart render, and
 * shows a tooltip for the annotation under the mouse. Setting Chart unhooks the old chart's
 * mouse-move, mouse-leave and rendered events, hooks the new chart's, builds a renderer for it and
 * gives the chart to each AnnotationBase already in the collection. Annotations added later get
 * the chart in the collection-changed handler, which also redraws the chart. On each render the
 * renderer draws the annotations, then each Template annotation is loaded from its DataTemplate
 * and placed on the chart canvas, or drawn as a bitmap during export.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace C1.WPF.Chart.Annotation
{
    /// <summary>
    /// Represents a layer to render annotations like a layer of chart.
    /// </summary>
    [ContentProperty("Annotations")]
    public class AnnotationLayer : DependencyObject, C1.Chart.Annotation.IAnnotationLayer, IChartLayer
    {
        // Identifies the <see cref="Chart"/> dependency property.
        // <returns>The identifier for the <see cref="Chart"/> dependency property.</returns>
        public static readonly DependencyProperty ChartProperty =
            DependencyProperty.Register(
            "Chart",
            typeof(FlexChart),
            typeof(AnnotationLayer),
            new PropertyMetadata(null, OnChartPropertyChanged));

        /// <summary>
        /// Null until a chart is set; it is created in the same step that attaches the mouse and
        /// render handlers that use it.
        /// </summary>
        private C1.Chart.Annotation.AnnotationRenderer _renderer = null;
        /// <summary>
        /// Last mouse point at which this layer showed its tooltip; null means this layer has no
        /// tooltip open, so closing happens only once per exit from an annotation.
        /// </summary>
        private Point? _toolTipLastPoint;

        /// <summary>
        /// Elements this layer added to the chart's RenderCanvas for Template annotations on
        /// screen; they are removed at the next non-export render so copies do not pile up.
        /// </summary>
        List<UIElement> list = new List<UIElement>();

        /// <summary>
        /// Initializes a new instance of the <see cref="AnnotationLayer"/> class.
        /// </summary>
        public AnnotationLayer()
        {
            // Created once here and never replaced, so Annotations never returns null and this
            // subscription lasts for the life of the layer.
            _annotations = new ObservableCollection<C1.Chart.Annotation.IAnnotationBase>();
            _annotations.CollectionChanged += HandleCollectionChanged;
        }

        /// <summary>
        /// Gets a collection of user-defined annotations.
        /// </summary>
        public ObservableCollection<C1.Chart.Annotation.IAnnotationBase> Annotations
        {
            get { return _annotations; }
        }

        /// <summary>
        /// Gets or sets the chart.
        /// </summary>
        public FlexChart Chart
        {
            get { return (FlexChart)GetValue(ChartProperty); }
            set { SetValue(ChartProperty, value); }
        }
        private ObservableCollection<C1.Chart.Annotation.IAnnotationBase> _annotations;


        /// <summary>
        /// Passes only the old chart, because the new one is read back from Chart.
        /// </summary>
        private static void OnChartPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            AnnotationLayer annotation = obj as AnnotationLayer;
            if (annotation != null)
            {
                annotation.OnChartPropertyChanged(e.OldValue as FlexChart);
            }
        }

        #region IChartLayer implementation

        C1.Chart.IChart IChartLayer.Chart
        {
            get
            {
                return this.Chart;
            }
            set
            {
                this.Chart = value as FlexChart;
            }
        }

        #endregion

        /// <summary>
        /// The old chart is unhooked first so its events stop reaching this layer; if the new chart
        /// is null, _renderer stays null. Annotations already in the collection get the chart here,
        /// and ones added later get it in HandleCollectionChanged.
        /// </summary>
        private void OnChartPropertyChanged(FlexChart oldChart)
        {
            var chart = this.Chart;
            if (oldChart != null)
            {
                oldChart.PreviewMouseMove -= HandleMove;
                oldChart.MouseLeave -= HandleMouseLeave;
                oldChart.Rendered -= HandleRendered;
                _renderer = null;
            }
            if (chart != null)
            {
                chart.PreviewMouseMove += HandleMove;
                chart.MouseLeave += HandleMouseLeave;
                chart.Rendered += HandleRendered;
                _renderer = new C1.Chart.Annotation.AnnotationRenderer(chart);
                if (this.Annotations != null)
                {
                    foreach (C1.Chart.Annotation.IAnnotationBase anno in this.Annotations)
                    {
                        AnnotationBase a = anno as AnnotationBase;
                        if (a != null)
                        {
                            a.Chart = chart;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hit-tests with zero tolerance. Example: the mouse at (120, 40) over an annotation whose
        /// TooltipText is "Peak" sets the content, moves the tooltip to that point and opens it;
        /// the event is then marked handled so its routing stops.
        /// </summary>
        private void HandleTooltip(Point pt, RoutedEventArgs e)
        {
            var hitTest = _renderer.HitTest(new C1.Chart._Point(pt.X, pt.Y), 0);
            var tooltip = Chart.ToolTip;
            var text = hitTest == null ? string.Empty : hitTest.TooltipText;
            if (hitTest != null && !string.IsNullOrEmpty(text))
            {
                // A repeated report of the same point skips resetting the content and position.
                if (_toolTipLastPoint == null || _toolTipLastPoint != pt)
                {
                    tooltip.Content = text;
                    Chart.UpdateTooltipPosition(pt);
                    _toolTipLastPoint = pt;
                    if (!tooltip.IsOpen)
                        tooltip.IsOpen = true;
                }
                if (e != null)
                    e.Handled = true;
            }
            else
            {
                // Only a tooltip this layer opened is closed; with no recorded point the tooltip
                // is left alone.
                if (_toolTipLastPoint != null)
                {
                    tooltip.IsOpen = false;
                    _toolTipLastPoint = null;
                }
            }
        }

        private void HandleMove(object sender, MouseEventArgs e)
        {
            Point pt = e.GetPosition(Chart);
            HandleTooltip(pt, e);
        }

        /// <summary>
        /// Leaving uses the same hit-test path, so if the leaving point hits no annotation with
        /// text, a tooltip this layer opened is closed.
        /// </summary>
        private void HandleMouseLeave(object sender, MouseEventArgs e)
        {
            Point pt = e.GetPosition(Chart);
            HandleTooltip(pt, e);
        }

        /// <summary>
        /// Only Add actions assign the chart; removed items keep their Chart reference. Any change
        /// invalidates the chart so it redraws, and with no chart set nothing is done here.
        /// </summary>
        private void HandleCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var chart = this.Chart;
            if (chart != null)
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    foreach (var item in e.NewItems)
                    {
                        AnnotationBase anno = item as AnnotationBase;
                        if (anno != null)
                        {
                            anno.Chart = chart;
                        }
                    }
                }
                chart.Invalidate();
            }
        }

        /// <summary>
        /// Runs after the chart has rendered. Elements from the previous on-screen render are
        /// removed before templates are placed again, so each Template appears once; an export
        /// render leaves the on-screen elements in place.
        /// </summary>
        private void HandleRendered(object sender, RenderEventArgs e)
        {
            var engine = e.Engine;
            if (_renderer != null)
                _renderer.Render(this, engine);
            // Any engine that is not a Direct2DRenderEngine counts as not exporting here.
            if ((engine as Direct2DRenderEngine)?.IsExport != true)
            {
                foreach (var c in list)
                    Chart.RenderCanvas.Children.Remove(c);
                list.Clear();
            }

            var tempPlateAnnos = Annotations.Where(anno => anno is Template);
            foreach (var i in tempPlateAnnos)
            {
                RenderTemplateAnno(i as Template, engine);
            }
        }

        /// <summary>
        /// The center comes from the renderer, the size from GetSize, and the offset from Position;
        /// the top-left is that point minus half the size. Example: an offset point of (200, 100)
        /// and a size of 40 by 20 give a top-left of (180, 90).
        /// </summary>
        private void RenderTemplateAnno(Template anno, C1.Chart.IRenderEngine engine)
        {
            if (anno.AnnoTemplate != null)
            {
                // Calculate location point of anno's center with type of _Point
                var point = _renderer.CalculatePosition(anno, null);
                // Calculate anno size with type of _Size
                var size = ((C1.Chart.Annotation.IAnnotationBase)anno).GetSize();
                var pos = _renderer.GetOffsetPosition(anno.Position, size, point);
                var result = anno.AnnoTemplate.LoadContent() as UIElement;

                if (result != null)
                {
                    var width = pos.X - size.Width / 2;
                    var height = pos.Y - size.Height / 2;
                    if (engine is CanvasRenderEngine ce)
                        ce.DrawUIElement(result, width, height);
                    else
                    {
                        // Engines other than CanvasRenderEngine are treated as
                        // Direct2DRenderEngine here.
                        var isExport = (engine as Direct2DRenderEngine).IsExport;
                        if (isExport)
                        {
                            // The element is not on screen, so it is measured, arranged and
                            // rendered to a 96-DPI bitmap of its render size, truncated to whole
                            // pixels, then drawn as an image at the top-left.
                            result.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                            result.Arrange(new Rect(result.DesiredSize));
                            result.UpdateLayout();
                            var size1 = result.RenderSize;
                            RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap((int)size1.Width, (int)size1.Height, 96u, 96u, PixelFormats.Default);
                            renderTargetBitmap.Render(result);
                            engine.DrawImage(renderTargetBitmap, width, height, renderTargetBitmap.Width, renderTargetBitmap.Height);
                        }
                        else
                        {
                            // On screen, the element becomes a child of RenderCanvas at the
                            // top-left and is recorded in list so the next render removes it.
                            Canvas.SetLeft(result, width);
                            Canvas.SetTop(result, height);
                            Chart.RenderCanvas.Children.Add(result);
                            list.Add(result);
                        }
                    }

                    // Records the placed rectangle with the renderer, using the top-left and the
                    // size from GetSize.
                    _renderer.SaveBufferSize(anno, new C1.Chart._Rect(width, height, size.Width, size.Height));
                }
            }
        }
    }
}
