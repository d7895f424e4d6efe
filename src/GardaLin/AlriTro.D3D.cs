using System;
using System.Runtime.InteropServices;

namespace GardaLin
{
    public partial class AlriTro
    {
        private const uint D3D_SDK_VERSION = 32;
        private const int D3DDEVTYPE_HAL = 1;
        // D3DCREATE_HARDWARE_VERTEXPROCESSING | D3DCREATE_MULTITHREADED | D3DCREATE_FPU_PRESERVE
        private const uint DeviceCreateFlags = 0x40 | 0x4 | 0x2;
        private const int D3DPOOL_DEFAULT = 0;
        private const int D3DPOOL_SYSTEMMEM = 2;
        private const int D3DTEXF_LINEAR = 2;
        private const uint WS_OVERLAPPEDWINDOW = 0x00CF0000;

        // A COM method: the pointer in the object's vtable at the given slot.
        private static unsafe void* Method(void* comObject, int slot)
        {
            return (*(void***)comObject)[slot];
        }

        private static unsafe void Release(void* comObject)
        {
            ((delegate* unmanaged[Stdcall]<void*, uint>)Method(comObject, 2))(comObject);
        }

        // IDirect3DSurface9::GetDesc into a 32-byte D3DSURFACE_DESC: Format at 0, Width at 24,
        // Height at 28.
        private static unsafe int GetDesc(IDirect3DSurface9* surface, byte* desc)
        {
            return ((delegate* unmanaged[Stdcall]<IDirect3DSurface9*, byte*, int>)Method(surface, 12))(surface, desc);
        }

        /// <summary>
        /// Creates the Direct3D9Ex object and a device on a hidden window, which is made once and
        /// kept. Returns the HRESULT of the step that failed, or of CreateDeviceEx.
        /// </summary>
        protected unsafe int InitD3D9()
        {
            IDirect3D9Ex* d3d = null;
            int hr = Module1.Direct3DCreate9Ex(D3D_SDK_VERSION, &d3d);
            if (hr < 0)
            {
                return hr;
            }
            m_pD3D9 = d3d;

            if (m_hwnd == null)
            {
                fixed (char* className = "GardaLinD3D9")
                {
                    HINSTANCE__* instance = Module1.GetModuleHandleW(null);
                    // WNDCLASSEXW: cbSize, style (CS_HREDRAW | CS_VREDRAW), lpfnWndProc at 8,
                    // hInstance at 20, lpszClassName at 40.
                    tagWNDCLASSEXW windowClass = default(tagWNDCLASSEXW);
                    byte* fields = (byte*)&windowClass;
                    *(uint*)fields = (uint)sizeof(tagWNDCLASSEXW);
                    *(uint*)(fields + 4) = 3u;
                    *(IntPtr*)(fields + 8) = Marshal.GetFunctionPointerForDelegate(s_windowProc);
                    *(HINSTANCE__**)(fields + 20) = instance;
                    *(char**)(fields + 40) = className;
                    // A second registration fails with the class already there, which is fine.
                    Module1.RegisterClassExW(&windowClass);
                    m_hwnd = Module1.CreateWindowExW(0u, className, className, WS_OVERLAPPEDWINDOW, 0, 0, 1, 1, null, null, instance, null);
                }
                if (m_hwnd == null)
                {
                    return Module1.HRESULT_FROM_WIN32(Module1.GetLastError());
                }
            }

            // D3DPRESENT_PARAMETERS: 1x1 back buffer of any format, SwapEffect DISCARD at 24,
            // hDeviceWindow at 28, Windowed at 32, PresentationInterval IMMEDIATE at 52.
            byte* presentParameters = stackalloc byte[56];
            for (int i = 0; i < 56; i++)
            {
                presentParameters[i] = 0;
            }
            *(uint*)presentParameters = 1u;
            *(uint*)(presentParameters + 4) = 1u;
            *(uint*)(presentParameters + 12) = 1u;
            *(int*)(presentParameters + 24) = 1;
            *(HWND__**)(presentParameters + 28) = m_hwnd;
            *(int*)(presentParameters + 32) = 1;
            *(uint*)(presentParameters + 52) = 0x80000000u;

            IDirect3DDevice9Ex* device = null;
            hr = ((delegate* unmanaged[Stdcall]<IDirect3D9Ex*, uint, int, HWND__*, uint, byte*, void*, IDirect3DDevice9Ex**, int>)Method(d3d, 20))(
                d3d, 0u, D3DDEVTYPE_HAL, m_hwnd, DeviceCreateFlags, presentParameters, null, &device);
            if (hr >= 0)
            {
                m_pD3D9Device = device;
            }
            return hr;
        }

