using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using C1.Util.DX.Direct3D9;
using System.Windows.Interop;
using C1.Util.DX;
using C1.Util.DX.Direct3D11;
using C1.Util.DX.DXGI;
using System.Runtime.InteropServices;
using System.Reflection;

namespace C1.WPF.Chart
{
    /// <summary>
    /// An SwapChainPanel to display a D3D11 SwapChain (Can be DXGI_SWAP_EFFECT_FLIP_DISCARD SwapChain)
    /// </summary>
    internal class SwapChainPanel : Image
    {
        /// <summary> _d3d9Ex indicator of the reference count (the number of clients currently attached). </summary>
        private int _activeClients; 

        /// <summary> _d3d9Device: The D3D9 device used with a formatted texture (not a swap chain) </summary>
        private DeviceEx _d3d9Device;
        /// <summary> _renderTarget: We must construct a d3d9 render target texture to render. </summary>
        private Texture _renderTarget;
        /// <summary> _d3dImageSource: The System.Windows.Interop.D3DImage class lets you display Direct3D surfaces in Windows applications.</summary>
        private D3DImage _d3dImageSource;
        /// <summary>
        /// _currentPointer: The Direct3D device that produces the outputs. and Pointer  of the surface to set as the back buffer to use for presentation.
        /// </summary>
        private IntPtr _currentPointer;
        /// <summary>
        /// Found by reflection so the type still loads where this overload is absent; any lookup
        /// failure leaves it null, and the two-argument call is used instead.
        /// </summary>
        private static MethodInfo miSetBackBuffer;
        static SwapChainPanel()
        {
            try
            {
                miSetBackBuffer = typeof(D3DImage).GetMethod("SetBackBuffer", new Type[]
                                                                                {
                                                                                    typeof(D3DResourceType), typeof(IntPtr), typeof(bool)
                                                                                }
                                    );
            }
            catch
            {
            }
        }


        /// <summary>
        /// Constructor of <see cref="SwapChainPanel"/> class.
        /// </summary>
        public SwapChainPanel()
        {
            // We need to some propeties for this image.
            Canvas.SetLeft(this, 0);
            Canvas.SetTop(this, 0);
            // With the canvas position set above, left/top alignment anchors the image at the
            // origin.
            HorizontalAlignment = HorizontalAlignment.Left;
            VerticalAlignment = VerticalAlignment.Top;

            // Create our D3DImage and set its source if we'll need to
            _d3dImageSource = new D3DImage();

            // The front-buffer event is forwarded only without the fallback overload; with the
            // overload, IsFrontBufferAvailable always reports false.
            if (miSetBackBuffer == null)
                _d3dImageSource.IsFrontBufferAvailableChanged += HanleIsFrontBufferAvailableChanged;

            Source = _d3dImageSource;

            // initialize the D3DImage and D3DDevice
            Init();
        }

        private void HanleIsFrontBufferAvailableChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsFrontBufferAvailableChanged != null)
                IsFrontBufferAvailableChanged(sender, e);
        }

        /// <summary> Occurs when the availability of the front buffer changes. </summary>
        public event DependencyPropertyChangedEventHandler IsFrontBufferAvailableChanged;

        /// <summary>
        /// Release all resource used by this object.
        /// </summary>
        /// <remarks>
        /// Sets the reference count to zero and releases the Direct3D resources.
        /// </remarks>
        public void Dispose()
        {
            // After this call _d3dImageSource is null and lock on null throws, so the panel must
            // not be used again.
            lock (_d3dImageSource)
            {
                // Set the reference count to zero
                _activeClients = 0;
                // Releases everything - resources won't be reclaimed if left to the final release
                DXUtil.Dispose(ref _d3d9Device);
                DXUtil.Dispose(ref _renderTarget);
                if (_d3dImageSource != null)
                {
                    // without this there was a rare issue where resizing would freeze as the IsFrontBufferAvailable would stay false.
                    if (miSetBackBuffer == null)
                        _d3dImageSource.IsFrontBufferAvailableChanged -= HanleIsFrontBufferAvailableChanged;
                }
                _d3dImageSource = null;
            }
        }

        /// <summary>
        /// Set a new D3D11 texture as render target (working only for none XP platform).
        /// </summary>
        /// <param name="renderTarget"></param>
        public void SetRenderTarget(C1.Util.DX.Direct3D11.Texture2D renderTarget)
        {
            // A null target is ignored and the current one is kept.
            if (renderTarget == null)
                return;
            // The old texture is released and the back buffer detached before the new one is
            // attached, so D3DImage never points at a freed surface.
            if (_renderTarget != null)
            {
                DXUtil.Dispose(ref _renderTarget);
                SetBackBuffer(IntPtr.Zero);
            }
            // Formats other than the three mapped ones become Unknown.
            var format = TranslateFormat(renderTarget);
            // The Direct3D11 texture needs the Shared flag for this handle. Passing the handle to
            // Create opens the same memory as a Direct3D9 texture instead of allocating new
            // memory.
            var handle = GetSharedHandle(renderTarget);

            // 1. Create a dx9 texture in default mem&pool&share handle
            _renderTarget = C1.Util.DX.Direct3D9.Texture.Create(_d3d9Device, renderTarget.Description.Width, renderTarget.Description.Height, 1, 
                                                                    Usage.RenderTarget, format, Pool.Default, ref handle);

            // 2. Get dx9 surface from dx9 texture level 0
            using (var surface = _renderTarget.GetSurfaceLevel(0))
            {
                // Only level 0 is used, matching the single mip level of the source texture.
                _currentPointer = surface.NativePointer;
                SetBackBuffer(_currentPointer);
            }
        }

        /// <summary>
        /// Call Present to update the SwapChainPanel.
        /// </summary>
        public void Present()
        {
            if (_renderTarget != null)
            {
                // Re-measures when the desired size no longer matches the set Width and Height.
                if ((DesiredSize.Width != Width || DesiredSize.Height != Height))
                    Measure(new Size(Width, Height));
                _d3dImageSource.Lock();
                // The whole surface is marked dirty each time so WPF redraws the full image; Lock
                // and Unlock bracket the update as D3DImage requires.
                _d3dImageSource.AddDirtyRect(new Int32Rect(0, 0, (int)_d3dImageSource.Width, (int)_d3dImageSource.Height));
                _d3dImageSource.Unlock();
            }
        }

        /// <summary>
        /// A value that indicates whether the back buffer is available.
        /// </summary>
        public bool IsFrontBufferAvailable
        {
            // False whenever the panel is disposed or the fallback overload is in use.
            get { return _d3dImageSource != null && miSetBackBuffer == null
                                                ? _d3dImageSource.IsFrontBufferAvailable
                                                : false; }
        }

        [DllImport("user32.dll", SetLastError = false)]
        private static extern IntPtr GetDesktopWindow();

        /// <summary>
        /// The DXGI resource interface is released as soon as the handle has been read.
        /// </summary>
        private nint GetSharedHandle(Texture2D texture)
        {
            C1.Util.DX.DXGI.Resource resource = texture.QueryInterface<C1.Util.DX.DXGI.Resource>();
            IntPtr handle = resource.GetSharedHandle();
            DXUtil.Dispose(ref resource);
            return handle;
        }

        /// <summary>
        /// Pairs each DXGI format with the Direct3D9 format of the same memory layout; any other
        /// format gives Unknown.
        /// </summary>
        private C1.Util.DX.Direct3D9.Format TranslateFormat(Texture2D texture)
        {

            switch (texture.Description.Format)
            {
                case C1.Util.DX.DXGI.Format.R10G10B10A2_Unorm:
                    return C1.Util.DX.Direct3D9.Format.A2B10G10R10;
                case C1.Util.DX.DXGI.Format.R16G16B16A16_Float:
                    return C1.Util.DX.Direct3D9.Format.A16B16G16R16F;
                case C1.Util.DX.DXGI.Format.B8G8R8A8_Unorm:
                    return C1.Util.DX.Direct3D9.Format.A8R8G8B8;
                default:
                    return C1.Util.DX.Direct3D9.Format.Unknown;
            }
        }

        /// <summary>
        /// D3DImage must be locked while its back buffer changes.
        /// </summary>
        private void SetBackBuffer(IntPtr pointer)
        {
            _d3dImageSource.Lock();
            SetBackBuffer(_d3dImageSource, D3DResourceType.IDirect3DSurface9, pointer);
            _d3dImageSource.Unlock();
        }
        
        /// <summary>
        /// _activeClients allows only one device per panel; a second call returns early.
        /// </summary>
        private void Init()
        {
            lock (_d3dImageSource)
            {
                if (_activeClients != 0)
                {
                    return;
                }
                _activeClients++;

                // 1.Create IDirect3D9Ex object

                var d3dEx = Direct3DEx.Create();

                // 2.Create IDirect3DDevice9 object

                var pp = new PresentParameters
                {
                    Windowed = true,
                    SwapEffect = C1.Util.DX.Direct3D9.SwapEffect.Discard,
                    DeviceWindowHandle = GetDesktopWindow(),
                    PresentationInterval = PresentInterval.Default
                };

                // The desktop window serves as the device window; output goes to the shared
                // texture, not to a window.
                DXUtil.Dispose(ref _d3d9Device);
                // FpuPreserve stops Direct3D from changing FPU precision for the process.
                // Multithreaded makes the device take its own lock on each call.
                _d3d9Device = DeviceEx.Create(d3dEx, 0, C1.Util.DX.Direct3D9.DeviceType.Hardware, IntPtr.Zero,
                                CreateFlags.HardwareVertexProcessing | CreateFlags.Multithreaded | CreateFlags.FpuPreserve, ref pp);
                
                // Only the device is kept; the Direct3DEx reference is released here.
                DXUtil.Dispose(ref d3dEx);
            }
        }

        private static void SetBackBuffer(D3DImage img, D3DResourceType resType, IntPtr backBuffer)
        {
            // true enables software fallback, so the back buffer stays usable when hardware
            // rendering is not available.
            if (miSetBackBuffer != null)
                miSetBackBuffer.Invoke(img, new Object[]
                                            {
                                                resType, backBuffer, true
                                            }
                    );
            else
                img.SetBackBuffer(resType, backBuffer);
        }


    }
}
