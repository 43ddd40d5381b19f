using C1.C1Chart;
using C1.WPF.Chart;
using System;
using System.Collections.Generic;
using System.Linq;
#if UWP
using C1.Xaml;
using Windows.UI.Xaml;
#else
using System.Windows;
#endif

namespace C1.Chart.Annotation
{

    internal class AnnotationRenderEventArgs : EventArgs
    {
        public IAnnotationBase Annotation { get; }

        public IRenderEngine RenderEngine { get; }

        public AnnotationRenderEventArgs(IAnnotationBase annotation, IRenderEngine engine)
        {
            Annotation = annotation;
            RenderEngine = engine;
        }
    }

    internal class AnnotationRenderer
    {
        private IChart _chart;
        private _Rect _plotRect;

        private List<AnnotationSize> _sizesBufferArray = new List<AnnotationSize>();

        public event EventHandler<AnnotationRenderEventArgs> AnnotationRendering;

        private void OnAnnotationRendering(object sender, AnnotationRenderEventArgs args)
        {
            AnnotationRendering?.Invoke(sender, args);
        }


        public event EventHandler<AnnotationRenderEventArgs> AnnotationRendered;

        private void OnAnnotationRendered(object sender, AnnotationRenderEventArgs args)
        {
            AnnotationRendered?.Invoke(sender, args);
        }

        public AnnotationRenderer(IChart chart)
        {
            _chart = chart;
        }

        internal void Render(IAnnotationLayer annotationLayer, IRenderEngine engine)
        {
            if (annotationLayer == null || engine == null) return;

            _plotRect = _chart.GetPlotRect();

            _sizesBufferArray.Clear();

            // avoid plot-rect collision
            _Rect r = new _Rect(_plotRect.Left, _plotRect.Top, _plotRect.Width, _plotRect.Height);
            engine.SetClipRect(r);

            foreach (var el in annotationLayer.Annotations)
            {
                OnAnnotationRendering(annotationLayer, new AnnotationRenderEventArgs(el, engine));
                if (el is IText)
                    RenderText((IText)el, engine);
                else if (el is ILine)
                    RenderLine((ILine)el, engine);
                else if (el is IPolygon)
                    RenderPolygon((IPolygon)el, engine);
                else if (el is IImage)
                    RenderImage((IImage)el, engine);
                else if (el is IShape)
                    RenderShape((IShape)el, engine);
                OnAnnotationRendered(annotationLayer, new AnnotationRenderEventArgs(el, engine));
            }

            // restore clipping rect
            engine.SetClipRect(null);
        }

        public IAnnotationBase HitTest(_Point pt, int minDist)
        {
            for (int i = _sizesBufferArray.Count - 1; i >= 0; i--)
            {
                if (_sizesBufferArray[i].IncreasedRectangleContains(pt, minDist) && _sizesBufferArray[i].HitTest(pt, minDist))
                    return _sizesBufferArray[i].Annotation;
            }
            return null;
        }

        void RenderText(IText anno, IRenderEngine engine)
        {
            _Style style = ((IStyleProvider)anno).GetStyle();
            engine.SetFont(style.Font);
            engine.SetFill(style.Stroke);

            _Point pt = CalculatePosition(anno);
            if (double.IsNaN(pt.X) || double.IsNaN(pt.Y))
                return;

            var size = engine.MeasureString(anno.Content);
            var offsetpt = GetOffsetPosition(anno.Position, size, pt);

            RenderUtils.RenderText(engine, anno.Content, offsetpt, 1, 1);

            SaveBufferSize(anno, new _Rect(offsetpt.X, offsetpt.Y, size.Width, size.Height));
        }

        void RenderShape(IShape anno, IRenderEngine engine)
        {
            _Style style = ((IStyleProvider)anno).GetStyle();
            engine.SetFont(style.Font);
            engine.SetFill(style.Fill);
            engine.SetStroke(style.Stroke);
            engine.SetStrokePattern(style.StrokePattern);
            engine.SetStrokeThickness(style.StrokeThickness);


            _Point pt = CalculatePosition(anno);
            if (double.IsNaN(pt.X) || double.IsNaN(pt.Y))
                return;

            _Size size = anno.GetSize();
            _Point calcPosition = GetOffsetPosition(anno.Position, size, pt);

            if (anno is IEllipse ellipse)
            {
                engine.DrawEllipse(calcPosition.X, calcPosition.Y, ellipse.Width / 2, ellipse.Height / 2);
            }
            else if (anno is ICircle circle)
            {
                double rad = circle.Radius;
                engine.DrawEllipse(calcPosition.X, calcPosition.Y, rad, rad);
            }
            else if (anno is IRectangle rectangle)
            {
                engine.DrawRect(calcPosition.X - size.Width / 2, calcPosition.Y - size.Height / 2, rectangle.Width, rectangle.Height);
            }
            else if (anno is ISquare squaree)
            {
                double length = squaree.Length;
                engine.DrawRect(calcPosition.X - size.Width / 2,
                                calcPosition.Y - size.Height / 2,
                                length, length);
            }

            //calc text size&offset point
            var contentStyle = ((IStyleProvider)anno).GetStyle("Content");
            engine.SetFill(contentStyle.Stroke);
            engine.SetFont(contentStyle.Font);
            var contentSize = engine.MeasureString(anno.Content);
            var text_pt = new _Point(calcPosition.X - contentSize.Width / 2,
                                     calcPosition.Y - contentSize.Height / 2);
            
            if (contentSize.Width <= size.Width && contentSize.Height <= size.Height)
            {
                engine.DrawString(anno.Content, text_pt);
            }
            
            // save its size in buffer
            SaveBufferSize(anno, new _Rect(calcPosition.X - size.Width / 2,calcPosition.Y - size.Height / 2, size.Width, size.Height));
        }

