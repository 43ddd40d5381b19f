// Stand-in for the C1.WPF.Chart Direct2DRenderEngine (C1.WPF.Chart/Direct2DRenderEngine.cs, left out of the build: it
// needs ComponentOne's DirectX wrapper C1.Util.DX). Its callers (RenderCanvas for RenderMode.Direct2D,
// FlexChart.SaveImage for bitmap formats, AnnotationLayer) get a plain stand-in: it draws with WPF shapes like
// CanvasRenderEngine and, for export, renders that canvas into a PNG or BMP.
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using C1.Chart;

namespace C1.WPF.Chart
{
    internal class Direct2DRenderEngine : CanvasRenderEngine
    {
        private readonly bool _export;
        private Canvas _canvas;

        public Direct2DRenderEngine(bool export = false)
        {
            _export = export;
        }

        internal bool IsExport
        {
            get { return _export; }
        }

        public override void SetCanvas(Canvas cnv)
        {
            base.SetCanvas(cnv);
            _canvas = cnv;
        }

        public override void BeginDraw(bool redrawAll, Brush brush, Size arrangeSize)
        {
            if (_export && _canvas != null)
                _canvas.Background = brush;
        }

        public void SaveImage(Stream stream, ImageFormat fmt, int w, int h)
        {
            _canvas.Measure(new Size(w, h));
            _canvas.Arrange(new Rect(0, 0, w, h));
            _canvas.UpdateLayout();
            var bitmap = new RenderTargetBitmap(w, h, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(_canvas);
            BitmapEncoder encoder = fmt == ImageFormat.Bmp ? new BmpBitmapEncoder() : new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            encoder.Save(stream);
        }
    }
}
