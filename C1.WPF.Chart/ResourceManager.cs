/*
 * Owns the Direct2D, DirectWrite and Direct3D 11 objects behind hardware chart drawing, and hands
 * a shared texture to a SwapChainPanel for display. The constructor creates the Direct2D factory.
 * When that factory reports support, it also sets up the DPI and the bitmap settings that
 * ResizeContent later relies on. ResizeContent runs at each size change: it rebuilds the texture,
 * its DXGI surface, the Direct2D context and the target bitmap, then points the panel at the new
 * texture. Callers draw through D2dContext and can block on Wait until the GPU query signals.
 * Dispose frees the factories, the device objects and the panel.
 */
using System;
using System.Windows.Controls;
using C1.Util.DX;
using C1.Util.DX.Direct2D;
using C1.Util.DX.Direct3D11;
using C1.Util.DX.DirectWrite;
using C1.Util.DX.DXGI;
using Format = C1.Util.DX.DXGI.Format;

namespace C1.WPF.Chart
{
    internal partial class ResourceManager: IDisposable
    {
        public ResourceManager(SwapChainPanel panel)
        {
            if (!_deviceResourcesCreated)
            {
                _panel = panel;
                // The factory is multithreaded, matching the multithreaded options given to the
                // device context in ResizeContent.
                _d2dFactory = C1.Util.DX.Direct2D.Factory1.Create(C1.Util.DX.Direct2D.FactoryType.MultiThreaded);
                if (_d2dFactory.IsSupported)
                {
                    CreateDeviceIndependentResources();
                }
                CreateDeviceResources();
            }
        }

        private float _dpi = 96.0f;

        private void CreateDeviceIndependentResources()
        {
            float dpix, dpiy;
            _d2dFactory.GetDesktopDpi(out dpix, out dpiy);
            // Averages the horizontal and vertical desktop DPI, so 96 and 144 give 120; this value
            // scales texture pixels and bitmap DPI.
            _dpi = (dpix + dpiy)/2.0f;

            _dwFactory = C1.Util.DX.DirectWrite.Factory.Create(C1.Util.DX.DirectWrite.FactoryType.Shared);

            var pf = new C1.Util.DX.Direct2D.PixelFormat(Format.B8G8R8A8_Unorm, C1.Util.DX.Direct2D.AlphaMode.Premultiplied);
            // Target marks the bitmap as a drawing destination and CannotDraw keeps it from being
            // used as a source; the premultiplied BGRA format matches the texture created in
            // ResizeContent.
            _bmpPropsOutput = new BitmapProperties1(pf, _dpi, _dpi, BitmapOptions.Target | BitmapOptions.CannotDraw);
        }

        private void DiscardDeviceIndependentResource()
        {
            // Discard device-independent resources 
            // The C# bridge use GC or finalizer automaticlly clear all Com object of current process not need to unregister them here.
            DXUtil.Dispose(ref _dwFactory);
            DXUtil.Dispose(ref _d2dFactory);
            _bmpPropsOutput = null;
        }

        private void DiscardDeviceResources()
        {
            // The flag guards the release, so a second call does nothing; it is cleared once every
            // object has been disposed.
            if (_deviceResourcesCreated)
            {
                //The C# bridge use GC or finalizer automaticlly clear all Com object of current process not need to unregister them here.
                DXUtil.Dispose(ref _d2dDevice);
                DXUtil.Dispose(ref _d2dContext);
                DXUtil.Dispose(ref _surface);
                DXUtil.Dispose(ref _texture);
                DXUtil.Dispose(ref _query);
                DXUtil.Dispose(ref _dxgiFactory);
                DXUtil.Dispose(ref _d3dDevice);
                DXUtil.Dispose(ref _d3dContext);
                DXUtil.Dispose(ref _bitmap);
                _deviceResourcesCreated = false;
            }
        }