        void RenderPolygon(IPolygon anno, IRenderEngine engine)
        {
            _Style style = ((IStyleProvider)anno).GetStyle();
            engine.SetFont(style.Font);
            engine.SetFill(style.Fill);
            engine.SetStroke(style.Stroke);
            engine.SetStrokePattern(style.StrokePattern);
            engine.SetStrokeThickness(style.StrokeThickness);
            var contentSize = anno.GetSize();

            var polygon = anno as IPolygon;
            if (polygon == null || polygon.Points == null || polygon.Points.Count == 0)
            {
                return;
            }

            IEnumerable<_Point> calculatedPts = polygon.Points.Select(x => CalculatePosition(anno, x));
            if (calculatedPts.Where(x => double.IsNaN(x.X) || double.IsNaN(x.Y)).Any())
            {
                return;
            }

            double[] xArray = calculatedPts.Select(x => x.X).ToArray();
            double[] yArray = calculatedPts.Select(y => y.Y).ToArray();
            engine.DrawPolygon(xArray, yArray);

            //draw content
            if(!string.IsNullOrEmpty(polygon.Content))
            {
                var contentStyle = ((IStyleProvider)anno).GetStyle("Content");
                engine.SetFill(contentStyle.Stroke);
                engine.SetFont(contentStyle.Font);
                var sz = engine.MeasureString(polygon.Content);
                if(sz.Width <= contentSize.Width && sz.Height <= contentSize.Height)
                {
                    _Point calculatedPosition;
                    if(!anno.ContentCenter.HasValue)
                    {
                        calculatedPosition = new _Point((xArray.Min() + xArray.Max()) / 2 - sz.Width / 2,
                              (yArray.Min() + yArray.Max()) / 2 - sz.Height / 2 + 10);
                    }
                    else
                    {
                        _Point offsetposition = CalculatePosition(anno, anno.ContentCenter.Value);
                        calculatedPosition = new _Point(offsetposition.X - sz.Width / 2,
                            offsetposition.Y - sz.Height / 2);                  
                    }
                    engine.DrawString(polygon.Content, calculatedPosition);
                }
            }

            // save its size in buffer
            SaveBufferSize(anno, new _Rect(xArray.Min(), yArray.Min(),
                (xArray.Max() - xArray.Min()),
                (yArray.Max() - yArray.Min())), calculatedPts.ToArray());
        }

        void RenderLine(ILine anno, IRenderEngine engine)
        {
            _Style style = ((IStyleProvider)anno).GetStyle();
            engine.SetStrokeThickness(style.StrokeThickness);
            engine.SetStrokePattern(style.StrokePattern);
            engine.SetStroke(style.Stroke);
            //calc real start & end points.
            _Point startpt = CalculatePosition(anno, anno.Start);
            _Point endpt = CalculatePosition(anno, anno.End);

            if (double.IsNaN(startpt.X) || double.IsNaN(startpt.Y) || double.IsNaN(endpt.X) || double.IsNaN(endpt.Y))
                return;

            engine.DrawLine(startpt.X, startpt.Y, endpt.X, endpt.Y);

            // draw content text
            if (string.IsNullOrEmpty(anno.Content))
                return;

            _Point midPt = new _Point((startpt.X + endpt.X) / 2, (startpt.Y + endpt.Y) / 2);
            _Style contentStyle = ((IStyleProvider)anno).GetStyle("Content");
            engine.SetFont(contentStyle.Font);
            engine.SetFill(contentStyle.Stroke);
            var contentSize = engine.MeasureString(anno.Content);
            var rotateAngel = Math.Atan2(endpt.Y - startpt.Y, endpt.X - startpt.X) * 180 / Math.PI;
            rotateAngel = rotateAngel < -90 ? rotateAngel + 180 : rotateAngel > 90 ? rotateAngel - 180 : rotateAngel;
            var halfLineWidth = style.StrokeThickness / 2;
            var offsetHypotenuse = Math.Sqrt(Math.Pow(contentSize.Width / 2, 2) + Math.Pow(halfLineWidth, 2));
            var sinDegree = 180 / Math.PI * Math.Asin(halfLineWidth / offsetHypotenuse);
            var finalDegree = rotateAngel + sinDegree;
            var yOffset = Math.Sin(Math.PI / 180 * finalDegree) * offsetHypotenuse;
            var xOffset = Math.Cos(Math.PI / 180 * finalDegree) * offsetHypotenuse;
            midPt.Y -= yOffset;
            midPt.X -= xOffset;
            engine.DrawStringRotated(anno.Content, midPt, midPt, -rotateAngel);

            // save its size in buffer
            // right adjustment for matching hittest area with text area.
            var height = contentSize.Height + style.StrokeThickness / 2;
            var xIncreaseAmount = Math.Abs(Math.Cos(Math.PI / 180 * (90 - rotateAngel))) * height;
            var yIncreaseAmount = Math.Abs(Math.Cos(Math.PI / 180 * rotateAngel)) * height;
            var newRect = new _Rect(Math.Min(startpt.X, endpt.X) - xIncreaseAmount,
                                    Math.Min(startpt.Y, endpt.Y) - yIncreaseAmount,
                                    Math.Abs(endpt.X - startpt.X) + (xIncreaseAmount * 2),
                                    Math.Abs(endpt.Y - startpt.Y) + (yIncreaseAmount * 2));
            SaveBufferSize(anno, newRect, new[] { startpt, endpt, new _Point(style.StrokeThickness, contentSize.Height) });
        }