        /// <summary>
        /// Releases the device, then the Direct3D object.
        /// </summary>
        protected unsafe void CleanupD3D9()
        {
            if (m_pD3D9Device != null)
            {
                Release(m_pD3D9Device);
                m_pD3D9Device = null;
            }

            if (m_pD3D9 != null)
            {
                Release(m_pD3D9);
                m_pD3D9 = null;
            }
        }

        /// <summary>
        /// Releases the system-memory, video-memory and render target surfaces.
        /// </summary>
        protected unsafe void CleanupSurfaces()
        {
            if (_systemMemTexture != null)
            {
                Release(_systemMemTexture);
                _systemMemTexture = null;
            }

            if (_videoMemTexture != null)
            {
                Release(_videoMemTexture);
                _videoMemTexture = null;
            }

            if (_renderTargetTexture != null)
            {
                Release(_renderTargetTexture);
                _renderTargetTexture = null;
            }

            m_areSurfacesInitialized = false;
        }

        /// <summary>
        /// Makes the device and the surfaces ready for the open video. False while no video is
        /// open or a Direct3D call failed. Surfaces are made again only when the video's size or
        /// format changed.
        /// </summary>
        protected unsafe bool Initialize()
        {
            if (InitD3D() < 0)
            {
                return false;
            }

            int width;
            int height;
            uint fourcc;
            _dataLock.EnterReadLock();
            try
            {
                width = _mediaWidth;
                height = _mediaHeight;
                fourcc = _mediaFourcc;
            }
            finally
            {
                _dataLock.ExitReadLock();
            }

            if (width == 0 || height == 0)
            {
                return false;
            }

            _D3DFORMAT format = getTextureFormat(fourcc);
            byte* desc = stackalloc byte[32];
            if (m_areSurfacesInitialized)
            {
                if (GetDesc(_systemMemTexture, desc) >= 0 && *(int*)desc == (int)format
                    && *(int*)(desc + 24) == width && *(int*)(desc + 28) == height)
                {
                    return true;
                }
                CleanupSurfaces();
            }

            IDirect3DDevice9Ex* device = m_pD3D9Device;
            var createOffscreen = (delegate* unmanaged[Stdcall]<IDirect3DDevice9Ex*, uint, uint, _D3DFORMAT, int, IDirect3DSurface9**, void*, int>)Method(device, 36);
            var createRenderTarget = (delegate* unmanaged[Stdcall]<IDirect3DDevice9Ex*, uint, uint, _D3DFORMAT, int, uint, int, IDirect3DSurface9**, void*, int>)Method(device, 28);
            IDirect3DSurface9* systemMem = null;
            IDirect3DSurface9* videoMem = null;
            IDirect3DSurface9* renderTarget = null;
            int hr = createOffscreen(device, (uint)width, (uint)height, format, D3DPOOL_SYSTEMMEM, &systemMem, null);
            _systemMemTexture = systemMem;
            if (hr >= 0)
            {
                hr = createOffscreen(device, (uint)width, (uint)height, format, D3DPOOL_DEFAULT, &videoMem, null);
                _videoMemTexture = videoMem;
            }
            if (hr >= 0)
            {
                hr = createRenderTarget(device, (uint)width, (uint)height, _D3DFORMAT.D3DFMT_X8R8G8B8, 0, 0u, 0, &renderTarget, null);
                _renderTargetTexture = renderTarget;
            }
            if (hr >= 0)
            {
                hr = GetDesc(_renderTargetTexture, desc);
            }
            if (hr < 0)
            {
                CleanupSurfaces();
                return false;
            }

            m_areSurfacesInitialized = true;
            m_pixelWidth = *(uint*)(desc + 24);
            m_pixelHeight = *(uint*)(desc + 28);
            return true;
        }

