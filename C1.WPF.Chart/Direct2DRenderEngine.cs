/*
 * Draws chart shapes, text and images with Direct2D, either onto a SwapChainPanel hosted in a WPF
 * canvas or, in export mode, onto a WIC bitmap that SaveImage then encodes into a stream. The host
 * first calls SetCanvas, then for each frame BeginDraw, any number of draw calls, and EndDraw.
 * BeginDraw resizes the panel and swap chain content, clears the target and resets the fill to
 * black. The current fill, stroke, dash style, thickness and text format live in fields that every
 * draw call reads until a setter replaces them, and the setters that hold native objects dispose
 * the one they replace. Dispose frees the native resources when the main window closes or the
 * panel loses its front buffer, and a later SetCanvas swaps in a fresh panel.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using C1.Chart;
using System.Collections.Generic;
using C1.Util.DX.Direct2D;
using C1.Util.DX.WIC;
using C1.Util.DX.DXGI;
using C1.Util.DX;
using C1.Util.DX.DirectWrite;
using System.Windows.Media.Imaging;
using System.IO;
using System.Globalization;
using System.Windows.Threading;
using C1.Util;
using Brush = C1.Util.DX.Direct2D.Brush;
using SolidColorBrush = C1.Util.DX.Direct2D.SolidColorBrush;
using LinearGradientBrush = C1.Util.DX.Direct2D.LinearGradientBrush;
using GradientStop = C1.Util.DX.Direct2D.GradientStop;
using PathGeometry = C1.Util.DX.Direct2D.PathGeometry;
using ArcSegment = C1.Util.DX.Direct2D.ArcSegment;
using SweepDirection = C1.Util.DX.Direct2D.SweepDirection;
using BitmapDecoder = C1.Util.DX.WIC.BitmapDecoder;

namespace C1.WPF.Chart
{
    /// <summary>
    /// RenderTarget picks the drawing surface from the export flag, so every draw and setter below
    /// works unchanged in both on-screen and export modes.
    /// </summary>
    internal class Direct2DRenderEngine : RenderHelper, IRenderEngine, IRenderEngine2
    {
        /// <summary>
        /// Created only by SetFont; until then the text methods pass null into every TextLayout
        /// they build.
        /// </summary>
        private TextFormat _textFormat;
        /// <summary>
        /// Null means DrawLine and DrawLines draw nothing and closed shapes get no outline.
        /// </summary>
        private SolidColorBrush _stroke;
        /// <summary>
        /// Null means solid lines; SetStrokePattern sets it, and BeginDraw clears it on every
        /// resize.
        /// </summary>
        private StrokeStyle _strokeStyle;
        /// <summary>
        /// Either a solid or a linear-gradient brush; null when SetFill got an unsupported object,
        /// and then shapes are drawn with outline only.
        /// </summary>
        private Brush _fill;
        /// <summary>
        /// Defaults used until SetFont or SetStrokeThickness overwrite them.
        /// </summary>
        private float _fontSize = 15, _strokeThickness = 1;
        private string _fontName = "Segoe UI";
        /// <summary>
        /// These WIC objects back export mode; the factory is created in every mode because image
        /// decoding also needs it.
        /// </summary>
        private WicRenderTarget _wicRenderTarget;
        private C1.Util.DX.WIC.Bitmap _wicBitmap;
        private ImagingFactory2 _wicFactory;
        private C1.Util.DX.DirectWrite.FontWeight _fontWeight = C1.Util.DX.DirectWrite.FontWeight.Normal;
        private C1.Util.DX.DirectWrite.FontStyle _fontStyle = C1.Util.DX.DirectWrite.FontStyle.Normal;
        private C1.Util.DX.DirectWrite.FontStretch _fontStretch = C1.Util.DX.DirectWrite.FontStretch.Normal;
        private SwapChainPanel _panel;
        /// <summary>
        /// Built lazily by the first BeginDraw from the panel and set to null by Dispose, so
        /// BeginDraw must run before anything that reads it.
        /// </summary>
        private ResourceManager _resourceManager;
        /// <summary>
        /// Set by Dispose so the next SetCanvas removes the stale panel from the canvas before
        /// adding the new one.
        /// </summary>
        private bool _isPanelDisposed = false;
        private bool _export = false;
        private bool _isResize = false;
        private Window _mainWindow;
        /// <summary>
        /// Stays null when the canvas is not a RenderCanvas, and then front-buffer loss is not
        /// handled.
        /// </summary>
        private RenderCanvas _canvas;

        /// <summary>
        /// Subscribes to the main window's Closed event so the native resources are released with
        /// the window; with no WPF application or main window there is no subscription and Dispose
        /// must be called by the owner.
        /// </summary>
        public Direct2DRenderEngine(bool export = false)
        {
            _export = export;
            if(System.Windows.Application.Current != null && System.Windows.Application.Current.MainWindow != null)
            {
                _mainWindow = System.Windows.Application.Current.MainWindow;
                _mainWindow.Closed += HandleWindowClosed;
            }
        }

        /// <summary>
        /// Unsubscribes and drops the window reference before disposing, so the engine no longer
        /// holds the window.
        /// </summary>
        private void HandleWindowClosed(object sender, EventArgs e)
        {
            if(_mainWindow != null)
            {
                _mainWindow.Closed -= HandleWindowClosed;
                _mainWindow = null;
            }
            Dispose();
        }

        internal bool IsExport
        {
            get
            {
                return _export;
            }
        }

        /// <summary>
        /// Outside export mode this reads the resource manager's device context, which exists only
        /// after BeginDraw has created the manager.
        /// </summary>
        internal RenderTarget RenderTarget
        {
            get
            {
                if(_export)
                    return _wicRenderTarget;
                return _resourceManager.D2dContext;
            }
        }

        /// <summary>
        /// Runs on every BeginDraw with the truncated arrange size. The WIC factory is made once,
        /// and only export mode goes on to build a w by h bitmap plus a render target that draws
        /// into it.
        /// </summary>
        private void CreateDeviceResources(int w, int h)
        {
            if (_wicFactory == null)
                _wicFactory = ImagingFactory2.Create();
            if (!_export)
                return;

            // The WIC format and the Direct2D pixel format below are both premultiplied 32-bit
            // BGRA, so the target can write straight into this bitmap.
            _wicBitmap = C1.Util.DX.WIC.Bitmap.Create(_wicFactory, w, h, C1.Util.DX.WIC.PixelFormat.Format32bppPBGRA, BitmapCreateCacheOption.CacheOnLoad);
            RenderTargetProperties rtProps = new RenderTargetProperties
            {
                PixelFormat = new C1.Util.DX.Direct2D.PixelFormat(Format.B8G8R8A8_UNorm, AlphaMode.Premultiplied)
            };
            // Uses the resource manager's Direct2D factory, so the manager must already exist when
            // this runs.
            _wicRenderTarget = WicRenderTarget.Create(_resourceManager.D2dFactory, _wicBitmap, rtProps);
        }

        /// <summary>
        /// Frees the export target and bitmap and also the WIC factory, which CreateDeviceResources
        /// rebuilds on its next call.
        /// </summary>
        private void DiscardDeviceResource()
        {
            DXUtil.Dispose<WicRenderTarget>(ref _wicRenderTarget);
            DXUtil.Dispose<C1.Util.DX.WIC.Bitmap>(ref _wicBitmap);
            DXUtil.Dispose<ImagingFactory2>(ref _wicFactory);
        }

        /// <summary>
        /// The first point opens the figure and the remaining count minus one points are added as
        /// straight lines; for example xs {0,10,20} and ys {0,5,0} start at (0,0) and add lines to
        /// (10,5) and (20,0). ys must be at least as long as xs, an empty xs throws when the point
        /// array is sized, and the caller disposes the returned geometry.
        /// </summary>
        private PathGeometry GetPathGeometry(double[] xs, double[] ys, bool close)
        {
            var path = PathGeometry.Create(_resourceManager.D2dFactory);
            var sink = path.Open();
            var count = xs.Length - 1;
            var points = new C1.Util.DX.Point2F[count];
            for (int i = 0; i < count; i++)
            {
                points[i] = new C1.Util.DX.Point2F((float)xs[i + 1], (float)ys[i + 1]);
            }
            // Open polylines start hollow, so they can only be stroked; closed figures start
            // filled so FillGeometry can paint them.
            sink.BeginFigure(new Point2F((float)xs[0], (float)ys[0]), !close ? FigureBegin.Hollow : FigureBegin.Filled);
            sink.AddLines(points);
            if (close)
                sink.EndFigure(FigureEnd.Closed);
            else
                sink.EndFigure(FigureEnd.Open);
            // The sink must be closed before the geometry is drawn, and the sink wrapper is
            // released right after.
            sink.Close();
            DXUtil.Dispose<GeometrySinkNative>(ref sink);
            return path;
        }

        /// <summary>
        /// Decodes the first frame of the stream, converts it to premultiplied BGRA, wraps it as a
        /// Direct2D bitmap at the resource manager's DPI and draws it scaled into the given box. It
        /// takes ownership of the stream and disposes it, and it needs the WIC factory from an
        /// earlier BeginDraw.
        /// </summary>
        private void DrawImageWithStream(Stream stream, double x, double y, double w, double h)
        {
            if(stream == null)
                return;
            var rt = RenderTarget;
            var decoder = BitmapDecoder.Create(_wicFactory, stream, DecodeOptions.CacheOnDemand);
            var frame = decoder.GetFrame(0);
            var converter = (FormatConverter)FormatConverter.Create(_wicFactory);
            var dpi = _resourceManager.DPI;
            // Direct2D bitmaps need a premultiplied BGRA source, so any decoded format is
            // converted first, with no dithering or palette.
            converter.Initialize(frame, C1.Util.DX.WIC.PixelFormat.Format32bppPBGRA, BitmapDitherType.None, null, 0.0, BitmapPaletteType.Custom);
            // The default pixel format tells Direct2D to take the format from the converted
            // source.
            C1.Util.DX.Direct2D.Bitmap wicImage = rt.CreateBitmapFromWicBitmap(converter, new BitmapProperties(new C1.Util.DX.Direct2D.PixelFormat(), dpi, dpi));
            rt.DrawBitmap(wicImage, new RectF((float)x, (float)y, (float)w, (float)h), 1f, BitmapInterpolationMode.Linear, new RectF?());
            // Objects are released in reverse order of creation, after the draw call has used
            // them.
            DXUtil.Dispose<C1.Util.DX.Direct2D.Bitmap>(ref wicImage);
            DXUtil.Dispose<FormatConverter>(ref converter);
            DXUtil.Dispose<BitmapFrameDecode>(ref frame);
            DXUtil.Dispose<BitmapDecoder>(ref decoder);
            stream.Dispose();
        }

        /// <summary>
        /// Only PNG and BMP are matched; every other format value is encoded as JPEG.
        /// </summary>
        private Guid GetEncoderGuid(ImageFormat fmt)
        {
            switch (fmt)
            {
                case ImageFormat.Png:
                    return ContainerFormatGuids.Png;
                case ImageFormat.Bmp:
                    return ContainerFormatGuids.Bmp;
                default:
                    return ContainerFormatGuids.Jpeg;
            }
        }

        /// <summary>
        /// Converts a WPF gradient with exactly two stops into a Direct2D brush, putting the two
        /// colors at positions 0 and 1 whatever their WPF offsets were. Any other stop count
        /// returns null, which leaves the engine with no fill.
        /// </summary>
        private LinearGradientBrush Convert(System.Windows.Media.LinearGradientBrush lb)
        {
            if(lb.GradientStops != null && lb.GradientStops.Count == 2)
            {
                var gradientStops = C1.Util.DX.Direct2D.GradientStopCollection.Create(RenderTarget, new GradientStop[]
                {
                    new GradientStop {Color = C1.Util.DX.ColorF.FromArgb(lb.GradientStops[0].Color.ToArgb()), Position = 0},
                    new GradientStop {Color = C1.Util.DX.ColorF.FromArgb(lb.GradientStops[1].Color.ToArgb()), Position = 1}
                });
                try
                {
                    var renderTarget = RenderTarget;
                    var props = new LinearGradientBrushProperties()
                    {
                        StartPoint = new Point2F((float)lb.StartPoint.X, (float)lb.StartPoint.Y),
                        EndPoint = new Point2F((float)lb.EndPoint.X, (float)lb.EndPoint.Y)
                    };
                    return renderTarget.CreateLinearGradientBrush(props, null, gradientStops);
                }
                finally
                {
                    if (gradientStops != null)
                        gradientStops.Dispose();
                }
            }
            return null;
        }

        #region overrides

        /// <summary>
        /// After a Dispose the first SwapChainPanel child of the canvas is the old panel, so it is
        /// removed before a new panel is created and added. Calling this again with the same canvas
        /// adds nothing twice.
        /// </summary>
        public override void SetCanvas(Canvas canvas)
        {
            if(_isPanelDisposed)
            {
                foreach (var p in canvas.Children)
                {
                    var panel = p as SwapChainPanel;
                    if(panel != null)
                    {
                        canvas.Children.Remove(panel);
                        break;
                    }
                }
                _isPanelDisposed = false;
            }

            if (_panel == null)
            {
                _panel = new SwapChainPanel();
                _panel.IsFrontBufferAvailableChanged += HandleIsFrontBufferAvailableChanged;
            }
            
            if (!canvas.Children.Contains(_panel))
                canvas.Children.Add(_panel);
            _canvas = canvas as RenderCanvas;
        }

        /// <summary>
        /// Fires on any change of the front buffer, but only the loss case acts: the canvas is
        /// marked dirty, resources are freed and a new arrange pass is requested so drawing
        /// restarts on fresh resources.
        /// </summary>
        private void HandleIsFrontBufferAvailableChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if(!(bool)e.NewValue && _canvas != null)
            {
                _canvas.Dirty = true;
                Dispose();
                _canvas.InvalidateArrange();
            }
        }

        public override void BeginDraw(bool redrawAll, System.Windows.Media.Brush brush, System.Windows.Size arrangeSize)
        {
            // A resize is any change between panel size and arrange size; a zero size is raised to
            // 1 so the swap chain never gets an empty buffer, for example a 0 by 0 arrange gives a
            // 1 by 1 panel.
            _isResize = _panel.Width != arrangeSize.Width || _panel.Height != arrangeSize.Height;
            if(_isResize)
            {
                _panel.Width = Math.Max(1, arrangeSize.Width);
                _panel.Height = Math.Max(1, arrangeSize.Height);
            }

            // After Dispose the panel is null, so SetCanvas must run before this method.
            if (_resourceManager == null)
            {
                _resourceManager = new ResourceManager(_panel);
            }
            else if (_isResize)
            {
                // Drops the dash style and detaches the device context's target before resizing,
                // so the old buffers are not referenced during ResizeContent; callers must set any
                // dash pattern again after a resize.
                SetStrokePattern(null);
                _resourceManager.D2dContext.SetTarget(null);
                _resourceManager.ResizeContent(Math.Max(1, arrangeSize.Width), Math.Max(1, arrangeSize.Height), false);
            }

            // Runs after the manager exists because the export path needs its Direct2D factory;
            // fractional sizes are truncated, so 300.7 becomes 300.
            CreateDeviceResources((int)arrangeSize.Width, (int)arrangeSize.Height);
            RenderTarget.BeginDraw();
            RenderTarget.SetAntialiasMode(AntialiasMode.PerPrimitive);
            // Only a WPF solid brush supplies the clear color; any other brush, or null, clears to
            // transparent.
            if (redrawAll)
            {
                var c = System.Windows.Media.Colors.Transparent;
                var solidBrush = brush as System.Windows.Media.SolidColorBrush;
                if (solidBrush != null)
                    c = solidBrush.Color;
                RenderTarget.Clear(C1.Util.DX.ColorF.FromArgb(c.A, c.R, c.G, c.B));
            }
            // Fill is reset to black at the start of every frame, while stroke, thickness and font
            // carry over from the previous frame.
            SetFill(System.Windows.Media.Colors.Black.ToArgb());
        }

        /// <summary>
        /// Ends the Direct2D batch and frees wrappers disposed during the frame. It then flushes
        /// the Direct3D context and waits, with a 5000 limit, before presenting the panel, so the
        /// presented buffer holds this frame.
        /// </summary>
        public override void EndDraw()
        {
            var result = RenderTarget.EndDraw(true);
            C1.Util.DX.DXUtil.FreeDisposedShadowPointers();
            _resourceManager.D3dContext.Flush();
            _resourceManager.Wait(5000);
            _panel.Present();
        }

        public override void Dispose()
        {
            // The canvas reference is kept when the front buffer is already gone, so the
            // front-buffer handler can still call InvalidateArrange after this Dispose.
            if (_panel != null && _panel.IsFrontBufferAvailable)
                _canvas = null;
            if (_resourceManager != null)
            {
                _resourceManager.Dispose();
                _resourceManager = null;
            }
            // The panel is only unhooked here, not taken off the canvas; the flag makes the next
            // SetCanvas remove it.
            if (_panel != null)
            {
                _panel.IsFrontBufferAvailableChanged -= HandleIsFrontBufferAvailableChanged;
                _panel = null;
                _isPanelDisposed = true;
            }

            DXUtil.Dispose<SolidColorBrush>(ref _stroke);
            DXUtil.Dispose<StrokeStyle>(ref _strokeStyle);
            DXUtil.Dispose<Brush>(ref _fill);
            DXUtil.Dispose<TextFormat>(ref _textFormat);

            DiscardDeviceResource();
        }
        #endregion

        #region IRenderEngine Members

        /// <summary>
        /// Fill is painted before the outline so the outline stays on top; the ellipse outline
        /// passes no stroke style, so it is always solid.
        /// </summary>
        public void DrawEllipse(double cx, double cy, double rx, double ry)
        {
            var ellipse = new Ellipse(new C1.Util.DX.Point2F((float)cx, (float)cy), (float)rx, (float)ry);
            if(_fill != null)
                RenderTarget.FillEllipse(ellipse, _fill);
            if(_stroke != null)
                RenderTarget.DrawEllipse(ellipse, _stroke, _strokeThickness, null);
        }

        public void DrawLine(double x1, double y1, double x2, double y2)
        {
            if (_stroke == null)
                return;
            RenderTarget.DrawLine(new C1.Util.DX.Point2F((float)x1, (float)y1), new C1.Util.DX.Point2F((float)x2, (float)y2), _stroke, _strokeThickness, _strokeStyle);
        }

        /// <summary>
        /// The geometry is built for this single call and released right after drawing.
        /// </summary>
        public void DrawLines(double[] xs, double[] ys)
        {
            if (_stroke == null)
                return;
            var path = GetPathGeometry(xs, ys, false);
            RenderTarget.DrawGeometry(path, _stroke, _strokeThickness, _strokeStyle);
            DXUtil.Dispose<PathGeometry>(ref path);
        }

        /// <summary>
        /// Unlike DrawRect and DrawEllipse, the outline is drawn before the fill here, so the fill
        /// paints over the inner half of the outline.
        /// </summary>
        public void DrawPolygon(double[] xs, double[] ys)
        {
            var path = GetPathGeometry(xs, ys, true);
            if (_stroke != null)
                RenderTarget.DrawGeometry(path, _stroke, _strokeThickness, _strokeStyle);
            if(_fill != null)
                RenderTarget.FillGeometry(path, _fill);
            DXUtil.Dispose<PathGeometry>(ref path);
        }

        /// <summary>
        /// Only WPF BitmapSource values are drawn: they are encoded to PNG in memory, rewound to
        /// the start and handed to DrawImageWithStream, which decodes and disposes the stream. Any
        /// other source type gives a null stream and nothing is drawn.
        /// </summary>
        public void DrawImage(object source, double x, double y, double w, double h)
        {
            if (source == null)
                return;
            System.IO.Stream stream = null;
            var bmp = source as System.Windows.Media.Imaging.BitmapSource;
            if(bmp != null)
            {
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bmp));
                stream = new MemoryStream();
                encoder.Save(stream);
                stream.Seek(0, System.IO.SeekOrigin.Begin);
            }
            DrawImageWithStream(stream, x, y, w, h);
        }

        /// <summary>
        /// A zero width or height draws nothing; negative sizes are not filtered.
        /// </summary>
        public void DrawRect(double x, double y, double w, double h)
        {
            var rect = new C1.Util.DX.RectF((float)x, (float)y, (float)w, (float)h);
            if (rect.Width == 0 || rect.Height == 0)
                return;
            if (_fill != null)
                RenderTarget.FillRectangle(rect, _fill);
            if(_stroke != null)
                RenderTarget.DrawRectangle(rect, _stroke, _strokeThickness, _strokeStyle);
        }

        /// <summary>
        /// Text is painted with the current fill brush inside a 1000 by 1000 layout box anchored at
        /// pos, so text longer than that box may wrap.
        /// </summary>
        public void DrawString(string s, C1.Chart._Point pos)
        {
            var layout = TextLayout.Create(_resourceManager.DwFactory, s, _textFormat, 1000, 1000);
            RenderTarget.DrawTextLayout(new C1.Util.DX.Point2F((float)pos.X, (float)pos.Y), layout, _fill);
            DXUtil.Dispose<TextLayout>(ref layout);
        }

        /// <summary>
        /// The layout box is the area size; Truncate clips drawing to that box, while other
        /// wrapping values draw unclipped and text can spill outside the area.
        /// </summary>
        public void DrawString(string s, C1.Chart._Rect area, C1.Chart.TextWrapping textWrapping = C1.Chart.TextWrapping.None)
        {
            var layout = TextLayout.Create(_resourceManager.DwFactory, s, _textFormat, (float)area.Width, (float)area.Height);
            if(textWrapping == C1.Chart.TextWrapping.Truncate)
            {
                RenderTarget.DrawTextLayout(new C1.Util.DX.Point2F((float)area.Left, (float)area.Top), layout, _fill, DrawTextOptions.Clip);
            }
            else
                RenderTarget.DrawTextLayout(new C1.Util.DX.Point2F((float)area.Left, (float)area.Top), layout, _fill);
            DXUtil.Dispose<TextLayout>(ref layout);
        }

        /// <summary>
        /// Treats pos as the bottom-left of the text: it is moved up by the measured height, so pos
        /// (50,100) with a 20-high string draws with its top at 80. The rotation by minus angle
        /// about center replaces the current transform, which is put back only when a rotation was
        /// applied.
        /// </summary>
        public void DrawStringRotated(string s, C1.Chart._Point pos, C1.Chart._Point center, double angle)
        {
            var original = RenderTarget.Transform;
            var textSize = MeasureString(s);
            if (angle != 0d)
            {
                var t = C1.Util.DX.Matrix3x2.Rotation((float)-angle, new C1.Util.DX.Point2F((float)center.X, (float)center.Y));
                RenderTarget.SetTransform(ref t);
            }
            var layout = TextLayout.Create(_resourceManager.DwFactory, s, _textFormat, 1000, 1000);
            if (_fill != null)
            {
                RenderTarget.DrawTextLayout(new C1.Util.DX.Point2F((float)pos.X, (float)(pos.Y - textSize.Height)), layout, _fill);
            }
            if (angle != 0d)
                RenderTarget.SetTransform(ref original);
            DXUtil.Dispose<TextLayout>(ref layout);
        }

        /// <summary>
        /// Lays the text out in a fixed 1000 by 1000 box with the current text format and returns
        /// the measured width and height.
        /// </summary>
        public C1.Chart._Size MeasureString(string s)
        {
            var layout = TextLayout.Create(_resourceManager.DwFactory, s, _textFormat, 1000, 1000);
            TextMetrics metrics;
            layout.GetMetrics(out metrics);
            var size = new C1.Chart._Size(metrics.Width, metrics.Height);
            DXUtil.Dispose<TextLayout>(ref layout);
            return size;
        }

        /// <summary>
        /// Measures with the caller's box as the layout limit, so width and height reflect wrapping
        /// within that box.
        /// </summary>
        public C1.Chart._Size MeasureString(string s, C1.Chart._Size layoutSize)
        {
            var layout = TextLayout.Create(_resourceManager.DwFactory, s, _textFormat, (float)layoutSize.Width, (float)layoutSize.Height);
            TextMetrics metrics;
            layout.GetMetrics(out metrics);
            var size = new C1.Chart._Size(metrics.Width, metrics.Height);
            DXUtil.Dispose<TextLayout>(ref layout);
            return size;
        }
        
        /// <summary>
        /// Remembers whether a clip is currently pushed, so a null call pops only when one was
        /// pushed and repeated nulls do nothing.
        /// </summary>
        private C1.Chart._Rect? clipRect;
        public void SetClipRect(C1.Chart._Rect? clipRect)
        {
            if (clipRect != null)
            {
                this.clipRect = clipRect;
                var rc = clipRect.Value;
                // Aliased mode keeps the clip edges on whole pixels.
                RenderTarget.PushAxisAlignedClip(new C1.Util.DX.RectF((float)rc.Left, (float)rc.Top, (float)rc.Width, (float)rc.Height), AntialiasMode.Aliased);
            }
            else
            {
                if(this.clipRect != null)
                {
                    RenderTarget.PopAxisAlignedClip();
                    this.clipRect = null;
                }
            }
        }

        /// <summary>
        /// The previous fill is freed first, so null or an unsupported type leaves no fill. An int
        /// is read as ARGB, and a WPF solid brush has its alpha scaled by Opacity; for example
        /// alpha 200 at opacity 0.5 gives 100.
        /// </summary>
        public void SetFill(object brush)
        {
            DXUtil.Dispose<Brush>(ref _fill);
            if (brush is int)
            {
                _fill = SolidColorBrush.Create(RenderTarget, C1.Util.DX.ColorF.FromArgb((int)brush));
            }
            else if (brush is System.Windows.Media.SolidColorBrush)
            {
                var solidBrush = brush as System.Windows.Media.SolidColorBrush;
                var c = solidBrush.Color;
                var opacity = solidBrush.Opacity;
                _fill = SolidColorBrush.Create(RenderTarget, C1.Util.DX.ColorF.FromArgb((int)(c.A * opacity), (int)c.R, (int)c.G, (int)c.B));
            }
            else if(brush is System.Windows.Media.LinearGradientBrush)
            {
                _fill = Convert((System.Windows.Media.LinearGradientBrush)brush);
            }
        }

        /// <summary>
        /// Only XamlFont is handled. An empty family or a zero size keeps the previous value, while
        /// stretch, style and weight are always taken. The format is rebuilt with the current UI
        /// culture and needs the resource manager's DirectWrite factory.
        /// </summary>
        public void SetFont(object font)
        {
            var xamlFont = font as XamlFont;
            if (xamlFont != null)
            {
                if (xamlFont.FontFamily != null && !String.IsNullOrEmpty(xamlFont.FontFamily.Source))
                    _fontName = xamlFont.FontFamily.Source;
                if (xamlFont.FontSize != 0)
                    _fontSize = (float)xamlFont.FontSize;
                _fontStretch = xamlFont.DXFontStretch;
                _fontStyle = xamlFont.DXFontStyle;
                _fontWeight = xamlFont.DXFontWeight;
                var ci = CultureInfo.CurrentUICulture;

                DXUtil.Dispose<TextFormat>(ref _textFormat);
                _textFormat = TextFormat.Create(_resourceManager.DwFactory, _fontName, null, _fontWeight, _fontStyle, _fontStretch, _fontSize, ci.Name);
            }
        }

        /// <summary>
        /// Returns a new value rather than changing the input. A solid brush gets a copy whose
        /// Opacity is set, not multiplied, and an int has its alpha scaled, so alpha 255 at opacity
        /// 0.4 becomes 102. Other types come back unchanged.
        /// </summary>
        public object SetOpacity(object brush, double opacity)
        {
            var lb = brush as System.Windows.Media.SolidColorBrush;
            if (lb != null)
            {
                brush = new System.Windows.Media.SolidColorBrush { Color = lb.Color, Opacity = opacity };
            }
            else if (brush is int)
            {
                var c = ((int)brush).FromArgb();
                c.A = (byte)(c.A * opacity);
                brush = c.ToArgb();
            }
            return brush;
        }

        /// <summary>
        /// Only ARGB ints and WPF solid brushes make a stroke; gradients and other values leave the
        /// stroke null after the old one is freed.
        /// </summary>
        public void SetStroke(object brush)
        {
            DXUtil.Dispose<SolidColorBrush>(ref _stroke);
            if (brush is int)
            {
                var c = ((int)brush).FromArgb();
                _stroke = SolidColorBrush.Create(RenderTarget, C1.Util.DX.ColorF.FromArgb(c.A, c.R, c.G, c.B));
            }
            else if (brush is System.Windows.Media.SolidColorBrush)
            {
                var solidBrush = brush as System.Windows.Media.SolidColorBrush;
                var c = solidBrush.Color;
                var opacity = solidBrush.Opacity;
                _stroke = SolidColorBrush.Create(RenderTarget, C1.Util.DX.ColorF.FromArgb((int)(c.A * opacity), (int)c.R, (int)c.G, (int)c.B));
            }
        }

        /// <summary>
        /// Copies the pattern into a custom dash array, where Direct2D reads the lengths in
        /// multiples of the stroke thickness; null leaves lines solid.
        /// </summary>
        public void SetStrokePattern(double[] pattern)
        {
            DXUtil.Dispose<StrokeStyle>(ref _strokeStyle);
            if (pattern != null)
            {
                var count = pattern.Length;
                var dashes = new float[count];
                for (int i = 0; i < count; i++)
                    dashes[i] = (float)pattern[i];
                var props = new C1.Util.DX.Direct2D.StrokeStyleProperties { DashStyle = C1.Util.DX.Direct2D.DashStyle.Custom };
                _strokeStyle = StrokeStyle.Create(_resourceManager.D2dFactory, ref props, dashes);
            }
        }

        /// <summary>
        /// Used by the next draw call; no brush or style has to be rebuilt.
        /// </summary>
        public void SetStrokeThickness(double thickness)
        {
            _strokeThickness = (float)thickness;
        }

        /// <summary>
        /// Builds a closed wedge from the center to the arc start, along a clockwise arc to the arc
        /// end and back to the center. Angles are in radians, so center (0,0), radius 10, angle 0
        /// and sweep pi/2 start at (10,0) and end at (0,10), clockwise on the y-down canvas.
        /// </summary>
        public void DrawPieSegment(double cx, double cy, double radius, double angle, double sweep)
        {
            if (radius <= 0d)
                return;

            var rx = radius;
            var ry = radius;
            var c = new C1.Util.DX.Point2F((float)cx, (float)cy);
            // A full-circle sweep would put the arc's start and end on the same point and leave a
            // degenerate arc, so it is shortened by 0.001.
            var isCircle = sweep == Math.PI * 2;
            if (isCircle)
                sweep = (Math.PI * 2) - 0.001;
            var startAngle = angle;
            var endAngle = angle + sweep;

            // Calculate points
            var cos1 = Math.Cos(startAngle);
            var sin1 = Math.Sin(startAngle);
            var cos2 = Math.Cos(endAngle);
            var sin2 = Math.Sin(endAngle);

            var start = new C1.Util.DX.Point2F((float)(c.X + rx * cos1), (float)(c.Y + ry * sin1));
            var end = new C1.Util.DX.Point2F((float)(c.X + rx * cos2), (float)(c.Y + ry * sin2));

            // Convert into path
            var pth = PathGeometry.Create(_resourceManager.D2dFactory);
            var sink = pth.Open();
            sink.BeginFigure(c, FigureBegin.Filled);
            sink.AddLine(start);

            var arc = new C1.Util.DX.Direct2D.ArcSegment();
            arc.Size = new C1.Util.DX.Size2F((float)rx, (float)ry);
            // Direct2D needs the large-arc flag to choose between the two arcs that join the same
            // points; a sweep of exactly pi counts as small.
            arc.ArcSize = sweep > Math.PI ? C1.Util.DX.Direct2D.ArcSize.Large : C1.Util.DX.Direct2D.ArcSize.Small;
            arc.Point = end;
            arc.SweepDirection = C1.Util.DX.Direct2D.SweepDirection.Clockwise;
            sink.AddArc(arc);
            sink.AddLine(c);
            sink.EndFigure(FigureEnd.Closed);
            sink.Close();
            DXUtil.Dispose<GeometrySinkNative>(ref sink);

            // draw it
            if (_stroke != null)
                RenderTarget.DrawGeometry(pth, _stroke, _strokeThickness, _strokeStyle);
            if (_fill != null)
                RenderTarget.FillGeometry(pth, _fill);
            DXUtil.Dispose<PathGeometry>(ref pth);
        }

        /// <summary>
        /// Traces the ring segment as one figure: inner start to outer start, a clockwise outer
        /// arc, a line in at the end angle, and a counterclockwise inner arc back. With radius 10,
        /// inner radius 5, angle 0 and sweep pi/2 around (0,0), the corners are (5,0), (10,0),
        /// (0,10) and (0,5).
        /// </summary>
        public void DrawDonutSegment(double cx, double cy, double radius, double innerRadius, double angle, double sweep)
        {
            if (radius <= 0d)
                return;
            // A negative inner radius is clamped to 0, which shrinks the inner arc to the center
            // and gives a pie-shaped segment.
            if (innerRadius < 0d)
                innerRadius = 0d;


            var c = new Point(cx, cy);

            // initialize
            var rx = radius;        // ex-radius
            var ry = radius;        // ye-radius
            var irx = innerRadius;        // ex-radius
            var iry = innerRadius;        // ye-radius
            var isCircle = sweep == Math.PI * 2;
            if (isCircle)
                sweep = (Math.PI * 2) - 0.001;
            var startAngle = angle;
            var endAngle = angle + sweep;

            var cos1 = Math.Cos(startAngle);
            var sin1 = Math.Sin(startAngle);
            var cos2 = Math.Cos(endAngle);
            var sin2 = Math.Sin(endAngle);

            var outStart = new C1.Util.DX.Point2F((float)(c.X + rx * cos1), (float)(c.Y + ry * sin1));
            var outEnd = new C1.Util.DX.Point2F((float)(c.X + rx * cos2), (float)(c.Y + ry * sin2));

            // The inner points use the opposite angles from the outer ones, because the inner arc
            // is walked backwards from the end angle to the start angle.
            var inStart = new C1.Util.DX.Point2F((float)(c.X + irx * cos2), (float)(c.Y + iry * sin2));
            var inEnd = new C1.Util.DX.Point2F((float)(c.X + irx * cos1), (float)(c.Y + iry * sin1));

            var path = PathGeometry.Create(_resourceManager.D2dFactory);
            var sink = path.Open();
            // With alternate filling, only the area between the two arcs is painted.
            sink.SetFillMode(FillMode.Alternate);
            sink.BeginFigure(inEnd, FigureBegin.Filled);
            sink.AddLine(outStart);
            sink.AddArc(new ArcSegment { Point = outEnd, Size = new C1.Util.DX.Size2F((float)rx, (float)ry), SweepDirection = SweepDirection.Clockwise,
                ArcSize = sweep > Math.PI ? ArcSize.Large : ArcSize.Small});
            sink.AddLine(inStart);
            sink.AddArc(new ArcSegment
            {
                Point = inEnd,
                Size = new C1.Util.DX.Size2F((float)irx, (float)iry),
                SweepDirection = SweepDirection.CounterClockwise,
                ArcSize = sweep > Math.PI ? ArcSize.Large : ArcSize.Small
            });
            sink.EndFigure(FigureEnd.Closed);
            sink.Close();
            DXUtil.Dispose<GeometrySinkNative>(ref sink);

            if (_stroke != null)
                RenderTarget.DrawGeometry(path, _stroke, _strokeThickness, _strokeStyle);
            if (_fill != null)
                RenderTarget.FillGeometry(path, _fill);
            DXUtil.Dispose<PathGeometry>(ref path);
        }
        #endregion

        /// <summary>
        /// Draws the resource manager's bitmap onto the current target, which in export mode is the
        /// WIC target wrapping the export bitmap. It then encodes that bitmap as one w by h frame
        /// into the caller's stream in the chosen format, so BeginDraw must have run in export mode
        /// first.
        /// </summary>
        public void SaveImage(Stream stream, ImageFormat fmt, int w, int h)
        {
            RenderTarget.DrawBitmap(_resourceManager.Bitmap, 1, BitmapInterpolationMode.Linear);

            var encoderGuid = GetEncoderGuid(fmt);
            var encoder = C1.Util.DX.WIC.BitmapEncoder.Create(_wicFactory, encoderGuid);
            encoder.Initialize(stream);

            var frameEncode = C1.Util.DX.WIC.BitmapFrameEncode.Create(encoder);
            frameEncode.Initialize();

            frameEncode.SetSize(w, h);
            frameEncode.WriteSource(_wicBitmap);
            // The frame is committed before the encoder so the frame data is written before the
            // container is finished.
            frameEncode.Commit();
            encoder.Commit();
        }
    }
}