        void RenderImage(IImage anno, IRenderEngine engine)
        {
            // calc image position
            _Point pt = CalculatePosition(anno);
            if (double.IsNaN(pt.X) || double.IsNaN(pt.Y))
                return;

            _Size size = anno.GetSize();
            _Point calcPosition = GetOffsetPosition(anno.Position, size, pt);
            double x = calcPosition.X - size.Width / 2;
            double y = calcPosition.Y - size.Height / 2;

            //draw image
            engine.DrawImage(anno.SourceImage, x, y, size.Width, size.Height);
            SaveBufferSize(anno, new _Rect(x, y, size.Width, size.Height));
        }

        internal _Point CalculatePosition(IAnnotationBase anno, _Point? calcPoint = null)
        {
            var realposition = new _Point(double.NaN, double.NaN);
            var pt = calcPoint == null ? anno.Location : calcPoint.Value;
            var si = anno.SeriesIndex;
            var series = (_chart.Series != null && si <= _chart.Series.Count - 1) ? _chart.Series[si] : null;
            IAxis xAxis = series != null ? series.AxisX ?? _chart.AxisX : null;
            IAxis yAxis = series != null ? series.AxisY ?? _chart.AxisY : null;
            switch (anno.Attachment)
            {
                case (AnnotationAttachment.Absolute):
                    realposition = pt;
                    break;
                case (AnnotationAttachment.DataIndex):
                    if (series == null || xAxis == null || yAxis == null)
                    {
                        break;
                    }
                    var pi = anno.PointIndex;
                    var yVals = series.GetValues(1);
                    var xVals = series.GetValues(0);
                    if ((yVals != null && pi > yVals.Length - 1) || (xVals == null || pi > xVals.Length - 1))
                    {
                        break;
                    }
                    _Point computedAnnoPoint = _chart.IsRotated() ?
                        new _Point(xAxis.Convert(xVals[pi]), yVals == null ? yAxis.Convert(pi) : yAxis.Convert(yVals[pi])) :
                        new _Point(yVals == null ? xAxis.Convert(pi) : xAxis.Convert(yVals[pi]), yAxis.Convert(xVals[pi]));
                    if (calcPoint != null)
                    {
                        realposition.X = computedAnnoPoint.X + calcPoint.Value.X; 
                        realposition.Y = computedAnnoPoint.Y + calcPoint.Value.Y;
                    }
                    else
                    {
                        realposition.X = computedAnnoPoint.X;
                        realposition.Y = computedAnnoPoint.Y;
                    }
                    break;
                case AnnotationAttachment.DataCoordinate:
                    if (series == null || xAxis == null || yAxis == null)
                    {
                        break;
                    }
                    realposition.X = xAxis.Convert(pt.X);
                    realposition.Y = yAxis.Convert(pt.Y);
                    break;
                case AnnotationAttachment.Relative:
                    realposition.X = _plotRect.Width * pt.X;
                    realposition.Y = _plotRect.Height * pt.Y;
                    break;
            }
            return realposition;
        }

        internal _Point GetOffsetPosition(AnnotationPosition position, _Size size, _Point point)
        {
            _Point pt = point;
            switch (position)
            {
                case AnnotationPosition.Top:
                    pt.Y -= (size.Height / 2);
                    break;
                case AnnotationPosition.Bottom:
                    pt.Y += (size.Height / 2);
                    break;
                case AnnotationPosition.Left:
                    pt.X -= (size.Width / 2);
                    break;
                case AnnotationPosition.Right:
                    pt.X = pt.X + size.Width / 2;
                    break;
            }
            return pt;
        }

        internal void SaveBufferSize(IAnnotationBase anno, _Rect rect, _Point[] pArray = null)
        {
            if (anno is C1.WPF.Chart.Annotation.AnnotationBase ab) ab.Bounds = rect;
            _sizesBufferArray.Add(new AnnotationSize
            {
                Annotation = anno,
                ShapeBoundsRectangle = rect,
                Points = pArray
            });
        }
    }
}