        public void ResizeContent(double renderWidth, double renderHeight, bool initial)
        {
            // The old size-dependent objects are released first, so that the new texture, surface,
            // context and bitmap replace them.
            DXUtil.Dispose(ref _d2dContext);
            DXUtil.Dispose(ref _surface);
            DXUtil.Dispose(ref _texture);
            DXUtil.Dispose(ref _bitmap);

            // Size converts device-independent units to pixels, so 400 by 300 at DPI 144 gives 600
            // by 450; the Shared flag lets the panel open this same texture through its shared
            // handle.
            var texDesc = new Texture2DDescription
            {
                BindFlags = BindFlags.ShaderResource | BindFlags.RenderTarget,
                Format = Format.B8G8R8A8_Unorm,
                Width = (int)(renderWidth * this.DPI / 96.0),
                Height = (int)(renderHeight * this.DPI / 96.0),
                MipLevels = 1,
                SampleDesc = new SampleDescription(1, 0),
                Usage = ResourceUsage.Default,
                MiscFlags = ResourceMiscFlags.Shared, //Allow other process use this resource
                CpuAccessFlags = CpuAccessFlags.None,
                ArraySize = 1
            };

            _texture = Texture2D.Create(_d3dDevice, ref texDesc);

            // Get the surface from the texture
            _surface = _texture.QueryInterface<C1.Util.DX.DXGI.Surface>();
            
            var creationProps = new CreationProperties
            {
                DebugLevel = DebugLevel.None,
                Options = DeviceContextOptions.EnableMultithreadedOptimizations,
                ThreadingMode = ThreadingMode.MultiThreaded
            };

            _d2dContext = C1.Util.DX.Direct2D.DeviceContext.Create(_surface, creationProps);
            // The context DPI equals the scale used for the texture, so drawing in
            // device-independent units fills the pixel surface exactly.
            _d2dContext.SetDpi(DPI, DPI);


            // The C# bridge use GC or finalizer automaticlly clear all Com object of current process not need to unregister them here.
            DXUtil.Dispose(ref _d2dFactory);
            // The factory is replaced by the one that owns the new context, so resources made from
            // D2dFactory stay compatible with D2dContext.
            var factory = _d2dContext.GetFactory();
            _d2dFactory = factory.QueryInterface<C1.Util.DX.Direct2D.Factory1>();
            DXUtil.Dispose(ref factory);

            //// This bitmap object is used as the target bitmap for D2D. 
            _bitmap = _d2dContext.CreateBitmap1FromDxgiSurface(_surface, _bmpPropsOutput);

            // Set up the SwapChain To Image SorceD3DImage
            _panel.SetRenderTarget(_texture);

            // Marks the device resources as present, so DiscardDeviceResources will release them.
            _deviceResourcesCreated = true;
        }

        public void Dispose()
        {
            // The factories go first, then the device objects, then the panel with its Direct3D 9
            // device.
            DiscardDeviceIndependentResource();
            DiscardDeviceResources();
            _panel.Dispose();
        }

        private C1.Util.DX.Direct2D.Factory1 _d2dFactory;
        private C1.Util.DX.DirectWrite.Factory _dwFactory;
        private C1.Util.DX.DXGI.Factory2 _dxgiFactory;

        private BitmapProperties1 _bmpPropsOutput;

        private Bitmap1 _bitmap;
        private Texture2D _texture;
        private C1.Util.DX.DXGI.Surface _surface;
        private Query _query;
        private C1.Util.DX.Direct2D.Device _d2dDevice;
        private C1.Util.DX.Direct2D.DeviceContext _d2dContext;
        private C1.Util.DX.Direct3D11.Device _d3dDevice;
        private C1.Util.DX.Direct3D11.DeviceContext _d3dContext;
        private bool _deviceResourcesCreated;

        private SwapChainPanel _panel;


        public C1.Util.DX.Direct2D.DeviceContext D2dContext
        {
            get { return _d2dContext; }
        }

        public C1.Util.DX.Direct2D.Factory1 D2dFactory
        {
            get { return _d2dFactory; }
        }

        public C1.Util.DX.DirectWrite.Factory DwFactory
        {
            get { return _dwFactory; }
        }

        public C1.Util.DX.Direct3D11.Device D3dDevice
        {
            get { return _d3dDevice; }
        }

        public C1.Util.DX.Direct3D11.DeviceContext D3dContext
        {
            get { return _d3dContext; }
        }

        public void Wait(int timeOut = 5000)
        {
            // Ends the query on the immediate context; the loop then spins without sleeping until
            // results arrive or timeOut milliseconds pass, and returns silently in either case.
            D3dDevice.ImmediateContext.End(_query);

            var sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            while (!D3dDevice.ImmediateContext.IsDataAvailable(_query))
            {
                if (sw.ElapsedMilliseconds > timeOut)
                    return;
            }
        }

        /// <summary>
        /// Stays at 96 unless the factory reported support and the desktop DPI was read.
        /// </summary>
        public float DPI
        {
            get { return _dpi; }
        }

        public Bitmap1 Bitmap
        {
            get { return _bitmap; }
        }

    }
}