        /// <summary>
        /// Copies the current frame into the system-memory surface row by row, updates the
        /// video-memory surface, clears the render target and stretches the video into rect: with
        /// its aspect kept (Letterbox) or over the whole rect (Stretch). A null rect is the whole
        /// render target. Returns the render target.
        /// </summary>
        protected unsafe IntPtr RenderVideoTexture(tagRECT* rect)
        {
            uint width = m_pixelWidth;
            uint height = m_pixelHeight;
            IDirect3DDevice9Ex* device = m_pD3D9Device;

            // The frame buffer belongs to the open video while the size under the lock is the
            // surfaces' size: closing a video resets the size before its buffer is freed.
            _dataLock.EnterReadLock();
            try
            {
                void* plane = null;
                void* picture = Module1.LockFrame((VLCPlayerHolder*)_playerHolder, &plane);
                if (plane != null && (uint)_mediaWidth == width && (uint)_mediaHeight == height)
                {
                    // D3DLOCKED_RECT: Pitch, pBits. RV32 frames have 4 bytes a pixel.
                    int* locked = stackalloc int[2];
                    var lockRect = (delegate* unmanaged[Stdcall]<IDirect3DSurface9*, int*, tagRECT*, uint, int>)Method(_systemMemTexture, 13);
                    if (lockRect(_systemMemTexture, locked, null, 0u) >= 0)
                    {
                        uint rowBytes = width * 4u;
                        byte* source = (byte*)plane;
                        byte* destination = *(byte**)(locked + 1);
                        for (uint row = 0; row < height; row++)
                        {
                            Buffer.MemoryCopy(source + row * rowBytes, destination + row * locked[0], rowBytes, rowBytes);
                        }
                        ((delegate* unmanaged[Stdcall]<IDirect3DSurface9*, int>)Method(_systemMemTexture, 14))(_systemMemTexture);
                    }
                }
                Module1.UnlockFrame((VLCPlayerHolder*)_playerHolder, picture, &plane);
            }
            finally
            {
                _dataLock.ExitReadLock();
            }

            ((delegate* unmanaged[Stdcall]<IDirect3DDevice9Ex*, IDirect3DSurface9*, tagRECT*, IDirect3DSurface9*, void*, int>)Method(device, 30))(
                device, _systemMemTexture, null, _videoMemTexture, null);
            // Black bars.
            ((delegate* unmanaged[Stdcall]<IDirect3DDevice9Ex*, IDirect3DSurface9*, tagRECT*, uint, int>)Method(device, 35))(
                device, _renderTargetTexture, null, 0xFF000000u);

            tagRECT area;
            if (rect != null)
            {
                area = *rect;
            }
            else
            {
                area.left = 0;
                area.top = 0;
                area.right = (int)width;
                area.bottom = (int)height;
            }
            tagRECT target = area;
            if (_zoomMode == GardaLinShowVideoZoomMode.Letterbox)
            {
                tagSIZE aspect;
                aspect.cx = (int)width;
                aspect.cy = (int)height;
                if (Module1.LetterboxRect(&aspect, &area, &target) < 0)
                {
                    target = area;
                }
            }
            ((delegate* unmanaged[Stdcall]<IDirect3DDevice9Ex*, IDirect3DSurface9*, tagRECT*, IDirect3DSurface9*, tagRECT*, int, int>)Method(device, 34))(
                device, _videoMemTexture, null, _renderTargetTexture, &target, D3DTEXF_LINEAR);

            return (IntPtr)_renderTargetTexture;
        }
    }
}
